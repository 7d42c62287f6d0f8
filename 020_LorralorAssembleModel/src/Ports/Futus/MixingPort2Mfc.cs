/*
 * Drives a mixing valve through two digital outputs, one that moves it warmer and one that moves
 * it colder, until the Current temperature stays inside SollTemp ± Toleranz. Each change of
 * Current adds a sample, fits a parabola through the last three samples to get a slope, and may
 * call Regulate. Regulate sizes a step as a percentage of the full run time (Laufzeit), opens one
 * output and enqueues a move command on the schema's command queue. When that command fires, the
 * outputs close, the status becomes ON_WAITING and a measure command is enqueued, which runs
 * Regulate again. An AbsBaseMfc helper can park the valve at an end position with a pause command,
 * and InitializePosition sends it to an end position followed by an init command. Most handlers
 * run between PortMonitorEnter and PortMonitorExit, and they share _activeCommand, _direction and
 * _status.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;

using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    #region Fast-/Realtime / dynamische Mischsteuerung

    /// <summary>
    /// Besides the logic-port base it serializes itself and forwards the delay and runtime settings
    /// of its AbsBaseMfc helper.
    /// </summary>
    public class MixingPort2Mfc : LogicPortBaseMfc, ISerializeMfc, IDisposable, IAbsPortConfig
    {

        #region Fields
        /// <summary>
        /// Created in InitializeConnectors. Its StateChanged event drives the pause behaviour,
        /// MoveWarm, MoveCold and Halt report on/off to it, and Serialize writes it after the base
        /// data.
        /// </summary>
        protected AbsBaseMfc _absBase;
        /// <summary>
        /// Returned by OnValue. Nothing in this class writes it.
        /// </summary>
        protected double _onValue = 100;

        /// <summary>
        /// Last commanded movement, read through GetDirection. Halt sets it back to STOPPED. Pause,
        /// init and Stop use it to decide which end status to record.
        /// </summary>
        private Direction _direction;
        private string _commandNameSuffix;
        /// <summary>
        /// _time1.._time3 and _temp1.._temp3 hold the three most recent samples, oldest in slot 1.
        /// AddSample shifts them and CalculateSlope reads them. ResetSamples sets them all to zero.
        /// </summary>
        private double _time1;
        private double _time2;
        private double _time3;
        private double _temp1;
        private double _temp2;
        private double _temp3;
        /// <summary>
        /// Incremented each time Regulate starts a move and reset to zero when the temperature
        /// settles at ON_POSITION.
        /// </summary>
        private int _moveCount;
        /// <summary>
        /// _sameStatusCount, _sameStatusBlockedUntil and _lastSameStatus rate-limit new moves
        /// started from rest while the port still reports the same end position, ON_COLD or
        /// ON_WARM.
        /// </summary>
        private int _sameStatusCount;
        private DateTime _sameStatusBlockedUntil = DateTime.MinValue;
        private Values _lastSameStatus;
        /// <summary>
        /// Deviation from the target and the UTC ticks of the previous Regulate run. The current
        /// pair is copied into these at the end of every Regulate call, so the next run can derive
        /// a rate of approach.
        /// </summary>
        private double _lastDeviation;
        private double _currentDeviation;
        private double _lastTicks;
        private double _currentTicks;
        /// <summary>
        /// Move duration in ms, computed as Laufzeit × _maxMoveStep × 10, which is _maxMoveStep
        /// percent of the full run time. Example: Laufzeit 120 s and step 5 gives 6000 ms. A value
        /// of -1 marks a halt at an end position.
        /// </summary>
        private int _moveTimeMS;
        /// <summary>
        /// Divides MaxMove to get the step size. It stays between 1 and 8: AdjustStepDivisor halves
        /// or doubles it, and it is reset to 8 or forced to 4 by the slope checks.
        /// </summary>
        private int _stepDivisor = 8;
        /// <summary>
        /// Milliseconds moved in each direction since the last start from rest. When either sum, in
        /// whole seconds, exceeds Laufzeit, the status is forced to that end position.
        /// </summary>
        private long _warmMoveSum;
        private long _coldMoveSum;
        private double _percentOffset;
        /// <summary>
        /// Step size in percent of full valve travel. It is set by SetMaxMove, turned into a
        /// duration by Regulate, and added to or subtracted from Percentage by UpdatePercentage.
        /// </summary>
        private double _maxMoveStep;
        /// <summary>
        /// Current Values member stored as a nullable double. It is written only by SetStatus,
        /// which also publishes it on Position.
        /// </summary>
        private DoubleN _status;
        /// <summary>
        /// Last end position reached, ON_COLD or ON_WARM, or ON_POSITION after an inconsistent or
        /// interrupted movement. Position shows this value while the status is
        /// ON_INTERRUPTED_POSITION or ON_WAITING.
        /// </summary>
        private Values _lastEndStatus;
        /// <summary>
        /// Ports at the far end of the Waermer and Kaelter connections. They are needed to pair the
        /// two valves in Kombi mode.
        /// </summary>
        private PortBaseMfc _warmValve;
        private PortBaseMfc _coldValve;
        /// <summary>
        /// The command this port is currently waiting on, or null. StartCommand sets it and
        /// ClearCommand clears it. Each command handler compares it against itself before doing
        /// anything.
        /// </summary>
        private TimedCommandItem _activeCommand;
        private TimedCommandItem _measureCommand;
        private TimedCommandItem _moveCommand;
        private TimedCommandItem _initCommand;
        private TimedCommandItem _pauseCommand;
        /// <summary>
        /// True only while Stop runs. It makes IsControlEnabled false, so handlers triggered by the
        /// halt do not start a new correction.
        /// </summary>
        private bool _isStopping;
        /// <summary>
        /// Set while OnMeasureCommand runs Regulate, so that OnCurrentChanged returns early instead
        /// of regulating a second time.
        /// </summary>
        private bool _isMeasuring;
        /// <summary>
        /// Added to _activeCommand.StartTicks: within this window after a command starts, Current
        /// changes do not interrupt it unless a steep slope requires a correction.
        /// </summary>
        private long _commandTimeoutTicks = 100000000; // =10sek.
        /// <summary>
        /// Mirrors whether Invers is set to something other than its minimum. OnInversChanged
        /// compares it to detect a flip.
        /// </summary>
        private bool _isInvers;
        /// <summary>
        /// SollTemp rounded to its decimal places during the last Regulate run. OnSollTempChanged
        /// compares it with a new setpoint.
        /// </summary>
        private double _targetTemp;
        private bool _valveValueChanged;
        /// <summary>
        /// The single source connected to Current. It is asked to signal unchanged values so that
        /// regulation keeps receiving samples.
        /// </summary>
        private PortConnector _currentSource;
        /// <summary>
        /// Number of samples taken, capped at 5. The slope is only trusted for a correction once
        /// more than two samples exist.
        /// </summary>
        private int _sampleCount;
        /// <summary>
        /// When true, the next SetMaxMove uses the plain MaxMove / divisor step instead of the
        /// percentage-based formula.
        /// </summary>
        private bool _firstCycle = true;
        /// <summary>
        /// Whether the predicted end slope agreed with the movement direction in the last Regulate
        /// run. It steers AdjustStepDivisor and the correction checks.
        /// </summary>
        private bool _slopeMatchesDirection;
        private double _sqrtFactor;
        #endregion

        #region Properties
        /// <summary>
        /// Written as the first byte by Serialize. DeSerialize accepts 1 (no AbsBaseMfc data) and
        /// 2.
        /// </summary>
        private byte _serializeVersion = 2;

        /// <summary>
        /// DelaySEC and RuntimeSEC are passed straight through to the AbsBaseMfc helper.
        /// </summary>
        public uint DelaySEC
        {
            get { return _absBase.DelaySEC; }
            set { _absBase.DelaySEC = value; }
        }
        public uint RuntimeSEC
        {
            get { return _absBase.RuntimeSEC; }
            set { _absBase.RuntimeSEC = value; }
        }
        public double OnValue
        {
            get { return _onValue; }
            set { }
        }
        #endregion
        #region Enums
        private enum Direction : byte
        {
            STOPPED = 101, TO_WARM = 102, TO_COLD = 103
        }
        /// <summary>
        /// Published as a number through the Position connector, whose range 0..7 covers these
        /// members.
        /// </summary>
        public enum Values : byte
        {
            NOT_AVAILABLE = 0, ON_COLD = 1, ON_THE_WAY_COLD = 2, ON_POSITION = 3, ON_THE_WAY_WARM = 4, ON_WARM = 5, ON_INTERRUPTED_POSITION = 6, ON_WAITING = 7
        }
        /// <summary>
        /// Byte identifiers passed to each PortConnector constructor. They distinguish the
        /// connectors of this port.
        /// </summary>
        public enum Connectors : byte
        {
            Current = 1, Freigabe = 2, Laufzeit = 11, Messzeit = 12, Position = 13, SollTemp = 14, Waermer = 15, Kaelter = 16, DownPos = 17, Toleranz = 18, Invers = 19, MaxMove = 20, Percentage = 21, NearArea = 22, MaxMoveNearArea = 23
        }
        #endregion

        /// <summary>
        /// Created in InitializeConnectors. Waermer, Kaelter, Position and Percentage are the ones
        /// this port writes; the others are configuration or inputs.
        /// </summary>
        public PortConnector Laufzeit, Messzeit, Position, DownPos, SollTemp, Waermer, Kaelter, Toleranz, Invers, MaxMove, Percentage;

        /// <summary>
        /// Wird dieser Prozentsatz erreicht, wird die Regelung schneller!
        /// </summary>
        public PortConnector NearArea, MaxMoveNearArea;

        #region Constructor
        /// <summary>
        /// All connectors, commands and event hooks are set up here, so a new instance is fully
        /// wired before its first use.
        /// </summary>
        public MixingPort2Mfc(FunctionBlockMfc fb, ushort iFBAddress) : base(fb, iFBAddress, PortTypes.Mixing2)
        {
            InitializeConnectors();
        }
        private Direction GetDirection()
        {
            return _direction;
        }
        private void SetDirection(Direction direction)
        {
            _direction = direction;
        }
        /// <summary>
        /// Laufzeit defaults to 120 s and Messzeit to 20 s. These same locals size the initial
        /// command delays: measure 20000 ms, init and pause 3 × 120 × 1000 = 360000 ms.
        /// </summary>
        private void InitializeConnectors()
        {
            AssignFreigabe2Current = false;
            double laufzeit = 120;
            double messzeit = 20;
            GetValueInterval = 10;

            Laufzeit = new PortConnector(this, (byte)Connectors.Laufzeit, false, false, new PortConnectorValues(PortConnectorValueTypes.Analog, 1, 1, 999));
            Laufzeit.Value = laufzeit;
            Laufzeit.Send2Flash = true;
            Laufzeit.CanChangeLimits = false;
            Laufzeit.IsImportantForLogic = true;

            Messzeit = new PortConnector(this, (byte)Connectors.Messzeit, false, false, new PortConnectorValues(PortConnectorValueTypes.Analog, 1, 1, 99));
            Messzeit.Value = messzeit;
            Messzeit.Send2Flash = true;
            Messzeit.CanChangeLimits = false;
            Messzeit.IsImportantForLogic = true;

            DownPos = new PortConnector(this, (byte)Connectors.DownPos, false, false, new PortConnectorValues(PortConnectorValueTypes.Analog, 0, 0, 1));
            DownPos.Value = 0;
            DownPos.Send2Flash = true;
            DownPos.CanChangeLimits = false;
            DownPos.IsImportantForLogic = true;

            MaxMove = new PortConnector(this, (byte)Connectors.MaxMove, false, false, new PortConnectorValues(PortConnectorValueTypes.Analog, 2, 0, 100));
            MaxMove.Value = 50;
            MaxMove.Send2Flash = true;
            MaxMove.CanChangeLimits = false;
            MaxMove.IsImportantForLogic = true;

            // The near-area connectors exist only when the schema version is above 10. Code that
            // reads them checks for null.
            if (FunctionBlock.Schema.VersionNumber > 10)
            {
                CreateMaxMoveNearArea();
                CreateNearArea();
            }

            Invers = new PortConnector(this, (byte)Connectors.Invers, false, false, new PortConnectorValues(PortConnectorValueTypes.Digital, 0, 0, 100));
            Invers.Value = Invers.Min;
            Invers.Send2Flash = true;
            Invers.CanChangeLimits = false;

            // Output-only status connector. It always carries a Values member written by
            // SetStatus.
            Position = new PortConnector(this, (byte)Connectors.Position, false, true, new PortConnectorValues(PortConnectorValueTypes.Analog, 0, 0, 7));
            Position.CanChangeLimits = false;
            Position.IsExternChangeable = false;
            Position.SendImmediately = true;

            Current = new PortConnector(this, (byte)Connectors.Current, true, false, new PortConnectorValues(PortConnectorValueTypes.Analog, 1, -50, 200));
            Current.SignalUnchangedValues = true;
            Current.CanChangeLimits = true;
            Current.SendImmediately = true;
            Current.AllowManySinkConnections = false;
            Current.SinkConnectionListRequired = true;
            Current.IsImportantForLogic = true;

            SollTemp = new PortConnector(this, (byte)Connectors.SollTemp, true, false, new PortConnectorValues(PortConnectorValueTypes.Analog, 1, -50, 200));
            SollTemp.CanChangeLimits = true;
            SollTemp.IsImportantForLogic = true;

            Toleranz = new PortConnector(this, (byte)Connectors.Toleranz, false, false, new PortConnectorValues(PortConnectorValueTypes.Analog, 1, 0, int.MaxValue));
            Toleranz.CanChangeLimits = true;
            Toleranz.Send2Flash = true;
            Toleranz.Value = 1;
            Toleranz.IsImportantForLogic = true;

            Waermer = new PortConnector(this, (byte)Connectors.Waermer, false, true, new PortConnectorValues(PortConnectorValueTypes.Digital, 0, 0, 100));
            Waermer.CanChangeLimits = false;
            Waermer.AllowManySourceConnections = false;
            Waermer.Value = Waermer.Min;
            Waermer.SendImmediately = true;

            Kaelter = new PortConnector(this, (byte)Connectors.Kaelter, false, true, new PortConnectorValues(PortConnectorValueTypes.Digital, 0, 0, 100));
            Kaelter.CanChangeLimits = false;
            Kaelter.AllowManySourceConnections = false;
            Kaelter.Value = Kaelter.Min;
            Kaelter.SendImmediately = true;

            // Estimated valve opening in percent. MoveWarm and MoveCold adjust it through
            // UpdatePercentage, and SetMaxMove reads it.
            Percentage = new PortConnector(this, (byte)Connectors.Percentage, false, true, new PortConnectorValues(PortConnectorValueTypes.Analog, 0, 0, 100));
            Percentage.CanChangeLimits = false;
            Percentage.Value = DownPos.Value;
            Percentage.SendImmediately = true;

            // Current is removed and added again so that it sits after the configuration
            // connectors in ConnectorList.
            ConnectorList.Remove(Current);
            ConnectorList.Add(Laufzeit);
            ConnectorList.Add(Messzeit);
            ConnectorList.Add(MaxMove);
            if (FunctionBlock.Schema.VersionNumber > 10)
            {
                ConnectorList.Add(MaxMoveNearArea);
                ConnectorList.Add(NearArea);
            }
            ConnectorList.Add(DownPos);
            ConnectorList.Add(SollTemp);
            ConnectorList.Add(Toleranz);
            ConnectorList.Add(Current);
            ConnectorList.Add(Position);
            ConnectorList.Add(Waermer);
            ConnectorList.Add(Kaelter);
            ConnectorList.Add(Invers);
            ConnectorList.Add(Percentage);

            // Direction and status are set before the commands are created, so _status always has
            // a value when Regulate casts it.
            SetDirection(Direction.STOPPED);
            SetStatus(Values.NOT_AVAILABLE);

            _commandNameSuffix = " Mixing2 FB " + FBAddress.ToString();
            _moveCommand = new TimedCommandItem(0, new DelegateTimedCommand(OnMoveCommand), null);
            // The measure and init delays are later refreshed by OnMesszeitChanged and
            // OnLaufzeitChanged. The pause delay is set only here.
            _measureCommand = new TimedCommandItem((int)(messzeit * 1000), new DelegateTimedCommand(OnMeasureCommand), null);
            _initCommand = new TimedCommandItem((int)(laufzeit * 3 * 1000), new DelegateTimedCommand(OnInitCommand), null);
            _pauseCommand = new TimedCommandItem((int)(laufzeit * 3 * 1000), new DelegateTimedCommand(OnPauseCommand), null);
            _moveCommand.Name = "Move" + _commandNameSuffix;
            _measureCommand.Name = "Measure" + _commandNameSuffix;
            _initCommand.Name = "Init" + _commandNameSuffix;
            _pauseCommand.Name = "Pause" + _commandNameSuffix;

            // Both the block-level and the port-level external enable feed the helper's enable
            // through OnFreigabeExtChanged.
            FunctionBlock.FreigabeExtChanged += OnFreigabeExtChanged;
            FreigabeExtChanged += OnFreigabeExtChanged;
            _absBase = new AbsBaseMfc(this);
            _absBase.Activate(FreigabeExt && FunctionBlock.FreigabeExt);
            _absBase.StateChanged += OnAbsStateChanged;
            _absBase.OnOffChanged(true);
        }
        #endregion
        /// <summary>
        /// Clears the regulation history first. If the port is enabled, it is handled like a fresh
        /// Current value; otherwise, in a running schema, the valve goes to its start position. The
        /// helper is activated after the monitor is released.
        /// </summary>
        public override void SchemaStarted()
        {
            base.SchemaStarted();
            PortMonitorEnter();
            try
            {
                _lastDeviation = 0;
                _currentDeviation = 0;
                _lastTicks = 0;
                _currentTicks = 0;
                _firstCycle = true;
                if (FreigabeEuI) ConnectorValueChanged(Current);
                else if (FunctionBlock.Schema.IsRunning) InitializePosition();
            }
            finally
            {
                PortMonitorExit();
            }
            _absBase.Activate();
        }

        /// <summary>
        /// Cancels any pending command and halts the valve before the helper is deactivated.
        /// </summary>
        public override void SchemaStopping()
        {
            base.SchemaStopping();
            Stop("Schema stopping");
            _absBase.Deactivate();
        }

        /// <summary>
        /// MaxMoveNearArea (default 10) replaces MaxMove as the step limit when the temperature is
        /// close to the band. NearArea (default 2) sets how close that must be.
        /// </summary>
        private void CreateMaxMoveNearArea()
        {
            MaxMoveNearArea = new PortConnector(this, (byte)Connectors.MaxMoveNearArea, false, false, new PortConnectorValues(PortConnectorValueTypes.Analog, 2, 0, 100));
            MaxMoveNearArea.Value = 10;
            MaxMoveNearArea.Send2Flash = true;
            MaxMoveNearArea.CanChangeLimits = false;
        }
        private void CreateNearArea()
        {
            NearArea = new PortConnector(this, (byte)Connectors.NearArea, false, false, new PortConnectorValues(PortConnectorValueTypes.Analog, 2, 0, int.MaxValue));
            NearArea.Value = 2;
            NearArea.Send2Flash = true;
            NearArea.CanChangeLimits = false;
        }

        /// <summary>
        /// Unsubscribes from all events before disposing the helper and connectors, so no handler
        /// runs on disposed state. DisposeConnector takes each field by ref.
        /// </summary>
        public override void Dispose()
        {
            FunctionBlock.FreigabeExtChanged -= OnFreigabeExtChanged;
            FreigabeExtChanged -= OnFreigabeExtChanged;
            _absBase.StateChanged -= OnAbsStateChanged;
            _absBase.Dispose();
            _absBase = null;
            DisposeConnector(ref Laufzeit);
            DisposeConnector(ref Messzeit);
            DisposeConnector(ref Position);
            DisposeConnector(ref DownPos);
            DisposeConnector(ref SollTemp);
            DisposeConnector(ref Waermer);
            DisposeConnector(ref Kaelter);
            DisposeConnector(ref Toleranz);
            DisposeConnector(ref Invers);
            DisposeConnector(ref MaxMove);
            DisposeConnector(ref MaxMoveNearArea);
            DisposeConnector(ref NearArea);
            DisposeConnector(ref Percentage);
            base.Dispose();
        }
        /// <summary>
        /// The helper is enabled only when both the port's and the function block's external
        /// enables are set.
        /// </summary>
        private void OnFreigabeExtChanged(object b)
        {
            _absBase.FreigabeAbs = FreigabeExt && FunctionBlock.FreigabeExt;
        }
        /// <summary>
        /// Runs when the helper switches state. When it turns on while a command is pending or the
        /// valve is moving, the request is refused and the helper is switched back off. Otherwise
        /// the valve is driven to the end selected by DownPos (Min means warm) and a pause command
        /// is enqueued. When it turns off, the valve is re-initialised.
        /// </summary>
        private void OnAbsStateChanged(object b)
        {
            PortMonitorEnter();
            try
            {
                if (_absBase.StateIsOn)
                {
                    if (_activeCommand != null || GetDirection() != Direction.STOPPED)
                    {
                        if (Trace) MsgMfc.SendTraceMessage(this, " PausePort setzen -> Bedingungen nicht erfuellt -> Vor nicht nachfahren command queue command: " + _activeCommand);
                        _absBase.OnOffChanged(false);
                        return;
                    }
                    if (DownPos.Value == DownPos.Min)
                    {
                        if (Trace) MsgMfc.SendTraceMessage(this, " PausePort setzen -> DownPos==Min -> Port in der Waerme halten");
                        MoveWarm();
                    }
                    else
                    {
                        if (Trace) MsgMfc.SendTraceMessage(this, " PausePort setzen -> DownPos!=Min -> Port in der Kaelte halten");
                        MoveCold();
                    }
                    FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(_pauseCommand);
                }
                else
                {
                    if (Trace) MsgMfc.SendTraceMessage(this, " PausePort loeschen -> Port in Ausgangslage fahren");
                    InitializePosition();
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Handles the end of the pause delay. A pending move or measure command is left alone, and
        /// other commands are reported. If the helper is still on and the valve is moving, the
        /// direction is reversed and the pause is enqueued again. Otherwise the end status is
        /// recorded and the valve is halted.
        /// </summary>
        private ResultInfo OnPauseCommand(object b)
        {
            PortMonitorEnter();
            try
            {
                if (_activeCommand != _pauseCommand && _activeCommand != null)
                {
                    if (_activeCommand != _moveCommand && _activeCommand != _measureCommand) MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError, new string[] { _activeCommand.ToString(), _pauseCommand.ToString() }, false);
                    return ResultInfo.OK;
                }
                else if (_absBase.StateIsOn && GetDirection() != Direction.STOPPED)
                {
                    if (Trace) MsgMfc.SendTraceMessage(this, " Reset -> 15 Minuten abgelaufen -> Port wird nachgefahren (in LZ)");
                    if (GetDirection() == Direction.TO_COLD) MoveWarm();
                    else if (GetDirection() == Direction.TO_WARM) MoveCold();
                    FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(_pauseCommand);
                }
                else
                {
                    if (Trace) MsgMfc.SendTraceMessage(this, " Reset -> 15 Minuten abgelaufen -> Port war nicht am Fahren-> Port in Ausgangslage fahren (ohne LZ)");
                    ClearCommand();
                    #region Fix Values
                    if (GetDirection() == Direction.TO_COLD) SetStatus(Values.ON_COLD);
                    else if (GetDirection() == Direction.TO_WARM) SetStatus(Values.ON_WARM);
                    #endregion
                    Halt();
                }
                return ResultInfo.OK;
            }
            finally
            {
                PortMonitorExit();
            }
        }
        #region virtual
        /// <summary>
        /// Besides the base reset, this clears the status, the same-status limiter and the
        /// regulation history, and switches the helper back on.
        /// </summary>
        public override void ResetValues(bool complete)
        {
            base.ResetValues(complete);
            SetStatus(Values.NOT_AVAILABLE);
            _sameStatusCount = 0;
            _sameStatusBlockedUntil = DateTime.MinValue;
            _absBase.OnOffChanged(true);
            _lastDeviation = 0;
            _currentDeviation = 0;
            _lastTicks = 0;
            _currentTicks = 0;
            _firstCycle = true;
        }
        /// <summary>
        /// Dispatches every connector change to its handler under the port monitor. Any exception
        /// is reported through SendCVCException and not rethrown.
        /// </summary>
        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Current) OnCurrentChanged(connector);
                else if (connector == Waermer || connector == Kaelter) OnValveValueChanged(connector);
                else if (connector == SollTemp) OnSollTempChanged(connector);
                else if (connector == Toleranz || connector == MaxMove) OnToleranceChanged(connector);
                else if (connector == Invers) OnInversChanged(connector);
                else if (connector == Laufzeit) OnLaufzeitChanged(connector);
                else if (connector == Messzeit) OnMesszeitChanged(connector);
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// A new or removed connection on Kaelter or Waermer re-binds the matching valve port.
        /// </summary>
        public override void SourceConnectionListChanged(PortConnector connector)
        {
            base.SourceConnectionListChanged(connector);
            if (connector == Kaelter) OnColdValveConnectionChanged(connector);
            else if (connector == Waermer) OnWarmValveConnectionChanged(connector);
        }
        public override void SinkConnectionListChanged(PortConnector connector)
        {
            base.SinkConnectionListChanged(connector);
            if (connector == Current) OnCurrentSinkChanged(connector);
        }
        #endregion
        /// <summary>
        /// With exactly one source, that source is told to signal unchanged values and the
        /// connection's empty value is set to null. With none, the earlier source is released. More
        /// than one is not handled, since AllowManySinkConnections is false.
        /// </summary>
        private void OnCurrentSinkChanged(object b)
        {
            PortMonitorEnter();
            try
            {
                if (Current.SinkConnectionsCount < 1)
                {
                    if (_currentSource != null)
                    {
                        _currentSource.SignalUnchangedValues = false;
                        _currentSource = null;
                    }
                }
                else if (Current.SinkConnectionsCount == 1)
                {
                    PortConnectionMfcList connList = Current.SinkConnectionList;
                    _currentSource = connList.Value(0).Source;
                    _currentSource.SignalUnchangedValues = true;
                    connList.Value(0).ModeProp.EmptyValue = (DoubleN)(DummyClass)null;
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// Called from ConnectorValueChanged, which already holds the monitor. On a flip, whichever
        /// output is on is swapped to the other output. ON_WARM and ON_COLD are swapped too,
        /// because the same physical position now means the opposite. Regulation is then restarted.
        /// </summary>
        private void OnInversChanged(object b)
        {
            bool oldInvers = _isInvers;
            _isInvers = Invers.Value.HasValue && Invers.Value.Value != Invers.Min;
            if (_isInvers != oldInvers)
            {
                if (Waermer.Value.HasValue && Waermer.Value.Value != Waermer.Min)
                {
                    Waermer.Value = Waermer.Min;
                    Kaelter.Value = Kaelter.Max;
                }
                else if (Kaelter.Value.HasValue && Kaelter.Value.Value != Kaelter.Min)
                {
                    Waermer.Value = Waermer.Max;
                    Kaelter.Value = Kaelter.Min;
                }
                if (_status.HasValue && _status.Value == (double)Values.ON_WARM) SetStatus(Values.ON_COLD);
                else if (_status.HasValue && _status.Value == (double)Values.ON_COLD) SetStatus(Values.ON_WARM);
                if (IsControlEnabled()) Correct("Change Invers");
            }
        }
        /// <summary>
        /// Sets _valveValueChanged, which Regulate clears after each run.
        /// </summary>
        private void OnValveValueChanged(object b)
        {
            _valveValueChanged = true;
        }
        /// <summary>
        /// A new run time rescales the init delay to three full runs and restarts regulation. A
        /// cleared value sends the valve to its start position instead.
        /// </summary>
        private void OnLaufzeitChanged(object b)
        {
            PortMonitorEnter();
            try
            {
                if (Laufzeit.Value.HasValue)
                {
                    _initCommand.DelayMS = (int)(Laufzeit.Value.Value * 3 * 1000);
                    if (IsControlEnabled()) Correct("Change Laufzeit");
                }
                else if (FunctionBlock.Schema.IsRunning) InitializePosition();
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// A new measure time updates the measure delay and restarts regulation. A cleared value
        /// re-initialises the valve.
        /// </summary>
        private void OnMesszeitChanged(object b)
        {
            PortMonitorEnter();
            try
            {
                if (Messzeit.Value.HasValue)
                {
                    _measureCommand.DelayMS = (int)(Messzeit.Value.Value * 1000);
                    if (IsControlEnabled()) Correct("Change Messzeit");
                }
                else if (FunctionBlock.Schema.IsRunning) InitializePosition();
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// Stops any movement first, because the output now drives a different valve. A single
        /// connection binds the valve, sets its GetValueInterval to 0 and, outside schema loading,
        /// pairs it in Kombi mode. Otherwise the pairing is released and the valve forgotten.
        /// </summary>
        private void OnColdValveConnectionChanged(object b)
        {
            PortMonitorEnter();
            try
            {
                Stop("Change Kaelteventil");
                PortConnectionMfcList connList = Kaelter.SourceConnectionList;
                if (connList != null && connList.Count == 1)
                {
                    _coldValve = connList.Value(0).Sink.Port;
                    _coldValve.GetValueInterval = 0;
                    if (_coldValve is KombiPortBaseMfc)
                    {
                        if (!FunctionBlock.Schema.IsLoading) SetKombiMode();
                    }
                }
                else
                {
                    ClearKombiMode();
                    _coldValve = null;
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// Same as the cold-valve handler but for Waermer, checking SourceConnectionsCount instead
        /// of the list.
        /// </summary>
        private void OnWarmValveConnectionChanged(object sender)
        {
            PortMonitorEnter();
            try
            {
                Stop("Change Waermeventil");
                if (Waermer.SourceConnectionsCount == 1)
                {
                    PortConnectionMfcList connList = Waermer.SourceConnectionList;
                    _warmValve = connList.Value(0).Sink.Port;
                    _warmValve.GetValueInterval = 0;
                    if (_warmValve is KombiPortBaseMfc)
                    {
                        if (!FunctionBlock.Schema.IsLoading) SetKombiMode();
                    }
                }
                else
                {
                    ClearKombiMode();
                    _warmValve = null;
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Releases the pairing only when both valves are Kombi ports of the same port type, by
        /// clearing their mode and setting the partner address to 65535.
        /// </summary>
        private void ClearKombiMode()
        {
            if (_warmValve != null && _coldValve != null)
            {
                if (_warmValve is KombiPortBaseMfc && _coldValve is KombiPortBaseMfc)
                {
                    if (_warmValve.PortType == _coldValve.PortType)
                    {
                        KombiPortBaseMfc ventilW = (KombiPortBaseMfc)_warmValve;
                        KombiPortBaseMfc ventilK = (KombiPortBaseMfc)_coldValve;

                        ventilK.CurrentPortMode = KombiPortModes.Clear;
                        ventilK.CurrentKombiMAddress = 65535;
                        ventilW.CurrentPortMode = KombiPortModes.Clear;
                        ventilW.CurrentKombiMAddress = 65535;
                    }
                }
            }
        }

        /// <summary>
        /// Pairs the two valves in Only1Of2 mode, each pointing at the other's MAddress. It is
        /// skipped when either valve is in manual mode or the types differ, and a valve is only
        /// rewritten when it is cleared or points at a different partner.
        /// </summary>
        private void SetKombiMode()
        {
            if (_warmValve != null && _coldValve != null)
            {
                bool kManu = _coldValve is IManualModeMfc && ((IManualModeMfc)_coldValve).ManualModeIsActive;
                bool wManu = _warmValve is IManualModeMfc && ((IManualModeMfc)_warmValve).ManualModeIsActive;
                if (_warmValve is KombiPortBaseMfc && _coldValve is KombiPortBaseMfc && !kManu && !wManu)
                {
                    if (_warmValve.PortType == _coldValve.PortType)
                    {
                        KombiPortBaseMfc ventilW = (KombiPortBaseMfc)_warmValve;
                        KombiPortBaseMfc ventilK = (KombiPortBaseMfc)_coldValve;
                        if (ventilW.CurrentPortMode == KombiPortModes.Clear || ventilW.CurrentKombiMAddress != ventilK.MAddress) { ventilW.CurrentKombiMAddress = ventilK.MAddress; ventilW.CurrentPortMode = KombiPortModes.Only1Of2; }

                        if (ventilK.CurrentPortMode == KombiPortModes.Clear || ventilK.CurrentKombiMAddress != ventilW.MAddress) { ventilK.CurrentKombiMAddress = ventilW.MAddress; ventilK.CurrentPortMode = KombiPortModes.Only1Of2; }
                    }
                }
            }
        }
        /// <summary>
        /// Regulation runs only while the port is enabled (FreigabeEuI) and no Stop is in progress.
        /// </summary>
        private bool IsControlEnabled()
        {
            return FreigabeEuI && !_isStopping;
        }
        #region Implement IBlockPortConfig
        /// <summary>
        /// Enabling discards old samples, stops the valve and regulates from the current
        /// temperature. Disabling in a running schema sends the valve to its start position.
        /// </summary>
        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                if (FreigabeEuI)
                {
                    ResetSamples();
                    Stop("Change Freigabe");
                    OnCurrentChanged(this);
                }
                else
                {
                    if (FunctionBlock.Schema.IsRunning) InitializePosition();
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// All times equal to zero make CalculateSlope return zero slopes until three distinct
        /// samples exist.
        /// </summary>
        private void ResetSamples()
        {
            _time1 = _time2 = _time3 = _temp1 = _temp2 = _temp3 = 0;
            _stepDivisor = 8;
            _sampleCount = 0;
        }
        #endregion

        #region Steigung Berechnen
        /// <summary>
        /// Shifts the window by one slot and stores the new sample last. _sampleCount saturates at
        /// 5.
        /// </summary>
        private void AddSample(long aktuelleTicks, double aktuelleTemp)
        {
            _time1 = _time2;
            _time2 = _time3;
            _time3 = (aktuelleTicks / 10000000.0 - _time3);
            _temp1 = _temp2;
            _temp2 = _temp3;
            _temp3 = aktuelleTemp;
            if (_sampleCount < 5) _sampleCount++;
        }
        /// <summary>
        /// Fits T = a·t² + b·t + c through the three samples, where d is the product of the
        /// pairwise time differences. If any two times are equal, both slopes are 0. startSteigung
        /// is the derivative at the newest time, and endSteigung is the derivative extrapolated
        /// Laufzeit seconds later. Example: samples 20, 21, 22 at 0, 10, 20 give a = 0 and b = 0.1,
        /// so both slopes are 0.1.
        /// </summary>
        private void CalculateSlope(out double startSteigung, out double endSteigung)
        {
            double d = (_time1 - _time2) * (_time1 - _time3) * (_time2 - _time3);
            if (d == 0)
            {
                startSteigung = 0;
                endSteigung = 0;
                return;
            }
            double a = (_time3 * (_temp2 - _temp1) + _time2 * (_temp1 - _temp3) + _time1 * (_temp3 - _temp2)) / d;
            double b = (_time3 * _time3 * (_temp1 - _temp2) + _time2 * _time2 * (_temp3 - _temp1) + _time1 * _time1 * (_temp2 - _temp3)) / d;
            double c = (_time2 * _time3 * (_time2 - _time3) * _temp1 + _time3 * _time1 * (_time3 - _time1) * _temp2 + _time1 * _time2 * (_time1 - _time2) * _temp3) / d;
            startSteigung = 2 * a * _time3 + b;
            double aktuelleMessZeit = _time3 + Laufzeit.Value.Value;
            endSteigung = 2 * a * aktuelleMessZeit + b;
        }

        #endregion

        #region IP-Controller
        #region OnCurrentChanged
        /// <summary>
        /// The sampling and slope checks run before the monitor is taken. Slope and sample state
        /// are updated on every Current change, even when regulation is then skipped.
        /// </summary>
        private void OnCurrentChanged(object sender)
        {
            if (!IsParameterMissing())
            {
                #region Steigung Berechnen
                if (Current.Value.HasValue) AddSample(DateTime.Now.Ticks, Current.Value.Value);
                CalculateSlope(out double startSteigung, out double endSteigung);
                // Once the predicted slope starts to agree with the movement after previously
                // disagreeing, steps return to the finest size, divisor 8.
                if ((endSteigung > 0 && GetDirection() == Direction.TO_WARM || endSteigung < 0 && GetDirection() == Direction.TO_COLD) && !_slopeMatchesDirection) _stepDivisor = 8;
                // A predicted slope steeper than ±1.5 over more than two samples counts as a drift
                // that needs correcting.
                bool steigungFehlerFixed = ((endSteigung > 1.5 || endSteigung < -1.5) && _sampleCount > 2);
                #endregion

                bool careteCorrection = false;
                if (steigungFehlerFixed && _status.HasValue)
                {
                    Values statusPort = (Values)_status.Value;
                    // Correction is forced when the drift runs the same way the valve is already
                    // moving, or when the valve is not on the way at all. The divisor 4 gives
                    // steps twice as large as the finest.
                    if ((endSteigung > 0 && statusPort == Values.ON_THE_WAY_WARM) || (endSteigung < 0 && statusPort == Values.ON_THE_WAY_COLD) || (statusPort != Values.ON_THE_WAY_COLD && statusPort != Values.ON_THE_WAY_WARM))
                    { careteCorrection = true; _stepDivisor = 4; }
                }

                // Without a forced correction, changes are ignored while measuring or while the
                // active command is younger than the timeout. Example: a command started at
                // StartTicks is protected for 10 s.
                if (!careteCorrection && (_isMeasuring || (_activeCommand != null && DateTime.Now.Ticks < _commandTimeoutTicks + _activeCommand.StartTicks)))
                {
                    if (Trace)
                    {
                        if (_activeCommand != null)
                        {
                            DateTime dt = new DateTime(_activeCommand.StartTicks + _commandTimeoutTicks);
                            MsgMfc.SendTraceMessage(this, " OnValueChanged -> Command id: " + _activeCommand.ToString() + " verlaesst CommandQueue nicht in период: " + dt.ToString() + " -> Steigung: " + endSteigung.ToString());
                        }
                        else
                            MsgMfc.SendTraceMessage(this, " OnValueChanged -> Command verlaesst CommandQueue nicht -> Steigung: " + endSteigung.ToString());
                    }
                    return;
                }
                PortMonitorEnter();
                try
                {
                    #region On the way Temp
                    // Any pending command is stopped before regulating, so Regulate always starts
                    // with no active command. Only unexpected command types are reported as
                    // errors.
                    if (IsControlEnabled() && FunctionBlock.Schema.IsRunning)
                    {
                        if (_activeCommand != null)
                        {
                            if (careteCorrection)
                            {
                                MsgMfc.SendTraceMessage(this, " OnValueChanged -> Command wird nachgefahren -> Steigung: " + endSteigung.ToString());
                            }
                            else if (_activeCommand != _moveCommand && _activeCommand != _measureCommand)
                            {
                                MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError, new string[] { _activeCommand.ToString(), "" }, true);
                            }
                            Stop("Port in Moment den CommandQueue zu verlassen");
                        }

                        if (_activeCommand == null)
                        {
                            if (Current.Value.HasValue && !FunctionBlock.IsModeChanging) Regulate(careteCorrection);
                        }
                    }
                    #endregion
                }
                finally
                {
                    PortMonitorExit();
                }
            }
        }
        #endregion
        /// <summary>
        /// A setpoint change during a pending move or measure only produces trace output, and the
        /// command runs on. When idle in a running schema, regulation restarts at once.
        /// </summary>
        private void OnSollTempChanged(object sender)
        {
            PortMonitorEnter();
            try
            {
                #region Is On The Way Temp?
                if (IsControlEnabled() && !IsParameterMissing() && Current.Value.HasValue)
                {
                    if (Current.Value.HasValue && SollTemp.Value.HasValue)
                    {

                        if (_activeCommand == _moveCommand || _activeCommand == _measureCommand)
                        {
                            if (Trace)
                            {
                                if (_targetTemp > Current.Value.Value && SollTemp.Value.Value < Current.Value.Value)
                                    MsgMfc.SendTraceMessage(this, " -> Hat die Sollwert geaendert. Neue Sollwert ist hoeher, als aktuelle Temp. Ewig lang bis der Port im akzeptierten Bereich ist!");
                                else if (_targetTemp < Current.Value.Value && SollTemp.Value.Value > Current.Value.Value)
                                    MsgMfc.SendTraceMessage(this, " -> Hat die Sollwert geaendert. Neue Sollwert ist niedriger, als aktuelle Temp. Ewig lang bis der Port im akzeptierten Bereich ist!");
                                else
                                    MsgMfc.SendTraceMessage(this, " -> Sollwert geaendert -> Aber aktueller Command (15Min) wird fortgesetzt");
                            }
                        }
                        else if (_activeCommand == null && FunctionBlock.Schema.IsRunning && !FunctionBlock.IsModeChanging) Regulate();
                    }
                    else Correct("Change SollTemp");
                }
                #endregion
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// Stops any command and movement, then regulates from the current temperature. Nothing
        /// happens while the schema is not running or the mode is changing.
        /// </summary>
        private void Correct(string r)
        {
            if (FunctionBlock.Schema.IsRunning && !FunctionBlock.IsModeChanging)
            {
                Stop(r);
                if (Trace) MsgMfc.SendTraceMessage(this, " On the way Temp. -> Grund: " + r + " -> Port wird korrigiert");
                if (!IsParameterMissing())
                {
                    if (Current.Value.HasValue) Regulate();
                }
            }
        }
        /// <summary>
        /// Toleranz and MaxMove changes both restart regulation with the new limits.
        /// </summary>
        private void OnToleranceChanged(object sender)
        {
            PortMonitorEnter();
            try
            {
                #region Is On The Way Temp?
                if (IsControlEnabled() && !IsParameterMissing() && Current.Value.HasValue) Correct("Change MaxMove");
                #endregion
            }
            finally
            {
                PortMonitorExit();
            }
        }
        /// <summary>
        /// Returns true and traces the names of the empty inputs when any of the six required
        /// connectors has no value. Current is checked separately by callers.
        /// </summary>
        private bool IsParameterMissing()
        {
            if (!SollTemp.Value.HasValue || !Laufzeit.Value.HasValue || !Messzeit.Value.HasValue || !DownPos.Value.HasValue ||
                !MaxMove.Value.HasValue || !Toleranz.Value.HasValue)
            {
                if (Trace) MsgMfc.SendTraceMessage(this, " On Value Changed -> raus da folgendes leer ist: " +
                    (SollTemp.Value.HasValue ? "" : " SollTemp ") + (Laufzeit.Value.HasValue ? "" : " Laufzeit ") +
                    (Messzeit.Value.HasValue ? "" : " Messzeit ") + (DownPos.Value.HasValue ? "" : " DownPos ") + (MaxMove.Value.HasValue ? "" : " MaxMove ") + (Toleranz.Value.HasValue ? "" : " Toleranz "));
                return true;
            }
            else return false;
        }
        #endregion
        /// <summary>
        /// Runs after the measure delay. A pending move is left alone, and other unexpected
        /// commands are reported. Otherwise it regulates with _isMeasuring set, and the finally
        /// resets the flag on every return path.
        /// </summary>
        private ResultInfo OnMeasureCommand(object b)
        {
            PortMonitorEnter();
            try
            {
                ResultInfo ret = ResultInfo.OK;
                if (_activeCommand == _measureCommand)
                {
                    ClearCommand();
                }
                else if (_activeCommand != null)
                {
                    if (_activeCommand != _moveCommand) MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError, new string[] { _activeCommand.ToString(), _measureCommand.ToString() }, false);
                    return ResultInfo.OK;
                }
                if (!IsControlEnabled()) return ResultInfo.OK;
                _isMeasuring = true;
                if (!IsParameterMissing()) Regulate();
                return ret;
            }
            finally
            {
                _isMeasuring = false;
                PortMonitorExit();
            }
        }
        private void Regulate()
        {
            Regulate(false);
        }
        /// <summary>
        /// The core step. It computes the acceptance band, slopes and projected time to reach the
        /// band. It then decides whether to move, brake, halt at an end position or settle, sizes
        /// the step, and starts the move command. The deviation and timestamp are stored for the
        /// next call. It returns at once unless the schema is running or starting.
        /// </summary>
        private void Regulate(bool careteCorrection)
        {
            if (!FunctionBlock.Schema.IsRunning && !FunctionBlock.Schema.IsStarting) return;
            if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged()");

            #region Berechnen
            #region min und max
            _targetTemp = MathMfc.Round(SollTemp.Value.Value, SollTemp.DecimalPlaces);
            // Acceptance band around the rounded setpoint. Example: SollTemp 40 and Toleranz 1
            // give 39..41.
            double minAkzepTemp = _targetTemp - Toleranz.Value.Value;
            double maxAkzepTemp = _targetTemp + Toleranz.Value.Value;

            CalculateSlope(out double startSteigung, out double endSteigung);

            // True when the valve moves warm and the predicted slope rises, or moves cold and it
            // falls.
            _slopeMatchesDirection = (endSteigung > 0 && GetDirection() == Direction.TO_WARM) || (endSteigung < 0 && GetDirection() == Direction.TO_COLD);

            #endregion
            #region Tempdifferenz berechnen
            double maxMoveTemp = 0;
            double aktuelleMessZeit = 0;
            _currentTicks = DateTime.UtcNow.Ticks;
            _currentDeviation = Current.Value.Value - _targetTemp;
            #region Abweichung von der Toleranzbeichen
            // aktuelleMessZeit holds the distance outside the band, and 0 inside. Example: band
            // 39..41 with Current 43.5 gives 2.5.
            if (Current.Value > maxAkzepTemp)
            {
                aktuelleMessZeit = Current.Value.Value - maxAkzepTemp;
            }
            else if (Current.Value < minAkzepTemp)
            {
                aktuelleMessZeit = minAkzepTemp - Current.Value.Value;
            }
            #endregion

            // Seconds per degree of deviation change, times the distance outside the band, gives
            // the projected seconds to reach the band. Example: 20 s for a 0.5 drop and 2.5
            // remaining gives 100 s. 0/0 and values over 1000 (including division by zero) become
            // 1000, and negatives are made positive.
            double deltaZeitFuerMesszyklus = ((double)(_currentTicks - _lastTicks)) / 10000000;
            double deltaTempFuerMesszyklus = _lastDeviation - _currentDeviation;
            maxMoveTemp = ((deltaZeitFuerMesszyklus) / (deltaTempFuerMesszyklus)) * aktuelleMessZeit;
            if (double.IsNaN(maxMoveTemp) || maxMoveTemp > 1000) maxMoveTemp = 1000;
            else if (maxMoveTemp < 0) maxMoveTemp *= -1;
            #endregion
            #endregion

            #region regler grenzwerte
            // Acts when outside the band or when either slope exceeds ±0.1. A flat temperature
            // inside the band goes to the settling branch at the end.
            if (Current.Value > maxAkzepTemp || Current.Value < minAkzepTemp || startSteigung > 0.1 || startSteigung < -0.1 || endSteigung > 0.1 || endSteigung < -0.1)
            {
                bool bewegungAnpassen = false;
                bool bewegungRichtungWechselt = false;
                double abweichungDelta = 0;
                string begr1 = "Temp. im Toleranzbereich";
                bool passendeBewegung = true;
                AdjustStepDivisor(endSteigung, aktuelleMessZeit, maxMoveTemp);
                double maxMoveDebug = MaxMove.Value.Value;
                int fact2 = _stepDivisor;

                // When the slope is within ±0.15 and the temperature is within NearArea degrees of
                // the band, the smaller MaxMoveNearArea limit is used. In that case the divisor is
                // halved, with a minimum of 1, so the step grows relative to that limit.
                if (MaxMoveNearArea != null && NearArea != null && MaxMoveNearArea.Value.HasValue && NearArea.Value.HasValue)
                {
                    if (endSteigung > 0.15 || endSteigung < -0.15)
                    {
                        maxMoveDebug = MaxMove.Value.Value;
                    }
                    else if (aktuelleMessZeit < NearArea.Value.Value)
                    {
                        if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged -> nahe am akzeptierten Bereich -> kein Abbremsen");

                        maxMoveDebug = MaxMoveNearArea.Value.Value;

                        fact2 = fact2 / 2;
                        if (fact2 < 1) fact2 = 1;
                    }
                }

                // From rest, a port still at the same end position is rate-limited. The first
                // occurrence allows the move and blocks repeats for 30 minutes. After that, each
                // allowed repeat blocks for one hour. When blocked, status, move sums and step
                // size are left as they were.
                if (GetDirection() == Direction.STOPPED && !careteCorrection)
                {
                    Values portStatus = (Values)_status.Value;
                    bool commandErlaubt = true;
                    if (portStatus == _lastSameStatus && portStatus != Values.NOT_AVAILABLE && _sameStatusCount > 0)
                    {
                        if (DateTime.Now < _sameStatusBlockedUntil)
                        {
                            commandErlaubt = false;
                            if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged -> Limit(1 Stunde), Port schon in Richtung: " + portStatus.ToString());
                        }
                        else
                        {
                            _sameStatusCount++;
                            _sameStatusBlockedUntil = DateTime.Now.AddHours(1);
                            if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged -> Erhoehen Zyklusanzahl: " + _sameStatusCount + "... port ist schon in Richtung: " + portStatus.ToString());
                        }
                    }
                    else if (portStatus == Values.ON_COLD || portStatus == Values.ON_WARM)
                    {
                        _sameStatusCount = 1;
                        _sameStatusBlockedUntil = DateTime.Now.AddMinutes(30);
                        _lastSameStatus = portStatus;
                        if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged -> Buffer wird (Neu-) gesetzt, Port Status: " + portStatus.ToString());
                    }
                    else
                    {
                        _sameStatusCount = 0;
                        _lastSameStatus = Values.NOT_AVAILABLE;
                    }

                    if (commandErlaubt)
                    {
                        SetStatus(Values.ON_INTERRUPTED_POSITION);
                        _warmMoveSum = _coldMoveSum = 0;
                        begr1 = "Command ist erlaubt";
                        SetMaxMove(maxMoveDebug, fact2);
                    }
                    else
                    {
                        begr1 = "Port soll schon in Richtung Autobahn fahren...limit(1 Stunde) erreicht";
                    }
                }
                else
                {
                    // While moving, a brake is requested when the temperature is outside the band
                    // on the same side as last time and one of three conditions holds: a forced
                    // correction, a per-cycle change (plus 20 %) larger than the remaining
                    // distance with a matching slope, or a projected time below Messzeit with a
                    // slope beyond ±0.2.
                    abweichungDelta = _lastDeviation - _currentDeviation;
                    if (abweichungDelta < 0) abweichungDelta *= -1;
                    bool tempImAkzepBereich = Current.Value < maxAkzepTemp && Current.Value > minAkzepTemp;
                    bool sameDirection = (_currentDeviation > 0 && _lastDeviation > 0) || (_currentDeviation < 0 && _lastDeviation < 0);
                    if (!tempImAkzepBereich && sameDirection)
                    {
                        if (careteCorrection || ((abweichungDelta + (abweichungDelta * 0.2)) > aktuelleMessZeit && _slopeMatchesDirection) || ((DoubleN)maxMoveTemp < Messzeit.Value && (endSteigung < -0.2 || endSteigung > 0.2)))
                        {
                            bewegungAnpassen = true;
                        }
                    }
                    if (bewegungRichtungWechselt) { passendeBewegung = false; SetMaxMove(maxMoveDebug, fact2); begr1 = "Bewegung wechselt nich den Richtung"; }
                    else if (bewegungAnpassen) { passendeBewegung = false; SetMaxMove(maxMoveDebug, fact2); begr1 = "Maximalwert abweichung von zwanzig Prozent fest"; }
                    else { SetMaxMove(maxMoveDebug, fact2); begr1 = "Maximalwert bleibt fest"; }
                    // Move sums are in ms, and long division turns them into whole seconds.
                    // Example: a cold sum of 121000 with Laufzeit 120 marks ON_COLD, so the check
                    // below halts instead of pushing past the end.
                    if (passendeBewegung)
                    {
                        double berechExtraKorrekturZeit = _coldMoveSum / 1000;

                        if (berechExtraKorrekturZeit > Laufzeit.Value.Value) SetStatus(Values.ON_COLD);
                        double berechExtraAddKorrekturZeit = _warmMoveSum / 1000;

                        if (berechExtraAddKorrekturZeit > Laufzeit.Value.Value) SetStatus(Values.ON_WARM);
                    }
                }
                _moveTimeMS = (int)(Laufzeit.Value.Value * _maxMoveStep * 10);
                if (bewegungRichtungWechselt) _moveTimeMS = 0;

                if (Trace) MsgMfc.SendTraceMessage(this, " On the way Temp. -> Grund: " + begr1 + "; SPChange: " + _slopeMatchesDirection.ToString() + " -> Letzte Abweichung: " + _lastDeviation.ToString("0.000") + " -> Aktuelle Abweichung: " + _currentDeviation.ToString("0.000") + ", Zeit: " + deltaZeitFuerMesszyklus.ToString("0.000") +
                    " Einlaufsteigung: " + startSteigung.ToString("0.000") + ", Endsteigung: " + endSteigung.ToString("0.000") + ", " + fact2.ToString() + "; " +
                    " Abweichung Delta: " + abweichungDelta.ToString("0.000") + "; " + aktuelleMessZeit.ToString("0.000") + "): " + maxMoveTemp.ToString("0.000") +
                    ", benoetigte Zeit: " + _moveTimeMS.ToString("0.000") + ", gebrauchte MaxMove: " + _maxMoveStep.ToString("0.000"));

                #region Port anfahren / Laufzeit neu berechnen***************************
                if (_moveTimeMS > 0)
                {
                    _moveCount++;
                    #region Adjust one side to relax the focus
                    // This is the branch for too-cold temperatures, or for falling ones inside the
                    // band. At ON_WARM the valve halts and the move is skipped through -1. A brake
                    // drives the opposite output without changing _direction. Otherwise the valve
                    // moves warm and the warm sum grows.
                    if ((Current.Value < minAkzepTemp || (endSteigung < -0.1 && (Current.Value < maxAkzepTemp && Current.Value > minAkzepTemp))))
                    {
                        if (_status.Value == (double)Values.ON_WARM) { Halt(); _moveTimeMS = -1; }
                        else if (bewegungAnpassen)
                        {
                            if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged -> Wechsel die Richtung - > Kalte.Off -> Waerme.Off");
                            MoveCold(false);
                            _warmMoveSum = 0;
                            _coldMoveSum -= _moveTimeMS;
                        }
                        else
                        {
                            if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged -> Fahrt richtung Kalte ");
                            MoveWarm();
                            _warmMoveSum += _moveTimeMS;
                            _coldMoveSum = 0;
                        }
                    }
                    else if (Current.Value > maxAkzepTemp || (endSteigung > 0.1 && (Current.Value < maxAkzepTemp && Current.Value > minAkzepTemp)))
                    {
                        if (_status.Value == (double)Values.ON_COLD) { Halt(); _moveTimeMS = -1; }
                        else if (bewegungAnpassen)
                        {
                            if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged -> Wechsel die Richtung - > Waerme.Off -> Kalte.Off");
                            MoveWarm(false);
                            _warmMoveSum -= _moveTimeMS;
                            _coldMoveSum = 0;
                        }
                        else
                        {
                            if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged -> Fahrt richtung Waerme ");
                            MoveCold();
                            _warmMoveSum = 0;
                            _coldMoveSum += _moveTimeMS;
                        }
                    }
                    #endregion
                    #region On the way Temp
                    // The move command fires after _moveTimeMS and then closes the outputs. A
                    // value of -1 from a halt skips it.
                    if (_moveTimeMS > 0)
                    {
                        _moveCommand.DelayMS = _moveTimeMS;
                        StartCommand(_moveCommand);
                    }
                    #endregion
                }
                else
                {
                    StopValves();
                }
                #endregion
            }
            else
            {
                // Inside the band with flat slopes, a moving valve is halted and the temperature
                // is reported as reached.
                if (GetDirection() != Direction.STOPPED)
                {
                    Halt();
                    SetStatus(Values.ON_POSITION);
                    _moveCount = 0;
                }
            }
            #endregion

            // Stored only at the end, so the next call measures the rate against this run's
            // deviation and time.
            _lastDeviation = _currentDeviation;
            _lastTicks = _currentTicks;
            if (_valveValueChanged) _valveValueChanged = false;
            if (Trace) MsgMfc.SendTraceMessage(this, " Reg. beendet Akt.Temp.: " + Current.Value.ToString() + " -soll: " + _targetTemp.ToString() + "; Position: " + Position.Value.ToString());
        }
        /// <summary>
        /// The first cycle uses fact / fact2, for example 50 / 8 = 6.25. Later cycles use
        /// |Percentage − √(target × |Percentage + deviation|)|, clamped to at least 1 and at most
        /// max(1, fact / fact2). Example: Percentage 40, target 40 and deviation −2 give √1520 ≈
        /// 38.99 and a step of about 1.01.
        /// </summary>
        private void SetMaxMove(double fact, int fact2)
        {
            if (_firstCycle)
            {
                _maxMoveStep = fact / fact2;
                _firstCycle = false;
                if (Trace) MsgMfc.SendTraceMessage(this, " OnValueChanged -> SetMaxMove()" + " -> 1 Zyklus verwendet" + " -> Gebrauchte MaxMove: " + _maxMoveStep.ToString("0.000") + " -> Mit MaxMove von: " + fact.ToString("0.000") + " und Regelung Schritte nach: " + fact2.ToString());
                return;
            }
            double percentVal = 0;
            if (Percentage.Value.HasValue) percentVal = (double)Percentage.Value.Value;
            _percentOffset = (percentVal / 1) + _currentDeviation;

            if (_percentOffset < 0) _percentOffset *= -1;
            _sqrtFactor = Math.Sqrt(this._targetTemp * this._percentOffset);
            _maxMoveStep = percentVal - _sqrtFactor;
            if (_maxMoveStep < 0) _maxMoveStep *= -1;
            if (_maxMoveStep < 1) _maxMoveStep = 1;
            double fact3 = (double)(fact) / fact2;
            if (fact3 < 1) fact3 = 1;
            if (_maxMoveStep > fact3) _maxMoveStep = fact3;

            if (Trace) MsgMfc.SendTraceMessage(this, " SetMaxMove() -> Letzte gebrauchte MaxMove: " + _percentOffset.ToString("0.000") + " -> Neue mit Abweichung MaxMove" + _sqrtFactor.ToString("0.000") + " -> MaxMove, mit Einlaufmass wird gebraucht: " + _maxMoveStep.ToString("0.000") +
            " -> Letzte Abweichung: " + _lastDeviation.ToString("0.000") + " -> Aktuelle Abweichung: " + _currentDeviation.ToString("0.000") + " -> Begrenzung: " + fact3.ToString());
        }
        /// <summary>
        /// The first argument is the predicted end slope. The divisor is first halved when the
        /// slope disagrees with the movement and doubled when it agrees. The distance outside the
        /// band then picks a fixed value: near the band with a flat slope gives 8, and larger
        /// distances with steep slopes or a long projected time give 4, 3, 2 or 1. A distance of
        /// exactly 10 matches no range.
        /// </summary>
        private void AdjustStepDivisor(double aktuelleAbweichung, double aktuelleMessZeit, double praefMaxMoveTemp)
        {
            #region Regelung Geschwindigkeit
            if (!_slopeMatchesDirection && _stepDivisor > 1) _stepDivisor = _stepDivisor / 2;
            if (_slopeMatchesDirection && _stepDivisor < 8) _stepDivisor = _stepDivisor * 2;

            double tolPlusEins = Toleranz.Value.Value * 3;
            if (tolPlusEins < 1.5) tolPlusEins = 1.5;
            // Example: Toleranz 0.5 gives a threshold of 1.5, so a distance of 1.0 with slope 0.05
            // selects 8.
            if (aktuelleMessZeit < tolPlusEins && aktuelleAbweichung < 0.1 && aktuelleAbweichung > -0.1) { _stepDivisor = 8; return; }

            if (aktuelleMessZeit < 3)
            {
                if (praefMaxMoveTemp > 30 || aktuelleAbweichung > 0.1 || aktuelleAbweichung < -0.1) { _stepDivisor = 4; return; }
            }
            if (aktuelleMessZeit < 5)
            {
                if (praefMaxMoveTemp > 30 || aktuelleAbweichung > 0.15 || aktuelleAbweichung < -0.15) { _stepDivisor = 3; return; }
            }
            if (aktuelleMessZeit < 10)
            {
                if (praefMaxMoveTemp > 30 || aktuelleAbweichung > 0.25 || aktuelleAbweichung < -0.25) { _stepDivisor = 2; return; }
            }
            if (aktuelleMessZeit > 10)
            {
                if (praefMaxMoveTemp > 30 || aktuelleAbweichung > 0.4 || aktuelleAbweichung < -0.4) _stepDivisor = 1;
            }
            #endregion
        }
        private void MoveWarm()
        {
            MoveWarm(true);
        }
        /// <summary>
        /// With Invers set, the cold output is the one driven to move warm, and the percentage
        /// estimate follows the real direction. fixValue false, used for braking, leaves _direction
        /// unchanged.
        /// </summary>
        private void MoveWarm(bool fixValue)
        {
            if (Invers != null && Invers.Value.HasValueGT0)
            {
                Kaelter.Value = Kaelter.Max;
                Waermer.Value = Waermer.Min;
                UpdatePercentage(false);
            }
            else
            {
                Kaelter.Value = Kaelter.Min;
                Waermer.Value = Waermer.Max;
                UpdatePercentage(true);
            }
            if (fixValue) SetDirection(Direction.TO_WARM);
            SetStatus(Values.ON_THE_WAY_WARM);
            _absBase.OnOffChanged(false);
        }
        private void MoveCold()
        {
            MoveCold(true);
        }
        /// <summary>
        /// Mirror of MoveWarm. Invers again swaps which output is switched on.
        /// </summary>
        private void MoveCold(bool fixValue)
        {
            if (Invers != null && Invers.Value.HasValueGT0)
            {
                Kaelter.Value = Kaelter.Min;
                Waermer.Value = Waermer.Max;
                UpdatePercentage(true);
            }
            else
            {
                Kaelter.Value = Kaelter.Max;
                Waermer.Value = Waermer.Min;
                UpdatePercentage(false);
            }
            SetStatus(Values.ON_THE_WAY_COLD);
            if (fixValue) SetDirection(Direction.TO_COLD);
            _absBase.OnOffChanged(false);
        }

        /// <summary>
        /// Keeps an estimated valve opening. Without a value it starts at Min or Max depending on
        /// DownPos. Otherwise it adds or subtracts the step, rounds, and clamps to the connector
        /// range. Example: 37 + 6.25 gives 43.
        /// </summary>
        private void UpdatePercentage(bool sign)
        {
            if (!Percentage.Value.HasValue)
            {
                if (DownPos.Value == DownPos.Min) Percentage.Value = Percentage.Min;
                else Percentage.Value = Percentage.Max;
                if (Trace) MsgMfc.SendTraceMessage(this, " Prozentwert berechnen -> No target value received - starting calculations with min or max");
            }
            else
            {
                if (sign)
                {
                    if (Trace) MsgMfc.SendTraceMessage(this, " Prozentwert berechnen -> Actual value: " + Percentage.Value.ToString() + " -> Addition: " + _maxMoveStep.ToString());
                    Percentage.Value = Math.Round(Percentage.Value.Value + _maxMoveStep);
                    if (Percentage.Value > Percentage.Max)
                    {
                        Percentage.Value = Percentage.Max;
                    }
                }
                else
                {
                    if (Trace) MsgMfc.SendTraceMessage(this, " Prozentwert berechnen -> Actual value: " + Percentage.Value.ToString() + " -> Subtraction: " + _maxMoveStep.ToString());
                    Percentage.Value = Math.Round(Percentage.Value.Value - _maxMoveStep);
                    if (Percentage.Value < Percentage.Min)
                    {
                        Percentage.Value = Percentage.Min;
                    }
                }
            }
        }
        /// <summary>
        /// Both outputs off. This leaves _direction unchanged; Halt takes care of that.
        /// </summary>
        private void StopValves()
        {
            if (Trace) MsgMfc.SendTraceMessage(this, " Anhalten -> Warme/Kalte wird gesetzt zum 0");
            Kaelter.Value = Kaelter.Min;
            Waermer.Value = Waermer.Min;
        }
        /// <summary>
        /// Records the command as active, passes on the trace flag, and enqueues it with its preset
        /// delay.
        /// </summary>
        private void StartCommand(TimedCommandItem cmd)
        {
            _activeCommand = cmd;
            _activeCommand.Trace = Trace;
            FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(_activeCommand);
        }
        /// <summary>
        /// End of a move. Unless another command is pending, the outputs close, the status becomes
        /// ON_WAITING (Position shows the last end status), and the measure delay starts.
        /// </summary>
        private ResultInfo OnMoveCommand(object sender)
        {
            PortMonitorEnter();
            try
            {
                #region bestimm wie schnell Port anfahren
                if (_activeCommand == _moveCommand) { ClearCommand(); }
                else if (_activeCommand != null)
                {
                    if (_activeCommand != _measureCommand) MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError, new string[] { _activeCommand.ToString(), _moveCommand.ToString() }, false);
                    return ResultInfo.OK;
                }
                if (!IsControlEnabled()) return ResultInfo.OK;
                StopValves();
                SetStatus(Values.ON_WAITING);
                FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(_measureCommand);
                #endregion
                return ResultInfo.OK;
            }
            finally
            {
                PortMonitorExit();
            }
        }
        private void ClearCommand()
        {
            _activeCommand = null;
        }
        /// <summary>
        /// Clears the regulation history and cancels the pending command. The valve is then driven
        /// toward the end selected by DownPos, with Min meaning cold, and the init command is
        /// enqueued to finish after three run times.
        /// </summary>
        private void InitializePosition()
        {
            _lastDeviation = 0;
            _currentDeviation = 0;
            _lastTicks = 0;
            _currentTicks = 0;
            _firstCycle = true;
            CancelCommand("Initialisierung Port");
            if (DownPos.Value == DownPos.Min)
            {
                MoveCold();
                Percentage.Value = Percentage.Min;
            }
            else
            {
                MoveWarm();
                Percentage.Value = Percentage.Max;
            }
            FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(_initCommand);
        }
        /// <summary>
        /// Removes the active command from the queue and forgets it. With no active command it does
        /// nothing.
        /// </summary>
        private void CancelCommand(string r)
        {
            if (_activeCommand != null)
            {
                if (Trace) MsgMfc.SendTraceMessage(this, r + " -> Command gestoppt: " + _activeCommand.ToString());
                FunctionBlock.Schema.CommandQueue.Cancel(_activeCommand);
                ClearCommand();
            }
        }

        /// <summary>
        /// Runs once the initial drive should be complete. It records ON_COLD or ON_WARM from the
        /// direction and halts. A pending move or measure command is left alone.
        /// </summary>
        private ResultInfo OnInitCommand(object sender)
        {
            PortMonitorEnter();
            try
            {
                #region initialisieren
                if (_activeCommand == _initCommand) ClearCommand();
                else if (_activeCommand != null)
                {
                    if (_activeCommand != _moveCommand && _activeCommand != _measureCommand) MsgMfc.SendMessage(this, SystemMessageId.CommandQueueCommandError, new string[] { _activeCommand.ToString(), _initCommand.ToString() }, false);
                    return ResultInfo.OK;
                }
                if (GetDirection() == Direction.TO_COLD) SetStatus(Values.ON_COLD);
                else if (GetDirection() == Direction.TO_WARM) SetStatus(Values.ON_WARM);
                Halt();
                return ResultInfo.OK;
                #endregion
            }
            finally
            {
                PortMonitorExit();
            }
        }

        #region Stoppen
        /// <summary>
        /// The nested finally blocks make sure the valve is halted, the limiter reset and
        /// _isStopping cleared even if cancelling throws. A valve stopped mid-way is marked
        /// ON_INTERRUPTED_POSITION.
        /// </summary>
        private void Stop(string startingStr)
        {
            _isStopping = true;
            try
            {
                try
                {
                    CancelCommand(" On the way Temp. -> Grund: " + startingStr + " - letzter Bewegung vor dem Stopping: " + GetDirection().ToString());
                }
                finally
                {
                    if (GetDirection() != Direction.STOPPED) { SetStatus(Values.ON_INTERRUPTED_POSITION); Halt(); }
                    _sameStatusCount = 0;
                    _sameStatusBlockedUntil = DateTime.MinValue;
                }
            }
            finally
            {
                _isStopping = false;
            }
        }
        /// <summary>
        /// Direction and helper state are updated even if switching the outputs off throws.
        /// </summary>
        private void Halt()
        {
            try
            {
                StopValves();
            }
            finally
            {
                SetDirection(Direction.STOPPED);
                _absBase.OnOffChanged(true);
            }
        }
        #endregion
        /// <summary>
        /// Updates _lastEndStatus from the old status: an end position is remembered, and a
        /// movement that contradicts the remembered end or starts from NOT_AVAILABLE resets it to
        /// ON_POSITION. Example: ON_WARM followed by ON_INTERRUPTED_POSITION publishes 5 on
        /// Position.
        /// </summary>
        private void SetStatus(Values status)
        {
            if (_status.HasValue)
            {
                Values oldStatus = (Values)(byte)_status.Value;
                if (oldStatus == Values.ON_WARM || oldStatus == Values.ON_COLD)
                {
                    _lastEndStatus = oldStatus;
                }
                else if (oldStatus != Values.ON_POSITION || (_lastEndStatus != Values.ON_COLD && _lastEndStatus != Values.ON_WARM))
                {
                    if ((_lastEndStatus == Values.ON_WARM && oldStatus == Values.ON_THE_WAY_COLD) || (_lastEndStatus == Values.ON_COLD && oldStatus == Values.ON_THE_WAY_WARM))
                    {
                        _lastEndStatus = Values.ON_POSITION; // Unlogischer Ablauf: Bewegung war zu kurz oder zu schnell.
                    }
                    else if (oldStatus == Values.NOT_AVAILABLE)
                    {
                        _lastEndStatus = Values.ON_POSITION; // Bewegung konnte evtl. unterbrochen werden; naechster Schritt: ok oder korrigieren
                    }
                }
            }
            _status = (double)(byte)status;
            if (status == Values.ON_INTERRUPTED_POSITION || status == Values.ON_WAITING)
                Position.Value = (double)(byte)_lastEndStatus;
            else
                Position.Value = (double)(byte)status;
        }
        #region Serializing
        /// <summary>
        /// Formats up to version 2 drop the near-area connectors. Newer formats recreate them if
        /// missing and append them to ConnectorList.
        /// </summary>
        public override void SetSerializeCompatiblity(SerializeVersion version)
        {
            base.SetSerializeCompatiblity(version);
            if ((int)version <= 2)
            {
                RemoveNewFeatureConnector(ref MaxMoveNearArea);
                RemoveNewFeatureConnector(ref NearArea);
            }
            else
            {
                if (MaxMoveNearArea == null) { CreateMaxMoveNearArea(); ConnectorList.Add(MaxMoveNearArea); }
                if (NearArea == null) { CreateNearArea(); ConnectorList.Add(NearArea); }
            }
        }
        /// <summary>
        /// The version byte comes first so DeSerialize can choose the layout before reading base
        /// data.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(_serializeVersion); base.Serialize(serializer, stream); _absBase.Serialize(serializer, stream);
        }
        /// <summary>
        /// Version 1 streams carry no helper data. Any other unknown version throws
        /// NotSupportedException before anything else is read.
        /// </summary>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte MajorVersion = (byte)stream.ReadByte();
            switch (MajorVersion)
            {
                case 1: { base.DeSerialize(serializer, stream); break; }
                case 2: { base.DeSerialize(serializer, stream); _absBase.DeSerialize(serializer, stream); break; }
                default: { throw new NotSupportedException("DeSerialize() Version: " + MajorVersion.ToString() + " wird nicht unterstuetzt"); };
            }
        }
        #endregion
    }
    #endregion
}
