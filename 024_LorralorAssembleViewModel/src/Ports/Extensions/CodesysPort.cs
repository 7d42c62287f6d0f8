/*
 * Presents a Codesys communication port in the designer view model by wrapping a CodesysPortMfc.
 * Connectors from 32 upward are named after the entries of that port's configuration.
 * LoadCodesysConfig builds a CodesysPortConfig, either from a ready item array or from ITEM child
 * elements, and hands it to the Mfc. SaveConfig writes a given configuration back using the same
 * attribute names, so the loader and the saver must stay in step. Serialize and DeSerialize put a
 * one-byte version in front of the base port data, and load or save errors are logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Communication.Codesys;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    public class CodesysPort : BasicPortBase, Model.Ports.ITimedGetValue, Model.Serializer.ISerializeMfc
    {
        /// <summary>
        /// Module-bound constructor. It builds the Mfc from the parent's ModulMfc and address, runs
        /// CodesysPortInit through the chained constructor, and only then calls InitModul, so the
        /// port is set up before it is attached to its module.
        /// </summary>
        public CodesysPort(ModulBase parent, ushort iMAddress) : this(new CodesysPortMfc(parent.ModulMfc, iMAddress))
        { InitModul(parent); }

        /// <summary>
        /// Function-block constructor; unlike the module-bound one it does not call InitModul.
        /// </summary>
        public CodesysPort(FunctionBlockRss fb, ushort iFBAddress) : this(new CodesysPortMfc(fb, iFBAddress)) { }
        /// <summary>
        /// Format version that Serialize writes ahead of the base data; DeSerialize accepts only
        /// the value 1.
        /// </summary>
        byte Version = 1;
        /// <summary>
        /// Konstruktor fuer ein CodesysPort
        /// </summary>
        /// <param name="mfcPort">Referenz auf den Communikationsport</param>
        public CodesysPort(CodesysPortMfc mfcPort)
            : base(mfcPort)
        {
            CodesysPortInit();
        }
        /// <summary>
        /// Connectors are labelled per configuration item rather than by count, so the count is
        /// hidden and a single designer type with id 0 and an empty name is registered.
        /// </summary>
        private void CodesysPortInit()
        {
            HideConnectorCount = true;
            ResourceName = "CODESYSPORT";
            AddDesignerType(0, string.Empty);
        }
        public override string GetConnectorLabel(byte iConID)
        {
            // IDs from 32 up index the configuration items, e.g. iConID 34 reads Items[2]; an ID
            // past the item count throws from the array access, and lower IDs use the base label.
            if (iConID >= 32)
            { return ((CodesysPortMfc)PortMfc).Config.Items[iConID - 32].Name; }
            else
            { return base.GetConnectorLabel(iConID); }
        }
        public string[] GetConnectorLabelAsResourceParameter(byte iConID)
        {
            // For item connectors the item name is the only resource parameter; IDs below 32 carry
            // no parameters and get null.
            if (iConID >= 32)
            {
                var item = ((CodesysPortMfc)PortMfc).Config.Items[iConID - 32];

                return new[] { item.Name };
            }
            else
                return null;
        }

        public override object GetPortControl()
        { return new Codesys(); }

        /// <summary>
        /// Lade die Communikationskonfiguration aus generischen Array
        /// </summary>
        /// <param name="configs"></param>
        /// <returns></returns>
        public bool LoadCodesysConfig(CodesysPortConfigItem[] configs)
        {
            try
            {
                // A null array leaves the Mfc configuration untouched and yields false; a non-null
                // array becomes the Items of a new config as it is.
                if (configs != null)
                {
                    CodesysPortConfig newConfig = new CodesysPortConfig();
                    newConfig.Items = configs;

                    //Werte aus array in struct schreiben
                    ((CodesysPortMfc)PortMfc).LoadCodesysConfig(newConfig);
                    return true;
                }                
            }
            catch (Exception e)
            {
                // Any failure in the Mfc load is logged, with a user message from resources and
                // details at debug level, and the method returns false instead of throwing.
                Log.Error(Globals.GetResourceValue("MTM_CODESYSERRORMSG"));
                Log.Debug("Fehler beim laden der Codesys Konfigurationsdaten", e);
            }
            return false;
        }
        /// <summary>
        /// Lade generische Daten aus XElement Format in Framework als Konfiguration.
        /// </summary>
        /// <param name="config">Konfigurationsdaten</param>
        /// <returns>true wenn okay sonst false</returns>
        public bool LoadCodesysConfig(XElement config)
        {
            try
            {
                if (config != null)
                {
                    // CustomName is set before any item is read, so it stays changed even when a
                    // later attribute fails and false is returned; a missing attribute makes
                    // .Value fail on null and ends in the catch.
                    CustomName = config.Attribute("CUSTOMNAME").Value;
                    //einzelne Configurationen holen 
                    List<XElement> itemConfig = config.Elements("ITEM").ToList<XElement>();

                    //lege configurationsitems für jeden datenpaket an.
                    CodesysPortConfig mports = new CodesysPortConfig();
                    // One config slot is created per ITEM element, in document order, and that
                    // order decides which connector ID, 32 plus the index, each item gets.
                    mports.Create(itemConfig.Count);
                    //jedes Items holen und in variable einfuegen
                    for (int i = 0; i < mports.Array.Length; i++)
                    {
                        // TYPE is matched to CodesysDataTypes by name, ignoring case, which
                        // matches the enum name SaveConfig writes; STROFF is read only for String
                        // items, just as SaveConfig writes it only for them.
                        CodesysPortConfigItem cp = new CodesysPortConfigItem();
                        //typ in Framework enum umwandeln
                        cp.DataType = (CodesysDataTypes)Enum.Parse(typeof(CodesysDataTypes), itemConfig[i].Attribute("TYPE").Value, true);
                        //länger bei string
                        if (cp.DataType == CodesysDataTypes.String)
                        {
                            cp.FieldLength = Convert.ToUInt16(itemConfig[i].Attribute("STROFF").Value);
                        }
                        cp.Name = itemConfig[i].Attribute("CUSTOMNAME").Value;
                        cp.Min = Convert.ToDouble(itemConfig[i].Attribute("MIN").Value);
                        cp.Max = Convert.ToDouble(itemConfig[i].Attribute("MAX").Value);
                        cp.DecimalPlaces = Convert.ToByte(itemConfig[i].Attribute("DECIMALPLACES").Value);
                        cp.Divisor = Convert.ToUInt32(itemConfig[i].Attribute("DIV").Value);
                        // INPUT and OUTPUT hold bool text such as true or false, as SaveConfig
                        // writes it.
                        cp.IsInput = Convert.ToBoolean(itemConfig[i].Attribute("INPUT").Value);
                        cp.IsOutput = Convert.ToBoolean(itemConfig[i].Attribute("OUTPUT").Value);
                        mports.Items[i] = cp;
                    }
                    //Werte aus array in struct schreiben
                    ((CodesysPortMfc)PortMfc).LoadCodesysConfig(mports);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(Globals.GetResourceValue("MTM_CODESYSERRORMSG"));
                Log.Debug("Fehler beim laden der Codesys Konfigurationsdaten", e);
            }
            return false;
        }

        /// <summary>
        /// Speicher  Codesyskonfiguration  als XLM ab
        /// </summary>
        /// <param name="root">Wurzelelement</param>
        /// <param name="config">Konfiguration die Gespeichert werden soll</param>
        public void SaveConfig(XElement root, CodesysPortConfig config)
        {
            try
            {
                // A null root writes nothing, and a null config throws inside the try and is only
                // logged.
                if (root != null)
                {
                    //benutzerdefinierten Name abspeichern
                    XAttribute portName = new XAttribute("CUSTOMNAME", string.IsNullOrEmpty(CustomName) ? string.Empty : CustomName);
                    // The port name goes into root before any item, so a failure inside the loop
                    // leaves root holding the name and the items already written.
                    root.Add(portName);
                    //alle einzelitems der Codesysconfig abspeichern lückenlos ausgelesen
                    for (int i = 0; i < config.Array.Length; i++)
                    {
                        //einzelitem der codesys konfig holen
                        CodesysPortConfigItem itm = config.Items[i];

                        // Null entries are skipped without a placeholder, so on reload the later
                        // items move up one index and their connector IDs drop by one.
                        if (itm != null)
                        {
                            XElement item = new XElement("ITEM");
                            //einzelne attribute des einzelconfigitems holen
                            XAttribute xatype = new XAttribute("TYPE", itm.DataType);
                            item.Add(xatype);
                            //nur bei einem string gibt 
                            if (itm.DataType == CodesysDataTypes.String)
                            {
                                XAttribute strLength = new XAttribute("STROFF", itm.FieldLength);
                                item.Add(strLength);
                            }

                            XAttribute customName = new XAttribute("CUSTOMNAME", itm.Name);
                            XAttribute min = new XAttribute("MIN", itm.Min);
                            XAttribute max = new XAttribute("MAX", itm.Max);
                            XAttribute decimalPlaces = new XAttribute("DECIMALPLACES", itm.DecimalPlaces);
                            XAttribute div = new XAttribute("DIV", itm.Divisor);
                            XAttribute input = new XAttribute("INPUT", itm.IsInput);
                            XAttribute output = new XAttribute("OUTPUT", itm.IsOutput);
                            //attribute einzeln dranhaengen
                            item.Add(customName);
                            item.Add(min);
                            item.Add(max);
                            item.Add(decimalPlaces);
                            item.Add(div);
                            item.Add(input);
                            item.Add(output);

                            //einzelnes item derver codesyskonfig zu xml hinzufuegen
                            root.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(Globals.GetResourceValue("MTM_CODESYSERRORMSG"));
                Log.Debug("Fehler beim speichern der  Codesys Konfigurationsdaten", e);
            }
        }
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // With MFCONLY set nothing is written, not even the version byte.
            if (serializer.MFCONLY) return;

            // Stream layout: one version byte, then the base port data.
            stream.WriteByte(Version);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte gives -1 at the end of the stream, which casts to 255 and so lands in the
            // exception branch like any version other than 1.
            byte readVersion = (byte)stream.ReadByte();

            if (readVersion == 1)
            { base.DeSerialize(serializer, stream); }
            else
            { throw new NotSupportedException("Für CodesysPort wurde eine nicht implementierte Version gelesen: " + readVersion.ToString()); }
        }
    }
}
