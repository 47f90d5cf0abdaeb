/*
 * Query outcome numbered from 1, so the default value 0 has no name.
 */
namespace Rhino.PowerFun.Devices.Bluetooth
{
    public enum QueryPropertyMatchResult
    {
        Match = 1,
        NoMatch,
        Exception
    }
}
