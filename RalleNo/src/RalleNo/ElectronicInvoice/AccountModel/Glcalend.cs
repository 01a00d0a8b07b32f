/*
 * Pairs a calname and taxcode with an optional VAT percent.
 */
using System;

namespace RalleNo.AccountModel
{
    public class Glcalend
    {
        public string calname { get; set; }
        public string taxcode { get; set; }
        public Nullable<decimal> vat_percent { get; set; }
    }
}
