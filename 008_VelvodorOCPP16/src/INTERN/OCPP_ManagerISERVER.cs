/*
 * Provides one process-wide OCPP_Manager that rejects unknown charge point IDs. GetInstance
 * creates it on the first call and returns the same object afterwards, ignoring the delegates
 * passed on later calls.
 */
using Velvodor.OCPP16;

namespace Velvodor.OCPP16.INTERN
{
    public sealed class OCPP_ManagerISERVER : OCPP_Manager
    {
        /// <summary>
        /// Null until the first GetInstance call, then holds the single instance.
        /// </summary>
        private static OCPP_ManagerISERVER _instance;

        private OCPP_ManagerISERVER(CreateNewChargePointDelegate createNewChargePointDelegate, CreateNewListenerDelegate createNewListenerDelegate) : base(createNewChargePointDelegate, createNewListenerDelegate)
        {
            AllowUnknownChargePointIDs = false;
        }

        public static OCPP_ManagerISERVER GetInstance(CreateNewChargePointDelegate createNewChargePointDelegate, CreateNewListenerDelegate createNewListenerDelegate)
        {
            if (_instance == null)
            {
                LogOCPP.Debug("ManagerISERVER created");
                _instance = new OCPP_ManagerISERVER(createNewChargePointDelegate, createNewListenerDelegate);
            }
            return _instance;
        }
    }
}
