// Stand-in for the ANT USB stick and its vendor driver library (ANT_Managed_Library). These
// machines have no stick, and no package registry serves the library, so this plain replacement
// holds only the members the device layer calls. It keeps what is configured and sent, and lets a
// test or the example play a sensor by delivering messages to a channel as the stick would.
using System;
using System.Collections.Generic;

namespace ANT_Managed_Library
{
    public static class ANT_Common
    {
        /// <summary>One stick is always plugged in.</summary>
        public static int getNumDetectedUSBDevices() => 1;
    }

    public class ANT_Response
    {
        public byte responseID;
        public byte[] messageContents;

        public ANT_Response(byte responseID, byte[] messageContents)
        {
            this.responseID = responseID;
            this.messageContents = messageContents;
        }
    }

    public static class ANT_ReferenceLibrary
    {
        public enum ANTEventID : byte { EVENT_RX_FAIL_GO_TO_SEARCH_0x08 = 0x08 }
        public enum ANTMessageID : byte { BROADCAST_DATA_0x4E = 0x4E }
        public enum ChannelType : byte { BASE_Slave_Receive_0x00 = 0x00, ADV_TxRx_Only_or_RxAlwaysWildCard_0x40 = 0x40 }
        public enum ChannelTypeExtended : byte { ADV_AlwaysSearch_0x01 = 0x01 }
        public enum MessagingReturnCode : byte { Pass = 0x00 }
    }

    public class ANT_Device : IDisposable
    {
        public enum serialErrorCode { DeviceConnectionLost }

        /// <summary>The stick opened last, for a test or the example to reach.</summary>
        public static ANT_Device lastOpened { get; private set; }

        /// <summary>Every raw message written to the stick, in order.</summary>
        public readonly List<(byte id, byte[] data)> sentMessages = new List<(byte, byte[])>();

        readonly ANT_Channel[] channels = new ANT_Channel[8];

#pragma warning disable CS0067 // the stand-in has no stick-level messages to raise
        public event Action<ANT_Response> deviceResponse;
#pragma warning restore CS0067
        public event Action<ANT_Device, serialErrorCode, bool> serialError;

        public ANT_Device()
        {
            for (byte i = 0; i < channels.Length; i++)
                channels[i] = new ANT_Channel(i);
            lastOpened = this;
        }

        public int getNumChannels() => channels.Length;

        /// <summary>Set by a test: every stick refuses the network key while it is true.</summary>
        public static volatile bool refuseNetworkKey;

        public bool setNetworkKey(byte netNumber, byte[] networkKey, uint responseWaitTime) => !refuseNetworkKey;

        public void configureAdvancedBurstSplitting(bool splitBursts) { }

        /// <summary>Throws for a channel number the stick does not have.</summary>
        public ANT_Channel getChannel(int num) => channels[num];

        public bool writeRawMessageToDevice(byte msgID, byte[] msgData)
        {
            sentMessages.Add((msgID, msgData));
            return true;
        }

        /// <summary>Raises serialError as a stick pulled out of its port does.</summary>
        public void unplug() => serialError?.Invoke(this, serialErrorCode.DeviceConnectionLost, true);

        public void Dispose() { }
    }

    public class ANT_Channel
    {
        public readonly byte channelNumber;
        public bool isAssigned, isOpen;
        public ANT_ReferenceLibrary.ChannelType channelType;
        public ANT_ReferenceLibrary.ChannelTypeExtended? extendedType;
        public ushort deviceNumber, period;
        public byte deviceType, transmissionType, frequency, lowPrioritySearchTimeout, searchTimeout;

        /// <summary>Every burst sent on this channel, in order.</summary>
        public readonly List<byte[]> bursts = new List<byte[]>();

        public event Action<ANT_Response> channelResponse;

        public ANT_Channel(byte channelNumber) => this.channelNumber = channelNumber;

        public void assignChannel(ANT_ReferenceLibrary.ChannelType type, byte networkNumber)
        {
            channelType = type;
            extendedType = null;
            isAssigned = true;
        }

        public void assignChannelExt(ANT_ReferenceLibrary.ChannelType type, byte networkNumber, ANT_ReferenceLibrary.ChannelTypeExtended extended)
        {
            assignChannel(type, networkNumber);
            extendedType = extended;
        }

        public void setChannelID(ushort deviceNumber, bool pairingEnabled, byte deviceType, byte transmissionType)
        {
            this.deviceNumber = deviceNumber;
            this.deviceType = deviceType;
            this.transmissionType = transmissionType;
        }

        public void setChannelPeriod(ushort period) => this.period = period;
        public void setChannelFreq(byte frequency) => this.frequency = frequency;
        public void setLowPrioritySearchTimeout(byte timeout) => lowPrioritySearchTimeout = timeout;
        public void setChannelSearchTimeout(byte timeout) => searchTimeout = timeout;
        public void openChannel(uint responseWaitTime = 0) => isOpen = true;
        public void closeChannel(uint responseWaitTime = 0) => isOpen = false;
        public void unassignChannel(uint responseWaitTime = 0) => isAssigned = false;

        public ANT_ReferenceLibrary.MessagingReturnCode sendBurstTransfer(byte[] data, uint responseWaitTime)
        {
            bursts.Add(data);
            return ANT_ReferenceLibrary.MessagingReturnCode.Pass;
        }

        /// <summary>Delivers a message from the air: contents start with this channel's number.</summary>
        public void receiveMessage(byte responseID, params byte[] contents) =>
            channelResponse?.Invoke(new ANT_Response(responseID, contents));

        /// <summary>A sensor's 8-byte data page, as a broadcast (0x4E) on this channel.</summary>
        public void receiveBroadcast(params byte[] page) =>
            receiveMessage(0x4E, [channelNumber, .. page]);

        /// <summary>
        /// A broadcast with the extended channel ID the stick adds while searching: flag 0x80, device
        /// number little-endian, device type and transmission type after the page.
        /// </summary>
        public void receiveExtendedBroadcast(ushort deviceNumber, byte deviceType, byte transmissionType, params byte[] page) =>
            receiveMessage(0x4E, [channelNumber, .. page, 0x80, (byte)deviceNumber, (byte)(deviceNumber >> 8), deviceType, transmissionType]);
    }
}
