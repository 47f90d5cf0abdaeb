/*
 * Contract for handlers that accept a calibration id and process its payload.
 */
namespace Rhino.PowerFun.Devices.ANT
{
    public interface ICalibrationPage
    {
        #region Methods

        bool CanHandle(byte calibrationId);

        void Handle(byte[] dataPayload, AbstractAntDevice device);

        #endregion
    }
}
