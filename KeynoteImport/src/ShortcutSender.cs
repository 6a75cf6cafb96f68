using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TagObjectsDialog
{
    /// <summary>Starts Revit commands from the dialog by typing their keyboard shortcuts into Revit's main window.</summary>
    public static class ShortcutSender
    {
        /// <summary>Revit's keyboard shortcut of its tag command (Tag by Category).</summary>
        const string TagShortcut = "TG";

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void ActivateTagObject()
        {
            // The dialog runs in Revit's process, whose main window is Revit's.
            SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
            SendKeys.SendWait(TagShortcut);
        }
    }
}
