/*
 * Tests a client connector against a test server that all tests in the "server" collection share.
 * The constructor loads a fresh connector, registers its actions and points the connection
 * settings at the fixture's URL and credentials. Each test then runs a lookup or validation action
 * and checks the result, the display and hidden values and the errors recorded on the context.
 * Values in braces such as "{Supplier}" are placeholders, filled from the context's field or
 * secure values at run time. Lookup seeds the display list with an existing value so tests can see
 * whether the action keeps, replaces or clears it.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.VelviNix.Financials.Client;
using Xunit;

namespace PriraTor.Connectors.VelviNix.Financials.Tests
{
    /// <summary>
    /// xUnit builds a new instance of this class for every test, so the context, connector, actions
    /// and settings below start fresh each time. Only the collection fixture, and so the server's
    /// state such as its issued-token count, is shared.
    /// </summary>
    [Collection("server")]
    public class ClientConnectorTests
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// The context records what the connector reports to the user (UserErrors). It also
        /// supplies document field values, secure values, routing mode and simulated list choices,
        /// which the tests set before calling an action.
        /// </summary>
        private readonly ClientContext _context = new ClientContext();
        private readonly Connector _connector = new Connector();
        private readonly ConnectorActions _actions = new ConnectorActions();
        private readonly ClientSettings _connection = new ClientSettings();

        /// <summary>
        /// The order matters: SettingDefinitions must create the connection settings before they
        /// can be indexed and filled below. RegisterActions must fill _actions before CreateAction
        /// can look an action up by id.
        /// </summary>
        public ClientConnectorTests(ServerFixture server)
        {
            _server = server;
            _connector.Load(_context);
            _connector.RegisterActions(_context, _actions);
            _connector.SettingDefinitions(_context, _connection);
            _connection[Connector.Settings.SERVICE_URL].Value = server.ServiceUrl;
            _connection[Connector.Settings.USER_ID].Value = ServerFixture.User;
            _connection[Connector.Settings.PASSWORD].Value = ServerFixture.Password;
        }

        /// <summary>
        /// Each action gets its own settings object, separate from the connection settings. The
        /// action's SettingDefinitions fills it with the action's own fields and defaults, which
        /// the caller may then override.
        /// </summary>
        private TAction CreateAction<TAction>(string action_id, out ClientSettings action_settings) where TAction : IActionProvider
        {
            var action = _actions.Create<TAction>(action_id);
            action_settings = new ClientSettings();
            action.SettingDefinitions(_context, action_settings);
            return action;
        }

        /// <summary>
        /// display_values starts with one element, the value already in the field (empty by
        /// default). GetFieldValues reads and rewrites both lists in place, and the tuple hands
        /// them back. The settings pairs are applied in order, so a later pair for the same id
        /// wins.
        /// </summary>
        private (ActionResult Result, List<string> Display, List<string> Hidden) Lookup(string action_id, string existing_value, params (string Id, string Value)[] settings)
        {
            var action = CreateAction<IKfiBrowse>(action_id, out var action_settings);
            foreach (var (id, value) in settings)
            {
                action_settings[id].Value = value;
            }

            var display_values = new List<string> { existing_value };
            var hidden_values = new List<string>();
            var result = action.GetFieldValues(_context, _connection, action_settings, display_values, hidden_values);
            return (result, display_values, hidden_values);
        }

        private (ActionResult Result, List<string> Display, List<string> Hidden) Lookup(string action_id, params (string Id, string Value)[] settings)
            => Lookup(action_id, "", settings);

        /// <summary>
        /// Switches the connection from user and password to OAuth with the fixture's client id and
        /// secret. It also sets the user name and password on the context, where the OAuth tests
        /// supply them.
        /// </summary>
        private void UseOAuth()
        {
            _connection[Connector.Settings.AUTHENTICATION_TYPE].Value = "OAuth";
            _connection[Connector.Settings.CLIENT_ID].Value = ServerFixture.ClientId;
            _connection[Connector.Settings.CLIENT_SECRET].Value = ServerFixture.ClientSecret;
            _context.UserName = ServerFixture.User;
            _context.Password = ServerFixture.Password;
        }

        [Fact]
        public void Loads_and_registers_three_lookups_and_three_validations()
        {
            // Assert.Equal on sequences compares element by element, so the ids must come back in
            // this exact order as well as this exact set.
            Assert.Equal(new[] { "SearchPurchaseInvoices", "SearchPurchaseOrders", "SearchSuppliers" },
                _actions.Actions.Where(a => a.Interface == typeof(IKfiBrowse)).Select(a => a.Descriptor.Id));
            Assert.Equal(new[] { "ValidatePurchaseInvoice", "ValidatePurchaseOrder", "ValidateSupplier" },
                _actions.Actions.Where(a => a.Interface == typeof(IValidation)).Select(a => a.Descriptor.Id));
            Assert.Equal(ActionResult.Success, _connector.Heartbeat(_context));
            Assert.Equal(ActionResult.Success, _connector.Unload(_context));
        }

        [Fact]
        public void Settings_show_only_the_fields_of_the_authentication_type()
        {
            string[] Visible() => _connection.All.Where(s => s.Visible).Select(s => s.Id).ToArray();

            // OpenForEdit gives the visibility shown when the settings dialog opens. Change then
            // goes through the same path as a user edit, which re-evaluates which fields are
            // visible.
            _connection.OpenForEdit();
            var on_open = Visible();
            _connection.Change(Connector.Settings.AUTHENTICATION_TYPE, "OAuth");

            Assert.Equal(new[] { "ServiceUrl", "AuthenticationType", "UserId", "Password" }, on_open);
            Assert.Equal(new[] { "ServiceUrl", "AuthenticationType", "ClientId", "ClientSecret" }, Visible());
        }

        [Fact]
        public void A_missing_service_url_is_refused()
        {
            _connection[Connector.Settings.SERVICE_URL].Value = "";

            var lookup = Lookup("SearchSuppliers");

            Assert.Equal(ActionResult.Error, lookup.Result);
            Assert.Equal(new[] { "A valid Service URL is required." }, _context.UserErrors);
        }

        [Fact]
        public void Login_fills_user_and_password_through_the_host_placeholders()
        {
            _connection[Connector.Settings.USER_ID].Value = "{Operator}";
            _connection[Connector.Settings.PASSWORD].Value = "{OperatorPassword}";
            _context.FieldValues["Operator"] = ServerFixture.User;
            _context.SecureValues["OperatorPassword"] = ServerFixture.Password;

            // "{Operator}" is filled from FieldValues and "{OperatorPassword}" from SecureValues.
            // The test passes only if both resolve to the fixture's real credentials, since the
            // server checks them.
            var lookup = Lookup("SearchSuppliers", ("ABN", "11000000000"));

            Assert.Equal(ActionResult.Success, lookup.Result);
            Assert.Equal(new[] { "Old Print Co" }, lookup.Display);
        }

        [Fact]
        public void OAuth_signs_in_once_for_lookups_with_the_same_client_id()
        {
            UseOAuth();
            // The token count is read from the shared server, so the check compares against the
            // count before this test, not an absolute number. For example, 4 before gives 5 after:
            // two lookups through different actions, but only one token.
            var tokens_before = _server.Server.TokensIssued;

            var first = Lookup("SearchSuppliers", ("ABN", "51824753556"));
            var second = Lookup("SearchPurchaseOrders", ("PurchaseOrderNumber", "PO2001"));

            Assert.Equal(new[] { "Acme Office Supplies" }, first.Display);
            Assert.Equal(new[] { "PO2001" }, second.Display);
            Assert.Equal(tokens_before + 1, _server.Server.TokensIssued);
        }

        [Fact]
        public void OAuth_is_refused_in_routing_mode()
        {
            UseOAuth();
            _context.RoutingMode = true;

            // The lookup gets no search settings, so the only error expected is the OAuth refusal.
            // Assert.Single also shows that no other user error was recorded.
            Assert.Equal(ActionResult.Error, Lookup("SearchSuppliers").Result);
            Assert.Contains("not supported", Assert.Single(_context.UserErrors));
        }

        [Fact]
        public void Purchase_invoice_lookup_uses_the_document_field_values()
        {
            _context.FieldValues["Supplier"] = "S2002";

            var lookup = Lookup("SearchPurchaseInvoices", ("SupplierAccountNumber", "{Supplier}"));

            Assert.Equal(new[] { "APINV-5003" }, lookup.Display);
        }

        [Fact]
        public void Purchase_order_lookup_uses_the_document_field_values()
        {
            _context.FieldValues["Account"] = "S1001";
            _context.FieldValues["Reference"] = "FACILITIES";

            // Both placeholders must resolve: "{Account}" to S1001 and "{Reference}" to
            // FACILITIES. Together they narrow the orders to one, PO1001.
            var lookup = Lookup("SearchPurchaseOrders", ("SupplierAccountNumber", "{Account}"), ("Reference1", "{Reference}"));

            Assert.Equal(new[] { "PO1001" }, lookup.Display);
        }

        [Fact]
        public void Supplier_lookup_uses_the_document_field_values()
        {
            _context.FieldValues["SupplierABN"] = "33102417032";

            // DisplayValueFormat builds the display text from the result's properties:
            // "{ChartAccountCode} {Name}" becomes "S2002 Swift Couriers" for the supplier whose
            // ABN matches.
            var lookup = Lookup("SearchSuppliers", ("ABN", "{SupplierABN}"), ("DisplayValueFormat", "{ChartAccountCode} {Name}"));

            Assert.Equal(new[] { "S2002 Swift Couriers" }, lookup.Display);
        }

        [Fact]
        public void Browse_chooses_display_fields_and_value_format_placeholders_from_the_result_properties()
        {
            var action = CreateAction<IKfiBrowse>("SearchSuppliers", out var action_settings);

            // ChooseFromListAnswer stands for the user's picks in the list window. "Bogus" is not
            // a property of the search results, so it is left out of the expected "Name,ABN". A
            // null answer stands for a cancelled choice: Browse still returns true, and
            // HiddenValueFormat stays empty.
            _context.ChooseFromListAnswer = new List<string> { "Name", "Bogus", "ABN" };
            Assert.True(action_settings.Browse(_context, "DisplayFields"));
            _context.ChooseFromListAnswer = new List<string> { "ABN" };
            Assert.True(action_settings.Browse(_context, "DisplayValueFormat"));
            _context.ChooseFromListAnswer = null;
            Assert.True(action_settings.Browse(_context, "HiddenValueFormat"));
            var hidden_after_cancel = action_settings["HiddenValueFormat"].Value;
            _context.ChooseFromListAnswer = new List<string> { "ChartAccountCode" };
            Assert.True(action_settings.Browse(_context, "HiddenValueFormat"));

            Assert.Equal("Name,ABN", action_settings["DisplayFields"].Value);
            Assert.Equal("{Name} {ABN}", action_settings["DisplayValueFormat"].Value);
            Assert.Equal("", hidden_after_cancel);
            Assert.Equal("{ChartAccountCode}", action_settings["HiddenValueFormat"].Value);
        }

        [Fact]
        public void An_existing_value_is_kept_or_replaced()
        {
            // Both lookups find the same supplier. Without ExistingValueAction the typed value
            // survives. With "Replace Existing" the found name takes its place.
            var kept = Lookup("SearchSuppliers", "Typed", ("ABN", "51824753556"));
            var replaced = Lookup("SearchSuppliers", "Typed", ("ABN", "51824753556"), ("ExistingValueAction", "Replace Existing"));

            Assert.Equal(new[] { "Typed" }, kept.Display);
            Assert.Equal(new[] { "Acme Office Supplies" }, replaced.Display);
        }

        [Fact]
        public void No_result_with_Ignore_clears_the_values()
        {
            // ABN 99999999999 matches no supplier. With "Replace Existing" the typed value is
            // removed rather than kept, and the lookup still reports Success, not an error.
            var lookup = Lookup("SearchSuppliers", "Typed", ("ABN", "99999999999"), ("ExistingValueAction", "Replace Existing"));

            Assert.Equal(ActionResult.Success, lookup.Result);
            Assert.Empty(lookup.Display);
        }

        [Fact]
        public void Several_results_give_the_first_item_or_all_items_as_a_list()
        {
            var first = Lookup("SearchPurchaseInvoices", ("SupplierAccountNumber", "S1001"));
            // Supplier S1001 has two invoices. By default only the first is returned. With "All
            // Items" and DisplayAsList both come back, in the server's order, as list entries.
            var all = Lookup("SearchPurchaseInvoices", ("SupplierAccountNumber", "S1001"), ("QueryResultType", "All Items"), ("DisplayAsList", "true"));

            Assert.Equal(new[] { "APINV-5001" }, first.Display);
            Assert.Equal(new[] { "APINV-5001", "APINV-5002" }, all.Display);
        }

        [Fact]
        public void Output_value_format_gives_hidden_data()
        {
            var action = CreateAction<IKfiBrowse>("SearchSuppliers", out var action_settings);
            // FieldReturnsHiddenData depends on HiddenValueFormat. It reports false while the
            // format is empty and true once a format is set. The lookup then fills the hidden list
            // with S1001, the chart account code of the supplier with ABN 51824753556.
            action.FieldReturnsHiddenData(_context, _connection, action_settings, out var without_format);
            action_settings["HiddenValueFormat"].Value = "{ChartAccountCode}";
            action.FieldReturnsHiddenData(_context, _connection, action_settings, out var with_format);

            var lookup = Lookup("SearchSuppliers", ("ABN", "51824753556"), ("HiddenValueFormat", "{ChartAccountCode}"));

            Assert.False(without_format);
            Assert.True(with_format);
            Assert.Equal(new[] { "S1001" }, lookup.Hidden);
        }

        [Fact]
        public void Display_as_list_makes_a_combo_box_field()
        {
            var action = CreateAction<IKfiBrowse>("SearchSuppliers", out var action_settings);
            action.GetKfiFieldType(_context, _connection, action_settings, out var default_type);
            action_settings["DisplayAsList"].Value = "true";
            action.GetKfiFieldType(_context, _connection, action_settings, out var list_type);

            Assert.Equal(KfiFieldTypes.Text, default_type);
            Assert.Equal(KfiFieldTypes.ComboBox, list_type);
        }

        [Fact]
        public void Routing_mode_refuses_the_search_window()
        {
            _context.RoutingMode = true;

            // Here "All Items" is set without DisplayAsList. The expected message shows that this
            // combination asks for the search window, which routing mode cannot show. The earlier
            // test with DisplayAsList instead returns a list.
            var lookup = Lookup("SearchPurchaseInvoices", ("SupplierAccountNumber", "S1001"), ("QueryResultType", "All Items"));

            Assert.Equal(ActionResult.Error, lookup.Result);
            Assert.Equal(new[] { "Cannot display search window in Routing mode." }, _context.UserErrors);
        }

        [Fact]
        public void A_failed_search_shows_the_error()
        {
            // A wrong password makes the server refuse the request. The connector passes the HTTP
            // status, 401, on in the single user error rather than failing silently.
            _connection[Connector.Settings.PASSWORD].Value = "wrong";

            Assert.Equal(ActionResult.Error, Lookup("SearchSuppliers").Result);
            Assert.Contains("401", Assert.Single(_context.UserErrors));
        }

        [Theory]
        [InlineData("ValidatePurchaseInvoice", "DocumentReference", "TX-77", "No matching purchase invoice was found.")]
        [InlineData("ValidatePurchaseOrder", "PurchaseOrderNumber", "PO1002", "No matching purchase order was found.")]
        [InlineData("ValidateSupplier", "ABN", "51824753556", "No matching supplier was found.")]
        public void Validation_passes_when_a_record_matches_the_document(string action_id, string setting_id, string matching_value, string message)
        {
            // Every validation reads its key setting from the placeholder "{Field}", so one
            // FieldValues entry drives both the matching and the non-matching run. Validation
            // actions have no DisplayFields setting, unlike the browse actions.
            var validation = CreateAction<IValidation>(action_id, out var validation_settings);
            validation_settings[setting_id].Value = "{Field}";

            _context.FieldValues["Field"] = matching_value;
            var matching = validation.Validate(_context, _connection, validation_settings);
            _context.FieldValues["Field"] = "NONE";
            var not_matching = validation.Validate(_context, _connection, validation_settings);

            Assert.DoesNotContain(validation_settings.All, s => s.Id == "DisplayFields");
            Assert.Equal(ActionResult.Success, matching);
            Assert.Equal(ActionResult.Failed, not_matching);
            // Only one message is expected, so the matching run must have recorded no error. The
            // non-matching run adds exactly one, specific to the record type.
            Assert.Equal(new[] { message }, _context.UserErrors);
        }
    }
}
