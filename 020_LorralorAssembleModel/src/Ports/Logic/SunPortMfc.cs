using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Position of the sun at Latitude/Longitude (degrees, north and east positive), renewed every
    /// minute while the schema runs: Elevation and Azimuth in degrees, Sunrise and Sunset as
    /// minutes of the day in the schema's time zone, Current on while the sun is above the horizon.
    /// </summary>
    public class SunPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Latitude = 11,
            Longitude = 12,
            Elevation = 13,
            Azimuth = 14,
            Sunrise = 15,
            Sunset = 16
        }

        public PortConnector Latitude, Longitude, Elevation, Azimuth, Sunrise, Sunset;

        private const byte SERIALIZE_VERSION = 1;
        private readonly TimerMfc timer;

        public SunPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Sun)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            Latitude = Parameter(Connectors.Latitude, -90, 90, 51d);
            Longitude = Parameter(Connectors.Longitude, -180, 180, 10d);
            Elevation = Output(Connectors.Elevation, -90, 90);
            Azimuth = Output(Connectors.Azimuth, 0, 360);
            Sunrise = Output(Connectors.Sunrise, 0, 1440);
            Sunset = Output(Connectors.Sunset, 0, 1440);
            ConnectorList.Add(Current);
            ConnectorList.Add(Latitude);
            ConnectorList.Add(Longitude);
            ConnectorList.Add(Elevation);
            ConnectorList.Add(Azimuth);
            ConnectorList.Add(Sunrise);
            ConnectorList.Add(Sunset);
            timer = new TimerMfc(o => ComputeResult(), null);
            timer.Name = "SunPort " + iFBAddress.ToString();
        }

        private PortConnector Parameter(Connectors id, double min, double max, double value)
        {
            var parameter = new PortConnector(this, (byte)id, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 4, min, max));
            parameter.Value = value;
            parameter.Send2Flash = true;
            return parameter;
        }

        private PortConnector Output(Connectors id, double min, double max)
        {
            return new PortConnector(this, (byte)id, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, min, max));
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            ComputeResult();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            timer.Stop();
        }

        public override void Dispose()
        {
            timer.Dispose();
            DisposeConnector(ref Latitude);
            DisposeConnector(ref Longitude);
            DisposeConnector(ref Elevation);
            DisposeConnector(ref Azimuth);
            DisposeConnector(ref Sunrise);
            DisposeConnector(ref Sunset);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Latitude || connector == Longitude)
                    ComputeResult();
            }
            catch (Exception exc)
            {
                MsgMfc.SendCVCException(connector, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI || FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
                    return;
                DateTime utc = DateTime.UtcNow;
                double lat = Latitude.Value.GetValueOrDefault(0d) * Math.PI / 180, lon = Longitude.Value.GetValueOrDefault(0d);
                // NOAA approximation: fractional year, equation of time (minutes), declination
                double g = 2 * Math.PI / 365 * (utc.DayOfYear - 1 + (utc.Hour - 12) / 24d);
                double eqTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(g) - 0.032077 * Math.Sin(g) - 0.014615 * Math.Cos(2 * g) - 0.040849 * Math.Sin(2 * g));
                double decl = 0.006918 - 0.399912 * Math.Cos(g) + 0.070257 * Math.Sin(g) - 0.006758 * Math.Cos(2 * g) + 0.000907 * Math.Sin(2 * g) - 0.002697 * Math.Cos(3 * g) + 0.00148 * Math.Sin(3 * g);
                double solarMinutes = utc.TimeOfDay.TotalMinutes + eqTime + 4 * lon;
                double hourAngle = (solarMinutes / 4 - 180) * Math.PI / 180;
                double cosZenith = Math.Sin(lat) * Math.Sin(decl) + Math.Cos(lat) * Math.Cos(decl) * Math.Cos(hourAngle);
                double zenith = Math.Acos(Math.Max(-1, Math.Min(1, cosZenith)));
                double azimuth = Math.Atan2(Math.Sin(hourAngle), Math.Cos(hourAngle) * Math.Sin(lat) - Math.Tan(decl) * Math.Cos(lat)) * 180 / Math.PI + 180;
                Elevation.Value = MathMfc.Round(90 - zenith * 180 / Math.PI, 1);
                Azimuth.Value = MathMfc.Round(azimuth % 360, 1);
                Current.Value = Elevation.Value.Value > -0.833 ? Current.Max : Current.Min;
                // Hour angle of sunrise and sunset (zenith 90.833 degrees); none in polar day or night
                double cosH = (Math.Cos(90.833 * Math.PI / 180) - Math.Sin(lat) * Math.Sin(decl)) / (Math.Cos(lat) * Math.Cos(decl));
                if (cosH >= -1 && cosH <= 1)
                {
                    double h = Math.Acos(cosH) * 180 / Math.PI;
                    double offset = FunctionBlock.Schema.SchemaTimeZone.GetUtcOffset(utc).TotalMinutes;
                    Sunrise.Value = MathMfc.Round(((720 - 4 * (lon + h) - eqTime + offset) % 1440 + 1440) % 1440, 0);
                    Sunset.Value = MathMfc.Round(((720 - 4 * (lon - h) - eqTime + offset) % 1440 + 1440) % 1440, 0);
                }
                else
                {
                    Sunrise.Value = NullReasons.NotAvailable;
                    Sunset.Value = NullReasons.NotAvailable;
                }
                timer.StartMs(60000);
            }
            catch (Exception exc)
            {
                MsgMfc.SendCRException(this, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("SunPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
