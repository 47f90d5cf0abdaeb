/*
 * Looks up a Bluegiga serial port through WMI: Locate returns the DeviceID of the first
 * Win32_SerialPort whose Caption matches '%Bluegiga%', or null when none does.
 */
using System;
using System.Management;
using Rhino.PowerFun.Devices.Interfaces;

namespace Rhino.PowerFun.Devices.Bluetooth
{
    /// <summary>
    /// Provides logic to connect to any Bluegiga Bluetooth device via Wmi 
    /// </summary>
    public class BluegigaHardwareConnector
    {
        #region Fields

        readonly bool _isAvailable;

        bool _available;
        bool? _lastAvailable;

        readonly object _syncRoot = new object();

        #endregion

        #region Public

        public BluegigaHardwareConnector()
        {            
        }
       
        #endregion


        #region Private
        
        /// <summary>
        /// Query failures are rethrown to the caller unchanged, and only the first object yielded
        /// is read.
        /// </summary>
        string Locate()
        {
            try
            {           
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort WHERE Caption LIKE '%Bluegiga%'"))
                {
                    using (var device = searcher.Get().GetEnumerator())
                    {
                        // An empty result makes MoveNext false and falls through to null.
                        if (device.MoveNext()) 
                            return device.Current["DeviceID"].ToString();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        #endregion					
    }
}
