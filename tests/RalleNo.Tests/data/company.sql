-- Company 01 year 2024: branch B1, sales centre C1, customer CU1, supplier SU1, tenant T1; items I1 (standard),
-- I2 (zero-rated), I3 (exempt). Invoices (invtype 1 unless said): 1 standard, 2 simplified, 3 simplified with
-- standard, zero-rated and exempt lines, a 10% discount and a charge; 11 a return (invtype 21, sales_dh),
-- 12 a tenant's (sysno 20), 13 a weighed item (sysno 21), 14 a supplier's (sysno 22); 4 a line with a free quantity and
-- a 10% discount; 20 stored UBL only. Branch O'B has an unsent invoice 1 and no sale.
INSERT INTO stbranch (company, brnno) VALUES ('01', 'B1');
INSERT INTO salecntr (dp_brno, dp_dept, dp_name, Other_Scheme_Type, Other_id_SchemeID, street_name, bldg_no, district, city_text, postal_code, country_code)
VALUES ('B1', 'C1', 'Main', 'CRN', '1010010000', 'King Fahd Road', '1234', 'Al Olaya', 'Riyadh', '12211', 1);
INSERT INTO customer (cu_company, cu_code, cf_fcy, cu_name, clnt_taxcode) VALUES ('B1', 'CU1', '', 'Customer Co', '311111111100003');
INSERT INTO customer_ei (cu_company, cu_code, cf_fcy, street_name, bldg_no, district, city_text, postal_code, area_name, country_code)
VALUES ('B1', 'CU1', '', 'Olaya Street', '2222', 'Al Malaz', 'Riyadh', '12222', 'Riyadh', 1);
INSERT INTO supplier (cu_company, cu_code, cf_fcy, cu_name) VALUES ('B1', 'SU1', '', 'Supplier Co');
INSERT INTO supplier_ei (cu_company, cu_code, cf_fcy, street_name, bldg_no, district, city_text, postal_code, country_code)
VALUES ('B1', 'SU1', '', 'Tahlia Street', '3333', 'Al Safa', 'Jeddah', '23333', 1);
INSERT INTO retenants (company, code, fcy, name, clnt_taxcode) VALUES ('B1', 'T1', '', 'Tenant Co', '322222222200003');
INSERT INTO retenants_ei (company, Code, fcy, street_name, bldg_no, district, city_text, postal_code, country_code)
VALUES ('B1', 'T1', '', 'Prince Sultan Road', '4444', 'Al Rawdah', 'Jeddah', '24444', 1);
INSERT INTO retrans_dt (company, trtype, ref, tenant_code, fcy) VALUES ('B1', '1', 12, 'T1', '');
INSERT INTO orcountry (country_id, standard_country_code) VALUES (1, 'SA');
INSERT INTO orpacking (pack_id, standard_unit_code) VALUES ('PC', 'PCE');
INSERT INTO stitems (itemno, name) VALUES ('I1', 'Rice'), ('I2', 'Insulin'), ('I3', 'Card fee');
INSERT INTO stitmphoto (itemno, unicode, exemption_reason_code) VALUES ('I2', 'PC', 'VATEX-SA-35'), ('I3', 'PC', 'VATEX-SA-29');
INSERT INTO sales_hd (company, slcenter, invtype, ref, branch, invdate, chkdate, custno, custnm, fcy, invdspc, extamt, PriceVatType, No_round_nm, vat_percent, sysno, datetime_stamp, clnt_taxcode) VALUES
('B1', 'C1', '1', 1, 'B1', '2024-03-10', '20240310', 'CU1', 'Customer Co', '', 0, 0, 1, 0, 15, 1, '2024-03-10 09:30:00', '311111111100003'),
('B1', 'C1', '1', 2, 'B1', '2024-03-10', '20240310', 'CU1', 'Customer Co', '', 0, 0, 1, 0, 15, 1, '2024-03-10 09:40:00', ''),
('B1', 'C1', '1', 3, 'B1', '2024-03-10', '20240310', 'CU1', 'Customer Co', '', 10, 20, 1, 0, 15, 1, '2024-03-10 09:50:00', ''),
('B1', 'C1', '1', 12, 'B1', '2024-03-11', '20240311', 'T1', 'Tenant Co', '', 0, 0, 1, 0, 15, 20, '2024-03-11 10:00:00', '322222222200003'),
('B1', 'C1', '1', 13, 'B1', '2024-03-11', '20240311', 'CU1', 'Customer Co', '', 0, 0, 1, 0, 15, 21, '2024-03-11 10:10:00', '311111111100003'),
('B1', 'C1', '1', 14, 'B1', '2024-03-11', '20240311', 'SU1', 'Supplier Co', '', 0, 0, 1, 0, 15, 22, '2024-03-11 10:20:00', ''),
('B1', 'C1', '1', 4, 'B1', '2024-03-10', '20240310', 'CU1', 'Customer Co', '', 0, 0, 1, 0, 15, 1, '2024-03-10 09:55:00', '');
INSERT INTO sales_dt (company, slcenter, invtype, ref, folio, itemno, name, unicode, pack, qty, fqty, price, discpc, imfcval, Taxtype, cmbkey, itmweight, is_non_gold_item) VALUES
('B1', 'C1', '1', 1, 1, 'I1', 'rice 5kg', 'PC', 'PC', 2, 0, 50, 0, 0, '1', 'I1', 0, 1),
('B1', 'C1', '1', 2, 1, 'I1', 'rice 5kg', 'PC', 'PC', 2, 0, 50, 0, 0, '1', 'I1', 0, 1),
('B1', 'C1', '1', 3, 1, 'I1', 'rice 5kg', 'PC', 'PC', 2, 0, 100, 0, 0, '1', 'I1', 0, 1),
('B1', 'C1', '1', 3, 2, 'I2', 'insulin pen', 'PC', 'PC', 1, 0, 50, 0, 0, '2', 'I2', 0, 1),
('B1', 'C1', '1', 3, 3, 'I3', 'card fee', 'PC', 'PC', 1, 0, 30, 0, 0, '3', 'I3', 0, 1),
('B1', 'C1', '1', 12, 1, 'I1', 'rice 5kg', 'PC', 'PC', 2, 0, 50, 0, 0, '1', 'I1', 0, 1),
('B1', 'C1', '1', 13, 1, 'I1', 'gold ring', 'PC', 'PC', 1, 0, 40, 0, 0, '1', 'I1', 2.5, 0),
('B1', 'C1', '1', 14, 1, 'I1', 'gold bar', 'PC', 'PC', 1, 0, 60, 0, 0, '1', 'I1', 4, 0),
('B1', 'C1', '1', 4, 1, 'I1', 'rice 5kg', 'PC', 'PC', 2, 1, 100, 10, 0, '1', 'I1', 0, 1);
INSERT INTO sales_dh (company, slcenter, invtype, ref, branch, invdate, chkdate, custno, custnm, fcy, extamt, PriceVatType, vat_percent, datetime_stamp, clnt_taxcode, jvref)
VALUES ('B1', 'C1', '21', 11, 'B1', '2024-03-12', '20240312', 'CU1', 'Customer Co', '', 0, 1, 15, '2024-03-12 11:00:00', '311111111100003', 1);
INSERT INTO sales_dd (company, slcenter, invtype, ref, folio, itemno, unicode, pack, dscqty, fqty, dscprice, imfcval, Taxtype, cmbkey)
VALUES ('B1', 'C1', '21', 11, 1, 'I1', 'PC', 'PC', 3, 0, 10, 0, '1', 'I1');
INSERT INTO sales_ei (company, invtype, ref, InvoiceTypeCode, InvoiceTransactionCode, uuid, PaymentType, DebitCreditReason, einv_is_sent, ubl) VALUES
('B1', '1', 1, '388', '0100000', '3cf5ee18-ee25-44ea-a444-2c37ba7f28be', '10', '', -1, NULL),
('B1', '1', 2, '388', '0200000', '8d487816-70b8-4ade-a618-9d620b73814a', '10', '', -1, NULL),
('B1', '1', 3, '388', '0200000', 'a1b2c3d4-0003-4000-8000-000000000003', '10', '', -1, NULL),
('B1', '21', 11, '381', '0100000', 'a1b2c3d4-0011-4000-8000-000000000011', '10', 'Goods returned', -1, NULL),
('B1', '1', 12, '388', '0100000', 'a1b2c3d4-0012-4000-8000-000000000012', '10', '', -1, NULL),
('B1', '1', 13, '388', '0100000', 'a1b2c3d4-0013-4000-8000-000000000013', '10', '', -1, NULL),
('B1', '1', 14, '388', '0100000', 'a1b2c3d4-0014-4000-8000-000000000014', '10', '', -1, NULL),
('B1', '1', 4, '388', '0200000', 'a1b2c3d4-0004-4000-8000-000000000004', '10', '', -1, NULL),
('O''B', '1', 1, '388', '0200000', 'a1b2c3d4-0101-4000-8000-000000000101', '10', '', -1, NULL),
('B1', '1', 20, '388', '0200000', 'a1b2c3d4-0020-4000-8000-000000000020', '10', '', 3, '<Invoice><cbc:ID xmlns:cbc="urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2">20</cbc:ID></Invoice>');
