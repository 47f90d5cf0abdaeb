/*
 * Whether a target is measured in seconds or in meters.
 */
namespace Rhino.PowerFun.Helper
{
    #region Enums

    public enum targetType
    {
        Seconds,
        Meters
    }

    #endregion
}
