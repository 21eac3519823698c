using System;

namespace EbnfVisualizer
{
    /// <summary>
    /// Writes messages and errors to the output pane, one line each.
    /// </summary>
    public class OutputHelper
    {
        private OutputTextBox textBox;

        public OutputHelper(OutputTextBox textBox)
        {
            this.textBox = textBox;
        }

        public void Message(string format, params object[] args)
        {
            textBox.WriteLine(Format(format, args));
        }

        public void Error(string format, params object[] args)
        {
            textBox.WriteLine("Error: " + Format(format, args));
        }

        // Plain text may hold braces, so it is formatted only when arguments are given.
        private static string Format(string format, object[] args)
        {
            return args.Length == 0 ? format : String.Format(format, args);
        }
    }
}
