namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Interop
{
    /// <summary>
    /// Represents a controllable device.
    /// </summary>
    public interface IControlDevice : System.IDisposable
    {
        /// <summary>
        /// Controls the device.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="data">The data.</param>
        /// <returns>A value indicating success or an error code.</returns>
        int Control(uint request, ref uint data);

        /// <summary>
        /// Controls the device.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="data">The data.</param>
        /// <returns>A value indicating success or an error code.</returns>
        int Control(uint request, ref byte data);

        /// <summary>
        /// Controls the device.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="data">The data.</param>
        /// <returns>A value indicating success or an error code.</returns>
        int Control(uint request, System.IntPtr data);
    }
}
