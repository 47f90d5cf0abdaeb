/*
 * Builds page 0x37 as acknowledged data for the given channel: the weight in 0.01 kg units as two
 * little-endian bytes, followed by fixed values for the remaining bytes.
 */
namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public class FecUserConfiguration : BaseMessage
    {
        private readonly int _weight;

        /// <summary>
        /// Weight is sent in 0.01 kg units, e.g. 75.5 becomes 7550 = 0x1D7E.
        /// </summary>
        public FecUserConfiguration(byte channel, double weight) : base(channel)
        {
            // The cast truncates toward zero, e.g. 70.129 gives 7012.
            _weight = (int) (weight * 100);
        }

        public override ANTMessage GetMessage()
        {
            return new ANTMessage
            {
                Id = (byte)ANTBroadcastID.acknowledgedData,
                Size = 9,
                Data = new byte[] { Channel, 0x37, (byte)(_weight & 0xFF), (byte)((_weight >> 8) & 0xFF), 0xFF, 0x8F, 0x0C, 0x46, 0x00 }
            };
        }
    }
}
