-- Company 01, year 2024 (database dbc01y24): VAT 15%, prices without VAT (pricevattype 1).
INSERT INTO glcalend (calcomp, yrcode, calname, yrclosed, sysno, vat_percent, vat_start, taxcode, pricevattype, vatregtype, vat_clc_mthd, Is_E_inv, new_resturant_sys, lcl_fcy_standard)
VALUES ('01', '2024', 'Ralle Trading', 0, 1, 15, '2020-01-01', '300000000000003', 1, 1, 1, 1, 0, 'SAR');
INSERT INTO systbl (tb_serial, tb_ltext) VALUES
('VATEX-SA-35', 'Medicines and medical equipment'),
('VATEX-SA-29', 'Financial services mentioned in Article 29 of the VAT Regulations');
