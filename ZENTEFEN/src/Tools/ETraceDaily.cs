using System;

namespace ZENTEFEN.Tools
{
    public enum ETraceType
    {
        Nothing,
        FLOW_INFO
    }

    /// <summary>
    /// Trace output by category, with the time of day.
    /// </summary>
    public static class ETraceDaily
    {
        public static void Trace(string category, string text, ETraceType type)
        {
            // Time of day only, no date: "14:03:07.250 FLOW_INFO text" under the given category.
            System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + type + " " + text, category);
        }

        /// <summary>
        /// ex must not be null; type, message and stack trace form one FLOW_INFO entry.
        /// </summary>
        public static void Trace(string category, Exception ex)
        {
            Trace(category, ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace, ETraceType.FLOW_INFO);
        }
    }

    /// <summary>
    /// Marks the start of a time measurement.
    /// </summary>
    public class EPerformance
    {
    }
}
