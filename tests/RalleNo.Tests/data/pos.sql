-- POS database: branch B1, till (contr) 1, sale 1: a standard-rated and an exempt line, simplified (0200000);
-- sale 2: one line without an item key, of an item missing from positems.
INSERT INTO positems (barcode, name, exemption_reason_code) VALUES ('P1', 'Coffee', NULL), ('P2', 'Card fee', 'VATEX-SA-29');
INSERT INTO posexemption (exemption_code, exemption_ltext) VALUES ('VATEX-SA-29', 'Financial services mentioned in Article 29 of the VAT Regulations');
INSERT INTO pos_hd (company, contr, ref, invdate, tdatetime, invdspc, invdsvl, PriceVatType, No_round_nm, vat_percent, salinvno)
VALUES ('B1', 1, 1, '2024-03-10', '2024-03-10 12:00:00', 0, 0, 1, 0, 15, 0), ('B1', 1, 2, '2024-03-10', '2024-03-10 12:10:00', 0, 0, 1, 0, 15, 0);
INSERT INTO pos_dt (company, contr, ref, srlno, cmbkey, barcode, qty, price, dscprsnt, offer_amt, taxtype) VALUES
('B1', 1, 1, 1, 'P1', 'P1', 2, 20, 0, 0, '1'),
('B1', 1, 1, 2, 'P2', 'P2', 1, 10, 0, 0, '3'),
('B1', 1, 2, 1, NULL, 'P9', 1, 5, 0, 0, '1');
INSERT INTO pos_ei (company, contr, ref, InvoiceTypeCode, InvoiceTransactionCode, uuid, PaymentType, einv_is_sent)
VALUES ('B1', 1, 1, '388', '0200000', '5a4c1e2b-0001-4000-8000-00000000b101', '10', -1), ('B1', 1, 2, '388', '0200000', '5a4c1e2b-0002-4000-8000-00000000b102', '10', -1);
