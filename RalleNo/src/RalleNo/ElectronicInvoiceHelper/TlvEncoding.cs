using System.IO;

namespace RalleNo.ElectronicInvoiceHelper
{
	// ZATCA's phase-1 QR fields: a one-byte tag, a one-byte length, then the value's bytes.
	public static class TlvEncoding
	{
		public static void WriteTag(Stream stream, int tag)
		{
			// The cast keeps only the low byte, so tags or lengths above 255 are cut short.
			stream.WriteByte((byte)tag);
		}

		public static void WriteLength(Stream stream, int length)
		{
			stream.WriteByte((byte)length);
		}

		public static void WriteValue(Stream stream, byte[] value, int length)
		{
			stream.Write(value, 0, length);
		}
	}
}
