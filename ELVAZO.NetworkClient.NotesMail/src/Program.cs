using System;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.IO;

namespace ELVAZO.NetworkClient.NotesMail
{
    class Program
    {
        #region Methoden

        /// <summary>
        /// args[0] is the document address; the recipient comes from args[2] only when at least
        /// three arguments are given, otherwise SendTo stays empty.
        /// </summary>
        static void Main(string[] args)
        {
            #region Deklaration
            Type LotusNotesSObj;
            string Empfaenger = "";
            string Dokument = "";
            string TempDokumentZiel = "";
            object NotesSession = null;
            object NotesDatabaseUser = null;
            object NotesViewAdressbuch = null;
            object NotesDocumentNachricht = null;
            object objResult = null;
            // Both arrays are filled inside the address-book loop and read again when the link is
            // built, so they hold the values from the last public address book that matched.
            Array aMailServer = null;
            Array aMailFile = null;
            string Notespfad;
            string LotusNotesUser = "";
            string NotesURL = "";
            // Reused as the argument list for every InvokeMember call and reallocated whenever the
            // number of arguments changes.
            object[] objKeyArray = new object[1];
            #endregion

            if (args.Length < 1)
            {
                MessageBox.Show(null, "Dieses Programm kann nicht direkt gestartet werden", "Programmstart", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                Dokument = args[0];
                if (args.Length > 2)
                {
                    Empfaenger = args[2];
                }

                // ReadRegistry shows its own message when the read fails and then returns an empty
                // string; the download and memo still run, but the client is not started at the
                // end.
                Notespfad = RegistryReader.ReadRegistry();

                #region PFadangaben
                string sTemp = Path.GetTempPath();
                TempDokumentZiel = sTemp + Dokument.Substring(Dokument.LastIndexOf("/") + 1);
                WebClient wcDownload = new WebClient();

                // One dialog instance serves every retry, so its fields keep what was typed on the
                // previous attempt.
                Form1 f = new Form1();
                while (true)
                {
                    try
                    {
                        // Only probes whether the server accepts the current credentials; the file
                        // itself is fetched by DownloadFile below.
                        wcDownload.OpenRead(Dokument).Close();
                    }
                    catch (Exception exp)
                    {
                        // A 401 is recognised from the exception message text; any other error, or
                        // cancelling the dialog, leaves the loop, and DownloadFile then tries
                        // anyway and reports any failure.
                        if (exp.Message.Contains("(401)"))
                        {
                            if (f.ShowDialog() == DialogResult.OK)
                            {
                                wcDownload.Credentials = new NetworkCredential(f.tbBenutzer.Text, f.tbPasswort.Text);
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                        // Retries with the new credentials; there is no limit on attempts, so the
                        // loop ends only on success, cancel or a non-401 error.
                        continue;
                    }
                    break;
                }

                try
                {
                    // Both paths are normalised with GetFullPath, and the target's directory must
                    // be TEMP itself. A name such as ..\x.pdf taken from the address resolves to
                    // TEMP's parent and is refused through the same catch as a failed download.
                    if (!String.Equals(Path.GetDirectoryName(Path.GetFullPath(TempDokumentZiel)), Path.GetDirectoryName(Path.GetFullPath(sTemp + "\\_")), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Ungültiger Dateiname");
                    }
                    wcDownload.DownloadFile(Dokument, TempDokumentZiel);
                }
                catch
                {
                    MessageBox.Show(null, "Das Dokument konnte nicht vom Webserver geholt werden.", "Download", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                #endregion

                // Handles pending window messages before the blocking COM calls begin.
                Application.DoEvents();

                try
                {
                    #region Verbindung erstellen
                    // Every later member is reached through InvokeMember on this one Type, even
                    // for address books, views and documents. This works because each target is a
                    // late-bound COM object that resolves the member by name.
                    LotusNotesSObj = Type.GetTypeFromProgID("lotus.Notessession");
                    NotesSession = Activator.CreateInstance(LotusNotesSObj);
                    // Initialize is called with no arguments, so no password is passed;
                    // CommonUserName then serves as the lookup key in the address book.
                    objResult = LotusNotesSObj.InvokeMember("Initialize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, NotesSession, null);
                    LotusNotesUser = (string)LotusNotesSObj.InvokeMember("CommonUserName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, NotesSession, null);
                    #endregion

                    #region Adressbücher

                    Array AddressBooks = (Array)LotusNotesSObj.InvokeMember("AddressBooks", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, NotesSession, null);

                    // Only public address books are searched; the others are skipped without being
                    // opened.
                    foreach (object AddressBook in AddressBooks)
                    {
                        #region Benutzeradresse suchen
                        objResult = LotusNotesSObj.InvokeMember("IsPublicAddressBook", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, AddressBook, null);
                        if ((bool)objResult)
                        {
                            objResult = LotusNotesSObj.InvokeMember("IsOpen", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, AddressBook, null);
                            if (!(bool)objResult)
                            {
                                objResult = LotusNotesSObj.InvokeMember("Open", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, AddressBook, null);
                            }
                            // The view is looked up by name, and GetDocumentByKey with true asks
                            // for an exact match on CommonUserName.
                            objKeyArray = new object[1] { "$NamesFieldLookup" };
                            NotesViewAdressbuch = LotusNotesSObj.InvokeMember("GetView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, AddressBook, objKeyArray);
                            objKeyArray = new object[2];
                            objKeyArray[0] = LotusNotesUser;
                            objKeyArray[1] = true;
                            objResult = LotusNotesSObj.InvokeMember("GetDocumentByKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, NotesViewAdressbuch, objKeyArray);

                            #endregion
                            #region Notes Datenbank suchen

                            // The first public address book without the user ends the whole run,
                            // even when a later one would contain the user.
                            if (objResult == null)
                            {
                                MessageBox.Show(null, "Der Benutzer " + LotusNotesUser + " konnte im Lotus Notes Adressbuch nicht gefunden werden", "Lotus Notes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                return;
                            }
                            else
                            {
                                objKeyArray = new object[1];
                                objKeyArray[0] = "MailServer";
                                aMailServer = (Array)LotusNotesSObj.InvokeMember("GetItemValue", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, objResult, objKeyArray);

                                objKeyArray[0] = "MailFile";                                
                                aMailFile = (Array)LotusNotesSObj.InvokeMember("GetItemValue", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, objResult, objKeyArray);
                                objKeyArray = new object[3];
                                // Only the first value of each item is used; an empty server name
                                // is carried through to the local form of the link below.
                                objKeyArray[0] = aMailServer.GetValue(0).ToString();
                                objKeyArray[1] = aMailFile.GetValue(0).ToString();
                                objKeyArray[2] = false;
                                NotesDatabaseUser = LotusNotesSObj.InvokeMember("GetDatabase", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, NotesSession, objKeyArray);
                            }

                            #endregion
                        }
                    }

                    #endregion

                    #region Nachricht erstellen

                    // When no public address book was found, NotesDatabaseUser is still null, so
                    // this call throws and the outer catch reports the error.
                    objResult = LotusNotesSObj.InvokeMember("IsOpen", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, NotesDatabaseUser, null);
                    if (!(bool)objResult) LotusNotesSObj.InvokeMember("Open", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, NotesDatabaseUser, null);
                    NotesDocumentNachricht = LotusNotesSObj.InvokeMember("CreateDocument", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, NotesDatabaseUser, null);

                    objKeyArray = new object[2];
                    objKeyArray[0] = "Form";
                    objKeyArray[1] = "Memo";
                    objResult = LotusNotesSObj.InvokeMember("ReplaceItemValue", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, NotesDocumentNachricht, objKeyArray);
                    objKeyArray[0] = "SendTo";
                    // The recipient is stored as a single string; an empty Empfaenger gives a memo
                    // without a recipient.
                    objKeyArray[1] = Empfaenger;
                    objResult = LotusNotesSObj.InvokeMember("ReplaceItemValue", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, NotesDocumentNachricht, objKeyArray);
                    objKeyArray = new object[1];
                    objKeyArray[0] = "Body";
                    // The returned Body item is kept in objResult so that the next call embeds the
                    // file into it, not into the document itself.
                    objResult = LotusNotesSObj.InvokeMember("CreateRichTextItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, NotesDocumentNachricht, objKeyArray);
                    objKeyArray = new object[4];
                    objKeyArray[0] = 1454;
                    objKeyArray[1] = "";
                    objKeyArray[2] = TempDokumentZiel;
                    objKeyArray[3] = "Anhang";
                    // Attaches the downloaded TEMP file under the label Anhang.
                    objResult = LotusNotesSObj.InvokeMember("EmbedObject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, objResult, objKeyArray);
                    objKeyArray = new object[3];
                    objKeyArray[0] = true;
                    objKeyArray[1] = false;
                    objKeyArray[2] = true;
                    // Saving before the link is built makes the link refer to a stored document
                    // that the client can open.
                    objResult = LotusNotesSObj.InvokeMember("Save", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, NotesDocumentNachricht, objKeyArray);

                    #endregion

                    #region Link erzeugen

                    string UNID = (string)LotusNotesSObj.InvokeMember("UniversalID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, NotesDocumentNachricht, null);
                    String sPfad = aMailFile.GetValue(0).ToString().Replace("\\", "/");
                    if (!sPfad.EndsWith(".nsf")) sPfad += ".nsf";
                    if (aMailServer.GetValue(0).ToString() != "")
                    {
                        // The host is the text between CN= and the next slash. For CN=srv01/O=Org,
                        // iPos1 = 3, the slash is at 8, so iPos2 = 5 and the host is srv01. A name
                        // with no slash after that point makes the length negative, Substring
                        // throws, and the outer catch reports the error.
                        int iPos1 = (aMailServer.GetValue(0).ToString().IndexOf("CN=") + 3);
                        int iPos2 = (aMailServer.GetValue(0).ToString().IndexOf("/", iPos1) - iPos1);
                        NotesURL = "Notes://" + aMailServer.GetValue(0).ToString().Substring(iPos1, iPos2) + "/" + sPfad + "/0/" + UNID;
                    }
                    else
                    {
                        NotesURL = "Notes:///" + sPfad + "/0/" + UNID;
                    }

                    #endregion

                    #region Notes-Nachricht versenden

                    // Without an install path the memo stays saved in the mail database but no
                    // client window opens.
                    if (Notespfad != "")
                    {
                        Application.DoEvents();
                        // The registry path is joined with no separator, so it has to end in a
                        // backslash for the executable to be found.
                        Notespfad += "notes.exe";
                        // The Notes link is the only argument, so the client opens the saved memo
                        // directly.
                        Process.Start(Notespfad, NotesURL);
                    }
                    #endregion

                }
                catch
                {
                    // Catches any COM, cast or string failure after the download.
                    MessageBox.Show(null, "Das Email konnte nicht erstellt werden ", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        #endregion

    }
}
