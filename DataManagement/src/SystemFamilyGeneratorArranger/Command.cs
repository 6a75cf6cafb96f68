/*
 * Turns a list of data rows into new system family types in a Revit project, and can save one
 * project file per new type. Execute returns Cancelled, so the work goes through Run. Run opens
 * the output project and rejects duplicate type names or BIM object names. It finds exactly one
 * sample instance among ceilings, walls, roofs or floors and duplicates that instance's type once
 * per row. It then writes each row's columns into parameters and rebuilds compound layers from the
 * row's material set. Unless an arrangement file path is set, Run then saves one file per created
 * type and deletes the other created types from each file.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;

using DataManagement;
using System.Data;
using System.IO;
#endregion

namespace SystemFamilyGeneratorArranger
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    [Autodesk.Revit.Attributes.Journaling(Autodesk.Revit.Attributes.JournalingMode.UsingCommandData)]
    public partial class Command : IExternalCommand
    {

        #region Global Variable
        // Save the CommandData object
        //
        private ExternalCommandData m_commandData;

        /// <summary>
        /// Set by Run to the type of the single sample instance; every row's new type is duplicated
        /// from it.
        /// </summary>
        private ElementType starttype = null;
        /// <summary>
        /// The single non-type element that Run finds in the searched categories. Its parameters
        /// act as a fallback target, and it is the element moved and retyped before each save.
        /// </summary>
        private Autodesk.Revit.DB.Element startobject = null;
        // Save all the modified system family types
        private List<ElementType> createdTypes = new List<ElementType>();

        private Dictionary<string, List<string>> arrangedtypes1 = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> arrangedtypes2 = new Dictionary<string, List<string>>();

        // Global materialid and material name dictionary
        //
        private Dictionary<string, ElementId> materialDic = new Dictionary<string, ElementId>();
        private Dictionary<string, ElementId> materialExternalDic = new Dictionary<string, ElementId>();
        private string m_materialFilePath = string.Empty;

        #endregion

        /// <summary>
        /// Reset to false at the start of Run. When it is true at the end of Run, the collected
        /// compound-structure errors are replaced by one fixed message naming Thickness_ForInvalid.
        /// </summary>
        private bool _HasInvalidThickness = false;
        /// <summary>
        /// Duplicate-name handler that answers every conflict with UseDestinationTypes, so the
        /// types already in the destination document are kept.
        /// </summary>
        public class DuplicateTypeHandle : IDuplicateTypeNamesHandler
        {
            DuplicateTypeAction IDuplicateTypeNamesHandler.OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
            {
                return DuplicateTypeAction.UseDestinationTypes;
            }
        }

        /// <summary>
        /// Thickness value reported to the user in the invalid-thickness message at the end of Run.
        /// </summary>
        const double Thickness_ForInvalid = 1234;

        /// <summary>
        /// Multiplies by a fixed factor of 0.00328084 feet per millimetre, so 100 mm gives 0.328084
        /// ft.
        /// </summary>
        private double ConvertMMToFeet(double mm)
        {
            double length = 0;

            length = mm * 0.00328084;   //1mm = 0.00328084Feet

            return length;
        }

        /// <summary>
        /// Fills materialDic with name to id for every material in the active document. When two
        /// materials share a name, the first one collected is kept and later ones are skipped. It
        /// returns true in every case.
        /// </summary>
        private bool GetMaterialDic()
        {
            FilteredElementCollector materials = new FilteredElementCollector(m_commandData.Application.ActiveUIDocument.Document);
            materials.OfCategory(BuiltInCategory.OST_Materials);

            foreach (Element e in materials)
            {
                if (materialDic.ContainsKey(e.Name))
                {
                    continue;
                }
                materialDic.Add(e.Name, e.Id);
            }

            return true;
        }

        /// <summary>
        /// Looks in doc for the first material whose name matches MaterialName, ignoring case. It
        /// copies that material into the active document and returns the id of the copy.
        /// </summary>
        private ElementId GetExternalMaterial(Document doc, string MaterialName)
        {
            FilteredElementCollector materials = new FilteredElementCollector(doc);
            materials.OfCategory(BuiltInCategory.OST_Materials);
            List<ElementId> elelist = new List<ElementId>();
            foreach (Element e in materials)
            {
                if (string.Compare(e.Name, MaterialName, true) == 0)
                {
                    elelist.Add(e.Id);
                    break;
                }
            }

            // When no name matches, the copy is skipped and InvalidElementId is returned.
            if (elelist.Count > 0)
            {
                try
                {
                    Transaction tr = new Transaction(doc, "Copy Material");
                    tr.Start();
                    CopyPasteOptions copyoptions = new CopyPasteOptions();
                    ICollection<ElementId> copiedIds = ElementTransformUtils.CopyElements(
                     doc, elelist,
                     m_commandData.Application.ActiveUIDocument.Document, null, copyoptions);
                    tr.Commit();

                    // Only the first copied id is returned; the loop exits on its first pass.
                    foreach (ElementId id in copiedIds)
                    {
                        return id;
                    }
                }
                catch (Exception ex)
                {
                    // A failed copy is logged and falls through to return InvalidElementId instead
                    // of throwing.
                    MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", ex.Message);
                }
            }

            return ElementId.InvalidElementId;
        }
        /// <summary>
        /// Wraps _SetCompoundStructure so that no exception leaves it. On failure it logs the error
        /// and returns a message starting with a newline that names the row's BIMObjectName. On
        /// success it returns whatever _SetCompoundStructure returns. Run appends any non-empty
        /// result to compoundErrors.
        /// </summary>
        public string SetCompoundStructure(Autodesk.Revit.DB.HostObjAttributes type, DataRow row, Transaction tran)
        {
            try
            {
                return _SetCompoundStructure(type, row, tran);
            }
            catch (Exception ex)
            {
                string msg = string.Format("\nFailed to set compound structure for BIMObjectName={0}, ErrorMessage={1}", row[DataManagementUtils.BIMObjectName], ex.Message);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", msg);

                return msg;
            }
        }
        /// <summary>
        /// Rebuilds the layers of a wall, floor, roof or ceiling type from the row's material set
        /// and writes them back to the type. It opens its own transaction only when tran_setCS is
        /// null. Run passes its open tx2, so the work joins that transaction. The returned string
        /// collects messages written by SetSingleLayer.
        /// </summary>
        public string _SetCompoundStructure(Autodesk.Revit.DB.HostObjAttributes type, DataRow row, Transaction tran_setCS)
        {
            string res = string.Empty;
            // With a caller's transaction the local t stays null, so the commit and rollback below
            // are skipped and the caller keeps control.
            var t = tran_setCS == null ? new Autodesk.Revit.DB.Transaction(m_commandData.Application.ActiveUIDocument.Document, "SetCompoundStructure") : null;
            if (t != null)
            {
                t.Start();
            }
            try
            {
                // The new structure starts as a simple structure built from the type's current
                // layers. Its layers are fully replaced below, but the object carries the settings
                // applied to the type.
                CompoundStructure cs = CompoundStructure.CreateSimpleCompoundStructure(type.GetCompoundStructure().GetLayers());
                if (cs == null)
                    return res;

                #region listing all the value
                {
                    // Writes one comma-separated line per existing layer to the debug output only;
                    // it has no effect on the result.
                    string sep = ",";
                    int index = 0;
                    foreach (var layer in cs.GetLayers())
                    {
                        Debug.WriteLine(index++ + sep + layer.DeckEmbeddingType.ToString() + sep + layer.DeckProfileId.IntegerValue.ToString() + sep + layer.Function.ToString() + sep + layer.LayerCapFlag.ToString() + sep + layer.LayerId.ToString() + sep + layer.MaterialId.IntegerValue.ToString() + sep + layer.Width.ToString());
                    }
                }
                #endregion

                #region set layers of compound structure

                bool bvalid = false;
                List<Autodesk.Revit.DB.CompoundStructureLayer> layers = new List<Autodesk.Revit.DB.CompoundStructureLayer>();
                IList<string[]> exteriorLayers = new List<string[]>();
                IList<string[]> coresLayers = new List<string[]>();
                IList<string[]> interiorLayers = new List<string[]>();
                // A DBNull or non-string cell gives null here, and ParseMaterials then throws. The
                // exception reaches the catch in SetCompoundStructure.
                string materialSet = row[DataManagementUtils.MaterialSetName] as string;
                // A malformed material set leaves the type's structure unchanged and returns an
                // empty string, so Run reports no error for it.
                if (!ParseMaterials(materialSet, ref exteriorLayers, ref coresLayers, ref interiorLayers))
                {
                    return string.Empty;
                }

                //Handle exterior layers
                foreach (var l in exteriorLayers)
                {
                    // A layer for which SetSingleLayer returns null is dropped. Any message it
                    // produces is added to res.
                    var l_new = SetSingleLayer(l, ref res);
                    bvalid = (null != l_new);
                    if (bvalid)
                    {
                        layers.Add(l_new);
                    }
                }
                // Example: three exterior entries with one dropped give exteriorCount 2. Two core
                // layers make interiorStart 4, and one interior layer makes the total 5, so the
                // interior shell count becomes 5 - 4 = 1.
                int exteriorCount = layers.Count;
                foreach (var l in coresLayers)
                {
                    var l_new = SetSingleLayer(l, ref res);
                    bvalid = (null != l_new);
                    if (bvalid)
                    {
                        layers.Add(l_new);
                    }
                }
                int interiorStart = layers.Count;
                foreach (var l in interiorLayers)
                {
                    var l_new = SetSingleLayer(l, ref res);
                    bvalid = (null != l_new);
                    if (bvalid)
                    {
                        layers.Add(l_new);
                    }
                }
                #endregion

                cs.SetLayers(layers);

                // The shell counts are those of the layers actually kept, so a dropped exterior or
                // interior layer does not shift them against the layer list.
                cs.SetNumberOfShellLayers(Autodesk.Revit.DB.ShellLayerType.Exterior, exteriorCount);
                cs.SetNumberOfShellLayers(Autodesk.Revit.DB.ShellLayerType.Interior, layers.Count - interiorStart);

                // Layers are adjusted from both ends at open ends of the host.
                cs.EndCap = Autodesk.Revit.DB.EndCapCondition.Adjust_From_Both;
                Debug.WriteLine("IsVerticallyCompound: " + cs.IsVerticallyCompound.ToString());
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", "NA", "NA", "IsVerticallyCompound: " + cs.IsVerticallyCompound.ToString());

                // An empty layer list leaves the type's structure as it was instead of writing an
                // empty one.
                if (layers.Count > 0)
                    type.SetCompoundStructure(cs);

                if (t != null)
                {
                    t.Commit();
                }

            }
            catch (Exception ex)
            {
                if (t != null)
                {
                    t.RollBack();
                }
                // After rolling back its own transaction, the exception is rethrown so
                // SetCompoundStructure can log it and return a message.
                throw;
            }
            finally
            {
            }

            return res;
        }
        /// <summary>
        /// Splits materialSet on "&lt;br&gt;" into entries. Each entry that contains the text CORE
        /// moves the current region from exterior (0) to core (1) to interior (2). Every other
        /// entry is split on '|' and stored as its fields 1, 2 and 3. Example:
        /// "x|M1|100|1&lt;br&gt;CORE&lt;br&gt;x|M2|200|1&lt;br&gt;CORE&lt;br&gt;x|M3|10|1" gives
        /// one layer in each region. It returns false if field 2 is not a double, if field 3 is not
        /// an int, or if a layer follows a third CORE entry.
        /// </summary>
        private bool ParseMaterials(string materialSet,
            ref IList<string[]> exteriorLayers,
            ref IList<string[]> coresLayers,
            ref IList<string[]> interiorLayers)
        {
            // Empty pieces, such as those from consecutive "<br>" separators, are removed and
            // never reach the field parsing.
            string[] MaterialArr = materialSet.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);

            int tag = 0;//represents the current region of material layers.
            for (var i = 0; i < MaterialArr.Length; ++i)
            {
                var strlayer = MaterialArr[i];
                // Any entry containing the substring CORE counts as a marker, not only an entry
                // that equals it.
                if (strlayer.Contains("CORE"))
                {
                    ++tag;
                    continue;
                }

                {
                    double thickness_tmp = 0;
                    int nLayerFunc = 0;
                    // An entry with fewer than four '|' fields throws IndexOutOfRangeException
                    // here instead of returning false. Parsing follows the current culture's
                    // number format.
                    if (!double.TryParse(strlayer.Split(new char[] { '|' })[2], out thickness_tmp))
                    {
                        return false;
                    }
                    if (!int.TryParse(strlayer.Split(new char[] { '|' })[3], out nLayerFunc))
                    {
                        return false;
                    }
                    // The stored triple keeps fields 1 to 3 as strings; the parsed numbers serve
                    // only as validation.
                    switch (tag)
                    {
                        case 0:
                            {
                                exteriorLayers.Add(new string[] { strlayer.Split(new char[] { '|' })[1], strlayer.Split(new char[] { '|' })[2], strlayer.Split(new char[] { '|' })[3] });
                            }
                            break;
                        case 1:
                            {
                                coresLayers.Add(new string[] { strlayer.Split(new char[] { '|' })[1], strlayer.Split(new char[] { '|' })[2], strlayer.Split(new char[] { '|' })[3] });
                            }
                            break;
                        case 2:
                            {
                                interiorLayers.Add(new string[] { strlayer.Split(new char[] { '|' })[1], strlayer.Split(new char[] { '|' })[2], strlayer.Split(new char[] { '|' })[3] });
                            }
                            break;
                        // Region 3 or more means there were more than two CORE markers, which
                        // makes the whole set invalid.
                        default:
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Shared parameter definitions consulted in Run when a column matches no type or instance
        /// parameter. LoadSharedParameters replaces this list.
        /// </summary>
        private List<ShareParameterData> paramRefs = new List<ShareParameterData>();
        /// <summary>
        /// Downloads a reference file from url into the assembly's folder, at most once per
        /// calendar day, then parses it into paramRefs. If the download fails, the error is logged
        /// and shown, and parsing is still attempted on whatever file is at that path.
        /// </summary>
        private void LoadSharedParameters(string url)
        {
            string d = Path.GetDirectoryName(this.GetType().Assembly.Location);
            // Year, month and day are joined without padding, so some different days produce the
            // same name. For example, month 1 with day 12 and month 11 with day 2 both end in
            // "112".
            string filename = Path.Combine(d, string.Format("downloadedSharedParametersRefFile_{0}{1}{2}.txt", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day));
            MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", "NA", "NA", string.Format("load SharedParameters {0} downloaded from {1}", filename, url));

            // An existing file for today is reused without contacting url.
            if (!File.Exists(filename))
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    try
                    {
                        client.DownloadFile(url, filename);
                    }
                    catch (Exception ex)
                    {
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", "Failed to download reference file from web! error: " + ex.Message);

                        System.Windows.Forms.MessageBox.Show("Failed to download reference file from web! error: " + ex.Message);
                    }
                }
            }

            // Replaces paramRefs completely, whatever the download outcome.
            paramRefs = DataManagement.Utils.ParseParamsFromFile(filename);
        }

        /// <summary>
        /// Creates or rebinds the shared parameter for both the Ceilings and Walls categories
        /// inside the caller's transaction. It returns the helper's success flag.
        /// </summary>
        private bool AddSharedParameter(ShareParameterData sharedParaData, Autodesk.Revit.DB.Transaction tran_AddSharedParameter)
        {
            List<BuiltInCategory> catSet = new List<BuiltInCategory>() { BuiltInCategory.OST_Ceilings, BuiltInCategory.OST_Walls };
            return DataManagement.Utils.CreateRebindingSharedParameter(m_commandData.Application.ActiveUIDocument.Document, catSet, sharedParaData.GroupName, sharedParaData, tran_AddSharedParameter);
        }

        /// <summary>
        /// Parameter names read by InsertNoteObject, in the order their lines are built.
        /// </summary>
        private string[] noteParas = new[]
			{
					"Type",
					"Model",
					"Manufacturer",
					"Fire Rating"
			};

        /// <summary>
        /// Builds text with one "Name:  value" line per parameter of ele whose definition name
        /// matches an entry in noteParas, following noteParas order. It returns true in every case.
        /// </summary>
        private bool InsertNoteObject(Document doc, XYZ location, Element ele)
        {
            string ntText = string.Empty;
            foreach (string s in noteParas)
            {
                foreach (Parameter p in ele.GetParameters(s))
                {
                    if (p.Definition.Name.CompareTo(s) == 0)
                    {
                        // AsValueString gives the value formatted for display, with units where
                        // the parameter has them.
                        ntText += s + ":  " + p.AsValueString() + "\n";
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Revit's own entry point does nothing and reports Cancelled; callers must use Run
        /// instead.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Result.Cancelled;
        }

        /// <summary>
        /// Processes every row in allRecordsForOutName against the project at OutputPath. columns
        /// must list the row's columns in the same order as row.ItemArray, because column i names
        /// the value at index i. rvtPath is the document that is activated again before other
        /// documents are closed.
        /// </summary>
        public Result Run(ExternalCommandData commandData, string rvtPath, ref string message, string OutputPath, IEnumerable<DataRow> allRecordsForOutName, string materialFilePath, List<DataColumn> columns)
        {
            m_materialFilePath = materialFilePath;
            MessageManager.appendLogMessage("NA", "NA", "NA", "NA", string.Format("Open {0} ", OutputPath));

            // OutputPath becomes the active document, and every later use of
            // ActiveUIDocument.Document in this method refers to it until other files are opened.
            commandData.Application.OpenAndActivateDocument(OutputPath);

            _HasInvalidThickness = false;

            m_commandData = commandData;

            Debug.WriteLine(string.Format("{0}\t  1", DateTime.Now.ToLongTimeString()));

            #region Prepare data. Load records to generate family

            // Count() on an IEnumerable may enumerate the whole source each time it is called here
            // and in the loops below.
            if (allRecordsForOutName.Count() == 0)
            {
                message = string.Format("Can not read parameters data from jounral");
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                return Autodesk.Revit.UI.Result.Failed;
            }

            #region parameters checking
            //check if there is duplicated type names
            {
                string res_typename_check;
                List<string> allTypeNames2Check = new List<string>();
                int iTypeNameCount = 0;
                // Compares type names exactly. The first repeat stops the run, and the reported
                // row index is zero-based, so the second row is "Row 1".
                for (int j = 0; j < allRecordsForOutName.Count(); ++j)
                {
                    string iTypeName2Check = allRecordsForOutName.ElementAt(j)[DataManagementUtils.TypeHeader] as string;
                    if (allTypeNames2Check.Contains(iTypeName2Check))
                    {
                        // The message is set, shown in a dialog and logged before Failed is
                        // returned, so the caller receives it through message.
                        message = "Error:There is duplicated Type on Row " + j.ToString() + "!";
                        System.Windows.Forms.MessageBox.Show(message);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                        return Autodesk.Revit.UI.Result.Failed;
                    }
                    else
                    {
                        iTypeNameCount = iTypeNameCount + 1;
                        allTypeNames2Check.Add(iTypeName2Check);
                    }
                }

                res_typename_check = string.Format("{0} type names added", iTypeNameCount);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res_typename_check);
            }

            //check if there is duplicated BIM Object Name
            {
                string res_GUID_check;
                List<string> allGUIDs2Check = new List<string>();
                int iGUIDCount = 0;
                // Same check as above for BIMObjectName values, which must also be unique across
                // the rows.
                for (int j = 0; j < allRecordsForOutName.Count(); ++j)
                {
                    string iGUID2Check = allRecordsForOutName.ElementAt(j)[DataManagementUtils.BIMObjectName] as string;
                    if (allGUIDs2Check.Contains(iGUID2Check))
                    {
                        message = "Error:There is duplicated BIMObjectName on Row " + j.ToString() + "!";
                        System.Windows.Forms.MessageBox.Show(message);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                        return Autodesk.Revit.UI.Result.Failed;
                    }
                    else
                    {
                        allGUIDs2Check.Add(iGUID2Check);
                        iGUIDCount = iGUIDCount + 1;
                    }
                }
                res_GUID_check = string.Format("{0} type names added", iGUIDCount);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res_GUID_check);
            }

            #endregion

            // Collect all the system family of ceiling type in this project
            // aims to get the system family which has the family instance
            //

            Debug.WriteLine(string.Format("{0}\t  2", DateTime.Now.ToLongTimeString()));
            string res = string.Empty;
            string compoundErrors = string.Empty;
            // This transaction only wraps the search for the sample instance; it is rolled back on
            // every failure path and committed after the parameters are read.
            Transaction txGetStartInstances = new Transaction(commandData.Application.ActiveUIDocument.Document, "SelectStartObject");
            txGetStartInstances.Start();
            FilteredElementCollector ceilingCollector = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);
            ceilingCollector.OfCategory(BuiltInCategory.OST_Ceilings);
            // Ceilings are searched first. Walls, roofs and floors are searched in turn only while
            // no sample has been found, so the first category with instances decides.
            foreach (Element inst in ceilingCollector)
            {
                if (!(inst is ElementType))
                {
                    // A second instance in the chosen category ends the run, because each row's
                    // type is duplicated from a single sample.
                    if (null != startobject)
                    {
                        {
                            txGetStartInstances.RollBack();
                            message = "There are more than one start object.";
                            MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                            return Autodesk.Revit.UI.Result.Failed;
                        }
                    }

                    startobject = inst;

                    // starttype is assigned here for ceilings but is assigned again from
                    // startobject below for every category.
                    starttype = commandData.Application.ActiveUIDocument.Document.GetElement(inst.GetTypeId()) as ElementType;
                    res = string.Format("element name: {0}, element id: {1} start object found", inst.Name, inst.Id);
                    MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);
                }
            }

            // This will gets all the parameters and types of parameters of the system family
            // including instance and type parameters
            IList<Parameter> para_ins = new List<Parameter>();
            IList<Parameter> para_typ = new List<Parameter>();

            Debug.WriteLine(string.Format("{0}\t  3", DateTime.Now.ToLongTimeString()));
            if (startobject == null)
            {
                FilteredElementCollector collector = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);
                collector.OfCategory(BuiltInCategory.OST_Walls);
                foreach (Autodesk.Revit.DB.Element inst in collector)
                {
                    if (!(inst is ElementType))
                    {
                        if (null != startobject)
                        {
                            {
                                txGetStartInstances.RollBack();
                                message = "There are more than one start object.";
                                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                                return Autodesk.Revit.UI.Result.Failed;
                            }
                        }

                        startobject = inst;
                        res = string.Format("element name: {0}, element id: {1} start object found", inst.Name, inst.Id);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);
                    }
                }
            }
            if (startobject == null)
            {
                FilteredElementCollector collector = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);
                collector.OfCategory(BuiltInCategory.OST_Roofs);
                foreach (Autodesk.Revit.DB.Element inst in collector)
                {
                    if (!(inst is ElementType))
                    {
                        if (null != startobject)
                        {
                            {
                                txGetStartInstances.RollBack();
                                message = "There are more than one start object.";
                                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                                return Autodesk.Revit.UI.Result.Failed;
                            }
                        }

                        startobject = inst;
                        res = string.Format("element name: {0}, element id: {1} start object found", inst.Name, inst.Id);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);
                    }
                }
            }
            if (startobject == null)
            {
                FilteredElementCollector collector = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);
                collector.OfCategory(BuiltInCategory.OST_Floors);
                foreach (Autodesk.Revit.DB.Element inst in collector)
                {
                    if (!(inst is ElementType))
                    {
                        if (null != startobject)
                        {
                            {
                                txGetStartInstances.RollBack();
                                message = "There are more than one start object.";
                                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                                return Autodesk.Revit.UI.Result.Failed;
                            }
                        }

                        startobject = inst;
                        res = string.Format("element name: {0}, element id: {1} start object found", inst.Name, inst.Id);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);
                    }
                }
            }

            Debug.WriteLine(string.Format("{0}\t  4", DateTime.Now.ToLongTimeString()));
            // None of the four categories holds an instance, so there is nothing to duplicate
            // from.
            if (startobject == null)
            {
                txGetStartInstances.RollBack();
                message = "Can not find the start object.";
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                return Autodesk.Revit.UI.Result.Failed;
            }

            // Collects the sample's instance parameters into para_ins and logs their count.
            int instanceParamCount = 0;
            foreach (Parameter p in startobject.Parameters)
            {
                para_ins.Add(p);
                instanceParamCount = instanceParamCount + 1;
            }
            res = string.Format("{0} instance parameters added", instanceParamCount);
            MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);

            // The sample's type is the template for every row's duplicate.
            starttype = commandData.Application.ActiveUIDocument.Document.GetElement(startobject.GetTypeId()) as ElementType;
            int typeParamCount = 0;
            foreach (Parameter p in starttype.Parameters)
            {
                para_typ.Add(p);
                typeParamCount = typeParamCount + 1;
            }
            res = string.Format("{0} start type parameters added", typeParamCount);
            MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);

            // The search made no model changes, so committing here only closes the transaction.
            txGetStartInstances.Commit();

            Debug.WriteLine(string.Format("{0}\t  4", DateTime.Now.ToLongTimeString()));

            // Fills materialDic from the output project before any row is processed.
            GetMaterialDic();


            Debug.WriteLine(string.Format("{0}\t  6", DateTime.Now.ToLongTimeString()));
            if (allRecordsForOutName.Count() > 0)
            {

                // Each row goes through two transactions: one to duplicate the type and one to set
                // its parameters and layers. A failure in the first skips the row without touching
                // the second.
                for (int jj = 0; jj < allRecordsForOutName.Count(); ++jj)
                {

                    // Duplicate current system family type by csv
                    //
                    ElementType newsystype = starttype;

                    // Duplicate ceiling type
                    //
                    Transaction tx = new Transaction(commandData.Application.ActiveUIDocument.Document, "CreateType");
                    DataRow row = allRecordsForOutName.ElementAt(jj);

                    try
                    {
                        string typeName = row[DataManagementUtils.TypeHeader] as string;
                        tx.Start();
                        message = string.Format("Create Type {0}...", typeName);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", message);

                        // Duplicate gives the new type the row's type name; a name already in use
                        // throws and lands in the catch below.
                        newsystype = starttype.Duplicate(typeName);

                        tx.Commit();
                    }
                    catch (Exception ex)
                    {
                        // A row whose type cannot be duplicated, for example because the name
                        // already exists, is skipped and logged. It does not reach createdTypes.
                        tx.RollBack();
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, (string)row[DataManagementUtils.BIMObjectName], MessageManager.s_failedStr, "NA", "Type: " + (string)row[DataManagementUtils.BIMObjectName] + " failed. \n " + ex.Message);
                        continue;
                    }


                    // For each csv name-value pair, set it to revit ceiling system family type copy
                    //
                    string error_msg = string.Empty;
                    // tx2 is shared by every parameter write, shared-parameter binding and
                    // compound-structure change for this row, and is committed once at the end of
                    // the row.
                    Transaction tx2 = new Transaction(commandData.Application.ActiveUIDocument.Document, "Add Shared Parameter");
                    tx2.Start();
                    // Each cell is matched to a parameter by column name: first on the new type,
                    // then on the sample instance, then through a shared parameter. Only the first
                    // matching name on the type or instance is written.
                    for (int i = 0; i < (row.ItemArray.Count()); i++)
                    {
                        bool instparaok = false;
                        bool typeparaok = false;
                        string keyword = columns[i].ColumnName;
                        // These identity columns are not parameters and are skipped. Only
                        // GlasshouseGUID is compared ignoring case; the other three must match
                        // exactly.
                        if (0 == string.Compare(keyword, DataManagementUtils.GlasshouseGUID, true) ||
                            0 == string.Compare(keyword, DataManagementUtils.TypeHeader) ||
                            0 == string.Compare(keyword, DataManagementUtils.MaterialSetName) ||
                            0 == string.Compare(keyword, DataManagementUtils.BIMObjectName))
                        {
                            string resTemp = string.Format("GLGUID: {0}, TypeHeader: {1}, MaterialSetName: {2}, BIMObjectName: {3} ignored", DataManagementUtils.GlasshouseGUID, DataManagementUtils.TypeHeader, DataManagementUtils.MaterialSetName, DataManagementUtils.BIMObjectName);
                            MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_ignoredStr, "NA", resTemp);
                            continue;
                        }

                        // The column name is mapped to a Revit parameter name. When no mapping
                        // exists, the column name itself is used.
                        string revitParaName = DataManagementUtils.property_sets.GetRPNbyGLPN(keyword);
                        if (string.IsNullOrEmpty(revitParaName))
                        {
                            MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, keyword, MessageManager.s_ignoredStr, "NA", "GetRPNbyGLPN failed at the column, then use the column name ");
                            revitParaName = keyword;
                        }
                        string pvalue = row.ItemArray[i] as string;

                        {
                            // A type parameter with the exact name takes priority, and any error
                            // text from setting it is added to error_msg.
                            foreach (Parameter p in newsystype.Parameters)
                            {
                                if (p.Definition.Name == revitParaName)
                                {
                                    error_msg = error_msg + DataManagement.Utils.SetParameterValue(commandData.Application.ActiveUIDocument.Document, p, pvalue, tx2);
                                    typeparaok = true;

                                    res = string.Format("ParaName: {0}, pvalue: {1} cannot be set", revitParaName, pvalue);
                                    MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, p.Definition.Name, MessageManager.s_ignoredStr, "NA", res);
                                    break;
                                }
                            }
                        }

                        {
                            // The sample instance is tried only when no type parameter matched. A
                            // value written here changes the one sample instance, not the new
                            // type.
                            if (typeparaok == false)
                            {
                                foreach (Parameter p in startobject.Parameters)
                                {
                                    if (p.Definition.Name == revitParaName)
                                    {
                                        error_msg = error_msg + DataManagement.Utils.SetParameterValue(commandData.Application.ActiveUIDocument.Document, p, pvalue, tx2);
                                        instparaok = true;

                                        res = string.Format("ParaName: {0}, pvalue: {1} cannot be set", revitParaName, pvalue);
                                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, p.Definition.Name, MessageManager.s_ignoredStr, "NA", res);
                                        break;
                                    }
                                }
                            }
                        }
                        // When neither the type nor the instance has the parameter, it is created
                        // as a shared parameter and then set on the new type.
                        if (typeparaok == false && instparaok == false)
                        {

                            // A definition from the reference file is preferred. Otherwise a text
                            // parameter in the common group is created under the mapped name.
                            ShareParameterData sharedParaData = paramRefs.FirstOrDefault(x => string.Compare(x.ParamName, revitParaName) == 0);
                            if (sharedParaData == null)
                            {
                                sharedParaData = new ShareParameterData(revitParaName, ParameterType.Text, DataManagement.Utils.CommonGroup, true);
                            }

                            message = string.Format("Try to update parameter {0}...", sharedParaData.ParamName);
                            MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, sharedParaData.ParamName, MessageManager.s_ignoredStr, "NA", message);

                            // After binding, the parameter is looked up by name on the new type.
                            // If the lookup finds nothing, the value is silently not set.
                            if (AddSharedParameter(sharedParaData, tx2))
                            {
                                Autodesk.Revit.DB.Parameter p = newsystype.LookupParameter(sharedParaData.ParamName);
                                string currerr = string.Empty;
                                if (null != p)
                                {
                                    currerr = DataManagement.Utils.SetParameterValue(commandData.Application.ActiveUIDocument.Document, p, pvalue, tx2);
                                    error_msg = error_msg + currerr;
                                    if (!string.IsNullOrEmpty(currerr))
                                    {
                                        message = string.Format("Parameter set failed: {0}.", sharedParaData.ParamName);
                                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, sharedParaData.ParamName, MessageManager.s_failedStr, "NA", message);
                                    }
                                }

                                res = string.Format("ParaName: {0} shared param added", sharedParaData.ParamName);
                                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, sharedParaData.ParamName, MessageManager.s_ignoredStr, "NA", res);
                            }
                        }
                    }

                    // Only types that can carry compound layers, such as wall, floor, roof and
                    // ceiling types, get a rebuilt structure. Its errors are collected for one
                    // dialog at the end of the run.
                    if (newsystype as HostObjAttributes != null)
                    {
                        string errCompoundStructure = SetCompoundStructure((Autodesk.Revit.DB.HostObjAttributes)newsystype, row, tx2);
                        if (!string.IsNullOrEmpty(errCompoundStructure))
                        {
                            compoundErrors += "\n" + errCompoundStructure;
                        }
                    }
                    // The type is recorded even when some parameters failed, so it is still saved
                    // and cleaned up below.
                    createdTypes.Add(newsystype);

                    // Parameter errors are shown in a dialog after each row, so the user sees one
                    // dialog for each row that has failures.
                    if (error_msg != string.Empty)
                    {
                        message = string.Format("Parameters Setting Failed: " + error_msg);
                        System.Windows.Forms.MessageBox.Show(message);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                    }
                    else
                    {
                        res = string.Format("ParaName: {0} new element type added ", newsystype.Name);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_ignoredStr, "NA", res);
                    }


                    // Commits this row's parameter values, shared-parameter bindings and compound
                    // structure together.
                    tx2.Commit();
                }
            }
            else
            {
                message = "The families parameters not found.";
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_failedStr, "NA", message);
                return Autodesk.Revit.UI.Result.Failed;
            }

            Debug.WriteLine(string.Format("{0}\t  7", DateTime.Now.ToLongTimeString()));

            // The below codes save the document once per created type
            //
            if (FormArranger.ar_arrangementFilepath == "")
            {
                // The per-type save runs only when no arrangement file path is set. Otherwise the
                // new types stay in the output project and this method saves nothing.
                var doc = commandData.Application.ActiveUIDocument.Document;
                Autodesk.Revit.ApplicationServices.Application app = doc.Application;

                Autodesk.Revit.DB.Transaction tx = new Transaction(doc);

                ElementId typeId = startobject.GetTypeId();
                string viewname = doc.ActiveView.Name;
                IList<ElementId> copiedIds = new List<ElementId>();
                copiedIds.Add(startobject.Id);
                tx.Start("MoveToOrigin");

                // A line-based sample is moved so that its start point lands at the origin. Any
                // other sample is moved so that the XY centre of its bounding box in the active
                // view lands at the origin, with Z unchanged.
                LocationCurve elelocationcurve = commandData.Application.ActiveUIDocument.Document.GetElement(copiedIds[0]).Location as LocationCurve;
                XYZ newPoint = new Autodesk.Revit.DB.XYZ(0, 0, 0);
                if (null != elelocationcurve)
                {
                    // A line-based sample is moved by the negative of its start point. For
                    // example, a wall starting at (10,5,0) is moved by (-10,-5,0).
                    newPoint = -elelocationcurve.Curve.GetEndPoint(0);
                }
                else
                {
                    BoundingBoxXYZ bb = commandData.Application.ActiveUIDocument.Document.GetElement(copiedIds[0]).get_BoundingBox(doc.ActiveView);
                    // Example: a box from (2,4,1) to (6,8,3) gives a move of (-4,-6,0), so only
                    // the XY centre reaches the origin.
                    newPoint = new XYZ(-0.5 * (bb.Min.X + bb.Max.X), -0.5 * (bb.Min.Y + bb.Max.Y), 0);
                }
                Autodesk.Revit.DB.ElementTransformUtils.MoveElements(commandData.Application.ActiveUIDocument.Document, copiedIds, newPoint);
                tx.Commit();

                #region collect the names of the created types
                // These names decide below which types are deleted from each saved file.
                IList<string> typenames = new List<string>();
                int typeNameCount = 0;
                foreach (Autodesk.Revit.DB.ElementType t in createdTypes)
                {
                    typenames.Add(t.Name);
                    typeNameCount = typeNameCount + 1;
                }
                res = string.Format("{0} wall type names added", typeNameCount);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);
                #endregion

                #region Save the document for each of the types
                IList<string> filePaths = new List<string>();
                int fileCount = 0;
                // The sample is switched to each created type in turn and the project is saved
                // under that type's name. Every file therefore holds all created types, with the
                // sample using one of them.
                foreach (Autodesk.Revit.DB.ElementType newsystype in createdTypes)
                {
                    tx.Start("ChangeTypeId");
                    startobject.ChangeTypeId(newsystype.Id);
                    tx.Commit();

                    // Each type is saved to a file of its own, named after the type, beside OutputPath.
                    string typePath = Path.Combine(Path.GetDirectoryName(OutputPath), newsystype.Name + Path.GetExtension(OutputPath));
                    // Example: with an OutputPath of base.rvt in folder D, type W1 is saved as
                    // W1.rvt in D. After SaveAs, doc refers to the file just written.
                    doc.SaveAs(typePath);

                    filePaths.Add(typePath);
                    fileCount = fileCount + 1;
                }
                res = string.Format("{0} files added", fileCount);
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);

                // The active document cannot be closed through the API, so rvtPath is activated
                // first and doc is then closed without saving; its last state is already on disk.
                commandData.Application.OpenAndActivateDocument(rvtPath);
                doc.Close(false);
                #endregion

                MessageManager.appendLogMessage("NA", "NA", "NA", "NA", "delete the type unused...");
                IList<Document> docs = new List<Document>();
                // Each saved file is reopened, and the created types other than the one in use are
                // deleted from it.
                foreach (string filepath in filePaths)
                {
                    Document newdoc = commandData.Application.OpenAndActivateDocument(filepath).Document;
                    docs.Add(newdoc);

                    FilteredElementCollector collector = new FilteredElementCollector(newdoc);
                    // Types are gathered by the runtime class of starttype, so only types of the
                    // same kind, such as all wall types, are candidates.
                    ICollection<ElementId> typeelements = collector.OfClass(starttype.GetType()).ToElementIds();
                    IList<ElementId> typeIdsToDelete = new List<ElementId>();

                    FilteredElementCollector collectorinst = new FilteredElementCollector(newdoc);
                    ICollection<ElementId> instanceIds = collectorinst.OfClass(startobject.GetType()).ToElementIds();
                    string sysUsedName = string.Empty;
                    // Only the first instance found of the sample's class is read, and its Name is
                    // taken as the name to keep.
                    foreach (ElementId typeel in instanceIds)
                    {
                        sysUsedName = newdoc.GetElement(typeel).Name;
                        res = string.Format("{0} wall found", sysUsedName);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);
                        break;
                    }

                    foreach (ElementId typeel in typeelements)
                    {
                        var typeinst = newdoc.GetElement(typeel) as ElementType;
                        // A type is deleted only if it is one of the created types or carries the
                        // FamilyType_ToBeDeleted name, compared ignoring case. Other types of the
                        // same class stay.
                        if (typenames.Contains(typeinst.Name) ||
                            0 == string.Compare(typeinst.Name, DataManagementUtils.FamilyType_ToBeDeleted, true))
                        {
                            // The type whose name equals the kept name survives, so each file
                            // retains the type its sample uses.
                            if (typeinst.Name != sysUsedName)
                            {
                                typeIdsToDelete.Add(typeel);
                                res = string.Format("type name: {0} will be deleted", typeinst.Name);
                                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);
                            }
                        }
                    }
                    Transaction txDe = new Transaction(newdoc);
                    txDe.Start("DeleteTypesUnused");
                    newdoc.Delete(typeIdsToDelete);
                    txDe.Commit();
                }

                // rvtPath is activated again so the reopened files are no longer active and can be
                // closed.
                commandData.Application.OpenAndActivateDocument(rvtPath);

                IList<string> restfilePaths = new List<string>();
                foreach (Document ndoc in docs)
                {
                    try
                    {
                        restfilePaths.Add(ndoc.PathName);
                        // Close with no argument saves pending changes, which is how the deletions
                        // reach the files. A failure is logged and the loop moves on to the next
                        // document.
                        ndoc.Close();
                    }
                    catch (Exception ex)
                    {
                        res = string.Format("file path name: {0} failed to add to filePaths", ndoc.PathName);
                        MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", MessageManager.s_succeededStr, "NA", res);
                    }
                }
            }

            // All compound-structure errors collected from every row are logged and shown in a
            // single dialog at the end.
            if (!string.IsNullOrEmpty(compoundErrors))
            {
                if (_HasInvalidThickness)
                {
                    // The invalid-thickness note replaces the collected error text instead of
                    // being appended to it.
                    compoundErrors = string.Format("\n{0}{1}\n", "One or more materials has thickness of 0 or less. Value has been changed to ", Thickness_ForInvalid);
                }
                MessageManager.appendLogMessage(DataManagementUtils.S_currentVersion, "NA", "NA", "NA", compoundErrors);
                System.Windows.Forms.MessageBox.Show(compoundErrors);
            }

            // Succeeded is returned even when rows were skipped or parameters failed; those
            // problems reach the user only through the log and dialogs.
            return Result.Succeeded;
        }
        #endregion
    }
}
