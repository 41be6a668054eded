/*
 * Holds the fields of one CMPP_SUBMIT and serialises them in protocol order through PacketWriter.
 * The sequence id is fixed when the object is constructed, and every other field is set
 * afterwards. Integers go out big-endian at fixed widths and strings as zero-padded ASCII.
 * Msg_Content is encoded according to Msg_Fmt, with its byte length in front of it. The fields
 * before the destinations take 117 bytes, so the packet size is 12 + 117 + 21 × destinations + 1 +
 * content bytes + 8.
 */
using System;
using System.Text;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// SP 向 ISMG 提交短信
    /// </summary>
    public class CMPP_SUBMIT
    {
        private readonly UInt32 _Sequence_Id;

        public CMPP_SUBMIT(UInt32 Sequence_Id)
        {
            _Sequence_Id = Sequence_Id;
        }

        public UInt64 Msg_Id { get; set; }
        public UInt32 Pk_total { get; set; }
        public UInt32 Pk_number { get; set; }
        public UInt32 Registered_Delivery { get; set; }
        public UInt32 Msg_level { get; set; }
        public String Service_Id { get; set; }
        public UInt32 Fee_UserType { get; set; }
        public String Fee_terminal_Id { get; set; }
        public UInt32 TP_pId { get; set; }
        public UInt32 TP_udhi { get; set; }
        /// <summary>
        /// 0：ASCII；8：UCS2
        /// </summary>
        public UInt32 Msg_Fmt { get; set; }
        public String Msg_src { get; set; }
        public String FeeType { get; set; }
        public String FeeCode { get; set; }
        public String ValId_Time { get; set; }
        public String At_Time { get; set; }
        public String Src_Id { get; set; }
        /// <summary>
        /// Written exactly as given and not compared with the length of Dest_terminal_Id, while
        /// every array entry is written, so the two must agree for a receiver to parse the body.
        /// </summary>
        public UInt32 DestUsr_tl { get; set; }
        public String[] Dest_terminal_Id { get; set; }
        public String Msg_Content { get; set; }
        public String Reserve { get; set; }
        public String WapURL { get; set; }

        public Byte[] ToBytes()
        {
            PacketWriter writer = new PacketWriter();
            writer.Int(Msg_Id, 8);
            writer.Int(Pk_total, 1);
            writer.Int(Pk_number, 1);
            writer.Int(Registered_Delivery, 1);
            writer.Int(Msg_level, 1);
            writer.Text(Service_Id, 10);
            writer.Int(Fee_UserType, 1);
            writer.Text(Fee_terminal_Id, 21);
            writer.Int(TP_pId, 1);
            writer.Int(TP_udhi, 1);
            writer.Int(Msg_Fmt, 1);
            writer.Text(Msg_src, 6);
            writer.Text(FeeType, 2);
            writer.Text(FeeCode, 6);
            writer.Text(ValId_Time, 17);
            writer.Text(At_Time, 17);
            writer.Text(Src_Id, 21);
            writer.Int(DestUsr_tl, 1);
            // Dest_terminal_Id must not be null, or the foreach throws; each number takes 21
            // bytes.
            foreach (String terminalId in Dest_terminal_Id)
            {
                writer.Text(terminalId, 21);
            }
            // Msg_Fmt 8 gives UCS2 as big-endian UTF-16, two bytes per character, so a
            // 67-character part takes 134 bytes. Any other Msg_Fmt value uses ASCII, which turns
            // non-ASCII characters into '?'.
            Byte[] content = (Msg_Fmt == 8 ? Encoding.BigEndianUnicode : Encoding.ASCII).GetBytes(Msg_Content);
            // Only the low byte of the length is written, so the encoded content must stay within
            // 255 bytes.
            writer.Int((UInt32)content.Length, 1);
            writer.Bytes(content);
            writer.Text(Reserve, 8);
            // With two destinations and 134 content bytes this gives 12 + 117 + 42 + 1 + 134 + 8 =
            // 314 bytes.
            return writer.ToBytes(CMPP_Command_Id.CMPP_SUBMIT, _Sequence_Id);
        }
    }
}
