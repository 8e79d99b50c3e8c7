/*
 * Turns a tree of parsed XML or HTML nodes into rows of a form-item store, and removes such trees
 * again. CreateFormItem(XmlNode) picks a type-specific helper service from each node's lowercased
 * tag name, copies the node's attributes onto the new item, then recurses into the children with
 * that item as their parent. DropFormItem walks the same ParentId links bottom-up: it deletes the
 * children first, then reads the stored type code to choose the cleanup routine. The other methods
 * keep per-activity read and edit flags in Frm_FormItemActivities, and set reference, key-data and
 * input settings on the Frm_FormItems row.
 */
using System;
using System.Xml;
using System.Data;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Common;

using System.EnterpriseServices;

namespace Kingdee.ERP.HRMS.Form
{
	/// <summary>
	/// Under FormRuleService.CreateForm or DropForm, which run in one transaction, one failure
	/// anywhere in a recursive create or drop rolls back the whole tree of rows written in that
	/// transaction; called on its own, each statement commits.
	/// </summary>
	[Transaction(System.EnterpriseServices.TransactionOption.Required)]
	public class FormItemRuleService:BaseRule
	{
		/// <summary>
		/// Type codes written to Frm_FormItems.Type_. DropFormItem reads them back to choose the
		/// matching drop routine, so codes already stored must keep their numbers.
		/// </summary>
		public const int FormItemTypePlaceHoder = 0;
		public const int FormItemTypeLabel = 1;
		public const int FormItemTypeCheckBoxList = 2;
		public const int FormItemTypeDropDownList = 3;
		public const int FormItemTypeListBox = 4;
		public const int FormItemTypeRadioButtonList = 5;
		public const int FormItemTypeListControl = 6;
		public const int FormItemTypeLiteral = 7;
		public const int FormItemTypeTable = 8;
		public const int FormItemTypeTableCell = 9;
		public const int FormItemTypeTableRow = 10;
		public const int FormItemTypeTextBox = 11;
		public const int FormItemTypeHyperLink = 12;

		public const int FormItemTypeImage = 13;
		public const int FormItemTypeCheckBox = 14;
		public const int FormItemTypeRadioButton = 15;
		public const int FormItemTypeHtmlGenericControl = 16;
		public const int FormItemTypeHtmlImage = 17;
		public const int FormItemTypeHtmlInputFile = 18;
		public const int FormItemTypeHtmlInputText = 19;
		public const int FormItemTypeHtmlTable = 20;
		public const int FormItemTypeHtmlTableRow = 21;
		public const int FormItemTypeHtmlTableCell = 22;
		public const int FormItemTypeHtmlSelect = 23;
		public const int FormItemTypeHtmlTextArea = 24;
		public const int FormItemTypeReferenceItem = 25;

		/// <summary>
		/// Inserts one Frm_FormItems row under a new id and returns that id; every other create
		/// path in this class ends here.
		/// </summary>
		[AutoComplete]
		public Guid CreateFormItem(Guid frmId, int itemType, Guid parentId, int sequence,
			string name, string layout, string desc)
		{
			// The ? placeholders are bound by position, so the parameters passed to RunCommand
			// must follow this column order; the names given to DbUtils only label them.
			string strSQL = @"
					INSERT INTO Frm_FormItems
						(Id, FormId, Type_, ParentId, Sequence, Name, 
							Layout, Description)
							VALUES (?, ?, ?, ?, ?, ?, ?, ?)
					";

			// The id is made here, not taken from the caller. Detail tables such as Frm_Literals
			// and Frm_HtmlControls reuse the returned id as their own Id.
			Guid id = Guid.NewGuid();

			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("FormId", frmId),
				DbUtils.MakeInt32InParam("Type_", itemType),
				DbUtils.MakeGuidInParam("ParentId", parentId),
				DbUtils.MakeInt32InParam("Sequence", sequence),
				DbUtils.MakeNVarCharInParam("Name", name, 50),
				DbUtils.MakeNVarCharInParam("Layout", layout, 500),
				DbUtils.MakeNVarCharInParam("Description", desc, 500)
				);

			return id;
		}

		/// <summary>
		/// Fills in a free name and the next sibling sequence, then inserts the item with empty
		/// layout and description.
		/// </summary>
		[AutoComplete]
		public Guid CreateFormItem(Guid frmId, int itemType, Guid parentId)
		{
			// Tries names of the form item0, item1 and so on against this form, and returns the
			// first one not in use; for example, if item0 and item1 exist, the result is item2.
			string itemName = GernerateItemName(frmId);

			// Each new item goes after its existing siblings under the same parent.
			int sequence = GernerateSequence(frmId, parentId);

			return CreateFormItem(frmId, itemType, parentId, sequence,
				itemName, string.Empty, string.Empty);
		}

		private string GetString(System.Text.Encoding encoding, byte[] bytes)
		{
			return encoding.GetString(bytes);
		}

		/// <summary>
		/// Creates the item for one node and then, depth first, the items for all of its
		/// descendants, returning the id of the top item.
		/// </summary>
		[AutoComplete]
		public Guid CreateFormItem(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			bool exploreChildNode = true;
			//处理注释标记
			string tagName = xmlNode.Name.ToLower();
			switch (tagName)
			{
				case "#text":
					// A whitespace-only text node is kept as a literal holding a single space, so
					// spacing between elements survives without storing the raw whitespace.
					if (xmlNode.Value.Trim() == string.Empty)
					{
						itemId = CreateLiteral(frmId, parentId, " ");
						break;
					}

					// Any other text is expected to be Base64 of UTF-8 bytes; text that is not
					// valid Base64 makes Convert.FromBase64String throw a FormatException.
					string text = this.GetString(new System.Text.UTF8Encoding(),
						System.Convert.FromBase64String(xmlNode.Value));

					itemId = CreateLiteral(frmId, parentId, text);
					break;
				case "#comment":
					// Returning Guid.Empty means no item is created for a comment, and the flag
					// below stops any descent beneath it.
					itemId = Guid.Empty; //暂时丢弃注释标记
					exploreChildNode = false;
					break;
				case "referenceitem": //引用
					itemId = CreateReferenceItem(frmId, parentId, xmlNode);
					break;
				case "table": //Table
					itemId = CreateHtmlTable(frmId, parentId, xmlNode);
					break;
				case "tr":
					itemId = CreateHtmlTableRow(frmId, parentId, xmlNode);
					break;
				case "td":
					itemId = CreateHtmlTableCell(frmId, parentId, xmlNode);
					break;
				case "select":
					itemId = CreateHtmlSelect(frmId, parentId, xmlNode);
					break;
				case "textarea":
					itemId = CreateHtmlTextArea(frmId, parentId, xmlNode);
					break;
				case "input":
					itemId = CreateInputControl(frmId, parentId, xmlNode);
					break;
				case "img":
					itemId = CreateHtmlImage(frmId, parentId, xmlNode);
					break;
				// Tags with no case of their own, and other node kinds such as CDATA sections,
				// become generic HTML controls.
				default:
					itemId = CreateHtmlGenericControl(frmId, parentId, xmlNode);
					break;
			}
			
			//处理子节点

			if (xmlNode.HasChildNodes)
			{
				if (exploreChildNode)
				{
					// Children are created in document order, so GernerateSequence gives them
					// sequences 0, 1, 2 and so on under the new parent id.
					for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
					{
						CreateFormItem(frmId, itemId, xmlNode.ChildNodes[i]);
					}
				}
			}

			return itemId;
		}

		/// <summary>
		/// Each wrapper below follows one pattern: a new helper service creates the item with the
		/// type code shown, then AddAttributes copies the node's attributes onto the returned id.
		/// That code must match the case DropFormItem uses to remove the item.
		/// </summary>
		[AutoComplete]
		public Guid CreateHtmlImage(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlImageRuleService svr = new HtmlImageRuleService();
			itemId = svr.CreateHtmlImage(frmId, parentId,
				FormItemTypeHtmlImage, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateHtmlTable(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlTableRuleService svr = new HtmlTableRuleService();
			itemId = svr.CreateHtmlTable(frmId, parentId,
				FormItemTypeHtmlTable, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateHtmlSelect(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlSelectRuleService svr = new HtmlSelectRuleService();
			itemId = svr.CreateHtmlSelect(frmId, parentId,
				FormItemTypeHtmlSelect, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateHtmlTextArea(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlTextAreaRuleService svr = new HtmlTextAreaRuleService();
			itemId = svr.CreateHtmlTextArea(frmId, parentId,
				FormItemTypeHtmlTextArea, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateHtmlTableRow(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlTableRowRuleService svr = new HtmlTableRowRuleService();
			itemId = svr.CreateHtmlTableRow(frmId, parentId,
				FormItemTypeHtmlTableRow, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateHtmlTableCell(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlTableCellRuleService svr = new HtmlTableCellRuleService();
			itemId = svr.CreateHtmlTableCell(frmId, parentId,
				FormItemTypeHtmlTableCell, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateReferenceItem(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			ReferenceItemRuleService svr = new ReferenceItemRuleService();
			itemId = svr.CreateReferenceItem(
				frmId, parentId, FormItemTypeReferenceItem,
				xmlNode);

			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateHtmlGenericControl(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlGenericControlRuleService svr = new HtmlGenericControlRuleService();
			itemId = svr.CreateHtmlGenericControl(
				frmId, parentId, FormItemTypeHtmlGenericControl,
				xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		/// <summary>
		/// Chooses the input kind from the node's type attribute and routes it to the matching
		/// wrapper.
		/// </summary>
		[AutoComplete]
		public Guid CreateInputControl(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			string inputType = null;
			// The attribute name and value are compared in lower case, and only the first type
			// attribute is used.
			foreach (XmlAttribute a in xmlNode.Attributes)
			{
				if (a.Name.ToLower() == "type")
				{
					inputType = a.Value.ToLower();
					break;
				}
			}

			// With no type attribute, inputType stays null; a null string matches no case, so such
			// inputs, like any unlisted type, fall to the generic control.
			switch (inputType)
			{
				// Radio and checkbox inputs are stored under FormItemTypeRadioButton and
				// FormItemTypeCheckBox, not under an Html-prefixed code; DropFormItem matches
				// those same codes.
				case "radio":
					return CreateHtmlInputRadio(frmId,parentId, xmlNode);
				case "checkbox":
					return CreateHtmlInputCheckBox(frmId, parentId, xmlNode);
				case "text":
					return CreateHtmlInputText(frmId, parentId, xmlNode);
				case "file":
					return CreateHtmlInputFile(frmId, parentId, xmlNode);
				default:
					return CreateHtmlGenericControl(frmId, parentId, xmlNode);
			}
		}

		[AutoComplete]
		public Guid CreateHtmlInputRadio(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlInputRadioButtonRuleService svr = new HtmlInputRadioButtonRuleService();
			itemId = svr.CreateHtmlInputRadioButton(frmId, parentId,
				FormItemTypeRadioButton, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateHtmlInputCheckBox(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlInputCheckBoxRuleService svr = new HtmlInputCheckBoxRuleService();
			itemId = svr.CreateHtmlInputCheckBox(frmId, parentId,
				FormItemTypeCheckBox, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateHtmlInputText(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlInputTextRuleService svr = new HtmlInputTextRuleService();
			itemId = svr.CreateHtmlInputText(frmId, parentId,
				FormItemTypeHtmlInputText, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateHtmlInputFile(Guid frmId, Guid parentId, XmlNode xmlNode)
		{
			Guid itemId;
			HtmlInputFileRuleService svr = new HtmlInputFileRuleService();
			itemId = svr.CreateHtmlInputFile(frmId, parentId,
				FormItemTypeHtmlInputFile, xmlNode);
			this.AddAttributes(itemId, xmlNode);

			return itemId;
		}

		/// <summary>
		/// Copies every attribute of the node except id and name into Frm_FormItemAttributes, with
		/// names stored in lower case.
		/// </summary>
		[AutoComplete]
		protected void AddAttributes(Guid itemId, XmlNode node)
		{
			foreach (XmlAttribute a in node.Attributes)
			{
				string attr = a.Name.ToLower();
				switch (attr)
				{
					// The item already has its own Id and a generated Name column, so these two
					// attributes are not copied.
					case "id": //忽略不必要的属性
						break;
					case "name": //忽略不必要的属性
						break;
					default:
						AddAttribute(itemId, attr, a.Value);
						break;
				}
			}
		}

		[AutoComplete]
		private Guid CreateHtmlControlInternal(Guid frmId, int itemType, Guid parentId,
			string tagName, bool disabled)
		{
			Guid itemId = CreateFormItem(frmId, itemType, parentId);

			string strSQL = @"
						INSERT INTO Frm_HtmlControls
							(Id,Disabled,TagName)
						VALUES (?, ?, ?)
					";

			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", itemId),
				DbUtils.MakeBitInParam("Disabled", disabled),
				DbUtils.MakeNVarCharInParam("TagName", tagName, 50)
				);

			return itemId;
		}

		/// <summary>
		/// Always inserts a new row without checking for an existing name; use UpdateAttribute to
		/// change a value already stored.
		/// </summary>
		[AutoComplete]
		public void AddAttribute(Guid itemId, string name, string value)
		{
			string strSQL = @"
						INSERT INTO Frm_FormItemAttributes
							(FormItemId, AttrName, AttrValue)
						VALUES (? ,? ,?)
					";

			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", itemId),
				DbUtils.MakeNVarCharInParam("AttrName", name, 50),
				DbUtils.MakeNVarCharInParam("AttrValue", value, 500)
				);
		}

		/// <summary>
		/// Changes the value of every row matching the item and attribute name; if there is no such
		/// row, nothing is written, because an UPDATE inserts nothing.
		/// </summary>
		[AutoComplete]
		public void UpdateAttribute(Guid itemId, string name, string value)
		{
			string strSQL = @"
						Update Frm_FormItemAttributes
						set AttrValue = ?
						where FormItemId = ?  and 	AttrName = ? ";

			// The value comes first here because it fills the first ? in the SET clause; the item
			// id binds to FormItemId even though its label is Id.
			RunCommand(strSQL,
				DbUtils.MakeNVarCharInParam("AttrValue", value, 500),
				DbUtils.MakeGuidInParam("Id", itemId),
				DbUtils.MakeNVarCharInParam("AttrName", name, 50)
				);
		}

		/// <summary>
		/// Creates a literal as two rows sharing one id: the base item, with an automatic name and
		/// sequence, then the Frm_Literals row holding the text.
		/// </summary>
		[AutoComplete]
		public Guid CreateLiteral(Guid frmId, Guid parentId, string text)
		{
			Guid itemId = CreateFormItem(frmId, FormItemTypeLiteral, parentId);

			string strSQL = @"
					INSERT INTO Frm_Literals
						(Id, Text)
							VALUES (?, ?)
					";

			// The text uses a long wide-character parameter, with no length passed, unlike the
			// sized NVarChar parameters used elsewhere.
			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", itemId),
				DbUtils.MakeLongVarWCharInParam("Text", text)
				);

			return itemId;
		}

		[AutoComplete]
		public Guid CreateWebControl(Guid frmId, XmlNode xmlNode)
		{
			throw new Exception("TODO");
		}

		/// <summary>
		/// Deletes an item and its whole subtree. Children go first, each through a recursive call,
		/// and then the item itself through the routine for its type.
		/// </summary>
		[AutoComplete]
		public void DropFormItem(Guid frmItemId)
		{
			string strSQL = @"
					SELECT ID FROM Frm_FormItems
							WHERE ParentId = ?
						";
			DataTable result;
			// Only direct children are selected; deeper levels are reached through the recursion.
			new DbInfo().RunSelectCommand(strSQL, out result,
				DbUtils.MakeGuidInParam("ParentId", frmItemId)
				);

			foreach (DataRow r in result.Rows)
			{
				DropFormItem(DbUtils.GetGuidValue(r[0]));
			}

			// The type is read after the children are gone, and it decides which detail table is
			// cleaned before the base row.
			int itemType = GetItemType(frmItemId);

			switch (itemType)
			{
				case FormItemRuleService.FormItemTypeLiteral:
					DropLiteral(frmItemId);
					break;
				case FormItemTypeReferenceItem:
					new ReferenceItemRuleService().DropReferenceItem(frmItemId);
					break;
				case FormItemTypeHtmlTable:
					new HtmlTableRuleService().DropHtmlTable(frmItemId);
					break;
				case FormItemTypeHtmlTableRow:
					new HtmlTableRowRuleService().DropHtmlTableRow(frmItemId);
					break;
				case FormItemTypeHtmlTableCell:
					new HtmlTableCellRuleService().DropHtmlTableCell(frmItemId);
					break;
				case FormItemTypeHtmlGenericControl:
					new HtmlGenericControlRuleService().DropHtmlGenericControl(frmItemId);
					break;
				case FormItemTypeHtmlInputText:
					new HtmlInputTextRuleService().DropHtmlInputText(frmItemId);
					break;
				case FormItemTypeRadioButton:
					new HtmlInputRadioButtonRuleService().DropHtmlInputRadioButton(frmItemId);
					break;
				case FormItemTypeCheckBox:
					new HtmlInputCheckBoxRuleService().DropHtmlInputCheckBox(frmItemId);
					break;
				case FormItemTypeHtmlInputFile:
					new HtmlInputFileRuleService().DropHtmlInputFile(frmItemId);
					break;
				case FormItemTypeHtmlImage:
					new HtmlImageRuleService().DropHtmlImage(frmItemId);
					break;
				case FormItemTypeHtmlSelect:
					new HtmlSelectRuleService().DropHtmlSelect(frmItemId);
					break;
				case FormItemTypeHtmlTextArea:
					new HtmlTextAreaRuleService().DropHtmlTextArea(frmItemId);
					break;
				// Types with no detail table here, such as labels, placeholders and plain literals
				// of other kinds, only need the base-row cleanup.
				default:
					DropRootFormItem(frmItemId);
					break;
			}
		}

		/// <summary>
		/// Removes the item's attribute rows and activity rows, which are keyed by FormItemId, and
		/// only then the Frm_FormItems row itself.
		/// </summary>
		[AutoComplete]
		public void DropRootFormItem(Guid frmItemId)
		{
			string strSQL = @"
					DELETE FROM Frm_FormItemAttributes 
							WHERE FormItemId = ?
						";
			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", frmItemId)
				);

			strSQL = @"
					DELETE FROM Frm_FormItemActivities
							WHERE FormItemId = ?
						";

			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", frmItemId)
				);

			strSQL = @"
					DELETE FROM Frm_FormItems
							WHERE Id = ?
						";

			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", frmItemId)
				);
		}

		/// <summary>
		/// Deletes the Frm_Literals row before the base row, the reverse of the order CreateLiteral
		/// uses to write them.
		/// </summary>
		[AutoComplete]
		public void DropLiteral(Guid literalId)
		{
			string strSQL = @"
					DELETE FROM Frm_Literals
							WHERE Id = ?
						";

			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", literalId)
				);

			DropRootFormItem(literalId);
		}

		/// <summary>
		/// Sets only the AllowEdit flag for each activity; allowEdit[i] applies to activityIds[i].
		/// </summary>
		[AutoComplete]
		public void AddFormItmEditor(Guid formItemId, Guid[] activityIds, bool[] allowEdit)
		{
			AddFormItmActor(formItemId, activityIds, "AllowEdit", allowEdit);
		}

		[AutoComplete]
		public void AddFormItmReader(Guid formItemId, Guid[] activityIds, bool[] allowRead)
		{
			AddFormItmActor(formItemId, activityIds, "AllowRead", allowRead);
		}

		/// <summary>
		/// Sets read and edit flags per activity, then writes the input settings on the item row.
		/// allowRead and allowEdit must be at least as long as activityIds, or indexing throws
		/// IndexOutOfRangeException.
		/// </summary>
		[AutoComplete]
		public void AddFormItmActor(Guid formItemId, Guid[] activityIds, bool[] allowRead, bool[] allowEdit,bool allowNull,int inputMode,int allowModify, int sourceType)
		{
			// For a new activity, the first call inserts a row with only AllowRead set; the second
			// call then finds that row through ExistActor and updates AllowEdit on it.
			AddFormItmActor(formItemId, activityIds, "AllowRead", allowRead);
			AddFormItmActor(formItemId, activityIds, "AllowEdit", allowEdit);
			// allowModify is written as an integer, while allowNull goes in as a bit.
			string strSQL = @"
								UPDATE Frm_FormItems
									SET DataSourceType =? , AllowNull =?,InputMode=?,IsAllowModify=?
								WHERE Id = ? 
								";
			RunCommand(strSQL,
				DbUtils.MakeInt32InParam("DataSourceType", sourceType),
				DbUtils.MakeBitInParam("AllowNull", allowNull),
				DbUtils.MakeInt32InParam("InputMode", inputMode),
				DbUtils.MakeInt32InParam("IsAllowModify", allowModify),

				DbUtils.MakeGuidInParam("Id", formItemId));

		}
		/// <summary>
		/// Returns true when at least one activity row links this item to this activity.
		/// </summary>
		public bool ExistActor(Guid formItemId, Guid activityId)
		{
			string strSQL = @"
								select count(*) from Frm_FormItemActivities								
								WHERE FormItemId = ? AND ActivityId = ?
								";
			int count = (int)new DbInfo().RunScalarCommand(strSQL,
				DbUtils.MakeGuidInParam("FormItemId", formItemId),
				DbUtils.MakeGuidInParam("ActivityId", activityId));
			if (count > 0) return true;
			return false;
		}
		/// <summary>
		/// Deletes every activity row of the item, clearing all of its read and edit flags at once.
		/// </summary>
		[AutoComplete]
		public void RemoveFormItmActor(Guid formItemId)
		{
			string strSQL = @"
								DELETE FROM Frm_FormItemActivities
								WHERE FormItemId = ? 
								";
			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("FormItemId", formItemId)
				);
		}

		/// <summary>
		/// Points the item at a key-data record through KeyDataID.
		/// </summary>
		[AutoComplete]
		public void SetProcessKeyData(Guid formItemId,  Guid processKeyDataId)
		{
			string strSQL = @"
								UPDATE Frm_FormItems
									SET KeyDataID = ?
								WHERE Id = ? 
								";
			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("KeyDataID", processKeyDataId),
				DbUtils.MakeGuidInParam("Id", formItemId)
				);
		}

		/// <summary>
		/// AllowNull is sent here as the integer 1 or 0, not as a bit parameter.
		/// </summary>
		[AutoComplete]
		public void SetImputDataType(Guid formItemId, int dataType, bool allowNull)
		{
			string strSQL = @"
								UPDATE Frm_FormItems
									SET InputDataType =	?,AllowNull=?
								WHERE Id = ? 
								";
			RunCommand(strSQL,
				DbUtils.MakeInt32InParam("InputDataType", dataType),
				DbUtils.MakeInt32InParam("AllowNull", allowNull ? 1 : 0),
				DbUtils.MakeGuidInParam("Id", formItemId)
				);
		}

		/// <summary>
		/// Sets the reference type, data source type and referenced object, leaving
		/// SystemTableField and SystemText unchanged.
		/// </summary>
		[AutoComplete]
		public void SetSystemRef(Guid formItemId, int systemRefType, Guid systemRefObject, int sourceType)
		{
			string strSQL = @"
								UPDATE Frm_FormItems
									SET ReferenceType =?, DataSourceType =?	 ,SystemRefObject = ?
								WHERE Id = ? 
								";
			RunCommand(strSQL,
				DbUtils.MakeInt32InParam("ReferenceType", systemRefType),
				DbUtils.MakeInt32InParam("DataSourceType", sourceType),
				DbUtils.MakeGuidInParam("SystemRefObject", systemRefObject),
				DbUtils.MakeGuidInParam("Id", formItemId)
				);
		}
		/// <summary>
		/// Same as the overload above, but also stores the referenced table field (50 characters)
		/// and display text (100 characters).
		/// </summary>
		[AutoComplete]
		public void SetSystemRef(Guid formItemId, int systemRefType, Guid systemRefObject, int sourceType,string refTableField,string refText)
		{
			string strSQL = @"
								UPDATE Frm_FormItems
									SET ReferenceType =?, DataSourceType =?	 ,SystemRefObject = ?,SystemTableField=?,SystemText=?
								WHERE Id = ? 
								";
			RunCommand(strSQL,
				DbUtils.MakeInt32InParam("ReferenceType", systemRefType),
				DbUtils.MakeInt32InParam("DataSourceType", sourceType),
				DbUtils.MakeGuidInParam("SystemRefObject", systemRefObject),
				DbUtils.MakeNVarCharInParam("SystemTableField", refTableField, 50),
				DbUtils.MakeNVarCharInParam("SystemText", refText, 100),

				DbUtils.MakeGuidInParam("Id", formItemId)
				);
		}

		/// <summary>
		/// Upserts one flag column per activity. It updates the row when ExistActor finds it, and
		/// otherwise inserts one holding only that flag.
		/// </summary>
		[AutoComplete]
		protected void AddFormItmActor(Guid formItemId, Guid[] activityIds, string fieldName, bool[] allowValue)
		{
			for (int i = 0; i < activityIds.Length; i++)
			{
				// fieldName is pasted into the SQL text, so only these two column names are
				// accepted. The check runs inside the loop, so an empty activityIds neither writes
				// nor throws.
				if (fieldName != "AllowRead" && fieldName != "AllowEdit")
					throw new ArgumentException("fieldName");

				if (ExistActor(formItemId, activityIds[i]))	//update
				{
					string strSQL = @"
								UPDATE Frm_FormItemActivities
								SET " + fieldName + @" = ?
								WHERE FormItemId = ? AND ActivityId = ?
								";
					RunCommand(strSQL,
						DbUtils.MakeBitInParam(fieldName, allowValue[i]),
						DbUtils.MakeGuidInParam("FormItemId", formItemId),
						DbUtils.MakeGuidInParam("ActivityId", activityIds[i])
						);
				}
				else //insert
				{
					string strSQL = @"
								INSERT INTO Frm_FormItemActivities
									(FormItemId, ActivityId, " + fieldName + @")
								VALUES (?,?,?)
								";
					RunCommand(strSQL,
						DbUtils.MakeGuidInParam("FormItemId", formItemId),
						DbUtils.MakeGuidInParam("ActivityId", activityIds[i]),
						DbUtils.MakeBitInParam(fieldName, allowValue[i])
						);
				}
			}
		}
		
		[AutoComplete]
		private void DropFormItemInternal(Guid frmItemId)
		{
			string strSQL = @"
					DELETE FROM Frm_FormItems
							WHERE Id = ?
						";

			RunCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", frmItemId)
				);
		}

		/// <summary>
		/// Reads the stored Type_ code of one item through a scalar query.
		/// </summary>
		private int GetItemType(Guid itemId)
		{
			string strSQL = @"
					SELECT Type_ FROM Frm_FormItems
							WHERE Id = ?
						";

			object result = new DbInfo().RunScalarCommand(strSQL,
				DbUtils.MakeGuidInParam("Id", itemId)
				);

			return DbUtils.GetInt32Value(result);
		}

		[AutoComplete]
		private string GernerateItemName(Guid frmId)
		{
			int i = 0;
			string itemName = "item" + i;

			while (Exists(frmId, itemName))
			{
				itemName = "item" + i;
				i++;
			}
			return itemName;
		}

		/// <summary>
		/// Counts items in the given form that have this name; names are unique per form, not
		/// globally.
		/// </summary>
		[AutoComplete]
		private bool Exists(Guid frmId, string itemName)
		{
			string strSQL = @"
					SELECT Count(*)
						FROM Frm_FormItems
							WHERE (Name = ?) AND (FormId = ?)
					";

			object exists = new DbInfo().RunScalarCommand(strSQL,
				DbUtils.MakeNVarCharInParam("Name", itemName, 50),
				DbUtils.MakeGuidInParam("FormId", frmId)
				);

			return DbUtils.GetInt32Value(exists) > 0;
		}

		/// <summary>
		/// Returns one more than the highest sibling Sequence, or 0 when there are no siblings.
		/// </summary>
		[AutoComplete]
		private int GernerateSequence(Guid frmId, Guid parentId)
		{
			string strSQL;
			object seq;
			// An empty parentId is taken to mean a top-level item, so the siblings counted are
			// those whose ParentId is null.
			if (parentId == Guid.Empty)
			{
				strSQL = @"
					SELECT ISNULL(Max(Sequence) + 1, 0)
						FROM Frm_FormItems
							WHERE ParentId is null  AND FormId = ?
					";
				seq = new DbInfo().RunScalarCommand(strSQL,
					DbUtils.MakeGuidInParam("FormId", frmId)
					);
			}
			else
			{
				// Example: siblings with sequences 0, 1 and 4 give 5; with no siblings, MAX is
				// null and ISNULL turns the result into 0.
				strSQL = @"
					SELECT ISNULL(Max(Sequence) + 1, 0)
						FROM Frm_FormItems
							WHERE (ParentId = ?) AND (FormId = ?)
					";
				seq = new DbInfo().RunScalarCommand(strSQL,
					DbUtils.MakeGuidInParam("ParentId", parentId),
					DbUtils.MakeGuidInParam("FormId", frmId)
					);
			}

			return DbUtils.GetInt32Value(seq);
		}
	}
}
