/*
 * Runs one DUCP client session over TCP. It connects, sends the login line and parses the reply,
 * then reads the server's byte stream in a loop. Each CR-terminated line goes to the protocol
 * parser, except when an answer mode selects a single plain line or a length-prefixed binary
 * block. Each completed server action is dispatched through DoServerAction, which raises the
 * client's events and builds the answer lines sent back. ComposeScreenAnswer can switch the answer
 * mode for the next reply through ChangeAnswerMode, or queue automatic answers for a later action
 * type. A background watchdog polls the socket while the client is busy and aborts the session
 * thread after about ten consecutive failed checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Events;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.DUCPAdapter.ServerActions;
using System.Threading;

namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Der DUCP Adapter bindet einen ELVAZO UI Server an einen ELVAZO UI Client an. Als Protokoll wird DUCP verwendet.
    /// </summary>
    public class DUCPAdapter : INetworkClientAdapter
    {
        /// <summary>
        /// Der Logger dieser Klasse
        /// </summary>
        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Nach einer Antwort anzurufende Prozedur
        /// </summary>
        private delegate ServerAction AnswerCallbackDelegate(SessionData sessionData, object customData, string simpleLine);

        /// <summary>
        /// Die jeweils letzte zwischengespeicherte Serverantwort
        /// </summary>
        private ServerAction lastServerAction = null;

        /// <summary>
        /// Der Thread in dem die Kommunikation mit dem Server stattfindet
        /// </summary>
        private Thread ducpThread = null;

        /// <summary>
        /// Die automatisch zu sendenden Serverantworten, je nach erhaltenem Befehl.
        /// </summary>
        private Dictionary<Type, Queue<List<ServerAnswer>>> storedServerAnswers = new Dictionary<Type, Queue<List<ServerAnswer>>>();

        /// <summary>
        /// Der Übergabeparameter für die CTS-Aktion
        /// ist der gewünschte Breitenindex
        /// </summary>
        public event EventHandler<ContainerSizeRequestedEventArgs> ContainerSizeRequestedEvent = null;

        /// <summary>
        /// Der Übergabeparameter für die XIX-Aktion
        /// ist der gewünschte Breitenindex
        /// </summary>
        public event EventHandler<ExtendedIndexRequestedEventArgs> ExtendedIndexRequestedEvent = null;

        /// <summary>
        /// Der Übergabeparameter für die CTS- sowie die XIX-Aktion
        /// ist der gewünschte Breitenindex
        /// </summary>
        public event EventHandler<RequestScreenEventArgs> RequestScreenEvent = null;

        /// <summary>
        /// Der Übergabeparameter für CHS ist ein Array, in dem jede gewünschte
        /// Zeichenposition gesetzt ist.
        /// </summary>
        public event EventHandler<InvalidCharSetEventArgs> InvalidCharSetEvent = null;

        /// <summary>
        /// Eventhandler des Clients, um alle relevanten
        /// Statusinformationen anzuzeigen (Status + NP)
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> ShowStatusEvent = null;

        /// <summary>
        /// Übergabeparameter ist der angemeldete Benutzer
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> LoggedOn = null;

        /// <summary>
        /// Übergabeparameter ist der zu startende Befehl
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> ExecuteCommand = null;

        /// <summary>
        /// Trigger, um die Login-Daten zu löschen
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> ClearRememberedLogin = null;

        /// <summary>
        /// Übergabeparameter ist ein Array mit allen Daten
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> PolicyReceived = null;

        /// <summary>
        /// Für einen Connector gibt es Variablen, die mit einer
        /// Laufzeitvariable ersetzt werden müssen. Übergabeparameter ist
        /// die daraus gebildete Befehlszeile.
        /// </summary>
        public event EventHandler<ReplaceVarsEventArgs> ReplaceVars = null;

        /// <summary>
        /// Übergabeparameter ist das Downloadverzeichnis
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> FileDownloadStarted = null;

        /// <summary>
        /// Übergabeparameter ist ein Satz Kommandos
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> FileDownloadRecordReceived = null;

        /// <summary>
        /// Übergabeparameter ist ein Datentyp mit abschliessenden Kommandos
        /// </summary>
        public event EventHandler<FileDownloadCompletedEventArgs> FileDownloadCompleted = null;

        /// <summary>
        /// Übergabeparameter ist ein Shortcut
        /// </summary>
        public event EventHandler<CreateShellLinkEventArgs> CreateShellLink = null;

        /// <summary>
        /// Übergabeparameter ist die aktuelle Konfiguration
        /// </summary>
        public event EventHandler<NetworkClientEventArgs> SaveConfig = null;

        /// <summary>
        /// Übergabeparameter ist ein Archiv
        /// </summary>
        public event EventHandler<ArchiveRequestEventArgs> ArchiveRequest = null;

        /// <summary>
        /// Übergabeparameter ist eine lokal zu öffnende Datei
        /// </summary>
        public event EventHandler<BinaryFileLoadedEventArgs> BinaryFileLoaded = null;

        /// <summary>
        /// Übergabeparameter ist der Dateiname
        /// </summary>
        public event EventHandler<BinaryFileRequestedEventArgs> BinaryFileRequested = null;

        /// <summary>
        /// Der DUCP-Anwendungsserver ist für den Client ein blackbox-Dienst.
        /// Er erwartet eine korrekte Befehlsfolge vom Client und beantwortet
        /// dafür seinerseits in anderem Stil. So ist es unnötig einen Menüstil zu
        /// pflegen oder andere Funktionen zu kennen, die ausserhalb dieses Dienstes
        /// liegen. So kann der Client für beliebige Aufgaben benutzt werden.
        /// Das Ziel ist dann, ein konkret gesteuerter Ablauf auf der anderen Seite.
        /// Es lässt sich auch unabhängig von konkreten Sprachen-/Plattformen-Umsetzungen
        /// arbeiten, wenn mit der Prozesskommunikationsschicht ein von der GUI
        /// völlig gekapselter Kommunikationskern vorhanden ist.
        /// </summary>
        /// <param name="sessionData">Die allgemeinen Sessiondaten</param>
        public void RunTerminalServerSession(SessionData sessionData)
        {
            // Declared outside the try blocks so the finally block at the end can close the
            // stream, whichever exit path is taken.
            NetworkStream networkStream = null;
            StreamWriter networkStreamWriter = null;
            // The current thread is stored so WatchDog can abort it. The whole session therefore
            // runs synchronously on the calling thread, and this method returns only when the
            // session ends or fails.
            ducpThread = Thread.CurrentThread;
            try
            {
                // Holds the bytes of the line being received. It is replaced by a fresh stream
                // after each complete line instead of being cleared.
                MemoryStream buffer = null;
                ProtocolParserData parserData = null;
                try
                {
                    // 2048 is only the initial capacity; a longer line makes the MemoryStream
                    // grow.
                    buffer = new MemoryStream(2048);
                    parserData = new ProtocolParserData();
                    // The parser needs an empty element stack before the first ParseLine call,
                    // which uses parserData across lines.
                    parserData.ElementStack = new Stack<ScreenElement>();

                    // Makes the "TIME ..." key log entry appear only for the first byte of each
                    // wait, not for every byte read.
                    bool timeSignaled = false;
                    try
                    {
                        logger.Key("TIME CONNECTING");
                        logger.Debug("Die Verbindung wird hergestellt...");
                        // Stored in a field rather than a local because WatchDog polls the same
                        // socket from its own thread.
                        tcpSocket = new TcpClient();

                        // Anpassung der KeepAlive-Einstellungen zur schnelleren Stillstandserkennung
                        int keepAliveOnOffSize = 4;     // 4 Byte für den Ein/Aus Schalter
                        // The three values follow the Windows tcp_keepalive layout: on/off flag,
                        // idle time before the first probe, and interval between probes, both in
                        // milliseconds.
                        uint keepAliveOnOff = 1;        // Wert für Ein
                        // With these values, a silent connection is probed after 30 seconds of
                        // idle time and then every 2 seconds, so a dead peer shows up sooner than
                        // with system defaults.
                        uint keepAliveTime = 30000;     // 30 Sekunden
                        uint keepAliveInterval = 2000;  // 2 Sekunden
                        // 3 * 4 = 12 bytes: the on/off flag at offset 0, the time at offset 4 and
                        // the interval at offset 8.
                        byte[] keepAliveValues = new byte[keepAliveOnOffSize * 3];  // drei Parameter: on/off, Zeit, Interval
                        // BitConverter.GetBytes on a uint returns exactly 4 bytes in machine byte
                        // order, so each value fills its 4-byte slot.
                        Array.Copy(BitConverter.GetBytes(keepAliveOnOff), 0, keepAliveValues, 0, keepAliveOnOffSize);        // on/off setzen
                        Array.Copy(BitConverter.GetBytes(keepAliveTime), 0, keepAliveValues, keepAliveOnOffSize, keepAliveOnOffSize);       // On/Off + 4 --> Zeit
                        Array.Copy(BitConverter.GetBytes(keepAliveInterval), 0, keepAliveValues, keepAliveOnOffSize * 2, keepAliveOnOffSize); // On/Off + 4 + 4 --> Interval
                        // Applies the keep-alive settings to the socket before connecting.
                        // IOControl with KeepAliveValues is a Windows socket control code.
                        tcpSocket.Client.IOControl(IOControlCode.KeepAliveValues, keepAliveValues, null);

                        // Verbindung herstellen
                        tcpSocket.Connect(sessionData.ConfigClient.ServerAddress, sessionData.ConfigClient.Port);
                        // The network stream is read byte by byte below and also receives raw
                        // binary data, while the writer is used for text answers on top of the
                        // same stream.
                        networkStream = tcpSocket.GetStream();
                        // Encoding.Default is the system ANSI codepage on .NET Framework, so each
                        // character is written as one byte. This matches the reader, which decodes
                        // lines with the same encoding.
                        networkStreamWriter = new StreamWriter(networkStream, Encoding.Default);
                        // With NewLine set to CR, every WriteLine ends with byte 13, the same
                        // terminator the reading loops use to split the server's lines.
                        networkStreamWriter.NewLine = "\r";

                        // Watchdog-Thread starten, der prüft ob die Verbindung noch lebt
                        new Thread(new ThreadStart(WatchDog)) { Name = "WatchDog", IsBackground = true }.Start();
                    }
                    catch (Exception ex)
                    {
                        // Any failure during socket setup, connect or stream creation closes the
                        // socket and is reported as LoginFailedException with the original error
                        // as inner exception.
                        if (tcpSocket != null) tcpSocket.Close();
                        throw new LoginFailedException("Fehler beim Verbindungsaufbau", ex);
                    }

                    logger.Debug("Die Logindaten werden gesendet...");
                    logger.Key("TIME SEND_LOGIN");
                    // The login line is the first thing sent. The server's first CR-terminated
                    // line is taken as the login answer.
                    networkStreamWriter.WriteLine(ProtocolParser.ComposeLogin(sessionData));
                    networkStreamWriter.Flush();

                    // receivedData is an int so that -1 (end of stream) can be told apart from the
                    // byte values 0 to 255.
                    int receivedData = 0;
                    bool endOfLine = false;
                    timeSignaled = false;
                    do
                    {
                        // Reads until the first CR. The CR itself is not stored, so loginAnswer
                        // holds only the payload.
                        receivedData = networkStream.ReadByte();
                        if (!timeSignaled)
                        {
                            logger.Key("TIME RECEIVING_LOGIN");
                            timeSignaled = true;
                        }
                        // ReadByte returns -1 when the server closed the connection. The
                        // IOException is caught below and ends the session with an error message.
                        if (receivedData == -1) throw new IOException("-1 wurde empfangen.");
                        if (receivedData == 13)
                            endOfLine = true;
                        else
                            buffer.WriteByte((byte)receivedData);
                    }
                    while (!endOfLine);
                    logger.Key("TIME RECEIVED_LOGIN");
                    // GetBuffer returns the whole internal array, which is usually larger than the
                    // data, so the decode is limited to buffer.Length bytes.
                    string loginAnswer = Encoding.Default.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
                    // Starts an empty buffer so the first protocol line does not include the login
                    // answer.
                    buffer = new MemoryStream(2048);

                    logger.Debug("Eine Rückmeldung wurde empfangen, die Antwortdaten werden geparst...");
                    // ParseLogin fills sessionData from the answer. An exception it throws leaves
                    // through the general catch at the end and is rethrown.
                    ProtocolParser.ParseLogin(sessionData, loginAnswer);

                    // Dem Client mitteilen, dass der Login erfolgreich verlief
                    LoggedOn(this, new NetworkClientEventArgs(sessionData));

                    // Lesevorgang mit Zerlegung in Befehle.
                    ServerAction serverAction = null;
                    // timeSignaled is reset here and after each dispatched action, so the
                    // RECEIVING key logs once per server reply.
                    timeSignaled = false;
                    // Terminating is set by DoServerAction on SessionEndServerAction. The
                    // condition is checked only after a byte has been processed, so the loop ends
                    // after the action that set it.
                    while (!sessionData.Terminating)
                    {
                        // Every byte of the session passes through this call, except the binary
                        // payload, which is read in chunks further down.
                        receivedData = networkStream.ReadByte();
                        if (receivedData == -1) throw new IOException("-1 wurde empfangen.");
                        if (!timeSignaled)
                        {
                            logger.Key("TIME RECEIVING");
                            timeSignaled = true;
                        }

                        // Binary mode is set by ChangeAnswerMode after a LoadBinaryFileAction. The
                        // server first sends the payload length as a CR-terminated text line, then
                        // exactly that many raw bytes.
                        if (answerMode == AnswerMode.Binary)
                        {
                            // An empty buffer means this is the first byte after the mode switch,
                            // so the switch is logged once.
                            if (buffer.Length == 0)
                            {
                                logger.Key("TIME RECEIVING_BINARY");
                                logger.Debug("Es wurde in den binären Empfangsmodus gewechselt.");
                            }
                            // Unlike in line mode, the CR is also stored here. It ends up in the
                            // string parsed on the next lines.
                            buffer.WriteByte((byte)receivedData);
                            // estimatedSize is -1 until the length line is complete.
                            // ChangeAnswerMode sets it to -1 for binary answers, so only the first
                            // CR after the switch is treated as the end of the length.
                            if (estimatedSize == -1 && receivedData == 13)
                            {
                                // Convert.ToInt64 accepts trailing whitespace, so a length line
                                // such as "1048576" followed by CR parses as 1048576. A line that
                                // is not a number throws, which is not an IOException and is
                                // rethrown by the general catch.
                                estimatedSize = Convert.ToInt64(Encoding.Default.GetString(buffer.GetBuffer(), 0, (int)buffer.Length));
                                // The length line is discarded, so the buffer is empty again when
                                // normal line parsing resumes.
                                buffer = new MemoryStream(2048);
                                logger.DebugFormat("Die Länge des Streams wurde ermittelt {0} Bytes.", estimatedSize);

                                long totalByteCount = 0;
                                // The payload is read in blocks of 81920 bytes instead of one
                                // ReadByte call per byte.
                                byte[] chunkData = new byte[80 * 1024];    // 80 KB
                                int chunkRead = 0;
                                int lastPercentage = 0;
                                int currentPercentage = 0;
                                ScreenStatus lastStatusMessage = null;
                                // Both times start at now, so the first progress message can
                                // appear only after more than one second of downloading.
                                DateTime lastStatusMessageTime = DateTime.Now;
                                DateTime currentTime = DateTime.Now;

                                // Den Stream einlesen
                                while (totalByteCount < estimatedSize)
                                {
                                    // The read size never exceeds the bytes still missing, so no
                                    // byte of the following protocol lines is consumed. Example:
                                    // with 100000 bytes announced, the first read asks for 81920
                                    // and the second for 18080.
                                    chunkRead = networkStream.Read(chunkData, 0, (int)Math.Min(estimatedSize - totalByteCount, chunkData.Length));
                                    // A read of 0 bytes means the server closed the connection
                                    // before the announced length arrived. This is reported as
                                    // IOException and handled by the connection-lost catch.
                                    if (chunkRead <= 0) throw new IOException("-1 wurde empfangen.");

                                    // byteStream is the target stream passed with
                                    // LoadBinaryFileAction through ChangeAnswerMode. The payload
                                    // is written there unchanged.
                                    byteStream.Write(chunkData, 0, chunkRead);
                                    totalByteCount += chunkRead;

                                    // Statusmeldung anzeigen
                                    currentTime = DateTime.Now;
                                    // The division is done in float to get a fraction. Example:
                                    // 50000 of 200000 bytes gives 0.25, times 100, cast to 25. The
                                    // cast truncates, so 100 is reached only when all bytes are
                                    // in.
                                    currentPercentage = (int)((totalByteCount / (float)estimatedSize) * 100);
                                    // einmal pro Sekunde, maximal jedoch eine Meldung
                                    if (lastPercentage != currentPercentage && currentTime.Subtract(lastStatusMessageTime).TotalSeconds > 1)
                                    {
                                        // Both values are updated only when a message is shown, so
                                        // the next message needs a new percentage and another
                                        // second to pass.
                                        lastPercentage = currentPercentage;
                                        lastStatusMessageTime = currentTime;
                                        logger.DebugFormat("Byte {0} von {1} empfangen...", totalByteCount, estimatedSize);

                                        // The status object is shown through the ShowStatusEvent
                                        // path of DoServerAction, which reads it from
                                        // sessionData.Status.
                                        lastStatusMessage = new ScreenStatus();
                                        lastStatusMessage.MaxSteps = 100;
                                        lastStatusMessage.CurrentStep = currentPercentage;
                                        // customData here is the file name stored by
                                        // ChangeAnswerMode for the binary request.
                                        lastStatusMessage.Text = String.Format("Die Datei {0} wird heruntergeladen...", customData);
                                        sessionData.Status = lastStatusMessage;
                                        try
                                        {
                                            // A ShowStatusServerAction builds no answers in
                                            // DoServerAction, so nothing is sent to the server
                                            // during the download.
                                            DoServerAction(sessionData, new ShowStatusServerAction());
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure in the client's status handler ends the
                                            // session as a NetworkClientException.
                                            logger.DebugFormat("Unerwartetes Verhalten auf der Clientseite.");
                                            throw new NetworkClientException("Unerwartetes Verhalten auf der Clientseite.", ex);
                                        }
                                        // Cleared right away so a later screen request does not
                                        // show this progress status.
                                        sessionData.Status = null;
                                    }
                                }

                                // der Byte-Stream wird hier geschlossen (Der Benutzer soll Änderungen im Editor ohne Folgefragen speichern können)
                                byteStream.Close();
                                // byteStream.Close() in the line above closes the target stream
                                // before the callback runs, so the file is complete when
                                // BinaryFileLoaded is raised.
                                logger.Key("TIME RECEIVED_BINARY");
                                logger.Debug("Die gesamte Länge des binären Datenstroms wurde empfangen. Die Callback-Routine wird augerufen...");
                                // BinaryFileReceived returns the last dispatched server action.
                                // That action is run again below, so the screen that was current
                                // before the download is requested again.
                                serverAction = answerCallback(sessionData, customData, null);
                                // Den Modus wieder zurücksetzen auf "Normal"
                                answerMode = AnswerMode.ScreenAnswer;
                            }
                        }
                        else    // normaler ScreenAnswer oder SimpleLine
                        {
                            // In ScreenAnswer and SimpleLine mode, CR ends a line and is not
                            // stored. Every other byte is added to the buffer.
                            if (receivedData == 13)
                            {
                                string line = Encoding.Default.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
                                // SimpleLine mode is set for a field help request. Exactly one
                                // line is handed to the callback, not to the parser, and then
                                // normal parsing resumes.
                                if (answerMode == AnswerMode.SimpleLine)
                                {
                                    logger.Key("TIME RECEIVED");
                                    logger.Debug("Eine einfache Textzeile wurde empfangen. Die Callback-Routine wird augerufen...");
                                    // HelpAnswerReceived shows the text and returns the last
                                    // server action, which is dispatched again below so the
                                    // previous screen reappears.
                                    serverAction = answerCallback(sessionData, customData, line);
                                    // Den Modus wieder zurücksetzen auf "Normal"
                                    answerMode = AnswerMode.ScreenAnswer;
                                }
                                else
                                {
                                    // The parser keeps state in parserData across lines. A null
                                    // result means no action is complete yet, and reading
                                    // continues with the next line.
                                    serverAction = ProtocolParser.ParseLine(sessionData, parserData, line);
                                }
                                // A new buffer is started for the next line in both modes.
                                buffer = new MemoryStream(2048);
                            }
                            else
                            {
                                buffer.WriteByte((byte)receivedData);
                            }
                        }

                        // Reached with a non-null action from parsing, from the SimpleLine
                        // callback or from the binary callback.
                        if (serverAction != null)
                        {
                            logger.Debug("Es wurden Serveraktionen empfangen, welche nun ausgelöst werden...");
                            // Kept for the two callbacks, which return it after a help text or a
                            // file has been handled.
                            lastServerAction = serverAction;
                            logger.Key("TIME RECEIVED");
                            // The watchdog checks the socket only while the client handles the
                            // action, which may wait on user input for a long time. During reads
                            // the loop itself detects a closed connection.
                            suspendWatchDog = false;
                            List<ServerAnswer> serverAnswers = null;
                            try
                            {
                                // DoServerAction may block for as long as the user works on the
                                // screen. Its result is the ordered list of lines to send.
                                serverAnswers = DoServerAction(sessionData, serverAction);
                                logger.DebugFormat("Es wurden {0} Zeile(n) Antwortdaten generiert, diese werden nun gesendet...", serverAnswers.Count);
                            }
                            // die Benachrichtigung des Watchdogs (ThreadAbortException) geht an ihren eigenen catch weiter unten
                            catch (Exception ex) when (!(ex is ThreadAbortException))
                            {
                                // Client-side failures are wrapped and rethrown, so the outer
                                // catch ends the session with them.
                                logger.DebugFormat("Unerwartetes Verhalten auf der Clientseite.");
                                throw new NetworkClientException("Unerwartetes Verhalten auf der Clientseite.", ex);
                            }
                            // Suspended again before sending and reading, where the socket is in
                            // active use by this thread.
                            suspendWatchDog = true;
                            logger.Key("TIME SEND");

                            foreach (ServerAnswer serverAnswer in serverAnswers)
                            {
                                // Each answer is written and flushed on its own, so the text of an
                                // answer is already in the stream before a binary payload follows
                                // it.
                                networkStreamWriter.Write(ProtocolParser.ComposeAnswer(serverAnswer));
                                networkStreamWriter.Flush();

                                if (serverAnswer is BinaryServerAnswer)
                                {
                                    BinaryServerAnswer binaryServerAnswer = serverAnswer as BinaryServerAnswer;
                                    // A BinaryServerAnswer with no stream sends only its composed
                                    // text, which holds length 0 when the client had no file to
                                    // give.
                                    if (binaryServerAnswer.BinaryStream != null)
                                    {
                                        // im DUCP-Thread: die folgenden Antworten kommen erst nach der Datei, ein Fehler beendet die Sitzung
                                        binaryServerAnswer.BinaryStream.CopyTo(networkStream);
                                        // The source stream is closed after copying and is not
                                        // used again.
                                        binaryServerAnswer.BinaryStream.Close();
                                    }
                                }
                            }

                            if (serverAnswers.Count > 0 && !serverAnswers.Any(x => x is BinaryServerAnswer))
                            {
                                networkStreamWriter.Flush();
                            }

                            // From here the loop waits for the server's next reply.
                            logger.Key("TIME WAIT_FOR_ANSWER");
                            timeSignaled = false;
                            // Reset so the next byte does not run the same action again.
                            serverAction = null;
                        }
                    } // while (!sessionData.Terminating)
                }
                catch (IOException ex)
                {
                    // Stops the watchdog first, so it cannot abort this thread while the error
                    // message is shown.
                    watchdogStopper.Set();
                    logger.DebugException(ex, "Die Verbindung zum Server wurde unterbrochen. Der Client wird beendet.");
                    sessionData.Message = new ScreenMessage();
                    sessionData.Message.Text = "Die Verbindung zum Server wurde unterbrochen. Der Client wird beendet.";
                    sessionData.Message.MessageType = MessageType.Error;
                    sessionData.Message.Buttons = MessageButtons.OK;
                    // The message is shown through the normal screen request, with an OK button
                    // only.
                    RequestScreenEvent(this, new RequestScreenEventArgs(sessionData));
                }
                catch (ThreadAbortException ex)
                {
                    // Only aborts raised by WatchDog carry a WatchDogNotifyObject. Any other abort
                    // is rethrown unchanged.
                    if (ex.ExceptionState is WatchDogNotifyObject)
                    {
                        watchdogStopper.Set();
                        // ResetAbort cancels the pending abort. Without it, the
                        // ThreadAbortException would be rethrown at the end of this catch block
                        // and the message below would not be shown.
                        Thread.ResetAbort();
                        logger.DebugException(ex, "Der Überwachungsjob hat festgestellt, dass die Verbindung zum Server unterbrochen wurde. Der Client wird beendet.");
                        sessionData.Message = new ScreenMessage();
                        sessionData.Message.Text = "Der Überwachungsjob hat festgestellt, dass die Verbindung zum Server unterbrochen wurde. Der Client wird beendet.";
                        sessionData.Message.MessageType = MessageType.Error;
                        sessionData.Message.Buttons = MessageButtons.OK;
                        RequestScreenEvent(this, new RequestScreenEventArgs(sessionData));
                    }
                    else
                        throw;
                }
                catch
                {
                    // The watchdog is stopped before rethrowing, so it cannot abort the thread
                    // while the caller handles this exception.
                    watchdogStopper.Set();

                    logger.DebugFormat("Bei der Verarbeitung ist ein Fehler aufgetreten. Diese wird nun weitergereicht. :(");
                    throw;
                }
            }
            finally
            {
                // Der Watchdog soll keine verwaisten Threads zurücklassen
                watchdogStopper.Set();

                // The stream is closed on every exit path, including a normal end through
                // SessionEndServerAction.
                if (networkStream != null) networkStream.Close();
                networkStream = null;
                // eine abgebrochene binäre Antwort lässt ihre Zieldatei nicht offen
                if (byteStream != null) byteStream.Close();
            }
        }

        /// <summary>
        /// Die diversen Serveraktionen müssen ins ensprechende Format umgesetzt werden.
        /// </summary>
        /// <param name="sessionData">Diverse Sitzungsdaten</param>
        /// <param name="serverAction">Die ausgelöste Serveraktion</param>
        /// <returns>Mit der Serveraktion assoziierte Daten, welche an den Server gesendet werden</returns>
        private List<ServerAnswer> DoServerAction(SessionData sessionData, ServerAction serverAction)
        {
            // Runs a single server action. For some action types it blocks until the user has
            // answered on the client.
            logger.DebugFormat("Der Server hat folgende Aktion ausgelöst: {0}", serverAction);

            // result collects the answer lines. An empty list means nothing is sent back to the
            // server for this action.
            List<ServerAnswer> result = new List<ServerAnswer>();

            // Die Angaben für die automatischen Serverantworten immer zuerst senden (sofern definiert)
            List<ServerAnswer> scheduledAnswers = RetrieveScheduledServerAnswers(serverAction.GetType());
            // Answers queued by StoreScheduledServerAnswers for this action type replace all
            // normal handling in the else branch. The user is not asked, and the current field
            // values are sent ahead of the stored answers.
            if (scheduledAnswers.Count > 0)
            {
                logger.DebugFormat("Für diesen Aktionstyp wurde eine automatische Serverantwort definiert. Diese wird jetzt gesendet...");
                // The field values go first so the server receives the current input before the
                // stored request lines.
                result.AddRange(ProtocolParser.ComposeFields(sessionData));
                result.AddRange(scheduledAnswers);
            }
            else
            {
                // MenuProgramNotSupportedServerAction: wenn Menuanweisung empfangen wird und der Client nicht kann
                if (serverAction is MenuProgramNotSupportedServerAction)
                {
                    // Fügt eine temporäre Startmaske hinzu. Das ist erforderlich, damit das Funktionstastengeschwader
                    // richtig angezeigt wird
                    ScreenStructureMenu screen = new ScreenStructureMenu();
                    // The temporary menu screen has position 0,0,0,0 and stays on
                    // sessionData.Screens after this action.
                    screen.Position = new Position(0, 0, 0, 0);
                    sessionData.Screens.Add(screen);

                    // The screen is shown again and again until the user chooses exit. Every other
                    // action is only logged.
                    while (true)
                    {
                        RequestScreenEventArgs screenRequest = new RequestScreenEventArgs(sessionData);
                        screenRequest.CanRetrieveAdditionalData = true;
                        RequestScreenEvent(this, screenRequest);
                        // The ExitAction itself is not turned into an answer. Exiting here is
                        // always answered as cancel, composed below as "NO".
                        if (screenRequest.Action is ExitAction) break;
                        logger.DebugFormat("Nur Exit wird aktzeptiert...");
                    }

                    // MessageAction mit cancel zurückgeben
                    MessageAction noExit = new MessageAction();
                    // MessageAnswer.Cancel becomes the single line "NO" in ComposeScreenAnswer.
                    noExit.Answer = MessageAnswer.Cancel;
                    result.AddRange(ComposeScreenAnswer(sessionData, noExit));
                }
                // RequestScreenServerAction: Bildschirm wird gefragt, wenn Client und Server synchron sind.
                if (serverAction is RequestScreenServerAction || serverAction is ConfigLoadedServerAction)
                {
                    // A screen request is shown only when nothing has been added to result yet by
                    // an earlier branch.
                    if (result.Count == 0)
                    {
                        // The loop runs until a server answer exists or a connector sends an EXC
                        // line. Connectors run locally and screen actions that give no answer show
                        // the screen again.
                        while (true)
                        {
                            RequestScreenEventArgs screenRequest = new RequestScreenEventArgs(sessionData);
                            screenRequest.CanRetrieveAdditionalData = true;
                            RequestScreenEvent(this, screenRequest);

                            // Pruefung, ob es sich um einen Connector handelt:
                            ScreenFunctionExternalApp connector = null;
                            // Satztaste
                            if (screenRequest.Action is RecordAction)
                            {
                                RecordAction choice = screenRequest.Action as RecordAction;
                                // A connector can be chosen either as a popup on a record or as a
                                // function key. The matching branch below sets the connector.
                                if (choice.ChosenPopup is ScreenFunctionExternalApp)
                                {
                                    connector = choice.ChosenPopup as ScreenFunctionExternalApp;
                                }
                            }
                            // Funktionstaste
                            if (screenRequest.Action is FunctionAction)
                            {
                                FunctionAction choice = screenRequest.Action as FunctionAction;
                                if (choice.ChosenFunction is ScreenFunctionExternalApp)
                                {
                                    connector = choice.ChosenFunction as ScreenFunctionExternalApp;
                                }
                            }
                            // Falls ein Connector gewählt wurde...
                            if (connector != null)
                            {
                                // ...die externe Anwendung starten...
                                ReplaceVarsEventArgs replaceVarsEvent = new ReplaceVarsEventArgs(sessionData);
                                // The client replaces the runtime variables in the connector's
                                // command line, using the last screen and, for a record action,
                                // the chosen record.
                                replaceVarsEvent.SourceString = connector.CommandLine;
                                // LastOrDefault gives null when no screen exists.
                                replaceVarsEvent.CurrentScreen = sessionData.Screens.LastOrDefault();
                                if (screenRequest.Action is RecordAction)
                                {
                                    replaceVarsEvent.CurrentRecord = (screenRequest.Action as RecordAction).ChosenRecord;
                                }
                                // The handler must set TargetString. The code calls ToUpper on it
                                // without checking for null.
                                ReplaceVars(this, replaceVarsEvent);
                                // ...und eventuell dem Server etwas mitteilen (falls der Connector bzw. das Batch etwas in die Standardausgabe schreibt)
                                if (replaceVarsEvent.TargetString.ToUpper().StartsWith("SERVER "))
                                {
                                    // "SERVER " is checked without regard to case. Everything
                                    // after its 7 characters goes to the server as an EXC line.
                                    // Example: "server RUN X" sends "RUN X".
                                    result.Add(new ServerAnswer("EXC", replaceVarsEvent.TargetString.Substring(7)));
                                    break;
                                }
                                // ...und dem Client, dass er ausgeführt werden soll
                                else
                                {
                                    // Any other result is run on the client. The screen is then
                                    // shown again, because the loop continues without an answer.
                                    sessionData.Command = replaceVarsEvent.TargetString;
                                    ExecuteCommand(this, new NetworkClientEventArgs(sessionData));
                                }
                            }
                            else
                            {
                                // The args object's SessionData is used, so a handler that set its
                                // own session object has it used here.
                                result.AddRange(ComposeScreenAnswer(screenRequest.SessionData, screenRequest.Action));
                                // Actions such as a blocked exit or image help give an empty list,
                                // and the screen is requested again instead of sending nothing.
                                if (result.Count > 0) break;
                                else logger.DebugFormat("Keine gültige Serverantwort, die Bildschirmanzeige wird wiederholt...");
                            }
                        }
                    }
                }
            }
            // RequestMessageboxServerAction: Eine Messagebox wird vom Benutzer angefordert, diese wird an den Server gesendet
            if (serverAction is RequestMessageboxServerAction)
            {
                // CanRetrieveAdditionalData is false here, unlike for a normal screen request. The
                // message answer goes straight back to the server.
                RequestScreenEventArgs screenRequest = new RequestScreenEventArgs(sessionData);
                screenRequest.CanRetrieveAdditionalData = false;
                RequestScreenEvent(this, screenRequest);
                result.AddRange(ComposeScreenAnswer(screenRequest.SessionData, screenRequest.Action));
            }
            // ShowStatusServerAction: Client soll den Vorgang geeignet (im Hintergrund) anzeigen
            if (serverAction is ShowStatusServerAction)
            {
                NetworkClientEventArgs evArgs = new NetworkClientEventArgs(sessionData);
                // Only raises the event. The status itself is read by the handler from
                // sessionData.Status.
                ShowStatusEvent(this, evArgs);
            }
            // CharSetRequestedServerAction: Welche Zeichen kann der Client anzeigen?
            if (serverAction is CharSetRequestedServerAction)
            {
                // Capacity 224 matches the characters 32 to 255 appended below.
                StringBuilder builder = new StringBuilder(
                                           (256 - 32));
                for (short i = 32; i < 256; ++i)
                {
                    // The cast makes the code points 32 to 255. The writer encodes them with
                    // Encoding.Default, so what the server receives depends on that codepage.
                    builder.Append((char)i);
                }
                // Sent as one answer line holding all 224 characters in order.
                result.Add(new ServerAnswer(builder.ToString()));
            }
            // CharSetReceivedServerAction: Welche Zeichen kann der Client anzeigen?
            if (serverAction is CharSetReceivedServerAction)
            {
                // The server's character set string is compared position by position with the
                // codes 32 to 255.
                CharSetReceivedServerAction serverInfo = serverAction as CharSetReceivedServerAction;
                bool[] invalidChars = new bool[256];

                // nun die nicht unterstuetzten Zeichen kennzeichnen (ein Byte je Zeichen: die ANSI-Codepage, unter Windows Encoding.Default)
                byte[] serverInfoBytes = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage).GetBytes(serverInfo.ServerCharSet);
                for (short i = 0; i < 256; ++i)
                {
                    // Example: if byte 33 (offset 1) equals 33, position 33 is flagged. Codes
                    // below 32 are never compared.
                    if (i > 31 && serverInfoBytes[i - 32] == i)
                    {
                        invalidChars[i] = true;
                    }
                }
                // LF and CR are always flagged, whatever the server sent. CR is the line
                // terminator of this protocol.
                invalidChars[10] = true;
                invalidChars[13] = true;

                // The flagged array goes to the client together with the session data.
                InvalidCharSetEvent(this, new InvalidCharSetEventArgs(invalidChars, sessionData));
            }
            // CTSRequestedAction: Die maximale Anzahl an Zeichen, die der Client darstellen kann
            if (serverAction is CTSRequestedAction)
            {
                logger.Key("TIME CTS_START");
                ContainerSizeRequestedEventArgs evArgs = new ContainerSizeRequestedEventArgs(sessionData);
                // The handler must set ContainerSize, which is formatted to three digits. Example:
                // 80 is sent as "080".
                ContainerSizeRequestedEvent(this, evArgs);
                logger.Key("TIME CTS_END");
                result.Add(new ServerAnswer(evArgs.ContainerSize.ToString("000")));
            }
            // XIXRequestedAction: Der vom Client gewünschte Breitenindex
            if (serverAction is XIXRequestedAction)
            {
                ExtendedIndexRequestedEventArgs evArgs = new ExtendedIndexRequestedEventArgs(sessionData);
                ExtendedIndexRequestedEvent(this, evArgs);
                // The extended index from the handler is sent under the "XIX" key.
                result.Add(new ServerAnswer("XIX", evArgs.ExtendedIndex));
            }
            if (serverAction is ExecuteCommandServerAction)
            {
                NetworkClientEventArgs evArgs = new NetworkClientEventArgs(sessionData);
                // Only the event is raised. No answer is sent for this action type.
                ExecuteCommand(this, evArgs);
            }
            // löscht die gemerkten Login-Daten
            if (serverAction is ClearRememberedLoginServerAction)
            {
                NetworkClientEventArgs evArgs = new NetworkClientEventArgs(sessionData);
                // No answer is sent. The client clears the stored login data.
                ClearRememberedLogin(this, evArgs);
            }
            if (serverAction is FileDownloadStartedServerAction)
            {
                NetworkClientEventArgs evArgs = new NetworkClientEventArgs(sessionData);
                // FileDownloadStarted, FileDownloadRecordReceived and FileDownloadCompleted each
                // raise one event and send nothing back.
                FileDownloadStarted(this, evArgs);
            }
            // jeder der Datensätze wird separat übermittelt
            if (serverAction is FileDownloadRecordReceivedServerAction)
            {
                NetworkClientEventArgs evArgs = new NetworkClientEventArgs(sessionData);
                FileDownloadRecordReceived(this, evArgs);
            }
            // Schlussblock erhalten, Download ist fertig
            if (serverAction is FileDownloadCompletedServerAction)
            {
                // The completion event carries the parameter parsed with the final block, together
                // with the session data.
                FileDownloadCompletedEventArgs evArgs = new FileDownloadCompletedEventArgs(
                    (serverAction as FileDownloadCompletedServerAction).FileDownloadParameter,
                    sessionData);
                FileDownloadCompleted(this, evArgs);
            }
            if (serverAction is PolicyReceivedServerAction)
            {
                NetworkClientEventArgs evArgs = new NetworkClientEventArgs(sessionData);
                // Raised without an answer. The handler reads the policy data from sessionData.
                PolicyReceived(this, evArgs);
            }
            if (serverAction is BinaryFileRequestedAction)
            {
                // The client opens the requested file, optionally converted, and returns a stream
                // in the event args.
                BinaryFileRequestedAction bfAction = serverAction as BinaryFileRequestedAction;
                BinaryFileRequestedEventArgs evArgs = new BinaryFileRequestedEventArgs(
                    bfAction.FileName, bfAction.Convert, sessionData);
                BinaryFileRequested(this, evArgs);
                // A missing stream gives a BinaryServerAnswer of length 0 with no payload.
                // Otherwise the stream's Length is announced and the loop copies its content right
                // after the answer text.
                result.Add(new BinaryServerAnswer(evArgs.BinaryStream != null ? evArgs.BinaryStream.Length : 0, 
                    evArgs.BinaryStream));
            }
            if (serverAction is ShellLinkServerAction)
            {
                CreateShellLinkEventArgs evArgs = new CreateShellLinkEventArgs(sessionData);
                evArgs.FileName = (serverAction as ShellLinkServerAction).FileName;
                // Only the file name from the server action is set on the args. The rest comes
                // from sessionData.
                CreateShellLink(this, evArgs);
            }
            if (serverAction is CanvasFieldRequestedAction)
            {
                CanvasFieldRequestedAction canvasFieldAction = serverAction as CanvasFieldRequestedAction;
                // The canvas fields for the requested index are composed into a single answer.
                result.Add(ProtocolParser.ComposeCanvasFields(sessionData, canvasFieldAction.Index));
            }
            if (serverAction is SaveConfigServerAction)
            {
                NetworkClientEventArgs evArgs = new NetworkClientEventArgs(sessionData);
                // Raised without an answer; the handler saves the current configuration.
                SaveConfig(this, evArgs);
            }
            if (serverAction is ArchiveRequestServerAction)
            {
                ArchiveRequestEventArgs evArgs = new ArchiveRequestEventArgs(sessionData,
                    (serverAction as ArchiveRequestServerAction).ArchiveRequest);
                // The archive request object from the server action is passed on unchanged.
                ArchiveRequest(this, evArgs);
            }
            if (serverAction is SessionEndServerAction)
            {
                // Screens are cleared and Terminating is set. The read loop ends after the current
                // action, and its finally block closes the stream.
                sessionData.Screens.Clear();
                sessionData.Terminating = true;
            }
            // Several type checks above are separate if blocks, not else-if, so every branch whose
            // type matches adds to this one result.
            return result;
        }

        /// <summary>
        /// Ändert den aktuellen Antwortmodus des Servers etc.
        /// </summary>
        /// <param name="answerCallback">Nach erfolgten Antworten anzurufende Prozedur</param>
        /// <param name="customData">Datenobjekt, welches der Callback-Funktion übergeben wird</param>
        /// <param name="answerMode">Neuer Antwortmodus</param>
        /// <param name="byteStream">Zieldatenstrom für binäre Antworten</param>
        /// <param name="estimatedSize">Geschätzte Länge der Antwort (nur binäre Antworten)</param>
        private void ChangeAnswerMode(AnswerCallbackDelegate answerCallback, object customData, AnswerMode answerMode,
            Stream byteStream, long estimatedSize)
        {
            // The five fields are read by the loop in RunTerminalServerSession. The new mode takes
            // effect for the next reply read, which comes after the current answers are sent.
            this.answerCallback = answerCallback;
            this.customData = customData;
            this.answerMode = answerMode;
            this.byteStream = byteStream;
            this.estimatedSize = estimatedSize;
        }

        /// <summary>
        /// Gibt die Referenz auf die letzte Serveraktion zurück
        /// </summary>
        /// <returns>Letzte Serveraktion</returns>
        private ServerAction RetrieveLastServerAction()
        {
            // Used as the return value of both callbacks, so the read loop runs the previous
            // action again after a help text or a file download.
            logger.Debug("Die letzte Server-Aktion wurde angerufen.");
            return lastServerAction;
        }

        /// <summary>
        /// Stellt einen Bildschirm und die Fixfelder zusammen, serverantwort enthält die Elemente
        /// ungeordnet und ungefiltert
        /// </summary>
        /// <param name="sessionData">Die allgemeinen, globalen Sitzungsdaten</param>
        /// <param name="screenAction">Die vom Benutzer ausgelöste Aktion</param>
        /// <returns>Die an den Server zu sendenden Antwortdaten</returns>
        private List<ServerAnswer> ComposeScreenAnswer(SessionData sessionData, ScreenAction screenAction)
        {
            // Turns one user action into the lines sent to the server. An empty list tells
            // DoServerAction to show the screen again.
            logger.DebugFormat("Die Antwortdaten werden für folgende Aktion zusammengestellt: {0}", screenAction);
            List<ServerAnswer> answer = new List<ServerAnswer>();

            // Types are checked in a fixed else-if order. An action type not covered below throws
            // RemoteProcessException.
            if (screenAction is ExitAction)
            {
                ExitAction exitAction = screenAction as ExitAction;
                // When the system is shutting down, the settings and "EXSD" are sent without
                // checking whether the current window may close.
                if (exitAction.SystemIsShuttingdown)
                {
                    answer.AddRange(ProtocolParser.ComposeSettings(sessionData));
                    answer.Add(new ServerAnswer("FKT", "EXSD"));
                }
                else
                {
                    // Falls kein Panel gezogen werden darf
                    ScreenStructure structure = sessionData.Screens.LastOrDefault();
                    // A window whose CanClose is false is not closed. A warning is shown, and no
                    // answer is sent, so the screen is shown again.
                    if (structure != null && !structure.CanClose)
                    {
                        logger.DebugFormat("Dieses Fenster darf nicht geschlossen werden. Das CanClose-Flag wurde entfernt.");
                        // WARNUNG ausgeben
                        sessionData.Message = new ScreenMessage();
                        sessionData.Message.Text = "Dieses Fenster kann nicht geschlossen werden. Bitte setzen Sie die Verarbeitung mit EINGABE oder einer anderen Funktion fort.";
                        sessionData.Message.MessageType = MessageType.Warning;
                        sessionData.Message.Buttons = MessageButtons.OK;
                        RequestScreenEventArgs screenRequest = new RequestScreenEventArgs(sessionData);
                        RequestScreenEvent(this, screenRequest);

                        // The message is cleared after the warning, so the next screen request
                        // does not show it again.
                        sessionData.Message = null;
                    }
                    else
                    {
                        // A normal exit sends the settings, then the function "EXIT".
                        answer.AddRange(ProtocolParser.ComposeSettings(sessionData));
                        answer.Add(new ServerAnswer("FKT", "EXIT"));
                    }
                }
            }
            else if (screenAction is EnterAction)
            {
                // Enter sends the settings, all fields and function "0000", in that order.
                answer.AddRange(ProtocolParser.ComposeSettings(sessionData));
                answer.AddRange(ProtocolParser.ComposeFields(sessionData));
                answer.Add(new ServerAnswer("FKT", "0000"));
            }
            else if (screenAction is ContainerAction)
            {
                answer.AddRange(ProtocolParser.ComposeSettings(sessionData));
                answer.AddRange(ProtocolParser.ComposeFields(sessionData));
                // Only Next and Previous send a function line. Any other action type sends
                // settings and fields without one.
                switch ((screenAction as ContainerAction).ActionType)
                {
                    case ContainerActionType.Next:
                        answer.Add(new ServerAnswer("FKT", "NEXT"));
                        break;
                    case ContainerActionType.Previous:
                        answer.Add(new ServerAnswer("FKT", "PREV"));
                        break;
                }
            }
            else if (screenAction is FunctionAction)
            {
                FunctionAction action = screenAction as FunctionAction;
                answer.AddRange(ProtocolParser.ComposeSettings(sessionData));
                answer.AddRange(ProtocolParser.ComposeFields(sessionData));
                // Additional functions are sent under "ADP", all others under "FKT", both with the
                // function's name.
                if (action.ChosenFunction is ScreenFunctionAdditional)
                {
                    answer.Add(new ServerAnswer("ADP", action.ChosenFunction.Name));
                }
                else
                {
                    answer.Add(new ServerAnswer("FKT", action.ChosenFunction.Name));
                }
            }
            else if (screenAction is RecordAction)
            {
                answer.AddRange(ProtocolParser.ComposeSettings(sessionData));
                RecordAction action = screenAction as RecordAction;
                answer.AddRange(ProtocolParser.ComposeFields(sessionData));
                // The REC line holds, in this order: record key, popup name, marking as a number,
                // and record count.
                answer.Add(new ServerAnswer("REC", action.ChosenRecord.Key,
                    action.ChosenPopup.Name,
                    ((int)action.Markierung).ToString(),
                    action.RecordCount.ToString()));

                // Wurde der Satz auf einem Container ausgewählt? Dann den Container als neue Parent setzen
                if (!action.ChosenPopup.Text.Contains("°"))
                {
                    // The first container found in the last screen gets the chosen popup as its
                    // default. The search result is used without a null check.
                    ScreenContainer parent = sessionData.Screens.Last().Elements.FindScreenElement(x => x is ScreenContainer) as ScreenContainer;
                    parent.DefaultPopup = action.ChosenPopup;
                }

            }
            else if (screenAction is SearchAction)
            {
                SearchAction action = screenAction as SearchAction;
                answer.AddRange(ProtocolParser.ComposeFields(sessionData));
                // A search sends the fields and the field name under "SRC". A lookup sends them
                // under "SRI".
                answer.Add(new ServerAnswer("SRC", action.ScreenField.Name));
            }
            else if (screenAction is LookupAction)
            {
                LookupAction action = screenAction as LookupAction;
                answer.AddRange(ProtocolParser.ComposeFields(sessionData));
                answer.Add(new ServerAnswer("SRI", action.ScreenField.Name));
            }
            else if (screenAction is DirectEditAction)
            {
                DirectEditAction action = screenAction as DirectEditAction;
                answer.AddRange(ProtocolParser.ComposeFields(sessionData));
                // Direct edit sends "SRI" now and also queues a second "SRI" for the field. The
                // next RequestScreenServerAction is then answered with the fields and this line,
                // without showing the screen.
                answer.Add(new ServerAnswer("SRI", action.ScreenField.Name));

                // Als zukünftige Aktion setzen
                List<ServerAnswer> storedAnswers = new List<ServerAnswer>();
                storedAnswers.Add(new ServerAnswer("SRI", action.ScreenField.Name));
                StoreScheduledServerAnswers(storedAnswers, typeof(RequestScreenServerAction));
            }
            else if (screenAction is FieldHelpAction)
            {
                FieldHelpAction action = screenAction as FieldHelpAction;
                // Only the field name is sent. The mode switch makes the next server line plain
                // help text, passed with the field to HelpAnswerReceived.
                answer.Add(new ServerAnswer("HLP", action.ScreenField.Name));
                ChangeAnswerMode(HelpAnswerReceived, action.ScreenField, AnswerMode.SimpleLine, null, 0);
            }
            else if (screenAction is MessageAction)
            {
                MessageAction action = screenAction as MessageAction;
                // Cancel is sent as "NO", Yes as "YES", OK as "OK". Every other answer is sent as
                // "CAN".
                switch (action.Answer)
                {
                    case MessageAnswer.Cancel:
                        answer.Add(new ServerAnswer("NO"));
                        break;
                    case MessageAnswer.Yes:
                        answer.Add(new ServerAnswer("YES"));
                        break;
                    case MessageAnswer.OK:
                        answer.Add(new ServerAnswer("OK"));
                        break;
                    default:
                        answer.Add(new ServerAnswer("CAN"));
                        break;
                }
                // The message is cleared once answered, so it does not appear with the next
                // screen.
                sessionData.Message = null;
            }
            else if (screenAction is LoadBinaryFileAction)
            {
                LoadBinaryFileAction action = screenAction as LoadBinaryFileAction;
                // Binary mode with size -1 makes the read loop first expect the length line, then
                // copy the payload into the action's target stream.
                answer.Add(new ServerAnswer("FIL", action.FileName));
                ChangeAnswerMode(BinaryFileReceived, action.FileName, AnswerMode.Binary, action.TargetStream, -1);
            }
            else if (screenAction is ImageHelpAction)
            {
                ImageHelpAction action = screenAction as ImageHelpAction;
                // Last throws if no screen is present. The screen gives the program and mask names
                // for the help links.
                ScreenStructure screen = sessionData.Screens.Last();

                // Bildgroesse ermitteln
                string imageSizeString = "?";
                // "?" remains when there is no image or no original image, so the message still
                // shows a value.
                if (action.ScreenImage.Image != null && action.ScreenImage.Image.OriginalImage != null)
                {
                    imageSizeString = action.ScreenImage.Image.OriginalImage.Width + "x" + action.ScreenImage.Image.OriginalImage.Height;
                }
                string controlSizeString = action.DisplaySize.Width.ToString() + "x" + action.DisplaySize.Height.ToString();
                // Example: a scaling of 0.5 gives "50%".
                string scaleString = (action.Skalierung * 100).ToString() + "%";

                // Server-Seite informieren
                sessionData.Message = new ScreenMessage();
                sessionData.Message.Title = "Hilfe für Bild " + action.ScreenImage.Name;
                sessionData.Message.HeadingLine = action.ScreenImage.Name;
                sessionData.Message.Text = "Bild: " + action.ScreenImage.Name + Environment.NewLine +
                    "Speicherort: " + (action.ScreenImage.IfsImage ? "Server (IFS)" : "Netzwerk (Multimedia)") + Environment.NewLine +
                    "Bildgrösse: " + imageSizeString + Environment.NewLine +
                    "Anzeigegrösse: " + controlSizeString + Environment.NewLine +
                    "Skalierung: " + scaleString;
                sessionData.Message.Buttons = MessageButtons.OK;
                sessionData.Message.MessageType = MessageType.Hint;
                // "%23" is the URL-encoded "#", so the mask name becomes an anchor in the
                // program's help page.
                string programCall = "http://" + sessionData.ConfigClient.ServerAddress + "/welcome.html?PgmHelp?" + screen.ProgramName;
                string screenCall = programCall + "%23" + screen.MaskName;
                sessionData.Message.Link = "<a href=\"" + screenCall + "\">Hilfe zu dieser Eingabemaske</a>" + Environment.NewLine +
                    "<a href=\"" + programCall + "\">Hilfe zu diesem Programm</a>" + Environment.NewLine;
                RequestScreenEventArgs screenRequest = new RequestScreenEventArgs(sessionData);
                // The help is shown locally. No answer is sent, so the screen is shown again.
                RequestScreenEvent(this, screenRequest);

                sessionData.Message = null;
            }
            else if (screenAction is ExecuteCommandAction)
            {
                ExecuteCommandAction action = screenAction as ExecuteCommandAction;
                // The command is put on the session data before raising ExecuteCommand. It runs
                // locally and nothing is sent.
                sessionData.Command = action.Command;
                NetworkClientEventArgs evArgs = new NetworkClientEventArgs(sessionData);
                ExecuteCommand(this, evArgs);
            }
            else if (screenAction is ShowDesignerElementSettingsPageAction)
            {
                ShowDesignerElementSettingsPageAction action = screenAction as ShowDesignerElementSettingsPageAction;
                // The canvas field index is padded to three digits. Example: 7 is sent as "007".
                answer.Add(new ServerAnswer("CES", action.ScreenCanvasFieldIndex.ToString("000")));
            }
            else if (screenAction is CanvasHelpAction)
            {
                CanvasHelpAction action = screenAction as CanvasHelpAction;
                ScreenStructure screen = sessionData.Screens.Last();
                sessionData.Message = new ScreenMessage();
                sessionData.Message.Title = "Hilfe zum Designer";
                sessionData.Message.HeadingLine = "Anzeigebereich";
                sessionData.Message.Text = "Maximale Anzahl Zeilen: " + action.ScreenCanvas.Rows + Environment.NewLine +
                    "Maximale Anzahl Spalten: " + action.ScreenCanvas.Columns + Environment.NewLine +
                    "Anzahl Elemente: " + action.ScreenCanvas.Fields.Where(x => !x.Deleted).Count();
                sessionData.Message.Buttons = MessageButtons.OK;
                sessionData.Message.MessageType = MessageType.Hint;
                string programCall = "http://" + sessionData.ConfigClient.ServerAddress + "/welcome.html?PgmHelp?" + screen.ProgramName;
                string screenCall = programCall + "%23" + screen.MaskName;
                sessionData.Message.Link = "<a href=\"" + screenCall + "\">Hilfe zu dieser Eingabemaske</a>" + Environment.NewLine +
                    "<a href=\"" + programCall + "\">Hilfe zu diesem Programm</a>" + Environment.NewLine;
                RequestScreenEventArgs screenRequest = new RequestScreenEventArgs(sessionData);
                RequestScreenEvent(this, screenRequest);

                // Like the image help, only a local message with help links. The empty answer
                // makes the screen reappear.
                sessionData.Message = null;
            }
            else if (screenAction is ExternalServerApplicationAction)
            {
                ExternalServerApplicationAction action = screenAction as ExternalServerApplicationAction;
                // The three parts are joined without a separator. Example: program "PGM", start
                // type 1 and list function "L" give "PGM1L".
                answer.Add(new ServerAnswer("EXR",
                    action.ProgramName + ((short)action.StartType).ToString() + action.ListFunction));
            }
            else
            {
                // No answer exists for other action types, so the error ends the current action
                // and, through DoServerAction's caller, the session.
                throw new RemoteProcessException(String.Format("Unbekannte Action {0}", screenAction));
            }

            // The answer may be empty. Callers either show the screen again or send nothing.
            return answer;
        }

        /// <summary>
        /// Callback-Methode für die Feldhilfe
        /// </summary>
        /// <param name="sessionData">Die allgemeinen, globalen Sitzungsdaten</param>
        /// <param name="customData">Das Feldobjekt</param>
        /// <param name="simpleLine">Die empfangene Antwortzeile</param>
        /// <returns>Die letzte Serveraktion</returns>
        private ServerAction HelpAnswerReceived(SessionData sessionData, object customData, string simpleLine)
        {
            // die Policy wird an simpleLine angehaengt, wenn verfuegbar
            string message = simpleLine;
            // customData is the field stored by ChangeAnswerMode for the help request.
            ScreenField screenField = customData as ScreenField;
            logger.ClientFormat("Der Feldhilfetext für das Feld {0} wurde empfangen und wird nun angezeigt...", screenField.Name);

            // Policy text in InfoBox takes priority. TipText is added only when InfoBox is null or
            // empty.
            if (!String.IsNullOrEmpty(screenField.InfoBox))
            {
                message += Environment.NewLine + Environment.NewLine;
                message += "Hinweise zu diesem Feld (Policy):" + Environment.NewLine;
                message += screenField.InfoBox;
            }
            else if (!String.IsNullOrEmpty(screenField.TipText))
            {
                message += Environment.NewLine + Environment.NewLine;
                message += "Hinweise zu diesem Feld:" + Environment.NewLine;
                message += screenField.TipText;
            }

            // Programmname
            ScreenStructure structure = sessionData.Screens.Last();

            // Message title, heading, text and links are built the same way as for image help.
            sessionData.Message = new ScreenMessage();
            sessionData.Message.Title = "Hilfe für Feld " + screenField.Name;
            sessionData.Message.HeadingLine = screenField.Description;
            sessionData.Message.Text = message;
            sessionData.Message.Buttons = MessageButtons.OK;
            sessionData.Message.MessageType = MessageType.Hint;
            // Uses the last screen's program and mask names, so the links point to the screen that
            // was shown when help was asked for.
            string programCall = "http://" + sessionData.ConfigClient.ServerAddress + "/welcome.html?PgmHelp?" + structure.ProgramName;
            string screenCall = programCall + "%23" + structure.MaskName;
            sessionData.Message.Link = "<a href=\"" + screenCall + "\">Hilfe zu dieser Eingabemaske</a>" + Environment.NewLine +
                "<a href=\"" + programCall + "\">Hilfe zu diesem Programm</a>" + Environment.NewLine;
            try
            {
                RequestScreenEventArgs screenRequest = new RequestScreenEventArgs(sessionData);
                // A failing client handler is wrapped as NetworkClientException, like the other
                // callback and dispatch failures.
                RequestScreenEvent(this, screenRequest);
            }
            catch (Exception ex)
            {
                logger.DebugFormat("Unerwartetes Verhalten auf der Clientseite.");
                throw new NetworkClientException("Unerwartetes Verhalten auf der Clientseite.", ex);
            }

            // Cleared after display, so the screen shown again does not carry this message.
            sessionData.Message = null;

            // The action returned here is run again by the read loop, which normally brings back
            // the previous screen.
            return RetrieveLastServerAction();
        }

        /// <summary>
        /// Callback-Methode für empfangene Binärdateien
        /// </summary>
        /// <param name="sessionData">Die allgemeinen, globalen Sitzungsdaten</param>
        /// <param name="customData">Der Dateiname</param>
        /// <param name="simpleLine">Die empfangene Antwortzeile</param>
        /// <returns>Die letzte Serveraktion</returns>
        private ServerAction BinaryFileReceived(SessionData sessionData, object customData, string simpleLine)
        {
            // customData is the file name given with LoadBinaryFileAction. The target stream is
            // already closed when this runs.
            logger.ClientFormat("Die Datei {0} wurde empfangen...", customData);
            try
            {
                // The handler receives the file name as text, so it can open the saved file.
                BinaryFileLoaded(this, new BinaryFileLoadedEventArgs(customData.ToString(), sessionData));
                // The last server action is run again, so the previous screen returns after the
                // download.
                return RetrieveLastServerAction();
            }
            catch (Exception ex)
            {
                logger.DebugFormat("Unerwartetes Verhalten auf der Clientseite.");
                throw new NetworkClientException("Unerwartetes Verhalten auf der Clientseite.", ex);
            }
        }

        /// <summary>
        /// Speichert die Serveraktionen in eine Queueliste
        /// </summary>
        /// <param name="serverAnswers"></param>
        /// <param name="serverActionType"></param>
        private void StoreScheduledServerAnswers(List<ServerAnswer> serverAnswers, Type serverActionType)
        {
            // Answers are queued per action type, so several stored answer lists for the same type
            // are used one per action, first in first out.
            logger.DebugFormat("Eine automatische Serverantwort wurde für die Aktion {0} definiert.", serverActionType);
            if (!storedServerAnswers.ContainsKey(serverActionType))
            {
                // The queue is created the first time a type is used.
                storedServerAnswers.Add(serverActionType, new Queue<List<ServerAnswer>>());
            }
            storedServerAnswers[serverActionType].Enqueue(serverAnswers);
        }

        /// <summary>
        /// Ruft die gespeicherten Serveraktionen aus einer Queueliste ab
        /// </summary>
        /// <param name="serverActionType"></param>
        /// <returns></returns>
        private List<ServerAnswer> RetrieveScheduledServerAnswers(Type serverActionType)
        {
            // Each call consumes at most one stored list. An unknown type or an empty queue gives
            // a new empty list, which DoServerAction takes as "no automatic answer".
            if (storedServerAnswers.ContainsKey(serverActionType) && storedServerAnswers[serverActionType].Count > 0)
            {
                return storedServerAnswers[serverActionType].Dequeue();
            }
            return new List<ServerAnswer>();
        }

        /// <summary>
        /// Der aktuelle Antwortmodus des Servers.
        /// </summary>
        private AnswerMode answerMode = AnswerMode.ScreenAnswer;
        /// <summary>
        /// Die ungefähre Größe der Antwort (nur für binäre Antworten)
        /// </summary>
        private long estimatedSize = -1;
        /// <summary>
        /// Der Rückgabewert mit der nach einer Antwort anzurufenden Prozedur.
        /// </summary>
        private AnswerCallbackDelegate answerCallback = null;
        /// <summary>
        /// Der Benutzerdefinierte Datentyp
        /// </summary>
        private object customData = null;
        /// <summary>
        /// Der Benutzerdefinierte Datenstrom
        /// </summary>
        private Stream byteStream = null;

        /// <summary>
        /// Der Watchdog-Thread überprüft die Verbindung zum Server
        /// </summary>
        private void WatchDog()
        {
            // Runs on a background thread until watchdogStopper is set or it aborts the session
            // thread. Each pass waits up to one second.
            logger.DebugFormat("Der Watchdog wurde gestartet.");
            try
            {
                do
                {
                    // While suspendWatchDog is true, the error count is kept as it is, not reset.
                    if (!suspendWatchDog)
                    {
                        // Socket auf Verbindung prüfen
                        if (tcpSocket.Client.Poll(1, SelectMode.SelectRead) && tcpSocket.Client.Available == 0 && !suspendWatchDog)
                        {
                            watchDogErrorCount++;
                            logger.DebugFormat("Der Watchdog Fehlerzähler wurde erhöht auf {0}.", watchDogErrorCount);
                            // Failed checks one second apart must happen 10 times in a row, about
                            // ten seconds in all, before the session thread is aborted.
                            if (watchDogErrorCount >= 10)
                            {
                                logger.DebugFormat("Der Watchdog hat einen Verbindungsunterbruch festgestellt, der DUCP Thread wird benachrichtigt.");
                                // The WatchDogNotifyObject lets the session thread's catch tell
                                // this abort apart from others. The watchdog ends right after.
                                ducpThread.Abort(new WatchDogNotifyObject());
                                return;
                            }
                            // continue jumps to the loop condition, so the next check also waits
                            // for the one-second interval.
                            continue;
                        }
                        // A successful check resets the count, so only consecutive failures count
                        // toward the limit.
                        watchDogErrorCount = 0;
                    }
                    else
                    {
                        logger.DebugFormat("Der Watchdog ist pausiert, da gerade ein Datentransfer stattfindet.");
                    }
                }
                while (!watchdogStopper.Wait(1000));
            }
            catch (Exception ex)
            {
                // Any exception, for example from a socket already closed, ends the watchdog with
                // a log entry and is not passed on.
                logger.DebugException(ex, "Der Watchdog wird auf Grund eines Fehlers beendet.");
            }
            logger.DebugFormat("Der Watchdog wurde beendet.");
        }

        /// <summary>
        /// Das Stop-Event des Watchdogs
        /// </summary>
        private ManualResetEventSlim watchdogStopper = new ManualResetEventSlim(false);

        /// <summary>
        /// Soll der WatchDog den Verbindungsaufbau zum Server prüfen?
        /// Dieser Flag wird deaktiviert während gerade ein Datentransfer zum Server stattfindet.
        /// </summary>
        private bool suspendWatchDog = true;

        /// <summary>
        /// Der Socket zur Verbindung zum Anwendungsserver
        /// </summary>
        private TcpClient tcpSocket = null;

        /// <summary>
        /// Zähler der vom Watchdog festgestellten Verbindungsfehler
        /// </summary>
        private int watchDogErrorCount = 0;
    }
}
