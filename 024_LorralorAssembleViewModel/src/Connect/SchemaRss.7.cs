/*
 * Strips modules, communication interfaces and plugin data that an older serializer format cannot
 * hold from an RSS schema, and turns the schema's stored format number into a serializer version
 * and a display name. The RemoveNNFeatures methods form a chain: each first calls the method for
 * the next lower number, then removes its own matches, then passes the same SerializeVersion to a
 * FunctionBlock method. One call to Remove36Features therefore runs every step from 23 up to 36 in
 * ascending order. CurrentVersion holds the format number and reads an unset zero as 36, and
 * SerializeVersion derives the enum from it. SetSerializeCompatiblity pushes a version down to
 * each non-null module, the base schema and, unless aei is set, the function block.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Modules;
using bm = Lorralor.Assemble.Model.Modules;
using cs = Lorralor.Core.Services;
using ci = Lorralor.Assemble.Model.Communication.Interfaces;
using cit = Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes;
using vc = Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.ViewModel.Connect
{
	public partial class SchemaRss : SchemaMfc, Model.Serializer.ISerializeMfc
    {
        #region Private Members

        /// <summary>
        /// Top of the removal chain, stripping everything added after format 35: CPU_RSS08 modules
        /// and both Ethernet gateway interfaces, after all lower steps have already run.
        /// </summary>
        private void Remove36Features(SerializeVersion e)
        {
            // Running the lower step first means older content is removed before newer, so by the
            // time this method filters, ModulesRss and InterfacesRss hold only what survived steps
            // 23 to 35.
            Remove35Features(e);
            int i;

            // Matches are collected first and removed in a second loop. If RemoveModul changes
            // ModulesRss, removing inside the foreach would alter the collection during
            // enumeration, which standard .NET collections reject with an exception.
            List<ModulBase> removeModules = new List<ModulBase>();
            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                    if (m.ModulType == bm.ModulTypes.MODUL_CPU_RSS08)
                        removeModules.Add(m);
            }
            for (i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            List<CommunicationInterfaceRSS> removeInterfaces = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ci in InterfacesRss)
            {
                if (ci != null)
                {
                    // ETHERNET_GATEWAY2 is also removed by Remove32Features earlier in the chain,
                    // so in a full chain run only GATEWAY1 entries can still match here.
                    if ((ci.ComInterface.Type == cit.ETHERNET_GATEWAY1) || (ci.ComInterface.Type == cit.ETHERNET_GATEWAY2))
                        removeInterfaces.Add(ci);
                }
            }
            for (i = 0; i < removeInterfaces.Count; i++)
                RemoveInterface(removeInterfaces[i]);

            // Each schema step has its own FunctionBlock counterpart with a different number.
            // Here, 36 pairs with Remove42Features.
            FunctionBlock.Remove42Features(e);
        }

        /// <summary>
        /// Removes generic MFC modules, any module whose connection object is a tunneling
        /// interface, and tunneling interfaces themselves.
        /// </summary>
        private void Remove35Features(SerializeVersion e)
        {
            Remove34Features(e);

            int i;

            List<ModulBase> removeModules = new List<ModulBase>();
            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                {
                    // A module matches on either test. Because || short-circuits, ConnectionObject
                    // is only read for modules that are not MODUL_GENERIC_MFC.
                    if ((m.ModulType == bm.ModulTypes.MODUL_GENERIC_MFC) || m.ConnectionObject.Type == cit.TUNNELING)
                        removeModules.Add(m);
                }
            }
            for (i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            List<CommunicationInterfaceRSS> removeInterfaces = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ci in InterfacesRss)
            {
                if (ci != null)
                {
                    if ((ci.ComInterface.Type == cit.TUNNELING))
                        removeInterfaces.Add(ci);
                }
            }
            for (i = 0; i < removeInterfaces.Count; i++)
                RemoveInterface(removeInterfaces[i]);

            // Step 35 pairs with FunctionBlock.Remove50Features.
            FunctionBlock.Remove50Features(e);
        }

        /// <summary>
        /// Removes modules by hardware series number and GPS interfaces, then empties all four
        /// plugin dictionaries.
        /// </summary>
        private void Remove34Features(SerializeVersion e)
        {
            Remove33Features(e);

            int i;

            List<ModulBase> removeModules = new List<ModulBase>();
            List<CommunicationInterfaceRSS> removeInterfaces;

            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                {
                    // The series is compared as a raw integer, so this matches whatever HWSeries
                    // value equals 161 without naming it.
                    if ((int)m.HWSerie == 161)
                        removeModules.Add(m);
                }
            }
            for (i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            removeInterfaces = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ci in InterfacesRss)
            {
                if (ci != null)
                {
                    if (ci.ComInterface.Type == cit.GPSINT)
                        removeInterfaces.Add(ci);
                }
            }
            for (i = 0; i < removeInterfaces.Count; i++)
                RemoveInterface(removeInterfaces[i]);

            // All four plugin dictionaries are cleared together rather than filtered, so any
            // plugin state of the schema is dropped whenever format 34 or lower is targeted.
            PluginDllDict.Clear();
            PluginAssemblyDict.Clear();
            PluginObject2DllDict.Clear();
            PluginObjectDict.Clear();

            FunctionBlock.Remove501Features(e);            
        }

        /// <summary>
        /// Nothing at schema level changes between formats 32 and 33. Only the chain continues and
        /// the function block is trimmed via Remove502Features.
        /// </summary>
        private void Remove33Features(SerializeVersion e)
        {
            Remove32Features(e);
            FunctionBlock.Remove502Features(e);
        }

        /// <summary>
        /// Removes RSS10, RSS50 and RSS20 series modules, plus internal Ethernet, both retrofit
        /// interfaces and Ethernet gateway 2.
        /// </summary>
        private void Remove32Features(SerializeVersion e)
        {
            Remove31Features(e); 
            int i;

            List<ModulBase> removeModules = new List<ModulBase>();
            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                {
                    if ((m.HWSerie == bm.HWSeries.RSS10) || (m.HWSerie == bm.HWSeries.RSS50) || (m.HWSerie == bm.HWSeries.RSS20))
                        removeModules.Add(m);
                }
            }

            for (i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            List<CommunicationInterfaceRSS> removeInterfaces = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ci in InterfacesRss)
            {
                if (ci != null)
                {
                    // An interface is removed if its type equals any of these four values.
                    if ((ci.ComInterface.Type == cit.ETHERNET_INT) || (ci.ComInterface.Type == cit.RETROFIT) ||
                        (ci.ComInterface.Type == cit.RETROFIT_2) || (ci.ComInterface.Type == cit.ETHERNET_GATEWAY2))
                    {
                            removeInterfaces.Add(ci);
                    }
                }
            }

            for (i = 0; i < removeInterfaces.Count; i++)
                RemoveInterface(removeInterfaces[i]);

            FunctionBlock.Remove510Features(e);
        }

        /// <summary>
        /// Like step 33, this step only continues the chain and calls
        /// FunctionBlock.Remove511Features.
        /// </summary>
        private void Remove31Features(SerializeVersion e)
        {
            Remove30Features(e);
            FunctionBlock.Remove511Features(e);
        }

        /// <summary>
        /// Removes CPU_RSS60 modules and CAN2 interfaces, then calls
        /// FunctionBlock.Remove520Features.
        /// </summary>
        private void Remove30Features(SerializeVersion e)
        {
            Remove29Features(e);

            int i;
            List<ModulBase> removeModules = new List<ModulBase>(); 
            List<CommunicationInterfaceRSS> removeInterfaces;

            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                {
                    if (m.ModulType == bm.ModulTypes.MODUL_CPU_RSS60)
                        removeModules.Add(m);
                }
            }
            for (i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            removeInterfaces = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ci in InterfacesRss)
            {
                if (ci != null)
                {
                    if (ci.ComInterface.Type == cit.CAN2)
                        removeInterfaces.Add(ci);
                }
            }
            for (i = 0; i < removeInterfaces.Count; i++)
                RemoveInterface(removeInterfaces[i]);

            FunctionBlock.Remove520Features(e);            
        }

        /// <summary>
        /// Steps 29 and 28 make no schema-level changes and only forward to their FunctionBlock
        /// counterparts, 521 and 530.
        /// </summary>
        private void Remove29Features(SerializeVersion e)
        {
            Remove28Features(e);
            FunctionBlock.Remove521Features(e);
        }

        private void Remove28Features(SerializeVersion e)
        {
            Remove27Features(e);
            FunctionBlock.Remove530Features(e);
        }

        /// <summary>
        /// Removes the three ECOCIP CPU module types and their three matching Modbus server
        /// interfaces.
        /// </summary>
        private void Remove27Features(SerializeVersion e)
        {
            Remove26Features(e);
            int i;

            List<ModulBase> removeModules = new List<ModulBase>();
            List<CommunicationInterfaceRSS> removeInterfaces = new List<CommunicationInterfaceRSS>();
            
            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                {
                    if ((m.ModulType == bm.ModulTypes.MODUL_CPU_ECOCIP_500) || (m.ModulType == bm.ModulTypes.MODUL_CPU_ECOCIP_510) ||
                        (m.ModulType == bm.ModulTypes.MODUL_CPU_ECOCIP_530))
                        removeModules.Add(m);
                }
            }
            for (i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            foreach (CommunicationInterfaceRSS ci in InterfacesRss)
            {
                if (ci != null)
                {
                    if ((ci.ComInterface.Type == cit.MODBUSSRV_ECOCIP_500) || (ci.ComInterface.Type == cit.MODBUSSRV_ECOCIP_510) ||
                        (ci.ComInterface.Type == cit.MODBUSSRV_ECOCIP_530))
                        removeInterfaces.Add(ci);
                }
            }
            for (i = 0; i < removeInterfaces.Count; i++)
                RemoveInterface(removeInterfaces[i]);

            FunctionBlock.Remove531Features(e);
        }

        /// <summary>
        /// Schema-level no-op step that forwards to FunctionBlock.Remove532Features.
        /// </summary>
        private void Remove26Features(SerializeVersion e)
        {
            Remove25Features(e);
            FunctionBlock.Remove532Features(e);
        }

        /// <summary>
        /// Removes modules whose type, read as an integer, equals either of two raw values, then
        /// calls FunctionBlock.Remove533Features. No interfaces are touched.
        /// </summary>
        private void Remove25Features(SerializeVersion e)
        {
            Remove24Features(e);

            List<ModulBase> removeModules = new List<ModulBase>();

            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                {
                    // The raw integers are compared directly against the cast ModulType, so they
                    // must stay in step with the ModulTypes enumeration.
                    if ((int)m.ModulType == 8497 || (int)m.ModulType == 5562)
                        removeModules.Add(m);
                }
            }
            for (int i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            FunctionBlock.Remove533Features(e);
        }

        /// <summary>
        /// Removes modules of a single raw module type number, then calls
        /// FunctionBlock.Remove534Features.
        /// </summary>
        private void Remove24Features(SerializeVersion e)
        {
            Remove23Features(e);

            List<ModulBase> removeModules = new List<ModulBase>();

            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                    if ((int)m.ModulType == 4545)
                        removeModules.Add(m);
            }
            for (int i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            FunctionBlock.Remove534Features(e);
        }
        
        /// <summary>
        /// Bottom of the chain: it calls no lower step, so RSS30 modules and CAN1 interfaces are
        /// the first things removed when Remove36Features runs, followed by
        /// FunctionBlock.Remove540Features.
        /// </summary>
        private void Remove23Features(SerializeVersion e) 
        {
            int i; 

            List<ModulBase> removeModules = new List<ModulBase>();
            List<CommunicationInterfaceRSS> removeInterfaces;

            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                {
                    if (m.HWSerie == bm.HWSeries.RSS30)
                        removeModules.Add(m);
                }
            }
            for (i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            removeInterfaces = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ci in InterfacesRss)
            {
                if (ci != null)
                {
                    if (ci.ComInterface.Type == cit.CAN1)
                        removeInterfaces.Add(ci);
                }
            }
            for (i = 0; i < removeInterfaces.Count; i++)
                RemoveInterface(removeInterfaces[i]);

            FunctionBlock.Remove540Features(e);            
        }

        /// <summary>
        /// Standalone removal outside the chain, with no version argument and no FunctionBlock
        /// call. It removes RSS60 modules, modules of raw series 130, and interfaces of type NONE
        /// or TUNNELING.
        /// </summary>
        private void Remove19Features() 
        {
            int i; 

            List<ModulBase> removeModules = new List<ModulBase>();
            List<CommunicationInterfaceRSS> removeInterfaces;

            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                {
                    if (m.HWSerie == bm.HWSeries.RSS60 || (int)m.HWSerie == 130)
                        removeModules.Add(m);
                }
            }
            for (i = 0; i < removeModules.Count; i++)
                RemoveModul(removeModules[i]);

            removeInterfaces = new List<CommunicationInterfaceRSS>();
            foreach (CommunicationInterfaceRSS ci in InterfacesRss)
            {
                if (ci != null)
                {
                    // Interfaces typed NONE are dropped along with tunneling ones in this step.
                    if ((ci.ComInterface.Type == cit.NONE) || (ci.ComInterface.Type == cit.TUNNELING))
                        removeInterfaces.Add(ci);
                }
            }
            for (i = 0; i < removeInterfaces.Count; i++)
                RemoveInterface(removeInterfaces[i]);
        }

        /// <summary>
        /// Standalone like Remove19Features. It removes three module series (two given as raw
        /// integers) and six interface types: internal and external Ethernet, M-Bus, both external
        /// CAN ports and S-Bus.
        /// </summary>
        private void Remove18Features() 
        {
            int i; 

            List<ModulBase> removeModules = new List<ModulBase>();
            List<CommunicationInterfaceRSS> removeInterfaces;

            foreach (ModulBase m in ModulesRss.Values) 
            {
                if (m != null) 
                {
                    // A module goes if its series is raw 161, RSS20, or raw 230. The 161 case
                    // overlaps with Remove34Features.
                    if ((int)m.HWSerie == 161 || (m.HWSerie == bm.HWSeries.RSS20) || (int)m.HWSerie == 230)
                        removeModules.Add(m); 
                }
            }
            for (i = 0; i < removeModules.Count; i++) 
                RemoveModul(removeModules[i]); 

            removeInterfaces = new List<CommunicationInterfaceRSS>(); 
            foreach (CommunicationInterfaceRSS ci in InterfacesRss) 
            {
				if (ci != null)
				{
					if ((ci.ComInterface.Type == cit.ETHERNET_INT) || (ci.ComInterface.Type == cit.ETHERNET_EXT) ||
						(ci.ComInterface.Type == cit.M_BUS) || (ci.ComInterface.Type == cit.CAN1_EXT) || (ci.ComInterface.Type == cit.CAN2_EXT)
						|| (ci.ComInterface.Type == cit.S_BUS))
						removeInterfaces.Add(ci);
				}
            } 
            for (i = 0; i < removeInterfaces.Count; i++) 
                RemoveInterface(removeInterfaces[i]);
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Stamps the schema with the running release's version string. Going through the
        /// LastModifiedVersion setter raises its change notification.
        /// </summary>
        public void RefreshVersions()
        {
            LastModifiedVersion = vc.Globals.ReleaseVersionTS;
        }

        #region Serializer

        /// <summary>
        /// Returns the max version of serializer, if not written at this time the newest version of the software is returned
        /// </summary>
        public byte CurrentVersion
        {
            // A stored zero is treated as unset. For example, on a fresh object aeg is 0, so the
            // first read writes 36 into aeg and returns 36, and later reads see 36 directly.
            get
            {
                // This lazy assignment does not raise OnPropertyChanged. Setting CurrentVersion to
                // 0 makes the next read fall back to 36 again.
                if (aeg == 0)
                    aeg = 36;
                return aeg;
            }
            set
            {
                aeg = value;
                OnPropertyChanged("CurrentVersion");
            }
        }

        /// <summary>
        /// Plain backing-field property over aeh that raises a change notification on every set,
        /// including when the value is unchanged.
        /// </summary>
        public string LastModifiedVersion
        {
            get
            {
                return this.aeh;
            }
            set
            {
                this.aeh = value;
                this.OnPropertyChanged("LastModifiedVersion");
            }
        }

        /// <summary>
        /// Maps a format number to a display label with an "MFCFB_" prefix. Some numbers share a
        /// label: 19 and 20 both give "MFCFB_RC", and 22 and 23 both give "MFCFB_3.4". Anything
        /// below 16 is labeled not compatible.
        /// </summary>
        public static string GetVersionName(byte version)
        {
            if (version < 16)
            {
                return "MFCFB" + "_" + "Not compatible";
            }
            else if (version == 16)
            {
                return "MFCFB" + "_" + "Prototype";
            }
            else if (version == 17)
            {
                return "MFCFB" + "_" + "Alfa";
            }
            else if (version == 18)
            {
                return "MFCFB" + "_" + "Beta";
            }
            else if (version == 19 || version == 20)
            {
                return "MFCFB" + "_" + "RC";
            }
            else if (version == 21)
            {
                return "MFCFB" + "_" + "3.3";
            }
            else if (version == 22 || version == 23)
            {
                return "MFCFB" + "_" + "3.4";
            }
            else if (version == 24)
            {
                return "MFCFB" + "_" + "3.5";
            }
            else if (version == 25)
            {
                return "MFCFB" + "_" + "3.6";
            }
            else if (version == 26)
            {
                return "MFCFB" + "_" + "3.7";
            }
            else if (version == 27)
            {
                return "MFCFB_3.8";
            }
            else if (version == 28)
            {
                return "MFCFB_3.9";
            }
            else if (version == 29)
            {
                return "MFCFB_3.10";
            }
            else if (version == 30)
            {
                return "MFCFB_3.11";
            }
            else if (version == 31)
            {
                return "MFCFB_3.12";
            }
            else if (version == 32)
            {
                return "MFCFB_3.13";
            }
            else if (version == 33)
            {
                return "MFCFB_4.0";
            }
            else if (version == 34)
            {
                return "MFCFB_4.1";
            }
            else if (version == 35)
            {
                return "MFCFB_4.2";
            }
            else if (version == 36)
            {
                return "MFCFB_4.3";
            }
            else
            {
                // Numbers above 36 fall through to here. For example, 40 yields "MFCFB_40)".
                return "MFCFB_" + version + ")";
            }
        }

        /// <summary>
        /// Derived each time from CurrentVersion, so an unset version reads as SERIALIZE_v36. The
        /// checks run from highest to lowest, so the open-ended &gt;= 18 test is only reached once
        /// 21 through 36 have been ruled out.
        /// </summary>
        public SerializeVersion SerializeVersion
        {
            get
            {
                if (CurrentVersion == 36) // Serializer_v36.Version
                    return SerializeVersion.SERIALIZE_v36;
                if (CurrentVersion == 35) // Serializer_v35.Version
                    return SerializeVersion.SERIALIZE_v35;
                if (CurrentVersion == 34) // Serializer_v34.Version
                    return SerializeVersion.SERIALIZE_v34;
                if (CurrentVersion == 33) // Serializer_v33.Version
                    return SerializeVersion.SERIALIZE_v33;
                if (CurrentVersion == 32) // Serializer_v32.Version
                    return SerializeVersion.SERIALIZE_v32;
                if (CurrentVersion == 31) // Serializer_v31.Version
                    return SerializeVersion.SERIALIZE_v31;
                if (CurrentVersion == 30) // Serializer_v30.Version
                    return SerializeVersion.SERIALIZE_v30;
                if (CurrentVersion == 29) // Serializer_v29.Version
                    return SerializeVersion.SERIALIZE_v29;
                if (CurrentVersion == 28) // Serializer_v28.Version
                    return SerializeVersion.SERIALIZE_v28;
                if (CurrentVersion == 27) // Serializer_v27.Version
                    return SerializeVersion.SERIALIZE_v27;
                if (CurrentVersion == 26) // Serializer_v26.Version
                    return SerializeVersion.SERIALIZE_v26;
                if (CurrentVersion == 25) // Serializer_v25.Version
                    return SerializeVersion.SERIALIZE_v25;
                if (CurrentVersion == 24) // Serializer_v24.Version
                    return SerializeVersion.SERIALIZE_v24;
                // Formats 22 and 23 both use the v22 serializer.
                if (CurrentVersion == 22 || CurrentVersion == 23) // Serializer_v22.Version
                    return SerializeVersion.SERIALIZE_v22;
                if (CurrentVersion == 21) // Serializer_v21.Version
                    return SerializeVersion.SERIALIZE_v21;
                // Reached only for 18, 19 and 20, all of which map to SERIALIZE_v20. For example,
                // 19 fails every equality check above and lands here.
                if (CurrentVersion >= 18) // Serializer_v18.Version
                    return SerializeVersion.SERIALIZE_v20;
                if (CurrentVersion == 17) // Serializer_v17.Version
                    return SerializeVersion.SERIALIZE_v17;
                if (CurrentVersion == 16) // Serializer_v16.Version
                    return SerializeVersion.SERIALIZE_v16;
                // Every format below 16 uses SERIALIZE_v8.
                if (CurrentVersion < 16) // Serializer_v16.Version
                    return SerializeVersion.SERIALIZE_v8;

                return SerializeVersion.SERIALIZE_v31;
            }
        }

        /// <summary>
        /// Applies one target version across the whole schema. Modules go first, then the base
        /// schema, then the function block.
        /// </summary>
        public void SetSerializeCompatiblity(SerializeVersion version) //used for backwards compatibility
        {
            // Null entries in ModulesRss are skipped rather than failing the loop.
            foreach (ModulBase m in ModulesRss.Values)
            {
                if (m != null)
                    m.SetSerializeCompatiblity(version);
            }

            // SchemaMfc's own handling runs after all modules have received the version.
            base.SetSerializeCompatiblity(version);

            // When aei is true, the function block keeps its current compatibility setting.
            if (!aei)
                FunctionBlock.SetSerializeCompatiblity(version);
        }

        #endregion

        #endregion
    }
}
