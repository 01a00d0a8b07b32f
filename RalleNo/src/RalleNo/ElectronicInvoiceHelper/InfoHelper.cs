using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Dapper;
using RalleNo.ZatcaApiModel;

namespace RalleNo.ElectronicInvoiceHelper
{
	/// <summary>
	/// Most methods here report failure in the returned string instead of throwing: "0" or "ok"
	/// means success, anything else is the error text.
	/// </summary>
	public static class InfoHelper
	{
		// Successful ExecuteOpenSSL runs since the caller last set it to 0.
		public static int openSslRuns;

		// The one reading of the RALLENO_GATEWAY setting: when set, it replaces the scheme and host of a fixed service address.
		public static string Gateway(string url)
		{
			string gateway = Environment.GetEnvironmentVariable("RALLENO_GATEWAY");
			if (string.IsNullOrWhiteSpace(gateway))
			{
				return url;
			}
			// The path begins at the first '/' after the scheme's "://", so any port stays with
			// the host that the gateway replaces.
			int path = url.IndexOf('/', url.IndexOf("://", StringComparison.Ordinal) + 3);
			// TrimEnd avoids a double slash when the gateway ends in '/'; an address with no path
			// becomes the bare gateway.
			return gateway.TrimEnd('/') + (path < 0 ? "" : url.Substring(path));
		}

		public static string UpdateInvStatusInDatabase(string connection, string sql, object param)
		{
			try
			{
				using (IDbConnection db = new SqlConnection(connection))
				{
					db.Execute(sql, param);
				}
				return "0";
			}
			catch (Exception ex)
			{
				return "-999#UpdateInvStatusInDatabase#" + ex.Message;
			}
		}

		public static string CryptZatca(string text)
		{
			return Encrypt(text, "RalleNo.Zatca");
		}

		public static string DecryptZatca(string text)
		{
			return Decrypt(text, "RalleNo.Zatca");
		}

		public static string Crypt(string text)
		{
			return Encrypt(text, "RalleNo.Info");
		}

		public static string Decrypt(string text)
		{
			return Decrypt(text, "RalleNo.Info");
		}

		// AES-256-CBC with a key and IV drawn from the pass: the same text always gives the same cipher (Crypt's output is searched for).
		private static string Encrypt(string text, string pass)
		{
			// Null and empty both map to "", so an empty field round-trips as empty without
			// touching AES.
			if (string.IsNullOrEmpty(text))
			{
				return "";
			}
			using (var aes = MakeAes(pass))
			using (var enc = aes.CreateEncryptor())
			{
				byte[] plain = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		private static string Decrypt(string text, string pass)
		{
			if (string.IsNullOrEmpty(text))
			{
				return "";
			}
			using (var aes = MakeAes(pass))
			using (var dec = aes.CreateDecryptor())
			{
				// Text that is not Base64, or that was made with the other pass, throws here;
				// nothing in this method catches it.
				byte[] cipher = Convert.FromBase64String(text);
				return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
			}
		}

		private static Aes MakeAes(string pass)
		{
			var aes = Aes.Create();
			using (var sha = SHA256.Create())
			{
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(pass));
				// SHA-256 gives 32 bytes, which is the AES-256 key size; the IV takes only the
				// first 16, one AES block.
				aes.IV = sha.ComputeHash(Encoding.UTF8.GetBytes("IV." + pass)).Take(16).ToArray();
			}
			return aes;
		}

		// The QR (cac:AdditionalDocumentReference[ID=QR]) and the invoice hash (DigestValue of the signature's
		// invoiceSignedData reference) of a signed UBL; "0", or the parse error.
		public static Tuple<XmlNode, XmlNode, string> GetHashAndQrFrmUbl(string ubl)
		{
			try
			{
				var doc = new XmlDocument();
				// Whitespace is kept so the nodes returned still sit in the document exactly as
				// signed.
				doc.PreserveWhitespace = true;
				doc.LoadXml(ubl);
				var ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");
				ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
				ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
				ns.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
				// A missing element gives a null node with status "0", so callers must check the
				// nodes as well as the status.
				XmlNode qr = doc.SelectSingleNode("/*/cac:AdditionalDocumentReference[cbc:ID='QR']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject", ns);
				XmlNode hash = doc.SelectSingleNode("/*/ext:UBLExtensions//ds:SignedInfo/ds:Reference[@Id='invoiceSignedData']/ds:DigestValue", ns);
				return Tuple.Create(qr, hash, "0");
			}
			catch (Exception ex)
			{
				return Tuple.Create<XmlNode, XmlNode, string>(null, null, ex.Message);
			}
		}

		// keyOneLine: the PEM body without its BEGIN/END lines, on one line; keyFullData: the whole file.
		public static keysData ReadPrivateAndPublicKeyOneLine(string pemPath)
		{
			string full = File.ReadAllText(pemPath);
			// Splitting on both CR and LF handles Windows and Unix line endings alike.
			var body = full.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(l => l.Trim())
				.Where(l => l.Length > 0 && !l.StartsWith("-----"));
			return new keysData { keyOneLine = string.Concat(body), keyFullData = full };
		}

		// Sets key = value in [section] of an INI file (as openssl's -config reads it), adding the section or key if missing.
		public static void Write(string key, string value, string section, string file)
		{
			List<string> lines = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
			string entry = key + " = " + (value ?? "");
			int start = lines.FindIndex(l => l.Trim() == "[" + section + "]");
			if (start < 0)
			{
				lines.Add("[" + section + "]");
				lines.Add(entry);
			}
			else
			{
				int end = start + 1;
				// The section runs up to the next line starting with '[', so a new key lands at
				// the end of its own section.
				while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
				{
					end++;
				}
				// The count limits the search to the section's body; the key is the text before
				// the first '=', trimmed.
				int at = lines.FindIndex(start + 1, end - start - 1, l => l.Split('=')[0].Trim() == key);
				if (at >= 0)
				{
					lines[at] = entry;
				}
				else
				{
					lines.Insert(end, entry);
				}
			}
			File.WriteAllLines(file, lines);
		}

		// Puts the named file (openssl.exe and its DLLs) in the current folder, copied from beside this assembly.
		public static string copyDLL(string name)
		{
			try
			{
				string target = Path.Combine(Directory.GetCurrentDirectory(), name);
				// An existing file is never replaced, even if it differs from the one beside the
				// assembly.
				if (File.Exists(target))
				{
					return "0";
				}
				string source = Path.Combine(Path.GetDirectoryName(typeof(InfoHelper).Assembly.Location), name);
				if (!File.Exists(source))
				{
					return "-999#copyDLL#" + name + " not found in " + Path.GetDirectoryName(source);
				}
				File.Copy(source, target);
				return "0";
			}
			catch (Exception ex)
			{
				return "-999#copyDLL#" + ex.Message;
			}
		}

		// Runs openssl.exe of the current folder; "ok" (and openSslRuns counts it) when it exits with 0 and keyFile stands, else the error.
		public static string ExecuteOpenSSL(string arguments, string keyFile)
		{
			try
			{
				string folder = Directory.GetCurrentDirectory();
				if (Path.DirectorySeparatorChar == '/')
				{
					// Mono splits Arguments as a shell does, eating backslashes; Windows passes them on, as the callers' paths expect.
					arguments = arguments.Replace("\\", "\\\\");
				}
				var info = new ProcessStartInfo(Path.Combine(folder, "openssl.exe"), arguments)
				{
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					WorkingDirectory = folder
				};
				using (var process = Process.Start(info))
				{
					// Standard error is drained in the background while standard output is read,
					// so neither pipe can fill up and stall openssl.
					var error = process.StandardError.ReadToEndAsync();
					process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					if (process.ExitCode != 0)
					{
						string message = error.Result.Trim();
						return message.Length > 0 ? message : "openssl exit code " + process.ExitCode;
					}
					// Exit code 0 alone is not taken as success; the expected output file must
					// also exist.
					if (!File.Exists(keyFile))
					{
						return keyFile + " not found";
					}
					openSslRuns++;
					return "ok";
				}
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		public static string Base64Encode(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		public static string Base64Decode(string base64)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
		}
	}
}
