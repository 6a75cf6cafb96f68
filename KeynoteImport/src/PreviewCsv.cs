/*
 * Shows a Glasshouse journal as a grid and exports it as a keynote file for import. On load it
 * reads the stored document settings to choose a server project or a local CSV, downloads the
 * project's entries for the configured view into a CSV in the user's Personal folder, parses it
 * with CsvHelper and binds it to the grid, hiding bookkeeping columns and keeping at most three
 * visible. The user can filter one column, copy or delete rows, save a re-quoted CSV, or export
 * columns 1 to 3 of every row as a tab-separated keynote file. Work done outside the form is
 * requested through the static ApplicationSharedInfo fields: a handler fills in the data and an
 * ActionType, then calls s_exEvent.Raise. A 350 ms timer also raises that event while the form is
 * inactive and answers highlight requests by selecting matching rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.IO;
using System.Xml;
using Microsoft.VisualBasic.FileIO;
using System.Collections;

using TagObjectsDialog.Properties;

using GlassHouseClient;
using GlassHouseClient.Token;
using CALVIRA;


namespace TagObjectsDialog
{
    public partial class PreviewCsv : Form
    {
        /// <summary>
        /// File name only, with no folder; GetEntriesContent combines it with the Personal folder
        /// before writing the downloaded CSV there.
        /// </summary>
        public string m_csvName = "glEntryList.csv";
        /// <summary>
        /// Starts as a bare file name, so SaveDataTableToKeyNotes would resolve it against the
        /// current directory; SaveKeynoteFileAndImport replaces it with a full path before writing.
        /// </summary>
        private string m_keynoteName = "glKeynoteList.txt";
        /// <summary>
        /// Static, so it is shared by every instance; it holds the CSV path that loadCSVData,
        /// StoreProjectCSVRelation and the labels read, and GetEntriesContent, refreshProjectList,
        /// btnSave_Click and the project combo handler overwrite it.
        /// </summary>
        public static string newCsvFile { get; set; }

        /// <summary>
        /// True while the form is the active window, as set by Activated and Deactivate;
        /// timer1_Tick raises the shared event only while it is false.
        /// </summary>
        bool FrmStatus = false;

        string csvFileDirectory = string.Empty;
        string csvOrgFileName = string.Empty;
        /// <summary>
        /// The table bound to the grid; filters apply to its DefaultView, while the keynote and CSV
        /// writers walk its Rows, so they include rows that a filter hides.
        /// </summary>
        DataTable csvDataTable = new DataTable();
        /// <summary>
        /// Static list that each parse clears and refills with the header names, after the '*'
        /// trimming and the optional " [rpn]" suffix.
        /// </summary>
        public static List<string> ColumnHeaders = new List<string>();
        /// <summary>
        /// Filled by GetEntriesContent after each download; while it is null the parsers keep
        /// header names without the " [rpn]" suffix.
        /// </summary>
        private static Property_setsWrapper S_propertySets = null;

        /// <summary>
        /// Matched case-insensitively against grid column names in loadCSVData; these columns are
        /// hidden and do not count toward the three visible columns.
        /// </summary>
        public string[] hiddenColumnNames = new string[]{ "GlassHouseJournalGUID", "BIM Objects count", "BIM Objects Quantity", "GlassHouseJournalGUID [GlassHouseJournalGUID]" };


        /// <summary>
        /// True when the CSV comes from a Glasshouse project rather than a user-picked file; it
        /// decides whether the label and the stored setting show the project name or the file path.
        /// </summary>
        bool isServerData = false;

        /// <summary>
        /// Cell text treated the same as an empty cell by UpdateCreateAttribute, compared
        /// case-insensitively.
        /// </summary>
        public const string EmptyStr = "Empty";
        public const int layersNumberMax = 15;
        /// <summary>
        /// Always added as the last item of the project combo, so its index is Items.Count - 1.
        /// </summary>
        public const string Str_LocalCSVOption = "...import journal from a csv";

        public const string functionCodeFileName = "tagObject_functioncode.dat";
        public const string codevaluesFileName = "tagObject_codevalues.dat";
        public const string taggedColumnName = "GlassHouseJournalGUID";
        public const string defaultViewName = "building_elements";
        string projectFile = string.Empty;

        bool isLoaded = false;
        int formatIndex = 0;
        /// <summary>
        /// Passed to the server call that returns entry CSV text, choosing the format of the
        /// returned data.
        /// </summary>
        bool isNewformat = true;

        List<EntryViewInfo_Json> m_viewsList = new List<EntryViewInfo_Json>();

        /// <summary>
        /// The grid's MouseDown is wired here, not in the designer, and the timer starts at once,
        /// so ticks can fire before Load has bound any data.
        /// </summary>
        public PreviewCsv(string projectFilePath)
        {
            InitializeComponent();
            projectFile = projectFilePath;
            gvCsvPreview.MouseDown += new MouseEventHandler(gvCsvPreview_MouseDown);
            timer1.Enabled = true;
            isServerData = false;   // if the data is from local csv to Server Data( default)
        }


        /// <summary>
        /// Binds the CSV at csvFilePath to the grid, though the existence check reads the static
        /// newCsvFile; every call in this file passes newCsvFile, so both refer to the same file.
        /// </summary>
        private void loadCSVData(string csvFilePath)
        {
            if (!File.Exists(newCsvFile))
            {
                // With no file, only the welcome prompt is shown and the grid keeps whatever it
                // was bound to.
                label_welcome.Visible = true;
            }
            else
            {
                // Clearing the source first makes the grid drop the columns of any earlier table
                // before the new one is bound.
                gvCsvPreview.DataSource = null;
                label_welcome.Visible = false;

                csvFileDirectory = Path.GetDirectoryName(csvFilePath);

                csvOrgFileName = Path.GetFileNameWithoutExtension(csvFilePath);

                csvDataTable = GetDataTableFromCSVFile_CSVHelper(csvFilePath);

                gvCsvPreview.DataSource = csvDataTable;

                // Counts only columns left visible, so hidden bookkeeping columns do not use up
                // the three visible places.
                int visibleCount = 0;
                foreach (DataGridViewColumn column in gvCsvPreview.Columns)
                {
                    if (hiddenColumnNames.Contains(column.Name, StringComparer.OrdinalIgnoreCase))
                    {
                        column.Visible = false;
                    }
                    else
                    {
                        visibleCount++;
                    }

                    // label2_columnName names the column the filter searches; it ends on whichever
                    // matching column comes last, e.g. for [Short description, Code, Text] it is
                    // set to Short description at count 1 and then to Code at count 2.
                    if (string.Compare(column.Name, "Short description", true) == 0)
                    {
                        label2_columnName.Text = column.Name;
                    }
                    else if (visibleCount == 2)
                    {
                        label2_columnName.Text = column.Name;
                    }

                    // set the maximum visibles columns count to be 3
                    if (visibleCount > 3) { column.Visible = false; }
                }

                // The filter text in the box applies to the new table as when it is typed.
                textBox1_filter_TextChanged(this, EventArgs.Empty);

                // This reads the grid's ScrollBars setting, not whether a bar is shown at the
                // moment; when no horizontal bar is allowed, the last column fills the width left
                // over.
                if (gvCsvPreview.ScrollBars == ScrollBars.Vertical || gvCsvPreview.ScrollBars == ScrollBars.None)
                    gvCsvPreview.Columns[gvCsvPreview.ColumnCount - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                // The label shows the project name for server data and the file path for a local
                // CSV.
                if (isServerData)
                {
                    label_loadedData.Text = comboBox_projectList.SelectedItem.ToString();
                }
                else
                {
                    label_loadedData.Text = newCsvFile;
                }

                // Writes the current selection to the Personal-folder file right away, so that
                // file matches the new table instead of an earlier one.
                SaveSelectedRows(false);
                CALVIRA.GHSettings.Instance.CurrentProjectFile = projectFile;    // prepare the address of LoadData
            }
        }

        /// <summary>
        /// Makes typed text match literally inside a DataView LIKE pattern: the wildcards and
        /// brackets *, %, [ and ] are each wrapped in brackets, and a single quote is doubled so it
        /// cannot end the string literal, e.g. 50% O'Neil becomes 50[%] O''Neil.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    escaped.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    escaped.Append("''");
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Loads the file with CsvHelper using comma delimiters and invariant culture;
        /// DataTable.Load takes its column names straight from the header row, while the loop below
        /// only records the adjusted names in ColumnHeaders.
        /// </summary>
        public static System.Data.DataTable GetDataTableFromCSVFile_CSVHelper(string filePath)
        {
            var config = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
            {
                IgnoreBlankLines = false,
                Delimiter = ","
            };

            DataTable dt = new DataTable();

            ColumnHeaders.Clear();

            try
            {
                // Open the text file using a stream reader.
                var sr = new StreamReader(filePath);

                // With leaveOpen false, CsvHelper disposes the StreamReader when this reader is
                // disposed.
                using (var csv = new CsvHelper.CsvReader(sr, config, false))
                {
                    using (var dataReader = new CsvHelper.CsvDataReader(csv, null))
                    {
                        dt.Load(dataReader);
                    }

                    // add column headers
                    foreach (string header in csv.HeaderRecord)
                    {
                        // Leading and trailing '*' characters are trimmed from the name; the
                        // property-set lookup below still uses the untrimmed header.
                        var rName = header.Trim(new[] { '*' });

                        if(S_propertySets != null)
                        {
                            // When the property sets map this header to another name, that name is
                            // added in brackets, e.g. Width with a mapped name W gives "Width
                            // [W]".
                            var rpn = S_propertySets.GetRPNbyGLPN(header);
                            if (!string.IsNullOrEmpty(rpn))
                                rName = string.Format("{0} [{1}]", rName, rpn);
                        }

                        var column = new System.Data.DataColumn(rName);
                        ColumnHeaders.Add(rName);

                        // Setting column as Nullable
                        column.AllowDBNull = true;
                    }
                }


            }
            catch (Exception ex)
            {
                    throw ex;
            }

            return dt;

        }



        /// <summary>
        /// Older parser based on TextFieldParser: it builds the columns from the first record, then
        /// pads the table to at least COL_MINICOUNT columns and ROW_MINICOUNT rows.
        /// </summary>
        private static System.Data.DataTable GetDataTableFromCSVFile(string filePath)
        {
            DataTable dt = new DataTable();

            ColumnHeaders.Clear();

            try
            {
                string csvData = File.ReadAllText(filePath);

                
                using (StringReader str = new StringReader(csvData))
                {
                    using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(str))
                    {
                        parser.SetDelimiters(new string[] { "," });
                        parser.HasFieldsEnclosedInQuotes = true;
                        // Quoted fields may hold commas, and whitespace is kept as written.
                        parser.TrimWhiteSpace = false;

                        //Read columns from CSV file
                        string[] colFields = parser.ReadFields();
                        foreach (string column in colFields)
                        {
                            var rName = column.Trim(new[] { '*' });

                            if (S_propertySets != null)
                            {
                                var rpn = S_propertySets.GetRPNbyGLPN(column);
                                if (!string.IsNullOrEmpty(rpn))
                                    rName = string.Format("{0} [{1}]", rName, rpn);
                            }

                            var datacolumn = new System.Data.DataColumn(rName);
                            ColumnHeaders.Add(rName);

                            // Setting column as Nullable
                            datacolumn.AllowDBNull = true;
                            dt.Columns.Add(datacolumn);
                        }

                        while (!parser.EndOfData)
                        {
                            //Read next line from CSV file

                            string[] fieldData = parser.ReadFields();
                            //Making empty value as null
                            DataRow dr = dt.NewRow();
                            // Each field is written by position, so a record shorter than the
                            // header leaves the remaining cells of its row null.
                            for (int i = 0; i < fieldData.Length; i++)
                            {
                                if (fieldData[i] == null)
                                    fieldData[i] = string.Empty;

                                dr[i] = fieldData[i];
                            }
                            dt.Rows.Add(dr);
                        }

                        // Padding columns are named with n spaces (1, 2, 3, ...) so that each name
                        // differs from the others; e.g. a 3-column file gets 17 extra columns
                        // named with 1 to 17 spaces.
                        int n = 1;
                        while (dt.Columns.Count < COL_MINICOUNT)   // make sure the columns count is at least 20
                        {
                            dt.Columns.Add(new string(' ', n++));
                        }
                        while (dt.Rows.Count < ROW_MINICOUNT)      // make sure the rows count is at lease 25
                        {
                            dt.Rows.Add(dt.NewRow());
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// Overwrites the function-code file in the Personal folder with the code as plain text;
        /// returns 0 on success and -1 if the file cannot be written.
        /// </summary>
        private int WriteFunctionCode(int code)
        {
            try
            {
                StreamWriter sw = new StreamWriter(Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.Personal), functionCodeFileName));
                sw.Write(code);
                sw.Close();
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Runs on every timer tick, but acts only on a pending HighlightEntry request; returns -1
        /// when there is no request, the value is empty or an exception occurs, 1 when at least one
        /// row was selected, and 0 when none matched.
        /// </summary>
        private int HighlightRowsByCodeValues()
        {
            if (ApplicationSharedInfo.actiontype != ActionType.HighlightEntry)
                return -1;

            int succeedStatus = 0;  // -1 failed, 0 unknown, 1 highlight

            try
            {
                string codeValue = ApplicationSharedInfo.parameterValue;
                if (string.IsNullOrEmpty(codeValue))
                {
                    return -1;
                }

                
                int journal_GUID_index = 0; // index for journal object guid column
                foreach(DataGridViewRow row in gvCsvPreview.Rows)
                {
                    // Compares the first grid column, case-insensitively, with the requested
                    // value.
                    if(string.Compare(row.Cells[journal_GUID_index].Value.ToString(),codeValue,true)== 0)
                    {
                        row.Selected = true;
                        succeedStatus = 1;
                    }
                }
                // Resetting the action stops later ticks from repeating the highlight; an
                // exception thrown before this line leaves the request pending for the next tick.
                ApplicationSharedInfo.actiontype = ActionType.ActiveDialog;
            }

            catch (Exception)
            {
                return -1;
            }
            return succeedStatus;
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Linear, case-insensitive search by column name in csvDataTable; it returns the text of
        /// that cell in row rowIndex, or an empty string with found false when no column matches.
        /// </summary>
        private string GetValueByNameRowIndex(string parameterName, int rowIndex, out bool found)
        {
            found = false;
            string value = string.Empty;

            for (int csvIndex = 0; csvIndex < csvDataTable.Columns.Count; csvIndex++)
            {
                if (string.Compare(csvDataTable.Columns[csvIndex].ToString(), parameterName, true) == 0)
                {
                    value = csvDataTable.Rows[rowIndex].ItemArray[csvIndex].ToString();
                    found = true;
                    break;
                }
            }

            return value;
        }

        /// <summary>
        /// Looks up the CSV value for csvColumnName in row eleIndex and copies it into the node's
        /// Name attribute; returns false, changing nothing, when the value is missing, empty or
        /// "Empty", and returns true otherwise, even if the node has no Name attribute.
        /// </summary>
        private bool UpdateCreateAttribute(string csvColumnName, string attributeName, XmlNode node, int eleIndex)
        {
            string extractedData = EmptyStr;
            // we need to get the csvData according to parameterName and eleIndex[in csv file]
            bool found;
            string csvData = string.Empty;
            csvData = GetValueByNameRowIndex(csvColumnName, eleIndex, out found);
            if (found)
            {
                extractedData = csvData;
            }


            if (string.IsNullOrEmpty(extractedData) || string.Compare(extractedData, EmptyStr, true) == 0)  // do not add empty string to FlagData
                return false;

            foreach (XmlAttribute attr in node.Attributes)
            {
                if (string.Compare(attr.Name, "Name", true) == 0 && string.Compare(extractedData, EmptyStr, true) != 0)
                {
                    attr.Value = extractedData;
                    break;
                }

            }

            return true;
        }

        /// <summary>
        /// Writes one line per table row with columns 1, 2 and 3 joined by tabs, in UTF-16 with a
        /// byte order mark, e.g. a row [guid, A10, A, Walls] becomes "A10\tA\tWalls"; rows with
        /// fewer than four columns are skipped.
        /// </summary>
        private bool SaveDataTableToKeyNotes()
        {
            bool retval = true;
            try
            {
                StreamWriter sw = new StreamWriter(m_keynoteName, false, System.Text.Encoding.Unicode);

                StringBuilder sb = new StringBuilder();

                for (int i = 0 ; i< csvDataTable.Rows.Count; i++)
                {
                    DataRow row = csvDataTable.Rows[i];
                    if (row.ItemArray.Length < 4)
                        continue;
                    sb.AppendLine(row.ItemArray[1].ToString() + "\t" + row.ItemArray[2].ToString() + "\t" + row.ItemArray[3].ToString());
                }

                sw.Write(sb);
                sw.Close();

                // The result is whether the file exists after the write; any exception is shown in
                // a message box and gives false.
                retval = File.Exists(m_keynoteName);

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                retval = false;
            }


            return retval;
        }

        /// <summary>
        /// Writes the first column's header, then the first cell of the first selected row only,
        /// because the loop breaks after one row.
        /// </summary>
        private string SaveSelectedRows_previous()
        {
            var targetFile = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ac_csv_selectedData.csv");
            StreamWriter sw = new StreamWriter(targetFile);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(gvCsvPreview.Columns[0].Name);

            foreach (DataGridViewRow row in gvCsvPreview.SelectedRows)
            {
                sb.AppendLine(row.Cells[0].Value.ToString());
                break;
            }

            sw.Write(sb);
            sw.Close();
            return targetFile;
        }
        /// <summary>
        /// Writes the selected rows, or every grid row when all is true, to a fixed file in the
        /// Personal folder and returns its path; returns an empty string without writing when there
        /// is no project file or no current document setting.
        /// </summary>
        private string SaveSelectedRows(bool all = false)
        {
            var separator = "@";

            if (projectFile == null || GHSettings.Instance.CurrentDocSetting == null)
                return string.Empty;

            System.Collections.IList targetRowCollection = gvCsvPreview.SelectedRows;
            string targetFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ac_csv_selectedData.csv");

            if (all)
            {
                targetRowCollection = gvCsvPreview.Rows;
                targetFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ac_csv_allData.csv");
            }
               

            StreamWriter sw = new StreamWriter(targetFile);
            StringBuilder sb = new StringBuilder();
            // The first line holds the name of the column chosen by ItemIndexToMatch in the
            // document settings.
            var matchColumnName = gvCsvPreview.Columns[CALVIRA.GHSettings.Instance.CurrentDocSetting.ItemIndexToMatch].Name;

            sb.AppendLine(matchColumnName + "\r");

            foreach (DataGridViewRow row in targetRowCollection)
            {
                // Each row becomes one "Name@value" line per configured tag index, followed by a
                // blank line; indexes outside the column range are skipped, e.g. tag indexes [1,
                // 9] on a 4-column grid write only column 1.
                foreach (var index in CALVIRA.GHSettings.Instance.CurrentDocSetting.ItemIndeiceToTag)
                {
                    if (0 <= index && index < gvCsvPreview.Columns.Count)
                    {
                        // Each AppendLine already adds the system newline, so each line ends in
                        // "\r" followed by that newline.
                        sb.AppendLine(gvCsvPreview.Columns[index].Name + separator + row.Cells[index].Value.ToString() + "\r");
                    }
                }

                sb.AppendLine("\r");
            }

            sb.AppendLine("\n\r");

            sw.Write(sb);
            sw.Close();
            return targetFile;
        }



        /// <summary>
        /// Saves the whole table beside the loaded CSV under a new name made of the original name
        /// plus a timestamp, so the source file is not overwritten; H in the format is the hour
        /// with no leading zero.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            newCsvFile = Path.Combine(csvFileDirectory, string.Format("{0}_{1}.{2}", csvOrgFileName, DateTime.Now.ToString("yyyyMMddHmmss"), "csv"));

            var sb = new System.Text.StringBuilder();

            var headers = csvDataTable.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();

            List<string> headersList = new List<string>();
            foreach (var h in headers)
            {
                // Names containing "Column", such as the Column1 names that DataTable gives to
                // unnamed columns, are written as empty headers.
                if (h.Contains("Column"))
                    headersList.Add("");
                else
                {
                    int res;
                    // only covert to number without quote, written as it is (leading zeros kept)
                    if (int.TryParse(h, out res))
                        headersList.Add(h);
                    else
                        headersList.Add(string.Format("\"{0}\"", h.Replace("\"", "\"\"")));

                }

            }

            sb.AppendLine(string.Join(",", headersList.ToArray()));

            foreach (DataRow row in csvDataTable.Rows)
            {
                // Field rule: text that parses as an int is written raw (007 stays 007), empty
                // text stays empty, and anything else is quoted with inner quotes doubled, so 12.5
                // becomes "12.5" and say "hi" becomes "say ""hi""".
                var fields = row.ItemArray.Select(field => field.ToString()).ToArray();

                List<string> fieldList = new List<string>();
                foreach (var f in fields)
                {
                    int res;
                    // only convert to number, written as it is (leading zeros kept); string should
                    // inserted in quote, with inner quotes doubled
                    if (int.TryParse(f, out res))
                        fieldList.Add(f);
                    else if (f == ""|| f == String.Empty)
                        fieldList.Add("");
                    else
                        fieldList.Add(string.Format("\"{0}\"", f.Replace("\"", "\"\"")));
                }

                sb.AppendLine(string.Join(",", fieldList.ToArray()));
            }
            File.WriteAllText(newCsvFile, sb.ToString());

            lblStatus.Text = String.Format("All changes have been saved to {0}", newCsvFile);
            lblStatus.Visible = true;
        }

        /// <summary>
        /// Removes the first selected grid row; the right-click handler selects exactly the clicked
        /// row before it shows the menu, so this is the row the menu was opened on.
        /// </summary>
        private void DeleteRow_Click(object sender, System.EventArgs e)
        {
            int index = gvCsvPreview.Rows.GetFirstRow(DataGridViewElementStates.Selected);
            gvCsvPreview.Rows.RemoveAt(index);
            gvCsvPreview.ClearSelection();
        }

        /// <summary>
        /// A right-click on a data row selects only that row and shows a Copy/Delete menu at the
        /// pointer; clicks on headers or empty space give a row index below 0 and are ignored.
        /// </summary>
        private void gvCsvPreview_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                DataGridView.HitTestInfo hti = gvCsvPreview.HitTest(e.X, e.Y);
                if (hti.RowIndex < 0)
                    return;
                gvCsvPreview.ClearSelection();
                gvCsvPreview.Rows[hti.RowIndex].Selected = true;

                MenuItem deleteItem = new MenuItem("Delete", this.DeleteRow_Click);
                MenuItem copyItem = new MenuItem("Copy", this.CopyRow_Click);

                ContextMenu cm = new ContextMenu();
                cm.MenuItems.Add(copyItem);
                cm.MenuItems.Add(deleteItem);
                cm.Show(gvCsvPreview, e.Location);
            }
        }

        /// <summary>
        /// Appends a copy of the selected row's values to the bound table, rebinds the grid to a
        /// copy of that table, and scrolls to the new row.
        /// </summary>
        private void CopyRow_Click(object sender, EventArgs e)
        {
            DataTable table = gvCsvPreview.DataSource as DataTable;

            int selectedIndex = gvCsvPreview.Rows.GetFirstRow(DataGridViewElementStates.Selected);

            // The source row comes from the grid row's bound DataRowView, so it is the right table
            // row even when a filter hides rows.
            DataRow src = (gvCsvPreview.Rows[selectedIndex].DataBoundItem as DataRowView).Row;

            // The table's row count before the add is the index the new row takes, also when a
            // filter hides rows.
            int nrow = table.Rows.Count;
            table.Rows.Add();

            for (int i = 0; i < src.ItemArray.Count(); i++)
            {
                table.Rows[nrow][i] = src.ItemArray[i];
            }

            gvCsvPreview.DataSource = table;

            // After this, csvDataTable and the grid's source are the same table again, so the
            // filter, the save and the keynote export all see the added row.
            csvDataTable = table.Copy();

            gvCsvPreview.DataSource = csvDataTable;

            gvCsvPreview.FirstDisplayedScrollingRowIndex = nrow;

        }

        private void buttonRealCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds a DataView filter on the column named in label2_columnName, e.g. text door on
        /// Short description gives "[Short description] LIKE '*door*'"; empty text clears the
        /// filter so all rows show again.
        /// </summary>
        private void textBox1_filter_TextChanged(object sender, EventArgs e)
        {
            if (textBox1_filter.Text.Length > 0)
            {
                var columnName = label2_columnName.Text;
                string filterColName = columnName;
                if (columnName.Contains("["))
                {
                    filterColName = columnName.Replace("[", "\\[");
                    filterColName = columnName.Replace("]", "\\]");
                }

                // Only the DefaultView is filtered; the rows of csvDataTable stay unchanged.
                csvDataTable.DefaultView.RowFilter = string.Format("[{0}] LIKE '*{1}*'", filterColName, EscapeLikeValue(textBox1_filter.Text));
            }
            else
            {
                csvDataTable.DefaultView.RowFilter = "";
            }

        }

        private void gvCsvPreview_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Makes the clicked column the one the filter searches and records its index for the
        /// shared info; an existing filter stays on the old column until the filter text changes.
        /// </summary>
        private void gvCsvPreview_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            label2_columnName.Text = csvDataTable.Columns[e.ColumnIndex].ColumnName;

            ApplicationSharedInfo.targetedColIndex = e.ColumnIndex;
        }

        /// <summary>
        /// The selection file and the function code are both written before the activation call.
        /// </summary>
        private void buttonShowObject_Click(object sender, EventArgs e)
        {
            SaveSelectedRows(false);
            WriteFunctionCode(1);
            ShortcutSender.ActivateTagObject();
        }

        /// <summary>
        /// Fires every 350 ms from construction on; the shared event is raised only while this form
        /// is not the active window, and then any pending highlight request is checked.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!FrmStatus)
            {
                ApplicationSharedInfo.s_exEvent.Raise();
            }

            HighlightRowsByCodeValues();
        }

        /// <summary>
        /// Fills the project combo from the settings and works out whether the stored value is a
        /// local CSV path or a project name; it shows a message and stops when no document setting
        /// exists.
        /// </summary>
        private void refreshProjectList()
        {
            string targetProject = string.Empty;
            int selectedIndex = 0;
            string targetView = defaultViewName;

            if (GHSettings.Instance.CurrentDocSetting != null)
            {
                targetProject = GHSettings.Instance.CurrentDocSetting.csvFilePathString;
                targetView = GHSettings.Instance.CurrentDocSetting.viewHuman_name;
            }
            else
            {
                MessageBox.Show("You need to setup keynote importer in 'Keynote settings' before using this feature", "Keynote Importer");
                return;
            }

            comboBox_projectList.Items.Clear();
            ProjectInfo project = null;

            // The stored value is compared case-insensitively with each project's NumberName; when
            // nothing matches, index 0 stays selected and project stays null.
            for (int i = 0; i < GHSettings.Instance.ProjectInfos.Count; i++)
            {
                var numberName = GHSettings.Instance.ProjectInfos[i].NumberName;

                if (string.Compare(targetProject, numberName, true) == 0)
                {
                    selectedIndex = i;
                    project = GHSettings.Instance.ProjectInfos[i];
                }
                comboBox_projectList.Items.Add(numberName);
            }

            comboBox_projectList.Items.Add(Str_LocalCSVOption);

            // A stored value that is an existing file means local CSV mode: that file becomes
            // newCsvFile and the local option, which is always last, is selected.
            if (File.Exists(targetProject))
            {
                newCsvFile = targetProject;
                selectedIndex = comboBox_projectList.Items.Count -1;
                isServerData = false;
            }
            else
            {
                isServerData = true;
            }

            // This raises SelectedIndexChanged; during Load isLoaded is still false, so choosing
            // the local option here opens no file dialog.
            comboBox_projectList.SelectedIndex = selectedIndex;

            // Get link glasshouse projet
            if (isServerData)
            {
                if (project == null)
                {
                    MessageBox.Show("You need to setup project via 'Change Project' before using this feature", "Keynote Importer");
                    return;
                }

                ProjectToken token = new ProjectToken()
                {
                    Token = GHSettings.Instance.GetDecodedApiKey(),
                    ProjectId = project.id
                };

                GlassHouseClientServiceClient client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);

                m_viewsList = client.GetViewInfos(token);

                foreach(var v in m_viewsList)
                {
                    // The view label is set only when a server view's human_name equals the
                    // configured view name under CompareTo.
                    if(v.human_name.CompareTo(targetView) == 0)
                    {
                        label_viewName.Text = targetView;
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: the project list sets isServerData and may set newCsvFile, the
        /// download then replaces newCsvFile when it succeeds, and the table is loaded last.
        /// </summary>
        private void PreviewCsv_Load(object sender, EventArgs e)
        {
            foregroundWindow = GetForegroundWindow();

            refreshProjectList();

            GetEntriesContent();
            loadCSVData(newCsvFile);
            // Set only after the first load, so that from now on choosing the local-CSV option
            // opens the file picker.
            isLoaded = true;

            // Keeps column 1 at least COL_MINIWIDTH (200) pixels wide.
            if (gvCsvPreview.Columns.Count > 1 && gvCsvPreview.Columns[1].Width < PreviewCsv.COL_MINIWIDTH)
                gvCsvPreview.Columns[1].Width = PreviewCsv.COL_MINIWIDTH;

            this.Refresh();
        }

        /// <summary>
        /// Stores the project name for server data or the CSV path for local data, which is the
        /// value refreshProjectList reads back on the next load, and then saves the settings.
        /// </summary>
        private void StoreProjectCSVRelation()
        {
            if(GHSettings.Instance.CurrentDocSetting != null)
            {
                GHSettings.Instance.CurrentDocSetting.csvFilePathString = (isServerData) ? comboBox_projectList.SelectedItem.ToString() : newCsvFile;
                GHSettings.Instance.CurrentProjectFile = projectFile;    // prepare the address of LoadData

                GHSettings.SaveSettings();
            }
        }

        /// <summary>
        /// Only records the choice in newCsvFile and isServerData; no data is reloaded here.
        /// </summary>
        private void comboBox_projectList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (string.Compare(comboBox_projectList.SelectedItem.ToString(), Str_LocalCSVOption, true) == 0)
            {
                if (!isLoaded)
                    return;

                var result = MessageBox.Show("Please select a csv file that contains all parameters values for TagObjects", "Import CSV", MessageBoxButtons.OKCancel);

                if (result == DialogResult.Cancel)
                {
                    return;
                }

                if (result == DialogResult.OK)
                {
                    FileDialog dlg = new OpenFileDialog();

                    dlg.CheckFileExists = true; dlg.DefaultExt = "csv";
                    dlg.Filter = "CSV file (*.csv)|*.csv|All files (*.*)|*.*";
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dlg.Title = "Please select a csv file";
                    dlg.ShowDialog();


                    newCsvFile = dlg.FileName;

                    isServerData = false;
                }

            }
            else
            {
                isServerData = true;
            }
        }

        /// <summary>
        /// Downloads the entry CSV for the configured view of the linked project, writes it as
        /// UTF-8 to glEntryList.csv in the Personal folder, points newCsvFile at it, and then
        /// fetches the property sets used to rename headers.
        /// </summary>
        private void GetEntriesContent()
        {
            var csv = "";

            try
            {
                var selected = label_viewName == null ? "" : label_viewName.Text;
                ProjectInfo project = GHSettings.Instance?.CurrentDocSetting?.ProjectInfo;
                if(project == null)
                {
                    MessageBox.Show("Please make sure a Glasshouse project is linked");
                    return;
                }

                // The configured view name from the settings replaces the label text read above.
                selected = GHSettings.Instance?.CurrentDocSetting?.viewHuman_name;

                ProjectToken token = new ProjectToken()
                {
                    Token = GHSettings.Instance.GetDecodedApiKey(),
                    ProjectId = project.id
                };

                GlassHouseClientServiceClient client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);

                m_viewsList = client.GetViewInfos(token);

                var viewSystemName = defaultViewName;

                // The view is matched on human_name; when none matches, the request falls back to
                // the system name building_elements.
                EntryViewInfo_Json view = m_viewsList.Find( v=> (v.human_name == selected));

                if(view != null)
                {
                    viewSystemName = view.system_name;
                }

                csv = client.GetEntryInfos_ByView(token, viewSystemName, isNewformat);    // check whether to use new format or not

                // save csv
                newCsvFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), m_csvName);

                File.WriteAllText(newCsvFile, csv, System.Text.Encoding.UTF8);

                S_propertySets = client.GetPropertySetsObject(token);
            }
            catch (Exception ex)
            {
                // On failure newCsvFile keeps its earlier value unless the failure came after it
                // was set.
                MessageBox.Show("Failed to get the entry csv " + ex.Message);
            }
        }

        /// <summary>
        /// Refreshes from the server, reloads the grid and then saves the project-to-CSV link.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            GetEntriesContent();
            loadCSVData(newCsvFile);
            StoreProjectCSVRelation();
        }

        private void PreviewCsv_Activated(object sender, EventArgs e)
        {
            FrmStatus = true;
        }

        private void PreviewCsv_Deactivate(object sender, EventArgs e)
        {
            FrmStatus = false;
        }

        /// <summary>
        /// Copies the family name and type of the first selected row, and that row's index, into
        /// the shared info; the columns are found by the header names configured in the document
        /// settings, and when either is missing a message is shown and the shared fields are left
        /// as they were.
        /// </summary>
        private void PrepareFamilyEventActionData()
        {
            int famNameCol = -1;
            int famTypeCol = -1;

            if(gvCsvPreview.Columns.Contains(CALVIRA.GHSettings.Instance.CurrentDocSetting.familyNameHeader))
            {
                famNameCol = gvCsvPreview.Columns[CALVIRA.GHSettings.Instance.CurrentDocSetting.familyNameHeader].Index;
            }
            else
            {
                MessageBox.Show(String.Format("column {0} is not found", CALVIRA.GHSettings.Instance.CurrentDocSetting.familyNameHeader));
                return;
            }

            if (gvCsvPreview.Columns.Contains(CALVIRA.GHSettings.Instance.CurrentDocSetting.familyTypeHeader))
            {
                famTypeCol = gvCsvPreview.Columns[CALVIRA.GHSettings.Instance.CurrentDocSetting.familyTypeHeader].Index;
            }
            else
            {
                MessageBox.Show(String.Format("column {0} is not found", CALVIRA.GHSettings.Instance.CurrentDocSetting.familyTypeHeader));
                return;
            }


            foreach (DataGridViewRow row in gvCsvPreview.SelectedRows)
            {
                ApplicationSharedInfo.familyName = row.Cells[famNameCol].Value.ToString();
                ApplicationSharedInfo.familyType = row.Cells[famTypeCol].Value.ToString();
                ApplicationSharedInfo.rowIndex = row.Index;
                break;
            }
        }

        /// <summary>
        /// The shared data must be filled before the action type is set and the event is raised.
        /// </summary>
        private void button_loadFamily_Click(object sender, EventArgs e)
        {
            PrepareFamilyEventActionData();
            ApplicationSharedInfo.actiontype = ActionType.LoadFamily;
            ApplicationSharedInfo.s_exEvent.Raise();
        }

        private void button_checkVersion_Click(object sender, EventArgs e)
        {
            PrepareFamilyEventActionData();
            ApplicationSharedInfo.actiontype = ActionType.CheckFamilyVersion;
            ApplicationSharedInfo.s_exEvent.Raise();
        }

        private void gvCsvPreview_MouseHover(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the row's version entry from IndexVersionInfo as a tooltip; the map is keyed by
        /// grid row index, so a filter or a sort changes which row a key refers to.
        /// </summary>
        private void gvCsvPreview_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells are formatted with index -1 and have no version info.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            DataGridViewCell cell = this.gvCsvPreview.Rows[e.RowIndex].Cells[e.ColumnIndex];

            if(ApplicationSharedInfo.IndexVersionInfo != null && ApplicationSharedInfo.IndexVersionInfo.ContainsKey(e.RowIndex))
            {
                cell.ToolTipText = ApplicationSharedInfo.IndexVersionInfo[e.RowIndex].ToString();
            }
        }

        /// <summary>
        /// On every paint, rows whose IndexVersionInfo entry is not null get a light yellow
        /// background.
        /// </summary>
        private void gvCsvPreview_Paint(object sender, PaintEventArgs e)
        {
            if (ApplicationSharedInfo.IndexVersionInfo != null)
            {
                foreach (DataGridViewRow row in gvCsvPreview.Rows)
                {
                    if (ApplicationSharedInfo.IndexVersionInfo.ContainsKey(row.Index))
                        if (ApplicationSharedInfo.IndexVersionInfo[row.Index] != null)
                        {
                            row.DefaultCellStyle.BackColor = Color.LightYellow;
                        }
                }
            }
        }

        private void button_update_Click(object sender, EventArgs e)
        {

        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        private void gvCsvPreview_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void label3_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sets only the action and the shared data; nothing is raised here, so in this file the
        /// request is picked up by the timer's Raise while the form is inactive.
        /// </summary>
        private void comboBox_commands_DropDownClosed(object sender, EventArgs e)
        {
            switch(comboBox_commands.SelectedIndex)
            {
                case 0:
                    PrepareFamilyEventActionData();
                    ApplicationSharedInfo.actiontype = ActionType.LoadFamily;
                    break;
                case 1:
                    PrepareFamilyEventActionData();
                    ApplicationSharedInfo.actiontype = ActionType.CheckFamilyVersion;
                    break;
                case 2:
                    break;
            }
        }

        /// <summary>
        /// Opens the commands list; closing the list runs comboBox_commands_DropDownClosed.
        /// </summary>
        private void button_insertObject_Click(object sender, EventArgs e)
        {
            comboBox_commands.DroppedDown = true;
        }

        /// <summary>
        /// Static, like originHeight, so the collapsed state is shared by every instance of this
        /// form.
        /// </summary>
        private static bool minimized = false;
        

        private int MinimizedHeight = 45;

        /// <summary>
        /// Catches the minimize system command and toggles between a 45-pixel title-bar height and
        /// the saved height instead of minimizing; setting Result to zero and returning keeps the
        /// default handler from minimizing the window.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SYSCOMMAND)
            {
                if (m.WParam.ToInt32() == SC_MINIMIZE)
                {
                    m.Result = IntPtr.Zero;

                    if(minimized)
                    {
                        minimized = false;
                        this.Height = originHeight;
                    }
                    else
                    {
                        originHeight = this.Height;
                        this.Height = MinimizedHeight;
                        minimized = true;
                    }

                    return;
                }
            }

            base.WndProc(ref m);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern IntPtr GetForegroundWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        IntPtr foregroundWindow;
        const int COL_MINIWIDTH = 200;
        const int ROW_MINICOUNT = 25;
        const int COL_MINICOUNT = 20;

        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_MINIMIZE = 0xF020;
        /// <summary>
        /// The height saved when the form collapses and restored when it expands again.
        /// </summary>
        static int originHeight;

        private void PreviewCsv_Resize(object sender, EventArgs e)
        {
        }

        private void comboBox_journalViewList_SelectedValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// While the user drags to resize, the form cannot shrink below 1141 x 772; the limit is
        /// removed when the drag ends, so the collapse in WndProc can still set a height of 45.
        /// </summary>
        private void PreviewCsv_ResizeBegin(object sender, EventArgs e)
        {
            this.MinimumSize = new Size(1141, 772);
        }

        private void PreviewCsv_ResizeEnd(object sender, EventArgs e)
        {
            this.MinimumSize = new Size(0, 0);
        }

        /// <summary>
        /// Downloads and reloads the entries, asks where to save the keynote file, writes it and
        /// then asks for the import through the shared event; the last keynote path stored in the
        /// settings is offered first.
        /// </summary>
        public bool SaveKeynoteFileAndImport()
        {
            GetEntriesContent();
            loadCSVData(newCsvFile);

            SaveFileDialog chooseFile = new SaveFileDialog();
            chooseFile.Filter = "text|*.txt";
            chooseFile.Title = "Save a keynote File";
            chooseFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            chooseFile.FileName = m_keynoteName;

            // This full default path is set after chooseFile.FileName already took the earlier
            // value, so it applies only when the dialog returns an empty name.
            m_keynoteName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "glKeynoteList.txt");

            if (!string.IsNullOrEmpty(Settings.Default.KeynoteFileName))
            {
                chooseFile.InitialDirectory = Path.GetDirectoryName(Settings.Default.KeynoteFileName);
                chooseFile.FileName = Path.GetFileName(Settings.Default.KeynoteFileName);
            }
            // Cancelling the dialog writes no keynote file and imports nothing.
            if (chooseFile.ShowDialog() != DialogResult.OK)
                return false;

            if (chooseFile.FileName != "")
            {
                m_keynoteName = chooseFile.FileName;
            }

            // Remembers the chosen path in the settings object so the next dialog starts from it.
            Settings.Default.KeynoteFileName = m_keynoteName;

            if (SaveDataTableToKeyNotes())
            {
                // send an event to main thread, deal with import keynote file
                ApplicationSharedInfo.keynotesFile = m_keynoteName;
                ApplicationSharedInfo.actiontype = ActionType.ImportKeynotes;
                ApplicationSharedInfo.s_exEvent.Raise();
            }


            // Returns false only when the dialog was cancelled. A failed write only shows the
            // message box from SaveDataTableToKeyNotes.
            return true;
        }
        /// <summary>
        /// The form closes even when the dialog was cancelled or the write failed.
        /// </summary>
        private void button_importKeynotes_Click(object sender, EventArgs e)
        {
            SaveKeynoteFileAndImport();
            Close();
        }
    }
}
