/*
 * Shows journal entries in a grid loaded from a CSV file, either picked from disk or downloaded
 * for the selected server view and stored in the user's documents folder. User actions on selected
 * rows put values into FamilyExporter.ApplicationSharedInfo, and most of them then call
 * s_exEvent.Raise(). Data moves in this order: refreshProjectList chooses the project and view
 * list, GetEntriesContent writes the view's CSV and sets newCsvFile, and loadCSVData parses that
 * file through GetDataTableFromCSVFile into csvDataTable, which the grid is bound to. The filter
 * box narrows csvDataTable.DefaultView. A 350 ms timer raises the event while the form is inactive
 * and highlights rows the host asks for. Static fields keep headers, cached downloads, property
 * sets and the chosen view from one form instance to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;
using System.Runtime.InteropServices;
using CALVIRA;
using GlassHouseClient;
using GlassHouseClient.Token;
namespace TagObjectsDialog
{
    public class PreviewCsv : System.Windows.Forms.Form
    {
        /// <summary>
        /// Cleared and refilled by every GetDataTableFromCSVFile call with the raw header texts,
        /// still carrying any '*' and without the " [..]" suffix, and with no duplicates. IndexOf
        /// on this list is then used as a grid cell index. That works because grid columns are
        /// generated in the same order as the table's columns.
        /// </summary>
        public static List<string> ColumnHeaders = new List<string>();
        private DataGridView gvCsvPreview;
        private Button btnContinue,btnSave,buttonRealCancel;
        private Label lblStatus;
        /// <summary>
        /// Set by loadCSVData from the loaded path. btnSave_Click uses it with csvOrgFileName to
        /// name the timestamped copy next to the source file.
        /// </summary>
        private string csvFileDirectory = string.Empty;
        private string csvOrgFileName = string.Empty;

        /// <summary>
        /// The table the grid shows. loadCSVData replaces it on every load, and CopyRow_Click
        /// replaces it again with a copy.
        /// </summary>
        private DataTable csvDataTable = new DataTable();
        private TextBox textBox1_filter;
        private Label label1;
        /// <summary>
        /// Compared case-insensitively in loadCSVData, so a column named "BIM Objects quantity" is
        /// hidden too.
        /// </summary>
        public string[] hiddenColumnNames = new string[] { "GlassHouseJournalGUID", "BIM Objects count", "BIM Objects Quantity", "Entry Image", "GlassHouseJournalGUID [GlassHouseJournalGUID]" };
        /// <summary>
        /// Suffix of each downloaded view file. For system name "building_elements" the file is
        /// "building_elements_glEntryList.csv" in the documents folder.
        /// </summary>
        public string m_csvName = "glEntryList.csv";
        /// <summary>
        /// Path of the CSV the next loadCSVData call reads. It is written by refreshProjectList,
        /// the local-file pick, GetEntriesContent and btnSave_Click, so it always follows the last
        /// of these.
        /// </summary>
        public static string newCsvFile {get;set;} 
        /// <summary>
        /// True while the form is the active window. The timer raises s_exEvent only while this is
        /// false.
        /// </summary>
        bool FrmStatus = false;
        bool isServerData = false;
        /// <summary>
        /// A cell holding this text, compared case-insensitively, counts as having no value in
        /// UpdateCreateAttribute.
        /// </summary>
        public const string EmptyStr = "Empty";
        public const int layersNumberMax = 15;
        public const string Str_LocalCSVOption = "...import journal from a csv";
        string projectFile = string.Empty;
        /// <summary>
        /// Static, so the chosen view index survives closing the form. refreshProjectList restores
        /// it only if it is still inside the new view list.
        /// </summary>
        static int s_selectedViewIndex = -1;
        private Label label2_columnName;
        private Button buttonShowObject;
        private Timer timer1;
        private ComboBox comboBox_projectList;
        private Label label2;
        private IntPtr foregroundWindow;
        public const string functionCodeFileName = "tagObject_functioncode.dat";
        public const string codevaluesFileName = "tagObject_codevalues.dat";
        private Label label_welcome;
        bool isLoaded = false;
        List<EntryViewInfo_Json> m_viewsList = new List<EntryViewInfo_Json>();
        private Button button_loadFamily;
        private  Button button_checkVersion;
        private  Button button_update;
        public const string taggedColumnName = "GlassHouseJournalGUID";
        private Label label_loadedData;
        /// <summary>
        /// Minimum width given to grid column 1 on load.
        /// </summary>
        const int COL_MINIWIDTH = 200;
        /// <summary>
        /// Every loaded table is padded with blank rows up to this count. Those rows have null in
        /// column 0, which dataTableAddFakeRow relies on.
        /// </summary>
        const int ROW_MINICOUNT = 25;
        /// <summary>
        /// Every loaded table is padded with extra columns up to this count.
        /// </summary>
        const int COL_MINICOUNT = 20;
        int formatIndex = 0;
        bool isNewformat = true;
        public const string defaultViewName = "building_elements";
        private Label label4;
        private ComboBox comboBox_commands;
        private ComboBox comboBox_journalViewList;
        private Label label5;
        /// <summary>
        /// Maps a raw CSV header to a suffix added in brackets to the column name. It is fetched
        /// along with a view download and kept for the whole process.
        /// </summary>
        private static GlassHouseClient.Property_setsWrapper S_propertySets = null;
        /// <summary>
        /// Maps a view system name to the local file downloaded for it. A view is therefore fetched
        /// from the server once per process unless a reload is asked for.
        /// </summary>
        private static System.Collections.Hashtable view_EntriesFileTable = new System.Collections.Hashtable();
        private Button button_insertObject;
        private ProgressBar progressBar_tagging;
        private Button button_reload;
        /// <summary>
        /// WndProc intercepts this message with SC_MINIMIZE to shrink the form instead of
        /// minimizing it.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_MINIMIZE = 0xF020;
        /// <summary>
        /// Height restored when the shrunk form is "minimized" again. It is static, as is
        /// minimized, so all instances share the toggle.
        /// </summary>
        private static int originHeight;
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        static extern IntPtr SetForegroundWindow(IntPtr hWnd);
        private Button button_datatoObjects;
        private int MinimizedHeight = 45;
        private static bool minimized = false;
        private Label label_leftbottom_message;
        private Button buttonIsolateObjects;
        private Button button_tagTransfer;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Timer ticks start here, before Load runs. isServerData stays false until
        /// refreshProjectList decides the data source.
        /// </summary>
        public PreviewCsv(string projectFilePath)
        {
            InitializeComponent();
            projectFile = projectFilePath;
            gvCsvPreview.MouseDown += new System.Windows.Forms.MouseEventHandler(gvCsvPreview_MouseDown);
            timer1.Enabled = true;
            isServerData = false;
        }

        /// <summary>
        /// new row for GlasshouseJournalGuid
        /// </summary>
        /// <param name="dt"></param>
        private void dataTableAddFakeRow(DataTable dt)
        {
            int i = 0;
            bool found = false;
            for (i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i].IsNull(0))
                {
                    found = true;
                    break;
                }
            }
            DataRow myRow = dt.NewRow();
            foreach (DataColumn col in dt.Columns)
            {
                if (col.ColumnName == taggedColumnName) myRow[col.ColumnName] = "";
                else if (col.ColumnName == "Short description") myRow[col.ColumnName] = "NOT LINKED";
                else if (col.ColumnName == "BIM Objects count" || col.ColumnName == "BIM Objects quantity") myRow[col.ColumnName] = 0;
                else myRow[col.ColumnName] = "";
            }
            if (found) dt.Rows.InsertAt(myRow, i);
            else dt.Rows.Add(myRow);
        }
        private void loadCSVData(string csvFilePath)
        {
            // Existence is checked on newCsvFile, not on the argument; every call shown passes
            // newCsvFile. When the file is missing, the welcome label shows and the grid keeps its
            // old data.
            if (!File.Exists(newCsvFile))
            {
                label_welcome.Visible = true;
            }
            else
            {
                // The grid is unbound first so it regenerates columns for the new table.
                gvCsvPreview.DataSource = null;
                label_welcome.Visible = false;
                csvFileDirectory = Path.GetDirectoryName(csvFilePath);
                csvOrgFileName = Path.GetFileNameWithoutExtension(csvFilePath);
                csvDataTable = GetDataTableFromCSVFile(csvFilePath);
                dataTableAddFakeRow(csvDataTable);
                gvCsvPreview.DataSource = csvDataTable;

                // colIndex counts visible columns. The filter label keeps the last column that
                // matches in order: a column named "Short description", or any column met while
                // the count is exactly 2. Example with GUID (hidden), Id, Short description, Area:
                // Id gives count 1, Short description gives count 2 and matches by name, and Area
                // gives count 3, so the label reads Short description.
                int colIndex = 0;
                foreach (DataGridViewColumn col in gvCsvPreview.Columns)
                {
                    if (hiddenColumnNames.Contains(col.Name, StringComparer.OrdinalIgnoreCase))
                    {
                        col.Visible = false;
                    }
                    else
                    {
                        colIndex++;
                    }
                    if (string.Compare(col.Name, "Short description", true) == 0)
                    {
                        label2_columnName.Text = col.Name;
                    }
                    else
                    {
                        if (colIndex == 2)
                        {
                            label2_columnName.Text = col.Name;
                        }
                    }
                }

                // The row filter belongs to the old table's view, so the current filter text is
                // applied again to the new table.
                textBox1_filter_TextChanged(this, EventArgs.Empty);
                // ScrollBars is the grid's setting, not whether a bar is currently shown. The last
                // column fills the width only when that setting allows no horizontal bar.
                if (gvCsvPreview.ScrollBars == ScrollBars.Vertical || gvCsvPreview.ScrollBars == ScrollBars.None)
                    gvCsvPreview.Columns[gvCsvPreview.ColumnCount - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                if (isServerData)
                {
                    label_loadedData.Text = comboBox_projectList.SelectedItem.ToString();
                }
                else
                {
                    label_loadedData.Text = PreviewCsv.newCsvFile;
                }
                // The selection file is rewritten after every load. SaveSelectedRows returns at
                // once when there are no document settings.
                SaveSelectedRows();
                GHSettings.Instance.CurrentProjectFile = projectFile;
            }
        }
        /// <summary>
        /// The file is parsed as comma-separated with quoted fields. Row values are placed by field
        /// position, so field i goes to column i. Fields beyond the column count are dropped, and
        /// missing trailing fields stay DBNull. Any exception is passed to the caller.
        /// </summary>
        private static DataTable GetDataTableFromCSVFile(string filePath)
        {
            DataTable csvData = new DataTable();
            ColumnHeaders.Clear();
            try
            {
                using (TextFieldParser csvReader = new TextFieldParser(filePath))
                {
                    csvReader.SetDelimiters(new string[] { "," });
                    csvReader.HasFieldsEnclosedInQuotes = true;
                    //Read columns from CSV file; an empty file has no header and gives no columns
                    string[] colFields = csvReader.ReadFields();
                    foreach (string column in colFields ?? new string[0])
                    {
                        // Only leading and trailing '*' are stripped from the displayed name. The
                        // property-set lookup and ColumnHeaders still use the raw text.
                        string columnName = column.Trim(new char[] { '*' });
                        if (S_propertySets != null)
                        {
                            string rpn = S_propertySets.GetRPNbyGLPN(column);
                            if (!string.IsNullOrEmpty(rpn)) columnName = string.Format("{0} [{1}]", columnName, rpn);
                        }
                        DataColumn datacolumn = new DataColumn(columnName);
                        if (!ColumnHeaders.Contains(column))
                        {
                            ColumnHeaders.Add(column);
                        }
                        datacolumn.AllowDBNull = true;
                        // A name that already exists gets no second column.
                        if (!csvData.Columns.Contains(datacolumn.ColumnName))
                        {
                            csvData.Columns.Add(datacolumn);
                        }
                        
                    }
                    while (!csvReader.EndOfData)
                    {
                        string[] fieldData = csvReader.ReadFields();
                        //Making empty value as null
                        DataRow dataRow = csvData.NewRow();
                        for (int i = 0; i < fieldData.Length && i < dataRow.ItemArray.Length; i++)
                        {
                            if (fieldData[i] == null)
                                fieldData[i] = string.Empty;
                            dataRow[i] = fieldData[i];
                        }
                        csvData.Rows.Add(dataRow);
                    }
                    // Filler columns are named with 1, 2, 3… spaces so each name is distinct.
                    // Example: a 5-column file gets 15 fillers, named with 1 through 15 spaces.
                    int i_col = 1;
                    while (csvData.Columns.Count < COL_MINICOUNT)
                    {
                        csvData.Columns.Add(new string(' ', i_col++));
                    }

                    // Padding rows are all null. Their null first cell marks where
                    // dataTableAddFakeRow inserts its row.
                    while (csvData.Rows.Count < ROW_MINICOUNT)
                    { csvData.Rows.Add(csvData.NewRow()); }
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return csvData;
        }
        /// <summary>
        /// Writes the code as text to tagObject_functioncode.dat in the documents folder. Returns 0
        /// on success and -1 on any exception.
        /// </summary>
        private int WriteFunctionCode(int code)
        {
            try
            {
                StreamWriter sw = new StreamWriter(Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.Personal) , functionCodeFileName));
                sw.Write(code);
                sw.Close();
            }
            catch (Exception) { return -1; }
            return 0;
        }
        /// <summary>
        /// Acts only when the host has set actiontype to focus_RowsObjects. It selects every grid
        /// row whose first cell equals parameterValue, ignoring case, and deselects all others. It
        /// then sets actiontype to MarkObjects so the request is handled once. Returns 1 if any row
        /// matched, 0 if none matched, and -1 when not requested, when the value is empty
        /// (actiontype is then left unchanged), or on an exception. Called on every timer tick.
        /// </summary>
        private int HighlightRowsByCodeValues()
        {
            if (FamilyExporter.ApplicationSharedInfo.actiontype != FamilyExporter.ActionType.focus_RowsObjects)
                return -1;
            int ret = 0;
            try
            {
                string codeValue = FamilyExporter.ApplicationSharedInfo.parameterValue;
                if (string.IsNullOrEmpty(codeValue))
                { return -1; }
                int tagValueIndex = 0;                
                foreach (DataGridViewRow myRow in gvCsvPreview.Rows)
                {
                    if (string.Compare(myRow.Cells[tagValueIndex].Value.ToString(), codeValue, true) == 0)
                    {
                        myRow.Selected = true;
                        ret = 1;
                    }
                    else
                    {
                        myRow.Selected = false;
                    }
                }
                FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.MarkObjects;
            }
            catch (Exception) { return -1; }
            return ret;
        }
        /// <summary>
        /// The tagging function starts. Returns false, with nothing prepared, when the tagged column
        /// is missing or no row is selected.
        /// </summary>
        private bool PrepareTagging()
        {
            // parameterName is set before the check, so it is also set when the method returns
            // false.
            FamilyExporter.ApplicationSharedInfo.parameterName = taggedColumnName;
            if (!PreviewCsv.ColumnHeaders.Contains(taggedColumnName))
            {
                MessageBox.Show("GlassHouseJournalGUID is not in the columns of journal data csv, the Tagging cannot continue.");

            }
            else
            {
                FamilyExporter.ApplicationSharedInfo.targetedColIndex = PreviewCsv.ColumnHeaders.IndexOf(taggedColumnName);

                // Only the first row the SelectedRows collection yields is used. The loop returns
                // on its first pass.
                foreach (DataGridViewRow myRow in gvCsvPreview.SelectedRows)
                {
                    FamilyExporter.ApplicationSharedInfo.parameterValue = myRow.Cells[FamilyExporter.ApplicationSharedInfo.targetedColIndex].Value.ToString();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same steps as command 0 in comboBox_commands_DropDownClosed.
        /// </summary>
        private void btnContinue_Click(object sender, EventArgs e)
        {
            if (!PrepareTagging()) return;
            FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.ExecuteEvents;
            FamilyExporter.ApplicationSharedInfo.s_exEvent.Raise();
        }
        /// <summary>
        /// Column names are compared ignoring case. rowIndex indexes csvDataTable.Rows, whatever
        /// filter is active. If no column matches, found is false and an empty string is returned.
        /// </summary>
        string GetValueByNameRowIndex(string parameterName, int rowIndex, out bool found)
        {
            found = false;
            string value = string.Empty;
            for (int i = 0; i < csvDataTable.Columns.Count; i++)
            {
                if (string.Compare(csvDataTable.Columns[i].ToString(), parameterName, true) == 0)
                {
                    found = true;
                    value = csvDataTable.Rows[rowIndex].ItemArray[i].ToString();
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns false when the column is missing, or when its value in row eleIndex is empty or
        /// "Empty". Otherwise it copies the value into the node's attribute whose name is "Name",
        /// ignoring case, and returns true whether or not such an attribute exists. Example: a
        /// value of "Wall" gives Name="Wall" and true.
        /// </summary>
        private bool UpdateCreateAttribute(string csvColumnName, string attributeName, System.Xml.XmlNode node, int eleIndex)
        {
            string newStrValue = EmptyStr;
            bool found = false;
            string oldStrValue = EmptyStr;

            newStrValue = GetValueByNameRowIndex(csvColumnName, eleIndex, out found);
            if (found)
            {
                oldStrValue = newStrValue;
            }

            if (string.IsNullOrEmpty(oldStrValue) || string.Compare(oldStrValue, EmptyStr, true) == 0)
            {
                return false;
            }
            else
            {
                bool attriFound = false;
                foreach (XmlAttribute myAttribute in node.Attributes)
                {
                    if (string.Compare(myAttribute.Name, "Name", true) == 0 && string.Compare(oldStrValue, EmptyStr, true) != 0)
                    {                            
                        myAttribute.Value = oldStrValue;
                        attriFound = true;
                        break;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// store the selected rows as a file for next used. Implemented in the second method SaveSelectedRows
        /// </summary>
        /// <returns></returns>
        private string SaveSelectedRows_previous()
        {
            string csvPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ac_csv_selectedData.csv");
            StreamWriter tw = new StreamWriter(csvPath);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine(gvCsvPreview.Columns[0].Name);
            foreach (DataGridViewRow myRow in gvCsvPreview.SelectedRows)
            {
                sb.AppendLine(myRow.Cells[0].Value.ToString());
                break;
            }
            tw.Write(sb);
            tw.Close();
            return csvPath;
        }
        /// <summary>
        /// store the selected rows as a file for next used.
        /// </summary>
        /// <returns></returns>
        private string SaveSelectedRows(bool all = false)
        {
            string separator = "@";
            if (projectFile == null || GHSettings.Instance.CurrentDocSetting == null) return string.Empty;
            IList selectedRows = gvCsvPreview.SelectedRows;
            string csvPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ac_csv_selectedData.csv");
            if (all)
            {
                selectedRows = gvCsvPreview.Rows;
                csvPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ac_csv_allData.csv");
            }

            StreamWriter tw = new StreamWriter(csvPath);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            string matchColumnName = gvCsvPreview.Columns[GHSettings.Instance.CurrentDocSetting.ItemIndexToMatch].Name;
            sb.AppendLine(matchColumnName + "\r");
            foreach (DataGridViewRow myRow in selectedRows)
            {
                
                foreach(int i in GHSettings.Instance.CurrentDocSetting.ItemIndeiceToTag)
                {
                    if (0 <= i && i < gvCsvPreview.Columns.Count)
                    {
                        sb.AppendLine(gvCsvPreview.Columns[i].Name + separator + myRow.Cells[i].Value.ToString() + "\r");
                        
                    }
                }
                sb.AppendLine("\r");
            }
            // Ends the file with one more separator line after the last row.
            sb.AppendLine("\n\r");
            tw.Write(sb);
            tw.Close();

            return csvPath;
        }
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Hour is formatted with "H", so it takes one or two digits. 9:05:07 yields "90507"
            // and 14:05:07 yields "140507". newCsvFile then points at the saved copy, so the next
            // load reads the copy.
            newCsvFile = Path.Combine(csvFileDirectory, string.Format("{0}_{1}.{2}",
                                       csvOrgFileName, DateTime.Now.ToString("yyyyMMddHmmss"), "csv"));
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            string[] columnNames = csvDataTable.Columns.Cast<DataColumn>().
                                             Select(column => column.ColumnName).
                                             ToArray();
            List<string> newcolumnNames = new List<string>();

            foreach (string columnName in columnNames)
            {
                // Any header containing "Column" (case-sensitive) is written as an empty field.
                // Integer headers and values go unquoted as they are (leading zeros kept), other
                // text goes in double quotes with inner quotes doubled, and empty values are
                // written as nothing.
                if (columnName.Contains("Column"))
                    newcolumnNames.Add("");
                else
                {
                    int v;
                    if (int.TryParse(columnName, out v))
                        newcolumnNames.Add(columnName);
                    else
                        newcolumnNames.Add(string.Format("\"{0}\"",columnName.Replace("\"", "\"\"")));
                }
            }
            sb.AppendLine(string.Join(",", newcolumnNames.ToArray()));

            // Every table row is written, including rows hidden by the filter, the "NOT LINKED"
            // row and padding rows. DBNull cells become "".
            foreach (DataRow row in csvDataTable.Rows)
            {
                string[] fields = row.ItemArray.Select(field => field.ToString()).
                                                ToArray();
                List<string> newfields = new List<string>();

                foreach (string field in fields)
                {
                    int v;
                    if (int.TryParse(field, out v))
                        newfields.Add(field);
                    else if (field == "" || field == string.Empty)
                        newfields.Add("");
                    else 
                        newfields.Add(string.Format("\"{0}\"", field.Replace("\"", "\"\"")));
                }

                sb.AppendLine(string.Join(",", newfields.ToArray()));
            }
            File.WriteAllText(newCsvFile, sb.ToString());
            lblStatus.Text = string.Format("All changes have been saved to {0}", newCsvFile);
            lblStatus.Visible = true;
        }

        /// <summary>
        /// Removes the first selected grid row. The right-click handler has selected exactly one
        /// row before this menu opens.
        /// </summary>
        private void DeleteRow_Click(object sender, EventArgs e)
        {
            int index = gvCsvPreview.Rows.GetFirstRow(DataGridViewElementStates.Selected);
            gvCsvPreview.Rows.RemoveAt(index);
            gvCsvPreview.ClearSelection();
        }
        /// <summary>
        /// A right-click on a data row makes it the only selected row, then builds a new
        /// Copy/Delete menu. Clicks with RowIndex below 0, on headers or empty space, do nothing.
        /// </summary>
        private void gvCsvPreview_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                System.Windows.Forms.DataGridView.HitTestInfo info;
                info = gvCsvPreview.HitTest(e.X, e.Y);
                if (info.RowIndex < 0) return;

                gvCsvPreview.ClearSelection();
                gvCsvPreview.Rows[info.RowIndex].Selected = true;

                MenuItem menuItemDelete = new MenuItem("Delete", DeleteRow_Click);
                MenuItem menuItemCopy = new MenuItem("Copy", CopyRow_Click);
                ContextMenu menu = new ContextMenu();
                menu.MenuItems.Add(menuItemCopy);
                menu.MenuItems.Add(menuItemDelete);

                menu.Show(gvCsvPreview, e.Location);
            }
        }

        /// <summary>
        /// Appends a copy of the first selected row to the bound table. newindex, the table's row
        /// count before the add, is the index of the new row, filled and scrolled to.
        /// csvDataTable then refers to a copy of that table, so later filtering and saving act on
        /// the copy.
        /// </summary>
        private void CopyRow_Click(object sender, EventArgs e)
        {
            DataTable dt = gvCsvPreview.DataSource as DataTable;
            int index = gvCsvPreview.Rows.GetFirstRow(DataGridViewElementStates.Selected);
            var selectedItem = (gvCsvPreview.Rows[index].DataBoundItem as DataRowView).Row;
            // The new row goes to the end of the table, after any padding rows, which is why the
            // grid scrolls to it.
            int newindex = dt.Rows.Count;
            dt.Rows.Add();
            for (var i = 0; i < (selectedItem.ItemArray).Count(); i++)
            {
                dt.Rows[newindex][i] = selectedItem.ItemArray[i];
            }
            
            gvCsvPreview.DataSource = dt;
            csvDataTable = dt.Copy();
            gvCsvPreview.DataSource = csvDataTable;
            gvCsvPreview.FirstDisplayedScrollingRowIndex = newindex;
        }

        private void buttonRealCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds a DataView LIKE filter on the column named in the filter label, with single
        /// quotes doubled. Example: text "o'k" on column "Short description" gives "[Short
        /// description] LIKE '*o''k*'". Empty text removes the filter. loadCSVData calls this so a
        /// new table gets the same filter.
        /// </summary>
        private void textBox1_filter_TextChanged(object sender, EventArgs e)
        {
            if (textBox1_filter.Text.Length > 0)
            {
                string columnName = label2_columnName.Text;
                string filterColName = columnName;
                if (columnName.Contains("["))
                {
                    filterColName = columnName.Replace("[", "\\[");
                    filterColName = columnName.Replace("]", "\\]");
                }
                csvDataTable.DefaultView.RowFilter = string.Format("[{0}] LIKE '*{1}*'", filterColName, textBox1_filter.Text.Replace("'", "''"));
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
        /// Grid columns are generated in table order, so the clicked index is also the table column
        /// index. The new filter column takes effect the next time the filter text changes.
        /// PrepareTagging and the object buttons later overwrite targetedColIndex.
        /// </summary>
        private void gvCsvPreview_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            label2_columnName.Text = csvDataTable.Columns[e.ColumnIndex].ColumnName;
            FamilyExporter.ApplicationSharedInfo.targetedColIndex = e.ColumnIndex;
        }

        /// <summary>
        /// Collects the tagged-column value of every selected row into parameterValueList, sets
        /// SelectObjects and raises the event. Without the tagged column it shows a message and
        /// raises nothing.
        /// </summary>
        private void buttonShowObject_Click(object sender, EventArgs e)
        {
            FamilyExporter.ApplicationSharedInfo.parameterName = taggedColumnName;
            if (!PreviewCsv.ColumnHeaders.Contains(taggedColumnName))
            {
                MessageBox.Show("GlassHouseJournalGUID is not in the columns of journal data csv, the Tagging cannot continue.");

            }
            else
            {
                FamilyExporter.ApplicationSharedInfo.targetedColIndex = PreviewCsv.ColumnHeaders.IndexOf(taggedColumnName);
                FamilyExporter.ApplicationSharedInfo.parameterValueList.Clear();
                foreach (DataGridViewRow myRow in gvCsvPreview.SelectedRows)
                {
                    FamilyExporter.ApplicationSharedInfo.parameterValueList.Add(myRow.Cells[FamilyExporter.ApplicationSharedInfo.targetedColIndex].Value.ToString());
                }
                FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.SelectObjects;
                FamilyExporter.ApplicationSharedInfo.s_exEvent.Raise();
            }
        }

        /// <summary>
        /// Runs every 350 ms from construction on. s_exEvent is raised only while the form is
        /// inactive, but the highlight check and the copy of the shared message into the bottom
        /// label happen on every tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!FrmStatus)
            {
                FamilyExporter.ApplicationSharedInfo.s_exEvent.Raise();
            }
            HighlightRowsByCodeValues();
            label_leftbottom_message.Text = FamilyExporter.ApplicationSharedInfo.message;
        }

        /// <summary>
        /// Returns early without document settings. The combo is filled with each project's
        /// NumberName in ProjectInfos order, so combo index equals list index, and the local-file
        /// option is added last. If the stored name is an existing file, that file is used and the
        /// local option is selected. Otherwise the matching project is used, or index 0 when none
        /// matches. Setting SelectedIndex fires comboBox_projectList_SelectedIndexChanged. While
        /// isLoaded is false, the local option skips the file dialog there.
        /// </summary>
        private void refreshProjectList()
        {
            string currentProjectFilepath = string.Empty;
            int selectedIndex = 0;
            if (GHSettings.Instance.CurrentDocSetting != null)
            {
                currentProjectFilepath = GHSettings.Instance.CurrentDocSetting?.ProjectInfo?.NumberName;
            } else
            {
                return;
            }
            comboBox_projectList.Items.Clear();
            ProjectInfo myProject = null;
            for (int i = 0; i < GHSettings.Instance.ProjectInfos.Count; i++)
            {
                string alias = GHSettings.Instance.ProjectInfos[i].NumberName;
                if (string.Compare(currentProjectFilepath, alias, true) == 0)
                {
                    selectedIndex = i;
                    myProject = GHSettings.Instance.ProjectInfos[i];
                }

                comboBox_projectList.Items.Add(alias);
            }

            comboBox_projectList.Items.Add(Str_LocalCSVOption);
            if (File.Exists(currentProjectFilepath))
            {
                newCsvFile = currentProjectFilepath;
                selectedIndex = comboBox_projectList.Items.Count - 1;
                isServerData = false;

            }
            else
            {
                isServerData = true;
            }
            comboBox_projectList.SelectedIndex = selectedIndex;
            // In server mode the view list is fetched. Restoring a saved view index fires
            // SelectedValueChanged, which already downloads and loads that view.
            if (isServerData)
            {
                if (myProject == null)
                {
                    MessageBox.Show("You need to setup project via 'Change Project' before using this feature", "Journal");
                    return;
                }
                ProjectToken myToken = new ProjectToken { Token = GHSettings.Instance.GetDecodedApiKey(), ProjectId = myProject.id };
                GlassHouseClientServiceClient client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);

                m_viewsList = client.GetViewInfos(myToken);
                comboBox_journalViewList.Items.Clear();
                foreach (EntryViewInfo_Json view in m_viewsList)
                {
                    comboBox_journalViewList.Items.Add(view.human_name);
                }
                if (-1 == s_selectedViewIndex || s_selectedViewIndex >= comboBox_journalViewList.Items.Count)
                {
                    comboBox_journalViewList.Text = "Select a view...";
                }
                else
                {
                    comboBox_journalViewList.SelectedIndex = s_selectedViewIndex;
                }

            }
            label_loadedData.Text = currentProjectFilepath;
        }
        /// <summary>
        /// Order matters. The project list and view choice come first, then the selected view's
        /// file is fetched, then loaded. isLoaded is set only afterwards, so the local-file option
        /// opens its dialog only on later picks.
        /// </summary>
        private void PreviewCsv_Load(object sender, EventArgs e)
        {
            foregroundWindow = GetForegroundWindow();
            refreshProjectList();
            GetEntriesContent();
            loadCSVData(PreviewCsv.newCsvFile);
            isLoaded = true;
            if (gvCsvPreview.Columns.Count > 1 && gvCsvPreview.Columns[1].Width < COL_MINIWIDTH) gvCsvPreview.Columns[1].Width = COL_MINIWIDTH;

            this.Refresh();
        }

        /// <summary>
        /// After the project dialog closes, project IDs are reloaded and the combo is rebuilt from
        /// them.
        /// </summary>
        private void buttonSettings_Click(object sender, EventArgs e)
        {
            GlassHouseProjectInfo form = new GlassHouseProjectInfo();
            form.ShowDialog();
            GHSettings.GetProjectIDs();
            refreshProjectList();

        }

        /// <summary>
        /// Stores the project name in server mode, or the CSV path in local mode, and saves the
        /// settings.
        /// </summary>
        private void StoreProjectCSVRelation()
        {
            if (GHSettings.Instance.CurrentDocSetting != null)
            {
                GHSettings.Instance.CurrentDocSetting.csvFilePathString = isServerData ? comboBox_projectList.SelectedItem.ToString() : PreviewCsv.newCsvFile;
                GHSettings.Instance.CurrentProjectFile = projectFile;
                GHSettings.SaveSettings();
            }
        }

        /// <summary>
        /// Picking the local option after load asks for confirmation, then stores the dialog's
        /// FileName in newCsvFile. Any other item only switches to server mode. Neither branch
        /// reloads the grid.
        /// </summary>
        private void comboBox_projectList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (string.Compare(comboBox_projectList.SelectedItem.ToString(), Str_LocalCSVOption, true) == 0)
            {
                if (!isLoaded) return;
                DialogResult result = MessageBox.Show("Please select a csv file that contains all parameters values for TagObjects", "Import CSV", MessageBoxButtons.OKCancel);
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    FileDialog open = new OpenFileDialog();

                    open.CheckFileExists = true;

                    open.DefaultExt = "csv";
                    open.Filter = "CSV file (*.csv)|*.csv|All files (*.*)|*.*";
                    open.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    open.Title = "Please select a csv file";
                    open.ShowDialog();
                    PreviewCsv.newCsvFile = open.FileName;
                    isServerData = false;

                }
            }
            else
            {
                isServerData = true;

            }
        }
        /// <summary>
        /// Does nothing in local mode. defaultViewName is only a starting value: if no view's human
        /// name matches the selected text, the method returns with newCsvFile unchanged. A download
        /// happens when reload is true, the view is not cached, or the cache holds null. It writes
        /// "&lt;system_name&gt;_glEntryList.csv" as UTF-8 in the documents folder and points
        /// newCsvFile at it. Property sets are refreshed on a full download and fetched otherwise
        /// only while still null. Any exception shows a message box and returns.
        /// </summary>
        void GetEntriesContent(bool reload = false)
        {
            if (!isServerData)
            {
                return;
            }
            //loading from server
            try
            {
                // The project is taken by the combo's index into ProjectInfos, which follows the
                // order refreshProjectList used to fill it.
                ProjectInfo myProject = GHSettings.Instance.ProjectInfos[comboBox_projectList.SelectedIndex];
                ProjectToken myToken = new ProjectToken { Token = GHSettings.Instance.GetDecodedApiKey(), ProjectId = myProject.id };
                GlassHouseClientServiceClient client = new GlassHouseClientServiceClient(new ServiceParam(GHSettings.Instance.Server, GHSettings.Instance.ApiVersion), true);
                string selectedText = comboBox_journalViewList.SelectedItem == null ?"":comboBox_journalViewList.SelectedItem.ToString();
                string viewSystemName= defaultViewName;
                EntryViewInfo_Json viewInfo = m_viewsList.Find(v => v.human_name == selectedText);
                    if (viewInfo != null)
                {
                   viewSystemName = viewInfo.system_name;
                } else
                {
                    return;
                }
                if (reload||!view_EntriesFileTable.ContainsKey(viewSystemName))
                {
                    string entriesString = client.GetEntryInfos_ByView(myToken, viewSystemName,isNewformat,null);
                    PreviewCsv.newCsvFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), viewSystemName + "_" + m_csvName);
                    File.WriteAllText(PreviewCsv.newCsvFile, entriesString, Encoding.UTF8);
                    if (!view_EntriesFileTable.ContainsKey(viewSystemName)) view_EntriesFileTable.Add(viewSystemName, PreviewCsv.newCsvFile);
                    S_propertySets = client.GetPropertySetsObject(myToken);
                } else
                {
                    PreviewCsv.newCsvFile = view_EntriesFileTable[viewSystemName] as string;
                    if (PreviewCsv.newCsvFile == null)
                    {
                        string entriesString = client.GetEntryInfos_ByView(myToken, viewSystemName, isNewformat, null);
                        PreviewCsv.newCsvFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), viewSystemName + "_" + m_csvName);
                        File.WriteAllText(PreviewCsv.newCsvFile, entriesString, Encoding.UTF8);
                    }
                    if (S_propertySets == null)
                    {
                        S_propertySets = client.GetPropertySetsObject(myToken);
                    }
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to get the entry csv " + ex.Message);
                return;
            }
            
        }

        /// <summary>
        /// Fetches the selected view, loads it and saves the project-to-CSV link, in that order.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            GetEntriesContent();
            loadCSVData(PreviewCsv.newCsvFile);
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
        /// Looks up grid columns by the header names in the document settings, which must match
        /// generated names including any " [..]" suffix. If either is missing it shows a message
        /// and returns, leaving the shared family fields as they were; callers still set actiontype
        /// afterwards. Only the first selected row is used, and its grid index is stored as
        /// rowIndex.
        /// </summary>
        private void PrepareFamilyEventActionData()
        {
            int familyNameIndex = -1;
            int familyTypeIndex = -1;
            if (gvCsvPreview.Columns.Contains(GHSettings.Instance.CurrentDocSetting.familyNameHeader))
            {
                familyNameIndex = gvCsvPreview.Columns[GHSettings.Instance.CurrentDocSetting.familyNameHeader].Index;
            }
            else
            {
                MessageBox.Show(string.Format("column {0} is not found", GHSettings.Instance.CurrentDocSetting.familyNameHeader));
                return;
            }
            if (gvCsvPreview.Columns.Contains(GHSettings.Instance.CurrentDocSetting.familyTypeHeader))
            {
                familyTypeIndex = gvCsvPreview.Columns[GHSettings.Instance.CurrentDocSetting.familyTypeHeader].Index;
            }
            else
            {
                MessageBox.Show(string.Format("column {0} is not found", GHSettings.Instance.CurrentDocSetting.familyTypeHeader));
                return;
            }
            foreach (DataGridViewRow myRow in gvCsvPreview.SelectedRows)
            {
                FamilyExporter.ApplicationSharedInfo.familyName = myRow.Cells[familyNameIndex].Value.ToString();
                FamilyExporter.ApplicationSharedInfo.familyType = myRow.Cells[familyTypeIndex].Value.ToString();
                FamilyExporter.ApplicationSharedInfo.rowIndex = myRow.Index;
                break;
            }
        }
        /// <summary>
        /// not used anymore
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_loadFamily_Click(object sender, EventArgs e)
        {
            PrepareFamilyEventActionData();            
            FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.LoadFamily;
            FamilyExporter.ApplicationSharedInfo.s_exEvent.Raise();
        }

        private void button_checkVersion_Click(object sender, EventArgs e)
        {
            PrepareFamilyEventActionData();
            FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.CheckFamilyVersion;
            FamilyExporter.ApplicationSharedInfo.s_exEvent.Raise();
        }

        private void gvCsvPreview_MouseHover(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// IndexVersionInfo is keyed by grid row index, the same index stored as rowIndex in
        /// PrepareFamilyEventActionData.
        /// </summary>
        private void gvCsvPreview_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells are formatted with index -1 and have no version info.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            DataGridViewCell c = gvCsvPreview.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (FamilyExporter.ApplicationSharedInfo.IndexVersionInfo != null)
            {
                if (FamilyExporter.ApplicationSharedInfo.IndexVersionInfo.ContainsKey(e.RowIndex))
                {
                    c.ToolTipText = FamilyExporter.ApplicationSharedInfo.IndexVersionInfo[e.RowIndex].ToString();
                }
            }
        }

        /// <summary>
        /// Rows with non-null version info are tinted light yellow on each paint. Nothing here sets
        /// the colour back.
        /// </summary>
        private void gvCsvPreview_Paint(object sender, PaintEventArgs e)
        {
            if (FamilyExporter.ApplicationSharedInfo.IndexVersionInfo != null)
            {
                foreach (DataGridViewRow myRow in gvCsvPreview.Rows)
                {
                    if (FamilyExporter.ApplicationSharedInfo.IndexVersionInfo.ContainsKey(myRow.Index) && FamilyExporter.ApplicationSharedInfo.IndexVersionInfo[myRow.Index] != null)
                    {
                        myRow.DefaultCellStyle.BackColor = Color.LightYellow;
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
        /// Indices follow the designer's item order. Case 0 does the same as btnContinue_Click, and
        /// case 1 opens the data-to-objects dialog. Cases 2 and 3 set actiontype without calling
        /// Raise; the timer raises s_exEvent whenever the form is inactive. Case 4 does nothing.
        /// </summary>
        private void comboBox_commands_DropDownClosed(object sender, EventArgs e)
        {
            switch (comboBox_commands.SelectedIndex)
            {
                case 0:// "Tag Objects":
                    if (!PrepareTagging()) break;
                    FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.ExecuteEvents;
                    FamilyExporter.ApplicationSharedInfo.s_exEvent.Raise();
                    break;
                case 1: //"Data To Objects":
                    form_data2Objs showform = new form_data2Objs();
                    if (showform.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                       
                    }
                    break;
                case 2: //"Insert Object":
                    PrepareFamilyEventActionData();
                    FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.LoadFamily;
                    break;
                case 3: //"Check Version":
                    PrepareFamilyEventActionData();
                    FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.CheckFamilyVersion;
                    break;
                case 4: //"Update All":
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Opens the command list; the choice takes effect in comboBox_commands_DropDownClosed.
        /// </summary>
        private void button_insertObject_Click(object sender, EventArgs e)
        {
            comboBox_commands.DroppedDown = true; 
        }
        /// <summary>
        /// A minimize command is consumed and toggles the form height instead. The first press
        /// stores the height and sets it to MinimizedHeight; the next press restores it. Example:
        /// 772 becomes 45, then 772 again. All other messages go to the base class.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SYSCOMMAND)
            {
                if ((int)m.WParam == SC_MINIMIZE)
                {
                    m.Result = IntPtr.Zero;                    
                    if (minimized)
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
        
        private void PreviewCsv_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Differs from loadCSVData only by letter case. It fetches the selected view, forced when
        /// reload is true, then loads newCsvFile.
        /// </summary>
        private void loadCsvData(bool reload = false)
        {
            GetEntriesContent(reload);
            loadCSVData(PreviewCsv.newCsvFile);
        }
        private void comboBox_journalViewList_SelectedValueChanged(object sender, EventArgs e)
        {
            // The view is loaded first, then its index is remembered for later form instances.
            loadCsvData();
            s_selectedViewIndex = comboBox_journalViewList.SelectedIndex;
        }
                
        /// <summary>
        /// This minimum applies only during a drag resize. ResizeEnd clears it, because a
        /// MinimumSize of 760x772 would stop WndProc from setting the height to 45.
        /// </summary>
        private void PreviewCsv_ResizeBegin(object sender, EventArgs e)
        {
            this.MinimumSize = new System.Drawing.Size(760, 772);
        }

        private void PreviewCsv_ResizeEnd(object sender, EventArgs e)
        {
            this.MinimumSize = new System.Drawing.Size(0, 0);
        }
        /// <summary>
        /// The first event after the bar was hidden shows it and sets Maximum from Total. The bar
        /// hides once Current reaches Total, and Value is set only strictly between 0 and Maximum.
        /// Example with Total 200: Current 50 sets 50, and Current 200 hides the bar.
        /// Application.DoEvents processes pending messages, including repaints, before returning.
        /// </summary>
        public void tagging_ProgressChanged(object sender, FamilyExporter.CommandUtility.CustomEventArgs e)
        {
            if (!progressBar_tagging.Visible)
            {
                progressBar_tagging.Visible = true;
                progressBar_tagging.Maximum = e.Total;
            }
            if (e.Current >=e.Total)
                {
                    progressBar_tagging.Visible = false;
                }

            if (e.Current > 0 && e.Current < progressBar_tagging.Maximum)
            {
                progressBar_tagging.Value = e.Current;
            }
            Application.DoEvents();
        }

        private void button_reload_Click(object sender, EventArgs e)
        {
            // Forces a new download of the selected view even if it is cached.
            loadCsvData(true);
        }

        private void button_datatoObjects_Click(object sender, EventArgs e)
        {

            form_data2Objs showform = new form_data2Objs();
            if (showform.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

            }
        }

        /// <summary>
        /// The label uses AutoEllipsis, so this shows its full text for one second. A new ToolTip
        /// is created on each hover.
        /// </summary>
        private void columnName_mouseHover(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            int duration = 1000;
            ToolTip t = new ToolTip();
            t.Show(label.Text, label, 0, 0, duration);
        }

        /// <summary>
        /// Same as buttonShowObject_Click except that actiontype is IsolateObjects.
        /// </summary>
        private void buttonIsolateObjects_Click(object sender, EventArgs e)
        {
            FamilyExporter.ApplicationSharedInfo.parameterName = taggedColumnName;
            if (!PreviewCsv.ColumnHeaders.Contains(taggedColumnName))
            {
                MessageBox.Show("GlassHouseJournalGUID is not in the columns of journal data csv, the Tagging cannot continue.");

            }
            else
            {
                FamilyExporter.ApplicationSharedInfo.targetedColIndex = PreviewCsv.ColumnHeaders.IndexOf(taggedColumnName);
                FamilyExporter.ApplicationSharedInfo.parameterValueList.Clear();
                foreach (DataGridViewRow myRow in gvCsvPreview.SelectedRows)
                {
                    FamilyExporter.ApplicationSharedInfo.parameterValueList.Add(myRow.Cells[FamilyExporter.ApplicationSharedInfo.targetedColIndex].Value.ToString());
                }
                FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.IsolateObjects;
                FamilyExporter.ApplicationSharedInfo.s_exEvent.Raise();
            }
        }

        private void button_tagTransfer_Click(object sender, EventArgs e)
        {
            // Uses the same preparation as tagging, then requests the tagTransfer action.
            if (!PrepareTagging()) return;
            FamilyExporter.ApplicationSharedInfo.actiontype = FamilyExporter.ActionType.tagTransfer;
            FamilyExporter.ApplicationSharedInfo.s_exEvent.Raise();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreviewCsv));
            this.gvCsvPreview = new System.Windows.Forms.DataGridView();
            this.btnContinue = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.buttonRealCancel = new System.Windows.Forms.Button();
            this.textBox1_filter = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2_columnName = new System.Windows.Forms.Label();
            this.buttonShowObject = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.comboBox_projectList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label_welcome = new System.Windows.Forms.Label();
            this.button_loadFamily = new System.Windows.Forms.Button();
            this.button_checkVersion = new System.Windows.Forms.Button();
            this.button_update = new System.Windows.Forms.Button();
            this.label_loadedData = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox_commands = new System.Windows.Forms.ComboBox();
            this.comboBox_journalViewList = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.button_insertObject = new System.Windows.Forms.Button();
            this.progressBar_tagging = new System.Windows.Forms.ProgressBar();
            this.button_reload = new System.Windows.Forms.Button();
            this.button_datatoObjects = new System.Windows.Forms.Button();
            this.label_leftbottom_message = new System.Windows.Forms.Label();
            this.buttonIsolateObjects = new System.Windows.Forms.Button();
            this.button_tagTransfer = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gvCsvPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // gvCsvPreview
            // 
            this.gvCsvPreview.AllowUserToAddRows = false;
            this.gvCsvPreview.AllowUserToDeleteRows = false;
            this.gvCsvPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gvCsvPreview.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.gvCsvPreview.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.gvCsvPreview.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.GrayText;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gvCsvPreview.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.gvCsvPreview.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gvCsvPreview.DefaultCellStyle = dataGridViewCellStyle5;
            this.gvCsvPreview.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnF2;
            this.gvCsvPreview.Location = new System.Drawing.Point(15, 43);
            this.gvCsvPreview.Margin = new System.Windows.Forms.Padding(4);
            this.gvCsvPreview.Name = "gvCsvPreview";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gvCsvPreview.RowHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.gvCsvPreview.RowHeadersVisible = false;
            this.gvCsvPreview.RowHeadersWidth = 51;
            this.gvCsvPreview.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvCsvPreview.Size = new System.Drawing.Size(931, 527);
            this.gvCsvPreview.TabIndex = 0;
            this.gvCsvPreview.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gvCsvPreview_CellClick);
            this.gvCsvPreview.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gvCsvPreview_CellContentClick);
            this.gvCsvPreview.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gvCsvPreview_CellFormatting);
            this.gvCsvPreview.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gvCsvPreview_ColumnHeaderMouseClick);
            this.gvCsvPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.gvCsvPreview_Paint);
            this.gvCsvPreview.MouseHover += new System.EventHandler(this.gvCsvPreview_MouseHover);
            // 
            // btnContinue
            // 
            this.btnContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnContinue.AutoEllipsis = true;
            this.btnContinue.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.btnContinue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnContinue.Location = new System.Drawing.Point(689, 612);
            this.btnContinue.Margin = new System.Windows.Forms.Padding(4);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(124, 40);
            this.btnContinue.TabIndex = 1;
            this.btnContinue.Text = "Tag Objects";
            this.btnContinue.UseVisualStyleBackColor = false;
            this.btnContinue.Visible = false;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(7, 609);
            this.btnSave.Margin = new System.Windows.Forms.Padding(4);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 40);
            this.btnSave.TabIndex = 2;
            this.btnSave.Text = "Save CSV";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Visible = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(35, 445);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblStatus.MaximumSize = new System.Drawing.Size(600, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 0);
            this.lblStatus.TabIndex = 3;
            this.lblStatus.Visible = false;
            // 
            // buttonRealCancel
            // 
            this.buttonRealCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRealCancel.Location = new System.Drawing.Point(7, 612);
            this.buttonRealCancel.Margin = new System.Windows.Forms.Padding(4);
            this.buttonRealCancel.Name = "buttonRealCancel";
            this.buttonRealCancel.Size = new System.Drawing.Size(124, 40);
            this.buttonRealCancel.TabIndex = 4;
            this.buttonRealCancel.Text = "Cancel";
            this.buttonRealCancel.UseVisualStyleBackColor = true;
            this.buttonRealCancel.Visible = false;
            this.buttonRealCancel.Click += new System.EventHandler(this.buttonRealCancel_Click);
            // 
            // textBox1_filter
            // 
            this.textBox1_filter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1_filter.Location = new System.Drawing.Point(702, 8);
            this.textBox1_filter.Name = "textBox1_filter";
            this.textBox1_filter.Size = new System.Drawing.Size(244, 22);
            this.textBox1_filter.TabIndex = 5;
            this.textBox1_filter.TextChanged += new System.EventHandler(this.textBox1_filter_TextChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(631, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(36, 16);
            this.label1.TabIndex = 6;
            this.label1.Text = "Filter";
            // 
            // label2_columnName
            // 
            this.label2_columnName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2_columnName.AutoEllipsis = true;
            this.label2_columnName.Location = new System.Drawing.Point(409, 12);
            this.label2_columnName.Name = "label2_columnName";
            this.label2_columnName.Size = new System.Drawing.Size(210, 17);
            this.label2_columnName.TabIndex = 7;
            this.label2_columnName.Text = "Column                                            ";
            this.label2_columnName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label2_columnName.MouseHover += new System.EventHandler(this.columnName_mouseHover);
            // 
            // buttonShowObject
            // 
            this.buttonShowObject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowObject.Location = new System.Drawing.Point(154, 612);
            this.buttonShowObject.Margin = new System.Windows.Forms.Padding(4);
            this.buttonShowObject.Name = "buttonShowObject";
            this.buttonShowObject.Size = new System.Drawing.Size(124, 40);
            this.buttonShowObject.TabIndex = 8;
            this.buttonShowObject.Text = "Select Objects";
            this.buttonShowObject.UseVisualStyleBackColor = true;
            this.buttonShowObject.Click += new System.EventHandler(this.buttonShowObject_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 350;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // comboBox_projectList
            // 
            this.comboBox_projectList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_projectList.FormattingEnabled = true;
            this.comboBox_projectList.Location = new System.Drawing.Point(89, 53);
            this.comboBox_projectList.Name = "comboBox_projectList";
            this.comboBox_projectList.Size = new System.Drawing.Size(87, 24);
            this.comboBox_projectList.TabIndex = 10;
            this.comboBox_projectList.Visible = false;
            this.comboBox_projectList.SelectedIndexChanged += new System.EventHandler(this.comboBox_projectList_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(25, 55);
            this.label2.Name = "label2";
            this.label2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.label2.Size = new System.Drawing.Size(49, 16);
            this.label2.TabIndex = 11;
            this.label2.Text = "Project";
            this.label2.Visible = false;
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // label_welcome
            // 
            this.label_welcome.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_welcome.AutoSize = true;
            this.label_welcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_welcome.Location = new System.Drawing.Point(240, 245);
            this.label_welcome.Name = "label_welcome";
            this.label_welcome.Size = new System.Drawing.Size(529, 32);
            this.label_welcome.TabIndex = 13;
            this.label_welcome.Text = "Welcome, Please choose a projet to load";
            // 
            // button_loadFamily
            // 
            this.button_loadFamily.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_loadFamily.AutoEllipsis = true;
            this.button_loadFamily.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.button_loadFamily.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_loadFamily.Location = new System.Drawing.Point(291, 597);
            this.button_loadFamily.Margin = new System.Windows.Forms.Padding(4);
            this.button_loadFamily.Name = "button_loadFamily";
            this.button_loadFamily.Size = new System.Drawing.Size(124, 40);
            this.button_loadFamily.TabIndex = 15;
            this.button_loadFamily.Text = "Insert Object";
            this.button_loadFamily.UseVisualStyleBackColor = false;
            this.button_loadFamily.Visible = false;
            this.button_loadFamily.Click += new System.EventHandler(this.button_loadFamily_Click);
            // 
            // button_checkVersion
            // 
            this.button_checkVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_checkVersion.Location = new System.Drawing.Point(183, 585);
            this.button_checkVersion.Margin = new System.Windows.Forms.Padding(4);
            this.button_checkVersion.Name = "button_checkVersion";
            this.button_checkVersion.Size = new System.Drawing.Size(119, 40);
            this.button_checkVersion.TabIndex = 18;
            this.button_checkVersion.Text = "Check Version";
            this.button_checkVersion.UseVisualStyleBackColor = true;
            this.button_checkVersion.Visible = false;
            this.button_checkVersion.Click += new System.EventHandler(this.button_checkVersion_Click);
            // 
            // button_update
            // 
            this.button_update.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_update.AutoEllipsis = true;
            this.button_update.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.button_update.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_update.Location = new System.Drawing.Point(222, 557);
            this.button_update.Margin = new System.Windows.Forms.Padding(4);
            this.button_update.Name = "button_update";
            this.button_update.Size = new System.Drawing.Size(124, 40);
            this.button_update.TabIndex = 19;
            this.button_update.Text = "Update All";
            this.button_update.UseVisualStyleBackColor = false;
            this.button_update.Visible = false;
            this.button_update.Click += new System.EventHandler(this.button_update_Click);
            // 
            // label_loadedData
            // 
            this.label_loadedData.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_loadedData.AutoSize = true;
            this.label_loadedData.Location = new System.Drawing.Point(15, 585);
            this.label_loadedData.Name = "label_loadedData";
            this.label_loadedData.Size = new System.Drawing.Size(99, 16);
            this.label_loadedData.TabIndex = 14;
            this.label_loadedData.Text = "Loaded Project";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(396, 60);
            this.label4.Name = "label4";
            this.label4.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.label4.Size = new System.Drawing.Size(97, 16);
            this.label4.TabIndex = 20;
            this.label4.Text = ":Column to Tag";
            this.label4.Visible = false;
            // 
            // comboBox_commands
            // 
            this.comboBox_commands.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_commands.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_commands.FormattingEnabled = true;
            this.comboBox_commands.Items.AddRange(new object[] {
            "Tag Objects",
            "Data To Objects",
            "Insert Object",
            "Check Version",
            "Update All"});
            this.comboBox_commands.Location = new System.Drawing.Point(824, 618);
            this.comboBox_commands.Name = "comboBox_commands";
            this.comboBox_commands.Size = new System.Drawing.Size(120, 24);
            this.comboBox_commands.TabIndex = 21;
            this.comboBox_commands.DropDownClosed += new System.EventHandler(this.comboBox_commands_DropDownClosed);
            // 
            // comboBox_journalViewList
            // 
            this.comboBox_journalViewList.FormattingEnabled = true;
            this.comboBox_journalViewList.Location = new System.Drawing.Point(140, 10);
            this.comboBox_journalViewList.Name = "comboBox_journalViewList";
            this.comboBox_journalViewList.Size = new System.Drawing.Size(170, 24);
            this.comboBox_journalViewList.Sorted = true;
            this.comboBox_journalViewList.TabIndex = 22;
            this.comboBox_journalViewList.SelectedValueChanged += new System.EventHandler(this.comboBox_journalViewList_SelectedValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(22, 13);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(83, 16);
            this.label5.TabIndex = 23;
            this.label5.Text = "Journal View";
            // 
            // button_insertObject
            // 
            this.button_insertObject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_insertObject.Location = new System.Drawing.Point(824, 612);
            this.button_insertObject.Name = "button_insertObject";
            this.button_insertObject.Size = new System.Drawing.Size(124, 40);
            this.button_insertObject.TabIndex = 24;
            this.button_insertObject.Text = "...";
            this.button_insertObject.UseVisualStyleBackColor = true;
            this.button_insertObject.Click += new System.EventHandler(this.button_insertObject_Click);
            // 
            // progressBar_tagging
            // 
            this.progressBar_tagging.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar_tagging.Location = new System.Drawing.Point(15, 582);
            this.progressBar_tagging.Name = "progressBar_tagging";
            this.progressBar_tagging.Size = new System.Drawing.Size(931, 23);
            this.progressBar_tagging.TabIndex = 25;
            this.progressBar_tagging.Visible = false;
            // 
            // button_reload
            // 
            this.button_reload.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button_reload.BackgroundImage")));
            this.button_reload.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.button_reload.Location = new System.Drawing.Point(316, 8);
            this.button_reload.Name = "button_reload";
            this.button_reload.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.button_reload.Size = new System.Drawing.Size(32, 32);
            this.button_reload.TabIndex = 27;
            this.button_reload.TabStop = false;
            this.button_reload.UseVisualStyleBackColor = true;
            this.button_reload.Click += new System.EventHandler(this.button_reload_Click);
            // 
            // button_datatoObjects
            // 
            this.button_datatoObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_datatoObjects.Location = new System.Drawing.Point(551, 612);
            this.button_datatoObjects.Margin = new System.Windows.Forms.Padding(4);
            this.button_datatoObjects.Name = "button_datatoObjects";
            this.button_datatoObjects.Size = new System.Drawing.Size(124, 40);
            this.button_datatoObjects.TabIndex = 28;
            this.button_datatoObjects.Text = "Data To Objects";
            this.button_datatoObjects.UseVisualStyleBackColor = true;
            this.button_datatoObjects.Visible = false;
            this.button_datatoObjects.Click += new System.EventHandler(this.button_datatoObjects_Click);
            // 
            // label_leftbottom_message
            // 
            this.label_leftbottom_message.AutoSize = true;
            this.label_leftbottom_message.Location = new System.Drawing.Point(12, 653);
            this.label_leftbottom_message.Name = "label_leftbottom_message";
            this.label_leftbottom_message.Size = new System.Drawing.Size(0, 16);
            this.label_leftbottom_message.TabIndex = 29;
            // 
            // buttonIsolateObjects
            // 
            this.buttonIsolateObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonIsolateObjects.Location = new System.Drawing.Point(10, 612);
            this.buttonIsolateObjects.Margin = new System.Windows.Forms.Padding(4);
            this.buttonIsolateObjects.Name = "buttonIsolateObjects";
            this.buttonIsolateObjects.Size = new System.Drawing.Size(124, 40);
            this.buttonIsolateObjects.TabIndex = 30;
            this.buttonIsolateObjects.Text = "Isolate Objects";
            this.buttonIsolateObjects.UseVisualStyleBackColor = true;
            this.buttonIsolateObjects.Click += new System.EventHandler(this.buttonIsolateObjects_Click);
            // 
            // button_tagTransfer
            // 
            this.button_tagTransfer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_tagTransfer.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.button_tagTransfer.Location = new System.Drawing.Point(580, 612);
            this.button_tagTransfer.Margin = new System.Windows.Forms.Padding(4);
            this.button_tagTransfer.Name = "button_tagTransfer";
            this.button_tagTransfer.Size = new System.Drawing.Size(224, 40);
            this.button_tagTransfer.TabIndex = 31;
            this.button_tagTransfer.Text = "Tag+Transfer";
            this.button_tagTransfer.UseVisualStyleBackColor = false;
            this.button_tagTransfer.Click += new System.EventHandler(this.button_tagTransfer_Click);
            // 
            // PreviewCsv
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(962, 672);
            this.Controls.Add(this.button_tagTransfer);
            this.Controls.Add(this.buttonIsolateObjects);
            this.Controls.Add(this.buttonRealCancel);
            this.Controls.Add(this.label_leftbottom_message);
            this.Controls.Add(this.button_datatoObjects);
            this.Controls.Add(this.button_reload);
            this.Controls.Add(this.progressBar_tagging);
            this.Controls.Add(this.button_insertObject);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.comboBox_journalViewList);
            this.Controls.Add(this.comboBox_commands);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.button_update);
            this.Controls.Add(this.button_checkVersion);
            this.Controls.Add(this.button_loadFamily);
            this.Controls.Add(this.label_loadedData);
            this.Controls.Add(this.label_welcome);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox_projectList);
            this.Controls.Add(this.buttonShowObject);
            this.Controls.Add(this.label2_columnName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1_filter);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.gvCsvPreview);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "PreviewCsv";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Glasshouse - Journal";
            this.Activated += new System.EventHandler(this.PreviewCsv_Activated);
            this.Deactivate += new System.EventHandler(this.PreviewCsv_Deactivate);
            this.Load += new System.EventHandler(this.PreviewCsv_Load);
            this.ResizeEnd += new System.EventHandler(this.PreviewCsv_ResizeEnd);
            this.ResizeBegin += new System.EventHandler(this.PreviewCsv_ResizeBegin);
            this.Resize += new System.EventHandler(this.PreviewCsv_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.gvCsvPreview)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
