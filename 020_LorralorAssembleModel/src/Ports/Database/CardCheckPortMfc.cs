/*
 * A database port gathers a card number, a device id and a check type from its connectors into a
 * CardCheckPortData object, which it hands to the base class through DataObject. It also drives a
 * stop-session output with a timer. ConnectorValueChanged copies connector values into that
 * object. It then sends the change to the base handler for the trigger or a non-empty card number,
 * and to DoPortBaseConnectorValueChanged otherwise. The timer starts when the schema starts and
 * restarts when the stop-session output goes above zero. Once the default-value number of seconds
 * has passed, it sets that output back to 0, but only while FreigabeEuI holds. Work on shared port
 * state runs between PortMonitorEnter and PortMonitorExit.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
	public class CardCheckPortMfc : DatabasePortBaseMfc, ISerializeMfc, IDisposable
	{
		/// <summary>
		/// Filled in by ConnectorValueChanged and exposed to the base class through DataObject.
		/// </summary>
		private CardCheckPortData _data = new CardCheckPortData();

		private PortConnector _defaultValue;

		private PortConnector _resultCardNr;

		private PortConnector _validationStopSession;

		private PortConnector _deviceId;

		private PortConnector _typeCheck;

		private TimerMfc _defaultValueTimer;

		/// <summary>
		/// Version of this port's own wrapper, separate from the version that _data writes.
		/// </summary>
		private readonly byte _serializeVersion = 1;

		protected override ISerializeMfc DataObject => _data;

		protected override ConfigProperties ConfigProperty => ConfigProperties.CardCheck;

		public CardCheckPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
			: base(fb, iFBAddress, PortTypes.CardCheck)
		{
			Current = new PortConnector(this, 1, bIsInput: false, bIsOutput: true, PortConnectorValueTypes.EquiState);
			// Its value is the timer delay in seconds, limited to 0 to 9000, and the limits are
			// locked by CanChangeLimits.
			_defaultValue = new PortConnector(this, 13, bIsInput: false, bIsOutput: false, new PortConnectorValues(PortConnectorValueTypes.mu16Value, 2, 0.0, 9000.0));
			_defaultValue.Send2Flash = true;
			_defaultValue.CanChangeLimits = false;
			_resultCardNr = new PortConnector(this, 14, bIsInput: true, bIsOutput: false, PortConnectorValueTypes.Int32Value);
			_validationStopSession = new PortConnector(this, 15, bIsInput: false, bIsOutput: true, PortConnectorValueTypes.EquiState);
			// The range of -1 to 32767 keeps the short cast in ConnectorValueChanged in range; -1
			// is also the value used when no device id is set.
			_deviceId = new PortConnector(this, 16, bIsInput: false, bIsOutput: false, new PortConnectorValues(PortConnectorValueTypes.mu16Value, 0, -1.0, 32767.0));
			_deviceId.Send2Flash = true;
			// The range of 0 to 3 fits the byte cast into CheckType.
			_typeCheck = new PortConnector(this, 17, bIsInput: false, bIsOutput: false, new PortConnectorValues(PortConnectorValueTypes.mu16Value, 0, 0.0, 3.0));
			_typeCheck.Send2Flash = true;
			// The initial timer interval is the default value in seconds when it is above zero,
			// otherwise 1 second; e.g. 5 gives 5000 ms.
			int num = 1;
			if (_defaultValue.Value.HasValueGT0)
			{
				num = (int)_defaultValue.Value.Value;
			}
			// The callback takes the port monitor and clears the stop-session output if the delay
			// is still set and FreigabeEuI holds. It then stops the timer; only SchemaStarted or
			// ResetDefaultValueTimer start it again.
			_defaultValueTimer = new TimerMfc(delegate
			{
				PortMonitorEnter();
				try
				{
					if (_defaultValue.Value.HasValueGT0 && FreigabeEuI)
					{
						_validationStopSession.Value = 0.0;
					}
					_defaultValueTimer.Stop();
				}
				finally
				{
					PortMonitorExit();
				}
			}, null, num * 1000);
			base.ConnectorList.Add(_defaultValue);
			base.ConnectorList.Add(_resultCardNr);
			base.ConnectorList.Add(_validationStopSession);
			base.ConnectorList.Add(_deviceId);
			// Schemas below version 27 do not get the type-check connector registered, but the
			// object still exists and ConnectorValueChanged still reads it.
			if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 27)
			{
				base.ConnectorList.Add(_typeCheck);
			}
		}

		public override void OnInitializePort()
		{
			base.OnInitializePort();
			_validationStopSession.Value = 0.0;
		}

		public override void SchemaStarted()
		{
			base.SchemaStarted();
			if (_defaultValue.Value.HasValueGT0 && FreigabeEuI)
			{
				// The delay is converted from seconds to milliseconds, e.g. 2.5 becomes 2500 ms.
				_defaultValueTimer.StartMs((long)(_defaultValue.Value.Value * 1000.0));
			}
		}

		public override void SchemaStopping()
		{
			base.SchemaStopping();
			// Stopping the timer here keeps its callback from clearing the output after the schema
			// has stopped.
			_defaultValueTimer.Stop();
		}

		public override void ConnectorValueChanged(PortConnector connector)
		{
			PortMonitorEnter();
			try
			{
				// A change on Current skips refreshing _data and goes straight to the dispatch
				// below.
				if (connector != Current)
				{
					if (_resultCardNr.Value.HasValue)
					{
						_data.CardNumber = _resultCardNr.Value.ToString();
					}
					else
					{
						// An empty string rather than null keeps the trace line's ToString call
						// from failing.
						_data.CardNumber = string.Empty;
					}
					if (_deviceId.Value.HasValue)
					{
						_data.DeviceId = (short)_deviceId.Value.Value;
					}
					else
					{
						_data.DeviceId = -1;
					}
					if (_typeCheck.Value.HasValue)
					{
						_data.CheckType = (byte)_typeCheck.Value.Value;
					}
					else
					{
						_data.CheckType = 0;
					}
					// The timer restarts only when the stop-session or default-value connector
					// changes while the stop-session output is above zero.
					if (connector == _validationStopSession || connector == _defaultValue)
					{
						if (_validationStopSession.Value.HasValueGT0)
						{
							ResetDefaultValueTimer();
						}
					}
					if (base.Trace)
					{
						LogMfc.Debug("CardCheckPort.CVC: " + _data.CardNumber.ToString() + " " + _data.DeviceId.ToString());
					}
				}
				// Because && binds before ||, the trigger always reaches the base handler. A
				// card-number change reaches it only when it has a value with non-empty text.
				if (connector == base.Trigger || connector == _resultCardNr && _resultCardNr.Value.HasValue && !string.IsNullOrEmpty(_resultCardNr.Value.ToString()))
				{
					base.ConnectorValueChanged(connector);
				}
				else
				{
					DoPortBaseConnectorValueChanged(connector);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are reported through MsgMfc and not rethrown; the finally block still
				// releases the monitor.
				MsgMfc.SendCVCException(connector, ex);
			}
			finally
			{
				PortMonitorExit();
			}
		}

		/// <summary>
		/// Restarts the countdown from zero. If the delay is not above zero or FreigabeEuI is
		/// false, this only stops the timer. Failures are reported against Current.
		/// </summary>
		internal void ResetDefaultValueTimer()
		{
			try
			{
				_defaultValueTimer.Stop();
				if (_defaultValue.Value.HasValueGT0 && FreigabeEuI)
				{
					_defaultValueTimer.StartMs((long)(_defaultValue.Value.Value * 1000.0));
				}
			}
			catch (Exception ex)
			{
				MsgMfc.SendCVCException(Current, ex);
			}
		}

		public override void Dispose()
		{
			// The timer is stopped and disposed before the connectors are disposed and the base is
			// cleaned up.
			_defaultValueTimer.Stop();
			_defaultValueTimer.Dispose();
			DisposeConnector(ref _defaultValue);
			DisposeConnector(ref _resultCardNr);
			DisposeConnector(ref _validationStopSession);
			DisposeConnector(ref _deviceId);
			DisposeConnector(ref _typeCheck);
			base.Dispose();
		}

		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			// Writes this wrapper's version byte, then lets the base class write the rest.
			stream.WriteByte(_serializeVersion);
			base.Serialize(serializer, stream);
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			// Only wrapper version 1 is accepted; the base class reads whatever follows.
			byte b = (byte)stream.ReadByte();
			if (b == 1)
			{
				base.DeSerialize(serializer, stream);
				return;
			}
			throw new NotSupportedException("DeSerialize: SerializeVersion is not supported: " + b);
		}
	}
}
