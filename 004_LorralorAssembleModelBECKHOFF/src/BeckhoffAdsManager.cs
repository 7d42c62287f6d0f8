/*
 * Wraps one ADS client connection to a device named by an AMS Net ID, and registers a route for it
 * with the shared static router before connecting. Read and Write move raw byte buffers by index
 * group and offset, and share a lock with Disconnect so a transfer cannot overlap teardown.
 */
using System;
using TwinCAT.Ads;

namespace Lorralor.Assemble.Model.BECKHOFF
{
    public class BeckhoffAdsManager : IDisposable
    {
        private AdsClient _adsClient;
        private AmsNetId _netID;
        private bool _isConnected;
        private string _name;
        private Object _lockObject = new Object();
        private string _ip = string.Empty;
        private int _port = 300;

        public BeckhoffAdsManager()
        {

        }

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
        }
        public string ClientAmsNetID
        {
            get
            {
                if (_netID != null)
                {
                    return _netID.ToString();
                }
                return string.Empty;
            }
        }
        public void Connect(string name, string amsNetId, int port)
        {
            _name = name;
            // The route, target and port are fixed on the first Connect; later calls reconnect to
            // the same AMS Net ID and port and ignore the new arguments.
            if (_netID == null)
            {
                _port = port;
                this._netID = new AmsNetId(amsNetId);
                this._ip = string.Join(".", amsNetId.Split('.'), 0, 4);
                BeckhoffAdsRouter.AddRoute(new TwinCAT.Ads.TcpRouter.Route(name, _netID, this._ip), this);
            }
            // Any earlier client is released before a new one is made, so a reconnect does not
            // leave an old connection open.
            DisposeAdsClient();
            _adsClient = new AdsClient();
            _adsClient.Connect(_netID, _port);
            _isConnected = true;
        }

        public void Disconnect()
        {
            lock (_lockObject)
            {
                DisposeAdsClient();
                _isConnected = false;
            }
        }

        private void DisposeAdsClient()
        {
            if (_adsClient != null)
            {
                if (_adsClient.IsConnected == true)
                    _adsClient.Disconnect();
                if (_adsClient.IsDisposed == false)
                    _adsClient.Dispose();
            }
            _adsClient = null;
        }

        public void Dispose()
        {
            Disconnect();
        }

        public void Read(uint indexgroup, uint indexoffset, byte[] buffer)
        {
            lock (_lockObject)
            {
                // With no client (never connected, or disconnected), the buffer is left untouched
                // and no error is raised.
                if (_adsClient != null)
                    _adsClient.Read(indexgroup, indexoffset, buffer.AsMemory());
            }
        }

        public void Write(uint indexgroup, uint indexoffset, byte[] buffer)
        {
            lock (_lockObject)
            {
                ReadOnlyMemory<byte> data = buffer.AsMemory();
                // As with Read, a write without a client is dropped silently.
                if (_adsClient != null)
                    _adsClient.Write(indexgroup, indexoffset, data);
            }
        }
    }
}
