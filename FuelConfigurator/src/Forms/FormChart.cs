using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using FuelConfigurator.Controls;

namespace FuelConfigurator
{
    /// <summary>
    /// A separate chart window. MainForm shows the flowmap test in it (for each tested flow the device answers
    /// the flow and the coefficient it would use; the flow axis is logarithmic). AddFromByte draws the realtime
    /// stream byte by byte (one trace per chosen bit). Closing the window hides it, so that it can be shown again.
    /// </summary>
    public class FormChart : Form
    {
        private const string XY_SERIES_NAME = "Коефіцієнт від потоку (л/год)";
        /// <summary>
        /// A series never holds more than this many points. The oldest are dropped first, so a long
        /// realtime stream keeps memory and redraw time bounded.
        /// </summary>
        private const int MAX_POINTS_IN_SERIES = 3000;
        /// <summary>
        /// Trace i moves between i*1.5 and i*1.5+1, which leaves a 0.5 gap to the next trace. For
        /// example, the third chosen bit toggles between 3 and 4.
        /// </summary>
        private const double BIT_TRACES_SPACING = 1.5;

        private readonly ChartDoubleBuffered chart;
        private readonly Stopwatch bytesStopwatch = new Stopwatch();

        public FormChart()
        {
            Text = "Графік";
            ClientSize = new Size(800, 480);
            StartPosition = FormStartPosition.CenterScreen;

            chart = new ChartDoubleBuffered { Dock = DockStyle.Fill };
            chart.ChartAreas.Add(new ChartArea());
            chart.Legends.Add(new Legend());
            Controls.Add(chart);
        }

        public void SetXLog(bool isLogarithmic)
        {
            chart.ChartAreas[0].AxisX.IsLogarithmic = isLogarithmic;
        }

        public void AddXY(double x, double y)
        {
            // The series is looked up by name, so after ClearChart the first call creates it again
            // and later calls append to it.
            Series series = chart.Series.FindByName(XY_SERIES_NAME);
            if (series == null)
            {
                series = new Series
                {
                    Name = XY_SERIES_NAME,
                    ChartType = SeriesChartType.Point,
                    MarkerStyle = MarkerStyle.Diamond,
                    MarkerSize = 7
                };
                chart.Series.Add(series);
            }
            series.Points.AddXY(x, y);
        }

        public void ClearChart()
        {
            chart.Series.Clear();
            // Reset also stops the stopwatch, so the next AddFromByte starts its time axis at 0
            // again.
            bytesStopwatch.Reset();
        }

        /// <summary>
        /// Adds one byte of the realtime stream: every bit of <paramref name="bits"/> is a trace of 0/1 over time
        /// (seconds from the first byte), each trace raised above the previous one.
        /// </summary>
        public void AddFromByte(byte value, int[] bits)
        {
            // Time counts from the first byte after the form is created or the chart is cleared.
            if (!bytesStopwatch.IsRunning)
            {
                bytesStopwatch.Start();
            }
            double time = bytesStopwatch.ElapsedMilliseconds / 1000d;

            for (int i = 0; i < bits.Length; i++)
            {
                // The series is named by the bit number, but its height comes from the position in
                // bits. The same bit passed at another position draws at another height in the
                // same series.
                string name = "Біт " + bits[i];
                Series series = chart.Series.FindByName(name);
                if (series == null)
                {
                    series = new Series { Name = name, ChartType = SeriesChartType.FastLine, BorderWidth = 2 };
                    chart.Series.Add(series);
                }

                // Example: value 0x24 with bits {2, 5}. Bit 2 is 1, giving 1 + 0 = 1. Bit 5 is 1,
                // giving 1 + 1.5 = 2.5.
                double level = ((value >> bits[i]) & 1) + i * BIT_TRACES_SPACING;
                DataPointCollection points = series.Points;
                int count = points.Count;
                // On a level change, two points share one time, so FastLine draws a vertical step
                // rather than a slope between samples.
                if (count > 0 && points[count - 1].YValues[0] != level)
                {
                    // vertical edge of the step
                    points.AddXY(time, points[count - 1].YValues[0]);
                    points.AddXY(time, level);
                }
                else if (count > 1 && points[count - 2].YValues[0] == level)
                {
                    // the level goes on: stretch its last point
                    points[count - 1].SetValueXY(time, level);
                }
                else
                {
                    // This also runs right after an edge, where the last point is the top of the
                    // edge; moving that point would slant the step.
                    points.AddXY(time, level);
                }

                // Trimming runs after each byte. An edge adds two points, so the time span kept
                // shrinks when the bit toggles often.
                while (points.Count > MAX_POINTS_IN_SERIES)
                {
                    points.RemoveAt(0);
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user becomes Hide. Other reasons, such as application exit or
            // Windows shutdown, let the form close so the program can end.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
