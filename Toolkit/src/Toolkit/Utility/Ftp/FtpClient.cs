/*
 * Lists, downloads and reads files on an FTP server through FtpWebRequest. Connect builds each
 * request from the server root and a path joined by CombineFtpPath, with binary transfer and the
 * stored credentials. GetFolderContent builds a FolderContent tree from two listings of each
 * folder and recurses into subfolders unless onlyTop is set; FileCount then totals the files in
 * that tree. DownloadFile copies a remote file to disk and reports failure as false, while
 * GetFileString returns the text and lets errors propagate.
 */
namespace Toolkit.Utility.Ftp {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;

    using Toolkit.Logging;
    using Toolkit.Utility;

    /// <summary>
    /// A node of a remote directory tree. Path is kept without leading or trailing slashes,
    /// FileList holds file paths joined to the listed folder's path, and FolderList holds the child
    /// nodes.
    /// </summary>
    public class FolderContent {
        public string Path { get; private set; }

        public string Name {
            get {
                // Takes the last segment after '/'. For example, Path "a/b" gives "b", and a path
                // with no '/' gives the whole path because LastIndexOf returns -1.
                int index = this.Path.LastIndexOf('/');
                return this.Path.Substring(index + 1);
            }
        }

        /// <summary>
        /// Recursive to coun all the files
        /// </summary>
        public int FileCount {
            // Adds this folder's files to the recursive totals of every subfolder. In a tree built
            // with onlyTop the subfolders are empty, so only the top-level files count.
            get {
                var count = 0;
                foreach (var folder in this.FolderList) {
                    count += folder.FileCount;
                }
                count += this.FileList.Count;
                return count;
            }
        }

        public List<string> FileList = new List<string>();
        public List<FolderContent> FolderList = new List<FolderContent>();

        public FolderContent(string path) {
            this.Path = path.Trim('/');
        }
    }

    public class FtpClient {
        private string _Server = string.Empty;
        private string _UserName = string.Empty;
        private string _Password = string.Empty;

        public FtpClient(string server, string userName, string password) {
            if (string.IsNullOrEmpty(server)) {
                throw new ArgumentNullException("server");
            }

            this._Server = server;
            this._UserName = userName;
            this._Password = password;
        }

        /// <summary>
        /// Only builds the request; the caller sets Method and calls GetResponse. Each operation
        /// therefore needs a fresh request from here.
        /// </summary>
        private FtpWebRequest Connect(string relativePath) {
            FtpWebRequest reqFTP = WebRequest.Create(new Uri(CombineFtpPath(this._Server, relativePath))) as FtpWebRequest;
            reqFTP.UseBinary = true;
            //指定数据传输类型     
            reqFTP.Credentials = new System.Net.NetworkCredential(this._UserName, this._Password);
            return reqFTP;
        }

        /// <summary>
        /// Combin ftp path
        /// </summary>
        /// <param name="parentPath">The parent path</param>
        /// <param name="childPath">The child path</param>
        /// <returns>e.g. parentPath parentPath is ftp://localhost childPath is /A, return  ftp://localhost/A</returns>
        public static string CombineFtpPath(string parentPath, string childPath) {
            return parentPath.TrimEnd('/') + "/" + childPath.Trim('/');
        }

        /// <summary>
        /// Get the content of a ftp folder
        /// </summary>
        /// <param name="path">The ftp path e.g. /hello </param>
        /// <returns>The content of the folder</returns>
        public FolderContent GetFolderContent(string path, bool onlyTop = false) {
            var folder = new FolderContent(path);

            StringBuilder result = new StringBuilder();
            WebResponse response = null;
            StreamReader ftpStream = null;
            try {
                // The first pass reads the detailed listing and treats only lines containing <DIR>
                // as folders. The folder name is the trimmed text after that marker, and each
                // folder is listed recursively unless onlyTop is set.
                var request = Connect(folder.Path);
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                response = request.GetResponse();
                ftpStream = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                var line = ftpStream.ReadLine();
                while (line != null) {
                    if (line.Contains("<DIR>")) {
                        var index = line.IndexOf("<DIR>");
                        var folderpath = line.Substring(index + 5).Trim();
                        var subfolder = onlyTop ? new FolderContent(CombineFtpPath(path, folderpath)) : GetFolderContent(CombineFtpPath(path, folderpath));
                        folder.FolderList.Add(subfolder);
                    }
                    line = ftpStream.ReadLine();
                }
                ftpStream.Close();
                response.Close();

                // The second pass lists bare names, which include folders too, so only names that
                // match no subfolder's Name become files. This depends on the names parsed in the
                // first pass matching these names exactly.
                request = Connect(folder.Path);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                response = request.GetResponse();
                ftpStream = new StreamReader(response.GetResponseStream(), Encoding.UTF8);

                line = ftpStream.ReadLine();
                while (line != null) {
                    var splitted = line.Trim();
                    // SingleOrDefault throws if two subfolders have the same Name.
                    var exists = folder.FolderList.SingleOrDefault(f => f.Name == splitted);
                    if (exists == null) {
                        folder.FileList.Add(CombineFtpPath(path, splitted));
                    }
                    line = ftpStream.ReadLine();
                }
                ftpStream.Close();
                response.Close();

                return folder;
            } catch (Exception) {
                throw;
            } finally {
                // Closes the listing left open by an error.
                ftpStream?.Close();
                response?.Close();
            }
        }

        /// <summary>
        /// 下载
        /// </summary> 
        public bool DownloadFile(string relativeFilePath, string destinationFilePath) {
            // The destination directory is created outside the try, so a failure here throws
            // instead of returning false.
            if (!Directory.Exists(Path.GetDirectoryName(destinationFilePath))) {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));
            }
            try {
                FtpWebRequest reqFTP = Connect(relativeFilePath);
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;

                FtpWebResponse response = reqFTP.GetResponse() as FtpWebResponse;
                // An existing destination file is truncated only after the server has answered, so
                // a request that fails leaves the old file untouched.
                FileUtils.PrepareFileForWrite(destinationFilePath);
                using (BinaryReader br = new BinaryReader(response.GetResponseStream())) {
                    using (BinaryWriter w = new BinaryWriter(new FileStream(destinationFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))) {
                        // Copies in 2048-byte chunks until Read returns 0 at the end of the
                        // stream.
                        Int32 bufferSize = 2048;
                        int readCount;
                        byte[] buffer = new byte[bufferSize];
                        readCount = br.Read(buffer, 0, bufferSize);
                        while (readCount > 0) {
                            w.Write(buffer, 0, readCount);
                            readCount = br.Read(buffer, 0, bufferSize);
                        }
                    }
                }
            } catch (Exception ex) {
                // Any failure after the request starts is logged and reported as false instead of
                // being thrown.
                Logger.Error(ex, string.Format("Failed to download {0} from ftp server", relativeFilePath));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get the file as string
        /// </summary>
        /// <param name="relativeFilePath">The path</param>
        /// <returns>The file content</returns>
        public string GetFileString(string relativeFilePath) {
            try {
                FtpWebRequest reqFTP = Connect(relativeFilePath);
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;

                FtpWebResponse response = reqFTP.GetResponse() as FtpWebResponse;
                if (response.GetResponseStream() == null) {
                    return string.Empty;
                }
                // The reader decodes as UTF-8 unless a byte order mark names another encoding.
                // Exceptions are rethrown to the caller.
                using (StreamReader reader = new StreamReader(response.GetResponseStream())) {
                    return reader.ReadToEnd();
                }
            } catch (Exception) {
                throw;
            }

        }
    }
}
