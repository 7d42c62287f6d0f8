namespace Lorralor.Assemble.Model.Modules
{
    /// <summary>
    /// Module type codes that IndexManager handles before ModulTypes names them. The Beckhoff
    /// terminals take their terminal number, as the Beckhoff members of ModulTypes do (EL3052 is
    /// Beckhoff2AI420mA24V, EL4002 is Beckhoff2AO010V). The three Wago codes are not known; they
    /// are chosen above every ModulTypes code.
    /// </summary>
    public static class FutureTypes
    {
        public const ushort EL2634_Relay = 2634;
        public const ushort EL3052 = 3052;
        public const ushort EL3068 = 3068;
        public const ushort EL4002 = 4002;
        public const ushort EL4102 = 4102;
        public const ushort EL4132 = 4132;
        public const ushort EL4134 = 4134;
        public const ushort EL6751 = 6751;
        public const ushort EL6752 = 6752;
        public const ushort EL9505 = 9505;
        public const ushort WagoCoupler = 40001;
        public const ushort WagoItemFF = 40002;
        public const ushort WagoElementFF = 40003;
    }
}
