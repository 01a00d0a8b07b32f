/*
 * Tests the card-terminal paths: ElectronicInvoice's Intersoft and DalmetraAndroid calls, and
 * SpanInteg called directly. xUnit builds a new instance for each test, so each test points
 * RALLENO_TERMINALS at its own random port name and starts on an empty batch. Dispose puts back
 * the old value and deletes the two temp files kept for that port. Answers are '#'-separated
 * fields or error codes, and a port that is not listed gets a no-terminal code.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RalleNo.ElectronicInvoice;
using SpanapiWrapper;
using Xunit;

namespace RalleNo.Tests
{
    // The card terminals answer on the ports named in RALLENO_TERMINALS; each test gets its own port (its own batch).
    public class TerminalTests : IDisposable
    {
        /// <summary>
        /// This name is never put in RALLENO_TERMINALS, so no terminal answers on it.
        /// </summary>
        private const string NoTerminal = "COM97";
        /// <summary>
        /// The name is "T" followed by eight uppercase hex digits, unique to each test.
        /// </summary>
        private readonly string port = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        /// <summary>
        /// The initializer runs before the constructor body, so this holds the value from before
        /// the overwrite.
        /// </summary>
        private readonly string terminals = Environment.GetEnvironmentVariable("RALLENO_TERMINALS");

        public TerminalTests()
        {
            Environment.SetEnvironmentVariable("RALLENO_TERMINALS", port);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RALLENO_TERMINALS", terminals);
            // File.Delete does not throw on a missing file, so a test that never reached the
            // terminal still cleans up.
            File.Delete(Path.Combine(Path.GetTempPath(), "spanapi_" + port + ".txt"));
            File.Delete(Path.Combine(Path.GetTempPath(), "ecr_" + port + ".seq"));
        }

        [Fact]
        public void IntersoftCheckPort_answers_0_on_a_terminal_and_2_without()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // Surrounding spaces and lower case do not stop the port from matching.
            Assert.Equal(0, invoice.IntersoftCheckPort(" " + port.ToLowerInvariant() + " "));
            Assert.Equal(2, invoice.IntersoftCheckPort(NoTerminal));
        }

        [Fact]
        public void IntersoftSendAmnt_returns_the_approved_sale_fields_in_order()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            string[] sale = invoice.IntersoftSendAmnt(port, "12.50").Split('#');
            var tid = new StringBuilder(64);
            var mid = new StringBuilder(64);
            // This asks SpanInteg for the same port's terminal id, which must equal field 5 of the
            // sale.
            Assert.Equal(0, new SpanInteg().GetTerminalParams(port, ref tid, ref mid));
            Assert.Equal(9, sale.Length);
            Assert.Matches("^[0-9]{6}$", sale[0]);
            Assert.Contains(sale[1] + "#" + sale[2], new[] { "P1#mada", "VC#VISA", "MC#MasterCard" });
            Assert.Equal("000", sale[3]);
            // The value is six digits, then 000001, marking the first sale of this test's new
            // batch.
            Assert.Matches("^[0-9]{6}000001$", sale[4]);
            Assert.Equal(tid.ToString(), sale[5]);
            Assert.Matches("^20[0-9]{12}$", sale[6]);
            // "12.50" comes back as "12.5".
            Assert.Equal("12.5", sale[7]);
            // The first six and last four digits are kept and the rest are starred.
            Assert.Matches(@"^[0-9]{6}\*+[0-9]{4}$", sale[8]);
        }

        [Fact]
        public void IntersoftSendAmnt_declines_a_non_positive_amount_and_refuses_a_port_without_terminal()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // A zero amount is declined with -2#13 in place of the nine fields, and a port without
            // a terminal gives a bare -1.
            Assert.Equal("-2#13", invoice.IntersoftSendAmnt(port, "0"));
            Assert.Equal("-1", invoice.IntersoftSendAmnt(NoTerminal, "10"));
        }

        [Fact]
        public void IntersoftGetLastTrans_returns_the_port_last_sale_or_its_error_code()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // With no sale yet on the port the answer is -4; with no terminal it is -2.
            Assert.Equal("-4", invoice.IntersoftGetLastTrans(port));
            Assert.Equal("-2", invoice.IntersoftGetLastTrans(NoTerminal));
            string sale = invoice.IntersoftSendAmnt(port, "7.25");
            Assert.Equal(sale, invoice.IntersoftGetLastTrans(port));
            invoice.IntersoftSendAmnt(port, "-3");
            // The declined -3 sale replaces the approved one as the last transaction.
            Assert.Equal("-2#13", invoice.IntersoftGetLastTrans(port));
        }

        [Fact]
        public void DalmetraAndroidCheckPort_answers_0_on_a_terminal_and_minus_2_without()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // Unlike IntersoftCheckPort, the missing terminal here gives -2, not 2.
            Assert.Equal(0, invoice.DalmetraAndroidCheckPort(port));
            Assert.Equal(-2, invoice.DalmetraAndroidCheckPort(NoTerminal));
        }

        [Fact]
        public void DalmetraAndroidSendAmnt_cuts_the_terminal_record_into_its_fields()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            string[] sale = invoice.DalmetraAndroidSendAmnt("POS1", "INV-9", port, "12.5").Split('#');
            // The fields are fixed-width and keep their padding. The amount 12.5 becomes
            // 000000001250, counted in hundredths over twelve digits.
            Assert.Equal(new[] { "000", "APPROVED  ", "000000001250", "SAR", new string('0', 20), "+   " }, sale.Take(6));
            Assert.Matches("^[0-9]{10}$", sale[6]);
            Assert.Matches("^[0-9]{6}$", sale[7]);
            Assert.Equal("    ", sale[8]);
            Assert.Equal("000001", sale[9]);
            Assert.Matches("^[0-9A-F]{12}$", sale[10]);
            Assert.Equal("APPROVED        ", sale[11]);
            string[] declined = invoice.DalmetraAndroidSendAmnt("POS1", "INV-10", port, "0").Split('#');
            Assert.Equal(new[] { "013", "DECLINED  ", "000000000000" }, declined.Take(3));
            // The declined sale still takes the next sequence number, 000002.
            Assert.Equal("000002", declined[9]);
            Assert.Equal("INVALID AMOUNT  ", declined[11]);
            // Without a terminal, the whole answer is one message rather than fields.
            Assert.Equal("-3 No terminal answers on port " + NoTerminal, invoice.DalmetraAndroidSendAmnt("POS1", "INV-11", NoTerminal, "10"));
        }

        // SpanInteg's calls RalleNo does not make: the result length each Mada/Recon call reads back through its pointer,
        // claims, reconciliation (which closes the batch) and its result.
        [Fact]
        public void SpanInteg_reconciles_the_open_batch_and_reports_lengths_claims_and_result()
        {
            var spi = new SpanInteg();
            var xml = new StringBuilder(10240);
            int length = -1;
            // The call without a port lands in the same batch, since the reconciliation below
            // counts two sales, 10.00 and 5.25.
            Assert.Equal(0, spi.PerformMadaEcrTrx("SALE", "", "10.00", "", ref xml, ref length));
            // The length is the UTF-8 byte count of the XML.
            Assert.Equal(Encoding.UTF8.GetByteCount(xml.ToString()), length);
            Assert.Equal(0, spi.PerformMadaEcrTrx(port, "SALE", "", "5.25", "", ref xml, ref length));
            Assert.Equal(Encoding.UTF8.GetByteCount(xml.ToString()), length);
            string sale = xml.ToString();
            string rrn = Regex.Match(sale, "<RRN>(.*)</RRN>").Groups[1].Value;
            Assert.Equal(0, spi.GetMadaTransactionResult(ref xml, ref length));
            Assert.Equal(sale, xml.ToString());
            Assert.Equal(Encoding.UTF8.GetByteCount(sale), length);
            // Resetting the length makes the next assertion prove that this overload writes it
            // too.
            length = -1;
            Assert.Equal(0, spi.GetMadaTransactionResult(port, ref xml, ref length));
            Assert.Equal(Encoding.UTF8.GetByteCount(sale), length);
            var claims = new StringBuilder(16);
            Assert.Equal(0, spi.CheckClaim(ref claims));
            Assert.Equal("2", claims.ToString());
            var f = new StringBuilder[10];
            for (int i = 0; i < f.Length; i++)
            {
                f[i] = new StringBuilder(64);
            }
            // Claim 2 is the second sale, the one made on the port, so its second field is that
            // sale's RRN. Claim 3 does not exist.
            Assert.Equal(0, spi.GetClaimCopyByNumber(ref f[0], ref f[1], ref f[2], ref f[3], ref f[4], ref f[5], ref f[6], ref f[7], ref f[8], ref f[9], "2"));
            Assert.Equal(rrn, f[1].ToString());
            Assert.Equal((int)ReturnCode.API_FAILED, spi.GetClaimCopyByNumber(ref f[0], ref f[1], ref f[2], ref f[3], ref f[4], ref f[5], ref f[6], ref f[7], ref f[8], ref f[9], "3"));

            var recon = new StringBuilder(10240);
            int reconLength = -1;
            Assert.Equal(0, spi.GetMadaRecon(port, ref recon, ref reconLength));
            Assert.Equal(Encoding.UTF8.GetByteCount(recon.ToString()), reconLength);
            // 10.00 plus 5.25 gives 15.25 over two sales.
            Assert.Contains("<TotalCount>2</TotalCount><TotalAmount>15.25</TotalAmount>", recon.ToString());
            var status = new StringBuilder(8);
            var stan = new StringBuilder(8);
            Assert.Equal(0, spi.GetRecResult(ref status, ref stan));
            Assert.Equal("00", status.ToString());
            // The STAN is 000003, the next number after the two sales.
            Assert.Equal("000003", stan.ToString());
            // Reconciliation closed the batch, so claims drop to 0 and the next reconciliation is
            // number 2 with no sales.
            Assert.Equal(0, spi.CheckClaim(ref claims));
            Assert.Equal("0", claims.ToString());
            Assert.Equal(0, spi.GetMadaRecon(ref recon, ref reconLength));
            Assert.Equal(Encoding.UTF8.GetByteCount(recon.ToString()), reconLength);
            Assert.Contains("<ReconNumber>2</ReconNumber>", recon.ToString());
            Assert.Contains("<TotalCount>0</TotalCount>", recon.ToString());
            // A port without a terminal gives API_NO_RESPONSE rather than API_FAILED.
            Assert.Equal((int)ReturnCode.API_NO_RESPONSE, spi.GetMadaRecon(NoTerminal, ref recon, ref reconLength));

            var version = new StringBuilder(64);
            int versionLength = -1;
            Assert.Equal(0, spi.GetVersion(ref version, ref versionLength));
            // This is compared with the character count, while the XML lengths above are byte
            // counts.
            Assert.Equal(version.Length, versionLength);
        }
    }
}
