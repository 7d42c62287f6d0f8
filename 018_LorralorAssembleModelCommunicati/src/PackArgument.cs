using System;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// A received pack handed to the worker that stores it, with the sender's address and control
    /// system.
    /// </summary>
    public class PackArgument<T>
    {
        private readonly T pack;
        private readonly string remoteAddress;
        private readonly Guid csGuid;

        public PackArgument(T pack, string remoteAddress, Guid csGuid)
        {
            this.pack = pack;
            this.remoteAddress = remoteAddress;
            this.csGuid = csGuid;
        }

        public T GetPack()
        {
            return pack;
        }

        public string GetRemoteAddress()
        {
            return remoteAddress;
        }

        public Guid GetCsGuid()
        {
            return csGuid;
        }
    }
}
