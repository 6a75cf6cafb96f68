/*
 * Fixes a SelectorBoxList to multiple selection with the check-all button hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace FamilyExporter.Controls
{
    public class CCheckBoxList:SelectorBoxList
    {
        public CCheckBoxList()
        {
            base.SelectionMode = SelectionMode.Multiple;
            IsShowCheckAllButton = false;
        }

        /// <summary>
        /// This getter-only hiding property means code typed as CCheckBoxList cannot reassign the
        /// mode.
        /// </summary>
        public new SelectionMode SelectionMode
        {
            get
            {
                return base.SelectionMode;
            }
        }


    }
}
