/*
 * Event data for RequestScreenEvent in INetworkClientAdapter. Handlers can set Action and
 * CanRetrieveAdditionalData, and both keep their default values until a handler sets them.
 */
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;


namespace ELVAZO.NetworkClient.Events {
	public class RequestScreenEventArgs : NetworkClientEventArgs {
		private ScreenAction _action;
		public ScreenAction Action { get { return _action; } set { _action=value; } }

		private bool _canRetrieveAdditionalData;
		public bool CanRetrieveAdditionalData { get { return _canRetrieveAdditionalData; } set { _canRetrieveAdditionalData=value; } }

		public RequestScreenEventArgs(SessionData sessionData) : base(sessionData) { }
	}
}
