/*
 * Presents a DundHPort in the designer view model around a DundHPortMfc, offering the designer
 * types Modular and Taster and taking connector labels from resources by connector ID. Serialize
 * and DeSerialize put a one-byte version in front of the base port data.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    public class DundHPort : BasicPortBase, Model.Ports.ITimedGetValue, Model.Serializer.ISerializeMfc
    {
        /// <summary>
        /// InitModul runs after DundHPortInit, so the designer types are registered before the port
        /// joins its module.
        /// </summary>
        public DundHPort(ModulBase parent, ushort iMAddress) : this(new DundHPortMfc(parent.ModulMfc, iMAddress))
        { InitModul(parent); }

        public DundHPort(FunctionBlockRss fb, ushort iFBAddress) : this(new DundHPortMfc(fb, iFBAddress)) { }

        byte Version = 1;
        public DundHPort(DundHPortMfc mfcPort)
            : base(mfcPort)
        {
            DundHPortInit();
        }

        private void DundHPortInit()
        {
            HideConnectorCount = true;
            ResourceName = "DUNDHPORT";
            // Each designer type is registered under its enum value cast to byte and its enum
            // name.
            AddDesignerType((byte)DundHPortTypes.Modular, DundHPortTypes.Modular.ToString());
            AddDesignerType((byte)DundHPortTypes.Taster, DundHPortTypes.Taster.ToString());
        }

        public override string GetConnectorLabel(byte iConID)
        {
            // The label key is LABEL followed by the decimal ID, under the resource DUNDHPORT;
            // e.g. ID 3 looks up LABEL3, with no parameters.
            return Globals.GetConnectorLabel(ResourceName, "LABEL" + iConID.ToString(), null);
        }
        public string[] GetConnectorLabelAsResourceParameter(byte iConID)
        {
            // These connectors take no resource parameters, so every ID gets null.
            return null;
        }

        public override object GetPortControl()
        { return new DundH(); }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY) return;

            stream.WriteByte(Version);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte gives -1 at the end of the stream, which casts to 255 and so throws like
            // any version other than 1.
            byte readVersion = (byte)stream.ReadByte();

            if (readVersion == 1)
            { base.DeSerialize(serializer, stream); }
            else
            { throw new NotSupportedException("Für DundHPort wurde eine nicht implementierte Version gelesen: " + readVersion.ToString()); }
        }
    }
}
