/*
 * Kinds of ServerError, counting up from 1, so UnauthorizedOperation is 4.
 */
namespace Peldetix.Roughneck.WebServices
{
		public enum ServerErrorType
		{
				InvalidAuthenticationToken = 1,
				InvalidCredentials,
				InvalidIdentifier,
				UnauthorizedOperation,
				Other = 999
		}
}
