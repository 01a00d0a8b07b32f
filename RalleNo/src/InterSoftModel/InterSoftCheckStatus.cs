/*
 * Maps a madaTransactionResult XML document down to its EMV_Tags element and reads only
 * TerminalStatusCode and KID from it, both as strings. XmlSerializer skips any other elements by
 * default when reading.
 */
using System.Xml.Serialization;

namespace RalleNo.InterSoftModel
{
    public class InterSoftCheckStatus
    {
       
        public InterSoftCheckStatus() { }
      

        /// <summary>
        /// EMV_Tags Logic
        /// </summary>

        [XmlRoot(ElementName = "EMV_Tags")]
        public class EMVTags
        {
            /// <summary>
            /// Kept as a string, unlike the int in InterSoftXml.EMVTags, so empty or non-numeric
            /// text still deserializes without error.
            /// </summary>
            [XmlElement(ElementName = "TerminalStatusCode")]
            public string TerminalStatusCode { get; set; }
            [XmlElement(ElementName = "KID")]
            public string KID { get; set; }
        }

        /// <summary>
        /// MadaTransactionResult Logic
        /// </summary>

        [XmlRoot(ElementName = "madaTransactionResult")]
        public class MadaTransactionResult
        {
            [XmlElement(ElementName = "EMV_Tags")]
            public EMVTags EMVTags { get; set; }
        }
    }
}
