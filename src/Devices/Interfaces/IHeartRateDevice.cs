/*
 * Exposes a settable heart rate value for devices that report it.
 */
namespace Rhino.PowerFun.Devices.Interfaces
{
    public interface IHeartRateDevice
    {

        #region Properties

        int HeartRate { get; set; }
        #endregion
    }
}
