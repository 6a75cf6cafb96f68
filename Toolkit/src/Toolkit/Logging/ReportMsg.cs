/*
 * Logs an error or info message through Logger and, while the static ShowDialog flag is true, also
 * shows it in a Windows Forms message box.
 */
using System;
using System.Windows.Forms;
using System.Text;

namespace Toolkit.Logging
{
    public class ReportMsg
    {
        /// <summary>
        /// A process-wide switch shared by every caller; setting it to false keeps the logging but
        /// suppresses all message boxes.
        /// </summary>
        public static bool ShowDialog = true;
        public static void ReportError(System.Exception ex, string message)
        {
            // The dialog shows only the outer exception's message, while Logger.Error records the
            // inner exception chain and stack traces as well.
            var sb = new StringBuilder();
            sb.AppendLine(message);
            sb.AppendLine("Exception:");
            sb.AppendLine(ex.Message);

            Logger.Error(ex, message);

            if (ShowDialog)
            {
                MessageBox.Show(sb.ToString());
            }
        }

        public static void ReportError(System.Exception ex, string format, object arg0)
        {
            ReportError(ex, string.Format(format, arg0));
        }
        public static void ReportError(System.Exception ex, string format, params object[] args)
        {
            ReportError(ex, string.Format(format, args));
        }

        public static void Report(string message)
        {
            Logger.Info(message);

            if (ShowDialog)
            {
                MessageBox.Show(message);
            }
        }

        public static void Report(string format, object arg0)
        {
            Report(string.Format(format, arg0));
        }
        public static void Report(string format, params object[] args)
        {
            Report(string.Format(format, args));
        }
    }
}
