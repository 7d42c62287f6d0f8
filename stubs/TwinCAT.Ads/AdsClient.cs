// Stands for TwinCAT.Ads 6.x AdsClient. No PLC is reached and no socket is opened: each target (net ID and port)
// is a memory of this process, one byte array per index group, that writes fill and reads answer from.
using System;
using System.Collections.Generic;

namespace TwinCAT.Ads
{
    public class AdsClient : IDisposable
    {
        private static readonly Dictionary<string, Dictionary<uint, byte[]>> _devices = new Dictionary<string, Dictionary<uint, byte[]>>();
        private Dictionary<uint, byte[]> _memory;

        public bool IsConnected => _memory != null;

        public bool IsDisposed { get; private set; }

        public void Connect(AmsNetId netId, int port)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(AdsClient));
            string target = netId + ":" + port;
            lock (_devices)
            {
                if (!_devices.TryGetValue(target, out _memory))
                    _devices.Add(target, _memory = new Dictionary<uint, byte[]>());
            }
        }

        public void Disconnect()
        {
            _memory = null;
        }

        public void Dispose()
        {
            Disconnect();
            IsDisposed = true;
        }

        /// <summary>Fills the buffer from the memory; bytes never written read as 0.</summary>
        public int Read(uint indexGroup, uint indexOffset, Memory<byte> readBuffer)
        {
            Dictionary<uint, byte[]> memory = Memory();
            lock (memory)
            {
                readBuffer.Span.Clear();
                if (memory.TryGetValue(indexGroup, out byte[] area) && indexOffset < area.Length)
                    area.AsSpan((int)indexOffset, Math.Min(readBuffer.Length, area.Length - (int)indexOffset)).CopyTo(readBuffer.Span);
                return readBuffer.Length;
            }
        }

        public void Write(uint indexGroup, uint indexOffset, ReadOnlyMemory<byte> writeBuffer)
        {
            Dictionary<uint, byte[]> memory = Memory();
            lock (memory)
            {
                memory.TryGetValue(indexGroup, out byte[] area);
                int end = (int)indexOffset + writeBuffer.Length;
                if (area == null || area.Length < end)
                {
                    Array.Resize(ref area, end);
                    memory[indexGroup] = area;
                }
                writeBuffer.Span.CopyTo(area.AsSpan((int)indexOffset));
            }
        }

        private Dictionary<uint, byte[]> Memory()
        {
            return _memory ?? throw new InvalidOperationException("AdsClient is not connected.");
        }
    }
}
