// Stand-in for the `prinofen` licence component: `new prinofen.info_details().data` is the licence record, comma-separated.
// It always holds the unlicensed record: the 46 licence flags (fields 0-45) all 0, and the customer code (field 50) and
// device serial parts (fields 52-54) empty, so that no caller passes the licence check.
using System.Linq;

namespace prinofen
{
    public class info_details
    {
        public string data { get; } = string.Join(",", new string[55].Select((s, i) => i < 46 ? "0" : ""));
    }
}
