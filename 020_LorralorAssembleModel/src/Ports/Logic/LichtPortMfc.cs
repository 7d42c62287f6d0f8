/*
 * Implements a closed-loop light controller port that steps the OutPercent output up or down until
 * the Current reading lies within Request plus or minus Toleranz. Connector change events enter
 * through ConnectorValueChanged and OnFreigabeChanged. These switch the state kept in outStatus_
 * (0 off, 1 regulating, 2 locked) and call StartLighting, StopLighting or HeartBeat. HeartBeat
 * decides whether stepping should start; every start delay, step wait and switch-off then runs
 * later through one reused timed command whose callback, TimedCommandFcn, acts on commandType.
 * delayTicks marks whether that command is still pending, the port monitor guards this shared
 * state, and serialization writes a one-byte version before the base data and resets the logic
 * state on load.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
  public class LichtPortMfc :LogicPortBaseMfc, ISerializeMfc
  {
    /// <summary>
    /// Byte identifiers passed to each PortConnector constructor; Freigabe has an identifier here
    /// although its connector comes from the base class.
    /// </summary>
    public enum Connectors : byte
    {
      Current = 1, Freigabe = 2, Request = 11, Locked = 12, Active = 13, Inactive = 14, OutPercent = 15, OutStatus = 16, WaitSec = 17,
      Toleranz = 18, StepPercent = 19, DelaySec = 20, LockOffMinutes = 21, Presence = 22, AbsentPercent = 23, SwitchOffMinutes = 24,
      StartPercent = 25, SignalStart = 26, SignalStop = 27
    }

    /// <summary>
    /// Added to ticmd.StartTicks in StartTimedCommand to form delayTicks, and HeartBeat compares
    /// that sum with DateTime.Now.Ticks, so this value is used on the tick scale.
    /// </summary>
    long folgezeit_ms = 100 * 1000 * 1000; //parameter Schaltzeit normal

    public PortConnector Request;   //Request value

    public PortConnector Locked;      //eingangsignal aktiv anfordern

    public PortConnector Active;      //einschalten mode manuell
    public PortConnector Inactive;    //ausschalten mode manuell

    public PortConnector OutPercent;
    public PortConnector OutStatus;

    public PortConnector WaitSec;     //wartezeit sekunden zwischen den steps
    public PortConnector Toleranz;    //toleranz %

    public PortConnector StepPercent; //schrittweite %

    public PortConnector DelaySec;    //einschaltverzögerung sekunden im automatik mode

    public PortConnector LockOffMinutes;	//parameter abschaltverzögerung

    public PortConnector Presence;	//anwesenheitssignal ist vorhanden, behandelt wie aktive Eingänge

    public PortConnector AbsentPercent;	//value, wenn der Wert bei der Abschaltung unter der absentgrenze liegt

    public PortConnector SwitchOffMinutes;	//time aus automatik mode

    public PortConnector StartPercent;	//wert bei der einschaltung aus comfort mode, default 100%

    public PortConnector SignalStart; 

    public PortConnector SignalStop; 

    //internal status

    //zeitgesteuertes logik timed command item
    TimedCommandItem ticmd;
    /// <summary>
    /// Nonzero while the single reused ticmd is queued and has not yet run or been cancelled;
    /// CancelTimedCommand only dequeues when it is above zero, and TimedCommandFcn ignores a firing
    /// when it is zero.
    /// </summary>
    long delayTicks; //ticks of startet timed command

    /// <summary>
    /// These four delays are assigned only in UpdateParameter from the seconds or minutes
    /// connectors and hold 0 until it has run for the matching connector; a value of 0 is handed to
    /// the timed command as its delay.
    /// </summary>
    long zeit_folgestep_ms;//parameter Schaltzeit bis folgestep bzw ausschalten/wartezeit
    long zeit_einschalt_ms;//parameter Schaltzeit bis einschalten
    long zeit_ausschalt_lock_ms;//parameter Schaltzeit bis ausschalten in lock Status
    long zeit_ausschalt_ms;//parameter Schaltzeit bis ausschalten

    string traceId; //trace id

    /// <summary>
    /// Recomputed in HeartBeat as Request minus and plus Toleranz; with Request 500 and Toleranz 32
    /// the band is 468 to 532, and StartStepping and Step use it to choose up, down or stable.
    /// </summary>
    double tooLow;  //lower target value limit
    double tooHigh; //upper target value limit

    /// <summary>
    /// Level that the next StartLighting or Step writes to OutPercent; StopLighting(bool) and a
    /// start from state 0 reset it to StartPercent, or to 100 when StartPercent has no value.
    /// </summary>
    double outPercent_;

    /// <summary>
    /// Mirrored to OutStatus: 0 off or initial, 1 regulation active, 2 locked and waiting for the
    /// lock timer. HeartBeat only regulates in state 1.
    /// </summary>
    int outStatus_;//prev.Wert

    //timeout wait command step
    enum WaitCommandTypes : byte
    {
      none,//keine task wartet
      step,    //warte auf step
      hold,			//warte nach step
      freigabe //warte auf abwesenheit
    }


    /// <summary>
    /// Tells TimedCommandFcn and HeartBeat what the pending timed command is for: step after the
    /// start delay, hold after a step, freigabe for the absent switch-off, none when nothing waits.
    /// </summary>
    WaitCommandTypes commandType;//anstehendes Kommando

    /// <summary>
    /// Builds all connectors and the timed command, then resets the logic state.
    /// </summary>
    public LichtPortMfc ( FunctionBlockMfc fb, ushort iFBAddress ) : base(fb, iFBAddress, PortTypes.Licht)
    {
      CommonCtor();
    }

    private void CommonCtor ()
    {
      CanChangeConfig = false;

      Current = new PortConnector(this, (byte)Connectors.Current, true, false, new PortConnectorValues(PortConnectorValueTypes.Float, 0, 150D, 1950D));
      Current.CanChangeLimits = true;
      Current.SignalUnchangedValues = true;
      Current.IsImportantForLogic = true;
      // Freigabe is created in LogicPortBaseMfc
      Request = new PortConnector(this, (byte)Connectors.Request, true, false, new PortConnectorValues(PortConnectorValueTypes.Float, 0, 150D, 1950D));
      Request.Send2Flash = true;
      Request.CanChangeLimits = true;
      Request.IsImportantForLogic = true;

      Active = new PortConnector(this, (byte)Connectors.Active, true, false, PortConnectorValueTypes.Bool);
      Active.Send2Flash = false;
      Active.CanChangeLimits = false;

      Inactive = new PortConnector(this, (byte)Connectors.Inactive, true, false, PortConnectorValueTypes.Bool);
      Inactive.Send2Flash = false;
      Inactive.CanChangeLimits = false;

      Locked = new PortConnector(this, (byte)Connectors.Locked, true, false, PortConnectorValueTypes.Bool);
      Locked.Send2Flash = false;
      Locked.CanChangeLimits = false;

      Presence = new PortConnector(this, (byte)Connectors.Presence, true, false, PortConnectorValueTypes.Bool);
      Presence.Send2Flash = false;
      Presence.CanChangeLimits = false;

      OutPercent = new PortConnector(this, (byte)Connectors.OutPercent, false, true, new PortConnectorValues(PortConnectorValueTypes.Float, 0, 0D, 100D));
      OutPercent.Send2Flash = false;
      OutPercent.CanChangeLimits = false;

      OutStatus = new PortConnector(this, (byte)Connectors.OutStatus, false, true, new PortConnectorValues(PortConnectorValueTypes.Float, 0, 0D, 2D));
      OutStatus.Send2Flash = false;
      OutStatus.CanChangeLimits = false;

      // Parameter connectors get their defaults here (Toleranz 32, DelaySec 30, WaitSec 10,
      // StepPercent 4), but the millisecond fields derived from the timing connectors are not
      // computed here, only in UpdateParameter.
      Toleranz = new PortConnector(this, (byte)Connectors.Toleranz, false, false, new PortConnectorValues(PortConnectorValueTypes.Float, 0, 1D, 200D));
      Toleranz.Value = (DoubleN)32D;
      Toleranz.Send2Flash = true;
      Toleranz.CanChangeLimits = true;
      Toleranz.IsImportantForLogic = true;

      DelaySec = new PortConnector(this, (byte)Connectors.DelaySec, false, false, new PortConnectorValues(PortConnectorValueTypes.Float, 3, 0D, 600D));
      DelaySec.Send2Flash = true;
      DelaySec.Value = (DoubleN)30D;
      DelaySec.CanChangeLimits = true;

      WaitSec = new PortConnector(this, (byte)Connectors.WaitSec, false, false, new PortConnectorValues(PortConnectorValueTypes.Float, 2, 0.1, 120D));
      WaitSec.Value = (DoubleN)10D;
      WaitSec.Send2Flash = true;
      WaitSec.CanChangeLimits = true;

      StepPercent = new PortConnector(this, (byte)Connectors.StepPercent, false, false, new PortConnectorValues(PortConnectorValueTypes.Float, 2, 0.1, 100D));
      StepPercent.Value = (DoubleN)4D;
      StepPercent.Send2Flash = true;
      StepPercent.CanChangeLimits = false;
      StepPercent.IsImportantForLogic = true;

      LockOffMinutes = new PortConnector(this, (byte)Connectors.LockOffMinutes, false, false, new PortConnectorValues(PortConnectorValueTypes.Float, 1, 0D, 600D));
      LockOffMinutes.Value = (DoubleN)60D;//60 minuten
      LockOffMinutes.Send2Flash = true;
      LockOffMinutes.CanChangeLimits = true;

      AbsentPercent = new PortConnector(this, (byte)Connectors.AbsentPercent, false, false, new PortConnectorValues(PortConnectorValueTypes.Float, 1, 0D, 100D));
      AbsentPercent.Value = (DoubleN)10D;//10%
      AbsentPercent.Send2Flash = true;
      AbsentPercent.CanChangeLimits = false; 

      SwitchOffMinutes = new PortConnector(this, (byte)Connectors.SwitchOffMinutes, false, false, new PortConnectorValues(PortConnectorValueTypes.Float, 1, 0D, 600D));
      SwitchOffMinutes.Value = (DoubleN)30D;//30 minuten
      SwitchOffMinutes.Send2Flash = true;
      SwitchOffMinutes.CanChangeLimits = true;


      StartPercent = new PortConnector(this, (byte)Connectors.StartPercent, false, false, new PortConnectorValues(PortConnectorValueTypes.Float, 1, 0D, 100D));
      StartPercent.Value = (DoubleN)100D;//100%
      StartPercent.Send2Flash = true;
      StartPercent.CanChangeLimits = false; 

      // SignalStart and SignalStop are created unconditionally so the Active and Inactive handlers
      // can read them, but they join ConnectorList only for schema version 23 or later;
      // SetSerializeCompatiblity may remove or re-add them.
      CreateSignalStartConnector();
      CreateSignalStopConnector();


      ConnectorList.Add(Current);

      ConnectorList.Add(Request);

      ConnectorList.Add(Active);
      ConnectorList.Add(Inactive);
      ConnectorList.Add(Locked);
      ConnectorList.Add(Presence);

      ConnectorList.Add(OutPercent);
      ConnectorList.Add(OutStatus);

      ConnectorList.Add(Toleranz);
      ConnectorList.Add(DelaySec);
      ConnectorList.Add(WaitSec);
      ConnectorList.Add(StartPercent);

      ConnectorList.Add(StepPercent);
      ConnectorList.Add(AbsentPercent);
      ConnectorList.Add(LockOffMinutes);
      ConnectorList.Add(SwitchOffMinutes);

      if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 23)
      {
        ConnectorList.Add(SignalStart);
        ConnectorList.Add(SignalStop);
      }

      traceId = "Licht adr " + FBAddress.ToString(); //trace ID

      // The one timed command shared by every delay in this port; each caller sets its delay and
      // name just before StartTimedCommand enqueues it.
      ticmd = new TimedCommandItem(0, TimedCommandFcn, null); //timed command.exec
      ticmd.Name = "LightTC"; //timed command name

      // Has to run after the connectors exist, because InitLogic writes OutStatus, OutPercent and
      // the four switch inputs.
      InitLogic();


    }

    /// <summary>
    /// HeartBeat does nothing until the schema is running, so regulation is re-evaluated once the
    /// base start has completed.
    /// </summary>
    public override void SchemaStarted () // manager si gestart
    {
      base.SchemaStarted();

      HeartBeat();

    }

    /// <summary>
    /// Defaults to off, so Active writes its output without a change signal until this flag is set.
    /// </summary>
    private void CreateSignalStartConnector ()
    {
      SignalStart = new PortConnector(this, (byte)Connectors.SignalStart, false, false, PortConnectorValueTypes.Bool);
      SignalStart.Send2Flash = true;
      SignalStart.CanChangeLimits = false;
      SignalStart.Value = (DoubleN)SignalStart.Min;
    }

    /// <summary>
    /// Defaults to off, so Inactive writes its output without a change signal until this flag is
    /// set.
    /// </summary>
    private void CreateSignalStopConnector ()
    {
      SignalStop = new PortConnector(this, (byte)Connectors.SignalStop, false, false, PortConnectorValueTypes.Bool);
      SignalStop.Send2Flash = true;
      SignalStop.CanChangeLimits = false;
      SignalStop.Value = (DoubleN)SignalStop.Min;
    }

    public override void Dispose ()
    {
      DisposeConnector(ref Request);

      DisposeConnector(ref Active);
      DisposeConnector(ref Inactive);
      DisposeConnector(ref Locked);
      DisposeConnector(ref Presence);

      DisposeConnector(ref OutPercent);
      DisposeConnector(ref OutStatus);

      DisposeConnector(ref Toleranz);
      DisposeConnector(ref DelaySec);
      DisposeConnector(ref WaitSec);
      DisposeConnector(ref StartPercent);

      DisposeConnector(ref StepPercent);
      DisposeConnector(ref LockOffMinutes);
      DisposeConnector(ref SwitchOffMinutes);

      DisposeConnector(ref SignalStart);
      DisposeConnector(ref SignalStop);

      base.Dispose();
    }

    /// <summary>
    /// Resets the port to state 0 with commandType none, marks OutPercent as Initial and clears the
    /// four switch inputs. It leaves delayTicks and any queued command alone, so a command that
    /// still fires finds state 0 and only traces.
    /// </summary>
    private void InitLogic ()
    {
      outStatus_ = 0;
      OutStatus.Value = outStatus_;
      OutPercent.Value = (DoubleN)NullReasons.Initial;
      commandType = WaitCommandTypes.none;

      Active.Value = Active.Min;
      Inactive.Value = Inactive.Min;
      Locked.Value = Locked.Min;
      Presence.Value = Presence.Min;

      if (Trace)
        LogMfc.Debug(traceId + " - Initlogic.");
    }

    /// <summary>
    /// Release on only re-runs HeartBeat; release off cancels the pending timed command and leaves
    /// OutPercent and outStatus_ as they are. The return inside try still passes through the
    /// finally that leaves the monitor.
    /// </summary>
    public override void OnFreigabeChanged ()
    {
      PortMonitorEnter();
      try
      {
        if (FreigabeEuI)
        {
          if (Trace)
            LogMfc.Debug(traceId + " - " + "Freigabe In On");

          HeartBeat();
        }
        else
        {
          if (Trace)
            LogMfc.Debug(traceId + " - " + "Freigabe In Off");

          Freigabe_OnOffChanged();
        }
        return;
      }
      finally
      {
        PortMonitorExit();
      }
    }

    private void Freigabe_OnOffChanged ()
    {
      //Freigabeabschaltung
      CancelTimedCommand();
    }

    /// <summary>
    /// Resetting delayTicks also makes a command that has already left the queue return early in
    /// TimedCommandFcn.
    /// </summary>
    private void CancelTimedCommand ()
    {
      if (delayTicks > 0)
      {
        FunctionBlock.Schema.CommandQueue.Cancel(ticmd);
        delayTicks = 0;
        if (Trace)
          LogMfc.Debug(traceId + " - cancel timed command: " + ticmd.Name);
      }
    }

    /// <summary>
    /// Returns true when Current, Request or Toleranz has no value or StepPercent is not above
    /// zero. It then resets the logic through InitLogic and overwrites the Initial marker with
    /// ParameterInvalid, so these two lines must stay in this order.
    /// </summary>
    private bool badValues ()
    {
      if (Current.Value.HasValue == false || Request.Value.HasValue == false || Toleranz.Value.HasValue == false || StepPercent.Value.HasValueGT0 == false)
      {
        if (Trace)
          LogMfc.Debug(traceId + " bad Values: Current, Request, Toleranz, StepPercent");
        InitLogic();
        OutPercent.Value = (DoubleN)NullReasons.ParameterInvalid;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Dispatches on the changed connector in order, so Request and Toleranz are matched before the
    /// generic parameter branch. UpdateParameter only acts on the four timing connectors;
    /// StepPercent, AbsentPercent and StartPercent are read where they are used. Exceptions are
    /// reported through MsgMfc and not rethrown.
    /// </summary>
    public override void ConnectorValueChanged ( PortConnector connector )
    {
      PortMonitorEnter();
      try
      {
        base.ConnectorValueChanged(connector);
        if (connector == Locked)
        {
          // Lock on enters state 2 and queues a LockOffMinutes timer; when it fires,
          // TimedCommandFcn sees state 2 and calls StartLighting(true), returning to state 1 at
          // the kept outPercent_. The cancel first frees the single ticmd.
          if (Locked.Value.HasValueGT0)
          {
            if (Trace)
              LogMfc.Debug(traceId + " " + Locked.Name + " On");

            CancelTimedCommand();//kann im HeartBeat schon abgerufen worden sein.

            outStatus_ = 2;//Lock Status
            OutStatus.Value = outStatus_;

            ticmd.DelayMS = zeit_ausschalt_lock_ms;
            ticmd.Name = "LockTC";
            StartTimedCommand();

            // Clearing Active and Inactive makes each a momentary command; the Locked, Active and
            // Inactive branches act only on values above zero, so these resets start nothing
            // there.
            Active.Value = Active.Min;
            Inactive.Value = Inactive.Min;
          }
        }
        else
          if (connector == Active)
        {
          // Manual on: SignalStart decides whether OutPercent is written with a change signal or
          // silently, and StartLighting then moves to state 1 and regulates.
          if (Active.Value.HasValueGT0)
          {
            if (Trace)
              LogMfc.Debug(traceId + " " + Active.Name + " On");

            CancelTimedCommand();

           if (SignalStart != null && SignalStart.Value.HasValueGT0)
            {
              StartLighting(true);
            }
            else
            {
              StartLighting(false);
            }

            Inactive.Value = Inactive.Min;
            Locked.Value = Locked.Min;
          }

        }
        else
          if (connector == Inactive)
        {
          // Manual off: output to its minimum, state 0 and outPercent_ reset for the next start;
          // no timed command is queued afterwards.
          if (Inactive.Value.HasValueGT0)
          {
            if (Trace)
              LogMfc.Debug(traceId + " " + Inactive.Name + " On");

            CancelTimedCommand();
           
            if (SignalStop != null && SignalStop.Value.HasValueGT0)
            {
              StopLighting(true);
            }
            else
            {
              StopLighting(false);
            }

            Active.Value = Active.Min;
            Locked.Value = Locked.Min;
          }

        }
        else
          if (connector == Presence)
        {
          // Presence only matters while regulating and is ignored in states 0 and 2. Presence on
          // restarts lighting at outPercent_ with a signal; presence off drops to AbsentPercent
          // and schedules the switch-off.
          if (outStatus_ == 1)//== Active switch
          {
            if (Presence.Value.HasValueGT0)
            {
              if (Trace)
                LogMfc.Debug(traceId + " " + Presence.Name + " On");

              CancelTimedCommand();
              StartLighting(true);
            }
            else
            {
              if (Trace)
                LogMfc.Debug(traceId + " " + Presence.Name + " Off");

              CancelTimedCommand(); //Neuen Ablauf mit absentpercent starten
              StopLighting();
            }
          }
        }
        else
          if (connector == Current)
        {
          // Each new reading re-runs the regulation check; while a step or hold is pending,
          // HeartBeat only cancels it once the reading is back inside the band.
          if (Trace)
            LogMfc.Debug(traceId + " - new Current = " + Current.Value.ToString());

          HeartBeat();
        }
        else
        if (connector == Request || connector == Toleranz)
        {
          if (Trace)
            LogMfc.Debug(traceId + " - Request/Toleranz changed");

          HeartBeat();
        }
        else
          if (connector.IsParameter)
        {
          if (Trace)
            LogMfc.Debug(traceId + " - Parameter changed");

          UpdateParameter(connector);
        }
        return;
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
    /// Absent mode, not off: OutPercent goes to AbsentPercent when it has a value, and commandType
    /// freigabe makes the next firing in state 1 call StopLighting(true). SwitchOffMinutes 30 gives
    /// 1,800,000 ms before switch-off; with 0 nothing is queued and the light stays at the absent
    /// level. A HeartBeat meanwhile, e.g. from a new Current value, cancels that timer.
    /// </summary>
    private void StopLighting ()
    {
      // If there's a dim value for absent... then goto it
      if (AbsentPercent.Value.HasValue)
      {
        OutPercent.Value = AbsentPercent.Value;
      }
      commandType = WaitCommandTypes.freigabe;  // We don't switch off the lights - just go into absent mode

      if (zeit_ausschalt_ms > 0)
      {
        if (Trace)
          LogMfc.Debug(traceId + " - startlighting absent: " + OutPercent.Value.ToString() + " delayed");

        ticmd.DelayMS = zeit_ausschalt_ms;//switchoff time
        ticmd.Name = "StopTC";
        StartTimedCommand();
      }
      else
      {
        if (Trace)
          LogMfc.Debug(traceId + " - startlighting absent: " + OutPercent.Value.ToString() + " immediate");
      }
    }

    /// <summary>
    /// Switches fully off: b chooses a signalled write or a silent ChangeValueWithoutSignal stamped
    /// with the current ticks, and outPercent_ is reset so the next start begins at StartPercent.
    /// </summary>
    private void StopLighting ( bool b )
    {
      if (b)
      {
        OutPercent.Value = OutPercent.Min;
      }
      else
      {
        OutPercent.ChangeValueWithoutSignal(OutPercent.Min, DateTime.Now.Ticks);
      }

      outStatus_ = 0;
      OutStatus.Value = outStatus_;

      if (StartPercent.Value.HasValue)
      {
        outPercent_ = StartPercent.Value.Value;
      }
      else
      {
        outPercent_ = 100;
      }
    }
    
    /// <summary>
    /// Converts the timing connectors to milliseconds, e.g. DelaySec 30 gives 30,000 and
    /// LockOffMinutes 60 gives 3,600,000. A missing, zero or negative value yields 0, and any other
    /// connector is ignored.
    /// </summary>
    private void UpdateParameter ( object b )
    {
      if (b == DelaySec)
      {
        if (DelaySec.Value.HasValueGT0)
        {
          zeit_einschalt_ms = (long)(DelaySec.Value.Value * 1000D);
        }
        else
        {
          zeit_einschalt_ms = 0;
        }
        return;
      }
      if (b == WaitSec)
      {
        if (WaitSec.Value.HasValueGT0)
        {
          zeit_folgestep_ms = (long)(WaitSec.Value.Value * 1000D);
        }
        else
        {
          zeit_folgestep_ms = 0;
        }
        return;
      }
      if (b == LockOffMinutes)
      {
        if (LockOffMinutes.Value.HasValueGT0)
        {
          zeit_ausschalt_lock_ms = (long)(LockOffMinutes.Value.Value * 60000D);
        }
        else
        {
          zeit_ausschalt_lock_ms = 0;
        }
        return;
      }
      if (b == SwitchOffMinutes)
      {
        if (SwitchOffMinutes.Value.HasValueGT0)
        {
          zeit_ausschalt_ms = (long)(SwitchOffMinutes.Value.Value * 60000D);
        }
        else
        {
          zeit_ausschalt_ms = 0;
        }
        return;
      }
      return;
    }

    //command ausführen
    private ResultInfo TimedCommandFcn ( object o )
    {
      // Callback of ticmd, run by the schema command queue. A firing with delayTicks already 0 was
      // cancelled or marked stale by HeartBeat and only traces. Otherwise it acts only with
      // release on and valid values: state 2 ends the lock by starting the light, state 1 acts on
      // commandType, and state 0 only traces. Both paths return OK.
      PortMonitorEnter();
      try
      {
        ResultInfo result1 = ResultInfo.OK;
        if (delayTicks > 0)
        {
          delayTicks = 0;
          if (Trace)
            LogMfc.Debug(traceId + " execute timed command: " + ticmd.Name);
        }
        else
        {
          MsgMfc.SendTraceMessage(this, "execute passed: " + ticmd.Name);
          return result1;
        }
        if (FreigabeEuI && !badValues())
        {
          switch (outStatus_)
          {
            case 0://zero level
              MsgMfc.SendTraceMessage(this, "insufficient outStatus: " + ticmd.Name);
              break;
            case 2://Light on request
              if (Trace)
                LogMfc.Debug(traceId + " - " + ticmd.Name + ": " + "Start Light with DelaySec");
              StartLighting(true);
              break;
            case 1://Logic active
              switch (commandType)
              {
                case WaitCommandTypes.none:
                  MsgMfc.SendTraceMessage(this, "commandType switch case none: " + ticmd.Name);
                  break;
                case WaitCommandTypes.freigabe:
                  StopLighting(true);
                  break;
                case WaitCommandTypes.step:
                  // A step can follow a start whose output has no value, e.g. the Initial marker
                  // set by InitLogic, so it is given 0 before Step reads it.
                  if (OutPercent.Value.HasValue == false)
                  {
                    OutPercent.Value = (DoubleN)0D;
                  }
                  Step();
                  break;
                case WaitCommandTypes.hold:
                  Step();
                  break;
              }
              break;
          }
        }
        return result1;
      }
      finally
      {
        PortMonitorExit();
      }
    }

    /// <summary>
    /// From lock (2) it resumes at the kept outPercent_, from off (0) it starts at StartPercent or
    /// 100, and in state 1 the level is unchanged. b selects a signalled or silent write. Setting
    /// commandType to none lets HeartBeat start a fresh step sequence if Current is outside the
    /// band.
    /// </summary>
    private void StartLighting ( bool b ) //Start light
    {
      switch (outStatus_)
      {
        case 2://locked -> zero
          // Don't reset OutPercent if in absent mode.
          outStatus_ = 1;
          OutStatus.Value = outStatus_;
          break;
        case 0://initial
          if (StartPercent.Value.HasValue)
          {
            outPercent_ = StartPercent.Value.Value;
          }
          else
          {
            outPercent_ = 100;
          }
          outStatus_ = 1;
          OutStatus.Value = outStatus_;
          break;
      }
      if (b)
      {
        OutPercent.Value = (DoubleN)outPercent_;
      }
      else
      {
        OutPercent.ChangeValueWithoutSignal((DoubleN)outPercent_, DateTime.Now.Ticks);
      }
      commandType = WaitCommandTypes.none;
      HeartBeat();
    }

    /// <summary>
    /// Regulation check, active only while the schema runs and in state 1. A delayTicks already in
    /// the past is cleared so a late firing is ignored. Invalid values cancel the pending command.
    /// With none it may start stepping; during step or hold it intervenes only once Current is back
    /// in the band; in absent mode it cancels the switch-off and re-checks.
    /// </summary>
    private void HeartBeat () // regeln
    {
      if (FunctionBlock.Schema.IsRunning && outStatus_ == 1)
      {
        PortMonitorEnter();

        // Proactive rule - sometimes timer delays happening..
        if (delayTicks > 0)
        {
          if (DateTime.Now.Ticks > delayTicks)
          {
            MsgMfc.SendTraceMessage(this, "Removing obsole timed command: " + ticmd.ToString());
            delayTicks = 0;
          }
        }
        try
        {
          if (FreigabeEuI == true)
          {
            if (badValues())
            {
              CancelTimedCommand();
              return;
            }

            tooLow = (Request.Value.Value - Toleranz.Value.Value);
            tooHigh = (Request.Value.Value + Toleranz.Value.Value);
            switch (commandType)
            {
              case WaitCommandTypes.none:
                StartStepping();
                return;
              case WaitCommandTypes.step:
              case WaitCommandTypes.hold:
                if (Current.Value.Value >= tooLow && Current.Value.Value <= tooHigh)
                {
                  CancelTimedCommand();
                  commandType = WaitCommandTypes.none; // when the timeout fires, we will immediately start stepping again..
                  StartStepping();
                }
                break;
              case WaitCommandTypes.freigabe:
                CancelTimedCommand();
                commandType = WaitCommandTypes.none; // when the timeout fires, we will immediately start stepping again..
                StartStepping();
                break;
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
    /// Queues the first step after DelaySec only when a change is possible: Current below the band
    /// with OutPercent unset or under 100, or above the band with OutPercent above 0. Inside the
    /// band, or at the 0 or 100 limit, nothing is queued and commandType stays none.
    /// </summary>
    private void StartStepping () // start regelung
    {
      if (Current.Value.Value < tooLow && (OutPercent.Value.HasValue == false || OutPercent.Value.Value < 100D) || Current.Value.Value > tooHigh && OutPercent.Value.HasValueGT0)
      {
        commandType = WaitCommandTypes.step;
        ticmd.DelayMS = zeit_einschalt_ms;
        ticmd.Name = "StartTC";
        StartTimedCommand();
      }
    }

    /// <summary>
    /// Moves one StepPercent per firing, then Hold makes the next step wait WaitSec. For example,
    /// from 96 with step 4 it writes min(100,100) = 100. Going down from 12 with AbsentPercent 10
    /// gives 8, at or below 10, so StopLighting enters absent mode instead of writing 8. Inside the
    /// band it cancels and rests with commandType none.
    /// </summary>
    private void Step () // enter timeout cmd bzw hold nach outpercent setzen
    {
      if (Current.Value.Value < tooLow && OutPercent.Value.Value < 100D)
      {
        outPercent_ = Math.Min(OutPercent.Value.Value + StepPercent.Value.Value, 100);//100% wird nur bis outpercent ausgegeben
        OutPercent.Value = (DoubleN)outPercent_;
        Hold();
        if (Trace)
          LogMfc.Debug(traceId + " - Step Up:" + OutPercent.Value.ToString());
      }
      else
      if (Current.Value.Value > tooHigh && OutPercent.Value.Value > 0D) //down
      {
        double outValue = OutPercent.Value.Value - StepPercent.Value.Value;
        if (AbsentPercent.Value.HasValueGT0 && outValue <= AbsentPercent.Value.Value) //unter absentwert
        {
          StopLighting();
        }
        else
        {
          outPercent_ = Math.Max((outValue), 0);//0 ist das physikalische minimum
          OutPercent.Value = (DoubleN)outPercent_;
          Hold();
          if (Trace)
            LogMfc.Debug(traceId + " - Step Down:" + OutPercent.Value.ToString());
        }
      }
      else //stable
      {
        if (Trace)
          LogMfc.Debug(traceId + " - Step Stable:" + OutPercent.Value.ToString());
        CancelTimedCommand();
        commandType = WaitCommandTypes.none;
      }
    }

    /// <summary>
    /// Queues the wait between steps; when it fires, TimedCommandFcn calls Step again.
    /// </summary>
    private void Hold ()
    {
      commandType = WaitCommandTypes.hold;
      ticmd.DelayMS = zeit_folgestep_ms;//wartezeit
      ticmd.Name = "HoldTC";
      StartTimedCommand();
    }

    /// <summary>
    /// The caller must set DelayMS and Name first. delayTicks marks the command as pending with a
    /// margin past its start ticks, which HeartBeat uses to spot a command that should already have
    /// run.
    /// </summary>
    private void StartTimedCommand ()
    {
      ticmd.Trace = Trace;
      delayTicks = folgezeit_ms + ticmd.StartTicks;
      FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(ticmd);
      if (Trace)
        LogMfc.Debug(traceId + " - start timed command: " + ticmd.Name);
    }

    #region serialize/deserialize

    /// <summary>
    /// Below V510 SignalStart and SignalStop are removed; from V510 on they are recreated and
    /// listed again if missing, and the null checks in ConnectorValueChanged cover the removed
    /// case.
    /// </summary>
    public override void SetSerializeCompatiblity ( SerializeVersion version )
    {
      base.SetSerializeCompatiblity(version);

      if (version < SerializeVersion.V510)
      {
        RemoveNewFeatureConnector(ref SignalStart);
        RemoveNewFeatureConnector(ref SignalStop);
      }
      else
      {
        if (SignalStart == null)
        {
          CreateSignalStartConnector();
          ConnectorList.Add(SignalStart);
        }
        if (SignalStop == null)
        {
          CreateSignalStopConnector();
          ConnectorList.Add(SignalStop);
        }
      }
    }

    /// <summary>
    /// Format version written ahead of the base data; DeSerialize accepts 1 and 2.
    /// </summary>
    readonly byte versionStreamOffset = 2;
    public void Serialize ( SerializeMfc serializer, Stream stream )
    {
      // current version
      stream.WriteByte(versionStreamOffset);
      base.Serialize(serializer, stream);
    }

    public void DeSerialize ( SerializeMfc serializer, Stream stream )
    {
      // Both known versions read the same base data and reset the runtime state through InitLogic.
      // ReadByte returns -1 at end of stream, which becomes 255 after the cast and falls into
      // default, throwing NotSupportedException.
      byte version = (byte)stream.ReadByte();
      switch (version)
      {
        case 1:
          base.DeSerialize(serializer, stream);
          InitLogic();
          break;
        case 2:
          base.DeSerialize(serializer, stream);
          InitLogic();
          break;
        default:
          throw new NotSupportedException("Unknown stream version in serialized licht logic port: " + version.ToString());
      }

    }
    #endregion
  }
}
