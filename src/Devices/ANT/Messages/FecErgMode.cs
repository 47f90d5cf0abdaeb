namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public class FecErgMode : BaseMessage
    {
        private readonly int _targetPower;

        public FecErgMode(byte channel, int targetPower) : base(channel)
        {
            _targetPower = targetPower;
        }

        /// <summary>
        /// Page 0x31 target power: bytes 1-5 reserved as 0xFF, power little-endian. The value is
        /// taken as is, so 250 gives 0xFA,0x00. Only the low 16 bits are sent.
        /// </summary>
        public override ANTMessage GetMessage()
        {
            return new ANTMessage
            {
                Id = (byte)ANTBroadcastID.acknowledgedData,
                Size = 9,
                Data = new byte[] { Channel, 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, (byte)(_targetPower & 0xFF), (byte)((_targetPower >> 8) & 0xFF) }
            };
            }
    }
}
