/*
 * Decodes and encodes a response. The first data byte is the return code, and any remaining bytes
 * are kept raw in ResponseData. Optional data is always written as an empty array and is ignored
 * when parsing.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class ResponsePacket : ESP3BasicPacket
  {
    public enum ReturnCodes : byte
    {
      OK = 0x00,
      Error = 0x01,
      NotSupported = 0x02,
      WrongParam = 0x03,
      OperationDenied = 0x04,
      SpecialReturn = 0xFE,
      Unknown = 0xFF
    }

    private ReturnCodes _ReturnCode;
    protected internal byte[] ResponseData;

    /// <summary>
    /// The data length passed to the base counts the return code byte plus responseLength.
    /// ResponseData starts zeroed.
    /// </summary>
    public ResponsePacket(ReturnCodes returnCode, short responseLength) : base(ESP3PacketTypes.RESPONSE, (short) (responseLength + 1), 0)
    {
      _ReturnCode = returnCode;
      ResponseData = new byte[responseLength]; 
    }

    public ResponsePacket(ESP3RawPacket rawPacket) : base(rawPacket)
    {
    }


    private void SetReturnCode(byte b)
    {
      // Any byte above 0x80 counts as SpecialReturn, including 0xFE and 0xFF. Otherwise 0x03
      // becomes WrongParam, while 0x05 and 0x80 become Unknown.
      if (b > 0x80)
      {
        _ReturnCode = ReturnCodes.SpecialReturn;
      } else if (Enum.IsDefined(typeof (ReturnCodes), b))
      {
        _ReturnCode = (ReturnCodes) b;
      }
      else
      {
        _ReturnCode = ReturnCodes.Unknown;
      }
    }

    public virtual ReturnCodes ReturnCode
    {
      get { return _ReturnCode; }
    }

    protected internal override void FillData()
    {
      // Sized to the code byte plus ResponseData; it replaces Payload.Data rather than writing
      // into it.
      ByteArray data = new ByteArray(1 + (ResponseData == null ? 0 : ResponseData.Length));
      data.AddByte((byte)this.ReturnCode);
      if (ResponseData != null)
      {
        data.AddBytes(ResponseData);
      }
      Payload.Data = data.Array;
    }

    protected internal override void ParseData()
    {
      SetReturnCode(Payload.Data[0]);
      // When only the code byte is present, ResponseData keeps its previous value.
      if(Payload.Data.Length > 1)
      {
        ResponseData = Payload.Data.CopyFromByteArray(1, Payload.Data.Length - 1);
      }
    }

    protected internal override void FillOptionalData()
    {
      Payload.OptionalData = new byte[0];
    }

    protected internal override void ParseOptionalData()
    {
    }


    public override string ToString()
    {
        return this.GetType().Name + ": ReturnCode = " + _ReturnCode + ")";
    }
  }
}
