using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Ports.Logic
{
	/// <summary>
	///Timetable logic port
	/// </summary>
	/// <remarks>
	/// </remarks>
	public class TimetablePortMfc : LogicPortBaseMfc, ISerializeMfc
	{
		/// <summary>
		/// Port Connectors
		/// </summary>
		public enum Connectors : byte
		{
			/// <remarks>
			/// Is Input always; not in list; exists always
			/// </remarks>
			Current = 1,
			/// <summary>
			///0 start pause, 1 start cyle.
			/// </summary>
			Freigabe = 2,
			/// <remarks>
			/// Is always Input, contains always a value, not in list
			/// </remarks>
			TimetablePrefix = 10,
			/// <remarks>
			/// Is always Input, contains only a value, if we send a value we would not be allowed to do that. not in list
			/// </remarks>
			Device = 11,
			/// <remarks>
			/// Is always Input, contains always a value, not in list
			/// </remarks>
			Method = 12,
			/// <remarks>
			/// Is always Input, contains always a value, not in list
			/// </remarks>
			Unit = 13,
			/// <remarks>
			/// the time internall in seconds
			/// the value is the UseDeltaMinutes value
			/// </remarks>
			UseDeltaMinutes = 14,
			/// <remarks>
			/// the time given by DeltaMinutes
			/// the value is the time to run on in minutes and at least 15 minutes
			/// HasDeltaMinutes IN UseDeltaMinutes
			/// </remarks>
			HasDeltaMinutes = 15,
			/// <remarks>
			/// the time covered in the set values
			/// the value is the HasDeltaMinutes value
			/// HasDeltaMinutes IN HasTotalMinutes
			/// </remarks>
			HasTotalMinutes = 16,
			/// <remarks>
			/// 0:for now;
			/// >0:time at begin of day
			/// </remarks>
			UseStartFrom = 17,
			/// <remarks>
			/// </remarks>
			Trigger = 19,
			/// <summary>
			/// Timeline Values
			/// TimeValue {0}
			/// </summary>
			TimeValues = 32
		}
		PortConnector Connector1;
		PortConnector Connector2;
		PortConnector ConnectorFileMethod;//IN
		PortConnector ConnectorFileUnit;//IN
		PortConnector ConnectorUseDeltaMinutes;//IN
		PortConnector ConnectorHasDeltaMinutes;//OUT
		PortConnector ConnectorHasTotalMinutes;//OUT
		PortConnector Connector1a;
		public PortConnector UseStartFrom;//IN
		public PortConnector[] TimeValues = new PortConnector[0];
		bool bOut = true;

		Timetable m_Timetable = null;
		FileSystemWatcher m_TimeTableWatcher;
		bool m_bTimeTableChanged = true;
		DateTime m_DateTimeOfFile = DateTime.MinValue;
		byte m_ConfigType;
		byte m_bytVersion = 1;

		System.Threading.Timer m_Timer;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fb"></param>
		/// <param name="iFBAddress"></param>
		public TimetablePortMfc(FunctionBlockMfc fb, UInt16 iFBAddress)
			: base(fb, iFBAddress, PortTypes.Timetable)
		{
			InitBlock();
		}
		void InitBlock()
		{
			//Schemas can only connect ports with the same type and schemas have a common pulse rate. So all connectings have had the same pulse rate
			//In Logic this is a problem because logic takes the time between a pulse to add. When there is no pulse we wait 1 second.
			//So this ports currently all connector-values are written in another routine
			ConfigChanged += new RssEventHandler(cbConfigChanged);
			// Created disarmed; it is armed only by cbConfigChanged(int) and by the load routine
			// itself.
			m_Timer = new System.Threading.Timer(cbLoadTimetable, null, -1, -1);

			Current = new PortConnector(this, (Byte)Connectors.Current, false, true, PortConnectorValueTypes.DateTime);
			Connector1 = new PortConnector(this, (Byte)Connectors.TimetablePrefix, false, false, PortConnectorValueTypes.DateTime);
			Connector1.CanChangeLimits = false;
			Connector1.Send2Flash = true;
			Connector2 = new PortConnector(this, (Byte)Connectors.Device, false, false, PortConnectorValueTypes.DateTime);
			Connector2.CanChangeLimits = false;
			Connector2.Send2Flash = true;
			ConnectorFileMethod = new PortConnector(this, (Byte)Connectors.Method, false, false, PortConnectorValueTypes.DateTime);
			ConnectorFileMethod.CanChangeLimits = false;
			ConnectorFileMethod.Send2Flash = true;
			ConnectorUseDeltaMinutes = new PortConnector(this, (Byte)Connectors.UseDeltaMinutes, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 1, 20160));
			ConnectorUseDeltaMinutes.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
			ConnectorUseDeltaMinutes.CanChangeLimits = false;
			ConnectorUseDeltaMinutes.Send2Flash = true;
			ConnectorUseDeltaMinutes.Value = 15;
			UseStartFrom = new PortConnector(this, (Byte)Connectors.UseStartFrom, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 20160));
			UseStartFrom.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
			UseStartFrom.CanChangeLimits = false;
			UseStartFrom.Send2Flash = true;
			UseStartFrom.Value = 0;
			ConnectorFileUnit = new PortConnector(this, (Byte)Connectors.Unit, false, true, PortConnectorValueTypes.DateTime);
			ConnectorFileUnit.CanChangeLimits = false;
			ConnectorFileUnit.Send2Flash = false;
			ConnectorHasDeltaMinutes = new PortConnector(this, (Byte)Connectors.HasDeltaMinutes, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 20160));
			ConnectorHasDeltaMinutes.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
			ConnectorHasDeltaMinutes.CanChangeLimits = false;
			ConnectorHasDeltaMinutes.Send2Flash = false;
			ConnectorHasTotalMinutes = new PortConnector(this, (Byte)Connectors.HasTotalMinutes, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 20160));
			ConnectorHasTotalMinutes.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
			ConnectorHasTotalMinutes.CanChangeLimits = false;
			ConnectorHasTotalMinutes.Send2Flash = false;
			Connector1a = new PortConnector(this, (Byte)Connectors.Trigger, true, false, PortConnectorValueTypes.Number);
			Connector1a.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
			CanChangeConfig = false;

			ConnectorList.Add(Current);
			ConnectorList.Add(Connector1);
			ConnectorList.Add(Connector2);
			ConnectorList.Add(ConnectorFileMethod);
			ConnectorList.Add(ConnectorFileUnit);
			ConnectorList.Add(ConnectorUseDeltaMinutes);
			ConnectorList.Add(ConnectorHasDeltaMinutes);
			ConnectorList.Add(UseStartFrom);
			ConnectorList.Add(ConnectorHasTotalMinutes);

			ConnectorCountChanged += new RssEventHandler(cbConnectorsChanged);
			ConnectorCount = 1;
		}
		/// <summary>
		/// Max connector count how many connectors currently used
		/// </summary>
		public override ushort ConnectorCount
		{
			get { return base.ConnectorCount; }
			set
			{
				if (value != _connectorCount)
				{
					_connectorCount = value;
					SignalConnectorCountChanged();
				}
			}
		}

		/// <summary>
		/// When the config type changes, the direction of Current and TimeValues is flipped, but
		/// only if none of them is connected. Otherwise the old type is restored, so a wired
		/// connector never changes direction.
		/// </summary>
		void cbConfigChanged(object sender)
		{
			if (m_ConfigType != ConfigType)
			{
				bool bIsConnected = Current.IsConnected;
				if (!bIsConnected)
				{
					for (int i = 0; i < TimeValues.Length; i++)
					{
						if (TimeValues[i] != null && TimeValues[i].IsConnected)
						{
							bIsConnected = true;
							break;
						}
					}
				}

				if (bIsConnected)
				{
					ConfigType = m_ConfigType;
				}
				else
				{
					m_ConfigType = ConfigType;
					if (!FunctionBlock.Schema.IsLoading)
						ConnectorCount = 0;
					PortConnectorEntry PCEsave = null;

					// During schema load the FB input/output flags of Current's list entry are
					// saved and copied onto the re-added entry, because removing and adding
					// Current would lose them.
					if (FunctionBlock.Schema.IsLoading)
						PCEsave = ConnectorList.FindConnectorEntryByConID(Current.ConID);

					ConnectorList.Remove(Current);
					// Config type 0 makes Current an input and the TimeValues outputs; any other
					// type reverses both.
					bOut = ConfigType == 0;
					Current.IsInput = bOut;
					Current.IsOutput = !bOut;
					for (int i = 0; i < TimeValues.Length; i++)
					{
						TimeValues[i].IsInput = Current.IsOutput;
						TimeValues[i].IsOutput = Current.IsInput;
					}

					ConnectorList.Add(Current);

					if (!FunctionBlock.Schema.IsLoading)
						ConnectorCount = 1;
					else
					{
						if (PCEsave != null)
						{
							PortConnectorEntry PCEnew = ConnectorList.FindConnectorEntryByConID(Current.ConID);
							PCEnew.IsFBInput = PCEsave.IsFBInput;
							PCEnew.IsFBOutput = PCEsave.IsFBOutput;
						}
					}
				}
			}
		}

		/// <summary>
		/// when property Freigabe has changed
		/// </summary>
		public override void OnFreigabeChanged()
		{
			cbConfigChanged(100);
		}

		/// <summary>
		/// Starts the load timer after iWait milliseconds when enabled and running; otherwise it
		/// stops both the timer and the file watcher.
		/// </summary>
		void cbConfigChanged(int iWait)
		{
			PortMonitorEnter();
			try
			{
				if (FreigabeEuI && FunctionBlock != null && FunctionBlock.Schema.IsRunning)
				{
					if (m_TimeTableWatcher != null)
						m_TimeTableWatcher.EnableRaisingEvents = true;
					m_Timer.Change(iWait, -1);
				}
				else
				{
					m_Timer.Change(-1, -1);
					if (m_TimeTableWatcher != null)
						m_TimeTableWatcher.EnableRaisingEvents = false;
				}
			}
			finally
			{
				PortMonitorExit();
			}
		}

		/// <summary>
		/// Drops the watcher so the next load creates a new one for the current file name.
		/// </summary>
		void cbConnectorsChanged()
		{
			if (m_TimeTableWatcher != null)
			{
				m_TimeTableWatcher.Changed -= new FileSystemEventHandler(cbTimeTableChanged);
				m_TimeTableWatcher.EnableRaisingEvents = false;
				m_TimeTableWatcher.Dispose();
				m_TimeTableWatcher = null;
			}
		}

		/// <summary>
		/// when pulse is started and on schema start
		/// </summary>
		public override void SchemaStarted()
		{
			cbConfigChanged(100);
		}
		/// <summary>
		/// Called when pulse is stoped and on schema stop
		/// </summary>
		public override void SchemaStopping()
		{
			cbConfigChanged(100);
		}
		/// <summary>
		/// Dispose everything
		/// </summary>
		public override void Dispose()
		{
			cbConnectorsChanged();
			m_Timer.Change(-1, -1);
			ConfigChanged -= new RssEventHandler(cbConfigChanged);
			ConnectorCountChanged -= new RssEventHandler(cbConnectorsChanged);
			DisposeConnectors(TimeValues);
			DisposeConnector(ref Connector1);
			DisposeConnector(ref Connector2);
			DisposeConnector(ref ConnectorFileMethod);
			DisposeConnector(ref ConnectorFileUnit);
			DisposeConnector(ref ConnectorUseDeltaMinutes);
			DisposeConnector(ref ConnectorHasDeltaMinutes);
			DisposeConnector(ref UseStartFrom);
			DisposeConnector(ref ConnectorHasTotalMinutes);
			DisposeConnector(ref Connector1a);

			base.Dispose();
		}

		void cbConnectorsChanged(object sender)
		{
			ManageMultiPortConnector(ref TimeValues, new CreateMultiPortConnector(CreateMultiPortConnector));
			cbConfigChanged(100);
		}

		PortConnector CreateMultiPortConnector(int iIndex)
		{
			// Connector IDs start at 32, so index n gets ID 32 + n. The byte cast wraps above
			// index 223.
			return new PortConnector(this, (Byte)((Byte)Connectors.TimeValues + iIndex), !bOut, bOut, PortConnectorValueTypes.Number)
			{
				Send2Flash = false,
			};
		}

		void cbTimeTableChanged(object sender, FileSystemEventArgs e)
		{
			LogMfc.Debug(String.Format("Timetable Datei {0} geändert am {1}", e.Name, DateTime.Now));
			m_bTimeTableChanged = true;
			cbConfigChanged(1000);
		}

		/// <summary>
		/// Timer callback: reloads the timetable when needed and writes one scheduled value per
		/// TimeValues connector. It runs under the port monitor because file events and value
		/// changes also rearm the timer.
		/// </summary>
		void cbLoadTimetable(object sender)
		{
			if (FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
				return;

			PortMonitorEnter();
			try
			{
				DateTime dtNow = DateTime.UtcNow;
				// Status text begins with the UTC time stamp. It is always written to Current in
				// the finally block below, even when loading fails.
				StringBuilder sbT = new StringBuilder(dtNow.ToString("yyyyMMddHHmmss"));
				if (!Connector1.Value.HasValue)
				{
					sbT.Append("No prefix");
					m_Timetable = null;
					return;
				}
				if (!Connector2.Value.HasValue)
				{
					sbT.Append("No device");
					m_Timetable = null;
					return;
				}
				if (!ConnectorFileMethod.Value.HasValue)
				{
					sbT.Append("No method");
					m_Timetable = null;
					return;
				}
				try
				{
					//Pfad zur Datei
					String sFilename = TimetableManager.GetTimetableFilename(Connector1.Value.ToString(), Connector2.Value.ToString(), ConnectorFileMethod.Value.ToString());
					// Without a change event, the file's write time is compared against the UTC
					// time of the last load. Both are UTC so a daylight saving change cannot
					// trigger a false reload.
					if (!m_bTimeTableChanged)
					{
						if (File.Exists(sFilename))
						{
							//Read last modified date of file
							DateTime dt = File.GetLastWriteTimeUtc(sFilename);
							//Saved last modified date time in UTC is later as local. Is kann passiern is two computers switch roles very often.
							//Depending on timezones, local time at one computer could be greater as UTC on another computer in the common network.
							//To avoid confusions about changing Daylight saving time, no local convert is used.
							if (m_DateTimeOfFile < dt)
								m_bTimeTableChanged = true;
						}
					}

					if (m_bTimeTableChanged)
					{
						//Remember date in an utc comparable way (Local time on other cp in same network. Daylight saving time)
						m_DateTimeOfFile = DateTime.UtcNow;
						//Load timetable
						m_Timetable = TimetableManager.LoadTimetable(sFilename);

						//FileWatcher einrichten wenn noch nicht vorhanden.
						if (null == m_TimeTableWatcher)
						{
							m_TimeTableWatcher = new FileSystemWatcher();
							m_TimeTableWatcher.Changed += new FileSystemEventHandler(cbTimeTableChanged);
						}

						//Bestimmung des Verzeichnis der gewünschten Datei  
						m_TimeTableWatcher.Path = Path.GetDirectoryName(sFilename);
						//Filter für die Datei
						m_TimeTableWatcher.Filter = Path.GetFileName(sFilename);

						//switch on watching on if we have the condition but can not switch off
						m_TimeTableWatcher.EnableRaisingEvents = FreigabeEuI && FunctionBlock != null && FunctionBlock.Schema.IsRunning;

						//If we had not found a timetable report this.
						if (null == m_Timetable)
						{
							sbT.Append("No timetable found; no sample!");
							ConnectorHasDeltaMinutes.Value = NullReasons.NotAvailable;
							ConnectorHasTotalMinutes.Value = NullReasons.NotAvailable;
						}
						else
						{
							sbT.Append("Timetable found. Sample!");
							ConnectorFileUnit.Value = new DoubleN(m_Timetable.Unit);
							if (m_Timetable.Schedules.Count > 1)
							{
								Double d1, d2;
								TimetableManager.GetDeltaTotalMinutes(m_Timetable, out d1, out d2);
								ConnectorHasDeltaMinutes.Value = d1;
								ConnectorHasTotalMinutes.Value = d2;
							}
							else
							{
								ConnectorHasDeltaMinutes.Value = NullReasons.NotAvailable;
								ConnectorHasTotalMinutes.Value = NullReasons.NotAvailable;
							}
						}
					}
				}
				catch (Exception exc)
				{
					LogMfc.GetExceptionInfoLimited(sbT, exc, 200);
					m_Timetable = null;
				}
				finally
				{
					Current.Value = new DoubleN(sbT.ToString());
				}

				// With no TimeValues connectors nothing is handed out; only the status text on
				// Current is written.
				if (TimeValues.Length < 1)
					return;

				// Without a timetable, a positive slot length or a start offset, every output is
				// marked invalid. This also avoids the division by zero in the modulo below.
				if (null == m_Timetable || !ConnectorUseDeltaMinutes.Value.HasValueGT0 || !UseStartFrom.Value.HasValue)
				{
					for (int i = 0; i < TimeValues.Length; i++)
						TimeValues[i].Value = NullReasons.Invalid;

					return;
				}
				else
				{
					// Slot length in seconds, for example 15 minutes gives 900. The upper limit of
					// 20160 keeps 60 * value far inside the int range.
					int iTime = 60 * (int)ConnectorUseDeltaMinutes.Value.Value;
					int iTimespanindex;
					dtNow = DateTime.UtcNow;
					int iCurrentUtcSeconds = (int)dtNow.TimeOfDay.TotalSeconds;
					// Seconds already spent in the current slot. For example, at 10:07:30 UTC with
					// 900-second slots, 36450 % 900 = 450.
					int iTimespanindexleftover = iCurrentUtcSeconds % iTime;
					// Rearms the timer for the next slot boundary, 450 seconds later in that
					// example. The finally block rearms it again to 15 minutes, and that later
					// Change replaces this one.
					m_Timer.Change(1000 * (iTime - iTimespanindexleftover), -1);
					dtNow = DateTime.UtcNow.Date;
					// Start of the first slot to hand out: the current slot's start plus
					// UseStartFrom whole slots. With 0 it is the slot running now; with 4 and
					// 900-second slots it is one hour later.
					DateTime dtT = dtNow.AddSeconds(iCurrentUtcSeconds - iTimespanindexleftover + iTime * (int)UseStartFrom.Value.Value);
					iTimespanindex = 0;
					// Fills one output per slot while the slot start lies inside [Schedules[i],
					// Schedules[i+1]). Entries are walked in list order, so they must be sorted by
					// ascending timestamp; a slot before the first entry leaves all outputs
					// unfilled here.
					for (int i = 0; i < m_Timetable.Schedules.Count - 1; i++)
					{
						// The index bound stops the fill when every TimeValues output has a value,
						// even if the timetable has more entries.
						while (iTimespanindex < TimeValues.Length &&
							m_Timetable.Schedules[i].Timestamp <= dtT && m_Timetable.Schedules[i + 1].Timestamp > dtT)
						{
							TimeValues[iTimespanindex].Value = m_Timetable.Schedules[i].Value;
							iTimespanindex++;
							dtT = dtT.AddSeconds(iTime);
						}
						if (iTimespanindex >= TimeValues.Length)
							break;
					}
					// The last entry has no successor, so it counts only for the one slot that
					// starts within one slot length after its timestamp.
					if (iTimespanindex < TimeValues.Length)
					{
						int i = m_Timetable.Schedules.Count - 1;
						if (m_Timetable.Schedules[i].Timestamp.AddSeconds(iTime) > dtT)
						{
							TimeValues[iTimespanindex].Value = m_Timetable.Schedules[i].Value;
							iTimespanindex++;
						}

					}
					// Slots past the end of the timetable are marked as not available, so no stale
					// value from an earlier run stays on the output.
					while (iTimespanindex < TimeValues.Length)
					{
						TimeValues[iTimespanindex].Value = NullReasons.NotAvailable;
						iTimespanindex++;
					}
				}
				return;
			}
			catch (Exception exc)
			{
				MsgMfc.SendCRException(this, exc);
			}
			finally
			{
				// Fallback reload every 15 minutes. It overrides the slot-boundary timer set
				// above, so outputs refresh at most every 15 minutes unless a file or parameter
				// change arms the timer earlier.
				m_Timer.Change(900000, -1);
				PortMonitorExit();
			}
		}

		/// <summary>
		/// Gets called when a connection value has changed
		/// </summary>
		/// <param name="connector">the changed connection</param>
		public override void ConnectorValueChanged(PortConnector connector)
		{
			PortMonitorEnter();
			try
			{
				base.ConnectorValueChanged(connector);
				if (FreigabeEuI && FunctionBlock != null && FunctionBlock.Schema.IsRunning)
				{
					if (connector.IsParameter)
					{
						// Any parameter other than slot length or start offset may select another
						// file, so a reload is forced; either way the outputs are recomputed after
						// one second.
						if (connector != ConnectorUseDeltaMinutes && connector != UseStartFrom)
							m_bTimeTableChanged = true;
						m_Timer.Change(1000, -1);
					}
				}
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

		void ConnectorFreigabeValueChanged(PortConnector connector)
		{
			PortMonitorEnter();
			try
			{
				if (!FreigabeEuI)
					return;
				if (!Current.Value.HasValue)
				{
					for (int i = 0; i < TimeValues.Length; i++)
					{
						TimeValues[i].Value = NullReasons.NotAvailable;
					}
				}
			}
			finally
			{
				PortMonitorExit();
			}
		}

		void ConnectorIsConnectedChanged(PortConnector connector)
		{
			PortMonitorEnter();
			try
			{
				long lSum = 0;

				Current.Value = lSum;
			}
			finally
			{
				PortMonitorExit();
			}
		}

		#region ISerializeMfc Members

		/// <summary>
		/// Serialize this
		/// </summary>
		/// <param name="serializer"></param>
		/// <param name="stream"></param>
		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			stream.WriteByte(m_bytVersion);
			base.Serialize(serializer, stream);
		}

		/// <summary>
		/// DeSerialize this
		/// </summary>
		/// <param name="serializer"></param>
		/// <param name="stream"></param>
		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			// ReadByte returns -1 at end of stream, which becomes 255 after the cast and is
			// rejected as an unknown version.
			byte bytVersion = (byte)stream.ReadByte();
			if (1 == bytVersion)
			{
				base.DeSerialize(serializer, stream);
			}
			else
				throw new NotSupportedException("Unknown Version " + bytVersion.ToString());
		}

		#endregion
	}
}
