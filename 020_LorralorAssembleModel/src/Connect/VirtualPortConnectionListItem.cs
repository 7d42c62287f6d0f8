using System;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// Verbindungskonfiguration von Verknüpfungbaren FB /FC
    /// </summary>
    public class VirtualPortConnectionListItem : ISerializeMfc
    {
        private string sourceFBGuid;
        private string sinkFBGuid;
        private ushort sourceFBAddress;
        private ushort sinkFBAddress;
        private byte sourceConId;
        private byte sinkConId;

        /// <summary>
        /// Written as the first byte of every record. DeSerialize only accepts 1, so any new field
        /// needs a new version number and a new read branch.
        /// </summary>
        private byte serializeVersion = 1; // für spätere neue Parameter von Port-Objekten


        /// <summary>
        /// Instanziiert ein neues <see cref="VirtualPortConnectionListItem"/>
        /// </summary>
        public VirtualPortConnectionListItem()
        {
        }

        /// <summary>
        /// Instanziiert ein neues <see cref="VirtualPortConnectionListItem"/>
        /// </summary>
        /// <param name="sourceFBGuid">
        /// UID von der Ziel-ObjektGruppe
        /// </param>
        /// <param name="sourceFBAddress">
        /// Object-Adresse im Server
        /// </param>
        /// <param name="sourceConId">
        /// Verbindungsnummer
        /// </param>
        /// <param name="sinkFBGuid">
        /// UID von der Quell-ObjektGruppe
        /// </param>
        /// <param name="sinkFBAddress">
        /// Object-Adresse im Server
        /// </param>
        /// <param name="sinkConId">
        /// Verbindungsnummer (Nr. vom SW vorgegeben)
        /// </param>
        public VirtualPortConnectionListItem(string sourceFBGuid, ushort sourceFBAddress, byte sourceConId, string sinkFBGuid, ushort sinkFBAddress, byte sinkConId)
        {
            SourceFBGuid = sourceFBGuid;
            SourceFBAddress = sourceFBAddress;
            SourceConId = sourceConId;

            SinkFBGuid = sinkFBGuid;
            SinkFBAddress = sinkFBAddress;
            SinkConId = sinkConId;
        }

        /// <summary>
        /// Liefert oder setzt die SourceFBGuid
        /// Verbindung wird im IPS immer von Sink nach Source definiert.
        /// </summary>
        /// <value>
        /// UID von der Ziel-ObjektGruppe
        /// </value>
        /// <remarks>
        /// Original Name SourceFC
        /// Verbindung wird im IPS immer von Sink nach Source definiert.
        /// Aber FC/FB wird intern von Source-FC/DFB-Output zu Sink-FC/DFB-Input gepingt.
        /// </remarks>
        public string SourceFBGuid
        {
            get
            {
                return sourceFBGuid;
            }
            set
            {
                sourceFBGuid = value;
            }
        }
        /// <summary>
        /// Liefert oder setzt die SinkFBGuid
        /// </summary>
        /// <value>
        /// UID von der Quell-ObjektGruppe
        /// </value>
        /// <remarks>
        /// Original SinkFB
        /// Verbindung wird im IPS immer von Sink nach Source definiert.
        /// </remarks>
        public string SinkFBGuid
        {
            get
            {
                return sinkFBGuid;
            }
            set
            {
                sinkFBGuid = value;
            }
        }

        /// <summary>
        /// Liefert oder setzt die SourceFBAddress
        /// </summary>
        /// <value>
        /// Object-Adresse im Server
        /// </value>
        public ushort SourceFBAddress
        {
            get
            {
                return sourceFBAddress;
            }
            set
            {
                sourceFBAddress = value;
            }
        }

        /// <summary>
        /// Liefert oder setzt die SinkFBAddress
        /// </summary>
        /// <value>
        /// Object-Adresse im Server
        /// </value>
        /// <remarks>
        /// Verbindung wird im IPS immer von Sink/Source definiert.
        /// </remarks>
        public ushort SinkFBAddress
        {
            get
            {
                return sinkFBAddress;
            }
            set
            {
                sinkFBAddress = value;
            }
        }

        /// <summary>
        /// Liefert oder setzt die SourceConId
        /// </summary>
        /// <value>
        /// Verbindungsnummer
        /// </value>
        public byte SourceConId
        {
            get
            {
                return sourceConId;
            }
            set
            {
                sourceConId = value;
            }
        }

        /// <summary>
        /// Liefert oder setzt die SinkConId
        /// </summary>
        /// <value>
        /// Verbindungsnummer (Nr. vom SW vorgegeben)
        /// </value>
        /// <remarks>
        /// Verbindung wird im IPS immer von Sink nach Source definiert.
        /// </remarks>
        public byte SinkConId
        {
            get
            {
                return sinkConId;
            }
            set
            {
                sinkConId = value;
            }
        }



        /// <summary>
        /// Hier werden die Parameter der Klasse binaer in den Stream geschrieben
        /// </summary>
        /// <param name="stream">
        /// Der <see cref="Stream"/> in welchen geschrieben wird
        /// </param>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // The field order here must match DeSerialize exactly, because the format has no field
            // tags.
            stream.WriteByte(serializeVersion); // immer als erstes Byte die Version abspeichern, so kann ich bei einer neuen Version der Bin-Parameter die alte Version einlesen
            // Both GUIDs are written as length-prefixed strings by the serializer. Their handling
            // of a null value depends on SerializeString.
            stream.Write(serializer.SerializeString(sourceFBGuid));       // Länge+String
            stream.Write(serializer.SerializeString(sinkFBGuid));       // Länge+String
            stream.Write(serializer.SerializeUshort(sourceFBAddress));
            stream.Write(serializer.SerializeUshort(sinkFBAddress));
            // The connection ids take one raw byte each, so they range from 0 to 255.
            stream.WriteByte(sourceConId);
            stream.WriteByte(sinkConId);
        }

        /// <summary>
        /// Hier weden die Parameter in der Klasse gesetzt binaeraus dem Stream
        /// </summary>
        /// <param name="stream">
        /// Der <see cref="Stream"/> aus welchen gelesen wird
        /// </param>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at the end of the stream, and the cast turns that into 255. An
            // empty stream therefore lands in the unknown-version exception.
            byte Version = (byte)stream.ReadByte(); // Version in der die Parameter geschrieben wurden !!!
            if (Version == 1) // Version 1
            {
                sourceFBGuid = serializer.DeSerializeString(stream);         // Länge+String
                sinkFBGuid = serializer.DeSerializeString(stream);           // Länge+String
                sourceFBAddress = serializer.DeSerializeUshort(stream);
                sinkFBAddress = serializer.DeSerializeUshort(stream);
                // At the end of the stream these casts yield 255 and do not throw, so a truncated
                // record is not detected here.
                sourceConId = (byte)stream.ReadByte();
                sinkConId = (byte)stream.ReadByte();
            }
            else
            {
                // An unknown version stops the read here, because the length of the record that
                // follows cannot be known.
                throw new NotSupportedException("VirtualPortConnectionListItem: Die Serialize-Version ist nicht bekannt: " + Version);
            }
        }
    }
}
