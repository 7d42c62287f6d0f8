/*
 * Disposable positional byte access: read a byte out, write one passed by ref.
 */
using Lorralor.Assemble.Licensing.AnlagenGenerator;
using System;
using System.Runtime.CompilerServices;

internal interface IByteStream : IDisposable
{
    void TryReadByte(int position, out byte value);

    void WriteByte(int position, ref byte value);
}
