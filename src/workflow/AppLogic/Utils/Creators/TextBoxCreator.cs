/*
 * Converts form field types into ASP.NET TextBox controls and reads their text back.
 * GetFilledControl builds the control through GetControl and then sets its state.
 * GetDynamicControlText returns empty text for any other control.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using workflow.Models;

namespace workflow.AppLogic.Utils.Creators
{
    /// <summary>
    /// 文本框控件创建器
    /// </summary>
    public class TextBoxCreator :ICreator
    {
        Control ICreator.GetControl(FieldTypeValue fieldtypevalue)
        {
            switch (fieldtypevalue)
            {
                case FieldTypeValue.Int:
                case FieldTypeValue.String:
                case FieldTypeValue.Date:
                case FieldTypeValue.Strings:
                case FieldTypeValue.Numbric:
                    return new TextBox();
                // Returning null instead of throwing tells DynamicControlBuilder to offer the
                // field to the next registered creator.
                default: return null;
            }
        }

        Control ICreator.GetFilledControl(FieldTypeValue fieldTypeValue, bool personCanEdit, bool personIsAuthor, bool fieldIsinternal, string fieldName, string docText)
        {
            // The null check runs before the type check, so a null name or text throws even for a
            // field type this creator would reject.
            if (fieldName == null|| docText==null) throw new Exception("异常：所引用的对象为空");
            // The call goes through the interface because GetControl is implemented explicitly.
            // The cast holds because GetControl returns only a TextBox or null.
            TextBox tb = (TextBox)((ICreator)this).GetControl(fieldTypeValue);
            if (tb == null)return null ;
            // The field is enabled only when both flags are true. For example, canEdit true with
            // author false gives a disabled box.
            tb.Enabled = personCanEdit ?personIsAuthor : false;//设置控件是否可用
            tb.Text = docText;  //对应的内容
            tb.ReadOnly = fieldIsinternal;  //是否是只读的
            tb.ID = fieldName;
            return tb;
        }
        /// <summary>
        /// An empty result means the builder asks the next creator.
        /// </summary>
        string ICreator.GetDynamicControlText(Control dControl)
        {
            if (dControl is TextBox)
                return ((TextBox)dControl).Text;
            else
                return "";
        }
    }
}
