using System;

namespace Rhino.PowerFun.Helper
{
    public static class CommonHelper
    {
        /// <summary>
        /// A random whole number from min to max, both included.
        /// </summary>
        public static int GenerateRandomInteger(int min, int max)
        {
            return Random.Shared.Next(min, max + 1);
        }
    }
}
