/*
 * Exports a Revit document's elements to one or more XML files. The constructor filters family
 * instances and other non-type elements through view, selection, category, type, design option and
 * phase stages in getCollectors, then opens the first file and writes its header. AddInstanceNode
 * and then AddSystemFamilyNode walk the two element lists and append family, type and instance
 * nodes under the current geometry element, raising progress events; AddInstanceNode comes first
 * because it sets the progress totals both loops use. When chunking is on and no view filter is
 * set, a new numbered file is started every Max_EleNumber elements. Nodes are built in an
 * in-memory XmlDocument and reach disk only when FlushXml runs, which must happen once more after
 * the last element.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace FamilyExporter
{
    public partial class InstanceExporter
    {
        /// <summary>
        /// Path of the file currently open: the base name as given without chunking, otherwise the
        /// base name with a three-digit index before the extension, such as out_002.xml.
        /// </summary>
        private string m_xmlFilePath;
        /// <summary>
        /// In-memory document for the current file; initializeXML replaces it on every file switch,
        /// so nodes from an earlier file are never reused.
        /// </summary>
        private XmlDocument m_xmlDoc;
        /// <summary>
        /// Opened on m_xmlFilePath by initializeXML and closed by FlushXml; the file is created
        /// when the writer opens but gets its content only at flush.
        /// </summary>
        private System.Xml.XmlWriter m_xmlWriter;
        /// <summary>
        /// Holds the top FamilyExporter element while the header is added, then the
        /// GeometryElementformation element under which every data node of the current file goes.
        /// </summary>
        private XmlElement m_root;

        private Document m_doc;
        private List<Category> m_selectedCategories;
        private List<ElementId> m_selectedElementIds;
        /// <summary>
        /// Type ids that Types_Of_Selected_Elements keeps.
        /// </summary>
        private List<ElementId> m_selectedElementTypes;
        /// <summary>
        /// Decides element source and chunking: Selected_Elements searches only the selected ids,
        /// Types_Of_Selected_Elements keeps the chosen types, View_3D skips the design option and
        /// phase stages, and No_Chunks writes a single file.
        /// </summary>
        private ExportMethodType m_exportMethodType;
        /// <summary>
        /// Both this and m_phaseName must be non-empty and name items that exist in the document,
        /// or the phase stage is skipped.
        /// </summary>
        private string m_phaseFilterName;
        private string m_phaseName;
        /// <summary>
        /// -1 means no view filter; any other value is the id of a view whose visible elements are
        /// exported, and it also turns off file switching.
        /// </summary>
        private long m_filterViewId;

        /// <summary>
        /// Sizes of the two element lists, set by AddInstanceNode and used by both loops to build
        /// progress totals; they stay zero until AddInstanceNode runs.
        /// </summary>
        private int instanceCount = 0;
        private int systemFamilyCount = 0;

        private string m_categoriesToExport = "-2008106,-2000340,-2000120,-2001300,-2000011,-2000038,-2000171,-2000126,-2001320,-2000180,-2000100,-2000032,-2001260,-2001330,-2000035, -2001263";

        #region The Event of export progress
        /// <summary>
        /// Raised once per element with a running position across both loops: for 300 instances and
        /// 200 system elements the instance loop reports 1 to 300 of 500 and the system loop 301 to
        /// 500 of 500.
        /// </summary>
        public event EventHandler<CustomEventArgs> ProgressChanged;
        /// <summary>
        /// Raised once at the start of AddInstanceNode with current 0 and the combined total,
        /// before any element is written.
        /// </summary>
        public event EventHandler<CustomEventArgs> ProgressInit;
        #endregion

        /// <summary>
        /// Room area category Id list
        /// </summary>
        private List<long> m_roomAreaCategory = new List<long>();

        /// <summary>
        /// Read after each element, right after pending window messages are pumped, so a handler
        /// running during that pumping can set it to end either loop; the class never resets it.
        /// </summary>
        public bool IsStop
        {
            get
            {
                return isStop;
            }
            set
            {
                isStop = value;
            }
        }

        /// <summary>
        /// Elements counted into the current file since initializeXML last reset it, including
        /// elements that are later skipped or fail.
        /// </summary>
        public int ObjectCount { get { return m_objectCount; } }

        #region Structural XML
        /// <summary>
        /// Carries the position and total of a progress event; the constructor sets both together.
        /// </summary>
        public class CustomEventArgs : EventArgs
        {
            private int current;
            public CustomEventArgs(int current, int total)
            {
                this.current = current;
                this.total = total;
            }

            public int Current { get => current; set => current = value; }

            private int total;

            public int Total { get => total; set => total = value; }
        }

        /// <summary>
        /// Every chunk file name is derived from this name, never from the current path, so indices
        /// do not pile up in the name.
        /// </summary>
        private string m_baseXmlFileName;
        private string m_exportGuid;
        /// <summary>
        /// 0 without chunking; otherwise the number of the current file, starting at 1, raised by
        /// each switch and written into the header.
        /// </summary>
        private int m_fileIndex;
        /// <summary>
        /// 0 applies the primary-or-active design option filter; 1 and any other value apply none.
        /// </summary>
        private int m_designOptionMode = 0;

        // Since old versions did honour the SkipDesignOptionFilter and SkipPhaseFilter options, lets make them optional
        private bool m_skipDesignOptionFilter = false;
        /// <summary>
        /// Either flag set makes getCollectors skip that stage even when a design option mode or
        /// phase names are given.
        /// </summary>
        private bool m_skipPhaseFilter = false;

        /// <summary>
        /// Filters the elements first and only then opens the first output file, so the element
        /// lists are fixed before any XML exists. With chunking, out.xml becomes out_001.xml; with
        /// No_Chunks the name is used as given and the header index stays 0.
        /// </summary>
        public InstanceExporter(
            Document doc,
            string fileName = "xmlOutput.xml",
            long filterViewId = -1,
            List<Category> selectedCategories = null,
            string exportGuid = "",
            List<ElementId> selectedElementIds = null,
            List<ElementId> selectedTypes = null,
            ExportMethodType exportMethodType = ExportMethodType.All_model_object,
            int designOptionModel = 0,
            string phaseFilterName = "",
            string phaseName = "",
            bool skipDesignOptionFilter = false,
            bool skipPhaseFilter = false)
        {
            m_doc = doc;
            m_xmlFilePath = fileName;
            m_selectedCategories = selectedCategories;
            m_selectedElementIds = selectedElementIds;
            m_selectedElementTypes = selectedTypes;
            m_filterViewId = filterViewId;
            m_baseXmlFileName = fileName;
            m_exportGuid = exportGuid;
            m_exportMethodType = exportMethodType;
            m_designOptionMode = designOptionModel;
            m_phaseFilterName = phaseFilterName;
            m_phaseName = phaseName;
            m_skipDesignOptionFilter = skipDesignOptionFilter;
            m_skipPhaseFilter = skipPhaseFilter;
            getCollectors();
            m_fileIndex = 0;
           
            string extension = System.IO.Path.GetExtension(m_baseXmlFileName);
            if (m_exportMethodType != ExportMethodType.No_Chunks)
            {
                // Pre-increment makes the first file number 1, so the header written next reads
                // FileIndexOfCategory 1.
                m_xmlFilePath = m_baseXmlFileName.Replace(extension, string.Format("_{0:000}{1}", ++m_fileIndex, extension));
            }
            
            initializeXML();
        }

        /// <summary>
        /// Get FamilyInstance collector & System Family Instance collector per view ID
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="filterViewId"></param>
        /// <param name="instanceCollector"></param>
        /// <param name="systemEleCollector"></param>
        public static void GetCollectorsByView(Document doc, long filterViewId, out FilteredElementCollector instanceCollector, out FilteredElementCollector systemEleCollector)
        {
            // visible elements in the active view based on the current transaction.
            instanceCollector = new FilteredElementCollector(doc, new ElementId(filterViewId));
            ElementFilter eFilter = new ElementClassFilter(typeof(FamilyInstance));
            // WherePasses narrows the collector it is called on and returns it, so the later calls
            // below without assignment still take effect.
            instanceCollector = instanceCollector.WherePasses(eFilter);

            systemEleCollector = new FilteredElementCollector(doc, new ElementId(filterViewId));
            IList<ElementFilter> categoryFilters = new List<ElementFilter>();
            // The inverted category filter drops camera elements; wrapped alone in a
            // LogicalOrFilter it acts the same as on its own.
            var nonCameraFilter = new ElementCategoryFilter(BuiltInCategory.OST_Cameras, true);
            categoryFilters.Add(nonCameraFilter);
            var logicalOrFilter = new LogicalOrFilter(categoryFilters);

            instanceCollector.WherePasses(logicalOrFilter);
            systemEleCollector.WherePasses(logicalOrFilter);
            // The inverted class filter keeps everything that is not a FamilyInstance, and the
            // next line also drops element types.
            var classFilter = new ElementClassFilter(typeof(FamilyInstance), true);
            systemEleCollector.WherePasses(classFilter);
            systemEleCollector.WhereElementIsNotElementType();
        }

        /// <summary>
        /// Fills familyInstanceElementList and systemFamilyElementList. Stages run in order: source
        /// (view, selection or whole document), categories, selected types, design option, phase;
        /// each later stage only narrows what the earlier ones left.
        /// </summary>
        private void getCollectors()
        {
            FilteredElementCollector collector = null;
            FilteredElementCollector systemEleCollector = null;
            // View-scoped collectors come first; under Selected_Elements they are replaced below,
            // so the selection takes precedence over the view.
            if (m_filterViewId != -1)
            {
                GetCollectorsByView(m_doc, m_filterViewId, out collector, out systemEleCollector);
            }

            if (m_exportMethodType == ExportMethodType.Selected_Elements)
            {
                // Only the selected ids are searched; the instance collector keeps the
                // FamilyInstances among them and the system collector the other non-type elements.
                collector = new FilteredElementCollector(m_doc, m_selectedElementIds);
                ElementFilter eFilter = new ElementClassFilter(typeof(FamilyInstance));
                collector.WherePasses(eFilter);

                systemEleCollector = new FilteredElementCollector(m_doc, m_selectedElementIds);
                systemEleCollector.WhereElementIsNotElementType();
                var classFilter = new ElementClassFilter(typeof(FamilyInstance), true);
                systemEleCollector.WherePasses(classFilter);
            }
            else
            {
                // Whole-document collectors are built only when no view collectors exist.
                if (collector == null)
                {
                    collector = new FilteredElementCollector(m_doc);
                    ElementFilter eFilter = new ElementClassFilter(typeof(FamilyInstance));
                    collector.WherePasses(eFilter);
                }

                if (systemEleCollector == null)
                {
                    systemEleCollector = new FilteredElementCollector(m_doc);
                    systemEleCollector.WhereElementIsNotElementType();
                    var classFilter = new ElementClassFilter(typeof(FamilyInstance), true);
                    systemEleCollector.WherePasses(classFilter);
                }
            }

            // An element passes if it belongs to any chosen category; with no categories, every
            // category is kept.
            if (m_selectedCategories != null && m_selectedCategories.Count >= 1)
            {
                IList<ElementFilter> categoryFilters = new List<ElementFilter>();
                foreach (var category in m_selectedCategories)
                {
                    ElementCategoryFilter cFilter = new ElementCategoryFilter(category.Id);
                    categoryFilters.Add(cFilter);
                }

                var logicalOrFilter = new LogicalOrFilter(categoryFilters);

                collector.WherePasses(logicalOrFilter);
                systemEleCollector.WherePasses(logicalOrFilter);

                //only to check the selection of types
                if (m_exportMethodType == ExportMethodType.Types_Of_Selected_Elements)
                {
                    // The type selection is checked only here, so it takes effect only when at
                    // least one category is chosen. ToList runs the query at once, and the
                    // collector is then set to null so the design option and phase stages, which
                    // use ?., and the final ToElements skip it and keep this list.
                    IEnumerable<Element> found = from element in collector
                                                 where m_selectedElementTypes.Contains(element.GetTypeId())
                                                 select element;

                    familyInstanceElementList = found.ToList();
                    collector = null;

                    //only to system elements
                    IEnumerable<Element> systemfamily = from element in systemEleCollector
                                                        where m_selectedElementTypes.Contains(element.GetTypeId())
                                                        select element;

                    systemFamilyElementList = systemfamily.ToList();
                    systemEleCollector = null;
                }
            }
            else
            {
                // Without categories, element types are dropped from both collectors here.
                collector.WhereElementIsNotElementType();
                systemEleCollector.WhereElementIsNotElementType();
            }

            // We don't apply the PhaseFilter and ElementDesignOption Filters for 3D Exports
            if (m_exportMethodType != ExportMethodType.View_3D)
            {
                // DesignOption model filter
                if (!m_skipDesignOptionFilter)
                {
                    switch (m_designOptionMode)
                    {
                        case 0://Primary
                            // An element passes if either the primary-option member filter or the
                            // filter on the active design option id accepts it.
                            var filter = new PrimaryDesignOptionMemberFilter();
                            ElementId dOptionId = DesignOption.GetActiveDesignOptionId(m_doc);
                            var designOptionFilter = new ElementDesignOptionFilter(dOptionId);
                            var logicalOrFilter = new LogicalOrFilter(filter, designOptionFilter);

                            // A collector is null after type selection, so those lists are not
                            // narrowed by design option.
                            collector?.WherePasses(logicalOrFilter);
                            systemEleCollector?.WherePasses(logicalOrFilter);
                            break;
                        case 1://All
                            break;
                        default:
                            break;
                    }
                }
                if (collector != null)
                {
                    // The lists are taken before the phase stage so that the early returns below
                    // still leave them filled with the design-option-filtered elements.
                    familyInstanceElementList = collector.ToElements();
                }

                if (systemEleCollector != null)
                {
                    systemFamilyElementList = systemEleCollector.ToElements();
                }

                // Phase filter
                if (m_skipPhaseFilter || string.IsNullOrEmpty(m_phaseFilterName) || string.IsNullOrEmpty(m_phaseName))
                    return;

                var pfs = new FilteredElementCollector(m_doc);
                pfs.OfClass(typeof(PhaseFilter));
                // Names are matched exactly and case-sensitively; when several share a name the
                // first one found is used.
                var pf = pfs.Cast<PhaseFilter>().FirstOrDefault(f => f.Name.Equals(m_phaseFilterName));

                var phase =
                    new FilteredElementCollector(m_doc).OfClass(typeof(Phase)).Where(p => p.Name == m_phaseName)
                        .FirstOrDefault();
                // A phase filter or phase that this document does not hold is skipped like an
                // empty name.
                if (pf == null || phase == null)
                    return;

                ElementOnPhaseStatus[] allstatusses = new ElementOnPhaseStatus[]{ElementOnPhaseStatus.New,
                     ElementOnPhaseStatus.Existing,
                     ElementOnPhaseStatus.Demolished,
                     ElementOnPhaseStatus.Future};

                List<ElementOnPhaseStatus> validelementonphasestati = new List<ElementOnPhaseStatus>();
                // Keeps every status the phase filter shows in any way. Example: a filter that
                // shows New and Existing and hides Demolished and Future yields a status filter
                // that keeps only elements new or existing in the chosen phase.
                foreach (ElementOnPhaseStatus status in allstatusses)
                {
                    PhaseStatusPresentation pr = pf.GetPhaseStatusPresentation(status);
                    if (pr != PhaseStatusPresentation.NotShown)
                    {
                        validelementonphasestati.Add(status);
                    }
                }

                // Apply Filter
                var statusFilter = new ElementPhaseStatusFilter(phase.Id, validelementonphasestati);
                // The lists are read again below, after this narrowing, replacing the ones taken
                // above.
                collector?.WherePasses(statusFilter);
                systemEleCollector?.WherePasses(statusFilter);
            }

            // Get collector back from getCollectors into inner array elements
            if (collector != null)
            {
                // For View_3D this is the only place the lists are taken; for other modes it takes
                // them again after the phase filter.
                familyInstanceElementList = collector.ToElements();
            }

            if (systemEleCollector != null)
            {
                systemFamilyElementList = systemEleCollector.ToElements();
            }
        }

        #region XML file
        /// <summary>
        /// Starts a fresh document for the current m_xmlFilePath: opens the writer, adds the header
        /// and the geometry element, and resets m_objectCount. The header must be added while
        /// m_root is still the top element, before m_root moves to the geometry element.
        /// </summary>
        private void initializeXML()
        {
            m_xmlDoc = new XmlDocument();
            XmlWriterSettings setting = new XmlWriterSettings();
            // With character checking off, the writer does not throw on parameter text holding
            // characters XML does not allow.
            setting.CheckCharacters = false;
            m_xmlWriter = XmlWriter.Create(m_xmlFilePath, setting);

            m_root = m_xmlDoc.CreateElement("FamilyExporter");

            //attributes that carry identifying information
            this.AddHeader(m_exportGuid);
            //geometry element
            XmlElement geometryElement = m_xmlDoc.CreateElement("GeometryElementformation");
            m_root.AppendChild(geometryElement);

            m_xmlDoc.AppendChild(m_root);

            // From here on, all data nodes of this file go under the geometry element.
            m_root = geometryElement;

            m_objectCount = 0;
        }

        /// <summary>
        /// Builds the Header element: export date and time from the local clock, the view name or
        /// first category name, the file index, a fixed export version string, the export id,
        /// project document data and units. It appends to m_root, so it belongs before m_root moves
        /// to the geometry element.
        /// </summary>
        public void AddHeader(string exportGuid)
        {

            XmlElement xmlElement = m_xmlDoc.CreateElement("Header");
            if (xmlElement != null)
            {
                XmlAttribute exportDateAttribute = xmlElement.Attributes.Append(m_xmlDoc.CreateAttribute("ExportDate"));
                exportDateAttribute.Value = DateTime.Now.Date.ToShortDateString();

                XmlAttribute exportTimeAttribute = xmlElement.Attributes.Append(m_xmlDoc.CreateAttribute("ExportTime"));
                exportTimeAttribute.Value = DateTime.Now.ToShortTimeString();

                // A view export names the view; otherwise the first chosen category is named; with
                // neither, no such attribute is written.
                if (m_filterViewId != -1)
                {
                    Element element = m_doc.GetElement(new ElementId(m_filterViewId));
                    if (element != null)
                    {
                        XmlAttribute exportViewNameAttribute = xmlElement.Attributes.Append(m_xmlDoc.CreateAttribute("ViewName"));
                        exportViewNameAttribute.Value = element.Name;
                    }
                }
                else if (m_selectedCategories != null && m_selectedCategories.Count > 0 && m_selectedCategories[0].Name != null)
                {
                    XmlAttribute exportCategoryNameAttribute = xmlElement.Attributes.Append(m_xmlDoc.CreateAttribute("CategoryContained"));
                    exportCategoryNameAttribute.Value = m_selectedCategories[0].Name;
                }

                XmlAttribute exportIndexAttribute = xmlElement.Attributes.Append(m_xmlDoc.CreateAttribute("FileIndexOfCategory"));
                // 0 for an unchunked export, 1 and up for chunk files.
                exportIndexAttribute.Value = m_fileIndex.ToString();

                XmlAttribute exportVersionAttribute = xmlElement.Attributes.Append(m_xmlDoc.CreateAttribute("ExportVersion"));
                exportVersionAttribute.Value = "1.2020.01.01";

                XmlAttribute exportIdentify= xmlElement.Attributes.Append(m_xmlDoc.CreateAttribute("ExportGUID"));
                exportIdentify.Value = exportGuid;

                //project elements
                XmlElement projectElement = m_xmlDoc.CreateElement("ProjectDocument");
                if (projectElement != null)
                {
                    XmlAttribute projectNameAttribute = projectElement.Attributes.Append(m_xmlDoc.CreateAttribute("FileName"));
                    projectNameAttribute.Value = m_doc.PathName;

                    XmlAttribute projectVersionAttribute = projectElement.Attributes.Append(m_xmlDoc.CreateAttribute("Version"));
                    projectVersionAttribute.Value = m_doc.Application.VersionName;

                    XmlElement projectLocationElement = m_xmlDoc.CreateElement("ProjectLocation");
                    if (projectLocationElement != null)
                    {
                        projectElement.AppendChild(projectLocationElement);

                        //attributes that carry identifying information
                        XmlElement pcityElement = m_xmlDoc.CreateElement("PlaceName");
                        pcityElement.InnerText = m_doc.SiteLocation.PlaceName;
                        projectLocationElement.AppendChild(pcityElement);

                        //geo elements
                        XmlElement longitudeElement = m_xmlDoc.CreateElement("Longitude");
                        // Longitude and latitude are written as the raw values of the site
                        // location, without unit conversion, in the current culture's number
                        // format.
                        longitudeElement.InnerText = m_doc.SiteLocation.Longitude.ToString();
                        projectLocationElement.AppendChild(longitudeElement);

                        XmlElement latitudeElement = m_xmlDoc.CreateElement("Latitude");
                        latitudeElement.InnerText = m_doc.SiteLocation.Latitude.ToString();
                        projectLocationElement.AppendChild(latitudeElement);

                        XmlElement timeZoneElement = m_xmlDoc.CreateElement("timeZone");
                        timeZoneElement.InnerText = m_doc.SiteLocation.TimeZone.ToString();
                        projectLocationElement.AppendChild(timeZoneElement);
                    }

                    XmlElement projectInfoElement = m_xmlDoc.CreateElement("ProjectInformation");
                    if (projectInfoElement != null)
                    {
                        projectElement.AppendChild(projectInfoElement);

                        ProjectInfo projectInfo = m_doc.ProjectInformation;

                        //attributes that carry identifying information
                        XmlElement addressElement = m_xmlDoc.CreateElement("Address");
                        addressElement.InnerText = projectInfo.Address;
                        projectInfoElement.AppendChild(addressElement);

                        // Not work for Revit 2016, so we wrapped it into Try-Catch block.
                        XmlElement authorElement = m_xmlDoc.CreateElement("Author");
                        try
                        {
                            authorElement.InnerText = projectInfo.Author;
                        }
                        catch (Exception)
                        {
                            authorElement.InnerText = "";
                        }

                        projectInfoElement.AppendChild(authorElement);

                        XmlElement buildingNameElement = m_xmlDoc.CreateElement("BuildingName");
                        buildingNameElement.InnerText = projectInfo.BuildingName;
                        projectInfoElement.AppendChild(buildingNameElement);

                        XmlElement clientNameElement = m_xmlDoc.CreateElement("ClientName");
                        clientNameElement.InnerText = projectInfo.ClientName;
                        projectInfoElement.AppendChild(clientNameElement);

                        XmlElement issueDateElement = m_xmlDoc.CreateElement("IssueDate");
                        issueDateElement.InnerText = projectInfo.IssueDate;
                        projectInfoElement.AppendChild(issueDateElement);

                        XmlElement nameElement = m_xmlDoc.CreateElement("Name");
                        nameElement.InnerText = projectInfo.Name;
                        projectInfoElement.AppendChild(nameElement);

                        XmlElement numberElement = m_xmlDoc.CreateElement("Number");
                        numberElement.InnerText = projectInfo.Number;
                        projectInfoElement.AppendChild(numberElement);

                        XmlElement organizationDescriptionElement = m_xmlDoc.CreateElement("OrganizationDescription");
                        organizationDescriptionElement.InnerText = projectInfo.OrganizationDescription;
                        projectInfoElement.AppendChild(organizationDescriptionElement);

                        XmlElement organizationNameElement = m_xmlDoc.CreateElement("OrganizationName");
                        organizationNameElement.InnerText = projectInfo.OrganizationName;
                        projectInfoElement.AppendChild(organizationNameElement);

                        XmlElement statusElement = m_xmlDoc.CreateElement("Status");
                        statusElement.InnerText = projectInfo.Status;
                        projectInfoElement.AppendChild(statusElement);
                    }
                }

                xmlElement.AppendChild(projectElement);

                XmlElement unitsElement = m_xmlDoc.CreateElement("Units");
                if (unitsElement != null)
                {
                    XmlElement unitLengElement = m_xmlDoc.CreateElement("Length");
                    // Units are written as unit type id strings, the same strings
                    // AddStructureMaterialLayers matches when it picks a width suffix.
                    unitLengElement.InnerText = GetProjectUnitOfLength();
                    unitsElement.AppendChild(unitLengElement);

                    XmlElement unitAreElement = m_xmlDoc.CreateElement("Area");
                    unitAreElement.InnerText = GetProjectUnitOfArea();
                    unitsElement.AppendChild(unitAreElement);

                    XmlElement unitVolElement = m_xmlDoc.CreateElement("Volume");
                    unitVolElement.InnerText = GetProjectUnitOfVolume();
                    unitsElement.AppendChild(unitVolElement);
                }
                xmlElement.AppendChild(unitsElement);
            }
            m_root.AppendChild(xmlElement);
        }
        #endregion

        /// <summary>
        /// Generate XML node for system family instances
        /// </summary>
        public void AddSystemFamilyNode()
        {
            // Rebuilt on every call so repeated calls do not stack duplicate ids.
            m_roomAreaCategory.Clear();
            m_roomAreaCategory.Add(m_doc.Settings.Categories.get_Item(BuiltInCategory.OST_Rooms).Id.Value);
            m_roomAreaCategory.Add(m_doc.Settings.Categories.get_Item(BuiltInCategory.OST_Areas).Id.Value);

            // The handler is copied once, so subscriptions changed while messages are pumped
            // during the loop do not affect this run. Positions are offset by instanceCount, so
            // the totals cover both lists only after AddInstanceNode has run.
            var proEventHandler = ProgressChanged;
            var processedCount = 0;

            // rollIdx counts elements of this loop only and starts at zero here, so a file already
            // holding instances from AddInstanceNode can take up to Max_EleNumber more before
            // switching.
            int rollIdx = 0;
            int secondIdx = 0;
            foreach (Element ele in systemFamilyElementList)
            {
                processedCount++;

                // The export rolls to a new file only when chunking is on and no view filter is
                // set. Max_EleNumber elements go into each file, so 1201 elements become 500, 500
                // and 201. The switch runs before this element is counted, so m_objectCount, which
                // initializeXML resets, holds only this file's elements.
                if(m_exportMethodType != ExportMethodType.No_Chunks && rollIdx >= Max_EleNumber && m_filterViewId == -1) 
                {
                    SwitchXmlFile();
                    rollIdx = 0;
                }
                rollIdx++;
                m_objectCount++;

                if (proEventHandler != null)
                    proEventHandler(this, new CustomEventArgs(instanceCount + processedCount, instanceCount + systemFamilyCount));
                // Pumps pending window messages so the UI can repaint and a stop request can
                // arrive before IsStop is read.
                System.Windows.Forms.Application.DoEvents();

                if (IsStop)
                {
                    break;
                }

                try
                {
                    // Elements without a category are skipped, though they are already counted in
                    // m_objectCount and in progress.
                    if (ele.Category == null)
                    {
                        continue;
                    }
                    Debug.Print("Category " + (++secondIdx).ToString());
                    var cateId = "CategoryId_" + ele.Category.Id.Value.ToString();
                    var isNew = false;
                    // Nodes nest as SystemFamilies, CategoryId_<id>, Type_Id<type id>,
                    // InstanceID_<id>. CheckAndFind reuses a child of the same name, so elements
                    // of one category and type share nodes within a file; a file switch replaces
                    // m_root, so each file rebuilds its own hierarchy.
                    var cateNode = CheckAndFind(m_root, "SystemFamilies", out isNew);
                    var isNewCateNode = false;
                    var cateValueNode = CheckAndFind(cateNode, cateId, out isNewCateNode);
                    if (isNewCateNode)
                    {
                        cateValueNode.Attributes.Append(m_xmlDoc.CreateAttribute("Name")).Value =
                                ele.Category.Name;
                    }
                    var typeId = "Type_Id" + ele.GetTypeId().Value.ToString();
                    // GetElement returns null for an element without a valid type; its type node
                    // is still created but gets no attributes and no type parameters.
                    var ele_type = m_doc.GetElement(ele.GetTypeId());

                    var sysFamilyTypeNode = CheckAndFind(cateValueNode, typeId, out isNewCateNode);
                    if (ele_type != null)
                    {
                        // Appending an attribute whose name already exists replaces the old one,
                        // so revisiting a type node rewrites these values instead of duplicating
                        // them.
                        sysFamilyTypeNode.Attributes.Append(m_xmlDoc.CreateAttribute("Name")).Value =
                                    ele_type.Name;
                        sysFamilyTypeNode.Attributes.Append(m_xmlDoc.CreateAttribute("Family")).Value =
                                    Utils.GetFamilyName(ele);
                        sysFamilyTypeNode.Attributes.Append(m_xmlDoc.CreateAttribute("UniqueId")).Value =
                                    ele_type.UniqueId;
                        // Type parameters are written once per type node per file; passing ele
                        // makes AddParameterNode also add the layer texts for host object types.
                        if (sysFamilyTypeNode.GetElementsByTagName("TypeParameters").Count == 0)
                        {
                            //add type parameters
                            var paraNode = sysFamilyTypeNode
                                    .AppendChild(m_xmlDoc.CreateElement("TypeParameters")) as XmlElement;
                            AddParameterNode(m_doc.GetElement(ele.GetTypeId()), paraNode, ele);
                        }
                    }

                    var insId = "InstanceID_" + ele.Id?.ToString();
                    var insValueNode = CheckAndFind(sysFamilyTypeNode, insId, out isNewCateNode);
                    //add location info

                    var originNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("OriginCoordiantes"));
                    AddCoordinateNode(ele, originNode);

                    var spCoordNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("SurveyPointCoordiantes"));
                    AddSurveyPointCoordinateNode(ele, spCoordNode);



                    //add instance parameters
                    var insParaNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("InstanceParameters")) as XmlElement;
                    AddParameterNode(ele, insParaNode);
                    insValueNode.Attributes.Append(m_xmlDoc.CreateAttribute("UniqueId")).Value =
                            ele.UniqueId;
                    var groupIdNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("GroupUniqueID"));
                    // GetElement returns null for an element outside any group, so no group
                    // UniqueId is written then.
                    groupIdNode.InnerText = ele.Document.GetElement(ele.GroupId)?.UniqueId;

                    // Elements found in the opening calculator table get its cutting area and
                    // volume as plain ToString values, without unit conversion; entries that are
                    // not an OpeningCalculator are ignored.
                    if (OpeningUtils.S_hostOpeningCalculatorTable.Contains(ele.Id))
                    {
                        var calculator = OpeningUtils.S_hostOpeningCalculatorTable[ele.Id] as OpeningCalculator;
                        if (calculator != null)
                        {
                            var openingNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("OpeningCutting")) as XmlElement;
                            openingNode.Attributes.Append(m_xmlDoc.CreateAttribute("CuttingArea")).Value = calculator.CuttingArea.ToString();
                            openingNode.Attributes.Append(m_xmlDoc.CreateAttribute("CuttingVolume")).Value = calculator.CuttingVolume.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure keeps whatever nodes were already appended for this element and
                    // moves on to the next one.
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine(ele.Id?.ToString() + ele.Name);
                }
            }
        }
        /// <summary>
        /// Appends a ConnectedToBIMObjects node to each instance node it is given. Only
        /// FamilyInstances get room, host and access room children; every element, of any class, is
        /// then passed to AddMEPSystemNode with that node.
        /// </summary>
        public void AddConnectionNodes(Element ele, XmlNode instanceNode)
        {
            var instance = ele as FamilyInstance;
            var connectNode = instanceNode.AppendChild(m_xmlDoc.CreateElement("ConnectedToBIMObjects"));
            if (instance != null)
            {
                //add stay In Room info
                if (instance.Room != null)
                {
                    // InsideRoom holds the room's name and UniqueId.
                    var stayRoom = connectNode.AppendChild(m_xmlDoc.CreateElement("InsideRoom"));
                    var roomNameNode = stayRoom.AppendChild(m_xmlDoc.CreateElement("Name"));
                    roomNameNode.InnerText = instance.Room.Name;
                    var roomIDNode = stayRoom.AppendChild(m_xmlDoc.CreateElement("GUID"));
                    roomIDNode.InnerText = instance.Room.UniqueId;
                }

                //add the InHost
                if (instance.Host != null)
                {
                    var hostNode = connectNode.AppendChild(m_xmlDoc.CreateElement("HostObject"));
                    var nameNode = hostNode.AppendChild(m_xmlDoc.CreateElement("Name"));
                    nameNode.InnerText = instance.Host.Name;
                    var idNode = hostNode.AppendChild(m_xmlDoc.CreateElement("GUID"));
                    idNode.InnerText = instance.Host.UniqueId;
                    var typeNode = hostNode.AppendChild(m_xmlDoc.CreateElement("Category"));
                    typeNode.InnerText = instance.Host.Category?.Name;
                    String familyName = String.Empty;
                    String typeName = String.Empty;
                    ElementId instanceTypeId = instance.Host.GetTypeId();
                    // When the host type cannot be found, FamilyName and FamilyType are still
                    // written, but empty.
                    if (null != instanceTypeId)
                    {
                        ElementType instanceType = m_doc.GetElement(instanceTypeId) as ElementType;
                        if (null != instanceType)
                        {
                            familyName = instanceType.FamilyName;
                            typeName = instanceType.Name;
                        }
                    }
                    var familyNode = hostNode.AppendChild(m_xmlDoc.CreateElement("FamilyName"));
                    familyNode.InnerText = familyName;
                    var famTypenode = hostNode.AppendChild(m_xmlDoc.CreateElement("FamilyType"));
                    famTypenode.InnerText = typeName;
                }

                //add links with doors and windows
                var idStrTo = instance.ToRoom == null ? "" : instance.ToRoom.UniqueId;
                var idStrFrom = instance.FromRoom == null ? "" : instance.FromRoom.UniqueId;

                // AccessRooms is created by whichever of ToRoom or FromRoom comes first and shared
                // by both; with neither, no AccessRooms node is written.
                XmlNode AccessRoomNode = null;
                if (string.IsNullOrEmpty(idStrTo) == false)
                {
                    AccessRoomNode = connectNode.AppendChild(m_xmlDoc.CreateElement("AccessRooms"));
                    var toRoomNode = AccessRoomNode.AppendChild(m_xmlDoc.CreateElement("ToRoom"));
                    var nameNode = toRoomNode.AppendChild(m_xmlDoc.CreateElement("Name"));
                    nameNode.InnerText = instance.ToRoom.Name;
                    var idNode = toRoomNode.AppendChild(m_xmlDoc.CreateElement("GUID"));
                    idNode.InnerText = instance.ToRoom.UniqueId;
                }
                if (string.IsNullOrEmpty(idStrFrom) == false)
                {
                    if (AccessRoomNode == null)
                    {
                        AccessRoomNode = connectNode.AppendChild(m_xmlDoc.CreateElement("AccessRooms"));
                    }

                    var fromRoomNode = AccessRoomNode.AppendChild(m_xmlDoc.CreateElement("FromRoom"));
                    var nameNodeFrom = fromRoomNode.AppendChild(m_xmlDoc.CreateElement("Name"));
                    nameNodeFrom.InnerText = instance.FromRoom.Name;
                    var idNodeFrom = fromRoomNode.AppendChild(m_xmlDoc.CreateElement("GUID"));
                    idNodeFrom.InnerText = instance.FromRoom.UniqueId;
                }
            }

            //just for ducts and pipes
            AddMEPSystemNode(ele, connectNode);
        }

        /// <summary>
        /// Writes the family instance part of the current file and sets the counts and the initial
        /// progress that AddSystemFamilyNode relies on. With isTypeTop false, the flat listing of
        /// AddInstanceNode(Document) is written first; CheckAndFind then finds that same
        /// FamilyInstances node and nests the family hierarchy inside it.
        /// </summary>
        public void AddInstanceNode(bool isTypeTop)
        {
            if (isTypeTop == false)
                AddInstanceNode(m_doc);

            instanceCount = familyInstanceElementList.Count();
            systemFamilyCount = systemFamilyElementList.Count();
            var proEventHandler = ProgressChanged;
            var initEventHandler = ProgressInit;

            if (initEventHandler != null)
                initEventHandler(this, new CustomEventArgs(0, instanceCount + systemFamilyCount));
            var processedCount = 0;

            int rollIdx = 0;
            foreach (Element ele in familyInstanceElementList)
            {
                processedCount++;
                // Same rollover rule as in AddSystemFamilyNode; after a switch, later instances of
                // a type already written get a fresh family and type node, with type parameters
                // again, in the new file.
                if(m_exportMethodType != ExportMethodType.No_Chunks && rollIdx >= Max_EleNumber && m_filterViewId == -1)
                {
                    SwitchXmlFile();
                    rollIdx = 0;
                }
                rollIdx++;

                m_objectCount++;

                if (proEventHandler != null)
                    proEventHandler(this, new CustomEventArgs(processedCount, instanceCount + systemFamilyCount));
                System.Windows.Forms.Application.DoEvents();

                if (IsStop)
                {
                    break;
                }
                try
                {
                    Debug.WriteLine(ele.Name + "  ID: " + ele.Id.Value.ToString());
                    var instance = ele as FamilyInstance;
                    // The class filter only admits FamilyInstances; anything else is skipped after
                    // being counted.
                    if (instance == null)
                    {
                        Debug.WriteLine("is null.");
                        continue;
                    }

                    // add family/type nodes
                    var famId = "FamilyId_" + instance.Symbol.Family.Id?.ToString();
                    var isNew = false;
                    // Nodes nest as FamilyInstances, FamilyId_<family id>, Type_Id<symbol id>,
                    // InstanceID_<id>; the family Name is set only when its node is new, while the
                    // type attributes are rewritten for each instance.
                    var famNode = CheckAndFind(m_root, "FamilyInstances", out isNew);
                    var isNewFamNode = false;
                    var famValueNode = CheckAndFind(famNode, famId, out isNewFamNode);
                    if (isNewFamNode)
                    {
                        famValueNode.Attributes.Append(m_xmlDoc.CreateAttribute("Name")).Value =
                                instance.Symbol.Family.Name;
                    }
                    var typeId = "Type_Id" + instance.Symbol.Id?.ToString();
                    var insTypeNode = CheckAndFind(famValueNode, typeId,  out isNewFamNode);
                    insTypeNode.Attributes.Append(m_xmlDoc.CreateAttribute("Name")).Value = instance.Symbol.Name;
                    insTypeNode.Attributes.Append(m_xmlDoc.CreateAttribute("UniqueId")).Value = instance.Symbol.UniqueId;
                    // A null category throws here, and the catch below drops the rest of this
                    // element.
                    insTypeNode.Attributes.Append(m_xmlDoc.CreateAttribute("Category")).Value = instance.Category.Name;
                    if (insTypeNode.GetElementsByTagName("TypeParameters").Count == 0)
                    {
                        //add type parameters
                        var paraNode = insTypeNode.AppendChild(m_xmlDoc.CreateElement("TypeParameters")) as XmlElement;
                        AddParameterNode(instance.Symbol, paraNode);
                    }

                    var insId = "InstanceID_" + instance.Id?.ToString();
                    var insValueNode = CheckAndFind(insTypeNode, insId, out isNewFamNode);
                    //add location info

                    var originNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("OriginCoordiantes"));
                    AddCoordinateNode(instance, originNode);

                    var spCoordNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("SurveyPointCoordiantes"));
                    AddSurveyPointCoordinateNode(instance, spCoordNode);

                    //add instance parameters
                    var insParaNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("InstanceParameters")) as XmlElement;
                    AddParameterNode(instance, insParaNode);
                    insValueNode.Attributes.Append(m_xmlDoc.CreateAttribute("UniqueId")).Value =
                            instance.UniqueId;
                    var groupIdNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("GroupUniqueID"));
                    groupIdNode.InnerText = instance.Document.GetElement(instance.GroupId)?.UniqueId;

                    AddConnectionNodes(ele, insValueNode);

                    if (OpeningUtils.S_hostOpeningCalculatorTable.Contains(ele.Id))
                    {
                        var calculator = OpeningUtils.S_hostOpeningCalculatorTable[ele.Id] as OpeningCalculator;
                        if (calculator != null)
                        {
                            var openingNode = insValueNode.AppendChild(m_xmlDoc.CreateElement("OpeningCutting")) as XmlElement;
                            openingNode.Attributes.Append(m_xmlDoc.CreateAttribute("CuttingArea")).Value = calculator.CuttingArea.ToString();
                            openingNode.Attributes.Append(m_xmlDoc.CreateAttribute("CuttingVolume")).Value = calculator.CuttingVolume.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine(ele.Id?.ToString() + ele.Name);
                }
            }
        }

        /// <summary>
        /// Lists every FamilyInstance in the document, ignoring the view, selection, category,
        /// design option and phase stages, the chunk limit, progress events and IsStop. Each
        /// instance gets its own node with coordinates, instance and type parameters, its current
        /// type and every type of its family.
        /// </summary>
        private void AddInstanceNode(Document doc)
        {
            //child of family node
            XmlElement instanceElement = m_xmlDoc.CreateElement("FamilyInstances");
            // Appended to the current m_root, which is where CheckAndFind later looks for
            // FamilyInstances.
            m_root.AppendChild(instanceElement);

            var instanceCollector = new FilteredElementCollector(doc);
            ElementFilter eFilter = new ElementClassFilter(typeof(FamilyInstance));
            instanceCollector.WherePasses(eFilter);

            foreach (Element ele in instanceCollector)
            {
                try
                {
                    Debug.WriteLine(ele.Name + "  ID: " + ele.Id.Value.ToString());
                    var instance = ele as FamilyInstance;
                    if (instance == null)
                    {
                        Debug.WriteLine("is null.");
                        continue;
                    }
                    var instanceNode = instanceElement.AppendChild(m_xmlDoc.CreateElement("InstanceID_" + ele.Id.ToString()));
                    // add coordiantes
                    var originNode = instanceNode.AppendChild(m_xmlDoc.CreateElement("OriginCoordiantes"));
                    AddCoordinateNode(instance, originNode);

                    var spCoordNode = instanceNode.AppendChild(m_xmlDoc.CreateElement("SurveyPointCoordiantes"));
                    AddSurveyPointCoordinateNode(instance, spCoordNode);

                    //add instance parameters
                    var insParaNode = instanceNode.AppendChild(m_xmlDoc.CreateElement("InstanceParameters"));
                    AddParameterNode(instance, insParaNode);

                    // add family/type nodes
                    var typeParaNode = instanceNode.AppendChild(m_xmlDoc.CreateElement("TypeParameters"));
                    // Type parameters are repeated for every instance here, unlike the grouped
                    // export, which writes them once per type node.
                    AddParameterNode(instance.Symbol, typeParaNode);

                    var typeId = instanceNode.AppendChild(m_xmlDoc.CreateElement("CurrentTypeId_" + instance.Symbol.Id.ToString()));
                    typeId.Attributes.Append(m_xmlDoc.CreateAttribute("TypeName")).Value = instance.Symbol.Name;
                    typeId.Attributes.Append(m_xmlDoc.CreateAttribute("UniqueId")).Value = instance.Symbol.UniqueId;

                    var famId = instanceNode.AppendChild(m_xmlDoc.CreateElement("FamilyId_" +
                            instance.Symbol.Family.Id.ToString()));
                    //add all the family symbols
                    AddFamilySymbolNode(instance, famId);

                    instanceNode.Attributes.Append(m_xmlDoc.CreateAttribute("UniqueId")).Value =
                            instance.UniqueId;
                    var groupIdNode = instanceNode.AppendChild(m_xmlDoc.CreateElement("GroupUniqueID"));
                    groupIdNode.InnerText = instance.Document.GetElement(instance.GroupId)?.UniqueId;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine(ele.Id?.ToString() + ele.Name);
                }
            }
        }

        /// <summary>
        /// Writes the element's point location, or the start of its location curve, converted from
        /// feet to the project length unit; elements with neither get 0, 0, 0. Example: a point at
        /// X = 10 feet in a millimeter project gives 3048. Values use the current culture's number
        /// format.
        /// </summary>
        private void AddCoordinateNode(Element ele, XmlNode node)
        {
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;

            if (ele.Location is LocationPoint)
            {
                LocationPoint locationPoint = ele.Location as LocationPoint;
                x = locationPoint.Point.X;
                y = locationPoint.Point.Y;
                z = locationPoint.Point.Z;
            }
            else if (ele.Location is LocationCurve)
            {
                LocationCurve locationCurve = ele.Location as LocationCurve;
                x = locationCurve.Curve.GetEndPoint(0).X;
                y = locationCurve.Curve.GetEndPoint(0).Y;
                z = locationCurve.Curve.GetEndPoint(0).Z;
            }

            x = ConvertFeetToProjectUnitValue(x);
            y = ConvertFeetToProjectUnitValue(y);
            z = ConvertFeetToProjectUnitValue(z);

            // A non-empty name that property_sets maps for OriginCoordinateX replaces the element
            // name; it must be a valid XML name, or CreateElement throws and the caller's catch
            // ends this element.
            string xNode = CommandUtility.property_sets != null ? (string.IsNullOrEmpty(CommandUtility.property_sets.GetGLPNbyRPN("OriginCoordinateX")) ? "OriginCoordinateX" : CommandUtility.property_sets.GetGLPNbyRPN("OriginCoordinateX")) : "OriginCoordinateX";
            var xNodeValue = node.AppendChild(m_xmlDoc.CreateElement(xNode));
            xNodeValue.InnerText = x.ToString();

            string yNode = CommandUtility.property_sets != null ? (string.IsNullOrEmpty(CommandUtility.property_sets.GetGLPNbyRPN("OriginCoordinateY")) ? "OriginCoordinateY" : CommandUtility.property_sets.GetGLPNbyRPN("OriginCoordinateY")) : "OriginCoordinateY";
            var yNodeValue = node.AppendChild(m_xmlDoc.CreateElement(yNode));
            yNodeValue.InnerText = y.ToString();

            string zNode = CommandUtility.property_sets != null ? (string.IsNullOrEmpty(CommandUtility.property_sets.GetGLPNbyRPN("OriginCoordinateZ")) ? "OriginCoordinateZ" : CommandUtility.property_sets.GetGLPNbyRPN("OriginCoordinateZ")) : "OriginCoordinateZ";
            var zNodeValue = node.AppendChild(m_xmlDoc.CreateElement(zNode));
            zNodeValue.InnerText = z.ToString();
        }

        /// <summary>
        /// Like AddCoordinateNode, but maps the point through the inverse of the active project
        /// location's total transform before unit conversion. An element with no point or curve
        /// location starts from the origin, so it exports the transformed origin.
        /// </summary>
        private void AddSurveyPointCoordinateNode(Element ele, XmlNode node)
        {
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;

            XYZ point = new XYZ();
            if (ele.Location is LocationPoint)
            {
                LocationPoint locationPoint = ele.Location as LocationPoint;
                point = locationPoint.Point;
            }
            else if (ele.Location is LocationCurve)
            {
                LocationCurve locationCurve = ele.Location as LocationCurve;
                point = locationCurve.Curve.GetEndPoint(0);
            }


            XYZ translatedPoint = point;

            ProjectLocation preProjectLocation = ele.Document.ActiveProjectLocation;
            Transform preTransform = preProjectLocation.GetTotalTransform().Inverse;

            // The project position at the origin serves only as a non-null check; without it the
            // point is written untransformed.
            ProjectPosition projectPosition = ele.Document.ActiveProjectLocation.GetProjectPosition(new XYZ(0, 0, 0));

            if (projectPosition != null && point != null)
            {
                translatedPoint = preTransform.OfPoint(point);
            }

            x = translatedPoint.X;
            y = translatedPoint.Y;
            z = translatedPoint.Z;

            x = ConvertFeetToProjectUnitValue(x);
            y = ConvertFeetToProjectUnitValue(y);
            z = ConvertFeetToProjectUnitValue(z);

            XmlNode xNode = node.AppendChild(m_xmlDoc.CreateElement("Northing-Southing"));
            xNode.InnerText = x.ToString();

            var yNode = node.AppendChild(m_xmlDoc.CreateElement("Easting-Westing"));
            yNode.InnerText = y.ToString();

            var zNode = node.AppendChild(m_xmlDoc.CreateElement("Z-coordinates"));
            zNode.InnerText = z.ToString();
        }

        /// <summary>
        /// Add Structure MaterialLayers for walls, floors, roofs, and ceilings
        /// </summary>
        /// <param name="element"></param>
        /// <param name="node"></param>
        private void AddStructureMaterialLayers(XmlElement symbolNode, Element ele)
        {
            if (symbolNode.GetElementsByTagName("Revit_Structure").Count == 0)
            {
                CompoundStructure cs = null;

                ElementType wallType = m_doc.GetElement(ele.GetTypeId()) as ElementType;

                // Only HostObjAttributes types with a compound structure produce output; any other
                // type, or no type, adds nothing.
                HostObjAttributes hoa = wallType as HostObjAttributes;
                if (hoa != null)
                {
                    cs = hoa.GetCompoundStructure();
                    if (null == cs)
                        return;

                    // The shell layer counts on the two sides mark where the core starts and ends;
                    // they decide where the boundary markers are inserted below.
                    int structCount = cs.GetNumberOfShellLayers(ShellLayerType.Exterior);
                    int finishCount = cs.GetNumberOfShellLayers(ShellLayerType.Interior);

                    // Two pseudo-parameters with negative ids: ParaId_-1 carries the layer list
                    // with core markers, ParaId_-2 a readable width and material list.
                    var structuralNode = symbolNode.AppendChild(m_xmlDoc.CreateElement("ParaId_-1")) as XmlElement;
                    var MaterialNode = symbolNode.AppendChild(m_xmlDoc.CreateElement("ParaId_-2")) as XmlElement;

                    IList<CompoundStructureLayer> layers = cs.GetLayers();

                    List<string> txtResults = new List<string>();
                    char separator = '|';
                    List<string> txtMaterialResults = new List<string>();
                    char space = ' ';

                    foreach (CompoundStructureLayer layer in layers)
                    {
                        string materialLine = string.Empty;
                        string structureLine = string.Empty;

                        string matName = null;
                        Element layMat = m_doc.GetElement(layer.MaterialId);

                        // The material falls back from the layer's material to the category
                        // material, and finally to the literal By Category.
                        matName = "By Category";

                        if (layMat != null)
                        {
                            matName = layMat.Name.ToString();
                        }
                        else
                        {
                            if (ele.Category != null &&
                                    ele.Category.Material != null)
                                matName = ele.Category.Material.Name;
                        }

                        // Each structure line reads |material|width|function|, the width in
                        // project length units and the function as its enum integer. Example: a
                        // 0.5 ft Concrete layer with function value 1 in a millimeter project
                        // gives |Concrete|152.4|1|.
                        structureLine = separator + matName + separator;

                        string tempWidth = ConvertFeetToProjectUnitValue(layer.Width).ToString();
                        structureLine += tempWidth + separator;
                        structureLine += Convert.ToInt32(layer.Function).ToString() + separator;

                        string cUnits = "mm";
                        // A unit type id such as autodesk.unit.unit:millimeters-1.0.1 is shortened
                        // to m, cm or mm; any other unit keeps its full id string as the suffix.
                        string currProjectUnit = GetProjectUnitOfLength();
                        if (!string.IsNullOrEmpty(currProjectUnit))
                        {
                            switch (currProjectUnit)
                            {
                                case "METERS":
                                case "autodesk.unit.unit:meters-1.0.1":
                                    cUnits = "m";
                                    break;
                                case "CENTIMETERS":
                                case "autodesk.unit.unit:centimeters-1.0.1":
                                    cUnits = "cm";
                                    break;
                                case "MILLIMETERS":
                                case "autodesk.unit.unit:millimeters-1.0.1":
                                    cUnits = "mm";
                                    break;
                                default:
                                    cUnits = currProjectUnit;
                                    break;
                            }
                        }

                        // Example: 152.4 in millimeters with Concrete gives 152.4mm Concrete
                        // followed by a space.
                        materialLine = tempWidth + cUnits + space + matName + space;

                        //append to the result collection
                        txtMaterialResults.Add(materialLine);
                        txtResults.Add(structureLine);
                    }

                    //insert the label for edit
                    txtResults.Insert(structCount, separator + "Core Boundary Above" + separator);
                    //skip if the finish count is 0
                    string txtCoreBelow = separator + "Core Boundary Below" + separator;
                    if (finishCount == 0)
                        txtResults.Add(txtCoreBelow);
                    else
                        txtResults.Insert(txtResults.Count - finishCount, txtCoreBelow);

                    var structureText = new System.Text.StringBuilder();
                    int m = 0;
                    // Lines are joined with a newline between them and none after the last.
                    foreach (var vtxt in txtResults)
                    {
                        m++;
                        if (m < txtResults.Count)
                            structureText.Append(vtxt + "\n");
                        else
                            structureText.Append(vtxt);
                    }

                    structuralNode.SetAttribute("Name", "Revit_Structure");
                    structuralNode.SetAttribute("ParaType", "Text");
                    // The text is HTML-encoded here, and the XmlDocument escapes the attribute
                    // again when it is written. Readers therefore get entity-encoded text, for
                    // example "&amp;" for "&".
                    structuralNode.SetAttribute("_Value", System.Web.HttpUtility.HtmlEncode(structureText.ToString()));

                    var materialText = new System.Text.StringBuilder();
                    int n = 0;
                    foreach (var vtxt in txtMaterialResults)
                    {
                        n++;
                        if (n < txtMaterialResults.Count)
                            materialText.Append(vtxt + "\n");
                        else
                            materialText.Append(vtxt);
                    }

                    MaterialNode.SetAttribute("Name", "Object_Structure");
                    MaterialNode.SetAttribute("ParaType", "Text");
                    MaterialNode.SetAttribute("_Value", System.Web.HttpUtility.HtmlEncode(materialText.ToString()));
                }
            }
        }

        /// <summary>
        /// Appends one ParaId_&lt;id&gt; node named nameStr with its data type id and value string.
        /// Returns -1 without writing when property filtering is on and nameStr is in neither name
        /// list of the current document settings, otherwise 0.
        /// </summary>
        private int AddSingleParameterValueNode(Autodesk.Revit.DB.Parameter para, string nameStr, System.Xml.XmlNode node)
        {
            CALVIRA.DocumentSettings docSetting = CALVIRA.GHSettings.Instance.CurrentDocSetting;
            if (docSetting != null && docSetting.isFilterProperties)
            {
                if (!docSetting.PropertiesListGlasshouseName.Contains(nameStr) && !docSetting.PropertiesListRevitName.Contains(nameStr))
                {
                    return -1;
                }
            }

            var paraNode = node.AppendChild(m_xmlDoc.CreateElement("ParaId_" + para.Id?.ToString()));

            // add value
            var units = m_doc.GetUnits();

            paraNode.Attributes.Append(m_xmlDoc.CreateAttribute("Name")).Value = nameStr;
            FormatOptions formatOption = null;
            // Only area and volume parameters get the project's format options; every other type
            // passes null to FEXParams.ParamValueToStr.
            ForgeTypeId paraType = para.Definition.GetDataType();
            paraNode.Attributes.Append(m_xmlDoc.CreateAttribute("ParaType")).Value = paraType.TypeId;
            var fo_area = units.GetFormatOptions(SpecTypeId.Area);
            if (paraType == SpecTypeId.Area)
            {
                formatOption = fo_area;
            }
            var fo_volume = units.GetFormatOptions(SpecTypeId.Volume);
            if (paraType == SpecTypeId.Volume)
            {
                formatOption = fo_volume;
            }

            // ElementId parameters export the referenced element's name, or an empty string when
            // the id resolves to no element.
            paraNode.Attributes.Append(m_xmlDoc.CreateAttribute("_Value")).Value =
                                para.StorageType == StorageType.ElementId ?
                                (m_doc.GetElement(para.AsElementId()) == null ? "" : m_doc.GetElement(para.AsElementId()).Name) //revit bug will cause error
                                : FEXParams.ParamValueToStr(para, formatOption);
            return 0;
        }

        /// <summary>
        /// Add parameters for instance (parameters and type parameters have same logic)
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="node"></param>
        private void AddParameterNode(Element ele, XmlNode node, Element ele4Structure = null)
        {
            // Name and type identity parameters and MagiQPD, matched ignoring case, are skipped;
            // each parameter runs in its own try, so one that throws is logged and the rest still
            // export.
            foreach (Parameter para in ele.Parameters)
            {
                try
                {
                    // skip some parameters
                    if (para.Definition.Name.CompareTo("Family Name") == 0 ||
                        para.Definition.Name.CompareTo("Family") == 0 ||
                        para.Definition.Name.CompareTo("Type") == 0 ||
                        para.Definition.Name.CompareTo("Type Name") == 0 ||
                        para.Definition.Name.CompareTo("Category") == 0 ||
                        para.Definition.Name.CompareTo("Family and Type") == 0 ||String.Compare(para.Definition.Name, "MagiQPD",true)==0)
                        continue;

                    var strName = para.Definition.Name;

                    // property_sets can map one Revit parameter name to several export names; with
                    // no mapping, the Revit name is used.
                    List<String> GLPNlist = new List<String>();
                    if (CommandUtility.property_sets != null)
                    {
                        GLPNlist = CommandUtility.property_sets.GetGLPNListbyRPN(para.Definition.Name);
                    }
                    if (GLPNlist == null || GLPNlist.Count == 0)
                    {
                        if (AddSingleParameterValueNode(para, strName, node) < 0)
                        {
                            continue;
                        }
                    } else
                    {
                        // An empty mapped name reuses the last name set, starting from the Revit
                        // name. Example: mapped names A, empty, B give nodes A, A, B when
                        // IsExportAllWithSameRevitNames is set; otherwise the loop stops after the
                        // first name written. Names rejected by the property filter are passed
                        // over.
                        foreach (String GLName in GLPNlist)
                        {
                            if (!String.IsNullOrEmpty(GLName))
                            {
                                strName = GLName;
                            }
                            if (AddSingleParameterValueNode(para, strName, node) < 0)
                            {
                                continue;
                            }
                            else if (!CALVIRA.GHSettings.Instance.CurrentDocSetting.IsExportAllWithSameRevitNames)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine(para.Id?.ToString() + para.Definition.Name);
                }
            }

            //add count
            var countNode = node.AppendChild(m_xmlDoc.CreateElement("ParaId_-1000101"));
            AddCountNode(countNode);

            //add structure layer
            if (ele4Structure != null)
            {
                // Structure layers run in their own try, so a failure there keeps the parameters
                // already written.
                try
                {
                    AddStructureMaterialLayers(node as XmlElement, ele4Structure);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine("AddStructureMaterialLayers failed");
                }
            }
        }

        private void AddCountNode(XmlNode paraNode)
        {
            paraNode.Attributes.Append(m_xmlDoc.CreateAttribute("Name")).Value = "Count";
            paraNode.Attributes.Append(m_xmlDoc.CreateAttribute("ParaType")).Value = "Text";
            paraNode.Attributes.Append(m_xmlDoc.CreateAttribute("_Value")).Value = "1";
        }

        /// <summary>
        /// Add all underlying types of family symbol
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="node"></param>
        private void AddFamilySymbolNode(FamilyInstance instance, XmlNode node)
        {
            // Lists every type of the instance's family under Types, each with its UniqueId as
            // GUID and its name; a type that fails is logged and skipped.
            var typesNode = node.AppendChild(m_xmlDoc.CreateElement("Types"));

            foreach (ElementId id in instance.Symbol.Family.GetFamilySymbolIds())
            {
                Element ele = instance.Symbol.Family.Document.GetElement(id);
                try
                {
                    var typesInsNode = typesNode.AppendChild(m_xmlDoc.CreateElement("Type_Id" + ele.Id?.ToString()));
                    typesInsNode.Attributes.Append(m_xmlDoc.CreateAttribute("GUID")).Value = ele.UniqueId;
                    typesInsNode.Attributes.Append(m_xmlDoc.CreateAttribute("Name")).Value = ele.Name;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine(ele.Id?.ToString() + ele.Name);
                }
            }
        }

        /// <summary>
        /// Add all underlying types of category 
        /// </summary>
        /// <param name="element"></param>
        /// <param name="node"></param>
        private void AddCategoryTypesNode(Element element, XmlNode node)
        {
            // Same layout as AddFamilySymbolNode, but the types are those GetValidTypes returns
            // for the element.
            var typesNode = node.AppendChild(m_xmlDoc.CreateElement("Types"));

            foreach (ElementId id in element.GetValidTypes())
            {
                var ele = m_doc.GetElement(id);
                try
                {
                    var typesInsNode = typesNode.AppendChild(m_xmlDoc.CreateElement("Type_Id" + id.Value.ToString()));
                    typesInsNode.Attributes.Append(m_xmlDoc.CreateAttribute("GUID")).Value = ele.UniqueId;
                    typesInsNode.Attributes.Append(m_xmlDoc.CreateAttribute("Name")).Value = ele.Name;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine(ele.Id?.ToString() + ele.Name);
                }
            }
        }

        /// <summary>
        /// Get-or-create by element name: returns the first child named nameId, appending one when
        /// there is none; isNew tells the caller whether to fill one-time attributes such as Name.
        /// </summary>
        private XmlElement CheckAndFind(XmlElement node, string nameId, out bool isNew)
        {
            isNew = false;
            XmlElement result = null;
            // Only direct children are searched, so equal names deeper in the tree are not taken.
            if (node[nameId] == null)
            {
                isNew = true;
                result = node.AppendChild(m_xmlDoc.CreateElement(nameId)) as XmlElement;
            }
            else
                result = node[nameId];
            return result;
        }

        /// <summary>
        /// Closes the current file and opens the next: FlushXml writes and records it, the index
        /// goes up by one, and initializeXML starts a new document with a new header and a zero
        /// count. Example: after out_001.xml it opens out_002.xml.
        /// </summary>
        private void SwitchXmlFile()
        {
            FlushXml();
            var extension = System.IO.Path.GetExtension(m_baseXmlFileName);
            m_xmlFilePath = m_baseXmlFileName.Replace(extension, string.Format("_{0:000}{1}", ++m_fileIndex, extension));
            initializeXML();
        }

        /// <summary>
        /// Export all the XML contents into file and convert the XML document into XML writer.
        /// </summary>
        public void FlushXml()
        {
            // Records the file's object count under its path, tagged with the first selected
            // category's name or an empty string, overwriting an earlier entry for the same path.
            // Then the whole in-memory document is written and the writer closed, so no more nodes
            // reach this file.
            string cate = string.Empty;
            if (m_selectedCategories != null && m_selectedCategories.FirstOrDefault() != null)
            {
                cate = m_selectedCategories.FirstOrDefault().Name;
            }
            var info = new SingleExportInfo(cate);
            info.ObjectsCount = m_objectCount;
            if (!CommandUtility.S_CategoryFileInfoTable.Contains(m_xmlFilePath))
            {
                CommandUtility.S_CategoryFileInfoTable.Add(m_xmlFilePath, info);
            }
            else
            {
                CommandUtility.S_CategoryFileInfoTable[m_xmlFilePath] = info;
            }

            m_xmlDoc.WriteTo(m_xmlWriter);
            m_xmlWriter.Flush();
            m_xmlWriter.Close();
        }

        /// <summary>
        /// Convert feet to the current unit of project
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private double ConvertFeetToProjectUnitValue(double value)
        {
            // Converts from the internal length unit to the project's length display unit; every
            // coordinate and layer width goes through here.
            var unitSettings = m_doc.GetUnits();
            return UnitUtils.ConvertFromInternalUnits(value, unitSettings.GetFormatOptions(SpecTypeId.Length).GetUnitTypeId());
        }

        /// <summary>
        /// Get project unit of length
        /// </summary>
        /// <returns></returns>
        private string GetProjectUnitOfLength()
        {
            // Returns the unit's type id string, not a short symbol.
            var typeId = m_doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
            return typeId.TypeId;
        }

        /// <summary>
        /// Get project unit of area
        /// </summary>
        /// <returns></returns>
        private string GetProjectUnitOfArea()
        {
            var typeId = m_doc.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId();
            return typeId.TypeId;
        }

        /// <summary>
        /// Get project unit of volume
        /// </summary>
        /// <returns></returns>
        private string GetProjectUnitOfVolume()
        {
            var typeId = m_doc.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId();
            return typeId.TypeId;
        }
        #endregion

        /// <summary>
        /// Max number of elements written to one file; a new file is started when it is reached.
        /// </summary>
        private const int Max_EleNumber = 500;

        /// <summary>
        /// Filled by getCollectors in the constructor and walked by AddInstanceNode and
        /// AddSystemFamilyNode respectively.
        /// </summary>
        private IList<Element> familyInstanceElementList = new List<Element>();
        private IList<Element> systemFamilyElementList = new List<Element>();

        private bool isStop = false;
        /// <summary>
        /// Reset by initializeXML, raised once per element in both loops and recorded by FlushXml
        /// for the current file.
        /// </summary>
        private int m_objectCount = 0;
    }
}
