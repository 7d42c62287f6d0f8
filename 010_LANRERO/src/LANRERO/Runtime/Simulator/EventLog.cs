/*
 * Gives the service an event log with a settable Source; WriteEntry takes a message, entry type
 * and id and records nothing.
 */
using System.Diagnostics;

namespace LANRERO.Runtime.Simulator
{
    public static class EventLog
    {
        #region Public Properties

        public static System.String Source { get; set; }

        #endregion

        #region Public Methods and Operators

        public static void WriteEntry(string pInfo, EventLogEntryType type, int id)
        {
        }

        #endregion
    }
}
