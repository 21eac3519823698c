using System;
using System.Diagnostics;
using System.IO;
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

        /// <summary>
        /// Hands a file to the desktop's opener. Mono's shell execution fails on a document
        /// ("Access denied"), so on Unix the file goes to xdg-open itself. A file that is not
        /// there throws, as the shell does on Windows.
        /// </summary>
        public static void Open(string fileName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
                Process.Start(fileName);
            else if (File.Exists(fileName))
                Process.Start("xdg-open", "\"" + fileName + "\"");
            else
                throw new FileNotFoundException(fileName);
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
