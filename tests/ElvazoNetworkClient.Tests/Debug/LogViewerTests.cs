using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ELVAZO.NetworkClient.Debug;
using log4net;
using log4net.Config;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Debug
{
    public class LogViewerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "elvazo-logs-" + Guid.NewGuid().ToString("N"));

        public LogViewerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // Eine Logdatei, benannt wie vom TelnoNoAppender
        private string Log(int day, int pid, bool debug, params string[] lines)
        {
            string file = Path.Combine(folder, string.Format("TelnoNo_{0}_{1}{2}.log", new DateTime(2024, 1, day, 8, 0, 0).ToFileTime(), pid, debug ? "_DEBUG" : ""));
            File.WriteAllLines(file, lines);
            return file;
        }

        private static object Call(object form, string method, params object[] args)
        {
            return typeof(DebugForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        private static string Root([CallerFilePath] string path = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", "..", ".."));
        }

        [Fact]
        public void SessionListFromLogFolder()
        {
            Log(1, int.MaxValue, true, "10 1 KEY Program - START SESSION", "90 1 KEY Program - END");
            Log(3, int.MaxValue, true, "10 1 KEY Program - START SESSION", "90 1 KEY Program - END");
            Log(2, int.MaxValue, true, "10 1 KEY Program - START SESSION", "90 1 KEY Program - END");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            Environment.SetEnvironmentVariable("ELVAZO_TEST_LOGS", folder);

            var sessions = ElvazoSessionReader.GetLast1000Sessions("%ELVAZO_TEST_LOGS%");

            Assert.Equal(new[] { 3, 2, 1 }, sessions.Select(x => x.StartTime.Day));
        }

        [Fact]
        public void ActiveEndedAndFaultyLogs()
        {
            Log(1, int.MaxValue, true, "10 1 KEY Program - START SESSION", "90 1 KEY Program - END");
            Log(2, int.MaxValue, false, "10 1 KEY Program - START SESSION", "50 1 ERROR Program - ELVAZO Network Client", "System.IO.IOException: -1 wurde empfangen.");
            Log(3, Process.GetCurrentProcess().Id, true, "10 1 KEY Program - START SESSION");

            var sessions = ElvazoSessionReader.GetLast1000Sessions(folder);

            // aktiv: der schreibende Prozess läuft noch; fehlerhaft: ohne END beendet (diese werden übermittelt)
            Assert.Equal(new[] { true, false, false }, sessions.Select(x => x.StillActive));
            Assert.Equal(new[] { false, false, true }, sessions.Select(x => x.NormallyEnded));
            Assert.Equal(new[] { true, false, true }, sessions.Select(x => x.Debug));
        }

        [Fact]
        public void LiveLinesOfActiveLog()
        {
            string file = Log(1, Process.GetCurrentProcess().Id, true, "\uFEFF10 1 KEY Program - START SESSION");
            var session = new ElvazoSession(file);
            using (var form = new DebugForm())
            {
                typeof(DebugForm).GetField("sessionList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, new List<ElvazoSession>());
                Call(form, "AddTab", session);
                var view = (ucElvazoSession)form.Controls.OfType<TabControl>().Single().TabPages[1].Tag;
                Assert.Equal(1, view.LogEntryCount);

                // die zweite Zeile wird noch geschrieben
                File.AppendAllText(file, "20 1 DEBUG Program - eins\n30 1 DEBUG Program - zw");
                Assert.True(session.ReadInfo());
                form.AppendLog(session);
                Assert.Equal(2, view.LogEntryCount);

                File.AppendAllText(file, "ei\n");
                Assert.Equal(new[] { "30 1 DEBUG Program - zwei" }, session.RetrieveNewLines());
            }
        }

        [Fact]
        public void PerformanceOfClientLog()
        {
            // log4net wie der Client es schreibt (012/App.config), nur in den Testordner
            var config = new XmlDocument();
            config.Load(Path.Combine(Root(), "012_ELVAZONetworkClient", "App.config"));
            var section = (XmlElement)config.SelectSingleNode("/configuration/log4net");
            ((XmlElement)section.SelectSingleNode("appender/file")).SetAttribute("value", folder);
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
                    Thread.Sleep(60);
                    // danach wie Adapter (TIME ...) und View (SCREEN, USER_...) bis zur ersten Eingabe und der Antwort darauf
                    foreach (string key in new[] { "TIME RECEIVING_LOGIN", "TIME RECEIVED_LOGIN", "TIME RECEIVING", "TIME RECEIVED", "TIME BUILD_SCREEN_START", "SCREEN PGM001",
                        "TIME USER_START", "TIME USER_END", "TIME SEND", "TIME WAIT_FOR_ANSWER", "TIME RECEIVING", "TIME RECEIVED", "END" })
                    {
                        logger.Key(key);
                    }
                });
                thread.Start();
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
                    performance = (PerformanceSession)Call(form, "CalculatePerformanceData", session);
                }

                PerformanceScreen screen = Assert.Single(performance.Screens);
                Assert.Equal("PGM001", screen.Name);
                Assert.Equal(new[] { PerformanceEntryType.Connecting, PerformanceEntryType.ServerAnswerTimeLogin, PerformanceEntryType.ReceivingAndCalculatingTimeLogin,
                    PerformanceEntryType.ReceivingAndCalculatingTime, PerformanceEntryType.InternalCalculationTime, PerformanceEntryType.ScreenBuildingTime,
                    PerformanceEntryType.UserInputTime }, screen.Entries.Select(x => x.EntryType).ToArray());
                Assert.InRange(screen.Entries[1].Time.TotalMilliseconds, 50, 5000);
                Assert.True(performance.Duration >= screen.TimestampEnd);
            }
            finally
            {
                repository.ResetConfiguration();
            }
        }
    }
}
