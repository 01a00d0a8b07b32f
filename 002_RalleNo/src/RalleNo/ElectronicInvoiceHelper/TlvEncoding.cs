using System;
using System.IO;

namespace RalleNo.ElectronicInvoiceHelper
{
	// ZATCA's phase-1 QR fields: a one-byte tag, a one-byte length, then the value's bytes.
	public static class TlvEncoding
	{
		public static void WriteTag(Stream stream, int tag)
		{
			WriteByte(stream, tag, "tag");
		}

		public static void WriteLength(Stream stream, int length)
		{
			WriteByte(stream, length, "length");
		}

		public static void WriteValue(Stream stream, byte[] value, int length)
		{
			stream.Write(value, 0, length);
		}

		private static void WriteByte(Stream stream, int value, string name)
		{
			if (value < 0 || value > 255)
			{
				throw new ArgumentOutOfRangeException(name, value, "A TLV " + name + " must fit in one byte (0-255).");
			}
			stream.WriteByte((byte)value);
		}
	}
}
