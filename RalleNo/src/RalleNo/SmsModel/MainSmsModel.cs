/*
 * One property bag whose counts, cost and credits are all strings, so callers must parse them
 * before any arithmetic.
 */
namespace RalleNo.SmsModel
{
    public class OurSmsModel
    {
        public string jobId { get; set; }
        public string total { get; set; }
        public string rejected { get; set; }
        public string accepted { get; set; }
        public string duplicates { get; set; }
        public string cost { get; set; }
        public string credits { get; set; }

    }
}
