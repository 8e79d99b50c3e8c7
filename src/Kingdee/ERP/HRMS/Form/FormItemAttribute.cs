/*
 * Turns the attribute rows of a form item into a read-only, indexed list of name and value pairs.
 */
namespace Kingdee.ERP.HRMS.Form {
	using System;
	using System.Collections;
	using System.Data;
	using Kingdee.ERP.HRMS.Data;

	/// <summary>
	/// One HTML attribute of a form item (a Frm_FormItemAttributes row).
	/// </summary>
	public class FormItemAttribute
	{
		public string Name;

		public string Value;

		public FormItemAttribute(DataRow dataRow)
		{
			// A missing AttrName or AttrValue column, or NULL in it, leaves the field null; any
			// other value is stored as its ToString text.
			DbUtils.GetValue(dataRow, "AttrName", out Name);
			DbUtils.GetValue(dataRow, "AttrValue", out Value);
		}
	}

	/// <summary>
	/// The attributes of a form item, in row order.
	/// </summary>
	public class FormItemAttributeCollection : ICollection
	{
		private ArrayList _items;

		public FormItemAttributeCollection(DataTable dataTable)
		{
			if (dataTable == null)
				throw new ArgumentNullException("dataTable");

			// Sized to the row count; nothing adds or removes items after construction, so an
			// empty table gives Count 0.
			this._items = new ArrayList(dataTable.Rows.Count);
			foreach (DataRow dataRow in dataTable.Rows)
			{
				this._items.Add(new FormItemAttribute(dataRow));
			}
		}

		public int Count
		{
			get
			{
				return this._items.Count;
			}
		}

		public FormItemAttribute this[int index]
		{
			get
			{
				// An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from the
				// ArrayList.
				return (FormItemAttribute)this._items[index];
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return this._items.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return this._items.SyncRoot;
			}
		}

		public void CopyTo(Array array, int index)
		{
			this._items.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return this._items.GetEnumerator();
		}
	}
}
