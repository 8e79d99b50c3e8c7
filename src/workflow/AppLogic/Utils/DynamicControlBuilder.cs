/*
 * Keeps one static, shared list of ICreator instances and uses it to turn a field description into
 * a web control and to read text back from such a control. Both public methods fill the list on
 * first use. They then ask the creators in registration order, TextBoxCreator first, and take the
 * first usable answer: a non-null control or non-empty text. The private constructor leaves only
 * the static members usable.
 */
using System;
using System.Collections.Generic;
using workflow.Models;
using System.Web.UI;
using System.Web.UI.WebControls;
using workflow.AppLogic.Utils.Creators ;

namespace workflow.AppLogic.Utils
{
    /// <summary>
    /// 动态显示构造器
    /// </summary>
    public sealed class DynamicControlBuilder
    {
        /// <summary>
        /// List order is the order in which creators are consulted. registerCreator keeps each
        /// concrete type to at most one entry.
        /// </summary>
        private static IList<ICreator> creators = new List<ICreator>();
        /// <summary>
        /// 私有构造函数，防止实例化
        /// </summary>
        private DynamicControlBuilder() { }
        /// <summary>
        /// 初始化并注册所有的创建器
        /// </summary>
        private static void init()
        {
            registerCreator(new TextBoxCreator());
            registerCreator(new ButtonEditCreator());
        }
        /// <summary>
        /// 注册创建器，如果已经存在同样的创建器，则不再加入
        /// </summary>
        /// <param name="creator"></param>
        private static void registerCreator(ICreator creator)
        {
            //判断是否已经存在相同的创建器，主要是判断 创建器的类型是否存在
            foreach (ICreator c in creators)
            {
                // Duplicates are judged by exact runtime type, so a second TextBoxCreator is
                // skipped but a subclass of it would still be added.
                if (creator.GetType().Equals(c.GetType())) return;
            }
            if (creator!=null) creators.Add(creator);
        }
        
        /// <summary>
        /// 根据构造器返回创建派生的动态控件
        /// </summary>
        /// <param name="fieldTypeValue">字段类型</param>
        /// <param name="personCanEdit">是否有修改权限</param>
        /// <param name="personIsAuthor">是否是当事人</param>
        /// <param name="fieldIsinternal">是否是内部字段</param>
        /// <param name="fieldName">字段名</param>
        /// <param name="docText">填充文字</param>
        /// <returns></returns>
        public static Control BuildControlByField(FieldTypeValue fieldTypeValue, bool personCanEdit, bool personIsAuthor, bool fieldIsinternal, string fieldName, string docText)
        {
            //如果注册的创建器的个数为0，则调用初始化函数
            lock (creators)
            {
                // The registry fills lazily on the first call, under a lock so concurrent first
                // requests see it only when it is whole.
                if (creators.Count == 0) init();
            }
                //循环所有的创建器，依次判断是否能够创建，如果能够创建，则马上调用创建器进行创建客户端显示元素
                Control result;
                // An exception from any creator, such as TextBoxCreator's null-argument check,
                // ends the search and reaches the caller.
                foreach (ICreator creator in creators)
                {
                    result = creator.GetFilledControl(fieldTypeValue,personCanEdit,personIsAuthor,fieldIsinternal,fieldName,docText);
                    if (result != null)
                    {
                        return result;
                    }
                }
                // This is reached only when every creator returned null, for example for a field
                // type that no registered creator supports.
                throw new Exception(string.Format("不能创建对应于【{0}】的显示元素，因为没有创建器能够支持", fieldName));
        }
        
        public static string GetTextByDynamicControl(Control dControl)
        {
            lock (creators)
            {
                if (creators.Count == 0) init();
            }
            // The initial empty value is what the method returns when no creator yields text.
            string text = "";
            foreach (ICreator creator in creators)
            {
                text = creator.GetDynamicControlText(dControl);
                // A TextBox whose text is genuinely empty also returns empty, so the loop moves on
                // and the final result is still empty.
                if (!text.Equals(""))
                {
                    break;
                }
            }
            return text;
        }
    }
}
