using System;
using System.IO;
using System.Linq;

namespace Rhino.PowerFun.Services
{
    /// <summary>
    /// ANT+ manufacturer names from Data/AntManufacturers.csv, one "id,name" a line.
    /// </summary>
    public class AntManufacturerService
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "Data", "AntManufacturers.csv");

        /// <summary>
        /// "Unknown" for an id the file does not list.
        /// </summary>
        public string GetName(int id)
        {
            return File.ReadLines(FilePath)
                .Select(line => line.Split(',', 2))
                .FirstOrDefault(fields => int.Parse(fields[0]) == id)?[1] ?? "Unknown";
        }
    }
}
