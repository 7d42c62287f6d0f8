/*
 * Builds RS485 command frames into a shared send buffer, hands each exchange to a subclass
 * transfer step with retries, and checks replies by header, module number and additive checksum.
 * Port access and the send buffer are guarded by one lock object. SendAndReceive builds the frame
 * once, then repeats the subclass exchange up to RetriesUntilError times: the first attempt uses
 * the normal timeout and later ones the retry timeout. A "port busy" error sets a flag, so the
 * port is disposed after the call and a new one is created and opened before the next call.
 */
#region

using System;
using System.IO.Ports;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;

#endregion

namespace Lorralor.Assemble.Model.Communication
{
	public abstract class ConnectRS485Base
	{
		public abstract bool IsOpen { get; }
		public abstract void Open();
		public abstract void Close();
		/// <summary>
		/// Taken by Dispose, SetSerial and the public SendAndReceive, so port replacement cannot
		/// interleave with an exchange or with frame building in _sendBuffer.
		/// </summary>
		protected TraceLockObject LockObject = new TraceLockObject(nameof(ConnectRS485Base));
		/// <summary>
		/// Subclass exchange step; the public overload calls it once per attempt, after the frame
		/// is in _sendBuffer, and passes the timeout for that attempt.
		/// </summary>
		protected abstract ResultInfo SendAndReceive(object     sender, bool trace, byte[] recvBuffer, ushort recvLength, int iTimeout);
		private string           _portName;
		private bool             _trace;
		private SerialPort       _serialPortInstance;
		private DateTime         _lastSuccessFullCommand = DateTime.UtcNow;
		/// <summary>
		/// With the defaults, one or two failed attempts still count as success; three failed
		/// attempts return ComPortCommandError.
		/// </summary>
		public  static    int    RetriesUntilWarning     = 1;
		public  static    int    RetriesUntilError       = 3;
		protected         int    _receiveCounter         = 0;
		protected         int    _sendLength             = 0;
		protected         byte[] _buffer                 = new byte[1];
		/// <summary>
		/// Sized for the 10-byte header plus up to 512 payload bytes from the data overload of
		/// GetSendBuffer.
		/// </summary>
		protected         byte[] _sendBuffer             = new byte[522];
		protected ulong          CountCommands           = 0;
		protected ulong          CountErrors             = 0;
		protected         int    _baudRate               = 9600;
		/// <summary>
		/// Set when the port reports busy; checked before the next exchange to rebuild the port and
		/// after this one to dispose it.
		/// </summary>
		private           bool   needNewSerialport       = false;

		public string PortName
		{
			get => _portName;
			set => _portName = value;
		}

		public bool Trace
		{
			get => _trace;
			set => _trace = value;
		}

		protected virtual SerialPort _serialPort
		{
			get => this._serialPortInstance;
			set => this._serialPortInstance = value;
		}

		public bool HasSerial => _serialPort != null;

		/// <summary>
		/// The port reference is cleared even if disposing it throws, so HasSerial turns false.
		/// </summary>
		public virtual void Dispose()
		{
			MonitorExt.Enter(LockObject);
			try
			{
				this._serialPort?.Dispose();
			}
			finally
			{
				this._serialPort = null;
				MonitorExt.Exit(LockObject);
			}
		}

		/// <summary>
		/// Closes any previous port through GlobalsMfc.SafeClose but does not open the new one; the
		/// result is true whenever no exception escapes.
		/// </summary>
		public virtual bool SetSerial(string portname, SerialPort serialPort)
		{
			MonitorExt.Enter(LockObject);
			try
			{
				this._portName = portname;
				if (_serialPort != null)
				{
					GlobalsMfc.SafeClose(_serialPort, true);
					this._serialPort = null;
				}

				this._serialPort = serialPort;
			}
			finally
			{
				MonitorExt.Exit(LockObject);
			}

			return true;
		}

		/// <summary>
		/// Layout: 77, 0, 0, command, id, length/256, length%256, three checksum bytes (high to
		/// low), then the data from index 10. Example: id 1, command 2, data {5} gives checksum
		/// 77+0+1+2+1+5=86, so bytes 7–9 are 0,0,86 and _sendLength is 11.
		/// </summary>
		protected void GetSendBuffer(int id, int command, byte[] data)
		{
			int  i, Checksum;
			int lowIndex  = data.Length / 256;
			int highIndex = data.Length % 256;
			Checksum = 77 + lowIndex + highIndex + command + id;
			for (i = 0; i < data.Length; ++i)
			{
				_sendBuffer[10 + i] =  data[i];
				Checksum            += data[i];
			}

			int chk = Checksum / 65536;
			Checksum -= 65536 * chk;
			int chk1 = Checksum / 256;
			Checksum -= 256 * chk1;
            int chk2 = Checksum;
            _sendBuffer[0] = 77;
			_sendBuffer[1] = 0x00;
			_sendBuffer[2] = 0x00;
			_sendBuffer[3] = (byte) command;
			_sendBuffer[4] = (byte) id;
			_sendBuffer[5] = (byte) lowIndex;
			_sendBuffer[6] = (byte) highIndex;
			_sendBuffer[7] = (byte) chk;
			_sendBuffer[8] = (byte) chk1;

			_sendBuffer[9] = (byte) chk2;

			_sendLength    = 10 + data.Length;
		}

		/// <summary>
		/// Header-only 10-byte frame: byte 5 is zero, bytes 6–7 hold the length, and bytes 8–9 hold
		/// the checksum as two bytes. A sum of 65536 or more loses its top part in the byte cast.
		/// </summary>
		protected void GetSendBuffer(int id, int command, int length)
		{
			int lowIndex  = length / 256;
			int highIndex = length % 256;
			int CheckSum  = 77 + lowIndex + highIndex + command + id;
			int chk       = CheckSum / 256;
			int chk1      = CheckSum % 256;
			_sendBuffer[0] = 77;
			_sendBuffer[1] = 0x00;
			_sendBuffer[2] = 0x00;
			_sendBuffer[3] = (byte) command;
			_sendBuffer[4] = (byte) id;
			_sendBuffer[5] = 0x00;
			_sendBuffer[6] = (byte) lowIndex;
			_sendBuffer[7] = (byte) highIndex;
			_sendBuffer[8] = (byte) chk;
			_sendBuffer[9] = (byte) chk1;
			_sendLength    = 10;
		}

		/// <summary>
		/// Command 251 sends only the two bytes 77,251. Otherwise the layout is 77, module high,
		/// module low, command, p1, p2, the extra values, and a two-byte checksum, so the frame
		/// length is 8 plus the number of extra values. Example: module 3, command 10, p1 0, p2 1
		/// and no extras give checksum 91, frame 77,0,3,10,0,1,0,91.
		/// </summary>
		protected void GetSendBuffer(ulong modulnummer, int command, int p1, int p2, params int[] p)
		{
			if (command == 251)
			{
				this._sendBuffer[0] = 77;
				this._sendBuffer[1] = 251;
				_sendLength         = 2;
				return;
			}

			int i;
			int lowIndex  = (int) modulnummer / 256;
			int highIndex = (int) modulnummer % 256;
			int checkSum  = 77 + lowIndex + highIndex + command + p1 + p2;
			if (p != null)
			{
				if (p.Length > 0)
				{
					foreach (int intValue in p)
					{
						checkSum += intValue;
					}
				}
			}

			int chk  = checkSum   / 256;
			int chk1 = checkSum   % 256;
			_sendLength = 8       + p.Length;
			_sendBuffer[0] = 77;
			_sendBuffer[1] = (byte) lowIndex;
			_sendBuffer[2] = (byte) highIndex;
			_sendBuffer[3] = (byte) command;
			_sendBuffer[4] = (byte) p1;
			_sendBuffer[5] = (byte) p2;
			if (p != null)
			{
				if (p.Length > 0)
				{
					for (i = 0; i < p.Length; i++)
					{
						_sendBuffer[6 + i] = (byte) p[i];
					}
				}
			}

			_sendBuffer[_sendLength - 2] = (byte) chk;
			_sendBuffer[_sendLength - 1] = (byte) chk1;
		}

		/// <summary>
		/// Same as the overload above but without p1 and p2, so the extra values start at index 4
		/// and the frame length is 6 plus their count.
		/// </summary>
		protected void GetSendBuffer(ulong modulnummer, int command, params int[] p)
		{
			if (command == 251)
			{
				this._sendBuffer[0] = 77;
				this._sendBuffer[1] = 251;
				_sendLength         = 2;
				return;
			}

			int i;
			int lowIndex  = (int) modulnummer / 256;
			int highIndex = (int) modulnummer % 256;
			int checkSum  = 77 + lowIndex + highIndex + command;
			if (p != null)
			{
				if (p.Length > 0)
				{
					foreach (int intValue in p)
					{
						checkSum += intValue;
					}
				}
			}

			int chk  = checkSum   / 256;
			int chk1 = checkSum   % 256;
			_sendLength = 6       + p.Length;
			_sendBuffer[0] = 77;
			_sendBuffer[1] = (byte) lowIndex;
			_sendBuffer[2] = (byte) highIndex;
			_sendBuffer[3] = (byte) command;
			if (p != null)
			{
				if (p.Length > 0)
				{
					for (i = 0; i < p.Length; i++)
					{
						_sendBuffer[4 + i] = (byte) p[i];
					}
				}
			}

			_sendBuffer[_sendLength - 2] = (byte) chk;
			_sendBuffer[_sendLength - 1] = (byte) chk1;
		}

		/// <summary>
		/// A valid reply starts with 0x53,0x00 and has the module at byte 2, unless the module is
		/// 65535, which accepts any module. Byte 3 must not be 0x3F. The last two bytes, read high
		/// then low, must equal the sum of all earlier bytes.
		/// </summary>
		protected bool IsCorrectAnswer(byte[] answer, ulong modulnummer, ushort length)
		{
			if (answer[0] == 0x53 && answer[1] == 0x00)
			{
				if (answer[2] == modulnummer || modulnummer == 65535)
				{
					if (answer[3] != 0x3F)
					{
						if (GetAnswerCheckSum(answer, length) == answer[length - 2] * 256 + answer[length - 1])
						{
							return true;
						}

						return false;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// PIC replies carry 0xFF,0xFF instead of a module number, so no module is matched.
		/// </summary>
		protected bool IsCorrectAnswerPIC(byte[] answer, ushort length)
		{
			if (answer[0] == 0x53 && answer[1] == 0xFF && answer[2] == 0xFF)
			{
				if (answer[3] != 0x3F)
				{
					if (GetAnswerCheckSum(answer, length) == answer[length - 2] * 256 + answer[length - 1])
					{
						return true;
					}

					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Plain unreduced sum of all bytes except the last two; e.g. 0x53,0x00,0x01,0x10 with
		/// length 6 gives 100.
		/// </summary>
		protected int GetAnswerCheckSum(byte[] answer, ushort length)
		{
			int checksum = 0;
			int i;
			for (i = 0; i < length - 2; i++)
			{
				checksum += answer[i];
			}

			return checksum;
		}

		public DateTime LastSuccessFullCommand => _lastSuccessFullCommand;

		/// <summary>
		/// Counters are only reset while Trace is on; otherwise they keep growing.
		/// </summary>
		protected void CheckCommandCount(object sender)
		{
			if (Trace && CountCommands >= 100000)
			{
				MsgMfc.SendTraceMessage(sender, "Commands: " + CountCommands + ", Errors: " + CountErrors);
				CountCommands = CountErrors = 0;
			}
		}

		public ResultInfo SendAndReceive(object sender,      bool trace, ulong modulnummer, int code, int valueHigh, int valueLow, byte[] recvBuffer, ushort recvLength, int iTimeout,
		                                 int    iTimeoutRetry, params int[] values)
		{
			// Fails only when rebuilding a flagged port threw.
			if (!NewSerialportNeeded()) return new ResultInfo(new Exception("COM-Port nicht bereit"), "Comm SendAndReceive");
			MonitorExt.Enter(LockObject);
			// Built once before the loop, so every retry resends the same frame.
			GetSendBuffer(modulnummer, code, valueHigh, valueLow, values);
			try
			{
				int    errorCounter = 0;
				ResultInfo resultRead   = ResultInfo.OK;
				for (int i = 0; i < RetriesUntilError; ++i)
				{
					CheckCommandCount(sender);
					CountCommands++;
					if (i < 1)
						resultRead = SendAndReceive(sender, trace, recvBuffer, recvLength, iTimeout);
					else
						resultRead = SendAndReceive(sender, trace, recvBuffer, recvLength, iTimeoutRetry);
					// Stops retrying at once; the finally block then disposes the port.
					if (resultRead != null && resultRead.Exception != null && resultRead.Exception.Message.Contains("Port is currently busy."))
					{
						needNewSerialport = true;
						break;
					}

					// For code 65 the reply must carry valueLow as its module, and for code 250
					// module 1.
					if (code == 65) modulnummer = (ushort) valueLow;
					if (code == 250) modulnummer = 1;
					if (IsCorrectAnswer(recvBuffer, modulnummer, recvLength)) break;
					CountErrors++;
					errorCounter++;
					if (Trace | trace) MsgMfc.SendTraceMessage(sender, "ERROR E x " + errorCounter);
				}

				// Unless the threshold is reached, the last attempt's result is returned as is,
				// even if that attempt itself reported an error.
				if (errorCounter >= RetriesUntilWarning)
				{
					if (errorCounter < RetriesUntilError)
					{
						_lastSuccessFullCommand = DateTime.UtcNow;
					}
					else
					{
						resultRead = new ResultInfo(SystemMessageId.ComPortCommandError, new[] { "Befehl: " + code + ", Modulnummer: " + modulnummer }, true);
					}
				}
				else
				{
					_lastSuccessFullCommand = DateTime.UtcNow;
				}

				return resultRead;
			}
			catch (Exception x)
			{
				return new ResultInfo(x, "Fehler RS485-Protokoll-Sendeteil");
			}
			finally
			{
				// The lock is released before CheckConnectionRequired, whose Dispose call enters
				// it again.
				MonitorExt.Exit(LockObject);
				CheckConnectionRequired();
			}
		}

		/// <summary>
		/// Leaves needNewSerialport set, so the next call rebuilds the port.
		/// </summary>
		private void CheckConnectionRequired()
		{
			try
			{
				if (needNewSerialport)
				{
					Dispose();
				}
			}
			catch (Exception o)
			{
				LogMfc.Debug("Fehler Open: " + o.Message);
			}
		}

		/// <summary>
		/// Recreates the port with the stored name and baud rate and no parity. The flag is cleared
		/// only after Open succeeds, so a failing Open is retried on the next call.
		/// </summary>
		private bool NewSerialportNeeded()
		{
			try
			{
				if (needNewSerialport)
				{
					SetSerial(_portName, new SerialPort(_portName, _baudRate, Parity.None));
					if (!IsOpen)
					{
						this.Open();
						needNewSerialport = false;
					}

					return true;
				}

				return true;
			}
			catch (Exception o)
			{
				LogMfc.Debug("Fehler NewSerialportNeeded: " + _portName + ", " + _baudRate + ", " + o.Message);
				return false;
			}
		}
	}
}
