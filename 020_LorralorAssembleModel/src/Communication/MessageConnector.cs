/*
 * Implements `IMsgMfc` by passing trace messages on to the static `MsgMfc`.
 */
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication
{
	public class MessageConnector : IMsgMfc
	{
		public void SendTraceMessage(object sender, string strInfo)
		{
			MsgMfc.SendTraceMessage(sender, strInfo);
		}
	}
}
