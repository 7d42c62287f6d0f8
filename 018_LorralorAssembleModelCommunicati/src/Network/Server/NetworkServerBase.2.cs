/*
 * Exposes the server's three worker pools (client acceptors, connectors and listeners) as
 * read-only sequences, each a lazy iterator over the matching pool's Workers.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Lorralor.Assemble.Model.Communication.Network.Common.Entities;
using Lorralor.Assemble.Model.Communication.Network.Control;
using Lorralor.Assemble.Model.Communication.Network.Server.Entities;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.Model.WorkersPointsNotes.CPointProcessors;
using Lorralor.Core;
using Timer = System.Timers.Timer;

namespace Lorralor.Assemble.Model.Communication.Network.Server
{
    public partial class NetworkServerBase
    {

        public IEnumerable<NetworkServerClientAccepter> GetClientAcceptors
        {
            // Runs only when the caller enumerates, so each pass reads the pool's Workers at that
            // moment rather than at property access.
            get
            {
                foreach (NetworkServerClientAccepter worker in _workerAcceptors.Workers)
                    yield return worker;
            }
        }

        public IEnumerable<NetworkServerClientConnecter> GetClientConnectors
        {
            // Yields connectors lazily, as the acceptor getter does; callers cannot add or remove
            // workers through this sequence.
            get
            {
                foreach (NetworkServerClientConnecter worker in _workerConnectors.Workers)
                    yield return worker;
            }
        }

        public IEnumerable<NetworkServerClientListener> GetClientListeners
        {
            // Each enumeration starts a fresh pass over _workerListener's Workers.
            get
            {
                foreach (NetworkServerClientListener worker in _workerListener.Workers)
                    yield return worker;
            }
        }
    }
}
