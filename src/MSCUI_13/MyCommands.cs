/*
 * Builds AutoCAD menus, toolbars and a ribbon tab from a pipe-separated script kept beside the
 * plugin DLL, saves them as a partial customization file and loads it, all from the MSCUI command.
 * ArmCUIMain sets the static paths and reads the UTF-16 script into a shared line array. It then
 * walks the lines once: "menu" lines add macros and pull-down items, and "tool" lines add toolbar
 * and ribbon buttons that point at those macros by tag. Finally the file is unloaded under both
 * group names and loaded again through native command calls.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Specialized;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Customization;
using System.Runtime.InteropServices;

namespace MSCUI_13
{
    public class MyCommands
    {
        #region Members
        /// <summary>
        /// Capacity of the line array; a script with more lines makes LoadScript throw an index
        /// error, which ArmCUIMain prints.
        /// </summary>
        const int maxlines = 1000;
        /// <summary>
        /// Number of lines read by the last LoadScript call; ExecuteScript walks only this many
        /// entries of line.
        /// </summary>
        static int nLines = 0;
        static string dirArmCAD;
        static string keyArmCAD;
        static string myCuiDir;
        static string myCuiFile;
        static string myScriptFile;
        static string strArmCADMenuName;
        static Editor ed;
        /// <summary>
        /// Script lines handed from LoadScript to ExecuteScript; a new array is allocated on every
        /// run.
        /// </summary>
        static string[] line;
        /// <summary>
        /// When true, the output file, menu group, pop-up alias, element ID and the number of
        /// characters trimmed from panel titles all switch to their demo values.
        /// </summary>
        static bool bDemo = false;
        #endregion

        #region MyCommands

        /// <summary>
        /// Native entry point that runs an AutoCAD command passed as a result buffer holding its
        /// name and arguments; ReloadPartialCUIFile calls it once per step.
        /// </summary>
        [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "acedCmd")]
        private static extern int acedCmd(IntPtr vlist);
        [CommandMethod("MSCUI")]  	// this method can have any name
        public static void ArmCUIMain() {
            ed = Application.DocumentManager.MdiActiveDocument.Editor;
            ed.WriteMessage("Building Metal Studio menu\n");
            // The order matters: LoadScript needs the script path from InitMembers, and
            // ExecuteScript needs the lines and count from LoadScript. Any failure, such as a
            // missing script, is printed to the command line instead of reaching AutoCAD.
            try {
                InitMembers();
                LoadScript();
                ExecuteScript();
            }
            catch (System.Exception ex) {
                ed.WriteMessage(ex.ToString());
            }
        }
        /// <summary>
        /// Derives every path from the folder that holds this DLL. For a DLL in a folder named
        /// Tools, dirArmCAD is Tools, keyArmCAD ends in \Tools, and the .cuix file and
        /// MSCUIScript.txt are both expected in that folder.
        /// </summary>
        private static void InitMembers() {
            //Initialize members
            string executingAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            //Directory for menu is equal to .dll directory
            myCuiDir = System.IO.Path.GetDirectoryName(executingAssemblyPath);
            dirArmCAD = myCuiDir.Substring(myCuiDir.LastIndexOf("\\") + 1);
            keyArmCAD = "HKEY_CURRENT_USER\\SOFTWARE\\Cylarex\\" + dirArmCAD;
            if (bDemo) {
                myCuiFile = myCuiDir + "\\MetalStudioDemo.cuix";
            }
            else {
                myCuiFile = myCuiDir + "\\MetalStudio.cuix";
            }
            myScriptFile = myCuiDir + "\\MSCUIScript.txt";
            strArmCADMenuName = "MetalStudio";
            if (bDemo) { strArmCADMenuName += "Demo"; }
            if (!System.IO.Directory.Exists(myCuiDir)) {
                System.IO.Directory.CreateDirectory(myCuiDir);
            }

        }
        /// <summary>
        /// Reads the script as UTF-16 little-endian, one array entry per text line, until Peek
        /// reports the end of the stream, leaving the count in nLines. A missing file makes
        /// File.Open throw.
        /// </summary>
        private static void LoadScript() {
            line = new string[maxlines];
            FileStream inFile;
            StreamReader inStream;
            inFile = File.Open(myScriptFile, FileMode.Open);
            inStream = new StreamReader(inFile, Encoding.Unicode);
            nLines = 0;
            //Load file
            try {
                while (inStream.Peek() >= 0) {
                    line[nLines++] = inStream.ReadLine();
                }
            }
            finally {
                // Closing the FileStream also releases the reader, also when reading throws.
                inFile.Close();
            }
        }

        /// <summary>
        /// Splits strLine on '|' into strArr and returns the field count; the text after the last
        /// bar is always the final field, even when it is empty. Example:
        /// "menu|Draw|Line|L|_LINE|ID_Line|line" gives seven fields, with "menu" at index 0. The
        /// caller's array holds ten, so an eleventh field throws.
        /// </summary>
        private static int SplitString(string strLine, string[] strArr) {
            int i = 0;
            int iFrom = 0;
            int iTo = strLine.IndexOf("|", 0);
            while (iTo > 0) {
                strArr[i++] = strLine.Substring(iFrom, iTo - iFrom);
                iFrom = iTo + 1;
                iTo = strLine.IndexOf("|", iFrom);
            }
            strArr[i++] = strLine.Substring(iFrom);
            return i;
        }
        /// <summary>
        /// Builds the partial customization in memory: pcs holds the menu group, the macro group mg
        /// that receives every macro, the top pull-down pm and one ribbon tab. cs is the main
        /// customization file and is read only to place submenu references. Once the loop ends, the
        /// pending submenu, column and panel are flushed, and the file is saved and reloaded.
        /// </summary>
        private static void ExecuteScript() {

            string menuFileName = Application.GetSystemVariable("MENUNAME") + ".cuix";
            CustomizationSection cs = new CustomizationSection(menuFileName);
            PartialCuiFileCollection coll = cs.PartialCuiFiles;

            //Creates a new empty customization section for the partial
            //file.
            CustomizationSection pcs = new CustomizationSection();
            pcs.MenuGroupName = "METALSTUDIO";
            if (bDemo) { pcs.MenuGroupName += "DEMO"; }
            MacroGroup mg = new MacroGroup(strArmCADMenuName, pcs.MenuGroup);
            StringCollection coCodes = new StringCollection();
            string strElementID;
            if (bDemo) {
                coCodes.Add("POP16");
                strElementID = "ID_MetalStudio_Demo";
            }
            else {
                coCodes.Add("POP15");
                strElementID = "ID_MetalStudio";
            }
            // Top-level pull-down that receives items from menu lines with an empty submenu field,
            // plus a reference to each named submenu.
            PopMenu pm = new PopMenu(strArmCADMenuName, coCodes, strElementID, pcs.MenuGroup);

            // Get a reference to the system root object for the ribbon
            RibbonRoot rr = pcs.MenuGroup.RibbonRoot;
            //The RibbonRoot object is the root of all RibbonObjects.
            //It holds the RibbonPanelSources, the RibbonTabSources,
            //and the RibbonCategories objects. A menu group can have
            //only one RibbonRoot object

            // Get the RibbonPanelSources and RibbonTabSources for the root:
            RibbonPanelSourceCollection rpsc = rr.RibbonPanelSources;

            // Create a new RibbonTab (this is the ribbon tab that is shown)
            RibbonTabSource rts = new RibbonTabSource(rr);

            // You need to give the RibbonTab a name
            rts.Name = "MetalStudio";

            // You need to give the RibbonTab a text to display
            rts.Text = "MetalStudio";

            // Save these in the MenuGroup's RibbonRoot 
            rr.RibbonTabSources.Add(rts);

            // State carried from line to line: the current submenu and toolbar names, and the open
            // submenu, toolbar, panel, row and column. It also holds the cascade position for new
            // toolbars, the button count in the current column (ybut), and whether a separator
            // waits to follow that column (bLastCmd).
            int i;
            string[] szarr = new string[10];
            string strOldMenu = "";
            string strOldToolbar = "";
            PopMenu pmActive = null;
            Toolbar tb = null;
            RibbonPanelSource ribPanel = null;
            RibbonRow ribRow = null;
            RibbonRowPanel ribRowPanel = null;
            int x = 40;
            int y = 200;
            int ybut = 0;
            bool bLastCmd = false;

            // Lines that start with neither "menu" nor "tool", and lines with the wrong field
            // count, are skipped without a message.
            for (i = 0; i < nLines; i++) {
                if (line[i].StartsWith("menu")) {
                    //CreateMenuItems
                    int nFields = SplitString(line[i], szarr);
                    // Menu fields: 1 is the submenu name (empty for the top pull-down), 2
                    // strNaziv, 3 strCmd, 4 strCmndDugackiNaziv, 5 tag, 6 image name.
                    if (nFields == 7) {
                        string strMenu = szarr[1];
                        string strNaziv = szarr[2];
                        string strCmd = szarr[3];
                        string strTag = szarr[5];
                        string strCmndDugackiNaziv = szarr[4];
                        string strImg = szarr[6];
                        // A change of submenu name closes the open submenu by referencing it from
                        // pm and opens a new one, or none for an empty name. Lines for one submenu
                        // must therefore be consecutive; reusing an earlier name later creates a
                        // second submenu with that name.
                        if (strOldMenu != strMenu || strOldMenu == "") {
                            //Remove old and create new pop meny
                            if (pmActive != null) {
                                int iMenu = cs.MenuGroup.PopMenus.IndexOf(pm);
                                PopMenuRef pmr = new PopMenuRef(pmActive, pm, iMenu);
                            }
                            if (strMenu != "") {
                                pmActive = new PopMenu(strMenu, null, null, pcs.MenuGroup);
                            }
                            else {
                                pmActive = null;
                            }
                        }
                        strOldMenu = strMenu;
                        // A strNaziv shorter than two characters adds an item with no macro, the
                        // same convention the tool branch marks as a separator.
                        if (strNaziv.Length < 2) {
                            if (strMenu == "") {
                                PopMenuItem pmi = new PopMenuItem(pm, -1);
                            }
                            else {
                                PopMenuItem pmi = new PopMenuItem(pmActive, -1);
                            }
                        }
                        else {
                            if (strMenu == "") {
                                AddMenuItem(strNaziv, strCmd, strCmndDugackiNaziv, strTag, strImg, mg, pm);
                            }
                            else {
                                AddMenuItem(strNaziv, strCmd, strCmndDugackiNaziv, strTag, strImg, mg, pmActive);
                            }
                        }
                    }
                }
                else if (line[i].StartsWith("tool")) {
                    //CreateToolbarItems
                    int nFields = SplitString(line[i], szarr);
                    // Tool fields: 1 toolbar name, 2 tag of a macro added by a menu line, 3
                    // strNaziv, 4 strTooltip, 5 strSizeBut. A line with an empty toolbar name adds
                    // nothing.
                    if (nFields == 6) {
                        string strToolbar = szarr[1];
                        string strNaziv = szarr[3];
                        string strTag = szarr[2];
                        string strTooltip = szarr[4];
                        string strSizeBut = szarr[5];
                        if (strToolbar != "") {
                            // A new toolbar name starts a new toolbar and a new ribbon panel. The
                            // previous panel is finished first, while strOldToolbar still holds
                            // its name: its open column goes into the row, followed by any waiting
                            // separator. The panel is then added and referenced from the tab as
                            // ID_Panel_ plus the old name.
                            if (strOldToolbar != strToolbar) {
                                tb = CreateToolbar(strToolbar, pcs, ref x, ref y);
                                ybut = 0;
                                if (ribPanel != null) {
                                    //We wil add fast accessed in own panel.
                                    if (ribRowPanel != null) {
                                        ribRow.Items.Add(ribRowPanel);
                                        ribRowPanel = null;
                                        if (bLastCmd) {
                                            AddRibbonSeparator(ribRow, ribPanel);
                                        }
                                        bLastCmd = false;
                                    }
                                    rpsc.Add(ribPanel);
                                    RibbonPanelSourceReference rpsr = new RibbonPanelSourceReference(rts);
                                    rpsr.PanelId = ribPanel.ElementID;
                                    rpsr.ElementID = "ID_Panel_" + strOldToolbar;
                                    rts.Items.Add(rpsr);
                                }
                                ribPanel = new RibbonPanelSource(rr);
                                // The panel title is the toolbar name without its last 15
                                // characters, or 20 in the demo; a shorter name makes Substring
                                // throw and stops the build.
                                ribPanel.Text = strToolbar.Substring(0, strToolbar.Length - (bDemo ? 20 : 15));
                                ribRow = new RibbonRow(ribPanel);
                                ribPanel.Items.Add(ribRow);
                            }
                            strOldToolbar = strToolbar;
                            if (strNaziv.Length < 2) { // Separator
                                ToolbarButton tbs = new ToolbarButton(tb, -1);
                                // The separator is not yet placed on the ribbon; it is added after
                                // the current column once that column is closed.
                                bLastCmd = true;
                            }
                            else {
                                AddToolbarItem(strNaziv, strTag, strTooltip, tb);
                                // Ribbon buttons are grouped three to a column: when ybut is 0,
                                // the open column is added to the row and a new one starts. For
                                // seven buttons on one toolbar, the columns hold buttons 1-3, 4-6
                                // and 7. Separators do not reset the count.
                                if (ybut == 0) {
                                    if (ribRowPanel != null) {
                                        ribRow.Items.Add(ribRowPanel);
                                        if (bLastCmd) {
                                            AddRibbonSeparator(ribRow, ribPanel);
                                        }
                                        bLastCmd = false;
                                    }
                                    ribRowPanel = new RibbonRowPanel(ribRow);
                                }
                                // strSizeBut serves as both the button text and the size switch:
                                // more than one character gives a large button, otherwise a small
                                // one.
                                RibbonButtonStyle rbs = (strSizeBut.Length > 1) ? RibbonButtonStyle.LargeWithText : RibbonButtonStyle.SmallWithText;
                                AddRibbonButtonToPanel(ribRowPanel, rbs, strSizeBut, strTag);
                                if ((++ybut) == 3) {
                                    ybut = 0;
                                }
                            }
                        }
                    }
                }
            }
            // Links the submenu that the last menu lines left open.
            if (pmActive != null) {
                int iMenu = cs.MenuGroup.PopMenus.IndexOf(pm);
                PopMenuRef pmr = new PopMenuRef(pmActive, pm, iMenu);
            }
            // Flushes the last column and panel after the loop. If the script has no toolbar
            // lines, there is no panel and the ribbon tab stays empty.
            if (ribRowPanel != null) {
                ribRow.Items.Add(ribRowPanel);
            }
            if (ribPanel != null) {
                rpsc.Add(ribPanel);
            
                RibbonPanelSourceReference rpsr2 = new RibbonPanelSourceReference(rts);
                rpsr2.PanelId = ribPanel.ElementID;
                rpsr2.ElementID = "ID_Panel_" + strOldToolbar;
                rts.Items.Add(rpsr2);
            }
            // The file must be on disk before ReloadPartialCUIFile loads it.
            pcs.SaveAs(myCuiFile);
            ReloadPartialCUIFile();
        }

        /// <summary>
        /// Adds one macro to mg and one item to pm. The label shows strCmd in brackets after two
        /// tabs, as in "Line\t\t(L)". The macro runs ^C^C followed by strCmndDugackiNaziv, so any
        /// running command is cancelled first. The tag becomes the macro's ID, which toolbar and
        /// ribbon buttons refer to. A non-empty strImg sets both images to
        /// images\&lt;strImg&gt;.bmp under the DLL folder.
        /// </summary>
        private static void AddMenuItem(string strNaziv, string strCmd, string strCmndDugackiNaziv, string strTag, string strImg, MacroGroup mg, PopMenu pm) {
            string strMenuLineCancelCommands = "^C^C";
            string strCommandNaziv = strNaziv+"\t\t("+strCmd+")";
            // Ono sto zelimo da se izvrsi mora da ide u taj konteiner
            // Konteiner je jedan MacroGroup. Name se obavezno ponavlja i u pm i u Command
            //Command je ustvari MenuMacro i to je sustinski komanda
            // Kad je sve pod mg mogu se resi prikazati bilo kao toolbar, menu ili dropbox.

            MenuMacro mm = new MenuMacro(mg, strNaziv, strMenuLineCancelCommands + strCmndDugackiNaziv, strTag);
            PopMenuItem pmi = new PopMenuItem(mm, strCommandNaziv, pm, -1);

            if (strImg.Length > 0) {
                pmi.MenuMacroReference.macro.SmallImage = myCuiDir + "\\images\\" + strImg + ".bmp";
                pmi.MenuMacroReference.macro.LargeImage = myCuiDir + "\\images\\" + strImg + ".bmp";
            }
        }
        /// <summary>
        /// Works like the other overload but takes separate small and large bitmaps; the large one
        /// is set only when strImgSmall is non-empty.
        /// </summary>
        private static void AddMenuItem(string strNaziv, string strCmd, string strCmndDugackiNaziv, string strTag, string strImgSmall, string strImgLarge, MacroGroup mg, PopMenu pm) {
            string strMenuLineCancelCommands = "^C^C";
            string strCommandNaziv = strNaziv + "\t\t(" + strCmd + ")";
            MenuMacro mm = new MenuMacro(mg, strNaziv, strMenuLineCancelCommands + strCmndDugackiNaziv, strTag);
            PopMenuItem pmi = new PopMenuItem(mm, strCommandNaziv, pm, -1);

            if (strImgSmall.Length > 0) {
                pmi.MenuMacroReference.macro.SmallImage = myCuiDir + "\\images\\" + strImgSmall + ".bmp";
                pmi.MenuMacroReference.macro.LargeImage = myCuiDir + "\\images\\" + strImgLarge + ".bmp";
            }
        }

        /// <summary>
        /// Creates a floating, visible toolbar at (x, y) and moves the shared position on so that
        /// toolbars cascade: starting from 40, 200, the first three land at (40, 200), (56, 224)
        /// and (72, 248).
        /// </summary>
        private static Toolbar CreateToolbar(string strNaziv, CustomizationSection pcs, ref int x, ref int y) {
            Toolbar tb = new Toolbar(pcs.MenuGroup);
            tb.ToolbarOrient = ToolbarOrient.floating;
            tb.ToolbarVisible = ToolbarVisible.show;
            tb.Name = strNaziv;
            tb.XCoordinate = x;
            tb.YCoordinate = y;
            x = x + 16;
            y = y + 24;
            return tb;
        }
        /// <summary>
        /// MacroID must match the tag of a macro that AddMenuItem created from a menu line;
        /// AddMenuItem is the only place macros are created here.
        /// </summary>
        private static void AddToolbarItem(string strNaziv, string strTag, string strTooltip, Toolbar tb) {
            ToolbarButton tbb = new ToolbarButton(tb, -1);
            tbb.Name = strNaziv;
            tbb.MacroID = strTag;

        }
        private static void AddRibbonButtonToRow(RibbonRow ribRow, RibbonButtonStyle style, string strNaziv, string strTag) {
            RibbonCommandButton rcb = new RibbonCommandButton(ribRow);
            rcb.Text = strNaziv;
            rcb.MacroID = strTag;
            rcb.ButtonStyle = style;
            ribRow.Items.Add(rcb);
        }
        /// <summary>
        /// Puts each button in its own row inside the column, so buttons that share a column sit in
        /// separate rows.
        /// </summary>
        private static void AddRibbonButtonToPanel(RibbonRowPanel rowPanel, RibbonButtonStyle style, string strNaziv, string strTag) {
            RibbonRow row = new RibbonRow(rowPanel);
            RibbonCommandButton rcb = new RibbonCommandButton(row);
            rcb.Text = strNaziv;
            rcb.MacroID = strTag;
            rcb.ButtonStyle = style;
            row.Items.Add(rcb);
            rowPanel.Items.Add(row);
        }
        private static void AddRibbonSeparator(RibbonRow ribRow, RibbonPanelSource ribPanelSource) {
            RibbonSeparator rs = new RibbonSeparator(ribRow);
            ribRow.Items.Add(rs);
        }
        /// <summary>
        /// Reloads the saved file through a fixed sequence of commands. With FILEDIA at 0,
        /// CUIUNLOAD and CUILOAD read their argument from the command line instead of opening a
        /// file dialog. Both group names are unloaded so that an earlier full or demo build is
        /// removed before the new file loads. FILEDIA is then set to 1, whatever its earlier value.
        /// WSCURRENT is set to its own current name, and MENUBAR 1 turns the menu bar on.
        /// </summary>
        private static void ReloadPartialCUIFile() {
            ResultBuffer rb = new ResultBuffer();
            rb.Add(new TypedValue((int)LispDataType.Text, "FILEDIA"));
            rb.Add(new TypedValue((int)LispDataType.Text, "0"));
            acedCmd(rb.UnmanagedObject);
            rb.Dispose();

            rb = new ResultBuffer();
            rb.Add(new TypedValue((int)LispDataType.Text, "_.CUIUNLOAD"));
            rb.Add(new TypedValue((int)LispDataType.Text, "MetalStudio"));
            acedCmd(rb.UnmanagedObject);
            rb.Dispose();

            rb = new ResultBuffer();
            rb.Add(new TypedValue((int)LispDataType.Text, "_.CUIUNLOAD"));
            rb.Add(new TypedValue((int)LispDataType.Text, "MetalStudioDemo"));
            acedCmd(rb.UnmanagedObject);
            rb.Dispose();

            rb = new ResultBuffer();
            rb.Add(new TypedValue((int)LispDataType.Text, "_.CUILOAD"));
            rb.Add(new TypedValue((int)LispDataType.Text, myCuiFile));
            acedCmd(rb.UnmanagedObject);
            rb.Dispose();

            rb = new ResultBuffer();
            rb.Add(new TypedValue((int)LispDataType.Text, "FILEDIA"));
            rb.Add(new TypedValue((int)LispDataType.Text, "1"));
            acedCmd(rb.UnmanagedObject);
            rb.Dispose();

            String workspaceName = (String)Application.GetSystemVariable("WSCURRENT");
            rb = new ResultBuffer();
            rb.Add(new TypedValue((int)LispDataType.Text, "WSCURRENT"));
            rb.Add(new TypedValue((int)LispDataType.Text, workspaceName));
            acedCmd(rb.UnmanagedObject);
            rb.Dispose();

            rb = new ResultBuffer();
            rb.Add(new TypedValue((int)LispDataType.Text, "MENUBAR"));
            rb.Add(new TypedValue((int)LispDataType.Text, "1"));
            acedCmd(rb.UnmanagedObject);
            rb.Dispose();
        }
        /// <summary>
        /// Performs the same reload as ReloadPartialCUIFile but queues command strings on the
        /// active document. Queued text runs later, so CMDECHO and FILEDIA are restored by queued
        /// setvar expressions carrying the saved values, not set back at once. The trailing space
        /// in each string ends its input.
        /// </summary>
        private static void LoadMyCui() {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            object oCmdEcho = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("CMDECHO");
            object oFiledia = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("FILEDIA");
            Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("CMDECHO", 0);
            Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("FILEDIA", 0);

            doc.SendStringToExecute("_.cuiunload MetalStudio ", false, false, false);
            doc.SendStringToExecute("_.cuiunload MetalStudioDemo ", false, false, false);
            doc.SendStringToExecute("_.cuiload \"" + myCuiFile + "\" ", false, false, false);
            doc.SendStringToExecute("(setvar \"FILEDIA\" " + oFiledia.ToString() + ")(princ) ", false, false, false);
            doc.SendStringToExecute("(setvar \"CMDECHO\" " + oCmdEcho.ToString() + ")(princ) ", false, false, false);
        }
        #endregion
    }
}
