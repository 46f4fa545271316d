/*
 * Implements a supplier search action. GetSearchTypesAsync advertises the node names and property
 * names a query may use. LoadSearchParams turns a query built from those nodes into a
 * SupplierSearchParams, and ExecuteSearchAsync passes it to the client's supplier list search and
 * returns only its data set. MakeSearchNodes turns each ChartAccountDetails result into a flat
 * node with a fixed set of properties. MakeSearchNodeProperties maps display field labels to
 * ChartAccountDetails property names. The strings advertised here must match the case labels in
 * LoadSearchParams, or that criterion is silently ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions.Search;
using PriraTor.Connectors.Sdk.Shared;
using PriraTor.Connectors.VelviNix.Financials.Library;


namespace PriraTor.Connectors.VelviNix.Financials.Service.Actions
{
    /// <summary>
    /// Search provider for suppliers.
    /// </summary>
    [ActionDescriptor(nameof(SearchSuppliers), "Search Suppliers", Description = "Search for a supplier.")]
    internal class SearchSuppliers : SearchProviderBase<SupplierSearchParams, ChartAccountDetails>, ISearch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchSuppliers"/> class.
        /// </summary>
        /// 
        /// <param name="connector"></param>
        public SearchSuppliers(Connector connector)
            : base(connector)
        {
        }

        /// <summary>
        /// Describe the search nodes, and their properties, that <see cref="LoadSearchParams"/> reads.
        /// </summary>
        public Task<GetSearchTypesResult> GetSearchTypesAsync(IContext context,
                                                              ISettings connection_settings,
                                                              Sdk.Service.Authorisation.ClientAuthorisation client_authorisation,
                                                              ISettings search_settings,
                                                              System.Threading.CancellationToken cancellation_token)
        {
            // Each search type pairs a node name with its property names. Most nodes expose a
            // single "Name" property that carries the search value, and "Legal Information"
            // carries five. Renaming any string here without changing the matching case label in
            // LoadSearchParams makes that criterion do nothing.
            return Task.FromResult(new GetSearchTypesResult(StatusCodes.OK, new[]
            {
                MakeSearchType("SupplierNumber", "Name"),
                MakeSearchType("Account", "Name"),
                MakeSearchType("Type", "Name"),
                MakeSearchType("Legal Information", "ABN", "ACN", "Vendor Defined 1", "Vendor Defined 2", "Vendor Defined 3"),
                MakeSearchType("Bank Account Number", "Name"),
                MakeSearchType("Branch Number", "Name"),
                MakeSearchType("Budgeting Controls", "Name"),
                MakeSearchType("Banking Payment Details", "Name"),
                MakeSearchType("Status", "Name"),
                MakeSearchType("Trading Account", "Name")
            }));
        }

        /// <summary>
        /// Convert search query nodes and properties into query parameters.
        /// </summary>
        /// 
        /// <param name="search_query">
        /// Search query.
        /// </param>
        /// 
        /// <returns></returns>
        protected override SupplierSearchParams LoadSearchParams(SearchQuery search_query)
        {
            // Any criterion that no node supplies keeps its default value in SupplierSearchParams.
            var params_ = new SupplierSearchParams();

            // Each case assigns directly, so if the same node name appears twice, the later node's
            // value wins.
            foreach (var node in search_query.SearchNodes)
            {
                // A node with no properties carries no criterion, so it is skipped before any
                // property lookup.
                if (node.Properties.Count == 0)
                {
                    continue;
                }

                // Node names are matched exactly and case-sensitively, and unknown names fall
                // through without effect. The mapping is not one to one by name: "Account" sets
                // ChartName, "Type" sets ChartType, and "Trading Account" sets SupplierName.
                switch (node.Name)
                {
                    case "SupplierNumber":
                        params_.SupplierNumber = node.Properties.FirstOrDefault(p => p.Name == "Name").Value;
                        break;
                    case "Account":
                        params_.ChartName = node.Properties.FirstOrDefault(p => p.Name == "Name").Value;
                        break;
                    case "Type":
                        params_.ChartType = node.Properties.FirstOrDefault(p => p.Name == "Name").Value;
                        break;
                    case "Legal Information":
                        // Each property in this node maps to its own field, and property names not
                        // listed are ignored. A repeated property name keeps its last value.
                        foreach (var property in node.Properties)
                        {
                            switch (property.Name)
                            {
                                case "ABN": params_.ABN = property.Value; break;
                                case "ACN": params_.ACN = property.Value; break;
                                case "Vendor Defined 1": params_.ChartOfAccountVendorDefined1 = property.Value; break;
                                case "Vendor Defined 2": params_.ChartOfAccountVendorDefined2 = property.Value; break;
                                case "Vendor Defined 3": params_.ChartOfAccountVendorDefined3 = property.Value; break;
                            }
                        }
                        break;
                    case "Bank Account Number":
                        params_.BankAccountNumber = node.Properties.FirstOrDefault(p => p.Name == "Name").Value;
                        break;
                    case "Branch Number":
                        params_.BranchNumber = node.Properties.FirstOrDefault(p => p.Name == "Name").Value;
                        break;
                    case "Budgeting Controls":
                        // Unlike the string criteria, this value and the one for "Banking Payment
                        // Details" are converted with TryAsBoolean before they are stored.
                        params_.IsBudgetControlled = node.Properties.FirstOrDefault(p => p.Name == "Name").Value.TryAsBoolean();
                        break;
                    case "Banking Payment Details":
                        params_.UseCreditorBankAccountForPayment = node.Properties.FirstOrDefault(p => p.Name == "Name").Value.TryAsBoolean();
                        break;
                    case "Status":
                        params_.Status = node.Properties.FirstOrDefault(p => p.Name == "Name").Value;
                        break;
                    case "Trading Account":
                        params_.SupplierName = node.Properties.FirstOrDefault(p => p.Name == "Name").Value;
                        break;
                }
            }

            // An empty query, or one whose nodes all lack properties or match no case, yields a
            // params object with only default values.
            return params_;
        }

        /// <summary>
        /// Build array query string and execute the search.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="client">
        /// Http client for the Financails REST API.
        /// </param>
        /// 
        /// <param name="search_params">
        /// Chart search parameters.
        /// </param>
        /// 
        /// <returns>
        /// Collection of chart details.
        /// </returns>
        protected override async Task<List<ChartAccountDetails>> ExecuteSearchAsync(IContext context, FinancialsClient client, SupplierSearchParams search_params)
        {
            // ConfigureAwait(false) means the continuation does not resume on the captured
            // context. Only DataSet is returned, and other result data such as TotalRecordCount is
            // dropped here.
            var result = await client.SearchSupplierListAsync(search_params).ConfigureAwait(false);
            return result.DataSet;
        }

        /// <summary>
        /// Convert <paramref name="search_results"/> into collection of <see cref="ISearchNode"/>.
        /// </summary>
        /// 
        /// <param name="search_results">
        /// Search results to convert.
        /// </param>
        /// 
        /// <returns>
        /// Search nodes with create properties.
        /// </returns>
        protected override IEnumerable<ISearchNode> MakeSearchNodes(IEnumerable<ChartAccountDetails> search_results)
        {
            // Each result becomes one node with no child nodes, so the output is a flat list. Both
            // Id and the "Supplier Number" property come from ChartAccountCode.
            foreach (var chart in search_results)
            {
                var search_node = new SearchNode
                {
                    Id = chart.ChartAccountCode,
                    Name = chart.Name,
                    DateCreated = chart.CreatedDate,
                    SearchNodes = Enumerable.Empty<SearchNode>(),
                    Properties = new List<NodeProperty>
                    {
                        new NodeProperty("Supplier Number", chart.ChartAccountCode),
                        new NodeProperty("Name", chart.Name),
                        new NodeProperty("ABN", chart.ABN),
                        new NodeProperty("ACN", chart.ACN),
                        new NodeProperty("Trading Name", chart.TradingName),
                        new NodeProperty("Location", chart.LocationCode),
                        new NodeProperty("Title/Branch", chart.Title),
                        new NodeProperty("First Name", chart.FirstName),
                        new NodeProperty("Last Name", chart.LastName),
                        new NodeProperty("Contact", chart.ContactName),
                        new NodeProperty("Contact Position", chart.ContactPosition),
                        new NodeProperty("Contact Phone", chart.ContactPhone),
                        new NodeProperty("Status", chart.Status),
                    }
                };

                // Because this is an iterator, nodes are built only as the caller enumerates, and
                // each new enumeration walks search_results again.
                yield return search_node;
            }
        }

        /// <summary>
        /// Get search node properties from display fields.
        /// </summary>
        /// 
        /// <param name="display_fields">
        /// Display fields.
        /// </param>
        /// 
        /// <returns>
        /// Search node properties.
        /// </returns>
        protected override IEnumerable<NodeProperty> MakeSearchNodeProperties(IEnumerable<string> display_fields)
        {
            // A null or empty selection falls back to four default labels. Count() enumerates
            // display_fields, and the foreach below enumerates it a second time.
            if (display_fields == null || display_fields.Count() == 0)
            {
                display_fields = new List<string>
                {
                    "Supplier Number",
                    "Name",
                    "ABN",
                    "Status"
                };
            }

            foreach (var display_field in display_fields)
            {
                var field = default(string);

                // Labels are trimmed and lower-cased with the current culture before matching, so
                // " ABN " and "abn" both map to ABN.
                switch (display_field.Trim().ToLower())
                {
                    case "supplier number": field = nameof(ChartAccountDetails.ChartAccountCode); break;
                    case "abn": field = nameof(ChartAccountDetails.ABN); break;
                    case "acn": field = nameof(ChartAccountDetails.ACN); break;
                    case "trading name": field = nameof(ChartAccountDetails.TradingName); break;
                    // The "name" label maps to FullNameWithLocation, while MakeSearchNodes fills
                    // its "Name" property from chart.Name.
                    case "name": field = nameof(ChartAccountDetails.FullNameWithLocation); break;
                    case "location": field = nameof(ChartAccountDetails.LocationCode); break;
                    // "title/branch" falls through to "title", so both labels map to Title.
                    case "title/branch":
                    case "title": field = nameof(ChartAccountDetails.Title); break;
                    case "first name": field = nameof(ChartAccountDetails.FirstName); break;
                    case "last name": field = nameof(ChartAccountDetails.LastName); break;
                    case "contact": field = nameof(ChartAccountDetails.ContactName); break;
                    case "contact position": field = nameof(ChartAccountDetails.ContactPosition); break;
                    case "contact phone": field = nameof(ChartAccountDetails.ContactPhone); break;
                    case "status": field = nameof(ChartAccountDetails.Status); break;
                    // An unrecognised label produces no property, so the output can be shorter
                    // than the input list.
                    default: continue;
                }

                // The property keeps the caller's original, untrimmed label as its name and uses
                // the ChartAccountDetails property name as its value. For example, " Contact "
                // yields a NodeProperty named " Contact " with the value "ContactName".
                yield return new NodeProperty(display_field, field);
            }
        }
    }
}
