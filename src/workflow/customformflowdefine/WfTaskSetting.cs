/*
 * Turns a comma-separated list of ids into a comma-separated list of names. Page_Load passes the
 * upper-cased request action as the isRole flag: "T" reads Name from OgProperty, and anything else
 * reads UserName from OgUser. Only non-submit requests write a response. The store carries a
 * NoError result and a Names parameter, and that parameter is empty when any step fails.
 */
namespace workflow.customformflowdefine
{
    using Goodway.Data;
    using Goodway.Public;
    using Goodway.Web;
    using System;
	using System.Data;

    public class WfTaskSetting : PageBase
    {
        private DbAccess dbAccess = new DbAccess(Config.Get("System", "AdminCntString"));

        private void Page_Load(object sender, EventArgs e)
        {
            if (!base.IsSubmit)
			{
				// Because the action is upper-cased, the action "t" also selects the OgProperty
				// lookup.
				DataStore store = GetNames(base.RequestAction.ToUpper());
				base.Response.Write(store.ToString());
				base.Response.End();
			}
        }


		/// <summary>
		/// 获取角色名称
		/// </summary>
		private DataStore GetNames(string isRole)
		{
			DataStore store = DbTool.GetResultDs(DbResult.NoError);
			DataParam names = new DataParam("Names", "");
			
			try
			{
			 	DataParam ids = base.RequestDs.Params("Ids");
			    string[] idValues = ids.GetValue().Split(',');

			    string quotedIds = "";
			    foreach(string idValue in idValues)
			    {
			    	// Only the last eight characters of each entry are kept as the id, so
			    	// "R_12345678" gives "12345678". An entry shorter than eight characters
			    	// throws, and the catch then returns empty Names.
			    	string id = idValue.Substring(idValue.Length-8);
				    quotedIds = quotedIds + "'" + id.Replace("'", "''") + "',";
			    }
			    
			    // The trailing comma left by the loop is cut off, so the ids a and b become
			    // "'a','b'".
			    quotedIds = quotedIds.Substring(0, quotedIds.Length - 1);
				string sqlStr = "";
				if(isRole == "T")
					sqlStr = "SELECT Name FROM OgProperty WHERE Id IN(" + quotedIds + ")";
				else
					sqlStr = "SELECT UserName AS Name FROM OgUser WHERE Id IN(" + quotedIds + ")";
						
				string nameList = "";
				DataTable dt = this.dbAccess.QueryDataTable(sqlStr);
				            
				foreach(DataRow dr in dt.Rows){
				    nameList = nameList + dr["Name"].ToString() + ",";
				}
				// The trailing comma is removed from the names. When no row matches, nameList is
				// empty, Substring throws, and the catch returns an empty Names value.
				names.SetValue(nameList.Substring(0, nameList.Length - 1));
				
				store.Add(names);
				
				return store;
			}
			catch
			{
				// Any exception ends here, not only database errors, and it yields empty Names
				// under the same NoError result.
				names.SetValue("");
				store.Add(names);
				
				return store;
			}
		}

		#region Web Form 设计器生成的代码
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
