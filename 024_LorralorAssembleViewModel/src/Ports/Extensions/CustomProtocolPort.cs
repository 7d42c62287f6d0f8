/*
 * Presents a custom protocol port in the designer view model around a CustomProtocolPortMfc. The
 * Mfc is cached in myMfc so that Message, MessageAnswerBegin and MessageAnswerLength read and
 * write straight through to it. Connectors from 32 upward take their names from the Mfc's
 * configuration items. LoadCustomProtocolConfig reads ITEM elements into a
 * CustomProtocolPortConfig and an INTERFACE element into the Mfc's message and address settings,
 * then hands the items to the Mfc; SaveConfig writes the items' attributes under a root element.
 * Serialize and DeSerialize put a one-byte version in front of the base port data, and load or
 * save errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Communication.CustomProtocol;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    public class CustomProtocolPort : BasicPortBase, Model.Ports.ITimedGetValue, Model.Serializer.ISerializeMfc
    {
        /// <summary>
        /// Module-bound constructor: InitModul runs after customProtocolPortInit, so myMfc and the
        /// flags are set before the port joins its module.
        /// </summary>
        public CustomProtocolPort(ModulBase parent, ushort iMAddress) : this(new CustomProtocolPortMfc(parent.ModulMfc, iMAddress))
        { InitModul(parent); }

        /// <summary>
        /// Function-block constructor; it does not call InitModul.
        /// </summary>
        public CustomProtocolPort(FunctionBlockRss fb, ushort iFBAddress) : this(new CustomProtocolPortMfc(fb, iFBAddress)) { }

        /// <summary>
        /// The PortMfc object, cast once in customProtocolPortInit so the forwarding properties
        /// need no cast; it stays null until that init has run.
        /// </summary>
        CustomProtocolPortMfc myMfc;
        /// <summary>
        /// Format version that Serialize writes ahead of the base data; DeSerialize accepts only
        /// the value 1.
        /// </summary>
        byte Version = 1;
        /// <summary>
        /// Konstruktor fuer ein CustomProtocolPort
        /// </summary>
        /// <param name="mfcPort">Referenz auf den Communikationsport</param>
        public CustomProtocolPort(CustomProtocolPortMfc mfcPort)
            : base(mfcPort)
        {
            customProtocolPortInit();
        }
        /// <summary>
        /// CustomProtocolPorts werden bei Konfigurationsänderungen neu initialisiert
        /// </summary>
        private void customProtocolPortInit()
        {
            // The port is re-initialised whenever its configuration changes, and connectors are
            // labelled per item, so the count is hidden.
            RefreshAtConfigChange = true;
            HideConnectorCount = true;
            ResourceName = "CUSTOMPROTOCOLPORT";
            myMfc = (CustomProtocolPortMfc)PortMfc;
        }

        #region-----------Passtrough Forwarding CustomProtocolPortMfc-----------
        /// <summary>
        /// Holds no state of its own: the getter and setter go straight to the Mfc, so these are
        /// the same values LoadCustomProtocolConfig assigns from INTERFACE.
        /// </summary>
        public string Message
        {
            get
            { return myMfc.Message; }
            set
            { myMfc.Message = value; }
        }

        public string MessageAnswerBegin
        {
            get
            { return myMfc.MessageAnswerBegin; }
            set
            { myMfc.MessageAnswerBegin = value; }
        }

        public int MessageAnswerLength
        {
            get
            { return myMfc.MessageAnswerLength; }
            set
            { myMfc.MessageAnswerLength = value; }
        }
        #endregion

        public override string GetConnectorLabel(byte iConID)
        {
            // IDs 32 and above index the config items, e.g. 35 reads Items[3]; an ID beyond the
            // item count throws from the array access, and lower IDs fall back to the base label.
            if (iConID >= 32)
            { return ((CustomProtocolPortMfc)PortMfc).Config.Items[iConID - 32].Name; }
            else
            { return base.GetConnectorLabel(iConID); }
        }
        public string[] GetConnectorLabelAsResourceParameter(byte iConID)
        {
            // For item connectors the item name is the only resource parameter; IDs below 32 get
            // null.
            if (iConID >= 32)
            {
                var item = ((CustomProtocolPortMfc)PortMfc).Config.Items[iConID - 32];

                return new[] { item.Name };
            }
            else
                return null;
        }

        public override object GetPortControl()
        { return new CustomProtocol(); }

        /// <summary>
        /// Lade generische Daten aus XElement Format in Framework als Konfiguration.
        /// </summary>
        /// <param name="config">Konfigurationsdaten</param>
        /// <returns>true wenn okay sonst false</returns>
        public bool LoadCustomProtocolConfig(XElement config)
        {
            try
            {
                if (config != null)
                {
                    // Same object as myMfc; the INTERFACE values are written into it directly.
                    CustomProtocolPortMfc myPortMfc = (CustomProtocolPortMfc)PortMfc;
                    // CustomName is set before any item is read, so it stays changed even when a
                    // later element fails and false is returned.
                    CustomName = config.Attribute("CUSTOMNAME").Value;
                    //einzelne Configurationen holen 
                    List<XElement> itemConfig = config.Elements("ITEM").ToList<XElement>();
                    //lege configurationsitems für jeden datenpaket an.
                    CustomProtocolPortConfig mports = new CustomProtocolPortConfig();
                    // One slot is created per ITEM element, in document order, which fixes each
                    // item's connector ID as 32 plus its index.
                    mports.Create(itemConfig.Count);
                    //jedes Items holen und in variable einfuegen
                    for (int i = 0; i < mports.Array.Length; i++)
                    {
                        CustomProtocolPortConfigItem cp = new CustomProtocolPortConfigItem();
                        cp.Name = itemConfig[i].Attribute("CUSTOMNAME").Value;
                        cp.IsInput = Convert.ToBoolean(itemConfig[i].Attribute("INPUT").Value);
                        cp.IsOutput = Convert.ToBoolean(itemConfig[i].Attribute("OUTPUT").Value);
                        // STARTPOS and QUANTITY must fit 0 to 65535 and DECIMALPLACES 0 to 255,
                        // otherwise Convert throws and the load returns false.
                        cp.StartPos = Convert.ToUInt16(itemConfig[i].Attribute("STARTPOS").Value);
                        cp.Quantity = Convert.ToUInt16(itemConfig[i].Attribute("QUANTITY").Value);
                        cp.DecimalPlaces = Convert.ToByte(itemConfig[i].Attribute("DECIMALPLACES").Value);
                        cp.Divisor = Convert.ToUInt32(itemConfig[i].Attribute("DIV").Value);
                        cp.Min = Convert.ToDouble(itemConfig[i].Attribute("MIN").Value);
                        cp.Max = Convert.ToDouble(itemConfig[i].Attribute("MAX").Value);
                        // BYTEORDER holds the numeric byte that SaveConfig writes; the cast to
                        // ByteOrders accepts any byte value without checking it against the enum.
                        cp.ByteOrder = (ByteOrders)Convert.ToByte(itemConfig[i].Attribute("BYTEORDER").Value);
                        mports.Items[i] = cp;
                    }

                    //Werte aus array in struct schreiben
                    XElement ifconfig = config.Element("INTERFACE");
                    // A missing INTERFACE element or child fails on null; the fields assigned
                    // before the failing one keep their new values, and the items are then not
                    // loaded.
                    myPortMfc.Message = ifconfig.Element("MESSAGE").Value;
                    myPortMfc.MessageAnswerBegin = ifconfig.Element("BEGIN").Value;
                    myPortMfc.MessageAnswerLength = Convert.ToInt32(ifconfig.Element("MESSAGELENGTH").Value);
                    myPortMfc.Address.StartPos = Convert.ToUInt16(ifconfig.Element("STARTPOS").Value);
                    myPortMfc.Address.Quantity = Convert.ToUInt16(ifconfig.Element("QTY").Value);
                    myPortMfc.Address.ByteOrder = (ByteOrders)Convert.ToByte(ifconfig.Element("BYTEORDER").Value);
                    // Only the first character of SEPERATOR is kept, as its character code cast to
                    // byte, e.g. ";" gives 59; an empty value throws IndexOutOfRangeException,
                    // which the catch below handles.
                    myPortMfc.Seperator = (byte)ifconfig.Element("SEPERATOR").Value[0];
                    // The items reach the Mfc last, after all interface settings have been
                    // assigned.
                    myPortMfc.LoadCustomProtocolConfig(mports);

                    return true;
                }
            }
            catch (Exception e)
            {
                // Any failure is logged, with a user message from resources and details at debug
                // level, and the method returns false.
                Log.Error(Globals.GetResourceValue("MTM_CUSTOMPROTOCOLERROR"));
                Log.Debug("Fehler beim laden von CustomProtocol Konfigurationsdaten", e);
            }
            return false;
        }

        /// <summary>
        /// Speicher  CustomProtocol-Konfiguration  als XLM ab
        /// </summary>
        /// <param name="root">Wurzelelement</param>
        /// <param name="config">Konfiguration die Gespeichert werden soll</param>
        public void SaveConfig(XElement root, CustomProtocolPortConfig config)
        {
            try
            {
                // A null root writes nothing, and a null config throws inside the try and is only
                // logged.
                if (root != null)
                {
                    //benutzerdefinierten Name abspeichern
                    XAttribute portName = new XAttribute("CUSTOMNAME", string.IsNullOrEmpty(CustomName) ? string.Empty : CustomName);
                    // The port name goes into root first, so a failure in the loop leaves the name
                    // and the items already written in root.
                    root.Add(portName);
                    //alle einzelitems der CustomProtocol Konfig abspeichern lückenlos ausgelesen
                    for (int i = 0; i < config.Array.Length; i++)
                    {
                        //einzelitem der Custom Protocol konfig holen
                        CustomProtocolPortConfigItem itm = config.Items[i];

                        // Null entries are skipped without a placeholder, so on reload the later
                        // items move up one index and their connector IDs shift down by one.
                        if (itm != null)
                        {
                            XElement item = new XElement("ITEM");
                            //einzelne attribute des einzelconfigitems holen
                            XAttribute customName = new XAttribute("CUSTOMNAME", itm.Name);
                            XAttribute input = new XAttribute("INPUT", itm.IsInput);
                            XAttribute output = new XAttribute("OUTPUT", itm.IsOutput);
                            XAttribute startpos = new XAttribute("STARTPOS", itm.StartPos);
                            XAttribute quantity = new XAttribute("QUANTITY", itm.Quantity);
                            XAttribute decimalPlaces = new XAttribute("DECIMALPLACES", itm.DecimalPlaces);
                            XAttribute div = new XAttribute("DIV", itm.Divisor);
                            XAttribute min = new XAttribute("MIN", itm.Min);
                            XAttribute max = new XAttribute("MAX", itm.Max);
                            // The byte order is written as its numeric value so that
                            // LoadCustomProtocolConfig can read it back with Convert.ToByte.
                            XAttribute byteorder = new XAttribute("BYTEORDER", (byte)itm.ByteOrder);
                            //attribute einzeln dranhaengen
                            item.Add(customName);
                            item.Add(input);
                            item.Add(output);
                            item.Add(startpos);
                            item.Add(quantity);
                            item.Add(decimalPlaces);
                            item.Add(div);
                            item.Add(min);
                            item.Add(max);
                            item.Add(byteorder);

                            //einzelnes item der CustomProtocol Konfig zu xml hinzufuegen
                            root.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(Globals.GetResourceValue("MTM_CUSTOMPROTOCOLERROR"));
                Log.Debug("Fehler beim speichern der CustomProtocol Konfigurationsdaten", e);
            }
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set nothing is written, not even the version byte.
            if (serializer.MFCONLY) return;

            stream.WriteByte(Version);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte gives -1 at the end of the stream, which casts to 255 and is rejected like
            // any version other than 1.
            byte readVersion = (byte)stream.ReadByte();

            if (readVersion == 1)
            { base.DeSerialize(serializer, stream); }
            else
            { throw new NotSupportedException("Für CustomProtocolPort wurde eine nicht implementierte Version gelesen: " + readVersion.ToString()); }
        }

    }
}
