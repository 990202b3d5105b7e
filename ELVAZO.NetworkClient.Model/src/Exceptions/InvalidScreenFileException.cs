/*
 * Wraps a caller-supplied message in a NetworkClientException with no inner exception.
 */
using System;

namespace ELVAZO.NetworkClient.Exceptions {
	[Serializable]
	public class InvalidScreenFileException : NetworkClientException {
		public InvalidScreenFileException(string message) : base(message, null) { }
	}
}
