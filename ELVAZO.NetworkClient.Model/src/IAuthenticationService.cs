/*
 * WCF contract whose CheckToken can also be called as an HTTP GET. It binds user and token from
 * the query string and returns a raw Message.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using ELVAZO.NetworkClient.Model;
using System.ServiceModel.Channels;

namespace ELVAZO.NetworkClient {
	[ServiceContract]
	public interface IAuthenticationService {
		[OperationContract]
		void Ping();

		[OperationContract]
		[WebGet(UriTemplate = "CheckToken?user={user}&token={token}")]
		Message CheckToken(string user, string token);
	}
}
