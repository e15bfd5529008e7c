namespace FuelConfigurator.Database
{
    /// <summary>
    /// Flowmap rows offered for correction
    /// </summary>
    public static class AutoCalibratingControllerConfig
    {
        /// <summary>
        /// Flowrates of the six flowmap rows of the standard table (see Flowmap.Reset())
        /// </summary>
        public static readonly double[] BaseFlowrates = { 1.0, 2.0, 4.0, 8.0, 20.0, 50.0 };
    }
}
