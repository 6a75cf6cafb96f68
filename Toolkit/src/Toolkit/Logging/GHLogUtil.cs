/*
 * Appends UTC-timestamped message lines to one text file under the user's Personal folder.
 */
using System;
using System.IO;

namespace Toolkit.Logging
{
   public static class GHLogUtil
   {
      private static string LogPath = null;
      public static void WriteLog(string msg)
      {
         DateTime mydate = DateTime.Now;
         mydate = mydate.ToUniversalTime();
         var timestamp = mydate.ToString("yyyy_MM_dd HHmmss");
         var logs = new string[] { timestamp + " : " + msg };
         // The file name takes the first call's timestamp and is then kept, so every later call in
         // the process appends to that same file.
         if (LogPath == null)
         {
            LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brightfield", "BrightfieldRevitPlugin_log_" + timestamp + ".txt");
         }
         Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
         File.AppendAllLines(LogPath, logs);
      }
   }
}
