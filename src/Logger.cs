using System;
using System.IO;

namespace BriraRa.CaseLauncher
{
    /// <summary>
    /// Writes time-stamped lines to a daily log file in ConfigManager.LogPath. The path is read on
    /// each write, so messages logged before the configuration is loaded go to the default folder.
    /// </summary>
    public sealed class Logger
    {
        public static Logger Instance { get; } = new Logger();

        private readonly object padlock = new object();

        private Logger()
        {
        }

        public void WriteMessage(string message)
        {
            lock (padlock)
            {
                DateTime now = DateTime.Now;
                string folder = ConfigManager.LogPath;
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, "CaseLauncher_" + now.ToString("yyyy-MM-dd") + ".log");
                File.AppendAllText(file, now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
