/*
 * Run serves every request from a background thread, demanding Basic authentication when login is
 * set. It then calls the helper's entry point with the document URL, a second argument and a
 * recipient. It returns the caption of the last box it closed and, through dialogs, how often it
 * filled in the login form. The theory checks that the download lands in the temp folder with and
 * without a login before the error box appears, and the fact checks that the name ".." is refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ELVAZO.NetworkClient.NotesMail;
using ELVAZO.NetworkClient.Tests.Client;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Office
{
    // NotesMail.Main läuft im Testprozess gegen einen HttpListener auf 127.0.0.1; ein Timer im selben
    // Thread beantwortet Form1 (hans/geheim) und schließt die MessageBox, deren Titel er sich merkt;
    // Fenster anderer Threads (parallel laufender Tests) lässt er in Ruhe.
    public class NotesMailTests
    {
        private static string Run(bool login, string name, out int dialogs)
        {
            int port = StandInServer.FreePort();
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // Basic authentication sends user:password as Base64 of its ASCII bytes.
            string basic = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("hans:geheim"));
            new Thread(() =>
            {
                try
                {
                    // The loop only ends when http.Close in Run's finally makes GetContext throw;
                    // the catch swallows that and the thread ends.
                    while (true)
                    {
                        HttpListenerContext c = http.GetContext();
                        // A request without matching credentials gets 401 and a challenge; the
                        // retry with credentials from Form1 gets the body.
                        if (login && c.Request.Headers["Authorization"] != basic)
                        {
                            c.Response.StatusCode = 401;
                            c.Response.AddHeader("WWW-Authenticate", "Basic realm=\"elvazo\"");
                        }
                        else
                        {
                            // 8 is the length of "Dokument".
                            c.Response.OutputStream.Write(Encoding.ASCII.GetBytes("Dokument"), 0, 8);
                        }
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();

            string caption = null;
            int shown = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // InvokeRequired is true for forms owned by other threads, so only this thread's
                // windows are touched.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.InvokeRequired).ToList())
                {
                    Form1 login1 = f as Form1;
                    if (login1 != null)
                    {
                        // The count of login forms shown: 1 when a login is required, 0 otherwise.
                        shown++;
                        login1.tbBenutzer.Text = "hans";
                        login1.tbPasswort.Text = "geheim";
                        login1.AcceptButton.PerformClick();
                    }
                    else
                    {
                        caption = f.Text;
                        f.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                // The entry point runs on this thread with the string array as its single
                // argument. Its modal dialogs pump this thread's messages, which lets the timer
                // fire.
                typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "http://127.0.0.1:" + port + "/doc/" + name, "x", "empf@elvazo" } });
            }
            finally
            {
                timer.Dispose();
                http.Close();
            }
            dialogs = shown;
            return caption;
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public void DownloadsIntoTempThenNotesIsMissing(bool login, int expectedDialogs)
        {
            string name = Guid.NewGuid().ToString("N") + ".pdf", target = Path.Combine(Path.GetTempPath(), name);
            try
            {
                int dialogs;
                Assert.Equal("Fehler", Run(login, name, out dialogs));
                Assert.Equal(expectedDialogs, dialogs);
                // The file is saved under its URL name in the temp folder, with the body the
                // server sent.
                Assert.Equal("Dokument", File.ReadAllText(target));
            }
            finally
            {
                File.Delete(target);
            }
        }

        [Fact]
        public void NameLeavingTempIsRefused()
        {
            int dialogs;
            // ".." would leave the temp folder; the box captioned "Download" is expected instead
            // of "Fehler".
            Assert.Equal("Download", Run(false, "..", out dialogs));
        }
    }
}
