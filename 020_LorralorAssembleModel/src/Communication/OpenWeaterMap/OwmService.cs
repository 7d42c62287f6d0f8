using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;

namespace Lorralor.Assemble.Model.Communication.OpenWeaterMap {
    public class OwmService {
        private OwmWebServiceClient webService;
        private bool webService_Online;
        private bool webService_4day_Online;
        private Current webService_Response;
        private WeatherDataHourly webService_4day_Response;
        private WeatherDataDaily webService_14day_Response;
        private DateTime webService_invoked;
        private DateTime webService_4day_invoked;
        private DateTime webService_14day_invoked;
        private List<OwmPortMfc> mTimers = new List<OwmPortMfc>();

        private OwmService (double longitude,
                            double latitude,
                            string appid) {
#if DebugTrace
            LogMfc.Debug (LogItemType.OwmService);
#endif
            webService = new OwmWebServiceClient ();
            webService.Language    = OwmWebServiceClient.Languages.de;
            webService.Country     = "Germany";
            webService.DailyForecastDays = 5;

            webService.Longitude   = longitude;
            webService.Latitude    = latitude;

            webService.Appid       = appid;
            ResetWaitTimes ();

#if DebugTrace
            LogMfc.Debug (LogItemType.OwmService);
#endif

        }

        #region Data Classes

        [XmlRoot("current")]
        [Serializable]
        public class Current {
            [XmlElement("city")]
            public CurrentCity City {
                get;
                set;
            }

            [XmlElement("temperature")]
            public TemperatureHourly Temperature {
                get;
                set;
            }

            [XmlElement("humidity")]
            public ValueUnit Humidity {
                get;
                set;
            }

            [XmlElement("pressure")]
            public ValueUnit Pressure {
                get;
                set;
            }

            [XmlElement("wind")]
            public Wind Wind {
                get;
                set;
            }

            [XmlElement("clouds")]
            public ValueName Clouds {
                get;
                set;
            }

            [XmlElement("visibility")]
            public ValueAttr Visibility {
                get;
                set;
            }

            [XmlElement("precipitation")]
            public CurrentPrecipitation Precipitation {
                get;
                set;
            }

            [XmlElement("weather")]
            public Weather Weather {
                get;
                set;
            }
        }
        //too lazy to copy all data, because we only use sun
        public class CurrentCity : City {
            [XmlElement("sun")]
            public Sun Sun {
                get;
                set;
            }
        }

        public class City {
            [XmlAttribute("name")]
            public string Name {
                get;
                set;
            }
            [XmlAttribute("id")]
            public int Id {
                get;
                set;
            }
            [XmlElement("coord")]
            public Coord Coord {
                get;
                set;
            }
            [XmlElement("country")]
            public string Country {
                get;
                set;
            }
            //no sun implemented
        }
        public class Coord {
            [XmlAttribute("lat")]
            public double Latitude {
                get;
                set;
            }
            [XmlAttribute("lon")]
            public double Longitude {
                get;
                set;
            }
        }
        public class Sun {
            [XmlAttribute("set")]
            public DateTime Set {
                get;
                set;
            }
            [XmlAttribute("rise")]
            public DateTime Rise {
                get;
                set;
            }
        }
        public class TemperatureHourly {
            [XmlAttribute("value")]
            public double Value {
                get;
                set;
            }

            [XmlAttribute("min")]
            public double Min {
                get;
                set;
            }

            [XmlAttribute("max")]
            public double Max {
                get;
                set;
            }

            [XmlAttribute("unit")]
            public string Unit {
                get;
                set;
            }
        }
        public class ValueUnit : ValueAttr {
            [XmlAttribute("unit")]
            public string Unit {
                get;
                set;
            }
        }
        public class Wind {
            [XmlElement("speed")]
            public ValueName Speed {
                get;
                set;
            }

            [XmlElement("direction")]
            public Direction Direction {
                get;
                set;
            }
        }
        public class ValueName : ValueAttr {
        }
        public class ValueAttr {
            [XmlAttribute("value")]
            public double Value {
                get;
                set;
            }
        }
        public class Direction : ValueName {
            [XmlAttribute("code")]
            public string Code {
                get;
                set;
            }
        }
        public class CurrentPrecipitation : ValueAttr {
            [XmlAttribute("mode")]
            public string RainSnowNo {
                get;
                set;
            }
        }
        public class Weather {
            [XmlAttribute("number")]
            public double Number {
                get;
                set;
            }
        }

        //14 days daily
        [XmlRoot("weatherdata")]
        [Serializable]
        public class WeatherDataDaily {
            [XmlElement("location")]
            public Location Location {
                get;
                set;
            }

            [XmlElement("sun")]
            public Sun Sun {
                get;
                set;
            }

            [XmlArray("forecast")]
            [XmlArrayItem(typeof (ForecastDaily), ElementName = "time")]
            public ForecastDaily[] Forecast {
                get;
                set;
            }
        }
        public class Location {
            [XmlElement("name")]
            public string Name {
                get;
                set;
            }

            [XmlElement("country")]
            public string Country {
                get;
                set;
            }

            [XmlElement("location")]
            public GeoLocation GeoLoc {
                get;
                set;
            }
        }

        public class GeoLocation {
            [XmlAttribute("altitude")]
            public double Altitude {
                get;
                set;
            }

            [XmlAttribute("latitude")]
            public double Latitude {
                get;
                set;
            }

            [XmlAttribute("longitude")]
            public double Longitude {
                get;
                set;
            }

            [XmlAttribute("geobaseid")]
            public int Geobaseid {
                get;
                set;
            }
        }

        public class ForecastDaily : ForecastBase {
            [XmlAttribute("day")]
            public DateTime Day {
                get;
                set;
            }

            [XmlElement("temperature")]
            public TemperatureDaily Temperature {
                get;
                set;
            }
        }
        public class TemperatureDaily {
            [XmlAttribute("day")]
            public double Day {
                get;
                set;
            }

            [XmlAttribute("min")]
            public double Min {
                get;
                set;
            }

            [XmlAttribute("max")]
            public double Max {
                get;
                set;
            }

            [XmlAttribute("morn")]
            public double Morn {
                get;
                set;
            }

            [XmlAttribute("eve")]
            public double Eve {
                get;
                set;
            }

            [XmlAttribute("night")]
            public double Night {
                get;
                set;
            }
        }

        //14 days and 3 hour
        [XmlRoot("weatherdata")]
        [Serializable]
        public class WeatherDataHourly {
            [XmlElement("location")]
            public Location Location {
                get;
                set;
            }

            [XmlElement("sun")]
            public Sun Sun {
                get;
                set;
            }

            [XmlArray("forecast")]
            [XmlArrayItem(typeof (ForecastHourly), ElementName = "time")]
            public ForecastHourly[] Forecast {
                get;
                set;
            }
        }

        public class ForecastHourly : ForecastBase {
            [XmlAttribute("from")]
            public DateTime From {
                get;
                set;
            }
            [XmlAttribute("to")]
            public DateTime To {
                get;
                set;
            }
            [XmlElement("temperature")]
            public TemperatureHourly Temperature {
                get;
                set;
            }
        }
        public class ForecastBase {
            [XmlElement("symbol")]
            public Symbol Symbol {
                get;
                set;
            }

            [XmlElement("precipitation")]
            public ForecastPrecipitation Precipitation {
                get;
                set;
            }

            [XmlElement("windDirection")]
            public WindDirection WindDirection {
                get;
                set;
            }

            [XmlElement("windSpeed")]
            public WindSpeed WindSpeed {
                get;
                set;
            }

            [XmlElement("pressure")]
            public ValueUnit Pressure {
                get;
                set;
            }

            [XmlElement("humidity")]
            public ValueUnit Humidity {
                get;
                set;
            }

            [XmlElement("clouds")]
            public Clouds Clouds {
                get;
                set;
            }
        }

        public class Symbol {
            [XmlAttribute("number")]
            public int Number {
                get;
                set;
            }
        }
        public class ForecastPrecipitation : ValueAttr {
            [XmlAttribute("unit")]
            public string Unit {
                get;
                set;
            }

            [XmlAttribute("type")]
            public string RainSnowNo {
                get;
                set;
            }
        }
        public class WindDirection {
            [XmlAttribute("deg")]
            public double Deg {
                get;
                set;
            }
        }
        public class WindSpeed {
            [XmlAttribute("mps")]
            public double Mps {
                get;
                set;
            }
        }
        public class Clouds {
            [XmlAttribute("all")]
            public int All {
                get;
                set;
            }
        }

        public class LastUpdate {
            [XmlAttribute("value")]
            public DateTime Value {
                get;
                set;
            }
        }

        public class Meta {
            [XmlElement("nextupdate")]
            public DateTime Nextupdate {
                get;
                set;
            }
        }

        #endregion

        #region Serializers
        private static XmlSerializer currentXmlSerializer     = new XmlSerializer (typeof (Current));
        private static XmlSerializer daily14XmlSerializer     = new XmlSerializer (typeof (WeatherDataDaily));
        private static XmlSerializer hourly4DayXmlSerializer  = new XmlSerializer (typeof (WeatherDataHourly));

        #endregion

        private static TraceLockObject mLockObject = new TraceLockObject ("OWM");

        public string Appid {
            get {
                return (webService.Appid);
            }
            set {
                webService.Appid = value;
                ResetWaitTimes ();
            }
        }

        public double Longitude {
            get {
                return (webService.Longitude.Value);
            }
            set {
                webService.Longitude = value;
                ResetWaitTimes ();
            }
        }

        public double Latitude {
            get {
                return (webService.Latitude.Value);
            }
            set {
                webService.Latitude = value;
                ResetWaitTimes ();
            }
        }

        public static OwmService GetInstance (double longitude,
            double latitude,
            string appid) {

            if ((longitude < -180.0) || (longitude > 180.0) || (latitude < -90.0) || (latitude > 90.0))
                return null;

            return new OwmService (longitude, latitude, appid);
        }

        public void ResetWaitTimes ()
        {
            webService_invoked = DateTime.MinValue;
            webService_4day_invoked = DateTime.MinValue;
            webService_14day_invoked = DateTime.MinValue;
        }

        public void Assign (OwmPortMfc port) {
            if (!mTimers.Contains (port)) {
                mTimers.Add (port);
            }
        }

        public void Remove (OwmPortMfc port) {
            if (mTimers.Contains (port)) {
                mTimers.Remove (port);
            }
        }

        public void GetWeather (OwmPortMfc port) {
            var changed = false;
            MonitorExt.Enter2 (mLockObject, port);
            try {
                var values = port.CurrentValues;
                var inHours = port.InHours;
                switch (inHours) {
                    case 0:
                        if (DateTime.UtcNow > gotWeatherWaitTime (port)) {

                            webService_invoked = DateTime.UtcNow;
                            var startResult = ThreadPool.QueueUserWorkItem (invokeWetterWebService, port);
                            if (!startResult)
                                invokeWetterWebService (port);
                        } else if (values.Received != webService_invoked) {
                            pushValues (values);
                            changed = true;
                        }
                        break;
                    case int input when (input>0) && (input<108):
                        if (DateTime.UtcNow > gotForecast14Days4DayWaitTime (port)) {
                            webService_4day_invoked = DateTime.UtcNow;
                            var startResult = ThreadPool.QueueUserWorkItem (invoked4Days14Days, port);
                            if (!startResult)
                                invoked4Days14Days (port);
                        } else if (values.Received != webService_4day_invoked) {
                            pushValues (values, inHours);
                            changed = true;
                        }
                        break;
                    default:
                        pushValues (values, NullReasons.DivisionByZero);
                        changed = true;
                        break;

                }

            } finally {
                MonitorExt.Exit2 (mLockObject, port);
            }

            if (changed) {
                port.SetConnectorValues ();
            }
        }

        private void pushValues (OwmWeatherValues values) {
            values.IsOnline = webService_Online;

            if (webService_Response != null){
                values.Received = webService_invoked;

                if (webService_Response.City != null && webService_Response.City.Sun != null) {
                    values.SunRise = webService_Response.City.Sun.Rise;
                    values.SunSet = webService_Response.City.Sun.Set;
                }

                if (webService_Response.Wind == null) {
                    values.WindDirect = NullReasons.Missing;
                    values.WindSpeed = NullReasons.Missing;
                } else {
                    values.WindDirect = webService_Response.Wind.Direction.Value;
                    values.WindSpeed = webService_Response.Wind.Speed.Value;
                }

                if (webService_Response.Weather == null) {
                    values.WeatherId = NullReasons.Missing;
                } else {
                    values.WeatherId = webService_Response.Weather.Number;
                }

                if (webService_Response.Temperature == null) {
                    values.TempMin = NullReasons.Missing;
                    values.TempMax = NullReasons.Missing;
                    values.TempCur = NullReasons.Missing;
                } else {
                    values.TempMin = webService_Response.Temperature.Min;
                    values.TempMax = webService_Response.Temperature.Max;
                    values.TempCur = webService_Response.Temperature.Value;
                }

                if (webService_Response.Pressure == null) {
                    values.Pressure = NullReasons.Missing;
                } else {
                    values.Pressure = webService_Response.Pressure.Value;
                }

                if (webService_Response.Precipitation == null || webService_Response.Precipitation.Value == 0.0 ||
                    webService_Response.Precipitation.RainSnowNo == "none") {
                    values.SnowMm = 0.0;
                    values.RainMm = 0.0;
                } else {
                    if (webService_Response.Precipitation.RainSnowNo == "rain") {
                        values.SnowMm = 0.0;
                        values.RainMm = webService_Response.Precipitation.Value;
                    } else if (webService_Response.Precipitation.RainSnowNo == "snow") {
                        values.RainMm = 0.0;
                        values.SnowMm = webService_Response.Precipitation.Value;
                    }
                }

                if (webService_Response.Humidity == null) {
                    values.Humidity = NullReasons.Missing;
                } else {
                    values.Humidity = webService_Response.Humidity.Value;
                }

                if (webService_Response.Clouds == null) {
                    values.Clouds = NullReasons.Missing;
                } else {
                    values.Clouds = webService_Response.Clouds.Value;
                }
            }
            else
                pushValues (values, NullReasons.CommunicationError);
        }

        private void pushValues (OwmWeatherValues values, int inHours) {
            var divHours = inHours / 3;
            values.IsOnline = webService_4day_Online;

            if (webService_4day_Response != null) {
                values.Received = webService_4day_invoked;

                if (webService_4day_Response.Sun != null) {
                    values.SunRise = webService_4day_Response.Sun.Rise;
                    values.SunSet = webService_4day_Response.Sun.Set;
                }

                if (divHours >= webService_4day_Response.Forecast.Length) {
                    pushValues (values, NullReasons.DivisionByZero);
                    return;
                }

                var forecast = webService_4day_Response.Forecast[divHours];

                if (forecast.WindDirection == null) {
                    values.WindDirect = NullReasons.Missing;
                } else {
                    values.WindDirect = forecast.WindDirection.Deg;
                }

                if (forecast.WindSpeed == null) {
                    values.WindSpeed = NullReasons.Missing;
                } else {
                    values.WindSpeed = forecast.WindSpeed.Mps;
                }

                if (forecast.Symbol == null) {
                    values.WeatherId = NullReasons.Missing;
                } else {
                    values.WeatherId = forecast.Symbol.Number;
                }

                if (forecast.Temperature == null) {
                    values.TempMin = NullReasons.Missing;
                    values.TempMax = NullReasons.Missing;
                    values.TempCur = NullReasons.Missing;
                } else {
                    values.TempMin = forecast.Temperature.Min;
                    values.TempMax = forecast.Temperature.Max;
                    values.TempCur = forecast.Temperature.Value;
                }

                if (forecast.Pressure == null) {
                    values.Pressure = NullReasons.Missing;
                } else {
                    values.Pressure = forecast.Pressure.Value;
                }

                if (forecast.Precipitation == null || forecast.Precipitation.Value == 0.0 ||
                    forecast.Precipitation.RainSnowNo == "none") {
                    values.SnowMm = 0.0;
                    values.RainMm = 0.0;
                } else {
                    if (forecast.Precipitation.RainSnowNo == "rain") {
                        values.SnowMm = 0.0;
                        values.RainMm = forecast.Precipitation.Value;
                    } else if (forecast.Precipitation.RainSnowNo == "snow") {
                        values.RainMm = 0.0;
                        values.SnowMm = forecast.Precipitation.Value;
                    }
                }

                if (forecast.Humidity == null) {
                    values.Humidity = NullReasons.Missing;
                } else {
                    values.Humidity = forecast.Humidity.Value;
                }

                if (forecast.Clouds == null) {
                    values.Clouds = NullReasons.Missing;
                } else {
                    values.Clouds = forecast.Clouds.All;
                }
            } else {
                pushValues (values, NullReasons.CommunicationError);
            }
        }

        private static void pushValues (OwmWeatherValues values, NullReasons nullReason) {
            values.IsOnline     = false;
            values.WindDirect   = nullReason;
            values.WindSpeed    = nullReason;
            values.WeatherId    = nullReason;
            values.TempMin      = nullReason;
            values.TempMax      = nullReason;
            values.TempCur      = nullReason;
            values.Pressure     = nullReason;
            values.Humidity     = nullReason;
            values.Clouds       = nullReason;
            values.SnowMm       = nullReason;
            values.RainMm       = nullReason;
        }

        private void sendTrace (object portObject, string text, Exception exc) {
            var port = portObject as PortBaseMfc;

            if (port != null)
                port.SendAndLogException (text, exc);
        }

        #region Web Services

        private void invokeWetterWebService (object portObject) {
            
            var port = portObject as OwmPortMfc;

            if (port != null)
                port.StatusInfo = "";

            if (Monitor.TryEnter (webService, 10000)) {
                XmlDocument webServiceDocument = null;

                var trace = portObject is PortBaseMfc ? ((PortBaseMfc)portObject).Trace : false;

                try {
                    if (port != null)
                        port.StatusInfo = "Entered";

                    webService.Function = OwmWebServiceClient.Functions.weather;
                    try {
                        webServiceDocument = webService.InvokeService (portObject);
                    } catch (Exception) {
                        //for retrying, some wearther services don´t provide correct response for the first call, a second call can return the correct data
                        webServiceDocument = webService.InvokeService(portObject);
                    }
                } catch (Exception e) {
                    if (port != null)
                        port.StatusInfo = "Could not connect: " + e.Message;
                    sendTrace (portObject, "Error on invoke service weather", e);
                } finally {
                    Monitor.Exit (webService);
                }

                if (webServiceDocument == null || webServiceDocument.DocumentElement == null) {
                    if (port != null && !port.StatusInfo.StartsWith ("Could not connect: "))
                        port.StatusInfo = "No document present";
                    webService_Online = false;
                    return;
                }

                webService_Online = true;

                if (port != null)
                    port.StatusInfo = "Deserialize";

                try {
                    using (var xmlNodeReader = new XmlNodeReader (webServiceDocument.DocumentElement)) {
                        webService_Response = (Current) currentXmlSerializer.Deserialize (xmlNodeReader);

                        if (port != null) {

                            var current = port.CurrentValues;

                            pushValues (current);

                            port.SetConnectorValues ();
                        }

                        foreach (OwmPortMfc timer in mTimers) {
                            if (timer.InHours == 0 && timer != portObject) {
                                var others = timer.CurrentValues;

                                pushValues (others);

                                timer.SetConnectorValues ();
                            }
                        }
                    }
                } catch (Exception e) {
                    if (port != null)
                        port.StatusInfo = "Could not deserialize: " + e.Message;
                    sendTrace (portObject, "Could not deserialize weather data.", e);
                }

                webServiceDocument.RemoveAll ();
            }
        }

        private DateTime gotWeatherWaitTime (object portObject) {
            DateTime result;
            if (webService_Online) {
                result = webService_invoked.
                    AddMinutes (2).
                    AddSeconds (-2);
                var timedPortObject = portObject as ITimedGetValue;

                if (timedPortObject != null) {
                    var timedValue = webService_invoked.
                        AddSeconds (timedPortObject.GetValueInterval);

                    if (timedValue > result) {
                        result = timedValue;
                    }
                }
            } else {
                result = webService_invoked.AddMinutes(1);
            }

            return result;
        }

        private void invoked4Days14Days (object portObject) {
            var owmPort = portObject as OwmPortMfc;

            if (owmPort != null)
                owmPort.StatusInfo = "";


            if (Monitor.TryEnter (webService, 10000)) {
                XmlDocument webServiceDocument = null;

                var trace = portObject is PortBaseMfc ? ((PortBaseMfc)portObject).Trace : false;

                try {

                    if (owmPort != null)
                        owmPort.StatusInfo = "Entered";

                    webService.Function = OwmWebServiceClient.Functions.forecast;
                    try {
                        webServiceDocument = webService.InvokeService (portObject);
                    } catch (Exception){
                        //for retrying, some wearther services don´t provide correct response for the first call, a second call can return the correct data
                        webServiceDocument = webService.InvokeService(portObject);
                    }
                } catch (Exception e) {
                    if (owmPort != null)
                        owmPort.StatusInfo = "Could not connect: " + e.Message;
                    sendTrace (portObject, "Error on invoke service forecast", e);
                } finally {
                    Monitor.Exit (webService);
                }

                if (webServiceDocument == null || webServiceDocument.DocumentElement == null) {
                    webService_4day_Online = false;
                    return;
                }

                webService_4day_Online = true;

                if (owmPort != null)
                    owmPort.StatusInfo = "Deserialize";

                try {
                    using (var xmlNodeReader = new XmlNodeReader (webServiceDocument.DocumentElement)) {
                        webService_4day_Response = (WeatherDataHourly) hourly4DayXmlSerializer.Deserialize (xmlNodeReader);

                        if (owmPort != null) {

                            var current = owmPort.CurrentValues;

                            var inHours = owmPort.InHours;

                            pushValues (current, inHours);

                            owmPort.SetConnectorValues ();
                        }

                        foreach (OwmPortMfc timer in mTimers) {
                            if (timer.InHours != 0 && timer != portObject) {
                                var others = timer.CurrentValues;

                                var inHours = timer.InHours;

                                pushValues (others, inHours);

                                timer.SetConnectorValues ();
                            }
                        }
                    }
                } catch (Exception e) {
                    if (owmPort != null)
                        owmPort.StatusInfo = "Could not deserialize: " + e.Message;
                    sendTrace (portObject, "Could not deserialize 4 day data.", e);
                }

                webServiceDocument.RemoveAll ();
            }
        }

        private DateTime gotForecast14Days4DayWaitTime (object portObject) {
            DateTime result;
            if (webService_4day_Online) {
                result = webService_4day_invoked.
                    AddMinutes (6).
                    AddSeconds (-2);
                var timedPortObject = portObject as ITimedGetValue;

                if (timedPortObject != null) {
                    var timedValue = webService_4day_invoked.
                        AddSeconds (timedPortObject.GetValueInterval);

                    if (timedValue > result) {
                        result = timedValue;
                    }
                }
            } else {
                result = webService_4day_invoked.AddMinutes(1);
            }

            return result;
        }

        private void invoked14Days(object portObject) {
            MonitorExt.Enter2 (mLockObject, portObject);
            try {
                var trace = portObject is PortBaseMfc ? ((PortBaseMfc)portObject).Trace : false;
                webService.Function = OwmWebServiceClient.Functions.daily;
				XmlDocument webServiceDocument = null;
				try {
					webServiceDocument = webService.InvokeService (portObject);
				} catch (Exception){
                    //for retrying, some wearther services don´t provide correct response for the first call, a second call can return the correct data
                    webServiceDocument = webService.InvokeService(portObject);
                }

                using (var xmlNodeReader = new XmlNodeReader (webServiceDocument.DocumentElement)) {
                    webService_14day_Response = (WeatherDataDaily) daily14XmlSerializer.Deserialize (xmlNodeReader);
                }

                webServiceDocument.RemoveAll ();
            } catch (Exception e) {
                sendTrace (portObject, "Could not get 14 day data.", e);
                throw;
            } finally {
                MonitorExt.Exit2 (mLockObject, portObject);
            }
        }

        #endregion
    }
}
