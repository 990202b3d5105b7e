/*
 * Serializable base for these client exceptions; the protected constructor rebuilds an instance
 * from SerializationInfo during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace ELVAZO.NetworkClient.Exceptions {
	[Serializable]
	public class NetworkClientException : Exception {
		public NetworkClientException(string message, Exception innerException) : base(message, innerException) { }

		protected NetworkClientException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
