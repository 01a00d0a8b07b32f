-- The POS database (its name is the DBname/dbName argument of CreateTaxInvoiceUBLPos and ZatcaReportingPos):
-- POS sales (pos_hd, pos_dt), their e-invoice data (pos_ei), items and exemption texts.
CREATE TABLE pos_hd (
	company nvarchar(10) NOT NULL, contr int NOT NULL, ref int NOT NULL, invdate datetime, entries int, slperson int, paytype int,
	chargepctg decimal(18,4), chargeamt decimal(18,4), invdspc decimal(18,4), disccard nvarchar(30), cardtype int,
	invttl decimal(18,4), invcst decimal(18,4), invdsvl decimal(18,4), valafds decimal(18,4), invpaid decimal(18,4),
	pricetp nvarchar(5), slcenter nvarchar(10), invorrtrn nvarchar(5), cashamt decimal(18,4), modified bit, salinvno int, salctrno int,
	tdatetime datetime, cktype int, geninv int, rref int, rcontr int, ccpaid decimal(18,4), ccconus bit, prepaidamt decimal(18,4),
	fmbranch nvarchar(10), mobile nvarchar(20), fcamt decimal(18,4), custtype int, paycard nvarchar(30), saned_amt decimal(18,4),
	rtncshamt decimal(18,4), dfvchramt decimal(18,4), frc_rtncash bit, vat_amt_rcvd decimal(18,4), taxfree_sales decimal(18,4),
	hlldscnt decimal(18,4), discamt bit, No_round_nm bit, PriceVatType int, CashDsc4RtnPrepaid decimal(18,4), outside_order bit,
	stcpay_amt decimal(18,4), Qitaf_amt decimal(18,4), vat_percent decimal(18,4), bk_amount decimal(18,4),
	PRIMARY KEY (company, contr, ref)
);
CREATE TABLE pos_dt (
	company nvarchar(10) NOT NULL, contr int NOT NULL, ref int NOT NULL, srlno int NOT NULL, cmbkey nvarchar(50), barcode nvarchar(30),
	qty decimal(18,4), price decimal(18,4), dscprsnt decimal(18,4), rtrnd decimal(18,4), dsc_amt decimal(18,4), offer_amt decimal(18,4),
	nqati_prcnt decimal(18,4), scl_barcode nvarchar(30), taxtype nvarchar(5),
	PRIMARY KEY (company, contr, ref, srlno)
);
CREATE TABLE pos_ei (
	company nvarchar(10) NOT NULL, contr int NOT NULL, ref int NOT NULL, InvoiceTypeCode nvarchar(10), tax_invoice_type nvarchar(10),
	uuid nvarchar(100), previousInvoiceHash nvarchar(max), QRvalue nvarchar(max), Order_ref_id nvarchar(50), ContractDocRef nvarchar(50),
	PaymentType nvarchar(10), InvoiceTransactionCode nvarchar(10), DebitCreditReason nvarchar(500), CurrentInvoiceHash nvarchar(max),
	InvoiceCounterValue nvarchar(20), LatestDeliveryDate datetime, einv_is_sent int, reason_not_sent nvarchar(max), ubl nvarchar(max),
	invoice_charges decimal(18,4),
	PRIMARY KEY (company, contr, ref)
);
CREATE TABLE positems (
	barcode nvarchar(30) NOT NULL PRIMARY KEY, name nvarchar(200), exemption_reason_code nvarchar(50)
);
CREATE TABLE posexemption (
	exemption_code nvarchar(50) NOT NULL PRIMARY KEY, exemption_ltext nvarchar(500)
);
