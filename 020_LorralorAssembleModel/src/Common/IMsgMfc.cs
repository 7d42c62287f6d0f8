/*
 * Contract for sending a trace message text together with its sender object.
 */
namespace Lorralor.Assemble.Model.Common;

public interface IMsgMfc
{
	void SendTraceMessage(object sender, string strInfo);
}
