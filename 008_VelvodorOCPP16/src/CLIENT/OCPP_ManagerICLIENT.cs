using Velvodor.OCPP16;

namespace Velvodor.OCPP16.CLIENT
{
    /// <summary>
    /// Process-wide manager for this station type. Each client connector brings its own charge point ID.
    /// </summary>
    public sealed class OCPP_ManagerICLIENT : OCPP_Manager
    {
        private static OCPP_ManagerICLIENT _instance;

        private OCPP_ManagerICLIENT(CreateNewChargePointDelegate createNewChargePointDelegate, CreateNewListenerDelegate createNewListenerDelegate) : base(createNewChargePointDelegate, createNewListenerDelegate)
        {
        }

        /// <summary>
        /// Not thread-safe: parallel first calls can create two instances. Arguments on later calls
        /// are ignored.
        /// </summary>
        public static OCPP_ManagerICLIENT GetInstance(CreateNewChargePointDelegate createNewChargePointDelegate, CreateNewListenerDelegate createNewListenerDelegate)
        {
            if (_instance == null)
            {
                LogOCPP.Debug("ManagerICLIENT created");
                _instance = new OCPP_ManagerICLIENT(createNewChargePointDelegate, createNewListenerDelegate);
            }
            return _instance;
        }
    }
}
