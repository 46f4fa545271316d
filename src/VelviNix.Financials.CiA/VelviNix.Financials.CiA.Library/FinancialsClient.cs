/*
 * Wraps an HttpClient for GET searches against the financials REST API. Each public method names a
 * resource and the type to read back. GetAsync builds the query string from the params object's
 * public properties, logs the request, throws on a failing status and deserialises the JSON body
 * with Json.NET. The handler passed in serves every request. Dispose disposes the HttpClient,
 * which by HttpClient's default also disposes that handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.VelviNix.Financials.Library
{
    /// <summary>
    /// Client for the VelviNix Financials CiA REST API searches.
    /// </summary>
    public class FinancialsClient : IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger _logger;

        public FinancialsClient(Uri service_url, ILogger logger, AuthenticationHandler handler)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Resource names such as "suppliers" are relative and resolve against BaseAddress by
            // Uri rules. A base URL without a trailing '/' therefore loses its last path segment.
            _httpClient = new HttpClient(handler ?? throw new ArgumentNullException(nameof(handler))) { BaseAddress = service_url };
        }

        /// <summary>
        /// The invoice, order and supplier resources return a CollectionResponse page, while the
        /// two original-* resources return a bare JSON list.
        /// </summary>
        public Task<CollectionResponse<PurchaseInvoiceDetails>> SearchPurchaseInvoiceListAsync(PurchaseInvoiceSearchParams search_params)
            => GetAsync<CollectionResponse<PurchaseInvoiceDetails>>("purchase-invoices", search_params);

        public Task<CollectionResponse<PurchaseOrderDetails>> SearchPurchaseOrderListAsync(PurchaseOrderSearchParams search_params)
            => GetAsync<CollectionResponse<PurchaseOrderDetails>>("purchase-orders", search_params);

        public Task<CollectionResponse<ChartAccountDetails>> SearchSupplierListAsync(SupplierSearchParams search_params)
            => GetAsync<CollectionResponse<ChartAccountDetails>>("suppliers", search_params);

        public Task<List<OriginalInvoiceDetails>> SearchOriginalInvoiceListAsync(OriginalInvoiceSearchParams search_params)
            => GetAsync<List<OriginalInvoiceDetails>>("original-invoices", search_params);

        public Task<List<OriginalOrderDetails>> SearchOriginalOrderListAsync(OriginalOrderSearchParams search_params)
            => GetAsync<List<OriginalOrderDetails>>("original-orders", search_params);

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private async Task<T> GetAsync<T>(string resource, object search_params)
        {
            // Reads every public property of the runtime type by reflection and leaves out values
            // that format to null or empty. The rest are escaped with Uri.EscapeDataString. For
            // example, PONumber "PO 12" with the other properties null gives "PONumber=PO%2012".
            // With nothing set the request is just "resource?".
            var query = string.Join("&", search_params.GetType().GetProperties()
                .Select(property => new { property.Name, Value = FormatQueryValue(property.GetValue(search_params)) })
                .Where(parameter => !string.IsNullOrEmpty(parameter.Value))
                .Select(parameter => parameter.Name + "=" + Uri.EscapeDataString(parameter.Value)));

            _logger.LogDebugMessage(LogLevel.Debug, $"GET {resource}?{query}");

            using (var response = await _httpClient.GetAsync(resource + "?" + query).ConfigureAwait(false))
            {
                // The body is read before the status check so that a failure message can include
                // it. Any non-success status throws HttpRequestException carrying the code, the
                // reason and the body.
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"VelviNix Financials request failed: {(int)response.StatusCode} {response.ReasonPhrase}. {content}".Trim());
                }

                // Json.NET matches JSON field names to T's properties without regard to case.
                return JsonConvert.DeserializeObject<T>(content);
            }
        }

        private static string FormatQueryValue(object value)
        {
            // A DateRange with both ends null is left out. Otherwise it becomes "first..last",
            // each end as yyyy-MM-dd and a missing end as empty, e.g. only First set gives
            // "yyyy-MM-dd..". Other values use the invariant culture: null gives "", a bool gives
            // "True" or "False", and an int has no group separators.
            switch (value)
            {
                case DateRange range:
                    return range.First == null && range.Last == null ? null : $"{FormatQueryValue(range.First)}..{FormatQueryValue(range.Last)}";
                case DateTime date:
                    return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
