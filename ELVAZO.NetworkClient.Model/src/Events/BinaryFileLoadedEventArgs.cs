/*
 * Carries a file name and session data, both set in the constructor and read-only outside the
 * class.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class BinaryFileLoadedEventArgs : NetworkClientEventArgs {
		public string FileName { get; private set; }

		public BinaryFileLoadedEventArgs(string fileName, SessionData sessionData) : base(sessionData) { FileName=fileName; }
	}
}
