using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Net;

using Microsoft.VisualBasic.FileIO;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Collections;
using DataManagement.Properties;

namespace DataManagement
{
    public class Utils
    {
        /// <summary>
        /// Group name given to parameters whose group id is not declared in the shared parameter
        /// file.
        /// </summary>
        public static readonly string CommonGroup = "Standard parameters";

        /// <summary>
        /// Return CSV file data table of a given file
        /// 1) generate a new datatable from it's first row
        /// 2) then populate each record to this new datatable
        /// </summary>
        /// <param name="filePath">CSV file path</param>
        /// <param name="noFilter">True if the filter (selected list by a person as a follow up to the data in the parameters csv file)shouldn't be applied while reading the values from csv</param>
        /// <returns></returns>
        public static DataTable GetDataTableFromCSVFile(string filePath, bool noFilter = true)
        {
            DataTable csvData = new DataTable();

            try
            {
                if (File.Exists(filePath) == false)
                {
                    // A missing path that is not an absolute URI is passed on unchanged, and
                    // TextFieldParser then throws.
                    if (Uri.IsWellFormedUriString(filePath, UriKind.Absolute))
                    {
                         filePath = DownloadURL(filePath);
                    }
                }
                using (TextFieldParser csvReader = new TextFieldParser(filePath))
                {
                    csvReader.SetDelimiters(new string[] { "," });
                    csvReader.HasFieldsEnclosedInQuotes = true;

                    //Read columns from first row
                    string[] columnRow = csvReader.ReadFields();

                    //add the columns to the datatable
                    foreach (string columnString in columnRow)
                    {
                        // Asterisks are trimmed from both ends of a header, e.g. "*Width*" becomes
                        // "Width". Two headers that trim to the same name make Columns.Add throw.
                        char[] charsToTrim = { '*' };
                        string cName = columnString.Trim(charsToTrim);
                        DataColumn datacolumn = new DataColumn(cName);
                        datacolumn.AllowDBNull = true;
                        csvData.Columns.Add(datacolumn);
                    }

                    MessageManager.appendLogMessage("NA", "NA", MessageManager.s_ignoredStr, "NA", string.Format("Applying filtering by the selected GUIDs: {0}", ApplicationSharedInfo.parameterValueList.ToSingleString(';')));

                    //read the values frm the seconed row
                    int i = 0;
                    //Read and Add rows to the datatable
                    while (!csvReader.EndOfData)
                    {
                        string[] fieldData = csvReader.ReadFields();

                        //Making null value as empty
                        DataRow dr = csvData.NewRow();
                        // A row with more fields than the header throws on dr[j]. A row with fewer
                        // fields leaves the remaining columns as DBNull.
                        for (int j = 0; j < fieldData.Length; j++)
                        {
                            if (fieldData[j] == null)
                                fieldData[j] = string.Empty;

                            dr[j] = fieldData[j];

                        }


                        // The first data row is always kept, whatever the filter. Later rows are
                        // kept only when their first field is in the selected list.
                        if (i == 0 || noFilter || ApplicationSharedInfo.parameterValueList.Contains(fieldData[0]))
                        {
                            csvData.Rows.Add(dr);
                            if (!noFilter)
                            {
                                //for log appending
                                if (i == 0)
                                {
                                    MessageManager.appendLogMessage("NA", "NA", MessageManager.s_succeededStr, "NA", string.Format("CSV record passed the filter because it is the first row(basic family): {0}", fieldData[0]));
                                }
                                else
                                {
                                    MessageManager.appendLogMessage("NA", "NA", MessageManager.s_succeededStr, "NA", string.Format("CSV record passed the filter by matching GUID: {0}", fieldData[0]));
                                }
                            }
                        }

                        i++;
                    }

                    
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return csvData;
        }

        /// <summary>
        /// Download the file at the given url.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string DownloadURL(string url)
        {

            // Every download goes to the same file name, so each call overwrites the previous
            // download.
            string defaultTempDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FamilyUpdater");
            string defaultFilePath = Path.Combine(defaultTempDirPath, "downloadedCSV.csv");
            Directory.CreateDirectory(defaultTempDirPath);

            //If the file can't be dowenloaded for some reason then try to download it and save it to my documents
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadFile(url, defaultFilePath);
            }

            if (File.Exists(defaultFilePath))
            {
                return defaultFilePath;
            }

            // An empty string is returned only when the download call completes but leaves no
            // file.
            return string.Empty;
        }

        /// <summary>
        /// Delete all the output fileson the given path
        /// </summary>
        /// <param name="outputLocation"></param>
        public static int ClearOutputFiles(string outputLocation)
        {
            DirectoryInfo outputDirInfo = new DirectoryInfo(outputLocation);
            // get an array of all the files in the outputDirInfo 
            foreach (FileInfo fi in outputDirInfo.GetFiles("*.pcp", System.IO.SearchOption.TopDirectoryOnly))
            {
                // deletes each file in the directory
                File.Delete(fi.FullName);
            }
            // The result is always 0; a missing directory or a locked file throws instead.
            return 0;
        }

        /// <summary>
        /// Update a global parameter in a revit model
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="paraName"></param>
        /// <returns></returns>
        public static int UpdateGlobalParameter(Autodesk.Revit.DB.Document doc, string paraName, string paraValue)
        {
            // Status codes: 0 set, -2 globals not allowed, -3 name not found, -4 not a
            // GlobalParameter, -5/-6/-7 value did not parse, -8 no value, -9 other value type.
            int status = 0;

            // Find Global Parameters 
            if (!GlobalParametersManager.AreGlobalParametersAllowed(doc))
                return -2;

            ElementId globalParaId = GlobalParametersManager.FindByName(doc, paraName);
            if (globalParaId == ElementId.InvalidElementId)
                return -3;

            GlobalParameter globalPara = doc.GetElement(globalParaId) as GlobalParameter;
            if (globalPara == null)
                return -4;



            // Modify Global Parameter
            ParameterValue paraValueSettings = globalPara.GetValue();

            if (paraValueSettings.IsSameType(new StringParameterValue()))
            {
                StringParameterValue spvToSet = new StringParameterValue(paraValue);
                // No transaction is opened here, so the caller must have one running for SetValue
                // to modify the document.
                globalPara.SetValue(spvToSet);
            }
            else if (paraValueSettings.IsSameType(new ElementIdParameterValue()))
            {
                int iID = -1;
                if (int.TryParse(paraValue, out iID))
                {
                    ElementIdParameterValue iPara = new ElementIdParameterValue(new ElementId(iID));
                    globalPara.SetValue(iPara);
                }
                else
                {
                    status = -5;
                }
            }
            else if (paraValueSettings.IsSameType(new IntegerParameterValue()))
            {
                int iValue = -1;
                if (int.TryParse(paraValue, out iValue))
                {
                    IntegerParameterValue iPara = new IntegerParameterValue(iValue);
                    globalPara.SetValue(iPara);
                }
                else
                {
                    status = -6;
                }
            }
            else if (paraValueSettings.IsSameType(new DoubleParameterValue()))
            {
                double doubleValue = -1;
                // The text is read with the document's display units and converted to internal
                // units, e.g. "1000" in a millimetre document becomes about 3.2808 feet.
                if (UnitFormatUtils.TryParse(doc.GetUnits(), globalPara.GetDefinition().UnitType, paraValue, out doubleValue))
                {
                    DoubleParameterValue iPara = new DoubleParameterValue(doubleValue);
                    globalPara.SetValue(iPara);
                }
                else
                {
                    status = -7;
                }
            }
            else if (paraValueSettings.IsSameType(new NullParameterValue()))
            {
                status = -8;
            }
            else
            {
                status = -9;
            }

            return status;
        }

        /// <summary>
        /// input the location of a shared parameter file, parse this file and get all parameters from this file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static List<ShareParameterData> ParseParamsFromFile(string file)
        {
            // A missing file gives null, while a file without PARAM lines gives an empty list.
            if (!File.Exists(file))
                return null;
            List<ShareParameterData> parameters = new List<ShareParameterData>();
            Dictionary<string, string> groups = new Dictionary<string, string>();
            using StreamReader reader = new StreamReader(file);

            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();

                // Lines starting with "*" or "#" are header and comment lines of the shared
                // parameter file and carry no group or parameter.
                if (line.StartsWith("*") || line.StartsWith("#"))
                {
                }
                else if (line.StartsWith("GROUP"))
                {
                    string[] items = line.Split(new char[] { '\t' });
                    // Some users may open the conditon with something
                    // else other than tab, which would end up in error
                    if (items.Count() != 3)
                        continue;

                    groups.Add(items[1], items[2]);
                }
                else if (line.StartsWith("PARAM"))
                {
                    string[] items = line.Split(new char[] { '\t' });
                    // Some users may open the conditon with something
                    // else other than tab, which would end up in error
                    if (items.Count() != 7)
                        continue;

                    string paramName = items[2];
                    string paramType = items[3];
                    ParameterType type = ParameterType.Text;
                    foreach (ParameterType t in Enum.GetValues(typeof(ParameterType)))
                    {
                        // The type name must match an enum name exactly, case included; an unknown
                        // type falls back to Text.
                        if (string.Compare(Enum.GetName(typeof(ParameterType), t), paramType) == 0)
                        {
                            type = t;
                            break;
                        }
                    }

                    string id = items[5];
                    // Groups must be declared before the PARAM lines that use them; an unknown id
                    // falls back to CommonGroup.
                    string paramGroup = groups.ContainsKey(id) ? groups[id] : CommonGroup;

                    // Only the exact text "1" makes the parameter visible.
                    bool visible = "1" == items[6];

                    
                    parameters.Add(new ShareParameterData(paramName, type, paramGroup, visible));
                }
            }
            reader.Close();

            return parameters;
        }

        public static bool CreateRebindingSharedParameter(Document revitDoc, IList<BuiltInCategory> categories, string groupName, ShareParameterData parameter, Transaction tran_AddSharedParameter = null)
        {
            // An empty category list is rejected before any lookup. A null category, a null
            // binding or a null definition skips that category without affecting the result.
            if (categories.Count == 0) return false;
            try
            {
                Autodesk.Revit.ApplicationServices.Application creApp = revitDoc.Application;
                //will create new categoryset containing only adding one parameter at a time here , so may causing one cateogry having more than once shared param binding.
                CategorySet categorySet = creApp.Create.NewCategorySet();

                foreach (BuiltInCategory b in categories)
                {
                    ElementBinding elementBinding = null;
                    Definition definition = null;
                    bool alreadyHave = false;
                    bool willAdd = false;
                    if (DocHasShareParameter(revitDoc, parameter.ParamName, ref elementBinding, ref definition))
                    {
                        // HasShareParameter skips instance bindings, so a parameter bound only as
                        // instance counts as missing here, and the category is appended to that
                        // existing instance binding.
                        if (HasShareParameter(revitDoc, b, parameter.ParamName))
                        {
                            //need do nothing
                            alreadyHave = true;
                        }
                        //Parameter exists but on a different category. Do something 
                        else
                        {
                            //if elementbinding!=null, means there's an element bound to this definition already in this project(in multiple categories)

                            if (elementBinding == null)
                            {
                                CategorySet cs = creApp.Create.NewCategorySet();
                                //the cs is the same as the original binding if the def already exists in the project,but we can't change that anyway!!!
                                //we only deals with cases where the def doesn't exist in the project and it's gonna be newly added
                                Category thiscategory = revitDoc.Settings.Categories.get_Item(b);
                                if (thiscategory == null)
                                {
                                    continue;
                                }

                                cs.Insert(thiscategory);
                                elementBinding = creApp.Create.NewTypeBinding(cs);
                            }

                            if (elementBinding == null || definition == null)
                            {
                                continue;
                            }

                            // The method opens and commits its own transaction only when none is
                            // passed; a passed transaction must already be started by the caller.
                            Transaction tran = (tran_AddSharedParameter == null) ? new Transaction(revitDoc, "binding Shared Params") : null;
                            if (tran != null)
                            {
                                tran.Start();
                            }

                            //append new category, if the  def has been used before. The appended can't lower the category number

                            elementBinding.Categories.Insert(revitDoc.Settings.Categories.get_Item(b));

                            //if the parameter is not in specified parameter group , the param (creation) will be failed.
                            //the Ral keyes for the family (shared parameters csv) may come from multiple groups, thus should support it!
                            try
                            {
                                var builtInParameterGroup = definition.ParameterGroup;
                                // Definitions read from a shared parameter file can report
                                // INVALID, so the group is resolved from the owning definition
                                // group's name, falling back to "General".
                                if (builtInParameterGroup == BuiltInParameterGroup.INVALID) //INVALID=-1 if csv paramters is not created by shared parameter
                                {
                                    // Get the group by name
                                    ExternalDefinition externaldef = definition as ExternalDefinition;

                                    string externalGroupName = "General";

                                    if (externaldef != null && externaldef.OwnerGroup != null && !string.IsNullOrEmpty(externaldef.OwnerGroup.Name))
                                    {
                                        externalGroupName = externaldef.OwnerGroup.Name;
                                    }

                                    if (externalGroupName != null)
                                    {

                                        var newBILookup = new BuiltInParameterGroupLookup();
                                        builtInParameterGroup = newBILookup[externalGroupName];

                                    }
                                }

                                // Insert fails when the definition is already bound, so ReInsert
                                // then replaces that binding's category set with the enlarged one.
                                // A failure is only shown; the loop and the commit still go on.
                                if (!revitDoc.ParameterBindings.Insert(definition, elementBinding, builtInParameterGroup))
                                {
                                    if (!revitDoc.ParameterBindings.ReInsert(definition, elementBinding, builtInParameterGroup))
                                    {
                                        MessageBox.Show(string.Format("Error in Binding Shared Param: {0}", definition.Name));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(string.Format("Error in Binding Shared Param: {0}", ex.Message));
                            }

                            if (tran != null)
                            {
                                var status = tran.Commit();
                                if (status != TransactionStatus.Committed)
                                    MessageBox.Show("rebinding Problem");
                            }
                        }
                    }
                    else
                    {
                        //how about if the (revit) shared parameter (file) hasn't been loaded at all, causing the inavailability of the definition?
                        willAdd = true;
                    }
                    if (alreadyHave)
                    { }
                    else if (willAdd)//not HasShareParameter(
                    {
                        Category thiscategory = revitDoc.Settings.Categories.get_Item(b);
                        if (thiscategory == null)

                        {
                            continue;
                        }
                        categorySet.Insert(thiscategory);
                    }
                    else
                    {
                        continue;
                    }
                }

                // Any collected category means at least one category could not get the parameter,
                // so the result is false even if other categories were bound.
                if (!categorySet.IsEmpty)
                {
                    MessageManager.appendLogMessage("NA", parameter. ParamName, "FAIL", "NA", "The parameter is not found in the sharedparameters file");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                string loginfo = "Failed to create shared parameters due to exception: " + ex.ToString();
                MessageManager.appendLogMessage("NA", parameter.ParamName, "NA", "NA", loginfo);
                //log big exception 
                return false;
            }
        }

        /// <summary>
        /// Check the required shared parameter has been load into the doc already
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="paramName"> The parameter to check</param>
        /// <returns></returns>
        public static bool DocHasShareParameter(Document revitDoc, string paramName,ref ElementBinding existingbinding,ref Definition def)
        {
            // Check Existing Parameter and it's categories assiagned to
            BindingMap bindingMap = revitDoc.ParameterBindings;
            DefinitionBindingMapIterator itor = bindingMap.ForwardIterator();
            itor.Reset();
            while (itor.MoveNext())
            {
                Definition definition = itor.Key;
                // Existing
                if (String.Compare(definition.Name, paramName, true) == 0)
                {
                    ElementBinding binding=(bindingMap.get_Item(definition))as ElementBinding;
                    existingbinding = binding;
                    def = definition;
                    return true;
                }
            }

            //not loaded to doc yet?
            var thisapp = revitDoc.Application;
            // With no shared parameter file set this is null and the loop throws;
            // CreateRebindingSharedParameter's catch turns that into a logged false.
            DefinitionFile spFile = thisapp.OpenSharedParameterFile();
            foreach (DefinitionGroup dg in spFile.Groups)
            {
                foreach (Definition d in dg.Definitions)
                {
                    if (String.Compare(d.Name, paramName, true) == 0)
                    {
                        //shared file doesn't have to create a binding ...?
                        existingbinding = null;
                        def = d;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///  Check the required shared parameter categories has contains 
        /// </summary>
        /// <param name="revitDoc"></param>
        /// <param name="category">The category to check</param>
        /// <returns></returns>
        public static bool HasShareParameter(Document revitDoc, BuiltInCategory category, string paramName)
        {
            // Check Existing Parameter and it's categories assiagned to outside the paramName thing
            BindingMap bindingMap = revitDoc.ParameterBindings;

            DefinitionBindingMapIterator itor = bindingMap.ForwardIterator();
            itor.Reset();
            while (itor.MoveNext())
            {
                Definition definition = itor.Key;        // Existing

                if (String.Compare(definition.Name, paramName, true) != 0)
                    continue;

                ElementBinding binding = (bindingMap.get_Item(definition)) as ElementBinding;
                // Instance Parameter has attached
                if (binding is InstanceBinding)
                    continue;

                CategorySet categories = binding.Categories;
                foreach (Category ca in categories)
                {
                    // The BuiltInCategory value equals the integer id of its category, e.g.
                    // OST_Walls is -2000011.
                    if ((int)category == ca.Id.IntegerValue)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// No transaction started
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="p">parammeter of a family</param>
        /// <param name="value"></param>
        /// <returns>the name list of all unchanged parameter</returns>
        public static string SetParameterValue(Document doc, Parameter p, string value, Transaction tran_AddSharedParameter)
        {
            string unchanged = string.Empty;

            double d = 0;
            int a = 0;
            bool canSet = false;

            // Read-only parameters return early without opening a transaction and are not reported
            // as unchanged.
            if (p.IsReadOnly)
                return unchanged;

            Transaction tran = (tran_AddSharedParameter == null) ? new Transaction(doc, "SetValue") : null;
            if (tran != null)
            {
                tran.Start();
            }

            switch (p.StorageType)
            {
                case StorageType.Double:
                    double.TryParse(value, out d);
                    // SetValueString reads the text in display units. The raw Set fallback uses
                    // internal units, and an unparsable text falls back to 0.
                    canSet = p.SetValueString(value);
                    if (!canSet)
                        canSet = p.Set(d);
                    break;
                case StorageType.Integer:
                    int.TryParse(value, out a);
                    canSet = p.SetValueString(value);
                    if (!canSet)
                        canSet = p.Set(a);
                    break;
                default:
                    canSet = p.Set(value);
                    break;
            }

            if (tran != null)
            {
                var status = tran.Commit();
                if (status != TransactionStatus.Committed)
                {
                    tran.RollBack();
                }
            }

            if (!canSet)
                unchanged += p.Definition.Name + ", ";
            return unchanged;
        }
    }
    
}
