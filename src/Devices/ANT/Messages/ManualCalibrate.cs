/*
 * Builds a three-byte system config message for the given channel.
 */
namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public class ManualCalibrate : BaseMessage
    {
        #region Constructors

        public ManualCalibrate(byte channel) : base(channel)
        {
        }

        #endregion

        #region Methods

        public override ANTMessage GetMessage()
        {
            // The channel travels as the first data byte rather than in the Channel property. It
            // is followed by the request id and the value 170, and Size matches those three bytes.
            return new ANTMessage()
            {
                // Set message id
                Id = (byte)ANTMessageId.SYSTEM_CONFIG_0x4F,
                // Set message size
                Size = 3,
                // Set message content
                Data = new byte[] { Channel,
                                    (byte) ANTMessageId.ANT_USER_NVM_OPERATION_REQUEST_0x1,
                                    170}
            };


        }

        #endregion
    }
}
