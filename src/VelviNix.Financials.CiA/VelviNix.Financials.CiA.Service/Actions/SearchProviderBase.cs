using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Search;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.VelviNix.Financials.Library;
 

namespace PriraTor.Connectors.VelviNix.Financials.Service.Actions
{
    /// <summary>
    /// Base class for all search providers for the Financial connector.
    /// </summary>
    /// 
    /// <typeparam name="TSearchParams">
    /// Search parameters class.
    /// </typeparam>
    /// 
    /// <typeparam name="TSearchResult">
    /// Search result class.
    /// </typeparam>
    internal abstract class SearchProviderBase<TSearchParams, TSearchResult>
    {
        /// <summary>
        /// Generic search settings.
        /// 
        /// Users can specify specific behaviour for specific queries. 
        /// </summary>
        private class Settings
        {
            #region Constants

            /// <summary>
            /// Display field setting name.
            /// </summary>
            public const string DISPLAY_FIELDS = "DisplayFields";

            /// <summary>
            /// Results limit setting name.
            /// </summary>
            public const string RESULTS_LIMIT = "ResultsLimit";

            #endregion

            #region Properties

            /// <summary>
            /// Used to limit the number of items returned by the search.
            /// Set to 0 to return all of an items.
            /// </summary>
            public int ResultsLimit { get; private set; }

            /// <summary>
            /// Define the properties to display for each item in search results list.
            /// </summary>
            public List<string> DisplayFields { get; private set; }

            #endregion

            /// <summary>
            /// Load settings.
            /// </summary>
            /// 
            /// <param name="action_settings">
            /// Settings defined by this class.
            /// </param>
            public void Load(ISettings action_settings)
            {
                // Note: No need to check any of these are null, it will return empty setting object if the collection does not have them.

                DisplayFields = action_settings[DISPLAY_FIELDS].Value?.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(field => field.Trim()).ToList();
                // A value of 0 means no limit; see the check in SearchNodesAsync.
                ResultsLimit = action_settings[RESULTS_LIMIT].ValueAsInt32(0);
            }

            /// <summary>
            /// Register settings for search actions.
            /// </summary>
            /// 
            /// <param name="context">
            /// Used for logging.
            /// </param>
            /// 
            /// <param name="search_settings">
            /// Collection to add setting definitions.
            /// </param>
            public static bool SettingDefinitions(IContext context, ISettings search_settings)
            {
                search_settings.AddTextSetting(DISPLAY_FIELDS, "Display Fields", "Display these fields as search results columns.");
                // The default "0" matches the fallback in Load and the "unlimited" meaning in
                // SearchNodesAsync. Integer validation keeps the stored text parseable as a whole
                // number.
                search_settings.AddTextSetting(RESULTS_LIMIT, "Results Limit", "Specify the maximum number of results that search can return. Leave set to 0 for unlimited.", TextBoxValidations.Integer, "0");

                return true;
            }
        }

        /// <summary>
        /// Reference ot the connector.
        /// Must be supplied to derived classes in their constructor.
        /// </summary>
        public Connector Connector { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchProviderBase{TSearchParams, TSearchResult}"/> class.
        /// </summary>
        /// 
        /// <param name="connector">
        /// Connector instance.
        /// </param>
        public SearchProviderBase(Connector connector)
        {
            // Derived providers depend on this for CreateClient, so a null connector is rejected
            // at construction rather than at search time.
            Connector = connector ?? throw new ArgumentNullException(nameof(connector));
        }

        /// <summary>
        /// Register settings for the search action.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="setting_definitions">
        /// Collection to add setting definitions.
        /// </param>
        /// 
        /// <returns></returns>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions) => Settings.SettingDefinitions(context, setting_definitions);

        /// <summary>
        /// Search action to be executed.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="connection_settings">
        /// Settings specified in the connector setting configuration.
        /// </param>
        /// 
        /// <param name="client_authorisation">
        /// Handles authorising user and provides access tokens.
        /// </param>
        /// 
        /// <param name="search_settings">
        /// Query settings.
        /// </param>
        /// 
        /// <param name="search_query">
        /// Search query to execute. For example, item names and values to filter on.
        /// </param>
        /// 
        /// <param name="parent_id">
        /// ID of the parent node to search.
        /// </param>
        /// 
        /// <param name="cancellation_token">
        /// May be signalled if search is cancelled.
        /// </param>
        /// 
        /// <returns>
        /// Task yielding collection of search results.
        /// </returns>
        public async Task<SearchNodesResult> SearchNodesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings search_settings, SearchQuery search_query, string parent_id, System.Threading.CancellationToken cancellation_token)
        {
            // Declared outside the try so the finally block can see it. It stays null until
            // CreateClient assigns a client.
            FinancialsClient client = null;

            try
            {
                // CreateClient catches its own exceptions, including an invalid Service URL, and
                // reports them through the returned status. On failure it leaves client null, so
                // no exception reaches here from that step.
                var create_client_result = Connector.CreateClient(context, connection_settings, client_authorisation, out client);
                if (create_client_result.Status != StatusCodes.Success)
                {
                    return new SearchNodesResult(create_client_result.Status, create_client_result.Errors);
                }

                // Search settings are read on every call, so a changed setting applies to the next
                // search without rebuilding the provider.
                var settings = new Settings();
                settings.Load(search_settings);

                // Runs before the search try block, so a failure while building parameters is
                // reported by the outer catch.
                var search_params = LoadSearchParams(search_query);

                var search_results = default(List<TSearchResult>);

                // Failures from the search itself are logged and returned as OperationFailed with
                // the exception message. Errors from loading settings or parameters, or from
                // building nodes, fall through to the outer catch, which returns the same status.
                try
                {
                    search_results = await ExecuteSearchAsync(context, client, search_params).ConfigureAwait(false);

                    context.LogDebugMessage(LogLevel.Debug, $"{search_results.Count} results found");
                }
                catch (Exception ex)
                {
                    context.LogException(LogLevel.Error, ex, false);
                    return new SearchNodesResult(StatusCodes.OperationFailed, ex.Message);
                }

                // An empty result returns Success with no display fields, so MakeSearchNodes and
                // MakeSearchNodeProperties are never called with an empty list.
                if (search_results.Count == 0)
                {
                    context.LogDebugMessage(LogLevel.Debug, "No items to return");
                    return new SearchNodesResult(StatusCodes.Success, Enumerable.Empty<ISearchNode>());
                }

                var items = MakeSearchNodes(search_results);
                // DisplayFields is null when the setting is blank, because Load uses ?. on the
                // value. Implementations of MakeSearchNodeProperties must therefore accept null.
                var display_fields = MakeSearchNodeProperties(settings.DisplayFields);

                // Only a positive limit trims the results; 0 (the default) or a negative value
                // returns everything. For example, 50 results with a limit of 20 returns the first
                // 20.
                if (settings.ResultsLimit > 0)
                {
                    // Take would already stop at the end of a shorter list; the Min keeps the
                    // logged count accurate. For example, 5 results with a limit of 20 logs 5, not
                    // 20.
                    var count = Math.Min(search_results.Count, settings.ResultsLimit);

                    context.LogDebugMessage(LogLevel.Debug, $"Returning {count} items");

                    // Take is lazy, so only the first count items are pulled from the
                    // MakeSearchNodes sequence.
                    return new SearchNodesResult(StatusCodes.Success, display_fields, items.Take(count));
                }

                context.LogDebugMessage(LogLevel.Debug, "Returning all items");

                return new SearchNodesResult(StatusCodes.Success, display_fields, items);
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex, false);
                return new SearchNodesResult(StatusCodes.OperationFailed, ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early returns and both catch blocks.
                // Client is null if CreateClient failed or was never reached, so nothing is
                // disposed in that case.
                client?.Dispose();
            }
        }

        /// <summary>
        /// Derived classes must implement this to convert the given search query into the appropriate search parameters.
        /// </summary>
        /// 
        /// <param name="search_query">
        /// Search params.
        /// </param>
        /// 
        /// <returns></returns>
        protected abstract TSearchParams LoadSearchParams(SearchQuery search_query);

        /// <summary>
        /// Derived classes must implement this to execute search.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="client">
        /// The API client.
        /// </param>
        /// 
        /// <param name="search_params">
        /// Search params defined by a user.
        /// </param>
        /// 
        /// <returns>
        /// Task yielding search results.
        /// </returns>
        protected abstract Task<List<TSearchResult>> ExecuteSearchAsync(IContext context, FinancialsClient client, TSearchParams search_params);

        /// <summary>
        /// Derived classes must implement this to convert search results into search nodes.
        /// </summary>
        /// 
        /// <param name="selected_items">
        /// Search results to be converted.
        /// </param>
        /// 
        /// <returns>
        /// Collection of new search nodes.
        /// </returns>
        protected abstract IEnumerable<ISearchNode> MakeSearchNodes(IEnumerable<TSearchResult> selected_items);

        /// <summary>
        /// Derived classes must implement this to convert display fields.
        /// </summary>
        /// 
        /// <param name="display_fields">
        /// Display fields setting value.
        /// </param>
        /// 
        /// <returns>
        /// Collection of node property instances.
        /// </returns>
        protected abstract IEnumerable<NodeProperty> MakeSearchNodeProperties(IEnumerable<string> display_fields);

        /// <summary>
        /// Describe a search node as a search type, and each of its properties as a search field.
        /// </summary>
        protected static SearchType MakeSearchType(string node_name, params string[] property_names)
        {
            // The node name serves as both the first and second constructor argument.
            var search_type = new SearchType(node_name, node_name);

            foreach (var property_name in property_names)
            {
                // Every field gets the same single operator, Contains, so each property can only
                // be filtered by substring.
                search_type.Fields.Add(new SearchField(property_name, property_name, new[] { FilterOperators.Contains }, ""));
            }

            return search_type;
        }
    }
}
