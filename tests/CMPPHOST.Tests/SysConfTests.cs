/*
 * Checks SysConf against a temporary app.config in a fresh working directory. Settings that are
 * missing or cannot be parsed fall back to defaults. Setting a property writes the new value into
 * the file, which is then read back through AppConfiguration. The current directory is restored in
 * finally because the whole test process shares it.
 */
using System;
using System.IO;
using Common;
using Xunit;

namespace CMPPHOST.Tests
{
    public class SysConfTests
    {
        [Fact]
        public void MissingSettingsTakeTheirDefaultsAndAChangedSettingIsSaved()
        {
            String before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            try
            {
                File.WriteAllText("app.config", "<configuration><appSettings><add key=\"ServerPort\" value=\"7890\" />"
                    + "<add key=\"SlidingWindowSize\" value=\"abc\" /></appSettings></configuration>");

                // SlidingWindowSize holds abc, which does not parse, so the default of 10 applies.
                // ReSubmitInterval, SPID and AutoConnection are absent and take 30, an empty
                // string and true.
                Assert.Equal(7890, SysConf.Instance.ServerPort);
                Assert.Equal(10, SysConf.Instance.SlidingWindowSize);
                Assert.Equal(30, SysConf.Instance.ReSubmitInterval);
                Assert.Equal("", SysConf.Instance.SPID);
                Assert.True(SysConf.Instance.AutoConnection);

                SysConf.Instance.ServerPort = 7891;
                SysConf.Instance.SPID = "901234";

                // The backslash path works on any OS because LocalPath turns it into the platform
                // separator, and the unparsable value stays unchanged in the file.
                Assert.Equal("7891", AppConfiguration.GetConfValue(@".\app.config", "ServerPort"));
                Assert.Equal("901234", AppConfiguration.GetConfValue("app.config", "SPID"));
                Assert.Equal("abc", AppConfiguration.GetConfValue("app.config", "SlidingWindowSize"));
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }
        }
    }
}
