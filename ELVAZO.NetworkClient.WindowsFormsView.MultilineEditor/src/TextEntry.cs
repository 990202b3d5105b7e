using System.Windows.Forms;

namespace ELVAZO.NetworkClient.WindowsFormsView.MultilineEditor
{
    public class TextEntry : TextBox
    {
        private const int WM_CONTEXTMENU = 0x7B;

        // true: weder das eigene noch das System-Kontextmenü anzeigen
        public bool SuppressContextMenu { get; set; }

        protected override void WndProc(ref Message m)
        {
            if (SuppressContextMenu && m.Msg == WM_CONTEXTMENU)
            {
                return;
            }
            base.WndProc(ref m);
        }
    }
}
