namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.Objects;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Plain ADO.NET access to the portal database (Database/System.sql) for the server, the upload
    /// service and the schedulers. Every value goes to the server as a parameter. Methods without a
    /// connection argument open their own one on DataConnection.SystemSqlConnection.
    /// </summary>
    public static partial class SystemReader
    {
        private const string LiveDataKey = "[ControlSystemID] = @cs AND [FunctionBlockID] = @fb AND [FBAddress] = @fba AND [ConId] = @con AND [ConnectionId] = @conn AND [Property] = @prop AND [Modus] = @modus";
        private const string StatisticConfigKey = "[ControlSystemID] = @cs AND [FunctionBlockID] = @fb AND [FBAddress] = @fba AND [ConId] = @con";
        private const string StatisticDataKey = "[ControlSystemID] = @cs AND [FunctionBlockID] = @fb AND [Timestamp] = @ts";

        #region ControlSystem

        public static List<ControlSystem> GetControlSystemsActive(SqlConnection connection)
        {
            return Read<ControlSystem>(connection, "SELECT * FROM [ControlSystem] WHERE [IsActive] = 1");
        }

        public static string GetControlSystemsName(Guid controlSystemId)
        {
            return Scalar("SELECT [Name] FROM [ControlSystem] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId) as string;
        }

        public static int GetControlSystemVersionByKey(Guid controlSystemId)
        {
            var version = Scalar("SELECT [SchemaVersion] FROM [ControlSystem] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId);
            return version is int ? (int)version : 0;
        }

        public static string GetControlSystemLastConnectedMFVersionByKey(Guid controlSystemId)
        {
            return Scalar("SELECT [LastConnectedMFVersion] FROM [ControlSystem] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId) as string;
        }

        /// <summary>
        /// Returns when a visualization last asked for the system (null if never) and gives its stored
        /// statistic mode; statisticMode is given back when the system is not found.
        /// </summary>
        public static DateTime? GetControlSystemsOnlineDate(Guid controlSystemId, byte statisticMode, out byte systemStatisticMode)
        {
            systemStatisticMode = statisticMode;
            using (var connection = Open())
            using (var command = Command(connection, "SELECT [VisualizationOnline], [StatisticMode] FROM [ControlSystem] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId))
            using (var reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    return null;
                systemStatisticMode = reader.GetByte(1);
                return reader.IsDBNull(0) ? (DateTime?)null : reader.GetDateTime(0);
            }
        }

        public static ControlSystemData GetControlSystemDataByKey(Guid controlSystemId)
        {
            using (var connection = Open())
                return Read<ControlSystemData>(connection, "SELECT * FROM [ControlSystemData] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId).FirstOrDefault();
        }

        public static ContactData GetContactDataByKey(Guid contactDataId)
        {
            using (var connection = Open())
                return Read<ContactData>(connection, "SELECT * FROM [ContactData] WHERE [ContactDataID] = @id", "@id", contactDataId).FirstOrDefault();
        }

        public static void SetSystemsOffline()
        {
            Execute("UPDATE [ControlSystem] SET [IsOnline] = 0 WHERE [IsOnline] = 1");
        }

        public static void UpdateControlSystemIsOnline(Guid controlSystemId, bool isOnline)
        {
            Execute("UPDATE [ControlSystem] SET [IsOnline] = @v WHERE [ControlSystemID] = @cs", "@cs", controlSystemId, "@v", isOnline);
        }

        public static void UpdateControlSystemIsActive(Guid controlSystemId, bool isActive)
        {
            Execute("UPDATE [ControlSystem] SET [IsActive] = @v WHERE [ControlSystemID] = @cs", "@cs", controlSystemId, "@v", isActive);
        }

        public static void UpdateControlSystemExpireDate(Guid controlSystemId, DateTime expireDate)
        {
            Execute("UPDATE [ControlSystem] SET [ExpireDate] = @v WHERE [ControlSystemID] = @cs", "@cs", controlSystemId, "@v", expireDate);
        }

        public static void UpdateControlSystemStatus(Guid controlSystemId, ExportStatus status)
        {
            Execute("UPDATE [ControlSystem] SET [ExportStatus] = @v WHERE [ControlSystemID] = @cs", "@cs", controlSystemId, "@v", (byte)status);
        }

        public static void UpdateControlSystemIP(SqlConnection connection, Guid controlSystemId, string ipAddress)
        {
            Execute(connection, "UPDATE [ControlSystem] SET [LastConnectedIP] = @v WHERE [ControlSystemID] = @cs", "@cs", controlSystemId, "@v", ipAddress);
        }

        public static void UpdateControlSystemPoints(Guid controlSystemId, string controllerId, int points)
        {
            Execute("UPDATE [ControlSystem] SET [ControllerID] = @id, [Points] = @p WHERE [ControlSystemID] = @cs", "@cs", controlSystemId, "@id", controllerId, "@p", points);
        }

        public static void UpdateControlSystemConfiguration(Guid controlSystemId, byte[] configuration)
        {
            Execute("UPDATE [ControlSystem] SET [Configuration] = @v WHERE [ControlSystemID] = @cs", "@cs", controlSystemId,
                    "@v", new SqlParameter("@v", SqlDbType.VarBinary, -1) { Value = (object)configuration ?? DBNull.Value });
        }

        public static void UpdateControlSystemToUser(Guid controlSystemId, Guid userId, string visualizationBlocks)
        {
            Execute("UPDATE [ControlSystemToUser] SET [VisualizationBlocks] = @v WHERE [ControlSystemID] = @cs AND [UserID] = @u;" +
                    " IF @@ROWCOUNT = 0 INSERT INTO [ControlSystemToUser] ([ControlSystemID], [UserID], [VisualizationBlocks]) VALUES (@cs, @u, @v)",
                    "@cs", controlSystemId, "@u", userId, "@v", visualizationBlocks);
        }

        public static void UpdateControlSystemToUserSeeAll(Guid controlSystemId, Guid userId, bool seeAll)
        {
            Execute("UPDATE [ControlSystemToUser] SET [SeeAll] = @v WHERE [ControlSystemID] = @cs AND [UserID] = @u;" +
                    " IF @@ROWCOUNT = 0 INSERT INTO [ControlSystemToUser] ([ControlSystemID], [UserID], [SeeAll]) VALUES (@cs, @u, @v)",
                    "@cs", controlSystemId, "@u", userId, "@v", seeAll);
        }

        #endregion

        #region Tasks, firmware, unknown systems

        public static ControlSystemTask GetControlSystemTask(Guid controlSystemId)
        {
            using (var connection = Open())
                return Read<ControlSystemTask>(connection, "SELECT * FROM [ControlSystemTask] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId).FirstOrDefault();
        }

        /// <summary>
        /// A system holds one pending task; a new one replaces it.
        /// </summary>
        public static void InsertOrReplaceControlSystemTask(Guid controlSystemId, ControlSystemTaskType task, Guid? fileId)
        {
            Execute("UPDATE [ControlSystemTask] SET [Task] = @t, [FileID] = @f WHERE [ControlSystemID] = @cs;" +
                    " IF @@ROWCOUNT = 0 INSERT INTO [ControlSystemTask] ([ControlSystemID], [Task], [FileID]) VALUES (@cs, @t, @f)",
                    "@cs", controlSystemId, "@t", (byte)task, "@f", fileId);
        }

        public static void DeleteControlSystemTask(SqlConnection connection, ControlSystem controlSystem)
        {
            Execute(connection, "DELETE FROM [ControlSystemTask] WHERE [ControlSystemID] = @cs", "@cs", controlSystem.ControlSystemID);
        }

        public static byte[] GetFirmwareById(Guid firmwareUpdateId)
        {
            return Scalar("SELECT [Data] FROM [FirmwareUpdate] WHERE [FirmwareUpdateID] = @id", "@id", firmwareUpdateId) as byte[];
        }

        public static bool ExistsUnknownSystem(Guid controlSystemId)
        {
            return (int)Scalar("SELECT COUNT(*) FROM [UnknownSystem] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId) > 0;
        }

        public static void InsertUnknownSystem(Guid controlSystemId, string ipAddress, string name)
        {
            Execute("INSERT INTO [UnknownSystem] ([ControlSystemID], [IP], [Name], [TakeOffline]) VALUES (@cs, @ip, @n, 0)",
                    "@cs", controlSystemId, "@ip", ipAddress, "@n", name);
        }

        /// <summary>
        /// True when an administrator marked the unknown system to be taken offline.
        /// </summary>
        public static bool GetUnknownSystemDelete(Guid controlSystemId)
        {
            return Scalar("SELECT [TakeOffline] FROM [UnknownSystem] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId) as bool? == true;
        }

        public static void DeleteUnknownSystem(Guid controlSystemId)
        {
            Execute("DELETE FROM [UnknownSystem] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId);
        }

        #endregion

        #region Live data and configuration changes

        public static bool UpdateLiveDataValueByKey(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, short connectionId, short property, short modus,
                                                    double? value, string valueString, byte? nullReason, DateTime lastModified)
        {
            return Execute(connection, "UPDATE [LiveData] SET [Value] = @v, [ValueString] = @vs, [NullReason] = @nr, [LastModified] = @lm WHERE " + LiveDataKey,
                           LiveDataArgs(controlSystemId, functionBlockId, fbAddress, conId, connectionId, property, modus, "@v", value, "@vs", valueString, "@nr", nullReason, "@lm", lastModified)) > 0;
        }

        public static void InsertLiveDataValue(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, short connectionId, short property, short modus,
                                               double? value, byte? nullReason, DateTime lastModified, string valueString)
        {
            Execute(connection, "INSERT INTO [LiveData] ([ControlSystemID], [FunctionBlockID], [FBAddress], [ConId], [ConnectionId], [Property], [Modus], [Value], [ValueString], [NullReason], [LastModified], [SendToMF])" +
                                " VALUES (@cs, @fb, @fba, @con, @conn, @prop, @modus, @v, @vs, @nr, @lm, 0)",
                    LiveDataArgs(controlSystemId, functionBlockId, fbAddress, conId, connectionId, property, modus, "@v", value, "@vs", valueString, "@nr", nullReason, "@lm", lastModified));
        }

        /// <summary>
        /// Stores a value read from a remote data source as the connector's new value and marks it to
        /// be sent to the controller with its next configuration poll.
        /// </summary>
        public static void UpdateLiveDataToSend(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, short connectionId, short property, short modus, double? value)
        {
            Execute(connection, "UPDATE [LiveData] SET [NewValue] = @v, [SendToMF] = 1, [LastModified] = @lm WHERE " + LiveDataKey + ";" +
                                " IF @@ROWCOUNT = 0 INSERT INTO [LiveData] ([ControlSystemID], [FunctionBlockID], [FBAddress], [ConId], [ConnectionId], [Property], [Modus], [NewValue], [LastModified], [SendToMF])" +
                                " VALUES (@cs, @fb, @fba, @con, @conn, @prop, @modus, @v, @lm, 1)",
                    LiveDataArgs(controlSystemId, functionBlockId, fbAddress, conId, connectionId, property, modus, "@v", value, "@lm", DateTime.UtcNow));
        }

        /// <summary>
        /// Returns the values waiting to be sent to the controller and clears their mark, so each
        /// change is sent once.
        /// </summary>
        public static List<LiveData> GetLiveDataChanged(SqlConnection connection, Guid controlSystemId)
        {
            return Read<LiveData>(connection, "UPDATE [LiveData] SET [SendToMF] = 0 OUTPUT inserted.* WHERE [ControlSystemID] = @cs AND [SendToMF] = 1", "@cs", controlSystemId);
        }

        public static List<StatisticConfig> GetStatisticConfigChanged(SqlConnection connection, Guid controlSystemId)
        {
            return Read<StatisticConfig>(connection, "UPDATE [StatisticConfig] SET [SendToMf] = 0 OUTPUT inserted.* WHERE [ControlSystemID] = @cs AND [SendToMf] = 1", "@cs", controlSystemId);
        }

        public static List<NetPortConfig> GetNetPortConfigChanged(SqlConnection connection, Guid controlSystemId)
        {
            return Read<NetPortConfig>(connection, "UPDATE [NetPortConfig] SET [SendToMf] = 0 OUTPUT inserted.* WHERE [ControlSystemID] = @cs AND [SendToMf] = 1", "@cs", controlSystemId);
        }

        public static void DeleteLiveData(SqlConnection connection, ControlSystem controlSystem)
        {
            Execute(connection, "DELETE FROM [LiveData] WHERE [ControlSystemID] = @cs", "@cs", controlSystem.ControlSystemID);
        }

        public static void DeleteStatisticConfig(SqlConnection connection, ControlSystem controlSystem)
        {
            Execute(connection, "DELETE FROM [StatisticConfig] WHERE [ControlSystemID] = @cs", "@cs", controlSystem.ControlSystemID);
        }

        public static void DeleteVisualizationBlocks(SqlConnection connection, ControlSystem controlSystem)
        {
            Execute(connection, "DELETE FROM [VisualizationBlocks] WHERE [ControlSystemID] = @cs", "@cs", controlSystem.ControlSystemID);
        }

        /// <summary>
        /// The interval the controller reports as in use.
        /// </summary>
        public static bool UpdateStatisticConfigHistoryIntervalByKey(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, int? historyInterval, DateTime lastModified)
        {
            return Execute(connection, "UPDATE [StatisticConfig] SET [HistoryInterval] = @hi, [LastModified] = @lm WHERE " + StatisticConfigKey,
                           "@cs", controlSystemId, "@fb", functionBlockId, "@fba", fbAddress, "@con", conId, "@hi", historyInterval, "@lm", lastModified) > 0;
        }

        public static void InsertStatisticConfigHistoryInterval(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, int? historyInterval, DateTime lastModified)
        {
            Execute(connection, "INSERT INTO [StatisticConfig] ([ControlSystemID], [FunctionBlockID], [FBAddress], [ConId], [HistoryInterval], [LastModified], [SendToMf]) VALUES (@cs, @fb, @fba, @con, @hi, @lm, 0)",
                    "@cs", controlSystemId, "@fb", functionBlockId, "@fba", fbAddress, "@con", conId, "@hi", historyInterval, "@lm", lastModified);
        }

        /// <summary>
        /// The interval a user set, to be sent to the controller with its next configuration poll.
        /// </summary>
        public static bool UpdateStatisticConfigHistoryIntervalByKeyClient(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, int? historyInterval, DateTime lastModified)
        {
            return Execute(connection, "UPDATE [StatisticConfig] SET [NewHistoryInterval] = @hi, [LastModified] = @lm, [SendToMf] = 1 WHERE " + StatisticConfigKey,
                           "@cs", controlSystemId, "@fb", functionBlockId, "@fba", fbAddress, "@con", conId, "@hi", historyInterval, "@lm", lastModified) > 0;
        }

        public static void InsertStatisticConfigHistoryIntervalClient(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, int? historyInterval, DateTime lastModified)
        {
            Execute(connection, "INSERT INTO [StatisticConfig] ([ControlSystemID], [FunctionBlockID], [FBAddress], [ConId], [NewHistoryInterval], [LastModified], [SendToMf]) VALUES (@cs, @fb, @fba, @con, @hi, @lm, 1)",
                    "@cs", controlSystemId, "@fb", functionBlockId, "@fba", fbAddress, "@con", conId, "@hi", historyInterval, "@lm", lastModified);
        }

        #endregion

        #region Remote data, e-mail and service persons

        public static List<RemoteDataConfig> GetRemoteDataConfigurations(SqlConnection connection, Guid controlSystemId)
        {
            return Read<RemoteDataConfig>(connection, "SELECT * FROM [RemoteDataConfig] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId);
        }

        public static void UpdateRemoteData(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, short fbAddress, DateTime lastExecution)
        {
            Execute(connection, "UPDATE [RemoteDataConfig] SET [LastExecution] = @t WHERE [ControlSystemID] = @cs AND [FunctionBlockID] = @fb AND [FBAdress] = @fba",
                    "@cs", controlSystemId, "@fb", functionBlockId, "@fba", fbAddress, "@t", lastExecution);
        }

        public static List<UserToMessageData> GetEmailConfigurations(SqlConnection connection, Guid controlSystemId)
        {
            return Read<UserToMessageData>(connection, "SELECT * FROM [UserToMessageData] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId);
        }

        /// <summary>
        /// Active users whose user type includes UserType.ServicePerson.
        /// </summary>
        public static List<User> GetServicePersons(SqlConnection connection)
        {
            return Read<User>(connection, "SELECT * FROM [User] WHERE [IsActive] = 1 AND ([UserTypeID] & @t) = @t", "@t", (int)UserType.ServicePerson);
        }

        #endregion

        #region Message history

        public static string GetHistoryValueString(Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, short connectionId, int messageId, DateTime receiveDateTime,
                                                   string stackTrace, byte resultType, string messageText, DateTime lastModified)
        {
            return GetHistoryValueString(controlSystemId, functionBlockId, fbAddress, conId, connectionId, messageId, receiveDateTime, stackTrace, resultType, messageText, lastModified, false, 1, receiveDateTime);
        }

        /// <summary>
        /// One message as a row token for InsertMessageDataHistory: "(" and ")" around the values,
        /// each Base64 encoded (null as "-") and separated by "|", so tokens can be joined by any
        /// separator and the values still reach the server as parameters.
        /// </summary>
        public static string GetHistoryValueString(Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, short connectionId, int messageId, DateTime receiveDateTime,
                                                   string stackTrace, byte resultType, string messageText, DateTime lastModified, bool isMultiMessage, int count, DateTime lastReceiveDateTime)
        {
            var values = new object[] { controlSystemId, functionBlockId, fbAddress, conId, connectionId, messageId, receiveDateTime.Ticks, stackTrace, resultType, messageText, lastModified.Ticks, isMultiMessage, count, lastReceiveDateTime.Ticks };
            return "(" + string.Join("|", values.Select(v => v == null ? "-" : Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture))))) + ")";
        }

        /// <summary>
        /// Inserts every row token of GetHistoryValueString found in the text.
        /// </summary>
        public static void InsertMessageDataHistory(SqlConnection connection, string historyValues)
        {
            foreach (Match row in Regex.Matches(historyValues, @"\(([A-Za-z0-9+/=|-]*)\)"))
            {
                var v = row.Groups[1].Value.Split('|').Select(s => s == "-" ? null : Encoding.UTF8.GetString(Convert.FromBase64String(s))).ToArray();
                Execute(connection, "INSERT INTO [MessageDataHistory] ([MessageDataHistoryID], [ControlSystemID], [FunctionBlockID], [FBAddress], [ConId], [ConnectionId], [MessageID], [ReceiveDateTime], [StackTrace]," +
                                    " [ResultType], [MessageText], [LastModified], [Accepted], [IsMultiMessage], [Count], [LastReceiveDateTime])" +
                                    " VALUES (NEWID(), @cs, @fb, @fba, @con, @conn, @id, @rd, @st, @rt, @mt, @lm, 0, @mm, @c, @lr)",
                        "@cs", new Guid(v[0]), "@fb", new Guid(v[1]), "@fba", short.Parse(v[2], CultureInfo.InvariantCulture), "@con", byte.Parse(v[3], CultureInfo.InvariantCulture),
                        "@conn", short.Parse(v[4], CultureInfo.InvariantCulture), "@id", int.Parse(v[5], CultureInfo.InvariantCulture), "@rd", new DateTime(long.Parse(v[6], CultureInfo.InvariantCulture)),
                        "@st", v[7], "@rt", byte.Parse(v[8], CultureInfo.InvariantCulture), "@mt", v[9], "@lm", new DateTime(long.Parse(v[10], CultureInfo.InvariantCulture)),
                        "@mm", bool.Parse(v[11]), "@c", int.Parse(v[12], CultureInfo.InvariantCulture), "@lr", new DateTime(long.Parse(v[13], CultureInfo.InvariantCulture)));
            }
        }

        public static void DeleteMessageDataByMaxMonth(SqlConnection connection, ControlSystem controlSystem)
        {
            if (controlSystem.MaxMessageMonth == null)
                return;
            Execute(connection, "DELETE FROM [MessageDataHistory] WHERE [ControlSystemID] = @cs AND [ReceiveDateTime] < @limit",
                    "@cs", controlSystem.ControlSystemID, "@limit", DateTime.UtcNow.AddMonths(-controlSystem.MaxMessageMonth.Value));
        }

        /// <summary>
        /// Keeps the newest MaxMessageCount messages of the system; messages younger than
        /// MinMessageHour hours are kept in any case.
        /// </summary>
        public static void DeleteMessageDataByMaxCount(SqlConnection connection, ControlSystem controlSystem)
        {
            if (controlSystem.MaxMessageCount == null)
                return;
            Execute(connection, "WITH m AS (SELECT [ReceiveDateTime], ROW_NUMBER() OVER (ORDER BY [ReceiveDateTime] DESC) AS [Row] FROM [MessageDataHistory] WHERE [ControlSystemID] = @cs)" +
                                " DELETE FROM m WHERE [Row] > @max AND [ReceiveDateTime] < @limit",
                    "@cs", controlSystem.ControlSystemID, "@max", controlSystem.MaxMessageCount.Value, "@limit", DateTime.UtcNow.AddHours(-controlSystem.MinMessageHour.GetValueOrDefault()));
        }

        #endregion

        #region Statistic data

        public static FunctionBlock GetFunctionBlockByFbGuid(SqlConnection connection, Guid controlSystemId, Guid functionBlockId)
        {
            return Read<FunctionBlock>(connection, "SELECT * FROM [FunctionBlock] WHERE [ControlSystemID] = @cs AND [FunctionBlockID] = @fb", "@cs", controlSystemId, "@fb", functionBlockId).FirstOrDefault();
        }

        /// <summary>
        /// Stores a full history that starts at startDate and makes it the block's current one
        /// (FunctionBlock.LastFullHistoryTimestamp), which later packs are added to.
        /// </summary>
        public static void InsertStatisticData(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, DateTime startDate, DateTime lastChangeDate, byte[] data)
        {
            Execute(connection, "UPDATE [StatisticData] SET [Data] = @d, [LastChangeDate] = @lc WHERE " + StatisticDataKey + ";" +
                                " IF @@ROWCOUNT = 0 INSERT INTO [StatisticData] ([ControlSystemID], [FunctionBlockID], [Timestamp], [Data], [LastChangeDate], [DataKey]) VALUES (@cs, @fb, @ts, @d, @lc, NEWID());" +
                                " UPDATE [FunctionBlock] SET [LastFullHistoryTimestamp] = @ts WHERE [ControlSystemID] = @cs AND [FunctionBlockID] = @fb",
                    "@cs", controlSystemId, "@fb", functionBlockId, "@ts", startDate, "@d", data, "@lc", lastChangeDate);
        }

        public static StatisticData GetStatisticDataByKey(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, DateTime timestamp)
        {
            return Read<StatisticData>(connection, "SELECT * FROM [StatisticData] WHERE " + StatisticDataKey, "@cs", controlSystemId, "@fb", functionBlockId, "@ts", timestamp).FirstOrDefault();
        }

        public static bool UpdateStatisticData(SqlConnection connection, Guid controlSystemId, Guid functionBlockId, DateTime timestamp, DateTime lastChangeDate, byte[] data)
        {
            return Execute(connection, "UPDATE [StatisticData] SET [Data] = @d, [LastChangeDate] = @lc WHERE " + StatisticDataKey,
                           "@cs", controlSystemId, "@fb", functionBlockId, "@ts", timestamp, "@d", data, "@lc", lastChangeDate) > 0;
        }

        /// <summary>
        /// The histories of all blocks of the system that hold data of the day starting at day.
        /// </summary>
        public static List<StatisticData> GetStatisticDataByKeyAndTime(Guid controlSystemId, DateTime day)
        {
            using (var connection = Open())
                return Read<StatisticData>(connection, "SELECT * FROM [StatisticData] WHERE [ControlSystemID] = @cs AND [Timestamp] < @to AND [LastChangeDate] >= @from",
                                           "@cs", controlSystemId, "@from", day, "@to", day.AddDays(1));
        }

        /// <summary>
        /// The start of the system's oldest history, DateTime.MaxValue when it has none.
        /// </summary>
        public static DateTime GetMinStatisticDataDate(SqlConnection connection, Guid controlSystemId)
        {
            var min = Scalar(connection, "SELECT MIN([Timestamp]) FROM [StatisticData] WHERE [ControlSystemID] = @cs", "@cs", controlSystemId);
            return min is DateTime ? (DateTime)min : DateTime.MaxValue;
        }

        /// <summary>
        /// Deletes the histories that ended more than MaxStatisticMonth months ago, one month of
        /// starts at a time from the oldest one (minDate) on, to keep each statement short.
        /// </summary>
        public static void DeleteStatisticDataByMaxMonth(SqlConnection connection, ControlSystem controlSystem, DateTime minDate)
        {
            if (controlSystem.MaxStatisticMonth == null)
                return;
            var limit = DateTime.UtcNow.Date.AddMonths(-controlSystem.MaxStatisticMonth.Value);
            foreach (var step in GetPurgeSteps(minDate, limit))
            {
                Execute(connection, "DELETE FROM [StatisticData] WHERE [ControlSystemID] = @cs AND [Timestamp] < @step AND [LastChangeDate] < @limit",
                        "@cs", controlSystem.ControlSystemID, "@step", step, "@limit", limit);
            }
        }

        /// <summary>
        /// The upper bounds of the monthly delete steps from oldest up to limit; none when nothing is
        /// older than limit. Example: oldest 5 Dec, limit 20 Feb gives 5 Jan, 5 Feb and 20 Feb.
        /// </summary>
        public static List<DateTime> GetPurgeSteps(DateTime oldest, DateTime limit)
        {
            var steps = new List<DateTime>();
            for (var step = oldest; step < limit; )
            {
                step = step.AddMonths(1) < limit ? step.AddMonths(1) : limit;
                steps.Add(step);
            }
            return steps;
        }

        #endregion

        #region Export queue and files

        /// <summary>
        /// The queue entries last run before olderThan.
        /// </summary>
        public static List<StatisticExportQueue> GetStatisticExportQueue(DateTime olderThan)
        {
            using (var connection = Open())
                return Read<StatisticExportQueue>(connection, "SELECT * FROM [StatisticExportQueue] WHERE [CreationDate] < @d", "@d", olderThan);
        }

        public static void DeleteStatisticExportQueueEntry(SqlConnection connection, long statisticExportQueueId)
        {
            Execute(connection, "DELETE FROM [StatisticExportQueue] WHERE [StatisticExportQueueID] = @id", "@id", statisticExportQueueId);
        }

        public static void DeleteFile(SqlConnection connection, Guid fileStorageId)
        {
            Execute(connection, "DELETE FROM [FileStorage] WHERE [FileStorageID] = @id", "@id", fileStorageId);
        }

        #endregion

        #region Traffic

        /// <summary>
        /// Makes sure the system has its twelve month rows of traffic.
        /// </summary>
        public static void InsertTrafficRows(Entities entities, ControlSystem controlSystem)
        {
            var months = entities.Traffic.Where(t => t.ControlSystemID == controlSystem.ControlSystemID).Select(t => t.Month).ToList();
            for (byte month = 1; month <= 12; month++)
            {
                if (!months.Contains(month))
                    entities.AddToTraffic(new Traffic { ControlSystemID = controlSystem.ControlSystemID, Month = month });
            }
            entities.SaveChanges();
        }

        /// <summary>
        /// Adds the traffic (in MB) built up since the last call to the month's totals.
        /// </summary>
        public static void UpdateTraffic(SqlConnection connection, Guid controlSystemId, byte month, double statisticIn, double statisticOut, double visualizationIn, double visualizationOut,
                                         double messageIn, double messageOut, double configIn, double configOut, double otherIn, double otherOut)
        {
            Execute(connection, "UPDATE [Traffic] SET [StatisticIn] += @si, [StatisticOut] += @so, [VisualizationIn] += @vi, [VisualizationOut] += @vo, [MessageIn] += @mi, [MessageOut] += @mo," +
                                " [ConfigIn] += @ci, [ConfigOut] += @co, [OtherIn] += @oi, [OtherOut] += @oo WHERE [ControlSystemID] = @cs AND [Month] = @m;" +
                                " IF @@ROWCOUNT = 0 INSERT INTO [Traffic] ([ControlSystemID], [Month], [StatisticIn], [StatisticOut], [VisualizationIn], [VisualizationOut], [MessageIn], [MessageOut], [ConfigIn], [ConfigOut], [OtherIn], [OtherOut])" +
                                " VALUES (@cs, @m, @si, @so, @vi, @vo, @mi, @mo, @ci, @co, @oi, @oo)",
                    "@cs", controlSystemId, "@m", month, "@si", statisticIn, "@so", statisticOut, "@vi", visualizationIn, "@vo", visualizationOut,
                    "@mi", messageIn, "@mo", messageOut, "@ci", configIn, "@co", configOut, "@oi", otherIn, "@oo", otherOut);
        }

        #endregion

        #region Overview, design, settings, shop

        public static void DeleteOverviewConfigs(SqlConnection connection, Overview overview)
        {
            Execute(connection, "DELETE FROM [OverviewConfig] WHERE [OverviewID] = @o", "@o", overview.OverviewID);
        }

        public static void InsertOverviewConfig(SqlConnection connection, SqlTransaction transaction, Guid overviewId, Guid controlSystemId, Guid functionBlockId, short fbAddress)
        {
            using (var command = Command(connection, "INSERT INTO [OverviewConfig] ([OverviewID], [ControlSystemID], [FunctionBlockID], [FBAddress], [Active], [SendToMF]) VALUES (@o, @cs, @fb, @fba, 1, 1)",
                                         "@o", overviewId, "@cs", controlSystemId, "@fb", functionBlockId, "@fba", fbAddress))
            {
                command.Transaction = transaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The design of the web visualization for the host; an image it names that the Html5 images
        /// folder does not hold is left empty, so the page keeps its own.
        /// </summary>
        public static CustomDesign ReadCustomDesign(string host, Entities db, string html5Images)
        {
            db.CustomDesign.MergeOption = MergeOption.NoTracking;
            var design = db.CustomDesign.FirstOrDefault(d => d.Url == host);
            if (design != null)
            {
                design.FavIcon = ExistingImage(html5Images, design.FavIcon);
                design.LoginImage = ExistingImage(html5Images, design.LoginImage);
                design.Logo = ExistingImage(html5Images, design.Logo);
            }
            return design;
        }

        private static string ExistingImage(string folder, string name)
        {
            return string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(name) || File.Exists(Path.Combine(folder, name)) ? name : string.Empty;
        }

        /// <summary>
        /// Takes each setting that the application's appSettings name like a property of settings.
        /// </summary>
        public static void LoadSettings(UploadServiceSettings settings)
        {
            foreach (var property in typeof(UploadServiceSettings).GetProperties())
            {
                var value = ConfigurationManager.AppSettings[property.Name];
                if (!string.IsNullOrEmpty(value))
                    property.SetValue(settings, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
            }
        }

        /// <summary>
        /// The active subscriptions of the shop database (SmartStore tables RecurringPayment,
        /// RecurringPaymentHistory and OrderItem); Payments counts the payments made so far and
        /// AttributeDescription holds the ordered item's attributes, with the control system ID.
        /// </summary>
        public static List<SmartStoreAbo> GetSmartStoreAbos(SqlConnection shopConnection)
        {
            return Read<SmartStoreAbo>(shopConnection,
                "SELECT r.[Id], r.[InitialOrderId], r.[CycleLength], r.[CyclePeriodId], r.[StartDateUtc], oi.[AttributeDescription]," +
                " (SELECT COUNT(*) FROM [RecurringPaymentHistory] h WHERE h.[RecurringPaymentId] = r.[Id]) AS [Payments]" +
                " FROM [RecurringPayment] r JOIN [OrderItem] oi ON oi.[OrderId] = r.[InitialOrderId] WHERE r.[IsActive] = 1 AND r.[Deleted] = 0");
        }

        #endregion

        #region Helpers

        private static SqlConnection Open()
        {
            var connection = new SqlConnection(DataConnection.SystemSqlConnection);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// args are pairs of parameter name and value (null is sent as NULL, a SqlParameter as is).
        /// </summary>
        private static SqlCommand Command(SqlConnection connection, string sql, params object[] args)
        {
            var command = new SqlCommand(sql, connection);
            for (var i = 0; i < args.Length; i += 2)
            {
                if (args[i + 1] is SqlParameter)
                    command.Parameters.Add((SqlParameter)args[i + 1]);
                else
                    command.Parameters.AddWithValue((string)args[i], args[i + 1] ?? DBNull.Value);
            }
            return command;
        }

        private static object[] LiveDataArgs(Guid controlSystemId, Guid functionBlockId, short fbAddress, byte conId, short connectionId, short property, short modus, params object[] more)
        {
            return new object[] { "@cs", controlSystemId, "@fb", functionBlockId, "@fba", fbAddress, "@con", conId, "@conn", connectionId, "@prop", property, "@modus", modus }.Concat(more).ToArray();
        }

        private static int Execute(SqlConnection connection, string sql, params object[] args)
        {
            using (var command = Command(connection, sql, args))
                return command.ExecuteNonQuery();
        }

        private static int Execute(string sql, params object[] args)
        {
            using (var connection = Open())
                return Execute(connection, sql, args);
        }

        private static object Scalar(SqlConnection connection, string sql, params object[] args)
        {
            using (var command = Command(connection, sql, args))
            {
                var value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        private static object Scalar(string sql, params object[] args)
        {
            using (var connection = Open())
                return Scalar(connection, sql, args);
        }

        /// <summary>
        /// Reads each row into a new T, setting the properties named like the columns.
        /// </summary>
        private static List<T> Read<T>(SqlConnection connection, string sql, params object[] args) where T : new()
        {
            var result = new List<T>();
            using (var command = Command(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new T();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        var property = typeof(T).GetProperty(reader.GetName(i));
                        if (property != null && property.CanWrite && !reader.IsDBNull(i))
                            property.SetValue(item, reader.GetValue(i), null);
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        #endregion
    }
}
