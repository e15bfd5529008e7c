using System.Windows.Forms;

namespace FuelConfigurator.Controls
{
    /// <summary>The devices grid: a DataGridView drawn double-buffered, so that frequent updates don't flicker.</summary>
    public class DataGridViewDoubleBuffered : DataGridView
    {
        public DataGridViewDoubleBuffered()
        {
            DoubleBuffered = true;
        }
    }
}
