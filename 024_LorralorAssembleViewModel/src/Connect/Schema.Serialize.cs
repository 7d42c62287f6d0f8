/*
 * Writes and reads a schema's binary layout: a leading version byte, then header fields gated by
 * version thresholds, then base-class data, per-module values and trailing blocks for color,
 * images, hardware series, peripherals, statistic views, vector graphics and a protection
 * password. Serialize writes the header fields in the order the private DeSerialize overload reads
 * them, so any change must be made in both. The public DeSerialize reads the version byte, calls
 * that overload, then base.DeSerialize, then each module in ModulesRss order, then the trailing
 * blocks. It then rebuilds derived state: module addresses, RSS interfaces, compatibility port
 * moves, com ports and layout-specific naming. DeserializedModules wraps each MFC module for
 * ModulesRss under lockModules and makes sure an unassigned module exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Articles;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Connect
{
    public partial class SchemaRss : SchemaMfc, ISerializeMfc, INotifyPropertyChanged, IDisposable
    {
        #region ISerializeRss Member

        #region Serialize

        /// <summary>
        /// Writes the layout selected by CurrentVersion, which may be raised here before the
        /// version byte goes out. Each later block is written only when CurrentVersion passes the
        /// same threshold that DeSerialize checks. When serializer.MFCONLY is set, only the
        /// base-class data is written, with no version byte or header in front of it.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // Runs before the MFCONLY check, so it applies to both output paths.
            SetSerializeCompatiblity(SerializeVersion);
            if (serializer.MFCONLY)
            {
                base.Serialize(serializer, stream);
                return;
            }

            // A schema loaded as version 18 or 19 is saved as 20, so its file gets the version 20
            // layout, including the header image block that versions 20 to 22 carry.
            if (CurrentVersion == 18 || CurrentVersion == 19)
            {
                CurrentVersion = 20; //18 und 19 unnötig werden jetzt einfach übersprungen, aber noch einmal neu serialisiert
            }

            // A schema loaded as 22 is saved as 23, which moves the image block from the header to
            // after the module data.
            if (CurrentVersion == 22)
            {
                CurrentVersion = 23; //22 unnötig werden jetzt einfach übersprungen, aber noch einmal neu serialisiert
            }

            //Control System Guid daten füllen, wenn leer
            if (SchemaType == SchemaTypes.Template && string.IsNullOrEmpty(ControlSystemGuid))
            {
                // Only templates get a new GUID, and only when none is set, so an existing
                // ControlSystemGuid is kept across saves.
                ControlSystemGuid = Guid.NewGuid().ToString();
            }

            // Visualization blocks are cleared recursively on every function block below the root
            // FunctionBlock before writing. This changes the live in-memory schema, not only the
            // output.
            foreach (var fb in FunctionBlock.FunctionBlockList.Values)
            {
                ClearVisualizationBlock(fb);
            }

            // The version byte is the first byte of the stream and selects the branch in
            // DeSerialize, which accepts 1 to 36 and throws NotSupportedException for anything
            // else.
            stream.WriteByte(CurrentVersion);

            //3
            stream.Write(serializer.SerializeDateTime(Created));
            //4
            stream.Write(serializer.SerializeString(FileName));
            //6
            stream.Write(serializer.SerializeString(CustomerId));
            //8
            stream.Write(serializer.SerializeDateTime(ControlSystemExportDate));
            //9
            stream.Write(serializer.SerializeString(MacAddress));

            //11
            stream.WriteByte((byte)SchemaType);

            //12
            stream.Write(serializer.SerializeString(ExpertPassword));

            //13
            stream.Write(serializer.SerializeString(NormalPassword));

            //14
            stream.Write(serializer.SerializeString(Street));
            // Street, Plz, Ort and Country follow NormalPassword directly, and DeSerialize reads
            // them back as one group only for versions above 14.
            stream.Write(serializer.SerializeString(Plz));
            stream.Write(serializer.SerializeString(Ort));
            stream.Write(serializer.SerializeString(Country));

            //15
            stream.Write(serializer.SerializeString(ControlSystemIP));
            //16
            stream.Write(serializer.SerializeInt(ControlSystemPort));

            //17
            stream.Write(serializer.SerializeString(FunctionBlock.Description));
            // Description, formatted description, name and LastModifiedVersion are read back as
            // one group for versions above 8.
            stream.Write(serializer.SerializeString(FunctionBlock.DescriptionFormatted));
            stream.Write(serializer.SerializeString(FunctionBlock.Name));
            stream.Write(serializer.SerializeString(LastModifiedVersion));

            stream.Write(serializer.SerializeDateTime(WebExportDate));

            // StatisticMode is stored as a single byte, so its enum values must fit in 0 to 255.
            stream.WriteByte((byte)StatisticMode);

            //12
            stream.Write(serializer.SerializeString(CustomerServiceUrl));

            //18
            stream.Write(serializer.SerializeString(DescriptionImage));
            stream.Write(serializer.SerializeString(CustomServerHostname));
            stream.Write(serializer.SerializeString(CustomUserName));
            stream.Write(serializer.SerializeString(CustomUserPassword));

            //19
            if (CurrentVersion > 17)
            {
                // Versions above 17 write the controller as a byte, older ones as the enum name.
                // DeSerialize reads the name only below 19. The two agree because 18 and 19 are
                // raised to 20 above and are never written.
                stream.WriteByte((byte)Controller);
            }
            else
            {
                stream.Write(serializer.SerializeString(Controller.ToString()));
            }

            //20
            stream.Write(serializer.SerializeString(WanIP));
            stream.Write(serializer.SerializeString(Dyndns));
            stream.Write(serializer.SerializeString(Gateway));
            stream.Write(serializer.SerializeString(LanIP));
            stream.Write(serializer.SerializeString(PortForwarding));
            stream.Write(serializer.SerializeString(Subnet));
            // Each bool becomes one byte through SerializeBoolToByte, matched by DeSerializeBool
            // on read.
            stream.WriteByte(serializer.SerializeBoolToByte(UseCustomWebserver));
            stream.WriteByte(serializer.SerializeBoolToByte(UseDefaultWebserver));
            stream.WriteByte(serializer.SerializeBoolToByte(UseLiveNetwork));
            stream.WriteByte(serializer.SerializeBoolToByte(UseTestNetwork));

            //21
            stream.Write(serializer.SerializeString(ServerId));

            //22
            if (CurrentVersion > 17)
            {
                stream.Write(serializer.SerializeString(Group));
                stream.Write(serializer.SerializeString(Tags));
            }

            // The header image block is written only for versions 20 to 22. From 23 on, the same
            // key/value pairs are written after the module data instead.
            if (CurrentVersion > 19 && CurrentVersion < 23)
            {
                //deprecated ->Images
                var cImageCount = Images.Count;
                // Each collection is prefixed with its count via SerializeCount, and the reader
                // loops exactly that many times.
                serializer.SerializeCount(stream, (uint)cImageCount);
                foreach (var image in Images)
                {
                    stream.Write(serializer.SerializeString(image.Key));
                    stream.Write(serializer.SerializeString(image.Value));
                }
            }

            // Options and the compressed price close the header for versions above 26, matching
            // the tail of the private DeSerialize.
            if (CurrentVersion > 26)
            {
                //23
                var r = Options.Count;
                serializer.SerializeCount(stream, (uint)r);
                foreach (var option in Options)
                {
                    stream.Write(serializer.Serialize(option));
                }

                stream.Write(serializer.SerializeDoubleCompressed(PriceInEuro));
            }

            //Modulwerte bzw. Settings serialisieren
            base.Serialize(serializer, stream);
            // Module values are written in ModulesRss enumeration order with no count or IDs.
            // DeSerialize reads them into the existing ModulesRss entries in their own order, so
            // it relies on both sides enumerating the same modules identically.
            foreach (var modul in ModulesRss.Values)
            {
                serializer.Serialize(stream, modul);
            }

            if (CurrentVersion > 20)
            {//24
                // Three raw bytes in red, green, blue order; MainColorRgb needs at least three
                // entries or the indexing throws.
                stream.WriteByte(MainColorRgb[0]);
                stream.WriteByte(MainColorRgb[1]);
                stream.WriteByte(MainColorRgb[2]);
            }

            if (CurrentVersion > 22) //22 unnötig werden jetzt einfach übersprungen, aber noch einmal neu serialisiert
            {//23 
                var cImageCount = Images.Count;
                serializer.SerializeCount(stream, (uint)cImageCount);
                // Setting CompactOnce makes the following full collection also compact the large
                // object heap, before the image strings are serialized.
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect();
                foreach (var image in Images)
                {
                    stream.Write(serializer.SerializeString(image.Key));
                    stream.Write(serializer.SerializeString(image.Value));
                }
            }

            if (CurrentVersion > 26)
            {
                //27
                stream.WriteByte((byte)HWSerie);

                // StatisticInterval uses the same encoding as counts and is read back with
                // DeSerializeCount.
                serializer.SerializeCount(stream, StatisticInterval);

                // Peripherals are written as key plus serialized object, statistic views as the
                // object alone, and vector graphics as key plus string.
                var incount = Peripherie.Count;
                serializer.SerializeCount(stream, (uint)incount);
                foreach (var g in Peripherie)
                {
                    stream.Write(serializer.SerializeString(g.Key));
                    stream.Write(serializer.Serialize(g.Value));
                }


                incount = StatisticViews.Count;
                serializer.SerializeCount(stream, (uint)incount);
                foreach (var g in StatisticViews)
                {
                    stream.Write(serializer.Serialize(g));
                }


                incount = VectorGraphics.Count;
                serializer.SerializeCount(stream, (uint)incount);
                foreach (var g in VectorGraphics)
                {
                    stream.Write(serializer.SerializeString(g.Key));
                    stream.Write(serializer.SerializeString(g.Value));
                }

            }

            // The protection password is the last field and is present only above version 27.
            if (CurrentVersion > 27)
            {
                //28
                stream.Write(serializer.SerializeString(ProtectionPassword));
            }
        }

        /// <summary>
        /// Walks the function block tree depth first. On each path it removes the first block whose
        /// name contains the given text (a substring match, not an exact one) from its parent, and
        /// does not search that block's children. Example: with name "Vis", a child named "Visu 1"
        /// is removed and its own children are not examined.
        /// </summary>
        private void RemoveFunctionBlockByName(FunctionBlockRss parent, FunctionBlockRss block, string name)
        {
            if (block.Name.Contains(name))
            {
                parent.RemoveFunctionBlock(block);
                return;
            }

            foreach (FunctionBlockRss child in block.FunctionBlockList.Values)
            {
                RemoveFunctionBlockByName(block, child, name);
            }
        }

        /// <summary>
        /// Casts each block to FunctionBlockRss, so every block in the tree must be of that type or
        /// an InvalidCastException is thrown. It clears the block's visualization blocks, then
        /// recurses into its children.
        /// </summary>
        private static void ClearVisualizationBlock(FunctionBlockMfc f)
        {
            var fb = ((FunctionBlockRss)f);
            fb.VisualizationBlocks.Clear();
            foreach (var fbc in fb.FunctionBlockList.Values)
            {
                ClearVisualizationBlock(fbc);
            }
        }

        /// <summary>
        /// MFC FunctionBlock.ModulesMfc nach Rss übergeben 
        /// </summary>
        protected override void DeserializedModules()
        {
            // Modules whose creation is cancelled are collected here and removed via
            // base.RemoveModul only once the enumeration of ModulesMfc has finished.
            List<AnyModulMfc> removeModules = new List<AnyModulMfc>();

            foreach (var modul in ModulesMfc.Values)
            {
                // The lock is taken and released per module. An existing entry with the same ID is
                // replaced, so repeated calls leave one RSS wrapper per MFC module ID.
                MonitorExt.Enter2(lockModules, this);
                try
                {
                    if (ModulesRss.ContainsKey(modul.ID))
                    {
                        ModulesRss.Remove(modul.ID);
                    }

                    ModulesRss.Add(modul.ID, ModulFactory.CreateModul(modul));
                }
                catch (OperationCanceledException)
                {
                    // An OperationCanceledException from inside the try marks this module for
                    // removal instead of stopping the whole pass.
                    removeModules.Add(modul);
                }
                finally
                {
                    Monitor.Exit(lockModules);
                }
            }

            foreach (var removeModule in removeModules)
            {
                base.RemoveModul(removeModule);
            }

            // The unassigned module is looked up under the fixed ID 6553565535. If it is absent, a
            // new one is created and added, so NoModule is set on both paths.
            if (ModulesRss.ContainsKey(6553565535))
            {
                NoModule = (UnassignedModul)ModulesRss[6553565535];
            }
            else
            {
                NoModule = new UnassignedModul(this);
                AddModul(NoModule);
            }

        }

        /// <summary>
        /// For versions above 8, setting this makes DeSerialize stop after the base-class data,
        /// skipping module values, trailing blocks and post-processing. Image entries read in the
        /// header are then read but not stored.
        /// </summary>
        public bool IsHeaderOnly { get; set; }

        #endregion

        #region DeSerialize

        /// <summary>
        /// Versions 3 to 36 share one path. Versions 1 and 2 read only the header and base data.
        /// Any other value throws NotSupportedException, including an empty stream, where ReadByte
        /// returns -1 and the byte cast turns it into 255. The version is also stored in
        /// CurrentVersion, so a later Serialize keeps this layout unless it raises the version
        /// there.
        /// </summary>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte serializeCurrentVersion = (byte)stream.ReadByte();
            CurrentVersion = serializeCurrentVersion;
            switch (serializeCurrentVersion)
            {
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                case 28:
                case 29:
                case 30:
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                    {
                        // From version 16 on, the current unassigned module is removed and
                        // NoModule cleared before any data is read.
                        if (serializeCurrentVersion > 15)
                        {
                            RemoveModul(NoModule);
                            NoModule = null;
                        }
                        DeSerialize(serializer, stream, serializeCurrentVersion);
                        // IsHeaderOnlyMF is copied before base.DeSerialize so the base-class read
                        // also runs in header-only mode.
                        if (IsHeaderOnly && serializeCurrentVersion > 8)
                        {
                            IsHeaderOnlyMF = IsHeaderOnly;
                        }
                        base.DeSerialize(serializer, stream);
                        if (IsHeaderOnly && serializeCurrentVersion > 8)
                        {
                            return;
                        }
                        // Values are read into modules already present in ModulesRss, in
                        // enumeration order, mirroring Serialize.
                        foreach (var modul in ModulesRss.Values)
                        {
                            serializer.DeSerialize(stream, modul);
                        }
                        if (serializeCurrentVersion > 20)
                        {
                            // A failure while reading the three color bytes is swallowed, leaving
                            // MainColorRgb unchanged.
                            try
                            {
                                var rd = (byte)stream.ReadByte();
                                var gn = (byte)stream.ReadByte();
                                var bl = (byte)stream.ReadByte();
                                MainColorRgb = new[] { rd, gn, bl };
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // From 23 on, images follow the color bytes. A failed image string is
                        // logged and the loop continues with the next key. A duplicate key keeps
                        // its first value. A failure while reading the key itself is not caught
                        // and ends the load.
                        if (serializeCurrentVersion > 22)
                        {
                            var imagecount = serializer.DeSerializeCount(stream);
                            for (var c = 0; c < (long)imagecount; c++)
                            {
                                var key = serializer.DeSerializeString(stream);
                                try
                                {
                                    var image = serializer.DeSerializeString(stream);
                                    if (!IsHeaderOnly)
                                    {
                                        if (!Images.ContainsKey(key))
                                        {
                                            Images.Add(key, image);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogMfc.Debug("Das Serialisieren des Bildes " + key + " wurde übersprungen. " + e.Message);
                                }
                            }
                        }

                        if (serializeCurrentVersion > 26)
                        {
                            // HWSerie is read as a single byte, then StatisticInterval with the
                            // count encoding, mirroring Serialize.
                            HWSerie = (HWSeries)stream.ReadByte();

                            StatisticInterval = serializer.DeSerializeCount(stream);

                            var incount = serializer.DeSerializeCount(stream);

                            // Each peripheral is a key followed by the object. A key that is
                            // already present keeps its existing value, and a failed object read
                            // is logged and skipped.
                            for (var c = 0; c < (long)incount; c++)
                            {
                                var key = serializer.DeSerializeString(stream);
                                try
                                {
                                    var per = new Peripherie();
                                    serializer.DeSerialize(stream, per);

                                    if (!IsHeaderOnly)
                                    {
                                        if (!Peripherie.ContainsKey(key))
                                        {
                                            Peripherie.Add(key, per);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogMfc.Debug("Das Serialisieren der Peripherie " + key + " wurde übersprungen. " + e.Message);
                                }
                            }


                            incount = serializer.DeSerializeCount(stream);

                            // Statistic views carry no key and are appended without any duplicate
                            // check.
                            for (var c = 0; c < (long)incount; c++)
                            {

                                try
                                {
                                    var sur = new StatisticUserView();
                                    serializer.DeSerialize(stream, sur);
                                    StatisticViews.Add(sur);
                                }
                                catch (Exception e)
                                {
                                    LogMfc.Debug("Das Serialisieren der Statistikansicht " + c.ToString() + " wurde übersprungen. " + e.Message);
                                }
                            }

                            incount = serializer.DeSerializeCount(stream);

                            for (var c = 0; c < (long)incount; c++)
                            {
                                var key = serializer.DeSerializeString(stream);
                                try
                                {
                                    var vg = serializer.DeSerializeString(stream);

                                    if (!IsHeaderOnly)
                                    {
                                        if (!VectorGraphics.ContainsKey(key))
                                        {
                                            VectorGraphics.Add(key, vg);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogMfc.Debug("Das Serialisieren der Vektorgrafik " + key + " wurde übersprungen. " + e.Message);
                                }
                            }
                        }
                        else
                        {

                            #region -->COMPATIBILITY hw series

                            // Files older than 27 carry no hardware series, so it is inferred from
                            // module groups in a fixed priority: 600 gives cclx60, then 1300,
                            // 2300, 1600, otherwise Default. Example: a schema with modules in
                            // groups 1300 and 600 gets cclx60.
                            if (ModulesRss.Where(x => x.Value.ModulMfc.ModuleGroup == 600).Count() > 0)
                            {
                                HWSerie = HWSeries.cclx60;
                            }
                            else if (ModulesRss.Where(x => x.Value.ModulMfc.ModuleGroup == 1300).Count() > 0)
                            {
                                HWSerie = HWSeries.cclx130;
                            }
                            else if (ModulesRss.Where(x => x.Value.ModulMfc.ModuleGroup == 2300).Count() > 0)
                            {
                                HWSerie = HWSeries.cclx230;
                            }
                            else if (ModulesRss.Where(x => x.Value.ModulMfc.ModuleGroup == 1600).Count() > 0)
                            {
                                HWSerie = HWSeries.cclx160;
                            }
                            else
                            {
                                HWSerie = HWSeries.Default;
                            }

                            // The interval falls back to 10 when GetStatisticInterval throws or
                            // returns zero or less. Example: a result of -1 becomes 10.
                            var defaultStatisticInterval = 10;
                            try
                            {
                                defaultStatisticInterval = FunctionBlock.GetStatisticInterval();
                            }
                            catch (Exception)
                            {

                            }

                            if (defaultStatisticInterval <= 0)
                            {
                                defaultStatisticInterval = 10;
                            }


                            StatisticInterval = (uint)defaultStatisticInterval;

                            //10min default c30 statistioninterval
                            #endregion

                        }

                        if (serializeCurrentVersion > 27)
                        {
                            ProtectionPassword = serializer.DeSerializeString(stream);
                        }

                        //Module initialieren und in richtige Liste pack
                        foreach (var m in ModulesRss.Values.Where(x => x.HWSerie == 0).ToList())
                        {
                            // Modules with HWSerie 0 are removed and re-added under the same ID
                            // after their address is parsed from Custom1, which is then cleared.
                            // ToList takes a snapshot, so ModulesRss can change inside the loop. A
                            // null Custom1 gives address 0, while empty or non-numeric text throws
                            // FormatException.
                            ModulesRss.Remove(m.ID);
                            m.Address = Convert.ToUInt64(m.ModulMfc.Custom1);
                            m.ModulMfc.Custom1 = string.Empty;
                            ModulesRss.Add(m.ID, m);
                        }

                        // One CommunicationInterfaceRSS is built per entry in Interfaces and its
                        // bus load status is refreshed. InterfacesRss is appended to, not cleared
                        // first.
                        foreach (var com in Interfaces.Values)
                        {
                            var mCom = new CommunicationInterfaceRSS(com);
                            mCom.BusLoad.UpdateStatus();
                            InterfacesRss.Add(mCom);
                        }

                        #region -->COMPIN

                        // Modules queued for compatibility while loading are added now, after the
                        // main module set is in place. The queue is then cleared so they are not
                        // added twice.
                        foreach (var modul in TempCompatibilityAddModulesListForDynamicPins)
                        {
                            AddModul(modul);
                        }

                        TempCompatibilityAddModulesListForDynamicPins.Clear();

                        foreach (var modul in TempCompatibilityRemoveModulesListForDynamicPins)
                        {
                            // Each queued module is emptied port by port. The port is detached,
                            // and its MFC and RSS sides are both attached to the module found at
                            // (address * 100000) + connection object ID. EnOcean ports use the
                            // sender ID instead of MAddress. Example: address 12 on connection 5
                            // gives 1200005. The loop ends only when RemovePort has taken every
                            // port out of PortListRss.
                            while (modul.PortListRss.Count > 0)
                            {
                                var port = modul.PortListRss.Values[0];

                                UInt64 mAddress = port.MAddress;

                                if (port.PortMfc.PortType == PortTypes.EnOcean)
                                {
                                    mAddress = ((EnoceanPortMfc)port.PortMfc).SenderID.ToUint();
                                }

                                modul.RemovePort(port);
                                port.PortMfc.SetModul(base.FindModul((mAddress * 100000) + modul.ConnectionObject.ID), 1);
                                port.SetModul(FindModul((mAddress * 100000) + modul.ConnectionObject.ID), 1);
                            }
                            // Once it has no ports left, the queued module itself is removed.
                            RemoveModul(modul);

                        }

                        TempCompatibilityRemoveModulesListForDynamicPins.Clear();

                        #endregion


                        // Com ports are registered only after the compatibility moves, so they see
                        // the final module layout.
                        foreach (var com in InterfacesRss)
                        {
                            AddOrUpdateComPort(com);
                        }

                        #region -->COMPCOMIO
                        try
                        {
                            // Runs layout-specific post-processing. Torvonix and any layout not
                            // listed do nothing, and any exception here is swallowed so loading
                            // still completes.
                            switch (Globals.Layout)
                            {
                                case CorporateDesign.Oblerio:
                                    SetDefaultNaming();
                                    break;
                                case CorporateDesign.Mec:
                                    CreateTempCommunicationPorts();
                                    break;
                                case CorporateDesign.Torvonix:
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        #endregion


                        // A Tags value of exactly "RSS File" is cleared. IsNullOrEmpty keeps
                        // Equals from being called on null.
                        if (!string.IsNullOrEmpty(Tags) && Tags.Equals("RSS File"))
                        {
                            Tags = string.Empty;
                        }
                        break;
                    }
                // Version 2, like version 1, reads only the header and base data: no module
                // values, trailing blocks or post-processing.
                case 2:
                    DeSerialize(serializer, stream, 2);
                    base.DeSerialize(serializer, stream);
                    break;

                case 1:
                    DeSerialize(serializer, stream, 1);
                    base.DeSerialize(serializer, stream);
                    break;

                default:
                    throw new NotSupportedException("Could not determine Version " + serializeCurrentVersion);

            }

        }

        /// <summary>
        /// Reads the header fields in the order Serialize writes them. Fields that only older
        /// versions had are read and discarded to keep the stream aligned. Each condition marks the
        /// version where a field appeared or was dropped, so it has to stay in step with its
        /// position in Serialize.
        /// </summary>
        private void DeSerialize(SerializeMfc serializer, Stream stream, byte currentVersion)
        {



            if (currentVersion == 1)
            {
                // Version 1 stores two flags. If both are set, the later check wins and SchemaType
                // becomes Template.
                var item1 = serializer.DeSerializeBool(stream);
                var item2 = serializer.DeSerializeBool(stream);
                if (item1)
                {
                    SchemaType = SchemaTypes.FunctionBlock;
                }

                if (item2)
                {
                    SchemaType = SchemaTypes.Template;
                }
            }

            //Gemeinsame Eigenschaften
            Created = serializer.DeSerializeDateTime(stream);

            if (currentVersion == 1)
            {
                Description = serializer.DeSerializeString(stream);
                FileName = serializer.DeSerializeString(stream);
            }


            // Below 6 the function block name sits here. From 6 on it is CustomerId, preceded by
            // FileName from 9 on.
            if (currentVersion < 6)
            {
                FunctionBlock.Name = serializer.DeSerializeString(stream);
            }
            else
            {
                if (currentVersion > 8)
                {

                    FileName = serializer.DeSerializeString(stream);
                }
                CustomerId = serializer.DeSerializeString(stream);
            }

            // Strings that exist only below version 15 and below version 7 are read and thrown
            // away.
            if (currentVersion < 15)
            {
                serializer.DeSerializeString(stream);
            }

            if (currentVersion < 7)
            {
                serializer.DeSerializeString(stream);
            }

            ControlSystemExportDate = serializer.DeSerializeDateTime(stream);

            MacAddress = serializer.DeSerializeString(stream);

            // Below 9 the type is a bool that can only mark a control system. From 9 on it is a
            // full byte.
            if (currentVersion < 9)
            {
                if (serializer.DeSerializeBool(stream))
                {
                    SchemaType = SchemaTypes.ControlSystem;
                }
            }
            else
            {
                SchemaType = (SchemaTypes)(byte)stream.ReadByte();
            }

            if (currentVersion > 3)
            {
                ExpertPassword = serializer.DeSerializeString(stream);
            }

            if (currentVersion > 14)
            {
                NormalPassword = serializer.DeSerializeString(stream);
                Street = serializer.DeSerializeString(stream);
                Plz = serializer.DeSerializeString(stream);
                Ort = serializer.DeSerializeString(stream);
                Country = serializer.DeSerializeString(stream);
            }


            if (currentVersion > 4)
            {
                ControlSystemIP = serializer.DeSerializeString(stream);
            }

            if (currentVersion > 7)
            {
                ControlSystemPort = serializer.DeSerializeInt(stream);
            }

            if (currentVersion > 8)
            {
                FunctionBlock.Description = serializer.DeSerializeString(stream);
                FunctionBlock.DescriptionFormatted = serializer.DeSerializeString(stream);
                FunctionBlock.Name = serializer.DeSerializeString(stream);
                LastModifiedVersion = serializer.DeSerializeString(stream);
            }

            if (currentVersion > 9)
            {
                WebExportDate = serializer.DeSerializeDateTime(stream);
            }

            if (currentVersion > 10)
            {
                StatisticMode = (StatisticModes)(byte)stream.ReadByte();
            }

            if (currentVersion > 11)
            {
                CustomerServiceUrl = serializer.DeSerializeString(stream);
            }

            if (currentVersion > 14)
            {
                DescriptionImage = serializer.DeSerializeString(stream);
                CustomServerHostname = serializer.DeSerializeString(stream);
                CustomUserName = serializer.DeSerializeString(stream);
                CustomUserPassword = serializer.DeSerializeString(stream);
                // Below 19 the controller is stored by enum name, with empty meaning Dione.
                // Enum.Parse throws ArgumentException for an unknown name, which ends the load.
                if (currentVersion < 19)
                {
                    var conv = serializer.DeSerializeString(stream);
                    if (string.IsNullOrEmpty(conv))
                    {
                        Controller = ControllerTypes.Dione;
                    }
                    else
                    {
                        Controller = (ControllerTypes)Enum.Parse(typeof(ControllerTypes), conv);
                    }
                }
                else
                {
                    Controller = (ControllerTypes)(byte)stream.ReadByte();
                }
                WanIP = serializer.DeSerializeString(stream);
                Dyndns = serializer.DeSerializeString(stream);
                Gateway = serializer.DeSerializeString(stream);
                LanIP = serializer.DeSerializeString(stream);
                PortForwarding = serializer.DeSerializeString(stream);
                Subnet = serializer.DeSerializeString(stream);
                UseCustomWebserver = serializer.DeSerializeBool(stream);
                UseDefaultWebserver = serializer.DeSerializeBool(stream);
                UseLiveNetwork = serializer.DeSerializeBool(stream);
                UseTestNetwork = serializer.DeSerializeBool(stream);
                ServerId = serializer.DeSerializeString(stream);
            }

            if (currentVersion > 17)
            {
                Group = serializer.DeSerializeString(stream);
                Tags = serializer.DeSerializeString(stream);
            }

            // Header-only loads still read these entries to advance the stream but do not store
            // them. A key that is already present keeps its value, and a failed image read is
            // logged and skipped.
            if (currentVersion > 19 && currentVersion < 23)
            {
                //Deprecated -> Images
                var imagecount = serializer.DeSerializeCount(stream);
                for (var c = 0; c < (long)imagecount; c++)
                {
                    var key = serializer.DeSerializeString(stream);
                    try
                    {
                        var image = serializer.DeSerializeString(stream);
                        if (!IsHeaderOnly)
                        {
                            if (!Images.ContainsKey(key))
                            {
                                Images.Add(key, image);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogMfc.Debug("Das Serialisieren des Bildes " + key + " wurde übersprungen. " + e.Message);
                    }
                }
            }

            //DateTime Compatibility since 5.2.0.0
            //In älteren Versionen wurde falsch auf BestofDataCloud.dll anstatt auf das Headerelement 5.2.0.0 geprüft
            //deshalb wird diese Code Block jetzt für alte Dateien unter 5.2.0.0 nachgepflegt
            if (!string.IsNullOrEmpty(LastModifiedVersion) && LastModifiedVersion.Contains("_") && LastModifiedVersion.Remove(LastModifiedVersion.LastIndexOf("_")).CompareVersionNumbers("5.2.0.0") < 0)
            {
                var country = Countries.All.Where(IsCorrectTimeForCountry).FirstOrDefault();
                if (country != null)
                {
                    Country = country.EnglishName;
                }
                else
                {
                    Country = Countries.GetUserCountry();
                }
            }

            // Options close the header for versions above 26. A failed option is logged and
            // skipped, and PriceInEuro follows it.
            if (currentVersion > 26)
            {
                //23
                var count = serializer.DeSerializeCount(stream);
                for (var c = 0; c < (long)count; c++)
                {
                    try
                    {
                        var option = new Option();
                        serializer.DeSerialize(stream, option);
                        Options.Add(option);
                    }
                    catch (Exception e)
                    {
                        LogMfc.Debug("Die Option an Element " + c + " wurde übersprungen. " + e.Message);
                    }
                }

                PriceInEuro = serializer.DeSerializeDoubleCompressed(stream);

            }

        }

        #endregion

        #region PropertyChanged
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when there are no
        /// subscribers.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region TEMPVariable wird in der ViewModelBase mit der SerialisierungsSpiegelung der Mfc nach Rss genutzt
        public SchemaDisplayNameObject DisplayNameObject { get; set; }
        #endregion

        #endregion
    }
}
