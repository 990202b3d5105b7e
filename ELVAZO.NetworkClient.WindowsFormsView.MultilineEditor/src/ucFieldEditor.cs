using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace ELVAZO.NetworkClient.WindowsFormsView.MultilineEditor
{
    public partial class ucFieldEditor : UserControl
    {
        private const uint EM_FMTLINES = 200;
        private const uint WM_SETREDRAW = 11;
        private const uint EM_LINESCROLL = 182;
        private const uint EM_GETFIRSTVISIBLELINE = 206;
        private const Int32 EM_LINEFROMCHAR = 201;
        private const Int32 EM_LINEINDEX = 187;
        private TextEntry tbTextbox;
        private System.Windows.Forms.Timer tiUpdatePosition;

        private StatusBar sbStatus;
        private TopRuler trTopRuler;

        [DllImport("user32.dll")]
        private static extern bool CreateCaret(IntPtr hWnd, IntPtr hBitmap, int nWidth, int nHeight);
        [DllImport("user32.dll")]
        private static extern bool ShowCaret(IntPtr hWnd);
        [DllImport("User32.dll")]
        private static extern bool DestroyCaret();
        [DllImport("user32.dll")]
        private static extern Int32 SendMessage(IntPtr hWnd, UInt32 Msg, Int32 wParam, Int32 lParam);
        [DllImport("user32.dll")]
        private static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);
        [DllImport("user32.dll")]
        private static extern int GetScrollPos(IntPtr hWnd, int nBar);

        private bool insertMode = true;
        private int oldSelection = -1;
        private int oldFirstVisibleRow = -1;

        private int numberOfChars = 70;
        private int numberOfLines = 99;
        private bool enabled = true;
        private string toolTipText = "";
        private bool[] invalidCharMask;

        private bool leftRulerVisible = false;
        private bool preventFontChange = false;
        private string lastUsedTemplateFile;
        private int visibleLinesCount = 0;
        private string fileName = String.Empty;

        private bool fireTextChangedEvent = true;

        private bool helpLineDragging = false;
        private int helplinePosition = 0;
        private Label lbHelpLine;
        private char invalidCharChar = ' ';

        public ucFieldEditor()
        {
            this.InitializeComponent();

            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            this.Resize += new EventHandler(ucFieldEditor_Resize);
            sbStatus.Font = this.Font;
            sbStatus.WordWrapCheckedChanged += new EventHandler<EventArgs>(sbStatus_WordWrapCheckedChanged);
            sbStatus.InsertClipboardClicked += new EventHandler<EventArgs>(sbStatus_InsertClipboardClicked);
            sbStatus.OpenTemplateClicked += new EventHandler<EventArgs>(sbStatus_OpenTemplateClicked);
            sbStatus.SaveTemplateClicked += new EventHandler<EventArgs>(sbStatus_SaveTemplateClicked);
            sbStatus.HelplineShiftLeft += new EventHandler<EventArgs>(sbStatus_HelplineShiftLeft);
            sbStatus.HelplineShiftRight += new EventHandler<EventArgs>(sbStatus_HelplineShiftRight);
            sbStatus.HelplineCheckedChanged += new EventHandler<EventArgs>(sbStatus_HelplineCheckedChanged);

            trTopRuler.MouseDown += new MouseEventHandler(trTopRuler_MouseDown);
            trTopRuler.MouseMove += new MouseEventHandler(trTopRuler_MouseMove);
            trTopRuler.MouseUp += new MouseEventHandler(trTopRuler_MouseUp);

            using (TextBox tb = new TextBox() { UseSystemPasswordChar = true })
                invalidCharChar = tb.PasswordChar;

            SetCaret();
            SetControlPositions();
        }

        private void SetControlPositions()
        {
            this.ClientSize = new Size(CalculateTextboxWidth(numberOfChars), this.ClientSize.Height);

            trTopRuler.Left = 0;
            trTopRuler.Width = ClientSize.Width;

            int helpLinepixels = GetPositionOfCharIndex(HelpLinePosition);

            if (WordWrapEnabled && HelpLineVisible)
            {
                int scrollBarWidth = SystemInformation.VerticalScrollBarWidth;

                tbTextbox.ClientSize = new Size(helpLinepixels + scrollBarWidth, tbTextbox.ClientSize.Height);
            }
            else
            {
                tbTextbox.Width = this.ClientSize.Width;
            }

            if (HelpLineVisible)
            {
                lbHelpLine.Top = tbTextbox.Top;
                lbHelpLine.Left = helpLinepixels;
                lbHelpLine.Height = tbTextbox.Height;
                lbHelpLine.Visible = true;
                lbHelpLine.BringToFront();
            }
            else
            {
                lbHelpLine.Visible = false;
            }

            trTopRuler.Invalidate();
            tbTextbox.Invalidate();
        }

        private int CalculateTextboxWidth(int chars)
        {
            int scrollBarWidth = SystemInformation.VerticalScrollBarWidth;
            int charpos = GetPositionOfCharIndex(chars);
            int fullwidth = 0;
            using (TextBox tb = new TextBox())
            {
                tb.ClientSize = new Size(charpos, 10);
                fullwidth = tb.Width;
            }

            return fullwidth + scrollBarWidth;
        }

        private int GetPositionOfCharIndex(int position)
        {
            string ms = "";
            for (int i = 0; i < position; i++)
                ms += ".";

            return TextRenderer.MeasureText(ms, this.Font).Width;
        }

        private void SetCaret()
        {
            int w = 1;
            if (!insertMode)
            {
                w = TextRenderer.MeasureText("W", this.Font).Width / 2;
            }
            DestroyCaret();
            CreateCaret(tbTextbox.Handle, IntPtr.Zero, w, TextRenderer.MeasureText("W", this.Font).Height);
            ShowCaret(tbTextbox.Handle);
        }

        private Point GetXY()
        {
            int currentPosition = tbTextbox.SelectionStart;

            int lineNumber = SendMessage(tbTextbox.Handle, EM_LINEFROMCHAR, currentPosition, 0);
            int columnNumber = currentPosition - SendMessage(tbTextbox.Handle, EM_LINEINDEX, lineNumber, 0);

            return new Point(columnNumber + 1, lineNumber + 1);
        }

        private void UpdatePosition()
        {
            int currentPosition = tbTextbox.SelectionStart;
            int currentFirstVisibleRow = SendMessage(tbTextbox.Handle, EM_GETFIRSTVISIBLELINE, 0, 0);
            if (oldSelection != currentPosition || oldFirstVisibleRow != currentFirstVisibleRow)
            {
                var pos = GetXY();
                trTopRuler.CaretX = pos.X;
                sbStatus.CaretX = pos.X;
                sbStatus.CaretY = pos.Y;
                oldSelection = currentPosition;
                oldFirstVisibleRow = currentFirstVisibleRow;
            }
        }

        private void ReformatTextbox()
        {
            int selectionStart = tbTextbox.SelectionStart;
            int selectionLength = tbTextbox.SelectionLength;

            SendMessage(tbTextbox.Handle, WM_SETREDRAW, 0, 0);
            int scrollPos = GetScrollPos(tbTextbox.Handle, 1);

            tbTextbox.Text = "x" + tbTextbox.Text;
            tbTextbox.Text = tbTextbox.Text.Substring(1);

            SetScrollPos(tbTextbox.Handle, 1, scrollPos, true);
            SendMessage(tbTextbox.Handle, EM_LINESCROLL, 0, scrollPos);
            SendMessage(tbTextbox.Handle, WM_SETREDRAW, 1, 0);

            tbTextbox.SelectionStart = selectionStart;
            tbTextbox.SelectionLength = selectionLength;

            tbTextbox.ScrollToCaret();
        }

        public string GetLines()
        {
            using (TextBox tb = new TextBox())
            {
                tb.Multiline = true;
                tb.Width = tbTextbox.Width;
                tb.Height = tbTextbox.Height;
                tb.Font = tbTextbox.Font;
                tb.ScrollBars = ScrollBars.Vertical;
                tb.Text = tbTextbox.Text;
                SendMessage(tb.Handle, EM_FMTLINES, 1, 0);
                return tb.Text.Replace("\r", "").Replace("\n", "\r\n");
            }
        }

        public void SetLinesVisible(int visibleLineCount)
        {
            VisibleLinesCount = visibleLineCount - 1;
            this.Height = CalculatedPreferedHeight(VisibleLinesCount);
        }

        public int CalculatedPreferedHeight(int visibleLineCount)
        {
            string ms = "";
            for (int i = 0; i < visibleLineCount + 1; i++)
                ms += ".\n";
            int height = TextRenderer.MeasureText(ms, this.Font).Height;
            return height + trTopRuler.Height + sbStatus.Height;
        }

        public void ApplyWordWrap()
        {
            if (WordWrapEnabled)
            {
                return;
            }
            int cr;
            int lineStart = 1;
            int selectionIndex = tbTextbox.SelectionStart;
            bool exit = false;
            do
            {
                cr = Strings.InStr(lineStart, tbTextbox.Text, "\r", CompareMethod.Binary);
                if (cr == 0)
                {
                    cr = Strings.Len(tbTextbox.Text) + 1;
                    if (tbTextbox.Text.Length - lineStart + 1 <= numberOfChars)
                    {
                        exit = true;
                    }
                }
                if (cr - lineStart > numberOfChars)
                {
                    if (Strings.Mid(tbTextbox.Text, lineStart + numberOfChars + 1, 2) == "\r\n")
                    {
                        tbTextbox.Text = Strings.Left
                        (tbTextbox.Text, lineStart + numberOfChars - 1) + "\r\n" +
                            Strings.Mid(tbTextbox.Text, lineStart + numberOfChars, 1) + Strings.Mid(tbTextbox.Text, cr + 2);
                    }
                    else
                    {
                        tbTextbox.Text = Strings.Left
                        (tbTextbox.Text, lineStart + numberOfChars - 1) + "\r\n" + Strings.Mid(tbTextbox.Text, lineStart + numberOfChars);
                    }
                    if (selectionIndex + 1 >= cr)
                    {
                        selectionIndex = selectionIndex + 2;
                    }
                    tbTextbox.SelectionStart = selectionIndex;
                    lineStart = lineStart + numberOfChars + 2;
                }
                else
                {
                    lineStart = cr + 2;
                }
            } while (!exit);
        }

        private void HandleSpecialChars()
        {
            StringBuilder sb = new StringBuilder(tbTextbox.Text);
            int selectionStart = tbTextbox.SelectionStart;
            int selectionLength = tbTextbox.SelectionLength;

            if (InvalidCharMask != null)
            {
                int lastLinefeedIndex = -1;
                for (var i = 0; i < sb.Length; i++)
                {
                    var curchar = sb[i];
                    if (curchar == '\t')
                    {
                        var numCharsToAdd = 5;
                        if (!WordWrapEnabled)
                        {
                            numCharsToAdd = CalculateCharsToNextTabIndex(i - lastLinefeedIndex - 1);
                        }
                        sb.Remove(i, 1);
                        sb.Insert(i, new string(' ', numCharsToAdd));
                        i += numCharsToAdd - 1;
                        if (i - numCharsToAdd + 1 < selectionStart)
                        {
                            selectionStart += numCharsToAdd - 1;
                        }
                    }
                    else if (curchar == '\n')
                    {
                        lastLinefeedIndex = i;
                    }
                    else if (curchar >= InvalidCharMask.Length || !InvalidCharMask[curchar])
                    {
                        sb[i] = invalidCharChar;
                    }
                }

                tbTextbox.Text = sb.ToString();
                tbTextbox.SelectionStart = selectionStart;
                tbTextbox.SelectionLength = selectionLength;
            }
        }

        private int CalculateCharsToNextTabIndex(int currentIndex)
        {
            var tabWidth = 5;
            var charsToAdd = tabWidth - currentIndex % tabWidth;
            if (0 == charsToAdd)
            {
                charsToAdd = tabWidth;
            }
            return charsToAdd;
        }

        private void SetHelplinePosition(int pos)
        {
            int oldPos = HelpLinePosition;
            if (pos >= numberOfChars)
            {
                HelpLinePosition = numberOfChars;
            }
            else
            {
                HelpLinePosition = Math.Max(pos, 1);
            }
            if (oldPos != HelpLinePosition)
            {
                SetControlPositions();
            }
        }



        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool AutoSize
        {
            get { return base.AutoSize; }
            set { base.AutoSize = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new AutoSizeMode AutoSizeMode
        {
            get { return base.AutoSizeMode; }
            set { base.AutoSizeMode = value; }
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                sbStatus.BackColor = value;
                base.BackColor = value;
            }
        }

        public Font StatusFont
        {
            get { return sbStatus.Font; }
            set { sbStatus.Font = value; }
        }

        public int SelectionStart
        {
            get
            {
                return tbTextbox.SelectionStart;
            }
            set
            {
                tbTextbox.SelectionStart = value;
            }
        }

        public bool CanUndo
        {
            get
            {
                return tbTextbox.CanUndo;
            }
        }

        public void Undo()
        {
            tbTextbox.Undo();
        }

        public void Cut()
        {
            tbTextbox.Cut();
        }

        public void Copy()
        {
            tbTextbox.Copy();
        }

        public void Paste()
        {
            tbTextbox.Paste();
        }

        public void Delete()
        {
            tbTextbox.SelectedText = "";
        }

        public void SelectAll()
        {
            tbTextbox.SelectAll();
        }

        public int SelectionLength
        {
            get { return tbTextbox.SelectionLength; }
        }

        public int TextLength
        {
            get { return tbTextbox.TextLength; }
        }

        public override ContextMenuStrip ContextMenuStrip
        {
            get { return base.ContextMenuStrip; }
            set
            {
                base.ContextMenuStrip = value;
                tbTextbox.ContextMenuStrip = value;
            }
        }

        public int NumberOfChars
        {
            get
            {
                return trTopRuler.NumberOfChars;
            }
            set
            {
                numberOfChars = value;
                trTopRuler.NumberOfChars = value;
                SetControlPositions();
            }
        }

        public int NumberOfLines
        {
            get { return numberOfLines; }
            set { numberOfLines = value; }
        }

        public bool LeftRulerVisible
        {
            get
            {
                return leftRulerVisible;
            }
            set
            {
                leftRulerVisible = value;
                SetControlPositions();
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get
            {
                return GetLines();
            }
            set
            {
                tbTextbox.Text = value;
            }
        }

        public string[] Lines
        {
            get
            {
                return tbTextbox.Lines;
            }
        }

        public string ToolTipText
        {
            get { return toolTipText; }
            set { toolTipText = value; }
        }

        public override bool Focused
        {
            get
            {
                return tbTextbox.Focused;
            }
        }

        public new bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                tbTextbox.ForeColor = enabled ? SystemColors.ControlText : SystemColors.GrayText;
                tbTextbox.SuppressContextMenu = !enabled;
            }
        }

        public bool ReadOnly
        {
            get { return tbTextbox.ReadOnly; }
            set
            {
                tbTextbox.ReadOnly = value;
                sbStatus.Enabled = !value;
                tbTextbox.ForeColor = enabled ? SystemColors.ControlText : SystemColors.GrayText;
                tbTextbox.SuppressContextMenu = !enabled;
            }
        }

        public virtual bool[] InvalidCharMask { get { return invalidCharMask; } set { invalidCharMask = value; } }

        public virtual string LastUsedTemplateFile { get { return lastUsedTemplateFile; } set { lastUsedTemplateFile = value; } }

        public bool WordWrapButtonEnabled
        {
            get { return sbStatus.WordWrapButtonEnabled; }
            set
            {
                if (!value)
                {
                    WordWrapEnabled = false;
                }
                sbStatus.WordWrapButtonEnabled = value;
            }
        }

        public bool WordWrapEnabled
        {
            get { return sbStatus.WordWrap; }
            set
            {
                if (WordWrapButtonEnabled)
                {
                    sbStatus.WordWrap = value;
                    tbTextbox.WordWrap = value;
                }
            }
        }

        public int VisibleLinesCount
        {
            get { return visibleLinesCount; }
            protected set { visibleLinesCount = value; }
        }

        public bool HelpLineVisible
        {
            get { return sbStatus.ShowHelpLine; }
            set
            {
                sbStatus.ShowHelpLine = value;
            }
        }

        public int HelpLinePosition
        {
            get
            {
                if (helplinePosition == 0)
                {
                    helplinePosition = numberOfChars;
                }
                return helplinePosition;
            }
            set
            {
                helplinePosition = value;
            }
        }

        public Icon WordWrapEnabledIcon
        {
            get { return sbStatus.WordWrapEnabledIcon; }
            set { sbStatus.WordWrapEnabledIcon = value; }
        }
        public Icon WordWrapDisabledIcon
        {
            get { return sbStatus.WordWrapDisabledIcon; }
            set { sbStatus.WordWrapDisabledIcon = value; }
        }
        public Icon TemplateOpenIcon
        {
            get { return sbStatus.TemplateOpenIcon; }
            set { sbStatus.TemplateOpenIcon = value; }
        }

        public Icon TemplateSaveIcon
        {
            get { return sbStatus.TemplateSaveIcon; }
            set { sbStatus.TemplateSaveIcon = value; }
        }

        public Icon InsertClipboardIcon
        {
            get { return sbStatus.InsertClipboardIcon; }
            set { sbStatus.InsertClipboardIcon = value; }
        }
        public Icon HelplineShiftLeftIcon
        {
            get { return sbStatus.HelplineShiftLeftIcon; }
            set { sbStatus.HelplineShiftLeftIcon = value; }
        }

        public Icon HelplineShiftRightIcon
        {
            get { return sbStatus.HelplineShiftRightIcon; }
            set { sbStatus.HelplineShiftRightIcon = value; }
        }

        public Icon HelplineShowIcon
        {
            get { return sbStatus.HelplineShowIcon; }
            set { sbStatus.HelplineShowIcon = value; }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            int height = proposedSize.Height;
            if (height == int.MaxValue)
            {
                height = this.Height;
            }
            else
            {
                height = Math.Max(height, CalculatedPreferedHeight(1));
                height = Math.Min(height, CalculatedPreferedHeight(NumberOfLines));
            }
            return new Size(CalculateTextboxWidth(numberOfChars), height);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            if (!preventFontChange)
            {
                preventFontChange = true;
                this.Font = new Font(this.Font.FontFamily, (float)Math.Floor(this.Font.Size));
                base.OnFontChanged(e);
                tbTextbox.Font = this.Font;
                SetControlPositions();
                preventFontChange = false;
            }
        }

        private void ucFieldEditor_Resize(object sender, EventArgs e)
        {
            SetControlPositions();
        }

        private void tiUpdatePosition_Tick(object sender, EventArgs e)
        {
            UpdatePosition();
        }

        private void tbTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (!enabled)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
            else if (e.KeyData.Equals(Keys.Control | Keys.Back))
            {
                if (tbTextbox.SelectionStart > 0)
                {
                    int selectionEnd = tbTextbox.SelectionStart + tbTextbox.SelectionLength;
                    int wordStart = tbTextbox.Text.Substring(0, tbTextbox.SelectionStart - 1).LastIndexOf(" ") + 1;
                    wordStart = Math.Max(tbTextbox.Text.Substring(0, tbTextbox.SelectionStart - 1).LastIndexOf("\n") + 1, wordStart);
                    if (wordStart == -1)
                    {
                        wordStart = 0;
                    }
                    tbTextbox.SelectionStart = wordStart;
                    tbTextbox.SelectionLength = selectionEnd - wordStart;
                    tbTextbox.SelectedText = "";
                }
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
            else if (e.KeyData.Equals(Keys.Control | Keys.A))
            {
                tbTextbox.SelectAll();
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
            else if (e.KeyData.Equals(Keys.Insert) && Keys.None.Equals(e.Modifiers))
            {
                insertMode = !insertMode;
                sbStatus.InsertMode = insertMode;
                sbStatus.Invalidate();
                SetCaret();
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.Back:
                        ReformatTextbox();
                        break;
                    case Keys.Delete:
                        ReformatTextbox();
                        break;
                }
            }
            if (enabled)
            {
                UpdatePosition();
            }
        }

        private void tbTextbox_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Back:
                    ReformatTextbox();
                    break;
                case Keys.Delete:
                    ReformatTextbox();
                    break;
                case Keys.Tab:
                    break;
            }
        }

        private void tbTextbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!insertMode)
            {
                if (e.KeyChar >= 32)
                {
                    int pos = tbTextbox.SelectionStart;
                    if ((pos - 1 < tbTextbox.Text.Length - 1) && tbTextbox.Text.Substring(pos, 1)[0] >= 32)
                        tbTextbox.SelectionLength = 1;
                }
            }
        }

        private void tbTextbox_TextChanged(object sender, EventArgs e)
        {
            if (fireTextChangedEvent)
            {
                fireTextChangedEvent = false;
                SendMessage(tbTextbox.Handle, WM_SETREDRAW, 0, 0);
                int scrollPos = GetScrollPos(tbTextbox.Handle, 1);

                HandleSpecialChars();
                ApplyWordWrap();

                SetScrollPos(tbTextbox.Handle, 1, scrollPos, true);
                SendMessage(tbTextbox.Handle, WM_SETREDRAW, 1, 0);
                ReformatTextbox();
                fireTextChangedEvent = true;
                OnTextChanged(e);
            }
        }

        protected override void Select(bool directed, bool forward)
        {
            tbTextbox.Select();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (!ReadOnly)
            {
                switch (keyData)
                {
                    case Keys.Control | Keys.Tab:
                        tbTextbox.Paste("\t");
                        return true;
                    case Keys.Control | Keys.Shift | Keys.Tab:
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void trTopRuler_MouseUp(object sender, MouseEventArgs e)
        {
            if (HelpLineVisible)
            {
                SetHelplinePosition(e.X / (trTopRuler.Width / numberOfChars));
                helpLineDragging = false;
            }
        }

        private void trTopRuler_MouseDown(object sender, MouseEventArgs e)
        {
            if (HelpLineVisible)
            {
                helpLineDragging = true;
            }
        }

        private void trTopRuler_MouseMove(object sender, MouseEventArgs e)
        {
            if (HelpLineVisible && helpLineDragging)
            {
                SetHelplinePosition(e.X / (trTopRuler.Width / numberOfChars));
            }
        }

        private void sbStatus_HelplineShiftLeft(object sender, EventArgs e)
        {
            if (HelpLinePosition - 1 >= 1)
            {
                HelpLinePosition -= 1;
                SetControlPositions();
            }
        }

        private void sbStatus_HelplineShiftRight(object sender, EventArgs e)
        {
            if (HelpLinePosition + 1 <= numberOfChars)
            {
                if (HelpLinePosition != numberOfChars)
                {
                    HelpLinePosition += 1;
                }
                SetControlPositions();
            }
        }

        private void sbStatus_HelplineCheckedChanged(object sender, EventArgs e)
        {
            ToolStripButton button = sender as ToolStripButton;
            HelpLineVisible = button.Checked;
            SetControlPositions();
        }

        private void sbStatus_WordWrapCheckedChanged(object sender, EventArgs e)
        {
            ToolStripButton button = sender as ToolStripButton;
            WordWrapEnabled = button.Checked;
            SetControlPositions();

            if (!WordWrapEnabled)
            {
                tbTextbox.Text = GetLines();
                tbTextbox.SelectionStart = tbTextbox.TextLength;
                ApplyWordWrap();
                ReformatTextbox();
            }
        }

        private void sbStatus_InsertClipboardClicked(object sender, EventArgs e)
        {
            tbTextbox.AppendText(Clipboard.GetText());
        }

        private void sbStatus_SaveTemplateClicked(object sender, EventArgs e)
        {
            using (SaveFileDialog saveFile = new SaveFileDialog())
            {
                saveFile.Filter = "Text Datei (*.txt)|*.txt";
                saveFile.Title = "Vorlagen speichern...";
                if (!String.IsNullOrEmpty(LastUsedTemplateFile))
                {
                    saveFile.InitialDirectory = Path.GetDirectoryName(LastUsedTemplateFile);
                    saveFile.FileName = Path.GetFileName(LastUsedTemplateFile);
                }

                if (saveFile.ShowDialog() == DialogResult.OK)
                {
                    File.WriteAllText(Path.Combine(saveFile.FileName), tbTextbox.Text, Encoding.Default);
                    LastUsedTemplateFile = saveFile.FileName;
                }
            }
        }

        private void sbStatus_OpenTemplateClicked(object sender, EventArgs e)
        {
            using (OpenFileDialog openFile = new OpenFileDialog())
            {
                openFile.Multiselect = false;
                openFile.Filter = "Text Datei (*.txt)|*.txt";
                openFile.Title = "Vorlage laden...";
                if (!String.IsNullOrEmpty(LastUsedTemplateFile))
                {
                    openFile.InitialDirectory = Path.GetDirectoryName(LastUsedTemplateFile);
                    openFile.FileName = Path.GetFileName(LastUsedTemplateFile);
                }

                if (openFile.ShowDialog() == DialogResult.OK)
                {
                    tbTextbox.SelectedText = File.ReadAllText(openFile.FileName, Encoding.Default);
                    LastUsedTemplateFile = openFile.FileName;
                }
            }
        }
    }
}
