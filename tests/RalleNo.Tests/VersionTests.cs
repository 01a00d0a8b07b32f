/*
 * Checks GetDLLVersion's fixed answer and GetDeviceVersion, which reads a version from the
 * databases on the fixture's SQL server. One test spoils posysdb.taxinfo and then puts it back, so
 * the tests share that table's state.
 */
using System.Data.SqlClient;
using RalleNo.ElectronicInvoice;
using Xunit;

namespace RalleNo.Tests
{
    [Collection("StandIns")]
    public class VersionTests
    {
        private readonly StandInsFixture standIns;

        public VersionTests(StandInsFixture standIns)
        {
            this.standIns = standIns;
        }

        [Fact]
        public void GetDLLVersion_is_the_release_date()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            Assert.Equal("231023", invoice.GetDLLVersion());
        }

        // systype 1: the POS system's record in posysdb.taxinfo; else the device's record in sysdb.taxlog, found by the
        // Crypt of its serial (empty: the licence stand-in is unlicensed). Both data/posysdb.sql and data/sysdb-keys.sql.
        [Theory]
        [InlineData("1", "5.2.1")]
        [InlineData("0", "4.0.3")]
        public void GetDeviceVersion_reads_the_version_after_vrsn_in_the_decrypted_record(string systype, string version)
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // Only the server is passed, in SqlClient's host,port form.
            Assert.Equal(version, invoice.GetDeviceVersion(StandInsFixture.Server, systype));
        }

        [Fact]
        public void GetDeviceVersion_answers_a_record_it_cannot_decrypt()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            using (var con = new SqlConnection(standIns.Connection("posysdb")))
            {
                con.Open();
                // Every taxinfo row gets a d value that is not a valid record. Only the leading
                // "-" of the answer is checked, not the code after it.
                new SqlCommand("update taxinfo set d = 'not a record'", con).ExecuteNonQuery();
                try
                {
                    Assert.StartsWith("-", invoice.GetDeviceVersion(StandInsFixture.Server, "1"));
                }
                finally
                {
                    // This clears the rows and reloads data/posysdb.sql, so later tests in the
                    // collection see the original record. The schema itself is left as it is.
                    new SqlCommand("delete from taxinfo", con).ExecuteNonQuery();
                    standIns.Load("posysdb", standIns.Data("posysdb.sql"));
                }
            }
        }
    }
}
