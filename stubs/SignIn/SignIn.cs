// Stand-in for the sign-in service of the workflow web site (not rebuilt): /workflow/SignIn.ashx?UserId=..
// (or ?UserName=..) signs that OgUser in with a forms-authentication cookie naming its Id, which
// Goodway.Web.PageBase reads as the signed-in user. No password: it is not the real service.
using System.Data;
using System.Web;
using System.Web.Security;
using Goodway.Data;
using Goodway.Public;

namespace Stubs
{
	public class SignIn : IHttpHandler
	{
		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			string userId = context.Request["UserId"] ?? "", userName = context.Request["UserName"] ?? "";
			DataTable user = new DbAccess(Config.Get("System", "AdminCntString")).QueryDataTable(
				"SELECT Id, UserName FROM OgUser WHERE Id = :p0 OR UserName = :p1", userId, userName);
			context.Response.ContentType = "text/plain";
			if (user.Rows.Count == 0)
			{
				context.Response.StatusCode = 403;
				context.Response.Write("No such user. Sign in with SignIn.ashx?UserId=<OgUser.Id> or ?UserName=<OgUser.UserName>.");
				return;
			}
			FormsAuthentication.SetAuthCookie(user.Rows[0]["Id"].ToString(), false);
			if (context.Request["ReturnUrl"] != null) context.Response.Redirect(FormsAuthentication.GetRedirectUrl(user.Rows[0]["Id"].ToString(), false));
			else context.Response.Write("Signed in: " + user.Rows[0]["UserName"] + " (" + user.Rows[0]["Id"] + ")");
		}
	}
}
