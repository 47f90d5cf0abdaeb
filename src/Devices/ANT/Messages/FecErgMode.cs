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
        /// Page 0x31 target power: bytes 1-5 reserved as 0xFF, power little-endian in 0.25 W
        /// units, so 250 gives 0xE8,0x03. Only the low 16 bits are sent.
        /// </summary>
        public override ANTMessage GetMessage()
        {
            return new ANTMessage
            {
                Id = (byte)ANTBroadcastID.acknowledgedData,
                Size = 9,
                Data = new byte[] { Channel, 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, (byte)(_targetPower * 4 & 0xFF), (byte)((_targetPower * 4 >> 8) & 0xFF) }
            };
            }
    }
}
