/*
 * Defines a Beckhoff thermo module view model. The constructor fixes the allowed firmware list and
 * takes the firmware either as a type string or as a numeric ID. It then sets the module type and
 * lets the port factory build the ports. GetModuleProperties reports no 230V and no power contacts
 * for all three listed firmwares. The MFC serializer writes a one-byte format version ahead of the
 * base class data, and DeSerialize checks that byte before delegating.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules.Futus.Base;
using Lorralor.Assemble.ViewModel.Properties;

namespace Lorralor.Assemble.ViewModel.Modules.Beckhoff
{
    /// <summary>
    /// Module
    /// Beckhoff Modul ThermoModul
    /// </summary>

    public class ThermoModul : BeckhoffModulBase, ISerializeMfc
    {
        #region definition
        //firmware
        public static string[] MyFirmwares = new string[] { "580011","580010","580012"};
        /// <summary>
        /// Format version written before the base data; DeSerialize accepts only the value 1.
        /// </summary>
        private byte version = (byte)1;

        #endregion

        public ThermoModul(SchemaRss schema, string sFirmware, ushort iFirmware) : base(schema)
        {
            this.Firmwares = MyFirmwares;
            // An empty string selects the numeric ID. A null string is not equal to string.Empty,
            // so it takes the Firmware branch.
            if (sFirmware == string.Empty)
                FirmwareID = iFirmware; // Firmware nummeric
            else Firmware = sFirmware;//Firmware via TypeString

            ModulType = ModulTypes.BeckhoffThermoModul;
            // Called last, after the firmware and ModulType are assigned, so the factory receiving
            // this sees both values.
            ModulPortsFactory.CreateValidPortTypes(this);
        }

        #region propertys

        public override void GetModuleProperties(out bool is230V, out bool hasPowerContacts)
        {
            switch(Firmware)
            {
                case "580011":
                case "580010":
                case "580012": is230V = false; hasPowerContacts = false; break;
                // Every firmware in MyFirmwares is handled above, so only an unlisted firmware or
                // null reaches the base.
                default: base.GetModuleProperties(out is230V, out hasPowerContacts); break;
            }
        }

        #endregion

        #region public

        public override void CreateModulControl()
        {
            DisplayName = Globals.GetResourceViewModelValue("TitleBeckhoffT3001ModulControl");
        }

        #endregion

        #region ISerializeMfc

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set, nothing is written at all: no version byte and no base data.
            if (serializer.MFCONLY)
                return;

            //Version
            stream.WriteByte(version);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // This local shadows the version field. At end of stream ReadByte gives -1, which
            // casts to 255 and fails the check below.
            byte version = (byte)stream.ReadByte();
            if (version == (byte)1)
                base.DeSerialize(serializer, stream);
            else
                throw new NotSupportedException(Resources.TheFileVersionIsNotSupportedErrorMessage + version.ToString());

        }

        #endregion

    }
}
