using System.Drawing;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.Debug
{
    /// <summary>
    /// Fortschritt, während die fehlerhaften Logs übermittelt werden.
    /// </summary>
    internal class UploadForm : Form
    {
        public ProgressBar progressBar1 = new ProgressBar();

        public UploadForm()
        {
            Label label = new Label { Text = "Die fehlerhaften Logs werden übermittelt...", Location = new Point(12, 12), AutoSize = true };
            progressBar1.Location = new Point(12, 36);
            progressBar1.Size = new Size(360, 23);
            Controls.Add(label);
            Controls.Add(progressBar1);
            ClientSize = new Size(384, 71);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Logs übermitteln";
        }
    }
}
