using System.Data;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DataManagement;

namespace DataManagementExample
{
    /// <summary>
    /// Runs the family updater on data/Office.rvt with the families in data/families and the
    /// records of data/Records.csv (row 0 the model as it is, row 1 the one wanted). The output
    /// model, its DWG and log.txt go to output/ beside this assembly, the PDF to the Documents
    /// folder.
    /// </summary>
    public class FamilyUpdaterExample : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ConfigureData.OutputFilesLocation = Example.Output;
            ConfigureData.JournalFileNameFilePath = Example.Data("Records.csv");
            ConfigureData.SelectedSetupName = "Sheets";
            DataTable records = Utils.GetDataTableFromCSVFile(ConfigureData.JournalFileNameFilePath);
            string model = Example.Copy("Office.rvt", records.Rows[1][DataManagementUtils.BIMObjectName] + ".rvt");
            Result result = new DataManagement.FamilyUpdater.Command().Run(commandData.Application.Application, Example.Data("Office.rvt"), ref message, model,
                new[] { records.Rows[1], records.Rows[0] }, Example.Data("families") + Path.DirectorySeparatorChar, records.Columns.Cast<DataColumn>().ToList());
            return Example.WriteLog(result);
        }
    }

    /// <summary>
    /// Runs the type generator on the wall of data/Walls.rvt with the records of data/WallTypes.csv,
    /// materials also from data/Materials.rvt and the shared parameters of
    /// data/SharedParameters.txt: one model per type, and log.txt, in output/.
    /// </summary>
    public class TypeGeneratorExample : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            commandData.Application.Application.SharedParametersFilename = Example.Data("SharedParameters.txt");
            DataTable records = Utils.GetDataTableFromCSVFile(Example.Data("WallTypes.csv"));
            Result result = new SystemFamilyGeneratorArranger.Command().Run(commandData, Example.Data("Walls.rvt"), ref message, Example.Copy("Walls.rvt", "Walls.rvt"),
                records.Rows.Cast<DataRow>(), Example.Data("Materials.rvt"), records.Columns.Cast<DataColumn>().ToList());
            return Example.WriteLog(result);
        }
    }

    static class Example
    {
        static readonly string Folder = Path.GetDirectoryName(typeof(Example).Assembly.Location);
        internal static readonly string Output = Directory.CreateDirectory(Path.Combine(Folder, "output")).FullName;

        internal static string Data(string name) => Path.Combine(Folder, "data", name);

        internal static string Copy(string model, string name)
        {
            string copy = Path.Combine(Output, name);
            File.Copy(Data(model), copy, true);
            return copy;
        }

        internal static Result WriteLog(Result result)
        {
            File.WriteAllText(Path.Combine(Output, "log.txt"), MessageManager.MessageBuff.ToString());
            return result;
        }
    }
}
