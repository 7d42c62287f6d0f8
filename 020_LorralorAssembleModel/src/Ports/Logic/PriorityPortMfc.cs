/*
 * Chooses one of several numbered requests by comparing the temperature on Current with each
 * request value plus a switching limit, then drives that request's Active output and shows its
 * 1-based index on Selected. Changes to Current, a request or a Deactivate input go through
 * ConnectorValueChanged into Evaluate, which checks that the schema is running, the port is
 * enabled and Current is valid before calling Process. When RunTime and WaitTime are both above
 * zero, Process runs a timed cycle through the Activitys states. A single TimedCommandItem on the
 * schema command queue fires OnTimedCommand, which advances the state, while the next Current
 * change lets Process act on it. Without wait mode, the candidate is selected at once.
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
	public class PriorityPortMfc : LogicPortBaseMfc, ISerializeMfc
	{
		/// <summary>
		/// The values are connector IDs. Requests, Active, MaxTemps and Deactivates are base IDs,
		/// and the request index is added to them, so request 2 uses ID 34 and its Active output
		/// uses ID 50.
		/// </summary>
		public enum Connectors : byte
		{
			Current = 1,
			Freigabe = 2,
			RunTime = 11,
			WaitTime = 12,
			FlushTime = 13,
			SwitchTime = 14,
			Selected = 16,
			Waiting = 17,
			Flushing = 18,
			OnLimit = 19,
			OffLimit = 20,
			Requests = 32,
			Active = 48,
			MaxTemps = 64,
			Deactivates = 80
		}

		/// <summary>
		/// These are the states of the timed cycle. STOPPED is the state ResetActivity sets, and it
		/// is the only state from which a fresh start is allowed regardless of the candidate.
		/// </summary>
		private enum Activitys : byte
		{
			STOPPED = 100,
			RUNNING,
			RUNEND,
			WAITING,
			FLUSHING,
			FLUSHED,
			SWITCHING,
			SWITCHED
		}

		public PortConnector RunTime;

		public PortConnector WaitTime;

		public PortConnector FlushTime;

		public PortConnector SwitchTime;

		public PortConnector Selected;

		public PortConnector Waiting;

		public PortConnector Flushing;

		public PortConnector OnLimit;

		public PortConnector OffLimit;

		/// <summary>
		/// The four arrays hold one entry per request index. FindRequests reads MaxTemps[i] and
		/// Deactivates[i] for each index of Requests, so those arrays must be at least as long as
		/// Requests.
		/// </summary>
		public PortConnector[] Requests = new PortConnector[0];

		public PortConnector[] Active = new PortConnector[0];

		public PortConnector[] MaxTemps = new PortConnector[0];

		public PortConnector[] Deactivates = new PortConnector[0];

		private Activitys activity;

		private string senderName;

		/// <summary>
		/// This is the source of Current's single sink connection. While it is null,
		/// IsCurrentInvalid reports true and Evaluate stops any activity.
		/// </summary>
		private PortConnector sourceConnector;

		private TimedCommandItem timedCommandItem;

		/// <summary>
		/// A value of zero means no timed command is pending. Otherwise it holds a deadline in
		/// DateTime ticks, set by EnqueueTimedCommand to the item's StartTicks plus 100000000
		/// ticks, which is 10 seconds.
		/// </summary>
		private long timedCommandExecutionTime;

		private long timedCommandTimeOutTimeSpan = 100000000L;

		/// <summary>
		/// Caches IsWaitModeEnabled. Process uses it to choose between the timed cycle and direct
		/// selection.
		/// </summary>
		private bool waiting;

		/// <summary>
		/// The four ...TS fields are durations in milliseconds, taken from the seconds on the
		/// matching connector; RunTime 90 gives 90000. Each one is 0 when its connector has no
		/// value above zero.
		/// </summary>
		private long runTimeTS;

		private long switchTimeTS;

		private long waitTimeTS;

		private long flushTimeTS;

		/// <summary>
		/// waitTempConnValue and waitStartTS hold the temperature and the time in milliseconds at
		/// which WAITING began. The FLUSHED step uses them to extrapolate the temperature.
		/// </summary>
		private double waitTempConnValue;

		private long waitStartTS;

		/// <summary>
		/// Filled by FindRequests from the forecast temperature, and read only by trace messages.
		/// </summary>
		private int forecastSelected;

		/// <summary>
		/// Index into Requests and Active of the request being driven. A value of -1 means none,
		/// and Requests.Length means no candidate was found.
		/// </summary>
		private int selected = -1;

		/// <summary>
		/// Written as the first byte by Serialize. DeSerialize accepts only the value 1.
		/// </summary>
		private byte version = 1;

		public PriorityPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
			: base(fb, iFBAddress, PortTypes.Priority)
		{
			Initialize();
		}

		/// <summary>
		/// Creates the fixed connectors, then the per-request ones through ConnectorCount.
		/// ResetActivity comes last because it writes Selected, Flushing and Waiting, which must
		/// already exist.
		/// </summary>
		private void Initialize()
		{
			base.CanChangeConfig = false;
			Current = new PortConnector(this, 1, bIsInput: true, bIsOutput: true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50.0, 200.0));
			Current.AlternateValueTypes = new PortConnectorValueTypes[1] { PortConnectorValueTypes.Number };
			Current.CanChangeLimits = true;
			Current.SignalUnchangedValues = true;
			Current.AllowManySinkConnections = false;
			Current.SinkConnectionListRequired = true;
			Current.IsImportantForLogic = true;
			RunTime = new PortConnector(this, 11, bIsInput: false, bIsOutput: false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0.0, 99999.0));
			RunTime.Send2Flash = true;
			RunTime.CanChangeLimits = false;
			WaitTime = new PortConnector(this, 12, bIsInput: false, bIsOutput: false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0.0, 999.0));
			WaitTime.Send2Flash = true;
			WaitTime.CanChangeLimits = false;
			FlushTime = new PortConnector(this, 13, bIsInput: false, bIsOutput: false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0.0, 999.0));
			FlushTime.Send2Flash = true;
			FlushTime.CanChangeLimits = false;
			SwitchTime = new PortConnector(this, 14, bIsInput: false, bIsOutput: false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0.0, 9999.0));
			SwitchTime.Send2Flash = true;
			SwitchTime.CanChangeLimits = false;
			// This upper limit is temporary; OnConnectorCountChanged resets it to ConnectorCount.
			Selected = new PortConnector(this, 16, bIsInput: false, bIsOutput: true, new PortConnectorValues(PortConnectorValueTypes.Number, 0.0, Current.SinkConnectionsCount));
			Selected.CanChangeLimits = false;
			Waiting = new PortConnector(this, 17, bIsInput: false, bIsOutput: true, PortConnectorValueTypes.OnOff);
			Waiting.CanChangeLimits = false;
			Flushing = new PortConnector(this, 18, bIsInput: false, bIsOutput: true, PortConnectorValueTypes.OnOff);
			Flushing.CanChangeLimits = false;
			OnLimit = new PortConnector(this, 19, bIsInput: false, bIsOutput: false, PortConnectorValueTypes.Number);
			OnLimit.AlternateValueTypes = new PortConnectorValueTypes[1] { PortConnectorValueTypes.Number };
			OnLimit.Value = 0.0;
			OnLimit.Send2Flash = true;
			OffLimit = new PortConnector(this, 20, bIsInput: false, bIsOutput: false, PortConnectorValueTypes.Number);
			OffLimit.AlternateValueTypes = new PortConnectorValueTypes[1] { PortConnectorValueTypes.Number };
			OffLimit.Value = 0.0;
			OffLimit.Send2Flash = true;
			ConnectorList.Add(Current);
			ConnectorList.Add(RunTime);
			ConnectorList.Add(WaitTime);
			ConnectorList.Add(FlushTime);
			ConnectorList.Add(SwitchTime);
			ConnectorList.Add(Selected);
			ConnectorList.Add(Waiting);
			ConnectorList.Add(Flushing);
			ConnectorList.Add(OnLimit);
			ConnectorList.Add(OffLimit);
			// The handler is subscribed before ConnectorCount is assigned, so the assignment that
			// follows can build the first two request sets.
			base.ConnectorCountChanged += OnConnectorCountChanged;
			base.ConnectorCount = 2;
			senderName = "PriorityPort " + base.FBAddress;
			timedCommandItem = new TimedCommandItem(0L, OnTimedCommand, null);
			timedCommandItem.Name = "PriorityPort.waiting";
			ResetActivity();
		}

		/// <summary>
		/// Recomputes the millisecond durations from the stored connector values. It then evaluates
		/// with Current as the sender, so Process treats this as a Current change.
		/// </summary>
		public override void SchemaStarted()
		{
			base.SchemaStarted();
			OnTimeConnectorChanged(RunTime);
			OnTimeConnectorChanged(SwitchTime);
			OnTimeConnectorChanged(WaitTime);
			OnTimeConnectorChanged(FlushTime);
			Evaluate(Current);
		}

		public override void Dispose()
		{
			base.ConnectorCountChanged -= OnConnectorCountChanged;
			DisposeConnector(ref RunTime);
			DisposeConnector(ref WaitTime);
			DisposeConnector(ref FlushTime);
			DisposeConnector(ref SwitchTime);
			DisposeConnector(ref Selected);
			DisposeConnector(ref Waiting);
			DisposeConnector(ref Flushing);
			DisposeConnector(ref OnLimit);
			DisposeConnector(ref OffLimit);
			DisposeConnectors(Requests);
			DisposeConnectors(Active);
			DisposeConnectors(MaxTemps);
			DisposeConnectors(Deactivates);
			base.Dispose();
		}

		/// <summary>
		/// Resizes the request arrays and sets Selected's range to 0..ConnectorCount, then clamps
		/// the old value. If the count drops from 4 to 2 while Selected is 3, Selected becomes 2.
		/// </summary>
		private void OnConnectorCountChanged(object sender)
		{
			ManageMultiPortConnector(ref Requests, ref Active, CreateRequestConnector, CreateActiveConnector);
			ManageMultiPortConnector(ref MaxTemps, ref Deactivates, CreateMaxTempConnector, CreateDeactivateConnector);
			Selected.SetValueTypeOrLimits(Selected.ValueType, 0.0, base.ConnectorCount, 0, true);
			if (Selected.Value > (DoubleN)Selected.Max)
			{
				Selected.Value = (DoubleN)Selected.Max;
			}
		}

		/// <summary>
		/// Request index i gets ID 32+i. ConnectorValueChanged therefore treats IDs 32 to 47 as
		/// requests and re-evaluates when any of them changes.
		/// </summary>
		private PortConnector CreateRequestConnector(int index)
		{
			return new PortConnector(this, (byte)(32 + index), bIsInput: true, bIsOutput: false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, -50.0, 200.0))
			{
				CanChangeLimits = true,
				IsImportantForLogic = true
			};
		}

		private PortConnector CreateActiveConnector(int index)
		{
			return new PortConnector(this, (byte)(48 + index), bIsInput: false, bIsOutput: true, PortConnectorValueTypes.OnOff);
		}

		/// <summary>
		/// MaxTemp IDs start at 64, a range that ConnectorValueChanged does not route to Evaluate.
		/// A changed maximum takes effect only at the next evaluation.
		/// </summary>
		private PortConnector CreateMaxTempConnector(int index)
		{
			return new PortConnector(this, (byte)(64 + index), bIsInput: false, bIsOutput: false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, -50.0, 200.0))
			{
				CanChangeLimits = true,
				Send2Flash = true
			};
		}

		/// <summary>
		/// Deactivate IDs start at 80, and every ID from 80 upward triggers Evaluate. A Deactivate
		/// value above zero excludes its request in FindRequests.
		/// </summary>
		private PortConnector CreateDeactivateConnector(int index)
		{
			return new PortConnector(this, (byte)(80 + index), bIsInput: false, bIsOutput: false, PortConnectorValueTypes.OnOff)
			{
				Send2Flash = true,
				Value = 0.0
			};
		}

		/// <summary>
		/// Returns to STOPPED and turns off Selected, Flushing and Waiting. It clears the pending
		/// deadline without touching the queue, because StopActivity cancels first. Active outputs
		/// are left as they are.
		/// </summary>
		private void ResetActivity()
		{
			activity = Activitys.STOPPED;
			timedCommandExecutionTime = 0L;
			Selected.Value = 0.0;
			Flushing.Value = Flushing.Min;
			Waiting.Value = Waiting.Min;
			waiting = IsWaitModeEnabled();
			selected = -1;
			if (base.Trace)
			{
				LogMfc.Debug(senderName + "Stop");
			}
		}

		/// <summary>
		/// On losing enable, the selected Active output and then every Active output is turned off
		/// before the cycle is stopped.
		/// </summary>
		public override void OnFreigabeChanged()
		{
			PortMonitorEnter();
			try
			{
				if (!FreigabeEuI)
				{
					DeactivateSelected();
					DeactivateAll();
					StopActivity();
				}
			}
			finally
			{
				PortMonitorExit();
			}
		}

		private void DeactivateAll()
		{
			for (int i = 0; i < Active.Length; i++)
			{
				if (Active[i] != null)
				{
					Active[i].Value = Active[i].Min;
				}
			}
		}

		public override void SinkConnectionListChanged(PortConnector connector)
		{
			base.SinkConnectionListChanged(connector);
			if (connector == Current)
			{
				OnCurrentSinkListChanged(connector);
			}
		}

		/// <summary>
		/// Any change to Current's sink list stops the cycle. With no sinks the tracked source is
		/// released. With exactly one sink that connection's source is tracked and its EmptyValue
		/// cleared. With more than one sink, sourceConnector keeps its earlier value.
		/// </summary>
		private void OnCurrentSinkListChanged(object sender)
		{
			PortMonitorEnter();
			try
			{
				StopActivity();
				if (Current.SinkConnectionsCount < 1)
				{
					if (sourceConnector != null)
					{
						sourceConnector.SignalUnchangedValues = false;
						sourceConnector = null;
					}
				}
				else if (Current.SinkConnectionsCount == 1)
				{
					PortConnectionMfcList sinkConnectionList = Current.SinkConnectionList;
					sourceConnector = sinkConnectionList.Value(0).Source;
					sourceConnector.SignalUnchangedValues = true;
					sinkConnectionList.Value(0).ModeProp.EmptyValue = (DoubleN)(DummyClass)null;
				}
			}
			finally
			{
				PortMonitorExit();
			}
		}

		/// <summary>
		/// The reset runs in finally, so the state still returns to STOPPED if cancelling throws.
		/// It is skipped when already STOPPED.
		/// </summary>
		private void StopActivity()
		{
			try
			{
				CancelTimedCommand();
			}
			finally
			{
				if (activity != Activitys.STOPPED)
				{
					ResetActivity();
				}
			}
		}

		/// <summary>
		/// Only touches the queue when a deadline is set, so a second call does nothing.
		/// </summary>
		private void CancelTimedCommand()
		{
			if (timedCommandExecutionTime > 0)
			{
				base.FunctionBlock.Schema.CommandQueue.Cancel(timedCommandItem);
				timedCommandExecutionTime = 0L;
				if (base.Trace)
				{
					MsgMfc.SendTraceMessage(this, "PriorityPort CommandCancelled:" + timedCommandItem.Name);
				}
			}
		}

		private bool IsEnabled()
		{
			return FreigabeEuI;
		}

		/// <summary>
		/// Current must have a source and a value above zero. A temperature of -5 or 0 counts as
		/// invalid, and Evaluate then stops the cycle.
		/// </summary>
		private bool IsCurrentInvalid()
		{
			if (sourceConnector == null)
			{
				return true;
			}
			if (!Current.Value.HasValueGT0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Wait mode needs both RunTime and WaitTime above zero. RunTime 60 with WaitTime 0 gives
		/// direct selection.
		/// </summary>
		private bool IsWaitModeEnabled()
		{
			if (RunTime.Value.HasValueGT0)
			{
				return WaitTime.Value.HasValueGT0;
			}
			return false;
		}

		/// <summary>
		/// Exceptions are reported through SendCVCException rather than rethrown. The ID test
		/// routes IDs 32 to 47 and every ID from 80 upward to Evaluate.
		/// </summary>
		public override void ConnectorValueChanged(PortConnector connector)
		{
			PortMonitorEnter();
			try
			{
				base.ConnectorValueChanged(connector);
				if (connector == Current || (connector.ConID >= (byte)Connectors.Requests && connector.ConID < (byte)Connectors.Active) || connector.ConID >= (byte)Connectors.Deactivates)
				{
					Evaluate(connector);
				}
				else if (connector == RunTime || connector == WaitTime || connector == FlushTime || connector == SwitchTime)
				{
					OnTimeConnectorChanged(connector);
				}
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
		/// Converts seconds to milliseconds, so WaitTime 30 gives 30000. If wait mode flips from on
		/// to off, the cycle is stopped; if it flips from off to on, the flag is set. In both cases
		/// the port is evaluated again.
		/// </summary>
		private void OnTimeConnectorChanged(object sender)
		{
			PortMonitorEnter();
			try
			{
				if (sender == RunTime)
				{
					runTimeTS = RunTime.Value.HasValueGT0 ? (long)(RunTime.Value.Value * 1000.0) : 0;
				}
				else if (sender == SwitchTime)
				{
					switchTimeTS = SwitchTime.Value.HasValueGT0 ? (long)(SwitchTime.Value.Value * 1000.0) : 0;
				}
				else if (sender == WaitTime)
				{
					waitTimeTS = WaitTime.Value.HasValueGT0 ? (long)(WaitTime.Value.Value * 1000.0) : 0;
				}
				else if (sender == FlushTime)
				{
					flushTimeTS = FlushTime.Value.HasValueGT0 ? (long)(FlushTime.Value.Value * 1000.0) : 0;
				}
				if (waiting != IsWaitModeEnabled())
				{
					if (waiting)
					{
						StopActivity();
					}
					else
					{
						waiting = IsWaitModeEnabled();
					}
					Evaluate(sender);
				}
			}
			finally
			{
				PortMonitorExit();
			}
		}

		/// <summary>
		/// Returns before taking the monitor when the schema is not running. A deadline more than
		/// 10 seconds past is cleared before the enable check, so a late OnTimedCommand is then
		/// ignored. Process is told a Current change only when the sender is Current.
		/// </summary>
		private void Evaluate(object sender)
		{
			if (!base.FunctionBlock.Schema.IsRunning)
			{
				return;
			}
			PortMonitorEnter();
			if (timedCommandExecutionTime > 0 && activity != Activitys.STOPPED && DateTime.Now.Ticks > timedCommandExecutionTime)
			{
				LogMfc.Debug("PriorityPort Timeout:" + timedCommandItem.ToString());
				timedCommandExecutionTime = 0L;
			}
			try
			{
				if (!IsEnabled())
				{
					return;
				}
				if (IsCurrentInvalid())
				{
					StopActivity();
					return;
				}
				if (base.Trace)
				{
					MsgMfc.SendTraceMessage(this, "PriorityPort Value: " + Current.Value.ToString());
				}
				ResultInfo result = Process(sender == Current);
				MsgMfc.SendResult(this, result);
			}
			finally
			{
				PortMonitorExit();
			}
		}

		/// <summary>
		/// Runs when the queued delay elapses. If the deadline was already cleared by a cancel or a
		/// timeout, it does nothing. It advances RUNNING to RUNEND, WAITING to FLUSHING (or to
		/// FLUSHED when FlushTime is 0), FLUSHING to FLUSHED, and SWITCHING to SWITCHED. Process
		/// performs the next step on a later Current change.
		/// </summary>
		private ResultInfo OnTimedCommand(object state)
		{
			PortMonitorEnter();
			try
			{
				ResultInfo result = ResultInfo.OK;
				if (timedCommandExecutionTime > 0)
				{
					timedCommandExecutionTime = 0L;
					if (base.Trace)
					{
						MsgMfc.SendTraceMessage(this, "PriorityPort TimedCommand Executed:" + timedCommandItem.Name);
					}
				}
				else
				{
					LogMfc.Debug("PriorityPort no CommandExecutionTime!");
					return result;
				}
				if (!IsEnabled() || IsCurrentInvalid())
				{
					return result;
				}
				switch (activity)
				{
				case Activitys.RUNNING:
					activity = Activitys.RUNEND;
					if (base.Trace)
					{
						MsgMfc.SendTraceMessage(this, "Activity changed to RUNEND; selected:" + selected);
					}
					break;
				case Activitys.WAITING:
					if (flushTimeTS > 0)
					{
						activity = Activitys.FLUSHING;
						Flushing.Value = Flushing.Max;
						Waiting.Value = Waiting.Min;
						timedCommandItem.DelayMS = flushTimeTS;
						timedCommandItem.Name = "PriorityPort.flushing";
						if (base.Trace)
						{
							MsgMfc.SendTraceMessage(this, "Activity changed to:" + activity.ToString() + "; selected:" + selected + "; delay:" + timedCommandItem.DelayMS);
						}
						EnqueueTimedCommand();
					}
					else
					{
						activity = Activitys.FLUSHED;
						if (base.Trace)
						{
							MsgMfc.SendTraceMessage(this, "Activity changed to FLUSHED; selected:" + selected);
						}
					}
					break;
				case Activitys.FLUSHING:
					Flushing.Value = Flushing.Min;
					activity = Activitys.FLUSHED;
					if (base.Trace)
					{
						MsgMfc.SendTraceMessage(this, "Activity changed to FLUSHED; selected:" + selected);
					}
					break;
				case Activitys.SWITCHING:
					activity = Activitys.SWITCHED;
					if (base.Trace)
					{
						MsgMfc.SendTraceMessage(this, "Activity changed to SWITCHED; selected:" + selected);
					}
					break;
				default:
					if (base.Trace)
					{
						MsgMfc.SendTraceMessage(this, "Activity: " + activity.ToString() + "; selected:" + selected + "; ignored");
					}
					break;
				}
				return result;
			}
			finally
			{
				PortMonitorExit();
			}
		}

		/// <summary>
		/// firstRequest is the lowest index that has a value. candidate is the lowest index whose
		/// value plus limit is at most the temperature, stays below its MaxTemp and is not
		/// deactivated. For both, Requests.Length means none. A request that is not selected uses
		/// OnLimit when it exceeds OffLimit: with OffLimit 2, OnLimit 5 and a request of 40, an
		/// unselected request needs 45 but the selected one needs only 42.
		/// </summary>
		private void FindRequests(double temperature, out int firstRequest, out int candidate)
		{
			firstRequest = Requests.Length;
			candidate = Requests.Length;
			for (int i = 0; i < Requests.Length; i++)
			{
				PortConnector request = Requests[i];
				PortConnector maxTemp = MaxTemps[i];
				PortConnector deactivate = Deactivates[i];
				if (!request.Value.HasValue)
				{
					continue;
				}
				if (i < firstRequest)
				{
					firstRequest = i;
				}
				double limit = OffLimit.Value.GetValueOrDefault(0.0);
				// Selected is 1-based, so 1 is subtracted to compare it with the index.
				if (Selected.Value.GetValueOrDefault(0.0) - 1.0 != i && OnLimit.Value.GetValueOrDefault(0.0) > limit)
				{
					limit = OnLimit.Value.GetValueOrDefault(0.0);
				}
				if (request.Value.Value + limit <= temperature
					&& (!maxTemp.Value.HasValue || request.Value.Value + limit < maxTemp.Value.Value)
					&& !deactivate.Value.HasValueGT0
					&& i < candidate)
				{
					candidate = i;
				}
			}
		}

		/// <summary>
		/// In wait mode the order of checks matters. A running cycle switches whenever the
		/// candidate changes. A candidate equal to firstRequest restarts at once in any state, and
		/// STOPPED starts fresh. The RUNEND, FLUSHED and SWITCHED steps act only when Current
		/// changed. Without wait mode the candidate is selected directly.
		/// </summary>
		private ResultInfo Process(bool currentChanged)
		{
			int firstRequest;
			int candidate;
			FindRequests(Current.Value.Value, out firstRequest, out candidate);
			if (waiting)
			{
				if (activity == Activitys.RUNNING)
				{
					if (candidate != selected)
					{
						if (base.Trace)
						{
							MsgMfc.SendTraceMessage(this, "Activate Request[" + candidate + "]; active selected[" + selected);
						}
						StartRunning(firstRequest, candidate);
					}
					else
					{
						ActivateSelected();
					}
				}
				else if (candidate == firstRequest)
				{
					if (base.Trace)
					{
						MsgMfc.SendTraceMessage(this, "ActivitySwitch only: activity=" + activity.ToString() + ", selected[" + candidate + "]; active selected[" + selected);
					}
					StartRunning(firstRequest, candidate);
				}
				else if (activity == Activitys.STOPPED)
				{
					if (base.Trace)
					{
						MsgMfc.SendTraceMessage(this, "Activate start: selected[" + candidate);
					}
					StartRunning(firstRequest, candidate);
				}
				else
				{
					switch (activity)
					{
					case Activitys.RUNEND:
						if (!currentChanged)
						{
							return ResultInfo.OK;
						}
						DeactivateSelected();
						Waiting.Value = Waiting.Max;
						if (waitTimeTS > 0)
						{
							waitTempConnValue = Current.Value.Value;
							// DateTime ticks divided by 10000 give milliseconds, the same unit as
							// the durations.
							waitStartTS = DateTime.Now.Ticks / 10000;
							activity = Activitys.WAITING;
							timedCommandItem.DelayMS = waitTimeTS;
							timedCommandItem.Name = "PriorityPort.waiting";
						}
						else if (switchTimeTS > 0)
						{
							activity = Activitys.SWITCHING;
							timedCommandItem.DelayMS = switchTimeTS;
							timedCommandItem.Name = "PriorityPort.switching";
						}
						if (base.Trace)
						{
							MsgMfc.SendTraceMessage(this, "Activity changed to:" + activity.ToString() + "; selected:" + selected + "; delay:" + timedCommandItem.DelayMS);
						}
						EnqueueTimedCommand();
						break;
					case Activitys.FLUSHED:
					{
						if (!currentChanged)
						{
							return ResultInfo.OK;
						}
						Flushing.Value = Flushing.Min;
						double temperature = Current.Value.Value;
						long elapsed = DateTime.Now.Ticks / 10000 - waitStartTS;
						// Linear extrapolation over the switch time. If the temperature went from
						// 60 to 57 in 30000 ms and the switch time is 10000, the forecast is 57 +
						// (-3/30000)*10000 = 56.
						double forecast = temperature + (temperature - waitTempConnValue) / (double)elapsed * (double)switchTimeTS;
						int forecastFirstRequest;
						FindRequests(forecast, out forecastFirstRequest, out forecastSelected);
						if (switchTimeTS > 0)
						{
							activity = Activitys.SWITCHING;
							Waiting.Value = Waiting.Max;
							timedCommandItem.DelayMS = switchTimeTS;
							timedCommandItem.Name = "PriorityPort.switching";
							if (base.Trace)
							{
								MsgMfc.SendTraceMessage(this, "Activity changed to FLUSHED: selected:" + selected + "; delay:" + timedCommandItem.DelayMS + "; Selected[" + forecastSelected + "]; TempForecast[" + forecast);
							}
							EnqueueTimedCommand();
						}
						else
						{
							if (base.Trace)
							{
								MsgMfc.SendTraceMessage(this, "TempForecast[" + forecast + "]; Selected[" + forecastSelected);
							}
							// The selection here uses the measured temperature's candidate, not
							// the forecast.
							StartRunning(firstRequest, candidate);
						}
						break;
					}
					case Activitys.SWITCHED:
						if (!currentChanged)
						{
							return ResultInfo.OK;
						}
						if (base.Trace)
						{
							MsgMfc.SendTraceMessage(this, "Next Valve activate request[" + firstRequest + "; selected[" + candidate + "]; Req.Count[" + Requests.Length + "]; active selected[" + selected);
						}
						StartRunning(firstRequest, candidate);
						break;
					default:
						if (base.Trace)
						{
							MsgMfc.SendTraceMessage(this, "Activity:" + activity.ToString() + "; current selected[" + candidate + "]; IGNORED");
						}
						break;
					}
				}
			}
			else
			{
				Select(candidate);
			}
			return ResultInfo.OK;
		}

		/// <summary>
		/// The old Active output is turned off only when the index changes. Selected shows index+1,
		/// so index 0 shows 1. Requests.Length shows 0.
		/// </summary>
		private void Select(int index)
		{
			if (selected != index)
			{
				DeactivateSelected();
				selected = index;
			}
			if (index < Requests.Length)
			{
				Active[index].Value = Active[index].Max;
				Selected.Value = index + 1;
			}
			else
			{
				Selected.Value = 0.0;
			}
		}

		private void DeactivateSelected()
		{
			if (selected >= 0 && selected < Requests.Length)
			{
				Active[selected].Value = Active[selected].Min;
			}
		}

		private void ActivateSelected()
		{
			if (selected >= 0 && selected < Requests.Length)
			{
				Active[selected].Value = Active[selected].Max;
			}
		}

		/// <summary>
		/// A timer bounded by RunTime is queued only when a higher-priority request exists but is
		/// not eligible, meaning candidate is greater than firstRequest. The top request runs with
		/// no timer.
		/// </summary>
		private void StartRunning(int firstRequest, int candidate)
		{
			CancelTimedCommand();
			activity = Activitys.RUNNING;
			Waiting.Value = Waiting.Min;
			Flushing.Value = Flushing.Min;
			Select(candidate);
			if (candidate > firstRequest)
			{
				timedCommandItem.DelayMS = runTimeTS;
				timedCommandItem.Name = "PriorityPort.running";
				if (base.Trace)
				{
					MsgMfc.SendTraceMessage(this, "Activate Request[" + firstRequest + "]; selected[" + candidate + "]; Req.Count[" + Requests.Length + "]; delay:" + runTimeTS);
				}
				EnqueueTimedCommand();
			}
			else if (base.Trace)
			{
				MsgMfc.SendTraceMessage(this, "Activate Request[" + firstRequest + "]; selected[" + candidate + "]; Req.Count[" + Requests.Length + "]; with no delay");
			}
		}

		/// <summary>
		/// The deadline is 10 seconds beyond the item's StartTicks. Evaluate uses it to detect a
		/// command that never fired.
		/// </summary>
		private void EnqueueTimedCommand()
		{
			timedCommandItem.Trace = base.Trace;
			timedCommandExecutionTime = timedCommandTimeOutTimeSpan + timedCommandItem.StartTicks;
			base.FunctionBlock.Schema.CommandQueue.EnqueueWithDelay(timedCommandItem);
			if (base.Trace)
			{
				MsgMfc.SendTraceMessage(this, "PriorityPort CommandEnqueued:" + timedCommandItem.Name);
			}
		}

		/// <summary>
		/// Writes the version byte, then the base data, then a fixed count of 65535, which
		/// DeSerialize reads back and ignores.
		/// </summary>
		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			stream.WriteByte(version);
			base.Serialize(serializer, stream);
			serializer.SerializeCount(stream, 65535u);
		}

		/// <summary>
		/// Any other version byte throws. At end of stream ReadByte returns -1, which casts to 255
		/// and also throws. After loading, the cycle state is reset.
		/// </summary>
		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			byte b = (byte)stream.ReadByte();
			if (b == 1)
			{
				base.DeSerialize(serializer, stream);
				serializer.DeSerializeCount(stream);
				ResetActivity();
				return;
			}
			throw new NotSupportedException("No support for PASV_V2 " + b);
		}
	}
}
