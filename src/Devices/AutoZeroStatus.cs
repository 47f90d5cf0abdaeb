/*
 * Auto-zero state: Off is 0, On is 1, and NotSupported is 0xFF.
 */
namespace Rhino.PowerFun.Devices
{

    #region Enums

    public enum AutoZeroStatus
    {
        Off,
        On,
        NotSupported = 0xFF
    }

    #endregion
}
