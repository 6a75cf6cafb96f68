using System.Windows.Forms;

namespace FamilyExporter
{
    /// <summary>A modal "busy" box with a caption, closed by whoever runs the work.</summary>
    public class ProgressForm : Form
    {
        public ProgressForm(string caption)
        {
            Text = caption;
            Width = 360;
            Height = 90;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Fill });
        }
    }
}
