/*
 * Assignable port kinds as a 64-bit flags set, each named kind other than None being one bit, with
 * extension methods that sort a value into the designer's groups. Every group test passes the
 * value and the group's bits to Any, so a value with bits from two groups is true for both, and a
 * kind such as ManualMode or WMZ is in no group. With CAN_Receive at bit 63, all 64 bits carry a
 * name, so a new kind has no free bit.
 */
using System;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Typen der Geräteports denen Restsourcen zugewiesen werden können.
    /// </summary>
    [Serializable]
    [System.Flags]
    public enum AssignablePortTypes : ulong
    {
        /// <summary>
        /// None is 0, the default value, and every group test is false for it.
        /// </summary>
        None = 0,
        RTD = 1,
        Resistence = 2,
        AI010V = 4,
        AI420mA = 8,
        AIPWM = 16,
        AO010V = 32,
        AO420mA = 64,
        AOPWM = 128,
        DI = 256,
        DO = 512,
        ManualMode = 1024,
        Phase = 2048,
        Impuls = 4096,
        Thermo = 8192,
        /// <summary>
        /// WMZ jumps from bit 13 to bit 20 (1048576 = 1 &lt;&lt; 20); bits 14 to 19 go to
        /// Sensor_NTC through Resistor_7 below.
        /// </summary>
        WMZ = 1048576,
        PID010V = 2097152,
        CPUPID = 4194304,
        CPUPID010V = 8388608,
        PowerMeasure = 16777216,
        PowerMeasureNL = 33554432,
        DundH = 67108864,
        Bacnet = 1073741824,
        /// <summary>
        /// Custom is 1 &lt;&lt; 31, and from here on the literals exceed int.MaxValue; they fit
        /// only because the underlying type is ulong.
        /// </summary>
        Custom = 2147483648,
        Codesys = 4294967296,
        Dali = 8589934592,
        Encoean = 17179869184,
        KNX = 34359738368,
        MBus = 68719476736,
        Modbus = 137438953472,
        OPC = 274877906944,
        SNMP = 549755813888,
        SMI = 1099511627776,
        Nayax = 2199023255552,
        OCPP = 4398046511104,
        MQTT = 8796093022208,

        /// <summary>
        /// The pin kinds the designer's hardware assignment asks for (BasicPortBase.IsAssignableTo).
        /// </summary>
        Sensor_NTC = 1uL << 14, Resistor_1 = 1uL << 15, Resistor_2 = 1uL << 16, Resistor_3 = 1uL << 17,
        Resistor_6 = 1uL << 18, Resistor_7 = 1uL << 19, Resistor_8 = 1uL << 26, Humitidy = 1uL << 27,
        /// <summary>
        /// The uL suffix keeps each shift 64-bit. As an int, 1 &lt;&lt; 44 would shift by 44 &amp;
        /// 31 = 12 and give 4096, which is the value of Impuls.
        /// </summary>
        Pressure = 1uL << 28, Temperature_NTC_UNI_V = 1uL << 29, Bus_UART = 1uL << 44, Bus_Slave = 1uL << 45,
        ActivateSensor = 1uL << 46, SpecificData = 1uL << 47, HART_Data_1 = 1uL << 48,
        HART_CalData_1 = 1uL << 49, HART_CMD_CA = 1uL << 50, HART_CMD_CB = 1uL << 51, HART_CMD_CC = 1uL << 52,
        HART_CMD_CD = 1uL << 53, HART_CMD_E2 = 1uL << 54, UART_Sensor = 1uL << 55, SPS_15V = 1uL << 56,
        NTC_Activate = 1uL << 57, UART_Rx_Tx_Data = 1uL << 58, Zss_3 = 1uL << 59, Act_Rth_Nohart = 1uL << 60,
        /// <summary>
        /// CAN_Receive takes bit 63, the top bit, and Analog is an alias of AO010V, not a bit of
        /// its own.
        /// </summary>
        CAN_Receiver = 1uL << 61, CAN_Transmitter = 1uL << 62, CAN_Receive = 1uL << 63, Analog = AO010V,
        /// <summary>
        /// These aliases reuse the bits of DO, RTD, Modbus, None and DI, so they pass the same
        /// group tests as those members.
        /// </summary>
        Digital_Out = DO, Temperature = RTD, Bus_Master = Modbus, eNone = None, eInput = DI, eOutput = DO
    }

    /// <summary>
    /// The groups the designer lists unassigned ports by (AssignablePortCounts): a kind belongs
    /// to a group when it has one of the group's bits.
    /// </summary>
    public static class AssignablePortTypesGroups
    {
        /// <summary>
        /// Any is true when type and group share at least one bit. For type DO (512) and group DO,
        /// 512 &amp; 512 = 512, so IsDO is true; for DI (256), 256 &amp; 512 = 0, so it is false.
        /// </summary>
        private static bool Any(AssignablePortTypes type, AssignablePortTypes group) => (type & group) != AssignablePortTypes.None;

        public static bool IsDO(this AssignablePortTypes type) => Any(type, AssignablePortTypes.DO);
        /// <summary>
        /// PID010V counts as an analog output, while CPUPID010V belongs to IsMCU.
        /// </summary>
        public static bool IsAO(this AssignablePortTypes type) => Any(type, AssignablePortTypes.AO010V | AssignablePortTypes.AO420mA | AssignablePortTypes.AOPWM | AssignablePortTypes.PID010V);
        public static bool IsMCU(this AssignablePortTypes type) => Any(type, AssignablePortTypes.CPUPID | AssignablePortTypes.CPUPID010V);
        public static bool IsMI(this AssignablePortTypes type) => Any(type, AssignablePortTypes.RTD | AssignablePortTypes.Resistence | AssignablePortTypes.Thermo | AssignablePortTypes.Sensor_NTC
            | AssignablePortTypes.Resistor_1 | AssignablePortTypes.Resistor_2 | AssignablePortTypes.Resistor_3 | AssignablePortTypes.Resistor_6 | AssignablePortTypes.Resistor_7
            | AssignablePortTypes.Resistor_8 | AssignablePortTypes.Humitidy | AssignablePortTypes.Pressure | AssignablePortTypes.Temperature_NTC_UNI_V);
        /// <summary>
        /// Impuls and Phase count as digital inputs.
        /// </summary>
        public static bool IsDI(this AssignablePortTypes type) => Any(type, AssignablePortTypes.DI | AssignablePortTypes.Impuls | AssignablePortTypes.Phase);
        public static bool IsAI(this AssignablePortTypes type) => Any(type, AssignablePortTypes.AI010V | AssignablePortTypes.AI420mA | AssignablePortTypes.AIPWM);
        public static bool IsCAN(this AssignablePortTypes type) => Any(type, AssignablePortTypes.CAN_Receiver | AssignablePortTypes.CAN_Transmitter | AssignablePortTypes.CAN_Receive);
        public static bool IsVLNetwork(this AssignablePortTypes type) => Any(type, AssignablePortTypes.Bacnet | AssignablePortTypes.Codesys | AssignablePortTypes.KNX | AssignablePortTypes.OPC
            | AssignablePortTypes.SNMP | AssignablePortTypes.OCPP | AssignablePortTypes.Custom);
        public static bool IsBridge(this AssignablePortTypes type) => Any(type, AssignablePortTypes.DundH | AssignablePortTypes.Dali | AssignablePortTypes.Encoean | AssignablePortTypes.MBus
            | AssignablePortTypes.SMI | AssignablePortTypes.Nayax);
        /// <summary>
        /// Bus_Slave joins Modbus here, and Bus_Master passes too because it is Modbus itself.
        /// </summary>
        public static bool IsMODBUS(this AssignablePortTypes type) => Any(type, AssignablePortTypes.Modbus | AssignablePortTypes.Bus_Slave);
        /// <summary>
        /// MQTT has a group of its own and is in neither IsVLNetwork nor IsBridge.
        /// </summary>
        public static bool IsMQTT(this AssignablePortTypes type) => Any(type, AssignablePortTypes.MQTT);
        public static bool IsSerial(this AssignablePortTypes type) => Any(type, AssignablePortTypes.Bus_UART | AssignablePortTypes.UART_Sensor | AssignablePortTypes.UART_Rx_Tx_Data);
    }
}
