/*
 * Describes an analog input module of type AnalogIn750_455. The constructor takes its firmware
 * from the text or, when that is empty, from the numeric ID, sets the type, and then hands the
 * module to the port factory. Serialization writes a version byte ahead of the base data, and
 * reading expects that byte first.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Modules.Beckhoff
{
  /// <summary>
  /// Analogeingang
  /// </summary>
  public class AnalogInModul : BeckhoffModulBase , ISerializeMfc
  {
    /// <summary>
    /// Format version written before the base data; DeSerialize accepts only 1.
    /// </summary>
    byte _Version = 1;

    #region Supported Firmwares
    public static string[] MyFirmwares = { 
      "453-001" ,
      "453-002" ,
      "453-010" ,
      "455-000" ,
      "455-001" ,
      "455-002" ,
      "455-010" ,
      "455-011" ,
      "455-020" ,
      "455-022" ,
      "455-030" ,
      "455-031" ,
    };
    #endregion

    #region CTor
    public AnalogInModul(SchemaRss schema, string sFirmware, UInt16 iFirmware)
      : base(schema)
    {
      this.Firmwares = MyFirmwares;
      // Only an empty string selects the numeric ID; a null string is not equal to string.Empty
      // and goes to the Firmware setter.
      if (sFirmware == string.Empty)
        this.FirmwareID = iFirmware;
      else
        this.Firmware = sFirmware;
      this.ModulType = ModulTypes.AnalogIn750_455;
      this.ModulPortsFactory.CreateValidPortTypes(this);
    }
    #endregion
    #region Parameter

    /// <summary>
    /// Six listed firmwares report no 230 V and no power contacts. The others, for example 453-010
    /// or 455-020, take the base class values.
    /// </summary>
    public override void GetModuleProperties(out bool is230V, out bool hasPowerContacts)
    {
      switch (this.Firmware)
      {
        case "453-001":
        case "453-002":
        case "455-001":
        case "455-002":
        case "455-010":
        case "455-011":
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
      DisplayName = Globals.GetResourceViewModelValue("Module_AnalogIn750_455_Name_Text");
    }
    
    public void Serialize(SerializeMfc serializer, Stream stream)
    {
      // In MFC-only mode nothing is written, not even the version byte.
      if (serializer.MFCONLY) 
        return;
      stream.WriteByte(this._Version);
      base.Serialize(serializer, stream);
    }

    public void DeSerialize(SerializeMfc serializer, Stream stream)
    {
      // ReadByte returns -1 at the end of the stream, which the cast turns into 255, so an
      // exhausted stream also ends in the version exception.
      var version = (byte)stream.ReadByte();
      if (version == 1) 
        base.DeSerialize(serializer, stream);
      else
        throw new NotSupportedException(EnumLocalizer.Localizer.GetString(L.ErrorVersion_Text) + version.ToString());
    }

    #endregion
  }
}
