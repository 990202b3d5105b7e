namespace ELVAZO.NetworkClient.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;
    using ELVAZO.NetworkClient.Events;
    using ELVAZO.NetworkClient.FileMaker;
    using ELVAZO.NetworkClient.Model;
    using ELVAZO.NetworkClient.Model.Actions;
    using ELVAZO.NetworkClient.Model.Enums;
    using ELVAZO.NetworkClient.Resources;

    /// <summary>
    /// Die Anfragen des Servers: PC-Datei (PCA/PCD/PCE), Binärdateien (PCU, FIL), Befehle (CMD, SBM, Connectoren),
    /// Einstellungen (CCG *DDXP, POL, OFF), Verknüpfung (FLR) und Archiv (ARC).
    /// </summary>
    public partial class NetworkClientController
    {
        /// <summary>
        /// Der Client selbst: DIASPGM startet damit ein weiteres Programm in einer eigenen Sitzung
        /// </summary>
        public static string ClientProgram = Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// Ablage der Verknüpfungen (FLR): .elvazoPgm-Dateien auf dem Desktop des Benutzers
        /// </summary>
        public static string ShellLinkFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        /// <summary>
        /// Ablage der vom Server geladenen Dateien (FIL)
        /// </summary>
        public static string DownloadFolder = Path.Combine(Path.GetTempPath(), "ELVAZO");

        /// <summary>
        /// Variablen eines Connectors: &amp;FELD&amp; = Wert des Feldes, &amp;KEY&amp; = Schlüssel und &amp;1&amp;, &amp;2&amp;... = Spalten des gewählten Satzes
        /// </summary>
        private static readonly Regex connectorVariable = new Regex("&([^&\\s]+)&");

        private static readonly FieldInfo configValues = typeof(ConfigBase).GetField("values", BindingFlags.NonPublic | BindingFlags.Instance);

        private List<string> fileDownloadLines;

        private string downloadFile;

        private DelayedDownloadAction downloadAction;

        /// <summary>
        /// Lokaler Pfad einer vom Server geladenen Datei
        /// </summary>
        public static string DownloadPath(string fileName)
        {
            return Path.Combine(DownloadFolder, Path.GetFileName(fileName.Replace('\\', '/')));
        }

        /// <summary>
        /// Die gespeicherte Anzeige-Konfiguration einer Serverkonfiguration (neben den Serverkonfigurationen)
        /// </summary>
        public static string PresentationConfigFile(ConfigClient config)
        {
            return Path.Combine(Path.GetDirectoryName(LoginInformationFile), "Presentation_" + string.Join("_", config.Name.Split(Path.GetInvalidFileNameChars())) + ".xml");
        }

        /// <summary>
        /// Lädt die gespeicherte Anzeige-Konfiguration wieder in die Serverkonfiguration (ohne Datei bleibt sie, wie sie ist)
        /// </summary>
        public static void LoadPresentationConfig(ConfigClient config)
        {
            string file = PresentationConfigFile(config);
            if (!File.Exists(file)) return;
            config.PresentationConfig = config.PresentationConfig ?? new ConfigPresentation();
            using (var stream = File.OpenRead(file))
            {
                foreach (string[] entry in (string[][])new XmlSerializer(typeof(string[][])).Deserialize(stream))
                {
                    (entry[0] == "" ? config.PresentationConfig : (ConfigBase)config.PresentationConfig.GetOrCreateWorkstationConfig(entry[0])).SetValue(entry[1], entry[2]);
                }
            }
        }

        /// <summary>
        /// Ersetzt die Variablen eines Connectors aus dem aktuellen Bildschirm und Satz; unbekannte bleiben stehen
        /// </summary>
        internal static string ReplaceVariables(string source, ScreenStructure screen, ScreenRecord record)
        {
            return connectorVariable.Replace(source ?? "", m =>
            {
                string name = m.Groups[1].Value;
                int column;
                ScreenField field = screen == null ? null : screen.Elements.FindScreenField(x => x.Name == name);
                if (field != null) return (field.Data ?? "").Trim();
                if (record != null && name == "KEY") return record.Key;
                if (record != null && int.TryParse(name, out column) && column > 0 && column <= record.Cells.Count) return record.Cells[column - 1].Text.Trim();
                return m.Value;
            });
        }

        /// <summary>
        /// Ein vorgemerkter Download (CMD DOWNLOAD...) wird ausgeführt, sobald der Client Daten nachladen kann: die Aktion dafür, sonst null
        /// </summary>
        private ScreenAction StartDelayedDownload(RequestScreenEventArgs e)
        {
            var sessionData = e.SessionData;
            string fileName = sessionData.DelayedDownload;
            if (!e.CanRetrieveAdditionalData || string.IsNullOrEmpty(fileName)) return null;
            downloadAction = sessionData.DelayedDownloadAction;
            sessionData.DelayedDownload = null;
            sessionData.DelayedDownloadAction = DelayedDownloadAction.None;
            downloadFile = DownloadPath(fileName);
            if (downloadAction == DelayedDownloadAction.Prompt)
            {
                var dialog = new ScreenDialogSave { Title = "Datei speichern", Filename = downloadFile };
                if (View.ShowDialog(sessionData, dialog) is ExitAction) return null;
                downloadFile = dialog.Filename;
            }

            logger.ClientFormat("Die Datei {0} wird nach {1} geladen...", fileName, downloadFile);
            Directory.CreateDirectory(Path.GetDirectoryName(downloadFile));
            return new LoadBinaryFileAction { FileName = fileName, TargetStream = File.Create(downloadFile) };
        }

        private void Adapter_FileDownloadStarted(object sender, NetworkClientEventArgs e)
        {
            fileDownloadLines = new List<string> { e.SessionData.FileDownloadData };
        }

        private void Adapter_FileDownloadRecordReceived(object sender, NetworkClientEventArgs e)
        {
            fileDownloadLines.Add(e.SessionData.FileDownloadData);
        }

        /// <summary>
        /// PCE: die gesammelten Zeilen (Kopf PCA, Sätze PCD) werden mit FileMaker in die Zieldatei geschrieben, der Typ folgt ihrer Endung
        /// </summary>
        private void Adapter_FileDownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            var parameter = e.FileDownloadParameter;
            string targetFile = parameter.Zieldatei;
            if (string.IsNullOrEmpty(targetFile))
            {
                var dialog = new ScreenDialogSave { Title = "PC-Datei speichern", Filter = "CSV|*.csv|Excel|*.xlsx|Access|*.accdb|XML|*.xml|Text|*.txt|PRN|*.prn|DAT|*.dat", FilterIndex = 1, Filename = parameter.ProgrammName + "_" + parameter.Listenvariante + ".csv" };
                if (View.ShowDialog(e.SessionData, dialog) is ExitAction) return;
                targetFile = dialog.Filename;
            }

            string sourceFile = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(sourceFile, fileDownloadLines, Encoding.GetEncoding(1252));
                using (ITargetFile target = TargetFileFactory.GetInstance(Path.GetExtension(targetFile).TrimStart('.')))
                {
                    target.Init(targetFile, parameter.ProgrammName, parameter.Listenvariante);
                    FileConverter.ConvertFile(sourceFile, target);
                }

                logger.ClientFormat("Die PC-Datei {0} wurde geschrieben ({1} Sätze).", targetFile, fileDownloadLines.Count - 1);
            }
            catch (NotSupportedException ex)
            {
                // Excel, Access oder ein unbekannter Typ: die eigene Meldung, die Sitzung geht weiter
                logger.DebugException(ex, "Die PC-Datei " + targetFile + " wurde nicht geschrieben.");
                View.DisplayError(e.SessionData, ex.Message);
            }
            finally
            {
                File.Delete(sourceFile);
                fileDownloadLines = null;
            }
        }

        /// <summary>
        /// PCU: die lokale Datei wird hochgeladen; kann sie nicht gelesen werden, erhält der Server eine leere Datei
        /// </summary>
        private void Adapter_BinaryFileRequested(object sender, BinaryFileRequestedEventArgs e)
        {
            logger.ClientFormat("Die Datei {0} wird hochgeladen...", e.FileName);
            try
            {
                e.BinaryStream = File.OpenRead(e.FileName);
            }
            catch (Exception ex)
            {
                logger.DebugException(ex, "Die Datei " + e.FileName + " kann nicht gelesen werden.");
                View.DisplayError(e.SessionData, "Die Datei " + e.FileName + " kann nicht gelesen werden: " + ex.Message);
            }
        }

        /// <summary>
        /// FIL: die geladene Datei wird geöffnet (DOWNLOADPRINT: gedruckt); das Bild eines Bildelements zeigt die Maske,
        /// fehlt es auf dem Server, bleibt keine leere Datei liegen
        /// </summary>
        private void Adapter_BinaryFileLoaded(object sender, BinaryFileLoadedEventArgs e)
        {
            string file = downloadFile ?? DownloadPath(e.FileName);
            if (downloadFile == null)
            {
                if (new FileInfo(file).Length == 0) File.Delete(file);
                return;
            }

            bool print = downloadAction == DelayedDownloadAction.Print;
            downloadFile = null;
            downloadAction = DelayedDownloadAction.None;
            try
            {
                Process.Start(new ProcessStartInfo(file) { Verb = print ? "print" : "" });
            }
            catch (Exception ex)
            {
                logger.DebugException(ex, "Die Datei " + file + " konnte nicht geöffnet werden.");
                View.DisplayError(e.SessionData, "Die Datei " + e.FileName + " wurde nach " + file + " geladen, kann aber nicht geöffnet werden: " + ex.Message);
            }
        }

        /// <summary>
        /// CMD, SBM und Connectoren: "DIASPGM PROGRAMM-FL0-INDEX" startet das Programm in einem weiteren Client, sonst wird der Befehl in der Shell ausgeführt
        /// </summary>
        private void Adapter_ExecuteCommand(object sender, NetworkClientEventArgs e)
        {
            string command = e.SessionData.Command.Trim();
            logger.ClientFormat("Befehl wird ausgeführt: {0}", command);
            try
            {
                if (command.StartsWith("DIASPGM ", StringComparison.OrdinalIgnoreCase))
                    Process.Start(ClientProgram, "\"" + command.Substring(8).Trim() + "\"");
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start("/bin/sh", "-c \"" + command.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                else
                    Process.Start("cmd.exe", "/c " + command);
            }
            catch (Exception ex)
            {
                logger.DebugException(ex, "Der Befehl konnte nicht ausgeführt werden.");
                View.DisplayError(e.SessionData, "Der Befehl " + command + " konnte nicht ausgeführt werden: " + ex.Message);
            }
        }

        private void Adapter_ReplaceVars(object sender, ReplaceVarsEventArgs e)
        {
            e.TargetString = ReplaceVariables(e.SourceString, e.CurrentScreen, e.CurrentRecord);
        }

        /// <summary>
        /// CCG *DDXP: die Anzeige-Konfiguration wird neben den Serverkonfigurationen gespeichert (LoadPresentationConfig lädt sie wieder)
        /// </summary>
        private void Adapter_SaveConfig(object sender, NetworkClientEventArgs e)
        {
            var config = e.SessionData.ConfigClient;
            string[][] entries = new ConfigBase[] { config.PresentationConfig }.Concat(config.PresentationConfig.WorkstationPresentationConfigurations)
                .SelectMany(c => ((Dictionary<string, string>)configValues.GetValue(c)).Select(x => new[] { c is ConfigPresentationSpecific ? ((ConfigPresentationSpecific)c).ClientConfig : "", x.Key, x.Value }))
                .ToArray();
            Directory.CreateDirectory(Path.GetDirectoryName(LoginInformationFile));
            using (var stream = File.Create(PresentationConfigFile(config)))
            {
                new XmlSerializer(typeof(string[][])).Serialize(stream, entries);
            }

            logger.ClientFormat("Die Anzeige-Konfiguration von {0} wurde gespeichert ({1} Werte).", config.Name, entries.Length);
        }

        private void Adapter_PolicyReceived(object sender, NetworkClientEventArgs e)
        {
            logger.ClientFormat("Richtlinien empfangen: {0}", string.Join(" / ", e.SessionData.Policy));
        }

        /// <summary>
        /// OFF (nach einer Kennwortänderung): der gemerkte Benutzer und die beim Sessionmanager gemeldete Anmeldung werden vergessen
        /// </summary>
        private void Adapter_ClearRememberedLogin(object sender, NetworkClientEventArgs e)
        {
            e.SessionData.ConfigClient.LastUserId = null;
            SaveLoginInformation(loginInformation);
            ResourceProvider.RemoveSession();
            logger.ClientFormat("Die gespeicherte Anmeldung für {0} wurde gelöscht.", e.SessionData.ConfigClient.Name);
        }

        /// <summary>
        /// FLR: eine Verknüpfung auf das Programm dieser Sitzung (.elvazoPgm, "PROGRAMM-FL0-INDEX-")
        /// </summary>
        private void Adapter_CreateShellLink(object sender, CreateShellLinkEventArgs e)
        {
            var sessionData = e.SessionData;
            string file = Path.Combine(ShellLinkFolder, e.FileName + ".elvazoPgm");
            Directory.CreateDirectory(ShellLinkFolder);
            File.WriteAllText(file, sessionData.LoginProgram + "-" + sessionData.LoginFkt + sessionData.LoginLsf + "0-" + sessionData.LoginIdx + "-");
            logger.ClientFormat("Die Verknüpfung {0} wurde angelegt.", file);
        }

        /// <summary>
        /// ARC: ein Archivprogramm ist auf dieser Arbeitsstation nicht eingerichtet, die Anfrage wird protokolliert und gemeldet
        /// </summary>
        private void Adapter_ArchiveRequest(object sender, ArchiveRequestEventArgs e)
        {
            var request = e.ArchiveRequest;
            logger.ClientFormat("Archivanfrage: Archiv {0}, Dokumentklasse {1}, Felder {2}, Bedingung {3}", request.Archive, request.DocumentClass, request.Fields, request.Condition);
            View.DisplayError(e.SessionData, "Archivanfrage \"" + request.Description + "\" (Archiv " + request.Archive + ", " + request.Condition + "): auf dieser Arbeitsstation ist kein Archivprogramm eingerichtet.");
        }
    }
}
