/*
 * Models the 12-byte header at the start of every CMPP message and converts it to and from
 * big-endian bytes: Total_Length at offset 0, Command_Id at 4 and Sequence_Id at 8. PacketWriter
 * uses the field constructor and ToBytes when it builds a packet, and MessageEventArgs parses
 * incoming packets with the byte constructor.
 */
using System;
using System.Buffers.Binary;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// 消息头：Total_Length、Command_Id、Sequence_Id，共 12 字节，网络字节序
    /// </summary>
    public class MessageHeader
    {
        public const Int32 Length = 12;

        public MessageHeader(UInt32 Total_Length, CMPP_Command_Id Command_Id, UInt32 Sequence_Id)
        {
            this.Total_Length = Total_Length;
            this.Command_Id = Command_Id;
            this.Sequence_Id = Sequence_Id;
        }

        /// <summary>
        /// Reads only the first 12 bytes, so a whole packet can be passed in. A Command_Id outside
        /// the enum still casts and keeps its raw value.
        /// </summary>
        public MessageHeader(Byte[] bytes)
        {
            Total_Length = BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(0));
            Command_Id = (CMPP_Command_Id)BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(4));
            Sequence_Id = BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(8));
        }

        /// <summary>
        /// Counts the header as well, so a message with no body has a Total_Length of 12.
        /// </summary>
        public UInt32 Total_Length { get; set; }
        public CMPP_Command_Id Command_Id { get; set; }
        public UInt32 Sequence_Id { get; set; }

        public Byte[] ToBytes()
        {
            Byte[] bytes = new Byte[Length];
            BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(0), Total_Length);
            BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(4), (UInt32)Command_Id);
            BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(8), Sequence_Id);
            return bytes;
        }
    }
}
