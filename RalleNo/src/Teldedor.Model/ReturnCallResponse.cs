/*
 * Maps a returncall reply through XmlSerializer with unqualified element names. Only the amount is
 * numeric. The invoice balance and everything else are kept as raw text, so a malformed balance
 * reaches the caller as a string instead of stopping deserialization.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Teldedor.Model
{
    [XmlRoot(ElementName = "returncall")]
    public class ReturnCallResponse
    {
        [XmlElement(ElementName = "valid")]
        public string Valid { get; set; }
        [XmlElement(ElementName = "teldedortrid")]
        public string Teldedortrid { get; set; }
        [XmlElement(ElementName = "invoiceid")]
        public string Invoiceid { get; set; }
        /// <summary>
        /// A missing tramount yields 0, and non-numeric or empty text throws during Deserialize, so
        /// this one field decides whether the whole reply can be read.
        /// </summary>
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
        /// <summary>
        /// Kept as a string, so the caller must parse it before comparing it with Tramount. The
        /// element name is matched exactly as written.
        /// </summary>
        [XmlElement(ElementName = "invoicebalace")]
        public string Invoicebalace { get; set; }
        [XmlElement(ElementName = "cardid")]
        public string Cardid { get; set; }
        [XmlElement(ElementName = "orgcno")]
        public string Orgcno { get; set; }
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
        [XmlElement(ElementName = "source")]
        public string Source { get; set; }
    }

}
