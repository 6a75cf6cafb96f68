/*
 * Resolves file names to full paths and prepares the file system before a write: an existing file
 * is truncated, deleted or renamed out of the way, and a missing parent directory is created. Save
 * and SaveSettings go through PrepareFileForWrite and then write text as gb2312, the same encoding
 * Load reads it back with.
 */
namespace Toolkit.Utility {
    using System;
    using System.Configuration;
    using System.IO;
    using System.Reflection;
    using System.Text;

    using Toolkit.Logging;

    public static class FileUtils {
        /// <summary>
        /// Uses defaultName when fileName is null or whitespace, and returns null if both are. For
        /// example, ("", "app.cfg") resolves to app.cfg beside the executing assembly, or under the
        /// current directory when baseCurrentDir is true.
        /// </summary>
        public static string GetFullFileName(string fileName, string defaultName, bool baseCurrentDir = false) {
            var name = fileName;
            if (string.IsNullOrWhiteSpace(name)) {
                name = defaultName;
            }
            if (string.IsNullOrWhiteSpace(name)) {
                return null;
            }
            // A rooted name is returned unchanged. Only a relative name is combined with a base
            // directory and normalized by GetFullPath, which also folds segments such as "..".
            if (!Path.IsPathRooted(name)) {
                if (baseCurrentDir) {
                    name = Path.Combine(Directory.GetCurrentDirectory(), name);
                } else {
                    name = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), name);
                }
                name = Path.GetFullPath(name);
            }
            return name;
        }

        /// <summary>
        /// When clearContent is true, an existing file is truncated in place; when it is false, the
        /// file is deleted. The result is always true, so failures show up only as exceptions.
        /// </summary>
        public static bool PrepareFileForWrite(string filePath, bool clearContent = true) {
            if (File.Exists(filePath)) {
                if (clearContent) {
                    using (var writer = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read)) {
                        writer.SetLength(0);
                    }
                } else {
                    File.Delete(filePath);
                }
            }
            if (!Directory.Exists(Path.GetDirectoryName(filePath))) {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }
            return true;
        }

        /// <summary>
        /// Frees filePath for a new file. An existing file is renamed with its creation time
        /// inserted before the extension, and the original path is returned.
        /// </summary>
        public static string PrepareFileNameForWrite(string filePath) {
            if (!File.Exists(filePath)) {
                return filePath;
            }

            var newFilePath = Path.Combine(Path.GetDirectoryName(filePath), $"{Path.GetFileNameWithoutExtension(filePath)}_{File.GetCreationTime(filePath).ToReadableString(true)}{Path.GetExtension(filePath)}");
            try {
                File.Move(filePath, newFilePath);
                return filePath;
            } catch (System.Exception ex) {
                Logger.ErrorFormat(ex, "Failed to move '{0}' to '{1}'", filePath, newFilePath);

                // If the rename fails, the old file stays where it is and a name stamped with the
                // current time is returned, so callers must write to the returned path.
                string path = Path.Combine(Path.GetDirectoryName(filePath), $"{Path.GetFileNameWithoutExtension(filePath)}_{DateTime.Now.ToReadableString(true)}{Path.GetExtension(filePath)}");
                Logger.ErrorFormat("Will use new file path0 '{0}'", path);
                return path;
            }
        }

        public static void SaveSettings(string filePath, SettingsBase settings, char seperator = ',') {
            var content = settings.ToFileString(seperator);
            Save(filePath, content);
        }

        public static void Save(string filePath, string fileContent) {

            FileUtils.PrepareFileForWrite(filePath);
            // save
            using (StreamWriter sw = new StreamWriter(new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read), Encoding.GetEncoding("gb2312"))) {
                // WriteLine appends a line terminator, so Load returns the content with a trailing
                // newline.
                sw.WriteLine(fileContent);
            }
        }

        /// <summary>
        /// Load the data of file
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <returns>the file content</returns>
        public static string Load(string filePath) {
            using (StreamReader sr = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding("gb2312"))) {
                return sr.ReadToEnd();
            }
        }
    }
}
