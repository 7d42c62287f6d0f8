// Stands for TwinCAT.Ads 6.x AmsNetId: the six-octet address of an AMS device ("a.b.c.d.e.f").
using System;
using System.Linq;

namespace TwinCAT.Ads
{
    public class AmsNetId
    {
        private readonly byte[] _octets;

        public AmsNetId(string netId)
        {
            string[] parts = (netId ?? string.Empty).Split('.');
            if (parts.Length != 6)
                throw new FormatException("AmsNetId needs six octets: " + netId);
            _octets = parts.Select(byte.Parse).ToArray();
        }

        public override string ToString()
        {
            return string.Join(".", _octets);
        }
    }
}
