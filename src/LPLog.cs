using System;
using System.IO;

namespace MiniMap
{
    /// <summary>
    /// The run log: each call appends a timestamped line to LogPath, only while the EnableLog
    /// setting is on.
    /// </summary>
    public class LPLog
    {
        public static readonly LPLog Instance = new LPLog();
        public static string LogPath;

        public static void Log(string text) => Write(text);

        public static void LogError(string text) => Write("ERROR " + text);

        public static void LogError(Exception ex) => LogError(ex.ToStringFull());

        public void LogInfo(string text) => Write(text);

        private static void Write(string text)
        {
            if (MiniMapConfig.Instance?.IsEnableLog == true)
            {
                File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
            }
        }
    }
}
