/*
 * Runs the same protocol over a serial port. ClientConnect reopens ComPort at 115200 baud, with no
 * handshake and 10000 ms timeouts, then sends the version request. Sends are encrypted, given a
 * prefix by ApplicationLayerTransmitionControl.AddPrefix and written in one call. Each
 * ClientReceive reads one frame and passes its payload to ProcessData. An IOException while
 * sending counts as a remote disconnect.
 */
using System;
using System.IO;
using System.IO.Ports;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Communication.Network.Client;

namespace Lorralor.Assemble.Model.Communication
{
	public class CommClientVMUSB : CommClientQuaveTix, IDisposable
	{
		public CommClientVMUSB(byte missingByte, byte missingBytePos) 
			: base(missingByte, missingBytePos)
		{
		}

		private string _mComPort;

		/// <summary>
		/// Starts as an unopened port that the first ClientConnect closes and replaces; it is null
		/// after a disconnect or Dispose.
		/// </summary>
		private SerialPort mSerialPort = new SerialPort();

		public string ComPort
		{
			get => _mComPort;
			set => _mComPort = value;
		}

		protected override void ClientConnect()
		{
			try
			{
				if (mSerialPort != null)
				{
					GlobalsMfc.SafeClose(mSerialPort, true);
					mSerialPort = null;
				}

				mSerialPort = new SerialPort(ComPort) { ReadTimeout = 10000, WriteTimeout = 10000 };
				mSerialPort.Handshake = Handshake.None;
				mSerialPort.BaudRate = 115200;
				mSerialPort.Open();
				RequestCommunicationVersion();
			}
			catch (Exception)
			{
				// A failure while opening the port or sending the version request closes the port
				// and raises OnDisconnected; the exception is neither logged nor rethrown.
				ClientDisconnect();
			}
		}

		protected override void ClientDisconnect()
		{
			if (mSerialPort != null)
			{
				GlobalsMfc.SafeClose(mSerialPort, true);
				mSerialPort = null;
				// OnDisconnected is raised only when a port was present, so a second call does
				// nothing.
				OnDisconnected();
			}
		}

		protected override bool ClientSendData(MessageType type, byte[] data, int length)
		{
			var send = false;
			try
			{
				if (Trace)
				{
					LogMfc.Debug("Trying to send data" + type);
				}

				var encryptedData = EncryptDataToSend(type, data, length);
				var txdata = ApplicationLayerTransmitionControl.AddPrefix(encryptedData);
				mSerialPort.Write(txdata, 0, txdata.Length);
				send = true;
			}
			catch (IOException ioEx)
			{
				LogMfc.Debug(
					"Error sending data" + type.ToString() + Environment.NewLine + " msg : " +
					ioEx.Message);
				OnRemoteSideDisconnected();
				return false;
			}
			catch (Exception ex)
			{
				LogMfc.Debug(
					"Error sending data" + type.ToString() + Environment.NewLine + " msg : " +
					ex.Message);
				return false;
			}

			return send;
		}

		protected override bool ClientReceive()
		{
			try
			{
				var blockBuff = new byte[1];
				ReadAll(blockBuff, blockBuff.Length);
				byte[] rxtemp;
				// Frame layout: a count byte, then that many bytes holding the payload size, then
				// the payload. For example, a first byte of 2 means two size bytes follow, and
				// ConvertByteArrayToInt turns them into the payload length. A count or size of 0
				// reads nothing more and still returns true.
				var rxLength = blockBuff[0];
				if (rxLength > 0)
				{
					rxtemp = new byte[rxLength];
					ReadAll(rxtemp, rxtemp.Length);
					var size = rxtemp.ConvertByteArrayToInt();
					if (size > 0)
					{
						var rxbuffKayName = ReadBlock(size);
						ProcessData(rxbuffKayName);
					}
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				if (mSerialPort != null)
				{
					if (mSerialPort.IsOpen)
					{
						// The input buffer is discarded after every frame, whether it succeeded or
						// not, so bytes that arrived past the frame are lost.
						mSerialPort.DiscardInBuffer();
					}
				}
			}
		}

		private void ReadAll(byte[] result, int length)
		{
			var len = 0;
			while (len < length)
			{
				// SerialPort.Read may return fewer bytes than requested, so the loop continues
				// until the buffer is full.
				len += mSerialPort.Read(result, len, length - len);
			}
		}

		private byte[] ReadBlock(int length)
		{
			using (var stream = new MemoryStream())
			{
				// The payload is read in chunks of at most 4096 bytes, each appended to the stream
				// until length bytes have arrived.
				var chunk = new byte[Math.Min(length, 4096)];
				var remaining = length;
				while (remaining > 0)
				{
					var read = mSerialPort.Read(chunk, 0, Math.Min(remaining, chunk.Length));
					stream.Write(chunk, 0, read);
					remaining -= read;
				}

				return stream.ToArray();
			}
		}

		public override void Dispose()
		{
			if (mSerialPort != null)
			{
				mSerialPort.Dispose();
				mSerialPort = null;
			}

			base.Dispose();
		}
	}
}
