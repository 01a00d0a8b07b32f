/*
 * Plain property bags with no logic or validation: every property starts null or zero,
 * RequestResponseModel's nested OtpModel stays null until assigned, and MokafaApi declares no
 * members.
 */
namespace RalleNo.Rajhi
{
    public class MokafaApi
    {
    }
    public class TokenResponseModel
    {
        public string access_token { get; set; }
        public string error { get; set; }
    }
    public class RequestResponseModel
    {
        public string message { get; set; }
        public int status { get; set; }
        public OtpModel otp { get; set; }
    }
    public class OtpModel
    {
        public string otp_token { get; set; }
    }
    public class CustomerAmount
    {
        public string message { get; set; }
        public string transactionID { get; set; }
    }
}
