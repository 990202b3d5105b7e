/*
 * Translates the tab-separated DUCP protocol in both directions between client and server.
 * Incoming data is parsed into SessionData and a tree of screen elements, and outgoing login,
 * field, canvas and settings data is composed into delimited lines. ParseLogin handles the reply
 * to the line built by ComposeLogin. After that, every received line goes through ParseLine, which
 * switches on its three-letter code and either updates state and returns null or returns a
 * ServerAction for the caller. Screen building is stateful: ProtocolParserData holds the current
 * screen, container, matrix, canvas, record and an ElementStack whose top is the element that
 * following sub-requests attach to, so DSP or TFR must come before most other telegrams. The
 * Compose methods read the last screen in SessionData.Screens and reset modified flags on what
 * they send.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Drawing;
using System.Text.RegularExpressions;
using ELVAZO.NetworkClient.Model;
using ELVAZO.NetworkClient.Exceptions;
using ELVAZO.NetworkClient.DUCPAdapter.ServerActions;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// Holds no state apart from the logger and constants. All parse state lives in the SessionData
    /// and ProtocolParserData passed in, so one ProtocolParserData must be kept per session and
    /// handed to every ParseLine call in the order the lines arrive.
    /// </summary>
    internal static class ProtocolParser
    {
        /// <summary>
        /// Separates the elements of every telegram in both directions. ComposeAnswer also appends
        /// one after the last element, which is why ParseLine discounts a trailing empty element.
        /// </summary>
        public const char DUCP_DELIMITER = '\t';
        /// <summary>
        /// Sent together with DUCP_FEATURESET and two spaces as the last fixed element of the USR
        /// login line built in ComposeLogin.
        /// </summary>
        public const string DUCP_CLIENTID = " ";
        public const string DUCP_FEATURESET = "h";
        /// <summary>
        /// Shared by all methods. Network logs raw traffic with true for received lines and false
        /// for sent ones; Client and Debug log parser events.
        /// </summary>
        private static readonly ITelnoNoLog logger = TelnoNoLogger
            .GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region "Parsing"

        /// <summary>
        /// Parses the server's reply to the USR line. Element 0 is OK or a rejection, elements 1 to
        /// 9 are mandatory session data, and elements 10 (project) and 11 (token) are optional. A
        /// mandatory element that cannot be converted surfaces as the conversion's own exception,
        /// and a non-OK reply throws LoginFailedException.
        /// </summary>
        public static void ParseLogin(SessionData sessionData, string line)
        {
            string[] wkarray = line.Split(DUCP_DELIMITER);
            // The log copy is cloned so that masking the token in element 11 never alters wkarray,
            // which still supplies the real token further down.
            string[] logArray = (string[])wkarray.Clone();
            if (logArray.Length > 11 && !string.IsNullOrEmpty(logArray[11]))
                logArray[11] = "**********";
            logger.Network(true, string.Join(DUCP_DELIMITER.ToString(), logArray));
            // Trim tolerates padding around OK; anything else is treated as a rejection, with
            // element 1 carrying the server's text.
            if (wkarray[0].Trim() == "OK")
            {
                // The required client version arrives as three dot-separated numbers, e.g. 4.2.1
                // becomes Version 4.2.1.0. Fewer than three pieces or non-numeric pieces make the
                // conversion throw.
                string[] pieces = wkarray[1].TrimEnd().Split('.');
                sessionData.SessionRequiredVersionClient = new Version(
                    Convert.ToInt32(pieces[0], CultureInfo.InvariantCulture),
                    Convert.ToInt32(pieces[1], CultureInfo.InvariantCulture),
                    Convert.ToInt32(pieces[2], CultureInfo.InvariantCulture),
                    0);

                sessionData.SessionVersionDatabase = wkarray[2];
                sessionData.SessionVersionMenu = MenufileVersion.Parse(wkarray[3]);
                sessionData.SessionLibrary = wkarray[4].TrimEnd();
                sessionData.SessionBuchhaltung = wkarray[5];
                sessionData.SessionDescription = wkarray[6].TrimEnd();
                // The server time must match this exact pattern with dashes and dots; any other
                // layout makes ParseExact throw and aborts the login.
                sessionData.SessionServerTime = DateTime.ParseExact(wkarray[7],
                    "yyyy-MM-dd-HH.mm.ss",
                    DateTimeFormatInfo.InvariantInfo);
                sessionData.SessionJobNumber = wkarray[8];
                // Parsed with invariant culture, so a dot is the decimal separator. ParseLine
                // later compares this value with 4.1 in TOG to choose between logging and
                // throwing.
                sessionData.SessionVersionElvazo = Convert
                    .ToDecimal(wkarray[9], CultureInfo.InvariantCulture);
                // Replies may end after element 9, so the project defaults to an empty string.
                sessionData.SessionProjekt = wkarray.Length > 10 ? wkarray[10] : "";
                // When a token comes back, the password is replaced by a fixed marker.
                // ComposeLogin then blanks user and password and sends the token in an extra
                // element instead.
                if (wkarray.Length > 11 && !string.IsNullOrEmpty(wkarray[11]))
                {
                    sessionData.SessionToken = wkarray[11];
                    sessionData.LoginPassword = "*TOKEN    ";
                }

                // LoginUserId must be non-null here because Trim is called on it.
                logger.DebugFormat("Serverjob ist " + sessionData.SessionJobNumber + 
                    "/" + sessionData.LoginUserId.Trim() + 
                    "/" + "ELVAZO_SESS");
                Version versionClient = Assembly.GetExecutingAssembly().GetName().Version;
                if (versionClient.ToString() != "1.0.0.0")
                {
                    if (sessionData.SessionRequiredVersionClient > versionClient)
                        throw new ClientTooOldException(sessionData.SessionRequiredVersionClient);
                }
            }
            else
            {
                // Element 1 of a rejected login is passed on as the failure text.
                throw new LoginFailedException(wkarray[1]);
            }
        }

        /// <summary>
        /// Handles one received telegram. The first three characters select the case, the
        /// tab-separated elements supply its arguments, and the result is either null (state
        /// updated only) or a ServerAction telling the caller what to do next. Most screen-building
        /// cases need CurrentScreen from an earlier DSP or TFR and throw RemoteProcessException
        /// when too few elements arrive.
        /// </summary>
        public static ServerAction ParseLine(SessionData sessionData, ProtocolParserData protocolParserData, string data)
        {
            int wkarrayCount = 0;
            string telegramType = null;
            ScreenFrame screenFrame = null;
            ScreenPages screenPages = null;
            ScreenField screenField = null;
            ScreenMatrix screenMatrix = null;
            ScreenMatrixCell screenMatrixCell = null;
            ScreenContainer screenContainer = null;
            ScreenCanvas screenCanvas = null;

            string[] wkarray = data.Split(DUCP_DELIMITER);
            // wkarrayCount is the number of argument elements after the code, not counting a final
            // empty element left by a trailing tab. For example, UPD, A, B followed by a tab
            // splits into four elements, giving 3 and then 2.
            wkarrayCount = wkarray.Length - 1;
            if (wkarray.Length > 1 && string.IsNullOrEmpty(wkarray.Last()))
                wkarrayCount--;

            // A FLD line whose field name, starting after the code and its tab, begins with PWD_
            // is kept out of the network log. This matches the Password flag set in the FLD case
            // and the DTA masking in ComposeAnswer.
            if (data.StartsWith("FLD") && data.Substring(4).StartsWith("PWD_"))
            {
                logger.Network(true, "Password Feld empfangen (logging deaktiviert)");
            }
            else
            {
                logger.Network(true, data);
            }


            // Substring(0, 3) requires the line to be at least three characters long.
            telegramType = data.Substring(0, 3);
            switch (telegramType)
            {
                // DSP opens a screen. If a screen with the same program, mask and start time stamp
                // (element 6) is already open, SetCurrentScreenAndRemoveOthers first cuts the list
                // so that screen is last, and the block below drops it as well. A repeated DSP
                // therefore discards that screen and every one opened after it, then rebuilds it
                // from scratch.
                case "DSP":

                    if (wkarrayCount < 6)
                        throw new RemoteProcessException("Zu wenig Elemente in DSP");

                    // Container, matrix and canvas belong to the previous screen. Clearing them
                    // makes CreateContainerIfNeeded and CreateMatrixIfNeeded look them up or
                    // create them again for this screen.
                    protocolParserData.CurrentContainer = null;
                    protocolParserData.CurrentMatrix = null;
                    protocolParserData.CurrentCanvas = null;
                    protocolParserData.CurrentScreen = SetCurrentScreenAndRemoveOthers(sessionData, protocolParserData, wkarray[1], wkarray[2], wkarray[6]);
                    if (protocolParserData.CurrentScreen != null)
                    {
                        // Removes the matched screen, which is now last in the list, and resets
                        // the element stack so the new screen starts a fresh tree.
                        sessionData.Screens = sessionData.Screens.Take(sessionData.Screens.Count - 1).ToList();
                        protocolParserData.CurrentScreen = null;
                        protocolParserData.ElementStack = new Stack<ScreenElement>();
                    }
                    // The mask name T_MENU selects the menu screen type; masks whose names start
                    // with P_ are marked as pop-ups.
                    if (wkarray[2] == "T_MENU")
                        protocolParserData.CurrentScreen = new ScreenStructureMenu();
                    else
                        protocolParserData.CurrentScreen = new ScreenStructure();
                    protocolParserData.CurrentScreen.ProgramName = wkarray[1];
                    protocolParserData.CurrentScreen.MaskName = wkarray[2];
                    if (protocolParserData.CurrentScreen.MaskName.StartsWith("P_"))
                        protocolParserData.CurrentScreen.IsPopUp = true;
                    protocolParserData.CurrentScreen.StatusText = "";
                    // Element 3 is not read. Element 4 is the close flag, and only "1" allows
                    // closing.
                    protocolParserData.CurrentScreen.CanClose = wkarray[4] == "1";
                    protocolParserData.CurrentScreen.ProgramTitle = wkarray[5];
                    // Stored so that later TFR, CLO and ERR lines can identify this exact screen
                    // instance by program, mask and time stamp.
                    protocolParserData.CurrentScreen.StartTimeStamp = wkarray[6];
                    protocolParserData.CurrentScreen.Position = new Position(0, 0, 0, 0);
                    // Added to Screens and then pushed through AddTreeElement, so the screen is
                    // both the newest list entry and the element that the following FLD, FRM and
                    // other sub-requests attach under.
                    sessionData.Screens.Add(protocolParserData.CurrentScreen);

                    AddTreeElement(protocolParserData, protocolParserData.CurrentScreen, true);
                    break;



                // ERR marks a validation error on an open screen: element 4 names the field and
                // element 5 gives the text. A normal field is searched first. If none matches, the
                // matrix found in the screen tree is searched for a cell of that name, and an
                // unknown name is ignored.
                case "ERR":

                    if (wkarrayCount < 5)
                        throw new RemoteProcessException("Zu wenig Elemente in ERR");

                    // Activating the screen also removes every screen opened after it, as TFR and
                    // CLO do.
                    protocolParserData.CurrentScreen = SetCurrentScreenAndRemoveOthers(sessionData,
                        protocolParserData, wkarray[1],
                        wkarray[2], wkarray[3]);

                    if (protocolParserData.CurrentScreen == null)
                    {
                        throw new RemoteProcessException("In ERR angegebenes Fenster ist nicht offen");
                    }

                    screenField = protocolParserData.CurrentScreen.FlatFieldList.FirstOrDefault(x => x.Name == wkarray[4]);
                    if (screenField != null)
                    {
                        screenField.IsError = true;
                        screenField.ErrorText = wkarray[5];
                    }
                    else
                    {
                        screenMatrix = protocolParserData.CurrentScreen.Elements.FindScreenElement(x => x is ScreenMatrix) as ScreenMatrix;
                        if (screenMatrix != null)
                        {
                            screenMatrixCell = screenMatrix.Cells.FirstOrDefault(x => x.Name == wkarray[4]);
                            if (screenMatrixCell != null)
                            {
                                screenMatrixCell.IsError = true;
                                screenMatrixCell.ErrorText = wkarray[5];
                            }
                        }
                    }
                    break;



                // TFR returns control to an already open screen identified by elements 1 to 3 and
                // discards newer screens. It points the current container, matrix and canvas at
                // the ones found in the screen tree, so following REC, MTE or CEM lines update
                // them.
                case "TFR":
                    if (wkarrayCount < 3)
                        throw new RemoteProcessException("Zu wenig Elemente in TFR");

                    protocolParserData.CurrentScreen = SetCurrentScreenAndRemoveOthers(sessionData,
                        protocolParserData,
                        wkarray[1],
                        wkarray[2],
                        wkarray[3]);

                    if (protocolParserData.CurrentScreen == null)
                    {
                        throw new RemoteProcessException("In TFR angegebenes Fenster ist nicht offen");
                    }

                    screenContainer = protocolParserData.CurrentScreen.Elements.FindScreenElement(x => x is ScreenContainer) as ScreenContainer;
                    protocolParserData.CurrentContainer = screenContainer;
                    screenMatrix = protocolParserData.CurrentScreen.Elements.FindScreenElement(x => x is ScreenMatrix) as ScreenMatrix;
                    protocolParserData.CurrentMatrix = screenMatrix;
                    screenCanvas = protocolParserData.CurrentScreen.Elements.FindScreenElement(x => x is ScreenCanvas) as ScreenCanvas;
                    protocolParserData.CurrentCanvas = screenCanvas;

                    // Element 4 set to "1" empties records and matrix cells so the server can
                    // resend them; the status text is cleared as well.
                    if (wkarray.Length > 4 && wkarray[4] == "1")
                    {
                        // Aktualisierung des Containers durch TFR!
                        if (screenContainer != null)
                        {
                            screenContainer.Records.Clear();
                            screenContainer.HasSubRecords = false;
                        }
                        if (screenMatrix != null)
                        {
                            screenMatrix.Cells.Clear();
                        }
                        protocolParserData.CurrentScreen.StatusText = "";
                    }

                    // When element 4 is missing or blank, the status text is also reset. Any other
                    // value that is not "1" keeps both the data and the status text.
                    if (wkarray.Length <= 4 || wkarray[4].Trim() == "")
                    {
                        protocolParserData.CurrentScreen.StatusText = "";
                    }

                    // IndexOf gives the screen's zero-based level in Screens, which after the
                    // truncation is the last position.
                    logger.ClientFormat(@"TFR empfangen - Fenster aus Stufe {0} wird aktiviert", sessionData.Screens.IndexOf(protocolParserData.CurrentScreen));
                    


                    break;



                // CLO performs the same lookup and truncation as TFR without touching container,
                // matrix or canvas; the named screen itself stays as the last entry of Screens.
                case "CLO":
                    if (wkarrayCount < 3)
                        throw new RemoteProcessException("Zu wenig Elemente in CLO");

                    protocolParserData.CurrentScreen = SetCurrentScreenAndRemoveOthers(sessionData,
                        protocolParserData,
                        wkarray[1],
                        wkarray[2],
                        wkarray[3]);

                    if (protocolParserData.CurrentScreen == null)
                    {
                        throw new RemoteProcessException("In CLO angegebenes Fenster ist nicht offen");
                    }

                    logger.ClientFormat(@"CLO empfangen - Fenster bis Stufe {0} werden entfernt", sessionData.Screens.IndexOf(protocolParserData.CurrentScreen));
                    break;



                // UPD overwrites the data of a field already built on the current screen, found by
                // searching the element tree. It relies on CurrentScreen and on that field
                // existing. Line feeds become Environment.NewLine for display, and Modified is
                // cleared so the value does not count as a user edit.
                case "UPD":
                    if (wkarrayCount < 2)
                        throw new RemoteProcessException("Zu wenig Elemente in UPD");

                    screenField = protocolParserData.CurrentScreen.Elements.FindScreenField(x => x.Name == wkarray[1]);
                    screenField.Data = wkarray[2].TrimEnd().Replace("\n", Environment.NewLine);
                    screenField.Modified = false;
                    break;



                // STS reports server progress. Non-empty text creates a fresh ScreenStatus with
                // the current and maximum step, e.g. Import, 3, 10 for step 3 of 10, while empty
                // text removes the status. The returned action keeps control with the server.
                case "STS":

                    if (wkarrayCount < 3)
                        throw new RemoteProcessException("Zu wenig Elemente in STS");

                    if (!String.IsNullOrEmpty(wkarray[1]))
                    {
                        sessionData.Status = new ScreenStatus();
                        sessionData.Status.Text = wkarray[1];
                        sessionData.Status.CurrentStep = Convert.ToInt32(wkarray[2], NumberFormatInfo.InvariantInfo);
                        sessionData.Status.MaxSteps = Convert.ToInt32(wkarray[3], NumberFormatInfo.InvariantInfo);
                    }
                    else
                    {
                        sessionData.Status = null;
                    }

                    logger.ClientFormat(@"STS empfangen - Kontrolle bleibt beim Server");

                    return new ShowStatusServerAction();



                // STM without an argument clears the status line of the current screen; unlike
                // SRI, it does not throw when the argument is missing.
                case "STM":
                    if (wkarrayCount < 1)
                    {
                        protocolParserData.CurrentScreen.StatusText = "";
                    }
                    else
                    {
                        protocolParserData.CurrentScreen.StatusText = wkarray[1].TrimEnd();
                    }
                    break;



                case "SRI":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in SRI");

                    protocolParserData.CurrentScreen.StatusText = wkarray[1].TrimEnd();
                    break;



                // FRM opens a frame positioned by elements 2 and 3. The frame is pushed on the
                // element stack, so following elements go inside it until an RST or a replacing
                // element unwinds the stack. AddTreeElement moves each element placed directly
                // inside a frame up by one row.
                case "FRM":
                    if (wkarrayCount < 3)
                        throw new RemoteProcessException("Zu wenig Elemente in FRM");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("FRM Sub-Request muss DSP Request folgen");

                    screenFrame = new ScreenFrame();
                    screenFrame.Name = wkarray[1];
                    screenFrame.Position = new Position(wkarray[2], wkarray[3]);
                    screenFrame.Position.WithoutBorders = true;

                    AddTreeElement(protocolParserData, screenFrame, true);
                    break;



                // MAT describes the matrix of the current screen. It gives counts of columns (X),
                // rows (Y) and layers (Z) with their totalization flags, then the cell length, the
                // data type, and finally all axis titles in X, Y, Z order starting at element 10.
                // Titles are appended to any already present.
                case "MAT":
                    if (wkarrayCount < 12)
                        throw new RemoteProcessException("Zu wenig Elemente in MAT");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("MAT Sub-Request muss DSP Request folgen");

                    CreateMatrixIfNeeded(protocolParserData);

                    protocolParserData.CurrentMatrix.Description = wkarray[1];
                    int anzSpalten = Convert.ToInt32(wkarray[2], NumberFormatInfo.InvariantInfo);
                    protocolParserData.CurrentMatrix.AxisX.Totalized = (wkarray[3] == "1");
                    int anzZeilen = Convert.ToInt32(wkarray[4], NumberFormatInfo.InvariantInfo);
                    protocolParserData.CurrentMatrix.AxisY.Totalized = (wkarray[5] == "1");
                    int anzSchichten = Convert.ToInt32(wkarray[6], NumberFormatInfo.InvariantInfo);
                    protocolParserData.CurrentMatrix.AxisZ.Totalized = (wkarray[7] == "1");
                    protocolParserData.CurrentMatrix.Length = Convert.ToDecimal(wkarray[8], NumberFormatInfo.InvariantInfo);

                    switch (wkarray[9])
                    {
                        case "A":
                            protocolParserData.CurrentMatrix.DataType = DataType.Alphanumeric;
                            break;
                        case "N":
                            protocolParserData.CurrentMatrix.DataType = DataType.Numeric;
                            break;

                        default:
                            throw new RemoteProcessException(string.Format("Nicht unterstützter Datentyp '{0}'", wkarray[9]));
                    }

                    // matrixSendIndex walks the titles. With 3 columns, 2 rows and 1 layer, the X
                    // titles come from elements 10 to 12, the Y titles from 13 and 14, and the Z
                    // title from 15.
                    int matrixSendIndex = 10;
                    for (int iMatrixTitel = 0; iMatrixTitel < anzSpalten; iMatrixTitel++)
                    {
                        protocolParserData.CurrentMatrix.AxisX.Titles.Add(wkarray[matrixSendIndex + iMatrixTitel].TrimEnd());
                    }
                    matrixSendIndex += anzSpalten;

                    for (int iMatrixTitel = 0; iMatrixTitel < anzZeilen; iMatrixTitel++)
                    {
                        protocolParserData.CurrentMatrix.AxisY.Titles.Add(wkarray[matrixSendIndex + iMatrixTitel].TrimEnd());
                    }
                    matrixSendIndex += anzZeilen;

                    for (int iMatrixTitel = 0; iMatrixTitel < anzSchichten; iMatrixTitel++)
                    {
                        protocolParserData.CurrentMatrix.AxisZ.Titles.Add(wkarray[matrixSendIndex + iMatrixTitel].TrimEnd());
                    }

                    break;



                // PAG adds a notebook page. AddNotebookPage reuses the nearest notebook already on
                // the element stack or creates one, and the page becomes the element that
                // following fields attach to.
                case "PAG":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in PAG");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("PAG Sub-Request muss DSP Request folgen");

                    screenPages = new ScreenPages();
                    screenPages.Name = wkarray[1];
                    screenPages.Position = new Position(0, 0, 0, 0);
                    screenPages.Position.WithoutBorders = true;

                    AddNotebookPage(protocolParserData, screenPages);
                    break;



                // CNV creates the canvas with its row and column counts; only "B" in element 3
                // makes it editable. AddTreeElement makes it CurrentCanvas for the following CEM
                // and CED lines.
                case "CNV":
                    if (wkarrayCount < 3)
                        throw new RemoteProcessException("Zu wenig Elemente in CNV");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("CNV Sub-Request muss DSP Request folgen");

                    screenCanvas = new ScreenCanvas();
                    screenCanvas.Position = new Position(ScreenAnchor.TopLeft);
                    screenCanvas.Rows = Convert.ToInt32(wkarray[1]);
                    screenCanvas.Columns = Convert.ToInt32(wkarray[2]);
                    screenCanvas.Editable = wkarray[3] == "B";

                    AddTreeElement(protocolParserData, screenCanvas, true);
                    break;



                // CEM defines a canvas field. A name beginning with * instead refers to an
                // existing field by its one-based position, e.g. *3 updates Fields[2], and only
                // that field's description and width are changed.
                case "CEM":
                    if (wkarrayCount < 12)
                        throw new RemoteProcessException("Zu wenig Elemente in CEM");
                    if (protocolParserData.CurrentCanvas == null)
                        throw new RemoteProcessException("CEM Sub-Request muss CNV Request folgen");

                    if (!wkarray[1].StartsWith("*"))
                    {
                        ScreenCanvasField screenCanvasField = new ScreenCanvasField();
                        screenCanvasField.Name = wkarray[1];
                        screenCanvasField.Description = wkarray[2];
                        screenCanvasField.Width = Convert.ToInt32(wkarray[3]);
                        // The alignment and each allowed alignment are single characters cast
                        // directly to the enum; ComposeCanvasFields casts the alignment back to a
                        // character when answering.
                        screenCanvasField.Alignment = (ScreenCanvasFieldAlignment)wkarray[5][0];
                        screenCanvasField.HasSettingsPage = wkarray[6] == "1";
                        screenCanvasField.CanBeDeleted = wkarray[7] == "1";
                        screenCanvasField.Row = Convert.ToInt32(wkarray[11]);
                        screenCanvasField.Column = Convert.ToInt32(wkarray[12]);

                        // IsPrintMark is read from the field's own state after the properties
                        // above are set; only fields that are not print marks get the list of
                        // allowed alignments from element 10.
                        if (!screenCanvasField.IsPrintMark)
                        {
                            foreach (char alignment in wkarray[10])
                            {
                                screenCanvasField.AllowedAlignments.Add((ScreenCanvasFieldAlignment)alignment);
                            }
                        }

                        // For right-aligned fields the received column is turned into column -
                        // (width - 1), clamped to 1, e.g. column 20 with width 5 becomes 16.
                        // ComposeCanvasFields adds width - 1 back before reporting.
                        if (screenCanvasField.Alignment == ScreenCanvasFieldAlignment.OnRightWithBracket
                            || screenCanvasField.Alignment == ScreenCanvasFieldAlignment.OnRightWithoutBracket)
                        {
                            screenCanvasField.Column = Math.Max(screenCanvasField.Column - (screenCanvasField.Width - 1), 1);
                        }
                        protocolParserData.CurrentCanvas.Fields.Add(screenCanvasField);
                    }
                    else
                    {
                        int fieldIndex = Convert.ToInt32(wkarray[1].Substring(1));
                        ScreenCanvasField screenCanvasField = protocolParserData.CurrentCanvas.Fields[fieldIndex - 1];
                        screenCanvasField.Description = wkarray[2];
                        screenCanvasField.Width = Convert.ToInt32(wkarray[3]);
                    }

                    break;



                // CED asks for the layout of one canvas field. The one-based number is turned into
                // a zero-based index, e.g. 1 becomes 0, which ComposeCanvasFields later checks and
                // answers.
                case "CED":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in CED");
                    if (protocolParserData.CurrentCanvas == null)
                        throw new RemoteProcessException("CED Sub-Request muss CNV Request folgen");

                    return new CanvasFieldRequestedAction()
                    {
                        Index = Convert.ToInt32(wkarray[1]) - 1,
                    };



                // TOG defines toggles from a source field to targets: element 1 is the source,
                // followed by pairs of target and value. The argument count must therefore be odd
                // and at least 3, e.g. 5 for two pairs. A target is a field name, or *Pn / *Fn for
                // the n-th notebook page or frame of the screen.
                case "TOG":
                    if (wkarrayCount < 3 || (wkarrayCount % 2) != 1)
                        throw new RemoteProcessException("Zu wenig Elemente in TOG");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("TOG Sub-Request muss DSP Request folgen");

                    {
                        ScreenField sfSource = protocolParserData.CurrentScreen.FlatFieldList.FirstOrDefault(x => x.Name == wkarray[1].TrimEnd());
                        if (sfSource == null)
                        {
                            string logMessage = string.Format("In TOG Sub-Request enthaltenes Feld ist nicht verfügbar {0}.", wkarray[1].TrimEnd());

                            // When the source field is missing, servers below version 4.1 only get
                            // a debug entry and the whole telegram is ignored; from 4.1 on it is
                            // an error.
                            if (sessionData.SessionVersionElvazo < 4.1M)
                            {
                                logger.Debug(logMessage);
                            }
                            else
                            {
                                throw new RemoteProcessException(logMessage);
                            }
                        }
                        else
                        {
                            for (int x1 = 2; x1 <= wkarrayCount; x1 += 2)
                            {
                                /*
                                 * Toggle
                                 */
                                ScreenElement seTarget = null;
                                string element = wkarray[x1].TrimEnd();

                                // *P2 skips one element and selects the second ScreenPages element
                                // returned by WhereScreenElement. A number beyond the available
                                // elements yields null, and that pair is skipped.
                                if (element.StartsWith("*P"))
                                {
                                    int positionIndex = Convert.ToInt32(element.Substring(2), NumberFormatInfo.InvariantInfo);
                                    seTarget = protocolParserData.CurrentScreen.Elements
                                        .WhereScreenElement(x => x is ScreenPages).Skip(positionIndex - 1).FirstOrDefault();
                                }
                                else if (element.StartsWith("*F"))
                                {
                                    int positionIndex = Convert.ToInt32(element.Substring(2), NumberFormatInfo.InvariantInfo);
                                    seTarget = protocolParserData.CurrentScreen.Elements
                                        .WhereScreenElement(x => x is ScreenFrame).Skip(positionIndex - 1).FirstOrDefault();
                                }
                                else
                                {
                                    seTarget = protocolParserData.CurrentScreen.FlatFieldList.FirstOrDefault(x => x.Name == element);
                                }

                                if (seTarget != null)
                                {
                                    // An existing toggle for the same source and target is reused,
                                    // so several TOG pairs for one target collect their values in
                                    // one ToggleField. A field that would toggle itself is logged
                                    // and skipped.
                                    ToggleField toggleField = protocolParserData.CurrentScreen.ToggleFields.FirstOrDefault(x => x.SourceField == sfSource && x.TargetElement == seTarget);
                                    if (toggleField == null)
                                    {
                                        if (sfSource == seTarget)
                                        {
                                            logger.DebugFormat("Toggle: Feld {0} kann nicht auf sich selbst toggeln...", sfSource);
                                            continue;
                                        }

                                        toggleField = new ToggleField();
                                        toggleField.SourceField = sfSource;
                                        toggleField.TargetElement = seTarget;
                                        protocolParserData.CurrentScreen.ToggleFields.Add(toggleField);
                                    }

                                    // The value starts with an optional & that is dropped,
                                    // followed by a one-character mode and then the value, e.g.
                                    // &X12 gives mode X and value 12. The latest pair's mode
                                    // overwrites earlier ones, and an empty value element makes
                                    // the indexing throw.
                                    string valueData = wkarray[x1 + 1];
                                    if (valueData[0] == '&')
                                        valueData = valueData.Substring(1);

                                    toggleField.Mode = valueData[0];
                                    toggleField.Values.Add(valueData.Substring(1));
                                }
                            }
                        }
                    }
                    break;



                // RST closes the innermost frame. If any frame is on the element stack, elements
                // are popped up to and including the topmost frame, so the next element attaches
                // to whatever contained that frame. Without a frame on the stack, RST does
                // nothing.
                case "RST":
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("RST Sub-Request muss DSP Request folgen");

                    if (protocolParserData.ElementStack.ToArray().Any(x => x is ScreenFrame))
                    {
                        while (!(protocolParserData.ElementStack.Pop() is ScreenFrame)) ;
                    }
                    break;



                // FLD builds one field from at least 15 arguments and places it in the tree,
                // either as a new element or attached to the reference field named in its
                // position. AddTreeElement also registers the field in FlatFieldList, which ERR,
                // TOG and ComposeFields rely on.
                case "FLD":
                    if (wkarrayCount < 15)
                        throw new RemoteProcessException("Zu wenig Elemente in FLD");

                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("FLD Sub-Request muss DSP Request folgen");

                    screenField = new ScreenField();
                    screenField.Name = wkarray[1].TrimEnd();
                    screenField.Length = Convert.ToDecimal(wkarray[2], NumberFormatInfo.InvariantInfo);
                    screenField.DisplayLength = Convert.ToInt16(wkarray[3], NumberFormatInfo.InvariantInfo);
                    // Unknown type letters leave the field's default data type; a date field also
                    // gets a calendar search function.
                    switch (wkarray[4])
                    {
                        case "A":
                            screenField.DataType = DataType.Alphanumeric;
                            break;
                        case "N":
                            screenField.DataType = DataType.Numeric;
                            break;
                        case "D":
                            screenField.DataType = DataType.Date;
                            screenField.Elements.Add(new ScreenFunctionSearchCalendar());
                            break;
                        case "T":
                            screenField.DataType = DataType.Time;
                            break;
                        case "H":
                            screenField.DataType = DataType.Html;
                            break;
                    }

                    screenField.LineCount = Convert.ToInt16(wkarray[5], NumberFormatInfo.InvariantInfo);

                    // Element 6 is a code where 1 forces uppercase and 2 requires an integer;
                    // other values set neither.
                    switch (Convert.ToInt16(wkarray[6]))
                    {
                        case 1:
                            screenField.Uppercase = true;
                            break;
                        case 2:
                            screenField.MustBeAnInteger = true;
                            break;
                    }
                    screenField.LeadingZeros = wkarray[7] == "1";
                    screenField.Description = wkarray[8].TrimEnd();

                    // Element 9 holds a range. "10/99" sets low 10 and high 99, "/99" sets only
                    // the high value, "5" sets both to 5, and "10/" sets neither because nothing
                    // follows the slash.
                    int divPosition = wkarray[9].IndexOf('/');
                    if (divPosition >= 0)
                    {
                        if (wkarray[9].Length > (divPosition + 1))
                        {
                            string rangeLow = wkarray[9].Substring(0, divPosition);
                            string rangeHigh = wkarray[9].Substring(divPosition + 1);

							if (rangeLow.Length > 0)
								screenField.RangeLow = rangeLow.Trim();
							if (rangeHigh.Length > 0)
								screenField.RangeHigh = rangeHigh.Trim();
						}
                    }
                    else
                    {
						if (wkarray[9].Length > 0)
							screenField.RangeLow = wkarray[9].Trim();

                        screenField.RangeHigh = screenField.RangeLow;
					}

                    // An empty increment means 0.
                    screenField.Increment = String.IsNullOrEmpty(wkarray[10]) ? (short)0 : Convert.ToInt16(wkarray[10], NumberFormatInfo.InvariantInfo);
                    // The same position string is passed for both Position arguments. The
                    // attachment checks below and ResolvePosition read it back through
                    // FieldAttachmentBehaviour and ReferenzFeld.
                    screenField.Position = new Position(wkarray[11].TrimEnd(), wkarray[11].TrimEnd());

                    // Only display mode B (writeable) marks the field for upload, so ComposeFields
                    // sends back exactly those fields. P, R and N are display-only, with R hidden
                    // and N invisible; O is write-only; any other letter is rejected.
                    screenField.UploadFieldIfChanged = false;
                    switch (wkarray[12])
                    {
                        case "B":
                            screenField.DisplayMode = FieldDisplayMode.Writeable;
                            screenField.UploadFieldIfChanged = true;
                            break;
                        case "P":
                            screenField.DisplayMode = FieldDisplayMode.Display;
                            break;
                        case "R":
                            screenField.DisplayMode = FieldDisplayMode.Display;
                            screenField.Hidden = true;
                            break;
                        case "N":
                            screenField.DisplayMode = FieldDisplayMode.Display;
                            screenField.Invisible = true;
                            break;
                        case "O":
                            screenField.DisplayMode = FieldDisplayMode.Writeonly;
                            break;
                        default:
                            throw new RemoteProcessException(string.Format("Unbekannter Feldtyp '{0}'", wkarray[12]));
                    }
                    // The PWD_ prefix marks password fields, and the same prefix keeps their FLD
                    // and DTA lines out of the network log.
                    if (screenField.Name.StartsWith("PWD_"))
                        screenField.Password = true;

                    // Style values above 3 add a pale background and have 4 subtracted before the
                    // font is chosen, e.g. 5 gives the background plus monospaced bold. Values
                    // outside 0 to 3 after that leave the font settings untouched. A field
                    // attached to a reference field later takes over that field's background
                    // instead.
                    short style = Convert.ToInt16(wkarray[13]);
                    if (style > 3)
                    {
                        screenField.ColorBackground = Color.FromArgb(255, 255, 225);
                        style -= 4;
                    }
                    switch (style)
                    {
                        case 0: // MonospacedNormalMedium
                            screenField.FontType = FieldFontType.Monospaced;
                            screenField.FontSize = FieldFontSize.Normal;
                            break;
                        case 1: // MonospacedBoldMedium
                            screenField.FontType = FieldFontType.Monospaced;
                            screenField.FontSize = FieldFontSize.Bold;
                            break;
                        case 2: // MonospacedItalicsMedium
                            screenField.FontType = FieldFontType.Monospaced;
                            screenField.FontSize = FieldFontSize.Italics;
                            break;
                        case 3: // ProportionalBoldMedium
                            screenField.FontType = FieldFontType.Proportional;
                            screenField.FontSize = FieldFontSize.Bold;
                            break;
                    }

                    // Element 14 selects the search helper. *PCFILE, *PCSAVE and *COLOR add
                    // file-open, file-save and colour pickers. Any other non-empty value adds a
                    // generic pop-up search, which uses alternate actions when the value contains
                    // no uppercase letters.
                    string searchType = wkarray[14].TrimEnd();
                    if (!string.IsNullOrEmpty(searchType))
                    {
                        switch (searchType)
                        {
                            case "*PCFILE":
                                screenField.Elements.Add(new ScreenFunctionSearchFileOpen());
                                break;

                            case "*PCSAVE":
                                screenField.Elements.Add(new ScreenFunctionSearchFileSave());
                                break;

                            case "*COLOR":
                                screenField.Elements.Add(new ScreenFunctionSearchColor());
                                break;

                            default:
                                ScreenFunctionSearch searchFunction = new ScreenFunctionSearch();
                                searchFunction.Text = "Suchen...";
                                searchFunction.IsPopup = true;
                                searchFunction.Icon = 4;

                                if (wkarray[14].TrimEnd().ToLowerInvariant() == wkarray[14].TrimEnd())
                                    searchFunction.AlternateActions = true;

                                screenField.Elements.Add(searchFunction);
                                break;
                        }
                    }


                    // Line feeds from the server become Environment.NewLine; ComposeFields
                    // converts them back before upload.
                    screenField.Data = wkarray[15].TrimEnd().Replace("\n", Environment.NewLine);
                    screenField.Modified = false;

                    // Top-attached fields always show their title. Left- or right-attached fields
                    // may show it and do so only with a non-empty description. Other attachments
                    // show no title.
                    if (screenField.Position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.AttachTop)
                    {
                        screenField.CouldDisplayTitle = true;
                        screenField.DisplayTitle = true;
                    }
                    else if (screenField.Position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.AttachLeft
                        || screenField.Position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.AttachLeftAndStay
                        || screenField.Position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.AttachRight)
                    {
                        screenField.CouldDisplayTitle = true;
                        if (screenField.Description.Length > 0)
                        {
                            screenField.DisplayTitle = true;
                        }
                    }

                    // Optional element 16 is the tip text, in which <BR> in any letter case
                    // becomes a line break.
                    if (wkarrayCount >= 16)
                        screenField.TipText = Regex.Replace(wkarray[16].TrimEnd(), "<BR>", Environment.NewLine, RegexOptions.IgnoreCase);


                    // Optional element 17 is a CSS URL for HTML fields; for other fields, N in any
                    // case turns word wrap off.
                    if (wkarrayCount >= 17)
                    {
                        if (screenField.DataType == DataType.Html)
                        {
                            screenField.CssUrl = wkarray[17].Trim();
                        }
                        else
                        {
                            if (wkarray[17].Trim().Equals("N", StringComparison.InvariantCultureIgnoreCase))
                                screenField.WordWrapDisabled = true;
                        }
                    }

                    // Top- and right-attached fields start a new tree element, replacing earlier
                    // fields on the stack. All other fields are attached beneath their reference
                    // field after the stack is rebuilt to point at it, and they inherit its
                    // background and its ability to show a title.
                    if (screenField.Position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.AttachTop
                        || screenField.Position.FieldAttachmentBehaviour == FieldAttachmentBehaviour.AttachRight)
                    {
                        AddTreeElement(protocolParserData, screenField, true);
                    }
                    else
                    {
                        var referenzElement = protocolParserData.CurrentScreen.Elements.FindScreenField(x => x.Name == screenField.Position.ReferenzFeld);
                        if (referenzElement != null)
                        {
                            screenField.ColorBackground = referenzElement.ColorBackground;
                            if (screenField.CouldDisplayTitle && !referenzElement.CouldDisplayTitle)
                            {
                                screenField.CouldDisplayTitle = false;
                                screenField.DisplayTitle = false;
                            }

                            RebuildTreeIfNeeded(protocolParserData, referenzElement);
                            AddTreeElement(protocolParserData, screenField, false);
                        }
                        else
                        {
                            // A reference field missing from the screen means the screen
                            // definition cannot be built; the exception names the program and
                            // mask.
                            throw new InvalidScreenFileException(String.Format(CultureInfo.InvariantCulture,
                                "Die Fensterdefinition {0} ist nicht mehr gültig und muss neu erstellt werden.",
                                String.Format(CultureInfo.InvariantCulture,
                                "{0}/{1}",
                                protocolParserData.CurrentScreen.ProgramName,
                                protocolParserData.CurrentScreen.MaskName)
                                ));
                        }
                    }

                    break;



                // MTE adds one matrix cell with a name, a mode (B writeable, P display, anything
                // else rejected) and its data, creating or locating the screen's matrix first.
                // ComposeFields sends writeable cells back.
                case "MTE":

                    if (wkarrayCount < 3)
                        throw new RemoteProcessException("Zu wenig Elemente in MTE");

                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("MTE Sub-Request muss DSP Request folgen");

                    CreateMatrixIfNeeded(protocolParserData);

                    screenMatrixCell = new ScreenMatrixCell();
                    screenMatrixCell.Name = wkarray[1].TrimEnd();
                    switch (wkarray[2].TrimEnd())
                    {
                        case "B":
                            screenMatrixCell.DisplayMode = FieldDisplayMode.Writeable;
                            break;
                        case "P":
                            screenMatrixCell.DisplayMode = FieldDisplayMode.Display;
                            break;
                        default:
                            throw new RemoteProcessException(string.Format("Nicht unterstützter Feldtyp '{0}'", wkarray[2]));
                    }
                    screenMatrixCell.Data = wkarray[3].TrimEnd();
                    screenMatrixCell.Modified = false;

                    protocolParserData.CurrentMatrix.Cells.Add(screenMatrixCell);

                    break;



                // VAL adds a selectable value to the field on top of the element stack, so it must
                // directly follow its FLD or other VAL lines, which leave the stack unchanged.
                // *ANY allows free text and adds an empty value pair.
                case "VAL":
                    if (wkarrayCount < 2)
                        throw new RemoteProcessException("Zu wenig Elemente in VAL");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("VAL Sub-Request muss DSP Request folgen");

                    screenField = protocolParserData.ElementStack.Peek() as ScreenField;
                    if (screenField == null)
                        throw new RemoteProcessException("VAL Sub-Request muss FLD Request folgen");

                    if (wkarray[1] == "*ANY")
                    {
                        screenField.CanEnterText = true;
                        screenField.Values.Add(new ScreenFieldValue("", ""));
                    }
                    else
                    {
                        screenField.Values.Add(new ScreenFieldValue(wkarray[1].TrimEnd(), wkarray[2].TrimEnd()));
                    }

                    break;



                // IMG adds an image with a weblink function, whose link stays empty unless element
                // 2 has non-blank text. The image is positioned by elements 3 and 4 and optionally
                // sized by element 5. AddTreeElement also appends it to FlatImageList, whose order
                // UPI relies on.
                case "IMG":
                    if (wkarrayCount < 4)
                        throw new RemoteProcessException("Zu wenig Elemente in IMG");

                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("IMG Sub-Request muss DSP Request folgen");

                    ScreenImage screenImage = new ScreenImage();
                    screenImage.Name = wkarray[1].TrimEnd();

                    ScreenFunctionImageWeblink imageLink = new ScreenFunctionImageWeblink();
                    imageLink.Link = "";
                    screenImage.Elements.Add(imageLink);
                    if (wkarray[2].Trim().Length > 0)
                        imageLink.Link = wkarray[2];

                    screenImage.Position = new Position(wkarray[3], wkarray[4]);
                    if (wkarrayCount >= 5)
                        screenImage.Size = Convert.ToInt32(wkarray[5]);

                    AddTreeElement(protocolParserData, screenImage, true);
                    break;



                // CHT adds a chart. Elements 1 and 2 give the position, element 3 the type (1
                // vertical, 2 horizontal bars, otherwise the default), and the rest are pairs of
                // field name and description. The raw split must produce an even number of
                // elements.
                case "CHT":
                    if (wkarrayCount < 5)
                        throw new RemoteProcessException("Zu wenig Elemente in CHT");
                    if ((wkarray.Length % 2) != 0)
                        throw new RemoteProcessException("Zu wenig Elemente in CHT");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("CHT Sub-Request muss DSP Request folgen");

                    ScreenChart screenChart = new ScreenChart();

                    string feld1 = wkarray[1];
                    string feld2 = wkarray[2];
                    // A first position part beginning with % or #, together with a non-empty
                    // second part, is cut to that single character and the second part is emptied,
                    // e.g. %50 and 10 become % and an empty string.
                    if ((feld1[0] == '%' || feld1[0] == '#') && feld2.Length > 0)
                    {
                        feld1 = feld1.Substring(0, 1);
                        feld2 = "";
                    }

                    screenChart.Position = new Position(feld1, feld2);
                    switch (wkarray[3])
                    {
                        case "1":
                            screenChart.ChartType = ChartType.VerticalBarchart;
                            break;
                        case "2":
                            screenChart.ChartType = ChartType.HorizontalBarchart;
                            break;
                    }

                    // Pairs start at element 4. Field names not found on the screen are skipped,
                    // and *FIELD keeps the chart element's default description instead of setting
                    // one.
                    for (int j = 4; j <= wkarrayCount; j += 2)
                    {
                        string feldname = wkarray[j].TrimEnd();
                        string feldbeschr = wkarray[j + 1].TrimEnd();
                        ScreenField chartField = protocolParserData.CurrentScreen.Elements.FindScreenField(x => x.Name == feldname);
                        if (chartField != null)
                        {
                            ScreenChartElement screenChartElement = new ScreenChartElement();
                            screenChartElement.Field = chartField;
                            if (feldbeschr != "*FIELD")
                            {
                                screenChartElement.Description = feldbeschr;
                            }
                            screenChart.Elements.Add(screenChartElement);
                        }
                    }

                    AddTreeElement(protocolParserData, screenChart, true);
                    break;



                // ARC needs no screen; its five arguments are handed unchanged to the caller in an
                // ArchiveRequest.
                case "ARC":
                    if (wkarrayCount < 5)
                        throw new RemoteProcessException("Zu wenig Elemente in ARC");

                    return new ArchiveRequestServerAction
                    {
                        ArchiveRequest = new ArchiveRequest
                        {
                            Archive = wkarray[1],
                            Description = wkarray[2],
                            DocumentClass = wkarray[3],
                            Fields = wkarray[4],
                            Condition = wkarray[5]
                        }
                    };



                // UPI replaces an image already on the screen, addressed by its one-based position
                // in FlatImageList, e.g. 2 selects index 1. Name, image, size and link are reset
                // before the optional link and size are applied.
                case "UPI":
                    if (wkarrayCount < 2)
                        throw new RemoteProcessException("Zu wenig Elemente in UPI");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("UPI Sub-Request muss TFR Request folgen");

                    int upiIndex = Convert.ToInt32(wkarray[1]) - 1;
                    // Count <= index rejects numbers past the last image, e.g. 3 when the screen
                    // has two images.
                    if (protocolParserData.CurrentScreen.FlatImageList.Count <= upiIndex)
                        throw new RemoteProcessException("UPI Sub-Request enhält ungültigen Bildindex");

                    screenImage = protocolParserData.CurrentScreen.FlatImageList[upiIndex];
                    screenImage.Name = wkarray[2].TrimEnd();
                    screenImage.Image = null;
                    screenImage.Size = 0;

                    // Every image built by IMG carries a ScreenFunctionImageWeblink, which this
                    // lookup depends on.
                    imageLink = screenImage.Elements.FindScreenElement(x => x is ScreenFunctionImageWeblink) as ScreenFunctionImageWeblink;
                    imageLink.Link = null;

                    if (wkarrayCount >= 3)
                        imageLink.Link = wkarray[3];
                    if (wkarrayCount >= 4)
                        screenImage.Size = Convert.ToInt32(wkarray[4]);

                    break;



                // POP adds a pop-up menu entry to the screen's container, creating or locating the
                // container first. An entry with an empty name is placed directly in the container
                // and the stack is rebuilt to it, so the following named entries are nested under
                // it.
                case "POP":
                    if (wkarrayCount < 2)
                        throw new RemoteProcessException("Zu wenig Elemente in POP");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("POP Sub-Request muss DSP Request folgen");

                    CreateContainerIfNeeded(protocolParserData);

                    ScreenFunction screenFunction = new ScreenFunction();
                    screenFunction.IsPopup = true;
                    screenFunction.Name = wkarray[1];
                    screenFunction.Text = wkarray[2].TrimEnd();
                    if (wkarrayCount >= 3)
                        screenFunction.Shortcut = wkarray[3].TrimEnd();
                    if (wkarrayCount >= 4)
                        screenFunction.Shift = wkarray[4] == "1";
                    if (wkarrayCount >= 5)
                        screenFunction.Icon = Convert.ToInt16(wkarray[5], NumberFormatInfo.InvariantInfo);

                    if (string.IsNullOrEmpty(wkarray[1]))
                    {
                        protocolParserData.CurrentContainer.Elements.Add(screenFunction);
                        RebuildTreeIfNeeded(protocolParserData, screenFunction);
                    }
                    else
                    {
                        // A named entry becomes a child when a function is on top of the stack,
                        // and a top-level container entry otherwise. The first top-level entry
                        // whose text has no ° becomes the default pop-up, unless one is already
                        // set.
                        if (protocolParserData.ElementStack.Peek() is ScreenFunction)
                        {
                            protocolParserData.ElementStack.Peek().Elements.Add(screenFunction);
                        }
                        else
                        {
                            protocolParserData.CurrentContainer.Elements.Add(screenFunction);
                            if (protocolParserData.CurrentContainer.DefaultPopup == null && !screenFunction.Text.Contains("°"))
                                protocolParserData.CurrentContainer.DefaultPopup = screenFunction;
                        }
                    }

                    break;



                // PDE chooses the default pop-up by name among the functions in the current
                // container's tree; an unknown name leaves DefaultPopup null. A container must
                // already exist.
                case "PDE":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in PDE");

                    var popupToFind = wkarray[1].TrimEnd();
                    protocolParserData.CurrentContainer.DefaultPopup = protocolParserData.CurrentContainer.Elements.FindScreenElement(x => x is ScreenFunction && x.Name == popupToFind) as ScreenFunction;

                    break;



                // COL defines a list column. Element 1 is the short text; element 2 gives
                // alignment and type (R numeric right, L text left, D date, P time stamp, anything
                // else centred text); element 3 is the width; element 4 is the long text.
                case "COL":
                    if (wkarrayCount < 4)
                        throw new RemoteProcessException("Zu wenig Elemente in COL");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("COL Sub-Request muss DSP Request folgen");

                    CreateContainerIfNeeded(protocolParserData);

                    ScreenColumn screenColumn = new ScreenColumn();
                    screenColumn.TextSmall = wkarray[1];
                    switch (wkarray[2])
                    {
                        case "R":
                            screenColumn.Alignment = ScreenColumnAlignment.Right;
                            screenColumn.DataType = DataType.Numeric;
                            break;
                        case "L":
                            screenColumn.Alignment = ScreenColumnAlignment.Left;
                            screenColumn.DataType = DataType.Alphanumeric;
                            break;
                        case "D":
                            screenColumn.Alignment = ScreenColumnAlignment.Left;
                            screenColumn.DataType = DataType.Date;
                            break;
                        case "P":
                            screenColumn.Alignment = ScreenColumnAlignment.Left;
                            screenColumn.DataType = DataType.Timestamp;
                            break;
                        default:
                            screenColumn.Alignment = ScreenColumnAlignment.Center;
                            screenColumn.DataType = DataType.Alphanumeric;
                            break;
                    }
                    screenColumn.Width = Convert.ToInt32(wkarray[3], NumberFormatInfo.InvariantInfo);
                    screenColumn.TextWide = wkarray[4];
                    screenColumn.AlternativeColor = null;

                    // Optional element 5 picks one of five fixed pale colours by letter; other
                    // letters, or a missing element, leave no alternative colour.
                    if (wkarrayCount >= 5)
                    {
                        switch (wkarray[5])
                        {
                            case "R":
                                screenColumn.AlternativeColor = Color.FromArgb(255, 224, 224);
                                break;
                            case "G":
                                screenColumn.AlternativeColor = Color.FromArgb(224, 255, 224);
                                break;
                            case "B":
                                screenColumn.AlternativeColor = Color.FromArgb(224, 224, 255);
                                break;
                            case "Y":
                                screenColumn.AlternativeColor = Color.FromArgb(255, 255, 208);
                                break;
                            case "A":
                                screenColumn.AlternativeColor = Color.FromArgb(240, 240, 240);
                                break;
                        }
                    }

                    protocolParserData.CurrentContainer.Columns.Add(screenColumn);
                    break;



                // RSQ with "1" makes later REC lines insert records at the front, so records A, B
                // and C arriving in that order end up as C, B, A.
                case "RSQ":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in RSQ");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("RSQ Sub-Request muss DSP Request folgen");

                    CreateContainerIfNeeded(protocolParserData);

                    protocolParserData.CurrentContainer.ReorderSequence = wkarray[1] == "1";
                    break;



                // REC adds a list record or continues the previous one. A line with an empty key,
                // after at least one record, appends one more content line to each cell of the
                // current record, or of its last sub-record if it has any.
                case "REC":
                    if (wkarrayCount < 3)
                        throw new RemoteProcessException("Zu wenig Elemente in REC");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("REC Sub-Request muss DSP Request folgen");

                    if (wkarray[1] == "" && protocolParserData.CurrentContainer.Records.Count > 0)
                    {
                        // Part of a subrecord

                        ScreenRecord screenRecord = protocolParserData.CurrentRecord;
                        if (protocolParserData.CurrentRecord.SubRecords.Count > 0)
                            screenRecord = protocolParserData.CurrentRecord.SubRecords.Last();

                        for (Int32 jj = 0; jj < screenRecord.Cells.Count; jj++)
                        {
                            // Content for cell jj comes from element jj + 3. With three cells but
                            // only four elements, cell 0 gets element 3, and cells 1 and 2 get
                            // empty text.
                            if ((wkarray.Length - 1) >= jj + 3)
                                screenRecord.Cells[jj].Content.Add(wkarray[jj + 3]);
                            else
                                screenRecord.Cells[jj].Content.Add("");
                        }
                    }
                    else
                    {
                        // A new record takes its key from element 1, its selectability from
                        // element 2, and one cell from each element from 3 on.
                        CreateContainerIfNeeded(protocolParserData);

                        ScreenRecord screenRecord = new ScreenRecord();
                        screenRecord.Key = wkarray[1];
                        screenRecord.Selectable = wkarray[2] == "1";
                        for (Int32 jj = 3; jj < wkarray.Length; jj++)
                        {
                            // A first cell starting with the character whose code is 1 marks a
                            // sub-record; the marker is dropped from the cell text.
                            if (jj == 3 && wkarray[jj].Length > 0 && wkarray[jj].ElementAt(0) == 1)
                            {
                                screenRecord.Cells.Add(new ScreenCell(wkarray[jj].Substring(1)));
                            }
                            else
                            {
                                screenRecord.Cells.Add(new ScreenCell(wkarray[jj]));
                            }
                        }

                        // Sub-records go under CurrentRecord without replacing it, so consecutive
                        // sub-records share one parent; a top-level record must come before them.
                        if (wkarray[3].Length > 0 && wkarray[3].ElementAt(0) == 1)
                        {
                            protocolParserData.CurrentRecord.SubRecords.Add(screenRecord);
                            protocolParserData.CurrentContainer.HasSubRecords = true;
                        }
                        else
                        {
                            // Only top-level records honour ReorderSequence and become
                            // CurrentRecord.
                            if (protocolParserData.CurrentContainer.ReorderSequence)
                            {
                                protocolParserData.CurrentContainer.Records.Insert(0, screenRecord);
                            }
                            else
                            {
                                protocolParserData.CurrentContainer.Records.Add(screenRecord);
                            }
                            protocolParserData.CurrentRecord = screenRecord;
                        }
                    }
                    break;



                case "RCO":
                    if (wkarrayCount < 2)
                        throw new RemoteProcessException("Zu wenig Elemente in RCO");
                    if (protocolParserData.CurrentContainer == null)
                        throw new RemoteProcessException("RCO Sub-Request muss REC Request folgen");
                    if (protocolParserData.CurrentContainer.Records.Count == 0)
                        throw new RemoteProcessException("RCO Sub-Request muss REC Request folgen");

                    ScreenRecord currentScreenRecord = protocolParserData.CurrentRecord;
                    if (currentScreenRecord.SubRecords.Count > 0)
                        currentScreenRecord = currentScreenRecord.SubRecords.Last();

                    int index = Convert.ToInt32(wkarray[1], NumberFormatInfo.InvariantInfo);
                    ScreenCellEffect cellEffect = ScreenCellEffect.None;
                    switch (wkarray[2])
                    {
                        case "B":
                            cellEffect = ScreenCellEffect.Blink;
                            break;
                        case "I":
                            cellEffect = ScreenCellEffect.Inverse;
                            break;
                        case "S":
                            cellEffect = ScreenCellEffect.Show;
                            break;
                    }

                    if (index == 0)
                    {
                        for (Int32 jj = 0; jj < currentScreenRecord.Cells.Count; jj++)
                        {
                            currentScreenRecord.Cells[jj].Effect = cellEffect;
                        }
                    }
                    else
                    {
                        // A cell number above the cell count is rejected: 4 on a three-cell record
                        // throws, while 3 addresses Cells[2].
                        if (index < 0 || index > currentScreenRecord.Cells.Count)
                            throw new RemoteProcessException("Spalte ist kleiner 0 oder die grössmögliche Anzahl der Spalten im RCO Request");

                        currentScreenRecord.Cells[index - 1].Effect = cellEffect;
                    }
                    break;



                // BOX prepares a message box in SessionData and returns an action asking for it to
                // be shown; <BR> in the text becomes a line break. Unknown type or button codes
                // leave the ScreenMessage defaults.
                case "BOX":
                    if (wkarrayCount < 3)
                        throw new RemoteProcessException("Zu wenig Elemente in BOX");

                    // When the session was started with program PGZAGNMENU and the server sends an
                    // error box mentioning that program, the ELVAZOCalled feature flag is set and
                    // no message box is produced.
                    if (sessionData.LoginProgram == "PGZAGNMENU" && wkarray[2] == "E" && wkarray[1].Contains("PGZAGNMENU"))
                    {
                        sessionData.ServerFeatures |= ServerFeature.ELVAZOCalled;
                        return new MenuProgramNotSupportedServerAction();
                    }

                    sessionData.Message = new ScreenMessage();
                    sessionData.Message.Text = Regex.Replace(wkarray[1].TrimEnd(), "<BR>", Environment.NewLine, RegexOptions.IgnoreCase);
                    switch (wkarray[2])
                    {
                        case "I":
                            sessionData.Message.MessageType = MessageType.Information;
                            break;
                        case "E":
                            sessionData.Message.MessageType = MessageType.Error;
                            break;
                        case "W":
                            sessionData.Message.MessageType = MessageType.Warning;
                            break;
                        case "Q":
                            sessionData.Message.MessageType = MessageType.Question;
                            break;
                    }
                    switch (wkarray[3])
                    {
                        case "OK":
                            sessionData.Message.Buttons = MessageButtons.OK;
                            break;
                        case "YN":
                            sessionData.Message.Buttons = MessageButtons.YesNo;
                            break;
                        case "OC":
                            sessionData.Message.Buttons = MessageButtons.OKCancel;
                            break;
                        case "NY":
                            sessionData.Message.Buttons = MessageButtons.NoYes;
                            break;
                        case "CO":
                            sessionData.Message.Buttons = MessageButtons.CancelOK;
                            break;
                        case "YC":
                            sessionData.Message.Buttons = MessageButtons.YesCancel;
                            break;
                        case "NC":
                            sessionData.Message.Buttons = MessageButtons.NoCancel;
                            break;
                        case "CY":
                            sessionData.Message.Buttons = MessageButtons.CancelYes;
                            break;
                    }

                    return new RequestMessageboxServerAction();



                // CTS requires an active screen and hands over to the caller through
                // CTSRequestedAction; XIX below has no precondition.
                case "CTS":
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("CTS Sub-Request muss DSP/TFR Request folgen");

                    return new CTSRequestedAction();



                case "XIX":
                    return new XIXRequestedAction();



                // FKT adds a function either to the screen (when element 3 is empty) or as a
                // pop-up function of the field named in element 3. A named field that does not
                // exist is only logged, and the function is dropped.
                case "FKT":
                    if (wkarrayCount < 4)
                        throw new RemoteProcessException("Zu wenig Elemente in FKT");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("FKT Sub-Request muss DSP Request folgen");

                    string functionName = wkarray[1];
                    short functionIcon = Convert.ToInt16(wkarray[4], NumberFormatInfo.InvariantInfo);

                    ScreenFunction screenElement = null;
                    ScreenField parentElement = null;

                    if (!string.IsNullOrEmpty(wkarray[3]))
                    {
                        parentElement = protocolParserData.CurrentScreen.Elements.FindScreenField(
                            x => x.Name == wkarray[3]);
                    }

                    // Name 0004 or icon 4 creates a search function, unless the parent field
                    // already has one, so repeated FKT lines do not add a second one to the same
                    // field. All other functions are plain ScreenFunction objects.
                    if ((functionName == "0004" || functionIcon == 4) && (parentElement == null || !parentElement.Elements.Any(x => x is ScreenFunctionSearchFunction))) 
                    {
                        // Is a search function
                        screenElement = new ScreenFunctionSearchFunction();
                    }
                    else
                    {
                        screenElement = new ScreenFunction();
                    }


                    screenElement.Name = functionName;
                    screenElement.Text = wkarray[2].TrimEnd();
                    screenElement.Icon = functionIcon;

                    if (string.IsNullOrEmpty(wkarray[3]))
                    {
                        protocolParserData.CurrentScreen.Elements.Add(screenElement);
                    }
                    else
                    {
                        if (parentElement != null)
                        {
                            screenElement.IsPopup = true;
                            // Optional element 5 set to "1" makes the pop-up function always
                            // displayed.
                            if (wkarrayCount > 4)
                                screenElement.DisplayAlways = wkarray[5] == "1";
                            parentElement.Elements.Add(screenElement);
                        }
                        else
                        {
                            logger.DebugFormat("Das Feld {0} ist nicht vorhanden.", wkarray[3]);
                        }
                    }

                    break;



                // CMD either schedules a download or asks the caller to run a command. Prefixes
                // are matched case-insensitively, and their lengths of 9, 15 and 14 characters,
                // including the space, are cut off to leave the file part. DOWNLOADPROMPT and
                // DOWNLOADPRINT never match the plain prefix, because its ninth character is a
                // space.
                case "CMD":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in CMD");

                    string command = wkarray[1].TrimEnd();
                    if (command.ToUpperInvariant().StartsWith("DOWNLOAD "))
                    {
                        // A plain DOWNLOAD sets only the file and leaves DelayedDownloadAction as
                        // it was.
                        sessionData.DelayedDownload = command.Substring(9);
                    }
                    else if (command.ToUpperInvariant().StartsWith("DOWNLOADPROMPT "))
                    {
                        sessionData.DelayedDownload = command.Substring(15);
                        sessionData.DelayedDownloadAction = DelayedDownloadAction.Prompt;
                    }
                    else if (command.ToUpperInvariant().StartsWith("DOWNLOADPRINT "))
                    {
                        sessionData.DelayedDownload = command.Substring(14);
                        sessionData.DelayedDownloadAction = DelayedDownloadAction.Print;
                    }
                    else
                    {
                        sessionData.Command = command;
                        return new ExecuteCommandServerAction();
                    }
                    break;



                // FLR passes the file name in element 1 to ShellLinkServerAction without a screen
                // check.
                case "FLR":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in FLR");

                    return new ShellLinkServerAction
                    {
                        FileName = wkarray[1]
                    };



                // SBM builds a DIASPGM command from elements 1 to 4, with element 1 passed through
                // PadExactRight(10) and element 4 through PadExactRight(28), and returns it for
                // execution like CMD.
                case "SBM":
                    if (wkarrayCount < 4)
                        throw new RemoteProcessException("Zu wenig Elemente in SBM");

                    sessionData.Command = "DIASPGM " + wkarray[1].PadExactRight(10) + "-" + wkarray[2] + wkarray[3] + "0-" + wkarray[4].PadExactRight(28);
                    return new ExecuteCommandServerAction();



                // GET hands control to the client through RequestScreenServerAction; a screen must
                // be active.
                case "GET":
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("GET Sub-Request muss DSP/TFR Request folgen");

                    logger.ClientFormat(@"GET empfangen - Kontrolle wechselt zum Client");
                    return new RequestScreenServerAction();



                // GEH only checks that a screen is active and otherwise changes nothing.
                case "GEH":
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("GEH Sub-Request muss DSP/TFR Request folgen");

                    break;



                // END ends the session; an optional element 1 is kept, trimmed, in
                // TerminatingUBIDX.
                case "END":

                    logger.ClientFormat(@"END empfangen - Programm wird beendet");
                    if (wkarrayCount >= 1)
                    {
                        sessionData.TerminatingUBIDX = wkarray[1].TrimEnd();
                    }
                    return new SessionEndServerAction();



                // PCA, PCD and PCE drive a file download. The whole raw lines of PCA and PCD are
                // stored in FileDownloadData for the caller, and PCE delivers the program name,
                // list variant and optional target file.
                case "PCA":

                    logger.ClientFormat(@"Datenausgabe in PC-Datei");
                    sessionData.FileDownloadData = data;

                    return new FileDownloadStartedServerAction();



                case "PCD":
                    sessionData.FileDownloadData = data;
                    return new FileDownloadRecordReceivedServerAction();



                case "PCE":
                    if (wkarrayCount < 2)
                        throw new RemoteProcessException("Zu wenig Elemente in PCE");

                    FileDownloadParameter downloadParameter = new FileDownloadParameter();
                    downloadParameter.ProgrammName = wkarray[1];
                    downloadParameter.Listenvariante = wkarray[2];
                    if (wkarrayCount >= 3)
                        downloadParameter.Zieldatei = wkarray[3];

                    return new FileDownloadCompletedServerAction(downloadParameter);



                // PCU requests a binary file. A name ending in &CONVERT has those eight characters
                // removed and sets Convert, e.g. a.txt&CONVERT becomes a.txt.
                case "PCU":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in PCU");

                    BinaryFileRequestedAction bfa = new BinaryFileRequestedAction();
                    if (wkarray[1].EndsWith("&CONVERT"))
                    {
                        bfa.Convert = true;
                        bfa.FileName = wkarray[1].Substring(0, wkarray[1].Length - 8);
                    }
                    else
                    {
                        bfa.FileName = wkarray[1];
                    }
                    return bfa;



                // POL without an active screen builds the session policy list: B starts a new
                // list, D adds element 2, E returns PolicyReceivedServerAction, and other codes
                // are ignored. With an active screen, element 2 is added to that screen's policy
                // whatever element 1 says.
                case "POL":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in POL");

                    if (protocolParserData.CurrentScreen == null)
                    {
                        if (wkarray[1] == "B") sessionData.Policy = new List<string>();
                        else if (wkarray[1] == "D") sessionData.Policy.Add(wkarray[2]);
                        else if (wkarray[1] == "E") return new PolicyReceivedServerAction();
                    }
                    else
                    {
                        protocolParserData.CurrentScreen.Policy.Add(wkarray[2]);
                    }

                    break;



                // CS1 asks the caller for the character set; CS2 below hands over the server's
                // character set name from element 1.
                case "CS1":

                    return new CharSetRequestedServerAction();



                case "CS2":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in CS2");

                    return new CharSetReceivedServerAction { ServerCharSet = wkarray[1] };



                // Each character of element 1 is one feature bit, where a '1' at position j sets
                // bit 2^j. For example, "101" adds bits 0 and 2, which are values 1 and 4. FEA
                // only adds bits and never clears them.
                case "FEA":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in FEA");

                    for (int j = 0; j < wkarray[1].Length; j++)
                    {
                        if (wkarray[1][j] == '1')
                        {
                            sessionData.ServerFeatures |= (ServerFeature)(long)Math.Pow(2, j);
                        }
                    }

                    // A presentation configuration is created when the server supports advanced
                    // customization; CCG and ComposeSettings read it without a null check.
                    if (sessionData.IsFeatureSupported(ServerFeature.AdvancedCustomization)
                        && sessionData.ConfigClient.PresentationConfig == null)
                    {
                        sessionData.ConfigClient.PresentationConfig = new ConfigPresentation();
                    }

                    break;



                // CCG sets one configuration value, with element 4 as the key and element 5 as the
                // value. An empty element 1 targets the global presentation configuration;
                // otherwise the target is the newest open screen with program element 1 and mask
                // element 2. A non-empty element 3 narrows either target to a workstation
                // configuration, created on first use.
                case "CCG":

                    if (wkarrayCount < 5)
                        throw new RemoteProcessException("Zu wenig Elemente in CCG");

                    if (String.IsNullOrEmpty(wkarray[1]))
                    {
                        // global
                        if (!String.IsNullOrEmpty(wkarray[3]))
                        {
                            SetConfig(wkarray[4], wkarray[5], sessionData.ConfigClient.PresentationConfig.GetOrCreateWorkstationConfig(wkarray[3]));
                        }
                        else
                        {
                            SetConfig(wkarray[4], wkarray[5], sessionData.ConfigClient.PresentationConfig);
                        }

                        // In the global branch, the key *DDXP additionally returns
                        // SaveConfigServerAction.
                        if (wkarray[4].Trim() == "*DDXP")
                        {
                            return new SaveConfigServerAction();
                        }
                    }
                    else
                    {
                        // specific
                        string programm = wkarray[1];

                        string maske = wkarray[2];

                        // LastOrDefault picks the most recently opened matching screen; settings
                        // for screens that are not open are only logged.
                        var screenStructure = sessionData.Screens.LastOrDefault(x => x.ProgramName == programm && x.MaskName == maske);
                        if (screenStructure != null)
                        {
                            if (screenStructure.MaskPresentationConfig == null)
                                screenStructure.MaskPresentationConfig = new ConfigPresentationMask();

                            if (!String.IsNullOrEmpty(wkarray[3]))
                            {
                                SetConfig(wkarray[4], wkarray[5], screenStructure.MaskPresentationConfig.GetOrCreateWorkstationConfig(wkarray[3]));
                            }
                            else
                            {
                                SetConfig(wkarray[4], wkarray[5], screenStructure.MaskPresentationConfig);
                            }
                        }
                        else
                        {
                            logger.DebugFormat("Einstellung für ungültigen Bildschirm ({0}/{1}) empfangen  {2} = {3}", programm, maske, wkarray[4], wkarray[5]);
                        }
                    }

                    break;



                // CCE returns ConfigLoadedServerAction without reading any elements.
                case "CCE":
                    return new ConfigLoadedServerAction();



                // ADB adds a ScreenFunctionAdditional to the current screen, with name, text and
                // icon from elements 1 to 3, reusing the FKT variables.
                case "ADB":
                    if (wkarrayCount < 3)
                        throw new RemoteProcessException("Zu wenig Elemente in ADB");
                    if (protocolParserData.CurrentScreen == null)
                        throw new RemoteProcessException("ADB Sub-Request muss DSP Request folgen");

                    functionName = wkarray[1];
                    functionIcon = Convert.ToInt16(wkarray[3], NumberFormatInfo.InvariantInfo);

                    screenElement = new ScreenFunctionAdditional();

                    screenElement.Name = functionName;
                    screenElement.Text = wkarray[2].TrimEnd();
                    screenElement.Icon = functionIcon;

                    protocolParserData.CurrentScreen.Elements.Add(screenElement);

                    break;

                // EXA stores element 1 in ExternalServerApplicationReturnValue without needing a
                // screen.
                case "EXA":
                    if (wkarrayCount < 1)
                        throw new RemoteProcessException("Zu wenig Elemente in EXA");

                    sessionData.ExternalServerApplicationReturnValue = wkarray[1];
                    break;

                case "OFF":
                    // Server bootet einen Client aus / aktuell wird dies nach dem Passwordwechsel gesendet
                    logger.ClientFormat(@"I: ElvazoTray wird beendet (nach Passwortänderung)");
                    // Reads no elements.
                    return new ClearRememberedLoginServerAction();

                case "NOP":
                    break;



                // Unknown codes are logged and otherwise ignored, returning null like the cases
                // that only change state.
                default:
                    logger.DebugFormat("Unbekannter Request {0}", telegramType);
                    break;
            }
            // null means the line only changed session or parser state.
            return null;
        }

        #endregion

        #region "Composing"

        /// <summary>
        /// Builds the USR line. After the code come user and password in upper case (both empty
        /// when a session token exists), library, program, LoginFkt, LoginLsf, the first-signon
        /// flag, LoginIdx, the license key, a token element, and the client id with feature set.
        /// With a token, a 13th element carries the user id and token in parts of 120, 32 and 232
        /// characters. ComposeAnswer masks both the password and that element in the log.
        /// </summary>
        public static string ComposeLogin(SessionData sessionData)
        {
            string sessionToken = null;
            logger.DebugFormat("Login Status - LoginFirstSignon: {0}, LoginManual: {1}, LoginAlwaysPrompt: {2}",
                sessionData.LoginFirstSignon,
                sessionData.LoginManual,
                sessionData.LoginAlwaysPrompt);

            string program = sessionData.LoginProgram;

            List<string> data = new List<string>(new string[]{
                "USR",
                (string.IsNullOrEmpty(sessionData.SessionToken) ? sessionData.LoginUserId.ToUpper() : "").PadExactRight(10),
                (string.IsNullOrEmpty(sessionData.SessionToken) ? sessionData.LoginPassword.ToUpper() : "").PadExactRight(10),
                sessionData.ConfigClient.Library.ToUpper().PadExactRight(10),
                program.ToUpper().PadExactRight(10),
                sessionData.LoginFkt,
                sessionData.LoginLsf,
                (sessionData.LoginFirstSignon ? "1" : "0"),
                sessionData.LoginIdx.PadExactRight(28),
                sessionData.LoginLicenseKey.PadExactRight(20),
                sessionToken.PadExactRight(16),
                DUCP_CLIENTID + DUCP_FEATURESET + "  "
            });


            if (!string.IsNullOrEmpty(sessionData.SessionToken))
            {
                data.Add(sessionData.LoginUserId.PadExactRight(120) + sessionData.SessionToken.PadExactRight(32) + "".PadExactRight(232));
            }

            return ComposeAnswer(new ServerAnswer(true, data.ToArray()));
        }

        /// <summary>
        /// Joins the answer elements with tabs and always ends with one more tab, then a carriage
        /// return unless RawData is set. For example, DTA, NAME and X become DTA, NAME and X
        /// separated by tabs, followed by a tab and a carriage return.
        /// </summary>
        public static string ComposeAnswer(ServerAnswer serverAnswer)
        {
            string ret = string.Join(DUCP_DELIMITER.ToString(), serverAnswer.Data) + DUCP_DELIMITER.ToString();

            // DTA lines for fields whose name starts with PWD_ are not logged at all.
            if (ret.StartsWith("DTA") && ret.Substring(4).StartsWith("PWD_"))
            {
                logger.Network(true, "Password Feld gesendet (logging deaktiviert)");
            }
            else if (ret.StartsWith("USR"))
            {
                // For USR, the ten characters from offset 15 are the password, since the code, its
                // tab and the ten-character user element come first. They are starred in the log
                // copy, as is the token element 12 when present; the returned line itself is
                // unchanged.
                string[] logArray = (ret.Substring(0, 15) + "**********" + ret.Substring(25)).Split(DUCP_DELIMITER);
                if (logArray.Length > 12 && !string.IsNullOrEmpty(logArray[12]))
                    logArray[12] = "**********";
                logger.Network(false, string.Join(DUCP_DELIMITER.ToString(), logArray));
            }
            else
            {
                logger.Network(false, ret);
            }

            if (!serverAnswer.RawData)
                ret += '\r';

            return ret;
        }

        /// <summary>
        /// Collects DTA answers for the last screen. It sends every field marked for upload
        /// regardless of Modified, with line breaks turned back into line feeds, then every
        /// writeable cell of the matrix found in the screen tree. Modified is reset on each item
        /// sent.
        /// </summary>
        public static List<ServerAnswer> ComposeFields(SessionData sessionData)
        {
            logger.Debug("Die Felddaten werden zusammengestellt...");

            List<ServerAnswer> ret = new List<ServerAnswer>();
            foreach (ScreenField field in sessionData.Screens.Last().FlatFieldList)
            {
                if (field.UploadFieldIfChanged)
                {
                    ret.Add(new ServerAnswer("DTA",
                        field.Name,
                        field.Data.Replace(Environment.NewLine, "\n")));

                    field.Modified = false;
                }
            }

            ScreenMatrix currentMatrix = sessionData.Screens.Last().Elements.FindScreenElement(x => x is ScreenMatrix) as ScreenMatrix;
            if (currentMatrix != null)
            {
                foreach (ScreenMatrixCell cell in currentMatrix.Cells)
                {
                    if (cell.DisplayMode == FieldDisplayMode.Writeable)
                    {
                        ret.Add(new ServerAnswer("DTA",
                            cell.Name,
                            cell.Data));

                        cell.Modified = false;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Answers a CED request for the last screen's canvas. The index is zero-based, as produced
        /// in ParseLine; an out-of-range index is logged with its one-based number and answered
        /// with a fixed value.
        /// </summary>
        public static ServerAnswer ComposeCanvasFields(SessionData sessionData, int index)
        {
            ScreenCanvas screenCanvas = sessionData.Screens.Last().Elements.FindScreenElement(x => x is ScreenCanvas) as ScreenCanvas;

            if (index < 0 | index > screenCanvas.Fields.Count - 1)
            {
                logger.ClientFormat("Ungültiges Element '{0}' in CED Sub-Request", index + 1);
                return new ServerAnswer("000000L000");
            }

            ScreenCanvasField field = screenCanvas.Fields[index];

            // Right-aligned fields are stored by their left column, so width - 1 is added back:
            // column 16 with width 5 is reported as 20.
            int column = field.Column;
            if (field.Alignment == ScreenCanvasFieldAlignment.OnRightWithBracket ||
                    field.Alignment == ScreenCanvasFieldAlignment.OnRightWithoutBracket)
            {
                column += field.Width - 1;
            }

            // The answer is row and column as three digits each, then the alignment character,
            // then the width as three digits. For example, row 2, column 20 and width 5 give
            // 002020, the alignment character, and 005.
            return new ServerAnswer(field.Row.ToString("000", NumberFormatInfo.InvariantInfo) +
                 column.ToString("000", NumberFormatInfo.InvariantInfo) +
                 (char)field.Alignment +
                 field.Width.ToString("000"));

        }

        /// <summary>
        /// Returns CCS answers for every changed setting, but only when the server supports
        /// advanced customization. Global values come first, then each workstation's values, then
        /// those of the last screen's mask and its workstations. Values are reset as they are
        /// collected, so a second call sends only changes made after the first.
        /// </summary>
        public static List<ServerAnswer> ComposeSettings(SessionData sessionData)
        {
            List<ServerAnswer> ret = new List<ServerAnswer>();

            if (sessionData.IsFeatureSupported(ServerFeature.AdvancedCustomization))
            {
                ret.AddRange(ComposeSettings("", "", "", sessionData.ConfigClient.PresentationConfig));

                foreach (var workstationConfig in sessionData.ConfigClient.PresentationConfig.WorkstationPresentationConfigurations)
                {
                    ret.AddRange(ComposeSettings("", "", workstationConfig.ClientConfig, workstationConfig));
                }

                ScreenStructure lastScreen = sessionData.Screens.LastOrDefault();
                if (lastScreen != null && lastScreen.MaskPresentationConfig != null)
                {

                    ret.AddRange(ComposeSettings(
                        lastScreen.ProgramName,
                        lastScreen.MaskName,
                        "",
                        lastScreen.MaskPresentationConfig));

                    foreach (var workstationConfig in lastScreen.MaskPresentationConfig.WorkstationPresentationConfigurations)
                    {
                        ret.AddRange(ComposeSettings(
                            lastScreen.ProgramName,
                            lastScreen.MaskName,
                            workstationConfig.ClientConfig,
                            workstationConfig));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Turns each modified key and value of one configuration into a CCS answer with program,
        /// mask and client; empty strings stand for the global or non-workstation levels.
        /// </summary>
        private static List<ServerAnswer> ComposeSettings(string programm, string maske, string client, ConfigBase configObj)
        {
            List<ServerAnswer> ret = new List<ServerAnswer>();
            var modifiedConfigs = configObj.GetModifiedValuesAndReset();
            foreach (var key in modifiedConfigs.Keys)
            {
                ret.Add(new ServerAnswer("CCS",
                    programm,
                    maske,
                    client,
                    key,
                    modifiedConfigs[key]
                    ));
            }
            return ret;
        }

        #endregion

        #region "Logical parsing"

        /// <summary>
        /// Puts a page into a notebook. If the element stack holds a notebook, elements are popped
        /// until it is on top and the page is added beneath it; otherwise a new notebook is created
        /// at the current position first. Searching the stack enumerates from the top, so the
        /// innermost notebook is found.
        /// </summary>
        private static void AddNotebookPage(ProtocolParserData protocolParserData, ScreenPages screenPages)
        {
            var currentElement = protocolParserData.ElementStack
                .FirstOrDefault(x => x is ScreenNotebook) as ScreenNotebook;
            if (currentElement != null)
            {
                logger.DebugFormat("Füge Notebook-Seite '{0}' an bestehendes Notebook an...", screenPages.Name);

                while (!(protocolParserData.ElementStack.Peek() is ScreenNotebook))
                {
                    protocolParserData.ElementStack.Pop();
                }
                currentElement = protocolParserData.ElementStack.Peek() as ScreenNotebook;
            }
            else
            {
                logger.DebugFormat("Erstelle Notebook mit Notebook-Seite '{0}'...", screenPages.Name);
                currentElement = new ScreenNotebook();
                currentElement.Position = new Position(ScreenAnchor.TopLeft);
                currentElement.Position.WithoutBorders = true;
                AddTreeElement(protocolParserData, currentElement, true);
            }

            AddTreeElement(protocolParserData, screenPages, false);
        }

        /// <summary>
        /// Ensures CurrentContainer is set. An existing container in the screen tree is reused and
        /// the stack rebuilt to it; otherwise a new one is added through AddTreeElement, which sets
        /// CurrentContainer itself. An already set CurrentContainer leaves both the pointer and the
        /// stack untouched.
        /// </summary>
        private static void CreateContainerIfNeeded(ProtocolParserData protocolParserData)
        {
            if (protocolParserData.CurrentContainer == null)
            {
                protocolParserData.CurrentContainer = protocolParserData.CurrentScreen.Elements.FindScreenElement(x => x is ScreenContainer) as ScreenContainer;
                if (protocolParserData.CurrentContainer == null)
                {
                    logger.DebugFormat("Für den Bildschirm wird ein Container erstellt...");
                    ScreenContainer potentialNewContainer = new ScreenContainer();
                    potentialNewContainer.Position = new Position(ScreenAnchor.TopLeft);
                    AddTreeElement(protocolParserData, potentialNewContainer, true);
                }
                else
                {
                    RebuildTreeIfNeeded(protocolParserData, protocolParserData.CurrentContainer);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern for the matrix, so MAT and MTE can arrive in either order.
        /// </summary>
        private static void CreateMatrixIfNeeded(ProtocolParserData protocolParserData)
        {
            if (protocolParserData.CurrentMatrix == null)
            {
                protocolParserData.CurrentMatrix = protocolParserData.CurrentScreen.Elements.FindScreenElement(x => x is ScreenMatrix) as ScreenMatrix;
                if (protocolParserData.CurrentMatrix == null)
                {
                    logger.DebugFormat("Für den Bildschirm wird eine neue Matrix erstellt...");
                    ScreenMatrix potentialNewMatrix = new ScreenMatrix();
                    potentialNewMatrix.Position = new Position(ScreenAnchor.TopLeft);
                    AddTreeElement(protocolParserData, potentialNewMatrix, true);
                }
                else
                {
                    RebuildTreeIfNeeded(protocolParserData, protocolParserData.CurrentMatrix);
                }
            }
        }

        /// <summary>
        /// Adds an element to the screen tree held by ElementStack, whose top is the current
        /// parent. With replace, when an element of exactly the same type is on the stack, elements
        /// are popped up to and including the most recent one of that type, and popping continues
        /// until the top is Containable. Without a same-type element, only non-containable tops are
        /// popped. The element then becomes a child of the new top and is pushed as the new top.
        /// </summary>
        private static void AddTreeElement(ProtocolParserData protocolParserData, ScreenElement screenElement, bool replace)
        {
            if (replace && protocolParserData.ElementStack.Count > 0)
            {
                // For example, with a stack of screen, frame and field, a new frame pops the field
                // and the old frame, so the new frame attaches to the screen if the screen is
                // Containable.
                bool found = !protocolParserData.ElementStack.Any(x => x.GetType() == screenElement.GetType());

                if (!found || !protocolParserData.ElementStack.Peek().Containable)
                {
                    ScreenElement lastElement = null;
                    do
                    {
                        lastElement = protocolParserData.ElementStack.Pop();
                        if (!found && lastElement.GetType() == screenElement.GetType()) found = true;
                    }
                    while (protocolParserData.ElementStack.Count > 0 && (!found || !protocolParserData.ElementStack.Peek().Containable));
                }
            }

            // With an empty stack, as for a root screen, or when the element is already on top,
            // nothing is attached and the element is only pushed.
            if (protocolParserData.ElementStack.Count > 0 && protocolParserData.ElementStack.Peek() != screenElement)
            {
                if (screenElement is ScreenField)
                {
                    protocolParserData.CurrentScreen.FlatFieldList.Add(screenElement as ScreenField);
                }

                if (screenElement is ScreenImage)
                {
                    protocolParserData.CurrentScreen.FlatImageList.Add(screenElement as ScreenImage);
                }

                // Elements placed directly inside a frame move one row up.
                if (protocolParserData.ElementStack.Peek() is ScreenFrame)
                    screenElement.Position.Row -= 1;

                // The current pointers are updated here, so the newest container, matrix, screen
                // or canvas becomes the target of later sub-requests.
                if (screenElement is ScreenContainer)
                    protocolParserData.CurrentContainer = screenElement as ScreenContainer;

                if (screenElement is ScreenMatrix)
                    protocolParserData.CurrentMatrix = screenElement as ScreenMatrix;

                if (screenElement is ScreenStructure)
                    protocolParserData.CurrentScreen = screenElement as ScreenStructure;

                if (screenElement is ScreenCanvas)
                    protocolParserData.CurrentCanvas = screenElement as ScreenCanvas;

                protocolParserData.ElementStack.Peek().Elements.Add(screenElement);
            }
            protocolParserData.ElementStack.Push(screenElement);
        }

        /// <summary>
        /// Makes screenElement the top of the stack by rebuilding the whole stack as the path from
        /// CurrentScreen down to it; the element must be reachable from CurrentScreen.
        /// </summary>
        private static void RebuildTreeIfNeeded(ProtocolParserData protocolParserData, ScreenElement screenElement)
        {
            if (protocolParserData.ElementStack.Peek() != screenElement)
            {
                Stack<ScreenElement> pathToElement = BuildTreeToElement(screenElement, protocolParserData.CurrentScreen);
                // BuildTreeToElement returns the path with the screen on top. The Stack
                // constructor pushes items in enumeration order, top first, which reverses the
                // path so the screen is at the bottom and the element on top.
                protocolParserData.ElementStack = new Stack<ScreenElement>(pathToElement);
            }
        }

        /// <summary>
        /// Depth-first search over Elements. It returns a stack with the found element at the
        /// bottom and each ancestor pushed on the way back, or null when the element is not in this
        /// subtree; the first match in child order wins.
        /// </summary>
        private static Stack<ScreenElement> BuildTreeToElement(ScreenElement elementToFind,
                        ScreenElement element)
        {
            if (elementToFind == element)
            {
                Stack<ScreenElement> output = new Stack<ScreenElement>();
                output.Push(element);
                return output;
            }
            else
            {
                foreach (ScreenElement childElement in element.Elements)
                {
                    Stack<ScreenElement> output = BuildTreeToElement(elementToFind, childElement);
                    if (output != null)
                    {
                        output.Push(element);
                        return output;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Finds the first open screen with the given program, mask and start time stamp, cuts
        /// Screens so it is the last entry, and passes it to AddTreeElement with replace so
        /// following elements attach to it. When no screen matches, it returns null and changes
        /// nothing.
        /// </summary>
        private static ScreenStructure SetCurrentScreenAndRemoveOthers(SessionData sessionData, ProtocolParserData protocolParserData, string programName, string maskName, string startTimeStamp)
        {
            var currentScreen = sessionData.Screens.FirstOrDefault(x => x.ProgramName == programName && x.MaskName == maskName && x.StartTimeStamp == startTimeStamp);
            if (currentScreen != null)
            {
                // With screens A, B, C and D and a match on B, Take(2) keeps A and B.
                sessionData.Screens = sessionData.Screens.Take(sessionData.Screens.IndexOf(currentScreen) + 1).ToList();
                AddTreeElement(protocolParserData, currentScreen, true);
            }

            return currentScreen;
        }

        /// <summary>
        /// Forwards one key and value to the configuration object; CCG uses it for global,
        /// workstation and mask levels alike.
        /// </summary>
        private static void SetConfig(string key, string val, ConfigBase configObj)
        {
            configObj.SetValue(key, val);
        }

        #endregion

        #region "Ducp logic"

        /// <summary>
        /// Turns a position string into an absolute one. Top- and right-attached positions are
        /// returned as their start. Any other attachment resolves the reference field's end
        /// position, sets width 2 for left attachments or height 2 for bottom attachments, and
        /// returns the resulting end.
        /// </summary>
        public static string ResolvePosition(string pos, ScreenStructure screenStructure)
        {
            Position position = new Position(pos);

            if (position.FieldAttachmentBehaviour != FieldAttachmentBehaviour.AttachTop
                && position.FieldAttachmentBehaviour != FieldAttachmentBehaviour.AttachRight)
            {
                var sf = screenStructure.Elements.FindScreenField(x => x.Name == position.ReferenzFeld);
                // The reference field's end position is resolved the same way, so chains of
                // attached fields are followed until a top- or right-attached one is reached; the
                // reference field must exist on the screen.
                Position returnPos = new Position(ResolvePosition(sf.Position.PositionEnd, screenStructure));

                switch (position.FieldAttachmentBehaviour)
                {
                    case FieldAttachmentBehaviour.AttachLeft:
                    case FieldAttachmentBehaviour.AttachLeftAndStay:
                        returnPos.Width = 2;
                        break;
                    case FieldAttachmentBehaviour.AttachBottom:
                    case FieldAttachmentBehaviour.AttachBottomAndStay:
                        returnPos.Height = 2;
                        break;
                }

                return returnPos.PositionEnd;
            }
            else
                return position.PositionStart;
        }

        #endregion
    }
}
