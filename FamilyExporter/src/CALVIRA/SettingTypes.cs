using System.Collections.Generic;
using System.Windows.Forms;

namespace CALVIRA
{
    /// <summary>Where GHSettings.LoadSettings takes the document whose settings it loads; Silent, for runs without a window, takes the given document as ByDocument does.</summary>
    public enum LoadingType
    {
        ByCommandData,
        ByDocument,
        Silent
    }

    /// <summary>How journal entries are matched to Revit objects (GHSettings.GetJournalMappingRuleTypeDesc).</summary>
    public enum JournalMappingRuleType
    {
        GL_GUID_Mapping,
        GL_GUID_Only,
        Revit_Mapping_Only,
        GL_GUID_Mapping_And_Transfer_Structure,
        GL_GUID_And_Transfer_Structure,
        Revit_Mapping_And_Transfer_Structure
    }

    /// <summary>A list-view group with the items put into it.</summary>
    public class ListViewGroupItems
    {
        public ListViewGroup Group { get; set; }
        public List<ListViewItem> Items { get; set; }
    }
}
