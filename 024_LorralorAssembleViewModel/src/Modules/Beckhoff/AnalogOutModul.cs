/*
 * Describes an analog output module of type AnalogOut750_550 with six supported firmware texts.
 * The constructor picks the firmware from the text or, if that is empty, from the numeric ID, then
 * sets the type before calling the port factory. Serialization prefixes the base data with a
 * one-byte version.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Modules.Beckhoff
{
  /// <summary>
  /// Analogausgang
  /// </summary>
  public class AnalogOutModul : BeckhoffModulBase, ISerializeMfc
  {
    /// <summary>
    /// Version byte written by Serialize; any other value read back makes DeSerialize throw.
    /// </summary>
    byte _Version = 1;

    #region Supported Firmwares
    public static string[] MyFirmwares = { 
      "550-000" ,
      "550-010" ,
      "550-011" ,
      "550-002" ,
      "550-020" ,
      "550-021" ,
    };
    #endregion

    #region CTor
    public AnalogOutModul(SchemaRss schema, string sFirmware, UInt16 iFirmware)
      : base(schema)
    {
      this.Firmwares = MyFirmwares;
      // A null text does not equal string.Empty, so it is passed to the Firmware setter rather
      // than selecting the numeric ID.
      if (sFirmware == string.Empty)
        this.FirmwareID = iFirmware;
      else
        this.Firmware = sFirmware;
      this.ModulType = ModulTypes.AnalogOut750_550;
      this.ModulPortsFactory.CreateValidPortTypes(this);
    }
    #endregion
    #region Parameter

    /// <summary>
    /// Four of the six supported firmwares report neither 230 V nor power contacts; 550-002 and
    /// 550-020 fall through to the base class.
    /// </summary>
    public override void GetModuleProperties(out bool is230V, out bool hasPowerContacts)
    {
      switch (this.Firmware)
      {
        case "550-000":
        case "550-010":
        case "550-011":
        case "550-021":
          is230V = false;
          hasPowerContacts = false;
          break;
        default:
          base.GetModuleProperties(out is230V, out hasPowerContacts);
          break;
      }
    }
    #endregion

    #region ISerializeMfc

    public override void CreateModulControl()
    {
      DisplayName = Globals.GetResourceViewModelValue("Module_AnalogOut750_550_Name_Text");
    }
    
    public void Serialize(SerializeMfc serializer, Stream stream)
    {
      // MFC-only serialization writes no bytes at all for this module.
      if (serializer.MFCONLY)
        return;
      stream.WriteByte(this._Version);
      base.Serialize(serializer, stream);
    }

    public void DeSerialize(SerializeMfc serializer, Stream stream)
    {
      // A stream at its end gives -1 from ReadByte, cast to 255, which is rejected like any other
      // unknown version.
      var version = (byte)stream.ReadByte();
      if (version == 1) 
        base.DeSerialize(serializer, stream);
      else
        throw new NotSupportedException(EnumLocalizer.Localizer.GetString(L.ErrorVersion_Text) + version.ToString());
    }

    #endregion
  }
}
