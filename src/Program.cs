/*
 * Runs a one-shot CMPP load test. Main reads login settings from SysConf, opens a TCP connection
 * and writes a CMPP_CONNECT packet. It then reads at most one reply frame, which DistributeData
 * passes to DealConnResp to set IsConnected. If the login succeeded, it builds 10,000 test
 * messages to sequential numbers, and sendSubmit turns each into one or more CMPP_SUBMIT packets
 * through the Submit overloads, all written to the single shared _NetworkStream. A write failure
 * clears IsConnected, which the send loop checks after every message to stop early; finally it
 * prints the elapsed seconds and messages per second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using TalveLia.SMS.CMPP2;
using TalveLia.SMS.DBFactory;
using TalveLia.SMS.Entity;

namespace CMPPHOST
{
    internal class Program
    {
        /// <summary>
        /// Shared link state: DealConnResp sets it from the connect reply, WriteToStreamWithLock
        /// clears it on any write failure, and Main reads it to decide whether to send and when to
        /// stop.
        /// </summary>
        private static bool IsConnected = false;

        /// <summary>
        /// The one stream used for both the login exchange and every submit; Main assigns it from
        /// the TcpClient before any write.
        /// </summary>
        private static NetworkStream _NetworkStream = null;
        /// <summary>
        /// Main sets this to the SPID, and every submit copies it into Msg_src, so it must be set
        /// before the first Submit call.
        /// </summary>
        private static String _Source_Addr = "";


        /// <summary>
        /// Loops until exactly Length bytes are read, because Read may return fewer than asked for;
        /// a zero return means the peer closed and is raised as IOException. When the stream is not
        /// readable it returns null without reading.
        /// </summary>
        private static Byte[] ReadFromStream(Int32 Length, NetworkStream Stream)
        {
            Byte[] Bytes = null;
            if (Stream.CanRead)
            {
                Bytes = new Byte[Length];
                Int32 count = 0;
                for (Int32 index = 0; index < Length; index += count)
                {
                    // Asks only for the bytes still missing, e.g. with Length 12 and 5 bytes
                    // already read it requests 7 at offset 5.
                    count = Stream.Read(Bytes, index, (Length - index));
                    if (count == 0)
                    {
                        throw new IOException("Connection closed by the server");
                    }
                }
            }
            return Bytes;
        }


        /// <summary>
        /// Any failure, including a closed connection, is printed and turned into a null result,
        /// which Main treats as the end of reading.
        /// </summary>
        private static Byte[] ReadFromStreamWithLock(Int32 Length, NetworkStream Stream)
        {
            Byte[] Bytes;
            try
            {
                Bytes = ReadFromStream(Length, Stream);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Bytes = null;
            }
            return Bytes;
        }


        /// <summary>
        /// 往流中写数据，若没有写权限将抛出异常
        /// </summary>
        /// <param name="Stream"></param>
        /// <param name="bytes"></param>
        private static void WriteToStream(Byte[] bytes, NetworkStream Stream)
        {
            // Throws instead of silently skipping, so that the catch in WriteToStreamWithLock
            // marks the link as down.
            if (Stream.CanWrite)
            {
                Stream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                throw new Exception("Cann't Write Stream");
            }
        }

        /// <summary>
        /// Never throws: a null or unwritable stream or a failed write is printed and sets
        /// IsConnected to false, which is the only way callers learn that a send failed.
        /// </summary>
        private static void WriteToStreamWithLock(Byte[] data, NetworkStream Stream)
        {
            try
            {
                if (Stream == null)
                {
                    throw new Exception("Stream is null.");
                }
                if (Stream.CanWrite)
                {
                    WriteToStream(data, Stream);
                }
                else
                {
                    throw new Exception("Cann't Write Stream!");
                }
            }
            catch (Exception e)
            {
                IsConnected = false;
                Console.Write(e);
            }
        }

        /// <summary>
        /// Only status 0 marks the link as logged in; any other status leaves IsConnected false, so
        /// Main stops before sending.
        /// </summary>
        static void DealConnResp(Byte[] data)
        {
            CMPP_CONNECT_RESP resp = new CMPP_CONNECT_RESP(data);
            if (resp.Status == 0)
            {
                IsConnected = true;
            }
            else
            {
                IsConnected = false;
            }
        }


        /// <summary>
        /// 分派数据
        /// </summary>
        private static void DistributeData(Byte[] data)
        {
            try
            {
                Console.WriteLine("收到消息了!");
                // Parses the header from the full frame bytes; any parse error is caught below and
                // only printed.
                MessageEventArgs msg = new MessageEventArgs(data);
                MessageHeader header = msg.Header;
                // Heartbeat commands are left out of the timestamped log line, but every command
                // id is still written on the next line.
                if (header.Command_Id != CMPP_Command_Id.CMPP_ACTIVE_TEST_RESP && header.Command_Id != CMPP_Command_Id.CMPP_ACTIVE_TEST)
                {
                    Console.WriteLine("返回的commandId:" + header.Command_Id + "   时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                }
                Console.Write(header.Command_Id.ToString());
                // Only the connect reply is acted on; all other commands are logged and dropped.
                switch (header.Command_Id)
                {
                    case CMPP_Command_Id.CMPP_CONNECT_RESP:/*RECV connect_status_RESP*/ DealConnResp(data); break;
                    default: break;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }


        private static void Main(string[] args)
        {

            // The first access to SysConf.Instance loads every setting from app.config.
            string SpID = SysConf.Instance.SPID;
            string Password = SysConf.Instance.PASSWD;
            string _ServerIP = SysConf.Instance.ServerIP;
            int _ServerPort = SysConf.Instance.ServerPort;

            _Source_Addr = SpID;

            //生成连接请求对应的包
            UInt32 Version = 0x20;
            UInt32 CMPP_LOGIN_SEQ = 1;
            CMPP_CONNECT connRequest = new CMPP_CONNECT(SpID, Password, DateTime.Now, Version, CMPP_LOGIN_SEQ);

            TcpClient client = new TcpClient();
            client.Connect(_ServerIP, _ServerPort);    //连接服务器

            // Closes any stream left from an earlier connection before replacing it; at a fresh
            // start the field is null and this is skipped.
            if (_NetworkStream != null)
            {
                try
                {
                    _NetworkStream.Close();
                    _NetworkStream = null;
                }
                catch (Exception)
                { 
                
                }
            }
            Console.WriteLine("连接服务器成功");
            _NetworkStream = client.GetStream();    //获取数据流
            // If the login write fails, it only clears IsConnected; the read loop below still
            // runs.
            WriteToStreamWithLock(connRequest.ToBytes(), _NetworkStream);

            Console.WriteLine("开始登录服务器");
            // Reads at most one frame: it leaves after handing the first complete frame to
            // DistributeData, or as soon as a read returns null.
            while (true)    //开始监听服务端返回的数据
            {
                if (_NetworkStream.CanRead)
                {
                    Console.WriteLine("接收到数据流...");
                    Byte[] headerBytes = ReadFromStreamWithLock(MessageHeader.Length, _NetworkStream);
                    if (headerBytes == null)
                    {
                        break;
                    }
                    MessageHeader header = new MessageHeader(headerBytes);
                    // Total_Length covers header plus body, so the buffer is sized for the whole
                    // frame, and the header bytes go first.
                    Byte[] bytes = new Byte[header.Total_Length];
                    Buffer.BlockCopy(headerBytes, 0, bytes, 0, headerBytes.Length);
                    // Body size, e.g. a Total_Length of 30 gives 30 minus MessageHeader.Length;
                    // zero means a header-only frame and no second read.
                    Int32 restLength = (Int32)header.Total_Length - MessageHeader.Length;
                    if (restLength > 0)
                    {
                        headerBytes = ReadFromStreamWithLock(restLength, _NetworkStream);
                        if (headerBytes == null)
                        {
                            break;
                        }
                        // Places the body right after the header, so DistributeData receives the
                        // frame exactly as it arrived.
                        Buffer.BlockCopy(headerBytes, 0, bytes, MessageHeader.Length, headerBytes.Length);
                    }
                    DistributeData(bytes);
                    break;
                }
            }
            // True only if a connect reply with status 0 was read, since that reply is handled
            // after the login write.
            if (!IsConnected)
            {
                Console.WriteLine("连接失败");
                return;
            }
            Console.WriteLine("连接成功");

            int sendTotal = 10000;   //发送条数

            DateTime start = DateTime.Now;
            // start was taken before this pause, so the 500 ms counts in the elapsed time and
            // lowers the reported rate.
            Thread.Sleep(500);
            // One batch stamp is shared by every message; the loop index in the content tells them
            // apart.
            string mt_Date = DateTime.Now.ToString("yyyyMMddHHmmss");
            Console.WriteLine("开始发送：" + start.ToString("yyyy-MM-dd HH:mm:ss:fff"));

            for (int i = 0; i < sendTotal; i++)
            {
                // Builds an 11-digit number, e.g. i = 42 gives 13502010042, which Submit later
                // turns into 8613502010042; D4 keeps the indexes 0 to 9999 distinct.
                string mobile = "1350201" + String.Format("{0:D4}", i);
               // msg单条短信内容，submit长短信内容，需拆分
                MTWaitInfo mt = new MTWaitInfo(Guid.NewGuid().ToString(),
                 "1069000171", "71" , mobile, 1, "01", "0", "测试短信，请忽略,批次：" + mt_Date + "序号：" + i, "", "",1,1);

                sendSubmit(new SubmitInfo(mt, (uint)i, 0));
                // A failed write inside sendSubmit shows up here; sendTotal becomes i, so the
                // message whose write failed is not counted.
                if (!IsConnected)
                {
                    sendTotal = i;
                    break;
                }

            }

            DateTime end = DateTime.Now;
           System.Console.WriteLine("结束发送：" + end.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            System.Console.WriteLine("发送总量：" + sendTotal);

            double time = (end - start).TotalSeconds;
            // time includes the 500 ms pause, so it is never zero; e.g. 10,000 messages in 20
            // seconds gives 500.0000.
            double rate = sendTotal / time;
            System.Console.WriteLine("总共消耗时间：{0} 平均每秒发送量：{1:N4}", time, rate);

            // Blocks for console input so the results stay visible before the process exits.
            System.Console.Read();
            
        }


        /// <summary>
        /// 短信下发接口，会自动判断内容长度，且自动拆分为长短信
        /// </summary>
        /// <param name="MsgId"></param>
        /// <param name="mobile"></param>
        /// <param name="MsgContent"></param>
        private static void Submit(ulong MsgId, String mobile, String MsgContent, UInt32 SequenceId, String Service_Id, String FeeType, String FeeCode, String Src_Id, String WapURL, UInt32 MsgSum, UInt32 MsgSub)
        {
            // Any 11-character number gets the 86 prefix, e.g. 13502010042 becomes 8613502010042;
            // null and other lengths pass through unchanged. The result is passed on both as fee
            // terminal and as the only recipient.
            if (mobile != null && mobile.Length == 11) // 增加86号码段
            {
                mobile = "86" + mobile;
            }
            Submit(MsgId,mobile, new String[] { mobile }, MsgContent, SequenceId, Service_Id, FeeType, FeeCode, Src_Id, WapURL, MsgSum, MsgSub);
        }

        private static void Submit(ulong MsgId, String FeeTerminalId, String[] DestTerminalId, String MsgContent, UInt32 SequenceId, String Service_Id, String FeeType, String FeeCode, String Src_Id, String WapURL, UInt32 MsgSum, UInt32 MsgSub)
        {
            // Every message sent through this path gets RegisteredDelivery 1 and Fee_UserType 0.
            Submit(MsgId, 1, 0, FeeTerminalId, DestTerminalId, MsgContent, SequenceId, Service_Id, FeeType, FeeCode, Src_Id, WapURL, MsgSum, MsgSub);
        }

        private static void Submit(ulong MsgId, UInt32 RegisteredDelivery, UInt32 Fee_UserType,
                           String FeeTerminalId, String[] DestTerminalId, String MsgContent, UInt32 SequenceId, String Service_Id,
                           String FeeType, String FeeCode, String Src_Id, String WapURL, UInt32 MsgSum, UInt32 MsgSub)
        {
            // Fills one CMPP_SUBMIT from the arguments plus fixed values and writes it to the
            // shared stream; a failed write is reported only through IsConnected.
            CMPP_SUBMIT submit = new CMPP_SUBMIT(SequenceId);
            submit.WapURL = WapURL;
            submit.Msg_Id = MsgId;
            // For an unsplit message these come from the MTWaitInfo; for split content sendSubmit
            // passes the part count and the part's dictionary key.
            submit.Pk_total = MsgSum;
            submit.Pk_number = MsgSub;
            submit.Registered_Delivery = RegisteredDelivery;//是否要求返回状态报告
            submit.Msg_level = 1; //信息级别
            submit.Service_Id = Service_Id;  //业务标识
            submit.Fee_UserType = Fee_UserType; //计费用户类型字段
            submit.Fee_terminal_Id = "";
            submit.TP_pId = 0;  //GSM协议类型
            submit.TP_udhi = 0;  //GSM协议类型 
            submit.Msg_Fmt = 8; //信息格式 
            submit.Msg_src = _Source_Addr; //信息内容来源(SP_Id)
            submit.FeeType = FeeType;     //资费类别
            submit.FeeCode = FeeCode;   //资费代码(以分为单位)
            submit.ValId_Time = "";   // 存活有效期
            submit.At_Time = ""; // 定时发送时间
            submit.Src_Id = Src_Id;//SP的服务代码或前缀为服务代码的长号码, 网关将该号码完整的填到SMPP协议Submit_SM消息相应的source_addr字段，该号码最终在用户手机上显示为短信的主叫号码
            submit.Dest_terminal_Id = DestTerminalId;  //短信接收号码
            // Kept equal to the array length; the single-mobile overload passes a one-element
            // array, so this is 1 there.
            submit.DestUsr_tl = (UInt32)DestTerminalId.Length; // 接收短信的手机数量
            submit.Msg_Content = MsgContent; //信息内容
            submit.Reserve = "";   // 保留
            WriteToStreamWithLock(submit.ToBytes(), _NetworkStream);
        }


        /// <summary>
        /// 长短信包发送逻辑
        /// </summary>
        /// <param name="submit">包头信息及内容</param>
        private static void sendSubmit(SubmitInfo submit)
        {
            // When MTFactory.checkSplitSMSContent returns false, the message goes out as one
            // submit with the MTWaitInfo's own MSG_SUM and MSG_SUB; otherwise each part from
            // MTFactory.SplitContent goes out as a separate submit.
            String content = submit.MTWait.SMS_CONTENT;
            //短信拆分
            if (!MTFactory.checkSplitSMSContent(content))
            {
                Submit(0, submit.MTWait.MOBILE_NO, submit.MTWait.SMS_CONTENT, submit.SeqID, submit.MTWait.SERV_CODE, submit.MTWait.FEE_TYPE, submit.MTWait.FEE, submit.MTWait.LONG_SERV_NO, submit.MTWait.WapURL, submit.MTWait.MSG_SUM, submit.MTWait.MSG_SUB);
            }
            else
            {
                System.Collections.Generic.Dictionary<int, string> dict = MTFactory.SplitContent(content);
                foreach (KeyValuePair<int, string> k in dict)
                {
                    // Every part reuses the same sequence id, mobile and MsgId 0; Pk_total is the
                    // part count and Pk_number the key, e.g. three parts keyed 1, 2 and 3 give
                    // 3/1, 3/2 and 3/3.
                    Submit(0, submit.MTWait.MOBILE_NO, k.Value, submit.SeqID, submit.MTWait.SERV_CODE, submit.MTWait.FEE_TYPE, submit.MTWait.FEE, submit.MTWait.LONG_SERV_NO, submit.MTWait.WapURL, (uint)dict.Count, (uint)k.Key);
                }
            }

        }

    }
}
