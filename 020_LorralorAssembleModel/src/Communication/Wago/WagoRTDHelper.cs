using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Ports.Futus;

namespace Lorralor.Assemble.Model.Communication.Wago
{
    /// <summary>
    /// Plausibility of the readings of a WAGO RTD terminal. A reading outside the range of its
    /// sensor type (taken from the type's name, e.g. Ni1000T60250 = -60..250 degrees; platinum
    /// sensors -200..850, the other nickel sensors -60..250, KTY10 -50..150) is no temperature: a
    /// broken wire reads above it (no sensor), a short circuit below it (out of range).
    /// </summary>
    public static class WagoRTDHelper
    {
        public static NullReasons CheckSensorValueByType(TemperaturePortType type, DoubleN value)
        {
            if ((object)value == null)
                return NullReasons.NoValue;
            if (!value.HasValue)
                return value.NullReason;
            double min, max;
            switch (type)
            {
                case TemperaturePortType.KTY10:
                case TemperaturePortType.Ni1000T50150:
                case TemperaturePortType.Ni1000T50150LS:
                    min = -50;
                    max = 150;
                    break;
                case TemperaturePortType.Ni100:
                case TemperaturePortType.Ni120:
                case TemperaturePortType.Ni1000T60250:
                case TemperaturePortType.Ni1000T60250LS:
                    min = -60;
                    max = 250;
                    break;
                case TemperaturePortType.PT1000:
                case TemperaturePortType.Pt100:
                case TemperaturePortType.Pt200:
                case TemperaturePortType.Pt500:
                case TemperaturePortType.Pt1000T200850:
                    min = -200;
                    max = 850;
                    break;
                default:
                    return NullReasons.HasValue;
            }
            if (value.Value > max)
                return NullReasons.NoInputSensor;
            if (value.Value < min)
                return NullReasons.OutOfRange;
            return NullReasons.HasValue;
        }
    }
}
