/*
 * Builds a nine-byte config message asking the device on a channel to send a given data page, with
 * optional descriptor bytes.
 */
namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public class RequestDataPage : BaseMessage
    {
        #region Fields

        /// <summary>
        /// Kept alongside the base class value because it becomes the first byte of the frame.
        /// </summary>
        private readonly byte _channel;
        private byte _page;
        private byte _descriptorByte1;
        private byte _descriptorByte2;
        private readonly byte _requestedTransmissionResponse;


        #endregion

        #region Constructors

        public RequestDataPage(
            byte channel,
            byte page,
            byte? descriptorByte1 = null,
            byte? descriptorByte2 = null,
            byte requestedTransmissionResponse = 4) : base(channel)
        {
            _channel = channel;
            _page = page;
            // An omitted descriptor becomes 0xFF.
            _descriptorByte1 = descriptorByte1 ?? 0xFF;
            _descriptorByte2 = descriptorByte2 ?? 0xFF;
            // Defaults to 4 when the caller gives no value and is passed through unchanged.
            _requestedTransmissionResponse = requestedTransmissionResponse;

        }

        #endregion

        #region Methods

        public override ANTMessage GetMessage()
        {
            var frameData = new byte[]
            {
                _channel,
                0x46,                                       // 1
                0xFF,                                       // 2
                0xFF,                                       // 3
                _descriptorByte1,                           // 4
                _descriptorByte2,                           // 5
                _requestedTransmissionResponse,             // 6
                _page,                                      // 7
                0x01,                                       // 8
            };

            // Size follows the frame length of 9. The requested page sits in the eighth byte,
            // right after the transmission response byte.
            return new ANTMessage
            {
                Id = (byte)ANTMessageId.SYSTEM_CONFIG_0x4F,
                Size = (byte)frameData.Length,
                Data = frameData
            };
        }

        #endregion
    }
}
