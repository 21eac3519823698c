using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The program's state is static and its forms share one display, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EbnfVisualizer.Tests
{
    static class Tools
    {
        public static string Grammar(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ebnf");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Loads a grammar as the program does, with default settings and the optimization given.
        /// </summary>
        public static void Load(string text, bool optimization)
        {
            Program.Settings = new Settings(Settings.DefaultSettings);
            Program.Settings.Optimization = optimization;
            new EbnfViewer().LoadGrammar(Grammar(text));
        }

        public static OutputTextBox NewOutput()
        {
            OutputTextBox output = new OutputTextBox();
            Program.Output = new OutputHelper(output);
            return output;
        }

        public static string Text(OutputTextBox output)
        {
            return output.Controls[0].Text;
        }

        public static string Output(MainForm form)
        {
            return Text(form.Controls.OfType<OutputTextBox>().Single());
        }

        public static EbnfViewer Viewer(MainForm form)
        {
            return form.Controls.OfType<EbnfViewer>().Single();
        }

        public static Menu.MenuItemCollection Menu(MainForm form, int index)
        {
            return form.Menu.MenuItems[index].MenuItems;
        }
    }
}
