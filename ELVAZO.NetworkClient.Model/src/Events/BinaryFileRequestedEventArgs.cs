/*
 * Carries a file name and a Convert flag, both fixed by the constructor. It also has a
 * BinaryStream that stays null until someone assigns it through its public setter.
 */
using System.IO;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class BinaryFileRequestedEventArgs : NetworkClientEventArgs {
		public string FileName { get; private set; }
		public bool Convert { get; private set; }
		public Stream BinaryStream { get; set; }

		public BinaryFileRequestedEventArgs(string fileName, bool convert, SessionData sessionData) : base(sessionData) { FileName=fileName; Convert=convert; }
	}
}
