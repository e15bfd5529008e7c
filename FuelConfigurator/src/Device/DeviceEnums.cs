namespace FuelConfigurator.Device
{
    /// <summary>
    /// Work mode of a double camera device (CMD_DCAM_WORK_MODE), the index in cbDcamMode
    /// </summary>
    public enum DCAM_MODE : byte
    {
        /// <summary> Mode not set </summary>
        NONE = 0,
        /// <summary> Volume of camera F minus volume of camera R (supply and return lines) </summary>
        DIFFERENCE = 1,
        /// <summary> Volume of camera F plus volume of camera R </summary>
        SUM = 2,
        /// <summary> Cameras counted separately </summary>
        SEPARATE = 3,
    }

    /// <summary>
    /// Main PCB type of the device (last byte of CMD_GET_UNIQUE_ID)
    /// </summary>
    public enum DevicePcbType : byte
    {
        /// <summary>
        /// Any other byte from CMD_GET_UNIQUE_ID is kept as an unnamed value of this enum.
        /// </summary>
        Unknown = 0,
    }

    /// <summary>
    /// Device types as the firmware names them ("RS_1.5.6", "CAN_1.5.9", "DCAN_1.5.9")
    /// </summary>
    public enum FuelProduct
    {
        /// <summary>
        /// Each name is the firmware's prefix before the underscore, for example CAN in
        /// "CAN_1.5.9".
        /// </summary>
        RS,
        CAN,
        DCAN,
    }

    /// <summary>
    /// Flow series on the main chart
    /// </summary>
    public enum FlowChartType
    {
        AssumedForward,
        AssumedBackward,
        AssumedTotal,
        CalibratedForward,
        CalibratedBackward,
        CalibratedTotal,
    }
}
