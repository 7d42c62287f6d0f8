/*
 * Wraps a valve port model for the designer with a single unnamed port type, a fixed default
 * connector of 15 and no type-dependent display image. Serialization writes version byte 1 before
 * the base data unless in MFC-only mode, and reading accepts only that version.
 */
using System;
using System.IO;
using System.Windows.Controls;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    public class ValvePort : LogicPortBase, Model.Serializer.ISerializeMfc
    {
        #region Variablen

        byte serializeVersion = 1; // Serialize version

        #endregion

        #region Ctor

        public ValvePort(Connect.FunctionBlockRss fb, ushort iFBAddress) : base(new Model.Ports.Logic.ValvePortMfc(fb, iFBAddress))
        { }

        public ValvePort(Model.Ports.Logic.ValvePortMfc mfcPort) : base(mfcPort)
        {
            InitValvePort();
        }
        
        #endregion

        #region Methoden

        void InitValvePort()
        {
            ResourceName = "Logic.Valve.Name";

            HasTypeDependendDisplayImage = false;

            // Clearing first leaves exactly one entry, ID 0 with an empty name, whatever was added
            // before.
            DesignerTypes.Clear();
            AddDesignerType(0, string.Empty);
        }

        public override byte GetDefaultConnectorId()
        {
            return 15;
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.Valve();
        }

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // A missing or unknown version byte raises NotSupportedException before any base data
            // is read.
            byte iVer = (byte)stream.ReadByte();

            if (iVer == 1)
                base.DeSerialize(serializer, stream);
            else
                throw new NotSupportedException("Serializer-Version: " + iVer.ToString());
        }
        #endregion
    }
}
