using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Tests.Client;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Requests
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
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "ELVAZO Network Client", "DucpServer.exe"));
            var started = new TaskCompletionSource<string>();
            process = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" 0") { UseShellExecute = false, RedirectStandardOutput = true } };
            process.OutputDataReceived += (s, e) => started.TrySetResult(e.Data);
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(started.Task.Wait(20000), "Der Stand-in startet nicht");
            Port = int.Parse(started.Task.Result.Split(':', ',')[1]);
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    /// <summary>
    /// Jobs 8 bis 11: die Anfragen des Servers, durch Controller und Adapter wie Program sie verbindet, gegen den Stand-in.
    /// </summary>
    public class ServerRequestTests : IClassFixture<StandInServer>, IDisposable
    {
        [DllImport("libc")]
        private static extern IntPtr dlopen(string file, int mode);

        private readonly string folder = Path.Combine(Path.GetTempPath(), "elvazo-requests-" + Guid.NewGuid().ToString("N"));
        private readonly TestView view = new TestView();
        private readonly NetworkClientController controller;

        public ServerRequestTests(StandInServer server)
        {
            Directory.CreateDirectory(folder);
            view.Port = server.Port;
            NetworkClientController.LoginInformationFile = Path.Combine(folder, "LoginInformation.xml");
            NetworkClientController.ShellLinkFolder = folder;
            NetworkClientController.DownloadFolder = Path.Combine(folder, "geladen");
            controller = new NetworkClientController { Adapter = new DUCPAdapter.DUCPAdapter(), View = view };
            view.Steps.Enqueue(Press("0000", "NAME", "Test"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Füllt Felder (Name, Wert, ...) und drückt die Taste (0000 = Eingabe)
        /// </summary>
        private static Func<ScreenStructure, ScreenAction> Press(string key, params string[] fields)
        {
            return screen =>
            {
                for (int i = 0; i < fields.Length; i += 2)
                    screen.FlatFieldList.First(x => x.Name == fields[i]).Data = fields[i + 1];
                return key == "0000" ? (ScreenAction)new EnterAction() : new FunctionAction { ChosenFunction = screen.Elements.OfType<ScreenFunction>().First(x => x.Name == key) };
            };
        }

        private string Run(string commandLine = "", params Func<ScreenStructure, ScreenAction>[] steps)
        {
            foreach (var step in steps) view.Steps.Enqueue(step);
            var session = Task.Run(() => controller.StartProgram(commandLine));
            Assert.True(session.Wait(30000), "Die Sitzung endet nicht");
            return session.Result;
        }

        private static string Field(ScreenStructure screen, string name)
        {
            return screen.FlatFieldList.First(x => x.Name == name).Data;
        }

        private static string WaitForFile(string file)
        {
            for (int i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(50);
            Thread.Sleep(100);
            return File.ReadAllText(file);
        }

        [Fact]
        public void PcFile_WritesCsv_XlsxEndsInOwnMessage()
        {
            // Excel über die ole32-Attrappe: per Pfad geladen, sonst bricht mono ab (der Client läuft mit LD_LIBRARY_PATH)
            Assert.NotEqual(IntPtr.Zero, dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libole32.so"), 2));
            string target = Path.Combine(folder, "liste");
            Run("", Press("0016"), Press("0005", "ZIEL", target), Press("0006"));

            string[] csv = File.ReadAllLines(target + ".csv");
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
            Run("", Press("0017"), Press("0006", "DATEI", local), s => { result = Field(s, "ERGEBNIS"); return Press("0007", "LADEN", "hoch.txt")(s); });

            Assert.Equal("12 Bytes aus " + local + " empfangen", result);
            Assert.Equal("Hallo Upload", File.ReadAllText(NetworkClientController.DownloadPath("hoch.txt")));
        }

        [Fact]
        public void Commands_CmdSbmConnectorAndExternalApplication()
        {
            string output = Path.Combine(folder, "cmd.txt"), script = Path.Combine(folder, "client.sh"), answer = null, external = null;
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + script + ".args\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            NetworkClientController.ClientProgram = script;
            var connector = new ScreenFunctionExternalApp { Name = "CONN", CommandLine = "SERVER Index &PGMIDX&" };
            Run("", Press("0018"), Press("0005", "BEFEHL", "echo \"Hallo $USER\" > '" + output + "'"), Press("0006", "PGMIDX", "4711"),
                s => new FunctionAction { ChosenFunction = connector },
                s => { answer = Field(s, "ANTWORT"); return new ExternalServerApplicationAction { ProgramName = "PGZAGNEXT", ListFunction = "0" }; },
                s => { external = Field(s, "ANTWORT"); return new ExitAction(); });

            Assert.Equal("Hallo " + Environment.GetEnvironmentVariable("USER") + "\n", WaitForFile(output));
            Assert.Equal("PGZAGNMENU-000-4711\n", WaitForFile(script + ".args"));
            Assert.Equal("Connector meldet: Index 4711", answer);
            Assert.Equal("Externe Anwendung PGZAGNEXT00 ausgeführt", external);
            Assert.Empty(view.Messages);
        }

        [Fact]
        public void Settings_ConfigSavedAndLoaded_LinkArchive_PolicyAndOff()
        {
            Run("", Press("0019"), Press("0005", "SCHRIFT", "2"), Press("0008"), Press("0009"));

            var config = new ConfigClient { ServerAddress = "127.0.0.1", Port = view.Port, Library = "DEMO" };
            NetworkClientController.LoadPresentationConfig(config);
            Assert.Equal("2", config.PresentationConfig.Get("FontSizeDelta"));
            Assert.Equal("PGZAGNMENU-000--", File.ReadAllText(Path.Combine(folder, "ELVAZO Demo.elvazoPgm")));
            Assert.Contains(view.Messages, x => x.StartsWith("Archivanfrage \"Rechnungen von Test\" (Archiv RECHNUNG"));
            Assert.Equal("DEMO", NetworkClientController.LoadLoginInformation().Configurations.Last().LastUserId);

            // Das Programm der Kennwortänderung (SBM PGZAGNPOLI): POL vor der Maske, OFF nach der Änderung
            view.Passwords.Enqueue("DEMO");
            Assert.Equal("DEMO", Run("PGZAGNPOLI-000-DEMO-", Press("0000", "PWD_NEU", "neuesKW1")));
            Assert.Equal(new[] { "Kennwörter haben mindestens 8 Zeichen.", "Das neue Kennwort muss sich vom alten unterscheiden." }, controller.Policy);
            Assert.Null(NetworkClientController.LoadLoginInformation().Configurations.Last().LastUserId);
            Assert.Contains(view.Messages, x => x.Contains("die gespeicherte Anmeldung wurde gelöscht"));
        }

        [Fact]
        public void Upload_MissingFile_ShowsMessageAndSendsEmptyFile()
        {
            string missing = Path.Combine(folder, "fehlt.txt"), result = null;
            Run("", Press("0017"), Press("0006", "DATEI", missing), s => { result = Field(s, "ERGEBNIS"); return new ExitAction(); });

            Assert.Equal("0 Bytes aus " + missing + " empfangen", result);
            Assert.Contains(view.Messages, x => x.StartsWith("Die Datei " + missing + " kann nicht gelesen werden"));
        }

        [Fact]
        public void Connector_ReplacesFieldsRecordKeyAndColumns()
        {
            var screen = new ScreenStructure();
            screen.Elements.Add(new ScreenField { Name = "KDNR", Data = "4711  " });
            var record = new ScreenRecord { Key = "R1" };
            record.Cells.Add(new ScreenCell("100001"));
            record.Cells.Add(new ScreenCell("Muster AG "));

            Assert.Equal("kunde.exe 4711 R1 \"Muster AG\" &9& &X&", NetworkClientController.ReplaceVariables("kunde.exe &KDNR& &KEY& \"&2&\" &9& &X&", screen, record));
            Assert.Equal("SERVER &KEY&", NetworkClientController.ReplaceVariables("SERVER &KEY&", screen, null));
        }
    }
}
