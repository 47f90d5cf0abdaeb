/*
 * Reads a bicycle power meter by passing every broadcast page to each registered handler that
 * accepts it: power-only, crank torque, CTF, wheel torque and calibration. Connecting starts a
 * manual calibration and a 10-second timer that retries until DoCalibrationSuccess sets
 * CalibrationCompleted or the retry limit is reached. Disconnecting resets the retry count and,
 * when a timer exists, discards it and records failure.
 */
using ANT_Managed_Library;
using Rhino.PowerFun.Devices.ANT.Pages;
using Rhino.PowerFun.Devices.Interfaces;
using Rhino.PowerFun.Helper;
using System;
using System.Linq;
using System.Timers;

namespace Rhino.PowerFun.Devices
{
    public class ds_AntPlus_Power : AbstractAntDevice, IPowerDevice, ICadenceDevice
    {
        private int _Power = 0;
        private int _Cadence;

        public int Power
        {
            get => _Power;
            set => _Power = DeviceValueFilter.Power(value);
        }

        public int Cadence
        {
            get => _Cadence;
            set => _Cadence = DeviceValueFilter.Cadence(value);
        }


        private Timer timer;

        private int count = 0;

        public ds_AntPlus_Power()
            : base("Ant+ Power", racerSportType.Biking, SensorType.Power)
        {

            pageHandlers.Add(new PowerOnlyPageHandler());
            pageHandlers.Add(new CrankPowerPageHandler());
            pageHandlers.Add(new CtfPageHandler());
            pageHandlers.Add(new WheelPowerPageHandler());
            pageHandlers.Add(new CalibrationPageHandler());

            // Replaces the base StateChange delegate; failure is recorded on disconnect only when
            // a timer still exists.
            this.StateChange = state =>
            {
                if (state == DeviceState.Connected)
                {
                    Calibrate();
                }
                else if (state == DeviceState.Disconnected)
                {
                    count = 0;
                    if (timer != null)
                    {
                        timer.Stop();
                        timer = null;
                        this.DoCalibrationFailure();
                    }
                }
            };
        }

        public DateTime LastCalibration { get; protected set; }

        public int? Offset { get; set; }

        protected override AntChannelProfile getDefaultSearchProfile()
        {
            // Device type 11 is bike power, as listed in the base profile comments.
            return new AntChannelProfile() { rfOffset = 57, transType = 0, deviceType = 11, deviceNumber = 0, messagePeriod = 8182, pairingEnabled = false };
        }
        private DateTime _lastEventChange = DateTime.UtcNow;
        private readonly TorquePowerDataCalculator _torquePowerDataCalculator = new TorquePowerDataCalculator();
        private readonly CrankTorqueFrequencyData _crankTorqueFrequency = new CrankTorqueFrequencyData();

        public AutoZeroStatus AutoZeroStatus { get; private set; }

        public bool IsCalibrating { get; set; } = false;
        public bool IsCalibrationReady { get; set; } = false;
        public bool CalibrationCompleted { get; set; } = false;

        public override void handleChannelResponse(ANT_Response response)
        {
            if (response.responseID == (int)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
            {

                // Unlike the trainer class, every page goes only to the handlers, and a page that
                // no handler accepts is dropped.
                var page = response.messageContents[1];

                foreach (var pageHandler in pageHandlers)
                {
                    if (pageHandler.CanHandle(page))
                    {
                        pageHandler
                            .Handle(
                                response.messageContents.Skip(1).ToArray(),
                                this);
                    }
                }
            }
        }

        internal void DoCalibrationSuccess(int? offset, AutoZeroStatus autoZeroStatus)
        {
            AutoZeroStatus = autoZeroStatus;
            LastCalibration = DateTime.UtcNow;
            // The first offset is kept; later successes update the time and status but not the
            // offset.
            if (!Offset.HasValue)
            {
                Offset = offset;
            }

            IsCalibrating = false;
            CalibrationCompleted = true;
        }

        internal void DoCalibrationFailure()
        {
            IsCalibrating = false;
            CalibrationCompleted = false;
        }

        public void Calibrate()
        {
            // Stops overlapping requests; Timer_Elapsed clears the flag before it retries.
            if (IsCalibrating) return;

            IsCalibrating = true;

            var channel = GetChannelId();
            SendMessage(new ANT.Messages.ManualCalibrate(channel));
            // One timer is used for all retries, and it keeps firing until stopped; it is cleared
            // only by the Disconnected branch, so after a success a new one starts only after a
            // disconnect.
            if (timer == null)
            {
                timer = new Timer(10000);
                timer.Elapsed += Timer_Elapsed;
                timer.Start();
            }

        }

        /// <summary>
        /// Raised on a thread-pool thread every 10 s; retries while count is 0 to 3, so at most
        /// five requests per connection, then records the calibration as failed.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (count > 3)
            {
                timer.Stop();
                DoCalibrationFailure();
            }
            else
            {
                // Success only stops the timer; count is not reset here.
                if (CalibrationCompleted)
                {
                    timer.Stop();
                }
                else
                {
                    count++;
                    IsCalibrating = false;
                    Calibrate();
                }
            }
        }
    }
}
