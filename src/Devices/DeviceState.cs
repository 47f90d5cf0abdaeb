/*
 * Connection lifecycle states; the default value is Connecting.
 */
namespace Rhino.PowerFun.Devices
{
    #region Enums

    public enum DeviceState
    {
        Connecting,
        Connected,
        Interrupted,
        Disconnecting,
        Disconnected
    }

    #endregion
}
