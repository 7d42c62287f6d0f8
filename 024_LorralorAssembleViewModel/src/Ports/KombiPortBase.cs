/*
 * Base view-model for ports that switch between a normal and a combined mode, backed by a
 * KombiPortBaseMfc whose mode and partner address it exposes as notifying properties. Subclasses
 * list candidate partner ports through the abstract GetKombiModePorts, usually by passing a
 * pairing test to the protected overload. UpdateMAddress copies the partner's current module
 * address again. Dispose leaves combined mode before base disposal, and serialization puts a
 * version byte in front of the base data.
 */
using System;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using System.ComponentModel;
using Lorralor.Core.PropertyGrid;
using System.IO;

namespace Lorralor.Assemble.ViewModel.Ports
{
    public abstract class KombiPortBase : BasicPortBase, IDisposable, ISerializeMfc
    {
        public abstract System.Collections.Generic.Dictionary<ushort, string> GetKombiModePorts();
        #region VM-Properties

        /// <summary>
        /// The value lives in the model object, so the setter writes through and then raises
        /// PropertyChanged for bound views and the property grid.
        /// </summary>
        [Category("Allgemein")]
        [PropertyOrderAttribute(4)]
        [DisplayName("Modus")]
        [Browsable(true)]
        [DefaultValue(KombiPortModes.Normal)]
        public KombiPortModes CurrentPortMode
        {
            get { return PortMfc.CurrentPortMode; }
            set { PortMfc.CurrentPortMode = value; OnPropertyChanged("CurrentPortMode"); }
        }

        #endregion

        public KombiPortBase(KombiPortBaseMfc mfcPort)
            : base(mfcPort)
        {
            // PortModes is indexed by the mode's byte value, so each mode's display name sits at
            // its own enum number.
            PortModes[(byte)KombiPortModes.Normal] = nameof(KombiPortModes.Normal);
            PortModes[(byte)KombiPortModes.Kombi] = nameof(KombiPortModes.Kombi);
        }

        #region MFC-Properties

        public KombiPortBaseMfc PortMfc
        {
            // The base holds the model as a less specific type, and this cast throws if anything
            // other than a KombiPortBaseMfc was stored there.
            get { return (KombiPortBaseMfc)base.PortMfc; }
            set { base.PortMfc = value; }
        }

        public ushort CurrentKombiMAddress
        {
            get { return PortMfc.CurrentKombiMAddress; }
            set { PortMfc.CurrentKombiMAddress = value; OnPropertyChanged("CurrentKombiMAddress"); }
        }

        #endregion

        #region Methoden

        #region Kombi-Interface

        /// <summary>
        /// The ports of the same module this port can be combined with, by module address; empty
        /// while the port is on no module.
        /// </summary>
        protected System.Collections.Generic.Dictionary<ushort, string> GetKombiModePorts(Func<BasicPortBase, bool> canPair)
        {
            var ports = new System.Collections.Generic.Dictionary<ushort, string>();
            if (Modul != null)
                foreach (BasicPortBase port in Modul.PortListRss.Values)
                    if (port != this && canPair(port))
                        ports[port.MAddress] = port.DisplayCustomPortNameFB;
            return ports;
        }

        public void UpdateMAddress()
        {
            // Acts only in combined mode with a partner set, and writes only when the addresses
            // differ, so PropertyChanged fires only on a real change; with 5 stored and the
            // partner now at 7, the stored address becomes 7.
            if ((CurrentPortMode == KombiPortModes.Kombi) &&
                (PortMfc.KombiPort != null) &&
                CurrentKombiMAddress != PortMfc.KombiPort.MAddress)
            {
                CurrentKombiMAddress = PortMfc.KombiPort.MAddress;
            }
        }

        #endregion


        public override void Dispose()
        {
            // The mode goes through the property, not the model, so listeners see the return to
            // Normal before the base disposes the port.
            if (CurrentPortMode == KombiPortModes.Kombi)
                CurrentPortMode = KombiPortModes.Normal;

            base.Dispose();
        }
		#endregion
        private byte PortVersion = (byte)1;
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set nothing is written, not even the version byte.
            if(serializer.MFCONLY)
            {
                return;
            }
            stream.WriteByte(PortVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at end of stream, which the cast turns into 255, so the default
            // case rejects it.
            var version = (byte)stream.ReadByte();
            switch(version)
            {
                case (byte)1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("Unsupported port version:" + version.ToString());
            }
        }
    }
}
