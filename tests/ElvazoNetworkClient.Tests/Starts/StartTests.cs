/*
 * The client programs are started the way a user would start them, and the tests check what they
 * leave behind: log lines, files and new top-level windows on the test display. Start runs an
 * executable from Bin under mono with XDG_DATA_HOME, XDG_CONFIG_HOME and TMPDIR pointed at a
 * folder of the test's own. It records the process so Dispose can kill it and delete that folder.
 * Log finds a process's log files by its id, WaitFor polls a condition for up to 30 s, and X11
 * lists windows by title. Window tests compare a list taken before the start with later ones. Two
 * tests run the client inside the test process instead, changing static settings and putting them
 * back in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Resources;
using ELVAZO.NetworkClient.Tests.Client;
using ELVAZO.NetworkClient.WindowsFormsView;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Starts
{
    /// <summary>
    /// Die Starts /manager, /update, elvazo:, .elvazoPgm und IncomingCall.exe. Die Programme laufen wie beim Benutzer aus dem
    /// Installationsordner (Leerzeichen im Pfad) unter dem DISPLAY der Tests; Logs, Konfiguration und TEMP in einem eigenen Ordner.
    /// </summary>
    public class StartTests : IClassFixture<StandInServer>, IDisposable
    {
        /// <summary>
        /// The program line expected for the number "044 123 45 67", also written as a .elvazoPgm
        /// file below; the index is padded with spaces before the closing "-".
        /// </summary>
        private const string CallIn = "PGAAGCTELQ-300-1234567                     -";
        /// <summary>
        /// GetFullPath removes the "../" parts; the folder name keeps its space.
        /// </summary>
        private static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../bin/ELVAZO Network Client"));
        /// <summary>
        /// xUnit creates an instance per test, so each test has its own folder; "N" leaves out the
        /// GUID's hyphens.
        /// </summary>
        private readonly string temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "starts-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<Process> processes = new List<Process>();
        private readonly StandInServer server;

        public StartTests(StandInServer server)
        {
            this.server = server;
            // Fails every test early when no display can be opened; this first access also opens
            // the connection X11 keeps.
            Assert.NotEqual(IntPtr.Zero, X11.Display);
        }

        public void Dispose()
        {
            // Only running processes are killed; each then gets up to 5 s to exit before temp and
            // everything in it is deleted.
            foreach (Process p in processes.Where(x => !x.HasExited))
                p.Kill();
            processes.ForEach(x => x.WaitForExit(5000));
            Directory.Delete(temp, true);
        }

        private Process Start(string exe, string args, params string[] env)
        {
            // The path is quoted for the space in Bin; UseShellExecute must be false for
            // EnvironmentVariables and the redirection to apply.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // env holds name/value pairs after the defaults, so a later pair overwrites an earlier
            // one of the same name. The update test adds ("temp", temp, "http_proxy", ...) for
            // five pairs in all.
            env = new[] { "XDG_DATA_HOME", temp, "XDG_CONFIG_HOME", temp, "TMPDIR", temp }.Concat(env).ToArray();
            for (int i = 0; i < env.Length; i += 2)
                info.EnvironmentVariables[env[i]] = env[i + 1];
            processes.Add(Process.Start(info));
            return processes.Last();
        }

        private string Log(Process p)
        {
            string dir = Path.Combine(temp, "ELVAZO", "Logs");
            // Each log file whose name contains "_<pid>_" is read and joined; with no log folder
            // yet the result is empty and WaitFor keeps polling.
            return !Directory.Exists(dir) ? "" : string.Concat(Directory.GetFiles(dir, "*_" + p.Id + "_*").Select(x =>
            {
                // ReadWrite sharing lets the file be read while the running program still holds it
                // open.
                using (var reader = new StreamReader(new FileStream(x, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }));
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Checks every 200 ms; a timeout returns false, so the surrounding Assert.True fails
            // with the log given as its message.
            for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 30000; Thread.Sleep(200))
                if (condition())
                    return true;
            return false;
        }

        [Fact]
        public void Manager_ListsTheSessionOfAPgmFileStart()
        {
            string address = ResourceProvider.ManagerAddress, loginFile = NetworkClientController.LoginInformationFile;
            // The manager address and login file are static, so they change for the whole test
            // process until finally puts them back.
            ResourceProvider.ManagerAddress = "net.tcp://127.0.0.1:" + StandInServer.FreePort() + "/ELVAZO/Manager";
            NetworkClientController.LoginInformationFile = Path.Combine(temp, "LoginInformation.xml");
            ResourceProvider.SetupManager();
            try
            {
                string listed = null, shown = null;
                var view = new TestView { Port = server.Port };
                view.Steps.Enqueue(screen =>
                {
                    // Each registered instance as text plus process id; only the session of this
                    // process is expected while its screen is shown.
                    listed = string.Join(",", ResourceMultiSizeImage.Converter.GetAllInstances().Select(x => x + " " + x.ProcessId));
                    shown = screen.FlatFieldList[0].Data;
                    return new ExitAction();
                });
                // wie ein Editor sie speichert: mit Zeilenende
                string file = Path.Combine(temp, "call-in.elvazoPgm");
                File.WriteAllText(file, CallIn + Environment.NewLine);

                // Runs in this process; the returned value is compared with the index from the
                // file.
                string ubidx = new NetworkClientController { Adapter = new DUCPAdapter.DUCPAdapter(), View = view }.StartProgram(file);

                Assert.Equal("DEMO@127.0.0.1:" + server.Port + " DEMO " + Process.GetCurrentProcess().Id, listed);
                Assert.Equal("1234567", shown.Trim());
                Assert.Equal("1234567", ubidx);
                // am Ende abgemeldet
                Assert.Empty(ResourceMultiSizeImage.Converter.GetAllInstances());
            }
            finally
            {
                // Reset before the manager is destroyed, so later tests in this process start
                // without it.
                ResourceMultiSizeImage.Converter = null;
                ResourceProvider.DestroyManager();
                ResourceProvider.ManagerAddress = address;
                NetworkClientController.LoginInformationFile = loginFile;
            }
        }

        [Fact]
        public void Url_StartsLikeTheProgramLine()
        {
            // The process is not waited for, and Dispose kills it. The expected log line shows how
            // the argument is split: program, function 3, list function 0, index.
            Process start = Start("ElvazoNetworkClient.exe", "elvazo:PGAAGCTELQ-300-1234567-");
            // vor der Anmeldung steht im Log, was gestartet wird
            Assert.True(WaitFor(() => Log(start).Contains("Programm PGAAGCTELQ wird gestartet (Funktion 3, Listfunktion 0, Index '1234567')")), Log(start));
        }

        [Fact]
        public void Main_ExceptionInSession_ShowsItsOwnMessage()
        {
            // ein Server, der die Anmeldung mit einem blossen OK beantwortet
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, read back from LocalEndpoint below.
            listener.Start();
            Task.Run(() =>
            {
                // One connection: read up to the first carriage return (13), answer "OK\r", then
                // block on one more byte so the connection stays open until the client sends again
                // or closes.
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    while (stream.ReadByte() != 13) { }
                    stream.Write(new byte[] { (byte)'O', (byte)'K', 13 }, 0, 3);
                    stream.ReadByte();
                }
            });
            string loginFile = NetworkClientController.LoginInformationFile, address = ResourceProvider.ManagerAddress, directory = Environment.CurrentDirectory, message = null;
            NetworkClientController.LoginInformationFile = Path.Combine(temp, "LoginInformation.xml");
            ResourceProvider.ManagerAddress = "net.tcp://127.0.0.1:" + StandInServer.FreePort() + "/ELVAZO/Manager";
            // Saved as the last used configuration, pointing at the listener with user DEMO.
            var config = new ConfigClient { ServerAddress = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, Library = "DEMO", LastUserId = "DEMO" };
            NetworkClientController.SaveLoginInformation(new LoginInformation { Configurations = { config }, LastUsedConfiguration = config });
            // Made only to be removed in finally: delegates to the same static method compare
            // equal, so the removal also takes away a subscription of that method made elsewhere.
            var handler = (UnhandledExceptionEventHandler)Delegate.CreateDelegate(typeof(UnhandledExceptionEventHandler), typeof(NetworkClientController).Assembly.EntryPoint.DeclaringType.GetMethod("CurrentDomain_UnhandledException", BindingFlags.NonPublic | BindingFlags.Static));
            // Anmeldedialog und Meldung bedienen, jedes Fenster in seinem Thread; nach 30 s alle schliessen: der Test schlägt fehl, statt zu warten
            bool ended = false;
            var user = new Thread(() =>
            {
                bool loggedIn = false;
                for (var watch = Stopwatch.StartNew(); !ended; Thread.Sleep(100))
                {
                    try
                    {
                        // A snapshot, since forms open and close while the loop runs.
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        {
                            form.Invoke((Action)(() =>
                            {
                                if (watch.ElapsedMilliseconds > 30000)
                                {
                                    form.Close();
                                }
                                else if (form is LoginDialog && !loggedIn && form.Visible)
                                {
                                    // Set first, so the dialog is filled and submitted only once.
                                    loggedIn = true;
                                    // The password box is the only TextBox with
                                    // UseSystemPasswordChar.
                                    StandInSession.All(form).OfType<TextBox>().Single(x => x.UseSystemPasswordChar).Text = "DEMO";
                                    StandInSession.All(form).OfType<Button>().Single(x => x.Text == "Anmelden").PerformClick();
                                }
                                else if (form.GetType().Name == "MessageBoxForm" && form.Visible)
                                {
                                    // Read from the form's private field before it is closed.
                                    message = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                                    form.Close();
                                }
                            }));
                        }
                    }
                    catch (Exception)
                    {
                        // Fenster kommen und gehen
                    }
                }
            }) { IsBackground = true };
            try
            {
                user.Start();
                // The URL is wrapped in object[] as Main's single string[] argument; the call
                // returns when the program ends.
                typeof(NetworkClientController).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "elvazo:PGZAGNMENU-000--" } });
            }
            finally
            {
                ended = true;
                AppDomain.CurrentDomain.UnhandledException -= handler;
                Environment.CurrentDirectory = directory;
                NetworkClientController.LoginInformationFile = loginFile;
                ResourceProvider.ManagerAddress = address;
                listener.Stop();
            }

            Assert.StartsWith("In der Verarbeitung ist ein Fehler aufgetreten.", message);
            // The bare OK lacks every other field a full login reply has; the message must name
            // IndexOutOfRangeException.
            Assert.Contains("[IndexOutOfRangeException]", message);
        }

        [Fact]
        public void Update_FailedDownload_ShowsProgressAndMessage()
        {
            // temp gibt es unter Windows immer; der Download läuft über einen Proxy auf 127.0.0.1, der nicht antwortet
            Directory.CreateDirectory(Path.Combine(temp, "ELVAZO"));
            // Lists taken before the start, so windows already on the display don't count.
            List<IntPtr> progress = X11.Windows("ELVAZO Network Client"), message = X11.Windows("Update");
            // Nothing listens on the proxy port, so the download fails.
            Process update = Start("ElvazoNetworkClient.exe", "/update 1.2.3", "temp", temp, "http_proxy", "http://127.0.0.1:" + StandInServer.FreePort());

            // A new window titled "Update" marks the error message.
            Assert.True(WaitFor(() => X11.Windows("Update").Except(message).Any()), Log(update));
            Assert.Contains("Fehler beim laden des Updates.\nSystem.Net.WebException", Log(update));
            Assert.NotEmpty(X11.Windows("ELVAZO Network Client").Except(progress));
            Assert.False(update.HasExited);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void IncomingCall_ValidNumber_WritesTheProgramLine(bool pathWithoutSpace)
        {
            // mono setzt den Programmpfad in der Befehlszeile nur bei einem Leerzeichen in Anführungszeichen
            string exe = "IncomingCall.exe";
            // Arguments are evaluated left to right: the copy source still uses the bare name,
            // then exe holds the path in temp, which has no space. Path.Combine in Start returns
            // such a rooted path unchanged.
            if (pathWithoutSpace) File.Copy(Path.Combine(Bin, exe), exe = Path.Combine(temp, exe));
            // das anschließende Öffnen der Datei scheitert unter mono 6.8 (Process.Start ruft xdg-open nie auf)
            Assert.True(Start(exe, "044 123 45 67").WaitForExit(30000));
            // Compared exactly, without a trailing line break.
            Assert.Equal(CallIn, File.ReadAllText(Path.Combine(temp, "call-in.elvazoPgm")));
        }

        [Theory]
        [InlineData("123 45")]
        [InlineData("")]
        public void IncomingCall_FiveDigitsOrNone_ShowsTheWarning(string number)
        {
            List<IntPtr> windows = X11.Windows("ELVAZO Network Client");
            Process call = Start("IncomingCall.exe", number);

            // A new window with that title marks the warning; the program stays open and writes no
            // file.
            Assert.True(WaitFor(() => X11.Windows("ELVAZO Network Client").Except(windows).Any()));
            Assert.False(call.HasExited);
            Assert.False(File.Exists(Path.Combine(temp, "call-in.elvazoPgm")));
        }

        /// <summary>
        /// Die Fenster eines Titels auf dem X-Display der Tests (ohne Fenstermanager sind es Kinder des Wurzelfensters).
        /// </summary>
        private static class X11
        {
            [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
            [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);

            /// <summary>
            /// Bleibt offen: ohne Client setzt sich Xvfb zurück und weist dabei neue Verbindungen (der gestarteten Programme) ab
            /// </summary>
            public static readonly IntPtr Display = XOpenDisplay(IntPtr.Zero);

            public static List<IntPtr> Windows(string title)
            {
                // The root's direct children come back as count pointer-sized window ids, read one
                // by one.
                XQueryTree(Display, XDefaultRootWindow(Display), out _, out _, out IntPtr children, out int count);
                // XFetchName returns 0 for a window without a name, which is then skipped; titles
                // must match exactly.
                return Enumerable.Range(0, count).Select(i => Marshal.ReadIntPtr(children, i * IntPtr.Size))
                    .Where(x => XFetchName(Display, x, out IntPtr name) != 0 && Marshal.PtrToStringAnsi(name) == title).ToList();
            }
        }
    }
}
