/*
 * Drives an FE-C trainer. Broadcasts are decoded by page: the general page gives speed, the
 * trainer page gives power and cadence, some pages only record raw cadence and power, and the rest
 * go to pageHandlers. Control methods for ERG, basic resistance, wind resistance, grade and user
 * configuration each do nothing unless State is Connected, and they send through AntConnector.
 * Calibration starts on connect, and manufacturer ID 0x20 selects burst-message variants.
 */
using ANT_Managed_Library;
using Rhino.PowerFun.Devices.ANT.Pages;
using Rhino.PowerFun.Devices.Interfaces;
using Rhino.PowerFun.Helper;
using System;
using System.Linq;

namespace Rhino.PowerFun.Devices
{
    public class ds_AntPlus_Fit : AbstractAntDevice, ISpeedDevice, IPowerDevice, ICadenceDevice, IRequiresRiderWeight
    {
        public const int MAX_NO_EVENT_STOP_COUNT = 12;
        /// <summary>
        /// Last grade sent; a positive value makes the other modes send grade 0 before switching.
        /// </summary>
        double _grade = 0;
        int _Power = 0;

        public double Speed { get; set; }

        public int Power
        {
            get => _Power;
            set => _Power = DeviceValueFilter.Power(value);
        }

        private int _Cadence;
        public int Cadence
        {
            get => _Cadence;
            set => _Cadence = DeviceValueFilter.Cadence(value);
        }

        /// <summary>
        /// Set by Calibrate before anything is sent, and nothing in this class clears it again.
        /// </summary>
        private bool IsCalibrating { get; set; } = false;

        /// <summary>
        /// Sentinels meaning no reading yet: -1 for cadence and ushort.MaxValue for power.
        /// </summary>
        int lastInstCadence = -1;
        ushort lastInstPower = ushort.MaxValue;

        private DateTime _lastEventChange = DateTime.UtcNow;

        private double _riderWeight = 75;

        public ds_AntPlus_Fit()
            : base("Ant+ Trainer", racerSportType.Unknown, SensorType.Trainer)
        {
            pageHandlers.Add(new CalibrationPageHandler());

            // Replaces the base StateChange, so calibration follows each Connected transition and
            // uses whatever ManufacturerId holds at that moment.
            StateChange = state =>
            {
                if (state == DeviceState.Connected)
                {
                    Calibrate();
                }
            };
        }

        private void Calibrate()
        {
            if (IsCalibrating) return;
            IsCalibrating = true;

            // ID 0x20 selects the burst calibration message; every other ID gets the single FE-C
            // calibration message.
            if (ManufacturerId == 0x20)
            {
                ANT.AntConnector.Instance().SendBurstMessage(new ANT.Messages.KickrCalibrate(GetChannelId()).GetMessage() as ANT.ANTBurstMessage);
            }
            else
            {
                SendMessage(new ANT.Messages.FecCalibrate(GetChannelId()));
            }
        }

        protected override AntChannelProfile getDefaultSearchProfile()
        {
            var m = new AntChannelProfile() { rfOffset = 57, transType = 0, deviceType = 17, deviceNumber = 0, messagePeriod = 8192, pairingEnabled = false };
            return m;
        }

        public double RiderWeight
        {
            get => _riderWeight;
            set
            {
                // A zero or negative weight is ignored; a valid one is stored and then sent, which
                // happens only while connected.
                if (value <= 0)
                {
                    return;
                }

                _riderWeight = value;
                UpdateUserConfiguration();
            }
        }


        public DateTime LastCalibration { get; protected set; }
        public int? Offset { get; set; }

        public override void handleChannelResponse(ANT_Response response)
        {
            if (response.responseID == (int)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E)
            {
                // The page number is the byte after the channel byte.
                var dataPageId = response.messageContents[1];
                switch (dataPageId)
                {
                    // Page 0x7A is consumed here so that it never reaches pageHandlers.
                    case 0x7A:
                        {
                            break;
                        }

                    case (int)FECDataPages.GeneralFEState:
                        {
                            HandleGeneralDataPage(response.messageContents.Skip(1).ToArray());
                            break;
                        }

                    case 0x13:
                        {
                            lastInstCadence = response.messageContents[5];
                            break;
                        }

                    case 0x14:
                    case 0x15:
                    case 0x16:
                    case 0x18:
                        {
                            lastInstCadence = response.messageContents[5];
                            // Little-endian from bytes 6 and 7, e.g. 0x2C, 0x01 gives 300.
                            lastInstPower = ((ushort)(response.messageContents[6] + (response.messageContents[7] << 8)));
                            break;
                        }

                    case (int)FECDataPages.SpecificTrainer:
                        {
                            HandleTrainerDataPage(response.messageContents.Skip(1).ToArray());
                            break;
                        }

                    default:
                        // Every handler whose CanHandle accepts the page receives the payload
                        // without its channel byte, so several handlers may act on one page.
                        foreach (var pageHandler in pageHandlers)
                        {
                            if (pageHandler.CanHandle(dataPageId))
                            {
                                pageHandler.Handle(response.messageContents.Skip(1).ToArray(), this);
                            }
                        }

                        break;
                }


            }
        }

        private void HandleGeneralDataPage(byte[] dataPayload)
        {
            try
            {
                // FE-C speed is in 0.001 m/s; e.g. 8333 is 8.333 m/s, which times 3600 and divided
                // by 1000 gives about 30.0 km/h. Exceptions are swallowed, so a short payload
                // leaves Speed unchanged.
                var instSpeed = ((dataPayload[4] | (dataPayload[5] << 8)));
                Speed = (instSpeed / 1000d) * (60 * 60) / 1000;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 处理功率
        /// </summary>
        /// <param name="dataPayload"></param>
        private void HandleTrainerDataPage(byte[] dataPayload)
        {
            try
            {
                var instantaneousCadence = dataPayload[2];
                // Twelve-bit power: byte 5 is the low byte and the low nibble of byte 6 the high
                // bits. E.g. 0x2C and 0x41 give 0x12C = 300, and bit 6 of 0x41 is set, so user
                // configuration is requested.
                var instantaneousPower = (((int)dataPayload[6] & 0x0F) << 8) | dataPayload[5];
                var userConfigurationRequired = ((dataPayload[6] >> 6) & 1) == 1;

                Power = instantaneousPower;
                // 0xFF marks an invalid cadence and is stored as 0.
                var cadenceOrNull = instantaneousCadence == 0xFF
                    ? null as int?
                    : (int)instantaneousCadence;
                var cadence = cadenceOrNull ?? 0;
                Cadence = cadence;

                // User configuration is sent only when the trainer asks for it.
                if (!userConfigurationRequired)
                {
                    return;
                }

                UpdateUserConfiguration();
            }
            catch (Exception)
            {
            }
        }
        public void SetErgMode(int targetPower)
        {
            if (State != DeviceState.Connected)
            {
                return;
            }



            // Only a positive grade triggers the reset; after a reset _grade is 0, so it is not
            // repeated.
            if (_grade > default(double))
            {
                // Turn off sim mode first.
                SetTrackResistance(0);
            }

            var channel = GetChannelId();
            // Burst ERG message for ID 0x20, standard FE-C ERG page otherwise.
            if (ManufacturerId == 0x20)
            {
                ANT.AntConnector.Instance().SendBurstMessage(new ANT.Messages.KickrErgMode(channel, targetPower).GetMessage() as ANT.ANTBurstMessage);
            }
            else
            {
                ANT.AntConnector.Instance().SendMessage(new ANT.Messages.FecErgMode(channel, targetPower).GetMessage());
            }
        }

        public void SetResistanceMode(double value)
        {
            if (State != DeviceState.Connected)
            {
                return;
            }

            if (_grade > default(double))
            {
                // Turn off sim mode first.
                SetTrackResistance(0);
            }
            System.Console.WriteLine($"阻力模式{value}");

            var channel = GetChannelId();

            //阻力最大200
            var newValue = (value / 100) * 200;

            ANT.AntConnector.Instance().SendMessage(0x4F, new byte[] { channel, 0x30, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, (byte)newValue });
        }

        /// <summary>
        /// 设置风阻
        /// </summary>
        /// <param name="height"></param>
        public void SetWindResistance(double? height = null)
        {
            if (State != DeviceState.Connected)
            {
                return;
            }

            if (_grade > default(double))
            {
                // Turn off sim mode first.
                SetTrackResistance(0);
            }
            System.Console.WriteLine($"自由骑{height}");
            var channel = GetChannelId();
            byte windResistanceCoefficient = 0x00;


            if (height != null)
            {
                //总阻力
                double totalResistance = 0.4 * ANT.AirDensity.GetAirDensity(height.Value);

                if (totalResistance > 1.86)
                    totalResistance = 1.86;

                windResistanceCoefficient = (byte)Convert.ToInt32((Math.Round(totalResistance, 2)) / 0.01);

                System.Console.WriteLine($"风阻系数：{windResistanceCoefficient}");
            }

            // Page 0x32 with the coefficient in the one field that is set; the 0xFF bytes leave
            // the other fields unset.
            ANT.AntConnector.Instance().SendMessage(0x4F, new byte[] { channel, 0x32, 0xff, 0xff, 0xff, 0xff, windResistanceCoefficient, 0xff, 0xff });
        }

        public void SetTrackResistance(double grade)
        {
            if (State != DeviceState.Connected)
            {
                return;
            }

            // Grades are clamped to -5…15 before they are stored and sent.
            _grade = grade;

            if (_grade > 15)
                _grade = 15;
            else if (_grade < -5)
                _grade = -5;

            var channel = GetChannelId();

            // Offset by 200 and scaled to 0.01 steps, e.g. 2.5 gives 20250 = 0x4F1A, sent low byte
            // first as 0x1A, 0x4F on a little-endian host.
            var cgrade = BitConverter.GetBytes(Convert.ToInt32((_grade + 200) * 100));

            ANT.AntConnector.Instance().SendMessage(0x4F, new byte[] { channel, 0x33, 0xff, 0xff, 0xff, 0xff, cgrade[0], cgrade[1], 0xff });
        }

        public void UpdateUserConfiguration()
        {
            if (State != DeviceState.Connected)
            {
                return;
            }

            var channel = GetChannelId();

            ANT.AntConnector.Instance().SendMessage(new ANT.Messages.FecUserConfiguration(channel, RiderWeight).GetMessage());
        }

        /// <summary>
        /// Records the time and offset of a successful calibration; IsCalibrating keeps its value.
        /// </summary>
        internal void DoCalibrationSuccess(int? offset)
        {
            LastCalibration = DateTime.UtcNow;
            Offset = offset;
        }
    }
}
