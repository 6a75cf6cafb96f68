/*
 * Fills a drop-down with the signed-in user's Glasshouse projects and preselects the one stored
 * for the current document. On OK, it stores the chosen project in that document's settings and
 * saves them. GHSettings.GetProjectIDs is called before ProjectInfos is read, and the items keep
 * the list's order, so a selected index maps straight back into projects.
 */
using System.Linq;
using System.Windows.Forms;
using CALVIRA;

namespace TagObjectsDialog
{
    /// <summary>
    /// Project setup of the journal: the Glasshouse project of the current document, chosen from the
    /// signed-in user's projects and kept in the settings on OK.
    /// </summary>
    public class GlassHouseProjectInfo : Form
    {
        readonly ComboBox comboBoxProject = new ComboBox { Name = "comboBoxProject", DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };

        public GlassHouseProjectInfo()
        {
            Text = "Glasshouse - Project";
            Width = 520;
            Height = 130;
            StartPosition = FormStartPosition.CenterScreen;
            GHSettings.GetProjectIDs();
            var projects = GHSettings.Instance.ProjectInfos;
            comboBoxProject.Items.AddRange(projects.Select(p => (object)p.NumberName).ToArray());
            // FindIndex gives -1 when no project matches or the document has no setting, and that
            // leaves nothing selected.
            comboBoxProject.SelectedIndex = projects.FindIndex(p => p.id == GHSettings.Instance.CurrentDocSetting?.ProjectInfo?.id);
            var buttonOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            buttonOk.Click += (sender, e) =>
            {
                // With nothing selected or no current document setting, OK closes the dialog
                // without storing anything.
                if (GHSettings.Instance.CurrentDocSetting != null && comboBoxProject.SelectedIndex >= 0)
                {
                    GHSettings.Instance.CurrentDocSetting.ProjectInfo = projects[comboBoxProject.SelectedIndex];
                    GHSettings.SaveSettings();
                }
            };
            Controls.Add(comboBoxProject);
            Controls.Add(buttonOk);
            AcceptButton = buttonOk;
        }
    }
}
