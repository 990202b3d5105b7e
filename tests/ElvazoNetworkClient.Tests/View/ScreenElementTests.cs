using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Tests.Client;
using ELVAZO.NetworkClient.Tests.Requests;
using ELVAZO.NetworkClient.WindowsFormsView.Chart;
using ELVAZO.NetworkClient.WindowsFormsView.MultilineEditor;
using ELVAZO.NetworkClient.WindowsFormsView.Statusbar;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Views
{
    /// <summary>
    /// Job 7: die Elemente der Masken im echten Fenster (WindowsFormsView), mit Controller und Adapter gegen den Stand-in.
    /// </summary>
    public class ScreenElementTests : IClassFixture<StandInServer>, IDisposable
    {
        private static readonly string NL = Environment.NewLine;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "elvazo-view-" + Guid.NewGuid().ToString("N"));
        private readonly TestView view = new TestView { Window = new WindowsFormsView.WindowsFormsView() };
        private readonly NetworkClientController controller;
        private Task<string> session;

        public ScreenElementTests(StandInServer server)
        {
            Directory.CreateDirectory(folder);
            view.Port = server.Port;
            NetworkClientController.LoginInformationFile = Path.Combine(folder, "LoginInformation.xml");
            NetworkClientController.DownloadFolder = Path.Combine(folder, "geladen");
            controller = new NetworkClientController { Adapter = new DUCPAdapter.DUCPAdapter(), View = view };
        }

        public void Dispose()
        {
            // Nach einem Fehler: das Fenster der hängenden Sitzung schliessen
            if (session != null && !session.IsCompleted && Window != null) view.Window.Uninit();
            Directory.Delete(folder, true);
        }

        private Form Window => (Form)typeof(WindowsFormsView.WindowsFormsView).GetField("window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view.Window);

        private T Ui<T>(Func<T> func)
        {
            return (T)Window.Invoke(func);
        }

        private void Ui(Action action)
        {
            Window.Invoke(action);
        }

        private static IEnumerable<Control> All(Control control)
        {
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(All));
        }

        /// <summary>
        /// Wartet, bis ein Fenster der Sitzung (auch ein Dialog, im Thread ihres Fensters) das gesuchte Element zeigt
        /// </summary>
        private T Find<T>(Func<T, bool> match) where T : Control
        {
            for (int i = 0; i < 300; i++, Thread.Sleep(50))
            {
                var found = Window == null || !Window.IsHandleCreated ? null : Ui(() => Application.OpenForms.Cast<Form>().Where(x => !x.InvokeRequired).SelectMany(All).OfType<T>().FirstOrDefault(match));
                if (found != null) return found;
            }

            throw new TimeoutException("Nicht angezeigt: " + typeof(T).Name);
        }

        private static bool Named(Control control, string name)
        {
            return (control.Tag as ScreenElement)?.Name == name || (control.Tag as ScreenCanvasField)?.Name == name;
        }

        /// <summary>
        /// Klickt die Schaltfläche, bis die Maske neu aufgebaut ist (die Schaltfläche ist dann weg)
        /// </summary>
        private void Click(string text)
        {
            var button = Find<Button>(x => x.Text == text);
            try
            {
                for (int i = 0; i < 150 && !Ui(() => button.IsDisposed); i++, Thread.Sleep(100)) Ui(() => button.PerformClick());
            }
            catch (Exception) when (Window.IsDisposed)
            {
                // Sitzungsende: das Fenster ist zu
            }
        }

        /// <summary>
        /// Anmelden, Name eingeben und im Menü die Taste wählen
        /// </summary>
        private void Start(string key)
        {
            session = Task.Run(() => controller.StartProgram(""));
            var name = Find<TextBox>(x => Named(x, "NAME"));
            Ui(() => name.Text = "Test");
            Click("Eingabe");
            Click(key);
        }

        private void End(params string[] buttons)
        {
            foreach (var button in buttons.DefaultIfEmpty("F3 Zurück").Concat(new[] { "F3 Verlassen" })) Click(button);
            Assert.True(session.Wait(30000), "Die Sitzung endet nicht");
        }

        private static void Raise(Control control, string method, EventArgs args)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        [Fact]
        public void Chart_ShowsFieldValuesAsChartType()
        {
            Start("F10 Diagramm");
            var chart = Find<ChartControl>(x => x.Items.Count == 3);
            Assert.Equal(new[] { "Januar 120", "Februar 80", "Q1 Ende 150" }, chart.Items.Select(x => x.Text + " " + x.Value));
            Assert.Equal(ChartType.Bar, chart.Type);
            Click("F6 Waagrecht");
            Find<ChartControl>(x => x.Type == ChartType.Pie);
            End();
        }

        [Fact]
        public void Matrix_TypedCellSentBack_ErrorMarked()
        {
            Start("F11 Matrix");
            Find<Label>(x => x.Text == "Süd");
            Assert.True(Find<TextBox>(x => Named(x, "M_01_02_02")).ReadOnly);
            var cell = Find<TextBox>(x => Named(x, "M_01_01_01"));
            Ui(() => cell.Text = "");
            Click("Eingabe");
            cell = Find<TextBox>(x => Named(x, "M_01_01_01") && x.BackColor == Color.MistyRose);
            Find<Label>(x => x.Text == "Wert fehlt");
            Ui(() => cell.Text = "105");
            Click("Eingabe");
            Find<TextBox>(x => Named(x, "M_01_01_01") && x.Text == "105" && x.BackColor != Color.MistyRose);
            End();
        }

        [Fact]
        public void Image_PlaceholderHelpLoadFromServer_LocalImageShown()
        {
            Start("F12 Bild");
            var box = Find<PictureBox>(x => x.Tag is ScreenImage);
            Assert.Null(box.Image);
            Ui(() => box.ContextMenu.MenuItems[0].PerformClick());
            Find<Label>(x => x.Text.Contains("Speicherort: Netzwerk (Multimedia)" + NL + "Bildgrösse: ?"));
            Click("OK");

            // Der Stand-in hat das Bild nicht: die geladene Datei ist leer, die Fläche bleibt leer
            box = Find<PictureBox>(x => x.Tag is ScreenImage && x != box);
            Ui(() => box.ContextMenu.MenuItems[1].PerformClick());
            box = Find<PictureBox>(x => x.Tag is ScreenImage && x != box);
            Assert.Null(box.Image);
            Assert.Equal(0, new FileInfo(NetworkClientController.DownloadPath("ELVAZO")).Length);

            // UPI: das andere Bild liegt im lokalen Ordner
            using (var image = new Bitmap(48, 24)) image.Save(NetworkClientController.DownloadPath("ELVAZO2"));
            Click("F6 Anderes Bild");
            Assert.Equal(48, Find<PictureBox>(x => x.Tag is ScreenImage && x.Image != null).Image.Width);
            End();
        }

        [Fact]
        public void Notebook_PagesAsTabs_FieldOfPageSent()
        {
            Start("Shift+F1 Register");
            var tabs = Find<TabControl>(x => x.TabPages.Count == 3);
            Assert.Equal(new[] { "Allgemein", "Adresse", "Notizen" }, Ui(() => tabs.TabPages.Cast<TabPage>().Select(x => x.Text).ToArray()));
            var ort = Find<TextBox>(x => Named(x, "R_ORT"));
            Assert.Same(tabs.TabPages[1], ort.Parent);
            Ui(() => ort.Text = "Basel");
            Click("Eingabe");
            Find<TextBox>(x => Named(x, "R_ORT") && x != ort && x.Text == "Basel");
            End();
        }

        [Fact]
        public void Canvas_MovedElementReportedByCed_SettingsByCes()
        {
            Start("Shift+F2 Designer");
            var name = Find<Label>(x => Named(x, "KDNAME"));
            Ui(() =>
            {
                // drei Zeilen nach unten ziehen
                Raise(name, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Raise(name, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5, 65, 0));
                Raise(name, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 65, 0));
            });
            Click("Eingabe");
            Find<Label>(x => x.Text == "Zeile, Spalte, Ausrichtung, Breite: 001001L006 004010L020 002030R010");
            var number = Find<Label>(x => Named(x, "KDNR"));
            Ui(() => Raise(number, "OnDoubleClick", EventArgs.Empty));
            Find<Label>(x => x.Text == "Einstellungen für Element 001");
            Click("OK");
            End();
        }

        [Fact]
        public void MultiLine_EditorLinesSent_CharSetOfServer()
        {
            Start("Shift+F7 Einstellungen");
            Click("F6 Zeichensatz");
            Find<TextBox>(x => Named(x, "ERGEBNIS") && x.Text.StartsWith("Zeichensatz"));
            Click("F3 Zurück");
            Click("Shift+F3 Notiz");
            var editor = Find<ucFieldEditor>(x => Named(x, "NOTIZ"));
            Assert.Equal("Erste Zeile" + NL + "Zweite Zeile", Ui(() => editor.Text));
            Ui(() => editor.Text = "Eins" + NL + "Zwei\tDrei");
            Click("Eingabe");
            Find<ucFieldEditor>(x => Named(x, "NOTIZ") && x != editor && x.Text == "Eins" + NL + "Zwei     Drei");
            End();
        }

        [Fact]
        public void Toggle_FieldEnabledByValueOfOther()
        {
            Start("F9 Erfassung");
            var firma = Find<TextBox>(x => Named(x, "FIRMA"));
            var art = Find<ComboBox>(x => Named(x, "ART"));
            Assert.False(Ui(() => firma.Enabled));
            Ui(() => art.SelectedIndex = 1);
            Assert.True(Ui(() => firma.Enabled));
            End();
        }

        [Fact]
        public void FieldFunctions_MenuOfField_DirectEdit()
        {
            Start("F8 Kunde");
            var number = Find<TextBox>(x => Named(x, "KDNR"));
            Assert.Equal(new[] { "Hilfe zum Feld", "Suchen...", "Nachschlagen", "Direkt bearbeiten" }, Ui(() => number.ContextMenu.MenuItems.Cast<MenuItem>().Select(x => x.Text).ToArray()));
            Ui(() =>
            {
                number.Text = "123456";
                number.ContextMenu.MenuItems[3].PerformClick();
            });
            Find<TextBox>(x => Named(x, "KDNAME") && x.Text == "Kunde 123456");
            End();
        }

        [Fact]
        public void FieldHelp_AnswerShownWithPolicy()
        {
            session = Task.Run(() => controller.StartProgram("PGZAGNPOLI-000-DEMO-"));
            var password = Find<TextBox>(x => Named(x, "PWD_NEU"));
            Ui(() => password.ContextMenu.MenuItems[0].PerformClick());
            var text = Find<Label>(x => x.Text.Contains("Das neue Kennwort für DEMO.")).Text;
            Assert.Contains("Kennwörter haben mindestens 8 Zeichen." + NL + "Das neue Kennwort muss sich vom alten unterscheiden." + NL + "Nach der Änderung wird die gespeicherte Anmeldung gelöscht.", text);
            End("OK");
        }

        [Fact]
        public void Statusbar_RefreshTimerReloadsList()
        {
            Start("F5 Liste");
            var statusbar = Find<ucStatusbar>(x => x.ShowContainerTimer && x.ContainerTimer > 50);
            Assert.True(statusbar.DefaultActionIsBold);
            var list = Find<ListView>(x => x.Items.Count == 3);
            Ui(() => statusbar.ContainerTimer = 1);
            Find<ListView>(x => x.Items.Count == 3 && x != list);
            End();
        }
    }
}
