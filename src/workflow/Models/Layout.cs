namespace workflow.Models
{
    /// <summary>
    /// 表单的列数
    /// </summary>
    public enum Layout
    {
        /// <summary>
        /// 单列
        /// </summary>
        SingleColumn, 
        /// <summary>
        /// 多列
        /// </summary>
        TwoColumn
    }
}
