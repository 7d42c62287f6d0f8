/*
 * Extends the radio optional data with a 16-bit timestamp and three bytes per sub-telegram: tick,
 * dBm and status.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class RadioSubTelPacket : RadioPacket {
    private short TimeStamp;
    private IList<SubTel> _SubTels;

    public RadioSubTelPacket(EnoceanId senderId, byte subTelNum, EnoceanId destinationId, byte dBm, byte securityLevel,
                             IList<SubTel> subTels) : base(senderId, subTelNum, destinationId, dBm, securityLevel) {
      _SubTels = subTels;
      // Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds; the short cast
      // keeps only the low 16 bits.
      TimeStamp = (short) (DateTime.Now.Ticks/10000);
    }

    public virtual IList<SubTel> SubTels {
      get { return _SubTels; }
      set { _SubTels = value; }
    }

    protected internal override void FillOptionalData() {
      // This override first runs from the base constructor, before _SubTels and TimeStamp are set,
      // which is why the null check is needed. The base call writes the seven fixed bytes, and the
      // timestamp follows them.
      base.FillOptionalData();

      ByteArray b = new ByteArray(Payload.OptionalData);
      b.AddShort(TimeStamp);

      if (_SubTels != null) {
        foreach (SubTel subtel in _SubTels) {
          b.AddByte(subtel.Tick);
          b.AddByte(subtel.GetdBm());
          b.AddByte(subtel.Status);
        }
      }

      Payload.OptionalData = b.Array;
    }


    protected internal override void ParseOptionalData() {
      base.ParseOptionalData();
      // Offsets follow FillOptionalData: seven base bytes, the timestamp at 7 and 8, and
      // sub-telegrams from 9.
      TimeStamp = Payload.GetOptionalShort(7);
      _SubTels = new List<SubTel>();
      // Each pass reads three bytes, and the loop's own increment moves on to the next triple. A
      // triple is read only while counter + 3 is still below the length.
      for (int counter = 9; (counter) + 3 < Payload.OptionalData.Length; counter++) {
        SubTel subtel = new SubTel();
        subtel.Tick = Payload.OptionalData[counter];
        counter++;
        subtel.SetdBm(Payload.OptionalData[counter]);
        counter++;
        subtel.Status = Payload.OptionalData[counter];
        _SubTels.Add(subtel);
      }
    }
  }
}
