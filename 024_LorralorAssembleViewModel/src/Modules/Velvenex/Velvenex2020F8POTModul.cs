/*
 * Describes a module type that the factory can reach through its order-number string and through
 * ModulTypes.Velvenex2020F8POT. The static constructor registers both mappings. The constructor
 * sets the firmware, the type and sixteen pins, names the pins and turns off settings upload. Pins
 * are split into outputs and inputs by their number, and settings are stored behind a one-byte
 * version.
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
    public class Velvenex2020F8POTModul : VelvenexModulBase, ISerializeMfc
    {
	    private static ModulTypes _MODULTYPE;
	    private static int _PINCOUNT;
	    public static string[] MyFirmwares;

	    static Velvenex2020F8POTModul()
	    {
		    _MODULTYPE = ModulTypes.Velvenex2020F8POT;
		    _PINCOUNT = 16;
		    MyFirmwares = new string[] { "<firmware F8 POT>" };
		    ModulFactory.FirmwareToTypeMappings.Add("VELVENEX-2020-F8-12V-POT", typeof(Velvenex2020F8POTModul));
		    ModulFactory.ModulTypeToTypeMappings.Add(_MODULTYPE, typeof(Velvenex2020F8POTModul));
	    }

	    private byte _VERSION = 1;

	    public Velvenex2020F8POTModul(SchemaRss schema, string sFirmware, UInt16 iFirmware) : base(schema)
	    {
		    InitializeFirmware(sFirmware, iFirmware);
		    ModulType = _MODULTYPE;
		    PinCount = _PINCOUNT;
		    InitializePinNames();
		    Options |= ModulSettings.NoSettingsUpload;
	    }

	    public override string OrderNumber { get { return "VELVENEX-2020-F8-12V-POT"; } }
	    public override string ClassTypeName { get { return GetType().Name; } }

	    internal override void InitializeFirmware(string Firmware, UInt16 FirmwareID)
	    {
		    this.Firmwares = MyFirmwares;
                // With "" the ID passed by the caller is stored; with any other text, null
                // included, the text is stored instead.
                if (Firmware== string.Empty)
                    this.FirmwareID = FirmwareID;
                else
				    this.Firmware = Firmware;
	    }

	    public override AssignablePortTypes GetPortTypesForPin(Int32 pin)
	    {
			    // With sixteen pins, pins 0 to 7 give eOutput and pins 8 to 15 give eInput; a
			    // negative pin is also below 8 and counts as an output.
			    if (pin < 8)   return AssignablePortTypes.eOutput;
			    return AssignablePortTypes.eInput;
	    }
	    public void Serialize(SerializeMfc serializer, Stream stream)
	    {
		    if (serializer.MFCONLY) //If we are serializing for firmware update, we can bypass - no settings are uploaded
			    return;
		    // The version byte comes first so that DeSerialize can read it before the base data; a
		    // stream that starts with 2 makes DeSerialize throw NotSupportedException.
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
