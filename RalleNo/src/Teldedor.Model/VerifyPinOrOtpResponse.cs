/*
 * Maps a verifypinorotp reply through XmlSerializer with unqualified element names. Every field is
 * kept as a string, so no content can make deserialization fail. A missing element leaves its
 * property null rather than empty.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Teldedor.Model
{
    [XmlRoot(ElementName = "verifypinorotp")]
    public class VerifyPinOrOtpResponse
    {
        [XmlElement(ElementName = "valid")]
        public string Valid { get; set; }
        /// <summary>
        /// The token arrives as opaque text, and nothing here checks its format or ties it to
        /// Cardid.
        /// </summary>
        [XmlElement(ElementName = "token")]
        public string Token { get; set; }
        [XmlElement(ElementName = "cardid")]
        public string Cardid { get; set; }
        /// <summary>
        /// Issue and expiry dates are not parsed, so any expiry check needs the caller to parse
        /// them in the format the reply uses. Comparing the raw strings orders them by characters,
        /// not by time.
        /// </summary>
        [XmlElement(ElementName = "issuedate")]
        public string Issuedate { get; set; }
        [XmlElement(ElementName = "expiredate")]
        public string Expiredate { get; set; }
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
        [XmlElement(ElementName = "branchcode")]
        public string Branchcode { get; set; }
        [XmlElement(ElementName = "cashiercode")]
        public string Cashiercode { get; set; }
        [XmlElement(ElementName = "terminalcode")]
        public string Terminalcode { get; set; }
        [XmlElement(ElementName = "teldedortrid")]
        public string Teldedortrid { get; set; }
        [XmlElement(ElementName = "invoiceid")]
        public string Invoiceid { get; set; }
        [XmlElement(ElementName = "requestid")]
        public string Requestid { get; set; }
        [XmlElement(ElementName = "PortOperationNumber")]
        public string PortOperationNumber { get; set; }
        [XmlElement(ElementName = "source")]
        public string Source { get; set; }
    }
}
