using System;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;

namespace ELVAZO.NetworkClient {
	public interface INetworkClientView {
		/// <summary>
		/// Legt die Pagesession an
		/// </summary>
		void Init(SessionData sessionData);

		/// <summary>
		/// Löscht die Pagesession
		/// </summary>
		void Uninit();

		/// <summary>
		/// Fordert die View auf, die Benutzerkennung, das Password
		/// und den Benutzermodus zurückzugeben
		/// </summary>
		ScreenAction RequestLoginData(LoginInformation loginInformation, SessionData sessionData);

		/// <summary>
		/// Blendet die Loginmaske aus
		/// </summary>
		void HideLogin(SessionData sessionData);

		/// <summary>
		/// Baut den Screen in die View
		/// </summary>
		int BuildScreenAndCalcContainerSize(SessionData sessionData);

		/// <summary>
		/// Fordert die View auf, die nächste Bildschirm-Aktion zu bestimmen
		/// </summary>
		ScreenAction RequestScreen(SessionData sessionData);

		ScreenAction ShowDialog(SessionData sessionData, ScreenDialog screenDialog);

		void ShowStatus(SessionData sessionData);

		void DisplayError(SessionData sessionData, String message);
	}
}
