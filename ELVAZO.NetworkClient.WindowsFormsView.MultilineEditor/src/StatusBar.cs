using System;
using System.Drawing;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.WindowsFormsView.MultilineEditor
{
    // Statuszeile des Editors; die Ereignisse kommen mit dem geklickten ToolStripButton als sender
    public class StatusBar : StatusStrip
    {
        public event EventHandler<EventArgs> WordWrapCheckedChanged;
        public event EventHandler<EventArgs> InsertClipboardClicked;
        public event EventHandler<EventArgs> OpenTemplateClicked;
        public event EventHandler<EventArgs> SaveTemplateClicked;
        public event EventHandler<EventArgs> HelplineShiftLeft;
        public event EventHandler<EventArgs> HelplineShiftRight;
        public event EventHandler<EventArgs> HelplineCheckedChanged;

        private readonly ToolStripStatusLabel lbPosition = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripStatusLabel lbMode = new ToolStripStatusLabel();
        private readonly ToolStripButton btWordWrap = new ToolStripButton("Umbruch") { CheckOnClick = true };
        private readonly ToolStripButton btInsertClipboard = new ToolStripButton("Einfügen");
        private readonly ToolStripButton btOpenTemplate = new ToolStripButton("Vorlage laden");
        private readonly ToolStripButton btSaveTemplate = new ToolStripButton("Vorlage speichern");
        private readonly ToolStripButton btHelplineLeft = new ToolStripButton("<") { Enabled = false };
        private readonly ToolStripButton btHelpline = new ToolStripButton("Hilfslinie") { CheckOnClick = true };
        private readonly ToolStripButton btHelplineRight = new ToolStripButton(">") { Enabled = false };

        private int caretX = 1;
        private int caretY = 1;
        private bool insertMode = true;
        private Icon wordWrapEnabledIcon;
        private Icon wordWrapDisabledIcon;

        public StatusBar()
        {
            Dock = DockStyle.None;
            SizingGrip = false;
            Items.AddRange(new ToolStripItem[] { lbPosition, lbMode, btWordWrap, btInsertClipboard, btOpenTemplate, btSaveTemplate, btHelplineLeft, btHelpline, btHelplineRight });
            // Click kommt nach dem Umschalten von Checked, und nur bei Benutzeraktion
            btWordWrap.Click += (s, e) => { SetWordWrapImage(); WordWrapCheckedChanged?.Invoke(s, e); };
            btInsertClipboard.Click += (s, e) => InsertClipboardClicked?.Invoke(s, e);
            btOpenTemplate.Click += (s, e) => OpenTemplateClicked?.Invoke(s, e);
            btSaveTemplate.Click += (s, e) => SaveTemplateClicked?.Invoke(s, e);
            btHelplineLeft.Click += (s, e) => HelplineShiftLeft?.Invoke(s, e);
            btHelplineRight.Click += (s, e) => HelplineShiftRight?.Invoke(s, e);
            btHelpline.Click += (s, e) => { SetHelplineButtons(); HelplineCheckedChanged?.Invoke(s, e); };
            UpdateText();
        }

        public int CaretX
        {
            get { return caretX; }
            set { caretX = value; UpdateText(); }
        }

        public int CaretY
        {
            get { return caretY; }
            set { caretY = value; UpdateText(); }
        }

        public bool InsertMode
        {
            get { return insertMode; }
            set { insertMode = value; UpdateText(); }
        }

        public bool WordWrap
        {
            get { return btWordWrap.Checked; }
            set { btWordWrap.Checked = value; SetWordWrapImage(); }
        }

        public bool WordWrapButtonEnabled
        {
            get { return btWordWrap.Enabled; }
            set { btWordWrap.Enabled = value; }
        }

        public bool ShowHelpLine
        {
            get { return btHelpline.Checked; }
            set { btHelpline.Checked = value; SetHelplineButtons(); }
        }

        public Icon WordWrapEnabledIcon
        {
            get { return wordWrapEnabledIcon; }
            set { wordWrapEnabledIcon = value; SetWordWrapImage(); }
        }

        public Icon WordWrapDisabledIcon
        {
            get { return wordWrapDisabledIcon; }
            set { wordWrapDisabledIcon = value; SetWordWrapImage(); }
        }

        public Icon TemplateOpenIcon { get { return GetIcon(btOpenTemplate); } set { SetIcon(btOpenTemplate, value); } }
        public Icon TemplateSaveIcon { get { return GetIcon(btSaveTemplate); } set { SetIcon(btSaveTemplate, value); } }
        public Icon InsertClipboardIcon { get { return GetIcon(btInsertClipboard); } set { SetIcon(btInsertClipboard, value); } }
        public Icon HelplineShiftLeftIcon { get { return GetIcon(btHelplineLeft); } set { SetIcon(btHelplineLeft, value); } }
        public Icon HelplineShiftRightIcon { get { return GetIcon(btHelplineRight); } set { SetIcon(btHelplineRight, value); } }
        public Icon HelplineShowIcon { get { return GetIcon(btHelpline); } set { SetIcon(btHelpline, value); } }

        private void UpdateText()
        {
            lbPosition.Text = String.Format("Zeile {0}, Spalte {1}", caretY, caretX);
            lbMode.Text = insertMode ? "EINFG" : "ÜBERSCHR";
        }

        private void SetHelplineButtons()
        {
            btHelplineLeft.Enabled = btHelpline.Checked;
            btHelplineRight.Enabled = btHelpline.Checked;
        }

        private void SetWordWrapImage()
        {
            SetIcon(btWordWrap, btWordWrap.Checked ? wordWrapEnabledIcon : wordWrapDisabledIcon);
        }

        // Mit Icon nur das Bild zeigen, der Text bleibt als Tooltip
        private static void SetIcon(ToolStripButton button, Icon icon)
        {
            button.Tag = icon;
            button.Image = icon == null ? null : icon.ToBitmap();
            button.DisplayStyle = icon == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.Image;
        }

        private static Icon GetIcon(ToolStripButton button)
        {
            return button.Tag as Icon;
        }
    }
}
