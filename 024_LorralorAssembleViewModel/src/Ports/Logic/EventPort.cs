/*
 * Designer view-model for an EventPortMfc model port that marks itself usable on visualizations.
 * It has one unnamed designer type with id 0 and shows an Event control. The
 * UpdateCognosCompatiblity overloads set the model port's serialize compatibility to the previous
 * version, or to CognosLvl1 when none is given, and raise _featuresChanged before the base update.
 * Designer data is a version byte followed by the base port data.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class EventPort : LogicPortBase, ITimedGetValue, ISerializeMfc
    {
        /// <summary>
        /// Throws InvalidCastException unless the block is a FunctionBlockMfc.
        /// </summary>
        public EventPort(FunctionBlockRss fb, ushort iFBAddress) : this(new EventPortMfc((FunctionBlockMfc)fb, iFBAddress))
        { }

        public EventPort(EventPortMfc mfcPort) : base(mfcPort)
        { Initialise(); }
        void Initialise()
        {
            // Set during construction, so the flag holds for every EventPort from the start.
            CanUseOnVisualization = true;
            ResourceName = "eventPort";
            this.AddDesignerType(0, String.Empty);
        }

        public override object GetPortControl() { return new Event(); }

        #region Compatiblity
        internal override void UpdateCognosCompatiblity(SerializeVersion _CompatiblityVersion, SerializeVersion _PreviousVersion)
        {
            // The model port receives the previous version before the base update, and
            // _featuresChanged records the change.
            PortMfc.SetSerializeCompatiblity(_PreviousVersion);
            _featuresChanged = true;
            base.UpdateCognosCompatiblity(_CompatiblityVersion, _PreviousVersion);
        }
        internal override void UpdateCognosCompatiblity(SerializeVersion _CompatiblityVersion)
        {
            // With no previous version, CognosLvl1 is the fixed target.
            PortMfc.SetSerializeCompatiblity(SerializeVersion.CognosLvl1);
            _featuresChanged = true;
            base.UpdateCognosCompatiblity(_CompatiblityVersion);
        }
        #endregion

        byte _ver = 1;
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // Under MFCONLY this port writes nothing.
            if (serializer.MFCONLY) return;
            stream.WriteByte(_ver);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // A missing byte reads as -1, which the cast turns into 255, so it throws
            // NotSupportedException.
            byte ver = (byte)stream.ReadByte();
            if (ver == 1) { base.DeSerialize(serializer, stream); }
            else throw new NotSupportedException("invalid data type : " + ver.ToString());
        }


    }
}
