/*
 * Reads one account sales invoice or point-of-sale receipt from SQL Server with Dapper
 * multi-mapping and converts it into a UBL header model with lines, document allowances, charges,
 * a per-category tax breakdown and totals. GetDataFromAccount and the two POS readers fold the
 * repeated joined rows into one header. AssignDataToUblClasses and AssignDataToUblClassesPos then
 * derive net prices, discounts and taxes through the small pricing helpers. GetHeaderTax has to
 * run after the lines, allowances, charge and delivery are on the header. Most methods report
 * failure through a status string that starts with a negative code and '#', and the glcalend
 * helpers read or store encoded certificate and key text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using System.Linq;
using RalleNo.AccountModel;
using RalleNo.UBLModelPos;

namespace RalleNo.ElectronicInvoiceHelper
{
	/// <summary>
	/// Keeps no fields, so its methods share no state between calls. GetErrors is the only static
	/// member; the rest are instance methods. Most status strings returned here use "0" for
	/// success, and a negative code followed by '#' and a message for failure.
	/// </summary>
	public class ElectronicHelper
	{
		/// <summary>
		/// Returns a connection string for the given server and database. When building it fails,
		/// it returns "-999#" plus the exception message instead, so a caller has to test for that
		/// prefix before handing the result to SqlConnection.
		/// </summary>
		public string GetConnectionString(string servername, string dbname)
		{
			try
			{
				// SqlConnectionStringBuilder parses the fixed option string first. The object
				// initializer then sets InitialCatalog and DataSource, so dbname and servername
				// replace any catalog or source named in that string.
				return new SqlConnectionStringBuilder("Persist Security Info=False; User ID=sa; password=<password>; Connection Timeout=60;") { InitialCatalog = dbname, DataSource = servername }.ConnectionString;
			}
			catch (Exception e)
			{
				// This is returned in place of a connection string; the text after '#' is the
				// exception message.
				return "-999#" + e.Message;
			}
		}

		/// <summary>
		/// Loads one account-side invoice with its lines, e-invoice row, buyer, sale center and
		/// calendar, and returns it as Item1 with "0" in Item2. invtype "21" or "22" selects the
		/// sales_dh/sales_dd text. Otherwise sysno picks the tenant (20), weight (21), supplier
		/// (22) or default customer text. Any exception yields an empty Sales_hd with a "-999#
		/// GetDataFromAccount" status. When nothing matches, Item1 is FirstOrDefault's default
		/// while Item2 is still "0".
		/// </summary>
		public Tuple<Sales_hd, string> GetDataFromAccount(string conStr, string companyid, string yrcode, string branch, string salecenter, string invtype, int reff, int sysno)
		{
			try
			{
				// The connection is disposed when the block ends; Dapper opens it for the query
				// and closes it again because it is passed in closed. Every query text reads
				// with(nolock), so uncommitted rows of other transactions can be seen. Each text
				// also filters s12 in its WHERE clause. So a header whose branch has no
				// stbranch/glcalend match for @companyid and @yrcode returns no rows at all, even
				// though s12 is left-joined.
				using (IDbConnection conTkn = new SqlConnection(conStr)) {
					#region query for header

					// Default text for customer invoices, read from sales_hd/sales_dt. Literal ' '
					// columns split1 to split6 separate, in order, the header, line, sales_ei,
					// customer, customer_ei, salecntr and glcalend columns; split7 closes the
					// list. invdspc is rewritten to -1 when it is 0 but valafds is positive, e.g.
					// invdspc 0 with valafds 250 gives -1. standard_fcy_code comes from the
					// calendar's lcl_fcy_standard when fcy is blank, and from glcurr otherwise.
					// Only this text joins slinvexp, so only here are transportamt, transport_vat
					// and transportOnUs filled.
					string strheader = @"select ltrim(rtrim(s1.slcenter)) as slcenter ,ltrim(rtrim(s1.branch)) as branch,ltrim(rtrim(s1.company)) as company ,ltrim(rtrim(s1.invtype)) as invtype ,
       s1.ref as reff ,ltrim(rtrim(s1.invdate)) as invdate ,ltrim(rtrim(s1.custno)) as custno,ltrim(rtrim(s1.custnm)) as custnm ,
	   ltrim(rtrim(s1.glser)) as glser,ltrim(rtrim(s1.dsctype)) as dsctype ,s1.pstmode ,ltrim(rtrim(s1.fcy)) as fcy ,
	   ltrim(rtrim(iif(s1.fcy ='' ,s12.lcl_fcy_standard,s7.standard_fcy_code))) as standard_fcy_code , s1.fcyrate ,
	   ltrim(rtrim(s1.duedate)) as duedate,s1.invttl ,s1.invcst, 
	   iif(s1.invdspc = 0 and s1.valafds>0, -1 , s1.invdspc) as invdspc,s1.invdsvl,
	   s1.valafds,s1.invpaid ,ltrim(rtrim(s1.caser)) as caser,s1.entries ,
	   s1.released ,s1.posted,s1.fixrate ,s1.extamt,ltrim(rtrim(s1.extser)) as extser,
	   ltrim(rtrim(s1.pricetp)) as pricetp,s1.ischeque,ltrim(rtrim(s1.chkno)) as chkno,ltrim(rtrim(s1.chkdate)) as chkdate,ltrim(rtrim(s1.lastupdt)) as lastupdt,
	   s1.jvgenrt ,s1.cccommsn ,s1.belowbal ,ltrim(rtrim(s1.fcy2)) as fcy2,s1.ccpayment ,
	   s1.rplsamt ,s1.pdother ,ltrim(rtrim(s1.slcode)) as slcode ,s1.prpaidamt,s1.instldays,
	   s1.instflag ,s1.slcmnd ,s1.inv_printed,s1.bendit,s1.modified ,s1.rqstorder  ,
	   s1.rqststld ,ltrim(rtrim(s1.carrier)) as carrier ,s1.rcvdtrn,ltrim(rtrim(s1.usrid)) as usrid ,ltrim(rtrim(s1.address)) as address ,s1.suspend ,
	   s1.rtnref ,s1.ispurchase ,s1.stkjvno,s1.posinv ,s1.sanedcrd_amt ,
	   s1.rtncash_dfrpl,s1.invlocked ,ltrim(rtrim(s1.remarks2)) as remarks2 ,ltrim(rtrim(s1.remarks)) as remarks ,
	   s1.vat_amt_rcvd ,s1.taxfree_sales ,ltrim(rtrim(s1.clnt_taxcode)) AS clnt_taxcode ,
	   ltrim(rtrim(s1.clnt_kind)) as clnt_kind ,s1.hlldscnt,s1.sysno ,s1.No_round_nm ,s1.PriceVatType ,
	   s1.smssent,s1.stcpay_amt ,s1.fc2lcamt ,s1.qitaf_amt ,s1.whlslinv,
       s1.fsh_printed,s1.vat_percent ,s1.fqtyval,s1.datetime_stamp ,
	   s1.discountedBill,ltrim(rtrim(s1.Fusrprintinv)) as Fusrprintinv, s15.transportamt,s15.transport_vat,s15.transportOnUs,' ' as split1, ltrim(rtrim(s2.slcenter)) as  slcenter,ltrim(rtrim(s8.name)) as name,
	   ltrim(rtrim(s2.company)) as company ,ltrim(rtrim(s2.invtype)) as invtype ,s2.ref as reff ,ltrim(rtrim(s2.invdate)) as invdate ,ltrim(rtrim(s2.itemno)) as itemno ,
	   ltrim(rtrim(s2.unicode)) as unicode ,s2.qty ,s2.fqty ,s2.price ,s2.discpc ,
	   s2.cost ,s2.ds_acfm,s2.sl_acfm,ltrim(rtrim(s2.gclass)) as gclass ,ltrim(rtrim(s2.custno)) as custno,
	   ltrim(rtrim(s2.fcy)) as fcy ,ltrim(rtrim(s2.barcode)) as barcode ,s2.imfcval ,ltrim(rtrim(s2.pack)) as pack ,
	   ltrim(rtrim(s14.tb_ltext)) as TaxExemptionReason,ltrim(rtrim(s14.tb_serial)) as TaxExemptionReasonCode,ltrim(rtrim(s6.standard_unit_code)) as  standard_unit_code, 
	   s2.pkqty,ltrim(rtrim(s2.shadd)) as shadd ,s2.shdpk,s2.shdqty,s2.frtqty ,
	   s2.rtnqty ,ltrim(rtrim(s2.whno)) as whno,ltrim(rtrim(s2.cmbkey)) as cmbkey ,s2.folio,s2.rplct_post ,
	   s2.sold_item_status,ltrim(rtrim(s2.Taxtype)) as Taxtype ,s2.ps_item_vat,s2.dsc_amt,' ' as split2 ,
       ltrim(rtrim(s3.company)) as company , ltrim(rtrim(s3.invtype)) as invtype,s3.ref as reff , ltrim(rtrim(s3.InvoiceTypeCode)) as InvoiceTypeCode,
       ltrim(rtrim(s3.tax_invoice_type)) as tax_invoice_type, s3.uuid,s3.previousInvoiceHash ,s3.QRvalue, ltrim(rtrim(s3.Order_ref_id)) as Order_ref_id, ltrim(rtrim(s3.ContractDocRef)) as ContractDocRef ,
       ltrim(rtrim(s3.PaymentType)) as PaymentType,ltrim(rtrim(s3.InvoiceCounterValue)) as InvoiceCounterValue,ltrim(rtrim(s3.InvoiceTransactionCode)) as InvoiceTransactionCode, 
	   ltrim(rtrim(s3.DebitCreditReason)) as DebitCreditReason, s3.CurrentInvoiceHash,s3.LatestDeliveryDate,ltrim(rtrim(s3.ExemptionReason)) as ExemptionReason,ltrim(rtrim(s3.ExemptionCode)) as ExemptionCode, '' as split3 ,
       ltrim(rtrim(s4.cu_name)) as cu_name,ltrim(rtrim(s4.cu_company)) as cu_company,ltrim(rtrim(s4.cu_code)) as cu_code,ltrim(rtrim(s4.cu_class)) as cu_class,ltrim(rtrim(s4.cu_addrs)) as cu_addrs,
	   ltrim(rtrim(s4.cu_tel)) as cu_tel,ltrim(rtrim(s4.cu_fax)) as cu_fax ,ltrim(rtrim(s4.cu_tlx)) as cu_tlx,ltrim(rtrim(s4.cu_email)) as cu_email, ltrim(rtrim(s4.cu_cntactp)) as cu_cntactp,
	   ltrim(rtrim(s4.cu_title)) as cu_title,s4.cu_crlmt,s4.cu_pymnt,s4.cu_status,s4.cu_opnbal ,
	   s4.cu_curbal,ltrim(rtrim(s4.cf_fcy)) as cf_fcy,ltrim(rtrim(s4.cf_opnfcy)) as cf_opnfcy,ltrim(rtrim(s4.cf_curfcy)) as cf_curfcy,ltrim(rtrim(s4.cu_xrf)) as cu_xrf,s4.cu_alwcr,
	   ltrim(rtrim(s4.cu_ctlser)) as cu_ctlser,ltrim(rtrim(s4.lastupdt)) as lastupdt,s4.cu_lcaloc,s4.cu_fcaloc,s4.cu_instlmnt,
	   s4.cu_instldays,s4.cu_install ,s4.modified,s4.cmncode,ltrim(rtrim(s4.cu_lname)) as cu_lname ,ltrim(rtrim(s4.cu_city)) as cu_city,
	   ltrim(rtrim(s4.cu_type)) as cu_type,ltrim(rtrim(s4.cu_laddrs)) as cu_laddrs,ltrim(rtrim(s4.cu_carrier)) as cu_carrier,ltrim(rtrim(s4.cu_mobile)) as cu_mobile,ltrim(rtrim(s4.section)) as section,s4.cu_sendsms,
       s4.cu_onlycsh,ltrim(rtrim(s4.clnt_taxcode)) as clnt_taxcode  ,s4.taxfree,ltrim(rtrim(s4.cu_kind)) as cu_kind,s4.exduplimit,s4.individual_clnt,s4.cu_invdsc,ltrim(rtrim(s4.slcode)) as slcode,
       s4.lst_inv_excd_duedate,' ' as split4,ltrim(rtrim(s5.cu_company)) as cu_company,ltrim(rtrim(s5.cu_code)) as cu_code,ltrim(rtrim(s5.Other_Scheme_Type)) as Other_Scheme_Type,ltrim(rtrim(s5.cf_fcy)) as cf_fcy,
	   ltrim(rtrim(s5.district)) as district,ltrim(rtrim(s5.district_l)) as district_l,ltrim(rtrim(s5.city_text)) as city_text,ltrim(rtrim(s5.city_text_l)) as city_text_l,s5.country_code,
	   ltrim(rtrim(s5.postal_code)) as postal_code ,ltrim(rtrim(s5.Other_id_SchemeID)) as Other_id_SchemeID,ltrim(rtrim(s5.bldg_no)) as bldg_no,ltrim(rtrim(s9.standard_country_code)) as standard_country_code ,
       ltrim(rtrim(s5.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s5.street_name)) as street_name,ltrim(rtrim(s5.street_name_l)) as street_name_l,ltrim(rtrim(s5.area_name)) as area_name,ltrim(rtrim(s5.area_name_l)) as area_name_l,
	   ltrim(rtrim(s5.extra_address_no)) as extra_address_no,ltrim(rtrim(s5.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s5.street_name2)) as street_name2,ltrim(rtrim(s5.street_name2_l)) as street_name2_l,ltrim(rtrim(s5.Group_VAT_ID)) as Group_VAT_ID,' ' as split5,
       ltrim(rtrim(s11.dp_name)) as dp_name,ltrim(rtrim(s11.dp_brno)) as dp_brno,ltrim(rtrim(s11.dp_dept)) as dp_dept,ltrim(rtrim(s11.dp_cashser)) as dp_cashser,ltrim(rtrim(s11.dp_cslser)) as dp_cslser,
	   ltrim(rtrim(s11.dp_oslser)) as dp_oslser,ltrim(rtrim(s11.dp_rcslser)) as dp_rcslser,ltrim(rtrim(s11.dp_roslser)) as dp_roslser,ltrim(rtrim(s11.dp_custser)) as dp_custser,ltrim(rtrim(s11.dp_expser)) as dp_expser,
	   s11.dp_okdiff,ltrim(rtrim(s11.dp_diffser)) as dp_diffser,ltrim(rtrim(s11.dp_mainwh)) as dp_mainwh,ltrim(rtrim(s11.dp_rtrnwh)) as dp_rtrnwh,ltrim(rtrim(s11.lastupdt)) as lastupdt,ltrim(rtrim(s11.dp_comp)) as dp_comp,s11.dp_fccrdt,s11.nochg_print,
       s11.modified,ltrim(rtrim(s11.srcst)) as srcst,ltrim(rtrim(s11.cstcode)) as cstcode,ltrim(rtrim(s11.dp_crdcardac)) as dp_crdcardac,ltrim(rtrim(s11.Other_Scheme_Type)) as Other_Scheme_Type ,ltrim(rtrim(s11.dp_rplsac)) as dp_rplsac,
	   ltrim(rtrim(s11.dp_cardcomm)) as dp_cardcomm,ltrim(rtrim(s11.dp_lname)) as dp_lname,s11.slwhsrc,ltrim(rtrim(s11.prpaidcrdac)) as prpaidcrdac,s11.FRC_CRSL_FC,s11.inv_form_no,
	   ltrim(rtrim(s11.sc_code)) as sc_code,ltrim(rtrim(s11.sanedcrd_act)) as sanedcrd_act,s11.no_of_invCopies,ltrim(rtrim(s11.custody_ac)) as custody_ac,ltrim(rtrim(s11.vat_rcvd_act)) as vat_rcvd_act,
	   ltrim(rtrim(s11.stcpay_act)) as stcpay_act,s11.suspended,ltrim(rtrim(s11.qitaf_act)) as qitaf_act,ltrim(rtrim(s11.slscmnact)) as slscmnact,ltrim(rtrim(s11.webcmnact)) as webcmnact,ltrim(rtrim(s11.tprtexpact)) as tprtexpact,
	   ltrim(rtrim(s11.bldg_no)) as bldg_no,ltrim(rtrim(s11.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s11.street_name)) as street_name,ltrim(rtrim(s11.street_name_l)) as street_name_l,ltrim(rtrim(s11.area_name)) as area_name,ltrim(rtrim(s11.area_name_l)) as area_name_l,
	   ltrim(rtrim(s11.extra_address_no)) as extra_address_no,ltrim(rtrim(s11.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s11.district)) as district,ltrim(rtrim(s11.district_l)) as district_l,ltrim(rtrim(s11.city_text)) as city_text,
       ltrim(rtrim(s11.city_text_l)) as city_text_l,ltrim(rtrim(s11.street_name2)) as street_name2,ltrim(rtrim(s11.street_name2_l)) as street_name2_l,ltrim(rtrim(s11.postal_code)) as postal_code ,ltrim(rtrim(s11.Other_id_SchemeID)) as Other_id_SchemeID,
	   ltrim(rtrim(s11.Group_VAT_ID)) as Group_VAT_ID ,s11.country_code,' ' as split6 ,
       ltrim(rtrim(s12.calcomp)) as calcomp , ltrim(rtrim(s12.calname)) as calname, s12.yrclosed, s12.sysno, s12.vat_percent, ltrim(rtrim(s12.vat_start)) as vat_start, 
	   ltrim(rtrim(s12.taxcode)) as taxcode , s12.pricevattype , s12.vatregtype, s12.vat_clc_mthd, s12.Is_E_inv, s12.new_resturant_sys,ltrim(rtrim(s12.Group_VAT_ID)) as Group_VAT_ID,' ' as split7
       from sales_hd s1                 with(nolock) 
       left join sales_dt s2            with(nolock) on s1.company = s2.company and s1.slcenter = s2.slcenter and s1.invtype = s2.invtype and s1.ref = s2.ref 
       left join sales_ei s3            with(nolock) on s1.company = s3.company and s1.invtype =s3.invtype and s1.ref =s3.ref
       left join customer s4            with(nolock) on s1.company = s4.cu_company and s1.custno = s4.cu_code and s1.fcy = s4.cf_fcy
       left join customer_ei s5         with(nolock) on s4.cu_company=s5.cu_company and s4.cu_code = s5.cu_code and s4.cf_fcy = s5.cf_fcy
       left join orpacking s6           with(nolock) on s2.pack = s6.pack_id
       left join glcurr s7              with(nolock) on s1.fcy = s7.curcode
       left join stitems s8             with(nolock) on s2.itemno = s8.itemno
       left join orcountry s9           with(nolock) on s5.country_code = s9.country_id
       left join stbranch s10           with(nolock) on s10.company = @companyid and s1.company = s10.brnno
       left join salecntr s11           with(nolock) on s1.company = s11.dp_brno and s1.slcenter = s11.dp_dept
       left join sysdb.dbo.glcalend s12 with(nolock) on s10.company = s12.calcomp
       left join stitmphoto s13         with(nolock) on s2.itemno = s13.itemno and s2.unicode = s13.unicode 
       left join sysdb.dbo.systbl s14   with(nolock) on s13.exemption_reason_code = s14.tb_serial 
       left join slinvexp s15           with(nolock) on s1.company = s15.company and s1.invtype = s15.invtype and s1.ref = s15.ref
       where  s12.calcomp=@companyid and s12.yrcode=@yrcode and s1.company =@branch and s1.slcenter =@salecenter and s1.invtype=@invtype and s1.ref =@reff 
       order by s2.folio";
					#endregion
					
					#region query for details
					// Text for invtype "21" and "22", read from sales_dh and sales_dd. The line
					// join requires dscqty > 0, so lines with zero or negative dscqty are dropped
					// while the header still returns. qty and price are taken from dscqty and
					// dscprice. A positive extamt is reported as 0, e.g. 50 becomes 0 while -20
					// stays -20. remarks carries custnm and rtnref carries jvref. invdspc, discpc,
					// prpaidamt and No_round_nm are not selected, so those properties keep their
					// defaults.
					string strDetails = @"select ltrim(rtrim(s1.slcenter)) as slcenter ,ltrim(rtrim(s1.branch)) as branch,ltrim(rtrim(s1.company)) as company ,ltrim(rtrim(s1.invtype)) as invtype ,
       s1.ref as reff ,ltrim(rtrim(s1.invdate)) as invdate ,ltrim(rtrim(s1.custno)) as custno,ltrim(rtrim(s1.custnm)) as custnm ,
	   ltrim(rtrim(s1.glser)) as glser,ltrim(rtrim(s1.dsctype)) as dsctype ,s1.pstmode ,ltrim(rtrim(s1.fcy)) as fcy ,
	   ltrim(rtrim(iif(s1.fcy ='' ,s12.lcl_fcy_standard,s7.standard_fcy_code))) as standard_fcy_code , s1.fcyrate ,
	   ltrim(rtrim(s1.duedate)) as duedate,s1.invttl ,s1.invcst,
	   s1.valafds,s1.invpaid ,ltrim(rtrim(s1.caser)) as caser,s1.entries ,
	   s1.released ,s1.posted,s1.fixrate,iif(s1.extamt >0 , 0 ,s1.extamt)as extamt ,ltrim(rtrim(s1.extser)) as extser,
	   ltrim(rtrim(s1.pricetp)) as pricetp,s1.ischeque,ltrim(rtrim(s1.chkno)) as chkno,ltrim(rtrim(s1.chkdate)) as chkdate,ltrim(rtrim(s1.lastupdt)) as lastupdt,
	   s1.jvgenrt ,s1.cccommsn ,s1.belowbal ,ltrim(rtrim(s1.fcy2)) as fcy2,s1.ccpayment ,
	   s1.rplsamt ,s1.pdother ,ltrim(rtrim(s1.slcode)) as slcode ,s1.instldays,
	   s1.instflag ,s1.slcmnd ,s1.inv_printed,s1.bendit,s1.modified ,s1.rqstorder  ,
	   s1.rqststld ,ltrim(rtrim(s1.carrier)) as carrier ,s1.rcvdtrn,ltrim(rtrim(s1.usrid)) as usrid ,ltrim(rtrim(s1.address)) as address ,s1.suspend ,
	   s1.ispurchase ,s1.stkjvno,s1.posinv ,
	   ltrim(rtrim(s1.custnm)) as remarks ,
	   s1.vat_amt_rcvd ,s1.taxfree_sales ,ltrim(rtrim(s1.clnt_taxcode)) AS clnt_taxcode ,
	   ltrim(rtrim(s1.clnt_kind)) as clnt_kind ,s1.PriceVatType ,
       s1.vat_percent ,s1.datetime_stamp , s1.jvref as rtnref  ,' ' as split1, ltrim(rtrim(s2.slcenter)) as  slcenter,ltrim(rtrim(s8.name)) as name,
	   ltrim(rtrim(s2.company)) as company ,ltrim(rtrim(s2.invtype)) as invtype ,s2.ref as reff ,ltrim(rtrim(s2.invdate)) as invdate ,ltrim(rtrim(s2.itemno)) as itemno ,
	   ltrim(rtrim(s2.unicode)) as unicode ,s2.dscqty as qty,s2.fqty ,s2.dscprice as price,
	   s2.cost ,s2.ds_acfm,s2.sl_acfm,ltrim(rtrim(s2.gclass)) as gclass ,ltrim(rtrim(s2.custno)) as custno,
	   ltrim(rtrim(s2.fcy)) as fcy ,ltrim(rtrim(s2.barcode)) as barcode ,s2.imfcval ,ltrim(rtrim(s2.pack)) as pack ,
	   ltrim(rtrim(s14.tb_ltext)) as TaxExemptionReason,ltrim(rtrim(s14.tb_serial)) as TaxExemptionReasonCode,ltrim(rtrim(s6.standard_unit_code)) as  standard_unit_code, 
	   s2.pkqty,ltrim(rtrim(s2.shadd)) as shadd ,s2.shdpk,s2.shdqty,s2.frtqty ,
	   s2.rtnqty ,ltrim(rtrim(s2.whno)) as whno,ltrim(rtrim(s2.cmbkey)) as cmbkey ,s2.folio,s2.rplct_post ,
	   ltrim(rtrim(s2.Taxtype)) as Taxtype ,' ' as split2 ,
       ltrim(rtrim(s3.company)) as company , ltrim(rtrim(s3.invtype)) as invtype,s3.ref as reff , ltrim(rtrim(s3.InvoiceTypeCode)) as InvoiceTypeCode,
       ltrim(rtrim(s3.tax_invoice_type)) as tax_invoice_type, s3.uuid,s3.previousInvoiceHash ,s3.QRvalue, ltrim(rtrim(s3.Order_ref_id)) as Order_ref_id, ltrim(rtrim(s3.ContractDocRef)) as ContractDocRef ,
       ltrim(rtrim(s3.PaymentType)) as PaymentType,ltrim(rtrim(s3.InvoiceCounterValue)) as InvoiceCounterValue,ltrim(rtrim(s3.InvoiceTransactionCode)) as InvoiceTransactionCode, 
	   ltrim(rtrim(s3.DebitCreditReason)) as DebitCreditReason, s3.CurrentInvoiceHash,s3.LatestDeliveryDate, ltrim(rtrim(s3.ExemptionReason)) as ExemptionReason,ltrim(rtrim(s3.ExemptionCode)) as ExemptionCode, '' as split3 ,
       ltrim(rtrim(s4.cu_name)) as cu_name,ltrim(rtrim(s4.cu_company)) as cu_company,ltrim(rtrim(s4.cu_code)) as cu_code,ltrim(rtrim(s4.cu_class)) as cu_class,ltrim(rtrim(s4.cu_addrs)) as cu_addrs,
	   ltrim(rtrim(s4.cu_tel)) as cu_tel,ltrim(rtrim(s4.cu_fax)) as cu_fax ,ltrim(rtrim(s4.cu_tlx)) as cu_tlx,ltrim(rtrim(s4.cu_email)) as cu_email, ltrim(rtrim(s4.cu_cntactp)) as cu_cntactp,
	   ltrim(rtrim(s4.cu_title)) as cu_title,s4.cu_crlmt,s4.cu_pymnt,s4.cu_status,s4.cu_opnbal ,
	   s4.cu_curbal,ltrim(rtrim(s4.cf_fcy)) as cf_fcy,ltrim(rtrim(s4.cf_opnfcy)) as cf_opnfcy,ltrim(rtrim(s4.cf_curfcy)) as cf_curfcy,ltrim(rtrim(s4.cu_xrf)) as cu_xrf,s4.cu_alwcr,
	   ltrim(rtrim(s4.cu_ctlser)) as cu_ctlser,ltrim(rtrim(s4.lastupdt)) as lastupdt,s4.cu_lcaloc,s4.cu_fcaloc,s4.cu_instlmnt,
	   s4.cu_instldays,s4.cu_install ,s4.modified,s4.cmncode,ltrim(rtrim(s4.cu_lname)) as cu_lname ,ltrim(rtrim(s4.cu_city)) as cu_city,
	   ltrim(rtrim(s4.cu_type)) as cu_type,ltrim(rtrim(s4.cu_laddrs)) as cu_laddrs,ltrim(rtrim(s4.cu_carrier)) as cu_carrier,ltrim(rtrim(s4.cu_mobile)) as cu_mobile,ltrim(rtrim(s4.section)) as section,s4.cu_sendsms,
       s4.cu_onlycsh,ltrim(rtrim(s4.clnt_taxcode)) as clnt_taxcode  ,s4.taxfree,ltrim(rtrim(s4.cu_kind)) as cu_kind,s4.exduplimit,s4.individual_clnt,s4.cu_invdsc,ltrim(rtrim(s4.slcode)) as slcode,
       s4.lst_inv_excd_duedate,' ' as split4,ltrim(rtrim(s5.cu_company)) as cu_company,ltrim(rtrim(s5.cu_code)) as cu_code,ltrim(rtrim(s5.Other_Scheme_Type)) as Other_Scheme_Type,ltrim(rtrim(s5.cf_fcy)) as cf_fcy,
	   ltrim(rtrim(s5.district)) as district,ltrim(rtrim(s5.district_l)) as district_l,ltrim(rtrim(s5.city_text)) as city_text,ltrim(rtrim(s5.city_text_l)) as city_text_l,s5.country_code,
	   ltrim(rtrim(s5.postal_code)) as postal_code ,ltrim(rtrim(s5.Other_id_SchemeID)) as Other_id_SchemeID,ltrim(rtrim(s5.bldg_no)) as bldg_no,ltrim(rtrim(s9.standard_country_code)) as standard_country_code ,
       ltrim(rtrim(s5.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s5.street_name)) as street_name,ltrim(rtrim(s5.street_name_l)) as street_name_l,ltrim(rtrim(s5.area_name)) as area_name,ltrim(rtrim(s5.area_name_l)) as area_name_l,
	   ltrim(rtrim(s5.extra_address_no)) as extra_address_no,ltrim(rtrim(s5.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s5.street_name2)) as street_name2,ltrim(rtrim(s5.street_name2_l)) as street_name2_l,ltrim(rtrim(s5.Group_VAT_ID)) as Group_VAT_ID,' ' as split5,
       ltrim(rtrim(s11.dp_name)) as dp_name,ltrim(rtrim(s11.dp_brno)) as dp_brno,ltrim(rtrim(s11.dp_dept)) as dp_dept,ltrim(rtrim(s11.dp_cashser)) as dp_cashser,ltrim(rtrim(s11.dp_cslser)) as dp_cslser,
	   ltrim(rtrim(s11.dp_oslser)) as dp_oslser,ltrim(rtrim(s11.dp_rcslser)) as dp_rcslser,ltrim(rtrim(s11.dp_roslser)) as dp_roslser,ltrim(rtrim(s11.dp_custser)) as dp_custser,ltrim(rtrim(s11.dp_expser)) as dp_expser,
	   s11.dp_okdiff,ltrim(rtrim(s11.dp_diffser)) as dp_diffser,ltrim(rtrim(s11.dp_mainwh)) as dp_mainwh,ltrim(rtrim(s11.dp_rtrnwh)) as dp_rtrnwh,ltrim(rtrim(s11.lastupdt)) as lastupdt,ltrim(rtrim(s11.dp_comp)) as dp_comp,s11.dp_fccrdt,s11.nochg_print,
       s11.modified,ltrim(rtrim(s11.srcst)) as srcst,ltrim(rtrim(s11.cstcode)) as cstcode,ltrim(rtrim(s11.dp_crdcardac)) as dp_crdcardac,ltrim(rtrim(s11.Other_Scheme_Type)) as Other_Scheme_Type ,ltrim(rtrim(s11.dp_rplsac)) as dp_rplsac,
	   ltrim(rtrim(s11.dp_cardcomm)) as dp_cardcomm,ltrim(rtrim(s11.dp_lname)) as dp_lname,s11.slwhsrc,ltrim(rtrim(s11.prpaidcrdac)) as prpaidcrdac,s11.FRC_CRSL_FC,s11.inv_form_no,
	   ltrim(rtrim(s11.sc_code)) as sc_code,ltrim(rtrim(s11.sanedcrd_act)) as sanedcrd_act,s11.no_of_invCopies,ltrim(rtrim(s11.custody_ac)) as custody_ac,ltrim(rtrim(s11.vat_rcvd_act)) as vat_rcvd_act,
	   ltrim(rtrim(s11.stcpay_act)) as stcpay_act,s11.suspended,ltrim(rtrim(s11.qitaf_act)) as qitaf_act,ltrim(rtrim(s11.slscmnact)) as slscmnact,ltrim(rtrim(s11.webcmnact)) as webcmnact,ltrim(rtrim(s11.tprtexpact)) as tprtexpact,
	   ltrim(rtrim(s11.bldg_no)) as bldg_no,ltrim(rtrim(s11.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s11.street_name)) as street_name,ltrim(rtrim(s11.street_name_l)) as street_name_l,ltrim(rtrim(s11.area_name)) as area_name,ltrim(rtrim(s11.area_name_l)) as area_name_l,
	   ltrim(rtrim(s11.extra_address_no)) as extra_address_no,ltrim(rtrim(s11.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s11.district)) as district,ltrim(rtrim(s11.district_l)) as district_l,ltrim(rtrim(s11.city_text)) as city_text,
       ltrim(rtrim(s11.city_text_l)) as city_text_l,ltrim(rtrim(s11.street_name2)) as street_name2,ltrim(rtrim(s11.street_name2_l)) as street_name2_l,ltrim(rtrim(s11.postal_code)) as postal_code ,ltrim(rtrim(s11.Other_id_SchemeID)) as Other_id_SchemeID,
	   ltrim(rtrim(s11.Group_VAT_ID)) as Group_VAT_ID ,s11.country_code,' ' as split6 ,
       ltrim(rtrim(s12.calcomp)) as calcomp , ltrim(rtrim(s12.calname)) as calname, s12.yrclosed, s12.sysno, s12.vat_percent, ltrim(rtrim(s12.vat_start)) as vat_start, 
	   ltrim(rtrim(s12.taxcode)) as taxcode , s12.pricevattype , s12.vatregtype, s12.vat_clc_mthd, s12.Is_E_inv, s12.new_resturant_sys, ltrim(rtrim(s12.Group_VAT_ID)) as Group_VAT_ID ,' ' as split7
       from sales_dh s1                 with(nolock) 
       left join sales_dd s2            with(nolock) on s1.company = s2.company and s1.slcenter = s2.slcenter and s1.invtype = s2.invtype and s1.ref = s2.ref and s2.dscqty > 0 
       left join sales_ei s3            with(nolock) on s1.company = s3.company and s1.invtype =s3.invtype and s1.ref =s3.ref
       left join customer s4            with(nolock) on s1.company = s4.cu_company and s1.custno = s4.cu_code and s1.fcy = s4.cf_fcy
       left join customer_ei s5         with(nolock) on s4.cu_company=s5.cu_company and s4.cu_code = s5.cu_code and s4.cf_fcy = s5.cf_fcy
       left join orpacking s6           with(nolock) on s2.pack = s6.pack_id
       left join glcurr s7              with(nolock) on s1.fcy = s7.curcode
       left join stitems s8             with(nolock) on s2.itemno = s8.itemno
       left join orcountry s9           with(nolock) on s5.country_code = s9.country_id
       left join stbranch s10           with(nolock) on s10.company =@companyid and s1.company = s10.brnno
       left join salecntr s11           with(nolock) on s1.company = s11.dp_brno and s1.slcenter = s11.dp_dept
       left join sysdb.dbo.glcalend s12 with(nolock) on s10.company = s12.calcomp
       left join stitmphoto s13         with(nolock) on s2.itemno = s13.itemno and s2.unicode = s13.unicode 
       left join sysdb.dbo.systbl s14   with(nolock) on s13.exemption_reason_code = s14.tb_serial 
       where  s12.calcomp=@companyid and s12.yrcode=@yrcode and s1.company =@branch and s1.slcenter =@salecenter and s1.invtype=@invtype and s1.ref =@reff 
       order by s2.folio";
					#endregion
					
					#region query for tenants
					// Text for sysno 20. Header and lines are read as in the default text, but the
					// buyer comes from retenants and retenants_ei, reached through retrans_dt
					// where trtype equals the invoice type. Their columns are aliased to the cu_
					// names so the same Customer and Customer_ei mapping applies. Only name,
					// company, code, fcy, lname and clnt_taxcode of the tenant are selected.
					// Several retrans_dt rows for one invoice multiply the joined rows, and the
					// folio check in the map callback keeps each line once.
					string strTenants = @"select ltrim(rtrim(s1.slcenter)) as slcenter ,ltrim(rtrim(s1.branch)) as branch,ltrim(rtrim(s1.company)) as company ,ltrim(rtrim(s1.invtype)) as invtype ,
       s1.ref as reff ,ltrim(rtrim(s1.invdate)) as invdate ,ltrim(rtrim(s1.custno)) as custno,ltrim(rtrim(s1.custnm)) as custnm ,
	   ltrim(rtrim(s1.glser)) as glser,ltrim(rtrim(s1.dsctype)) as dsctype ,s1.pstmode ,ltrim(rtrim(s1.fcy)) as fcy ,
	   ltrim(rtrim(iif(s1.fcy ='' ,s12.lcl_fcy_standard,s7.standard_fcy_code))) as standard_fcy_code , s1.fcyrate ,
	   ltrim(rtrim(s1.duedate)) as duedate,s1.invttl ,s1.invcst, 
	   iif(s1.invdspc = 0 and s1.valafds>0, -1 , s1.invdspc) as invdspc,s1.invdsvl,
	   s1.valafds,s1.invpaid ,ltrim(rtrim(s1.caser)) as caser,s1.entries ,
	   s1.released ,s1.posted,s1.fixrate ,s1.extamt,ltrim(rtrim(s1.extser)) as extser,
	   ltrim(rtrim(s1.pricetp)) as pricetp,s1.ischeque,ltrim(rtrim(s1.chkno)) as chkno,ltrim(rtrim(s1.chkdate)) as chkdate,ltrim(rtrim(s1.lastupdt)) as lastupdt,
	   s1.jvgenrt ,s1.cccommsn ,s1.belowbal ,ltrim(rtrim(s1.fcy2)) as fcy2,s1.ccpayment ,
	   s1.rplsamt ,s1.pdother ,ltrim(rtrim(s1.slcode)) as slcode ,s1.prpaidamt,s1.instldays,
	   s1.instflag ,s1.slcmnd ,s1.inv_printed,s1.bendit,s1.modified ,s1.rqstorder  ,
	   s1.rqststld ,ltrim(rtrim(s1.carrier)) as carrier ,s1.rcvdtrn,ltrim(rtrim(s1.usrid)) as usrid ,ltrim(rtrim(s1.address)) as address ,s1.suspend ,
	   s1.rtnref ,s1.ispurchase ,s1.stkjvno,s1.posinv ,s1.sanedcrd_amt ,
	   s1.rtncash_dfrpl,s1.invlocked ,ltrim(rtrim(s1.remarks2)) as remarks2 ,ltrim(rtrim(s1.remarks)) as remarks ,
	   s1.vat_amt_rcvd ,s1.taxfree_sales ,ltrim(rtrim(s1.clnt_taxcode)) AS clnt_taxcode ,
	   ltrim(rtrim(s1.clnt_kind)) as clnt_kind ,s1.hlldscnt,s1.sysno ,s1.No_round_nm ,s1.PriceVatType ,
	   s1.smssent,s1.stcpay_amt ,s1.fc2lcamt ,s1.qitaf_amt ,s1.whlslinv,
       s1.fsh_printed,s1.vat_percent ,s1.fqtyval,s1.datetime_stamp ,
	   s1.discountedBill,ltrim(rtrim(s1.Fusrprintinv)) as Fusrprintinv, ' ' as split1, ltrim(rtrim(s2.slcenter)) as  slcenter,ltrim(rtrim(s8.name)) as name,
	   ltrim(rtrim(s2.company)) as company ,ltrim(rtrim(s2.invtype)) as invtype ,s2.ref as reff ,ltrim(rtrim(s2.invdate)) as invdate ,ltrim(rtrim(s2.itemno)) as itemno ,
	   ltrim(rtrim(s2.unicode)) as unicode ,s2.qty ,s2.fqty ,s2.price ,s2.discpc ,
	   s2.cost ,s2.ds_acfm,s2.sl_acfm,ltrim(rtrim(s2.gclass)) as gclass ,ltrim(rtrim(s2.custno)) as custno,
	   ltrim(rtrim(s2.fcy)) as fcy ,ltrim(rtrim(s2.barcode)) as barcode ,s2.imfcval ,ltrim(rtrim(s2.pack)) as pack ,
	   ltrim(rtrim(s14.tb_ltext)) as TaxExemptionReason,ltrim(rtrim(s14.tb_serial)) as TaxExemptionReasonCode,ltrim(rtrim(s6.standard_unit_code)) as  standard_unit_code, 
	   s2.pkqty,ltrim(rtrim(s2.shadd)) as shadd ,s2.shdpk,s2.shdqty,s2.frtqty ,
	   s2.rtnqty ,ltrim(rtrim(s2.whno)) as whno,ltrim(rtrim(s2.cmbkey)) as cmbkey ,s2.folio,s2.rplct_post ,
	   s2.sold_item_status,ltrim(rtrim(s2.Taxtype)) as Taxtype ,s2.ps_item_vat,s2.dsc_amt,' ' as split2 ,
       ltrim(rtrim(s3.company)) as company , ltrim(rtrim(s3.invtype)) as invtype,s3.ref as reff , ltrim(rtrim(s3.InvoiceTypeCode)) as InvoiceTypeCode,
       ltrim(rtrim(s3.tax_invoice_type)) as tax_invoice_type, s3.uuid,s3.previousInvoiceHash ,s3.QRvalue, ltrim(rtrim(s3.Order_ref_id)) as Order_ref_id, ltrim(rtrim(s3.ContractDocRef)) as ContractDocRef ,
       ltrim(rtrim(s3.PaymentType)) as PaymentType,ltrim(rtrim(s3.InvoiceCounterValue)) as InvoiceCounterValue,ltrim(rtrim(s3.InvoiceTransactionCode)) as InvoiceTransactionCode, 
	   ltrim(rtrim(s3.DebitCreditReason)) as DebitCreditReason, s3.CurrentInvoiceHash,s3.LatestDeliveryDate,ltrim(rtrim(s3.ExemptionReason)) as ExemptionReason,ltrim(rtrim(s3.ExemptionCode)) as ExemptionCode, '' as split3 ,
       ltrim(rtrim(s4.name)) as cu_name,ltrim(rtrim(s4.company)) as cu_company,ltrim(rtrim(s4.code)) as cu_code,
	   ltrim(rtrim(s4.fcy)) as cf_fcy,ltrim(rtrim(s4.lname)) as cu_lname,ltrim(rtrim(s4.clnt_taxcode)) as clnt_taxcode,
	   ' ' as split4,ltrim(rtrim(s5.company)) as cu_company,ltrim(rtrim(s5.code)) as cu_code,ltrim(rtrim(s5.Other_Scheme_Type)) as Other_Scheme_Type,ltrim(rtrim(s5.fcy)) as cf_fcy,
	   ltrim(rtrim(s5.district)) as district,ltrim(rtrim(s5.district_l)) as district_l,ltrim(rtrim(s5.city_text)) as city_text,ltrim(rtrim(s5.city_text_l)) as city_text_l,s5.country_code,
	   ltrim(rtrim(s5.postal_code)) as postal_code ,ltrim(rtrim(s5.Other_id_SchemeID)) as Other_id_SchemeID,ltrim(rtrim(s5.bldg_no)) as bldg_no,ltrim(rtrim(s9.standard_country_code)) as standard_country_code ,
       ltrim(rtrim(s5.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s5.street_name)) as street_name,ltrim(rtrim(s5.street_name_l)) as street_name_l,ltrim(rtrim(s5.area_name)) as area_name,ltrim(rtrim(s5.area_name_l)) as area_name_l,
	   ltrim(rtrim(s5.extra_address_no)) as extra_address_no,ltrim(rtrim(s5.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s5.street_name2)) as street_name2,ltrim(rtrim(s5.street_name2_l)) as street_name2_l,ltrim(rtrim(s5.Group_VAT_ID)) as Group_VAT_ID,' ' as split5,
       ltrim(rtrim(s11.dp_name)) as dp_name,ltrim(rtrim(s11.dp_brno)) as dp_brno,ltrim(rtrim(s11.dp_dept)) as dp_dept,ltrim(rtrim(s11.dp_cashser)) as dp_cashser,ltrim(rtrim(s11.dp_cslser)) as dp_cslser,
	   ltrim(rtrim(s11.dp_oslser)) as dp_oslser,ltrim(rtrim(s11.dp_rcslser)) as dp_rcslser,ltrim(rtrim(s11.dp_roslser)) as dp_roslser,ltrim(rtrim(s11.dp_custser)) as dp_custser,ltrim(rtrim(s11.dp_expser)) as dp_expser,
	   s11.dp_okdiff,ltrim(rtrim(s11.dp_diffser)) as dp_diffser,ltrim(rtrim(s11.dp_mainwh)) as dp_mainwh,ltrim(rtrim(s11.dp_rtrnwh)) as dp_rtrnwh,ltrim(rtrim(s11.lastupdt)) as lastupdt,ltrim(rtrim(s11.dp_comp)) as dp_comp,s11.dp_fccrdt,s11.nochg_print,
       s11.modified,ltrim(rtrim(s11.srcst)) as srcst,ltrim(rtrim(s11.cstcode)) as cstcode,ltrim(rtrim(s11.dp_crdcardac)) as dp_crdcardac,ltrim(rtrim(s11.Other_Scheme_Type)) as Other_Scheme_Type ,ltrim(rtrim(s11.dp_rplsac)) as dp_rplsac,
	   ltrim(rtrim(s11.dp_cardcomm)) as dp_cardcomm,ltrim(rtrim(s11.dp_lname)) as dp_lname,s11.slwhsrc,ltrim(rtrim(s11.prpaidcrdac)) as prpaidcrdac,s11.FRC_CRSL_FC,s11.inv_form_no,
	   ltrim(rtrim(s11.sc_code)) as sc_code,ltrim(rtrim(s11.sanedcrd_act)) as sanedcrd_act,s11.no_of_invCopies,ltrim(rtrim(s11.custody_ac)) as custody_ac,ltrim(rtrim(s11.vat_rcvd_act)) as vat_rcvd_act,
	   ltrim(rtrim(s11.stcpay_act)) as stcpay_act,s11.suspended,ltrim(rtrim(s11.qitaf_act)) as qitaf_act,ltrim(rtrim(s11.slscmnact)) as slscmnact,ltrim(rtrim(s11.webcmnact)) as webcmnact,ltrim(rtrim(s11.tprtexpact)) as tprtexpact,
	   ltrim(rtrim(s11.bldg_no)) as bldg_no,ltrim(rtrim(s11.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s11.street_name)) as street_name,ltrim(rtrim(s11.street_name_l)) as street_name_l,ltrim(rtrim(s11.area_name)) as area_name,ltrim(rtrim(s11.area_name_l)) as area_name_l,
	   ltrim(rtrim(s11.extra_address_no)) as extra_address_no,ltrim(rtrim(s11.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s11.district)) as district,ltrim(rtrim(s11.district_l)) as district_l,ltrim(rtrim(s11.city_text)) as city_text,
       ltrim(rtrim(s11.city_text_l)) as city_text_l,ltrim(rtrim(s11.street_name2)) as street_name2,ltrim(rtrim(s11.street_name2_l)) as street_name2_l,ltrim(rtrim(s11.postal_code)) as postal_code ,ltrim(rtrim(s11.Other_id_SchemeID)) as Other_id_SchemeID,
	   ltrim(rtrim(s11.Group_VAT_ID)) as Group_VAT_ID ,s11.country_code,' ' as split6 ,
       ltrim(rtrim(s12.calcomp)) as calcomp , ltrim(rtrim(s12.calname)) as calname, s12.yrclosed, s12.sysno, s12.vat_percent, ltrim(rtrim(s12.vat_start)) as vat_start, 
	   ltrim(rtrim(s12.taxcode)) as taxcode , s12.pricevattype , s12.vatregtype, s12.vat_clc_mthd, s12.Is_E_inv, s12.new_resturant_sys,ltrim(rtrim(s12.Group_VAT_ID)) as Group_VAT_ID,' ' as split7
       from sales_hd s1                 with(nolock) 
       left join sales_dt s2            with(nolock) on s1.company = s2.company and s1.slcenter = s2.slcenter and s1.invtype = s2.invtype and s1.ref = s2.ref 
       left join sales_ei s3            with(nolock) on s1.company = s3.company and s1.invtype =s3.invtype and s1.ref =s3.ref
       left join retrans_dt ss          with(nolock) on s1.company = ss.company and s1.invtype = ss.trtype and s1.ref = ss.ref 
       left join retenants s4            with(nolock) on ss.company = s4.company and ss.tenant_code = s4.code and ss.fcy = s4.fcy
       left join retenants_ei s5        with(nolock) on ss.company = s5.company and ss.tenant_code = s5.Code and ss.fcy = s5.fcy
       left join orpacking s6           with(nolock) on s2.pack = s6.pack_id
       left join glcurr s7              with(nolock) on s1.fcy = s7.curcode
       left join stitems s8             with(nolock) on s2.itemno = s8.itemno
       left join orcountry s9           with(nolock) on s5.country_code = s9.country_id
       left join stbranch s10           with(nolock) on s10.company = @companyid and s1.company = s10.brnno
       left join salecntr s11           with(nolock) on s1.company = s11.dp_brno and s1.slcenter = s11.dp_dept
       left join sysdb.dbo.glcalend s12 with(nolock) on s10.company = s12.calcomp
       left join stitmphoto s13         with(nolock) on s2.itemno = s13.itemno and s2.unicode = s13.unicode 
       left join sysdb.dbo.systbl s14   with(nolock) on s13.exemption_reason_code = s14.tb_serial 
       where  s12.calcomp=@companyid and s12.yrcode=@yrcode and s1.company =@branch and s1.slcenter =@salecenter and s1.invtype=@invtype and s1.ref =@reff 
       order by s2.folio";
					#endregion
					
					#region query for Supplier
					// Text for sysno 22. The buyer comes from supplier and supplier_ei, and the
					// line name from sales_dt.name instead of stitems. qty becomes itmweight
					// unless is_non_gold_item is nonzero, e.g. is_non_gold_item null or 0 with
					// itmweight 12.5 and qty 1 reports 12.5. discountedBill is not selected here.
					string strSupplier = @"select ltrim(rtrim(s1.slcenter)) as slcenter ,ltrim(rtrim(s1.branch)) as branch,ltrim(rtrim(s1.company)) as company ,ltrim(rtrim(s1.invtype)) as invtype ,
       s1.ref as reff ,ltrim(rtrim(s1.invdate)) as invdate ,ltrim(rtrim(s1.custno)) as custno,ltrim(rtrim(s1.custnm)) as custnm ,
	   ltrim(rtrim(s1.glser)) as glser,ltrim(rtrim(s1.dsctype)) as dsctype ,s1.pstmode ,ltrim(rtrim(s1.fcy)) as fcy ,
	   ltrim(rtrim(iif(s1.fcy ='' ,s12.lcl_fcy_standard,s7.standard_fcy_code))) as standard_fcy_code , s1.fcyrate ,
	   ltrim(rtrim(s1.duedate)) as duedate,s1.invttl ,s1.invcst, 
	   iif(s1.invdspc = 0 and s1.valafds>0, -1 , s1.invdspc) as invdspc,s1.invdsvl,
	   s1.valafds,s1.invpaid ,ltrim(rtrim(s1.caser)) as caser,s1.entries ,
	   s1.released ,s1.posted,s1.fixrate ,s1.extamt,ltrim(rtrim(s1.extser)) as extser,
	   ltrim(rtrim(s1.pricetp)) as pricetp,s1.ischeque,ltrim(rtrim(s1.chkno)) as chkno,ltrim(rtrim(s1.chkdate)) as chkdate,ltrim(rtrim(s1.lastupdt)) as lastupdt,
	   s1.jvgenrt ,s1.cccommsn ,s1.belowbal ,ltrim(rtrim(s1.fcy2)) as fcy2,s1.ccpayment ,
	   s1.rplsamt ,s1.pdother ,ltrim(rtrim(s1.slcode)) as slcode ,s1.prpaidamt,s1.instldays,
	   s1.instflag ,s1.slcmnd ,s1.inv_printed,s1.bendit,s1.modified ,s1.rqstorder  ,
	   s1.rqststld ,ltrim(rtrim(s1.carrier)) as carrier ,s1.rcvdtrn,ltrim(rtrim(s1.usrid)) as usrid ,ltrim(rtrim(s1.address)) as address ,s1.suspend ,
	   s1.rtnref ,s1.ispurchase ,s1.stkjvno,s1.posinv ,s1.sanedcrd_amt ,
	   s1.rtncash_dfrpl,s1.invlocked ,ltrim(rtrim(s1.remarks2)) as remarks2 ,ltrim(rtrim(s1.remarks)) as remarks ,
	   s1.vat_amt_rcvd ,s1.taxfree_sales ,ltrim(rtrim(s1.clnt_taxcode)) AS clnt_taxcode ,
	   ltrim(rtrim(s1.clnt_kind)) as clnt_kind ,s1.hlldscnt,s1.sysno ,s1.No_round_nm ,s1.PriceVatType ,
	   s1.smssent,s1.stcpay_amt ,s1.fc2lcamt ,s1.qitaf_amt ,s1.whlslinv,
       s1.fsh_printed,s1.vat_percent ,s1.fqtyval,s1.datetime_stamp ,
	   ltrim(rtrim(s1.Fusrprintinv)) as Fusrprintinv,' ' as split1, ltrim(rtrim(s2.slcenter)) as  slcenter,ltrim(rtrim(s2.name)) as name,
	   ltrim(rtrim(s2.company)) as company ,ltrim(rtrim(s2.invtype)) as invtype ,s2.ref as reff ,ltrim(rtrim(s2.invdate)) as invdate ,ltrim(rtrim(s2.itemno)) as itemno ,
	   ltrim(rtrim(s2.unicode)) as unicode ,iif(isnull(s2.is_non_gold_item,0)=0,s2.itmweight,s2.qty) as qty ,s2.fqty ,s2.price ,s2.discpc ,
	   s2.cost ,s2.ds_acfm,s2.sl_acfm,ltrim(rtrim(s2.gclass)) as gclass ,ltrim(rtrim(s2.custno)) as custno,
	   ltrim(rtrim(s2.fcy)) as fcy ,ltrim(rtrim(s2.barcode)) as barcode ,s2.imfcval ,ltrim(rtrim(s2.pack)) as pack ,
	   ltrim(rtrim(s14.tb_ltext)) as TaxExemptionReason,ltrim(rtrim(s14.tb_serial)) as TaxExemptionReasonCode,ltrim(rtrim(s6.standard_unit_code)) as  standard_unit_code, 
	   s2.pkqty,ltrim(rtrim(s2.shadd)) as shadd ,s2.shdpk,s2.shdqty,s2.frtqty ,
	   s2.rtnqty ,ltrim(rtrim(s2.whno)) as whno,ltrim(rtrim(s2.cmbkey)) as cmbkey ,s2.folio,s2.rplct_post ,
	   s2.sold_item_status,ltrim(rtrim(s2.Taxtype)) as Taxtype ,s2.ps_item_vat,s2.dsc_amt,' ' as split2 ,
       ltrim(rtrim(s3.company)) as company , ltrim(rtrim(s3.invtype)) as invtype,s3.ref as reff , ltrim(rtrim(s3.InvoiceTypeCode)) as InvoiceTypeCode,
       ltrim(rtrim(s3.tax_invoice_type)) as tax_invoice_type, s3.uuid,s3.previousInvoiceHash ,s3.QRvalue, ltrim(rtrim(s3.Order_ref_id)) as Order_ref_id, ltrim(rtrim(s3.ContractDocRef)) as ContractDocRef ,
       ltrim(rtrim(s3.PaymentType)) as PaymentType,ltrim(rtrim(s3.InvoiceCounterValue)) as InvoiceCounterValue,ltrim(rtrim(s3.InvoiceTransactionCode)) as InvoiceTransactionCode, 
	   ltrim(rtrim(s3.DebitCreditReason)) as DebitCreditReason, s3.CurrentInvoiceHash,s3.LatestDeliveryDate,ltrim(rtrim(s3.ExemptionReason)) as ExemptionReason,ltrim(rtrim(s3.ExemptionCode)) as ExemptionCode, '' as split3 ,
       ltrim(rtrim(s4.cu_name)) as cu_name,ltrim(rtrim(s4.cu_company)) as cu_company,ltrim(rtrim(s4.cu_code)) as cu_code,ltrim(rtrim(s4.cu_class)) as cu_class,ltrim(rtrim(s4.cu_addrs)) as cu_addrs,
	   ltrim(rtrim(s4.cu_tel)) as cu_tel,ltrim(rtrim(s4.cu_fax)) as cu_fax ,ltrim(rtrim(s4.cu_tlx)) as cu_tlx,ltrim(rtrim(s4.cu_email)) as cu_email, ltrim(rtrim(s4.cu_cntactp)) as cu_cntactp,
	   ltrim(rtrim(s4.cu_title)) as cu_title,s4.cu_crlmt,s4.cu_pymnt,s4.cu_status,s4.cu_opnbal ,
	   s4.cu_curbal,ltrim(rtrim(s4.cf_fcy)) as cf_fcy,ltrim(rtrim(s4.cf_opnfcy)) as cf_opnfcy,ltrim(rtrim(s4.cf_curfcy)) as cf_curfcy,ltrim(rtrim(s4.cu_xrf)) as cu_xrf,s4.cu_alwcr,
	   ltrim(rtrim(s4.cu_ctlser)) as cu_ctlser,ltrim(rtrim(s4.lastupdt)) as lastupdt,s4.cu_lcaloc,s4.cu_fcaloc,
	   s4.modified,s4.cmncode,ltrim(rtrim(s4.cu_lname)) as cu_lname ,ltrim(rtrim(s4.cu_city)) as cu_city,
	   ltrim(rtrim(s4.cu_type)) as cu_type,ltrim(rtrim(s4.cu_laddrs)) as cu_laddrs,ltrim(rtrim(s4.cu_mobile)) as cu_mobile,ltrim(rtrim(s4.section)) as section,s4.cu_sendsms,
       s4.taxfree,ltrim(rtrim(s4.cu_kind)) as cu_kind,' ' as split4,
	   ltrim(rtrim(s5.cu_company)) as cu_company,ltrim(rtrim(s5.cu_code)) as cu_code,ltrim(rtrim(s5.Other_Scheme_Type)) as Other_Scheme_Type,ltrim(rtrim(s5.cf_fcy)) as cf_fcy,
	   ltrim(rtrim(s5.district)) as district,ltrim(rtrim(s5.district_l)) as district_l,ltrim(rtrim(s5.city_text)) as city_text,ltrim(rtrim(s5.city_text_l)) as city_text_l,s5.country_code,
	   ltrim(rtrim(s5.postal_code)) as postal_code ,ltrim(rtrim(s5.Other_id_SchemeID)) as Other_id_SchemeID,ltrim(rtrim(s5.bldg_no)) as bldg_no,ltrim(rtrim(s9.standard_country_code)) as standard_country_code ,
       ltrim(rtrim(s5.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s5.street_name)) as street_name,ltrim(rtrim(s5.street_name_l)) as street_name_l,ltrim(rtrim(s5.area_name)) as area_name,ltrim(rtrim(s5.area_name_l)) as area_name_l,
	   ltrim(rtrim(s5.extra_address_no)) as extra_address_no,ltrim(rtrim(s5.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s5.street_name2)) as street_name2,ltrim(rtrim(s5.street_name2_l)) as street_name2_l,ltrim(rtrim(s5.Group_VAT_ID)) as Group_VAT_ID,' ' as split5,
       ltrim(rtrim(s11.dp_name)) as dp_name,ltrim(rtrim(s11.dp_brno)) as dp_brno,ltrim(rtrim(s11.dp_dept)) as dp_dept,ltrim(rtrim(s11.dp_cashser)) as dp_cashser,ltrim(rtrim(s11.dp_cslser)) as dp_cslser,
	   ltrim(rtrim(s11.dp_oslser)) as dp_oslser,ltrim(rtrim(s11.dp_rcslser)) as dp_rcslser,ltrim(rtrim(s11.dp_roslser)) as dp_roslser,ltrim(rtrim(s11.dp_custser)) as dp_custser,ltrim(rtrim(s11.dp_expser)) as dp_expser,
	   s11.dp_okdiff,ltrim(rtrim(s11.dp_diffser)) as dp_diffser,ltrim(rtrim(s11.dp_mainwh)) as dp_mainwh,ltrim(rtrim(s11.dp_rtrnwh)) as dp_rtrnwh,ltrim(rtrim(s11.lastupdt)) as lastupdt,ltrim(rtrim(s11.dp_comp)) as dp_comp,s11.dp_fccrdt,s11.nochg_print,
       s11.modified,ltrim(rtrim(s11.srcst)) as srcst,ltrim(rtrim(s11.cstcode)) as cstcode,ltrim(rtrim(s11.dp_crdcardac)) as dp_crdcardac,ltrim(rtrim(s11.Other_Scheme_Type)) as Other_Scheme_Type ,ltrim(rtrim(s11.dp_rplsac)) as dp_rplsac,
	   ltrim(rtrim(s11.dp_cardcomm)) as dp_cardcomm,ltrim(rtrim(s11.dp_lname)) as dp_lname,s11.slwhsrc,ltrim(rtrim(s11.prpaidcrdac)) as prpaidcrdac,s11.FRC_CRSL_FC,s11.inv_form_no,
	   ltrim(rtrim(s11.sc_code)) as sc_code,ltrim(rtrim(s11.sanedcrd_act)) as sanedcrd_act,s11.no_of_invCopies,ltrim(rtrim(s11.custody_ac)) as custody_ac,ltrim(rtrim(s11.vat_rcvd_act)) as vat_rcvd_act,
	   ltrim(rtrim(s11.stcpay_act)) as stcpay_act,s11.suspended,ltrim(rtrim(s11.qitaf_act)) as qitaf_act,
	   ltrim(rtrim(s11.bldg_no)) as bldg_no,ltrim(rtrim(s11.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s11.street_name)) as street_name,ltrim(rtrim(s11.street_name_l)) as street_name_l,ltrim(rtrim(s11.area_name)) as area_name,ltrim(rtrim(s11.area_name_l)) as area_name_l,
	   ltrim(rtrim(s11.extra_address_no)) as extra_address_no,ltrim(rtrim(s11.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s11.district)) as district,ltrim(rtrim(s11.district_l)) as district_l,ltrim(rtrim(s11.city_text)) as city_text,
       ltrim(rtrim(s11.city_text_l)) as city_text_l,ltrim(rtrim(s11.street_name2)) as street_name2,ltrim(rtrim(s11.street_name2_l)) as street_name2_l,ltrim(rtrim(s11.postal_code)) as postal_code ,ltrim(rtrim(s11.Other_id_SchemeID)) as Other_id_SchemeID,
	   ltrim(rtrim(s11.Group_VAT_ID)) as Group_VAT_ID ,s11.country_code,' ' as split6 ,
       ltrim(rtrim(s12.calcomp)) as calcomp , ltrim(rtrim(s12.calname)) as calname, s12.yrclosed, s12.sysno, s12.vat_percent, ltrim(rtrim(s12.vat_start)) as vat_start, 
	   ltrim(rtrim(s12.taxcode)) as taxcode , s12.pricevattype , s12.vatregtype, s12.vat_clc_mthd, s12.Is_E_inv, s12.new_resturant_sys,ltrim(rtrim(s12.Group_VAT_ID)) as Group_VAT_ID,' ' as split7
       from sales_hd s1                 with(nolock) 
       left join sales_dt s2            with(nolock) on s1.company = s2.company and s1.slcenter = s2.slcenter and s1.invtype = s2.invtype and s1.ref = s2.ref 
       left join sales_ei s3            with(nolock) on s1.company = s3.company and s1.invtype =s3.invtype and s1.ref =s3.ref
       left join supplier s4            with(nolock) on s1.company = s4.cu_company and s1.custno = s4.cu_code and s1.fcy = s4.cf_fcy
       left join supplier_ei s5         with(nolock) on s4.cu_company=s5.cu_company and s4.cu_code = s5.cu_code and s4.cf_fcy = s5.cf_fcy
       left join orpacking s6           with(nolock) on s2.pack = s6.pack_id
       left join glcurr s7              with(nolock) on s1.fcy = s7.curcode
       left join orcountry s9           with(nolock) on s5.country_code = s9.country_id
       left join stbranch s10           with(nolock) on s10.company = @companyid and s1.company = s10.brnno
       left join salecntr s11           with(nolock) on s1.company = s11.dp_brno and s1.slcenter = s11.dp_dept
       left join sysdb.dbo.glcalend s12 with(nolock) on s10.company = s12.calcomp
       left join stitmphoto s13         with(nolock) on s2.itemno = s13.itemno and s2.unicode = s13.unicode 
       left join sysdb.dbo.systbl s14   with(nolock) on s13.exemption_reason_code = s14.tb_serial 
       where  s12.calcomp=@companyid and s12.yrcode= @yrcode and s1.company =@branch and s1.slcenter =@salecenter and s1.invtype=@invtype and s1.ref = @reff
       order by s2.folio";
					#endregion
					
					#region query for item weight
					// Text for sysno 21. Buyer tables are customer and customer_ei as in the
					// default text. Line rules follow the supplier text: the name comes from
					// sales_dt, and qty is replaced by itmweight unless is_non_gold_item is
					// nonzero. Like the tenant and supplier texts it has no slinvexp join, so the
					// delivery fields stay at their defaults.
					string strWeight = @"select ltrim(rtrim(s1.slcenter)) as slcenter ,ltrim(rtrim(s1.branch)) as branch,ltrim(rtrim(s1.company)) as company ,ltrim(rtrim(s1.invtype)) as invtype ,
       s1.ref as reff ,ltrim(rtrim(s1.invdate)) as invdate ,ltrim(rtrim(s1.custno)) as custno,ltrim(rtrim(s1.custnm)) as custnm ,
	   ltrim(rtrim(s1.glser)) as glser,ltrim(rtrim(s1.dsctype)) as dsctype ,s1.pstmode ,ltrim(rtrim(s1.fcy)) as fcy ,
	   ltrim(rtrim(iif(s1.fcy ='' ,s12.lcl_fcy_standard,s7.standard_fcy_code))) as standard_fcy_code , s1.fcyrate ,
	   ltrim(rtrim(s1.duedate)) as duedate,s1.invttl ,s1.invcst, 
	   iif(s1.invdspc = 0 and s1.valafds>0, -1 , s1.invdspc) as invdspc,s1.invdsvl,
	   s1.valafds,s1.invpaid ,ltrim(rtrim(s1.caser)) as caser,s1.entries ,
	   s1.released ,s1.posted,s1.fixrate ,s1.extamt,ltrim(rtrim(s1.extser)) as extser,
	   ltrim(rtrim(s1.pricetp)) as pricetp,s1.ischeque,ltrim(rtrim(s1.chkno)) as chkno,ltrim(rtrim(s1.chkdate)) as chkdate,ltrim(rtrim(s1.lastupdt)) as lastupdt,
	   s1.jvgenrt ,s1.cccommsn ,s1.belowbal ,ltrim(rtrim(s1.fcy2)) as fcy2,s1.ccpayment ,
	   s1.rplsamt ,s1.pdother ,ltrim(rtrim(s1.slcode)) as slcode ,s1.prpaidamt,s1.instldays,
	   s1.instflag ,s1.slcmnd ,s1.inv_printed,s1.bendit,s1.modified ,s1.rqstorder  ,
	   s1.rqststld ,ltrim(rtrim(s1.carrier)) as carrier ,s1.rcvdtrn,ltrim(rtrim(s1.usrid)) as usrid ,ltrim(rtrim(s1.address)) as address ,s1.suspend ,
	   s1.rtnref ,s1.ispurchase ,s1.stkjvno,s1.posinv ,s1.sanedcrd_amt ,
	   s1.rtncash_dfrpl,s1.invlocked ,ltrim(rtrim(s1.remarks2)) as remarks2 ,ltrim(rtrim(s1.remarks)) as remarks ,
	   s1.vat_amt_rcvd ,s1.taxfree_sales ,ltrim(rtrim(s1.clnt_taxcode)) AS clnt_taxcode ,
	   ltrim(rtrim(s1.clnt_kind)) as clnt_kind ,s1.hlldscnt,s1.sysno ,s1.No_round_nm ,s1.PriceVatType ,
	   s1.smssent,s1.stcpay_amt ,s1.fc2lcamt ,s1.qitaf_amt ,s1.whlslinv,
       s1.fsh_printed,s1.vat_percent ,s1.fqtyval,s1.datetime_stamp ,
	   ltrim(rtrim(s1.Fusrprintinv)) as Fusrprintinv,' ' as split1, ltrim(rtrim(s2.slcenter)) as  slcenter,ltrim(rtrim(s2.name)) as name,
	   ltrim(rtrim(s2.company)) as company ,ltrim(rtrim(s2.invtype)) as invtype ,s2.ref as reff ,ltrim(rtrim(s2.invdate)) as invdate ,ltrim(rtrim(s2.itemno)) as itemno ,
	   ltrim(rtrim(s2.unicode)) as unicode ,iif(isnull(s2.is_non_gold_item,0)=0,s2.itmweight,s2.qty) as qty ,s2.fqty ,s2.price ,s2.discpc ,
	   s2.cost ,s2.ds_acfm,s2.sl_acfm,ltrim(rtrim(s2.gclass)) as gclass ,ltrim(rtrim(s2.custno)) as custno,
	   ltrim(rtrim(s2.fcy)) as fcy ,ltrim(rtrim(s2.barcode)) as barcode ,s2.imfcval ,ltrim(rtrim(s2.pack)) as pack ,
	   ltrim(rtrim(s14.tb_ltext)) as TaxExemptionReason,ltrim(rtrim(s14.tb_serial)) as TaxExemptionReasonCode,ltrim(rtrim(s6.standard_unit_code)) as  standard_unit_code, 
	   s2.pkqty,ltrim(rtrim(s2.shadd)) as shadd ,s2.shdpk,s2.shdqty,s2.frtqty ,
	   s2.rtnqty ,ltrim(rtrim(s2.whno)) as whno,ltrim(rtrim(s2.cmbkey)) as cmbkey ,s2.folio,s2.rplct_post ,
	   s2.sold_item_status,ltrim(rtrim(s2.Taxtype)) as Taxtype ,s2.ps_item_vat,s2.dsc_amt,' ' as split2 ,
       ltrim(rtrim(s3.company)) as company , ltrim(rtrim(s3.invtype)) as invtype,s3.ref as reff , ltrim(rtrim(s3.InvoiceTypeCode)) as InvoiceTypeCode,
       ltrim(rtrim(s3.tax_invoice_type)) as tax_invoice_type, s3.uuid,s3.previousInvoiceHash ,s3.QRvalue, ltrim(rtrim(s3.Order_ref_id)) as Order_ref_id, ltrim(rtrim(s3.ContractDocRef)) as ContractDocRef ,
       ltrim(rtrim(s3.PaymentType)) as PaymentType,ltrim(rtrim(s3.InvoiceCounterValue)) as InvoiceCounterValue,ltrim(rtrim(s3.InvoiceTransactionCode)) as InvoiceTransactionCode, 
	   ltrim(rtrim(s3.DebitCreditReason)) as DebitCreditReason, s3.CurrentInvoiceHash,s3.LatestDeliveryDate,ltrim(rtrim(s3.ExemptionReason)) as ExemptionReason,ltrim(rtrim(s3.ExemptionCode)) as ExemptionCode, '' as split3 ,
       ltrim(rtrim(s4.cu_name)) as cu_name,ltrim(rtrim(s4.cu_company)) as cu_company,ltrim(rtrim(s4.cu_code)) as cu_code,ltrim(rtrim(s4.cu_class)) as cu_class,ltrim(rtrim(s4.cu_addrs)) as cu_addrs,
	   ltrim(rtrim(s4.cu_tel)) as cu_tel,ltrim(rtrim(s4.cu_fax)) as cu_fax ,ltrim(rtrim(s4.cu_tlx)) as cu_tlx,ltrim(rtrim(s4.cu_email)) as cu_email, ltrim(rtrim(s4.cu_cntactp)) as cu_cntactp,
	   ltrim(rtrim(s4.cu_title)) as cu_title,s4.cu_crlmt,s4.cu_pymnt,s4.cu_status,s4.cu_opnbal ,
	   s4.cu_curbal,ltrim(rtrim(s4.cf_fcy)) as cf_fcy,ltrim(rtrim(s4.cf_opnfcy)) as cf_opnfcy,ltrim(rtrim(s4.cf_curfcy)) as cf_curfcy,ltrim(rtrim(s4.cu_xrf)) as cu_xrf,s4.cu_alwcr,
	   ltrim(rtrim(s4.cu_ctlser)) as cu_ctlser,ltrim(rtrim(s4.lastupdt)) as lastupdt,s4.cu_lcaloc,s4.cu_fcaloc,s4.cu_instlmnt,
	   s4.cu_instldays,s4.cu_install ,s4.modified,s4.cmncode,ltrim(rtrim(s4.cu_lname)) as cu_lname ,ltrim(rtrim(s4.cu_city)) as cu_city,
	   ltrim(rtrim(s4.cu_type)) as cu_type,ltrim(rtrim(s4.cu_laddrs)) as cu_laddrs,ltrim(rtrim(s4.cu_carrier)) as cu_carrier,ltrim(rtrim(s4.cu_mobile)) as cu_mobile,ltrim(rtrim(s4.section)) as section,s4.cu_sendsms,
       s4.cu_onlycsh,ltrim(rtrim(s4.clnt_taxcode)) as clnt_taxcode  ,s4.taxfree,ltrim(rtrim(s4.cu_kind)) as cu_kind,s4.individual_clnt,' ' as split4,
	   ltrim(rtrim(s5.cu_company)) as cu_company,ltrim(rtrim(s5.cu_code)) as cu_code,ltrim(rtrim(s5.Other_Scheme_Type)) as Other_Scheme_Type,ltrim(rtrim(s5.cf_fcy)) as cf_fcy,
	   ltrim(rtrim(s5.district)) as district,ltrim(rtrim(s5.district_l)) as district_l,ltrim(rtrim(s5.city_text)) as city_text,ltrim(rtrim(s5.city_text_l)) as city_text_l,s5.country_code,
	   ltrim(rtrim(s5.postal_code)) as postal_code ,ltrim(rtrim(s5.Other_id_SchemeID)) as Other_id_SchemeID,ltrim(rtrim(s5.bldg_no)) as bldg_no,ltrim(rtrim(s9.standard_country_code)) as standard_country_code ,
       ltrim(rtrim(s5.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s5.street_name)) as street_name,ltrim(rtrim(s5.street_name_l)) as street_name_l,ltrim(rtrim(s5.area_name)) as area_name,ltrim(rtrim(s5.area_name_l)) as area_name_l,
	   ltrim(rtrim(s5.extra_address_no)) as extra_address_no,ltrim(rtrim(s5.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s5.street_name2)) as street_name2,ltrim(rtrim(s5.street_name2_l)) as street_name2_l,ltrim(rtrim(s5.Group_VAT_ID)) as Group_VAT_ID,' ' as split5,
       ltrim(rtrim(s11.dp_name)) as dp_name,ltrim(rtrim(s11.dp_brno)) as dp_brno,ltrim(rtrim(s11.dp_dept)) as dp_dept,ltrim(rtrim(s11.dp_cashser)) as dp_cashser,ltrim(rtrim(s11.dp_cslser)) as dp_cslser,
	   ltrim(rtrim(s11.dp_oslser)) as dp_oslser,ltrim(rtrim(s11.dp_rcslser)) as dp_rcslser,ltrim(rtrim(s11.dp_roslser)) as dp_roslser,ltrim(rtrim(s11.dp_custser)) as dp_custser,ltrim(rtrim(s11.dp_expser)) as dp_expser,
	   s11.dp_okdiff,ltrim(rtrim(s11.dp_diffser)) as dp_diffser,ltrim(rtrim(s11.dp_mainwh)) as dp_mainwh,ltrim(rtrim(s11.dp_rtrnwh)) as dp_rtrnwh,ltrim(rtrim(s11.lastupdt)) as lastupdt,ltrim(rtrim(s11.dp_comp)) as dp_comp,s11.dp_fccrdt,s11.nochg_print,
       s11.modified,ltrim(rtrim(s11.srcst)) as srcst,ltrim(rtrim(s11.cstcode)) as cstcode,ltrim(rtrim(s11.dp_crdcardac)) as dp_crdcardac,ltrim(rtrim(s11.Other_Scheme_Type)) as Other_Scheme_Type ,ltrim(rtrim(s11.dp_rplsac)) as dp_rplsac,
	   ltrim(rtrim(s11.dp_cardcomm)) as dp_cardcomm,ltrim(rtrim(s11.dp_lname)) as dp_lname,s11.slwhsrc,ltrim(rtrim(s11.prpaidcrdac)) as prpaidcrdac,s11.FRC_CRSL_FC,s11.inv_form_no,
	   ltrim(rtrim(s11.sc_code)) as sc_code,ltrim(rtrim(s11.sanedcrd_act)) as sanedcrd_act,s11.no_of_invCopies,ltrim(rtrim(s11.custody_ac)) as custody_ac,ltrim(rtrim(s11.vat_rcvd_act)) as vat_rcvd_act,
	   ltrim(rtrim(s11.stcpay_act)) as stcpay_act,s11.suspended,ltrim(rtrim(s11.qitaf_act)) as qitaf_act,
	   ltrim(rtrim(s11.bldg_no)) as bldg_no,ltrim(rtrim(s11.bldg_no_l)) as bldg_no_l,ltrim(rtrim(s11.street_name)) as street_name,ltrim(rtrim(s11.street_name_l)) as street_name_l,ltrim(rtrim(s11.area_name)) as area_name,ltrim(rtrim(s11.area_name_l)) as area_name_l,
	   ltrim(rtrim(s11.extra_address_no)) as extra_address_no,ltrim(rtrim(s11.extra_address_no_l)) as extra_address_no_l,ltrim(rtrim(s11.district)) as district,ltrim(rtrim(s11.district_l)) as district_l,ltrim(rtrim(s11.city_text)) as city_text,
       ltrim(rtrim(s11.city_text_l)) as city_text_l,ltrim(rtrim(s11.street_name2)) as street_name2,ltrim(rtrim(s11.street_name2_l)) as street_name2_l,ltrim(rtrim(s11.postal_code)) as postal_code ,ltrim(rtrim(s11.Other_id_SchemeID)) as Other_id_SchemeID,
	   ltrim(rtrim(s11.Group_VAT_ID)) as Group_VAT_ID ,s11.country_code,' ' as split6 ,
       ltrim(rtrim(s12.calcomp)) as calcomp , ltrim(rtrim(s12.calname)) as calname, s12.yrclosed, s12.sysno, s12.vat_percent, ltrim(rtrim(s12.vat_start)) as vat_start, 
	   ltrim(rtrim(s12.taxcode)) as taxcode , s12.pricevattype , s12.vatregtype, s12.vat_clc_mthd, s12.Is_E_inv, s12.new_resturant_sys,ltrim(rtrim(s12.Group_VAT_ID)) as Group_VAT_ID,' ' as split7
       from sales_hd s1                 with(nolock) 
       left join sales_dt s2            with(nolock) on s1.company = s2.company and s1.slcenter = s2.slcenter and s1.invtype = s2.invtype and s1.ref = s2.ref 
       left join sales_ei s3            with(nolock) on s1.company = s3.company and s1.invtype =s3.invtype and s1.ref =s3.ref
       left join customer s4            with(nolock) on s1.company = s4.cu_company and s1.custno = s4.cu_code and s1.fcy = s4.cf_fcy
       left join customer_ei s5         with(nolock) on s4.cu_company=s5.cu_company and s4.cu_code = s5.cu_code and s4.cf_fcy = s5.cf_fcy
       left join orpacking s6           with(nolock) on s2.pack = s6.pack_id
       left join glcurr s7              with(nolock) on s1.fcy = s7.curcode
       left join orcountry s9           with(nolock) on s5.country_code = s9.country_id
       left join stbranch s10           with(nolock) on s10.company = @companyid and s1.company = s10.brnno
       left join salecntr s11           with(nolock) on s1.company = s11.dp_brno and s1.slcenter = s11.dp_dept
       left join sysdb.dbo.glcalend s12 with(nolock) on s10.company = s12.calcomp
       left join stitmphoto s13         with(nolock) on s2.itemno = s13.itemno and s2.unicode = s13.unicode 
       left join sysdb.dbo.systbl s14   with(nolock) on s13.exemption_reason_code = s14.tb_serial 
       where  s12.calcomp=@companyid and s12.yrcode=@yrcode and s1.company =@branch and s1.slcenter =@salecenter and s1.invtype=@invtype and s1.ref =@reff 
       order by s2.folio";
					#endregion
					
					string query = "";
                    // The invtype test runs before sysno, so invtype "21" or "22" reads
                    // sales_dh/sales_dd whatever sysno is. sysno only chooses a text and is not
                    // passed as a query parameter.
                    if (invtype == "21"|| invtype == "22")
                    {
                        query = strDetails;
                    }
                    else
                    {
                        // Any sysno other than 20, 21 or 22, including 0, falls to the default
                        // customer text.
                        switch (sysno)
                        {
                            case 20:
                                query = strTenants;
                                break;
                            case 21:
                                query = strWeight;
                                break;
                            case 22:
                                query = strSupplier;
                                break;
                            default:
                                query = strheader;
                                break;
                        }
                    }
                   
					// Collects the header per reff. The WHERE clause fixes s1.ref to @reff, so
					// this holds at most one entry, and that entry accumulates the lines of every
					// joined row.
					Dictionary<object, Sales_hd> dict = new Dictionary<object, Sales_hd>();
					// Dapper maps each joined row into seven objects, split at split1 to split6.
					// The order of the type arguments matches the column segments of the text.
					// buffered is true, so all rows are mapped before Query returns. The anonymous
					// object binds @companyid, @yrcode, @branch, @salecenter, @invtype and @reff
					// by property name.
					var list = conTkn.Query<Sales_hd, Sales_dt, Sales_ei, Customer, Customer_ei, Salecntr, Glcalend, Sales_hd>(query, (headerData, DetailsData, eiData, customerData, customerEI, salecntrData, glcalendData) =>
					 {
						 // The instance created here is replaced by TryGetValue's out value. For a
						 // reff not yet seen, the header mapped from the current row is stored and
						 // becomes the one that later rows extend.
						 Sales_hd saleHd = new Sales_hd();
						 if (!dict.TryGetValue(headerData.reff, out saleHd))
							 dict.Add(headerData.reff, saleHd = headerData);
						 // The header repeats on each joined row, so a line is appended only if no
						 // line with the same folio is already in sales_dt. Rows that repeat a
						 // folio, such as rows multiplied by another join, contribute the line
						 // once.
						 if (DetailsData != null)
							 if (!saleHd.sales_dt.Exists(x => x.folio == DetailsData.folio))
								 saleHd.sales_dt.Add(DetailsData);
						 // These header-level objects are reassigned from every row. They come
						 // from joins keyed on the header, so the row mapped last supplies the
						 // values kept.
						 saleHd.sales_ei = eiData;
						 saleHd.customer = customerData;
						 saleHd.Customer_Ei = customerEI;
						 saleHd.salecntr = salecntrData;
						 saleHd.glcalend = glcalendData;
						 return saleHd;
					 }, new { companyid, yrcode, branch, salecenter, invtype, reff }, null, true, "split1,split2,split3,split4,split5,split6");
					Sales_hd result = new Sales_hd();
                    // Yields the single collected header, or the type's default when the query
                    // returned no rows. The Sales_hd created on the line before is replaced either
                    // way.
                    result = dict.Values.FirstOrDefault();
					return Tuple.Create(result, "0");
				}
			}
			catch (Exception ex)
			{
				// Callers get a fresh empty Sales_hd plus this status, so they have to check Item2
				// rather than testing Item1 for null.
				return Tuple.Create(new Sales_hd(), "-999# GetDataFromAccount " + ex.Message);
			}
		}

		/// <summary>
		/// Loads one point-of-sale receipt identified by branch (matched to company), contr and
		/// ref, with its lines and pos_ei row. It returns the receipt with "0", or an empty Pos_hd
		/// with a "-999# GetDataFromPos" status on exception.
		/// </summary>
		public Tuple<Pos_hd, string> GetDataFromPos(string conStr, string branch, int contr, int reff)
		{
			try
			{
				using (IDbConnection conTkn = new SqlConnection(conStr))
				{
					#region NewScript
					// pos_dt and pos_ei are inner-joined, so a receipt lacking either has no rows
					// and the result is FirstOrDefault's default. The item name and exemption code
					// come from positems by barcode, and the exemption text from posexemption.
					// uuid is converted to NVARCHAR(100) so it maps as text, which
					// AssignDataToUblClassesPos copies without conversion. Only split1 and split2
					// separate the three segments, so the pos_ei columns run to the end of the
					// select list.
					string newqry = @"select s1.company , s1.contr , s1.ref as reff, s1.invdate , s1.entries , s1.slperson , s1.paytype , s1.chargepctg , s1.chargeamt , s1.invdspc , s1.disccard , s1.cardtype , 
	   s1.invttl , s1.invcst , s1.invdsvl , s1.valafds , s1.invpaid , s1.pricetp , s1.slcenter , s1.invorrtrn , s1.cashamt , s1.modified , s1.salinvno , s1.salctrno , s1.tdatetime , 
	   s1.cktype , s1.geninv , s1.rref , s1.rcontr , s1.ccpaid , s1.ccconus , s1.prepaidamt , s1.fmbranch , s1.mobile , s1.fcamt , s1.custtype , s1.paycard , s1.saned_amt , s1.rtncshamt , 
	   s1.dfvchramt , s1.frc_rtncash , s1.vat_amt_rcvd , s1.taxfree_sales , s1.hlldscnt , s1.discamt , s1.No_round_nm , s1.PriceVatType , s1.CashDsc4RtnPrepaid , s1.outside_order , 
	   s1.stcpay_amt , s1.Qitaf_amt , s1.vat_percent , s1.bk_amount , '' as split1,
	   s2.company ,s2.contr ,s2.ref , ltrim(rtrim(s2.cmbkey)) as cmbkey , s4.name ,s4.exemption_reason_code , s5.exemption_ltext ,s2.qty ,s2.price ,s2.barcode ,s2.dscprsnt ,s2.srlno ,s2.rtrnd ,s2.dsc_amt ,s2.offer_amt ,s2.nqati_prcnt ,
	   s2.scl_barcode ,s2.taxtype , '' as split2,
	   s3.company ,s3.contr ,s3.ref ,s3.InvoiceTypeCode ,s3.tax_invoice_type ,CONVERT(NVARCHAR(100), s3.uuid) as uuid,s3.previousInvoiceHash ,s3.QRvalue ,s3.Order_ref_id ,s3.ContractDocRef ,s3.PaymentType ,
	   s3.InvoiceTransactionCode ,s3.DebitCreditReason ,s3.CurrentInvoiceHash ,s3.InvoiceCounterValue ,s3.LatestDeliveryDate ,s3.einv_is_sent ,s3.ubl ,s3.invoice_charges
                                from pos_hd s1                     with(nolock)
								inner join pos_dt s2               with(nolock)  on s1.company = s2.company and s1.contr = s2.contr and s1.ref = s2.ref
                                inner join pos_ei s3               with(nolock)  on s1.company = s3.company and s1.contr = s3.contr and s1.ref = s3.ref
								left join positems s4              with(nolock)  on s2.barcode = s4.barcode
								left join posexemption s5          with(nolock)  on  s4.exemption_reason_code = s5.exemption_code
                                where s1.company = @branch and s1.contr = @contr and s1.ref = @reff";
					#endregion
					
					// Same folding as in GetDataFromAccount: one Pos_hd per reff, lines
					// deduplicated by srlno, and pos_ei taken from the last row mapped.
					Dictionary<object, Pos_hd> dict = new Dictionary<object, Pos_hd>();
					var list = conTkn.Query<Pos_hd, Pos_dt, Pos_ei, Pos_hd>(newqry, (headerData, DetailsData, eiData) =>
					{
						Pos_hd posHd = new Pos_hd();
						if (!dict.TryGetValue(headerData.reff, out posHd))
							dict.Add(headerData.reff, posHd = headerData);
						// The receipt header repeats on every joined row; a line whose srlno is
						// already present is skipped.
						if (DetailsData != null)
							if (!posHd.pos_details.Exists(x => x.srlno == DetailsData.srlno))
								posHd.pos_details.Add(DetailsData);
						posHd.pos_ei = eiData;
						return posHd;
					}, new { branch, contr, reff }, null, true, "split1,split2");
					Pos_hd result = new Pos_hd();
                    result = dict.Values.FirstOrDefault();
					return Tuple.Create(result, "0");
				}
			}
			catch (Exception ex)
			{
				return Tuple.Create(new Pos_hd(), "-999# GetDataFromPos " + ex.Message);
			}
		}
		/// <summary>
		/// Variant of GetDataFromPos that uses left joins and no positems or posexemption lookup. A
		/// receipt with no lines or no pos_ei row still returns its header, but line name and
		/// exemption fields are not filled. Its catch returns "-3#" with ex.ToString(), which
		/// includes the stack trace, instead of the "-999#" message form.
		/// </summary>
		public Tuple<Pos_hd, string> GetDataFromPosOld(string conStr, string branch, int contr, int reff)
		{
			try
			{
				using (IDbConnection conTkn = new SqlConnection(conStr))
				{
					#region oldScript
					string oldQry = @"select s1.company , s1.contr , s1.ref as reff, s1.invdate , s1.entries , s1.slperson , s1.paytype , s1.chargepctg , s1.chargeamt , s1.invdspc , s1.disccard , s1.cardtype , s1.invttl , s1.invcst , s1.invdsvl , s1.valafds , s1.invpaid , s1.pricetp , s1.slcenter , s1.invorrtrn , s1.cashamt , s1.modified , s1.salinvno , s1.salctrno , s1.tdatetime , s1.cktype , s1.geninv , s1.rref , s1.rcontr , s1.ccpaid , s1.ccconus , s1.prepaidamt , s1.fmbranch , s1.mobile , s1.fcamt , s1.custtype , s1.paycard , s1.saned_amt , s1.rtncshamt , s1.dfvchramt , s1.frc_rtncash , s1.vat_amt_rcvd , s1.taxfree_sales , s1.hlldscnt , s1.discamt , s1.No_round_nm , s1.PriceVatType , s1.CashDsc4RtnPrepaid , s1.outside_order , s1.stcpay_amt , s1.Qitaf_amt , s1.vat_percent , s1.bk_amount , '' as split1
                                ,s2.company ,s2.contr ,s2.ref , ltrim(rtrim(s2.cmbkey)) as cmbkey ,s2.qty ,s2.price ,s2.barcode ,s2.dscprsnt ,s2.srlno ,s2.rtrnd ,s2.dsc_amt ,s2.offer_amt ,s2.nqati_prcnt ,s2.scl_barcode ,s2.taxtype , '' as split2
                                ,s3.company ,s3.contr ,s3.ref ,s3.InvoiceTypeCode ,s3.tax_invoice_type ,s3.uuid ,s3.previousInvoiceHash ,s3.QRvalue ,s3.Order_ref_id ,s3.ContractDocRef ,s3.PaymentType ,s3.InvoiceTransactionCode ,s3.DebitCreditReason ,s3.CurrentInvoiceHash ,s3.InvoiceCounterValue ,s3.LatestDeliveryDate ,s3.einv_is_sent ,s3.ubl ,s3.invoice_charges , '' as split3
                                from pos_hd s1                    with(nolock)
								left join pos_dt s2               with(nolock)  on s1.company = s2.company and s1.contr = s2.contr and s1.ref = s2.ref
                                left join pos_ei s3               with(nolock)  on s1.company = s3.company and s1.contr = s3.contr and s1.ref = s3.ref
                                where s1.company = @branch and s1.contr = @contr and s1.ref = @reff";
					#endregion
					
					Dictionary<object, Pos_hd> dict = new Dictionary<object, Pos_hd>();
					var list = conTkn.Query<Pos_hd, Pos_dt, Pos_ei, Pos_hd>(oldQry, (headerData, DetailsData, eiData) =>
					{
						Pos_hd posHd = new Pos_hd();
						if (!dict.TryGetValue(headerData.reff, out posHd))
							dict.Add(headerData.reff, posHd = headerData);
						if (DetailsData != null)
							if (!posHd.pos_details.Exists(x => x.srlno == DetailsData.srlno))
								posHd.pos_details.Add(DetailsData);
						posHd.pos_ei = eiData;
						return posHd;
					}, new { branch, contr, reff }, null, true, "split1,split2,split3");
					Pos_hd result = new Pos_hd();
                    result = dict.Values.FirstOrDefault();
					return Tuple.Create(result, "0");
				}
			}
			catch (Exception ex)
			{
				return Tuple.Create(new Pos_hd(), "-3#" + ex.ToString());
			}
		}

		/// <summary>
		/// Flattens validation results into one string. Each error, then each warning, becomes
		/// category#code#, a newline, the message and a newline; e.g. category A, code B and
		/// message C give "A#B#\nC\n". Null or empty lists contribute nothing, so two empty lists
		/// give "".
		/// </summary>
		public static string GetErrors(List<ZatcaApiModel.ErrorMessage> errors, List<ZatcaApiModel.WarningMessage> warnings)
		{
			string errLst = "";
			string warLst = "";
			if (errors != null && errors.Count > 0)
			{
				for (int i = 0; i < errors.Count; i++)
				{
					errLst = errLst + errors[i].category + "#" + errors[i].code + "#\n" + errors[i].message + "\n";
				}
			}
			if (warnings != null && warnings.Count > 0)
			{
				for (int i = 0; i < warnings.Count; i++)
				{
					warLst = warLst + warnings[i].category + "#" + warnings[i].code + "#\n" + warnings[i].message + "\n";
				}
			}
			// Single quotes are removed from the whole text, messages included, after both lists
			// are built; errors stay ahead of warnings.
			errLst = errLst.Replace("'", "");
			warLst = warLst.Replace("'", "");
			return errLst + warLst;
		}

		/// <summary>
		/// Builds the UBL header model from a Sales_hd loaded by GetDataFromAccount, in this order:
		/// lines, header identity, seller and buyer, delivery date, document allowances, charge and
		/// delivery entries, the tax breakdown from GetHeaderTax, totals, and finally the file
		/// name. It returns (model, "0", filename). A blank glcalend.taxcode returns "-102#...".
		/// Any exception, including one caused by a null sales_ei, salecntr, glcalend, Customer_Ei
		/// or customer, returns an empty model with "-999#" and the message.
		/// </summary>
		public Tuple<UBLModel.Ubl_Hd, string, string> AssignDataToUblClasses(Sales_hd sales_hd)
		{
			try
			{
				#region Header
				UBLModel.Ubl_Hd ubl_Hd = new UBLModel.Ubl_Hd();
				#endregion

				#region UBLDetails
				List<UBLModel.Ubl_Dt> listDetails = new List<UBLModel.Ubl_Dt>();
				#endregion

				#region Ubl_Tax
				List<UBLModel.Ubl_Tax> listHeaderTax = new List<UBLModel.Ubl_Tax>();
				#endregion

				#region Header Additinal Charge

				// The extra amount becomes a net charge. With an InvoiceTransactionCode ending in
				// "100", 1 is passed, so extamt stays as is. Otherwise GetChargePriceWithoutVAT
				// divides by 1.15 for every PriceVatType other than 1, e.g. extamt 115 with
				// PriceVatType 2 gives 100. A null InvoiceTransactionCode throws here and ends in
				// the catch.
				decimal ChargeTotalAmount = GetChargePriceWithoutVAT((decimal)sales_hd.extamt, sales_hd.sales_ei.InvoiceTransactionCode.EndsWith("100") ? 1 : sales_hd.PriceVatType);
                ubl_Hd.ChargeTotalAmount = GetRoundNumber(ChargeTotalAmount);
				#endregion

				#region Ubl_Details
				// Builds one Ubl_Dt per collected line, in sales_dt order, which follows the folio
				// order of the query. The worked numbers below use price 115, discpc 10, qty 2,
				// fqty 0, Taxtype "1", PriceVatType 2, No_round_nm false and a calendar
				// vat_percent of 15.
				for (int iii = 0; iii < sales_hd.sales_dt.Count; iii++)
				{
					UBLModel.Ubl_Dt ubl_Dt = new UBLModel.Ubl_Dt();
					// The line ID is the folio number as text, so GetHeaderTax and the output
					// refer to lines by folio.
					ubl_Dt.ID = sales_hd.sales_dt[iii].folio.ToString();
					ubl_Dt.Name = sales_hd.sales_dt[iii].name;
					ubl_Dt.SellersItemIdentificationID = sales_hd.sales_dt[iii].cmbkey;
					// Any positive free quantity marks the line as carrying free goods. The
					// free-quantity line amount further down is assigned only when this is true.
					ubl_Dt.FreeOfChargeIndicator = sales_hd.sales_dt[iii].fqty > 0 ? true : false;
					ubl_Dt.InvoicedFreeQuantity = (decimal)sales_hd.sales_dt[iii].fqty;
					ubl_Dt.InvoicedQuantity = (decimal)sales_hd.sales_dt[iii].qty;
					ubl_Dt.BaseQuantity = 1;
					ubl_Dt.InvoicedQuantityUnitCode = sales_hd.sales_dt[iii].standard_unit_code;
					// Net unit price: 115 / 1.15 = 100 in the example. For PriceVatType 1, or
					// Taxtype "2" or "3", the price passes unchanged.
					decimal itemPrice = GetItemPriceWithoutVAT((decimal)sales_hd.sales_dt[iii].price, sales_hd.sales_dt[iii].Taxtype, sales_hd.PriceVatType);
					// The discount is taken from the gross price stored on the line and floored
					// unless No_round_nm is set: 115 × 10 / 100 = 11.5, floored to 11.
					decimal itemDiscount = GetDiscountAmount((decimal)sales_hd.sales_dt[iii].price, sales_hd.sales_dt[iii].discpc, sales_hd.No_round_nm);
					// Moves the discount to the net basis for taxable lines of a tax-inclusive
					// price type: 11 / 1.15 ≈ 9.5652. Only Taxtype "1" qualifies here, while
					// GetItemPriceWithoutVAT also divides the price for a blank Taxtype.
					if ((sales_hd.PriceVatType == 2 || sales_hd.PriceVatType == 3) && sales_hd.sales_dt[iii].Taxtype == "1")
					{
						itemDiscount = itemDiscount / 1.15M;
					}
					// Allowance on the free quantity, computed from the already net price times
					// fqty over BaseQuantity 1, with the same percentage and flooring rule. E.g.
					// net price 100, fqty 3 and discpc 10 give floor(30) = 30.
					var freeDiscount = GetDiscountAmount(itemPrice * (ubl_Dt.InvoicedFreeQuantity / ubl_Dt.BaseQuantity), sales_hd.sales_dt[iii].discpc, sales_hd.No_round_nm);
					ubl_Dt.PriceAllowanceChargeAmountFreeQuant = GetRoundNumber(freeDiscount);

					// imfcval is brought to the same net basis as the price and added to the unit
					// allowance on the next line. PriceAmount subtracts only itemDiscount, so
					// imfcval raises the allowance amount without changing the line net amount.
					decimal csmItemPrice = GetItemPriceWithoutVAT((decimal)sales_hd.sales_dt[iii].imfcval, sales_hd.sales_dt[iii].Taxtype, sales_hd.PriceVatType);
					ubl_Dt.PriceAllowanceChargeAmount = itemDiscount + csmItemPrice;
					ubl_Dt.PriceAllowanceChargeAmountCurrencyID = "SAR";
					// DiscountChargeIndicator is set to false only when a discount exists. With
					// itemDiscount 0 the property keeps the value the new Ubl_Dt gave it.
					if (itemDiscount > 0)
					{
						ubl_Dt.DiscountChargeIndicator = false;
					}
					// Net price after discount, not rounded here: 100 - 9.5652 ≈ 90.43.
					ubl_Dt.PriceAmount = itemPrice - itemDiscount;
					ubl_Dt.PriceAmountSchemeID = "SAR";
					if(ubl_Dt.FreeOfChargeIndicator)
					ubl_Dt.LineExtensionAmountFreeQ = GetRoundNumber(GetLineExtensionAmount(itemPrice, ubl_Dt.InvoicedFreeQuantity, itemDiscount));
					// Line net amount, rounded to two places: 100 × 2 - 9.5652 × 2 = 180.8696 →
					// 180.87. The discount enters unrounded, so the result can differ from a
					// rounded PriceAmount times quantity (90.43 × 2 = 180.86).
					ubl_Dt.LineExtensionAmount = GetLineExtensionAmount(itemPrice, ubl_Dt.InvoicedQuantity, itemDiscount);
					ubl_Dt.LineExtensionAmountCurrencyID = "SAR";
					// Taxtype maps to S, Z or E through GetTaxCategoryID; any other value, blank
					// included, becomes S.
					ubl_Dt.TaxCategoryID = GetTaxCategoryID(sales_hd.sales_dt[iii].Taxtype);
					// The rate is the calendar's vat_percent for S and 0 for Z and E. The
					// invoice's own vat_percent is used only at header level.
					ubl_Dt.TaxCategoryPercent = ubl_Dt.TaxCategoryID.Equals("S") ? (decimal)sales_hd.glcalend.vat_percent : 0;
					ubl_Dt.ClassifiedTaxCategoryID = GetTaxCategoryID(sales_hd.sales_dt[iii].Taxtype);
					ubl_Dt.ClassifiedTaxCategoryPercent = ubl_Dt.TaxCategoryID.Equals("S") ? (decimal)sales_hd.glcalend.vat_percent : 0;
					// With a zero factor GetTaxSubtotalTaxableAmount returns its input. So a free
					// line's taxable amount is LineExtensionAmountFreeQ plus LineExtensionAmount,
					// and GetHeaderTax sums this value per category.
					var taxSubTotal = ubl_Dt.FreeOfChargeIndicator ? GetTaxSubtotalTaxableAmount(ubl_Dt.LineExtensionAmountFreeQ, 0) : 0;
					ubl_Dt.TaxSubtotalTaxableAmount = GetRoundNumber(taxSubTotal + ubl_Dt.LineExtensionAmount);
					// Every line carries the invoice-level discount percentage. The default query
					// reports it as -1 when invdspc is 0 and valafds is positive.
					ubl_Dt.DiscountPrsntDiscountTotal = sales_hd.invdspc;
					ubl_Dt.TaxSubtotalTaxableAmountCurrencyID = "SAR";
					// Line VAT comes from the rounded net amount: 180.87 × 15 / 100 = 27.1305 →
					// 27.13. Z and E lines get 0.
					ubl_Dt.TaxTotalTaxAmount = GetRoundNumber(GetTotalTaxAmount(ubl_Dt.LineExtensionAmount, ubl_Dt.TaxCategoryID, ubl_Dt.TaxCategoryPercent));
                    ubl_Dt.TaxTotalTaxAmountFreeQuant = GetRoundNumber(GetTotalTaxAmount(ubl_Dt.LineExtensionAmountFreeQ, ubl_Dt.TaxCategoryID, ubl_Dt.TaxCategoryPercent));
					ubl_Dt.TaxTotalTaxAmountCurrencyID = "SAR";
					ubl_Dt.TaxSubtotalTaxAmountCurrencyID = "SAR";
					// Line amount including VAT: 180.87 + 27.13 = 208.00. The free-quantity amount
					// on this line is built the same way from its own net and tax amounts.
					ubl_Dt.TaxTotalRoundingAmountFreeQ = GetRoundNumber(ubl_Dt.LineExtensionAmountFreeQ + ubl_Dt.TaxTotalTaxAmountFreeQuant);
					ubl_Dt.TaxTotalRoundingAmount = GetRoundNumber(ubl_Dt.LineExtensionAmount + ubl_Dt.TaxTotalTaxAmount);
					ubl_Dt.TaxTotalRoundingAmountCurrencyID = "SAR";
					ubl_Dt.TaxCategoryTaxScheme = "VAT";
					ubl_Dt.ClassifiedTaxCategoryTaxSchemeID = "VAT";
					// Exemption text and code come from systbl through stitmphoto's
					// exemption_reason_code. GetHeaderTax gathers them into the E and Z breakdown
					// entries.
					ubl_Dt.TaxExemptionReason = sales_hd.sales_dt[iii].TaxExemptionReason;
					ubl_Dt.TaxExemptionReasonCode = sales_hd.sales_dt[iii].TaxExemptionReasonCode;
					listDetails.Add(ubl_Dt);
				}
                
				// ubl_Dts has to be set before the allowance sums and GetHeaderTax below, which
				// read the lines through the header.
				ubl_Hd.ubl_Dts = listDetails;
				#endregion

				#region Header
				ubl_Hd.ProfileID = "reporting:1.0";
				ubl_Hd.ID = sales_hd.reff.ToString();
				// uuid is turned into text with ToString, so a null sales_ei throws here and the
				// method returns "-999#".
				ubl_Hd.UUID = sales_hd.sales_ei.uuid.ToString();
				// IssueDate and IssueTime come from datetime_stamp. The file name at the end
				// reuses them with the separators removed.
				ubl_Hd.IssueDate = sales_hd.datetime_stamp.ToString("yyyy-MM-dd");
				ubl_Hd.IssueTime = sales_hd.datetime_stamp.ToString("HH:mm:ss");
				ubl_Hd.InvoiceTypeCode = sales_hd.sales_ei.InvoiceTypeCode.ToString();
				ubl_Hd.InvoiceTypeCodeName = sales_hd.sales_ei.InvoiceTransactionCode;
				ubl_Hd.Note = sales_hd.custnm;
				ubl_Hd.DocumentCurrencyCode = "SAR";
				ubl_Hd.previousInvoiceHash = sales_hd.sales_ei.previousInvoiceHash;
				ubl_Hd.TaxCurrencyCode = "SAR";

				// A positive rtnref is emitted as the referenced document; 0 or a negative value
				// leaves the reference null. The sales_dh text fills rtnref from jvref.
				ubl_Hd.InvoiceDocumentReference = sales_hd.rtnref > 0 ? sales_hd.rtnref.ToString() : null;
				ubl_Hd.InvoiceCounterValue = sales_hd.sales_ei.InvoiceCounterValue;
				ubl_Hd.ContractDocumentReferenceID = sales_hd.sales_ei.ContractDocRef;
				// Seller identity and address come from the sale center row. The country code is
				// fixed, and the registration name is the calendar's calname.
				ubl_Hd.SelleridentificationID = sales_hd.salecntr.Other_id_SchemeID;
				ubl_Hd.SelleridentificationSchemaID = sales_hd.salecntr.Other_Scheme_Type;
				ubl_Hd.SellerAddressStreetName = sales_hd.salecntr.street_name;
				ubl_Hd.SellerAddressAddtionalStreetName = sales_hd.salecntr.street_name2;
				ubl_Hd.SellerAddressBudlingNumber = sales_hd.salecntr.bldg_no;
				ubl_Hd.SellerAddressCityName = sales_hd.salecntr.city_text;
				ubl_Hd.SellerAddressPostalZone = sales_hd.salecntr.postal_code;
				ubl_Hd.SellerAddressCitySubdivisionName = sales_hd.salecntr.district;
				ubl_Hd.SellerAddressCountryIdentificationCode = "SA";
				ubl_Hd.SelleridentificationTaxScheme = "VAT";
				ubl_Hd.SelleridentificationRegistrationName = sales_hd.glcalend.calname;
				// Header-level exemption fields come from sales_ei. GetHeaderTax uses them for Z
				// lines when InvoiceTransactionCode ends with "100".
				ubl_Hd.TaxExemptionReasonCode = sales_hd.sales_ei.ExemptionCode;
				ubl_Hd.TaxExemptionReason = sales_hd.sales_ei.ExemptionReason;
				// A blank seller tax code, whitespace-only included, stops the build with "-102#"
				// and an empty model, discarding the lines already built.
				if (String.IsNullOrWhiteSpace(sales_hd.glcalend.taxcode))
				{
					return Tuple.Create(new UBLModel.Ubl_Hd(), "-102# TaxCode Is Null Or Empty", "");
				}
				else
				{
					ubl_Hd.SelleridentificationCompanyID = sales_hd.glcalend.taxcode;
				}
				// Buyer identity and address come from customer_ei, or from the tenant or supplier
				// table aliased to it. The buyer tax number comes from the invoice header's
				// clnt_taxcode, and the registration name from the customer row.
				ubl_Hd.BuyeridentificationID = sales_hd.Customer_Ei.Other_id_SchemeID;
				ubl_Hd.BuyeridentificationSchemeID = sales_hd.Customer_Ei.Other_Scheme_Type;
				ubl_Hd.BuyerAddressStreetName = sales_hd.Customer_Ei.street_name;
				ubl_Hd.BuyerAddressAdditionalStreetName = sales_hd.Customer_Ei.street_name2;
				ubl_Hd.BuyerAddressBuildingNumber = sales_hd.Customer_Ei.bldg_no;
				ubl_Hd.BuyerAddressCityName = sales_hd.Customer_Ei.city_text;
				ubl_Hd.BuyerAddressPostalZone = sales_hd.Customer_Ei.postal_code;
				ubl_Hd.BuyerAddressCountrySubentity = sales_hd.Customer_Ei.area_name;
				ubl_Hd.BuyerAddressCitySubdivisionName = sales_hd.Customer_Ei.district;
				ubl_Hd.BuyerAddressCountryIdentificationCode = sales_hd.Customer_Ei.standard_country_code;
				ubl_Hd.BuyeridentificationCompanyID = sales_hd.clnt_taxcode;
				ubl_Hd.BuyeridentificationTaxScheme = "VAT";
				ubl_Hd.BuyeridentificationRegistrationName = sales_hd.customer.cu_name;

                // Chooses the delivery date source: chkdate when it is not blank, otherwise
                // invdate. A null chkdate first becomes "", so it cannot reach the Length test as
                // null.
                string Deledate1 = sales_hd.chkdate ?? "";
                if (string.IsNullOrWhiteSpace(sales_hd.chkdate))
                {
                    Deledate1 = sales_hd.invdate;
                }
                // A chkdate shorter than eight characters also falls back to invdate. invdate
                // itself is not checked, so a null or short invdate throws here or in the
                // Substring calls and is reported as "-999#".
                if(Deledate1.Length < 8)
                {
                    Deledate1 = sales_hd.invdate;
                }

                // The first eight characters are read as yyyyMMdd and rewritten as yyyy-MM-dd; any
                // characters after the eighth are dropped.
                Deledate1 = Deledate1.Substring(0,4) + "-" + Deledate1.Substring(4,2) + "-" + Deledate1.Substring(6,2);
                ubl_Hd.ActualDeliveryDate = Deledate1;
                // Delivery amounts are copied only when transportOnUs is false. They are selected
                // only by the default query text, through slinvexp.
                if (sales_hd.transportOnUs == false)
				{
					ubl_Hd.DeliveryAmount = (decimal)sales_hd.transportamt;
					ubl_Hd.DeliveryVAT = (decimal)sales_hd.transport_vat;
				}
					// Payment means code and instruction note are copied straight from sales_ei.
					ubl_Hd.PaymentMeansCode = sales_hd.sales_ei.PaymentType;
				ubl_Hd.InstructionNote = sales_hd.sales_ei.DebitCreditReason;


				// Document allowance per tax category: the sum of that category's rounded line
				// amounts times invdspc / 100, rounded to 25 places rather than 2. E.g. S lines of
				// 180.87 with invdspc 10 give 18.087. A -1 invdspc from the default query gives a
				// negative allowance.
				decimal documentAllowanceS = GetDiscountAmount(ubl_Hd.ubl_Dts.Where(x => x.TaxCategoryID.Equals("S")).Sum(x => x.LineExtensionAmount), sales_hd.invdspc, sales_hd.No_round_nm,true);
				decimal documentAllowanceZ = GetDiscountAmount(ubl_Hd.ubl_Dts.Where(x => x.TaxCategoryID.Equals("Z")).Sum(x => x.LineExtensionAmount), sales_hd.invdspc, sales_hd.No_round_nm,true);
				decimal documentAllowanceE = GetDiscountAmount(ubl_Hd.ubl_Dts.Where(x => x.TaxCategoryID.Equals("E")).Sum(x => x.LineExtensionAmount), sales_hd.invdspc, sales_hd.No_round_nm,true);

				// The list is assigned to ubl_Discounts before the charge and delivery entries are
				// appended. Because it is the same list object, those later entries still reach
				// the header.
				List<UBLModel.Ubl_Discount> listHeaderDiscount = new List<UBLModel.Ubl_Discount>();
				// Each category gets an allowance entry only when its amount rounds to more than
				// 0. E.g. 18.087 → 18.09 is listed under S at the calendar rate.
				if (GetRoundNumber(documentAllowanceS) > 0m)
				{
					UBLModel.Ubl_Discount ubl_Discount = new UBLModel.Ubl_Discount();
					ubl_Discount.DiscountAmount = GetRoundNumber(documentAllowanceS);
					ubl_Discount.DiscountChargeIndicator = false;
					ubl_Discount.DiscountAmountCurrencyID = "SAR";
					ubl_Discount.DiscountTaxCategoryID = "S";
					ubl_Discount.DiscountTaxCategoryPercent = (decimal)sales_hd.glcalend.vat_percent;
					ubl_Discount.DiscountTaxSchemeID = "VAT";
					listHeaderDiscount.Add(ubl_Discount);
				}
				if (GetRoundNumber(documentAllowanceZ) > 0m)
				{
					UBLModel.Ubl_Discount ubl_Discount = new UBLModel.Ubl_Discount();
					ubl_Discount.DiscountAmount = GetRoundNumber(documentAllowanceZ);
					ubl_Discount.DiscountChargeIndicator = false;
					ubl_Discount.DiscountAmountCurrencyID = "SAR";
					ubl_Discount.DiscountTaxCategoryID = "Z";
					ubl_Discount.DiscountTaxCategoryPercent = 0;
					ubl_Discount.DiscountTaxSchemeID = "VAT";
					listHeaderDiscount.Add(ubl_Discount);
				}
				if (GetRoundNumber(documentAllowanceE) > 0m)
				{
					UBLModel.Ubl_Discount ubl_Discount = new UBLModel.Ubl_Discount();
					ubl_Discount.DiscountAmount = GetRoundNumber(documentAllowanceE);
					ubl_Discount.DiscountChargeIndicator = false;
					ubl_Discount.DiscountAmountCurrencyID = "SAR";
					ubl_Discount.DiscountTaxCategoryID = "E";
					ubl_Discount.DiscountTaxCategoryPercent = 0;
					ubl_Discount.DiscountTaxSchemeID = "VAT";
					listHeaderDiscount.Add(ubl_Discount);
				}
				ubl_Hd.ubl_Discounts = listHeaderDiscount;

				// The total adds the three rounded allowances whatever their sign, while entries
				// exist only for positive ones. A negative allowance therefore changes the total
				// without appearing as an entry.
				ubl_Hd.AllowanceTotalAmount = GetRoundNumber(documentAllowanceS) + GetRoundNumber(documentAllowanceZ) + GetRoundNumber(documentAllowanceE);
				ubl_Hd.AllowanceTotalAmountCurrencyID = "SAR";
				// The charge entry is category Z at 0 percent when InvoiceTransactionCode ends
				// with "100", and S at the calendar rate otherwise.
				if (ubl_Hd.ChargeTotalAmount > 0m)
				{
					UBLModel.Ubl_Discount ubl_Discount = new UBLModel.Ubl_Discount();
					ubl_Discount.DiscountAmount = ubl_Hd.ChargeTotalAmount;
					ubl_Discount.DiscountChargeIndicator = true;
					ubl_Discount.isDelivery = false;
					ubl_Discount.DiscountAmountCurrencyID = "SAR";
					ubl_Discount.DiscountTaxCategoryID = ubl_Hd.InvoiceTypeCodeName.EndsWith("100") ? "Z" : "S";
					ubl_Discount.DiscountTaxCategoryPercent = ubl_Hd.InvoiceTypeCodeName.EndsWith("100") ? 0 : (decimal)sales_hd.glcalend.vat_percent;
					ubl_Discount.DiscountTaxSchemeID = "VAT";
					listHeaderDiscount.Add(ubl_Discount);
				}
				// Delivery is listed as a charge with isDelivery set. It is Z at 0 percent when
				// the code ends with "100" or no delivery VAT was recorded, and S at the calendar
				// rate otherwise.
				if (ubl_Hd.DeliveryAmount > 0)
				{
					UBLModel.Ubl_Discount ubl_Discount = new UBLModel.Ubl_Discount();
					ubl_Discount.DiscountAmount = ubl_Hd.DeliveryAmount;
					ubl_Discount.DiscountChargeIndicator = true;
					ubl_Discount.isDelivery = true;
					ubl_Discount.DiscountAmountCurrencyID = "SAR";
					ubl_Discount.DiscountTaxCategoryID = ubl_Hd.InvoiceTypeCodeName.EndsWith("100") || ubl_Hd.DeliveryVAT == 0 ? "Z" : "S";
					ubl_Discount.DiscountTaxCategoryPercent = ubl_Hd.InvoiceTypeCodeName.EndsWith("100") || ubl_Hd.DeliveryVAT == 0 ? 0 : (decimal)sales_hd.glcalend.vat_percent;
					ubl_Discount.DiscountTaxSchemeID = "VAT";
					listHeaderDiscount.Add(ubl_Discount);
				}
				ubl_Hd.TaxSubtotalTaxableAmountCurrencyID = "SAR";
				ubl_Hd.TaxSubtotalTaxAmountCurrencyID = "SAR";
				ubl_Hd.TaxTotalTaxAmountCurrencyID = "SAR";
				// The header rate is the invoice's vat_percent, which can differ from the calendar
				// rate used on lines and allowance entries.
				ubl_Hd.TaxCategoryPercent = (decimal)sales_hd.vat_percent;
				ubl_Hd.TaxCategoryTaxScheme = "VAT";
				// GetHeaderTax reads ubl_Dts, ChargeTotalAmount, DeliveryAmount, DeliveryVAT,
				// InvoiceTypeCodeName and the header exemption fields, so all of them have to be
				// set before this call. The allowances are passed already rounded.
				listHeaderTax = GetHeaderTax(ubl_Hd, GetRoundNumber(documentAllowanceS), GetRoundNumber(documentAllowanceZ), GetRoundNumber(documentAllowanceE));
				ubl_Hd.ubl_Taxes = listHeaderTax;

				ubl_Hd.ChargeTotalAmountCurrencyID = "SAR";
				// The header line total is the rounded sum of the rounded line amounts, e.g.
				// 180.87 for the single example line.
				ubl_Hd.LineExtensionAmountFreeQ = GetRoundNumber(ubl_Hd.ubl_Dts.Sum(x => x.LineExtensionAmountFreeQ));
				ubl_Hd.LineExtensionAmount = GetRoundNumber(ubl_Hd.ubl_Dts.Sum(x => x.LineExtensionAmount));
				ubl_Hd.LineExtensionAmountCurrencyID = "SAR";
				// With no charge and no delivery: 180.87 - 18.09 + 0 + 0 = 162.78.
				ubl_Hd.TaxExclusiveAmount = GetRoundNumber(ubl_Hd.LineExtensionAmount - ubl_Hd.AllowanceTotalAmount + ubl_Hd.ChargeTotalAmount + ubl_Hd.DeliveryAmount);
				ubl_Hd.TaxExclusiveAmountCurrencyID = "SAR";
				// The VAT total is summed over the breakdown entries: 162.78 × 15 / 100 = 24.417 →
				// 24.42, giving a tax-inclusive amount of 187.20.
				ubl_Hd.TaxTotalTaxAmount = GetRoundNumber(ubl_Hd.ubl_Taxes.Sum(y => y.TaxTotalTaxAmount));
				ubl_Hd.TaxTotalTaxAmountCurrencyID = "SAR";
				ubl_Hd.TaxInclusiveAmount = GetRoundNumber(ubl_Hd.TaxExclusiveAmount + ubl_Hd.TaxTotalTaxAmount);
				ubl_Hd.TaxInclusiveAmountCurrencyID = "SAR";
				ubl_Hd.PrepaidAmount = 0m;
				ubl_Hd.PrepaidAmountCurrencyID = "SAR";
				// Nothing is counted as prepaid, so the payable amount equals the tax-inclusive
				// amount.
				ubl_Hd.PayableAmount = ubl_Hd.TaxInclusiveAmount;
				ubl_Hd.PayableAmountCurrencyID = "SAR";
				#endregion

				#region Filename
				string img = "";
				string date = ubl_Hd.IssueDate.Replace("-", "");
				string time = ubl_Hd.IssueTime.Replace(":", "");
				// The file name is sellerTaxCode_yyyyMMddTHHmmss_reff.xml, built from IssueDate
				// and IssueTime; img adds an empty prefix.
				string filename = string.Format("{0}{1}_{2}T{3}_{4}.xml", img, ubl_Hd.SelleridentificationCompanyID, date, time, sales_hd.reff);
				#endregion
				return Tuple.Create(ubl_Hd, "0", filename);
			}
			catch (Exception ex)
			{
				// Any exception, such as a null related object or a short invdate, returns an
				// empty model, "-999#" with the message, and an empty file name.
				return Tuple.Create(new UBLModel.Ubl_Hd(), "-999#" + ex.Message, "");
			}
		}

		/// <summary>
		/// POS counterpart of AssignDataToUblClasses for a Pos_hd from GetDataFromPos. It follows
		/// the same order of steps and the same status codes, but has no free quantities, no
		/// imfcval, no delivery and no charge computed from an extra amount. Seller address and
		/// calendar fields come from the Pos_hd itself, the rate from pos_Hd.vat_percent, and the
		/// delivery date equals the issue date.
		/// </summary>
		public Tuple<UBLModel.Ubl_Hd, string, string> AssignDataToUblClassesPos(Pos_hd pos_Hd)
		{
			try
			{
				#region Header
				UBLModel.Ubl_Hd ubl_Hd = new UBLModel.Ubl_Hd();
				#endregion

				#region UBLDetails
				List<UBLModel.Ubl_Dt> listDetails = new List<UBLModel.Ubl_Dt>();
				#endregion

				#region Ubl_Tax
				List<UBLModel.Ubl_Tax> listHeaderTax = new List<UBLModel.Ubl_Tax>();
				#endregion

				#region Ubl_Details
				// Lines keep the order in which they were collected from the query rows; the POS
				// query has no ORDER BY.
				for (int iii = 0; iii < pos_Hd.pos_details.Count; iii++)
				{
					UBLModel.Ubl_Dt ubl_Dt = new UBLModel.Ubl_Dt();
					ubl_Dt.ID = pos_Hd.pos_details[iii].srlno.ToString();
					ubl_Dt.Name = pos_Hd.pos_details[iii].name;
					ubl_Dt.SellersItemIdentificationID = pos_Hd.pos_details[iii].cmbkey;
					ubl_Dt.InvoicedQuantity = pos_Hd.pos_details[iii].qty;
					ubl_Dt.BaseQuantity = 1;
					// Net unit price and unit discount follow the account rules. For price 23 with
					// dscprsnt 10, PriceVatType 2 and taxtype "1", the price is 20 and the
					// discount is floor(2.3) = 2, before the offer share and the 1.15 division.
					decimal itemPrice = GetItemPriceWithoutVAT(pos_Hd.pos_details[iii].price, pos_Hd.pos_details[iii].taxtype, pos_Hd.PriceVatType);
					decimal itemDiscount = GetDiscountAmount(pos_Hd.pos_details[iii].price, pos_Hd.pos_details[iii].dscprsnt, pos_Hd.No_round_nm);
					// A positive offer amount is spread over the quantity, e.g. offer_amt 6 and
					// qty 3 add 2 per unit; zero or negative offers are added whole. A positive
					// offer with qty 0 divides by zero and ends in "-999#".
					itemDiscount = itemDiscount + (pos_Hd.pos_details[iii].offer_amt > 0 ? (pos_Hd.pos_details[iii].offer_amt / pos_Hd.pos_details[iii].qty) : pos_Hd.pos_details[iii].offer_amt);
					// The combined discount then moves to the net basis for taxable lines of a
					// tax-inclusive price type: (2 + 2) / 1.15 ≈ 3.4783.
					if ((pos_Hd.PriceVatType == 2 || pos_Hd.PriceVatType == 3) && pos_Hd.pos_details[iii].taxtype == "1")
					{
						itemDiscount = itemDiscount / 1.15M;
					}
					// Unlike the account version, the unit allowance is the discount alone.
					ubl_Dt.PriceAllowanceChargeAmount = itemDiscount;
					ubl_Dt.PriceAllowanceChargeAmountCurrencyID = "SAR";
					if (itemDiscount > 0)
					{
						ubl_Dt.DiscountChargeIndicator = false;
					}
					ubl_Dt.PriceAmount = itemPrice - itemDiscount;
					ubl_Dt.PriceAmountSchemeID = "SAR";
					// Line net amount, rounded: 20 × 3 - 3.4783 × 3 = 49.5652 → 49.57.
					ubl_Dt.LineExtensionAmount = GetLineExtensionAmount(itemPrice, ubl_Dt.InvoicedQuantity, itemDiscount);
					ubl_Dt.LineExtensionAmountCurrencyID = "SAR";
					ubl_Dt.TaxCategoryID = GetTaxCategoryID(pos_Hd.pos_details[iii].taxtype);
					ubl_Dt.TaxCategoryPercent = ubl_Dt.TaxCategoryID.Equals("S") ? pos_Hd.vat_percent : 0;
					ubl_Dt.ClassifiedTaxCategoryID = GetTaxCategoryID(pos_Hd.pos_details[iii].taxtype);
					ubl_Dt.ClassifiedTaxCategoryPercent = ubl_Dt.TaxCategoryID.Equals("S") ? pos_Hd.vat_percent : 0;
					// With no free quantity, the taxable amount equals the line net amount already
					// rounded by GetLineExtensionAmount.
					ubl_Dt.TaxSubtotalTaxableAmount = ubl_Dt.LineExtensionAmount;
					ubl_Dt.DiscountPrsntDiscountTotal = pos_Hd.invdspc;
					ubl_Dt.TaxSubtotalTaxableAmountCurrencyID = "SAR";
					ubl_Dt.TaxTotalTaxAmount = GetRoundNumber(GetTotalTaxAmount(ubl_Dt.LineExtensionAmount, ubl_Dt.TaxCategoryID, ubl_Dt.TaxCategoryPercent));
					ubl_Dt.TaxTotalTaxAmountCurrencyID = "SAR";
					ubl_Dt.TaxSubtotalTaxAmountCurrencyID = "SAR";
					ubl_Dt.TaxTotalRoundingAmount = GetRoundNumber(ubl_Dt.LineExtensionAmount + ubl_Dt.TaxTotalTaxAmount);
					ubl_Dt.TaxTotalRoundingAmountCurrencyID = "SAR";
					ubl_Dt.TaxCategoryTaxScheme = "VAT";
					ubl_Dt.ClassifiedTaxCategoryTaxSchemeID = "VAT";
					ubl_Dt.TaxExemptionReason = pos_Hd.pos_details[iii].exemption_ltext;
					ubl_Dt.TaxExemptionReasonCode = pos_Hd.pos_details[iii].exemption_reason_code;
					listDetails.Add(ubl_Dt);
				}
				ubl_Hd.ubl_Dts = listDetails;
				#endregion

				#region Header
				ubl_Hd.ProfileID = "reporting:1.0";
				ubl_Hd.ID = pos_Hd.reff.ToString();
				// uuid is already text, converted to NVARCHAR in GetDataFromPos's query.
				ubl_Hd.UUID = pos_Hd.pos_ei.uuid;
				ubl_Hd.IssueDate = pos_Hd.tdatetime.ToString("yyyy-MM-dd");
				ubl_Hd.IssueTime = pos_Hd.tdatetime.ToString("HH:mm:ss");
				ubl_Hd.InvoiceTypeCode = pos_Hd.pos_ei.InvoiceTypeCode.ToString();
				ubl_Hd.InvoiceTypeCodeName = pos_Hd.pos_ei.InvoiceTransactionCode;
				ubl_Hd.DocumentCurrencyCode = "SAR";
				ubl_Hd.previousInvoiceHash = pos_Hd.pos_ei.previousInvoiceHash;
				ubl_Hd.TaxCurrencyCode = "SAR";
				// A positive salinvno is emitted as the referenced document; 0 or a negative value
				// leaves it null.
				ubl_Hd.InvoiceDocumentReference = pos_Hd.salinvno > 0 ? pos_Hd.salinvno.ToString() : null;
				ubl_Hd.InvoiceCounterValue = pos_Hd.pos_ei.InvoiceCounterValue;
				ubl_Hd.ContractDocumentReferenceID = pos_Hd.pos_ei.ContractDocRef;
				ubl_Hd.SellerAddressStreetName = pos_Hd.street_name;
				ubl_Hd.SellerAddressBudlingNumber = pos_Hd.bldg_no;
				ubl_Hd.SellerAddressCityName = pos_Hd.city_text;
				ubl_Hd.SellerAddressPostalZone = pos_Hd.postal_code;
				ubl_Hd.SellerAddressCitySubdivisionName = pos_Hd.district;
				ubl_Hd.SellerAddressCountryIdentificationCode = "SA";
				ubl_Hd.SelleridentificationTaxScheme = "VAT";
				ubl_Hd.SelleridentificationRegistrationName = pos_Hd.calname;
				// A blank taxcode on the receipt stops the build with "-102#" and an empty model.
				if (String.IsNullOrWhiteSpace(pos_Hd.taxcode))
				{
					return Tuple.Create(new UBLModel.Ubl_Hd(), "-102# TaxCode Is Null Or Empty", "");
				}
				else
				{
					ubl_Hd.SelleridentificationCompanyID = pos_Hd.taxcode;
				}
				// The delivery date is the issue date, already formatted as yyyy-MM-dd.
				ubl_Hd.ActualDeliveryDate = ubl_Hd.IssueDate;
				ubl_Hd.PaymentMeansCode = pos_Hd.pos_ei.PaymentType;
				ubl_Hd.InstructionNote = pos_Hd.pos_ei.DebitCreditReason;


				// Document allowances follow the same per-category rule as the account version,
				// using pos_Hd.invdspc.
				decimal documentAllowanceS = GetDiscountAmount(ubl_Hd.ubl_Dts.Where(x => x.TaxCategoryID.Equals("S")).Sum(x => x.LineExtensionAmount), pos_Hd.invdspc, pos_Hd.No_round_nm,true);
				decimal documentAllowanceZ = GetDiscountAmount(ubl_Hd.ubl_Dts.Where(x => x.TaxCategoryID.Equals("Z")).Sum(x => x.LineExtensionAmount), pos_Hd.invdspc, pos_Hd.No_round_nm,true);
				decimal documentAllowanceE = GetDiscountAmount(ubl_Hd.ubl_Dts.Where(x => x.TaxCategoryID.Equals("E")).Sum(x => x.LineExtensionAmount), pos_Hd.invdspc, pos_Hd.No_round_nm,true);

				List<UBLModel.Ubl_Discount> listHeaderDiscount = new List<UBLModel.Ubl_Discount>();
				if (GetRoundNumber(documentAllowanceS) > 0m)
				{
					UBLModel.Ubl_Discount ubl_Discount = new UBLModel.Ubl_Discount();
					ubl_Discount.DiscountAmount = GetRoundNumber(documentAllowanceS);
					ubl_Discount.DiscountChargeIndicator = false;
					ubl_Discount.DiscountAmountCurrencyID = "SAR";
					ubl_Discount.DiscountTaxCategoryID = "S";
					ubl_Discount.DiscountTaxCategoryPercent = pos_Hd.vat_percent;
					ubl_Discount.DiscountTaxSchemeID = "VAT";
					listHeaderDiscount.Add(ubl_Discount);
				}
				if (GetRoundNumber(documentAllowanceZ) > 0m)
				{
					UBLModel.Ubl_Discount ubl_Discount = new UBLModel.Ubl_Discount();
					ubl_Discount.DiscountAmount = GetRoundNumber(documentAllowanceZ);
					ubl_Discount.DiscountChargeIndicator = false;
					ubl_Discount.DiscountAmountCurrencyID = "SAR";
					ubl_Discount.DiscountTaxCategoryID = "Z";
					ubl_Discount.DiscountTaxCategoryPercent = 0;
					ubl_Discount.DiscountTaxSchemeID = "VAT";
					listHeaderDiscount.Add(ubl_Discount);
				}
				if (GetRoundNumber(documentAllowanceE) > 0m)
				{
					UBLModel.Ubl_Discount ubl_Discount = new UBLModel.Ubl_Discount();
					ubl_Discount.DiscountAmount = GetRoundNumber(documentAllowanceE);
					ubl_Discount.DiscountChargeIndicator = false;
					ubl_Discount.DiscountAmountCurrencyID = "SAR";
					ubl_Discount.DiscountTaxCategoryID = "E";
					ubl_Discount.DiscountTaxCategoryPercent = 0;
					ubl_Discount.DiscountTaxSchemeID = "VAT";
					listHeaderDiscount.Add(ubl_Discount);
				}
				ubl_Hd.ubl_Discounts = listHeaderDiscount;

				ubl_Hd.AllowanceTotalAmount = GetRoundNumber(documentAllowanceS) + GetRoundNumber(documentAllowanceZ) + GetRoundNumber(documentAllowanceE);
				ubl_Hd.AllowanceTotalAmountCurrencyID = "SAR";
				// ChargeTotalAmount is not assigned in this method. This block and the charge term
				// in the totals use whatever value the new Ubl_Hd holds.
				if (ubl_Hd.ChargeTotalAmount > 0m)
				{
					UBLModel.Ubl_Discount ubl_Discount = new UBLModel.Ubl_Discount();
					ubl_Discount.DiscountAmount = ubl_Hd.ChargeTotalAmount;
					ubl_Discount.DiscountChargeIndicator = true;
					ubl_Discount.isDelivery = false;
					ubl_Discount.DiscountAmountCurrencyID = "SAR";
					ubl_Discount.DiscountTaxCategoryID = ubl_Hd.InvoiceTypeCodeName.EndsWith("100") ? "Z" : "S";
					ubl_Discount.DiscountTaxCategoryPercent = ubl_Hd.InvoiceTypeCodeName.EndsWith("100") ? 0 : pos_Hd.vat_percent;
					ubl_Discount.DiscountTaxSchemeID = "VAT";
					listHeaderDiscount.Add(ubl_Discount);
				}
				ubl_Hd.TaxSubtotalTaxableAmountCurrencyID = "SAR";
				ubl_Hd.TaxSubtotalTaxAmountCurrencyID = "SAR";
				ubl_Hd.TaxTotalTaxAmountCurrencyID = "SAR";
				ubl_Hd.TaxCategoryPercent = pos_Hd.vat_percent;
				ubl_Hd.TaxCategoryTaxScheme = "VAT";
				// DeliveryAmount and DeliveryVAT are not assigned in this method, so GetHeaderTax
				// sees the values the new Ubl_Hd holds.
				listHeaderTax = GetHeaderTax(ubl_Hd, GetRoundNumber(documentAllowanceS), GetRoundNumber(documentAllowanceZ), GetRoundNumber(documentAllowanceE));
				ubl_Hd.ubl_Taxes = listHeaderTax;

				ubl_Hd.ChargeTotalAmountCurrencyID = "SAR";
				ubl_Hd.LineExtensionAmount = GetRoundNumber(ubl_Hd.ubl_Dts.Sum(x => x.LineExtensionAmount));
				ubl_Hd.LineExtensionAmountCurrencyID = "SAR";
				ubl_Hd.TaxExclusiveAmount = GetRoundNumber(ubl_Hd.LineExtensionAmount - ubl_Hd.AllowanceTotalAmount + ubl_Hd.ChargeTotalAmount + ubl_Hd.DeliveryAmount);
				ubl_Hd.TaxExclusiveAmountCurrencyID = "SAR";
				ubl_Hd.TaxTotalTaxAmount = GetRoundNumber(ubl_Hd.ubl_Taxes.Sum(y => y.TaxTotalTaxAmount));
				ubl_Hd.TaxTotalTaxAmountCurrencyID = "SAR";
				ubl_Hd.TaxInclusiveAmount = GetRoundNumber(ubl_Hd.TaxExclusiveAmount + ubl_Hd.TaxTotalTaxAmount);
				ubl_Hd.TaxInclusiveAmountCurrencyID = "SAR";
				ubl_Hd.PrepaidAmount = 0m;
				ubl_Hd.PrepaidAmountCurrencyID = "SAR";
				ubl_Hd.PayableAmount = ubl_Hd.TaxInclusiveAmount;
				ubl_Hd.PayableAmountCurrencyID = "SAR";
				#endregion

				#region Filename
				string img = "";
				string date = ubl_Hd.IssueDate.Replace("-", "");
				string time = ubl_Hd.IssueTime.Replace(":", "");
				// Same file name pattern as the account version, ending in the receipt's reff.
				string filename = string.Format("{0}{1}_{2}T{3}_{4}.xml", img, ubl_Hd.SelleridentificationCompanyID, date, time, pos_Hd.reff);
				#endregion
				return Tuple.Create(ubl_Hd, "0", filename);
			}
			catch (Exception ex)
			{
				// Exceptions, including a zero quantity with a positive offer or a null pos_ei,
				// give an empty model with "-999#".
				return Tuple.Create(new UBLModel.Ubl_Hd(), "-999#" + ex.Message, "");
			}
		}

		/// <summary>
		/// Removes VAT from a price only for taxtype "1" or blank when pricevattype is 2 or 3, e.g.
		/// 57.5 → 50. Every other combination returns the price unchanged; the result is not
		/// rounded.
		/// </summary>
		public decimal GetItemPriceWithoutVAT(decimal price, string taxtype, decimal pricevattype)
		{
			decimal itemPrice = price;
			if (taxtype == "1" || string.IsNullOrWhiteSpace(taxtype))
			{
				if (pricevattype == 2 || pricevattype == 3)
				{
					itemPrice = price / 1.15M;
				}
			}
			return itemPrice;
		}

		/// <summary>
		/// Takes a percentage of an amount. Line mode floors toward negative infinity unless
		/// noRounding is true: 115 at 10 percent gives 11, and -115 gives -12. Total mode rounds
		/// away from zero at 25 decimal places, which leaves most results unchanged, e.g. 180.87 at
		/// 10 percent stays 18.087.
		/// </summary>
		public decimal GetDiscountAmount(decimal itemPrice, decimal discountPercentage, bool noRounding, bool isTotalDiscount = false)
		{
			decimal discountAmount;
			if (!isTotalDiscount)
			{
				discountAmount = noRounding ? itemPrice * (discountPercentage / 100) : Math.Floor(itemPrice * (discountPercentage / 100));
			}
			else
			{
				discountAmount = itemPrice * (discountPercentage / 100);
				discountAmount = Math.Round(discountAmount, 25, MidpointRounding.AwayFromZero);
			}

			return discountAmount;
		}

		/// <summary>
		/// Two-place rounding with midpoints away from zero: 2.345 → 2.35 and -2.345 → -2.35, where
		/// Math.Round's default to-even rule would give 2.34.
		/// </summary>
		public decimal GetRoundNumber(decimal number)
		{
			return Math.Round(number, 2, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Quantity times the net price, minus quantity times the unit discount, rounded once at
		/// the end: 100 × 2 - 9.5652 × 2 → 180.87.
		/// </summary>
		public decimal GetLineExtensionAmount(decimal itemPrice, decimal invoicedQuantity, decimal itemDiscount)
		{
			return GetRoundNumber((itemPrice * invoicedQuantity) - (itemDiscount * invoicedQuantity));
		}

		/// <summary>
		/// Maps Taxtype "1", "2" and "3" to S, Z and E. Null, blank and unknown values fall to S,
		/// so such lines are taxed at the standard rate.
		/// </summary>
		public string GetTaxCategoryID(string TaxType)
		{
			if (TaxType == "1")
				return "S";
			else if (TaxType == "2")
				return "Z";
			else if (TaxType == "3")
				return "E";
			else
				return "S";
		}

		/// <summary>
		/// Tax for category S is amount × percent / 100, unrounded; Z, E and any other category
		/// give 0. The match is case-sensitive, and a null category throws.
		/// </summary>
		public decimal GetTotalTaxAmount(decimal TaxableAmount, string TaxCategoryID, decimal TaxCategoryPercent)
		{
			if (TaxCategoryID.Equals("S"))
			{
				return TaxableAmount * (TaxCategoryPercent / 100);
			}
			else
			{
				return 0m;
			}
		}

		/// <summary>
		/// Builds the header tax breakdown, with at most one S, one E and one Z entry, in that
		/// order. Line taxable amounts are summed per category and the rounded document allowance
		/// of that category is subtracted. Charge and delivery are added to S or Z depending on
		/// whether InvoiceTypeCodeName ends with "100" and whether DeliveryVAT is positive. VAT for
		/// S is then charged at a fixed 15 percent of the adjusted amount.
		/// </summary>
		public List<UBLModel.Ubl_Tax> GetHeaderTax(UBLModel.Ubl_Hd header, decimal documentDiscountS, decimal documentDiscountZ, decimal documentDiscountE)
		{
			bool standard = false;
			bool exempt = false;
			bool zero = false;
			List<UBLModel.Ubl_Tax> list = new List<UBLModel.Ubl_Tax>();
			try
			{
				// Each category keeps a running taxable sum plus the currency, category, rate and
				// scheme copied from its latest line. The standard, exempt and zero flags record
				// which categories appeared.
				decimal taxTotalTaxAmount = 0M;
				decimal taxSubtotalTaxableAmountS = 0M;
				decimal taxSubtotalTaxAmountS = 0M;
				string taxTotalTaxAmountCurrencyIDS = "";
				string taxSubtotalTaxableAmountCurrencyIDS = "";
				string taxSubtotalTaxAmountCurrencyIDS = "";
				string taxCategoryIDS = "";
				decimal taxCategoryPercentS = 0M;
				string taxCategoryTaxSchemeS = "";
				standard = false;

				decimal taxTotalTaxAmountE = 0M;
				decimal taxSubtotalTaxableAmountE = 0M;
				decimal taxSubtotalTaxAmountE = 0M;
				string taxTotalTaxAmountCurrencyIDE = "";
				string taxSubtotalTaxableAmountCurrencyIDE = "";
				string taxSubtotalTaxAmountCurrencyIDE = "";
				string taxCategoryIDE = "";
				decimal taxCategoryPercentE = 0M;
				string taxCategoryTaxSchemeE = "";
				List<string> taxExemptionReason = new List<string>();
				List<string> taxExemptionReasonCode = new List<string>();
				exempt = false;

				decimal taxTotalTaxAmountZ = 0M;
				decimal taxSubtotalTaxableAmountZ = 0M;
				decimal taxSubtotalTaxAmountZ = 0M;
				string taxTotalTaxAmountCurrencyIDZ = "";
				string taxSubtotalTaxableAmountCurrencyIDZ = "";
				string taxSubtotalTaxAmountCurrencyIDZ = "";
				string taxCategoryIDZ = "";
				decimal taxCategoryPercentZ = 0M;
				string taxCategoryTaxSchemeZ = "";
				List<string> taxExemptionReasonZ = new List<string>();
				List<string> taxExemptionReasonCodeZ = new List<string>();
				zero = false;

				// The values copied per category come from the last line of that category. Lines
				// with different rates in one category therefore report the last line's rate.
				for (int ii = 0; ii < header.ubl_Dts.Count; ii++)
				{

					if (header.ubl_Dts[ii].TaxCategoryID == "S")
					{
						taxSubtotalTaxableAmountS = taxSubtotalTaxableAmountS + header.ubl_Dts[ii].TaxSubtotalTaxableAmount;
						taxTotalTaxAmountCurrencyIDS = header.ubl_Dts[ii].TaxTotalTaxAmountCurrencyID;
						taxSubtotalTaxableAmountCurrencyIDS = header.ubl_Dts[ii].TaxSubtotalTaxableAmountCurrencyID;
						taxSubtotalTaxAmountCurrencyIDS = header.ubl_Dts[ii].TaxSubtotalTaxAmountCurrencyID;
						taxCategoryIDS = header.ubl_Dts[ii].TaxCategoryID;
						taxCategoryPercentS = header.ubl_Dts[ii].TaxCategoryPercent;
						taxCategoryTaxSchemeS = header.ubl_Dts[ii].TaxCategoryTaxScheme;
						standard = true;
					}
					if (header.ubl_Dts[ii].TaxCategoryID == "E")
					{
						taxSubtotalTaxableAmountE = taxSubtotalTaxableAmountE + header.ubl_Dts[ii].TaxSubtotalTaxableAmount;
						taxTotalTaxAmountCurrencyIDE = header.ubl_Dts[ii].TaxTotalTaxAmountCurrencyID;
						taxSubtotalTaxableAmountCurrencyIDE = header.ubl_Dts[ii].TaxSubtotalTaxableAmountCurrencyID;
						taxSubtotalTaxAmountCurrencyIDE = header.ubl_Dts[ii].TaxSubtotalTaxAmountCurrencyID;
						taxCategoryIDE = header.ubl_Dts[ii].TaxCategoryID;
						taxCategoryPercentE = header.ubl_Dts[ii].TaxCategoryPercent;
						taxCategoryTaxSchemeE = header.ubl_Dts[ii].TaxCategoryTaxScheme;
						// E keeps one reason text and one code per exempt line, duplicates
						// included.
						taxExemptionReason.Add(header.ubl_Dts[ii].TaxExemptionReason);
						taxExemptionReasonCode.Add(header.ubl_Dts[ii].TaxExemptionReasonCode);
						exempt = true;
					}

					if (header.ubl_Dts[ii].TaxCategoryID == "Z")
					{
						taxSubtotalTaxableAmountZ = taxSubtotalTaxableAmountZ + header.ubl_Dts[ii].TaxSubtotalTaxableAmount;
						taxTotalTaxAmountCurrencyIDZ = header.ubl_Dts[ii].TaxTotalTaxAmountCurrencyID;
						taxSubtotalTaxableAmountCurrencyIDZ = header.ubl_Dts[ii].TaxSubtotalTaxableAmountCurrencyID;
						taxSubtotalTaxAmountCurrencyIDZ = header.ubl_Dts[ii].TaxSubtotalTaxAmountCurrencyID;
						taxCategoryIDZ = header.ubl_Dts[ii].TaxCategoryID;
						taxCategoryPercentZ = header.ubl_Dts[ii].TaxCategoryPercent;
						taxCategoryTaxSchemeZ = header.ubl_Dts[ii].TaxCategoryTaxScheme;
						// For Z lines, the reason comes from the header's sales_ei fields when
						// InvoiceTypeCodeName ends with "100", and from the line otherwise.
						if (header.InvoiceTypeCodeName.EndsWith("100"))
						{
							taxExemptionReasonZ.Add(header.TaxExemptionReason);
							taxExemptionReasonCodeZ.Add(header.TaxExemptionReasonCode);
						}
						else
						{
							taxExemptionReasonZ.Add(header.ubl_Dts[ii].TaxExemptionReason);
							taxExemptionReasonCodeZ.Add(header.ubl_Dts[ii].TaxExemptionReasonCode);
						}
						zero = true;
					}
				}

				// S taxable amount: line sum minus the S allowance. When the code does not end
				// with "100", the charge and any delivery with positive DeliveryVAT are added.
				// E.g. 180.87 - 18.09 + 100 + 20 = 282.78 for a charge of 100 and a taxed delivery
				// of 20.
				taxSubtotalTaxableAmountS = GetRoundNumber((taxSubtotalTaxableAmountS - documentDiscountS) + (header.InvoiceTypeCodeName.EndsWith("100") ? 0M : header.ChargeTotalAmount + (header.DeliveryVAT > 0M ? header.DeliveryAmount : 0M)));
				// The E taxable amount only loses its allowance; charge and delivery never go to
				// E.
				taxSubtotalTaxableAmountE = GetRoundNumber(taxSubtotalTaxableAmountE - documentDiscountE);
				// Z taxable amount: line sum minus the Z allowance. For codes ending with "100",
				// the charge and any delivery with zero DeliveryVAT are added. For other codes,
				// only a positive delivery with zero DeliveryVAT is added. E.g. Z lines of 50, no
				// allowance, a code not ending in "100" and delivery 20 with DeliveryVAT 0 give
				// 70.
				taxSubtotalTaxableAmountZ = GetRoundNumber((taxSubtotalTaxableAmountZ - documentDiscountZ) + (header.InvoiceTypeCodeName.EndsWith("100") ? (header.ChargeTotalAmount + (header.DeliveryVAT == 0M ? header.DeliveryAmount : 0M)) : (header.DeliveryVAT == 0M ? header.DeliveryAmount : 0M) > 0M ? header.DeliveryAmount : 0M));

				// The S rate is the literal 15, not the header or line percent. E.g. 282.78 →
				// 42.417, rounded to 42.42 when the entry is built. E and Z give 0.
				taxSubtotalTaxAmountS = GetTotalTaxAmount(taxSubtotalTaxableAmountS, "S", 15M);
				taxSubtotalTaxAmountE = GetTotalTaxAmount(taxSubtotalTaxableAmountE, "E", 0M);
				taxSubtotalTaxAmountZ = GetTotalTaxAmount(taxSubtotalTaxableAmountZ, "Z", 0M);

				// Total and subtotal tax amounts come from the same call, so the two amounts of
				// each entry are equal.
				taxTotalTaxAmount = GetTotalTaxAmount(taxSubtotalTaxableAmountS, "S", 15M);
				taxTotalTaxAmountE = GetTotalTaxAmount(taxSubtotalTaxableAmountE, "E", 0M);
				taxTotalTaxAmountZ = GetTotalTaxAmount(taxSubtotalTaxableAmountZ, "Z", 0M);
				// An S entry is written when S lines exist or when the code does not end with
				// "100". Without S lines it gets SAR, category S, 15 percent and VAT, and its
				// taxable amount holds only the charge and delivery share, possibly 0.
				if (standard || !header.InvoiceTypeCodeName.EndsWith("100"))
				{
					if (!standard && !header.InvoiceTypeCodeName.EndsWith("100"))
					{
						taxTotalTaxAmountCurrencyIDS = "SAR";
						taxSubtotalTaxableAmountCurrencyIDS = "SAR";
						taxSubtotalTaxAmountCurrencyIDS = "SAR";
						taxCategoryIDS = "S";
						taxCategoryPercentS = 15M;
						taxCategoryTaxSchemeS = "VAT";
					}
					list.Add(new UBLModel.Ubl_Tax(GetRoundNumber(taxTotalTaxAmount), taxTotalTaxAmountCurrencyIDS, GetRoundNumber(taxSubtotalTaxableAmountS), taxSubtotalTaxableAmountCurrencyIDS, GetRoundNumber(taxSubtotalTaxAmountS), taxSubtotalTaxAmountCurrencyIDS, taxCategoryIDS, taxCategoryPercentS, taxCategoryTaxSchemeS));
				}
				// The E entry carries the gathered exemption codes and reasons and is written only
				// when an E line exists.
				if (exempt)
				{
					list.Add(new UBLModel.Ubl_Tax(GetRoundNumber(taxTotalTaxAmountE), taxTotalTaxAmountCurrencyIDE, GetRoundNumber(taxSubtotalTaxableAmountE), taxSubtotalTaxableAmountCurrencyIDE, GetRoundNumber(taxSubtotalTaxAmountE), taxSubtotalTaxAmountCurrencyIDE, taxCategoryIDE, taxCategoryPercentE, taxExemptionReasonCode, taxExemptionReason, taxCategoryTaxSchemeE));
				}
				// A Z entry is written for Z lines, or for a positive delivery with zero
				// DeliveryVAT. In the second case, without Z lines, it gets SAR, category Z, 0
				// percent, VAT, and a fixed reason text and code.
				if (zero || (header.DeliveryVAT == 0M ? header.DeliveryAmount : 0M) > 0M)
				{
					if (!zero)
					{
						taxTotalTaxAmountCurrencyIDZ = "SAR";
						taxSubtotalTaxableAmountCurrencyIDZ = "SAR";
						taxSubtotalTaxAmountCurrencyIDZ = "SAR";
						taxCategoryIDZ = "Z";
						taxCategoryPercentZ = 0M;
						taxCategoryTaxSchemeZ = "VAT";
						taxExemptionReasonZ.Add("The international transport of Goods");
						taxExemptionReasonCodeZ.Add("VATEX-SA-34-1");
					}
					list.Add(new UBLModel.Ubl_Tax(GetRoundNumber(taxTotalTaxAmountZ), taxTotalTaxAmountCurrencyIDZ, GetRoundNumber(taxSubtotalTaxableAmountZ), taxSubtotalTaxableAmountCurrencyIDZ, GetRoundNumber(taxSubtotalTaxAmountZ), taxSubtotalTaxAmountCurrencyIDZ, taxCategoryIDZ, taxCategoryPercentZ, taxExemptionReasonCodeZ, taxExemptionReasonZ, taxCategoryTaxSchemeZ));
				}
				return list;
			}
			catch (Exception)
			{
				// Exceptions propagate unchanged to the caller, whose own catch turns them into a
				// "-999#" status.
				throw;
			}
		}

		/// <summary>
		/// Subtracts a percentage share rounded to two places: 200 with factor 10 gives 200 - 20.00
		/// = 180. Factor 0, as the line builder passes it, returns the amount unchanged.
		/// </summary>
		public decimal GetTaxSubtotalTaxableAmount(decimal lineExtentionAmount, decimal discountMultiplierFactorNumeric)
		{
			return lineExtentionAmount - GetRoundNumber(lineExtentionAmount * (discountMultiplierFactorNumeric / 100));
		}

		/// <summary>
		/// Removes VAT from a charge for every pricevattype except 1, including 0, e.g. 115 → 100.
		/// The item rule in GetItemPriceWithoutVAT divides only for 2 and 3.
		/// </summary>
		public decimal GetChargePriceWithoutVAT(decimal price, decimal pricevattype)
		{
			var itemPrice = price;
			if (pricevattype != 1)
			{
				itemPrice = price / 1.15m;
			}
			return itemPrice;
		}

        /// <summary>
        /// Reads zatcacert for the company and year from glcalend on the given connection and
        /// returns InfoHelper.DecryptZatca of it. With no matching row, FirstOrDefault passes null
        /// to DecryptZatca. Failures, including those thrown while decoding, return "-999#" and the
        /// message.
        /// </summary>
        public string Getcert(string sysdbCon, string companyid, string yrcode)
        {
            try
            {
                using (IDbConnection conTkn = new SqlConnection(sysdbCon))
                {
                    var strCert = conTkn.Query<string>(@"select zatcacert from glcalend with(nolock) where calcomp=@companyid and yrcode =@yrcode", new { companyid, yrcode }, null, true, null, null).FirstOrDefault();
                    return InfoHelper.DecryptZatca(strCert);
                }
            }
            catch (Exception e)
            {
                return "-999#" + e.Message;
            }
        }
        /// <summary>
        /// Same lookup as Getcert, for the privatekey column.
        /// </summary>
        public string GetPrivateKey(string sysdbCon, string companyid, string yrcode)
        {
            try
            {
                using (IDbConnection conTkn = new SqlConnection(sysdbCon))
                {
                    var strKey = conTkn.Query<string>(@"select privatekey from glcalend with(nolock) where calcomp=@companyid and yrcode =@yrcode", new { companyid, yrcode }, null, true, null, null).FirstOrDefault();
                    return InfoHelper.DecryptZatca(strKey);
                }
            }
            catch (Exception e)
            {
                return "-999#" + e.Message;
            }
        }
        // Stores the certificate or private key of the file at path (its body on one line, CryptZatca) in glcalend's
        // column (zatcacert or privatekey) for calcomp = companyid, where Getcert / GetPrivateKey read it back.
        public string SaveToGlcalend(string sysdbCon, string companyid, string column, string path)
        {
            // This tag goes between the code and the message of every status. For the zatcacert
            // column, a missing file gives "-101#Savezatcacert#File not found: " followed by the
            // path.
            string where = "#Save" + column + "#";
            try
            {
                if (!System.IO.File.Exists(path))
                {
                    return "-101" + where + "File not found: " + path;
                }
                // The file is read through InfoHelper.ReadPrivateAndPublicKeyOneLine, and only its
                // keyOneLine text is stored. A blank result is reported as -102 before the
                // database is touched.
                string body = InfoHelper.ReadPrivateAndPublicKeyOneLine(path).keyOneLine;
                if (string.IsNullOrWhiteSpace(body))
                {
                    return "-102" + where + "File is empty: " + path;
                }
                using (IDbConnection conTkn = new SqlConnection(sysdbCon))
                {
                    // The column name is joined into the statement text, since an identifier
                    // cannot be a parameter; the encoded value and the company are bound as
                    // parameters. The update has no yrcode filter, so every glcalend row of the
                    // company receives the same value, and Getcert and GetPrivateKey read it for
                    // any year.
                    int rows = conTkn.Execute("update glcalend set " + column + " = @Value where calcomp = @companyid", new { Value = InfoHelper.CryptZatca(body), companyid });
                    // Zero affected rows means the company has no glcalend row; this is reported
                    // as -103.
                    return rows > 0 ? "0" : "-103" + where + "No glcalend row for company " + companyid;
                }
            }
            catch (Exception e)
            {
                // Connection, file or encoding failures return -999 with the step tag and the
                // message.
                return "-999" + where + e.Message;
            }
        }
    }
}
