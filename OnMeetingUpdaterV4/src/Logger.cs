/*
 * Appends a timestamped entry for any object to a per-day file under the Logger folder of the
 * application directory, creating the folder when needed.
 */
using System;
using System.IO;
using System.Text;

namespace OnMeetingUpdaterV4
{
    public static class Logger
    {
        /// <summary>
        /// Returns false instead of throwing on any I/O error, so callers inside catch blocks
        /// cannot fail again while logging.
        /// </summary>
        public static bool WriteLog(this object obj)
        {
            try
            {
                #region HANDLE_DIRECTORY
                var logPath = Program.ApplicationDirectory + "Logger";
                if (!Directory.Exists(logPath)) Directory.CreateDirectory(logPath);
                #endregion

                #region HANDLE_FILE
                var now = DateTime.Now;
                logPath = logPath + Constants.BackSlash + now.ToString("yyyyMMdd") + ".log";
                #endregion

                #region WRITE_LOG
                var content = string.Format("[{0:HH:mm:ss.fff}] {1}." + Environment.NewLine + Environment.NewLine, now, obj);
                File.AppendAllText(logPath, content, Encoding.UTF8);
                #endregion
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
