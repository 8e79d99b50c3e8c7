using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace Goodway.Data
{
	/// <summary>
	/// One row of a table, keyed by its column Id. The table is named alone ("WfDefine": all columns) or with
	/// the columns to read ("WfDefine(Id,LayoutDefine)"). Values are text; NULL reads as "".
	/// </summary>
	public class DbRecord
	{
		protected DbAccess dbAccess;
		private string table;
		private DataTable data;
		private DataRow row;
		private Dictionary<string, string> values = new Dictionary<string, string>();
		private Dictionary<string, string> changes = new Dictionary<string, string>();
		private bool isNew;

		/// <summary>A new row, written by Update() or Update(newId).</summary>
		public DbRecord(DbAccess dbAccess, string table)
		{
			string columns;
			this.dbAccess = dbAccess;
			DbTable.Split(table, out this.table, out columns);
			data = dbAccess.QueryDataTable("SELECT " + columns + " FROM " + this.table + " WHERE 1 = 0");
			row = data.NewRow();
			isNew = true;
		}

		/// <summary>The row with that Id; DbException when there is none.</summary>
		public DbRecord(DbAccess dbAccess, string table, string id)
		{
			string columns;
			this.dbAccess = dbAccess;
			DbTable.Split(table, out this.table, out columns);
			data = dbAccess.QueryDataTable("SELECT " + columns + " FROM " + this.table + " WHERE Id = :p0", id);
			if (data.Rows.Count == 0) throw new DbException(DbResult.AppError, "记录不存在！", this.table + ":" + id);
			row = data.Rows[0];
		}

		public bool IsNew
		{
			get { return isNew; }
		}

		/// <summary>The column's value as text ("" for NULL); null when the record has no such column.</summary>
		public string this[string name]
		{
			get
			{
				DataColumn column = Column(name);
				if (column == null) return null;
				string value;
				if (values.TryGetValue(column.ColumnName, out value)) return value;
				return DbTool.Text(row[column]);
			}
			set
			{
				DataColumn column = Column(name);
				if (column == null) throw new DbException(DbResult.AppError, "字段不存在！", table + "." + name);
				values[column.ColumnName] = changes[column.ColumnName] = value ?? "";
			}
		}

		public DataForm ToDataForm(string name)
		{
			DataForm form = new DataForm();
			form.SetName(name);
			foreach (DataColumn column in data.Columns) form.SetValue(column.ColumnName, this[column.ColumnName]);
			return form;
		}

		/// <summary>Takes the form's fields that are columns of the record (the Id of a stored row stays).</summary>
		public void SetData(DataForm form)
		{
			foreach (XmlNode field in form.Element.ChildNodes)
			{
				DataColumn column = Column(field.LocalName);
				if (field is XmlElement && column != null && (isNew || column.ColumnName != "Id")) this[column.ColumnName] = field.InnerText;
			}
		}

		/// <summary>Writes the changed columns; a new record is inserted with the Id it was given.</summary>
		public void Update()
		{
			if (isNew)
			{
				Update(this["Id"]);
				return;
			}
			if (changes.Count == 0) return;
			List<object> args = new List<object>();
			string sets = "";
			foreach (KeyValuePair<string, string> change in changes)
			{
				sets += (sets == "" ? "" : ", ") + "\"" + change.Key + "\" = :p" + args.Count;
				args.Add(Value(change.Key, change.Value));
			}
			args.Add(DbTool.Text(row["Id"]));
			dbAccess.ExecSql("UPDATE " + table + " SET " + sets + " WHERE Id = :p" + (args.Count - 1), args.ToArray());
			changes.Clear();
		}

		/// <summary>Inserts a new record with that Id; a stored one is updated under that Id.</summary>
		public void Update(string newId)
		{
			this["Id"] = newId;
			if (!isNew)
			{
				Update();
				return;
			}
			List<object> args = new List<object>();
			string columns = "", values = "";
			foreach (KeyValuePair<string, string> change in changes)
			{
				columns += (columns == "" ? "" : ", ") + "\"" + change.Key + "\"";
				values += (values == "" ? "" : ", ") + ":p" + args.Count;
				args.Add(Value(change.Key, change.Value));
			}
			dbAccess.ExecSql("INSERT INTO " + table + " (" + columns + ") VALUES (" + values + ")", args.ToArray());
			isNew = false;
			row["Id"] = newId;
			changes.Clear();
		}

		public void Delete()
		{
			dbAccess.ExecSql("DELETE FROM " + table + " WHERE Id = :p0", DbTool.Text(row["Id"]));
		}

		private DataColumn Column(string name)
		{
			return data.Columns.Contains(name) ? data.Columns[name] : null;
		}

		/// <summary>"" goes into a column that is not text as NULL.</summary>
		private object Value(string column, string value)
		{
			if (value == "" && Column(column).DataType != typeof(string)) return null;
			return value;
		}
	}
}
