/*
 * Splits a received packet into its parsed header and a copy of the body, whose size is
 * Total_Length minus 12. The array must hold at least Total_Length bytes, and any bytes beyond
 * that are left out.
 */
using System;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// 收到的一个完整消息：消息头及消息体
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Byte[] packet)
        {
            Header = new MessageHeader(packet);
            BodyData = new Byte[Header.Total_Length - MessageHeader.Length];
            Array.Copy(packet, MessageHeader.Length, BodyData, 0, BodyData.Length);
        }

        public MessageHeader Header { get; private set; }
        public Byte[] BodyData { get; private set; }
    }
}
