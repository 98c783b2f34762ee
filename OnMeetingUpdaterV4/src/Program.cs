/*
 * Accepts exactly one argument and refuses to start while more than one OnMeeting process runs. It
 * stores the application directory with a trailing backslash and opens FrmMain with the argument.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using OnMeetingHelpers;
using OnMeetingUpdaterV4.Forms;
using OnMeetingUpdaterV4.Helpers;
using OnMeetingUpdaterV4.Resources.Strings;

namespace OnMeetingUpdaterV4
{
    internal static class Program
    {
        public static CultureInfo CultureInfo;
        public static string ApplicationDirectory;
        public static string ZoomApplicationDirectory;
        public static string LanguageCode;
        /// <summary>
        /// Read on every access; only a null setting falls back to the built-in default address.
        /// </summary>
        public static string UrlUpdate => SettingManager.Get("UrlUpdate") ?? "https://updates.example";


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // The single argument is the update request passed to FrmMain; anything else ends the
            // program before any window opens.
            if (args == null || args.Length != 1)
            {
                Application.Exit();
                return;
            }

            //Khóa
            if (Process.GetProcessesByName("OnMeeting").Length > 1)
            {
                Application.Exit();
                return;
            }

            ApplicationDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            if (string.IsNullOrEmpty(ApplicationDirectory))
            {
                throw new Exception(Language.Msg_AppDirectoryNotFound);
            }

            // The trailing separator lets other code append names directly, e.g.
            // ApplicationDirectory + "Temp".
            if (!ApplicationDirectory.EndsWith(Constants.BackSlash))
                ApplicationDirectory += Constants.BackSlash;

            ZoomApplicationDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Zoom\\";

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain(args[0]));
        }
    }
}
