/*
 * Offers a purchase-order search to the connector SDK by overriding the hooks of a generic search
 * provider typed on order search parameters and order details. GetSearchTypesAsync advertises one
 * searchable type with four filter fields, where the order number is matched with Is and the rest
 * with Contains. LoadSearchParams maps the query's filter values onto a parameter object, which
 * ExecuteSearchAsync hands to the financials client to fetch matching orders. MakeSearchNodes
 * turns each order into a search node keyed by its order number with string values, and
 * MakeSearchNodeProperties declares how those values are labelled and typed. The field-ID
 * constants and the nested Properties class are the keys these steps must share.
 */
using PriraTor.Connectors.Sdk.Core.Messages;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Search;
using PriraTor.Connectors.VelviNix.Financials.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.Connectors.VelviNix.Financials.Service.Actions
{
    /// <summary>
    /// Defines the <see cref="SearchPurchaseOrders" />
    /// </summary>
    [ActionDescriptor(nameof(SearchPurchaseOrders), "Search Purchase Orders", Description = "Search for a purchase order.")]
    internal class SearchPurchaseOrders : SearchProviderBase<PurchaseOrderSearchParams, PurchaseOrderDetails>, ISearch
    {
        /// <summary>
        /// Field IDs used both when advertising the search fields and when reading them from the
        /// query; a mismatch makes that filter read as null.
        /// </summary>
        private const string PURCHASING_SYSTEM = "PurchasingSystem";
        private const string SUPPLIER_ACCOUNT_NUMBER = "SupplierAccountNumber";
        private const string PURCHASE_ORDER_NUMBER = "PurchaseOrderNumber";
        private const string REFERENCE1 = "Reference1";

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchPurchaseOrders" /> class.
        /// </summary>
        public SearchPurchaseOrders(Connector connector) : base(connector) { }

        /// <summary>
        /// The GetSearchTypesAsync
        /// </summary>
        /// <param name="context">The context<see cref="IContext"/></param>
        /// <param name="connection_settings">The connection_settings<see cref="ISettings"/></param>
        /// <param name="client_authorisation">The client_authorisation<see cref="ClientAuthorisation"/></param>
        /// <param name="search_settings">The search_settings<see cref="ISettings"/></param>
        /// <param name="cancellation_token">The cancellation_token<see cref="CancellationToken"/></param>
        /// <returns>The <see cref="Task{GetSearchTypesResult}"/></returns>
        public Task<GetSearchTypesResult> GetSearchTypesAsync(IContext context,
                                                              ISettings connection_settings,
                                                              ClientAuthorisation client_authorisation,
                                                              ISettings search_settings,
                                                              CancellationToken cancellation_token)
        {
            // Contains for the free-text fields.
            var single_filter = new[] { FilterOperators.Contains };
            // Is for the order number field; as with Contains, only the filter value is read
            // later, so the operator itself is not passed on.
            var list_filter = new[] { FilterOperators.Is };

            // The only search type offered; its fields appear in the order they are added below.
            var purchase_orders = new SearchType("PurchaseOrders", "Purchase Orders");
            // PurchasingSystem carries a preset value as its last argument, while the other three
            // fields start empty.
            purchase_orders.Fields.Add(new SearchField(PURCHASING_SYSTEM, "Purchasing System", single_filter, "CAUP"));
            purchase_orders.Fields.Add(new SearchField(SUPPLIER_ACCOUNT_NUMBER, "Supplier Account Number", single_filter, ""));
            purchase_orders.Fields.Add(new SearchField(PURCHASE_ORDER_NUMBER, "Purchase Order Number", list_filter, ""));
            purchase_orders.Fields.Add(new SearchField(REFERENCE1, "Reference 1", single_filter, ""));

            // Built synchronously and wrapped in a completed task; the context, settings and
            // cancellation token go unused.
            return Task.FromResult(new GetSearchTypesResult(StatusCodes.OK, new[] { purchase_orders }));
        }

        /// <summary>
        /// The LoadSearchParams
        /// </summary>
        /// <param name="search_query">The search_query<see cref="SearchQuery"/></param>
        /// <returns>The <see cref="PurchaseOrderSearchParams"/></returns>
        protected override PurchaseOrderSearchParams LoadSearchParams(SearchQuery search_query)
        {
            // Keyed by FieldId; duplicate IDs in the query make ToDictionary throw an
            // ArgumentException, and unlisted IDs are ignored.
            var filters = search_query.Filters.ToDictionary(x => x.FieldId, x => x);

            // The PurchaseOrderNumber field feeds the PONumber property; any field missing from
            // the query is left null, e.g. a query holding only Reference1 sets just that one.
            return new PurchaseOrderSearchParams()
            {
                PONumber = filters.ContainsKey(PURCHASE_ORDER_NUMBER) ? filters[PURCHASE_ORDER_NUMBER].Value : null,
                PurchasingSystem = filters.ContainsKey(PURCHASING_SYSTEM) ? filters[PURCHASING_SYSTEM].Value : null,
                Reference1 = filters.ContainsKey(REFERENCE1) ? filters[REFERENCE1].Value : null,
                SupplierAccountNumber = filters.ContainsKey(SUPPLIER_ACCOUNT_NUMBER) ? filters[SUPPLIER_ACCOUNT_NUMBER].Value : null,
            };
        }

        /// <summary>
        /// The ExecuteSearchAsync
        /// </summary>
        /// <param name="context">The context<see cref="IContext"/></param>
        /// <param name="client">The client<see cref="FinancialsClient"/></param>
        /// <param name="search_params">The search_params<see cref="PurchaseOrderSearchParams"/></param>
        /// <returns>The <see cref="Task{List{PurchaseOrderDetails}}"/></returns>
        protected override async Task<List<PurchaseOrderDetails>> ExecuteSearchAsync(
                                                                        IContext context,
                                                                        FinancialsClient client,
                                                                        PurchaseOrderSearchParams search_params)
        {
            // Logged at Tracing level before the remote call, so it is written even when the call
            // fails.
            context.LogDebugMessage(LogLevel.Tracing, "Searching purchase orders list");
            // ConfigureAwait(false) avoids resuming on the captured synchronisation context; only
            // the response's DataSet list is returned.
            var results = await client.SearchPurchaseOrderListAsync(search_params).ConfigureAwait(false);
            return results.DataSet;
        }

        /// <summary>
        /// The MakeSearchNodes
        /// </summary>
        /// <param name="selected_items">The selected_items<see cref="IEnumerable{PurchaseOrderDetails}"/></param>
        /// <returns>The <see cref="SearchNodeList"/></returns>
        protected override IEnumerable<ISearchNode> MakeSearchNodes(IEnumerable<PurchaseOrderDetails> selected_items)
        {
            // One node per input item, in input order; an empty input gives an empty list.
            var nodes = new SearchNodeList();

            foreach (PurchaseOrderDetails item in selected_items)
            {
                // A null OrderNumber gives an empty Id through ??, and the Name concatenation
                // treats null as empty, giving "Purchase Order " with a trailing space; two orders
                // without a number would share the same empty Id. Non-string values are
                // interpolated with the current culture, e.g. a total of 1234.5 may read "1234,5"
                // under a culture that uses a comma. The dictionary keys must stay equal to the
                // Properties constants.
                var node = new SearchNode()
                {
                    Id = item.OrderNumber ?? "",
                    Name = "Purchase Order " + item.OrderNumber,
                    Properties = new Dictionary<string, string>()
                    {
                        {"AmendmentStatus", item.AmendmentStatus },
                        {"DefaultDueDate", item.DefaultDueDate},
                        {"IsBeingAmended", $"{item.IsBeingAmended}" },
                        {"OrderComment", item.OrderComment},
                        {"OrderNumber", item.OrderNumber},
                        {"OrderStatus", item.OrderStatus},
                        {"OrderType", item.OrderType},
                        {"RequisitionUserName", item.RequisitionUserName},
                        {"SupplierAccountNumberInternal", item.SupplierAccountNumberInternal},
                        {"SupplierName", item.SupplierName},
                        {"TotalInvoiceAmountCurrencyInclusive", $"{item.TotalInvoiceAmountCurrencyInclusive}" },
                        {"TotalNumberLines", $"{item.TotalNumberLines}" },
                        {"TotalOrderAmountCurrencyInclusive", $"{item.TotalOrderAmountCurrencyInclusive}" },
                        {"TotalReceiptAmountCurrencyInclusive", $"{item.TotalReceiptAmountCurrencyInclusive}" }
                    }
                };
                // Nodes are added in the order the orders arrive, with no sorting or removal of
                // duplicates.
                nodes.Add(node);
            }

            return nodes;
        }

        /// <summary>
        /// Names of the node values MakeSearchNodeProperties may describe; ALL is both the default
        /// set and the allow-list for requested names.
        /// </summary>
        private class Properties
        {
            public const string AMENDMENT_STATUS = "AmendmentStatus";
            public const string DEFAULT_DUE_DATE = "DefaultDueDate";
            public const string IS_BEING_AMENDED = "IsBeingAmended";
            public const string ORDER_COMMENT = "OrderComment";
            public const string ORDER_NUMBER = "OrderNumber";
            public const string ORDER_STATUS = "OrderStatus";
            public const string ORDER_TYPE = "OrderType";
            public const string REQUISITION_USER_NAME = "RequisitionUserName";
            public const string SUPPLIER_ACCOUNT_NUMBER_INTERNAL = "SupplierAccountNumberInternal";
            public const string SUPPLIER_NAME = "SupplierName";
            public const string TOTAL_INVOICE_AMOUNT_CURRENCY_INCLUSIVE = "TotalInvoiceAmountCurrencyInclusive";
            public const string TOTAL_NUMBER_LINES = "TotalNumberLines";
            public const string TOTAL_ORDER_AMOUNT_CURRENCY_INCLUSIVE = "TotalOrderAmountCurrencyInclusive";
            public const string TOTAL_RECEIPT_AMOUNT_CURRENCY_INCLUSIVE = "TotalReceiptAmountCurrencyInclusive";

            /// <summary>
            /// Default string comparer, so matching is ordinal and case-sensitive.
            /// </summary>
            public static readonly HashSet<string> ALL = new HashSet<string>()
            {
                AMENDMENT_STATUS,
                DEFAULT_DUE_DATE,
                IS_BEING_AMENDED,
                ORDER_COMMENT,
                ORDER_NUMBER,
                ORDER_STATUS,
                ORDER_TYPE,
                REQUISITION_USER_NAME,
                SUPPLIER_ACCOUNT_NUMBER_INTERNAL,
                SUPPLIER_NAME,
                TOTAL_INVOICE_AMOUNT_CURRENCY_INCLUSIVE,
                TOTAL_NUMBER_LINES,
                TOTAL_ORDER_AMOUNT_CURRENCY_INCLUSIVE,
                TOTAL_RECEIPT_AMOUNT_CURRENCY_INCLUSIVE
            };
        }

        /// <summary>
        /// The MakeSearchNodeProperties
        /// </summary>
        /// <param name="display_fields">The display_fields<see cref="IEnumerable{String}"/></param>
        /// <returns>The <see cref="IEnumerable{NodeProperty}"/></returns>
        protected override IEnumerable<NodeProperty> MakeSearchNodeProperties(IEnumerable<string> display_fields)
        {
            var props = new List<NodeProperty>();

            var fields = new List<string>();

            // A null or empty request means every known property is described.
            if (display_fields == null || !display_fields.Any())
            {
                // Enumeration order of a HashSet, which HashSet does not document as fixed, so it
                // need not follow the declaration order above.
                fields.AddRange(Properties.ALL);
            }
            else
            {
                // Unknown names are dropped without error, while caller order and duplicates are
                // kept; e.g. ["OrderType", "x", "OrderType"] yields two OrderType entries.
                fields.AddRange(display_fields.Where(x => Properties.ALL.Contains(x)));
            }

            // Each name reaching this loop is in ALL, so it matches exactly one case below.
            foreach (var display_field in fields)
            {
                // Each case pairs the ID with a display label and a declared type for the value
                // held under that key in every node.
                switch (display_field)
                {
                    case Properties.AMENDMENT_STATUS:
                        props.Add(new NodeProperty(Properties.AMENDMENT_STATUS, "Amendment Status", NodePropertyTypes.String));
                        break;
                    case Properties.DEFAULT_DUE_DATE:
                        props.Add(new NodeProperty(Properties.DEFAULT_DUE_DATE, "Default Due Date", NodePropertyTypes.String));
                        break;
                    case Properties.IS_BEING_AMENDED:
                        // Declared Boolean, yet the node stores the interpolated text of
                        // IsBeingAmended, so consumers must read that text as a boolean.
                        props.Add(new NodeProperty(Properties.IS_BEING_AMENDED, "Is Being Amended", NodePropertyTypes.Boolean));
                        break;
                    case Properties.ORDER_COMMENT:
                        props.Add(new NodeProperty(Properties.ORDER_COMMENT, "Order Comment", NodePropertyTypes.String));
                        break;
                    case Properties.ORDER_NUMBER:
                        props.Add(new NodeProperty(Properties.ORDER_NUMBER, "Order Number", NodePropertyTypes.String));
                        break;
                    case Properties.ORDER_STATUS:
                        props.Add(new NodeProperty(Properties.ORDER_STATUS, "Order Status", NodePropertyTypes.String));
                        break;
                    case Properties.ORDER_TYPE:
                        props.Add(new NodeProperty(Properties.ORDER_TYPE, "Order Type", NodePropertyTypes.String));
                        break;
                    case Properties.REQUISITION_USER_NAME:
                        props.Add(new NodeProperty(Properties.REQUISITION_USER_NAME, "Requisition User Name", NodePropertyTypes.String));
                        break;
                    case Properties.SUPPLIER_ACCOUNT_NUMBER_INTERNAL:
                        props.Add(new NodeProperty(Properties.SUPPLIER_ACCOUNT_NUMBER_INTERNAL, "Supplier Account Number Internal", NodePropertyTypes.String));
                        break;
                    case Properties.SUPPLIER_NAME:
                        props.Add(new NodeProperty(Properties.SUPPLIER_NAME, "Supplier Name", NodePropertyTypes.String));
                        break;
                    case Properties.TOTAL_INVOICE_AMOUNT_CURRENCY_INCLUSIVE:
                        // The three totals and the line count are declared Numeric but stored as
                        // culture-formatted text, so a consumer parsing them must use the same
                        // culture.
                        props.Add(new NodeProperty(Properties.TOTAL_INVOICE_AMOUNT_CURRENCY_INCLUSIVE, "Total Invoice Amount Currency Inclusive", NodePropertyTypes.Numeric));
                        break;
                    case Properties.TOTAL_NUMBER_LINES:
                        props.Add(new NodeProperty(Properties.TOTAL_NUMBER_LINES, "Total Number Lines", NodePropertyTypes.Numeric));
                        break;
                    case Properties.TOTAL_ORDER_AMOUNT_CURRENCY_INCLUSIVE:
                        props.Add(new NodeProperty(Properties.TOTAL_ORDER_AMOUNT_CURRENCY_INCLUSIVE, "Total Order Amount Currency Inclusive", NodePropertyTypes.Numeric));
                        break;
                    case Properties.TOTAL_RECEIPT_AMOUNT_CURRENCY_INCLUSIVE:
                        props.Add(new NodeProperty(Properties.TOTAL_RECEIPT_AMOUNT_CURRENCY_INCLUSIVE, "Total Receipt Amount Currency Inclusive", NodePropertyTypes.Numeric));
                        break;
                }
            }
            // Empty when none of the requested names is known.
            return props;
        }
    }
}
