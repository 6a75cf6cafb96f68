/*
 * Describes one Excel pivot table: its row, column, page and data field names, the data number
 * format, and how data is consolidated.
 */
namespace Toolkit.Utility
{
    using Microsoft.Office.Interop.Excel;

    public class PivotTableParam
    {
        public string TableName { get; set; }

        public string RowFieldName { get; set; }

        public string ColumnFieldName { get; set; }

        public string DataFieldName { get; set; }

        public string DataNumberFormat { get; set; }

        public XlConsolidationFunction DataFieldFunc { get; set; }

        public string PageFieldName { get; set; }
    }
}
