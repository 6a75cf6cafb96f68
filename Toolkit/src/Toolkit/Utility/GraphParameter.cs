/*
 * Bundles input and output paths with integer offsets, a block length, a graph width and a label
 * row and column index as plain settable properties, with no validation, so any unset value stays
 * null or zero.
 */
using System.Collections.Generic;
using Toolkit.Logging;
using System.Security.Cryptography;

namespace Toolkit.Utility
{
    public class GraphParameter
    {
        public string InputFolderPath { get; set; }
        public IEnumerable<string> InputFilePathList { get; set; }
        public string OutputFilePath { get; set; }

        public int OffsetOfFirstBlock { get; set; }
        public int GraphData_StartOffset { get; set; }
        public int GraphData_EndOffset { get; set; }
        public int BlockLength { get; set; }
        public int GraphWidth { get; set; }

        public int RowIndexOfLabel { get; set; }
        public int ColumnIndexOfLabel { get; set; }

    }
}
