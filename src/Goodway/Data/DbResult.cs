using System;

namespace Goodway.Data
{
	/// <summary>Outcome of a data operation; Success, Succeed, SUCCESS and NoError are one value.</summary>
	public enum DbResult
	{
		NoError = 0,
		Success = 0,
		Succeed = 0,
		SUCCESS = 0,
		AppError = 2
	}

	/// <summary>A failed data operation: its result, the message for the user and what it concerns.</summary>
	public class DbException : Exception
	{
		private DbResult result;
		private object userInfo;

		public DbException(DbResult result, string errorMsg) : this(result, errorMsg, "")
		{
		}

		public DbException(DbResult result, string errorMsg, string userInfo) : base(errorMsg)
		{
			this.result = result;
			this.userInfo = userInfo ?? "";
		}

		public DbResult Result
		{
			get { return result; }
		}

		public string ErrorMsg
		{
			get { return Message; }
		}

		public object UserInfo
		{
			get { return userInfo; }
		}
	}
}
