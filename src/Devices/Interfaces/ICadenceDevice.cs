/*
 * Exposes a settable cadence value for devices that report it.
 */
namespace Rhino.PowerFun.Devices.Interfaces
{
    public interface ICadenceDevice
    {

        #region Properties

        int Cadence { get; set; }

        #endregion
    }
}
