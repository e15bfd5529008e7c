using System;
using System.Threading;
using System.Windows.Forms;
using Fenvato.SerialPortHandler;
using FuelConfigurator.Controls;

namespace FuelConfigurator.DirectFlowTest
{
  /// <summary>
  /// Hall test (realtime mode): the device streams its hall sensor states one byte per change.
  /// The form feeds the bytes to <see cref="DirectFlowProcessor"/>, shows its flows and the three sensors,
  /// and closes itself when the device's realtime period is over.
  /// </summary>
  public partial class DirectFlowForm : Form
  {
    private const byte RESPONSE_HEADER = 0x23;
    private const byte ALT_RESPONSE_HEADER = 0x3E;

    private readonly DirectFlowProcessor processor = new DirectFlowProcessor();
    private int receivedBytes;
    private int secondsLeft;

    public DirectFlowForm()
    {
      InitializeComponent();
    }

    /// <summary>Handler of SerialPortHandler.OnDataReceived (port thread).</summary>
    public void SerialPort_DataReceived(object sender, BytesEventArgs e)
    {
      // Runs on the port thread. The UI reads the processor only from refreshTimer.
      var buffer = e.Buffer;
      if (buffer == null || buffer.Length == 0)
        return;

      // The device's answer to the switch command is a usual packet, not a hall state
      if (buffer.Length > 3 && (buffer[0] == RESPONSE_HEADER || buffer[0] == ALT_RESPONSE_HEADER))
        return;

      // One byte per hall state; the port may hand over several of them at once
      foreach (var state in buffer)
      {
        // Each byte goes in alone, so the processor takes its one-byte path and stamps it with its
        // own stopwatch. Bytes of one chunk therefore get almost the same time.
        processor.ProcessData(new[] { state });
      }
      // Uses Interlocked because the port thread adds while the UI timer displays. A chunk dropped
      // above as a response is not counted.
      Interlocked.Add(ref receivedBytes, buffer.Length);
    }

    /// <summary>Closes the form after <paramref name="seconds"/>, counting down in the title.</summary>
    public void StartClosingTimer(int seconds)
    {
      // A value of zero or less closes the form on the first tick, one second later.
      secondsLeft = seconds;
      UpdateTitle();
      closingTimer.Start();
    }

    private void closingTimer_Tick(object sender, EventArgs e)
    {
      secondsLeft--;
      UpdateTitle();
      if (secondsLeft <= 0)
      {
        closingTimer.Stop();
        Close();
      }
    }

    private void UpdateTitle()
    {
      Text = $"Тест датчиків Холла — залишилось {secondsLeft} с";
    }

    private void refreshTimer_Tick(object sender, EventArgs e)
    {
      // Runs every 50 ms on the UI thread and shows the processor values as they stand at that
      // moment.
      gaugeMomentaryFlow.Value = processor.MomentaryFlow;
      gaugeMomentaryFlow.Text = $"{processor.MomentaryFlow:F1} л/год";
      scaleSmoothedFlow.Value = processor.SmoothedFlow;
      lSmoothedFlow.Text = $"Згладжений потік: {processor.SmoothedFlow:F1} л/год";

      ShowHall(ledHall1, lHall1, 1, processor.Hall1);
      ShowHall(ledHall2, lHall2, 2, processor.Hall2);
      ShowHall(ledHall3, lHall3, 3, processor.Hall3);

      lReceived.Text = $"Отримано байтів: {receivedBytes}";
    }

    private static void ShowHall(Led led, Label label, int number, HallHandler hall)
    {
      // The LED is lit only for state 1.
      led.On = hall.State == 1;
      label.Text = $"Датчик {number}: {hall.State}   час імпульсу {hall.ImpTime} мс";
    }
  }
}
