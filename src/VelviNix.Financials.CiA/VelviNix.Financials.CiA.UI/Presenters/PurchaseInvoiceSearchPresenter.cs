/*
 * Presents a purchase invoice search dialog on top of SearchPresenterBase. It offers the document
 * reference and the supplier account number as editable fields, both seeded from a set of default
 * parameters. The constructor stores the defaults before calling AddSearchFields, which reads
 * them; the base constructor has already built the view model and commands by then. OnSearchAsync
 * combines the fixed register and ledger values from the defaults with what the user entered, and
 * returns the client's data set.
 */
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.VelviNix.Financials.Library;
using PriraTor.Connectors.VelviNix.Financials.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraTor.Connectors.VelviNix.Financials.UI.Presenters
{
    public class PurchaseInvoiceSearchPresenter : SearchPresenterBase<PurchaseInvoiceDetails>
    {
        private readonly PurchaseInvoiceSearchParams _defaultSearchParams;

        private SearchFieldViewModel _documentReferenceField;
        private SearchFieldViewModel _supplierAccountNumberField;

        public PurchaseInvoiceSearchPresenter(ILogger logger, FinancialsClient client, IEnumerable<string> display_fields, PurchaseInvoiceSearchParams default_search_params, IEnumerable<PurchaseInvoiceDetails> initial_search_results)
            : base(logger, client, display_fields, initial_search_results)
        {
            // Must be assigned before AddSearchFields runs, because it reads these defaults; a
            // null value makes AddSearchFields throw a NullReferenceException.
            _defaultSearchParams = default_search_params;

            AddSearchFields();
        }

        /// <summary>
        /// The base Reset also calls this after clearing SearchFields, so each call replaces both
        /// field references with new fields holding the default values.
        /// </summary>
        protected override void AddSearchFields()
        {
            // Add the search fields
            ViewModel.SearchFields.Add(_documentReferenceField = new SearchFieldViewModel
            {
                Name = "Document Reference",
                Operator = "Equals",
                Value = _defaultSearchParams.DocumentReference
            });

            // Add the search fields
            ViewModel.SearchFields.Add(_supplierAccountNumberField = new SearchFieldViewModel
            {
                Name = "Supplier Account Number",
                Operator = "Equals",
                Value = _defaultSearchParams.SupplierAccountNumber
            });
        }
        protected override async Task<IEnumerable<PurchaseInvoiceDetails>> OnSearchAsync()
        {
            PurchaseInvoiceSearchParams search_params = new PurchaseInvoiceSearchParams();

            // Register and ledger are not offered as search fields, so they always come from the
            // defaults.
            search_params.DocumentRegister = _defaultSearchParams.DocumentRegister;
            search_params.SupplierLedgerName = _defaultSearchParams.SupplierLedgerName;
            // Only the typed value is copied; the Operator text shown on each field is not part of
            // the search parameters.
            search_params.DocumentReference = _documentReferenceField.Value;
            search_params.SupplierAccountNumber = _supplierAccountNumberField.Value;

            CollectionResponse<PurchaseInvoiceDetails> response = await Client.SearchPurchaseInvoiceListAsync(search_params);

            Logger.LogDebugMessage(LogLevel.Detail, $"Search found {response.TotalRecordCount} results");

            return response.DataSet;
        }
    }
}
