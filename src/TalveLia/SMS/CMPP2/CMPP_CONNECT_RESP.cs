/*
 * Parses a whole CMPP_CONNECT_RESP packet, header included, by skipping the 12-byte header. Status
 * is body byte 0, AuthenticatorISMG is bytes 1 to 16 and Version is byte 17, so the array must
 * hold at least 30 bytes.
 */
using System;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// ISMG 对连接请求的应答
    /// </summary>
    public class CMPP_CONNECT_RESP
    {
        public CMPP_CONNECT_RESP(Byte[] packet)
        {
            Status = packet[MessageHeader.Length];
            AuthenticatorISMG = new Byte[16];
            Array.Copy(packet, MessageHeader.Length + 1, AuthenticatorISMG, 0, 16);
            Version = packet[MessageHeader.Length + 17];
        }

        /// <summary>
        /// 0：正确；1：消息结构错；2：非法源地址；3：认证错；4：版本太高
        /// </summary>
        public UInt32 Status { get; private set; }
        public Byte[] AuthenticatorISMG { get; private set; }
        public UInt32 Version { get; private set; }
    }
}
