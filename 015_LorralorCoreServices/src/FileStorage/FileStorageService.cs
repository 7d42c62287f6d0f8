/*
 * File storage service whose constructor and DoWork do nothing.
 */
using Lorralor.Core.Services.FileStorage;

namespace Lorralor.Core.Services.FileStorage
{
    public class FileStorageService : IFileStorageService
    {
        public FileStorageService()
        {
        }

	public void DoWork()
	{
	}
    }
}
