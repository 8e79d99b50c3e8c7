/*
 * Declares the shared enumerations and one delegate signature used by the form template code; it
 * holds no logic or state, only named values that other code agrees on.
 */
namespace Kingdee.ERP.HRMS.Form
{
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Values are fixed explicitly; the decimal and hex literals together cover each integer from 0
    /// to 25 once, e.g. HtmlTable is 20 and HtmlTableRow 0x15 is 21, so renumbering changes what
    /// integer casts yield.
    /// </summary>
    public enum FormItemType
    {
        ListControl=6,
        Literal=7,
        Table=8,
        TableCell=9,
        TableRow=10,
        TextBox=11,
        HtmlGenericControl=16,
        HtmlImage=17,
        HtmlInputFile=18,
        HtmlInputText=19,
        HtmlSelect=0x17,
        HtmlTextArea=0x18,
        HtmlTable=20,
        HtmlTableRow=0x15,
        HtmlTableCell=0x16,
        PlaceHoder=0,
        Label=1,
        CheckBoxList=2,
        DropDownList=3,
        ListBox=4,
        RadioButtonList=5,
        HyperLink=12,
        Image=13,
        CheckBox=14,
        RadioButton=15,
        ReferenceItem=0x19
    }

    public enum GridLines
    {
        None,
        Horizontal,
        Vertical,
        Both
    }

    public enum HorizontalAlign
    {
        NotSet,
        Left,
        Center,
        Right,
        Justify
    }

    public delegate XmlElement TagHandlerDelegate(string tagName, string TagString, XmlElement node);

    /// <summary>
    /// No member is zero, so an unset field of this type holds 0, which matches no named member.
    /// </summary>
    public enum TextAlign
    {
        Left=1,
        Right=2
    }

    public enum VerticalAlign
    {
        Top=1,
        Middle=2,
        /// <summary>
        /// Being 0, this is the value an unset field reads as.
        /// </summary>
        NotSet=0,
        Bottom=3
    }

    public enum ReferenceType
    {
        FormDataReferance,
        FlowInstanceInfoReference,
        InitiatorInfoReference
    }

    public enum RepeatLayout
    {
        Table,
        Flow
    }

    public enum RepeatDirection
    {
        Horizontal,
        Vertical
    }

}
