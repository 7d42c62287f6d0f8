/*
 * Wraps a text port model for the designer and frames its serialization with a version byte.
 * Building it from an existing model port sets its resource name, config-change refresh and
 * selectable port types. Two of those four types are offered only when the function block schema
 * is at least Production1_42_28. The version-change overrides set the model's serialize
 * compatibility and mark features as changed before handing on to the base class, and downgrades
 * also rebuild the type list.
 */
using System;
using System.IO;
using System.Windows.Controls;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    public class TextPort : LogicPortBase, Model.Serializer.ISerializeMfc
    {
        #region Variablen

        /// <summary>
        /// Written as the first byte of the stream; DeSerialize accepts only 1.
        /// </summary>
        byte serializeVersion = 1; // Serialize version

        #endregion

        #region Ctor

        public TextPort(Connect.FunctionBlockRss fb, ushort iFBAddress) : base(new Model.Ports.Logic.TextPortMfc(fb, iFBAddress))
        { }

        public TextPort(Model.Ports.Logic.TextPortMfc mfcPort) : base(mfcPort)
        {
            InitTextPort();
        } 

        #endregion

        #region Methoden

        void InitTextPort()
        {
            RefreshAtConfigChange = true;

            ResourceName = "Logic.TextPort.Name";

            AddDesignerTypes();
        }


        /// <summary>
        /// IDs 0 (ReadOnly) and 2 (Write) are always added, while 1 (WriteEvent) and 3
        /// (ReadWriteEvent) depend on the schema version, so the IDs are not contiguous on older
        /// schemas.
        /// </summary>
        private void AddDesignerTypes()
        {
            AddDesignerType(0, Model.Ports.Logic.TextPortTypes.ReadOnly.ToString());
            AddDesignerType(2, Model.Ports.Logic.TextPortTypes.Write.ToString());


            if (FunctionBlock.Schema.SerializeVersion >= Model.Connect.SerializeVersion.Production1_42_28)
            {
                AddDesignerType(1, Model.Ports.Logic.TextPortTypes.WriteEvent.ToString());
                AddDesignerType(3, Model.Ports.Logic.TextPortTypes.ReadWriteEvent.ToString());
            }
        }

        public override string GetCurrentTypeName()
        {
            // An integer with no matching enum member comes back as its number rather than a name.
            return ((Model.Ports.Logic.TextPortTypes)PortMfc.ConfigType).ToString();
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.TextPort();
        }

        public override string GetConnectorLabel(byte iConID)
        {
            // IDs from 32 up get the shared "Conn32" resource text plus a 1-based index; for
            // example, ID 32 gives "… 1" and ID 35 gives "… 4".
            if (iConID >= 32) // Ist es ein zusätzlicher Teilnehmer
            {
                if (PortMfc.ConfigType == 0 || PortMfc.ConfigType == 1)
                    return Common.Globals.GetResourceValue("VMFC_Labels" + "." + ResourceName + "." + "Conn" + 32) + " " + (iConID - 32 + 1).ToString();
                else
                    return Common.Globals.GetResourceValue("VMFC_Labels" + "." + ResourceName + "." + "Conn" + 32) + " " + (iConID - 32 + 1).ToString();
            }
            else
                return base.GetConnectorLabel(iConID);
        }

        internal override void DowngradingFbVersion(Model.Connect.SerializeVersion cv, Model.Connect.SerializeVersion nv)
        {
            // Cleared first so the type list matches the lower schema version that is now in
            // effect.
            DesignerTypes.Clear();
            AddDesignerTypes();

            PortMfc.SetSerializeCompatiblity(nv);
            _featuresChanged = true;

            base.DowngradingFbVersion(cv, nv);
        }

        internal override void UpgradingFbVersion(Model.Connect.SerializeVersion cv, Model.Connect.SerializeVersion nv)
        {
            PortMfc.SetSerializeCompatiblity(nv);
            _featuresChanged = true;

            base.UpgradingFbVersion(cv, nv);
        }


        internal override void DowngradingFbVersion(Model.Connect.SerializeVersion cv)
        {
            DesignerTypes.Clear();
            AddDesignerTypes();

            // With no target version given, a downgrade pins the model to Production1_42_38 and an
            // upgrade moves it to CurrentVersion.
            PortMfc.SetSerializeCompatiblity(Model.Connect.SerializeVersion.Production1_42_38);
            _featuresChanged = true;

            base.DowngradingFbVersion(cv);
        }


        internal override void UpgradingFbVersion(Model.Connect.SerializeVersion cv)
        {
            PortMfc.SetSerializeCompatiblity(Model.Connect.SerializeVersion.CurrentVersion);
            _featuresChanged = true;

            base.UpgradingFbVersion(cv);
        }

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // In MFC-only mode nothing is written, not even the version byte.
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // At end of stream ReadByte returns -1, which the cast turns into 255, so it is
            // rejected like any other unknown version.
            byte iVer = (byte)stream.ReadByte();

            if (iVer == 1)
                base.DeSerialize(serializer, stream);
            else
                throw new NotSupportedException("Serializer-Version: " + iVer.ToString()); 
        }


        #endregion
    }
}
