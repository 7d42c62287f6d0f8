using System;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Controllers.Tlc59711
{
    /// <summary>
    /// Represents a connection to one or more devices using a TLC59711 IC.
    /// </summary>
    public interface ITlc59711Connection : IDisposable
    {
        /// <summary>
        /// Updates all devices in the collection.
        /// </summary>
        void Update();

        /// <summary>
        /// Gets the devices in the collection.
        /// </summary>
        ITlc59711Cluster Devices { get; }
    }
}
