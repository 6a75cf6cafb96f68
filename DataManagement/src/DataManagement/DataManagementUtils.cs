using System;
using System.Collections.Generic;
using System.IO;
using GlassHouseClient;

namespace DataManagement
{
    /// <summary>
    /// Column names of the records CSV, names the commands look for, and the mapping of service
    /// property names to Revit parameter names.
    /// </summary>
    public static class DataManagementUtils
    {
        public const string GlasshouseGUID = "GlasshouseGUID";
        public const string SkeletonFileName = "SkeletonFileName";
        public const string BIMObjectName = "BIMObjectName";
        public const string TypeHeader = "TypeHeader";
        public const string MaterialSetName = "MaterialSetName";
        /// <summary>A placeholder type of a sample model, deleted with the generated types.</summary>
        public const string FamilyType_ToBeDeleted = "FamilyType_ToBeDeleted";
        /// <summary>The CSV beside the journal file that maps record IDs to Family, Category and Type.</summary>
        public const string TypedataCsvFileName = "Typedata.csv";

        /// <summary>The version of the records being processed, written in the log.</summary>
        public static string S_currentVersion = "NA";

        /// <summary>Empty until the caller sets the service's property sets: columns keep their names.</summary>
        public static Property_setsWrapper property_sets = new Property_setsWrapper { property_sets = new List<Property_setsWrapper.Property_set>() };

        /// <summary>A file URI or a path, as a full local path.</summary>
        public static string GetLocalPath(string path) =>
            Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : Path.GetFullPath(path);
    }
}
