/*
 * Header of one sale, holding its scalar fields, its Sales_dt lines and the related Sales_ei,
 * Customer, Customer_ei, Salecntr and Glcalend records. sales_dt and sales_ei start as new empty
 * objects, so they are not null after construction unless reassigned. customer, Customer_Ei,
 * salecntr and glcalend stay null until they are set.
 */
using System;
using System.Collections.Generic;

namespace RalleNo.AccountModel
{
    public class Sales_hd
    {
        public decimal reff { get; set; }
        public string invdate { get; set; }
        public string chkdate { get; set; }
        public DateTime datetime_stamp { get; set; }
        public string custnm { get; set; }
        public Nullable<decimal> rtnref { get; set; }
        public Nullable<decimal> extamt { get; set; }
        public decimal invdspc { get; set; }
        public Nullable<decimal> vat_percent { get; set; }
        public decimal PriceVatType { get; set; }
        public bool No_round_nm { get; set; }
        public string clnt_taxcode { get; set; }
        public Nullable<decimal> transportamt { get; set; }
        public Nullable<decimal> transport_vat { get; set; }
        public Nullable<bool> transportOnUs { get; set; }
        public List<Sales_dt> sales_dt { get; set; } = new List<Sales_dt>();
        public Sales_ei sales_ei { get; set; } = new Sales_ei();
        public Customer customer { get; set; }
        public Customer_ei Customer_Ei { get; set; }
        public Salecntr salecntr { get; set; }
        public Glcalend glcalend { get; set; }
    }
}
