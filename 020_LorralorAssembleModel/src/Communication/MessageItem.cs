/*
 * Carries a system message, made up of a result type, message ID, text parts and stack trace, on
 * top of the `BaseItem` addressing fields. It writes and reads this in a versioned binary layout
 * through `SerializeMfc`. `Serialize` always writes version 2, while `DeSerialize` reads versions
 * 1 and 2, where version 1 carries no message ID.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
	[Serializable]
	public class MessageItem : BaseItem, ISerializeMfc, IDisposable
	{
		private SystemMessageId _messageID;

		private string[] _messageText;

		private string _stackTrace;

		private ResultTypes _resultType;

		/// <summary>
		/// Written as the first byte so readers can pick the layout.
		/// </summary>
		private byte _versionNumber = 2;

		public SystemMessageId MessageID => _messageID;

		public string[] MessageText => _messageText;

		public string StackTrace => _stackTrace;

		public ResultTypes ResultType => _resultType;

		public MessageItem(ResultTypes pResultType, string pFBGuid, ushort pFBAddress, byte pConnectorID, ushort pConnectionID, SystemMessageId pMessageID, string[] pMessageText, string pStackTrace)
			: base(pFBGuid, pFBAddress, pConnectorID, pConnectionID)
		{
			_messageID = pMessageID;
			_messageText = pMessageText;
			_stackTrace = pStackTrace;
			_resultType = pResultType;
		}

		public MessageItem()
		{
		}

		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			// Order must match `DeSerialize`: version, base fields, result-type byte, ID as int,
			// text count, text strings, stack trace.
			stream.Write(serializer.SerializeByte(_versionNumber));
			base.Serialize(serializer, stream);
			stream.Write(serializer.SerializeByte((byte)_resultType));
			stream.Write(serializer.SerializeInt((int)_messageID));
			// A null text is replaced by an empty array, so after serializing, `MessageText`
			// returns an empty array rather than null.
			if (_messageText == null)
			{
				_messageText = new string[0];
			}
			stream.Write(serializer.SerializeCount((uint)_messageText.Length));
			for (int i = 0; i < _messageText.Length; i++)
			{
				stream.Write(serializer.SerializeString(_messageText[i]));
			}
			stream.Write(serializer.SerializeString(_stackTrace));
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			// At end of stream `ReadByte` returns -1, which casts to 255 and lands in the default
			// branch.
			byte b = (byte)stream.ReadByte();
			switch (b)
			{
			case 1:
			case 2:
			{
				base.DeSerialize(serializer, stream);
				_resultType = (ResultTypes)(byte)stream.ReadByte();
				// Version 1 streams have no ID field; such items get `None`.
				if (b > 1)
				{
					_messageID = (SystemMessageId)serializer.DeSerializeInt(stream);
				}
				else
				{
					_messageID = SystemMessageId.None;
				}
				int num = (int)serializer.DeSerializeCount(stream);
				// Rejects a count that is negative after the int cast or, on seekable streams,
				// larger than the remaining bytes, before allocating. For example, a count of 500
				// with 100 bytes left throws `InvalidDataException`.
				if (num < 0 || (stream.CanSeek && num > stream.Length - stream.Position))
				{
					throw new InvalidDataException();
				}
				_messageText = new string[num];
				for (int i = 0; i < _messageText.Length; i++)
				{
					_messageText[i] = serializer.DeSerializeString(stream);
				}
				_stackTrace = serializer.DeSerializeString(stream);
				break;
			}
			default:
				throw new NotSupportedException(ck.yj(-1314769668) + b.ToString());
			}
		}

		/// <summary>
		/// Clears only the text and stack trace; `MessageID` and `ResultType` stay readable.
		/// </summary>
		public void Dispose()
		{
			_messageText = null;
			_stackTrace = null;
		}
	}
}
