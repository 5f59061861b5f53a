/*
 * Drives the running program's service code in-process and over SOAP, then checks the database,
 * the log file and the console text. The tests depend on the CNICs seeded by data.sql and on the
 * single program instance the fixture started. Service calls on a new frmMain.NRAR object run
 * in-process, while Earmarking goes through a WCF channel to the host that the program opened.
 */
namespace NRAR.RestAPI.Server.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.ServiceModel;
    using System.Windows.Forms;
    using Xunit;

    [Collection("Service")]
    public sealed class ServiceTests
    {
        private readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Sets every public field of Data to "x", then overrides the CNIC, both dates and the
        /// broker.
        /// </summary>
        private static frmMain.Data Person(string cnic)
        {
            frmMain.Data data = new frmMain.Data();
            foreach (var field in typeof(frmMain.Data).GetFields())
            {
                field.SetValue(data, "x");
            }
            data.cnicNicopPoc = cnic;
            data.dateofBirth = data.cnicNicopPocDateofIssuance = "01-Jan-1990";
            data.selectedBroker = "HBLME";
            return data;
        }

        private static frmMain.Response AccountInfo(string password, string cnic)
        {
            // Sends a batch of one person; the password chooses between the accepted and the
            // refused path.
            return new frmMain.NRAR().getAccountInfo("NRARUSER", password, new[] { Person(cnic) });
        }

        private static frmMain.Response Custody(string cnic)
        {
            // The opening date is passed as dd-MMM-yyyy; the test below expects it stored as
            // yyyyMMdd.
            return new frmMain.NRAR().sendCustodyAccountInfo("NRARUSER", "NRARPASS", "BRK", cnic, "P01", "A-77", "05-Dec-2026", "");
        }

        private static string Earmark(string password, int trnId, string broker, int account, string tradeDate)
        {
            // BasicHttpBinding matches the SOAP host opened at start, and each call builds a new
            // factory and channel.
            ChannelFactory<frmMain.IDSS> factory = new ChannelFactory<frmMain.IDSS>(new BasicHttpBinding(), "http://127.0.0.1:5010/");
            return factory.CreateChannel().Earmarking("NRARUSER", password, 2026, trnId, broker, "4210100000001", account, "OGDC", "BUY", 100, 0, tradeDate);
        }

        [Fact]
        public void ServiceStartReadsTheSettingsAndOpensTheHosts()
        {
            // Each value comes from version.txt, which the fixture wrote before start.
            Assert.Equal("http://127.0.0.1:5020/", service.Form.myServiceUrl);
            Assert.Equal(2121, service.Form.brokerport);
            // The title is expected to carry the data source that GetBrokerStatus stores.
            Assert.Equal("Nric2Ncss Service *** (127.0.0.1:5432/nrar_test) ***", service.OnUi(() => service.Form.Text));
            Assert.Equal("KOVAL", frmMain.colorValue);
            // After start the first line is rewritten with its thirteenth field replaced by ****.
            Assert.Equal("NRARUSER,NRARPASS,KOVAL,HBL,D,http://127.0.0.1:5020/,PSX01,127.0.0.1,PSX,localhost,2121,nrarftp,****,NRAR,", File.ReadAllLines("D:/winscp/CDP/version.txt")[0]);
            // Fetching the WSDL shows that the SOAP host is listening and exposes Earmarking.
            Assert.Contains("Earmarking", new WebClient().DownloadString("http://127.0.0.1:5010/?wsdl"));
            Assert.Contains("Service is started...!", service.ConsoleText);
        }

        [Fact]
        public void SqlExtensionErrorsReachTheCaller()
        {
            // Runs on the program's shared connection; 1 means exactly one row with ACTIVE=1 was
            // updated.
            Assert.Equal(1, SqlExtension.StaticInsert("UPDATE NCSS_AGENT SET AGENT_NAME='NRAR' WHERE ACTIVE=1"));
            // StaticSelect catches nothing, so the database error reaches the test.
            Assert.ThrowsAny<Exception>(() => SqlExtension.StaticSelect("SELECT * FROM NO_SUCH_TABLE"));
        }

        [Fact]
        public void GetAccountInfoInsertsApprovedRequests()
        {
            // "20064" is the success response these tests expect, as also in Custody and Earmark.
            Assert.Equal("20064", AccountInfo("NRARPASS", "6666666666666").response);
            Assert.Equal("A", ServiceFixture.Execute("SELECT PASSPORT_ACCOUNT FROM CDP_ACCOUNT_CREATION WHERE VISA_CNIC='6666666666666'"));
        }

        [Fact]
        public void GetAccountInfoRefusesPendingGeneratedAndUnknownCallers()
        {
            // The three CNICs are refused as pending, already generated and wrong password; none
            // of the refused requests is inserted, as the check below shows for two of them.
            Assert.Equal("Request Pending CC-UIN", AccountInfo("NRARPASS", "3333333333333").errorDescription);
            Assert.Equal("UIN ID Already Generated", AccountInfo("NRARPASS", "2222222222222").errorDescription);
            Assert.Equal("ACCESS DENIED BY KOVAL", AccountInfo("WRONG", "9999999999999").errorDescription);
            Assert.Equal(0L, ServiceFixture.Execute("SELECT COUNT(*) FROM CDP_ACCOUNT_CREATION WHERE VISA_CNIC IN ('2222222222222', '9999999999999')"));
        }

        [Fact]
        public void SendCustodyAccountInfoCompletesThePendingRequest()
        {
            // Completes the seeded pending request; a repeat for the same CNIC is answered
            // Rejected.
            Assert.Equal("20064", Custody("4444444444444").response);
            // The participant ID is also copied into REGISTRATION_NO, the status becomes 200 and
            // the date is stored as yyyyMMdd.
            Assert.Equal("P01,A-77,20261205,200,P01", ServiceFixture.Execute("SELECT CDC_PARTICIPANT_ID||','||CDC_ACCOUNT_NUMBER||','||ACCOUNT_OPENING_DATE||','||REQUEST_STATUS||','||REGISTRATION_NO FROM CDP_ACCOUNT_CREATION WHERE VISA_CNIC='4444444444444'"));
            Assert.Equal("Rejected", Custody("4444444444444").response);
        }

        [Fact]
        public void GetNccplTestAnswersWithTheRequest()
        {
            // The fourth, fifth and sixth arguments come back as Broker_ID, Client_Code and UIN,
            // and TRANSACTION_DATE begins with today's date.
            frmMain.ResponseNCCPL response = new frmMain.NRAR().getNCCPLTEST("u", "p", "", "CM1", "CL1", "UIN1", "", "", "", "", "", "", "");
            Assert.Equal("UIN1,CM1,CL1", response.UIN + "," + response.Broker_ID + "," + response.Client_Code);
            Assert.StartsWith(DateTime.Now.ToString("dd-MMM-yyyy"), response.TRANSACTION_DATE);
        }

        [Fact]
        public void EarmarkingInsertsOnceOverSoap()
        {
            // The same transaction ID twice: the first call inserts and the second is refused as a
            // duplicate, leaving one row in the whole table, so no other test may earmark
            // successfully.
            Assert.Equal("20064", Earmark("NRARPASS", 1, "PSX", 1001, "2026-12-01"));
            Assert.Equal("201 DUPPLICATE WHOLE SALE TRANSACTION ID", Earmark("NRARPASS", 1, "PSX", 1001, "2026-12-01"));
            Assert.Equal(1L, ServiceFixture.Execute("SELECT COUNT(*) FROM DSS_EARMARKING_REQUEST"));
        }

        [Fact]
        public void EarmarkingRefusesWrongRequests()
        {
            // Each request changes one input from the accepted one: password, account 9999,
            // exchange KSE, then an unparsable trade date, each with a fresh transaction ID.
            Assert.Equal("201 INVALID USERNAME OR PASSWORD", Earmark("WRONG", 2, "PSX", 1001, "2026-12-01"));
            Assert.Equal("201 WRONG CDC ACCOUNT OR CNIC NOT MATCHED", Earmark("NRARPASS", 3, "PSX", 9999, "2026-12-01"));
            Assert.Equal("201 WRONG SECURITY INFORMATION", Earmark("NRARPASS", 4, "KSE", 1001, "2026-12-01"));
            Assert.Equal("201 WRONG TRADE DATE FORMAT", Earmark("NRARPASS", 5, "PSX", 1001, "not a date"));
        }

        [Fact]
        public void ServiceCallsAreLoggedAndShown()
        {
            // The call is logged with the password masked as ****, and the console shows the line
            // later, hence the polling.
            Custody("7777777777777");
            Assert.Contains("(Fail-VISA)Request:NRARUSER,****,BRK,7777777777777,P01,A-77,20261205,,05-Dec-2026,", ServiceFixture.Read(ServiceFixture.LogFile));
            ServiceFixture.Until(() => service.ConsoleText.Contains(",BRK,7777777777777,P01"));
        }

        [Fact]
        public void LogUinDeletesOlderCallLogs()
        {
            // Polls until the program has removed this CNIC's rows, while the single row for the
            // other CNIC must remain.
            ServiceFixture.Until(() => (long)ServiceFixture.Execute("SELECT COUNT(*) FROM NCSS_UINGEN_CALL_LOGS WHERE CNIC='1111111111111'") == 0);
            Assert.Equal(1L, ServiceFixture.Execute("SELECT COUNT(*) FROM NCSS_UINGEN_CALL_LOGS WHERE CNIC='2222222222222'"));
        }

        [Fact]
        public void LogFileChangeSetsTheServiceUrl()
        {
            string url = service.Form.myServiceUrl;
            // The log-file menu fills the name box with the current service URL, and the change
            // button writes the box back into myServiceUrl.
            service.Click("mnuLogFile");
            Assert.Equal(url, service.OnUi(() => service.Field<TextBox>("txtLogFileName").Text));
            service.OnUi(() => service.Field<TextBox>("txtLogFileName").Text = "public.txt");
            service.Click("btnChangeLogFile");
            Assert.Equal("public.txt", service.Form.myServiceUrl);
            // Restores the URL so that later tests on the shared instance still reach the account
            // service.
            service.Form.myServiceUrl = url;
        }

        [Fact]
        public void RefreshClearsTheConsole()
        {
            // The click and the read run in one UI call, so no console write can land between
            // them.
            Assert.Equal("Console Refreshed!", service.OnUi(() =>
            {
                service.Click("mnuRefresh");
                return service.ConsoleText;
            }));
        }
    }
}
