/*
 * Shows a timing breakdown for one measured screen as two side-by-side labels: German captions on
 * the left and right-aligned seconds on the right. Assigning the Screen property stores the
 * measurement and immediately rebuilds both label texts from its start and end timestamps and its
 * typed entries. The two texts line up row for row only through their matching line breaks, so any
 * row added to one must be added to the other at the same position.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.Debug
{
    internal class PerformanceAnalyzerScreen : Form
    {
        #region -- Properties -------------------------------------
        private PerformanceScreen screen = null;
        public PerformanceScreen Screen
        {
            get { return screen; }
            // DisplayData reads screen's timestamps and entries, so a value must be assigned
            // before the form is used, and each assignment redraws the labels.
            set { screen = value; DisplayData(); }
        }
        #endregion
        #region -- Init and Dispose -------------------------------
        public PerformanceAnalyzerScreen()
        {
            InitializeComponent();
        }

        private void DisplayData()
        {
            this.Text = "Performance Analyzer - " + screen.TimestampStart.ToString("g");
            // The heading line plus the blank line after it correspond to the two leading newlines
            // in labelZahlen, which keeps each caption level with its number.
            labelText.Text = "Für den Aufbau dieses Fensters wurden folgende Zeiten gemessen:" + Environment.NewLine + Environment.NewLine +
                                 "Daten senden:" + Environment.NewLine +
                                 "Server Antwortzeit:" + Environment.NewLine +
                                 "Datenempfang und Verarbeitung:" + Environment.NewLine +
                                 "Client interne Verarbeitung:" + Environment.NewLine +
                                 "Client Bildschirmaufbau:" + Environment.NewLine + Environment.NewLine +
                                 "Gesamte Antwortzeit:" + Environment.NewLine +
                                 "Benutzer Eingabezeit:" + Environment.NewLine;
            // Time spanned by the measurement but covered by no entry. For example, a 10 s span
            // with entries summing 8 s leaves 2 s, which is folded into the client-internal row.
            // The result is negative if the entries sum to more than the span.
            var uncalculatedTime = (screen.TimestampEnd - screen.TimestampStart) - TimeSpan.FromMilliseconds(screen.Entries.Sum(x => x.Time.TotalMilliseconds));
            // Each row sums the entries of one type and prints seconds with three decimals in the
            // invariant culture, so a dot is the separator on every locale. Total response time is
            // the span minus LocalOperation time, and user input time is that LocalOperation sum.
            // For example, a 10 s span with 3 s of LocalOperation entries gives 7.000 and 3.000.
            labelZahlen.Text = Environment.NewLine + Environment.NewLine +
                     TimeSpan.FromMilliseconds(screen.Entries.Sum(y => (y.EntryType == PerformanceEntryType.SendingTime) ? y.Time.TotalMilliseconds : 0)).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " Sekunden" + Environment.NewLine +
                     TimeSpan.FromMilliseconds(screen.Entries.Sum(y => (y.EntryType == PerformanceEntryType.ServerAnswerTime) ? y.Time.TotalMilliseconds : 0)).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " Sekunden" + Environment.NewLine +
                     TimeSpan.FromMilliseconds(screen.Entries.Sum(y => (y.EntryType == PerformanceEntryType.ReceivingAndCalculatingTime) ? y.Time.TotalMilliseconds : 0)).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " Sekunden" + Environment.NewLine +
                     (TimeSpan.FromMilliseconds(screen.Entries.Sum(y => (y.EntryType == PerformanceEntryType.InternalCalculationTime) ? y.Time.TotalMilliseconds : 0)) + uncalculatedTime).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " Sekunden" + Environment.NewLine +
                     TimeSpan.FromMilliseconds(screen.Entries.Sum(y => (y.EntryType == PerformanceEntryType.ScreenBuildingTime) ? y.Time.TotalMilliseconds : 0)).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " Sekunden" + Environment.NewLine + Environment.NewLine +
                     (screen.TimestampEnd - screen.TimestampStart - TimeSpan.FromMilliseconds(screen.Entries.Sum(y => (y.EntryType == PerformanceEntryType.LocalOperation) ? y.Time.TotalMilliseconds : 0))).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " Sekunden" + Environment.NewLine +
                     TimeSpan.FromMilliseconds(screen.Entries.Sum(y => (y.EntryType == PerformanceEntryType.LocalOperation) ? y.Time.TotalMilliseconds : 0)).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " Sekunden" + Environment.NewLine;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // In the shown InitializeComponent, components is never assigned and stays null, so
            // this branch only runs if a container is created elsewhere.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region -- Windows Form Designer generated code -----------

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PerformanceAnalyzerScreen));
            this.labelZahlen = new TransparentLabel();
            this.labelText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelZahlen
            // 
            this.labelZahlen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelZahlen.BackColor = System.Drawing.Color.Transparent;
            this.labelZahlen.Location = new System.Drawing.Point(214, 13);
            this.labelZahlen.Name = "labelZahlen";
            this.labelZahlen.Size = new System.Drawing.Size(146, 163);
            this.labelZahlen.TabIndex = 1;
            this.labelZahlen.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labelText
            // 
            this.labelText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelText.Location = new System.Drawing.Point(13, 13);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(347, 163);
            this.labelText.TabIndex = 0;
            // 
            // PerformanceAnalyzerScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(372, 185);
            this.Controls.Add(this.labelZahlen);
            this.Controls.Add(this.labelText);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PerformanceAnalyzerScreen";
            this.Text = "Performance Analyzer";
            this.ResumeLayout(false);

        }
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Spans x 214 to 360, the right end of labelText (13 + 347 = 360), so the numbers overlay
        /// that label. A transparent background keeps the captions underneath visible.
        /// </summary>
        private TransparentLabel labelZahlen;
        private System.Windows.Forms.Label labelText;
        #endregion
    }
}
