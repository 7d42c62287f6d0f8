namespace Lorralor.Assemble.Model.Ports.Logic
{
    public enum BitPortTypes : byte
    {
        INPUT, OUTPUT
    }

    public enum BooleanPortTypes : byte
    {
        AND, OR, XOR
    }

    public enum CascadePortTypes : byte
    {
        RUNTIME, STEPS,
        /// <summary>
        /// The names of the designer: stages by their run time (In, Input) or in fixed order (Out,
        /// Output).
        /// </summary>
        In = RUNTIME, Out = STEPS, Input = RUNTIME, Output = STEPS
    }

    public enum ColorPortTypes : byte
    {
        INRGB, INWORD, INCUR, CUR2RGBW
    }

    public enum ComputePortTypes : byte
    {
        ADD, SUB, MUL, DIV
    }

    public enum ConvertPortConnectors : byte
    {
        /// <summary>
        /// The values fall into groups: 1 and 2 for control inputs, and 11 and up for inputs and
        /// limits.
        /// </summary>
        Current = 1,
        Freigabe = 2,

        Input = 11,
        Empty = 12,
        Direct = 13,

        Min1 = 14,
        Max1 = 15,
        Min2 = 16,
        Max2 = 17
    }

    public enum ConvertPortTypes : byte
    {
        //                      OBERER WERT             UNTERER WERT
        N2N, // UInt8            UInt8, Int8, UInt16, Int16, UInt32, Int32, Float
        B2N, // Bit           255dec, FFh (yes)           0h (no)
        N2B, // Int8, Int16, Int32     = !=0 (yes)          ==0 (no)
        B2B // Bit
    }

    public enum DatePortTypes : byte
    {
        DAYS, MONTH, WEEK, YEAR
    }

    public enum DelayPortTypes : byte
    {
        Delay, Damp
    }

    public enum FlipFlopPortTypes : byte
    {
        /// <summary>
        /// DLatch is fixed at 2, so the value 1 is unused; Monoflop and AStabMul take 3 and 4.
        /// </summary>
        RS, DLatch = 2, Monoflop, AStabMul
    }

    public delegate double GetDouble();

    public enum HeatingPortStatus : byte
    {
        Inaktiv, Direkt, Frostschutz, Abgeschaltet, EcoSchwelle, Normalbetrieb
    }

    public enum HeatingPortTypes : byte
    {
        KURVE
    }

    public enum HistoryPortTypes : byte
    {
        Local, RemoteOut, RemoteIn, LiveData,
        /// <summary>
        /// The names of the designer: the value is written to history on each change
        /// (ValueTrigger), every time base (TimeTrigger), every time base when it changed
        /// (TimeTriggerOnChange), or the hours Input was on are counted (ServiceCounter).
        /// </summary>
        ValueTrigger = Local, ServiceCounter = RemoteOut, TimeTrigger = RemoteIn, TimeTriggerOnChange = LiveData
    }

    public interface IChargeOptimizer : IChargeOptimizerBase
    {
        bool Freigabe { get; set; }

        void Register(IChargeOptimizerBase cp);

        void Start(Database.IChargePoint cp);

        void PriorityChanged(Database.IChargePoint cp);

        void Remove(Database.IChargePoint cp);

        void Remove(IChargeOptimizerBase cp);

        void SetDeltaPower(double kW);

        void SetTotalPower(double kW);

        long OnDelayTicks { get; set; }

        long OffDelayTicks { get; set; }

        double StartPower { get; set; }

        double Hysterese { get; set; }

        double CurrentPowerTotal { get; }

        int RegisteredPorts { get; }

        int CurrentOn { get; }

        int CurrentOff { get; }

        int SwitchingOn { get; }

        int SwitchingOff { get; }
    }

    public interface IChargeOptimizerBase
    {
        int OptimizerId { get; }
    }

    public interface IChargeOptimizerPort : IChargeOptimizerBase
    {
        void DisplayOutputs();
    }

    public enum JalousiePortTypes : byte
    {
        MitLamellen
    }

    public enum LanPortTypes : byte
    {
        /// <summary>
        /// WOL takes 0 even though it is listed last.
        /// </summary>
        TCP = 1, UDP = 2, WOL = 0, HTTP = 3
    }

    public enum MemoryPortTypes : byte
    {
        DeltaValue, DeltaIndex, AbsoluteValue, AbsoluteIndex,
        /// <summary>
        /// The names of the designer: ReadWrite writes and reads the addressed cell, Write only
        /// writes it, Sequential shifts each written value in, Read only reads.
        /// </summary>
        ReadWrite = DeltaValue, Write = DeltaIndex, Sequential = AbsoluteValue, Read = AbsoluteIndex
    }

    public enum MessagePortModes : byte
    {
        Both,
        Active,
        Inactive
    }

    public enum MessagePortTypes : byte
    {
        /// <summary>
        /// EMPTY is set to 255, away from the running severity values 0 to 3.
        /// </summary>
        INFO, WARNING, ERROR, ALARM, EMPTY = 255,
        /// <summary>
        /// The names of the visualization for the severities, and of the designer for the kinds of
        /// message port: the Out kinds send a message when Input switches, AckOut keeps it active
        /// until Ack; the In kinds show Input.
        /// </summary>
        Information = INFO, Warning = WARNING, Error = ERROR, Fatal = ALARM, NoType = EMPTY,
        SimpleOut = 0, AckOut = 1, AckIn = 2, SimpleIn = 3, UploadOut = 4
    }

    public enum MinMaxPortTypes : byte
    {
        MAX, MIN, AVG, SUM
    }

    public enum MuxPortTypes : byte
    {
        RemoveOld, KeepOld, Flags,
        /// <summary>
        /// The names of the designer: Mux passes the selected input on, Demux passes the input to
        /// the selected output, MuxFast is Mux.
        /// </summary>
        Mux = RemoveOld, Demux = KeepOld, MuxFast = Flags
    }

    public enum ParameterPortConnectors : byte
    {
        Current = 1,
        Min = 11,
        Max = 12
    }

    public enum ScalePortTypes : byte
    {
        LINE, VALUE
    }

    public delegate void SetDouble(double value);

    public enum TextPortTypes : byte
    {
        OUTBYTES, INBYTES, OUTWORDS, INWORDS,
        /// <summary>
        /// The names of the designer: the selected text is only shown (ReadOnly), or written back
        /// from Current (Write); the Event kinds also pulse Changed when it changes.
        /// </summary>
        ReadOnly = OUTBYTES, WriteEvent = INBYTES, Write = OUTWORDS, ReadWriteEvent = INWORDS
    }

    public enum TimetablePortTypes : byte
    {
        INPUT, OUTPUT
    }
}
