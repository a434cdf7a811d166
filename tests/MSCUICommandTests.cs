using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace MSCUI.Tests
{
    /// <summary>
    /// Runs MSCUI as a user does: the AutoCAD stand-in loads MSCUI.dll and runs the command on the
    /// script beside it. The tests share that file, so they stay in this one class, whose tests
    /// xunit runs one at a time.
    /// </summary>
    public class MSCUICommandTests
    {
        /// <summary>
        /// The script, the output file and the image paths in the assertions are all resolved
        /// against this directory.
        /// </summary>
        static readonly string pluginFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MSCUI.dll");
        static readonly string pluginDir = Path.GetDirectoryName(pluginFile);
        static readonly string scriptFile = Path.Combine(pluginDir, "MSCUIScript.txt");
        static readonly string cuiFile = Path.Combine(pluginDir, "MetalStudio.cuix");

        /// <summary>
        /// Runs the stand-in's Main on the plug-in and MSCUI and returns what the command line shows.
        /// </summary>
        static string RunMSCUI() {
            // Deleting first keeps a stale file from an earlier run from being read as this run's
            // output, or from failing the missing-script check.
            File.Delete(cuiFile);
            TextWriter stdout = Console.Out;
            StringWriter commandLine = new StringWriter();
            Console.SetOut(commandLine);
            try {
                typeof(Autodesk.AutoCAD.Runtime.IExtensionApplication).Assembly.EntryPoint
                    .Invoke(null, new object[] { new[] { pluginFile, "MSCUI" } });
            }
            finally {
                // Restoring in finally stops later output from still going into this writer when
                // the host throws.
                Console.SetOut(stdout);
            }
            return commandLine.ToString();
        }

        /// <summary>
        /// A ribbon row's items: a column of buttons as their texts, a separator as "|".
        /// </summary>
        static string[] Columns(XElement panel) {
            // Only the first row is read. Each child becomes "|" for a separator, or the texts of
            // all its buttons joined by spaces; for example, a row panel holding Beam, P and E
            // gives "Beam P E".
            return panel.Element("RibbonRow").Elements().Select(e => e.Name == "RibbonSeparator" ? "|"
                : string.Join(" ", e.Descendants("RibbonCommandButton").Select(b => (string)b.Attribute("Text")))).ToArray();
        }

        [Fact]
        public void BuildsMenuToolbarsAndRibbonFromScript() {
            // The script is UTF-16 with "|"-separated fields. The last menu line is one field
            // short, and the last tool line has an empty toolbar name; the assertions below expect
            // neither to add anything.
            File.WriteAllLines(scriptFile, new[] {
                "menu||Beam|BEAM|BEAM 1|ID_Beam|beam",
                "menu||-||||",
                "menu|Plates|Base plate|BASEPLATE|BASEPLATE|ID_BasePlate|",
                "menu|Plates|End plate|ENDPLATE|ENDPLATE|ID_EndPlate|",
                "menu|Bolts|Bolt|BOLT|BOLT|ID_Bolt|",
                "menu|Bolts|Nut|NUT|NUT|ID_Nut",
                "tool|Beams_MetalStudio_10|ID_Beam|Beam|Beam|Beam",
                "tool|Beams_MetalStudio_10|ID_BasePlate|Base plate|Base plate|P",
                "tool|Beams_MetalStudio_10|ID_EndPlate|End plate|End plate|E",
                "tool|Beams_MetalStudio_10|ID_Bolt|Bolt|Bolt|B",
                "tool|Beams_MetalStudio_10||-||",
                "tool|Plates_MetalStudio_10|ID_BasePlate|Base plate|Base plate|P",
                "tool|Plates_MetalStudio_10|ID_EndPlate|End plate|End plate|E",
                "tool|Plates_MetalStudio_10||-||",
                "tool|Plates_MetalStudio_10|ID_Bolt|Bolt|Bolt|B",
                "tool|Plates_MetalStudio_10|ID_Beam|Beam|Beam|Beam",
                "tool||ID_Beam|Beam|Beam|Beam"
            }, Encoding.Unicode);

            Assert.Equal("Building Metal Studio menu\n", RunMSCUI());
            XElement group = XDocument.Load(cuiFile).Root;
            Assert.Equal("METALSTUDIO", (string)group.Attribute("MenuGroupName"));

            XElement top = group.Descendants("PopMenu").Single(m => (string)m.Attribute("Name") == "MetalStudio");
            // Each child is flattened to its name, text and attribute values, with empty parts
            // dropped: the alias element gives "Alias POP15" and a submenu gives "PopMenuRef
            // Plates".
            Assert.Equal(new[] { "Alias POP15", "PopMenuItem Beam\t\t(BEAM) ID_Beam", "PopMenuSeparator", "PopMenuRef Plates", "PopMenuRef Bolts" },
                top.Elements().Select(e => string.Join(" ", new[] { e.Name.LocalName, e.Value }.Concat(e.Attributes().Select(a => a.Value)).Where(s => s != ""))));
            XElement bolts = group.Descendants("PopMenu").Single(m => (string)m.Attribute("Name") == "Bolts");
            // Bolts keeps only Bolt; the short Nut line is dropped.
            Assert.Single(bolts.Elements());

            XElement beam = group.Descendants("MenuMacro").Single(m => (string)m.Attribute("Tag") == "ID_Beam");
            // The script's fifth field becomes the command, prefixed with ^C^C.
            Assert.Equal("^C^CBEAM 1", (string)beam.Attribute("Command"));
            Assert.Equal(pluginDir + "\\images\\beam.bmp", (string)beam.Attribute("SmallImage"));
            Assert.Equal(pluginDir + "\\images\\beam.bmp", (string)beam.Attribute("LargeImage"));

            // Exactly two toolbars, so the line with an empty toolbar name creates none; the
            // second is placed 16 right of and 24 below the first.
            Assert.Equal(new[] { "40 200", "56 224" },
                group.Descendants("Toolbar").Select(t => t.Attribute("X").Value + " " + t.Attribute("Y").Value));
            Assert.All(group.Descendants("Toolbar"), t => Assert.Equal(5, t.Elements().Count()));

            XElement[] panels = group.Descendants("RibbonPanelSource").ToArray();
            Assert.Equal(new[] { "Beams", "Plates" }, panels.Select(p => (string)p.Attribute("Text")));
            // Beams puts Beam, P and E in one column and B in the next, with its separator last.
            Assert.Equal(new[] { "Beam P E", "B", "|" }, Columns(panels[0]));
            Assert.Equal(new[] { "P E B", "|", "Beam" }, Columns(panels[1]));
            Assert.Equal(new[] { "LargeWithText", "SmallWithText" },
                panels[0].Descendants("RibbonCommandButton").Take(2).Select(b => (string)b.Attribute("ButtonStyle")));

            // Each reference is named after the toolbar of the panel that it points at.
            Assert.All(group.Descendants("RibbonPanelSourceReference"), r => Assert.Equal(
                "ID_Panel_" + panels.Single(p => p.Attribute("ElementID").Value == r.Attribute("PanelId").Value).Attribute("Text").Value + "_MetalStudio_10",
                (string)r.Attribute("ElementID")));
            Assert.Equal(2, group.Descendants("RibbonPanelSourceReference").Count());
        }

        [Fact]
        public void MissingScriptIsReportedAndNothingSaved() {
            File.Delete(scriptFile);

            // The missing file must reach the command line rather than escape Main, and no output
            // may be saved.
            Assert.Contains("System.IO.FileNotFoundException", RunMSCUI());
            Assert.False(File.Exists(cuiFile));
        }
    }
}
