/*
 * Wraps a time range port model (TimeRangePortMfc), whose connectors 32 to 59 hold four time
 * ranges for each weekday. GetTimeString gathers those connectors day by day into one text block,
 * and AppendTimeRangeValue formats each value. SetTimes writes all 28 ranges into the model while
 * its renew step is held off, then refreshes once. The PortComfortImprovement downgrade overrides
 * lower the model's compatibility. Serialization frames the base data with a one-byte version.
 */
using System;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// The time range port
    /// </summary>
    public class TimeRangePort : LogicPortBase, ISerializeMfc
    {

        public TimeRangePort(FunctionBlockRss fb, ushort iFBAddress) : this(new TimeRangePortMfc (fb, iFBAddress)) { }

        private const byte SERIALIZE_VERSION = 1;
        /// <summary>
        /// Constructor
        /// </summary>
        public TimeRangePort(TimeRangePortMfc mfcPort) : base(mfcPort)
        {
            InitializeTimeRangePort();
        }


        /// <summary>
        /// Initializes the time range port
        /// </summary>
        private void InitializeTimeRangePort()
        {
            // Connector count display is hidden for this port.
            HideConnectorCount = true;            
            CanUseOnVisualization = true;
            ResourceName = "Port.Logic.TimeRangePort";
            AddDesignerType(0, string.Empty);
        }


        public override object GetPortControl()
        {
            return new Controls.Logic.TimeRange();
        }

        public override byte GetDefaultConnectorId()
        {
            return 19;
        }

        /// <summary>
        /// An empty string means no default format is applied to connectors.
        /// </summary>
        public override string GetDefaultConnectorFormat()
        {
            return string.Empty;
        }

        /// <summary>
        /// Builds one line per weekday from the connector values read in the given modus. Days with
        /// no set connector appear with an empty text after their label.
        /// </summary>
        public string GetTimeString(byte modus)
        {
            PortConnector con;
            string sm1 = string.Empty;
            string sm2 = string.Empty;
            string sm3 = string.Empty;
            string sm4 = string.Empty;
            string sm5 = string.Empty;
            string sm6 = string.Empty;
            string sm7 = string.Empty;

            // The 28 ids 32 to 59 fall into seven blocks of four. For example, id 45 is in 44 to
            // 47, so it goes to Thursday.
            for (byte ch = 32; ch < 60; ch++)
            {
                // Missing connectors are skipped, so their slot adds nothing to the day's text.
                con = FindConnector(ch);
                if (con != null)
                {
                    if (ch < 36)
                    {
                        sm1 = AppendTimeRangeValue(sm1, con, modus);
                    }
                    else if (ch < 40)
                    {
                        sm2 = AppendTimeRangeValue(sm2, con, modus);
                    }
                    else if (ch < 44)
                    {
                        sm3 = AppendTimeRangeValue(sm3, con, modus);
                    }
                    else if (ch < 48)
                    {
                        sm4 = AppendTimeRangeValue(sm4, con, modus);
                    }
                    else if (ch < 52)
                    {
                        sm5 = AppendTimeRangeValue(sm5, con, modus);
                    }
                    else if (ch < 56)
                    {
                        sm6 = AppendTimeRangeValue(sm6, con, modus);
                    }
                    else if (ch < 60)
                    {
                        sm7 = AppendTimeRangeValue(sm7, con, modus);
                    }
                }
            }

            // Days are separated by "\n", while several ranges within one day are joined by "\r\n"
            // in AppendTimeRangeValue.
            return string.Format("Mon:{0}\nTue:{1}\nWed:{2}\nThu:{3}\nFri:{4}\nSat:{5}\nSun:{6}", sm1, sm2, sm3, sm4, sm5, sm6, sm7);
            
        }

        /// <summary>
        /// Uses the function block's current Modus.
        /// </summary>
        public string GetTimeString()
        {
            return GetTimeString(FunctionBlock.Modus);
        }

        /// <summary>
        /// Returns global unchanged when the connector has no value. The first range of a day is
        /// formatted with ToTimeRangeString, and each later one with ToTimeRangeTimeString, after a
        /// "\r\n".
        /// </summary>
        private static string AppendTimeRangeValue(string global, PortConnector con, byte modus)
        {
            // If value is not empty
            if (con.Value != null) 
            {
                if (string.IsNullOrEmpty(global))
                {
                    global = DoubleN.ToTimeRangeString(con.GetModusValue(modus).Value.Value);
                }
                else
                {
                    global = global + "\r\n" + DoubleN.ToTimeRangeTimeString(con.GetModusValue(modus).Value.Value);
                }
            }
            return global;
        }

        /// <summary>
        /// Sets the time ranges of all weekdays
        /// </summary>
        /// <param name="times">Structure with values</param>
        public void SetTimes(TimeRangeRss times)
        {
            // The cast requires the model to be a TimeRangePortMfc; the constructors only create
            // or accept one.
            TimeRangePortMfc port = (TimeRangePortMfc)PortMfc;
            // Holds off the model's renew step while the 28 values are written one by one.
            port.IgnoreTimeRangeRenew = true;
            port.TimeRange.Value = (DoubleN)NullReasons.InvalidValueAsResource;   //set an InvalidValueAsResource in order to ensure that there is no recalculation of schedularport(TimeRange Master Flag); use tempory "invalid value" and than after setting the timeranges correctly calculate again by using "RefreshTimeRange();"
            // Index = day × 4 + slot − 1, with Monday as day 0. For example, Wednesday3 is 2 × 4 +
            // 2 = 10, and Sunday4 is 6 × 4 + 3 = 27.
            port.SetTimeRangeValue(0, times.Monday1.ToDoubleN());
            port.SetTimeRangeValue(1, times.Monday2.ToDoubleN());
            port.SetTimeRangeValue(2, times.Monday3.ToDoubleN());
            port.SetTimeRangeValue(3, times.Monday4.ToDoubleN());
            port.SetTimeRangeValue(4, times.Tuesday1.ToDoubleN());
            port.SetTimeRangeValue(5, times.Tuesday2.ToDoubleN());
            port.SetTimeRangeValue(6, times.Tuesday3.ToDoubleN());
            port.SetTimeRangeValue(7, times.Tuesday4.ToDoubleN());
            port.SetTimeRangeValue(8, times.Wednesday1.ToDoubleN());
            port.SetTimeRangeValue(9, times.Wednesday2.ToDoubleN());
            port.SetTimeRangeValue(10, times.Wednesday3.ToDoubleN());
            port.SetTimeRangeValue(11, times.Wednesday4.ToDoubleN());
            port.SetTimeRangeValue(12, times.Thursday1.ToDoubleN());
            port.SetTimeRangeValue(13, times.Thursday2.ToDoubleN());
            port.SetTimeRangeValue(14, times.Thursday3.ToDoubleN());
            port.SetTimeRangeValue(15, times.Thursday4.ToDoubleN());
            port.SetTimeRangeValue(16, times.Friday1.ToDoubleN());
            port.SetTimeRangeValue(17, times.Friday2.ToDoubleN());
            port.SetTimeRangeValue(18, times.Friday3.ToDoubleN());
            port.SetTimeRangeValue(19, times.Friday4.ToDoubleN());
            port.SetTimeRangeValue(20, times.Saturday1.ToDoubleN());
            port.SetTimeRangeValue(21, times.Saturday2.ToDoubleN());
            port.SetTimeRangeValue(22, times.Saturday3.ToDoubleN());
            port.SetTimeRangeValue(23, times.Saturday4.ToDoubleN());
            port.SetTimeRangeValue(24, times.Sunday1.ToDoubleN());
            port.SetTimeRangeValue(25, times.Sunday2.ToDoubleN());
            port.SetTimeRangeValue(26, times.Sunday3.ToDoubleN());
            port.SetTimeRangeValue(27, times.Sunday4.ToDoubleN());
            // The flag must be cleared before RefreshTimeRange, which then recalculates from the
            // complete set. With no try/finally, an exception from any setter leaves the flag set.
            port.IgnoreTimeRangeRenew = false;
            port.RefreshTimeRange();
        } 
        internal override void DowngradeToPortComfortImprovement(SerializeVersion from, SerializeVersion to)
        {
            // Uses the caller's target version.
            PortMfc.SetSerializeCompatiblity(to);
            _featuresChanged = true;
            base.DowngradeToPortComfortImprovement(from, to);
        }

        internal override void DowngradeToPortComfortImprovement(SerializeVersion from)
        {
            // Without a target, compatibility is fixed at PortComfortImprovement.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.PortComfortImprovement);
            _featuresChanged = true;
            base.DowngradeToPortComfortImprovement(from);
        }
        public void Serialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // With MFCONLY set, neither this version byte nor the base data is written.
            if (serializer.MFCONLY) return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, System.IO.Stream stream)
        {
            // Anything but version 1, including 255 from an exhausted stream, throws
            // NotSupportedException.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Trying to read unknown TimeRangePort version: " + version);
            }
        }
    }

}
