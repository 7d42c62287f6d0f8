/*
 * Describes a module type with no pins that the factory can reach through its order-number string
 * and through ModulTypes.Velvenex2020F32LED. The static constructor registers both mappings. The
 * constructor sets the firmware, the type and a pin count of zero, hides the module in the device
 * dialog and turns off settings upload. Its settings are stored behind a one-byte version, which
 * DeSerialize checks before it passes the rest to the base class.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;



namespace Lorralor.Assemble.ViewModel.Modules.Velvenex
{
    public class Velvenex2020F32LEDModul : VelvenexModulBase, ISerializeMfc
    {
	    private static ModulTypes _MODULTYPE;
	    private static int _PINCOUNT;
	    public static string[] MyFirmwares;

	    static Velvenex2020F32LEDModul()
	    {
		    _MODULTYPE = ModulTypes.Velvenex2020F32LED;
		    _PINCOUNT = 0;
		    MyFirmwares = new string[] { "<firmware F32 LED>" };
		    ModulFactory.FirmwareToTypeMappings.Add("VELVENEX-2020-F32-12V-LEDOUT", typeof(Velvenex2020F32LEDModul));
		    ModulFactory.ModulTypeToTypeMappings.Add(_MODULTYPE, typeof(Velvenex2020F32LEDModul));
	    }

	    private byte _VERSION = 1;

	    public Velvenex2020F32LEDModul(SchemaRss schema, string sFirmware, UInt16 iFirmware) : base(schema)
	    {
		    InitializeFirmware(sFirmware, iFirmware);
		    ModulType = _MODULTYPE;
		    PinCount = _PINCOUNT;
		    InitializePinNames();
		    // UISettings is assigned outright and replaces any value the base constructor set,
		    // whereas Options below is OR-ed so that earlier flags are kept.
		    UISettings = ModulUISettings.HideAtDeviceDialog;
		    Options |= ModulSettings.NoSettingsUpload;
	    }

	    public override string OrderNumber { get { return "VELVENEX-2020-F32-12V-LEDOUT"; } }
	    public override string ClassTypeName { get { return GetType().Name; } }

	    internal override void InitializeFirmware(string Firmware, UInt16 FirmwareID)
	    {
		    this.Firmwares = MyFirmwares;
                if (Firmware== string.Empty)
                    this.FirmwareID = FirmwareID;
                else
				    this.Firmware = Firmware;
	    }

	    public override AssignablePortTypes GetPortTypesForPin(Int32 pin)
	    {
			    // Every pin reports eNone, which matches the pin count of zero.
			    return AssignablePortTypes.eNone;
	    }
	    public void Serialize(SerializeMfc serializer, Stream stream)
	    {
		    // In this mode nothing at all is written, not even the version byte.
		    if (serializer.MFCONLY) //If we are serializing for firmware update, we can bypass - no settings are uploaded
			    return;
		    stream.WriteByte(_VERSION);
		    base.Serialize(serializer, stream);
	    }
	    public void DeSerialize(SerializeMfc serializer, Stream stream)
	    {
		    byte ver = (byte)stream.ReadByte();
            if (ver == 1)
            { base.DeSerialize(serializer, stream); }
            else
            {
                throw new NotSupportedException("Not supported deserialize version: " + ver);
            }
	    }
    }

}
