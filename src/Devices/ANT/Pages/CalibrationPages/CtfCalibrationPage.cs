/*
 * Turns calibration replies into DoCalibrationSuccess calls: 0x10 and 0xAC set a power meter's
 * offset, 0x14 sets a trainer's offset, and 0xAF replies are accepted but ignored. Each handler
 * returns without effect for the wrong device class, and the byte order of the offset differs
 * between them.
 */
namespace Rhino.PowerFun.Devices.ANT.Pages.CalibrationPages
{
    public class CtfCalibrationPage : ICalibrationPage
    {
        public bool CanHandle(byte calibrationId)
        {
            return calibrationId == 0x10;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {
            // Only a power meter reply whose byte 2 is 0x01 is used.
            if (!(device is ds_AntPlus_Power powerDevice) || dataPayload[2] != 0x01)
            {
                return;
            }

            // Big-endian, with byte 6 high and byte 7 low, so 0x01,0xF4 give 500.
            var offset = (ushort)((dataPayload[6] << 8) | (dataPayload[7] & 0xFF));

            powerDevice.DoCalibrationSuccess(offset, AutoZeroStatus.NotSupported);
        }
    }
    public class FecCalibrationPage : ICalibrationPage
    {
        public bool CanHandle(byte calibrationId)
        {
            return calibrationId == 0x14;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {
            if (!(device is ds_AntPlus_Fit fitDevice) )
            {
                return;
            }

            // Same big-endian layout but read as signed, so 0xFF,0x38 give -200.
            var offset = (short)((dataPayload[6] << 8) | (dataPayload[7] & 0xFF));

            fitDevice.DoCalibrationSuccess(offset);
        }
    }
    public class FailureCalibrationPage : ICalibrationPage
    {
        public bool CanHandle(byte calibrationId)
        {
            return calibrationId == 0xAF;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {

        }
    }
    public class SuccessCalibrationPage : ICalibrationPage
    {
        public bool CanHandle(byte calibrationId)
        {
            return calibrationId == 0xAC;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {
            if (!(device is ds_AntPlus_Power powerDevice) )
            {
                return;
            }
            var autoZeroStatus = (AutoZeroStatus)dataPayload[2];
            // Little-endian here, so 0xF4,0x01 give 500; byte 2 is passed on as the auto-zero
            // status.
            var offset = ((dataPayload[6]) | (dataPayload[7] << 8));

            powerDevice.DoCalibrationSuccess(offset, autoZeroStatus);
        }
    }
}
