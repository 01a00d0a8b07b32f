/*
 * Builds UBL 2.1 invoice XML for accounting sales and point-of-sale transactions.
 * CreateTaxInvoiceUBL and CreateTaxInvoiceUblPos each resolve a database connection through
 * ElectronicHelper, load the transaction, inject the caller's previous-invoice hash and counter,
 * and map it to a Ubl_Hd header. They then build tax subtotals, invoice lines and the UblSharp
 * InvoiceType in that order before serializing. Each tuple-returning step reports "0" on success
 * or an error text such as "-999#..." or "-101#...", and the first non-"0" text is returned at
 * once with an empty Ubl_Data_Saved. The serialized text gets its IssueTime rewritten and an XML
 * declaration prepended, while AssignDataPos separately maps a Pos_hd into a Ubl_Hd with derived
 * totals.
 */
using RalleNo.AccountModel;
using RalleNo.ElectronicInvoiceHelper;
using RalleNo.UBLModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using UblSharp;
using UblSharp.UnqualifiedDataTypes;
using UblSharp.CommonAggregateComponents;
using UblSharp.CoreComponentTypes;
using RestSharp;
using Newtonsoft.Json;
using RalleNo.UBLModelPos;
using InvoiceType = UblSharp.InvoiceType;

namespace RalleNo.UblService
{
    /// <summary>
    /// Connection strings, certificate text, private key text and the last XML live in instance
    /// fields, so each Create call overwrites whatever the previous call on the same instance left
    /// there.
    /// </summary>
    public class UBLGenerator
    {
        /// <summary>
        /// Certificate text read from the system database for the company and year; a value
        /// starting with "-999#" is an error message rather than a certificate.
        /// </summary>
        private string certificate = "";
        /// <summary>
        /// Private key text loaded right after the certificate, following the same "-999#"
        /// error-prefix convention.
        /// </summary>
        private string privatekey = "";
        /// <summary>
        /// Connection string for the per-company yearly database, or for the database name passed
        /// to the POS path, set at the start of each Create call.
        /// </summary>
        public string dbCon = "";
        /// <summary>
        /// Connection string for the "sysdb" database, from which the certificate and private key
        /// are read.
        /// </summary>
        public string sysdbCon = "";
        /// <summary>
        /// Last generated XML text; reset to empty before serialization and handed back inside
        /// Ubl_Data_Saved.
        /// </summary>
        private string XML;
        public string connectionStrings;

        /// <summary>
        /// Produces the invoice XML for an accounting sale identified by reff and sysno. On success
        /// it returns (data, "0"); on any failure Item1 is an empty Ubl_Data_Saved and Item2 the
        /// error text, so callers must test Item2 before reading Item1. pih and icv are written
        /// into the sale so the hash chain and counter come from the caller rather than from the
        /// loaded record.
        /// </summary>
        public Tuple<Ubl_Data_Saved, string> CreateTaxInvoiceUBL(string serverName, string companyid, string yrcode, string branch, string salecenter, string invtype, string pih, string icv, int reff, int sysno)
        {
            try
            {
                // Takes characters three and four of the trimmed year code, so a code "XY25" with
                // company "5" maps to database "dbc5y25". A year code shorter than four characters
                // makes Substring throw, which the outer catch turns into a "-999#
                // CreateTaxInvoiceUBL" message.
                string Finyear = yrcode.Trim().Substring(2, 2);
                string DBname = "dbc" + companyid + "y" + Finyear;

                ElectronicHelper helper = new ElectronicHelper();
                InvoiceType invoice = new InvoiceType();

                // The helper signals failure by returning a string prefixed "-999#" instead of a
                // connection string; that string is passed back unchanged as the error.
                dbCon = helper.GetConnectionString(serverName, DBname);
                if (dbCon.StartsWith("-999#"))
                {
                    return Tuple.Create(new Ubl_Data_Saved(), dbCon);
                }



                // The system database is opened by the fixed name "sysdb" on the same server and
                // must resolve before the certificate or key can be read.
                sysdbCon = helper.GetConnectionString(serverName, "sysdb");
                if (sysdbCon.StartsWith("-999#"))
                {
                    return Tuple.Create(new Ubl_Data_Saved(), sysdbCon);
                }



                // Certificate and key lookups use the system connection keyed by company and year
                // code; either failure aborts before any sales data is read.
                certificate = helper.Getcert(sysdbCon, companyid, yrcode);
                if (certificate.StartsWith("-999#"))
                {
                    return Tuple.Create(new Ubl_Data_Saved(), certificate);
                }



                privatekey = helper.GetPrivateKey(sysdbCon, companyid, yrcode);
                if (privatekey.StartsWith("-999#"))
                {
                    return Tuple.Create(new Ubl_Data_Saved(), privatekey);
                }



                string IssueTime = "";
                Ubl_Hd header = new Ubl_Hd();
                Tuple<Sales_hd, string> sales_hd = new Tuple<Sales_hd, string>(null, null);
                // Loads the sales header; an Item2 other than "0" is the helper's error text and
                // is returned as it stands.
                sales_hd = helper.GetDataFromAccount(dbCon, companyid, yrcode, branch, salecenter, invtype, reff, sysno);
                if (sales_hd.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), sales_hd.Item2);

                }


                Sales_hd sale = new Sales_hd();
                sale = sales_hd.Item1;
                // A null header and a reff below 1 both count as a missing sale and yield "-101#No
                // Sales Data".
                if (sale == null)
                {
                    return Tuple.Create(new Ubl_Data_Saved(), "-101#No Sales Data");

                }
                if (sale.reff < 1)
                {
                    return Tuple.Create(new Ubl_Data_Saved(), "-101#No Sales Data");
                }

                // The caller's hash and counter overwrite the loaded chain values, and this must
                // happen before AssignDataToUblClasses maps the sale into the header.
                sale.sales_ei.previousInvoiceHash = pih;
                sale.sales_ei.InvoiceCounterValue = icv;




                // Maps the sale into the Ubl_Hd header; the third tuple item is not read here.
                Tuple<Ubl_Hd, string, string> DataUb = helper.AssignDataToUblClasses(sale);
                if (DataUb.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), DataUb.Item2);
                }



                header = DataUb.Item1;
                // Keeps the header's raw IssueTime string so it can be written back into the XML
                // after serialization.
                IssueTime = header.IssueTime;


                // Tax subtotals come from the header's per-category tax list; only categories S, Z
                // and E produce entries.
                Tuple<List<TaxSubtotalType>, string> taxType = AssignTaxTotalUBL(header.ubl_Taxes);
                if (taxType.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), taxType.Item2);
                }

                List<TaxSubtotalType> TaxTotal = taxType.Item1;


                // The sales line builder can add an extra zero-value line for free-of-charge items
                // in addition to the normal line.
                Tuple<List<InvoiceLineType>, string> _InvoiceLines = AssignInvoiceLinesUBL(header);
                if (_InvoiceLines.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), _InvoiceLines.Item2);
                }

                List<InvoiceLineType> InvoiceLines = _InvoiceLines.Item1;



                // Assembles the full InvoiceType from header, subtotals and lines; any sub-step
                // error text is passed through unchanged.
                Tuple<InvoiceType, string> XMLInvoice = AssignTaxInvoiceUBL(header, TaxTotal, InvoiceLines);
                if (XMLInvoice.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), XMLInvoice.Item2);
                }

                invoice = XMLInvoice.Item1;

                XML = "";




                try
                {
                    // Serializes once with a plain XmlSerializer; the text is discarded and an
                    // InvalidOperationException is caught locally, so the XML that reaches the
                    // result comes from SerializeObject below.
                    XmlSerializer serializer = new XmlSerializer(typeof(InvoiceType));
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        serializer.Serialize(stringWriter, invoice);
                        String xmlString = stringWriter.ToString();
                    }
                }
                catch (InvalidOperationException exc)
                {
                    string message = exc.InnerException.Message;
                }


                // SerializeObject binds the cac, cbc and ext prefixes and leaves out the XML
                // declaration, which is why one is inserted further down.
                string xml_Variable = SerializeObject(invoice);
                XDocument doc = XDocument.Parse(xml_Variable);
                XNamespace cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

                // Rewrites the cbc:IssueTime text with the header string, replacing whatever text
                // the serializer produced for the typed value. If the root has no such element,
                // Element returns null, the assignment throws, and the outer catch returns
                // "-999#".
                var IssueTimeElem = doc.Root.Element(cbc + "IssueTime");
                IssueTimeElem.Value = IssueTime;


                // XDocument.ToString writes the element tree without an XML declaration.
                XML = doc.ToString();

                // The check runs before the declaration is added, because after insertion the text
                // could never be blank.
                if (string.IsNullOrWhiteSpace(XML))
                {
                    return Tuple.Create(new Ubl_Data_Saved(), "-103#XML is Null or WhiteSpace");
                }


                // Prepends a UTF-8 declaration on its own line, since neither SerializeObject nor
                // XDocument.ToString emits one.
                XML = XML.Insert(0, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");

                Ubl_Data_Saved UblData = new Ubl_Data_Saved();
                UblData.xml = XML;
                // The invoice type is the first two characters of the transaction code name, so
                // "0211010" gives "02"; a name shorter than two characters throws and ends in
                // "-999#".
                UblData.taxInvoiceType = header.InvoiceTypeCodeName.Substring(0, 2);

                // UUID is copied from the header and returned alongside the XML text.
                UblData.uuid = header.UUID;

                return Tuple.Create(UblData, "0");

            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including those rethrown by SerializeObject,
                // is flattened into a "-999# CreateTaxInvoiceUBL" message.
                return Tuple.Create(new Ubl_Data_Saved(), "-999# CreateTaxInvoiceUBL " + ex.Message);
            }


        }


        /// <summary>
        /// POS counterpart of CreateTaxInvoiceUBL: it takes the database name directly, skips
        /// certificate and key loading, and copies the seller address, tax number and registration
        /// name from its parameters onto the POS header before mapping. The rest of the pipeline
        /// and the error-code convention match the sales version.
        /// </summary>
        public Tuple<Ubl_Data_Saved, string> CreateTaxInvoiceUblPos(string serverName, string DBname, string branch, int contr, int reff, string pih, string icv,
            string postal_code, string city_text, string district, string street_name, string bldg_no, string taxcode, string calname
            )
        {
            try
            {
                ElectronicHelper helper = new ElectronicHelper();
                InvoiceType invoice = new InvoiceType();

                // Only the POS database connection is resolved here; sysdbCon, certificate and
                // privatekey keep whatever values an earlier call on this instance left.
                dbCon = helper.GetConnectionString(serverName, DBname);
                if (dbCon.StartsWith("-999#"))
                {
                    return Tuple.Create(new Ubl_Data_Saved(), dbCon);
                }




                string IssueTime = "";
                Ubl_Hd header = new Ubl_Hd();
                Tuple<Pos_hd, string> sales_hd = new Tuple<Pos_hd, string>(null, null);
                // Loads the POS transaction by branch, counter number and reference; a non-"0"
                // Item2 is returned unchanged.
                sales_hd = helper.GetDataFromPos(dbCon, branch, contr, reff);
                if (sales_hd.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), sales_hd.Item2);

                }


                Pos_hd pos_hd = new Pos_hd();
                pos_hd = sales_hd.Item1;
                // A null header or a reff below 1 is reported as "-101#No Sales Data", the same
                // code the sales path uses.
                if (pos_hd == null)
                {
                    return Tuple.Create(new Ubl_Data_Saved(), "-101#No Sales Data");

                }
                if (pos_hd.reff < 1)
                {
                    return Tuple.Create(new Ubl_Data_Saved(), "-101#No Sales Data");
                }

                // Chain values and seller details are written onto pos_hd before
                // AssignDataToUblClassesPos reads it, so the caller's values replace anything that
                // was loaded.
                pos_hd.pos_ei.previousInvoiceHash = pih;
                pos_hd.pos_ei.InvoiceCounterValue = icv;

                pos_hd.postal_code = postal_code;
                pos_hd.city_text = city_text;
                pos_hd.district = district;
                pos_hd.street_name = street_name;
                pos_hd.bldg_no = bldg_no;
                pos_hd.taxcode = taxcode;
                pos_hd.calname = calname;



                Tuple<Ubl_Hd, string, string> DataUb = helper.AssignDataToUblClassesPos(pos_hd);
                if (DataUb.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), DataUb.Item2);
                }



                header = DataUb.Item1;
                IssueTime = header.IssueTime;


                Tuple<List<TaxSubtotalType>, string> taxType = AssignTaxTotalUBL(header.ubl_Taxes);
                if (taxType.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), taxType.Item2);
                }

                List<TaxSubtotalType> TaxTotal = taxType.Item1;


                // The POS line builder has no free-of-charge branch, so each detail yields at most
                // one line.
                Tuple<List<InvoiceLineType>, string> _InvoiceLines = AssignInvoiceLinesUblPos(header);
                if (_InvoiceLines.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), _InvoiceLines.Item2);
                }

                List<InvoiceLineType> InvoiceLines = _InvoiceLines.Item1;



                // Uses the POS invoice assembler, which builds the same structure as
                // AssignTaxInvoiceUBL.
                Tuple<InvoiceType, string> XMLInvoice = AssignTaxInvoiceUblPos(header, TaxTotal, InvoiceLines);
                if (XMLInvoice.Item2 != "0")
                {
                    return Tuple.Create(new Ubl_Data_Saved(), XMLInvoice.Item2);
                }

                invoice = XMLInvoice.Item1;

                XML = "";




                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(InvoiceType));
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        serializer.Serialize(stringWriter, invoice);
                        String xmlString = stringWriter.ToString();
                    }
                }
                catch (InvalidOperationException exc)
                {
                    string message = exc.InnerException.Message;
                }


                string xml_Variable = SerializeObject(invoice);
                XDocument doc = XDocument.Parse(xml_Variable);
                XNamespace cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

                // Same IssueTime rewrite as the sales path; a missing element makes the assignment
                // throw into the "-999#" catch.
                var IssueTimeElem = doc.Root.Element(cbc + "IssueTime");
                IssueTimeElem.Value = IssueTime;


                XML = doc.ToString();

                if (string.IsNullOrWhiteSpace(XML))
                {
                    return Tuple.Create(new Ubl_Data_Saved(), "-103#XML is Null or WhiteSpace");
                }


                XML = XML.Insert(0, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");

                Ubl_Data_Saved UblData = new Ubl_Data_Saved();
                UblData.xml = XML;
                // The first two characters of the transaction code name become the tax invoice
                // type, exactly as in the sales path.
                UblData.taxInvoiceType = header.InvoiceTypeCodeName.Substring(0, 2);

                UblData.uuid = header.UUID;

                return Tuple.Create(UblData, "0");

            }
            catch (Exception ex)
            {
                // Exceptions here are reported under the "CreateTaxInvoiceUBL" label, the same
                // text the sales path uses.
                return Tuple.Create(new Ubl_Data_Saved(), "-999# CreateTaxInvoiceUBL " + ex.Message);
            }


        }





        /// <summary>
        /// Serializes the invoice with indentation, no XML declaration, and the fixed prefixes cac,
        /// cbc and ext bound to the UBL aggregate, basic and extension namespaces. Exceptions are
        /// rethrown, so the callers' catch blocks turn them into "-999#" texts.
        /// </summary>
        public string SerializeObject(InvoiceType obj)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Indent = true,
                    OmitXmlDeclaration = true,
                    Encoding = System.Text.Encoding.UTF8
                };
                // Registering these three prefixes makes the serializer write cac:, cbc: and ext:
                // element names for those namespaces.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { new XmlQualifiedName("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"), new XmlQualifiedName("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"), new XmlQualifiedName("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2") });


                // The text is collected in a StringWriter, so the UTF-8 Encoding setting does not
                // change the characters returned, and with the declaration omitted no encoding
                // appears in the output.
                using (StringWriter textWriter = new StringWriter())
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                    {

                        // Uses the runtime type of obj, so a subclass of InvoiceType is serialized
                        // with its own members as well.
                        XmlSerializer serializer = new XmlSerializer(obj.GetType());
                        serializer.Serialize(xmlWriter, obj, ns);
                        return textWriter.ToString();
                    }



                }
            }
            catch (Exception Ex)
            {

                // throw; passes the same exception and stack trace on to the caller; the caught
                // variable is not read.
                throw;
            }
        }



        /// <summary>
        /// Maps the header onto a UblSharp InvoiceType in this order: identity fields, payment
        /// means and billing reference for codes 381/383, code and currency, note, document
        /// references, delivery, signature, parties, allowances, tax totals, monetary totals and
        /// lines. Returns (invoice, "0") or an empty InvoiceType with the first helper's error
        /// text; unexpected exceptions become "-999# AssignTaxInvoiceUBL".
        /// </summary>
        private Tuple<InvoiceType, string> AssignTaxInvoiceUBL(Ubl_Hd header, List<TaxSubtotalType> TaxTotal, List<InvoiceLineType> InvoiceLines)
        {
            InvoiceType invoice = new InvoiceType();

            try
            {

                invoice.ProfileID = header.ProfileID;
                // UBL version and tax currency are fixed values; the document currency comes from
                // the header further down.
                invoice.UBLVersionID = "2.1";
                invoice.ID = header.ID;
                invoice.IssueDate = header.IssueDate;
                invoice.IssueTime = header.IssueTime;
                invoice.UUID = header.UUID;




                invoice.TaxCurrencyCode = "SAR";






                List<PaymentMeansType> PaymentMeans = new List<PaymentMeansType>();
                // Payment means are emitted only for type codes 381 and 383. PaymentMeansCode is
                // split on commas, so "10,30" yields two entries that both carry the same
                // InstructionNote; a null PaymentMeansCode throws into the "-999#" catch.
                if (header.InvoiceTypeCode.Equals("381") || header.InvoiceTypeCode.Equals("383"))
                {
                    string[] paymentmeans = header.PaymentMeansCode.Split(',');
                    foreach (string code in paymentmeans)
                    {
                        PaymentMeansType pment = new PaymentMeansType();
                        pment.PaymentMeansCode = code;

                        List<TextType> notes = new List<TextType>();
                        TextType instNote = new TextType();
                        instNote.Value = header.InstructionNote;
                        notes.Add(instNote);
                        pment.InstructionNote = notes;
                        PaymentMeans.Add(pment);
                    }


                }
                // For every other type code the list stays empty and PaymentMeans is left unset
                // rather than given an empty list.
                if (PaymentMeans.Count != 0)
                {
                    invoice.PaymentMeans = PaymentMeans;
                }

                // A billing reference is added only for 381/383 with a non-null
                // InvoiceDocumentReference, whose ToString() becomes the referenced invoice ID.
                if (((header.InvoiceTypeCode.Equals("381") || header.InvoiceTypeCode.Equals("383")) && header.InvoiceDocumentReference != null))
                {
                    List<BillingReferenceType> BillingReference = new List<BillingReferenceType>();

                    BillingReferenceType bilRef = new BillingReferenceType();
                    bilRef.InvoiceDocumentReference.ID = header.InvoiceDocumentReference.ToString();


                    BillingReference.Add(bilRef);
                    invoice.BillingReference = BillingReference;




                }




                CodeType CodeInvoiceTypeCode = new CodeType();
                // The code name goes into the name attribute and the type code into the element
                // value; the first two characters of that name later choose the customer mapping.
                CodeInvoiceTypeCode.name = header.InvoiceTypeCodeName;
                CodeInvoiceTypeCode.Value = header.InvoiceTypeCode;
                invoice.InvoiceTypeCode = CodeInvoiceTypeCode;

                CodeType CodeDocumentCurrencyCode = new CodeType();
                CodeDocumentCurrencyCode.Value = header.DocumentCurrencyCode;
                invoice.DocumentCurrencyCode = CodeDocumentCurrencyCode;


                // A null or empty note is skipped, so no empty cbc:Note element is written.
                if (!String.IsNullOrEmpty(header.Note))
                {
                    List<TextType> Notes = new List<TextType>();
                    TextType Note = new TextType();
                    Note.Value = header.Note;
                    Notes.Add(Note);
                    invoice.Note = Notes;
                }



                // Adds the ICV, PIH and QR references; a previous-invoice hash that is not valid
                // Base64 fails here and aborts the whole build.
                Tuple<List<UblSharp.CommonAggregateComponents.DocumentReferenceType>, string> docRefTuple = GetAdditionalDocumentReference(header);

                if (docRefTuple.Item2 != "0")
                {
                    return Tuple.Create(new InvoiceType(), docRefTuple.Item2);
                }

                invoice.AdditionalDocumentReference = docRefTuple.Item1;





                // Delivery and delivery terms are written only when an actual delivery date string
                // is present; the string is turned into a DateType by its explicit conversion.
                if (!String.IsNullOrEmpty(header.ActualDeliveryDate))
                {
                    List<DeliveryType> lstDeliveys = new List<DeliveryType>();
                    DeliveryType deliver = new DeliveryType();

                    if (!String.IsNullOrEmpty(header.ActualDeliveryDate)) deliver.ActualDeliveryDate = (DateType)header.ActualDeliveryDate;

                    DeliveryTermsType ter = new DeliveryTermsType();
                    // Delivery amounts of zero or below are written as 0 SAR, so -5 becomes 0
                    // while 12.5 stays 12.5.
                    if (header.DeliveryAmount > 0)
                    {
                        ter.Amount.Value = header.DeliveryAmount;
                        ter.Amount.currencyID = "SAR";
                    }
                    else
                    {
                        ter.Amount.Value = 0;
                        ter.Amount.currencyID = "SAR";
                    }

                    invoice.DeliveryTerms = ter;
                    lstDeliveys.Add(deliver);

                    invoice.Delivery = lstDeliveys;
                }



                // One signature entry with the fixed UBL signature ID and the enveloped XAdES
                // method URN.
                List<SignatureType> signatures = new List<SignatureType>();
                SignatureType sig = new SignatureType();
                sig.ID = "urn:oasis:names:specification:ubl:signature:Invoice";
                sig.SignatureMethod = "urn:oasis:names:specification:ubl:dsig:enveloped:xades";
                signatures.Add(sig);
                invoice.Signature = signatures;







                Tuple<SupplierPartyType, string> SupplierTuple = GetAccountingSupplierParty(header);
                if (SupplierTuple.Item2 != "0")
                {
                    return Tuple.Create(new InvoiceType(), SupplierTuple.Item2);
                }

                invoice.AccountingSupplierParty = SupplierTuple.Item1;



                // A code name starting "02" gets the simplified customer party, which carries no
                // buyer data; any other prefix maps the buyer's identification, address, tax
                // scheme and registration name.
                if (header.InvoiceTypeCodeName.Substring(0, 2).Equals("02"))
                {
                    CustomerPartyType customer = GetCustomerPartyType_Simplified(header);
                    if (customer != null)
                    {
                        invoice.AccountingCustomerParty = customer;
                    }
                }
                else
                {
                    Tuple<CustomerPartyType, string> customerTyple = GetCustomerPartyType(header);
                    if (customerTyple.Item2 != "0")
                    {
                        return Tuple.Create(new InvoiceType(), customerTyple.Item2);
                    }
                    invoice.AccountingCustomerParty = customerTyple.Item1;
                }



                // A false DiscountChargeIndicator means document-level allowances exist
                // (AssignDataPos sets it false when invdsvl > 0), so allowances are added only in
                // that case.
                if (!header.DiscountChargeIndicator)
                {
                    Tuple<List<AllowanceChargeType>, string> allowanceTuple = GetAllowanceCharge(header);
                    if (allowanceTuple.Item2 != "0")
                    {
                        return Tuple.Create(new InvoiceType(), allowanceTuple.Item2);
                    }

                    invoice.AllowanceCharge = allowanceTuple.Item1;
                }


                // Tax totals combine the header tax amount with the subtotals computed before this
                // method was called.
                Tuple<List<TaxTotalType>, string> taxTolalTuple = GetTaxTotal(header, TaxTotal);
                if (taxTolalTuple.Item2 != "0")
                {
                    return Tuple.Create(new InvoiceType(), taxTolalTuple.Item2);
                }

                invoice.TaxTotal = taxTolalTuple.Item1;

                Tuple<MonetaryTotalType, string> legalMonetaryTotalTuple = GetLegalMonetaryTotal(header);
                if (legalMonetaryTotalTuple.Item2 != "0")
                {
                    return Tuple.Create(new InvoiceType(), legalMonetaryTotalTuple.Item2);
                }

                invoice.LegalMonetaryTotal = legalMonetaryTotalTuple.Item1;

                // Lines are attached last; the list built by the line builder is assigned by
                // reference.
                invoice.InvoiceLine = InvoiceLines;
                return Tuple.Create(invoice, "0");

            }
            catch (Exception ex)
            {
                return Tuple.Create(new InvoiceType(), "-999# AssignTaxInvoiceUBL " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the same InvoiceType as AssignTaxInvoiceUBL, step for step, for POS headers, so a
        /// change to one usually has to be made in the other too. Caught exceptions here are also
        /// labelled "AssignTaxInvoiceUBL".
        /// </summary>
        private Tuple<InvoiceType, string> AssignTaxInvoiceUblPos(Ubl_Hd header, List<TaxSubtotalType> TaxTotal, List<InvoiceLineType> InvoiceLines)
        {
            InvoiceType invoice = new InvoiceType();

            try
            {

                invoice.ProfileID = header.ProfileID;
                invoice.UBLVersionID = "2.1";
                invoice.ID = header.ID;
                invoice.IssueDate = header.IssueDate;
                invoice.IssueTime = header.IssueTime;
                invoice.UUID = header.UUID;




                invoice.TaxCurrencyCode = "SAR";






                List<PaymentMeansType> PaymentMeans = new List<PaymentMeansType>();
                // As in the sales version, payment means exist only for 381 and 383, one entry per
                // comma-separated code with the shared instruction note.
                if (header.InvoiceTypeCode.Equals("381") || header.InvoiceTypeCode.Equals("383"))
                {
                    string[] paymentmeans = header.PaymentMeansCode.Split(',');
                    foreach (string code in paymentmeans)
                    {
                        PaymentMeansType pment = new PaymentMeansType();
                        pment.PaymentMeansCode = code;

                        List<TextType> notes = new List<TextType>();
                        TextType instNote = new TextType();
                        instNote.Value = header.InstructionNote;
                        notes.Add(instNote);
                        pment.InstructionNote = notes;
                        PaymentMeans.Add(pment);
                    }


                }
                if (PaymentMeans.Count != 0)
                {
                    invoice.PaymentMeans = PaymentMeans;
                }

                // Billing reference for 381/383 when InvoiceDocumentReference is set;
                // AssignDataPos fills that field from salinvno.
                if (((header.InvoiceTypeCode.Equals("381") || header.InvoiceTypeCode.Equals("383")) && header.InvoiceDocumentReference != null))
                {
                    List<BillingReferenceType> BillingReference = new List<BillingReferenceType>();

                    BillingReferenceType bilRef = new BillingReferenceType();
                    bilRef.InvoiceDocumentReference.ID = header.InvoiceDocumentReference.ToString();


                    BillingReference.Add(bilRef);
                    invoice.BillingReference = BillingReference;




                }




                CodeType CodeInvoiceTypeCode = new CodeType();
                CodeInvoiceTypeCode.name = header.InvoiceTypeCodeName;
                CodeInvoiceTypeCode.Value = header.InvoiceTypeCode;
                invoice.InvoiceTypeCode = CodeInvoiceTypeCode;

                CodeType CodeDocumentCurrencyCode = new CodeType();
                CodeDocumentCurrencyCode.Value = header.DocumentCurrencyCode;
                invoice.DocumentCurrencyCode = CodeDocumentCurrencyCode;


                if (!String.IsNullOrEmpty(header.Note))
                {
                    List<TextType> Notes = new List<TextType>();
                    TextType Note = new TextType();
                    Note.Value = header.Note;
                    Notes.Add(Note);
                    invoice.Note = Notes;
                }



                Tuple<List<UblSharp.CommonAggregateComponents.DocumentReferenceType>, string> docRefTuple = GetAdditionalDocumentReference(header);

                if (docRefTuple.Item2 != "0")
                {
                    return Tuple.Create(new InvoiceType(), docRefTuple.Item2);
                }

                invoice.AdditionalDocumentReference = docRefTuple.Item1;





                // The delivery block depends on a non-empty ActualDeliveryDate, and zero or
                // negative delivery amounts are written as 0 SAR.
                if (!String.IsNullOrEmpty(header.ActualDeliveryDate))
                {
                    List<DeliveryType> lstDeliveys = new List<DeliveryType>();
                    DeliveryType deliver = new DeliveryType();

                    if (!String.IsNullOrEmpty(header.ActualDeliveryDate)) deliver.ActualDeliveryDate = (DateType)header.ActualDeliveryDate;

                    DeliveryTermsType ter = new DeliveryTermsType();
                    if (header.DeliveryAmount > 0)
                    {
                        ter.Amount.Value = header.DeliveryAmount;
                        ter.Amount.currencyID = "SAR";
                    }
                    else
                    {
                        ter.Amount.Value = 0;
                        ter.Amount.currencyID = "SAR";
                    }

                    invoice.DeliveryTerms = ter;
                    lstDeliveys.Add(deliver);

                    invoice.Delivery = lstDeliveys;
                }



                List<SignatureType> signatures = new List<SignatureType>();
                SignatureType sig = new SignatureType();
                sig.ID = "urn:oasis:names:specification:ubl:signature:Invoice";
                sig.SignatureMethod = "urn:oasis:names:specification:ubl:dsig:enveloped:xades";
                signatures.Add(sig);
                invoice.Signature = signatures;







                Tuple<SupplierPartyType, string> SupplierTuple = GetAccountingSupplierParty(header);
                if (SupplierTuple.Item2 != "0")
                {
                    return Tuple.Create(new InvoiceType(), SupplierTuple.Item2);
                }

                invoice.AccountingSupplierParty = SupplierTuple.Item1;



                // The "02" prefix selects the empty simplified customer party; other prefixes use
                // the full buyer mapping.
                if (header.InvoiceTypeCodeName.Substring(0, 2).Equals("02"))
                {
                    CustomerPartyType customer = GetCustomerPartyType_Simplified(header);
                    if (customer != null)
                    {
                        invoice.AccountingCustomerParty = customer;
                    }
                }
                else
                {
                    Tuple<CustomerPartyType, string> customerTyple = GetCustomerPartyType(header);
                    if (customerTyple.Item2 != "0")
                    {
                        return Tuple.Create(new InvoiceType(), customerTyple.Item2);
                    }
                    invoice.AccountingCustomerParty = customerTyple.Item1;
                }



                // Header allowances are added only when DiscountChargeIndicator is false.
                if (!header.DiscountChargeIndicator)
                {
                    Tuple<List<AllowanceChargeType>, string> allowanceTuple = GetAllowanceCharge(header);
                    if (allowanceTuple.Item2 != "0")
                    {
                        return Tuple.Create(new InvoiceType(), allowanceTuple.Item2);
                    }

                    invoice.AllowanceCharge = allowanceTuple.Item1;
                }


                // Two TaxTotal entries are produced here, as described at GetTaxTotal.
                Tuple<List<TaxTotalType>, string> taxTolalTuple = GetTaxTotal(header, TaxTotal);
                if (taxTolalTuple.Item2 != "0")
                {
                    return Tuple.Create(new InvoiceType(), taxTolalTuple.Item2);
                }

                invoice.TaxTotal = taxTolalTuple.Item1;

                Tuple<MonetaryTotalType, string> legalMonetaryTotalTuple = GetLegalMonetaryTotal(header);
                if (legalMonetaryTotalTuple.Item2 != "0")
                {
                    return Tuple.Create(new InvoiceType(), legalMonetaryTotalTuple.Item2);
                }

                invoice.LegalMonetaryTotal = legalMonetaryTotalTuple.Item1;

                invoice.InvoiceLine = InvoiceLines;
                return Tuple.Create(invoice, "0");

            }
            catch (Exception ex)
            {
                return Tuple.Create(new InvoiceType(), "-999# AssignTaxInvoiceUBL " + ex.Message);
            }
        }



        /// <summary>
        /// Converts each header tax category into a TaxSubtotal with SAR amounts and the VAT
        /// scheme. Category S carries only its percent; Z and E also carry the first exemption
        /// reason and code; any other category ID is skipped. A null list throws and returns "-999#
        /// AssignTaxTotalUBL".
        /// </summary>
        private Tuple<List<TaxSubtotalType>, string> AssignTaxTotalUBL(List<Ubl_Tax> tax)
        {
            List<TaxSubtotalType> TaxTotal = new List<TaxSubtotalType>();

            try
            {
                for (int j = 0; j < tax.Count; j++)
                {
                    if (tax[j].TaxCategoryID == "S")
                    {
                        TaxTotal.Add(new TaxSubtotalType
                        {
                            TaxableAmount = new AmountType() { currencyID = "SAR", Value = tax[j].TaxSubtotalTaxableAmount },
                            TaxAmount = new AmountType() { currencyID = "SAR", Value = tax[j].TaxSubtotalTaxAmount },

                            TaxCategory = new TaxCategoryType()
                            {
                                ID = new IdentifierType() { Value = tax[j].TaxCategoryID },
                                Percent = tax[j].TaxCategoryPercent,
                                TaxScheme = new TaxSchemeType() { ID = new IdentifierType() { Value = "VAT" } }

                            }
                        });
                    }

                    // For Z or E, an empty TaxExemptionReason or TaxExemptionReasonCode makes the
                    // [0] index throw, so the whole subtotal list is replaced by an error text.
                    if (tax[j].TaxCategoryID == "Z" || tax[j].TaxCategoryID == "E")
                    {
                        TaxTotal.Add(new TaxSubtotalType
                        {
                            TaxableAmount = new AmountType() { currencyID = "SAR", Value = tax[j].TaxSubtotalTaxableAmount },
                            TaxAmount = new AmountType() { currencyID = "SAR", Value = tax[j].TaxSubtotalTaxAmount },

                            TaxCategory = new TaxCategoryType()
                            {
                                ID = new IdentifierType() { Value = tax[j].TaxCategoryID },
                                Percent = tax[j].TaxCategoryPercent,
                                TaxExemptionReason = new List<TextType>() { new TextType() { Value = tax[j].TaxExemptionReason[0] } },
                                TaxExemptionReasonCode = new CodeType() { Value = tax[j].TaxExemptionReasonCode[0] },
                                TaxScheme = new TaxSchemeType() { ID = new IdentifierType() { Value = "VAT" } }

                            }
                        });

                    }
                }
                return Tuple.Create(TaxTotal, "0");

            }
            catch (Exception ex)
            {

                return Tuple.Create(new List<TaxSubtotalType>(), "-999# AssignTaxTotalUBL " + ex.Message);
            }
        }

        /// <summary>
        /// Turns header details into invoice lines. Each detail can give up to two lines: a
        /// free-of-charge line when FreeOfChargeIndicator is true, and a normal line when
        /// InvoicedQuantity is non-zero. lineQty numbers both kinds together, so details (free, qty
        /// 2), (qty 0), (qty 1) give IDs 1 and 2 for the first, none for the second and 3 for the
        /// third.
        /// </summary>
        private Tuple<List<InvoiceLineType>, string> AssignInvoiceLinesUBL(Ubl_Hd header)
        {
            try
            {
                List<InvoiceLineType> lstInline = new List<InvoiceLineType>();
                long lineQty = 0;
                for (int i = 0; i < header.ubl_Dts.Count; i++)
                {
                    #region For Transactions with Zero Value. such as Free qty and Free item

                    // The free line uses the detail's FreeQ amounts and per-field currency IDs,
                    // and leaves InvoicedQuantity as an empty QuantityType.
                    if (header.ubl_Dts[i].FreeOfChargeIndicator == true)
                    {
                        var QtyLs = new InvoiceLineType
                        {
                            FreeOfChargeIndicator = { Value = header.ubl_Dts[i].FreeOfChargeIndicator },
                            ID = (++lineQty).ToString(),
                            InvoicedQuantity = new QuantityType(),
                            LineExtensionAmount = new AmountType { currencyID = header.ubl_Dts[i].LineExtensionAmountCurrencyID, Value = header.ubl_Dts[i].LineExtensionAmountFreeQ },

                            TaxTotal = new List<TaxTotalType>(){
                                new TaxTotalType { TaxAmount = new AmountType { currencyID = header.ubl_Dts[i].TaxTotalTaxAmountCurrencyID,  Value = header.ubl_Dts[i].TaxTotalTaxAmountFreeQuant },
                                                    RoundingAmount = new AmountType { currencyID = header.ubl_Dts[i].TaxTotalRoundingAmountCurrencyID, Value = header.ubl_Dts[i].TaxTotalRoundingAmountFreeQ }
                                                  }
                                                  },


                            Item = new ItemType
                            {
                                Name = header.ubl_Dts[i].Name,

                                ClassifiedTaxCategory = new List<TaxCategoryType>()
                                {
                                    new TaxCategoryType(){ID = {Value = header.ubl_Dts[i].ClassifiedTaxCategoryID},
                                                    Percent = header.ubl_Dts[i].ClassifiedTaxCategoryPercent,
                                                    TaxScheme = { ID = "VAT"},

                                }

                                }
                            },

                            Price = new PriceType
                            {
                                PriceAmount = { currencyID = header.ubl_Dts[i].PriceAmountSchemeID, Value = header.ubl_Dts[i].PriceAmount },
                            }

                        };

                        if (!String.IsNullOrEmpty(header.ubl_Dts[i].SellersItemIdentificationID))
                        {
                            QtyLs.Item.SellersItemIdentification.ID = header.ubl_Dts[i].SellersItemIdentificationID;
                        }

                        // A false DiscountChargeIndicator means the line carries an allowance,
                        // written as a price-level AllowanceCharge with ChargeIndicator false and
                        // the free-quantity allowance amount.
                        if (header.ubl_Dts[i].DiscountChargeIndicator == false)
                        {
                            var allowanceCharge = new List<AllowanceChargeType>()
                            {
                                new AllowanceChargeType()
                                {
                                    ChargeIndicator = header.ubl_Dts[i].DiscountChargeIndicator,
                                    Amount=new AmountType(){ currencyID= header.ubl_Dts[i].PriceAllowanceChargeAmountCurrencyID, Value= header.ubl_Dts[i].PriceAllowanceChargeAmountFreeQuant}
                                }
                            };
                            QtyLs.Price.AllowanceCharge = allowanceCharge;
                        }


                        lstInline.Add(QtyLs);
                    }

                    #endregion



                    // Zero-quantity details produce no normal line, so a detail with neither the
                    // free flag nor a quantity is dropped entirely.
                    if (header.ubl_Dts[i].InvoicedQuantity != 0)
                    {
                        // Normal lines hard-code SAR for every amount, whereas the free line reads
                        // its currency IDs from the detail.
                        var invoiceLine = new InvoiceLineType
                        {

                            ID = (++lineQty).ToString(),
                            InvoicedQuantity = new QuantityType { Value = header.ubl_Dts[i].InvoicedQuantity },
                            LineExtensionAmount = new AmountType { currencyID = "SAR", Value = header.ubl_Dts[i].LineExtensionAmount },


                            TaxTotal = new List<TaxTotalType>(){
                                new TaxTotalType { TaxAmount = new AmountType { currencyID = "SAR",  Value = header.ubl_Dts[i].TaxTotalTaxAmount },
                                                    RoundingAmount = new AmountType { currencyID = "SAR", Value = header.ubl_Dts[i].TaxTotalRoundingAmount }
                                }},


                            Item = new ItemType
                            {
                                Name = header.ubl_Dts[i].Name,

                                ClassifiedTaxCategory = new List<TaxCategoryType>()
                                {
                                new TaxCategoryType(){ID = {Value = header.ubl_Dts[i].ClassifiedTaxCategoryID},
                                                Percent = header.ubl_Dts[i].ClassifiedTaxCategoryPercent,
                                                TaxScheme = { ID = "VAT"}}
                                }
                            },

                            Price = new PriceType
                            {
                                PriceAmount = { currencyID = "SAR", Value = header.ubl_Dts[i].PriceAmount },
                            }


                        };

                        if (!String.IsNullOrEmpty(header.ubl_Dts[i].SellersItemIdentificationID))
                        {
                            invoiceLine.Item.SellersItemIdentification.ID = header.ubl_Dts[i].SellersItemIdentificationID;
                        }

                        // Same allowance rule as on the free line, but the amount is
                        // PriceAllowanceChargeAmount.
                        if (header.ubl_Dts[i].DiscountChargeIndicator == false)
                        {
                            var allowanceCharge = new List<AllowanceChargeType>()
                            {
                                new AllowanceChargeType()
                                {
                                    ChargeIndicator = header.ubl_Dts[i].DiscountChargeIndicator,
                                    Amount=new AmountType(){ currencyID="SAR", Value=header.ubl_Dts[i].PriceAllowanceChargeAmount}
                                }
                            };
                            invoiceLine.Price.AllowanceCharge = allowanceCharge;
                        }


                        lstInline.Add(invoiceLine);
                    }



                }
                return Tuple.Create(lstInline, "0");
            }
            catch (Exception ex)
            {
                return Tuple.Create(new List<InvoiceLineType>(), "-999# AssignInvoiceLinesUBL " + ex.Message);
            }


        }

        /// <summary>
        /// POS line builder: only details with non-zero InvoicedQuantity become lines, numbered 1,
        /// 2, 3 in the order of kept details, with SAR amounts and a price allowance when
        /// DiscountChargeIndicator is false. Errors are reported under the "AssignInvoiceLinesUBL"
        /// label.
        /// </summary>
        private Tuple<List<InvoiceLineType>, string> AssignInvoiceLinesUblPos(Ubl_Hd header)
        {
            try
            {
                List<InvoiceLineType> lstInline = new List<InvoiceLineType>();
                long lineQty = 0;
                for (int i = 0; i < header.ubl_Dts.Count; i++)
                {



                    if (header.ubl_Dts[i].InvoicedQuantity != 0)
                    {
                        var invoiceLine = new InvoiceLineType
                        {

                            ID = (++lineQty).ToString(),
                            InvoicedQuantity = new QuantityType { Value = header.ubl_Dts[i].InvoicedQuantity },
                            LineExtensionAmount = new AmountType { currencyID = "SAR", Value = header.ubl_Dts[i].LineExtensionAmount },


                            TaxTotal = new List<TaxTotalType>(){
                                new TaxTotalType { TaxAmount = new AmountType { currencyID = "SAR",  Value = header.ubl_Dts[i].TaxTotalTaxAmount },
                                                    RoundingAmount = new AmountType { currencyID = "SAR", Value = header.ubl_Dts[i].TaxTotalRoundingAmount }
                                }},


                            Item = new ItemType
                            {
                                Name = header.ubl_Dts[i].Name,

                                ClassifiedTaxCategory = new List<TaxCategoryType>()
                                {
                                    new TaxCategoryType(){ID = {Value = header.ubl_Dts[i].ClassifiedTaxCategoryID},
                                                    Percent = header.ubl_Dts[i].ClassifiedTaxCategoryPercent,
                                                    TaxScheme = { ID = "VAT"}}
                                }
                            },

                            Price = new PriceType
                            {
                                PriceAmount = { currencyID = "SAR", Value = header.ubl_Dts[i].PriceAmount },
                            },








                        };

                        // SellersItemIdentification is filled only when the ID is non-empty, so
                        // blank IDs leave no value.
                        if (!String.IsNullOrEmpty(header.ubl_Dts[i].SellersItemIdentificationID))
                        {
                            invoiceLine.Item.SellersItemIdentification.ID = header.ubl_Dts[i].SellersItemIdentificationID;
                        }

                        // The allowance amount is PriceAllowanceChargeAmount, which AssignDataPos
                        // fills as the percentage discount plus the offer amount.
                        if (header.ubl_Dts[i].DiscountChargeIndicator == false)
                        {
                            var allowanceCharge = new List<AllowanceChargeType>()
                            {
                                new AllowanceChargeType()
                                {
                                    ChargeIndicator = header.ubl_Dts[i].DiscountChargeIndicator,
                                    Amount=new AmountType(){ currencyID="SAR", Value=header.ubl_Dts[i].PriceAllowanceChargeAmount}
                                }
                            };
                            invoiceLine.Price.AllowanceCharge = allowanceCharge;
                        }

                        lstInline.Add(invoiceLine);
                    }



                }
                return Tuple.Create(lstInline, "0");
            }
            catch (Exception ex)
            {
                return Tuple.Create(new List<InvoiceLineType>(), "-999# AssignInvoiceLinesUBL " + ex.Message);
            }


        }

        /// <summary>
        /// Builds the document monetary totals from header amounts, each with its own currency ID.
        /// Charge and prepaid totals are set only when positive, so a header with no charge,
        /// delivery or prepayment leaves them out.
        /// </summary>
        private Tuple<MonetaryTotalType, string> GetLegalMonetaryTotal(Ubl_Hd header)
        {
            try
            {
                MonetaryTotalType monTotal = new MonetaryTotalType
                {
                    LineExtensionAmount = { currencyID = header.LineExtensionAmountCurrencyID, Value = header.LineExtensionAmount },
                    TaxExclusiveAmount = { currencyID = header.TaxExclusiveAmountCurrencyID, Value = header.TaxExclusiveAmount },
                    AllowanceTotalAmount = { currencyID = header.AllowanceTotalAmountCurrencyID, Value = header.AllowanceTotalAmount },



                    TaxInclusiveAmount = { currencyID = header.TaxInclusiveAmountCurrencyID, Value = header.TaxInclusiveAmount },
                    PayableAmount = { currencyID = header.PayableAmountCurrencyID, Value = header.PayableAmount }
                };
                // The charge total is the header charge plus the delivery amount: charge 20 and
                // delivery 15 give 35, charge 0 and delivery 15 give 15. Its currency is
                // ChargeTotalAmountCurrencyID even when only delivery contributes.
                if (header.ChargeTotalAmount > 0 || header.DeliveryAmount > 0)
                {
                    monTotal.ChargeTotalAmount.currencyID = header.ChargeTotalAmountCurrencyID;
                    monTotal.ChargeTotalAmount.Value = header.ChargeTotalAmount + header.DeliveryAmount;
                }
                if (header.PrepaidAmount > 0)
                {
                    monTotal.PrepaidAmount.currencyID = header.PrepaidAmountCurrencyID;
                    monTotal.PrepaidAmount.Value = header.PrepaidAmount;
                }
                return Tuple.Create(monTotal, "0");
            }
            catch (Exception ex)
            {

                return Tuple.Create(new MonetaryTotalType(), "-999# GetLegalMonetaryTotal " + ex.Message);
            }


        }

        /// <summary>
        /// Returns two TaxTotal entries with the same header tax amount and currency: the first
        /// carries all tax subtotals, the second only the amount.
        /// </summary>
        private Tuple<List<TaxTotalType>, string> GetTaxTotal(Ubl_Hd header, List<TaxSubtotalType> taxTypes)
        {
            try
            {
                List<TaxTotalType> lstTaxtotal = new List<TaxTotalType>();


                // For a header tax of 27 both entries show 27, and only the first lists the S/Z/E
                // breakdown.
                TaxTotalType taxTotal = new TaxTotalType();
                taxTotal.TaxAmount.currencyID = header.TaxTotalTaxAmountCurrencyID;
                taxTotal.TaxAmount.Value = header.TaxTotalTaxAmount;
                taxTotal.TaxSubtotal = taxTypes;
                lstTaxtotal.Add(taxTotal);


                TaxTotalType taxTotal2 = new TaxTotalType();
                taxTotal2.TaxAmount.currencyID = header.TaxTotalTaxAmountCurrencyID;
                taxTotal2.TaxAmount.Value = header.TaxTotalTaxAmount;
                lstTaxtotal.Add(taxTotal2);

                return Tuple.Create(lstTaxtotal, "0");
            }
            catch (Exception ex)
            {

                return Tuple.Create(new List<TaxTotalType>(), "-999# GetTaxTotal " + ex.Message);
            }


        }


        /// <summary>
        /// One AllowanceChargeType per header discount, with its amount, currency and a single tax
        /// category. A true indicator marks a charge: reason "Other services" with code "ADR" for
        /// ordinary charges, "Delivery" with "DL" when isDelivery is set; a false indicator gets no
        /// reason. A null discount list throws into "-999# GetAllowanceCharge".
        /// </summary>
        private Tuple<List<AllowanceChargeType>, string> GetAllowanceCharge(Ubl_Hd header)
        {
            try
            {
                List<AllowanceChargeType> lstAllowance = new List<AllowanceChargeType>();

                foreach (Ubl_Discount disc in header.ubl_Discounts)
                {
                    List<TaxCategoryType> lstTaxCat = new List<TaxCategoryType>();

                    TaxCategoryType Tax = new TaxCategoryType();

                    AllowanceChargeType all = new AllowanceChargeType
                    {
                        ChargeIndicator = disc.DiscountChargeIndicator,

                    };

                    if (disc.DiscountChargeIndicator == true && disc.isDelivery == false)
                    {
                        all.AllowanceChargeReason = new List<TextType>() { new TextType { Value = "Other services" } };
                        all.AllowanceChargeReasonCode = "ADR";
                    }

                    if (disc.DiscountChargeIndicator == true && disc.isDelivery == true)
                    {
                        all.AllowanceChargeReason = new List<TextType>() { new TextType { Value = "Delivery" } };
                        all.AllowanceChargeReasonCode = "DL";
                    }

                    all.Amount.currencyID = disc.DiscountAmountCurrencyID;
                    all.Amount.Value = disc.DiscountAmount;



                    // Tax category ID, percent and scheme all come from the discount record, not
                    // from the header.
                    Tax.ID.Value = disc.DiscountTaxCategoryID;
                    Tax.Percent = disc.DiscountTaxCategoryPercent;
                    Tax.TaxScheme.ID.Value = disc.DiscountTaxSchemeID;



                    lstTaxCat.Add(Tax);

                    all.TaxCategory = lstTaxCat;
                    lstAllowance.Add(all);
                }

                return Tuple.Create(lstAllowance, "0");
            }
            catch (Exception ex)
            {
                return Tuple.Create(new List<AllowanceChargeType>(), "-999# GetAllowanceCharge " + ex.Message);
            }


        }

        /// <summary>
        /// Maps buyer fields to the customer party. Identification and tax scheme are added only
        /// when their IDs are non-empty, while the postal address and registration name are written
        /// whatever their values.
        /// </summary>
        private Tuple<CustomerPartyType, string> GetCustomerPartyType(Ubl_Hd header)
        {
            try
            {
                CustomerPartyType customerPartyType = new CustomerPartyType();

                List<PartyIdentificationType> PartyIdenType = new List<PartyIdentificationType>();
                PartyIdentificationType partyIdentification = new PartyIdentificationType();

                if (!String.IsNullOrEmpty(header.BuyeridentificationID))
                {
                    partyIdentification.ID.schemeID = header.BuyeridentificationSchemeID;
                    partyIdentification.ID.Value = header.BuyeridentificationID;

                    PartyIdenType.Add(partyIdentification);
                    customerPartyType.Party.PartyIdentification = PartyIdenType;
                }




                AddressType postaladdress = new AddressType
                {
                    StreetName = header.BuyerAddressStreetName,
                    AdditionalStreetName = header.BuyerAddressAdditionalStreetName,
                    BuildingNumber = header.BuyerAddressBuildingNumber,
                    CityName = header.BuyerAddressCityName,
                    PostalZone = header.BuyerAddressPostalZone,
                    CitySubdivisionName = header.BuyerAddressCitySubdivisionName,

                    Country = { IdentificationCode = { Value = header.BuyerAddressCountryIdentificationCode } }

                };

                customerPartyType.Party.PostalAddress = postaladdress;





                List<PartyTaxSchemeType> PartyTax = new List<PartyTaxSchemeType>();
                PartyTaxSchemeType Partytaxsch = new PartyTaxSchemeType();

                // The buyer tax scheme block depends on CompanyID alone; the scheme ID is copied
                // even if empty.
                if (!String.IsNullOrEmpty(header.BuyeridentificationCompanyID))
                {
                    Partytaxsch.CompanyID.Value = header.BuyeridentificationCompanyID;
                    Partytaxsch.TaxScheme.ID.Value = header.BuyeridentificationTaxScheme;
                    PartyTax.Add(Partytaxsch);
                    customerPartyType.Party.PartyTaxScheme = PartyTax;
                }



                List<PartyLegalEntityType> legalEntity = new List<PartyLegalEntityType>();
                PartyLegalEntityType party = new PartyLegalEntityType();

                party.RegistrationName = header.BuyeridentificationRegistrationName;
                legalEntity.Add(party);

                customerPartyType.Party.PartyLegalEntity = legalEntity;

                return Tuple.Create(customerPartyType, "0");
            }
            catch (Exception ex)
            {

                return Tuple.Create(new CustomerPartyType(), "-999# GetCustomerPartyType " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a new CustomerPartyType with no fields set, used for code names starting "02";
        /// null comes back only if construction throws, and the caller then leaves the customer
        /// unset.
        /// </summary>
        private CustomerPartyType GetCustomerPartyType_Simplified(Ubl_Hd header)
        {
            try
            {
                CustomerPartyType customerPartyType = new CustomerPartyType();
                return customerPartyType;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps seller fields to the supplier party. Identification is added only when
        /// SelleridentificationID is set and the additional street name only when non-empty, while
        /// the tax scheme and registration name are written unconditionally.
        /// </summary>
        private Tuple<SupplierPartyType, string> GetAccountingSupplierParty(Ubl_Hd header)
        {
            try
            {
                SupplierPartyType supplierPartyType = new SupplierPartyType();

                List<PartyIdentificationType> PartyIdenType = new List<PartyIdentificationType>();
                PartyIdentificationType partyIdentification = new PartyIdentificationType();

                if (!String.IsNullOrEmpty(header.SelleridentificationID))
                {
                    partyIdentification.ID.schemeID = header.SelleridentificationSchemaID;
                    partyIdentification.ID.Value = header.SelleridentificationID;
                    PartyIdenType.Add(partyIdentification);
                    supplierPartyType.Party.PartyIdentification = PartyIdenType;
                }


                AddressType postalAddress = new AddressType
                {
                    StreetName = header.SellerAddressStreetName,

                    BuildingNumber = header.SellerAddressBudlingNumber,
                    CityName = header.SellerAddressCityName,
                    PostalZone = header.SellerAddressPostalZone,
                    CountrySubentity = header.SellerAddressCountrySubentity,
                    CitySubdivisionName = header.SellerAddressCitySubdivisionName,


                    Country = { IdentificationCode = { Value = header.SellerAddressCountryIdentificationCode } }
                };

                if (!String.IsNullOrEmpty(header.SellerAddressAddtionalStreetName))
                    postalAddress.AdditionalStreetName = header.SellerAddressAddtionalStreetName;

                supplierPartyType.Party.PostalAddress = postalAddress;






                List<PartyTaxSchemeType> PartyTax = new List<PartyTaxSchemeType>();
                PartyTaxSchemeType Partytaxsch = new PartyTaxSchemeType();
                // Seller VAT number and scheme; AssignDataPos fills them from taxcode and "VAT".
                Partytaxsch.CompanyID.Value = header.SelleridentificationCompanyID;
                Partytaxsch.TaxScheme.ID.Value = header.SelleridentificationTaxScheme;
                PartyTax.Add(Partytaxsch);
                supplierPartyType.Party.PartyTaxScheme = PartyTax;




                List<PartyLegalEntityType> PartyLeglEntity = new List<PartyLegalEntityType>();
                PartyLegalEntityType party = new PartyLegalEntityType();
                party.RegistrationName = header.SelleridentificationRegistrationName;
                PartyLeglEntity.Add(party);
                supplierPartyType.Party.PartyLegalEntity = PartyLeglEntity;

                return Tuple.Create(supplierPartyType, "0");
            }
            catch (Exception ex)
            {

                return Tuple.Create(new SupplierPartyType(), "-999# GetAccountingSupplierParty " + ex.Message);
            }
        }

        /// <summary>
        /// Returns three document references in the order ICV, PIH, QR. ICV carries the counter in
        /// its UUID field; PIH and QR carry bytes decoded from Base64 with mime code text/plain.
        /// </summary>
        private Tuple<List<DocumentReferenceType>, string> GetAdditionalDocumentReference(Ubl_Hd header)
        {
            try
            {
                List<DocumentReferenceType> lstDoc = new List<DocumentReferenceType>();

                DocumentReferenceType pih = new DocumentReferenceType();
                DocumentReferenceType qr = new DocumentReferenceType();

                DocumentReferenceType icv = new DocumentReferenceType();
                icv.ID = "ICV";
                icv.UUID = header.InvoiceCounterValue;

                lstDoc.Add(icv);


                pih.ID = "PIH";
                pih.Attachment.EmbeddedDocumentBinaryObject.mimeCode = "text/plain";
                // previousInvoiceHash must be valid Base64; null or malformed text throws, the
                // result becomes "-999# GetAdditionalDocumentReference", and the invoice build
                // stops.
                pih.Attachment.EmbeddedDocumentBinaryObject.Value = Convert.FromBase64String(header.previousInvoiceHash);

                lstDoc.Add(pih);

                qr.ID = "QR";
                qr.Attachment.EmbeddedDocumentBinaryObject.mimeCode = "text/plain";
                // The QR attachment is decoded from a fixed literal rather than from header data.
                qr.Attachment.EmbeddedDocumentBinaryObject.Value = Convert.FromBase64String("QRRR");
                lstDoc.Add(qr);

                return Tuple.Create(lstDoc, "0");
            }
            catch (Exception ex)
            {

                return Tuple.Create(new List<DocumentReferenceType>(), "-999# GetAdditionalDocumentReference " + ex.Message);

            }
        }


        /// <summary>
        /// Maps an amount to the indicator convention used here: positive gives false (allowance
        /// present), zero or negative gives true, so 5 gives false and 0 gives true.
        /// </summary>
        private static bool GetChargeIndicator(decimal discountAmount)
        {
            if (discountAmount > 0) return false;
            else return true;
        }

        /// <summary>
        /// Only category "S" keeps its percent: ("S", 15) gives 15 and ("Z", 15) gives 0. A null ID
        /// throws.
        /// </summary>
        private static decimal GetTaxCategoryPercent(string TaxCategoryID, decimal TaxCategoryPercent)
        {
            if (TaxCategoryID.Equals("S")) return TaxCategoryPercent;
            else return 0;

        }

        /// <summary>
        /// Discount as a percentage of the line amount, rounded by the helper: 10 on 200 gives 5. A
        /// zero line amount raises DivideByZeroException.
        /// </summary>
        private static decimal GetDiscountPercent(decimal DiscountAmount, decimal LineExtenstionAmount)
        {
            ElectronicHelper helper = new ElectronicHelper();
            return helper.GetRoundNumber(DiscountAmount / LineExtenstionAmount * 100);
        }


        /// <summary>
        /// Maps a POS header and its details into a Ubl_Hd. Each detail becomes a Ubl_Dt with
        /// VAT-exclusive price, allowance, line amount and tax, and the header totals are then
        /// derived from those lines and from GetHeaderTax. Currency SAR, scheme VAT and country SA
        /// are fixed. Returns (header, "0", "") with no error handling of its own, so exceptions
        /// reach the caller.
        /// </summary>
        public static Tuple<Ubl_Hd, string, string> AssignDataPos(Pos_hd posHd)
        {
            ElectronicHelper helper = new ElectronicHelper();
            Ubl_Hd ublHd = new Ubl_Hd();
            string DocumentCurrencycode = "SAR";
            string TaxSchemaID = "VAT";
            string CountryIdentificationCode = "SA";


            List<Ubl_Dt> lstdt = new List<Ubl_Dt>();
            List<Ubl_Tax> TaxCategories = new List<Ubl_Tax>();




            for (int i = 0; i < posHd.pos_details.Count; i++)
            {
                Ubl_Dt dt = new Ubl_Dt();
                dt.ID = posHd.pos_details[i].srlno.ToString();
                dt.Name = posHd.pos_details[i].name;
                dt.BaseQuantity = 1;
                // BaseQuantity is 1, so the quantity is qty rounded to four decimals: 2.00005
                // becomes 2.0001.
                dt.InvoicedQuantity = GetRoundNumber_4Digit(posHd.pos_details[i].qty * dt.BaseQuantity);

                // The helper converts the price to VAT-exclusive based on the item's tax type and
                // the header's price VAT type.
                decimal price = helper.GetItemPriceWithoutVAT(posHd.pos_details[i].price, posHd.pos_details[i].taxtype, posHd.PriceVatType);

                // The allowance adds the helper's discount on price times quantity at dscprsnt to
                // the offer amount converted to VAT-exclusive; their sum becomes the line's price
                // allowance.
                decimal allowance = helper.GetDiscountAmount((price * dt.InvoicedQuantity), posHd.pos_details[i].dscprsnt, posHd.No_round_nm, false);
                decimal allowanceFOC = helper.GetItemPriceWithoutVAT(posHd.pos_details[i].offer_amt, posHd.pos_details[i].taxtype, posHd.PriceVatType);
                dt.PriceAllowanceChargeAmount = allowance + allowanceFOC;
                dt.PriceAllowanceChargeAmountCurrencyID = DocumentCurrencycode;


                // The indicator is false (allowance present) when either the discount percent or
                // the offer amount is positive, and true otherwise.
                dt.DiscountChargeIndicator = posHd.pos_details[i].dscprsnt > 0 ? false : posHd.pos_details[i].offer_amt > 0 ? false : true;


                dt.PriceAmount = price;
                dt.PriceAmountSchemeID = DocumentCurrencycode;

                // The line amount comes from price, quantity and allowance through the helper and
                // is then rounded.
                dt.LineExtensionAmount = helper.GetRoundNumber(helper.GetLineExtensionAmount(dt.PriceAmount, dt.InvoicedQuantity, dt.PriceAllowanceChargeAmount));
                dt.LineExtensionAmountCurrencyID = DocumentCurrencycode;

                dt.TaxCategoryID = helper.GetTaxCategoryID(posHd.pos_details[i].taxtype);
                // Only category "S" takes the header VAT percent; every other category gets 0.
                dt.TaxCategoryPercent = dt.TaxCategoryID.Equals("S") ? helper.GetRoundNumber(posHd.vat_percent) : 0;

                dt.ClassifiedTaxCategoryID = dt.TaxCategoryID;
                dt.ClassifiedTaxCategoryPercent = dt.TaxCategoryPercent;

                // The taxable amount is computed from the line amount and the header invoice
                // discount percent invdspc.
                dt.TaxSubtotalTaxableAmount = helper.GetTaxSubtotalTaxableAmount(dt.LineExtensionAmount, posHd.invdspc);
                dt.TaxSubtotalTaxableAmountCurrencyID = DocumentCurrencycode;


                decimal taxAmount = helper.GetTotalTaxAmount(dt.LineExtensionAmount, dt.TaxCategoryID, dt.TaxCategoryPercent);
                dt.TaxTotalTaxAmount = helper.GetRoundNumber(taxAmount);
                dt.TaxTotalTaxAmountCurrencyID = DocumentCurrencycode;


                // RoundingAmount holds the line total including tax: a line of 100 with tax 15
                // gives 115.
                dt.TaxTotalRoundingAmount = helper.GetRoundNumber(dt.TaxTotalTaxAmount + dt.LineExtensionAmount);
                dt.TaxTotalRoundingAmountCurrencyID = DocumentCurrencycode;


                dt.TaxCategoryTaxScheme = TaxSchemaID;
                dt.ClassifiedTaxCategoryTaxSchemeID = TaxSchemaID;
                dt.TaxExemptionReason = posHd.pos_details[i].ex_res;
                dt.TaxExemptionReasonCode = posHd.pos_details[i].ex_code;

                lstdt.Add(dt);
            }



            ublHd.ubl_Dts = lstdt;

            // The profile is fixed to "reporting:1.0" and the invoice ID is the POS reference
            // number.
            ublHd.ProfileID = "reporting:1.0";

            ublHd.ID = posHd.reff.ToString();


            ublHd.UUID = posHd.pos_ei.uuid;

            // Issue date and time are formatted from tdatetime with the patterns yyyy-MM-dd and
            // HH:mm:ss.
            ublHd.IssueDate = posHd.tdatetime.ToString("yyyy-MM-dd");
            ublHd.IssueTime = posHd.tdatetime.ToString("HH:mm:ss");


            ublHd.InvoiceTypeCode = posHd.pos_ei.InvoiceTypeCode;
            ublHd.InvoiceTypeCodeName = posHd.pos_ei.InvoiceTransactionCode;


            ublHd.Note = posHd.Note;
            ublHd.previousInvoiceHash = posHd.pos_ei.previousInvoiceHash;

            ublHd.DocumentCurrencyCode = DocumentCurrencycode;
            ublHd.TaxCurrencyCode = DocumentCurrencycode;

            // salinvno becomes the billing reference that is used for 381/383 documents.
            ublHd.InvoiceDocumentReference = posHd.salinvno.ToString();
            ublHd.InvoiceCounterValue = posHd.pos_ei.InvoiceCounterValue;

            ublHd.ContractDocumentReferenceID = posHd.pos_ei.ContractDocRef;
            // Seller address, tax number and registration name come from fields set on posHd
            // before this call.
            ublHd.SellerAddressStreetName = posHd.street_name;
            ublHd.SellerAddressBudlingNumber = posHd.bldg_no;
            ublHd.SellerAddressCityName = posHd.city_text;
            ublHd.SellerAddressPostalZone = posHd.postal_code;
            ublHd.SellerAddressCitySubdivisionName = posHd.district;
            ublHd.SellerAddressCountryIdentificationCode = CountryIdentificationCode;

            ublHd.SelleridentificationCompanyID = posHd.taxcode;
            ublHd.SelleridentificationTaxScheme = TaxSchemaID;
            ublHd.SelleridentificationRegistrationName = posHd.calname;

            // Both delivery dates use invdate's default ToString text, which the invoice assembler
            // later converts to DateType.
            ublHd.ActualDeliveryDate = posHd.invdate.ToString();
            ublHd.LatestDeliveryDate = posHd.invdate.ToString();
            ublHd.PaymentMeansCode = posHd.pos_ei.PaymentType;
            ublHd.InstructionNote = posHd.pos_ei.DebitCreditReason;


            // The header discount is CouponTotalAmount plus the invoice-level percent invdspc
            // applied to the sum of line amounts, rounded.
            ublHd.DiscountAmount = ublHd.CouponTotalAmount + helper.GetRoundNumber(helper.GetDiscountAmount(ublHd.ubl_Dts.Sum(item => item.LineExtensionAmount), posHd.invdspc, posHd.No_round_nm, false));
            // False when the header discount value invdsvl is positive, which is what makes the
            // invoice assembler emit allowances.
            ublHd.DiscountChargeIndicator = posHd.invdsvl > 0 ? false : true;
            ublHd.DiscountAmountCurrencyID = DocumentCurrencycode;
            // The discount category is fixed to "S", so its percent is the rounded VAT percent,
            // rounded again to four digits.
            ublHd.DiscountTaxCategoryID = "S";
            ublHd.DiscountTaxCategoryPercent = GetRoundNumber_4Digit(ublHd.DiscountTaxCategoryID.Equals("S") ? helper.GetRoundNumber(posHd.vat_percent) : decimal.Zero);
            ublHd.DiscountTaxSchemeID = TaxSchemaID;



            // AllowanceTotalAmount equals the computed discount and is subtracted below to reach
            // the tax-exclusive amount.
            ublHd.AllowanceTotalAmount = ublHd.DiscountAmount;
            ublHd.AllowanceTotalAmountCurrencyID = DocumentCurrencycode;




            // GetHeaderTax receives the header only after its lines and discount fields are
            // filled; calling it earlier would hand it a header without them.
            TaxCategories = helper.GetHeaderTax(ublHd, decimal.Zero, decimal.Zero, decimal.Zero);
            ublHd.ubl_Taxes = TaxCategories;





            ublHd.LineExtensionAmount = helper.GetRoundNumber(ublHd.ubl_Dts.Sum(item => item.LineExtensionAmount));
            ublHd.LineExtensionAmountCurrencyID = DocumentCurrencycode;


            ublHd.TaxExclusiveAmount = helper.GetRoundNumber(ublHd.LineExtensionAmount - ublHd.AllowanceTotalAmount);
            ublHd.TaxExclusiveAmountCurrencyID = DocumentCurrencycode;




            ublHd.TaxTotalTaxAmount = helper.GetRoundNumber(ublHd.ubl_Taxes.Sum(y => y.TaxTotalTaxAmount));
            ublHd.TaxTotalTaxAmountCurrencyID = DocumentCurrencycode;



            ublHd.TaxInclusiveAmount = helper.GetRoundNumber(ublHd.TaxExclusiveAmount + ublHd.TaxTotalTaxAmount);
            ublHd.TaxInclusiveAmountCurrencyID = DocumentCurrencycode;


            // Prepaid is fixed at 0, so GetLegalMonetaryTotal leaves PrepaidAmount out for this
            // header.
            ublHd.PrepaidAmount = 0;
            ublHd.PrepaidAmountCurrencyID = DocumentCurrencycode;


            ublHd.PayableAmount = helper.GetRoundNumber(ublHd.TaxInclusiveAmount - ublHd.PrepaidAmount);
            ublHd.PayableAmountCurrencyID = DocumentCurrencycode;



            string IssueDate = ublHd.IssueDate.Replace("-", "");
            string issueTime = ublHd.IssueTime.Replace(":", "");

            // The third tuple item is returned as an empty string.
            string SingedQRCodeData = "";
            return Tuple.Create(ublHd, "0", SingedQRCodeData);
        }


        /// <summary>
        /// Rounds to four decimals with midpoints away from zero: 1.23455 gives 1.2346 and -1.23455
        /// gives -1.2346.
        /// </summary>
        private static decimal GetRoundNumber_4Digit(decimal number)
        {
            return Math.Round(number, 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A single static Qrdata instance shared by all UBLGenerator objects.
        /// </summary>
        private static RalleNo.UBLModel.Qrdata QR = new RalleNo.UBLModel.Qrdata();




    }
}
