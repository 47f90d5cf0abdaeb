/*
 * Parses manufacturer page 0x50 into hardware revision, manufacturer id and model number, and
 * hands them to the callback given at construction, whatever the device class.
 */
using System;

namespace Rhino.PowerFun.Devices.ANT.Pages
{
    public class ManufacturerDataPageHandler : IPageHandler
    {
        private readonly Action<ManufacturerDataPageContent> _callback;

        public ManufacturerDataPageHandler(Action<ManufacturerDataPageContent> callback)
        {
            _callback = callback;
        }

        public bool CanHandle(byte pageNumber)
        {
            return pageNumber == 0x50;
        }

        public void Handle(byte[] dataPayload, AbstractAntDevice device)
        {
            var hwRevision = dataPayload[3];
            // Little-endian, e.g. bytes 0x0F,0x01 give 271.
            var mfgId = (ushort)((dataPayload[4] & 0xFF) | (dataPayload[5] << 8));
            var modelNumber = (ushort)((dataPayload[6] & 0xFF) | (dataPayload[7] << 8));

            _callback(new ManufacturerDataPageContent(hwRevision, mfgId, modelNumber));
        }
    }

}
