/*
 * Holds the items FormItemFactory makes from Frm_FormItems rows, taken from either every row of a
 * table or a given array of rows that belong to a Form, as a read-only, indexed list.
 */
namespace Kingdee.ERP.HRMS.Form {
	using System;
	using System.Collections;
	using System.Data;

	/// <summary>
	/// Typed form items built by FormItemFactory from Frm_FormItems rows, in row order.
	/// </summary>
	public class FormItemCollection : ICollection
	{
		private ArrayList _items;

		public FormItemCollection(DataTable dataTable)
		{
			if (dataTable == null)
				throw new ArgumentNullException("dataTable");

			this._items = new ArrayList(dataTable.Rows.Count);
			foreach (DataRow dataRow in dataTable.Rows)
			{
				// No Form is passed here, so the factory gets the row alone.
				this._items.Add(FormItemFactory.Instance.GetFormItem(dataRow));
			}
		}

		public FormItemCollection(DataRow[] dataRows, Form form)
		{
			if (dataRows == null)
				throw new ArgumentNullException("dataRows");

			this._items = new ArrayList(dataRows.Length);
			foreach (DataRow dataRow in dataRows)
			{
				// Each row goes to the factory together with its form; an empty array gives Count
				// 0.
				this._items.Add(FormItemFactory.Instance.GetFormItem(dataRow, form));
			}
		}

		public int Count
		{
			get
			{
				return this._items.Count;
			}
		}

		public FormItem this[int index]
		{
			get
			{
				return (FormItem)this._items[index];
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
