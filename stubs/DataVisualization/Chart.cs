// Stand-in for the Microsoft chart controls (System.Windows.Forms.DataVisualization) under mono, whose own copy of that
// assembly throws NotImplementedException from Chart.BeginInit on. Only what ChartControl (WindowsFormsView.Chart) uses, drawn with GDI+:
// column series (each point a bar, the bars side by side, a zero line) or the points of the first series as a pie
// (flat, 3D is not drawn) with their labels, a legend on the right, and HitTest for the point under the mouse.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { Column, Pie }

    public enum LightStyle { None, Simplistic, Realistic }

    public enum AxisEnabled { Auto, True, False }

    public class Area3DStyle
    {
        public bool Enable3D { get; set; }
        public LightStyle LightStyle { get; set; }
    }

    public class Axis
    {
        /// <summary>
        /// Only stored: this stub draws no axes, just a gray zero line under columns, whereas the
        /// real chart draws its axes and shows or hides them by this setting.
        /// </summary>
        public AxisEnabled Enabled { get; set; }
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public Area3DStyle Area3DStyle { get; } = new Area3DStyle();
        public Axis AxisX { get; } = new Axis();
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double YValue { get; set; }
        public string LegendText { get; set; }
        public string Label { get; set; }
        public object Tag { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        public int AddXY(object xValue, object yValue)
        {
            // A non-numeric string x value throws FormatException here, while the real chart
            // accepts string x values as category labels.
            Add(new DataPoint { XValue = Convert.ToDouble(xValue), YValue = Convert.ToDouble(yValue) });
            return Count - 1;
        }
    }

    public class Series
    {
        public Series() { }

        public Series(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public string LegendText { get; set; }
        public SeriesChartType ChartType { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class HitTestResult
    {
        public Series Series { get; set; }
        public int PointIndex { get; set; } = -1;
    }

    /// <summary>
    /// Eine Sammlung, deren Änderung das Diagramm neu zeichnet
    /// </summary>
    public class ChartElementCollection<T> : Collection<T>
    {
        private readonly Control owner;

        internal ChartElementCollection(Control owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The real chart's named collections reject a second element with the same Name; this stub
        /// accepts duplicates.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            owner.Invalidate();
        }
    }

    public class Chart : Control, ISupportInitialize
    {
        private static readonly Color[] palette = { Color.SteelBlue, Color.DarkOrange, Color.SeaGreen, Color.IndianRed, Color.MediumPurple, Color.Goldenrod, Color.Teal, Color.SlateGray };
        private readonly List<Tuple<GraphicsPath, Series, int>> hits = new List<Tuple<GraphicsPath, Series, int>>();

        public Chart()
        {
            ChartAreas = new ChartElementCollection<ChartArea>(this);
            Legends = new ChartElementCollection<Legend>(this);
            Series = new ChartElementCollection<Series>(this);
            BackColor = Color.White;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        public ChartElementCollection<ChartArea> ChartAreas { get; private set; }
        public ChartElementCollection<Legend> Legends { get; private set; }
        public ChartElementCollection<Series> Series { get; private set; }

        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>
        /// Die Reihe und der Punkt an der Stelle (PointIndex -1, wenn dort kein Punkt ist)
        /// </summary>
        public HitTestResult HitTest(int x, int y)
        {
            var hit = hits.LastOrDefault(h => h.Item1.IsVisible(x, y));
            return hit == null ? new HitTestResult() : new HitTestResult { Series = hit.Item2, PointIndex = hit.Item3 };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            hits.Clear();
            var legend = new List<Tuple<string, Color>>();
            var plot = new Rectangle(10, 10, Math.Max(10, Width * 2 / 3 - 20), Math.Max(10, Height - 20));
            var series = Series.Where(s => s.Points.Count > 0).ToList();
            if (series.Count > 0 && series[0].ChartType == SeriesChartType.Pie)
            {
                var points = series[0].Points;
                double total = points.Sum(p => Math.Abs(p.YValue));
                int size = Math.Min(plot.Width, plot.Height);
                var square = new Rectangle(plot.X + (plot.Width - size) / 2, plot.Y + (plot.Height - size) / 2, size, size);
                float start = -90;
                for (int i = 0; i < points.Count; i++)
                {
                    float sweep = total == 0 ? 0 : (float)(360 * Math.Abs(points[i].YValue) / total);
                    var color = palette[i % palette.Length];
                    var path = new GraphicsPath();
                    path.AddPie(square, start, Math.Max(sweep, 0.01f));
                    using (var brush = new SolidBrush(color)) g.FillPath(brush, path);
                    double middle = (start + sweep / 2) * Math.PI / 180;
                    var text = points[i].Label ?? "";
                    var textSize = g.MeasureString(text, Font);
                    g.DrawString(text, Font, Brushes.Black, (float)(square.X + size / 2 + Math.Cos(middle) * size / 3 - textSize.Width / 2), (float)(square.Y + size / 2 + Math.Sin(middle) * size / 3 - textSize.Height / 2));
                    hits.Add(Tuple.Create(path, series[0], i));
                    legend.Add(Tuple.Create(points[i].LegendText ?? "", color));
                    start += sweep;
                }
            }
            else if (series.Count > 0)
            {
                // Every point of every series gets its own slot in order and XValue is ignored, so
                // two series of three points give six bars; the real chart places columns by x
                // value and groups the series side by side at each x.
                var values = series.SelectMany(s => s.Points).Select(p => p.YValue).ToList();
                double max = Math.Max(0, values.Max()), min = Math.Min(0, values.Min()), range = max - min == 0 ? 1 : max - min;
                float zero = plot.Bottom - (float)(-min / range * plot.Height), width = (float)plot.Width / values.Count;
                int bar = 0;
                for (int s = 0; s < series.Count; s++)
                {
                    var color = palette[s % palette.Length];
                    for (int i = 0; i < series[s].Points.Count; i++, bar++)
                    {
                        float top = plot.Bottom - (float)((series[s].Points[i].YValue - min) / range * plot.Height);
                        var rectangle = new RectangleF(plot.X + bar * width + width / 8, Math.Min(top, zero), width * 3 / 4, Math.Max(1, Math.Abs(zero - top)));
                        var path = new GraphicsPath();
                        path.AddRectangle(rectangle);
                        using (var brush = new SolidBrush(color)) g.FillPath(brush, path);
                        hits.Add(Tuple.Create(path, series[s], i));
                    }

                    legend.Add(Tuple.Create(series[s].LegendText ?? series[s].Name ?? "", color));
                }

                g.DrawLine(Pens.Gray, plot.X, zero, plot.Right, zero);
            }

            for (int i = 0; i < legend.Count; i++)
            {
                int y = plot.Y + i * (Font.Height + 4);
                using (var brush = new SolidBrush(legend[i].Item2)) g.FillRectangle(brush, plot.Right + 20, y + 2, Font.Height - 4, Font.Height - 4);
                g.DrawString(legend[i].Item1, Font, Brushes.Black, plot.Right + 20 + Font.Height, y);
            }
        }
    }
}
