/*
 * Carries session data and a writable ExtendedIndex string, which is null until set after
 * construction.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class ExtendedIndexRequestedEventArgs : NetworkClientEventArgs {
		public string ExtendedIndex { get; set; }

		public ExtendedIndexRequestedEventArgs(SessionData sessionData) : base(sessionData) { }
	}
}
