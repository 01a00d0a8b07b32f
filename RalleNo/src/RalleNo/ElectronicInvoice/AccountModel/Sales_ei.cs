/*
 * Per-invoice e-invoice fields reached through Sales_hd.sales_ei, which is created with the
 * header, so uuid starts at default(Guid) and every string is null until set.
 */
using System;

namespace RalleNo.AccountModel
{
    public class Sales_ei
    {
        public Guid uuid { get; set; }
        public string InvoiceTypeCode { get; set; }
        public string InvoiceTransactionCode { get; set; }
        public string previousInvoiceHash { get; set; }
        public string InvoiceCounterValue { get; set; }
        public string ContractDocRef { get; set; }
        public string PaymentType { get; set; }
        public string DebitCreditReason { get; set; }
        public string ExemptionCode { get; set; }
        public string ExemptionReason { get; set; }
    }
}
