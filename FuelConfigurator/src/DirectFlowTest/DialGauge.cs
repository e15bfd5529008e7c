/*
 * Draws a dial gauge control: a gray border, a caption strip along the bottom that shows Text,
 * and, above it, ticks, labels and a needle fanned around a pivot. The Value setter clamps the
 * value and repaints, and a change of Text also repaints. OnPaint maps Minimum to -50 degrees and
 * Maximum to +50 degrees, so the whole range takes a 100-degree arc. It does this with Graphics
 * transforms: it saves the pivot state before rotating through the ticks and restores it before
 * drawing the needle.
 */
using Fenvato.MathUtils;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FuelConfigurator.DirectFlowTest
{
  public partial class DialGauge : Control
  {
    readonly StringFormat format = new StringFormat()
    {
      Alignment = StringAlignment.Center
    };
    static readonly Font _serialFont = new Font(SystemFonts.MenuFont.FontFamily, 19);
    static readonly Pen ArrowPen = new Pen(color: Color.Black, width: 2);
    static readonly StringFormat stringFormatCenter = new StringFormat()
    {
      Alignment = StringAlignment.Center,
      LineAlignment = StringAlignment.Center,
    };

    float _value;
    float _lastValue;
    public float Value
    {
      get => this._value;
      set
      {
        this._lastValue = value;
        this._value = MathUtils.Clamp(value, Minimum, Maximum);
        Invalidate();
      }
    }
    public float Minimum { get; set; } = 0;
    public float Maximum { get; set; } = 100;
    public float Step { get; internal set; } = 10;
    public int Rounding { get; internal set; } = 0;

    public DialGauge()
    {
      InitializeComponent();
      DoubleBuffered = true;

      TextChanged += (o, e) => Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      if (!Visible)
        return;

      var g = e.Graphics;
      if (g.CompositingQuality != CompositingQuality.HighQuality)
        g.CompositingQuality = CompositingQuality.HighQuality;

      // Degrees of arc per value unit, so the range always spans 100 degrees. With Minimum 0 and
      // Maximum 200, scale is 0.5 and a Step of 20 turns 10 degrees per tick.
      float scale = 100f / (Maximum - Minimum);

      //Draw Border
      g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);

      // Moves the origin to the top edge of the 36-pixel caption strip at the bottom of the
      // control.
      g.TranslateTransform(0, Height - 36);
      var rect = new Rectangle(0, 0, this.Width, 36);
      g.DrawLine(Pens.DimGray, 0, 0, Width, 0);
      g.DrawString(Text, _serialFont, Brushes.Black, rect, stringFormatCenter);
      // With an empty Text only the border and the caption strip are drawn, and the dial is
      // skipped.
      if (Text == "")
      {
        g.ResetTransform();
        return;
      }

      // Sets the needle pivot at the horizontal centre, 3 pixels above the caption strip.
      g.TranslateTransform(this.Width / 2, -3);
      g.FillEllipse(Brushes.Black, -5, -6, 11, 11);
      // Holds the unrotated pivot state so the needle angle can be measured from straight up, not
      // from the last tick.
      var centre = g.Save();
      g.RotateTransform(-50);
      // The extra half step lets the tick at Maximum still be drawn when the float sum of steps
      // lands slightly above Maximum.
      var maximumPlusStep = Maximum + Step / 2;
      var tickStartY = -Height * 0.55f;
      var tickEndY = -Height * 0.61f;
      var labelY = -Height * 0.74f;
      for (var i = Minimum; i <= maximumPlusStep; i += Step)
      {
        g.DrawLine(Pens.DimGray, 0, tickStartY, 0, tickEndY);
        g.DrawString(
          s: (MathUtils.Round(i, Rounding)).ToString(),
          font: this.Font,
          brush: Brushes.Black,
          x: 0,
          y: labelY,
          format: format);
        g.RotateTransform(Step * scale);
      }

      // Needle angle from the first tick. With range 0..100 and Value 25, fi is 25, so the needle
      // is drawn at -25 degrees.
      var fi = (Value - Minimum) * scale;
      g.Restore(centre);
      g.RotateTransform(-50 + fi);
      g.DrawLine(ArrowPen, 0, 0, 0, -Height * 0.5f);

      g.ResetTransform();
    }
  }
}
