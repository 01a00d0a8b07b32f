/*
 * One line held in Sales_hd.sales_dt; qty, fqty, price and imfcval are nullable and need null
 * handling, while folio and discpc are plain decimals that default to 0.
 */
using System;

namespace RalleNo.AccountModel
{
    public class Sales_dt
    {
        public decimal folio { get; set; }
        public string name { get; set; }
        public string cmbkey { get; set; }
        public Nullable<decimal> qty { get; set; }
        public Nullable<decimal> fqty { get; set; }
        public Nullable<decimal> price { get; set; }
        public decimal discpc { get; set; }
        public Nullable<decimal> imfcval { get; set; }
        public string standard_unit_code { get; set; }
        public string Taxtype { get; set; }
        public string TaxExemptionReason { get; set; }
        public string TaxExemptionReasonCode { get; set; }
    }
}
