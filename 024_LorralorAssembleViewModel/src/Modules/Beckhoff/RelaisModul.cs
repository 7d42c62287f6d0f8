/*
 * Describes a relay module of type Relais750_504 for six firmware texts. Construction chooses the
 * firmware from the text or, if that is empty, from the numeric ID, then sets the type and calls
 * the port factory. The firmware decides whether power contacts are reported. The stream format is
 * a version byte followed by the base data.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Modules.Beckhoff
{
  public class RelaisModul : BeckhoffModulBase , ISerializeMfc
  {
    /// <summary>
    /// Only version 1 is written and accepted.
    /// </summary>
    byte _Version = 1;

    #region Supported Firmwares

    public static string[] MyFirmwares = { 
      "504-001",
      "504-002",
      "514-001",
      "514-002",
      "540-000",
      "540-002",
    };

    #endregion

    #region CTor
    public RelaisModul(SchemaRss schema, string sFirmware, UInt16 iFirmware)
      : base(schema)
    {
      this.Firmwares = MyFirmwares;
      // An empty text selects the numeric ID; null goes to the Firmware setter.
      if (sFirmware == string.Empty)
        this.FirmwareID = iFirmware;
      else
        this.Firmware = sFirmware;
      this.ModulType = ModulTypes.Relais750_504;
      this.ModulPortsFactory.CreateValidPortTypes(this);
    }

    #endregion

    #region Parameter

    /// <summary>
    /// All six supported firmwares report 230 V. Only 504-001, 514-001 and 514-002 also report
    /// power contacts, while 504-002, 540-000 and 540-002 do not. Unlisted texts use the base class
    /// values.
    /// </summary>
    public override void GetModuleProperties(out bool is230V, out bool hasPowerContacts)
    {
      switch (this.Firmware)
      {
        case "504-001":
        case "514-001":
        case "514-002":
          is230V = true;
          hasPowerContacts = true;
          break;
        case "504-002":
        case "540-000":
        case "540-002":
          is230V = true;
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
      DisplayName = Globals.GetResourceViewModelValue("Module_Relais750_504_Name_Text");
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
