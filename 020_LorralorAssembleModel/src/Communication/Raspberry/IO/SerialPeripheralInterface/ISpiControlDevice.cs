using Lorralor.Assemble.Model.Communication.Raspberry.IO.Interop;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.SerialPeripheralInterface
{
    /// <summary>
    /// Represents a controllable SPI device.
    /// </summary>
    public interface ISpiControlDevice : IControlDevice
    {
        /// <summary>
        /// Controls the device.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="data">The data.</param>
        /// <returns>A value indicating success or an error code.</returns>
        int Control(uint request, ref SpiTransferControlStructure data);

        /// <summary>
        /// Controls the device.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="data">The data.</param>
        /// <returns>A value indicating success or an error code.</returns>
        int Control(uint request, SpiTransferControlStructure[] data);
    }
}
