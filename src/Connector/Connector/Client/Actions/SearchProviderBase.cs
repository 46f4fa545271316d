/*
 * Runs a configurable search for one field and writes the chosen records back as formatted display
 * and hidden values. Subclasses supply the search parameters, the search itself and the search
 * window for one result type. This base adds the shared settings and decides, from the search
 * results, whether to return items directly or open the window. GetFieldValues and
 * ShowBrowseDialog both go through PerformLookupOrBrowse. SettingDefinitions must run first,
 * because it registers the settings that method reads and attaches the browse handler that fills
 * them from the property names of TSearchResult.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.VelviNix.Financials.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace PriraTor.Connectors.VelviNix.Financials.Client.Actions
{
    /// <summary>
    /// TSearchParams is built from settings and passed unchanged to both ExecuteSearchAsync and
    /// ShowSearchWindow. TSearchResult's public properties supply the column and placeholder names.
    /// </summary>
    internal abstract class SearchProviderBase<TSearchParams, TSearchResult>
        : IKfiBrowse, IActionProvider
    {
        /// <summary>
        /// Each Description text is what the matching list setting offers and uses as its default,
        /// so changing a description changes the values that list accepts.
        /// </summary>
        private enum AutoSearchResultTypes
        {
            [Description("First Item")]
            FirstItem,
            [Description("All Items")]
            AllItems,
        }

        private enum AutoSearchFallbackActions
        {
            [Description("Ignore")]
            Ignore,
            [Description("Show Available Items")]
            ShowAvailableItems,
        }

        private enum ExistingValueActions
        {
            [Description("Keep Existing")]
            KeepExisting,
            [Description("Replace Existing")]
            ReplaceExisting,
            [Description("Show Available Items")]
            ShowAvailableItems,
        }

        /// <summary>
        /// These ids key both the definitions added in SettingDefinitions and the lookups in
        /// PerformLookupOrBrowse, so a rename must stay consistent across both.
        /// </summary>
        private const string AUTO_SEARCH = "AutoSearch";
        private const string QUERY_RESULT_TYPE = "QueryResultType";
        private const string QUERY_FALLBACK_ACTION = "QueryFallbackAction";
        private const string EXISTING_VALUE_ACTION = "ExistingValueAction";

        private const string DISPLAY_AS_LIST = "DisplayAsList";
        private const string DISPLAY_FIELDS = "DisplayFields";
        private const string DISPLAY_VALUE_FORMAT = "DisplayValueFormat";
        private const string HIDDEN_VALUE_FORMAT = "HiddenValueFormat";

        /// <summary>
        /// The setting object itself, not its text, is handed to ShowSearchWindow.
        /// </summary>
        private const string FORM_POSITION = "FormPosition";

        public Connector Connector { get; }

        public SearchProviderBase(Connector connector)
        {
            this.Connector = connector ?? throw new ArgumentNullException(nameof(connector));
        }

        protected abstract void AddSettingsDefinitions(ISettings setting_definitions);
        protected abstract string DefaultDisplayValueFormat { get; }
        /// <summary>
        /// Called with the field settings during lookup and with the validation settings in
        /// ValidateSearch, so it must work from either settings set.
        /// </summary>
        protected abstract TSearchParams GetSearchParamsFromSettings(IContext context, ISettings validation_settings);
        protected abstract Task<List<TSearchResult>> ExecuteSearchAsync(IContext context, FinancialsClient client, TSearchParams search_params);
        /// <summary>
        /// The caller reads selected_item only when the result is Success. initial_search_results
        /// is null when no auto search ran.
        /// </summary>
        protected abstract ActionResult ShowSearchWindow(IContext context, FinancialsClient client, ISetting form_position,
            IEnumerable<string> display_fields, TSearchParams search_params, List<TSearchResult> initial_search_results, out TSearchResult selected_item);

        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings,
            ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            // Reports hidden data whenever Output Value Format is non-empty. This matches
            // ReplaceValuesWithSelectedItems, which fills hidden_values only in that case.
            returns_hidden_data = !string.IsNullOrEmpty(kfi_field_settings[HIDDEN_VALUE_FORMAT].Value);
            return ActionResult.Success;
        }

        public ActionResult GetFieldValues(IContext context, ISettings connection_settings,
            ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            // Shares its whole path with ShowBrowseDialog, so an automatic fill and an explicit
            // browse behave the same.
            return PerformLookupOrBrowse(context, connection_settings, kfi_field_settings, display_values, hidden_values);
        }

        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings,
            ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            // A checked Display As List makes the field a drop-down. That same flag also lets the
            // AllItems choice return every result without the window.
            field_type = kfi_field_settings[DISPLAY_AS_LIST].Checked ? KfiFieldTypes.ComboBox : KfiFieldTypes.Text;
            return ActionResult.Success;
        }

        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            // Subclass settings are added before the shared ones.
            AddSettingsDefinitions(setting_definitions);

            // These three sequences hold the Description texts that become the choices of each
            // list setting.
            var query_result_types =
                Enum.GetValues(typeof(AutoSearchResultTypes))
                .Cast<AutoSearchResultTypes>()
                .Select(i => i.GetDescription<AutoSearchResultTypes>());

            var query_fallback_actions =
                Enum.GetValues(typeof(AutoSearchFallbackActions))
                .Cast<AutoSearchFallbackActions>()
                .Select(i => i.GetDescription<AutoSearchFallbackActions>());

            var existing_value_action =
                Enum.GetValues(typeof(ExistingValueActions))
                .Cast<ExistingValueActions>()
                .Select(i => i.GetDescription<ExistingValueActions>());

            // Auto search starts checked, so new fields search without opening the window unless
            // the results call for it.
            setting_definitions.AddCheckBoxSetting(AUTO_SEARCH, "Auto Search",
                "Automatically search for result.",
                "true", "false", true, "", "");

            setting_definitions.AddListSetting(QUERY_RESULT_TYPE, "Query Result Type",
                "Select return type for auto search results",
                ConnectorEditModes.IsStatic, AutoSearchResultTypes.FirstItem.GetDescription(),
                query_result_types, "", "");

            setting_definitions.AddListSetting(QUERY_FALLBACK_ACTION, "Query Fallback Action",
                "Select fallback action to use when auto search has no results",
                ConnectorEditModes.IsStatic, AutoSearchFallbackActions.Ignore.GetDescription(),
                query_fallback_actions, "", "");

            setting_definitions.AddListSetting(EXISTING_VALUE_ACTION, "Existing Value Action",
                "Select action to use when field already has a value",
                ConnectorEditModes.IsStatic, ExistingValueActions.KeepExisting.GetDescription(),
                existing_value_action, "", "");

            setting_definitions.AddCheckBoxSetting(DISPLAY_AS_LIST, "Display As List",
                "Display search results in a drop down list, or leave unchecked to display in search form (default)",
                "true", "false", false, "", "");

            setting_definitions.AddBrowseSetting(DISPLAY_FIELDS, "Display Fields",
                "Display these fields as search results columns.",
                ConnectorBrowseButtons.Default, ConnectorEditModes.Default, "", "", "");

            setting_definitions.AddBrowseSetting(DISPLAY_VALUE_FORMAT, "Display Value Format",
                "The format to use for the display value returned from the selected item (ie. \"{Description}\")",
                ConnectorBrowseButtons.Default, ConnectorEditModes.Default, DefaultDisplayValueFormat, "", "");

            setting_definitions.AddBrowseSetting(HIDDEN_VALUE_FORMAT, "Output Value Format",
                "The format to use for the output value returned from the selected item (ie. \"{BusinessRegisterNumber}\")",
                ConnectorBrowseButtons.Default, ConnectorEditModes.Default, "", "", "");

            setting_definitions.AddTextSetting(FORM_POSITION, "Search Form Position", "",
                ConnectorTextBoxValidations.None, "", "", "");
            // Stays out of the editor but is still stored in the field settings.
            setting_definitions[FORM_POSITION].Visible = false;

            // Each call adds another handler to the same definitions' event.
            setting_definitions.SettingBrowsing += OnSettingBrowsing;

            return true;
        }

        /// <summary>
        /// Fills a setting value from the result type's property names when its browse button is
        /// used. Setting ids not handled here are left unchanged.
        /// </summary>
        private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                switch (e.CurrentSetting.Id)
                {
                    case DISPLAY_FIELDS:
                        {
                            e.Context.LogDebugMessage(LogLevel.Verbose, "Getting object properties for display fields list");

                            // Reflection lists the public properties of TSearchResult, so the
                            // choices follow whatever result type the subclass uses.
                            List<string> property_list = typeof(TSearchResult).GetProperties()
                                .Select(property => property.Name).ToList();

                            // On success the chosen names replace the value, joined by commas, for
                            // example "Name,Code". PerformLookupOrBrowse splits on the same comma.
                            if (e.Context.FormTools.ShowChooseFromListForm("Supplier Fields", "", property_list,
                                null, true, out var new_columns, null, e.Context.OwnerWindow) == ActionResult.Success)
                                e.NewValue = string.Join(",", new_columns);
                            break;
                        }
                    case DISPLAY_VALUE_FORMAT:
                    case HIDDEN_VALUE_FORMAT:
                        {
                            e.Context.LogDebugMessage(LogLevel.Verbose, "Getting object properties for placeholder names list");
                            List<string> property_list = typeof(TSearchResult).GetProperties()
                                .Select(property => property.Name).ToList();

                            if (e.Context.FormTools.ShowChooseFromListForm("Supplier Fields", "", property_list,
                                null, true, out var selected_placeholders, null, e.Context.OwnerWindow) == ActionResult.Success)
                            {
                                // Each chosen name is wrapped in braces as a placeholder. The
                                // placeholders are appended after a space, so an existing "{Name}"
                                // plus a chosen Code becomes "{Name} {Code}".
                                List<string> bracketed_placeholders = selected_placeholders.Select(property_name => "{" + property_name + "}").ToList();
                                e.NewValue += (string.IsNullOrEmpty(e.NewValue) ? "" : " ") + string.Join(" ", bracketed_placeholders);
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, shown to the user, and the browse is cancelled, so the
                // setting keeps its old value.
                e.Context.LogException(LogLevel.Error, ex, false);
                e.Context.LogUserErrorMessage(ex.Message);
                e.Cancel = true;
            }
        }

        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings,
            ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            return PerformLookupOrBrowse(context, connection_settings, kfi_field_settings, display_values, hidden_values);
        }

        /// <summary>
        /// Control flow: keep an existing value if asked, run an auto search when enabled, and
        /// return directly for zero, one, first or all results. Otherwise it opens the search
        /// window. Every exception ends as Error with a user message.
        /// </summary>
        private ActionResult PerformLookupOrBrowse(IContext context, ISettings connection_settings,
            ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            try
            {
                var auto_search = kfi_field_settings[AUTO_SEARCH].Checked;
                var query_result_type = kfi_field_settings[QUERY_RESULT_TYPE].Value.GetValue<AutoSearchResultTypes>();
                var query_fallback_action = kfi_field_settings[QUERY_FALLBACK_ACTION].Value.GetValue<AutoSearchFallbackActions>();
                var existing_value_action = kfi_field_settings[EXISTING_VALUE_ACTION].Value.GetValue<ExistingValueActions>();
                var columns_as_list = kfi_field_settings[DISPLAY_AS_LIST].Checked;
                var display_value_format = kfi_field_settings[DISPLAY_VALUE_FORMAT].Value;
                var hidden_value_format = kfi_field_settings[HIDDEN_VALUE_FORMAT].Value;
                // column_names is null when Display Fields has no value, and empty entries from
                // stray commas are dropped.
                var column_names = kfi_field_settings[DISPLAY_FIELDS].Value?.Split(new[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries);
                var form_position = kfi_field_settings[FORM_POSITION];

                // Only the first display value decides whether the field already holds a value.
                var has_existing_value = display_values.Any() && !string.IsNullOrEmpty(display_values[0]);

                // KeepExisting returns before any client is created, and both lists are left
                // untouched.
                if (has_existing_value && existing_value_action == ExistingValueActions.KeepExisting)
                    return ActionResult.Success;

                // A failed client creation ends the call as Error.
                if (!this.Connector.CreateClient(context, connection_settings, out FinancialsClient client))
                    return ActionResult.Error;

                // The client is disposed on every exit from this block, including the early
                // returns.
                using (client)
                {
                    var search_params = GetSearchParamsFromSettings(context, kfi_field_settings);

                    List<TSearchResult> initial_search_results = null;

                    if (auto_search)
                    {
                        // With an existing value and ShowAvailableItems, the search is skipped and
                        // the window opens with null initial results.
                        if (!has_existing_value || existing_value_action != ExistingValueActions.ShowAvailableItems)
                        {
                            try
                            {
                                // Blocks the calling thread until the search finishes. A search
                                // error returns Error and never reaches the window.
                                initial_search_results = ExecuteSearchAsync(context, client, search_params).GetAwaiter().GetResult();
                                context.LogDebugMessage(LogLevel.Verbose, $"{initial_search_results.Count} results found");
                            }
                            catch (Exception ex)
                            {
                                context.LogException(LogLevel.Error, ex, false);
                                context.LogUserErrorMessage(ex.Message);
                                return ActionResult.Error;
                            }

                            // No results
                            if (initial_search_results.Count == 0)
                            {
                                // Ignore clears both lists, blanking the field. ShowAvailableItems
                                // instead falls through to the window with an empty result list.
                                if (query_fallback_action == AutoSearchFallbackActions.Ignore)
                                {
                                    context.LogDebugMessage(LogLevel.Verbose, "No items to return");
                                    ReplaceValuesWithSelectedItems(Enumerable.Empty<TSearchResult>(), display_value_format, hidden_value_format, display_values, hidden_values);
                                    return ActionResult.Success;
                                }
                            }
                            // Single result, return without showing search window
                            else if (initial_search_results.Count == 1)
                            {
                                context.LogDebugMessage(LogLevel.Verbose, "Returning only item");
                                ReplaceValuesWithSelectedItems(initial_search_results, display_value_format, hidden_value_format, display_values, hidden_values);
                                return ActionResult.Success;
                            }
                            else if (query_result_type == AutoSearchResultTypes.FirstItem)
                            {
                                // FirstItem with two or more results keeps only the first in the
                                // search's order. For example, with three results only the first
                                // is formatted.
                                context.LogDebugMessage(LogLevel.Verbose, "Returning first item");
                                ReplaceValuesWithSelectedItems(initial_search_results.Take(1), display_value_format, hidden_value_format, display_values, hidden_values);
                                return ActionResult.Success;
                            }
                            else if (query_result_type == AutoSearchResultTypes.AllItems && columns_as_list)
                            {
                                // AllItems returns every result only when Display As List is
                                // checked. For example, three results without the list setting
                                // fall through and the window shows all three.
                                context.LogDebugMessage(LogLevel.Verbose, "Returning all items");
                                ReplaceValuesWithSelectedItems(initial_search_results, display_value_format, hidden_value_format, display_values, hidden_values);
                                return ActionResult.Success;
                            }
                        }
                    }

                    // Cannot display form from Routing Rule or service
                    if (context.RoutingMode || context.RunningAsService)
                    {
                        // Every path that reaches here needs the window, including when auto
                        // search is off, so routing and service runs end as Error.
                        context.LogDebugMessage(LogLevel.Warning, "Cannot display search window in Routing mode");
                        context.LogUserErrorMessage("Cannot display search window in Routing mode.");
                        return ActionResult.Error;
                    }

                    // The subclass owns the window and the selection. initial_search_results is
                    // null when no search ran, or the list found above.
                    var result = ShowSearchWindow(context, client, form_position, column_names,
                        search_params, initial_search_results, out var selected_item);

                    if (result == ActionResult.Success)
                    {
                        context.LogDebugMessage(LogLevel.Verbose, "Returning user selection");
                        // Only a successful choice rewrites the lists. Any other result is
                        // returned with display_values and hidden_values unchanged.
                        ReplaceValuesWithSelectedItems(new[] { selected_item }, display_value_format, hidden_value_format, display_values, hidden_values);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Catches failures from reading settings, creating search parameters or the
                // window, and reports them as Error.
                context.LogException(LogLevel.Error, ex, false);
                context.LogUserErrorMessage(ex.Message);
                return ActionResult.Error;
            }
        }

        /// <summary>
        /// Validation settings: the search settings alone.
        /// </summary>
        protected bool ValidationSettingDefinitions(ISettings setting_definitions)
        {
            // The validation settings hold only the subclass search settings, without the shared
            // lookup settings.
            AddSettingsDefinitions(setting_definitions);
            return true;
        }

        /// <summary>
        /// Validate by searching with the validation settings: passes when at least one record matches.
        /// </summary>
        protected ActionResult ValidateSearch(IContext context, ISettings connection_settings,
            ISettings validation_settings, string not_found_message)
        {
            // Builds its own client from the connection settings and disposes it after the search.
            if (!this.Connector.CreateClient(context, connection_settings, out FinancialsClient client))
                return ActionResult.Error;

            using (client)
            {
                try
                {
                    var search_results = ExecuteSearchAsync(context, client, GetSearchParamsFromSettings(context, validation_settings)).GetAwaiter().GetResult();
                    context.LogDebugMessage(LogLevel.Verbose, $"{search_results.Count} results found");

                    // One match is enough to pass. Zero matches show not_found_message and return
                    // Failed, which is kept apart from Error for exceptions.
                    if (search_results.Count > 0)
                        return ActionResult.Success;

                    context.LogUserErrorMessage(not_found_message);
                    return ActionResult.Failed;
                }
                catch (Exception ex)
                {
                    context.LogException(LogLevel.Error, ex, false);
                    context.LogUserErrorMessage(ex.Message);
                    return ActionResult.Error;
                }
            }
        }

        /// <summary>
        /// Overwrites both lists with formatted values for the given items, so an empty sequence
        /// blanks the field.
        /// </summary>
        private static void ReplaceValuesWithSelectedItems(
            IEnumerable<TSearchResult> selected_items,
            string display_value_format,
            string hidden_value_format,
            List<string> display_values,
            List<string> hidden_values)
        {
            display_values.Clear();
            hidden_values.Clear();

            foreach (var selected_item in selected_items)
            {
                // display_value_format has each placeholder filled from the item by
                // RecordPlaceholderReplacer.
                display_values.Add(RecordPlaceholderReplacer.Replace(display_value_format, selected_item));
                // With no hidden format, hidden_values stays empty even when display values are
                // added, so the two lists can differ in length.
                if (!string.IsNullOrEmpty(hidden_value_format))
                {
                    hidden_values.Add(RecordPlaceholderReplacer.Replace(hidden_value_format, selected_item));
                }
            }
        }
    }
}
