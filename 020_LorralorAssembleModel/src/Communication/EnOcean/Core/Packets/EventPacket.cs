/*
 * Decodes and encodes an event packet. The first data byte is the event code, and any remaining
 * bytes are kept raw in EventData. Optional data is always written as an empty array and is
 * ignored when parsing.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class EventPacket : ESP3BasicPacket
    {
        public enum EventCodes : byte
        {
            SA_RECLAIM_NOT_SUCCESSFUL = 0x01,
            SA_CONFIRM_LEARN = 0x02,
            SA_LEARN_ACK = 0x03,
            CO_READY = 0x04,
            CO_EVENT_SECUREDEVICES = 0x05,
            CO_DUTYCYCLE_LIMIT = 0x06,
            CO_TRANSMIT_FAILED = 0x07,
            Other = 0xFF,
        }

        public EventPacket(ESP3RawPacket rawPacket) : base(rawPacket)
        {
        }

        protected internal override void ParseData()
        {
            // Expects at least one data byte. A code outside the enum, such as 0x08, becomes
            // Other.
            if (Enum.IsDefined(typeof(EventCodes), Payload.Data[0])) {
              EventCode = (EventCodes) Payload.Data[0];
            }
            else {
              EventCode = EventCodes.Other;
            }
            // When only the code byte is present, EventData keeps its previous value, which is
            // null on a freshly built packet.
            if (Payload.Data.Length > 1)
            {
                EventData = Payload.Data.CopyFromByteArray(1,Payload.Data.Length - 1);
        }
        }

        protected internal override void FillData()
        {
            // Sized to the code byte plus EventData, for example 1 + 3 = 4 bytes. It replaces
            // Payload.Data instead of writing into it.
            ByteArray data = new ByteArray(1 + (EventData == null ? 0 : EventData.Length));
            data.AddByte((byte) EventCode);
            if (EventData != null) {
              data.AddBytes(EventData);
            }
            Payload.Data = data.Array;
        }

        public EventCodes EventCode;

        /// <summary>
        /// Apart from the EventCode the Data itself is optional
        /// </summary>
        protected internal byte[] EventData;


        /// <summary>
        /// True only for SA_RECLAIM_NOT_SUCCESSFUL; every other code, including Other, yields
        /// false.
        /// </summary>
        public virtual bool EventCodeSupported
        {
            get
            {
                return (EventCode == EventCodes.SA_RECLAIM_NOT_SUCCESSFUL);
            }
        }

        
        protected internal override void FillOptionalData()
        {
            Payload.OptionalData = new byte[0];
        }

        protected internal override void ParseOptionalData()
        {
        }

  }
}
