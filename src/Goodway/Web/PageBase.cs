using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using Goodway.Data;
using Goodway.Public;

namespace Goodway.Web
{
	/// <summary>
	/// Base of the pages. A script request posts a DataStore (XML) and reads the XML the page writes
	/// (IsSubmit false); a page request (GET or form post) gets the page with ResponseDs in it (IsSubmit true).
	/// RequestDs holds the posted DataStore plus the query-string values as Params; RequestAction is its
	/// "Action" ("default" when absent). Unless IsCancelLogin, a request needs a signed-in user (forms
	/// authentication cookie naming the OgUser Id).
	/// </summary>
	public class PageBase : Page
	{
		private DataStore requestDs;
		private bool isSubmit = true;
		private UserState userState;
		private bool userRead;
		private bool isCancelLogin;
		private bool allowLog;
		private DataStore responseDs;

		public DataStore RequestDs
		{
			get
			{
				if (requestDs == null) ReadRequest();
				return requestDs;
			}
		}

		public bool IsSubmit
		{
			get
			{
				if (requestDs == null) ReadRequest();
				return isSubmit;
			}
		}

		public string RequestAction
		{
			get { return RequestDs["Action", "default"]; }
		}

		public DataStore ResponseDs
		{
			get { return responseDs; }
			set { responseDs = value; }
		}

		/// <summary>The signed-in user; null when nobody is signed in.</summary>
		public UserState UserState
		{
			get
			{
				if (!userRead && Context.User != null && Context.User.Identity.IsAuthenticated)
					userState = UserState.Load(AdminDb(), Context.User.Identity.Name);
				userRead = true;
				return userState;
			}
		}

		/// <summary>True: the page opens without a signed-in user.</summary>
		public bool IsCancelLogin
		{
			get { return isCancelLogin; }
			set { isCancelLogin = value; }
		}

		/// <summary>True: each request of the page is written to table SysLog.</summary>
		public bool AllowLog
		{
			get { return allowLog; }
			set { allowLog = value; }
		}

		private void ReadRequest()
		{
			requestDs = new DataStore();
			if (Request.HttpMethod == "POST" && Request.ContentLength > 0 && !Request.ContentType.StartsWith("multipart/"))
			{
				string body = new StreamReader(Request.InputStream, Request.ContentEncoding).ReadToEnd();
				if (body.TrimStart().StartsWith("<"))
				{
					requestDs = new DataStore(body);
					isSubmit = false;
				}
			}
			foreach (string key in Request.QueryString.AllKeys)
				if (key != null && requestDs[key] == null) requestDs[key] = Request.QueryString[key];
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!IsSubmit) Response.ContentType = "text/xml";
			Response.Charset = Response.ContentEncoding.WebName;	// web.config's responseEncoding, named in the Content-Type
			if (!IsCancelLogin && UserState == null)
			{
				if (!IsSubmit) ErrorHandle(DbResult.AppError, "没有登录！");
				FormsAuthentication.RedirectToLoginPage();
				Response.End();
			}
			if (AllowLog)
				AdminDb().ExecSql("INSERT INTO SysLog (UserId, Page, Action, LogTime) VALUES (:p0, :p1, :p2, now())",
					UserState == null ? "" : UserState.UserId, Request.Path, RequestAction);
			base.OnLoad(e);
		}

		/// <summary>A page request shows ResponseDs as an XML data island before the page's markup.</summary>
		protected override void Render(HtmlTextWriter writer)
		{
			if (responseDs != null) writer.Write("<xml id=\"ResponseDs\">" + responseDs.ToString() + "</xml>\n");
			base.Render(writer);
		}

		public void ErrorHandle(DbException e)
		{
			ErrorHandle(e.Result, e.ErrorMsg, Convert.ToString(e.UserInfo));
		}

		public void ErrorHandle(DbResult result)
		{
			ErrorHandle(result, "");
		}

		public void ErrorHandle(DbResult result, string errorMsg)
		{
			ErrorHandle(result, errorMsg, "");
		}

		/// <summary>Replies with the result as a DataStore (XML) and ends the request.</summary>
		private void ErrorHandle(DbResult result, string errorMsg, string userInfo)
		{
			Response.Clear();
			Response.ContentType = "text/xml";
			Response.Write(DbTool.GetResultDs(result, errorMsg, userInfo).ToString());
			Response.End();
		}

		private static DbAccess AdminDb()
		{
			return new DbAccess(Config.Get("System", "AdminCntString"));
		}
	}
}
