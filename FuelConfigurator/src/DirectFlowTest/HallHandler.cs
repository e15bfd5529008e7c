namespace FuelConfigurator.DirectFlowTest
{
  /// <summary>
  /// One hall sensor in the realtime stream of the device
  /// </summary>
  public class HallHandler
  {
    /// <summary>1 - sensor is on, 0 - off</summary>
    public int State { get; set; }

    /// <summary>Time since the previous impulse of any sensor, ms</summary>
    public uint ImpTime { get; set; }
  }
}
