/*
 * Keeps Form objects in an ArrayList that starts either empty or with one Form per row of a
 * DataTable. It exposes them through ICollection, with lookup by position or by name. The
 * synchronization properties and CopyTo pass straight through to the inner list.
 */
namespace Kingdee.ERP.HRMS.Form {
	using System;
	using System.Data;
	using System.Collections;

	public class FormCollection : ICollection
	{
		private ArrayList _items;

		#region Ctor

		public FormCollection()
		{
			this._items = new ArrayList();
		}

		public FormCollection(DataTable dataTable)
		{
			// A null table throws, and an empty table gives an empty collection.
			if (dataTable == null)
				throw new ArgumentNullException("dataTable");
			
			this._items = new ArrayList(dataTable.Rows.Count);
			foreach (DataRow dataRow in dataTable.Rows)
			{
				this._items.Add(new Form(dataRow));
			}
		}

		#endregion

		public int Count 
		{
			get 
			{
				return this._items.Count;
			}
		}

		#region Implements of ICollections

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

		#endregion

		#region Implements of IEnumerable

		public IEnumerator GetEnumerator()
		{
			return this._items.GetEnumerator();
		}

		#endregion

		public Form this[int index] 
		{
			get 
			{
				return (Form)this._items[index];
			}
		}

        public Form this[string formName]
        {
            get
            {
                // Linear scan using case-sensitive ordinal string equality. When names repeat, the
                // first matching Form wins, and null is returned when none matches.
                foreach(Form form in _items) {
                    if (form.Name == formName)
                        return form;
                }

                return null;
            }
        }
	}
}
