/*
 * Runs one terminal session, started either from a command line or from explicit parameters.
 * StartProgram and StartProgramParm turn their input into SessionData. RunSession then loads the
 * saved server configurations, connects to the session manager and wires the adapter's requests to
 * the view once. It loops between the view's login dialog and the adapter's server session until
 * the server accepts the login or the user cancels. During that session Adapter_LoggedOn stores
 * the used configuration back to the XML file through the shared loginInformation field, and
 * Adapter and View must be set before any start method runs.
 */
namespace ELVAZO.NetworkClient.Controller
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Serialization;
    using ELVAZO.NetworkClient.Events;
    using ELVAZO.NetworkClient.Exceptions;
    using ELVAZO.NetworkClient.Model;
    using ELVAZO.NetworkClient.Model.Actions;
    using ELVAZO.NetworkClient.Model.Enums;
    using ELVAZO.NetworkClient.Resources;

    /// <summary>
    /// Verbindet den Adapter (Serverkommunikation) mit der View (Anzeige) und führt eine Sitzung von der Anmeldung bis zum Ende.
    /// </summary>
    public partial class NetworkClientController : INetworkClientController
    {
        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Das Menüprogramm, das ohne Befehlszeile gestartet wird
        /// </summary>
        public const string MenuProgram = "PGZAGNMENU";

        /// <summary>
        /// Die gespeicherten Serverkonfigurationen (XML im Anwendungsdatenordner des Benutzers)
        /// </summary>
        public static string LoginInformationFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ELVAZO", "LoginInformation.xml");

        /// <summary>
        /// Must be assigned before a start method runs; RunSession subscribes to its events and
        /// calls RunTerminalServerSession on it.
        /// </summary>
        public INetworkClientAdapter Adapter { get; set; }

        public INetworkClientView View { get; set; }

        /// <summary>
        /// Raised only when a session ends normally, not after a canceled login or when an
        /// exception leaves RunSession.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> Closing;

        public event EventHandler<NetworkClientEventArgs> LoggedOn;

        public event EventHandler<NetworkClientEventArgs> LoginCanceled;

        /// <summary>
        /// Raised after the view or a pending delayed download has set e.Action, so handlers see
        /// the chosen action before it goes back to the adapter.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> BeforeSendingFields;

        /// <summary>
        /// Raised before the screen is requested, with the same event arguments that
        /// BeforeSendingFields receives afterwards.
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> BeforePaintingScreen;

        /// <summary>
        /// Loaded afresh at the start of every RunSession and read again in Adapter_LoggedOn, which
        /// adds the used configuration and saves the list.
        /// </summary>
        private LoginInformation loginInformation;

        /// <summary>
        /// Startet ein Programm aus der Befehlszeile: leer = Menü, sonst "PROGRAMM-FL0-INDEX-" (auch als Inhalt einer .elvazoPgm-Datei)
        /// </summary>
        public string StartProgram(string commandLine)
        {
            // A null command line counts as empty; surrounding spaces and then double quotes are
            // stripped, so a quoted file path can be tested below.
            commandLine = (commandLine ?? "").Trim().Trim('"');
            // When the line names an existing program file (extension checked case-insensitively),
            // the file's trimmed text replaces it and is parsed in the same format.
            if (commandLine.EndsWith(".elvazoPgm", StringComparison.OrdinalIgnoreCase) && File.Exists(commandLine))
            {
                commandLine = File.ReadAllText(commandLine).Trim();
            }

            // The defaults are the menu program with function 0, list function 0 and no index; an
            // empty command line keeps all of them.
            var sessionData = new SessionData { LoginProgram = MenuProgram, LoginFkt = "0", LoginLsf = "0", LoginIdx = "" };
            if (commandLine.Trim().Length > 0)
            {
                // Splits into at most three parts: program, a two-character function field and the
                // index, which keeps any further hyphens. Example: "ABC-01-4-2-" gives program
                // ABC, function "0", list function "1" and index "4-2" once the single trailing
                // hyphen is dropped. "ABC-3" sets only the function and keeps list function "0".
                var parts = commandLine.TrimStart().Split(new[] { '-' }, 3);
                sessionData.LoginProgram = parts[0].Trim();
                if (parts.Length > 1 && parts[1].Length > 0) sessionData.LoginFkt = parts[1].Substring(0, 1);
                if (parts.Length > 1 && parts[1].Length > 1) sessionData.LoginLsf = parts[1].Substring(1, 1);
                if (parts.Length > 2) sessionData.LoginIdx = parts[2].EndsWith("-") ? parts[2].Substring(0, parts[2].Length - 1) : parts[2];
            }

            return RunSession(sessionData);
        }

        public string StartProgramParm(string pgmName, ProgramStartType startType, byte fstFkt)
        {
            return StartProgramParm(pgmName, startType, fstFkt, "");
        }

        public string StartProgramParm(string pgmName, ProgramStartType startType, byte fstFkt, string fixIndex)
        {
            // The start type is sent as its numeric value and the first function as its decimal
            // digits, e.g. fstFkt 3 becomes "3"; the overload without an index passes an empty
            // string.
            return RunSession(new SessionData { LoginProgram = pgmName, LoginFkt = ((short)startType).ToString(), LoginLsf = fstFkt.ToString(), LoginIdx = fixIndex });
        }

        /// <summary>
        /// Anmeldung und Sitzung; gibt den UBIDX des Sitzungsendes zurück (null, wenn die Anmeldung abgebrochen wurde)
        /// </summary>
        private string RunSession(SessionData sessionData)
        {
            logger.ClientFormat("Programm {0} wird gestartet (Funktion {1}, Listfunktion {2}, Index '{3}')", sessionData.LoginProgram, sessionData.LoginFkt, sessionData.LoginLsf, sessionData.LoginIdx);
            // ConnectManager adds the manager's running sessions to this freshly loaded list, so
            // the login dialog can offer them.
            loginInformation = LoadLoginInformation();
            ResourceProvider.ConnectManager(loginInformation);
            // Subscription happens once per controller, so a second session on the same instance
            // does not attach every handler twice.
            SubscribeAdapter();
            View.Init(sessionData);
            // The finally block runs on every way out (cancel, normal end or an exception from
            // view or adapter), so the manager registration is removed and the view torn down each
            // time.
            try
            {
                while (true)
                {
                    // Each pass shows the login dialog again; an ExitAction ends the whole call
                    // with null and raises LoginCanceled instead of Closing.
                    if (View.RequestLoginData(loginInformation, sessionData) is ExitAction)
                    {
                        LoginCanceled?.Invoke(this, new NetworkClientEventArgs(sessionData));
                        return null;
                    }

                    try
                    {
                        // A normal return means the server session is over and leaves the retry
                        // loop.
                        Adapter.RunTerminalServerSession(sessionData);
                        break;
                    }
                    catch (LoginFailedException e) when (e.InnerException == null)
                    {
                        // Der Server hat die Anmeldung abgewiesen: Meldung anzeigen und erneut fragen
                        logger.ClientFormat("Anmeldung abgewiesen: {0}", e.Message);
                        View.DisplayError(sessionData, e.Message);
                        // Later attempts are no longer flagged as the first signon. A
                        // LoginFailedException that wraps another exception is not caught here; it
                        // leaves RunSession through the finally block.
                        sessionData.LoginFirstSignon = false;
                    }
                }

                Closing?.Invoke(this, new NetworkClientEventArgs(sessionData));
                // The index left in sessionData at the end of the session is returned; Program
                // writes it to the console when it is not blank.
                return sessionData.TerminatingUBIDX;
            }
            finally
            {
                ResourceProvider.RemoveSession();
                View.Uninit();
            }
        }

        /// <summary>
        /// Guard for SubscribeAdapter; once set it is never reset.
        /// </summary>
        private bool subscribed;

        private void SubscribeAdapter()
        {
            if (subscribed) return;
            subscribed = true;
            Adapter.RequestScreenEvent += Adapter_RequestScreenEvent;
            // The view builds the screen and answers with the container size the adapter asked
            // for.
            Adapter.ContainerSizeRequestedEvent += (s, e) => e.ContainerSize = View.BuildScreenAndCalcContainerSize(e.SessionData);
            // A missing extended index is answered with an empty string rather than null.
            Adapter.ExtendedIndexRequestedEvent += (s, e) => e.ExtendedIndex = e.SessionData.ExtendedIndex ?? "";
            Adapter.ShowStatusEvent += (s, e) => View.ShowStatus(e.SessionData);
            Adapter.LoggedOn += Adapter_LoggedOn;
            // Die vom Server unterstützten Zeichen (CS2): die View gibt sie ihren mehrzeiligen Feldern (ucFieldEditor.InvalidCharMask)
            Adapter.InvalidCharSetEvent += (s, e) => (e.SessionData.ConfigClient.PresentationConfig = e.SessionData.ConfigClient.PresentationConfig ?? new ConfigPresentation()).InvalidCharMask = e.InvalidChars;

            // Die weiteren Anfragen des Servers (Dateiausgabe, Binärdateien, Befehle, Einstellungen, Archiv)
            Adapter.ExecuteCommand += Adapter_ExecuteCommand;
            Adapter.ReplaceVars += Adapter_ReplaceVars;
            Adapter.ClearRememberedLogin += Adapter_ClearRememberedLogin;
            Adapter.PolicyReceived += Adapter_PolicyReceived;
            Adapter.FileDownloadStarted += Adapter_FileDownloadStarted;
            Adapter.FileDownloadRecordReceived += Adapter_FileDownloadRecordReceived;
            Adapter.FileDownloadCompleted += Adapter_FileDownloadCompleted;
            Adapter.CreateShellLink += Adapter_CreateShellLink;
            Adapter.SaveConfig += Adapter_SaveConfig;
            Adapter.BinaryFileLoaded += Adapter_BinaryFileLoaded;
            Adapter.BinaryFileRequested += Adapter_BinaryFileRequested;
            Adapter.ArchiveRequest += Adapter_ArchiveRequest;
        }

        private void Adapter_RequestScreenEvent(object sender, RequestScreenEventArgs e)
        {
            BeforePaintingScreen?.Invoke(this, e);
            // When StartDelayedDownload returns an action, that action is used; only a null result
            // falls through to the view's screen.
            e.Action = StartDelayedDownload(e) ?? View.RequestScreen(e.SessionData);
            BeforeSendingFields?.Invoke(this, e);
        }

        private void Adapter_LoggedOn(object sender, NetworkClientEventArgs e)
        {
            var sessionData = e.SessionData;
            var config = sessionData.ConfigClient;
            // The configuration remembers who logged on and when, and becomes the last used one,
            // so the next login dialog starts with it preselected.
            config.LastUserId = sessionData.LoginUserId;
            config.LastUsedDate = DateTime.Now;
            // A new configuration created by the login dialog joins the list only here, after the
            // server accepted the logon; one already in the list is not added twice.
            if (!loginInformation.Configurations.Contains(config)) loginInformation.Configurations.Add(config);
            loginInformation.LastUsedConfiguration = config;
            // The file is rewritten on each successful logon, before the presentation settings are
            // loaded and the session is registered with the manager.
            SaveLoginInformation(loginInformation);
            LoadPresentationConfig(config);
            ResourceProvider.RegisterSession(sessionData);
            View.HideLogin(sessionData);
            LoggedOn?.Invoke(this, e);
        }

        /// <summary>
        /// Lädt die gespeicherten Serverkonfigurationen; ohne Datei (oder unlesbar) eine leere Liste
        /// </summary>
        public static LoginInformation LoadLoginInformation()
        {
            try
            {
                if (File.Exists(LoginInformationFile))
                {
                    using (var stream = File.OpenRead(LoginInformationFile))
                    {
                        // XmlSerializer creates LastUsedConfiguration as an object separate from
                        // the matching entry in Configurations. The next statement swaps in the
                        // list entry with the same Name, so checks such as the Contains after
                        // logon meet one object. With no name match, the deserialized object is
                        // kept.
                        var result = (LoginInformation)new XmlSerializer(typeof(LoginInformation)).Deserialize(stream);
                        // Die zuletzt benutzte Konfiguration ist dieselbe wie die aus der Liste
                        result.LastUsedConfiguration = result.Configurations.FirstOrDefault(x => result.LastUsedConfiguration != null && x.Name == result.LastUsedConfiguration.Name) ?? result.LastUsedConfiguration;
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // A corrupt or unreadable file is only logged at debug level and treated like a
                // missing one.
                logger.DebugException(ex, "Die gespeicherten Serverkonfigurationen konnten nicht gelesen werden.");
            }

            // A missing file or a failed read yields an empty list, so the first logon starts with
            // no stored configurations.
            return new LoginInformation();
        }

        public static void SaveLoginInformation(LoginInformation loginInformation)
        {
            // Creates the folder on first use, since File.Create would fail without it.
            Directory.CreateDirectory(Path.GetDirectoryName(LoginInformationFile));
            // File.Create replaces the previous file entirely with the serialized list.
            using (var stream = File.Create(LoginInformationFile))
            {
                new XmlSerializer(typeof(LoginInformation)).Serialize(stream, loginInformation);
            }
        }
    }
}
