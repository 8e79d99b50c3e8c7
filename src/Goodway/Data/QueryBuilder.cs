using System.Xml;

namespace Goodway.Data
{
	/// <summary>
	/// Builds the where clause, order and paging of a list query from a query form and its template.
	/// Template: &lt;Form Name='Query' OrderBy='Name:Asc;' PageIndex='RCPP:20'&gt;&lt;Field Match='LK|FR|TO' InnerName='Column'/&gt;...&lt;/Form&gt;;
	/// a field without Match compares with '=', InnerName defaults to the field's name. The query form holds
	/// the values and may carry its own OrderBy and PageIndex.
	/// </summary>
	public class QueryBuilder
	{
		private DataForm template;
		private DataForm query;

		public QueryBuilder(DataForm template, DataForm query)
		{
			this.template = template;
			this.query = query;
		}

		/// <summary>The template as the first query: its fields with their default values.</summary>
		public static DataForm GetDefaultForm(DataForm template)
		{
			return new DataForm(template.Element.OuterXml);
		}

		/// <summary>"(Col = 'v') AND (Col2 LIKE '%w%')" of the fields that have a value; "" when none.</summary>
		public string GetSimpleWhereString()
		{
			string where = "";
			foreach (XmlNode node in template.Element.ChildNodes)
			{
				XmlElement field = node as XmlElement;
				if (field == null) continue;
				string value = query.GetValue(field.LocalName);
				if (value == null || value.Trim() == "") continue;
				value = value.Trim().Replace("'", "''");
				string column = field.GetAttribute("InnerName") == "" ? field.LocalName : field.GetAttribute("InnerName");
				string condition;
				switch (field.GetAttribute("Match").ToUpper())
				{
					case "LK": condition = column + " LIKE '%" + value + "%'"; break;
					case "FR": condition = column + " >= '" + value + "'"; break;
					case "TO": condition = column + " <= '" + value + "'"; break;
					default: condition = column + " = '" + value + "'"; break;
				}
				where += (where == "" ? "" : " AND ") + "(" + condition + ")";
			}
			return where;
		}

		/// <summary>"Name:Asc;Id:Desc;" as "Name Asc, Id Desc".</summary>
		public string GetOrderByString()
		{
			string orderBy = "";
			foreach (string part in Attr("OrderBy").Split(';'))
			{
				string[] pair = part.Split(':');
				string column = pair[0].Trim();
				if (column == "" || !System.Text.RegularExpressions.Regex.IsMatch(column, @"^\w+$")) continue;
				string direction = pair.Length > 1 && pair[1].Trim().ToUpper() == "DESC" ? "Desc" : "Asc";
				orderBy += (orderBy == "" ? "" : ", ") + column + " " + direction;
			}
			return orderBy;
		}

		/// <summary>The paging asked for: the query form's PageIndex over the template's.</summary>
		public PageIndex GetPageIndex()
		{
			return new PageIndex(template.GetAttr("PageIndex") + ";" + query.GetAttr("PageIndex"));
		}

		private string Attr(string name)
		{
			string value = query.GetAttr(name);
			return value != "" ? value : template.GetAttr(name);
		}
	}
}
