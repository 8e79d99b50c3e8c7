/*
 * Serves a page that shows, creates, updates or rolls back the consignment attached to a work
 * item, choosing the handler from the request action. Reads come from the vw_ConsignedList view by
 * Id. Writes go through a WorkItem built from the posted CId, not through direct table access.
 * Each handler returns a DataStore that Page_Load writes straight to the response, or stores in
 * ResponseDs when IsSubmit is true.
 */
using System;
using Goodway.Data;
using Goodway.Web;
using Goodway.Workflow;
using Goodway.Project;

namespace workflow.consign
{
	/// <summary>
	/// 委托编辑后处理服务器端类。
	/// </summary> 
	public class ConsignAfterEdit: PageBase
	{
		/// <summary>
		/// Every handler on this page shares this DbAccess, built from the
		/// "System"/"AdminCntString" config entry.
		/// </summary>
		private DbAccess dbAdmin		= new DbAccess(Goodway.Public.Config.Get("System", "AdminCntString"));
		/// <summary>
		/// Select sets this to "?IsSingle=T" or to an empty string on each query.
		/// </summary>
		public	string	_condition		= "";

		public ConsignAfterEdit()
		{
			IsCancelLogin				= true;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			DataStore ds		= null;
			// Actions are compared in lower case, so "Query" and "query" match the same case. Any
			// other action leaves ds null, which is written as "null" or replaced by an empty
			// DataStore.
			switch(RequestAction.ToLower())
			{
				case "default" :
				case "query" :
					ds			= Select();
					break;
				case "insert" :
					ds			= Insert();
					break;
				case "modify" :
					ds			= Update();
					break;
				case "delete" :
					ds			= Delete();
					break;
			}
			// 输出应答,非正常返回(正常情况应在插入或修改方法中直接输出).
			if(!IsSubmit)
			{
				if(ds == null)	Response.Write("null");
				else			Response.Write(ds.ToString());
				Response.End();
			}
			else
			{
				if(ds == null)	ResponseDs		= new DataStore();
				else			ResponseDs		= ds;
			}
		}

		private DataStore Select()
		{
			string funcType						= RequestDs["FuncType", "View"];
			string mode							= funcType.ToLower();

			DataForm df							= null;
			DataStore ds						= new DataStore();
			ds["FuncType"]						= funcType;

			// Any non-empty IsSingle value gives the query string, not only "T".
			_condition							= RequestDs["IsSingle", ""] != "" ? "?IsSingle=T" : "";
			// 记录集显示时
			if(mode=="view" || mode=="modify" || mode=="delete")
			{
				// 获取主键.
				string keyValue					= RequestDs["Id"];
				// 查询数据库
				if(keyValue!=null)
				{
					// 获取记录集
					try	{ df					= new DbRecord(dbAdmin, "vw_ConsignedList", keyValue).ToDataForm("RecData"); }
					catch(DbException e)	{ ErrorHandle(e.Result); }
					// 将缺省记录加到输出结果集.
					ds.Add(df);
				}
			}
			// When the mode is not view, modify or delete, or no Id is sent, the returned store
			// holds only FuncType.
			return ds;
		}

		private DataStore Insert()
		{
			try
			{
				DataStore	ds				= DbTool.GetResultDs(DbResult.Success);
				string created				= "T";
				DataForm	df				= RequestDs.Forms("RecData");
				//设置委托记录
				WorkItem wf					= new WorkItem(dbAdmin, df.GetValue("CId"), true);
				// Only an empty return from CreateConsign sets Flag to "F"; any other value leaves
				// "T". The result code stays Success either way.
				if(wf.CreateConsign(true, df.GetValue("ConsigneeId"), df.GetValue("Consignee"), df.GetValue("ConsignorType"), df.GetValue("ConsignMemo"), df.GetValue("IsOverTimeWarn"), df.GetValue("ConsignFinishTime")) == "")
					created					= "F";
				ds["Flag"]					=created;
				return ds;
			}
			catch(DbException e)			{ return DbTool.GetResultDs(e.Result, e.ErrorMsg); }
		}

		private DataStore Update()
		{
			try
			{
				DataForm df					= RequestDs.Forms("RecData");

				WorkItem wf					= new WorkItem(dbAdmin, df.GetValue("CId"), true);
				// Flag is always "T" here unless UpdateConsign throws a DbException, in which case
				// the catch returns a result store without Flag.
				wf.UpdateConsign(df.GetValue("Id"), df.GetValue("ConsigneeId"), df.GetValue("Consignee"), df.GetValue("ConsignorType"), df.GetValue("ConsignMemo"), df.GetValue("IsOverTimeWarn"), df.GetValue("ConsignFinishTime"));
				DataStore ds				= DbTool.GetResultDs(DbResult.Success);
				ds["Flag"]					= "T";
				return ds;
			}
			catch(DbException e)			{ return DbTool.GetResultDs(e.Result, e.ErrorMsg); }
		}

		private DataStore Delete()
		{
			try
			{
				DataForm df					= RequestDs.Forms("RecData");
				WorkItem wf					= new WorkItem(dbAdmin, df.GetValue("CId"), true);

				// The posted record's Id is not used here; the rollback acts on the work item
				// found by CId.
				wf.RollbaceConsign();

				DataStore ds				= DbTool.GetResultDs(DbResult.Success);
				ds["Flag"]					= "T";
				return ds;
			}
			catch(DbException e)			{ return DbTool.GetResultDs(e.Result, e.ErrorMsg); }
		}

		#region 自动生成代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必 
			// 需的。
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
			this.Load					+= new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
