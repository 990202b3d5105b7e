/*
 * Keeps a live window on a folder of session log files. On load it lists recent sessions
 * newest-first in the overview list, then watches the folder for new files and polls still-active
 * sessions on a timer to refresh their rows and stream new lines into per-session tabs. The
 * overview list, the activeSessions list and the openSessionTabs list share the same session
 * objects, and each tab's Tag holds the ucElvazoSession that shows one session. The menus open a
 * session's file in Explorer, close tabs, print performance figures to the console, and upload
 * abnormally ended logs on a background worker behind a modal progress form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Debug.Properties;
using System.Linq;
using log4net;

namespace ELVAZO.NetworkClient.Debug
{
    internal partial class DebugForm : Form
    {
        /// <summary>
        /// One logger per class, named after the declaring type.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled once in DebugForm_Load and read by UpdateStatusbar for the overview counts and
        /// total size; files found later by the watcher are not added here.
        /// </summary>
        private List<ElvazoSession> sessionList = null;
        /// <summary>
        /// List rows whose sessions were still active when last seen; timer_Tick polls only these
        /// and drops each one once its session ends.
        /// </summary>
        private List<ListViewItem> activeSessions = new List<ListViewItem>();

        /// <summary>
        /// Tab pages opened through AddTab, each with its ucElvazoSession in Tag; AddTab and
        /// AppendLog find a session's tab by searching this list.
        /// </summary>
        private List<TabPage> openSessionTabs = new List<TabPage>();
        /// <summary>
        /// Set just before the upload worker starts, because the worker's progress and completion
        /// handlers write to and close it.
        /// </summary>
        private UploadForm uploadForm = null;

        internal DebugForm()
        {
            InitializeComponent();
        }

        private void DebugForm_Load(object sender, EventArgs e)
        {
            // The reader is handed the raw setting, while the watcher path below is expanded from
            // environment variables here.
            sessionList = ElvazoSessionReader.GetLast1000Sessions(Settings.Default.LogPath);

            // Iterating in reverse while CreateNew inserts each row at index 0 leaves the rows in
            // the list's own order: the first session ends up on top.
            foreach (ElvazoSession session in sessionList.Reverse<ElvazoSession>())
            {
                CreateNew(session);
            }

            // Only the date, size and file columns are sized to their content; the active, error
            // and debug columns keep their widths, and the file column is then stretched by
            // listView_SizeChanged.
            listView.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
            listView.AutoResizeColumn(4, ColumnHeaderAutoResizeStyle.ColumnContent);
            listView.AutoResizeColumn(5, ColumnHeaderAutoResizeStyle.ColumnContent);
            listView_SizeChanged(this, EventArgs.Empty);

            UpdateStatusbar();

            // Watching starts only once the path is set here, after the initial list is built, so
            // existing files are not added a second time.
            fileSystemWatcher.Path = Environment.ExpandEnvironmentVariables(Settings.Default.LogPath);
            // The designer sets no Interval, so the Windows Forms timer ticks at its 100 ms
            // default.
            timer.Enabled = true;
        }

        /// <summary>
        /// Because the designer sets SynchronizingObject to this form, the event runs on the UI
        /// thread and may touch the list view directly. A file that cannot be turned into a session
        /// is logged and skipped rather than allowed to break the form.
        /// </summary>
        private void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                ElvazoSession session = new ElvazoSession(e.FullPath);
                CreateNew(session);
            }
            catch (Exception ex)
            {
                logger.Error(  "Unable to create new ElvazoSession from File " + e.FullPath, ex);
            }
        }

        /// <summary>
        /// Polls each active session: only when ReadInfo returns true is the row redrawn and new
        /// lines pushed to the session's tab, if it has one.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            for (int i = 0; i < activeSessions.Count; i++)
            {
                ElvazoSession session = activeSessions[i].Tag as ElvazoSession;
                if (session != null)
                {
                    if (session.ReadInfo())
                    {
                        FillItem(activeSessions[i], session);

                        AppendLog(session);

                        if (!session.StillActive)
                        {
                            // Removing the current row shifts later rows down one place, so i is
                            // stepped back to keep the next row from being skipped.
                            activeSessions.Remove(activeSessions[i]);
                            i--;
                        }
                    }
                }
            }
        }

        private void listView_DoubleClick(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                ElvazoSession session = listView.SelectedItems[0].Tag as ElvazoSession;

                // AddTab ignores a session that already has a tab, so double-clicking the same row
                // twice opens only one tab.
                AddTab(session);
            }
        }

        private void listView_SizeChanged(object sender, EventArgs e)
        {
            // Gives the file column whatever width the other five leave, less 25 pixels. For
            // example, a 874-pixel list with columns of 232, 60, 60, 60 and 60 leaves 874 - 472 -
            // 25 = 377 pixels.
            listView.Columns[5].Width = listView.Width - listView.Columns[0].Width - listView.Columns[1].Width - listView.Columns[2].Width - listView.Columns[3].Width - listView.Columns[4].Width - 25;
        }

        /// <summary>
        /// Index 0 is always the overview tab, so this uses the selected row there and the tab's
        /// own session elsewhere; the "/select," switch makes Explorer open the folder with the
        /// file highlighted.
        /// </summary>
        private void inExplorerZeigenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ElvazoSession elvazoSession;
            
            if (tabControl.SelectedIndex == 0)
            {
                if (listView.SelectedItems.Count > 0)
                {
                    elvazoSession = listView.SelectedItems[0].Tag as ElvazoSession;
                    System.Diagnostics.Process.Start("explorer.exe", "/select," + elvazoSession.File);
                }
            }
            else
            {
                elvazoSession = ((ucElvazoSession)tabControl.SelectedTab.Tag).ElvazoSession;
                System.Diagnostics.Process.Start("explorer.exe", "/select," + elvazoSession.File);
            }
        }

        private void schliessenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The overview tab at index 0 is never closed.
            if (tabControl.SelectedIndex != 0)
            {
                TabPage tabPage = tabControl.SelectedTab;

                ucElvazoSession ucSession = tabPage.Tag as ucElvazoSession;
                // The session's read position is reset before its tab is dropped, since a tab
                // reopened by AddTab is filled only through AppendLog and RetrieveNewLines.
                ucSession.ElvazoSession.ResetReadPos();

                openSessionTabs.Remove(tabPage);
                // Selecting the overview first moves the selection off the page being removed, and
                // the resulting SelectedIndexChanged refreshes the status bar for the overview.
                tabControl.SelectedIndex = 0;
                tabControl.TabPages.Remove(tabPage);
            }
        }

        private void beendenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void kopierenToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateStatusbar();
        }

        #region Performance Analyze

        /// <summary>
        /// On the overview, gathers performance entries from every listed session and prints
        /// per-type average, minimum, maximum, total and count to the console; on a session tab,
        /// prints the time not covered by entries for the whole session and for each screen, then
        /// opens a PerformanceAnalyzer window for that session.
        /// </summary>
        private void performanceAnalyseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (tabControl.SelectedIndex == 0)
            {
                List<PerformanceSession> performanceSessions = new List<PerformanceSession>();

                foreach (ListViewItem item in listView.Items)
                {
                    ElvazoSession session = item.Tag as ElvazoSession;
                    if (session != null)
                    {
                        // A fresh session object is built from the file path instead of reusing
                        // the one shown in the list.
                        ElvazoSession newSession = new ElvazoSession(session.File);

                        PerformanceSession performanceSession = CalculatePerformanceData(newSession);

                        // Sessions whose key entries name a start other than "SESSION" come back
                        // as null and are left out of the totals.
                        if (performanceSession != null)
                        {
                            performanceSessions.Add(performanceSession);
                        }
                    }
                }

                // Flattens every entry of every screen of every session into one sequence, so the
                // grouping below spans all sessions together.
                var items = from x in performanceSessions from y in x.Screens from z in y.Entries select z;

                foreach (var item in items.GroupBy(z => z.EntryType))
                {
                    Console.WriteLine("{0} - Avg {1}, Min {2}, Max {3}, Total {4}, Count {5}", item.Key, TimeSpan.FromMilliseconds(item.Average(x => x.Time.TotalMilliseconds)), TimeSpan.FromMilliseconds(item.Min(x => x.Time.TotalMilliseconds)), TimeSpan.FromMilliseconds(item.Max(x => x.Time.TotalMilliseconds)), TimeSpan.FromMilliseconds(item.Sum(x => x.Time.TotalMilliseconds)), item.Count());
                }
            }
            else
            {
                ucElvazoSession ucSession = tabControl.SelectedTab.Tag as ucElvazoSession;
                ElvazoSession newSession = new ElvazoSession(ucSession.ElvazoSession.File);

                PerformanceSession session = CalculatePerformanceData(newSession);
                if (session == null)
                {
                    return;
                }

                // Uncalculated time is the session duration minus the startup time minus the sum
                // of all entry times.
                Console.WriteLine("All Uncalculated Time {0}", session.Duration - session.StartupTime - TimeSpan.FromMilliseconds(session.Screens.Sum(y => y.Entries.Sum(x => x.Time.TotalMilliseconds))));

                foreach (var screen in session.Screens)
                {
                    // The same difference per screen: its span from start to end stamp minus the
                    // time its entries account for.
                    Console.WriteLine("Uncalculated Screen Time {0}", screen.TimestampEnd - screen.TimestampStart - TimeSpan.FromMilliseconds(screen.Entries.Sum(x => x.Time.TotalMilliseconds)));

                    var screenEntry = from x in screen.Entries group x by x.EntryType;

                    foreach (var item in screenEntry)
                    {
                        Console.WriteLine("{0} - Avg {1}, Min {2}, Max {3}, Total {4}, Count {5}", item.Key, TimeSpan.FromMilliseconds(item.Average(x => x.Time.TotalMilliseconds)), TimeSpan.FromMilliseconds(item.Min(x => x.Time.TotalMilliseconds)), TimeSpan.FromMilliseconds(item.Max(x => x.Time.TotalMilliseconds)), TimeSpan.FromMilliseconds(item.Sum(x => x.Time.TotalMilliseconds)), item.Count());
                    }
                }

                PerformanceAnalyzer analyzer = new PerformanceAnalyzer();
                analyzer.Session = session;
                analyzer.Show();
            }
        }

        #endregion


        private void fehlerhafteLogsÜbermittelnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The progress form must exist before the worker starts, since ProgressChanged and
            // RunWorkerCompleted use it; ShowDialog blocks here until RunWorkerCompleted closes
            // the form.
            uploadForm = new UploadForm();
            bwLogUploader.RunWorkerAsync();
            uploadForm.ShowDialog();
        }

        /// <summary>
        /// Runs on a worker thread: reloads the session list itself, keeps sessions that neither
        /// ended normally nor are still active, asks the server for each whether it was already
        /// uploaded, and uploads it only if the answer is not exactly "YES".
        /// </summary>
        private void bwLogUploader_DoWork(object sender, DoWorkEventArgs e)
        {
            int count = 0;
            int uploaded = 0;
            bool error = false;
            List<ElvazoSession> sessions = ElvazoSessionReader.GetLast1000Sessions(Settings.Default.LogPath).Where(x => !x.NormallyEnded && !x.StillActive).ToList();

            // The progress value carries the count done and the user state carries the total,
            // which ProgressChanged uses as the bar's maximum.
            bwLogUploader.ReportProgress(count, sessions.Count);
            using (WebClient client = new WebClient())
            {
                client.Credentials = new NetworkCredential("YOUR_USERNAME", "YOUR_PASSWORD");
                foreach (ElvazoSession session in sessions.Reverse<ElvazoSession>())
                {
                    UploadInfo info = session.SearchLoginLine();
                    try
                    {
                        string result = client.DownloadString(string.Format("http://logs.example/newsadmin/ws/is_log_uploaded/?data={0}&user={1}&filename={2}", info.Data, info.User, session.Filename));
                        if (result != "YES")
                        {
                            client.UploadFile(string.Format("http://logs.example/newsadmin/ws/log_upload/?data={0}&user={1}", info.Data, info.User), session.File);
                            uploaded++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed check or upload is logged, marks the run as failed and moves
                        // on, so one bad file does not stop the others.
                        logger.Debug("Fehler beim Übertrages des Logs. " + session.Filename, ex);
                        error = true;
                    }
                    count++;
                    bwLogUploader.ReportProgress(count, sessions.Count);
                }
            }
            e.Result = uploaded;
            // Setting Cancel makes RunWorkerCompleted see Cancelled as true, which is how any
            // failed upload is reported; Result is read only when Cancel stays false.
            e.Cancel = error;
        }

        private void bwLogUploader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread; the maximum is set on every report so the bar follows the
            // total sent by DoWork. For example, 3 done out of 8 gives Maximum 8 and Value 3.
            uploadForm.progressBar1.Maximum = Convert.ToInt32(e.UserState);
            uploadForm.progressBar1.Value = e.ProgressPercentage;
        }

        private void bwLogUploader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Closing the progress form ends its ShowDialog in the menu handler; the message box
            // then reports either a partial failure or the number of uploaded logs.
            uploadForm.Close();
            if (e.Cancelled)
            {
                MessageBox.Show( this, "Bei der Übermittlung sind Fehler aufgetreten. Es wurden nicht alles fehlerhaften Logs übermittelt.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                MessageBox.Show(this, string.Format("{0} Fehler wurden übermittelt.", e.Result), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }





        /// <summary>
        /// Builds a row with placeholders for the active, error and size columns, which FillItem
        /// fills; the debug column is written once here and not updated later.
        /// </summary>
        private void CreateNew(ElvazoSession session)
        {
            ListViewItem item = new ListViewItem();
            item.Text = session.StartTime.ToLongDateString() + " " + session.StartTime.ToLongTimeString();
            item.SubItems.Add("");
            item.SubItems.Add("");
            item.SubItems.Add(session.Debug ? "Ja" : "Nein");
            item.SubItems.Add("");
            item.SubItems.Add(session.Filename);
            item.Tag = session;

            FillItem(item, session);

            // New rows go to the top, so files picked up by the watcher appear above older
            // sessions.
            listView.Items.Insert(0, item);

            // A session that is still active is polled by the timer and gets a tab at once.
            if (session.StillActive)
            {
                activeSessions.Add(item);
                AddTab(session);
            }
        }

        /// <summary>
        /// Colors the row light blue while active, light salmon when it ended abnormally and white
        /// otherwise, then refreshes the status, error and size columns. The error column reads
        /// "Ja" whenever NormallyEnded is false.
        /// </summary>
        private void FillItem(ListViewItem item, ElvazoSession session)
        {
            if (session.StillActive)
            {
                item.BackColor = Color.LightBlue;
            }
            else if (!session.NormallyEnded)
            {
                item.BackColor = Color.LightSalmon;
            }
            else
            {
                item.BackColor = Color.White;
            }

            item.SubItems[1].Text = session.StillActive ? "Ja" : "Nein";
            item.SubItems[2].Text = session.NormallyEnded ? "Nein" : "Ja";
            item.SubItems[4].Text = session.FileSizeReadable;
        }


        /// <summary>
        /// Opens at most one tab per session, compared with ==, loads its lines at once through
        /// AppendLog, and brings the new tab to the front.
        /// </summary>
        private void AddTab(ElvazoSession elvazoSession)
        {
            if (!openSessionTabs.Any(x => ((ucElvazoSession)x.Tag).ElvazoSession == elvazoSession))
            {
                TabPage page = new TabPage();
                page.Text = elvazoSession.StartTime.ToLongDateString() + " " + elvazoSession.StartTime.ToLongTimeString() + " (" + (elvazoSession.StillActive ? "aktiv" : "beendet") + ")";
                ucElvazoSession newView = new ucElvazoSession();
                newView.ElvazoSession = elvazoSession;
                newView.Dock = DockStyle.Fill;
                page.Tag = newView;

                page.Controls.Add(newView);
                tabControl.TabPages.Add(page);
                openSessionTabs.Add(page);

                AppendLog(elvazoSession);

                tabControl.SelectedTab = page;
            }
        }

        /// <summary>
        /// Pulls the lines that RetrieveNewLines returns for the session into its tab, if the
        /// session has one; sessions without a tab are left unread here.
        /// </summary>
        internal void AppendLog(ElvazoSession session)
        {
            TabPage tabPage = openSessionTabs.FirstOrDefault(x => ((ucElvazoSession)x.Tag).ElvazoSession == session);

            if (tabPage != null)
            {
                ucElvazoSession ucSession = tabPage.Tag as ucElvazoSession;
                if (ucSession != null)
                {

                    string[] lines = session.RetrieveNewLines();

                    foreach (string line in lines)
                    {
                        // Lines with " - " after position 0 are split into header fields and
                        // message. For example, the prefix "5 a b c " splits on spaces into five
                        // parts, the last one empty, because the prefix keeps the space before the
                        // dash; so four header fields give a length above 4 and are passed as
                        // number and three strings, with the text after " - " as the message.
                        int pos = line.IndexOf(" - ");
                        if (pos > 0)
                        {
                            string[] spl = line.Substring(0, pos + 1).Split(' ');

                            if (spl.Length > 4)
                            {
                                // Tabs in the message are widened to four spaces before it is
                                // shown.
                                ucSession.AppendLine(Convert.ToInt32(spl[0]), spl[1], spl[2], spl[3], line.Substring(pos + 3).Replace("\t", "    "));
                            }
                            else
                            {
                                // Lines with too few header fields, or no separator, are appended
                                // unparsed.
                                ucSession.AppendLine(line);
                            }
                        }
                        else
                        {
                            ucSession.AppendLine(line);
                        }
                    }
                    // The display is refreshed once per batch, not per line.
                    ucSession.UpdateDisplay();

                    UpdateStatusbar();

                    // Once the session has ended the tab title is rewritten, switching its suffix
                    // to "beendet".
                    if (!session.StillActive)
                    {
                        tabPage.Text = session.StartTime.ToLongDateString() + " " + session.StartTime.ToLongTimeString() + " (" + (session.StillActive ? "aktiv" : "beendet") + ")";

                    }

                    // When the last new line contains both "DEBUGGER" and "KEY", that session's
                    // tab is brought to the front.
                    if (lines.Length > 0 && lines[lines.Length - 1].Contains("DEBUGGER") && lines[lines.Length - 1].Contains("KEY"))
                    {
                        tabControl.SelectedTab = tabPage;
                    }
                }
            }
        }

        /// <summary>
        /// On the overview, shows active and total session counts, or a limit notice when more than
        /// 1000 sessions were loaded, plus the summed file sizes; on a session tab, shows a
        /// line-count limit notice, a file-size limit notice or the plain line count, plus that
        /// file's size.
        /// </summary>
        private void UpdateStatusbar()
        {
            if (tabControl.SelectedIndex == 0)
            {
                if (sessionList.Count > 1000)
                {
                    status.Text = "Es werden nur die letzten 1000 Logeinträge angezeigt";
                }
                else
                {
                    status.Text = string.Format("{0} aktive Sessions, {1} Logdateien insgesamt", activeSessions.Count, sessionList.Count);
                }
                info.Text = ElvazoSession.GetHumanReadableFilesize(sessionList.Sum(x => x.LastFileLength)) + " insgesamt";
            }
            else
            {
                ucElvazoSession view = tabControl.SelectedTab.Tag as ucElvazoSession;
                // The line-count limit is checked before the size limit, so a log over both limits
                // shows only the line-count notice.
                if (view.LogEntryCount >= ucElvazoSession.MaxEntries)
                {
                    status.Text = "Das Log umfasst mehr als 10'000 Zeilen. Es werden nur die letzten 10'000 angezeigt.";
                }
                else if (view.ElvazoSession.LastFileLength > ElvazoSession.MaxRead)
                {
                    status.Text = "Das Log ist grösser als 1 MB, es werden nur die letzen 1 MB angezeigt.";
                }
                else
                {
                    status.Text = view.LogEntryCount + " Zeilen";
                }
                info.Text = view.ElvazoSession.FileSizeReadable;
            }
        }



        /// <summary>
        /// The custom WM_SHOWME message restores and activates the window; the message is still
        /// passed on to the base handler afterwards.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_SHOWME)
            {
                ShowMe();
            }

            base.WndProc(ref m);
        }

        private void ShowMe()
        {
            // A minimized window is restored first, as Activate alone would leave it minimized.
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }

            Activate();
        }

        /// <summary>
        /// Turns the session's key entries into screens of timed steps. "TIME" entries are paired
        /// with the preceding "TIME" entry, and a step is recorded only when the pair matches a
        /// known order, such as CONNECTING then SEND_LOGIN for connecting time. A "START " entry
        /// naming anything but "SESSION" makes the whole result null.
        /// </summary>
        private PerformanceSession CalculatePerformanceData(ElvazoSession elvazoSession)
        {
            List<KeyEntry> entries = elvazoSession.CalcPerformanceData();

            PerformanceSession session = new PerformanceSession();

            PerformanceScreen screen = new PerformanceScreen();
            bool firstKeyEntry = true;
            KeyEntry lastKeyEntry = null;

            foreach (KeyEntry keyEntry in entries)
            {
                if (keyEntry.Text.StartsWith("START "))
                {
                    if (keyEntry.Text.Substring(6) != "SESSION")
                    {
                        return null;
                    }
                }
                else if (keyEntry.Text.StartsWith("TIME"))
                {
                    // The first "TIME" entry sets the startup time and the first screen's start.
                    if (firstKeyEntry)
                    {
                        firstKeyEntry = false;
                        session.StartupTime = keyEntry.Stamp;
                        screen.TimestampStart = keyEntry.Stamp;
                    }

                    if (lastKeyEntry != null)
                    {
                        // Substring(5) drops the "TIME " prefix, leaving the step key.
                        string key = keyEntry.Text.Substring(5);
                        string lastKey = lastKeyEntry.Text.Substring(5);

                        switch (key)
                        {
                            case "USER_END":
                                // Pairs out of order add nothing, so a USER_END not directly
                                // preceded by USER_START records no input time.
                                if (lastKey == "USER_START")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.UserInputTime, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "SEND_LOGIN":
                                if (lastKey == "CONNECTING")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.Connecting, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "RECEIVING_LOGIN":
                                if (lastKey == "SEND_LOGIN")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.ServerAnswerTimeLogin, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "RECEIVED_LOGIN":
                                if (lastKey == "RECEIVING_LOGIN")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.ReceivingAndCalculatingTimeLogin, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "WAIT_FOR_ANSWER":
                                if (lastKey == "SEND")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.SendingTime, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "RECEIVING":
                                if (lastKey == "WAIT_FOR_ANSWER")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.ServerAnswerTime, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "RECEIVED":
                                if (lastKey == "RECEIVING")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.ReceivingAndCalculatingTime, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "CTS_END":
                                if (lastKey == "CTS_START")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.ScreenBuildingTime, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "BUILD_SCREEN_START":
                                if (lastKey == "RECEIVED")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.InternalCalculationTime, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "SEND":
                                if (lastKey == "USER_END")
                                {
                                    // Time from user input end or from received data to the next
                                    // send both count as internal calculation time.
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.InternalCalculationTime, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                else if (lastKey == "RECEIVED")
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.InternalCalculationTime, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }
                                break;
                            case "USER_START":
                                // StartsWith lets any key beginning with BUILD_SCREEN_START open
                                // this pair.
                                if (lastKey.StartsWith("BUILD_SCREEN_START"))
                                {
                                    screen.Entries.Add(new PerformanceEntry(PerformanceEntryType.ScreenBuildingTime, keyEntry.Stamp - lastKeyEntry.Stamp));
                                }

                                break;
                        }

                        // A USER_END closes the current screen and starts the next at the same
                        // stamp. For example, USER_START then USER_END four seconds later adds
                        // four seconds of input time and ends the screen at that stamp.
                        if (key == "USER_END")
                        {
                            screen.TimestampEnd = keyEntry.Stamp;
                            session.Screens.Add(screen);
                            screen = new PerformanceScreen();
                            screen.TimestampStart = keyEntry.Stamp;
                        }
                    }

                    lastKeyEntry = keyEntry;
                }
                else if (keyEntry.Text.StartsWith("SCREEN"))
                {
                    // A "SCREEN" entry names the current screen with the trimmed text after that
                    // word.
                    screen.Name = keyEntry.Text.Substring(6).Trim();
                }

            }

            // The duration is the last entry's stamp of any kind, and stays unset when there are
            // no entries.
            KeyEntry lastEntry = entries.LastOrDefault();
            if (lastEntry != null)
            {
                session.Duration = lastEntry.Stamp;
            }

            return session;
        }
    }
}
