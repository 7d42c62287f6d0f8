namespace Lorralor.Assemble.Model.WAGO.Dali
{
    /// <summary>
    /// DALI commands of a control gear (IEC 62386-102 numbers). Scenes, group additions and
    /// removals each take 16 numbers from their first one.
    /// </summary>
    public enum GearCommand : byte
    {
        Off = 0,
        Up = 1,
        Down = 2,
        StepUp = 3,
        StepDown = 4,
        RecallMaxLevel = 5,
        RecallMinLevel = 6,
        StepDownAndOff = 7,
        OnAndStepUp = 8,
        GoToScene0 = 16,
        AddToGroup0 = 96,
        RemoveFromGroup0 = 112,
        QueryStatus = 144,
        QueryLampFailure = 146,
        QueryActualLevel = 160,
        Cmd200 = 200,
        Cmd205 = 205,
        Cmd206 = 206,
        Cmd210 = 210
    }

    /// <summary>
    /// How the DALI terminal addresses a command: to all gears, to one gear (short address) or to
    /// a group, as a level (arc power) or as a command.
    /// </summary>
    public enum AddressType : byte
    {
        Broadcast = 0,
        IndirectArco = 1,
        IndirectArcoGroup = 2,
        DirectSpecialCmds = 3,
        IndirectSpecialCmds = 4,
        IndirectSpecialCmdsGroup = 5
    }

    /// <summary>
    /// How a group assignment is carried out.
    /// </summary>
    public enum KindOfControl : byte
    {
        Standard = 0
    }

    /// <summary>
    /// When dimming goes on.
    /// </summary>
    public enum DimmCondition : byte
    {
        Standard = 0
    }

    /// <summary>
    /// The mailbox protocols of the DALI terminal: the first byte of each message.
    /// </summary>
    public static class ProtocolId
    {
        public const byte DaliCommand = 1;
        public const byte DaliArcPower = 2;
        public const byte DaliDimming = 3;
        public const byte DaliBlink = 4;
        public const byte DaliMeasureVoltage = 5;
    }
}
