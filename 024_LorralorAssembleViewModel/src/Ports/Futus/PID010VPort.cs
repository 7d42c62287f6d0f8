/*
 * Represents a PID output port whose mode lives in a PID010VPortMfc model and which offers two
 * hardware types, V010 and PWM. CurrentPortMode reads and writes that model directly and raises a
 * change notification, so the property grid and the model stay in step. The module and model
 * constructors both run InitializePort, which registers designer and schema types and fills four
 * port modes; the module constructor then attaches the parent. Serialization puts a version byte
 * ahead of the base data, and reading rejects any other version.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Futus;
using Lorralor.Core.PropertyGrid;

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    public class PID010VPort : BasicPortBase, ITimedGetValue, IOutputPort, ISerializeMfc
    {
        [Category("Allgemein")]
        [PropertyOrder(4)]
        [DisplayName("Modus")]
        [Browsable(true)]
        [DefaultValue(CpuPIDPortModes.Deaktiv)]
        public CpuPIDPortModes CurrentPortMode
        {
            get
            {
                // The cast holds because every constructor hands the base a PID010VPortMfc.
                return ((PID010VPortMfc) this.PortMfc).CurrentPortMode;
            }
            set
            {
                ((PID010VPortMfc) this.PortMfc).CurrentPortMode = value;
                // The notification is raised only after the model is updated, so listeners that
                // read the property see the new mode.
                this.OnPropertyChanged(j.eq(-1740083836));
            }
        }

        public PID010VPort(ModulBase parent, ushort iMAddress)
          : this(new PID010VPortMfc(parent.ModulMfc, iMAddress))
        {
            // The chained constructor has already run InitializePort on the new model. Only after
            // that is the port tied to its parent module.
            this.InitModul(parent);
        }

        public PID010VPort(FunctionBlockRss fb, ushort iFBAddress)
          : base(new PID010VPortMfc((FunctionBlockMfc) fb, iFBAddress))
        {
        }

        public PID010VPort(PID010VPortMfc mfcPort)
          : base(mfcPort)
        {
          this.InitializePort();
        }

        private void InitializePort()
        {
            this.CanUseOnVisualization = true;
            this.ResourceName = j.eq(-1740082399);
            // Designer and schema types use the same ids: 1 for V010, 2 for PWM.
            this.AddDesignerType((byte) 1, PID010VPortType.V010.ToString());
            this.AddDesignerType((byte) 2, PID010VPortType.PWM.ToString());
            this.AddSchemaType((byte) 1, PID010VPortType.V010.ToString());
            this.AddSchemaType((byte) 2, PID010VPortType.PWM.ToString());
            // The dictionary is replaced, not added to, and gets four entries keyed 0 to 3. Each
            // entry's text comes from GetResourcePortsValue.
            this.PortModes = new System.Collections.Generic.Dictionary<byte, string>(4);
            this.PortModes.Add((byte) 0, this.GetResourcePortsValue(j.eq(-1740083855)));
            this.PortModes.Add((byte) 1, this.GetResourcePortsValue(j.eq(-1740083898)));
            this.PortModes.Add((byte) 2, this.GetResourcePortsValue(j.eq(-1740083880)));
            this.PortModes.Add((byte) 3, this.GetResourcePortsValue(j.eq(-1740083924)));
        }

        public override object GetPortControl()
        {
            return (UserControl) new PID010V();
        }

        /// <summary>
        /// Uses only the given port, not this instance. MAddress 2 gets a fixed text, and without a
        /// module the raw address is shown. Otherwise the module's pin plus one is shown, so pin 3
        /// becomes "4".
        /// </summary>
        public static string PinAddress(CpuPIDPort port)
        {
            if (port.MAddress == 2)
                return j.eq(-1740082375);
            if (port.Modul == null)
                return port.MAddress.ToString();
            return (port.Modul.GetPinFromMAddress(port.MAddress) + 1).ToString();
        }

        private byte serializeVersion = 1;

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // MFC-only serialization skips both the version byte and the base data.
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(this.serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // A -1 from an empty stream casts to 255, which fails the version check and throws.
            byte num = (byte) stream.ReadByte();
            if (num == (byte) 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException(j.eq(-1740082427) + num.ToString());
            }
        }
    }
}
