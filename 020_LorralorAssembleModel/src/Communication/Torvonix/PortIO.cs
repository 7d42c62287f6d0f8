using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.Torvonix
{
    /// <summary>
    /// The per-port commands of the Futus RS485 modules, the port counterpart of ModulIO. Each
    /// command addresses the module and carries the port's channel (its MAddress unless the
    /// caller names one) as first parameter. The configuration codes, the configuration reads 80
    /// (inputs) and 96 (outputs) and the output configuration command 16 are those the driver
    /// passes. The module's codes for the other commands are not known; these are chosen, with
    /// outputs 16 above inputs as in 80/96: 0 sets an input's configuration, 1 an output's level
    /// in percent, 2 an analog output in hundredths of a volt, 17 an output's combination mode;
    /// 81..89 read an input's measurement, 97..99 an output's state, 101 the combination mode.
    /// Answers: 0x53, 0x00, module, command, the value (two bytes, high byte first; four for
    /// counters and resistances), then the checksum of ConnectRS485Base. Markers pass
    /// unchanged: -272 and -273 (no sensor, no input), -1 (output without result).
    /// </summary>
    public static class PortIO
    {
        public const int SetInputConfig = 0;
        public const int SetOutputLevel = 1;
        public const int SetOutputAnalog = 2;
        public const int SetKombi = 17;
        public const int GetTemperature = 81;
        public const int GetRadiation = 82;
        public const int GetFlowSwitch = 83;
        public const int GetImpulses = 84;
        public const int GetResistance = 85;
        public const int GetInput010V = 86;
        public const int GetInput420mA = 87;
        public const int GetInputPwm = 88;
        public const int GetFlowVolume = 89;
        public const int GetOutputLevel = 97;
        public const int GetOutput010V = 98;
        public const int GetOutputPwm = 99;
        public const int GetKombi = 101;

        /// <summary>
        /// Normaler Timeout
        /// </summary>
        public static int NormalTimeout = 200;

        #region configuration

        public static ResultInfo SetConfiguration(IConnectRS485 rs485Instance, BasicPortBaseMfc port, int config)
        {
            return SetConfiguration(rs485Instance, port, SetInputConfig, config, port.MAddress);
        }

        public static ResultInfo SetConfiguration(IConnectRS485 rs485Instance, BasicPortBaseMfc port, int config, ushort channel)
        {
            return SetConfiguration(rs485Instance, port, SetInputConfig, config, channel);
        }

        public static ResultInfo SetConfiguration(IConnectRS485 rs485Instance, BasicPortBaseMfc port, int command, int config, ushort channel)
        {
            byte[] answer = new byte[6];
            return rs485Instance.SendAndReceive(port, port.Trace, port.Modul.Address, command, channel, config, answer, 6, NormalTimeout, 90);
        }

        /// <summary>
        /// Reads the configuration code of the port (command 80 for inputs, 96 for outputs).
        /// </summary>
        public static ResultInfo GetConfiguration(IConnectRS485 rs485Instance, BasicPortBaseMfc port, int command, out int config)
        {
            config = -1;
            byte[] answer = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(port, port.Trace, port.Modul.Address, command, port.MAddress, 0, answer, 8, NormalTimeout, 90);
            if (rs.CanContinue)
                config = answer[4];
            return rs;
        }

        #endregion

        #region outputs

        /// <summary>
        /// The output's level in percent (0 to 100; a relay is off at 0 and on at 100).
        /// answerLength: bytes of the module's acknowledgement.
        /// </summary>
        public static ResultInfo SetValue(IConnectRS485 rs485Instance, BasicPortBaseMfc port, double value, int answerLength)
        {
            byte[] answer = new byte[answerLength];
            return rs485Instance.SendAndReceive(port, port.Trace, port.Modul.Address, SetOutputLevel, port.MAddress, (int)MathRange(value, 0, 100), answer, (ushort)answerLength, NormalTimeout, 90);
        }

        /// <summary>
        /// An analog output in volts (0 to 10), sent in hundredths of a volt.
        /// </summary>
        public static ResultInfo SetValueAnalog(IConnectRS485 rs485Instance, BasicPortBaseMfc port, double value, int answerLength)
        {
            int hundredths = (int)System.Math.Round(MathRange(value, 0, 10) * 100);
            byte[] answer = new byte[answerLength];
            return rs485Instance.SendAndReceive(port, port.Trace, port.Modul.Address, SetOutputAnalog, port.MAddress, hundredths >> 8, answer, (ushort)answerLength, NormalTimeout, 90, hundredths & 0xFF);
        }

        /// <summary>
        /// Mode 41 links the output with its partner output (kombiAddress), 40 with 0 frees it.
        /// </summary>
        public static ResultInfo SetKombiMode(IConnectRS485 rs485Instance, BasicPortBaseMfc port, int mode, int kombiAddress)
        {
            byte[] answer = new byte[6];
            return rs485Instance.SendAndReceive(port, port.Trace, port.Modul.Address, SetKombi, port.MAddress, mode, answer, 6, NormalTimeout, 90, kombiAddress);
        }

        public static ResultInfo GetKombiMode(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out int mode, out int kombiAddress)
        {
            mode = 0;
            kombiAddress = 0;
            byte[] answer = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(port, port.Trace, port.Modul.Address, GetKombi, port.MAddress, 0, answer, 8, NormalTimeout, 90);
            if (rs.CanContinue)
            {
                mode = answer[4];
                kombiAddress = answer[5];
            }
            return rs;
        }

        public static ResultInfo GetValueBaseAusgang(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            return GetValueBaseAusgang(rs485Instance, port, port.MAddress, out value);
        }

        /// <summary>
        /// The output's level in percent.
        /// </summary>
        public static ResultInfo GetValueBaseAusgang(IConnectRS485 rs485Instance, BasicPortBaseMfc port, ushort channel, out double value)
        {
            return GetSigned(rs485Instance, port, GetOutputLevel, channel, 1, out value);
        }

        public static ResultInfo GetValueAusgang_010V(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            return GetValueAusgang_010V(rs485Instance, port, port.MAddress, out value);
        }

        public static ResultInfo GetValueAusgang_010V(IConnectRS485 rs485Instance, BasicPortBaseMfc port, ushort channel, out double value)
        {
            return GetSigned(rs485Instance, port, GetOutput010V, channel, 100, out value);
        }

        public static ResultInfo GetValueAusgang_PWM(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            return GetSigned(rs485Instance, port, GetOutputPwm, port.MAddress, 1, out value);
        }

        #endregion

        #region inputs

        public static ResultInfo GetValueTemperatur(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            return GetValueTemperatur(rs485Instance, port, port.MAddress, out value);
        }

        /// <summary>
        /// Degrees Celsius, sent in tenths.
        /// </summary>
        public static ResultInfo GetValueTemperatur(IConnectRS485 rs485Instance, BasicPortBaseMfc port, ushort channel, out double value)
        {
            return GetSigned(rs485Instance, port, GetTemperature, channel, 10, out value);
        }

        /// <summary>
        /// Radiation in W/m².
        /// </summary>
        public static ResultInfo GetValueStrahlung(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            return GetSigned(rs485Instance, port, GetRadiation, port.MAddress, 1, out value);
        }

        public static ResultInfo GetValueStroemung(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            return GetValueStroemung(rs485Instance, port, port.MAddress, out value);
        }

        /// <summary>
        /// The flow switch: 0 or 100.
        /// </summary>
        public static ResultInfo GetValueStroemung(IConnectRS485 rs485Instance, BasicPortBaseMfc port, ushort channel, out double value)
        {
            return GetSigned(rs485Instance, port, GetFlowSwitch, channel, 1, out value);
        }

        /// <summary>
        /// Ohm.
        /// </summary>
        public static ResultInfo GetValueWiderstand(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            value = 0;
            byte[] answer = new byte[10];
            ResultInfo rs = rs485Instance.SendAndReceive(port, port.Trace, port.Modul.Address, GetResistance, port.MAddress, 0, answer, 10, NormalTimeout, 90);
            if (rs.CanContinue)
                value = Signed32(answer, 4);
            return rs;
        }

        public static ResultInfo GetValueEingang_010V(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            return GetSigned(rs485Instance, port, GetInput010V, port.MAddress, 100, out value);
        }

        public static ResultInfo GetValueEingang_420MA(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            return GetSigned(rs485Instance, port, GetInput420mA, port.MAddress, 100, out value);
        }

        public static ResultInfo GetValueEingang_PWM(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value)
        {
            return GetSigned(rs485Instance, port, GetInputPwm, port.MAddress, 1, out value);
        }

        /// <summary>
        /// Pulses: the current rate (two bytes) and the module's running count (four bytes).
        /// </summary>
        public static ResultInfo GetValueImpuls(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value, out double counter)
        {
            return GetCounted(rs485Instance, port, GetImpulses, out value, out counter);
        }

        /// <summary>
        /// Flow: the current rate (two bytes) and the module's running volume (four bytes).
        /// </summary>
        public static ResultInfo GetValueDurchfluss(IConnectRS485 rs485Instance, BasicPortBaseMfc port, out double value, out double counter)
        {
            return GetCounted(rs485Instance, port, GetFlowVolume, out value, out counter);
        }

        #endregion

        private static ResultInfo GetSigned(IConnectRS485 rs485Instance, BasicPortBaseMfc port, int command, ushort channel, double divisor, out double value)
        {
            value = 0;
            byte[] answer = new byte[8];
            ResultInfo rs = rs485Instance.SendAndReceive(port, port.Trace, port.Modul.Address, command, channel, 0, answer, 8, NormalTimeout, 90);
            if (rs.CanContinue)
                value = (short)(answer[4] << 8 | answer[5]) / divisor;
            return rs;
        }

        private static ResultInfo GetCounted(IConnectRS485 rs485Instance, BasicPortBaseMfc port, int command, out double value, out double counter)
        {
            value = 0;
            counter = 0;
            byte[] answer = new byte[12];
            ResultInfo rs = rs485Instance.SendAndReceive(port, port.Trace, port.Modul.Address, command, port.MAddress, 0, answer, 12, NormalTimeout, 90);
            if (rs.CanContinue)
            {
                value = (short)(answer[4] << 8 | answer[5]);
                counter = (uint)Signed32(answer, 6);
            }
            return rs;
        }

        private static int Signed32(byte[] data, int offset)
        {
            return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
        }

        private static double MathRange(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
