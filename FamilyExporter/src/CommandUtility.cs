/*
 * Exports the active Revit document to XML and imports change records from XML back into element
 * parameters. Export builds an InstanceExporter, either once for a single file or once per
 * category; the per-category path brackets the category files with Export_start.xml and
 * Export_finish.xml and zips the folder into a .ghzip. Import reads a change or link XML into a
 * list, checks out the referenced elements when the model is workshared, and writes every value
 * inside one transaction group. Progress travels two ways: exporter events are relayed through
 * ProgressInit and ProgressChanged, while the import loops call importRequestHandlerInit and
 * importRequestHandler directly, so both must be assigned before an import. Static flags and
 * marker files under Documents are shared by every instance in the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using System.Runtime.InteropServices;
using MessageBoxResult = System.Windows.MessageBoxResult;
using System.Text.RegularExpressions;
using System.IO.Compression;
using static FamilyExporter.CommandUtility;


namespace FamilyExporter
{
    /// <summary>
    /// Store the command data
    /// </summary>
    public class CommandUtility
    {
        #region new core define

        /// <summary>
        /// Set only by the ExternalCommandData constructor; the Document constructor leaves it
        /// null, and nothing else in this class reads it.
        /// </summary>
        public Autodesk.Revit.UI.UIApplication m_application;
        /// <summary>
        /// Null when the command runs with no active UI document. Every export and import method
        /// dereferences it without a check, so callers must not use an instance built without a
        /// document.
        /// </summary>
        public Autodesk.Revit.DB.Document m_document;
        /// <summary>
        /// Holds the most recently created exporter. Each export call replaces it, and the
        /// per-category export replaces it once per category, so IsStop and XmlExporter always
        /// reach the latest one.
        /// </summary>
        private InstanceExporter m_xmlExporter = null;

        /// <summary>
        /// Shared by every instance in the process. In this class only IsExportImportUploadRunning
        /// reads the running flags, and it is also the only place that writes IsUploadRunning and
        /// IsCanceled.
        /// </summary>
        public static bool IsNew = false;
        public static bool IsCanceled = false;
        public static bool IsExported = false;
        public static bool IsImportRunning = false;
        public static bool IsExportRunning = false;
        public static bool IsUploadRunning = false;
        /// <summary>
        /// Joined to a file name by plain string concatenation in CheckAndDownloadConfigFiles, so
        /// the trailing slash must stay.
        /// </summary>
        public const string DownloadLocation = "https://sharedfiles.example/RevitPlugInDefaultFiles/";
        public const string DefaultSyncProperties = "DefaultSyncProperties.csv";
        /// <summary>
        /// EnableImportProgressBar and multiXML name marker files; their presence, not their
        /// contents, switches a mode on.
        /// </summary>
        public const string EnableImportProgressBar = "EnableImportProgressBar.dat";
        public const string GlasshouseRevitCategoriesForExport = "GlasshouseRevitCategoriesForExport.csv";
        public const string multiXML = "multiXML.dat";
        public const string not_suppressFailures = "not_suppressFailures.dat";
        /// <summary>
        /// Only the files listed here are downloaded; marker files such as multiXML or
        /// EnableImportProgressBar are never fetched and must be placed in the folder by other
        /// means.
        /// </summary>
        public static string[] RequiredFiles = new string[] { DefaultSyncProperties, GlasshouseRevitCategoriesForExport };
        /// <summary>
        /// When null, SetValues uses the XML property names unchanged. Being static, a mapping set
        /// for one document stays in force for every later import in the process.
        /// </summary>
        public static GlassHouseClient.Property_setsWrapper property_sets = null;
        /// <summary>
        /// Overwritten for each category in OutPutXmlFiles, so afterwards it holds the last
        /// category processed, or the one at which a stop happened.
        /// </summary>
        public static string current_category_name = null;
        /// <summary>
        /// Called only when s_importProgressBar is true. importRequestHandlerInit, below, is called
        /// unconditionally at the start of each import; if it is null the call throws inside the
        /// try, and the import reports "Update failed" and returns false.
        /// </summary>
        public EventHandler<CustomEventArgs> importRequestHandler;
        public EventHandler<CustomEventArgs> importRequestHandlerInit;

        private static string s_assemblyLocation = typeof(CommandUtility).Assembly.Location;
        private const string categoryList = "Areas,Casework,Curtain Panels,Curtain Wall Mullions,Detail Items,Doors,Fire Alarm Devices,Generic Models,Mass,Rooms,Structural Columns,Structural Framing,Title Blocks,Walls,Windows";

        /// <summary>
        /// Returns null until LoadXmlFile has run and either the document settings or a change
        /// record supplied a value.
        /// </summary>
        public string GetLastChangeTime() { return m_lastChangeDateTimeStr; }


        /// <summary>
        /// Counts categories started by OutPutXmlFiles; after three categories it reads 3.
        /// GetCurrentCategoryIndex exposes it.
        /// </summary>
        private int m_currentCategoryIndex;

        private string m_lastChangeDateTimeStr = null;

        /// <summary>
        /// For use without a UI application. m_application stays null, so only the document is
        /// available.
        /// </summary>
        public CommandUtility(Autodesk.Revit.DB.Document revitDoc)
        {
            this.m_currentCategoryIndex = 0;
            this.m_application = null;
            this.m_document = revitDoc;
        }

        /// <summary>
        /// Takes the document from the active UI document, which may be null when no project is
        /// open.
        /// </summary>
        public CommandUtility(Autodesk.Revit.UI.ExternalCommandData commandData)
        {
            this.m_application = commandData.Application;
            this.m_document = m_application.ActiveUIDocument?.Document;
            this.m_currentCategoryIndex = 0;
        }

        /// <summary>
        /// Runs once per process, on the first use of the type. Missing setup files are fetched
        /// into Documents\Glasshouse, and existing ones are never refreshed.
        /// </summary>
        static CommandUtility()
        {
            CheckAndDownloadConfigFiles();
        }
        /// <summary>
        /// Public, so it can be called again after the static constructor.
        /// Directory.CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public static void CheckAndDownloadConfigFiles()
        {
            string gh_path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Glasshouse");
            Directory.CreateDirectory(gh_path);
            foreach (string name in RequiredFiles)
            {
                // Each file is tried on its own, so one failed download neither stops the others
                // nor breaks type initialisation.
                try
                {
                    string fullname = Path.Combine(gh_path, name);
                    if (!File.Exists(fullname))
                    {
                        // The URL is the base plus the file name, for example the base followed by
                        // DefaultSyncProperties.csv.
                        Utils.DownloadFile(DownloadLocation + name, fullname);
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(e.Message);
                }
            }
        }
        /// <summary>
        /// Returns every non-null category in the document settings, in enumeration order. The
        /// counter ii numbers only the debug lines, so skipped nulls leave no gap in the numbering.
        /// </summary>
        public List<Category> CollectCategoryInfo()
        {
            List<Category> selectedCategories = new List<Category>();
            int ii = 1;
            foreach (Category cate in m_document.Settings.Categories)
            {
                if (cate == null)
                {
                    System.Diagnostics.Debug.WriteLine("is null.");
                    continue;
                }
                // Each debug line has the form "1:  Walls" followed by spaces and the numeric
                // category id.
                System.Diagnostics.Debug.WriteLine(String.Concat(new string[]
                {
                                            ii++.ToString(), ":  ", cate.Name, "            ",
                                            cate.Id.Value.ToString()
                }));
                selectedCategories.Add(cate);
            }
            return selectedCategories;
        }

        /// <summary>
        /// Feature switches are driven only by whether a marker file exists in
        /// Documents\Glasshouse; the file's contents are never read.
        /// </summary>
        public static bool IsMultiXMLMode()
        {
            string sFlagPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Glasshouse", multiXML);
            return System.IO.File.Exists(sFlagPath);
        }
        /// <summary>
        /// Enabled by a file named suppressFailures.dat in the same folder.
        /// </summary>
        public static bool IsSuppressFailuresMode()
        {
            string sFlagPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Glasshouse", "suppressFailures.dat");
            return System.IO.File.Exists(sFlagPath);
        }

        /// <summary>
        /// Defaults to false, so the import progress callbacks stay off until
        /// IsImportProgressBarMode has been called and found the marker file.
        /// </summary>
        public static bool s_importProgressBar = false;
        public static bool IsImportProgressBarMode()
        {
            string sFlagPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Glasshouse", EnableImportProgressBar);
            // Cached statically because the import loops read s_importProgressBar instead of
            // calling this method, so it only takes effect once this has been called.
            s_importProgressBar = System.IO.File.Exists(sFlagPath);
            return s_importProgressBar;
        }
        /// <summary>
        /// Enabled by EnableFilterApp.dat in the same folder.
        /// </summary>
        public static bool IsFilterAppMode()
        {
            string sFlagPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Glasshouse", "EnableFilterApp.dat");
            return System.IO.File.Exists(sFlagPath);
        }

        /// <summary>
        /// Returns true when the caller must not proceed. If an upload is running and the user
        /// agrees to abort it, the flags are cleared and a one-second pause gives the upload time
        /// to see IsCanceled before false is returned.
        /// </summary>
        public static bool IsExportImportUploadRunning()
        {
            // A running import or export blocks the caller outright; the user is only told to
            // wait.
            bool result = IsImportRunning || IsExportRunning;
            if (result)
            {
                System.Windows.MessageBox.Show("Some Add-In tasks are still running, please allow them to complete.");
                return true;
            }
            if (IsUploadRunning)
            {
                bool shouldAbortUpload = System.Windows.MessageBox.Show("Uploading is still running, are you going to abort it then continue?", "FamilyExporter", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                if (shouldAbortUpload)
                {
               
                        IsUploadRunning = false;
                        IsCanceled = true;
                        // Blocks the calling thread for the full second before the caller
                        // continues.
                        System.Threading.Thread.Sleep(1000);
                        return false;
                }
                else
                {
                    return true;
                }
            }
            // Always false here, because a true result has already returned above.
            return result;
        }

        /// <summary>
        /// Single-file export with no UI messages. It returns 0 whether or not anything was
        /// exported, and skips the flush when stopped.
        /// </summary>
        public int OutPutXmlFile_uiless(string fileName, long filterViewId,
                List<Category> selectedCategories,
                EventHandler<InstanceExporter.CustomEventArgs> progressHandler,
                int designOptionMode = 0)
        {
            // Each export gets a fresh GUID, so two exports of the same document never share one.
            string exportGuid = System.Guid.NewGuid().ToString();
            // No_Chunks mode with no element or type id lists, no phase filter or phase names, and
            // neither filter skipped.
            m_xmlExporter = new InstanceExporter(m_document, fileName, filterViewId, selectedCategories, exportGuid, null, null, ExportMethodType.No_Chunks, designOptionMode,"",
                "", false, false);
            // The stop flag is copied at construction; later changes reach the exporter only
            // through the IsStop setter, which forwards them to m_xmlExporter.
            m_xmlExporter.IsStop = isStop;
            System.Diagnostics.Debug.WriteLine("AddInstanceNode");
            System.Diagnostics.Debug.WriteLine(DateTime.Now);

            // Only the caller's handler is attached; ProgressInit is not relayed on this path,
            // unlike OutPutXmlFile.
            m_xmlExporter.ProgressChanged += progressHandler;
            // All three export paths run the same order: instance nodes, then system family nodes,
            // then the flush.
            m_xmlExporter.AddInstanceNode(true);
            System.Diagnostics.Debug.WriteLine("AddSystemFamilyNode");
            System.Diagnostics.Debug.WriteLine(DateTime.Now);

            m_xmlExporter.AddSystemFamilyNode();
            System.Diagnostics.Debug.WriteLine("Flush");
            System.Diagnostics.Debug.WriteLine(DateTime.Now);
            if (!isStop)
                m_xmlExporter.FlushXml();
            System.Diagnostics.Debug.WriteLine(DateTime.Now);

            return 0;
        }
        /// <summary>
        /// Single-file export that relays the exporter's progress through this class's own events.
        /// The defaults export in View_3D mode with no view, no category list and no id filters.
        /// </summary>
        public int OutPutXmlFile(string fileName, long filterViewId = -1, List<Category> selectedCategories = null,
            List<ElementId> ids = null, List<ElementId> types = null,
            ExportMethodType exportMethodType = ExportMethodType.View_3D,
            int designOptionMode = 0)
        {
            string guidForExport = System.Guid.NewGuid().ToString();
            m_xmlExporter = new InstanceExporter(m_document, fileName, filterViewId, selectedCategories, guidForExport, ids, types, exportMethodType, designOptionMode, "",
                "", false, false);
            m_xmlExporter.IsStop = isStop;
            System.Diagnostics.Debug.WriteLine("AddInstanceNode");
            System.Diagnostics.Debug.WriteLine(DateTime.Now);

            // The handlers go onto a newly created exporter each time, so repeated calls do not
            // stack subscriptions on one exporter.
            m_xmlExporter.ProgressInit += xmlExporter_ProgressInit;
            m_xmlExporter.ProgressChanged += xmlExporter_ProgressChanged;
            m_xmlExporter.AddInstanceNode(true);
            System.Diagnostics.Debug.WriteLine("AddSystemFamilyNode");
            System.Diagnostics.Debug.WriteLine(DateTime.Now);

            m_xmlExporter.AddSystemFamilyNode();
            System.Diagnostics.Debug.WriteLine("Flush");
            System.Diagnostics.Debug.WriteLine(DateTime.Now);
            if (!isStop)
                m_xmlExporter.FlushXml();
            System.Diagnostics.Debug.WriteLine(DateTime.Now);

            // -2 means nothing was exported, so the caller can tell an empty export apart from a
            // success.
            if (m_xmlExporter.ObjectCount > 0)
                return 0;
            else return -2;
        }
        /// <summary>
        /// Writes Export_start.xml, one XML per category and Export_finish.xml into a temporary
        /// folder named after the file, then zips the folder to a .ghzip beside it and deletes the
        /// folder. Returns 0 on success, -1 when no 3D view is set, and -2 when there are no
        /// categories or no objects.
        /// </summary>
        public int OutPutXmlFiles(string fileName, long filterViewId = -1, List<Category> selectedCategories = null,
            List<ElementId> ids = null, List<ElementId> types = null,
            ExportMethodType exportMethodType = ExportMethodType.All_model_object,
            int designOptionModel = 0, string phaseFilterName = "", string phaseName = "",
            bool skipDesignOptionFilter = false, bool skipPhaseFilter = false)
        {
            if (exportMethodType == ExportMethodType.View_3D)
            {
                // In View_3D mode the category list is replaced by the categories actually present
                // in that view, for both elements and types. Null categories are dropped, and
                // duplicate names keep only the first, so each file name is unique.
                if (-1 != filterViewId)
                {
                    // Collects the elements and the types visible in the given view, and only
                    // their categories are used below.
                    InstanceExporter.GetCollectorsByView(m_document, filterViewId, out FilteredElementCollector elementCollector, out FilteredElementCollector typeCollector);
                    var elementCategories = new HashSet<Category>(elementCollector.Select(x => x.Category));
                    var typeCategories = new HashSet<Category>(typeCollector.Select(x => x.Category));

                    // Except with a list holding null drops elements that have no category.
                    var last_categories = elementCategories.Union(typeCategories).Except(new List<Category>() { null }).ToList();

                    selectedCategories = new List<Category>();
                    foreach (Category cate in last_categories)
                    {
                        // For example, two Category objects both named "Walls" give one entry, the
                        // first met, so only one Walls.xml is written.
                        if (selectedCategories.Select(p => p.Name).Contains(cate.Name))
                        {
                            continue;
                        }
                        selectedCategories.Add(cate);
                    }
                }
                else
                {
                    // Returns before any folder or file is created.
                    System.Windows.Forms.MessageBox.Show(
                        "Please make sure a 3D view is selected via Settings",
                        "Error"
                    );
                    return -1;
                }
            }

            string exportGuid = System.Guid.NewGuid().ToString();
            // For example, fileName C:\out\model.xml gives curDir C:\out\model and curFile
            // C:\out\model\model.xml; the package later becomes C:\out\model.ghzip.
            string curDir = Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileName);
            // Does nothing when the folder exists, so files already in it, for example from an
            // earlier run that returned -2, end up in the package too.
            Directory.CreateDirectory(curDir);
            // curFile is never written itself; it serves only to derive the paths of
            // Export_start.xml and Export_finish.xml in the same folder.
            string curFile = curDir + Path.DirectorySeparatorChar + Path.GetFileName(fileName);

            // The start file is written before the category check, so an early -2 return leaves
            // the folder and Export_start.xml behind without zipping them.
            createStartXML(m_document, curFile, filterViewId, selectedCategories, exportGuid, exportMethodType);

            // Cleared here and read by createFinishXML; it is presumably filled during the
            // per-category export, since nothing in this file adds to it.
            S_CategoryFileInfoTable.Clear();
            if (selectedCategories == null || selectedCategories.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Please make sure at least 1 category is selected via Settings",
                    "Error"
                );
                return -2;
            }
            // Summed over all categories and used only to choose the return value.
            long totalObjCount = 0;
            foreach (var category in selectedCategories)
            {
                // Keeps counting across calls on the same instance, because it is reset only in
                // the constructor.
                m_currentCategoryIndex++;

                string cname = string.Empty;
                List<Category> oneCategory = new List<Category>();
                // Each exporter receives a one-element list, so every category goes to its own XML
                // file.
                oneCategory.Add(category);
                // A category with no name uses its id text, so it still gets a file name.
                if (string.IsNullOrEmpty(category.Name))
                {
                    cname = category.Id.ToString();
                }
                else
                {
                    cname = category.Name;
                }
                current_category_name = cname;

                // remove invalid characters from the file name
                string illegal = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
                // Strips characters that are illegal in file or path names. Two categories that
                // only differ in those characters would then write to the same file.
                Regex r = new Regex(String.Format("[{0}]", Regex.Escape(illegal)));
                // For example, a category named "A/B" is written to AB.xml.
                cname = r.Replace(cname, "");
                // Every category exporter shares the one exportGuid that the start and finish
                // files also record, which ties the files of one package together.
                m_xmlExporter = new InstanceExporter(m_document, Path.Combine(curDir, cname + ".xml"), filterViewId, oneCategory, exportGuid, ids, types, exportMethodType, designOptionModel, phaseFilterName, phaseName, skipDesignOptionFilter, skipPhaseFilter);
                m_xmlExporter.IsStop = isStop;
                System.Diagnostics.Debug.WriteLine("AddInstanceNode");
                System.Diagnostics.Debug.WriteLine(DateTime.Now);

                m_xmlExporter.ProgressInit += xmlExporter_ProgressInit;
                m_xmlExporter.ProgressChanged += xmlExporter_ProgressChanged;
                m_xmlExporter.AddInstanceNode(true);
                System.Diagnostics.Debug.WriteLine("AddSystemFamilyNode");
                System.Diagnostics.Debug.WriteLine(DateTime.Now);

                m_xmlExporter.AddSystemFamilyNode();
                System.Diagnostics.Debug.WriteLine("Flush");
                System.Diagnostics.Debug.WriteLine(DateTime.Now);
                // Added before the stop check, so objects counted in a stopped category still
                // count toward a 0 result.
                totalObjCount += m_xmlExporter.ObjectCount;
                if (!isStop)
                {
                    m_xmlExporter.FlushXml();
                }
                else
                {
                    // When stopped, the current category is not flushed and the loop ends, but the
                    // finish file and zip are still produced from what was written so far.
                    break;
                }
                System.Diagnostics.Debug.WriteLine(DateTime.Now);

            }
            // Runs even when the loop was stopped, so the package always has a finish file.
            createFinishXML(m_document, curFile, filterViewId, null, exportGuid);

            // Replace swaps every occurrence of the extension text, not only the suffix; for
            // example "a.xml.xml" becomes "a.ghzip.ghzip". An existing package is deleted first
            // because CreateFromDirectory fails if the target exists.
            string dst = fileName.Replace(Path.GetExtension(fileName), ".ghzip");
            if (File.Exists(dst))
            {
                File.Delete(dst);
            }
            // The default CreateFromDirectory overload puts the files at the root of the archive,
            // without the folder name.
            ZipFile.CreateFromDirectory(curDir, dst);
            // Deletes the folder and everything in it, leaving only the .ghzip next to fileName.
            Directory.Delete(curDir, true);

            // A stopped export that counted objects still returns 0.
            if (totalObjCount > 0)
                return 0;
            else return -2;
        }

        /// <summary>
        /// Utils for Load xml data
        /// </summary>
        public struct XmlInfo
        {
            public string guid { get; set; }
            public string change_type { get; set; }
            public string change_time { get; set; }
            public string name { get; set; }
            public string old_value { get; set; }
            public string new_value { get; set; }
        }
        /// <summary>
        /// One link record: the element to tag, the parameter to write and the value to write.
        /// </summary>
        public struct XmlInfo_ObjectLinks
        {
            public string PropertyValue { get; set; }
            public string PropertyName { get; set; }
            public string ObjectId { get; set; }
        }
        public string m_fileName;
        /// <summary>
        /// The name of the only parameter that object-link imports write to.
        /// </summary>
        public const string glassHouseJournalGUID = "GlassHouseJournalGUID";
        /// <summary>
        /// Parses the change XML into a flat list in document order and tracks the newest change
        /// time in m_lastChangeDateTimeStr. Any error shows a message box and returns null, which
        /// SetValues reports as a file it cannot load.
        /// </summary>
        public List<XmlInfo> LoadXmlFile(string xmlFilePath)
        {
            // Seeds the newest known change time from the document settings. When there are no
            // settings, the value left by an earlier call on this instance is kept.
            CALVIRA.DocumentSettings setting = CALVIRA.GHSettings.Instance.CurrentDocSetting;
            if (setting != null)
            {
                m_lastChangeDateTimeStr = setting.LastChangeDateTimeStr;
            }
            try
            {
                List<XmlInfo> myParameter = new List<XmlInfo>();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(xmlFilePath);
                // change_type and change_time are never assigned from the XML, so every XmlInfo
                // carries empty strings in those fields.
                string guid = "", change_type = "", change_time = "";
                string name = "", old_value = "", new_value = "";
                // Nodes are read by position and not checked by element name, so comments or
                // whitespace nodes at these levels, which have no attributes, raise an exception.
                foreach (System.Xml.XmlNode parNodes in doc.DocumentElement.ChildNodes)
                {
                    foreach (System.Xml.XmlNode parNode in parNodes.ChildNodes)
                    {
                        // Expects the file to be nested four levels below the root: group, object
                        // (with "id"), change group, change. A missing attribute throws, which
                        // drops the whole load and returns null.
                        guid = parNode.Attributes["id"].Value;
                        foreach (System.Xml.XmlNode changeInfos in parNode.ChildNodes)
                        {
                            foreach (System.Xml.XmlNode changeInfo in changeInfos.ChildNodes)
                            {
                                // Tracks the newest change_time seen across every record. When the
                                // stored value cannot be parsed, the first record's raw time
                                // replaces it, and later records are then compared against that.
                                if (null != m_lastChangeDateTimeStr)
                                {
                                    // Parsed with the current culture, the same as each record's
                                    // time below, so both sides of the comparison are read the
                                    // same way.
                                    bool last_flag = DateTime.TryParse(m_lastChangeDateTimeStr, out DateTime last_change_time);
                                    if (!last_flag)
                                    {
                                        m_lastChangeDateTimeStr = changeInfo.Attributes["change_time"].Value.Replace("UTC", "");
                                    }
                                    else
                                    {
                                        string change_time_str = changeInfo.Attributes["change_time"].Value;

                                        bool current_flag = DateTime.TryParse(change_time_str.Replace("UTC", ""), out DateTime current_change_time);
                                        // last_flag is always true in this branch, so only an
                                        // unparsable change_time reaches this skip; such a record
                                        // is dropped entirely and never added to the result list.
                                        if (!(last_flag & current_flag))
                                        {
                                            continue;
                                        }
                                        // For example, a stored "2021-03-04 10:00:00" and a record
                                        // at "2021-03-05 08:00:00 UTC" advance the value; an older
                                        // record leaves it unchanged. After the "UTC" text is
                                        // removed, both times are compared as plain clock values.
                                        if (current_change_time > last_change_time)
                                        {
                                            // Normalised to "yyyy-MM-dd HH:mm:ss" with the "UTC"
                                            // suffix removed, so a value such as "2021-03-04
                                            // 10:00:00 UTC" is stored as "2021-03-04 10:00:00".
                                            m_lastChangeDateTimeStr = current_change_time.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                    }
                                }
                                else
                                {
                                    // With no stored value, the first record's raw time, minus
                                    // "UTC", becomes the starting point.
                                    m_lastChangeDateTimeStr = changeInfo.Attributes["change_time"].Value.Replace("UTC", "");
                                }

                                // These three attributes are required; a missing one throws and
                                // the whole load returns null.
                                name = changeInfo.Attributes["name"].Value;
                                old_value = changeInfo.Attributes["old_value"].Value;
                                new_value = changeInfo.Attributes["new_value"].Value;
                                // old_value is carried along, but the import writes new_value
                                // without comparing it with the current parameter value.
                                XmlInfo xmlInfo = new XmlInfo
                                {
                                    guid = guid,
                                    change_type = change_type,
                                    change_time = change_time,
                                    name = name,
                                    old_value = old_value,
                                    new_value = new_value
                                };
                                myParameter.Add(xmlInfo);
                            }
                        }
                    }
                }
                return myParameter;
            }
            catch (System.Exception error)
            {
                System.Windows.MessageBox.Show(error.Message + error.StackTrace, "Load XML Error");

                return null;
            }
        }
        /// <summary>
        /// Reads link records for the document's model. Any error shows a message box and returns
        /// null.
        /// </summary>
        public List<XmlInfo_ObjectLinks> LoadXmlFile_ObjectLinks(string xmlFilePath)
        {
            string model_id = string.Empty;
            CALVIRA.DocumentSettings setting = CALVIRA.GHSettings.Instance.CurrentDocSetting;
            if (setting != null)
            {
                // model_id stays empty when there are no settings and becomes null when the
                // settings have no model; both cases accept any model id below.
                model_id = setting.Model?.id;
            }
            try
            {
                List<XmlInfo_ObjectLinks> myParameter = new List<XmlInfo_ObjectLinks>();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(xmlFilePath);
                // element_id is filled per change node below; its starting value is never read.
                string propertyValue = null, element_id = "";
                foreach (System.Xml.XmlNode parNodes in doc.DocumentElement.ChildNodes)
                {
                    foreach (System.Xml.XmlNode parNode in parNodes.ChildNodes)
                    {
                        // propertyValue is declared outside the loop and is not reset, so a node
                        // with no attributes reuses the value from the previous node.
                        if (parNode.Attributes.Count > 0)
                        {
                            // Takes the first attribute, whatever its name, as the value to write.
                            propertyValue = parNode.Attributes[0]?.Value;
                        }

                        // Nodes are skipped until one has supplied an attribute value.
                        if (propertyValue is null)
                        {
                            continue;
                        }

                        foreach (System.Xml.XmlNode changeInfos in parNode.ChildNodes)
                        {
                            // Attributes is null for non-element nodes such as text or comments,
                            // hence the null-conditional access.
                            string xml_model_id = changeInfos.Attributes?["id"]?.Value;
                            // A change group is skipped when it has no id. When the document has a
                            // model id, the group's id must also equal it; when the document has
                            // none, any non-empty id is accepted.
                            if (string.IsNullOrEmpty(xml_model_id) || (!string.IsNullOrEmpty(model_id) && model_id != xml_model_id))
                            {
                                continue;
                            }

                            foreach (System.Xml.XmlNode changeInfo in changeInfos.ChildNodes)
                            {
                                // Change nodes without an id, including non-element nodes, are
                                // skipped.
                                element_id = changeInfo.Attributes?["id"]?.Value;
                                if (string.IsNullOrEmpty(element_id))
                                {
                                    continue;
                                }

                                // Every link is written to the single parameter named by
                                // glassHouseJournalGUID, with the first attribute of the enclosing
                                // node as its value.
                                XmlInfo_ObjectLinks xmlInfo = new XmlInfo_ObjectLinks
                                {
                                    PropertyName = glassHouseJournalGUID,
                                    PropertyValue = propertyValue,
                                    ObjectId = element_id
                                };
                                myParameter.Add(xmlInfo);
                            }
                        }
                    }
                }
                return myParameter;
            }
            catch (System.Exception error)
            {
                System.Windows.MessageBox.Show(error.Message + error.StackTrace, "Load ObjectLinks XML Error");

                return null;
            }
        }

        /// <summary>
        /// Writes the link value into the glassHouseJournalGUID parameter of each referenced
        /// element, inside one transaction group. needRedo reports elements skipped because they
        /// were stale or owned by another user; the return value is false when loading, checkout or
        /// the transaction fails.
        /// </summary>
        public bool SetValues_ObjectLinks(string xmlFilePath, out bool needRedo, bool typeBackwards = true, bool needSync = false)
        {
            Autodesk.Revit.DB.Document doc = m_document;
            // The log sits directly in Documents, not in the settings subfolder, and is shared by
            // both import paths.
            string fullpath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "FamilyImport_Log.txt");
            var st = System.DateTime.Now;
            // The "hh" format is a 12-hour clock without AM or PM, so 14:05:09 is logged as
            // 02:05:09.
            WriteLogLine(fullpath, st.ToString("hh:mm:ss"));
            needRedo = false;
            try
            {
                int nParNumber = 0;
                int count = 0;
                List<XmlInfo_ObjectLinks> myXmlInfos = LoadXmlFile_ObjectLinks(xmlFilePath);
                int total = myXmlInfos?.Count ?? 0;
                // The init handler is invoked directly, so it has to be assigned before the import
                // runs. total is 0 when the XML could not be loaded.
                importRequestHandlerInit(this, new CustomEventArgs(0, total));

                // Before any edit, every element the file references is collected so it can be
                // checked out from central in one call.
                ICollection<ElementId> eIds = new List<ElementId>();
                foreach (XmlInfo_ObjectLinks myXmlInfo in myXmlInfos ?? new List<XmlInfo_ObjectLinks>())
                {
                    if (string.IsNullOrEmpty(myXmlInfo.ObjectId))
                    {
                        continue;
                    }
                    // Looks the element up by the lowercased unique id text; ids that match
                    // nothing are left out of the checkout set.
                    Autodesk.Revit.DB.Element one = m_document.GetElement(myXmlInfo.ObjectId.ToLower());
                    if (one != null && one.Id != ElementId.InvalidElementId)
                    {
                        eIds.Add(one.Id);
                    }
                }

                // Checkout only applies to workshared documents. A null result from
                // Utils.CheckoutElements aborts the import before any transaction starts; a
                // partial result is only logged.
                if (eIds.Count > 0 && doc.IsWorkshared)
                {
                    if (needSync)
                    {
                        SyncAndRelinquishElements(doc);
                    }

                    // A checkout that gets fewer ids back than requested is logged and the import
                    // goes on; the edit loop then skips the elements it cannot edit.
                    ICollection<ElementId> ids = Utils.CheckoutElements(doc, eIds);
                    if (ids == null)
                    {
                        WriteLogLine(fullpath, "Checkout failed");
                        needRedo = false;
                        return false;
                    }

                    int checkedout = ids.ToList().Count;
                    int expected = eIds.Count;
                    if (checkedout < expected)
                    {
                        WriteLogLine(fullpath, "Cannot edit all elements (" + checkedout.ToString() + " of " + expected.ToString() + ") - some could not be checked out successfully and may be checked out to another.");
                    }
                }

                if (myXmlInfos != null)
                {
                    // All edits go into one transaction inside a group, and Assimilate merges them
                    // into a single undo step. An exception before Commit leaves both undisposed
                    // on the way to the outer catch.
                    TransactionGroup transG = new TransactionGroup(doc, "SetParametersGroup");
                    transG.Start();
                    Transaction trans = new Transaction(doc);
                    trans.Start("SetParameters");


                    string needOutput = string.Empty;

                    // Records are applied in file order, so when several records target the same
                    // element parameter, the last one wins.
                    for (int i = 0; i < myXmlInfos.Count; i++)
                    {
                        // The stop flag is checked once per record; after a break the edits made
                        // so far are still committed below.
                        if (isStop)
                        {
                            WriteLogLine(fullpath, DateTime.Now.ToString() + " Import was stopped by the user.");
                            break;
                        }
                        string xmlParameter = myXmlInfos[i].PropertyName;

                        bool isGuidFind = false;
                        string guid = myXmlInfos[i].ObjectId.ToLower();

                        Element element = m_document.GetElement(guid);
                        if (element != null)
                        {
                            isGuidFind = true;
                            try
                            {
                                if (doc.IsWorkshared)
                                {
                                    ModelUpdatesStatus status = WorksharingUtils.GetModelUpdatesStatus(doc, element.Id);
                                    // Elements that are stale or owned by another user are skipped
                                    // and needRedo is set, so the wrapper can offer to sync and
                                    // run the whole import again.
                                    if (status == ModelUpdatesStatus.DeletedInCentral || status == ModelUpdatesStatus.UpdatedInCentral)
                                    {
                                        needRedo = true;
                                        // A skipped element also skips its progress callback, so
                                        // the last progress value can stay below total.
                                        continue;
                                    }

                                    CheckoutStatus checkoutStatus = WorksharingUtils.GetCheckoutStatus(doc, element.Id);
                                    if (checkoutStatus == CheckoutStatus.OwnedByOtherUser)
                                    {
                                        needRedo = true;
                                        continue;
                                    }
                                }

                                isGuidFind = true;
                                List<Parameter> pars = element.Parameters.Cast<Parameter>().Select(p => p).ToList();

                                // if typeBackwards, also include the params from this XML object's type
                                if (typeBackwards)
                                {
                                    // Elements without a type give InvalidElementId, for which
                                    // GetElement returns null, so only instance parameters are
                                    // searched.
                                    ElementId typeElementId = element.GetTypeId();
                                    Element typeElement = doc.GetElement(typeElementId);
                                    if (typeElement != null)
                                    {
                                        List<Parameter> typePars = typeElement.Parameters.Cast<Parameter>().Select(p => p).ToList();
                                        pars.AddRange(typePars);
                                    }
                                }

                                // Instance parameters come before type parameters and the search
                                // stops at the first match, so an instance parameter wins over a
                                // type parameter with the same name.
                                bool isParFind = false;
                                foreach (Parameter par in pars)
                                {
                                    // This path matches parameter names case-insensitively, unlike
                                    // SetValues, which requires an exact match.
                                    if (string.Compare(par.Definition.Name, xmlParameter, true) == 0)
                                    {
                                        isParFind = true;
                                        // A false result is recorded in needOutput; an exception
                                        // goes to the catch below, which handles it per element so
                                        // the remaining records still run.
                                        bool setStatus = par.Set(myXmlInfos[i].PropertyValue);
                                        if (setStatus == true)
                                        {
                                            nParNumber++;
                                        }
                                        else
                                        {
                                            needOutput = needOutput + "\n" + DateTime.Now.ToString() +
                                                ", failed to update parameters!\r\n    GUID: " + myXmlInfos[i].ObjectId +
                                                "\r\n    parameter name: " + myXmlInfos[i].PropertyName + "[" + xmlParameter +
                                                "]" + "\r\n    error type: Cannot write parameter value to Revit.";
                                        }
                                        break;
                                    }
                                }

                                if (!isParFind)
                                {
                                    needOutput = needOutput + "\n" + DateTime.Now.ToString() +
                                        ", failed to update parameters!\r\n    GUID: " + myXmlInfos[i].ObjectId +
                                        "\r\n    parameter name: " + myXmlInfos[i].PropertyName + "[" + xmlParameter +
                                        "]" + "\r\n    error type: Parameter needs update, but it was not found in project.";
                                    // Like the skips above, this continue passes over the progress
                                    // callback for this record.
                                    continue;
                                }

                            }

                            catch (Exception ex)
                            {
                                needOutput = needOutput + "\n" + ex.Message + "\r\n";
                                needOutput = needOutput + "\n" + DateTime.Now.ToString() +
                                              ", failed to tag element! ID:\r\n" + element.ToString() + "\r\n";

                            }
                        }

                        // Reached only when no element has that unique id; the message records the
                        // id and the parameter name.
                        if (!isGuidFind)
                        {
                            needOutput = needOutput + "\n" + DateTime.Now.ToString() +
                                ", failed to update parameters!\r\n    GUID: " + myXmlInfos[i].ObjectId +
                                "\r\n    parameter name: " + myXmlInfos[i].PropertyName + "[" + xmlParameter +
                                "]" + "\r\n    error type: GUID was not found in project.";
                        }
                        // Reports progress 1 based; with 40 records the last callback is (40, 40).
                        if (s_importProgressBar)
                            importRequestHandler(this, new CustomEventArgs(i + 1, total));
                    }
                    // needOutput is built up here but never written to the log in this method,
                    // unlike SetValues. count is never incremented, so the "inserted" figure is
                    // always 0.
                    WriteLogLine(fullpath, DateTime.Now.ToString() + ", " + nParNumber.ToString() + " parameter(s) were updated successfully!" + count.ToString() + " parameter(s) were inserted successfully");

                    var et = System.DateTime.Now;
                    WriteLogLine(fullpath, et.ToString("hh:mm:ss"));
                    WriteLogLine(fullpath, string.Format("Import SetValues used {0} s", (et - st).TotalSeconds.ToString()));

                    // Committed even when some records failed; the failures are only listed in the
                    // messages.
                    trans.Commit();
                    transG.Assimilate();
                    return true;
                }
                else
                {
                    // Reached when LoadXmlFile_ObjectLinks returned null after showing its own
                    // error box, so the user sees two messages.
                    WriteLogLine(fullpath, DateTime.Now.ToString() + ", failed to update parameters!\r\n    error type: Cannot load the Xml file!");
                    System.Windows.Forms.MessageBox.Show("Cannot load the Xml file!", "Update failed");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Also catches failures from Commit or Assimilate and from a failed sync, which
                // come after the group has started.
                WriteLogLine(fullpath, DateTime.Now.ToString() + ", failed to update parameters!\r\n    error type: " +
                    ex.ToString() + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(ex.ToString() + ex.StackTrace, "Update failed");
                return false;
            }

        }

        /// <summary>
        /// Runs once without syncing. If any element needed a refresh, the user is asked and a
        /// second run follows with needSync = true; its needRedo is ignored so no third run can
        /// happen.
        /// </summary>
        public bool SetValues_ObjectLinks(string xmlFilePath, bool typeBackwards = true)
        {
            bool result = SetValues_ObjectLinks(xmlFilePath, out bool needRedo, typeBackwards, false);

            if (needRedo)
            {
                string msg = "You need to sync with the central model in order to make sure all data is transferred to your revit objects.\n\nWould you like to sync now and repeat the data process?";
                bool doRedo = System.Windows.MessageBox.Show(msg, "Warning",
                  System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes;
                if (doRedo)
                {
                    bool do_not_care;
                    // The first run's edits were already committed, so the second run syncs them
                    // to central and then applies every record again.
                    result = SetValues_ObjectLinks(xmlFilePath, out do_not_care, typeBackwards, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies new_value from each change record to the element parameter with the mapped Revit
        /// name, inside one transaction group. The flow, needRedo handling and return values match
        /// SetValues_ObjectLinks; the differences are name mapping, the property filter, exact name
        /// matching and the written failure list.
        /// </summary>
        public bool SetValues(string xmlFilePath, out bool needRedo, bool typeBackwards = true, bool needSync = false)
        {
            Autodesk.Revit.DB.Document doc = m_document;
            string fullpath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "FamilyImport_Log.txt");
            var st = System.DateTime.Now;
            WriteLogLine(fullpath, st.ToString("hh:mm:ss"));
            needRedo = false;
            try
            {
                int nParNumber = 0;
                int count = 0;
                List<XmlInfo> myXmlInfos = LoadXmlFile(xmlFilePath);
                int total = myXmlInfos?.Count ?? 0;
                importRequestHandlerInit(this, new CustomEventArgs(0, total));

                ICollection<ElementId> eIds = new List<ElementId>();
                foreach (XmlInfo myXmlInfo in myXmlInfos ?? new List<XmlInfo>())
                {
                    if (string.IsNullOrEmpty(myXmlInfo.guid))
                    {
                        continue;
                    }
                    Autodesk.Revit.DB.Element one = m_document.GetElement(myXmlInfo.guid.ToLower());
                    if (one != null && one.Id != ElementId.InvalidElementId)
                    {
                        eIds.Add(one.Id);
                    }
                }

                if (eIds.Count > 0 && doc.IsWorkshared)
                {
                    if (needSync)
                    {
                        SyncAndRelinquishElements(doc);
                    }

                    ICollection<ElementId> ids = Utils.CheckoutElements(doc, eIds);
                    if (ids == null)
                    {
                        WriteLogLine(fullpath, "Checkout failed");
                        needRedo = false;
                        return false;
                    }

                    int checkedout = ids.ToList().Count;
                    int expected = eIds.Count;
                    if (checkedout < expected)
                    {
                        WriteLogLine(fullpath, "Cannot edit all elements (" + checkedout.ToString() + " of " + expected.ToString() + ") - some could not be checked out successfully and may be checked out to another.");
                    }
                }

                if (myXmlInfos != null)
                {
                    TransactionGroup transG = new TransactionGroup(doc, "SetParametersGroup");
                    transG.Start();
                    Transaction trans = new Transaction(doc);
                    trans.Start("SetParameter");


                    string needOutput = string.Empty;

                    for (int i = 0; i < myXmlInfos.Count; i++)
                    {
                        if (isStop)
                        {
                            WriteLogLine(fullpath, DateTime.Now.ToString() + " Import was stopped by the user.");
                            break;
                        }
                        string xmlParameter = myXmlInfos[i].name;
                        // Both names start as the XML property name; only revitParameter may be
                        // replaced by the mapping.
                        string revitParameter = myXmlInfos[i].name;
                        // Maps the platform property name to its Revit name using property_sets.
                        // An empty or missing mapping keeps the name from the XML.
                        if (property_sets != null)
                        {
                            // Looked up by the XML name; the lookup itself is in the property set
                            // wrapper.
                            string real_revitParameter = property_sets.GetRPNbyGLPN(xmlParameter);
                            if (!string.IsNullOrEmpty(real_revitParameter))
                            {
                                revitParameter = real_revitParameter;
                            }
                        }

                        // Read again for each record, so a settings change during the import takes
                        // effect from the next record.
                        var setting = CALVIRA.GHSettings.Instance.CurrentDocSetting;
                        if (setting != null)
                        {
                            // When property filtering is on, a change is dropped unless its mapped
                            // name appears in either configured list. Such a change gets no log
                            // entry and no progress update.
                            if (setting.isFilterProperties)
                            {
                                // Both lists are checked with the mapped Revit name. For example,
                                // an XML name P mapped to R passes when R is in either list, even
                                // if only P appears in the name list.
                                if (!setting.PropertiesListRevitName.Contains(revitParameter) && !setting.PropertiesListGlasshouseName.Contains(revitParameter))
                                    continue;
                            }
                        }

                        bool isGuidFind = false;
                        string guid = myXmlInfos[i].guid.ToLower();
                        
                        Element element = m_document.GetElement(guid);
                        if (element != null)
                        {
                            isGuidFind = true;
                            try
                            {
                                if (doc.IsWorkshared)
                                {
                                    ModelUpdatesStatus status = WorksharingUtils.GetModelUpdatesStatus(doc, element.Id);
                                    if (status == ModelUpdatesStatus.DeletedInCentral || status == ModelUpdatesStatus.UpdatedInCentral)
                                    {
                                        needRedo = true;
                                        continue;
                                    }

                                    CheckoutStatus checkoutStatus = WorksharingUtils.GetCheckoutStatus(doc, element.Id);
                                    if (checkoutStatus == CheckoutStatus.OwnedByOtherUser)
                                    {
                                        needRedo = true;
                                        continue;
                                    }
                                }

                                isGuidFind = true;
                                List<Parameter> pars = element.Parameters.Cast<Parameter>().Select(p => p).ToList();

                                // if typeBackwards, also include the params from this XML object's type
                                if (typeBackwards)
                                {
                                    ElementId typeElementId = element.GetTypeId();
                                    Element typeElement = doc.GetElement(typeElementId);
                                    if (typeElement != null)
                                    {
                                        List<Parameter> typePars = typeElement.Parameters.Cast<Parameter>().Select(p => p).ToList();
                                        pars.AddRange(typePars);
                                    }
                                }

                                bool isParFind = false;
                                foreach (Parameter par in pars)
                                {
                                    // Exact, case-sensitive comparison with the mapped Revit name.
                                    if (par.Definition.Name == revitParameter)
                                    {
                                        isParFind = true;
                                        // The value is written as text through
                                        // Parameter.Set(string).
                                        bool setStatus = par.Set(myXmlInfos[i].new_value);
                                        if (setStatus == true)
                                        {
                                            nParNumber++;
                                        }
                                        else
                                        {
                                            needOutput = needOutput + "\n" + DateTime.Now.ToString() +
                                                ", failed to update parameters!\r\n    GUID: " + myXmlInfos[i].guid +
                                                "\r\n    parameter name: " + myXmlInfos[i].name + "[" + revitParameter +
                                                "]" + "\r\n    error type: Cannot write parameter value to Revit.";
                                        }
                                        break;
                                    }

                                }

                                if (!isParFind)
                                {
                                    needOutput = needOutput + "\n" + DateTime.Now.ToString() +
                                        ", failed to update parameters!\r\n    GUID: " + myXmlInfos[i].guid +
                                        "\r\n    parameter name: " + myXmlInfos[i].name + "[" + revitParameter +
                                        "]" + "\r\n    error type: Parameter needs update, but it was not found in project.";
                                    continue;
                                }

                            }

                            catch (Exception ex)
                            {
                                needOutput = needOutput + "\n" + ex.Message + "\r\n";
                                needOutput = needOutput + "\n" + DateTime.Now.ToString() +
                                              ", failed to tag element! ID:\r\n" + element.ToString() + "\r\n";

                            }
                        }

                        if (!isGuidFind)
                        {
                            needOutput = needOutput + "\n" + DateTime.Now.ToString() +
                                ", failed to update parameters!\r\n    GUID: " + myXmlInfos[i].guid +
                                "\r\n    parameter name: " + myXmlInfos[i].name + "[" + revitParameter +
                                "]" + "\r\n    error type: GUID was not found in project.";
                        }
                        // Records dropped by the filter or skipped above never reach this
                        // callback.
                        if (s_importProgressBar)
                            importRequestHandler(this, new CustomEventArgs(i + 1, total));
                    }
                    // Written even when empty, which adds a line of only line breaks to the log.
                    WriteLogLine(fullpath, needOutput);
                    WriteLogLine(fullpath, DateTime.Now.ToString() + ", " + nParNumber.ToString() + " parameter(s) were updated successfully!" + count.ToString() + " parameter(s) were inserted successfully");
                    var et = System.DateTime.Now;
                    WriteLogLine(fullpath, et.ToString("hh:mm:ss"));
                    WriteLogLine(fullpath, string.Format("Import SetValues used {0} s", (et - st).TotalSeconds.ToString()));

                    trans.Commit();
                    transG.Assimilate();
                    return true;
                }
                else
                {
                    WriteLogLine(fullpath, DateTime.Now.ToString() + ", failed to update parameters!\r\n    error type: Cannot load the Xml file!");
                    System.Windows.Forms.MessageBox.Show("Cannot load the Xml file!", "Update failed");
                    return false;
                }
            }
            catch (Exception ex)
            {
                WriteLogLine(fullpath, DateTime.Now.ToString() + ", failed to update parameters!\r\n    error type: " +
                    ex.ToString() + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(ex.ToString() + ex.StackTrace, "Update failed");
                return false;
            }

        }

        /// <summary>
        /// Same two-pass flow as the SetValues_ObjectLinks wrapper: the sync and second run happen
        /// only when needRedo is set and the user agrees.
        /// </summary>
        public bool SetValues(string xmlFilePath, bool typeBackwards = true)
        {
            bool result = SetValues(xmlFilePath, out bool needRedo, typeBackwards, false);

            if (needRedo)
            {
                string msg = "You need to sync with the central model in order to make sure all data is transferred to your revit objects.\n\nWould you like to sync now and repeat the data process?";
                bool doRedo = System.Windows.MessageBox.Show(msg, "Warning",
                  System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes;
                if (doRedo)
                {
                    bool do_not_care;
                    result = SetValues(xmlFilePath, out do_not_care, typeBackwards, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Syncs with central and relinquishes nothing (RelinquishOptions(false)), keeping this
        /// user's checkouts, and does not save the local copy afterwards. It always returns true; a
        /// failed sync throws to the caller's catch.
        /// </summary>
        private static bool SyncAndRelinquishElements(Autodesk.Revit.DB.Document doc)
        {
            // Default central-transaction options; only the synchronize options are customised.
            TransactWithCentralOptions syncOptions = new TransactWithCentralOptions();

            SynchronizeWithCentralOptions swcOptions = new SynchronizeWithCentralOptions();
            swcOptions.Comment = "Synchronization from TagObject";
            swcOptions.SaveLocalAfter = false;

            RelinquishOptions rOptions = new RelinquishOptions(false);
            swcOptions.SetRelinquishOptions(rOptions);

            // Also pushes the edits committed by the first import run to central before checkout
            // is tried again.
            doc.SynchronizeWithCentral(syncOptions, swcOptions);

            return true;
        }
        public void WriteLogLine(string logFilePath, string LogContent)
        {
            // Opens in append mode so each import adds to FamilyImport_Log.txt, creating the file
            // on first use. Lines are padded with CRLF on both sides and encoded with
            // Encoding.Default.
            FileStream fs = new FileStream(logFilePath, FileMode.Append); //创建写入文件

            // Encoding.Default is the system code page on .NET Framework, so the log bytes depend
            // on the machine's settings.
            byte[] data = System.Text.Encoding.Default.GetBytes("\r\n" + LogContent + "\r\n"); //写入

            fs.Write(data, 0, data.Length);
            fs.Flush();
            fs.Close();

        }

        /// <summary>
        /// Raised only by the relay methods below, which forward the exporter's values unchanged.
        /// </summary>
        public event System.EventHandler<CustomEventArgs> ProgressChanged;
        public event System.EventHandler<CustomEventArgs> ProgressInit;
        /// <summary>
        /// A plain Current and Total pair. Import sends (0, total) once at the start and then (i +
        /// 1, total) per record.
        /// </summary>
        public class CustomEventArgs : EventArgs
        {
            private int current;

            public int Current
            {
                get { return current; }
                set { current = value; }
            }
            private int total;

            public int Total
            {
                get { return total; }
                set { total = value; }
            }
            public CustomEventArgs(int current, int total)
            {
                this.current = current;
                this.total = total;
            }
        }

        private void xmlExporter_ProgressChanged(object sender, InstanceExporter.CustomEventArgs e)
        {
            // The handler is copied to a local before the null check, so an unsubscribe after the
            // check cannot make the call fail.
            System.EventHandler<CustomEventArgs> handler = ProgressChanged;
            if (handler != null)
                handler(this, new CustomEventArgs(e.Current, e.Total));
        }
        private void xmlExporter_ProgressInit(object sender, InstanceExporter.CustomEventArgs e)
        {
            System.EventHandler<CustomEventArgs> handler = ProgressInit;
            if (handler != null)
                handler(this, new CustomEventArgs(e.Current, e.Total));
        }
        /// <summary>
        /// Read by both import loops and copied into every new exporter at construction.
        /// </summary>
        private bool isStop = false;
        private List<FamilyRecord> m_records = new List<FamilyRecord>();
        private List<string> m_categories = new List<string>();
        private List<int> m_categoriesToExport = new List<int>();
        private List<ElementId> m_elementIds = new List<ElementId>();
        private Hashtable m_cateChecked = new Hashtable();
        /// <summary>
        /// Setting this also stops an exporter that is already running, because the value is
        /// forwarded to it.
        /// </summary>
        public bool IsStop
        {
            // Setting it also reaches a running import, whose loop checks the flag before each
            // record.
            get { return isStop; } set
            {
                isStop = value;
                if (m_xmlExporter != null)
                    m_xmlExporter.IsStop = value;
            }
        }

        /// <summary>
        /// Null until the first export on this instance.
        /// </summary>
        public InstanceExporter XmlExporter => m_xmlExporter;

        /// <summary>
        /// Writes the start manifest: export date and time, project id, export GUID, the export
        /// strategy name and the document path and version, followed by either the view name or the
        /// configured category and property lists.
        /// </summary>
        private bool createStartXML(Document doc, 
            string xmlfilePath, 
            long filterViewId = -1, List<Category> selectedCategories = null, string exportGuid = "", ExportMethodType exportType = ExportMethodType.All_model_object)
        {
            // Puts Export_start.xml in the same folder as the category files by replacing the file
            // name part of the path.
            string sExportStartPath = xmlfilePath.Replace(Path.GetFileName(xmlfilePath), "Export_start.xml");
            // Gives the enum member's name, for example "View_3D".
            string sExportStrategyName = System.Enum.GetName(typeof(ExportMethodType), exportType);
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            XmlWriterSettings xws = new XmlWriterSettings();
            // Character checking is off, so characters that are invalid in XML pass through
            // unchanged.
            xws.CheckCharacters = false;
            // The file is created here, before the content is built, so a later exception leaves
            // an empty or partial Export_start.xml behind.
            XmlWriter xmlWriter = XmlWriter.Create(sExportStartPath, xws);

            // CurrentDocSetting and its ProjectInfo must be set; otherwise this throws, and
            // OutPutXmlFiles has no catch around it.
            var currentProjectGuid = CALVIRA.GHSettings.Instance.CurrentDocSetting.ProjectInfo.id;
            System.Xml.XmlElement ExportInfoRoot = xmlDoc.CreateElement("ExportStartInfo");
            System.Xml.XmlElement headerRoot = xmlDoc.CreateElement("Header");
            if (null != headerRoot)
            {
                // Date and time text follows the current culture, so the format differs between
                // machines.
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("ExportDate")).Value = System.DateTime.Now.Date.ToShortDateString();
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("ExportTime")).Value = System.DateTime.Now.ToLongTimeString();
                //header contains some common info
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("ExportVersion")).Value = "1.2020.01.01";
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("GHProjectGUID")).Value = currentProjectGuid;
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("ExportGUID")).Value = exportGuid;
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("UpdateModelType")).Value = sExportStrategyName;

                System.Xml.XmlElement resultIds = xmlDoc.CreateElement("ProjectDocument");
                if (null != resultIds)
                {
                    // PathName is empty for a document that has never been saved.
                    resultIds.Attributes.Append(xmlDoc.CreateAttribute("FileName")).Value = doc.PathName;
                    resultIds.Attributes.Append(xmlDoc.CreateAttribute("Version")).Value = "Revit_" + doc.Application.VersionName;

                    headerRoot.AppendChild(resultIds);
                } // document part ended

                // A filtered view export records only the view name; otherwise the configured
                // categories and both property name lists are written. Both branches require
                // CurrentDocSetting to be non-null.
                if (-1 != filterViewId)
                {
                    
                    Element filterView = m_document.GetElement(new ElementId(filterViewId));
                    // An id that matches no element writes no ViewInfo node, and the header then
                    // has neither a view nor category lists.
                    if (filterView != null)
                    {
                        System.Xml.XmlElement viewInfoRoot = xmlDoc.CreateElement("ViewInfo");
                        if (viewInfoRoot != null)
                        {
                            viewInfoRoot.Attributes.Append(xmlDoc.CreateAttribute("ViewName")).Value = filterView.Name;

                            headerRoot.AppendChild(viewInfoRoot);
                        }
                    }


                }
                else
                {
                    System.Xml.XmlElement cateroot = xmlDoc.CreateElement("Categories");
                    if (cateroot != null)
                    {
                        // The list comes from the document settings, not from the
                        // selectedCategories argument, so it can differ from the categories
                        // actually exported.
                        for (int i = 0; i < CALVIRA.GHSettings.Instance.CurrentDocSetting.CategoriesList.Count; i++)
                        {
                            System.Xml.XmlElement nameNode = xmlDoc.CreateElement("Name");
                            nameNode.InnerText = CALVIRA.GHSettings.Instance.CurrentDocSetting.CategoriesList[i];
                            cateroot.AppendChild(nameNode);
                        }
                        headerRoot.AppendChild(cateroot);
                    }

                    System.Xml.XmlElement PropertiesListRevitNameroot = xmlDoc.CreateElement("PropertiesListRevitName");
                    if (PropertiesListRevitNameroot != null)
                    {
                        for (int i = 0; i < CALVIRA.GHSettings.Instance.CurrentDocSetting.PropertiesListRevitName.Count; i++)
                        {
                            System.Xml.XmlElement nameNode = xmlDoc.CreateElement("Name");
                            nameNode.InnerText = CALVIRA.GHSettings.Instance.CurrentDocSetting.PropertiesListRevitName[i];
                            PropertiesListRevitNameroot.AppendChild(nameNode);
                        }
                        headerRoot.AppendChild(PropertiesListRevitNameroot);
                    }

                    System.Xml.XmlElement PropertiesListGlasshouseNameroot = xmlDoc.CreateElement("PropertiesListGlasshouseName");
                    if (PropertiesListGlasshouseNameroot != null)
                    {
                        for (int i = 0; i < CALVIRA.GHSettings.Instance.CurrentDocSetting.PropertiesListGlasshouseName.Count; i++)
                        {
                            System.Xml.XmlElement nameNode = xmlDoc.CreateElement("Name");
                            nameNode.InnerText = CALVIRA.GHSettings.Instance.CurrentDocSetting.PropertiesListGlasshouseName[i];
                            PropertiesListGlasshouseNameroot.AppendChild(nameNode);
                        }
                        headerRoot.AppendChild(PropertiesListGlasshouseNameroot);
                    }
                }

            }

            ExportInfoRoot.AppendChild(headerRoot);
            xmlDoc.AppendChild(ExportInfoRoot);

            // Writing the document through XmlWriter applies the settings above, and Close
            // completes and releases the file.
            xmlDoc.WriteTo(xmlWriter);
            xmlWriter.Flush();
            xmlWriter.Close();

            return true;
        }
        /// <summary>
        /// Static and shared by every instance: keys are the exported file names and values
        /// describe each file. OutPutXmlFiles clears it before each export.
        /// </summary>
        public static Hashtable S_CategoryFileInfoTable = new Hashtable();

        /// <summary>
        /// Lists every entry of S_CategoryFileInfoTable whose value is a SingleExportInfo; entries
        /// of any other type are skipped. The fileCategoryExportInfoTable parameter is not used.
        /// </summary>
        private bool createFinishXML(Document doc, string xmlfilePath, 
            long filterViewId = -1, System.Collections.Hashtable fileCategoryExportInfoTable = null, string exportGuid = "")
        {
            // Same folder as Export_start.xml, found by replacing the file name part of the path.
            string sExportFinishPath = xmlfilePath.Replace(Path.GetFileName(xmlfilePath), "Export_finish.xml");
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.CheckCharacters = false;
            XmlWriter xmlWriter = XmlWriter.Create(sExportFinishPath, xws);

            var currentProjectGuid = CALVIRA.GHSettings.Instance.CurrentDocSetting.ProjectInfo.id;
            System.Xml.XmlElement exportInfoRoot = xmlDoc.CreateElement("ExportEndInfo");
            System.Xml.XmlElement headerRoot = xmlDoc.CreateElement("Header");
            if (null != headerRoot)
            {
                //write header part
                //write export time
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("ExportDate")).Value = System.DateTime.Now.Date.ToShortDateString();
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("EndTime")).Value = System.DateTime.Now.ToLongTimeString();

                //header contains some common info
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("GHProjectGUID")).Value = currentProjectGuid;
                headerRoot.Attributes.Append(xmlDoc.CreateAttribute("ExportGUID")).Value = exportGuid;

                System.Xml.XmlElement resultIds = xmlDoc.CreateElement("ProjectDocument");
                if (null != resultIds)
                {
                    resultIds.Attributes.Append(xmlDoc.CreateAttribute("FileName")).Value = doc.PathName;
                    headerRoot.AppendChild(resultIds);
                } // document part ended
            }

            exportInfoRoot.AppendChild(headerRoot);


            System.Xml.XmlElement fileListRoot = xmlDoc.CreateElement("FileList");

            // Hashtable enumeration order is not defined, so the File entries can come out in any
            // order.
            foreach (string fileName in S_CategoryFileInfoTable.Keys)
            {
                var info = S_CategoryFileInfoTable[fileName] as SingleExportInfo;
                if (null == info)
                {
                    continue;
                }

                System.Xml.XmlElement xmlObjects = xmlDoc.CreateElement("File");
                fileListRoot.AppendChild(xmlObjects);
                xmlObjects.Attributes.Append(xmlDoc.CreateAttribute("FileName")).Value = fileName;
                xmlObjects.Attributes.Append(xmlDoc.CreateAttribute("Category")).Value = info.CategoryName;
                // ObjectCount and CategoryName come from the SingleExportInfo entry, not from this
                // export's own totals.
                xmlObjects.Attributes.Append(xmlDoc.CreateAttribute("ObjectCount")).Value = info.ObjectsCount.ToString();
            }

            exportInfoRoot.AppendChild(fileListRoot);
            xmlDoc.AppendChild(exportInfoRoot);

            xmlDoc.WriteTo(xmlWriter);
            xmlWriter.Flush();
            xmlWriter.Close();
            return true;
        }
        #endregion
        /// <summary>
        /// output csv file
        /// </summary>
        /// <param name="records">the data of print</param>
        /// <param name="fileName">the file name</param>
        /// <exception cref="Exception">cannot override the file</exception>
        /// <exception cref="Exception">filename empty</exception>
        public static void OutPutCsvFile(List<FamilyRecord> records, string fileName)
        {
            // Only null is rejected; an empty string fails later, when the StreamWriter is opened.
            // A file that cannot be deleted becomes an Exception with no message.
            if (null == fileName)
            {
                throw new Exception("file name is empty");
            }
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch
                {
                    throw new Exception();
                }
            }
            // The writer is opened with append set to false and the default UTF-8 encoding, so it
            // overwrites the file even if the delete above had not run.
            using (var sw = new StreamWriter(fileName, false))
            {
                // The header is semicolon-separated, so each record's ToString must give its
                // fields in the same order.
                sw.WriteLine("FamilyCategory; FamilyName; TypeName; Id; Guid");
                foreach (var record in records)
                {
                    sw.WriteLine(record.ToString());
                }

                // The footer counts every record written, for example "Total count: 12".
                sw.WriteLine("Total count: " + records.Count.ToString());
                sw.Close();
            }
        }

        /// <summary>
        /// Reflects the running total kept in m_currentCategoryIndex; a progress display can
        /// compare it with the number of categories selected.
        /// </summary>
        public int GetCurrentCategoryIndex()
        {
            return m_currentCategoryIndex;
        }

        public struct CategoryExportInfo
        {
            public Category category { get; set; }
            public int ObjectCount { get; set; }
        }
    }
}
