/*
 * Checks the account-opening flow in the shared running program. One test reads what the response
 * loop did with the pending row at start-up; the other fills the back-date form and clicks send.
 */
namespace NRAR.RestAPI.Server.Tests
{
    using System;
    using System.Windows.Forms;
    using Xunit;

    [Collection("Service")]
    public sealed class AccountServiceTests
    {
        private readonly ServiceFixture service;

        public AccountServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void ResponseLoopSendsNewRequestsAndUpdatesOnSuccess()
        {
            // The fixture returns only after the response loop has handled the seeded row, so the
            // log line and both rows are already in place.
            Assert.Contains("Request:ALI KHAN,AHMED KHAN,5555555555555,19900101,200,5555555555555,", ServiceFixture.Read(ServiceFixture.LogFile));
            Assert.Equal("200,A", ServiceFixture.Execute(ServiceFixture.SentRequest));
            Assert.Equal(1L, ServiceFixture.Execute("SELECT COUNT(*) FROM CDP_ACCOUNT_CREATION WHERE VISA_CNIC='5555555555555' AND REQUEST_STATUS IS NULL"));
        }

        [Fact]
        public void BackDateProcessSendsTheTypedRequest()
        {
            // Controls belong to the UI thread, so every write goes through OnUi.
            service.OnUi(() => service.Field<TextBox>("txtCnic").Text = "8888888888888");
            service.OnUi(() => service.Field<TextBox>("txtFullName").Text = "BACK DATE NAME");
            service.OnUi(() => service.Field<TextBox>("txtOpeningDate").Text = "14-Dec-2026");
            service.Click("btnSendRequest");
            Assert.Contains("Request:BACK DATE NAME,14-Dec-2026,8888888888888,,200,8888888888888,", ServiceFixture.Read(ServiceFixture.LogFile));
        }
    }
}
