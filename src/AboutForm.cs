/*
 * Builds a fixed-size dialog showing the program name, assembly version and a one-line
 * description; its OK button returns DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace EbnfVisualizer
{
    /// <summary>
    /// Help > About...: the program's name, its version and what it does.
    /// </summary>
    public class AboutForm : Form
    {
        private Label labelName;
        private Label labelText;
        private Button buttonOk;

        public AboutForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent has created labelName; the version comes from the
            // executing assembly.
            labelName.Text = "EBNF Visualizer " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void InitializeComponent()
        {
            labelName = new Label();
            labelText = new Label();
            buttonOk = new Button();
            SuspendLayout();
            // 
            // labelName
            // 
            labelName.AutoSize = true;
            labelName.Font = new Font(Font, FontStyle.Bold);
            labelName.Location = new Point(12, 12);
            labelName.Name = "labelName";
            // 
            // labelText
            // 
            labelText.AutoSize = true;
            labelText.Location = new Point(12, 40);
            labelText.Name = "labelText";
            labelText.Text = "Shows each rule of an EBNF grammar as a syntax diagram.";
            // 
            // buttonOk
            // 
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new Point(247, 72);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(75, 23);
            buttonOk.Text = "OK";
            // 
            // AboutForm
            // 
            AcceptButton = buttonOk;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(334, 107);
            Controls.Add(labelName);
            Controls.Add(labelText);
            Controls.Add(buttonOk);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About EBNF Visualizer";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
