/*
 * Byte-valued ANT message ids; each name ends in its own value.
 */
namespace Rhino.PowerFun.Devices.ANT
{
    public enum ANTMessageId : byte
    {
        ANT_USER_NVM_OPERATION_REQUEST_0x1 = 0x01,
        SYSTEM_CONFIG_0x4F = 0x4F,
        BROADCAST_DATA_0x50 = 0x50
    }
}
