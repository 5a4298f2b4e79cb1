using System;
using System.Diagnostics;

namespace General.Helpers
{
    /// <summary>
    /// Writes the program's messages to the Windows Application event log.
    /// </summary>
    public static class ErrorMessages
    {
        /// <summary>
        /// Called from catch blocks, so a failure to write is swallowed and never thrown.
        /// </summary>
        public static void InsertLog(string message, EventLogEntryType type)
        {
            try
            {
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Application";
                    eventLog.WriteEntry(message, type);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
