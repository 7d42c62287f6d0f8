/*
 * Wraps an EnOcean port model for the designer: each constructor builds or takes an
 * EnoceanPortMfc, passes it to the base class and then fills the list of selectable designer types
 * according to the function block's schema serialize version. Connector labels come from resource
 * strings keyed by each connector's EnOcean type, unit, suffix and fixed name, for connector 1
 * (the current connector) and for multi-connectors from ID 32 upward. The upgrade and downgrade
 * hooks rebuild the designer type list, adjust the configured type or the connector with ID 3,
 * stamp the new compatibility version on the model and set _featuresChanged before handing over to
 * the base class. Serialize and DeSerialize put a one-byte format version in front of the base
 * payload.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Core.Logging;
using System.Windows.Controls;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    /// <summary>
    /// EnOcean Port
    /// </summary>
    public class EnoceanPort:BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnoceanPort"/> class.
        /// </summary>
        /// <param name="parent">The parent modul.</param>
        /// <param name="iMAddress">The address.</param>
        public EnoceanPort(ModulBase parent, ushort iMAddress)
            : this(new EnoceanPortMfc(parent.ModulMfc, iMAddress))
        {
            // The chained constructor has already run InitPort by this point, so the designer
            // types exist before the parent module is attached.
            InitModul(parent);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EnoceanPort"/> class.
        /// </summary>
        /// <param name="fb">The parent function block.</param>
        /// <param name="iFBAddress">The address.</param>
        public EnoceanPort(FunctionBlockRss fb, ushort iFBAddress) : this(new EnoceanPortMfc(fb, iFBAddress))
        {
        }

        #region Serializer Version 1
        /// <summary>
        /// DeSerialize requires exactly this byte ahead of the base payload; any other value makes
        /// it throw instead of reading on.
        /// </summary>
        private const byte VERSION = 1;
        /// <summary>
        /// Initializes a new instance of the <see cref="EnoceanPort"/> class.
        /// </summary>
        /// <param name="mfcPort">The MFC port.</param>
        public EnoceanPort(EnoceanPortMfc mfcPort) : base(mfcPort)
        {
            InitPort();
        }

        /// <summary>
        /// Fills the designer types from EnoceanPortTypes, offering fewer types the older the
        /// schema: version 7 and above gets every enum value, 6 leaves out 90, 4 and 5 leave out 90
        /// and 115, and anything below 4 also leaves out 124 and the whole range 56 to 88.
        /// </summary>
        private void InitPort()
        {
            RefreshAtConfigChange = true;
            HideConnectorCount = true;
            ResourceName = "Port_Enocean";

            // Versions are tested from newest down, so a schema at version 8 takes this first
            // branch and one at version 5 takes the third.
            if (FunctionBlock.Schema.SerializeVersion >= (SerializeVersion)7)
            {
                foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
                {
                    // The enum member's name serves as the designer type's label.
                    AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
                }
            }
            else if (FunctionBlock.Schema.SerializeVersion >= (SerializeVersion)6)
            {
                foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
                {
                    if ((byte)enoceanPortType == 90) continue; //KNX-Splitter;
                    AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType)); 
                }
            }
            else if (FunctionBlock.Schema.SerializeVersion >= (SerializeVersion)4)
            {
                foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
                {
                    if ((byte)enoceanPortType == 90 || (byte)enoceanPortType == 115) continue; //KNX-Splitter / LED-Ouput;
                    AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
                }
            }
            else
            {
                /*Version 3*/
                foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
                {
                    if ((byte)enoceanPortType == 90 || (byte)enoceanPortType == 115 || (byte)enoceanPortType == 124) continue; //KNX-Splitter / LED-Output / Unknown;
                    // The range is inclusive, so types 56 and 88 themselves are left out as well.
                    if ((byte)enoceanPortType >= 56 && (byte)enoceanPortType <= 88) continue; //Central command extension block;
                    AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
                }
            }
        }

        /// <summary>
        /// Gets the connector label.
        /// </summary>
        /// <param name="iConID">The connector ID.</param>
        /// <returns>The connector label.</returns>
        public override string GetConnectorLabel(byte iConID)
        {
            // The cast throws InvalidCastException if PortMfc is not an EnoceanPortMfc; every
            // constructor here passes an EnoceanPortMfc to the base constructor.
            var port = (EnoceanPortMfc)PortMfc;
            // Only connector 1 and IDs of 32 or more get an EnOcean label; ID 0 and IDs 2 to 31 go
            // to the base label.
            if (iConID >= 32 || iConID == 1)
            {
                EnoceanPortConnector con;
                if (iConID == 1)
                {
                    con = (EnoceanPortConnector)port.Current;
                }
                else
                {
                    // Subtracting 32 maps the ID onto MultiCons, so ID 32 reads index 0 and ID 35
                    // reads index 3; an ID past the list's end fails here.
                    con = (EnoceanPortConnector)port.MultiCons[iConID - 32];
                }

                string sLabel = string.Empty;

                // This chain picks the base label: GPIO and AI use their suffixed template only
                // when the suffix is above zero, otherwise they fall to the generic per-type key
                // like every other type.
                if (con.EnoceanType == EnoceanPortConnectorTypes.GPIO && con.EnoceanSuffix > 0)
                {
                    // The key ends in the suffix's decimal text, so suffix 2 selects the GPIO
                    // HighLow template key ending in "2".
                    sLabel = Globals.GetResourceValue("Module_EnoceanConnectorType_GPIO_HighLow_TEMPLATE" + con.EnoceanSuffix.ToString());
                }
                else if (con.EnoceanType == EnoceanPortConnectorTypes.AI && con.EnoceanSuffix > 0)
                {
                    sLabel = Globals.GetResourceValue("Module_EnoceanConnectorType_AI_TEMPLATE" + con.EnoceanSuffix.ToString());
                }
                else if (con.EnoceanType == EnoceanPortConnectorTypes.FixedName)
                {
                    sLabel = Globals.GetResourceValue("Module_EnoceanConnectorType_FixedControl_Name_TEMPLATE" + con.FixedName.ToString());
                }
                else
                {
                    // The generic key ends in the numeric byte value of the type, not its name.
                    sLabel = Globals.GetResourceValue("Module_EnoceanConnectorType_" + ((byte)con.EnoceanType));
                }

                // A Switch connector throws away the label chosen above and uses only the switch
                // template, so it never gets a unit or register part.
                if (con.EnoceanType == EnoceanPortConnectorTypes.Switch)
                {
                    sLabel = Globals.GetResourceValue("Module_EnoceanConnectorType_Switch_TEMPLATE" + con.EnoceanSuffix.ToString());
                }
                else
                {
                    // NONE, Degree and the two rotation units get no unit suffix.
                    if (con.EnoceanUnit != EnoceanPortConnectorUnits.NONE && con.EnoceanUnit != EnoceanPortConnectorUnits.Degree && con.EnoceanUnit != EnoceanPortConnectorUnits.Rotation_1min && con.EnoceanUnit != EnoceanPortConnectorUnits.Rotation_10min)
                    {
                        // Labels are joined with " - ", so a Register connector with a unit
                        // outside the excluded set reads base label, then unit, then register
                        // template.
                        sLabel += " - " + Globals.GetResourceValue("Module_EnoceanConnectorUnit_" + ((byte)con.EnoceanUnit));
                    }

                    if (con.EnoceanType == EnoceanPortConnectorTypes.Register)
                    {
                        sLabel += " - " + Globals.GetResourceValue("Module_EnoceanConnectorType_Register_TEMPLATE" + con.EnoceanSuffix.ToString());
                    }
                    else if (con.EnoceanType == EnoceanPortConnectorTypes.FixedName && con.EnoceanSuffix > 0)
                    {
                        // For a FixedName connector with a suffix above zero, the byte template
                        // goes in front with " > ", giving "byte template > fixed name", plus any
                        // unit part added above.
                        sLabel = Globals.GetResourceValue("Module_EnoceanConnectorType_FixedControl_Byte_TEMPLATE" + con.EnoceanSuffix.ToString()) + " > " + sLabel;
                    }
                }
                return sLabel;
            }
            else
            {
                return base.GetConnectorLabel(iConID);
            }
        }

        /// <summary>Gets the connector label as resource parameter.</summary>
        /// <param name="iConID">The connector ID.</param>
        /// <returns></returns>
        public string[] GetConnectorLabelAsResourceParameter(byte iConID)
        {
            // Returns the raw numbers the label is built from instead of the label text; IDs 0 and
            // 2 to 31 give null rather than a base value.
            var port = (EnoceanPortMfc)PortMfc;
            EnoceanPortConnector con;
            if (iConID >= 32)
            {
                con = (EnoceanPortConnector)port.MultiCons[iConID - 32];
            }
            else if (iConID == 1)
            {
                con = (EnoceanPortConnector)port.Current;
            }
            else
            {
                return null;
            }

            // The array order is fixed: type byte, unit byte, suffix and fixed-name byte, each as
            // decimal text.
            string[] sParameter = new string[4];

            sParameter[0] = ((byte)con.EnoceanType).ToString();
            sParameter[1] = ((byte)con.EnoceanUnit).ToString();
            sParameter[2] = con.EnoceanSuffix.ToString();
            sParameter[3] = ((byte)con.FixedName).ToString();
            return sParameter;
        }
        
        /// <summary>Gets the port control.</summary>
        /// <returns></returns>
        public override object GetPortControl()
        {
            // A new Enocean control object is created on every call.
            return new Controls.Extensions.Enocean();
        }

        #region Serializer Version
        #region Serializer Update from Version 2 to Version 3 (29.05.2014)
        /// <summary>
        /// Each upgrade hook resets the designer list to every EnoceanPortTypes value with no
        /// filtering, stamps the new version on the model and flags a features change, and only
        /// then runs the base upgrade.
        /// </summary>
        internal override void UpdateSerializeFrom2To3(SerializeVersion oldVersion, SerializeVersion newVersion)
        {
            DesignerTypes.Clear();
            foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
            {
                AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
            }
            
            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity(newVersion);
            _featuresChanged = true;
            base.UpdateSerializeFrom2To3(oldVersion, newVersion);
        }
        #endregion Serializer Update from Version 2 to Version 3 (29.05.2014)

        #region Serializer Update from Version 3 to Version 4 (19.02.2016)
        /// <summary>
        /// Same steps as the 2-to-3 upgrade: full designer list, new version stamp, features flag,
        /// then the base upgrade.
        /// </summary>
        internal override void UpdateSerializeFrom3To4(SerializeVersion oldVersion, SerializeVersion newVersion)
        {
            DesignerTypes.Clear();
            foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
            {
                AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
            }
            
            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity(newVersion);
            _featuresChanged = true;
            base.UpdateSerializeFrom3To4(oldVersion, newVersion);
        }
        #endregion Serializer Update from Version 3 to Version 4 (19.02.2016)
        
        #region Serializer Update from Version 4 to Version 5 (06.04.2017)
        /// <summary>
        /// Same steps as the earlier upgrades, ending in the base 4-to-5 upgrade.
        /// </summary>
        internal override void UpdateSerializeFrom4To5(SerializeVersion oldVersion, SerializeVersion newVersion)
        {
            DesignerTypes.Clear();
            foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
            {
                AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
            }
            
            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity(newVersion);
            _featuresChanged = true;
            base.UpdateSerializeFrom4To5(oldVersion, newVersion);
        }
        #endregion Serializer Update from Version 4 to Version 5 (06.04.2017)

        #region Serializer Update from Version 5 to Version 6 (16.07.2019)
        internal override void UpdateSerializeFrom5To6(SerializeVersion oldVersion, SerializeVersion newVersion)
        {
            DesignerTypes.Clear();
            foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
            {
                AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
            }
            // Besides rebuilding the list, this step adds the connector with ID 3 through
            // InitializeTimestampConnector.
            var port = (EnoceanPortMfc)PortMfc;

            // The connector is created only when missing, so a port that already has ID 3 does not
            // get a second one.
            if (port.ConnectorList.FindConnectorByConID(3) == null)
            {
                port.InitializeTimestampConnector();
            }
            
            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity(newVersion);
            _featuresChanged = true;
            base.UpdateSerializeFrom5To6(oldVersion, newVersion);
        }
        #endregion Serializer Update from Version 5 to Version 6 (16.07.2019)
        #endregion Serializer Version


        #region Downgrade Serializer Version
        #region Serializer Downgrade to 3 from 4
        /// <summary>
        /// Each of the downgrades to 3, 4 and 5 first maps a configured type in 56 to 88 or equal
        /// to 124 to type 12, then rebuilds the designer list without those same types, so the
        /// configured type is never one that was just removed from the list.
        /// </summary>
        internal override void DowngradeSerializeTo3(SerializeVersion oldTargetVersion)
        {
            // == The new types are not available. Other will be set to one ==
            if (((PortBaseMfc)PortMfc).ConfigType >= 56 && ((PortBaseMfc)PortMfc).ConfigType <= 88 || ((PortBaseMfc)PortMfc).ConfigType == 124) //124 -> Unknown
            {
                ((PortBaseMfc)PortMfc).ConfigType = 12; // -> Multi Input
            }

            // Clearing first means the list holds only the filtered types, with no entries left
            // over from the newer version.
            DesignerTypes.Clear();
            foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
            {
                // == No Central command fresh config extension blocks ==
                if ((byte)enoceanPortType >= 56 && (byte)enoceanPortType <= 88) continue;
                if ((byte)enoceanPortType == 124) continue;

                AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
            }

            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity((SerializeVersion)(0x03));
            // Every upgrade and downgrade path in this class sets _featuresChanged before calling
            // its base method.
            _featuresChanged = true;

            base.DowngradeSerializeTo3(oldTargetVersion);
        }
        #endregion Serializer Downgrade to 3

        #region Serializer Downgrade to 4 from 5
        /// <summary>
        /// Same remapping and filtering as the downgrade to 3, but stamps version 4.
        /// </summary>
        internal override void DowngradeSerializeTo4(SerializeVersion oldTargetVersion)
        {
            // == The new types are not available. Other will be set to one ==
            if (((PortBaseMfc)PortMfc).ConfigType >= 56 && ((PortBaseMfc)PortMfc).ConfigType <= 88 || ((PortBaseMfc)PortMfc).ConfigType == 124) //124 -> Unknown
            {
                ((PortBaseMfc)PortMfc).ConfigType = 12; // -> Multi Input
            }

            DesignerTypes.Clear();
            foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
            {
                // == No Central command fresh config extension blocks ==
                if ((byte)enoceanPortType >= 56 && (byte)enoceanPortType <= 88) continue;
                if ((byte)enoceanPortType == 124) continue;

                AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
            }

            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity((SerializeVersion)(0x04));
            _featuresChanged = true;

            base.DowngradeSerializeTo4(oldTargetVersion);
        }
        #endregion Serializer Downgrade to 4

        #region Serializer Downgrade to 5 from 6
        /// <summary>
        /// Same remapping and filtering as the downgrades to 3 and 4, but stamps version 5.
        /// </summary>
        internal override void DowngradeSerializeTo5(SerializeVersion oldTargetVersion)
        {
            // == The new types are not available. Other will be set to one ==
            if (((PortBaseMfc)PortMfc).ConfigType >= 56 && ((PortBaseMfc)PortMfc).ConfigType <= 88 || ((PortBaseMfc)PortMfc).ConfigType == 124) //124 -> Unknown
            {
                ((PortBaseMfc)PortMfc).ConfigType = 12; // -> Multi Input
            }

            DesignerTypes.Clear();
            foreach (var enoceanPortType in System.Enum.GetValues(typeof(EnoceanPortTypes)))
            {
                // == No Central command fresh config extension blocks ==
                if ((byte)enoceanPortType >= 56 && (byte)enoceanPortType <= 88) continue;
                if ((byte)enoceanPortType == 124) continue;

                AddDesignerType((byte)enoceanPortType, System.Enum.GetName(typeof(EnoceanPortTypes), enoceanPortType));
            }

            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity((SerializeVersion)(0x05));
            _featuresChanged = true;

            base.DowngradeSerializeTo5(oldTargetVersion);
        }
        #endregion Serializer Downgrade to 5

        #region Serializer Downgrade to 6 from 7
        /// <summary>
        /// Removes the connector with ID 3, the one UpdateSerializeFrom5To6 creates when it is
        /// missing; it is taken out of the list before Dispose, so the list never holds a disposed
        /// connector.
        /// </summary>
        internal override void DowngradeSerializeTo6(SerializeVersion oldTargetVersion)
        {
            var port = (EnoceanPortMfc)PortMfc;

            var con = port.ConnectorList.FindConnectorByConID(3);
            if (con != null)
            {
                ((PortBaseMfc)PortMfc).ConnectorList.Remove(con);
                con.Dispose();
            }
            
            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity((SerializeVersion)(0x06));
            _featuresChanged = true;

            base.DowngradeSerializeTo6(oldTargetVersion);
        }
        #endregion Serializer Downgrade to 6
        #endregion Downgrade Serializer Version


        /// <summary>
        /// Serialize the specified stream.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="stream">The stream.</param>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // An MFC-only serializer gets nothing from this port, not even the version byte.
            if (serializer.MFCONLY)
            {
                //Port Configurations only for MFC Execution
                return;
            }
            //Write Version
            stream.WriteByte(VERSION);
            base.Serialize(serializer, stream);
        }

        /// <summary>
        /// Des the serialize.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="stream">The stream.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at end of stream, and the byte cast turns that into 255, which
            // fails the check and throws.
            var version = (byte)stream.ReadByte();
            if (version == VERSION)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException("Serializer Version " + version.ToString());
            }
        }
        #endregion Serializer Version 1
    }
}
