using System;
using System.Text;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Codesys;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.CodesysNetVars
{
    /// <summary>
    /// CODESYS network variables: one variable list, identified by its COB-ID, travels as one UDP
    /// telegram. The 20-byte header ("\0-S3", ID, index = COB-ID, subindex, item count, length,
    /// counter, flags, checksum) is followed by the values in list order, little-endian and
    /// packed; a STRING(n) takes n+1 bytes. Values are scaled by the item's divisor.
    /// </summary>
    public class SRCodesysNetVars
    {
        protected const string PDO_SIG = "{ PDO=\"";
        protected const string WIN_CONFIG_SIG = " [WINDOW_CONFIG]";
        protected const string WIN_RANGE_SIG = " [WINDOW_RANGE]";
        public const int HeaderLength = 20;
        private static readonly byte[] Identity = { 0, (byte)'-', (byte)'S', (byte)'3' };

        public ushort CobID = 1;
        private ushort _counter;

        public SRCodesysNetVars()
        {
        }

        public static int GetSize(CodesysPortConfigItem item)
        {
            switch (item.DataType)
            {
                case CodesysDataTypes.Word:
                case CodesysDataTypes.Int:
                case CodesysDataTypes.Uint:
                    return 2;
                case CodesysDataTypes.Dword:
                case CodesysDataTypes.Dint:
                case CodesysDataTypes.Udint:
                case CodesysDataTypes.Real:
                    return 4;
                case CodesysDataTypes.Lreal:
                    return 8;
                case CodesysDataTypes.String:
                    return item.FieldLength + 1;
                default:
                    return 1;
            }
        }

        public byte[] Encode(CodesysPortConfigItem[] items, DoubleN[] values)
        {
            int length = HeaderLength;
            foreach (CodesysPortConfigItem item in items)
                length += GetSize(item);
            byte[] telegram = new byte[length];
            Array.Copy(Identity, telegram, 4);
            BitConverter.GetBytes(CobID).CopyTo(telegram, 8);
            BitConverter.GetBytes((ushort)items.Length).CopyTo(telegram, 12);
            BitConverter.GetBytes((ushort)length).CopyTo(telegram, 14);
            BitConverter.GetBytes(++_counter).CopyTo(telegram, 16);
            int pos = HeaderLength;
            for (int i = 0; i < items.Length; i++)
            {
                CodesysPortConfigItem item = items[i];
                DoubleN value = values[i];
                double raw = value.HasValue && !value.IsString ? value.Value * (item.Divisor == 0 ? 1 : item.Divisor) : 0;
                byte[] bytes;
                switch (item.DataType)
                {
                    case CodesysDataTypes.Bool: bytes = new[] { (byte)(raw > 0 ? 1 : 0) }; break;
                    case CodesysDataTypes.Sint: bytes = new[] { (byte)(sbyte)raw }; break;
                    case CodesysDataTypes.Byte:
                    case CodesysDataTypes.Usint: bytes = new[] { (byte)raw }; break;
                    case CodesysDataTypes.Int: bytes = BitConverter.GetBytes((short)raw); break;
                    case CodesysDataTypes.Word:
                    case CodesysDataTypes.Uint: bytes = BitConverter.GetBytes((ushort)raw); break;
                    case CodesysDataTypes.Dint: bytes = BitConverter.GetBytes((int)raw); break;
                    case CodesysDataTypes.Dword:
                    case CodesysDataTypes.Udint: bytes = BitConverter.GetBytes((uint)raw); break;
                    case CodesysDataTypes.Real: bytes = BitConverter.GetBytes((float)raw); break;
                    case CodesysDataTypes.Lreal: bytes = BitConverter.GetBytes(raw); break;
                    default: bytes = Encoding.ASCII.GetBytes(value.HasValue ? value.ToString() : string.Empty); break;
                }
                Array.Copy(bytes, 0, telegram, pos, Math.Min(bytes.Length, GetSize(item) - (item.DataType == CodesysDataTypes.String ? 1 : 0)));
                pos += GetSize(item);
            }
            return telegram;
        }

        /// <summary>
        /// The values of a telegram of this list, or null when it is another list's or too short.
        /// </summary>
        public DoubleN[] Decode(byte[] telegram, CodesysPortConfigItem[] items)
        {
            if (telegram.Length < HeaderLength || telegram[1] != Identity[1] || telegram[2] != Identity[2] || telegram[3] != Identity[3]
                || BitConverter.ToUInt16(telegram, 8) != CobID)
                return null;
            DoubleN[] values = new DoubleN[items.Length];
            int pos = HeaderLength;
            for (int i = 0; i < items.Length; i++)
            {
                CodesysPortConfigItem item = items[i];
                if (pos + GetSize(item) > telegram.Length)
                    return null;
                double raw;
                switch (item.DataType)
                {
                    case CodesysDataTypes.Bool: raw = telegram[pos] != 0 ? 1 : 0; break;
                    case CodesysDataTypes.Sint: raw = (sbyte)telegram[pos]; break;
                    case CodesysDataTypes.Byte:
                    case CodesysDataTypes.Usint: raw = telegram[pos]; break;
                    case CodesysDataTypes.Int: raw = BitConverter.ToInt16(telegram, pos); break;
                    case CodesysDataTypes.Word:
                    case CodesysDataTypes.Uint: raw = BitConverter.ToUInt16(telegram, pos); break;
                    case CodesysDataTypes.Dint: raw = BitConverter.ToInt32(telegram, pos); break;
                    case CodesysDataTypes.Dword:
                    case CodesysDataTypes.Udint: raw = BitConverter.ToUInt32(telegram, pos); break;
                    case CodesysDataTypes.Real: raw = BitConverter.ToSingle(telegram, pos); break;
                    case CodesysDataTypes.Lreal: raw = BitConverter.ToDouble(telegram, pos); break;
                    default:
                        values[i] = new DoubleN(Encoding.ASCII.GetString(telegram, pos, GetSize(item) - 1).TrimEnd('\0'));
                        pos += GetSize(item);
                        continue;
                }
                values[i] = raw / (item.Divisor == 0 ? 1 : item.Divisor);
                pos += GetSize(item);
            }
            return values;
        }
    }
}
