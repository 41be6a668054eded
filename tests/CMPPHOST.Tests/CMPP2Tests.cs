/*
 * Checks the CMPP 2.0 encoders and parsers byte by byte: the login packet with its MD5
 * authenticator and timestamp, the split of a long text and the UCS2 submit of one part, and the
 * parsing of a refusing CMPP_CONNECT_RESP. Every offset in the asserts follows from the 12-byte
 * header plus the fixed field widths written by PacketWriter.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.DBFactory;
using Xunit;

namespace CMPPHOST.Tests
{
    public class CMPP2Tests
    {
        private static String Ascii(Byte[] packet, Int32 offset, Int32 size)
        {
            return Encoding.ASCII.GetString(packet, offset, size);
        }

        [Fact]
        public void ConnectCarriesTheAuthenticatorAndTheTimestampWithItsLeadingZero()
        {
            Byte[] packet = new CMPP_CONNECT("901234", "secret", new DateTime(2026, 3, 5, 7, 8, 9), 0x20, 1).ToBytes();

            // A 12-byte header plus 6 + 16 + 1 + 4 body bytes gives 39.
            Assert.Equal(39, packet.Length);
            MessageHeader header = new MessageHeader(packet);
            Assert.Equal(new Object[] { 39u, CMPP_Command_Id.CMPP_CONNECT, 1u }, new Object[] { header.Total_Length, header.Command_Id, header.Sequence_Id });
            Assert.Equal("901234", Ascii(packet, 12, 6));
            // The expected hash is built independently: the SP id, nine zero bytes, the password
            // and the ten-digit timestamp, whose leading zero must survive in the string.
            Byte[] auth = MD5.HashData(Encoding.ASCII.GetBytes("901234\0\0\0\0\0\0\0\0\0secret0305070809"));
            Assert.Equal(auth, packet[18..34]);
            Assert.Equal(0x20, packet[34]);
            // The integer field loses the leading zero: 0305070809 goes out as 305070809,
            // big-endian at offset 35.
            Assert.Equal(305070809u, BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(35)));
        }

        [Fact]
        public void LongTextIsSplitIntoPartsAndEachPartSubmittedInUcs2()
        {
            // 100 CJK characters and 50 ASCII characters make 150 UTF-16 chars; 70 characters
            // still fit one message, while 71 need splitting.
            String content = new String('短', 100) + new String('x', 50);
            Assert.False(MTFactory.checkSplitSMSContent(content.Substring(0, 70)));
            Assert.True(MTFactory.checkSplitSMSContent(content.Substring(0, 71)));
            var parts = MTFactory.SplitContent(content);
            Assert.Equal(new[] { 1, 2, 3 }, parts.Keys.ToArray());
            // 150 = 67 + 67 + 16, and joining the parts in key order gives back the original text.
            Assert.Equal(new[] { 67, 67, 16 }, parts.Values.Select(p => p.Length).ToArray());
            Assert.Equal(content, String.Concat(parts.Values));

            // Part 2 holds characters 67 to 133, all of them CJK, so it needs Msg_Fmt 8; ASCII
            // would turn them into '?'.
            CMPP_SUBMIT submit = new CMPP_SUBMIT(7)
            {
                Msg_Id = 0x0102030405060708, Pk_total = 3, Pk_number = 2, Registered_Delivery = 1, Msg_level = 1,
                Service_Id = "71", Fee_terminal_Id = "", Msg_Fmt = 8, Msg_src = "901234", FeeType = "01", FeeCode = "0",
                ValId_Time = "", At_Time = "", Src_Id = "1069000171", Dest_terminal_Id = new[] { "8613502010000", "8613502010001" },
                DestUsr_tl = 2, Msg_Content = parts[2], Reserve = ""
            };
            Byte[] packet = submit.ToBytes();

            Assert.Equal(new Object[] { (UInt32)packet.Length, CMPP_Command_Id.CMPP_SUBMIT, 7u },
                new Object[] { BinaryPrimitives.ReadUInt32BigEndian(packet), (CMPP_Command_Id)BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(4)), BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(8)) });
            Assert.Equal(0x0102030405060708ul, BinaryPrimitives.ReadUInt64BigEndian(packet.AsSpan(12)));
            // Msg_Id fills bytes 12 to 19, then Pk_total, Pk_number, Registered_Delivery and
            // Msg_level fill bytes 20 to 23, and Service_Id starts at 24.
            Assert.Equal(new Byte[] { 3, 2, 1, 1 }, packet[20..24]);
            Assert.Equal("71\0\0\0\0\0\0\0\0", Ascii(packet, 24, 10));
            // Msg_Fmt sits at 58, after Fee_UserType at 34, Fee_terminal_Id at 35 to 55, TP_pId at
            // 56 and TP_udhi at 57. Msg_src, FeeType and FeeCode follow from 59.
            Assert.Equal(8, packet[58]);
            Assert.Equal("901234" + "01" + "0\0\0\0\0\0", Ascii(packet, 59, 14));
            // Src_Id starts at 107, after the two 17-byte time fields at 73 and 90.
            Assert.Equal("1069000171" + new String('\0', 11), Ascii(packet, 107, 21));
            Assert.Equal(2, packet[128]);
            // The second destination occupies bytes 150 to 170; the first one sits at 129 to 149.
            Assert.Equal("8613502010001", Ascii(packet, 150, 21).TrimEnd('\0'));
            // 67 UCS2 characters take 134 bytes, and that count is stored in the single length
            // byte at 171.
            Assert.Equal(134, packet[171]);
            Assert.Equal(parts[2], Encoding.BigEndianUnicode.GetString(packet, 172, 134));
            // Reserve adds 8 trailing bytes, making 314 bytes in all.
            Assert.Equal(172 + 134 + 8, packet.Length);
        }

        [Fact]
        public void ConnectRespThatRefusesCarriesItsStatus()
        {
            // A 30-byte response: 12 header bytes, Status at 12, AuthenticatorISMG at 13 to 28 and
            // Version at 29. Status 3 is the refusal for failed authentication.
            Byte[] packet = new Byte[30];
            new MessageHeader(30, CMPP_Command_Id.CMPP_CONNECT_RESP, 1).ToBytes().CopyTo(packet, 0);
            packet[12] = 3;
            packet[13] = 0xAB;
            packet[29] = 0x20;

            MessageEventArgs msg = new MessageEventArgs(packet);
            CMPP_CONNECT_RESP resp = new CMPP_CONNECT_RESP(packet);

            Assert.Equal(CMPP_Command_Id.CMPP_CONNECT_RESP, msg.Header.Command_Id);
            // BodyData is everything after the header, 18 bytes, because Total_Length is 30.
            Assert.Equal(packet[12..], msg.BodyData);
            Assert.Equal(3u, resp.Status);
            Assert.Equal(packet[13..29], resp.AuthenticatorISMG);
            Assert.Equal(0x20u, resp.Version);
        }
    }
}
