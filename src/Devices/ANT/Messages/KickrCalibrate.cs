/*
 * Builds a three-packet burst message for the device control page, stamped with a sequence number.
 * Each GetMessage call produces a new payload with the next number.
 */
namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public class KickrCalibrate : BaseMessage
    {
        #region Fields

        /// <summary>
        /// Static, so one counter is shared by every KickrCalibrate instance and advances once per
        /// GetMessage call. In the default unchecked context it wraps from 255 back to 0.
        /// </summary>
        private static byte _commandSequenceTx;

        private const byte AntplusReserved = 0;

        #endregion

        #region Properties

        /// <summary>
        /// The 24-byte payload fills three 8-byte burst packets.
        /// </summary>
        protected byte PacketCount
        {
            get { return 3; }
        }

        #endregion

        #region Constructors

        public KickrCalibrate(byte channel) : base(channel)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The post-increment writes the current counter value into the third byte, so two messages
        /// built in a row carry consecutive numbers.
        /// </summary>
        public override ANTMessage GetMessage()
        {
            // Build payload
            var payload = new byte[]{
                0x48,                   // 1 Common data page
                0x49,	                // 2 Device control page
                _commandSequenceTx++,   // 3 Command sequence transmit counter
                PacketCount,            // 4 Packet count
                AntplusReserved,        // 5
                AntplusReserved,        // 6
                AntplusReserved,        // 7
                AntplusReserved,        // 8
                AntplusReserved,        // 9
                AntplusReserved,        // 10
                AntplusReserved,        // 11
                AntplusReserved,        // 12
                AntplusReserved,        // 13
                AntplusReserved,        // 14
                AntplusReserved,        // 15
                AntplusReserved,        // 16
                AntplusReserved,        // 17
                AntplusReserved,        // 18
                AntplusReserved,        // 19
                AntplusReserved,        // 20
                AntplusReserved,        // 21
                AntplusReserved,        // 22
                AntplusReserved,        // 23
                AntplusReserved,        // 24
            };

            // The message is sent with the broadcast data id. Size is taken from the array length,
            // so adding or removing payload bytes keeps it consistent.
            return new ANTBurstMessage()
            {
                // Set message id
                Id = (byte)ANTMessageId.BROADCAST_DATA_0x50,
                // Set message size
                Size = (byte)payload.Length,
                // Set message content
                Data = payload,
                // Set channel number
                Channel = Channel
            };
        }

        #endregion
    }
}
