using System;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using CALVIRA;
using GlassHouseClient;

namespace FamilyExporter
{
    /// <summary>
    /// The Glasshouse settings: server, API version and API key, and the login (user name and
    /// password). OK signs a given login in on the server, keeps everything in GHSettings (key, user
    /// name and password encrypted) and saves the settings XML.
    /// </summary>
    public class SettingForm : Form
    {
        readonly TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, AutoSize = true };
        readonly TextBox textBoxServer, textBoxApiVersion, textBoxApiKey, textBoxUserName, textBoxPassword;
        readonly CheckBox checkBoxRememberLogin = new CheckBox { Name = "checkBoxRememberLogin", Text = "Remember login", AutoSize = true };

        /// <summary>Whether a user has logged in during this session.</summary>
        public static bool S_LoggedIn { get; set; }

        public SettingForm(Document document)
        {
            GHSettings settings = GHSettings.Instance;
            Text = "Glasshouse settings" + (document == null ? "" : " - " + document.Title);
            Width = 460;
            Height = 260;
            StartPosition = FormStartPosition.CenterScreen;
            textBoxServer = Row("Server", settings.Server);
            textBoxApiVersion = Row("API version", settings.ApiVersion);
            // The key, user name and password are shown decoded; OK encrypts them again.
            textBoxApiKey = Row("API key", settings.GetDecodedApiKey());
            textBoxUserName = Row("User name", settings.GetDecodedUserName());
            textBoxPassword = Row("Password", settings.GetDecodedPassWord());
            textBoxPassword.UseSystemPasswordChar = true;
            checkBoxRememberLogin.Checked = settings.rememberLogin;
            // table.RowCount++ places a control and opens the next row. OK and Cancel share one
            // row, so only the second add advances it.
            table.Controls.Add(checkBoxRememberLogin, 1, table.RowCount++);
            var buttonOk = new Button { Name = "buttonOk", Text = "OK" };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttonOk.Click += ButtonOk_Click;
            table.Controls.Add(buttonOk, 0, table.RowCount);
            table.Controls.Add(buttonCancel, 1, table.RowCount++);
            Controls.Add(table);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        TextBox Row(string label, string value)
        {
            // The label without spaces names the box, e.g. "API version" gives textBoxAPIversion.
            var textBox = new TextBox { Name = "textBox" + label.Replace(" ", ""), Text = value, Width = 300 };
            table.Controls.Add(new Label { Text = label, AutoSize = true }, 0, table.RowCount);
            table.Controls.Add(textBox, 1, table.RowCount++);
            return textBox;
        }

        /// <summary>
        /// OK has no DialogResult of its own, so a failed login keeps the form open. DialogResult
        /// is set only at the end.
        /// </summary>
        private void ButtonOk_Click(object sender, EventArgs e)
        {
            GHSettings settings = GHSettings.Instance;
            // Everything is written into GHSettings before the login check. After a failed login,
            // the values stay in memory but are not saved.
            settings.Server = textBoxServer.Text.Trim();
            settings.ApiVersion = textBoxApiVersion.Text.Trim();
            settings.SetEncryptedApiKey(textBoxApiKey.Text.Trim());
            settings.SetEncryptedUserName(textBoxUserName.Text.Trim());
            // Unlike the other fields, the password is encrypted untrimmed, and the login also
            // uses it untrimmed.
            settings.PassWord = CharEncrypt.Encrypt(textBoxPassword.Text);
            // An empty user name skips the login, and S_LoggedIn keeps its earlier value.
            if (textBoxUserName.Text.Trim().Length > 0)
            {
                try
                {
                    var client = new GlassHouseClientServiceClient(new ServiceParam(settings.Server, settings.ApiVersion), false);
                    // A reply without a user id counts as a failed login.
                    S_LoggedIn = client.GetUserInfoByLogin(textBoxUserName.Text.Trim(), textBoxPassword.Text)?.user?.id != null;
                }
                catch (Exception ex)
                {
                    S_LoggedIn = false;
                    MessageBox.Show("The login failed: " + ex.Message, "Glasshouse settings");
                    return;
                }
                if (!S_LoggedIn)
                {
                    MessageBox.Show("The login failed: the user name or password is wrong.", "Glasshouse settings");
                    return;
                }
            }
            // The login is remembered only when the box is checked and a user is logged in this
            // session.
            settings.rememberLogin = S_LoggedIn && checkBoxRememberLogin.Checked;
            GHSettings.SaveSettings();
            DialogResult = DialogResult.OK;
        }
    }
}
