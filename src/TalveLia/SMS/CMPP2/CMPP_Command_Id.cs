/*
 * Command_Id values carried in the message header; each response value is its request's value with
 * the high bit 0x80000000 set.
 */
using System;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// CMPP 2.0 消息类型
    /// </summary>
    public enum CMPP_Command_Id : UInt32
    {
        CMPP_CONNECT = 0x00000001,
        CMPP_CONNECT_RESP = 0x80000001,
        CMPP_SUBMIT = 0x00000004,
        CMPP_ACTIVE_TEST = 0x00000008,
        CMPP_ACTIVE_TEST_RESP = 0x80000008
    }
}
