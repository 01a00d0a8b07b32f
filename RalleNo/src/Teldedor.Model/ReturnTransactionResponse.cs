/*
 * Maps a returntransaction reply through XmlSerializer with unqualified element names matched
 * case-sensitively. This matters because several names here are mixed case (DateTime, ItemEn,
 * OrgNameAr, unitPrice). Tramount and UnitPrice are doubles and can abort deserialization on bad
 * text. The rest, including the timestamp, stay as strings.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Teldedor.Model
{
    [XmlRoot(ElementName = "returntransaction")]
    public class ReturnTransactionResponse
    {
        [XmlElement(ElementName = "valid")]
        public string Valid { get; set; }
        [XmlElement(ElementName = "cardid")]
        public string Cardid { get; set; }
        [XmlElement(ElementName = "teldedortrid")]
        public string Teldedortrid { get; set; }
        [XmlElement(ElementName = "invoiceid")]
        public string Invoiceid { get; set; }
        [XmlElement(ElementName = "tramount")]
        public double Tramount { get; set; }
        [XmlElement(ElementName = "branchcode")]
        public string Branchcode { get; set; }
        [XmlElement(ElementName = "cashiercode")]
        public string Cashiercode { get; set; }
        [XmlElement(ElementName = "terminalcode")]
        public string Terminalcode { get; set; }
        [XmlElement(ElementName = "requestid")]
        public string Requestid { get; set; }
        [XmlElement(ElementName = "PortOperationNumber")]
        public string PortOperationNumber { get; set; }
        [XmlElement(ElementName = "orgcno")]
        public string Orgcno { get; set; }
        [XmlElement(ElementName = "returntrid")]
        public string Returntrid { get; set; }
        /// <summary>
        /// Within this class DateTime names this string property, and System is also a property, so
        /// the framework date type must be written as global::System.DateTime here. The timestamp
        /// itself is never parsed.
        /// </summary>
        [XmlElement(ElementName = "DateTime")]
        public string DateTime { get; set; }
        [XmlElement(ElementName = "note")]
        public string Note { get; set; }
        [XmlElement(ElementName = "ItemEn")]
        public string ItemEn { get; set; }
        [XmlElement(ElementName = "ItemAr")]
        public string ItemAr { get; set; }
        [XmlElement(ElementName = "OrgNameEn")]
        public string OrgNameEn { get; set; }
        [XmlElement(ElementName = "OrgNameAr")]
        public string OrgNameAr { get; set; }
        [XmlElement(ElementName = "kindofvalue")]
        public string Kindofvalue { get; set; }
        /// <summary>
        /// The element is unitPrice with a capital P, unlike unitprice in the transaction reply. A
        /// reply sending the lowercase form leaves this at 0 without error, since unknown elements
        /// are skipped.
        /// </summary>
        [XmlElement(ElementName = "unitPrice")]
        public double UnitPrice { get; set; }
        [XmlElement(ElementName = "source")]
        public string Source { get; set; }
        [XmlElement(ElementName = "system")]
        public string System { get; set; }
        [XmlElement(ElementName = "errcode")]
        public string Errcode { get; set; }
        [XmlElement(ElementName = "errinfoar")]
        public string Errinfoar { get; set; }
        [XmlElement(ElementName = "errinfoen")]
        public string Errinfoen { get; set; }
        [XmlElement(ElementName = "opname")]
        public string Opname { get; set; }
    }
}
