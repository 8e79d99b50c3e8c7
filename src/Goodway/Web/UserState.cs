using System.Data;
using Goodway.Data;

namespace Goodway.Web
{
	/// <summary>The signed-in user: OgUser's Id and UserName, and the user's properties (departments, roles)
	/// as items with attributes PropertyType and Property.</summary>
	public class UserState
	{
		private string userId;
		private string userName;
		private DataList userProp;

		/// <summary>The user of that Id from the admin database; null when there is none.</summary>
		public static UserState Load(DbAccess dbAccess, string userId)
		{
			DataTable user = dbAccess.QueryDataTable("SELECT Id, UserName FROM OgUser WHERE Id = :p0", userId);
			if (user.Rows.Count == 0) return null;
			UserState state = new UserState();
			state.userId = user.Rows[0]["Id"].ToString();
			state.userName = user.Rows[0]["UserName"].ToString();
			state.userProp = DbTool.DataTableToDataList(dbAccess.QueryDataTable(
				"SELECT p.PropertyType, u.Property FROM OgUserProperty u JOIN OgProperty p ON p.Id = u.Property WHERE u.UserId = :p0", userId));
			state.userProp.SetName("UserProp");
			return state;
		}

		public string UserId
		{
			get { return userId; }
		}

		public string UserName
		{
			get { return userName; }
		}

		public DataNode UserProp
		{
			get { return userProp; }
		}
	}
}
