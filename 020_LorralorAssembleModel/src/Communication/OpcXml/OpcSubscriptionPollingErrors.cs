/*
 * Reasons passed to SubscriptionPollingErrorEventHandler, implicitly numbered from Exited as 0 to
 * ServerState as 4.
 */
namespace Lorralor.Assemble.Model.Communication.OpcXml
{
	public enum OpcSubscriptionPollingErrors
	{
		Exited,
		Exception,
		HandleLost,
		OpcError,
		ServerState,
	}
}
