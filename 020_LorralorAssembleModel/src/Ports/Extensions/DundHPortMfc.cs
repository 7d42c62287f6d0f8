using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// A smoke and heat exhaust control panel (D+H) on a serial interface: the driver polls the
    /// panel and writes the state of its lines (L1, L2), groups (G1 to G3), the central unit,
    /// battery and service timer to the output connectors; the DIL connectors hold the input bits
    /// (the Values enums). Refresh on restarts the polling of all values. ConfigType is the
    /// DundHPortTypes.
    /// </summary>
    public class DundHPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        [Flags]
        public enum DILG1Values { FY1 = 1, FX1 = 2, FY3 = 4, FX3 = 8, NOTAUS = 16, HAEND = 32, ZEIT = 64, KEY = 128 }

        [Flags]
        public enum DILL1Values { IN_ALA = 16, IN_RZUTASTER = 32, IN_XTAG = 64, IN_LRM = 128 }

        [Flags]
        public enum DILZentraleValues { IN_BEA = 1, IN_YSV = 2, IN_1S1 = 4, IN_1T1 = 8, IN_STOERANZ = 32, IN_NRT = 64, IN_BETRIEB = 128 }

        [Flags]
        public enum ErrorControllerValues
        {
            IN_L1Y3TAG = 1, IN_L1RZUTASTER = 2, IN_L1X3TAG = 4, IN_L1RESET = 8, IN_L1Y4TAG = 16, IN_L1ENDSCH = 32, IN_L1XTAG = 64,
            IN_L1LRM = 128, IN_ZESTOERUNG = 256
        }

        private const byte serVersion = 1;

        /// <summary>The panel has told which lines and groups are active.</summary>
        public bool Selector0Asked;

        public PortConnector Refresh;
        public PortConnector
            AkkuSpannung, AkkuSpannungLeerlauf, AkkuStatus, DILZentrale, ErrorController, G1DIL, G2DIL,
            G3DIL, G1StatusLaufrichtung, G2StatusLaufrichtung, G3StatusLaufrichtung, G1StatusLTLaufrichtung,
            G2StatusLTLaufrichtung, G3StatusLTLaufrichtung, L1DIL, L2DIL, StatusServiceTimer, ZaehlerAlarmL1,
            ZaehlerAlarmL2, ZaehlerGruppe1, ZaehlerGruppe2, ZaehlerGruppe3, ZaehlerStoerung, AlarmTemperatur,
            G1AlarmWireFault, G2AlarmWireFault, G3AlarmWireFault, G3Alarm, Group1Active, Group2Active,
            Group3Active, Linie1Active, Linie2Active, StatusServiceNotwendig, StatusServiceTimerOn,
            StatusZentraleOk, StoerungErdschluss, StoerungNetzausfall, L1Alarm, L1AlarmBruch, L1AlarmBUS,
            L1AlarmRM, L1AlarmRT, L1AlarmSchluss, L1StatusAbgeschaltet, L1StatusOk, L1StatusReset,
            L1StatusRTZUTaste, L1StoerungRMKurzschluss, L1StoerungRMLeitungsbruch, L1StoerungRTKurzschluss,
            L1StoerungRTLeitungsbruch, L2Alarm, L2AlarmBruch, L2AlarmBUS, L2AlarmRM, L2AlarmRT,
            L2AlarmSchluss, L2StatusAbgeschaltet, L2StatusOk, L2StatusReset, L2StatusRTZUTaste,
            L2StoerungRMKurzschluss, L2StoerungRMLeitungsbruch, L2StoerungRTKurzschluss,
            L2StoerungRTLeitungsbruch;

        public DundHPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.DundH)
        {
            InitDundHPortMfc();
        }

        public DundHPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.DundH)
        {
            InitDundHPortMfc();
        }

        private void InitDundHPortMfc()
        {
            GetValueInterval = 1000;
            Current = Output(1, PortConnectorValueTypes.Number);
            Refresh = new PortConnector(this, 11, true, false, PortConnectorValueTypes.Boolean);
            ConnectorList.Add(Refresh);
            AkkuSpannung = Output(12, PortConnectorValueTypes.Number);
            AkkuSpannungLeerlauf = Output(13, PortConnectorValueTypes.Number);
            AkkuStatus = Output(14, PortConnectorValueTypes.Number);
            DILZentrale = Output(15, PortConnectorValueTypes.Number);
            ErrorController = Output(16, PortConnectorValueTypes.Number);
            G1DIL = Output(17, PortConnectorValueTypes.Number);
            G2DIL = Output(18, PortConnectorValueTypes.Number);
            G3DIL = Output(19, PortConnectorValueTypes.Number);
            G1StatusLaufrichtung = Output(20, PortConnectorValueTypes.Number);
            G2StatusLaufrichtung = Output(21, PortConnectorValueTypes.Number);
            G3StatusLaufrichtung = Output(22, PortConnectorValueTypes.Number);
            G1StatusLTLaufrichtung = Output(23, PortConnectorValueTypes.Number);
            G2StatusLTLaufrichtung = Output(24, PortConnectorValueTypes.Number);
            G3StatusLTLaufrichtung = Output(25, PortConnectorValueTypes.Number);
            L1DIL = Output(26, PortConnectorValueTypes.Number);
            L2DIL = Output(27, PortConnectorValueTypes.Number);
            StatusServiceTimer = Output(28, PortConnectorValueTypes.Number);
            ZaehlerAlarmL1 = Output(29, PortConnectorValueTypes.Number);
            ZaehlerAlarmL2 = Output(30, PortConnectorValueTypes.Number);
            ZaehlerGruppe1 = Output(31, PortConnectorValueTypes.Number);
            ZaehlerGruppe2 = Output(32, PortConnectorValueTypes.Number);
            ZaehlerGruppe3 = Output(33, PortConnectorValueTypes.Number);
            ZaehlerStoerung = Output(34, PortConnectorValueTypes.Number);
            AlarmTemperatur = Output(35, PortConnectorValueTypes.Boolean);
            G1AlarmWireFault = Output(36, PortConnectorValueTypes.Boolean);
            G2AlarmWireFault = Output(37, PortConnectorValueTypes.Boolean);
            G3AlarmWireFault = Output(38, PortConnectorValueTypes.Boolean);
            G3Alarm = Output(39, PortConnectorValueTypes.Boolean);
            Group1Active = Output(40, PortConnectorValueTypes.Boolean);
            Group2Active = Output(41, PortConnectorValueTypes.Boolean);
            Group3Active = Output(42, PortConnectorValueTypes.Boolean);
            Linie1Active = Output(43, PortConnectorValueTypes.Boolean);
            Linie2Active = Output(44, PortConnectorValueTypes.Boolean);
            StatusServiceNotwendig = Output(45, PortConnectorValueTypes.Boolean);
            StatusServiceTimerOn = Output(46, PortConnectorValueTypes.Boolean);
            StatusZentraleOk = Output(47, PortConnectorValueTypes.Boolean);
            StoerungErdschluss = Output(48, PortConnectorValueTypes.Boolean);
            StoerungNetzausfall = Output(49, PortConnectorValueTypes.Boolean);
            L1Alarm = Output(50, PortConnectorValueTypes.Boolean);
            L1AlarmBruch = Output(51, PortConnectorValueTypes.Boolean);
            L1AlarmBUS = Output(52, PortConnectorValueTypes.Boolean);
            L1AlarmRM = Output(53, PortConnectorValueTypes.Boolean);
            L1AlarmRT = Output(54, PortConnectorValueTypes.Boolean);
            L1AlarmSchluss = Output(55, PortConnectorValueTypes.Boolean);
            L1StatusAbgeschaltet = Output(56, PortConnectorValueTypes.Boolean);
            L1StatusOk = Output(57, PortConnectorValueTypes.Boolean);
            L1StatusReset = Output(58, PortConnectorValueTypes.Boolean);
            L1StatusRTZUTaste = Output(59, PortConnectorValueTypes.Boolean);
            L1StoerungRMKurzschluss = Output(60, PortConnectorValueTypes.Boolean);
            L1StoerungRMLeitungsbruch = Output(61, PortConnectorValueTypes.Boolean);
            L1StoerungRTKurzschluss = Output(62, PortConnectorValueTypes.Boolean);
            L1StoerungRTLeitungsbruch = Output(63, PortConnectorValueTypes.Boolean);
            L2Alarm = Output(64, PortConnectorValueTypes.Boolean);
            L2AlarmBruch = Output(65, PortConnectorValueTypes.Boolean);
            L2AlarmBUS = Output(66, PortConnectorValueTypes.Boolean);
            L2AlarmRM = Output(67, PortConnectorValueTypes.Boolean);
            L2AlarmRT = Output(68, PortConnectorValueTypes.Boolean);
            L2AlarmSchluss = Output(69, PortConnectorValueTypes.Boolean);
            L2StatusAbgeschaltet = Output(70, PortConnectorValueTypes.Boolean);
            L2StatusOk = Output(71, PortConnectorValueTypes.Boolean);
            L2StatusReset = Output(72, PortConnectorValueTypes.Boolean);
            L2StatusRTZUTaste = Output(73, PortConnectorValueTypes.Boolean);
            L2StoerungRMKurzschluss = Output(74, PortConnectorValueTypes.Boolean);
            L2StoerungRMLeitungsbruch = Output(75, PortConnectorValueTypes.Boolean);
            L2StoerungRTKurzschluss = Output(76, PortConnectorValueTypes.Boolean);
            L2StoerungRTLeitungsbruch = Output(77, PortConnectorValueTypes.Boolean);
            CanChangeConfig = true;
        }

        private PortConnector Output(byte conId, PortConnectorValueTypes valueType)
        {
            PortConnector connector = valueType == PortConnectorValueTypes.Boolean ? new PortConnector(this, conId, false, true, valueType)
                : new PortConnector(this, conId, false, true, new PortConnectorValues(valueType, 0, 0d, int.MaxValue));
            ConnectorList.Add(connector);
            return connector;
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("DundHPortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
