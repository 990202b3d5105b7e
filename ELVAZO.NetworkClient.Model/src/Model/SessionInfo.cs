/*
 * Describes one client session: its ConfigClient, its login user id and password or session token,
 * a single sign-on flag, server feature flags, a hidden flag and a process id. IManager passes it
 * in when registering and removing instances and returns it when listing them or looking one up by
 * pid. The Process can only be assigned through SetProcess, and ProcessId is a separate field that
 * SetProcess leaves unchanged.
 */
using System.Diagnostics;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model {
	public class SessionInfo {
		private ConfigClient _configClient;
		public ConfigClient ConfigClient { get { return _configClient; } set { _configClient=value; } }

		private string _loginUserId;
		public string LoginUserId { get { return _loginUserId; } set { _loginUserId=value; } }

		private string _loginPassword;
		public string LoginPassword { get { return _loginPassword; } set { _loginPassword=value; } }

		private string _sessionToken;
		public string SessionToken { get { return _sessionToken; } set { _sessionToken=value; } }

		private bool _loginSingleSignOn;
		public bool LoginSingleSignOn { get { return _loginSingleSignOn; } set { _loginSingleSignOn=value; } }

		private ServerFeature _serverFeatures;
		public ServerFeature ServerFeatures { get { return _serverFeatures; } set { _serverFeatures=value; } }

		private bool _hidden;
		public bool Hidden { get { return _hidden; } set { _hidden=value; } }

		private int _pid;
		public int ProcessId { get { return _pid; } set { _pid=value; } }

		private Process _process;
		public Process Process { get { return _process; } private set { _process=value; } }

		public void SetProcess(Process process) {
			Process=process;
		}

		/// <summary>
		/// Joins the ConfigClient text and LoginUserId with a space, so ConfigClient must be set,
		/// or a NullReferenceException is thrown.
		/// </summary>
		public override string ToString() {
			return ConfigClient.ToString() + " " + LoginUserId;
		}
	}
}
