/*
 * Maps a NodeCheck table row through Castle ActiveRecord: an integer key, a name of up to 250
 * characters, and the owning Node read from the NodeId column. Clone prepares a copy for saving as
 * a new row.
 */
using Castle.ActiveRecord;

namespace workflow.Models
{
	/// <summary>
	/// 配置控件信息
	/// </summary>
	[ActiveRecord("NodeCheck")]
	public class NodeCheck : ActiveRecordBase<NodeCheck>
	{
		/// <summary>
		/// default ctor
		/// </summary>
		public NodeCheck() {}

		public NodeCheck(string name)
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
			return Count();
		}

		/// <summary>
		/// 克隆再保存
		/// </summary>
		/// <returns></returns>
		public NodeCheck Clone()
		{
			// MemberwiseClone is shallow, so the copy shares the same Node reference.
			NodeCheck new_item = (NodeCheck)MemberwiseClone();
			// A zero key marks the copy as unsaved, so saving it inserts a new row.
			new_item._id = 0;

			return new_item;
		}
		#endregion
	}
}
