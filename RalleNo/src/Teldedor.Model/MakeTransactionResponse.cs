/*
 * Maps a transaction reply onto a flat object through XmlSerializer. Unlike the login reply, the
 * root and every child are read with no namespace, so namespace-qualified elements would not bind.
 * Most fields stay as text, but the amount, balance and unit price are doubles, which makes them
 * the only places where deserializing can fail on bad content. Element names are matched
 * case-sensitively, including the mixed-case PortOperationNumber.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Teldedor.Model
{
    [XmlRoot(ElementName = "transaction")]
    public class MakeTransactionResponse
    {
        [XmlElement(ElementName = "valid")]
        public string Valid { get; set; }
        [XmlElement(ElementName = "cardid")]
        public string Cardid { get; set; }
        [XmlElement(ElementName = "teldedortrid")]
        public string Teldedortrid { get; set; }
        /// <summary>
        /// XmlSerializer reads doubles in invariant form: 12.5 gives 12.5, while 12,5 or an empty
        /// tramount element makes Deserialize throw. A missing element leaves 0, which looks the
        /// same as a real zero amount.
        /// </summary>
        [XmlElement(ElementName = "tramount")]
        public double Tramount { get; set; }
        [XmlElement(ElementName = "itemcode")]
        public string Itemcode { get; set; }
        [XmlElement(ElementName = "itemnamear")]
        public string Itemnamear { get; set; }
        [XmlElement(ElementName = "itemnameen")]
        public string Itemnameen { get; set; }
        [XmlElement(ElementName = "kindofvaluear")]
        public string Kindofvaluear { get; set; }
        [XmlElement(ElementName = "kindofvalueen")]
        public string Kindofvalueen { get; set; }
        /// <summary>
        /// Balance follows the same rules as Tramount: a missing element means 0, and unparsable
        /// text aborts the whole deserialization rather than just this field.
        /// </summary>
        [XmlElement(ElementName = "balance")]
        public double Balance { get; set; }
        [XmlElement(ElementName = "branchcode")]
        public string Branchcode { get; set; }
        [XmlElement(ElementName = "cashiercode")]
        public string Cashiercode { get; set; }
        [XmlElement(ElementName = "terminalcode")]
        public string Terminalcode { get; set; }
        [XmlElement(ElementName = "notear")]
        public string Notear { get; set; }
        [XmlElement(ElementName = "noteen")]
        public string Noteen { get; set; }
        [XmlElement(ElementName = "requestid")]
        public string Requestid { get; set; }
        [XmlElement(ElementName = "PortOperationNumber")]
        public string PortOperationNumber { get; set; }
        [XmlElement(ElementName = "portnamear")]
        public string Portnamear { get; set; }
        [XmlElement(ElementName = "portnameen")]
        public string Portnameen { get; set; }
        [XmlElement(ElementName = "branchnamear")]
        public string Branchnamear { get; set; }
        [XmlElement(ElementName = "branchnameen")]
        public string Branchnameen { get; set; }
        [XmlElement(ElementName = "orgcno")]
        public string Orgcno { get; set; }
        [XmlElement(ElementName = "orgnamear")]
        public string Orgnamear { get; set; }
        [XmlElement(ElementName = "orgnameen")]
        public string Orgnameen { get; set; }
        [XmlElement(ElementName = "unitprice")]
        public double Unitprice { get; set; }
        [XmlElement(ElementName = "source")]
        public string Source { get; set; }
        /// <summary>
        /// As in the other reply classes, System names a property here and hides the namespace of
        /// that name within the class.
        /// </summary>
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
        [XmlElement(ElementName = "invoiceid")]
        public string Invoiceid { get; set; }
    }
}
