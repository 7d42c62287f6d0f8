/*
 * Describes a module of type AnalogIn750_493 for three firmware texts, all of which report 230 V
 * with power contacts. Construction chooses the firmware from the text or, if that is empty, from
 * the numeric ID, then sets the type and calls the port factory. The stream format is a version
 * byte followed by the base data.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Modules.Beckhoff
{
  public class PhaseModul : BeckhoffModulBase , ISerializeMfc
  {
    /// <summary>
    /// Only version 1 is written and accepted.
    /// </summary>
    byte _Version = 1;

    #region Supported Firmwares

    public static string[] MyFirmwares = { 
      "461-010",
      "493-010",
      "492-010",
    };

    #endregion

    #region CTor
    public PhaseModul(SchemaRss schema, string sFirmware, UInt16 iFirmware)
      : base(schema)
    {
      this.Firmwares = MyFirmwares;
      // An empty text selects the numeric ID; null goes to the Firmware setter.
      if (sFirmware == string.Empty)
        this.FirmwareID = iFirmware;
      else
        this.Firmware = sFirmware;
      this.ModulType = ModulTypes.AnalogIn750_493;
      this.ModulPortsFactory.CreateValidPortTypes(this);
    }

    #endregion

    #region Parameter

    /// <summary>
    /// The cases list exactly the firmwares in MyFirmwares, so each supported firmware gives true
    /// for both values; any other text falls back to the base class.
    /// </summary>
    public override void GetModuleProperties(out bool is230V, out bool hasPowerContacts)
    {
      switch (this.Firmware)
      {
        case "461-010":
        case "493-010":
        case "492-010":
          is230V = true;
          hasPowerContacts = true;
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
      DisplayName = Common.Globals.GetResourceViewModelValue("Module_AnalogIn750_493_Name_Text");
    }
    
    public void Serialize(SerializeMfc serializer, Stream stream)
    {
      // Nothing is written in MFC-only mode.
      if (serializer.MFCONLY) 
        return;
      stream.WriteByte(this._Version);
      base.Serialize(serializer, stream);
    }

    public void DeSerialize(SerializeMfc serializer, Stream stream)
    {
      // End of stream yields -1, cast to 255, which throws the version exception.
      var version = (byte)stream.ReadByte();
      if (version == 1) 
        base.DeSerialize(serializer, stream);
      else
        throw new NotSupportedException(EnumLocalizer.Localizer.GetString(L.ErrorVersion_Text) + version.ToString());
    }

    #endregion
  }
}
