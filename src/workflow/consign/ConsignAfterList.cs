/*
 * Lists consignment records from vw_ConsignedList with paging and filtering. QueryBuilder merges
 * the qryTmplXml template with the posted "Query" form, or with the template's default form, into
 * WHERE, ORDER BY and paging values. When IsSingle is "T" and a user state exists, rows are
 * narrowed to those where that user is the consignor or the consignee. The reply holds the query
 * form, carrying its page index, and a data list named "Default".
 */
using System;
using Goodway.Data;
using Goodway.Web;

namespace workflow.consign
{
	/// <summary>
	/// 委托记录查询列表服务器端类。
	/// </summary>
	public class ConsignAfterList: PageBase
	{
		//列表常量定义
		const string			qryTmplXml					=
			"<Form Name='Query' OrderBy='Id:Desc;' PageIndex='RCPP:15'> "+
				"<Consignor></Consignor>"+
				"<RelateName Match='LK'></RelateName>"+
				"<CreateTimeStart InnerName='CreateTime' Match='FR'></CreateTimeStart>"+
				"<CreateTimeEnd InnerName='CreateTime' Match='TO'></CreateTimeEnd>"+
			"</Form>";

		/// <summary>
		/// The list shares the same admin connection string as the edit pages.
		/// </summary>
		private DbAccess dbAccess				= new DbAccess(Goodway.Public.Config.Get("System", "AdminCntString"));
		
		public ConsignAfterList()
		{
			// Login stays required here, which Select relies on for the IsSingle filter through
			// UserState.
			IsCancelLogin						= false;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			DataStore	ds						= null;
			// Only "default" and "query" are handled; any other action returns "null".
			switch(RequestAction.ToLower())
			{
				case "default" :
				case "query" :
					ds							= Select();
					break;
			}
			// 输出应答,非正常返回(正常情况应在插入或修改方法中直接输出).
			if(!IsSubmit)
			{
				if(ds == null)					Response.Write("null");
				else							Response.Write(ds.ToString());
				Response.End();
			}
			else
			{
				if(ds == null)					ResponseDs	= new DataStore();
				else							ResponseDs	= ds;
			}
		}

		private DataStore Select()
		{
			DataStore	ds						= new DataStore();
			DataList	dl						= null;

			// 创建查询模板对象.
			DataForm	df						= new DataForm(qryTmplXml);
			// 获取查询条件DataForm,若无则使用默认查询记录集
			DataForm	qryDf					= RequestDs.Forms("Query");
			// null 使用默认
			if(qryDf == null)					qryDf		= Goodway.Data.QueryBuilder.GetDefaultForm(df);
			// 创建查询串对象
			QueryBuilder query					= new QueryBuilder(df, qryDf);
			string condition					= query.GetSimpleWhereString();
			// An empty WHERE becomes " 1=1", so the " and (...)" clause appended below still has a
			// left operand.
			if(condition.Trim().Equals(""))		condition	+= " 1=1";

			string isSingle						= RequestDs["IsSingle", ""];
			if (isSingle == "T" && UserState != null)
			{
				// A null UserId becomes empty, and quotes are doubled, so "a'b" is embedded as
				// 'a''b'.
				string userId					= (UserState.UserId ?? "").Replace("'", "''");
				condition						+= " and (ConsignorId='" + userId + "' or ConsigneeId='" + userId + "')";
			}
			// IsSingle is echoed back even when it is empty.
			ds["IsSingle"]						= isSingle;

			// 通过查询串精简方法得出的查询结果
			DbTable table;
			// 查询记录集
			try
			{
				// 创建缺省添加表对象
				table							= new DbTable(dbAccess, "vw_ConsignedList", query.GetOrderByString(), condition);
				// 使用查询得出的条件查询数据库
				PageIndex pi					= query.GetPageIndex();
				// After the select, the query form's PageIndex attribute is set from pi, so the
				// client gets back the page index that was used.
				dl								= table.SelectDataList(pi);
				dl.SetName("Default");
				// 改变html页码
				qryDf.SetAttr("PageIndex", pi.ToString());
				ds.Add(qryDf);
				ds.Add(dl);
			}
			catch(DbException e)				{ ErrorHandle(e.Result, e.ErrorMsg); }

			// On a DbException, ErrorHandle runs and the store may lack the form and the list.
			return ds;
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
			this.Load							+= new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
