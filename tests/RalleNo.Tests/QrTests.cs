/*
 * Checks the two QR encoders of ElectronicInvoice. TLVutf8 returns Base64 of tag-length-value
 * bytes for five fields in tags 1 to 5, and TLVasci returns the same bytes as dashed uppercase
 * hex.
 */
using System;
using System.Text;
using RalleNo.ElectronicInvoice;
using Xunit;

namespace RalleNo.Tests
{
    public class QrTests
    {
        [Fact]
        public void TLVutf8_writes_the_five_phase_one_fields_as_tag_length_value()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            // The Arabic seller name is four characters but eight UTF-8 bytes, so the walk below
            // only lines up if each length byte counts bytes.
            byte[] tlv = Convert.FromBase64String(invoice.TLVutf8("شركة", "300000000000003", "2022-01-01T10:00:00Z", "115.00", "15.00"));
            string[] expected = { "شركة", "300000000000003", "2022-01-01T10:00:00Z", "115.00", "15.00" };
            int at = 0;
            for (int tag = 1; tag <= 5; tag++)
            {
                Assert.Equal(tag, tlv[at]);
                int length = tlv[at + 1];
                Assert.Equal(expected[tag - 1], Encoding.UTF8.GetString(tlv, at + 2, length));
                at += 2 + length;
            }
            // The walk must end exactly at the last byte of tag 5, with nothing after it.
            Assert.Equal(tlv.Length, at);
        }

        [Fact]
        public void TLVasci_writes_the_same_fields_as_dashed_hex()
        {
            IProbaDll invoice = new ElectronicInvoice.ElectronicInvoice();
            string hex = invoice.TLVasci("Shop", "300000000000003", "2022-01-01T10:00:00Z", "115.00", "15.00");
            // Here 04 is the length of "Shop" and 0F is 15, the length of the tax number, as
            // BitConverter prints them.
            Assert.StartsWith("01-04-53-68-6F-70-02-0F-33", hex);
            Assert.Equal(BitConverter.ToString(Convert.FromBase64String(invoice.TLVutf8("Shop", "300000000000003", "2022-01-01T10:00:00Z", "115.00", "15.00"))), hex);
        }
    }
}
