/*
 * Checks the program's FTP transfers. The tests cover the start-up sync of the Settled day, a
 * back-date run that uploads its folder and logs the file's line count, a run for a day with no
 * local folder, and a failed login.
 */
namespace NRAR.RestAPI.Server.Tests
{
    using System.IO;
    using Xunit;

    [Collection("Service")]
    public sealed class TransferTests
    {
        private readonly ServiceFixture service;

        public TransferTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void ProcessLoopUploadsSettledFoldersAndDownloadsTheDay()
        {
            Assert.Equal("1\n2\n", File.ReadAllText(ServiceFixture.FtpRoot + "SETTLED/trades.csv"));
            Assert.Equal("from the server", File.ReadAllText("D:/fabrikam/fabrikam/IN/" + ServiceFixture.Settled + "/incoming.csv"));
        }

        [Fact]
        public void BackDateRunReadsAndUploadsEachFolder()
        {
            // cmdProcess runs here on the test thread rather than through Invoke.
            service.Form.cmdProcess(ServiceFixture.BackDate);
            Assert.True(File.Exists(ServiceFixture.FtpRoot + "BACKDATED/backdated.csv"));
            // The log line carries the file's line count, 3.
            Assert.Contains("1,BACKDATED,backdated.csv,3,", ServiceFixture.Read(ServiceFixture.LogFile));
            ServiceFixture.Until(() => service.ConsoleText.Contains("1,BACKDATED,backdated.csv,3"));
            // No local folder exists for this day, so the error log gets a FILE READER ERROR line.
            service.Form.cmdProcess("03-Dec-2026");
            Assert.Contains(",FILE READER ERROR,", ServiceFixture.Read(ServiceFixture.ErrorLog));
        }

        [Fact]
        public void WrongFtpPasswordIsLogged()
        {
            // brokerpass is swapped out and then restored so the other tests keep a working login;
            // the FTP server's refusal text ends up in the error log.
            string password = service.Form.brokerpass;
            service.Form.brokerpass = "wrong";
            Assert.False(service.Form.copyAllFiles(ServiceFixture.Settled));
            service.Form.brokerpass = password;
            Assert.Contains("Login incorrect", ServiceFixture.Read(ServiceFixture.ErrorLog));
        }
    }
}
