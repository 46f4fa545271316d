/*
 * Client action that looks up suppliers. Six text settings are turned into a SupplierSearchParams
 * after placeholder replacement, and FinancialsClient queries the suppliers resource. A modal
 * search window then lets the user pick one ChartAccountDetails, displayed by default by its Name.
 * SupplierSearchParams has more properties than these six. The unset ones stay null and are never
 * sent, so they can't be searched on from this action.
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
    [ActionDescriptor("SearchSuppliers", "Search Suppliers",
        Description = "Search for a supplier.")]
    internal class SearchSuppliers : SearchProviderBase<SupplierSearchParams, ChartAccountDetails>
    {
        /// <summary>
        /// Each id names a setting at definition time and reads its value back in
        /// GetSearchParamsFromSettings, so both places must use the same constant.
        /// </summary>
        private const string CHART_TYPE = "ChartType";
        private const string CHART_NAME = "ChartName";
        private const string SUPPLIER_NAME = "SupplierName";
        private const string ABN = "ABN";
        private const string BANK_ACCOUNT_NUMBER = "BankAccountNumber";
        private const string STATUS = "Status";

        public SearchSuppliers(Connector connector) : base(connector)
        {
        }

        protected override void AddSettingsDefinitions(ISettings setting_definitions)
        {
            // Only Chart Name has a fixed default; every other setting starts empty. An empty
            // value is dropped from the query, so a new action searches by chart name alone.
            setting_definitions.AddTextSetting(CHART_TYPE, "Chart Type",
                "The chart type to search.",
                ConnectorTextBoxValidations.None, "", "", "");

            setting_definitions.AddTextSetting(CHART_NAME, "Chart Name",
                "The chart (supplier ledger) name to search.",
                ConnectorTextBoxValidations.None, "CAUAP", "", "");

            setting_definitions.AddTextSetting(SUPPLIER_NAME, "Supplier Name",
                "The supplier name to search for.",
                ConnectorTextBoxValidations.None, "", "", "");

            setting_definitions.AddTextSetting(ABN, "ABN",
                "The ABN to search for.",
                ConnectorTextBoxValidations.None, "", "", "");

            setting_definitions.AddTextSetting(BANK_ACCOUNT_NUMBER, "Bank Account Number",
                "The bank account number to search for.",
                ConnectorTextBoxValidations.None, "", "", "");

            // The value is not checked against Active or Inactive here. Whatever remains after
            // placeholder replacement is sent as typed.
            setting_definitions.AddTextSetting(STATUS, "Status",
                "The supplier status to search for (Active or Inactive).",
                ConnectorTextBoxValidations.None, "", "", "");
        }

        /// <summary>
        /// Evaluates to "{Name}", the ChartAccountDetails property shown for a chosen supplier.
        /// </summary>
        protected override string DefaultDisplayValueFormat { get => ("{" + nameof(ChartAccountDetails.Name) + "}"); }

        /// <summary>
        /// Property names become query parameter names. For example, an ABN setting of "123" and a
        /// Supplier Name of "A B", with the other values empty, produce "ABN=123" and
        /// "SupplierName=A%20B" in the request.
        /// </summary>
        protected override SupplierSearchParams GetSearchParamsFromSettings(IContext context, ISettings validation_settings)
        {
            return new SupplierSearchParams
            {
                ChartType = context.ReplacePlaceholders(validation_settings[CHART_TYPE].Value),
                ChartName = context.ReplacePlaceholders(validation_settings[CHART_NAME].Value),
                SupplierName = context.ReplacePlaceholders(validation_settings[SUPPLIER_NAME].Value),
                ABN = context.ReplacePlaceholders(validation_settings[ABN].Value),
                BankAccountNumber = context.ReplacePlaceholders(validation_settings[BANK_ACCOUNT_NUMBER].Value),
                Status = context.ReplacePlaceholders(validation_settings[STATUS].Value),
            };
        }

        /// <summary>
        /// Returns just the DataSet page of the CollectionResponse and drops its TotalRecordCount.
        /// The caller never sees whether more suppliers matched than were returned.
        /// </summary>
        protected override async Task<List<ChartAccountDetails>> ExecuteSearchAsync(IContext context, FinancialsClient client, SupplierSearchParams search_params)
        {
            context.LogDebugMessage(Sdk.Core.LogLevel.Verbose, "Searching suppliers list");

            var result = await client.SearchSupplierListAsync(search_params).ConfigureAwait(false);
            return result.DataSet;
        }

        /// <summary>
        /// Opens the supplier search view modally, centred on the owner window, with the first
        /// results and the search params given to its presenter. A dialog result of true yields the
        /// presenter's SelectedItem. False or null yield Failed and a null selected_item.
        /// </summary>
        protected override ActionResult ShowSearchWindow(IContext context, FinancialsClient client, ISetting form_position, IEnumerable<string> display_fields, SupplierSearchParams search_params, List<ChartAccountDetails> initial_search_results, out ChartAccountDetails selected_item)
        {
            var view = new SearchView();
            var presenter = new SupplierSearchPresenter(context, client, display_fields, search_params, initial_search_results);
            presenter.AttachView(view);

            context.LogDebugMessage(Sdk.Core.LogLevel.Verbose, "Showing Supplier Search");
            var result = DialogHelper.ShowDialog(context, view, form_position, context.OwnerWindow,
                WindowStartupLocation.CenterOwner, default(System.Windows.Rect), null, null);
            if (result == true)
            {
                selected_item = presenter.SelectedItem;
                return ActionResult.Success;
            }

            selected_item = null;
            return ActionResult.Failed;
        }
    }
}
