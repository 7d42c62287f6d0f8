/*
 * Keeps one connector's time series of doubles, keyed by whole-second timestamps, and moves it to
 * and from a binary stream. CreateFromDataItem takes the function block address and connector ID
 * from the first item and stores its value, and AddDataItem adds later values. Serialize and
 * DeSerialize write each timestamp as a second offset from the parent's StartDateTime, so both
 * sides must use the same parent start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using System.Collections;

namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Die Connectordaten einer Größe (z.B. Innentemperatur)
    /// </summary>
    public class ConnectorData
    {
        /// <summary>
        /// One value per timestamp, kept in time order; Data hands out this same instance, so
        /// changes made by callers reach Serialize.
        /// </summary>
        private SortedList<DateTime, double> _list = new SortedList<DateTime, double>();

        public ConnectorData()
        {
        }

        #region properties
        /// <summary>
        /// Die Adresse des Functionblocks.
        /// </summary>
        public UInt16 FBAddress { get; set; }
        /// <summary>
        /// Der ConnectorID
        /// </summary>
        public byte ConId { get; set; }
        /// <summary>
        /// Die Connector Daten
        /// </summary>
        public SortedList<DateTime, double> Data
        {
            get 
            { 
                return _list; 
            }
        }
        #endregion 

        public void CreateFromDataItem(DataItem item, SerializeMfc serializer, DateTime date)
        {
            this.FBAddress = item.FBAddress;
            this.ConId = item.ConnectorID;

            this.AddDataItem(item, serializer, date);
        }

        /// <summary>
        /// Returns true only when a value was stored; an item whose decoded value is empty, or
        /// whose second is already present, returns false.
        /// </summary>
        public bool AddDataItem(DataItem item, SerializeMfc serializer, DateTime date)
        {
            DoubleN dbl = new DoubleN();
            dbl.DeSerialize(serializer, item.Value);
            if (dbl.HasValue)
            {
                // Drops sub-second ticks: items at 12:00:00.400 and 12:00:00.900 both become
                // 12:00:00, so the later one is rejected.
                date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Kind);
                if (!this.Data.ContainsKey(date))
                {
                    this.Data.Add(date, dbl.Value);
                    return true;
                }
            }
            return false;
        }

        public UInt32 GetKey()
        {
            // The address goes into the bits above the low byte and the ID into the low byte, so
            // each pair gets its own key: address 0x0012 with ID 0x05 gives 0x1205.
            return (uint)(this.FBAddress << 8) + this.ConId;
        }

        public void Serialize(FunctionblockData parent, SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeUshort(this.FBAddress));
            stream.WriteByte(this.ConId);
            serializer.SerializeCount(stream, (uint)this._list.Count);
            for (int i = 0; i < this._list.Count; i++)
            {
                DateTime d = this._list.Keys[i];
                double val = this._list.Values[i];
                double sec = d.Subtract(parent.StartDateTime).TotalSeconds;
                // Times before StartDateTime are written at offset 0, and the cast below drops any
                // fractional second.
                if (sec < 0)
                    sec = 0;
                uint sekunden = (uint)sec;

                if (val < 0)
                {
                    // A negative value stores its magnitude and marks the sign by adding 0x800000
                    // to the offset: -3.5 at 10 s is written as offset 0x80000A and value 3.5.
                    sekunden += 0x800000;
                    stream.Write(serializer.SerializeTotalSeconds(sekunden));
                    val *= -1;
                }
                else
                    stream.Write(serializer.SerializeTotalSeconds(sekunden));

                stream.Write(serializer.SerializeDoubleCompressed(val));
            }
        }
        public void DeSerialize(FunctionblockData parent, SerializeMfc serializer, Stream stream)
        {
            // Replaces the series rather than merging into it.
            this._list.Clear();

            uint l;
            DateTime d;
            double val;
            bool isMinus;
            // Entries at or after StartDateTime plus 14 days are read from the stream but not
            // kept.
            DateTime nowPlus2 = parent.StartDateTime.AddDays(14);

            this.FBAddress = serializer.DeSerializeUshort(stream);
            this.ConId = (byte)stream.ReadByte();
            uint count = serializer.DeSerializeCount(stream);
            for (int j = 0; j < count; j++)
            {
                isMinus = false;

                l = serializer.DeSerializeTotalSeconds(stream);
                // Undoes the sign flag: 0x80000A gives offset 10 and a negated value, and the
                // reader treats any offset from 0x800000 upward this way.
                if (l >= 0x800000)
                {
                    l -= 0x800000;
                    isMinus = true;
                }

                d = parent.StartDateTime.AddSeconds(l);
                val = serializer.DeSerializeDoubleCompressed(stream);
                if (isMinus)
                    val *= -1;

                // A repeated timestamp keeps the first entry read.
                if (d < nowPlus2 && !this._list.ContainsKey(d))
                    this._list.Add(d, val);
            }
        }
    }
}
