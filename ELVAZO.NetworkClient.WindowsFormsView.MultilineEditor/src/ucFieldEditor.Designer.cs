using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.WindowsFormsView.MultilineEditor
{
    partial class ucFieldEditor
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            tiUpdatePosition = new System.Windows.Forms.Timer(components);
            lbHelpLine = new Label();
            tbTextbox = new TextEntry();
            trTopRuler = new TopRuler();
            sbStatus = new StatusBar();
            SuspendLayout();
            // 
            // tiUpdatePosition
            // 
            tiUpdatePosition.Enabled = true;
            tiUpdatePosition.Interval = 3;
            tiUpdatePosition.Tick += new EventHandler(tiUpdatePosition_Tick);
            // 
            // lbHelpLine
            // 
            lbHelpLine.BackColor = Color.Red;
            lbHelpLine.Location = new Point(374, 48);
            lbHelpLine.Name = "lbHelpLine";
            lbHelpLine.Size = new Size(2, 50);
            lbHelpLine.TabIndex = 3;
            lbHelpLine.Text = "label1";
            lbHelpLine.Visible = false;
            // 
            // tbTextbox
            // 
            tbTextbox.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left)));
            tbTextbox.Location = new Point(0, 23);
            tbTextbox.Margin = new Padding(0);
            tbTextbox.MaxLength = 0;
            tbTextbox.Multiline = true;
            tbTextbox.Name = "tbTextbox";
            tbTextbox.ScrollBars = ScrollBars.Vertical;
            tbTextbox.Size = new Size(629, 253);
            tbTextbox.SuppressContextMenu = false;
            tbTextbox.TabIndex = 0;
            tbTextbox.TextChanged += new EventHandler(tbTextbox_TextChanged);
            tbTextbox.KeyDown += new KeyEventHandler(tbTextbox_KeyDown);
            tbTextbox.KeyPress += new KeyPressEventHandler(tbTextbox_KeyPress);
            tbTextbox.KeyUp += new KeyEventHandler(tbTextbox_KeyUp);
            // 
            // trTopRuler
            // 
            trTopRuler.CaretPosVisible = true;
            trTopRuler.CaretX = 1;
            trTopRuler.Location = new Point(0, 4);
            trTopRuler.Name = "trTopRuler";
            trTopRuler.NumberOfChars = 70;
            trTopRuler.Size = new Size(629, 26);
            trTopRuler.TabIndex = 2;
            trTopRuler.Text = "topRuler1";
            // 
            // sbStatus
            // 
            sbStatus.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            sbStatus.AutoSize = true;
            sbStatus.BackColor = SystemColors.Control;
            sbStatus.CaretX = 1;
            sbStatus.CaretY = 1;
            sbStatus.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            sbStatus.HelplineShiftLeftIcon = null;
            sbStatus.HelplineShiftRightIcon = null;
            sbStatus.HelplineShowIcon = null;
            sbStatus.InsertClipboardIcon = null;
            sbStatus.InsertMode = true;
            sbStatus.Location = new Point(0, 281);
            sbStatus.Margin = new Padding(4, 4, 4, 4);
            sbStatus.Name = "sbStatus";
            sbStatus.ShowHelpLine = false;
            sbStatus.Size = new Size(629, 25);
            sbStatus.TabIndex = 1;
            sbStatus.TabStop = false;
            sbStatus.TemplateOpenIcon = null;
            sbStatus.TemplateSaveIcon = null;
            sbStatus.WordWrap = false;
            sbStatus.WordWrapButtonEnabled = true;
            sbStatus.WordWrapDisabledIcon = null;
            sbStatus.WordWrapEnabledIcon = null;
            // 
            // ucFieldEditor
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lbHelpLine);
            Controls.Add(tbTextbox);
            Controls.Add(trTopRuler);
            Controls.Add(sbStatus);
            Font = new Font("Courier New", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            Margin = new Padding(0, 0, 0, 0);
            MinimumSize = new Size(20, 50);
            Name = "ucFieldEditor";
            Size = new Size(629, 306);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
