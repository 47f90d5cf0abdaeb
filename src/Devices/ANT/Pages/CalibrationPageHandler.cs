/*
 * Routes calibration replies to one of four sub-handlers: pages 0x01 and 0xF0 are accepted, and
 * byte 1 of the payload picks the handler by calibration ID.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.PowerFun.Devices.ANT.Pages.CalibrationPages;

namespace Rhino.PowerFun.Devices.ANT.Pages
{
    public class CalibrationPageHandler : IPageHandler
    {
        private readonly IList<ICalibrationPage> _calibrationPageHandlers = new List<ICalibrationPage>
        {
            new CtfCalibrationPage(),
            new FecCalibrationPage(),
            new FailureCalibrationPage(),
            new SuccessCalibrationPage()
        };

        public bool CanHandle(byte pageNumber)
        {
            return pageNumber == 0x01 || pageNumber == 0xF0;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {
            // Byte 1 selects 0x10, 0x14, 0xAF or 0xAC handling; any other ID is dropped without
            // effect.
            var calibrationPage = _calibrationPageHandlers.FirstOrDefault(ph => ph.CanHandle(dataPayload[1]));

            if (calibrationPage == null)
                return;

            calibrationPage.Handle(dataPayload, device);
        }
    }
 

}
