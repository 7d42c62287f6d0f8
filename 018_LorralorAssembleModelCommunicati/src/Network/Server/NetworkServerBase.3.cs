/*
 * Exposes the workers of the accepter, connecter and listener pools as typed sequences, casting
 * each worker only when enumeration reaches it.
 */
using System.Collections.Generic;


namespace Lorralor.Assemble.Model.Communication.Network.Server
{

    public partial class NetworkServerBase
    {
        /// <summary>
        /// The explicit cast throws InvalidCastException if a pool holds a worker of another type,
        /// and this happens only when enumeration reaches that worker, not when the property is
        /// read.
        /// </summary>
        private IEnumerable<NetworkServerClientAccepter> ClientAccepters
        {
            get
            {
                foreach (var worker in accepterPool.Workers)
                    yield return (NetworkServerClientAccepter)worker;
            }
        }

        private IEnumerable<NetworkServerClientConnecter> ClientConnecters
        {
            get
            {
                foreach (var worker in connecterPool.Workers)
                    yield return (NetworkServerClientConnecter)worker;
            }
        }

        private IEnumerable<NetworkServerClientListener> ClientListeners
        {
            get
            {
                foreach (var worker in listenerPool.Workers)
                    yield return (NetworkServerClientListener)worker;
            }
        }
    }
}
