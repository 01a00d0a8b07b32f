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
        public void GetDeviceVersion_reads_the_version_after_vrsn_in_the_decrypted_tax_info()
        {
            standIns.Load("posysdb");
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            Assert.Equal("", invoice.GetDeviceVersion(StandInsFixture.Server, "1"));
        }
    }
}
