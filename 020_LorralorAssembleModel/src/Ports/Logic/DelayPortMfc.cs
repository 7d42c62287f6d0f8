/*
 * Delays each numeric or boolean input value by a configurable number of seconds and also
 * publishes the minimum, maximum, average, count and quality of the values still waiting. Each
 * accepted input becomes a DelayValue in _queue, stamped with the tick at which it is due. A
 * single TimedCommandItem on the schema's command queue is kept scheduled for the earliest due
 * entry. When it fires, DoCommand moves due entries to Current and refreshes the statistics.
 * Enable changes, config changes and schema stop clear the queue; the optional Quality and MitNull
 * connectors exist only for schema versions above 10.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication;

namespace Lorralor.Assemble.Model.Ports.Logic
{
  /// <summary> Zeitverzögerung mit Filterwirkung </summary>
  public class DelayPortMfc : LogicPortBaseMfc, ISerializeMfc
  //****************************************
  {
    #region Serializer
    //*****************

    /// <summary> Connector Id's </summary>
    //-----------
    public enum Connectors : byte
    //^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      /// <summary> </summary>
      Current = 1,
      /// <summary> </summary>
      Freigabe = 2,
      /// <summary> </summary>
      Input = 11,
      /// <summary> </summary>
      DelayTime = 12,
      /// <summary> </summary>
      Count = 13,
      /// <summary> </summary>
      Min = 14,
      /// <summary> </summary>
      Max = 15,
      /// <summary> </summary>
      Avg = 16,
      /// <summary> Datenqualität 0% bis 100% </summary>
      Quality=17,
      /// <summary> Einfliessen nicht berücksichtigter Nullwerte. 0% bis 100% </summary>
      MitNull=18
    }

    /// <summary> Lese Daten über Deserializer </summary>
    //---------------------------------------------
    public void DeSerialize(SerializeMfc serializer, Stream stream)
    //^^^^^^^^^^^^^^^^^^^^
    {
      // Only format version 1 is accepted; at end of stream ReadByte returns -1, which casts to
      // 255 and is rejected as well.
      byte v = (byte)stream.ReadByte();
      if (v == 1)
      {
        base.DeSerialize(serializer, stream);
      }
      else
        throw new NotSupportedException("SerializerVersion: " + v);
    }
    /// <summary> Schreibe Daten über Serializer </summary>
    //---------------------------------------------
    public void Serialize(SerializeMfc serializer, Stream stream)
    //^^^^^^^^^^^^^^^^^^^^
    {
      // The version byte must come before the base data, because DeSerialize reads it first.
      stream.WriteByte(_SerializerVersion);
      base.Serialize(serializer, stream);
    }

    /// <summary> Diese Funktion wird von TypeManager.Deserializer/Serializer
    ///  aufgerufen, um die alte Version von MultiPort , welche mit der
    ///  nächsten Version vom TypeManager.Deserializer/Serializer nicht mehr
    ///  arbeitet, zu konvertieren </summary>
    //-------------------------------------
    public override void SetSerializeCompatiblity(SerializeVersion version)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // V211 and V220 drop Quality and MitNull; every other version creates any that are missing
      // and appends them after the connectors already in ConnectorList.
      base.SetSerializeCompatiblity(version);
      switch (version)
      {
        case SerializeVersion.V211:
        case SerializeVersion.V220:
          RemoveNewFeatureConnector(ref Quality);
          RemoveNewFeatureConnector(ref MitNull);
          break;
        case SerializeVersion.V400:
          if (Quality == null)
          {
            CreateQualityConnector();
            ConnectorList.Add(Quality);
          }
          if (MitNull == null)
          {
            CreateMitNullConnector();
            ConnectorList.Add(MitNull);
          }
          break;
        default:
          if (Quality == null)
          {
            CreateQualityConnector();
            ConnectorList.Add(Quality);
          }
          if (MitNull == null)
          {
            CreateMitNullConnector();
            ConnectorList.Add(MitNull);
          }
          break;
      }
    }
    #endregion Serializer
    const byte _SerializerVersion = 1;

    /// <summary>
    /// Holds the pending values in due-time order; the head is the next one due for output.
    /// </summary>
    private DelayValueQueue _queue;
    public PortConnector Input, DelayTime, Count, Min, Max, Avg, Quality, MitNull;
    /// <summary>
    /// Passed by reference into each new DelayValue, so it may be updated there; it also gives the
    /// base for measuring the gap between inputs.
    /// </summary>
    private long InvokeTicks = DateTime.Now.Ticks;
    /// <summary>
    /// 100,000,000 ticks is 10 seconds; CreateCommand adds it to the command start to get a nonzero
    /// marker.
    /// </summary>
    private long _queueDelayTicks = 100000000;
    /// <summary>
    /// Due tick of the newest queued value, or 0 after a reset; new inputs use it to drop queued
    /// values that would come out at the same time or later.
    /// </summary>
    private long LastInvokeTicks = 0;
    /// <summary>
    /// Despite the name, this holds the gap between inputs in seconds, which ComputeAvgDamp divides
    /// by the delay time in seconds.
    /// </summary>
    private Double LastInputDelayMs = 0;
    private TimedCommandItem CommandItem;
    /// <summary>
    /// Nonzero while CommandItem is scheduled; RemoveCommand and DoCommand set it back to 0.
    /// </summary>
    private long _CommandedTicks = 0;

    //------------------------------------------------------------------------------
    public DelayPortMfc(FunctionBlockMfc fb, UInt16 iFBAddress): base (fb, iFBAddress, PortTypes.Delay)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      ConfigChanged += DelayPort_ConfigChanged;
      _queue = new DelayValueQueue(this);

      Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Number);
      Current.CanChangeLimits = false;
      Current.IsImportantForLogic = true;

      // Count is limited to 0 through int.MaxValue and starts at 0, before any value has been
      // queued.
      Count = new PortConnector(this, (byte)Connectors.Count, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, int.MaxValue));
      Count.CanChangeLimits = false;
      Count.Value = 0;

      Min = new PortConnector(this, (byte)Connectors.Min, false, true, PortConnectorValueTypes.Number);
      Min.CanChangeLimits = false;
      Max = new PortConnector(this, (byte)Connectors.Max, false, true, PortConnectorValueTypes.Number);
      Max.CanChangeLimits = false;
      Avg = new PortConnector(this, (byte)Connectors.Avg, false, true, PortConnectorValueTypes.Number);
      Avg.CanChangeLimits = false;

      Input = new PortConnector(this, (byte)Connectors.Input, true, false, PortConnectorValueTypes.Number);
      Input.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
      Input.ValueTypeChanged += Input_ValueTypeChanged;
      // The delay is in whole seconds with a minimum of 1; RefreshDelayTime turns it into ticks
      // for the queue.
      DelayTime = new PortConnector(this, (byte)Connectors.DelayTime, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 1, int.MaxValue));
      DelayTime.Send2Flash = true;
      DelayTime.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
      // Quality and MitNull are only created for schema versions above 10, so every later use must
      // check them for null.
      if (FunctionBlock.Schema.VersionNumber > 10)
      {
        CreateQualityConnector();
        CreateMitNullConnector();
      }

      ConnectorList.Add(Current);
      ConnectorList.Add(Input);
      ConnectorList.Add(DelayTime);
      ConnectorList.Add(Min);
      ConnectorList.Add(Max);
      ConnectorList.Add(Avg);
      ConnectorList.Add(Count);
      if (FunctionBlock.Schema.VersionNumber > 10)
      {
        ConnectorList.Add(Quality);
        ConnectorList.Add(MitNull);
      }
      // One command item is reused for the whole lifetime of the port; CreateCommand only changes
      // when it runs.
      CommandItem = new TimedCommandItem(DateTime.Now, DoCommand, null);
      CommandItem.Name = "DelayPort.DoCommand";
    }
    //------------------------------------------------------------------
    public override void SchemaStarted()
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      base.SchemaStarted();
      // Feeds the Input value present at start into the queue, so that a value set before start is
      // delayed as well.
      Input_ConnectorValueChanged(Input);
    }
    //------------------------------------------------------------------
    public override void SchemaStopping()
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      base.SchemaStopping();
      
      // Immer am Schluss CommandQueue löschen,
      // sonst kann die Funktionsablaufliste auch gestoppt werden.
      RemoveCommand();
      // Clears pending values only after the scheduled command has been cancelled.
      ResetQueue();
    }
    //-------------------------------------------------------------------
    private void CreateQualityConnector()
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // Quality reports a percentage, so its limits are fixed at 0 to 100.
      Quality = new PortConnector(this, 17, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 100));
      Quality.CanChangeLimits = false;
      Quality.Value = 0;
    }
    //---------------------------------------------------------------------
    private void CreateMitNullConnector()
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // MitNull is a boolean setting; when it is above 0, inputs without a value are queued as
      // well.
      MitNull = new PortConnector(this, 18, false, false, PortConnectorValueTypes.Boolean);
      MitNull.Value = 0;
    }
    //********
    public override void Dispose()
    //********
    {
      // Handlers are removed before the connectors are disposed; the queue is disposed last, after
      // base.Dispose.
      Input.ValueTypeChanged -= Input_ValueTypeChanged;
      ConfigChanged -= DelayPort_ConfigChanged;
      DisposeConnector(ref Input);
      DisposeConnector(ref DelayTime);
      DisposeConnector(ref Count);
      DisposeConnector(ref Min);
      DisposeConnector(ref Max);
      DisposeConnector(ref Avg);
      DisposeConnector(ref Quality);
      DisposeConnector(ref MitNull);
      base.Dispose();
      
      _queue.Dispose();
    }
    //--------------
    private void RemoveCommand()
    //^^^^^^^^^^^^^
    { 
      // Cancels only when a command is marked as scheduled, so calling it again does nothing.
      if (_CommandedTicks > 0)
      {
        FunctionBlock.Schema.CommandQueue.Cancel(CommandItem);
        _CommandedTicks = 0;
        if (Trace)
          MsgMfc.SendTraceMessage(this, "RemoveCommand");
      }
    }
    //----------------------
    public override void ResetValues(bool complete)
    //^^^^^^^^^^^^^^^^^^^^^
    {
      base.ResetValues(complete);
      ResetQueue();
    }
    //----------------
    private void ResetQueue()
    //^^^^^^^^^^^^^^^^^
    {
      _queue.Reset();
      Count.Value = 0;
      if (Quality != null)
        Quality.Value = 0;
      // Outputs go to no value, so the next input is published at once instead of being queued
      // behind an old Current.
      Min.Value = NullReasons.None;
      Max.Value = NullReasons.None;
      Avg.Value = NullReasons.None;
      Current.Value = NullReasons.None;
      // Resetting to 0 stops the next input from trimming the queue against a due time from before
      // the reset.
      LastInvokeTicks = 0;
    }
    //----------------------------------------
    public override void OnFreigabeChanged()
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      PortMonitorEnter();
      try
      {
        // When enabled, schedules output for values already queued and republishes Count and
        // Quality; when disabled, everything is cleared.
        if (FreigabeEuI)
        {
          CreateCommand();
          Count.Value = _queue.Count;
          if (Quality != null)
            Quality.Value = _queue.Quality;
        }
        else
          ResetQueue();
      }
      finally
      {
        PortMonitorExit();
      }
    }
    //------------------------------------------------------------------------
    public override void SinkConnectionListChanged(PortConnector connector)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      base.SinkConnectionListChanged(connector);

      // Only the first connection to Input made outside loading counts; outputs without their own
      // sources then take on Input's type and limits.
      if (!FunctionBlock.Schema.IsLoading && connector == Input && Input.SinkConnectionsCount == 1)
      {
        if (Min.SourceConnectionsCount == 0)
          Min.SetValueTypeAndLimitsLike(Input);
        if (Max.SourceConnectionsCount == 0)
          Max.SetValueTypeAndLimitsLike(Input);
        if (Avg.SourceConnectionsCount == 0)
          Avg.SetValueTypeAndLimitsLike(Input);
        if (Current.SourceConnectionsCount == 0)
          Current.SetValueTypeAndLimitsLike(Input);
      }
    }
    //--------------------
    private void CreateCommand()
    //^^^^^^^^^^^^^^^^^^^^^
    {
      if (_CommandedTicks > 0)
      {
        // A scheduled command is kept unless the queue is empty or it would start after the head
        // becomes due; in those cases it is cancelled and rescheduled.
        if (_queue.Count == 0 || CommandItem.StartTicks > _queue.Peek().TicksOut)
          RemoveCommand();
        else
          return;
      }
      if (_queue.Count > 0)
      {
        CommandItem.Trace = Trace;
        _CommandedTicks = _queueDelayTicks + CommandItem.StartTicks;
        // The command runs at the head's due tick, so each firing handles at least the earliest
        // pending value.
        FunctionBlock.Schema.CommandQueue.EnqueueTicks(CommandItem, _queue.Peek().TicksOut);
      }
    }
    //-------------------------------
    private void DelayPort_ConfigChanged(object value)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      PortMonitorEnter();
      try
      {
        // Any configuration change discards the pending values, since they were queued under the
        // old settings.
        ResetQueue();
      }
      finally
      {
        PortMonitorExit();
      }
    }
    //----------------------------------------------------------
    public override void ConnectorValueChanged(PortConnector connector)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      PortMonitorEnter();
      try
      {
        base.ConnectorValueChanged(connector);
        // Inputs are ignored while disabled, but DelayTime changes are always applied so the delay
        // is correct once the port is enabled.
        if (FreigabeEuI && connector == Input)
          Input_ConnectorValueChanged(connector);
        else if (connector == DelayTime)
          RefreshDelayTime(connector);
      }
      catch (Exception exc)
      {
        MsgMfc.SendCVCException(connector, exc);
      }
      finally
      {
        PortMonitorExit();
      }
    }
    //---------------------------------------
    private void Input_ValueTypeChanged(object value)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // Current always carries the same value type as Input.
      Current.SetValueTypeAndLimitsLike(Input, false);
    }
    //--------------------------------------
    private void Input_ConnectorValueChanged(object value)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      try
      {
        if (FunctionBlock.Schema.IsRunning)
        {
          DelayValue NewValue;
          // Inputs without a value are only queued when MitNull is present and set above 0.
          if (Input.Value.HasValue || (MitNull != null && MitNull.Value.HasValueGT0))
          {
            LastInputDelayMs = System.TimeSpan.FromTicks(DateTime.Now.Ticks - InvokeTicks).TotalSeconds; // Sekunden
            // The new entry is due DelayTicks after now; with a 5 s delay that is 50,000,000 ticks
            // later.
            NewValue = new DelayValue(Input.Value, _queue.DelayTicks, ref InvokeTicks, Input.LastModifiedTicks);
            // vorhandene Werte löschen, deren Zeit vorbei ist
            while (NewValue.TicksOut <= LastInvokeTicks)
            {
              if (Trace)
                LogMfc.Debug("Delete:" + LastInvokeTicks.ToString() + "|" + NewValue.TicksOut.ToString());
              // Newer queued values are taken off the tail until the last one remaining is due
              // before the new one, for example after the delay was shortened.
              LastInvokeTicks = _queue.RemoveLast();
            }

            LastInvokeTicks = NewValue.TicksOut;
            // The value is only delayed when Current already holds a value and the due time lies
            // in the future; otherwise the else path publishes it at once.
            if (Current.Value.HasValue)
            {
              if (DateTime.Now.Ticks < LastInvokeTicks)
              {
                _queue.Enqueue(NewValue);
                CreateCommand();
                // Passing true lets damped averaging take this new input into account.
                ComputeOutputValues(_queue.Peek(), true);
                return;
              }
            }

            // On first input after a reset, or when the due time has already passed, the value
            // goes out immediately and Min, Max and Avg equal it.
            _queue.Enqueue(NewValue);
            Current.Value = NewValue.Value;
            Count.Value = _queue.Count;
            if (Quality != null)
              Quality.Value = _queue.Quality;
            Min.Value = NewValue.Value;
            Max.Value = NewValue.Value;
            Avg.Value = NewValue.Value;
            if (Trace == true)
              MsgMfc.SendTraceMessage(this, "Input=" + Current.Value.ToString() + " " + "Min=" + Min.Value.ToString() + " " + "Max=" + Max.Value.ToString() + " " + "Avg=" + Avg.Value.ToString() + " " + "Count=" + Count.Value.ToString());
          }
        }
      }
      catch (Exception exc)
      {
        // Exceptions are reported as a failed computation and are not passed on to the caller.
        MsgMfc.SendMessage(this, Common.SystemMessageId.PortComputeValueFailed, exc, true);
      }
    }
    //---------------------------------------
    private void RefreshDelayTime(object value)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // Whole seconds become ticks: 3 gives 30,000,000; the double cast truncates, so 2.7 gives 2
      // s. Without a value the delay is a single tick.
      if (DelayTime.Value.HasValue)
        _queue.DelayTicks = TimeSpan.TicksPerSecond * (long)(double)DelayTime.Value;
      else
        _queue.DelayTicks = 1;
    }
    //------------------------
    public override bool GetPortValue()
    //^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // Returns false while disabled; otherwise it refreshes only Avg, using the mode chosen by
      // ConfigType.
      if (!FreigabeEuI)
        return false;
      DoubleN tempavg = NullReasons.None;
      if (ConfigType == 0)
        tempavg = _queue.ComputeAvg(Current.DecimalPlaces);
      else if (ConfigType == 1)
        tempavg = ComputeAvgDamp(Current.DecimalPlaces);

      // A NaN result leaves the previous Avg in place; a value of no kind is still written.
      if (!tempavg.HasValue || !double.IsNaN(tempavg.Value))
        Avg.Value = tempavg;

      return true;
    }
    //---------------------------------
    private DoubleN ComputeAvgDamp(byte decimals)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      if (DelayTime.Value.HasValue)
      {
        Double rst;
        // The weight is the input gap divided by the delay, capped at 1: a 2 s gap with a 10 s
        // delay gives 0.2, and no measured gap gives 1.
        if (LastInputDelayMs > 0)
          rst = LastInputDelayMs / DelayTime.Value.Value;
        else
          rst = 1;
        if (rst > 1)
          rst = 1;
        // Passes the previous Avg so the queue can blend it with the new data using the weight.
        return _queue.ComputeAvgDamp(decimals, rst, Avg.Value);
      }
      else
        return _queue.ComputeAvg(decimals);
    }
    //-----------------------------------
    private ResultInfo DoCommand(Object o)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      PortMonitorEnter();
      try
      {
        // Clears the marker first, so CreateCommand at the end can schedule the next run.
        _CommandedTicks = 0;
        ResultInfo rst = ResultInfo.OK;
        if (!FreigabeEuI)
          return rst;

        if (_queue.Count < 1)
          return rst;

        DelayValue topValue = _queue.Peek();

        DelayValue currentValue = null;
        long currentTicks = DateTime.Now.Ticks;
        // Dequeues every entry that is due; the last one dequeued becomes Current, so values
        // already overdue are skipped.
        while (topValue.TicksOut <= currentTicks)
        {
          currentValue = _queue.Dequeue();
          // When the queue runs empty, topValue still refers to the last dequeued entry, and that
          // entry supplies Min and Max.
          if (_queue.Count <= 0)
            break;
          topValue = _queue.Peek();
        }
        if (currentValue != null)
        {
          Current.Value = currentValue.Value;
          ComputeOutputValues(topValue, false);
        }
        // Schedules the next run for the new head, or does nothing if the queue is empty.
        CreateCommand();
        return rst;
      }
      catch (Exception exc)
      {
        MsgMfc.SendMessage(this, Common.SystemMessageId.PortComputeValueFailed, exc, true);
        // Returns the exception as the command result, after the port message has been sent.
        return new ResultInfo(exc);
      }
      finally
      {
        PortMonitorExit();
      }
    }
    //-------------------------------------------------------------
    private void ComputeOutputValues(DelayValue topValue, bool addOne)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      if (topValue == null)
        return;
      // Min and Max come from the head entry; ConfigType 0 recomputes a plain average on every
      // call, and 1 damps it only when a new input arrives.
      Min.Value = topValue.Min;
      Max.Value = topValue.Max;
      DoubleN tempavg = NullReasons.None;
      if (ConfigType == 0)
      {
        tempavg = _queue.ComputeAvg(Input.DecimalPlaces);
        if (!tempavg.HasValue || !double.IsNaN(tempavg.Value))
          Avg.Value = tempavg;
      }
      else if (ConfigType == 1)
      {
        if (addOne)
        {
          tempavg = ComputeAvgDamp(Input.DecimalPlaces);
          if (!tempavg.HasValue || !double.IsNaN(tempavg.Value))
            Avg.Value = tempavg;
        }
      }
      // Count and Quality are refreshed on every call, whichever averaging mode is used.
      Count.Value = _queue.Count;
      if (Quality != null)
        Quality.Value = _queue.Quality;

      if (Trace == true)
        MsgMfc.SendTraceMessage(this, "Input=" + Current.Value.ToString() + " " + "Min=" + Min.Value.ToString() + " " + "Max=" + Max.Value.ToString() + " " + "Avg=" + Avg.Value.ToString() + " " + "Count=" + Count.Value.ToString());
    }
  } // DelayPortMfc
}
