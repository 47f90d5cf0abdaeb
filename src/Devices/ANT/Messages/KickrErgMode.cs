/*
 * Builds a burst message that carries a target power for ERG mode and stamps it with this class's
 * own sequence counter.
 */
namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public class KickrErgMode : BaseMessage
    {
        /// <summary>
        /// Fixed at construction, so a new message object is needed for each new target.
        /// </summary>
        private readonly int _targetPower;

        /// <summary>
        /// Separate from the KickrCalibrate counter. It is shared by all KickrErgMode instances and
        /// advances once per GetMessage call.
        /// </summary>
        private static byte _commandSequenceTx;

        private const byte AntplusReserved = 0;

        private byte PacketCount
        {
            get { return 3; }
        }

        public KickrErgMode(byte channel, int targetPower) : base(channel)
        {
			_targetPower = targetPower;
        }

        /// <summary>
        /// The target is written little-endian into bytes 17 and 18, so 300 W gives 0x2C then 0x01.
        /// Only the low 16 bits are sent.
        /// </summary>
        public override ANTMessage GetMessage()
        {
            // Build payload
            var payload = new byte[]
            {
                0x48,                   // 1 Common data page
                0x42,					// 2 ERG Mode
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
                (byte)_targetPower,     // 17 Target power LSB
                (byte)(_targetPower >> 8),// 18 Target power MSB
                AntplusReserved,        // 19
            };

            // Size tracks the 19-byte payload, and Channel comes from the base class.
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
    }
}
