/*
 * Exercises the form library against the test database and a few pure helpers. Db.StoreForm parses
 * HTML into form XML and stores it through FormRuleService.CreateForm. Db.LoadForm reads the form
 * back as a Form of typed items, which other tests export with ToXml or change item by item
 * through the factories. Each database test builds its own form and ends with DropForm, so the row
 * counts in the shared Frm_ tables return to where they started. Radio group names differ per test
 * (g1 to g8) because GetInputControlGroup is looked up by group name alone, not per form.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Form;
using Xunit;

namespace HrmsTests
{
    public class FormTests
    {
        /// <summary>
        /// Builds one HTML body with a paragraph, a text input, a radio pair named by group, a
        /// select with two options, a textarea, a disabled file input and an image. Every attribute
        /// value is unquoted, so the parser must accept bare values for the stored tree to match
        /// what the tests assert.
        /// </summary>
        static string Html(string group)
        {
            return "<body><p>Name</p><input type=text name=applicant size=20><input type=radio name=" + group + " value=am checked>"
                + "<input type=radio name=" + group + " value=pm><select name=kind><option value=a selected>A<option value=b>B</select>"
                + "<textarea name=reason rows=3>x</textarea><input type=file name=doc disabled><img src=\"a.gif\" border=0></body>";
        }

        /// <summary>
        /// Takes the first item of type T in AllItems order. First throws when the form has none,
        /// so a missing control fails the test here and not later on a null.
        /// </summary>
        static T Item<T>(Form form) where T : FormItem
        {
            return form.AllItems.Cast<FormItem>().OfType<T>().First();
        }

        [Fact]
        public void ParseMakesControlsElementsAndTheRestBase64Text()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("HTMLCODE"));
            // The parser writes into an existing element: controls become child elements named
            // after their tags, and the HTML between them becomes text nodes.
            new FormParser().Parse("<p>Hi</p><input type=text name=a size=3><select name=s><option selected>1</select><textarea rows=3>t</textarea><select><option>2<option>3</select>", root);

            // The leading paragraph is stored as base64 of its UTF-8 bytes, so it is decoded
            // before being compared with the source text.
            Assert.Equal("<p>Hi</p>", Encoding.UTF8.GetString(Convert.FromBase64String(root.FirstChild.Value)));
            XmlElement input = (XmlElement)root.SelectSingleNode("input");
            Assert.Equal("a", input.GetAttribute("name"));
            Assert.Equal("3", input.GetAttribute("size"));
            Assert.Equal("s", root.SelectSingleNode("select/@name").Value);
            // A bare selected attribute is expected to be written out as the value "true".
            Assert.Equal("true", root.SelectSingleNode("select/option/@selected").Value);
            Assert.Equal("3", root.SelectSingleNode("textarea/@rows").Value);
            // The second select has no name but still keeps both of its options. It is reached by
            // index [1] because XPath by name cannot find it.
            Assert.Equal(2, root.SelectNodes("select")[1].SelectNodes("option").Count);
        }

        [Fact]
        public void CreateFormStoresTheTreeThatLoadsBackAsTypedItems()
        {
            Guid formId = Db.StoreForm(Html("g1"));
            Form form = Db.LoadForm(formId);

            Assert.Equal("test", form.Name);
            // AllItems covers every level of the tree, so its count must equal every Frm_FormItems
            // row of the form, nested ones included.
            Assert.Equal(Db.Count("SELECT count(*) FROM Frm_FormItems WHERE FormId = ?", formId), form.AllItems.Count);
            // Exactly two items have no parent: a literal holding one space, then the body
            // element. Items[0] and Items[1] below rely on that order.
            Assert.Equal(2, Db.Count("SELECT count(*) FROM Frm_FormItems WHERE FormId = ? AND ParentId IS NULL", formId));
            Assert.Equal(" ", ((Literal)form.Items[0]).Text);
            HtmlGenericControl body = (HtmlGenericControl)form.Items[1];
            Assert.Equal("body", body.TagName);
            Assert.Equal("<p>Name</p>", ((Literal)body.Items[0]).Text);
            HtmlInputText text = (HtmlInputText)body.Items[1];
            Assert.Equal("applicant", text.InputName);
            // The HTML value size=20 is read back as the integer ControlSize.
            Assert.Equal(20, text.ControlSize);
            Assert.False(text.Disabled);
            // Parent is rebuilt from the stored ParentId, so it is checked by Id against the body
            // element.
            Assert.Equal(body.Id, text.Parent.Id);
            Assert.True(Item<HtmlInputRadioButton>(form).Checked);
            Assert.Equal(3, Item<HtmlTextArea>(form).TextRows);
            Assert.Equal("x", Item<HtmlTextArea>(form).InputValue);
            Assert.Equal("doc", Item<HtmlInputFile>(form).InputName);
            Assert.Equal("file", Item<HtmlInputFile>(form).InputType);
            Assert.Equal(2, Item<HtmlSelect>(form).Items.Count);
            Assert.True(Item<HtmlInputFile>(form).Disabled);
            Assert.Equal("a.gif", Item<HtmlImage>(form).Src);
            // Option a carries selected, so the index counts from zero and is 0.
            Assert.Equal(0, Item<HtmlSelect>(form).SelectedIndex);
            // An item whose type row is gone loads as null.
            Guid imageId = Item<HtmlImage>(form).Id;
            DbUtils.RunCommand("DELETE FROM Frm_HtmlImages WHERE Id = ?", DbUtils.MakeGuidInParam("Id", imageId));
            Assert.Null(FormItemFactory.Instance.GetFormItem(imageId));
            // The Frm_FormItems row of the image still exists, so DropForm has to clean it up even
            // though its type row is already gone.
            new FormRuleService().DropForm(formId);
        }

        [Fact]
        public void HtmlToXmlQuotesEveryUnquotedAttribute()
        {
            XmlDocument doc = new XmlDocument();
            // The test expects element names in upper case (/P/INPUT) and attribute names left as
            // written. Unquoted values are quoted, both the self-closed br and the explicitly
            // closed input are kept, and the &amp; entity stays valid XML.
            doc.LoadXml(FormUtils.HtmlToXml("<p><input type=text name=a><br/><input name=b></input>a &amp; b</p>"));
            Assert.Equal("text", doc.SelectSingleNode("/P/INPUT/@type").Value);
            Assert.Equal("b", doc.SelectSingleNode("/P/INPUT[2]/@name").Value);
            Assert.Equal("a", doc.SelectSingleNode("/P/INPUT/@name").Value);
        }

        [Fact]
        public void ToXmlExportsControlsAsElementsAndLiteralsAsText()
        {
            Guid formId = Db.StoreForm(Html("g2"));
            XmlDocument xml = new XmlDocument();
            // Export wraps the items in a FORM root and writes controls under their lower-case tag
            // names.
            xml.LoadXml(Db.LoadForm(formId).ToXml());

            Assert.Equal("FORM", xml.DocumentElement.Name);
            XmlElement text = (XmlElement)xml.SelectSingleNode("/FORM/body/input[@type='text']");
            Assert.Equal("20", text.GetAttribute("size"));
            // The text input is exported under a name starting with "item", not its HTML name
            // "applicant". The radio inputs on the next line keep their group name.
            Assert.StartsWith("item", text.GetAttribute("name"));
            Assert.Equal(2, xml.SelectNodes("/FORM/body/input[@name='g2']").Count);
            Assert.Equal("A", xml.SelectSingleNode("/FORM/body/select/option[@value='a']").InnerText);
            // Literals are exported as plain text nodes, not as the base64 form the parser
            // produces.
            Assert.Equal("<p>Name</p>", xml.SelectSingleNode("/FORM/body/text()").Value);
            new FormRuleService().DropForm(formId);
        }

        [Fact]
        public void DropFormRemovesEveryRowOfTheForm()
        {
            // Counts rows across all form tables before the form exists. The final equality holds
            // only because Db.cs turns off parallel runs, so no other test can add or remove rows
            // in between.
            int before = Db.FormRows();
            Guid formId = Db.StoreForm(Html("g3"));
            FormItem input = FormItemFactory.Instance.GetFormItem(HtmlInputControlFactory.Instance.GetFormItemId(formId, "applicant"));
            // The arrays carry one actor id with its read and edit flags, followed by AllowNull,
            // InputMode and RefFlag. This call makes DropForm also have to remove the item's
            // activity rows.
            FormItemFactory.Instance.AddActor(input, new[] { Guid.NewGuid() }, new[] { true }, new[] { true }, false, 0, 0);
            // The sample form spreads over items, attributes and type rows in several tables, so
            // more than thirty new rows are expected.
            Assert.True(Db.FormRows() > before + 30);

            new FormRuleService().DropForm(formId);

            Assert.Equal(before, Db.FormRows());
        }

        [Fact]
        public void SingleItemsAreCreatedInSequenceAndDropped()
        {
            // Guid.Empty as the first argument creates a form directly, without parsing any HTML.
            Guid formId = new FormRuleService().CreateForm(Guid.Empty, "single", "d", "l");
            FormItemRuleService service = new FormItemRuleService();
            // A parent of Guid.Empty makes the literal a top-level item of the form.
            Guid first = service.CreateLiteral(formId, Guid.Empty, "one");
            Guid second = service.CreateLiteral(formId, Guid.Empty, "two");
            Guid child = service.CreateLiteral(formId, second, "child");

            // Sequence counts per parent. The second top-level literal gets 1, while the first
            // child of that literal starts again at 0.
            Assert.Equal(1, FormItemFactory.Instance.GetLiteral(second).Sequence);
            Assert.Equal(0, FormItemFactory.Instance.GetLiteral(child).Sequence);
            Assert.Equal("item1", FormItemFactory.Instance.GetLiteral(second).Name);
            Assert.Equal(FormItemType.Literal, FormItemFactory.Instance.GetItemType(first));
            Assert.Equal(second, FormItemFactory.Instance.GetFormItemId(formId, "item1"));
            // An unknown name yields Guid.Empty rather than an exception.
            Assert.Equal(Guid.Empty, FormItemFactory.Instance.GetFormItemId(formId, "none"));

            LiteralRuleService literals = new LiteralRuleService();
            // This overload takes the item type, parent, sequence 2, name "x" and text explicitly
            // instead of generating them.
            Guid dropped = literals.CreateLiteral(formId, FormItemRuleService.FormItemTypeLiteral, Guid.Empty, 2, "x", "", "", "three");
            literals.DropLiteral(dropped);
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Frm_FormItems WHERE Id = ?", dropped));

            // Dropping an item takes its children with it (child now loads as null) but leaves its
            // siblings alone.
            service.DropFormItem(second);
            Assert.Null(FormItemFactory.Instance.GetLiteral(child));
            Assert.Equal("one", FormItemFactory.Instance.GetLiteral(first).Text);
            // Loading a dropped id throws, unlike the image case above, where only the type row
            // was missing and the load gave null.
            Assert.Throws<Exception>(() => FormItemFactory.Instance.GetFormItem(second));
            new FormRuleService().DropForm(formId);
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Frm_FormItems WHERE FormId = ?", formId));
        }

        [Fact]
        public void SetAttributeAddsOrUpdatesOneRow()
        {
            Guid formId = Db.StoreForm(Html("g4"));
            FormItem input = FormItemFactory.Instance.GetFormItem(HtmlInputControlFactory.Instance.GetFormItemId(formId, "applicant"));

            Assert.False(FormItemFactory.Instance.HasAttribute(input, "class"));
            // Setting the same attribute twice must update the existing row, so one "class" row is
            // left with the last value.
            FormItemFactory.Instance.SetAttribute(input, "class", "a");
            FormItemFactory.Instance.SetAttribute(input, "class", "b");

            Assert.True(FormItemFactory.Instance.HasAttribute(input, "class"));
            FormItemAttribute[] attributes = FormItemFactory.Instance.GetAttributes(input).Cast<FormItemAttribute>().ToArray();
            Assert.Equal("b", attributes.Single(a => a.Name == "class").Value);
            // Attributes taken from the parsed HTML, such as size=20, come back in the same list
            // as string values.
            Assert.Equal("20", attributes.Single(a => a.Name == "size").Value);
            new FormRuleService().DropForm(formId);
        }

        [Fact]
        public void RightsPerActivityWithEditImplyingRead()
        {
            Guid formId = Db.StoreForm(Html("g5"));
            Guid itemId = HtmlInputControlFactory.Instance.GetFormItemId(formId, "applicant");
            FormItem item = FormItemFactory.Instance.GetFormItem(itemId);
            Guid reader = Guid.NewGuid(), editor = Guid.NewGuid();

            // The reader has read only and the editor has edit only. The last three arguments set
            // AllowNull true, InputMode 2 and RefFlag 1 on the item.
            FormItemFactory.Instance.AddActor(item, new[] { reader, editor }, new[] { true, false }, new[] { false, true }, true, 2, 1);

            Assert.True(item.IsAllowRead(reader));
            Assert.False(item.IsAllowEdit(reader));
            // The editor was given no read flag, yet reading is allowed, because edit rights imply
            // read rights.
            Assert.True(item.IsAllowRead(editor));
            Assert.True(item.IsAllowEdit(editor));
            Assert.False(item.IsAllowRead(Guid.NewGuid()));
            // The item is reloaded so the settings written by AddActor are read from the database
            // rather than from the object held before the call.
            item = FormItemFactory.Instance.GetFormItem(itemId);
            Assert.True(item.AllowNull);
            Assert.Equal(2, item.InputMode);
            Assert.Equal(1, item.RefFlag);
            // After actors are added, the value source is expected to be the activity participant
            // type.
            Assert.Equal(ValueSourceType.GetActivityParticipant().Value, item.ValueSource.Value);
            FormItemFactory.Instance.RemoveActor(item);
            // The same object is used here without reloading, so RemoveActor must take effect on
            // what IsAllowRead checks.
            Assert.False(item.IsAllowRead(reader));
            new FormRuleService().DropForm(formId);
        }

        [Fact]
        public void ItemSettingsAreStoredAndKeepAllowNull()
        {
            Guid formId = Db.StoreForm(Html("g6"));
            Guid itemId = HtmlInputControlFactory.Instance.GetFormItemId(formId, "applicant");
            FormItem item = FormItemFactory.Instance.GetFormItem(itemId);
            Guid refObject = Guid.NewGuid(), keyData = Guid.NewGuid();
            // Empty arrays add no actors; the call is used only to set AllowNull true, which the
            // later setters must not reset (checked near the end).
            FormItemFactory.Instance.AddActor(item, new Guid[0], new bool[0], new bool[0], true, 0, 0);

            item = FormItemFactory.Instance.GetFormItem(itemId);
            // SystemText is set only on the in-memory item, before the calls below that receive
            // it. The reload expects "text" back.
            item.SystemText = "text";
            FormItemFactory.Instance.SetSystemRef(item, 3, refObject);
            FormItemFactory.Instance.SetProcessKeyData(item, keyData);
            FormItemFactory.Instance.SetImputDataType(item, FormItemImputDataType.GetInstance(2));
            FormItemFactory.Instance.SetImputDataType(FormItemFactory.Instance.GetFormItem(itemId), FormItemImputDataType.GetInstance(2));
            // The disabled flag is set by item id through HtmlControlRuleService, not through the
            // factory.
            new HtmlControlRuleService().SetHtmlControlTagDisabled(itemId, true);

            HtmlControl reloaded = (HtmlControl)FormItemFactory.Instance.GetFormItem(itemId);
            Assert.Equal(3, reloaded.SystemRefType);
            Assert.Equal(refObject, reloaded.SystemRefObject);
            Assert.Equal("text", reloaded.SystemText);
            // After SetSystemRef, the value source is expected to be the system reference type.
            Assert.Equal(ValueSourceType.GetSystemRef().Value, reloaded.ValueSource.Value);
            Assert.Equal(keyData, reloaded.KeyDataID);
            // Data type 2 is expected to report IsDate.
            Assert.True(reloaded.IuputDataType.IsDate());
            Assert.True(reloaded.AllowNull);
            Assert.True(reloaded.Disabled);
            new FormRuleService().DropForm(formId);
        }

        [Fact]
        public void InputValuesPerActivityInstance()
        {
            Guid formId = Db.StoreForm(Html("g7"));
            Form form = Db.LoadForm(formId);
            HtmlControl input = (HtmlControl)FormItemFactory.Instance.GetFormItem(HtmlInputControlFactory.Instance.GetFormItemId(form, "applicant"));
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();

            // An activity instance with no stored value reads as an empty string, not null.
            Assert.Equal("", input.GetInputValue(first));
            HtmlInputControlFactory.Instance.SetInputValue(input, first, "a");
            HtmlInputControlFactory.Instance.SetInputValue(input, first, "b");
            input.AddInputValue(second, "c");
            Assert.Equal("b", input.GetInputValue(first));
            // The second SetInputValue for the first instance overwrote its row, so there is one
            // row per instance: two, not three.
            Assert.Equal(2, Db.Count("SELECT count(*) FROM Frm_FormItemValues WHERE FormItemId = ?", input.Id));
            input.RemoveInputValue(first);
            Assert.Equal("", input.GetInputValue(first));
            Assert.Equal("c", input.GetInputValue(second));
            // With no argument, RemoveInputValue removes the values of every activity instance.
            input.RemoveInputValue();
            Assert.False(HtmlInputControlFactory.Instance.HasInputValue(input, second));
            // Items[1] is the body element, for which the test expects reading an input value to
            // throw.
            Assert.Throws<Exception>(() => ((HtmlControl)form.Items[1]).GetInputValue(first));
            new FormRuleService().DropForm(formId);
        }

        [Fact]
        public void InputsAreFoundByTheirHtmlName()
        {
            string group = "g8" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Guid formId = Db.StoreForm(Html(group));
            Form form = Db.LoadForm(formId);

            Guid id = HtmlInputControlFactory.Instance.GetFormItemId(form, "applicant");
            Assert.NotEqual(Guid.Empty, id);
            Assert.Equal(id, HtmlInputControlFactory.Instance.GetFormItemId(formId, "applicant"));
            Assert.Equal(Guid.Empty, HtmlInputControlFactory.Instance.GetFormItemId(form, "none"));
            Assert.Equal(Guid.Empty, HtmlInputControlFactory.Instance.GetFormItemId(formId, "none"));
            Assert.Equal(new[] { "am", "pm" }, HtmlInputControlFactory.Instance.GetInputControlGroup(group).Cast<HtmlInputRadioButton>().Select(r => r.InputValue));
            Assert.Equal(4, HtmlInputControlFactory.Instance.GetFormItemDataTable(form).Rows.Count);
            new FormRuleService().DropForm(formId);
        }

        [Fact]
        public void FormDataCopiesBetweenXmlAndTable()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<FORMDATA><ITEM id=\"" + a + "\">1</ITEM><ITEM id=\"" + b + "\" /></FORMDATA>");

            // Each ITEM element becomes a row: the id attribute is parsed into a Guid ItemId, and
            // an empty element gives an ItemValue of "".
            DataTable dt = FormUtils.CopyFormData(doc);
            Assert.Equal(a, dt.Rows[0]["ItemId"]);
            Assert.Equal("", dt.Rows[1]["ItemValue"]);
            dt.Rows[1]["ItemValue"] = "2";
            XmlDocument copy = new XmlDocument();
            // The reverse overload writes the rows back as ITEM elements with the value as inner
            // text, so the edit to row 1 shows up in the XML.
            FormUtils.CopyFormData(copy, dt);
            Assert.Equal("2", copy.SelectSingleNode("/FORMDATA/ITEM[@id='" + b + "']").InnerText);
        }

        [Fact]
        public void ValueListsHaveTheFiveDataTypesAndTheSourceTypes()
        {
            ArrayList types = FormItemImputDataType.List();
            // List returns the data types with values 0 to 4 in order. GetInstance of any other
            // value, such as 5, returns null.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, types.Cast<FormItemImputDataType>().Select(t => t.Value));
            Assert.True(FormItemImputDataType.GetInstance(4).IsDateTime());
            Assert.Null(FormItemImputDataType.GetInstance(5));
            Assert.Equal(2, ValueSourceType.GetSystemRef().Value);
        }

        [Fact]
        public void GetValueToleratesMissingColumnsNullsAndStoredForms()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(Guid));
            dt.Columns.Add("Border", typeof(string));
            dt.Columns.Add("Flag", typeof(short));
            dt.Rows.Add(DBNull.Value, "3", (short)1);
            DataRow row = dt.Rows[0];

            Guid id; string text; int number; bool flag;
            // A DBNull Guid comes back as Guid.Empty.
            DbUtils.GetValue(row, "Id", out id);
            // A missing column gives null for a string instead of throwing.
            DbUtils.GetValue(row, "Missing", out text);
            // The string "3" is converted to an int, and on the next line the short 1 is read as
            // true.
            DbUtils.GetValue(row, "Border", out number);
            DbUtils.GetValue(row, "Flag", out flag);
            Assert.Equal(Guid.Empty, id);
            Assert.Null(text);
            Assert.Equal(3, number);
            Assert.True(flag);
            // These overloads return the given default (7, true) when the column is missing.
            DbUtils.GetValue(row, "Missing", out number, 7);
            DbUtils.GetValue(row, "Missing", out flag, true);
            Assert.Equal(7, number);
            Assert.True(flag);
        }
    }
}
