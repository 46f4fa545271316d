/*
 * Turns a caller's search query into OriginalInvoiceSearchParams, runs it against the Financials
 * API, and maps each returned OriginalInvoiceDetails into a result node, supplying the steps that
 * SearchProviderBase expects. GetSearchTypesAsync advertises node and property names, and
 * LoadSearchParams switches on exactly those strings, so the two lists must be edited together.
 * The base SearchNodesAsync fixes the order of calls: it loads params, awaits ExecuteSearchAsync,
 * then calls MakeSearchNodes and MakeSearchNodeProperties, applies the results limit and disposes
 * the client. Display field names from settings are matched to OriginalInvoiceDetails property
 * names regardless of case or surrounding spaces.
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
    /// Search provider for searching supplier purchase invoices.
    /// </summary>
    [ActionDescriptor(nameof(SearchOriginalInvoices), "Search Original Invoices", Description = "Search for an original invoice.")]
    internal class SearchOriginalInvoices : SearchProviderBase<OriginalInvoiceSearchParams, OriginalInvoiceDetails>, ISearch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchOriginalInvoices"/> class.
        /// </summary>
        /// 
        /// <param name="connector"></param>
        public SearchOriginalInvoices(Connector connector)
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
            // Each entry is a node name followed by its property names, and MakeSearchType offers
            // every property only the Contains operator. These strings must match the case labels
            // in LoadSearchParams character for character, for example "Order number" with a
            // lower-case n, or the value the user enters is dropped.
            return Task.FromResult(new GetSearchTypesResult(StatusCodes.OK, new[]
            {
                MakeSearchType("PIN", "PIN"),
                MakeSearchType("Supplier", "Account", "ABN", "Bank Account Number", "Branch Number"),
                MakeSearchType("Description", "Description"),
                MakeSearchType("Status", "Status"),
                MakeSearchType("Supplier Invoice No", "Supplier Invoice No"),
                MakeSearchType("Details", "Entity Type", "Entity Code", "Employee ID", "Work Category", "Work Group", "Process Category", "Order number", "Header Financial Year", "Line Financial Year", "Transaction Financial Year", "Detail Financial Year", "Purchase Type"),
                MakeSearchType("Location", "Location Code"),
                MakeSearchType("Cost Center", "Cost Center", "Cost Center Code"),
                MakeSearchType("Project", "Project Code"),
                MakeSearchType("Work Order", "Work Order Code"),
                MakeSearchType("Cost Object 1", "Cost Object 1 Code"),
                MakeSearchType("Cost Object 2", "Cost Object 2 Code")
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
        protected override OriginalInvoiceSearchParams LoadSearchParams(SearchQuery search_query)
        {
            // Every filter starts unset, and only nodes and properties present in the query assign
            // a field, so anything the user leaves out keeps its default.
            var params_ = new OriginalInvoiceSearchParams();

            // Nodes are applied in query order and each assignment overwrites the field, so if two
            // nodes write the same field the later one wins.
            foreach (var node in search_query.SearchNodes)
            {
                // A node with no properties carries no filter value and is skipped before its name
                // is examined.
                if (node.Properties.Count == 0)
                {
                    continue;
                }

                // Node names not listed here match no case and are ignored without error.
                switch (node.Name)
                {
                    case "PIN":
                        // Single-property nodes take the first property with the expected name,
                        // and any other properties on the node are not read.
                        params_.PIN = node.Properties.FirstOrDefault(p => p.Name == "PIN").Value;
                        break;
                    case "Supplier":
                        // Multi-property nodes walk every property and map each known name to its
                        // own field, so a query may set any subset of the four supplier filters.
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
                                    params_.SupplierBankAccountNumber = node_property.Value;
                                    break;
                                case "Branch Number":
                                    params_.SupplierBranchNumber = node_property.Value;
                                    break;
                            }
                        }
                        break;
                    case "Description":
                        // The Description node fills POHRDescription, the same field each result
                        // later reports as "POHR Description".
                        params_.POHRDescription = node.Properties.FirstOrDefault(p => p.Name == "Description").Value;
                        break;
                    case "Status":
                        // Status is passed on as free text, and no list of allowed values is
                        // applied here.
                        params_.Status = node.Properties.FirstOrDefault(p => p.Name == "Status").Value;
                        break;
                    case "Supplier Invoice No":
                        params_.InvoiceNumber = node.Properties.FirstOrDefault(p => p.Name == "Supplier Invoice No").Value;
                        break;
                    case "Details":
                        // Details recognises twelve property names, and each one present sets its
                        // own field independently of the others.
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
                                case "Order number":
                                    params_.OrderNumber = node_property.Value;
                                    break;
                                case "Header Financial Year":
                                    // The four financial-year filters are numeric, so their text
                                    // is converted with TryAsInt32 instead of being stored as
                                    // entered.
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
                                case "Purchase Type":
                                    params_.PurchaseType = node_property.Value;
                                    break;
                                // Unknown property names reach this empty default and are ignored;
                                // the Supplier switch has no default but behaves the same way.
                                default:
                                    break;
                            }
                        }
                        break;
                    case "Location":
                        params_.LocationCode = node.Properties.FirstOrDefault(p => p.Name == "Location Code").Value;
                        break;
                    case "Cost Center":
                        // Cost Center writes to the same EntityCode field as the Entity Code
                        // property of the Details node, and it accepts either of two property
                        // names, taking whichever appears first in the node. If a query holds both
                        // nodes, the one later in SearchNodes decides the value.
                        params_.EntityCode = node.Properties.FirstOrDefault(p => p.Name == "Cost Center" || p.Name == "Cost Center Code").Value;
                        break;
                    case "Project":
                        // Project, Work Order, Cost Object 1 and Cost Object 2 likewise reuse
                        // CategoryCode, WorkGroupCode, ProcessCategory and OrderNumber. These are
                        // the same fields the Details node sets for Work Category, Work Group,
                        // Process Category and Order number.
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
                }
            }

            // The base class passes this object straight to ExecuteSearchAsync, and nothing here
            // checks that any filter was set.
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
        /// Original invoice search parameters.
        /// </param>
        /// 
        /// <returns>
        /// Collection of original invoice details.
        /// </returns>
        protected override Task<List<OriginalInvoiceDetails>> ExecuteSearchAsync(IContext context, FinancialsClient client, OriginalInvoiceSearchParams search_params)
        {
            // Passes the params to the API client unchanged. Any exception raised is caught in the
            // base SearchNodesAsync, logged, and returned as an OperationFailed result carrying
            // the exception message.
            return client.SearchOriginalInvoiceListAsync(search_params);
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
        protected override IEnumerable<ISearchNode> MakeSearchNodes(IEnumerable<OriginalInvoiceDetails> search_results)
        {
            // This is an iterator, so nodes are built only when enumerated. When the base applies
            // a results limit with Take, invoices past the limit are never converted.
            foreach (var invoice in search_results)
            {
                // PIN serves as both node Id and Name, and the supplier invoice date becomes the
                // creation date. An empty child list makes each invoice a leaf with nothing
                // beneath it.
                var search_node = new SearchNode
                {
                    Id = invoice.PIN,
                    Name = invoice.PIN,
                    DateCreated = invoice.SupplierInvoiceDate,
                    SearchNodes = Enumerable.Empty<SearchNode>(),
                    Properties = new List<NodeProperty>
                    {
                        new NodeProperty("Supplier Name", invoice.SupplierName),
                        new NodeProperty("ABN", invoice.SupplierABN),
                        new NodeProperty("Bank Account Number", invoice.SupplierBankAccountNumber),
                        new NodeProperty("Entity Type", invoice.EntityType),
                        new NodeProperty("Entity Code", invoice.EntityCode),
                        new NodeProperty("Employee ID", invoice.EmployeeId),
                        new NodeProperty("Work Category", invoice.CategoryCode),
                        new NodeProperty("Work Group", invoice.WorkGroupCode),
                        new NodeProperty("Process Category", invoice.ProcessCategory),
                        new NodeProperty("Order Number", invoice.OrderNumber),
                        new NodeProperty("Header Financial Year", invoice.HeaderFinanicalYear),
                        new NodeProperty("Line Financial Year", invoice.LineFinanicalYear),
                        new NodeProperty("Transaction Financial Year", invoice.TransactionFinanicalYear),
                        new NodeProperty("Detail Financial Year", invoice.DetailFinanicalYear),
                        new NodeProperty("Purchase Type", invoice.PurchaseType),
                        new NodeProperty("PIN", invoice.PIN),
                        new NodeProperty("POHR Description", invoice.POHRDescription),
                        new NodeProperty("Location", invoice.LocationCode),
                        new NodeProperty("Invoice Number", invoice.SupplierInvoiceNo),
                        new NodeProperty("Status", invoice.Status),
                        new NodeProperty("Tax Code Conversion", invoice.TaxCodeConversionRate)
                    }
                };

                // One node is yielded per invoice, in the order the API returned them.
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
            // The base passes null when the DisplayFields setting has no value. It passes an empty
            // list when the setting held only commas or blanks, such as " , ", because the split
            // drops empty entries. Either case falls back to four default columns.
            if (display_fields == null || display_fields.Count() == 0)
            {
                // These defaults go through the same switch below, so each one must be a
                // recognised alias or it would be skipped.
                display_fields = new List<string>
                {
                    "PIN",
                    "Supplier Name",
                    "POHR Description",
                    "Status"
                };
            }

            // Example: a setting of "Bank Account, pin" arrives here as "Bank Account" and "pin".
            // The first maps to SupplierBankAccountNumber and the second to PIN, giving two
            // properties.
            foreach (var display_field in display_fields)
            {
                var field = default(string);

                // Trimming and lower-casing make the match ignore surrounding spaces and letter
                // case. Stacked case labels let alternative spellings such as "location" and
                // "location code" reach one property.
                switch (display_field.Trim().ToLower())
                {
                    case "supplier name": field = nameof(OriginalInvoiceDetails.SupplierName); break;
                    case "abn": field = nameof(OriginalInvoiceDetails.SupplierABN); break;
                    case "bank account":
                    case "bank account number": field = nameof(OriginalInvoiceDetails.SupplierBankAccountNumber); break;
                    case "entity type": field = nameof(OriginalInvoiceDetails.EntityType); break;
                    case "entity code": field = nameof(OriginalInvoiceDetails.EntityCode); break;
                    case "employee id": field = nameof(OriginalInvoiceDetails.EmployeeId); break;
                    case "category code":
                    case "work category":
                    case "work category code": field = nameof(OriginalInvoiceDetails.CategoryCode); break;
                    case "work group":
                    case "work group code": field = nameof(OriginalInvoiceDetails.WorkGroupCode); break;
                    case "process category": field = nameof(OriginalInvoiceDetails.ProcessCategory); break;
                    case "order number": field = nameof(OriginalInvoiceDetails.OrderNumber); break;
                    case "header financial year": field = nameof(OriginalInvoiceDetails.HeaderFinanicalYear); break;
                    case "line financial year": field = nameof(OriginalInvoiceDetails.LineFinanicalYear); break;
                    case "transaction financial year": field = nameof(OriginalInvoiceDetails.TransactionFinanicalYear); break;
                    case "detail financial year": field = nameof(OriginalInvoiceDetails.DetailFinanicalYear); break;
                    case "purchase type": field = nameof(OriginalInvoiceDetails.PurchaseType); break;
                    case "pin": field = nameof(OriginalInvoiceDetails.PIN); break;
                    case "pohr description": field = nameof(OriginalInvoiceDetails.POHRDescription); break;
                    case "location":
                    case "location code": field = nameof(OriginalInvoiceDetails.LocationCode); break;
                    case "invoice number":
                    case "supplier invoice no": field = nameof(OriginalInvoiceDetails.SupplierInvoiceNo); break;
                    case "status": field = nameof(OriginalInvoiceDetails.Status); break;
                    case "tax code conversion": field = nameof(OriginalInvoiceDetails.TaxCodeConversionRate); break;
                    // An unrecognised display field yields nothing: continue moves to the next
                    // field, so a misspelt name drops that column instead of failing the search.
                    default: continue;
                }

                // The property's name is the display field exactly as the user wrote it, and its
                // value is the matched OriginalInvoiceDetails property name.
                yield return new NodeProperty(display_field, field);
            }
        }
    }
}
