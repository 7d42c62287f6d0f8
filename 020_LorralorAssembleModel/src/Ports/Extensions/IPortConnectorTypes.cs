/*
 * Declares the numeric codes that EnOcean, OPC XML, SNMP, SMS, MQTT, Nayax and OCPP port settings
 * use, plus the OPC XML and SNMP item contracts. Most enums are byte-based, and many pin values
 * explicitly, so declaration order and numeric order often differ. Where values are implicit,
 * inserting or reordering a member shifts every later number, which changes the meaning of any
 * value already held as a number.
 */
namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// Measured quantities count up implicitly from Unknown = 0 to TimeStamp = 31; the later groups
    /// start from explicit bases.
    /// </summary>
    public enum EnoceanPortConnectorTypes : byte
    {
        Unknown,

        Simultan,
        Power,
        RadonActivity, Dust10, Dust2, Dust1, Humidity, Temperature, RoomTemperature, SupplyVoltage, Position, Barometer, Illumination, Counter,
        Total,
        Current, Tariff, COConcentration, CO2Concentration, SunElevation, SunAzimuth, SolarRadiation, WindSpeed, Dawn, SunWest, SunSouth, SunEast, Latitude, Longitude, Number, TimeStamp,

        /// <summary>
        /// EventTriggered is pinned to 107, leaving 106 unused after Occupancy = 105.
        /// </summary>
        Button = 103, Motion, Occupancy, EventTriggered = 107,
        Switch = 204, Identifications, FixedName,
        /// <summary>
        /// Declared after Switch but valued 201 to 203, directly below Switch = 204, so
        /// Betriebsarten through FixedName form one run from 201 to 206.
        /// </summary>
        Betriebsarten = 201, Modes, ErrorCodes,
        /// <summary>
        /// Counting on from 210, FigureTypes lands on 220 and GPIO, AI, Register on 221 to 223,
        /// still inside byte range.
        /// </summary>
        HandlePositions = 210, BatteryLevels, DayNights, Rainings, Vibrations, Locations, ButtonUps, EnergyBowStates, Fanspeeds, Presence, FigureTypes,
        /// <summary>
        /// The designer's kinds of actor connectors (EnoceanPort labels), after FigureTypes.
        /// </summary>
        GPIO, AI, Register,
    }

    public enum EnoceanPortConnectorUnits : byte
    {
        NONE = 0,
        DegreeCelsius = 1,
        LUX = 2,
        Percent = 3,
        PPB = 4,
        PPM = 5,
        Volt = 6,
        WATT = 7,
        BqPerM3 = 8,
        MygPerM3 = 9,
        /// <summary>
        /// 0xF is 15, so 10 to 14 name no unit.
        /// </summary>
        HPA = 0xF,
        KWh = 0x10,
        M3 = 0x11,
        LperSec = 0x12,
        Counter = 0x13,
        CntPerSec = 0x14,
        /// <summary>
        /// Written in decimal: 22 is 0x16, between CntPerSec at 0x14 (20) and Degree at 0x17 (23),
        /// leaving 21 unassigned.
        /// </summary>
        Gramm = 22,
        Degree = 0x17,
        WattPerM2 = 0x18,
        KLX = 0x19,
        MperSec = 0x1A,
        Seconds = 0x1B,
        Minutes = 0x1C,
        Rotation_1min = 0x1D,
        Rotation_10min = 0x1E,
        /// <summary>
        /// The lookup kinds take 0x65 to 0x67, that is 101 to 103; the two-state kinds follow in
        /// decimal from 110.
        /// </summary>
        Lookup = 0x65,
        TypedLookup = 0x66,
        UserLookup = 0x67,
        OnOff = 110,
        OpenClose = 111,
        Warning = 112
    }

    /// <summary>
    /// Numbered 0 to 12 by position; VariantDataTypes lists thirteen kinds in the same order, so
    /// Double and VT_R8 are both 11.
    /// </summary>
    public enum OpcXmlDataTypes : byte
    {
        String, Boolean, Byte, Sbyte, Short, Ushort, Integer, Uint, Long, Ulong, Float, Double, Decimal
    }

    /// <summary>
    /// Bits of a BER identifier octet: the class sits in the top two bits (UNIVERSAL 0, APPLICATION
    /// 64, CONTEXT 128), 32 is the constructed flag and SEQUENCE = 16 is a tag number.
    /// </summary>
    public enum SnmpDataKinds : byte
    {
        UNIVERSAL = 0,
        SEQUENCE = 16,
        CONSTRUCTOR = 32,
        APPLICATION = 64,
        CONTEXT = 128
    }

    public enum SnmpDataTypes : byte
    {
        /// <summary>
        /// Universal-class tags: the class bits are zero, so 1, 2, 4 and 6 are the tag numbers
        /// themselves.
        /// </summary>
        SMI_BOOLEAN = 1,
        SMI_INTEGER = 2,
        SMI_STRING = 4,
        SMI_OBJECTID = 6,
        /// <summary>
        /// Application-class tags are APPLICATION (64) plus a tag number, e.g. SMI_COUNTER32 = 64 +
        /// 1 = 65 and SMI_COUNTER64 = 64 + 6 = 70.
        /// </summary>
        SMI_IPADDRESS = 64,
        SMI_COUNTER32 = 65,
        SMI_GAUGE32 = 66,
        SMI_TIMETICKS = 67,
        SMI_COUNTER64 = 70
    }

    public enum SnmpInternTypes : byte
    {
        /// <summary>
        /// SMI_OPAQUE = 68 is APPLICATION (64) plus tag 4.
        /// </summary>
        SMI_NULL = 5, SMI_OPAQUE = 68,
        /// <summary>
        /// SMI_SEQUENCE = 48 is CONSTRUCTOR (32) plus SEQUENCE (16); PRIVATE = 192 sets both class
        /// bits, APPLICATION (64) plus CONTEXT (128).
        /// </summary>
        SMI_SEQUENCE = 48, BITSTRING = 3, SET = 17, PRIVATE = 192,
    }

    public enum SnmpPrimitives : byte
    {
        /// <summary>
        /// Each non-zero member is CONTEXT (128) plus 0, 1 or 2.
        /// </summary>
        PRIMITIVE = 0,
        /// <summary>
        /// 1000 0000
        /// </summary>
        SMI_NOSUCHOBJECT = 128,
        /// <summary>
        /// 1000 0001
        /// </summary>
        SMI_NOSUCHINSTANCE = 129,
        /// <summary>
        /// 1000 0010
        /// </summary>
        SMI_ENDOFMIBVIEW = 130
    }

    public enum VariantDataTypes : byte
    {
        /// <summary>
        /// These VT_ names take positions 0 to 12, not the COM VARTYPE numbers, so VT_BSTR is 0
        /// here.
        /// </summary>
        VT_BSTR, VT_BOOL, VT_UI1, VT_I1, VT_I2, VT_UI2, VT_I4, VT_UI4, VT_I8, VT_UI8, VT_R4, VT_R8, VT_CY
    }

    /// <summary>Gibt an, wann ein SMS- oder Nayax Port "unten bleibt" oder "oben wird".</summary>
    public enum SmsPortModes : byte { Both, Active, Inactive }

    public enum SmsPortTypes : byte
    {
        Send, Read
    }

    public enum MQTTIOPortTypes : byte
    {
        SenML, ConOut, ConImp
    }

    public enum MQTTPortTypes : byte
    {
        ShellyPro3EM, EnergyRadar, SmartMeter, Timetable, ShellyPlusPlug, ShellyPlug
    }

    public enum NayaxPortTypes : byte
    {
        Onyx
    }

    public static class OpcErrorPrefix
    {
        public const string Success = "S_", Error = "E_";
    }

    public enum OCPPClientPortTypes : byte
    {
        OhnePhasen, Mit3Phasen
        ,MeterValues
    }

    /// <summary>=== EnOcean ==========================================================================
    /// </summary>
    public enum Fanspeeds { Auto = 0, Speed0 = 1, Speed1 = 2, Speed2 = 3, Speed3 = 4, Speed4 = 5, Speed5 = 6, Off = 7 }
    public enum HandlePositions { Closed = 0, Tilt = 1, Open = 2 }
    /// <summary>
    /// Starts at 1, so 0, the default of an unset Presence, names no member.
    /// </summary>
    public enum Presence { Present = 1, NotPresent = 2, NightTimeReduction = 3 }

    public enum FigureTypes : byte
    {
        /// <summary>
        /// Counting on from RoomC = 1, the time and date kinds take 8 to 12 and Humidity ends at
        /// 16.
        /// </summary>
        RoomC = 1, RoomF, NominalC, NominalF, DeltaC, DeltaF, DeltaG,
        Time24, TimeAM, TimePM, DateDM, DateMD,
        Illumination, Percent, PPM, Humidity
    }

    /// <summary>
    /// Each suffix is the value in hex, e.g. RadioRPS_F6 = 246 = 0xF6 and Radio4BS_A5 = 165 = 0xA5;
    /// Other takes the top byte value 255.
    /// </summary>
    public enum EnoceanRadioTypes : byte
    {
        RadioRPS_F6 = 246, Radio1BS_D5 = 213, Radio4BS_A5 = 165,
        RadioVLD_D2 = 210, RadioADT_A6 = 166, RadioRPS_05 = 5,
        Radio1BS_06 = 6, Radio4BS_07 = 7, RadioUTI_D4 = 212,
        Other = 255
    }
    /// <summary>
    /// The first two hex digits of each name match a radio type above (F6, D5, A5, D2); values
    /// count up implicitly from F60201 = 0, with explicit jumps further down.
    /// </summary>
    public enum EnoceanPortTypes : byte
    {
        F60201, F60202, F60203, F60204, F60301, F60302, F60401, F60402, F60501, F61000, F61001, D50001,

        A50201, A50202, A50203, A50204, A50205, A50206, A50207, A50208, A50209, A5020A, A5020B, A50210, A50211, A50212,
        A50213, A50214, A50215, A50216, A50217, A50218, A50219, A5021A, A5021B, A50220, A50230, A50401, A50402, A50403,
        A50501, A50601, A50602, A50603, A50701, A50702, A50703, A50801, A50802, A50803, A50902, A50904, A50905, A50906,
        A50907, A50908, A51001, A51002, A51003, A51004, A51005, A51006, A51007, A51008, A51009, A5100A, A5100B, A5100C,
        A5100D, A51010, A51011, A51012, A51013, A51014, A51015, A51016, A51017, A51018, A51019, A5101A, A5101B, A5101C,
        /// <summary>
        /// A51023 is 88, so pinning A51200 to 91 leaves 89 and 90 unused.
        /// </summary>
        A5101D, A5101E, A5101F, A51020, A51021, A51022, A51023, A51200 = 91, A51201, A51202, A51203, A51204, A51205, A51301, A51302,
        A51303, A51304, A51305, A51306, A51310, A51401, A51402, A51403, A51404, A51405, A51406,

        /// <summary>
        /// A52012 = 115 skips 113 and 114; A53005 = 174 jumps ahead to sit directly below D21101 =
        /// 175.
        /// </summary>
        A52001, A52002, A52003, A52012 = 115, A53001, A53002, A53003, A53004, A53005 = 174,

        /// <summary>
        /// D20001 = 124 leaves 120 to 123 free after A53004 = 119.
        /// </summary>
        D20001 = 124, D20100, D20101, D20102, D20103, D20104,
        /// <summary>
        /// D201FF = 183 comes right after D21108 = 182, while D2010A = 135 resumes after D20109 =
        /// 134, so D2010B to D20111 get 136 to 138.
        /// </summary>
        D20105, D20106, D20107, D20108, D20109, D201FF = 183, D2010A = 135, D2010B, D20110,
        D20111,

        D21101 = 175, D21102, D21103, D21104, D21105, D21106,
        D21107, D21108
    }

    public enum FixedNames : ushort
    {
        None,
        // "System Control" die ersten 6
        StatusTimer,
        ResetMeasurementE,
        MeasurementDeltaE,
        MaxTimeE,
        MinTimeE,
        /// <summary>
        /// Pinned to 7, leaving 6 unassigned after MinTimeE = 5.
        /// </summary>
        ResetMeasurementP = 7,
        MeasurementDeltaP,
        MaxTimeP,
        MinTimeP,
        /// <summary>
        /// Pinned to 12, leaving 11 unassigned; counting on from here, PowerFailure ends at 29.
        /// </summary>
        TaughtInDevices = 12,
        Timer1,
        Timer2,
        Timer3,
        // "Local Current Control" die ersten 2
        OverCurrentShutDown,
        ResetOverCurrentShutdown,
        LocalControlConfig,
        UiMode,
        PowerFailureDetection,
        DefaultState,
        DimmModus,
        Status,
        Energy,
        Power,
        LocalControlStatus,
        OverCurrent,
        ErrorLevel,
        PowerFailure
    }

    public enum NumberNames : byte
    {
        Standard, SetPointSteps, FanLevels, PresenceLevels, TriggerTempDiff, TemperatureTiming,
        /// <summary>
        /// 6 has no member: TemperatureTiming is 5 and SetPoint is pinned to 7.
        /// </summary>
        SetPoint = 7, Percent = 8,
        PPM = 0x9,
        SetPointLimit = 10, BaseForVisu = 11,
    }

    public enum SwitchNames : byte
    {
        Standard, UserNotofication, Window, DewPoint, Cooling, Heating
    }


    /// <summary>
    /// Beschreibt Einheit, Typ und Anzahl der Datentypen
    /// </summary>
    public interface IOpcXmlItemSpec
    {
        /// <summary>
        /// Gibt das WURZELELEMENT an. Dieser Wert wird aus einstellungen erstellt.
        /// </summary>
        string ItemPath { get; }

        /// <summary>
        /// Gibt das schmalste Element an. Ein Port beackert meistens nur EIN Item.
        /// </summary>
        string ItemName { get; }

        /// <summary>
        /// Gibt die größe eines Array-Items an. 
        /// </summary>
        ushort ItemCount { get; }

        /// <summary>
        /// Gibt den Basis datentypen eines Items an. 
        /// </summary>
        OpcXmlDataTypes ItemType { get; }
    }

    /// <summary>
    /// Dient zur Konfiguration externer XML Datenquellen.
    /// </summary>
    public interface IOpcXmlItem : IOpcXmlItemSpec
    {
        /// <summary>
        /// Holt den ItemValue dieser Spezifikation im Datenspeicher ...
        /// </summary>
        /// <returns>ItemValue</returns>
        object GetValue();

        /// <param name="value">Der zusetzende Nutzwert</param>
        void SetValue(object value);

        System.DateTime TimeStamp { get; set; }

        /// <summary>
        /// The three error members take the rejected timestamp, the quality text, or no detail at
        /// all.
        /// </summary>
        void TimeError(System.DateTime wrongTime);
        
        void QualityError(string badQuality);

        void CommunicationError();
    }

    public interface ISnmpItemSpec
    {
        string ItemPath { get; }
        
        /// <summary>
        /// Typed as SnmpDataTypes, so the SnmpInternTypes tags fit here only through a cast.
        /// </summary>
        SnmpDataTypes ItemType { get; }
    }
}
