/*
 * Carries session data and a writable ContainerSize, which stays zero until someone sets it.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class ContainerSizeRequestedEventArgs : NetworkClientEventArgs {
		public int ContainerSize { get; set; }

		public ContainerSizeRequestedEventArgs(SessionData sessionData) : base(sessionData) { }
	}
}
