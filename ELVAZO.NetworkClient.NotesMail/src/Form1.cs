/*
 * Collects the user name and password used to retry a download that the server refused. Program
 * reads tbBenutzer and tbPasswort after ShowDialog, and both OK and Enter in the password box hide
 * the dialog.
 */
using System;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.NotesMail
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        private void tbPasswort_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                btOK_Click(sender, e);
            }
        }
    }
}
