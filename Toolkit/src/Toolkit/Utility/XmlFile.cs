/*
 * Converts objects to and from XML with XmlSerializer, either through files or through in-memory
 * strings. Read and Write work on files, ReadFromContent, WriteToString and WriteToContent work on
 * strings, and GetXmlString returns a file's raw text. Most errors are logged and replaced by a
 * fallback result: null from the readers, false from Write, and an empty string or null from the
 * string writers.
 */
namespace Toolkit.Utility {
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    using Toolkit.Logging;

    /// <summary>
    /// 有关xml格式的文件的操作函数
    /// </summary>
    public static class XmlFile {
        /// <summary>
        /// 读取xml格式为文件的类
        /// </summary>
        /// <typeparam name="T">进行序列化和反序列化的类</typeparam>
        /// <param name="xmlFilePath">xml文件名</param>
        /// <returns>反序列化获得的类</returns>
        public static T Read<T>(string xmlFilePath) where T : class, new() {
            // Returns null (the default of a class) both for a missing file and for content that
            // cannot be deserialized, so the result alone cannot tell the two apart.
            try {
                if (!File.Exists(xmlFilePath)) {
                    Logger.Error(string.Format("Not found the xml file = {0}", xmlFilePath));
                    return default(T);
                }
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (FileStream fs = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    return serializer.Deserialize(fs) as T;
                }
            } catch (System.Exception ex) {
                // GetBaseException reaches the innermost error; XmlSerializer usually reports a
                // parse failure wrapped in an InvalidOperationException.
                Logger.Info(ex.GetBaseException().ToString());
                Logger.Error(ex, string.Format("Failed to read {0}. Make sure the correct binary file is in use", xmlFilePath));
                return default(T);
            }
        }

        /// <summary>
        /// write data to xml
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="xmlFilePath">xml file path</param>
        /// <param name="t">write t</param>
        /// <returns>true-success; false-failed</returns>
        public static bool Write<T>(string xmlFilePath, T t) where T : class, new() {
            // PrepareFileForWrite runs outside the try, so its exceptions propagate instead of
            // returning false.
            FileUtils.PrepareFileForWrite(xmlFilePath);
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                using (FileStream writer = new FileStream(xmlFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read)) {
                    // Truncating before serializing ensures that a shorter document leaves no
                    // bytes of older content after it.
                    writer.SetLength(0);
                    // append content                    
                    serializer.Serialize(writer, t);
                }
            } catch (System.Exception ex) {
                Logger.ErrorFormat(ex, "Failed to write {0} to {1}", t, xmlFilePath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write to xml string
        /// </summary>
        /// <typeparam name="T">the type of data</typeparam>
        /// <param name="t">the data</param>
        /// <returns>the xml string</returns>
        public static string WriteToString<T>(T t) where T : class, new() {
            try {
                // Uses the runtime type of t rather than T, so a derived object is serialized with
                // its own members. A null t fails here and yields an empty string.
                XmlSerializer serializer = new XmlSerializer(t.GetType());

                using (var ms = new MemoryStream()) {
                    ms.SetLength(0);
                    // append content                    
                    serializer.Serialize(ms, t);

                    using (StreamReader sr = new StreamReader(ms)) {
                        // Serializing leaves the stream positioned at its end, so it is rewound
                        // before reading. Disposing the reader also disposes the MemoryStream.
                        sr.BaseStream.Seek(0, SeekOrigin.Begin);
                        return sr.ReadToEnd();
                    }
                }
            } catch (System.Exception ex) {
                Logger.ErrorFormat(ex, "Failed to write {0} to string", t);
            }

            return string.Empty;

        }

        public static T ReadFromContent<T>(string xml) where T : class, new() {
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                XmlTextReader reader = new XmlTextReader(new StringReader(xml));
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // input refers to.
                reader.XmlResolver = null;
                return serializer.Deserialize(reader) as T;
            } catch (System.Exception ex) {
                Logger.Info(ex.GetBaseException().ToString());
                // On failure, the whole XML text is written to the log.
                Logger.Error(ex, string.Format("Failed to read {0}", xml));
                return default(T);
            }
        }

        public static string WriteToContent<T>(T t) where T : class, new() {
            // Unlike WriteToString, this uses the static type T and returns null, not an empty
            // string, on failure.
            string content = null;

            try {
                StringBuilder sb = new StringBuilder();
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // StringWriter reports UTF-16, so the XML declaration names utf-16 however the
                // string is saved later.
                XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));
                serializer.Serialize(writer, t);

                content = sb.ToString();
            } catch (System.Exception ex) {
                Logger.ErrorFormat(ex, "Failed to write {0} to string", t);
            }

            return content;
        }

        /// <summary>
        /// Returns the file's raw text, or null when the file is missing or cannot be read.
        /// </summary>
        public static string GetXmlString(string xmlFilePath) {
            try {
                if (!File.Exists(xmlFilePath)) {
                    Logger.Error(string.Format("Not found the xml file = {0}", xmlFilePath));
                    return null;
                }

                return File.ReadAllText(xmlFilePath);
            } catch (System.Exception ex) {
                Logger.Info(ex.GetBaseException().ToString());
                Logger.Error(ex, string.Format("Failed to read {0}", xmlFilePath));
                return null;
            }
        }
    }
}
