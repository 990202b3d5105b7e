/*
 * Surface that a controller or view subscribes to, with events for charset problems, container
 * sizes, extended indexes, screen requests, status, logon, commands, remembered logins, policies,
 * variable replacement, file downloads, shell links, saving config, binary files and archive
 * requests. Most of these events have their own EventArgs type; RequestScreenEvent handlers answer
 * through the Action of RequestScreenEventArgs. RunTerminalServerSession is the only method and
 * takes the session's SessionData.
 */
using System;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient {
	public interface INetworkClientAdapter {
		event EventHandler<InvalidCharSetEventArgs> InvalidCharSetEvent;

		event EventHandler<ContainerSizeRequestedEventArgs> ContainerSizeRequestedEvent;

		event EventHandler<ExtendedIndexRequestedEventArgs> ExtendedIndexRequestedEvent;

		event EventHandler<RequestScreenEventArgs> RequestScreenEvent;

		event EventHandler<NetworkClientEventArgs> ShowStatusEvent;

		event EventHandler<NetworkClientEventArgs> LoggedOn;

		event EventHandler<NetworkClientEventArgs> ExecuteCommand;

		event EventHandler<NetworkClientEventArgs> ClearRememberedLogin;

		event EventHandler<NetworkClientEventArgs> PolicyReceived;

		event EventHandler<ReplaceVarsEventArgs> ReplaceVars;

		event EventHandler<NetworkClientEventArgs> FileDownloadStarted;

		event EventHandler<NetworkClientEventArgs> FileDownloadRecordReceived;

		event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted;

		event EventHandler<CreateShellLinkEventArgs> CreateShellLink;

		event EventHandler<NetworkClientEventArgs> SaveConfig;

		event EventHandler<BinaryFileLoadedEventArgs> BinaryFileLoaded;

		event EventHandler<BinaryFileRequestedEventArgs> BinaryFileRequested;

		event EventHandler<ArchiveRequestEventArgs> ArchiveRequest;

		void RunTerminalServerSession(SessionData sessionData);
	}
}
