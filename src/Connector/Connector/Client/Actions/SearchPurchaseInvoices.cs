/*
 * Exposes a purchase invoice search as a connector action built on a generic search provider base.
 * Four text settings are declared under fixed keys, then read back and placeholder-expanded into a
 * PurchaseInvoiceSearchParams. The search runs through the financials client, and a search dialog
 * can show the initial results so the user picks one invoice.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Tools;
using System.Collections.Generic;
using System.Threading.Tasks;
using PriraTor.Connectors.VelviNix.Financials.Library;
using PriraTor.Connectors.VelviNix.Financials.UI.Presenters;
using PriraTor.Connectors.VelviNix.Financials.UI.Views;

namespace PriraTor.Connectors.VelviNix.Financials.Client.Actions
{
    [ActionDescriptor("SearchPurchaseInvoices", "Search Purchase Invoices",
        Description = "Search for a purchase invoice.")]
    internal class SearchPurchaseInvoices : SearchProviderBase<PurchaseInvoiceSearchParams, PurchaseInvoiceDetails>
    {
        /// <summary>
        /// These keys link each setting definition to its lookup in GetSearchParamsFromSettings, so
        /// a key changed in one place must match in the other.
        /// </summary>
        private const string DOCUMENT_REGISTER = "DocumentRegister";
        private const string SUPPLIER_LEDGER_NAME = "SupplierLedgerName";
        private const string SUPPLIER_ACCOUNT_NUMBER = "SupplierAccountNumber";
        private const string DOCUMENT_REFERENCE = "DocumentReference";

        public SearchPurchaseInvoices(Connector connector) : base(connector)
        {
        }

        protected override void AddSettingsDefinitions(ISettings setting_definitions)
        {
            // The register and ledger settings get non-empty defaults, while the account number
            // and reference default to empty.
            setting_definitions.AddTextSetting(DOCUMENT_REGISTER, "Document Register",
                "The document register to search.",
                ConnectorTextBoxValidations.None, "APINV", "", "");

            setting_definitions.AddTextSetting(SUPPLIER_LEDGER_NAME, "Supplier Ledger Name",
                "The supplier ledger name to search.",
                ConnectorTextBoxValidations.None, "CAUAP", "", "");

            setting_definitions.AddTextSetting(SUPPLIER_ACCOUNT_NUMBER, "Supplier Account Number",
                "The supplier account number to search for.",
                ConnectorTextBoxValidations.None, "", "", "");

            setting_definitions.AddTextSetting(DOCUMENT_REFERENCE, "Document Reference",
                "The document reference to search for.",
                ConnectorTextBoxValidations.None, "", "", "");
        }

        /// <summary>
        /// Built with nameof, so the template reads "{DocumentReferenceNumber}" and stays in step
        /// if that property is renamed.
        /// </summary>
        protected override string DefaultDisplayValueFormat { get => ("{" + nameof(PurchaseInvoiceDetails.DocumentReferenceNumber) + "}"); }

        protected override PurchaseInvoiceSearchParams GetSearchParamsFromSettings(IContext context, ISettings validation_settings)
        {
            // Each value goes through ReplacePlaceholders, so a setting may hold context
            // placeholders that are resolved at run time rather than used literally.
            return new PurchaseInvoiceSearchParams
            {
                DocumentRegister = context.ReplacePlaceholders(validation_settings[DOCUMENT_REGISTER].Value),
                SupplierLedgerName = context.ReplacePlaceholders(validation_settings[SUPPLIER_LEDGER_NAME].Value),
                SupplierAccountNumber = context.ReplacePlaceholders(validation_settings[SUPPLIER_ACCOUNT_NUMBER].Value),
                DocumentReference = context.ReplacePlaceholders(validation_settings[DOCUMENT_REFERENCE].Value),
            };
        }

        protected override async Task<List<PurchaseInvoiceDetails>> ExecuteSearchAsync(IContext context, FinancialsClient client, PurchaseInvoiceSearchParams search_params)
        {
            context.LogDebugMessage(Sdk.Core.LogLevel.Verbose, "Searching purchase invoices list");

            // ConfigureAwait(false) means the rest of the method need not resume on the calling
            // thread; only DataSet is returned and the rest of the response is dropped.
            var result = await client.SearchPurchaseInvoiceListAsync(search_params).ConfigureAwait(false);
            return result.DataSet;
        }
        protected override ActionResult ShowSearchWindow(IContext context, FinancialsClient client, ISetting form_position, IEnumerable<string> display_fields, PurchaseInvoiceSearchParams search_params, List<PurchaseInvoiceDetails> initial_search_results, out PurchaseInvoiceDetails selected_item)
        {
            var view = new SearchView();
            var presenter = new PurchaseInvoiceSearchPresenter(context, client, display_fields, search_params, initial_search_results);
            // The presenter is attached before the dialog opens, so it can drive the view and
            // track SelectedItem.
            presenter.AttachView(view);

            context.LogDebugMessage(Sdk.Core.LogLevel.Verbose, "Showing Purchase Invoice Search");
            var result = DialogHelper.ShowDialog(context, view, form_position, context.OwnerWindow,
                WindowStartupLocation.CenterOwner, default(System.Windows.Rect), null, null);
            // ShowDialog yields a nullable bool, so both false and null (e.g. the window closed)
            // fall through to Failed.
            if (result == true)
            {
                selected_item = presenter.SelectedItem;
                return ActionResult.Success;
            }

            // The out parameter must be assigned on every path, so a cancelled dialog hands back
            // null.
            selected_item = null;
            return ActionResult.Failed;
        }
    }
}
