/*
 * Five string properties for certificate, password, key pair and CSR text; nothing here validates
 * or encodes them.
 */
namespace RalleNo.ZatcaApiModel
{
    public class CertificateInfo
    {
        public string zatcacert { get; set; }
        public string pass { get; set; }
        public string privatekey { get; set; }
        public string publickey { get; set; }
        public string csr { get; set; }
    }
}
