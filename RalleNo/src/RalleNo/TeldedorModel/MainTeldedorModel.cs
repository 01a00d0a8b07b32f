/*
 * Maps a checkbalance XML element onto a class for XmlSerializer, matching child elements by the
 * exact lower-case names in the attributes. Every value is read as plain text, with no conversion
 * or validation.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace RalleNo.TeldedorModel
{
	[XmlRoot(ElementName = "checkbalance")]
	public class Checkbalance
	{

		[XmlElement(ElementName = "valid")]
		public string Valid { get; set; }

		[XmlElement(ElementName = "cardid")]
		public string Cardid { get; set; }

		[XmlElement(ElementName = "orgcno")]
		public string Orgcno { get; set; }

		[XmlElement(ElementName = "orgnamear")]
		public string Orgnamear { get; set; }

		[XmlElement(ElementName = "orgnameen")]
		public string Orgnameen { get; set; }

		[XmlElement(ElementName = "invoicetype")]
		public string Invoicetype { get; set; }

		[XmlElement(ElementName = "invoiceto")]
		public string Invoiceto { get; set; }

		[XmlElement(ElementName = "invoiceorgname")]
		public string Invoiceorgname { get; set; }

		[XmlElement(ElementName = "invoiceorgtaxno")]
		public string Invoiceorgtaxno { get; set; }

		/// <summary>
		/// Each group element sits directly under checkbalance with no wrapping element, and each
		/// one adds a list entry in document order.
		/// </summary>
		[XmlElement(ElementName = "group")]
		public List<Group> Groups { get; set; }

		[XmlElement(ElementName = "system")]
		public string System { get; set; }
	}
}
