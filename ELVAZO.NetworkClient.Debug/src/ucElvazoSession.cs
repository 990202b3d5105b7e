using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.Debug
{
    /// <summary>
    /// Die Logzeilen einer Session in einem Tab, höchstens die letzten 10'000.
    /// </summary>
    internal class ucElvazoSession : UserControl
    {
        internal const int MaxEntries = 10000;
        private readonly AntiFlickerListView listView = new AntiFlickerListView();
        private readonly List<ListViewItem> newItems = new List<ListViewItem>();

        public ucElvazoSession()
        {
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.Columns.Add("Zeit", 70);
            listView.Columns.Add("Thread", 70);
            listView.Columns.Add("Level", 70);
            listView.Columns.Add("Logger", 260);
            listView.Columns.Add("Meldung", 900);
            Controls.Add(listView);
        }

        public ElvazoSession ElvazoSession { get; set; }

        public int LogEntryCount
        {
            get { return listView.Items.Count; }
        }

        public void AppendLine(int time, string thread, string level, string logger, string message)
        {
            ListViewItem item = new ListViewItem(new[] { time.ToString(), thread, level, logger, message });
            if (level == "ERROR")
            {
                item.BackColor = Color.LightSalmon;
            }

            newItems.Add(item);
        }

        /// <summary>
        /// Eine Zeile ohne Kopf, z.B. der Stacktrace einer Exception.
        /// </summary>
        public void AppendLine(string line)
        {
            newItems.Add(new ListViewItem(new[] { "", "", "", "", line.Replace("\t", "    ") }));
        }

        public void UpdateDisplay()
        {
            if (newItems.Count > 0)
            {
                listView.BeginUpdate();
                while (listView.Items.Count > 0 && listView.Items.Count + newItems.Count > MaxEntries)
                {
                    listView.Items.RemoveAt(0);
                }

                listView.Items.AddRange(newItems.Skip(newItems.Count - MaxEntries).ToArray());
                newItems.Clear();
                listView.EndUpdate();
                listView.EnsureVisible(listView.Items.Count - 1);
            }
        }
    }
}
