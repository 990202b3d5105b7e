using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class InvalidCharSetEventArgs : NetworkClientEventArgs {
		/// <summary>
		/// Je Zeichencode: true, wenn der Server das Zeichen unterstützt.
		/// </summary>
		public bool[] InvalidChars { get; private set; }

		public InvalidCharSetEventArgs(bool[] invalidChars, SessionData sessionData) : base(sessionData) { InvalidChars=invalidChars; }
	}
}
