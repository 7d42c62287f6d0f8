/*
 * Holds a schema's virtual port connections and its list of interface configurations, each of
 * which contains module configurations with a settings dictionary. GetModulSettings looks up one
 * module's settings by interface ID and module address. Serialization writes version byte 1, the
 * virtual connection list, an interface count, and then each interface. DeSerialize reads the same
 * layout and appends the interfaces it reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Connect
{
    public class SchemaConfiguration : ISerializeMfc
    {
        VirtualPortConnectionList vpc = new VirtualPortConnectionList();
        public VirtualPortConnectionList VirtualConnections { get { return vpc; } }
        
        List<InterfaceConfiguration> interfaces = new List<InterfaceConfiguration>();
        public List<InterfaceConfiguration> Interfaces { get { return interfaces;} }

        private byte m_iSerVersion = 1;
        /// <summary>
        /// Searches every interface with the given ID, not just the first, and returns the Settings
        /// of the first module whose address matches; returns null when none does.
        /// </summary>
        public Dictionary<byte, object> GetModulSettings(ushort interfaceID, ulong modulAddress)
        {
            foreach (InterfaceConfiguration if1 in this.Interfaces)
            {
                if (if1.ID == interfaceID)
                {
                    foreach (ModulConfiguration m in if1.Modules)
                    {
                        if (m.Address == modulAddress)
                            return m.Settings;
                    }
                }
            }
            return null;
        }
        //---------------------------------------------------------------------------------
        // ISerializeMfc Implementation
        //---------------------------------------------------------------------------------
        public void Serialize( SerializeMfc serializer, Stream stream )
        {
            stream.WriteByte( this.m_iSerVersion );

            serializer.Serialize( stream, VirtualConnections );
            int iCount = Interfaces.Count;
            // The count is written before the interfaces so DeSerialize knows how many to read.
            serializer.SerializeCount( stream, (uint)iCount );
            foreach( InterfaceConfiguration ic in Interfaces )
                serializer.Serialize( stream, ic );
        }
        public void DeSerialize( SerializeMfc serializer, Stream stream )
        {
            byte iVersion = (byte)stream.ReadByte();
            if( iVersion == this.m_iSerVersion )
            {
                // Reads into the existing VirtualConnections object and appends to Interfaces
                // without clearing them first.
                serializer.DeSerialize( stream, VirtualConnections );
                uint iSize = serializer.DeSerializeCount( stream );
                for( int i = 0; i < (int)iSize; i++ )
                {
                    InterfaceConfiguration interfaceconfiguration = new InterfaceConfiguration();
                    serializer.DeSerialize( stream, interfaceconfiguration );
                    Interfaces.Add( interfaceconfiguration );
                }
            }
            else
                throw new NotSupportedException( "Unbekannte Version für SchemaConfiguration.DeSerialize:" + iVersion.ToString() );
        }
    }
}
