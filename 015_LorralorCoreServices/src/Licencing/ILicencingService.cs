using System.ServiceModel;

namespace Lorralor.Core.Services.Licencing
{
	/// <summary>
	/// define your methods which could be exposed as WCF/REST.
	/// </summary>
	[ServiceContract()]
	public interface ILicencingService
	{
		/// <summary>
		/// Check Registration attribute
		/// </summary>
		/// <param name="project">Project name.</param>
		/// <param name="user">User name.</param>
		/// <param name="password">Password if any.</param>
		/// <param name="key">Licence key. </param>
		[OperationContract()]
		bool CheckRegistration(string project, string user, string password, string key);

		/// <summary>
		/// An overload of CheckRegistration; WCF needs a distinct operation Name for each overload.
		/// </summary>
		[OperationContract(Name = "CheckRegistrationByKey")]
		bool CheckRegistration(string project, string key);
	}
}
