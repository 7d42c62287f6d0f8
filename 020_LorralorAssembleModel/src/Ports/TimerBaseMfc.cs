/*
 * Implements a switching timer for a port: it derives the output connector Current from the Input
 * connector and enforces minimum and maximum on and off times, a switch-on delay, a run-on time
 * after the input drops, and an accumulated on-time counter. Connector changes arrive through
 * ConnectorValueChanged, enable changes arrive through OnFreigabeChanged or ManualMode, and timer
 * expiry arrives through Timer_Elapsed, and all of them end in ComputeResult, which runs inside
 * the port monitor. The state is kept in the lastOnFrom and lastOffFrom timestamps, where a set
 * lastOnFrom marks an on phase and a set lastOffFrom marks an off phase, together with the
 * pending-change flag huHaveLastOn. A single timer is scheduled through RoundedStartTicks, which,
 * while the timer runs, only moves it to an earlier point, so each computation reschedules
 * whatever deadline comes next.
 */
using System;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Basisklasse für Zeiten zur Berechnung der On/Off Zeiten, bzw. Status und Laufzeiten
    /// </summary>
    public class TimerBaseMfc : IDisposable
    {
        /// <summary>
        /// Connector-ids für den TimerBase. Darf nicht geändert werden, da sonst Visio-Schemas verändert werden.
        /// </summary>
        public enum Connectors : byte
        {
            /// <summary>
            /// Eingang am Timer
            /// </summary>
            Input = 11,

            /// <summary>
            /// maximale Einschaltzeit des Ausgangs
            /// </summary>
            OnTimeMax = 12,
            /// <summary>
            /// minimale Einschaltzeit des Ausgangs, bevor er nach einem Off am Eingang ausschaltet
            /// </summary>
            OnTimeMin = 13,
            /// <summary>
            /// maximale Ausschaltzeit des Ausgangs
            /// </summary>
            OffTimeMax = 14,

            /// <summary>
            /// minimale Ausschaltzeit des Ausgangs, bevor er nach einem On am Eingang einschaltet
            /// </summary>
            OffTimeMin = 15,

            /// <summary>
            /// Nachlaufzeit nach dem Ausschalten des Eingangs
            /// </summary>
            Nachlaufzeit = 16,

            /// <summary>
            /// Einschaltverzögerung nach dem Einschalten des Eingangs
            /// </summary>
            Verzoegerung = 17,

            /// <summary>
            /// Laufzeit (sek) des eingeschalteten Ausgangs
            /// </summary>
            Laufzeit = 18,

            /// <summary>
            /// Input für Reset der Laufzeit
            /// </summary>
            Reset = 19,

            /// <summary>
            /// Connector id of the delayed-start flag; the connector is created only for schema
            /// version 28 or higher, or when SetSerializeCompatiblity adds it for a newer serialize
            /// version.
            /// </summary>
            DelayedStart = 22
        }

        /// <summary>
        /// Reference tick count for rounding timer start points onto a 100 ms grid; 0 means no
        /// reference, and then nothing is rounded. ComputeResult sets it on its first run and
        /// clears it when a run schedules no timer.
        /// </summary>
        private long huInitTicks;
        /// <summary>
        /// True while an input change has not yet been turned into an output change; ComputeResult
        /// evaluates delay, run-on and minimum times only while it is set.
        /// </summary>
        private bool huHaveLastOn;
        /// <summary>
        /// Deadline of whichever run-on or switch-on delay is running; both share this field.
        /// </summary>
        private DateTime huNotBeforeOff;
        private TimerMfc timer;
        /// <summary>
        /// Accumulated on-time in ticks (100 ns) over the finished on segments since the last
        /// reset; MaschEinSek holds the same total in seconds.
        /// </summary>
        private long discreteStepSize;
        private double MaschEinSek;
        /// <summary>
        /// Start of the current off phase, or DateTime.MinValue when the output is not in an off
        /// phase; ComputeResult treats lastOffFrom and lastOnFrom both being set as inconsistent.
        /// </summary>
        private DateTime lastOffFrom = DateTime.MinValue;
        /// <summary>
        /// Start of the current on phase, possibly shifted back by the rounding offset returned
        /// from RoundedStartTicks; DateTime.MinValue means no on phase.
        /// </summary>
        private DateTime lastOnFrom = DateTime.MinValue;
        /// <summary>
        /// Start of the running switch-on delay, DateTime.MinValue when none runs.
        /// </summary>
        private DateTime verzoegerungFrom = DateTime.MinValue;
        /// <summary>
        /// Start of the running run-on time, DateTime.MinValue when none runs.
        /// </summary>
        private DateTime nachlaufzeitFrom = DateTime.MinValue;
        /// <summary>
        /// Start of the current on-time measurement segment; a reset or an external write to
        /// laufzeit moves it to the present so that earlier on-time is not counted twice.
        /// </summary>
        private DateTime untilPulse = DateTime.MinValue;

        public PortConnector Current;
        public PortConnector Input;
        private PortConnector onTimeMax;
        private PortConnector onTimeMin;
        private PortConnector offTimeMax;
        private PortConnector offTimeMin;
        private PortConnector nachlaufzeit;
        private PortConnector verzoegerung;
        private PortConnector laufzeit;
        private PortConnector reset;
        private PortConnector delayedStart;


        /// <summary>
        /// Value written to a non-Boolean output when it switches on; it starts at Input.Max and is
        /// replaced by every non-off input value that IsInputOff sees.
        /// </summary>
        protected double dOnValue;

        /// <summary>
        /// Last run time published to laufzeit, in seconds; an incoming laufzeit value is compared
        /// against it to tell an external write from the timer's own write.
        /// </summary>
        private double Laufz_in_sek;


        /// <summary>
        /// Owning port, taken from the Current connector; it supplies the connector list, the
        /// schema state, the enable flag and the monitor that ComputeResult uses.
        /// </summary>
        private PortBaseMfc orgStatus;
        private bool manualMode;


        /// <summary>
        /// Schaltet den Port zurück. Dadurch sollte die im nächsten Enable gestartete Logik ein Offset berechnet werden.
        /// </summary>
        /// <param name="complete">Löscht auch die Laufzeit auf null</param>
        public void ResetValues(Boolean complete)
        {
            // Clears the timestamps so that the next computation starts a fresh phase; with
            // complete set, the accumulated on-time is also set to zero. Exceptions are reported
            // to the port and not rethrown.
            try
            {
                ResetInit();

                if (complete)
                    ResetPuffer();
            }
            catch (Exception exception)
            {
                MsgMfc.SendExceptionMessage(orgStatus, "TimerBase.ResetValues", exception);
                return;
            }
        }

        /// <summary>
        /// Erstellt eine TimerBase-Instanz mit den gegebenen Port-Componentents.
        /// </summary>
        /// <param name="pcCurrent"></param>
        /// <param name="pcInput"></param>
        public TimerBaseMfc(PortConnector pcCurrent, PortConnector pcInput)
        {
            // Current must already belong to a port, because that port becomes the owner of every
            // connector created below.
            orgStatus = pcCurrent.Port; //Parent-Ref
            Current = pcCurrent;
            Input = pcInput;
            // Both events go to the same handler, so the output keeps the input's value type and
            // limits.
            Input.LimitsChanged += Input_ValueTypeOrLimitsChanged;
            Input.ValueTypeChanged += Input_ValueTypeOrLimitsChanged;
            //Wert für TimerOn bestimmen wenn ValueType des Connector noch nicht analog
            dOnValue = Input.Max;

            //Init am Einschaltgeraet Connectors
            onTimeMin = new PortConnector(orgStatus, (Byte)Connectors.OnTimeMin, false, false, new PortConnectorValues(PortConnectorValueTypes.SignedInt, 0, 1, 2147483647));
            // Each time parameter is flashed and may also be given as a Number; ComputeResult
            // reads these values as seconds through AddSeconds.
            onTimeMin.Send2Flash = true;
            onTimeMin.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            onTimeMax = new PortConnector(orgStatus, (Byte)Connectors.OnTimeMax, false, false, new PortConnectorValues(PortConnectorValueTypes.SignedInt, 0, 1, 2147483647));
            onTimeMax.Send2Flash = true;
            onTimeMax.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            offTimeMin = new PortConnector(orgStatus, (Byte)Connectors.OffTimeMin, false, false, new PortConnectorValues(PortConnectorValueTypes.SignedInt, 0, 1, 2147483647));
            offTimeMin.Send2Flash = true;
            offTimeMin.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            offTimeMax = new PortConnector(orgStatus, (Byte)Connectors.OffTimeMax, false, false, new PortConnectorValues(PortConnectorValueTypes.SignedInt, 0, 1, 2147483647));
            offTimeMax.Send2Flash = true;
            offTimeMax.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            nachlaufzeit = new PortConnector(orgStatus, (Byte)Connectors.Nachlaufzeit, false, false, new PortConnectorValues(PortConnectorValueTypes.SignedInt, 0, 1, 2147483647));
            nachlaufzeit.Send2Flash = true;
            nachlaufzeit.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            verzoegerung = new PortConnector(orgStatus, (Byte)Connectors.Verzoegerung, false, false, new PortConnectorValues(PortConnectorValueTypes.SignedInt, 0, 1, 2147483647));
            verzoegerung.Send2Flash = true;
            verzoegerung.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            // laufzeit differs from the parameters in the fourth constructor argument and has no
            // alternate value type; the timer writes it, and outside writes are adopted in
            // ConnectorValueChanged.
            laufzeit = new PortConnector(orgStatus, (Byte)Connectors.Laufzeit, false, true, new PortConnectorValues(PortConnectorValueTypes.SignedInt, 0, 0, 2147483647));
            laufzeit.Send2Flash = true;
            // reset is an OnOff input with fixed limits that starts at its minimum; driving it to
            // its maximum clears the run time.
            reset = new PortConnector(orgStatus, (Byte)Connectors.Reset, false, false, PortConnectorValueTypes.OnOff);
            reset.CanChangeLimits = false;
            reset.Value = (DoubleN)reset.Min;

            // Registers the connectors with the owning port in this order; DelayedStart is added
            // below only for newer schemas.
            orgStatus.ConnectorList.Add(Current);
            orgStatus.ConnectorList.Add(Input);
            orgStatus.ConnectorList.Add(onTimeMin);
            orgStatus.ConnectorList.Add(onTimeMax);
            orgStatus.ConnectorList.Add(offTimeMin);
            orgStatus.ConnectorList.Add(offTimeMax);
            orgStatus.ConnectorList.Add(nachlaufzeit);
            orgStatus.ConnectorList.Add(verzoegerung);
            orgStatus.ConnectorList.Add(laufzeit);
            orgStatus.ConnectorList.Add(reset);

            // Schemas from version 28 on carry the delayed-start flag; for older or absent schemas
            // it stays null and IsDelayedStart reports false.
            if (orgStatus.FunctionBlock != null && orgStatus.FunctionBlock.Schema != null && orgStatus.FunctionBlock.Schema.VersionNumber >= 28)
            {
                InitDelayedStart();
                orgStatus.ConnectorList.Add(delayedStart);
            }

            // A single timer serves every deadline; its callback is Timer_Elapsed and it has no
            // state object.
            timer = new TimerMfc(new TimerCallback(Timer_Elapsed), null);
            timer.Name = "TimerBase " + orgStatus.Name;
        }

        /// <summary>
        /// Erstellt DelayedStart wenn nicht vorhanden.
        /// </summary>
        private void InitDelayedStart()
        {
            // The connector is created only once, so calls from both the constructor and
            // SetSerializeCompatiblity keep the same instance.
            if (delayedStart == null)
            {
                delayedStart = new PortConnector(orgStatus, (Byte)Connectors.DelayedStart, false, false, new PortConnectorValues(PortConnectorValueTypes.Boolean));
                delayedStart.Send2Flash = true;
            }
        }

        /// <summary>
        /// True only when the delayed-start connector exists and holds a value greater than zero.
        /// </summary>
        public Boolean IsDelayedStart
        {
            get
            {
                if (delayedStart != null)
                {
                    return delayedStart.Value.HasValueGT0;
                }
                return false;
            }
        }

        /// <summary>
        /// On schema start this marks a pending change, clears all timestamps and, if enabled,
        /// classifies the current output as an on or off phase. While delayed start is set, the
        /// immediate computation is skipped and the output waits for the next timer or connector
        /// event.
        /// </summary>
        public void SchemaStarted()
        {
            huHaveLastOn = true;
            ResetInit();
            if (IsFreigabeZusatz())
            {
                ResetInitAS();
                if ((delayedStart == null) || !(delayedStart.Value.HasValueGT0))
                {
                    ComputeResult();
                }
            }
        }

        /// <summary>
        /// Stops a pending timer so that no computation is triggered after the schema stops.
        /// </summary>
        public void SchemaStopping()
        {
            Timer_Stop();
        }

        /// <summary>
        /// Disposes the timer before the connectors its callback reads, then unsubscribes and
        /// releases the connectors created in the constructor; Current and Input are passed in and
        /// are not disposed here.
        /// </summary>
        public void Dispose()
        {
            timer.Dispose();

            Input.LimitsChanged -= Input_ValueTypeOrLimitsChanged;
            Input.ValueTypeChanged -= Input_ValueTypeOrLimitsChanged;

            orgStatus.DisposeConnector(ref onTimeMax);
            orgStatus.DisposeConnector(ref onTimeMin);
            orgStatus.DisposeConnector(ref offTimeMax);
            orgStatus.DisposeConnector(ref offTimeMin);
            orgStatus.DisposeConnector(ref nachlaufzeit);
            orgStatus.DisposeConnector(ref verzoegerung);
            orgStatus.DisposeConnector(ref laufzeit);
            orgStatus.DisposeConnector(ref reset);
            orgStatus.DisposeConnector(ref delayedStart);
        }

        /// <summary>
        /// ValueType des currentconnectors ändern da auf Modbus-Tcp jeder Reload auf den currentconnector aufändert.
        /// </summary>
        /// <param name="sender"></param>
        protected virtual void Input_ValueTypeOrLimitsChanged(Object sender)
        {
            // Limits und Sprunggroesse kopieren, vor allem fuer Analogwerte noetig.
            Current.SetValueTypeAndLimitsLike(Input);
        }

        /// <summary>
        /// Löscht die internen Zeitpunkte. Dadurch kann z.B. nach einem Reload oder Reset zwangsweise neu gerechnet werden.
        /// </summary>
        private void ResetInit()
        {
            // Only the timestamps are cleared; huHaveLastOn, the accumulated run time and
            // huInitTicks keep their values.
            lastOffFrom = DateTime.MinValue;
            lastOnFrom = DateTime.MinValue;

            untilPulse = DateTime.MinValue;
            nachlaufzeitFrom = DateTime.MinValue;
            verzoegerungFrom = DateTime.MinValue;
        }

        private void Timer_Stop()
        {
            // Only a running timer is stopped and traced.
            if (timer.IsRunning)
            {
                timer.Stop();

                if (orgStatus.Trace)
                    MsgMfc.SendTraceMessage(orgStatus, "Timer_Stop: Timer hat gestoppt");
            }
        }

        /// <summary>
        /// Setzt den Timer auf die gerundeten Ticks und liefert den Rundungsversatz.
        /// </summary>
        /// <param name="TimerSet_StartTicks"></param>
        /// <returns></returns>
        private long RoundedStartTicks(long TimerSet_StartTicks)
        {
            long add_ns;
            //rounded ticks.
            if (huInitTicks > 0)
            {
                // Example: with huInitTicks at 5,000,000 and a requested start of 7,350,000, the
                // difference 2,350,000 leaves a remainder of 350,000 ticks (35 ms), so the timer
                // is set to 7,000,000 and 350,000 is returned. Without a reference nothing is
                // rounded and 0 is returned.
                add_ns = (TimerSet_StartTicks - huInitTicks) % 1000000; //Relativ zum Initwert auf 100ms abrunden.
                TimerSet_StartTicks = TimerSet_StartTicks - add_ns;
            }
            else
                add_ns = 0;

            // A running timer that already fires at or before the new point is kept, because its
            // earlier run recomputes and reschedules; the offset is still returned so that callers
            // shift their timestamps the same way.
            if (timer.IsRunning)
            {
                //den bestehenden Timer nur verschieben wenn früher.
                if (timer.StartTicks <= TimerSet_StartTicks)
                    return add_ns;
            }
            timer.Startticks(TimerSet_StartTicks);

            // 400,000 ticks are 40 ms; the trace gives the offset in milliseconds.
            if ((add_ns > 400000) && orgStatus.Trace)
            {
                MsgMfc.SendTraceMessage(orgStatus, "RoundedStartTicks ticksOver 40 add_Ms:" + (add_ns / 10000).ToString());
            }
            return add_ns;
        }

        /// <summary>
        /// Berechnet die aktuelle Laufzeit und schreibt sie in den Laufzeit-Connector.
        /// </summary>
        public void GetLaufzeit()
        {
            try
            {
                // Runs only while an on segment is running: the published run time is the stored
                // total plus the seconds since untilPulse, so 120 s stored and 30 s since
                // untilPulse give 150 s.
                if (lastOnFrom != DateTime.MinValue && untilPulse != DateTime.MinValue)
                {
                    DateTime dDatum = DateTime.Now;
                    Laufz_in_sek = MathMfc.Round((MaschEinSek) + ((dDatum.Ticks - untilPulse.Ticks) / 10000000.0), laufzeit.DecimalPlaces);
                    laufzeit.Value = (DoubleN)Laufz_in_sek;

                    // A reset held at its maximum is returned to its minimum once the run time has
                    // been refreshed.
                    if (reset.Value == (DoubleN)reset.Max)
                        reset.Value = (DoubleN)reset.Min;
                }
            }
            catch (Exception exception)
            {
                MsgMfc.SendExceptionMessage(orgStatus, "TimerBase.GetLaufzeit", exception);
                return;
            }
        }

        /// <summary>
        /// Time ist DateTime.Now
        /// </summary>
        private void GetLaufzeit_from_to_Wert(DateTime time)
        {
            // Without a running segment there is nothing to add.
            if (untilPulse == DateTime.MinValue)
            {
                return;
            }

            // Adds the finished segment from untilPulse to time to the tick total and publishes
            // it, rounded to the connector's decimal places; 10,000,000 ticks are one second.
            TimeSpan difTs = time.Subtract(untilPulse);

            discreteStepSize += difTs.Ticks;
            MaschEinSek = (double)discreteStepSize / (double)10000000;
            Laufz_in_sek = MathMfc.Round(MaschEinSek, laufzeit.DecimalPlaces);
            laufzeit.Value = (DoubleN)Laufz_in_sek;
        }

        public void ConnectorValueChanged(PortConnector connector)
        {
            try
            {
                // While delayed start is set, connector changes are ignored until the schema is
                // running.
                if (IsDelayedStart && !(orgStatus.FunctionBlock.Schema.IsRunning))
                {
                    return;
                }

                if (connector == this.Input)
                {
                    base_ConnectorValueChanged_Input(connector);
                }
                else if ((connector == this.onTimeMax) || (connector == this.onTimeMin) || (connector == this.offTimeMax) || (connector == this.offTimeMin) || (connector == this.verzoegerung) || (connector == this.nachlaufzeit))
                {
                    // A change to any time parameter recomputes the output from the current state.
                    base_ConnectorValueChanged_parameter(connector);
                }
                else if (connector == this.reset)
                {
                    // Reset acts only when the value is at its maximum; if an on segment runs, it
                    // restarts now so that the cleared total does not get the past on-time added
                    // back.
                    if (reset.Value == (DoubleN)reset.Max)
                    {
                        if (lastOnFrom != DateTime.MinValue)
                        {
                            untilPulse = DateTime.Now;
                        }
                        ResetPuffer();
                    }
                }
                else if (connector == laufzeit)
                {
                    // A laufzeit value that differs from the last published one is taken as an
                    // external write and becomes the new total in seconds and ticks, and a running
                    // segment restarts now. The timer's own writes equal Laufz_in_sek and cause no
                    // change here.
                    if (laufzeit.Value.HasValue)
                    {
                        if (laufzeit.Value.Value != Laufz_in_sek)
                        {
                            Laufz_in_sek = laufzeit.Value.Value; //wert setzen
                            MaschEinSek = laufzeit.Value.Value; //wert setzen
                            discreteStepSize = (Int64)(MaschEinSek * 10000000); //wert setzen

                            if (lastOnFrom != DateTime.MinValue && untilPulse != DateTime.MinValue)
                            {
                                untilPulse = DateTime.Now;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are reported against the connector that triggered the change.
                MsgMfc.SendCVCException(connector, exception);
            }
        }

        /// <summary>
        /// Zeroes the published run time and both accumulated totals and leaves the timestamps
        /// untouched.
        /// </summary>
        private void ResetPuffer()
        {
            laufzeit.Value = (DoubleN)0d;
            MaschEinSek = 0;
            discreteStepSize = 0;
        }

        private void base_ConnectorValueChanged_Input(object sender)
        {
            // When both phase timestamps are set, the state is inconsistent, so it is rebuilt from
            // the current output before the new input is evaluated.
            if (IsFreigabeZusatz())
            {
                if ((lastOffFrom != DateTime.MinValue) && (lastOnFrom != DateTime.MinValue))
                {
                    ResetInit();
                    ResetInitAS();

                    //Meldung hinterlassen.
                    MsgMfc.SendMessage(orgStatus, SystemMessageId.InitializePort, "base_ConnectorValueChanged nach Freigabe: TimerBase neu berechnet.");
                }

                // newInputOff is true while an off phase is recorded; when it differs from the new
                // input state a change is pending, and any delay or run-on started for an earlier
                // change is dropped.
                Boolean newInputOff = lastOffFrom != DateTime.MinValue;
                Boolean currentInputOff = IsInputOff();

                if (newInputOff != currentInputOff)
                {
                    huHaveLastOn = true;

                    verzoegerungFrom = DateTime.MinValue;
                    nachlaufzeitFrom = DateTime.MinValue;
                }

                //Ergebnis berechnen.
                ComputeResult(currentInputOff);
            }
        }

        #region HilfsMethoden
        /// <summary>
        /// Diese Methode liefert true, wenn der Port Input nicht aktiviert ist.<br/>
        /// Diese Methode kann überschrieben werden, um hersteller-spezifische Auswertungen durchzuführen.
        /// </summary>
        /// <returns></returns>
        protected virtual Boolean IsInputOff()
        {
            // The input counts as off when it has no value or exactly Input.Min; any other value
            // is stored in dOnValue, so a non-Boolean output later repeats the last on value.
            Boolean b = !Input.Value.HasValue || Input.Value.Value == Input.Min;
            if (!b)
                dOnValue = Input.Value.Value;
            return b;
        }
        #endregion

        private void base_ConnectorValueChanged_parameter(object sender)
        {
            // Parameter changes take effect only while enabled.
            if (IsFreigabeZusatz())
            {
                //ComputeResult
                ComputeResult();
            }
        }

        /// <summary>
        /// Every assignment, even of the same value, re-evaluates the enable state: manual mode
        /// stops the timer, and leaving it recomputes the output.
        /// </summary>
        public Boolean ManualMode
        {
            get { return manualMode; }
            set
            {
                manualMode = value;
                OnFreigabeChanged();
            }
        }

        /// <summary>
        /// True, bedeutet: Änderung auf den Ausgang berechnen
        /// </summary>
        /// <returns></returns>
        private Boolean IsFreigabeZusatz()
        {
            // Enabled means not in manual mode and the port's FreigabeEuI set.
            return ((!manualMode) && (orgStatus.FreigabeEuI));
        }

        public void OnFreigabeChanged()
        {
            try
            {
                // On enable, the phase is rebuilt from the current output and computed; on
                // disable, the timer stops and the timestamps are cleared so that the next enable
                // starts fresh.
                if (IsFreigabeZusatz())
                {
                    ResetInit();
                    ResetInitAS();
                    ComputeResult();
                }
                else
                {
                    Timer_Stop();
                    ResetInit();
                }
            }
            catch (Exception exception)
            {
                MsgMfc.SendExceptionMessage(orgStatus, "TimerBase.FreigabeChanged", exception);
            }
        }

        #region Init Netz zurücksetzen
        /// <summary>
        /// Wird aufgerufen wenn der Enable von false auf true wechselt.<br/>
        /// </summary>
        private void ResetInitAS()
        {
            // Runs only with a running schema. The current output decides the phase: no value or
            // the input's minimum counts as off and anything else as on, and that phase's maximum
            // time is scheduled when it is greater than zero.
            if (orgStatus.FunctionBlock.Schema.IsRunning)
            {
                huHaveLastOn = true;
                if ((!Current.Value.HasValue) || Current.Value.Value == Input.Min)
                {
                    lastOffFrom = DateTime.Now;

                    //Wird als ende Off Zeitpunkt berechnet
                    if (offTimeMax.Value.HasValueGT0)
                    {
                        RoundedStartTicks(lastOffFrom.AddSeconds(offTimeMax.Value.Value).Ticks);
                    }
                }
                else
                {
                    lastOnFrom = DateTime.Now;
                    // The run-time segment starts together with the on phase.
                    untilPulse = lastOnFrom;

                    //Wird als ende On Zeitpunkt berechnet
                    if (onTimeMax.Value.HasValueGT0)
                    {
                        RoundedStartTicks(lastOnFrom.AddSeconds(onTimeMax.Value.Value).Ticks);
                    }
                }
            }
        }

        private void Timer_Elapsed(object b)
        {
            // The timer is stopped before the computation, which schedules the next deadline if
            // one is needed.
            timer.Stop();
            if (IsFreigabeZusatz())
            {
                ComputeResult();
            }
        }
        #endregion

        public void ComputeResult()
        {
            // This overload reads the input state itself through IsInputOff.
            ComputeResult(IsInputOff());
        }

        private void ComputeResult(Boolean inputOff)
        {
            // The whole computation runs inside the port monitor; the exit in finally releases it
            // both on return and on an exception.
            orgStatus.PortMonitorEnter();
            try
            {
                DateTime ndt = DateTime.Now;

                // The full phase logic runs only while the schema runs; during start-up the output
                // is not touched, and when stopped the input is passed through.
                if (orgStatus.FunctionBlock.Schema.IsRunning)
                {
                    // pulseOn and pulseOf follow the timestamps and are updated as the phase
                    // changes; at the end they decide the output value, and bTimer records whether
                    // a deadline was scheduled.
                    Boolean bTimer = false; //Timer gesetzt
                    Boolean pulseOn = lastOnFrom != DateTime.MinValue;
                    Boolean pulseOf = lastOffFrom != DateTime.MinValue;

                    // Both phases set at once is treated as inconsistent: the phase opposite to
                    // the input is kept (on for input off, off for input on), its maximum time is
                    // rescheduled, and a message that describes the case is sent.
                    if (pulseOn && pulseOf)
                    {
                        huHaveLastOn = true;
                        string state;

                        if (inputOff)
                        {
                            pulseOf = false;
                            lastOffFrom = DateTime.MinValue;

                            if (onTimeMax.Value.HasValueGT0)
                            {
                                state = "Eingang aus, OnTimeMax gestartet";
                                RoundedStartTicks(lastOnFrom.AddSeconds(onTimeMax.Value.Value).Ticks);
                                bTimer = true;
                            }
                            else
                                state = "Eingang aus, ohne OnTimeMax";
                        }
                        else
                        {
                            lastOnFrom = DateTime.MinValue;
                            untilPulse = DateTime.MinValue;
                            pulseOn = false;

                            if (offTimeMax.Value.HasValueGT0)
                            {
                                state = "Eingang ein, OffTimeMax gestartet";
                                RoundedStartTicks(lastOffFrom.AddSeconds(offTimeMax.Value.Value).Ticks);
                                bTimer = true;
                            }
                            else
                                state = "Eingang ein, ohne OffTimeMax";
                        }

                        state = state + " Current.Value: " + Current.Value.ToString();
                        MsgMfc.SendMessage(orgStatus, SystemMessageId.PortComputeValueFailed, new InvalidOperationException("PortComputeValueFailed: inkonsistent: " + state + ";"), true);
                    }

                    // Seconds since the on phase started, used for the maximum on-time check.
                    Double l_sek_ein = 0;
                    if (pulseOn)
                        l_sek_ein = ndt.Subtract(lastOnFrom).GetTotalSeconds();

                    // For a pending input change, run-on or delay is evaluated first, then the
                    // minimum time of the current phase, and only then does the output switch.
                    if (huHaveLastOn) //falls ein Wechsel am Eingang noch nicht ausgewertet ist.
                    {
                        if (inputOff)
                        {
                            // Input off and already in an off phase: nothing is pending any more.
                            if (pulseOf)
                                huHaveLastOn = false;
                            else
                            {
                                // solange die Nachlaufzeit läuft, bleibt der Ausgang eingeschaltet.
                                Boolean nachlaufActive = false;
                                // A run-on time applies whenever the connector has a value, zero
                                // included. The first pass records its start and schedules its
                                // end, passes before the end reschedule it, and after the end the
                                // switch-off goes ahead; a 10 s run-on started at t keeps the
                                // output on until a computation after t+10 s.
                                if (nachlaufzeit.Value.HasValue && pulseOn)
                                {
                                    nachlaufActive = true;
                                    if (nachlaufzeitFrom == DateTime.MinValue)
                                    {
                                        nachlaufzeitFrom = ndt;
                                        huNotBeforeOff = nachlaufzeitFrom.AddSeconds(nachlaufzeit.Value.Value);
                                        RoundedStartTicks(huNotBeforeOff.Ticks);
                                        bTimer = true;
                                    }
                                    else if (ndt > huNotBeforeOff)
                                    {
                                        nachlaufActive = false;
                                    }
                                    else
                                    {
                                        RoundedStartTicks(huNotBeforeOff.Ticks);
                                        bTimer = true;
                                    }
                                }

                                if (!nachlaufActive)
                                {
                                    Boolean switchOff = true;
                                    // The output stays on until onTimeMin seconds after the on
                                    // phase started; if it has been on since t with onTimeMin 5 s
                                    // and it is now t+3 s, the timer is scheduled for t+5 s.
                                    if (pulseOn && onTimeMin.Value.HasValue)
                                    {
                                        DateTime minOn = lastOnFrom.AddSeconds(onTimeMin.Value.Value);
                                        if (ndt <= minOn)
                                        {
                                            //minimale Einschaltzeit abwarten
                                            RoundedStartTicks(minOn.Ticks);
                                            bTimer = true;
                                            switchOff = false;
                                        }
                                    }

                                    if (switchOff)
                                    {
                                        // Switch-off starts an off phase; with offTimeMax set, its
                                        // end is scheduled and lastOffFrom is shifted back by the
                                        // rounding offset, so the off time measured from
                                        // lastOffFrom ends where the rounded timer fires.
                                        pulseOn = false;
                                        pulseOf = true;
                                        huHaveLastOn = false;

                                        if (offTimeMax.Value.HasValue)
                                        {
                                            DateTime dtx = ndt.AddSeconds(offTimeMax.Value.Value);
                                            long timerWasSet = RoundedStartTicks(dtx.Ticks);

                                            lastOffFrom = new DateTime(ndt.Ticks - timerWasSet);
                                            bTimer = true;
                                        }
                                        else
                                            lastOffFrom = ndt;

                                        // The finished on segment is added to the run time before
                                        // its timestamps are cleared.
                                        GetLaufzeit_from_to_Wert(ndt); //Zeit Ausrechnen

                                        lastOnFrom = DateTime.MinValue;
                                        untilPulse = DateTime.MinValue;
                                        nachlaufzeitFrom = DateTime.MinValue;
                                    }
                                }
                            }
                        }
                        else if (pulseOn)
                        {
                            // Input on and already in an on phase: nothing is pending any more.
                            huHaveLastOn = false;
                        }
                        else
                        {
                            // solange die Einschaltverzögerung läuft, bleibt der Ausgang ausgeschaltet.
                            Boolean verzoegerungActive = false;
                            // Same handling as the run-on, but for the switch-on delay, which also
                            // uses huNotBeforeOff as its deadline.
                            if (verzoegerung.Value.HasValue && pulseOf)
                            {
                                verzoegerungActive = true;
                                if (verzoegerungFrom == DateTime.MinValue)
                                {
                                    verzoegerungFrom = ndt;
                                    huNotBeforeOff = verzoegerungFrom.AddSeconds(verzoegerung.Value.Value);
                                    RoundedStartTicks(huNotBeforeOff.Ticks);
                                    bTimer = true;
                                }
                                else if (ndt > huNotBeforeOff)
                                {
                                    verzoegerungActive = false;
                                }
                                else
                                {
                                    RoundedStartTicks(huNotBeforeOff.Ticks);
                                    bTimer = true;
                                }
                            }

                            if (!verzoegerungActive)
                            {
                                Boolean switchOn = true;
                                // The output stays off until offTimeMin seconds after the off
                                // phase started.
                                if (pulseOf && offTimeMin.Value.HasValue)
                                {
                                    DateTime minOff = lastOffFrom.AddSeconds(offTimeMin.Value.Value);
                                    if (ndt <= minOff)
                                    {
                                        //minimale Ausschaltzeit abwarten
                                        RoundedStartTicks(minOff.Ticks);
                                        bTimer = true;
                                        switchOn = false;
                                    }
                                }

                                if (switchOn)
                                {
                                    // Switch-on starts an on phase and a new run-time segment now;
                                    // with onTimeMax set, its end is scheduled and lastOnFrom is
                                    // shifted back by the rounding offset.
                                    pulseOn = true;
                                    pulseOf = false;
                                    huHaveLastOn = false;
                                    untilPulse = ndt;
                                    lastOffFrom = DateTime.MinValue;
                                    verzoegerungFrom = DateTime.MinValue;

                                    if (onTimeMax.Value.HasValue)
                                    {
                                        DateTime dtx = ndt.AddSeconds(onTimeMax.Value.Value);
                                        long timerWasSet = RoundedStartTicks(dtx.Ticks);

                                        lastOnFrom = new DateTime(ndt.Ticks - timerWasSet);
                                        bTimer = true;
                                    }
                                    else
                                        lastOnFrom = ndt;
                                }
                            }
                        }
                    }
                    else if (pulseOn)
                    {
                        // With no pending change in an on phase, the timer is kept at the end of
                        // onTimeMax until that has passed; after that the output switches off and
                        // an off phase starts, so onTimeMax and offTimeMax together make the
                        // output cycle.
                        if (onTimeMax.Value.HasValue)
                        {
                            if (l_sek_ein <= onTimeMax.Value.Value)
                            {
                                RoundedStartTicks(lastOnFrom.AddSeconds(onTimeMax.Value.Value).Ticks);
                                bTimer = true;
                            }
                            else
                            {
                                //maximale Einschaltzeit vollständig durchlaufen
                                pulseOn = false;
                                pulseOf = true;

                                if (offTimeMax.Value.HasValue)
                                {
                                    DateTime dtx = ndt.AddSeconds(offTimeMax.Value.Value);
                                    long timerWasSet = RoundedStartTicks(dtx.Ticks);

                                    lastOffFrom = new DateTime(ndt.Ticks - timerWasSet);
                                    bTimer = true;
                                }
                                else
                                    lastOffFrom = ndt;

                                GetLaufzeit_from_to_Wert(ndt); //Zeit Ausrechnen

                                lastOnFrom = DateTime.MinValue;
                                untilPulse = DateTime.MinValue;
                            }
                        }
                    }
                    else if (pulseOf)
                    {
                        // With no pending change in an off phase, the output switches back on
                        // after offTimeMax and a new run-time segment starts.
                        if (offTimeMax.Value.HasValue)
                        {
                            double l_sek_aus = ndt.Subtract(lastOffFrom).GetTotalSeconds();
                            if (l_sek_aus <= offTimeMax.Value.Value)
                            {
                                RoundedStartTicks(lastOffFrom.AddSeconds(offTimeMax.Value.Value).Ticks);
                                bTimer = true;
                            }
                            else
                            {
                                //maximale Ausschaltzeit vollständig durchlaufen
                                pulseOf = false;
                                pulseOn = true;
                                untilPulse = ndt;

                                if (onTimeMax.Value.HasValue)
                                {
                                    DateTime dtx = ndt.AddSeconds(onTimeMax.Value.Value);
                                    long timerWasSet = RoundedStartTicks(dtx.Ticks);

                                    lastOnFrom = new DateTime(ndt.Ticks - timerWasSet);
                                    bTimer = true;
                                }
                                else
                                    lastOnFrom = ndt;

                                lastOffFrom = DateTime.MinValue;
                            }
                        }
                    }


                    // The first computation fixes the rounding reference; a computation that
                    // schedules no timer drops it, so the next one starts a new grid.
                    if (huInitTicks == 0)
                    {
                        huInitTicks = ndt.Ticks;
                    }
                    else
                    {
                        //falls kein Timer gesetzt wird, reset der Inittimer.
                        if (!bTimer)
                        {
                            huInitTicks = 0;
                        }
                    }


                    // If neither flag is set, Current is left unchanged; a Boolean output goes to
                    // its maximum, and other types get dOnValue, the last non-off input value.
                    if (pulseOn)
                    {
                        if (Current.ValueType == PortConnectorValueTypes.Boolean)
                        {
                            Current.Value = (DoubleN)Current.Max;
                        }
                        else
                        {
                            Current.Value = (DoubleN)dOnValue;
                        }
                    }

                    if (pulseOf)
                    {
                        Current.Value = (DoubleN)Current.Min;
                    }
                }
                else if (!orgStatus.FunctionBlock.Schema.IsStarting)
                {
                    if (inputOff)
                    {
                        //ohne Nachlaufzeit sofort ausschalten
                        if (!nachlaufzeit.Value.HasValueGT0)
                        {
                            Current.Value = (DoubleN)Current.Min;
                        }
                    }
                    else
                    {
                        //ohne Einschaltverzögerung sofort einschalten
                        if (!verzoegerung.Value.HasValueGT0)
                        {
                            if (Current.ValueType == PortConnectorValueTypes.Boolean)
                            {
                                Current.Value = (DoubleN)Current.Max;
                            }
                            else
                            {
                                Current.Value = (DoubleN)Input.Value.Value;
                            }
                        }
                    }
                }

                if (orgStatus.Trace)
                {
                    MsgMfc.SendTraceMessage(orgStatus, "ComputeResult neu gerechnet. Nachl:" + Current.Value.ToString() + " inputOff: " + (!inputOff).ToString() + " ");
                }
                return;
            }
            catch (Exception exception)
            {
                MsgMfc.SendExceptionMessage(orgStatus, "TimerBase.ComputeResult", exception);
            }
            finally
            {
                orgStatus.PortMonitorExit();
            }
        }

        public void SetSerializeCompatiblity(SerializeVersion version)
        {
            // Serialize versions V500 to V503 have no delayed-start connector, so it is removed;
            // all other versions create it if needed and add it to the list unless a connector
            // with its id is already present.
            switch (version)
            {
                case SerializeVersion.V500:
                case SerializeVersion.V501:
                case SerializeVersion.V502:
                case SerializeVersion.V503:
                    orgStatus.RemoveNewFeatureConnector(ref delayedStart);
                    return;

                case SerializeVersion.V504:
                case SerializeVersion.V530:
                case SerializeVersion.V540:
                default:
                    break;
            }

                InitDelayedStart();
                if (orgStatus.ConnectorList.FindConnectorByConID((byte)Connectors.DelayedStart) == null)
                {
                    orgStatus.ConnectorList.Add(delayedStart);
                }
        }
    }
}
