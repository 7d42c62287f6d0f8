using System;


namespace Lorralor.Core.Services.Communication
{
    /// <summary>
    /// Disposable, so owners should dispose the port when finished with the connection.
    /// </summary>
    public interface IComPort : IDisposable
    {
        /// <summary>
        /// To connect.
        /// </summary>
        /// <param name="oConnectInfo">Object attribute in which connection will be done.</param>
        /// <returns>Indication of success.</returns>
        bool Connect(object oConnectInfo);
        /// <summary>
        /// To re-connect.
        /// </summary>
        /// <returns>Indication of success.</returns>
        bool ReConnect();
        /// <summary>
        /// To dis-connect form the port
        /// </summary>
        void Disconnect(); 
        /// <summary>
        /// Get protocol's interface.
        /// </summary>
        /// <returns>protocol's interface.</returns>
        object GetProtocolProvider();
    }
}
