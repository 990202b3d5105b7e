/*
 * Pairs an ArchiveRequest with the base class's session data; both are set in the constructor and
 * read-only outside.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class ArchiveRequestEventArgs : NetworkClientEventArgs {
		public ArchiveRequest ArchiveRequest { get; private set; }

		public ArchiveRequestEventArgs(SessionData sessionData, ArchiveRequest archiveRequest) : base(sessionData) { ArchiveRequest=archiveRequest; }
	}
}
