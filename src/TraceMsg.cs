/*
 * Appends timestamped, thread-tagged lines to a log file under the user's local application data,
 * skipping any line whose level is above the threshold. The threshold is read from the registry on
 * the first write and cached; setting TraceLvl stores the new value and updates the cache at once.
 * Writes are serialised by one lock, and an IOException from a write is swallowed.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace DominoAddin
{
    /// <summary>
    /// Writes timestamped lines to the add-in's log file. Levels: 0 none, 1 error, 2 warning,
    /// 3 info, 4 verbose (REST requests are verbose). The level is kept in the ConfigSettings
    /// registry value TraceLevel as a digit or as a name.
    /// </summary>
    public static class TraceMsg
    {
        /// <summary>
        /// Sentinel below every valid level, meaning the registry has not been read yet.
        /// </summary>
        private const int UNREAD = -1;
        private const int DEFAULT_LEVEL = 1;

        private static readonly object m_lock = new object();
        private static int m_level = UNREAD;
        private static string m_logFilePath = null;

        public static string LogFilePath
        {
            get
            {
                if (m_logFilePath == null)
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DominoAddin", "Logs");
                    Directory.CreateDirectory(folder);
                    m_logFilePath = Path.Combine(folder, "DominoAddin.log");
                }
                return m_logFilePath;
            }
        }

        public static string TraceLvl
        {
            get
            {
                // Registry.GetValue gives null when the key is missing and the default when only
                // the value is, and "as string" turns a non-string value into null, so each of
                // these yields "1".
                return Registry.GetValue(UserAccount.configSettingsKey, "TraceLevel", DEFAULT_LEVEL.ToString()) as string ?? DEFAULT_LEVEL.ToString();
            }
            set
            {
                Registry.SetValue(UserAccount.configSettingsKey, "TraceLevel", value);
                m_level = ToLevel(value);
            }
        }

        private static int ToLevel(string traceLevel)
        {
            // Names match case-sensitively, else a number is parsed: "Warning" gives 2, "3" gives
            // 3, "verbose" fails both and gives 1, and "7" is kept as 7, which lets every level
            // through.
            int level = Array.IndexOf(new string[] { "<none>", "Error", "Warning", "Info", "Verbose" }, traceLevel);
            if (level == -1 && !int.TryParse(traceLevel, out level))
            {
                level = DEFAULT_LEVEL;
            }
            return level;
        }

        private static int Level
        {
            get
            {
                if (m_level == UNREAD)
                {
                    // Reading the setting traces too, so the default stands until it is read.
                    m_level = DEFAULT_LEVEL;
                    m_level = ToLevel(TraceLvl);
                }
                return m_level;
            }
        }

        private static void Write(int level, string kind, string message)
        {
            // Lower numbers are more severe: at threshold 2, Error(1) and Warning(2) are written
            // and info(3) is dropped.
            if (level > Level)
            {
                return;
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}", DateTime.Now,
                Thread.CurrentThread.ManagedThreadId, kind, message, Environment.NewLine);
            // The line is built outside the lock; the lock keeps this process's threads from
            // appending to the file at the same time.
            lock (m_lock)
            {
                try
                {
                    File.AppendAllText(LogFilePath, line);
                }
                catch (IOException)
                {
                    // tracing never stops the add-in
                }
            }
        }

        public static void Error(string message)
        {
            Write(1, "ERROR", message);
        }

        public static void Error(Exception e)
        {
            Write(1, "ERROR", e.ToString());
        }

        public static void Warning(string message)
        {
            Write(2, "WARNING", message);
        }

        public static void info(string message)
        {
            Write(3, "INFO", message);
        }

        public static void Verbose(string message)
        {
            Write(4, "VERBOSE", message);
        }

        public static void REST(string message)
        {
            Write(4, "REST", message);
        }
    }
}
