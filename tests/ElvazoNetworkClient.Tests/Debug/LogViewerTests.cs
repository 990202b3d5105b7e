/*
 * Tests the log viewer form against log files it finds on disk. Each test writes logs named like
 * the client's appender into its own temp folder, points the LogPath setting at that folder, and
 * drives the private handlers and fields of DebugForm through reflection. The first test checks
 * the list colours, following an active log as lines are appended, and closing a tab. The second
 * uploads faulty logs to a local Python log server that is reached through the process-wide
 * default web proxy. The last two configure log4net from the client's App.config and feed the
 * resulting log into the performance calculation.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ELVAZO.NetworkClient.Debug;
using ELVAZO.NetworkClient.Debug.Properties;
using ELVAZO.NetworkClient.Tests.Client;
using log4net;
using log4net.Config;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Debug
{
    public class LogViewerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and sees
        /// only its own log files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "elvazo-logs-" + Guid.NewGuid().ToString("N"));

        public LogViewerTests()
        {
            Directory.CreateDirectory(folder);
            // der Ordner, den der Viewer liest
            Settings.Default["LogPath"] = folder;
        }

        public void Dispose()
        {
            // The setting is cleared first; Directory.Delete with true also removes the uploads
            // subfolder and every file the test wrote.
            Settings.Default["LogPath"] = "";
            Directory.Delete(folder, true);
        }

        // Eine Logdatei, benannt wie vom TelnoNoAppender
        private string Log(int day, int pid, bool debug, params string[] lines)
        {
            // The name holds the start time as a Windows file time (local 08:00 on the given day),
            // the writing process id and an optional _DEBUG suffix, e.g.
            // TelnoNo_<filetime>_4242_DEBUG.log for pid 4242. Callers pass int.MaxValue as pid to
            // get an id that no running process is expected to have, so the viewer treats that log
            // as not active.
            string file = Path.Combine(folder, string.Format("TelnoNo_{0}_{1}{2}.log", new DateTime(2024, 1, day, 8, 0, 0).ToFileTime(), pid, debug ? "_DEBUG" : ""));
            // WriteAllLines puts a newline after every line, so text appended later in the first
            // test starts on a fresh line.
            File.WriteAllLines(file, lines);
            return file;
        }

        private static object Call(object form, string method, params object[] args)
        {
            // Reaches private instance methods. GetMethod returns null for a wrong name, and any
            // exception the handler throws arrives wrapped in a TargetInvocationException.
            return typeof(DebugForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        private static T Get<T>(DebugForm form, string field)
        {
            return (T)typeof(DebugForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// CallerFilePath supplies the compile-time path of this source file. Going three levels up
        /// from its Debug folder gives the solution root, which holds ELVAZO.NetworkClient and
        /// stubs. This only works where the sources sit at that path.
        /// </summary>
        private static string Root([CallerFilePath] string path = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", "..", ".."));
        }

        [Fact]
        public void ViewerListsNewestFirst_FollowsActiveLog_ClosingTabShowsOverview()
        {
            // Day 1 ends with END and its process is not running: a normally ended log, shown
            // white.
            Log(1, int.MaxValue, true, "10 1 KEY Program - START SESSION", "90 1 KEY Program - END");
            // Day 2 has no END line, so it counts as faulty and is shown LightSalmon.
            Log(2, int.MaxValue, false, "10 1 KEY Program - START SESSION", "50 1 ERROR Program - ELVAZO Network Client");
            // The current process id makes this log active. The leading BOM character must not add
            // an entry, as the count of 1 below shows.
            string file = Log(3, Process.GetCurrentProcess().Id, true, "\uFEFF10 1 KEY Program - START SESSION");
            // A file without the .log pattern must be ignored; the status line below counts only
            // three log files.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            using (var form = new DebugForm())
            {
                form.Show();
                // aktiv (der schreibende Prozess läuft), ohne END beendet (fehlerhaft), beendet
                Assert.Equal(new[] { Color.LightBlue, Color.LightSalmon, Color.White }, Get<ListView>(form, "listView").Items.Cast<ListViewItem>().Select(x => x.BackColor));
                var tabs = Get<TabControl>(form, "tabControl");
                // Single proves that exactly one page is tagged with a session view; the test
                // opened none itself, so this is the active log.
                var page = tabs.TabPages.Cast<TabPage>().Single(x => x.Tag is ucElvazoSession);
                var view = (ucElvazoSession)page.Tag;
                Assert.Equal(1, view.LogEntryCount);

                // die zweite Zeile wird noch geschrieben
                File.AppendAllText(file, "20 1 DEBUG Program - eins\n30 1 DEBUG Program - zw");
                // The last appended line has no newline yet. ReadInfo must still succeed, and
                // AppendLog adds only the completed line "eins": 1 + 1 = 2 entries.
                Assert.True(view.ElvazoSession.ReadInfo());
                form.AppendLog(view.ElvazoSession);
                Assert.Equal(2, view.LogEntryCount);
                File.AppendAllText(file, "ei\n");
                // Once the newline arrives, the held-back fragment "zw" and the appended "ei" come
                // back as one line.
                Assert.Equal(new[] { "30 1 DEBUG Program - zwei" }, view.ElvazoSession.RetrieveNewLines());

                // Datei, Schließen mit einer gewählten Zeile: zurück in der Übersicht
                var lines = view.Controls.OfType<ListView>().Single();
                lines.Items[0].Selected = true;
                form.ActiveControl = lines;
                Call(form, "schliessenToolStripMenuItem_Click", form, EventArgs.Empty);
                // Index 0 is the overview. With a single page left, the session tab was closed,
                // not just deselected.
                Assert.Equal(new[] { 0, 1 }, new[] { tabs.SelectedIndex, tabs.TabPages.Count });
                Assert.Equal("1 aktive Sessions, 3 Logdateien insgesamt", Get<ToolStripStatusLabel>(form, "status").Text);
            }
        }

        [Fact]
        public void UploadSendsFaultyLogsToTheLogServer()
        {
            // This is the USR record as the protocol parser logs it: tab-separated fixed-width
            // fields with the password masked. Uploaded files are filed under the trimmed user
            // name from this line.
            const string login = "20 1 NETWORK ELVAZO.NetworkClient.DUCPAdapter.ProtocolParser - S: USR\tMEIER     \t**********\tELVLIB    \tPGM001    \t";
            Log(1, int.MaxValue, true, "10 1 KEY Program - START SESSION", login, "90 1 KEY Program - END");
            // Only this log lacks END; the ended log from day 1 must not be uploaded.
            string faulty = Log(2, int.MaxValue, false, "10 1 KEY Program - START SESSION", login, "50 1 ERROR Program - ELVAZO Network Client");
            string uploads = Path.Combine(folder, "uploads");
            int port = StandInServer.FreePort();
            // The proxy setting is process-wide, so it is saved here and restored in finally.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // The script gets the upload folder and the port; the quotes keep paths with spaces as
            // one argument.
            using (var server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root(), "stubs", "LogServer", "logserver.py") + "\" \"" + uploads + "\" " + port) { UseShellExecute = false }))
            using (var form = new DebugForm())
            {
                // der Logserver der Adresse im Code ist der Stand-in auf 127.0.0.1
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
                // wie im Thread des Programms: was der Upload meldet, kommt in der Nachrichtenschleife des Viewers an
                SynchronizationContext context = SynchronizationContext.Current;
                // Posts from the upload's BackgroundWorker must reach this form's thread;
                // FormContext routes them there via BeginInvoke.
                SynchronizationContext.SetSynchronizationContext(new FormContext(form));
                // With AutoInstall off, creating further controls does not replace the context
                // installed above.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                string answer = null;
                var close = new System.Windows.Forms.Timer { Interval = 50 };
                var watch = Stopwatch.StartNew();
                // A Windows Forms timer ticks on this thread. It can only fire while the handler
                // below pumps messages, for example while it shows a modal dialog.
                close.Tick += (s, e) =>
                {
                    // die Meldung am Ende (MessageBox) schliessen, nach 30 s auch den Fortschritt: dann schlägt der Test fehl, statt zu warten
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(x => x.Visible && x != form && (!(x is UploadForm) || watch.ElapsedMilliseconds > 30000)).ToList())
                    {
                        // The caption of the last box closed is kept and compared with the
                        // viewer's title after the handler returns.
                        answer = box.Text;
                        box.Close();
                    }
                };
                try
                {
                    // Waits up to 100 × 100 ms, about 10 s, until the server accepts connections,
                    // so the upload does not race its start-up.
                    for (int i = 0; i < 100 && !IsListening(port); i++) Thread.Sleep(100);
                    form.Show();
                    close.Start();
                    Call(form, "fehlerhafteLogsÜbermittelnToolStripMenuItem_Click", form, EventArgs.Empty);
                }
                finally
                {
                    close.Dispose();
                    WindowsFormsSynchronizationContext.AutoInstall = true;
                    SynchronizationContext.SetSynchronizationContext(context);
                    WebRequest.DefaultWebProxy = proxy;
                    server.Kill();
                }

                Assert.Equal(form.Text, answer);
                // Exactly one file arrives, under a folder named after the user from the login
                // line, and its content matches byte for byte.
                Assert.Equal(new[] { Path.GetFileName(faulty) }, Directory.GetFiles(Path.Combine(uploads, "MEIER")).Select(Path.GetFileName));
                Assert.Equal(File.ReadAllText(faulty), File.ReadAllText(Path.Combine(uploads, "MEIER", Path.GetFileName(faulty))));
            }
        }

        /// <summary>
        /// Gibt, was der BackgroundWorker meldet, an den Thread des Formulars (mono: WindowsFormsSynchronizationContext an den Thread, der ihn zuerst
        /// nutzte, in den Tests vielleicht das Fenster eines früheren Tests)
        /// </summary>
        private sealed class FormContext : SynchronizationContext
        {
            /// <summary>
            /// Every posted callback runs through BeginInvoke on this control, so the form's handle
            /// must exist when Post is called.
            /// </summary>
            private readonly Control form;

            public FormContext(Control form)
            {
                this.form = form;
            }

            /// <summary>
            /// Send is not overridden, so the base class runs it synchronously on the caller's
            /// thread; only Post is redirected.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                form.BeginInvoke(callback, state);
            }
        }

        /// <summary>
        /// A refused connection throws a SocketException, which means not listening. Any other
        /// exception passes through.
        /// </summary>
        private static bool IsListening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void PerformanceOfClientLog()
        {
            // log4net wie der Client es schreibt (ELVAZO.NetworkClient/App.config), nur in den Testordner
            var config = new XmlDocument();
            // The client's own App.config is loaded, so the layout under test is the one the
            // client writes.
            config.Load(Path.Combine(Root(), "ELVAZO.NetworkClient", "App.config"));
            var section = (XmlElement)config.SelectSingleNode("/configuration/log4net");
            ((XmlElement)section.SelectSingleNode("appender/file")).SetAttribute("value", folder);
            // This is the repository of the assembly holding TelnoNoLogger. ResetConfiguration in
            // finally removes the appenders again, so later logging does not go into the deleted
            // folder.
            var repository = LogManager.GetRepository(typeof(TelnoNoLogger).Assembly);
            XmlConfigurator.Configure(repository, section);
            try
            {
                var thread = new Thread(() =>
                {
                    ITelnoNoLog logger = TelnoNoLogger.GetLogger(typeof(LogViewerTests));
                    logger.Key("VERSION {0} {1} v{2}", "ELVAZO Network Client", "ELVAZO", "1.0.0.0");
                    logger.Key("START SESSION");
                    logger.Key("TIME CONNECTING");
                    logger.Key("TIME SEND_LOGIN");
                    logger.Network(false, "USR\tMEIER     \t**********\tELVLIB    \tPGM001    \t");
                    // The 60 ms pause between sending the login and receiving its answer becomes
                    // the login answer time, which is checked below to lie between 50 and 5000 ms.
                    Thread.Sleep(60);
                    // danach wie Adapter (TIME ...) und View (SCREEN, USER_...) bis zur ersten Eingabe und der Antwort darauf
                    foreach (string key in new[] { "TIME RECEIVING_LOGIN", "TIME RECEIVED_LOGIN", "TIME RECEIVING", "TIME RECEIVED", "TIME BUILD_SCREEN_START", "SCREEN PGM001",
                        "TIME USER_START", "TIME USER_END", "TIME SEND", "TIME WAIT_FOR_ANSWER", "TIME RECEIVING", "TIME RECEIVED", "END" })
                    {
                        logger.Key(key);
                    }
                });
                thread.Start();
                // Join waits for every write before the file is read.
                thread.Join();

                var session = new ElvazoSession(Directory.GetFiles(folder).Single());
                Assert.True(session.NormallyEnded && session.Debug);
                Assert.Equal("VERSION ELVAZO Network Client ELVAZO v1.0.0.0", session.CalcPerformanceData()[0].Text);
                Assert.Equal("MEIER ELVLIB", session.SearchLoginLine().User + " " + session.SearchLoginLine().Data);
                // das Layout, das DebugForm.AppendLog zerlegt: <ms> <Thread> <Level> <Logger> - <Meldung>
                Assert.All(session.RetrieveNewLines(), x => Assert.Equal(5, x.Substring(0, x.IndexOf(" - ") + 1).Split(' ').Length));

                PerformanceSession performance;
                using (var form = new DebugForm())
                {
                    // CalculatePerformanceData is private; the form is only needed as the instance
                    // to call it on.
                    performance = (PerformanceSession)Call(form, "CalculatePerformanceData", session);
                }

                PerformanceScreen screen = Assert.Single(performance.Screens);
                Assert.Equal("PGM001", screen.Name);
                // The seven entry types in the order the timings were logged, all attached to the
                // single screen PGM001.
                Assert.Equal(new[] { PerformanceEntryType.Connecting, PerformanceEntryType.ServerAnswerTimeLogin, PerformanceEntryType.ReceivingAndCalculatingTimeLogin,
                    PerformanceEntryType.ReceivingAndCalculatingTime, PerformanceEntryType.InternalCalculationTime, PerformanceEntryType.ScreenBuildingTime,
                    PerformanceEntryType.UserInputTime }, screen.Entries.Select(x => x.EntryType).ToArray());
                Assert.InRange(screen.Entries[1].Time.TotalMilliseconds, 50, 5000);
                // The session duration must cover at least the end of its last screen.
                Assert.True(performance.Duration >= screen.TimestampEnd);
            }
            finally
            {
                repository.ResetConfiguration();
            }
        }

        [Fact]
        public void PerformanceOnlyOfClientSessions_InputOfMinutesInSeconds()
        {
            // START MANAGER instead of START SESSION: the assert below expects no performance data
            // for this log.
            string manager = Log(1, int.MaxValue, true, "10 1 KEY Program - START MANAGER", "90 1 KEY Program - END");
            // USER_START at 20 ms and USER_END at 75020 ms give 75000 ms of input. That is over a
            // minute, yet it must still be displayed in seconds.
            string client = Log(2, int.MaxValue, true, "10 1 KEY Program - START SESSION", "20 1 KEY View - TIME USER_START", "75020 1 KEY View - TIME USER_END", "75030 1 KEY Program - END");
            using (var form = new DebugForm())
            {
                Assert.Null(Call(form, "CalculatePerformanceData", new ElvazoSession(manager)));
                // die Übersicht über alle Logs, auch das des Managers
                form.Show();
                // Only that the analysis over all logs, the manager's included, runs through
                // without throwing is checked here.
                Call(form, "performanceAnalyseToolStripMenuItem_Click", form, EventArgs.Empty);

                var performance = (PerformanceSession)Call(form, "CalculatePerformanceData", new ElvazoSession(client));
                using (var screen = new PerformanceAnalyzerScreen { Screen = Assert.Single(performance.Screens) })
                {
                    // One of the screen's controls must end with the input time line in seconds
                    // followed by a newline.
                    Assert.Contains(screen.Controls.Cast<Control>(), x => x.Text.EndsWith("Sekunden" + Environment.NewLine + "75.000 Sekunden" + Environment.NewLine));
                }
            }
        }
    }
}
