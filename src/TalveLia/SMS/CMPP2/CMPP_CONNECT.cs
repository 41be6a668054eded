/*
 * Builds the CMPP_CONNECT login packet that an SP sends to the gateway. The constructor only
 * stores the values, and ToBytes derives the authenticator and writes a 27-byte body (6 + 16 + 1 +
 * 4) through PacketWriter, which puts the 12-byte header in front, giving 39 bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TalveLia.SMS.CMPP2
{
    /// <summary>
    /// SP 请求连接到 ISMG
    /// </summary>
    public class CMPP_CONNECT
    {
        private readonly String _Source_Addr;
        private readonly String _Password;
        private readonly DateTime _Timestamp;
        private readonly UInt32 _Version;
        private readonly UInt32 _Sequence_Id;

        public CMPP_CONNECT(String Source_Addr, String Password, DateTime Timestamp, UInt32 Version, UInt32 Sequence_Id)
        {
            _Source_Addr = Source_Addr;
            _Password = Password;
            _Timestamp = Timestamp;
            _Version = Version;
            _Sequence_Id = Sequence_Id;
        }

        /// <summary>
        /// AuthenticatorSource = MD5(Source_Addr + 9 字节 0 + 密码 + MMddHHmmss)
        /// </summary>
        public Byte[] ToBytes()
        {
            // One ten-digit string feeds both the hash and the Timestamp field. The string keeps a
            // leading zero that the integer field drops, so 0305070809 is hashed as text but sent
            // as 305070809.
            String time = _Timestamp.ToString("MMddHHmmss");
            Byte[] auth = MD5.HashData(Encoding.ASCII.GetBytes(_Source_Addr + new String('\0', 9) + _Password + time));
            PacketWriter writer = new PacketWriter();
            // Source_Addr is cut or zero-padded to 6 bytes here, while the hash uses the full
            // string.
            writer.Text(_Source_Addr, 6);
            writer.Bytes(auth);
            writer.Int(_Version, 1);
            writer.Int(UInt32.Parse(time), 4);
            return writer.ToBytes(CMPP_Command_Id.CMPP_CONNECT, _Sequence_Id);
        }
    }
}
