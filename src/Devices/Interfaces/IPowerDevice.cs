/*
 * Exposes a settable power value for devices that report it.
 */
namespace Rhino.PowerFun.Devices.Interfaces
{
    public interface IPowerDevice
    {

        #region Properties

        int Power { get; set; }
        #endregion
    }
}
