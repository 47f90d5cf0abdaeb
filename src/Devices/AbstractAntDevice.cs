/*
 * Shared base for the ANT+ sensor classes: it holds the channel search profile, connection state,
 * display name and manufacturer data, and sends connect, disconnect and request messages through
 * the AntConnector singleton. Subclasses supply the default profile and decode broadcasts in
 * handleChannelResponse, and some of them pass pages on to the pageHandlers list, which the
 * constructor seeds with a manufacturer-page handler. Setting DeviceNumber loads the stored name
 * and manufacturer for the signed-in user, and a received manufacturer page writes fresh values
 * back to that store. Channel lookups find the usedChannels entry whose device number and type,
 * compared as strings, match the search profile.
 */
using ANT_Managed_Library;
using Rhino.PowerFun.Devices.Interfaces;
using Rhino.PowerFun.Extensions;
using Rhino.PowerFun.Helper;
using Rhino.PowerFun.Model;
using Rhino.PowerFun.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.PowerFun.Devices
{

    public abstract class AbstractAntDevice : DataSourceBase
    {
        /// <summary>
        /// Radio parameters for one channel; the subclass supplies fixed defaults, and only
        /// deviceNumber is changed later, through the DeviceNumber setter.
        /// </summary>
        public class AntChannelProfile
        {
            public byte rfOffset;
            public byte transType;
            // Devices
            // 120 = Heart Rate
            // 121 = Speed and Cadence
            // 122 = Cadence Only
            // 17  = Fitness Equipment
            // 11  = Bike Power
            public byte deviceType;
            public ushort deviceNumber;
            public ushort messagePeriod;

            public bool pairingEnabled;
        };
        /// <summary>
        /// The live profile used for lookups and store keys, unlike DeviceType, which builds a
        /// fresh default profile on each read.
        /// </summary>
        public AntChannelProfile searchProfile;

        public bool isInitialized = false;

        protected abstract AntChannelProfile getDefaultSearchProfile();

        private DeviceState state;


        /// <summary>
        /// Subclasses append to this list after the base constructor has run, so the manufacturer
        /// handler is always first; only classes that loop over the list in handleChannelResponse
        /// ever reach it.
        /// </summary>
        protected List<ANT.Pages.IPageHandler> pageHandlers = new List<ANT.Pages.IPageHandler>();


        public abstract void handleChannelResponse(ANT_Response response);

        public string Name { get; protected set; }
        /// <summary>
        /// On Connected the setter asks the device for manufacturer information before StateChange
        /// runs; the constructor's first assignment to Disconnected is harmless even though
        /// searchProfile is still unset at that point.
        /// </summary>
        public DeviceState State
        {
            get => state;
            set
            {
                state = value;
                if (state == DeviceState.Connected)
                {
                    GetManufacturingInformation();
                }
                StateChange?.Invoke(state);
            }
        }
        public SensorType Sensor { get; private set; }

        private int _ManufacturerId = 0;
        public int ManufacturerId { get => _ManufacturerId; set { _ManufacturerId = value; } }



        private ushort _DeviceNumber = 0;
        /// <summary>
        /// Keeps the search profile in step with the number, then reloads the stored name and
        /// manufacturer for the new device.
        /// </summary>
        public ushort DeviceNumber
        {
            get => _DeviceNumber;
            set
            {
                _DeviceNumber = value;
                searchProfile.deviceNumber = value;
                InitManufacturer();
            }
        }
        /// <summary>
        /// Reads the subclass default rather than searchProfile, so it is the fixed type, e.g. 11
        /// for the power class.
        /// </summary>
        public byte DeviceType { get => getDefaultSearchProfile().deviceType; }

        public int? AntModelId { get; private set; }

        /// <summary>
        /// A single delegate field, so a subclass that assigns it replaces any earlier handler
        /// instead of adding to it.
        /// </summary>
        public Action<DeviceState> StateChange;

        /// <summary>
        /// 设备服务
        /// </summary>
        private readonly DeviceService deviceService;
        /// <summary>
        /// 设备详情服务
        /// </summary>
        private readonly DeviceDetailService _deviceDetailService;
        private readonly AntManufacturerService antManufacturerService;

        public AbstractAntDevice(string defaultSourceName, racerSportType sportType, SensorType sensor) : base(sportType, true)
        {
            // State is assigned before searchProfile; this works because only the Connected branch
            // reads the profile.
            State = DeviceState.Disconnected;
            Name = defaultSourceName;
            searchProfile = getDefaultSearchProfile();
            Sensor = sensor;
            deviceService = new DeviceService();
            _deviceDetailService = new DeviceDetailService();
            antManufacturerService = new AntManufacturerService();
            // A manufacturer page updates the stored record for this device only if one already
            // exists for the signed-in user; unknown devices keep their current name.
            pageHandlers.Add(new ANT.Pages.ManufacturerDataPageHandler((ANT.ManufacturerDataPageContent md) =>
            {
                ManufacturerId = md.ManufacturerId;
                AntModelId = md.ModelNumber;
                // Same key format as InitManufacturer, e.g. device 12345 of type 11 gives
                // "12345:11".
                var key = $"{searchProfile.deviceNumber}:{searchProfile.deviceType}";
                var oldDeviceInfo = PubCommData.CurrentUser != null ? deviceService.Get(PubCommData.CurrentUser.Id, key) : null;
                if (oldDeviceInfo != null)
                {
                    oldDeviceInfo.AntManufacturerId = _ManufacturerId;
                    oldDeviceInfo.AntModelId = AntModelId;
                    //默认传感器+厂商
                    oldDeviceInfo.ReportedName = antManufacturerService.GetName(oldDeviceInfo.AntManufacturerId) + " " + Sensor.ToString();
                    //如果读取到型号，则使用型号信息中的名称
                    if (oldDeviceInfo.AntModelId != null)
                    {
                        //对名称进行解释
                        var deviceDetail = _deviceDetailService.Get(oldDeviceInfo.AntManufacturerId, oldDeviceInfo.AntModelId.Value);
                        if (deviceDetail != null)
                        {
                            oldDeviceInfo.ReportedName = deviceDetail.Name;
                        }
                    }
                    // The display name changes only when a stored record exists; unknown devices
                    // keep their default name.
                    Name = oldDeviceInfo.ReportedName;
                    deviceService.Update(oldDeviceInfo);
                }
            }));
        }

        /// <summary>
        /// Takes stored values only when the record has a positive manufacturer ID, and it writes
        /// the backing field directly; the ManufacturerId setter does nothing beyond that
        /// assignment either.
        /// </summary>
        private void InitManufacturer()
        {
            string key = $"{searchProfile.deviceNumber}:{searchProfile.deviceType}";
            var oldDeviceInfo = PubCommData.CurrentUser != null ? deviceService.Get(PubCommData.CurrentUser.Id, key) : null;
            if (oldDeviceInfo != null && oldDeviceInfo.AntManufacturerId > 0)
            {
                _ManufacturerId = oldDeviceInfo.AntManufacturerId;
                Name = oldDeviceInfo.ReportedName;
            }
        }
        public override string getDefaultSourceName()
        {
            // Left-aligns and pads to at least 14 characters, e.g. "Ant+ Power" gains four
            // trailing spaces; longer names are left whole.
            return string.Format("{0,-14}", Name);
        }

        public void Connect()
        {
            // A call made while connecting or already connected does nothing, so the connector is
            // never asked twice.
            if (State == DeviceState.Connected || State == DeviceState.Connecting) return;

            ANT.AntConnector.Instance().ConnectDevice(this);
        }

        public void Disconnect(bool save = true)
        {
            if (State == DeviceState.Disconnected || State == DeviceState.Disconnecting) return;

            // The save flag is passed to the connector unchanged.
            ANT.AntConnector.Instance().DisconnectDevice(this, save);
        }
        /// <summary>
        /// Two devices are equal when device number and type match; name, state and manufacturer
        /// are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            AbstractAntDevice ds = obj as AbstractAntDevice;
            return ds != null && (searchProfile.deviceNumber == ds.searchProfile.deviceNumber && searchProfile.deviceType == ds.searchProfile.deviceType);
        }

        public bool GetManufacturingInformation()
        {
            // Returns false when no channel is open for this device; SingleOrDefault throws if
            // more than one entry matches.
            var channel = ANT.AntConnector.Instance().usedChannels.SingleOrDefault(u => u.DeviceNumber == searchProfile.deviceNumber.ToString() && u.DeviceTypeId == searchProfile.deviceType.ToString());
            if (channel == null) return false;
            var mi = new ANT.Messages.GetManufacturersInformation(channel.Index);
            return SendMessage(mi);
        }

        public bool GetProductionInformation()
        {
            var channel = ANT.AntConnector.Instance().usedChannels.SingleOrDefault(u => u.DeviceNumber == searchProfile.deviceNumber.ToString() && u.DeviceTypeId == searchProfile.deviceType.ToString());
            if (channel == null) return false;
            var pi = new ANT.Messages.GetProductionInformation(channel.Index);
            return SendMessage(pi);
        }

        protected bool SendMessage(ANT.Messages.BaseMessage message)
        {
            return ANT.AntConnector.Instance().SendMessage(message.GetMessage());
        }

        /// <summary>
        /// Expects a matching channel to exist, since Index is read from the lookup result
        /// directly; the control methods call it only after checking for Connected.
        /// </summary>
        protected byte GetChannelId()
        {
           return ANT.AntConnector.Instance().usedChannels.SingleOrDefault(u => u.DeviceNumber == searchProfile.deviceNumber.ToString() && u.DeviceTypeId == searchProfile.deviceType.ToString()).Index;
        }
    }
}
