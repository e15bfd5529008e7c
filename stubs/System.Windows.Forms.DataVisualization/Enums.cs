// Stand-in for Microsoft's System.Windows.Forms.DataVisualization (charting) assembly.
// Mono ships the assembly, but its Chart throws NotImplementedException, so the program
// is built against this small GDI+ implementation of the members it uses.

namespace System.Windows.Forms.DataVisualization.Charting
{
  public enum SeriesChartType
  {
    Point,
    FastLine,
  }

  public enum MarkerStyle
  {
    None,
    Square,
    Circle,
    Diamond,
  }

  public enum ChartImageFormat
  {
    Jpeg,
    Png,
    Bmp,
  }
}
