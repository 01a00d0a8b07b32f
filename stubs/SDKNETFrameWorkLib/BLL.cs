// Stand-in for ZATCA's e-invoicing SDK (SDKNETFrameWorkLib): the invoice hash, the signing (XAdES cryptographic stamp
// in ext:UBLExtensions, ECDSA secp256k1 with SHA-256 over the invoice hash) and the QR code, as RalleNo's
// CreateTaxInvoiceUBL, CreateTaxInvoiceUBLPos and ZatcaDll call them.
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using SDKNETFrameWorkLib.GeneralLogic;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SDKNETFrameWorkLib.BLL
{
    public class HashingValidator
    {
        public Result GenerateEInvoiceHashing(string xmlPath)
        {
            return Result.Run(r =>
            {
                XmlDocument doc = r.Step("Load XML", () => Zatca.Load(xmlPath));
                return r.Step("Generate invoice hash", () => Convert.ToBase64String(Zatca.Hash(doc)));
            });
        }
    }

    public class QRValidator
    {
        public Result GenerateEInvoiceQRCode(string xmlPath)
        {
            return Result.Run(r =>
            {
                XmlDocument doc = r.Step("Load XML", () => Zatca.Load(xmlPath));
                string hash = r.Step("Generate invoice hash", () => Convert.ToBase64String(Zatca.Hash(doc)));
                return r.Step("Generate QR code", () => Zatca.Qr(doc, hash));
            });
        }
    }

    public class EInvoiceSigningLogic
    {
        const string Sha256 = "http://www.w3.org/2001/04/xmlenc#sha256";

        public Result SignDocument(string xmlPath, string certificate, string privateKey)
        {
            return Result.Run(r =>
            {
                XmlDocument doc = r.Step("Load XML", () => Zatca.Load(xmlPath));
                X509Certificate cert = r.Step("Read certificate", () => Zatca.Certificate(certificate));
                AsymmetricKeyParameter key = r.Step("Read private key", () => Zatca.PrivateKey(privateKey));
                string hash = r.Step("Generate invoice hash", () => Convert.ToBase64String(Zatca.Hash(doc)));
                string signature = r.Step("Sign invoice hash", () => Zatca.Sign(key, Convert.FromBase64String(hash)));
                XmlNode qr = r.Step("Add signature to XML", () => AddSignature(doc, cert, hash, signature));
                qr.InnerText = r.Step("Generate QR code", () => Zatca.Qr(doc, hash));
                return doc.OuterXml;
            });
        }

        static XmlNode Node(XmlDocument doc, string xml)
        {
            XmlDocument part = new XmlDocument();
            part.LoadXml(xml);
            return doc.ImportNode(part.DocumentElement, true);
        }

        // Writes the UBLExtensions block, the cac:Signature and the QR document reference; returns the QR's text holder.
        static XmlNode AddSignature(XmlDocument doc, X509Certificate cert, string hash, string signature)
        {
            XmlNamespaceManager ns = Zatca.Ns(doc);
            XmlElement root = doc.DocumentElement;
            string certText = Convert.ToBase64String(cert.GetEncoded());
            string issuer = cert.IssuerDN.ToString(true, X509Name.DefaultSymbols).Replace(",", ", ");
            string signedProperties = "<xades:SignedProperties xmlns:xades=\"" + Zatca.Xades + "\" xmlns:ds=\"" + Zatca.Ds
                + "\" Id=\"xadesSignedProperties\"><xades:SignedSignatureProperties><xades:SigningTime>"
                + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss") + "</xades:SigningTime><xades:SigningCertificate><xades:Cert>"
                + "<xades:CertDigest><ds:DigestMethod Algorithm=\"" + Sha256 + "\"/><ds:DigestValue>"
                + Zatca.HexDigest(Encoding.UTF8.GetBytes(certText)) + "</ds:DigestValue></xades:CertDigest>"
                + "<xades:IssuerSerial><ds:X509IssuerName>" + SecurityElement.Escape(issuer) + "</ds:X509IssuerName>"
                + "<ds:X509SerialNumber>" + cert.SerialNumber + "</ds:X509SerialNumber></xades:IssuerSerial></xades:Cert>"
                + "</xades:SigningCertificate></xades:SignedSignatureProperties></xades:SignedProperties>";
            XmlDocument props = new XmlDocument();
            props.LoadXml(signedProperties);
            string propsDigest = Zatca.HexDigest(Zatca.Canonical(new XmlDsigExcC14NTransform(), props));
            string transform = "<ds:Transform Algorithm=\"http://www.w3.org/TR/1999/REC-xpath-19991116\"><ds:XPath>not(//ancestor-or-self::{0})</ds:XPath></ds:Transform>";
            string extensions = "<ext:UBLExtensions xmlns:ext=\"" + Zatca.Ext + "\"><ext:UBLExtension>"
                + "<ext:ExtensionURI>urn:oasis:names:specification:ubl:dsig:enveloped:xades</ext:ExtensionURI><ext:ExtensionContent>"
                + "<sig:UBLDocumentSignatures xmlns:sig=\"urn:oasis:names:specification:ubl:schema:xsd:CommonSignatureComponents-2\""
                + " xmlns:sac=\"urn:oasis:names:specification:ubl:schema:xsd:SignatureAggregateComponents-2\""
                + " xmlns:sbc=\"urn:oasis:names:specification:ubl:schema:xsd:SignatureBasicComponents-2\"><sac:SignatureInformation>"
                + "<cbc:ID xmlns:cbc=\"" + Zatca.Cbc + "\">urn:oasis:names:specification:ubl:signature:1</cbc:ID>"
                + "<sbc:ReferencedSignatureID>urn:oasis:names:specification:ubl:signature:Invoice</sbc:ReferencedSignatureID>"
                + "<ds:Signature xmlns:ds=\"" + Zatca.Ds + "\" Id=\"signature\"><ds:SignedInfo>"
                + "<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2006/12/xml-c14n11\"/>"
                + "<ds:SignatureMethod Algorithm=\"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256\"/>"
                + "<ds:Reference Id=\"invoiceSignedData\" URI=\"\"><ds:Transforms>"
                + string.Format(transform, "ext:UBLExtensions") + string.Format(transform, "cac:Signature")
                + string.Format(transform, "cac:AdditionalDocumentReference[cbc:ID='QR']")
                + "<ds:Transform Algorithm=\"http://www.w3.org/2006/12/xml-c14n11\"/></ds:Transforms>"
                + "<ds:DigestMethod Algorithm=\"" + Sha256 + "\"/><ds:DigestValue>" + hash + "</ds:DigestValue></ds:Reference>"
                + "<ds:Reference Type=\"http://www.w3.org/2000/09/xmldsig#SignatureProperties\" URI=\"#xadesSignedProperties\">"
                + "<ds:DigestMethod Algorithm=\"" + Sha256 + "\"/><ds:DigestValue>" + propsDigest + "</ds:DigestValue></ds:Reference>"
                + "</ds:SignedInfo><ds:SignatureValue>" + signature + "</ds:SignatureValue><ds:KeyInfo><ds:X509Data><ds:X509Certificate>"
                + certText + "</ds:X509Certificate></ds:X509Data></ds:KeyInfo><ds:Object>"
                + "<xades:QualifyingProperties xmlns:xades=\"" + Zatca.Xades + "\" Target=\"signature\">" + signedProperties
                + "</xades:QualifyingProperties></ds:Object></ds:Signature></sac:SignatureInformation></sig:UBLDocumentSignatures>"
                + "</ext:ExtensionContent></ext:UBLExtension></ext:UBLExtensions>";

            XmlNode old = root.SelectSingleNode("ext:UBLExtensions", ns);
            if (old != null)
            {
                root.ReplaceChild(Node(doc, extensions), old);
            }
            else
            {
                root.InsertBefore(Node(doc, extensions), root.FirstChild);
            }

            string cacCbc = " xmlns:cac=\"" + Zatca.Cac + "\" xmlns:cbc=\"" + Zatca.Cbc + "\"";
            XmlNode sig = root.SelectSingleNode("cac:Signature", ns);
            if (sig == null)
            {
                sig = Node(doc, "<cac:Signature" + cacCbc + "><cbc:ID>urn:oasis:names:specification:ubl:signature:Invoice</cbc:ID>"
                    + "<cbc:SignatureMethod>urn:oasis:names:specification:ubl:dsig:enveloped:xades</cbc:SignatureMethod></cac:Signature>");
                root.InsertBefore(sig, root.SelectSingleNode("cac:AccountingSupplierParty", ns));
            }

            XmlNode qr = root.SelectSingleNode("cac:AdditionalDocumentReference[normalize-space(cbc:ID)='QR']", ns);
            if (qr == null)
            {
                qr = Node(doc, "<cac:AdditionalDocumentReference" + cacCbc + "><cbc:ID>QR</cbc:ID><cac:Attachment>"
                    + "<cbc:EmbeddedDocumentBinaryObject mimeCode=\"text/plain\"/></cac:Attachment></cac:AdditionalDocumentReference>");
                XmlNode last = root.SelectNodes("cac:AdditionalDocumentReference", ns).Cast<XmlNode>().LastOrDefault();
                if (last != null)
                {
                    root.InsertAfter(qr, last);
                }
                else
                {
                    root.InsertBefore(qr, sig);
                }
            }
            XmlNode binary = qr.SelectSingleNode("cac:Attachment/cbc:EmbeddedDocumentBinaryObject", ns);
            if (binary == null)
            {
                throw new Exception("the QR document reference lacks cac:Attachment/cbc:EmbeddedDocumentBinaryObject");
            }
            return binary;
        }
    }
}
