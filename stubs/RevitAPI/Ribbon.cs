// Stand-in for the Revit host API (README): ribbon panels and their items, recorded as the add-ins
// build them so that RevitHost can print the ribbon and find a button's command. Written from the
// suite's callers. Images are kept as given (WPF image sources) and never shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Panels keep their items in a list, and each item wraps the data object it was made from.
    /// Because of this, a push button's assembly and class names, tooltip and images are read from
    /// and written to its PushButtonData.
    /// </summary>
    public class RibbonPanel
    {
        internal readonly List<RibbonItem> Items = new List<RibbonItem>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (Items.Any(i => i.Name == itemData.Name)) throw new ArgumentException("The panel " + Name + " already has an item " + itemData.Name + ".");
            RibbonItem item = itemData.CreateItem();
            Items.Add(item);
            return item;
        }

        /// <summary>
        /// Adds the two items one after the other as ordinary items, with no stacking, unlike
        /// Revit, which stacks them in one column of the panel.
        /// </summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => new List<RibbonItem> { AddItem(item1), AddItem(item2) };
        public IList<RibbonItem> GetItems() => new List<RibbonItem>(Items);
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }

        public string Name { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }

        internal abstract RibbonItem CreateItem();
    }

    public class PushButtonData : RibbonItemData
    {
        // Held as object so that the class loads where WPF is missing.
        object image, largeImage;

        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
        public ImageSource Image { get => (ImageSource)image; set => image = value; }
        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }

        internal override RibbonItem CreateItem() => new PushButton(this);
    }

    public class SplitButtonData : RibbonItemData
    {
        public SplitButtonData(string name, string text) : base(name) { Text = text; }
        public string Text { get; }

        internal override RibbonItem CreateItem() => new SplitButton(this);
    }

    public class TextBoxData : RibbonItemData
    {
        public TextBoxData(string name) : base(name) { }

        internal override RibbonItem CreateItem() => new TextBox(this);
    }

    /// <summary>An item on a panel; it keeps the data it was built from.</summary>
    public class RibbonItem
    {
        internal readonly RibbonItemData Data;

        internal RibbonItem(RibbonItemData data) { Data = data; }

        public string Name => Data.Name;
        public string ToolTip { get => Data.ToolTip; set => Data.ToolTip = value; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data) { }

        PushButtonData Button => (PushButtonData)Data;
        public string AssemblyName => Button.AssemblyName;
        public string ClassName => Button.ClassName;
        public ImageSource Image { get => Button.Image; set => Button.Image = value; }
        public ImageSource LargeImage { get => Button.LargeImage; set => Button.LargeImage = value; }
    }

    public class SplitButton : RibbonItem
    {
        internal readonly List<PushButton> Items = new List<PushButton>();

        internal SplitButton(SplitButtonData data) : base(data) { }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var button = new PushButton(buttonData);
            Items.Add(button);
            return button;
        }
    }

    public class TextBox : RibbonItem
    {
        internal TextBox(TextBoxData data) : base(data) { }
        public object Value { get; set; }
    }
}
