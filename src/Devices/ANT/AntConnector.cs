/*
 * Finds a USB ANT stick, runs a background wildcard search on its channel 0, and binds discovered
 * ANT+ sensors to the remaining channels. While no stick is held, a 500 ms timer keeps trying to
 * open one. Once a stick opens, search-channel messages go to the search handler, which recognises
 * new sensors by device type, records them for the signed-in user and connects those stored as
 * paired. ConnectDevice reserves a free channel index in usedChannels and opens a receive channel
 * for one sensor. DeviceResponse maps each incoming channel message back through usedChannels to
 * its sensor, promoting it from Connecting to Connected on the first data. A lost stick wipes
 * channels, bindings and discovered sensors, so the timer starts over with the next stick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ANT_Managed_Library;
using Rhino.PowerFun.Devices.ANT.Messages;
using Rhino.PowerFun.Helper;
using Rhino.PowerFun.Model;
using Rhino.PowerFun.Services;
using System.Diagnostics;
using System.Timers;

namespace Rhino.PowerFun.Devices.ANT
{
    public class AntConnector : IDisposable
    {
        /// <summary>
        /// Channel 0 of the stick, used only for the wildcard background search; it stays null
        /// until StartNextSearch first runs and is reset to null when the stick is lost.
        /// </summary>
        ANT_Channel searchChannel;
        /// <summary>
        /// Set once the network key is accepted and cleared again on connection loss.
        /// </summary>
        public bool IsAvailable = false;
        #region Singleton
        private static readonly object _lock = new object();

        private static AntConnector _antConnector;

        /// <summary>
        /// Static handle to the open stick; null means none is held, which is the condition
        /// CheckStatus polls for and what the loss handler restores.
        /// </summary>
        private static ANT_Device _antDevice = null;
        /// <summary>
        /// Counts only the data channels, so it is one less than the stick's channel total; channel
        /// 0 is never added to _channels.
        /// </summary>
        private int ChannelCount => _channels.Count;

        /// <summary>
        /// Gates the search: while false, ReSearch does nothing and the search handler closes
        /// channel 0 on its next message.
        /// </summary>
        private bool IsBackgroundScanning { get; set; }

        /// <summary>
        /// Creates the connector on first call; the constructor starts the polling timer, so this
        /// call is what begins looking for a stick.
        /// </summary>
        public static AntConnector Instance()
        {
            if (_antConnector == null)
            {
                _antConnector = new AntConnector();
            }
            return _antConnector;
        }

        #endregion Singleton

        private readonly byte[] ANTPLUS_NETWORK_KEY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Data channels 1 to N-1 of the current stick, each wired to DeviceResponse; emptied on
        /// connection loss.
        /// </summary>
        readonly List<ANT_Channel> _channels = new List<ANT_Channel>();

        /// <summary>
        /// Prototype sensors, one per kind; the search only reads their device type and Sensor to
        /// decide which class to create for a new broadcast.
        /// </summary>
        List<AbstractAntDevice> deviceList = new List<AbstractAntDevice>();
        /// <summary>
        /// Binds a stick channel index to one sensor by its device number and type, both kept as
        /// decimal strings and compared against searchProfile values converted with ToString.
        /// </summary>
        public readonly List<UserdChannel> usedChannels = new List<UserdChannel>();
        /// <summary>
        /// Every sensor the search has seen since the last loss, one instance per device number and
        /// type, whatever its connection state.
        /// </summary>
        public readonly List<AbstractAntDevice> discoveredDevices = new List<AbstractAntDevice>();
        /// <summary>
        /// Per-user sensor records keyed by user id and a number:type string; their Paired flag
        /// decides automatic connection.
        /// </summary>
        DeviceService deviceService = new DeviceService();
        /// <summary>
        /// Loads the sensor prototypes and starts a 500 ms timer whose ticks call CheckStatus on a
        /// thread-pool thread.
        /// </summary>
        private AntConnector()
        {
            var _ = _antDevice;
            deviceList.Add(new ds_AntPlus_Fit());
            deviceList.Add(new ds_AntPlus_Power());
            deviceList.Add(new ds_AntPlus_Cadence());
            deviceList.Add(new ds_AntPlus_HeartRate());
            deviceList.Add(new ds_AntPlus_BikeSpdCad(2096));
            deviceList.Add(new ds_AntPlus_Speed(2096));

            Timer aTimer = new Timer(500);
            aTimer.Elapsed += Timer_Elapsed;
            aTimer.Enabled = true;
        }

        private void CheckStatus()
        {
            // While a stick is held every tick returns here, so polling only resumes after the
            // loss handler sets _antDevice to null.
            if (_antDevice != null) return;

            CreateAntDevice();
        }
        /// <summary>
        /// Runs on a timer thread every 500 ms until a stick opens. Every exception is swallowed;
        /// a stick that fails part way is reset as a lost one and closed, and the next tick tries
        /// again.
        /// </summary>
        private void CreateAntDevice()
        {
            try
            {
                // No stick plugged in: _antDevice stays null so the next tick checks again.
                if (ANT_Common.getNumDetectedUSBDevices() == 0)
                {
                    return;
                }
                _antDevice = new ANT_Device();

                // Sticks with four or fewer channels are closed and rejected, and the next tick
                // will try again.
                if (_antDevice.getNumChannels() <= 4)
                {
                    _antDevice.Dispose();
                    _antDevice = null;
                    return;
                }



                // A refused key throws into the catch below, which resets everything as for a lost
                // stick.
                if (!_antDevice.setNetworkKey(0, ANTPLUS_NETWORK_KEY, 500))
                    throw new ApplicationException("Failed to set network key");

                IsAvailable = true;

                _antDevice.configureAdvancedBurstSplitting(true);
                // Stick-level responses share DeviceResponse with the data channels, and
                // DeviceResponse reads byte 0 of each message as a channel index.
                _antDevice.deviceResponse += DeviceResponse;
                _antDevice.serialError += antDevice_serialError;

                // Starts at 1 because channel 0 is the search channel; an 8-channel stick yields
                // channels 1 to 7 here, so ChannelCount is 7.
                for (int i = 1; i < _antDevice.getNumChannels(); i++)
                {
                    var channel = _antDevice.getChannel(i);
                    _channels.Add(channel);
                    channel.channelResponse += DeviceResponse;
                }

                if (IsAvailable)
                {
                    // Reserves index 0 under a placeholder so ConnectDevice's search for a free
                    // index never hands out the search channel.
                    usedChannels.Add(new UserdChannel
                    {
                        DeviceNumber = "scan",
                        DeviceTypeId = "",
                        Index = 0
                    });

                    StartNextSearch();
                }
            }
            catch (Exception)
            {
                // Kept in a local because the loss handler sets _antDevice to null before the
                // dispose below.
                var failedDevice = _antDevice;
                antDevice_serialError(failedDevice, ANT_Device.serialErrorCode.DeviceConnectionLost, true);
                failedDevice?.Dispose();
            }


        }

        /// <summary>
        /// Acts only on DeviceConnectionLost, which CreateAntDevice also raises itself on failure;
        /// it unhooks the response handlers and forgets channels, bindings and discovered sensors
        /// so the next stick starts from scratch.
        /// </summary>
        private void antDevice_serialError(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical)
        {
            if (error != ANT_Device.serialErrorCode.DeviceConnectionLost)
            {
                return;
            }
            if (_antDevice != null)
            {
                _antDevice.deviceResponse -= DeviceResponse;
                _antDevice.serialError -= antDevice_serialError;
            }
            // With _antDevice null again, the next timer tick tries to open a stick.
            _antDevice = null;
            IsAvailable = false;
            foreach (var antChannel in _channels)
            {
                antChannel.channelResponse -= DeviceResponse;
            }
            _channels.Clear();

            // searchChannel is still null if the stick is lost before a search was ever started.
            if (searchChannel != null)
                searchChannel.channelResponse -= antChannel_channelResponse_FeSearch;

            searchChannel = null;
            discoveredDevices.Clear();
            usedChannels.Clear();
            IsBackgroundScanning = false;
        }

        /// <summary>
        /// Hooks the search handler onto channel 0 only the first time, so repeated calls do not
        /// subscribe twice, then switches scanning on and configures the channel.
        /// </summary>
        private void StartNextSearch()
        {
            var _ = searchChannel;
            if (searchChannel == null)
            {
                searchChannel = _antDevice.getChannel(0);
                searchChannel.channelResponse += antChannel_channelResponse_FeSearch;
            }
            IsBackgroundScanning = true;
            ReSearch();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CheckStatus();
        }
  

        /// <summary>
        /// Handles the messages from channel 0: it identifies the broadcasting sensor from the
        /// channel ID appended to extended data, creates and stores a record for a new sensor, and
        /// connects sensors the signed-in user has paired.
        /// </summary>
        private void antChannel_channelResponse_FeSearch(ANT_Response response)
        {
            // A message arriving after scanning was switched off just closes the search channel.
            if (!IsBackgroundScanning)
            {
                searchChannel.closeChannel();
                return;
            }

            // Three-byte contents are channel events, not broadcast data.
            if (response.messageContents.Length == 3)
            {
                return;
            }

            var pageBytes = response.messageContents;

            // Only messages long enough to carry the appended channel ID are parsed; shorter ones
            // are ignored.
            if (response.messageContents.Length >= 14)
            {
                pageBytes = response.messageContents
                .Skip(10) //Skip Header (4) + Ext Msg (5) + Data Page Number (1)
                .Take(4).ToArray();

                // Little-endian device number, then type and transmission type; e.g. bytes
                // 0x34,0x12,0x8B,0x05 give number 4660, type 0x8B & 0x7F = 11 and transmission
                // type 5.
                var deviceNumber = pageBytes[0] + (pageBytes[1] << 8);
                var deviceTypeId = pageBytes[2] & 0x7F;
                var transmissionType = pageBytes[3];

                // A sensor already seen is matched on its searchProfile number and type, so no
                // second instance is created.
                var device = discoveredDevices.FirstOrDefault(d=> d.searchProfile.deviceNumber == deviceNumber && d.searchProfile.deviceType == deviceTypeId);
                if (device != null)
                {
                    // A connected sensor's broadcasts heard on the search channel are forwarded
                    // too, in addition to those from its own channel.
                    if (device.State == DeviceState.Connected)
                    {
                        device.handleChannelResponse(response);
                        return;
                    }
                    // With no user signed in there is nothing stored to look up, as on the
                    // new-device path below.
                    if (device.State == DeviceState.Disconnected && PubCommData.CurrentUser != null)
                    {
                        var inDb = deviceService.Get(PubCommData.CurrentUser.Id, $"{device.searchProfile.deviceNumber}:{device.searchProfile.deviceType}");
                        if (inDb != null && inDb.Paired)
                        {
                            device.Connect();
                        }
                    }


                    // Sensors that are Connecting, Disconnecting, or Disconnected without a paired
                    // record are left as they are.
                    return;
                }

                // SingleOrDefault needs the prototypes' device types to be distinct; a type no
                // prototype has ends here without a new instance.
                var deviceProfile = deviceList.SingleOrDefault(d => d.searchProfile.deviceType == deviceTypeId);
                if (deviceProfile != null)
                {
                    AbstractAntDevice newAntDevice = null;
                    // Each new sensor gets a fresh instance of its prototype's class; None and
                    // VirtualPower map to nothing, so such broadcasts are never stored.
                    switch (deviceProfile.Sensor)
                    {
                        case SensorType.Cadence:
                            newAntDevice = new ds_AntPlus_Cadence();
                            break;
                        case SensorType.None:
                            break;
                        case SensorType.HeartRate:
                            newAntDevice = new ds_AntPlus_HeartRate();
                            break;
                        case SensorType.Power:
                            newAntDevice = new ds_AntPlus_Power();
                            break;

                        case SensorType.Speed:
                            newAntDevice = new ds_AntPlus_Speed(2096);
                            break;
                        case SensorType.SpeedCadence:
                            newAntDevice = new ds_AntPlus_BikeSpdCad(2096);
                            break;
                        case SensorType.Trainer:
                            newAntDevice = new ds_AntPlus_Fit();
                            break;

                        case SensorType.VirtualPower:
                            break;
                    }

                    if (newAntDevice != null)
                    {
                        newAntDevice.DeviceNumber = (ushort)deviceNumber;
                        discoveredDevices.Add(newAntDevice);

                        // Records are keyed by the user's id plus searchProfile number and type
                        // joined by a colon, e.g. 4660:11; with nobody signed in no lookup is
                        // made.
                        var dbDevice = PubCommData.CurrentUser != null ? deviceService.Get(PubCommData.CurrentUser.Id, $"{newAntDevice.searchProfile.deviceNumber}:{newAntDevice.searchProfile.deviceType}") : null;
                        if (dbDevice == null)
                        {
                            if (PubCommData.CurrentUser != null)
                            {
                                // A first-seen sensor is stored unpaired, so it is only listed
                                // until ConnectDevice marks it paired.
                                deviceService.Add(new Model.Device
                                {
                                    MemberId = PubCommData.CurrentUser.Id,
                                    ReportedName = newAntDevice.getSourceName(),
                                    CustomName = newAntDevice.customSourceName,
                                    DeviceId = $"{newAntDevice.searchProfile.deviceNumber}:{newAntDevice.searchProfile.deviceType}",
                                    NetworkType = (int)NetworkType.Ant,
                                    SensorType = (int)newAntDevice.Sensor,
                                    Paired = false,
                                    LastConnected = 0,
                                    OnlyOutputCadence = false
                                });

                            }

                        }
                        else
                        {
                            // A sensor stored as paired is connected on its first sighting.
                            if (dbDevice.Paired)
                                newAntDevice.Connect();

                        }
                    }
                    return;
                }
            }

        }

        /// <summary>
        /// Receives messages from the stick and from data channels 1 to N-1, and routes each one to
        /// the sensor bound to its channel index through usedChannels.
        /// </summary>
        private void DeviceResponse(ANT_Response response)
        {
            var channelIndex = response.messageContents[0];

            // Responses with ID 0x40 carry an event code in byte 2; a receive failure that sends
            // the channel back to search disconnects the sensor bound there.
            if (response.responseID == 0x40)
            {
                var eventCode = (ANT_ReferenceLibrary.ANTEventID)response.messageContents[2];
                if (eventCode == ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08)
                {
                    System.Diagnostics.Trace.WriteLine(eventCode + ",  " + string.Join(",", response.messageContents));
                    // cc is null for a channel missing from usedChannels, e.g. just after a
                    // disconnect; then no device matches.
                    var cc = usedChannels.Where(d => d.Index == channelIndex).FirstOrDefault();

                    var failedDevice = discoveredDevices.SingleOrDefault(d => d.searchProfile.deviceNumber.ToString() == cc?.DeviceNumber && d.searchProfile.deviceType.ToString() == cc?.DeviceTypeId);
                    if (failedDevice != null)
                    {
                        // Stops here so the failure event is not passed to the sensor as data.
                        failedDevice.Disconnect(false);
                        return;
                    }

                }
            }

            // Other three-byte contents stop here.
            if (response.messageContents.Length == 3)
            {
                return;
            }

            var m = string.Join(",", response.messageContents);

            // Channel 0's placeholder entry never matches a sensor, since its number text is not
            // numeric and its type text is empty.
            var cc1 = usedChannels.Where(d => d.Index == channelIndex).FirstOrDefault();


            var device = discoveredDevices.SingleOrDefault(d => d.searchProfile.deviceNumber.ToString() == cc1?.DeviceNumber && d.searchProfile.deviceType.ToString() == cc1?.DeviceTypeId);

            if (device != null)
            {
                // The first data message after ConnectDevice only promotes the sensor to Connected
                // and is not forwarded.
                if (device.State == DeviceState.Connecting)
                {
                    device.State = DeviceState.Connected;
                    return;
                }
                device.handleChannelResponse(response);

            }
        }

        /// <summary>
        /// Writes a raw message straight to the stick; a stick must be held when this is called.
        /// </summary>
        public bool SendMessage(byte msgID, byte[] msgData)
        {
            return _antDevice.writeRawMessageToDevice(msgID, msgData);
        }

        /// <summary>
        /// Returns false with no stick, otherwise true only when the library reports Pass for the
        /// burst on the message's channel.
        /// </summary>
        public bool SendBurstMessage(ANTBurstMessage message)
        {
            if (_antDevice == null)
            {
                return false;
            }
            return _antDevice.getChannel(message.Channel).sendBurstTransfer(message.Data, 0) == ANT_ReferenceLibrary.MessagingReturnCode.Pass;
        }

        public bool SendMessage(ANTMessage  data)
        {
            return SendMessage(data.Id, data.Data);
        }
        /// <summary>
        /// Configures channel 0 as an always-searching wildcard receiver and opens it; does nothing
        /// while scanning is off.
        /// </summary>
        private void ReSearch()
        {
            if (!IsBackgroundScanning) return;

            var _ = searchChannel;
            byte searchWaveform = 0;
            byte searchTimeout = 4;
            searchTimeout = 0xFF;

            searchChannel.assignChannelExt(ANT_ReferenceLibrary.ChannelType.ADV_TxRx_Only_or_RxAlwaysWildCard_0x40, 0x00, ANT_ReferenceLibrary.ChannelTypeExtended.ADV_AlwaysSearch_0x01);
            // All-zero number, type and transmission type act as wildcards, so any sensor on the
            // frequency is heard.
            searchChannel.setChannelID(0x0000, false, 0x00, 0x00);
            // Search frequency offset of 57 MHz above 2400 MHz.
            searchChannel.setChannelFreq(57);

            SendMessage(0x66, new byte[] { searchWaveform, Convert.ToByte(true) });
            searchChannel.setLowPrioritySearchTimeout(searchTimeout);
            searchChannel.setChannelSearchTimeout(0x00);
            searchChannel.openChannel(500);
        }
        /// <summary>
        /// Binds a sensor to the first free channel index, opens a receive channel for it from its
        /// search profile, and leaves it Connecting until DeviceResponse sees data.
        /// </summary>
        public void ConnectDevice(AbstractAntDevice device)
        {
            // A sensor already bound to a channel is ignored.
            var d = usedChannels.Any(u => u.DeviceNumber == device.searchProfile.deviceNumber.ToString() && u.DeviceTypeId == device.searchProfile.deviceType.ToString());
            if (d)
            {
                return;
            }
            // At most one trainer, one power meter, one cadence sensor and one heart-rate sensor
            // may be Connected or Connecting at once; each check compares the same Sensor, so a
            // trainer and a power meter can both connect, and speed and speed-cadence sensors have
            // no limit.
            if (device.Sensor == SensorType.Trainer || device.Sensor == SensorType.Power)
            {
                var foundedTrainer = discoveredDevices.Where(s => s.Sensor == device.Sensor && (s.State == DeviceState.Connected || s.State == DeviceState.Connecting)).Any();
                if (foundedTrainer) return;
            }

            if (device.Sensor == SensorType.Cadence)
            {
                var foundedTrainer = discoveredDevices.Where(s => s.Sensor == device.Sensor && (s.State == DeviceState.Connected || s.State == DeviceState.Connecting)).Any();

                if (foundedTrainer) return;
            }

            if (device.Sensor == SensorType.HeartRate)
            {
                var foundedTrainer = discoveredDevices.Where(s => s.Sensor == device.Sensor && (s.State == DeviceState.Connected || s.State == DeviceState.Connecting)).Any();

                if (foundedTrainer) return;
            }

            // Searches indexes 0 to ChannelCount for one not yet in usedChannels; with an
            // 8-channel stick that is 0 to 7, and since 0 is the placeholder the first sensor gets
            // 1.
            for (int i = 0; i <= ChannelCount; i++)
            {
                if (!usedChannels.Any(u => u.Index == (byte)i))
                {
                    usedChannels.Add(new UserdChannel
                    {
                        DeviceNumber = device.searchProfile.deviceNumber.ToString(),
                        DeviceTypeId = device.searchProfile.deviceType.ToString(),
                        Index = (byte)i
                    });
                    break;
                }
            }

            // Connecting marks the device paired for the current user, so the search will
            // reconnect it automatically later; with nobody signed in nothing is stored.
            var deviceDb = PubCommData.CurrentUser != null ? deviceService.Get(PubCommData.CurrentUser.Id, device.searchProfile.deviceNumber + ":" + device.searchProfile.deviceType) : null;
            if (deviceDb != null && deviceDb.Paired == false)
            {
                deviceDb.Paired = true;
                deviceService.Update(deviceDb);
            }

            // Reads back the entry just added to learn which index was chosen.
            var usedChannel = usedChannels.Where(c => c.DeviceNumber == device.searchProfile.deviceNumber.ToString() && c.DeviceTypeId == device.searchProfile.deviceType.ToString()).Single();
            var antChannel = _antDevice.getChannel(usedChannel.Index);
            antChannel.assignChannel(ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00, 0x00);

            // Matches exactly this sensor's number, type and transmission type rather than a
            // wildcard.
            antChannel.setChannelID(device.searchProfile.deviceNumber, false, device.searchProfile.deviceType, device.searchProfile.transType);

            antChannel.setChannelPeriod(device.searchProfile.messagePeriod);
            antChannel.setChannelFreq(device.searchProfile.rfOffset);

            antChannel.openChannel();
            // Connected is only set in DeviceResponse, on the first message from this channel.
            device.State = DeviceState.Connecting;
        }

        /// <summary>
        /// Closes and frees the sensor's channel and marks it Disconnected; with save set it also
        /// clears the stored Paired flag so the search no longer connects it on sight.
        /// </summary>
        public void DisconnectDevice(AbstractAntDevice device, bool save)
        {
            var deviceNumber = device.searchProfile.deviceNumber.ToString();
            var deviceType = device.searchProfile.deviceType.ToString();
            var usedChannel = usedChannels.SingleOrDefault(u => u.DeviceNumber == deviceNumber && u.DeviceTypeId == deviceType);

            // An unbound sensor is left untouched, including its state.
            if (usedChannel == null)
                return;

            device.State = DeviceState.Disconnecting;
            var usedChannelId = usedChannel.Index;

            var channel = _antDevice.getChannel(usedChannelId);
            CloseChannel(channel);
            // Freeing the entry lets ConnectDevice reuse this index.
            usedChannels.Remove(usedChannel);
            device.State = DeviceState.Disconnected;

            // With save false a paired record stays paired, so for a signed-in user the search
            // handler connects the sensor again when it is next heard while Disconnected.
            if (save)
            {
                DeviceService ss = new DeviceService();
                var deviceDb = PubCommData.CurrentUser != null ? ss.Get(PubCommData.CurrentUser.Id, device.searchProfile.deviceNumber + ":" + device.searchProfile.deviceType) : null;
                if (deviceDb != null && deviceDb.Paired)
                {
                    deviceDb.Paired = false;
                    ss.Update(deviceDb);
                }
            }


        }

        public void Dispose()
        {
            discoveredDevices.Clear();
            deviceList.Clear();
            _channels.Clear();
            _antDevice?.Dispose();
        }

        /// <summary>
        /// Closes the channel and then unassigns it, waiting up to 500 ms for each step, so that
        /// ConnectDevice can assign it again later.
        /// </summary>
        public void CloseChannel(ANT_Channel channel)
        {
            channel.closeChannel(500);
            channel.unassignChannel(500);
        }
    }

    /// <summary>
    /// Channel binding entry: Index 0 with number scan is the search-channel placeholder, and the
    /// other entries hold a sensor's number and type as decimal strings.
    /// </summary>
    public class UserdChannel
    {
        public string DeviceNumber { get; set; }
        public string DeviceTypeId { get; set; }
        public byte Index { get; set; }
    }
    /// <summary>
    /// Raw outgoing message: Id is the message ID, Data its payload beginning with the channel
    /// number, and Size the payload length, which the message builders set equal to Data's length.
    /// </summary>
    public class ANTMessage
    {
        public byte Id { get; set; }
        public byte Size { get; set; }
        public byte[] Data { get; set; }
    }
    /// <summary>
    /// Values read from data page 0x50 by ManufacturerDataPageHandler and passed to its callback.
    /// </summary>
    public class ManufacturerDataPageContent
    {
        public int HardwareRevision { get; }
        public int ManufacturerId { get; }
        public int ModelNumber { get; }

        public ManufacturerDataPageContent(int hwRevision, int mfgId, int modelNumber)
        {
            HardwareRevision = hwRevision;
            ManufacturerId = mfgId;
            ModelNumber = modelNumber;
        }
    }
}
