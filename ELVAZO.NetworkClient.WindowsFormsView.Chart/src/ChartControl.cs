/*
 * Draws a caller-filled list of items as one 3D pie or as one column series per item, and raises
 * ItemClicked for the item under a left click. Callers fill Items, set Type, then call Reload.
 * Each chart point keeps its item in Tag so clicks map back. Enter and Leave toggle a flag that
 * OnPaint uses for a dotted focus frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace ELVAZO.NetworkClient.WindowsFormsView.Chart {
    public partial class ChartControl : UserControl {
        /// <summary>
        /// If the clicked point's Tag is not an IChartItem, the item passed is null.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        private List<IChartItem> chartItems = new List<IChartItem>();
        private ChartType chartType = ChartType.Bar;
        private bool focused = false;

        public ChartControl()
            : base() {
            this.InitializeComponent();
            // Drops the designer's placeholder series, so the chart stays empty until Reload.
            this.chChart.Series.Clear();
            this.chartItems.Clear();
        }

        /// <summary>
        /// Rebuilds every series from Items and Type; changing either does nothing visible until
        /// this runs again.
        /// </summary>
        public void Reload() {
            int index = 0;
            this.chChart.Series.Clear();
            switch (this.chartType) {
                case ChartType.Pie:
                    this.chChart.ChartAreas[0].Area3DStyle.Enable3D = true;
                    this.chChart.ChartAreas[0].Area3DStyle.LightStyle = LightStyle.Realistic;
                    Series series = new Series("");
                    series.ChartType = SeriesChartType.Pie;

                    for (index = 0; index < this.chartItems.Count; ++index) {
                        series.Points.AddXY(0, this.chartItems[index].Value);

                        // The series is new, so the point just added sits at Points[index].
                        series.Points[index].LegendText = this.chartItems[index].Text;
                        // The n format follows the current culture, e.g. 1234.5 gives 1,234.50
                        // under en-US.
                        series.Points[index].Label = string.Format("{0:n}", this.chartItems[index].Value);
                        series.Points[index].Tag = this.chartItems[index];
                    }
                    this.chChart.Series.Add(series);
                    break;
                default:
                    this.chChart.ChartAreas[0].Area3DStyle.Enable3D = false;
                    this.chChart.ChartAreas[0].Area3DStyle.LightStyle = LightStyle.Realistic;
                    this.chChart.ChartAreas[0].AxisX.Enabled = AxisEnabled.False;

                    foreach (IChartItem item in this.chartItems) {
                        Series s = new Series("");
                        s.ChartType = SeriesChartType.Column;
                        s.LegendText = item.Text;
                        // index is still 0 here, so each series holds one point and Points[index]
                        // is that point.
                        s.Points.AddXY(index, item.Value);

                        s.Points[index].LegendText = item.Text;
                        s.Points[index].Tag = item;
                        this.chChart.Series.Add(s);
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<IChartItem> Items {
            get {
                return this.chartItems;
            }
        }

        public ChartType Type {
            get {
                return this.chartType;
            }
            set {
                this.chartType = value;
            }
        }

        private void chChart_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                HitTestResult htr = this.chChart.HitTest(e.X, e.Y);
                // PointIndex is -1 when no data point is hit, so background clicks raise nothing.
                if ((htr.Series != null) && (htr.PointIndex >= 0)) {
                    IChartItem result = htr.Series.Points[htr.PointIndex].Tag as IChartItem;
                    this.OnItemClick(new ItemClickedEventArgs(result));
                }
            }
        }

        protected void OnItemClick(ItemClickedEventArgs e) {
            if (this.ItemClicked != null) {
                this.ItemClicked(this, e);
            }
        }

        private void ChangeFocus(bool value) {
            this.focused = value;
            // Forces OnPaint so the frame appears or disappears at once.
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            if (this.focused) {
                float[] dash = { 1.0f, 1.0f };
                Pen p = new Pen(SystemColors.ControlText, 1.0f);
                p.DashPattern = dash;
                // DrawRectangle covers width+1 pixels, so a 150-pixel control uses 149 to end on
                // pixel 149; the chart starts at (1,1), leaving this edge free.
                Rectangle rec = new Rectangle(new Point(0, 0), new Size(this.Width - 1, this.Height - 1));
                e.Graphics.DrawRectangle(p, rec);
                p.Dispose();
            }
        }

        private void ucChart_Enter(object sender, EventArgs e) {
            this.ChangeFocus(true);
        }

        private void ucChart_Leave(object sender, EventArgs e) {
            this.ChangeFocus(false);
        }

        private void chChart_Enter(object sender, EventArgs e) {
            this.ChangeFocus(true);
        }

        private void chChart_Leave(object sender, EventArgs e) {
            this.ChangeFocus(false);
        }

        private void chChart_MouseDown(object sender, MouseEventArgs e) {
            // Clicking the chart focuses the control, so Enter fires and the frame shows.
            this.Focus();
        }
    }
}
