/*
 * Holds point-of-sale invoice data in plain classes. InvoiceData bundles a Pos_hd header, a Pos_dt
 * line list and a PosGlcalend settings record, while Pos_hd carries its own line list and a Pos_ei
 * record of e-invoice fields. PosCoupon, PosCustomer_ei and PosSalecntr are flat records beside
 * them. Only Pos_dt has logic: its cmbkey and name getters strip control characters and trim on
 * every read. Most numeric fields are decimal, counters and codes such as contr, reff and paytype
 * included.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RalleNo.UBLModelPos
{
    /// <summary>
    /// create_date is a non-nullable DateTime, so an unset coupon reads DateTime.MinValue rather
    /// than null.
    /// </summary>
    public class PosCoupon
    {
        public int id { get; set; }
        public int coupons_id { get; set; }
        public int invno { get; set; }
        public DateTime create_date { get; set; }

        public decimal amount { get; set; }

        public bool is_enable { get; set; }
    }


    /// <summary>
    /// Each address part appears twice, with and without the _l suffix, as independent strings.
    /// country_code is a nullable decimal, so a missing code stays null, and standard_country_code
    /// is a separate string.
    /// </summary>
    public class PosCustomer_ei
    {
        public string cu_company { get; set; }
        public string cu_code { get; set; }
        public string cf_fcy { get; set; }
        public string district { get; set; }
        public string district_l { get; set; }
        public string city_text { get; set; }
        public string city_text_l { get; set; }
        public decimal? country_code { get; set; }
        public string postal_code { get; set; }
        public string Other_id_SchemeID { get; set; }
        public string bldg_no { get; set; }
        public string bldg_no_l { get; set; }
        public string street_name { get; set; }
        public string street_name_l { get; set; }
        public string area_name { get; set; }
        public string area_name_l { get; set; }
        public string extra_address_no { get; set; }
        public string extra_address_no_l { get; set; }
        public string street_name2 { get; set; }
        public string street_name2_l { get; set; }
        public string Group_VAT_ID { get; set; }
        public string standard_country_code { get; set; }
        public string customerName { get; set; }
        public string clnt_taxcode { get; set; }
        public string Other_Scheme_Type { get; set; }
    }

    /// <summary>
    /// pricevattype is an int where only 0 and 1 are described, and Pos_hd carries its own decimal
    /// PriceVatType; nothing here checks that the two agree.
    /// </summary>
    public class PosGlcalend
    {
        public string calcomp { get; set; }
        public string yrcode { get; set; }
        public string calname { get; set; }
        public string dbcname { get; set; }
        public decimal Vat_percent { get; set; }
        public string taxcode { get; set; }
        public int VatRegType { get; set; }
        public int pricevattype { get; set; } //0 include tax  1 excluding tax
        public string zatca_path { get; set; }
    }
    /// <summary>
    /// Unlike Pos_hd, these properties start null. pos_details here is a separate list from
    /// pos_header.pos_details, and nothing keeps the two in step.
    /// </summary>
    public class InvoiceData
    {

        public Pos_hd pos_header { get; set; }
        public List<Pos_dt> pos_details { get; set; }
        public PosGlcalend Glcalend { get; set; }
    }

    public class Pos_dt
    {
        /// <summary>
        /// Backing fields keep the raw assigned text; only the getters clean it, so what is stored
        /// is never altered.
        /// </summary>
        private string _cmbkey,_name;
        public string company { get; set; }
        public decimal contr { get; set; }
        public decimal reff { get; set; }
        public string cmbkey
        {
            get { return Regex.Replace(_cmbkey ?? string.Empty, @"\p{C}+", string.Empty).Trim(); }
            set { _cmbkey = value; }
        }
        public string name
        {
            // Same cleaning as cmbkey, so embedded tabs and line breaks vanish too, not just those
            // at the edges, and a name read after setting null is empty.
            get { return Regex.Replace(_name ?? string.Empty, @"\p{C}+", string.Empty).Trim(); }
            set { _name = value; }
        }
        /// <summary>
        /// qty and price are independent; no line total is computed from them in this class.
        /// </summary>
        public decimal qty { get; set; }
        public decimal price { get; set; }
        public string barcode { get; set; }
        public decimal dscprsnt { get; set; }    //Item discount
        public decimal srlno { get; set; }
        public decimal rtrnd { get; set; }
        public decimal dsc_amt { get; set; }
        public decimal offer_amt { get; set; }  //Offer 
        public decimal nqati_prcnt { get; set; }
        public string scl_barcode { get; set; }
        public string taxtype { get; set; }
        /// <summary>
        /// Two exemption pairs exist on a line, ex_code/ex_res and
        /// exemption_reason_code/exemption_ltext; nothing here relates them or copies one to the
        /// other.
        /// </summary>
        public string ex_code { get; set; }
        public string ex_res { get; set; }
        public bool is_discount { get; set; }
        public string exemption_reason_code { get; set; }
        public string exemption_ltext { get; set; }
    }
    /// <summary>
    /// Carries the same company, contr and reff fields as Pos_hd and Pos_dt. Its hash, QR and
    /// counter values are plain strings, and none is computed here.
    /// </summary>
    public class Pos_ei
    {
        public string company { get; set; }
        public decimal contr { get; set; }
        public decimal reff { get; set; }
        public string InvoiceTypeCode { get; set; }
        public string tax_invoice_type { get; set; }
        public string uuid { get; set; }
        public string previousInvoiceHash { get; set; }
        public string QRvalue { get; set; }
        public string Order_ref_id { get; set; }
        public string ContractDocRef { get; set; }
        public string PaymentType { get; set; }
        public string InvoiceTransactionCode { get; set; }
        public string DebitCreditReason { get; set; }
        public string CurrentInvoiceHash { get; set; }
        public string InvoiceCounterValue { get; set; }
        /// <summary>
        /// Non-nullable, so an unset record reads DateTime.MinValue; the two flags below likewise
        /// default to false.
        /// </summary>
        public DateTime LatestDeliveryDate { get; set; }
        public bool einv_is_sent { get; set; }
        public bool usr_slct_simple_einv { get; set; }
        public string fullhash { get; set; }
        public decimal invoice_charges { get; set; }
        public string EXEMPTIONCODE { get; set; }
        public string ExemptionReason { get; set; }
    }
    /// <summary>
    /// invdate and tdatetime are DateTime, while chkdate and lt_date further down are strings kept
    /// as given.
    /// </summary>
    public class Pos_hd
    {
        public string company { get; set; }
        public decimal contr { get; set; }
        public decimal reff { get; set; }
        public DateTime invdate { get; set; }
        public decimal entries { get; set; }
        public decimal slperson { get; set; }
        public decimal paytype { get; set; }
        public decimal chargepctg { get; set; }
        public decimal chargeamt { get; set; }
        public decimal invdspc { get; set; }
        public string disccard { get; set; }
        public decimal cardtype { get; set; }
        public decimal invttl { get; set; }
        public decimal invcst { get; set; }
        public decimal invdsvl { get; set; }
        public decimal valafds { get; set; }
        public decimal invpaid { get; set; }
        public string pricetp { get; set; }
        public string slcenter { get; set; }
        public string invorrtrn { get; set; }
        public decimal cashamt { get; set; }
        public bool modified { get; set; }
        public decimal salinvno { get; set; }
        public decimal salctrno { get; set; }
        public DateTime tdatetime { get; set; }
        public decimal cktype { get; set; }
        public decimal geninv { get; set; }
        public decimal rref { get; set; }
        public decimal rcontr { get; set; }

        public decimal ccpaid { get; set; }
        public bool ccconus { get; set; }
        public decimal prepaidamt { get; set; }
        public string fmbranch { get; set; }
        public string mobile { get; set; }

        public decimal fcamt { get; set; }
        public decimal custtype { get; set; }
        public string paycard { get; set; }
        public decimal saned_amt { get; set; }
        public decimal rtncshamt { get; set; }
        public decimal dfvchramt { get; set; }
        public bool  frc_rtncash { get; set; }
        public decimal vat_amt_rcvd { get; set; }
        public decimal taxfree_sales { get; set; }
        public decimal hlldscnt { get; set; }
        /// <summary>
        /// Although it sits among amounts, discamt holds a bool flag, not a figure.
        /// </summary>
        public bool discamt { get; set; }  
        public bool No_round_nm { get; set; }
        /// <summary>
        /// Decimal here, while PosGlcalend has an int pricevattype, so comparing the two needs a
        /// conversion.
        /// </summary>
        public decimal PriceVatType { get; set; }
        public decimal CashDsc4RtnPrepaid { get; set; }
        public bool outside_order { get; set; }
        public decimal stcpay_amt { get; set; }
        public decimal Qitaf_amt { get; set; }
        public decimal vat_percent { get; set; }
        public decimal bk_amount { get; set; }
        public string Note { get; set; }
        public string chkdate { get; set; }
        public string lt_date { get; set; }
        public string paynote { get; set; }
        public string ex_code { get; set; }
        public string ex_res { get; set; }
        public decimal order_status_id { get; set; }
        public string postal_code { get; set; }
        public string city_text { get; set; }
        public string district { get; set; }
        public string street_name { get; set; }
        public string bldg_no { get; set; }
        public string taxcode { get; set; }
        public string calname { get; set; }
        /// <summary>
        /// The line list starts empty and pos_ei starts as a new Pos_ei, so a fresh header takes
        /// lines and e-invoice values without null checks; a caller can still assign null.
        /// </summary>
        public List<Pos_dt> pos_details { get; set; } = new List<Pos_dt>();
        public Pos_ei pos_ei { get; set; } = new Pos_ei();
    }
    /// <summary>
    /// Flat record of strings, flags and decimals. Address parts come in plain and _l pairs, and
    /// lastupdt reads DateTime.MinValue until set.
    /// </summary>
    public class PosSalecntr
    {
        public string dp_brno { get; set; }
        public string dp_dept { get; set; }
        public string dp_name { get; set; }
        public string dp_cashser { get; set; }
        public string dp_cslser { get; set; }
        public string dp_oslser { get; set; }
        public string dp_rcslser { get; set; }
        public string dp_roslser { get; set; }
        public string dp_custser { get; set; }
        public string dp_expser { get; set; }
        public bool dp_okdiff { get; set; }
        public string dp_diffser { get; set; }
        public string dp_mainwh { get; set; }
        public string dp_rtrnwh { get; set; }
        public DateTime lastupdt { get; set; }
        public string dp_comp { get; set; }
        public bool dp_fccrdt { get; set; }
        public bool nochg_prin { get; set; }
        public bool modified { get; set; }
        public string srcst { get; set; }
        public string cstcode { get; set; }
        public string dp_crdcard { get; set; }
        public string dp_chequea { get; set; }
        public string dp_cardcom { get; set; }
        public string dp_lname { get; set; }
        public decimal slwhsrc { get; set; }
        public string prpaidcrdac { get; set; }
        public bool FRC_CRSL_FC { get; set; }
        public decimal inv_form_no { get; set; }
        public string sc_code { get; set; }
       
        public string sanedcrd_act { get; set; }
        /// <summary>
        /// A count held as a decimal, so fractional values are not rejected here.
        /// </summary>
        public decimal no_of_invCopies { get; set; }
        public string Vat_rcvd_act { get; set; }
        public string custody_ac { get; set; }
        public string stcpay_act { get; set; }
        public bool suspended { get; set; }
        public string qitaf_act { get; set; }
        public string slscmnact { get; set; }
        public string webcmnact { get; set; }
        public string tprtexpact { get; set; }
        public string bldg_no { get; set; }
        public string bldg_no_l { get; set; }
        public string street_name { get; set; }
        public string street_name_l { get; set; }
        public string area_name { get; set; }
        public string area_name_l { get; set; }
        public string extra_address_no { get; set; }
        public string extra_address_no_l { get; set; }
        public string district { get; set; }
        public string district_l { get; set; }
        public string city_text { get; set; }
        public string city_text_l { get; set; }
        public string street_name2 { get; set; }
        public string street_name2_l { get; set; }
        public string postal_code { get; set; }
        public string Other_id_SchemeID { get; set; }
        public string Group_VAT_ID { get; set; }
        /// <summary>
        /// A plain int defaulting to 0, where PosCustomer_ei uses a nullable decimal, so a 0 here
        /// cannot be told apart from an unset code.
        /// </summary>
        public int country_code { get; set; }
        public string Other_Scheme_Type { get; set; }
    }


}
