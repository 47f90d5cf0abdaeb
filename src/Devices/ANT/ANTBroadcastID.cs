/*
 * Byte value of the ANT acknowledged-data message id, 0x4F.
 */
namespace Rhino.PowerFun.Devices.ANT
{
    public enum ANTBroadcastID : byte
    {
        acknowledgedData = 0x4F
    }
}
