/*
 * Base for outgoing ANT commands; it stores the channel number that a GetMessage implementation
 * builds into its payload.
 */
namespace Rhino.PowerFun.Devices.ANT.Messages
{
    public abstract class BaseMessage
    {
        protected byte Channel;

        public BaseMessage(byte channel)
        {
            Channel = channel;
        }

        public abstract ANTMessage GetMessage();
    }

}
