/*
 * Pairs a FileDownloadParameter with session data; both come from the constructor, whose argument
 * order puts the parameter before the session data.
 */
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Events {
	public class FileDownloadCompletedEventArgs : NetworkClientEventArgs {
		public FileDownloadParameter FileDownloadParameter { get; private set; }

		public FileDownloadCompletedEventArgs(FileDownloadParameter fileDownloadParameter, SessionData sessionData) : base(sessionData) { FileDownloadParameter=fileDownloadParameter; }
	}
}
