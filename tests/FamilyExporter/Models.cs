using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using CALVIRA;
using FamilyExporter;
using RevitHost;

namespace Tests.FamilyExporter
{
    /// <summary>Model files of the Revit stand-in: a wall of type "Wall 200" (Basic Wall), a second wall in a
    /// secondary design option, and doors hosted by the first wall.</summary>
    static class Models
    {
        internal static string Dir(string test)
        {
            string dir = Path.Combine(Path.GetTempPath(), "FamilyExporterTests", test);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static string Write(string dir, int doors)
        {
            var elements = new List<string>
            {
                "{'$type':'Family','Id':10,'Name':'Single Door'}",
                "{'$type':'FamilySymbol','Id':11,'Name':'0915 x 2134mm','FamilyId':10,'Category':'Doors','Parameters':[{'Name':'Width','Storage':'Double','Value':3},{'Name':'Height','Storage':'Double','Value':7}]}",
                "{'$type':'HostObjAttributes','Id':20,'Name':'Wall 200','FamilyName':'Basic Wall','Category':'Walls','Parameters':[{'Name':'Width','Storage':'Double','Value':0.5}]}",
                "{'Id':21,'Name':'Wall 200','Category':'Walls','TypeId':20,'Curve':[[0,0,0],[10,0,0]],'Parameters':[{'Id':5,'Name':'Area','Storage':'Double','Value':100,'DataType':'autodesk.spec.aec:area-2.0.0'}]}",
                "{'$type':'DesignOption','Id':40,'Name':'Option 2'}",
                "{'Id':41,'Name':'Wall 200','Category':'Walls','TypeId':20,'DesignOption':40}",
            };
            elements.AddRange(Enumerable.Range(100, doors).Select(id => "{'$type':'FamilyInstance','Id':" + id + ",'Name':'D','Category':'Doors','TypeId':11,'Host':21,'Point':[1,0,0]}"));
            string model = Path.Combine(dir, "model.rvt");
            File.WriteAllText(model, "{'Elements':[" + string.Join(",", elements) + "]}");
            return model;
        }

        /// <summary>Stores the document settings in the model file, as linking it to a project does.</summary>
        internal static void Link(string model, DocumentSettings settings)
        {
            Document doc = new Host().Open(model);
            using (var transaction = new Transaction(doc, "DocSettings Refresh"))
            {
                transaction.Start();
                EntityDocSettingsUtils.Update(doc, settings);
                transaction.Commit();
            }
            doc.Save();
        }

        /// <summary>The document's categories of those names, as the Synchronize window picks them.</summary>
        internal static List<Category> Categories(CommandUtility util, params string[] names) =>
            util.CollectCategoryInfo().Where(c => names.Contains(c.Name)).ToList();
    }
}
