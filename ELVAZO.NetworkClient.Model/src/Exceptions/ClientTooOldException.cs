/*
 * Builds a fixed German message that names the minimum version the server requires, with no inner
 * exception.
 */
using System;

namespace ELVAZO.NetworkClient.Exceptions {
	[Serializable]
	public class ClientTooOldException : NetworkClientException {
		public ClientTooOldException(Version requiredVersion)
			: base(String.Format("Der Client ist zu alt, der Server verlangt mindestens die Version {0}.", requiredVersion), null) { }
	}
}
