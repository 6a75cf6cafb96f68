/*
 * Reads shared parameter text files into ShareParameterData records and binds such records as
 * instance shared parameters to Revit categories. It also provides small helpers for downloading
 * with retries, worksharing checkout, family names, login state and underscore doubling.
 * CreateSharedParameter calls HasShareParameter to leave out categories that already carry a
 * parameter. It then points the application's SharedParametersFilename at a fresh file in the
 * assembly folder while it creates definitions. When the call succeeds and a previous name was
 * set, it switches back to that name.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace FamilyExporter
{
    public class Utils
    {
        public static readonly string CommonGroup = "Standard parameters";
        /// <summary>
        /// Returns null when the file is missing and an empty list when no PARAM line qualifies.
        /// Lines are read in order, so a PARAM line finds its group only if that GROUP line came
        /// before it.
        /// </summary>
        public static List<ShareParameterData> ParseParamsFromFile(string file)
        {
            if (!File.Exists(file))
                return null;

            //Shared parameters needed, read from shared parameters files
            List<ShareParameterData> revitParameters = new List<ShareParameterData>();

            //Groups in shared parameter file
            Dictionary<string, string> groupDic = new Dictionary<string, string>();

            using StreamReader reader = new StreamReader(file);
            while (!reader.EndOfStream)
            {
                String line = reader.ReadLine();
                // Lines starting with '*' or '#' are header or comment lines and carry no data.
                if (line.StartsWith("*") || line.StartsWith("#"))
                    continue;
                else if (line.StartsWith("GROUP"))
                {
                    string[] itemsGroup = line.Split(new[] { '\t' });
                    // A GROUP line is used only with exactly three tab-separated fields, id then
                    // name. A repeated id makes Dictionary.Add throw.
                    if (itemsGroup.Count() != 3)
                        continue;
                    groupDic.Add(itemsGroup[1], itemsGroup[2]);
                }
                else if (line.StartsWith("PARAM"))
                {
                    string[] itemsParam = line.Split(new[] { '\t' });
                    // Only PARAM lines with exactly seven tab fields are used. Fields 1 and 4 are
                    // not read.
                    if (itemsParam.Count() != 7)
                        continue;

                    string paramName = itemsParam[2];
                    string typeName = itemsParam[3];
                    // The type name must equal an enum name exactly, case included. Otherwise the
                    // parameter falls back to Text, so "LENGTH" becomes Text while "Length"
                    // becomes Length.
                    ParameterType paramType = ParameterType.Text;
                    foreach (ParameterType type in Enum.GetValues(typeof(ParameterType)))
                    {
                        if (string.Compare(Enum.GetName(typeof(ParameterType), type), typeName) == 0)
                        {
                            paramType = type;
                            break;
                        }
                    }

                    string id = itemsParam[5];
                    // An unknown group id falls back to CommonGroup instead of failing.
                    string groupName = groupDic.ContainsKey(id) ? groupDic[id] : Utils.CommonGroup;

                    // Only the exact string "1" counts as visible. Values such as "true" or "01"
                    // give false.
                    bool visible = ("1" == itemsParam[6]);
                    revitParameters.Add(new ShareParameterData(paramName, paramType, groupName, visible));
                }
            }
            reader.Close();
            return revitParameters;
        }


        /// <summary>
        /// Returns false on empty input and true when nothing is left to bind. On any exception it
        /// rethrows wrapped, or returns false when throwException is false.
        /// </summary>
        public static bool CreateSharedParameter(Document revitDoc, IList<BuiltInCategory> categories, string groupName, IList<ShareParameterData> parameters, bool throwException = true)
        {
            if (categories.Count == 0 || parameters.Count == 0)
                return false;

            try
            {
                var revitApp = revitDoc.Application;
                //Create category set
                CategorySet newCats = revitApp.Create.NewCategorySet();
                foreach (var cat in categories)
                {
                    //skip the category if it already has one of the parameters
                    bool needSkipCategory = false;
                    foreach (var share in parameters)
                    {
                        // A category is dropped as a whole if even one of the parameters is
                        // already bound to it, so none of the parameters are added to that
                        // category.
                        if (HasShareParameter(revitDoc, cat, share.ParamName))
                        {
                            needSkipCategory = true;
                            break;
                        }
                    }
                    if (needSkipCategory)
                        continue;

                    Category category = revitDoc.Settings.Categories.get_Item(cat);
                    if (category == null)
                        continue;
                    newCats.Insert(category);
                }

                // This is reached when every category was skipped or not found in the document. It
                // counts as success because no binding is needed.
                if (newCats.IsEmpty)
                    return true;

                //temporarily create and switch to the target shared parameters file
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string tempSharedParamFile = Path.Combine(dir, "XMLImporterSharedParameters.txt");
                if (File.Exists(tempSharedParamFile))
                {
                    // The file is deleted and recreated empty on every call, so definitions from
                    // an earlier run are not carried over.
                    File.Delete(tempSharedParamFile);
                }
                File.Create(tempSharedParamFile).Close();

                string revitSharedFamilyParamFileName = revitApp.SharedParametersFilename;
                //switch to our temp file
                revitApp.SharedParametersFilename = tempSharedParamFile;
                // This opens the empty file just assigned, so the search below finds no group and
                // a new one is created.
                DefinitionFile defFile = revitApp.OpenSharedParameterFile();
                DefinitionGroup defGroup = null;
                foreach (var group in defFile.Groups)
                {
                    if (string.Compare(group.Name, groupName) == 0)
                    {
                        defGroup = group;
                        break;
                    }
                }
                if (defGroup == null)
                    defGroup = defFile.Groups.Create(groupName);


                //create all the parameters
                using (Transaction createSharedParams = new Transaction(revitDoc, "Create Shared Params"))
                {
                    createSharedParams.Start();
                    foreach (var share in parameters)
                    {
                        ExternalDefinitionCreationOptions option = new ExternalDefinitionCreationOptions(share.ParamName, share.ParamType);
                        option.Visible = share.Visible;
                        Definition definition = defGroup.Definitions.Create(option);
                        // Every parameter gets its own instance binding over the same category
                        // set, all inside one transaction. A failure partway leaves the using
                        // block without Commit.
                        InstanceBinding binding = revitApp.Create.NewInstanceBinding(newCats);
                        revitDoc.ParameterBindings.Insert(definition, binding);
                    }
                    createSharedParams.Commit();
                }


                //recover to original shared parameters files
                if (!string.IsNullOrEmpty(revitSharedFamilyParamFileName))
                    revitApp.SharedParametersFilename = revitSharedFamilyParamFileName;

                return true;
            }
            catch (Exception e)
            {
                if(throwException)
                    throw new Exception("Failed to create shared parameters due to exception: " + e.ToString());
                return false;
            }
        }


        /// <summary>
        /// Names match case-insensitively, and type bindings are ignored, so only instance bindings
        /// count. The category is matched by comparing the BuiltInCategory's integer value with
        /// each bound category's id.
        /// </summary>
        public static bool HasShareParameter(Document revitDoc, BuiltInCategory category, string paramName)
        {
            var bindings = revitDoc.ParameterBindings;
            var iterator = bindings.ForwardIterator();
            iterator.Reset();
            while (iterator.MoveNext())
            {
                var definition = iterator.Key;
                if (string.Compare(definition.Name, paramName, true) != 0)
                    continue;

                // A binding that is not an ElementBinding becomes null here.
                var binding = bindings[definition] as ElementBinding;
                if (binding is TypeBinding)
                    continue;

                CategorySet catSet = binding.Categories;
                foreach (Category cat in catSet)
                {
                    if ((int)category == cat.Id.IntegerValue)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up the shared parameter by GUID and does nothing if it is absent or already has
        /// the requested setting. It opens its own transaction, and any exception, including one
        /// from starting that transaction, is swallowed.
        /// </summary>
        public static void SetInstanceParamVaryBetweenGroupsBehaviour(Document doc, Guid guid, bool allowVaryBetweenGroups = true)
        {
            try
            {
                SharedParameterElement parameterElement = SharedParameterElement.Lookup(doc, guid);
                if (parameterElement == null)
                    return;

                InternalDefinition definition = parameterElement.GetDefinition();
                if (definition.VariesAcrossGroups != allowVaryBetweenGroups)
                {
                    using (Transaction trans = new Transaction(doc, "SetInstanceParamVaryBetweenGroups"))
                    {
                        trans.Start();
                        definition.SetAllowVaryBetweenGroups(doc, allowVaryBetweenGroups);
                        trans.Commit();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tries up to ten times and stops at the first success. Say three failures are followed by
        /// a success: tryTime goes 1, 2, 3, then back to 0, the loop ends, and no message appears.
        /// </summary>
        public static void DownloadFile(string url, string filepath)
        {
            using (WebClient webClient = new WebClient())
            {
                int tryTime = 0;
                string msg = "";
                do
                {
                    try
                    {
                        webClient.DownloadFile(new Uri(url), filepath);
                        // Resetting to zero is what ends the loop on success.
                        tryTime = 0;
                    }
                    catch(Exception err)
                    {
                        tryTime++;
                        msg = err.Message;
                    }

                }
                while (tryTime > 0 && tryTime < 10);

                // This is reached only after ten failed attempts. Only the last error message is
                // shown, in a blocking message box instead of an exception.
                if (tryTime > 0)
                {
                    string error = string.Format("Failed to download reference file from web! \r\nerror:{0}\r\nurl: {1}", msg, url);
                    MessageBox.Show(error);
                }
            }
        }

        /// <summary>
        /// Checks the elements of a workshared document out to the current user; returns those now
        /// editable by them, or null when the checkout failed.
        /// </summary>
        public static ICollection<ElementId> CheckoutElements(Document doc, ICollection<ElementId> elementIds)
        {
            try
            {
                // Any exception becomes null, so callers test the result instead of catching.
                return WorksharingUtils.CheckoutElements(doc, elementIds);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The family of an element's type, e.g. "Basic Wall" for a wall; empty for an element
        /// without a type.
        /// </summary>
        public static string GetFamilyName(Element element)
        {
            // The as-cast and null-conditional chain give an empty string both when the element
            // has no type id and when the type is not an ElementType.
            return (element.Document.GetElement(element.GetTypeId()) as ElementType)?.FamilyName ?? string.Empty;
        }

        /// <summary>
        /// Whether a user is logged in, in this session or by a remembered login of the settings, as
        /// the account panel shows it.
        /// </summary>
        public static bool CheckIsLoggedIn()
        {
            // The remembered-login setting alone returns true even if no login happened in this
            // session.
            return SettingForm.S_LoggedIn || CALVIRA.GHSettings.Instance.rememberLogin;
        }

        /// <summary>
        /// Every underscore is doubled, so "Wall_Type_A" becomes "Wall__Type__A".
        /// </summary>
        public static string ProcessUnderscoreChar(string originalStr)
        {
            return originalStr.Replace("_", "__");
        }
    }

    /// <summary>
    /// Pairs one built-in category with the parameters meant for it.
    /// </summary>
    public class SharedParamsInfo
    {
        public BuiltInCategory Category { get; set; }
        public IList<ShareParameterData> Parameters { get; set; }
    }

    /// <summary>
    /// Carries one parsed parameter from ParseParamsFromFile to CreateSharedParameter. Only name,
    /// type and visibility are used there, and the group name comes from that method's own
    /// argument.
    /// </summary>
    public class ShareParameterData
    {
        /// <summary>
        /// The argument order is name, type, group, visible, which differs from the order of the
        /// property assignments below.
        /// </summary>
        public ShareParameterData(string _paramName, ParameterType _paramType, string _groupName, bool _visible)
        {
            ParamType = _paramType;
            ParamName = _paramName;
            Visible = _visible;
            GroupName = _groupName;
        }

        public string GroupName { get; set; }
        public ParameterType ParamType { get; set; }
        public string ParamName { get; set; }
        public bool Visible { get; set; }
    }
}
