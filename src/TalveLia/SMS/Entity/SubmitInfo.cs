/*
 * Pairs a waiting message with a SeqID and a SubmitTimes count; it only stores the three values,
 * and each of them can be set again later.
 */
using System;

namespace TalveLia.SMS.Entity
{
    /// <summary>
    /// 一次下发：短信及其流水号
    /// </summary>
    public class SubmitInfo
    {
        public SubmitInfo(MTWaitInfo mtWait, UInt32 seqId, Int32 submitTimes)
        {
            MTWait = mtWait;
            SeqID = seqId;
            SubmitTimes = submitTimes;
        }

        public MTWaitInfo MTWait { get; set; }
        public UInt32 SeqID { get; set; }
        public Int32 SubmitTimes { get; set; }
    }
}
