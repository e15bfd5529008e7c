// Stand-in for Microsoft's System.Windows.Forms.DataVisualization (charting) assembly.
// Mono ships the assembly, but its Chart throws NotImplementedException, so the program
// is built against this small GDI+ implementation of the members it uses:
// series of points (lines or markers) in the first chart area, axes with labels and
// grid lines, an optional legend, PixelPositionToValue and SaveImage.

using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
  /// <summary>
  /// Paints the chart with GDI+ onto the control or, for SaveImage, onto a bitmap the size of the
  /// client area. LayoutArea first scales both axes from the valid points of the enabled series and
  /// places the plot and legend rectangles. Draw then paints the grid, tick labels, series and
  /// legend inside them. The pixel ends that LayoutArea writes into each axis are the values that
  /// PixelPositionToValue and ValueToPixel read.
  /// </summary>
  public class Chart : Control, ISupportInitialize
  {
    private static readonly Color[] Palette =
    {
      Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10),
      Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105),
      Color.FromArgb(255, 227, 130), Color.FromArgb(18, 156, 221), Color.FromArgb(202, 107, 75),
      Color.FromArgb(0, 92, 219), Color.FromArgb(243, 210, 136), Color.FromArgb(80, 99, 129),
      Color.FromArgb(241, 185, 168), Color.FromArgb(224, 131, 10), Color.FromArgb(120, 147, 190),
    };

    private const int Gap = 10;
    private const int TickLength = 4;

    private Rectangle plotRectangle;
    private Rectangle legendRectangle;

    public Chart()
    {
      Series = new SeriesCollection(this);
      ChartAreas = new ChartAreaCollection(this);
      Legends = new LegendCollection(this);
      BackColor = Color.White;
      SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
    }

    public SeriesCollection Series { get; }
    public ChartAreaCollection ChartAreas { get; }
    public LegendCollection Legends { get; }

    // Designer code brackets its settings with these; nothing waits for them here.
    public void BeginInit() { }
    public void EndInit() { }

    public void SaveImage(string imageFileName, ChartImageFormat format)
    {
      using (var stream = new FileStream(imageFileName, FileMode.Create, FileAccess.Write))
      {
        SaveImage(stream, format);
      }
    }

    public void SaveImage(Stream imageStream, ChartImageFormat format)
    {
      var size = ClientSize;
      using (var bitmap = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1)))
      {
        using (var g = Graphics.FromImage(bitmap))
        {
          Draw(g, new Rectangle(Point.Empty, bitmap.Size));
        }
        ImageFormat imageFormat = format switch
        {
          ChartImageFormat.Png => ImageFormat.Png,
          ChartImageFormat.Bmp => ImageFormat.Bmp,
          _ => ImageFormat.Jpeg,
        };
        bitmap.Save(imageStream, imageFormat);
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      Draw(e.Graphics, ClientRectangle);
      base.OnPaint(e);
    }

    /// <summary>Lays out the first area for the current size and data, without drawing.</summary>
    internal void LayoutNow()
    {
      using (var bitmap = new Bitmap(1, 1))
      using (var g = Graphics.FromImage(bitmap))
      {
        LayoutArea(g, ClientRectangle);
      }
    }

    private Color SeriesColor(Series series)
    {
      return series.Color.IsEmpty ? Palette[Series.IndexOf(series) % Palette.Length] : series.Color;
    }

    private bool LayoutArea(Graphics g, Rectangle bounds)
    {
      if (ChartAreas.Count == 0)
        return false;
      // Only the first chart area is laid out and drawn, and every enabled series is plotted in
      // it, whereas the library's chart draws each of its areas.
      var area = ChartAreas[0];
      var shown = Series.Where(x => x.Enabled).ToArray();

      // Data ranges in axis units
      double minX = double.NaN, maxX = double.NaN, minY = double.NaN, maxY = double.NaN;
      foreach (var point in shown.SelectMany(x => x.Points))
      {
        if (point.YValues.Length == 0 || !area.AxisX.IsValid(point.XValue) || !area.AxisY.IsValid(point.YValues[0]))
          continue;
        double x = area.AxisX.ToAxisUnits(point.XValue);
        double y = area.AxisY.ToAxisUnits(point.YValues[0]);
        minX = double.IsNaN(minX) ? x : Math.Min(minX, x);
        maxX = double.IsNaN(maxX) ? x : Math.Max(maxX, x);
        minY = double.IsNaN(minY) ? y : Math.Min(minY, y);
        maxY = double.IsNaN(maxY) ? y : Math.Max(maxY, y);
      }
      area.AxisX.Scale(minX, maxX);
      area.AxisY.Scale(minY, maxY);

      int legendWidth = 0;
      if (Legends.Count > 0 && shown.Length > 0)
      {
        legendWidth = (int)shown.Max(x => g.MeasureString(x.LegendText ?? "", Font).Width) + 34;
      }
      int labelWidth = (int)area.AxisY.Ticks().Select(x => g.MeasureString(area.AxisY.Label(x), Font).Width).DefaultIfEmpty(0f).Max();
      int fontHeight = Font.Height;

      int left = bounds.Left + Gap + labelWidth + TickLength;
      int top = bounds.Top + Gap + fontHeight / 2;
      int right = bounds.Right - Gap - legendWidth - (legendWidth > 0 ? Gap : 0);
      int bottom = bounds.Bottom - Gap - fontHeight - TickLength;
      plotRectangle = new Rectangle(left, top, Math.Max(right - left, 10), Math.Max(bottom - top, 10));
      legendRectangle = legendWidth > 0
        ? new Rectangle(plotRectangle.Right + Gap, top, legendWidth, shown.Length * (fontHeight + 4) + 6)
        : Rectangle.Empty;

      area.AxisX.pixelMin = plotRectangle.Left;
      area.AxisX.pixelMax = plotRectangle.Right;
      area.AxisY.pixelMin = plotRectangle.Bottom;
      area.AxisY.pixelMax = plotRectangle.Top;
      area.AxisX.laidOut = area.AxisY.laidOut = true;
      return true;
    }

    private void Draw(Graphics g, Rectangle bounds)
    {
      using (var background = new SolidBrush(BackColor))
      {
        g.FillRectangle(background, bounds);
      }
      if (!LayoutArea(g, bounds))
        return;

      var area = ChartAreas[0];
      Axis axisX = area.AxisX;
      Axis axisY = area.AxisY;
      var plot = plotRectangle;

      // Grid, ticks and labels
      var centerFormat = new StringFormat { Alignment = StringAlignment.Center };
      var rightFormat = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
      foreach (double tick in axisX.Ticks())
      {
        float x = axisX.pixelMin + (float)((tick - axisX.viewMin) / (axisX.viewMax - axisX.viewMin)) * (axisX.pixelMax - axisX.pixelMin);
        g.DrawLine(Pens.Gainsboro, x, plot.Top, x, plot.Bottom);
        g.DrawLine(Pens.Black, x, plot.Bottom, x, plot.Bottom + TickLength);
        g.DrawString(axisX.Label(tick), Font, Brushes.Black, x, plot.Bottom + TickLength, centerFormat);
      }
      foreach (double tick in axisY.Ticks())
      {
        float y = axisY.pixelMin + (float)((tick - axisY.viewMin) / (axisY.viewMax - axisY.viewMin)) * (axisY.pixelMax - axisY.pixelMin);
        g.DrawLine(Pens.Gainsboro, plot.Left, y, plot.Right, y);
        g.DrawLine(Pens.Black, plot.Left - TickLength, y, plot.Left, y);
        g.DrawString(axisY.Label(tick), Font, Brushes.Black, plot.Left - TickLength, y, rightFormat);
      }
      g.DrawRectangle(Pens.Black, plot);

      // Series
      var oldClip = g.Clip;
      var oldSmoothing = g.SmoothingMode;
      g.SetClip(plot);
      g.SmoothingMode = SmoothingMode.AntiAlias;
      foreach (var series in Series.Where(x => x.Enabled))
      {
        var points = series.Points
          .Where(p => p.YValues.Length > 0 && axisX.IsValid(p.XValue) && axisY.IsValid(p.YValues[0]))
          .Select(p => new PointF(axisX.ValueToPixel(p.XValue), axisY.ValueToPixel(p.YValues[0])))
          .ToArray();
        var color = SeriesColor(series);
        if (series.ChartType == SeriesChartType.FastLine)
        {
          if (points.Length > 1)
          {
            using (var pen = new Pen(color, series.BorderWidth))
            {
              g.DrawLines(pen, points);
            }
          }
        }
        else
        {
          using (var brush = new SolidBrush(color))
          {
            foreach (var point in points)
            {
              DrawMarker(g, brush, series.MarkerStyle, series.MarkerSize, point);
            }
          }
        }
      }
      g.SmoothingMode = oldSmoothing;
      g.Clip = oldClip;

      // Legend
      if (!legendRectangle.IsEmpty)
      {
        g.FillRectangle(Brushes.White, legendRectangle);
        g.DrawRectangle(Pens.Gray, legendRectangle);
        int y = legendRectangle.Top + 4;
        foreach (var series in Series.Where(x => x.Enabled))
        {
          using (var brush = new SolidBrush(SeriesColor(series)))
          {
            g.FillRectangle(brush, legendRectangle.Left + 5, y + Font.Height / 2 - 2, 20, 5);
          }
          g.DrawString(series.LegendText ?? "", Font, Brushes.Black, legendRectangle.Left + 29, y);
          y += Font.Height + 4;
        }
      }
    }

    private static void DrawMarker(Graphics g, Brush brush, MarkerStyle style, int size, PointF center)
    {
      float half = Math.Max(size, 2) / 2f;
      switch (style)
      {
        case MarkerStyle.Square:
          g.FillRectangle(brush, center.X - half, center.Y - half, half * 2, half * 2);
          break;
        case MarkerStyle.Diamond:
          g.FillPolygon(brush, new[]
          {
            new PointF(center.X, center.Y - half), new PointF(center.X + half, center.Y),
            new PointF(center.X, center.Y + half), new PointF(center.X - half, center.Y),
          });
          break;
        default:
          // A point series without a marker style is drawn with circles
          g.FillEllipse(brush, center.X - half, center.Y - half, half * 2, half * 2);
          break;
      }
    }
  }
}
