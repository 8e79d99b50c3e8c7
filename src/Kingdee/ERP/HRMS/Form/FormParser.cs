/*
 * Turns HTML form markup into an XML tree. Parse builds one regex from the registered tag names
 * and walks its matches in order. Text between matches becomes Base64-encoded UTF-8 text nodes,
 * and each matched tag goes to the handler registered under its lower-cased name. Handlers append
 * a child element, copy the tag's attributes through CopyAttrib, and then either Base64-encode the
 * inner content (textarea, head, option text) or, for body and form, parse the inner markup again
 * with a fresh parser. Attribute text goes through a round trip: quoted values are swapped for
 * numbered tokens, bare and unquoted attributes are rewritten in quoted form, and the tokens are
 * swapped back. The handler table belongs to the instance and is read again on every Parse call.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Kingdee.ERP.HRMS.Form
{
    /// <summary>
    /// 表单解析器
    /// </summary>
    public class FormParser
    {
        /// <summary>
        /// HTML标签处理器的映射表
        /// </summary>
        /// <remarks>
        /// <para>本类中实现了默认的标签处理器：
        /// <list type="table">
        ///     <listheader>
        ///         <term>标签名</term>
        ///         <description>处理器</description>
        ///     </listheader>
        ///     <item>
        ///         <term>img</term>
        ///         <description>本类的 DefalutTagHandler 方法</description>
        ///     </item>
        ///     <item>
        ///         <term>input</term>
        ///         <description>本类的 DefalutTagHandler 方法</description>
        ///     </item>      
        ///     <item>
        ///         <term>textarea</term>
        ///         <description>本类的 TextareaTagHandler 方法</description>
        ///     </item> 
        ///     <item>
        ///         <term>select</term>
        ///         <description>本类的 SelectTagHandler 方法</description>
        ///     </item>       
        /// </list>      
        /// </para>
        /// </remarks>
        private Hashtable tagHandlerMaps = new Hashtable();

        /// <summary>
        /// 匹配HTML标签的正则表达式的模板
        /// </summary>
        private string regexPatternTemplate = @"(?:(?:<(?<tagName>{0})\s+.*?>|<(?<tagName>{0})\s*?>).*?</\k<tagName>>){1}";

        /// <summary>
        /// 初始化 FormParser 的新实例
        /// </summary>
        public FormParser()
        {
            // Input and img share the handler that copies attributes only. Head reuses the
            // textarea handler, so its content is kept as one Base64 block and not parsed. Body
            // and form recurse into their content.
            AddTagHandler("input", new TagHandlerDelegate(DefalutTagHandler));
            AddTagHandler("img", new TagHandlerDelegate(DefalutTagHandler));
            AddTagHandler("textarea", new TagHandlerDelegate(TextareaTagHandler));
            AddTagHandler("select", new TagHandlerDelegate(SelectTagHandler));
            AddTagHandler("body", new TagHandlerDelegate(BodyTagHandler));
            AddTagHandler("form", new TagHandlerDelegate(BodyTagHandler));
            AddTagHandler("head", new TagHandlerDelegate(TextareaTagHandler));
        }

        /// <summary>
        /// 为某个HTML标签指定它的处理器
        /// </summary>
        /// <param name="tagName">HTML标签名</param>
        /// <param name="tagHandler">HTML标签处理器</param>
        public void AddTagHandler(string tagName, TagHandlerDelegate tagHandler)
        {
            // Hashtable.Add throws ArgumentException for a name that is already present, so
            // replacing a default handler means removing it first. Keys are stored lower-case to
            // match the lower-cased names that Parse looks up.
            tagHandlerMaps.Add(tagName.ToLower(), tagHandler);
        }

        /// <summary>
        /// 去除某HTML标签处理器
        /// </summary>
        public void RemoveTagHandler(string tagName)
        {
            // The name is used as given while keys are stored lower-case, so callers pass a
            // lower-case name.
            tagHandlerMaps.Remove(tagName);
        }

        /// <summary>
        /// 去除所有HTML标签处理器
        /// </summary>
        public void RemoveTagHandler()
        {
            tagHandlerMaps.Clear();
        }

        /// <summary>
        /// 通过编码将字符串转换为字节流。
        /// </summary>
        public static byte[] GetBytes(Encoding encoding, string source)
        {
            return encoding.GetBytes(source);
        }

        /// <summary>
        /// 通过编码将字节流转换成字符串。
        /// </summary>
        public static string GetString(Encoding encoding, byte[] bytes)
        {
            return encoding.GetString(bytes);
        }

        /// <summary>
        /// 默认标签处理器
        /// </summary>
        public static XmlElement DefalutTagHandler(string tagName, string tagString, XmlElement node)
        {
            // The whole matched text is passed to CopyAttrib and no content is kept, so the
            // element holds attributes only.
            XmlElement elm = node.OwnerDocument.CreateElement(tagName);
            node.AppendChild(elm);
            CopyAttrib(tagString, elm);
            return elm;
        }

        /// <summary>
        /// Textarea 标签处理器
        /// </summary>
        public static XmlElement TextareaTagHandler(string tagName, string tagString, XmlElement node)
        {
            XmlElement elm = node.OwnerDocument.CreateElement(tagName);
            node.AppendChild(elm);

            // The content group is everything between the opening tag and the first closing tag of
            // the same name. IgnoreCase lets [a-z0-9] accept upper-case names too.
            string pattern = @"(?<tagString>(?:<(?<tagName>[a-z0-9]+)\s+.*?>|<(?<tagName>[a-z0-9]+)\s*?>))(?<content>.*?)</\k<tagName>>";
            Regex regex = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Match match = regex.Match(tagString);
            if (match.Success)
            {
                // Content is stored as Base64 of its UTF-8 bytes, so markup and characters that
                // XML text cannot hold come back unchanged; readers must decode it the same way.
                string content = Convert.ToBase64String(GetBytes(new UTF8Encoding(), match.Groups["content"].Value));
                XmlNode txtNode = node.OwnerDocument.CreateTextNode(content);
                elm.AppendChild(txtNode);
                // Attributes come only from the opening tag, so attribute-like text inside the
                // content is not copied. If the pattern fails, the already appended element stays
                // empty and has no attributes.
                CopyAttrib(match.Groups["tagString"].Value, elm);
            }

            return elm;
        }

        /// <summary>
        /// Select标签处理器
        /// </summary>
        public static XmlElement SelectTagHandler(string tagName, string tagString, XmlElement node)
        {
            XmlElement elm = node.OwnerDocument.CreateElement(tagName);
            node.AppendChild(elm);

            //1.解析<select>
            string pattern = @"(?<tagString><(?<tagName>[a-z0-9]+)(?:\s+.*?)?>)(?<content>.*?)</\k<tagName>>";
            Regex regex = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Match match = regex.Match(tagString);

            if (match.Success)
            {
                //2.解析Option
                pattern = @"(?<tagString><option.*?>)(?<content>[^<>]*?)(?=</option>|<option|$)";

                // An option ends at its close tag, at the next <option, or at the end of the
                // select content, so unclosed options still split, and option text cannot contain
                // angle brackets. Example: content <option>A<option value="2">B gives two options,
                // the first with value A and text Base64(A), the second with value 2.
                Regex optionRegex = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
                MatchCollection optionMatches = optionRegex.Matches(match.Groups["content"].Value);

                if (optionMatches.Count > 0)
                {
                    foreach (Match optionMatch in optionMatches)
                    {
                        XmlElement optionElm = elm.OwnerDocument.CreateElement("option");
                        CopyAttrib(optionMatch.Groups["tagString"].Value, optionElm);

                        // A missing value attribute falls back to the raw option text, taken
                        // before that text is Base64-encoded for the child node.
                        if (!optionElm.HasAttribute("value"))
                        {
                            optionElm.SetAttribute("value", optionMatch.Groups["content"].Value);
                        }

                        elm.AppendChild(optionElm);
                        string content = Convert.ToBase64String(GetBytes(new UTF8Encoding(), optionMatch.Groups["content"].Value));
                        XmlNode txtNode = elm.OwnerDocument.CreateTextNode(content);
                        optionElm.AppendChild(txtNode);
                    }
                }

                // Select attributes are copied after the options are appended. When the select
                // pattern fails, the whole tag string is used instead.
                CopyAttrib(match.Groups["tagString"].Value, elm);
            }
            else
            {
                CopyAttrib(tagString, elm);
            }

            return elm;
        }

        /// <summary>
        /// Body标签处理器
        /// </summary>
        public static XmlElement BodyTagHandler(string tagName, string tagString, XmlElement node)
        {
            XmlElement elm = node.OwnerDocument.CreateElement(tagName);
            node.AppendChild(elm);

            // The content stops at the first closing tag of this name.
            string pattern = @"(?<tagString>(?:<(?<tagName>" + tagName + @")\s+.*?>|<(?<tagName>" + tagName + @")\s*?>))(?<content>.*?)</" + tagName + @">";
            Regex regex = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Match match = regex.Match(tagString);
            if (match.Success)
            {
                // A fresh parser starts with the default handlers minus this tag's own name. The
                // inner markup is split into text and child elements under the new element, and
                // the same tag name is not matched again inside it. Example: <form id="f"><input
                // name="x"></form> gives a form element with id=f holding an empty text node and
                // then an input element with name=x.
                FormParser parser = new FormParser();
                parser.RemoveTagHandler(tagName);

                parser.Parse(match.Groups["content"].Value, elm);

                CopyAttrib(match.Groups["tagString"].Value, elm);
            }

            return elm;
        }

        /// <summary>
        /// 解析表单
        /// </summary>
        /// <param name="html">HTML文本</param>
        /// <param name="rootNode">根节点</param>
        public XmlElement Parse(string html, XmlElement rootNode)
        {
            // New nodes are created from rootNode's owner document and appended to rootNode in
            // document order.
            if (html == null || rootNode == null) { throw new ArgumentNullException(); }

            string pattern = MakeRegexPattern();
            // Singleline lets a tag and its content span lines. IgnoreCase lets upper-case tags
            // match, and their names are lower-cased before the handler lookup.
            Regex regex = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(html);
            XmlDocument doc = rootNode.OwnerDocument;

            int prevIndex = 0;
            string content, tagName;
            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    //非标签文本
                    content = Convert.ToBase64String(GetBytes(new UTF8Encoding(), html.Substring(prevIndex, match.Index - prevIndex)));
                    // The gap before each match is appended even when it has zero length, so two
                    // adjacent tags leave an empty text node between them. Matches do not overlap,
                    // so prevIndex never passes match.Index.
                    XmlNode txtNode = doc.CreateTextNode(content);
                    rootNode.AppendChild(txtNode);

                    //标签
                    tagName = match.Groups["tagName"].Value.ToLower();
                    // A match with no handler is dropped entirely and yields neither an element
                    // nor text. The handler's return value is not used.
                    TagHandlerDelegate tagHandler = tagHandlerMaps[tagName] as TagHandlerDelegate;
                    if (tagHandler != null)
                    {
                        tagHandler(tagName, match.Value, rootNode);
                    }

                    // prevIndex moves past the whole match, so a paired tag's content is consumed
                    // by its handler and never appears as outer text.
                    prevIndex = match.Index + match.Length;
                }

                //非标签文本
                if (prevIndex < html.Length)
                {
                    content = Convert.ToBase64String(GetBytes(new UTF8Encoding(), html.Substring(prevIndex, html.Length - prevIndex)));
                    XmlNode txtNode = doc.CreateTextNode(content);
                    rootNode.AppendChild(txtNode);
                }
            }
            else
            {
                // With no match at all, the whole input, including an empty one, becomes a single
                // Base64 text node.
                content = Convert.ToBase64String(GetBytes(new UTF8Encoding(), html));
                XmlNode txtNode = doc.CreateTextNode(content);
                rootNode.AppendChild(txtNode);
            }

            return rootNode;
        }

        /// <summary>
        /// 构造用于匹配HTML标签的正则表达式
        /// </summary>
        protected string MakeRegexPattern()
        {
            string tagNamePattern = string.Empty;
            string inputPattern = @"|(?:<(?<tagName>img|input)\s+.*?>)";

            int index = 0;
            // Keys are joined with | in Hashtable enumeration order, which is not fixed. Each name
            // must be followed by whitespace or >, so one name cannot match as the prefix of a
            // longer one.
            foreach (string key in tagHandlerMaps.Keys)
            {
                if (index != 0) { tagNamePattern += "|"; }
                tagNamePattern += key;

                index++;
            }

            // The {1} slot sits after the paired-tag group, so when input is registered the
            // pattern also matches a lone <img ...> or <input ...> opening tag that has no close
            // tag. The paired form is tried first, and a lone tag needs at least one whitespace
            // after its name.
            return string.Format(regexPatternTemplate, tagNamePattern, tagHandlerMaps.ContainsKey("input") ? inputPattern : string.Empty);
        }

        /// <summary>
        /// 从标签字符串中解析出属性数据并赋与当前节点
        /// </summary>
        protected static XmlElement CopyAttrib(string tagString, XmlElement node)
        {
            // The closing ">" or "/>" is cut off first, so an unquoted or bare last attribute
            // ends where the tag does.
            string attribString = ProcessAttribute(Regex.Replace(tagString, @"\s*/?>\s*$", ""));

            // The value must start with a non-quote character, so an empty quoted value such as
            // value="" is not copied. Names are lower-cased, and a repeated name keeps its last
            // value. Example: <input name=x> is cut to <input name=x, rewritten to <input name="x"
            // , and gives name=x.
            string pattern = @"\s+(?<name>[^=\s]+)\s*=\s*(?<yinghao>['""])(?<value>[^'""].*?)\k<yinghao>";
            Regex regex = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            MatchCollection matchs = regex.Matches(attribString);
            if (matchs.Count > 0)
            {
                foreach (Match match in matchs)
                {
                    node.SetAttribute(match.Groups["name"].Value.ToLower(), match.Groups["value"].Value);
                }
            }

            return node;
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

            //2.处理只有属性而没有值的情况，
            //  特殊性：它不能有 "=" 号表示值，但其本身却即使该属性名称也作为有效属性值
            regex = new Regex(@"(?:\s+)(?<name>[^=\s>'""][^=\s>]*)(?=\s+[^=]|$)");
            // Quoted values are tokens by now, so spaces or = inside them cannot be read as
            // attribute boundaries. A bare name followed by another name or by the end becomes
            // name="true". The required leading whitespace keeps the <tag name itself from being
            // rewritten. Example: <input checked name="a" ends up as <input checked="true"
            // name="a".
            newHtmlText = regex.Replace(newHtmlText, " ${name}=\"true\" ");

            //3.处理属性名称没使用引号的情况
            regex = new Regex(@"\s+(?<name>[^=\s]+)\s*=\s*(?<value>[^'""\s].*?)(?=$|\s+)");
            // An unquoted value runs to the next whitespace or the end and is wrapped in double
            // quotes. Values that start with a quote were tokenised already and are skipped.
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
                // Each quoted span, matched lazily up to the same quote character, is replaced by
                // that quote, ___n___ and the quote again, and its inner text is stored at
                // values[n]. n counts from 0 in match order, so Insert always appends. Example:
                // title="a b" becomes title="___0___" with values[0] set to a b.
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

            Regex regex = new Regex(@"(['""])" + token + @"(?<value>[0-9]+?)" + token + @"\1");
            MatchCollection matches = regex.Matches(htmlText);

            int prevIndex = 0;
            foreach (Match m in matches)
            {
                sb.Append(htmlText, prevIndex, m.Index - prevIndex);
                sb.Append(m.Groups[1].Value);
                // Only tokens wrapped in matching quotes are restored. The number indexes the list
                // filled by RemoveAttributeValue, so both must run on the same text in that order.
                sb.Append(values[int.Parse(m.Groups["value"].Value)]);
                sb.Append(m.Groups[1].Value);
                prevIndex = m.Index + m.Value.Length;
            }

            sb.Append(htmlText, prevIndex, htmlText.Length - prevIndex);

            return sb.ToString();
        }

    }
}
