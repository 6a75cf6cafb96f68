/*
 * Builds one Excel workbook of line charts from several CSV result files by driving a hidden Excel
 * instance through COM interop. GenerateGraph gathers the input paths, moves any existing output
 * file aside, and copies each input's first sheet behind a new "Graph" sheet. It then splits each
 * copied sheet into fixed-width column blocks and draws one chart per block on the Graph sheet.
 * Each input file gets its own chart column, and its blocks are stacked 200 points apart under a
 * title cell. The _GraphWidth field is computed once in GenerateGraph and read by Draw, so charts
 * can only be drawn after it is set.
 */
using Microsoft.CSharp;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using Toolkit.Logging;

namespace Toolkit.Utility
{
    /// <summary>
    /// This class generate excel graph from the excel source data. 
    /// This utility was used for Burn in result analysis in 2017.03
    /// </summary>
    public class ExcelGraph
    {
        /// <summary>
        /// Passed for every optional COM argument that should keep Excel's default.
        /// </summary>
        private object _MissingValue = Missing.Value;

        /// <summary>
        /// Row distance GetBlockRowNum jumps upward while it searches for a filled cell.
        /// </summary>
        private const int _IncrementalNum = 242;

        /// <summary>
        /// Top margin in points above the first chart in each chart column; see GetDrawingPoint.
        /// </summary>
        private const int _IncrementalSteps = 30;

        /// <summary>
        /// Graph's length in Excel chart.
        /// </summary>
        private const int _chartLength = 8;

        /// <summary>
        /// Relative Label location offset to source data.
        /// </summary>
        private const int _chartStartPosition = 2;

        /// <summary>
        /// A small offset to prevent from overlapping.
        /// </summary>
        private const int _chartLabelPositionOffset = 2;

        /// <summary>
        /// Chart width in points, set in GenerateGraph before any chart is drawn and used both for
        /// chart width and for the horizontal spacing of chart columns.
        /// </summary>
        private double _GraphWidth;

        /// <summary>
        /// Gives the parameter instance.
        /// </summary>
        public GraphParameter Parameter { get; protected set; }

        /// <summary>
        /// Stores the parameters without checking them; every member reads them later, so a null
        /// parameter fails only when GenerateGraph runs.
        /// </summary>
        public ExcelGraph(GraphParameter parameter)
        {
            Parameter = parameter;
        }



        #region External APIs

        /// <summary>
        /// Generate the default graphic form.
        /// </summary>
        public void GenerateGraph()
        {
            BlockTimer timer = Logger.StartBlockTimerFormat("Generate graph");
            List<string> inputFilePaths = new List<string>();
            // Folder CSVs come first, then the explicit list; duplicates are not removed, so a
            // file given both ways is copied and charted twice.
            if (!string.IsNullOrWhiteSpace(Parameter.InputFolderPath))
            {
                inputFilePaths.AddRange(Directory.GetFiles(Parameter.InputFolderPath, "*.csv"));
            }
            if (Parameter.InputFilePathList.Any()) inputFilePaths.AddRange(Parameter.InputFilePathList);

            Application excelApp = new Application();
            excelApp.Visible = false;
            Workbook sourceBook = null;
            Workbook destBook = null;
            Worksheet sheet = null;

            // The output is always written as .xlsx, whatever extension the parameter has.
            string outputFilePath = Path.ChangeExtension(Parameter.OutputFilePath, "xlsx");
            if (File.Exists(outputFilePath))
            {
                //back up result form
                string newPath = Path.Combine(Path.GetDirectoryName(outputFilePath),
                    string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(outputFilePath),File.GetCreationTime(outputFilePath).ToReadableString(true),
                    Path.GetExtension(outputFilePath)));
                try
                {
                    File.Move(outputFilePath, newPath);
                }
                catch (Exception e)
                {
                    // If the old file cannot be moved aside, the new result is written under a
                    // name stamped with the current time instead, leaving the old file in place.
                    Logger.ErrorFormat(e, "Failed to move '{0}' to '{1}'", outputFilePath, newPath);
                    //modify destPath as current date string
                    string path1 = Path.Combine(Path.GetDirectoryName(outputFilePath),
                    string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(outputFilePath), DateTime.Now.ToReadableString(true),
                    Path.GetExtension(outputFilePath)));

                    outputFilePath = path1;
                    Logger.ErrorFormat("Will use new file path0 '{0}'", path1);
                }
            }

            // A single-worksheet template, so Worksheets[1] below is the only sheet and becomes
            // the Graph sheet.
            destBook = excelApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
            Logger.RecordBlockTimerFormat(timer, "New a workbook");

            try
            {
                Dictionary<string, string> copiedSheetStorage = new Dictionary<string, string>();
                Worksheet graphSheet = destBook.Worksheets[1];
                graphSheet.Name = "Graph";
                // Chart width is the width of cell A1 times 8 times Parameter.GraphWidth, so chart
                // columns line up with the title cells set by GetLabelLocation.
                _GraphWidth = graphSheet.Cells[1, 1].Width * _chartLength * Parameter.GraphWidth;

                List<string> fileNames = new List<string>();
                foreach (string filePath in inputFilePaths)
                {
                    fileNames.Add(Path.GetFileNameWithoutExtension(filePath));
                    // Opens read-only, ignores the read-only recommendation, and sets Editable and
                    // Notify to false.
                    sourceBook = excelApp.Workbooks.Open(filePath, _MissingValue, true, _MissingValue,
                        _MissingValue, _MissingValue, true, _MissingValue, _MissingValue, false, false);
                    sheet = sourceBook.Worksheets[1];
                    string sourceSheetOriginName = sheet.Name;
                    // Drops the last two characters of the sheet name and appends the current
                    // dictionary count. A name shorter than two characters makes Substring throw.
                    sheet.Name = string.Format("{0}{1}", sheet.Name.Substring(0, sheet.Name.Length - 2), copiedSheetStorage.Count);
                    // Maps the renamed sheet back to its source file name for the console trace
                    // below.
                    copiedSheetStorage[sheet.Name] = Path.GetFileNameWithoutExtension(filePath);
                    int count = destBook.Worksheets.Count;
                    Worksheet lastSheet = destBook.Worksheets[count];
                    // Copying after the current last sheet keeps copies in input order, so sheet i
                    // matches fileNames[i - 2].
                    sheet.Copy(Type.Missing, lastSheet);
                    sourceBook.Close(false, Type.Missing, Type.Missing);
                }
                Logger.RecordBlockTimerFormat(timer, "Copied the Data");

                // Starts at 2 to skip the Graph sheet at index 1.
                for (int i = 2; i <= destBook.Worksheets.Count; i++)
                {
                    Worksheet desSheet = destBook.Worksheets[i];
                    string desSheetName = desSheet.Name;
                    Logger.RecordBlockTimerFormat(timer, "Start to draw {0}", desSheetName);
                    int availableColumns = desSheet.UsedRange.Columns.Count;
                    IEnumerable<int> newColumns = SplitIntoBlocks(desSheet, availableColumns);
                    // Sheet index i - 1 gives title column 4 + (i - 2) * 8 * GraphWidth; with
                    // GraphWidth 1, the first file's title lands in column 4 and the second's in
                    // column 12.
                    int[] labelLocation = GetLabelLocation(i - 1);
                    string title = fileNames[i - 2];
                    graphSheet.Cells[labelLocation[0], labelLocation[1]].Value = title;

                    // Each file gets its own chart column: x is 50 points for the first file and
                    // 50 + _GraphWidth for the second.
                    double[] point = new double[2] { (i - 2) * _GraphWidth + 50, 0 };
                    int j = 1;
                    foreach (var column in newColumns)
                    {
                        int startRowIndex = 1;
                        int startCol = column + Parameter.GraphData_StartOffset;
                        int sheetActiveRowCount = desSheet.UsedRange.Rows.Count;
                        // The row count is the same for every block, so a sheet with only a header
                        // row produces no charts at all.
                        if (sheetActiveRowCount < 2) continue;
                        int endCol = column + Parameter.GraphData_EndOffset;
                        point[1] = GetDrawingPoint(j);
                        // The label cell must hold a value; an empty cell makes ToString throw and
                        // aborts the whole run.
                        string value = desSheet.Cells[Parameter.RowIndexOfLabel, column + Parameter.ColumnIndexOfLabel - 1].Value.ToString();
                        Console.WriteLine("{0}-{1}-{2}", copiedSheetStorage[desSheetName], j, value);
                        // The data range spans rows 1 to the used row count and columns startCol
                        // to endCol of this block.
                        GenerateGraph(desSheet, graphSheet, startRowIndex, startCol, sheetActiveRowCount, endCol, value, point);
                        j++;
                    }
                }

                destBook.Close(true, outputFilePath, Type.Missing);
            }
            catch (Exception e)
            {
                // Logs and rethrows so the caller still sees the failure; the finally block then
                // releases the COM objects and quits Excel.
                Logger.Error(e);
                throw e;
            }
            finally
            {
                Logger.EndBlockTimer(timer);
                ReleaseObject(destBook);
                // sheet and sourceBook still refer to the last file opened in the loop, or are
                // null when there was no input.
                ReleaseObject(sheet);
                ReleaseObject(sourceBook);
                excelApp.Quit();
                ReleaseObject(excelApp);
            }
        }

        /// <summary>
        /// Returns the first column of each block whose row-2 cell at the data start offset is
        /// filled. Example: OffsetOfFirstBlock 0, BlockLength 5 and 12 used columns give two
        /// blocks, columns 1 and 6; the trailing 2 columns are ignored. A BlockLength of zero
        /// throws on the division.
        /// </summary>
        private IEnumerable<int> SplitIntoBlocks(Worksheet sheet, int availableColumnCount)
        {
            int stepLength = Parameter.BlockLength;

            List<int> result = new List<int>();
            int blockCount = availableColumnCount / Parameter.BlockLength;
            for (int i = 0; i < blockCount; i++)
            {
                int firstColumnInNextBlock = Parameter.OffsetOfFirstBlock + i * Parameter.BlockLength + 1;
                object testerNumber = sheet.Cells[2, firstColumnInNextBlock + Parameter.GraphData_StartOffset].Value;
                if (testerNumber != null)
                {
                    result.Add(firstColumnInNextBlock);
                }
            }

            return result;
        }

        /// <summary>
        ///  A method help to get the available row number in sheet.
        /// </summary>
        /// <param name="workSheet"></param>
        /// <param name="colIndex"></param>
        /// <returns></returns>
        private int GetBlockRowNum(Worksheet workSheet, int colIndex)
        {
            // Jumps up from row 7261 in steps of 242 until it hits a filled cell, then walks down
            // one row at a time to the last filled row. With data ending at row 500, it stops at
            // 485, then walks to 501 and returns 500. This only works if the column has no gaps. A
            // column that is empty down to row 1 makes the search run past the sheet's first row.
            int nNewRow = 7261;
            while (workSheet.Cells[nNewRow, colIndex].Value == null)
            {
                nNewRow -= _IncrementalNum;
            }
            while (workSheet.Cells[nNewRow, colIndex].Value != null)
            {
                nNewRow++;
            }

            return nNewRow - 1;
        }

        /// <summary>
        /// Chart n sits at y = 200 * (n - 1) + 30, so 30, 230, 430 and so on. This matches the
        /// 200-point chart height in Draw, so charts stack without overlapping.
        /// </summary>
        private int GetDrawingPoint(int chartNum)
        {
            int value = 0;
            value += 200 * (chartNum - 1) + _IncrementalSteps;
            return value;
        }

        private void GenerateGraph(Worksheet workSheet, Worksheet graphSheet, int startRow, int startColumn, int endRow, int endColumn, string title, double[] point)
        {
            Range startRange = workSheet.Cells[startRow, startColumn];
            Range endRange = workSheet.Cells[endRow, endColumn];
            Range range = workSheet.Range[startRange, endRange];

            Draw(graphSheet, range, title, point);
        }

        /// <summary>
        /// 在生成的工作表中划出图表
        /// </summary>
        /// <param name="destSheet">生成图表的目标worksheet</param>
        /// <param name="chartRange">划出图表所需数据的区域</param>
        /// <param name="title">图标名称</param>
        private void Draw(Worksheet destSheet, Range chartRange, string title, double[] point)
        {
            ChartObjects charts = (ChartObjects)destSheet.ChartObjects(Type.Missing);
            // Places the chart at point (x, y) with width _GraphWidth and a fixed height of 200
            // points.
            ChartObject chart = charts.Add(point[0], point[1], _GraphWidth, 200);
            Chart co = chart.Chart;
            //数据源
            co.SetSourceData(chartRange, _MissingValue);

            //图表类型
            co.ChartType = XlChartType.xlLineMarkers;
            //图例
            co.HasLegend = true;
            //图例位置
            co.Legend.Position = XlLegendPosition.xlLegendPositionBottom;
            //图表风格
            co.ChartStyle = 227;
            //标题
            co.HasTitle = true;
            co.ChartTitle.Text = title;
        }

        /// <summary>
        /// jsut a helper method
        /// </summary>
        /// <param name="obj"></param>
        private void ReleaseObject(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Releases this runtime wrapper's reference to the Excel COM object so the
                    // Excel process can exit after Quit.
                    Marshal.ReleaseComObject(obj);
                }
                obj = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after every release attempt, even when it throws.
                GC.Collect();
            }
        }

        private int[] GetLabelLocation(int sheetIndex)
        {
            // Column 4 for sheet index 1, then one chart width (8 * GraphWidth cells) further
            // right for each later sheet; the row is always 1.
            var value = 4 + (sheetIndex - 1) * _chartLength * Parameter.GraphWidth;

            return new int[2] { 1, value };
        }
        #endregion
    }

}
