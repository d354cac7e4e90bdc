/*
 * Declares four attributes that only carry reporting metadata: a column's name, position and
 * hyperlink flag, an ignore flag, a list key, and an enum Type handed to the constructor.
 */
using System;

namespace SELMELIN.Utilities.Reporting
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Enum)]
    public class ExcelReportColumn : Attribute
    {
        public string columnName { get; set; }
        public int position { get; set; }
        public bool isHyperlink { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Enum)]
    public class ExcelReportIgnore : Attribute
    {
        public bool IgnoreProperty { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelReportList : Attribute
    {
        public string predefKey { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Enum)]
    public class ExcelReportEnumType : Attribute
    {
        /// <summary>
        /// A public field that only the constructor assigns, not a settable property like the other
        /// attributes' values.
        /// </summary>
        public Type Enumerator;

        public ExcelReportEnumType(Type enumer)
        {
            Enumerator = enumer;
        }
    }
}
