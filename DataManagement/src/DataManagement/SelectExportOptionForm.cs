using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DataManagement
{
    /// <summary>
    /// Picks the DWG export setup among the predefined ones; OK makes it ConfigureData.SelectedSetupName.
    /// </summary>
    public class SelectExportOptionForm : Form
    {
        public SelectExportOptionForm(IList<string> predefinedSetupNames)
        {
            Text = "Select the DWG export setup";
            var setups = new ListBox { Dock = DockStyle.Fill };
            setups.Items.AddRange(predefinedSetupNames.Cast<object>().ToArray());
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // With no item selected, the click keeps the previous SelectedSetupName rather than
            // clearing it. Only OK writes, so closing the window changes nothing.
            ok.Click += (sender, e) => ConfigureData.SelectedSetupName = setups.SelectedItem as string ?? ConfigureData.SelectedSetupName;
            Controls.Add(setups);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
