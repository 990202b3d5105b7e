/*
 * Runs whole client sessions against the DucpServer process started by the StandInServer fixture.
 * Five tests use TestView alone: queued steps fill fields and press keys, and the assertions read
 * the collected messages, the status lines and the string that StartProgram returns. The two
 * Window tests set view.Window to a real WindowsFormsView and drive its controls through Find,
 * Click and Ui, so the screens the server sends are really built and shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ELVAZO.NetworkClient.Controller;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Model.Actions;
using ELVAZO.NetworkClient.Model.Enums;
using ELVAZO.NetworkClient.WindowsFormsView.Statusbar;
using Xunit;
using View = ELVAZO.NetworkClient.WindowsFormsView.WindowsFormsView;

namespace ELVAZO.NetworkClient.Tests.Client
{
    /// <summary>
    /// Jobs 1 bis 6, 12 und die Startformen: Controller und Adapter wie Program sie verbindet, gegen den DUCP-Stand-in.
    /// </summary>
    public class ClientSessionTests : StandInSession
    {
        public ClientSessionTests(StandInServer server) : base(server)
        {
        }

        [Fact]
        public void Login_RefusalShownThenLoggedOnAndSaved_CancelReturnsNull()
        {
            // The first login uses a wrong password and is refused; the second one succeeds. The
            // refusal text is expected as the only message, exactly as the server's Refuse sends
            // it.
            view.Passwords = new Queue<string>(new[] { "FALSCH", "DEMO" });
            bool loggedOn = false;
            controller.LoggedOn += (s, e) => loggedOn = true;

            Assert.Null(Wait(Start("", Key("0003"))));
            Assert.Equal(new[] { "Benutzer oder Kennwort ist ungültig." }, view.Messages);
            Assert.True(loggedOn);
            var saved = NetworkClientController.LoadLoginInformation();
            Assert.Equal("DEMO@127.0.0.1:" + view.Port, saved.LastUsedConfiguration.Name);
            Assert.Equal("DEMO", saved.Configurations.Single().LastUserId);
            // Both passwords are used up, so RequestLoginData returns ExitAction and this second
            // start returns null.
            Assert.Null(Wait(Start("")));
        }

        [Fact]
        public void Messages_AnswerYesGoesBack()
        {
            // Yes answers every message of this session, and the two texts are expected in the
            // order shown.
            view.Answer = MessageAnswer.Yes;
            Wait(Start("", Key("0000", "NAME", "Erika"), Key("0006")));

            Assert.Equal(new[] { "Sollen die Angaben von Erika gespeichert werden?", "Die Angaben von Erika wurden gespeichert." }, view.Messages);
        }

        [Fact]
        public void Status_StepsShownThenCleared()
        {
            string statusText = null;
            // The last step reads the status text of the screen that follows key 0007, then ends
            // the session with ExitAction.
            Wait(Start("", Key("0000", "NAME", "Erika"), Key("0007"), s => { statusText = s.StatusText; return new ExitAction(); }));

            // ShowStatus records each step as its text plus current/max. The final "-" is the
            // status being cleared (null).
            Assert.Equal(new[] { "Schritt 1 von 3: Daten lesen... 1/3", "Schritt 2 von 3: Daten prüfen... 2/3", "Schritt 3 von 3: Daten schreiben... 3/3", "-" }, view.Messages);
            Assert.Equal("Verarbeitung in 3 Schritten beendet", statusText);
        }

        [Fact]
        public void FieldHelpLookupAndSearchPopup_AnswersComeBack()
        {
            string found = null, taken = null;
            // One step per screen, in this order: field help on NAME, Enter with a name, key 0008,
            // a lookup of KDNR 123456, a search on KDNR, picking a record from the popup, and
            // reading the screen that results.
            Wait(Start("",
                s => new FieldHelpAction { ScreenField = Field(s, "NAME") },
                Key("0000", "NAME", "Erika"), Key("0008"),
                s => { Field(s, "KDNR").Data = "123456"; return new LookupAction { ScreenField = Field(s, "KDNR") }; },
                s => { found = s.StatusText + "/" + Field(s, "KDNAME").Data; return new SearchAction { ScreenField = Field(s, "KDNR") }; },
                s =>
                {
                    // The popup list is the first ScreenContainer among the elements. Records[1]
                    // is its second record, which the next screen is expected to show as mask
                    // KUNDE with KDNR 100002.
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
            // For each screen, read appends ANRUFER/FUNKTION and a semicolon, then presses key
            // 0003.
            Func<ScreenStructure, ScreenAction> read = s => { fields += Field(s, "ANRUFER").Data + "/" + Field(s, "FUNKTION").Data + ";"; return Key("0003")(s); };
            view.Passwords.Enqueue("DEMO");

            // The command line packs the program name, then "300", then the number padded to 28
            // characters, then a closing "-". The screen shows ANRUFER 0441234567 with FUNKTION
            // 30, and the session returns the number.
            Assert.Equal("0441234567", Wait(Start("PGAAGCTELQ-300-" + "0441234567".PadRight(28) + "-", read)));
            view.Steps.Enqueue(read);
            // A direct start with 2 and "99" is expected to show ANRUFER 99 with FUNKTION 02 and
            // to return 99.
            Assert.Equal("99", controller.StartProgramParm("PGAAGCTELQ", ProgramStartType.Normal, 2, "99"));
            Assert.Equal("0441234567/30;99/02;", fields);
        }

        [Fact]
        public void Window_ScreenWithErrorMark_TypedValuesSentWithFunctionKey()
        {
            // TestView still answers the login and error calls itself; only the screen calls go to
            // this real view.
            view.Window = new View();
            Start("");
            Assert.Equal("Verkauf", Find<ComboBox>(x => Named(x, "ABT")).Text);
            Find<Label>(x => x.Text == "Ihr Name");
            Click("Eingabe");

            Find<Label>(x => x.Text == "Bitte geben Sie Ihren Namen ein.");
            // After Enter with an empty name, NAME must be marked MistyRose and the error text
            // must appear as a label.
            var name = Find<TextBox>(x => Named(x, "NAME") && x.BackColor == Color.MistyRose);
            var department = Find<ComboBox>(x => Named(x, "ABT"));
            // Controls are changed on the window's UI thread through Ui.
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
            Start("");
            var name = Find<TextBox>(x => Named(x, "NAME"));
            Ui(() => name.Text = "Erika");
            Click("Eingabe");
            Click("F5 Liste");

            var list = Find<ListView>(x => x.Items.Count == 3 && x.Items[2].SubItems[1].Text == "Erika");
            // die Farbe der Spalte Umsatz (COL G) als Hintergrund, invers in der Spalte Umsatz des ersten Satzes (RCO 4 I)
            Assert.Equal(Color.FromArgb(224, 255, 224), list.Items[1].SubItems[3].BackColor);
            Assert.Equal(Color.FromArgb(224, 255, 224), list.Items[0].SubItems[3].ForeColor);
            // The fifth word of the page label must parse as a number above 1.
            Assert.True(int.Parse(Find<Label>(x => x.Text.StartsWith("Seite 1 von 2")).Text.Split(' ')[4]) > 1);
            var statusbar = Find<ucStatusbar>(x => x.ShowContainerBlock);
            // Paging up through the statusbar that shows the container block replaces the 3-row
            // list with a 2-row list.
            Ui(() => statusbar.PerformBrowseButtonClick(BrowseButtonType.BrowseUp));

            list = Find<ListView>(x => x.Items.Count == 2);
            Assert.Equal(Color.Gray, list.Items[1].ForeColor);
            // Selects the first row and clicks the second context-menu entry. The answer is
            // expected as a message box naming customer 100004 and function 02.
            Ui(() => { list.Items[0].Selected = true; list.ContextMenuStrip.Items[1].PerformClick(); });
            Find<Label>(x => x.Text == "Kunde 100004 gewählt (Funktion 02).");
            Click("OK");

            // After OK the 3-row list comes back; leaving both screens ends the session with
            // 100004 as its result.
            Find<ListView>(x => x.Items.Count == 3);
            Click("F3 Zurück");
            Click("F3 Verlassen");
            Assert.Equal("100004", Wait(session));
        }
    }
}
