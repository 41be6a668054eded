/*
 * Decides whether an SMS text needs splitting and cuts it into numbered parts, counting UTF-16
 * chars rather than bytes. Text of up to 70 characters fits one message; longer text is cut into
 * 67-character parts, so 150 characters give parts of 67, 67 and 16.
 */
using System;
using System.Collections.Generic;

namespace TalveLia.SMS.DBFactory
{
    public static class MTFactory
    {
        /// <summary>
        /// 单条短信的最大字数
        /// </summary>
        public const Int32 SMS_LENGTH = 70;
        /// <summary>
        /// 长短信每段的字数
        /// </summary>
        public const Int32 PART_LENGTH = 67;

        /// <summary>
        /// 内容超过一条短信时需拆分
        /// </summary>
        public static bool checkSplitSMSContent(String content)
        {
            return content.Length > SMS_LENGTH;
        }

        /// <summary>
        /// 按每段 67 字拆分，键为段号 1..n
        /// </summary>
        public static Dictionary<int, string> SplitContent(String content)
        {
            Dictionary<int, string> dict = new Dictionary<int, string>();
            // Keys start at 1 and follow the order of the text, and the last part holds whatever
            // remains. Empty text gives an empty dictionary.
            for (Int32 index = 0; index < content.Length; index += PART_LENGTH)
            {
                dict.Add(dict.Count + 1, content.Substring(index, Math.Min(PART_LENGTH, content.Length - index)));
            }
            return dict;
        }
    }
}
