/*
 * Builds DALI command frames and converts values between percent and DALI level, and between port
 * addresses and DALI addresses. Create sets DaliHigh from the protocol and packs the selector bits
 * and the address into DaliMid. It then sets DaliLow to a converted level, a command code, or a
 * command code plus an offset. The address helpers shift addresses by fixed offsets that depend on
 * the port's configured type.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.Dali
{
    using Ports.Wago;

    public static class DaliCommandGenerator
    {
        /// <summary>
        /// Logarithmic percent-to-level curve. For example, 100 gives Log10(1000) = 3, times 84.33
        /// is 253, plus 1 is 254.
        /// </summary>
        public static byte GetDaliValue(byte valuePercent)
        {
            return (byte)((Math.Log10(valuePercent*10)*84.33333333333333)+1);
        }
        /// <summary>
        /// Logarithmic level-to-percent curve, the reverse of the one in GetDaliValue without its
        /// +1. For example, 253 / 84.33 = 3, and 10^3 / 10 = 100.
        /// </summary>
        public static byte GetPercentageValue(byte valueDali)
        {
            return (byte)(Math.Pow(10, (valueDali / 84.33333333333333)) / 10);
        }

        public static DaliCommand Create(DaliProtocolTypes protocol, DaliCommandNumber commandType, DaliPortType type, byte address)
        {
            return Create(protocol, commandType, type, address, 0);
        }

        /// <summary>
        /// The port's ConfigType is read as a DaliPortType. Broadcast always becomes 255. Actor and
        /// Individual subtract 2, Group subtracts 66 and Scene subtracts 82, so M address 66 maps
        /// to group 0. Any other type returns the address unchanged.
        /// </summary>
        public static byte GetDaliAdressFromMAdress(BasicPortBaseMfc port, byte address)
        {
            switch ((DaliPortType)port.ConfigType)
            {
                case DaliPortType.Broadcast:
                    address = 255;
                    break;

                case DaliPortType.Actor:
                case DaliPortType.Individual:
                    address -= 2;
                    break;

                case DaliPortType.Group:
                    address -= 66;
                    break;

                case DaliPortType.Scene:
                    address -= 82;
                    break;

            }

            return address;

        }

        /// <summary>
        /// Reverses the Actor/Individual offset of GetDaliAdressFromMAdress: DALI address 0 becomes
        /// M address 2.
        /// </summary>
        public static byte GetMAdressFromDaliActorAdress(byte address)
        {
            return (byte)(address + 2);
        }
        /// <summary>
        /// DaliMid bit 0 comes from the command selector and bit 7 from the port type. Bits 1 to 6
        /// take address bits 0 to 5, so only the low six bits of the address are used. DaliLow
        /// depends on the command type.
        /// </summary>
        public static DaliCommand Create(DaliProtocolTypes protocol, DaliCommandNumber commandType, DaliPortType type, byte address, byte valuePercent)
        {
            var c = new DaliCommand();
            c.ProtocolType = protocol;
            if (protocol == DaliProtocolTypes.eDALI25Bit)
            {
                c.DaliHigh = 4;
            }
            else
            {
                c.DaliHigh = 0;
            }

            c.DaliMid = Bits.SetBit(c.DaliMid, 0, GetMxType(commandType));
            c.DaliMid = Bits.SetBit(c.DaliMid, 7, GetMxType(type));

            for (int i = 0; i < 6; i++)
            {
                // Address bit i goes to DaliMid bit i+1. For example, address 5 (binary 101) sets
                // DaliMid bits 1 and 3.
                bool bitValue = Bits.IsBitSet(address, i);
                c.DaliMid = Bits.SetBit(c.DaliMid, i + 1, bitValue);
            }
            // Computed for every command, but only DirectArcPower uses the level.
            var daliPercentValue = GetDaliValue(valuePercent);
            switch (commandType)
            {
                case DaliCommandNumber.DirectArcPower:
                    c.DaliLow = daliPercentValue;
                    break;
                case DaliCommandNumber.Off:
                case DaliCommandNumber.Up:
                case DaliCommandNumber.Down:
                case DaliCommandNumber.StepUp:
                case DaliCommandNumber.StepDown:
                case DaliCommandNumber.RecallMaxLevel:
                case DaliCommandNumber.StepDownAndOff:
                case DaliCommandNumber.OnAndStepUp:
                case DaliCommandNumber.QueryStatus:
                case DaliCommandNumber.QueryLampFailure:
                case DaliCommandNumber.QueryActualLevel:

                    c.DaliLow = (byte)commandType;
                    break;

                case DaliCommandNumber.AddToGroup0:
                case DaliCommandNumber.RemoveFromGroup0:
                    // For group commands, valuePercent serves as the group index: AddToGroup0 plus
                    // 3 gives the code for group 3.
                    c.DaliLow = (byte)((ushort)commandType+(ushort)valuePercent);
                    break;

                case DaliCommandNumber.GoToScene0:
                    // Overwrites the selector and address bits built above with 255. The scene
                    // number, taken from address, is added to the GoToScene0 code in DaliLow.
                    c.DaliMid = 255;
                    c.DaliLow = (byte)((ushort) commandType + (ushort) address);
                    break;

                default:

                    c.DaliLow = (byte)commandType;
                    break;

            }
            return c;
        }

        /// <summary>
        /// Broadcast, Group and Scene set DaliMid bit 7. Actor, Individual and any unlisted type
        /// leave it clear.
        /// </summary>
        private static bool GetMxType(DaliPortType v)
        {
            switch (v)
            {
                case DaliPortType.Broadcast:
                case DaliPortType.Group:
                case DaliPortType.Scene:
                    return true;
                case DaliPortType.Actor:
                case DaliPortType.Individual:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Only DirectArcPower returns false. Every other command, listed or not, sets DaliMid bit
        /// 0.
        /// </summary>
        private static bool GetMxType(DaliCommandNumber v)
        {
            switch (v)
            {
                case DaliCommandNumber.DirectArcPower:
                    return false;
                case DaliCommandNumber.Off:
                case DaliCommandNumber.RecallMaxLevel:
                case DaliCommandNumber.QueryActualLevel:
                    return true;

                default:
                    return true;
            }
        }
    }
}
