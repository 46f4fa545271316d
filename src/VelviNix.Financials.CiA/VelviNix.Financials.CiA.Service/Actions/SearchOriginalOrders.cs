/*
 * Provides the purchase-order version of the steps that SearchProviderBase.SearchNodesAsync runs
 * in order. It reads the query into OriginalOrderSearchParams, awaits the API order search, turns
 * each OriginalOrderDetails into a result node, and resolves the configured display columns.
 * Unlike the invoice search, it adds a Buyer filter and a Dates node that controls whether
 * requested delivery dates bound the search, with UseDeliveryDate switched on before any node is
 * read. The node and property names in GetSearchTypesAsync are the strings LoadSearchParams
 * switches on, so both must change together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// Search provider for purchase orders.
    /// </summary>
    [ActionDescriptor(nameof(SearchOriginalOrders), "Search Original Orders", Description = "Search for an original order.")]
    internal class SearchOriginalOrders : SearchProviderBase<OriginalOrderSearchParams, OriginalOrderDetails>, ISearch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchOriginalOrders"/> class.
        /// </summary>
        /// 
        /// <param name="connector"></param>
        public SearchOriginalOrders(Connector connector)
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
            // Each row names a node and then its properties, and MakeSearchType offers every
            // property only the Contains operator. The order number is a property called "PIN"
            // under a "Purchase Order" node, and "Order Number" is capitalised here, so
            // LoadSearchParams must use these exact strings.
            return Task.FromResult(new GetSearchTypesResult(StatusCodes.OK, new[]
            {
                MakeSearchType("Purchase Order", "PIN"),
                MakeSearchType("Supplier", "Account", "ABN", "Bank Account Number", "Branch Number"),
                MakeSearchType("Buyer", "Code"),
                MakeSearchType("Description", "Description"),
                MakeSearchType("Details", "Entity Type", "Entity Code", "Employee ID", "Work Category", "Work Group", "Process Category", "Order Number", "Purchase Type", "Header Financial Year", "Line Financial Year", "Transaction Financial Year", "Detail Financial Year"),
                MakeSearchType("Location", "Location Code"),
                MakeSearchType("Cost Center", "Cost Center", "Cost Center Code"),
                MakeSearchType("Project", "Project Code"),
                MakeSearchType("Work Order", "Work Order Code"),
                MakeSearchType("Cost Object 1", "Cost Object 1 Code"),
                MakeSearchType("Cost Object 2", "Cost Object 2 Code"),
                MakeSearchType("Dates", "Use Requested Delivery Date", "From", "To")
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
        protected override OriginalOrderSearchParams LoadSearchParams(SearchQuery search_query)
        {
            // UseDeliveryDate begins true, so it stays on when a query has no Dates node or omits
            // Use Requested Delivery Date. Only that property can turn it off.
            var params_ = new OriginalOrderSearchParams()
            {
                UseDeliveryDate = true
            };

            // Every case assigns rather than merges, so a later node overwrites any field an
            // earlier node set.
            foreach (var node in search_query.SearchNodes)
            {
                // A node without properties has nothing to apply and is skipped.
                if (node.Properties.Count == 0)
                {
                    continue;
                }

                // Unknown node names match no case and leave params_ untouched.
                switch (node.Name)
                {
                    case "Purchase Order":
                        // The order number is read from a property named "PIN", matching the
                        // search type declared above, and other properties on this node are not
                        // read.
                        params_.PurchaseOrderNumber = node.Properties.FirstOrDefault(p => p.Name == "PIN").Value;
                        break;
                    case "Supplier":
                        // Each supplier property maps independently, so any mix of account, ABN,
                        // bank account and branch may be supplied. The bank account goes into
                        // SupplierBankAccount in this class.
                        foreach (var node_property in node.Properties)
                        {
                            switch (node_property.Name)
                            {
                                case "Account":
                                    params_.SupplierNumber = node_property.Value;
                                    break;
                                case "ABN":
                                    params_.SupplierABN = node_property.Value;
                                    break;
                                case "Bank Account Number":
                                    params_.SupplierBankAccount = node_property.Value;
                                    break;
                                case "Branch Number":
                                    params_.SupplierBranchNumber = node_property.Value;
                                    break;
                            }
                        }
                        break;
                    case "Buyer":
                        // The buyer filter goes into BuyerCardCode, the same field each result
                        // shows as "Buyer Code".
                        params_.BuyerCardCode = node.Properties.FirstOrDefault(p => p.Name == "Code").Value;
                        break;
                    case "Description":
                        // The Description node sets the Description filter, while results report
                        // the order text from PurchaseOrderDescription.
                        params_.Description = node.Properties.FirstOrDefault(p => p.Name == "Description").Value;
                        break;
                    case "Details":
                        // Details recognises twelve property names, and a property with any other
                        // name matches no case and is ignored.
                        foreach (var node_property in node.Properties)
                        {
                            switch (node_property.Name)
                            {
                                case "Entity Type":
                                    params_.EntityType = node_property.Value;
                                    break;
                                case "Entity Code":
                                    params_.EntityCode = node_property.Value;
                                    break;
                                case "Employee ID":
                                    params_.EmployeeId = node_property.Value;
                                    break;
                                case "Work Category":
                                    params_.CategoryCode = node_property.Value;
                                    break;
                                case "Work Group":
                                    params_.WorkGroupCode = node_property.Value;
                                    break;
                                case "Process Category":
                                    params_.ProcessCategory = node_property.Value;
                                    break;
                                case "Order Number":
                                    params_.OrderNumber = node_property.Value;
                                    break;
                                case "Purchase Type":
                                    params_.PurchaseType = node_property.Value;
                                    break;
                                case "Header Financial Year":
                                    // Financial years arrive as text and are converted with
                                    // TryAsInt32 before assignment, unlike the other Details
                                    // filters, which are kept as strings.
                                    params_.HeaderFinanicalYear = node_property.Value.TryAsInt32();
                                    break;
                                case "Line Financial Year":
                                    params_.LineFinanicalYear = node_property.Value.TryAsInt32();
                                    break;
                                case "Transaction Financial Year":
                                    params_.TransactionFinanicalYear = node_property.Value.TryAsInt32();
                                    break;
                                case "Detail Financial Year":
                                    params_.DetailFinanicalYear = node_property.Value.TryAsInt32();
                                    break;
                            }
                        }
                        break;
                    case "Location":
                        params_.LocationCode = node.Properties.FirstOrDefault(p => p.Name == "Location Code").Value;
                        break;
                    case "Cost Center":
                        // Cost Center reuses EntityCode, taking whichever of its two accepted
                        // property names comes first. Example: a Details Entity Code of "A1"
                        // followed by a Cost Center of "B2" ends with EntityCode "B2"; reversing
                        // the two nodes leaves "A1".
                        params_.EntityCode = node.Properties.FirstOrDefault(p => p.Name == "Cost Center" || p.Name == "Cost Center Code").Value;
                        break;
                    case "Project":
                        // The remaining cost nodes share fields with Details in the same way:
                        // Project sets CategoryCode, Work Order sets WorkGroupCode, Cost Object 1
                        // sets ProcessCategory and Cost Object 2 sets OrderNumber.
                        params_.CategoryCode = node.Properties.FirstOrDefault(p => p.Name == "Project Code").Value;
                        break;
                    case "Work Order":
                        params_.WorkGroupCode = node.Properties.FirstOrDefault(p => p.Name == "Work Order Code").Value;
                        break;
                    case "Cost Object 1":
                        params_.ProcessCategory = node.Properties.FirstOrDefault(p => p.Name == "Cost Object 1 Code").Value;
                        break;
                    case "Cost Object 2":
                        params_.OrderNumber = node.Properties.FirstOrDefault(p => p.Name == "Cost Object 2 Code").Value;
                        break;
                    // Only the order search has a Dates node. Its three properties are read
                    // independently, so From and To can each be set without the other, and other
                    // property names are skipped.
                    case "Dates":
                        foreach (var node_property in node.Properties)
                        {
                            switch (node_property.Name)
                            {
                                case "Use Requested Delivery Date":
                                    // Whatever TryAsBoolean returns replaces the default of true
                                    // set when params_ was created.
                                    params_.UseDeliveryDate = node_property.Value.TryAsBoolean();
                                    break;
                                case "From":
                                    // From and To fill the First and Last ends of
                                    // RequestedDeliveryDate. Each is parsed through TryAsDateTime
                                    // with DateTimeStyles.AssumeLocal, the .NET style that reads a
                                    // time without an offset as local.
                                    params_.RequestedDeliveryDate.First = node_property.Value.TryAsDateTime(DateTimeStyles.AssumeLocal);
                                    break;
                                case "To":
                                    params_.RequestedDeliveryDate.Last = node_property.Value.TryAsDateTime(DateTimeStyles.AssumeLocal);
                                    break;
                            }
                        }
                        break;
                }
            }

            // The base class hands this object straight to ExecuteSearchAsync.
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
        /// Original order search parameters.
        /// </param>
        /// 
        /// <returns>
        /// Collection of original order details.
        /// </returns>
        protected override Task<List<OriginalOrderDetails>> ExecuteSearchAsync(IContext context, FinancialsClient client, OriginalOrderSearchParams search_params)
        {
            // Delegates to the API client. Failures propagate to SearchNodesAsync, which logs them
            // and returns OperationFailed with the exception message.
            return client.SearchOriginalOrderListAsync(search_params);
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
        protected override IEnumerable<ISearchNode> MakeSearchNodes(IEnumerable<OriginalOrderDetails> search_results)
        {
            // This method yields nodes lazily, one per order. A results limit applied later with
            // Take therefore stops conversion once enough nodes have been produced.
            foreach (var order in search_results)
            {
                // The purchase order number is both node Id and Name, PurchaseDate supplies the
                // creation date, and no child nodes are attached.
                var search_node = new SearchNode
                {
                    Id = order.PurchaseOrderNumber,
                    Name = order.PurchaseOrderNumber,
                    DateCreated = order.PurchaseDate,
                    SearchNodes = Enumerable.Empty<SearchNode>(),
                    Properties = new List<NodeProperty>
                    {
                        new NodeProperty("Supplier Name", order.SupplierName),
                        new NodeProperty("ABN", order.SupplierABN),
                        new NodeProperty("Bank Account Number", order.SupplierBankAccount),
                        new NodeProperty("Entity Type", order.EntityType),
                        new NodeProperty("Entity Code", order.EntityCode),
                        new NodeProperty("Employee ID", order.EmployeeId),
                        new NodeProperty("Work Category", order.CategoryCode),
                        new NodeProperty("Work Group", order.WorkGroupCode),
                        new NodeProperty("Process Category", order.ProcessCategory),
                        new NodeProperty("Order Number", order.OrderNumber),
                        new NodeProperty("Header Financial Year", order.HeaderFinanicalYear),
                        new NodeProperty("Line Financial Year", order.LineFinanicalYear),
                        new NodeProperty("Transaction Financial Year", order.TransactionFinanicalYear),
                        new NodeProperty("Detail Financial Year", order.DetailFinanicalYear),
                        new NodeProperty("Purchase Type", order.PurchaseType),
                        new NodeProperty("PO", order.PurchaseOrderNumber),
                        new NodeProperty("Order Description", order.PurchaseOrderDescription),
                        new NodeProperty("Location", order.LocationCode),
                        new NodeProperty("Buyer Code", order.BuyerCardCode),
                        new NodeProperty("Buyer Card Name", order.BuyerCardName),
                        new NodeProperty("Status", order.Status)
                    }
                };

                // Nodes come out in the order the API returned the orders.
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
            // SearchNodesAsync passes null when DisplayFields has no value, and an empty list when
            // the setting held only commas or blanks. Either way, four default columns are
            // substituted.
            if (display_fields == null || display_fields.Count() == 0)
            {
                // Each default is one of the aliases below: "PO" resolves to PurchaseOrderNumber
                // and "Order Description" resolves to PurchaseOrderDescription.
                display_fields = new List<string>
                {
                    "PO",
                    "Order Description",
                    "Supplier Name",
                    "Status"
                };
            }

            // Example: a DisplayFields setting of "PO, Status, Colour" arrives as three trimmed
            // names and yields two properties, because Colour matches no case.
            foreach (var display_field in display_fields)
            {
                var field = default(string);

                // The switch compares trimmed, lower-cased text, so " Buyer Card Code " and "buyer
                // code" both resolve to BuyerCardCode. Stacked case labels are how aliases are
                // added.
                switch (display_field.Trim().ToLower())
                {
                    case "supplier name": field = nameof(OriginalOrderDetails.SupplierName); break;
                    case "abn": field = nameof(OriginalOrderDetails.SupplierABN); break;
                    case "bank account":
                    case "bank account number": field = nameof(OriginalOrderDetails.SupplierBankAccount); break;
                    case "entity type": field = nameof(OriginalOrderDetails.EntityType); break;
                    case "entity code": field = nameof(OriginalOrderDetails.EntityCode); break;
                    case "employee id": field = nameof(OriginalOrderDetails.EmployeeId); break;
                    case "category code":
                    case "work category":
                    case "work category code": field = nameof(OriginalOrderDetails.CategoryCode); break;
                    case "work group":
                    case "work group code": field = nameof(OriginalOrderDetails.WorkGroupCode); break;
                    case "process category": field = nameof(OriginalOrderDetails.ProcessCategory); break;
                    case "order number": field = nameof(OriginalOrderDetails.OrderNumber); break;
                    case "header financial year": field = nameof(OriginalOrderDetails.HeaderFinanicalYear); break;
                    case "line financial year": field = nameof(OriginalOrderDetails.LineFinanicalYear); break;
                    case "transaction financial year": field = nameof(OriginalOrderDetails.TransactionFinanicalYear); break;
                    case "detail financial year": field = nameof(OriginalOrderDetails.DetailFinanicalYear); break;
                    case "purchase type": field = nameof(OriginalOrderDetails.PurchaseType); break;
                    // Both the short result label "PO" and "purchase order" point at the order
                    // number.
                    case "po":
                    case "purchase order": field = nameof(OriginalOrderDetails.PurchaseOrderNumber); break;
                    case "order description":
                    case "purchase order description": field = nameof(OriginalOrderDetails.PurchaseOrderDescription); break;
                    case "location":
                    case "location code": field = nameof(OriginalOrderDetails.LocationCode); break;
                    case "buyer code":
                    case "buyer card code": field = nameof(OriginalOrderDetails.BuyerCardCode); break;
                    case "buyer card name": field = nameof(OriginalOrderDetails.BuyerCardName); break;
                    case "status": field = nameof(OriginalOrderDetails.Status); break;
                    // Names with no matching case continue to the next display field, so they
                    // produce no column and raise no error.
                    default: continue;
                }

                // The property's name keeps the caller's original spelling and casing, and its
                // value is the OriginalOrderDetails property name chosen by the switch.
                yield return new NodeProperty(display_field, field);
            }
        }
    }
}
