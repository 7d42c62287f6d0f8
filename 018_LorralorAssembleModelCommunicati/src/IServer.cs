using System.Net;

namespace Lorralor.Assemble.Model.Communication
{
    public delegate IDataProcessor GetDataProcessorDelegate();
    public delegate void DataReceivedDelegate(ClientData clientData, string remoteAddress);

    /// <summary>
    /// Receives each client's data with the remote address as text and a per-call trace flag.
    /// </summary>
    public interface IDataProcessor 
    {
        void ProcessData(ClientData clientData, string remoteAddress, bool messageTrace);
    }

    /// <summary>
    /// Started and stopped as a whole, while Send and Close act on one client's ClientData.
    /// </summary>
    public interface IServer
    {
        /// <summary>
        /// A client's message was read into its ClientData; the handler answers through Send.
        /// </summary>
        event DataReceivedDelegate DataReceived;
        /// <summary>
        /// A request that is not for the data server; the handler closes it.
        /// </summary>
        event DataReceivedDelegate DataDummyReceived;
        void Start();
        void Stop();
        int Send(ClientData clientData, bool messageTrace);
        void Close(ClientData clientData);
        IPEndPoint EndPoint { get; }
    }

    public interface IMonitor
    {
        bool AddUse();
        void RemoveUse();
        void ClearUse();
    }

    public interface INetworkManager
    {
        Common.NetworkConfiguration ReadConfig();
        void WriteConfig(Common.NetworkConfiguration config);
    }

}
