/*
 * Holds a process-wide table of key/value strings loaded from ExporterConfig.xml in the executing
 * assembly's folder, and writes it back when Save is called. Despite its extension, the file is
 * plain text with one "key>value" pair per line. The constructor reads the file, so the static
 * Instance is filled when it is first created, and a missing file leaves the table empty. Save
 * deletes the file and rewrites it with a header line and a total-count line. Neither of those
 * lines contains '>', so the reader skips both on the next load.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace FamilyExporter
{
    public class ExportConfig
    {
        /// <summary>
        /// The constructor is public, so any further instance reads the file again on its own.
        /// </summary>
        public static ExportConfig Instance = new ExportConfig();

        public Hashtable ExportFilePairInfo { get; protected set; }

        /// <summary>
        /// The path comes from the assembly location, not from the working directory.
        /// </summary>
        private string _ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ExporterConfig.xml");

        public ExportConfig()
        {
            ExportFilePairInfo = new Hashtable();
            // The boolean result is ignored: a missing file just leaves the table empty.
            ReadConfigFile(_ConfigFilePath);
        }

        public void Save()
        {
            WriteConfigFile(_ConfigFilePath);
        }

        /// <summary>
        /// load the config information from file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool ReadConfigFile(string fileName)
        {
            if (fileName == null)
            {
                throw new Exception("file name is null");
            }

            if (!File.Exists(fileName))
            {
                return false;
            }

            using (StreamReader stream = new StreamReader(fileName, false))
            {
                for (string line = stream.ReadLine(); null != line; line = stream.ReadLine())
                {
                    // Only lines with exactly one '>' are kept. For example, "A>B" gives 2 parts
                    // and is stored, while "A>B>C" gives 3 parts and is skipped.
                    string[] items = line.Split('>');

                    if (2 == items.Length)
                    {
                        // When a key appears more than once, the value from the later line wins.
                        if (!ExportFilePairInfo.ContainsKey(items[0]))
                            ExportFilePairInfo.Add(items[0], items[1]);
                        else
                            ExportFilePairInfo[items[0]] = items[1];
                    }
                }

                stream.Close();
            }

            return true;
        }

        /// <summary>
        /// save config information to file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private bool WriteConfigFile(string fileName)
        {
            if (fileName == null)
            {
                throw new Exception("file name is null");
            }

            if (File.Exists(fileName))
            {
                try
                {
                    // Any failure to delete the file is rethrown as a plain Exception.
                    File.Delete(fileName);
                }
                catch
                {
                    throw new Exception();
                }
            }

            // write into file
            using (StreamWriter streamWriter = new StreamWriter(fileName, false))
            {
                // The header has no '>' and so is ignored when the file is read back.
                streamWriter.WriteLine("ProjectName          :         ExportName");
                foreach (string key in ExportFilePairInfo.Keys)
                {
                    // A key or value containing '>' would split into more than two parts and be
                    // dropped on the next load.
                    streamWriter.WriteLine(key + ">" + ExportFilePairInfo[key].ToString());
                }

                // The count line is skipped on load for the same reason as the header.
                streamWriter.WriteLine("Total count: " + ExportFilePairInfo.Keys.Count.ToString());
                streamWriter.Close();
            }

            return true;
        }

    }
}
