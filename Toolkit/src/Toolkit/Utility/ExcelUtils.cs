/*
 * Automates Excel through COM interop to move tabular data between DataTables, workbooks and
 * delimited text, and to merge sheets and add pivot tables. Reads open the workbook read-only,
 * save its active sheet as Unicode (tab-delimited) text in the temp folder, and hand that file to
 * CsvFileUtils with a tab separator. Writers copy a DataTable cell by cell, with column names in
 * row 1. MergeCsvFile copies the first sheet of each input into one workbook and builds a
 * hyperlinked index from the names GetSheetName records. The file-based pivot overloads open a
 * workbook, pick sheets and call the Range-based overload, which builds the pivot cache and table.
 * Methods that start Excel call Quit and then ReleaseObject(Excel.Application), which releases the
 * COM object and kills the matching EXCEL process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;

namespace Toolkit.Utility
{
    /// <summary>
    /// Instances carry a workbook path for Read&lt;T&gt; and ConvertToCsvFile; the other members
    /// are static and create their own Excel instance per call.
    /// </summary>
    public class ExcelUtils
    {
        /// <summary>
        /// Excel caps sheet names at 31 characters; truncating to 27 leaves four characters for the
        /// numeric suffix GetSheetName appends to later files sharing the same prefix.
        /// </summary>
        private const int MaxLengthOfSheetName = 27;
        private string _ExcelFilePath = string.Empty;
        private string _SheetName = string.Empty;
        public ExcelUtils(string excelFilePath, string sheetName = "")
        {
            _ExcelFilePath = excelFilePath;
            // A blank or whitespace sheet name falls back to the file name without extension, e.g.
            // "C:\data\report.xlsx" gives "report".
            _SheetName = string.IsNullOrWhiteSpace(sheetName) ? System.IO.Path.GetFileNameWithoutExtension(excelFilePath) : sheetName;
        }

        /// <summary>
        /// Each first-dimension index becomes one inner list, in order. Indexes run from 0 to
        /// GetLength-1, so the array must be zero-based, and every element must be a boxed double:
        /// unboxing an int throws InvalidCastException and unboxing null throws
        /// NullReferenceException.
        /// </summary>
        public static IEnumerable<IEnumerable<double>> Convert(object[,] objs)
        {
            List<IEnumerable<double>> result = new List<IEnumerable<double>>();
            var row = objs.GetLength(0);
            var col = objs.GetLength(1);
            for (int i = 0; i < row; i++)
            {
                List<double> perMachineResult = new List<double>();
                for (int j = 0; j < col; j++)
                {
                    perMachineResult.Add((double)objs[i, j]);
                }
                result.Add(perMachineResult);
            }
            return result;
        }

        /// <summary>
        /// Writes into an existing workbook at filePath and saves it in place. Headers go to row 1
        /// starting at column colIndex+1; data rows start at row rowIndex+1. With rowIndex 1 and
        /// colIndex 0, headers fill A1 onward and the first data row lands in row 2.
        /// </summary>
        public static void WriteDataToExcel(DataTable dataTable, string filePath, int rowIndex, int colIndex, string sheet)
        {
            Excel.Application excelApp = null;
            try
            {
                excelApp = new Excel.Application();
                excelApp.Application.Workbooks.Add(Excel.XlWBATemplate.xlWBATWorksheet);
                object missing = Type.Missing;
                Excel.Workbook workBook = excelApp.Workbooks.Open(  filePath,   missing, missing, missing, missing, missing, missing, missing, missing, 
                missing, missing, missing, missing, missing, missing); 
                excelApp.Visible = false;
                // Application.Sheets resolves against the active workbook, which after Open is the
                // file just opened; an unknown sheet name leaves curSheet null and the first cell
                // write throws.
                Excel.Worksheet curSheet = excelApp.Sheets[sheet] as Excel.Worksheet;

                // Both cursors are incremented before each write, so the offsets are zero-based
                // counts added to Excel's 1-based cell indexes.
                int curRowIndex = rowIndex;
                int curColIndex = colIndex;
                foreach (DataColumn dc in dataTable.Columns)
                {
                    curColIndex++;
                    // The header row is fixed at row 1 whatever rowIndex is, so a rowIndex of 0
                    // would let the first data row overwrite the headers.
                    curSheet.Cells[1, curColIndex] = dc.ColumnName;
                }

                foreach (DataRow dr in dataTable.Rows)
                {
                    curRowIndex++;
                    // The column cursor is reset for every row so each row starts at the same
                    // column as the headers.
                    curColIndex = colIndex;
                    foreach (DataColumn dc in dataTable.Columns)
                    {
                        curColIndex++;
                        // Every value is written as its ToString text; DBNull becomes an empty
                        // string and numbers arrive in Excel as text.
                        curSheet.Cells[curRowIndex, curColIndex] = dr[dc.ColumnName].ToString();
                    }
                }
                workBook.Save();
                workBook.Close(missing, missing, missing); 
                excelApp.Quit();
                // Clearing the reference on success makes the finally block skip the second Quit
                // and the process kill.
                excelApp = null;
                GC.Collect();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Only a failed run still holds the application here.
                if (excelApp != null)
                {
                    excelApp.Quit();
                    ReleaseObject(excelApp);
                }
            }
        }
        
        /// <summary>
        /// Returns false without starting Excel when the table is null or has no rows, or the file
        /// name is empty. Otherwise it writes into a new one-sheet workbook and returns true after
        /// SaveAs; failures are rethrown after the finally cleanup.
        /// </summary>
        public static bool GenerateExcel(DataTable table, string fileName)
        {
            if (table == null || table.Rows.Count == 0 || fileName == string.Empty)
                return false;

            Excel.Application excelApp = null;
            try
            {
                excelApp = new Excel.Application();
                // rowIndex starts at 1 and is incremented before each data row, so headers sit in
                // row 1 and data begins in row 2.
                int rowIndex = 1;
                int colIndex = 0;
                excelApp.Workbooks.Add(Excel.XlWBATemplate.xlWBATWorksheet);
                //循环输出列名
                foreach (DataColumn dc in table.Columns)
                {
                    colIndex++;
                    // Application.Cells addresses the active sheet, which is the single sheet of
                    // the workbook just added.
                    excelApp.Cells[1, colIndex] = dc.ColumnName;
                }
                //循环输出数据
                foreach (DataRow dr in table.Rows)
                {
                    rowIndex++;
                    colIndex = 0;
                    foreach (DataColumn dc in table.Columns)
                    {
                        colIndex++;
                        excelApp.Cells[rowIndex, colIndex] = dr[dc.ColumnName].ToString();
                    }
                }
                excelApp.Visible = false;
                // SaveAs uses the default file format for the given name; xlNoChange keeps the
                // workbook's access mode.
                excelApp.ActiveWorkbook.SaveAs(fileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                excelApp.Quit();
                excelApp = null;
                //回收excel应用程序
                GC.Collect();
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Only a failed run still holds the application here.
                if (excelApp != null)
                {
                    excelApp.Quit();
                    ReleaseObject(excelApp);
                }
            }
        }

        /// <summary>
        /// T is built by CsvFileUtils from the exported text, so T needs a public parameterless
        /// constructor. A failure at any step is logged and rethrown after Excel is released and
        /// the temp file removed.
        /// </summary>
        public IEnumerable<T> Read<T>() where T : class, new()
        {
            Excel.Application excelApp = null;
            Excel.Workbook workbook = null;

            string tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");

            try
            {
                excelApp = new Excel.Application();
                workbook = excelApp.Workbooks.Open(_ExcelFilePath, ReadOnly: true);

                // The name is generated again here, so the finally block checks and deletes the
                // path that SaveAs actually writes.
                tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");

                // Saving as xlUnicodeText exports only the active sheet, tab-delimited, which is
                // why the reader below uses '\t'.
                workbook.SaveAs(tempFileName, Excel.XlFileFormat.xlUnicodeText);
                // Passing false discards changes, so Excel does not prompt after the text export
                // has already been written.
                workbook.Close(false);

                // The finally block deletes the temp file as soon as this returns, so
                // CsvFileUtils.Read must finish reading the file before it returns.
                return CsvFileUtils.Read<T>(tempFileName, '\t');
            }
            catch (Exception e)
            {
                Logging.Logger.Error(e);
                throw;
            }
            finally
            {
                if (workbook != null)
                {
                    ReleaseObject(workbook);
                }

                if (excelApp != null)
                {
                    excelApp.Quit();
                    ReleaseObject(excelApp);
                }

                // Exists guards the case where opening or SaveAs failed before the file was
                // created.
                if (System.IO.File.Exists(tempFileName))
                {
                    System.IO.File.Delete(tempFileName);
                }
            }
        }

        /// <summary>
        /// Exports the active sheet as Unicode tab-delimited text under a ".csv" temp name and
        /// returns that path. The file is not deleted here; the caller owns it.
        /// </summary>
        public string ConvertToCsvFile()
        {
            Excel.Application excelApp = null;
            Excel.Workbook workbook = null;

            string tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".csv");

            try
            {
                excelApp = new Excel.Application();
                workbook = excelApp.Workbooks.Open(_ExcelFilePath, ReadOnly: true);

                tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".csv");

                workbook.SaveAs(tempFileName, Excel.XlFileFormat.xlUnicodeText);
                workbook.Close(false);
                return tempFileName;
            }
            catch (Exception e)
            {
                Logging.Logger.Error(e);
                throw;
            }
            finally
            {
                if (workbook != null)
                {
                    ReleaseObject(workbook);
                }

                if (excelApp != null)
                {
                    excelApp.Quit();
                    ReleaseObject(excelApp);
                }
            }
        }

        /// <summary>
        /// Static shortcut that builds a throwaway instance for the one conversion.
        /// </summary>
        public static string ConvertCsvFile(string excelFilePath, string sheetName = "")
        {
            var util = new ExcelUtils(excelFilePath, sheetName);
            return util.ConvertToCsvFile();
        }

        /// <summary>
        /// Static shortcut for reading one workbook into objects of type T.
        /// </summary>
        public static IEnumerable<T> Read<T>(string excelFilePath, string sheetName = "") where T : class, new()
        {
            var util = new ExcelUtils(excelFilePath, sheetName);
            return util.Read<T>();
        }

        /// <summary>
        /// Reuses one Excel instance for all files and maps each path to its parsed rows. Distinct
        /// removes exact duplicate paths, so result.Add cannot hit a duplicate key; the first
        /// failing file aborts the whole call, logs, and rethrows without partial results.
        /// </summary>
        public static IDictionary<string, IEnumerable<T>> Read<T>(IEnumerable<string> filePathList) where T : class, new()
        {
            IDictionary<string, IEnumerable<T>> result = new Dictionary<string, IEnumerable<T>>();
            Excel.Application excelApp = null;
            Excel.Workbook workbook = null;

            string tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");

            try
            {
                excelApp = new Excel.Application();

                foreach (var filePath in filePathList.Distinct())
                {
                    workbook = excelApp.Workbooks.Open(filePath, ReadOnly: true);

                    tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".txt");

                    workbook.SaveAs(tempFileName, Excel.XlFileFormat.xlUnicodeText);
                    workbook.Close(false);

                    // Each file gets a fresh temp name before the next one is written, and its text
                    // is deleted once read; the finally block deletes it after a failed read.
                    result.Add(filePath, CsvFileUtils.Read<T>(tempFileName, '\t'));
                    System.IO.File.Delete(tempFileName);
                }

                return result;
            }
            catch (Exception e)
            {
                Logging.Logger.Error(e);
                throw;
            }
            finally
            {
                if (workbook != null)
                {
                    ReleaseObject(workbook);
                }

                if (excelApp != null)
                {
                    excelApp.Quit();
                    ReleaseObject(excelApp);
                }

                if (System.IO.File.Exists(tempFileName))
                {
                    System.IO.File.Delete(tempFileName);
                }
            }
        }

        /// <summary>
        /// Writes the table as delimited text with a header line and returns true; null, empty or
        /// unnamed input returns false before any file access. Header names are joined as they are,
        /// while each field passes through CsvFileUtils.GetCsvString with the same separator.
        /// </summary>
        public static bool GenerateCSV(DataTable dt, string fileName, string sperator = ",")
        {
            bool result = false;
            if (dt == null || dt.Rows.Count == 0 || fileName == string.Empty)
            {
                return result;
            }

            try
            {
                var csvStringBuilder = new StringBuilder();
                var columnNames = dt.Columns.Cast<DataColumn>().Select(column => column.ColumnName);
                csvStringBuilder.AppendLine(string.Join(sperator, columnNames));

                foreach (DataRow row in dt.Rows)
                {
                    // ItemArray follows the Columns order, so fields line up with the header line.
                    var fields = row.ItemArray.Select(field => CsvFileUtils.GetCsvString(field.ToString(), sperator));
                    csvStringBuilder.AppendLine(string.Join(sperator, fields));
                }

                // The text is encoded as gb2312, so readers must use that code page to see
                // non-ASCII column names and values correctly.
                File.WriteAllText(fileName, csvStringBuilder.ToString(), Encoding.GetEncoding("gb2312"));
            }
            catch (Exception e)
            {
                throw e;
            }

            result = true;
            return result;
        }

        /// <summary>
        /// Builds an .xlsx next to excelFilePath, starting from that file if it exists or from a
        /// new one-sheet workbook. Each input's first sheet is renamed and appended, then sheet 1
        /// becomes an index of links to them. Returns the .xlsx path, or null after logging any
        /// error.
        /// </summary>
        public static string MergeCsvFile(string excelFilePath, params string[] files)
        {
            Excel.Application excelApp = new Excel.Application();
            Excel.Workbook xmlBook = null;
            Excel.Workbook sheetBook = null;
            Excel.Worksheet xmlSheet = null;

            try
            {
                string xlsxFilePath = Path.ChangeExtension(excelFilePath, "xlsx");
                FileUtils.PrepareFileForWrite(xlsxFilePath, false);

                if (File.Exists(excelFilePath))
                    sheetBook = excelApp.Workbooks.Open(excelFilePath);
                else
                    sheetBook = excelApp.Workbooks.Add(Excel.XlWBATemplate.xlWBATWorksheet);

                Dictionary<string, Dictionary<string, string>> nameDictDict = new Dictionary<string, Dictionary<string, string>>();
                foreach (var file in files)
                {
                    // Each input is opened with the same Excel instance, so any format Excel can
                    // open, including .csv, is accepted.
                    xmlBook = excelApp.Workbooks.Open(file);
                    xmlSheet = (Excel.Worksheet)xmlBook.Worksheets[1];
                    var fileName = Path.GetFileNameWithoutExtension(file);
                    // Besides returning the sheet name, this records the pair of sheet name and
                    // original file name that the index sheet lists later.
                    var sheetName = GetSheetName(file, ref nameDictDict);

                    // Renaming in the source workbook means the copy keeps the new name in the
                    // target.
                    xmlSheet.Name = sheetName;

                    Excel.Worksheet lastSheet = (Excel.Worksheet)sheetBook.Worksheets[sheetBook.Worksheets.Count];
                    // Passing Missing for Before and the current last sheet for After appends the
                    // copy at the end, so sheets keep the order of files.
                    xmlSheet.Copy(Type.Missing, lastSheet);

                    xmlBook.Close(false);

                    ReleaseObject(xmlSheet);
                    ReleaseObject(xmlBook);
                }

                // Sheet 1 is either the blank sheet of a new workbook or the existing first sheet
                // of the opened file; the index is written over it from A1.
                Excel.Worksheet indexSheet = (Excel.Worksheet)sheetBook.Worksheets[1];
                indexSheet.Name = "Index Table";

                int indexRowId = 1;
                foreach (var pair1 in nameDictDict)
                {
                    foreach (var pair in pair1.Value)
                    {
                        // Column A gets the sheet name as a link, column B the file name it came
                        // from, one row per recorded entry.
                        Excel.Range indexRange = indexSheet.Range["A" + indexRowId.ToString()];
                        indexRange.Value2 = pair.Key;

                        Excel.Range valueRange = indexSheet.Range["B" + indexRowId.ToString()];
                        valueRange.Value2 = pair.Value;

                        indexSheet.Hyperlinks.Add(
                            indexRange,
                            String.Format("#'{0}'!{1}", pair.Key, "A1"),
                            Type.Missing,
                            Type.Missing,
                            pair.Key);
                        indexRowId++;
                    }
                }

                indexSheet.Columns[1].AutoFit();
                indexSheet.Columns[2].AutoFit();
                // Close(true, path) saves the workbook to the .xlsx path as part of closing it.
                sheetBook.Close(true, xlsxFilePath, Type.Missing);
                return xlsxFilePath;
            }
            catch (Exception e)
            {
                Toolkit.Logging.Logger.Error(e);
                return null;
            }
            finally
            {
                if (sheetBook != null)
                {
                    ReleaseObject(sheetBook);
                }
                // Excel is quit and killed on both success and failure.
                excelApp.Quit();
                ReleaseObject(excelApp);
            }
        }
        
        public static void DrawGraph(GraphParameter parameter)
        {
            var graph = new ExcelGraph(parameter);
            graph.GenerateGraph();
        }

        /// <summary>
        /// A variable typed Excel.Application binds to the overload below at compile time;
        /// workbooks, sheets and other COM objects come here. Forces a garbage collection even when
        /// the release throws.
        /// </summary>
        public static void ReleaseObject(object obj)
        {
            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Reads Hwnd before releasing, because the wrapper cannot be used after ReleaseComObject.
        /// The window handle yields the owning process id, and after the release that process is
        /// looked up by id and the name "EXCEL" and killed. A failed kill is only logged as a
        /// warning; any other error is rethrown.
        /// </summary>
        public static void ReleaseObject(Excel.Application xlApp)
        {
            try
            {
                IntPtr threadId = new IntPtr(xlApp.Hwnd);
                int excel_id = 0;

                // excel_id receives the process id that owns the Excel main window.
                WinAPI.GetWindowThreadProcessId(threadId, out excel_id);

                System.Runtime.InteropServices.Marshal.ReleaseComObject(xlApp);
                System.GC.WaitForFullGCComplete(100);
                var p = CommonUtils.FindProcess(excel_id, "EXCEL");
                if (p != null)
                    try
                    {
                        p.Kill();
                    }
                    catch (Exception)
                    {
                        Toolkit.Logging.Logger.WarnFormat("Failed to kill Excel process");
                    }
                xlApp = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                System.GC.Collect();
            }
        }

        /// <summary>
        /// With a blank sheetName, every sheet not in exceptedSheetList gets one pivot; otherwise
        /// only the active sheet does, whatever its name. Each pivot uses the sheet's whole used
        /// range and is placed by the default row of the overload that takes a workbook, and the
        /// workbook is saved on close.
        /// </summary>
        public static void InsertPivotTable(string excelFile, PivotTableParam param, IEnumerable<string> exceptedSheetList = null, string sheetName = null)
        {
            Excel.Application excelApp = new Excel.Application();
            try
            {
                var book = excelApp.Workbooks.Open(excelFile);
                List<Excel.Worksheet> sheetList = new List<Excel.Worksheet>();
                var exceptedSheet = exceptedSheetList ?? new List<string>();
                if (string.IsNullOrWhiteSpace(sheetName))
                {
                    foreach (Excel.Worksheet sheet in book.Sheets)
                    {
                        // Exclusion uses exact, case-sensitive string matching against the sheet
                        // name.
                        if (exceptedSheet.Contains(sheet.Name))
                            continue;
                        sheetList.Add(sheet);
                    }
                }
                else
                {
                    sheetList.Add(book.ActiveSheet as Excel.Worksheet);
                }
                foreach (var sheet in sheetList)
                {
                    InsertPivotTable(book, param, sheet.Name);
                }

                (book as Excel._Workbook).Close(true, Type.Missing, Type.Missing);
                ReleaseObject(book);
            }
            catch (Exception e)
            {
                Logging.Logger.ErrorFormat(e, "Failed to insert pivot table.");
                throw;
            }
            finally
            {
                excelApp.Quit();
                ReleaseObject(excelApp);
            }
        }

        /// <summary>
        /// Places several pivots per sheet, stacked down one column to the right of the data.
        /// Sheets with fewer than two used rows, meaning no data below a header, are skipped when
        /// sheets are picked from the whole workbook.
        /// </summary>
        public static void InsertPivotTable(string excelFile, IEnumerable<PivotTableParam> paramList, IEnumerable<string> exceptedSheetList = null, string sheetName = null)
        {
            Excel.Application excelApp = new Excel.Application();
            try
            {
                var book = excelApp.Workbooks.Open(excelFile);
                List<Excel.Worksheet> sheetList = new List<Excel.Worksheet>();
                var exceptedSheet = exceptedSheetList ?? new List<string>();
                if (string.IsNullOrWhiteSpace(sheetName))
                {
                    foreach (Excel.Worksheet sheet in book.Sheets)
                    {
                        if (exceptedSheet.Contains(sheet.Name))
                            continue;
                        if (sheet.UsedRange.Rows.Count < 2)
                            continue;
                        sheetList.Add(sheet);
                    }
                }
                else
                {
                    sheetList.Add(book.ActiveSheet as Excel.Worksheet);
                }
                foreach (var sheet in sheetList)
                {
                    var topCell = sheet.UsedRange.Cells[1, 1];
                    // UsedRange.Cells is relative to the used range, so if data starts at C3,
                    // Cells[1,1] is C3 and the bottom cell is found from the range's row and
                    // column counts.
                    var bottomCell = sheet.UsedRange.Cells[sheet.UsedRange.Rows.Count, sheet.UsedRange.Columns.Count];
                    // The first pivot is anchored on the row after the top of the used range, e.g.
                    // row 2 when data starts in row 1.
                    int nextRowIndex = topCell.Row + 1;
                    foreach (var param in paramList)
                    {
                        // The column is the used column count plus 2, counted from sheet column A:
                        // data in A:E (5 columns) puts the pivots in column G, leaving F blank.
                        object cell = sheet.Cells[nextRowIndex, sheet.UsedRange.Columns.Count + 2];
                        // The returned value becomes the row of the next pivot's anchor; a first
                        // pivot at row 2 spanning 10 rows puts the second at row 14.
                        nextRowIndex = InsertPivotTable(
                                book,
                                param,
                                sheet.Name,
                                topCell,
                                bottomCell,
                                (dynamic)cell);
                    }
                }

                (book as Excel._Workbook).Close(true, Type.Missing, Type.Missing);
                ReleaseObject(book);
            }
            catch (Exception e)
            {
                Logging.Logger.ErrorFormat(e, "Failed to insert pivot table.");
                throw;
            }
            finally
            {
                excelApp.Quit();
                ReleaseObject(excelApp);
            }
        }

        /// <summary>
        /// Uses the whole used range of the named sheet as the source and anchors the pivot at
        /// locationRowIndex, two columns past the used column count. Returns the value from the
        /// Range-based overload.
        /// </summary>
        public static int InsertPivotTable(Excel.Workbook book, PivotTableParam param, string sheetName, int locationRowIndex = 2)
        {
            Excel.Worksheet dataSheet = book.Sheets[sheetName];
            var leftTop = dataSheet.UsedRange.Cells[1, 1];
            var rightBottom = dataSheet.UsedRange.Cells[dataSheet.UsedRange.Rows.Count, dataSheet.UsedRange.Columns.Count];
            var locationRange = dataSheet.Cells[locationRowIndex, dataSheet.UsedRange.Columns.Count + 2];
            return InsertPivotTable(book, param, sheetName, leftTop, rightBottom, locationRange);
        }

        /// <summary>
        /// The cells are turned into relative A1 addresses such as "A1" and "E20" and resolved
        /// again on the named sheet, so source and destination always sit on that sheet. The pivot
        /// is named "{TableName}_{sheetName}", e.g. "Sales_Sheet1". Errors are logged with the
        /// sheet name and rethrown.
        /// </summary>
        public static int InsertPivotTable(Excel.Workbook book, PivotTableParam param, string sheetName, Excel.Range leftTopCell, Excel.Range rightBottomCell, Excel.Range locationRange)
        {
            try
            {
                Excel.Worksheet dataSheet = book.Sheets[sheetName];
                string topLeft = leftTopCell.get_Address(false, false, Excel.XlReferenceStyle.xlA1);
                string bottomRight = rightBottomCell.get_Address(false, false, Excel.XlReferenceStyle.xlA1);
                string locationAddress = locationRange.get_Address(false, false, Excel.XlReferenceStyle.xlA1);
                Excel.Range sourceRange = dataSheet.Range[topLeft, bottomRight];
                Excel.Range destinationRange = dataSheet.Range[locationAddress];

                Excel.PivotCaches caches = book.PivotCaches();
                // xlDatabase means the source is a plain cell range whose first row holds the
                // field names.
                Excel.PivotCache cache = caches.Create(Excel.XlPivotTableSourceType.xlDatabase, sourceRange);
                Excel.PivotTable pivotTable = cache.CreatePivotTable(destinationRange, string.Format("{0}_{1}",param.TableName, sheetName));
                // Field names must match header cells of the source range; a missing name makes
                // the lookup fail and the error goes to the catch below.
                Excel.PivotField rowPivotField = (Excel.PivotField)pivotTable.PivotFields(param.RowFieldName);
                Excel.PivotField colPivotField = (Excel.PivotField)pivotTable.PivotFields(param.ColumnFieldName);
                Excel.PivotField datPivotField = (Excel.PivotField)pivotTable.PivotFields(param.DataFieldName);
                pivotTable.Format(Excel.XlPivotFormatType.xlTable2);

                if (!string.IsNullOrWhiteSpace( param.PageFieldName))
                {
                    Excel.PivotField pagePivotField = (Excel.PivotField)pivotTable.PivotFields(param.PageFieldName);
                    // The page (filter) field is optional and is set only when a name is supplied.
                    pagePivotField.Orientation = Excel.XlPivotFieldOrientation.xlPageField;
                }                
                rowPivotField.Orientation = Excel.XlPivotFieldOrientation.xlRowField;
                colPivotField.Orientation = Excel.XlPivotFieldOrientation.xlColumnField;
                datPivotField.Orientation = Excel.XlPivotFieldOrientation.xlDataField;

                // The summary function and the optional number format apply only to the data
                // field.
                datPivotField.Function = param.DataFieldFunc;
                if (!string.IsNullOrWhiteSpace(param.DataNumberFormat))
                {
                    datPivotField.NumberFormat = param.DataNumberFormat;
                }

                // TableRange2 includes the page-field area, so the returned value is the pivot's
                // full height plus 4; a 10-row table returns 14.
                int nextRowIndex = pivotTable.TableRange2.Rows.Count + 4;
                return nextRowIndex;
            }
            catch (Exception e)
            {
                Logging.Logger.ErrorFormat(e, "Failed to insert pivot table for {0}", sheetName);
                throw;
            }
        }

        /// <summary>
        /// Names of 27 characters or fewer are used unchanged, and their group is replaced by a new
        /// one-entry map. Longer names are cut to 27; the first file with a given prefix keeps the
        /// bare prefix, and later ones get the group's entry count appended. For example, three
        /// long names sharing a prefix P become P, P1 and P2.
        /// </summary>
        private static string GetSheetName(string filePath, ref Dictionary<string, Dictionary<string, string>> nameDictDict)
        {
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            string groupKey = fileName;
            string resultKey = groupKey;
            if (fileName.Length > MaxLengthOfSheetName)
            {
                resultKey = groupKey = fileName.Substring(0, MaxLengthOfSheetName);

                // The count before adding is the suffix, so the second file in a group gets 1 and
                // the third gets 2.
                if (nameDictDict.Keys.Contains(groupKey))
                {
                    int count = nameDictDict[groupKey].Count;
                    resultKey = string.Format("{0}{1}", groupKey, count);
                    nameDictDict[groupKey].Add(resultKey, fileName);
                }
                else
                {
                    Dictionary<string, string> addDict = new Dictionary<string, string>();
                    addDict[resultKey] = fileName;
                    nameDictDict[groupKey] = addDict;
                }
            }
            else
            {
                Dictionary<string, string> addDict = new Dictionary<string, string>();
                addDict[resultKey] = fileName;
                nameDictDict[groupKey] = addDict;
            }

            return resultKey;
        }
    }
}
