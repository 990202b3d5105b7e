/*
 * Runs a session's window on its own STA thread and lets the adapter's thread drive it through
 * INetworkClientView. Every public call goes through Ui, which runs the work on the window thread
 * and waits for it. RequestScreen also builds the screen and parks a TaskCompletionSource in
 * pending, then blocks until Complete copies the inputs back into the fields and sets the action.
 * A button, key, list choice, refresh tick or window close triggers Complete. BuildScreen clears
 * the previous controls and per-screen state, draws the base screen under a popup, the active
 * screen, its function buttons and its list, and then calls JoinScreen. Failures reach the caller
 * as WindowsFormsViewException.
 */
namespace ELVAZO.NetworkClient.WindowsFormsView
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using ELVAZO.NetworkClient.Model;
    using ELVAZO.NetworkClient.Model.Actions;
    using ELVAZO.NetworkClient.Model.Enums;
    using ELVAZO.NetworkClient.WindowsFormsView.Statusbar;

    /// <summary>
    /// Fehler in der Anzeige (Meldung und auslösender Fehler werden dem Benutzer gezeigt)
    /// </summary>
    [Serializable]
    public class WindowsFormsViewException : Exception
    {
        /// <summary>
        /// Only Ui and WaitForUi raise this; the inner exception keeps the original failure.
        /// </summary>
        public WindowsFormsViewException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Die Windows Forms Anzeige einer Sitzung. Das Fenster läuft in einem eigenen Thread mit eigener Nachrichtenschleife;
    /// der Adapter ruft die View aus seinem Thread auf und wartet bei RequestScreen auf die Aktion des Benutzers.
    /// </summary>
    public partial class WindowsFormsView : INetworkClientView
    {
        /// <summary>
        /// Layout grid in pixels: a screen column is 100 px wide and a row 28 px high, one
        /// character is 8 px, and 8 px is the margin around elements.
        /// </summary>
        private const int ColumnWidth = 100, RowHeight = 28, CharWidth = 8, Margin = 8;

        private Thread uiThread;
        /// <summary>
        /// Runs the message loop without a main form, so hiding or closing the window does not end
        /// the thread until Uninit assigns one.
        /// </summary>
        private readonly ApplicationContext context = new ApplicationContext();
        private Form window;
        private Panel screenPanel;
        private FlowLayoutPanel functionPanel;
        private Label statusLabel;
        private ProgressBar progress;
        private ucStatusbar statusbar;
        private Icon icon;
        private ToolTip toolTip;

        private SessionData sessionData;
        /// <summary>
        /// The request the adapter is waiting on; non-null only between building a screen and the
        /// first Complete.
        /// </summary>
        private TaskCompletionSource<ScreenAction> pending;
        /// <summary>
        /// Set only by Uninit; until then every attempt to close the window becomes an ExitAction.
        /// </summary>
        private bool closingAllowed;
        /// <summary>
        /// The writable field controls of the active screen, in build order; Complete copies their
        /// text back into the fields.
        /// </summary>
        private readonly List<Control> inputs = new List<Control>();
        /// <summary>
        /// Outer bounds of each placed field by name, title included, for fields attached to a
        /// reference field.
        /// </summary>
        private readonly Dictionary<string, Rectangle> bounds = new Dictionary<string, Rectangle>();
        /// <summary>
        /// The function keys of the current screen, looked up by Window_KeyDown.
        /// </summary>
        private List<ScreenFunction> functions = new List<ScreenFunction>();
        /// <summary>
        /// The active screen's list; null when the screen has none, which disables browsing.
        /// </summary>
        private ListView list;
        /// <summary>
        /// Control that gets the focus after building, preferring a writable field with a server
        /// error.
        /// </summary>
        private Control firstInput;

        public void Init(SessionData sessionData)
        {
            this.sessionData = sessionData;
            // The window must exist before Init returns, because every later call marshals through
            // window.
            var ready = new ManualResetEvent(false);
            // Background, so a window thread still running does not keep the process alive.
            uiThread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                CreateWindow();
                ready.Set();
                Application.Run(context);
            }) { Name = "WindowsFormsView", IsBackground = true };
            // Windows Forms dialogs and the clipboard require a single-threaded apartment.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            // Blocks until CreateWindow has finished on the new thread.
            ready.WaitOne();
        }

        public void Uninit()
        {
            // Als Hauptfenster geschlossen beendet es die Nachrichtenschleife seines Threads; ist er beendet, bleibt nichts zu schliessen
            if (!uiThread.IsAlive || window.IsDisposed) return;
            // closingAllowed lets FormClosing pass, and assigning MainForm makes the context end
            // the loop when the form closes.
            Ui(() => { closingAllowed = true; context.MainForm = window; window.Close(); });
            // The wait is limited to five seconds, so a stuck window thread cannot block shutdown
            // indefinitely.
            uiThread.Join(5000);
        }

        public ScreenAction RequestLoginData(LoginInformation loginInformation, SessionData sessionData)
        {
            return Ui(() =>
            {
                using (var dialog = new LoginDialog(loginInformation, sessionData) { Icon = icon })
                {
                    // Any result other than OK, including closing the dialog, is reported as Exit.
                    return dialog.ShowDialog() == DialogResult.OK ? (ScreenAction)new EnterAction() : new ExitAction();
                }
            });
        }

        public void HideLogin(SessionData sessionData)
        {
            Ui(() =>
            {
                // The title holds the client name until BuildScreen replaces it with the program
                // title.
                window.Text = "ELVAZO Network Client - " + sessionData.ConfigClient.Name;
                statusbar.InfoText2 = sessionData.LoginUserId;
                statusbar.InfoText3 = sessionData.SessionLibrary;
                // The window stays hidden from Init until the login is done.
                window.Show();
            });
        }

        public int BuildScreenAndCalcContainerSize(SessionData sessionData)
        {
            return Ui(() =>
            {
                BuildScreen(sessionData);
                // Returns how many list rows fit, at one header line plus a row height of font
                // height + 5: a 400 px list with a 13 px font gives (400-13-10)/18 = 20. It
                // returns 0 without a list and at least 1 with one.
                return list == null ? 0 : Math.Max(1, (list.ClientSize.Height - list.Font.Height - 10) / (list.Font.Height + 5));
            });
        }

        public ScreenAction RequestScreen(SessionData sessionData)
        {
            // A message is answered by its dialog alone; the screen is neither rebuilt nor waited
            // on.
            if (sessionData.Message != null)
            {
                return Ui(() => ShowMessage(sessionData.Message));
            }

            var request = new TaskCompletionSource<ScreenAction>();
            // pending is set only after the screen is built, so clicks during the build find no
            // request and are ignored.
            Ui(() =>
            {
                logger.Key("TIME BUILD_SCREEN_START");
                logger.Key("SCREEN {0}", sessionData.Screens.LastOrDefault()?.Name);
                BuildScreen(sessionData);
                pending = request;
                logger.Key("TIME USER_START");
            });
            // Waits on the task rather than blocking in Result, so a dead window thread surfaces
            // as an exception instead of a hang.
            WaitForUi(((IAsyncResult)request.Task).AsyncWaitHandle);
            return request.Task.Result;
        }

        public ScreenAction ShowDialog(SessionData sessionData, ScreenDialog screenDialog)
        {
            return Ui(() =>
            {
                var save = screenDialog as ScreenDialogSave;
                // Every dialog is shown as a save dialog; only a ScreenDialogSave supplies filter,
                // index, name and folder.
                using (var dialog = new SaveFileDialog { Title = screenDialog.Title })
                {
                    if (save != null)
                    {
                        dialog.Filter = save.Filter;
                        dialog.FilterIndex = save.FilterIndex;
                        dialog.FileName = save.Filename;
                        dialog.InitialDirectory = save.InitialDir;
                    }

                    // Cancelling answers with Exit and leaves the model's file name as it was.
                    if (dialog.ShowDialog(window) != DialogResult.OK) return (ScreenAction)new ExitAction();
                    // The chosen path goes back into the model before Enter is returned.
                    if (save != null) save.Filename = dialog.FileName;
                    return new EnterAction();
                }
            });
        }

        public void ShowStatus(SessionData sessionData)
        {
            Ui(() =>
            {
                var status = sessionData.Status;
                // The bar shows only for a status with steps; a null status also clears the text.
                progress.Visible = status != null && status.MaxSteps > 0;
                if (progress.Visible)
                {
                    progress.Maximum = status.MaxSteps;
                    // The step is clamped into 0..MaxSteps: step 12 of 10 shows a full bar.
                    progress.Value = Math.Min(Math.Max(status.CurrentStep, 0), status.MaxSteps);
                }

                // Steps are appended as "(3/10)" only when there is a step count.
                statusLabel.Text = status == null ? "" : status.MaxSteps > 0 ? $"{status.Text} ({status.CurrentStep}/{status.MaxSteps})" : status.Text;
                window.Show();
                // Update paints at once, without waiting for the next pass of the message loop.
                window.Update();
            });
        }

        public void DisplayError(SessionData sessionData, string message)
        {
            // The message box has no owner window, so it also shows while the main window is
            // hidden.
            Ui(() => MessageBox.Show(message, "ELVAZO Network Client", MessageBoxButtons.OK, MessageBoxIcon.Error));
        }

        private T Ui<T>(Func<T> func)
        {
            try
            {
                // Called on the window thread itself, such as from a dialog or event, the work
                // runs directly; a marshalled wait there would deadlock.
                if (!window.InvokeRequired) return func();
                // BeginInvoke with polling is used instead of Invoke, so the wait can notice a
                // window thread that has died.
                var result = window.BeginInvoke(func);
                WaitForUi(result.AsyncWaitHandle);
                // EndInvoke rethrows an exception from the delegate here, where the catch below
                // wraps it.
                return (T)window.EndInvoke(result);
            }
            catch (Exception ex) when (!(ex is WindowsFormsViewException || ex is ThreadAbortException))
            {
                // Everything except thread aborts and already wrapped view errors becomes a
                // WindowsFormsViewException with the original as inner exception.
                throw new WindowsFormsViewException("Fehler in der Anzeige.", ex);
            }
        }

        /// <summary>
        /// Wartet auf den Thread des Fensters, solange er läuft
        /// </summary>
        private void WaitForUi(WaitHandle done)
        {
            // Checks every 100 ms whether the window thread is still alive, and returns as soon as
            // the handle is signalled.
            while (!done.WaitOne(100))
            {
                if (!uiThread.IsAlive) throw new WindowsFormsViewException("Fehler in der Anzeige.", new InvalidOperationException("Das Fenster ist geschlossen."));
            }
        }

        private void Ui(Action action)
        {
            // Routes through the generic version, so both forms share the marshalling and
            // exception wrapping.
            Ui<object>(() => { action(); return null; });
        }

        private void CreateWindow()
        {
            toolTip = new ToolTip();
            // The icon is read from an embedded resource and reused by the window, the dialogs and
            // the status bar buttons.
            icon = new Icon(typeof(WindowsFormsView).Assembly.GetManifestResourceStream("ELVAZO.NetworkClient.ELVAZO1.ico"));
            // KeyPreview lets Window_KeyDown see function keys and Enter before the focused
            // control does.
            window = new Form { Text = "ELVAZO Network Client", Size = new Size(1000, 700), StartPosition = FormStartPosition.CenterScreen, KeyPreview = true, Icon = icon };
            screenPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            functionPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(4) };
            statusLabel = new Label { Dock = DockStyle.Bottom, Height = 22, Padding = new Padding(6, 4, 0, 0) };
            progress = new ProgressBar { Dock = DockStyle.Bottom, Height = 14, Visible = false };
            // All status bar buttons show the application icon.
            statusbar = new ucStatusbar
            {
                Dock = DockStyle.Bottom, ShowContainerTimer = false, IconBack = icon, IconNext = icon, IconRowCount = icon, IconRefresh = icon, IconRefreshStopped = icon,
                InfoTitle1 = "Programm", InfoTitle2 = "Benutzer", InfoTitle3 = "Bibliothek",
            };
            statusbar.Height = statusbar.GetPreferredControlHeight(16);
            // The status bar's browse-up button moves to the next page of the list, its other
            // browse button to the previous page.
            statusbar.BrowseButtonClicked += (s, e) => Browse(e.ButtonType == BrowseButtonType.BrowseUp ? ContainerActionType.Next : ContainerActionType.Previous);
            // Docking order matters: the filling panel is added first, so the bottom-docked bars
            // claim their space before it.
            window.Controls.AddRange(new Control[] { screenPanel, functionPanel, statusLabel, progress, statusbar });
            window.KeyDown += Window_KeyDown;
            window.FormClosing += (s, e) =>
            {
                // Only Uninit sets this flag; any other close is cancelled below.
                if (closingAllowed) return;
                e.Cancel = true;
                // The close button is answered like a user action, so the adapter decides whether
                // the session ends. A Windows shutdown is flagged in the action.
                Complete(new ExitAction { SystemIsShuttingdown = e.CloseReason == CloseReason.WindowsShutDown });
            };
            // Reading Handle creates the window handle now, which InvokeRequired and BeginInvoke
            // need before the window has ever been shown.
            var handle = window.Handle;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            var active = window.ActiveControl;
            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12)
            {
                // Shift adds 12, so Shift+F3 selects function key 15, the function named "0015".
                var number = e.KeyCode - Keys.F1 + 1 + (e.Shift ? 12 : 0);
                // A function key with no matching function is still consumed below.
                var function = functions.FirstOrDefault(x => FunctionKey(x) == number);
                if (function != null) Complete(new FunctionAction { ChosenFunction = function });
            }
            else if (e.KeyCode == Keys.PageDown || e.KeyCode == Keys.PageUp)
            {
                // PageDown moves to the next page, PageUp to the previous one; both are ignored
                // without a list.
                Browse(e.KeyCode == Keys.PageDown ? ContainerActionType.Next : ContainerActionType.Previous);
            }
            else if (e.KeyCode == Keys.Enter && !(active is ListView) && !(active is TextBox && ((TextBox)active).Multiline) && !(active is Button) && !(active is FieldEditor))
            {
                Complete(new EnterAction());
            }
            else
            {
                // Unhandled keys pass on to the focused control.
                return;
            }

            e.Handled = e.SuppressKeyPress = true;
        }

        private void Browse(ContainerActionType actionType)
        {
            // Only a screen with a list can browse; otherwise the key or click does nothing.
            if (list != null) Complete(new ContainerAction { ActionType = actionType });
        }

        /// <summary>
        /// Übernimmt die Eingaben in die Felder und gibt die Aktion an den wartenden Adapter
        /// </summary>
        private void Complete(ScreenAction action)
        {
            // Taking and clearing pending first means any second trigger, a double click or a
            // timer tick, is ignored.
            var request = pending;
            if (request == null) return;
            pending = null;
            logger.Key("TIME USER_END");
            foreach (var input in inputs)
            {
                var field = (ScreenField)input.Tag;
                // A combo's selected entry contributes its value only while its display text still
                // matches; typed text is taken as it stands.
                var value = (input as ComboBox)?.SelectedItem is ScreenFieldValue chosen && chosen.ToString() == input.Text ? chosen.Value : input.Text;
                // An empty write-only field, shown empty on purpose, keeps the data it had.
                if (field.DisplayMode == FieldDisplayMode.Writeonly && value.Length == 0) continue;
                // Only changed values are written, with null data counting as empty.
                if (value != (field.Data ?? "")) field.Data = value;
            }

            // Server error marks are cleared on every screen, so the next build shows only errors
            // the server reports again.
            foreach (var field in sessionData.Screens.SelectMany(x => x.FlatFieldList)) field.IsError = false;
            statusLabel.Text = "";
            // Setting the result releases the adapter thread waiting in RequestScreen.
            request.SetResult(action);
        }

        private void BuildScreen(SessionData sessionData)
        {
            this.sessionData = sessionData;
            // The list is copied first because disposing a control removes it from the collection
            // being enumerated.
            foreach (var control in screenPanel.Controls.Cast<Control>().Concat(functionPanel.Controls.Cast<Control>()).ToList()) control.Dispose();
            inputs.Clear();
            bounds.Clear();
            // A new list rather than Clear, so nothing still holding the old one sees it change.
            functions = new List<ScreenFunction>();
            list = null;
            firstInput = null;
            var screen = sessionData.Screens.LastOrDefault();
            // With no screen left, the panels stay empty and the title is unchanged.
            if (screen == null) return;

            window.Text = screen.ProgramTitle;
            statusbar.InfoText1 = screen.ProgramName + " / " + screen.MaskName;
            statusLabel.Text = screen.StatusText;
            // The Enter button always comes first and is the last fallback for the focus.
            var enter = new Button { Text = "Eingabe", AutoSize = true };
            enter.Click += (s, e) => Complete(new EnterAction());
            functionPanel.Controls.Add(enter);
            foreach (var function in screen.Elements.OfType<ScreenFunction>())
            {
                var key = FunctionKey(function);
                // Keys 1 to 12 show as "F3 ", 13 to 24 as "Shift+F3 ", and functions without a key
                // show only their text.
                var button = new Button { Text = (key == 0 ? "" : key <= 12 ? $"F{key} " : $"Shift+F{key - 12} ") + function.Text, AutoSize = true, Tag = function };
                button.Click += (s, e) => Complete(new FunctionAction { ChosenFunction = function });
                functionPanel.Controls.Add(button);
                functions.Add(function);
            }

            // Layout now lets the function bar take its height, so the screen panel's client size
            // below is final.
            window.PerformLayout();
            // A popup is drawn over the last non-popup screen, which is shown inactive and without
            // its own list.
            var baseScreen = screen.IsPopUp ? sessionData.Screens.LastOrDefault(x => !x.IsPopUp) : null;
            if (baseScreen != null) BuildElements(baseScreen, screenPanel, false);

            var target = screenPanel;
            if (screen.IsPopUp)
            {
                // Popup-Maske über der darunterliegenden Maske
                target = new Panel { BorderStyle = BorderStyle.FixedSingle, BackColor = SystemColors.Info, Location = new Point(40, 40) };
                screenPanel.Controls.Add(target);
                // Brought to front so it covers the base screen's controls, which were added
                // before it.
                target.BringToFront();
            }

            BuildElements(screen, target, true);
            if (screen.IsPopUp)
            {
                // The popup is sized around its content, at least 200×60 px plus a margin.
                var area = target.Controls.Cast<Control>().Aggregate(new Rectangle(0, 0, 200, 60), (a, c) => Rectangle.Union(a, c.Bounds));
                target.Size = new Size(area.Right + Margin, area.Bottom + Margin);
            }

            // The status bar's list block reflects the active screen's list only.
            var container = screen.Elements.FindScreenElement(x => x is ScreenContainer) as ScreenContainer;
            statusbar.ShowContainerBlock = container != null;
            statusbar.ContainerRowCount = container == null ? 0 : container.Records.Count;
            statusbar.DefaultAction = container?.DefaultPopup?.Text;
            // JoinScreen needs every control of the screen to exist, so it runs last before
            // showing.
            JoinScreen(screen);
            window.Show();
            // The focus goes to firstInput, else the list, else the Enter button.
            window.Activate();
            (firstInput ?? list ?? (Control)enter).Focus();
        }

        private void BuildElements(ScreenStructure screen, Control parent, bool active)
        {
            // Frames and the list are collected during the walk and handled afterwards.
            var frames = new List<GroupBox>();
            ScreenContainer container = null;
            AddElements(screen.Elements, parent, active, frames, ref container, Point.Empty);
            // Fields are added to the same parent as their frame, so the frames go to the back to
            // keep the fields visible.
            foreach (var frame in frames) frame.SendToBack();
            if (container != null)
            {
                // The list goes below every control already placed; an empty parent puts it at the
                // top margin.
                var top = parent.Controls.Cast<Control>().Select(x => x.Bottom).DefaultIfEmpty(0).Max() + Margin;
                var listView = AddContainer(container, active);
                // On the main panel the list fills the remaining space, at least 300×120 px; in a
                // popup it has a fixed 560×200 px.
                listView.Bounds = parent == screenPanel
                    ? new Rectangle(Margin, top, Math.Max(300, parent.ClientSize.Width - 2 * Margin), Math.Max(120, parent.ClientSize.Height - top - Margin))
                    : new Rectangle(Margin, top, 560, 200);
                // Anchoring on all sides lets the main list grow and shrink with the window.
                listView.Anchor = parent == screenPanel ? AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right : AnchorStyles.Top | AnchorStyles.Left;
                parent.Controls.Add(listView);
                // An inactive list on a base screen is shown but never becomes the list used for
                // browsing and row counts.
                if (active) list = listView;
            }
        }

        private void AddElements(IEnumerable<ScreenElement> elements, Control parent, bool active, List<GroupBox> frames, ref ScreenContainer container, Point offset)
        {
            foreach (var element in elements)
            {
                var position = element.Position;
                // The special elements are tried first; only when AddElement declines is the
                // element handled here.
                if (AddElement(element, parent, active, frames, ref container, offset)) continue;
                if (element is ScreenField)
                {
                    AddField((ScreenField)element, parent, active, offset);
                }
                else if (element is ScreenContainer)
                {
                    // The list is only remembered here; if several are met, the last one is drawn
                    // by BuildElements.
                    container = (ScreenContainer)element;
                }
                else if (!(element is ScreenFunction))
                {
                    // Function elements are buttons built by BuildScreen; every other element is
                    // treated as a container of further elements.
                    var inner = offset;
                    if (element is ScreenFrame)
                    {
                        // Die Zeilen im Rahmen zählen ab seiner Titelzeile
                        var frame = new GroupBox { Text = element.Name, Bounds = new Rectangle(offset.X + Margin / 2 + position.Column * ColumnWidth, offset.Y + position.Row * RowHeight, Math.Max(1, position.Width) * ColumnWidth, Math.Max(1, position.Height) * RowHeight + Margin) };
                        parent.Controls.Add(frame);
                        frames.Add(frame);
                        // The inner offset starts 14 px below the frame's top, under its title.
                        inner = new Point(frame.Left, frame.Top + 14);
                    }

                    // Rahmen, Seiten und weitere Bereiche: ihre Felder stehen an ihrer Position darin
                    AddElements(element.Elements, parent, active, frames, ref container, inner);
                }
            }
        }

        private void AddField(ScreenField field, Control parent, bool active, Point offset)
        {
            // Invisible fields get no control and no entry in bounds, so fields attached to them
            // are placed as if the reference were empty.
            if (field.Invisible) return;
            var position = field.Position;
            Rectangle reference;
            // Lookup is by name among the fields placed earlier in this build; an unknown or
            // missing reference leaves an empty rectangle at (0, 0).
            bounds.TryGetValue(position.ReferenzFeld ?? "", out reference);
            Point at;
            switch (position.FieldAttachmentBehaviour)
            {
                case FieldAttachmentBehaviour.RechtsOhneAbstand:
                    // Directly right of the reference: 2 px gap, top-aligned.
                    at = new Point(reference.Right + 2, reference.Top);
                    break;
                case FieldAttachmentBehaviour.RechtsMitAbstand:
                    // Right of the reference with a 12 px gap.
                    at = new Point(reference.Right + 12, reference.Top);
                    break;
                case FieldAttachmentBehaviour.UntenMitTextwechselUeberschrift:
                case FieldAttachmentBehaviour.UntenOhneTextwechselUeberschrift:
                    // Below the reference, left-aligned; both variants are placed the same way.
                    at = new Point(reference.Left, reference.Bottom + 2);
                    break;
                default:
                    // Absolute grid position: column 2 and row 3 at offset 0 give (208, 92).
                    at = new Point(offset.X + Margin + position.Column * ColumnWidth, offset.Y + Margin + position.Row * RowHeight);
                    break;
            }

            var x = at.X;
            if (field.DisplayTitle && !string.IsNullOrEmpty(field.Description))
            {
                var label = new Label { Text = field.Description, AutoSize = true, Location = new Point(at.X, at.Y + 4) };
                parent.Controls.Add(label);
                // A title takes at least 160 px on the grid, so the inputs of neighbouring rows
                // line up; attached fields use just the title's own width.
                x += Math.Max(label.PreferredWidth + 6, position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.Normal ? 160 : 0);
            }

            // Hidden and write-only fields start empty, so their data is never shown.
            var data = field.Hidden || field.DisplayMode == FieldDisplayMode.Writeonly ? "" : field.Data ?? "";
            // A field on an inactive screen is never writable, whatever its mode.
            var writeable = active && field.DisplayMode != FieldDisplayMode.Display;
            Control input;
            if (field.Values.Count > 0)
            {
                var combo = new ComboBox { DropDownStyle = field.CanEnterText ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList, Enabled = writeable };
                combo.Items.AddRange(field.Values.ToArray());
                // The entry is chosen by value; if none matches and typing is allowed, the raw
                // data is shown as text.
                combo.SelectedItem = field.Values.FirstOrDefault(v => v.Value == data);
                if (combo.SelectedItem == null && field.CanEnterText) combo.Text = data;
                input = combo;
            }
            else if (field.LineCount > 1)
            {
                // Fields with more than one line always use the multiline editor.
                input = FieldEditor(field, data, writeable);
            }
            else
            {
                input = new TextBox
                {
                    Text = data, ReadOnly = !writeable, UseSystemPasswordChar = field.Password, Multiline = field.LineCount > 1,
                    MaxLength = field.LengthInChars > 0 ? field.LengthInChars : 32767,
                    CharacterCasing = field.Uppercase ? CharacterCasing.Upper : CharacterCasing.Normal,
                    TextAlign = field.DataType == DataType.Numeric ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                };
            }

            // Width in characters: DisplayLength, else LengthInChars, or the longest value text
            // plus 3 for the drop-down button, at least 2. Length 10 gives 10*8+12 = 92 px, capped
            // at 600.
            var chars = Math.Max(2, Math.Max(field.DisplayLength > 0 ? field.DisplayLength : field.LengthInChars, field.Values.Select(v => v.ToString().Length + 3).DefaultIfEmpty(0).Max()));
            // Multiline fields take their row count in height: 4 lines give 4*28-6 = 106 px;
            // single-line inputs keep their own height.
            input.Bounds = new Rectangle(x, at.Y, Math.Min(600, CharWidth * chars + 12), field.LineCount > 1 ? field.LineCount * RowHeight - 6 : input.Height);
            // Tag links the control to its field; Complete, JoinScreen and the chart click rely on
            // it.
            input.Tag = field;
            if (field.ColorBackground.HasValue) input.BackColor = field.ColorBackground.Value;
            if (!string.IsNullOrEmpty(field.TipText)) toolTip.SetToolTip(input, field.TipText);
            parent.Controls.Add(input);
            if (writeable)
            {
                // Only writable inputs are copied back by Complete and can take the first focus.
                inputs.Add(input);
                if (firstInput == null) firstInput = input;
            }

            if (field.IsError)
            {
                // Fehlermarkierung des Servers (ERR)
                input.BackColor = Color.MistyRose;
                var error = new Label { Text = field.ErrorText, ForeColor = Color.Red, AutoSize = true, Location = new Point(input.Right + 6, at.Y + 4) };
                parent.Controls.Add(error);
                // An error field takes the focus unless an earlier field with an error already
                // holds it, so the first erroneous writable field wins.
                if (writeable && !(firstInput?.Tag is ScreenField && ((ScreenField)firstInput.Tag).IsError)) firstInput = input;
            }

            // The stored rectangle starts at the title, so a field attached below lines up with
            // the title, not with the input.
            bounds[field.Name] = Rectangle.FromLTRB(at.X, at.Y, input.Right, input.Bottom);
        }

        private ListView AddContainer(ScreenContainer container, bool active)
        {
            // An inactive list is disabled, so rows cannot be chosen on a base screen under a
            // popup.
            var listView = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, GridLines = true, Enabled = active };
            foreach (var column in container.Columns)
            {
                // A column is as wide as its width or its title, whichever is longer, in
                // characters plus 12 px.
                listView.Columns.Add(column.TextWide, Math.Max(column.Width, (column.TextWide ?? "").Length) * CharWidth + 12,
                    column.Alignment == ScreenColumnAlignment.Right ? HorizontalAlignment.Right : column.Alignment == ScreenColumnAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left);
            }

            var blinking = new List<ListViewItem.ListViewSubItem>();
            foreach (var record in container.Records)
            {
                AddRecord(listView, container.Columns, record, "", blinking);
                // Sub-records follow their record directly and are indented by four spaces in the
                // first column.
                foreach (var subRecord in record.SubRecords) AddRecord(listView, container.Columns, subRecord, "    ", blinking);
            }

            if (blinking.Count > 0)
            {
                // One timer per list flips all blinking cells every 500 ms and is disposed
                // together with the list.
                var blink = new System.Windows.Forms.Timer { Interval = 500, Enabled = true };
                blink.Tick += (s, e) => blinking.ForEach(Invert);
                listView.Disposed += (s, e) => blink.Dispose();
            }

            // The first row is preselected, so Enter and the context menu have a record to work
            // on.
            if (listView.Items.Count > 0) listView.Items[0].Selected = true;
            var menu = new ContextMenuStrip();
            AddPopups(menu.Items, container.Elements, listView, container);
            listView.ContextMenuStrip = menu;
            // Activation uses the default popup, or the container's first function when it has
            // none.
            listView.ItemActivate += (s, e) => ChooseRecord(listView, container.DefaultPopup ?? container.Elements.OfType<ScreenFunction>().FirstOrDefault());
            listView.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) ChooseRecord(listView, container.DefaultPopup ?? container.Elements.OfType<ScreenFunction>().FirstOrDefault());
            };
            return listView;
        }

        /// <summary>
        /// Ein Satz der Liste: die Farbe der Spalte (COL) als Hintergrund ihrer Zellen, der Effekt der Zelle (RCO): invers, blinkend (im Wechsel invers), hervorgehoben (fett)
        /// </summary>
        private static void AddRecord(ListView listView, List<ScreenColumn> columns, ScreenRecord record, string indent, List<ListViewItem.ListViewSubItem> blinking)
        {
            // UseItemStyleForSubItems is off so each cell can keep its own colors and font; a
            // record without cells still gets one empty cell.
            var item = new ListViewItem(record.Cells.Select((c, i) => (i == 0 ? indent : "") + c.FirstLine).DefaultIfEmpty("").ToArray()) { Tag = record, UseItemStyleForSubItems = false };
            // Non-selectable records are greyed out; ChooseRecord also refuses them.
            if (!record.Selectable) item.ForeColor = Color.Gray;
            for (int i = 0; i < record.Cells.Count; i++)
            {
                var cell = item.SubItems[i];
                cell.ForeColor = item.ForeColor;
                // Columns without an alternative color, or cells beyond the defined columns, take
                // the list's background.
                cell.BackColor = i < columns.Count && columns[i].AlternativeColor.HasValue ? columns[i].AlternativeColor.Value : listView.BackColor;
                var effect = record.Cells[i].Effect;
                // Inversion happens after the colors are set, so it swaps the final foreground and
                // background.
                if (effect == ScreenCellEffect.Inverse) Invert(cell);
                else if (effect == ScreenCellEffect.Blink) blinking.Add(cell);
                else if (effect == ScreenCellEffect.Show) cell.Font = new Font(listView.Font, FontStyle.Bold);
            }

            listView.Items.Add(item);
        }

        private static void Invert(ListViewItem.ListViewSubItem cell)
        {
            // Swapping twice restores the colors, which is how the blink timer toggles.
            var fore = cell.ForeColor;
            cell.ForeColor = cell.BackColor;
            cell.BackColor = fore;
        }

        private void AddPopups(ToolStripItemCollection items, IEnumerable<ScreenElement> elements, ListView listView, ScreenContainer container)
        {
            foreach (var popup in elements.OfType<ScreenFunction>())
            {
                var item = new ToolStripMenuItem(popup.Text);
                // The default popup is shown in bold, as it is the one that activation and Enter
                // run.
                if (popup == container.DefaultPopup) item.Font = new Font(item.Font, FontStyle.Bold);
                // A function with children becomes a submenu; only leaves choose a record.
                if (popup.Elements.Count > 0) AddPopups(item.DropDownItems, popup.Elements, listView, container);
                else item.Click += (s, e) => ChooseRecord(listView, popup);
                items.Add(item);
            }
        }

        private void ChooseRecord(ListView listView, ScreenFunction popup)
        {
            var record = listView.SelectedItems.Count > 0 ? listView.SelectedItems[0].Tag as ScreenRecord : null;
            // Without a selection, a popup or a selectable record, nothing is sent and the screen
            // keeps waiting.
            if (record == null || popup == null || !record.Selectable) return;
            // With single selection the count is at most 1.
            Complete(new RecordAction { ChosenRecord = record, ChosenPopup = popup, Markierung = RecordMarking.None, RecordCount = listView.SelectedItems.Count });
        }

        /// <summary>
        /// Die Funktionstaste einer Funktion (Name "0001" bis "0024" = F1 bis F24, F13 bis F24 mit Umschalt), sonst 0
        /// </summary>
        private static int FunctionKey(ScreenFunction function)
        {
            int key;
            // Leading zeros are accepted, so "0003" is F3; names outside 1..24 or not numeric get
            // no key.
            return int.TryParse(function.Name, out key) && key >= 1 && key <= 24 ? key : 0;
        }

        /// <summary>
        /// Meldung (BOX) mit ihren Schaltflächen; die gewählte Schaltfläche ist die Antwort
        /// </summary>
        private ScreenAction ShowMessage(ScreenMessage message)
        {
            // The answers come from the enum name split at capitals, with OK kept whole: a name
            // like "YesNoCancel" gives Yes, No, Cancel.
            var answers = Regex.Matches(message.Buttons.ToString(), "OK|[A-Z][a-z]+").Cast<Match>().Select(m => (MessageAnswer)Enum.Parse(typeof(MessageAnswer), m.Value)).ToList();
            // Closing the dialog without a button answers Cancel if it was offered, otherwise the
            // last button's answer.
            var result = answers.Contains(MessageAnswer.Cancel) ? MessageAnswer.Cancel : answers.Last();
            // Without a title, the message type picks one of these texts by its numeric value.
            var titles = new[] { "Information", "Warnung", "Fehler", "Frage", "Hinweis" };
            using (var dialog = new Form { Text = message.Title ?? titles[(int)message.MessageType], FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, StartPosition = FormStartPosition.CenterParent, Icon = icon })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
                var text = string.IsNullOrEmpty(message.HeadingLine) ? message.Text : message.HeadingLine + Environment.NewLine + Environment.NewLine + message.Text;
                layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(560, 0), Margin = new Padding(0, 0, 0, 12) });
                var buttons = new FlowLayoutPanel { AutoSize = true };
                var names = new Dictionary<MessageAnswer, string> { { MessageAnswer.OK, "OK" }, { MessageAnswer.Cancel, "Abbrechen" }, { MessageAnswer.Yes, "Ja" }, { MessageAnswer.No, "Nein" } };
                foreach (var answer in answers)
                {
                    // Every button closes the dialog, and its click records which answer was
                    // chosen.
                    var button = new Button { Text = names[answer], DialogResult = DialogResult.OK };
                    button.Click += (s, e) => result = answer;
                    buttons.Controls.Add(button);
                }

                layout.Controls.Add(buttons);
                dialog.Controls.Add(layout);
                // Enter presses the first button.
                dialog.AcceptButton = (Button)buttons.Controls[0];
                // A hidden main window, before login, is not used as the owner.
                dialog.ShowDialog(window.Visible ? window : null);
            }

            return new MessageAction { Answer = result };
        }
    }
}
