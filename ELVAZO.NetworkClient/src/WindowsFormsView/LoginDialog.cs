/*
 * Builds a two-column login form with labels on the left. Picking a stored configuration or a
 * running session fills the fields. Closing with OK writes server, port, library, user and
 * password into the given SessionData, reusing a matching stored configuration or creating a new
 * one that is not added to the stored list here.
 */
namespace ELVAZO.NetworkClient.WindowsFormsView
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using ELVAZO.NetworkClient.Model;

    /// <summary>
    /// Anmeldung: Server, Port, Bibliothek, Benutzer und Passwort; die Serverkonfiguration wird aus den gespeicherten gewählt oder neu angelegt.
    /// </summary>
    internal class LoginDialog : Form
    {
        /// <summary>
        /// Item 0 is a placeholder string and the rest are ConfigClient objects, so selecting the
        /// placeholder passes null to Fill and leaves the fields unchanged.
        /// </summary>
        private readonly ComboBox configurations = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly ComboBox sessions = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly TextBox server = new TextBox { Width = 260 };
        /// <summary>
        /// Limited to 0..65535; Fill clamps stored ports into that range because NumericUpDown
        /// rejects values outside it.
        /// </summary>
        private readonly NumericUpDown port = new NumericUpDown { Maximum = 65535, Width = 100 };
        private readonly TextBox library = new TextBox { Width = 260, CharacterCasing = CharacterCasing.Upper };
        private readonly TextBox user = new TextBox { Width = 260 };
        private readonly TextBox password = new TextBox { Width = 260, UseSystemPasswordChar = true };
        private readonly LoginInformation loginInformation;
        private readonly SessionData sessionData;

        public LoginDialog(LoginInformation loginInformation, SessionData sessionData)
        {
            this.loginInformation = loginInformation;
            this.sessionData = sessionData;
            Text = "ELVAZO Network Client - Anmeldung";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
            var ok = new Button { Text = "Anmelden", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            foreach (var row in new[] { Tuple.Create("Konfiguration", (Control)configurations), Tuple.Create("Aktive Sitzung", (Control)sessions), Tuple.Create("Server", (Control)server), Tuple.Create("Port", (Control)port), Tuple.Create("Bibliothek", (Control)library), Tuple.Create("Benutzer", (Control)user), Tuple.Create("Passwort", (Control)password), Tuple.Create("", (Control)buttons) })
            {
                layout.Controls.Add(new Label { Text = row.Item1, AutoSize = true, Anchor = AnchorStyles.Left });
                layout.Controls.Add(row.Item2);
            }

            Controls.Add(layout);
            // Enter presses the login button and Escape the cancel button; both close the dialog
            // with their DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;

            configurations.Items.Add("(neue Konfiguration)");
            configurations.Items.AddRange(loginInformation.Configurations.ToArray());
            configurations.SelectedIndexChanged += (s, e) => Fill(configurations.SelectedItem as ConfigClient);
            // Anmeldung einer laufenden Sitzung (Sessionmanager) übernehmen
            sessions.Items.AddRange(loginInformation.ActiveSessions.ToArray());
            // Picking a running session copies its configuration first, then its user and
            // password, which overwrite the last user that Fill put in.
            sessions.SelectedIndexChanged += (s, e) => { var active = (SessionInfo)sessions.SelectedItem; Fill(active.ConfigClient); user.Text = active.LoginUserId; password.Text = active.LoginPassword; };
            // The session's own configuration wins over the last used one; if both are null, no
            // field is filled.
            var current = sessionData.ConfigClient ?? loginInformation.LastUsedConfiguration;
            // Setting SelectedItem raises SelectedIndexChanged, which fills the fields.
            // Fill(current) below also covers a configuration not in the list: the placeholder is
            // selected, and the event then fills nothing.
            configurations.SelectedItem = loginInformation.Configurations.Contains(current) ? (object)current : configurations.Items[0];
            Fill(current);
            // A user already known to the session overrides the configuration's last user; focus
            // then goes to the password field.
            if (sessionData.LoginUserId != null) user.Text = sessionData.LoginUserId;
            ActiveControl = user.Text.Length == 0 ? user : password;
            FormClosing += LoginDialog_FormClosing;
        }

        private void Fill(ConfigClient config)
        {
            if (config == null) return;
            server.Text = config.ServerAddress;
            // Example: a stored port of 70000 shows as 65535, and -1 as 0.
            port.Value = Math.Min(Math.Max(config.Port, 0), 65535);
            library.Text = config.Library;
            user.Text = config.LastUserId;
        }

        private void LoginDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the OK result writes back; closing any other way leaves sessionData as it was.
            if (DialogResult != DialogResult.OK) return;
            // Gespeicherte Konfiguration mit denselben Angaben verwenden, sonst eine neue anlegen
            var config = loginInformation.Configurations.FirstOrDefault(x => string.Equals(x.ServerAddress, server.Text.Trim(), StringComparison.OrdinalIgnoreCase) && x.Port == (int)port.Value && x.Library == library.Text.Trim().ToUpper())
                ?? new ConfigClient { ServerAddress = server.Text.Trim(), Port = (int)port.Value, Library = library.Text.Trim() };
            // Matching compares the server trimmed and case-insensitively, the port exactly, and
            // the library against the upper-cased entry. A new configuration joins the stored list
            // only after the server accepts the logon.
            sessionData.ConfigClient = config;
            sessionData.LoginUserId = user.Text.Trim();
            // The password is taken exactly as typed, unlike the trimmed user id.
            sessionData.LoginPassword = password.Text;
        }
    }
}
