namespace FuelConfigurator.DirectFlowTest
{
  partial class DirectFlowForm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.gaugeMomentaryFlow = new FuelConfigurator.DirectFlowTest.DialGauge();
      this.scaleSmoothedFlow = new FuelConfigurator.DirectFlowTest.RotatingScale();
      this.lSmoothedFlow = new System.Windows.Forms.Label();
      this.ledHall1 = new FuelConfigurator.Controls.Led();
      this.ledHall2 = new FuelConfigurator.Controls.Led();
      this.ledHall3 = new FuelConfigurator.Controls.Led();
      this.lHall1 = new System.Windows.Forms.Label();
      this.lHall2 = new System.Windows.Forms.Label();
      this.lHall3 = new System.Windows.Forms.Label();
      this.lReceived = new System.Windows.Forms.Label();
      this.closingTimer = new System.Windows.Forms.Timer(this.components);
      this.refreshTimer = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      //
      // gaugeMomentaryFlow
      //
      this.gaugeMomentaryFlow.Location = new System.Drawing.Point(12, 12);
      this.gaugeMomentaryFlow.Name = "gaugeMomentaryFlow";
      this.gaugeMomentaryFlow.Size = new System.Drawing.Size(320, 260);
      this.gaugeMomentaryFlow.Minimum = 0;
      this.gaugeMomentaryFlow.Maximum = 200;
      this.gaugeMomentaryFlow.Step = 50;
      this.gaugeMomentaryFlow.Text = "";
      //
      // scaleSmoothedFlow
      //
      this.scaleSmoothedFlow.Location = new System.Drawing.Point(344, 12);
      this.scaleSmoothedFlow.Name = "scaleSmoothedFlow";
      this.scaleSmoothedFlow.Size = new System.Drawing.Size(320, 150);
      //
      // lSmoothedFlow
      //
      this.lSmoothedFlow.AutoSize = true;
      this.lSmoothedFlow.Location = new System.Drawing.Point(344, 170);
      this.lSmoothedFlow.Name = "lSmoothedFlow";
      this.lSmoothedFlow.Text = "Згладжений потік:";
      //
      // ledHall1, ledHall2, ledHall3
      //
      this.ledHall1.Location = new System.Drawing.Point(344, 200);
      this.ledHall1.Name = "ledHall1";
      this.ledHall1.Size = new System.Drawing.Size(18, 18);
      this.ledHall2.Location = new System.Drawing.Point(344, 226);
      this.ledHall2.Name = "ledHall2";
      this.ledHall2.Size = new System.Drawing.Size(18, 18);
      this.ledHall3.Location = new System.Drawing.Point(344, 252);
      this.ledHall3.Name = "ledHall3";
      this.ledHall3.Size = new System.Drawing.Size(18, 18);
      //
      // lHall1, lHall2, lHall3
      //
      this.lHall1.AutoSize = true;
      this.lHall1.Location = new System.Drawing.Point(368, 201);
      this.lHall1.Name = "lHall1";
      this.lHall1.Text = "Датчик 1";
      this.lHall2.AutoSize = true;
      this.lHall2.Location = new System.Drawing.Point(368, 227);
      this.lHall2.Name = "lHall2";
      this.lHall2.Text = "Датчик 2";
      this.lHall3.AutoSize = true;
      this.lHall3.Location = new System.Drawing.Point(368, 253);
      this.lHall3.Name = "lHall3";
      this.lHall3.Text = "Датчик 3";
      //
      // lReceived
      //
      this.lReceived.AutoSize = true;
      this.lReceived.Location = new System.Drawing.Point(12, 284);
      this.lReceived.Name = "lReceived";
      this.lReceived.Text = "Отримано байтів: 0";
      //
      // closingTimer
      //
      this.closingTimer.Interval = 1000;
      this.closingTimer.Tick += new System.EventHandler(this.closingTimer_Tick);
      //
      // refreshTimer
      //
      this.refreshTimer.Enabled = true;
      this.refreshTimer.Interval = 50;
      this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
      //
      // DirectFlowForm
      //
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(676, 310);
      this.Controls.Add(this.gaugeMomentaryFlow);
      this.Controls.Add(this.scaleSmoothedFlow);
      this.Controls.Add(this.lSmoothedFlow);
      this.Controls.Add(this.ledHall1);
      this.Controls.Add(this.ledHall2);
      this.Controls.Add(this.ledHall3);
      this.Controls.Add(this.lHall1);
      this.Controls.Add(this.lHall2);
      this.Controls.Add(this.lHall3);
      this.Controls.Add(this.lReceived);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DirectFlowForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Тест датчиків Холла";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private DialGauge gaugeMomentaryFlow;
    private RotatingScale scaleSmoothedFlow;
    private System.Windows.Forms.Label lSmoothedFlow;
    private FuelConfigurator.Controls.Led ledHall1;
    private FuelConfigurator.Controls.Led ledHall2;
    private FuelConfigurator.Controls.Led ledHall3;
    private System.Windows.Forms.Label lHall1;
    private System.Windows.Forms.Label lHall2;
    private System.Windows.Forms.Label lHall3;
    private System.Windows.Forms.Label lReceived;
    private System.Windows.Forms.Timer closingTimer;
    private System.Windows.Forms.Timer refreshTimer;
  }
}
