// Stand-in for the operator's CMPP 2.0 gateway (ISMG), so that CMPPHOST can log in and submit on this machine.
// Not the real gateway: it takes one SP connection after another on 127.0.0.1, answers CMPP_CONNECT,
// CMPP_SUBMIT and CMPP_ACTIVE_TEST, prints what it receives and delivers nothing.
// Written from the CMPP 2.0 wire format alone; it shares no code with CMPPHOST.
// Start: dotnet run --project stubs/CmppGateway -- PORT SPID SECRET
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CmppGateway
{
    internal class Program
    {
        private const UInt32 CMPP_CONNECT = 0x00000001;
        private const UInt32 CMPP_SUBMIT = 0x00000004;
        private const UInt32 CMPP_ACTIVE_TEST = 0x00000008;
        private const UInt32 RESP = 0x80000000;
        private static readonly String[] StatusText = { "logged in", "", "refused: unknown Source_Addr", "refused: authentication failed", "refused: version too high" };

        private static String _SpId;
        private static String _Secret;
        private static UInt64 _LastMsgId = (UInt64)DateTime.UtcNow.Ticks;

        private static void Main(String[] args)
        {
            _SpId = args[1];
            _Secret = args[2];
            TcpListener listener = new TcpListener(IPAddress.Loopback, Int32.Parse(args[0]));
            listener.Start();
            Console.WriteLine("CMPP 2.0 gateway stand-in listening on " + listener.LocalEndpoint);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    Serve(client.GetStream());
                }
            }
        }

        /// <summary>
        /// Reads one packet after another; answers go out on another thread, since the SP may not read them.
        /// </summary>
        private static void Serve(NetworkStream stream)
        {
            BlockingCollection<Byte[]> answers = new BlockingCollection<Byte[]>();
            Thread writer = new Thread(() =>
            {
                try
                {
                    foreach (Byte[] answer in answers.GetConsumingEnumerable())
                    {
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception)
                {
                }
            });
            writer.Start();
            String sp = "?";
            Int32 submits = 0;
            Boolean loggedIn = false;
            try
            {
                Byte[] header, body;
                while ((header = Read(stream, 12)) != null
                       && (body = Read(stream, (Int32)BinaryPrimitives.ReadUInt32BigEndian(header) - 12)) != null)
                {
                    UInt32 command = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(4));
                    UInt32 seq = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(8));
                    if (command == CMPP_CONNECT)
                    {
                        sp = Text(body, 0, 6);
                        Byte status = Login(body, sp, out Byte[] authIsmg);
                        answers.Add(Packet(CMPP_CONNECT | RESP, seq, new Byte[] { status }, authIsmg, new Byte[] { 0x20 }));
                        Console.WriteLine("CMPP_CONNECT from SP " + sp + ": Status " + status + ", " + StatusText[status]);
                        if (status != 0)
                        {
                            break;
                        }
                        loggedIn = true;
                    }
                    else if (command == CMPP_SUBMIT && loggedIn)
                    {
                        submits++;
                        Console.WriteLine("CMPP_SUBMIT Sequence_Id " + seq + Submit(body));
                        Byte[] msgId = new Byte[8];
                        // Msg_Id is a counter seeded from the clock ticks, unlike CMPP 2.0, which
                        // packs the time, the gateway code and a sequence number into its 64 bits.
                        BinaryPrimitives.WriteUInt64BigEndian(msgId, ++_LastMsgId);
                        // Result is always 0, whatever the body holds, unlike a CMPP 2.0 ISMG,
                        // which answers with non-zero Result codes for errors such as a wrong
                        // message length or flow control.
                        answers.Add(Packet(CMPP_SUBMIT | RESP, seq, msgId, new Byte[1]));
                    }
                    else if (command == CMPP_ACTIVE_TEST)
                    {
                        answers.Add(Packet(CMPP_ACTIVE_TEST | RESP, seq, new Byte[1]));
                    }
                    else
                    {
                        // A CMPP_TERMINATE (0x00000002) ends up here and gets no answer, unlike
                        // CMPP 2.0, where the receiver replies with CMPP_TERMINATE_RESP; the
                        // connection stays open until the SP closes it.
                        Console.WriteLine("ignored Command_Id 0x" + command.ToString("X8"));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("connection failed: " + ex.Message);
            }
            answers.CompleteAdding();
            writer.Join(TimeSpan.FromSeconds(5));
            Console.WriteLine("connection ended: " + submits + " submits from SP " + sp);
        }

        /// <summary>
        /// Status 0 when Source_Addr, AuthenticatorSource and Version hold; 2, 3 or 4 for the first that doesn't.
        /// </summary>
        private static Byte Login(Byte[] body, String sourceAddr, out Byte[] authIsmg)
        {
            Byte[] authSource = body[6..22];
            String timestamp = BinaryPrimitives.ReadUInt32BigEndian(body.AsSpan(23)).ToString("D10");
            Byte[] expected = MD5.HashData(Encoding.ASCII.GetBytes(sourceAddr + new String('\0', 9) + _Secret + timestamp));
            Byte status = (Byte)(sourceAddr != _SpId ? 2 : !expected.SequenceEqual(authSource) ? 3 : body[22] > 0x20 ? 4 : 0);
            authIsmg = MD5.HashData(new Byte[] { status }.Concat(authSource).Concat(Encoding.ASCII.GetBytes(_Secret)).ToArray());
            return status;
        }

        /// <summary>
        /// Decodes each field of a CMPP_SUBMIT body in its order: the ones asked for first, then the rest.
        /// </summary>
        private static String Submit(Byte[] body)
        {
            Int32 at = 0;
            Func<Int32, Byte[]> next = size => body[at..(at += size)];
            Func<Int32, String> text = size => Text(next(size), 0, size);
            Func<Byte> one = () => next(1)[0];
            String rest = " | Msg_Id " + BinaryPrimitives.ReadUInt64BigEndian(next(8));
            Byte pkTotal = one();
            Byte pkNumber = one();
            rest += " Registered_Delivery " + one() + " Msg_level " + one();
            String serviceId = text(10);
            rest += " Fee_UserType " + one() + " Fee_terminal_Id " + text(21) + " TP_pId " + one() + " TP_udhi " + one();
            Byte fmt = one();
            rest += " Msg_Fmt " + fmt + " Msg_src " + text(6) + " FeeType " + text(2) + " FeeCode " + text(6)
                + " ValId_Time " + text(17) + " At_Time " + text(17);
            String srcId = text(21);
            String dest = String.Join(",", Enumerable.Range(0, one()).Select(i => text(21)).ToArray());
            String message = (fmt == 8 ? Encoding.BigEndianUnicode : Encoding.ASCII).GetString(next(one()));
            rest += " Reserve " + text(8);
            return " Pk " + pkNumber + "/" + pkTotal + " Src_Id " + srcId + " Service_Id " + serviceId
                + " Dest_terminal_Id " + dest + " text " + message + rest;
        }

        private static String Text(Byte[] bytes, Int32 offset, Int32 size)
        {
            return Encoding.ASCII.GetString(bytes, offset, size).TrimEnd('\0');
        }

        private static Byte[] Read(NetworkStream stream, Int32 size)
        {
            Byte[] bytes = new Byte[size];
            for (Int32 index = 0, count; index < size; index += count)
            {
                if ((count = stream.Read(bytes, index, size - index)) == 0)
                {
                    return null;
                }
            }
            return bytes;
        }

        private static Byte[] Packet(UInt32 command, UInt32 seq, params Byte[][] body)
        {
            Byte[] packet = new Byte[12 + body.Sum(b => b.Length)];
            BinaryPrimitives.WriteUInt32BigEndian(packet, (UInt32)packet.Length);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(4), command);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(8), seq);
            body.SelectMany(b => b).ToArray().CopyTo(packet, 12);
            return packet;
        }
    }
}
