using Lorralor.Assemble.Model.Communication.Interfaces;

namespace Lorralor.Assemble.ViewModel.Communication
{
    /// <summary>
    /// The designer's view of an interface of the project (ComInterface) with the estimate of its
    /// bus load.
    /// </summary>
    public class CommunicationInterfaceRSS
    {
        public CommunicationInterfaceRSS(CommunicationInterface comInterface)
        {
            ComInterface = comInterface;
            BusLoad = new BusLoadCalculation(comInterface);
        }

        public CommunicationInterface ComInterface { get; private set; }

        public BusLoadCalculation BusLoad { get; private set; }

        public ushort Id
        {
            get { return ComInterface.ID; }
        }

        public ushort InterfaceIdComputed
        {
            get { return ComInterface.ID; }
        }
    }
}
