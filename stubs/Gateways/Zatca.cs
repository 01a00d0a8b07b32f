// Stand-in for ZATCA's Fatoora e-invoicing API (/e-invoicing/simulation/... and /e-invoicing/core/...): issues CSIDs from
// CSRs with its own CA (secp256k1, ECDSA-SHA256, via BouncyCastle) and checks invoices' hash and UUID before clearing or reporting.
// Each environment (simulation, core) knows only the CSIDs it issued.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SDKNETFrameWorkLib.BLL;

namespace GatewaysStandIn
{
    public sealed partial class GatewayServer
    {
        class Csid
        {
            public string Secret, RequestId, Env;
            public bool Production;
            public Pkcs10CertificationRequest Csr;
        }

        readonly HashSet<string> zatcaOtps = new HashSet<string>();
        readonly Dictionary<string, Csid> csids = new Dictionary<string, Csid>();
        AsymmetricCipherKeyPair ca;
        X509Name caName = new X509Name("CN=RalleNo Stand-in ZATCA CA, O=Stand-in, C=SA");

        /// <summary>An OTP that the compliance route accepts (as the Fatoora portal would have issued it).</summary>
        public void AddZatcaOtp(string otp)
        {
            lock (gate)
            {
                zatcaOtps.Add(otp);
            }
        }

        /// <summary>
        /// The Fatoora API requires an Accept-Version header on every call; this stub reads only
        /// the OTP and Authorization headers.
        /// </summary>
        Reply Zatca(HttpListenerRequest q, string env, string op, string body)
        {
            JObject j;
            try
            {
                j = JObject.Parse(body);
            }
            catch
            {
                j = new JObject();
            }
            if (op == "compliance")
                return Compliance(q.Headers["OTP"], (string)j["csr"], env);
            var auth = Authorized(q.Headers["Authorization"], env);
            if (op == "production/csids")
            {
                if (auth == null || auth.Production)
                    return Json(401, new { errors = Err("Authentication", "Invalid-Credentials", "Unauthorized: a compliance CSID's token and secret are needed") });
                if ((string)j["compliance_request_id"] != auth.RequestId)
                    return Json(400, new { errors = Err("Invalid-Request", "Invalid-Request-ID", "compliance_request_id is not the request of this CSID") });
                return Json(200, Issue(auth.Csr, true, env));
            }
            bool clearance = op == "invoices/clearance/single";
            bool compliance = op == "compliance/invoices";
            if (!clearance && !compliance && op != "invoices/reporting/single")
                return new Reply { Status = 404, Type = "text/plain", Body = "no such route" };
            if (auth == null || auth.Production == compliance)
                return Json(401, Validation(new[] { Err("Authentication", "Invalid-Credentials", "Unauthorized: token and secret of a " + (compliance ? "compliance" : "production") + " CSID are needed") }, null, null));
            // The checks below cover only base64 decoding, XML well-formedness, the UUID, the hash
            // and the second character of the type code. The Fatoora API also validates the
            // invoice against the UBL schema and ZATCA's business rules, and it checks the
            // signature and QR code; this stub does none of that.
            var errors = new List<object>();
            string xml = null;
            var invoice = (string)j["invoice"];
            try
            {
                xml = Encoding.UTF8.GetString(Convert.FromBase64String(invoice ?? ""));
            }
            catch
            {
            }
            if (string.IsNullOrEmpty(xml))
                errors.Add(Err("INVOICE_ERRORS", "invalid-invoice", "invoice is missing or not base64"));
            XDocument doc = null;
            if (xml != null)
            {
                try
                {
                    doc = XDocument.Parse(xml);
                }
                catch (Exception ex)
                {
                    errors.Add(Err("XSD_SCHEMA_ERROR", "invalid-xml", "invoice is not XML: " + ex.Message));
                }
            }
            string typeName = null;
            if (doc != null)
            {
                var cbc = (XNamespace)"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
                var uuid = doc.Root.Element(cbc + "UUID")?.Value;
                if ((string)j["uuid"] == null || uuid == null || !string.Equals(uuid.Trim(), ((string)j["uuid"]).Trim(), StringComparison.OrdinalIgnoreCase))
                    errors.Add(Err("INVOICE_ERRORS", "invalid-uuid", "uuid in the request does not match the invoice's cbc:UUID"));
                typeName = doc.Root.Element(cbc + "InvoiceTypeCode")?.Attribute("name")?.Value;
                var hash = Hash(xml);
                if ((string)j["invoiceHash"] == null || hash != (string)j["invoiceHash"])
                    errors.Add(Err("INVOICE_HASHING_ERRORS", "invalid-invoice-hash", "invoiceHash does not match the hash computed from the invoice"));
                if (typeName == null || typeName.Length < 2 || (typeName[1] != '1' && typeName[1] != '2'))
                    errors.Add(Err("INVOICE_ERRORS", "invalid-invoice-type", "InvoiceTypeCode name must start with 01 (standard) or 02 (simplified)"));
                else if (!compliance && (typeName[1] == '1') != clearance)
                    errors.Add(Err("INVOICE_ERRORS", "invoice-type-mismatch", clearance ? "a simplified invoice is reported, not cleared" : "a standard invoice is cleared, not reported"));
            }
            // This stub answers only 200 on a pass or 400 with errorMessages on a fail. The
            // Fatoora API also answers 202 when an invoice passes with warnings, and it fills
            // warningMessages and infoMessages, which this stub never sends.
            bool ok = errors.Count == 0;
            bool standard = typeName != null && typeName.Length > 1 && typeName[1] == '1';
            string cs = null, rs = null;
            if (clearance || (compliance && standard))
                cs = ok ? "CLEARED" : "NOT_CLEARED";
            else
                rs = ok ? "REPORTED" : "NOT_REPORTED";
            var res = Validation(ok ? null : errors.ToArray(), cs, rs);
            if (ok && clearance)
                res["clearedInvoice"] = invoice;
            return Json(ok ? 200 : 400, res);
        }

        Reply Compliance(string otp, string csrB64, string env)
        {
            // OTPs added here never expire and are not removed after use, whereas a Fatoora portal
            // OTP expires an hour after it is generated.
            if (string.IsNullOrEmpty(otp) || !zatcaOtps.Contains(otp))
                return Json(400, new { errors = Err("Invalid-OTP", "Invalid-OTP", "The OTP is not valid") });
            Pkcs10CertificationRequest csr;
            try
            {
                var pem = Encoding.UTF8.GetString(Convert.FromBase64String(csrB64));
                csr = (Pkcs10CertificationRequest)new PemReader(new StringReader(pem)).ReadObject();
                if (!csr.Verify())
                    throw new Exception("CSR signature does not verify");
            }
            catch (Exception ex)
            {
                return Json(400, new { errors = Err("Invalid-CSR", "Invalid-CSR", "The CSR is not valid: " + ex.Message) });
            }
            return Json(200, Issue(csr, false, env));
        }

        // A certificate for the CSR's subject, key and extensions, signed by the stand-in CA, recorded as a CSID.
        object Issue(Pkcs10CertificationRequest csr, bool production, string env)
        {
            if (ca == null)
            {
                var g = new ECKeyPairGenerator();
                g.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256k1, new SecureRandom()));
                ca = g.GenerateKeyPair();
            }
            var info = csr.GetCertificationRequestInfo();
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(64, new SecureRandom()).Add(BigInteger.One));
            gen.SetIssuerDN(caName);
            gen.SetSubjectDN(info.Subject);
            gen.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(production ? 5 : 1));
            gen.SetPublicKey(csr.GetPublicKey());
            var ext = csr.GetRequestedExtensions();
            if (ext != null)
            {
                foreach (DerObjectIdentifier oid in ext.ExtensionOids)
                {
                    var e = ext.GetExtension(oid);
                    gen.AddExtension(oid, e.IsCritical, e.GetParsedValue());
                }
            }
            var cert = gen.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", ca.Private));
            var token = Convert.ToBase64String(Encoding.ASCII.GetBytes(Convert.ToBase64String(cert.GetEncoded())));
            var id = Next() + DateTime.UtcNow.ToString("HHmmss");
            var secret = Random(32);
            csids[token] = new Csid { Secret = secret, RequestId = id, Production = production, Csr = csr, Env = env };
            return new
            {
                requestID = id,
                dispositionMessage = "ISSUED",
                binarySecurityToken = token,
                secret
            };
        }

        Csid Authorized(string header, string env)
        {
            if (header == null || !header.StartsWith("Basic "))
                return null;
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch
            {
                return null;
            }
            var i = pair.LastIndexOf(':');
            if (i < 0 || !csids.TryGetValue(pair.Substring(0, i), out var c) || c.Secret != pair.Substring(i + 1) || c.Env != env)
                return null;
            return c;
        }

        // The invoice hash as the SDK stand-in computes it, on a temporary file.
        static string Hash(string xml)
        {
            var path = Path.Combine(Path.GetTempPath(), "gw-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                File.WriteAllText(path, xml, new UTF8Encoding(false));
                var r = new HashingValidator().GenerateEInvoiceHashing(path);
                return r != null && r.IsValid ? r.ResultedValue : null;
            }
            finally
            {
                File.Delete(path);
            }
        }

        static JObject Validation(object[] errors, string clearanceStatus, string reportingStatus)
        {
            var v = new JObject();
            if (errors != null)
                v["errorMessages"] = JArray.FromObject(errors);
            var o = new JObject { ["validationResults"] = v };
            if (clearanceStatus != null)
                o["clearanceStatus"] = clearanceStatus;
            if (reportingStatus != null)
                o["reportingStatus"] = reportingStatus;
            return o;
        }

        static object Err(string category, string code, string message) => new { category, code, message };
    }
}
