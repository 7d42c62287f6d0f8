using System;
using System.Runtime.Serialization.Formatters.Binary;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Ports.Logic
{
	/// <summary>
	///UpDownCounter logic port
	/// </summary>
	/// <remarks>
	/// </remarks>
	public class UpDownCounterPortMfc : LogicPortBaseMfc, ISerializeMfc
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
			///0 start pause, 1 start count.
			/// </summary>
			Freigabe = 2,
			/// <remarks>
			/// Is always Input, not in list
			/// </remarks>
			CountValue = 11,
			/// <remarks>
			/// Is always Input/Output
			/// </remarks>
			Summary = 14,
			/// <remarks>
			/// Is Input always
			/// </remarks>
			StartValue = 16,
			/// <remarks>
			/// Is Input always
			/// </remarks>
			StopValue = 17,
			/// <remarks>
			/// Is always Input with Pulse
			/// </remarks>
			Reset = 19,
		}
		public PortConnector CountValue;
		public PortConnector Summary;
		public PortConnector StartValue;
		public PortConnector Reset;
		public PortConnector StopValue;
		bool bWaitingForPulseReset = false;
		DoubleN dNCurrent = NullReasons.DoesNotExists;
		DoubleN dNStartValue = NullReasons.DoesNotExists;
		byte m_bytVersion = 1;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fb"></param>
		/// <param name="iFBAddress"></param>
		public UpDownCounterPortMfc(FunctionBlockMfc fb, UInt16 iFBAddress)
			: base(fb, iFBAddress, PortTypes.UpDownCounter)
		{
			Current = new PortConnector(this, (Byte)Connectors.Current, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, Int32.MinValue, Int32.MaxValue));
			Current.Value = 0;
			Current.CanChangeLimits = false;
			Current.IsImportantForLogic = true;
			Summary = new PortConnector(this, (Byte)Connectors.Summary, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, Int32.MinValue, Int32.MaxValue));
			Summary.CanChangeLimits = false;
			Summary.Send2Flash = true;
			StartValue = new PortConnector(this, (Byte)Connectors.StartValue, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, 0, Int32.MaxValue));
			StartValue.CanChangeLimits = false;
			StartValue.Value = 0;
			StartValue.Send2Flash = true;
			StartValue.IsImportantForLogic = true;
			CountValue = new PortConnector(this, (Byte)Connectors.CountValue, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, Int32.MinValue, Int32.MaxValue));
			CountValue.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
			CountValue.Value = 1;
			CountValue.Send2Flash = true;
			CountValue.IsImportantForLogic = true;
			Reset = new PortConnector(this, (Byte)Connectors.Reset, false, false, PortConnectorValueTypes.Boolean);
			Reset.CanChangeLimits = false;
			Reset.Value = Reset.Min;
			StopValue = new PortConnector(this, (Byte)Connectors.StopValue, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 3, Int32.MinValue, Int32.MaxValue));
			StopValue.CanChangeLimits = false;
			StopValue.Value = NullReasons.DoesNotExists;
			StopValue.Send2Flash = true;

			ConnectorList.Add(StartValue);
			ConnectorList.Add(StopValue);
			ConnectorList.Add(CountValue);
			ConnectorList.Add(Current);
			ConnectorList.Add(Summary);
			ConnectorList.Add(Reset);
		}
		/// <summary>
		/// when pulse is started and on schema start
		/// </summary>
		public override void SchemaStarted()
		{
			base.SchemaStarted();
			dNCurrent = NullReasons.DoesNotExists;
			// Summary keeps its value across restarts and is seeded from StartValue only when it
			// is empty.
			dNStartValue = StartValue.Value;
			if (!Summary.Value.HasValue)
				if (StartValue.Value.HasValue)
					Summary.Value = StartValue.Value;
		}
		/// <summary>
		/// Called when pulse is stoped and on schema stop
		/// </summary>
		public override void SchemaStopping()
		{
			base.SchemaStopping();
			dNCurrent = NullReasons.DoesNotExists;
		}
		/// <summary>
		/// Dispose everything
		/// </summary>
		public override void Dispose()
		{
			DisposeConnector(ref CountValue);
			DisposeConnector(ref Summary);
			DisposeConnector(ref StartValue);
			DisposeConnector(ref Reset);
			base.Dispose();
		}

		/// <summary>
		/// restores default values
		/// </summary>
		/// <param name="complete">if true restores also fixed limit values (Reset without deleted flag) </param>
		public override void ResetValues(Boolean complete)
		{
			if (complete)
			{
				base.ResetValues(complete);
				ResetSummary();
			}
			else
			{
				if (Trace)
					MsgMfc.SendMessage(this, SystemMessageId.ResetOutput);
				if (FreigabeExt)
				{
					dNCurrent = NullReasons.DoesNotExists;
					dNStartValue = NullReasons.DoesNotExists;
					for (int i = 0; i < ConnectorList.Count; i++)
					{
						PortConnectorEntry pce = ConnectorList.Get(i);
						// ID 14 is Summary; it keeps its count through a partial reset.
						if (pce.Connector.IsDynamicValue && pce.Connector.ConID != 14)  //Summary output don't reset
							pce.Connector.Value = NullReasons.DoesNotExists;
					}
				}
			}
		}
		void ResetSummary()
		{
			if (Trace)
				MsgMfc.SendTraceMessage(this, "reset Summary");
			if (StartValue.Value.HasValue)
				Summary.Value = StartValue.Value;
			else
				Summary.Value = NullReasons.DoesNotExists;
		}

		/// <summary>
		/// when property Freigabe has changed
		/// </summary>
		public override void OnFreigabeChanged()
		{
			PortMonitorEnter();
			try
			{
				bool freiV = FreigabeEuI;
			}
			finally
			{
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
				if (connector == Current)
				{
					ValueChanged(connector);
				}
				else if (connector == StartValue)
				{
					// A new start value overwrites Summary only when both the old and the new
					// start value exist. The first valued start value is just recorded.
					if (StartValue.Value.HasValue && dNStartValue.HasValue)
					{
						if ((Double)StartValue.Value.Value != dNStartValue)
						{
							dNStartValue = (Double)StartValue.Value.Value;
							Summary.Value = StartValue.Value;
						}
					}
					else
						dNStartValue = StartValue.Value;
				}
				else if (connector == Reset)
				{
					// Reset acts on the rising value at Max only once; further Max values are
					// ignored until a count clears the flag.
					if (bWaitingForPulseReset == false && connector.Value == connector.Max)
					{
						ResetSummary();
						bWaitingForPulseReset = true;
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

		void ValueChanged(PortConnector connector)
		{
			if (Trace)
				MsgMfc.SendTraceMessage(this, "Current.Value=" + Current.Value.ToString() + " dNCurrent=" + dNCurrent.ToString() + " Count=" + CountValue.Value.ToString()+ " StartValue=" + StartValue.Value.ToString()+ " Summary=" + Summary.Value.ToString());
			// Only a change between two valued inputs counts. The first value after start or stop
			// just sets the reference, because dNCurrent was cleared there.
			if (Current.Value.HasValue && dNCurrent.HasValue)
			{
				if (Current.Value.Value != dNCurrent.Value && FreigabeEuI)
				{
					//do we have a CountValue value
					if (CountValue.Value.HasValue)
					{
						//Reset was delivered
						bWaitingForPulseReset = false;
						if (!Summary.Value.HasValue)
						{
							if (StartValue.Value.HasValue)
								Summary.Value = StartValue.Value;
							else
								Summary.Value = 0;
						}
						// Adds one step per change of Current. Summary starts from StartValue, or
						// 0 if there is none, when it is still empty.
						Double d = Summary.Value.Value + CountValue.Value.Value;
						if (!Double.IsNaN(d))
						{
							// The stop value clamps in the direction of the step. Counting up
							// stops at StopValue and counting down stops at StopValue as a floor.
							// A step of 0 leaves Summary unchanged whenever a stop value is set.
							if (StopValue.Value.HasValue)
							{
								//wbei pos count
								if (CountValue.Value.Value > 0 &&
									d <= StopValue.Value.Value)
									Summary.Value = d;
								else
									//wbei pos count
									if (CountValue.Value.Value > 0 &&
										d > StopValue.Value.Value)
										Summary.Value = StopValue.Value.Value;
									else
										//wbei neg count
										if (CountValue.Value.Value < 0 &&
											d >= StopValue.Value.Value)
											Summary.Value = d;
										else
											//wbei neg count
											if (CountValue.Value.Value < 0 &&
												d < StopValue.Value.Value)
												Summary.Value = StopValue.Value.Value;
							}
							else
								Summary.Value = d;
						}
						if (Trace)
							MsgMfc.SendTraceMessage(this, "Summary=" + Summary.Value.ToString() + " d=" + d.ToString());
					}
				}
			}
			// The reference is updated even when no step is taken, so a change made while Freigabe
			// was off does not count later.
			dNCurrent = Current.Value;
		}
		#region ISerializeMfc Members

		/// <summary>
		/// Serialize this
		/// </summary>
		/// <param name="serializer"></param>
		/// <param name="stream"></param>
		public void Serialize(SerializeMfc serializer, System.IO.Stream stream)
		{
			stream.WriteByte(m_bytVersion);
			base.Serialize(serializer, stream);
		}

		/// <summary>
		/// DeSerialize this
		/// </summary>
		/// <param name="serializer"></param>
		/// <param name="stream"></param>
		public void DeSerialize(SerializeMfc serializer, System.IO.Stream stream)
		{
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
