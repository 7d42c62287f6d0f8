namespace Lorralor.Assemble.Model.Communication;

/// <summary>
/// The values are the wire codes, so the numbering is fixed; requests are mostly paired with the
/// data reply that follows.
/// </summary>
public enum MessageType : byte
{
	VisualizationDataRequest = 0,
	VisualizationData = 1,
	ConfigurationDataRequest = 2,
	ConfigurationData = 3,
	ConfigurationLoaded = 4,
	StatisticData = 5,
	MessageDataRequest = 6,
	MessageData = 7,
	Schema = 8,
	SchemaLoaded = 9,
	ComVersionRequest = 10,
	ComVersionResponse = 11,
	Disconnect = 12,
	NetSnd = 13,
	NetResult = 14,
	ClearFlashData = 15,
	ClearFlashDataFinished = 16,
	ServerIPRequest = 17,
	ServerIPData = 18,
	DataReceivedOk = 19,
	DataReceivedFailed = 20,
	NotAvailable = 21,
	MultiMessageData = 22,
	NetworkConfig = 23,
	NetworkConfigRequest = 24,
	RssSchema = 25,
	RssSchemaLoaded = 26,
	RssSchemaRequest = 27,
	ChangeWDTimeout = 28,
	ChangeWDTimeoutFinished = 29,
	RemoteData = 30,
	SchemaRequest = 31,
	PointsDataRequest = 32,
	PointsData = 33,
	TimeConfig = 34,
	AppVisualizationDataRequest = 35,
	LicenseData = 36,
	ServiceData = 37
}
