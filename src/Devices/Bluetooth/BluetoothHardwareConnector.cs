/*
 * Tracks whether the Bluetooth LE enumerator device is present by polling WMI every second. Each
 * timer tick asks WmiService for an exact Name match and stores the outcome in _isAvailable.
 */
using System;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Rhino.PowerFun.Devices.Bluetooth
{
    /// <summary>
    /// Provides logic to connect to a Microsoft Bluetooth LE enumerated device
    /// </summary>
    public class BluetoothHardwareConnector
    {
        public const string WmiBluetoothQuery = "select Name from Win32_PnPEntity WHERE Name = 'Microsoft Bluetooth LE Enumerator'";
        public const string WmiPropertyName = "Name";
        public const string WmiPropertyValue = "Microsoft Bluetooth LE Enumerator";

        #region Fields
        
        /// <summary>
        /// Set after the first failed query so later failures are no longer logged; the first
        /// failure is still logged because the flag is read before it is set.
        /// </summary>
        bool _availabilityTimerExceptionOnce;
        bool _isAvailable;
        bool _isScanning;
     
        WmiService _wmiService;

        #endregion

        #region Public
        
        #region Constructor

        public BluetoothHardwareConnector()
        {
            _wmiService = new WmiService();
            // Elapsed is raised on thread-pool threads every 1000 ms, so the check runs without
            // any caller driving it.
            var timer = new Timer(1000) { AutoReset = true };
            timer.Elapsed += MasterTimer;
            timer.Enabled = true;            
        }
        #endregion
        #endregion

        #region Private
        void MasterTimer(object sender, ElapsedEventArgs e)
        {       
            MasterTimerAvailabilityCheck();
        }

        void MasterTimerAvailabilityCheck()
        {
            var newAvailable = false;
            // An Exception result leaves newAvailable false, so a failing query counts as
            // unavailable.
            switch (_wmiService.QueryPropertyMatch(WmiBluetoothQuery, WmiPropertyName, WmiPropertyValue, true, !_availabilityTimerExceptionOnce))
            {
                case QueryPropertyMatchResult.Match:
                    newAvailable = true;
                    break;
                case QueryPropertyMatchResult.Exception:
                    _availabilityTimerExceptionOnce = true;
                    break;
            }

            // Only a change of state is written.
            if (_isAvailable == newAvailable)
            {
                return;
            }

            _isAvailable = newAvailable;           
        }       
        #endregion
    }
}
