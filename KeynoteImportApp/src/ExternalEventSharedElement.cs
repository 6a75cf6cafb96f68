/*
 * Runs inside Revit as an external event handler that carries out one request from a dialog. The
 * request is read from static fields on ApplicationSharedInfo: an action type, a family name and
 * type, a parameter name, a keynote file and a row index. Library locations and the version
 * parameter name come from GHSettings.Instance. Execute picks the branch from the action type:
 * load and place a family, compare a family's version between the project and the library, import
 * keynotes, or by default read a parameter from the selection. The first three branches reset the
 * action type afterwards, while the default branch may switch it to HighlightEntry and store the
 * value it read. FamilyOptionalLoader answers Revit's questions when a family being loaded already
 * exists in the project.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using TagObjectsDialog;

using CALVIRA;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace ObjectTagger
{
    /// <summary>
    /// Revit calls this handler on its API thread when the matching external event is raised.
    /// Because no arguments are passed, the caller must fill in ApplicationSharedInfo before
    /// raising the event. The results come back the same way, through ApplicationSharedInfo fields,
    /// message boxes and the returned action type.
    /// </summary>
    public class ExternalEventSharedElement : IExternalEventHandler
    {
        /// <summary>
        /// Dispatches on ApplicationSharedInfo.actiontype. Any action value other than LoadFamily,
        /// CheckFamilyVersion or ImportKeynotes falls to the parameter-reading branch at the end.
        /// </summary>
        public void Execute(UIApplication app)
        {
            // This outer catch shows the full exception text, stack trace included. It catches
            // anything from the parameter-reading branch and anything thrown before dispatch.
            // Exceptions from the three named actions are caught by their own inner handlers,
            // which show only the message.
            try
            {
                // Get the current document and selection:
                UIDocument uiDocument = app.ActiveUIDocument;
                // Each action runs in its own try so that the reset to GetParameterValue below
                // still happens when the action throws. Without it, a failed request would be run
                // again on the next raise.
                if (ApplicationSharedInfo.actiontype == TagObjectsDialog.ActionType.LoadFamily)
                {
                    try
                    {
                        LoadFamily(app,false);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    // After the reset, the next raise reads a parameter from the selection unless
                    // the caller sets another action first.
                    ApplicationSharedInfo.actiontype = TagObjectsDialog.ActionType.GetParameterValue;
                }
                else if (ApplicationSharedInfo.actiontype == TagObjectsDialog.ActionType.CheckFamilyVersion)
                {
                    try
                    {
                        CheckFamilyVersion(app, false);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    ApplicationSharedInfo.actiontype = TagObjectsDialog.ActionType.GetParameterValue;
                }
                else if (ApplicationSharedInfo.actiontype == TagObjectsDialog.ActionType.ImportKeynotes)
                {
                    try
                    {
                        ImportKeynotes(app);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    ApplicationSharedInfo.actiontype = TagObjectsDialog.ActionType.GetParameterValue;
                }
                else
                {
                    // Starts as an empty list so the Count check below still works when there is
                    // no active document or selection.
                    ICollection<ElementId> elementIds = new List<ElementId>();
                    if (uiDocument != null && uiDocument.Selection != null)
                    {
                        // Get the selected elements if there are any.
                        // Only consider the first one.
                        elementIds = uiDocument.Selection.GetElementIds();
                    }
                    // Nothing happens when no parameter name is set or nothing is selected, and
                    // the action type is then left as it was. A non-empty id list can only come
                    // from a non-null uiDocument, so the Document access below cannot hit a null
                    // UI document.
                    if (!string.IsNullOrEmpty(ApplicationSharedInfo.parameterName) && (elementIds.Count != 0))
                    {
                        ElementId firstElement = elementIds.First();
                        Element element = uiDocument.Document.GetElement(firstElement);

                        // Returns null when the element has no parameter with that name. In that
                        // case parameterValue and the action type are left unchanged.
                        Parameter parameter = element.LookupParameter(ApplicationSharedInfo.parameterName);
                        if (parameter != null)
                        {
                            // AsString gives null for non-string parameters, which is then stored
                            // as the value to highlight.
                            ApplicationSharedInfo.parameterValue = parameter.AsString();
                            // Tells the caller that parameterValue now holds something to
                            // highlight.
                            ApplicationSharedInfo.actiontype = TagObjectsDialog.ActionType.HighlightEntry;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }
        /// <summary>
        /// Revit uses this string to identify the handler.
        /// </summary>
        public string GetName()
        {
            return "ExternalEventSharedElement";
        }

        /// <summary>
        /// Copies parameter values between element types whose names match exactly (case-sensitive)
        /// across two documents, inside one transaction on the target. Returns the sum of
        /// SyncTwoTypes results, so mixed -1 and 1 results can cancel out to 0.
        /// </summary>
        int SyncTwoFamilyParameters(IList<ElementId> sourceIds, Document sourceDoc, ICollection<ElementId> targetIds, Document targetDoc)
        {
            // Running total of SyncTwoTypes results for every pair of types that matched.
            int copiedFlag = 0;
            // A single transaction on the target covers every Set call made by SyncTwoTypes,
            // because parameter values can only be changed while a transaction is open.
            Transaction tx = new Transaction(targetDoc, "CopyParameterValuess");

            tx.Start();

            // Ids that are not element types are skipped on both sides. Every source type is
            // compared against every target type, so the work grows as the product of the two list
            // sizes.
            foreach (ElementId sourceId in sourceIds)
            {
                ElementType sourceType = sourceDoc.GetElement(sourceId) as ElementType;
                if (null == sourceType)
                {
                    continue;
                }
                foreach (ElementId targetId in targetIds)
                {
                    ElementType targetType = targetDoc.GetElement(targetId) as ElementType;
                    if (null == targetType)
                    {
                        continue;
                    }
                    // Ordinal case is respected, so "Type A" and "type a" do not pair.
                    if (string.Compare(sourceType.Name, targetType.Name) != 0)
                    {
                        continue;
                    }
                    copiedFlag += SyncTwoTypes(sourceType, targetType);

                }
            }

            // Commits whatever was set, even when some pairs reported read-only or missing
            // parameters.
            tx.Commit();
            return copiedFlag;
        }

        /// <summary>
        /// Copies the Double, String and Integer values of each writable parameter of target from
        /// the parameter with the same definition on source. It returns the flag set by the last
        /// skipped parameter: -1 for read-only, 1 for missing on the source, 0 if neither happened.
        /// For example, a read-only parameter followed by a missing one returns 1. The caller must
        /// already have a transaction open.
        /// </summary>
        int SyncTwoTypes(ElementType source, ElementType target)
        {
            int copiedFlag = 0;
            Parameter sourceP = null;

            foreach (Parameter targetP in target.Parameters)
            {

                Definition def = targetP.Definition;

                if (targetP.IsReadOnly)
                {
                    Debug.Print(string.Format(
                        "Parameter '{0}' is read-only.",
                        def.Name));

                    // This overwrites any earlier flag, so only the last skip reason survives.
                    copiedFlag = -1;

                    continue;
                }

                // Looks up the source parameter by the target's definition, not by name text.
                sourceP = source.get_Parameter(def);

                if (null == sourceP)
                {
                    Debug.Print(string.Format(
                        "Parameter '{0}' not found on source wall type.",
                        def.Name));

                    copiedFlag = 1;

                    continue;

                }

                // Element ids only have meaning inside their own document, so these values are not
                // copied. The flag is not changed for them.
                if (sourceP.StorageType == StorageType.ElementId)
                {
                    Debug.Print(string.Format(
                        "Parameter '{0}' is an element id.",
                        def.Name));

                    continue;
                }

                if (sourceP.StorageType == StorageType.Double)
                {
                    targetP.Set(sourceP.AsDouble());
                }
                else if (sourceP.StorageType == StorageType.String)
                {
                    targetP.Set(sourceP.AsString());
                }
                else if (sourceP.StorageType == StorageType.Integer)
                {
                    targetP.Set(sourceP.AsInteger());
                }

                // This prints after every branch above, including a storage type that none of them
                // handles.
                Debug.Print(string.Format(
                    "Parameter '{0}' {1} copied.",
                    def.Name, sourceP.AsValueString()));


            }
            return copiedFlag;
        }

        /// <summary>
        /// Copies every element type of the named family from sourceDoc into targetDoc, if that
        /// family has a type called typeName. It returns 1 and sets copiedFamilySymbolId when a
        /// copied element carries that type name, and otherwise returns 0 with the ref left
        /// unchanged. Call it with no transaction open on targetDoc, because it starts and commits
        /// its own.
        /// </summary>
        int CopyTypes(Document targetDoc, Document sourceDoc, string familyName, string typeName, ref ElementId copiedFamilySymbolId)
        {
            FilteredElementCollector collector
                = new FilteredElementCollector(sourceDoc);

            collector.OfClass(typeof(ElementType));

            ElementType targetElmType = null;
            ICollection<ElementId> elementTypes = new List<ElementId>();
            int copiedFlag = 0;
            foreach (ElementType et in collector)
            {

                // The family name must match case-sensitively, but the type name is matched
                // ignoring case. If several types match, the last one in collector order is kept.
                if (string.Compare(et.FamilyName, familyName) == 0)
                {
                    elementTypes.Add(et.Id);
                    if (string.Compare(et.Name, typeName, true) == 0)
                    {
                        targetElmType = et;
                    }

                }
            }

            // No copy happens when the requested type does not exist in the source.
            if (null == targetElmType)
            {
                return copiedFlag;
            }

            Transaction currentTx = new Transaction(targetDoc, "CopyType");
            currentTx.Start();

            // All collected types of the family are copied, not just the requested one. The null
            // transform is used because types have no position.
            ICollection<ElementId> newIds = ElementTransformUtils.CopyElements(
                sourceDoc,
                elementTypes,
                targetDoc,
                null,
                new CopyPasteOptions());
            currentTx.Commit();


            // The requested type is found again among the new ids by name, ignoring case. If no
            // copied element carries that name, the flag stays 0 even though the copy was
            // committed.
            foreach (ElementId newid in newIds)
            {
                if (string.Compare(targetDoc.GetElement(newid).Name, typeName, true) == 0)
                {
                    copiedFamilySymbolId = newid;
                    copiedFlag = 1;
                    break;

                }
            }


            return copiedFlag;
        }


        /// <summary>
        /// Copies all symbols of the first family whose name matches familyName, ignoring case,
        /// from sourceDoc into targetDoc. It does this only when one of those symbols is named
        /// symbolName. It returns 1 whenever the copy ran, and sets copiedFamilySymbolId only if a
        /// new element has that symbol name. Like CopyTypes, it opens its own transaction on
        /// targetDoc.
        /// </summary>
        int CopyFamily(Document targetDoc, Document sourceDoc, string familyName, string symbolName, ref ElementId copiedFamilySymbolId)
        {
            FilteredElementCollector collector
                = new FilteredElementCollector(sourceDoc);

            collector.OfClass(typeof(Family));

            Family familytoLoad = null;
            int copiedFlag = 0;
            foreach (Family fm in collector)
            {

                if (string.Compare(fm.Name, familyName, true) == 0)
                {
                    familytoLoad = fm;
                    break;
                }

            }

            if (null == familytoLoad)
            {
                return copiedFlag;
            }
            IList<ElementId> symbolIds = new List<ElementId>();
            ICollection<ElementId> newIds = null;
            // Every symbol id is collected, and the name check stops once a match has set the flag
            // to 1.
            foreach (ElementId symbolId in familytoLoad.GetFamilySymbolIds())
            {
                symbolIds.Add(symbolId);
                if (copiedFlag != 1)
                {
                    if (string.Compare(sourceDoc.GetElement(symbolId).Name, symbolName, true) == 0)
                    {
                        copiedFlag = 1;
                    }
                }
            }
            // Without a matching symbol the family is not copied at all.
            if (0 == copiedFlag)
            {
                return copiedFlag;
            }

            Transaction currentTx = new Transaction(targetDoc, "CopyFamily");
            currentTx.Start();
            newIds = ElementTransformUtils.CopyElements(
                sourceDoc,
                symbolIds,
                targetDoc,
                null,
                new CopyPasteOptions());
            currentTx.Commit();

            // The flag is already 1 here, so a caller must also check that the ref changed from
            // its initial value.
            foreach (ElementId newid in newIds)
            {
                if (string.Compare(targetDoc.GetElement(newid).Name, symbolName, true) == 0)
                {
                    copiedFamilySymbolId = newid;
                    break;
                }
            }

            return copiedFlag;
        }

        /// <summary>
        /// Returns 1 once Revit's interactive placement prompt has been started for the type, and 0
        /// otherwise. Types that are not FamilySymbol, such as system family types, cannot be
        /// placed this way and return 0.
        /// </summary>
        int PlaceFamilyInstance(UIDocument uiDoc, ElementType familyType)
        {
            int placedFlag = 0;
            if (uiDoc.CanPlaceElementType(familyType))
            {
                FamilySymbol symbol = familyType as FamilySymbol;
                if (null != symbol)
                {
                    uiDoc.PromptForFamilyInstancePlacement(symbol);
                    placedFlag = 1;
                }
            }
            return placedFlag;
        }

        /**
         * return 0 if existing already
         * 1 if success copy
         * -1 fail, either no accessable rvt or no target family
         */

        public int LoadSystemFamily(UIApplication uiApp)
        {
            // Returns 0 if the active document already has the type, 1 after copying it from a
            // .rvt library, and -1 if no library entry supplied it. Existence is checked by
            // category name against ApplicationSharedInfo.familyName and by exact type name
            // against familyType.
            FilteredElementCollector collector
                = new FilteredElementCollector(uiApp.ActiveUIDocument.Document);


            collector.OfClass(typeof(ElementType));
            int typeCount = 0;
            ElementType targetElementType = null;
            bool existing = false;
            foreach (ElementType et in collector)
            {
                if (et.Category == null)
                {
                    continue;
                }
                // Types without a category are skipped above because Category.Name would throw on
                // null.
                if (!et.Category.Name.Equals(ApplicationSharedInfo.familyName))
                {
                    continue;
                }
                string familyTypeName = et.Name;
                // Prints each type in the matching category with a running number, as a diagnostic
                // trace.
                Debug.Print("  {0} {1}", ++typeCount, familyTypeName);

                if (familyTypeName.Equals(ApplicationSharedInfo.familyType))
                {
                    targetElementType = et;
                    existing = true;
                    break;
                }
            }

            if (existing)
            {
                return 0;
            }

            bool hasbeenLoaded = false;
            // Only entries ending in .rvt, in any letter case, are used here. Folder entries are
            // passed over.
            foreach (string directory in GHSettings.Instance.FamilyDirList)
            {
                if (0 == string.Compare(".rvt", Path.GetExtension(directory), true))
                {
                    Document libraryDoc = uiApp.Application.OpenDocumentFile(directory);
                    if (null == libraryDoc)
                    {
                        Debug.WriteLine(string.Format("Open rvt {0} failed.", directory));
                        continue;
                    }
                    ElementId copiedFamilySymbolId = ElementId.InvalidElementId;


                    // CopyTypes matches on the family name of each type, not on its category name
                    // as the check above does.
                    int copiedFlag = CopyTypes(uiApp.ActiveUIDocument.Document, libraryDoc, ApplicationSharedInfo.familyName, ApplicationSharedInfo.familyType, ref copiedFamilySymbolId);
                    if (1 != copiedFlag || ElementId.InvalidElementId == copiedFamilySymbolId)
                    {
                        Debug.WriteLine(string.Format("Copy Type {0} failed.", ApplicationSharedInfo.familyName));
                        continue;
                    }

                    MessageBox.Show(
                        string.Format(
                        "Type {0}, {1} is copied from {2}.",
                        ApplicationSharedInfo.familyName,
                        ApplicationSharedInfo.familyType,
                        directory),
                        "Plugin", MessageBoxButtons.OK);

                    // The first library that supplies the type ends the search.
                    hasbeenLoaded = true;
                    if (hasbeenLoaded)
                    {
                        break;
                    }
                }

            }
            // Reached when there were no .rvt entries or when every one of them failed to open or
            // copy.
            if (!hasbeenLoaded)
            {
                MessageBox.Show(
                    string.Format(
                    "Type {0}, {1} is not found or loaded from the Library Directory.",
                    ApplicationSharedInfo.familyName,
                    ApplicationSharedInfo.familyType)
                    , "Plugin", MessageBoxButtons.OK);
                return -1;
            }
            return 1;
        }


        /// <summary>
        /// Makes sure the requested family type is in the active document, then starts interactive
        /// placement of it. Unless alwaysReload is set, a type already in the project is used as it
        /// is. Otherwise, library entries are tried in list order: a .rvt entry has its types
        /// copied, and a folder entry has a matching .rfa loaded. It returns -1 when there is no
        /// library list or no family name or type, and 0 in every other case, whatever happened.
        /// </summary>
        public int LoadFamily(UIApplication uiApp, bool alwaysReload = false)
        {
            // Get the current document:
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            List<string> LibraryDirectoryList = GHSettings.Instance.FamilyDirList;

            // An empty list means nothing could be searched, so the method stops before touching
            // the document.
            if (LibraryDirectoryList.Count == 0)
            {
                MessageBox.Show("Please specify a family dirtory/project via Setting page first.");
                return -1;
            }
            if (string.IsNullOrEmpty(ApplicationSharedInfo.familyName) || string.IsNullOrEmpty(ApplicationSharedInfo.familyType))
            {
                MessageBox.Show("Invalid Family name or type");
                return -1;
            }
            Family targetFamily = null;
            ElementType targetElementType = null;
            // While true, this means the libraries must still be searched. Finding the type in the
            // project below sets it to false so the library loop is skipped.
            bool hasbeenLoaded = true;
            // With alwaysReload set, the project is not checked and the libraries are always
            // searched.
            if (!alwaysReload)
            {
                FilteredElementCollector collector
                    = new FilteredElementCollector(uiDoc.Document);


                collector.OfClass(typeof(ElementType));

                foreach (ElementType et in collector)
                {

                    // Family and type names are both compared ignoring case. The first type that
                    // matches wins.
                    if (string.Compare(et.FamilyName, ApplicationSharedInfo.familyName, true) == 0)
                    {
                        if (string.Compare(et.Name, ApplicationSharedInfo.familyType, true) == 0)
                        {
                            targetElementType = et;
                            hasbeenLoaded = false;
                            break;
                        }
                    }
                }
            }
            if (hasbeenLoaded)
            {
                hasbeenLoaded = false;
                bool copied = false;
                foreach (string directory in LibraryDirectoryList)
                {
                    // An entry ending in .rvt is treated as a project to copy types from. Any
                    // other entry is treated as a folder of .rfa files.
                    if (0 == string.Compare(".rvt", Path.GetExtension(directory),true))
                    {
                        Document libraryDoc = uiApp.Application.OpenDocumentFile(directory);
                        if (null == libraryDoc)
                        {
                            Debug.WriteLine(string.Format("Open rvt {0} failed.", directory));
                            continue; ;
                        }
                        ElementId copiedFamilySymbolId = ElementId.InvalidElementId;


                        int copiedFlag = CopyTypes(uiApp.ActiveUIDocument.Document, libraryDoc, ApplicationSharedInfo.familyName, ApplicationSharedInfo.familyType, ref copiedFamilySymbolId);
                        // The library project is closed without saving right after the copy,
                        // before the result is checked.
                        libraryDoc.Close(false);
                        if (1 != copiedFlag || ElementId.InvalidElementId == copiedFamilySymbolId)
                        {
                            Debug.WriteLine(string.Format("Copy family {0} failed.", ApplicationSharedInfo.familyName));
                            continue;
                        }
                        // The copied id is resolved in the active document so the type can be
                        // placed below.
                        targetElementType = uiDoc.Document.GetElement(copiedFamilySymbolId) as ElementType;
                        if (null == targetElementType)
                        {
                            continue;
                        }
                        MessageBox.Show(
                            string.Format(
                            "Family {0}, {1} is copied from {2}.",
                            ApplicationSharedInfo.familyName,
                            ApplicationSharedInfo.familyType,
                            directory),
                            "Plugin", MessageBoxButtons.OK);
                        // Ends the directory loop through the check at the bottom.
                        copied = true;


                    }
                    else
                    {
                        // For a folder entry, this flag is reused to mean that the folder's load
                        // should be rolled back. It starts false and is set by any failure below.
                        hasbeenLoaded = false;
                        // Each folder gets its own transaction, so what one folder loads can be
                        // undone without affecting the others.
                        Transaction loadTran = new Transaction(uiDoc.Document, "familyLoad");
                        loadTran.Start();

                        DirectoryInfo dirinfo = new DirectoryInfo(directory);



                        // Only .rfa files directly inside the folder are searched, and the file
                        // name without its extension must equal the family name, ignoring case.
                        // For example, a family named Door-Single matches the file
                        // door-single.rfa.
                        foreach (FileInfo file in dirinfo.GetFiles("*.rfa"))
                        {
                            string filepath = file.FullName;
                            if (0 != string.Compare(Path.GetFileNameWithoutExtension(filepath), ApplicationSharedInfo.familyName, true))
                            {
                                continue;
                            }

                            // FamilyOptionalLoader decides what happens if the family is already
                            // in the project. It may ask the user, and cancelling there makes the
                            // load report failure.
                            bool loaded = uiDoc.Document.LoadFamily(filepath, new FamilyOptionalLoader(), out targetFamily);
                            if (null == targetFamily || !loaded)
                            {
                                MessageBox.Show(
                                    "Loading failed: " + filepath,
                                    "Plugin", MessageBoxButtons.OK);
                                // A failed file marks the folder for rollback, and the loop goes
                                // on to the next matching file.
                                hasbeenLoaded = true;
                            }
                            else
                            {
                                break;
                            }
                        }
                        // After the load, the project is searched again because the family may not
                        // contain the requested type.
                        FilteredElementCollector collector
                            = new FilteredElementCollector(uiDoc.Document);

                        collector.OfClass(typeof(ElementType));

                        foreach (ElementType et in collector)
                        {

                            if (string.Compare(et.FamilyName, ApplicationSharedInfo.familyName, true) == 0)
                            {
                                if (string.Compare(et.Name, ApplicationSharedInfo.familyType, true) == 0)
                                {
                                    targetElementType = et;
                                    copied = true;
                                    break;
                                }
                            }
                        }
                        // Loading the family without finding the type also leads to a rollback.
                        if (!copied)
                        {
                            hasbeenLoaded = true;
                        }
                        if (hasbeenLoaded)
                        {
                            // Rolling back undoes any family loaded from this folder.
                            loadTran.RollBack();
                        }
                        else
                        {
                            // The success message appears only when Revit reports the commit as
                            // Committed.
                            TransactionStatus status = loadTran.Commit();
                            if (TransactionStatus.Committed == status)
                            {
                                MessageBox.Show(
                                    string.Format(
                                    "Family {0}, {1} is loaded from {2}.",
                                    ApplicationSharedInfo.familyName,
                                    ApplicationSharedInfo.familyType,
                                    directory),
                                    "Plugin", MessageBoxButtons.OK);
                            }


                        }
                    }
                    // Once a type has been copied or loaded, no further library entries are tried.
                    if (copied)
                    {
                        break;
                    }

                }
            }

            // At this point a target type exists only if it was found in the project, copied or
            // loaded.
            if (targetElementType != null)
            {
                // A placement result of 0 means the type is not a FamilySymbol or Revit cannot
                // place it in the active view.
                int placedFlag = PlaceFamilyInstance(uiDoc, targetElementType);
                if (0 == placedFlag)
                {
                    MessageBox.Show(
                        string.Format(
                        "Family {0}, {1} cannot be placed.",
                        ApplicationSharedInfo.familyName,
                        ApplicationSharedInfo.familyType)
                        , "Plugin", MessageBoxButtons.OK);
                }

            }
            else
            {
                MessageBox.Show(
                    string.Format(
                    "Family {0}, {1} is not found or loaded from the Library Directory.",
                    ApplicationSharedInfo.familyName,
                    ApplicationSharedInfo.familyType)
                    , "Plugin", MessageBoxButtons.OK);
            }

            // The return value does not tell success from failure.
            return 0;
        }
        /// <summary>
        /// Loads keynote entries from the file named in ApplicationSharedInfo.keynotesFile into the
        /// active document's keynote table, inside one transaction. It returns 0 in every case, and
        /// does nothing when the document has no keynote table.
        /// </summary>
        public int ImportKeynotes(UIApplication uiApp)
        {
            string keynoteFile = ApplicationSharedInfo.keynotesFile;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            KeynoteTable kTable = KeynoteTable.GetKeynoteTable(uiDoc.Document);
            if (null != kTable)
            {
                Transaction loadTran = new Transaction(uiDoc.Document, "ImportKeynotes");

                loadTran.Start();

                // The built-in resource type of keynote tables.
                ExternalResourceType keynoteType = ExternalResourceTypes.BuiltInExternalResourceTypes.KeynoteTable;
                KeyBasedTreeEntriesLoadResults results = new KeyBasedTreeEntriesLoadResults();
                // The user-visible path is turned into a model path and registered as a local
                // resource of the keynote type. PathType.Relative asks Revit to store it relative
                // to the project. The results object is filled by LoadFrom but not read
                // afterwards.
                kTable.LoadFrom(ExternalResourceReference.CreateLocalResource(uiDoc.Document, keynoteType, ModelPathUtils.ConvertUserVisiblePathToModelPath(keynoteFile), PathType.Relative), results);


                // The commit keeps the loaded entries in the document.
                loadTran.Commit();
                // The count is the total number of entries in the table after loading, not just
                // the ones this file added.
                System.Windows.MessageBox.Show(string.Format("{0} keynote entities are imported successfully.", kTable.GetKeyBasedTreeEntries().Count<KeyBasedTreeEntry>().ToString()), "Import");



            }

            return 0;

        }
        /// <summary>
        /// Reads the family version from the type in a family document whose name matches
        /// ApplicationSharedInfo.familyType, ignoring case. The version parameter name comes from
        /// GHSettings. It returns an empty string when the document is not a family, when the
        /// parameter is not defined, when no type matches, or when the matching type has no value.
        /// </summary>
        public string GetFamilyVersionValue(Document familyDoc)
        {
            string version = string.Empty;
            if (!familyDoc.IsFamilyDocument)
                return version; //not family

            // When the version parameter is not defined in this family, there is no version to read.
            FamilyParameter famparameter = familyDoc.FamilyManager.get_Parameter(GHSettings.Instance.CurrentDocSetting.familyVersionParameter);
            if (null == famparameter)
                return version;

            // Only a type that has a value ends the loop. A matching type without a value leaves
            // the result empty.
            foreach (FamilyType ft in familyDoc.FamilyManager.Types)
            {
                if (string.Compare(ft.Name, ApplicationSharedInfo.familyType, true) == 0)
                {
                    if (ft.HasValue(famparameter))
                    {
                        // The formatted text is kept only for storage types that the switch below
                        // does not handle. For the four handled types it is replaced by the raw
                        // value.
                        version = ft.AsValueString(famparameter);
                        switch (famparameter.StorageType)
                        {
                            case StorageType.Double:
                                // Double.ToString uses the current culture, so 1.5 may come out as
                                // "1.5" or "1,5". The TryParse in CheckFamilyVersion uses the same
                                // culture.
                                version = ft.AsDouble(famparameter).ToString();
                                break;
                            case StorageType.Integer:
                                version = ft.AsInteger(famparameter).ToString();
                                break;
                            case StorageType.ElementId:
                                // An element id is turned into its integer form. That number is
                                // specific to the family document it came from.
                                version = ft.AsElementId(famparameter).IntegerValue.ToString();
                                break;
                            case StorageType.String:
                                version = ft.AsString(famparameter);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                }
            }
            return version;
        }
        /// <summary>
        /// Compares the version parameter of the requested type in the project with the first
        /// non-empty version found in a library .rfa of that family. It returns -100 when the
        /// settings are missing, -3 when the type is not in the project, and -2 when either version
        /// cannot be read. Otherwise it returns the comparison result, where a negative value means
        /// the project copy is older. Outdated results are also recorded under the current row
        /// index.
        /// </summary>
        public int CheckFamilyVersion(UIApplication uiApp, bool checkAll = false)
        {
            int versionFlag = 0;
            // Get the current document:
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            List<string> LibraryDirectoryList = GHSettings.Instance.FamilyDirList;

            // Both checks run before the document is touched. The -100 code keeps these
            // configuration problems apart from the lookup results below.
            if (LibraryDirectoryList.Count == 0)
            {
                MessageBox.Show("Please specify a family dirtory/project via Setting page first.");
                return -100; //no library directory
            }
            if (string.IsNullOrEmpty(GHSettings.Instance.CurrentDocSetting.familyVersionParameter))
            {
                MessageBox.Show("Invalid Family Version Parameter Name");
                return -100;
            }
            ElementType targetElementType = null;
            string inprojectVersion = string.Empty;

            bool hasloaded = false;

            FilteredElementCollector collector
                = new FilteredElementCollector(uiDoc.Document);


            collector.OfClass(typeof(ElementType));

            // The first type matching the family and type names, ignoring case, is used. Its
            // version is read the same way as in GetFamilyVersionValue so the two strings can be
            // compared.
            foreach (ElementType et in collector)
            {

                if (string.Compare(et.FamilyName, ApplicationSharedInfo.familyName, true) == 0)
                {
                    if (string.Compare(et.Name, ApplicationSharedInfo.familyType, true) == 0)
                    {
                        targetElementType = et;
                        Parameter parameter = et.LookupParameter(GHSettings.Instance.CurrentDocSetting.familyVersionParameter);
                        // The type counts as loaded even when it lacks the version parameter. That
                        // case then ends at the empty-version check with -2.
                        hasloaded = true;
                        if (null != parameter)
                        {
                            inprojectVersion = parameter.AsValueString();
                            switch (parameter.StorageType)
                            {
                                case StorageType.Double:
                                    inprojectVersion = parameter.AsDouble().ToString();
                                    break;
                                case StorageType.Integer:
                                    inprojectVersion = parameter.AsInteger().ToString();
                                    break;
                                case StorageType.ElementId:
                                    inprojectVersion = parameter.AsElementId().IntegerValue.ToString();
                                    break;
                                case StorageType.String:
                                    inprojectVersion = parameter.AsString();
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    }
                }
            }

            // -3 is returned before any library file is opened.
            if (!hasloaded)
            {
                versionFlag = -3; // havenot loaded currently
                MessageBox.Show(
                    string.Format(
                    "There is no {0}, {1} loaded in the current project.",
                    ApplicationSharedInfo.familyName,
                    ApplicationSharedInfo.familyType),
                    "Plugin", MessageBoxButtons.OK);
                return versionFlag;

            }
            if (string.IsNullOrEmpty(inprojectVersion))
            {
                versionFlag = -2;
                MessageBox.Show(
                    string.Format(
                    "Failed to get the value of parameter [{0}] from the loaded family.",
                    GHSettings.Instance.CurrentDocSetting.familyVersionParameter),
                    "Plugin", MessageBoxButtons.OK);
                return versionFlag;
            }

            string inLibraryVersion = string.Empty;
            // Directories are tried in list order, and the search stops at the first file that
            // yields a non-empty version.
            foreach (string directory in LibraryDirectoryList)
            {
                DirectoryInfo dirinfo = new DirectoryInfo(directory);

                // Only .rfa files in folders are consulted for the library version; .rvt entries
                // in the list are skipped.
                if (0 == string.Compare(".rvt", Path.GetExtension(directory), true)) continue;
                foreach (FileInfo file in dirinfo.GetFiles("*.rfa"))
                {
                    string filepath = file.FullName;
                    // File names are matched to the family name ignoring case. Other .rfa files
                    // are never opened.
                    if (0 != string.Compare(Path.GetFileNameWithoutExtension(filepath), ApplicationSharedInfo.familyName, true))
                    {
                        continue;
                    }
                    Document familyDoc = uiApp.Application.OpenDocumentFile(filepath);
                    if (null == familyDoc)
                    {
                        Debug.WriteLine(string.Format("Open rfa {0} failed.", familyDoc));
                    }
                    else
                    {
                        // The family document is closed without saving as soon as its version has
                        // been read.
                        inLibraryVersion = GetFamilyVersionValue(familyDoc);
                        familyDoc.Close(false);
                        if (!string.IsNullOrEmpty(inLibraryVersion))
                        {
                            break;
                        }
                    }

                }
                // This second check stops the outer loop once the inner loop has found a version.
                if (!string.IsNullOrEmpty(inLibraryVersion))
                {
                    break;
                }

            }
            // Reached when no folder had a matching .rfa with a version value.
            if (string.IsNullOrEmpty(inLibraryVersion))
            {

                versionFlag = -2;
                MessageBox.Show(
                    string.Format(
                    "Failed to get the version information of [{0}] from the library folder.",
                    GHSettings.Instance.CurrentDocSetting.familyVersionParameter),
                    "Plugin", MessageBoxButtons.OK);
                return versionFlag;
            }

            // Numbers are compared as numbers, so a project version of 10 is newer than a library
            // version of 9; other values by text, ignoring case. A negative value means the project
            // copy is older than the library copy; zero means equal.
            double projectNumber, libraryNumber;
            // If both strings parse as numbers, for example "1.2" and "1.10", they are compared as
            // 1.2 against 1.1, which gives 1. If either fails to parse, a culture-aware comparison
            // is used: for "2" against "v1", digits sort before letters, so the result is
            // negative.
            versionFlag = double.TryParse(inprojectVersion, out projectNumber) && double.TryParse(inLibraryVersion, out libraryNumber)
                ? projectNumber.CompareTo(libraryNumber) : string.Compare(inprojectVersion, inLibraryVersion, true);
            // The same versionText is used for both the message and the saved row entry.
            string versionTitle = string.Format("Versions of family {0}, {1} \n", ApplicationSharedInfo.familyName, ApplicationSharedInfo.familyType);
            string versionText = string.Format(versionTitle + "In Project: {0}\nIn Library: {1} \n", inprojectVersion, inLibraryVersion);
            string updateStatus = "\nIt is updated";
            if (versionFlag < 0)
            {
                updateStatus = "It is not updated";
                // The table is created only when the first outdated result needs to be stored.
                if (null == ApplicationSharedInfo.IndexVersionInfo)
                {
                    ApplicationSharedInfo.IndexVersionInfo = new Hashtable();
                }
                // A row checked again keeps its latest comparison.
                ApplicationSharedInfo.IndexVersionInfo[ApplicationSharedInfo.rowIndex] = versionText;
            }
            // The message shows both versions along with the up-to-date or outdated status.
            MessageBox.Show(versionText + updateStatus,
                    "Plugin", MessageBoxButtons.OK);
            return versionFlag;
        }

    }





    //  This is a public, non-UI class, which is required 
    //  by the Revit API:  

    /// <summary>
    ///   Handle family (re)loading and overriding
    /// </summary>
    public class FamilyOptionalLoader : IFamilyLoadOptions
    {
        /// <summary>
        ///   After a prompt to the user this overrides the 
        ///   parameter values of the existing family to the ones in the file to be loaded.
        /// </summary>
        public bool OnFamilyFound(
          bool familyInUse,
          out bool overwriteParameterValues)
        {
            // Set first because an out parameter must be assigned on every return path.
            overwriteParameterValues = true;
            // A prompt is shown only when the family is already in use in the project. Otherwise
            // the load proceeds and overwrites parameter values without asking.
            if (familyInUse)
            {
                // The name in the prompt is taken from the file name of the first library
                // directory entry, not from the file being loaded.
                string familyName = Path.GetFileNameWithoutExtension(GHSettings.Instance.FamilyDirList.First());

                TaskDialog td = new TaskDialog("Family Already Exists");
                td.MainContent = string.Format("You are trying to load the family {0}, which already exists in this project. What do you want to do?", familyName);
                td.AddCommandLink(
                  TaskDialogCommandLinkId.CommandLink1,
                  "Overwirte the existing version");

                td.AddCommandLink(
                  TaskDialogCommandLinkId.CommandLink2,
                  "Overwirte the existing version and its parameter values.");


                td.CommonButtons = TaskDialogCommonButtons.Cancel;
                // The dialog blocks until the user picks one of the two links or cancels.
                TaskDialogResult res = td.Show();
                switch (res)
                {
                    // The first link loads the family but keeps the project's existing parameter
                    // values.
                    case TaskDialogResult.CommandLink1:
                        overwriteParameterValues = false;
                        break;
                    // The second link loads the family and replaces the parameter values with the
                    // ones from the file.
                    case TaskDialogResult.CommandLink2:
                        overwriteParameterValues = true;
                        break;
                    // Returning false tells Revit not to load. Document.LoadFamily then reports
                    // failure, and LoadFamily above rolls back that folder.
                    case TaskDialogResult.Cancel:
                        overwriteParameterValues = false;
                        return false;
                }
                // Any other dialog result loads with overwrite on, as preset at the top of the
                // method.
                return true;
            }
            else
            {
                Debug.WriteLine("The family is not in use.");

                overwriteParameterValues = true;
                return true;
            }
        }
        /// <summary>
        /// Called when a nested shared family is already in the project. In both branches it takes
        /// the version from the family file and overwrites parameter values, so the only difference
        /// is the debug message.
        /// </summary>
        public bool OnSharedFamilyFound(
          Family sharedFamily,
          bool familyInUse,
          out FamilySource source,
          out bool overwriteParameterValues)
        {
            // For a shared family not in use, the version from the loaded family file is used and
            // its parameter values are overwritten.
            if (false == familyInUse)
            {
                source = FamilySource.Family;
                overwriteParameterValues = true;
                return true;
            }
            else
            {
                Debug.WriteLine(
                  "The shared family is in use.");

                // The in-use case gives the same answers as the branch above, with only a debug
                // line added.
                source = FamilySource.Family;
                overwriteParameterValues = true;
                return true;
            }
        }
    }


}
