/*
 * Holds integer mode and telegram codes, a default serial port name and a retry count as
 * compile-time constants.
 */
namespace Lorralor.Assemble.Model.Communication.MBus {

    /// <summary>
    /// Vordefinierte Konstanten
    /// </summary>
    public class MBusConst {

        public const int MODE1 = 1;

        public const int MODE2 = 2;

        public const int MODE1_ERROR_SLAVE = 112;

        public const int MODE1_ALARM_SLAVE = 113;

        public const int MODE1_DATA_VAR = 114;

        public const int MODE1_DATA_FIX = 115;

        public const int MODE2_DATA_VAR = 118;

        public const int MODE2_DATA_FIX = 119;

        /// <summary>
        /// A literal default; MBus.Connect reads the port name from the COM setting.
        /// </summary>
        public const string RSS_PORT = "COM5";

        public const int MAX_TRIES = 2;
    }
}
