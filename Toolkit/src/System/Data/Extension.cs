/*
 * Finds DataTable columns whose names match a regular expression, searching either a DataTable or
 * any list of columns. It can also copy chosen columns of a table into a new table of strings.
 * Every lookup anchors the pattern to the whole column name and ignores case. GetColumn returns
 * the first match in column order or null; GetColumns returns all matches, or an empty list when
 * none match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data
{
    public static class Extension
    {
        /// <summary>
        /// 获取单个列, 这个名字是根据
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="namePattern"></param>
        /// <returns></returns>
        public static DataColumn GetColumn(this DataTable dataTable, String namePattern)
        {
            // 等值的Column, 适用于将剩余时间划分成年月日的列块, 获取到明细的资产期限
            foreach (DataColumn column in dataTable.Columns)
            {
                // Leading ^ and trailing $ are stripped before anchoring, so callers may include
                // them or not. 'Amount' matches 'amount' but not 'TotalAmount', while 'Amount.*'
                // matches 'AmountUSD'. Regex metacharacters in namePattern are not escaped.
                String pattern = String.Format("^{0}$", namePattern.TrimStart('^').TrimEnd('$'));
                if (Regex.IsMatch(column.ColumnName, pattern, RegexOptions.IgnoreCase))
                {
                    return column;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取单个列, 这个名字是根据
        /// </summary>
        /// <param name="columnList"></param>
        /// <param name="namePattern"></param>
        /// <returns></returns>
        public static DataColumn GetColumn(this IEnumerable<DataColumn> columnList, String namePattern)
        {
            // 等值的Column, 适用于将剩余时间划分成年月日的列块, 获取到明细的资产期限
            foreach (DataColumn column in columnList)
            {
                String pattern = String.Format("^{0}$", namePattern.TrimStart('^').TrimEnd('$'));
                if (Regex.IsMatch(column.ColumnName, pattern, RegexOptions.IgnoreCase))
                {
                    return column;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据输入"含有"的参数列表,返回对应的DataTable中的列
        /// </summary>
        /// <param name="columnList"></param>
        /// <param name="namePattern"></param>
        /// <returns></returns>
        public static IEnumerable<DataColumn> GetColumns(this IEnumerable<DataColumn> columnList, String namePattern)
        {
            List<DataColumn> containColumnList = new List<DataColumn>();
            foreach (DataColumn column in columnList)
            {
                String pattern = String.Format("^{0}$", namePattern.TrimStart('^').TrimEnd('$'));
                if (Regex.IsMatch(column.ColumnName, pattern, RegexOptions.IgnoreCase))
                {
                    containColumnList.Add(column);
                }
            }
            return containColumnList;
        }

        /// <summary>
        /// 根据输入"含有"的参数列表,返回对应的DataTable中的列
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="namePattern"></param>
        /// <returns></returns>
        public static IEnumerable<DataColumn> GetColumns(this DataTable dataTable, String namePattern)
        {
            // Unlike GetColumn, the whole column set is scanned and every match is kept in column
            // order.
            List<DataColumn> containColumnList = new List<DataColumn>();

            // 等值的Column, 适用于将剩余时间划分成年月日的列块, 获取到明细的资产期限
            foreach (DataColumn column in dataTable.Columns)
            {
                String pattern = String.Format("^{0}$", namePattern.TrimStart('^').TrimEnd('$'));
                if (Regex.IsMatch(column.ColumnName, pattern, RegexOptions.IgnoreCase))
                {
                    containColumnList.Add(column);
                }
            }
            
            return containColumnList;
        }

        // 根据列表提取表格DataTable子集
        public static DataTable GetDataTable(this DataTable dataTable, List<DataColumn> columnList)
        {
            // Output columns take the names of columnList, in its order, with the default string
            // type. Duplicate names in columnList make Columns.Add throw.
            DataTable dt = new DataTable();

            // 生成空的子集, 与目标DataTable的列一致
            foreach(String columnName in columnList.Select(o => o.ColumnName))
            {
                dt.Columns.Add(columnName);
            }

            // 根据粒度循环添加行
            foreach(DataRow currentRow in dataTable.Rows)
            {
                DataRow setRow = dt.NewRow();
                for(Int32 i = 0; i < columnList.Count; ++i)
                {
                    // Each column must belong to dataTable. Values become strings with surrounding
                    // double quotes trimmed, and DBNull becomes an empty string.
                    setRow[i] = currentRow[columnList[i]].ToString().Trim('"');
                }
                dt.Rows.Add(setRow);
            }
            return dt;
        }
    }
}
