// Stand-in for Microsoft's System.Windows.Forms.DataVisualization (charting) assembly.
// Mono ships the assembly, but its Chart throws NotImplementedException, so the program
// is built against this small GDI+ implementation of the members it uses.

using System.Collections.ObjectModel;

namespace System.Windows.Forms.DataVisualization.Charting
{
  /// <summary>A legend: the chart draws the names of its shown series at the right when it has one.</summary>
  public class Legend
  {
    public string Name { get; set; }
  }

  public class LegendCollection : Collection<Legend>
  {
    private readonly Chart chart;

    internal LegendCollection(Chart chart)
    {
      this.chart = chart;
    }

    protected override void InsertItem(int index, Legend item)
    {
      if (string.IsNullOrEmpty(item.Name))
        item.Name = "Legend" + (Count + 1);
      base.InsertItem(index, item);
      chart.Invalidate();
    }

    protected override void RemoveItem(int index)
    {
      base.RemoveItem(index);
      chart.Invalidate();
    }
  }
}
