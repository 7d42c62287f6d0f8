using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.OpenWeaterMap
{
    /// <summary>
    /// WebClient that sets a request timeout on every request it creates.
    /// </summary>
    public class WebClientWithTimeout : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest wr = base.GetWebRequest(address);
            // 100000 ms is 100 seconds; DownloadString blocks the calling thread at most this long
            // before it throws, and that exception is caught and logged below.
            wr.Timeout = 100000; // timeout in milliseconds (ms) 
            return wr;
        }
    }

    /// <summary>
    /// Builds the query for the weather service from its properties, fetches the XML and parses it
    /// into one XmlDocument that the instance reuses.
    /// </summary>
    public class OwmWebServiceClient
    {
        /// <summary>
        /// Funktion wer angesprochen werden soll
        /// </summary>
        private Functions _oFunction;
        /// <summary>
        /// Spracheinstellung
        /// </summary>
        private Languages _oLanguage;
        /// <summary>
        /// API KEY
        /// </summary>
        private string _strAppid;
        /// <summary>
        /// CityID (ohne CutyName & Country)
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        private Int32? _iCityId;
        /// <summary>
        /// Geogr. Länge * 10 (ohne CutyName & Country), Latitude hierzu
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        private double? _oLongitude;
        /// <summary>
        /// Geogr. Breite * 10 (ohne CutyName & Country), Longitude hierzu
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        private Double? _iLatitude;
        /// <summary>
        /// Stadtname (ohne Länder!), Country hierzu falls vorhanden
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        private String _strCityName;
        /// <summary>
        /// zB. "DEU", CityName hierzu falls vorhanden
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        private String _strCountry;
        /// <summary>
        /// Anzahl der Tage im Function = daily
        /// </summary>
        private int _iDailyForecastDays;

        private TraceLockObject _oDebugLock = new TraceLockObject("OwmWebServiceClient_DebugLock");

        /// <summary>
        /// A single document that every call reloads, so a caller holding an earlier result sees it
        /// replaced by the next successful call.
        /// </summary>
        private XmlDocument _oResult = new XmlDocument();

        private string _strBaseUrl = "http://api.openweathermap.org/data/2.5/";

        /// <summary>
        /// Daily forecasts ask for 7 days unless DailyForecastDays is changed.
        /// </summary>
        public OwmWebServiceClient()
        {
            //Auf 7 Tage vorher einstellen
            _iDailyForecastDays = 7;
        }

        /// <summary>
        /// Funktion wer angesprochen werden soll
        /// </summary>
        public OwmWebServiceClient.Functions Function
        {
            get { return _oFunction; }
            set { _oFunction = value; }
        }

        /// <summary>
        /// Spracheinstellung
        /// </summary>
        public OwmWebServiceClient.Languages Language
        {
            get { return _oLanguage; }
            set { _oLanguage = value; }
        }

        /// <summary>
        /// API KEY
        /// </summary>
        public string Appid
        {
            get {
               
                return _strAppid; 
            }
            set { _strAppid = value; }
        }

        /// <summary>
        /// CityID (ohne CutyName & Country)
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        public Int32? CityId
        {
            get { return _iCityId; }
            set { _iCityId = value; }
        }

        /// <summary>
        /// Geogr. Länge * 10 (ohne CutyName & Country), Latitude hierzu
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        public double? Longitude
        {
            get { return _oLongitude; }
            set { _oLongitude = value; }
        }

        /// <summary>
        /// Geogr. Breite * 10 (ohne CutyName & Country), Longitude hierzu
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        public Double? Latitude
        {
            get { return _iLatitude; }
            set { _iLatitude = value; }
        }

        /// <summary>
        /// Stadtname (ohne Länder!), Country hierzu falls vorhanden
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        public String CityName
        {
            get { return _strCityName; }
            set { _strCityName = value; }
        }

        /// <summary>
        /// zB. "DEU", CityName hierzu falls vorhanden
        /// http://openweathermap.org/help/city_list.txt
        /// </summary>
        public String Country
        {
            get { return _strCountry; }
            set { _strCountry = value; }
        }

        /// <summary>
        /// Anzahl der Tage im Function = daily
        /// </summary>
        public int DailyForecastDays
        {
            get { return _iDailyForecastDays; }
            set { _iDailyForecastDays = value; }
        }

        /// <summary>
        /// Forwards the message only when the port is a PortBaseMfc; any other object, or null,
        /// drops it without a message.
        /// </summary>
        private void DebugOnly(Object oPort, String strDebugMessage)
        {
            PortBaseMfc oPortMfc = oPort as PortBaseMfc;
            if (oPortMfc != null) oPortMfc.SendCurrentPortValueMessage(strDebugMessage);
        }

        private void DebugOnly(Object oPort, String strErrorMessage, Exception ex)
        {
            var portBaseMfc = oPort as PortBaseMfc;
            if (portBaseMfc != null) portBaseMfc.SendAndLogException(strErrorMessage, ex);
        }



        /// <summary>
        /// Aufruf des Web Service
        /// </summary>
        public XmlDocument InvokeService(object port)
        {
            MonitorExt.Enter2(_oDebugLock, port);
            try
            {
                using (WebClientWithTimeout webClient = new WebClientWithTimeout())
                {
                    webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                    StringBuilder sbUrl = new StringBuilder(_strBaseUrl);

                    // Daily gets the extra "/forecast" segment ahead of the function name; weather
                    // and forecast use the function name alone after the base URL.
                    if (this.Function == Functions.daily) sbUrl.Append("/forecast"); //nur bei daily!
                    sbUrl.Append(Function);

                    // Coordinates take precedence over the city name. The non-short-circuit & has
                    // the same result as && here because both operands are plain null checks.
                    if (this.Longitude != null & this.Latitude != null)
                    {
                        // InvariantCulture keeps the decimal point; a culture with a decimal
                        // comma, such as German, would otherwise send "48,1".
                        webClient.QueryString.Add("lat", this.Latitude.Value.ToString(CultureInfo.InvariantCulture));
                        webClient.QueryString.Add("lon", this.Longitude.Value.ToString(CultureInfo.InvariantCulture));
                    }
                    else if (string.IsNullOrWhiteSpace(this.CityName) == false)
                    {
                        if (string.IsNullOrWhiteSpace(this.Country))
                            webClient.QueryString.Add("q", this.CityName);
                        else
                            webClient.QueryString.Add("q", this.CityName + "," + this.Country);
                    }
                    else
                        throw new ArgumentNullException("Sie müssen auf jeden Fall CityId ODER Lon/Lat angeben!");

                    // cnt is only meaningful for the daily function and is sent with nothing else.
                    if (this.Function == Functions.daily)
                        webClient.QueryString.Add("cnt", this.DailyForecastDays.ToString());

                    webClient.QueryString.Add("lang", this.Language.ToString());

                    // The key is left out when it is blank, so the request goes out without
                    // authentication.
                    if (!string.IsNullOrWhiteSpace(this.Appid))
                        webClient.QueryString.Add("APPID", this.Appid);

                    // Metric units and XML mode are fixed; the caller always parses the result as
                    // XML.
                    webClient.QueryString.Add("units", "metric");
                    webClient.QueryString.Add("mode", "xml");


                    var url = sbUrl.ToString();
                    PortBaseMfc portBaseMfc = port as PortBaseMfc;
                    Boolean isTrace = portBaseMfc != null && portBaseMfc.Trace;
                    string values = null;
                    // The trace text is built only when the port traces, and the key is masked as
                    // "***" so it never reaches the log.
                    if (isTrace)
                    {
                        string parameters = string.Join("; ", webClient.QueryString.Cast<string>().Select(k => k + "=" + (k == "APPID" ? "***" : webClient.QueryString[k])));
                        values = url + " (" + parameters;
                    }

                    string strResult = string.Empty;

                    try
                    {
                        strResult = webClient.DownloadString(url);
                        if (isTrace) DebugOnly(port, "webClient.DownloadString " + values + " RESULT: " + strResult);
                    }
                    catch (Exception ex)
                    {
                        DebugOnly(port, "webClient.DownloadString " + values, ex);
                    }

                    if (string.IsNullOrEmpty(strResult)) return null;

                    try
                    {
                        _oResult.LoadXml(strResult);
                        return _oResult;
                    }
                    catch (Exception ex)
                    {
                        DebugOnly(port, "Result is not XML " + values + " RESULT: " + strResult, ex);
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only errors outside the inner handlers get here, such as the missing-location
                // exception, and they are rethrown after logging.
                DebugOnly(port, "Exception thrown!", ex);
                throw;
            }
            finally
            {
                // Released in finally so a thrown exception cannot leave the lock held for later
                // calls.
                MonitorExt.Exit2(_oDebugLock, port);
            }
        }

        /// <summary>
        /// Funktionen
        /// </summary>
        public enum Functions
        {
            /// <summary>
            /// Aktuelles Wetter
            /// </summary>
            weather,
            /// <summary>
            /// Vorhersage alle 3 Stunden
            /// </summary>
            forecast,
            /// <summary>
            /// Vorhersage Tageweise
            /// </summary>
            daily
        }

        /// <summary>
        /// Speracheinstellungen
        /// </summary>
        public enum Languages
        {
            en,
            /// <summary>
            /// Russisch
            /// </summary>
            ru,
            /// <summary>
            /// Italienisch
            /// </summary>
            it,
            /// <summary>
            /// Spanisch
            /// </summary>
            es,
            /// <summary>
            /// Ukrainisch
            /// </summary>
            uk,
            /// <summary>
            /// Deutsch
            /// </summary>
            de,
            /// <summary>
            /// Portugisich
            /// </summary>
            pt,
            /// <summary>
            /// Rumänisch
            /// </summary>
            ro,
            /// <summary>
            /// Polnisch
            /// </summary>
            pl,
            /// <summary>
            /// Finnisch
            /// </summary>
            fi,
            /// <summary>
            /// Niederländisch
            /// </summary>
            nl,
            /// <summary>
            /// Franzosisch
            /// </summary>
            fr,
            /// <summary>
            /// Bulgarisch
            /// </summary>
            bg,
            /// <summary>
            /// Schwedisch
            /// </summary>
            sv,
            /// <summary>
            /// Türkisch
            /// </summary>
            tr,
            /// <summary>
            /// Kroatisch
            /// </summary>
            hr,
            /// <summary>
            /// Katalanisch
            /// </summary>
            ca
        }

        /// <summary>
        /// Precipitations
        /// </summary>
        public enum Precipitations
        {
            /// <summary>
            /// i.O.
            /// </summary>
            no,
            /// <summary>
            /// Regen
            /// </summary>
            rain,
            /// <summary>
            /// Schnee
            /// </summary>
            snow
        }

        public class Parameter
        {
            string _strName;
            string _strValue;

            public string Name
            {
                get { return _strName; }
                set { _strName = value; }
            }

            public string Value
            {
                get { return _strValue; }
                set { _strValue = value; }
            }

            public Parameter() { }
        }

        /// <summary>
        /// Einziger Delegate kann vom Framework aufgerufen werden
        /// </summary>
        public delegate XmlDocument DelegateInvokeService(object Port);
    }
}
