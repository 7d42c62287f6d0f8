/*
 * Callback receiving the subscription manager, a polling error reason, and the port and error
 * details as untyped objects.
 */
namespace Lorralor.Assemble.Model.Communication.OpcXml
{
	public delegate void SubscriptionPollingErrorEventHandler(OpcXmlSubscriptionMgr opcSubM,
															  OpcSubscriptionPollingErrors reason,
															  object port,
															  object errorInfo);
}
