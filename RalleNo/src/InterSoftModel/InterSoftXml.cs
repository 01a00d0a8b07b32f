/*
 * Describes a fuller madaTransactionResult XML document as nested classes for
 * System.Xml.Serialization. MadaTransactionResult is the root, and each child element maps to a
 * property whose type is either another nested class or a primitive. The XmlRoot names on nested
 * classes only matter when a class is serialized on its own; when a class is used as a property,
 * the XmlElement name on that property decides the tag. Numeric members (the Performance times,
 * the Amount text and both TerminalStatusCode fields) are parsed by the serializer, so text that
 * is not a valid number makes deserialization throw. String members accept any text.
 */
using System;
using System.Xml.Serialization;

namespace RalleNo.InterSoftModel
{
    public class InterSoftXml
    {
        /// <summary>
        /// Constructor Method
        /// </summary>

        public InterSoftXml() { }
        /// <summary>
        /// StartDateTime and EndDateTime Logic
        /// </summary>

        [XmlRoot(ElementName = "Performance")]
        public class Performance
        {
            /// <summary>
            /// Held as a double, so the attribute must be a number in XML form, and a missing
            /// attribute leaves 0.
            /// </summary>
            [XmlAttribute(AttributeName = "StartDateTime")]
            public double StartDateTime { get; set; }
            [XmlAttribute(AttributeName = "EndDateTime")]
            public double EndDateTime { get; set; }
        }

        /// <summary>
        /// Amounts Logic
        /// </summary>

        [XmlRoot("Amounts")]
        public class Amounts
        {
            /// <summary>
            /// With no XmlElement attribute, the serializer uses the property name and expects a
            /// child element named Amount. Only one such child is modelled, since the property is
            /// not a collection.
            /// </summary>
            public Amount Amount { get; set; }
        }

        [XmlRoot(ElementName = "Amount")]
        public class Amount
        {
            [XmlAttribute(AttributeName = "ArabicName")]
            public string ArabicName { get; set; }
            [XmlAttribute(AttributeName = "EnglishName")]
            public string EnglishName { get; set; }
            /// <summary>
            /// The element's own text becomes the amount as a double, so "12.50" reads as 12.5. The
            /// ArabicName and EnglishName attributes sit on the same element.
            /// </summary>
            [XmlText]
            public double Text { get; set; }
        }

        /// <summary>
        /// CardScheme Logic
        /// </summary>

        [XmlRoot(ElementName = "CardScheme")]
        public class CardScheme
        {
            [XmlAttribute(AttributeName = "ID")]
            public string ID { get; set; }
            [XmlAttribute(AttributeName = "Arabic")]
            public string Arabic { get; set; }
            [XmlAttribute(AttributeName = "English")]
            public string English { get; set; }
        }

        // ApprovalCode Logic

        [XmlRoot(ElementName = "ApprovalCode")]
        public class ApprovalCode
        {
            [XmlAttribute(AttributeName = "Arabic")]
            public string Arabic { get; set; }
            [XmlAttribute(AttributeName = "English")]
            public string English { get; set; }
            /// <summary>
            /// The code itself is the element text, kept as a string so it is preserved exactly as
            /// written, leading zeros included.
            /// </summary>
            [XmlText]
            public string Text { get; set; }
        }

        // EMV_Tag Logic

        [XmlRoot(ElementName = "EMV_Tags")]
        public class EMVTags
        {
            [XmlElement(ElementName = "ResponseCode")]
            public string ResponseCode { get; set; }
            /// <summary>
            /// Parsed as an int, so empty or non-numeric text fails deserialization, while a
            /// missing element leaves 0.
            /// </summary>
            [XmlElement(ElementName = "TerminalStatusCode")]
            public int TerminalStatusCode { get; set; }

        }

        /// <summary>
        /// MadaTransactionResult Logic
        /// </summary>

        [XmlRoot(ElementName = "madaTransactionResult")]
        public class MadaTransactionResult
        {
            [XmlElement(ElementName = "Performance")]
            public Performance Performance { get; set; }
            [XmlElement(ElementName = "BankId")]
            public string BankId { get; set; }
            [XmlElement(ElementName = "MerchantID")]
            public string MerchantID { get; set; }
            [XmlElement(ElementName = "TerminalID")]
            public string TerminalID { get; set; }
            [XmlElement(ElementName = "Version")]
            public string Version { get; set; }
            [XmlElement(ElementName = "RRN")]
            public string RRN { get; set; }
            [XmlElement(ElementName = "CardScheme")]
            public CardScheme CardScheme { get; set; }
            [XmlElement(ElementName = "PAN")]
            public string PAN { get; set; }
            [XmlElement(ElementName = "ApprovalCode")]
            public ApprovalCode ApprovalCode { get; set; }
            [XmlElement(ElementName = "EMV_Tags")]
            public EMVTags EMVTags { get; set; }
            [XmlElement(ElementName = "Amounts")]
            public Amounts Amounts { get; set; }
            /// <summary>
            /// A TerminalStatusCode directly under the root, separate from the one inside EMV_Tags.
            /// Each is read only from its own position, and a missing one stays 0.
            /// </summary>
            [XmlElement(ElementName = "TerminalStatusCode")]
            public int TerminalStatusCode { get; set; }
        }
    }
}
