using System.Windows.Forms.DataVisualization.Charting;

namespace FuelConfigurator.Controls
{
    /// <summary>The flow chart: a Chart drawn double-buffered, so that frequent updates don't flicker.</summary>
    public class ChartDoubleBuffered : Chart
    {
        public ChartDoubleBuffered()
        {
            DoubleBuffered = true;
        }
    }
}
