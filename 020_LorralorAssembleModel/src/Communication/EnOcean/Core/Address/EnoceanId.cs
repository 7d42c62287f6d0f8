/*
 * Wraps a four-byte radio address as a value object, built either from a slice of a received byte
 * array or from a 32-bit integer, and converted back the same two ways. Equality and hashing
 * compare the byte contents through the ByteArray helpers, so two separately built instances
 * holding the same bytes act as the same key in a dictionary or set.
 */
using System;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Address
{
    public class EnoceanId
    {

        /// <summary>
        /// Holds the very array passed to the constructor; ToBytes hands out this same reference.
        /// </summary>
        private byte[] id;

        public static EnoceanId MultiCast = FromUint(0xffffffff);
        public static EnoceanId Empty     = FromUint(0x00000000);

        public EnoceanId(byte[] from)
        {
            this.id = from;
        }

        public static EnoceanId FromByteArray(byte[] array, int startPos)
        {
            // Copies exactly four bytes starting at startPos, so the caller must make sure
            // startPos + 3 lies inside the array; because of the copy, later reuse of the source
            // buffer does not change this id.
            return new EnoceanId(new byte[] {array[startPos], array[startPos + 1], array[startPos + 2], array[startPos + 3],});
        }

        public static EnoceanId FromUint(uint idInt)
        {
            return new EnoceanId(ByteArray.FromUint(idInt));
        }

        public UInt32 ToUint()
        {
            return ByteArray.GetUint(this.id, 0);
        }

        // -------------------------------------------------------------------------
        public virtual byte[] ToBytes()
        {
            return id;
        }

        // -------------------------------------------------------------------------
        public override string ToString()
        {
            // Each byte is printed in hexadecimal with no fixed width, so a byte below 0x10 yields
            // a single character.
            return string.Format("{0:X}{1:X}{2:X}{3:X}", id[0], id[1], id[2], id[3]);
        }

        // -------------------------------------------------------------------------
        public override int GetHashCode()
        {
            int prime  = 31;
            int result = 1;
            result = prime * result + ByteArray.GetHashCode(id);
            return result;
        }

        // -------------------------------------------------------------------------
        public override bool Equals(Object obj)
        {
            if (this == obj) return true;
            if (obj == null) return false;
            if (GetType() != obj.GetType()) return false;
            EnoceanId other = (EnoceanId) obj;
            if (!ByteArray.GetEquals(id, other.id)) return false;
            return true;
        }

    }
}
