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
        /// Each member is a single bit, so a port can accept several resource types. Bits 14 to 19
        /// and 26 to 29 are unused; Custom, at 2^31, needs the ulong base.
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
        WMZ = 1048576,
        PID010V = 2097152,
        CPUPID = 4194304,
        CPUPID010V = 8388608,
        PowerMeasure = 16777216,
        PowerMeasureNL = 33554432,
        DundH = 67108864,
        Bacnet = 1073741824,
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
        MQTT = 8796093022208
    }
}
