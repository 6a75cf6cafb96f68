/*
 * Collects a batch of CSV files in one folder and merges them into a single workbook through
 * ExcelUtils.MergeCsvFile. The constructor fixes and creates the folder, using a new GUID-named
 * folder under the temp path when none is given. AddCsvFile registers each empty file in order,
 * and WriteToExcel or Dispose optionally deletes the registered files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Toolkit.Logging;

namespace Toolkit.Utility
{
    public class CsvBatch
    {
        public List<string> CsvFileList { get; protected set; }

        private readonly string _FolderPath;
        public CsvBatch(string folderPath = null)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                _FolderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            }
            else
            {
                _FolderPath = folderPath;
            }

            CsvFileList = new List<string>();

            if (!Directory.Exists(this._FolderPath))
            {
                Directory.CreateDirectory(this._FolderPath);
            }
        }

        public string AddCsvFile(string fileName)
        {
            // The extension is forced to .csv, e.g. report.txt becomes report.csv, and the path
            // returned by FileUtils.PrepareFileNameForWrite is the one created, recorded and
            // returned.
            string filePath = FileUtils.PrepareFileNameForWrite(
                    Path.Combine(this._FolderPath, Path.ChangeExtension(fileName, "csv")));
            using (File.Create(filePath))
            {
            }
            CsvFileList.Add(filePath);
            return filePath;
        }

        public string WriteToExcel(string excelFilePath, bool willDeleteCsvFiles)
        {
            // With no registered files nothing is merged and an empty string is returned instead
            // of a path.
            if (!CsvFileList.Any())
            {
                return string.Empty;
            }
            string excelFilePathNew = ExcelUtils.MergeCsvFile(excelFilePath, CsvFileList.ToArray());

            if (willDeleteCsvFiles)
            {
                // The deleted files stay in CsvFileList; Dispose checks File.Exists first, so
                // calling it afterwards is harmless.
                foreach (var fileName in CsvFileList)
                {
                    File.Delete(fileName);
                }
            }
            return excelFilePathNew;
        }

        /// <summary>
        /// Not an IDisposable implementation; each failed deletion is logged through Logger and the
        /// loop continues with the next file.
        /// </summary>
        public void Dispose(bool willDeleteCsvFiles)
        {
            if (willDeleteCsvFiles)
            {
                foreach (var fileName in CsvFileList)
                {
                    try
                    {
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorFormat(ex, "Failed to delete {0}", fileName);
                    }
                }
            }
        }

        public string WriteToExcelByName(string excelFileName, bool willDeleteCsvFiles)
        {
            string excelFileFullName = Path.Combine(_FolderPath, excelFileName);
            return WriteToExcel(excelFileFullName, willDeleteCsvFiles);
        }
    }
}
