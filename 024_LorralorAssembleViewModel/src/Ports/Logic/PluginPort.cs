/*
 * Wraps a plugin port model (PluginPortMfc) for the designer. The constructors build or take the
 * model, and InitializePluginPort registers two selectable types. The label, name and type queries
 * then read back through PortMfc cast to PluginPortMfc. Connector labels from id 32 up come from
 * the model, lower ids from the base class. Serialize and DeSerialize frame the base class data
 * with a one-byte version. The class lists ISerializeMfc again, so calls through that interface
 * reach these methods rather than the base ones.
 */
using System;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.Model.Serializer;
using System.IO;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// The plugin port
    /// </summary>
    public class PluginPort : LogicPortBase, ISerializeMfc
    {

        /// <summary>
        /// Creates the model for the given function block and address, then runs the main
        /// constructor.
        /// </summary>
        public PluginPort(FunctionBlockRss fb, ushort iFBAddress) : this(new PluginPortMfc(fb, iFBAddress)) { }


        private const byte SERIALIZE_VERSION = 1;
        /// <summary>
        /// Constructor
        /// </summary>
        public PluginPort(PluginPortMfc mfcPort) : base(mfcPort)
        {
            InitializePluginPort();
        }


        /// <summary>
        /// Initializes the plugin port
        /// </summary>
        private void InitializePluginPort()
        {
            HideConnectorCount = true;
            ResourceName = "Port.Logic.PluginPort";

            // Type ids come from the enum members; the display names come from ToString of enum
            // values 0 and 1.
            AddDesignerType((byte)PluginPortMfc.PluginPortTypes.GetValue, ((PluginPortMfc.PluginPortTypes)0x00).ToString());
            AddDesignerType((byte)PluginPortMfc.PluginPortTypes.GetSetValue, ((PluginPortMfc.PluginPortTypes)0x01).ToString());
        }

        public override string GetCurrentTypeName()
        {
            // A ConfigType with no matching enum member yields its number as text, as
            // Enum.ToString does.
            return ((PluginPortMfc.PluginPortTypes)PortMfc.ConfigType).ToString();
        }

        public override string GetConnectorLabel(byte iConID)
        {
            // Ids 32 and above take their label from the model: for example, id 40 asks
            // PluginPortMfc, while id 5 uses the base label.
            if (iConID >= 32)
            {
                return ((PluginPortMfc)PortMfc).GetConnectorLabel(iConID);
            }
            return base.GetConnectorLabel(iConID);
        }

        public byte? GetConIdMultiForName(string connectorLabel)
        {
            // Returns the model's answer unchanged, including a null result.
            return ((PluginPortMfc)PortMfc).GetConIdMultiForName(connectorLabel);
        }

        /// <summary>
        /// Wraps the label as the single argument for a resource text.
        /// </summary>
        public string[] GetConnectorLabelAsResourceParameter(byte iConID)
        {
            return new string[] { GetConnectorLabel(iConID) };     //Parameter 1 -> Parameter 1
        }

        public override string DisplayPortNameFB
        {
            get
            {
                // The result is the base display name, then " - ", then the model's FunctionName.
                return base.DisplayPortNameFB + " - " + ((PluginPortMfc)PortMfc).FunctionName;
            }
        }


        public override object GetPortControl()
        {
            return new Plugin();
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set, nothing is written, not even the version byte.
            if (serializer.MFCONLY) return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at the end of the stream, and the cast turns it into 255. That
            // value falls to the default branch and throws.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    // Version 1 carries only the base data, which LogicPortBase reads starting
                    // with its own version byte.
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Trying to read unknown PluginPort version: " + version);
            }
        }

    }

}
