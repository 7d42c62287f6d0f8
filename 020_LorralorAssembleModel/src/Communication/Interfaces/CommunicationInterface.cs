/*
 * Wraps one configured bus or field connection: it keeps its byte-keyed settings, builds the
 * matching port object, and runs up to two background polling threads that read inputs and check
 * outputs on fixed periods. Setting Type picks the polling commands and their periods; Start then
 * launches a slow thread when input or output ports exist, and a fast thread when fast input ports
 * exist. Each worker holds ThreadLockObject around every poll and arms a one-shot watchdog timer,
 * whose callback interrupts or restarts a thread stuck for too long. Serialize and DeSerialize
 * write and read the identity, type, name, settings and active flag in a versioned layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Ports;

using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Communication.KNX;
using Lorralor.Assemble.Model.Communication.Beckhoff;
using Lorralor.Assemble.Model.Communication.Dali;
using Lorralor.Assemble.Model.Communication.MBus;
using Lorralor.Assemble.Model.Communication.Phoenix;
using Lorralor.Assemble.Model.Communication.Bacnet;
using Lorralor.Assemble.Model.Communication.Renvatro;
using Lorralor.Assemble.Model.Communication.Nayax;
using Lorralor.Assemble.Model.Communication.MecMeter;

namespace Lorralor.Assemble.Model.Communication.Interfaces
{
    /// <summary>
    /// Holds one interface's configuration and polling machinery. ThreadLockObject serialises the
    /// two polling loops and Start/Stop, while LockObject guards Dispose.
    /// </summary>
    public class CommunicationInterface : ISerializeMfc, IDisposable 
    {
		#region Variables

		/// <summary>
		/// New instances count as active. DeSerialize overwrites this only for stream version 3 or
		/// higher.
		/// </summary>
		private bool _IsActive = true;
		/// <summary>
		/// Set to true by the Type setter for Beckhoff, PhoenixModbus and WagoModbus. The
		/// constructor clears it, and nothing in this class clears it again once it is set.
		/// </summary>
		private bool _ProzessAbbildLock = false;
		/// <summary>
		/// Chooses whether each slow poll checks every output port, or only calls
		/// CheckNextOutputPort once per cycle.
		/// </summary>
		private bool _CheckAllOutputPortsAtOnce = false;

		/// <summary>
		/// On a Wago controller every instance shares the static LockObject2; otherwise each
		/// instance has its own. The ID setter renames whichever object is held here.
		/// </summary>
		public TraceLockObject LockObject;
		/// <summary>
		/// Taken by Start, Stop and by each polling loop for the whole length of one poll, so the
		/// slow and fast polls of one interface never run at the same moment.
		/// </summary>
		public TraceLockObject ThreadLockObject;
        private Thread PollingThread;
		private Thread PollingThreadFast;
		/// <summary>
		/// Counts slow polling cycles in a row that overran RepeatMS. It is reset to 0 by the first
		/// cycle that finishes on time and is used only in the trace text.
		/// </summary>
		private int _CommandCounter;

		/// <summary>
		/// One-shot watchdog for the slow polling thread. The constructor creates it disarmed, and
		/// each poll arms it for 40 s and disarms it when finished.
		/// </summary>
		private Timer PollingMonitor;
        private Timer FastPollingMonitor;
		
		/// <summary>
		/// Created in the constructor with a name built from the ID. Start and Stop start and stop
		/// it, and the Name setter renames it.
		/// </summary>
		private TimedCommandQueue _TimedCommandQueue;
		/// <summary>
		/// Built by CreateCommands from Type; stays null for any type without a case there, and
		/// then Start never creates the slow thread.
		/// </summary>
		private TimedCommandItem PollingCommand;
		/// <summary>
		/// Built by the Type setter only for Futus and the Modbus-style types; null for every other
		/// type.
		/// </summary>
		private TimedCommandItem PollingCommandFast;
		private bool _UseTestConnection = false;
		private CommunicationInterfaceTypes _Type;
		/// <summary>
		/// Keys are InterfaceSettingIndex values cast to byte. After DeSerialize every value is a
		/// string, because Serialize writes each value through ToString.
		/// </summary>
		private Dictionary<byte, object> _Settings = new Dictionary<byte, object>();
		/// <summary>
		/// UtcNow ticks taken as each slow poll begins. The watchdog callback subtracts it from the
		/// current time to measure how long the poll has run.
		/// </summary>
		private long pollingStarttime;           //Timeout überwachung zum auslösen von warnungen im protokoll
		private long pollingStarttimeFast;

		/// <summary>
		/// Static, so it is a single object for the whole process. Only used as LockObject when
		/// GlobalsMfc.WagoController is true.
		/// </summary>
		private static TraceLockObject LockObject2 = new TraceLockObject("Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterface");

		private ushort _ID = 0;
        private SchemaMfc _Schema = null;
        public PortBaseMfcList FastInputPorts;
        public PortBaseMfcList  InputPorts;
        public PortBaseMfcList  OutputPorts;
        private string _Name;
        /// <summary>
        /// Layout level written by Serialize: 1, 2 or 3. It starts at 3, and
        /// SetSerializeCompatiblity changes it to match an older file format.
        /// </summary>
        private byte _SerializeCompatibility = 3;

		#endregion

		#region Properties

		public bool IsActive
		{
			get
			{
				return _IsActive;
			}
			set
			{
				_IsActive = value;
			}
		}

		public bool ProzessAbbildLock
		{
			get
			{
				return _ProzessAbbildLock;
			}
		}

		/// <summary>
		/// Private, so outside code can only read the flag. The constructor and the Type setter
		/// decide its value.
		/// </summary>
		private void SetProzessAbbildLock(bool locked)
		{
			_ProzessAbbildLock = locked;
		}

		public bool CheckAllOutputPortsAtOnce
		{
			get
			{
				return _CheckAllOutputPortsAtOnce;
			}
			set
			{
				_CheckAllOutputPortsAtOnce = value;
			}
		}

		#endregion
		#region Functions

		/// <summary>
		/// Starts the command queue, then starts polling threads that are not yet running. Calling
		/// it again while the threads exist starts nothing new. Any failure is reported as a
		/// message and is not thrown.
		/// </summary>
		public void Start()
        {
            try
            {
                _TimedCommandQueue.Start();
                MonitorExt.Enter2(ThreadLockObject, _Schema);
				try
				{
					// The slow thread needs a command from CreateCommands and at least one input
					// or output port; otherwise there is nothing to poll.
					if (PollingThread == null && PollingCommand != null)
					{
						if (InputPorts.Count > 0 || OutputPorts.Count > 0)
						{
							PollingThread = new Thread(PollingWorker);
							// The thread takes the command name, which the Name setter sets to
							// "Polling " plus DetailName.
							PollingThread.Name = this.PollingCommand.Name;
							PollingThread.Start();
						}
					}

					// The fast thread only ever runs the fast input list, so output ports alone do
					// not start it.
					if (PollingThreadFast == null && PollingCommandFast != null && FastInputPorts.Count > 0)
					{
						PollingThreadFast = new Thread(PollingWorkerFast);
						PollingThreadFast.Name = this.PollingCommandFast.Name;
						PollingThreadFast.Start();
					}
				}
				finally
				{
					MonitorExt.Exit2(ThreadLockObject, _Schema);
				}
			}
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.Start fehlgeschlagen für Schnittstelle " + ID + ':' + this.Name, ex);
            }
        }

        /// <summary>
        /// Stops the queue first, then interrupts each running polling thread and drops its
        /// reference, so a later Start creates fresh threads.
        /// </summary>
        public void Stop()
        {
            try
            {
                _TimedCommandQueue.Stop();
                MonitorExt.Enter2(ThreadLockObject, _Schema);
				try
				{
					if (PollingThreadFast != null && PollingThreadFast.IsAlive)
					{
						// The interrupt wakes a thread blocked in Sleep or in a lock wait, and the
						// worker then exits if the schema is no longer running.
						PollingThreadFast.Interrupt();

						// Join is skipped when the thread is in WaitSleepJoin at this moment; the
						// reference is cleared without waiting for it to end.
						if (PollingThreadFast.ThreadState != ThreadState.WaitSleepJoin)
						{
							PollingThreadFast.Join();
						}
						PollingThreadFast = null;
					}

					if (PollingThread != null && PollingThread.IsAlive)
					{
						PollingThread.Interrupt();

						if (PollingThread.ThreadState != ThreadState.WaitSleepJoin)
						{
							PollingThread.Join();
						}
						PollingThread = null;
					}
				}
				finally
				{
					MonitorExt.Exit2(ThreadLockObject, _Schema);
				}
			}
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.Stop fehlgeschlagen für Schnittstelle " + ID + ':' + this.Name, ex);
            }
        }
        /// <summary>
        /// Gives callers the queue, so they can queue their own timed commands next to the polling
        /// threads.
        /// </summary>
        public TimedCommandQueue CommandQueue
        {
            get { return _TimedCommandQueue; }
        }

		#endregion

		#region Properties

		public bool UseTestConnection
		{
			get { return _UseTestConnection; }
			set { this._UseTestConnection = value; }
		}


		/// <summary>
		/// The setter does more than store: it may raise ProzessAbbildLock, rebuilds both polling
		/// commands for the new type, and names the interface from its type when Name is still
		/// empty. Exceptions are reported and not rethrown.
		/// </summary>
		public CommunicationInterfaceTypes Type
		{
			get { return _Type; }
			set
			{
				try
				{
					_Type = value;
					if (_Type == CommunicationInterfaceTypes.Beckhoff || _Type == CommunicationInterfaceTypes.PhoenixModbus || Type == CommunicationInterfaceTypes.WagoModbus)
					{
						SetProzessAbbildLock(true);
					}

					// Must run before the switch below and before Name is set, so the Name setter
					// finds the new commands and gives them their names.
					CreateCommands();
					switch (this._Type)
					{
						case CommunicationInterfaceTypes.Futus:
							// Futus polls its fast inputs every 50 ms, after a first delay of 50
							// ms.
							this.PollingCommandFast = new TimedCommandItem(50, 50, ExecuteInputsFast, null);
							this.PollingCommandFast.DelayMS = 50;
							this.PollingCommandFast.RepeatMS = 50;
							break;
						case CommunicationInterfaceTypes.Beckhoff:
						case CommunicationInterfaceTypes.ModbusIP:
						case CommunicationInterfaceTypes.ModbusRTU:
                        case CommunicationInterfaceTypes.WagoModbus:
                        case CommunicationInterfaceTypes.Wago:
                        case CommunicationInterfaceTypes.WagoSRC:
                        case CommunicationInterfaceTypes.WagoSRCExtension:
                        case CommunicationInterfaceTypes.PhoenixModbus:
                        case CommunicationInterfaceTypes.PhoenixAxl:
                        case CommunicationInterfaceTypes.VelvenexModbus:
                        case CommunicationInterfaceTypes.VelvenexModbusTcp:
                        case CommunicationInterfaceTypes.Renvatro:
                        case CommunicationInterfaceTypes.FutusModbus:
							// The constructor arguments are 25/25, but the lines below set the
							// real delay and period: 75 ms on a Wago controller, 25 ms elsewhere.
							this.PollingCommandFast = new TimedCommandItem(25, 25, ExecuteInputsFast, null); 
							
							if (GlobalsMfc.WagoController)
							{
								this.PollingCommandFast.DelayMS = 75;
								this.PollingCommandFast.RepeatMS = 75;
							}
							else
							{
								this.PollingCommandFast.DelayMS = 25;
								this.PollingCommandFast.RepeatMS = 25;
							}
							break;
						default:
							break;
					}

					// An existing name is kept. Only an empty one is replaced, for example by
					// "Modbus IP" for ModbusIP.
					if (string.IsNullOrEmpty(Name) == true)
					{
						this.Name = GetTypeName(this._Type);
					}
				}
				catch (Exception ex)
				{
					MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.Type.set fehlgeschlagen für Schnittstelle " + ID + ':' + this.Name, ex);
				}
			}
        }

		/// <summary>
		/// Chooses the slow polling command for the current type. Most types poll once per second,
		/// either with ExecuteInputsComplex (inputs plus outputs) or ExecuteInputsSimple (inputs
		/// only). MBus waits 60 s before its first poll and between polls. Any other type leaves
		/// PollingCommand as it was.
		/// </summary>
		private void CreateCommands()
		{
			switch (this._Type)
			{
				case CommunicationInterfaceTypes.Futus:
				case CommunicationInterfaceTypes.FutusModbus:
				case CommunicationInterfaceTypes.Beckhoff:
				case CommunicationInterfaceTypes.KNXIP:
				case CommunicationInterfaceTypes.KNXTinySerial:
				case CommunicationInterfaceTypes.EnoceanESP3:
				case CommunicationInterfaceTypes.DundH:
				case CommunicationInterfaceTypes.Raspberry:
                case CommunicationInterfaceTypes.WagoModbus:
                case CommunicationInterfaceTypes.OpcXml:
                case CommunicationInterfaceTypes.OpcDa:
                case CommunicationInterfaceTypes.OpcUa:
				case CommunicationInterfaceTypes.Wago:
				case CommunicationInterfaceTypes.EnoceanEVC:
				case CommunicationInterfaceTypes.WagoSRC:
				case CommunicationInterfaceTypes.WagoSRCExtension:
                case CommunicationInterfaceTypes.PhoenixModbus:
                case CommunicationInterfaceTypes.PhoenixAxl:
                case CommunicationInterfaceTypes.VelvenexModbus:
                case CommunicationInterfaceTypes.VelvenexModbusTcp:
                case CommunicationInterfaceTypes.Renvatro:
                    this.PollingCommand = new TimedCommandItem(1000, 1000, ExecuteInputsComplex, null);
					this.PollingCommand.DelayMS = 1000;
					this.PollingCommand.RepeatMS = 1000;
					break;
				case CommunicationInterfaceTypes.ModbusRTU:
				case CommunicationInterfaceTypes.ModbusIP:
				case CommunicationInterfaceTypes.BacnetIP:
				case CommunicationInterfaceTypes.CustomBusSerial:
				case CommunicationInterfaceTypes.Codesys:
				case CommunicationInterfaceTypes.DaliIP:
				case CommunicationInterfaceTypes.DaliRS232:
				case CommunicationInterfaceTypes.Snmp:
				case CommunicationInterfaceTypes.CustomBusEthernet:
				case CommunicationInterfaceTypes.WagoSRCDali:
				case CommunicationInterfaceTypes.SmiRS485:
                case CommunicationInterfaceTypes.NayaxRS232:
                case CommunicationInterfaceTypes.OCPP:
                case CommunicationInterfaceTypes.MQTT:
                case CommunicationInterfaceTypes.MecMeter:
                    this.PollingCommand = new TimedCommandItem(1000, 1000, ExecuteInputsSimple, null);
					this.PollingCommand.DelayMS = 1000;
					this.PollingCommand.RepeatMS = 1000;
					break;
				case CommunicationInterfaceTypes.MBus:
					this.PollingCommand = new TimedCommandItem(60000, 60000, ExecuteInputsSimple, null);
					this.PollingCommand.DelayMS = 60000;
					this.PollingCommand.RepeatMS = 60000;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Slow polling loop. After a start delay it runs PollingCommand under ThreadLockObject
		/// while the schema is running, and sleeps for what is left of RepeatMS. An interrupt ends
		/// the thread only when the schema has stopped; otherwise the loop goes on.
		/// </summary>
		private void PollingWorker()
		{
			try
			{
				try
				{
					// The wait before the first poll. Interrupting here while the schema still
					// runs skips the rest of the start delay and goes straight to the loop.
					Thread.Sleep((int)PollingCommand.DelayMS);
					// Adds 0 to 999 ms taken from the current wall time, so threads started
					// together do not all poll at once. Example: ticks ending in 4,560,000 give
					// 4,560,000 / 10,000 = 456 ms of extra sleep.
					int rand = (int)((DateTime.UtcNow.Ticks % 10000000) / 10000);

					if(rand > 0)
					{
						Thread.Sleep(rand);
					}

					if (_TimedCommandQueue.Trace == true)
					{
						MsgMfc.SendTraceMessage(this, this.PollingCommand.Name + " Polling-Thread started");
					}
				}
				catch (ThreadInterruptedException)
				{
					if (_Schema.IsRunning == false)
					{
						return;
					}
				}
				// The loop condition is checked only between cycles, so a poll already underway
				// always runs to its end unless it is interrupted.
				while (_Schema.IsRunning == true)
				{
					try
					{
						MonitorExt.Enter2(ThreadLockObject, _Schema);
						// Marks the start of this poll for the watchdog, and arms it to fire 40 s
						// from now.
						pollingStarttime = DateTime.UtcNow.Ticks;
						PollingMonitor.Change(40000, Timeout.Infinite);
						ResultInfo result;
						try
						{
							// The command is ExecuteInputsComplex or ExecuteInputsSimple, chosen
							// by CreateCommands. A result with CanContinue false is passed on as a
							// message, and the loop keeps running.
							result = this.PollingCommand.Command(this.PollingCommand.Argument);
							if (result.CanContinue == false)
							{
								//fehlgeschlagen, Nachricht verschicken
								MsgMfc.SendResult(_Schema, result);
							}
						}
						catch (ThreadInterruptedException)
						{
							if (_Schema.IsRunning == false)
							{
								return;
							}
						}
						catch (System.Exception Ex)
						{
							LogMfc.DebugExc("", Ex);
						}
						finally
						{
							// Disarms the watchdog and releases the lock even when the command
							// throws, so the fast thread and Stop are not blocked by a failed
							// poll.
							PollingMonitor.Change(Timeout.Infinite, Timeout.Infinite);
							MonitorExt.Exit2(ThreadLockObject, _Schema);
						}

						// Time this cycle took, in milliseconds (10,000 ticks = 1 ms).
						int diff = (int)((DateTime.UtcNow.Ticks - pollingStarttime) / 10000);
						// An overrun skips the usual wait. Example: RepeatMS 1000 and a 2500 ms
						// poll give diff2 = 2500 - 1000 + 3 = 1503. That is more than 1000, so
						// with tracing on an overflow line is written, and the next poll follows
						// after only 3 ms.
						if (diff > PollingCommand.RepeatMS)
						{
							int diff2 = (diff - this.PollingCommand.RepeatMS) + 3;
							_CommandCounter++;
							if (_TimedCommandQueue.Trace == true)
							{
								if (diff2 > PollingCommand.RepeatMS)
									MsgMfc.SendTraceMessage(this.Schema, DateTime.Now.ToString() + ';' + this.DetailName + "; copyDataAndFormat Overflow: " + _CommandCounter + " - " + diff2 + " > unlimited" + "\r\n");
							}
							Thread.Sleep(3);
						}
						else
						{
							_CommandCounter = 0;
							// An on-time cycle sleeps for the rest of the period. Example: a 300
							// ms poll with RepeatMS 1000 sleeps 700 ms, so polls start about once
							// per second.
							Thread.Sleep(this.PollingCommand.RepeatMS - diff);
						}
					}
					catch (ThreadInterruptedException)
					{
						if (_Schema.IsRunning == false)
						{
							return;
						}
					}
					catch (Exception ex)
					{
						MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.PollingWorker Exception in Schnittstelle " + ID + ':' + this.Name, ex);
					}
				}

				if (_TimedCommandQueue.Trace == true)
				{
					MsgMfc.SendTraceMessage(this, this.PollingCommand.Name + " Polling-Thread stopped");
				}
			}
			catch (Exception ex)
			{
				MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.PollingWorker Exception in Schnittstelle " + ID + ':' + this.Name, ex);
			}
		}

		/// <summary>
		/// Runs on a timer thread when a slow poll has held the lock for 40 s. It logs the elapsed
		/// time, and only after more than 160 s does it act: it interrupts a live thread or starts
		/// a new one. The finally block re-arms the timer every time, so checks repeat every 40 s
		/// until the worker disarms it at the end of its poll.
		/// </summary>
		private void CheckWatchdogCallback(object o)
		{
			try
			{
				//hole aktuelle Zeit, vergleiche mit gespeicherter Startzeit. Bilde differenz in MS
				int diff = (int)((DateTime.UtcNow.Ticks - pollingStarttime) / 10000);
				//Schreibe Zeit in Log
				MsgMfc.SendTraceMessage(this, this.PollingCommand.Name + " Polling-Thread Laufzeit: " + diff.ToString() + "ms");
				// The limit is 160,000 ms. Resetting the start time below means the next action
				// can come only after about another 160 s.
				if (diff > 160000)
				{
					//reset PollingStarttime
					pollingStarttime = DateTime.UtcNow.Ticks;

					try
					{
						//wenn der Polling-Thread in zeit ist, brauchen wir ihn nicht neu zu starten.
						if (PollingThread.IsAlive)
						{
							MsgMfc.SendErrorMessage(this, "Polling-Watchdog", this.PollingCommand.Name + " Polling-Thread Timeout: " + diff.ToString() + "ms", false);
							//interrupt. Exception ist für aussen nicht relevant. Polling Thread wird beim Interrupt normal beendet
							PollingThread.Interrupt();
						}
						else //starte neuen Thread
						{
							MsgMfc.SendErrorMessage(this, "Polling-Watchdog", this.PollingCommand.Name + " Polling-Thread gestartet Laufzeit: " + diff.ToString() + "ms", false);
							// The replacement thread has no name, unlike the thread created in
							// Start.
							PollingThread = new Thread(PollingWorker);
							PollingThread.Start();
						}
					}
					catch (Exception ex)
					{
						MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.FastPollingWorker Watchdog fehlgeschlagen in Schnittstelle " + ID + ':' + this.Name, ex);
					}
				}
			}
			catch (Exception ex)
			{
				MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.PollingWorker Watchdog fehlgeschlagen in Schnittstelle " + ID + ':' + this.Name, ex);
			}
			finally
			{
				//Der Polling ThreadWatchdog muss unbedingt gestartet werden, da im falle eines gescheiterten Threads ein neuer gestartet werden muss,
				//um eine Kommunikationsunterbrechung zu vermeiden. Daher wird der Wachdog im finally block gestartet, um im falle einer unerwarteten exception den watchdog am laufen zu halten.
				PollingMonitor.Change(40000, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Fast polling loop. It works like PollingWorker, with a plain fixed sleep of RepeatMS
		/// after each poll: no random start offset and no overrun handling, so the period is poll
		/// time plus 25, 50 or 75 ms. It shares ThreadLockObject with the slow loop, so a long slow
		/// poll delays fast polls.
		/// </summary>
		private void PollingWorkerFast()
		{
			try
			{
				try
				{
					Thread.Sleep((int)PollingCommandFast.DelayMS);
					if (_TimedCommandQueue.Trace == true)
					{
						MsgMfc.SendTraceMessage(this, this.PollingCommandFast.Name + " Polling Fast-Thread started");
					}
				}
				catch (ThreadInterruptedException)
				{
					if (_Schema.IsRunning == false)
					{
						return;
					}
				}
				while (_Schema.IsRunning == true)
				{
					try
					{
						MonitorExt.Enter2(ThreadLockObject, _Schema);
						pollingStarttimeFast = DateTime.UtcNow.Ticks; //Überwachung der Polling_Worker Zeit
						// Same 40 s one-shot arming as the slow loop, but it uses its own timer
						// and its own start time, so each thread is watched on its own.
						FastPollingMonitor.Change(40000, Timeout.Infinite);
						ResultInfo result;
						try
						{
							result = this.PollingCommandFast.Command(this.PollingCommandFast.Argument);
							if (result.CanContinue == false)
							{
								//fehlgeschlagen
                                MsgMfc.SendResult(_Schema, result);
							}
						}
						catch (ThreadInterruptedException)
						{
							if (_Schema.IsRunning == false)
							{
								return;
							}
						}
						catch (Exception ex)
						{
							MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.PollingWorkerFast Exception in Schnittstelle " + ID + ':' + this.Name, ex);
						}
						finally
						{
							FastPollingMonitor.Change(Timeout.Infinite, Timeout.Infinite);
							MonitorExt.Exit2(ThreadLockObject, _Schema);
						}
						// Sleeps the full period whatever the poll took. Example: a 10 ms poll
						// with RepeatMS 25 gives about one poll every 35 ms.
						Thread.Sleep(PollingCommandFast.RepeatMS);
					}
					catch (ThreadInterruptedException)
					{
						if (_Schema.IsRunning == false)
						{
							return;
						}
					}
					catch (Exception ex)
					{
						MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.PollingWorkerFast Exception in Schnittstelle " + ID + ':' + this.Name, ex);
					}
				}

				if (_TimedCommandQueue.Trace == true)
				{
					MsgMfc.SendTraceMessage(this, this.PollingCommandFast.Name + " Polling Fast-Thread stopped");
				}
			}
			catch (Exception ex)
			{
				MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.PollingWorkerFast Exception in Schnittstelle " + ID + ':' + this.Name, ex);
			}
		}
		/// <summary>
		/// Watchdog for the fast thread, with the same 40 s re-arm and 160,000 ms limit as
		/// CheckWatchdogCallback. Past the limit it interrupts a live fast thread, or starts a new
		/// unnamed one when the old thread has ended.
		/// </summary>
		private void CheckFastWatchdogCallback(object o)
		{
			try
			{
				//hole aktuelle Zeit, vergleiche mit gespeicherter Startzeit. Bilde differenz in MS
				int diff = (int)((DateTime.UtcNow.Ticks - pollingStarttimeFast) / 10000);
				//Schreibe Zeit in Log
				MsgMfc.SendTraceMessage(this, this.PollingCommandFast.Name + " Polling Fast-Thread Laufzeit: " + diff.ToString() + "ms");
				if (diff > 160000)
				{
					try
					{
						//reset PollingStarttime
						pollingStarttimeFast = DateTime.UtcNow.Ticks;

						//wenn der Polling-Thread in zeit ist, brauchen wir ihn nicht neu zu starten.
						if (PollingThreadFast.IsAlive)
						{
							MsgMfc.SendErrorMessage(this, "FastPolling-Watchdog", this.PollingCommandFast.Name + " Polling Fast-Thread Timeout, Laufzeit: " + diff.ToString() + "ms", false);
							//interrupt. Exception ist für aussen nicht relevant. Polling Thread wird beim Interrupt normal beendet
							PollingThreadFast.Interrupt();
						}
						else //starte neuen Thread
						{
							MsgMfc.SendErrorMessage(this, "FastPolling-Watchdog", this.PollingCommandFast.Name + " Polling Fast-Thread gestartet Laufzeit: " + diff.ToString() + "ms", false);
							PollingThreadFast = new Thread(PollingWorkerFast);
							PollingThreadFast.Start();
						}
					}
					catch (Exception ex)
					{
						MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.FastPollingWorker Watchdog fehlgeschlagen in Schnittstelle " + ID + ':' + this.Name, ex);
					}
				}
			}
			catch (Exception ex)
			{
				MsgMfc.SendExceptionMessage(_Schema, "CommunicationInterface.FastPollingWorker Watchdog fehlgeschlagen in Schnittstelle " + ID + ':' + this.Name, ex);
			}
			finally
			{
				//Der Polling_ FASTThreadWatchdog muss unbedingt gestartet werden, da im falle eines gescheiterten Threads ein neuer gestartet werden muss,
				//um eine Kommunikationsunterbrechung zu vermeiden. Daher wird der Wachdog im finally block gestartet, um im falle einer unerwarteten exception den watchdog am laufen zu halten.
				FastPollingMonitor.Change(40000, Timeout.Infinite);
			}
		}
		#endregion
		#region COMPORT

		/// <summary>
		/// Builds the real, not simulated, port object for this interface.
		/// </summary>
		public IComPortMfc ToComPort()
        {
            return ToComPort(false);
        }

        /// <summary>
        /// Builds the port object that talks over the bus for the current Type, or a
        /// SimulatorComPort when simulateInterfaces is true. The chosen port gets this interface as
        /// ConnectInfo, so it can read the settings. Errors are reported and give a null result.
        /// </summary>
        public IComPortMfc ToComPort(bool simulateInterfaces)
        {
            try
            {
                IComPortMfc result = null;
                if (simulateInterfaces == false)
                {
                    switch (this._Type)
                    {
                        case CommunicationInterfaceTypes.Futus:
                            {
                                // Hack, baut das Futus-Objekt aber noch ohne Parameter, das wird später von Futus nachgereicht
                                IConnectRS485 con = new ConnectRS485();

                                // Serial types first try a lookup by their COM setting. Here
                                // GetConnectionPort returns null, so a new port object is built
                                // every time.
                                result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
                                if (result == null)
                                {
                                    result = new FutusRS485ComPort(con);
                                }
                            }
                            break;
						case CommunicationInterfaceTypes.FutusModbus:
							result = new FutusModbusComPort() { ConnectionType = Modbus.ConnectionTypes.RTU };
							break;
						case CommunicationInterfaceTypes.VelvenexModbus:
							result = new Communication.Velvenex.VelvenexModbusComPort();
							break;
						case CommunicationInterfaceTypes.VelvenexModbusTcp:
							result = new Communication.Velvenex.VelvenexModbusTcpComPort();
							break;
                        case CommunicationInterfaceTypes.Renvatro:
                            result = new Communication.Renvatro.RenvatroModbusTcpComPort();
                            break;
						case CommunicationInterfaceTypes.Beckhoff:
                            result = new BeckhoffADSComPort();
                            break;
                        case CommunicationInterfaceTypes.MBus:
                            result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
                            if (result == null)
                            {
                                result = new MBus.MBus();
                            }
                            break;
                        case CommunicationInterfaceTypes.KNXIP:
                            result = new KNXComPort { ConnectionType = KNX.ConnectionTypes.IP };
                            break;
                        case CommunicationInterfaceTypes.KNXTinySerial:
                            result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
                            if (result == null)
                            {
                                result = new KNXComPort { ConnectionType = KNX.ConnectionTypes.TinySerial };
                            }
                            break;
						case CommunicationInterfaceTypes.ModbusRTU:
							result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
							if (result == null)
							{
								result = new Modbus.ModbusComPort { ConnectionType = Modbus.ConnectionTypes.RTU };
							}
							break;
						case CommunicationInterfaceTypes.ModbusIP:
							result = new Modbus.ModbusComPort { ConnectionType = Modbus.ConnectionTypes.TCP };
							break;
						case CommunicationInterfaceTypes.DaliIP:
							result = new Dali.DaliComPort { ConnectionType = Dali.ConnectionTypes.TCP };
							break;
						case CommunicationInterfaceTypes.DaliRS232:
							result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
							if (result == null)
							{
								result = new Dali.DaliComPort { ConnectionType = Dali.ConnectionTypes.RS232 };
							}
							break;
						case CommunicationInterfaceTypes.SmiRS485:
							result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
							if (result == null)
							{
								result = new Communication.SMI.SmiComPort();
							}
							break;
						case CommunicationInterfaceTypes.PhoenixModbus:
							result = new Communication.Phoenix.PhoenixModbusComPort { ConnectionType = Modbus.ConnectionTypes.TCP };
							break;
						case CommunicationInterfaceTypes.PhoenixAxl:
							// PhoenixAxl is the only port type here that takes the interface ID as
							// a constructor argument.
							result = new Communication.Phoenix.PhoenixAxlComPort(this.ID);
							break;
						case CommunicationInterfaceTypes.WagoModbus:
							result = new Communication.Wago.WagoModbusComPort { ConnectionType = Modbus.ConnectionTypes.TCP };
							break;
						case CommunicationInterfaceTypes.Wago:
							result = new Communication.Wago.WagoComPort { ConnectionType = Modbus.ConnectionTypes.TCP };
							break;
						case CommunicationInterfaceTypes.WagoSRC:
							result = new Communication.Linux.SRCComPort();
							break;
						case CommunicationInterfaceTypes.WagoSRCExtension:
							result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
							if (result == null)
							{
								result = new Communication.Wago.WagoSrcExtComPort { ConnectionType = Modbus.ConnectionTypes.RTU };
							}
							break;
						case CommunicationInterfaceTypes.WagoSRCDali:
							result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
							if (result == null)
							{
								result = new Communication.Wago.WagoSrcDaliComPort();
							}
							break;
						case CommunicationInterfaceTypes.EnoceanESP3:
							result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
							if (result == null)
							{
								result = new Communication.EnOcean.EnoceanComPort(Communication.EnOcean.ConnectionTypes.ESP3);
							}	
							break;
						case CommunicationInterfaceTypes.EnoceanEVC:
							result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
							if (result == null)
							{
								result = new Communication.EnOcean.EnoceanComPort(Communication.EnOcean.ConnectionTypes.EVC);
							}	
							break;
						case CommunicationInterfaceTypes.CustomBusEthernet:
							//Bekommt ein Customprotokoll, da wir dort Code einsprizten müssen
							result = new Communication.CustomProtocol.CustomComPort {ConnectionType = Communication.CustomProtocol.ConnectionTypes.Ethernet };
						    break;
					    case CommunicationInterfaceTypes.CustomBusSerial:
						    result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
						    if (result == null)
						    {
							    result = new Communication.CustomProtocol.CustomComPort {ConnectionType = Communication.CustomProtocol.ConnectionTypes.Serial };
						    }
						    break;
						case CommunicationInterfaceTypes.Codesys:
						    result = new Communication.Codesys.CodesysComPort();
						    break;
					    case CommunicationInterfaceTypes.Snmp:
						    result = new Communication.Snmp.SnmpComPort();
						    break;
                        case CommunicationInterfaceTypes.NayaxRS232:
                            result = new Communication.Nayax.NayaxComPort();
                            break;
                        case CommunicationInterfaceTypes.OpcXml:
						    result = new Communication.OpcXml.OpcXmlComPort();
						    break;
                        case CommunicationInterfaceTypes.OpcDa:
                            result = new Communication.OpcDa.OpcDaComPort();
                            break;
                        case CommunicationInterfaceTypes.OpcUa:
						    result = new Communication.OpcUa.OpcUaComPort();
						    break;
						case CommunicationInterfaceTypes.BacnetIP:
							result = new Bacnet.BacnetComPort { ConnectionType = Bacnet.ConnectionTypes.IP };
							break;
						case CommunicationInterfaceTypes.DundH:
							result = this.GetConnectionPort(this.GetStringSetting(InterfaceSettingIndex.COM));
							if (result == null)
							{
								result = new DundH.DundHComPort();
							}
							break;
						case CommunicationInterfaceTypes.Raspberry:
							result = new Raspberry.RaspberryComPort();
							break;
                        case CommunicationInterfaceTypes.OCPP:
                            result = new OCPP.OCPPComPort();
                            break;
                        case CommunicationInterfaceTypes.MQTT:
                            result = new MQTT.MQTTComPort();
                            break;
                        case CommunicationInterfaceTypes.MecMeter:
                            result = new MecMeterComPort();
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    result = new SimulatorComPort();
                }

                // Done once here for every branch, so each port, simulated or real, can reach this
                // interface's settings and identity.
                result.ConnectInfo = this;
                return result;
            }
            catch (Exception ex)
            {
                MsgMfc.SendExceptionMessage(this._Schema, "CommunicationInterface.ToComPort fehlgeschlagen für Schnittstelle " + ID + ':' + this.Name, ex);
                return null;
            }
        }

        private IComPortMfc GetConnectionPort(string name)
        {
            return null;
        }
		#endregion COMPORT

		#region static

		/// <summary>
		/// Default display name for a type, used by the Type setter when Name is empty. A type with
		/// no case here gives an empty string.
		/// </summary>
		public static string GetTypeName(CommunicationInterfaceTypes type)
        {
            switch (type)
            {
                case CommunicationInterfaceTypes.VelvenexModbus:
                    return "VELVENEX MODBUS";
				case CommunicationInterfaceTypes.VelvenexModbusTcp:
					return "VELVENEX MODBUS TCP";
				case CommunicationInterfaceTypes.Futus:
                    return "FUTUS RS485";
				case CommunicationInterfaceTypes.FutusModbus:
					return "FUTUS MODBUS TCP/IP";
				case CommunicationInterfaceTypes.Beckhoff:
                    return "Beckhoff ADS";
                case CommunicationInterfaceTypes.MBus:
                    return "MBus";
                case CommunicationInterfaceTypes.KNXIP:
                    return "KNX IP";
                case CommunicationInterfaceTypes.KNXTinySerial:
                    return "KNX Tiny RS232";
				case CommunicationInterfaceTypes.ModbusRTU:
					return "Modbus RTU";
				case CommunicationInterfaceTypes.ModbusIP:
					return "Modbus IP";
				case CommunicationInterfaceTypes.DaliIP:
					return "DALI IP";
				case CommunicationInterfaceTypes.DaliRS232:
						return "DALI RS232";
				case CommunicationInterfaceTypes.PhoenixModbus:
					return "Phoenix Modbus IP";
				case CommunicationInterfaceTypes.PhoenixAxl:
					return "Phoenix AXL";
				case CommunicationInterfaceTypes.WagoModbus:
					return "WAGO Modbus IP";
				case CommunicationInterfaceTypes.Wago:
					return "WAGO IP";
				case CommunicationInterfaceTypes.WagoSRCExtension:
					return "WAGO SRC Erweiterung";
				case CommunicationInterfaceTypes.WagoSRC:
					return "WAGO SRC";
				case CommunicationInterfaceTypes.WagoSRCDali:
					return "WAGO SRC DALI";
				case CommunicationInterfaceTypes.EnoceanESP3:
					return "EnOcean ESP3";
				case CommunicationInterfaceTypes.EnoceanEVC:
					return "EnOcean EVC";
				case CommunicationInterfaceTypes.BacnetIP:
					return "Bacnet IP";
				case CommunicationInterfaceTypes.Codesys:
					return "Codesys";
				case CommunicationInterfaceTypes.Snmp:
					return "SNMP";
                case CommunicationInterfaceTypes.NayaxRS232:
                    return "Nayax RS232";
                case CommunicationInterfaceTypes.OpcXml:
					return "OPC XML";
				case CommunicationInterfaceTypes.OpcDa:
					return "OPC DA";
				case CommunicationInterfaceTypes.OpcUa:
					return "OPC UA";
				case CommunicationInterfaceTypes.DundH:
					return "D&H RS485";
				case CommunicationInterfaceTypes.Raspberry:
					return "Raspberry GPIO";
				case CommunicationInterfaceTypes.CustomBusSerial:
					return "Custom Bus RS485";
				case CommunicationInterfaceTypes.CustomBusEthernet:
					return "Custom Bus Ethernet";
				case CommunicationInterfaceTypes.SmiRS485:
					return "SMI RS485";
                case CommunicationInterfaceTypes.OCPP:
                    return "OCPP";
                case CommunicationInterfaceTypes.MQTT:
                    return "MQTT";
                case CommunicationInterfaceTypes.MecMeter:
                    return "MecMeter";
                case CommunicationInterfaceTypes.Renvatro:
                    return "Renvatro";
                default:
                    break;
            }

            return string.Empty;
        }
        #endregion


        #region Kapselung
        public Dictionary<byte, object> Settings
        {
            get { return _Settings; }
        }

        /// <summary>
        /// Also renames LockObject to "Communication_" plus the ID. LockObject must be assigned
        /// before this setter first runs, which is why the constructor creates it before setting
        /// ID.
        /// </summary>
        public ushort ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
				this.LockObject.Name = "Communication_" + _ID;
			}
		}

        public SchemaMfc Schema
        {
            get { return _Schema; }
        }

        /// <summary>
        /// Setting the name also renames the command queue and any polling commands that exist,
        /// using DetailName, so trace and thread names show both ID and name.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                this._TimedCommandQueue.SetName(this.DetailName);
                if (PollingCommand != null)
                {
                    this.PollingCommand.Name = "Polling " + this.DetailName;
                }
                if (PollingCommandFast != null)
                {
                    this.PollingCommandFast.Name = "Polling Fast " + this.DetailName;
                }
            }
        }

        /// <summary>
        /// Builds "ID:Name", plus the first setting value in brackets when any settings exist. For
        /// ModbusIP with key 2 present, that value is added after a colon. Example: ID 3, name
        /// "Modbus IP", first value "hostA" and key 2 value "502" give "3:Modbus IP (hostA:502)".
        /// The first value is whichever the dictionary enumerates first.
        /// </summary>
        public string DetailName
        {
            get
            {
                if (Settings.Count > 0)
                {
                    if (this.Type == CommunicationInterfaceTypes.ModbusIP)
                    {
                        if (this.Settings.ContainsKey((byte)2))
                        {
                            return string.Format("{0}:{1} ({2}:{3})", ID, Name, this.Settings.Values.FirstOrDefault(), this.Settings[(byte)2]);
                        }
                        else
                        {
                            return string.Format("{0}:{1} ({2})", ID, Name, this.Settings.Values.FirstOrDefault());
                        }
                    }
                    else
                    {
                        return string.Format("{0}:{1} ({2})", ID, Name, this.Settings.Values.FirstOrDefault());
                    }
                }
                else
                {
                    return string.Format("{0}:{1}", ID, Name);
                }
            }
        }
        #endregion

        #region settings
        /// <summary>
        /// Inserts or replaces. A second call with the same index overwrites the first value
        /// without an error.
        /// </summary>
        public void AddOrUpdateSetting(InterfaceSettingIndex index, object value)
        {
            this.Settings[(byte)index] = value;
        }

        /// <summary>
        /// Returns the setting as text, or an empty string when it is missing or null. With
        /// UseTestConnection on, index 0, ID (except for EnoceanESP3) and IP (except for OpcUa)
        /// read the TestConnection entry in its place.
        /// </summary>
        public string GetStringSetting(InterfaceSettingIndex index)
        {
            if (this.UseTestConnection == false)
            {
                if (this.Settings.ContainsKey((byte)index) == false)
                {
                    return string.Empty;
                }

                object o = this.Settings[(byte)index];
                if (o == null)
                {
                    return string.Empty;
                }

                return o.ToString();
            }
            else
            {
                if ((byte)index == 0 || (index == InterfaceSettingIndex.ID && this.Type != CommunicationInterfaceTypes.EnoceanESP3) || (index == InterfaceSettingIndex.IP && (this.Type != CommunicationInterfaceTypes.OpcUa)))
                {
                    index = InterfaceSettingIndex.TestConnection;
                }

                if (this.Settings.ContainsKey((byte)index) == false)
                {
                    return string.Empty;
                }

                object o = this.Settings[(byte)index];
                if (o == null)
                {
                    return string.Empty;
                }

                return o.ToString();
            }
        }

        /// <summary>
        /// Missing or null settings give the missing value, int.MinValue unless one is passed. A
        /// stored string is parsed by Convert.ToInt32, so text that is not a number throws
        /// FormatException to the caller.
        /// </summary>
        public int GetIntSetting(InterfaceSettingIndex index, int missing = int.MinValue)
        {
            if (this.Settings.ContainsKey((byte)index) == false)
            {
                return missing;
            }

            object o = this.Settings[(byte)index];
            if (o == null)
            {
                return missing;
            }

            return Convert.ToInt32(o);
        }

        /// <summary>
        /// Missing or null settings give false. Deserialized values are strings, so
        /// Convert.ToBoolean accepts "True" and "False" in any case and throws FormatException for
        /// other text.
        /// </summary>
        public bool GetBoolSetting(InterfaceSettingIndex index)
        {
            if (this.Settings.ContainsKey((byte)index) == false)
            {
                return false;
            }

            object o = this.Settings[(byte)index];
            if (o == null)
            {
                return false;
            }

            return Convert.ToBoolean(o);
        }
        #endregion

        #region task2125 Polling
        /// <summary>
        /// Slow poll for the complex types: runs the input ports, then checks outputs, either all
        /// of them or through CheckNextOutputPort, depending on CheckAllOutputPortsAtOnce. The
        /// green LED is switched on for the length of the work. Exceptions become a PollingError
        /// message, and the result is always OK.
        /// </summary>
        public ResultInfo ExecuteInputsComplex(object argument)
        {
			if (this._Schema.IsRunning == false)
			{
				return ResultInfo.OK;
			}
			try
            {
                if (this._Schema.IsRunning == false)
                {
                    return ResultInfo.OK;
                }

                // The LED is switched off at the end of the try block, so an exception thrown in
                // between skips that call.
                Lorralor.Assemble.Model.Compatibility.LED.ActivateGreen();
				if (this.InputPorts != null && this.InputPorts.Count > 0)
				{
					this.InputPorts.ExecuteInputComplex();
				}

				if (this.OutputPorts != null && this.OutputPorts.Count > 0)
				{
					if (_CheckAllOutputPortsAtOnce)
					{
						this.OutputPorts.CheckAllOutputPorts();

					}
					else
					{
						this.OutputPorts.CheckNextOutputPort();
					}
					
				}
				Lorralor.Assemble.Model.Compatibility.LED.DeactivateGreen();
			}
			catch (System.Exception ex)
			{
				MsgMfc.SendMessage(this.Schema, SystemMessageId.PollingError, ex);
			}
			return ResultInfo.OK;
        }

		/// <summary>
		/// Slow poll for the simple types: reads input ports only, and output ports are never
		/// checked here. Errors become a PollingError message, and the result is always OK.
		/// </summary>
		public ResultInfo ExecuteInputsSimple(object argument)
		{
			if (this._Schema.IsRunning == false)
			{
				return ResultInfo.OK;
			}
			try
			{
				if (this._Schema.IsRunning == false)
				{
					return ResultInfo.OK;
				}

				if (this.InputPorts != null && this.InputPorts.Count > 0)
				{
					this.InputPorts.ExecuteInputSimple();
				}
			}
			catch (System.Exception ex)
			{
				MsgMfc.SendMessage(this.Schema, SystemMessageId.PollingError, ex);
			}

			return ResultInfo.OK;
		}

		/// <summary>
		/// Fast poll: runs only FastInputPorts. Errors become a PollingError message, and the
		/// result is always OK.
		/// </summary>
		public ResultInfo ExecuteInputsFast(object argument)
        {
			if (this._Schema.IsRunning == false)
			{
				return ResultInfo.OK;
			}
			try
            {
                if (this._Schema.IsRunning == false)
                {
                    return ResultInfo.OK;
                }

                if (FastInputPorts != null && FastInputPorts.Count > 0)
                {
                    this.FastInputPorts.ExecuteInputFast();
                }
            }
            catch (System.Exception ex)
            {
                MsgMfc.SendMessage(this.Schema, SystemMessageId.PollingError, ex);
            }
            return ResultInfo.OK;
        }

		/// <summary>
		/// Takes the schema's NextInterfaceId as the ID, or 1 when no schema is given.
		/// </summary>
		public CommunicationInterface(SchemaMfc schema)
			: this(schema, (schema == null ? (ushort)1 : schema.NextInterfaceId))
		{
		}
		/// <summary>
		/// Creates the locks first, because the ID setter renames LockObject, then the empty port
		/// lists, the command queue and both watchdog timers in a disarmed state. Polling commands
		/// come only later, when Type is set.
		/// </summary>
		public CommunicationInterface(SchemaMfc schema, UInt16 id)
		{
            if (GlobalsMfc.WagoController)
            {
                LockObject = LockObject2;
            }
            else
            {
                this.LockObject = new TraceLockObject("Communication_" + id);
            }

            this.ThreadLockObject = new TraceLockObject("CommPolling_" + id);

			SetProzessAbbildLock(false);

            this._Schema = schema;
            this.ID = id;
            this.FastInputPorts = new PortBaseMfcList();
            this.InputPorts = new PortBaseMfcList();
            this.OutputPorts = new PortBaseMfcList();

            // The queue name uses the raw id; the Name setter later changes it to DetailName.
            this._TimedCommandQueue = new TimedCommandQueue(_Schema, "Communication_Queue_" + id, 0);

            this.CheckAllOutputPortsAtOnce = false;
            
            // Both timers start with Infinite due times and do not fire until a polling loop arms
            // them.
            this.PollingMonitor = new Timer(new TimerCallback(CheckWatchdogCallback), this, Timeout.Infinite, Timeout.Infinite);
            this.FastPollingMonitor = new Timer(new TimerCallback(CheckFastWatchdogCallback), this, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Maps a file format version to the layout level Serialize writes: V312 and V32x give 1,
        /// V33x and V400 give 2, and V410 or any other value gives 3.
        /// </summary>
        public void SetSerializeCompatiblity(SerializeVersion version)
        {
            switch (version)
            {
                case SerializeVersion.V312:
                case SerializeVersion.V32x:
                    this._SerializeCompatibility = 1;
                    break;
                case SerializeVersion.V33x:
                case SerializeVersion.V400:
                    this._SerializeCompatibility = 2;
                    break;
                case SerializeVersion.V410:
                default:
                    this._SerializeCompatibility = 3;
                    break;
            }
        }

        /// <summary>
        /// Writes the layout byte, the ID, the type byte, the name, the settings count, then each
        /// key byte and its value as a string (null becomes empty). The IsActive flag is added only
        /// at layout level 3. DeSerialize must read the fields in this same order.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeByte(this._SerializeCompatibility));
            stream.Write(serializer.SerializeUshort(_ID));
            stream.Write(serializer.SerializeByte((byte)this.Type));
            stream.Write(serializer.SerializeString(this.Name));

            // The count is cast to ushort, so at most 256 byte keys fit, far below the ushort
            // limit.
            stream.Write(serializer.SerializeCount((ushort)this.Settings.Count));
            foreach (KeyValuePair<byte, object> setting in this.Settings)
            {
                stream.Write(serializer.SerializeByte(setting.Key));
                stream.Write(serializer.SerializeString(setting.Value == null ? string.Empty : setting.Value.ToString()));
            }

            if (this._SerializeCompatibility > 2)
            {
                stream.Write(serializer.SerializeBool(this.IsActive));
            }
        }

        /// <summary>
        /// Reads the layout written by Serialize, using the first byte as the version. Type and
        /// Name go through their setters, so the polling commands are rebuilt and named before the
        /// settings are replaced. _Schema must be non-null, since it is used to update
        /// NextInterfaceId.
        /// </summary>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();

            // Set through the field, so the ID setter does not run and LockObject keeps the name
            // from the constructor.
            _ID = serializer.DeSerializeUshort(stream);
            this.Type = ((CommunicationInterfaceTypes)(byte)stream.ReadByte());
            this.Name = serializer.DeSerializeString(stream);
            int count = (ushort)serializer.DeSerializeCount(stream);
            // Replaces the whole dictionary, dropping any settings held before. A duplicate key in
            // the stream makes Add throw.
            _Settings = new Dictionary<byte, object>();
            for (int i = 0; i < count; i++)
            {
                byte key = (byte)stream.ReadByte();
                object value = serializer.DeSerializeString(stream);
                this.Settings.Add(key, value);
            }

            // Keeps IDs unique for interfaces created later. Example: a stream ID of 7 with
            // NextInterfaceId at 5 raises it to 8, while a stream ID of 2 leaves it unchanged.
            if (_ID >= _Schema.NextInterfaceId)
            {
                _Schema.NextInterfaceId = (UInt16)(_ID + 1);
            }

            // Fills in missing timeouts only for version 2 or higher. Version 1 data keeps its
            // settings as read.
            if (version > 1)
            {
                CheckBackCompatibillityTimeouts();
            }

            // Only version 3 data holds the active flag; older data keeps the default of true.
            if (version > 2)
            {
                this.IsActive = serializer.DeSerializeBool(stream);
            }
        }

        /// <summary>
        /// Adds default timeouts that older saved data lacks, without touching values already
        /// present: 1000 ms for BacnetIP, and 250 ms for the Wago, Phoenix, Modbus and MBus types
        /// listed. A setting that is present but not a number makes GetIntSetting throw.
        /// </summary>
        private void CheckBackCompatibillityTimeouts()
        {
            if (this.Type == CommunicationInterfaceTypes.BacnetIP)
            {
                if (GetIntSetting(InterfaceSettingIndex.ReceiveTimeout, int.MinValue) == int.MinValue)
                {
                    AddOrUpdateSetting(InterfaceSettingIndex.ReceiveTimeout, 1000);
                }

                if (GetIntSetting(InterfaceSettingIndex.SendTimeout, int.MinValue) == int.MinValue)
                {
                    AddOrUpdateSetting(InterfaceSettingIndex.SendTimeout, 1000);
                }
            }

            //task2436
            if (this.Type == CommunicationInterfaceTypes.Wago || this.Type == CommunicationInterfaceTypes.WagoModbus || this.Type == CommunicationInterfaceTypes.PhoenixModbus || this.Type == CommunicationInterfaceTypes.ModbusIP || this.Type == CommunicationInterfaceTypes.ModbusRTU || this.Type == CommunicationInterfaceTypes.MBus)
            {
                if (GetIntSetting(InterfaceSettingIndex.ReceiveTimeout, int.MinValue) == int.MinValue)
                {
                    AddOrUpdateSetting(InterfaceSettingIndex.ReceiveTimeout, 250);
                }

                if (GetIntSetting(InterfaceSettingIndex.SendTimeout, int.MinValue) == int.MinValue)
                {
                    AddOrUpdateSetting(InterfaceSettingIndex.SendTimeout, 250);
                }
            }
        }

        /// <summary>
        /// Under LockObject, disposes the command queue, when it exists, and the three port lists.
        /// On a Wago controller that lock is shared by all instances.
        /// </summary>
        public void Dispose()
        {
            MonitorExt.Enter2(LockObject, this._Schema);
            try
            {
                if (this._TimedCommandQueue != null)
                {
                    this._TimedCommandQueue.Dispose();
                }

                this.FastInputPorts.Dispose();
                this.InputPorts.Dispose();
                this.OutputPorts.Dispose();
            }
            finally
            {
                MonitorExt.Exit2(LockObject, this._Schema);
            }
        }
        #endregion
    }
}
