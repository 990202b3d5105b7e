/*
 * Plays the server side of DUCP sessions over loopback. Each test listens on a free port, runs the
 * adapter's RunTerminalServerSession on its own thread, and reads the client's CR-terminated
 * lines. It answers with scripted records: the OK line after the login, the screen records and
 * GET. RequestScreenEvent lets a test read the fields shown and set the action whose DTA and FKT
 * lines the server reads back. Exceptions on the client thread are kept and asserted null after
 * Join.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using Xunit;
using Adapter = ELVAZO.NetworkClient.DUCPAdapter.DUCPAdapter;

namespace ELVAZO.NetworkClient.Tests.Protocol
{
    /// <summary>
    /// Eine ganze DUCP-Sitzung über 127.0.0.1: Login, Bildschirm, Antwort, Ende.
    /// Zeilen sind TAB-getrennt und enden mit CR (kein LF).
    /// </summary>
    public class DucpSessionTests
    {
        /// <summary>
        /// The values are given in lower case; the login line shows them upper-cased and padded to
        /// ten characters.
        /// </summary>
        internal static SessionData NewSession(int port)
        {
            return new SessionData
            {
                ConfigClient = new ConfigClient { ServerAddress = "127.0.0.1", Port = port, Library = "elvlib" },
                LoginUserId = "hans", LoginPassword = "geheim", LoginProgram = "pgm001",
                LoginFkt = "", LoginLsf = "", LoginIdx = "", LoginLicenseKey = ""
            };
        }

        /// <summary>
        /// A screen for program PGM001, mask M_KUNDE, with three fields holding values and two
        /// function keys. Only KUNDE and ORT come back in the answer.
        /// </summary>
        internal static readonly string[] Screen =
        {
            "DSP\tPGM001\tM_KUNDE\t\t1\tKundenstamm\t20240115083000",
            "FRM\tRAHMEN1\tA1\tJ5",
            "FLD\tKUNDE\t10\t10\tA\t1\t0\t0\tKunde\t\t\tB2\tB\t0\t\t4711\t",
            "FLD\tNAME\t30\t30\tA\t1\t0\t0\tName\t\t\t*KUNDE\tP\t0\t\tMuster AG\t",
            "FLD\tORT\t20\t20\tA\t1\t0\t0\tOrt\t\t\tB3\tB\t0\t\tBern\t",
            "FKT\t0003\tEnde\t\t3\t",
            "FKT\t0004\tSuchen\tKUNDE\t4\t1\t",
        };

        private static string ReadLine(NetworkStream stream)
        {
            var bytes = new List<byte>();
            int b;
            // Reads byte by byte up to CR (13); a LF would stay part of the line, and -1 means the
            // client closed the connection.
            while ((b = stream.ReadByte()) != 13)
            {
                if (b == -1) throw new Exception("Verbindung geschlossen");
                bytes.Add((byte)b);
            }
            // Encoding.Default is also what encodes the lines in Send.
            return Encoding.Default.GetString(bytes.ToArray());
        }

        private static void Send(NetworkStream stream, IEnumerable<string> lines)
        {
            // Every line gets its CR, including the last one.
            byte[] data = Encoding.Default.GetBytes(string.Concat(lines.Select(x => x + "\r")));
            stream.Write(data, 0, data.Length);
        }

        [Fact]
        public void Session_LoginScreenEnterEnd_OverTcp()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            SessionData session = NewSession(((IPEndPoint)listener.LocalEndpoint).Port);
            var adapter = new Adapter();
            bool loggedOn = false;
            string shownScreen = null;
            adapter.LoggedOn += (s, e) => loggedOn = true;
            adapter.RequestScreenEvent += (s, e) =>
            {
                ScreenStructure screen = e.SessionData.Screens.Last();
                shownScreen = screen.ProgramName + "/" + screen.MaskName + "/" + string.Join(",", screen.FlatFieldList.Select(x => x.Name + "=" + x.Data));
                // Changes the first field from 4711 to 4712 before sending Enter.
                screen.FlatFieldList[0].Data = "4712";
                e.Action = new EnterAction();
            };
            Exception clientError = null;
            var client = new Thread(() => { try { adapter.RunTerminalServerSession(session); } catch (Exception ex) { clientError = ex; } });
            client.Start();

            string login;
            var answer = new List<string>();
            // Waiting with a timeout makes a client that never connects fail within 10 s, with its
            // exception in the message.
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(10000), "kein Verbindungsaufbau: " + clientError);
            using (TcpClient server = accept.Result)
            {
                // A 10 s receive timeout makes ReadLine throw instead of blocking forever.
                server.ReceiveTimeout = 10000;
                NetworkStream stream = server.GetStream();
                // unter mono ist Encoding.Default UTF-8: der StreamWriter des Clients schickt zuerst ein BOM
                login = ReadLine(stream).TrimStart('\uFEFF');
                Send(stream, new[] { "OK\t1.0.0\tDB01\t20240115-7\tELVLIB    \tBH\tTestsystem\t2024-01-15-08.30.00\t123456\t4.20" }
                    .Concat(Screen).Concat(new[] { "GET" }));
                // The client's answer ends with its FKT line, so reading stops there.
                do answer.Add(ReadLine(stream)); while (!answer.Last().StartsWith("FKT"));
                // END with an index ends the session; the client stores it in TerminatingUBIDX.
                Send(stream, new[] { "END\tUBIDX1" });
                Assert.True(client.Join(10000));
            }
            listener.Stop();

            Assert.Null(clientError);
            Assert.Equal("USR\tHANS      \tGEHEIM    \tELVLIB    \tPGM001    \t\t\t1\t" + new string(' ', 28) + "\t"
                + new string(' ', 20) + "\t" + new string(' ', 16) + "\t h  \t", login);
            Assert.True(loggedOn);
            Assert.Equal("123456", session.SessionJobNumber);
            Assert.Equal("PGM001/M_KUNDE/KUNDE=4711,NAME=Muster AG,ORT=Bern", shownScreen);
            // The changed KUNDE, the unchanged ORT and FKT 0000 for Enter; NAME is not sent back.
            Assert.Equal(new[] { "DTA\tKUNDE\t4712\t", "DTA\tORT\tBern\t", "FKT\t0000\t" }, answer);
            Assert.True(session.Terminating);
            Assert.Equal("UBIDX1", session.TerminatingUBIDX);
        }

        /// <summary>
        /// Startet die Sitzung des Clients in einem eigenen Thread und gibt die Verbindung des Servers nach dem Login zurück
        /// </summary>
        private static TcpClient Connect(Adapter adapter, Action<Exception> failed, out Thread client, params string[] lines)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SessionData session = NewSession(((IPEndPoint)listener.LocalEndpoint).Port);
            adapter.LoggedOn += (s, e) => { };
            Exception error = null;
            client = new Thread(() => { try { adapter.RunTerminalServerSession(session); } catch (Exception ex) { failed(error = ex); } });
            client.Start();
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(10000), "kein Verbindungsaufbau: " + error);
            TcpClient server = accept.Result;
            // One connection is enough, so the listener stops right after accepting it.
            listener.Stop();
            server.ReceiveTimeout = 10000;
            // The login line is read and discarded so the OK answer follows it.
            ReadLine(server.GetStream());
            Send(server.GetStream(), new[] { "OK\t1.0.0\tDB01\t20240115-7\tELVLIB    \tBH\tTestsystem\t2024-01-15-08.30.00\t123456\t4.20" }.Concat(lines));
            return server;
        }

        [Fact]
        public void Session_UploadThenNextRequest_AnswerFollowsTheFile()
        {
            var adapter = new Adapter();
            // 4 << 20 = 4,194,304 bytes, all 'A'.
            byte[] file = Enumerable.Repeat((byte)'A', 4 << 20).ToArray(), received = new byte[file.Length];
            // Supplies the stream the client sends when the server asks for a file with PCU.
            adapter.BinaryFileRequested += (s, e) => e.BinaryStream = new MemoryStream(file);
            Exception clientError = null;
            string size, next;
            using (TcpClient server = Connect(adapter, ex => clientError = ex, out Thread client, "PCU\tdatei.txt", "CS1"))
            {
                NetworkStream stream = server.GetStream();
                // The client first sends a size line "<length>\t", then the raw bytes, then its
                // reply to CS1.
                size = ReadLine(stream);
                // Read may return fewer bytes than asked, so the loop continues until the whole
                // length has arrived; 0 means the connection closed.
                for (int read = 0, n; read < received.Length; read += n)
                    if ((n = stream.Read(received, read, received.Length - read)) == 0) throw new IOException("Verbindung geschlossen");
                next = ReadLine(stream);
                Send(stream, new[] { "END\tUBIDX1" });
                Assert.True(client.Join(10000));
            }

            Assert.Null(clientError);
            Assert.Equal(file.Length + "\t", size);
            // Any byte other than 'A' among the file bytes would show the reply to CS1 mixed into
            // the file.
            Assert.True(received.All(x => x == 'A'), "Die Datei kommt nicht unvermischt");
            Assert.StartsWith(" !\"#$%", next);
        }

        [Fact]
        public void Session_ServerGoneWhileScreenShown_WatchdogEndsTheSession()
        {
            var adapter = new Adapter();
            string message = null;
            adapter.RequestScreenEvent += (s, e) =>
            {
                // A second call carries the watchdog's message; only its text is recorded.
                if (e.SessionData.Message != null)
                {
                    message = e.SessionData.Message.Text;
                    return;
                }
                // der Benutzer lässt die Maske stehen: nach zehn Prüfungen im Sekundentakt bricht der Überwachungsjob ab
                Thread.Sleep(20000);
                e.Action = new EnterAction();
            };
            Exception clientError = null;
            Thread client;
            // The server side is disposed after one second while the handler still sleeps, so the
            // connection is gone before the client answers.
            using (Connect(adapter, ex => clientError = ex, out client, Screen.Concat(new[] { "GET" }).ToArray()))
                Thread.Sleep(1000);

            // 30 s leaves room for the handler's 20 s sleep before the client thread ends.
            Assert.True(client.Join(30000));
            Assert.Null(clientError);
            Assert.StartsWith("Der Überwachungsjob hat festgestellt", message);
        }
    }
}
