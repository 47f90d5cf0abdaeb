using System;
using System.IO;
using System.Linq;
using Rhino.PowerFun.Model;

namespace Rhino.PowerFun.Services
{
    /// <summary>
    /// Model names from Data/DeviceDetails.csv, one "manufacturerId,modelId,name" a line.
    /// </summary>
    public class DeviceDetailService
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "Data", "DeviceDetails.csv");

        /// <summary>
        /// Null when the file does not list the model.
        /// </summary>
        public DeviceDetail Get(int manufacturerId, int modelId)
        {
            return File.ReadLines(FilePath)
                .Select(line => line.Split(',', 3))
                .Where(fields => int.Parse(fields[0]) == manufacturerId && int.Parse(fields[1]) == modelId)
                .Select(fields => new DeviceDetail { ManufacturerId = manufacturerId, ModelId = modelId, Name = fields[2] })
                .FirstOrDefault();
        }
    }
}
