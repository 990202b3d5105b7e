/*
 * Links an INetworkClientAdapter to an INetworkClientView through settable properties and raises
 * events around closing, logon, cancelled login, sending fields and painting the screen. Programs
 * are started from a command line, or by name with a ProgramStartType, a byte and an optional
 * fixIndex string, and each call returns a string.
 */
using System;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient {
	public interface INetworkClientController {
		INetworkClientAdapter Adapter { get; set; }

		INetworkClientView View { get; set; }

		event EventHandler<NetworkClientEventArgs> Closing;

		event EventHandler<NetworkClientEventArgs> LoggedOn;

		event EventHandler<NetworkClientEventArgs> LoginCanceled;

		event EventHandler<NetworkClientEventArgs> BeforeSendingFields;

		event EventHandler<NetworkClientEventArgs> BeforePaintingScreen;

		String StartProgram(String commandLine);

		String StartProgramParm(String pgmName, ProgramStartType startType, Byte fstFkt);

		String StartProgramParm(String pgmName, ProgramStartType startType, Byte fstFkt, String fixIndex);
	}
}
