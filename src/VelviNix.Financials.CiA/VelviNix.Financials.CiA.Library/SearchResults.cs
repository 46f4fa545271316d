/*
 * Result shapes that Json.NET fills from the API responses. The invoice, order and chart-account
 * types arrive inside a CollectionResponse page; the two original-* types arrive as a bare list.
 * Properties are matched to JSON fields by name, so a renamed property stops receiving its value.
 * Dates come in two forms: string properties keep the text as sent, while DateTime properties must
 * parse during deserialisation.
 */
using System;

namespace PriraTor.Connectors.VelviNix.Financials.Library
{
    public class PurchaseInvoiceDetails
    {
        /// <summary>
        /// A long, so an identifier beyond the int range still deserialises.
        /// </summary>
        public long UniqueNumber { get; set; }
        public string DocumentReference { get; set; }
        public string DocumentReferenceNumber { get; set; }
        public string DocumentRegisterName { get; set; }
        public string DocumentStatus { get; set; }
        /// <summary>
        /// DocumentDate, PostingDate and PostingTime are kept as the raw strings the API returns;
        /// nothing here parses them.
        /// </summary>
        public string DocumentDate { get; set; }
        public string PostingDate { get; set; }
        public string PostingTime { get; set; }
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Non-nullable decimals: an absent field reads as 0, and a JSON null fails
        /// deserialisation.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal ForeignAmount { get; set; }
        public decimal Units { get; set; }
        public string Cancel { get; set; }
        public string Comment { get; set; }
    }

    public class PurchaseOrderDetails
    {
        /// <summary>
        /// The field the purchase order search displays for a chosen order by default.
        /// </summary>
        public string OrderNumber { get; set; }
        public string OrderType { get; set; }
        public string OrderStatus { get; set; }
        public string OrderComment { get; set; }
        public string AmendmentStatus { get; set; }
        /// <summary>
        /// A bool, so an absent field reads as false.
        /// </summary>
        public bool IsBeingAmended { get; set; }
        public string DefaultDueDate { get; set; }
        public string RequisitionUserName { get; set; }
        public string SupplierAccountNumberInternal { get; set; }
        public string SupplierName { get; set; }
        /// <summary>
        /// An absent count reads as 0, the same as a real count of zero.
        /// </summary>
        public int TotalNumberLines { get; set; }
        public decimal TotalOrderAmountCurrencyInclusive { get; set; }
        public decimal TotalInvoiceAmountCurrencyInclusive { get; set; }
        public decimal TotalReceiptAmountCurrencyInclusive { get; set; }
    }

    public class ChartAccountDetails
    {
        public string ChartAccountCode { get; set; }
        /// <summary>
        /// The value the supplier search displays for a chosen supplier by default.
        /// </summary>
        public string Name { get; set; }
        public string FullNameWithLocation { get; set; }
        public string TradingName { get; set; }
        public string ABN { get; set; }
        public string ACN { get; set; }
        public string LocationCode { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ContactName { get; set; }
        public string ContactPosition { get; set; }
        public string ContactPhone { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Non-nullable: an absent field leaves DateTime.MinValue, and a value Json.NET can't parse
        /// as a date fails the whole response.
        /// </summary>
        public DateTime CreatedDate { get; set; }
    }

    public class OriginalInvoiceDetails
    {
        public string PIN { get; set; }
        /// <summary>
        /// Parsed as DateTime during deserialisation, unlike the string dates on the invoice and
        /// order details.
        /// </summary>
        public DateTime SupplierInvoiceDate { get; set; }
        public string SupplierInvoiceNo { get; set; }
        public string SupplierName { get; set; }
        public string SupplierABN { get; set; }
        public string SupplierBankAccountNumber { get; set; }
        public string EntityType { get; set; }
        public string EntityCode { get; set; }
        public string EmployeeId { get; set; }
        public string CategoryCode { get; set; }
        public string WorkGroupCode { get; set; }
        public string ProcessCategory { get; set; }
        public string OrderNumber { get; set; }
        /// <summary>
        /// Nullable, so a missing or null year reads as null rather than 0.
        /// </summary>
        public int? HeaderFinanicalYear { get; set; }
        public int? LineFinanicalYear { get; set; }
        public int? TransactionFinanicalYear { get; set; }
        public int? DetailFinanicalYear { get; set; }
        public string PurchaseType { get; set; }
        public string POHRDescription { get; set; }
        public string LocationCode { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// A decimal, so an absent rate reads as 0 rather than null.
        /// </summary>
        public decimal TaxCodeConversionRate { get; set; }
    }

    public class OriginalOrderDetails
    {
        public string PurchaseOrderNumber { get; set; }
        public string PurchaseOrderDescription { get; set; }
        /// <summary>
        /// Non-nullable DateTime: an absent field leaves DateTime.MinValue.
        /// </summary>
        public DateTime PurchaseDate { get; set; }
        public string SupplierName { get; set; }
        public string SupplierABN { get; set; }
        public string SupplierBankAccount { get; set; }
        public string EntityType { get; set; }
        public string EntityCode { get; set; }
        public string EmployeeId { get; set; }
        public string CategoryCode { get; set; }
        public string WorkGroupCode { get; set; }
        public string ProcessCategory { get; set; }
        public string OrderNumber { get; set; }
        /// <summary>
        /// Nullable years: null here means the API gave no value.
        /// </summary>
        public int? HeaderFinanicalYear { get; set; }
        public int? LineFinanicalYear { get; set; }
        public int? TransactionFinanicalYear { get; set; }
        public int? DetailFinanicalYear { get; set; }
        public string PurchaseType { get; set; }
        public string LocationCode { get; set; }
        public string BuyerCardCode { get; set; }
        public string BuyerCardName { get; set; }
        public string Status { get; set; }
    }
}
