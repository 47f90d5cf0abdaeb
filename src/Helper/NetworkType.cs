namespace Rhino.PowerFun.Helper
{
    #region Enums

    /// <summary>
    /// The radio a sensor is reached over.
    /// </summary>
    public enum NetworkType
    {
        Ant = 0,
    }

    #endregion
}
