/*
 * Drives the main window through its menus, mouse handling, file watching and dialogs. xUnit
 * builds a new instance per test, so each test gets a fresh MainForm that Dispose releases. The
 * helpers read a submenu's item texts or its single checked item. Index 0 is File, 1 is Rules and
 * 2 is Help. The tests cover loading, picking rules, navigating by clicking boxes, the recent-file
 * list, reload on save, image export, About, Help and Exit.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EbnfVisualizer.Tests
{
    public class MainFormTests : IDisposable
    {
        private MainForm form = new MainForm();

        public void Dispose()
        {
            form.Dispose();
        }

        private string[] Texts(int menu)
        {
            return Tools.Menu(form, menu).Cast<MenuItem>().Select(m => m.Text).ToArray();
        }

        private string Checked(int menu)
        {
            // Single throws unless exactly one item is checked, so every call also asserts that.
            return Tools.Menu(form, menu).Cast<MenuItem>().Single(m => m.Checked).Text;
        }

        [Fact]
        public void Start_ShowsTheMenusTheOutputPaneAndTheIcon()
        {
            Assert.Equal(new[] { "File", "Rules", "Help" }, form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
            // Rules stays disabled until a grammar has loaded.
            Assert.False(form.Menu.MenuItems[1].Enabled);
            Assert.Single(form.Controls.OfType<OutputTextBox>());
            Assert.Equal(16, form.Icon.Width);
        }

        [Fact]
        public void LoadGrammar_ListsTheRulesAndShowsTheFirst_ABrokenFileChangesNothing()
        {
            string good = Tools.Grammar("Zeta = Alpha .\nAlpha = \"a\" .\nMid = Zeta Alpha .");
            form.LoadGrammar(good);

            Assert.Equal(Path.GetFileName(good) + " - EBNF Visualizer", form.Text);
            // Rules are listed alphabetically rather than in file order, and the first one listed
            // is shown and checked.
            Assert.Equal(new[] { "Alpha", "Mid", "Zeta" }, Texts(1));
            Assert.Equal("Alpha", Checked(1));
            Assert.Equal("Alpha", Tools.Viewer(form).RuleSymbol.Name);
            // The File menu marks the path of the current grammar.
            Assert.Equal(good, Checked(0));
            Assert.Contains("New grammar loaded from file '" + good + "'", Tools.Output(form));

            // "Broken = " takes nine columns, so the unclosed quote starts at column 10.
            form.LoadGrammar(Tools.Grammar("Broken = \"a ."));
            Assert.Contains("Syntax error in line 1, column 10", Tools.Output(form));
            Assert.Contains("Error: Unable to load grammar", Tools.Output(form));
            // A failed load leaves the title, the rule list and the File menu as they were.
            Assert.Equal(Path.GetFileName(good) + " - EBNF Visualizer", form.Text);
            Assert.Equal(new[] { "Alpha", "Mid", "Zeta" }, Texts(1));
            Assert.Equal(12, Texts(0).Length);
        }

        [Fact]
        public void RulesMenu_ShowsThePickedRuleAndMovesTheCheck()
        {
            // Sorted, the rules read A, B, so item 1 is B.
            form.LoadGrammar(Tools.Grammar("B = A . A = \"a\" ."));

            Tools.Menu(form, 1)[1].PerformClick();

            Assert.Equal("B", Tools.Viewer(form).RuleSymbol.Name);
            Assert.Equal("B", Checked(1));
        }

        /// <summary>
        /// Invokes the protected OnMouseDown on the viewer's first child, so the click handler runs
        /// without a real mouse. The coordinates are truncated to int.
        /// </summary>
        private void Click(MouseButtons button, PointF point)
        {
            Control pictureBox = Tools.Viewer(form).Controls[0];
            MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
            onMouseDown.Invoke(pictureBox, new object[] { new MouseEventArgs(button, 1, (int)point.X, (int)point.Y, 0) });
        }

        [Fact]
        public void Click_OnARuleBoxOpensTheRule_RightClickGoesBack()
        {
            form.LoadGrammar(Tools.Grammar("A = \"x\" { \"y\" B } .\nB = \"b\" ."));
            // A's graph runs "x", then the iteration, whose body is "y" followed by B.
            Node b = Symbol.Find("A").Graph.l.NextNode.SubNode.NextNode;

            // One pixel left of B's box misses it, so A stays shown.
            Click(MouseButtons.Left, new PointF(b.PosBegin.X - 1, b.PosBegin.Y));
            Assert.Equal("A", Tools.Viewer(form).RuleSymbol.Name);
            // The centre of the box opens B and moves the Rules check to it.
            Click(MouseButtons.Left, new PointF((b.PosBegin.X + b.PosEnd.X) / 2, (b.PosBegin.Y + b.PosEnd.Y) / 2));
            Assert.Equal("B", Tools.Viewer(form).RuleSymbol.Name);
            Assert.Equal("B", Checked(1));

            // A right click anywhere returns to the previously shown rule.
            Click(MouseButtons.Right, PointF.Empty);
            Assert.Equal("A", Tools.Viewer(form).RuleSymbol.Name);
            Assert.Equal("A", Checked(1));
        }

        [Fact]
        public void QuickLoad_KeepsTheTenLatestGrammars_AndReloadsOneOnAClick()
        {
            // Twelve grammars are loaded, so only paths 2 through 11 should stay in the list.
            string[] paths = Enumerable.Range(0, 12).Select(i => Tools.Grammar("R" + i + " = \"x\" .")).ToArray();
            foreach (string path in paths)
                form.LoadGrammar(path);

            // Recent entries start at File item 9. Both sides are sorted, so their order is not
            // checked.
            string[] listed = Texts(0).Skip(9).Take(10).ToArray();
            Assert.Equal(paths.Skip(2).OrderBy(p => p), listed.OrderBy(p => p));
            Assert.Equal(paths[11], Checked(0));

            // Clicking a recent entry reloads that file, which replaces the rule list.
            Tools.Menu(form, 0).Cast<MenuItem>().Single(m => m.Text == paths[5]).PerformClick();
            Assert.Equal(Path.GetFileName(paths[5]) + " - EBNF Visualizer", form.Text);
            Assert.Equal(new[] { "R5" }, Texts(1));
        }

        [Fact]
        public void Reload_WhenTheFileIsSaved_KeepsTheShownRule()
        {
            string path = Tools.Grammar("A = B .\nB = \"b\" .");
            form.Show();
            form.LoadGrammar(path);
            Tools.Menu(form, 1)[1].PerformClick();

            // The 1.1 s pause separates the rewrite from the load. The loop then pumps messages
            // until three rules appear or 10 s pass, so a reload queued on the UI thread can run.
            Thread.Sleep(1100);
            File.WriteAllText(path, "A = B C .\nB = \"b\" .\nC = \"c\" .");
            Stopwatch watch = Stopwatch.StartNew();
            while (Texts(1).Length < 3 && watch.ElapsedMilliseconds < 10000)
                Application.DoEvents();

            Assert.Equal(new[] { "A", "B", "C" }, Texts(1));
            // After the reload, B is still the shown and checked rule.
            Assert.Equal("B", Tools.Viewer(form).RuleSymbol.Name);
            Assert.Equal("B", Checked(1));
            Assert.Contains("Grammar reloaded from file '" + path + "'", Tools.Output(form));
        }

        [Fact]
        public void SaveImage_WritesThePngOfTheDiagram()
        {
            form.LoadGrammar(Tools.Grammar("A = \"a\" [ A ] ."));
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");

            Tools.Viewer(form).SaveImage(file, ImageFormat.Png);

            using (Image saved = Image.FromFile(file))
            {
                Assert.Equal(ImageFormat.Png.Guid, saved.RawFormat.Guid);
                // The saved file must be a PNG with the same size as the displayed diagram.
                Assert.Equal(Tools.Viewer(form).Controls.OfType<PictureBox>().Single().Image.Size, saved.Size);
            }
        }

        [Fact]
        public void About_ShowsTheNameAndVersion()
        {
            string text = null;
            // The Windows Forms timer ticks on the UI thread and closes any open AboutForm after
            // about 200 ms, so the menu click can return. It captures the dialog's first control
            // text before closing it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += (s, e) =>
            {
                // ToList copies the forms first, because Close changes OpenForms.
                foreach (AboutForm about in Application.OpenForms.OfType<AboutForm>().ToList())
                {
                    text = about.Controls[0].Text;
                    about.Close();
                }
            };
            timer.Start();

            Tools.Menu(form, 2)[0].PerformClick();
            timer.Dispose();

            Assert.Equal("EBNF Visualizer " + typeof(MainForm).Assembly.GetName().Version, text);
        }

        [Fact]
        public void Help_WithoutTheManualInTheWorkingFolder_SaysItWasNotFound()
        {
            string folder = Environment.CurrentDirectory;
            // An empty temporary folder becomes the working directory, so manual.html is absent
            // there. The finally block restores the old folder for later tests.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                Tools.Menu(form, 2)[1].PerformClick();
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
            Assert.Contains("File named manual.html was not found!", Tools.Output(form));
        }

        [Fact]
        public void Exit_ClosesTheWindow()
        {
            form.Show();
            // Item 11 is Exit. Closing a shown, non-modal form disposes it.
            Tools.Menu(form, 0)[11].PerformClick();
            Assert.True(form.IsDisposed);
        }
    }
}
