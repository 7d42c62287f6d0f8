/*
 * Wraps a ChargePointPortMfc model object as a database port. It labels its connectors from
 * view-model resources and uses the Availability connector as the default. On a compatibility
 * reset it sets the model's serialize version before the base reset runs.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Xaml;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Database;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Database;

namespace Lorralor.Assemble.ViewModel.Ports.Database
{
    public class ChargePointPort : DatabasePortBase, ISerializeMfc
    {
        public ChargePointPort(FunctionBlockRss fb, ushort iFBAddress) : this(new ChargePointPortMfc(fb, iFBAddress))
        {
        }

        private byte mbyVersion = 1;
        public ChargePointPort(ChargePointPortMfc mfcPort) : base(mfcPort)
        {
            this.initClass();
        }

        private void initClass()
        {
            this.RefreshAtConfigChange = true;
            this.ResourceName = "_CPORT_CHARGEPOINT";
        }
        public override string GetConnectorLabel(byte iConID)
        {
            // The key is "CPORT_" plus ResourceName plus the id, so connector 28 looks up
            // "CPORT__CPORT_CHARGEPOINT_28", with string.Empty passed as the second argument.
            return Globals.GetResourceViewModelValue("CPORT_" + this.ResourceName + "_" + iConID.ToString(), string.Empty);
        }
        public override object GetPortControl()
        {
            return new ChargePoint();
        }
        public override byte GetDefaultConnectorId()
        {
            // Returns 28, the Availability value declared below.
            return (byte)ChargePointConnectorIds.Availability;
        }
        internal override void CompatibilityReset(SerializeVersion fbserializeversion, SerializeVersion parentserializeversion)
        {
            // Applies the parent's serialize version to the model and raises _featuresChanged
            // before delegating, so the base reset runs with both already in place;
            // fbserializeversion is only passed on.
            this.PortMfc.SetSerializeCompatiblity(parentserializeversion);
            _featuresChanged = true;
            base.CompatibilityReset(fbserializeversion, parentserializeversion);
        }
        internal override void CompatibilityReset(SerializeVersion parentserializeversion)
        {
            // This overload has no function-block version and sets the model to the fixed
            // SerializeVersion.VIONIC_SCCP instead of the parent's version, which only goes on to
            // the base.
            this.PortMfc.SetSerializeCompatiblity(SerializeVersion.VIONIC_SCCP);
            _featuresChanged = true;
            base.CompatibilityReset(parentserializeversion);
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(mbyVersion);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new NotSupportedException("DataTransferPort: Version not Supported: " + version.ToString());
        }
    }

    /// <summary>
    /// Connector ids of the model's charge point (ChargePointPortMfc): Availability is the status
    /// the charge point reports (conStatus).
    /// </summary>
    public enum ChargePointConnectorIds : byte
    {
        Availability = 28
    }
}
