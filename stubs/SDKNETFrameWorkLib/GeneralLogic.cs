// Stand-in for ZATCA's e-invoicing SDK (SDKNETFrameWorkLib): the result types its validators return and the shared
// work behind them, done as ZATCA's E-Invoice Security Features Implementation Standard describes: the invoice hash,
// the taxpayer's key and certificate, and the QR code's TLV. Crypto is BouncyCastle's; canonicalization is .NET's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SDKNETFrameWorkLib.GeneralLogic
{
    public class StepResult
    {
        public bool IsValid { get; set; }
        public string Operation { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class Result
    {
        public bool IsValid { get; set; }
        public string ResultedValue { get; set; }
        public string ErrorMessage { get; set; }
        public List<StepResult> lstSteps { get; set; } = new List<StepResult>();

        internal class StepFailed : Exception
        {
        }

        // Runs one step and records it; a failure marks the whole result invalid and ends the run (StepFailed).
        internal T Step<T>(string operation, Func<T> work)
        {
            try
            {
                T value = work();
                lstSteps.Add(new StepResult { IsValid = true, Operation = operation });
                return value;
            }
            catch (Exception ex)
            {
                lstSteps.Add(new StepResult { IsValid = false, Operation = operation, ErrorMessage = ex.Message });
                IsValid = false;
                ErrorMessage = operation + ": " + ex.Message;
                throw new StepFailed();
            }
        }

        internal static Result Run(Func<Result, string> work)
        {
            Result r = new Result();
            try
            {
                r.ResultedValue = work(r);
                r.IsValid = true;
            }
            catch (StepFailed)
            {
            }
            return r;
        }
    }

    internal static class Zatca
    {
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        public const string Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
        public const string Ds = "http://www.w3.org/2000/09/xmldsig#";
        public const string Xades = "http://uri.etsi.org/01903/v1.3.2#";

        public static XmlNamespaceManager Ns(XmlDocument doc)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("cac", Cac);
            ns.AddNamespace("cbc", Cbc);
            ns.AddNamespace("ext", Ext);
            ns.AddNamespace("ds", Ds);
            return ns;
        }

        public static XmlDocument Load(string path)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            using (Stream file = File.OpenRead(path))
            {
                doc.Load(file);
            }
            return doc;
        }

        public static string Text(XmlDocument doc, string xpath)
        {
            XmlNode node = doc.SelectSingleNode(xpath, Ns(doc));
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
            {
                throw new Exception("the XML lacks " + xpath);
            }
            return node.InnerText.Trim();
        }

        // Invoice hash: the invoice without ext:UBLExtensions, cac:Signature and the QR document reference,
        // canonicalized (C14N), SHA-256, base64.
        public static byte[] Hash(XmlDocument signedOrNot)
        {
            XmlDocument doc = (XmlDocument)signedOrNot.Clone();
            XmlNamespaceManager ns = Ns(doc);
            foreach (string xpath in new[] { "/*/ext:UBLExtensions", "/*/cac:Signature", "/*/cac:AdditionalDocumentReference[normalize-space(cbc:ID)='QR']" })
            {
                foreach (XmlNode node in doc.SelectNodes(xpath, ns).Cast<XmlNode>().ToList())
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
            // Canonicalization here is C14N 1.0 (XmlDsigC14NTransform), while ZATCA's standard
            // names C14N 1.1 for the invoice hash.
            return Sha256(Canonical(new XmlDsigC14NTransform(), doc));
        }

        public static byte[] Canonical(Transform transform, XmlDocument doc)
        {
            transform.LoadInput(doc);
            MemoryStream output = new MemoryStream();
            ((Stream)transform.GetOutput(typeof(Stream))).CopyTo(output);
            return output.ToArray();
        }

        public static byte[] Sha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        // Base64 of the lower-case hex of a SHA-256, as ZATCA writes certificate and signed-properties digests.
        public static string HexDigest(byte[] data)
        {
            string hex = BitConverter.ToString(Sha256(data)).Replace("-", "").ToLowerInvariant();
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(hex));
        }

        // A base64 body (or whole PEM text) to DER bytes.
        public static byte[] Der(string text)
        {
            string body = string.Concat((text ?? "").Split('\n').Where(l => !l.StartsWith("-----")));
            return Convert.FromBase64String(new string(body.Where(c => !char.IsWhiteSpace(c)).ToArray()));
        }

        public static X509Certificate Certificate(string base64)
        {
            return new X509Certificate(Der(base64));
        }

        // The EC private key as SEC1 "EC PRIVATE KEY" with its curve, as openssl ecparam -genkey writes it.
        public static AsymmetricKeyParameter PrivateKey(string base64)
        {
            ECPrivateKeyStructure sec1 = ECPrivateKeyStructure.GetInstance(Der(base64));
            return new ECPrivateKeyParameters("EC", sec1.GetKey(), (DerObjectIdentifier)sec1.Parameters);
        }

        public static string Sign(AsymmetricKeyParameter key, byte[] hash)
        {
            ISigner signer = SignerUtilities.GetSigner("SHA-256withECDSA");
            signer.Init(true, key);
            signer.BlockUpdate(hash, 0, hash.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        // QR: base64 of the TLV (1-byte tag, 1-byte length, value) read from a signed invoice.
        public static string Qr(XmlDocument doc, string hash)
        {
            X509Certificate cert = Certificate(Text(doc, "//ds:X509Certificate"));
            MemoryStream tlv = new MemoryStream();
            Action<int, byte[]> add = (tag, value) =>
            {
                if (value.Length > 255)
                {
                    throw new Exception("QR field " + tag + " is longer than 255 bytes");
                }
                tlv.WriteByte((byte)tag);
                tlv.WriteByte((byte)value.Length);
                tlv.Write(value, 0, value.Length);
            };
            string party = "/*/cac:AccountingSupplierParty/cac:Party/";
            add(1, Encoding.UTF8.GetBytes(Text(doc, party + "cac:PartyLegalEntity/cbc:RegistrationName")));
            add(2, Encoding.UTF8.GetBytes(Text(doc, party + "cac:PartyTaxScheme/cbc:CompanyID")));
            add(3, Encoding.UTF8.GetBytes(Text(doc, "/*/cbc:IssueDate") + "T" + Text(doc, "/*/cbc:IssueTime")));
            add(4, Encoding.UTF8.GetBytes(Text(doc, "/*/cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount")));
            add(5, Encoding.UTF8.GetBytes(Text(doc, "/*/cac:TaxTotal/cbc:TaxAmount")));
            add(6, Encoding.UTF8.GetBytes(hash));
            add(7, Encoding.UTF8.GetBytes(Text(doc, "//ds:SignatureValue")));
            add(8, cert.CertificateStructure.SubjectPublicKeyInfo.GetEncoded());
            XmlAttribute type = doc.SelectSingleNode("/*/cbc:InvoiceTypeCode", Zatca.Ns(doc))?.Attributes["name"];
            if (type != null && type.Value.StartsWith("02"))
            {
                add(9, cert.GetSignature());
            }
            return Convert.ToBase64String(tlv.ToArray());
        }
    }
}
