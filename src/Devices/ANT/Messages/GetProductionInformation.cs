/*
 * Requests data page 0x51 through RequestDataPage with the same extra arguments as the page 0x50
 * request.
 */
namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public class GetProductionInformation : RequestDataPage
    {
        public GetProductionInformation(byte channel) : base(channel, 0x51, null, null, 4)
        {
        }
    }
}
