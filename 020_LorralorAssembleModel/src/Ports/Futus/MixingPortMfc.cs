/*
 * Drives a three-point mixing valve toward a set temperature by pulsing two boolean outputs, one
 * for warmer and one for colder, and publishing the valve state on Position and an estimated
 * opening on Percentage. Temperature changes on Current feed a three-sample parabola fit in
 * CalculateGradient, and Regulate uses it to choose a direction, a step size and a pulse length.
 * Each pulse runs as a timed command on the schema's command queue: the pulse command, then a
 * measuring pause, then Regulate again. The _absBase helper can take over the valve to run it end
 * to end, and MoveToEndPosition parks it when control is off. All state changes run inside
 * PortMonitorEnter/PortMonitorExit, and at most one owned command is tracked in _currentCommand.
 */
namespace Lorralor.Assemble.Model.Ports.Futus
{
    using System;
    using System.IO;
    using Common;
    using Lorralor.Assemble.Model.Communication;
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.Model.Modules;
    using Lorralor.Assemble.Model.Ports.Extensions;
    using Lorralor.Assemble.Model.Serializer;

    /// <summary>
    /// Connector numbers passed to the PortConnector constructors in Initialize match the values of
    /// the nested Connectors enum, and Position carries the codes of the nested Values enum.
    /// </summary>
    public class MixingPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc, IAlarmBaseMfc, IDisposable, IAbsPortConfig, IModbusPortConfig

    {
        #region Fields

        /// <summary>
        /// Alarm handling for the Current temperature; created in Initialize from Current and set
        /// to null in Dispose.
        /// </summary>
        protected AlarmBaseMfc _alarmBase;
        /// <summary>
        /// Helper that can drive the valve on its own. It is told through OnOffChanged whether the
        /// mixer is idle (true) or moving (false), and it raises StateChanged, which
        /// OnAbsStateChanged handles.
        /// </summary>
        protected AbsBaseMfc _absBase;

        /// <summary>
        /// Each of these public connector fields is created in Initialize, except NearArea and
        /// MaxMoveNearArea, which exist only for newer schema or serialize versions and may be
        /// null.
        /// </summary>
        public PortConnector Kalibri;
        public PortConnector Laufzeit;
        public PortConnector Messzeit;
        public PortConnector Position;
        public PortConnector DownPos;
        public PortConnector SollTemp;
        public PortConnector Waermer;
        public PortConnector Kaelter;
        public PortConnector Toleranz;
        public PortConnector Invers;
        public PortConnector MaxMove;
        public PortConnector Percentage;
        public PortConnector NearArea;
        public PortConnector MaxMoveNearArea;
        /// <summary>
        /// Drive direction, kept apart from the published Position. Only STOPPED, TO_WARM and
        /// TO_COLD are used, and only Stop, MoveWarm(true) and MoveCold(true) change it.
        /// </summary>
        private MixerDirection _direction;
        private string _name;
        private readonly ModbusPortConfig _modbusConfig = new ModbusPortConfig();
        /// <summary>
        /// Sliding window of the last three samples: the _time fields hold times and the _temp
        /// fields hold temperatures, with index 3 the newest. CalculateGradient fits a parabola
        /// through these three points.
        /// </summary>
        private double _time1;
        private double _time2;
        private double _time3;
        private double _temp1;
        private double _temp2;
        private double _temp3;
        /// <summary>
        /// Counts pulses issued since the last time the mixer settled in the tolerance band.
        /// </summary>
        private int _pulseCount;
        /// <summary>
        /// Tracks how often regulation starts again from the same end stop (ON_COLD or ON_WARM).
        /// _repeatBlockedUntil holds off fresh step calculation for 30 minutes after the first time
        /// and one hour after later ones.
        /// </summary>
        private int _repeatCount;
        private Values _repeatValue;
        /// <summary>
        /// Deviation of Current from the target at the previous and the current Regulate call, and
        /// the tick time of each call. They are reset to zero whenever regulation history is
        /// discarded.
        /// </summary>
        private double _lastDeviation;
        private double _currentDeviation;
        private double _lastCalcTicks;
        private double _currentCalcTicks;
        /// <summary>
        /// Length in milliseconds of the next pulse. Regulate sets it to -1 when the needed
        /// direction is already at its end stop, so that no pulse is queued.
        /// </summary>
        private int _pulseMs;
        /// <summary>
        /// Signed sums of pulse time driven warm and cold since the last reset. When either sum
        /// exceeds Laufzeit, the valve is taken to be at that end stop.
        /// </summary>
        private long _warmPulseMs;
        private long _coldPulseMs;
        /// <summary>
        /// Working values of CalculateStepSize. _stepSize is the change in Percentage for one
        /// pulse, and the pulse length is derived from it.
        /// </summary>
        private double _scaledPercentage;
        private double _stepSize;
        /// <summary>
        /// Divides MaxMove to size a step and ranges from 1 to 8. A larger divisor means smaller,
        /// finer steps. CalculateInterval adapts it, and OnCurrentChanged can set it to 4 or 8.
        /// </summary>
        private int _intervalDivisor = 8;
        /// <summary>
        /// Last Values code passed to SetPosition, stored as a number. Initialize sets it to
        /// NOT_AVAILABLE, so Regulate can read its Value without checking HasValue.
        /// </summary>
        private DoubleN _positionValue;
        protected double _onValue = 100;
        /// <summary>
        /// DateTime.MinValue means no hold is active.
        /// </summary>
        private DateTime _repeatBlockedUntil = DateTime.MinValue;
        /// <summary>
        /// Last end stop reached (ON_COLD or ON_WARM), or ON_POSITION once the valve has left it.
        /// Position shows this value while the internal state is interrupted or waiting.
        /// </summary>
        private Values _lastEndPosition;
        /// <summary>
        /// Ports at the other end of the single source connection of Waermer and Kaelter. They are
        /// used to couple the two when both are Kombi ports of the same type.
        /// </summary>
        private PortBaseMfc _waermerPort;
        private PortBaseMfc _kaelterPort;
        /// <summary>
        /// The command this port is waiting on, or null. EnqueueCommand sets it only for pulse
        /// commands. The measure, full-run and abs commands are queued directly and do not become
        /// current.
        /// </summary>
        private TimedCommandItem _currentCommand;
        private TimedCommandItem _measureCommand;
        private TimedCommandItem _pulseCommand;
        private TimedCommandItem _fullRunCommand;
        private TimedCommandItem _absCommand;
        /// <summary>
        /// True only while Interrupt runs, so that IsControlEnabled returns false and handlers
        /// reached during cancellation do not start regulating again.
        /// </summary>
        private bool _isInterrupting;
        /// <summary>
        /// Set while OnMeasureTimeElapsed runs Regulate, so that temperature changes in that window
        /// are ignored by OnCurrentChanged.
        /// </summary>
        private bool _isMeasuring;
        private bool _isInvers;
        /// <summary>
        /// Ten seconds in ticks. OnCurrentChanged does not interrupt a current command during its
        /// first ten seconds unless a fast change was detected.
        /// </summary>
        private readonly long _commandGuardTicks = TimeSpan.FromSeconds(10).Ticks;
        private double _targetTemp;
        private bool _outputsChanged;
        /// <summary>
        /// True until the first step after a reset. That step uses MaxMove divided by the divisor,
        /// without the Percentage-based formula.
        /// </summary>
        private bool _isFirstStep = true;
        /// <summary>
        /// Number of samples taken since ResetSamples, capped at 5. The fast-change check needs
        /// more than 2, so that the three-point window is filled.
        /// </summary>
        private int _sampleCount;
        private bool _isApproaching;
        private double _optimum;
        /// <summary>
        /// Written as the first byte by Serialize. DeSerialize accepts 1 (no _absBase data) and 2.
        /// </summary>
        private byte _serializeVersion = 2;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for a port on a module. Both constructors leave all setup to Initialize.
        /// </summary>
        public MixingPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Mixing)
        {
            Initialize();
        }

        /// <summary>
        /// Constructor for a port on a function block at the given address.
        /// </summary>
        public MixingPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Mixing)
        {
            Initialize();
        }

        #endregion
        #region Properties

        public ModbusPortConfig ModbusConfig => _modbusConfig;

        public object GetAlarmBase() => _alarmBase;

        /// <summary>
        /// Both time settings are passed through to _absBase, so they fail once Dispose has set it
        /// to null.
        /// </summary>
        public uint DelaySEC
        {
            get => _absBase.DelaySEC;
            set => _absBase.DelaySEC = value;
        }

        public uint RuntimeSEC
        {
            get => _absBase.RuntimeSEC;
            set => _absBase.RuntimeSEC = value;
        }

        /// <summary>
        /// Always reports 100.
        /// </summary>
        public double OnValue
        {
            get => _onValue;
            set { }
        }

        /// <summary>
        /// Private accessors for _direction. They are the single way the rest of the class reads
        /// and writes the drive direction.
        /// </summary>
        private MixerDirection GetDirection() => _direction;

        private void SetDirection(MixerDirection direction) => _direction = direction;

        #endregion

        #region Methods

        /// <summary>
        /// Builds every connector with its range and defaults, orders ConnectorList, creates the
        /// four timed commands and wires the events. It must run before any other member, since
        /// they all dereference these objects.
        /// </summary>
        private void Initialize()
        {
            AssignFreigabe2Current = false;
            // Default run time (120 s) and measuring pause (20 s). The initial command delays are
            // derived from these values, before any connector change recalculates them.
            var laufzeit = 120.0;
            var messzeit = 20.0;
            // The base class's polling interval for this port. The sink ports of the two outputs
            // get 0 instead, in the connection-change handlers.
            base.GetValueInterval = 10;
            this.Laufzeit = new PortConnector(this, 11, false, false, new PortConnectorValues(PortConnectorValueTypes.Uint16, 1, 1.0, 999.0)) { Value = (DoubleN)laufzeit, Send2Flash = true, CanChangeLimits = false, IsImportantForLogic = true };
            this.Messzeit = new PortConnector(this, 12, false, false, new PortConnectorValues(PortConnectorValueTypes.Uint16, 1, 1.0, 99.0)) { Value = (DoubleN)messzeit, Send2Flash = true, CanChangeLimits = false, IsImportantForLogic = true };
            this.DownPos = new PortConnector(this, 17, false, false, new PortConnectorValues(PortConnectorValueTypes.Uint16, 0, 0.0, 1.0))
            {
                Value = (DoubleN)0.0,
                Send2Flash = true,
                CanChangeLimits = false,
                IsImportantForLogic = true
            };
            this.MaxMove = new PortConnector(this, 20, false, false, new PortConnectorValues(PortConnectorValueTypes.Uint16, 2, 0.0, 100.0))
            {
                Value = (DoubleN)50.0,
                Send2Flash = true,
                CanChangeLimits = false,
                IsImportantForLogic = true
            };
            // NearArea and MaxMoveNearArea are created only for schema versions above 10. Code
            // using them checks for null.
            if (FunctionBlock.Schema.VersionNumber > 10)
            {
                CreateMaxMoveNearArea();
                CreateNearArea();
            }

            this.Invers = new PortConnector(this, 19, false, false, new PortConnectorValues(PortConnectorValueTypes.Bool, 0, 0.0, 100.0));
            this.Invers.Value = (DoubleN)this.Invers.Min;
            this.Invers.Send2Flash = true;
            this.Invers.CanChangeLimits = false;
            // Position is output-only, cannot be changed from outside and is sent at once. Its
            // range 0..7 covers every Values code.
            this.Position = new PortConnector(this, 13, false, true, new PortConnectorValues(PortConnectorValueTypes.Uint16, 0, 0.0, 7.0))
            {
                CanChangeLimits = false,
                IsExternChangeable = false,
                SendImmediately = true
            };
            // Current is the measured temperature, range -50..200 with one decimal.
            // SetTypeProperties later replaces these limits according to the sensor type.
            this.Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Uint16, 1, -50.0, 200.0))
            {
                SignalUnchangedValues = true,
                CanChangeLimits = false,
                SendImmediately = true
            };
            this.CanChangeConfig = true;
            this.ConfigChanged += OnConfigChanged;
            // Set temperature. Its limits may be changed, unlike most configuration connectors.
            this.SollTemp = new PortConnector(this, 14, true, false, new PortConnectorValues(PortConnectorValueTypes.Uint16, 1, -50.0, 200.0))
            {
                CanChangeLimits = true,
                IsImportantForLogic = true
            };
            // Half-width of the tolerance band around the set temperature. With SollTemp 45.0 and
            // Toleranz 1.0, Regulate treats 44.0..46.0 as in range.
            this.Toleranz = new PortConnector(this, 18, false, false, new PortConnectorValues(PortConnectorValueTypes.Uint16, 1, 0.0, int.MaxValue))
            {
                CanChangeLimits = true,
                Send2Flash = true,
                Value = (DoubleN)1.0,
                IsImportantForLogic = true
            };
            // Boolean drive outputs. AllowManySourceConnections is false, so each can feed at most
            // one sink port, the port captured in the connection-change handlers.
            this.Waermer = new PortConnector(this, 15, false, true, new PortConnectorValues(PortConnectorValueTypes.Bool, 0, 0.0, 100.0))
            {
                CanChangeLimits = false,
                AllowManySourceConnections = false
            };
            this.Waermer.Value = (DoubleN)this.Waermer.Min;
            this.Waermer.SendImmediately = true;
            this.Kaelter = new PortConnector(this, 16, false, true, new PortConnectorValues(PortConnectorValueTypes.Bool, 0, 0.0, 100.0))
            {
                CanChangeLimits = false,
                AllowManySourceConnections = false
            };
            this.Kaelter.Value = (DoubleN)this.Kaelter.Min;
            this.Kaelter.SendImmediately = true;
            this.Kalibri = new PortConnector(this, 7, false, false, new PortConnectorValues(PortConnectorValueTypes.Uint16, 1, -10.0, 10.0))
            {
                Value = (DoubleN)0.0,
                Send2Flash = true,
                CanChangeLimits = false
            };
            // Estimated valve opening, 0..100, starting at DownPos (0). UpdatePercentage moves it
            // by _stepSize with every move and clamps it to its range.
            this.Percentage = new PortConnector(this, 21, false, true, new PortConnectorValues(PortConnectorValueTypes.Uint16, 0, 0.0, 100.0))
            {
                CanChangeLimits = false,
                Value = DownPos.Value,
                SendImmediately = true
            };
            // Current is removed here and added again after SollTemp and Toleranz, so that the
            // configuration connectors come before it in ConnectorList.
            ConnectorList.Remove(Current);
            ConnectorList.Add(this.Laufzeit);
            ConnectorList.Add(this.Messzeit);
            ConnectorList.Add(this.MaxMove);
            if (FunctionBlock.Schema.VersionNumber > 10)
            {
                this.ConnectorList.Add(this.MaxMoveNearArea);
                this.ConnectorList.Add(this.NearArea);
            }
            ConnectorList.Add(this.DownPos);
            ConnectorList.Add(this.SollTemp);
            ConnectorList.Add(this.Toleranz);
            ConnectorList.Add(this.Current);
            ConnectorList.Add(this.Position);
            ConnectorList.Add(this.Waermer);
            ConnectorList.Add(this.Kaelter);
            ConnectorList.Add(this.Invers);
            ConnectorList.Add(this.Kalibri);
            ConnectorList.Add(this.Percentage);
            // Starts idle with an unknown position. This also gives _positionValue a value before
            // Regulate casts it.
            SetDirection(MixerDirection.STOPPED);
            SetPosition(Values.NOT_AVAILABLE);
            this._name = ck.yj(-1314875832) + FBAddress;
            this._pulseCommand = new TimedCommandItem(0, OnPulseElapsed, null);
            // With the defaults, the measure pause is 20000 ms, and the full-run and abs timeouts
            // are three times Laufzeit: 120 * 3 * 1000 = 360000 ms. The pulse delay is set before
            // each pulse.
            this._measureCommand = new TimedCommandItem((int)(messzeit * 1000.0), OnMeasureTimeElapsed, null);
            this._fullRunCommand = new TimedCommandItem((int)(laufzeit * 3.0 * 1000.0), OnFullRunElapsed, null);
            this._absCommand = new TimedCommandItem((int)(laufzeit * 3.0 * 1000.0), OnAbsRunElapsed, null);
            this._pulseCommand.Name = ck.yj(-1314873639) + this._name;
            this._measureCommand.Name = ck.yj(-1314873654) + this._name;
            this._fullRunCommand.Name = ck.yj(-1314873604) + this._name;
            this._absCommand.Name = ck.yj(-1314873631) + this._name;
            // Both the function block's and the port's own external enable feed the same handler,
            // which gives _absBase the AND of the two.
            FunctionBlock.FreigabeExtChanged += OnFreigabeExtChanged;
            FreigabeExtChanged += OnFreigabeExtChanged;
            _alarmBase = new AlarmBaseMfc(Current);
            _absBase = new AbsBaseMfc(this);
            _absBase.Activate(FreigabeExt && FunctionBlock.FreigabeExt);
            _absBase.StateChanged += OnAbsStateChanged;

            // Tells _absBase that the valve starts idle.
            _absBase.OnOffChanged(true);
        }

        /// <summary>
        /// Discards regulation history when the schema starts. If control is enabled, it runs the
        /// normal temperature-change path; otherwise, on a running schema, it parks the valve at
        /// its end position.
        /// </summary>
        public override void SchemaStarted()
        {
            base.SchemaStarted();
            PortMonitorEnter();
            try
            {
                _lastDeviation = 0;
                _currentDeviation = 0;
                _lastCalcTicks = 0;
                _currentCalcTicks = 0;
                _isFirstStep = true;
                if (FreigabeEuI)
                {
                    // The reference check in ConnectorValueChanged routes this call to
                    // OnCurrentChanged and to the alarm.
                    ConnectorValueChanged(Current);
                }
                else if (FunctionBlock.Schema.IsRunning)
                {
                    MoveToEndPosition();
                }
            }
            finally
            {
                PortMonitorExit();
            }

            // Alarm and _absBase are activated after the monitor is released.
            this._alarmBase.Activate(Current.ValueType);
            _absBase.Activate();
        }

        /// <summary>
        /// Stops any running command and the outputs before deactivating the alarm and _absBase.
        /// </summary>
        public override void SchemaStopping()
        {
            base.SchemaStopping();
            Interrupt(ck.yj(-1314873707));
            _alarmBase.Deactivate();
            _absBase.Deactivate();
        }

        /// <summary>
        /// MaxMove limit used close to the set point, default 10. It has no IsImportantForLogic
        /// flag, unlike MaxMove.
        /// </summary>
        private void CreateMaxMoveNearArea()
        {
            this.MaxMoveNearArea = new PortConnector(this, 23, false, false, new PortConnectorValues(PortConnectorValueTypes.Uint16, 2, 0.0, 100.0))
            {
                Value = (DoubleN)10.0,
                Send2Flash = true,
                CanChangeLimits = false

            };
        }
        /// <summary>
        /// Width of the zone outside the tolerance band in which MaxMoveNearArea applies, default
        /// 2.
        /// </summary>
        private void CreateNearArea()
        {
            this.NearArea = new PortConnector(this, 22, false, false, new PortConnectorValues(PortConnectorValueTypes.Uint16, 2, 0.0, int.MaxValue))
            {
                Value = (DoubleN)2.0,
                Send2Flash = true,
                CanChangeLimits = false

            };
        }

        /// <summary>
        /// Keeps _absBase allowed only when both the port and its function block are externally
        /// enabled.
        /// </summary>
        private void OnFreigabeExtChanged(object o) => _absBase.FreigabeAbs = FreigabeExt && FunctionBlock.FreigabeExt;

        /// <summary>
        /// Reacts to _absBase switching on or off. When it switches on and the mixer is idle, it
        /// drives the valve away from the DownPos end and arms the abs timeout. When it switches
        /// off, it parks the valve at its end position again.
        /// </summary>
        private void OnAbsStateChanged(object o)
        {
            PortMonitorEnter();
            try
            {
                if (_absBase.StateIsOn)
                {
                    // The valve is busy, so _absBase is told the mixer is not idle and no run
                    // starts.
                    if (_currentCommand != null || GetDirection() != MixerDirection.STOPPED)
                    {
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(this, ck.yj(-1314873724) + _currentCommand);
                        }
                        _absBase.OnOffChanged(false);
                        return;
                    }

                    // DownPos at its minimum means the cold end is the rest position, so the run
                    // starts toward warm; otherwise it starts toward cold.
                    if (DownPos.Value == (DoubleN)DownPos.Min)
                    {
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(this, ck.yj(-1314873770));
                        }
                        MoveWarm();
                    }
                    else
                    {
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(this, ck.yj(-1314873746));
                        }
                        MoveCold();
                    }

                    FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(this._absCommand);
                }
                else
                {
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(this, ck.yj(-1314873850));
                    }
                    MoveToEndPosition();
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Runs when the abs timeout expires. While _absBase is still on and the valve is moving,
        /// it reverses direction and re-arms the timeout, so the valve travels end to end.
        /// Otherwise it marks the end reached and stops.
        /// </summary>
        private ResultInfo OnAbsRunElapsed(object param)
        {
            PortMonitorEnter();
            try
            {
                // Another owned command is active, so this timeout is reported and ignored.
                if (ReferenceEquals(_currentCommand, this._absCommand) == false && _currentCommand != null)
                {
                    MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError, new[] { _currentCommand.ToString(), this._absCommand.ToString() }, false);
                    return ResultInfo.OK;
                }

                if (_absBase.StateIsOn && GetDirection() != MixerDirection.STOPPED)
                {
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(this, ck.yj(-1314873391));
                    }
                    // The direction is swapped here, so each timeout of 3 * Laufzeit is one full
                    // travel toward the opposite end.
                    if (GetDirection() == MixerDirection.TO_COLD)
                    {
                        MoveWarm();
                    }
                    else if (GetDirection() == MixerDirection.TO_WARM)
                    {
                        MoveCold();
                    }

                    FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(this._absCommand);
                }
                else
                {
                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(this, ck.yj(-1314873364));
                    }
                    // Marks the end stop reached in the direction just driven, then stops the
                    // outputs and tells _absBase the mixer is idle.
                    ClearCommand();
                    if (GetDirection() == MixerDirection.TO_COLD)
                    {
                        SetPosition(Values.ON_COLD);
                    }
                    else if (GetDirection() == MixerDirection.TO_WARM)
                    {
                        SetPosition(Values.ON_WARM);
                    }

                    Stop();
                }

                return ResultInfo.OK;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Unhooks every event before disposing _alarmBase and _absBase. Any later access through
        /// DelaySEC, RuntimeSEC or the event handlers would then fail.
        /// </summary>
        public override void Dispose()
        {
            FunctionBlock.FreigabeExtChanged -= OnFreigabeExtChanged;
            FreigabeExtChanged -= OnFreigabeExtChanged;
            _absBase.StateChanged -= OnAbsStateChanged;
            _absBase.Dispose();
            _absBase = null;
            _alarmBase.Dispose();
            _alarmBase = null;
            ConfigChanged -= OnConfigChanged;
            this.DisposeConnector(ref Kalibri);
            this.DisposeConnector(ref Laufzeit);
            this.DisposeConnector(ref Messzeit);
            this.DisposeConnector(ref Position);
            this.DisposeConnector(ref DownPos);
            this.DisposeConnector(ref SollTemp);
            this.DisposeConnector(ref Waermer);
            this.DisposeConnector(ref Kaelter);
            this.DisposeConnector(ref Toleranz);
            this.DisposeConnector(ref Invers);
            this.DisposeConnector(ref MaxMove);
            this.DisposeConnector(ref MaxMoveNearArea);
            this.DisposeConnector(ref NearArea);
            this.DisposeConnector(ref Percentage);
            base.Dispose();
        }

        /// <summary>
        /// Besides the base reset, clears the published position, the repeat hold and the
        /// regulation history, and marks the mixer idle for _absBase. The samples for the gradient
        /// are kept.
        /// </summary>
        public override void ResetValues(bool complete)
        {
            base.ResetValues(complete);
            SetPosition(Values.NOT_AVAILABLE);
            _repeatCount = 0;
            _repeatBlockedUntil = DateTime.MinValue;
            _absBase.OnOffChanged(true);
            _lastDeviation = 0;
            _currentDeviation = 0;
            _lastCalcTicks = 0;
            _currentCalcTicks = 0;
            _isFirstStep = true;
        }

        /// <summary>
        /// Sends each changed connector to its handler, all under the port monitor. An exception is
        /// reported through SendCVCException and not rethrown, so one failing handler does not stop
        /// the caller.
        /// </summary>
        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (ReferenceEquals(connector, Current))
                {
                    OnCurrentChanged(connector);
                    // _alarmBase is null after Dispose, so the alarm is only updated while it
                    // exists.
                    if (this._alarmBase != null)
                        this._alarmBase.ConnectorValueChanged(connector);
                }
                else if (ReferenceEquals(connector, Waermer) || ReferenceEquals(connector, Kaelter))
                {
                    // Output changes only set a flag; nothing else reacts to them here.
                    OnOutputChanged(connector);
                }
                else if (ReferenceEquals(connector, SollTemp))
                {
                    OnSollTempChanged(connector);
                }
                else if (ReferenceEquals(connector, Toleranz) || ReferenceEquals(connector, MaxMove))
                {
                    // A change of Toleranz or MaxMove restarts regulation through the same
                    // handler.
                    OnToleranzChanged(connector);
                }
                else if (ReferenceEquals(connector, Invers))
                {
                    OnInversChanged(connector);
                }
                else if (ReferenceEquals(connector, Laufzeit))
                {
                    OnLaufzeitChanged(connector);
                }
                else if (ReferenceEquals(connector, Messzeit))
                {
                    OnMesszeitChanged(connector);
                }
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
                return;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// When the source connections of Waermer or Kaelter change, it updates the captured sink
        /// port and the Kombi coupling.
        /// </summary>
        public override void SourceConnectionListChanged(PortConnector connector)
        {
            base.SourceConnectionListChanged(connector);
            if (ReferenceEquals(connector, Kaelter))
            {
                OnKaelterConnectionChanged(connector);
            }
            else if (ReferenceEquals(connector, Waermer))
            {
                OnWaermerConnectionChanged(connector);
            }
        }

        /// <summary>
        /// Handles a change of the inversion flag. If the flag really changed, the active output is
        /// moved to the other wire and a recorded end stop is swapped, since the same output now
        /// drives the opposite way. Then regulation restarts.
        /// </summary>
        private void OnInversChanged(object param)
        {
            var invers = _isInvers;
            // Any value other than the minimum counts as inverted.
            _isInvers = Invers.Value.HasValue && Invers.Value.Value != Invers.Min;
            if (_isInvers != invers)
            {
                // Only one output is active at a time, so the active one is handed to the other
                // side. When neither is active, both stay off.
                if (Waermer.Value.HasValue && Waermer.Value.Value != Waermer.Min)
                {
                    Waermer.Value = (DoubleN)Waermer.Min;
                    Kaelter.Value = (DoubleN)Kaelter.Max;
                }
                else if (Kaelter.Value.HasValue && Kaelter.Value.Value != Kaelter.Min)
                {
                    Waermer.Value = (DoubleN)Waermer.Max;
                    Kaelter.Value = (DoubleN)Kaelter.Min;
                }

                // Code 5 is ON_WARM and 1 is ON_COLD. After inversion the physical end just
                // reached has the opposite meaning.
                if (_positionValue.HasValue && _positionValue.Value == 5)
                {
                    SetPosition(Values.ON_COLD);
                }
                else if (_positionValue.HasValue && _positionValue.Value == 1)
                {
                    SetPosition(Values.ON_WARM);
                }

                if (IsControlEnabled())
                {
                    Restart(ck.yj(-1314873409));
                }
            }
        }

        private void OnOutputChanged(object param)
        {
            _outputsChanged = true;
        }

        /// <summary>
        /// A change of sensor configuration re-applies the limits of Current and the Kalibri
        /// visibility.
        /// </summary>
        private void OnConfigChanged(object param)
        {
            SetTypeProperties();
        }

        private void AddKalibriConnector()
        {
            ConnectorList.Add(Kalibri);
        }

        private void RemoveKalibriConnector()
        {
            ConnectorList.Remove(Kalibri);
        }

        /// <summary>
        /// Sets the range and decimals of Current for the configured sensor type. It adds the
        /// Kalibri connector only for temperature sensors: KTY10, PT1000, Thermo and types numbered
        /// 50..59.
        /// </summary>
        protected virtual void SetTypeProperties()
        {
            var type = (MixingPortType)ConfigType;
            switch (type)
            {
                case MixingPortType.KTY10:
                case MixingPortType.PT1000:
                case MixingPortType.Thermo:
                    break;
                // Radiation input, 0..1400 with no decimals, and no calibration.
                case MixingPortType.Strahlung:
                    Current.SetValueTypeOrLimits(Current.ValueType, 0, 1400, 0, true);
                    _alarmBase.Activate(Current.ValueType);
                    RemoveKalibriConnector();
                    return;
                // Analog input, 0..10 with three decimals, and no calibration.
                case MixingPortType.Analog:
                    Current.SetValueTypeOrLimits(Current.ValueType, 0, 10, 3, true);
                    _alarmBase.Activate(Current.ValueType);
                    RemoveKalibriConnector();
                    return;
                default:
                    // Unknown types outside 50..59 get the temperature range without calibration
                    // and without activating the alarm.
                    if ((byte)type < 50 || (byte)type > 59)
                    {
                        Current.SetValueTypeOrLimits(Current.ValueType, -50, 200, 1, true);
                        RemoveKalibriConnector();
                        return;
                    }
                    break;
            }

            // Reached by the three named temperature sensors and by types 50..59.
            Current.SetValueTypeOrLimits(Current.ValueType, -50, 200, 1, true);
            _alarmBase.Activate(Current.ValueType);
            AddKalibriConnector();
        }
        /// <summary>
        /// A new run time changes the full-run timeout to three times Laufzeit (for example 60 s
        /// gives 180000 ms) and restarts regulation. If the value was cleared, a running schema
        /// parks the valve instead.
        /// </summary>
        private void OnLaufzeitChanged(object param)
        {
            if (Laufzeit.Value.HasValue)
            {
                _fullRunCommand.DelayMS = (int)(Laufzeit.Value.Value * 3 * 1000);
                if (IsControlEnabled())
                {
                    Restart(ck.yj(-1314873428));
                }
            }
            else if (FunctionBlock.Schema.IsRunning)
            {
                MoveToEndPosition();
            }
        }

        /// <summary>
        /// A new measure time sets the pause after each pulse (for example 30 s gives 30000 ms) and
        /// restarts regulation. If the value was cleared, a running schema parks the valve.
        /// </summary>
        private void OnMesszeitChanged(object param)
        {
            if (Messzeit.Value.HasValue)
            {
                _measureCommand.DelayMS = (int)(Messzeit.Value.Value * 1000);
                if (IsControlEnabled())
                {
                    Restart(ck.yj(-1314873509));
                }
            }
            else if (FunctionBlock.Schema.IsRunning)
            {
                MoveToEndPosition();
            }
        }

        /// <summary>
        /// Stops the mixer, then records the sink port of Kaelter when there is exactly one source
        /// connection. If that port is a Kombi port and the schema is not loading, it couples it
        /// with the Waermer port. Otherwise it clears the coupling and forgets the port.
        /// </summary>
        private void OnKaelterConnectionChanged(object param)
        {
            PortMonitorEnter();
            try
            {
                Interrupt(ck.yj(-1314873526));
                var kaelter_SourceConnectionList = Kaelter.SourceConnectionList;
                if (kaelter_SourceConnectionList != null && kaelter_SourceConnectionList.Count == 1)
                {
                    _kaelterPort = kaelter_SourceConnectionList.Value(0).Sink.Port;
                    // The sink port is switched to an interval of 0, as this mixer drives its
                    // value.
                    _kaelterPort.GetValueInterval = 0;
                    if (_kaelterPort is KombiPortBaseMfc && !FunctionBlock.Schema.IsLoading)
                    {
                        CoupleKombiPorts();
                    }
                }
                else
                {
                    ClearKombiPorts();
                    _kaelterPort = null;
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Same as the Kaelter handler, for the Waermer output.
        /// </summary>
        private void OnWaermerConnectionChanged(object param)
        {
            PortMonitorEnter();
            try
            {
                Interrupt(ck.yj(-1314873477));
                if (Waermer.SourceConnectionsCount == 1)
                {
                    var portConnectionMfcList = Waermer.SourceConnectionList;
                    _waermerPort = portConnectionMfcList.Value(0).Sink.Port;
                    _waermerPort.GetValueInterval = 0;
                    if (_waermerPort is KombiPortBaseMfc && !FunctionBlock.Schema.IsLoading)
                    {
                        CoupleKombiPorts();
                    }
                }
                else
                {
                    ClearKombiPorts();
                    _waermerPort = null;
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Releases both Kombi ports only when both are Kombi ports of the same type.
        /// ushort.MaxValue is used as the empty partner address.
        /// </summary>
        private void ClearKombiPorts()
        {
            if (_waermerPort != null && _kaelterPort != null && _waermerPort is KombiPortBaseMfc && _kaelterPort is KombiPortBaseMfc &&
                _waermerPort.PortType == _kaelterPort.PortType)
            {
                var kombiPort = (KombiPortBaseMfc)_waermerPort;
                var kombiPort2 = (KombiPortBaseMfc)_kaelterPort;
                kombiPort2.CurrentPortMode = KombiPortModes.Clear;
                kombiPort2.CurrentKombiMAddress = ushort.MaxValue;
                kombiPort.CurrentPortMode = KombiPortModes.Clear;
                kombiPort.CurrentKombiMAddress = ushort.MaxValue;
            }
        }

        /// <summary>
        /// Couples the two Kombi ports so that each names the other as its partner in Only1Of2
        /// mode. Nothing happens when either port is in manual mode, when the types differ, or when
        /// one port is missing. A port already coupled to the right partner is not written again.
        /// </summary>
        private void CoupleKombiPorts()
        {
            if (_waermerPort != null && _kaelterPort != null)
            {
                var manualMode = _kaelterPort as IManualModeMfc;
                var manualMode2 = _waermerPort as IManualModeMfc;

                var flag = manualMode != null && manualMode.ManualModeIsActive;
                var flag2 = manualMode2 != null && manualMode2.ManualModeIsActive;
                if (_waermerPort is KombiPortBaseMfc && _kaelterPort is KombiPortBaseMfc && !flag && !flag2 && _waermerPort.PortType == _kaelterPort.PortType)
                {
                    var kombiPort = (KombiPortBaseMfc)_waermerPort;
                    var kombiPort2 = (KombiPortBaseMfc)_kaelterPort;
                    if (kombiPort.CurrentPortMode == KombiPortModes.Clear ||
                        kombiPort.CurrentKombiMAddress != kombiPort2.MAddress)
                    {
                        kombiPort.CurrentKombiMAddress = kombiPort2.MAddress;
                        kombiPort.CurrentPortMode = KombiPortModes.Only1Of2;
                    }

                    if (kombiPort2.CurrentPortMode == KombiPortModes.Clear ||
                        kombiPort2.CurrentKombiMAddress != kombiPort.MAddress)
                    {
                        kombiPort2.CurrentKombiMAddress = kombiPort.MAddress;
                        kombiPort2.CurrentPortMode = KombiPortModes.Only1Of2;
                    }
                }
            }
        }

        /// <summary>
        /// Control runs only while the port is enabled (FreigabeEuI) and no Interrupt is in
        /// progress.
        /// </summary>
        private bool IsControlEnabled() => FreigabeEuI && !_isInterrupting;

        /// <summary>
        /// When the port is enabled, it restarts sampling and regulation from the current
        /// temperature. When it is disabled on a running schema, it parks the valve. The alarm is
        /// told in both cases.
        /// </summary>
        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                if (FreigabeEuI)
                {
                    ResetSamples();
                    Interrupt(ck.yj(-1314873492));
                    OnCurrentChanged(this);
                }
                else if (FunctionBlock.Schema.IsRunning)
                {
                    MoveToEndPosition();
                }

                _alarmBase.OnFreigabeChanged();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Empties the sample window. With all times zero, CalculateGradient returns 0 slopes until
        /// three distinct times are present.
        /// </summary>
        private void ResetSamples()
        {
            this._time1 = 0;
            this._time2 = 0;
            this._time3 = 0;
            this._temp1 = 0;
            this._temp2 = 0;
            this._temp3 = 0;
            _intervalDivisor = 8;
            _sampleCount = 0;
        }

        /// <summary>
        /// Moves the window one sample on. The oldest values drop out and the sample count stops
        /// growing at 5.
        /// </summary>
        private void AddSample(long ticks, double currentTemperature)
        {
            this._time1 = this._time2;
            this._time2 = this._time3;
            this._time3 = ticks / 10000000.0 - this._time3;
            this._temp1 = this._temp2;
            this._temp2 = this._temp3;
            this._temp3 = currentTemperature;
            if (_sampleCount < 5)
            {
                _sampleCount++;
            }
        }

        /// <summary>
        /// Fits T = a·t² + b·t + c through the three samples. num is a and num2 is b. The first
        /// output is the slope 2a·t + b at the newest time; the second is the slope predicted
        /// Laufzeit later.
        /// </summary>
        private void CalculateGradient(out double tempChangePerMinute, out double tempChangeMinutesUntilDesiredTemp)
        {
            double result = ((this._time1 - this._time2) * (this._time1 - this._time3) * (this._time2 - this._time3));
            // The denominator is zero when any two sample times are equal, for example right after
            // ResetSamples. Both slopes are then reported as 0.
            if (result == 0)
            {
                tempChangePerMinute = 0;
                tempChangeMinutesUntilDesiredTemp = 0;
                return;
            }

            double num = ((this._time3 * (this._temp2 - this._temp1)) + (this._time2 * (this._temp1 - this._temp3)) +
                          (this._time1 * (this._temp3 - this._temp2))) / result;
            double num2 = ((((this._time3 * this._time3) * (this._temp1 - this._temp2)) + ((this._time2 * this._time2) * (this._temp3 - this._temp1))) +
                           ((this._time1 * this._time1) * (this._temp2 - this._temp3))) / result;
            tempChangePerMinute = ((2 * num) * this._time3) + num2;
            // Laufzeit must have a value here; callers reach this only after IsConfigIncomplete
            // returned false.
            double num4 = this._time3 + Laufzeit.Value.Value;
            tempChangeMinutesUntilDesiredTemp = ((2 * num) * num4) + num2;
        }

        /// <summary>
        /// Handles a new temperature. It adds a sample, detects a fast change, and either leaves a
        /// fresh command running or interrupts it and runs Regulate.
        /// </summary>
        private void OnCurrentChanged(object param)
        {
            if (!IsConfigIncomplete())
            {
                if (Current.Value.HasValue)
                {
                    AddSample(DateTime.Now.Ticks, Current.Value.Value);
                }

                CalculateGradient(out var num, out double num2);
                // The prediction agrees with the drive direction, but the last Regulate did not
                // see the mixer approaching, so the divisor returns to 8 (finest steps).
                if ((num2 > 0 && GetDirection() == MixerDirection.TO_WARM) || (num2 < 0 && GetDirection() == MixerDirection.TO_COLD))
                {
                    if (!_isApproaching)
                    {
                        _intervalDivisor = 8;
                    }
                }

                // A fast change is a predicted slope beyond ±1.5 with at least three samples
                // taken. For example, num2 = 2.0 with _sampleCount 3 qualifies.
                var istSteigend = ((num2 > 1.5 || num2 < -1.5) && _sampleCount > 2);
                var writeSpPrecalc = false;
                if (istSteigend)
                {
                    if (_positionValue.HasValue)
                    {
                        var values = (Values)(byte)_positionValue.Value;
                        // The fast change counts only if the valve is already moving the way the
                        // temperature runs, or is not moving at all. Then Regulate gets fastChange
                        // and the divisor is set to 4.
                        if ((num2 > 0 && values == Values.ON_THE_WAY_WARM) ||
                            (num2 < 0 && values == Values.ON_THE_WAY_COLD) ||
                            (values != Values.ON_THE_WAY_COLD && values != Values.ON_THE_WAY_WARM))
                        {
                            writeSpPrecalc = true;
                            _intervalDivisor = 4;
                        }
                    }
                }

                // Without a fast change, a temperature change during the measure step, or within
                // ten seconds of the current command's start, is only traced and does not
                // regulate.
                if (!writeSpPrecalc && (_isMeasuring || (_currentCommand != null && DateTime.Now.Ticks < _commandGuardTicks + _currentCommand.StartTicks)))
                {
                    if (Trace)
                    {
                        if (_currentCommand != null)
                        {
                            var dateTime = new DateTime(_currentCommand.StartTicks + _commandGuardTicks);
                            MsgMfc.SendTraceMessage(this, ck.yj(-1314873570) + _currentCommand + ck.yj(-1314873567) + dateTime + ck.yj(-1314875169) + num2 + ck.yj(-1314748001));
                        }
                        else
                        {
                            MsgMfc.SendTraceMessage(this, ck.yj(-1314875198) + num2 + ck.yj(-1314748001));
                        }
                    }

                    return;
                }

                PortMonitorEnter();
                try
                {
                    // A command still running past its guard is reported as a queue error (or
                    // traced on a fast change) and interrupted, so that Regulate can start afresh.
                    if (IsControlEnabled() && FunctionBlock.Schema.IsRunning)
                    {
                        if (_currentCommand != null)
                        {
                            if (writeSpPrecalc)
                            {
                                MsgMfc.SendTraceMessage(this, ck.yj(-1314875207) + num2 + ck.yj(-1314748001));
                            }
                            else
                            {
                                MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError, new[]
                                {
                                    _currentCommand.ToString(), string.Empty
                                }, true);
                            }

                            Interrupt(ck.yj(-1314875328));
                        }

                        // Regulates only when no command is left, a temperature exists and the
                        // function block is not changing mode.
                        if (_currentCommand == null && Current.Value.HasValue && !FunctionBlock.IsModeChanging)
                        {
                            Regulate(writeSpPrecalc);
                        }
                    }
                }
                finally
                {
                    PortMonitorExit();
                }
            }
        }

        /// <summary>
        /// A new set point regulates at once only when the mixer has no command pending. During a
        /// pulse or measure command it only traces, and the next measure cycle picks up the new
        /// target.
        /// </summary>
        private void OnSollTempChanged(object param)
        {
            if (IsControlEnabled() && !IsConfigIncomplete())
            {
                if (Current.Value.HasValue)
                {
                    if (!Current.Value.HasValue || !SollTemp.Value.HasValue)
                    {
                        Restart(ck.yj(-1314875266));
                        return;
                    }
                    if (ReferenceEquals(_currentCommand, this._pulseCommand) || ReferenceEquals(_currentCommand, this._measureCommand))
                    {
                        if (Trace)
                        {
                            if (_targetTemp > Current.Value.Value && SollTemp.Value.Value < Current.Value.Value)
                            {
                                MsgMfc.SendTraceMessage(this, ck.yj(-1314875285));
                                return;
                            }

                            if (_targetTemp < Current.Value.Value && SollTemp.Value.Value > Current.Value.Value)
                            {
                                MsgMfc.SendTraceMessage(this, ck.yj(-1314875340));
                                return;
                            }

                            MsgMfc.SendTraceMessage(this, ck.yj(-1314874883));
                            return;
                        }
                    }
                    else if (_currentCommand == null && FunctionBlock.Schema.IsRunning && !FunctionBlock.IsModeChanging)
                    {
                        Regulate();
                    }
                }
            }
        }

        /// <summary>
        /// Stops the mixer and, on a running schema with complete configuration and a temperature,
        /// regulates again at once. The reason string appears only in traces.
        /// </summary>
        private void Restart(string param)
        {
            if (FunctionBlock.Schema.IsRunning && !FunctionBlock.IsModeChanging)
            {
                Interrupt(param);
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314875002) + param + ck.yj(-1314874954));
                }
                if (!IsConfigIncomplete())
                {
                    if (Current.Value.HasValue)
                    {
                        Regulate();
                    }
                }
            }
        }

        /// <summary>
        /// Both Toleranz and MaxMove come here; a change restarts regulation when there is a
        /// temperature.
        /// </summary>
        private void OnToleranzChanged(object param)
        {
            if (IsControlEnabled() && !IsConfigIncomplete())
            {
                if (Current.Value.HasValue)
                {
                    Restart(ck.yj(-1314875014));
                }
            }
        }

        /// <summary>
        /// Regulate reads SollTemp, Laufzeit, Messzeit, DownPos, MaxMove and Toleranz without
        /// checking for values, so every caller checks this first. Missing values are traced, not
        /// reported.
        /// </summary>
        private bool IsConfigIncomplete()
        {
            if (!SollTemp.Value.HasValue || !Laufzeit.Value.HasValue || !Messzeit.Value.HasValue ||
                !DownPos.Value.HasValue || !MaxMove.Value.HasValue || !Toleranz.Value.HasValue)
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this,
                        ck.yj(-1314875017) + (SollTemp.Value.HasValue ? string.Empty : ck.yj(-1314875120)) +
                        (Laufzeit.Value.HasValue ? string.Empty : ck.yj(-1314875136)) +
                        (Messzeit.Value.HasValue ? string.Empty : ck.yj(-1314875088)) +
                        (DownPos.Value.HasValue ? string.Empty : ck.yj(-1314875104)) +
                        (MaxMove.Value.HasValue ? string.Empty : ck.yj(-1314874657)) +
                        (Toleranz.Value.HasValue ? string.Empty : ck.yj(-1314874674)));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// End of the measuring pause that follows each pulse. It regulates again with _isMeasuring
        /// set. The finally block clears the flag even when Regulate throws.
        /// </summary>
        private ResultInfo OnMeasureTimeElapsed(object param)
        {
            PortMonitorEnter();
            try
            {
                var result = ResultInfo.OK;
                if (ReferenceEquals(_currentCommand, _measureCommand))
                {
                    ClearCommand();
                }
                else if (_currentCommand != null)
                {
                    MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError, new[]
                    {
                        _currentCommand.ToString(), _measureCommand.ToString()
                    }, false);
                    return ResultInfo.OK;
                }

                if (!IsControlEnabled())
                {
                    return ResultInfo.OK;
                }
                _isMeasuring = true;
                if (!IsConfigIncomplete())
                {
                    Regulate();
                }

                return result;
            }
            finally
            {
                _isMeasuring = false;
                PortMonitorExit();
            }
        }

        private void Regulate() => Regulate(false);

        /// <summary>
        /// Core control step. It works out the tolerance band, the distance outside it and the
        /// predicted slopes. It then stops in the band, or sizes a step and sends one warm or cold
        /// pulse, which queues the next pulse and measure cycle. fastChange skips the repeat-hold
        /// logic of the stopped case and forces a counter-pulse when the mixer is moving.
        /// </summary>
        private void Regulate(bool fastChange)
        {
            // Regulates only while the schema is running or starting.
            if (!FunctionBlock.Schema.IsRunning && !FunctionBlock.Schema.IsStarting)
            {
                return;
            }
            if (Trace)
            {
                MsgMfc.SendTraceMessage(this, ck.yj(-1314874626));
            }

            // The target is rounded to the set point's decimals. With Toleranz 1.0 and target
            // 45.0, the band is num = 44.0 to num2 = 46.0.
            _targetTemp = Lorralor.Assemble.Model.Compatibility.MathMfc.Round(SollTemp.Value.Value, SollTemp.DecimalPlaces);
            var num = _targetTemp - Toleranz.Value.Value;
            var num2 = _targetTemp + Toleranz.Value.Value;
            CalculateGradient(out double num3, out double num4);
            // Approaching means the slope predicted at Laufzeit points the same way the mixer is
            // driving.
            _isApproaching = ((num4 > 0 && GetDirection() == MixerDirection.TO_WARM) || (num4 < 0 && GetDirection() == MixerDirection.TO_COLD));
            double num5 = 0;
            double num6 = double.MaxValue;
            _currentCalcTicks = DateTime.UtcNow.Ticks;
            _currentDeviation = Current.Value.Value - _targetTemp;
            // num5 is how far the temperature lies outside the band, 0 inside it. For example,
            // Current 48.0 with band 44..46 gives num5 = 2.0.
            if (Current.Value.Value > num2)
            {
                num5 = Current.Value.Value - num2;
            }
            else if (Current.Value.Value < num)
            {
                num5 = num - Current.Value.Value;
            }

            // num6 estimates the seconds until the band is reached at the rate since the last
            // Regulate. With 20 s elapsed, deviation 4.0 then 3.0, and num5 = 2.0: 20 / 1 * 2 = 40
            // s. After a reset, _lastCalcTicks is 0, so the elapsed time is huge and the estimate
            // usually hits the cap.
            var num7 = (_currentCalcTicks - _lastCalcTicks) / 10000000.0;
            var num8 = _lastDeviation - _currentDeviation;
            num6 = num7 / num8 * num5;
            // An undefined estimate (for example 0/0) or one above 1000 is capped at 1000. A
            // negative one, from a deviation that grew, is made positive.
            if (double.IsNaN(num6) || num6 > 1000)
            {
                num6 = 1000;
            }
            else if (num6 < 0)
            {
                num6 *= -1;
            }

            // Inside the band with both slopes within ±0.1, the mixer is considered settled. It
            // stops, shows ON_POSITION and resets the pulse count.
            var isSteadyInRange = Current.Value.Value <= num2 && Current.Value.Value >= num &&
                                  num3 <= 0.1 && num3 >= -0.1 && num4 <= 0.1 && num4 >= -0.1;
            if (isSteadyInRange)
            {
                if (GetDirection() != MixerDirection.STOPPED)
                {
                    Stop();
                    SetPosition(Values.ON_POSITION);
                    _pulseCount = 0;
                }
            }
            else
            {
                bool traveling = false;
                double deviationDelta = 0;
                string printInfo = ck.yj(-1314653763);
                bool doOnOffSwitch = true;
                // Adapts _intervalDivisor to the predicted slope, the distance outside the band
                // and the time estimate before the step is sized.
                CalculateInterval(num4, num5, num6);
                var maxMove = MaxMove.Value.Value;
                int num9 = _intervalDivisor;
                // Near the band, with a predicted slope within ±0.15 and a distance below
                // NearArea, the smaller MaxMoveNearArea is used and the divisor is halved, with at
                // least 1. For example, MaxMoveNearArea 10 and divisor 8 give 10 / 4 = 2.5.
                if (MaxMoveNearArea != null && NearArea != null)
                {
                    if (MaxMoveNearArea.Value.HasValue && NearArea.Value.HasValue)
                    {
                        if (num4 > 0.15 || num4 < -0.15)
                        {
                            maxMove = MaxMove.Value.Value;
                        }
                        else if (num5 < NearArea.Value.Value)
                        {
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(this, ck.yj(-1314874732));
                            }
                            maxMove = MaxMoveNearArea.Value.Value;
                            num9 /= 2;
                            if (num9 < 1)
                            {
                                num9 = 1;
                            }
                        }
                    }
                }
                // Starting from standstill. Reaching the same end stop again within its hold time
                // keeps the previous step and position. Otherwise the pulse sums are reset and a
                // new step is computed.
                if (GetDirection() == MixerDirection.STOPPED && !fastChange)
                {
                    var values = (Values)(byte)_positionValue.Value;
                    var writeStatus = true;
                    // A repeat from the same end stop while the hold is active skips the new step.
                    // After the hold expires, the count grows and the next hold lasts one hour.
                    if (values == _repeatValue && values != Values.NOT_AVAILABLE && _repeatCount > 0)
                    {
                        if (DateTime.Now < _repeatBlockedUntil)
                        {
                            writeStatus = false;
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(this, ck.yj(-1314874702) + values);
                            }
                        }
                        else
                        {
                            _repeatCount++;
                            _repeatBlockedUntil = DateTime.Now.AddHours(1);
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(this,
                                    ck.yj(-1314874804) + _repeatCount + ck.yj(-1314874766) + values);
                            }
                        }
                    }
                    else if (values == Values.ON_COLD || values == Values.ON_WARM)
                    {
                        _repeatCount = 1;
                        _repeatBlockedUntil = DateTime.Now.AddMinutes(30);
                        _repeatValue = values;
                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(this, ck.yj(-1314874779) + values);
                        }
                    }
                    else
                    {
                        _repeatCount = 0;
                        _repeatValue = Values.NOT_AVAILABLE;
                    }

                    if (writeStatus)
                    {
                        SetPosition(Values.ON_INTERRUPTED_POSITION);
                        _warmPulseMs = 0;
                        _coldPulseMs = 0;
                        printInfo = ck.yj(-1314874820);
                        CalculateStepSize(maxMove, num9);
                    }
                    else
                    {
                        printInfo = ck.yj(-1314874840);
                    }
                }
                else
                {
                    // Mixer already moving. It decides whether to brake with a counter-pulse
                    // (traveling) or keep stepping the same way.
                    deviationDelta = _lastDeviation - _currentDeviation;
                    if (deviationDelta < 0)
                    {
                        deviationDelta *= -1;
                    }

                    bool inRange = Current.Value < (DoubleN)num2 && Current.Value > (DoubleN)num;
                    // Both deviations have the same sign, so the temperature is still on the same
                    // side of the target.
                    bool tendsInWrongDirection = (_currentDeviation > 0 && _lastDeviation > 0) || (_currentDeviation < 0 && _lastDeviation < 0);
                    // A counter-pulse is chosen outside the band when fastChange is set, when the
                    // last change plus 20% would overshoot the remaining distance while
                    // approaching, or when the band is estimated to be reached within Messzeit
                    // under a steep predicted slope (beyond ±0.2).
                    traveling = !inRange && tendsInWrongDirection &&
                                (fastChange || (deviationDelta + deviationDelta * 0.2 > num5 && _isApproaching) ||
                                 ((DoubleN)num6 < Messzeit.Value && (num4 < -0.2 || num4 > 0.2)));
                    if (traveling)
                    {
                        doOnOffSwitch = false;
                        CalculateStepSize(maxMove, num9);
                        printInfo = ck.yj(-1314874424);
                    }
                    else
                    {
                        CalculateStepSize(maxMove, num9);
                        printInfo = ck.yj(-1314874428);
                    }

                    // Without a counter-pulse, a pulse sum longer than the full run time Laufzeit
                    // means the valve must be at that end stop.
                    if (doOnOffSwitch)
                    {
                        double coldSeconds = _coldPulseMs / 1000L;
                        if (coldSeconds > Laufzeit.Value.Value)
                        {
                            SetPosition(Values.ON_COLD);
                        }

                        double warmSeconds = _warmPulseMs / 1000L;
                        if (warmSeconds > Laufzeit.Value.Value)
                        {
                            SetPosition(Values.ON_WARM);
                        }
                    }

                }
                // The pulse length is _stepSize percent of the full run time. For example,
                // Laufzeit 120 s and step 6.25 give 120 * 6.25 * 10 = 7500 ms.
                _pulseMs = (int)(Laufzeit.Value.Value * _stepSize * 10);

                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this,
                        ck.yj(-1314875002) + printInfo + ck.yj(-1314874384) + _isApproaching + ck.yj(-1314874398) +
                        _lastDeviation.ToString(ck.yj(-1314874483)) + ck.yj(-1314874490) + _currentDeviation.ToString(ck.yj(-1314874483)) +
                        ck.yj(-1314874464) + num7.ToString(ck.yj(-1314874552)) + ck.yj(-1314874559) +
                        num3.ToString(ck.yj(-1314874552)) + ck.yj(-1314874519) + num4.ToString(ck.yj(-1314874552)) +
                        ck.yj(-1314874607) + num9 + ck.yj(-1314874620) + deviationDelta.ToString(ck.yj(-1314874483)) +
                        ck.yj(-1314874582) + num5.ToString(ck.yj(-1314874483)) + ck.yj(-1314876202) +
                        num6.ToString(ck.yj(-1314874483)) + ck.yj(-1314739653) + _pulseMs.ToString(ck.yj(-1314874483)) +
                        ck.yj(-1314876175) + _stepSize.ToString(ck.yj(-1314874483)));
                }

                if (_pulseMs > 0)
                {
                    _pulseCount++;
                    // Warming is needed when the temperature is below the band, or inside it while
                    // the predicted slope falls below -0.1.
                    if (Current.Value < (DoubleN)num || (num4 < -0.1 && Current.Value < (DoubleN)num2 && Current.Value > (DoubleN)num))
                    {
                        // Code 5 is ON_WARM. The valve is already fully warm, so it stops and no
                        // pulse is queued.
                        if (_positionValue.Value == 5)
                        {
                            Stop();
                            _pulseMs = -1;
                        }
                        else if (traveling)
                        {
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(this, ck.yj(-1314876181));
                            }
                            // Counter-pulse: the cold output runs without changing the drive
                            // direction, and the pulse is subtracted from the cold sum.
                            MoveCold(false);
                            _warmPulseMs = 0;
                            _coldPulseMs -= _pulseMs;
                        }
                        else
                        {
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(this, ck.yj(-1314876284));
                            }
                            MoveWarm();
                            _warmPulseMs += _pulseMs;
                            _coldPulseMs = 0;
                        }
                    }
                    else if (Current.Value > (DoubleN)num2 || (num4 > 0.1 && Current.Value < (DoubleN)num2 && Current.Value > (DoubleN)num))
                    {
                        if (_positionValue.Value == 1)
                        {
                            Stop();
                            _pulseMs = -1;
                        }
                        else if (traveling)
                        {
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(this, ck.yj(-1314876249));
                            }
                            MoveWarm(false);
                            _warmPulseMs -= _pulseMs;
                            _coldPulseMs = 0;
                        }
                        else
                        {
                            if (Trace)
                            {
                                MsgMfc.SendTraceMessage(this, ck.yj(-1314876304));
                            }
                            MoveCold();
                            _warmPulseMs = 0;
                            _coldPulseMs += _pulseMs;
                        }
                    }

                    // The pulse command becomes the current command. Its expiry stops the outputs
                    // and starts the measuring pause.
                    if (_pulseMs > 0)
                    {
                        _pulseCommand.DelayMS = _pulseMs;
                        EnqueueCommand(_pulseCommand);
                    }
                }
                else
                {
                    // A non-positive pulse length turns both outputs off without queuing anything.
                    StopOutputs();
                }
            }

            // The history is stored on every path, including the settled case, for the next call's
            // elapsed time and deviation change.
            _lastDeviation = _currentDeviation;
            _lastCalcTicks = _currentCalcTicks;
            if (_outputsChanged)
            {
                _outputsChanged = false;
            }

            if (Trace)
            {
                MsgMfc.SendTraceMessage(this,
                    ck.yj(-1314876385) + Current.Value + ck.yj(-1314876368) + _targetTemp + ck.yj(-1314876369) + Position.Value);
            }
        }

        /// <summary>
        /// Sets _stepSize, the Percentage change per pulse. The first step after a reset is maxMove
        /// / zeitIntervall; for example, 50 / 8 gives 6.25.
        /// </summary>
        private void CalculateStepSize(double maxMove, int zeitIntervall)
        {
            if (_isFirstStep)
            {
                _stepSize = maxMove / zeitIntervall;
                _isFirstStep = false;
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314875949) + _stepSize.ToString(ck.yj(-1314874483)) + ck.yj(-1314875908) + maxMove.ToString(ck.yj(-1314874483)) + ck.yj(-1314875923) + zeitIntervall + ck.yj(-1314748001));
                }

                return;
            }

            double percentage = 0;
            if (Percentage.Value.HasValue)
            {
                percentage = Percentage.Value.Value;
            }

            _scaledPercentage = percentage
                 / 1 + _currentDeviation;
            if (_scaledPercentage < 0)
            {
                _scaledPercentage *= -1;
            }
            _optimum = Math.Sqrt(_targetTemp * _scaledPercentage);
            // Later steps are taken as an absolute value and clamped between 1 and max(1, maxMove
            // / zeitIntervall). With maxMove 50 and zeitIntervall 4, any result above 12.5 becomes
            // 12.5, and 0.4 becomes 1.
            _stepSize = percentage - _optimum;
            if (_stepSize < 0)
            {
                _stepSize *= -1;
            }
            if (_stepSize < 1)
            {
                _stepSize = 1;
            }
            var absMaxOptimumZeitIntervall = maxMove / zeitIntervall;
            if (absMaxOptimumZeitIntervall < 1)
            {
                absMaxOptimumZeitIntervall = 1;
            }

            if (_stepSize > absMaxOptimumZeitIntervall)
            {
                _stepSize = absMaxOptimumZeitIntervall;
            }
            if (Trace)
            {
                MsgMfc.SendTraceMessage(this,
                    ck.yj(-1314876005) + _scaledPercentage.ToString(ck.yj(-1314874483)) + ck.yj(-1314876028) + _optimum.ToString(ck.yj(-1314874483)) +
                    ck.yj(-1314875977) + _stepSize.ToString(ck.yj(-1314874483)) + ck.yj(-1314875997) + _lastDeviation.ToString(ck.yj(-1314874483)) +
                    ck.yj(-1314876079) + _currentDeviation.ToString(ck.yj(-1314874483)) + ck.yj(-1314876096) +
                    absMaxOptimumZeitIntervall + ck.yj(-1314748001));
            }
        }

        /// <summary>
        /// Adapts _intervalDivisor in two stages. First it doubles while approaching and halves
        /// otherwise, within 1..8. Then the first matching rule on the distance outside the band,
        /// the predicted slope and the time estimate overrides it.
        /// </summary>
        private void CalculateInterval(double normalerTemperaturGradient, double fehlendeTemperatur, double berechneteZeit)
        {
            if (!_isApproaching && _intervalDivisor > 1)
            {
                _intervalDivisor /= 2;
            }
            else if (_isApproaching && _intervalDivisor < 8)
            {
                _intervalDivisor *= 2;
            }

            // The settled threshold is three times Toleranz, at least 1.5. With Toleranz 1.0, a
            // distance below 3.0 and a slope within ±0.1 give divisor 8.
            var minTemperatureChange = Toleranz.Value.Value * 3;
            if (minTemperatureChange < 1.5)
            {
                minTemperatureChange = 1.5;
            }

            if (fehlendeTemperatur < minTemperatureChange && normalerTemperaturGradient < 0.1 && normalerTemperaturGradient > -0.1)
            {
                _intervalDivisor = 8;
                return;
            }

            // Larger distances, longer estimates (over 30 s) or steeper slopes choose coarser
            // divisors. Below 3 the divisor is 4, below 5 it is 3, below 10 it is 2, and above 10
            // it is 1. When no rule matches, the doubled or halved value stays.
            if (fehlendeTemperatur < 3)
            {
                if (berechneteZeit > 30 || normalerTemperaturGradient > 0.1 || normalerTemperaturGradient < -0.1)
                {
                    _intervalDivisor = 4;
                    return;
                }
            }

            if (fehlendeTemperatur < 5)
            {
                if (berechneteZeit > 30 || normalerTemperaturGradient > 0.15 || normalerTemperaturGradient < -0.15)
                {
                    _intervalDivisor = 3;
                    return;
                }
            }

            if (fehlendeTemperatur < 10)
            {
                if (berechneteZeit > 30 || normalerTemperaturGradient > 0.25 || normalerTemperaturGradient < -0.25)
                {
                    _intervalDivisor = 2;
                    return;
                }
            }

            if (fehlendeTemperatur > 10)
            {
                if (berechneteZeit > 30 || normalerTemperaturGradient > 0.4 || normalerTemperaturGradient < -0.4)
                {
                    _intervalDivisor = 1;
                    return;
                }
            }
        }

        private void MoveWarm() => MoveWarm(true);

        /// <summary>
        /// Drives toward warm. When Invers is set, the Kaelter wire is used instead and Percentage
        /// drops, since that output then opens the cold side. warmStart false is a counter-pulse
        /// that keeps the stored direction.
        /// </summary>
        private void MoveWarm(bool warmStart)
        {
            if (Invers != null)
            {
                if (Invers.Value.HasValueGT0)
                {
                    Kaelter.Value = (DoubleN)Kaelter.Max;
                    Waermer.Value = (DoubleN)Waermer.Min;
                    UpdatePercentage(false);
                }
                else
                {
                    Kaelter.Value = (DoubleN)Kaelter.Min;
                    Waermer.Value = (DoubleN)Waermer.Max;
                    UpdatePercentage(true);
                }
            }
            else
            {
                Kaelter.Value = (DoubleN)Kaelter.Min;
                Waermer.Value = (DoubleN)Waermer.Max;
                UpdatePercentage(true);
            }

            if (warmStart)
            {
                SetDirection(MixerDirection.TO_WARM);
            }

            // _absBase learns the mixer is busy, so it does not start its own run.
            SetPosition(Values.ON_THE_WAY_WARM);
            _absBase.OnOffChanged(false);
        }

        private void MoveCold() => MoveCold(true);

        /// <summary>
        /// Mirror of MoveWarm for the cold side. Normally it energizes Kaelter and lowers
        /// Percentage; inverted, it energizes Waermer and raises it.
        /// </summary>
        private void MoveCold(bool coldStart)
        {
            if (Invers != null)
            {
                if (Invers.Value.HasValueGT0)
                {
                    Kaelter.Value = (DoubleN)Kaelter.Min;
                    Waermer.Value = (DoubleN)Waermer.Max;
                    UpdatePercentage(true);
                }
                else
                {
                    Kaelter.Value = (DoubleN)Kaelter.Max;
                    Waermer.Value = (DoubleN)Waermer.Min;
                    UpdatePercentage(false);
                }
            }
            else
            {
                Kaelter.Value = (DoubleN)Kaelter.Max;
                Waermer.Value = (DoubleN)Waermer.Min;
                UpdatePercentage(false);
            }

            SetPosition(Values.ON_THE_WAY_COLD);
            if (coldStart)
            {
                SetDirection(MixerDirection.TO_COLD);
            }

            _absBase.OnOffChanged(false);
        }

        /// <summary>
        /// Moves the estimated opening by one _stepSize, up when opening and down otherwise,
        /// rounded to a whole percent and clamped to 0..100. An empty Percentage is set to the
        /// DownPos end instead.
        /// </summary>
        private void UpdatePercentage(bool writeOpen)
        {
            if (Percentage.Value.HasValue == false)
            {
                // With no estimate, Percentage is set to the DownPos end: minimum when DownPos is
                // at its minimum, maximum otherwise.
                if (DownPos.Value == (DoubleN)DownPos.Min)
                {
                    Percentage.Value = (DoubleN)Percentage.Min;
                }
                else
                {
                    Percentage.Value = (DoubleN)Percentage.Max;
                }

                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314876048));
                }
            }
            else if (writeOpen)
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314876139) + Percentage.Value + ck.yj(-1314876112) + _stepSize);
                }
                Percentage.Value = (DoubleN)System.Math.Round(Percentage.Value.Value + _stepSize);
                if (Percentage.Value > (DoubleN)Percentage.Max)
                {
                    Percentage.Value = (DoubleN)Percentage.Max;
                }
            }
            else
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314876139) + Percentage.Value + ck.yj(-1314876115) + _stepSize);
                }
                Percentage.Value = (DoubleN)System.Math.Round(Percentage.Value.Value - _stepSize);
                if (Percentage.Value < (DoubleN)Percentage.Min)
                {
                    Percentage.Value = (DoubleN)Percentage.Min;
                }
            }
        }

        /// <summary>
        /// Turns both outputs to their minimum. The drive direction and _absBase are left to Stop.
        /// </summary>
        private void StopOutputs()
        {
            if (Trace)
            {
                MsgMfc.SendTraceMessage(this, ck.yj(-1314875685));
            }
            Kaelter.Value = (DoubleN)Kaelter.Min;
            Waermer.Value = (DoubleN)Waermer.Min;
        }

        /// <summary>
        /// Makes the command current and copies the trace flag before queuing it, so that the
        /// handler can tell its own command from a stray one.
        /// </summary>
        private void EnqueueCommand(TimedCommandItem commandItem)
        {
            _currentCommand = commandItem;
            _currentCommand.Trace = Trace;
            FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(_currentCommand);
        }

        /// <summary>
        /// End of a pulse. It turns the outputs off, shows waiting (Position keeps the last end
        /// stop) and queues the measuring pause that leads back to Regulate. The pulse does not run
        /// again while control is disabled.
        /// </summary>
        private ResultInfo OnPulseElapsed(object param)
        {
            PortMonitorEnter();
            try
            {
                if (ReferenceEquals(_currentCommand, _pulseCommand))
                {
                    ClearCommand();
                }
                else if (_currentCommand != null)
                {
                    MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError,
                        new[] { _currentCommand.ToString(), _pulseCommand.ToString() }, false);
                    return ResultInfo.OK;
                }

                if (!IsControlEnabled())
                {
                    return ResultInfo.OK;
                }
                StopOutputs();
                SetPosition(Values.ON_WAITING);
                FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(_measureCommand);
                return ResultInfo.OK;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        private void ClearCommand() => _currentCommand = null;

        /// <summary>
        /// Parks the valve. It discards regulation history, cancels the current command, and drives
        /// fully to the DownPos end, cold when DownPos is at its minimum. It sets Percentage to
        /// that end and queues the full-run timeout of three times Laufzeit.
        /// </summary>
        private void MoveToEndPosition()
        {
            _lastDeviation = 0;
            _currentDeviation = 0;
            _lastCalcTicks = 0;
            _currentCalcTicks = 0;
            _isFirstStep = true;
            CancelCommand(ck.yj(-1314875655));
            if (DownPos.Value == (DoubleN)DownPos.Min)
            {
                // Percentage is set after the move, so the one step applied by UpdatePercentage is
                // replaced by the end value.
                MoveCold();
                Percentage.Value = (DoubleN)Percentage.Min;
            }
            else
            {
                MoveWarm();
                Percentage.Value = (DoubleN)Percentage.Max;
            }

            FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(_fullRunCommand);
        }

        /// <summary>
        /// Removes the current command from the queue and forgets it; nothing happens when there is
        /// none. The info string is used only for tracing.
        /// </summary>
        private void CancelCommand(string addInfo)
        {
            if (_currentCommand != null)
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, addInfo + ck.yj(-1314875671) + _currentCommand);
                }
                FunctionBlock.Schema.CommandQueue.Cancel(_currentCommand);
                ClearCommand();
            }
        }

        /// <summary>
        /// End of a full run. It records the end stop reached in the drive direction and stops.
        /// Another current command makes it report and return.
        /// </summary>
        private ResultInfo OnFullRunElapsed(object param)
        {
            PortMonitorEnter();
            try
            {
                if (ReferenceEquals(_currentCommand, _fullRunCommand))
                {
                    ClearCommand();
                }
                else if (_currentCommand != null)
                {
                    MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError,
                        new[] { _currentCommand.ToString(), _fullRunCommand.ToString() }, false);
                    return ResultInfo.OK;
                }

                if (GetDirection() == MixerDirection.TO_COLD)
                {
                    SetPosition(Values.ON_COLD);
                }
                else if (GetDirection() == MixerDirection.TO_WARM)
                {
                    SetPosition(Values.ON_WARM);
                }

                Stop();
                return ResultInfo.OK;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Stops regulation activity. It cancels the current command and, if the valve was moving,
        /// marks it interrupted and stops it. It also clears the repeat hold. The nested finally
        /// blocks run these steps, and clear _isInterrupting, even when cancelling throws.
        /// </summary>
        private void Interrupt(string param)
        {
            _isInterrupting = true;
            try
            {
                try
                {
                    CancelCommand(ck.yj(-1314875002) + param + ck.yj(-1314875751) + GetDirection());
                }
                finally
                {
                    if (GetDirection() != MixerDirection.STOPPED)
                    {
                        SetPosition(Values.ON_INTERRUPTED_POSITION);
                        Stop();
                    }
                    _repeatCount = 0;
                    _repeatBlockedUntil = DateTime.MinValue;
                }
            }
            finally
            {
                _isInterrupting = false;
            }
        }

        /// <summary>
        /// The direction is reset and _absBase told the mixer is idle even when switching the
        /// outputs off throws.
        /// </summary>
        private void Stop()
        {
            try
            {
                StopOutputs();
            }
            finally
            {
                SetDirection(MixerDirection.STOPPED);
                _absBase.OnOffChanged(true);
            }
        }

        /// <summary>
        /// Records the new state and publishes it on Position. Before that, it updates
        /// _lastEndPosition from the previous state: reaching ON_COLD or ON_WARM stores that end,
        /// and moving toward the opposite side, or coming from NOT_AVAILABLE, replaces it with
        /// ON_POSITION.
        /// </summary>
        private void SetPosition(Values newMixingValue)
        {
            if (_positionValue.HasValue)
            {
                var gap = (Values)(byte)_positionValue.Value;
                if (gap == Values.ON_COLD || gap == Values.ON_WARM)
                {
                    _lastEndPosition = gap;
                }
                else if (gap != Values.ON_POSITION || (_lastEndPosition != Values.ON_COLD && _lastEndPosition != Values.ON_WARM))
                {
                    if ((_lastEndPosition == Values.ON_WARM && gap == Values.ON_THE_WAY_COLD) ||
                        (_lastEndPosition == Values.ON_COLD && gap == Values.ON_THE_WAY_WARM))
                    {
                        _lastEndPosition = Values.ON_POSITION;
                    }
                    else if (gap == Values.NOT_AVAILABLE)
                    {
                        _lastEndPosition = Values.ON_POSITION;
                    }
                }
            }

            _positionValue = (DoubleN)(double)(byte)newMixingValue;
            // Interrupted and waiting are internal states. Position shows the last end stop, or
            // ON_POSITION, so outside readers see where the valve last was known to be.
            if (newMixingValue == Values.ON_INTERRUPTED_POSITION || newMixingValue == Values.ON_WAITING)
            {
                Position.Value = (DoubleN)(double)(byte)_lastEndPosition;
            }
            else
            {
                Position.Value = (DoubleN)(double)(byte)newMixingValue;
            }
        }

        /// <summary>
        /// Serialize versions up to V200 have no near-area connectors, so they are removed. Newer
        /// versions create and list them when they are missing.
        /// </summary>
        public override void SetSerializeCompatiblity(SerializeVersion version)
        {
            base.SetSerializeCompatiblity(version);
            if (version <= SerializeVersion.V200)
            {
                this.RemoveNewFeatureConnector(ref this.MaxMoveNearArea);
                this.RemoveNewFeatureConnector(ref this.NearArea);
            }
            else
            {
                if (this.MaxMoveNearArea == null)
                {
                    this.CreateMaxMoveNearArea();
                    this.ConnectorList.Add(this.MaxMoveNearArea);
                }
                if (this.NearArea == null)
                {
                    this.CreateNearArea();
                    this.ConnectorList.Add(this.NearArea);
                }
            }
        }

        /// <summary>
        /// Writes the format byte first, so that DeSerialize can choose the layout, then the base
        /// data and the _absBase data.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(_serializeVersion);
            base.Serialize(serializer, stream);
            _absBase.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at the end of the stream; the cast makes that 255, which ends in
            // the NotSupportedException.
            var version = (byte)stream.ReadByte();
            switch (version)
            {
                // Version 1 streams have no _absBase data, so it keeps its current settings.
                case 1:
                    {
                        base.DeSerialize(serializer, stream);
                        break;
                    }
                case 2:
                    {
                        base.DeSerialize(serializer, stream);
                        _absBase.DeSerialize(serializer, stream);
                        break;
                    }
                default:
                    throw new NotSupportedException(ck.yj(-1314875782) + version);
            }
        }

        #endregion

        /// <summary>
        /// Internal drive direction. Its values start at 101 and so never equal a Values code.
        /// </summary>
        private enum MixerDirection : byte

        {
            STOPPED = 101,
            TO_WARM = 102,
            TO_COLD = 103
        }

        #region Nested type: Connectors

        /// <summary>
        /// Connector numbers used in Initialize. Freigabe has no connector field in this class.
        /// </summary>
        public enum Connectors : byte

        {
            Current = 1,
            Freigabe = 2,
            Kalibri = 7,
            Laufzeit = 11,
            Messzeit = 12,
            Position = 13,
            SollTemp = 14,
            Waermer = 15,
            Kaelter = 16,
            DownPos = 17,
            Toleranz = 18,
            Invers = 19,
            MaxMove = 20,
            Percentage = 21,
            NearArea = 22,
            MaxMoveNearArea = 23
        }

        #endregion

        #region Nested type: Values

        /// <summary>
        /// Valve states published on Position and kept in _positionValue. Regulate and
        /// OnInversChanged compare against 1 (ON_COLD) and 5 (ON_WARM) by number.
        /// </summary>
        public enum Values : byte

        {
            NOT_AVAILABLE = 0,
            ON_COLD = 1,
            ON_THE_WAY_COLD = 2,
            ON_POSITION = 3,
            ON_THE_WAY_WARM = 4,
            ON_WARM = 5,
            ON_INTERRUPTED_POSITION = 6,
            ON_WAITING = 7
        }

        #endregion
    }
}
