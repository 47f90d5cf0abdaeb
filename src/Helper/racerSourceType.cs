/*
 * Racer source kinds; TrackRecord is 0 and the default.
 */
namespace Rhino.PowerFun.Helper
{
    #region Enums

    public enum racerSourceType
    {
        TrackRecord,
        WorldRecordPace,
        FitEquip
    }

    #endregion
}
