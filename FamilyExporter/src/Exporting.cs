/*
 * Shows a progress dialog while CommandUtility writes the XML export. The constructor stores the
 * export arguments and subscribes to the utility's progress events. When the form is first shown,
 * it runs OutPutXmlFiles synchronously with those arguments and then closes itself. While the
 * export runs, ProgressInit sets the bar's range and ProgressChanged moves the bar and updates the
 * category counter. Any close, whether from Cancel or after the export returns, sets IsStop on the
 * shared utility.
 */
using FamilyExporter.Logging;
using System;
using System.Windows.Forms;
using FamilyExporter.Views;

using Autodesk.Revit.DB;

using FamilyExporter.AddinUtility;
using FamilyExporter.Settings;
using System.Collections.Generic;
using System.Linq;

namespace FamilyExporter
{
    public partial class Exporting : Form
    {
        #region Private Fields

        CommandUtility _util;
        int _viewId;
        string _xmlFilePath;
        private List<Category> _expCategories;
        private List<ElementId> _expElementIds;
        private List<ElementId> _expElementTypes;
        private ExportMethodType _exportMethodType;

        #endregion

        #region Constructor
        /// <summary>
        /// The utility arrives by ref but is only stored. The ids and types default to null and are
        /// passed unchanged to OutPutXmlFiles.
        /// </summary>
        public Exporting(ref CommandUtility util, int viewId, string filePath, List<Category> categories, List<ElementId> ids = null, List<ElementId> types = null, ExportMethodType exportMethodType = ExportMethodType.All_model_object)
        {
            _util = util;
            _viewId = viewId;
            _xmlFilePath = filePath;
            _expCategories = categories;
            _expElementIds = ids;
            _expElementTypes = types;
            _exportMethodType = exportMethodType;

            InitializeComponent();
            xmlExpProgressBar.Visible = true;
            progBarHeadTxt.Text = " ... ";
            progBarHeadTxt.Visible = true;
            progBarTailTxt.Text = "";
            progBarTailTxt.Visible = true;

            // These subscriptions must exist before the form is shown so that progress raised
            // during OutPutXmlFiles reaches this form. This class never removes them.
            _util.ProgressInit += new EventHandler<CommandUtility.CustomEventArgs>(util_ProgressInit);
            _util.ProgressChanged += new EventHandler<CommandUtility.CustomEventArgs>(util_ProgressChanged);

        }
        #endregion

        #region Private funcitons
        private void exportXMLForm_Load(object sender, EventArgs e)
        {

        }

        private void exportXMLForm_shown(object sender, EventArgs e)
        {
            // getProjectName can return null, which gives the title "Export to ".
            Text = string.Format("Export to {0}", getProjectName());
            // Ouput Xml files with the created utility
            _util.OutPutXmlFiles(_xmlFilePath, _viewId, _expCategories, _expElementIds, _expElementTypes, _exportMethodType);

            this.Close();
        }

        void util_ProgressInit(object sender, CommandUtility.CustomEventArgs e)
        {
            xmlExpProgressBar.Value = e.Current;
            // For example, Current 0 and Total 250 give the tail text "0 of 250 objects".
            xmlExpProgressBar.Maximum = e.Total;
            progBarTailTxt.Text = xmlExpProgressBar.Value.ToString() + " of " + xmlExpProgressBar.Maximum.ToString() + " objects";
        }

        void util_ProgressChanged(object sender, CommandUtility.CustomEventArgs e)
        {
            progBarHeadTxt.Text = CommandUtility.current_category_name;
            // Counts against the number of categories passed in, for example "Category 3 of 7".
            categoryInfo.Text = string.Format("{0} {1} of {2}", "Category", _util.GetCurrentCategoryIndex(), _expCategories.Count);

            if (xmlExpProgressBar.Value > 0) xmlExpProgressBar.Visible = true;

            xmlExpProgressBar.Value = e.Current;
            progBarTailTxt.Text = xmlExpProgressBar.Value.ToString() + " of " + xmlExpProgressBar.Maximum.ToString() + " objects";
        }

        /// <summary>
        /// Closed fires both after a finished export and after Cancel, so IsStop is set in either
        /// case.
        /// </summary>
        private void closed_handler(object sender, EventArgs e)
        {
            _util.IsStop = true;
        }
        #endregion

        /// <summary>
        /// Cancel only closes the form. Stopping the export happens through closed_handler.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns null when there is no current document setting.
        /// </summary>
        private string getProjectName()
        {
            string projectName = null;
            if (CALVIRA.GHSettings.Instance.CurrentDocSetting != null)
            {
                CALVIRA.DocumentSettings ds = CALVIRA.GHSettings.Instance.CurrentDocSetting;
                projectName = ds.ProjectInfo.name;
            }
            return projectName;
        }
    }
}
