/*
 * Turns hall-sensor state packets into a flow rate. A 5-byte packet carries a 24-bit device
 * timestamp and a state byte at index 3. A 1-byte packet carries only the state byte and is timed
 * with a local stopwatch in milliseconds. When exactly one sensor is active, the time since the
 * previous pulse is stored on that sensor. The sum of the three sensors' latest intervals then
 * gives MomentaryFlow, which also feeds SmoothedFlow.
 */
using Fenvato.MathUtils;
using System.Diagnostics;

namespace FuelConfigurator.DirectFlowTest
{
  public class DirectFlowProcessor
  {
    private readonly Stopwatch internalTimer = Stopwatch.StartNew();

    public readonly HallHandler Hall1 = new HallHandler();
    public readonly HallHandler Hall2 = new HallHandler();
    public readonly HallHandler Hall3 = new HallHandler();

    public float MomentaryFlow { get; private set; }
    public float SmoothedFlow { get; private set; }
    public uint CurrentTime { get; set; }

    private uint lastImpTime;

    public void ProcessData(byte[] buffer)
    {
      void getHallStates(byte bt)
      {
        Hall1.State = ((bt & (int)hall_dev.HALL_1_SENSOR) > 0) ? 1 : 0;
        Hall2.State = ((bt & (int)hall_dev.HALL_2_SENSOR) > 0) ? 1 : 0;
        Hall3.State = ((bt & (int)hall_dev.HALL_3_SENSOR) > 0) ? 1 : 0;
      }

      // For any other length the sensor states and CurrentTime stay as they were, and the flow
      // math below runs on them again.
      if (buffer.Length == 5)
      {
        CurrentTime = ByteReader.GetUInt24(buffer, 0);
        getHallStates(buffer[3]);
      }
      else if (buffer.Length == 1)
      {
        CurrentTime = (uint)internalTimer.ElapsedMilliseconds;
        getHallStates(buffer[0]);
      }

      // Only a reading with exactly one active sensor counts as a pulse. Readings with none or
      // several active leave MomentaryFlow unchanged.
      if (Hall1.State + Hall2.State + Hall3.State == 1)
      {
        if (Hall1.State == 1)
        {
          Hall1.ImpTime = (CurrentTime - lastImpTime) & 0xFFFFFF; // the device time is 24-bit
          lastImpTime = CurrentTime;
        }
        else if (Hall2.State == 1)
        {
          Hall2.ImpTime = (CurrentTime - lastImpTime) & 0xFFFFFF;
          lastImpTime = CurrentTime;
        }
        else if (Hall3.State == 1)
        {
          Hall3.ImpTime = (CurrentTime - lastImpTime) & 0xFFFFFF;
          lastImpTime = CurrentTime;
        }

        uint impTimeSum = Hall1.ImpTime + Hall2.ImpTime + Hall3.ImpTime;
        // A sum under 10 returns before smoothing, so neither flow value changes.
        if (impTimeSum < 10)
          return;
        const float FlowCoeff = 36000f;
        // For example, intervals summing to 360 give a MomentaryFlow of 100.
        MomentaryFlow = FlowCoeff / impTimeSum;
      }

      const int IntervalCount = 21;
      // The weight of the old value grows with the flow. At a MomentaryFlow of 210 the weight is
      // 10, so the result is (old * 10 + 210) / 11.
      float smoothingWeight = MomentaryFlow / IntervalCount;
      SmoothedFlow = (SmoothedFlow * smoothingWeight + MomentaryFlow) / (smoothingWeight + 1);
    }
  }
}
