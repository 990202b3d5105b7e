using System.Windows.Forms;

namespace ELVAZO.NetworkClient.Debug
{
    /// <summary>
    /// Label ohne eigenen Hintergrund (WS_EX_TRANSPARENT).
    /// </summary>
    internal class TransparentLabel : Label
    {
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20;
                return cp;
            }
        }
    }
}
