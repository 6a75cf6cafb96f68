using System.Windows.Forms;

namespace DataManagement
{
    /// <summary>
    /// The application settings: server, API version and API key of Settings.Instance; OK keeps
    /// them there and in the settings file.
    /// </summary>
    public class SettingForm : Form
    {
        /// <summary>
        /// The boxes are filled from Settings.Instance when the form is built, so a later change
        /// made elsewhere is not shown.
        /// </summary>
        readonly TextBox server = new TextBox { Text = Settings.Instance.Server };
        readonly TextBox apiVersion = new TextBox { Text = Settings.Instance.ApiVersion };
        readonly TextBox apiKey = new TextBox { Text = Settings.Instance.ApiKey };

        public SettingForm()
        {
            Text = "Application Settings";
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            table.Controls.AddRange(new Control[] { new Label { Text = "Server" }, server, new Label { Text = "API version" }, apiVersion, new Label { Text = "API key" }, apiKey, ok, cancel });
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
            // Only OK copies the boxes back, untrimmed, and saves the settings file. Cancel leaves
            // Settings.Instance as it was.
            ok.Click += (sender, e) =>
            {
                Settings.Instance.Server = server.Text;
                Settings.Instance.ApiVersion = apiVersion.Text;
                Settings.Instance.ApiKey = apiKey.Text;
                Settings.SaveSettings();
            };
        }
    }
}
