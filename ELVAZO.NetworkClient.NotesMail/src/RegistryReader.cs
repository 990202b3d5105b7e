/*
 * Returns the Notes install path from HKLM SOFTWARE\Lotus\Notes, or an empty string when it cannot
 * be read.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace ELVAZO.NetworkClient.NotesMail
{
    /// <summary>
    /// liest den Installationspfad von Lotus Notes aus der Registry
    /// </summary>

    static class RegistryReader
    {
        public static string ReadRegistry()
        {
            RegistryKey oKey = null;
            string Notespfad = "";


            Application.DoEvents();
            try
            {
                oKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Lotus\\Notes");
                // When the key is missing, the method returns an empty string without any message.
                if (oKey != null)
                {
                    // When the path value is missing, GetValue returns null and ToString throws,
                    // which shows the not-installed message.
                    Notespfad = oKey.GetValue("path").ToString();
                }
            }
            catch
            {
                MessageBox.Show(null, "Lotus Notes ist nicht installiert", "Lotus Notes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return "";
            }
            finally
            {
                if (oKey != null) oKey.Close();
            }

            return Notespfad;
        }
    }
}
