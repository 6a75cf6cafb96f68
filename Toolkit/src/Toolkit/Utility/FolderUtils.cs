/*
 * Deletes directory trees bottom-up: DeleteFolder empties a folder through ClearFolder, which
 * recurses into each subfolder before deleting the top-level files, then removes the folder
 * itself. Paths that do not exist are ignored.
 */
using System.IO;
using Toolkit.Logging;
using System.Security.Cryptography;

namespace Toolkit.Utility
{
    public class FolderUtils
    {
        public static void DeleteFolder(string dir)
        {
            if (!Directory.Exists(dir))
                return;

            ClearFolder(dir);
            // The non-recursive Directory.Delete fails on a folder that still has contents, so
            // ClearFolder must run first.
            Directory.Delete(dir);
        }

        public static void ClearFolder(string dir)
        {
            if (!Directory.Exists(dir))
                return;

            foreach (string d in Directory.GetDirectories(dir, "*", SearchOption.TopDirectoryOnly))
            {
                DeleteFolder(d);
            }

            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.TopDirectoryOnly))
            {
                File.Delete(f);
            }
        }
        
    }
}
