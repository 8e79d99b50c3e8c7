/*
 * Builds a step-by-task grid for one workflow instance and renders it as HTML table rows.
 * Work-list rows are read from WfWorkList and rows that share a TaskId are merged into one. Task
 * names come from a depth-first walk of the flow's XML definition, starting at its StartTask
 * element. PackUpData places each merged row in a string[,] whose first index is the step and
 * whose second is the task, and Builder then marks connector cells between consecutive steps. The
 * head and body methods read that array and IsFlowEnd, so the constructor fills both before
 * rendering, and the body passes each step cell through cellHtmlDelegate.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Text;
using System.Web;
using System.Xml;
using Goodway.Data;
using Goodway.Function;
using Goodway.Workflow;
using Goodway.Public;


namespace workflow.businessframe
{
	/// <summary>
	/// WfDetailList 的摘要说明。
	/// </summary>
	public class WfDetailList
	{
		#region Fileds
		//匿名或委托方法
		public cellHtmlDelegate cellHtmlDelegate = null;
		/// <summary>
		/// Created in the constructor and initialised with the head, body and foot delegates below.
		/// </summary>
		public EasyTable detailTable = null;
		public HeadDelegate headDelegate = null;
		public BodyDelegate bodyDelegate = null;
		public FootDelegate footDelegate = null;
		
		//数据源
		private string[,] data = null;

		//流程是否结束
		private bool IsFlowEnd = false;
		#endregion

		#region fields
		/// <summary>
		/// Every query in this class goes through this connection, built from the
		/// System/AdminCntString setting.
		/// </summary>
		private DbAccess admindbAccess = new DbAccess(Goodway.Public.Config.Get("System", "AdminCntString"));
		private const string spanCell = "<SPAN style=\"width:50\">:@p1</SPAN>";
		private const string spanShell = "<SPAN style=\"width::@p1\"></SPAN>";
		private const string titlex = "步骤:";
		private const string titley = ":@p2";
		private const string titlec = "环节\\步骤";
		private int cellWidth = 20;
		#endregion

		#region Constructors
		
		/// <summary>
		/// Builder runs first so that data and IsFlowEnd are set before the rendering delegates,
		/// which read them, are handed to the table.
		/// </summary>
		public WfDetailList(string flowId)
		{
			//通过挖掘数据源（有缺陷目前）
			this.Builder(flowId);

			//实例化匿名方法
			headDelegate = new HeadDelegate(this.HeadHTML);
			bodyDelegate = new BodyDelegate(this.BodyHTML);
			footDelegate = new FootDelegate(this.FootHTML);
			detailTable = new EasyTable();
			// BodyHTML calls this field for each step cell, so assigning another delegate after
			// construction changes how those cells render.
			this.cellHtmlDelegate = new cellHtmlDelegate(CellHTML);

			//5.初始化
			detailTable.Init(headDelegate, bodyDelegate, footDelegate);
			
		}
	
		/// <summary>
		/// Single quotes are doubled so the id stays inside the SQL literal, and a null id queries
		/// an empty id. Ordering by Id ascending gives the step order of the grid.
		/// </summary>
		private System.Data.DataTable FetchFlowData(string flowId)
		{
			//2.装载实例对象流程数据
			string sql = "SELECT * FROM WfWorkList WHERE FlowId='" + (flowId == null ? "" : flowId.Replace("'", "''")) + "' ORDER BY  Id ASC ";
			return admindbAccess.QueryDataTable(sql);
		}


		/// <summary>
		/// Maps task id to task name in the walk's first-visit order, which becomes the column
		/// order. The definition must contain a StartTask element with an ID attribute, or reading
		/// that ID throws.
		/// </summary>
		private System.Collections.Specialized.NameValueCollection FetchTacheName(string flowId)
		{
			System.Collections.Specialized.NameValueCollection tacheNames = new System.Collections.Specialized.NameValueCollection();	
			
			//3.装载流程定义及环节名称
			string sql = "SELECT LogicDefine FROM WfFlow WHERE Id='" + (flowId == null ? "" : flowId.Replace("'", "''")) + "' ";
			string logicDefine = admindbAccess.QueryValue(sql).ToString();
			System.Xml.XmlDocument xmlforms = new System.Xml.XmlDocument();
			xmlforms.XmlResolver = null;
			xmlforms.LoadXml(logicDefine);
			XmlNodeList taskList = xmlforms.DocumentElement.SelectNodes("/FlowDrawDefine/Elements/Element [@Type=\"StartTask\"  or @Type=\"NormalTask\"]");
			XmlNode startTaskNode = xmlforms.DocumentElement.SelectSingleNode("/FlowDrawDefine/Elements/Element [@Type=\"StartTask\"]");
			this.GetNodeId(startTaskNode.Attributes.GetNamedItem("ID").Value, xmlforms.DocumentElement, ref tacheNames);

			return tacheNames;
		}

		/// <summary>
		/// Depth-first walk along Outgoing items whose Condition has no 'F'. A task's name is added
		/// only on the first visit, so each id appears once and keeps its first-visit position; a task
		/// already visited is not walked again, so a loop of routes ends. A route to a task with no
		/// element, such as END, adds no column.
		/// </summary>
		private void GetNodeId(string nodeId, XmlElement xmlEle, ref System.Collections.Specialized.NameValueCollection tacheNames)
		{
			if (tacheNames.Get(nodeId) != null || xmlEle.SelectSingleNode("//Element [@ID='" + nodeId + "']") == null) return;
			XmlNodeList outgoingList = xmlEle.SelectNodes("//Element [@ID='" + nodeId + "']//Setting//Lists//List [@Name='Outgoing']//Item[ not (contains(@Condition,'F'))]");
			// The element must hold a BasicInfo form with a Name node; its text becomes the column
			// title.
			if (tacheNames.Get(nodeId)==""||tacheNames.Get(nodeId)==null)tacheNames.Add(nodeId, xmlEle.SelectSingleNode("//Element [@ID='" + nodeId + "']//Setting//DataStore//Forms//Form [@Name='BasicInfo']//Name").InnerText);
			foreach (XmlNode outgoingNode in outgoingList)
				this.GetNodeId(outgoingNode.Attributes.GetNamedItem("TaskId").Value, xmlEle, ref tacheNames);

		}

		/// <summary>
		/// Returns the 1-based position of tacheId, which matches its grid column after the label
		/// column, or 0 when the id is absent. For names A,B, task B gives 2.
		/// </summary>
		private int GetTacheNo(System.Collections.Specialized.NameValueCollection tacheNames, string tacheId)
		{
			for (int i=0;i<tacheNames.Count;i++)
                if (tacheNames.GetKey(i) == tacheId) return i+1;
			return 0;
		}

	

		#endregion


		#region INTERFACE

		//数据加工成二维数组
		public string[,] PackUpData(string flowId)
		{
			System.Data.DataTable originaldt = this.FetchFlowData(flowId);
			System.Collections.Specialized.NameValueCollection tacheNames = this.FetchTacheName(flowId);
			System.Data.DataTable celldt = this.AlterData(originaldt);

			int rowCount = celldt.Rows.Count;
			int colCount = tacheNames.Count;
			int rowDataCount = rowCount + 1;
			int colDataCount = colCount + 1;
			int cellCount = rowDataCount*colDataCount;
			int readPosi = 0;
			// Example: tasks A,B and merged rows with TaskDefineIds A,B,A give a 4x3 array.
			// data[0,*] holds the corner title, A and B; data[1..3,0] hold 步骤:1 to 步骤:3; and
			// data[1,1], data[2,2] and data[3,1] hold the row strings.
			string[,] data = new string[rowDataCount, colDataCount];

			for (int cy = 0;cy<colDataCount;cy++)
			{
				for (int rx = 0;rx<rowDataCount;rx++)
				{
					if (rx==0 && cy==0)  //1. 首位坐标是否 环节/步骤
					{
						data[rx, cy] = titlec;
					}
					else  //否则计算真实坐标
					{
						int rx2 = rx - 1;
						int cy2 = cy - 1;

						if (rx == 0)
						{
							data[rx, cy] = tacheNames.Get(cy2); //填充  步骤名
						}
						else if (cy == 0)
						{
							data[rx, cy] = titlex + rx; //填充  X 步骤
						}
						else if (rx2 == readPosi) //当发现逻辑表关系
						{
							//获取环节编号
							int tacheNo=this.GetTacheNo(tacheNames, celldt.Rows[readPosi]["TaskDefineId"].ToString());

							//配载数据
							data[rx, tacheNo] = celldt.Rows[rx2]["OwnerUserId"].ToString()
								+ ";" + celldt.Rows[rx2]["OwnerUserName"].ToString()
								+ ";" + celldt.Rows[rx2]["Id"].ToString()
								+ ";" + celldt.Rows[rx2]["CreateTime"].ToString()
								+ ";" + celldt.Rows[rx2]["FinishTime"].ToString();
                            // readPosi tracks rx2, so each column pass places every merged row in
                            // its own task column, whatever cy is. The cell text is
                            // userid;username;id;createtime;finishtime, each part comma-joined for
                            // merged rows.
                            readPosi = readPosi + 1;
						}
						else { }
					}
				}
				// Resetting readPosi makes the next column pass walk the merged rows again from
				// the first.
				readPosi = 0;
			}

			
			return data;
		}

		#endregion

		#region 内部处理
		/// <summary>
		/// Collapses work-list rows that share a TaskId into one row each, kept in the order of
		/// first occurrence.
		/// </summary>
		private DataTable AlterData(System.Data.DataTable dt)
		{
			//1.构建新表结构
			System.Data.DataTable dtNew = new DataTable();
			System.Data.DataColumn dc = new DataColumn("Id");
			dtNew.Columns.Add(dc);
			dc = new DataColumn("OwnerUserId");
			dtNew.Columns.Add(dc);
			dc = new DataColumn("OwnerUserName");
			dtNew.Columns.Add(dc);
			dc = new DataColumn("CreateTime");
			dtNew.Columns.Add(dc);
			dc = new DataColumn("FinishTime");
			dtNew.Columns.Add(dc);
			dc = new DataColumn("TaskId");
			dtNew.Columns.Add(dc);
			dc = new DataColumn("TaskDefineId");
			dtNew.Columns.Add(dc);
			dc = new DataColumn("DispatchType");
			dtNew.Columns.Add(dc);
			dc = new DataColumn("State");
			dtNew.Columns.Add(dc);

			//2.加载其他表记录
			DataRow drNew = null;
			// A row is skipped when its TaskId already appears in an earlier merged TaskId list.
			// Wrapping both sides in commas makes the like match whole ids only, so T1 does not
			// match T12.
			foreach (DataRow dr in dt.Rows)
			{
				//(注意)过滤通过同一物理环节产生的多记录集(RS条件串)
				if (dtNew.Select("',' + TaskId + ',' like '%," + dr["TaskId"].ToString() + ",%'").Length > 0) continue;


				//查询环节记录
				DataRow[] drs = dt.Select("TaskId='" + dr["TaskId"].ToString() + "'");   

				//构造新记录集
				drNew = dtNew.NewRow();

				// Id, user, name, finish time and TaskId are comma-joined across the merged rows;
				// the other columns come from the first row. Example: (Id 5, T1, u1) and (Id 6,
				// T1, u2) become Id '5,6', OwnerUserId 'u1,u2' and TaskId 'T1,T1'.
				drNew["Id"] = GetString(drs, "Id");
				drNew["OwnerUserId"] = GetString(drs, "OwnerUserId");
				drNew["OwnerUserName"] = GetString(drs, "OwnerUserName");
				drNew["CreateTime"] = drs[0]["CreateTime"].ToString();
				drNew["FinishTime"] = GetString(drs, "FinishTime");
				drNew["TaskId"] = GetString(drs, "TaskId");
				drNew["TaskDefineId"] =  drs[0]["TaskDefineId"].ToString();
				drNew["DispatchType"] = drs[0]["DispatchType"].ToString();
				drNew["State"] = drs[0]["State"].ToString();

				//加入到新记录
				dtNew.Rows.Add(drNew);
			}

			//3.判断流程是否结束
			if (dt.Select("State='New'").Length > 0) this.IsFlowEnd = false;
			else this.IsFlowEnd = true;
			
			// IsFlowEnd is now true only when no work-list row has State 'New', which includes an
			// empty list; BodyHTML and CellHTML read it.
			return dtNew;
		}

		//多个主操作串的话
		private string GetString(DataRow[] drs, string colName)
		{
			// Joins the column's values with commas in row order and drops the trailing comma; an
			// empty array gives ''. Empty values keep their slot, so one finish time plus an empty
			// one gives 't1,', which CellHTML splits into two entries.
			StringBuilder sb = new StringBuilder();
			foreach (DataRow dr in drs)
			{
				sb.Append(dr[colName].ToString() + ",");
			}
			if (sb.Length > 0) return sb.ToString().Remove(sb.ToString().Length - 1, 1);
			else return "";
		}

		//预处理数据源
		private void Builder(string flowId)
		{
			StringBuilder sb = new StringBuilder();
			this.data = this.PackUpData(flowId);
			// y is the task column of the last step that had a cell; a step with no cell leaves it
			// unchanged.
			int y = 0;
			for (int x = 1; x <= this.data.GetUpperBound(0);x++ )
			{
				// Only the first non-null cell from column 1 onward is used, and the break ends
				// the scan of that row.
				for(int y2=1;y2<= this.data.GetUpperBound(1);y2++)
				{          
					if (this.data[x, y2] != null)
					{
						// When consecutive steps sit in different columns, the earlier row gets
						// '0' in each column strictly between them, plus '14' in the new column if
						// it is higher or '24' if lower. Example: step 1 in column 1 and step 2 in
						// column 3 give data[1,2]='0' and data[1,3]='14'; step 3 in column 2 then
						// gives data[2,2]='24'.
						if (y != 0 && y != y2)
						{
							this.FillinDirect(ref this.data, x - 1, y, y2);  //防止同行合并
							this.data[x-1, y2] =Convert.ToString(y > y2 ? 24 : 14);//上横转下横

							y =y2;
							break;
						}
						else
						{
							y = y2;
							break;
						}
					}
				}
			}           
		}

		/// <summary>
		/// Writes '0' into row x for the columns strictly between the two; adjacent or equal
		/// columns write nothing. Example: columns 3 and 1 fill column 2 only.
		/// </summary>
		private void FillinDirect(ref string[,] celldata,int x, int oldy,int currenty)
		{
			int uy = oldy > currenty ? oldy : currenty;
			int ly = (oldy < currenty ? oldy : currenty) + 1;
			for (int y=ly;y <uy;y++)
			{
				celldata[x,y] = "0";
			}

		}

		#endregion

		#region Html返回
		//返回详细标题
		private string HeadHTML()
		{
			// Header cells come from data[x,0], the corner title followed by the step labels, so
			// steps run across the page and tasks run down it; each value is HTML-encoded.
			StringBuilder sb = new StringBuilder();
			string frag = "<TD width=\"200\"><span class=\"STYLE5\" style='font-weight: bold;'>:@p1</span></TD>";
			sb.Append("<TR align='center' style=\"background-image:url(/workflow/images/title_bg.jpg)\">");

			for (int x = data.GetLowerBound(0); x <= data.GetUpperBound(0); x++)
				sb.Append(frag.Replace(":@p1", HttpUtility.HtmlEncode(data[x, 0])));
			sb.Append("</TR>");

			return sb.ToString();
		}

		//返回详细主体
		private string BodyHTML()
		{
			// Emits one table row per task column y. Cell x=0 is the encoded task name, and the
			// rest go through cellHtmlDelegate with the last step index. When the flow has ended,
			// the last step's cell in the last task column is first overwritten with end-image
			// markup, which CellHTML appends unencoded because it has no semicolon.
			StringBuilder sb = new StringBuilder();
			string frag = @"<TD  align=""center"" valign=""middle"" >:@p1</TD>";
			string fragx = @"<TD align=""center"" valign=""middle""  style="" background-image:url(/workflow/images/left_title_bg.jpg); background-repeat:repeat-y;"" class=""STYLE10"" >:@p1</TD>";

			//补充流程最终状态
			if (this.IsFlowEnd)  //流程是否结束
				data[data.GetUpperBound(0), data.GetUpperBound(1)] = "<table align='center' valign='middle' cellSpacing='1'  ><tr><td valign='middle' align='center'><img src='/workflow/images/flowEnd.gif' \\></td></tr></table>";

			//产生合并列记录并嵌套重新归纳
			for (int y = 1; y <= data.GetUpperBound(1); y++)
			{
				sb.Append("<TR >");

				for (int x = 0; x <= data.GetUpperBound(0); x++)
				{
					if (x != 0 && y != 0) sb.Append(frag.Replace(":@p1", this.cellHtmlDelegate(data[x, y], x, data.GetUpperBound(0))));
					else sb.Append(fragx.Replace(":@p1", HttpUtility.HtmlEncode(data[x, y]) + "<DIV STYLE='height:80px;'></DIV>"));
				}
				sb.Append("</TR>");
			}
			return sb.ToString();
		}

		//返回页脚
		private string FootHTML()
		{
			return "";
		}



		//脚本参数编码
		private static string ScriptArg(string value)
		{
			// Values sit inside a JavaScript string within a double-quoted onclick attribute, so
			// they are JavaScript-escaped first and then HTML-encoded; the browser undoes the HTML
			// encoding before running the script.
			return HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(value));
		}

		//数据与显示映射
		private string CellHTML(string paramsValue, int x, int maxx)
		{
			// Null or empty input returns '' with no wrapper. A value with a semicolon is a task
			// cell: fields[0] and fields[2] go to OnLinkView, fields[3] is shown as the dispatch
			// time, and names and finish times are paired by index, with an empty time showing
			// 未执行.
			StringBuilder sb = new StringBuilder("<table cellSpacing='1' align='center' STYLE='width:190px;'><tr><td align=\"center\" valign=\"middle\">");

			// 格式 userid;username;id;createtime;finishtime
			string url = "";
			string imgPath = "/workflow/images/";
			string imgName = "auditico.gif";

			//容量校检
			if (paramsValue == "" || paramsValue == null) return "";
			else
			{
				//是否记载员工 及信息
				if (paramsValue.IndexOf(";") != -1)
				{
					string[] fields = paramsValue.Split(';');
					// The last step column gets a bordered box, green when the flow has ended and
					// red-bordered otherwise.
					if (x == maxx) //当单元格的横坐标是尾坐标时
					{
						if (this.IsFlowEnd)
						{
							sb.Append(@"<table style=""background-color:#66FF33;cursor:hand;"" onmouseout=""OnMouseOutView(this);"" onmouseover=""OnMouseOverView(this);"" onclick=""OnLinkView(this,'" + ScriptArg(fields[0]) + @"','" + ScriptArg(fields[2]) + @"');"" border=1 borderColor='#66FF33' cellpadding=""0"" cellspacing=""0""><tr><td>");
							sb.Append("<table style=\"font-size:9pt;\"   cellpadding=\"3\" cellspacing=\"0\">");
						}
						else
						{
							sb.Append(@"<table style=""background-color:#669AD3;cursor:hand;"" onmouseout=""OnMouseOutView(this);"" onmouseover=""OnMouseOverView(this);"" onclick=""OnLinkView(this,'" + ScriptArg(fields[0]) + @"','" + ScriptArg(fields[2]) + @"');"" border=1 borderColor='red' cellpadding=""0"" cellspacing=""0""><tr><td>");
							sb.Append("<table style=\"font-size:9pt;\"   cellpadding=\"3\" cellspacing=\"0\">");
						}

					}
					else
					{
						sb.Append(@"<table style=""background-color:#669AD3;cursor:hand;"" onmouseout=""OnMouseOutView(this);""  onmouseover=""OnMouseOverView(this);"" onclick=""OnLinkView(this,'" + ScriptArg(fields[0]) + @"','" + ScriptArg(fields[2]) + @"');"" cellpadding=""1"" cellspacing=""1""><tr><td>");
						sb.Append("<table style=\"font-size:9pt;\" cellpadding=\"3\" cellspacing=\"0\">");
					}

					sb.Append("<tr bgcolor=\"#E7F1FB\"><td><span class=\"STYLE8\">流程分发时间：</span><br>" + HttpUtility.HtmlEncode(fields[3]) + "</td></tr>");
					sb.Append("<tr bgcolor=\"#E7F1FB\"><td><span class=\"STYLE8\">该环节执行人：</span>");
					string[] names = fields[1].Split(',');  //没有在此进行对Id的聚合
					string[] finishTimes = fields[4].Split(',');
					// Both arrays are built by GetString over the same merged rows, so each name
					// has a finish-time slot at the same index.
					for (int i = 0; i < names.Length; i++)
					{
						sb.Append("<br>" + HttpUtility.HtmlEncode(names[i]) + "(" + (finishTimes[i] == "" ? "未执行" : HttpUtility.HtmlEncode(finishTimes[i])) + ")");
					}
					sb.Append("</td></tr>");
					sb.Append("</table></td></tr></table>");

				}
				else
				{
					// Values without a semicolon are Builder's connector codes, drawn as images;
					// any other text, such as the end-flow markup, is appended as it is.
					switch (paramsValue)
					{
						case "0":
							{
								sb.Append("<table align='right' cellSpacing='1' style='WIDTH: 70px;' ><tr><td align='right'><img src='/workflow/images/0.gif' width='15' height='70' \\>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</td></tr></table>");
								break;
							}
						case "14":
							{
								sb.Append("<table align='right' cellSpacing='1' style='WIDTH: 70px;' ><tr><td align='right'><img src='/workflow/images/14.gif' width='62' height='70' \\></td></tr></table>");
								break;
							}
						case "24":
							{
								sb.Append("<table align='right' cellSpacing='1' style='WIDTH: 70px;' ><tr><td align='right'><img src='/workflow/images/24.gif' width='62' height='70' \\></td></tr></table>");
								break;
							}
						default:
							{
								sb.Append(paramsValue);
								break;
							}
					}

				}
				// Closes the outer table opened at the start, for both branches.
				sb.Append("</td></tr></table>");
				return sb.ToString();
			}
		}

		#endregion
	}
}
