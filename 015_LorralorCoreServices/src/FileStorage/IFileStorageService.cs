/*
 * WCF file storage contract exposing one parameterless DoWork operation.
 */
using System.ServiceModel;

namespace Lorralor.Core.Services.FileStorage
{
	[ServiceContract()]
	public interface IFileStorageService
	{
		[OperationContract()]
		void DoWork();
	}
}
