/*
 * Lets a host create, update and destroy a session for a SessionData; creation returns an IntPtr.
 */
using System;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient {
	public interface IBrowserHost {
		IntPtr CreateSession(SessionData sessionData);
		void UpdateSession(SessionData sessionData);
		void DestroySession(SessionData sessionData);
	}
}
