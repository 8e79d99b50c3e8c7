using System;

namespace Goodway.Data
{
	/// <summary>
	/// Paging of a list, as text "RCPP:20;CP:1;RC:57;PC:3;": records per page, current page (from 1),
	/// record count and page count.
	/// </summary>
	public class PageIndex
	{
		private int recordsPerPage = 20;
		private int currentPage = 1;
		private int recordCount;

		public PageIndex(string text)
		{
			foreach (string part in (text ?? "").Split(';'))
			{
				string[] pair = part.Split(':');
				int value;
				if (pair.Length != 2 || !int.TryParse(pair[1].Trim(), out value)) continue;
				switch (pair[0].Trim().ToUpper())
				{
					case "RCPP": if (value > 0) recordsPerPage = value; break;
					case "CP": if (value > 0) currentPage = value; break;
				}
			}
		}

		public int RecordsPerPage
		{
			get { return recordsPerPage; }
		}

		public int CurrentPage
		{
			get { return currentPage; }
		}

		public int PageCount
		{
			get { return Math.Max(1, (recordCount + recordsPerPage - 1) / recordsPerPage); }
		}

		/// <summary>Setting the count brings the current page within the pages there are.</summary>
		public int RecordCount
		{
			get { return recordCount; }
			set
			{
				recordCount = value;
				currentPage = Math.Min(currentPage, PageCount);
			}
		}

		public override string ToString()
		{
			return "RCPP:" + recordsPerPage + ";CP:" + currentPage + ";RC:" + recordCount + ";PC:" + PageCount + ";";
		}
	}
}
