using System;
using System.Collections.Generic;
using System.IO;

namespace Lorralor.Assemble.Model.Serializer
{
    /// <summary>
    /// A growable memory stream that keeps its bytes in blocks of BlockSize instead of one array,
    /// so large schemas and packs need no large contiguous allocation until ToArray.
    /// </summary>
    public class MemoryTributary : Stream
    {
        public const int BlockSize = 65536;

        private readonly List<byte[]> _blocks = new List<byte[]>();
        private long _length;
        private long _position;

        public MemoryTributary()
        {
        }

        /// <summary>
        /// Starts with a copy of the bytes, positioned at the beginning.
        /// </summary>
        public MemoryTributary(byte[] source)
        {
            Write(source, 0, source.Length);
            _position = 0;
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => true;

        public override long Length => _length;

        public override long Position
        {
            get { return _position; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                _position = value;
            }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (read < count && _position < _length)
            {
                int inBlock = (int)(_position % BlockSize);
                int n = (int)Math.Min(Math.Min(count - read, BlockSize - inBlock), _length - _position);
                Buffer.BlockCopy(_blocks[(int)(_position / BlockSize)], inBlock, buffer, offset + read, n);
                read += n;
                _position += n;
            }
            return read;
        }

        public override int ReadByte()
        {
            if (_position >= _length) return -1;
            byte b = _blocks[(int)(_position / BlockSize)][_position % BlockSize];
            _position++;
            return b;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            EnsureCapacity(_position + count);
            int written = 0;
            while (written < count)
            {
                int inBlock = (int)(_position % BlockSize);
                int n = Math.Min(count - written, BlockSize - inBlock);
                Buffer.BlockCopy(buffer, offset + written, _blocks[(int)(_position / BlockSize)], inBlock, n);
                written += n;
                _position += n;
            }
            if (_position > _length) _length = _position;
        }

        public override void WriteByte(byte value)
        {
            EnsureCapacity(_position + 1);
            _blocks[(int)(_position / BlockSize)][_position % BlockSize] = value;
            _position++;
            if (_position > _length) _length = _position;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Current:
                    offset += _position;
                    break;
                case SeekOrigin.End:
                    offset += _length;
                    break;
            }
            Position = offset;
            return _position;
        }

        /// <summary>
        /// Bytes beyond the old length read as zero after growing.
        /// </summary>
        public override void SetLength(long value)
        {
            if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
            if (value < _length)
            {
                int keep = (int)((value + BlockSize - 1) / BlockSize);
                _blocks.RemoveRange(keep, _blocks.Count - keep);
                int inBlock = (int)(value % BlockSize);
                if (inBlock != 0) Array.Clear(_blocks[keep - 1], inBlock, BlockSize - inBlock);
            }
            EnsureCapacity(value);
            _length = value;
            if (_position > _length) _position = _length;
        }

        public byte[] ToArray()
        {
            byte[] result = new byte[_length];
            for (long done = 0; done < _length; done += BlockSize)
            {
                Buffer.BlockCopy(_blocks[(int)(done / BlockSize)], 0, result, (int)done, (int)Math.Min(BlockSize, _length - done));
            }
            return result;
        }

        private void EnsureCapacity(long length)
        {
            while ((long)_blocks.Count * BlockSize < length)
            {
                _blocks.Add(new byte[BlockSize]);
            }
        }
    }
}
