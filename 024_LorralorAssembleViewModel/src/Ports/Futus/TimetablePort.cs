/*
 * Wraps a timetable port model for the designer, with a fixed resource name, no type-dependent
 * display image, a refresh on config change and a single port type. Connector labels, the current
 * type name and the version-byte serialization follow the same pattern as the other logic ports.
 */
using System;
using System.IO;
using System.Windows.Controls;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    public class TimetablePort : LogicPortBase, Model.Serializer.ISerializeMfc
    {
        #region Variablen

        byte serializeVersion = 1; // Serialize version
        #endregion

        #region Ctor

        public TimetablePort(Connect.FunctionBlockRss fb, ushort iFBAddress) : base(new Model.Ports.Logic.TimetablePortMfc(fb, iFBAddress))
        { }

        public TimetablePort(Model.Ports.Logic.TimetablePortMfc mfcPort) : base(mfcPort)
        {
            InitTimetablePort();
        }
        
        #endregion

        #region Methoden

        void InitTimetablePort()
        {
            ResourceName = "Logic.Timetable.Name";

            HasTypeDependendDisplayImage = false;
            RefreshAtConfigChange = true;

            // INPUT (id 0) is the only type this port offers, whatever the schema version.
            AddDesignerType(0, Model.Ports.Logic.TimetablePortTypes.INPUT.ToString());
        }

        public override string GetConnectorLabel(byte iConID)
        {
            // Extra participants from ID 32 up are labelled "Conn32" text plus a 1-based index, so
            // ID 33 reads "… 2"; lower IDs use the base labels.
            if (iConID >= 32) // Ist es ein zusätzlicher Teilnehmer
                return Common.Globals.GetResourceValue("VMFC_Labels" + "." + ResourceName + "." + "Conn" + 32) + " " + (iConID - 32 + 1).ToString();
            else
                return base.GetConnectorLabel(iConID);
        }

        public override string GetCurrentTypeName()
        {
            // The model's ConfigType is read as a TimetablePortTypes value.
            return ((Model.Ports.Logic.TimetablePortTypes)PortMfc.ConfigType).ToString();
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.Timetable();
        }

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // MFC-only serialization writes nothing here; otherwise version byte 1 comes first,
            // followed by the base data.
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // Any version byte other than 1, including 255 from a read at end of stream, throws.
            byte iVer = (byte)stream.ReadByte();

            if (iVer == 1)
                base.DeSerialize(serializer, stream);
            else
                throw new NotSupportedException("Serializer-Version: " + iVer.ToString());
        }
        #endregion
    }
}
