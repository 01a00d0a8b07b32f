-- Database sysdb: the financial-year calendar with each company's ZATCA keys (glcalend), lookup texts (systbl),
-- the ZATCA CSID requests (CSID_TBL) and the device version log (taxlog).
CREATE TABLE glcalend (
	calcomp nvarchar(10) NOT NULL, yrcode nvarchar(10) NOT NULL, calname nvarchar(200), yrclosed bit, sysno int,
	vat_percent decimal(18,4), vat_start datetime, taxcode nvarchar(20), pricevattype int, vatregtype int, vat_clc_mthd int,
	Is_E_inv bit, new_resturant_sys bit, Group_VAT_ID nvarchar(20), lcl_fcy_standard nvarchar(5),
	privatekey nvarchar(max), zatcacert nvarchar(max), publickey nvarchar(max), pass nvarchar(max),
	PRIMARY KEY (calcomp, yrcode)
);
CREATE TABLE systbl (
	tb_serial nvarchar(50) NOT NULL PRIMARY KEY, tb_ltext nvarchar(500)
);
CREATE TABLE CSID_TBL (
	Folio nvarchar(20) NOT NULL, DeviceSN nvarchar(100) NOT NULL,
	emailAddress nvarchar(200), OU nvarchar(200), O nvarchar(200), CN nvarchar(200), SN nvarchar(200), UID nvarchar(50),
	title nvarchar(50), registeredAddress nvarchar(200), businessCategory nvarchar(200),
	binarySecurityToken nvarchar(max), Secret nvarchar(max), Cert nvarchar(max), RequestID nvarchar(50),
	PrivateKey nvarchar(max), PublicKey nvarchar(max), IssueDate datetime, ExpirDate datetime, serialno nvarchar(100), csr nvarchar(max),
	PRIMARY KEY (Folio, DeviceSN)
);
CREATE TABLE taxlog (
	s nvarchar(200) NOT NULL PRIMARY KEY, d nvarchar(max)
);
