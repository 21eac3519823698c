/*
 * A modal dialog that edits the shared Program.Settings. The constructor copies each setting into
 * a control, while font and colour stay in private fields that only the Font and Colour dialogs
 * change. Nothing reaches Settings until OK: ButtonOk_Click writes every value back in a fixed
 * order, saves the file and raises Program.SettingsChanged. Cancel writes nothing, so the choices
 * made in the dialog are dropped.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EbnfVisualizer
{
    /// <summary>
    /// File > Settings...: the look of the diagrams. OK applies and saves the settings.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// The chosen font and colour are kept here, apart from Settings, until OK applies them.
        /// </summary>
        private Font font;
        private Color foreColor;

        private NumericUpDown numericComponentGapHeight;
        private NumericUpDown numericComponentGapWidth;
        private NumericUpDown numericSymbolGapHeight;
        private NumericUpDown numericArrowSize;
        private NumericUpDown numericLineThickness;
        private CheckBox checkBoxOptimization;
        private CheckBox checkBoxShowBorders;
        private CheckBox checkBoxDrawTitle;
        private Button buttonFont;
        private Button buttonColor;
        private Button buttonOk;
        private Button buttonCancel;

        public SettingsForm()
        {
            InitializeComponent();

            Settings settings = Program.Settings;
            // Each value must lie in its box's range, 0 to 100 by default and at least 1 for line
            // thickness, or setting Value throws.
            numericComponentGapHeight.Value = settings.ComponentGapHeight;
            numericComponentGapWidth.Value = settings.ComponentGapWidth;
            numericSymbolGapHeight.Value = settings.SymbolGapHeight;
            numericArrowSize.Value = settings.ArrowSize;
            numericLineThickness.Value = settings.LineThickness;
            checkBoxOptimization.Checked = settings.Optimization;
            checkBoxShowBorders.Checked = settings.ShowBorders;
            checkBoxDrawTitle.Checked = settings.DrawTitle;
            font = settings.Font;
            foreColor = settings.ForeColor;
            // The caption shows the font's name and point size, in the same format that
            // ButtonFont_Click uses.
            buttonFont.Text = font.Name + ", " + font.SizeInPoints + " pt";
            buttonColor.ForeColor = foreColor;
        }

        private void ButtonFont_Click(object sender, EventArgs e)
        {
            using (FontDialog dlg = new FontDialog())
            {
                dlg.Font = font;
                // On a cancelled dialog, the earlier font and caption stay.
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                font = dlg.Font;
                buttonFont.Text = font.Name + ", " + font.SizeInPoints + " pt";
            }
        }

        private void ButtonColor_Click(object sender, EventArgs e)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = foreColor;
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                foreColor = dlg.Color;
                buttonColor.ForeColor = foreColor;
            }
        }

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            Settings settings = Program.Settings;
            // Font derives the adjusted font height from SymbolGapHeight, and ComponentGapHeight
            // derives the arc size from both, so they are set in this order.
            settings.SymbolGapHeight = (int)numericSymbolGapHeight.Value;
            settings.Font = font;
            settings.ComponentGapHeight = (int)numericComponentGapHeight.Value;
            settings.ComponentGapWidth = (int)numericComponentGapWidth.Value;
            settings.ArrowSize = (int)numericArrowSize.Value;
            settings.ForeColor = foreColor;
            // LinePen joins colour and thickness, so it is built again from both values.
            settings.LinePen = new Pen(foreColor, (int)numericLineThickness.Value);
            settings.Optimization = checkBoxOptimization.Checked;
            settings.ShowBorders = checkBoxShowBorders.Checked;
            settings.DrawTitle = checkBoxDrawTitle.Checked;

            // The folder of the settings file is created first; CreateDirectory does nothing if it
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Settings.SettingsFileName));
            Settings.WriteSettings(settings, Settings.SettingsFileName);
            // This is raised last, so handlers see the settings fully updated and saved.
            Program.RaiseSettingsChanged();
        }

        /// <summary>
        /// Label and box rows are laid out in loops, 28 pixels apart, and check-box rows 24 pixels
        /// apart.
        /// </summary>
        private void InitializeComponent()
        {
            numericComponentGapHeight = new NumericUpDown();
            numericComponentGapWidth = new NumericUpDown();
            numericSymbolGapHeight = new NumericUpDown();
            numericArrowSize = new NumericUpDown();
            numericLineThickness = new NumericUpDown();
            checkBoxOptimization = new CheckBox();
            checkBoxShowBorders = new CheckBox();
            checkBoxDrawTitle = new CheckBox();
            buttonFont = new Button();
            buttonColor = new Button();
            buttonOk = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // number boxes, each with its label
            // 
            NumericUpDown[] numbers = { numericComponentGapHeight, numericComponentGapWidth,
                numericSymbolGapHeight, numericArrowSize, numericLineThickness };
            string[] texts = { "Component gap height:", "Component gap width:", "Symbol gap height:",
                "Arrow size:", "Line thickness:" };
            for (int i = 0; i < numbers.Length; i++)
            {
                Label label = new Label();
                label.AutoSize = true;
                label.Location = new Point(12, 14 + 28 * i);
                label.Text = texts[i];
                numbers[i].Location = new Point(160, 12 + 28 * i);
                numbers[i].Size = new Size(60, 20);
                Controls.Add(label);
                Controls.Add(numbers[i]);
            }
            numericLineThickness.Minimum = 1;
            // 
            // check boxes
            // 
            checkBoxOptimization.Text = "Optimize repetitions";
            checkBoxShowBorders.Text = "Show component borders";
            checkBoxDrawTitle.Text = "Draw the rule's name";
            CheckBox[] checks = { checkBoxOptimization, checkBoxShowBorders, checkBoxDrawTitle };
            for (int i = 0; i < checks.Length; i++)
            {
                checks[i].Location = new Point(12, 152 + 24 * i);
                checks[i].Size = new Size(220, 20);
                Controls.Add(checks[i]);
            }
            // 
            // buttonFont
            // 
            buttonFont.Location = new Point(12, 228);
            buttonFont.Name = "buttonFont";
            buttonFont.Size = new Size(208, 23);
            buttonFont.Click += new EventHandler(ButtonFont_Click);
            // 
            // buttonColor
            // 
            buttonColor.Location = new Point(12, 258);
            buttonColor.Name = "buttonColor";
            buttonColor.Size = new Size(208, 23);
            buttonColor.Text = "Colour";
            buttonColor.Click += new EventHandler(ButtonColor_Click);
            // 
            // buttonOk
            // 
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new Point(64, 296);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(75, 23);
            buttonOk.Text = "OK";
            buttonOk.Click += new EventHandler(ButtonOk_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(145, 296);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.Text = "Cancel";
            // 
            // SettingsForm
            // 
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(232, 331);
            Controls.Add(buttonFont);
            Controls.Add(buttonColor);
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SettingsForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Settings";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
