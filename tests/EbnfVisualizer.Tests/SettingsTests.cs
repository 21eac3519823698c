/*
 * Tests reading, writing and applying diagram settings. Each test gets a new output pane from the
 * field initializer, and the constructor resets Program.Settings to a copy of the defaults. The
 * tests cover the dialog's OK path, which redraws, saves and raises SettingsChanged. They also
 * cover the fallback for a malformed file, restoring a fractional pen width and colour, and the
 * arc-size rule.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EbnfVisualizer.Tests
{
    public class SettingsTests
    {
        private OutputTextBox output = Tools.NewOutput();

        public SettingsTests()
        {
            Program.Settings = new Settings(Settings.DefaultSettings);
        }

        [Fact]
        public void SettingsForm_Ok_AppliesSavesAndAnnouncesTheSettings()
        {
            string file = Settings.SettingsFileName;
            // OK writes the shared settings file, so its bytes are kept here and restored or
            // deleted in finally.
            byte[] saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
            // Only this test's window and handler are to be told of the change.
            typeof(Program).GetField("SettingsChanged", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            bool raised = false;
            EventHandler<EventArgs> handler = (s, e) => raised = true;
            Program.SettingsChanged += handler;
            try
            {
                MainForm form = new MainForm();
                form.LoadGrammar(Tools.Grammar("A = \"a\" \"b\" ."));
                Program.Settings = new Settings(Settings.DefaultSettings);
                PictureBox diagram = Tools.Viewer(form).Controls.OfType<PictureBox>().Single();
                int width = diagram.Image.Width;

                using (SettingsForm dlg = new SettingsForm())
                {
                    dlg.Show();
                    NumericUpDown[] numbers = dlg.Controls.OfType<NumericUpDown>().ToArray();
                    // The controls are found by position on the dialog, so reordering them would
                    // change which setting these lines set.
                    numbers[1].Value = 50;
                    numbers[4].Value = 3;
                    dlg.Controls.OfType<CheckBox>().ElementAt(1).Checked = true;
                    ((Button)dlg.AcceptButton).PerformClick();
                }

                Assert.True(raised);
                // A wider component gap must produce a wider redrawn diagram.
                Assert.True(diagram.Image.Width > width, "the diagram was not drawn again");
                // Each check runs against both the in-memory settings and a fresh read of the
                // file.
                foreach (Settings settings in new[] { Program.Settings, Settings.ReadSettings(file) })
                {
                    Assert.Equal(50, settings.ComponentGapWidth);
                    Assert.Equal(3, settings.LineThickness);
                    Assert.True(settings.ShowBorders);
                }
            }
            finally
            {
                Program.SettingsChanged -= handler;
                if (saved != null)
                    File.WriteAllBytes(file, saved);
                else
                    File.Delete(file);
            }
        }

        [Fact]
        public void ReadSettings_OfAMalformedFile_GivesTheDefaultsAndAnError()
        {
            string file = Path.GetTempFileName();
            // The XML is cut off inside ArrowSize, so parsing fails.
            File.WriteAllText(file, "<Settings>\n  <ComponentGapWidth>77</ComponentGapWidth>\n  <ArrowSize>");

            Settings settings = Settings.ReadSettings(file);

            // The fallback is the DefaultSettings instance itself, not a copy, so the 77 is not
            // applied.
            Assert.Same(Settings.DefaultSettings, settings);
            Assert.NotEqual(77, settings.ComponentGapWidth);
            Assert.Contains("Error: Unable to read settings file - using defaults", Tools.Text(output));
        }

        [Fact]
        public void ReadSettings_RestoresAFractionalLineWidthInTheLineColour()
        {
            string file = Path.GetTempFileName();
            // The ARGB integer in ForeColor becomes the pen colour, and 2.5 is kept as a float
            // width.
            File.WriteAllText(file, "<Settings>\n  <ComponentGapWidth>40</ComponentGapWidth>\n  <ForeColor>-65536</ForeColor>\n  <LinePenWidth>2.5</LinePenWidth>\n</Settings>");

            Settings settings = Settings.ReadSettings(file);

            Assert.Equal(40, settings.ComponentGapWidth);
            Assert.Equal(2.5f, settings.LinePen.Width);
            Assert.Equal(-65536, settings.LinePen.Color.ToArgb());
            Assert.DoesNotContain("Error", Tools.Text(output));
        }

        [Fact]
        public void ComponentGapHeight_ShrinksTheArcToAnEvenHalfOfGapAndFontHeight()
        {
            Settings settings = Program.Settings;
            int height = settings.AdjustedFontHeight;

            settings.ComponentGapHeight = 3;
            // The result is half of gap plus font height, rounded down to an even number. For a
            // height of 13: (3+13)/2 = 8, and 8/2*2 = 8.
            Assert.Equal((3 + height) / 2 / 2 * 2, settings.ComponentArcSize);
            // Half of 40 plus any height is at least 20, so the result of 16 shows that large gaps
            // are capped.
            settings.ComponentGapHeight = 40;
            Assert.Equal(16, settings.ComponentArcSize);
        }
    }
}
