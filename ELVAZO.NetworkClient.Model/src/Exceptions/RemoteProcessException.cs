/*
 * Its own exception type, derived from NetworkClientException, with no added state. The
 * parameterless and message-only constructors pass nulls on to the two-argument constructor, and
 * serialization is left entirely to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace ELVAZO.NetworkClient.Exceptions {
	[Serializable]
	public class RemoteProcessException : NetworkClientException {
		public RemoteProcessException() : this(null, null) { }

		public RemoteProcessException(string message) : this(message, null) { }

		public RemoteProcessException(string message, Exception innerException) : base(message, innerException) { }

		protected RemoteProcessException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}
	}
}
