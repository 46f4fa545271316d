/*
 * Offers a purchase-invoice search to the connector SDK by overriding the hooks of a generic
 * search provider typed on invoice search parameters and invoice details. GetSearchTypesAsync
 * advertises one searchable type with four filter fields. LoadSearchParams turns the filters of an
 * incoming query into a parameter object, and ExecuteSearchAsync passes it to the financials
 * client to fetch matching invoices. MakeSearchNodes flattens each invoice into a search node
 * holding string values, and MakeSearchNodeProperties describes which of those values are shown.
 * The field-ID constants and the nested Properties class are the shared keys these methods must
 * agree on.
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
    /// Defines the <see cref="SearchPurchaseInvoices" />
    /// </summary>
    [ActionDescriptor(nameof(SearchPurchaseInvoices), "Search Purchase Invoices", Description = "Search for a purchase invoice.")]
    internal class SearchPurchaseInvoices : SearchProviderBase<PurchaseInvoiceSearchParams, PurchaseInvoiceDetails>, ISearch
    {
        /// <summary>
        /// Field IDs shared by GetSearchTypesAsync, which advertises them, and LoadSearchParams,
        /// which looks them up in the query; changing one on only one side makes that filter
        /// silently read as null.
        /// </summary>
        private const string DOCUMENT_REFERENCE = "DocumentReference";
        private const string DOCUMENT_REGISTER = "DocumentRegister";
        private const string SUPPLIER_ACCOUNT_NUMBER = "SupplierAccountNumber";
        private const string SUPPLIER_LEDGER_NAME = "SupplierLedgerName";

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchPurchaseInvoices" /> class.
        /// </summary>
        public SearchPurchaseInvoices(Connector connector) : base(connector) { }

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
            // Every field accepts only the Contains operator; LoadSearchParams reads back only
            // each filter's value, not the operator the caller picked.
            var single_filter = new[] { FilterOperators.Contains };

            // The only search type offered; its fields appear in the order they are added below.
            var purchase_invoices = new SearchType("PurchaseInvoices", "Purchase Invoices");
            purchase_invoices.Fields.Add(new SearchField(DOCUMENT_REFERENCE, "Document Reference", single_filter, ""));
            // The last SearchField argument is a preset value for the field: the register and
            // ledger-name fields carry fixed values, while reference and account number start
            // empty.
            purchase_invoices.Fields.Add(new SearchField(DOCUMENT_REGISTER, "Document Register", single_filter, "APINV"));
            purchase_invoices.Fields.Add(new SearchField(SUPPLIER_ACCOUNT_NUMBER, "Supplier Account Number", single_filter, ""));
            purchase_invoices.Fields.Add(new SearchField(SUPPLIER_LEDGER_NAME, "Supplier Ledger Name", single_filter, "CAUAP"));

            // Everything is built synchronously, so the result is wrapped in a completed task and
            // the context, settings and cancellation token go unused.
            return Task.FromResult(new GetSearchTypesResult(StatusCodes.OK, new[] { purchase_invoices }));
        }

        /// <summary>
        /// The LoadSearchParams
        /// </summary>
        /// <param name="search_query">The search_query<see cref="SearchQuery"/></param>
        /// <returns>The <see cref="PurchaseInvoiceSearchParams"/></returns>
        protected override PurchaseInvoiceSearchParams LoadSearchParams(SearchQuery search_query)
        {
            // Keyed by FieldId so each filter can be found by name; two filters with the same
            // FieldId make ToDictionary throw an ArgumentException, and filters with IDs not
            // listed below are ignored.
            var filters = search_query.Filters.ToDictionary(x => x.FieldId, x => x);

            // A field absent from the query becomes null rather than an empty string, e.g. a query
            // holding only DocumentReference yields null for the other three properties.
            return new PurchaseInvoiceSearchParams()
            {
                DocumentReference = filters.ContainsKey(DOCUMENT_REFERENCE) ? filters[DOCUMENT_REFERENCE].Value : null,
                DocumentRegister = filters.ContainsKey(DOCUMENT_REGISTER) ? filters[DOCUMENT_REGISTER].Value : null,
                SupplierAccountNumber = filters.ContainsKey(SUPPLIER_ACCOUNT_NUMBER) ? filters[SUPPLIER_ACCOUNT_NUMBER].Value : null,
                SupplierLedgerName = filters.ContainsKey(SUPPLIER_LEDGER_NAME) ? filters[SUPPLIER_LEDGER_NAME].Value : null,
            };
        }

        /// <summary>
        /// The ExecuteSearchAsync
        /// </summary>
        /// <param name="context">The context<see cref="IContext"/></param>
        /// <param name="client">The client<see cref="FinancialsClient"/></param>
        /// <param name="search_params">The search_params<see cref="PurchaseInvoiceSearchParams"/></param>
        /// <returns>The <see cref="Task{List{PurchaseInvoiceDetails}}"/></returns>
        protected override async Task<List<PurchaseInvoiceDetails>> ExecuteSearchAsync(
                                                                        IContext context,
                                                                        FinancialsClient client,
                                                                        PurchaseInvoiceSearchParams search_params)
        {
            // Logged at Tracing level before the remote call, so the message is written even when
            // that call throws.
            context.LogDebugMessage(LogLevel.Tracing, "Searching purchase invoices list");
            // ConfigureAwait(false) lets the continuation run without the captured synchronisation
            // context; only the DataSet list of the response is returned, so anything else on it
            // is dropped.
            var results = await client.SearchPurchaseInvoiceListAsync(search_params).ConfigureAwait(false);
            return results.DataSet;
        }

        /// <summary>
        /// The MakeSearchNodes
        /// </summary>
        /// <param name="selected_items">The selected_items<see cref="IEnumerable{PurchaseInvoiceDetails}"/></param>
        /// <returns>The <see cref="SearchNodeList"/></returns>
        protected override IEnumerable<ISearchNode> MakeSearchNodes(IEnumerable<PurchaseInvoiceDetails> selected_items)
        {
            // One node per input item, in input order; an empty input gives an empty list.
            var nodes = new SearchNodeList();

            foreach (PurchaseInvoiceDetails item in selected_items)
            {
                // Id and Name come from UniqueNumber through string interpolation, so a null value
                // becomes an empty string, and numeric values such as Amount and Units are
                // formatted with the current culture. The dictionary keys repeat the Properties
                // constants as literals and must stay equal to them, or MakeSearchNodeProperties
                // will describe values the nodes never carry.
                var node = new SearchNode()
                {
                    Id = $"{item.UniqueNumber}",
                    Name = $"Purchase Invoice {item.UniqueNumber}",
                    Properties = new Dictionary<string, string>()
                    {
                        {"Amount", $"{item.Amount}" },
                        {"Cancel", item.Cancel },
                        {"Comment", item.Comment},
                        {"CurrencyCode", item.CurrencyCode},
                        {"DocumentDate", item.DocumentDate},
                        {"DocumentReference", item.DocumentReference},
                        {"DocumentReferenceNumber", item.DocumentReferenceNumber},
                        {"DocumentRegisterName", item.DocumentRegisterName},
                        {"DocumentStatus", item.DocumentStatus},
                        {"ForeignAmount", $"{item.ForeignAmount}"},
                        {"PostingDate", item.PostingDate},
                        {"PostingTime", $"{item.PostingTime}"},
                        {"UniqueNumber", $"{item.UniqueNumber}"},
                        {"Units", $"{item.Units}"}
                    }
                };

                nodes.Add(node);
            }

            return nodes;
        }

        /// <summary>
        /// Names of the node values that MakeSearchNodeProperties may describe; ALL serves both as
        /// the default set and as the allow-list for requested names.
        /// </summary>
        private class Properties
        {
            public const string AMOUNT = "Amount";
            public const string CANCEL = "Cancel";
            public const string COMMENT = "Comment";
            public const string CURRENCY_CODE = "CurrencyCode";
            public const string DOCUMENT_DATE = "DocumentDate";
            public const string DOCUMENT_REFERENCE = "DocumentReference";
            public const string DOCUMENT_REFERENCE_NUMBER = "DocumentReferenceNumber";
            public const string DOCUMENT_REGISTER_NAME = "DocumentRegisterName";
            public const string DOCUMENT_STATUS = "DocumentStatus";
            public const string FOREIGN_AMOUNT = "ForeignAmount";
            public const string POSTING_DATE = "PostingDate";
            public const string POSTING_TIME = "PostingTime";
            public const string UNIQUE_NUMBER = "UniqueNumber";
            public const string UNITS = "Units";

            /// <summary>
            /// The set uses the default string comparer, which is ordinal and case-sensitive, so a
            /// request for "amount" does not match "Amount".
            /// </summary>
            public static readonly HashSet<string> ALL = new HashSet<string>()
            {
                AMOUNT,
                CANCEL,
                COMMENT,
                CURRENCY_CODE,
                DOCUMENT_DATE,
                DOCUMENT_REFERENCE,
                DOCUMENT_REFERENCE_NUMBER,
                DOCUMENT_REGISTER_NAME,
                DOCUMENT_STATUS,
                FOREIGN_AMOUNT,
                POSTING_DATE,
                POSTING_TIME,
                UNIQUE_NUMBER,
                UNITS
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
                // The order here is the HashSet's enumeration order, which HashSet does not
                // document as fixed, so it need not match the declaration order above.
                fields.AddRange(Properties.ALL);
            }
            else
            {
                // Unknown names are dropped without error, while caller order and duplicates are
                // kept; e.g. ["Units", "Foo", "Units"] yields two Units entries and none for Foo.
                fields.AddRange(display_fields.Where(x => Properties.ALL.Contains(x)));
            }

            // Every name reaching this loop is in ALL, so each one hits exactly one case below.
            foreach (var display_field in fields)
            {
                // Each case pairs the ID with a display label; every invoice property is typed
                // String, in line with the string values placed in each node's dictionary.
                switch (display_field)
                {
                    case Properties.AMOUNT:
                        props.Add(new NodeProperty(Properties.AMOUNT, "Amount", NodePropertyTypes.String));
                        break;
                    case Properties.CANCEL:
                        props.Add(new NodeProperty(Properties.CANCEL, "Cancel", NodePropertyTypes.String));
                        break;
                    case Properties.COMMENT:
                        props.Add(new NodeProperty(Properties.COMMENT, "Comment", NodePropertyTypes.String));
                        break;
                    case Properties.CURRENCY_CODE:
                        props.Add(new NodeProperty(Properties.CURRENCY_CODE, "Currency Code", NodePropertyTypes.String));
                        break;
                    case Properties.DOCUMENT_DATE:
                        props.Add(new NodeProperty(Properties.DOCUMENT_DATE, "Document Date", NodePropertyTypes.String));
                        break;
                    case Properties.DOCUMENT_REFERENCE:
                        props.Add(new NodeProperty(Properties.DOCUMENT_REFERENCE, "Document Reference", NodePropertyTypes.String));
                        break;
                    case Properties.DOCUMENT_REFERENCE_NUMBER:
                        props.Add(new NodeProperty(Properties.DOCUMENT_REFERENCE_NUMBER, "Document ReferenceNumber", NodePropertyTypes.String));
                        break;
                    case Properties.DOCUMENT_REGISTER_NAME:
                        props.Add(new NodeProperty(Properties.DOCUMENT_REGISTER_NAME, "Document RegisterName", NodePropertyTypes.String));
                        break;
                    case Properties.DOCUMENT_STATUS:
                        props.Add(new NodeProperty(Properties.DOCUMENT_STATUS, "Document Status", NodePropertyTypes.String));
                        break;
                    case Properties.FOREIGN_AMOUNT:
                        props.Add(new NodeProperty(Properties.FOREIGN_AMOUNT, "Foreign Amount", NodePropertyTypes.String));
                        break;
                    case Properties.POSTING_DATE:
                        props.Add(new NodeProperty(Properties.POSTING_DATE, "Posting Date", NodePropertyTypes.String));
                        break;
                    case Properties.POSTING_TIME:
                        props.Add(new NodeProperty(Properties.POSTING_TIME, "Posting Time", NodePropertyTypes.String));
                        break;
                    case Properties.UNIQUE_NUMBER:
                        props.Add(new NodeProperty(Properties.UNIQUE_NUMBER, "Unique Number", NodePropertyTypes.String));
                        break;
                    case Properties.UNITS:
                        props.Add(new NodeProperty(Properties.UNITS, "Units", NodePropertyTypes.String));
                        break;
                }
            }
            // Empty when none of the requested names is known.
            return props;
        }
    }
}
