/*
 * Reports a failed login; the one-argument constructor forwards to the two-argument one with a
 * null inner exception.
 */
using System;

namespace ELVAZO.NetworkClient.Exceptions {
	[Serializable]
	public class LoginFailedException : NetworkClientException {
		public LoginFailedException(string message) : this(message, null) { }

		public LoginFailedException(string message, Exception innerException) : base(message, innerException) { }
	}
}
