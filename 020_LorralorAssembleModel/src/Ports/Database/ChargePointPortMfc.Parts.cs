using System.IO;
using Lorralor.Assemble.Model.Compatibility;
using Velvodor.OCPP16.Enums;
using Velvodor.OCPP16.MessageBase;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// The charge point's texts, card numbers and meter-value choices, and its part in the charge
    /// optimizer.
    /// </summary>
    public partial class ChargePointPortMfc
    {
        /// <summary>
        /// The folder of allowed card numbers, one empty file a card, on the flash.
        /// </summary>
        private static readonly string CARDIDFILEPATH = Path.Combine(FlashMfc.VolumeName, "CardId") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Card numbers that card readers report for a stop and for a refused card.
        /// </summary>
        private const string CARDIDSTOP = "STOP";

        private const string CARDIDNOTALLOWED = "NOTALLOWED";

        /// <summary>
        /// The ID tag of a remote start from the server.
        /// </summary>
        private static class ConfigWM3Wallbox
        {
            public const string NEWIDTAG = "REMOTESTART";
        }

        /// <summary>
        /// The trace texts stand in a string table under their keys; the key is shown.
        /// </summary>
        private static string _STR(string key)
        {
            return "[" + key + "]";
        }

        /// <summary>
        /// State of charge of the vehicle in percent.
        /// </summary>
        private static bool IsSocSample(SampledValue sample)
        {
            return sample.Measurand == Measurands.SoC && sample.Unit == UnitsOfMeasure.Percent;
        }

        /// <summary>
        /// The imported energy meter reading at the outlet, in Wh as the meter connector counts.
        /// </summary>
        private static bool IsEnergySample(SampledValue sample)
        {
            return sample.Measurand == Measurands.EnergyActiveImportRegister && sample.Unit == UnitsOfMeasure.Wh && sample.Location != Locations.EV;
        }

        /// <summary>
        /// The charging power at the outlet, in kW as the power connector counts.
        /// </summary>
        private static bool IsPowerSample(SampledValue sample)
        {
            return sample.Measurand == Measurands.PowerActiveImport && sample.Unit == UnitsOfMeasure.kW && sample.Location != Locations.EV;
        }

        bool IChargePoint.Switch
        {
            get { return ((IChargePoint)this).OptimizerRelease; }
        }

        bool IChargePoint.DelayOn
        {
            get { return ((IChargePoint)this).OnDelayTicks.HasValue; }
        }

        bool IChargePoint.DelayOff
        {
            get { return ((IChargePoint)this).OffDelayTicks.HasValue; }
        }

        double IChargePoint.Power
        {
            get { return ((IChargePoint)this).CurrentPower; }
        }
    }
}
