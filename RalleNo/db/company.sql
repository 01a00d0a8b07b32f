-- Company year database dbc<companyid>y<yy> (e.g. dbc01y24 for company 01, year code 2024), opened by CreateTaxInvoiceUBL,
-- ZatcaReporting, ZatcaClearanceM and DownloadUBL: sales (sales_hd/sales_dt, returns sales_dh/sales_dd), their e-invoice data
-- (sales_ei), customers, suppliers, tenants and the lookups that GetDataFromAccount joins.
CREATE TABLE sales_hd (
	company nvarchar(10) NOT NULL, slcenter nvarchar(10) NOT NULL, invtype nvarchar(10) NOT NULL, ref int NOT NULL, branch nvarchar(10),
	invdate datetime, custno nvarchar(20), custnm nvarchar(200), glser nvarchar(20), dsctype nvarchar(5), pstmode int, fcy nvarchar(5),
	fcyrate decimal(18,6), duedate datetime, invttl decimal(18,4), invcst decimal(18,4), invdspc decimal(18,4), invdsvl decimal(18,4),
	valafds decimal(18,4), invpaid decimal(18,4), caser nvarchar(20), entries int, released bit, posted bit, fixrate bit,
	extamt decimal(18,4), extser nvarchar(20), pricetp nvarchar(5), ischeque bit, chkno nvarchar(20), chkdate datetime, lastupdt datetime,
	jvgenrt bit, cccommsn decimal(18,4), belowbal bit, fcy2 nvarchar(5), ccpayment decimal(18,4), rplsamt decimal(18,4),
	pdother decimal(18,4), slcode nvarchar(20), prpaidamt decimal(18,4), instldays int, instflag bit, slcmnd decimal(18,4),
	inv_printed bit, bendit bit, modified bit, rqstorder int, rqststld bit, carrier nvarchar(50), rcvdtrn bit, usrid nvarchar(20),
	address nvarchar(200), suspend bit, rtnref int, ispurchase bit, stkjvno int, posinv int, sanedcrd_amt decimal(18,4),
	rtncash_dfrpl decimal(18,4), invlocked bit, remarks2 nvarchar(500), remarks nvarchar(500), vat_amt_rcvd decimal(18,4),
	taxfree_sales decimal(18,4), clnt_taxcode nvarchar(20), clnt_kind nvarchar(5), hlldscnt decimal(18,4), sysno int, No_round_nm bit,
	PriceVatType int, smssent bit, stcpay_amt decimal(18,4), fc2lcamt decimal(18,4), qitaf_amt decimal(18,4), whlslinv bit,
	fsh_printed bit, vat_percent decimal(18,4), fqtyval decimal(18,4), datetime_stamp datetime, discountedBill bit, Fusrprintinv nvarchar(20),
	PRIMARY KEY (company, slcenter, invtype, ref)
);
CREATE TABLE sales_dt (
	company nvarchar(10) NOT NULL, slcenter nvarchar(10) NOT NULL, invtype nvarchar(10) NOT NULL, ref int NOT NULL, folio int NOT NULL,
	invdate datetime, itemno nvarchar(30), name nvarchar(200), unicode nvarchar(10), qty decimal(18,4), fqty decimal(18,4),
	price decimal(18,4), discpc decimal(18,4), cost decimal(18,4), ds_acfm decimal(18,4), sl_acfm decimal(18,4), gclass nvarchar(10),
	custno nvarchar(20), fcy nvarchar(5), barcode nvarchar(30), imfcval decimal(18,4), pack nvarchar(10), pkqty decimal(18,4),
	shadd nvarchar(10), shdpk decimal(18,4), shdqty decimal(18,4), frtqty decimal(18,4), rtnqty decimal(18,4), whno nvarchar(10),
	cmbkey nvarchar(50), rplct_post bit, sold_item_status int, Taxtype nvarchar(5), ps_item_vat decimal(18,4), dsc_amt decimal(18,4),
	itmweight decimal(18,4), is_non_gold_item bit,
	PRIMARY KEY (company, slcenter, invtype, ref, folio)
);
CREATE TABLE sales_dh (
	company nvarchar(10) NOT NULL, slcenter nvarchar(10) NOT NULL, invtype nvarchar(10) NOT NULL, ref int NOT NULL, branch nvarchar(10),
	invdate datetime, custno nvarchar(20), custnm nvarchar(200), glser nvarchar(20), dsctype nvarchar(5), pstmode int, fcy nvarchar(5),
	fcyrate decimal(18,6), duedate datetime, invttl decimal(18,4), invcst decimal(18,4), valafds decimal(18,4), invpaid decimal(18,4),
	caser nvarchar(20), entries int, released bit, posted bit, fixrate bit, extamt decimal(18,4), extser nvarchar(20), pricetp nvarchar(5),
	ischeque bit, chkno nvarchar(20), chkdate datetime, lastupdt datetime, jvgenrt bit, cccommsn decimal(18,4), belowbal bit,
	fcy2 nvarchar(5), ccpayment decimal(18,4), rplsamt decimal(18,4), pdother decimal(18,4), slcode nvarchar(20), instldays int,
	instflag bit, slcmnd decimal(18,4), inv_printed bit, bendit bit, modified bit, rqstorder int, rqststld bit, carrier nvarchar(50),
	rcvdtrn bit, usrid nvarchar(20), address nvarchar(200), suspend bit, ispurchase bit, stkjvno int, posinv int,
	vat_amt_rcvd decimal(18,4), taxfree_sales decimal(18,4), clnt_taxcode nvarchar(20), clnt_kind nvarchar(5), PriceVatType int,
	vat_percent decimal(18,4), datetime_stamp datetime, jvref int,
	PRIMARY KEY (company, slcenter, invtype, ref)
);
CREATE TABLE sales_dd (
	company nvarchar(10) NOT NULL, slcenter nvarchar(10) NOT NULL, invtype nvarchar(10) NOT NULL, ref int NOT NULL, folio int NOT NULL,
	invdate datetime, itemno nvarchar(30), unicode nvarchar(10), dscqty decimal(18,4), fqty decimal(18,4), dscprice decimal(18,4),
	cost decimal(18,4), ds_acfm decimal(18,4), sl_acfm decimal(18,4), gclass nvarchar(10), custno nvarchar(20), fcy nvarchar(5),
	barcode nvarchar(30), imfcval decimal(18,4), pack nvarchar(10), pkqty decimal(18,4), shadd nvarchar(10), shdpk decimal(18,4),
	shdqty decimal(18,4), frtqty decimal(18,4), rtnqty decimal(18,4), whno nvarchar(10), cmbkey nvarchar(50), rplct_post bit,
	Taxtype nvarchar(5),
	PRIMARY KEY (company, slcenter, invtype, ref, folio)
);
CREATE TABLE sales_ei (
	company nvarchar(10) NOT NULL, invtype nvarchar(10) NOT NULL, ref int NOT NULL, InvoiceTypeCode nvarchar(10), tax_invoice_type nvarchar(10),
	uuid uniqueidentifier, previousInvoiceHash nvarchar(max), QRvalue nvarchar(max), Order_ref_id nvarchar(50), ContractDocRef nvarchar(50),
	PaymentType nvarchar(10), InvoiceCounterValue nvarchar(20), InvoiceTransactionCode nvarchar(10), DebitCreditReason nvarchar(500),
	CurrentInvoiceHash nvarchar(max), LatestDeliveryDate datetime, ExemptionReason nvarchar(500), ExemptionCode nvarchar(50),
	ubl nvarchar(max), fullhash nvarchar(max), einv_is_sent int, reason_not_sent nvarchar(max),
	PRIMARY KEY (company, invtype, ref)
);
CREATE TABLE customer (
	cu_company nvarchar(10) NOT NULL, cu_code nvarchar(20) NOT NULL, cf_fcy nvarchar(5) NOT NULL, cu_name nvarchar(200), cu_lname nvarchar(200),
	cu_class nvarchar(10), cu_addrs nvarchar(200), cu_laddrs nvarchar(200), cu_tel nvarchar(30), cu_fax nvarchar(30), cu_tlx nvarchar(30),
	cu_email nvarchar(100), cu_cntactp nvarchar(100), cu_title nvarchar(50), cu_crlmt decimal(18,4), cu_pymnt int, cu_status int,
	cu_opnbal decimal(18,4), cu_curbal decimal(18,4), cf_opnfcy nvarchar(20), cf_curfcy nvarchar(20), cu_xrf nvarchar(20), cu_alwcr bit,
	cu_ctlser nvarchar(20), lastupdt datetime, cu_lcaloc decimal(18,4), cu_fcaloc decimal(18,4), cu_instlmnt bit, cu_instldays int,
	cu_install decimal(18,4), modified bit, cmncode int, cu_city nvarchar(50), cu_type nvarchar(5), cu_carrier nvarchar(50),
	cu_mobile nvarchar(20), section nvarchar(20), cu_sendsms bit, cu_onlycsh bit, clnt_taxcode nvarchar(20), taxfree bit, cu_kind nvarchar(5),
	exduplimit bit, individual_clnt bit, cu_invdsc decimal(18,4), slcode nvarchar(20), lst_inv_excd_duedate datetime,
	PRIMARY KEY (cu_company, cu_code, cf_fcy)
);
CREATE TABLE customer_ei (
	cu_company nvarchar(10) NOT NULL, cu_code nvarchar(20) NOT NULL, cf_fcy nvarchar(5) NOT NULL, Other_Scheme_Type nvarchar(10),
	Other_id_SchemeID nvarchar(50), district nvarchar(100), district_l nvarchar(100), city_text nvarchar(100), city_text_l nvarchar(100),
	country_code int, postal_code nvarchar(10), bldg_no nvarchar(10), bldg_no_l nvarchar(10), street_name nvarchar(200),
	street_name_l nvarchar(200), area_name nvarchar(100), area_name_l nvarchar(100), extra_address_no nvarchar(10),
	extra_address_no_l nvarchar(10), street_name2 nvarchar(200), street_name2_l nvarchar(200), Group_VAT_ID nvarchar(20),
	PRIMARY KEY (cu_company, cu_code, cf_fcy)
);
CREATE TABLE supplier (
	cu_company nvarchar(10) NOT NULL, cu_code nvarchar(20) NOT NULL, cf_fcy nvarchar(5) NOT NULL, cu_name nvarchar(200), cu_lname nvarchar(200),
	cu_class nvarchar(10), cu_addrs nvarchar(200), cu_laddrs nvarchar(200), cu_tel nvarchar(30), cu_fax nvarchar(30), cu_tlx nvarchar(30),
	cu_email nvarchar(100), cu_cntactp nvarchar(100), cu_title nvarchar(50), cu_crlmt decimal(18,4), cu_pymnt int, cu_status int,
	cu_opnbal decimal(18,4), cu_curbal decimal(18,4), cf_opnfcy nvarchar(20), cf_curfcy nvarchar(20), cu_xrf nvarchar(20), cu_alwcr bit,
	cu_ctlser nvarchar(20), lastupdt datetime, cu_lcaloc decimal(18,4), cu_fcaloc decimal(18,4), modified bit, cmncode int,
	cu_city nvarchar(50), cu_type nvarchar(5), cu_mobile nvarchar(20), section nvarchar(20), cu_sendsms bit, taxfree bit, cu_kind nvarchar(5),
	PRIMARY KEY (cu_company, cu_code, cf_fcy)
);
CREATE TABLE supplier_ei (
	cu_company nvarchar(10) NOT NULL, cu_code nvarchar(20) NOT NULL, cf_fcy nvarchar(5) NOT NULL, Other_Scheme_Type nvarchar(10),
	Other_id_SchemeID nvarchar(50), district nvarchar(100), district_l nvarchar(100), city_text nvarchar(100), city_text_l nvarchar(100),
	country_code int, postal_code nvarchar(10), bldg_no nvarchar(10), bldg_no_l nvarchar(10), street_name nvarchar(200),
	street_name_l nvarchar(200), area_name nvarchar(100), area_name_l nvarchar(100), extra_address_no nvarchar(10),
	extra_address_no_l nvarchar(10), street_name2 nvarchar(200), street_name2_l nvarchar(200), Group_VAT_ID nvarchar(20),
	PRIMARY KEY (cu_company, cu_code, cf_fcy)
);
CREATE TABLE retrans_dt (
	company nvarchar(10) NOT NULL, trtype nvarchar(10) NOT NULL, ref int NOT NULL, tenant_code nvarchar(20), fcy nvarchar(5)
);
CREATE TABLE retenants (
	company nvarchar(10) NOT NULL, code nvarchar(20) NOT NULL, fcy nvarchar(5) NOT NULL, name nvarchar(200), lname nvarchar(200),
	clnt_taxcode nvarchar(20),
	PRIMARY KEY (company, code, fcy)
);
CREATE TABLE retenants_ei (
	company nvarchar(10) NOT NULL, Code nvarchar(20) NOT NULL, fcy nvarchar(5) NOT NULL, Other_Scheme_Type nvarchar(10),
	Other_id_SchemeID nvarchar(50), district nvarchar(100), district_l nvarchar(100), city_text nvarchar(100), city_text_l nvarchar(100),
	country_code int, postal_code nvarchar(10), bldg_no nvarchar(10), bldg_no_l nvarchar(10), street_name nvarchar(200),
	street_name_l nvarchar(200), area_name nvarchar(100), area_name_l nvarchar(100), extra_address_no nvarchar(10),
	extra_address_no_l nvarchar(10), street_name2 nvarchar(200), street_name2_l nvarchar(200), Group_VAT_ID nvarchar(20),
	PRIMARY KEY (company, Code, fcy)
);
CREATE TABLE salecntr (
	dp_brno nvarchar(10) NOT NULL, dp_dept nvarchar(10) NOT NULL, dp_name nvarchar(100), dp_lname nvarchar(100), dp_cashser nvarchar(20),
	dp_cslser nvarchar(20), dp_oslser nvarchar(20), dp_rcslser nvarchar(20), dp_roslser nvarchar(20), dp_custser nvarchar(20),
	dp_expser nvarchar(20), dp_okdiff bit, dp_diffser nvarchar(20), dp_mainwh nvarchar(10), dp_rtrnwh nvarchar(10), lastupdt datetime,
	dp_comp nvarchar(10), dp_fccrdt bit, nochg_print bit, modified bit, srcst nvarchar(20), cstcode nvarchar(20), dp_crdcardac nvarchar(20),
	dp_rplsac nvarchar(20), dp_cardcomm nvarchar(20), slwhsrc int, prpaidcrdac nvarchar(20), FRC_CRSL_FC bit, inv_form_no int,
	sc_code nvarchar(20), sanedcrd_act nvarchar(20), no_of_invCopies int, custody_ac nvarchar(20), vat_rcvd_act nvarchar(20),
	stcpay_act nvarchar(20), suspended bit, qitaf_act nvarchar(20), slscmnact nvarchar(20), webcmnact nvarchar(20), tprtexpact nvarchar(20),
	Other_Scheme_Type nvarchar(10), Other_id_SchemeID nvarchar(50), bldg_no nvarchar(10), bldg_no_l nvarchar(10), street_name nvarchar(200),
	street_name_l nvarchar(200), area_name nvarchar(100), area_name_l nvarchar(100), extra_address_no nvarchar(10),
	extra_address_no_l nvarchar(10), district nvarchar(100), district_l nvarchar(100), city_text nvarchar(100), city_text_l nvarchar(100),
	street_name2 nvarchar(200), street_name2_l nvarchar(200), postal_code nvarchar(10), Group_VAT_ID nvarchar(20), country_code int,
	PRIMARY KEY (dp_brno, dp_dept)
);
CREATE TABLE stbranch (
	company nvarchar(10) NOT NULL, brnno nvarchar(10) NOT NULL,
	PRIMARY KEY (company, brnno)
);
CREATE TABLE stitems (
	itemno nvarchar(30) NOT NULL PRIMARY KEY, name nvarchar(200)
);
CREATE TABLE stitmphoto (
	itemno nvarchar(30) NOT NULL, unicode nvarchar(10) NOT NULL, exemption_reason_code nvarchar(50),
	PRIMARY KEY (itemno, unicode)
);
CREATE TABLE orpacking (
	pack_id nvarchar(10) NOT NULL PRIMARY KEY, standard_unit_code nvarchar(10)
);
CREATE TABLE glcurr (
	curcode nvarchar(5) NOT NULL PRIMARY KEY, standard_fcy_code nvarchar(5)
);
CREATE TABLE orcountry (
	country_id int NOT NULL PRIMARY KEY, standard_country_code nvarchar(5)
);
CREATE TABLE slinvexp (
	company nvarchar(10) NOT NULL, invtype nvarchar(10) NOT NULL, ref int NOT NULL, transportamt decimal(18,4), transport_vat decimal(18,4),
	transportOnUs bit,
	PRIMARY KEY (company, invtype, ref)
);
CREATE TABLE slpfinger (
	slpcompany nvarchar(20) NOT NULL, slpcode int NOT NULL, mainfp nvarchar(max), secfp nvarchar(max),
	PRIMARY KEY (slpcompany, slpcode)
);
