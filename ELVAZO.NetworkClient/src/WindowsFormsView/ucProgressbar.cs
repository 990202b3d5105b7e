/*
 * Shows a bold title, a message and a progress bar on a white padded panel, and each property
 * passes straight through to its child control; a positive Maximum gives a stepped bar, 0 a
 * running marquee.
 */
namespace ELVAZO.NetworkClient.WindowsFormsView.Progressbar
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Fortschrittsanzeige mit Titel und Meldung (Maximum 0: laufende Anzeige ohne Schritte)
    /// </summary>
    public class ucProgressbar : UserControl
    {
        private readonly Label title = new Label { Dock = DockStyle.Top, Height = 32, Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 12, FontStyle.Bold) };
        private readonly Label message = new Label { Dock = DockStyle.Top, Height = 40 };
        /// <summary>
        /// Starts as a marquee although the bar's Maximum still reports its default 100, so Value
        /// steps show only once Maximum has been set.
        /// </summary>
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Bottom, Style = ProgressBarStyle.Marquee };

        public ucProgressbar()
        {
            BackColor = Color.White;
            // im schwarzen Fenster (Padding 1) bleibt ein Rahmen von 1 Pixel
            Location = new Point(1, 1);
            Padding = new Padding(12);
            // Docking runs from the last control in the collection to the first, so title takes
            // the top edge first and message sits directly below it.
            Controls.AddRange(new Control[] { bar, message, title });
        }

        public string Title { get { return title.Text; } set { title.Text = value; } }

        public string Message { get { return message.Text; } set { message.Text = value; } }

        public int Value { get { return bar.Value; } set { bar.Value = value; } }

        public int Maximum
        {
            get { return bar.Maximum; }
            set { bar.Maximum = value; bar.Style = value > 0 ? ProgressBarStyle.Continuous : ProgressBarStyle.Marquee; }
        }
    }
}
