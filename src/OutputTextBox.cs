using System;
using System.Windows.Forms;

namespace EbnfVisualizer
{
    /// <summary>
    /// The output pane: a read-only text box that shows one message a line.
    /// </summary>
    public class OutputTextBox : UserControl
    {
        private TextBox textBox;

        public OutputTextBox()
        {
            textBox = new TextBox();
            textBox.Dock = DockStyle.Fill;
            textBox.Multiline = true;
            textBox.ReadOnly = true;
            textBox.ScrollBars = ScrollBars.Vertical;
            Controls.Add(textBox);
        }

        /// <summary>
        /// Adds a line and scrolls it into view.
        /// </summary>
        public void WriteLine(string line)
        {
            if (textBox.TextLength > 0)
                textBox.AppendText(Environment.NewLine);
            textBox.AppendText(line);
            textBox.SelectionStart = textBox.TextLength;
            textBox.ScrollToCaret();
        }
    }
}
