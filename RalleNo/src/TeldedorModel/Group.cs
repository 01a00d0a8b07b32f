/*
 * Maps one XML group element onto a flat object through System.Xml.Serialization, with one
 * property per child tag. Every property is a string, so values that look numeric, such as balance
 * and UnitPrice, are kept exactly as written, and nothing here converts them. The serializer
 * matches element names case-sensitively, which is why PortOperationNumber and UnitPrice must keep
 * their mixed case while the other tags are lower-case. An absent element leaves its property
 * null, and unknown child elements are skipped by default.
 */
using System.Xml.Serialization;

namespace RalleNo.TeldedorModel
{
    [XmlRoot(ElementName = "group")]
    public class Group
    {
        [XmlElement(ElementName = "balance")]
        public string Balance { get; set; }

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

        /// <summary>
        /// A string despite holding a price, so text like "10.00" is kept as-is, trailing zeros
        /// included.
        /// </summary>
        [XmlElement(ElementName = "UnitPrice")]
        public string UnitPrice { get; set; }

        [XmlElement(ElementName = "notear")]
        public string Notear { get; set; }

        [XmlElement(ElementName = "noteen")]
        public string Noteen { get; set; }

        [XmlElement(ElementName = "familynotear")]
        public string Familynotear { get; set; }

        [XmlElement(ElementName = "familynoteen")]
        public string Familynoteen { get; set; }

        [XmlElement(ElementName = "smspossible")]
        public string Smspossible { get; set; }

        [XmlElement(ElementName = "source")]
        public string Source { get; set; }

        [XmlElement(ElementName = "portnotear")]
        public string Portnotear { get; set; }

        [XmlElement(ElementName = "portnoteen")]
        public string Portnoteen { get; set; }

        /// <summary>
        /// The tag is spelled cataloge, and the serializer matches it exactly, so an element
        /// spelled any other way would not fill this property.
        /// </summary>
        [XmlElement(ElementName = "cataloge")]
        public string Cataloge { get; set; }
    }
}
