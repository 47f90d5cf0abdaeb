/*
 * Builds a three-byte acknowledged-data message for the given channel: the channel, page number
 * 0x01 and the byte 0xC0; 0x01 is also a page number that CalibrationPageHandler accepts.
 */
namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public class FecCalibrate : BaseMessage
    {
        public FecCalibrate(byte channel) : base(channel)
        {
        }

        public override ANTMessage GetMessage()
        {
           return new ANTMessage
            {
                Id =(byte)ANTBroadcastID.acknowledgedData,
                Size = 3,
                Data =  new byte[] {Channel, 0x01, 0xC0 }
            }; 
        }
    }
}
