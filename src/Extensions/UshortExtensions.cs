/*
 * Forward distance of a wrapping 16-bit counter, e.g. current 5 and previous 65530 give 11.
 */
namespace Rhino.PowerFun.Extensions
{
    public static class UshortExtensions
    {
        public static ushort GetDifference(this ushort currentVal, ushort previousVal)
        {
            ushort result = (ushort)(currentVal - previousVal);
            if (previousVal > currentVal)
            {
                result = (ushort)(65535 + result + 1);
            }
            return result;
        }
    }
}
