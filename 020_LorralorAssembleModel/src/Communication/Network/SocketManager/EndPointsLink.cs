/*
 * Pairs a local and a remote IPEndPoint and converts them to and from the text form
 * "local<=>remote", where each side is written as "address:port". ToString writes that form and
 * the string constructor reads it back. Clone builds a new link over the same two endpoint
 * objects.
 */
using System;
using System.Net;

namespace Lorralor.Assemble.Model.Communication.Network.SocketManager
{

    public class EndPointsLink : ICloneable
    {
        #region ENDPOINTS
        private IPEndPoint localEndPoint  = null;
        private IPEndPoint remoteEndPoint = null;
        #endregion

        public EndPointsLink(IPEndPoint local, IPEndPoint remote)
        {
            localEndPoint  = local;
            remoteEndPoint = remote;
        }

        public EndPointsLink(string endPointsLinkInString)
        {
            try
            {
                string[] strEndPoints = endPointsLinkInString.Split(new string[] { "<=>" }, StringSplitOptions.None);
                string[] strLocalEndPoint = strEndPoints[0].Split(':');
                string[] strRemoteEndPoint = strEndPoints[1].Split(':');
                localEndPoint = new IPEndPoint(IPAddress.Parse(strLocalEndPoint[0]), Convert.ToInt32(strLocalEndPoint[1]));
                remoteEndPoint = new IPEndPoint(IPAddress.Parse(strRemoteEndPoint[0]), Convert.ToInt32(strRemoteEndPoint[1]));
            }
            catch
            {
                // Every failure becomes this one generic Exception and the original cause is
                // dropped: null input, a missing "<=>" (index out of range), an unparsable address
                // or a non-numeric port.
                throw new Exception("Wrong input 'endPointsLinkInString'");
            }
        }

        #region PROPERTIES
        public IPEndPoint LocalEndPoint
        {
            get { return localEndPoint; }
            set { localEndPoint = value; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return remoteEndPoint; }
            set { remoteEndPoint = value; }
        }
        #endregion

        public override string ToString()
        {
            string localEndPointString  = "";
            string remoteEndPointString = "";

            if (localEndPoint != null)
            {
                localEndPointString = localEndPoint.ToString();
            }

            if (remoteEndPoint != null)
            {
                remoteEndPointString = remoteEndPoint.ToString();
            }

            return localEndPointString + "<=>" + remoteEndPointString;
        }

        #region ICloneable
        public object Clone()
        {
            // IPEndPoint is a reference type, so the clone and the original share the same
            // endpoint instances.
            return new EndPointsLink(localEndPoint, remoteEndPoint);
        }
        #endregion
    }
}
