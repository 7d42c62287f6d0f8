/*
 * Holds the data and optional data bytes of an EVC frame, sized from its header, and reads and
 * checks them from a package reader. From reads the data, one checksum byte, then the optional
 * data. The payload is valid only if every read succeeds and the checksum matches.
 */
using System;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;
using Lorralor.Assemble.Model.Communication.EnOcean.utils;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class EVCPayload
    {
        private byte m_ChecksumRx;

        public EVCPayload(EVCHeader header)
        {
            Data = new byte[header.PayloadLength];
            OptionalData = new byte[header.OptionalDataLength];
        }

        public static EVCPayload From(EVCHeader header, IPackageReader connector)
        {
            EVCPayload evcPayload = new EVCPayload(header);
            try
            {
                bool b = connector.ReadBytes(evcPayload.Data, 0, evcPayload.Data.Length, 300);
                evcPayload.m_ChecksumRx = connector.ReadByte();
                bool isRead = true;
                if (header.OptionalDataLength > 0)
                {
                    isRead = connector.ReadBytes(evcPayload.OptionalData, 0, evcPayload.OptionalData.Length, 300);
                }

                evcPayload.IsValid = b && isRead && evcPayload.IsChecksumValid(header, connector.Trace);
            }
            catch (TimeoutException)
            {
                // On any exception the payload is returned with IsValid still false and its arrays
                // possibly part-filled.
                LogMfc.Debug("PayloadEVC的Exception,Timeout");
            }
            catch (Exception e)
            {
                LogMfc.Debug("PayloadEVC的Exception," + e.Message + "," + e.StackTrace);
            }

            return evcPayload;
        }

        public byte[] Data { get; private set; }

        public byte[] OptionalData { get; private set; }

        public bool IsValid { get; private set; }

        private bool IsChecksumValid(EVCHeader header, bool trace)
        {
            byte calculatedChecksumBytes = CalculateChecksum(header);
            if (calculatedChecksumBytes == m_ChecksumRx)
            {
                return true;
            }

            // Trace only decides whether a mismatch is logged; the result is the same either way.
            if (trace)
            {
                LogMfc.Debug("Checksum failed:Calc= " + calculatedChecksumBytes.ToString("X") + ",packet=" + ToString());
            }

            return false;
        }

        /// <summary>
        /// The receive checksum covers 0xA5, 0x5A, the address and the raw packet type. It then
        /// adds 0x01 for type 0x0F or the data length for 0xD1/0xD2, followed by the data bytes.
        /// The optional data is not included.
        /// </summary>
        private byte CalculateChecksum(EVCHeader header)
        {
            CRCEVC crc = new CRCEVC();
            crc.Update((byte)0xA5);
            crc.Update((byte)0x5A);
            crc.Update(header.Address);
            crc.Update(header.Packettype);
            if (header.Packettype == 0x0F)
            {
                crc.Update((byte)0x01);
            }
            else if (header.Packettype == 0xD2 || header.Packettype == 0xD1)
            {
                crc.Update(header.DataLength);
            }

            crc.Update(Data, 0, Data.Length);
            return crc.Value;
        }

        public override string ToString()
        {
            return "Payload[" + new ByteArray(Data)?.ToString();
        }

        public uint GetUInt(int ind)
        {
            return ByteArray.GetUint(Data, ind);
        }

        public short GetShort(int ind)
        {
            return ByteArray.GetShort(Data, ind);
        }
    }
}
