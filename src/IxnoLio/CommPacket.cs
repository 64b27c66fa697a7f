namespace IxnoLio
{
    /// <summary>
    /// One line received on a serial port, or a no-reply alarm for that port.
    /// </summary>
    public class CommPacket
    {
        /// <summary>
        /// Name of the port the packet came from.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// The text of the line without its '\n'; null for a no-reply alarm.
        /// </summary>
        public string ReceivedString { get; set; }

        /// <summary>
        /// True when the port gave no complete line for the set number of timeouts in a row.
        /// </summary>
        public bool ConsecutiveNoReplyAlarm { get; set; }
    }
}
