/*
 * Looks up form items that are joined to HTML input controls and stores the values those controls
 * hold for each activity instance. The single instance is created on first access to Instance,
 * because the constructor is private. Lookups either query the database by form id or input name,
 * or filter a form's cached control table. Value writes and deletes go through a new
 * HtmlInputControlRuleService created on each call. SetInputValue first counts existing rows to
 * choose between update and add.
 */
#region [Class] HtmlInputControlFactory

using System;
using System.Data;
using System.Linq;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form {
	/// <summary>
	/// 环节输入控件类
	/// </summary>
	public class HtmlInputControlFactory {
		#region [Constructor] HtmlInputControlFactory()
		private static HtmlInputControlFactory _instance;
		public static HtmlInputControlFactory Instance {
			get {
				// The instance is built on the first read and reused after that.
				if (_instance == null) {
					_instance = new HtmlInputControlFactory();
				}
				return _instance;
			}
		}

		private HtmlInputControlFactory() {
		}
		#endregion

		#region [Methord]
		/// <summary>
		/// 取得所有环节输入控件
		/// </summary>
		public DataTable GetFormItemDataTable(Form form) {
			DataTable table;
			string sql = @"
				SELECT a.Id,b.InputName
					FROM Frm_FormItems a,Frm_HtmlInputControls b 
						WHERE A.Id = b.Id and a.FormId =?
			";
			// The result has one row per form item of this form that has a matching input control,
			// holding its Id and InputName.
			DbUtils.RunSelectCommand(sql, out table, DbUtils.MakeGuidInParam("FormId", form.Id));
			return table;
		}

		/// <summary>
		/// 根据环节输入控件名取得环节输入控件数据
		/// </summary>
		public Guid GetFormItemId(Form form, string frmItemName) {
			// A null name throws, but an empty name is still looked up.
			if (frmItemName == null) {
				throw new ArgumentNullException("InputControl name can not be null!");
			}

			// Single quotes are doubled for the DataTable filter syntax, so O'Neil is matched as
			// 'O''Neil'. Only the first matching row is used.
			DataRow[] rows = form.AllHtmlInputControlDataTable.Select("InputName='" + frmItemName.Replace("'", "''") + "'");
            if (rows.Length > 0)
            {
                return DbUtils.GetGuidValue(rows[0]["Id"]);
            }
            else
            {
                // Guid.Empty means the name is not on this form.
                return Guid.Empty;
            }
		}
        /// <summary>
        /// 根据环节输入控件名取得环节输入控件数据
        /// </summary>
        public Guid GetFormItemId(Guid formId, string frmItemName)
        {
            if (frmItemName == null)
            {
                throw new ArgumentNullException("InputControl name can not be null!");
            }
            DataTable table;
            string sql = @"
					SELECT a.*
						FROM Frm_FormItems a,Frm_HtmlInputControls b 
							WHERE A.Id = b.Id and b.InputName = ? and a.FormId =?
				";

            // Unlike the Form overload, this queries the database directly and does not use a
            // cached table. The name is sent as a 50-character NVarChar parameter.
            DbUtils.RunSelectCommand(sql, out table, DbUtils.MakeNVarCharInParam("InputName", frmItemName, 50)
                , DbUtils.MakeGuidInParam("FormId", formId));
            // A null table or no rows both give Guid.Empty.
            if (table == null || table.Rows.Count == 0)
            {
                return Guid.Empty;
            }
            Guid id;
            DbUtils.GetValue(table.Rows[0], "Id", out id);

            return id;
        }
		/// <summary>
		/// 批复整个数据流
		/// </summary>
		public void AddInputValue(HtmlControl inputControl, Guid activityInsId, string inputValue) {
			HtmlInputControlRuleService ruleService = new HtmlInputControlRuleService ();
			ruleService.AddValue (inputControl.Id, activityInsId, inputValue);
		}

		/// <summary>
		/// 是否有值存在已存在输入框中
		/// </summary>
		public bool HasInputValue(HtmlControl inputControl, Guid activityInsId) {
			string sql = @"
					SELECT count(*)
					FROM Frm_FormItemValues
					where FormItemId= ? and	 ActivityInsId =?
				";

			// The count is cast straight to int, and any positive count counts as an existing
			// value.
			int cnt = (int)DbUtils.RunScalarCommand (sql, 
				DbUtils.MakeGuidInParam ("FormItemId", inputControl.Id ),
				DbUtils.MakeGuidInParam ("ActivityInsId", activityInsId ));
			return cnt > 0;
		}

		/// <summary>
		/// 将值批复整个数据流
		/// </summary>
		public void SetInputValue(HtmlControl inputControl, Guid activityInsId, string inputValue) {
			HtmlInputControlRuleService ruleService = new HtmlInputControlRuleService ();
			// The update-or-add choice depends on this count, so a pair that already has a value
			// is updated, not added a second time.
			if (HasInputValue (inputControl, activityInsId)) {
				ruleService.UpdateValue (inputControl.Id, activityInsId, inputValue);
			} else {
				ruleService.AddValue (inputControl.Id, activityInsId, inputValue);
			}
		}

		/// <summary>
		/// 从当前的处理环节中删除数据
		/// </summary>
		public void RemoveInputValue(HtmlControl inputControl, Guid activityInsId) {
			HtmlInputControlRuleService ruleService = new HtmlInputControlRuleService ();
			ruleService.RemoveValue (inputControl.Id, activityInsId);
		}

		/// <summary>
		/// 从数据流中删除数据
		/// </summary>
		public void RemoveInputValue(HtmlControl inputControl) {
			HtmlInputControlRuleService ruleService = new HtmlInputControlRuleService ();
			// Only the control id is passed, with no activity instance, unlike the overload above.
			ruleService.RemoveValue (inputControl.Id);
		}

		public FormItemCollection GetInputControlGroup(HtmlInputControl item) {
			// Matches by the item's InputName only.
			return GetInputControlGroup (item.InputName);
		}

		/// <summary>
		/// 取得Grid控件具共享属性的输入框
		/// </summary>
		public FormItemCollection GetInputControlGroup(string inputControlName) {
			DataTable table;
			// There is no FormId filter, so items from every form that share this input name are
			// returned, in Sequence order.
			string sql = @"
					SELECT A.* 
						FROM Frm_FormItems A, Frm_HtmlInputControls B
							WHERE A.Id = B.Id AND B.InputName  = ?
							Order by A.Sequence
					";

			DbUtils.RunSelectCommand(sql, out table, DbUtils.MakeNVarCharInParam("InputName", inputControlName, 50));
			return new FormItemCollection (table);
		}
		#endregion
	}
}
#endregion
