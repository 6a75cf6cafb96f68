// Stand-in for the Revit host API (README): a document's keynote table, loaded from a local keynote
// file (tab-separated lines: key, text, parent key). In the document file the table is an element
// {"$type": "KeynoteTable", "Id": 9, "Entries": [{"Key": "K1", "Text": "Door", "ParentKey": ""}]}.
// Written from the suite's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        internal KeynoteTable KeynoteTable => Own<KeynoteTable>();
    }

    public class KeynoteTable : Element
    {
        [JsonProperty("Entries")] readonly List<KeyBasedTreeEntry> entries = new List<KeyBasedTreeEntry>();

        public static KeynoteTable GetKeynoteTable(Document document) => document.KeynoteTable;

        public IEnumerable<KeyBasedTreeEntry> GetKeyBasedTreeEntries() => entries.ToList();

        /// <summary>Replaces the entries with the file's lines; a line without a tab is no entry.</summary>
        public bool LoadFrom(ExternalResourceReference resourceReference, KeyBasedTreeEntriesLoadResults loadResults)
        {
            Document.CheckModifiable();
            string[][] lines = File.ReadAllLines(resourceReference.Path).Select(l => l.Split('\t')).Where(f => f.Length > 1).ToArray();
            entries.Clear();
            entries.AddRange(lines.Select(f => new KeyBasedTreeEntry { Key = f[0], Text = f[1], ParentKey = f.Length > 2 ? f[2] : "" }));
            return true;
        }
    }

    public class KeyBasedTreeEntry
    {
        [JsonProperty] internal string Key, Text, ParentKey;
    }

    public class KeyBasedTreeEntriesLoadResults { }

    public class ExternalResourceType
    {
        public ExternalResourceType(Guid guid) { }
    }

    /// <summary>The host's own resource types; the stand-in does not tell them apart.</summary>
    public static class ExternalResourceTypes
    {
        public static class BuiltInExternalResourceTypes
        {
            public static ExternalResourceType KeynoteTable { get; } = new ExternalResourceType(Guid.Empty);
        }
    }

    public enum PathType { Absolute, Relative }

    public class ExternalResourceReference
    {
        /// <summary>The file; a relative path is taken from the document's folder.</summary>
        internal string Path { get; private set; }

        public static ExternalResourceReference CreateLocalResource(Document document, ExternalResourceType resourceType, ModelPath path, PathType pathType) =>
            new ExternalResourceReference { Path = pathType == PathType.Relative ? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(document.PathName), path.Path) : path.Path };
    }
}
