/*
 * Numbers every module kind as a ushort, in groups: the Futus, interface, Raspberry, Andino and
 * MECIO kinds below 256, the Beckhoff, Wago, Phoenix, Velvenex and Renvatro codes above them, and
 * the designer's kinds from 40001 up. Several names share one number (Undefined and Unknown with
 * NotDefined, Bert with BERT), so turning such a number back into a name can give any of them. The
 * default value 0 is NotDefined, not Unassigned. Within a group the codes are neither consecutive
 * nor in numeric order, so a kind must be found by its value.
 */
using System;

namespace Lorralor.Assemble.Model.Modules
{
    /// <summary>
    /// Where a kind is stored as its number, renumbering a member changes the kind that older data
    /// maps to.
    /// </summary>
    [Serializable]
    public enum ModulTypes : ushort
    {
        /// <summary>
        /// Unassigned is 1, distinct from NotDefined (0), which is the value a new or zeroed field
        /// holds.
        /// </summary>
        Unassigned = 1,

        /// <summary>
        /// The Futus codes are listed out of order: FutusPID takes 11 although it comes after 12
        /// and 13, and the Serie kinds take 21 to 24.
        /// </summary>
        FutusAnalog = 12,
        FutusPhase = 13,
        FutusPID = 11,
        FutusRelais = 14,
        FutusTemperature = 15,
        FutusAnalogOut = 16,
        FutusAnalogMix = 17,
        FutusSerieMix = 21,
        FutusSerieTemperatur = 22,
        FutusSerieRelais = 23,
        FutusSerieAnalog = 24,

        //Interfaces
        MBus = 91,
        /// <summary>
        /// Interface kinds run from MBus at 91 to MecMeter at 111 with no gaps.
        /// </summary>
        KNXIP = 92,
        KNXUSB = 93,
        KNXTinySerial = 94,
        ModbusRTU = 95,
        ModbusTCP = 96,
        EnoceanESP3 = 97,
        Bacnet = 98,
        DundH = 99,
        Custom = 100,
        Codesys = 101,
        OpcXml = 102,
        Dali = 103,
        Snmp = 104,
        EnoceanEVC = 105,
        CustomEthernet = 106,
        Smi = 107,
        Nayax = 108,
        OCPP = 109,
        MQTT = 110,
        MecMeter = 111,

        //Beckhoff
        Beckhoff8DI = 1408,
        Beckhoff16DI = 1809,
        Beckhoff1CNT = 1501,
        Beckhoff2CNT = 1512,
        Beckhoff8DO = 2408,
        Beckhoff16DO = 2809,
        Beckhoff2Relais30VDC24V = 2602,
        Beckhoff4Relais30VDCH = 2614,
        Beckhoff2Relais30VDC = 2622,
        Beckhoff2Relais300VDC24V = 2652,
        /// <summary>
        /// These two relay kinds have five-digit codes, 26422 and 26522, unlike the other Beckhoff
        /// codes.
        /// </summary>
        Beckhoff2Relais24V = 26422,
        Beckhoff2Relais24VH = 26522,
        Beckhoff2RelaisTriac24V = 2722,
        Beckhoff1Phase300VA = 2751,
        Beckhoff1Phase600VA = 2761,
        Beckhoff1Phase200VA = 2791,

        /// <summary>
        /// The Beckhoff blocks are grouped by kind, not sorted across blocks: the RTD codes 3201 to
        /// 3208 come before the analog inputs that start at 3021.
        /// </summary>
        Beckhoff1RTD = 3201,
        Beckhoff2RTD = 3202,
        Beckhoff4RTD = 3204,
        Beckhoff8RTD = 3208,

        Beckhoff1AI420mA = 3021,
        Beckhoff2AI420mA = 3022,
        Beckhoff1AI420mA24V = 3051,
        Beckhoff2AI420mA24V = 3052,
        Beckhoff4AI420mA = 3054,
        Beckhoff1AI010V = 3061,
        Beckhoff2AI010V = 3062,
        Beckhoff4AI010V = 3064,
        Beckhoff4AI420mA24V = 3454,
        Beckhoff8AI420mA24V = 3458,
        Beckhoff4AI010V24V = 3464,
        Beckhoff8AI010V24V = 3468,

        Beckhoff1AO010V = 4001,
        Beckhoff2AO010V = 4002,
        Beckhoff4AO010V = 4004,
        Beckhoff4AO010V24V = 4404,
        Beckhoff8AO010V24V = 4408,
        Beckhoff2AO010VH = 4602,
        Beckhoff1AO420mA = 4021,
        Beckhoff2AO420mA = 4022,
        Beckhoff4AO420mA = 4424,
        Beckhoff8AO420mA = 4428,

        //Raspberry
        RaspberryDigitalIn = 61,
        /// <summary>
        /// The Raspberry kinds 61 and 62, AndinoIO 63 and the MECIO kinds 71 and 72 sit below 256,
        /// with the Futus and interface codes.
        /// </summary>
        RaspberryDigitalOut = 62,

        AndinoIO = 63,
        MECIOE = 71,
        MECIO = 72,

        //Wago
        Wago1DII = 4041,
        /// <summary>
        /// Most Wago codes have three digits (404 to 652), but Wago1DII above is 4041, and the SMI
        /// and SRC kinds use 1630 to 3475.
        /// </summary>
        Wago4DI = 404,
        Wago8DI = 408,
        Wago16DI = 416,
        Wago2DIAlarm = 424,
        Wago4AIRTD = 450,
        Wago8AIRTD = 451,
        /// <summary>
        /// Wago4AI420mA (455), AnalogIn750_455 (40105) and WagoAnalogIn750_455 (40247) are three
        /// separate members, so comparing one with another is false even though all three names
        /// contain 455.
        /// </summary>
        Wago4AI420mA = 455,
        Wago4AI010V = 468,
        Wago3PowerMeasure = 494,
        Wago3PowerMeasureNLM = 495,
        Wago8AI420mA = 496,
        Wago8AI010V = 497,
        Wago2DO = 502,
        Wago8DO = 508,
        Wago2PWM = 511,
        Wago16DO = 516,
        Wago1DOR = 523,
        Wago2AO010V = 562,
        Wago2AO420mA = 563,
        Wago8AO010V = 597,
        /// <summary>
        /// WagoDali 647 and WagoMBus 649 differ from the interface kinds Dali 103 and MBus 91, and
        /// from the designer's Modul750_647 40185.
        /// </summary>
        WagoDali = 647,
        WagoMBus = 649,
        WagoRS485 = 652,

        WagoSMI = 1630,
        WagoSMILoVo = 1631,

        //WagoBuildingExtensions

        WagoSRCMain = 3112,
        WagoSRCBlind = 3151,
        WagoSRCLight = 3152,
        WagoSRCEnocean = 3475,

        //Phoenix IBIL I-Module
        PhoenixIBILAI2 = 30001,
        /// <summary>
        /// The Phoenix IBIL codes run from 30001 to 30027 without gaps, in the order listed.
        /// </summary>
        PhoenixIBILAI4 = 30002,
        PhoenixIBILAI8 = 30003,
        PhoenixIBILAO1 = 30004,
        PhoenixIBILAO2 = 30005,
        PhoenixIBIL24DI2 = 30006,
        PhoenixIBIL24DI4 = 30007,
        PhoenixIBIL24DI8 = 30008,
        PhoenixIBIL24DI16 = 30009,
        PhoenixIBIL24DI32 = 30010,
        PhoenixIBIL120DI1 = 30011,
        PhoenixIBIL230DI1 = 30012,
        PhoenixIBIL24DO2 = 30013,
        PhoenixIBIL24DO4 = 30014,
        PhoenixIBIL24DO8 = 30015,
        PhoenixIBIL24DO16 = 30016,
        PhoenixIBIL24DO32 = 30017,
        PhoenixIBILDO1AC = 30018,
        PhoenixIBILDO4AC = 30019,
        PhoenixIBIL24230DOR1 = 30020,
        PhoenixIBIL24230DOR4 = 30021,
        PhoenixIBIL24230DOR48bit = 30022,
        PhoenixIBIL2448DOR2 = 30023,
        PhoenixIBILTEMP2 = 30024,
        PhoenixIBILTEMP4 = 30025,
        PhoenixIBILTEMP8 = 30026,
        PhoenixIBILS0 = 30027,

        //Phoenix Axioline F Module
        PhoenixAXLSERTD4PT1000 = 2190,
        /// <summary>
        /// The Axioline codes are not sorted: the AXLSE names take 2190 and 5562 to 8497, and the
        /// AXLF names take 4545 and 18035 to 22072.
        /// </summary>
        PhoenixAXLFMAMBUS = 4545,
        PhoenixAXLSEDOR2W230 = 5562,
        PhoenixAXLSEAI4I420 = 8062,
        PhoenixAXLSEAI4U010 = 8104,
        PhoenixAXLSERTD4PT100 = 8106,
        PhoenixAXLSEAO4I420 = 8123,
        PhoenixAXLSEAO4U010 = 8126,
        PhoenixAXLSEDI161 = 8127,
        PhoenixAXLSERS485 = 8128,
        PhoenixAXLSEDO161 = 8129,
        PhoenixAXLSECNT1 = 8131,
        PhoenixAXLSESCA = 8134,
        PhoenixAXLSEDOR2W230EA = 8497,

        PhoenixAXLFRTD81F = 18077,
        PhoenixAXLFDI32 = 18035,
        PhoenixAXLFRTD41H = 18556,
        PhoenixAXLFRSUNI = 18666,
        PhoenixAXLFAI8 = 18064,
        PhoenixAXLFDI8DO81 = 21916,
        PhoenixAXLFDI8DO83 = 22071,
        PhoenixAXLFAI2AO2 = 22072,

        //Lorralor VELVENEX2020
        Velvenex2020B01 = 5700,
        /// <summary>
        /// The _H variants add 100 to the base code; for example, Velvenex2020E8DOR 5713 becomes 5813.
        /// </summary>
        Velvenex2020E16DI = 5710,
        /// <summary>
        /// Velvenex2020B01 (5700) stands alone, and the E kinds start at 5710; kinds with no _H
        /// variant, such as E16DI, E16XI and E16DOOC, leave their +100 code unused.
        /// </summary>
        Velvenex2020E16XI = 5711,
        Velvenex2020E8XI4AO = 5712,
        Velvenex2020E8XI4AO_H = 5812,
        Velvenex2020E8DOR = 5713,
        Velvenex2020E8DOR_H = 5813,
        /// <summary>
        /// E8DOHL takes 5725, the number after E4DOR 5724, although it is listed here; it has no _H
        /// partner, so 5825 is free.
        /// </summary>
        Velvenex2020E8DOHL = 5725,
        Velvenex2020E6DOW = 5714,
        Velvenex2020E6DOW_H = 5814,
        Velvenex2020E8DOOC = 5715,
        Velvenex2020E8DOOC_H = 5815,
        Velvenex2020E4AI4AO = 5716,
        Velvenex2020E4AI4AO_H = 5816,
        Velvenex2020E16DOOC = 5717,
        Velvenex2020E8AOU = 5718,
        Velvenex2020E8AOU_H = 5818,
        Velvenex2020E4DI4XI2AO2DO = 5719,
        Velvenex2020E4DI4XI2AO2DO_H = 5819,
        Velvenex2020E16NPTC = 5720,
        Velvenex2020E8DI4DO = 5721,
        Velvenex2020E8DI4DO_H = 5821,
        Velvenex2020E8DOOCP = 5722,
        Velvenex2020E8DOOCP_H = 5822,
        Velvenex2020E8DOTR = 5723,
        Velvenex2020E8DOTR_H = 5823,
        Velvenex2020E4DOR = 5724,
        Velvenex2020E4DOR_H = 5824,
        /// <summary>
        /// E3PWR stands apart at 5740 with no _H partner; 5726 to 5739 are unused.
        /// </summary>
        Velvenex2020E3PWR = 5740,

        //Renvatro
        RenvatroLeaflet = 10004,
        /// <summary>
        /// The Renvatro codes start at 10004 and have gaps.
        /// </summary>
        Renvatro4PWMOutput = 10005,
        Renvatro16Temperature = 10009,
        Renvatro8Relay = 10011,
        Renvatro4AnalogIO = 10019,

        /// <summary>
        /// Module kinds the designer's project conversion and hardware assignment name (none is
        /// NotDefined).
        /// </summary>
        NotDefined = 0, BERT = 40001, BERTblack = 40002, SRC = 40003, Bert = BERT, Bert_BiDirectional = 40005,
        /// <summary>
        /// The designer's kinds from BERT onward run 40001 to 40033; 40004 has no member, because
        /// Bert is an alias of BERT (40001), and Bert_BiDirectional takes 40005.
        /// </summary>
        ComSplit = 40006, DynamicComSplit = 40007, DynamicInOut = 40008, COLOR_DISPLAY = 40009,
        MODBUS_MASTER_RTU = 40010, MODBUS_SLAVE_RTU = 40011, PRESENCE_SENSOR = 40012,
        PRESENCE_SENSOR_COFLUENT = 40013, PERIPHERAL = 40014, PERIPHERAL_OPTIONAL = 40015,
        IMPULSE_INPUT = 40016, LIGHTSENSOR = 40017, SENSORUNIT = 40018, SENSORUNIT_CO2 = 40019,
        DUAL_SENSOR = 40020, SENSOR_EIB = 40021, SENSOR_ANALOG = 40022, BACNET_SENSOR = 40023,
        CO2_SENSOR = 40024, CO2_SENSOR_24 = 40025, CO2_SENSOR_WITH_RELAY = 40026, TEMPERATURE_SENSOR_24 = 40027,
        MODUL_CPU_RSS08 = 40028, MODUL_CPU_RSS60 = 40029, MODUL_CPU_ECOCIP_500 = 40030,
        /// <summary>
        /// After MODUL_GENERIC_MFC (40033) the numbers jump to the second designer block at 40100,
        /// leaving 40034 to 40099 unused.
        /// </summary>
        MODUL_CPU_ECOCIP_510 = 40031, MODUL_CPU_ECOCIP_530 = 40032, MODUL_GENERIC_MFC = 40033,

        /// <summary>
        /// Futus V24 and WM modules on the Futus Modbus bus. Their real codes are not known; these
        /// two are chosen below 256, as the driver compares them as bytes.
        /// </summary>
        V24 = 25,
        /// <summary>
        /// An unchecked conversion of a variable to byte keeps 25 and 26 as they are but keeps only
        /// the low byte of a larger code: Wago4DI 404 gives 404 − 256 = 148.
        /// </summary>
        WM = 26,

        /// <summary>
        /// Futus modules whose port modes the designer limits (PortFactory.CreateBasicPortControl).
        /// Their real codes are not known; like V24 and WM they are chosen below 256.
        /// </summary>
        FSEC622 = 27,
        /// <summary>
        /// With FSEC622 to VisioCan at 27 to 31, every code from 11 to 31 is taken except 18 to 20.
        /// </summary>
        FMU086 = 28,
        FSA635 = 29,
        FUM070 = 30,
        VisioCan = 31,

        /// <summary>
        /// Module kinds the designer's module classes, placeholders and lists name.
        /// </summary>
        Acceleration616 = 40100, Acceleration630 = 40101, Analog = 40102, AnalogIn750_450 = 40103,
        /// <summary>
        /// The second designer block runs from 40100 to 40248 in listing order; Undefined and
        /// Unknown inside it are aliases of NotDefined and take no number of their own.
        /// </summary>
        AnalogIn750_451 = 40104, AnalogIn750_455 = 40105, AnalogIn750_467 = 40106, AnalogIn750_468 = 40107,
        AnalogIn750_493 = 40108, AnalogIn750_496 = 40109, AnalogIn750_497 = 40110, AnalogInput = 40111,
        AnalogInput320 = 40112, AnalogInput332 = 40113, AnalogInput420 = 40114, AnalogInput433 = 40115,
        AnalogInput435 = 40116, AnalogInput540 = 40117, AnalogInput545 = 40118, AnalogInput546 = 40119,
        AnalogInputDecimal = 40120, AnalogMix = 40121, AnalogOut = 40122, AnalogOut750_511 = 40123,
        AnalogOut750_550 = 40124, AnalogOut750_562 = 40125, AnalogOut750_597 = 40126, AnalogOutput = 40127,
        AnalogOutput330 = 40128, AnalogOutput530 = 40129, BERTMini = 40130, BKModulAnalog = 40131,
        BKModulCo2 = 40132, BKModulDigitalAktivierend = 40133, BKModulDigitalAusgang = 40134,
        BKModulDigitalDeaktivierend = 40135, BKModulFeuchte = 40136, BKModulLuefter = 40137,
        BKModulProzess = 40138, BKModulTemperatur = 40139, BeckhoffTemperature = 40140,
        BeckhoffThermoModul = 40141, BuildingTechnologyDali = 40142, CoDeSys = 40143, Combi750_3112 = 40144,
        DALI = 40145, DataModule = 40146, DigIn750_404 = 40147, DigIn750_408 = 40148, DigIn750_416 = 40149,
        DigIn750_424 = 40150, DigIn750_430 = 40151, DigInOut750_3151 = 40152, DigInOut750_3152 = 40153,
        DigOut750_502 = 40154, DigOut750_508 = 40155, DigOut750_516 = 40156, DigOut750_530 = 40157,
        DigitalInput = 40158, DigitalInput311 = 40159, DigitalOutput = 40160, DurchgangUndHoldetage = 40161,
        ECatCoupler = 40162, ECatCouplerCompact = 40163, EnOceanEVC = 40164, Expansion = 40165,
        FestoEthernet = 40166, FestoSerial = 40167, Frequency = 40168, Frequency430 = 40169,
        FutusBert = 40170, FutusBertMini = 40171, FutusProcessModul = 40172, FutusSeriePlus = 40173,
        /// <summary>
        /// KNX (40175) and Knx (40176) differ only in case, as do CoDeSys and Codesys, DALI and
        /// Dali, and EnOceanEVC and EnoceanEVC. Unlike Bert and BERT, each pair has two different
        /// numbers, so a name lookup that ignores case can't tell the two members apart.
        /// </summary>
        Helios750_7X6 = 40174, KNX = 40175, Knx = 40176, MA4AI = 40177, MA4AO = 40178, MUXAN = 40179,
        MUXAO = 40180, MUXIN = 40181, Modbus = 40182, Modul750_3475 = 40183, Modul750_4041 = 40184,
        Modul750_647 = 40185, Modul750_649 = 40186, PFS004Q1 = 40187, PFS004Q2 = 40188,
        PFS310MFD3PController = 40189, PFS310MFDController = 40190, PFS340MFD = 40191, PFS340MFD3P = 40192,
        PFS620UMFC = 40193, PFS620UMFCF = 40194, PT100Temperature = 40195, PT100Temperature600 = 40196,
        Phase = 40197, PhoenixModulAnalogIn = 40198, PhoenixModulAnalogOut = 40199,
        PhoenixModulDigitalIn = 40200, PhoenixModulDigitalOut = 40201, PhoenixModulImpuls = 40202,
        PhoenixModulPhase = 40203, PhoenixModulRelais = 40204, PhoenixModulTemperature = 40205,
        PhoenixModulThermo = 40206, Pid = 40207, PwrMeas750_494 = 40208, PwrMeas750_495 = 40209,
        PwrSply750_602 = 40210, Relais750_504 = 40211, Relais750_523 = 40212, RelayOutput342 = 40213,
        SmiSlave = 40214, TemperatureController = 40215, ThermoElementType = 40216, Undefined = NotDefined,
        UniversalModulMFC = 40217, Unknown = NotDefined, Velvenex2020F16SW = 40218,
        Velvenex2020F32LED = 40219, Velvenex2020F8POT = 40220, VirtualInput = 40221, VirtualOutput = 40222,
        W750_D852_0247 = 40223, W750_M866_1249 = 40224, W750_Z859_1234 = 40225, W752_RTD_4225 = 40226,
        W753_AI4_0077 = 40227, W753_AO4_1551 = 40228, W753_DI6_0050 = 40229, W753_DIO8_3316 = 40230,
        W753_DO8_DF_0400 = 40231, W753_RTD_4775 = 40232, W757_AI4_5118 = 40233, W757_AI8_2794_S = 40234,
        W757_AO2_5179 = 40235, W757_AO4_2696 = 40236, W757_AO4_2696_S = 40237, W757_CAN_2958 = 40238,
        W757_DI32_2710 = 40239, W757_DO16_2302 = 40240, W757_DO2_2454 = 40241, W757_DO4_2732 = 40242,
        W757_Drehgeber_4813 = 40243, W757_PR_5595 = 40244, W757_PT100_4237 = 40245, W757_SRO6_2609 = 40246,
        WagoAnalogIn750_455 = 40247, WagoSoft750_485 = 40248
    }
}
