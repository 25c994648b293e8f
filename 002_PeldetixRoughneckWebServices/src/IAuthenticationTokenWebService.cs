/*
 * Contract for getting an authentication token from an application key, username and password
 * hash, and for invalidating one; both calls may fault with ServerError.
 */
using System.ServiceModel;

namespace Peldetix.Roughneck.WebServices
{
		[ServiceContract]
		public interface IAuthenticationTokenWebService
		{
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				string GetAuthenticationToken(string applicationKey, string username, string passwordHash);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				void InvalidateAuthenticationToken(string authenticationToken);
		}
}
