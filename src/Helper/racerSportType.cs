/*
 * Byte-backed sport kinds numbered from 0, with Unknown at 255.
 */
namespace Rhino.PowerFun.Helper
{
    #region Enums

    public enum racerSportType : byte
    {
        Biking,
        Running,
        Rowing,
        Skiing,
        Unknown = 255,
    }
    #endregion
}
