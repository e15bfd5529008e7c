namespace FuelConfigurator
{
    /// <summary>
    /// Positions of the header bytes in an F2 packet
    /// </summary>
    public enum HeaderBytes
    {
        /// <summary>
        /// Offsets from the start of the packet: id first, then device address, then command.
        /// </summary>
        H_PACKET_ID = 0,
        H_PACKET_DEVICE_ADDR = 1,
        H_PACKET_COMMAND = 2,
    }

    /// <summary>
    /// Packet id (first byte) of the F2 packets, see F2CommunicationHandler.RESPONCE_HEADER
    /// </summary>
    public enum F2_header_id : byte
    {
        H_PACKET_DEVICE_RESPONSE = 0x23,
    }

    /// <summary>
    /// Hall sensor bits of hall_states (camera F), as DirectFlowProcessor reads them
    /// </summary>
    public enum hall_dev
    {
        HALL_1_SENSOR = 0x10,
        HALL_2_SENSOR = 0x01,
        HALL_3_SENSOR = 0x02,
    }
}
