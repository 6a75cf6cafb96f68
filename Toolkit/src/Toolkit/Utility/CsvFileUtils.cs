/*
 * Converts sequences of objects to CSV text and back, and turns a CSV file into an xlsx workbook
 * through Excel automation. Writing converts the data with CommonUtils.ConvertToDataTable, then
 * emits a header line of column names and one line per row, with each field passed through
 * GetCsvString. Reading loads the whole file, splits it into lines, builds a DataTable from the
 * first non-blank line and adds one row per later line via SplitFields; Read then maps those
 * columns onto properties of T. Several tables can sit side by side in one file: WriteToString
 * renders each table as lines, and MergeAndWrite joins the lines of all tables row by row. The
 * path and separator given to the constructor are used by every instance method that reads, writes
 * or splits lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Toolkit.Logging;
using ExcelApp = Microsoft.Office.Interop.Excel;
namespace Toolkit.Utility
{
    /// <summary>
    /// Holds one file path and one separator; the static helpers build a short-lived instance and
    /// call the matching instance method.
    /// </summary>
    public class CsvFileUtils
    {
        private string _CsvFilePath = null;

        /// <summary>
        /// A single char that joins fields on write and drives SplitFields on read, so files must
        /// be read back with the separator they were written with.
        /// </summary>
        private char _Seperator = ',';
        public CsvFileUtils(string csvFilePath, char seperator = ',')
        {
            _CsvFilePath = csvFilePath;
            _Seperator = seperator;
        }

        /// <summary>
        /// Returns false when the data converts to no table or no rows, or when the path is the
        /// empty string; otherwise writes a header plus one line per row and returns true.
        /// Appending also adds a header line, so appended data repeats the column names.
        /// </summary>
        public bool Write<T>(IEnumerable<T> data, bool isAppend = false)
        {
            // The file is prepared before the empty-data check. An empty input can still touch the
            // target file even though nothing is written; an existing file to append to is kept.
            if (!isAppend || !File.Exists(_CsvFilePath))
                FileUtils.PrepareFileForWrite(_CsvFilePath, true);
            Logger.InfoFormat("Writing to {0}", _CsvFilePath);
            var table = CommonUtils.ConvertToDataTable(data);

            if (table == null || table.Rows.Count == 0 || _CsvFilePath == string.Empty)
                return false;

            try
            {
                StringBuilder sb = new StringBuilder();

                // Header names are joined as they are, without passing through GetCsvString as the
                // field values do.
                IEnumerable<string> columnNames = table.Columns.Cast<DataColumn>().Select(column => column.ColumnName);

                sb.AppendLine(string.Join(_Seperator.ToString(), columnNames));

                foreach (DataRow row in table.Rows)
                {
                    // Each value goes through ToString, so a DBNull cell becomes an empty field.
                    IEnumerable<string> fields = row.ItemArray.Select(field => GetCsvString(field.ToString(), _Seperator.ToString()));
                    sb.AppendLine(string.Join(_Seperator.ToString(), fields));
                }

                // Both branches write gb2312, the encoding CsvFileToDataTable reads with, so a
                // file written here reads back with the same characters.
                if (isAppend)
                    File.AppendAllText(_CsvFilePath, sb.ToString(), Encoding.GetEncoding("gb2312"));
                else
                    File.WriteAllText(_CsvFilePath, sb.ToString(), Encoding.GetEncoding("gb2312"));

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Renders the data as CSV lines in memory rather than writing them, returning an empty
        /// list, not null, when there is nothing to render. With an identifier, an extra first
        /// column is added whose value appears only on the first data row. Example: identifierName
        /// EodDate, value 5, and rows a,b and c,d under columns X,Y give the lines EodDate,X,Y then
        /// 5,a,b then ,c,d.
        /// </summary>
        public List<string> WriteToString<T>(IEnumerable<T> data, bool isAppend = false, string identifierName = null, object identifierValue = null)
        {
            List<string> newLines = new List<string>();

            var table = CommonUtils.ConvertToDataTable(data);

            if (table == null || table.Rows.Count == 0 || _CsvFilePath == string.Empty)
                return newLines;

            // A blank name or a null value turns the identifier column off entirely, leaving the
            // lines as Write would produce them.
            var hasIdentifier = !string.IsNullOrWhiteSpace(identifierName) && identifierValue != null;

            try
            {
                List<string> columnNames = table.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToList();

                if (hasIdentifier)
                {
                    columnNames.Insert(0, identifierName);
                }

                newLines.Add(string.Join(_Seperator.ToString(), columnNames));

                bool firstRow = true;

                foreach (DataRow row in table.Rows)
                {
                    List<string> fields = row.ItemArray.Select(field => GetCsvString(field.ToString(), _Seperator.ToString())).ToList();

                    if (hasIdentifier)
                    {
                        if (firstRow)
                        {
                            fields.Insert(0, identifierValue.ToString());
                            firstRow = false;
                        }
                        else
                        {
                            fields.Insert(0, string.Empty);
                        }
                    }

                    newLines.Add(string.Join(_Seperator.ToString(), fields));
                }

                return newLines;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Places several tables side by side in one file: output line i joins line i of every
        /// table in list order, and a table shorter than the longest is padded with empty cells so
        /// the tables after it keep their columns. Null entries and empty tables are skipped and
        /// add no columns. When every entry is null the method returns before touching the file.
        /// </summary>
        public void MergeAndWrite(List<List<string>> contentList)
        {
            if (contentList == null)
                return;

            var dataContentList = contentList.Where(o => o != null);

            if (!dataContentList.Any())
                return;

            // The output has as many lines as the longest table; tables of 3 and 5 lines give 5
            // merged lines.
            int maxRow = contentList.Max(o => o == null ? 0 : o.Count);

            // Each merged line starts as empty text and grows by one segment per table.
            List<string> mergedList = new List<string>();
            for (int index = 0; index < maxRow; index++)
            {
                mergedList.Add(string.Empty);
            }

            foreach (var content in contentList)
            {
                if (content == null || !content.Any())
                    continue;

                // The width of the padding comes from the separator count of the table's header
                // line. A header with 3 commas pads missing rows with ",,,", which is 4 empty cells
                // counting the leading comma.
                int commas = content[0].Count(o => o == _Seperator);
                var blank = string.Empty;
                for (int index = 0; index < commas; index++)
                {
                    blank += _Seperator;
                }

                // Example: table A with lines h1,h2 then 1,2 then 3,4 and table B with lines k
                // then 9 merge to ,h1,h2,k then ,1,2,9 then ,3,4, since B's header has no
                // separator and so its padding is just the leading separator.
                for (int index = 0; index < maxRow; index++)
                {
                    if (index < content.Count)
                    {
                        // Every table is prefixed with a separator, so each merged line starts
                        // with one empty leading cell.
                        mergedList[index] += string.Format("{0}{1}", _Seperator, content[index]);
                    }
                    else
                    {
                        mergedList[index] += string.Format("{0}{1}", _Seperator, blank);
                    }
                }
            }

            FileUtils.PrepareFileForWrite(_CsvFilePath, true);
            using (var file = new StreamWriter(new FileStream(_CsvFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read)))
            {
                foreach (var content in mergedList)
                {
                    file.WriteLine(content);
                }
            }
        }

        /// <summary>
        /// Maps columns to properties by DisplayAttribute name, or by property name, with
        /// surrounding quotes ignored. Columns that have no matching property are logged and
        /// skipped. A value that fails to parse throws. Returns null when the file is missing or a
        /// row has the wrong field count.
        /// </summary>
        public IEnumerable<T> Read<T>() where T : class, new()
        {
            // Every cell in the returned table is a string, one per loaded column.
            var dtResult = CsvFileToDataTable(_CsvFilePath);
            if (dtResult == null)
                return null;
            var properties = TypeDescriptor.GetProperties(typeof(T));

            // One empty T is created per data row up front, so the loop below can fill the records
            // column by column instead of row by row.
            var records = new List<T>();
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                records.Add(new T());
            }

            foreach (DataColumn column in dtResult.Columns)
            {
                PropertyDescriptor currentProperty = null;
                // The first property whose name matches wins. A property whose DisplayAttribute
                // sets Ignore is never matched, so its column falls through to the not-found log.
                foreach (PropertyDescriptor property in properties)
                {
                    DisplayAttribute attribute = property.Attributes[typeof(DisplayAttribute)] as DisplayAttribute;
                    if (attribute != null && attribute.Ignore)
                        continue;

                    string displayName = attribute != null && !string.IsNullOrWhiteSpace(attribute.DisplayName) ? attribute.DisplayName : property.Name;
                    if (displayName.Trim('"') == column.ColumnName.Trim('"'))
                    {
                        currentProperty = property;
                        break;
                    }
                }

                if (currentProperty == null)
                {
                    Logger.Info(string.Format("Not found the property '{0}' in {1}", column.ColumnName, typeof(T)));
                    continue;
                }

                for (int i = 0; i < dtResult.Rows.Count; i++)
                {
                    // A quoted field loses its outer pair of quotes, and doubled quotes inside it
                    // become single ones.
                    var field = (string)dtResult.Rows[i][column];
                    if (field.Length > 1 && field.StartsWith("\"") && field.EndsWith("\""))
                        field = field.Substring(1, field.Length - 2);
                    // Conversion goes through Parse, which throws for a property type it does not
                    // list.
                    var newValue = Parse(currentProperty.PropertyType, field.Replace("\"\"", "\""));
                    currentProperty.SetValue(records[i], newValue);
                }
            }

            return records;
        }

        /// <summary>
        /// Reads only the header line and returns the names in file order. Returns null when the
        /// file is missing, and an empty array when the file holds only blank text.
        /// </summary>
        public string[] GetTableColumnNames()
        {
            var dataTable = CsvFileToDataTable(_CsvFilePath, null, true);
            if (dataTable == null)
                return null;
            var columns = dataTable.Columns;
            var columnNames = new string[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                columnNames[i] = column.ColumnName;
            }

            return columnNames;
        }

        /// <summary>
        /// toLoadColumnNames are case-insensitive patterns matched against whole header names, as
        /// _Contains does. Null loads every column, while an empty collection keeps none and so
        /// makes the result null.
        /// </summary>
        public DataTable ToDataTable(IEnumerable<string> toLoadColumnNames = null)
        {
            return CsvFileToDataTable(_CsvFilePath, toLoadColumnNames);
        }

        /// <summary>
        /// Static counterpart of Write for a ready DataTable, with the same header-then-rows layout
        /// and gb2312 encoding. It always overwrites, takes the separator as a string, and neither
        /// prepares the file nor logs. Returns false for a null or empty table or an empty file
        /// name.
        /// </summary>
        public static bool WriteDataTable(DataTable dataTable, string fileName, string sperator = ",")
        {
            if (dataTable == null || dataTable.Rows.Count == 0 || fileName == string.Empty)
                return false;

            try
            {
                StringBuilder sb = new StringBuilder();

                IEnumerable<string> columnNames = dataTable.Columns.Cast<DataColumn>().Select(column => column.ColumnName);

                sb.AppendLine(string.Join(sperator, columnNames));

                foreach (DataRow row in dataTable.Rows)
                {
                    IEnumerable<string> fields = row.ItemArray.Select(field => GetCsvString(field.ToString(), sperator));
                    sb.AppendLine(string.Join(sperator, fields));
                }

                File.WriteAllText(fileName, sb.ToString(), Encoding.GetEncoding("gb2312"));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Doubles inner quotes. A value that is already wrapped in quotes keeps its outer pair,
        /// and only its interior is escaped. Any other value holding a quote or the separator is
        /// wrapped in quotes. The value a"b becomes "a""b", while "a"b" becomes "a""b".
        /// </summary>
        public static string GetCsvString(string str, string seperator = ",")
        {
            // A lone quote character has length 1, so it takes the second branch and becomes four
            // quote characters.
            bool isBeginEndWithQuotesMark = str.Length > 1 && str.StartsWith("\"") && str.EndsWith("\"");
            if (isBeginEndWithQuotesMark)
            {
                return "\"" + str.Substring(1, str.Length - 2).Replace("\"", "\"\"") + "\"";
            }
            else if (str.Contains("\"") || str.Contains(seperator))
                return "\"" + str.Replace("\"", "\"\"") + "\"";
            else
                return str;
        }

        /// <summary>
        /// Always overwrites filePath, since the instance Write is called without isAppend.
        /// </summary>
        public static bool Write<T>(IEnumerable<T> data, string filePath, char seperator = ',')
        {
            var csvFile = new CsvFileUtils(filePath, seperator);
            return csvFile.Write(data);
        }

        /// <summary>
        /// Renders each dictionary entry as its own table, with an identifier column (EodDate
        /// unless another name is given) holding the entry's key on that table's first data row.
        /// The tables are then merged side by side in dictionary enumeration order. Returns true
        /// whenever no exception escapes; an empty dictionary writes nothing, because MergeAndWrite
        /// returns early.
        /// </summary>
        public static bool WriteByIdentifier<T>(IDictionary<int, List<T>> dataDict, string filePath, char seperator = ',', string identifierName = "EodDate")
        {
            var csvFile = new CsvFileUtils(filePath, seperator);

            var contentList = new List<List<string>>();
            foreach (var kvp in dataDict)
            {
                var content = csvFile.WriteToString(kvp.Value, isAppend: false, identifierName: identifierName, identifierValue: kvp.Key);
                if (content != null)
                {
                    contentList.Add(content);
                }
            }

            csvFile.MergeAndWrite(contentList);

            return true;
        }

        /// <summary>
        /// Same side-by-side merge without identifier columns, so each table contributes exactly
        /// its own columns, in the order dataList yields them.
        /// </summary>
        public static bool Write<T>(IEnumerable<IEnumerable<T>> dataList, string filePath, char seperator = ',')
        {
            var csvFile = new CsvFileUtils(filePath, seperator);
            var contentList = new List<List<string>>();
            foreach (var list in dataList)
            {
                var content = csvFile.WriteToString(list, isAppend: false, identifierName: null, identifierValue: null);
                if (content != null)
                {
                    contentList.Add(content);
                }
            }

            csvFile.MergeAndWrite(contentList);

            return true;
        }

        /// <summary>
        /// Binds path and separator, then reads; the result is null under the same conditions as
        /// the instance Read.
        /// </summary>
        public static IEnumerable<T> Read<T>(string filePath, char seperator = ',') where T : class, new()
        {
            var csvFile = new CsvFileUtils(filePath, seperator);
            return csvFile.Read<T>();
        }

        /// <summary>
        /// Opens the CSV read-only in Excel and saves it as an xlsx workbook at excelFilePath, or
        /// next to the CSV with the extension changed (report.csv becomes report.xlsx). Returns the
        /// saved path; any error is logged and rethrown.
        /// </summary>
        public static string ConvertExcelFile(string csvFilePath, string excelFilePath = null)
        {
            ExcelApp.Application excel = null;
            ExcelApp.Workbook workbook = null;
            var excelFileNameToSave = string.IsNullOrWhiteSpace(excelFilePath) ? Path.ChangeExtension(csvFilePath, "xlsx") : excelFilePath;
            try
            {
                FileUtils.PrepareFileForWrite(excelFileNameToSave, true);

                excel = (ExcelApp.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                workbook = excel.Workbooks.Open(csvFilePath, Type.Missing, true, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing);
                workbook.SaveAs(excelFileNameToSave, ExcelApp.XlFileFormat.xlOpenXMLWorkbook, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                ExcelApp.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                // Closing with false discards changes to the opened CSV workbook, so the source
                // file is left as it was.
                workbook.Close(false, Type.Missing, Type.Missing);
                return excelFileNameToSave;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
            finally
            {
                // Each COM object is released only if it was created, workbook first and then the
                // application after Quit, so a failure part way still cleans up what exists.
                if (workbook != null)
                {
                    ExcelUtils.ReleaseObject(workbook);
                }
                if (excel != null)
                {
                    excel.Quit();
                    ExcelUtils.ReleaseObject(excel);
                }
            }
        }

        /// <summary>
        /// Matches the property type exactly, so nullable types such as int? fall to the
        /// not-supported exception, as does any type not listed. The number, date and time parses
        /// use the current culture, so a value such as 1,5 can read differently between machines.
        /// Enum.Parse accepts a member name or a numeric value.
        /// </summary>
        private object Parse(Type type, string str)
        {
            if (type == typeof(string))
                return str;
            else if (type == typeof(double))
                return double.Parse(str);
            else if (type == typeof(float))
                return float.Parse(str);
            else if (type == typeof(int))
                return int.Parse(str);
            else if (type == typeof(short))
                return short.Parse(str);
            else if (type == typeof(Int32))
                return Int32.Parse(str);
            else if (type == typeof(Int64))
                return Int64.Parse(str);
            else if (type == typeof(uint))
                return uint.Parse(str);
            else if (type == typeof(UInt16))
                return UInt16.Parse(str);
            else if (type == typeof(UInt32))
                return UInt32.Parse(str);
            else if (type == typeof(UInt64))
                return UInt64.Parse(str);
            else if (type.IsEnum)
                return Enum.Parse(type, str);
            else if (type == typeof(bool))
                return bool.Parse(str);
            else if (type == typeof(byte))
                return byte.Parse(str);
            else if (type == typeof(sbyte))
                return sbyte.Parse(str);
            else if (type == typeof(char))
                return char.Parse(str);
            else if (type == typeof(DateTime))
                return DateTime.Parse(str);
            else if (type == typeof(decimal))
                return decimal.Parse(str);
            else if (type == typeof(TimeSpan))
                return TimeSpan.Parse(str);
            else if (type == typeof(Version))
                return Version.Parse(str);
            else
                throw new Exception(string.Format("Not support type = {0}", type));
        }

        /// <summary>
        /// Returns null when the file is missing, when the header keeps no column, or when any row
        /// fails; a file of only blank text yields an empty table with no columns. With onlyHeader
        /// the table is returned right after the header is built.
        /// </summary>
        private DataTable CsvFileToDataTable(string filePath, IEnumerable<string> toLoadColumnNames = null, bool onlyHeader = false)
        {
            if (!File.Exists(filePath))
                return null;

            string source = string.Empty;
            DataTable dt = new DataTable();
            using (StreamReader streamReader = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding("gb2312")))
            {
                source = streamReader.ReadToEnd(); //读取CSV文件 
            }

            if (string.IsNullOrWhiteSpace(source))
                return dt;

            // Lines end only at CRLF pairs; a bare LF stays inside its line.
            string[] lines = Regex.Split(source, "\r\n");
            int row = 0;
            IEnumerable<int> toLoadColumnIndices = null;

            foreach (var line in lines)
            {
                // Blank lines are skipped wherever they occur and do not advance row, so the first
                // non-blank line is always taken as the header.
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                if (row == 0)
                {
                    dt = CreateDataTable(line, _Seperator, toLoadColumnNames, out toLoadColumnIndices); //创建表头
                    if (dt.Columns.Count == 0) return null;
                    if (onlyHeader) return dt;
                }
                else
                {
                    // A single row with the wrong field count makes the whole read return null
                    // instead of skipping that row.
                    bool createRowResult = CreateDataRow(ref dt, line, _Seperator, toLoadColumnIndices);
                    if (!createRowResult)
                    {
                        Logger.ErrorFormat("Failed to create DataRow for {0}", line);
                        return null;
                    }
                }

                row++;
            }

            return dt;
        }

        /// <summary>
        /// Loads every column of the header, discarding the index list.
        /// </summary>
        private DataTable CreateDataTable(string line, char seperator = ',')
        {
            IEnumerable<int> toLoadColumnIndices;
            return CreateDataTable(line, seperator, null, out toLoadColumnIndices);
        }

        /// <summary>
        /// Builds string columns from the header fields. With a non-empty filter,
        /// toLoadColumnIndices lists the positions of the kept columns in header order; otherwise
        /// it is null. Example: header Id,Name,Price with filter Name and Price keeps two columns
        /// and yields indices 1 and 2. A repeated header name throws from DataColumnCollection.Add.
        /// </summary>
        private DataTable CreateDataTable(string line, char seperator, IEnumerable<string> toLoadColumnNames, out IEnumerable<int> toLoadColumnIndices)
        {
            List<int> toLoadColumnIndicesList = null;
            if (toLoadColumnNames != null && toLoadColumnNames.Any())
                toLoadColumnIndicesList = new List<int>();

            toLoadColumnIndices = toLoadColumnIndicesList;

            DataTable dt = new DataTable();
            string[] splitArray = SplitFields(line, seperator);

            for (int index = 0; index < splitArray.Length; index++)
            {
                var columnName = splitArray[index];
                // The test is on null, not on emptiness, so an empty filter drops every column
                // while leaving toLoadColumnIndices null.
                if (toLoadColumnNames != null)
                {
                    if (!_Contains(toLoadColumnNames, columnName))
                        continue;

                    if (toLoadColumnIndicesList != null)
                        toLoadColumnIndicesList.Add(index);
                }

                dt.Columns.Add(columnName);
            }

            return dt;
        }

        /// <summary>
        /// Without a filter the field count must equal the column count; with one it need only
        /// reach the column count, and the fields at listed indices are copied into consecutive
        /// columns. Example: fields 7,pen,3.5 with indices 1 and 2 fill the row with pen and 3.5.
        /// </summary>
        private bool CreateDataRow(ref DataTable dt, string line, char seperator = ',', IEnumerable<int> toLoadColumnIndices = null)
        {
            DataRow dr = dt.NewRow();

            string[] splitStr = SplitFields(line, seperator);

            if (toLoadColumnIndices == null && splitStr.Length != dt.Columns.Count || toLoadColumnIndices != null && splitStr.Length < dt.Columns.Count)
                return false;

            for (int i = 0, j = 0; i < splitStr.Length; i++)
            {
                if (toLoadColumnIndices != null && !toLoadColumnIndices.Contains(i))
                    continue;
                dr[j++] = splitStr[i];
            }
            dt.Rows.Add(dr);

            return true;
        }

        /// <summary>
        /// Splits at the separators that lie outside double quotes, so a quoted field keeps its
        /// separators.
        /// </summary>
        private static string[] SplitFields(string line, char seperator)
        {
            // The lookahead accepts a separator only when an even number of quotes follow it up to
            // the line end. For a,"b,c",d only the first and last commas qualify, giving a, "b,c"
            // and d, with the quotes kept for Read to strip.
            return Regex.Split(line, Regex.Escape(seperator.ToString()) + "(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
        }

        /// <summary>
        /// Each entry is a regular expression anchored at both ends and matched ignoring case; any
        /// existing anchors are trimmed first so they are not doubled. Example: Price.* matches
        /// Price and PriceUsd but not UnitPrice. Regex characters in an entry, such as parentheses,
        /// act as pattern syntax.
        /// </summary>
        private bool _Contains(IEnumerable<string> strs, string val)
        {
            foreach (var str in strs)
            {
                var pattern = string.Format("^{0}$", str.TrimStart('^').TrimEnd('$'));
                if (Regex.IsMatch(val, pattern, RegexOptions.IgnoreCase))
                    return true;
            }
            return false;
        }

    }
}
