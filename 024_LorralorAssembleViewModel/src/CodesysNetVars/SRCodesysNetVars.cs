/*
 * Converts CODESYS network-variable declarations between arrays of CodesysPortConfigItem and two
 * file formats, an XML GVL file and a plain-text EXP file. Both importers reduce the file to one
 * declaration string and pass it to ExportStringParser. That parser reads the names and types
 * between VAR_GLOBAL and END_VAR and gives each item a value range. Both writers emit one "Name AT
 * %Q* :TYPE;" line per item, with a fallback name for null names and a length suffix for strings.
 * They then add communication settings that include the inherited CobID.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Communication.Codesys;
using Lorralor.Assemble.Model.Compatibility;

namespace CodesysNetVars
{
    /// <summary>
    /// Adds file import and export to the inherited net-variable model; the writers take CobID and
    /// the signature constants PDO_SIG, WIN_CONFIG_SIG and WIN_RANGE_SIG from the base class.
    /// </summary>
    public class SRCodesysNetVars : Lorralor.Assemble.Model.Communication.CodesysNetVars.SRCodesysNetVars
    {
        #region-------------VIABUS unified file formats-------------

      

        public SRCodesysNetVars()
            : base()
        { }

        #endregion

        #region --------VIABUS import and create PortConfig files-------------------

        /// <summary>
        /// Loads the XML, takes the first Declarations element and the first CDATA child under it,
        /// and parses that text; other children are ignored. Throws InvalidDataException when
        /// either part is missing, and XmlDocument.Load throws on a missing file or malformed XML.
        /// </summary>
        public CodesysPortConfigItem[] ImportGvlFile(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);

            // The node-list indexer yields null when no Declarations element exists, so the null
            // check below handles that case instead of an index exception.
            XmlElement decl = (XmlElement)doc.GetElementsByTagName("Declarations")[0];
            if(decl == null)
                throw new InvalidDataException("GVL file is empty!");

            XmlNode cDataText = decl.FirstChild;
            // Skips any whitespace, text or comment nodes that come before the CDATA block.
            while (cDataText != null && !(cDataText is XmlCDataSection) )
                cDataText = cDataText.NextSibling;

            if (cDataText == null)
                throw new InvalidDataException("Can not find declaration section in the GVL file!");

            return ExportStringParser(((XmlCDataSection)cDataText).Data);
        }

        /// <summary>
        /// Builds a GVL document from scratch and saves it over fileName. The root GVL element
        /// holds Declarations, with the VAR_GLOBAL text in CDATA, followed by a CommunicationBlock.
        /// CobID is the only value that varies in that block; every other setting is fixed.
        /// </summary>
        public void CreateGvlFile(string fileName, CodesysPortConfigItem[] config)
        {
            XmlNode node; 

            XmlDocument doc = new XmlDocument();
            XmlNode decl = doc.CreateElement("GVL");
            doc.AppendChild(decl);
            
            XmlNode el = doc.CreateElement("Declarations");

            StringBuilder gvl = new StringBuilder("VAR_GLOBAL");
            // Example: an item at index 0 with a null Name, type String and FieldLength 20 becomes
            // a tab plus "Element_0 AT %Q* :STRING(20);", and a Bool named x becomes a tab plus "x
            // AT %Q* :BOOL;".
            for (int j = 0; j < config.Length; j++)
            {
                gvl.Append('\n');
                gvl.Append('\t'); 
                if (config[j].Name != null)
                    gvl.Append(config[j].Name);
                else
                {
                    gvl.Append("Element_");  
                    gvl.Append(j);
                }

                gvl.Append(" AT %Q* :");
                // The upper-cased enum name is written as the CODESYS type keyword, so each
                // CodesysDataTypes member name must spell that keyword.
                gvl.Append(config[j].DataType.ToString().ToUpper());
                if (config[j].DataType == CodesysDataTypes.String)
                {
                    gvl.Append('(');
                    gvl.Append(config[j].FieldLength);
                    gvl.Append(')');
                }
                gvl.Append(';');
            }
            gvl.Append('\n');
            gvl.Append("END_VAR");

            // CDATA keeps the declaration text verbatim, and this is the section ImportGvlFile
            // searches for when reading the file back.
            node = doc.CreateCDataSection(gvl.ToString());
            el.AppendChild(node);
            decl.AppendChild(el);

            el = doc.CreateElement("CommunicationBlock");
            XmlAttribute atr = doc.CreateAttribute("ActiveNodeOnly");
            atr.Value = "0";
            el.Attributes.Append(atr);

            node = doc.CreateElement("CobId");
            node.InnerText = CobID.ToString();
            el.AppendChild(node);
            node = doc.CreateElement("SYNC_RTR");
            node.InnerText = "false";
            el.AppendChild(node);
            node = doc.CreateElement("SYNC_Increment");
            node.InnerText = "0";
            el.AppendChild(node);
            node = doc.CreateElement("SYNC_Offset");
            node.InnerText = "0";
            el.AppendChild(node);
            node = doc.CreateElement("HeartbeatOn");
            node.InnerText = "false";
            el.AppendChild(node);
            node = doc.CreateElement("BootupOn");
            node.InnerText = "0";
            el.AppendChild(node);
            node = doc.CreateElement("HeartbeatTime");
            node.InnerText = "0";
            el.AppendChild(node);
            node = doc.CreateElement("NMTCommunication");
            node.InnerText = "0005";
            el.AppendChild(node);
            node = doc.CreateElement("LifeGuardingOn");
            node.InnerText = "false";
            el.AppendChild(node);
            decl.AppendChild(el);

            doc.Save(fileName);
        }

        /// <summary>
        /// Reads the whole file as ASCII and parses it. FileMode.Open throws if the file does not
        /// exist, and non-ASCII bytes decode as question marks.
        /// </summary>
        public CodesysPortConfigItem[] ImportExpFile(string fileName)
        {
            string fileContent;
            using (StreamReader reader = new StreamReader(File.Open(fileName, FileMode.Open), Encoding.ASCII))
            {
                fileContent = reader.ReadToEnd();
                reader.Close();
            }

            return ExportStringParser(fileContent);
        }

        /// <summary>
        /// Serves as the parser for both import paths. It takes the text between the first
        /// VAR_GLOBAL and the next END_VAR and splits it on semicolons. Each non-blank piece splits
        /// on colons: the first part, trimmed, becomes the name, and the second part is parsed
        /// case-insensitively as a CodesysDataTypes value. A piece with no colon or an unknown type
        /// aborts the whole import with InvalidDataException. Every parsed item is marked as an
        /// output.
        /// </summary>
        static CodesysPortConfigItem[] ExportStringParser(string fileContent)
        {
            if (string.IsNullOrWhiteSpace(fileContent))
                throw new InvalidDataException("Codesys import: GVL file is empty!"); 

            CodesysPortConfigItem portCfg;
            int startIndex = fileContent.IndexOf("VAR_GLOBAL"); 
            if (startIndex < 0)
                throw new InvalidDataException("Codesys import: Can not find VAR_GLOBAL construct in the code!");

            // 10 is the length of "VAR_GLOBAL", so the END_VAR search and the substring both start
            // right after the keyword.
            startIndex += 10;
            int stopIndex = fileContent.IndexOf("END_VAR", startIndex);
            if (stopIndex < 0)
                throw new InvalidDataException("Codesys import: Can not find END_VAR construct in the code!");

            // Example: "VAR_GLOBAL\n\tx :BOOL;\nEND_VAR" yields the pieces "\n\tx :BOOL" and "\n".
            // The blank second piece is skipped, and the first gives Name x, type Bool, Min 0 and
            // Max 1.
            var varString = fileContent.Substring(startIndex, stopIndex - startIndex).Split(new []{';'});
            var config = new List<CodesysPortConfigItem>(varString.Length);

            for (int i = 0; i < varString.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(varString[i]))
                {
                    string[] declSplitChar = varString[i].Split(':');
                    if (declSplitChar.Length < 2)
                    {
                        LogMfc.Debug("CODESYS Import: no colon in variable declaration! " + varString[i]);
                        throw new InvalidDataException("CODESYS Import: no colon in variable declaration! " + varString[i]);
                    }
                    
                    portCfg = new CodesysPortConfigItem();
                    portCfg.Name = declSplitChar[0].Trim();
                    var dataTypeString = declSplitChar[1].Trim();
                    CodesysDataTypes dataType;
                    if (!Enum.TryParse(dataTypeString, true, out dataType))
                    {
                        LogMfc.Debug("CODESYS Import: cannot pars data type! " + varString[i]);
                        throw new InvalidDataException("CODESYS Import: cannot parse data type! " + varString[i]);
                    }

                    portCfg.IsOutput = true;

                    portCfg.DataType = dataType;
                    // Min and Max are taken from the .NET numeric type named in each case. A type
                    // with no case here leaves Min and Max as the new item set them.
                    switch (dataType)
                    {
                        case CodesysDataTypes.Bool:
                            portCfg.Min = 0;
                            portCfg.Max = 1;
                            break;
                        case CodesysDataTypes.Byte:
                        case CodesysDataTypes.Sint:
                            portCfg.Min = sbyte.MinValue;
                            portCfg.Max = sbyte.MaxValue;
                            break;
                        case CodesysDataTypes.Usint:
                            portCfg.Min = byte.MinValue;
                            portCfg.Max = byte.MaxValue;
                            break;
                        case CodesysDataTypes.Uint:
                            portCfg.Min = ushort.MinValue;
                            portCfg.Max = ushort.MaxValue;
                            break;
                        case CodesysDataTypes.Int:
                        case CodesysDataTypes.Word:
                            portCfg.Min = short.MinValue;
                            portCfg.Max = short.MaxValue;
                            break;
                        case CodesysDataTypes.Udint:
                            portCfg.Min = uint.MinValue;
                            portCfg.Max = uint.MaxValue;
                            break;
                        case CodesysDataTypes.Dint:
                        case CodesysDataTypes.Dword:
                            portCfg.Min = int.MinValue;
                            portCfg.Max = int.MaxValue;
                            break;
                        case CodesysDataTypes.Real:
                            portCfg.Min = float.MinValue;
                            portCfg.Max = float.MaxValue;
                            break;
                        case CodesysDataTypes.Lreal:
                            portCfg.Min = double.MinValue;
                            portCfg.Max = double.MaxValue;
                            break;
                        // Strings get the full int range as Min and Max; this parser never sets
                        // FieldLength.
                        case CodesysDataTypes.String:
                            portCfg.Min = int.MinValue;
                            portCfg.Max = int.MaxValue;
                            break;
                    }
                    
                    config.Add(portCfg);
                }
            }
            return config.ToArray();
        }

        /// <summary>
        /// Writes the EXP text format and replaces any existing file. The output starts with a
        /// header carrying FILE_VERSION, PDO_SIG and the COB name. Next comes the VAR_GLOBAL block,
        /// with the same per-item line as CreateGvlFile but without the tab. COBID, OBJECT and
        /// window-setting lines follow at the end. cobName, "_COB ID: " followed by CobID, appears
        /// in both the header and the trailer.
        /// </summary>
        public void CreateExpFile(string fileName, CodesysPortConfigItem[] config)
        {
            using (StreamWriter file = new StreamWriter(File.Open(fileName, FileMode.Create), Encoding.ASCII))
            {
                int i;
                string varName;
                string dataTypeName;

                const string COB = "_COB ID: ";
                string cobName = COB + CobID;

                file.WriteLine("FILE_VERSION = 1");
                file.WriteLine(PDO_SIG + cobName + "\" }");
                file.WriteLine("{ SIMULATOR=\"13.2.1.0\" }");
                file.WriteLine("{ ACTIVE_ONLY=\"0\" }");
                file.WriteLine("VAR_GLOBAL");

                for (i = 0; i < config.Length; i++)
                {
                    varName = config[i].Name == null ? "Element_" + i.ToString() : config[i].Name;
                    dataTypeName = config[i].DataType.ToString().ToUpper();
                    // Only strings carry a length suffix; FieldLength 32, for example, gives
                    // STRING(32).
                    if (dataTypeName == "STRING")
                    {
                        dataTypeName = dataTypeName + "(" + config[i].FieldLength.ToString() + ")";
                    }

                    file.WriteLine(varName + " AT %Q* :" + dataTypeName + ";");
                }
                file.WriteLine("END_VAR");
                file.WriteLine("{ COBID=\"" + cobName + "\" }");
                file.WriteLine("{ OBJECT=\"" + cobName);
                file.WriteLine(" RTR=\"false\"");
                file.WriteLine(" [SYNC]");
                file.WriteLine(" NMT=\"false\"");
                file.WriteLine(WIN_CONFIG_SIG);
                file.WriteLine(WIN_RANGE_SIG);
                file.WriteLine(" [0,0]...[0,10]=1");
                file.WriteLine(" [0,11]...[0,15]=0");

                file.Flush();
                file.Close();
            }
        }
        #endregion
    }
}
