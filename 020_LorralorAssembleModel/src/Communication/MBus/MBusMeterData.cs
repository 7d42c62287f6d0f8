namespace Lorralor.Assemble.Model.Communication.MBus {
    /// <summary>
    /// Kapselt den Wert eines Mbus-Zählers
    /// </summary>
    public class MBusMeterData {
        public string MeterID;
        public string MeterAdress;
        public string MeterMedium;
        public double[] MeterValues;
    }
}
