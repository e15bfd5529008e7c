// Stand-in for Microsoft's System.Windows.Forms.DataVisualization (charting) assembly.
// Mono ships the assembly, but its Chart throws NotImplementedException, so the program
// is built against this small GDI+ implementation of the members it uses.

using System.Collections.ObjectModel;

namespace System.Windows.Forms.DataVisualization.Charting
{
  public class DataPoint
  {
    internal Series series;

    public DataPoint(double xValue, double yValue)
    {
      XValue = xValue;
      YValues = new[] { yValue };
    }

    public double XValue { get; set; }
    public double[] YValues { get; set; }

    public void SetValueXY(double xValue, double yValue)
    {
      XValue = xValue;
      YValues = new[] { yValue };
      series?.Invalidate();
    }
  }

  public class DataPointCollection : Collection<DataPoint>
  {
    private readonly Series series;

    internal DataPointCollection(Series series)
    {
      this.series = series;
    }

    public int AddXY(double xValue, double yValue)
    {
      Add(new DataPoint(xValue, yValue));
      return Count - 1;
    }

    protected override void InsertItem(int index, DataPoint item)
    {
      item.series = series;
      base.InsertItem(index, item);
      series.Invalidate();
    }

    protected override void SetItem(int index, DataPoint item)
    {
      item.series = series;
      base.SetItem(index, item);
      series.Invalidate();
    }

    protected override void RemoveItem(int index)
    {
      base.RemoveItem(index);
      series.Invalidate();
    }

    protected override void ClearItems()
    {
      base.ClearItems();
      series.Invalidate();
    }
  }
}
