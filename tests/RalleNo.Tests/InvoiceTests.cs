using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Dapper;
using RalleNo.ElectronicInvoice;
using RalleNo.ElectronicInvoiceHelper;
using RalleNo.ZatcaApiModel;
using Xunit;

namespace RalleNo.Tests
{
    // ZATCA invoices of company 01 (year 2024, database dbc01y24) and of the POS database posdb; data in data/company.sql,
    // data/pos.sql and data/sysdb.sql. Keys: data/invoice-key.pem, onboarded through the gateway stand-in once.
    [Collection("StandIns")]
    public class InvoiceTests
    {
        private const string Server = StandInsFixture.Server;
        private const string Pih = "NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==";
        private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private static string key, certificate, token, secret;
        private readonly StandInsFixture standIns;
        private readonly IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();

        public InvoiceTests(StandInsFixture standIns)
        {
            this.standIns = standIns;
            if (token == null)
            {
                // Onboarding as CreateCSID does it: compliance CSID from the CSR and OTP, then the production CSID.
                string csr = Convert.ToBase64String(File.ReadAllBytes(standIns.Data("invoice-csr.pem")));
                ComplianceResponse compliance = invoice.GenerateCSID(csr, "123345", false);
                string basic = InfoHelper.Base64Encode(compliance.binarySecurityToken + ":" + compliance.secret);
                ComplianceResponse production = invoice.productionCsid(compliance.requestID, basic, false);
                key = InfoHelper.CryptZatca(File.ReadAllText(standIns.Data("invoice-key.pem")));
                certificate = InfoHelper.CryptZatca(InfoHelper.Base64Decode(production.binarySecurityToken));
                secret = InfoHelper.CryptZatca(production.secret);
                token = InfoHelper.CryptZatca(production.binarySecurityToken);
            }
        }

        private string Create(int invno, string invtype = "1", int sysno = 1)
        {
            return invoice.CreateTaxInvoiceUBL(Server, "01", "2024", "B1", "C1", invtype, Pih, "7", invno, sysno, key, certificate, token, secret, false);
        }

        private string CreatePos()
        {
            return invoice.CreateTaxInvoiceUBLPos(Server, "posdb", "B1", 1, 1, Pih, "8", "12211", "Riyadh", "Al Olaya", "King Fahd Road", "1234", "300000000000003", "Ralle Trading", key, certificate);
        }

        private dynamic Stored(int invno, string invtype = "1", string branch = "B1")
        {
            using (var db = new SqlConnection(standIns.Connection("dbc01y24")))
            {
                return db.QuerySingle("select ubl, QRvalue, CurrentInvoiceHash, InvoiceCounterValue, previousInvoiceHash, einv_is_sent, reason_not_sent from sales_ei where company = @branch and invtype = @invtype and ref = @invno", new { branch, invtype, invno });
            }
        }

        private dynamic StoredPos(int reff = 1)
        {
            using (var db = new SqlConnection(standIns.Connection("posdb")))
            {
                return db.QuerySingle("select ubl, QRvalue, CurrentInvoiceHash, einv_is_sent, reason_not_sent from pos_ei where company = 'B1' and contr = 1 and ref = @reff", new { reff });
            }
        }

        private static XElement Root(string ubl)
        {
            return XDocument.Parse(ubl).Root;
        }

        private static string Amount(XElement parent, string name)
        {
            return decimal.Parse(parent.Element(Cbc + name).Value, CultureInfo.InvariantCulture).ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static string DigestOf(string ubl)
        {
            return InfoHelper.GetHashAndQrFrmUbl(ubl).Item2.InnerText;
        }

        [Fact]
        public void CreateTaxInvoiceUBL_signs_clears_and_stores_a_standard_invoice()
        {
            Assert.Equal("0", Create(1));
            dynamic row = Stored(1);
            Assert.Equal(3, (int)row.einv_is_sent);
            Assert.Equal("7", (string)row.InvoiceCounterValue);
            Assert.Equal(Pih, (string)row.previousInvoiceHash);
            Assert.Equal(DigestOf(row.ubl), (string)row.CurrentInvoiceHash);
            Assert.Equal(InfoHelper.GetHashAndQrFrmUbl(row.ubl).Item1.InnerText, (string)row.QRvalue);
            Assert.Equal("0100000", Root(row.ubl).Element(Cbc + "InvoiceTypeCode").Attribute("name").Value);
        }

        [Fact]
        public void CreateTaxInvoiceUBL_signs_a_simplified_invoice_and_stores_its_qr_and_hash_unsent()
        {
            Assert.Equal("0", Create(2));
            dynamic row = Stored(2);
            Assert.Equal(0, (int)row.einv_is_sent);
            Assert.Equal(DigestOf(row.ubl), (string)row.CurrentInvoiceHash);
            byte[] qr = Convert.FromBase64String((string)row.QRvalue);
            Assert.Equal("Ralle Trading", Encoding.UTF8.GetString(qr, 2, qr[1]));
        }

        [Fact]
        public void CreateTaxInvoiceUBL_answers_a_missing_tax_code_and_marks_the_invoice_unsent()
        {
            Execute("sysdb", "update glcalend set taxcode = NULL where calcomp = '01'");
            try
            {
                Assert.Equal("-102# TaxCode Is Null Or Empty", Create(2));
            }
            finally
            {
                Execute("sysdb", "update glcalend set taxcode = '300000000000003' where calcomp = '01'");
            }
            dynamic row = Stored(2);
            Assert.Equal(5, (int)row.einv_is_sent);
            Assert.Equal("-102# TaxCode Is Null Or Empty", (string)row.reason_not_sent);
            Assert.Equal("-101#No Sales Data", Create(99));
            // A branch code with a quote is a value of the status update, not a piece of its SQL.
            Assert.Equal("-101#No Sales Data", invoice.CreateTaxInvoiceUBL(Server, "01", "2024", "O'B", "C1", "1", Pih, "7", 1, 1, key, certificate, token, secret, false));
            Assert.Equal("-101#No Sales Data", (string)Stored(1, "1", "O'B").reason_not_sent);
        }

        // A free quantity is discounted once: 1 x (100 - 10%) = 90 and its VAT 13.50.
        [Fact]
        public void Ubl_free_quantity_line_carries_the_discounted_amount()
        {
            Assert.Equal("0", Create(4));
            XElement free = Root((string)Stored(4).ubl).Elements(Cac + "InvoiceLine").First(l => l.Element(Cbc + "FreeOfChargeIndicator")?.Value == "true");
            Assert.Equal("90 13.5", Amount(free, "LineExtensionAmount") + " " + Amount(free.Element(Cac + "TaxTotal"), "TaxAmount"));
        }

        [Fact]
        public void ZatcaReporting_reports_the_stored_simplified_invoice()
        {
            Assert.Equal("0", Create(2));
            Assert.Equal("0", invoice.ZatcaReporting(Server, "dbc01y24", "B1", "C1", "1", 2, token, secret, false));
            Assert.Equal(3, (int)Stored(2).einv_is_sent);
        }

        [Fact]
        public void ZatcaReporting_answers_a_missing_invoice_and_a_refused_standard_one()
        {
            Assert.Equal("-9991#ZatcaReporting#No Data to Send", invoice.ZatcaReporting(Server, "dbc01y24", "B1", "C1", "1", 99, token, secret, false));
            Assert.Equal("0", Create(1));
            string refused = invoice.ZatcaReporting(Server, "dbc01y24", "B1", "C1", "1", 1, token, secret, false);
            Assert.StartsWith("-9996#ZatcaReporting#BadRequest#", refused);
            Assert.Contains("invoice-type-mismatch", refused);
            dynamic row = Stored(1);
            Assert.Equal(1, (int)row.einv_is_sent);
            Assert.Equal(refused, (string)row.reason_not_sent);
        }

        [Fact]
        public void ZatcaClearanceM_clears_the_stored_standard_invoice_and_answers_a_missing_one()
        {
            Assert.Equal("0", Create(1));
            Assert.Equal("0", invoice.ZatcaClearanceM(Server, "dbc01y24", "B1", "C1", "1", 1, token, secret, false));
            Assert.Equal("-100#No Data to Send", invoice.ZatcaClearanceM(Server, "dbc01y24", "B1", "C1", "1", 99, token, secret, false));
            Assert.Equal("-100#No Data to Send", invoice.zatca_clearance(Server, "01", "2024", "B1", "C1", "1", Pih, 99));
        }

        [Fact]
        public void DownloadUBL_writes_the_stored_ubl_and_answers_a_path_it_cannot_write()
        {
            string path = Path.Combine(standIns.Work, "invoice-20.xml");
            Assert.Equal("0", invoice.DownloadUBL(Server, "dbc01y24", path, "B1", "1", 20));
            Assert.Equal((string)Stored(20).ubl, File.ReadAllText(path));
            Assert.StartsWith("-999#", invoice.DownloadUBL(Server, "dbc01y24", Path.Combine(standIns.Work, "no-such-folder", "x.xml"), "B1", "1", 20));
        }

        [Fact]
        public void CreateTaxInvoiceUBLPos_then_ZatcaReportingPos_sign_store_and_report_the_pos_sale()
        {
            Assert.Equal("0", CreatePos());
            dynamic row = StoredPos();
            Assert.Equal(0, (int)row.einv_is_sent);
            Assert.Equal(DigestOf(row.ubl), (string)row.CurrentInvoiceHash);
            var subtotals = Root((string)row.ubl).Element(Cac + "TaxTotal").Elements(Cac + "TaxSubtotal").Select(t => t.Element(Cac + "TaxCategory"));
            Assert.Equal(new[] { "S", "E VATEX-SA-29" }, subtotals.Select(c => (c.Element(Cbc + "ID").Value + " " + (string)c.Element(Cbc + "TaxExemptionReasonCode")).Trim()));
            Assert.Equal("0", invoice.ZatcaReportingPos(Server, "posdb", "B1", 1, 1, token, secret, false));
            Assert.Equal(3, (int)StoredPos().einv_is_sent);
        }

        [Fact]
        public void CreateTaxInvoiceUBLPos_and_ZatcaReportingPos_answer_a_missing_sale_and_a_wrong_secret()
        {
            Assert.Equal("-101#No Sales Data", invoice.CreateTaxInvoiceUBLPos(Server, "posdb", "B1", 1, 99, Pih, "8", "12211", "Riyadh", "Al Olaya", "King Fahd Road", "1234", "300000000000003", "Ralle Trading", key, certificate));
            Assert.Equal("-9991#ZatcaReporting#No Data to Send", invoice.ZatcaReportingPos(Server, "posdb", "B1", 1, 99, token, secret, false));
            Assert.Equal("0", CreatePos());
            string refused = invoice.ZatcaReportingPos(Server, "posdb", "B1", 1, 1, token, InfoHelper.CryptZatca("wrong"), false);
            Assert.StartsWith("-9996#ZatcaReporting#Unauthorized#", refused);
            Assert.Equal(refused, (string)StoredPos().reason_not_sent);
        }

        [Fact]
        public void CreateTaxInvoiceUBLPos_builds_a_line_without_item_key_or_name()
        {
            Assert.Equal("0", invoice.CreateTaxInvoiceUBLPos(Server, "posdb", "B1", 1, 2, Pih, "9", "12211", "Riyadh", "Al Olaya", "King Fahd Road", "1234", "300000000000003", "Ralle Trading", key, certificate));
            XElement item = Root((string)StoredPos(2).ubl).Element(Cac + "InvoiceLine").Element(Cac + "Item");
            Assert.Equal("", item.Element(Cbc + "Name").Value);
            Assert.Null(item.Element(Cac + "SellersItemIdentification"));
        }

        // UBLGenerator: S 2 x 100, Z 50, E 30, 10% document discount split per category, a charge of 20 at the standard rate.
        [Fact]
        public void Ubl_carries_each_tax_category_its_share_of_the_discount_and_the_charge()
        {
            Assert.Equal("0", Create(3));
            XElement ubl = Root(Stored(3).ubl);
            var subtotals = ubl.Elements(Cac + "TaxTotal").First().Elements(Cac + "TaxSubtotal").ToDictionary(
                s => s.Element(Cac + "TaxCategory").Element(Cbc + "ID").Value,
                s => Amount(s, "TaxableAmount") + "/" + Amount(s, "TaxAmount") + "/" + (string)s.Element(Cac + "TaxCategory").Element(Cbc + "TaxExemptionReasonCode"));
            Assert.Equal("200/30/", subtotals["S"]);
            Assert.Equal("45/0/VATEX-SA-35", subtotals["Z"]);
            Assert.Equal("27/0/VATEX-SA-29", subtotals["E"]);
            var charges = ubl.Elements(Cac + "AllowanceCharge").Select(a => a.Element(Cbc + "ChargeIndicator").Value + " " + a.Element(Cac + "TaxCategory").Element(Cbc + "ID").Value + " " + Amount(a, "Amount"));
            Assert.Equal(new[] { "false S 20", "false Z 5", "false E 3", "true S 20" }, charges);
            XElement total = ubl.Element(Cac + "LegalMonetaryTotal");
            Assert.Equal("280 28 20 272 302", string.Join(" ", new[] { "LineExtensionAmount", "AllowanceTotalAmount", "ChargeTotalAmount", "TaxExclusiveAmount", "TaxInclusiveAmount" }.Select(n => Amount(total, n))));
            Assert.Equal(new[] { "S", "Z", "E" }, ubl.Elements(Cac + "InvoiceLine").Select(l => l.Element(Cac + "Item").Element(Cac + "ClassifiedTaxCategory").Element(Cbc + "ID").Value));
        }

        // GetDataFromAccount: sysno picks tenants (20), weighed items (21: customer, weight as quantity, the line's own name)
        // or suppliers (22: weight, line name); any other sysno reads sales_hd/sales_dt, the customer and the item's name;
        // returns (invtype 21/22) read sales_dh/sales_dd, whose query has no invoice discount.
        [Theory]
        [InlineData("1", 1, 1, "Customer Co", "2", "Rice")]
        [InlineData("1", 12, 20, "Tenant Co", "2", "Rice")]
        [InlineData("1", 13, 21, "Customer Co", "2.5", "gold ring")]
        [InlineData("1", 14, 22, "Supplier Co", "4", "gold bar")]
        [InlineData("21", 11, 1, "Customer Co", "3", "Rice")]
        public void GetDataFromAccount_reads_the_buyer_quantity_and_name_from_the_variant_for_invtype_and_sysno(string invtype, int invno, int sysno, string buyer, string qty, string item)
        {
            Assert.Equal("0", Create(invno, invtype, sysno));
            XElement ubl = Root(Stored(invno, invtype).ubl);
            Assert.Equal(buyer, ubl.Element(Cac + "AccountingCustomerParty").Descendants(Cbc + "RegistrationName").Single().Value);
            XElement line = ubl.Element(Cac + "InvoiceLine");
            Assert.Equal(decimal.Parse(qty), decimal.Parse(line.Element(Cbc + "InvoicedQuantity").Value));
            Assert.Equal(item, line.Element(Cac + "Item").Element(Cbc + "Name").Value);
        }

        private void Execute(string db, string sql)
        {
            using (var con = new SqlConnection(standIns.Connection(db)))
            {
                con.Execute(sql);
            }
        }
    }
}
