/*
 * Maintains consignment settings in the WfConsign table. Page_Load dispatches on the action as the
 * other consign pages do. Insert splits comma-separated FlowDefId and FlowDefName values and
 * writes one row per pair. Update rewrites one row by Id, and Delete removes one row by Id. Insert
 * and Update both call CheckIsValidate first. It rejects the request when the consignor already
 * has a row with IsEffect 'T' for any listed flow definition, leaving out the row being edited.
 */
using System;
using Goodway.Data;
using Goodway.Web;
using Goodway.Public;

namespace workflow.consign
{
	/// <summary>
	/// 委托设置编辑服务器端类。
	/// </summary> 
	public class ConsignBeforeEdit: PageBase
	{
		private DbAccess dbAdmin		= new DbAccess(Goodway.Public.Config.Get("System", "AdminCntString"));
		/// <summary>
		/// Select sets this to "?Mode=Multi" for any mode other than view, modify or delete.
		/// </summary>
		public	string	_paramCond		= "";

		public ConsignBeforeEdit()
		{
			IsCancelLogin				= true;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			DataStore ds		= null;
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
			// FuncType defaults to "View" when it is not sent.
			string funcType						= RequestDs["FuncType", "View"];
			string mode							= funcType.ToLower();
			
			DataForm df							= null;
			DataStore ds						= new DataStore();
			ds["FuncType"]						= funcType;
			// 记录集显示时
			if(mode=="view" || mode=="modify" || mode=="delete")
			{
				// 获取主键.
				string keyValue					= RequestDs["Id"];

				// 查询数据库
				if(keyValue!=null)
				{
					// 获取记录集
					try	{ df					= new DbRecord(dbAdmin, "WfConsign", keyValue).ToDataForm("RecData"); }
					catch(DbException e)	{ ErrorHandle(e.Result); }
					// 将缺省记录加到输出结果集.
					ds.Add(df);
				}
			}
			else
				_paramCond						= "?Mode=Multi";
			return ds;
		}

		private DataStore Insert()
		{
			try
			{
				DataStore ds						= DbTool.GetResultDs(DbResult.Success);
				
				DataForm df							= RequestDs.Forms("RecData");
				// ConsignTime is stamped once with server local time, so every row written by this
				// insert shares it.
				df.SetValue("ConsignTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

				string hint							= "";
				if(CheckIsValidate(df, out hint))
				{
					// Ids and names are paired by position: "a,b" with "A,B" gives the rows (a,A)
					// and (b,B).
					string[] defIds					= df.GetValue("FlowDefId").Split(",".ToCharArray());
					string[] defNames				= df.GetValue("FlowDefName").Split(",".ToCharArray());
					for(int i=0; i<defIds.Length; i++)
					{
						DbRecord rec				= new DbRecord(dbAdmin, "WfConsign");
						// The same form is reused, and its two flow fields are overwritten before
						// each SetData, so each row carries a single definition.
						df.SetValue("FlowDefId", defIds[i]);
						df.SetValue("FlowDefName", defNames[i]);
						rec.SetData(df);
						// Each row gets its own new id from the "System.WfConsignList" sequence.
						rec.Update(IdFactory.Get("System.WfConsignList"));
					}
					ds["Flag"]						= "T";
				}
				else
				{
					// When validation fails, no rows are written and the hint lists every
					// conflict.
					ds["Flag"]						= "F";
					ds["Hint"]						= hint;
				}
				return ds;
			}
			catch(DbException e)			{ return DbTool.GetResultDs(e.Result, e.ErrorMsg); }
		}

		private DataStore Update()
		{
			try
			{
				DataStore ds						= DbTool.GetResultDs(DbResult.Success);

				DataForm df							= RequestDs.Forms("RecData");
				string hint							= "";
				if(CheckIsValidate(df, out hint))
				{
					DbRecord rec					= new DbRecord(dbAdmin, "WfConsign", df.GetValue("Id"));

					// ConsignTime is reset to the current time on every successful update.
					df.SetValue("ConsignTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

					rec.SetData(df);
					rec.Update();
					ds["Flag"]						= "T";
				}
				else
				{
					ds["Flag"]						= "F";
					ds["Hint"]						= hint;
				}
				return ds;
			}
			catch(DbException e)			{ return DbTool.GetResultDs(e.Result, e.ErrorMsg); }
		}

		private DataStore Delete()
		{
			try
			{
				DataForm df							= RequestDs.Forms("RecData");

				DbTable dt							= new DbTable(dbAdmin, "WfConsign");
				DbResult result						= dt.DeleteRecord(df.GetValue("Id"));
				
				DataStore ds						= DbTool.GetResultDs(result);

				// Flag is "T" only when DeleteRecord returns Success.
				ds["Flag"]						= result == DbResult.Success ? "T" : "F";
				return ds;
			}
			catch(DbException e)			{ return DbTool.GetResultDs(e.Result, e.ErrorMsg); }
		}

		//添加验证方法
		private bool CheckIsValidate(DataForm df, out string hint)
		{
			hint							= "";
			if(df != null)
			{
				//委托只允许创建一个有效的流程
				string condId				= "";
				// When the form has an Id, as on update, that row is excluded so a record does not
				// conflict with itself.
				if(df.GetValue("Id") != "")
					condId					= " and Id<>'" + (df.GetValue("Id") ?? "").Replace("'", "''") + "'";
				string[] defIds				= df.GetValue("FlowDefId").Split(",".ToCharArray());
				string[] defNames			= df.GetValue("FlowDefName").Split(",".ToCharArray());
				string consignorId			= (df.GetValue("ConsignorId") ?? "").Replace("'", "''");
				for(int i=0; i<defIds.Length; i++)
				{
					// Each definition is checked separately, and quotes are doubled before being
					// embedded. Every conflict adds one hint line, so two conflicting flows give
					// two lines.
					if(dbAdmin.CheckIsExist("select Id from WfConsign where FlowDefId = '" + defIds[i].Replace("'", "''") + "' and ConsignorId='" + consignorId + "' and IsEffect='T' " + condId))
						hint				+= "委托人: " + df.GetValue("ConsignorName") + "   有效流程: " + defNames[i] + "  已经被委托！\n";
				}

				// The request is valid only when no conflict was found.
				if(hint == "")	return true;
				else			return false;
			}
			else
			{
				// A missing form fails with a fixed hint instead of throwing.
				hint						= "参数传入失败！";
				return false;
			}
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
