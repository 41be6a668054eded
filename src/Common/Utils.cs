/*
 * Parses text as an Int32 with Int32.TryParse and returns the caller's default when parsing fails,
 * as for "abc" or null.
 */
using System;

namespace Common
{
    public static class Utils
    {
        /// <summary>
        /// 字符串转整数，为空或不是数字时返回默认值
        /// </summary>
        public static Int32 StrToInt(String text, Int32 defValue)
        {
            Int32 value;
            return Int32.TryParse(text, out value) ? value : defValue;
        }
    }
}
