/*
 * Copies Revit template files once for each output name listed in a CSV table, and has each copy
 * updated with that table's parameter values. SetPath stores the input path, output folder, CSV
 * file name and material file in static fields that Run_new, ProcessInputFiles and
 * CountRecordNumber read later, so it has to be called first. ProcessInputFiles loads the CSV into
 * the shared csvDataTable and matches each .rfa or .rvt file to its rows by the skeleton file name
 * column. It copies the file per distinct output name and passes .rvt copies to
 * FamilyUpdater.Command. Outcomes go to MessageManager's log, not to the caller as exceptions.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using DataManagement.Extensions;
using Library;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Policy;
using Toolkit.Utility;
using Autodesk.Revit.DB.Visual;
using System.Windows.Forms;
using DataManagement.FamilyUpdater;
using Document = Autodesk.Revit.DB.Document;
using MessageBox = System.Windows.Forms.MessageBox;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.Macros;
using static DataManagement.DataManagementForm;

namespace DataManagement
{
    /// <summary>
    /// Every member is static, so a loaded table and paths stay in the fields from one run to the
    /// next until they are replaced.
    /// </summary>
    public class ImportManager
    {
        public static SortableBindingList<SharedPara> sharedParameters = new SortableBindingList<SharedPara>();

        public static Hashtable SharedParametersTable = new Hashtable();
        public static List<String> ColumnsRevitNames = new List<String>();
        public static DataTable csvDataTable = new DataTable();
        public static bool isUpdate = false;
        private static Autodesk.Revit.ApplicationServices.Application m_app;
        private static string m_inputFilePath;
        private static string m_outputLocation;
        private static string m_csvFileName;
        private static string m_materialFilePath;
        /// <summary>
        /// Swaps in new empty collections instead of clearing the old ones, so any code still
        /// holding an old instance keeps its contents. ColumnsRevitNames and the path fields are
        /// left untouched.
        /// </summary>
        public static void ClearData() 
        {
            sharedParameters = new SortableBindingList<SharedPara>();

            SharedParametersTable = new Hashtable();
            csvDataTable = new DataTable();

            isUpdate = false;
        }

        /// <summary>
        /// Maps each CSV column through property_sets.GetRPNbyGLPN in column order, so list index i
        /// matches column index i. Whatever the lookup returns for an unmapped column is added
        /// unchanged.
        /// </summary>
        private static List<string> GetRevitNamesFromColumnNames()
        {
            List<string> revitColumns = new List<string>();
            for (int i = 0; i < csvDataTable.Columns.Count; i++)
            {
                string revitPara = DataManagementUtils.property_sets.GetRPNbyGLPN(csvDataTable.Columns[i].ColumnName);

                revitColumns.Add(revitPara);
            }
            return revitColumns;
        }

        /// <summary>
        /// Always returns true. A failure is only written to the log, and recordCount keeps whatever value
        /// ProcessInputFiles set before it threw.
        /// </summary>
        public static Boolean Run_new(Autodesk.Revit.ApplicationServices.Application application, out int recordCount)
        {
            // Stored so that the .rfa branch of ProcessInputFiles can open documents through it.
            m_app = application;
            recordCount = 0;
            // m_csvFileName comes from SetPath; if SetPath was not called, the name in this header
            // is blank.
            MessageManager.MessageBuff.AppendLine(string.Format("\nlog messages for {0} start ...... \n", m_csvFileName));

            // Anything ProcessInputFiles throws, such as a failed CSV load or a missing input
            // folder, is logged as two entries: the message and then the stack trace.
            try
            {
                ProcessInputFiles(application, out recordCount);
            }
            catch (Exception ex)
            {
                MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", ex.Message);
                MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", ex.StackTrace);
            }

            return true;
        }

        public static void SetPath(string inputPath, string outputLocation, string csvFileName, string materialFilePath = "")
        {
            m_inputFilePath = inputPath;
            m_outputLocation = outputLocation;
            m_materialFilePath = materialFilePath;
            m_csvFileName = csvFileName;
        }

        /// <summary>
        /// Builds, for each type name in the rows, a table from Revit parameter name to cell text,
        /// and applies all of them to doc in one transaction through
        /// FamilyParameterAssigner.AddParameters. On success it commits, regenerates and saves.
        /// Exceptions from those steps are swallowed, and the finally block closes doc, so the
        /// caller must not use doc after this returns. If LoadParametersFromFile fails, the method
        /// returns before the transaction starts and doc stays open.
        /// </summary>
        static bool Process_rfa(Autodesk.Revit.ApplicationServices.Application app, Document doc, IEnumerable<DataRow> allRecordsForOutName, ref int recordCount)
        {
            FamilyParameterAssigner familyParaAssigner = new FamilyParameterAssigner(app, doc, m_inputFilePath, m_csvFileName);
            familyParaAssigner.m_parameterValues.Clear();
            bool ret = familyParaAssigner.LoadParametersFromFile();
            if (!ret)
            {
                MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", "Failed to load parameters from property files.\n");
                return false;
            }
            foreach (DataRow r in allRecordsForOutName)
            {
                // `as string` turns DBNull into null, so rows with no type name are skipped.
                string name = r[DataManagementUtils.TypeHeader] as string;

                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                // Only the first row for a type name is used; later rows with the same name are
                // logged and dropped.
                if (familyParaAssigner.m_parameterValues.Contains(name))
                {
                    MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", name + " is duplicated for one output file outputName .\n");
                    continue;
                }
                Hashtable para_values = new Hashtable();
                // Cells are paired with csvDataTable's columns by index, so the rows must come
                // from csvDataTable itself.
                for (int i = 0; i < r.ItemArray.Count(); i++)
                {
                    string columnName = csvDataTable.Columns[i].ColumnName;

                    // The BIM object name column is compared case-sensitively, while the type and
                    // skeleton columns ignore case.
                    if (string.Compare(columnName, DataManagementUtils.BIMObjectName) == 0 || string.Compare(columnName, DataManagementUtils.TypeHeader, true) == 0 || (string.Compare(columnName, DataManagementUtils.SkeletonFileName, true) == 0))
                    {
                        continue;
                    }

                    string derivativeParameter = DataManagementUtils.property_sets.GetRPNbyGLPN(columnName);

                    if (string.IsNullOrEmpty(derivativeParameter)) continue;

                    // Hashtable.Add throws if two columns map to the same Revit name.
                    para_values.Add(derivativeParameter, r[i] as string);
                }
                familyParaAssigner.m_parameterValues.Add(name, para_values);
            }
            // The transaction is named with the hash code of a fresh GUID, so each run gets an
            // arbitrary name.
            Transaction transaction = new Transaction(doc, Guid.NewGuid().GetHashCode().ToString());
            transaction.Start();
            ret = familyParaAssigner.AddParameters();
            try
            {
                if (ret)
                {
                    transaction.Commit();

                    doc.Regenerate();

                    doc.Save();
                }
                else
                {
                    // When AddParameters fails, nothing is saved and recordCount is set to 0 for the
                    // caller.
                    transaction.RollBack();
                    recordCount = 0;
                    return false;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                doc.Close();
            }

            return true;
        }

        static bool ProcessInputFiles(Autodesk.Revit.ApplicationServices.Application application, out int recordCount)
        {
            recordCount = 0;

            bool requireRead = ApplicationSharedInfo.parameterValueList.Count == 0;

            csvDataTable = Utils.GetDataTableFromCSVFile(m_csvFileName, requireRead);

            string inputFilePath = m_inputFilePath;
            // If the input path is not a folder, for example a single template file, its parent
            // folder is searched instead. Every .rfa and .rvt file beside that file is then
            // processed, not only the chosen one.
            if (!Directory.Exists(m_inputFilePath))
            {
                inputFilePath = Directory.GetParent(m_inputFilePath).FullName;
            }

            // The run goes on after this log entry; GetFiles below then throws
            // DirectoryNotFoundException, which Run_new catches and logs.
            if (!Directory.Exists(inputFilePath))
            {
                MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", string.Format("The folder [{0}] doesn't exist.\n", inputFilePath));
            }

            DirectoryInfo root = new DirectoryInfo(inputFilePath);
            // Only .rfa and .rvt files are taken, with a case-sensitive check on the extension.
            // ConfigureData decides whether subfolders are searched.
            var familyFileInfos = root.GetFiles("*.*", ConfigureData.TemplateSubfolderIncluded ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Where(s => s.FullName.EndsWith(".rfa") || s.FullName.EndsWith(".rvt")).ToList();

            // With no files the loop does nothing, and the closing "0 records updated" line is
            // still written.
            if (familyFileInfos.Count == 0)
            {
                MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", string.Format("No family file exists in folder  [{0}] \n", inputFilePath));
            }

            foreach (var fileInfo in familyFileInfos)
            {
                try
                {
                    // A DataTable.Select filter that matches the skeleton column against the file
                    // name with or without its extension. Single quotes are doubled to escape them
                    // inside the filter literal: "Door's.rfa" becomes 'Door''s' or 'Door''s.rfa'.
                    string condition = string.Format("{0} = '{1}' or {0} = '{2}'", DataManagementUtils.SkeletonFileName, Path.GetFileNameWithoutExtension(fileInfo.Name).Replace("'", "''"), fileInfo.Name.Replace("'", "''"));
                    var allRecordsForCurrentFamilyFile = csvDataTable.Select(condition);
                    if (allRecordsForCurrentFamilyFile.Length == 0)
                    {
                        MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", "Family file: \"" + fileInfo.FullName + "\" is not in the entry records file. Can not add parameters to it.\n");
                        continue;
                    }
                    if (fileInfo.IsReadOnly)
                    {
                        MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", "Family file: \"" + fileInfo.FullName + "\" is read only. Can not add parameters to it.\n");
                        continue;
                    }

                    List<string> outputNames = new List<string>();
                    foreach (DataRow r in allRecordsForCurrentFamilyFile)
                    {
                        // Advances once for every matched row, including rows skipped below. When
                        // a handler is attached, it is raised with the shared dmEventArgs to
                        // report progress.
                        dmEventArgs.Current++;
                        if(dmProcessEventHandler != null)
                        {
                            dmProcessEventHandler(null, dmEventArgs);
                        }
                        string outputName = r[DataManagementUtils.BIMObjectName] as string;
                        // Duplicate checking here is case-sensitive. Names that differ only in
                        // case both get through, but the comparison below groups them together.
                        if (outputNames.Contains(outputName))
                        {
                            continue;
                        }
                        outputNames.Add(outputName);

                        if (string.IsNullOrEmpty(outputName))
                        {
                            MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", "Value: \"" + DataManagementUtils.BIMObjectName + " is null or empty.\n");
                            continue;
                        }

                        // Rejects names with characters not allowed in Windows file names. Because
                        // '\' and '/' are among them, an output name cannot point into a
                        // subfolder.
                        if (string.IsNullOrEmpty(outputName) || outputName == "" || outputName.IndexOfAny(new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) != -1)
                        {
                            MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", "The BimObjectName (file name) in the excel is invalid:\n\"" + outputName + "\" contains the illegal character  of \"\\/:*?\"<>|\"! ");
                            continue;
                        }

                        string lpath = fileInfo.FullName;
                        string extension = Path.GetExtension(fileInfo.Name);

                        // The output path is the local output folder, then the name, then the
                        // source extension: with output "Out", name "Door_A" and source ".rvt",
                        // the result is Out\Door_A.rvt. The copy overwrites any existing file of
                        // that name.
                        string tpath = Path.Combine(DataManagementUtils.GetLocalPath(m_outputLocation), outputName) + extension;
                        string outFolder = Path.GetDirectoryName(tpath);
                        if (!Directory.Exists(outFolder))
                        {
                            Directory.CreateDirectory(outFolder);
                        }
                        File.Copy(lpath, tpath, true);

                        if (!File.Exists(tpath))
                        {
                            MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", "Failed to create output file: \"" + DataManagementUtils.BIMObjectName + "\n");
                            continue;
                        }

                        // Gathers every record with this output name, ignoring case. A DBNull name
                        // makes the (string) cast throw; the per-file catch logs it and stops this
                        // file.
                        List<DataRow> allRecordsForOutName = allRecordsForCurrentFamilyFile.Where(row => string.Compare((string)row[DataManagementUtils.BIMObjectName], outputName, true) == 0).ToList();

                        if (allRecordsForOutName.Count > 0)
                        {
                            // csvDataTable.Rows[0] gets special handling. If the group's first
                            // record has the same second-column value as row 0 (ignoring case),
                            // the group is skipped. Otherwise row 0 is added to the end of the
                            // group before it is passed on.
                            if (string.Compare(allRecordsForOutName[0].ItemArray[1].ToString(), csvDataTable.Rows[0].ItemArray[1].ToString(), true) == 0)
                            {
                                continue;
                            }

                            allRecordsForOutName.Add(csvDataTable.Rows[0]);

                        }
                        bool result = false;
                        // RVT FILES
                        if (string.Compare(extension, ".rvt", true) == 0)
                        {
                            string originalPath = String.Empty;
                            // Run gets the source and output paths, the grouped records, the
                            // material file and every CSV column. originalPath is passed by
                            // reference and starts out empty.
                            FamilyUpdater.Command command = new FamilyUpdater.Command();
                            MessageManager.appendLogMessage("NA", "NA", "NA", "NA", "FamilyUpdater start...");
                            Result res = command.Run(application, lpath, ref originalPath, tpath, allRecordsForOutName, m_materialFilePath, csvDataTable.Columns.Cast<DataColumn>().ToList());
                            result = res == Result.Succeeded;
                            MessageManager.appendLogMessage("NA", "NA", "NA", "NA", "Result: " + res.ToString());

                            if (result)
                            {
                                // recordCount counts records, including the added row 0, and only for .rvt
                                // runs that succeed.
                                recordCount += allRecordsForOutName.Count();
                            }
                        }
                        // RFA FILES
                        else
                        {
                            // The .rfa copy is opened but never edited, so result stays false and
                            // the run is logged as a failure; the copy is closed unsaved.
                            Document familyDoc = m_app.OpenDocumentFile(tpath);

                            if (!familyDoc.IsFamilyDocument)
                            {
                                MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", tpath + ": is not a family document.");
                            }
                            else
                            {
                                MessageManager.appendLogMessage("NA", "NA", MessageManager.s_ignoredStr, "NA", tpath + ": .rfa file ignored for now.");
                            }
                            familyDoc.Close(false);
                        }

                        if (result)
                        {
                            MessageManager.appendLogMessage("NA", "NA", MessageManager.s_succeededStr, "NA", tpath + ": saved.");

                        }
                        else
                        {
                            MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", "Failed to add parameters to " + lpath + ".\n");
                        }
                    }
                    // Logged as succeeded for every file that reaches this point, even if each of
                    // its outputs failed.
                    MessageManager.appendLogMessage("NA", "NA", MessageManager.s_succeededStr, "NA", fileInfo.Name + ": done.");
                }
                catch (Exception ex)
                {
                    // An exception ends the rest of this file's output names, but the loop goes on
                    // with the next file.
                    MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", ex.Message + ex.StackTrace);
                    MessageManager.appendLogMessage("NA", "NA", MessageManager.s_failedStr, "NA", fileInfo.Name);
                }
            }

            // The total counts only records from successful .rvt runs.
            MessageManager.appendLogMessage("NA", "NA", MessageManager.s_succeededStr, "NA", string.Format("{0} records updated", recordCount) + ".\n");

            return true;
        }
        /// <summary>
        /// Counts the CSV rows that match .rfa and .rvt files in the top folder only. It does not
        /// use TemplateSubfolderIncluded, the read-only check or output name validation, so the
        /// count can differ from what ProcessInputFiles handles. It also reloads csvDataTable as a
        /// side effect.
        /// </summary>
        public static int CountRecordNumber(Autodesk.Revit.ApplicationServices.Application app)
        {
            int recordCount = 0;

            bool requireRead = ApplicationSharedInfo.parameterValueList.Count == 0;

            csvDataTable = Utils.GetDataTableFromCSVFile(m_csvFileName, requireRead);

            // As in ProcessInputFiles, an input path that is a template file counts its folder.
            DirectoryInfo root = new DirectoryInfo(Directory.Exists(m_inputFilePath) ? m_inputFilePath : Directory.GetParent(m_inputFilePath).FullName);

            FileInfo[] rfaFileInfos = root.GetFiles("*.rfa", SearchOption.TopDirectoryOnly);
            FileInfo[] rvtFileInfos = root.GetFiles("*.rvt", SearchOption.TopDirectoryOnly);

            foreach (var fileInfo in Enumerable.Concat<FileInfo>(rfaFileInfos, rvtFileInfos))
            {
                string condition = string.Format("{0} = '{1}' or {0} = '{2}'", DataManagementUtils.SkeletonFileName, Path.GetFileNameWithoutExtension(fileInfo.Name).Replace("'", "''"), fileInfo.Name.Replace("'", "''"));
                DataRow[] allRecordsForCurrentFamilyFile = csvDataTable.Select(condition);
                recordCount += allRecordsForCurrentFamilyFile.Length;
            }

            return recordCount;
        }
    }
}
