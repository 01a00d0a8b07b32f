/*
 * Maps a transactioninfo reply through XmlSerializer with unqualified element names. Unlike the
 * transaction reply, the unit price is a string here, so only the amount can make deserialization
 * fail. The status, timestamp and codes are raw text that the caller has to interpret.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Teldedor.Model
{
    [XmlRoot(ElementName = "transactioninfo")]
    public class TransactionInfoResponse
    {
        [XmlElement(ElementName = "valid")]
        public string Valid { get; set; }
        [XmlElement(ElementName = "teldedortrid")]
        public string Teldedortrid { get; set; }
        [XmlElement(ElementName = "invoiceid")]
        public string Invoiceid { get; set; }
        /// <summary>
        /// Read as a double, so 40.00 gives 40, while an empty element or text with a comma decimal
        /// throws during Deserialize.
        /// </summary>
        [XmlElement(ElementName = "tramount")]
        public double Tramount { get; set; }
        [XmlElement(ElementName = "itemcode")]
        public string Itemcode { get; set; }
        [XmlElement(ElementName = "itemnamear")]
        public string Itemnamear { get; set; }
        [XmlElement(ElementName = "itemnameen")]
        public string Itemnameen { get; set; }
        [XmlElement(ElementName = "kindofvalue")]
        public string Kindofvalue { get; set; }
        [XmlElement(ElementName = "cardid")]
        public string Cardid { get; set; }
        [XmlElement(ElementName = "datetime")]
        public string Datetime { get; set; }
        [XmlElement(ElementName = "branchcode")]
        public string Branchcode { get; set; }
        [XmlElement(ElementName = "branchname")]
        public string Branchname { get; set; }
        [XmlElement(ElementName = "cashiercode")]
        public string Cashiercode { get; set; }
        [XmlElement(ElementName = "terminalcode")]
        public string Terminalcode { get; set; }
        [XmlElement(ElementName = "trstatus")]
        public string Trstatus { get; set; }
        [XmlElement(ElementName = "requestid")]
        public string Requestid { get; set; }
        [XmlElement(ElementName = "PortOperationNumber")]
        public string PortOperationNumber { get; set; }
        [XmlElement(ElementName = "orgcno")]
        public string Orgcno { get; set; }
        /// <summary>
        /// A string in this class, so 40.00 keeps its formatting and malformed text passes through
        /// instead of throwing.
        /// </summary>
        [XmlElement(ElementName = "unitprice")]
        public string Unitprice { get; set; }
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
        /// <summary>
        /// Typed as object, so XmlSerializer does not produce a string here. Without an xsi:type
        /// attribute the content comes back as an array of XML nodes, and callers must cast
        /// accordingly.
        /// </summary>
        [XmlElement(ElementName = "source")]
        public object Source { get; set; }
    }
}
