/*
 * Base event data that stores the SessionData given to the constructor; subclasses pass it on
 * through base(sessionData).
 */
using System;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class NetworkClientEventArgs : EventArgs {
		public SessionData SessionData { get; private set; }

		public NetworkClientEventArgs(SessionData sessionData) { SessionData=sessionData; }
	}
}
