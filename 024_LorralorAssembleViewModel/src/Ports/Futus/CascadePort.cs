/*
 * Wraps a CascadePortMfc as a logic port with two designer types, In at index 0 and Out at index
 * 1, and supplies a Cascade control as its port control. Serialization writes a one-byte version
 * header and then defers to the base class, and deserialization accepts only version 1. Only the
 * constructor that takes a CascadePortMfc sets the resource name and registers the designer types.
 */
#region

using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;

#endregion

namespace Lorralor.Assemble.ViewModel.Ports.Futus
{
    public class CascadePort : LogicPortBase, ISerializeMfc
    {
        #region 프로퍼티

        #region CurrentType

        #endregion

        #region 필드

        /// <summary>
        /// Written ahead of the base data by Serialize; DeSerialize rejects any header other than
        /// 1.
        /// </summary>
        private byte serializeVersion = 1;

        #endregion

        #endregion

        #region 생성자

        public CascadePort(FunctionBlockRss fb, ushort iFBAddress)
            : base(new CascadePortMfc(fb, iFBAddress))
        {
        }

        public CascadePort(CascadePortMfc mfcPort)
            : base(mfcPort)
        {
            CreateResourceName();
        }

        private void CreateResourceName()
        {
            ResourceName = "VLCASCADEFB98";

            HasTypeDependendDisplayImage = false;

            // The indices match the values that GetCurrentTypeName casts from PortMfc.ConfigType,
            // so ConfigType 0 reads back as In and 1 as Out.
            AddDesignerType(0,CascadePortTypes.In.ToString());
            AddDesignerType(1,CascadePortTypes.Out.ToString());
        }

        #endregion

        #region ILogicPortOwner

        #endregion

        #region IDigitalPortControlEntity Members

        //имя типа
        public override string GetCurrentTypeName()
        {
            return ((CascadePortTypes) PortMfc.ConfigType).ToString();
        }

        public override byte GetDefaultConnectorId()
        {
            return 32;
        }

        public override object GetPortControl()
        {
            return new Cascade();
        }

        #endregion

        #region ASerializeEntity Members

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // In MFC-only mode nothing at all is written, not even the version byte.
            if (serializer.MFCONLY)
                return;

            stream.WriteByte(serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // At end of stream ReadByte returns -1, which the byte cast turns into 255, so an
            // empty stream ends in NotSupportedException rather than a base read.
            var number = (byte) stream.ReadByte();

            if (number == 1)
            {
                base.DeSerialize(serializer, stream);
                return;
            }

            throw new NotSupportedException("Invalid Version:" + number);
        }

        #endregion
    }
}
