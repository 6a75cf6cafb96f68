/*
 * Opens a project file, swaps its loaded families for replacement .rfa files and writes global
 * parameter values taken from data rows. It then saves the file and exports every non-placeholder
 * sheet to DWG and to one combined PDF. Run drives the sequence: it stores the column list and the
 * family folder in fields and records the names of the families already in the project. Only then
 * does it run the family and parameter updates inside one transaction. That transaction is
 * committed before the save and before printing, because printing starts its own transaction.
 * FamilyOptionalLoader answers Revit's callbacks when a swap meets an existing family.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Windows;
using System.Collections;
using Autodesk.Revit.DB.Structure;
#endregion

namespace DataManagement.FamilyUpdater
{
    /// <summary>
    /// DataManagement FamilyUpdate
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Automatic)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class Command : IExternalCommand
    {
        string m_outputLocation = string.Empty;
        /// <summary>
        /// Folder holding the replacement .rfa files; Run sets it to the parent of the given file
        /// path before UpdateLinkedFamilies searches it.
        /// </summary>
        string m_rfaLocation = string.Empty;
        /// <summary>
        /// Names of the families present when Run opened the project. UpdateLinkedFamilies swaps a
        /// family only when its name, after any CSV mapping, is in this list, so the list must be
        /// filled first.
        /// </summary>
        List<string> m_loadedFamilyNames = new List<string>();
        /// <summary>
        /// Column order for the data rows; UpdateGlobalParameters pairs the name of column i with
        /// cell i of a row.
        /// </summary>
        List<DataColumn> m_columns = new List<DataColumn>();

        /// <summary>
        /// Running this as a Revit command does no work and reports Cancelled; the work is done
        /// through Run.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Result.Cancelled;
        }

        /// <summary>
        /// Opens the project at OutputPath, swaps families and sets global parameters in one
        /// transaction, saves, then exports sheets to DWG and prints them to one PDF. rvtPath is
        /// not used: the document opened is always OutputPath.
        /// </summary>
        public Result Run(Autodesk.Revit.ApplicationServices.Application application, string rvtPath, ref string message, string OutputPath, IEnumerable<DataRow> allRecordsForOutName, string rfaFileLocation, List<DataColumn> columns)
        {
            MessageManager.appendLogMessage("NA", "NA", "NA", "NA", string.Format("Open {0} ", OutputPath));

            m_outputLocation = OutputPath;
            m_columns = columns;
            
            // Only the folder of rfaFileLocation is kept; for example, C:\Fam\Door.rfa gives
            // C:\Fam, and every replacement file is searched for there.
            m_rfaLocation = Directory.GetParent(rfaFileLocation).FullName;

            if (!Directory.Exists(m_rfaLocation))
            {
                message = string.Format("Cannot find the rfa file location: {0}", m_rfaLocation);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                return Result.Failed;
            }
            Document doc = application.OpenDocumentFile(OutputPath);
            // A null document ends the run as Cancelled before any change is made.
            if (doc == null) return Result.Cancelled;

            // Family loads and global parameter edits need an open transaction; its name is just a
            // number derived from a fresh GUID.
            Transaction tx = new Transaction(doc, System.Guid.NewGuid().GetHashCode().ToString());
            tx.Start();

            // Read before any load, so the list holds only the project's original families.
            m_loadedFamilyNames = FamiliesLoaded(doc);

            Debug.WriteLine(string.Format("{0}\t  1", DateTime.Now.ToLongTimeString()));

            int errorCode = 0;
            // With no rows there is nothing to map, so the run fails here.
            if (allRecordsForOutName.Count() == 0)
            {
                message = string.Format("Can not read parameters data from jounral");
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                return Result.Failed;
            }
            if (allRecordsForOutName.Count() > 2)
            {
                message = string.Format("more than 1 row data found for one output from jounral, only the first row will be proceeded.");
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
            }
            // update families
            errorCode = UpdateLinkedFamilies(doc, allRecordsForOutName.Last(), allRecordsForOutName.FirstOrDefault());
            if (errorCode != 0)
            {
                message = string.Format("UpdateLinkedFamilies error. Error code: {0}", errorCode);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
            }

            // update Global Parameters
            int updateCount = UpdateGlobalParameters(doc, allRecordsForOutName.FirstOrDefault() );
            if (updateCount <= 0)
            {
                message = string.Format("No GlobalParameter updated. Error code: {0}", updateCount);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_ignoredStr, "NA", message);
            }
            else
            {
                message = string.Format("{0} Global Parameters updated. ", updateCount);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", message);
            }

            // Committing here closes the transaction before the save, and before PrintSheetsPDF
            // starts a new one, which Revit does not allow while another is open.
            if (TransactionStatus.Committed == tx.Commit())
            {
                message = string.Format("transaction committed.");
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
            }

            doc.Save();

            // Export and print errors are logged, and the run still reports Succeeded because the
            // changes were already saved.
            try
            {
                int sheetCount = ExportSheets(doc);

                PrintSheetsPDF(doc);

                message = string.Format("{0} sheets exported to DWG.", sheetCount);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", message);
            }
            catch(Exception ex)
            {
                message = string.Format("{0} Error happened during exporting sheets to DWG.", ex.Message);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
            }

            doc.Close();

            return Result.Succeeded;
        }

        /// <summary>
        /// Looks up a predefined DWG export setup by exact, case-sensitive name and exports that
        /// one view to the document's own folder, named after the document. Returns false when no
        /// setup has that name or when the export reports failure.
        /// </summary>
        public bool ExportDWG(Document document, Autodesk.Revit.DB.View view, string setupName)
        {
            bool exported = false;
            IList<string> predefinedSetupNames = DWGExportOptions.GetPredefinedSetupNames(document);
            foreach (string name in predefinedSetupNames)
            {
                if (name.CompareTo(setupName) == 0)
                {
                    DWGExportOptions options = DWGExportOptions.GetPredefinedOptions(document, name);
                    ICollection<Autodesk.Revit.DB.ElementId> ids = new List<Autodesk.Revit.DB.ElementId>();
                    ids.Add(view.Id);
                    exported = document.Export(Path.GetDirectoryName(document.PathName), Path.GetFileNameWithoutExtension(document.PathName), ids, options);
                    break;
                }
            }
            return exported;
        }

        /// <summary>
        /// Return the print setting in the project for given print setting name.
        /// </summary>
        /// <param name="strPrintSettingName">Expected print setting name</param>
        public Autodesk.Revit.DB.PrintSetting PrintSettingGet(string strPrintSettingName, Document doc)
        {
            ICollection<Autodesk.Revit.DB.ElementId> collPrintSettings = doc.GetPrintSettingIds();
            // If strPrintSettingName is empty, just return first one in the list.
            if (string.IsNullOrEmpty(strPrintSettingName))
            {
                // A null or empty name gives the first print setting id, so PrintSheetsPDF, which
                // passes null, gets whichever setting comes first.
                Autodesk.Revit.DB.ElementId elemId = collPrintSettings.FirstOrDefault();
                return doc.GetElement(elemId) as Autodesk.Revit.DB.PrintSetting;
            }
            else
            {
                foreach (Autodesk.Revit.DB.ElementId elemId in collPrintSettings)
                {
                    Autodesk.Revit.DB.PrintSetting printSetting = doc.GetElement(elemId) as Autodesk.Revit.DB.PrintSetting;
                    // The name match ignores case; when nothing matches, the loop ends and the
                    // method returns null.
                    if (0 == string.Compare(strPrintSettingName, printSetting.Name, true))
                    {
                        return printSetting;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// update global parameters.
        /// </summary>
        private int UpdateGlobalParameters(Document doc, DataRow dataRecord)
        {
            int updateCount = 0;
            // Cells are paired with m_columns by position, so a row whose cell count differs from
            // the column count is rejected with -1 before any change.
            if (m_columns.Count != dataRecord.ItemArray.Count())
            {
                return -1;
            }

            for (int i = 0; i < dataRecord.ItemArray.Count(); i++)
            {
                string columnName = m_columns[i].ColumnName;
                string columnValue = dataRecord.ItemArray[i].ToString();
                // A result of 0 counts as an update, -3 is passed over without logging, and any
                // other code is logged with the name and value. For example, five columns
                // returning 0, 0, -3, 0, -2 give 3 and one log line.
                int updateResult = Utils.UpdateGlobalParameter(doc, columnName, columnValue);
                if (updateResult == 0)
                {
                    updateCount++;
                }
                else if (updateResult == -3)
                {
                    continue;
                }
                else
                {
                    string errorMsg = string.Format(" UpdateGlobalParameter [name:value] [{0}:{1}]failed. Error code: {2}", columnName, columnValue, updateResult);
                    MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", errorMsg);
                }
            }

            return updateCount;
        }

        private int ExportSheets(Document doc)
        {
            int exportCount = 0;

            // Placeholder sheets are left out. An id with no element yields null through ?., and
            // null == false is false, so that id is dropped too.
            List<ElementId> sheetIdsArray = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(ViewSheet)).ToElementIds().Where(i => ((ViewSheet)doc.GetElement(i))?.IsPlaceholder == false).ToList();

            DWGExportOptions op = new DWGExportOptions();
            IList<string> predefinedSetupNames = DWGExportOptions.GetPredefinedSetupNames(doc);
            
            // When the configured setup name is not in the project, the selection form is shown
            // modally. The name is tested again afterwards, so the value ConfigureData holds after
            // the dialog decides which options are used.
            if (!predefinedSetupNames.Contains(ConfigureData.SelectedSetupName))
            {
                SelectExportOptionForm seform = new SelectExportOptionForm(predefinedSetupNames);
                seform.ShowDialog();
            }
            // A setup found in the project is used as it is, and the configuration is saved;
            // otherwise default options with merged views and shared coordinates are used.
            if (predefinedSetupNames.Contains(ConfigureData.SelectedSetupName))
            {
                op = DWGExportOptions.GetPredefinedOptions(doc, ConfigureData.SelectedSetupName);
                ConfigureData.SaveData();
            }
            else
            {
                op.MergedViews = true;
                op.SharedCoords = true;
            }

            // The output folder comes from the configured location and is created if it is absent.
            string exportPath = DataManagementUtils.GetLocalPath(ConfigureData.OutputFilesLocation);
            if(!Directory.Exists(exportPath))
            {
                Directory.CreateDirectory(exportPath);
            }

            // All sheets go out in one export call, using the project file name as the base name.
            bool isExp = doc.Export(exportPath, Path.GetFileNameWithoutExtension(doc.PathName), sheetIdsArray, op);
            Utils.ClearOutputFiles(exportPath);

            // The count is the number of sheets sent, or 0 when Export reports false.
            if (isExp)
            {
                exportCount = sheetIdsArray.Count();
            }
            return exportCount;
        }

        /// <summary>
        /// Prints every non-placeholder sheet to a single file through the chosen driver, using the
        /// project's first print setting. Returns -1 when the project has no print setting,
        /// otherwise 0, even when printing throws.
        /// </summary>
        private int PrintSheetsPDF(Document doc)
        {
            int exportCount = 0;

            List<ElementId> sheetIdsArray = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(ViewSheet)).ToElementIds().Where(i => ((ViewSheet)doc.GetElement(i))?.IsPlaceholder == false).ToList();
            // These sheets form the ViewSet that becomes the print selection.
            var allViewSheets = (new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(ViewSheet)).Where(i => !((ViewSheet)i).IsPlaceholder)).Cast<ViewSheet>().ToList<ViewSheet>();
            ViewSet viewSet = new ViewSet();
            foreach (ViewSheet viewSheet in allViewSheets)
            {
                viewSet.Insert(viewSheet);
            }

            // Set to use specific print driver for print to file operation.
            PrintManager printManager = doc.PrintManager;
            string printDriverName = "Microsoft Print to PDF";
            // A configured printer name overrides the default driver name.
            if (!string.IsNullOrEmpty(ConfigureData.SelectedPrinter))
            {
                printDriverName = ConfigureData.SelectedPrinter;
            }
            printManager.SelectNewPrintDriver(printDriverName);


            PrintSetting printSetting = PrintSettingGet(null,doc);
            // Without any print setting nothing is printed and no transaction is started.
            if (printSetting == null)
            {
                return -1;
            }
            using (Transaction t = new Transaction(doc))
            {
                // Changing the print setup and the view sheet set changes the document, so it
                // needs its own transaction.
                t.Start("Modify printer settings then print to PDF");

                // set current printset.
                printManager.PrintSetup.CurrentPrintSetting = printSetting;

                // Sheets as [PrintRange]
                printManager.PrintRange = Autodesk.Revit.DB.PrintRange.Select;

                // Get ViewSheetSetting for current manager,
                ViewSheetSetting vsSetting = printManager.ViewSheetSetting;
                IViewSheetSet viewSheetSet = vsSetting.CurrentViewSheetSet;
                viewSheetSet.Views = viewSet;
                // The assigned views are kept by saving the set: a stored set is saved in place,
                // while an in-session set is saved under a fixed new name.
                if (viewSheetSet is ViewSheetSet)
                {
                    vsSetting.Save();
                }
                else if (viewSheetSet is InSessionViewSheetSet)
                {
                    vsSetting.SaveAs("NewSetName");
                }

                // Print to file and print to a combined file.
                printManager.PrintToFile = true;
                // Combined output puts all sheets into one PDF instead of one file per sheet.
                printManager.CombinedFile = true;

                // Setup locations and file names for print to file operation.
                string currentPrintFileName = Path.GetFileNameWithoutExtension(doc.PathName);
                // The PDF path is the user's Documents folder plus the project name, for example
                // C:\Users\x\Documents\Tower.pdf for Tower.rvt.
                string userPrintFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                string currentPrintFileNameFullPath = Path.Combine(userPrintFolder, currentPrintFileName + ".pdf");
                printManager.PrintToFileName = currentPrintFileNameFullPath;

                // Delete print file if existed.
                if(System.IO.File.Exists(currentPrintFileNameFullPath)) System.IO.File.Delete(currentPrintFileNameFullPath);

                // If SubmitPrint throws, the rollback discards the print setup changes made in
                // this transaction.
                try
                {
                    printManager.SubmitPrint();
                    t.Commit();
                }
                catch (Exception ex)
                {
                    t.RollBack();
                }
            }



            return exportCount;
        }

        /// <summary>
        /// Collects the name of every Family element in the document; the as-cast check skips
        /// anything that is not a Family.
        /// </summary>
        private List<string> FamiliesLoaded(Document doc)
        {
            List<string> loadedFamilyNames = new List<string>();
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);
            ElementFilter elementFilter = new ElementClassFilter(typeof(Family));
            filteredElementCollector.WherePasses(elementFilter);
            foreach (Element element in filteredElementCollector)
            {
                Family family = element as Family;
                if (null == family)
                {
                    continue;
                }

                Debug.WriteLine(family.Name);
                loadedFamilyNames.Add(family.Name);
            }

            return loadedFamilyNames;
        }

        #region update linked families
        /// <summary>
        /// For each column, takes the family named in the old row and, if the project has it, loads
        /// the replacement file named in the new row over it, then gives it the new name. An
        /// optional CSV beside the journal file maps cell values through its ID column to Family,
        /// Category and Type. Errors in one column are logged and the loop goes on; the method
        /// returns 0.
        /// </summary>
        private int UpdateLinkedFamilies(
        Document doc,
        DataRow recordOrigin, DataRow recordNew
    )
        {
            bool needConvert = false;
            DataTable dtConvert = new DataTable();

            var fileSearchPattern = "*.rfa";
            DirectoryInfo dirInfo = new DirectoryInfo(m_rfaLocation);
            // The subfolder setting, used here and in the per-file lookup, decides whether nested
            // folders are searched. An empty folder is only noted; the loop still runs, and each
            // lookup then fails.
            FileInfo[] files = dirInfo.GetFiles(fileSearchPattern, ConfigureData.RfaSubfolderIncluded ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            if (files.Length == 0)
            {
                MessageManager.MessageBuff.AppendLine("No family file exists in folder.\n");
            }

            // The mapping CSV is looked for in the folder of the journal file.
            string csvPath = Path.Combine(Path.GetDirectoryName(ConfigureData.JournalFileNameFilePath), DataManagementUtils.TypedataCsvFileName);

            if (File.Exists(csvPath))
            {
                needConvert = true;
                // When the CSV exists, every cell of both rows is treated as an ID into it.
                dtConvert = Utils.GetDataTableFromCSVFile(csvPath, true);
            }

            try
            {
                // Replacement files are staged in a "temp" folder under the system temp path,
                // created if missing.
                string tempFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "temp");
                if (!System.IO.Directory.Exists(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "temp")))
                {
                    System.IO.Directory.CreateDirectory(tempFolderPath);
                }
                for (int index = 0; index < recordOrigin.ItemArray.Count(); ++index)
                {
                    try
                    {
                        string familyCategoryStr = string.Empty;
                        string familyTypeStr = string.Empty;
                        string originFamilyName = recordOrigin[index].ToString();
                        if (needConvert)
                        {
                            // Single quotes are doubled so DataTable.Select reads the value as one
                            // string literal; for example, O'Neil becomes ID = 'O''Neil'. An ID
                            // with no matching row keeps the cell text.
                            string filter = string.Format("{0} = '{1}'", "ID", originFamilyName.Replace("'", "''"));
                            DataRow drConvert = dtConvert.Select(filter).FirstOrDefault();
                            if (drConvert != null)
                            {
                                originFamilyName = drConvert["Family"].ToString();
                            }
                        }
                        // Families not in the project are skipped, so the new row never adds a
                        // family that was not already there.
                        if (!m_loadedFamilyNames.Contains(originFamilyName))
                        {
                            continue;
                        }
                        string newFamilyFileName = recordNew[index].ToString();
                        if (needConvert)
                        {
                            string filter = string.Format("{0} = '{1}'", "ID", newFamilyFileName.Replace("'", "''"));
                            DataRow drConvert = dtConvert.Select(filter).FirstOrDefault();
                            if (drConvert != null)
                            {
                                if ((dtConvert.Columns.Contains("Family")))
                                {
                                    newFamilyFileName = drConvert["Family"].ToString();
                                }
                                if ((dtConvert.Columns.Contains("Category")))
                                {
                                    familyCategoryStr = drConvert["Category"].ToString();
                                }
                                if ((dtConvert.Columns.Contains("Type")))
                                {
                                    familyTypeStr = drConvert["Type"].ToString();
                                }

                            }
                        }

                        // The replacement file must be named after the new name plus .rfa; when
                        // subfolders are searched, the first match returned is used.
                        FileInfo foundFileinfo = dirInfo.GetFiles(newFamilyFileName + ".rfa", ConfigureData.RfaSubfolderIncluded ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).FirstOrDefault();
                        if (foundFileinfo == null || !File.Exists(foundFileinfo.FullName))
                        {
                            string fileNotExistMsg = string.Format("No such family file [{0}] exists in folder: {1}.\n", (newFamilyFileName + ".rfa"), dirInfo.FullName);
                            MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_ignoredStr, "NA", fileNotExistMsg);
                            continue;
                        }

                        string pathName = Path.Combine(tempFolderPath, originFamilyName + ".rfa");
                        // The replacement is copied under the old family's file name because Revit
                        // names a loaded family after its file. The load therefore meets the
                        // existing family and goes through FamilyOptionalLoader, and the rename
                        // below applies the new name. For example, Door-B.rfa becomes
                        // temp\Door-A.rfa, reloads over Door-A, and is then renamed Door-B.
                        System.IO.File.Copy(foundFileinfo.FullName, pathName, true);

                        // reload family
                        string msg = string.Empty;
                        FamilyOptionalLoader opt = new FamilyOptionalLoader();
                        // Without a Type from the CSV the whole family, with all its types, is
                        // loaded; with a Type, only that type is loaded.
                        if (!needConvert || string.IsNullOrEmpty(familyTypeStr))
                        {
                            Family loadedfamily;
                            if (doc.LoadFamily(pathName, opt, out loadedfamily))
                            {
                                msg = newFamilyFileName + " was reloaded with all types!";
                            }

                            // Success here depends on the out family, not on the return value. The
                            // category comparison ignores case and only adds a note to the success
                            // message.
                            if (null != loadedfamily)
                            {
                                loadedfamily.Name = newFamilyFileName;

                                msg = string.Format("family: {0} is loaded", newFamilyFileName);
                                if (!String.IsNullOrEmpty(familyCategoryStr))
                                {
                                    if (null != loadedfamily.FamilyCategory && 0 != string.Compare(loadedfamily.FamilyCategory.Name, familyCategoryStr, true))
                                    {
                                        msg += string.Format(" but not the expected category {1}", newFamilyFileName, familyCategoryStr);
                                    }
                                }
                                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", msg);
                            }
                            else
                            {
                                msg = string.Format("loading family: {0} failed", newFamilyFileName);
                                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", msg);
                                
                            }

                        }
                        else if (needConvert && !string.IsNullOrEmpty(familyTypeStr))
                        {
                            //overwrite the family type
                            FamilySymbol familySymbol;
                            // Both a true result and a non-null symbol are required; the family
                            // owning the loaded type is then renamed, as in the whole-family case.
                            if (doc.LoadFamilySymbol(pathName, familyTypeStr, opt, out familySymbol) && null != familySymbol)
                            {

                                familySymbol.Family.Name = newFamilyFileName;
                                msg = string.Format("family: {0}, type: {1} is loaded", newFamilyFileName, familyTypeStr);
                                if (!String.IsNullOrEmpty(familyCategoryStr))
                                {
                                    if (null != familySymbol.Family.FamilyCategory && 0 != string.Compare(familySymbol.Family.FamilyCategory.Name, familyCategoryStr, true))
                                    {
                                        msg += string.Format(" but the category: {0} is not the expected category: {1}", familySymbol.Family.FamilyCategory.Name, familyCategoryStr);
                                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", msg);
                                    }
                                }

                                
                            }
                            else
                            {
                                msg = string.Format("loading family: {0}, type: {1} failed", newFamilyFileName, familyTypeStr);
                                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", msg);
                                
                            }
                        }

                        

                    }
                    catch (Exception ex)
                    {
                        // An error in one column is logged as ignored, and the next column is
                        // tried.
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_ignoredStr, "NA", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-column loop, such as creating the temp folder, end the
                // scan, but the method still returns 0.
                System.Diagnostics.Debug.WriteLine(ex.Message);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_ignoredStr, "NA", ex.Message);
            }
            return 0;
        }
        #endregion
    }

    /// <summary>
    /// Answers Revit's callbacks when a loaded file matches a family that is already in the
    /// project.
    /// </summary>
    public class FamilyOptionalLoader : IFamilyLoadOptions
    {
        public bool OnFamilyFound(
          bool familyInUse,
          out bool overwriteParameterValues)
        {
            // A family placed in the model is reloaded, and its parameter values are overwritten
            // from the file. For an unplaced family the method returns false, which leaves the
            // existing family as it is.
            if (familyInUse)
            {
                overwriteParameterValues = true;
                return true;
            }
            else
            {
                Debug.WriteLine("The family is not in use.");
                overwriteParameterValues = false;
                return false;
            }
        }

        public bool OnSharedFamilyFound(
          Family sharedFamily,
          bool familyInUse,
          out FamilySource source,
          out bool overwriteParameterValues)
        {
            // The project's copy of a shared nested family is always kept. Its parameter values
            // are overwritten only when the shared family is not in use.
            if (!familyInUse)
            {
                source = FamilySource.Project;
                overwriteParameterValues = true;
                return true;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("The shared family is in use.");
                source = FamilySource.Project;
                overwriteParameterValues = false;
                return true;
            }
        }
    }


}
