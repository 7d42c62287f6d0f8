/*
 * Describes the header of an EVC frame and works out, from the packet type, the lengths of the
 * payload, its data part and the optional data. From reads a header from a package reader and
 * always returns an instance. It marks the header invalid on unknown types or read errors. The
 * resulting lengths size the buffers that EVCPayload reads next. Packettype holds the raw byte;
 * PacketType maps it onto EVCPacketTypes and turns any unlisted byte into UNKNOWN.
 */
using System;
using System.Text;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class EVCHeader
    {
        /// <summary>
        /// Sync pair that starts every outgoing frame; EVCPayload also feeds it first into the
        /// receive checksum.
        /// </summary>
        public const int SYNC_EVC1 = 0xA5;
        public const int SYNC_EVC2 = 0x5A;
        /// <summary>
        /// Opens the optional destination block that EVCPacket appends after the main frame.
        /// </summary>
        public const int OPTI_EVC1 = 0xB5;
        public const int OPTI_EVC2 = 0x5B;

        /// <summary>
        /// Packettype is assigned before the branches because PacketType reads it. The argument is
        /// the data length for variable-length types and a mode flag for TEACHIN; for the other
        /// types it is only stored.
        /// </summary>
        public EVCHeader(byte packetType, byte address, byte argument)
        {
            Packettype = packetType;
            Address = address;
            Argument = argument;

            // Variable-length types take their data length from the argument within a 19-byte
            // payload. The check argument <= 14 leaves the last five payload bytes for sender ID
            // and status, so an argument of 15 marks the header invalid.
            if (PacketType == EVCPacketTypes.EVC_MSC || PacketType == EVCPacketTypes.EVC_VLD)
            {
                DataLength = argument;
                PayloadLength = 19;
                OptionalDataLength = 10;
                IsValid = argument <= PayloadLength - 5;
            }
            else
            {
                // Each remaining type gets a 9-byte payload unless its branch overrides it, as
                // TEACHEDIN, TEACHIN and UTI do.
                PayloadLength = 9;
                if (PacketType == EVCPacketTypes.EVC_1BS || PacketType == EVCPacketTypes.EVC_RPS)
                {
                    DataLength = 1;
                    OptionalDataLength = 10;
                    IsValid = true;
                }
                else if (PacketType == EVCPacketTypes.EVC_4BS)
                {
                    DataLength = 4;
                    OptionalDataLength = 10;
                    IsValid = true;
                }
                else if (PacketType == EVCPacketTypes.EVC_RESPONSE || PacketType == EVCPacketTypes.EVC_RESPON58)
                {
                    DataLength = 1;
                    OptionalDataLength = 0;
                    IsValid = true;
                }
                else if (PacketType == EVCPacketTypes.EVC_SMACK)
                {
                    DataLength = 0;
                    OptionalDataLength = 0;
                    IsValid = true;
                }
                else if (PacketType == EVCPacketTypes.EVC_TEACHEDIN)
                {
                    PayloadLength = 8;
                    DataLength = 4;
                    OptionalDataLength = 0;
                    IsValid = true;
                }
                else if (PacketType == EVCPacketTypes.EVC_4BS_ALT)
                {
                    DataLength = 4;
                    OptionalDataLength = 10;
                    IsValid = true;
                }
                else if (PacketType == EVCPacketTypes.EVC_TEACHIN)
                {
                    PayloadLength = 8;
                    DataLength = 3;
                    IsValid = true;

                    // A zero argument means ten optional bytes follow; any other value means none.
                    if (argument == 0)
                    {
                        OptionalDataLength = 10;
                    }
                    else
                    {
                        OptionalDataLength = 0;
                    }
                }
                else if (PacketType == EVCPacketTypes.EVC_UTI)
                {
                    DataLength = 7;
                    OptionalDataLength = 10;
                    PayloadLength = 12;
                    IsValid = true;
                }
                else
                {
                    OptionalDataLength = 0;
                    // Raw byte 0x45 is rewritten to the EVC_RESPONSE type with two data bytes, so
                    // later reads of Packettype return that type's byte instead of 0x45.
                    if (packetType == 0x45)
                    {
                        PacketType = EVCPacketTypes.EVC_RESPONSE;
                        DataLength = 2;
                    }
                    else
                    {
                        DataLength = 0;
                        IsValid = false;
                    }
                }
            }
        }

        public byte Address { get; private set; }

        public byte DataLength { get; private set; }

        public int PayloadLength { get; private set; }

        public int OptionalDataLength { get; private set; }

        public byte Argument { get; private set; }

        public byte Packettype { get; set; }

        public EVCPacketTypes PacketType
        {
            get
            {
                if (Enum.IsDefined(typeof(EVCPacketTypes), Packettype))
                {
                    return (EVCPacketTypes)Packettype;
                }

                return EVCPacketTypes.UNKNOWN;
            }
            set
            {
                Packettype = (byte)value;
            }
        }

        public bool IsValid { get; private set; }

        /// <summary>
        /// Reads the address byte first, then the type. Types 0xD1, 0xD2, 0x0F, 0xFF and 0x6C carry
        /// one more byte, used as the argument; all other types get argument 0.
        /// </summary>
        public static EVCHeader From(IPackageReader connector)
        {
            EVCHeader header;
            byte address = 0;
            byte d = 0;
            byte packetType = 0;
            try
            {
                address = connector.ReadByte();
                packetType = connector.ReadByte();
                if (packetType == 0xD1 || packetType == 0xD2)
                {
                    d = connector.ReadByte();
                }
                else if (packetType == 0x0F || packetType == 0xFF || packetType == 0x6C)
                {
                    d = connector.ReadByte();
                }

                header = new EVCHeader(packetType, address, d);
                // For an invalid header, the following bytes are read into a throwaway 128-byte
                // buffer, so the rest of the unknown frame is dropped before the next header read.
                if (!header.IsValid)
                {
                    LogMfc.Debug("UNKNOWN PacketType=" + packetType.ToString("X"));
                    byte[] emptyBuffer = new byte[128];
                    connector.ReadBytes(emptyBuffer, 0, 128, 1);
                }
            }
            catch (TimeoutException)
            {
                // On a timeout or any other failure, the header is rebuilt with type 0x00 and
                // whatever address and argument were read so far. It is then forced invalid so
                // ReadHeader reports failure, and no exception leaves this method.
                header = new EVCHeader(0x00, address, d);
                header.IsValid = false;
                LogMfc.Debug("Serial port timeout exception");
            }
            catch (Exception ioe)
            {
                header = new EVCHeader(0x00, address, d);
                header.IsValid = false;
                LogMfc.DebugExc("Can't read EVCHeader", ioe);
            }

            return header;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("");
            builder.Append("[");
            builder.Append(string.Format("Address={0}", Address));
            builder.Append(string.Format(",PacketType={0}({1})", Packettype, PacketType.ToString()));
            builder.Append(string.Format(",Argument={0}", Argument));
            builder.Append(string.Format(",PayloadLength={0},DataLength={1}", PayloadLength, DataLength));
            builder.Append(']');
            return builder.ToString();
        }
    }
}
