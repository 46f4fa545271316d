/*
 * Client action that searches purchase orders through the base search provider. It defines four
 * text settings and turns their values into PurchaseOrderSearchParams after placeholder
 * replacement. FinancialsClient then runs the query, and a modal search window lets the user pick
 * one PurchaseOrderDetails. By default a picked order is displayed by its OrderNumber.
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
    [ActionDescriptor("SearchPurchaseOrders", "Search Purchase Orders",
        Description = "Search for a purchase order.")]
    internal class SearchPurchaseOrders : SearchProviderBase<PurchaseOrderSearchParams, PurchaseOrderDetails>
    {
        /// <summary>
        /// These ids serve both to define the settings and to read their values back in
        /// GetSearchParamsFromSettings. The two uses must stay identical, or the lookups fail to
        /// find the setting.
        /// </summary>
        private const string PURCHASING_SYSTEM = "PurchasingSystem";
        private const string SUPPLIER_ACCOUNT_NUMBER = "SupplierAccountNumber";
        private const string PURCHASE_ORDER_NUMBER = "PurchaseOrderNumber";
        private const string REFERENCE1 = "Reference1";

        public SearchPurchaseOrders(Connector connector) : base(connector)
        {
        }

        protected override void AddSettingsDefinitions(ISettings setting_definitions)
        {
            // Purchasing System has a fixed default and the other three start empty. A value still
            // empty after placeholder replacement is left out of the query string by
            // FinancialsClient, so it does not narrow the search.
            setting_definitions.AddTextSetting(PURCHASING_SYSTEM, "Purchasing System",
                "The purchasing system to search.",
                ConnectorTextBoxValidations.None, "CAUP", "", "");

            setting_definitions.AddTextSetting(SUPPLIER_ACCOUNT_NUMBER, "Supplier Account Number",
                "The supplier account number to search for.",
                ConnectorTextBoxValidations.None, "", "", "");

            setting_definitions.AddTextSetting(PURCHASE_ORDER_NUMBER, "Purchase Order Number",
                "The purchase order number to search for.",
                ConnectorTextBoxValidations.None, "", "", "");

            setting_definitions.AddTextSetting(REFERENCE1, "Reference 1",
                "The reference 1 to search for.",
                ConnectorTextBoxValidations.None, "", "", "");
        }

        /// <summary>
        /// Evaluates to "{OrderNumber}", a braced property name of PurchaseOrderDetails. Using
        /// nameof keeps the format in step if that property is renamed.
        /// </summary>
        protected override string DefaultDisplayValueFormat { get => ("{" + nameof(PurchaseOrderDetails.OrderNumber) + "}"); }

        /// <summary>
        /// Placeholders are replaced on each call, so the params reflect the context at search
        /// time. Each setting maps to one query parameter named after the property, e.g. the
        /// Purchase Order Number setting becomes PONumber.
        /// </summary>
        protected override PurchaseOrderSearchParams GetSearchParamsFromSettings(IContext context, ISettings validation_settings)
        {
            return new PurchaseOrderSearchParams
            {
                PurchasingSystem = context.ReplacePlaceholders(validation_settings[PURCHASING_SYSTEM].Value),
                SupplierAccountNumber = context.ReplacePlaceholders(validation_settings[SUPPLIER_ACCOUNT_NUMBER].Value),
                PONumber = context.ReplacePlaceholders(validation_settings[PURCHASE_ORDER_NUMBER].Value),
                Reference1 = context.ReplacePlaceholders(validation_settings[REFERENCE1].Value),
            };
        }

        /// <summary>
        /// Only the DataSet page is returned; the response's TotalRecordCount is not passed on.
        /// ConfigureAwait(false) means the continuation does not need the caller's synchronisation
        /// context.
        /// </summary>
        protected override async Task<List<PurchaseOrderDetails>> ExecuteSearchAsync(IContext context, FinancialsClient client, PurchaseOrderSearchParams search_params)
        {
            context.LogDebugMessage(Sdk.Core.LogLevel.Verbose, "Searching purchase orders list");

            var result = await client.SearchPurchaseOrderListAsync(search_params).ConfigureAwait(false);
            return result.DataSet;
        }

        /// <summary>
        /// The presenter gets the client, the search params and the first results, so the window
        /// opens already filled and can search again. Only a dialog result of true counts as a
        /// choice. False or null both give Failed with selected_item set to null.
        /// </summary>
        protected override ActionResult ShowSearchWindow(IContext context, FinancialsClient client, ISetting form_position, IEnumerable<string> display_fields, PurchaseOrderSearchParams search_params, List<PurchaseOrderDetails> initial_search_results, out PurchaseOrderDetails selected_item)
        {
            var view = new SearchView();
            var presenter = new PurchaseOrderSearchPresenter(context, client, display_fields, search_params, initial_search_results);
            presenter.AttachView(view);

            context.LogDebugMessage(Sdk.Core.LogLevel.Verbose, "Showing Purchase Order Search");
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
