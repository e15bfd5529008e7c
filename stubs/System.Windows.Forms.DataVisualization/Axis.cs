// Stand-in for Microsoft's System.Windows.Forms.DataVisualization (charting) assembly.
// Mono ships the assembly, but its Chart throws NotImplementedException, so the program
// is built against this small GDI+ implementation of the members it uses.

using System.Collections.Generic;

namespace System.Windows.Forms.DataVisualization.Charting
{
  public class Axis
  {
    private readonly ChartArea area;
    private readonly bool vertical;
    private double minimum = double.NaN;
    private double maximum = double.NaN;
    private double interval;
    private double intervalOffset;
    private bool isLogarithmic;

    // The scale of the last layout, in axis units (log10 of the values on a logarithmic axis),
    // and the pixel positions of its ends.
    internal double viewMin = 0d;
    internal double viewMax = 1d;
    internal double viewInterval = 0.2d;
    internal float pixelMin;
    internal float pixelMax;
    internal bool laidOut;

    internal Axis(ChartArea area, bool vertical)
    {
      this.area = area;
      this.vertical = vertical;
    }

    /// <summary>Lowest value of the axis; NaN = automatic (then reads the value of the last layout).</summary>
    public double Minimum
    {
      get => double.IsNaN(minimum) ? FromAxisUnits(viewMin) : minimum;
      set { minimum = value; area.Invalidate(); }
    }

    /// <summary>Highest value of the axis; NaN = automatic (then reads the value of the last layout).</summary>
    public double Maximum
    {
      get => double.IsNaN(maximum) ? FromAxisUnits(viewMax) : maximum;
      set { maximum = value; area.Invalidate(); }
    }

    /// <summary>Distance between labels and grid lines (decades on a logarithmic axis); 0 = automatic.</summary>
    public double Interval
    {
      get => interval;
      set { interval = value; area.Invalidate(); }
    }

    /// <summary>Shift of the first label from Minimum.</summary>
    public double IntervalOffset
    {
      get => intervalOffset;
      set { intervalOffset = value; area.Invalidate(); }
    }

    public bool IsLogarithmic
    {
      get => isLogarithmic;
      set { isLogarithmic = value; area.Invalidate(); }
    }

    /// <summary>Converts a pixel position in the chart (X for AxisX, Y for AxisY) to an axis value.</summary>
    public double PixelPositionToValue(double position)
    {
      area.EnsureLayout();
      double scaled = viewMin + (position - pixelMin) / (pixelMax - pixelMin) * (viewMax - viewMin);
      return FromAxisUnits(scaled);
    }

    internal float ValueToPixel(double value)
    {
      double pixel = pixelMin + (ToAxisUnits(value) - viewMin) / (viewMax - viewMin) * (pixelMax - pixelMin);
      return (float)Math.Max(-1e6, Math.Min(1e6, pixel));
    }

    internal bool IsValid(double value) => !double.IsNaN(value) && !double.IsInfinity(value) && (!isLogarithmic || value > 0d);

    internal double ToAxisUnits(double value) => isLogarithmic ? Math.Log10(value) : value;

    internal double FromAxisUnits(double value) => isLogarithmic ? Math.Pow(10d, value) : value;

    /// <summary>Fixes the scale from the range of the data (in axis units; NaN when there is no data).</summary>
    internal void Scale(double dataMin, double dataMax)
    {
      if (double.IsNaN(dataMin))
      {
        dataMin = 0d;
        dataMax = 1d;
      }
      if (vertical && !isLogarithmic)
      {
        // Like Microsoft's chart, the value axis starts from zero
        dataMin = Math.Min(dataMin, 0d);
        dataMax = Math.Max(dataMax, 0d);
      }

      bool autoMin = double.IsNaN(minimum) || (isLogarithmic && minimum <= 0d);
      bool autoMax = double.IsNaN(maximum) || (isLogarithmic && maximum <= 0d);
      double lo = autoMin ? dataMin : ToAxisUnits(minimum);
      double hi = autoMax ? dataMax : ToAxisUnits(maximum);
      if (hi <= lo)
      {
        if (autoMax)
          hi = lo + 1d;
        else
          lo = hi - 1d;
      }

      double step = interval;
      if (step <= 0d || double.IsNaN(step))
      {
        step = isLogarithmic ? Math.Max(1d, Math.Ceiling((hi - lo) / 8d)) : NiceStep((hi - lo) / 6d);
      }
      if (autoMin)
        lo = Math.Floor(lo / step) * step;
      if (autoMax)
        hi = Math.Ceiling(hi / step) * step;
      if (hi <= lo)
        hi = lo + step;

      viewMin = lo;
      viewMax = hi;
      viewInterval = step;
    }

    private static double NiceStep(double rough)
    {
      double magnitude = Math.Pow(10d, Math.Floor(Math.Log10(rough)));
      double norm = rough / magnitude;
      if (norm < 1.5d)
        return magnitude;
      if (norm < 3d)
        return 2d * magnitude;
      if (norm < 7d)
        return 5d * magnitude;
      return 10d * magnitude;
    }

    /// <summary>Positions (in axis units) of the labels and grid lines of the last scale.</summary>
    internal IEnumerable<double> Ticks()
    {
      double step = viewInterval;
      double first = viewMin + intervalOffset;
      if (first < viewMin)
        first += Math.Ceiling((viewMin - first) / step - 1e-9) * step;
      for (int i = 0; i < 1000; i++)
      {
        double tick = first + i * step;
        if (tick > viewMax + step * 1e-9)
          yield break;
        yield return tick;
      }
    }

    internal string Label(double tick)
    {
      if (isLogarithmic)
        return FromAxisUnits(tick).ToString("G4");
      int decimals = Math.Max(0, Math.Min(6, -(int)Math.Floor(Math.Log10(viewInterval) + 1e-9)));
      double value = Math.Round(tick, decimals);
      return (value == 0d ? 0d : value).ToString("F" + decimals);
    }
  }
}
