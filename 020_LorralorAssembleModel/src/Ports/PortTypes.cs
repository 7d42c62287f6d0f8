/*
 * Numbers each port kind as a ushort in several ranges: ports at 0, 1 and 7 to 103, Wago building
 * extensions from 400 to 499, pin kinds from 1000 to 1035, and placeholder and list kinds from
 * 3000. The list is not in numeric order, and some names are aliases of other members. Dummy, at
 * 0, is the default value.
 */
using System;

namespace Lorralor.Assemble.Model.Ports
{
    [Serializable]
    public enum PortTypes : ushort
    {
        Dummy = 0,
        Impuls = 21,
        Analog = 22,
        Phase = 23,
        Relais = 24,
        Temperature = 25,
        Thermo = 26,
        CpuPID = 27,
        Mixing = 28,
        Valve = 29,
        CpuPID010V = 32,
        /// <summary>
        /// FunctionBlock takes 1 although it is listed after 32; 2 to 6 are unused, and Message
        /// goes on at 7.
        /// </summary>
        FunctionBlock = 1,
        Message = 7,
        History = 8,
        MinMax = 9,
        Boolean = 10,
        Compare = 11,
        Compute = 12,
        Delay = 13,
        Parameter = 14,
        Sine = 15,
        Timer = 16,
        TimeRange = 17,
        Switch = 18,
        Heating = 19,
        Summary = 20,
        Heatlin = 30,
        FlipFlop = 31,
        Priority = 34,
        TimeRelais = 36,
        TimePhase = 37,
        /// <summary>
        /// Date (33) and Kwh (35) are listed between 37 and 47; together with Priority 34 and
        /// TimeRelais 36 they fill 33 to 37.
        /// </summary>
        Date = 33,
        Kwh = 35,
        /// <summary>
        /// MBus takes 47, between Hysterese 46 and Heatout 48.
        /// </summary>
        MBus = 47,
        Mux = 38,
        Emsel = 39,
        RaumTA = 40,
        Scale = 41,
        Wmz = 42,
        Convert = 43,
        NetRcv = 44,
        NetSnd = 45,
        Hysterese = 46,
        Heatout = 48,
        Memory = 49,
        Comment = 50,
        KNXIn = 51,
        KNXOut = 52,
        Cascade = 53,
        Calc = 54,
        Cascade2 = 55,
        Modbus = 56,
        Enocean = 57,
        Mixing2 = 58,
        TemperatureCustom = 59,
        Lan = 60,
        Event = 61,
        Bacnet = 62,
        Bit = 63,
        DundH = 65,
        CustomProtocol = 66,
        /// <summary>
        /// Sun takes 64 although it is listed after 65 and 66.
        /// </summary>
        Sun = 64,
        Roomi = 67,
        BusSlaveRcv = 68,
        BusSlaveSnd = 69,
        Codesys = 70,
        OpcXml = 71,
        /// <summary>
        /// Owm takes 75 although it is listed before 72, 73 and 74.
        /// </summary>
        Owm = 75,
        Jalousie = 72,
        Color = 73,
        Text = 74,
        FastDI = 76,
        Sms = 77,
        UpDownCounter = 78,
        Snmp = 79,
        Licht = 80,
        Smi = 81,
        File = 82,
        PID = 83,
        PID010V = 84,
        Plugin = 85,
        Nayax = 86,
        SystemState = 87,
        EnergyCommunity = 88,
        Invoice = 89,
        CardCheck = 90,
        ChargePoint = 91,
        DataTransfer = 92,
        Awattar = 93,
        EnergyData = 94,
        Alarm = 95,
        ChargeOptimizer = 96,
        OCPPClient = 97,
        MQTT = 98,
        MQTTIO = 99,
        Timetable = 100,
        SystemInfo = 101,
        ChargingStation = 102,
        /// <summary>
        /// Vehicle (103) is the highest code of the first range; 1 and 7 to 103 have no gaps, so
        /// 104 is the next free code.
        /// </summary>
        Vehicle = 103,

        #region Wago Building Extensions
        /// <summary>
        /// Wago building extension ports count up from 400, with WagoBuildingExtensions at the top
        /// of the range, 499.
        /// </summary>
        WagoThreePowerMeasure = 400,
        WagoDali = 401,
        WagoRBG = 402,
        /// <summary>
        /// The write port of the WAGO 652 module that InitializeModul acknowledges; its real code
        /// is not known, 403 is the next free one in the Wago range.
        /// </summary>
        WagoWrite = 403,
        WagoBuildingExtensions = 499,
        #endregion

        /// <summary>
        /// Pin kinds the designer's hardware assignment names (BasicPortBase.IsAssignableTo) and the
        /// bus-load estimate counts.
        /// </summary>
        ANALOG_INPUT = 1000, ANALOG_INPUT2 = 1001, ANALOG_OUTPUT = 1002, REAL = 1003, INTEGER = 1004,
        /// <summary>
        /// The pin kinds run from 1000 to 1035 without a gap.
        /// </summary>
        BINARY = 1005, PULSES = 1006, UPTR = 1007, RS485 = 1008, ZSS = 1009, SENSOR_NTC = 1010,
        SENSOR_CLASSIC = 1011, EXTENSION_DEW_POINT = 1012, EXTENSION_PRESSURE = 1013, ACTIVATE_HART = 1014,
        ACTIVATE_RTH_NOHART = 1015, NTC_ACTIVATE_RTH = 1016, HART_DATA = 1017, HART_CONFIG = 1018,
        HART_CALDATA = 1019, HART_CALDATA_CONFIG = 1020, HART_CMD_CA_197 = 1021, HART_CMD_CB_198 = 1022,
        HART_CMD_CC_199 = 1023, HART_CMD_CD_200 = 1024, HART_CMD_E2_227 = 1025, UART_SENSOR = 1026,
        SPOWER = 1027, STRING_RX = 1028, STRING_TX = 1029, CAN = 1030, CANRX = 1031, CANTX = 1032,
        /// <summary>
        /// EnOcean is an alias of Enocean (57) that differs only in case, so both names give the
        /// same number.
        /// </summary>
        PT_Output = 1033, PT_Group = 1034, PT_BcnetDevice = 1035, EnOcean = Enocean,

        /// <summary>
        /// Pin and port kinds the designer's module placeholders, reports and lists name.
        /// </summary>
        AnalogInput = 3000, AnalogOut = Analog, AnalogOutput = 3003,
        /// <summary>
        /// From 3000 up the numbers have gaps, among them 3001, 3002, 3008, 3009, 3012 and 3015.
        /// </summary>
        And34LogicGate = 3004, AndLogicGate = 3005, Anwesenheit = 3006, BacnetMassage = 3007,
        Byte2Marshaled = 3010, Co2Sensor = 3011,
        CurrentSensorWire = 3013, DALIAdress = 3014, DigitalIn = 3016,
        DigitalOut = 3017, DigitalOutSecure = 3018, Dimmer = 3019, Double = 3020, Double64 = 3021,
        Double64Marshaled = 3022, DoubleMarshalValue = 3023, DoubleMarshaled = 3024,
        DurchgangUndHoldetage = 3025, DynamicPin = 3026, ECatDynamic = 3027, ECatMarshaled = 3028,
        ECatValue = 3029, EMono = 3030, EStop = 3031, Ethernet = 3032, Exosip = 3033, Exosip64 = 3034,
        Exosip64Marshaled = 3035, ExosipMarshaled = 3036, ExtractionAirHumPressure = 3037, FieldPort = 3038,
        FlexibleAnalog = 3039, Int32 = 3041, Int64 = 3042, KnxFour = 3043,
        KnxThree = 3046, LVL = 3047, LoadLevel = 3048, MBusSlave = 3049,
        MarshalValue = 3050, MfcDouble = 3052, MfcDoubleMarshaled = 3053,
        MfcHfpDouble = 3054, MfcHfpDoubleMarshalled = 3055, MinMaxGate = 3056, NTC = 3057,
        OpenSwitch = 3060, Or34LogicGate = 3061, OrLogicGate = 3062, Output230 = 3063,
        Output24V = 3064, OutputGwOut = 3065, Pt1000 = 3066, PulseCounter = 3067, RJ45 = 3068,
        Resistance = 3069, Rs485 = 3070, TemperaturSensor = 3073,
        VisuPort = 3076, VoltageSensorWire = 3077,
        /// <summary>
        /// IsPort2 (3079) is the highest code, well inside the ushort range of 0 to 65535.
        /// </summary>
        Xor34LogicGate = 3078, IsPort2 = 3079
    }
}
