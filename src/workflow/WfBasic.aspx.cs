/*
 * Loads or saves one WfDefine record for a workflow page, choosing the operation from the request
 * action. Page_Load dispatches to Select or Save, which both use the shared admin connection, and
 * then either writes the resulting DataStore straight to the response or hands it on as
 * ResponseDs.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Goodway.Data;
using Goodway.Web;
using Goodway.Project;
using Goodway.Workflow;
using Goodway.Public;

namespace workflow
{
	/// <summary>
	/// Summary description for WfBasic.
	/// </summary>
	public class WfBasic : PageBase
	{		
		/// <summary>
		/// Connection string comes from config section "System", key "AdminCntString".
		/// </summary>
		private DbAccess dbAccess = new DbAccess(Config.Get("System", "AdminCntString"));

		private void Page_Load(object sender, System.EventArgs e)
		{
			DataStore ds = null;
			string action = RequestAction.ToLower();			
			
			// Any other action leaves ds null.
			switch(action)
			{
				case "default":
				case "query":
					ds = Select();
					break;
				case "save":
					ds = Save();
					break;
			}

			if (!IsSubmit)
			{
				// A null result is written as the literal text "null".
				if (ds == null)
					Response.Write("null");
				else
					Response.Write(ds);

				Response.End();
			}
			else
			{
				// Submit requests get an empty store rather than null.
				if (ds == null)
					ResponseDs = new DataStore();
				else
					ResponseDs = ds;
			}
		}

		/// <summary>
		/// When a DbException occurs, ErrorHandle is called and an empty store is returned.
		/// </summary>
		private DataStore Select()
		{
			DataStore ds = new DataStore();
			try
			{
				string flowId = RequestDs["FlowId"];
				DbRecord record = new DbRecord(dbAccess, "WfDefine", flowId);
				ds.Add(record.ToDataForm("Basic"));
			}
			catch(DbException exc)
			{
				base.ErrorHandle(exc);
			}
			
			return ds;
		}

		/// <summary>
		/// Database errors are not rethrown here; they are returned as a result store carrying
		/// their code and message.
		/// </summary>
		private DataStore Save()
		{
			try
			{
				DataForm form = RequestDs.Forms("Basic");
				DbRecord record = new DbRecord(dbAccess, "WfDefine", form.GetValue("Id"));
				record.SetData(form);
				record.Update();

				return DbTool.GetResultDs(DbResult.Succeed);
			}
			catch(DbException exc)
			{
				return DbTool.GetResultDs(exc.Result, exc.ErrorMsg);
			}
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion
	}
}
