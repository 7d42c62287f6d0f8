/*
 * Holds one sub-telegram's tick, dBm and status bytes. RadioSubTelPacket writes and reads them in
 * that order, three bytes per entry.
 */
namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets {
  public class SubTel {
    private byte _Tick;
    private byte _DBm;
    private byte _Status;

    public virtual byte Tick {
      get { return _Tick; }
      set { _Tick = value; }
    }

    public virtual byte GetdBm() {
      return _DBm;
    }

    public virtual void SetdBm(byte dBm) {
      _DBm = dBm;
    }

    public virtual byte Status {
      get { return _Status; }
      set { _Status = value; }
    }
  }
}
