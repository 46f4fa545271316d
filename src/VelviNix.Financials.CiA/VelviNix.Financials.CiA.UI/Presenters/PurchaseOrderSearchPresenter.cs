/*
 * Presents a purchase order search dialog on top of SearchPresenterBase. It offers PO number,
 * supplier account number and Reference 1 as editable fields seeded from default parameters. The
 * purchasing system is taken only from those defaults. The constructor must store the defaults
 * before AddSearchFields reads them, and OnSearchAsync builds fresh parameters from the defaults
 * and the current field values.
 */
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.VelviNix.Financials.Library;
using PriraTor.Connectors.VelviNix.Financials.UI.ViewModels;
using PriraTor.UI.Wpf.Framework;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace PriraTor.Connectors.VelviNix.Financials.UI.Presenters
{
    public class PurchaseOrderSearchPresenter : SearchPresenterBase<PurchaseOrderDetails>
    {
        private readonly PurchaseOrderSearchParams _defaultSearchParams;

        private SearchFieldViewModel _purchaseOrderNumberField;
        private SearchFieldViewModel _supplierAccountNumberField;
        private SearchFieldViewModel _reference1Field;

        public PurchaseOrderSearchPresenter(ILogger logger, FinancialsClient client, IEnumerable<string> display_fields, PurchaseOrderSearchParams default_search_params, IEnumerable<PurchaseOrderDetails> initial_search_results)
            : base(logger, client, display_fields, initial_search_results)
        {
            // Assigned before AddSearchFields, which dereferences it, so a null value makes that
            // call throw.
            _defaultSearchParams = default_search_params;

            AddSearchFields();
        }

        /// <summary>
        /// Called by the constructor and by the base Reset, which clears SearchFields first. Each
        /// call replaces the three field references, and the order of the Add calls is the order of
        /// the fields in SearchFields.
        /// </summary>
        protected override void AddSearchFields()
        {
            // Add the search fields
            ViewModel.SearchFields.Add(_purchaseOrderNumberField = new SearchFieldViewModel
            {
                Name = "PO Number",
                Operator = "Contains",
                Value = _defaultSearchParams.PONumber
            });

            // Add the search fields
            ViewModel.SearchFields.Add(_supplierAccountNumberField = new SearchFieldViewModel
            {
                Name = "Supplier Account Number",
                Operator = "Equals",
                Value = _defaultSearchParams.SupplierAccountNumber
            });

            ViewModel.SearchFields.Add(_reference1Field = new SearchFieldViewModel
            {
                Name = "Reference 1",
                Operator = "Equals",
                Value = _defaultSearchParams.Reference1
            });
        }

        protected override async Task<IEnumerable<PurchaseOrderDetails>> OnSearchAsync()
        {
            PurchaseOrderSearchParams search_params = new PurchaseOrderSearchParams();

            // The purchasing system has no search field, so a reset or edited form never changes
            // it.
            search_params.PurchasingSystem = _defaultSearchParams.PurchasingSystem;
            search_params.SupplierAccountNumber = _supplierAccountNumberField.Value;
            // The "Contains" caption is not sent; only the typed value goes out, and how it is
            // matched is left to SearchPurchaseOrderListAsync.
            search_params.PONumber = _purchaseOrderNumberField.Value;
            search_params.Reference1 = _reference1Field.Value;

            var response = await Client.SearchPurchaseOrderListAsync(search_params);

            Logger.LogDebugMessage(LogLevel.Detail, $"Search found {response.TotalRecordCount} results");

            // DataSet is returned as is; SearchAsync in the base class reports a null or empty
            // result as "No results found."
            return response.DataSet;
        }
    }
}
