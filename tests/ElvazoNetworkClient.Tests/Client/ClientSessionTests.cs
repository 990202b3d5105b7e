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
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.Tests.Requests;
using ELVAZO.NetworkClient.WindowsFormsView.Statusbar;
using Xunit;
using View = ELVAZO.NetworkClient.WindowsFormsView.WindowsFormsView;

namespace ELVAZO.NetworkClient.Tests.Client
{
    /// <summary>
    /// Steht für die Anmeldung (Kennwörter der Reihe nach, danach Abbruch) und, ohne Fenster, für das ganze Fenster:
    /// Schritte der Reihe nach, danach ExitAction; Meldungen und Status werden gesammelt.
    /// </summary>
    internal class TestView : INetworkClientView
    {
        public View Window;
        public int Port;
        public Queue<string> Passwords = new Queue<string>(new[] { "DEMO" });
        public readonly Queue<Func<ScreenStructure, ScreenAction>> Steps = new Queue<Func<ScreenStructure, ScreenAction>>();
        public readonly List<string> Messages = new List<string>();
        public MessageAnswer Answer = MessageAnswer.OK;

        public void Init(SessionData sessionData) { Window?.Init(sessionData); }
        public void Uninit() { Window?.Uninit(); }
        public void HideLogin(SessionData sessionData) { Window?.HideLogin(sessionData); }
        public int BuildScreenAndCalcContainerSize(SessionData sessionData) { return Window?.BuildScreenAndCalcContainerSize(sessionData) ?? 2; }
        public ScreenAction ShowDialog(SessionData sessionData, ScreenDialog screenDialog) { return null; }
        public void DisplayError(SessionData sessionData, string message) { Messages.Add(message); }

        public void ShowStatus(SessionData sessionData)
        {
            var status = sessionData.Status;
            Messages.Add(status == null ? "-" : status.Text + " " + status.CurrentStep + "/" + status.MaxSteps);
        }

        public ScreenAction RequestLoginData(LoginInformation loginInformation, SessionData sessionData)
        {
            if (Passwords.Count == 0) return new ExitAction();
            sessionData.ConfigClient = new ConfigClient { ServerAddress = "127.0.0.1", Port = Port, Library = "DEMO" };
            sessionData.LoginUserId = "DEMO";
            sessionData.LoginPassword = Passwords.Dequeue();
            return new EnterAction();
        }

        public ScreenAction RequestScreen(SessionData sessionData)
        {
            if (Window != null) return Window.RequestScreen(sessionData);
            if (sessionData.Message == null) return Steps.Count > 0 ? Steps.Dequeue()(sessionData.Screens.Last()) : new ExitAction();
            Messages.Add(sessionData.Message.Text);
            return new MessageAction { Answer = Answer };
        }
    }

    /// <summary>
    /// Jobs 1 bis 6, 12 und die Startformen: Controller und Adapter wie Program sie verbindet, gegen den DUCP-Stand-in.
    /// </summary>
    public class ClientSessionTests : IClassFixture<StandInServer>, IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "elvazo-client-" + Guid.NewGuid().ToString("N"));
        private readonly TestView view = new TestView();
        private readonly NetworkClientController controller;

        public ClientSessionTests(StandInServer server)
        {
            Directory.CreateDirectory(folder);
            NetworkClientController.LoginInformationFile = Path.Combine(folder, "LoginInformation.xml");
            view.Port = server.Port;
            controller = new NetworkClientController { Adapter = new DUCPAdapter.DUCPAdapter(), View = view };
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Füllt Felder (Name, Wert, ...) und drückt die Taste (0000 = Eingabe)
        /// </summary>
        private static Func<ScreenStructure, ScreenAction> Key(string key, params string[] fields)
        {
            return screen =>
            {
                for (int i = 0; i < fields.Length; i += 2) Field(screen, fields[i]).Data = fields[i + 1];
                return key == "0000" ? (ScreenAction)new EnterAction() : new FunctionAction { ChosenFunction = screen.Elements.OfType<ScreenFunction>().First(x => x.Name == key) };
            };
        }

        private static ScreenField Field(ScreenStructure screen, string name)
        {
            return screen.FlatFieldList.First(x => x.Name == name);
        }

        private Task<string> Start(string commandLine, params Func<ScreenStructure, ScreenAction>[] steps)
        {
            foreach (var step in steps) view.Steps.Enqueue(step);
            return Task.Run(() => controller.StartProgram(commandLine));
        }

        private static string Wait(Task<string> session)
        {
            Assert.True(session.Wait(30000), "Die Sitzung endet nicht");
            return session.Result;
        }

        [Fact]
        public void Login_RefusalShownThenLoggedOnAndSaved_CancelReturnsNull()
        {
            view.Passwords = new Queue<string>(new[] { "FALSCH", "DEMO" });
            bool loggedOn = false;
            controller.LoggedOn += (s, e) => loggedOn = true;

            Assert.Null(Wait(Start("", Key("0003"))));
            Assert.Equal(new[] { "Benutzer oder Kennwort ist ungültig." }, view.Messages);
            Assert.True(loggedOn);
            var saved = NetworkClientController.LoadLoginInformation();
            Assert.Equal("DEMO@127.0.0.1:" + view.Port, saved.LastUsedConfiguration.Name);
            Assert.Equal("DEMO", saved.Configurations.Single().LastUserId);
            Assert.Null(Wait(Start("")));
        }

        [Fact]
        public void Messages_AnswerYesGoesBack()
        {
            view.Answer = MessageAnswer.Yes;
            Wait(Start("", Key("0000", "NAME", "Erika"), Key("0006")));

            Assert.Equal(new[] { "Sollen die Angaben von Erika gespeichert werden?", "Die Angaben von Erika wurden gespeichert." }, view.Messages);
        }

        [Fact]
        public void Status_StepsShownThenCleared()
        {
            string statusText = null;
            Wait(Start("", Key("0000", "NAME", "Erika"), Key("0007"), s => { statusText = s.StatusText; return new ExitAction(); }));

            Assert.Equal(new[] { "Schritt 1 von 3: Daten lesen... 1/3", "Schritt 2 von 3: Daten prüfen... 2/3", "Schritt 3 von 3: Daten schreiben... 3/3", "-" }, view.Messages);
            Assert.Equal("Verarbeitung in 3 Schritten beendet", statusText);
        }

        [Fact]
        public void FieldHelpLookupAndSearchPopup_AnswersComeBack()
        {
            string found = null, taken = null;
            Wait(Start("",
                s => new FieldHelpAction { ScreenField = Field(s, "NAME") },
                Key("0000", "NAME", "Erika"), Key("0008"),
                s => { Field(s, "KDNR").Data = "123456"; return new LookupAction { ScreenField = Field(s, "KDNR") }; },
                s => { found = s.StatusText + "/" + Field(s, "KDNAME").Data; return new SearchAction { ScreenField = Field(s, "KDNR") }; },
                s =>
                {
                    var list = (ScreenContainer)s.Elements.FindScreenElement(x => x is ScreenContainer);
                    Assert.True(s.IsPopUp);
                    return new RecordAction { ChosenRecord = list.Records[1], ChosenPopup = list.DefaultPopup, RecordCount = 1 };
                },
                s => { taken = s.MaskName + "/" + Field(s, "KDNR").Data; return new ExitAction(); }));

            Assert.StartsWith("Ihr Name erscheint im Hauptmenü.", view.Messages.Single());
            Assert.Equal("Kunde 123456 gefunden/Kunde 123456", found);
            Assert.Equal("KUNDE/100002", taken);
        }

        [Fact]
        public void StartForms_ProgramFunctionIndex_EndReturnsUbidx()
        {
            string fields = null;
            Func<ScreenStructure, ScreenAction> read = s => { fields += Field(s, "ANRUFER").Data + "/" + Field(s, "FUNKTION").Data + ";"; return Key("0003")(s); };
            view.Passwords.Enqueue("DEMO");

            Assert.Equal("0441234567", Wait(Start("PGAAGCTELQ-300-" + "0441234567".PadRight(28) + "-", read)));
            view.Steps.Enqueue(read);
            Assert.Equal("99", controller.StartProgramParm("PGAAGCTELQ", ProgramStartType.Normal, 2, "99"));
            Assert.Equal("0441234567/30;99/02;", fields);
        }

        private Form Window => (Form)typeof(View).GetField("window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view.Window);

        private static IEnumerable<Control> All(Control control)
        {
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(All));
        }

        /// <summary>
        /// Wartet, bis ein Fenster der Sitzung (auch ein Dialog) das gesuchte Element zeigt
        /// </summary>
        private T Find<T>(Func<T, bool> match) where T : Control
        {
            for (int i = 0; i < 300; i++, Thread.Sleep(50))
            {
                var window = view.Window == null ? null : Window;
                var found = window == null || !window.IsHandleCreated ? null : (T)window.Invoke((Func<T>)(() => Application.OpenForms.Cast<Form>().SelectMany(All).OfType<T>().FirstOrDefault(match)));
                if (found != null) return found;
            }

            throw new TimeoutException("Nicht angezeigt: " + typeof(T).Name);
        }

        private void Ui(Action action)
        {
            Window.Invoke(action);
        }

        private void Click(string text)
        {
            var button = Find<Button>(x => x.Text == text);
            Ui(() => button.PerformClick());
        }

        private static bool Named(Control control, string name)
        {
            return (control.Tag as ScreenField)?.Name == name;
        }

        [Fact]
        public void Window_ScreenWithErrorMark_TypedValuesSentWithFunctionKey()
        {
            view.Window = new View();
            var session = Start("");
            Assert.Equal("Verkauf", Find<ComboBox>(x => Named(x, "ABT")).Text);
            Find<Label>(x => x.Text == "Ihr Name");
            Click("Eingabe");

            Find<Label>(x => x.Text == "Bitte geben Sie Ihren Namen ein.");
            var name = Find<TextBox>(x => Named(x, "NAME") && x.BackColor == Color.MistyRose);
            var department = Find<ComboBox>(x => Named(x, "ABT"));
            Ui(() => { name.Text = "Erika"; department.SelectedIndex = 1; });
            Click("Eingabe");

            Assert.Equal("Guten Tag Erika (EK)", Find<TextBox>(x => Named(x, "GRUSS")).Text);
            Click("F3 Verlassen");
            Assert.Null(Wait(session));
        }

        [Fact]
        public void Window_RecordListBrowseChoose_MessageBox()
        {
            view.Window = new View();
            var session = Start("");
            var name = Find<TextBox>(x => Named(x, "NAME"));
            Ui(() => name.Text = "Erika");
            Click("Eingabe");
            Click("F5 Liste");

            Find<ListView>(x => x.Items.Count == 3 && x.Items[2].SubItems[1].Text == "Erika");
            Assert.True(int.Parse(Find<Label>(x => x.Text.StartsWith("Seite 1 von 2")).Text.Split(' ')[4]) > 1);
            var statusbar = Find<ucStatusbar>(x => x.ShowContainerBlock);
            Ui(() => statusbar.PerformBrowseButtonClick(BrowseButtonType.BrowseUp));

            var list = Find<ListView>(x => x.Items.Count == 2);
            Assert.Equal(Color.Gray, list.Items[1].ForeColor);
            Ui(() => { list.Items[0].Selected = true; list.ContextMenuStrip.Items[1].PerformClick(); });
            Find<Label>(x => x.Text == "Kunde 100004 gewählt (Funktion 02).");
            Click("OK");

            Find<ListView>(x => x.Items.Count == 3);
            Click("F3 Zurück");
            Click("F3 Verlassen");
            Assert.Equal("100004", Wait(session));
        }
    }
}
