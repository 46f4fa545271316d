/*
 * Query shapes for the searches. FinancialsClient sends each public property under its exact name
 * whenever its value formats as non-empty. The property names here are therefore the wire names,
 * and renaming one changes the request. Nullable bools and ints stay out of the query until set,
 * and DateRange is sent as a two-ended range.
 */
using System;

namespace PriraTor.Connectors.VelviNix.Financials.Library
{
    /// <summary>
    /// Either end may be null. With both null the whole parameter is omitted; with one null, that
    /// side of ".." is sent empty.
    /// </summary>
    public class DateRange
    {
        public DateTime? First { get; set; }

        public DateTime? Last { get; set; }
    }

    /// <summary>
    /// Each property left null or empty is skipped when the query is built, so only the set ones
    /// narrow the search.
    /// </summary>
    public class PurchaseInvoiceSearchParams
    {
        public string DocumentRegister { get; set; }
        public string SupplierLedgerName { get; set; }
        public string SupplierAccountNumber { get; set; }
        public string DocumentReference { get; set; }
    }

    public class PurchaseOrderSearchParams
    {
        public string PurchasingSystem { get; set; }
        public string SupplierAccountNumber { get; set; }
        public string PONumber { get; set; }
        public string Reference1 { get; set; }
    }

    /// <summary>
    /// The supplier search action shown fills only six of these properties. The others stay null
    /// and are never sent from there.
    /// </summary>
    public class SupplierSearchParams
    {
        public string SupplierNumber { get; set; }
        public string ChartName { get; set; }
        public string ChartType { get; set; }
        public string SupplierName { get; set; }
        public string ABN { get; set; }
        public string ACN { get; set; }
        public string ChartOfAccountVendorDefined1 { get; set; }
        public string ChartOfAccountVendorDefined2 { get; set; }
        public string ChartOfAccountVendorDefined3 { get; set; }
        public string BankAccountNumber { get; set; }
        public string BranchNumber { get; set; }
        /// <summary>
        /// Nullable, so "no filter" is distinct from false; a set value is sent as "True" or
        /// "False".
        /// </summary>
        public bool? IsBudgetControlled { get; set; }
        public bool? UseCreditorBankAccountForPayment { get; set; }
        public string Status { get; set; }
    }

    public class OriginalInvoiceSearchParams
    {
        public string PIN { get; set; }
        public string SupplierNumber { get; set; }
        public string SupplierABN { get; set; }
        public string SupplierBankAccountNumber { get; set; }
        public string SupplierBranchNumber { get; set; }
        public string POHRDescription { get; set; }
        public string Status { get; set; }
        public string InvoiceNumber { get; set; }
        public string EntityType { get; set; }
        public string EntityCode { get; set; }
        public string EmployeeId { get; set; }
        public string CategoryCode { get; set; }
        public string WorkGroupCode { get; set; }
        public string ProcessCategory { get; set; }
        public string OrderNumber { get; set; }
        /// <summary>
        /// Formatted with the invariant culture when set, e.g. 12345 is sent as "12345"; left null,
        /// the parameter is omitted.
        /// </summary>
        public int? HeaderFinanicalYear { get; set; }
        public int? LineFinanicalYear { get; set; }
        public int? TransactionFinanicalYear { get; set; }
        public int? DetailFinanicalYear { get; set; }
        public string PurchaseType { get; set; }
        public string LocationCode { get; set; }
    }

    public class OriginalOrderSearchParams
    {
        public bool? UseDeliveryDate { get; set; }
        /// <summary>
        /// Starts as an empty range, so callers can set its ends without creating one. While both
        /// ends are null it is left out of the query.
        /// </summary>
        public DateRange RequestedDeliveryDate { get; set; } = new DateRange();
        public string PurchaseOrderNumber { get; set; }
        public string SupplierNumber { get; set; }
        public string SupplierABN { get; set; }
        public string SupplierBankAccount { get; set; }
        public string SupplierBranchNumber { get; set; }
        public string BuyerCardCode { get; set; }
        public string Description { get; set; }
        public string EntityType { get; set; }
        public string EntityCode { get; set; }
        public string EmployeeId { get; set; }
        public string CategoryCode { get; set; }
        public string WorkGroupCode { get; set; }
        public string ProcessCategory { get; set; }
        public string OrderNumber { get; set; }
        public string PurchaseType { get; set; }
        public int? HeaderFinanicalYear { get; set; }
        public int? LineFinanicalYear { get; set; }
        public int? TransactionFinanicalYear { get; set; }
        public int? DetailFinanicalYear { get; set; }
        public string LocationCode { get; set; }
    }
}
