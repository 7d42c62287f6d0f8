/*
 * Holds one server-side connection's protocol state. It decodes requests, records the control
 * system Guid (CsGuid) and the negotiated version, and stores a single pending reply in
 * ResponseType and ResponseValue, which each Process or Response method overwrites. The Get
 * methods deserialize one pack type from a request body with the shared Deserializer. They log and
 * swallow failures and return whatever was filled in, and all but GetPointsInformation and
 * GetNetworkData also take CsGuid from the pack.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Model.Communication
{
	public class CommConnProps
	{
		private bool? _mIsActive;

		/// <summary>
		/// Stays 0 until ProcessComVersionRequest sets it to 1 or 2.
		/// </summary>
		private uint _mUseVersion;

		private Guid _mCsGuid;

		private MessageType _mResponseType;

		private byte[] _mResponseValue;

		public SerializeMfc Deserializer = new SerializeMfc(true);

		public SerializeMfc Serializer = new SerializeMfc(true);

		public CommConnProps()
		{
			// Only the deserializer is put into server mode; Serializer is left as constructed.
			Deserializer.SERVERMODE = true;
		}

		public bool? IsActive
		{
			get => _mIsActive;
			set => _mIsActive = value;
		}

		public uint UseVersion => _mUseVersion;

		public Guid CsGuid
		{
			get => _mCsGuid;
			set => _mCsGuid = value;
		}

		public MessageType ResponseType => _mResponseType;

		public byte[] ResponseValue => _mResponseValue;

		/// <summary>
		/// Reads a version byte, a requirement byte, a count and a Guid string. At end of data,
		/// ReadByte returns -1, which the byte cast turns into 255. Callers must check
		/// errorMessage, because Guid.Empty is returned both for an empty string and on failure.
		/// </summary>
		public Guid GetCsID(byte[] data, out string errorMessage)
		{
			var csID = Guid.Empty;
			errorMessage = string.Empty;
			try
			{
				using (var memoryStream = new MemoryStream(data))
				{
					var headerVersion = (byte) memoryStream.ReadByte();
					var headerRequire = (byte) memoryStream.ReadByte();
					var size = (int) Deserializer.DeSerializeCount(memoryStream);
					var guidstring = Deserializer.DeSerializeString(memoryStream);
					// A null or empty string gives Guid.Empty with no error message.
					if (!string.IsNullOrEmpty(guidstring))
					{
						if (Guid.TryParse(guidstring, out csID) == false)
						{
							errorMessage = "Guid error : " + guidstring + " headerVersion:" + headerVersion +
										   " headerRequire:" +
										   headerRequire + " remaining size:" + size;
						}
					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = "Unknown error : " + ex.Message;
			}

			return csID;
		}

		public virtual void ResponseOk()
		{
			_mResponseType = MessageType.ResponseOk;
			// The reply body is an empty array, not null.
			_mResponseValue = new byte[0];
		}

		public virtual void ResponseFailed()
		{
			_mResponseType = MessageType.ResponseFailed;
			_mResponseValue = new byte[0];
		}

		public virtual void SetResponse(MessageType type, byte[] value)
		{
			_mResponseType = type;
			_mResponseValue = value;
		}

		public virtual void ProcessComVersionRequest(byte[] data, string remoteAddress)
		{
			uint commVersion = 0;
			_mCsGuid = Guid.Empty;
			using (var reqDataStream = new MemoryStream(data))
			{
				// Only the leading count of the request is read.
				commVersion = Deserializer.DeSerializeCount(reqDataStream);
			}

			// Negotiation result: 0 is logged and answered with 1, 1 stays 1, and 2 or more
			// becomes 2. For example, a client sending 5 gets 2.
			if (commVersion < 1)
			{
				LogMfc.Debug("Unknown class received from " + remoteAddress + " version " + commVersion);
				_mUseVersion = 1;
			}
			else
			{
				_mUseVersion = 2;
				if (commVersion < 2)
				{
					_mUseVersion = commVersion;
				}
			}

			_mResponseType = MessageType.CommunicationVersionResponse;
			// The reply is one byte holding the chosen version.
			_mResponseValue = new[] {(byte) _mUseVersion};
		}

		/// <summary>
		/// A controller asks for the address to reach the portal at; the request starts with its
		/// control system Guid. The answer (ServerIPData) is this server's host name, or empty for
		/// a system that is not active here, which leaves the controller's setting unchanged.
		/// </summary>
		public virtual void ProcessServerIPRequest(byte[] data, string remoteAddress, string serverHostname, ServerCache serverCache)
		{
			using (var requestData = new MemoryStream(data))
			{
				// An unparsable string leaves _mCsGuid at Guid.Empty, and the cache is then
				// queried with Guid.Empty.
				Guid.TryParse(Deserializer.DeSerializeString(requestData), out _mCsGuid);
			}

			_mResponseType = MessageType.ServerIPData;
			_mResponseValue = Serializer.SerializeString(serverCache.IsControlSystemActive(_mCsGuid) ? serverHostname : string.Empty);
		}

		public virtual PointsInformation GetPointsInformation(
			byte[] data)
		{
			// On failure, an empty or partly filled object is returned and CsGuid is left
			// untouched.
			PointsInformation cImageInformation = new PointsInformation();
			try
			{
				using (var requestData = new MemoryStream(data))
				{
					Deserializer.DeSerialize(requestData, cImageInformation);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Error while reseiving as a client", ex);
			}

			return cImageInformation;
		}

		public virtual NetworkConfiguration GetNetworkData(byte[] data)
		{
			var netConfig = new NetworkConfiguration();
			try
			{
				using (var requestData = new MemoryStream(data))
				{
					netConfig.DeSerialize(Deserializer, requestData);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Error while reseiving as a client", ex);
			}

			return netConfig;
		}

		public virtual DataPack GetDataPack(byte[] data)
		{
			var dbPack = new DataPack();
			try
			{
				using (var requestData = new MemoryStream(data))
				{
					Deserializer.DeSerialize(requestData, dbPack);
				}

				// If deserializing or building the Guid throws, CsGuid keeps its previous value
				// and the partly filled pack is returned.
				_mCsGuid = new Guid(dbPack.ControlSystemGuid);
			}
			catch (Exception ex)
			{
				Log.Error("Error while receiving as a client", ex);
			}

			return dbPack;
		}

		public virtual DataPack GetDataPackFast(byte[] data)
		{
			var dbPack = new DataPack();
			try
			{
				// Same as GetDataPack except that the request is read through MemoryTributary
				// instead of MemoryStream.
				using (var requestData = new MemoryTributary(data))
				{
					Deserializer.DeSerialize(requestData, dbPack);
				}

				_mCsGuid = new Guid(dbPack.ControlSystemGuid);
			}
			catch (Exception ex)
			{
				Log.Error("Error while receiving as a client", ex);
			}

			return dbPack;
		}

		public virtual ConfigPack GetConfigPack(byte[] data)
		{
			var configPack = new ConfigPack();
			try
			{
				using (var requestData = new MemoryStream(data))
				{
					Deserializer.DeSerialize(requestData, configPack);
				}

				_mCsGuid = new Guid(configPack.ControlSystemGuid);
			}
			catch (Exception ex)
			{
				Log.Error("Error while receiving as a client", ex);
			}

			return configPack;
		}

		public virtual MultiMessagePack GetMultiMessagePack(byte[] data)
		{
			var dbPack = new MultiMessagePack();
			try
			{
				using (var requestData = new MemoryStream(data))
				{
					// Message packs deserialize themselves with the shared Deserializer, where
					// data and config packs are handed to Deserializer.DeSerialize.
					dbPack.DeSerialize(Deserializer, requestData);
				}

				_mCsGuid = new Guid(dbPack.ControlSystemGuid);
			}
			catch (Exception ex)
			{
				Log.Error("Error while receiving as a client", ex);
			}

			return dbPack;
		}

		public virtual MessagePack GetMessagePack(byte[] data)
		{
			var dbPack = new MessagePack();
			try
			{
				using (var requestData = new MemoryStream(data))
				{
					dbPack.DeSerialize(Deserializer, requestData);
				}

				_mCsGuid = new Guid(dbPack.ControlSystemGuid);
			}
			catch (Exception ex)
			{
				Log.Error("Error while receiving as a client", ex);
			}

			return dbPack;
		}
	}
}
