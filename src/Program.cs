using System;
using System.Windows.Forms;

namespace EbnfVisualizer
{
    /// <summary>
    /// The start of the program and the state that its parts share.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The look of the diagrams, read at start by MainForm.
        /// </summary>
        public static Settings Settings { get; set; }

        /// <summary>
        /// Writes to the output pane of the main window.
        /// </summary>
        public static OutputHelper Output { get; set; }

        /// <summary>
        /// Raised when the Settings dialog has changed the settings.
        /// </summary>
        public static event EventHandler<EventArgs> SettingsChanged;

        public static void RaiseSettingsChanged()
        {
            EventHandler<EventArgs> handler = SettingsChanged;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
