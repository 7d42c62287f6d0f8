using System;
using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.SerialPeripheralInterface
{
    /// <summary>
    /// Represents an SPI transfer buffer collection.
    /// </summary>
    public interface ISpiTransferBufferCollection : IDisposable, System.Collections.Generic.IEnumerable<ISpiTransferBuffer>
    {
        /// <summary>
        /// Gets the length.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Gets the buffer at the specified index.
        /// </summary>
        /// <param name="index">The indexer.</param>
        /// <returns>The buffer at the specified index.</returns>
        ISpiTransferBuffer this[int index] { get; }

        /// <summary>
        /// Gets the buffer at the specified index.
        /// </summary>
        /// <param name="index">The indexer.</param>
        /// <returns>The buffer at the specified index.</returns>
        ISpiTransferBuffer Get(int index);
    }
}
