/*
 * Bit and counter helpers for decoding ANT payloads. GetDifference gives the forward distance of a
 * wrapping 8-bit counter, e.g. current 3 and previous 250 give 9. Contains compares arrays by
 * content, not by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.PowerFun.Extensions
{
    public static class ByteExtensions
    {
        public static byte GetDifference(this byte currentVal, byte previousVal)
        {
            byte result = (byte)(currentVal - previousVal);
            if (previousVal > currentVal)
            {
                result = (byte)(255 + result + 1);
            }
            return result;
        }
        public static bool Contains(this IEnumerable<byte[]> enumerable, byte[] bytes) =>
             enumerable.Any(x => x.SequenceEqual(bytes));
        public static bool IsFlagSet(this byte value, byte flag)
        {
            return (value & flag) != 0;
        }
        /// <summary>
        /// Position 0 is the least significant bit, e.g. position 3 tests 0x08.
        /// </summary>
        public static bool IsFlagSetAtPosition(this byte value, byte position)
        {
            return (value & (1 << position)) != 0;
        }
    }
}
