/*
 * Ten string properties, several named like certificate subject attributes (C, O, OU, CN, SN,
 * UID); nothing sets defaults, so any field left unset stays null.
 */
namespace RalleNo.ZatcaApiModel
{
    public class CsrModel
    {
        public string emailAddress { get; set; }
        public string C { get; set; }
        public string OU { get; set; }
        public string O { get; set; }
        public string CN { get; set; }
        public string SN { get; set; }
        public string UID { get; set; }
        public string title { get; set; }
        public string registeredAddress { get; set; }
        public string businessCategory { get; set; }
    }
}
