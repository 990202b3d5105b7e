using System;
using System.Linq;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.Debug
{
    /// <summary>
    /// Die Fenster einer Session mit ihren Zeiten; ein Doppelklick zeigt die Zeiten eines Fensters im Detail.
    /// </summary>
    internal class PerformanceAnalyzer : Form
    {
        private readonly ListView listView = new ListView();
        private PerformanceSession session = null;

        public PerformanceAnalyzer()
        {
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.Columns.Add("Fenster", 160);
            listView.Columns.Add("Beginn", 110);
            listView.Columns.Add("Antwortzeit", 110);
            listView.Columns.Add("Eingabezeit", 110);
            listView.DoubleClick += listView_DoubleClick;
            Controls.Add(listView);
            ClientSize = new System.Drawing.Size(500, 300);
            Text = "Performance Analyzer";
        }

        public PerformanceSession Session
        {
            get { return session; }
            set { session = value; DisplayData(); }
        }

        private void DisplayData()
        {
            Text = string.Format("Performance Analyzer - Start {0:g}, Dauer {1:g}", session.StartupTime, session.Duration);
            foreach (PerformanceScreen screen in session.Screens)
            {
                TimeSpan input = TimeSpan.FromMilliseconds(screen.Entries.Where(x => x.EntryType == PerformanceEntryType.UserInputTime).Sum(x => x.Time.TotalMilliseconds));
                listView.Items.Add(new ListViewItem(new[] { screen.Name, screen.TimestampStart.ToString("g"), (screen.TimestampEnd - screen.TimestampStart - input).ToString("g"), input.ToString("g") }) { Tag = screen });
            }
        }

        private void listView_DoubleClick(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                new PerformanceAnalyzerScreen { Screen = (PerformanceScreen)listView.SelectedItems[0].Tag }.Show(this);
            }
        }
    }
}
