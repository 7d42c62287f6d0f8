/*
 * Builds the configuration data that is sent to control system hardware and keeps the matching
 * database records up to date. Two builders turn network send port settings and single port live
 * data into ConfigItem objects, and SerializeConfigPack turns a whole ConfigPack into bytes. The
 * Check methods find or create RemoteDataConfig and NetPortConfig rows in a caller's Entities
 * context without saving, so the caller must call SaveChanges. Other methods write per-connector
 * statistic intervals over a plain SqlConnection, and create the root and nested FunctionBlock
 * rows in their own contexts, walking the function block tree recursively.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Points;
using Lorralor.Assemble.ViewModel.Visualization;
using System.ServiceModel.Activation;
using System.Linq;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Connect
{
    public partial class UploadService : IUploadService
    {
        #region Private Methods
        /// <summary>
        /// Sende Konfigurationsdaten für eine NetSndPortMfc.
        /// durch die ControlSystemHW
        /// </summary>
        /// <param name="p_Serializer">Serializer.</param>
        /// <param name="p_NetPortConfig">NetPortConfig.</param>
        /// <returns>ConfigPack zur Versendung per UDP.</returns>
        private ConfigItem ConstructConfigDataNetSndPort(SerializeMfc p_Serializer, NetPortConfig p_NetPortConfig)
        {
            int _l_Index;
            NetSndConfig _l_NetSndConfig = new NetSndConfig();

            // The whole string is trimmed but single entries are not, so for "hostA;hostB" two
            // hosts are created. An empty string still gives one entry, and so one host with an
            // empty name.
            string[] _l_IPAdress = p_NetPortConfig.DestinationIP.Trim().Split(';');
            // The host array is sized before the loop, so each index filled below already exists
            // in Hosts.
            _l_NetSndConfig.Create(_l_IPAdress.Length);

            for (_l_Index = 0; _l_Index < _l_IPAdress.Length; _l_Index++)
            {
                NetSndHost _l_Host = _l_NetSndConfig.Hosts[_l_Index];

                _l_Host.Hostname = _l_IPAdress[_l_Index];
                // Every host gets the same destination port; a port number above 65535 is
                // truncated by the ushort cast.
                _l_Host.Port = (ushort)p_NetPortConfig.DestinationPort;

                // Each host gets its own ReceivePort instance, even though all of them carry the
                // same name.
                var _l_NetRevPort = new ReceivePort();
                _l_NetRevPort.Name = p_NetPortConfig.ReceivePortName;
                _l_Host.NetRcvPort = _l_NetRevPort;
            }

            byte[] _l_Data = p_Serializer.Serialize(_l_NetSndConfig);

            // The function block Guid is sent as text in "D" format, that is 32 hex digits split
            // by hyphens.
            return new ConfigItem(0, ConfigProperties.FBF, _l_Data, p_NetPortConfig.FunctionBlockID.ToString("D"), (ushort)p_NetPortConfig.FBAdress, 0xFF, 0xFFFF);
        }

        /// <summary>
        /// Sende Konfigurationsdaten für einen Port zu einer ControlSystemHW.
        /// </summary>
        /// <param name="p_Serializer">Serializer.</param>
        /// <param name="p_LiveData">Port.</param>
        /// <returns>ConfigItem zur Versendung per UDP.</returns>
        private ConfigItem ConstructConfigDataPort(SerializeMfc p_Serializer, LiveData p_LiveData)
        {
            // The stored property number is cast through ushort, so it must fit the
            // ConfigProperties enum's range.
            var _l_ConItemProperties = (ConfigProperties)((ushort)p_LiveData.Property);
            ConfigItem _l_ConfigItem;
            byte _l_Modus = (byte)p_LiveData.Modus;
            // A purely numeric value uses the plain Value path only when both text fields are
            // empty; any text value goes through DoubleN instead.
            if (string.IsNullOrEmpty(p_LiveData.ValueString) && string.IsNullOrEmpty(p_LiveData.NewValueString))
            {
                var _l_Data = ConfigItem.GetConfigValue(p_Serializer, _l_ConItemProperties, p_LiveData.Value);
                _l_ConfigItem = new ConfigItem(_l_Modus, _l_ConItemProperties, _l_Data, p_LiveData.FunctionBlockID.ToString("D"), (ushort)p_LiveData.FBAddress, p_LiveData.ConId, (ushort)p_LiveData.ConnectionId);
            }
            else
            {
                DoubleN _l_DoubleN;
                // NewValueString wins over ValueString: with ValueString "1.5" and NewValueString
                // "2", the DoubleN is built from "2".
                if (string.IsNullOrEmpty(p_LiveData.NewValueString))
                {
                    _l_DoubleN = new DoubleN(p_LiveData.ValueString);
                }
                else
                {
                    _l_DoubleN = new DoubleN(p_LiveData.NewValueString);
                }

                var _l_Data = _l_DoubleN.Serialize(p_Serializer);
                _l_ConfigItem = new ConfigItem(_l_Modus, _l_ConItemProperties, _l_Data, p_LiveData.FunctionBlockID.ToString("D"), (ushort)p_LiveData.FBAddress, p_LiveData.ConId, (ushort)p_LiveData.ConnectionId);
            }

            return _l_ConfigItem;
        }

        /// <summary>
        /// Serialisiert die einzelnen ConfigItems.
        /// </summary>
        /// <param name="p_ConfigPack">ConfigPack.</param>
        /// <returns>byte Array.</returns>
        private byte[] SerializeConfigPack(ConfigPack p_ConfigPack)
        {
            // The stream is read out before the using block disposes it, so the returned array
            // stays valid.
            using (MemoryTributary _l_Memory = new MemoryTributary())
            {
                p_ConfigPack.Serialize(ee, _l_Memory);
                return _l_Memory.ToArray();
            }
        }
        #endregion Private Methods

        #region SQL Methods
        /// <summary>
        /// Überprüft ob für die FunctionblockId ein Eintrag existiert wenn nicht
        /// wird ein RemoteDataConfig-Objekt erstellt. Für Porttypen die Daten empfangen,
        /// angelegt.
        /// </summary>
        /// <param name="p_Entities">Entity-Datenbank-Verbindung.</param>
        /// <param name="p_ControlSystem">Wurzeldatensatz des Users.</param>
        /// <param name="p_ParentPort">Port in Bezug auf den der Visualisierungsknoten angelegt.</param>
        /// <returns>RemoteDataConfig-Datensatz.</returns>
        private RemoteDataConfig CheckRemoteDataConfigErroredByFunctionblockIdExists(Entities p_Entities, ControlSystem p_ControlSystem, ViewModel.Ports.PortBase p_ParentPort)
        {
            // Throws InvalidCastException if the port's FunctionBlock is not a FunctionBlockMfc,
            // and fails if its Guid text is not a valid Guid.
            Guid _l_Guid = new Guid(((FunctionBlockMfc)p_ParentPort.FunctionBlock).Guid);

            // The record key is control system, function block Guid and port address, with the
            // address cast to short to match the column.
            RemoteDataConfig _l_RemoteDataConfig = p_Entities.RemoteDataConfig.FirstOrDefault(p_Item => p_Item.ControlSystemID == p_ControlSystem.ControlSystemID && p_Item.FunctionBlockID == _l_Guid && p_Item.FBAdress == (short)p_ParentPort.PortMfc.FBAddress);
            if (_l_RemoteDataConfig == null)
            {
                FunctionBlock _l_FunctionBlock = p_Entities.FunctionBlock.FirstOrDefault(p_Item => p_Item.ControlSystemID == p_ControlSystem.ControlSystemID && p_Item.FunctionBlockID == _l_Guid);

                // A new record takes the port's connector count and a fixed 0 for the last value.
                // It is only added to the context, and is stored when the caller saves.
                _l_RemoteDataConfig = RemoteDataConfig.CreateRemoteDataConfig(p_ControlSystem.ControlSystemID, _l_Guid, (short)p_ParentPort.PortMfc.FBAddress, (Int16)p_ParentPort.ConnectorCount, 0);
                p_Entities.AddToRemoteDataConfig(_l_RemoteDataConfig);
            }

            return _l_RemoteDataConfig;
        }

        /// <summary>
        /// Überprüft ob für die FunctionblockId ein Eintrag existiert wenn nicht
        /// wird ein NetPortConfig-Objekt erstellt. Für den Porttyp NetSnd.
        /// </summary>
        /// <param name="p_Entities">Entity-Datenbank-Verbindung.</param>
        /// <param name="p_ControlSystem">Wurzeldatensatz des Users.</param>
        /// <param name="p_ParentPort">Port in Bezug auf den der Visualisierungsknoten angelegt.</param>
        /// <returns>NetPortConfig-Datensatz.</returns>
        private NetPortConfig CheckNetPortConfigExists(Entities p_Entities, ControlSystem p_ControlSystem, ViewModel.Ports.PortBase p_ParentPort, bool p_AktualizeConfigData)
        {
            Guid _l_Guid = new Guid(((FunctionBlockMfc)p_ParentPort.FunctionBlock).Guid);

            // Uses the same three-part key as the RemoteDataConfig lookup.
            NetPortConfig _l_NetPortConfig = p_Entities.NetPortConfig.FirstOrDefault(p_Item => p_Item.ControlSystemID == p_ControlSystem.ControlSystemID && p_Item.FunctionBlockID == _l_Guid && p_Item.FBAdress == (short)p_ParentPort.PortMfc.FBAddress);
            // The cast throws InvalidCastException if the parent port is not a network send port,
            // and it runs before either branch is chosen.
            NetSndPortMfc _l_NetSndPortMfc = (NetSndPortMfc)p_ParentPort.PortMfc;
            if (_l_NetPortConfig == null)
            {
                FunctionBlock _l_FunctionBlock = p_Entities.FunctionBlock.FirstOrDefault(p_Item => p_Item.ControlSystemID == p_ControlSystem.ControlSystemID && p_Item.FunctionBlockID == _l_Guid);
                // Host list, receive port name and port are read from the live port object, and
                // the record is stamped with local time.
                _l_NetPortConfig = NetPortConfig.CreateNetPortConfig(p_ControlSystem.ControlSystemID, _l_Guid, (short)p_ParentPort.PortMfc.FBAddress, _l_NetSndPortMfc.GetHosts(), _l_NetSndPortMfc.GetReceivePort(), false, DateTime.Now, _l_NetSndPortMfc.GetPort());
                // FirstOrDefault may return null here, in which case the new record has no linked
                // function block.
                _l_NetPortConfig.FunctionBlock = _l_FunctionBlock;
                _l_NetPortConfig.Name = _l_NetSndPortMfc.Name;

                p_Entities.AddToNetPortConfig(_l_NetPortConfig);
            }
            else
            {
                //Überprüft und aktualisiert gegebenenfalls bei Änderung den Port-Namen.
                _l_NetPortConfig.Name = _l_NetSndPortMfc.Name;

                // Without the flag, an existing record keeps its stored destination, receive port
                // and timestamp, and only the name follows the port.
                if (p_AktualizeConfigData)
                {
                    _l_NetPortConfig.DestinationIP = _l_NetSndPortMfc.GetHosts();
                    _l_NetPortConfig.ReceivePortName = _l_NetSndPortMfc.GetReceivePort();
                    _l_NetPortConfig.LastModified = DateTime.Now;
                    _l_NetPortConfig.DestinationPort = _l_NetSndPortMfc.GetPort();
                }
            }

            return _l_NetPortConfig;
        }

        private void StoreStatisticPortMode(Entities p_Entities, StatisticModes p_StatisticModes, ControlSystem p_ControlSystem, Functionblock p_Functionblock)
        {
            // Each call, including each recursive call for child blocks, opens its own connection.
            using (SqlConnection _l_SqlConnection = new SqlConnection(DataConnection.SystemSqlConnection))
            {
                try
                {
                    _l_SqlConnection.Open();

                    Guid _l_Guid = new Guid(p_Functionblock.Guid);
                    foreach (var _l_Port in p_Functionblock.Ports)
                    {
                        foreach (var _l_Connector in _l_Port.Connectors)
                        {
                            // An interval of UInt32.MaxValue is stored as -1; any other value is
                            // cast to int, so 60 is stored as 60.
                            if (_l_Connector.GetHistoryInterval1 == UInt32.MaxValue)
                            {
                                UploadService.StatisticConfigExec(_l_SqlConnection, p_ControlSystem.ControlSystemID, _l_Guid, (short)_l_Port.FBAddress, _l_Connector.ConId, -1);
                            }
                            else
                            {
                                UploadService.StatisticConfigExec(_l_SqlConnection, p_ControlSystem.ControlSystemID, _l_Guid, (short)_l_Port.FBAddress, _l_Connector.ConId, (int)_l_Connector.GetHistoryInterval1);
                            }
                        }
                    }

                    // Child function blocks are walked depth first, so every connector in the
                    // whole tree gets a statistic row.
                    foreach (var _l_Functionblock2 in p_Functionblock.Functionblocks)
                    {
                        this.StoreStatisticPortMode(p_Entities, p_StatisticModes, p_ControlSystem, _l_Functionblock2);
                    }
                }
                finally
                {
                    // Runs whether or not an exception was thrown. A connection that is not open
                    // at this point, for example because Open failed, is logged before Close is
                    // called.
                    if (_l_SqlConnection.State != ConnectionState.Open)
                    {
                        Log.Error("StatisticConfig");
                    }
                    _l_SqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Works as an upsert: it tries an update first and inserts only if the update reports no
        /// match. Both calls use the current UTC time.
        /// </summary>
        private static void StatisticConfigExec(SqlConnection p_SqlConnection, Guid p_ControlSystemId, Guid p_FunctionblockId, short p_FBAddress, byte p_ConId, int? p_HistoryInterval)
        {
            Boolean _l_Ret = SystemReader.UpdateStatisticConfigHistoryIntervalByKeyClient(p_SqlConnection, p_ControlSystemId, p_FunctionblockId, p_FBAddress, p_ConId, p_HistoryInterval, DateTime.Now.ToUniversalTime());

            if (!_l_Ret)
            {
                SystemReader.InsertStatisticConfigHistoryIntervalClient(p_SqlConnection, p_ControlSystemId, p_FunctionblockId, p_FBAddress, p_ConId, p_HistoryInterval, DateTime.Now.ToUniversalTime());
            }
        }

        /// <summary>
        /// Erstellen ControlSystem
        /// </summary>
        /// <param name="p_ControlSystemId"></param>
        private void CreateControlSystemSQL(Guid p_ControlSystemId)
        {
            // Runs in its own context and saves before returning, so the caller's pending changes
            // are not involved.
            using (Entities _l_EntityFw = new Entities(DataConnection.SystemEFConnection))
            {
                //Pruefe, ob es schon einen Eintrag in der Datenbank gibt.
                FunctionBlock _l_Node = _l_EntityFw.FunctionBlock.FirstOrDefault(_l_Item => _l_Item.ControlSystemID == p_ControlSystemId && _l_Item.FunctionBlockID == p_ControlSystemId);
                if (_l_Node == null)

                {
                    _l_Node = FunctionBlock.CreateFunctionBlock(p_ControlSystemId, p_ControlSystemId);
                    // First throws InvalidOperationException if no ControlSystem row exists for
                    // the id.
                    ControlSystem _l_ControlSystem = _l_EntityFw.ControlSystem.First(_l_Item => _l_Item.ControlSystemID == p_ControlSystemId);
                    _l_Node.ControlSystem = _l_ControlSystem;
                    _l_EntityFw.AddToFunctionBlock(_l_Node);
                }

                // The name is set on new and existing nodes alike, so an existing root is always
                // renamed.
                _l_Node.Name = "Controlsystem";

                _l_EntityFw.SaveChanges();
            }
        }

        /// <summary>
        /// Erstellen Kopf-FunctionBlock.
        /// </summary>
        /// <param name="p_ControlSystemId"></param>
        /// <param name="p_Functionblock"></param>
        private void CreateFunctionBlockSQL(Guid p_ControlSystemId, ViewModel.Visualization.Functionblock p_Functionblock, bool p_Serialized)
        {
            // The block's Guid text must parse, or the constructor throws before any database
            // work.
            var _l_FunctionblockId = new Guid(p_Functionblock.Guid);

            using (Entities _l_EntityFw = new Entities(DataConnection.SystemEFConnection))
            {
                FunctionBlock _l_Node = _l_EntityFw.FunctionBlock.FirstOrDefault(_l_Item => _l_Item.ControlSystemID == p_ControlSystemId && _l_Item.FunctionBlockID == _l_FunctionblockId);
                if (_l_Node == null)
                {
                    _l_Node = FunctionBlock.CreateFunctionBlock(p_ControlSystemId, _l_FunctionblockId);
                    ControlSystem _l_ControlSystem = _l_EntityFw.ControlSystem.First(_l_Item => _l_Item.ControlSystemID == p_ControlSystemId);
                    _l_Node.ControlSystem = _l_ControlSystem;

                    _l_EntityFw.AddToFunctionBlock(_l_Node);
                    // A new node is saved right away, before its messages are stored through the
                    // same context.
                    _l_EntityFw.SaveChanges();
                }

                // Only the top-level call can pass true; recursive calls pass false, so child
                // blocks always keep their own names.
                if (p_Serialized)
                {
                    _l_Node.Name = "Controlsystem";
                }
                else
                {
                    _l_Node.Name = p_Functionblock.Name;
                }

                // Messages are added to this context and written by the SaveChanges that follows.
                foreach (Message _l_Message in p_Functionblock.Messages)
                {
                    this.StoreMessageSQL(p_ControlSystemId, _l_FunctionblockId, _l_Message, _l_EntityFw);
                }

                _l_EntityFw.SaveChanges();
            }

            // Children are processed after this context is disposed, each in a new context, so a
            // failure in a child leaves the parent's rows already saved.
            foreach (Functionblock _l_Functionblock in p_Functionblock.Functionblocks)
            {
                this.CreateFunctionBlockSQL(p_ControlSystemId, _l_Functionblock, false);
            }
        }
        #endregion SQL Methods
    }
}
