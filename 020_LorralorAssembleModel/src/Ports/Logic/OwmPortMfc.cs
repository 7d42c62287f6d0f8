using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.OpenWeaterMap;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Weather from OpenWeatherMap for Longitude/Latitude: the current weather (InHours 0) or the
    /// forecast InHours ahead. While the schema runs and an AppId is set, the timed reads ask the
    /// OwmService, which fills CurrentValues and calls SetConnectorValues; Current is the
    /// temperature.
    /// </summary>
    public class OwmPortMfc : LogicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        private const byte serVersion = 1;
        private OwmService _service;

        public readonly OwmWeatherValues CurrentValues = new OwmWeatherValues();
        public string AppId = string.Empty;
        public string StatusInfo = string.Empty;

        public PortConnector TempMin, TempMax, Humidity, Pressure, WindSpeed, Hours, WindDirect, Clouds, WeatherId, RainMm, SnowMm, IsOnline, SunRise, SunSet, Longitude, Latitude;

        public OwmPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Owm)
        {
            GetValueInterval = 600;
            Current = Output(1, 1, -100d, 100d);
            TempMin = Output(11, 1, -100d, 100d);
            TempMax = Output(12, 1, -100d, 100d);
            Humidity = Output(13, 0, 0d, 100d);
            Pressure = Output(14, 0, 0d, 2000d);
            WindSpeed = Output(15, 1, 0d, 200d);
            Hours = new PortConnector(this, 16, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 107d));
            Hours.Value = 0d;
            Hours.Send2Flash = true;
            ConnectorList.Add(Hours);
            WindDirect = Output(17, 0, 0d, 360d);
            Clouds = Output(18, 0, 0d, 100d);
            WeatherId = Output(19, 0, 0d, 1000d);
            RainMm = Output(20, 1, 0d, 1000d);
            SnowMm = Output(21, 1, 0d, 1000d);
            IsOnline = new PortConnector(this, 22, false, true, PortConnectorValueTypes.Boolean);
            ConnectorList.Add(IsOnline);
            SunRise = Output(23, 0, 0d, 1440d);
            SunSet = Output(24, 0, 0d, 1440d);
            Longitude = new PortConnector(this, 25, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 4, -180d, 180d));
            Longitude.Send2Flash = true;
            Latitude = new PortConnector(this, 26, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 4, -90d, 90d));
            Latitude.Send2Flash = true;
            ConnectorList.Add(Longitude);
            ConnectorList.Add(Latitude);
        }

        private PortConnector Output(byte conId, byte decimalPlaces, double min, double max)
        {
            PortConnector connector = new PortConnector(this, conId, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, decimalPlaces, min, max));
            ConnectorList.Add(connector);
            return connector;
        }

        /// <summary>
        /// Hours ahead of the forecast; 0 is the current weather.
        /// </summary>
        public int InHours
        {
            get { return Hours.Value.HasValue ? (int)Hours.Value.Value : 0; }
        }

        public void SetConnectorValues()
        {
            OwmWeatherValues v = CurrentValues;
            Current.Value = v.TempCur;
            TempMin.Value = v.TempMin;
            TempMax.Value = v.TempMax;
            Humidity.Value = v.Humidity;
            Pressure.Value = v.Pressure;
            WindSpeed.Value = v.WindSpeed;
            WindDirect.Value = v.WindDirect;
            Clouds.Value = v.Clouds;
            WeatherId.Value = v.WeatherId;
            RainMm.Value = v.RainMm;
            SnowMm.Value = v.SnowMm;
            IsOnline.Value = v.IsOnline ? IsOnline.Max : IsOnline.Min;
            SunRise.Value = v.SunRise == DateTime.MinValue ? (DoubleN)NullReasons.Missing : v.SunRise.ToLocalTime().TimeOfDay.TotalMinutes;
            SunSet.Value = v.SunSet == DateTime.MinValue ? (DoubleN)NullReasons.Missing : v.SunSet.ToLocalTime().TimeOfDay.TotalMinutes;
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            if (!string.IsNullOrEmpty(AppId) && Longitude.Value.HasValue && Latitude.Value.HasValue)
                _service = OwmService.GetInstance(Longitude.Value.Value, Latitude.Value.Value, AppId);
            if (_service != null)
                _service.Assign(this);
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            if (_service != null)
                _service.Remove(this);
            _service = null;
        }

        public override bool GetPortValue()
        {
            if (_service == null)
                return false;
            _service.GetWeather(this);
            return true;
        }

        public override void Dispose()
        {
            DisposeConnectors(new[] { TempMin, TempMax, Humidity, Pressure, WindSpeed, Hours, WindDirect, Clouds, WeatherId, RainMm, SnowMm, IsOnline, SunRise, SunSet, Longitude, Latitude });
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            stream.Write(serializer.SerializeString(AppId));
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("OwmPortMfc: Version not supported: " + v.ToString());
            AppId = serializer.DeSerializeString(stream);
            base.DeSerialize(serializer, stream);
        }
    }
}
