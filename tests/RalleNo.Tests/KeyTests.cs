using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Dapper;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using RalleNo.ElectronicInvoice;
using RalleNo.ElectronicInvoiceHelper;
using RalleNo.ZatcaApiModel;
using Xunit;

namespace RalleNo.Tests
{
    // Keys and certificates: glcalend's key pair, CSID_TBL's CSID, the ZATCA CSID calls, signing and hashing.
    [Collection("StandIns")]
    public class KeyTests
    {
        private const string Server = StandInsFixture.Server;
        private const string Otp = "123345";
        private readonly StandInsFixture standIns;
        private readonly IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();

        public KeyTests(StandInsFixture standIns)
        {
            this.standIns = standIns;
            standIns.Load("sysdb", standIns.Data("sysdb-keys.sql"));
        }

        private string Pem(string name)
        {
            return File.ReadAllText(standIns.Data(name));
        }

        private string Body(string name)
        {
            return InfoHelper.ReadPrivateAndPublicKeyOneLine(standIns.Data(name)).keyOneLine;
        }

        private T Sysdb<T>(string sql)
        {
            using (var con = new SqlConnection(standIns.Connection("sysdb")))
            {
                return con.Query<T>(sql).First();
            }
        }

        private static ECPoint PublicOfKey(string pem)
        {
            var key = (ECPrivateKeyParameters)((AsymmetricCipherKeyPair)new PemReader(new StringReader(pem)).ReadObject()).Private;
            return new ECPoint(key.Parameters.G.Multiply(key.D).Normalize().GetEncoded(false));
        }

        private static ECPoint PublicOfCert(X509Certificate cert)
        {
            return new ECPoint(((ECPublicKeyParameters)cert.GetPublicKey()).Q.GetEncoded(false));
        }

        private static X509Certificate CertOfToken(string binarySecurityToken)
        {
            return new X509CertificateParser().ReadCertificate(Convert.FromBase64String(InfoHelper.Base64Decode(binarySecurityToken)));
        }

        private ComplianceResponse ComplianceCsid()
        {
            return invoice.GenerateCSID(InfoHelper.Base64Encode(Pem("key-csr.pem")), Otp, false);
        }

        private sealed class ECPoint
        {
            private readonly string hex;

            public ECPoint(byte[] encoded)
            {
                hex = BitConverter.ToString(encoded);
            }

            public override bool Equals(object other)
            {
                return other is ECPoint p && p.hex == hex;
            }

            public override int GetHashCode()
            {
                return hex.GetHashCode();
            }

            public override string ToString()
            {
                return hex;
            }
        }

        private sealed class KeyRow
        {
            public string yrcode, privatekey, zatcacert, publickey, pass;
        }

        [Fact]
        public void CreatePrivateKey_stores_one_secp256k1_key_pair_in_every_year_of_the_company_once()
        {
            Assert.Equal("0", invoice.CreatePrivateKey("02", Server));

            KeyRow[] rows;
            using (var con = new SqlConnection(standIns.Connection("sysdb")))
            {
                rows = con.Query<KeyRow>("select yrcode, privatekey, zatcacert, publickey, pass from glcalend where calcomp = '02' order by yrcode").ToArray();
            }
            Assert.Equal(2, rows.Length);
            Assert.Equal(rows[0].privatekey, rows[1].privatekey);
            string full = InfoHelper.DecryptZatca(rows[0].zatcacert);
            Assert.StartsWith("-----BEGIN EC PRIVATE KEY-----", full);
            Assert.DoesNotContain("BEGIN", rows[0].zatcacert);
            Assert.Equal(string.Concat(full.Split('\n').Where(l => !l.StartsWith("-----")).Select(l => l.Trim())), InfoHelper.DecryptZatca(rows[0].privatekey));
            var key = (ECPrivateKeyParameters)((AsymmetricCipherKeyPair)new PemReader(new StringReader(full)).ReadObject()).Private;
            Assert.Equal("1.3.132.0.10", key.PublicKeyParamSet.Id);
            var pub = (ECPublicKeyParameters)new PemReader(new StringReader(InfoHelper.DecryptZatca(rows[0].pass))).ReadObject();
            Assert.Equal(PublicOfKey(full), new ECPoint(pub.Q.GetEncoded(false)));
            Assert.Equal(Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pub).GetEncoded()), InfoHelper.DecryptZatca(rows[0].publickey));
            Assert.False(File.Exists(Directory.GetCurrentDirectory() + "\\InfoPrivateKey.pem"));

            Assert.StartsWith("-104#", invoice.CreatePrivateKey("02", Server));
            Assert.Equal(rows[0].privatekey, Sysdb<string>("select privatekey from glcalend where calcomp = '02' and yrcode = '2024'"));
        }

        private sealed class CsidRow
        {
            public string binarySecurityToken, Secret, Cert, RequestID, PrivateKey, PublicKey, serialno, csr;
            public DateTime IssueDate, ExpirDate;
        }

        [Fact]
        public void CreateCSID_stores_the_production_csid_issued_for_the_request_and_key()
        {
            string privatekey = InfoHelper.CryptZatca(Body("key-ec.pem"));
            string zatcacert = InfoHelper.CryptZatca(Pem("key-ec.pem"));

            Assert.Equal("0", invoice.CreateCSID(privatekey, zatcacert, Server, "sysdb", Otp, "K1", "DEV-02", false));

            CsidRow row = Sysdb<CsidRow>("select * from CSID_TBL where Folio = 'K1' and DeviceSN = 'DEV-02'");
            string token = InfoHelper.DecryptZatca(row.binarySecurityToken);
            Assert.Equal(InfoHelper.Base64Decode(token), InfoHelper.DecryptZatca(row.Cert));
            X509Certificate cert = CertOfToken(token);
            Assert.Equal(PublicOfKey(Pem("key-ec.pem")), PublicOfCert(cert));
            Assert.Equal("C=SA,OU=Riyadh Branch,O=Key Test Co,CN=POS-02", cert.SubjectDN.ToString());
            Assert.Equal(cert.SerialNumber, new Org.BouncyCastle.Math.BigInteger(row.serialno, 16));
            Assert.True(row.ExpirDate > DateTime.Now.AddYears(4), "the production CSID (5 years), not the compliance one (1 year)");
            Assert.True(row.IssueDate < DateTime.Now);
            Assert.NotEmpty(InfoHelper.DecryptZatca(row.Secret));
            Assert.NotEmpty(row.RequestID);
            Assert.Equal(privatekey, row.PrivateKey);
            Assert.Equal(zatcacert, row.PublicKey);
            Assert.StartsWith("-----BEGIN CERTIFICATE REQUEST-----", InfoHelper.Base64Decode(row.csr));
            Assert.False(File.Exists(Directory.GetCurrentDirectory() + "\\InfoPrivateKey.pem"));
        }

        [Theory]
        [InlineData("000000", "K1", "-9992#{\"errors\":{\"category\":\"Invalid-OTP\"")]
        [InlineData(Otp, "NO-SUCH", "-9993#")]
        public void CreateCSID_answers_a_wrong_otp_or_a_missing_request_and_stores_nothing(string otp, string folio, string code)
        {
            string answer = invoice.CreateCSID(InfoHelper.CryptZatca(Body("key-ec.pem")), InfoHelper.CryptZatca(Pem("key-ec.pem")), Server, "sysdb", otp, folio, "DEV-02", false);

            Assert.StartsWith(code, answer);
            Assert.Null(Sysdb<string>("select Cert from CSID_TBL where Folio = 'K1'"));
            Assert.False(File.Exists(Directory.GetCurrentDirectory() + "\\InfoPrivateKey.pem"));
        }

        [Fact]
        public void GenerateCSID_issues_a_compliance_certificate_for_the_csr_key_only_with_a_valid_otp()
        {
            ComplianceResponse csid = ComplianceCsid();

            Assert.Null(csid.unHandelError);
            Assert.NotEmpty(csid.secret);
            Assert.NotEmpty(csid.requestID);
            Assert.Equal(PublicOfKey(Pem("key-ec.pem")), PublicOfCert(CertOfToken(csid.binarySecurityToken)));

            ComplianceResponse refused = invoice.GenerateCSID(InfoHelper.Base64Encode(Pem("key-csr.pem")), "999999", false);
            Assert.Null(refused.binarySecurityToken);
            Assert.Contains("Invalid-OTP", refused.unHandelError);
        }

        [Fact]
        public void productionCsid_issues_a_long_lived_certificate_for_the_compliance_request_only()
        {
            ComplianceResponse compliance = ComplianceCsid();
            string auth = InfoHelper.Base64Encode(compliance.binarySecurityToken + ":" + compliance.secret);

            ComplianceResponse production = invoice.productionCsid(compliance.requestID, auth, false);

            Assert.Null(production.unHandelError);
            X509Certificate cert = CertOfToken(production.binarySecurityToken);
            Assert.Equal(PublicOfKey(Pem("key-ec.pem")), PublicOfCert(cert));
            Assert.True(cert.NotAfter > DateTime.UtcNow.AddYears(4));
            Assert.NotEqual(compliance.binarySecurityToken, production.binarySecurityToken);

            ComplianceResponse refused = invoice.productionCsid("1", auth, false);
            Assert.Equal("Invalid-Request-ID", refused.errors.code);
            Assert.NotNull(refused.unHandelError);
        }

        [Fact]
        public void ZatcaComplianceInvoice_passes_signed_standard_and_simplified_invoices_and_refuses_a_changed_one()
        {
            ComplianceResponse csid = ComplianceCsid();
            zatcaDllResponsModel signed = invoice.ZatcaDll(Path.Combine(Directory.GetCurrentDirectory(), "ti.xml"), InvoiceSimple.TI, csid.binarySecurityToken, Body("key-ec.pem"));
            zatcaDllResponsModel simplified = invoice.ZatcaDll(Path.Combine(Directory.GetCurrentDirectory(), "csi.xml"), InvoiceSimple.SI, csid.binarySecurityToken, Body("key-ec.pem"));
            Assert.Null(signed.error);

            Assert.Equal("0", invoice.ZatcaComplianceInvoice(signed.hash, InvoiceSimple.TIU, signed.singUbl, csid.binarySecurityToken, csid.secret, false));
            Assert.Equal("0", invoice.ZatcaComplianceInvoice(simplified.hash, InvoiceSimple.SIU, simplified.singUbl, csid.binarySecurityToken, csid.secret, false));
            // Production: the core environment checks with the compliance CSID that it issued.
            ComplianceResponse core = invoice.GenerateCSID(InfoHelper.Base64Encode(Pem("key-csr.pem")), Otp, true);
            Assert.Equal("0", invoice.ZatcaComplianceInvoice(signed.hash, InvoiceSimple.TIU, signed.singUbl, core.binarySecurityToken, core.secret, true));

            string changed = signed.singUbl.Replace(">103.50<", ">93.50<");
            string answer = invoice.ZatcaComplianceInvoice(signed.hash, InvoiceSimple.TIU, changed, csid.binarySecurityToken, csid.secret, false);
            Assert.StartsWith("-104#", answer);
            Assert.Contains("invalid-invoice-hash", answer);
        }

        [Fact]
        public void ZatcaDll_signs_the_invoice_hash_and_writes_a_qr_that_verify_with_the_certificate()
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), "si.xml");
            X509Certificate cert = new X509CertificateParser().ReadCertificate(Encoding.ASCII.GetBytes(Pem("key-cert.pem")));

            zatcaDllResponsModel signed = invoice.ZatcaDll(path, InvoiceSimple.SI, InfoHelper.Base64Encode(Pem("key-cert.pem")), Body("key-ec.pem"));

            Assert.Null(signed.error);
            Assert.Equal(signed.singUbl, File.ReadAllText(path));
            var stored = InfoHelper.GetHashAndQrFrmUbl(signed.singUbl);
            Assert.Equal("0", stored.Item3);
            Assert.Equal(signed.hash, stored.Item2.InnerText);
            Assert.Equal(signed.qrcode, stored.Item1.InnerText);

            byte[] tlv = Convert.FromBase64String(signed.qrcode);
            var fields = new System.Collections.Generic.Dictionary<int, byte[]>();
            for (int at = 0; at < tlv.Length; at += 2 + tlv[at + 1])
            {
                fields.Add(tlv[at], tlv.Skip(at + 2).Take(tlv[at + 1]).ToArray());
            }
            Assert.Equal(Enumerable.Range(1, 9), fields.Keys.OrderBy(k => k));
            Assert.Equal("Sample Seller Co.", Encoding.UTF8.GetString(fields[1]));
            Assert.Equal("310042652800003", Encoding.UTF8.GetString(fields[2]));
            Assert.Equal("2024-01-15T10:30:00", Encoding.UTF8.GetString(fields[3]));
            Assert.Equal("103.50", Encoding.UTF8.GetString(fields[4]));
            Assert.Equal("13.50", Encoding.UTF8.GetString(fields[5]));
            Assert.Equal(signed.hash, Encoding.UTF8.GetString(fields[6]));
            Assert.Equal(cert.CertificateStructure.SubjectPublicKeyInfo.GetEncoded(), fields[8]);
            Assert.Equal(cert.GetSignature(), fields[9]);

            ISigner verifier = SignerUtilities.GetSigner("SHA-256withECDSA");
            verifier.Init(false, cert.GetPublicKey());
            byte[] hash = Convert.FromBase64String(signed.hash);
            verifier.BlockUpdate(hash, 0, hash.Length);
            Assert.True(verifier.VerifySignature(Convert.FromBase64String(Encoding.UTF8.GetString(fields[7]))));
        }

        [Theory]
        [InlineData("not base64!", "key-ec.pem")]
        [InlineData("bm90IGEgY2VydGlmaWNhdGU=", "key-ec.pem")]
        [InlineData(null, "key-cert.pem")]
        public void ZatcaDll_answers_an_error_for_a_certificate_or_key_it_cannot_read(string cert, string key)
        {
            zatcaDllResponsModel signed = invoice.ZatcaDll(Path.Combine(Directory.GetCurrentDirectory(), "bad.xml"), InvoiceSimple.SI, cert ?? InfoHelper.Base64Encode(Pem("key-cert.pem")), Body(key));

            Assert.NotEmpty(signed.error);
            Assert.Null(signed.singUbl);
            Assert.Null(signed.qrcode);
        }

        [Fact]
        public void GetCert_decrypts_the_stored_certificate_of_the_company_year()
        {
            Assert.Equal(Body("key-cert.pem"), invoice.GetCert(Server, "03", "2024"));
            Assert.Equal("", invoice.GetCert(Server, "03", "2023"));
        }

        [Fact]
        public void GetPrivateKey_decrypts_the_stored_private_key_of_the_company_year()
        {
            Assert.Equal(Body("key-ec.pem"), invoice.GetPrivateKey(Server, "03", "2024"));
        }

        [Fact]
        public void SaveCert_stores_the_certificate_encrypted_in_every_year_where_GetCert_reads_it()
        {
            Assert.Equal("0", invoice.SaveCert(standIns.Data("key-cert.pem"), Server, "02"));

            Assert.Equal(InfoHelper.CryptZatca(Body("key-cert.pem")), Sysdb<string>("select zatcacert from glcalend where calcomp = '02' and yrcode = '2023'"));
            Assert.Equal(Body("key-cert.pem"), invoice.GetCert(Server, "02", "2024"));
            Assert.Equal(Body("key-cert.pem"), invoice.GetCert(Server, "02", "2023"));
        }

        [Fact]
        public void SaveCert_answers_a_missing_or_empty_file_and_an_unknown_company()
        {
            string empty = Path.Combine(Directory.GetCurrentDirectory(), "empty.pem");
            File.WriteAllText(empty, "-----BEGIN CERTIFICATE-----\n-----END CERTIFICATE-----\n");

            Assert.StartsWith("-101#Savezatcacert#", invoice.SaveCert(Path.Combine(Directory.GetCurrentDirectory(), "none.pem"), Server, "02"));
            Assert.StartsWith("-102#Savezatcacert#", invoice.SaveCert(empty, Server, "02"));
            Assert.StartsWith("-103#Savezatcacert#", invoice.SaveCert(standIns.Data("key-cert.pem"), Server, "99"));
            Assert.Null(Sysdb<string>("select zatcacert from glcalend where calcomp = '02' and yrcode = '2024'"));
        }

        [Fact]
        public void SavePrivateKey_stores_the_key_where_GetPrivateKey_reads_it_and_leaves_the_certificate()
        {
            Assert.Equal("0", invoice.SavePrivateKey(standIns.Data("key-ec.pem"), Server, "02"));

            Assert.Equal(Body("key-ec.pem"), invoice.GetPrivateKey(Server, "02", "2024"));
            Assert.Null(Sysdb<string>("select zatcacert from glcalend where calcomp = '02' and yrcode = '2024'"));
        }

        [Fact]
        public void GetHash_is_the_lower_case_hex_sha256_of_the_utf8_text()
        {
            Assert.Equal("46d160ab502a0622eca25abfef41b6b14dceabfe8cdd5f47eedc2f295987ffcd", invoice.GetHash("فاتورة"));
        }
    }
}
