// Stand-in for the ELVAZO application server (the DUCP host), not the product's server: it listens on
// 127.0.0.1, checks the USR line against users.txt and serves the programs of the screen files in
// screens/*.ducp, answering what the client sends by the rules written there (format: README, menu.ducp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ELVAZO.Stubs.DucpServer
{
    internal static class Program
    {
        /// <summary>
        /// Aufruf: mono DucpServer.exe [Port, 0 = frei gewählt] [Ordner mit users.txt, screens/ und files/]
        /// </summary>
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4711;
            string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DucpServer");
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("DUCP-Stand-in auf 127.0.0.1:{0}, Dateien aus {1}", ((IPEndPoint)listener.LocalEndpoint).Port, Path.GetFullPath(folder));
            for (int job = 1; ; job++)
            {
                var session = new Session(listener.AcceptTcpClient(), folder, job);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// Eine Verbindung: Anmeldung, dann das angemeldete Programm Abschnitt für Abschnitt.
    /// </summary>
    internal class Session
    {
        private static readonly Regex placeholder = new Regex(@"\{([^{}:\t]+)(?::([^{}]*))?\}");
        /// <summary>Mit PCU hochgeladene Dateien, nach Dateiname; FIL liefert sie wieder aus.</summary>
        private static readonly Dictionary<string, byte[]> uploads = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        private readonly TcpClient client;
        private readonly Stream input;
        private readonly Stream output;
        private readonly string folder;
        private readonly int job;
        private readonly Dictionary<string, string> vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<string>> sections = new Dictionary<string, List<string>>();
        /// <summary>Programm, Maske und Zeitstempel des aktiven Bildschirms (für ERR).</summary>
        private string screen = "";
        /// <summary>Nach FEA mit Bit 1: jede Maske erhält ihre Anzeige-Konfiguration (CCG).</summary>
        private bool customization;

        public Session(TcpClient client, string folder, int job)
        {
            this.client = client;
            this.output = client.GetStream();
            this.input = new BufferedStream(output);
            this.folder = folder;
            this.job = job;
        }

        public void Run()
        {
            try
            {
                string next = Login();
                while (next != null)
                {
                    next = Play(next);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[{0}] Ende: {1}", job, ex.Message);
            }
            client.Close();
        }

        /// <summary>
        /// Prüft die USR-Zeile gegen users.txt (BENUTZER KENNWORT [STARTPROGRAMM]) und antwortet mit OK oder der Absage.
        /// </summary>
        private string Login()
        {
            // mono's StreamWriter (Encoding.Default = UTF-8) stellt der ersten Zeile ein BOM voran
            string[] f = Fields(ReadLine().TrimStart('\uFEFF'));
            string user = Get(f, 1).Trim(), program = Get(f, 4).Trim();
            string[] entry = File.ReadAllLines(Path.Combine(folder, "users.txt"))
                .Select(x => x.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .FirstOrDefault(x => x.Length > 1 && !x[0].StartsWith("#") && f[0] == "USR"
                    && x[0].ToUpper() == user && x[1].ToUpper() == Get(f, 2).Trim());
            if (entry == null)
                return Refuse("Benutzer oder Kennwort ist ungültig.");
            if (program == "")
                program = entry.Length > 2 ? entry[2].ToUpper() : "PGZAGNMENU";

            string[] files = Directory.GetFiles(Path.Combine(folder, "screens"), "*.ducp").OrderBy(x => x).ToArray();
            List<string> current = null;
            foreach (string line in files.SelectMany(File.ReadAllLines))
            {
                string l = line.Trim();
                if (l.StartsWith("[") && l.EndsWith("]"))
                    sections[l.Substring(1, l.Length - 2)] = current = new List<string>();
                else if (l != "" && !l.StartsWith("#") && current != null)
                    current.Add(l);
            }
            if (!sections.ContainsKey(program))
                return Refuse("Das Programm " + program + " ist nicht vorhanden.");

            vars["USER"] = user;
            vars["LIBRARY"] = Get(f, 3).Trim();
            vars["PROGRAM"] = program;
            vars["FUNCTION"] = Get(f, 5);
            vars["LSF"] = Get(f, 6);
            vars["INDEX"] = vars["REC"] = Get(f, 8).Trim();
            // Menüversion: Datum der neuesten Bildschirmdatei, Revision: Anzahl Abschnitte
            DateTime menuDate = files.Select(File.GetLastWriteTime).DefaultIfEmpty(DateTime.Now).Max();
            Send(string.Join("\t", "OK", Assembly.GetExecutingAssembly().GetName().Version.ToString(3), "DB01",
                menuDate.ToString("yyyyMMdd") + "." + sections.Count, vars["LIBRARY"], "01", "ELVAZO DUCP-Stand-in",
                DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss"), job.ToString("000000"), "4.1", ""));
            return program;
        }

        private string Refuse(string text)
        {
            Send("ERR\t" + text);
            return null;
        }

        /// <summary>
        /// Sendet die Zeilen eines Abschnitts; gibt den nächsten Abschnitt zurück (null: Sitzung zu Ende).
        /// </summary>
        private string Play(string name)
        {
            if (!sections.ContainsKey(name))
                throw new InvalidDataException("Abschnitt [" + name + "] fehlt in den Bildschirmdateien");
            foreach (string raw in sections[name])
            {
                string[] w = raw.Split(' ');
                switch (w[0])
                {
                    case "on":
                    case "help":
                    case "rules":
                        continue;
                    case "set":
                        vars[w[1]] = Subst(string.Join(" ", w.Skip(2)));
                        continue;
                    case "sleep":
                        Thread.Sleep(int.Parse(w[1]));
                        continue;
                    case "goto":
                        return w[1];
                }

                string line = Subst(raw.Replace('|', '\t').Replace("\\n", "\n"));
                Send(line);
                string[] f = line.Split('\t');
                switch (f[0])
                {
                    case "GET":
                    case "CCE":
                        return Await(name);
                    case "END":
                        return null;
                    case "BOX":
                        string target = Match(name, ReadAnswer());
                        if (target != null)
                            return target == "" ? Await(name) : target;
                        break;
                    case "DSP":
                        screen = string.Join("\t", f[1], f[2], Get(f, 6));
                        if (customization)
                            Send(string.Join("\t", "CCG", f[1], f[2], "", "*MASK", f[2]));
                        break;
                    case "TFR":
                    case "CLO":
                        screen = string.Join("\t", f[1], f[2], Get(f, 3));
                        break;
                    case "FEA":
                        customization = f[1].StartsWith("1");
                        break;
                    case "CTS":
                        vars["ROWS"] = Fields(ReadLine())[0];
                        break;
                    case "CS1":
                        vars["CHARSET"] = Fields(ReadLine())[0];
                        break;
                    case "XIX":
                        vars["XIX"] = Get(Fields(ReadLine()), 1);
                        break;
                    case "CED":
                        vars["CED" + int.Parse(f[1])] = Fields(ReadLine())[0];
                        break;
                    case "PCU":
                        Upload(f[1].Replace("&CONVERT", ""));
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Der Client hat die Kontrolle (GET, CCE): beantwortet HLP und FIL und wartet, bis eine Regel einen Abschnitt nennt.
        /// </summary>
        private string Await(string name)
        {
            while (true)
            {
                string[] a = ReadAnswer();
                string arg = Get(a, 1);
                if (a[0] == "HLP")
                {
                    Send(Subst(Help(name, arg) ?? "Zum Feld " + arg + " gibt es keine Hilfe."));
                    continue;
                }
                if (a[0] == "FIL")
                {
                    Download(arg);
                    continue;
                }
                string target = Match(name, a);
                if (target == "")
                    continue;
                if (target != null)
                    return target;
                if (a[0] == "FKT" && (arg == "EXIT" || arg == "EXSD"))
                {
                    Send(Subst("END\t{REC}"));
                    return null;
                }
                Send("STM\t" + (a[0] + " " + arg).Trim() + " ist hier nicht belegt.");
                Send("GET");
            }
        }

        /// <summary>
        /// Wendet die on-Regeln eines Abschnitts auf eine Antwort an: Zielabschnitt, "" nach einem ERR oder null.
        /// </summary>
        private string Match(string name, string[] a)
        {
            foreach (string[] w in sections[name].Select(x => x.Split(' ')))
            {
                if (w[0] == "rules")
                {
                    string target = Match(w[1], a);
                    if (target != null)
                        return target;
                }
                if (w[0] != "on" || w.Length < 4 || (w[1] != "*" && w[1] != a[0]))
                    continue;
                int i = w[2] == "goto" || w[2] == "require" ? 2 : 3;
                if (i == 3 && !w[2].Split(',').Contains(Get(a, 1)))
                    continue;
                if (w[i] == "goto")
                    return w[i + 1];
                string value;
                if (w[i] == "require" && (!vars.TryGetValue(w[i + 1], out value) || value.Trim() == ""))
                {
                    Send(Subst("ERR\t" + screen + "\t" + w[i + 1] + "\t" + string.Join(" ", w.Skip(i + 2))));
                    Send("GET");
                    return "";
                }
            }
            return null;
        }

        /// <summary>
        /// Der Hilfetext einer help-Regel für das Feld (oder *).
        /// </summary>
        private string Help(string name, string field)
        {
            foreach (string[] w in sections[name].Select(x => x.Split(' ')))
            {
                string text = w[0] == "rules" ? Help(w[1], field)
                    : w[0] == "help" && (w[1] == field || w[1] == "*") ? string.Join(" ", w.Skip(2)) : null;
                if (text != null)
                    return text;
            }
            return null;
        }

        /// <summary>
        /// Liest eine Antwort des Clients: DTA- und CCS-Zeilen werden gemerkt, die erste andere Zeile zurückgegeben.
        /// </summary>
        private string[] ReadAnswer()
        {
            while (true)
            {
                string[] f = Fields(ReadLine());
                if (f[0] == "DTA")
                    vars[f[1]] = Get(f, 2);
                else if (f[0] == "CCS")
                    vars[Get(f, 4)] = Get(f, 5);
                else
                {
                    vars["ARG"] = Get(f, 1);
                    if (f[0] == "REC")
                    {
                        vars["REC"] = Get(f, 1);
                        vars["POPUP"] = Get(f, 2);
                    }
                    return f;
                }
            }
        }

        /// <summary>
        /// PCU: die Länge, dann die Bytes der Datei; sie wird unter ihrem Namen für FIL gemerkt.
        /// </summary>
        private void Upload(string fileName)
        {
            int size = int.Parse(Fields(ReadLine())[0]);
            byte[] data = new byte[size];
            for (int read = 0; read < size; )
            {
                int n = input.Read(data, read, size - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            lock (uploads)
                uploads[Path.GetFileName(fileName.Replace('\\', '/'))] = data;
            vars["UPLOAD"] = size.ToString();
            Console.WriteLine("[{0}] < {1} Bytes", job, size);
        }

        /// <summary>
        /// FIL: sendet die Länge und die Bytes der hochgeladenen Datei oder von files/NAME (leer, wenn es keine gibt).
        /// </summary>
        private void Download(string fileName)
        {
            string key = Path.GetFileName(fileName.Replace('\\', '/'));
            string path = Path.Combine(folder, "files", key);
            byte[] data;
            lock (uploads)
                if (!uploads.TryGetValue(key, out data))
                    data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            Send(data.Length.ToString());
            output.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Ersetzt {NAME} durch den zuletzt gesendeten Wert, {NAME:vorgabe} durch die Vorgabe, solange er leer ist.
        /// </summary>
        private string Subst(string text)
        {
            return placeholder.Replace(text, m =>
            {
                string value;
                return vars.TryGetValue(m.Groups[1].Value, out value) && value != "" ? value : m.Groups[2].Value;
            });
        }

        private void Send(string line)
        {
            Console.WriteLine("[{0}] > {1}", job, line);
            byte[] data = Encoding.Default.GetBytes(line + "\r");
            output.Write(data, 0, data.Length);
        }

        private string ReadLine()
        {
            var buffer = new MemoryStream();
            for (int b = input.ReadByte(); b != 13; b = input.ReadByte())
            {
                if (b < 0)
                    throw new EndOfStreamException("Verbindung vom Client beendet");
                buffer.WriteByte((byte)b);
            }
            string line = Encoding.Default.GetString(buffer.ToArray());
            Console.WriteLine("[{0}] < {1}", job, line.StartsWith("USR") ? line.Substring(0, 15) + "**********" : line);
            return line;
        }

        /// <summary>
        /// Die Felder einer Clientzeile (jedes Feld endet mit einem Tabulator).
        /// </summary>
        private static string[] Fields(string line)
        {
            return (line.EndsWith("\t") ? line.Substring(0, line.Length - 1) : line).Split('\t');
        }

        private static string Get(string[] f, int i)
        {
            return i < f.Length ? f[i] : "";
        }
    }
}
