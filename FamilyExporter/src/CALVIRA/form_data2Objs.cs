using System;
using System.Linq;
using System.Windows.Forms;

namespace CALVIRA
{
    /// <summary>
    /// "Data To Objects": the rule by which journal data is matched to the Revit objects, kept in the
    /// current document settings on OK.
    /// </summary>
    public class form_data2Objs : Form
    {
        readonly ComboBox comboBoxRule = new ComboBox { Name = "comboBoxRule", DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };

        public form_data2Objs()
        {
            Text = "Data To Objects";
            Width = 520;
            Height = 130;
            StartPosition = FormStartPosition.CenterScreen;
            // The items are added in enum order, so a combo index is also an index into rules, and
            // rules[SelectedIndex] turns the choice back into its rule.
            var rules = Enum.GetValues(typeof(JournalMappingRuleType)).Cast<JournalMappingRuleType>().ToList();
            comboBoxRule.Items.AddRange(rules.Select(r => (object)GHSettings.GetJournalMappingRuleTypeDesc(r)).ToArray());
            // With no current document setting, the combo shows GL_GUID_Mapping and OK then stores
            // nothing.
            comboBoxRule.SelectedIndex = rules.IndexOf(GHSettings.Instance.CurrentDocSetting?.journalMapRuleType ?? JournalMappingRuleType.GL_GUID_Mapping);
            var buttonOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            buttonOk.Click += (sender, e) =>
            {
                if (GHSettings.Instance.CurrentDocSetting != null)
                    GHSettings.Instance.CurrentDocSetting.journalMapRuleType = rules[comboBoxRule.SelectedIndex];
            };
            Controls.Add(comboBoxRule);
            Controls.Add(buttonOk);
            AcceptButton = buttonOk;
        }
    }
}
