// Stand-in for the Revit host API (README): sheets, DWG export and printing, each written as a plain
// text file of what was exported or printed. In the document file: {"$type": "ViewSheet", "Id": 40,
// "Name": "A101 - Plan"}, {"$type": "PrintSetting", "Id": 50, "Name": "A3"}, and the names of its
// DWG export setups, "DWGExportSetups": ["Sheets"]. Written from the suite's callers.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public class ViewSheet : View
    {
        [JsonProperty("IsPlaceholder")] public bool IsPlaceholder { get; private set; }
    }

    public class ViewSet : IEnumerable<View>
    {
        readonly List<View> views = new List<View>();

        public bool Insert(View view)
        {
            if (views.Contains(view)) return false;
            views.Add(view);
            return true;
        }

        public IEnumerator<View> GetEnumerator() => views.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DWGExportOptions
    {
        internal string SetupName = "(default)";

        public bool MergedViews { get; set; }
        public bool SharedCoords { get; set; }

        public static IList<string> GetPredefinedSetupNames(Document document) => document.dwgExportSetups.ToList();

        public static DWGExportOptions GetPredefinedOptions(Document document, string setupName) =>
            document.dwgExportSetups.Contains(setupName) ? new DWGExportOptions { SetupName = setupName } : null;
    }

    public partial class Document
    {
        [JsonProperty("DWGExportSetups", ObjectCreationHandling = ObjectCreationHandling.Replace)] internal List<string> dwgExportSetups = new List<string>();
        PrintManager printManager;

        /// <summary>The first view of the file.</summary>
        public View ActiveView => elements.OfType<View>().FirstOrDefault();
        public PrintManager PrintManager => printManager ?? (printManager = new PrintManager(this));

        public ICollection<ElementId> GetPrintSettingIds() => elements.OfType<PrintSetting>().Select(s => s.Id).ToList();

        /// <summary>Writes folder/name.dwg: the document, the options, then each view exported.</summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options)
        {
            string exported = "DWG export of " + PathName + ", setup " + options.SetupName + ", merged views " + options.MergedViews + ", shared coordinates " + options.SharedCoords;
            File.WriteAllLines(Path.Combine(folder, name + ".dwg"), new[] { exported }.Concat(views.Select(id => GetElement(id).Name)));
            return true;
        }
    }

    public class PrintSetting : Element { }

    public class PrintSetup
    {
        public PrintSetting CurrentPrintSetting { get; set; }
    }

    public enum PrintRange { Select }

    public class PrintManager
    {
        readonly Document document;
        string driver;

        internal PrintManager(Document document)
        {
            this.document = document;
            ViewSheetSetting = new ViewSheetSetting(document);
        }

        public PrintSetup PrintSetup { get; } = new PrintSetup();
        public PrintRange PrintRange { get; set; }
        public ViewSheetSetting ViewSheetSetting { get; }
        public bool PrintToFile { get; set; }
        public bool CombinedFile { get; set; }
        public string PrintToFileName { get; set; }

        public void SelectNewPrintDriver(string driverName) { driver = driverName; }

        /// <summary>Prints the views of the current view sheet set into PrintToFileName, as text: the
        /// document, printer and print setting, then each view.</summary>
        public bool SubmitPrint()
        {
            string printed = "Printed " + document.PathName + " on " + driver + " with " + PrintSetup.CurrentPrintSetting?.Name;
            File.WriteAllLines(PrintToFileName, new[] { printed }.Concat(ViewSheetSetting.CurrentViewSheetSet.Views.Select(v => v.Name)));
            return true;
        }
    }

    public interface IViewSheetSet
    {
        ViewSet Views { get; set; }
    }

    public class InSessionViewSheetSet : IViewSheetSet
    {
        public ViewSet Views { get; set; } = new ViewSet();
    }

    public class ViewSheetSet : Element, IViewSheetSet
    {
        [JsonProperty("Views")] List<long> views = new List<long>();

        public ViewSet Views
        {
            get
            {
                var set = new ViewSet();
                foreach (long id in views) set.Insert((View)Document.GetElement(new ElementId(id)));
                return set;
            }
            set
            {
                Document.CheckModifiable();
                views = value.Select(v => v.Id.Value).ToList();
            }
        }
    }

    /// <summary>The view sheet set printed: the in-session one until one is saved under a name.</summary>
    public class ViewSheetSetting
    {
        readonly Document document;

        internal ViewSheetSetting(Document document) { this.document = document; }

        public IViewSheetSet CurrentViewSheetSet { get; set; } = new InSessionViewSheetSet();

        /// <summary>A saved set keeps its views as it is given them; the in-session one is kept by SaveAs.</summary>
        public bool Save() => CurrentViewSheetSet is ViewSheetSet;

        public bool SaveAs(string newName)
        {
            document.CheckModifiable();
            var saved = (ViewSheetSet)new ViewSheetSet().CopyTo(document, newName);
            saved.Views = CurrentViewSheetSet.Views;
            CurrentViewSheetSet = saved;
            return true;
        }
    }
}
