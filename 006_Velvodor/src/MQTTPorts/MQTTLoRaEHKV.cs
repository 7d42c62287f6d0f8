/*
 * Decodes LoRa uplink payloads from an EHKV device into nullable properties, choosing the byte
 * layout by LoRa port. Port 0x01 carries only Zaehlerstand, port 0x02 adds ZaehlerStich and the
 * flag bytes, and port 0x0a carries just the status and flag bytes. Each field is written only
 * when the payload is long enough to hold it, so a short payload leaves older values in place.
 */
using Velvodor.MQTTBase;
using System;

namespace Velvodor.MQTTPorts
{
    /// <summary>
    /// Interface to EHKV LoRa Device
    /// </summary>
    public class MQTTLoRaEHKV : MQTTLoRaBase
    {
        /// <summary>
        /// These stay null until a payload carrying the field arrives; payloads on other ports
        /// change nothing.
        /// </summary>
        double? zaehlerstand;
        double? zaehlerStich;
        byte? stichMonat;
        byte? modus;
        bool? stichMonatlich;
        byte? statusBits;

        public MQTTLoRaEHKV() : base()
        {
        }

        public double? Zaehlerstand { get => zaehlerstand; private set => zaehlerstand = value; }
        public double? ZaehlerStich { get => zaehlerStich; private set => zaehlerStich = value; }
        public byte? StichMonat { get => stichMonat; private set => stichMonat = value; }
        public byte? Modus { get => modus; private set => modus = value; }
        public bool? StichMonatlich { get => stichMonatlich; private set => stichMonatlich = value; }
        public byte? StatusBits { get => statusBits; private set => statusBits = value; }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
        }

        /// <summary>
        /// Integers are read with BitConverter, which follows the machine's byte order.
        /// </summary>
        protected override void Received(DateTime timstamp, byte port, byte[] payload)
        {
            switch (port)
            {
                case 0x01:
                    // Update
                    if (payload.Length >= 4)
                    {
                        // The 4-byte signed value is stored into a double?, so it is always a
                        // whole number.
                        Zaehlerstand = BitConverter.ToInt32(payload, 0);
                    }
                    break;
                case 0x02:
                    // Stich, Full Update
                    if (payload.Length >= 4)
                    {
                        Zaehlerstand = BitConverter.ToInt32(payload, 0);
                    }
                    if (payload.Length >= 8)
                    {
                        ZaehlerStich = BitConverter.ToInt32(payload, 4);
                    }
                    // A length of 10 covers the status byte at offset 8 and the flag byte at
                    // offset 9, both read by SetFlags.
                    if (payload.Length >= 10)
                    {
                        SetFlags(payload, 8);
                    }
                    // With an 11th byte, StatusBits is replaced by payload[10], overwriting the
                    // value SetFlags took from offset 8.
                    if (payload.Length >= 11)
                    {
                        StatusBits = payload[10];
                    }
                    break;
                case 0x0a:
                    // Reply on status request
                    if (payload.Length >= 2)
                    {
                        // In this reply, byte 0 is the status byte and byte 1 is the flag byte.
                        SetFlags(payload);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the status byte at index and the flag byte at index + 1; callers check that both
        /// exist.
        /// </summary>
        private void SetFlags(byte[] payload, int index = 0)
        {
            StatusBits = payload[index];
            index++;
            // Modus
            if ((payload[index] & 0b00000100) == 0b00000100)
            {
                Modus = 0b00000011;
            }
            else
            {
                Modus = (byte)(payload[index] & 0b00000011);
            }
            // Stich Monatlich
            StichMonatlich = (payload[index] & 0b00001000) == 0b00001000;
        }
    }
}
