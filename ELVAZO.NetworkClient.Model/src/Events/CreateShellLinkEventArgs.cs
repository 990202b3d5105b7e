/*
 * Carries session data and a writable FileName, which stays null unless set after construction.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class CreateShellLinkEventArgs : NetworkClientEventArgs {
		public string FileName { get; set; }

		public CreateShellLinkEventArgs(SessionData sessionData) : base(sessionData) { }
	}
}
