/*
 * Draws a rotating number scale: the labels fan around the bottom centre of the control and turn
 * so that Value sits under a fixed vertical pointer line. One value unit equals one degree of
 * rotation, so the labels are Step degrees apart. The Value setter clamps the value to
 * Minimum..Maximum and repaints. Only labels from about 3.5 steps below Value to 4.3 steps above
 * it are drawn, and they are cut to the Minimum..Maximum range.
 */
using Fenvato.MathUtils;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace FuelConfigurator.DirectFlowTest
{
  public partial class RotatingScale : Control
  {
    readonly StringFormat format = new StringFormat()
    {
      Alignment = StringAlignment.Center
    };

    float _value;
    public float Value
    {
      get => _value;
      set
      {
        _value = MathUtils.Clamp(value, Minimum, Maximum);
        Invalidate();
      }
    }
    public int Minimum { get; set; } = 0;
    public int Maximum { get; set; } = 1_000;
    public int Step { get; internal set; } = 10;

    public RotatingScale()
    {
      InitializeComponent();
      DoubleBuffered = true;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      var g = e.Graphics;
      g.TranslateTransform(this.Width / 2, Height - 1);

      int minAdd = MathUtils.RoundToDivisible(Value - 3.5 * Step, 10);
      int maxAdd = MathUtils.RoundToDivisible(Value + 4.3 * Step, 10);
      int from = MathUtils.Max(Minimum, minAdd);
      int to = MathUtils.Min(Maximum, maxAdd);
      // The label for "from" sits (from - Value) degrees off the pointer, so every label i ends up
      // at i - Value degrees. With Value 125, Step 10 and from 90, the first label is at -35
      // degrees and label 120 is at -5 degrees.
      float shift = from - Value;

      var clipState = g.Save();
      g.RotateTransform(angle: shift);
      for (var i = from; i <= to; i += Step)
      {
        g.DrawString(
          s: i.ToString(),
          font: Font,
          brush: Brushes.Black,
          x: 0,
          y: -Height * 0.98f,
          format: format);
        g.RotateTransform(Step);
      }
      g.Restore(clipState);

      g.DrawLine(Pens.Black, 0, -1, 0, -Height * 0.8f);
      g.ResetTransform();
    }
  }
}
