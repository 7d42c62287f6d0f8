/*
 * WCF security contract exposing one parameterless DoWork operation.
 */
using System.ServiceModel;

namespace Lorralor.Core.Services.Security
{
	[ServiceContract()]
	public interface ISecurityService
	{
		[OperationContract()]
		void DoWork();
	}
}
