/*
 * Maps a field-type record to the FieldType table through Castle ActiveRecord, whose
 * ActiveRecordBase<FieldType> base supplies persistence. It also defines the value-kind and
 * comparison-operator enumerations used with it. Each property only reads or writes its backing
 * field, so ActiveRecord loads and saves rows through these accessors.
 */
using System;
using Castle.ActiveRecord;
using NHibernate.Criterion;
using log4net;

namespace workflow.Models
{
    [ActiveRecord("FieldType")]
    public class FieldType : ActiveRecordBase<FieldType>
    {
        string _name;
        int _id;
        /// <summary>
        /// New instances start as Int, the enum's zero member, until Value is set or a row is
        /// loaded.
        /// </summary>
        FieldTypeValue _value = FieldTypeValue.Int;
        public FieldType()
        {

        }


        [PrimaryKey(Column = "Id")]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// The kind is stored in column aValue, so what a saved row means depends on
        /// FieldTypeValue's numbers.
        /// </summary>
        [Property(Column = "aValue")]
        public FieldTypeValue Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// The mapping declares a length of 22 for the Name column.
        /// </summary>
        [Property(Column = "Name", Length = 22) ]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }

    /// <summary>
    /// Members carry explicit numbers, and changing them would reinterpret rows already saved
    /// through FieldType.Value.
    /// </summary>
    public enum FieldTypeValue
    {
        Int = 0,
        String = 1,
        Date = 2,
        Strings = 3,
        Numbric = 4,
        Person = 5
    }
    /// <summary>
    /// 比较操作符
    /// </summary>
    public enum OperatorType
    {
        /// <summary>
        /// 大于
        /// </summary>
        LargeThan = 0,
        /// <summary>
        /// 小于
        /// </summary>
        LessThan = 1,
        /// <summary>
        /// 包含
        /// </summary>
        Contains = 2,
        /// <summary>
        /// 等于
        /// </summary>
        Equals = 3,
        /// <summary>
        /// 大于等于
        /// </summary>
        LargeEqualThan = 4,
        /// <summary>
        /// 小于等于
        /// </summary>
        LessEqualThan = 5
     
    }
}
