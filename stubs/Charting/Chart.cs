// Stand-in, not Microsoft's chart control: Mono's System.Windows.Forms.DataVisualization is an empty
// shell, so this small chart gives GrafoveOkno just the members it uses. It paints the first chart
// area with its axes and their titles, each series as a line scaled to its own Y axis (Secondary on
// the right), the titles on top and a legend below; SaveImage renders the same into a bitmap.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Render draws the chart; OnPaint and SaveImage both call it. It draws the titles, then takes
    /// X and per-axis Y ranges from Range, has DrawAxis lay out grid lines, labels and titles, and
    /// draws each series with two or more points as a polyline.
    /// </summary>
    public enum AxisEnabled { Auto, True, False }
    public enum AxisType { Primary, Secondary }
    public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }
    public enum ChartImageFormat { Png, Emf }
    public enum IntervalAutoMode { FixedCount, VariableCount }
    public enum SeriesChartType { Line }

    public class Grid
    {
        public Color LineColor { get; set; } = Color.Gray;
        public int LineWidth { get; set; } = 1;
        public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;
    }

    public class Axis
    {
        public AxisEnabled Enabled { get; set; } = AxisEnabled.Auto;
        /// <summary>
        /// Logarithmic scaling and IntervalAutoMode are stored but never read, so axes are always
        /// linear with fixed steps, unlike the real control.
        /// </summary>
        public bool IsLogarithmic { get; set; }
        public IntervalAutoMode IntervalAutoMode { get; set; }
        public string Title { get; set; } = "";
        public Font TitleFont { get; set; } = new Font("Arial", 8);
        public Color LineColor { get; set; } = Color.Black;
        public int LineWidth { get; set; } = 1;
        public Grid MajorGrid { get; set; } = new Grid();
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public Color BackColor { get; set; } = Color.White;
        public Axis AxisX { get; set; } = new Axis();
        public Axis AxisY { get; set; } = new Axis();
        /// <summary>
        /// The real control defaults AxisY2 to Auto and shows it only when a series uses it; here
        /// Auto always draws the axis, so the default is off.
        /// </summary>
        public Axis AxisY2 { get; set; } = new Axis { Enabled = AxisEnabled.False };
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    public class Title
    {
        public string Text { get; set; }
        public Font Font { get; set; } = new Font("Arial", 8);
    }

    public class TitleCollection : Collection<Title>
    {
        public Title Add(string text)
        {
            var title = new Title { Text = text };
            Add(title);
            return title;
        }
    }

    public class DataPointCollection : List<PointF>
    {
        /// <summary>
        /// Unlike the real AddXY, which returns the new point's index and keeps doubles, this
        /// returns nothing and narrows both values to float.
        /// </summary>
        public void AddXY(double x, double y)
        {
            Add(new PointF((float)x, (float)y));
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public Font Font { get; set; } = new Font("Arial", 8);
        public Color Color { get; set; } = Color.Blue;
        public bool IsVisibleInLegend { get; set; } = true;
        /// <summary>
        /// IsXValueIndexed, ChartType and XAxisType are never read, so points always sit at their X
        /// values as lines on the primary X axis.
        /// </summary>
        public bool IsXValueIndexed { get; set; }
        public SeriesChartType ChartType { get; set; }
        public int BorderWidth { get; set; } = 1;
        public AxisType XAxisType { get; set; }
        public AxisType YAxisType { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class Chart : Control, ISupportInitialize
    {
        private const int Dilku = 5;

        public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();
        public Collection<Legend> Legends { get; } = new Collection<Legend>();
        public Collection<Series> Series { get; } = new Collection<Series>();
        public TitleCollection Titles { get; } = new TitleCollection();

        public Chart()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            BackColor = Color.White;
        }

        public void BeginInit() { }
        public void EndInit() { }

        public void SaveImage(string fileName, ChartImageFormat format)
        {
            using (var bitmap = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1)))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    Render(g, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                bitmap.Save(fileName, format == ChartImageFormat.Emf ? ImageFormat.Emf : ImageFormat.Png);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Render(e.Graphics, ClientRectangle);
            base.OnPaint(e);
        }

        private void Render(Graphics g, Rectangle r)
        {
            g.Clear(BackColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            float top = r.Top + 6;
            foreach (Title title in Titles)
            {
                SizeF size = g.MeasureString(title.Text, title.Font);
                g.DrawString(title.Text, title.Font, Brushes.Black, r.Left + (r.Width - size.Width) / 2, top);
                top += size.Height + 4;
            }
            if (ChartAreas.Count == 0)
                return;
            // Only the first chart area is drawn, whatever area a series names, where the real
            // control draws every area.
            ChartArea area = ChartAreas[0];
            List<Series> legend = Legends.Count > 0 ? Series.Where(s => s.IsVisibleInLegend).ToList() : new List<Series>();
            float legendHeight = legend.Count > 0 ? legend.Max(s => s.Font.Height) + 12 : 0;
            var plot = RectangleF.FromLTRB(r.Left + 80, top + 10, r.Right - 80, r.Bottom - 50 - legendHeight);
            if (plot.Width < 10 || plot.Height < 10)
                return;
            using (var brush = new SolidBrush(area.BackColor))
                g.FillRectangle(brush, plot);

            double[] x = Range(Series.SelectMany(s => s.Points).Select(p => p.X));
            double[] y1 = Range(Series.Where(s => s.YAxisType == AxisType.Primary).SelectMany(s => s.Points).Select(p => p.Y));
            double[] y2 = Range(Series.Where(s => s.YAxisType == AxisType.Secondary).SelectMany(s => s.Points).Select(p => p.Y));
            DrawAxis(g, area.AxisX, plot, x, 0);
            DrawAxis(g, area.AxisY, plot, y1, 1);
            DrawAxis(g, area.AxisY2, plot, y2, 2);

            foreach (Series series in Series.Where(s => s.Points.Count > 1))
            {
                double[] y = series.YAxisType == AxisType.Secondary ? y2 : y1;
                PointF[] points = series.Points.Select(p => new PointF(
                    plot.Left + (float)((p.X - x[0]) / (x[1] - x[0])) * plot.Width,
                    plot.Bottom - (float)((p.Y - y[0]) / (y[1] - y[0])) * plot.Height)).ToArray();
                using (var pen = new Pen(series.Color, series.BorderWidth))
                    g.DrawLines(pen, points);
            }

            float left = r.Left + (r.Width - legend.Sum(s => 40 + g.MeasureString(s.Name, s.Font).Width)) / 2;
            foreach (Series series in legend)
            {
                float middle = r.Bottom - legendHeight / 2 - 2;
                using (var pen = new Pen(series.Color, series.BorderWidth))
                    g.DrawLine(pen, left, middle, left + 24, middle);
                SizeF size = g.MeasureString(series.Name, series.Font);
                g.DrawString(series.Name, series.Font, Brushes.Black, left + 28, middle - size.Height / 2);
                left += 40 + size.Width;
            }
        }

        // min a max hodnot, s rozpětím i u prázdné nebo konstantní řady
        private static double[] Range(IEnumerable<float> values)
        {
            double min = values.DefaultIfEmpty(0).Min(), max = values.DefaultIfEmpty(1).Max();
            return min < max ? new[] { min, max } : new[] { min - 1, max + 1 };
        }

        // kind: 0 osa X dole, 1 osa Y vlevo, 2 osa Y2 vpravo
        private void DrawAxis(Graphics g, Axis axis, RectangleF plot, double[] range, int kind)
        {
            if (axis.Enabled == AxisEnabled.False)
                return;
            using (var grid = new Pen(axis.MajorGrid.LineColor, axis.MajorGrid.LineWidth))
            using (var line = new Pen(axis.LineColor, axis.LineWidth))
            using (Font font = new Font("Arial", 8))
            {
                if (axis.MajorGrid.LineDashStyle != ChartDashStyle.Solid && axis.MajorGrid.LineDashStyle != ChartDashStyle.NotSet)
                    grid.DashStyle = (DashStyle)Enum.Parse(typeof(DashStyle), axis.MajorGrid.LineDashStyle.ToString());
                for (int i = 0; i <= Dilku; i++)
                {
                    string label = (range[0] + (range[1] - range[0]) * i / Dilku).ToString("G4");
                    SizeF size = g.MeasureString(label, font);
                    if (kind == 0)
                    {
                        float px = plot.Left + plot.Width * i / Dilku;
                        g.DrawLine(grid, px, plot.Top, px, plot.Bottom);
                        g.DrawString(label, font, Brushes.Black, px - size.Width / 2, plot.Bottom + 3);
                    }
                    else
                    {
                        float py = plot.Bottom - plot.Height * i / Dilku;
                        g.DrawLine(grid, plot.Left, py, plot.Right, py);
                        g.DrawString(label, font, Brushes.Black, kind == 1 ? plot.Left - size.Width - 3 : plot.Right + 3, py - size.Height / 2);
                    }
                }
                SizeF titleSize = g.MeasureString(axis.Title, axis.TitleFont);
                GraphicsState state = g.Save();
                if (kind == 0)
                {
                    g.DrawLine(line, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                    g.TranslateTransform(plot.Left + (plot.Width - titleSize.Width) / 2, plot.Bottom + 20);
                }
                else
                {
                    float px = kind == 1 ? plot.Left : plot.Right;
                    g.DrawLine(line, px, plot.Top, px, plot.Bottom);
                    g.TranslateTransform(kind == 1 ? plot.Left - 75 : plot.Right + 75, plot.Top + (plot.Height + (kind == 1 ? titleSize.Width : -titleSize.Width)) / 2);
                    g.RotateTransform(kind == 1 ? -90 : 90);
                }
                g.DrawString(axis.Title, axis.TitleFont, Brushes.Black, 0, 0);
                g.Restore(state);
            }
        }
    }
}
