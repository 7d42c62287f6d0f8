/*
 * Wraps a SerialPort whose settings are fixed at construction and offers byte-level reads, writes
 * and frame synchronisation over its BaseStream. Opening and closing share one lock object, and
 * Connect always closes before reopening. Most failures increment _errors, log and close the port;
 * writes, the sync waits and DiscardBuffer reopen it on their next call when it is closed. Read
 * timeouts are overridden per call and restored in finally blocks. syncOk tracks whether the last
 * sync wait found its bytes.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication
{
	public class SerialPortProtocolConnector : IProtocolConnector, IPackageReader
	{
		private bool _bTrace = false;

		private CommunicationInterface _connectInfo;

		private SerialPort _port = null;

		private string _sComPortName;

		private int _baudrate;

		private Parity _parity;

		private StopBits _stopbits;

		private int _databits;

		protected int _errors = 0;

		private TraceLockObject lockObject = new TraceLockObject("ComPortProtocolLock");

		/// <summary>
		/// Set true after a successful sync wait and after unexpected exceptions in one, false
		/// after timeouts; Wait4Sync clears it on entry.
		/// </summary>
		private bool syncOk;

		public bool Trace
		{
			get
			{
				return _bTrace;
			}
			set
			{
				_bTrace = value;
			}
		}

		public CommunicationInterface ConnectInfo
		{
			get
			{
				return _connectInfo;
			}
			set
			{
				_connectInfo = value;
			}
		}

		public string ComPortName => _sComPortName;

		public SerialPortProtocolConnector(string comPort, int baudrate, Parity parity, StopBits stopbits)
			: this(comPort, baudrate, parity, stopbits, 8)
		{
		}

		public SerialPortProtocolConnector(string comPort, int baudrate, Parity parity, StopBits stopbits, int databits)
		{
			_sComPortName = comPort;
			_baudrate = baudrate;
			_parity = parity;
			_stopbits = stopbits;
			_databits = databits;
			LogMfc.Debug("SerialPortProtocolConnector(" + ComPortName + ", " + _baudrate.ToString() + ", " + _parity.ToString() + ", " + _stopbits.ToString() + ")");
			// The port is only created here; Connect opens it.
			_port = new SerialPort(ComPortName, _baudrate, _parity, _databits, _stopbits);
		}

		internal SerialPort GetPort()
		{
			return _port;
		}

		public bool IsOpen()
		{
			if (_port == null)
			{
				return false;
			}
			return _port.IsOpen;
		}

		public ResultInfo Connect()
		{
			return OpenWithExceptions();
		}

		public void Disconnect()
		{
			CloseWithExceptions();
		}

		private void CloseWithExceptions()
		{
			// Both a successful close and a failed close are followed by a 100 ms pause before the
			// lock is released.
			MonitorExt.Enter(lockObject);
			try
			{
				if (IsOpen())
				{
					GlobalsMfc.SafeClose(_port);
					Thread.Sleep(100);
				}
			}
			catch (Exception arg)
			{
				LogMfc.DebugExc("Error closing " + _errors, arg);
				Thread.Sleep(100);
			}
			finally
			{
				MonitorExt.Exit(lockObject);
			}
		}

		private ResultInfo OpenWithExceptions()
		{
			// Closing first means Connect on an already open port reopens it.
			CloseWithExceptions();
			MonitorExt.Enter(lockObject);
			try
			{
				_port.Open();
				// The error counter restarts from zero after every successful open.
				_errors = 0;
				return ResultInfo.OK;
			}
			catch (Exception arg)
			{
				_errors++;
				LogMfc.DebugExc("Error connecting port to " + ComPortName + " " + _errors, arg);
				// The failed-open result is built with stop set; callers that reopen lazily check
				// MustStop on it and give up.
				return new ResultInfo(arg, SystemMessageId.ComPortMissing, new string[1] { "SerialPortProtocolLoopback" }, stop: true);
			}
			finally
			{
				MonitorExt.Exit(lockObject);
			}
		}

		/// <summary>
		/// A return of -1 from the stream is handled like a timeout: the error is counted, the port
		/// is closed and TimeoutException is thrown, which the sync waits catch.
		/// </summary>
		public byte ReadByte()
		{
			if (!IsOpen())
			{
				throw new TimeoutException("Port not initialized");
			}
			int num = _port.BaseStream.ReadByte();
			if (num == -1)
			{
				_errors++;
				if (Trace)
				{
					LogMfc.Debug("Read Byte timeout");
				}
				CloseWithExceptions();
				throw new TimeoutException("Did not read one Byte");
			}
			if (Trace)
			{
				LogMfc.Debug("Byte read " + num.ToString("X02"));
			}
			return (byte)num;
		}

		public bool ReadBytes(byte[] data, int inPos, int byte2Read, int timeout)
		{
			if (!IsOpen())
			{
				return false;
			}
			int readTimeout = _port.ReadTimeout;
			try
			{
				_port.ReadTimeout = timeout;
				// Read may return fewer bytes than asked; the loop fetches the rest one at a time,
				// e.g. asked 8, got 5, it reads 3 more into data[inPos+5] to data[inPos+7], each
				// under the temporary timeout.
				int num = _port.BaseStream.Read(data, inPos, byte2Read);
				if (Trace)
				{
					LogMfc.TraceBytes(data, inPos, num, "Reading " + byte2Read + " bytes with timeout of " + timeout);
				}
				// A TimeoutException from any byte makes the method return false without counting
				// another error.
				for (; num < byte2Read; num++)
				{
					data[num + inPos] = ReadByte();
				}
				return true;
			}
			catch (TimeoutException)
			{
			}
			catch (Exception arg)
			{
				_errors++;
				LogMfc.DebugExc("Error ReadBytes " + _errors, arg);
				CloseWithExceptions();
			}
			finally
			{
				_port.ReadTimeout = readTimeout;
			}
			return false;
		}

		/// <summary>
		/// Starts a read with BeginRead and returns null when the port is closed or BeginRead
		/// throws; the caller finishes it with EndRead.
		/// </summary>
		public IAsyncResult ReadBytesAsync(byte[] data, int inPos, int byte2Read, int timeout, AsyncCallback callback)
		{
			if (!IsOpen())
			{
				return null;
			}
			int readTimeout = _port.ReadTimeout;
			try
			{
				_port.ReadTimeout = timeout;
				return _port.BaseStream.BeginRead(data, inPos, byte2Read, callback, null);
			}
			catch (Exception arg)
			{
				_errors++;
				LogMfc.DebugExc("Error ReadBytesAsync " + _errors, arg);
				CloseWithExceptions();
			}
			finally
			{
				_port.ReadTimeout = readTimeout;
			}
			return null;
		}

		public int EndRead(IAsyncResult result)
		{
			// Passes straight to the stream, so the port must still exist and the result must come
			// from ReadBytesAsync.
			return _port.BaseStream.EndRead(result);
		}

		public bool WriteBytes(byte[] data)
		{
			if (Trace)
			{
				LogMfc.TraceBytes(data, "Write " + data.Length);
			}
			// A timeout of -1 equals SerialPort.InfiniteTimeout, so these writes wait without
			// limit.
			return WriteBytesWithTimeout(data, data.Length, -1);
		}

		public bool WriteBytes(byte[] data, int len)
		{
			return WriteBytesWithTimeout(data, len, -1);
		}

		public bool WriteTimed(byte[] data, int timeout)
		{
			return WriteBytesWithTimeout(data, data.Length, timeout);
		}

		private bool WriteBytesWithTimeout(byte[] data, int length, int timeout)
		{
			try
			{
				// A closed port is reopened here; the write is abandoned only when that open asks
				// to stop.
				if (!IsOpen() && OpenWithExceptions().MustStop)
				{
					return false;
				}
				_port.WriteTimeout = timeout;
				_port.BaseStream.Write(data, 0, length);
				_port.BaseStream.Flush();
				return true;
			}
			catch (Exception arg)
			{
				_errors++;
				LogMfc.DebugExc("Error WriteBytesWithTimeout " + _errors, arg);
				CloseWithExceptions();
				return false;
			}
		}

		/// <summary>
		/// Compares only prefix.Length bytes, so testdata must be at least that long; returns true
		/// at the first mismatch.
		/// </summary>
		private static bool DiffBytes(byte[] prefix, byte[] testdata)
		{
			for (int i = 0; i < prefix.Length; i++)
			{
				if (prefix[i] != testdata[i])
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps a window as long as prefix: it fills every slot with fresh bytes, then while the
		/// window differs from prefix shifts it left and reads a new byte into the last slot,
		/// returning true once they match.
		/// </summary>
		public bool Wait4Sync(byte[] prefix, int timeout)
		{
			long ticks = DateTime.Now.Ticks;
			if (syncOk)
			{
				syncOk = false;
				if (Trace)
				{
					LogMfc.Debug("Lost sync due to timeout " + timeout);
				}
			}
			byte[] array = new byte[prefix.Length];
			int i = 0;
			if (!IsOpen() && OpenWithExceptions().MustStop)
			{
				Thread.Sleep(timeout);
				return false;
			}
			int readTimeout = _port.ReadTimeout;
			_port.ReadTimeout = timeout;
			try
			{
				for (; i < array.Length; i++)
				{
					array[i] = ReadByte();
				}
				while (DiffBytes(array, prefix))
				{
					ArrayExt.ShiftLeft(array, i);
					array[i - 1] = ReadByte();
				}
				syncOk = true;
				return true;
			}
			catch (TimeoutException)
			{
				syncOk = false;
				// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds; with timeout
				// 500 and 320 ms elapsed it sleeps the remaining 180 ms.
				int num = (int)((DateTime.Now.Ticks - ticks) / 10000L);
				num = timeout - num;
				if (num > 0)
				{
					if (Trace)
					{
						LogMfc.Debug("Waiting extra time " + num + " ms before trying a new sync frame");
					}
					Thread.Sleep(num);
				}
				return false;
			}
			catch (Exception arg)
			{
				syncOk = true;
				_errors++;
				LogMfc.DebugExc("Error Wait4Sync " + _errors, arg);
				CloseWithExceptions();
			}
			finally
			{
				_port.ReadTimeout = readTimeout;
			}
			if (Trace)
			{
				LogMfc.Debug("Thread pooling cycle cutted to " + timeout);
			}
			// After an unexpected error the full timeout is slept before returning false.
			Thread.Sleep(timeout);
			return false;
		}

		/// <summary>
		/// Reads bytes until one equals any entry of sync and returns it; timeouts and errors
		/// return 0, so callers cannot tell a sync byte of 0 from failure.
		/// </summary>
		public byte Wait4Any(byte[] sync, int timeout)
		{
			if (syncOk && Trace)
			{
				// This message goes to the console, not the log, and syncOk is left as it is.
				Console.WriteLine("Lost sync due to timeout " + timeout);
			}
			if (!IsOpen() && OpenWithExceptions().MustStop)
			{
				Thread.Sleep(timeout);
				return 0;
			}
			int readTimeout = _port.ReadTimeout;
			_port.ReadTimeout = timeout;
			try
			{
				while (true)
				{
					byte b = ReadByte();
					for (int i = 0; i < sync.Length; i++)
					{
						if (sync[i] == b)
						{
							syncOk = true;
							return b;
						}
					}
				}
			}
			catch (TimeoutException ex)
			{
				syncOk = false;
				Thread.Sleep(timeout);
				if (Trace)
				{
					LogMfc.Debug("Wait4Any catched " + ex.Message);
				}
				return 0;
			}
			catch (Exception arg)
			{
				syncOk = true;
				_errors++;
				LogMfc.DebugExc("Error Wait4Any " + _errors, arg);
				CloseWithExceptions();
			}
			finally
			{
				_port.ReadTimeout = readTimeout;
			}
			Thread.Sleep(timeout);
			return 0;
		}

		public bool DiscardBuffer()
		{
			try
			{
				if (Trace)
				{
					LogMfc.Debug("Discarding buffers");
				}
				if (!IsOpen() && OpenWithExceptions().MustStop)
				{
					return false;
				}
				// Drops the driver buffers, then drains anything still arriving with a 1 ms read
				// timeout until the stream returns -1 or times out.
				_port.DiscardInBuffer();
				_port.DiscardOutBuffer();
				_port.BaseStream.Flush();
				int readTimeout = _port.ReadTimeout;
				try
				{
					_port.ReadTimeout = 1;
					int num = _port.BaseStream.ReadByte();
					while (num != -1)
					{
						if (Trace)
						{
							LogMfc.Debug("Discarding byte of input buffer " + num.ToString("X02"));
						}
						num = _port.BaseStream.ReadByte();
					}
				}
				catch (TimeoutException)
				{
				}
				finally
				{
					_port.ReadTimeout = readTimeout;
				}
				return true;
			}
			catch (Exception arg)
			{
				_errors++;
				LogMfc.DebugExc("Error DiscardBuffer " + _errors, arg);
				CloseWithExceptions();
			}
			return false;
		}
	}
}
