using System;

namespace Lorralor.Assemble.Model.Modules
{
    [Serializable]
    public enum ModulTypes : ushort
    {
        /// <summary>
        /// Unassigned is 1, so zero is not a defined module type.
        /// </summary>
        Unassigned = 1,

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
        /// The interface modules sit in the contiguous range 91 to 111; add new interfaces after
        /// MecMeter.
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
        /// <summary>
        /// Beckhoff codes are derived from the terminal numbers. Beckhoff2Relais24V is 26422 and
        /// Beckhoff2Relais24VH is 26522, both outside the usual four-digit range.
        /// </summary>
        Beckhoff16DI = 1809,
        Beckhoff1CNT = 1501,
        Beckhoff2CNT = 1512,
        Beckhoff8DO = 2408,
        Beckhoff16DO = 2809,
        Beckhoff2Relais30VDC24V = 2602,
        Beckhoff4Relais30VDCH = 2614,
        Beckhoff2Relais30VDC = 2622,
        Beckhoff2Relais300VDC24V = 2652,
        Beckhoff2Relais24V = 26422,
        Beckhoff2Relais24VH = 26522,
        Beckhoff2RelaisTriac24V = 2722,
        Beckhoff1Phase300VA = 2751,
        Beckhoff1Phase600VA = 2761,
        Beckhoff1Phase200VA = 2791,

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
        /// The Raspberry, Andino and MECIO codes fall between the Futus and interface ranges.
        /// </summary>
        RaspberryDigitalOut = 62,

        AndinoIO = 63,
        MECIOE = 71,
        MECIO = 72,

        //Wago
        Wago1DII = 4041,
        /// <summary>
        /// Wago1DII is 4041, while Wago4DI is 404, so the two do not share a prefix pattern.
        /// </summary>
        Wago4DI = 404,
        Wago8DI = 408,
        Wago16DI = 416,
        Wago2DIAlarm = 424,
        Wago4AIRTD = 450,
        Wago8AIRTD = 451,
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
        /// The Phoenix IBIL codes run consecutively from 30001 to 30027.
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
        /// The Axioline codes are listed out of numeric order; check for duplicates before adding
        /// one.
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
        Velvenex2020E16XI = 5711,
        Velvenex2020E8XI4AO = 5712,
        Velvenex2020E8XI4AO_H = 5812,
        Velvenex2020E8DOR = 5713,
        Velvenex2020E8DOR_H = 5813,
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
        ComSplit = 40006, DynamicComSplit = 40007, DynamicInOut = 40008, COLOR_DISPLAY = 40009,
        MODBUS_MASTER_RTU = 40010, MODBUS_SLAVE_RTU = 40011, PRESENCE_SENSOR = 40012,
        PRESENCE_SENSOR_COFLUENT = 40013, PERIPHERAL = 40014, PERIPHERAL_OPTIONAL = 40015,
        IMPULSE_INPUT = 40016, LIGHTSENSOR = 40017, SENSORUNIT = 40018, SENSORUNIT_CO2 = 40019,
        DUAL_SENSOR = 40020, SENSOR_EIB = 40021, SENSOR_ANALOG = 40022, BACNET_SENSOR = 40023,
        CO2_SENSOR = 40024, CO2_SENSOR_24 = 40025, CO2_SENSOR_WITH_RELAY = 40026, TEMPERATURE_SENSOR_24 = 40027,
        MODUL_CPU_RSS08 = 40028, MODUL_CPU_RSS60 = 40029, MODUL_CPU_ECOCIP_500 = 40030,
        MODUL_CPU_ECOCIP_510 = 40031, MODUL_CPU_ECOCIP_530 = 40032, MODUL_GENERIC_MFC = 40033,

        /// <summary>
        /// Futus V24 and WM modules on the Futus Modbus bus. Their real codes are not known; these
        /// two are chosen below 256, as the driver compares them as bytes.
        /// </summary>
        V24 = 25,
        WM = 26
    }
}
