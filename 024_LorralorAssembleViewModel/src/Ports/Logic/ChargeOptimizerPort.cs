/*
 * Charge optimizer logic port view-model over a ChargeOptimizerPortMfc with two designer types,
 * Control and Configuration, named from the model's enum. The current type name is the model's
 * ConfigType read back as that enum. Serialization wraps the base data in a version byte.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class ChargeOptimizerPort : LogicPortBase, ISerializeMfc, ITimedGetValue
    {
        #region Konstruktoren

        /// <summary>
        /// Chains to the model constructor so Init runs on both construction paths.
        /// </summary>
        public ChargeOptimizerPort(Connect.FunctionBlockRss fb, ushort iFBAddress)
            : this(new ChargeOptimizerPortMfc(fb, iFBAddress))
        {
        }
        #endregion Konstruktoren
        #region MFC-Properties
        #endregion MFC-Properties

        public ChargeOptimizerPort(ChargeOptimizerPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        #region Methoden

        private void Init()
        {
            ResourceName = "ChargeOptimizer.Logic";
            // Designer types are named by the enum's ToString, the same text GetCurrentTypeName
            // returns.
            AddDesignerType(0, ChargeOptimizerPortMfc.ChargeOptimizerPortTypes.Control.ToString());
            AddDesignerType(1, ChargeOptimizerPortMfc.ChargeOptimizerPortTypes.Configuration.ToString());
        }

        #region Visio-PropertyConnector
        public override string GetCurrentTypeName()
        {
            // Enum ToString gives the member name, or the plain number for a value the enum does
            // not define.
            return ((ChargeOptimizerPortMfc.ChargeOptimizerPortTypes)PortMfc.ConfigType).ToString();
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.ChargeOptimizer();
        }
        #endregion


        byte SerializationVersion = 1;

        public void Serialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
            {
                // In MFCONLY mode nothing at all is written here.
                return;
            }

            stream.WriteByte(SerializationVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(Model.Serializer.SerializeMfc serializer, Stream stream)
        {
            // A -1 at end of stream becomes 255 and falls to the default case, which throws.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException("ChargeOptimizerPort don't support this version: " + version.ToString());
            }
        }
        #endregion Methoden
    }
}
