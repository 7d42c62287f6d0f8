using Velvodor.MQTTBase;
using System;

namespace Velvodor.MQTTBase
{
    // enum MQTTIODataTypes (public so that other classes can access it)
    using System;

    /// <summary>
    /// Stored as a byte; the special types use fixed values 98 and 99 so primitive types can be
    /// added after Decimal without shifting them.
    /// </summary>
    public enum MQTTIODataTypes : byte
    {
        // primitive types
        String = 0,
        Boolean,
        Byte,
        Sbyte,
        Short,
        Ushort,
        Integer,
        Uint,
        Long,
        Ulong,
        Float,
        Double,
        Decimal,
        // special types
        TimetableSnd = 98,
        TimetableRcv = 99
    }

    // collection item base class
    public interface IMQTTIOItemSpec
    {
        /// <summary>
        /// Name of the item to Send or Receive.
        /// </summary>
        string ItemName { get; }
        /// <summary>
        /// Count of Items to Send or Receive.
        /// </summary>
        ushort ItemCount { get; }
        /// <summary>
        /// Data type of Items to Send or Receive.<br/>
        /// Primitive data types can be sent/received directly. (String is encoded in UTF-8)<br/>
        /// Tuple (Timetable) types are sent/recieved as SND and RCV prefixed UTF-8 encoded csv data.
        /// </summary>
        MQTTIODataTypes ItemType { get; }
    }

    /// <summary>
    /// Values pass through this interface as strings in both directions, whatever the item's
    /// declared type.
    /// </summary>
    public interface IMQTTIOItem : IMQTTIOItemSpec
    {
        string GetValue();
        void SetValue(string value);
        /// <summary>
        /// Lets an item react when a transfer fails instead of being left with a stale value
        /// unnoticed.
        /// </summary>
        void CommunicationError();
    }

}
