/*
 * ProtocolParser's static methods are called directly, without a connection. Login replies are
 * parsed into SessionData. Login, field and settings answers are composed and split back into
 * their fields. Screen definition lines are turned into screens, frames, fields and functions.
 * Sessions and screen lines come from DucpSessionTests. Parse runs lines through ParseLine in
 * order with one shared parser state, so elements opened by earlier lines are there for later
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELVAZO.NetworkClient.DUCPAdapter;
using ELVAZO.NetworkClient.DUCPAdapter.ServerActions;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.Model;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Protocol
{
    public class ProtocolParserTests
    {
        /// <summary>
        /// Only the action of the last line is returned; an empty sequence gives null.
        /// </summary>
        private static ServerAction Parse(SessionData session, IEnumerable<string> lines)
        {
            var data = new ProtocolParserData { ElementStack = new Stack<ScreenElement>() };
            ServerAction action = null;
            foreach (string line in lines)
                action = ProtocolParser.ParseLine(session, data, line);
            return action;
        }

        [Fact]
        public void ParseLogin_OkWithToken_FillsSession()
        {
            SessionData session = DucpSessionTests.NewSession(0);
            // The padding of the fields is trimmed ("ELVLIB    " becomes "ELVLIB"),
            // "2024-01-15-08.30.00" is read as a DateTime, "4.20" as a decimal, and the last field
            // as the token.
            ProtocolParser.ParseLogin(session, "OK\t2.1.3 \tDB01\t20240115-7\tELVLIB    \tBH\tTestsystem  \t2024-01-15-08.30.00\t123456\t4.20\tPRJ\tTOKEN42");

            // Revision 0 is expected, so "2.1.3 " must yield all four components; new Version(2,
            // 1, 3) would not be equal.
            Assert.Equal(new Version(2, 1, 3, 0), session.SessionRequiredVersionClient);
            Assert.Equal("ELVLIB", session.SessionLibrary);
            Assert.Equal("Testsystem", session.SessionDescription);
            Assert.Equal(new DateTime(2024, 1, 15, 8, 30, 0), session.SessionServerTime);
            Assert.Equal(4.20m, session.SessionVersionElvazo);
            Assert.Equal("PRJ", session.SessionProjekt);
            Assert.Equal("TOKEN42", session.SessionToken);
            // With a token in the reply, the login password is expected as "*TOKEN" padded to ten
            // characters.
            Assert.Equal("*TOKEN    ", session.LoginPassword);
        }

        [Fact]
        public void ParseLogin_NotOk_ThrowsWithServerText()
        {
            // The message is the text after the ERR status field, without the tab.
            var ex = Assert.Throws<LoginFailedException>(() =>
                ProtocolParser.ParseLogin(DucpSessionTests.NewSession(0), "ERR\tBenutzer unbekannt"));
            Assert.Equal("Benutzer unbekannt", ex.Message);
        }

        [Fact]
        public void ComposeLogin_WithToken_SendsNoUserAndAppendsTokenBlock()
        {
            SessionData session = DucpSessionTests.NewSession(0);
            session.SessionToken = "TOKEN42";
            string[] f = ProtocolParser.ComposeLogin(session).Split('\t');

            Assert.Equal(14, f.Length);
            // With a token, the ten-character fields 1 and 2 go out blank.
            Assert.Equal(new string(' ', 10), f[1]);
            Assert.Equal(new string(' ', 10), f[2]);
            // The block is 384 characters: the name from NewSession(0) padded to 120, the token
            // padded to 32, then 232 spaces (120 + 32 + 232 = 384).
            Assert.Equal("hans".PadRight(120) + "TOKEN42".PadRight(32) + new string(' ', 232), f[12]);
            // An empty last field means the composed line ends with a tab.
            Assert.Equal("", f[13]);
        }

        [Fact]
        public void ParseScreen_BuildsTreeFunctionsAndFields()
        {
            var session = new SessionData();
            // The trailing "GET" line yields the RequestScreenServerAction that Parse returns.
            ServerAction action = Parse(session, DucpSessionTests.Screen.Concat(new[] { "GET" }));

            Assert.IsType<RequestScreenServerAction>(action);
            ScreenStructure screen = session.Screens.Single();
            Assert.Equal("Kundenstamm", screen.ProgramTitle);
            Assert.True(screen.CanClose);
            ScreenElement frame = screen.Elements.OfType<ScreenFrame>().Single();
            // Only KUNDE and ORT are direct children of the frame; the field placed relative to
            // KUNDE and the search function sit under KUNDE instead.
            Assert.Equal(new[] { "KUNDE", "ORT" }, frame.Elements.Select(x => x.Name));
            ScreenElement kunde = frame.Elements[0];
            // das Feld mit Referenz (*KUNDE) haengt am Referenzfeld im Rahmen
            Assert.Equal("KUNDE", ((ScreenField)kunde.Elements.OfType<ScreenField>().Single()).Position.ReferenzFeld);
            var search = kunde.Elements.OfType<ScreenFunctionSearchFunction>().Single();
            Assert.True(search.IsPopup && search.DisplayAlways);
            Assert.Equal(4, search.Icon);
            Assert.Equal("Ende", screen.Elements.OfType<ScreenFunction>().Single(x => x.Name == "0003").Text);
        }

        [Fact]
        public void ComposeFields_SendsWriteableFieldsWithLfAndAnswerEndsTabCr()
        {
            var session = new SessionData();
            Parse(session, DucpSessionTests.Screen);
            session.Screens.Last().FlatFieldList.Single(x => x.Name == "ORT").Data = "Bern" + Environment.NewLine + "Nord";
            session.Screens.Last().FlatFieldList.Single(x => x.Name == "NAME").Data = "geaendert";

            // KUNDE goes out with 4711 though the test never changed it, and NAME not at all
            // though it was changed. The line break in ORT becomes a bare "\n", and each answer
            // ends with tab and carriage return.
            Assert.Equal(new[] { "DTA\tKUNDE\t4711\t\r", "DTA\tORT\tBern\nNord\t\r" },
                ProtocolParser.ComposeFields(session).Select(ProtocolParser.ComposeAnswer));
        }

        [Fact]
        public void ComposeSettings_ScreenWithoutOwnSetting_SendsTheChangedGlobalOne()
        {
            SessionData session = DucpSessionTests.NewSession(0);
            Parse(session, new[] { "FEA\t1" }.Concat(DucpSessionTests.Screen));
            session.ConfigClient.PresentationConfig.SetModified("FontSizeDelta", "2");

            // The changed global value goes out as one CCS answer, with three empty fields before
            // key and value.
            Assert.Equal(new[] { "CCS\t\t\t\tFontSizeDelta\t2\t\r" }, ProtocolParser.ComposeSettings(session).Select(ProtocolParser.ComposeAnswer));
        }

        [Fact]
        public void ResolvePosition_LoneAnchorSymbol_Kept()
        {
            // These come back unchanged even for an empty ScreenStructure.
            Assert.Equal("%", ProtocolParser.ResolvePosition("%", new ScreenStructure()));
            Assert.Equal("#", ProtocolParser.ResolvePosition("#", new ScreenStructure()));
            Assert.Equal("C4", ProtocolParser.ResolvePosition("C4", new ScreenStructure()));
        }

        [Fact]
        public void ParseField_UnknownReference_ThrowsInvalidScreenFile()
        {
            // Only the screen's first line precedes this field, so *FEHLT names no known field and
            // the field line throws.
            Assert.Throws<InvalidScreenFileException>(() => Parse(new SessionData(), new[]
            {
                DucpSessionTests.Screen[0],
                "FLD\tNAME\t30\t30\tA\t1\t0\t0\tName\t\t\t*FEHLT\tP\t0\t\t\t",
            }));
        }
    }
}
