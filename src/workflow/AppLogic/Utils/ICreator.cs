using System.Web.UI;

namespace workflow.AppLogic.Utils
{
    /// <summary>
    /// Contract for creators: return null from GetControl and GetFilledControl for unsupported
    /// types, and an empty string from GetDynamicControlText for foreign controls.
    /// </summary>
    public interface ICreator
    {
        /// <summary>
        /// 根据字段获得对应的客户端元素对象
        /// </summary>
        /// <param name="fieldTypeValue">字段类型</param>
        /// <returns></returns>
        Control GetControl(Models.FieldTypeValue fieldTypeValue);

        /// <summary>
        /// 获得一个自动填充的控件
        /// </summary>
        /// <param name="fieldTypeValue">字段类型</param>
        /// <param name="personCanEdit">当事人是否有编辑权限</param>
        /// <param name="personIsAuthor">当事人是否是这个字段的当事人</param>
        /// <param name="fieldIsinternal">是否是该内部字段</param>
        /// <param name="fieldname">字段名</param>
        /// <param name="docText">填充内容</param>
        /// <returns></returns>
        Control GetFilledControl(Models.FieldTypeValue fieldTypeValue, bool personCanEdit, bool personIsAuthor, bool fieldIsinternal, string fieldname, string docText);

        /// <summary>
        /// 根据一个动态文本控件得到文字标注
        /// </summary>
        /// <param name="dControl"></param>
        /// <returns></returns>
        string GetDynamicControlText(Control dControl);
    }
}
