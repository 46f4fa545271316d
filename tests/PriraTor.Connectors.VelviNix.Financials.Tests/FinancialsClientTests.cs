/*
 * Tests the FinancialsClient library directly against the shared local server. CreateClient builds
 * a client with a fresh HostContext and basic authentication for the fixture's user. One test
 * checks that search parameters reach the server and filter the invoice list. The other checks
 * that a rejected login surfaces as an HttpRequestException whose message carries the 401 status.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.VelviNix.Financials.Library;
using Xunit;

namespace PriraTor.Connectors.VelviNix.Financials.Tests
{
    [Collection("server")]
    public class FinancialsClientTests
    {
        private readonly ServerFixture _server;

        public FinancialsClientTests(ServerFixture server) => _server = server;

        /// <summary>
        /// Only the password varies, so one helper serves both the success case and the 401 case;
        /// the same HostContext goes to both the client and its authentication handler.
        /// </summary>
        private FinancialsClient CreateClient(string password)
        {
            var context = new HostContext();
            return new FinancialsClient(new Uri(_server.ServiceUrl), context,
                new BasicAuthenticationHandler(context) { Username = ServerFixture.User, Password = password });
        }

        [Fact]
        public async Task Search_sends_the_parameters_and_the_server_filters_by_them()
        {
            using (var client = CreateClient(ServerFixture.Password))
            {
                var result = await client.SearchPurchaseInvoiceListAsync(new PurchaseInvoiceSearchParams { DocumentRegister = "APINV", SupplierAccountNumber = "S1001" });

                Assert.Equal(new[] { "INV-1001", "INV-1002" }, result.DataSet.Select(i => i.DocumentReference));
                // The reported total must match the two filtered rows, so the count reflects the
                // filters rather than the whole invoice list.
                Assert.Equal(2, result.TotalRecordCount);
            }
        }

        [Fact]
        public async Task Wrong_password_fails_with_the_server_status()
        {
            using (var client = CreateClient("wrong"))
            {
                var ex = await Assert.ThrowsAsync<HttpRequestException>(() => client.SearchSupplierListAsync(new SupplierSearchParams()));

                Assert.Contains("401", ex.Message);
            }
        }
    }
}
