/*
 * Exposes the server's three worker pools (accept, receive, listen) as lazy sequences, each typed
 * as its concrete worker class, since iterator bodies run only when the caller enumerates them.
 */
using System.Collections.Generic;
using Lorralor.Assemble.Model.Communication.DevelopmentUI;
using System.Timers;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Core;

namespace Lorralor.Assemble.Model.Communication.Network.Server
{
    public partial class NetworkServerBase
    {
        /// <summary> 列舉伺服器端所有正在工作的接收連線工人 </summary>
        public IEnumerable<NetworkServerClientAccepter> IterateAccepterWorkers()
        {
            foreach (NetworkServerClientAccepter Worker in acceptWorkers.Workers)//列舉伺服器端所有正在工作的連線者
                yield return Worker;
        }

        /// <summary>
        /// Yields every worker in the receive pool, typed as connecters.
        /// </summary>
        public IEnumerable<NetworkServerClientConnecter> IterateConnecterWorkers()
        {
            foreach (NetworkServerClientConnecter Worker in recvWorkers.Workers)
                yield return Worker;
        }


        /// <summary>
        /// Yields every worker in the listen pool, typed as listeners.
        /// </summary>
        public IEnumerable<NetworkServerClientListener> IterateListenerWorkers()
        {
            foreach (NetworkServerClientListener Worker in listenWorkers.Workers)
                yield return Worker;
        }
    }
}
