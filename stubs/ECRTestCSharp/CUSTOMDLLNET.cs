// Stand-in for the Dalmetra Android ECR library ECRTestCSharp (class CUSTOMDLLNET), as RalleNo's
// DalmetraAndroidCheckPort and DalmetraAndroidSendAmnt call it. A terminal answers on each port named in
// RALLENO_TERMINALS (comma-separated, unset: "COM1"); each port's trace number is kept in $TMPDIR/ecr_<port>.seq.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ECRTestCSharp
{
    public class CUSTOMDLLNET
    {
        public static bool checkDevice(string port)
        {
            string terminals = Environment.GetEnvironmentVariable("RALLENO_TERMINALS") ?? "COM1";
            return port != null && terminals.Split(',').Select(t => t.Trim()).Any(t => t.Length > 0 && string.Equals(t, port.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        // The response record (108 ASCII bytes): 0 "ER", 2 response code (3), 5 status (10), 15 amount in halalas (12),
        // 27 currency (3), 30 available balance (20), 50 balance sign (4), 54 RRN (10), 64 authorisation code (6),
        // 70 spaces (4), 74 trace id (6), 80 host reference (12), 92 screen message (16).
        public static byte[] StartAUCECRTran(byte[] tranType, byte[] posId, byte[] invNo, byte[] amount, byte[] simPin, byte[] cardSlot, byte[] beepUse, byte[] powerCut, byte[] headerMsg, string port, int mode)
        {
            if (!checkDevice(port))
            {
                throw new IOException("No terminal answers on port " + port);
            }
            string text = Encoding.ASCII.GetString(amount ?? new byte[0]).Trim();
            long minor = Regex.IsMatch(text, @"^\d{1,12}(\.\d+)?$") ? (long)Math.Round(decimal.Parse(text, CultureInfo.InvariantCulture) * 100) : 0;
            DateTime now = DateTime.Now;
            int trace = NextTrace(port.Trim());
            string request = port.Trim() + "|" + Encoding.ASCII.GetString(posId ?? new byte[0]) + "|" + Encoding.ASCII.GetString(invNo ?? new byte[0]) + "|" + text + "|" + now.Ticks + "|" + trace;
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.ASCII.GetBytes(request));
            }
            // Approval here depends only on the amount text parsing to a positive value. No card
            // is read, unlike in a terminal transaction, and tranType, simPin, cardSlot, beepUse,
            // powerCut, headerMsg and mode are ignored.
            bool approved = minor > 0;
            StringBuilder record = new StringBuilder("ER");
            record.Append(approved ? "000" : "013");
            record.Append((approved ? "APPROVED" : "DECLINED").PadRight(10));
            record.Append(minor.ToString("D12"));
            record.Append("SAR");
            record.Append(new string('0', 20));
            record.Append("+".PadRight(4));
            record.Append(approved ? (now.Year % 10).ToString() + now.DayOfYear.ToString("D3") + now.ToString("HHmmss") : new string(' ', 10));
            record.Append(approved ? (BitConverter.ToUInt32(hash, 0) % 1000000).ToString("D6") : new string(' ', 6));
            record.Append(new string(' ', 4));
            record.Append(trace.ToString("D6"));
            record.Append(approved ? BitConverter.ToString(hash, 4, 6).Replace("-", "") : new string(' ', 12));
            record.Append((approved ? "APPROVED" : "INVALID AMOUNT").PadRight(16));
            return Encoding.ASCII.GetBytes(record.ToString());
        }

        private static int NextTrace(string port)
        {
            string file = Path.Combine(Path.GetTempPath(), "ecr_" + Regex.Replace(port.ToUpperInvariant(), "[^A-Z0-9]", "_") + ".seq");
            int trace = (File.Exists(file) && int.TryParse(File.ReadAllText(file), out int last) ? last : 0) % 999999 + 1;
            File.WriteAllText(file, trace.ToString());
            return trace;
        }
    }
}
