using Velvodor.MQTTBase;
using System;

namespace Velvodor.MQTTPorts
{
    /// <summary>
    /// Interface to Dragino LSN50 LoRa Device
    /// </summary>
    public class MQTTLoRaLSN50 : MQTTLoRaBase
    {
        byte alarm;
        double? batteryVolt;
        double? tempRed;
        double? tempWhite;
        double? tempBlack;

        public MQTTLoRaLSN50() : base()
        {
        }

        /// <summary>
        /// In interval mode set to 1
        /// </summary>
        public byte Alarm { get => alarm; private set => alarm = value; }
        public double? BatteryVolt { get => batteryVolt; private set => batteryVolt = value; }
        /// <summary>
        /// Only External Input 1 of LSN50
        /// </summary>
        public double? TempRed { get => tempRed; private set => tempRed = value; }

        /// <summary>
        /// Only Internal Temp of the LSN50
        /// </summary>
        public double? TempWhite { get => tempWhite; private set => tempWhite = value; }
        /// <summary>
        /// Only External Input 2 of LSN50
        /// </summary>
        public double? TempBlack { get => tempBlack; private set => tempBlack = value; }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
        }

        /// <summary>
        /// Frames of 11 bytes or fewer are dropped without raising OnDataReceived. The port number
        /// is not checked.
        /// </summary>
        protected override void Received(DateTime timstamp, byte port, byte[] payload)
        {
            if (payload.Length > 10)
            {
                // Alarm is the upper seven bits of byte 6, taken only when bit 0 is set. For
                // example, 0x05 gives 2.
                if ((payload[6] & 0x01) == 0x01)
                {
                    Alarm = (byte)(payload[6] >> 1);
                }
                else
                {
                    Alarm = 0x00;
                }
                BatteryVolt = BatteryV(payload);
                // When bytes 7 to 10 are all 0xFF, the value at offset 2 is treated as the red
                // probe and the other two are cleared. Otherwise, offset 2 is the white reading
                // and offsets 7 and 9 are the red and black readings.
                if ((payload[7] == 0xff) && (payload[8] == 0xff) && (payload[9] == 0xff) && (payload[10] == 0xff))
                {
                    TempRed = Temp(payload, 2);
                    TempWhite = null;
                    TempBlack = null;
                }
                else
                {
                    TempWhite = Temp(payload, 2);
                    TempRed = Temp(payload, 7);
                    TempBlack = Temp(payload, 9);
                }

                OnDataReceived();
            }
        }

        // Internal
        // Calculate Battery Voltage
        private static double BatteryV(byte[] data)
        {
            // Reads big-endian millivolts, e.g. 0x0C 0xE4 is 3300 mV, which gives 3.3 V.
            return (Bat(data, 0) / 1000.0);
        }

        // Calculate Temperature
        // Checks for Null Connection
        private static double? Temp(byte[] b, int v)
        {
            // 0xFFFF means no probe is connected, so null is returned instead of -0.1.
            if ((b[v] == 0xff) && (b[v + 1] == 0xff))
            {
                return null;
            }

            return (Celciustemp(b, v) / 10.0);
        }

        // Convert Hex to Unsigned Short
        private static ushort Bat(byte[] b, int v)
        {
            return (ushort)(b[v] * 256 + b[v + 1]);
        }

        // Convert Hex to Signed Short
        private static short Celciustemp(byte[] b, int v)
        {
            // The cast to short makes the value signed, e.g. 0xFF 0x9C is -100, which gives -10.0
            // °C after the division by 10.
            return (short)(b[v] * 256 + b[v + 1]);
        }
    }
}
