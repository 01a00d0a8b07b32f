/*
 * Maps a login reply in XML onto plain strings through XmlSerializer. The root must be a login
 * element in the given namespace, and each child is matched by exact, case-sensitive name in that
 * same namespace. Every property is a string, so no value can fail to parse. An absent element
 * leaves its property null, and unmapped elements are skipped rather than rejected.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Teldedor.Model
{
    /// <summary>
    /// Deserializing a document whose root is login with no namespace, or in another namespace,
    /// throws an InvalidOperationException, because root name and namespace must both match.
    /// </summary>
    [XmlRoot(ElementName = "login", Namespace = "http://www.cpandl.com")]
    public class LoginResponse
    {
        [XmlElement(ElementName = "usernamepass", Namespace = "http://www.cpandl.com")]
        public string Usernamepass { get; set; }
        [XmlElement(ElementName = "userstatus", Namespace = "http://www.cpandl.com")]
        public string Userstatus { get; set; }
        [XmlElement(ElementName = "usertype", Namespace = "http://www.cpandl.com")]
        public string Usertype { get; set; }
        /// <summary>
        /// Portno and the other code-like values stay as text, so leading zeros come through
        /// unchanged, e.g. 007 stays 007.
        /// </summary>
        [XmlElement(ElementName = "portno", Namespace = "http://www.cpandl.com")]
        public string Portno { get; set; }
        [XmlElement(ElementName = "branchno", Namespace = "http://www.cpandl.com")]
        public string Branchno { get; set; }
        [XmlElement(ElementName = "portsecuritykey", Namespace = "http://www.cpandl.com")]
        public string Portsecuritykey { get; set; }
        [XmlElement(ElementName = "barnchcode", Namespace = "http://www.cpandl.com")]
        public string Barnchcode { get; set; }
        [XmlElement(ElementName = "portstatus", Namespace = "http://www.cpandl.com")]
        public string Portstatus { get; set; }
        [XmlElement(ElementName = "branchstatus", Namespace = "http://www.cpandl.com")]
        public string Branchstatus { get; set; }
        [XmlElement(ElementName = "branchexternalid", Namespace = "http://www.cpandl.com")]
        public string Branchexternalid { get; set; }
        [XmlElement(ElementName = "branchemail", Namespace = "http://www.cpandl.com")]
        public string Branchemail { get; set; }
        [XmlElement(ElementName = "portnamear", Namespace = "http://www.cpandl.com")]
        public string Portnamear { get; set; }
        [XmlElement(ElementName = "portnameen", Namespace = "http://www.cpandl.com")]
        public string Portnameen { get; set; }
        [XmlElement(ElementName = "branchnamear", Namespace = "http://www.cpandl.com")]
        public string Branchnamear { get; set; }
        [XmlElement(ElementName = "branchnameen", Namespace = "http://www.cpandl.com")]
        public string Branchnameen { get; set; }
        /// <summary>
        /// Inside this class the simple name System means this property, not the namespace, so any
        /// framework reference added here must start with global::System.
        /// </summary>
        [XmlElement(ElementName = "system", Namespace = "http://www.cpandl.com")]
        public string System { get; set; }
        [XmlElement(ElementName = "accessmsg", Namespace = "http://www.cpandl.com")]
        public string Accessmsg { get; set; }
    }
}
