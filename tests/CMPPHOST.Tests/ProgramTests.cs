using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TalveLia.SMS.CMPP2;
using Xunit;

namespace CMPPHOST.Tests
{
    public class ProgramTests
    {
        private static Process Start(String dll, String args, String folder, BlockingCollection<String> lines)
        {
            // The DLL is taken from the test's own output folder, so both programs must be built
            // next to the tests. Standard input is redirected so that a test can close it before
            // waiting for the host to exit.
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + args)
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            Process process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            return process;
        }

        private static String WaitFor(BlockingCollection<String> lines, String start)
        {
            String line;
            // Lines that do not match are consumed and lost, so callers must wait for prefixes in
            // the order they are printed. A 60-second gap between lines throws TimeoutException.
            while (lines.TryTake(out line, TimeSpan.FromSeconds(60)))
            {
                if (line.StartsWith(start))
                {
                    return line;
                }
            }
            throw new TimeoutException(start);
        }

        private static String Config(Int32 port)
        {
            String folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "app.config"), "<configuration><appSettings><add key=\"SPID\" value=\"901234\" />"
                + "<add key=\"PASSWD\" value=\"secret\" /><add key=\"ServerIP\" value=\"127.0.0.1\" /><add key=\"ServerPort\" value=\"" + port + "\" />"
                + "</appSettings></configuration>");
            return folder;
        }

        [Fact]
        public void MainLogsInAndSubmitsTenThousandMessagesToTheGateway()
        {
            // Binding port 0 lets the OS pick a free port, which is then released so the gateway
            // can use it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Int32 port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            String folder = Config(port);
            BlockingCollection<String> gatewayLines = new BlockingCollection<String>();
            BlockingCollection<String> hostLines = new BlockingCollection<String>();
            using (Process gateway = Start("CmppGateway.dll", port + " 901234 secret", folder, gatewayLines))
            {
                Process host = null;
                try
                {
                    WaitFor(gatewayLines, "CMPP 2.0 gateway");
                    host = Start("CMPPHOST.dll", "", folder, hostLines);
                    Assert.Equal("CMPP_CONNECT from SP 901234: Status 0, logged in", WaitFor(gatewayLines, "CMPP_CONNECT"));
                    // Group 1 captures the destination number and group 2 the running index after
                    // 序号：; the batch stamp may be any 14 digits.
                    Regex submit = new Regex(@"Dest_terminal_Id (\d+) text 测试短信，请忽略,批次：\d{14}序号：(\d+) \|");
                    for (Int32 n = 0; n < 10000; n++)
                    {
                        Match match = submit.Match(WaitFor(gatewayLines, "CMPP_SUBMIT"));
                        // Submit n must go to 86135020 followed by 10000 + n and must carry index
                        // n, so n = 0 gives 8613502010000 and n = 9999 gives 8613502019999. This
                        // also checks that the submits arrive in order.
                        Assert.Equal(new[] { "86135020" + (10000 + n), n.ToString() }, new[] { match.Groups[1].Value, match.Groups[2].Value });
                    }
                    Assert.Equal("发送总量：10000", WaitFor(hostLines, "发送总量"));
                    // After the host's input is closed, the gateway must report the connection
                    // ended with all 10000 submits counted, and the host must exit within 30
                    // seconds.
                    host.StandardInput.Close();
                    Assert.Equal("connection ended: 10000 submits from SP 901234", WaitFor(gatewayLines, "connection ended"));
                    Assert.True(host.WaitForExit(30000));
                }
                finally
                {
                    // Both kills sit in finally, so neither process outlives a failed assert.
                    gateway.Kill();
                    host?.Kill();
                }
            }
        }

        /// <summary>
        /// A gateway that answers the login with this Status (or not at all), the header and the body 300 ms apart, then closes.
        /// </summary>
        [Theory]
        [InlineData((Byte)3, "连接失败$")]
        [InlineData(null, "连接失败$")]
        [InlineData((Byte)0, @"^发送总量：\d{1,4}$")]
        public void MainStopsWhenTheGatewayRefusesTheLoginOrClosesTheConnection(Byte? status, String expected)
        {
            // The test itself plays the gateway here, on a free port chosen by the OS.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BlockingCollection<String> hostLines = new BlockingCollection<String>();
            using (Process host = Start("CMPPHOST.dll", "", Config(((IPEndPoint)listener.LocalEndpoint).Port), hostLines))
            {
                try
                {
                    // Input is closed at once, before the login.
                    host.StandardInput.Close();
                    using (TcpClient gateway = listener.AcceptTcpClient())
                    {
                        // 39 bytes is the size of the CMPP_CONNECT packet.
                        gateway.GetStream().ReadExactly(new Byte[39]);
                        // With a Status, a 30-byte CMPP_CONNECT_RESP arrives in two writes, so the
                        // host must join a response split across reads. With null, no response is
                        // sent, and the socket closes once the login has been read.
                        if (status != null)
                        {
                            Byte[] resp = new Byte[30];
                            new MessageHeader(30, CMPP_Command_Id.CMPP_CONNECT_RESP, 1).ToBytes().CopyTo(resp, 0);
                            resp[12] = status.Value;
                            gateway.GetStream().Write(resp, 0, 12);
                            Thread.Sleep(300);
                            gateway.GetStream().Write(resp, 12, 18);
                            Thread.Sleep(300);
                        }
                    }
                    // WaitForExit with a timeout can return before the redirected output has been
                    // read to its end; the call without a timeout also waits for that, so
                    // hostLines is complete before the assert.
                    Assert.True(host.WaitForExit(60000));
                    host.WaitForExit();
                    // Status 3 and a missing answer must both produce a line ending in 连接失败.
                    // Status 0 followed by the close must produce a 发送总量 total of one to four
                    // digits.
                    Assert.Contains(hostLines, line => Regex.IsMatch(line, expected));
                }
                finally
                {
                    host.Kill();
                    listener.Stop();
                }
            }
        }
    }
}
