/*
 * Builds the controls for screen elements that are not plain fields and, once a screen is built,
 * wires up the field functions. AddElements hands every element to AddElement first. That method
 * turns charts, matrices, images, designer canvases and notebooks into placed controls and returns
 * false for everything else, so the caller draws those itself. Each control carries its model
 * object in Tag. Chart clicks, toggles and context menus find their controls by walking
 * Descendants of screenPanel and comparing Tag. JoinScreen therefore has to run after the whole
 * screen is built, because it only sees controls that already exist.
 */
namespace ELVAZO.NetworkClient.WindowsFormsView
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using ELVAZO.NetworkClient.Controller;
    using ELVAZO.NetworkClient.Model;
    using ELVAZO.NetworkClient.Model.Actions;
    using ELVAZO.NetworkClient.Model.Enums;
    using ELVAZO.NetworkClient.WindowsFormsView.Chart;
    using ELVAZO.NetworkClient.WindowsFormsView.MultilineEditor;

    /// <summary>
    /// Die weiteren Elemente einer Maske: Diagramme (CHT), Matrix (MAT/MTE), Bilder (IMG/UPI), Register (PAG), Designer (CNV/CEM),
    /// mehrzeilige Felder, umgeschaltete Felder (TOG), die Feldfunktionen und der Aktualisierungstimer der Statusleiste.
    /// </summary>
    public partial class WindowsFormsView
    {
        /// <summary>
        /// A static logger for the type; RequestScreen and Complete also write their timing keys
        /// through it.
        /// </summary>
        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Pixel grid of the designer: each canvas row is 20 px high, and a 24 px strip on the left
        /// holds the print marks.
        /// </summary>
        private const int CanvasRowHeight = 20, CanvasMarkWidth = 24;

        /// <summary>
        /// Created once by the first JoinScreen and reused for every later screen; each screen only
        /// resets its counter and Enabled.
        /// </summary>
        private Timer refreshTimer;

        /// <summary>
        /// Die vom Server unterstützten Zeichen (CS2) für die mehrzeiligen Felder
        /// </summary>
        private bool[] CharMask => sessionData?.ConfigClient?.PresentationConfig?.InvalidCharMask;

        /// <summary>
        /// Zeigt Diagramm, Matrix, Bild, Designer und Register; false für die übrigen Elemente
        /// </summary>
        private bool AddElement(ScreenElement element, Control parent, bool active, List<GroupBox> frames, ref ScreenContainer container, Point offset)
        {
            // Only the five element types below produce a control; anything else returns false
            // before any layout happens.
            Control control;
            if (element is ScreenChart) control = AddChart((ScreenChart)element, active);
            else if (element is ScreenMatrix) control = AddMatrix((ScreenMatrix)element, active);
            else if (element is ScreenImage) control = AddImage((ScreenImage)element, active);
            else if (element is ScreenCanvas) control = AddCanvas((ScreenCanvas)element, active);
            else if (element is ScreenNotebook) control = AddNotebook(element, active, frames, ref container);
            else return false;

            // Placement runs after the control is built, so a notebook's pages and their contents
            // already exist at this point.
            var position = element.Position;
            if (position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.Normal)
            {
                // Grid placement replaces whatever size the Add method set. For example, column 1,
                // row 2, width 3 and height 4 at offset 0 give (108, 64, 300, 112); a width or
                // height of 0 still yields one cell.
                control.Bounds = new Rectangle(offset.X + Margin + position.Column * ColumnWidth, offset.Y + Margin + position.Row * RowHeight, Math.Max(1, position.Width) * ColumnWidth, Math.Max(1, position.Height) * RowHeight);
            }
            else
            {
                // Am Fenster ausgerichtet: unter dem, was schon steht
                control.Location = new Point(offset.X + Margin, parent.Controls.Cast<Control>().Select(x => x.Bottom).DefaultIfEmpty(offset.Y).Max() + Margin);
            }

            // The control is added after it is positioned, so the window-attached case above
            // measures only the siblings placed before it.
            parent.Controls.Add(control);
            return true;
        }

        private Control AddChart(ScreenChart screenChart, bool active)
        {
            // Only a vertical bar chart maps to Bar; every other chart type is drawn as a pie. The
            // 500×300 size only survives when the element is window-attached.
            var chart = new ChartControl { Size = new Size(500, 300), Type = screenChart.ChartType == Model.Enums.ChartType.VerticalBarchart ? Chart.ChartType.Bar : Chart.ChartType.Pie };
            // Each item reads its field's data at the moment the chart asks for Value, so Reload
            // shows the data as it is now.
            chart.Items.AddRange(screenChart.Elements.OfType<ScreenChartElement>().Select(x => new ChartItem(x)));
            chart.Reload();
            if (active)
            {
                // Ein Klick auf den Wert führt zu seinem Feld
                chart.ItemClicked += (s, e) =>
                {
                    // The lookup runs at click time over the whole screenPanel, so it also finds
                    // fields that were added after the chart.
                    var item = e.Item as ChartItem;
                    // If no control carries the element's field as Tag, the click does nothing.
                    if (item != null) Descendants(screenPanel).FirstOrDefault(x => x.Tag == item.Element.Field)?.Focus();
                };
            }

            return chart;
        }

        /// <summary>
        /// Matrix: je Schicht (Z) eine Tabelle mit den Titeln der Spalten (X) und Zeilen (Y); was in die Zellen geschrieben wird, steht in ihren Daten
        /// </summary>
        private Control AddMatrix(ScreenMatrix matrix, bool active)
        {
            // GrowAndShrink lets the box take exactly the size of the labels and cells placed at
            // absolute positions inside it.
            var box = new GroupBox { Text = matrix.Description, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Tag = matrix };
            // Cell width is at least four characters: LengthInChars 6 gives 6*8+12 = 60 px. y is
            // the running top of the next line inside the box.
            int width = Math.Max(4, matrix.LengthInChars) * CharWidth + 12, y = 20;
            // There is at least one layer even without Z titles; then no layer heading is drawn.
            for (int z = 1; z <= Math.Max(1, matrix.AxisZ.Titles.Count); z++)
            {
                if (matrix.AxisZ.Titles.Count > 0)
                {
                    box.Controls.Add(new Label { Text = matrix.AxisZ.Titles[z - 1], AutoSize = true, Font = new Font(box.Font, FontStyle.Bold), Location = new Point(Margin, y) });
                    y += RowHeight - 6;
                }

                for (int x = 1; x <= matrix.AxisX.Titles.Count; x++)
                {
                    // Column x positions start after a ColumnWidth-wide strip that holds the Y
                    // titles; column 2 with 60 px cells starts at 8+100+64 = 172.
                    box.Controls.Add(new Label { Text = matrix.AxisX.Titles[x - 1], AutoEllipsis = true, Bounds = new Rectangle(Margin + ColumnWidth + (x - 1) * (width + 4), y, width, RowHeight - 8) });
                }

                y += RowHeight - 6;
                // At least one row is drawn even without Y titles. Cells exist only under X
                // titles, so a matrix without X titles shows no cells.
                for (int row = 1; row <= Math.Max(1, matrix.AxisY.Titles.Count); row++)
                {
                    if (matrix.AxisY.Titles.Count > 0) box.Controls.Add(new Label { Text = matrix.AxisY.Titles[row - 1], AutoEllipsis = true, Bounds = new Rectangle(Margin, y + 4, ColumnWidth - 4, RowHeight - 8) });
                    for (int x = 1; x <= matrix.AxisX.Titles.Count; x++)
                    {
                        // Coordinates are 1-based in all three axes. A missing cell leaves a gap
                        // in its row.
                        var cell = matrix.Cells.FirstOrDefault(c => c.X == x && c.Y == row && c.Z == z);
                        if (cell == null) continue;
                        var input = new TextBox
                        {
                            Text = cell.Data, ReadOnly = !active || cell.DisplayMode != FieldDisplayMode.Writeable, MaxLength = Math.Max(1, matrix.LengthInChars), Tag = cell,
                            TextAlign = matrix.DataType == DataType.Numeric ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                            Bounds = new Rectangle(Margin + ColumnWidth + (x - 1) * (width + 4), y, width, RowHeight - 6),
                        };
                        // The first writable cell gets the focus, but any later error cell
                        // overrides it, so the cursor lands on the last erroneous cell.
                        if (!input.ReadOnly && (firstInput == null || cell.IsError)) firstInput = input;
                        if (cell.IsError)
                        {
                            // Fehlermarkierung des Servers (ERR), bis die Zelle geändert wird
                            input.BackColor = Color.MistyRose;
                            toolTip.SetToolTip(input, cell.ErrorText);
                            // With several error cells, the status line keeps the text of the last
                            // one built.
                            statusLabel.Text = cell.ErrorText;
                        }

                        // Unlike plain fields, which Complete copies back, matrix cells write
                        // straight into the model on every change and drop their error mark.
                        input.TextChanged += (s, e) =>
                        {
                            cell.Data = input.Text;
                            cell.IsError = false;
                        };
                        box.Controls.Add(input);
                    }

                    y += RowHeight;
                }
            }

            return box;
        }

        /// <summary>
        /// Bild aus dem lokalen Ordner der vom Server geladenen Dateien; fehlt es, bleibt die Fläche leer
        /// </summary>
        private Control AddImage(ScreenImage screenImage, bool active)
        {
            // The square is at least 32 px on each side. In grid placement the element's bounds
            // override this size.
            var box = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle, Size = new Size(Math.Max(32, screenImage.Size), Math.Max(32, screenImage.Size)), Tag = screenImage };
            // Images are looked up by name in the download folder, so a file fetched with the menu
            // below is found when the screen is next built.
            var resource = ResourceMultiSizeImage.GetResource(screenImage.Name, NetworkClientController.DownloadFolder);
            resource.TempPath = NetworkClientController.DownloadFolder;
            resource.LoadInfo();
            // Only images that are not marked IfsImage hand the loaded resource back to the model.
            if (!screenImage.IfsImage) screenImage.Image = resource;
            var original = resource.Exists ? resource.OriginalImage : null;
            // The original picture is preferred; if it has none, the biggest icon is shown as a
            // bitmap, and a missing resource leaves the box empty.
            box.Image = original == null ? null : original.Image ?? original.BiggestIcon?.ToBitmap();
            // Scaling waits for the handle, because only then does the box have the size it was
            // placed with.
            if (original != null) box.HandleCreated += (s, e) => ShowImage(box, resource);
            // Inactive images, such as those on a base screen under a popup, get no menu and no
            // link.
            if (!active) return box;

            // Only the first weblink with a non-empty target is used, both as a menu item and as
            // the left-click action.
            var link = screenImage.Elements.OfType<ScreenFunctionImageWeblink>().FirstOrDefault(x => !string.IsNullOrEmpty(x.Link));
            var menu = new ContextMenu();
            // The scale factor is the smaller of the two ratios so the whole image fits. A 64×64
            // box over a 128×256 original gives min(0.5, 0.25) = 0.25, and 1 when there is no
            // original or one side is zero.
            menu.MenuItems.Add("Hilfe zum Bild", (s, e) => Complete(new ImageHelpAction
            {
                ScreenImage = screenImage, DisplaySize = box.Size,
                Skalierung = original == null || original.Width == 0 || original.Height == 0 ? 1 : Math.Min((float)box.Width / original.Width, (float)box.Height / original.Height),
            }));
            if (link != null)
            {
                menu.MenuItems.Add(link.Text, (s, e) => OpenLink(link.Link));
                box.Click += (s, e) => OpenLink(link.Link);
            }

            menu.MenuItems.Add("Bild vom Server laden", (s, e) =>
            {
                // The folder is created first because File.Create fails when its directory does
                // not exist.
                Directory.CreateDirectory(NetworkClientController.DownloadFolder);
                // The file is created locally before the action reaches the adapter, which writes
                // the server's data into this stream.
                Complete(new LoadBinaryFileAction { FileName = screenImage.Name, TargetStream = File.Create(NetworkClientController.DownloadPath(screenImage.Name)) });
            });
            box.ContextMenu = menu;
            return box;
        }

        /// <summary>
        /// Das Bild in der Grösse des Elements: mit Sessionmanager skaliert er es, sonst der Client; bis es skaliert ist (Reload), bleibt das Original
        /// </summary>
        private void ShowImage(PictureBox box, ResourceMultiSizeImage resource)
        {
            EventHandler resized = null;
            resized = (s, e) =>
            {
                // The handler removes itself first, so it runs for one reload only.
                resource.Reload -= resized;
                try
                {
                    // BeginInvoke puts the update on the window's thread, whichever thread raised
                    // Reload.
                    window.BeginInvoke((Action)(() =>
                    {
                        // A box disposed in the meantime, by a rebuilt screen, is left alone, and
                        // a null result keeps the image it already shows.
                        if (!box.IsDisposed) box.Image = resource.GetImage(box.Width, box.Height) ?? box.Image;
                    }));
                }
                catch (InvalidOperationException)
                {
                    // Das Fenster ist schon geschlossen
                }
            };
            // The subscription comes before GetImage so a reload that completes between the two
            // calls is not lost.
            resource.Reload += resized;
            var image = resource.GetImage(box.Width, box.Height);
            if (image == null) return;
            // When a scaled image is already available, the reload handler is no longer needed.
            resource.Reload -= resized;
            box.Image = image;
        }

        private void OpenLink(string link)
        {
            try
            {
                // The link is handed to the shell as it stands, so a web address or a file path
                // opens with its registered program.
                Process.Start(link);
            }
            catch (Exception ex)
            {
                // The failure is logged and then shown to the user; it never reaches the caller.
                logger.DebugException(ex, "Der Weblink " + link + " konnte nicht geöffnet werden.");
                MessageBox.Show(window, "Der Weblink " + link + " konnte nicht geöffnet werden: " + ex.Message, "ELVAZO Network Client", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Designer: die Elemente an Zeile und Spalte (Druckmarken in Spalte 0), verschiebbar, wenn der Designer bearbeitbar ist;
        /// ihre Positionen fragt der Server danach mit CED ab
        /// </summary>
        private Control AddCanvas(ScreenCanvas canvas, bool active)
        {
            // Size follows the grid: 80 columns and 30 rows give 24+640+2 = 666 by 600+2 = 602 px.
            var panel = new Panel { BorderStyle = BorderStyle.FixedSingle, BackColor = SystemColors.Window, Size = new Size(CanvasMarkWidth + canvas.Columns * CharWidth + 2, canvas.Rows * CanvasRowHeight + 2), Tag = canvas };
            // The panel's own menu has no field, so it offers only the designer help.
            if (active) panel.ContextMenu = CanvasMenu(canvas, null, 0);
            for (int i = 0; i < canvas.Fields.Count; i++)
            {
                var field = canvas.Fields[i];
                // Deleted fields get no label but still take their place in the index count.
                if (field.Deleted) continue;
                var label = new Label
                {
                    Text = field.Description, Bounds = CanvasBounds(field), Tag = field, AutoEllipsis = true, BorderStyle = BorderStyle.FixedSingle, BackColor = SystemColors.Info,
                    TextAlign = field.Alignment == ScreenCanvasFieldAlignment.Links ? ContentAlignment.MiddleLeft : ContentAlignment.MiddleRight,
                };
                panel.Controls.Add(label);
                if (!active) continue;
                // Index is the 1-based position in canvas.Fields, deleted fields included, so it
                // matches the server's numbering of the designer elements.
                int index = i + 1;
                label.ContextMenu = CanvasMenu(canvas, field, index);
                if (field.HasSettingsPage) label.DoubleClick += (s, e) => Complete(new ShowDesignerElementSettingsPageAction { ScreenCanvasFieldIndex = index });
                // Non-editable designers keep the menu and double-click but cannot be dragged.
                if (!canvas.Editable) continue;

                // Each label has its own grip, the mouse position inside the label when the button
                // went down.
                var grip = Point.Empty;
                label.Cursor = Cursors.SizeAll;
                label.MouseDown += (s, e) => grip = e.Location;
                label.MouseMove += (s, e) =>
                {
                    // Moving by the mouse offset relative to the grip keeps the same spot of the
                    // label under the cursor.
                    if (e.Button == MouseButtons.Left) label.Location = new Point(label.Left + e.X - grip.X, label.Top + e.Y - grip.Y);
                };
                label.MouseUp += (s, e) =>
                {
                    if (e.Button != MouseButtons.Left) return;
                    // Top snaps to the nearest row and is clamped to 1..Rows: top 47 gives
                    // (47+10)/20+1 = 3.
                    field.Row = Math.Min(canvas.Rows, Math.Max(1, (label.Top + CanvasRowHeight / 2) / CanvasRowHeight + 1));
                    // Print marks keep their column. Other fields snap to the nearest character
                    // and stay inside the width: 80 columns and field width 10 allow columns 1 to
                    // 71.
                    if (!field.IsPrintMark) field.Column = Math.Min(Math.Max(1, canvas.Columns - field.Width + 1), Math.Max(1, (label.Left - CanvasMarkWidth + CharWidth / 2) / CharWidth + 1));
                    // The label jumps to the snapped grid position, which is also what the server
                    // later reads back from the field.
                    label.Bounds = CanvasBounds(field);
                };
            }

            return panel;
        }

        /// <summary>
        /// An index of 0 together with a null field builds the panel's menu; only fields with a
        /// settings page get the settings entry.
        /// </summary>
        private ContextMenu CanvasMenu(ScreenCanvas canvas, ScreenCanvasField field, int index)
        {
            var menu = new ContextMenu();
            if (field != null && field.HasSettingsPage) menu.MenuItems.Add("Einstellungen...", (s, e) => Complete(new ShowDesignerElementSettingsPageAction { ScreenCanvasFieldIndex = index }));
            menu.MenuItems.Add("Hilfe zum Designer", (s, e) => Complete(new CanvasHelpAction { ScreenCanvas = canvas }));
            return menu;
        }

        private static Rectangle CanvasBounds(ScreenCanvasField field)
        {
            // Print marks sit in the left strip at x = 2 and are 20 px wide regardless of column.
            // Fields start after the strip: column 1, row 1 gives (24, 0). A width of 0 still gets
            // one character.
            return field.IsPrintMark
                ? new Rectangle(2, (field.Row - 1) * CanvasRowHeight, CanvasMarkWidth - 4, CanvasRowHeight)
                : new Rectangle(CanvasMarkWidth + (field.Column - 1) * CharWidth, (field.Row - 1) * CanvasRowHeight, Math.Max(1, field.Width) * CharWidth, CanvasRowHeight);
        }

        /// <summary>
        /// Register: jede Seite (PAG) ein Reiter mit ihren Feldern
        /// </summary>
        private Control AddNotebook(ScreenElement notebook, bool active, List<GroupBox> frames, ref ScreenContainer container)
        {
            var tabs = new TabControl { Tag = notebook };
            // Only ScreenPages children become tabs; other children of the notebook are not shown.
            foreach (var page in notebook.Elements.OfType<ScreenPages>())
            {
                var tab = new TabPage(page.Name) { Tag = page, AutoScroll = true };
                tabs.TabPages.Add(tab);
                // Pages share the screen's frames list and container reference, so a list inside a
                // page is drawn by BuildElements below the content, not on the tab.
                AddElements(page.Elements, tab, active, frames, ref container, Point.Empty);
            }

            // The union starts at 300×60, so an empty notebook still has that size.
            var area = tabs.TabPages.Cast<TabPage>().SelectMany(x => x.Controls.Cast<Control>()).Aggregate(new Rectangle(0, 0, 300, 60), (a, c) => Rectangle.Union(a, c.Bounds));
            // Three margins plus 24 px leave room for the tab headers. In grid placement
            // AddElement replaces this size with the element's bounds.
            tabs.Size = new Size(area.Right + 3 * Margin, area.Bottom + 3 * Margin + 24);
            return tabs;
        }

        /// <summary>
        /// Mehrzeiliges Feld im Editor (MultilineEditor), ungültige Zeichen nach dem Zeichensatz des Servers
        /// </summary>
        private Control FieldEditor(ScreenField field, string data, bool writeable)
        {
            var editor = new FieldEditor { InvalidCharMask = CharMask, ReadOnly = !writeable, NumberOfLines = field.LineCount };
            // DisplayLength is used when set, otherwise LengthInChars, and never less than one
            // character.
            editor.NumberOfChars = Math.Max(1, field.DisplayLength > 0 ? field.DisplayLength : field.LengthInChars);
            editor.WordWrapEnabled = !field.WordWrapDisabled;
            // Text is set after the line and wrap settings so the editor lays it out with them.
            editor.Text = data;
            // Die Höhe für alle Zeilen bleibt, auch wenn die Maske dem Feld weniger Platz gibt
            editor.AutoSize = false;
            // AutoSize is switched off first, so the height set for LineCount lines stays and
            // becomes the minimum below.
            editor.SetLinesVisible(field.LineCount);
            editor.MinimumSize = new Size(0, editor.Height);
            return editor;
        }

        /// <summary>
        /// Nach dem Aufbau: Feldfunktionen, umgeschaltete Felder (TOG) und der Aktualisierungstimer der Liste
        /// </summary>
        private void JoinScreen(ScreenStructure screen)
        {
            // Only fields of this screen count, so the inactive base screen under a popup gets no
            // field menus or toggles.
            var controls = Descendants(screenPanel).Where(x => x.Tag is ScreenField && screen.FlatFieldList.Contains((ScreenField)x.Tag)).ToList();
            foreach (var control in controls) AddFieldFunctions(control, screen);
            foreach (var toggle in screen.ToggleFields)
            {
                var source = controls.FirstOrDefault(x => x.Tag == toggle.SourceField);
                if (source == null) continue;
                // The targets are whatever WhereScreenElement yields for the target element, and
                // all controls tagged with one of them are switched together.
                var targets = new[] { toggle.TargetElement }.WhereScreenElement(x => true).ToList();
                var toggled = Descendants(screenPanel).Where(x => x.Tag is ScreenElement && targets.Contains((ScreenElement)x.Tag)).ToList();
                EventHandler apply = (s, e) =>
                {
                    // A combo box is judged by the value of its selected entry; any other control,
                    // or a combo with typed text, by its text.
                    bool on = toggle.CheckValue((source as ComboBox)?.SelectedItem is ScreenFieldValue chosen ? chosen.Value : source.Text);
                    foreach (var control in toggled) control.Enabled = on;
                };
                // Running once right away gives the targets the right state for the data the
                // screen was built with.
                apply(null, null);
                source.TextChanged += apply;
                // Selecting an entry in a drop-down list does not necessarily change Text the same
                // way, so the selection event is wired too.
                if (source is ComboBox) ((ComboBox)source).SelectedIndexChanged += apply;
            }

            if (refreshTimer == null)
            {
                // Aktualisierung der Liste nach den Sekunden der Maskenkonfiguration (RefreshTimer), anhalten mit dem Timer der Statusleiste
                refreshTimer = new Timer { Interval = 1000 };
                refreshTimer.Tick += (s, e) =>
                {
                    // The counter counts down once per second while unlocked. A lock holds it
                    // without stopping the timer.
                    if (statusbar.ContainerTimerLocked || --statusbar.ContainerTimer > 0) return;
                    // The timer is stopped before Enter is sent, so the action is sent only once;
                    // the next screen turns it back on if it needs it.
                    refreshTimer.Stop();
                    Complete(new EnterAction());
                };
                // Clicking the timer in the status bar toggles the lock and so pauses or resumes
                // the countdown.
                statusbar.TimerClicked += (s, e) => statusbar.ContainerTimerLocked = !statusbar.ContainerTimerLocked;
                statusbar.DefaultActionIsBold = true;
            }

            var container = screen.Elements.FindScreenElement(x => x is ScreenContainer);
            // Only screens that have a list and a presentation config refresh; RefreshTimer 30
            // sends Enter after 30 ticks, and 0 turns the timer off.
            int seconds = container != null && screen.MaskPresentationConfig != null ? screen.MaskPresentationConfig.RefreshTimer : 0;
            statusbar.ShowContainerTimer = seconds > 0;
            statusbar.ContainerTimer = seconds;
            refreshTimer.Enabled = seconds > 0;
        }

        /// <summary>
        /// Kontextmenü eines Feldes: Hilfe, bei Eingabefeldern Suchen, Nachschlagen, Direktbearbeitung, Kalender, Farbe und PC-Datei
        /// </summary>
        private void AddFieldFunctions(Control input, ScreenStructure screen)
        {
            var field = (ScreenField)input.Tag;
            var menu = new ContextMenu();
            menu.MenuItems.Add("Hilfe zum Feld", (s, e) =>
            {
                // Die Richtlinien (POL) zeigt die Feldhilfe unter den Hinweisen zum Feld
                var policy = (sessionData.Policy ?? new List<string>()).Concat(screen.Policy).ToList();
                // Session policies come first, then those of the screen; with neither, InfoBox is
                // cleared instead of keeping an older text.
                field.InfoBox = policy.Count == 0 ? null : string.Join(Environment.NewLine, policy);
                Complete(new FieldHelpAction { ScreenField = field });
            });
            // Search functions are only offered on writable inputs; read-only and inactive fields
            // get just the help entry.
            foreach (var function in inputs.Contains(input) ? field.Elements.OfType<ScreenFunctionSearch>() : Enumerable.Empty<ScreenFunctionSearch>())
            {
                // Calendar, color and file choices are handled here in the client and only change
                // the input's text.
                if (function is ScreenFunctionSearchCalendar) menu.MenuItems.Add(function.Text, (s, e) => ChooseDate(input));
                else if (function is ScreenFunctionSearchColor) menu.MenuItems.Add(function.Text, (s, e) => ChooseColor(input));
                else if (function is ScreenFunctionSearchFileOpen) menu.MenuItems.Add(function.Text, (s, e) => ChooseFile(input, new OpenFileDialog()));
                else if (function is ScreenFunctionSearchFileSave) menu.MenuItems.Add(function.Text, (s, e) => ChooseFile(input, new SaveFileDialog()));
                else
                {
                    // Each server-side search function adds three entries, all sent as actions for
                    // this field.
                    menu.MenuItems.Add(function.Text, (s, e) => Complete(new SearchAction { ScreenField = field }));
                    menu.MenuItems.Add("Nachschlagen", (s, e) => Complete(new LookupAction { ScreenField = field }));
                    menu.MenuItems.Add("Direkt bearbeiten", (s, e) => Complete(new DirectEditAction { ScreenField = field }));
                }
            }

            // Mono zeigt in Textfeldern nur das ContextMenu, auch im inneren Textfeld des Editors
            input.ContextMenu = menu;
            // The multiline editor holds inner TextBoxes, so they get the same menu as the editor.
            foreach (var inner in input.Controls.OfType<TextBox>()) inner.ContextMenu = menu;
        }

        private void ChooseDate(Control input)
        {
            var picker = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(Margin, Margin) };
            DateTime date;
            // Only a date written as day.month.year with dots is taken over; anything else leaves
            // the picker at its default date.
            if (DateTime.TryParseExact(input.Text, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) picker.Value = date;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(picker.Right + Margin, Margin) };
            using (var dialog = new Form { Text = "Kalender", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, ClientSize = new Size(ok.Right + Margin, ok.Bottom + Margin), StartPosition = FormStartPosition.CenterParent, Icon = icon, AcceptButton = ok })
            {
                dialog.Controls.AddRange(new Control[] { picker, ok });
                // The date goes back in the same dots format; cancelling leaves the text
                // unchanged.
                if (dialog.ShowDialog(window) == DialogResult.OK) input.Text = picker.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            }
        }

        private void ChooseColor(Control input)
        {
            using (var dialog = new ColorDialog())
            {
                int argb;
                // The text is a signed ARGB integer, so opaque red is -65536; text that does not
                // parse leaves the dialog's default color.
                if (int.TryParse(input.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out argb)) dialog.Color = Color.FromArgb(argb);
                if (dialog.ShowDialog(window) == DialogResult.OK) input.Text = dialog.Color.ToArgb().ToString(CultureInfo.InvariantCulture);
            }
        }

        private void ChooseFile(Control input, FileDialog dialog)
        {
            // The dialog is created by the caller and disposed here after use.
            using (dialog)
            {
                // The current text preselects the file name; OK replaces it with the full chosen
                // path.
                dialog.FileName = input.Text;
                if (dialog.ShowDialog(window) == DialogResult.OK) input.Text = dialog.FileName;
            }
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            // Depth-first, each control before its children, and evaluated lazily on every
            // enumeration, so it always reflects the current tree.
            return control.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));
        }
    }

    /// <summary>
    /// Ein Wert des Diagramms: Beschreibung und Wert des Feldes eines Diagrammelements (CHT)
    /// </summary>
    internal class ChartItem : IChartItem
    {
        public ChartItem(ScreenChartElement element)
        {
            Element = element;
        }

        /// <summary>
        /// The model element whose field the chart's click handler focuses.
        /// </summary>
        public ScreenChartElement Element { get; private set; }

        public string Text => Element.Description;

        public double Value
        {
            get
            {
                double value;
                // Parsed with the invariant culture on every read: "12.5" gives 12.5, while "12,5"
                // or an empty field gives 0.
                return double.TryParse(Element.Field.Data, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
            }
        }
    }

    /// <summary>
    /// Der Editor für mehrzeilige Felder mit den Zeilenwechseln des Modells (Environment.NewLine); er selbst trennt Zeilen mit CR LF
    /// </summary>
    internal class FieldEditor : ucFieldEditor
    {
        public override string Text
        {
            // Any mix of CR LF and LF coming from the editor is reduced to LF first, then widened
            // to Environment.NewLine.
            get { return base.Text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine); }
            // Null becomes an empty text, and every line break is normalised to CR LF for the
            // editor, so "a\nb" arrives as "a\r\nb".
            set { base.Text = (value ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n"); }
        }
    }
}
