/*
 * Exercises the screen elements of the real Windows Forms window end to end, driving the
 * controller and adapter through the session supplied by the StandInSession base class. Each test
 * opens a screen with Start or OpenMenu, works its controls on the UI thread through Ui, Find and
 * Click, then leaves with End so the session must close. Find is also the assertion: a test checks
 * a state by searching for a control that has it. After Eingabe the answered screen can carry new
 * controls, so tests search again, often excluding the old instance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Tests.Client;
using ELVAZO.NetworkClient.Resources;
using ELVAZO.NetworkClient.WindowsFormsView.Chart;
using ELVAZO.NetworkClient.WindowsFormsView.MultilineEditor;
using ELVAZO.NetworkClient.WindowsFormsView.Statusbar;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Views
{
    /// <summary>
    /// Job 7: die Elemente der Masken im echten Fenster (WindowsFormsView), mit Controller und Adapter gegen den Stand-in.
    /// </summary>
    public class ScreenElementTests : StandInSession
    {
        /// <summary>
        /// Used so expected multi-line texts match whatever line separator the platform's controls
        /// produce.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        /// <summary>
        /// The base constructor receives the server fixture from xUnit.
        /// </summary>
        public ScreenElementTests(StandInServer server) : base(server)
        {
            // Sets a real WindowsFormsView as the window, so the searches below find actual
            // controls rather than a model.
            view.Window = new WindowsFormsView.WindowsFormsView();
        }

        /// <summary>
        /// Anmelden, Name eingeben und im Menü die Taste wählen
        /// </summary>
        private void OpenMenu(string key)
        {
            // Logs on, fills the NAME field with "Test" and confirms; the menu screen then offers
            // the key passed in.
            Start("");
            var name = Find<TextBox>(x => Named(x, "NAME"));
            Ui(() => name.Text = "Test");
            Click("Eingabe");
            Click(key);
        }

        /// <summary>
        /// Leaves the screen and the session. With no buttons given it clicks "F3 Zurück" first, so
        /// End() clicks "F3 Zurück" then "F3 Verlassen", while End("OK") clicks "OK" then "F3
        /// Verlassen".
        /// </summary>
        private void End(params string[] buttons)
        {
            foreach (var button in buttons.DefaultIfEmpty("F3 Zurück").Concat(new[] { "F3 Verlassen" })) Click(button);
            // Fails the test if the session has not ended within the given wait.
            Assert.True(session.Wait(30000), "Die Sitzung endet nicht");
        }

        /// <summary>
        /// Calls a protected On... handler of Control through reflection, so a test can simulate
        /// mouse input without a real pointer; a misspelt name makes GetMethod return null and
        /// Invoke fail.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs args)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        [Fact]
        public void Chart_ShowsFieldValuesAsChartType()
        {
            OpenMenu("F10 Diagramm");
            var chart = Find<ChartControl>(x => x.Items.Count == 3);
            // Each item is compared as label and value joined by a space, e.g. "Januar 120".
            Assert.Equal(new[] { "Januar 120", "Februar 80", "Q1 Ende 150" }, chart.Items.Select(x => x.Text + " " + x.Value));
            Assert.Equal(ChartType.Bar, chart.Type);
            // The chart opens as bars; this key switches the type, and the next search succeeds
            // only once it shows a pie.
            Click("F6 Waagrecht");
            Find<ChartControl>(x => x.Type == ChartType.Pie);
            End();
        }

        [Fact]
        public void Matrix_TypedCellSentBack_ErrorMarked()
        {
            OpenMenu("F11 Matrix");
            Find<Label>(x => x.Text == "Süd");
            // The cell M_01_02_02 must come up read-only, while M_01_01_01 is editable.
            Assert.True(Find<TextBox>(x => Named(x, "M_01_02_02")).ReadOnly);
            var cell = Find<TextBox>(x => Named(x, "M_01_01_01"));
            // Sending the cell empty makes the server reject it: the cell turns MistyRose and the
            // message "Wert fehlt" appears.
            Ui(() => cell.Text = "");
            Click("Eingabe");
            cell = Find<TextBox>(x => Named(x, "M_01_01_01") && x.BackColor == Color.MistyRose);
            Find<Label>(x => x.Text == "Wert fehlt");
            // A valid value of 105 clears the marking on the next answer.
            Ui(() => cell.Text = "105");
            Click("Eingabe");
            Find<TextBox>(x => Named(x, "M_01_01_01") && x.Text == "105" && x.BackColor != Color.MistyRose);
            End();
        }

        [Fact]
        public void Image_PlaceholderHelpLoadFromServer_LocalImageScaledByManager()
        {
            // The manager is set up only for this test; the finally block resets the converter and
            // destroys the manager so later tests start without them.
            ResourceProvider.SetupManager();
            try
            {
                OpenMenu("F12 Bild");
                var box = Find<PictureBox>(x => x.Tag is ScreenImage);
                Assert.Null(box.Image);
                // The first menu item shows the image info; the size is still "?" because nothing
                // has been loaded.
                Ui(() => box.ContextMenu.MenuItems[0].PerformClick());
                Find<Label>(x => x.Text.Contains("Speicherort: Netzwerk (Multimedia)" + NL + "Bildgrösse: ?"));
                Click("OK");

                // Der Stand-in hat das Bild nicht: die Fläche bleibt leer, keine leere Datei bleibt liegen, nichts wird geöffnet
                box = Find<PictureBox>(x => x.Tag is ScreenImage && x != box);
                // The second menu item asks the server for the image.
                Ui(() => box.ContextMenu.MenuItems[1].PerformClick());
                box = Find<PictureBox>(x => x.Tag is ScreenImage && x != box);
                Assert.Null(box.Image);
                // The failed download must leave no file at the download path and raise no
                // message.
                Assert.False(File.Exists(NetworkClientController.DownloadPath("ELVAZO")));
                Assert.Empty(view.Messages);

                // UPI: das andere Bild liegt im lokalen Ordner, breiter als das Element; der Sessionmanager skaliert es auf dessen Grösse
                using (var image = new Bitmap(2000, 40)) image.Save(NetworkClientController.DownloadPath("ELVAZO2"));
                Click("F6 Anderes Bild");
                // An image narrower than 2000 shows it was scaled; its width must equal the box
                // width, and the scaled copy must be stored under the path ImageFilePath gives for
                // that size.
                box = Find<PictureBox>(x => x.Tag is ScreenImage && x.Image != null && x.Image.Width < 2000);
                Assert.NotNull(ResourceMultiSizeImage.Converter);
                Assert.Equal(box.Width, box.Image.Width);
                Assert.True(File.Exists(ResourceMultiSizeImage.ImageFilePath(NetworkClientController.DownloadPath("ELVAZO2"), box.Width, box.Height)));
                End();
            }
            finally
            {
                ResourceMultiSizeImage.Converter = null;
                ResourceProvider.DestroyManager();
            }
        }

        [Fact]
        public void ImageResource_SmallerThanElementBeforeLoad_GoneAfterReloadWithoutFile()
        {
            // A unique name keeps this file apart from other tests and runs.
            string name = "KLEIN" + Guid.NewGuid().ToString("N");
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(NetworkClientController.DownloadFolder);
            using (var image = new Bitmap(20, 10)) image.Save(NetworkClientController.DownloadPath(name));
            var resource = ResourceMultiSizeImage.GetResource(name, NetworkClientController.DownloadFolder);
            resource.LoadInfo();
            // kleiner als die Fläche: das Original, auch wenn es noch nicht geladen war
            Assert.Equal(20, resource.GetImage(40, 40).Width);

            // der Server hat das Bild nicht mehr: die Datei wird gelöscht und das Bild neu geladen
            resource.UpdateCache(null);
            Assert.False(File.Exists(NetworkClientController.DownloadPath(name)));
            Assert.Null(resource.OriginalImage);
        }

        [Fact]
        public void Notebook_PagesAsTabs_FieldOfPageSent()
        {
            OpenMenu("Shift+F1 Register");
            var tabs = Find<TabControl>(x => x.TabPages.Count == 3);
            Assert.Equal(new[] { "Allgemein", "Adresse", "Notizen" }, Ui(() => tabs.TabPages.Cast<TabPage>().Select(x => x.Text).ToArray()));
            var ort = Find<TextBox>(x => Named(x, "R_ORT"));
            // R_ORT must sit on the second tab page, "Adresse", not directly on the form.
            Assert.Same(tabs.TabPages[1], ort.Parent);
            Ui(() => ort.Text = "Basel");
            Click("Eingabe");
            // The returned screen holds a new R_ORT control carrying "Basel".
            Find<TextBox>(x => Named(x, "R_ORT") && x != ort && x.Text == "Basel");
            End();
        }

        [Fact]
        public void Canvas_MovedElementReportedByCed_SettingsByCes()
        {
            OpenMenu("Shift+F2 Designer");
            var name = Find<Label>(x => Named(x, "KDNAME"));
            Ui(() =>
            {
                // drei Zeilen nach unten ziehen
                Raise(name, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                // The button stays pressed while the pointer moves from y 5 to y 65, a drag of 60
                // pixels straight down, and is released there.
                Raise(name, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5, 65, 0));
                Raise(name, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 65, 0));
            });
            Click("Eingabe");
            // The answer lists every element as row, column, alignment and width in fixed-width
            // fields, showing the moved position was sent.
            Find<Label>(x => x.Text == "Zeile, Spalte, Ausrichtung, Breite: 001001L006 004010L020 002030R010");
            var number = Find<Label>(x => Named(x, "KDNR"));
            // A double click on KDNR opens the settings for that element.
            Ui(() => Raise(number, "OnDoubleClick", EventArgs.Empty));
            Find<Label>(x => x.Text == "Einstellungen für Element 001");
            Click("OK");
            End();
        }

        [Fact]
        public void MultiLine_EditorLinesSent_CharSetOfServer()
        {
            OpenMenu("Shift+F7 Einstellungen");
            // Selects the server's character set first; the result field reports it, then the test
            // returns to the menu.
            Click("F6 Zeichensatz");
            Find<TextBox>(x => Named(x, "ERGEBNIS") && x.Text.StartsWith("Zeichensatz"));
            Click("F3 Zurück");
            Click("Shift+F3 Notiz");
            var editor = Find<ucFieldEditor>(x => Named(x, "NOTIZ"));
            Assert.Equal("Erste Zeile" + NL + "Zweite Zeile", Ui(() => editor.Text));
            // Löschen der Auswahl; ohne den Knopf für den Umbruch kein Umbruch
            Ui(() => { editor.SelectAll(); editor.Delete(); });
            Assert.Equal("", Ui(() => editor.Text));
            Assert.True(Ui(() => editor.WordWrapEnabled));
            // Word wrap stays on until its button is disabled.
            Ui(() => editor.WordWrapButtonEnabled = false);
            Assert.False(Ui(() => editor.WordWrapEnabled));
            // nach dem Zeichensatz des Servers (CS2, Zeichen 32 bis 255): das Eurozeichen nicht
            Ui(() => editor.Text = "Eins" + NL + "N\u20acX\u00f6M\tDrei");
            Click("Eingabe");
            Find<ucFieldEditor>(x => Named(x, "NOTIZ") && x != editor && x.Text == "Eins" + NL + "N*X\u00f6M     Drei");
            End();
        }

        [Fact]
        public void Toggle_FieldEnabledByValueOfOther()
        {
            OpenMenu("F9 Erfassung");
            var firma = Find<TextBox>(x => Named(x, "FIRMA"));
            var art = Find<ComboBox>(x => Named(x, "ART"));
            Assert.False(Ui(() => firma.Enabled));
            // FIRMA starts disabled and is enabled only once ART is set to its second entry.
            Ui(() => art.SelectedIndex = 1);
            Assert.True(Ui(() => firma.Enabled));
            End();
        }

        [Fact]
        public void FieldFunctions_MenuOfField_DirectEdit()
        {
            OpenMenu("F8 Kunde");
            var number = Find<TextBox>(x => Named(x, "KDNR"));
            Assert.Equal(new[] { "Hilfe zum Feld", "Suchen...", "Nachschlagen", "Direkt bearbeiten" }, Ui(() => number.ContextMenu.MenuItems.Cast<MenuItem>().Select(x => x.Text).ToArray()));
            Ui(() =>
            {
                number.Text = "123456";
                // "Direkt bearbeiten" is the fourth item; choosing it after typing 123456 fills
                // KDNAME with "Kunde 123456" without pressing Eingabe.
                number.ContextMenu.MenuItems[3].PerformClick();
            });
            Find<TextBox>(x => Named(x, "KDNAME") && x.Text == "Kunde 123456");
            End();
        }

        [Fact]
        public void FieldHelp_AnswerShownWithPolicy()
        {
            Start("PGZAGNPOLI-000-DEMO-");
            var password = Find<TextBox>(x => Named(x, "PWD_NEU"));
            // The first context menu item of PWD_NEU asks for field help; the shown text must
            // contain the password rules.
            Ui(() => password.ContextMenu.MenuItems[0].PerformClick());
            var text = Find<Label>(x => x.Text.Contains("Das neue Kennwort für DEMO.")).Text;
            Assert.Contains("Kennwörter haben mindestens 8 Zeichen." + NL + "Das neue Kennwort muss sich vom alten unterscheiden." + NL + "Nach der Änderung wird die gespeicherte Anmeldung gelöscht.", text);
            // The help dialog is closed with OK before leaving.
            End("OK");
        }

        [Fact]
        public void Statusbar_RefreshTimerReloadsList()
        {
            OpenMenu("F5 Liste");
            // The list screen shows a refresh timer above 50, with its default action in bold.
            var statusbar = Find<ucStatusbar>(x => x.ShowContainerTimer && x.ContainerTimer > 50);
            Assert.True(statusbar.DefaultActionIsBold);
            var list = Find<ListView>(x => x.Items.Count == 3);
            // Setting the timer to 1 triggers a reload, and a new list with the same three items
            // replaces the old one.
            Ui(() => statusbar.ContainerTimer = 1);
            Find<ListView>(x => x.Items.Count == 3 && x != list);
            End();
        }
    }
}
