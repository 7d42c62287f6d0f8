/*
 * Implements ISecurityService with an empty constructor and an empty DoWork.
 */
namespace Lorralor.Core.Services.Security
{
	public class SecurityService: ISecurityService
	{
		public SecurityService()
		{ 
		}

		#region ISecurityService Members

		public void DoWork()
		{
		}

		#endregion
	}
}
