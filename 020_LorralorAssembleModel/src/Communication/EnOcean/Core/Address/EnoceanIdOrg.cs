/*
 * Pairs a radio address with a one-byte org value so the pair can serve as a lookup key. The hash
 * folds the org and the address bytes together, and equality needs both parts to match, leaving
 * the address comparison to the content-based Equals of the address.
 */
using System;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Address
{
    public class EnoceanIdOrg : IEquatable<EnoceanIdOrg>
    {

        private EnoceanId id;

        private byte org;

        public EnoceanIdOrg(EnoceanId id, byte org)
        {
            this.id  = id;
            this.org = org;
        }

        public EnoceanId Id { get { return id; } }

        public byte Org { get { return org; } }

        public override String ToString()
        {
            return id.ToString() + ", EEP: " + org.ToString("X");
        }

        public override int GetHashCode()
        {
            int     hash = org;
            byte[] i    = id.ToBytes();

            // Each address byte is added after shifting the running value left by six bits, so
            // neighbouring bytes overlap rather than sit in separate slots; with org 0xA5 and
            // bytes 01 02 03 04 the sum passes int range and, in the default unchecked context,
            // wraps to a negative hash.
            for (int cnt1 = 0; cnt1 < i.Length; cnt1++) hash = (hash << 6) + i[cnt1];
            return hash;
        }

        public override bool Equals(Object obj)
        {
            if (this == obj) return true;
            if (obj == null) return false;
            if (GetType() != obj.GetType()) return false;
            EnoceanIdOrg other = (EnoceanIdOrg) obj;
            if (other.org != org) return false;
            if (!other.id.Equals(id)) return false;
            return true;
        }

        public bool Equals(EnoceanIdOrg other)
        {
            // The object casts make these first two tests reference comparisons; unlike the object
            // overload, no runtime type check is done.
            if ((object) this == (object) other) return true;
            if ((object) other == null) return false;
            if (other.org   != org) return false;
            if (!other.id.Equals(id)) return false;
            return true;
        }

    }
}
