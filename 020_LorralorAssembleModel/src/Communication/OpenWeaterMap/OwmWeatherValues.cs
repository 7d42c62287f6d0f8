/*
 * Holds one set of received weather values: an online flag, sunrise, sunset and receive times, and
 * DoubleN readings for current, minimum and maximum temperature, humidity, pressure, wind, clouds,
 * weather id, rain and snow.
 */
using System;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication.OpenWeaterMap
{
    /// <summary>
    /// Empfangene Wetterwerte
    /// </summary>
    public class OwmWeatherValues
    {
        public bool IsOnline;
        public DateTime SunRise;
        public DateTime SunSet;
        public DateTime Received;
        public DoubleN TempCur;
        public DoubleN TempMin;
        public DoubleN TempMax;
        public DoubleN Humidity;
        public DoubleN Pressure;
        public DoubleN WindSpeed;
        public DoubleN WindDirect;
        public DoubleN Clouds;
        public DoubleN WeatherId;
        public DoubleN RainMm;
        public DoubleN SnowMm;
    }
}
