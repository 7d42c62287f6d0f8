namespace Lorralor.Assemble.Model.Communication.Torvonix
	{
	using System;
	using System.IO.Ports;
	using Lorralor.Assemble.Model.Common;
	using Lorralor.Assemble.Model.Compatibility;

	public class ConnectRS485 : ConnectRS485Base, IConnectRS485, IDisposable {

		#region members

		private Int32 _iSkipBufferPos = 0;      // Anzahl übersprungener Bytes
		private Boolean _bDoSkip = false;       // Überspringen aktiviert => bei 1. Folgebyte Skip aus
		protected Byte[] _skipBuffer = new Byte[522]; // receive Puffer

		#endregion

		#region constructors

		public ConnectRS485 () : base()
			{
			MonitorExt.Enter (LockObject);
			try {
				_serialPort = new SerialPort ();
				}
			finally {
				MonitorExt.Exit (LockObject);
				}
			}

		#endregion





		#region IConnectRS485 Members

		public override Boolean IsOpen
			{
			get
				{
				MonitorExt.Enter (LockObject);
				try {
					return _serialPort.IsOpen;
					}
				finally {
					MonitorExt.Exit (LockObject);
					}
				}
			}

		public override void Open ()
			{
			MonitorExt.Enter (LockObject);
			try {
				_serialPort.ReadTimeout = 50;
				_serialPort.Handshake = Handshake.None;
				_serialPort.Open ();
				}
			finally {
				MonitorExt.Exit (LockObject);
				}
			}

		public override void Close ()
			{
			MonitorExt.Enter (LockObject);
			try {
				GlobalsMfc.SafeClose (this._serialPort, false);
				}
			finally {
				MonitorExt.Exit (LockObject);
				}
			}

		public Boolean SetSerial (string portname, int baudRate)
			{
			this._baudRate = baudRate;
			return this.SetSerial (portname, new SerialPort (portname, baudRate, Parity.None));
			}
		#endregion



		/// <summary>
		/// Sendet diese Daten und empfängt aktuell <b>recvLength</b> ( in <b>recvBuffer</b>).
		/// </summary>
		protected override ResultInfo SendAndReceive (Object sender, Boolean trace, byte[] recvBuffer, UInt16 recvLength, Int32 iTimeout)
			{
			ResultInfo result = ResultInfo.OK;
			_buffer[0] = 0;
			_receiveCounter = 0;

			if (Trace | trace) {
				LogMfc.Debug ("send: " + _sendBuffer.ToDecimalString (_sendLength));
				}
			Boolean completed = false;
			MonitorExt.Enter (LockObject);
			try {
				ThreadManager.EnterRS485 ();
				try {
					_serialPort.DiscardOutBuffer ();
					_serialPort.DiscardInBuffer ();
					System.Threading.Thread.Sleep (7);
					_serialPort.BaseStream.Write (_sendBuffer, 0, _sendLength);
					_serialPort.BaseStream.Flush ();
					}
				catch (Exception exc) {
					result = new ResultInfo (exc, new string[] { "writeError" });
					return result;
					}

				System.Threading.Thread.Sleep (10);

				
				_iSkipBufferPos = 0;
				_bDoSkip = false;
				try {
					if (iTimeout < 50) {
						iTimeout = 50;
						}
					_serialPort.ReadTimeout = iTimeout;

					while (_receiveCounter < recvLength && _serialPort.BaseStream.Read (_buffer, 0, 1) != 0) {

						if (_receiveCounter == 0 && _buffer[0] != 0x53) {
							// Überspringe jetzt gelesene Bytes (gleich am Anfang)
							_skipBuffer[_iSkipBufferPos] = _buffer[0];
							if (_buffer[0] != 0) {
								_bDoSkip = true;
								}
							if (_bDoSkip) {
								_iSkipBufferPos++;
								}
							}
						else {
							recvBuffer[_receiveCounter] = _buffer[0];
							_receiveCounter++;
							} //else
						} //while (_receiveCounter < recvLength)

					result = finishOut (trace, iTimeout, result);
					completed = true;
					} //try
				catch (TimeoutException) {
					result = finishOut (trace, iTimeout, result);
					result = ResultInfo.Add (result, new ResultInfo (SystemMessageId.ComPortTimeout, new string[] { _serialPort.ReadTimeout.ToString (), "COM port" }));
					} // TimeoutException
				catch (Exception exc) {
					result = finishOut (trace, iTimeout, result);
					result = ResultInfo.Add (result, new ResultInfo (exc, "COM port"));
					return result;
					}

				try {
					if (_receiveCounter < recvLength) {
						result = ResultInfo.Add (result, new ResultInfo (SystemMessageId.ComPortCommandError, new string[] { "received:" + _receiveCounter.ToString() }, true));
					}

					_serialPort.DiscardInBuffer ();
				} catch (Exception) {
					return result;
				}
				}
			finally {
				ThreadManager.ExitRS485 ();
				MonitorExt.Exit (LockObject);
				}
			if (completed && (Trace | trace)) {
				LogMfc.Debug ("received: " + recvBuffer.ToDecimalString ());
				}
			if (Trace | trace) {
				LogMfc.Debug (result);
				}
			return result;
			}

		private ResultInfo finishOut (Boolean trace, Int32 iTimeout, ResultInfo result)
			{
			if (_bDoSkip) {
				Boolean valid = true;
				if (_iSkipBufferPos == _sendLength) {
					// Gleiche Länge, jetzt prüfen, ob wir übersprungen haben, was wir nicht überspringen wollten
					// Vergleich: übersprungene <-> zulässig
					for (int x = 0; x < _iSkipBufferPos; x++) {
						if (_skipBuffer[x] != _sendBuffer[x]) {
							valid = false;
							break;
							}
						} // for (int x = 0; x < _iSkipBufferPos; x++)
					}
				else {
					valid = false;
					} // if (_iSkipBufferPos == _sendLength)
				if (valid) {
					// Alle gleich, übersprungenen Bytes = nicht gültige Antwort
					if (Trace | trace) {
						LogMfc.Debug ("Skip/OK");
						}
					}
				else {
					result = ResultInfo.Add (result, new ResultInfo (SystemMessageId.ComPortByteSkipped, new string[] { _skipBuffer.ToDecimalString (_iSkipBufferPos) }));
					} // if (valid)
				} // if (_bDoSkip)
			return result;
			}
		}
	}
