/*
 * Provides the shared behaviour of a modal search dialog. It builds the SearchViewModel's result
 * columns, preloads any initial results and wires Reset, Search, Select and Cancel commands.
 * Derived presenters supply the fields through AddSearchFields and the query through
 * OnSearchAsync. SearchAsync calls OnSearchAsync, copies the items into SearchResults and reports
 * a count or an error in StatusMessage. Select and Cancel record the outcome in SelectedItem and
 * set the view's DialogResult.
 */
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.VelviNix.Financials.Library;
using PriraTor.Connectors.VelviNix.Financials.UI.ViewModels;
using PriraTor.UI.Wpf.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Threading.Tasks;

namespace PriraTor.Connectors.VelviNix.Financials.UI.Presenters
{
    public abstract class SearchPresenterBase<TModel> : PresenterWindowBase<SearchViewModel>
    {
        public ILogger Logger { get; }

        public FinancialsClient Client { get; }

        public TModel SelectedItem { get; private set; }

        /// <summary>
        /// AddSearchFields is not called here: a derived constructor body, which sets the state
        /// AddSearchFields reads, runs only after this constructor returns, so each derived class
        /// calls it itself.
        /// </summary>
        public SearchPresenterBase(ILogger logger, FinancialsClient client, IEnumerable<string> display_fields, IEnumerable<object> initial_search_results)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Client = client ?? throw new ArgumentNullException(nameof(client));
            ViewModel = new SearchViewModel();

            if (display_fields == null || !display_fields.Any())
            {
                logger.LogDebugMessage(LogLevel.Detail, "Getting all display fields");

                // With no display fields given, every public property of TModel becomes a column,
                // in the order GetProperties returns them; a model with Id and Name yields columns
                // Id and Name.
                display_fields = typeof(TModel).GetProperties().Select(property => property.Name).ToList();
            }

            // Construct the columns in the view model
            foreach (string display_field in display_fields)
            {
                ViewModel.SearchResultColumns.Add(new SearchResultColumnViewModel() { Name = display_field, MemberName = display_field });
            }

            if (initial_search_results != null)
            {
                foreach (object item in initial_search_results)
                {
                    ViewModel.SearchResults.Add(item);
                }
            }

            // Every predicate is false while IsBusy is true, so no command can run during a
            // search; Select also needs a selected row. The names passed to Register are the
            // view-model properties each predicate reads.
            ViewModel.Reset = Register(new DelegateCommand(Reset, () => !ViewModel.IsBusy), nameof(ViewModel.IsBusy));
            ViewModel.Search = Register(new AsyncDelegateCommand(SearchAsync, () => !ViewModel.IsBusy), nameof(ViewModel.IsBusy));
            ViewModel.Select = Register(new DelegateCommand(Select, () => !ViewModel.IsBusy && ViewModel.SelectedItem != null ), nameof(ViewModel.IsBusy), nameof(ViewModel.SelectedItem));
            ViewModel.Cancel = Register(new DelegateCommand(Cancel, () => !ViewModel.IsBusy), nameof(ViewModel.IsBusy));

            AttachViewModelEvents();
        }

        protected abstract void AddSearchFields();

        private async Task SearchAsync()
        {
            ViewModel.IsBusy = true;
            ViewModel.HasError = false;
            ViewModel.StatusMessage = null;
            // Results are cleared before the await, so the list is empty while the query runs and
            // stays empty if it fails.
            ViewModel.SearchResults.Clear();

            try
            {
                var search_results = await OnSearchAsync();

                if (search_results != null && search_results.Any())
                {
                    foreach (var item in search_results)
                    {
                        ViewModel.SearchResults.Add(item);
                    }

                    // Count() enumerates the sequence again; three items give "Found 3 results."
                    ViewModel.StatusMessage = $"Found {search_results.Count()} results.";
                }
                else
                {
                    ViewModel.StatusMessage = "No results found.";
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and shown through HasError and StatusMessage instead of
                // being rethrown out of the command.
                Logger.LogException(LogLevel.Error, ex, false);

                ViewModel.HasError = true;
                ViewModel.StatusMessage = ex.Message;
            }
            finally
            {
                // Runs on success and on failure, so the commands become available again either
                // way.
                ViewModel.IsBusy = false;
            }
        }
        protected abstract Task<IEnumerable<TModel>> OnSearchAsync();

        private void Reset()
        {
            ViewModel.HasError = false;
            ViewModel.StatusMessage = null;
            ViewModel.SearchResults.Clear();
            ViewModel.SearchFields.Clear();

            // Rebuilds the fields with their default values, discarding anything the user typed.
            AddSearchFields();
        }

        private void Select()
        {
            // The cast needs the selected row to be a TModel; rows added by SearchAsync always
            // are, while initial results are accepted as any object.
            SelectedItem = (TModel)ViewModel.SelectedItem;
            View.DialogResult = true;
        }

        private void Cancel()
        {
            // Clears any earlier selection, so a caller reading SelectedItem after a false result
            // sees the default value.
            SelectedItem = default(TModel);
            View.DialogResult = false;
        }
    }
}
