using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.VelviNix.Financials.Library;
using PriraTor.Connectors.VelviNix.Financials.UI.ViewModels;


namespace PriraTor.Connectors.VelviNix.Financials.UI.Presenters
{
    /// <summary>
    /// Supplier search presenter.
    /// </summary>
    public class SupplierSearchPresenter : SearchPresenterBase<ChartAccountDetails>
    {
        /// <summary>
        /// Default seach parameters.
        /// </summary>
        private readonly SupplierSearchParams _defaultSearchParams;

        /// <summary>
        /// ABN search field.
        /// </summary>
        private SearchFieldViewModel _abnField;

        /// <summary>
        /// Bank Account Number search field.
        /// </summary>
        private SearchFieldViewModel _bankAccountNumberField;

        /// <summary>
        /// Status search field.
        /// </summary>
        private SearchFieldViewModel _statusField;

        /// <summary>
        /// Supplier name search field.
        /// </summary>
        private SearchFieldViewModel _supplierNameField;

        /// <summary>
        /// Initializes a new instance of the <see cref="SupplierSearchPresenter"/> class.
        /// </summary>
        /// 
        /// <param name="logger">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="client">
        /// API client to use.
        /// </param>
        /// 
        /// <param name="display_fields">
        /// Fields to display in the search results list, can be empty but not null.
        /// </param>
        /// 
        /// <param name="default_search_params">
        /// Params to use when executing initial search.
        /// </param>
        /// 
        /// <param name="initial_search_results">
        /// Results from initial search using the default search parameters.
        /// </param>
        public SupplierSearchPresenter(ILogger logger, FinancialsClient client, IEnumerable<string> display_fields, SupplierSearchParams default_search_params, IEnumerable<ChartAccountDetails> initial_search_results)
            : base(logger, client, display_fields, initial_search_results)
        {
            _defaultSearchParams = default_search_params;

            AddSearchFields();
        }

        /// <summary>
        /// Add search fields to the view model.
        /// </summary>
        protected override void AddSearchFields()
        {
            ViewModel.SearchFields.Add(_supplierNameField = new SearchFieldViewModel
            {
                Name = "Supplier Name",
                Operator = "Contains",
                Value = _defaultSearchParams.SupplierName
            });

            ViewModel.SearchFields.Add(_abnField = new SearchFieldViewModel
            {
                Name = "ABN",
                Operator = "Equals",
                Value = _defaultSearchParams.ABN
            });

            ViewModel.SearchFields.Add(_bankAccountNumberField = new SearchFieldViewModel
            {
                Name = "Bank Account Number",
                Operator = "Equals",
                Value = _defaultSearchParams.BankAccountNumber
            });

            ViewModel.SearchFields.Add(_statusField = new SearchFieldViewModel
            {
                Name = "Status",
                Operator = "Equals",
                Value = _defaultSearchParams.Status,
                InputType = SearchFieldInputTypes.ComboBox,
                ListItems = new string[] { "", "Active", "Inactive" }
            });
        }

        /// <summary>
        /// Execute a search using the search settings specified in the search fields.
        /// </summary>
        /// 
        /// <returns>
        /// Task yielding list of search results.
        /// </returns>
        protected override async Task<IEnumerable<ChartAccountDetails>> OnSearchAsync()
        {
            var search_params = new SupplierSearchParams
            {
                ChartType = _defaultSearchParams.ChartType,
                ChartName = _defaultSearchParams.ChartName,
                ABN = _abnField.Value,
                BankAccountNumber = _bankAccountNumberField.Value,
                Status = _statusField.Value,
                SupplierName = _supplierNameField.Value
            };
            var result = await Client.SearchSupplierListAsync(search_params);
            Logger.LogDebugMessage(LogLevel.Debug, $"Search found {result.TotalRecordCount} results");
            return result.DataSet;
        }
    }
}
