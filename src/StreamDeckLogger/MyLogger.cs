/*
 * Writes the log lines of the display classes, with time and level, to a log file in the plugin
 * folder.
 */
using BarRaider.SdTools;

namespace StreamDeckLogger
{
    public static class MyLogger
    {
        public enum MyTracingLevel
        {
            DEBUG,
            ERROR
        }

        private static readonly object logLock = new();

        /// <summary>
        /// Turn on the optional debug lines; level 3 adds the per-step lines of the dial displays.
        /// </summary>
        public static bool ShouldILog { get; set; } = false;
        public static bool ShouldILogLevel3 { get; set; } = false;

        public static void Log(TracingLevel level, string message) => Write(level.ToString(), message);

        public static void Log(MyTracingLevel level, string message) => Write(level.ToString(), message);

        private static void Write(string level, string message)
        {
            lock (logLock)
            {
                File.AppendAllText(Path.Combine(Tools.PluginPath, "DisplayController.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }
    }
}
