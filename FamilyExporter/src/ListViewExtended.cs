/*
 * Extends a WinForms ListView with a master list of ListViewItemExt entries, each carrying a
 * Visible flag, so items can be hidden without being lost. Add shows the given item and stores a
 * clone of it. RefreshVisibleItems rebuilds the displayed items from the stored clones whose
 * Visible flag is set. Group collapse state and footers are set by sending LVM_SETGROUPINFO
 * through SendMessage. The group is addressed by its non-public ID property, read by reflection,
 * or by its index when that property cannot be read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyExporter;

namespace FamilyExporter
{
    /// <summary>
    /// Pairs a category name with an object count that starts at zero.
    /// </summary>
    public class SingleExportInfo
    {
        public SingleExportInfo(string categoryName)
        {
            CategoryName = categoryName;
            ObjectsCount = 0;
        }

        public string CategoryName { get; set; }

        public int ObjectsCount { get; set; }

    }


    /// <summary>
    /// Adds a visibility flag and a bModelCategory flag to a standard list item.
    /// </summary>
    public class ListViewItemExt : ListViewItem
    {
        public bool Visible { get; set; }

        public bool bModelCategory { get; set; }

        public ListViewItemExt() : base()
        {

        }

        /// <summary>
        /// Only Text, Group and the two flags are copied, so Checked and subitems are not carried
        /// over.
        /// </summary>
        public ListViewItemExt(ListViewItemExt other) : base(other.Text, other.Group)
        {
            Visible = other.Visible;
            bModelCategory = other.bModelCategory;
        }

        /// <summary>
        /// Returns the derived type, so the "as ListViewItemExt" casts in Add get a non-null
        /// result.
        /// </summary>
        public override object Clone()
        {
            return new ListViewItemExt(this);
        }
    }

    public class ListViewExtended : ListView
    {
        private const int LVM_FIRST = 4096;
        /// <summary>
        /// This works out to 4096 + 147 = 4243, the group-info message of the list-view control.
        /// </summary>
        private const int LVM_SETGROUPINFO = (LVM_FIRST + 147);

        private const int WM_LBUTTONUP = 0x0202;



        /// <summary>
        /// The SendMessage function sends the specified message to a window or windows.
        /// </summary>
        /// <param name="hWnd">A handle to the window whose window procedure will receive the message. 
        /// If this parameter is HWND_BROADCAST, 
        /// the message is sent to all top-level windows in the system, 
        /// including disabled or invisible unowned windows, overlapped windows, and pop-up windows;
        ///  but the message is not sent to child windows.</param>
        /// <param name="Msg">Specifies the message to be sent.</param>
        /// <param name="wParam">Additional message-specific information.</param>
        /// <param name="lParam">Additional message-specific information.</param>
        /// <returns></returns>
        [DllImport("User32.dll", EntryPoint = "SendMessage"), Description("Sends the specified message to a window or windows. The SendMessage function calls the window procedure for the specified window and does not return until the window procedure has processed the message. To send a message and return immediately, use the SendMessageCallback or SendNotifyMessage function. To post a message to a thread's message queue and return immediately, use the PostMessage or PostThreadMessage function.")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, LVGROUP lParam);

        /// <summary>
        /// Holds the clones made in Add, including hidden items, separately from the displayed
        /// Items.
        /// </summary>
        public List<ListViewItemExt> list = new List<ListViewItemExt>();
        public Dictionary<string, ListViewItemExt> map_text2Item;

        public ListViewExtended()
        {
            map_text2Item = new Dictionary<string, ListViewItemExt>();
        }

        /// <summary>
        /// Returns null if the non-public ID property is absent or its value is not an int, and
        /// callers then fall back to the group's index.
        /// </summary>
        private static int? GetGroupID(ListViewGroup lstvwgrp)
        {
            int? iID = null;
            if (lstvwgrp.GetType() is Type t)
            {
                if (t.GetProperty("ID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) is System.Reflection.PropertyInfo info)
                {
                    object rtn = info.GetValue(lstvwgrp, null);
                    if (rtn != null)
                    {
                        iID = rtn as int?;
                    }
                }
            }
            return iID;
        }

        private delegate void CallBackSetGroupState(ListViewGroup lstvwgrp, ListViewGroupState state);

        /// <summary>
        /// Does nothing when the OS major version is below 6 or the group is not attached to a
        /// ListView.
        /// </summary>
        private static void setGrpState(ListViewGroup lstvwgrp, ListViewGroupState state)
        {
            if (Environment.OSVersion.Version.Major < 6) return;
            if (lstvwgrp == null || lstvwgrp.ListView == null) return;
            // When called off the UI thread, the method invokes itself on the control's thread.
            if (lstvwgrp.ListView.InvokeRequired)
                lstvwgrp.ListView.Invoke(new CallBackSetGroupState(setGrpState), new object[] { lstvwgrp, state });
            else
            {
                int? iID = GetGroupID(lstvwgrp);
                int index = lstvwgrp.ListView.Groups.IndexOf(lstvwgrp);
                // The mask tells the control that only the state member of the structure is
                // meaningful.
                var lvg = new LVGROUP() { CbSize = Marshal.SizeOf(typeof(LVGROUP)), State = state, Mask = ListViewGroupMask.State };
                if (iID.HasValue)
                {
                    lvg.IGroupId = iID.Value;  // group id
                    SendMessage(lstvwgrp.ListView.Handle, LVM_SETGROUPINFO, iID.Value, lvg);
                    SendMessage(lstvwgrp.ListView.Handle, LVM_SETGROUPINFO, iID.Value, lvg); // has to send twice

                }
                else
                {
                    // The fallback uses the group's position in the Groups collection as its id.
                    lvg.IGroupId = index;
                    SendMessage(lstvwgrp.ListView.Handle, LVM_SETGROUPINFO, index, lvg);
                    SendMessage(lstvwgrp.ListView.Handle, LVM_SETGROUPINFO, index, lvg);
                }
                // The control is repainted so the new state shows at once.
                lstvwgrp.ListView.Refresh();
            }
        }

        private delegate void CallbackSetGroupString(ListViewGroup lstvwgrp, string value);
        private static void setGrpFooter(ListViewGroup lstvwgrp, string footer)
        {
            if (Environment.OSVersion.Version.Major < 6) return;
            if (lstvwgrp == null || lstvwgrp.ListView == null) return;
            if (lstvwgrp.ListView.InvokeRequired)
                lstvwgrp.ListView.Invoke(new CallbackSetGroupString(setGrpFooter), new object[] { lstvwgrp, footer });
            else
            {
                int? iID = GetGroupID(lstvwgrp);
                int index = lstvwgrp.ListView.Groups.IndexOf(lstvwgrp);
                // Only the footer member is applied, as selected by this mask.
                var lvg = new LVGROUP() { CbSize = Marshal.SizeOf(typeof(LVGROUP)), PszFooter = footer, Mask = ListViewGroupMask.Footer };
                if (iID.HasValue)
                {
                    lvg.IGroupId = iID.Value;  // group id
                    SendMessage(lstvwgrp.ListView.Handle, LVM_SETGROUPINFO, iID.Value, lvg);
                }
                else
                {
                    lvg.IGroupId = index;
                    SendMessage(lstvwgrp.ListView.Handle, LVM_SETGROUPINFO, index, lvg);
                }
            }
        }

        public void SetGroupState(ListViewGroupState state)
        {
            try
            {
                // The catch is outside the loop, so an exception stops the remaining groups from
                // being updated.
                foreach (ListViewGroup lsvg in Groups)
                    setGrpState(lsvg, state);
            }
            catch (Exception e) { System.Diagnostics.Trace.WriteLine(e.Message + "\r\n"); }
        }

        public void SetGroupFooter(ListViewGroup lvg, string footerText)
        {
            setGrpFooter(lvg, footerText);
        }

        /// <summary>
        /// On a left button release, the message goes to the default window procedure first and
        /// then through the normal ListView handling.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Listen for operating system messages.
            if (m.Msg == WM_LBUTTONUP)
                DefWndProc(ref m);
            base.WndProc(ref m);
        }

        /// <summary>
        /// Indexes the master list, hidden items included, so i need not match a position in the
        /// displayed Items.
        /// </summary>
        public ListViewItemExt this[int i] { get { return list[i]; } }

        /// <summary>
        /// Counts the master list, including hidden items.
        /// </summary>
        public new int Count { get { return list.Count; } }

        /// <summary>
        /// The displayed item and the stored clone are separate objects, so later changes to the
        /// displayed item do not reach the list.
        /// </summary>
        public void Add(ListViewItemExt it)
        {
            ListViewItemExt clone = it.Clone() as ListViewItemExt;
            list.Add(clone);
            base.Items.Add(it);
        }


        /// <summary>
        /// Both collections are emptied, keeping the display and the master list consistent.
        /// </summary>
        public new void Clear()
        {
            base.Items.Clear();
            list.Clear();
        }

        /// <summary>
        /// Each call replaces every displayed item with a fresh clone. For example, three stored
        /// items flagged visible, hidden, visible give two displayed items.
        /// </summary>
        public void RefreshVisibleItems()
        {
            base.Items.Clear();
            foreach (ListViewItemExt it in list)
            {
                if (it.Visible)
                {
                    var item = it.Clone() as ListViewItem;
                    // The copy constructor drops Checked, so it is copied here from the stored
                    // entry.
                    item.Checked = it.Checked;
                    base.Items.Add(item);
                }
            }


        }

    }


}
