/*
 * Accumulates a message body in a MemoryStream through Int, Text and Bytes, in the order they are
 * called. ToBytes then wraps the body with a header whose Total_Length is 12 plus the body length.
 */
using System;
using System.IO;
using System.Text;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// 按 CMPP 格式写消息体：整数网络字节序，字符串 ASCII 左对齐、不足位补 0
    /// </summary>
    internal class PacketWriter
    {
        private readonly MemoryStream _Body = new MemoryStream();

        public void Int(UInt64 value, Int32 size)
        {
            // Writes the lowest size bytes of value, most significant first. For value 0x20 and
            // size 4 this gives 00 00 00 20, and any bits above size bytes are dropped.
            for (Int32 index = size - 1; index >= 0; index--)
            {
                _Body.WriteByte((Byte)(value >> (8 * index)));
            }
        }

        public void Text(String value, Int32 size)
        {
            Byte[] bytes = new Byte[size];
            // A null value throws here, so every Text field must be set. Non-ASCII characters
            // become '?'. Longer text is cut to size and shorter text is padded with zero bytes,
            // so "71" in 10 bytes becomes 71 followed by eight zeros.
            Byte[] text = Encoding.ASCII.GetBytes(value);
            Array.Copy(text, bytes, Math.Min(text.Length, size));
            Bytes(bytes);
        }

        public void Bytes(Byte[] value)
        {
            _Body.Write(value, 0, value.Length);
        }

        /// <summary>
        /// 加上消息头，返回整个消息
        /// </summary>
        public Byte[] ToBytes(CMPP_Command_Id Command_Id, UInt32 Sequence_Id)
        {
            Byte[] packet = new Byte[MessageHeader.Length + _Body.Length];
            new MessageHeader((UInt32)packet.Length, Command_Id, Sequence_Id).ToBytes().CopyTo(packet, 0);
            _Body.ToArray().CopyTo(packet, MessageHeader.Length);
            return packet;
        }
    }
}
