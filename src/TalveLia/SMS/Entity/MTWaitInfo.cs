/*
 * Holds one message waiting to be sent. The constructor's twelve arguments map one to one onto the
 * properties, in the same order. Every property also has a public setter, so a value given at
 * construction can be replaced later without any check.
 */
using System;

namespace TalveLia.SMS.Entity
{
    /// <summary>
    /// 待下发的短信
    /// </summary>
    public class MTWaitInfo
    {
        public MTWaitInfo(String mtId, String longServNo, String servCode, String mobileNo, Int32 msgType, String feeType, String fee,
                          String smsContent, String wapURL, String linkId, UInt32 msgSum, UInt32 msgSub)
        {
            MT_ID = mtId;
            LONG_SERV_NO = longServNo;
            SERV_CODE = servCode;
            MOBILE_NO = mobileNo;
            MSG_TYPE = msgType;
            FEE_TYPE = feeType;
            FEE = fee;
            SMS_CONTENT = smsContent;
            WapURL = wapURL;
            LINK_ID = linkId;
            MSG_SUM = msgSum;
            MSG_SUB = msgSub;
        }

        public String MT_ID { get; set; }
        /// <summary>
        /// 长号码，填入 Src_Id
        /// </summary>
        public String LONG_SERV_NO { get; set; }
        /// <summary>
        /// 业务代码，填入 Service_Id
        /// </summary>
        public String SERV_CODE { get; set; }
        public String MOBILE_NO { get; set; }
        public Int32 MSG_TYPE { get; set; }
        public String FEE_TYPE { get; set; }
        public String FEE { get; set; }
        public String SMS_CONTENT { get; set; }
        public String WapURL { get; set; }
        public String LINK_ID { get; set; }
        public UInt32 MSG_SUM { get; set; }
        public UInt32 MSG_SUB { get; set; }
    }
}
