using System.Text;

namespace DataManagement
{
    /// <summary>
    /// The run log: one tab-separated line per message, of version, parameter, status, a detail
    /// and the text; "NA" fills a field that does not apply.
    /// </summary>
    public static class MessageManager
    {
        public static string s_failedStr = "FAIL";
        public static string s_ignoredStr = "IGNORE";
        public static string s_succeededStr = "SUCCESS";

        public static StringBuilder MessageBuff = new StringBuilder();

        public static void appendLogMessage(string version, string paramName, string status, string detail, string message)
        {
            MessageBuff.AppendLine(string.Join("\t", version, paramName, status, detail, message));
        }
    }
}
