// Stand-in for the UblSharp library's UBL 2.1 Invoice document (root Invoice in the Invoice-2 namespace), written
// from RalleNo's UBLGenerator calls: only the members it uses, in the UBL 2.1 schema's element order.
using System.Collections.Generic;
using System.Xml.Serialization;
using UblSharp.UnqualifiedDataTypes;
using UblSharp.CommonAggregateComponents;

namespace UblSharp
{
    [XmlRoot("Invoice", Namespace = Ns.Inv)]
    public class InvoiceType
    {
        private IdentifierType ublversionid;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IdentifierType UBLVersionID { get => Make.Get(ref ublversionid); set => ublversionid = value; }
        public bool ShouldSerializeUBLVersionID() => ublversionid != null;

        private IdentifierType profileID;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public IdentifierType ProfileID { get => Make.Get(ref profileID); set => profileID = value; }
        public bool ShouldSerializeProfileID() => profileID != null;

        private IdentifierType id;
        [XmlElement(Namespace = Ns.Cbc, Order = 2)]
        public IdentifierType ID { get => Make.Get(ref id); set => id = value; }
        public bool ShouldSerializeID() => id != null;

        private IdentifierType uuid;
        [XmlElement(Namespace = Ns.Cbc, Order = 3)]
        public IdentifierType UUID { get => Make.Get(ref uuid); set => uuid = value; }
        public bool ShouldSerializeUUID() => uuid != null;

        private DateType issueDate;
        [XmlElement(Namespace = Ns.Cbc, Order = 4)]
        public DateType IssueDate { get => Make.Get(ref issueDate); set => issueDate = value; }
        public bool ShouldSerializeIssueDate() => issueDate != null;

        private TimeType issueTime;
        [XmlElement(Namespace = Ns.Cbc, Order = 5)]
        public TimeType IssueTime { get => Make.Get(ref issueTime); set => issueTime = value; }
        public bool ShouldSerializeIssueTime() => issueTime != null;

        private CodeType invoiceTypeCode;
        [XmlElement(Namespace = Ns.Cbc, Order = 6)]
        public CodeType InvoiceTypeCode { get => Make.Get(ref invoiceTypeCode); set => invoiceTypeCode = value; }
        public bool ShouldSerializeInvoiceTypeCode() => invoiceTypeCode != null;

        [XmlElement(Namespace = Ns.Cbc, Order = 7)]
        public List<TextType> Note { get; set; } = new List<TextType>();

        private CodeType documentCurrencyCode;
        [XmlElement(Namespace = Ns.Cbc, Order = 8)]
        public CodeType DocumentCurrencyCode { get => Make.Get(ref documentCurrencyCode); set => documentCurrencyCode = value; }
        public bool ShouldSerializeDocumentCurrencyCode() => documentCurrencyCode != null;

        private CodeType taxCurrencyCode;
        [XmlElement(Namespace = Ns.Cbc, Order = 9)]
        public CodeType TaxCurrencyCode { get => Make.Get(ref taxCurrencyCode); set => taxCurrencyCode = value; }
        public bool ShouldSerializeTaxCurrencyCode() => taxCurrencyCode != null;

        [XmlElement(Namespace = Ns.Cac, Order = 10)]
        public List<BillingReferenceType> BillingReference { get; set; } = new List<BillingReferenceType>();

        [XmlElement(Namespace = Ns.Cac, Order = 11)]
        public List<DocumentReferenceType> AdditionalDocumentReference { get; set; } = new List<DocumentReferenceType>();

        [XmlElement(Namespace = Ns.Cac, Order = 12)]
        public List<SignatureType> Signature { get; set; } = new List<SignatureType>();

        private SupplierPartyType accountingSupplierParty;
        [XmlElement(Namespace = Ns.Cac, Order = 13)]
        public SupplierPartyType AccountingSupplierParty { get => Make.Get(ref accountingSupplierParty); set => accountingSupplierParty = value; }
        public bool ShouldSerializeAccountingSupplierParty() => accountingSupplierParty != null;

        private CustomerPartyType accountingCustomerParty;
        [XmlElement(Namespace = Ns.Cac, Order = 14)]
        public CustomerPartyType AccountingCustomerParty { get => Make.Get(ref accountingCustomerParty); set => accountingCustomerParty = value; }
        public bool ShouldSerializeAccountingCustomerParty() => accountingCustomerParty != null;

        [XmlElement(Namespace = Ns.Cac, Order = 15)]
        public List<DeliveryType> Delivery { get; set; } = new List<DeliveryType>();

        private DeliveryTermsType deliveryTerms;
        [XmlElement(Namespace = Ns.Cac, Order = 16)]
        public DeliveryTermsType DeliveryTerms { get => Make.Get(ref deliveryTerms); set => deliveryTerms = value; }
        public bool ShouldSerializeDeliveryTerms() => deliveryTerms != null;

        [XmlElement(Namespace = Ns.Cac, Order = 17)]
        public List<PaymentMeansType> PaymentMeans { get; set; } = new List<PaymentMeansType>();

        [XmlElement(Namespace = Ns.Cac, Order = 18)]
        public List<AllowanceChargeType> AllowanceCharge { get; set; } = new List<AllowanceChargeType>();

        [XmlElement(Namespace = Ns.Cac, Order = 19)]
        public List<TaxTotalType> TaxTotal { get; set; } = new List<TaxTotalType>();

        private MonetaryTotalType legalMonetaryTotal;
        [XmlElement(Namespace = Ns.Cac, Order = 20)]
        public MonetaryTotalType LegalMonetaryTotal { get => Make.Get(ref legalMonetaryTotal); set => legalMonetaryTotal = value; }
        public bool ShouldSerializeLegalMonetaryTotal() => legalMonetaryTotal != null;

        [XmlElement(Namespace = Ns.Cac, Order = 21)]
        public List<InvoiceLineType> InvoiceLine { get; set; } = new List<InvoiceLineType>();
    }
}
