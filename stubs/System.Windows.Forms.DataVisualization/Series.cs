// Stand-in for Microsoft's System.Windows.Forms.DataVisualization (charting) assembly.
// Mono ships the assembly, but its Chart throws NotImplementedException, so the program
// is built against this small GDI+ implementation of the members it uses.

using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
  public class Series
  {
    internal Chart chart;
    private bool enabled = true;
    private string legendText;

    public Series()
    {
      Points = new DataPointCollection(this);
    }

    public string Name { get; set; }

    /// <summary>Text shown in the legend; the series name when not set.</summary>
    public string LegendText
    {
      get => string.IsNullOrEmpty(legendText) ? Name : legendText;
      set => legendText = value;
    }

    public SeriesChartType ChartType { get; set; } = SeriesChartType.FastLine;

    /// <summary>Colour of the series; Color.Empty takes the next colour of the chart's palette.</summary>
    public Color Color { get; set; } = Color.Empty;

    public int BorderWidth { get; set; } = 1;
    public int MarkerSize { get; set; } = 5;
    public MarkerStyle MarkerStyle { get; set; } = MarkerStyle.None;

    public bool Enabled
    {
      get => enabled;
      set
      {
        enabled = value;
        Invalidate();
      }
    }

    public DataPointCollection Points { get; }

    internal void Invalidate() => chart?.Invalidate();
  }

  public class SeriesCollection : Collection<Series>
  {
    private readonly Chart chart;

    internal SeriesCollection(Chart chart)
    {
      this.chart = chart;
    }

    public Series FindByName(string name) => this.FirstOrDefault(x => x.Name == name);

    protected override void InsertItem(int index, Series item)
    {
      if (string.IsNullOrEmpty(item.Name))
        item.Name = "Series" + (Count + 1);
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

    protected override void ClearItems()
    {
      foreach (var series in this)
        series.chart = null;
      base.ClearItems();
      chart.Invalidate();
    }
  }
}
