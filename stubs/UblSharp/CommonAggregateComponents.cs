// Stand-in for the UblSharp library's UBL 2.1 aggregate components (cac), written from RalleNo's UBLGenerator calls:
// only the members it uses, in the UBL 2.1 schema's element order; a member is created on first read and one never
// touched writes nothing.
using System.Collections.Generic;
using System.Xml.Serialization;
using UblSharp.UnqualifiedDataTypes;

namespace UblSharp.CommonAggregateComponents
{
    public class AddressType
    {
        private NameType streetName;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public NameType StreetName { get => Make.Get(ref streetName); set => streetName = value; }
        public bool ShouldSerializeStreetName() => streetName != null;

        private NameType additionalStreetName;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public NameType AdditionalStreetName { get => Make.Get(ref additionalStreetName); set => additionalStreetName = value; }
        public bool ShouldSerializeAdditionalStreetName() => additionalStreetName != null;

        private TextType buildingNumber;
        [XmlElement(Namespace = Ns.Cbc, Order = 2)]
        public TextType BuildingNumber { get => Make.Get(ref buildingNumber); set => buildingNumber = value; }
        public bool ShouldSerializeBuildingNumber() => buildingNumber != null;

        private NameType citySubdivisionName;
        [XmlElement(Namespace = Ns.Cbc, Order = 3)]
        public NameType CitySubdivisionName { get => Make.Get(ref citySubdivisionName); set => citySubdivisionName = value; }
        public bool ShouldSerializeCitySubdivisionName() => citySubdivisionName != null;

        private NameType cityName;
        [XmlElement(Namespace = Ns.Cbc, Order = 4)]
        public NameType CityName { get => Make.Get(ref cityName); set => cityName = value; }
        public bool ShouldSerializeCityName() => cityName != null;

        private TextType postalZone;
        [XmlElement(Namespace = Ns.Cbc, Order = 5)]
        public TextType PostalZone { get => Make.Get(ref postalZone); set => postalZone = value; }
        public bool ShouldSerializePostalZone() => postalZone != null;

        private TextType countrySubentity;
        [XmlElement(Namespace = Ns.Cbc, Order = 6)]
        public TextType CountrySubentity { get => Make.Get(ref countrySubentity); set => countrySubentity = value; }
        public bool ShouldSerializeCountrySubentity() => countrySubentity != null;

        private CountryType country;
        [XmlElement(Namespace = Ns.Cac, Order = 7)]
        public CountryType Country { get => Make.Get(ref country); set => country = value; }
        public bool ShouldSerializeCountry() => country != null;
    }

    public class AllowanceChargeType
    {
        private IndicatorType chargeIndicator;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IndicatorType ChargeIndicator { get => Make.Get(ref chargeIndicator); set => chargeIndicator = value; }
        public bool ShouldSerializeChargeIndicator() => chargeIndicator != null;

        private CodeType allowanceChargeReasonCode;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public CodeType AllowanceChargeReasonCode { get => Make.Get(ref allowanceChargeReasonCode); set => allowanceChargeReasonCode = value; }
        public bool ShouldSerializeAllowanceChargeReasonCode() => allowanceChargeReasonCode != null;

        [XmlElement(Namespace = Ns.Cbc, Order = 2)]
        public List<TextType> AllowanceChargeReason { get; set; } = new List<TextType>();

        private AmountType amount;
        [XmlElement(Namespace = Ns.Cbc, Order = 3)]
        public AmountType Amount { get => Make.Get(ref amount); set => amount = value; }
        public bool ShouldSerializeAmount() => amount != null;

        [XmlElement(Namespace = Ns.Cac, Order = 4)]
        public List<TaxCategoryType> TaxCategory { get; set; } = new List<TaxCategoryType>();
    }

    public class AttachmentType
    {
        private BinaryObjectType embeddedDocumentBinaryObject;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public BinaryObjectType EmbeddedDocumentBinaryObject { get => Make.Get(ref embeddedDocumentBinaryObject); set => embeddedDocumentBinaryObject = value; }
        public bool ShouldSerializeEmbeddedDocumentBinaryObject() => embeddedDocumentBinaryObject != null;
    }

    public class BillingReferenceType
    {
        private DocumentReferenceType invoiceDocumentReference;
        [XmlElement(Namespace = Ns.Cac, Order = 0)]
        public DocumentReferenceType InvoiceDocumentReference { get => Make.Get(ref invoiceDocumentReference); set => invoiceDocumentReference = value; }
        public bool ShouldSerializeInvoiceDocumentReference() => invoiceDocumentReference != null;
    }

    public class CountryType
    {
        private CodeType identificationCode;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public CodeType IdentificationCode { get => Make.Get(ref identificationCode); set => identificationCode = value; }
        public bool ShouldSerializeIdentificationCode() => identificationCode != null;
    }

    public class CustomerPartyType
    {
        private PartyType party;
        [XmlElement(Namespace = Ns.Cac, Order = 0)]
        public PartyType Party { get => Make.Get(ref party); set => party = value; }
        public bool ShouldSerializeParty() => party != null;
    }

    public class DeliveryTermsType
    {
        private AmountType amount;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public AmountType Amount { get => Make.Get(ref amount); set => amount = value; }
        public bool ShouldSerializeAmount() => amount != null;
    }

    public class DeliveryType
    {
        private DateType actualDeliveryDate;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public DateType ActualDeliveryDate { get => Make.Get(ref actualDeliveryDate); set => actualDeliveryDate = value; }
        public bool ShouldSerializeActualDeliveryDate() => actualDeliveryDate != null;
    }

    public class DocumentReferenceType
    {
        private IdentifierType id;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IdentifierType ID { get => Make.Get(ref id); set => id = value; }
        public bool ShouldSerializeID() => id != null;

        private IdentifierType uuid;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public IdentifierType UUID { get => Make.Get(ref uuid); set => uuid = value; }
        public bool ShouldSerializeUUID() => uuid != null;

        private AttachmentType attachment;
        [XmlElement(Namespace = Ns.Cac, Order = 2)]
        public AttachmentType Attachment { get => Make.Get(ref attachment); set => attachment = value; }
        public bool ShouldSerializeAttachment() => attachment != null;
    }

    public class InvoiceLineType
    {
        private IdentifierType id;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IdentifierType ID { get => Make.Get(ref id); set => id = value; }
        public bool ShouldSerializeID() => id != null;

        private QuantityType invoicedQuantity;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public QuantityType InvoicedQuantity { get => Make.Get(ref invoicedQuantity); set => invoicedQuantity = value; }
        public bool ShouldSerializeInvoicedQuantity() => invoicedQuantity != null;

        private AmountType lineExtensionAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 2)]
        public AmountType LineExtensionAmount { get => Make.Get(ref lineExtensionAmount); set => lineExtensionAmount = value; }
        public bool ShouldSerializeLineExtensionAmount() => lineExtensionAmount != null;

        private IndicatorType freeOfChargeIndicator;
        [XmlElement(Namespace = Ns.Cbc, Order = 3)]
        public IndicatorType FreeOfChargeIndicator { get => Make.Get(ref freeOfChargeIndicator); set => freeOfChargeIndicator = value; }
        public bool ShouldSerializeFreeOfChargeIndicator() => freeOfChargeIndicator != null;

        [XmlElement(Namespace = Ns.Cac, Order = 4)]
        public List<TaxTotalType> TaxTotal { get; set; } = new List<TaxTotalType>();

        private ItemType item;
        [XmlElement(Namespace = Ns.Cac, Order = 5)]
        public ItemType Item { get => Make.Get(ref item); set => item = value; }
        public bool ShouldSerializeItem() => item != null;

        private PriceType price;
        [XmlElement(Namespace = Ns.Cac, Order = 6)]
        public PriceType Price { get => Make.Get(ref price); set => price = value; }
        public bool ShouldSerializePrice() => price != null;
    }

    public class ItemIdentificationType
    {
        private IdentifierType id;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IdentifierType ID { get => Make.Get(ref id); set => id = value; }
        public bool ShouldSerializeID() => id != null;
    }

    public class ItemType
    {
        private NameType name;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public NameType Name { get => Make.Get(ref name); set => name = value; }
        public bool ShouldSerializeName() => name != null;

        private ItemIdentificationType sellersItemIdentification;
        [XmlElement(Namespace = Ns.Cac, Order = 1)]
        public ItemIdentificationType SellersItemIdentification { get => Make.Get(ref sellersItemIdentification); set => sellersItemIdentification = value; }
        public bool ShouldSerializeSellersItemIdentification() => sellersItemIdentification != null;

        [XmlElement(Namespace = Ns.Cac, Order = 2)]
        public List<TaxCategoryType> ClassifiedTaxCategory { get; set; } = new List<TaxCategoryType>();
    }

    public class MonetaryTotalType
    {
        private AmountType lineExtensionAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public AmountType LineExtensionAmount { get => Make.Get(ref lineExtensionAmount); set => lineExtensionAmount = value; }
        public bool ShouldSerializeLineExtensionAmount() => lineExtensionAmount != null;

        private AmountType taxExclusiveAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public AmountType TaxExclusiveAmount { get => Make.Get(ref taxExclusiveAmount); set => taxExclusiveAmount = value; }
        public bool ShouldSerializeTaxExclusiveAmount() => taxExclusiveAmount != null;

        private AmountType taxInclusiveAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 2)]
        public AmountType TaxInclusiveAmount { get => Make.Get(ref taxInclusiveAmount); set => taxInclusiveAmount = value; }
        public bool ShouldSerializeTaxInclusiveAmount() => taxInclusiveAmount != null;

        private AmountType allowanceTotalAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 3)]
        public AmountType AllowanceTotalAmount { get => Make.Get(ref allowanceTotalAmount); set => allowanceTotalAmount = value; }
        public bool ShouldSerializeAllowanceTotalAmount() => allowanceTotalAmount != null;

        private AmountType chargeTotalAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 4)]
        public AmountType ChargeTotalAmount { get => Make.Get(ref chargeTotalAmount); set => chargeTotalAmount = value; }
        public bool ShouldSerializeChargeTotalAmount() => chargeTotalAmount != null;

        private AmountType prepaidAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 5)]
        public AmountType PrepaidAmount { get => Make.Get(ref prepaidAmount); set => prepaidAmount = value; }
        public bool ShouldSerializePrepaidAmount() => prepaidAmount != null;

        private AmountType payableAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 6)]
        public AmountType PayableAmount { get => Make.Get(ref payableAmount); set => payableAmount = value; }
        public bool ShouldSerializePayableAmount() => payableAmount != null;
    }

    public class PartyIdentificationType
    {
        private IdentifierType id;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IdentifierType ID { get => Make.Get(ref id); set => id = value; }
        public bool ShouldSerializeID() => id != null;
    }

    public class PartyLegalEntityType
    {
        private NameType registrationName;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public NameType RegistrationName { get => Make.Get(ref registrationName); set => registrationName = value; }
        public bool ShouldSerializeRegistrationName() => registrationName != null;
    }

    public class PartyTaxSchemeType
    {
        private IdentifierType companyID;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IdentifierType CompanyID { get => Make.Get(ref companyID); set => companyID = value; }
        public bool ShouldSerializeCompanyID() => companyID != null;

        private TaxSchemeType taxScheme;
        [XmlElement(Namespace = Ns.Cac, Order = 1)]
        public TaxSchemeType TaxScheme { get => Make.Get(ref taxScheme); set => taxScheme = value; }
        public bool ShouldSerializeTaxScheme() => taxScheme != null;
    }

    public class PartyType
    {
        [XmlElement(Namespace = Ns.Cac, Order = 0)]
        public List<PartyIdentificationType> PartyIdentification { get; set; } = new List<PartyIdentificationType>();

        private AddressType postalAddress;
        [XmlElement(Namespace = Ns.Cac, Order = 1)]
        public AddressType PostalAddress { get => Make.Get(ref postalAddress); set => postalAddress = value; }
        public bool ShouldSerializePostalAddress() => postalAddress != null;

        [XmlElement(Namespace = Ns.Cac, Order = 2)]
        public List<PartyTaxSchemeType> PartyTaxScheme { get; set; } = new List<PartyTaxSchemeType>();

        [XmlElement(Namespace = Ns.Cac, Order = 3)]
        public List<PartyLegalEntityType> PartyLegalEntity { get; set; } = new List<PartyLegalEntityType>();
    }

    public class PaymentMeansType
    {
        private CodeType paymentMeansCode;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public CodeType PaymentMeansCode { get => Make.Get(ref paymentMeansCode); set => paymentMeansCode = value; }
        public bool ShouldSerializePaymentMeansCode() => paymentMeansCode != null;

        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public List<TextType> InstructionNote { get; set; } = new List<TextType>();
    }

    public class PriceType
    {
        private AmountType priceAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public AmountType PriceAmount { get => Make.Get(ref priceAmount); set => priceAmount = value; }
        public bool ShouldSerializePriceAmount() => priceAmount != null;

        [XmlElement(Namespace = Ns.Cac, Order = 1)]
        public List<AllowanceChargeType> AllowanceCharge { get; set; } = new List<AllowanceChargeType>();
    }

    public class SignatureType
    {
        private IdentifierType id;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IdentifierType ID { get => Make.Get(ref id); set => id = value; }
        public bool ShouldSerializeID() => id != null;

        private TextType signatureMethod;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public TextType SignatureMethod { get => Make.Get(ref signatureMethod); set => signatureMethod = value; }
        public bool ShouldSerializeSignatureMethod() => signatureMethod != null;
    }

    public class SupplierPartyType
    {
        private PartyType party;
        [XmlElement(Namespace = Ns.Cac, Order = 0)]
        public PartyType Party { get => Make.Get(ref party); set => party = value; }
        public bool ShouldSerializeParty() => party != null;
    }

    public class TaxCategoryType
    {
        private IdentifierType id;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IdentifierType ID { get => Make.Get(ref id); set => id = value; }
        public bool ShouldSerializeID() => id != null;

        private PercentType percent;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public PercentType Percent { get => Make.Get(ref percent); set => percent = value; }
        public bool ShouldSerializePercent() => percent != null;

        private CodeType taxExemptionReasonCode;
        [XmlElement(Namespace = Ns.Cbc, Order = 2)]
        public CodeType TaxExemptionReasonCode { get => Make.Get(ref taxExemptionReasonCode); set => taxExemptionReasonCode = value; }
        public bool ShouldSerializeTaxExemptionReasonCode() => taxExemptionReasonCode != null;

        [XmlElement(Namespace = Ns.Cbc, Order = 3)]
        public List<TextType> TaxExemptionReason { get; set; } = new List<TextType>();

        private TaxSchemeType taxScheme;
        [XmlElement(Namespace = Ns.Cac, Order = 4)]
        public TaxSchemeType TaxScheme { get => Make.Get(ref taxScheme); set => taxScheme = value; }
        public bool ShouldSerializeTaxScheme() => taxScheme != null;
    }

    public class TaxSchemeType
    {
        private IdentifierType id;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public IdentifierType ID { get => Make.Get(ref id); set => id = value; }
        public bool ShouldSerializeID() => id != null;
    }

    public class TaxSubtotalType
    {
        private AmountType taxableAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public AmountType TaxableAmount { get => Make.Get(ref taxableAmount); set => taxableAmount = value; }
        public bool ShouldSerializeTaxableAmount() => taxableAmount != null;

        private AmountType taxAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public AmountType TaxAmount { get => Make.Get(ref taxAmount); set => taxAmount = value; }
        public bool ShouldSerializeTaxAmount() => taxAmount != null;

        private TaxCategoryType taxCategory;
        [XmlElement(Namespace = Ns.Cac, Order = 2)]
        public TaxCategoryType TaxCategory { get => Make.Get(ref taxCategory); set => taxCategory = value; }
        public bool ShouldSerializeTaxCategory() => taxCategory != null;
    }

    public class TaxTotalType
    {
        private AmountType taxAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 0)]
        public AmountType TaxAmount { get => Make.Get(ref taxAmount); set => taxAmount = value; }
        public bool ShouldSerializeTaxAmount() => taxAmount != null;

        private AmountType roundingAmount;
        [XmlElement(Namespace = Ns.Cbc, Order = 1)]
        public AmountType RoundingAmount { get => Make.Get(ref roundingAmount); set => roundingAmount = value; }
        public bool ShouldSerializeRoundingAmount() => roundingAmount != null;

        [XmlElement(Namespace = Ns.Cac, Order = 2)]
        public List<TaxSubtotalType> TaxSubtotal { get; set; } = new List<TaxSubtotalType>();
    }
}
