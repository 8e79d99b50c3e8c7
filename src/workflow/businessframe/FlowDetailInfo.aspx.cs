/*
 * Returns the work-list rows for one or more ids given in ItemId, plus an enumeration of possible
 * results. The rows are added as list "Default". The SubmitType and RejectType enums are merged
 * into one enum named "Result". A DbException is passed to ErrorHandle.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Goodway.Data;
using DataList = Goodway.Data.DataList;
using Goodway.Web;
using Goodway.Public;

namespace workflow.businessframe
{
	/// <summary>
	/// FlowDetailInfo 的摘要说明。
	/// </summary>
	public class FlowDetailInfo : PageBase
	{
		private DbAccess dbAccess=new DbAccess(Config.Get("System","AdminCntString"));
		private void Page_Load(object sender, System.EventArgs e)
		{
			string itemId =RequestDs["ItemId"];
			ResponseDs = new DataStore();

			try
			{
				// Quotes are doubled first, and then each comma becomes ','. For example, "A,B"
				// builds IN ('A','B').
				itemId = itemId.Replace("'","''");
				// A single id such as "A" skips the comma replacement and builds IN ('A').
				if(itemId.IndexOf(",")!=-1)
					itemId = itemId.Replace(",","','");
				string sql="SELECT * FROM WfWorkList WHERE Id IN ('"+itemId+"')";
				DataList list=Goodway.Data.DbTool.DataTableToDataList(dbAccess.QueryDataTable(sql));

				list.SetName("Default");
				ResponseDs.Add(list);

				DataEnum SubmitType=DbEnum.Get(dbAccess,"WorkFlow.SubmitType");
				DataEnum RejectType=DbEnum.Get(dbAccess,"WorkFlow.RejectType");
				// The two enums are merged by joining their XML and loading it into a fresh
				// DataEnum. Result therefore holds the submit items first and the reject items
				// after them.
				string xml=SubmitType.GetXmlValue();
				xml+=RejectType.GetXmlValue();
				SubmitType=new DataEnum();
				SubmitType.SetXmlValue(xml);
				ResponseDs.Add(SubmitType,"Result");
			}
			catch (DbException e1)
			{
				ErrorHandle(e1.Result,e1.ErrorMsg);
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
			Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
