-- Creates the tables, the view and the procedure of the portal database (catalog System) that the
-- entities of Lorralor.Assemble.Model.Database (Database/DatabaseModel.*) and SystemReader use.
-- Run it once on an empty catalog: sqlcmd -S SERVER -d System -i System.sql

CREATE TABLE dbo.[ActionLog] (
    [ActionLogID] bigint IDENTITY(1,1) NOT NULL,
    [TimeStamp] datetime NOT NULL,
    [ActionType] smallint NOT NULL,
    [Description] nvarchar(max) NOT NULL,
    [UserID] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_ActionLog] PRIMARY KEY ([ActionLogID])
);

CREATE TABLE dbo.[ContactData] (
    [ContactDataID] uniqueidentifier NOT NULL,
    [Street] nvarchar(max) NULL,
    [PostalCode] nvarchar(max) NULL,
    [City] nvarchar(max) NULL,
    [Country] nvarchar(max) NULL,
    [Phone] nvarchar(max) NULL,
    [Email] nvarchar(max) NULL,
    [Homepage] nvarchar(max) NULL,
    [Longitude] float NULL,
    [Latitude] float NULL,
    CONSTRAINT [PK_ContactData] PRIMARY KEY ([ContactDataID])
);

CREATE TABLE dbo.[ContactPerson] (
    [ContactPersonID] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [ContactDataID] uniqueidentifier NOT NULL,
    [CustomerID] uniqueidentifier NULL,
    CONSTRAINT [PK_ContactPerson] PRIMARY KEY ([ContactPersonID])
);

CREATE TABLE dbo.[ControlSystem] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [IsActive] bit NOT NULL,
    [SchemaChanged] datetime NULL,
    [SchemaLoaded] datetime NULL,
    [VisualizationOnline] datetime NULL,
    [VisualizationTimeout] smallint NULL,
    [AssembleID] uniqueidentifier NULL,
    [MaxMessageCount] int NULL,
    [MaxMessageMonth] int NULL,
    [MaxStatisticMonth] int NULL,
    [MinMessageHour] int NULL,
    [MaxMessageTraceCount] int NULL,
    [LastConnectedIP] nvarchar(max) NULL,
    [StatisticMode] tinyint NOT NULL,
    [LastConnectedMFVersion] nvarchar(max) NULL,
    [TimeZone] nvarchar(max) NOT NULL,
    [ExpireDate] datetime NULL,
    [SchemaVersion] int NULL,
    [ExportStatus] tinyint NOT NULL,
    [MacAddress] nvarchar(max) NULL,
    [LanIP] nvarchar(max) NULL,
    [Subnet] nvarchar(max) NULL,
    [Gateway] nvarchar(max) NULL,
    [IsOnline] bit NOT NULL,
    [ConnectedMacAddress] nvarchar(max) NULL,
    [UseLower28Communication] bit NOT NULL,
    [Points] int NOT NULL,
    [ControllerID] nvarchar(max) NULL,
    [CustomStatus] int NOT NULL,
    [Configuration] varbinary(max) NULL,
    [ExportStatistic] bit NOT NULL,
    [DataPoints] int NULL,
    [ContactDataID] uniqueidentifier NULL,
    [CustomerID] uniqueidentifier NULL,
    [TrackMinutesOnline] datetime NULL,
    CONSTRAINT [PK_ControlSystem] PRIMARY KEY ([ControlSystemID])
);

CREATE TABLE dbo.[ControlSystemData] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [SchemaRss] varbinary(max) NOT NULL,
    [Schema] varbinary(max) NOT NULL,
    [SchemaMf] varbinary(max) NOT NULL,
    CONSTRAINT [PK_ControlSystemData] PRIMARY KEY ([ControlSystemID])
);

CREATE TABLE dbo.[ControlSystemTask] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [Task] tinyint NOT NULL,
    [FileID] uniqueidentifier NULL,
    CONSTRAINT [PK_ControlSystemTask] PRIMARY KEY ([ControlSystemID])
);

CREATE TABLE dbo.[ControlSystemToTemplate] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [TemplateID] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_ControlSystemToTemplate] PRIMARY KEY ([ControlSystemID], [TemplateID])
);

CREATE TABLE dbo.[CustomDesign] (
    [Url] nvarchar(256) NOT NULL,
    [Version] nvarchar(max) NOT NULL,
    [Hash] nvarchar(max) NOT NULL,
    [ApplicationName] nvarchar(max) NOT NULL,
    [FavIcon] nvarchar(max) NOT NULL,
    [LoginImage] nvarchar(max) NOT NULL,
    [MainColor] nvarchar(max) NOT NULL,
    [MainColor2] nvarchar(max) NOT NULL,
    [HoverLinkColor] nvarchar(max) NOT NULL,
    [Logo] nvarchar(max) NOT NULL,
    [HeaderColor] nvarchar(max) NOT NULL,
    [HeaderHoverColor] nvarchar(max) NOT NULL,
    [ButtonHoverColor] nvarchar(max) NOT NULL,
    [GridHoverColor] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_CustomDesign] PRIMARY KEY ([Url])
);

CREATE TABLE dbo.[Customer] (
    [CustomerID] uniqueidentifier NOT NULL,
    [DefaultDirectory] nvarchar(max) NULL,
    [Name] nvarchar(max) NOT NULL,
    [Type] tinyint NOT NULL,
    [Information] nvarchar(max) NULL,
    [ContactDataID] uniqueidentifier NULL,
    CONSTRAINT [PK_Customer] PRIMARY KEY ([CustomerID])
);

CREATE TABLE dbo.[FileStorage] (
    [FileStorageID] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [Type] nvarchar(max) NOT NULL,
    [Data] varbinary(max) NOT NULL,
    [CreationDate] datetime NOT NULL,
    CONSTRAINT [PK_FileStorage] PRIMARY KEY ([FileStorageID])
);

CREATE TABLE dbo.[FirmwareUpdate] (
    [FirmwareUpdateID] uniqueidentifier NOT NULL,
    [Type] tinyint NOT NULL,
    [Version] nvarchar(max) NOT NULL,
    [Info] nvarchar(max) NULL,
    [Available] bit NOT NULL,
    [Data] varbinary(max) NULL,
    CONSTRAINT [PK_FirmwareUpdate] PRIMARY KEY ([FirmwareUpdateID])
);

CREATE TABLE dbo.[Function] (
    [FunctionID] uniqueidentifier NOT NULL,
    [ParentID] uniqueidentifier NULL,
    [Name] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_Function] PRIMARY KEY ([FunctionID])
);

CREATE TABLE dbo.[FunctionBlock] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    [LastFullHistoryTimestamp] datetime NULL,
    [Name] nvarchar(max) NULL,
    CONSTRAINT [PK_FunctionBlock] PRIMARY KEY ([ControlSystemID], [FunctionBlockID])
);

CREATE TABLE dbo.[Hardware] (
    [HardwareID] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [Price] float NULL,
    [DataSheetLink] nvarchar(max) NULL,
    CONSTRAINT [PK_Hardware] PRIMARY KEY ([HardwareID])
);

CREATE TABLE dbo.[LiveData] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    [Property] smallint NOT NULL,
    [ConId] tinyint NOT NULL,
    [ConnectionId] smallint NOT NULL,
    [FBAddress] smallint NOT NULL,
    [Value] float NULL,
    [NullReason] tinyint NULL,
    [LastModified] datetime NOT NULL,
    [NewValue] float NULL,
    [SendToMF] bit NOT NULL,
    [ValueString] nvarchar(max) NULL,
    [NewValueString] nvarchar(max) NULL,
    [Modus] smallint NOT NULL,
    CONSTRAINT [PK_LiveData] PRIMARY KEY ([ControlSystemID], [FunctionBlockID], [Property], [ConId], [ConnectionId], [FBAddress], [Modus])
);

CREATE TABLE dbo.[MessageDataHistory] (
    [MessageID] int NOT NULL,
    [ReceiveDateTime] datetime NOT NULL,
    [MessageDataHistoryID] uniqueidentifier NOT NULL,
    [FBAddress] smallint NOT NULL,
    [ConId] tinyint NOT NULL,
    [ConnectionId] smallint NOT NULL,
    [StackTrace] nvarchar(max) NULL,
    [ResultType] tinyint NULL,
    [MessageText] nvarchar(max) NULL,
    [Accepted] bit NOT NULL,
    [LastModified] datetime NOT NULL,
    [IsMultiMessage] bit NOT NULL,
    [Count] int NULL,
    [LastReceiveDateTime] datetime NULL,
    [ControlSystemID] uniqueidentifier NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_MessageDataHistory] PRIMARY KEY ([MessageDataHistoryID])
);

CREATE TABLE dbo.[NetPortConfig] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    [FBAdress] smallint NOT NULL,
    [DestinationIP] nvarchar(max) NOT NULL,
    [ReceivePortName] nvarchar(max) NOT NULL,
    [SendToMf] bit NOT NULL,
    [LastModified] datetime NOT NULL,
    [DestinationPort] int NOT NULL,
    [Name] nvarchar(max) NULL,
    CONSTRAINT [PK_NetPortConfig] PRIMARY KEY ([ControlSystemID], [FunctionBlockID], [FBAdress])
);

CREATE TABLE dbo.[Offer] (
    [OfferID] uniqueidentifier NOT NULL,
    [Date] datetime NOT NULL,
    [UserID] uniqueidentifier NOT NULL,
    [TemplateID] uniqueidentifier NOT NULL,
    [ControlSystemName] nvarchar(max) NOT NULL,
    [AdditionalInfo] nvarchar(max) NULL,
    [State] tinyint NOT NULL,
    [EditorUserID] uniqueidentifier NULL,
    CONSTRAINT [PK_Offer] PRIMARY KEY ([OfferID])
);

CREATE TABLE dbo.[Overview] (
    [OverviewID] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [IsActive] bit NOT NULL,
    [SchemaLoaded] datetime NULL,
    [SchemaVersion] int NULL,
    [SchemaRSS] varbinary(max) NULL,
    [Schema] varbinary(max) NULL,
    [SchemaChanged] datetime NULL,
    CONSTRAINT [PK_Overview] PRIMARY KEY ([OverviewID])
);

CREATE TABLE dbo.[OverviewConfig] (
    [OverviewID] uniqueidentifier NOT NULL,
    [ControlSystemID] uniqueidentifier NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    [FBAddress] smallint NOT NULL,
    [Active] bit NOT NULL,
    [SendToMF] bit NOT NULL,
    CONSTRAINT [PK_OverviewConfig] PRIMARY KEY ([OverviewID], [ControlSystemID], [FunctionBlockID], [FBAddress])
);

CREATE TABLE dbo.[PortMessage] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    [FBAddress] smallint NOT NULL,
    [DefaultMessageText] nvarchar(max) NULL,
    [Subject] nvarchar(max) NULL,
    CONSTRAINT [PK_PortMessage] PRIMARY KEY ([ControlSystemID], [FunctionBlockID], [FBAddress])
);

CREATE TABLE dbo.[RemoteDataConfig] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    [FBAdress] smallint NOT NULL,
    [ConnectionString] nvarchar(max) NULL,
    [Script] nvarchar(max) NULL,
    [ParameterCount] smallint NOT NULL,
    [LastExecution] datetime NULL,
    [Type] tinyint NOT NULL,
    CONSTRAINT [PK_RemoteDataConfig] PRIMARY KEY ([ControlSystemID], [FunctionBlockID], [FBAdress])
);

CREATE TABLE dbo.[StatisticConfig] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    [FBAddress] smallint NOT NULL,
    [ConId] tinyint NOT NULL,
    [HistoryInterval] int NULL,
    [NewHistoryInterval] int NULL,
    [LastModified] datetime NULL,
    [SendToMf] bit NOT NULL,
    CONSTRAINT [PK_StatisticConfig] PRIMARY KEY ([ControlSystemID], [FunctionBlockID], [FBAddress], [ConId])
);

CREATE TABLE dbo.[StatisticData] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    [Timestamp] datetime NOT NULL,
    [Data] varbinary(max) NOT NULL,
    [LastChangeDate] datetime NOT NULL,
    [DataKey] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_StatisticData] PRIMARY KEY ([ControlSystemID], [FunctionBlockID], [Timestamp])
);

CREATE TABLE dbo.[StatisticExportQueue] (
    [StatisticExportQueueID] bigint IDENTITY(1,1) NOT NULL,
    [State] tinyint NOT NULL,
    [FromDate] datetime NOT NULL,
    [ToDate] datetime NOT NULL,
    [CreationDate] datetime NULL,
    [FileStorageID] uniqueidentifier NULL,
    [ConfigUserID] uniqueidentifier NULL,
    [ConfigCSID] uniqueidentifier NULL,
    [ConfigName] nvarchar(max) NULL,
    [ScheduleType] smallint NOT NULL,
    [SendDays] smallint NOT NULL,
    [SendTime] datetime NOT NULL,
    [ReceiverMails] nvarchar(max) NOT NULL,
    [EmailSubject] nvarchar(max) NOT NULL,
    [ControlSystemID] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_StatisticExportQueue] PRIMARY KEY ([StatisticExportQueueID])
);

CREATE TABLE dbo.[StatisticUserViews] (
    [UserID] uniqueidentifier NOT NULL,
    [ControlSystemID] uniqueidentifier NOT NULL,
    [ChartID] smallint NOT NULL,
    [FromDate] datetime NOT NULL,
    [ToDate] datetime NOT NULL,
    [Connectors] varbinary(max) NULL,
    [Name] nvarchar(256) NOT NULL,
    CONSTRAINT [PK_StatisticUserViews] PRIMARY KEY ([UserID], [ControlSystemID], [Name])
);

CREATE TABLE dbo.[StatusMessage] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [UserID] uniqueidentifier NOT NULL,
    [TimeStamp] datetime NOT NULL,
    [Message] nvarchar(max) NULL,
    CONSTRAINT [PK_StatusMessage] PRIMARY KEY ([ControlSystemID])
);

CREATE TABLE dbo.[SystemInfo] (
    [LicenseKey] nvarchar(max) NULL,
    [UseCount] int NOT NULL,
    [LimitID] nvarchar(max) NULL,
    [ExtensionCode] nvarchar(max) NULL,
    [Points] varbinary(max) NULL,
    CONSTRAINT [PK_SystemInfo] PRIMARY KEY ([UseCount])
);

CREATE TABLE dbo.[Template] (
    [TemplateID] uniqueidentifier NOT NULL,
    [Name] nvarchar(256) NOT NULL,
    [LastChange] datetime NOT NULL,
    [LastChangeUser] uniqueidentifier NOT NULL,
    [Description] nvarchar(max) NULL,
    [DescriptionImage] nvarchar(max) NULL,
    CONSTRAINT [PK_Template] PRIMARY KEY ([TemplateID], [Name])
);

CREATE TABLE dbo.[TemplateFile] (
    [TemplateFileID] uniqueidentifier NOT NULL,
    [TemplateID] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    [Type] tinyint NOT NULL,
    [Data] varbinary(max) NOT NULL,
    CONSTRAINT [PK_TemplateFile] PRIMARY KEY ([TemplateFileID])
);

CREATE TABLE dbo.[TemplateFunction] (
    [TemplateID] uniqueidentifier NOT NULL,
    [CategoryID] uniqueidentifier NOT NULL,
    [Count] tinyint NOT NULL,
    CONSTRAINT [PK_TemplateFunction] PRIMARY KEY ([TemplateID], [CategoryID])
);

CREATE TABLE dbo.[TemplateHardware] (
    [TemplateID] uniqueidentifier NOT NULL,
    [HardwareID] uniqueidentifier NOT NULL,
    [Count] tinyint NOT NULL,
    CONSTRAINT [PK_TemplateHardware] PRIMARY KEY ([TemplateID], [HardwareID])
);

CREATE TABLE dbo.[Traffic] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [Month] tinyint NOT NULL,
    [StatisticIn] float NOT NULL,
    [StatisticOut] float NOT NULL,
    [ConfigIn] float NOT NULL,
    [ConfigOut] float NOT NULL,
    [VisualizationIn] float NOT NULL,
    [VisualizationOut] float NOT NULL,
    [MessageIn] float NOT NULL,
    [MessageOut] float NOT NULL,
    [OtherIn] float NOT NULL,
    [OtherOut] float NOT NULL,
    CONSTRAINT [PK_Traffic] PRIMARY KEY ([ControlSystemID], [Month])
);

CREATE TABLE dbo.[UnknownSystem] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [IP] nvarchar(max) NOT NULL,
    [Name] nvarchar(max) NULL,
    [TakeOffline] bit NOT NULL,
    CONSTRAINT [PK_UnknownSystem] PRIMARY KEY ([ControlSystemID])
);

CREATE TABLE dbo.[User] (
    [UserID] uniqueidentifier NOT NULL,
    [AssembleID] uniqueidentifier NULL,
    [Username] nvarchar(max) NOT NULL,
    [Password] nvarchar(max) NOT NULL,
    [IsActive] bit NOT NULL,
    [Email] nvarchar(max) NOT NULL,
    [ParentUserID] uniqueidentifier NULL,
    [UserTypeID] int NOT NULL,
    [Firstname] nvarchar(max) NULL,
    [Lastname] nvarchar(max) NULL,
    [Phone] nvarchar(max) NULL,
    [Mobile] nvarchar(max) NULL,
    [RoleID] int NOT NULL,
    [Company] nvarchar(max) NULL,
    [WrongLoginCount] tinyint NOT NULL,
    [AllowUpload] bit NOT NULL,
    [OverviewID] uniqueidentifier NULL,
    [OverviewTabs] nvarchar(max) NULL,
    [OverviewSeeAll] bit NULL,
    [Language] tinyint NOT NULL,
    [ImageID] uniqueidentifier NULL,
    [CustomerID] uniqueidentifier NULL,
    CONSTRAINT [PK_User] PRIMARY KEY ([UserID])
);

CREATE TABLE dbo.[UserToMessageData] (
    [UserID] uniqueidentifier NOT NULL,
    [ControlSystemID] uniqueidentifier NOT NULL,
    [ResultType] tinyint NOT NULL,
    [MessageID] int NOT NULL,
    [FunctionBlockID] uniqueidentifier NOT NULL,
    [FBAddress] smallint NOT NULL,
    [SendSms] bit NOT NULL,
    [SendEmail] bit NOT NULL,
    CONSTRAINT [PK_UserToMessageData] PRIMARY KEY ([UserID], [ControlSystemID], [ResultType], [MessageID], [FunctionBlockID], [FBAddress])
);

CREATE TABLE dbo.[VisualizationBlocks] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [VisualizationBlockID] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_VisualizationBlocks] PRIMARY KEY ([ControlSystemID], [VisualizationBlockID])
);

CREATE TABLE dbo.[ControlSystemToUser] (
    [ControlSystemID] uniqueidentifier NOT NULL,
    [UserID] uniqueidentifier NOT NULL,
    [VisualizationBlocks] nvarchar(max) NULL,
    [SeeAll] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_ControlSystemToUser] PRIMARY KEY ([ControlSystemID], [UserID])
);

ALTER TABLE dbo.[ContactPerson] ADD CONSTRAINT [FK_ContactPerson_ContactData] FOREIGN KEY ([ContactDataID]) REFERENCES dbo.[ContactData] ([ContactDataID]);
ALTER TABLE dbo.[ContactPerson] ADD CONSTRAINT [FK_ContactPerson_Customer] FOREIGN KEY ([CustomerID]) REFERENCES dbo.[Customer] ([CustomerID]);
ALTER TABLE dbo.[ControlSystem] ADD CONSTRAINT [FK_ControlSystem_ContactData] FOREIGN KEY ([ContactDataID]) REFERENCES dbo.[ContactData] ([ContactDataID]);
ALTER TABLE dbo.[ControlSystem] ADD CONSTRAINT [FK_ControlSystem_Customer] FOREIGN KEY ([CustomerID]) REFERENCES dbo.[Customer] ([CustomerID]);
ALTER TABLE dbo.[Customer] ADD CONSTRAINT [FK_Customer_Customer] FOREIGN KEY ([ContactDataID]) REFERENCES dbo.[ContactData] ([ContactDataID]);
ALTER TABLE dbo.[User] ADD CONSTRAINT [FK_User_Customer] FOREIGN KEY ([CustomerID]) REFERENCES dbo.[Customer] ([CustomerID]);
ALTER TABLE dbo.[ControlSystemToUser] ADD CONSTRAINT [FK_ControlSystemToUser_ControlSystem] FOREIGN KEY ([ControlSystemID]) REFERENCES dbo.[ControlSystem] ([ControlSystemID]);
ALTER TABLE dbo.[ControlSystemToUser] ADD CONSTRAINT [FK_ControlSystemToUser_User] FOREIGN KEY ([UserID]) REFERENCES dbo.[User] ([UserID]);
ALTER TABLE dbo.[ControlSystemData] ADD CONSTRAINT [FK_ControlSystemData_ControlSystem] FOREIGN KEY ([ControlSystemID]) REFERENCES dbo.[ControlSystem] ([ControlSystemID]);
ALTER TABLE dbo.[FunctionBlock] ADD CONSTRAINT [FK_FunctionBlock_ControlSystem] FOREIGN KEY ([ControlSystemID]) REFERENCES dbo.[ControlSystem] ([ControlSystemID]);
ALTER TABLE dbo.[StatisticExportQueue] ADD CONSTRAINT [FK_StatisticExportQueue_ControlSystem] FOREIGN KEY ([ControlSystemID]) REFERENCES dbo.[ControlSystem] ([ControlSystemID]);
ALTER TABLE dbo.[StatisticUserViews] ADD CONSTRAINT [FK_StatisticUserViews_ControlSystem1] FOREIGN KEY ([ControlSystemID]) REFERENCES dbo.[ControlSystem] ([ControlSystemID]);
ALTER TABLE dbo.[Traffic] ADD CONSTRAINT [FK_Traffic_ControlSystem] FOREIGN KEY ([ControlSystemID]) REFERENCES dbo.[ControlSystem] ([ControlSystemID]);
ALTER TABLE dbo.[VisualizationBlocks] ADD CONSTRAINT [FK_VisualizationBlocks_ControlSystem] FOREIGN KEY ([ControlSystemID]) REFERENCES dbo.[ControlSystem] ([ControlSystemID]);
ALTER TABLE dbo.[LiveData] ADD CONSTRAINT [FK_LiveData_FunctionBlock] FOREIGN KEY ([ControlSystemID], [FunctionBlockID]) REFERENCES dbo.[FunctionBlock] ([ControlSystemID], [FunctionBlockID]);
ALTER TABLE dbo.[PortMessage] ADD CONSTRAINT [FK_MessageData_FunctionBlock] FOREIGN KEY ([ControlSystemID], [FunctionBlockID]) REFERENCES dbo.[FunctionBlock] ([ControlSystemID], [FunctionBlockID]);
ALTER TABLE dbo.[MessageDataHistory] ADD CONSTRAINT [FK_MessageDataHistory_FunctionBlock] FOREIGN KEY ([ControlSystemID], [FunctionBlockID]) REFERENCES dbo.[FunctionBlock] ([ControlSystemID], [FunctionBlockID]);
ALTER TABLE dbo.[NetPortConfig] ADD CONSTRAINT [FK_NetPortConfig_FunctionBlock] FOREIGN KEY ([ControlSystemID], [FunctionBlockID]) REFERENCES dbo.[FunctionBlock] ([ControlSystemID], [FunctionBlockID]);
ALTER TABLE dbo.[StatisticConfig] ADD CONSTRAINT [FK_StatisticConfig_FunctionBlock] FOREIGN KEY ([ControlSystemID], [FunctionBlockID]) REFERENCES dbo.[FunctionBlock] ([ControlSystemID], [FunctionBlockID]);
ALTER TABLE dbo.[StatisticData] ADD CONSTRAINT [FK_StatisticData_FunctionBlock] FOREIGN KEY ([ControlSystemID], [FunctionBlockID]) REFERENCES dbo.[FunctionBlock] ([ControlSystemID], [FunctionBlockID]);
ALTER TABLE dbo.[StatisticUserViews] ADD CONSTRAINT [FK_StatisticUserViews_User1] FOREIGN KEY ([UserID]) REFERENCES dbo.[User] ([UserID]);
ALTER TABLE dbo.[UserToMessageData] ADD CONSTRAINT [FK_UserToMessageData_User] FOREIGN KEY ([UserID]) REFERENCES dbo.[User] ([UserID]);
GO

-- Remote ports of every system with the names of their block and system.
CREATE VIEW dbo.[XNetPortConfigs] AS
SELECT n.[ControlSystemID], n.[FunctionBlockID], n.[FBAdress], n.[DestinationIP], n.[ReceivePortName], n.[SendToMf], n.[LastModified],
       n.[DestinationPort], n.[Name], f.[Name] AS [FunctionBlockName], c.[Name] AS [ControlSystemName]
FROM dbo.[NetPortConfig] n
JOIN dbo.[FunctionBlock] f ON f.[ControlSystemID] = n.[ControlSystemID] AND f.[FunctionBlockID] = n.[FunctionBlockID]
JOIN dbo.[ControlSystem] c ON c.[ControlSystemID] = n.[ControlSystemID];
GO

-- Entities.UpdateOnlineDate: stamps the time a visualization was last seen and returns the system.
CREATE PROCEDURE dbo.[UpdateOnlineDate] @CurrentDate datetime, @ControlSystemId uniqueidentifier AS
BEGIN
    UPDATE dbo.[ControlSystem] SET [VisualizationOnline] = @CurrentDate WHERE [ControlSystemID] = @ControlSystemId;
    SELECT * FROM dbo.[ControlSystem] WHERE [ControlSystemID] = @ControlSystemId;
END
GO
