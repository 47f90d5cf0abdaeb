/*
 * Sensor kinds with explicit values 0 to 7, where None is 0 and the default.
 */
namespace Rhino.PowerFun.Helper
{
    #region Enums

    public enum SensorType
    {
        None = 0,
        Cadence = 1,
        HeartRate = 2,
        Power = 3,
        Speed = 4,
        SpeedCadence = 5,
        Trainer = 6,
        VirtualPower = 7,
    }

    #endregion
}
