/*
 * An ANT message that also carries the channel number it belongs to.
 */
namespace Rhino.PowerFun.Devices.ANT
{
    public class ANTBurstMessage : ANTMessage
    {
        public int Channel { get; set; }
    }


}
