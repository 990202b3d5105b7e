/*
 * Each test runs one client session through StandInSession against the fixture's server and steers
 * it with steps: a step receives the current ScreenStructure and returns the ScreenAction to send.
 * Results are checked from outside the session. They come from files in folder or the download
 * path, field data captured inside a step, the view's messages, and configuration read back
 * through NetworkClientController.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Tests.Client;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Requests
{
    /// <summary>
    /// Jobs 8 bis 11: die Anfragen des Servers, durch Controller und Adapter wie Program sie verbindet, gegen den Stand-in.
    /// </summary>
    public class ServerRequestTests : StandInSession
    {
        /// <summary>
        /// libc's dlopen, used to load a library by its full path.
        /// </summary>
        [DllImport("libc")]
        private static extern IntPtr dlopen(string file, int mode);

        public ServerRequestTests(StandInServer server) : base(server)
        {
            // Queued when the test object is created, so it is in view.Steps before any step a
            // test passes to Run.
            view.Steps.Enqueue(Key("0000", "NAME", "Test"));
        }

        private string Run(string commandLine = "", params Func<ScreenStructure, ScreenAction>[] steps)
        {
            return Wait(Start(commandLine, steps));
        }

        /// <summary>
        /// Die Zeile, die ein Befehl in die Datei schreibt, sobald sie ganz dasteht
        /// </summary>
        private static string WaitForLine(string file)
        {
            // Polls every 50 ms for up to 30 s; a missing file reads as empty, and the text counts
            // only once it ends with "\n". A timeout returns null, which fails the caller's
            // Assert.Equal.
            for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 30000; Thread.Sleep(50))
            {
                string text = File.Exists(file) ? File.ReadAllText(file) : "";
                if (text.EndsWith("\n")) return text;
            }

            return null;
        }

        [Fact]
        public void PcFile_WritesCsv_XlsxEndsInOwnMessage()
        {
            // Excel über die ole32-Attrappe: per Pfad geladen, sonst bricht mono ab (der Client läuft mit LD_LIBRARY_PATH)
            Assert.NotEqual(IntPtr.Zero, dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libole32.so"), 2));
            string target = Path.Combine(folder, "liste");
            // ZIEL gets the path without extension; the CSV turns up as target plus ".csv".
            Run("", Key("0016"), Key("0005", "ZIEL", target), Key("0006"));

            string[] csv = File.ReadAllLines(target + ".csv");
            // The amount is formatted with "0.00" in the current culture rather than written out,
            // so the expected decimal separator follows the culture the tests run in.
            Assert.Equal(new[] { "\"Kundennummer\";\"Name\";\"Umsatz\"", "\"100001\";\"Muster AG\";" + 12500.00m.ToString("0.00") }, csv.Take(2));
            Assert.Equal(3, csv.Length);
            Assert.False(File.Exists(target + ".xlsx"));
            Assert.Contains(view.Messages, x => x.Contains("Microsoft Excel nicht installiert"));
        }

        [Fact]
        public void BinaryFiles_UploadThenDelayedDownload()
        {
            string local = Path.Combine(folder, "hoch.txt"), result = null;
            File.WriteAllText(local, "Hallo Upload");
            // The last step reads ERGEBNIS from the screen shown after the upload, then returns
            // Key's action for that same screen, asking for hoch.txt.
            Run("", Key("0017"), Key("0006", "DATEI", local), s => { result = Field(s, "ERGEBNIS").Data; return Key("0007", "LADEN", "hoch.txt")(s); });

            // "Hallo Upload" is 5 + 1 + 6 = 12 characters, hence 12 bytes.
            Assert.Equal("12 Bytes aus " + local + " empfangen", result);
            Assert.Equal("Hallo Upload", File.ReadAllText(NetworkClientController.DownloadPath("hoch.txt")));
        }

        [Fact]
        public void Commands_CmdSbmConnectorAndExternalApplication()
        {
            string output = Path.Combine(folder, "cmd.txt"), script = Path.Combine(folder, "client.sh"), answer = null, external = null;
            // The script writes its arguments into script + ".args", so the arguments the client
            // passes to ClientProgram can be checked.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + script + ".args\n");
            // Waited for, so the script is executable before the client runs it.
            Process.Start("chmod", "+x " + script).WaitForExit();
            NetworkClientController.ClientProgram = script;
            var connector = new ScreenFunctionExternalApp { Name = "CONN", CommandLine = "SERVER Index &PGMIDX&" };
            // The connector's &PGMIDX& is expected back as 4711, the PGMIDX value entered in the
            // step before.
            Run("", Key("0018"), Key("0005", "BEFEHL", "echo \"Hallo $USER\" > '" + output + "'"), Key("0006", "PGMIDX", "4711"),
                s => new FunctionAction { ChosenFunction = connector },
                s => { answer = Field(s, "ANTWORT").Data; return new ExternalServerApplicationAction { ProgramName = "PGZAGNEXT", ListFunction = "0" }; },
                s => { external = Field(s, "ANTWORT").Data; return new ExitAction(); });

            // echo ends the line with the "\n" that WaitForLine waits for; $USER must come back
            // expanded.
            Assert.Equal("Hallo " + Environment.GetEnvironmentVariable("USER") + "\n", WaitForLine(output));
            Assert.Equal("PGZAGNMENU-000-4711\n", WaitForLine(script + ".args"));
            Assert.Equal("Connector meldet: Index 4711", answer);
            Assert.Equal("Externe Anwendung PGZAGNEXT00 ausgeführt", external);
            Assert.Empty(view.Messages);
        }

        [Fact]
        public void Settings_ConfigSavedAndLoaded_LinkArchive_PolicyAndOff()
        {
            Run("", Key("0019"), Key("0005", "SCHRIFT", "2"), Key("0008"), Key("0009"));

            // A new ConfigClient with the same address, port and library gets the saved
            // FontSizeDelta back.
            var config = new ConfigClient { ServerAddress = "127.0.0.1", Port = view.Port, Library = "DEMO" };
            NetworkClientController.LoadPresentationConfig(config);
            Assert.Equal("2", config.PresentationConfig.Get("FontSizeDelta"));
            Assert.Equal("PGZAGNMENU-000--", File.ReadAllText(Path.Combine(folder, "ELVAZO Demo.elvazoPgm")));
            Assert.Contains(view.Messages, x => x.StartsWith("Archivanfrage \"Rechnungen von Test\" (Archiv RECHNUNG"));
            Assert.Equal("DEMO", NetworkClientController.LoadLoginInformation().Configurations.Last().LastUserId);

            // Das Programm der Kennwortänderung (SBM PGZAGNPOLI): POL vor der Maske, OFF nach der Änderung
            view.Passwords.Enqueue("DEMO");
            // This run starts with the program line itself as command line; its result is the
            // user.
            Assert.Equal("DEMO", Run("PGZAGNPOLI-000-DEMO-", Key("0000", "PWD_NEU", "neuesKW1")));
            // After the change the saved user is gone.
            Assert.Null(NetworkClientController.LoadLoginInformation().Configurations.Last().LastUserId);
            Assert.Contains(view.Messages, x => x.Contains("die gespeicherte Anmeldung wurde gelöscht"));
        }

        [Fact]
        public void Upload_MissingFile_ShowsMessageAndSendsEmptyFile()
        {
            string missing = Path.Combine(folder, "fehlt.txt"), result = null;
            Run("", Key("0017"), Key("0006", "DATEI", missing), s => { result = Field(s, "ERGEBNIS").Data; return new ExitAction(); });

            // A missing file goes up as 0 bytes, and the message names its path.
            Assert.Equal("0 Bytes aus " + missing + " empfangen", result);
            Assert.Contains(view.Messages, x => x.StartsWith("Die Datei " + missing + " kann nicht gelesen werden"));
        }
    }
}
