/*
 * Hosts the grammar viewer window and routes menu actions to it. Loading a file calls the viewer's
 * LoadGrammar, then rebuilds an alphabetically sorted Rules menu from Symbol.Rules and records the
 * path in a recent-files list of up to ten entries inside the File menu. Choosing a rule or
 * recent-file item passes the item's text back into SwitchToRule or LoadGrammar. When the viewer
 * raises GrammarChanged, the same file is reloaded, and the rule that was on screen stays if it
 * still exists. Status and errors go through Program.Output, which the constructor sets up before
 * any handler can log.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Collections.Generic;

namespace EbnfVisualizer
{
    /// <summary>
    /// The main application form.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Menu index, within the File menu, of the recent-file entry written most recently; -1
        /// means no grammar has been loaded yet and the placeholder item is still hidden.
        /// </summary>
        private int quickLoadIndex = -1;
        /// <summary>
        /// Recent-file entries occupy File-menu positions from menuItemQuickLoad.Index up to that
        /// index plus this count minus one.
        /// </summary>
        private int quickLoadCount = 0;
        private int quickLoadMaxCount = 10;

        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu;
        private MenuItem menuItemFile;
        private MenuItem menuItemLoad;
        private MenuItem menuItemSave;
        private MenuItem menuItemCopy;
        private MenuItem menuItem1;
        private MenuItem menuItemSettings;
        private MenuItem menuItem2;
        private MenuItem menuItemExit;
        private MenuItem menuItemRules;
        private MenuItem menuItemHelp;
        private MenuItem menuItemAbout;
        private MenuItem menuItemHelpLink;
        private EbnfViewer ebnfViewer;
        private MenuItem menuItemQuickLoad;
        private MenuItem menuItemQuickLoadBar;
        private OutputTextBox textBoxOutput;
        private MenuItem menuItemSaveAll;
        private MenuItem menuItemEditGrammar;
        private MenuItem menuItem4;

        /// <summary>
        /// Create the instance of the main application form.
        /// </summary>
        public MainForm()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // Setup the Output window.
            Program.Output = new OutputHelper(textBoxOutput);

            // Register for grammar change notifications.
            ebnfViewer.RuleChanged += EbnfViewer_RuleChanged;
            ebnfViewer.GrammarChanged += EbnfViewer_GrammarChanged;

            // Load settings or use default.
            if (File.Exists(Settings.SettingsFileName))
                Program.Settings = Settings.ReadSettings(Settings.SettingsFileName);
            else
                Program.Settings = Settings.DefaultSettings;
        }

        /// <summary>
        /// Keeps a single check mark in the Rules menu, on the item whose text equals the new
        /// rule's name. If that item is already checked, the rule was already shown, so the method
        /// returns early and skips the status message.
        /// </summary>
        private void EbnfViewer_RuleChanged(object sender, RuleChangedEventArgs e)
        {
            for (int i = 0; i < menuItemRules.MenuItems.Count; i++)
            {
                MenuItem mi = menuItemRules.MenuItems[i];
                if (mi.Text == e.Symbol.Name)
                {
                    if (!mi.Checked)
                        mi.Checked = true;
                    else
                        return; // Exit if already checked.
                }
                else
                    mi.Checked = false;
            }

            Program.Output.Message("GUI Switched to display rule: " + e.Symbol.Name + ".");
        }

        /// <summary>
        /// The viewer asks for a reload of the same file. The file name and current rule name are
        /// read first, so this relies on a rule already being displayed.
        /// </summary>
        private void EbnfViewer_GrammarChanged(object sender, EventArgs e)
        {
            string fileName = ebnfViewer.FileName;
            string ruleName = ebnfViewer.RuleSymbol.Name;

            try
            {
                ebnfViewer.LoadGrammar();
            }
            catch
            {
                Program.Output.Error("Unable to reload grammar '{0}'", fileName);
                return;
            }

            // This probably isn't necessary.
            UpdateQuickLoadMenuItems(fileName);

            // Update rules after successful load.
            UpdateRulesMenuItems(fileName);

            // If the old rule is gone from the reloaded grammar, the first entry of the freshly
            // sorted Rules menu is shown instead.
            Program.Output.Message("Grammar reloaded from file '{0}'", fileName);

            // Make sure we start with a rule in the new grammar.
            if (Symbol.Find(ruleName) == null)
                ruleName = menuItemRules.MenuItems[0].Text;

            // Switch to the current rule to display it.
            ebnfViewer.SwitchToRule(ruleName);
        }

        private void MenuItemLoad_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "EBNF files (*.ebnf)|*.ebnf";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;

                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
 
                // The grammar is loaded while the dialog is still in scope; it is disposed when
                // the using block ends.
                LoadGrammar(dlg.FileName);
            }
        }

        private void MenuItemSave_Click(object sender, EventArgs e)
        {
            // image as GIF, PNG or EMF
            SaveFileDialog dlg = new SaveFileDialog();
            if (ebnfViewer.RuleSymbol != null)
                dlg.FileName = ebnfViewer.RuleSymbol.Name;
            dlg.Filter = "GIF Files(*.gif)|*.gif|PNG Files(*.png)|*.png|Windows Metafile (*.emf)|*.emf";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Chooses the image format from the extension, ignoring case, so "Expr.PNG" is
                // saved as PNG.
                if(dlg.FileName.EndsWith(".emf", StringComparison.OrdinalIgnoreCase))
                    ebnfViewer.SaveImage(dlg.FileName, ImageFormat.Emf);
                else if(dlg.FileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                    ebnfViewer.SaveImage(dlg.FileName, ImageFormat.Png);
                else if(dlg.FileName.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
                    ebnfViewer.SaveImage(dlg.FileName, ImageFormat.Gif);

                Program.Output.Message("Rule {0} image saved to {1}", ebnfViewer.RuleSymbol.Name, dlg.FileName);
            }

            dlg.Dispose();
        }

        private void MenuItemSaveAll_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                ebnfViewer.SaveImages(dlg.SelectedPath);
                Program.Output.Message("Rule images saved to {0}", dlg.SelectedPath);
            }

            dlg.Dispose();
        }

        private void MenuItemCopy_Click(object sender, EventArgs e)
        {
            ebnfViewer.CopyImageToClipboard();

            Program.Output.Message("Rule {0} image copied to clipboard.", ebnfViewer.RuleSymbol.Name);
        }

        private void MenuItemSettings_Click(object sender, EventArgs e)
        {
            SettingsForm dlg = new SettingsForm();

            dlg.ShowDialog();
        }

        private void MenuItemExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MenuItemAbout_Click(object sender, EventArgs e)
        {
            AboutForm dlg = new AboutForm();

            dlg.ShowDialog();
        }

        private void MenuItemHelpLink_Click(object sender, EventArgs e)
        {
            try
            {
                Program.Open("manual.html");
            }
            catch
            {
                Program.Output.Message("File named manual.html was not found!");
            }
        }

        /// <summary>
        /// Each recent-file item's text is the full grammar path, so it can be passed straight to
        /// LoadGrammar.
        /// </summary>
        private void MenuItemQuickLoad_Click(object sender, EventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
                LoadGrammar(mi.Text);
        }

        /// <summary>
        /// Gives the viewer all height above the output box, less a 4-pixel gap. With the designer
        /// sizes (client height 403, box height 112) the viewer gets 287 and the box sits at y =
        /// 291. Math.Max stops the height from going negative when the window is very short.
        /// </summary>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            ebnfViewer.Size = new Size(ClientSize.Width, Math.Max(ClientSize.Height - textBoxOutput.Height - 4, 0));
            textBoxOutput.Location = new Point(0, ClientSize.Height - textBoxOutput.Height);
        }

        private void MenuItemRule_Click(object sender, EventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
                ebnfViewer.SwitchToRule(mi.Text);
        }

        private void menuItemEditGrammar_Click(object sender, EventArgs e)
        {
            Program.Open(ebnfViewer.FileName);
        }

        /// <summary>
        /// Checks the entry matching path and unchecks the rest. Reuses an existing entry if the
        /// path is already listed; otherwise shows the hidden placeholder, inserts a new entry, or
        /// recycles one once ten exist.
        /// </summary>
        private void UpdateQuickLoadMenuItems(string path)
        {
            MenuItem mi = null;
            int i = menuItemQuickLoad.Index;

            // Uncheck all quick load items
            for (int j = 0; j < quickLoadCount; j++)
            {
                MenuItem item = menuItemFile.MenuItems[i + j];
                item.Checked = false;
                if (item.Text == path)
                    mi = item;
            }

            if (mi == null)
            {
                if (quickLoadIndex == -1)
                {
                    // Add first grammar menu item
                    mi = menuItemQuickLoad;
                    mi.Text = path;
                    mi.Click += MenuItemQuickLoad_Click;
                    mi.Visible = true;
                    menuItemQuickLoadBar.Visible = true;
                    quickLoadIndex = i;
                    quickLoadCount = 1;
                }
                else
                {
                    if (quickLoadCount < quickLoadMaxCount)
                    {
                        // Add next grammar menu item
                        mi = new MenuItem(path, MenuItemQuickLoad_Click);
                        // Inserting after the latest entry pushes the trailing separator and Exit
                        // down. Add returns the new item's index, which becomes the latest
                        // position.
                        quickLoadIndex = menuItemFile.MenuItems.Add(quickLoadIndex + 1, mi);
                        quickLoadCount++;
                    }
                    else
                    {
                        // Loop next grammar menu item
                        quickLoadIndex = i + (quickLoadIndex + 1 - i) % quickLoadMaxCount;
                        mi = menuItemFile.MenuItems[quickLoadIndex];
                        mi.Text = path;
                    }
                }
            }

            mi.Checked = true;
        }

        /// <summary>
        /// Rebuilds the Rules menu by insertion sort. For each rule, index counts the existing
        /// items whose text compares greater than the new name's opposite, then the item goes
        /// before the first item that does not sort below it. For example, adding "Factor" to
        /// [Expr, Term] gives index 1 and produces [Expr, Factor, Term]. An equal name is inserted
        /// before its match.
        /// </summary>
        private void UpdateRulesMenuItems(string path)
        {
            // Clear the rule menu items.
            menuItemRules.MenuItems.Clear();
            foreach (Symbol s in Symbol.Rules)
            {
                int index;
                bool inserted;

                MenuItem mi = new MenuItem(s.Name);
                index = 0;
                inserted = false;
                foreach (MenuItem i in menuItemRules.MenuItems)
                {
                    if (mi.Text.CompareTo(i.Text) > 0)
                    {
                        index++;
                        continue;
                    }
                    menuItemRules.MenuItems.Add(index, mi);
                    inserted = true;
                    break;
                }
                // The loop ended without inserting, so the name sorts after every existing item
                // and is appended at the end (index equals the count).
                if (index > 0 && !inserted)
                    menuItemRules.MenuItems.Add(index, mi);
                // On an empty menu the loop body never runs, so the first rule is added here.
                if (menuItemRules.MenuItems.Count == 0)
                    menuItemRules.MenuItems.Add(mi);
                // The click handler is attached after placement, whichever branch inserted the
                // item.
                mi.Click += MenuItemRule_Click;
            }

            menuItemRules.Enabled = true;
        }

        /// <summary>
        /// Load a base-EBNF grammar file in BNF or EBNF format.
        /// </summary>
        /// <param name="path">The path to the grammar file to load.</param>
        public void LoadGrammar(string path)
        {
            // If the viewer throws, the error is logged and nothing else changes, so the menus and
            // caption still describe the previous grammar.
            try
            {
                ebnfViewer.LoadGrammar(path);
            }
            catch
            {
                Program.Output.Error("Unable to load grammar '{0}'", path);
                return;
            }

            UpdateQuickLoadMenuItems(path);

            // Update rules after successful load.
            UpdateRulesMenuItems(path);

            // Apply path to form caption.
            Text = String.Format("{0} - {1}", Path.GetFileName(path), "EBNF Visualizer");

            // Update UI state.
            menuItemSave.Enabled = true;
            // The save, copy and edit items start disabled and are enabled only after the first
            // successful load.
            menuItemSaveAll.Enabled = true;
            menuItemCopy.Enabled = true;
            menuItemEditGrammar.Enabled = true;

            Program.Output.Message("New grammar loaded from file '{0}'", path);

            // Switch to the start rule to display it.
            string ruleName = menuItemRules.MenuItems[0].Text;
            // Shows the alphabetically first entry of the rebuilt Rules menu. This relies on the
            // grammar producing at least one rule.
            ebnfViewer.SwitchToRule(ruleName);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus and controls. The File-menu order matters: UpdateQuickLoadMenuItems
        /// uses the hidden placeholder's index (9) as the start of the recent-file block, which
        /// sits between two separators, ahead of Exit.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            mainMenu = new MainMenu(components);
            menuItemFile = new MenuItem();
            menuItemLoad = new MenuItem();
            menuItemSave = new MenuItem();
            menuItemSaveAll = new MenuItem();
            menuItemCopy = new MenuItem();
            menuItem1 = new MenuItem();
            menuItemEditGrammar = new MenuItem();
            menuItem4 = new MenuItem();
            menuItemSettings = new MenuItem();
            menuItem2 = new MenuItem();
            menuItemQuickLoad = new MenuItem();
            menuItemQuickLoadBar = new MenuItem();
            menuItemExit = new MenuItem();
            menuItemRules = new MenuItem();
            menuItemHelp = new MenuItem();
            menuItemAbout = new MenuItem();
            menuItemHelpLink = new MenuItem();
            textBoxOutput = new OutputTextBox();
            ebnfViewer = new EbnfViewer();
            SuspendLayout();
            // 
            // mainMenu
            // 
            mainMenu.MenuItems.AddRange(new MenuItem[] {
                menuItemFile,
                menuItemRules,
                menuItemHelp});
            // 
            // menuItemFile
            // 
            menuItemFile.Index = 0;
            menuItemFile.MenuItems.AddRange(new MenuItem[] {
                menuItemLoad,
                menuItemSave,
                menuItemSaveAll,
                menuItemCopy,
                menuItem1,
                menuItemEditGrammar,
                menuItem4,
                menuItemSettings,
                menuItem2,
                menuItemQuickLoad,
                menuItemQuickLoadBar,
                menuItemExit});
            menuItemFile.Text = "File";
            // 
            // menuItemLoad
            // 
            menuItemLoad.Index = 0;
            menuItemLoad.Text = "Load Grammar...";
            menuItemLoad.Click += new EventHandler(MenuItemLoad_Click);
            // 
            // menuItemSave
            // 
            menuItemSave.Enabled = false;
            menuItemSave.Index = 1;
            menuItemSave.Text = "Save Diagram as...";
            menuItemSave.Click += new EventHandler(MenuItemSave_Click);
            // 
            // menuItemSaveAll
            // 
            menuItemSaveAll.Enabled = false;
            menuItemSaveAll.Index = 2;
            menuItemSaveAll.Text = "Save All Diagrams...";
            menuItemSaveAll.Click += new EventHandler(MenuItemSaveAll_Click);
            // 
            // menuItemCopy
            // 
            menuItemCopy.Enabled = false;
            menuItemCopy.Index = 3;
            menuItemCopy.Shortcut = Shortcut.CtrlC;
            menuItemCopy.Text = "Copy";
            menuItemCopy.Click += new EventHandler(MenuItemCopy_Click);
            // 
            // menuItem1
            // 
            menuItem1.Index = 4;
            menuItem1.Text = "-";
            // 
            // menuItemEditGrammar
            // 
            menuItemEditGrammar.Enabled = false;
            menuItemEditGrammar.Index = 5;
            menuItemEditGrammar.Text = "Edit Grammar";
            menuItemEditGrammar.Click += new EventHandler(menuItemEditGrammar_Click);
            // 
            // menuItem4
            // 
            menuItem4.Index = 6;
            menuItem4.Text = "-";
            // 
            // menuItemSettings
            // 
            menuItemSettings.Index = 7;
            menuItemSettings.Text = "Settings...";
            menuItemSettings.Click += new EventHandler(MenuItemSettings_Click);
            // 
            // menuItem2
            // 
            menuItem2.Index = 8;
            menuItem2.Text = "-";
            // 
            // menuItemQuickLoad
            // 
            menuItemQuickLoad.Index = 9;
            menuItemQuickLoad.Text = "...";
            menuItemQuickLoad.Visible = false;
            // 
            // menuItemQuickLoadBar
            // 
            menuItemQuickLoadBar.Index = 10;
            menuItemQuickLoadBar.Text = "-";
            menuItemQuickLoadBar.Visible = false;
            // 
            // menuItemExit
            // 
            menuItemExit.Index = 11;
            menuItemExit.Text = "Exit";
            menuItemExit.Click += new EventHandler(MenuItemExit_Click);
            // 
            // menuItemRules
            // 
            menuItemRules.Enabled = false;
            menuItemRules.Index = 1;
            menuItemRules.Text = "Rules";
            // 
            // menuItemHelp
            // 
            menuItemHelp.Index = 2;
            menuItemHelp.MenuItems.AddRange(new MenuItem[] {
                menuItemAbout,
                menuItemHelpLink});
            menuItemHelp.Text = "Help";
            // 
            // menuItemAbout
            // 
            menuItemAbout.Index = 0;
            menuItemAbout.Text = "About...";
            menuItemAbout.Click += new EventHandler(MenuItemAbout_Click);
            // 
            // menuItemHelpLink
            // 
            menuItemHelpLink.Index = 1;
            menuItemHelpLink.Text = "Help...";
            menuItemHelpLink.Click += new EventHandler(MenuItemHelpLink_Click);
            // 
            // textBoxOutput
            // 
            textBoxOutput.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBoxOutput.AutoScroll = true;
            textBoxOutput.Location = new Point(0, 291);
            textBoxOutput.Name = "textBoxOutput";
            textBoxOutput.Size = new Size(658, 112);
            textBoxOutput.TabIndex = 3;
            // 
            // ebnfViewer
            // 
            ebnfViewer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            ebnfViewer.AutoScroll = true;
            ebnfViewer.BackColor = SystemColors.Window;
            ebnfViewer.BackgroundImageLayout = ImageLayout.None;
            ebnfViewer.Location = new Point(0, 0);
            ebnfViewer.Name = "ebnfViewer";
            ebnfViewer.RuleSymbol = null;
            ebnfViewer.Size = new Size(658, 306);
            ebnfViewer.TabIndex = 2;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(658, 403);
            Controls.Add(textBoxOutput);
            Controls.Add(ebnfViewer);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Menu = mainMenu;
            Name = "MainForm";
            Text = "EBNF Visualizer";
            SizeChanged += new EventHandler(MainForm_SizeChanged);
            ResumeLayout(false);
        }
    }
}
