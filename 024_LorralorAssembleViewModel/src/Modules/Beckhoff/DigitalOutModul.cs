/*
 * Describes a digital output module of type DigOut750_530 for two firmware texts. Construction
 * chooses the firmware from the text or, if that is empty, from the numeric ID, then sets the type
 * and calls the port factory. The stream format is a version byte followed by the base data.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Modules.Beckhoff
{
  public class DigitalOutModul : BeckhoffModulBase , ISerializeMfc
  {
    /// <summary>
    /// Only version 1 is written and accepted.
    /// </summary>
    byte _Version = 1;

    #region Supported Firmwares

    public static string[] MyFirmwares = { 
      "530-000",
      "531-000",
    };

    #endregion

    #region CTor
    public DigitalOutModul(SchemaRss schema, string sFirmware, UInt16 iFirmware)
      : base(schema)
    {
      this.Firmwares = MyFirmwares;

      // An empty text selects the numeric ID; null goes to the Firmware setter.
      if (sFirmware == string.Empty)
        this.FirmwareID = iFirmware;
      else
        this.Firmware = sFirmware;
      this.ModulType = ModulTypes.DigOut750_530;
      this.ModulPortsFactory.CreateValidPortTypes(this);
    }

    #endregion
    #region Parameter

    /// <summary>
    /// With only a default branch, every firmware takes the base class values for voltage and power
    /// contacts.
    /// </summary>
    public override void GetModuleProperties(out bool is230V, out bool hasPowerContacts)
    {
      switch (this.Firmware)
      {
        default:
          base.GetModuleProperties(out is230V, out hasPowerContacts);
          break;
      }
    }
    #endregion
    #region ISerializeMfc

    public override void CreateModulControl()
    {
      DisplayName = Globals.GetResourceViewModelValue("Module_DigOut750_530_Name_Text");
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
