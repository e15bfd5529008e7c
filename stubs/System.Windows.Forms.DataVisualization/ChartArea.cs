// Stand-in for Microsoft's System.Windows.Forms.DataVisualization (charting) assembly.
// Mono ships the assembly, but its Chart throws NotImplementedException, so the program
// is built against this small GDI+ implementation of the members it uses.

using System.Collections.ObjectModel;

namespace System.Windows.Forms.DataVisualization.Charting
{
  /// <summary>The plot area with its two axes. The chart draws all its series in its first area.</summary>
  public class ChartArea
  {
    internal Chart chart;

    public ChartArea()
    {
      AxisX = new Axis(this, false);
      AxisY = new Axis(this, true);
    }

    public string Name { get; set; }
    public Axis AxisX { get; }
    public Axis AxisY { get; }

    /// <summary>Computes the automatic scales again from the current data.</summary>
    public void RecalculateAxesScale()
    {
      chart?.LayoutNow();
      Invalidate();
    }

    internal void EnsureLayout()
    {
      if (!AxisX.laidOut || !AxisY.laidOut)
        chart?.LayoutNow();
    }

    internal void Invalidate() => chart?.Invalidate();
  }

  public class ChartAreaCollection : Collection<ChartArea>
  {
    private readonly Chart chart;

    internal ChartAreaCollection(Chart chart)
    {
      this.chart = chart;
    }

    protected override void InsertItem(int index, ChartArea item)
    {
      if (string.IsNullOrEmpty(item.Name))
        item.Name = "ChartArea" + (Count + 1);
      item.chart = chart;
      base.InsertItem(index, item);
      chart.Invalidate();
    }

    protected override void RemoveItem(int index)
    {
      this[index].chart = null;
      base.RemoveItem(index);
      chart.Invalidate();
    }
  }
}
