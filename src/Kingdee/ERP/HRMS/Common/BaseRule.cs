using System;
using System.Data;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Common
{
	/// <summary>
	/// Base of the rule services: runs their insert, update and delete statements. The
	/// [Transaction] and [AutoComplete] attributes of the services ask for COM+ transactions,
	/// which are not to be had here, so each statement commits on its own unless run inside
	/// DbUtils.InTransaction, as the calls that write a whole form or process are.
	/// </summary>
	public class BaseRule : IDisposable
	{
		protected void RunCommand(string sql, params IDbDataParameter[] parameters)
		{
			DbUtils.RunCommand(sql, parameters);
		}

		public void Dispose()
		{
		}
	}
}

namespace Kingdee.ERP.HRMS.Common.Basis
{
}
