/*
 * Represents the five input data types a form item can take (text, number, date, time, and date
 * plus time). Each type is an instance holding an integer value and a localized display name.
 * Instances are created only inside the class. List builds one list per culture on first use and
 * caches it, GetInstance looks a value up in the current culture's list, and the Is methods
 * compare an instance's value with the type constants.
 */
using System;
using System.Collections;
using Kingdee.ERP.HRMS.Common;

namespace Kingdee.ERP.HRMS.Form
{
    /// <summary>
    /// 表单项数据类型：只有文本，数字，日期，时间，日期时间五种
    /// </summary>
    /// <remarks>不可New</remarks>
    public class FormItemImputDataType
    {
        /// <summary>
        /// 文本类型
        /// </summary>
        protected static int StringType=0;

        /// <summary>
        /// 数字类型
        /// </summary>
        protected static int NumberType = 1;

        /// <summary>
        /// 日期类型
        /// </summary>
        protected static int DateType = 2;

        /// <summary>
        /// 时间类型
        /// </summary>
        protected static int TimeType = 3;

        /// <summary>
        /// 日期时间类型
        /// </summary>
        protected static int DateTimeType = 4;

        /// <summary>
        /// Caches for the three culture branches of List: the default (simplified Chinese names),
        /// traditional Chinese, and English. Each stays null until List first runs under that
        /// culture.
        /// </summary>
        private static ArrayList m_allType;
        private static ArrayList m_allType_cht;
        private static ArrayList m_allType_en;

        private int m_value;
        private string m_name;

        /// <summary>
        /// 取值
        /// </summary>
        public int Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// 取名
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Private, so callers obtain instances through List or GetInstance.
        /// </summary>
        private FormItemImputDataType(int value, string name)
        {
            // Only the five type constants are accepted; any other value is rejected.
            if (value == NumberType ||
                value == StringType ||
                value == DateType ||
                value == TimeType ||
                value == DateTimeType)
            {
                m_value = value;
                m_name = name;
            }
            else
            {
                // The message is a localized resource text followed by the rejected value and "
                // !".
                throw new System.ArgumentException(HRResource.GetResource("509273", typeof(FormItemImputDataType)) + value + " !");
            }
        }

        /// <summary>
        /// 取出全部类型
        /// </summary>
        /// <returns>Arraylist (for FormItemImputDataType)</returns>
        public static ArrayList List()
        {
            // The culture name is lowercased before comparing. "zh-cht" and "en" get their own
            // names, and every other culture falls into the default branch.
            string culture = HRResource.GetCultureInfo().Name.ToLower();
            if (culture =="zh-cht")
            {
                // The list is built once per culture and the same ArrayList is returned on later
                // calls, so changes made by a caller affect every later caller.
                if (m_allType_cht == null)
                {
                    m_allType_cht = new ArrayList();
                    m_allType_cht.Add(new FormItemImputDataType(StringType, "文本"));
                    m_allType_cht.Add(new FormItemImputDataType(NumberType, "數字"));
                    m_allType_cht.Add(new FormItemImputDataType(DateType, "日期"));
                    m_allType_cht.Add(new FormItemImputDataType(TimeType, "時間"));
                    m_allType_cht.Add(new FormItemImputDataType(DateTimeType, "日期+時間"));
                }
                return m_allType_cht;
            }
            else if (culture=="en")
            {
                if (m_allType_en == null)
                {
                    m_allType_en = new ArrayList();
                    m_allType_en.Add(new FormItemImputDataType(StringType, "Text"));
                    m_allType_en.Add(new FormItemImputDataType(NumberType, "Number"));
                    m_allType_en.Add(new FormItemImputDataType(DateType, "Date"));
                    m_allType_en.Add(new FormItemImputDataType(TimeType, "Time"));
                    m_allType_en.Add(new FormItemImputDataType(DateTimeType, "Date+Time"));
                }
                return m_allType_en;
            }
            else
            {
                if (m_allType == null)
                {
                    m_allType = new ArrayList();
                    m_allType.Add(new FormItemImputDataType(StringType, "文本"));
                    m_allType.Add(new FormItemImputDataType(NumberType, "数字"));
                    m_allType.Add(new FormItemImputDataType(DateType, "日期"));
                    m_allType.Add(new FormItemImputDataType(TimeType, "时间"));
                    m_allType.Add(new FormItemImputDataType(DateTimeType, "日期+时间"));
                }
                return m_allType;
            }
        }

        /// <summary>
        /// 取出一个实例（For VO&amp;BO）
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>FormItemImputDataType</returns>
        public static FormItemImputDataType GetInstance(int value)
        {
            // Because the search goes through List, the instance returned depends on the current
            // culture. For example, value 3 under "en" returns the entry named "Time".
            foreach (FormItemImputDataType type in List())
            {
                if (type.Value == value)
                {
                    return type;
                }
            }
            // A value outside 0 to 4 matches nothing, so the caller receives null instead of an
            // exception.
            return null;
        }

        /// <summary>
        /// 判断文本
        /// </summary>
        /// <returns>bool</returns>
        public bool IsString()
        {
            return StringType == Value;
        }

        /// <summary>
        /// 判断数字
        /// </summary>
        /// <returns>Bool</returns>
        public bool IsNumber()
        {
            return NumberType == Value;
        }

        /// <summary>
        /// 判断日期
        /// </summary>
        /// <returns>Bool</returns>
        public bool IsDate()
        {
            return DateType == Value;
        }

        /// <summary>
        /// 判断时间
        /// </summary>
        /// <returns>Bool</returns>
        public bool IsTime()
        {
            return TimeType == Value;
        }

        /// <summary>
        /// 判断日期时间
        /// </summary>
        /// <returns>Bool</returns>
        public bool IsDateTime()
        {
            return DateTimeType == Value;
        }
    }
}
