/*
 * Exposes a settable speed value for devices that report it.
 */
namespace Rhino.PowerFun.Devices.Interfaces
{
    public interface ISpeedDevice
    {

        #region Properties

        double Speed { get; set; }

        #endregion
    }
}
