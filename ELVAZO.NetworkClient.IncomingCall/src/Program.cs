/*
 * Takes a telephone number from the raw command line and reduces it to seven digits. It writes
 * that number into a fixed-layout text file in the temp folder and starts that file as a process.
 * If the number is rejected, a warning box shows the cleaned input instead.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace ELVAZO.NetworkClient.IncomingCall {

    class Program {

        static void Main(string[] args) {

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string cmd = Environment.CommandLine;
            // Cutting at the executable's friendly name plus one quote leaves only the arguments;
            // if the name is missing or at index zero, the whole command line is kept.
            int indexExe = cmd.IndexOf(AppDomain.CurrentDomain.FriendlyName);
            if (indexExe > 0){
                cmd = cmd.Substring(indexExe + AppDomain.CurrentDomain.FriendlyName.Length).TrimStart('"');
            }

            string telephoneNumber = "";
            //Remove spaces
            cmd = cmd.Replace(" ", "");

            // Example: "044 123 4567" becomes "0441234567", whose ten digits start with 0, so
            // Substring(3) yields "1234567".
            if (cmd.Length == 7){
                telephoneNumber = cmd;
            } else if (cmd.Length == 10 && cmd[0] == '0'){
                //Remove area code (10 numbers)
                telephoneNumber = cmd.Substring(3);
            }

            if (!string.IsNullOrEmpty(telephoneNumber)){
                string fileName = Path.Combine(Path.GetTempPath(), "call-in.elvazoPgm");
                // The number is padded to 28 characters, which keeps the trailing dash at a fixed
                // position.
                File.WriteAllText(fileName, "PGAAGCTELQ-300-" + telephoneNumber.PadRight(28, ' ') + "-");
                Process.Start(new ProcessStartInfo(fileName));
            } else {
                MessageBox.Show("Es wurde keine gültige Telefonnummer empfangen. Telefonnummern müssen entweder 7-stellig (ohne Vorwahl) oder 10-stellig (mit 3-stelliger Vorwahl) übergeben werden. Leerzeichen sind nicht relevant und werden ignoriert." + Environment.NewLine + "Die Telefonnummer lautet: " + cmd, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
