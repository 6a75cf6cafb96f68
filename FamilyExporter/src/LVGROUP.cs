using System;
using System.Runtime.InteropServices;

namespace FamilyExporter
{
    /// <summary>The Win32 list-view group info that ListViewExtended sends with LVM_SETGROUPINFO.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class LVGROUP
    {
        /// <summary>
        /// Sequential marshalling sends the fields in this order, so the order must follow the
        /// Win32 LVGROUP layout. CbSize is expected to hold the marshalled size.
        /// </summary>
        public int CbSize;
        public ListViewGroupMask Mask;
        public string PszHeader;
        public int CchHeader;
        public string PszFooter;
        public int CchFooter;
        public int IGroupId;
        public int StateMask;
        public ListViewGroupState State;
        public int UAlign;
    }

    /// <summary>Which LVGROUP members are set.</summary>
    [Flags]
    public enum ListViewGroupMask
    {
        /// <summary>
        /// Flags can be combined. Only the members named in Mask are read from the struct.
        /// </summary>
        Footer = 2,
        State = 4
    }

    [Flags]
    public enum ListViewGroupState
    {
        Normal = 0,
        Collapsed = 1,
        Collapsible = 8
    }
}
