/*
 * Picks one of three modes from the arguments. With /manager it hosts the session manager and runs
 * a message loop until the application exits; with /update it downloads and starts the installer
 * for the given version. Otherwise it wires the adapter, the Windows Forms view and the controller
 * and starts a session. The program to run comes from one scheme-prefixed argument or from the raw
 * command line after the executable's name, and a non-blank terminating index is written to
 * standard output. Session failures are logged with GDI and USER handle counts and shown in a
 * message box listing the whole exception chain.
 */
namespace ELVAZO.NetworkClient
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using ELVAZO.NetworkClient.Controller;
    using ELVAZO.NetworkClient.DUCPAdapter;
    using ELVAZO.NetworkClient.Resources;
    using ELVAZO.NetworkClient.WindowsFormsView;
    using ELVAZO.NetworkClient.WindowsFormsView.Progressbar;
    using System.Windows.Forms;

    /// <summary>
    /// Start des ELVAZO Network Clients. Verbindet den DUCP (ELVAZO User Control Protokoll) Adapter mit dem Netztwerkcontroller.
    /// </summary>
    internal static class Program
    {
        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Das Fortschrittsfenster des Updates wird angezeigt (Mono: zwei Threads dürfen Fenster nicht gleichzeitig aufbauen)
        /// </summary>
        private static readonly ManualResetEvent progressBarShown = new ManualResetEvent(false);

        /// <summary>
        /// Win32 GetGuiResources returns the number of GDI objects (flag 0) or USER objects (flag
        /// 1) held by a process; it is only used for the error log.
        /// </summary>
        [DllImport("User32", EntryPoint = "GetGuiResources")]
        private static extern int GetGuiResources(IntPtr hProcess, int uiFlags);

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        private static void Main(string[] args)
        {
            // Registered first, so exceptions thrown on other threads or outside the try block
            // below still end in a message box.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Cursor.Current = Cursors.AppStarting;
            // Makes relative paths resolve against the executable's folder, whatever folder the
            // client was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
            logger.Key("VERSION {0} {1} v{2}", Application.ProductName, Application.CompanyName, Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // Starte Managerform, wenn Manager Argument angegeben wurde
            if (args.Any(x => x.StartsWith("/manager")))
            {
                try
                {
                    logger.Key("START MANAGER");
                    logger.Client("Starte den Sessionmanager...");
                    ResourceProvider.SetupManager();
                    // Runs a message loop without a form on this thread; the manager host stays
                    // open until Application.Exit ends the loop, and is closed afterwards.
                    Application.Run();
                    ResourceProvider.DestroyManager();
                    logger.Client("Der Sessionmanager wurde beendet.");
                    logger.Key("END");
                }
                catch (Exception e)
                {
                    logger.Error("Fehler im Manager, der Manager ist abgestürzt.", e);
                }

                return;
            }

            // Checked after /manager, so when both are given only the manager starts.
            if (args.Any(x => x.StartsWith("/update")))
            {
                logger.Key("START UPDATE");
                logger.Client("Starte ein Client Update...");
                // The version is the first argument after the first /update argument that does not
                // itself start with /update. For arguments /update 2.1 it is "2.1"; with nothing
                // after it, the value is null.
                var updateVersion = args.SkipWhile(x => !x.StartsWith("/update")).FirstOrDefault(x => !x.StartsWith("/update"));
                LoadUpdate(updateVersion);
                logger.Key("END");
                return;
            }

            logger.Key("START SESSION");
            // Belegung Pattern für Controller und Adapter
            var adapter = new DUCPAdapter.DUCPAdapter();
            var view = new WindowsFormsView.WindowsFormsView();
            // The controller uses this adapter and this view for the whole run, and both are set
            // before StartProgram is called.
            var networkController = new NetworkClientController { Adapter = adapter, View = view };
            try
            {
                var commandLineParameters = "";
                // A single argument with the seven-character scheme prefix is treated as a link:
                // the prefix is cut off and %20 becomes a space. So the prefix plus ABC-01-4%202
                // gives ABC-01-4 2, while other percent escapes stay as they are.
                if (args.Length == 1 && args[0].StartsWith("elvazo:"))
                {
                    commandLineParameters = args[0].Substring(7).Replace("%20", " ");
                }
                else
                {
                    // The raw command line still contains the executable path, so only the text
                    // after the first occurrence of the executable's name is kept.
                    commandLineParameters = Environment.CommandLine;
                    var separatorPos = commandLineParameters.IndexOf(AppDomain.CurrentDomain.FriendlyName, StringComparison.InvariantCultureIgnoreCase);
                    // Belegt die erste Nennung der Anwendung aus dem Befehlszeilenarray und wirft alles davor und danach einschließlich des Leerzeichens weg.
                    // "" entspricht dem Startaufruf ohne Parameter
                    if (separatorPos > -1)
                    {
                        // Skips the name plus one character, the closing quote or the separating
                        // space. For "C:\App\Client.exe" ABC-01 the quote is skipped and TrimStart
                        // drops the space, leaving ABC-01. With nothing after the name the result
                        // is empty and the menu starts; if the name is not found, the whole
                        // command line is passed on.
                        var startPos = separatorPos + AppDomain.CurrentDomain.FriendlyName.Length + 1;
                        commandLineParameters = startPos < commandLineParameters.Length ? commandLineParameters.Substring(startPos).TrimStart() : "";
                    }
                }

                // Anwendung wird gestartet
                string closeResult = networkController.StartProgram(commandLineParameters);
                // Canceled logins return null and blank indexes are skipped, so standard output
                // carries only a real terminating index.
                if (!string.IsNullOrWhiteSpace(closeResult))
                {
                    logger.DebugFormat("UBIDX beim beenden '{0}'.", closeResult);
                    Console.Write(closeResult);
                }

                logger.Key("END");
            }
            catch (Exception e)
            {
                // Resets the start-up busy cursor before the message box appears.
                Cursor.Current = Cursors.Default;
                logger.Error("ELVAZO Network Client", e);
                using (var process = Process.GetCurrentProcess())
                {
                    int gdiHandles = GetGuiResources(process.Handle, 0);
                    int userHandles = GetGuiResources(process.Handle, 1);
                    logger.ClientFormat("GDI-Handles: {0}, USER-Handles: {1}", gdiHandles, userHandles);
                }

                int lastError = Marshal.GetLastWin32Error();
                // TerminalServerSession tells whether the client runs inside a Remote Desktop
                // session.
                logger.ClientFormat("Last Win32 Error {0}, TerminalServerSession {1}", lastError, SystemInformation.TerminalServerSession);
                var exceptionMessage = "";
                // A view exception's own message becomes the heading, followed only by its inner
                // chain. Any other exception gets a generic heading followed by its full chain,
                // itself included.
                if (e is WindowsFormsViewException)
                {
                    exceptionMessage = e.Message + Environment.NewLine;
                    exceptionMessage += BuildMessageFromException(e.InnerException);
                }
                else
                {
                    exceptionMessage = "In der Verarbeitung ist ein Fehler aufgetreten." + Environment.NewLine;
                    exceptionMessage += BuildMessageFromException(e);
                }

                MessageBox.Show(exceptionMessage, "ELVAZO Network Client", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Last resort for exceptions nobody caught; ExceptionObject is typed as object and need
        /// not be an Exception, hence the fixed text in the second branch.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception exception)
            {
                logger.Error("ELVAZO Network Client, AppDomain_UnhandledException", exception);
                MessageBox.Show(exception.Message, "ELVAZO Network Client, AppDomain_UnhandledException", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show("Keine Exception vorhanden.", "ELVAZO Network Client, AppDomain_UnhandledException", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static string BuildMessageFromException(Exception exception)
        {
            // Builds one line per exception, outermost first, in the form Message [TypeName],
            // following InnerException to the end. For example, an IOException wrapping a
            // SocketException gives two lines.
            var message = $"{exception.Message} [{exception.GetType().Name}]{Environment.NewLine}";

            if (exception.InnerException != null)
            {
                message += BuildMessageFromException(exception.InnerException);
            }

            return message;
        }

        /// <summary>
        /// Runs on its own thread with its own message loop until the process exits; the Shown
        /// handler signals progressBarShown so LoadUpdate knows the window is up.
        /// </summary>
        private static void ShowUpdateProgressBar(object updateVersion)
        {
            Application.EnableVisualStyles();

            var progressBarForm = new Form();
            var updateProgressbar = new ucProgressbar();

            updateProgressbar.Title = "ELVAZO Network Client .NET";
            updateProgressbar.Message = $"Das Update {updateVersion} wird geladen...";
            updateProgressbar.Size = new System.Drawing.Size(540, 133);
            updateProgressbar.Value = 0;
            updateProgressbar.Maximum = 0;

            progressBarForm.BackColor = System.Drawing.Color.Black;
            progressBarForm.ClientSize = new System.Drawing.Size(542, 135);
            progressBarForm.Controls.Add(updateProgressbar);
            progressBarForm.FormBorderStyle = FormBorderStyle.None;
            progressBarForm.Icon = new System.Drawing.Icon(typeof(Program).Assembly.GetManifestResourceStream(typeof(Program).Namespace + ".ELVAZO1.ico"));
            progressBarForm.StartPosition = FormStartPosition.CenterScreen;
            progressBarForm.Text = "ELVAZO Network Client";
            progressBarForm.Padding = new Padding(1);
            progressBarForm.UseWaitCursor = true;
            progressBarForm.Shown += (s, e) => progressBarShown.Set();
            Application.Run(progressBarForm);
        }

        private static void LoadUpdate(object updateVersion)
        {
            try
            {
                // The window is built on a separate thread and this thread waits until it has been
                // shown. The two threads therefore never create windows at the same time, and the
                // download only starts with the progress window visible.
                var thread = new Thread(ShowUpdateProgressBar);
                thread.Start(updateVersion);
                progressBarShown.WaitOne();
                // Downloads into a fixed file under the user's temp folder; an old file from an
                // earlier attempt is deleted first.
                var filename = Path.Combine(Environment.GetEnvironmentVariable("temp"), "ELVAZO", "ElvazoNetworkClientNET.msi");
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                using (var webClient = new WebClient())
                {
                    // The download address carries the requested version as a path segment
                    // prefixed with v, e.g. v2.1 for version 2.1.
                    webClient.DownloadFile($"https://www.client-updates.example/telnonodotnet/versions/v{updateVersion}/ElvazoNetworkClientNET.msi", filename);
                }

                // The installer is opened through the shell. Environment.Exit then ends the
                // process at once, which also stops the progress window's thread; it is a
                // foreground thread and would otherwise keep the process alive.
                Process.Start(new ProcessStartInfo(filename));
                Environment.Exit(0);
            }
            catch(Exception e)
            {
                // On failure the error is logged and shown, and the process exits the same way so
                // the progress thread ends too.
                logger.Error("Fehler beim laden des Updates.",e);
                MessageBox.Show("Fehler beim laden des Updates.", "Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
            }
        }
    }
}
