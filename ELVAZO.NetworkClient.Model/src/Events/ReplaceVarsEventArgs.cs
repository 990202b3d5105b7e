/*
 * Carries session data plus four writable properties: source and target strings, and the current
 * screen and record, all unset after construction.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class ReplaceVarsEventArgs : NetworkClientEventArgs {
		public string SourceString { get; set; }
		public string TargetString { get; set; }
		public ScreenStructure CurrentScreen { get; set; }
		public ScreenRecord CurrentRecord { get; set; }

		public ReplaceVarsEventArgs(SessionData sessionData) : base(sessionData) { }
	}
}
