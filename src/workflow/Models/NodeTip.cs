/*
 * Maps a NodeTip table row through Castle ActiveRecord, pairing a name of up to 250 characters
 * with its owning Node through the NodeId column. Clone yields a copy ready for saving as a new
 * row.
 */
using Castle.ActiveRecord;

namespace workflow.Models
{
	/// <summary>
	/// 提示控件一行字符
	/// </summary>
	[ActiveRecord("NodeTip")]
	public class NodeTip : ActiveRecordBase<NodeTip>
	{
		/// <summary>
		/// default ctor
		/// </summary>
		public NodeTip() {}

		public NodeTip(string name)
		{
			this._name = name;
		}

		#region properties
			int _id;

			[PrimaryKey("Id")]
			public int Id
			{
				get { return _id; }
				set { _id=value; }
			}


			string _name;

			[Property("Name",Length=250)]
			public string Name
			{
				get { return _name; }
				set { _name=value; }
			}


			private Node _node = null;

			/// <summary>
			/// 配置控件
			/// </summary>
			[BelongsTo("NodeId")]
			public Node Node
			{
				get { return _node; }
				set { _node = value; }
			}
		#endregion

		#region method
		public static int GetCount()
		{
			// Count from ActiveRecordBase returns the number of rows in the NodeTip table.
			return Count();
		}

		/// <summary>
		/// 克隆再保存
		/// </summary>
		/// <returns></returns>
		public NodeTip Clone()
		{
			// The shallow copy keeps the same Node, so the clone stays attached to it.
			NodeTip new_item = (NodeTip)MemberwiseClone();
			// A zero key makes the copy count as unsaved, so saving it inserts a new row.
			new_item._id = 0;

			return new_item;
		}
		#endregion
	}
}
