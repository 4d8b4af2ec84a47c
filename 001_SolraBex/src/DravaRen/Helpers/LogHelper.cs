using System.Diagnostics;

namespace DravaRen.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// Writes an exception to the trace with its level and source.
        /// </summary>
        public static void CreateLogWithException(string level, string source, Exception ex)
        {
            Trace.WriteLine($"[{level}] {source}: {ex}");
        }
    }
}
