/*
 * Exposes a settable rider weight for devices that need it in calculations.
 */
namespace Rhino.PowerFun.Devices.Interfaces
{
    public interface IRequiresRiderWeight
    {

        #region Properties

        double RiderWeight { get; set; }
        #endregion
    }
}
