/*
 * UTF-8 Base64 round-trip, e.g. "abc" becomes "YWJj". Empty or whitespace input decodes to "", and
 * malformed Base64 throws FormatException.
 */
using System;
using System.Text;

namespace Rhino.PowerFun.Extensions
{
    public static class StringExtensions
    {
        public static string ToBase64String(this string source)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(source));
        }

        public static string FromBase64String(this string encodedString)
        {
            if (string.IsNullOrWhiteSpace(encodedString))
            {
                return "";
            }

            var data = Convert.FromBase64String(encodedString);

            return Encoding.UTF8.GetString(data);
        }

    }
}
