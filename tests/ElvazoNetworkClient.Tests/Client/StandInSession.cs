/*
 * Starts DucpServer.exe under mono as a separate process on a loopback port the OS chooses, once
 * per test class through xUnit's IClassFixture, and reads that port from the server's first
 * console line. TestView answers login requests from a queue of passwords and, without a window,
 * replays queued steps against the last screen while it records messages and status lines. With
 * Window set, the screen calls go to a real WindowsFormsView. StandInSession points the
 * controller's static file locations and the manager address into a temp folder in its constructor
 * and restores them in Dispose. Its helpers run StartProgram on a pool task and drive the real
 * window by polling and invoking on its UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Resources;
using Xunit;
using View = ELVAZO.NetworkClient.WindowsFormsView.WindowsFormsView;

namespace ELVAZO.NetworkClient.Tests.Client
{
    /// <summary>
    /// Der DUCP-Stand-in (stubs/DucpServer) als eigener Prozess auf 127.0.0.1, Port frei gewählt.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process process;
        public readonly int Port;

        public StandInServer()
        {
            // Resolves three folders up from the test binaries' base directory, then into
            // bin/ELVAZO Network Client.
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "ELVAZO Network Client", "DucpServer.exe"));
            var started = new TaskCompletionSource<string>();
            // Port argument 0 lets the server's TcpListener pick a free port. Redirecting standard
            // output lets the fixture read which port that is.
            process = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" 0") { UseShellExecute = false, RedirectStandardOutput = true } };
            // Only the first output line counts: TrySetResult ignores every later line, so the
            // server's per-line traffic log does not change the result.
            process.OutputDataReceived += (s, e) => started.TrySetResult(e.Data);
            process.Start();
            process.BeginOutputReadLine();
            // Fails the fixture if the server prints nothing within 20 seconds.
            Assert.True(started.Task.Wait(20000), "Der Stand-in startet nicht");
            Port = int.Parse(started.Task.Result.Split(':', ',')[1]);
        }

        public void Dispose()
        {
            // The server's accept loop never ends on its own, so the process is killed.
            process.Kill();
        }

        /// <summary>
        /// Ein freier Port auf 127.0.0.1 für die Stand-ins der Tests
        /// </summary>
        public static int FreePort()
        {
            // Port 0 makes the OS choose an unused port. The listener stops at once, so afterwards
            // nothing listens on that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Steht für die Anmeldung (Kennwörter der Reihe nach, danach Abbruch) und, ohne Fenster, für das ganze Fenster:
    /// Schritte der Reihe nach, danach ExitAction; Meldungen und Status werden gesammelt.
    /// </summary>
    public class TestView : INetworkClientView
    {
        /// <summary>
        /// When set, the screen calls go to this real view; when null, the queues below answer
        /// them.
        /// </summary>
        public View Window;
        public int Port;
        /// <summary>
        /// Each login request takes the next password. Once the queue is empty, RequestLoginData
        /// returns ExitAction.
        /// </summary>
        public Queue<string> Passwords = new Queue<string>(new[] { "DEMO" });
        public readonly Queue<Func<ScreenStructure, ScreenAction>> Steps = new Queue<Func<ScreenStructure, ScreenAction>>();
        /// <summary>
        /// Error texts, status lines and message texts, in the order they occurred.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public MessageAnswer Answer = MessageAnswer.OK;

        public void Init(SessionData sessionData) { Window?.Init(sessionData); }
        public void Uninit() { Window?.Uninit(); }
        public void HideLogin(SessionData sessionData) { Window?.HideLogin(sessionData); }
        public int BuildScreenAndCalcContainerSize(SessionData sessionData) { return Window?.BuildScreenAndCalcContainerSize(sessionData) ?? 2; }
        /// <summary>
        /// Dialogs are not answered here, not even when Window is set: the result is always null.
        /// </summary>
        public ScreenAction ShowDialog(SessionData sessionData, ScreenDialog screenDialog) { return null; }
        /// <summary>
        /// Errors are recorded here and not passed to Window, so Messages fills in the window tests
        /// too.
        /// </summary>
        public void DisplayError(SessionData sessionData, string message) { Messages.Add(message); }

        public void ShowStatus(SessionData sessionData)
        {
            var status = sessionData.Status;
            // A null status gives "-". Otherwise the text, a space and current/max: "Schritt 2 von
            // 3: Daten prüfen..." at step 2 of 3 becomes "Schritt 2 von 3: Daten prüfen... 2/3".
            Messages.Add(status == null ? "-" : status.Text + " " + status.CurrentStep + "/" + status.MaxSteps);
        }

        public ScreenAction RequestLoginData(LoginInformation loginInformation, SessionData sessionData)
        {
            // Login is answered here even when Window is set. The server, port, library and user
            // are fixed; only the password varies.
            if (Passwords.Count == 0) return new ExitAction();
            sessionData.ConfigClient = new ConfigClient { ServerAddress = "127.0.0.1", Port = Port, Library = "DEMO" };
            sessionData.LoginUserId = "DEMO";
            sessionData.LoginPassword = Passwords.Dequeue();
            return new EnterAction();
        }

        public ScreenAction RequestScreen(SessionData sessionData)
        {
            if (Window != null) return Window.RequestScreen(sessionData);
            // With no pending message, the next queued step gets the most recent screen, and an
            // empty queue ends with ExitAction. With a message, its text is recorded and answered
            // with Answer.
            if (sessionData.Message == null) return Steps.Count > 0 ? Steps.Dequeue()(sessionData.Screens.Last()) : new ExitAction();
            Messages.Add(sessionData.Message.Text);
            return new MessageAction { Answer = Answer };
        }
    }

    /// <summary>
    /// Sitzungen gegen den Stand-in, Controller und Adapter wie Program sie verbindet: ohne Fenster (Schritte der TestView) oder im
    /// echten Fenster (view.Window), das die Helfer bedienen. Ablagen und Sessionmanager der Tests sind eigene, danach wie vorher.
    /// </summary>
    public abstract class StandInSession : IClassFixture<StandInServer>, IDisposable
    {
        /// <summary>
        /// Upper bound for every wait in these helpers: the session's end, finding a control and
        /// clicking.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A fresh temp folder for each test instance, deleted in Dispose, so every test starts
        /// with no saved login.
        /// </summary>
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "elvazo-session-" + Guid.NewGuid().ToString("N"));
        protected readonly TestView view = new TestView();
        protected readonly NetworkClientController controller;
        /// <summary>
        /// The task of the last Start. Find and Click stop waiting once it has completed.
        /// </summary>
        protected Task<string> session;

        /// <summary>
        /// Field initializers run before the constructor body, so these hold the values from before
        /// the overrides, and Dispose restores them.
        /// </summary>
        private readonly string loginInformationFile = NetworkClientController.LoginInformationFile, downloadFolder = NetworkClientController.DownloadFolder,
            shellLinkFolder = NetworkClientController.ShellLinkFolder, clientProgram = NetworkClientController.ClientProgram, managerAddress = ResourceProvider.ManagerAddress;

        protected StandInSession(StandInServer server)
        {
            Directory.CreateDirectory(folder);
            view.Port = server.Port;
            NetworkClientController.LoginInformationFile = Path.Combine(folder, "LoginInformation.xml");
            NetworkClientController.DownloadFolder = Path.Combine(folder, "geladen");
            NetworkClientController.ShellLinkFolder = folder;
            // kein Sessionmanager, der auf diesem Rechner läuft
            ResourceProvider.ManagerAddress = "net.tcp://127.0.0.1:" + StandInServer.FreePort() + "/ELVAZO/Manager";
            controller = new NetworkClientController { Adapter = new DUCPAdapter.DUCPAdapter(), View = view };
        }

        public void Dispose()
        {
            // Nach einem Fehler: den Thread des Fensters beenden (mit einem offenen Dialog), die Sitzung endet damit
            if (session != null && !session.IsCompleted && view.Window != null && Window?.IsDisposed == false) Ui(Application.ExitThread);
            // ContinueWith absorbs a fault of the session, so Dispose does not throw here. The
            // wait is bounded by Patience, and the settings are restored either way.
            session?.ContinueWith(x => { }).Wait(Patience);
            NetworkClientController.LoginInformationFile = loginInformationFile;
            NetworkClientController.DownloadFolder = downloadFolder;
            NetworkClientController.ShellLinkFolder = shellLinkFolder;
            NetworkClientController.ClientProgram = clientProgram;
            ResourceProvider.ManagerAddress = managerAddress;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Füllt Felder (Name, Wert, ...) und drückt die Taste (0000 = Eingabe)
        /// </summary>
        protected static Func<ScreenStructure, ScreenAction> Key(string key, params string[] fields)
        {
            return screen =>
            {
                // Fields come as name/value pairs: Key("0000", "NAME", "x") sets NAME to x and
                // then sends Enter. An odd count throws at the last name.
                for (int i = 0; i < fields.Length; i += 2) Field(screen, fields[i]).Data = fields[i + 1];
                // Any key other than 0000 must name a ScreenFunction of the current screen;
                // otherwise First throws InvalidOperationException.
                return key == "0000" ? (ScreenAction)new EnterAction() : new FunctionAction { ChosenFunction = screen.Elements.OfType<ScreenFunction>().First(x => x.Name == key) };
            };
        }

        protected static ScreenField Field(ScreenStructure screen, string name)
        {
            // First throws when no field of that name is in the flattened list.
            return screen.FlatFieldList.First(x => x.Name == name);
        }

        protected Task<string> Start(string commandLine, params Func<ScreenStructure, ScreenAction>[] steps)
        {
            // The steps are queued before the task starts, so the view cannot find the queue empty
            // too early. The string StartProgram returns becomes the task's result.
            foreach (var step in steps) view.Steps.Enqueue(step);
            return session = Task.Run(() => controller.StartProgram(commandLine));
        }

        protected static string Wait(Task<string> session)
        {
            // Fails the test after Patience. Result rethrows a fault of the session wrapped in an
            // AggregateException.
            Assert.True(session.Wait(Patience), "Die Sitzung endet nicht");
            return session.Result;
        }

        /// <summary>
        /// Reads the private field window of WindowsFormsView by reflection, so it throws when
        /// view.Window is null. Find treats a null form as not yet shown.
        /// </summary>
        protected Form Window => (Form)typeof(View).GetField("window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view.Window);

        protected T Ui<T>(Func<T> func)
        {
            // Invoke runs the delegate on the form's UI thread and blocks until it returns.
            // Controls may only be touched there.
            return (T)Window.Invoke(func);
        }

        protected void Ui(Action action)
        {
            Window.Invoke(action);
        }

        internal static IEnumerable<Control> All(Control control)
        {
            // Depth-first over the whole tree, each control before its children.
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(All));
        }

        /// <summary>
        /// Wartet, bis ein Fenster der Sitzung (auch ein Dialog, im Thread ihres Fensters) das gesuchte Element zeigt; endet die Sitzung vorher, nicht länger
        /// </summary>
        protected T Find<T>(Func<T, bool> match) where T : Control
        {
            // Polls every 50 ms until a match is found, Patience elapses or the session task
            // completes, whichever comes first.
            for (var watch = Stopwatch.StartNew(); watch.Elapsed < Patience && !session.IsCompleted; Thread.Sleep(50))
            {
                // Invoke needs the form's handle, so the search waits for it. It covers every open
                // form of the window's thread, modal dialogs included. Forms with InvokeRequired
                // belong to another thread and are skipped.
                var found = Window == null || !Window.IsHandleCreated ? null : Ui(() => Application.OpenForms.Cast<Form>().Where(x => !x.InvokeRequired).SelectMany(All).OfType<T>().FirstOrDefault(match));
                if (found != null) return found;
            }

            // A session that ended early also leads here; its fault, if any, is added to the
            // message.
            throw new TimeoutException("Nicht angezeigt: " + typeof(T).Name + (session.IsFaulted ? ", die Sitzung endete mit " + session.Exception.GetBaseException() : ""));
        }

        protected static bool Named(Control control, string name)
        {
            // Screen controls carry their element in Tag. Either element type matches when its
            // Name is equal.
            return (control.Tag as ScreenElement)?.Name == name || (control.Tag as ScreenCanvasField)?.Name == name;
        }

        /// <summary>
        /// Klickt die Schaltfläche, bis die Maske neu aufgebaut ist (die Schaltfläche ist dann weg)
        /// </summary>
        protected void Click(string text)
        {
            var button = Find<Button>(x => x.Text == text);
            try
            {
                // The click repeats every 100 ms until the button is disposed, that is, until the
                // mask was rebuilt. A click that never causes a rebuild just stops after Patience
                // without failing.
                for (var watch = Stopwatch.StartNew(); watch.Elapsed < Patience && !Ui(() => button.IsDisposed); Thread.Sleep(100)) Ui(() => button.PerformClick());
            }
            catch (Exception) when (Window.IsDisposed)
            {
                // Sitzungsende: das Fenster ist zu
            }
        }
    }
}
