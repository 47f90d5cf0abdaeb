/*
 * Requests data page 0x50 through RequestDataPage; ManufacturerDataPageHandler parses that page
 * number.
 */
namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public class GetManufacturersInformation : RequestDataPage
    {
        public GetManufacturersInformation(byte channel) : base(channel, 0x50, null, null, 4)
        {
        }
    }
}
