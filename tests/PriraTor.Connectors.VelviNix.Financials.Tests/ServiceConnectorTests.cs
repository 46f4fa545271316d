/*
 * Drives the service connector end to end through the SDK's action and settings model against the
 * shared local server. The constructor loads the connector, registers its actions, defines the
 * connection settings and points them at the fixture with basic credentials. Each test then
 * adjusts settings and runs one search action. SearchAsync creates the named ISearch action, fills
 * its own search settings and calls SearchNodesAsync. Filters and Nodes build the two query shapes
 * the searches read: flat field filters, or named nodes with properties.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions.Search;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using PriraTor.Connectors.Sdk.Shared;
using PriraTor.Connectors.VelviNix.Financials.Service;
using Xunit;

namespace PriraTor.Connectors.VelviNix.Financials.Tests
{
    [Collection("server")]
    public class ServiceConnectorTests
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// xUnit builds a new instance for each test, so these objects and any setting a test
        /// changes stay within that test; only the server is shared.
        /// </summary>
        private readonly HostContext _context = new HostContext();
        private readonly IConnector _connector = new Connector();
        private readonly ConnectorActions _actions = new ConnectorActions();
        private readonly ServiceSettings _connection = new ServiceSettings();

        public ServiceConnectorTests(ServerFixture server)
        {
            _server = server;
            _connector.Load(_context);
            _connector.RegisterActions(_context, _actions);
            // SettingDefinitions runs first so the connection settings hold the connector's
            // entries before their values are assigned below.
            _connector.SettingDefinitions(_context, _connection);
            _connection[Connector.Settings.SERVICE_URL].Value = server.ServiceUrl;
            _connection[Connector.Settings.USER_ID].Value = ServerFixture.User;
            _connection[Connector.Settings.PASSWORD].Value = ServerFixture.Password;
        }

        private Task<SearchNodesResult> SearchAsync(string action_id, SearchQuery query, string display_fields = null,
            string results_limit = null, ClientAuthorisation client_authorisation = null)
        {
            // The action is looked up by its registered id, one of the five ids checked in the
            // registration test.
            var search = _actions.Create<ISearch>(action_id);
            var search_settings = new ServiceSettings();
            search.SettingDefinitions(_context, search_settings);
            search_settings["DisplayFields"].Value = display_fields;
            // Every call fills both search settings, passing "0" as the limit unless a test asks
            // for one; only the results-limit test sets a real cap.
            search_settings["ResultsLimit"].Value = results_limit ?? "0";
            // Without a supplied ClientAuthorisation each call gets a fresh one, so nothing such
            // as a token carries between calls; the OAuth test passes its own to observe reuse.
            return search.SearchNodesAsync(_context, _connection, client_authorisation ?? new ClientAuthorisation(), search_settings, query, null, CancellationToken.None);
        }

        private static SearchQuery Filters(params (string FieldId, string Value)[] filters)
        {
            var query = new SearchQuery();
            // Each tuple becomes one SearchFilter keyed by field id, the shape used by the
            // purchase invoice and purchase order searches.
            query.Filters.AddRange(filters.Select(f => new SearchFilter { FieldId = f.FieldId, Value = f.Value }));
            return query;
        }

        private static SearchQuery Nodes(params (string Node, string Property, string Value)[] properties)
        {
            var query = new SearchQuery();
            // Each tuple becomes a separate SearchNode with a single property; a node needing more
            // properties gets them added afterwards, as in the original orders test.
            query.SearchNodes.AddRange(properties.Select(p => new SearchNode { Name = p.Node, Properties = { new NodeProperty(p.Property, p.Value) } }));
            return query;
        }

        /// <summary>
        /// Assert.Equal on these arrays also checks order, so the assertions fix the order in which
        /// the connector returns nodes.
        /// </summary>
        private static string[] Ids(SearchNodesResult result) => result.SearchNodes.Select(n => n.Id).ToArray();

        [Fact]
        public void Registers_the_searches_and_the_connection_settings()
        {
            // Expected in registration order, and every registered action must expose ISearch.
            Assert.Equal(new[] { "SearchPurchaseInvoices", "SearchPurchaseOrders", "SearchSuppliers", "SearchOriginalInvoices", "SearchOriginalOrders" },
                _actions.Actions.Select(a => a.Descriptor.Id));
            Assert.All(_actions.Actions, a => Assert.Equal(typeof(ISearch), a.Interface));
            Assert.Equal(new[] { "ServiceUrl", "AuthenticationType", "ClientId", "ClientSecret", "UserId", "Password" }, _connection.All.Select(s => s.Id));
            // With the constructor's basic credentials the user check must succeed, and Heartbeat
            // and Unload must both return true.
            Assert.Equal(StatusCodes.Success, _connector.CheckUserAuth(_context, _connection, new ClientAuthorisation()).Status);
            Assert.True(_connector.Heartbeat(_context) && _connector.Unload(_context));
        }

        [Fact]
        public async Task OAuth_client_credentials_token_is_kept_in_the_client_authorisation_and_reused()
        {
            _connection[Connector.Settings.AUTHENTICATION_TYPE].Value = "OAuth";
            _connection[Connector.Settings.CLIENT_ID].Value = ServerFixture.ClientId;
            _connection[Connector.Settings.CLIENT_SECRET].Value = ServerFixture.ClientSecret;
            var client_authorisation = new ClientAuthorisation();
            // The count is read before searching, so the later check measures only tokens issued
            // during this test on the shared server.
            var tokens_before = _server.Server.TokensIssued;

            var first = await SearchAsync("SearchSuppliers", Nodes(("Status", "Name", "Inactive")), client_authorisation: client_authorisation);
            // Captured after the first search, which must have stored its token in the passed
            // ClientAuthorisation.
            var token = client_authorisation.AccessToken;
            var second = await SearchAsync("SearchSuppliers", Nodes(("Status", "Name", "Active")), client_authorisation: client_authorisation);

            Assert.Equal(new[] { "S3003" }, Ids(first));
            Assert.Equal(new[] { "S1001", "S2002" }, Ids(second));
            Assert.NotNull(token);
            Assert.Equal(token, client_authorisation.AccessToken);
            // Exactly one new token across two searches shows the second search reused the stored
            // token instead of requesting another.
            Assert.Equal(tokens_before + 1, _server.Server.TokensIssued);
        }

        [Fact]
        public async Task Bad_service_url_gives_InvalidOrMissingSetting()
        {
            // An unparsable URL comes back as a result status with a single error message, not as
            // a thrown exception.
            _connection[Connector.Settings.SERVICE_URL].Value = "not a url";

            var result = await SearchAsync("SearchSuppliers", new SearchQuery());

            Assert.Equal(StatusCodes.InvalidOrMissingSetting, result.Status);
            Assert.Equal(new[] { "A valid Service URL is required." }, result.Errors);
        }

        [Fact]
        public async Task Purchase_invoices_are_filtered_by_the_query_filters()
        {
            var result = await SearchAsync("SearchPurchaseInvoices", Filters(("DocumentRegister", "APINV"), ("SupplierAccountNumber", "S1001")));

            Assert.Equal(StatusCodes.Success, result.Status);
            // Node ids are numeric ids, not the document references the client test sees for the
            // same filter; the reference appears as the DocumentReference property.
            Assert.Equal(new[] { "5001", "5002" }, Ids(result));
            Assert.Equal("INV-1002", result.SearchNodes[1].PropertyValues.Single(p => p.Key == "DocumentReference").Value);
        }

        [Fact]
        public async Task Purchase_orders_are_filtered_by_the_fields_their_search_types_describe()
        {
            var search = _actions.Create<ISearch>("SearchPurchaseOrders");
            var search_types = await search.GetSearchTypesAsync(_context, _connection, new ClientAuthorisation(), new ServiceSettings(), CancellationToken.None);
            // The purchase order search advertises a single search type, and its field ids are the
            // names the filters below use.
            var fields = search_types.SearchTypes.Single().Fields.Select(f => f.Id).ToArray();

            var result = await SearchAsync("SearchPurchaseOrders", Filters(("SupplierAccountNumber", "S1001"), ("Reference1", "IT")));

            Assert.Equal(new[] { "PurchasingSystem", "SupplierAccountNumber", "PurchaseOrderNumber", "Reference1" }, fields);
            // Both filters are sent together, and only PO1002 comes back.
            Assert.Equal(new[] { "PO1002" }, Ids(result));
        }

        [Fact]
        public async Task Suppliers_are_filtered_by_the_search_nodes()
        {
            var search_types = await _actions.Create<ISearch>("SearchSuppliers").GetSearchTypesAsync(_context, _connection, new ClientAuthorisation(), new ServiceSettings(), CancellationToken.None);

            // The node name and property name match a search type and field the connector
            // advertises, which the assertion below confirms.
            var result = await SearchAsync("SearchSuppliers", Nodes(("Legal Information", "ABN", "33102417032")));

            Assert.Contains(search_types.SearchTypes, t => t.Id == "Legal Information" && t.Fields.Any(f => f.Id == "ABN"));
            Assert.Equal(new[] { "S2002" }, Ids(result));
            // With no display fields, these default columns are returned in this order.
            Assert.Equal(new[] { "Supplier Number", "Name", "ABN", "Status" }, result.Columns.Select(c => c.Name));
        }

        [Fact]
        public async Task Original_invoices_are_filtered_by_the_search_nodes()
        {
            // Two nodes go in one query, one for the supplier account and one for the financial
            // year, and the result holds only PIN-7001.
            var result = await SearchAsync("SearchOriginalInvoices", Nodes(("Supplier", "Account", "S1001"), ("Details", "Header Financial Year", "2026")));

            Assert.Equal(new[] { "PIN-7001" }, Ids(result));
        }

        [Fact]
        public async Task Original_orders_are_filtered_by_the_requested_delivery_dates()
        {
            var query = Nodes(("Dates", "From", "2026-02-01"), ("Supplier", "Account", "S1001"));
            // The Dates node needs both From and To, so the second property is added to the
            // existing node instead of making a separate node through Nodes.
            query.SearchNodes[0].Properties.Add(new NodeProperty("To", "2026-04-30"));

            var result = await SearchAsync("SearchOriginalOrders", query);

            Assert.Equal(new[] { "PO1001" }, Ids(result));
        }

        [Fact]
        public async Task Results_limit_caps_the_rows()
        {
            // The limit is passed as a string setting, and the first two node ids are expected.
            var result = await SearchAsync("SearchPurchaseInvoices", Filters(("SupplierAccountNumber", "S1001")), results_limit: "2");

            Assert.Equal(new[] { "5001", "5002" }, Ids(result));
        }

        [Fact]
        public async Task Display_fields_choose_and_map_the_columns_and_unknown_names_are_dropped()
        {
            // Display fields are a comma list: unknown names such as Bogus are dropped, spaces
            // after commas are trimmed, and a lower-case label still matches.
            var by_property = await SearchAsync("SearchPurchaseInvoices", Filters(("DocumentReference", "TX-77")), "Amount,Bogus,DocumentReference");
            var by_label = await SearchAsync("SearchOriginalInvoices", Nodes(("PIN", "PIN", "PIN-7002")), "supplier name,Bogus,Location,Work Group");
            var spaced = await SearchAsync("SearchOriginalOrders", Nodes(("Purchase Order", "PIN", "PO1002")), "PO, Order Number, Work Category");

            // Column Name keeps the requested text; Value holds a label for purchase invoices but
            // a property name for the original searches.
            Assert.Equal(new[] { ("Amount", "Amount"), ("DocumentReference", "Document Reference") }, by_property.Columns.Select(c => (c.Name, c.Value)));
            Assert.Equal(new[] { ("supplier name", "SupplierName"), ("Location", "LocationCode"), ("Work Group", "WorkGroupCode") }, by_label.Columns.Select(c => (c.Name, c.Value)));
            Assert.Equal(new[] { ("PO", "PurchaseOrderNumber"), ("Order Number", "OrderNumber"), ("Work Category", "CategoryCode") }, spaced.Columns.Select(c => (c.Name, c.Value)));
        }

        [Fact]
        public async Task No_match_gives_an_empty_successful_result()
        {
            // An unknown value yields Success with no nodes rather than an error status.
            var result = await SearchAsync("SearchSuppliers", Nodes(("Legal Information", "ABN", "99999999999")));

            Assert.Equal(StatusCodes.Success, result.Status);
            Assert.Empty(result.SearchNodes);
        }

        [Fact]
        public async Task A_failed_call_gives_OperationFailed_with_the_server_message()
        {
            _connection[Connector.Settings.PASSWORD].Value = "wrong";

            var result = await SearchAsync("SearchOriginalOrders", new SearchQuery());

            Assert.Equal(StatusCodes.OperationFailed, result.Status);
            // A rejected login becomes OperationFailed with exactly one error that contains the
            // server's 401 status.
            Assert.Contains("401", Assert.Single(result.Errors));
        }
    }
}
