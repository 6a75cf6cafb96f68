/*
 * Finds host-model elements that intersect elements of a chosen linked model, and copies the
 * linked element's location text onto each of them, using a priority parameter to keep, append or
 * replace the existing value. CheckIntersectedElements reads the parameter names and the link name
 * from Command.s_settings. It then walks each loaded linked document whose path contains that name
 * and calls CheckIntersectedElementsInDoc for every linked instance in the allowed categories.
 * That method collects the intersecting host elements, creates the location shared parameter where
 * it is missing, and writes the merged value. Static fields carry the parameter names, counts and
 * progress arguments between these calls, and each step is logged through LogUtil.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Collections;
using System.Security.Cryptography;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Exceptions;
using FamilyExporter;
using MessageBox = System.Windows.Forms.MessageBox;

namespace IntersectionCheck
{
    public class ElementIntersectionCheck
    {
        /// <summary>
        /// Set to 0 when a full run starts, to 1 after any successful write, and back to -1 when
        /// the run ends; no shown code reads it.
        /// </summary>
        static int intersectionTagStatus = -1;
        static string s_locationParaName = "LocationID";
        static string s_priorityParaName = "Priority";
        /// <summary>
        /// CheckIntersectedElements subscribes the progress window's handler here, and
        /// CheckIntersectedElementsInDoc raises it once per handled host element.
        /// </summary>
        public static EventHandler<FamilyExporter.CustomEventArgs> checkingRequestHandler;
        static int countLocal = 0;
        static int countLinked = 0;
        /// <summary>
        /// Shared progress state: Total is recomputed as host count times linked count, and Current
        /// is incremented per handled host element.
        /// </summary>
        static FamilyExporter.CustomEventArgs eventArgs = new FamilyExporter.CustomEventArgs(0, 0);
        public ElementIntersectionCheck()
        {
        }

    /// <summary>
    /// check elements intersection in one Document
    /// </summary>
    public static int CheckIntersectedElementsInDoc(Autodesk.Revit.DB.Document doc, Element linkedEle)
    {
        // Returns -1 on null input; otherwise returns the number of host elements that intersect
        // linkedEle.
        if (doc == null || linkedEle == null)
        {
            return -1;
        }
        FilteredElementCollector fec = new FilteredElementCollector(doc);
        ICollection<BuiltInCategory> cats = new List<BuiltInCategory>();
        // Keeps only model categories whose display name appears in Command.s_avaiableCategories,
        // casting each category id to BuiltInCategory.
        foreach (Autodesk.Revit.DB.Category item in doc.Settings.Categories)
        {
            if (item.CategoryType != CategoryType.Model)
                continue;
            if (Command.s_avaiableCategories.Contains(item.Name))
            {
                cats.Add((BuiltInCategory)item.Id.IntegerValue);
            }
        }
        fec.WherePasses(new ElementMulticategoryFilter(cats));
        // The intersection test uses linkedEle's geometry while the collector searches the host
        // document passed as doc.
        ElementIntersectsElementFilter intersectsFilter = new ElementIntersectsElementFilter(linkedEle);
        fec.WherePasses(intersectsFilter);
        string locStr = string.Empty;
        string priStr = string.Empty;

        // Here countLocal becomes the intersecting count, so Total is that count times the linked
        // count set by the caller.
        countLocal = fec.Count();
        eventArgs.Total = countLocal * countLinked;

        // The linked element's location and priority strings are read once and reused for every
        // intersecting element; they stay empty if the element lacks them.
        if (fec.Count() > 0)
        {
            int linkedEleId = linkedEle.Id.IntegerValue;
            LogUtil.WriteLog(linkedEleId.ToString() + " intersected with: ");
            Parameter linkedParaLoc = linkedEle.GetParameters(s_locationParaName).FirstOrDefault();
            if (linkedParaLoc != null)
            {
                locStr = linkedParaLoc.AsString();
            }
            Parameter linkedParaPri = linkedEle.GetParameters(s_priorityParaName).FirstOrDefault();
            if (linkedParaPri != null)
            {
                priStr = linkedParaPri.AsString();
            }
        }

        foreach (Element localEle in fec)
        {
            int localEleId = localEle.Id.IntegerValue;
            LogUtil.WriteLog(localEleId.ToString());

            // When the host element lacks the location parameter, a shared text parameter is bound
            // to its category and looked up again; if creation or lookup fails, the element is
            // logged and skipped without a progress update.
            Parameter paraLoca = localEle.GetParameters(s_locationParaName).FirstOrDefault();
            if (paraLoca == null)
            {
                List<BuiltInCategory> cat = new List<BuiltInCategory>() { (BuiltInCategory)localEle.Category.Id.IntegerValue };
                bool createOK = FamilyExporter.Utils.CreateSharedParameter(doc, cat, FamilyExporter.Utils.CommonGroup, new List<ShareParameterData>()
                    { new ShareParameterData(s_locationParaName,ParameterType.Text ,FamilyExporter.Utils.CommonGroup, true) }
                , false);
                paraLoca = localEle.GetParameters(s_locationParaName).FirstOrDefault();
                if (!(createOK&& paraLoca != null))
                {
                    LogUtil.WriteLog("failed to create parameter!\r" + s_locationParaName+" for "+ localEle.Category.Name);
                    continue;
                }
            }
            LogUtil.WriteLog("Location ID: "+locStr);

            string existingStr = paraLoca.AsString();
            // Example: if existing is "L1", locStr is "L2" and OktoOverwritePara returns 0, the
            // result is "L1, L2"; -1 gives "L2"; 1 keeps "L1".
            int priStatus = OktoOverwritePara(localEle, priStr);

            if (1 == priStatus)     //if lower priority , do nothing
            {
                existingStr = existingStr;
            }
            else if (priStatus == 0)        //if same priority , combine original and new values
            { 
                existingStr = existingStr + ", " + locStr; }
            else if (-1 == priStatus)       //if higher priority, overwrite the original values
            { existingStr = locStr; }
            else { }

            if (paraLoca != null && !paraLoca.IsReadOnly)
            {
                // Lets grouped instances hold different values for this parameter, identified by
                // its GUID, before the write.
                FamilyExporter.Utils.SetInstanceParamVaryBetweenGroupsBehaviour(doc, paraLoca.GUID, true);
                // Each write is committed in its own transaction, so earlier elements keep their
                // values if a later one fails; a failed write's transaction is rolled back.
                using (Transaction transaction = new Transaction(doc, "SetLocationID"))
                {
                    transaction.Start();
                    paraLoca.Set(existingStr);
                    transaction.Commit();
                }
                LogUtil.WriteLog("value set: "+ existingStr);
                intersectionTagStatus = 1;
            }
            // Read-only parameters still count toward progress, but elements skipped by the
            // continue above do not.
            eventArgs.Current++;
            checkingRequestHandler(null, eventArgs);
        }
        return fec.Count();
        
     }

        /// <summary>
        /// To determine if should overwrite the original string based on the input string. 
        /// NOT to operate Parameter item itself , other than act as a util function.
        /// </summary>
        /// <param name="givenPriorityStr">string to be compared</param>
        private static int OktoOverwritePara(Element localEle, string givenPriorityStr)
        {
            // Outcomes: local priority present and given empty gives 1 (keep); both present gives
            // the compare result; local absent gives 0 if given is empty (append), else -1
            // (overwrite).
            Parameter paraPriLocal = localEle.GetParameters(s_priorityParaName).FirstOrDefault();
            if (paraPriLocal != null)
            {
                if (string.IsNullOrEmpty(givenPriorityStr)) { return 1; }
                else
                {
                    string existingStr = paraPriLocal.AsString();
                    // Case-insensitive comparison, so a given priority that sorts after the local
                    // one, e.g. local "A" against given "B", yields a negative value and
                    // overwrites. The caller acts only on -1, 0 or 1.
                    return string.Compare(existingStr, givenPriorityStr, true);
                }
            }
            else
            { if(string.IsNullOrEmpty(givenPriorityStr))
                { return 0; }
                else { return -1; }
            }
        } 

        /// <summary>
        /// check all
        /// </summary>
        public static bool CheckIntersectedElements(ExternalCommandData commandData)
        {
            // The window is subscribed to checkingRequestHandler before the run so progress events
            // reach it.
            IntersectionCheckPlugin.ProgressBarWin progressWin = new IntersectionCheckPlugin.ProgressBarWin();
            checkingRequestHandler += progressWin.checking_ProgressChanged;
            // These settings replace the default "LocationID" and "Priority" names used by the
            // per-element method.
            s_locationParaName =Command.s_settings.PropertyTransfer;
            s_priorityParaName = Command.s_settings.PropertyPriority;
            progressWin.Show();
            LogUtil.WriteLog("Command.s_settings.PropertyTransfer:" + Command.s_settings.PropertyTransfer);
            LogUtil.WriteLog("Command.s_settings.LinkModelName:"+Command.s_settings.LinkModelName);
            
            intersectionTagStatus = 0;

            //link doc
            foreach (Document linkedDoc in commandData.Application.ActiveUIDocument.Document.Application.Documents)
            {
                if (!linkedDoc.IsLinked)
                { continue; }

                // A link matches when LinkModelName appears anywhere in its path, so several
                // loaded links can be processed in one run.
                if (linkedDoc.PathName.Contains(Command.s_settings.LinkModelName))
                {
                    LogUtil.WriteLog("linkedDoc:" + linkedDoc.PathName);
                    ICollection<BuiltInCategory> categories = new List<BuiltInCategory>();
                    foreach (Category cat in linkedDoc.Settings.Categories)
                    {
                        if (cat.CategoryType != CategoryType.Model) continue;
                        if (Command.s_avaiableCategories.Contains(cat.Name))
                        {
                            categories.Add((BuiltInCategory)cat.Id.IntegerValue);
                            LogUtil.WriteLog("cat.Name:" +cat.Name);
                        }
                    }

                    LogUtil.WriteLog("catgories.Count:" + categories.Count.ToString());
                        
                    FilteredElementCollector fec = new FilteredElementCollector(linkedDoc);
                    ElementMulticategoryFilter categoryFilter = new ElementMulticategoryFilter(categories);
                    fec.WherePasses(categoryFilter);
                    // Element types are excluded so that only placed instances are tested for
                    // intersection.
                    fec.WhereElementIsNotElementType();
                    LogUtil.WriteLog("linked doc Count:" + fec.Count().ToString());

                    // The host collector uses the category list built from the linked document and
                    // serves only to size the progress total.
                    FilteredElementCollector localFec = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);
                    localFec.WherePasses(new ElementMulticategoryFilter(categories));
                    localFec.WhereElementIsNotElementType();
                    LogUtil.WriteLog("model doc Count:" + localFec.Count().ToString());

                    countLocal = localFec.Count();
                    countLinked = fec.Count();
                    eventArgs.Total = countLocal * countLinked;

                    LogUtil.WriteLog("check intersection  in " + linkedDoc.PathName);
                    foreach (var item in fec)
                    {
                        // check all intersection
                        try
                        {
                            CheckIntersectedElementsInDoc(commandData.Application.ActiveUIDocument.Document, item);
                        }
                        catch (Exception e)
                        {
                            LogUtil.WriteLog(item.Name);
                            LogUtil.WriteLog(e.Message);
                        }
                    }
                }                    

            }
            intersectionTagStatus = -1;
            progressWin.Close();
            return true;
        }
        }

    /// <summary>
    /// Holds the user settings read through Command.s_settings: link name match, location parameter
    /// name, priority parameter name and a category list.
    /// </summary>
    public class IntersectionSetting
    {
        public string LinkModelName { get; set; }
        public string PropertyTransfer { get; set; }
        public string PropertyPriority { get; set; }
        public List<string> CategoriesList = new List<string>();
    }

    public static class LogUtil
    {
        /// <summary>
        /// Built on first use under the common application data folder and reused for later writes.
        /// </summary>
        private static string LogPath;
        public static void WriteLog(string msg)
        {
            var now = DateTime.Now;
            // The timestamp is UTC, formatted as fourteen digits from year down to seconds,
            // followed by a colon and the message.
            now = now.ToUniversalTime();
            var time = now.ToString("yyyyMMddHHmmss");
            string[] text = { time + ":" + msg };
            if (LogPath == null)
            {
                LogPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Glasshouse", "IntersectionDetect_log.txt");
            }
            // Appends a single line per call and creates the file when it does not exist yet.
            System.IO.File.AppendAllLines(LogPath, text);
        }
    }
}
