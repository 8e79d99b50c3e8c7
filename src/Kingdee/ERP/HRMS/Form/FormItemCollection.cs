namespace Kingdee.ERP.HRMS.Form {
	using System;
	using System.Collections;
	using System.Data;

	/// <summary>
	/// Typed form items built by FormItemFactory from Frm_FormItems rows, in row order.
	/// </summary>
	public class FormItemCollection : ICollection
	{
		private ArrayList _arrayList;

		public FormItemCollection(DataTable dataTable)
		{
			if (dataTable == null)
				throw new ArgumentNullException("dataTable");

			this._arrayList = new ArrayList(dataTable.Rows.Count);
			foreach (DataRow dataRow in dataTable.Rows)
			{
				this._arrayList.Add(FormItemFactory.Instance.GetFormItem(dataRow));
			}
		}

		public FormItemCollection(DataRow[] dataRows, Form form)
		{
			if (dataRows == null)
				throw new ArgumentNullException("dataRows");

			this._arrayList = new ArrayList(dataRows.Length);
			foreach (DataRow dataRow in dataRows)
			{
				this._arrayList.Add(FormItemFactory.Instance.GetFormItem(dataRow, form));
			}
		}

		public int Count
		{
			get
			{
				return this._arrayList.Count;
			}
		}

		public FormItem this[int index]
		{
			get
			{
				return (FormItem)this._arrayList[index];
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return this._arrayList.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return this._arrayList.SyncRoot;
			}
		}

		public void CopyTo(Array array, int index)
		{
			this._arrayList.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return this._arrayList.GetEnumerator();
		}
	}
}
