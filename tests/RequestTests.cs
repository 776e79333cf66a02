using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Bcg.Net.Http;
using Autodesk.Revit.DB.Collaborate;
using Xunit;

namespace SkyscraperClientHost.Tests
{
    public class RequestTests
    {
        const string Namespace = "urn:adsk.skyscraper.prd";

        [Fact]
        public void ListedFlagsComeBackAsListed()
        {
            using (var run = new HostRun())
            {
                // Each default is the opposite of the expected answer, so a pass shows the listed
                // value came back and not the default.
                Assert.True(run.Client.IsEnabled("urn:adsk.skyscraper:fs.feature:group.all1", Namespace, "user1", false));
                Assert.False(run.Client.IsEnabled("urn:adsk.skyscraper:fs.feature:group.all2", Namespace, "user1", true));
            }
        }

        /// <summary>
        /// Three failures: an unlisted feature gets 404, a signed-out user sends no Authorization
        /// header and gets 401, and a stopped service fails to connect. Each must still give the
        /// default true and leave its journal line.
        /// </summary>
        [Theory]
        [InlineData("unlisted", true, false, "status is NotFound")]
        [InlineData("urn:adsk.skyscraper:fs.feature:group.all2", false, false, "status is Unauthorized")]
        [InlineData("urn:adsk.skyscraper:fs.feature:group.all2", true, true, "IsEnabled: Exception")]
        public void FailedFlagRequestsGiveTheDefault(string feature, bool signedIn, bool stopService, string journalLine)
        {
            using (var run = new HostRun(signedIn))
            {
                if (stopService)
                {
                    run.Service.Dispose();
                }
                Assert.True(run.Client.IsEnabled(feature, Namespace, "user1", true));
                Assert.Contains(journalLine, run.Journal);
            }
        }

        [Fact]
        public void FlagBeforeInitializeGivesTheDefault()
        {
            // No Initialize and no startup have run, yet the call must give the default instead of
            // throwing.
            Assert.True(new SkyscraperClientHost().IsEnabled("urn:adsk.skyscraper:fs.feature:group.all2", Namespace, "user1", true));
        }

        [Fact]
        public void AnalyticsAreRecordedWithTheTenant()
        {
            using (var run = new HostRun())
            {
                run.Client.LogAnalyticsRequest(new Dictionary<string, string> { { "command", "open" } });
                // The call returns before the request lands, so the log file is polled.
                string log = HostRun.WaitFor(() => File.ReadAllText(run.AnalyticsLog), "command=open");
                // The log holds the decoded X-Execution-Context header, so this checks the tenant
                // the add-in puts in the execution context.
                Assert.Contains("context_tenant=C4R-2027-main-", log);
                Assert.Contains("command=open", log);
            }
        }

        [Fact]
        public void FailedAnalyticsSendIsJournaled()
        {
            using (var run = new HostRun())
            {
                // With the service stopped the send cannot connect; the failure reaches the
                // journal only after the call returns, hence the wait.
                run.Service.Dispose();
                run.Client.LogAnalyticsRequest(new Dictionary<string, string> { { "command", "open" } });
                Assert.Contains("SkyscraperClientHost.LogAnalytics: Exception", HostRun.WaitFor(() => run.Journal, "LogAnalytics: Exception"));
            }
        }

        /// <summary>
        /// Method codes: GET 0, POST 1, HEAD 2, PUT 3, DELETE 4. A POST, for example, must carry
        /// getSignedUrl(uri, 1) as its Authorization header.
        /// </summary>
        [Theory]
        [InlineData("GET", 0)]
        [InlineData("POST", 1)]
        [InlineData("HEAD", 2)]
        [InlineData("PUT", 3)]
        [InlineData("DELETE", 4)]
        public async Task SignerSignsWithTheMethodCodeWhileLoggedIn(string method, int code)
        {
            var uri = new Uri("http://127.0.0.1/gateway/analytics");
            var signed = new RequestMetadata(new HttpMethod(method), uri);
            var unsigned = new RequestMetadata(new HttpMethod(method), uri);

            // SignedIn is static, so each request is signed right after its state is set.
            ManageSSO.SignedIn = true;
            await new SSOSigner().SignAsync(signed, null, null);
            ManageSSO.SignedIn = false;
            await new SSOSigner().SignAsync(unsigned, null, null);

            Assert.Equal(ManageSSO.getSignedUrl(uri.ToString(), code), signed.Headers["Authorization"]);
            Assert.False(unsigned.Headers.ContainsKey("Authorization"));
        }

        [Fact]
        public async Task SignerRefusesAnotherMethod()
        {
            ManageSSO.SignedIn = true;
            var metadata = new RequestMetadata(new HttpMethod("PATCH"), new Uri("http://127.0.0.1/gateway"));
            // PATCH has no code, so signing must throw.
            await Assert.ThrowsAsync<InvalidOperationException>(() => new SSOSigner().SignAsync(metadata, null, null));
        }
    }
}
