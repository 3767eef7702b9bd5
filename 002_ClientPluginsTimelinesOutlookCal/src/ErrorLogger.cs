namespace ClientPlugins.Timelines.OutlookCalendar
{
    using System;
    using System.Diagnostics;

    /// <summary>Writes errors the plug-in recovers from to the trace listeners.</summary>
    public static class ErrorLogger
    {
        public static void Log(Exception e) => Trace.TraceError(e.ToString());
    }
}
