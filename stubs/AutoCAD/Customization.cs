// Stands in for AutoCAD's Autodesk.AutoCAD.Customization namespace: only what the plug-in uses.
// SaveAs writes the section as plain XML, the stand-in's own format, not AutoCAD's .cuix package.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Customization
{
    /// <summary>
    /// Base of every element of the section: the elements it holds, in order, and its XML.
    /// </summary>
    public abstract class CustomizationItem
    {
        public List<CustomizationItem> Items { get; } = new List<CustomizationItem>();

        internal abstract XElement ToXml();

        protected XElement ToXml(string name, params object[] attributes) {
            return new XElement(name, attributes, Items.Select(item => item.ToXml()));
        }

        /// <summary>
        /// An attribute, or nothing when the value is not set.
        /// </summary>
        protected static XAttribute Attr(string name, object value) {
            return value == null ? null : new XAttribute(name, value);
        }

        /// <summary>
        /// Puts the item into its parent at the index, or at the end when the index is -1.
        /// </summary>
        protected void JoinAt(CustomizationItem parent, int index) {
            if (index < 0) {
                parent.Items.Add(this);
            }
            else {
                parent.Items.Insert(index, this);
            }
        }
    }

    public class CustomizationSection
    {
        public CustomizationSection() {
        }

        /// <summary>
        /// The main customization file; the stand-in opens nothing, so the section is empty.
        /// </summary>
        public CustomizationSection(string fileName) {
        }

        public string MenuGroupName { get; set; }
        public MenuGroup MenuGroup { get; } = new MenuGroup();
        public PartialCuiFileCollection PartialCuiFiles { get; } = new PartialCuiFileCollection();

        public bool SaveAs(string fileName) {
            new XElement("CustomizationSection", new XAttribute("MenuGroupName", MenuGroupName), MenuGroup.ToXml()).Save(fileName);
            return true;
        }
    }

    public class PartialCuiFileCollection
    {
    }

    /// <summary>
    /// Holds the macro groups, pop menus and toolbars in their order of creation, then the ribbon.
    /// </summary>
    public class MenuGroup : CustomizationItem
    {
        public List<PopMenu> PopMenus {
            get { return Items.OfType<PopMenu>().ToList(); }
        }
        public RibbonRoot RibbonRoot { get; } = new RibbonRoot();

        internal override XElement ToXml() {
            XElement element = ToXml("MenuGroup");
            element.Add(RibbonRoot.ToXml());
            return element;
        }
    }

    public class MacroGroup : CustomizationItem
    {
        readonly string name;

        public MacroGroup(string name, MenuGroup parent) {
            this.name = name;
            JoinAt(parent, -1);
        }

        internal override XElement ToXml() {
            return ToXml("MacroGroup", new XAttribute("Name", name));
        }
    }

    public class MenuMacro : CustomizationItem
    {
        public MenuMacro(MacroGroup parent, string name, string command, string tag) {
            macro = new Macro { Name = name, Command = command, Tag = tag };
            JoinAt(parent, -1);
        }

        public Macro macro { get; private set; }

        internal override XElement ToXml() {
            return ToXml("MenuMacro", Attr("Name", macro.Name), Attr("Command", macro.Command), Attr("Tag", macro.Tag),
                Attr("SmallImage", macro.SmallImage), Attr("LargeImage", macro.LargeImage));
        }
    }

    public class Macro
    {
        internal string Name;
        internal string Command;
        internal string Tag;

        public string SmallImage { get; set; }
        public string LargeImage { get; set; }
    }

    public class PopMenu : CustomizationItem
    {
        internal readonly string Name;
        readonly StringCollection aliases;
        readonly string elementID;

        public PopMenu(string name, StringCollection aliases, string elementID, MenuGroup parent) {
            Name = name;
            this.aliases = aliases;
            this.elementID = elementID;
            JoinAt(parent, -1);
        }

        internal override XElement ToXml() {
            XElement element = ToXml("PopMenu", Attr("Name", Name), Attr("ElementID", elementID));
            if (aliases != null) {
                element.AddFirst(aliases.Cast<string>().Select(alias => new XElement("Alias", alias)));
            }
            return element;
        }
    }

    /// <summary>
    /// A menu item that runs a macro, or a separator when it is made without one.
    /// </summary>
    public class PopMenuItem : CustomizationItem
    {
        readonly string label;

        public PopMenuItem(PopMenu parent, int index) {
            JoinAt(parent, index);
        }

        public PopMenuItem(MenuMacro macro, string label, PopMenu parent, int index) : this(parent, index) {
            MenuMacroReference = macro;
            this.label = label;
        }

        public MenuMacro MenuMacroReference { get; private set; }

        internal override XElement ToXml() {
            if (MenuMacroReference == null) {
                return new XElement("PopMenuSeparator");
            }
            return new XElement("PopMenuItem", Attr("Label", label), Attr("MacroID", MenuMacroReference.macro.Tag));
        }
    }

    /// <summary>
    /// A reference in the parent menu that opens another pop menu as a submenu.
    /// </summary>
    public class PopMenuRef : CustomizationItem
    {
        readonly PopMenu menu;

        public PopMenuRef(PopMenu menu, PopMenu parent, int index) {
            this.menu = menu;
            JoinAt(parent, index);
        }

        internal override XElement ToXml() {
            return new XElement("PopMenuRef", Attr("Name", menu.Name));
        }
    }

    public enum ToolbarOrient
    {
        floating
    }

    public enum ToolbarVisible
    {
        show
    }

    public class Toolbar : CustomizationItem
    {
        public Toolbar(MenuGroup parent) {
            JoinAt(parent, -1);
        }

        public ToolbarOrient ToolbarOrient { get; set; }
        public ToolbarVisible ToolbarVisible { get; set; }
        public string Name { get; set; }
        public int XCoordinate { get; set; }
        public int YCoordinate { get; set; }

        internal override XElement ToXml() {
            return ToXml("Toolbar", Attr("Name", Name), Attr("Orient", ToolbarOrient), Attr("Visible", ToolbarVisible),
                Attr("X", XCoordinate), Attr("Y", YCoordinate));
        }
    }

    /// <summary>
    /// A toolbar button that runs a macro, or a separator when neither name nor macro is set.
    /// </summary>
    public class ToolbarButton : CustomizationItem
    {
        public ToolbarButton(Toolbar parent, int index) {
            JoinAt(parent, index);
        }

        public string Name { get; set; }
        public string MacroID { get; set; }

        internal override XElement ToXml() {
            if (Name == null && MacroID == null) {
                return new XElement("ToolbarSeparator");
            }
            return new XElement("ToolbarButton", Attr("Name", Name), Attr("MacroID", MacroID));
        }
    }

    /// <summary>
    /// Ribbon objects join their parent only through the Add calls of the caller.
    /// </summary>
    public class RibbonRoot
    {
        public RibbonPanelSourceCollection RibbonPanelSources { get; } = new RibbonPanelSourceCollection();
        public RibbonTabSourceCollection RibbonTabSources { get; } = new RibbonTabSourceCollection();

        internal XElement ToXml() {
            return new XElement("RibbonRoot", RibbonTabSources.Select(tab => tab.ToXml()), RibbonPanelSources.Select(panel => panel.ToXml()));
        }
    }

    public class RibbonPanelSourceCollection : List<RibbonPanelSource>
    {
    }

    public class RibbonTabSourceCollection : List<RibbonTabSource>
    {
    }

    public class RibbonTabSource : CustomizationItem
    {
        public RibbonTabSource(RibbonRoot parent) {
        }

        public string Name { get; set; }
        public string Text { get; set; }

        internal override XElement ToXml() {
            return ToXml("RibbonTabSource", Attr("Name", Name), Attr("Text", Text));
        }
    }

    public class RibbonPanelSource : CustomizationItem
    {
        static int created;

        public RibbonPanelSource(RibbonRoot parent) {
            ElementID = "ID_RibbonPanelSource_" + ++created;
        }

        public string ElementID { get; private set; }
        public string Text { get; set; }

        internal override XElement ToXml() {
            return ToXml("RibbonPanelSource", Attr("ElementID", ElementID), Attr("Text", Text));
        }
    }

    public class RibbonPanelSourceReference : CustomizationItem
    {
        public RibbonPanelSourceReference(RibbonTabSource parent) {
        }

        public string PanelId { get; set; }
        public string ElementID { get; set; }

        internal override XElement ToXml() {
            return new XElement("RibbonPanelSourceReference", Attr("ElementID", ElementID), Attr("PanelId", PanelId));
        }
    }

    /// <summary>
    /// A row of a panel, or of a row panel where each row holds one button of its column.
    /// </summary>
    public class RibbonRow : CustomizationItem
    {
        public RibbonRow(CustomizationItem parent) {
        }

        internal override XElement ToXml() {
            return ToXml("RibbonRow");
        }
    }

    public class RibbonRowPanel : CustomizationItem
    {
        public RibbonRowPanel(RibbonRow parent) {
        }

        internal override XElement ToXml() {
            return ToXml("RibbonRowPanel");
        }
    }

    public class RibbonSeparator : CustomizationItem
    {
        public RibbonSeparator(RibbonRow parent) {
        }

        internal override XElement ToXml() {
            return new XElement("RibbonSeparator");
        }
    }

    public enum RibbonButtonStyle
    {
        LargeWithText,
        SmallWithText
    }

    public class RibbonCommandButton : CustomizationItem
    {
        public RibbonCommandButton(RibbonRow parent) {
        }

        public string Text { get; set; }
        public string MacroID { get; set; }
        public RibbonButtonStyle ButtonStyle { get; set; }

        internal override XElement ToXml() {
            return new XElement("RibbonCommandButton", Attr("Text", Text), Attr("MacroID", MacroID), Attr("ButtonStyle", ButtonStyle));
        }
    }
}
