/*
 * Converts between two shapes of form data and prepares HTML for XML parsing. CopyFormData reads
 * each child element of an XML document into a two-column DataTable (ItemId, ItemValue). The other
 * CopyFormData overload writes a table back as ITEM elements keyed by id under a FORMDATA root,
 * and it updates an existing ITEM's text instead of adding a second one. HtmlToXml runs four text
 * passes in a fixed order: self-close void tags, upper-case tag names, rewrite attributes in
 * quoted form, then replace named entities. The attribute pass uses the same token round trip as
 * the parser: quoted values become numbered tokens, bare and unquoted attributes are quoted, and
 * the tokens are restored.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Kingdee.ERP.HRMS.Form
{
    public class FormUtils
    {
        static private string FormDataXmlFrame = "<FORMDATA ></FORMDATA>";
        static private string FormDataItemName = "ITEM";

        private FormUtils()
        { }

        public static DataTable CreateDataTable(string tableName)
        {
            DataTable dt = new DataTable(tableName);
            DataColumn itemIdColumn = dt.Columns.Add("ItemId", typeof(Guid));
            itemIdColumn.AllowDBNull = false;
            // ItemId must be unique and non-null, so adding a second row with the same id throws
            // ConstraintException.
            itemIdColumn.Unique = true;
            dt.Columns.Add("ItemValue", typeof(string));

            return dt;
        }

        public static DataTable CopyFormData(XmlDocument source)
        {
            DataTable dt = CreateDataTable("DataSource");

            // A document that was never loaded has no child nodes and gives an empty table that
            // still has the schema.
            if (!source.HasChildNodes) { return dt; }

            // Each child node is cast to XmlElement, so the root is expected to hold only element
            // children. Their element names are not checked.
            foreach (XmlElement elm in source.DocumentElement.ChildNodes)
            {
                DataRow row = dt.NewRow();
                CopyFormDataRow(row, elm);
                dt.Rows.Add(row);
            }

            return dt;
        }
        protected static void CopyFormDataRow(DataRow destination, XmlElement source)
        {
            destination["ItemId"] = source.GetAttribute("id");
            // Only the first child node's value is read, so a value split across several nodes
            // keeps just its first part.
            if (source.FirstChild != null)
            {
                destination["ItemValue"] = source.FirstChild.Value;
            }
            else
            {
                destination["ItemValue"] = string.Empty;
            }
        }

        public static void CopyFormData(XmlDocument destination, DataTable source)
        {
            // An empty document gets the FORMDATA frame first, and a loaded document keeps its own
            // root whatever its name.
            if (!destination.HasChildNodes)
            {
                destination.LoadXml(FormDataXmlFrame);
            }

            foreach (DataRow row in source.Rows)
            {
                // The casts require ItemId to hold a Guid and ItemValue a string rather than
                // DBNull.
                CopyFormDataRow(destination, (Guid)row["ItemId"], (string)row["ItemValue"]);
            }
        }
        protected static void CopyFormDataRow(XmlDocument doc, Guid itemId, string value)
        {
            // The frame is loaded again here as well, so this method also works when called on its
            // own.
            if (!doc.HasChildNodes)
            {
                doc.LoadXml(FormDataXmlFrame);
            }

            XmlElement root = doc.DocumentElement;
            if (root.HasChildNodes)
            {
                // GetElementsByTagName searches all descendants, not only direct children. Ids are
                // compared as exact strings with Guid.ToString(), which is lower-case with
                // hyphens, so an upper-case id in the document is not matched and a new ITEM is
                // added.
                foreach (XmlElement elm in root.GetElementsByTagName(FormDataItemName))
                {
                    string formItemId = elm.GetAttribute("id");
                    if (formItemId != null && formItemId == itemId.ToString())
                    {
                        XmlNode txt = doc.CreateTextNode(value);
                        if (elm.FirstChild != null)
                        {
                            // The first child is replaced, so repeated writes keep one text node
                            // that holds the latest value.
                            elm.ReplaceChild(txt, elm.FirstChild);
                        }
                        else
                        {
                            elm.AppendChild(txt);
                        }

                        return;
                    }
                }
            }

            // With no matching ITEM, a new one is appended to the root.
            XmlElement newelm = doc.CreateElement(FormDataItemName);
            newelm.SetAttribute("id", itemId.ToString());
            newelm.AppendChild(doc.CreateTextNode(value));
            root.AppendChild(newelm);
        }

        public static Guid GetGuidAttribute(XmlNode xmlNode, string attrName)
        {
            throw new Exception("TODO");
        }

        public static void GetAttribute(XmlNode xmlNode, string attrName, out Guid outValue)
        {
            outValue = FormUtils.GetGuidAttribute(xmlNode, attrName);
        }

        public static string HtmlToXml(string htmlText)
        {
            // AddSlash runs first so its /> survives the later passes: UpperTagName copies
            // everything up to the first >, and ConverterAttribute keeps a trailing / in its end
            // group.
            string xmlText = AddSlash(htmlText);
            xmlText = UpperTagName(xmlText);
            xmlText = ConverterAttribute(xmlText);
            xmlText = RemoveEntityRef(xmlText);

            return xmlText;
        }

        /// <summary>
        /// 移除实体引用
        /// </summary>
        protected static string RemoveEntityRef(string htmlText)
        {
            // Numeric references such as &#160; contain #, which is outside the name class, so
            // they are left as they are.
            Regex regex = new Regex(@"&(?!(?:amp|lt|gt|quot|apos);)[a-z0-9]+?;", RegexOptions.IgnoreCase);
            // Entities are replaced by a space, because XML does not define HTML named entities
            // such as &nbsp;. The five that XML defines are kept.
            return regex.Replace(htmlText, " ");
        }

#region HTML 转 XML

        /// <summary>
        /// 在未关闭的标签上自动加上"/"
        /// </summary>
        /// <example>&lt;img src="" border="1"&gt; ==&gt; &lt;img src=""  border="1"/&gt;</example>
        protected static string AddSlash(string htmlText)
        {
            // Only void elements are self-closed. Tags already self-closed, and tags that are
            // immediately followed by their own close tag, are skipped.
            Regex regex = new Regex(@"<(?<name>(?:input|img|br|hr|frame|meta))\b(?<attr>[^>]*?)(?<!/)>(?!</\k<name>>)", RegexOptions.IgnoreCase);
            // The replacement puts a space before the captured attribute text, so <br> becomes <br
            // />.
            return regex.Replace(htmlText, @"<${name} ${attr}/>");
        }

        /// <summary>
        /// 将标签的开始和结束统一转换成大写字母
        /// </summary>
        /// <remarks>
        /// <para>为了实施XPath查询，要求标签名称必须一致，所以进行该操作。</para>
        /// </remarks>
        protected static string UpperTagName(string htmlText)
        {
            //转换开始标签和结束标签
            StringBuilder sb = new StringBuilder();
            // Matches both opening and closing tags. The name is upper-cased and one space is
            // added after it, so </td> becomes </TD >, which XML accepts. The attribute text ends
            // at the first > it meets.
            Regex regex = new Regex(@"(?<begin><|</)(?<name>[a-zA-Z1-9]+)\b(?<attr>.*?)>");
            MatchCollection matches = regex.Matches(htmlText);
            int prevIndex = 0;
            int index = 0;

            foreach (Match m in matches)
            {
                sb.Append(htmlText, prevIndex, m.Index - prevIndex);
                sb.Append(m.Groups["begin"].Value);
                sb.Append(m.Groups["name"].Value.ToUpper());
                sb.Append(' ');
                sb.Append(m.Groups["attr"].Value);
                sb.Append('>');
                prevIndex = m.Index + m.Value.Length;

                ++index;
            }

            sb.Append(htmlText, prevIndex, htmlText.Length - prevIndex);

            return sb.ToString();
        }

        protected static string ConverterAttribute(string htmlText)
        {
            //标签属性处理成规范属性，根据规范调整标签属性
            StringBuilder sb = new StringBuilder();
            // Only opening tags with whitespace and at least three characters of attribute text
            // are rewritten, so end tags and tags such as <TD > are copied unchanged. The lazy
            // attribute group stops before />, which keeps the slash in the end group.
            Regex regex = new Regex(@"<(?<name>[a-zA-Z1-9]+)\s+(?<attr>[^<>]{3,}?)(?<end>/?>)", RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(htmlText);
            int prevIndex = 0;

            foreach (Match m in matches)
            {
                sb.Append(htmlText, prevIndex, m.Index - prevIndex);
                sb.Append('<');
                sb.Append(m.Groups["name"].Value);
                sb.Append(' ');
                sb.Append(ProcessAttribute(m.Groups["attr"].Value));
                sb.Append(m.Groups["end"].Value);
                prevIndex = m.Index + m.Value.Length;
            }

            sb.Append(htmlText, prevIndex, htmlText.Length - prevIndex);

            return sb.ToString();
        }

        /// <summary>
        /// 处理属性
        /// </summary>
        protected static string ProcessAttribute(string htmlText)
        {
            Regex regex;

            ArrayList values = new ArrayList();

            //1.将属性值转换为临时的数字表示值
            string newHtmlText = RemoveAttributeValue(htmlText, ref values);

            //2.处理只有属性而没有值的情况，如<input checked> ==> <input checked="true"> 该方法共用性最好
            //  特殊性：它不能有 "=" 号表示值，但其本身却即使该属性名称也作为有效属性值
            regex = new Regex(@"(?:^|\s+)(?<name>[^=\s'""][^=\s]*)(?=\s+[^=]|$)");
            // This version receives only the attribute text and not the tag name, so ^ lets the
            // first attribute be rewritten as well.
            newHtmlText = regex.Replace(newHtmlText, " ${name}=\"true\" ");

            //3.处理属性名称没使用引号的情况
            regex = new Regex(@"(?:^|\s+)(?<name>[^=\s]+)\s*=\s*(?<value>[^'""\s].*?)(?=$|\s+)");
            // Example: checked value=1 becomes checked="true" after the bare-name step, and then
            // value="1", with spaces around each rewritten attribute.
            newHtmlText = regex.Replace(newHtmlText, " ${name}=\"${value}\" ");

            //4.将临时的数字表示值转换为原有内容
            newHtmlText = AddAttributeValue(newHtmlText, values);

            return newHtmlText;
        }


        /// <summary>
        /// 移除属性值
        /// </summary>
        /// <remarks>
        /// <para>把属性名之后等号之后的内容全替换成数字，并把替换的值放入ArrayList中，以备之用。</para>
        /// </remarks>
        protected static string RemoveAttributeValue(string htmlText, ref ArrayList values)
        {
            string token = "___";
            StringBuilder sb = new StringBuilder();

            // The tokenising works as in the parser: each quoted span becomes quote, ___n___,
            // quote, and its text is stored at values[n].
            Regex regex = new Regex(@"(['""])(?<value>.*?)\1");
            MatchCollection matches = regex.Matches(htmlText);
            int prevIndex = 0;
            int index = 0;

            foreach (Match m in matches)
            {
                sb.Append(htmlText, prevIndex, m.Index - prevIndex);
                sb.Append(m.Groups[1].Value);
                sb.Append(token);
                sb.Append(index);
                sb.Append(token);
                sb.Append(m.Groups[1].Value);
                values.Insert(index, m.Groups["value"].Value);
                prevIndex = m.Index + m.Value.Length;

                ++index;
            }

            sb.Append(htmlText, prevIndex, htmlText.Length - prevIndex);

            return sb.ToString();
        }

        /// <summary>
        /// 添加属性值
        /// </summary>
        protected static string AddAttributeValue(string htmlText, ArrayList values)
        {
            StringBuilder sb = new StringBuilder();
            string token = "___";

            // The numbers index the list filled by RemoveAttributeValue for the same text.
            Regex regex = new Regex(@"(['""])" + token + @"(?<value>[0-9]+?)" + token + @"\1");
            MatchCollection matches = regex.Matches(htmlText);

            int prevIndex = 0;
            foreach (Match m in matches)
            {
                sb.Append(htmlText, prevIndex, m.Index - prevIndex);
                sb.Append(m.Groups[1].Value);
                sb.Append(values[int.Parse(m.Groups["value"].Value)]);
                sb.Append(m.Groups[1].Value);
                prevIndex = m.Index + m.Value.Length;
            }

            sb.Append(htmlText, prevIndex, htmlText.Length - prevIndex);

            return sb.ToString();
        }

#endregion


    }
}
