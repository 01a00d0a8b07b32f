/*
 * Builds six fixed XML invoice strings when the class is first used, one Make call per public
 * field. Each call fills the same template from an ID, a UUID constant, a type code, a
 * standard/simplified flag and a counter value from 1 to 6. The flag and the type code choose
 * which optional blocks appear. The amounts and tax lines are identical in all six.
 */
namespace RalleNo.ElectronicInvoiceHelper
{
	// The six sample invoices (UBL 2.1, ZATCA profile, unsigned) that CreateCSID sends to ZATCA's compliance check,
	// with their UUIDs. The seller's VAT number 310042652800003 is replaced by the device's before signing.
	public static class InvoiceSimple
	{
		/// <summary>
		/// Each UUID constant goes into the cbc:UUID of the sample built from it below, so a string
		/// and its UUID can be read as a pair.
		/// </summary>
		public const string TIU = "4449c0e8-de9d-44f0-aae3-cb3a0669f881";
		public const string TCU = "2d2c254f-c318-4469-8fbe-383c6246bff3";
		public const string TDU = "2d8b7ddb-16d6-458a-bab2-b62ba6b00af4";
		public const string SIU = "f759455d-737b-4ffb-92e9-a20894806333";
		public const string SCU = "ae730335-9dec-414a-bb64-bffe5e64a1e1";
		public const string SDU = "14ad84bd-8af3-4f90-b968-8452baba88a5";

		/// <summary>
		/// In the UN/CEFACT 1001 codes, 388 is a tax invoice, 381 a credit note and 383 a debit
		/// note; the ICV values run 1 to 6 in declaration order.
		/// </summary>
		public static readonly string TI = Make("TI-0001", TIU, "388", true, 1);
		public static readonly string TC = Make("TC-0001", TCU, "381", true, 2);
		public static readonly string TD = Make("TD-0001", TDU, "383", true, 3);
		public static readonly string SI = Make("SI-0001", SIU, "388", false, 4);
		public static readonly string SC = Make("SC-0001", SCU, "381", false, 5);
		public static readonly string SD = Make("SD-0001", SDU, "383", false, 6);

		/// <summary>
		/// Vat and Category are const, so they are inlined and usable when the static fields above
		/// call Make. Static initializers run in textual order, so as static readonly fields
		/// declared after TI..SD they would still be null at that point.
		/// </summary>
		const string Vat = "<cac:TaxScheme><cbc:ID schemeID=\"UN/ECE 5153\" schemeAgencyID=\"6\">VAT</cbc:ID></cac:TaxScheme>";
		/// <summary>
		/// Category embeds Vat and is used in both the document AllowanceCharge and the
		/// TaxSubtotal; the 15.00 in the line's ClassifiedTaxCategory and all amounts are written
		/// separately and would not follow a change here.
		/// </summary>
		const string Category = "<cac:TaxCategory><cbc:ID schemeID=\"UN/ECE 5305\" schemeAgencyID=\"6\">S</cbc:ID><cbc:Percent>15.00</cbc:Percent>" + Vat + "</cac:TaxCategory>";

		// One line of 2 x 50.00, a document discount of 10.00, VAT 15 %: 90.00 + 13.50 = 103.50.
		static string Make(string id, string uuid, string typeCode, bool standard, int icv)
		{
			// The reference always targets the plain invoice of the same kind, whatever id is: TC
			// and TD point at TI-0001, SC and SD at SI-0001.
			string invoiceId = (standard ? "TI" : "SI") + "-0001";
			// Any code other than 388 gets a BillingReference; its trailing newline keeps one
			// element per line when present, and the empty case adds nothing.
			string billing = typeCode == "388" ? "" : "<cac:BillingReference><cac:InvoiceDocumentReference><cbc:ID>" + invoiceId + "</cbc:ID></cac:InvoiceDocumentReference></cac:BillingReference>\n";
			// 381 gets a returned-goods note, 383 a price-adjustment note, and 388 no
			// InstructionNote inside PaymentMeans.
			string reason = typeCode == "381" ? "<cbc:InstructionNote>Goods returned</cbc:InstructionNote>" : typeCode == "383" ? "<cbc:InstructionNote>Price adjustment</cbc:InstructionNote>" : "";
			// Standard samples get a buyer with identification, postal address and VAT number;
			// simplified ones get only a registration name.
			string customer = standard
				? "<cac:Party><cac:PartyIdentification><cbc:ID schemeID=\"CRN\">2050012345</cbc:ID></cac:PartyIdentification><cac:PostalAddress><cbc:StreetName>King Fahd Road</cbc:StreetName><cbc:BuildingNumber>2468</cbc:BuildingNumber><cbc:PlotIdentification>1357</cbc:PlotIdentification><cbc:CitySubdivisionName>Al Olaya</cbc:CitySubdivisionName><cbc:CityName>Riyadh</cbc:CityName><cbc:PostalZone>12214</cbc:PostalZone><cac:Country><cbc:IdentificationCode>SA</cbc:IdentificationCode></cac:Country></cac:PostalAddress><cac:PartyTaxScheme><cbc:CompanyID>399999999900003</cbc:CompanyID><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme><cac:PartyLegalEntity><cbc:RegistrationName>Sample Buyer Co.</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party>"
				: "<cac:Party><cac:PartyLegalEntity><cbc:RegistrationName>Cash customer</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party>";
			// UBL fixes the element order, so a new block must go at its schema position, not at
			// the end. InvoiceTypeCode's name is 0100000 for standard and 0200000 for simplified,
			// and only standard samples get Delivery. TaxTotal appears twice, first as the amount
			// alone, then with its subtotal. The line's RoundingAmount is 100.00 + 15.00 = 115.00.
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
				+ "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\" xmlns:ext=\"urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2\">\n"
				+ "<cbc:ProfileID>reporting:1.0</cbc:ProfileID>\n<cbc:ID>" + id + "</cbc:ID>\n<cbc:UUID>" + uuid + "</cbc:UUID>\n"
				+ "<cbc:IssueDate>2024-01-15</cbc:IssueDate>\n<cbc:IssueTime>10:30:00</cbc:IssueTime>\n"
				+ "<cbc:InvoiceTypeCode name=\"" + (standard ? "0100000" : "0200000") + "\">" + typeCode + "</cbc:InvoiceTypeCode>\n"
				+ "<cbc:DocumentCurrencyCode>SAR</cbc:DocumentCurrencyCode>\n<cbc:TaxCurrencyCode>SAR</cbc:TaxCurrencyCode>\n"
				+ billing
				+ "<cac:AdditionalDocumentReference><cbc:ID>ICV</cbc:ID><cbc:UUID>" + icv + "</cbc:UUID></cac:AdditionalDocumentReference>\n"
				+ "<cac:AdditionalDocumentReference><cbc:ID>PIH</cbc:ID><cac:Attachment><cbc:EmbeddedDocumentBinaryObject mimeCode=\"text/plain\">NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==</cbc:EmbeddedDocumentBinaryObject></cac:Attachment></cac:AdditionalDocumentReference>\n"
				+ "<cac:AccountingSupplierParty><cac:Party><cac:PartyIdentification><cbc:ID schemeID=\"CRN\">1010101010</cbc:ID></cac:PartyIdentification><cac:PostalAddress><cbc:StreetName>Prince Sultan Street</cbc:StreetName><cbc:BuildingNumber>1234</cbc:BuildingNumber><cbc:PlotIdentification>5678</cbc:PlotIdentification><cbc:CitySubdivisionName>Al Rawdah</cbc:CitySubdivisionName><cbc:CityName>Jeddah</cbc:CityName><cbc:PostalZone>23435</cbc:PostalZone><cac:Country><cbc:IdentificationCode>SA</cbc:IdentificationCode></cac:Country></cac:PostalAddress><cac:PartyTaxScheme><cbc:CompanyID>310042652800003</cbc:CompanyID><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme><cac:PartyLegalEntity><cbc:RegistrationName>Sample Seller Co.</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:AccountingSupplierParty>\n"
				+ "<cac:AccountingCustomerParty>" + customer + "</cac:AccountingCustomerParty>\n"
				+ (standard ? "<cac:Delivery><cbc:ActualDeliveryDate>2024-01-15</cbc:ActualDeliveryDate></cac:Delivery>\n" : "")
				+ "<cac:PaymentMeans><cbc:PaymentMeansCode>10</cbc:PaymentMeansCode>" + reason + "</cac:PaymentMeans>\n"
				+ "<cac:AllowanceCharge><cbc:ChargeIndicator>false</cbc:ChargeIndicator><cbc:AllowanceChargeReason>discount</cbc:AllowanceChargeReason><cbc:Amount currencyID=\"SAR\">10.00</cbc:Amount>" + Category + "</cac:AllowanceCharge>\n"
				+ "<cac:TaxTotal><cbc:TaxAmount currencyID=\"SAR\">13.50</cbc:TaxAmount></cac:TaxTotal>\n"
				+ "<cac:TaxTotal><cbc:TaxAmount currencyID=\"SAR\">13.50</cbc:TaxAmount><cac:TaxSubtotal><cbc:TaxableAmount currencyID=\"SAR\">90.00</cbc:TaxableAmount><cbc:TaxAmount currencyID=\"SAR\">13.50</cbc:TaxAmount>" + Category + "</cac:TaxSubtotal></cac:TaxTotal>\n"
				+ "<cac:LegalMonetaryTotal><cbc:LineExtensionAmount currencyID=\"SAR\">100.00</cbc:LineExtensionAmount><cbc:TaxExclusiveAmount currencyID=\"SAR\">90.00</cbc:TaxExclusiveAmount><cbc:TaxInclusiveAmount currencyID=\"SAR\">103.50</cbc:TaxInclusiveAmount><cbc:AllowanceTotalAmount currencyID=\"SAR\">10.00</cbc:AllowanceTotalAmount><cbc:PrepaidAmount currencyID=\"SAR\">0.00</cbc:PrepaidAmount><cbc:PayableAmount currencyID=\"SAR\">103.50</cbc:PayableAmount></cac:LegalMonetaryTotal>\n"
				+ "<cac:InvoiceLine><cbc:ID>1</cbc:ID><cbc:InvoicedQuantity unitCode=\"PCE\">2.000000</cbc:InvoicedQuantity><cbc:LineExtensionAmount currencyID=\"SAR\">100.00</cbc:LineExtensionAmount><cac:TaxTotal><cbc:TaxAmount currencyID=\"SAR\">15.00</cbc:TaxAmount><cbc:RoundingAmount currencyID=\"SAR\">115.00</cbc:RoundingAmount></cac:TaxTotal><cac:Item><cbc:Name>Sample item</cbc:Name><cac:ClassifiedTaxCategory><cbc:ID>S</cbc:ID><cbc:Percent>15.00</cbc:Percent><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:ClassifiedTaxCategory></cac:Item><cac:Price><cbc:PriceAmount currencyID=\"SAR\">50.00</cbc:PriceAmount></cac:Price></cac:InvoiceLine>\n"
				+ "</Invoice>";
		}
	}
}
