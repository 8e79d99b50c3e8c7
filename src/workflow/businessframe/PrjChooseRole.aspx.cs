/*
 * Supplies the choices for picking a role type. ResponseDs holds an empty list "Default" and an
 * enum "Type". The enum is built from the Name and Id columns of OGPropertyType and followed by
 * three fixed entries. A DbException is passed to ErrorHandle.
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
	/// PrjChooseRole 的摘要说明。
	/// </summary>
	public class PrjChooseRole : PageBase
	{
		private DbAccess dbAccess=new DbAccess(Config.Get("System","AdminCntString"));
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The empty Default list is added before the query, so it is present even when the
			// query fails.
			ResponseDs=new DataStore();
			DataList data=new DataList();
			data.SetName("Default");
			ResponseDs.Add(data);

			try
			{
				string sql="SELECT * FROM OGPropertyType";
				DataList list=new DbTool(dbAccess).SelectList(sql);
				DataEnum colist;
				// When SelectList returns null, Type is an empty enum without the fixed entries.
				if(list!=null)
				{
					colist=DbTool.DataListToDataEnum(list,"Name","Id");
					// The fixed entries are appended after the database types, with the values
					// USER, PrjRole and NodeRole.
					colist.AddItem("用户","USER");
					colist.AddItem("项目角色","PrjRole");
					colist.AddItem("负责人","NodeRole");
				}
				else
				{
					colist=new DataEnum();
				}
				colist.SetName("Type");
				ResponseDs.Add(colist);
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
