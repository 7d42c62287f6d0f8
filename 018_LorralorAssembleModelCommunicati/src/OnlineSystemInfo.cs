using System;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// A control system the portal has heard from: where from, when last, and whether it counts as
    /// online.
    /// </summary>
    public class OnlineSystemInfo
    {
        private bool isOnline;

        public OnlineSystemInfo(string name, string remoteAddress)
        {
            Name = name;
            RemoteAddress = remoteAddress;
            LastSeen = DateTime.Now;
        }

        public string Name { get; }

        public string RemoteAddress { get; }

        public DateTime LastSeen { get; set; }

        public bool IsOnline()
        {
            return isOnline;
        }

        public void SetOnline(bool online)
        {
            isOnline = online;
        }
    }
}
