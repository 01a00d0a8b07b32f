/*
 * Holds a UBL invoice as plain classes that do no calculation. Ubl_Hd is the root: it carries
 * header, seller, buyer, payment and document totals, and owns lists of Ubl_Dt lines, Ubl_Tax tax
 * breakdowns and Ubl_Discount document allowances or charges. Amounts are decimal, each with a
 * separate currency-ID string beside it, and nothing in the types ties the two together or checks
 * totals against the lines. Qrdata, Ubl_Data_Saved and XadesSignedProperties are flat string
 * holders with no link to Ubl_Hd. Whatever fills these objects must keep every figure consistent.
 */
using System.Collections.Generic;

namespace RalleNo.UBLModel
{
    /// <summary>
    /// Every field is a string, the amounts and timestamp included, so values must already be
    /// formatted as text; nothing here derives one field from another.
    /// </summary>
    public class Qrdata
    {
        public string sallerName { get; set; }
        public string taxcodeNumber { get; set; }
        public string dateTimeStr { get; set; }
        public string totalAmt { get; set; }
        public string vatAmt { get; set; }
        public string hashedXML { get; set; }
        public string signatureValue { get; set; }
        public string publicKey { get; set; }
        public string r { get; set; }
        public string s { get; set; }
        public string CertificateSignature { get; set; }
    }
    /// <summary>
    /// Three strings with no reference to Ubl_Hd; matching uuid to a header's UUID is left to
    /// whoever fills both objects.
    /// </summary>
    public class Ubl_Data_Saved
    {
        public string xml { get; set; }
        public string taxInvoiceType { get; set; }
        public string uuid { get; set; }
    }
    /// <summary>
    /// One document-level allowance or charge with its own tax category and percent. Under UBL a
    /// true DiscountChargeIndicator marks a charge and false an allowance, and isDelivery is an
    /// extra flag outside that scheme.
    /// </summary>
    public class Ubl_Discount
    {
        public bool DiscountChargeIndicator { get; set; }
        public string DiscountAmountCurrencyID { get; set; }
        public decimal DiscountAmount { get; set; }
        public string DiscountTaxCategoryID { get; set; }
        public decimal DiscountTaxCategoryPercent { get; set; }
        public string DiscountTaxSchemeID { get; set; }
        public bool isDelivery { get; set; }
    }
    /// <summary>
    /// One invoice line with quantity, net amount, line allowance or charge, tax totals, item
    /// identifiers, price and classified tax category. Nothing recomputes LineExtensionAmount from
    /// quantity and price, so the filler must keep them in step.
    /// </summary>
    public class Ubl_Dt
    {
        public string ID { get; set; }
        public decimal InvoicedQuantity { get; set; }
        /// <summary>
        /// Free quantity is kept apart from InvoicedQuantity, and the FreeQ and FreeQuant amounts
        /// below sit beside their regular counterparts; nothing here adds one to the other.
        /// </summary>
        public decimal InvoicedFreeQuantity { get; set; }
        public string InvoicedQuantityUnitCode { get; set; }
        public decimal LineExtensionAmount { get; set; }
        public decimal LineExtensionAmountFreeQ { get; set; }
        public string LineExtensionAmountCurrencyID { get; set; }
        public bool DiscountChargeIndicator { get; set; }
        /// <summary>
        /// A string here, while Ubl_Hd has a decimal of the same name, so copying between the two
        /// needs a conversion.
        /// </summary>
        public string DiscountMultiplierFactorNumeric { get; set; }
        public decimal DiscountAmount { get; set; }
        public string DiscountAmountCurrencyID { get; set; }
        public decimal DiscountBaseAmount { get; set; }
        public string DiscountBaseAmountCurrencyID { get; set; }
        /// <summary>
        /// Tax and rounding amounts are stored as given and none is computed here from
        /// TaxCategoryPercent or the taxable amount, so a mismatch between them is not detected.
        /// </summary>
        public decimal TaxTotalTaxAmount { get; set; }
        public decimal TaxTotalTaxAmountFreeQuant { get; set; }
        public string TaxTotalTaxAmountCurrencyID { get; set; }
        public decimal TaxTotalRoundingAmount { get; set; }
        public decimal TaxTotalRoundingAmountFreeQ { get; set; }
        public string TaxTotalRoundingAmountCurrencyID { get; set; }
        public decimal TaxSubtotalTaxableAmount { get; set; }
        public string TaxSubtotalTaxableAmountCurrencyID { get; set; }
        public decimal TaxSubtotalTaxAmount { get; set; }
        public string TaxSubtotalTaxAmountCurrencyID { get; set; }
        public string TaxCategoryID { get; set; }
        public decimal TaxCategoryPercent { get; set; }
        public string TaxCategoryTaxScheme { get; set; }
        public string Name { get; set; }
        public string BuyersItemIdentificationID { get; set; }
        public string SellersItemIdentificationID { get; set; }
        public string StandardItemIdentificationID { get; set; }
        /// <summary>
        /// In UBL the price applies per BaseQuantity units, so a PriceAmount of 10 with
        /// BaseQuantity 1 means 10 per unit; the two are only stored, never combined here.
        /// </summary>
        public decimal PriceAmount { get; set; }
        public string PriceAmountSchemeID { get; set; }
        public string ClassifiedTaxCategoryID { get; set; }
        public decimal ClassifiedTaxCategoryPercent { get; set; }
        public string ClassifiedTaxCategoryTaxSchemeID { get; set; }
        public decimal BaseQuantity { get; set; }
        public string BaseQuantityUnitCode { get; set; }
        /// <summary>
        /// A second bool flag, separate from DiscountChargeIndicator and grouped with the
        /// price-level allowance amounts below; both default to false.
        /// </summary>
        public bool ChargeIdicator { get; set; }
        public decimal PriceAllowanceChargeAmount { get; set; }
        public decimal PriceAllowanceChargeAmountFreeQuant { get; set; }
        public string PriceAllowanceChargeAmountCurrencyID { get; set; }
        public decimal AllowanceChargeBaseAmount { get; set; }
        public string AllowanceChargeBaseAmountCurrencyID { get; set; }
        /// <summary>
        /// One exemption code and one reason per line, where Ubl_Tax holds lists of each.
        /// </summary>
        public string TaxExemptionReasonCode { get; set; }
        public string TaxExemptionReason { get; set; }
        /// <summary>
        /// Defaults to false, so a line is not marked free of charge unless this is set.
        /// </summary>
        public bool FreeOfChargeIndicator { get; set; }
        public decimal DiscountPrsntDiscountTotal { get; set; }
    }
    /// <summary>
    /// Its string dates, hashes and counter are stored exactly as given, with no format check.
    /// </summary>
    public class Ubl_Hd
    {
        public string ProfileID { get; set; }
        public string ID { get; set; }
        public string UUID { get; set; }
        public string IssueDate { get; set; }
        public string IssueTime { get; set; }
        public string InvoiceTypeCode { get; set; }
        public string InvoiceTypeCodeName { get; set; }
        public string Note { get; set; }
        public string DocumentCurrencyCode { get; set; }
        /// <summary>
        /// Only stored; no hashing or chaining to another invoice happens in this class.
        /// </summary>
        public string previousInvoiceHash { get; set; }
        public string QrValue { get; set; }
        public string TaxCurrencyCode { get; set; }
        public string OrderReferenceID { get; set; }
        public string InvoiceDocumentReference { get; set; }
        public string InvoiceCounterValue { get; set; }
        public string ContractDocumentReferenceID { get; set; }
        public string SelleridentificationID { get; set; }
        public string SelleridentificationSchemaID { get; set; }
        public string SelleridentificationCompanyID { get; set; }
        public string SelleridentificationCompanyTaxScheme { get; set; }
        public string SellerAddressStreetName { get; set; }
        public string SellerAddressAddtionalStreetName { get; set; }
        public string SellerAddressBudlingNumber { get; set; }
        public string SellerAddressPlotIdentification { get; set; }
        public string SellerAddressCityName { get; set; }
        public string SellerAddressPostalZone { get; set; }
        public string SellerAddressCountrySubentity { get; set; }
        public string SellerAddressCitySubdivisionName { get; set; }
        public string SellerAddressCountryIdentificationCode { get; set; }
        public string SelleridentificationTaxScheme { get; set; }
        public string SelleridentificationRegistrationName { get; set; }
        public string BuyeridentificationID { get; set; }
        public string BuyeridentificationSchemeID { get; set; }
        public string BuyerAddressStreetName { get; set; }
        public string BuyerAddressAdditionalStreetName { get; set; }
        public string BuyerAddressBuildingNumber { get; set; }
        public string BuyerAddressPlotIdentification { get; set; }
        public string BuyerAddressCityName { get; set; }
        public string BuyerAddressPostalZone { get; set; }
        public string BuyerAddressCountrySubentity { get; set; }
        public string BuyerAddressCitySubdivisionName { get; set; }
        public string BuyerAddressCountryIdentificationCode { get; set; }
        public string BuyeridentificationCompanyID { get; set; }
        public string BuyeridentificationTaxScheme { get; set; }
        public string BuyeridentificationRegistrationName { get; set; }
        public string ActualDeliveryDate { get; set; }
        public string LatestDeliveryDate { get; set; }
        public string PaymentMeansCode { get; set; }
        public string InstructionNote { get; set; }
        public string PaymentNote { get; set; }
        /// <summary>
        /// A single document discount lives in these fields while ubl_Discounts holds a list of
        /// them; both can be filled and nothing here relates one to the other.
        /// </summary>
        public bool DiscountChargeIndicator { get; set; }
        public decimal DiscountMultiplierFactorNumeric { get; set; }
        public decimal DiscountAmount { get; set; }
        public string DiscountAmountCurrencyID { get; set; }
        /// <summary>
        /// AllowanceTotalAmount and ChargeTotalAmount are not summed from ubl_Discounts or the
        /// lines; they hold whatever value is assigned.
        /// </summary>
        public decimal AllowanceTotalAmount { get; set; }
        public string AllowanceTotalAmountCurrencyID { get; set; }
        public decimal DiscountBaseAmount { get; set; }
        public string DiscountBaseAmountCurrenyID { get; set; }
        public string DiscountTaxCategoryID { get; set; }
        public decimal DiscountTaxCategoryPercent { get; set; }
        public string DiscountTaxSchemeID { get; set; }
        public decimal LineExtensionAmount { get; set; }
        public decimal LineExtensionAmountFreeQ { get; set; }
        public string LineExtensionAmountCurrencyID { get; set; }
        /// <summary>
        /// In UBL, TaxInclusiveAmount is TaxExclusiveAmount plus the tax total, e.g. 100 + 15 =
        /// 115. These properties enforce no such rule, so the filler must set all three
        /// consistently.
        /// </summary>
        public decimal TaxExclusiveAmount { get; set; }
        public string TaxExclusiveAmountCurrencyID { get; set; }
        public decimal TaxTotalTaxAmount { get; set; }
        public string TaxTotalTaxAmountCurrencyID { get; set; }
        public decimal TaxInclusiveAmount { get; set; }
        public string TaxInclusiveAmountCurrencyID { get; set; }
        /// <summary>
        /// In UBL, PayableAmount is TaxInclusiveAmount less PrepaidAmount before rounding, e.g. 115
        /// − 15 = 100; here it is stored, not derived.
        /// </summary>
        public decimal PrepaidAmount { get; set; }
        public string PrepaidAmountCurrencyID { get; set; }
        public decimal PayableAmount { get; set; }
        public string PayableAmountCurrencyID { get; set; }
        public decimal TaxSubtotalTaxableAmount { get; set; }
        public string TaxSubtotalTaxableAmountCurrencyID { get; set; }
        public decimal TaxSubtotalTaxAmount { get; set; }
        public string TaxSubtotalTaxAmountCurrencyID { get; set; }
        public string TaxCategoryID { get; set; }
        public decimal TaxCategoryPercent { get; set; }
        public string TaxExemptionReasonCode { get; set; }
        public string TaxExemptionReason { get; set; }
        public string TaxCategoryTaxScheme { get; set; }
        public decimal TaxExclusiveFreeQauntityPrice { get; set; }
        public decimal ChargeTotalAmount { get; set; }
        public string ChargeTotalAmountCurrencyID { get; set; }
        /// <summary>
        /// These three amounts have no currency-ID companion, unlike the UBL totals above.
        /// </summary>
        public decimal CouponTotalAmount { get; set; }
        public decimal DeliveryAmount { get; set; }
        public decimal DeliveryVAT { get; set; }
        /// <summary>
        /// Lists start empty, so a new header can take entries without a null check; the public
        /// setters still let a caller assign null.
        /// </summary>
        public List<Ubl_Dt> ubl_Dts { get; set; } = new List<Ubl_Dt>();
        public List<Ubl_Tax> ubl_Taxes { get; set; } = new List<Ubl_Tax>();
        public List<Ubl_Discount> ubl_Discounts { get; set; } = new List<Ubl_Discount>();
    }
    /// <summary>
    /// One tax breakdown entry. It has no parameterless constructor, so each instance comes from
    /// one of the two constructors below.
    /// </summary>
    public class Ubl_Tax
    {
        public decimal TaxTotalTaxAmount { get; set; }
        public string TaxTotalTaxAmountCurrencyID { get; set; }
        public decimal TaxSubtotalTaxableAmount { get; set; }
        public string TaxSubtotalTaxableAmountCurrencyID { get; set; }
        public decimal TaxSubtotalTaxAmount { get; set; }
        public string TaxSubtotalTaxAmountCurrencyID { get; set; }
        public string TaxCategoryID { get; set; }
        public decimal TaxCategoryPercent { get; set; }
        /// <summary>
        /// Two separate lists; nothing keeps them the same length or pairs code i with reason i.
        /// </summary>
        public List<string>   TaxExemptionReasonCode { get; set; }
        public List<string> TaxExemptionReason { get; set; }
        public string TaxCategoryTaxScheme { get; set; }
        /// <summary>
        /// Leaves both exemption lists null, so readers must expect null there. Neither constructor
        /// checks its arguments.
        /// </summary>
        public Ubl_Tax(decimal taxTotalTaxAmount, string taxTotalTaxAmountCurrencyID, decimal taxSubtotalTaxableAmount, string taxSubtotalTaxableAmountCurrencyID, decimal taxSubtotalTaxAmount, string taxSubtotalTaxAmountCurrencyID, string taxCategoryID, decimal taxCategoryPercent,   string taxCategoryTaxScheme)
        {
            TaxTotalTaxAmount = taxTotalTaxAmount;
            TaxTotalTaxAmountCurrencyID = taxTotalTaxAmountCurrencyID;
            TaxSubtotalTaxableAmount = taxSubtotalTaxableAmount;
            TaxSubtotalTaxableAmountCurrencyID = taxSubtotalTaxableAmountCurrencyID;
            TaxSubtotalTaxAmount = taxSubtotalTaxAmount;
            TaxSubtotalTaxAmountCurrencyID = taxSubtotalTaxAmountCurrencyID;
            TaxCategoryID = taxCategoryID;
            TaxCategoryPercent = taxCategoryPercent;
            TaxCategoryTaxScheme = taxCategoryTaxScheme;
        }
        /// <summary>
        /// Stores the given list references, not copies, so later changes the caller makes to those
        /// lists show through this object.
        /// </summary>
        public Ubl_Tax(decimal taxTotalTaxAmount, string taxTotalTaxAmountCurrencyID, decimal taxSubtotalTaxableAmount, string taxSubtotalTaxableAmountCurrencyID, decimal taxSubtotalTaxAmount, string taxSubtotalTaxAmountCurrencyID, string taxCategoryID, decimal taxCategoryPercent, List<string> taxExemptionReasonCode, List<string> taxExemptionReason, string taxCategoryTaxScheme)
        {
            TaxTotalTaxAmount = taxTotalTaxAmount;
            TaxTotalTaxAmountCurrencyID = taxTotalTaxAmountCurrencyID;
            TaxSubtotalTaxableAmount = taxSubtotalTaxableAmount;
            TaxSubtotalTaxableAmountCurrencyID = taxSubtotalTaxableAmountCurrencyID;
            TaxSubtotalTaxAmount = taxSubtotalTaxAmount;
            TaxSubtotalTaxAmountCurrencyID = taxSubtotalTaxAmountCurrencyID;
            TaxCategoryID = taxCategoryID;
            TaxCategoryPercent = taxCategoryPercent;
            TaxExemptionReasonCode = taxExemptionReasonCode;
            TaxExemptionReason = taxExemptionReason;
            TaxCategoryTaxScheme = taxCategoryTaxScheme;
        }
    }
    /// <summary>
    /// Four strings only: no digest is computed and no date is formatted here, so both must arrive
    /// as the text to be embedded.
    /// </summary>
    public class XadesSignedProperties
    {
        public string IssuerName { get; set; }
        public string SerialNumber { get; set; }
        public string digestValue { get; set; }
        public string dateTime { get; set; }


    }


}
