/*
 * WCF service contract offering a parameterless Ping, a Boolean integrated-security check and a
 * token request, where the last two take the same AuthenticationClaims.
 */
using ELVAZO.NetworkClient.Model;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace ELVAZO.NetworkClient {
	[ServiceContract]
	public interface IAuthenticationProvider {

		[OperationContract]
		void Ping();

		[OperationContract]
		bool CheckIntegratedSecurity(AuthenticationClaims authenticationClaims);

		[OperationContract]
		GetTokenResult GetToken(AuthenticationClaims authenticationClaims);
	}
}
