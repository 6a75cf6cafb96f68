using System.Windows.Forms;
using Autodesk.Revit.DB;
using FamilyExporter.Views;

namespace FamilyExporter
{
    /// <summary>
    /// Applies an XML from Glasshouse to the document's parameters, with a progress bar: the local
    /// file given, or else the file frmSynchronize downloaded. Object links (source 2) go into the
    /// GlassHouseJournalGUID parameter; changes (sources 0 and 1) into the changed parameters, and
    /// then the import and last change times are kept in the document settings.
    /// </summary>
    public class Importing : Form
    {
        readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Fill };
        readonly int importSourceType;

        public bool importResult;

        public Importing(frmSynchronize owner, Document doc, string xmlFile, int importSourceType)
        {
            this.importSourceType = importSourceType;
            Text = "Importing data from Glasshouse";
            Width = 400;
            Height = 90;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(progressBar);
            var util = new CommandUtility(doc);
            util.importRequestHandlerInit = (sender, e) => progressBar.Maximum = e.Total;
            util.importRequestHandler = (sender, e) =>
            {
                progressBar.Value = e.Current;
                Application.DoEvents();
            };
            Shown += (sender, e) =>
            {
                CommandUtility.IsImportProgressBarMode();
                importResult = Apply(util, xmlFile ?? owner.newXmlFile);
                if (importResult && importSourceType != 2)
                    owner.StoreProjectImportAndLastChangeTime(util);
                Close();
            };
        }

        protected virtual bool Apply(CommandUtility util, string xmlFile) =>
            importSourceType == 2 ? util.SetValues_ObjectLinks(xmlFile) : util.SetValues(xmlFile);
    }

    /// <summary>The "Data To Objects" import (after form_data2Objs): object links into the objects.</summary>
    public class Importing_mapping : Importing
    {
        public Importing_mapping(frmSynchronize owner, Document doc, string xmlFile, int importSourceType) : base(owner, doc, xmlFile, importSourceType) { }

        protected override bool Apply(CommandUtility util, string xmlFile) => util.SetValues_ObjectLinks(xmlFile);
    }
}
