/*
 * Decodes a DER-encoded PKCS #7 receipt into an AppReceipt object. BerNode reads one
 * tag-length-value element from a shared byte array. It can also list the children of a
 * constructed element, or reread an element's content as a nested element. ParseReceipt runs the
 * steps in order: the outer ContentInfo, then SignedData, then the inner content. That inner
 * content must be an OCTET STRING holding a SET of attribute sequences, which AppReceipt and
 * InAppPurchaseReceipt map by numeric type. LoadReceiptFile adds file, genuineness and bundle
 * identifier checks on top and returns null on failure, while malformed input raises exceptions
 * from the parsers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using UnityEngine;

/*
 *	Parses App Receipt data.
 */

public static class IAP
{

#region BerNode, parse, LoadReceiptFile, DecodeTest

	/// <summary>
	/// Universal-class tag numbers from X.690. BerNode compares typeTag with these only when
	/// typeClass is 0. Format casts any universal tag to this enum, so a tag not listed here, such
	/// as 14, prints as the bare number.
	/// </summary>
	public enum BerUniTag : uint
	{
		EOC = 0,
		BOOLEAN = 1,
		INTEGER = 2,
		BIT_STRING = 3,
		OCTET_STRING = 4,
		NULL = 5,
		OID = 6,
		OBJ_DESC = 7,
		EXTERNAL = 8,
		REAL = 9,
		ENUMERATED = 10,
		UTF8_STRING = 12,
		RELATIVE_OID = 13,
		SEQUENCE = 16,
		SET = 17,
		NUMERIC_STRING = 18,
		PRINTABLE_STRING = 19,
		IA5_STRING = 22,
		UTCTime = 23,
	}

	/// <summary>
	/// One parsed element, with no bytes copied: every node, and every child from ReadConstruct,
	/// points into the same data array. offset and length locate the content octets that follow the
	/// header.
	/// </summary>
	public class BerNode
	{
		public byte[] data;
		public uint offset;
		public uint length;

		/// <summary>
		/// Top two bits of the identifier byte: 0 universal, 1 application, 2 context-specific, 3
		/// private.
		/// </summary>
		public uint typeClass;
		/// <summary>
		/// 1 when the content is itself a series of elements, 0 for a primitive value.
		/// </summary>
		public uint typeConstruct;
		public uint typeTag;

		public BerNode()
		{
		}

		/// <summary>
		/// Reads the identifier and length octets at cursor and records where the content starts.
		/// It returns the total element size (header plus content), so callers can step to the next
		/// sibling. maxlength bounds the whole element. Header bytes past the end of data raise an
		/// IndexOutOfRangeException from the array read.
		/// </summary>
		public uint Parse(byte[] _data, uint cursor, uint maxlength)
		{
			data = _data;

			// Kept so the bound check and the return value are measured from the first identifier
			// byte.
			uint start = cursor; // startを保存しておく

			// --- parse Type ---
			{
				uint byte0 = data[cursor++];

				typeClass = byte0 >> 6; // & 0b11000000
				typeConstruct = (byte0 >> 5) & 1; // & 0b00100000 (last bit.)
				typeTag = byte0 & 31; // & 0b00011111;

				// Low five bits of 31 mean the real tag number follows in base-128 bytes, where a
				// set top bit marks continuation. For 0x1F 0x87 0x05 the loop builds (7 << 7) | 5
				// = 901.
				if (typeTag == 31)
				{ // 31 is 'extended tag'.
					typeTag = 0;

					// tag num is separated by 7 bits.
					do
					{
						typeTag <<= 7;
						typeTag |= (uint)(data[cursor] & 127);
					} while ((data[cursor++] & 128) != 0);
				}
			}

			// --- parse Length ---
			{
				// The first length byte picks the form. 0x80 is rejected because every later step
				// needs a known end. Values below 0x80 are the length itself, and 0x81 and above
				// give the count of big-endian length bytes that follow.
				length = 0;

				// Read this byte. (Initial Octet)
				// The first bit, tell what length expression is used.
				if (data[cursor] == 128)
					throw new Exception("can't handle indefinite length");
				else if (data[cursor] < 128)
				{
					// Short Form. Expression of less than 127 is this.
					length = (uint)data[cursor++];
				}
				else
				{
					// Long Form.
					// The number of bytes occupied by Data indicated by length is stored
					int size = data[cursor++] & 127;

					// Example: 0x82 0x01 0x3F gives size 2, then length (0x01 << 8) | 0x3F = 319.
					while (size-- > 0)
						length = (uint)(length << 8 | data[cursor++]);
				}
			}

			// Rejects content that would run past the space the caller allowed, measured from
			// start, so a child cannot claim bytes beyond its parent.
			if (cursor + length > start + maxlength)
				throw new Exception("bad object length");

			offset = cursor;

			// Header size plus content size: for 30 82 01 3F the header is 4 bytes and the call
			// returns 323.
			return length + (cursor - start);
		}

		/// <summary>
		/// Rereads a node's content octets as exactly one nested element, as receipt attributes
		/// wrap a DER value inside an OCTET STRING. The nested element must fill that content
		/// exactly; any leftover or shortfall throws.
		/// </summary>
		public void Parse(BerNode node)
		{
			uint _cursor, _maxlength;

			// only used for parsing the actual value from BIT_STRING.
			if (node.IsUniType(BerUniTag.BIT_STRING))
			{
				// The first content byte of a BIT STRING counts unused trailing bits, so the
				// nested element starts one byte later and is one byte shorter.
				_cursor = node.offset + 1;
				_maxlength = node.length - 1;
			}
			else
			{
				_cursor = node.offset;
				_maxlength = node.length;
			}

			if (Parse(node.data, _cursor, _maxlength) != _maxlength)
				throw new Exception();
		}

		// Type Analysis
		public bool IsType(uint berClass, uint berConstruct, uint berTag)
		{
			return this.typeClass == berClass && this.typeConstruct == berConstruct && this.typeTag == berTag;
		}

		public bool IsUniType(BerUniTag type)
		{
			// Ignores typeConstruct, so callers that need a constructed SET or SEQUENCE also test
			// IsConstruct.
			return this.typeClass == 0 && this.typeTag == (uint)type;
		}

		// Constructed type often have nested structures.
		public bool IsConstruct()
		{
			return this.typeConstruct != 0;
		}

		// Read Data

		public string ReadString()
		{
			// UTF8String, PrintableString and UTCTime content is decoded as UTF-8, and IA5String
			// as ASCII. Any other type returns null, which Format takes as the cue to try the
			// integer and OID readers.
			if (typeClass == 0 && (typeTag == 12 || typeTag == 19 || typeTag == 23))
			{
				return Encoding.UTF8.GetString(data, (int)offset, (int)length);
			}

			if (IsUniType(BerUniTag.IA5_STRING))
			{
				return Encoding.ASCII.GetString(data, (int)offset, (int)length);
			}
            
			return null;
		}

		public long ReadInt()
		{
			// Combines the content bytes big-endian with no sign extension: 0x01 0x00 gives 256, a
			// single 0xFF gives 255, and empty content gives 0.
			long val = 0;

			for (int n = 0; n < length; n++)
				val = (val << 8) | data[offset + n];

			return val;
		}

		public byte[] ReadRaw()
		{
			// Returns a copy, so changing the result does not touch the shared data array.
			byte[] newArray = (byte[])new byte[this.length];
			System.Array.Copy(data, offset, newArray, 0, this.length);
			return newArray;
		}

		/// <summary>
		/// Parses siblings back to back from offset to the end of the content. Each Parse call is
		/// bounded by the bytes left, so a child that overruns the parent throws. Empty content
		/// yields an empty array.
		/// </summary>
		public BerNode[] ReadConstruct()
		{
			var lst = new List<BerNode>();

			uint _end = offset + length;
			uint _cursor = offset;

			while (_cursor < _end)
			{
				BerNode node = new BerNode();
				_cursor += node.Parse(data, _cursor, _end - _cursor);

				lst.Add(node);
			}

			return lst.ToArray();
		}

		public string ReadOID()
		{
			// The first byte packs the first two arcs as 40 * X + Y: for 0x2A (42) first is 2 and
			// second is 1, giving "1.2". Later bytes are base-128 groups, and a clear top bit ends
			// each arc, so 0x86 0x48 appends (6 << 7) | 72 = 840.
			int first = data[offset] % 40;
			int second = (data[offset] - first) / 40;

			// if unsure, see Ref X.690 - 8.19.  Subidentifiers
			var text = string.Format("{0}.{1}", second, first);

			uint subID = 0; // OID may have subidentifiers

			for (var n = 1; n < length; n++)
			{
				subID = (uint)((subID << 7) | (uint)data[offset + n] & 127); // 0x7F, 7 bits per subidentifier.

				// last bit not set.  finish subidentifier, reset and move on.
				if (data[offset + n] < 128)
				{
					text = text + "." + subID;
					subID = 0;
				}
			}

			return text;
		}

		/// <summary>
		/// Builds an indented text dump of this node and, for constructed nodes, of every
		/// descendant one tab deeper.
		/// </summary>
		public string Format(int indent)
		{
			string str = String.Empty;
			for (int n = 0; n < indent; n++)
				str += "\t";

			if (typeClass == 0)
			{
				str += string.Format("[{0}] ({1} bytes)", ((BerUniTag)typeTag).ToString(), length);

				// try parsing string.
				string tmp = this.ReadString();
				if (tmp != null)
					str += " \"" + tmp + "\"";
				else
				{
					// try parsing int.
					if (typeTag == 2)
					{
						// Integers of up to 8 bytes fit in a long and print as a number; longer
						// ones print as hex bytes.
						if (length <= 8)
							str += " " + ReadInt();
						else
						{
							for (var n = 0; n < length; n++)
								str += " 0x" + data[offset + n].ToString("X2") + ",";
						}
					}
					else if (typeTag == 6) // oid
					{
						str += " " + ReadOID();
					}
				}

				str += "\n";
			}
			else
				str += String.Format("[{0}:{1}:{2}] ({3} bytes)\n", typeClass, typeConstruct, typeTag, length);

			// If this data are constructed. I rely to Format recursively
			if (typeConstruct != 0)
			{
				var children = ReadConstruct();
				foreach (var child in children)
					str += child.Format(indent + 1);
			}

			return str;
		}
	}

	/// <summary>
	/// Returns null when the path is null or missing, or when Application.genuine is unavailable or
	/// false. It also returns null when ParseReceipt throws, or when the parsed bundle_id string
	/// does not equal Application.identifier.
	/// </summary>
	public static AppReceipt LoadReceiptFile(string path)
	{
		if (path == null || !File.Exists(path))
			return null;

		// Parsing is skipped entirely unless the platform can report genuineness and reports the
		// app as genuine.
		if (!Application.genuineCheckAvailable || !Application.genuine)
			return null;
		else
		{
			var rawreceiptdata = File.ReadAllBytes(path);
			AppReceipt receipt = null;

			if (rawreceiptdata != null)
			{
				try
				{
					// Parses the whole file from offset 0. An exception from ParseReceipt is
					// swallowed by the empty catch, and receipt stays null.
					receipt = ParseReceipt(rawreceiptdata, 0, (uint)rawreceiptdata.Length);
					if (!receipt.bundle_id.Equals(Application.identifier))
						receipt = null;
				}
				catch
				{ }
			}

			return receipt;
		}
	}

	/// <summary>
	/// Base64 text that DecodeTest decodes and parses; it is private, and nothing else in IAP reads
	/// it.
	/// </summary>
	const string encodedReceipt = "MIITogYJKoZIhvcNAQcCoIITkzCCE48CAQExCzAJBgUrDgMCGgUAMIIDUwYJKoZIhvcNAQcBoIIDRASCA0AxggM8MAoCAQgCAQEEAhYAMAoCARQCAQEEAgwAMAsCAQECAQEEAwIBADALAgELAgEBBAMCAQAwCwIBDgIBAQQDAgFNMAsCAQ8CAQEEAwIBADALAgEQAgEBBAMCAQAwCwIBGQIBAQQDAgEDMAwCAQoCAQEEBBYCNCswDQIBAwIBAQQFDAMxLjAwDQIBDQIBAQQFAgMBOOYwDQIBEwIBAQQFDAMxLjAwDgIBCQIBAQQGAgRQMjMxMBgCAQQCAQIEECMEIFfkglohlkd9n0AxaFEwGwIBAAIBAQQTDBFQcm9kdWN0aW9uU2FuZGJveDAcAgEFAgEBBBTP9CIhv+BrAXHUNlEdbc0eElfaNDAeAgEMAgEBBBYWFDIwMTUtMDQtMjBUMDc6MDE6NTFaMB4CARICAQEEFhYUMjAxMy0wOC0wMVQwNzowMDowMFowKQIBAgIBAQQhDB9jb20uc3B1bmdlZ2FtZXMuY2FydG9vbnN1cnZpdm9yMDYCAQcCAQEELous0rBFV6DaMpK9hGYv0piVDqpU74cln3Aia7mfXmHIgXRiOrc2wYHupESpUOswQAIBBgIBAQQ4oUw/XrrUK3J4ydGKA24lpyb01Lt+nNYM0zC0ZAGuBqS4BRFt8NjSdJgcBIHL7cTgxrlY3BWhObUwggFNAgERAgEBBIIBQzGCAT8wCwICBqwCAQEEAhYAMAsCAgatAgEBBAIMADALAgIGsAIBAQQCFgAwCwICBrICAQEEAgwAMAsCAgazAgEBBAIMADALAgIGtAIBAQQCDAAwCwICBrUCAQEEAgwAMAsCAga2AgEBBAIMADAMAgIGpQIBAQQDAgEBMAwCAgarAgEBBAMCAQAwDAICBq4CAQEEAwIBADAMAgIGrwIBAQQDAgEAMAwCAgaxAgEBBAMCAQAwEwICBqYCAQEECgwIU2Vhc29uXzIwGwICBqcCAQEEEgwQMTAwMDAwMDE1MjI5NDI4NTAbAgIGqQIBAQQSDBAxMDAwMDAwMTUyMjk0Mjg1MB8CAgaoAgEBBBYWFDIwMTUtMDQtMjBUMDc6MDE6NDhaMB8CAgaqAgEBBBYWFDIwMTUtMDQtMjBUMDc6MDE6NDRaoIIOVTCCBWswggRToAMCAQICCBhZQyFydJz8MA0GCSqGSIb3DQEBBQUAMIGWMQswCQYDVQQGEwJVUzETMBEGA1UECgwKQXBwbGUgSW5jLjEsMCoGA1UECwwjQXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMxRDBCBgNVBAMMO0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MB4XDTEwMTExMTIxNTgwMVoXDTE1MTExMTIxNTgwMVoweDEmMCQGA1UEAwwdTWFjIEFwcCBTdG9yZSBSZWNlaXB0IFNpZ25pbmcxLDAqBgNVBAsMI0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zMRMwEQYDVQQKDApBcHBsZSBJbmMuMQswCQYDVQQGEwJVUzCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBALaTwrcPJF7t0jRI6IUF4zOUZlvoJze/e0NJ6/nJF5czczJJSshvaCkUuJSm9GVLO0fX0SxmS7iY2bz1ElHL5i+p9LOfHOgo/FLAgaLLVmKAWqKRrk5Aw30oLtfT7U3ZrYr78mdI7Ot5vQJtBFkY/4w3n4o38WL/u6IDUIcK1ZLghhFeI0b14SVjK6JqjLIQt5EjTZo/g0DyZAla942uVlzU9bRuAxsEXSwbrwCZF9el+0mRzuKhETFeGQHA2s5Qg17I60k7SRoq6uCfv9JGSZzYq6GDYWwPwfyzrZl1Kvwjm+8iCOt7WRQRn3M0Lea5OaY79+Y+7Mqm+6uvJt+PiIECAwEAAaOCAdgwggHUMAwGA1UdEwEB/wQCMAAwHwYDVR0jBBgwFoAUiCcXCam2GGCL7Ou69kdZxVJUo7cwTQYDVR0fBEYwRDBCoECgPoY8aHR0cDovL2RldmVsb3Blci5hcHBsZS5jb20vY2VydGlmaWNhdGlvbmF1dGhvcml0eS93d2RyY2EuY3JsMA4GA1UdDwEB/wQEAwIHgDAdBgNVHQ4EFgQUdXYkomtiDJc0ofpOXggMIr9z774wggERBgNVHSAEggEIMIIBBDCCAQAGCiqGSIb3Y2QFBgEwgfEwgcMGCCsGAQUFBwICMIG2DIGzUmVsaWFuY2Ugb24gdGhpcyBjZXJ0aWZpY2F0ZSBieSBhbnkgcGFydHkgYXNzdW1lcyBhY2NlcHRhbmNlIG9mIHRoZSB0aGVuIGFwcGxpY2FibGUgc3RhbmRhcmQgdGVybXMgYW5kIGNvbmRpdGlvbnMgb2YgdXNlLCBjZXJ0aWZpY2F0ZSBwb2xpY3kgYW5kIGNlcnRpZmljYXRpb24gcHJhY3RpY2Ugc3RhdGVtZW50cy4wKQYIKwYBBQUHAgEWHWh0dHA6Ly93d3cuYXBwbGUuY29tL2FwcGxlY2EvMBAGCiqGSIb3Y2QGCwEEAgUAMA0GCSqGSIb3DQEBBQUAA4IBAQCgO/GHvGm0t4N8GfSfxAJk3wLJjjFzyxw+3CYHi/2e8+2+Q9aNYS3k8NwWcwHWNKNpGXcUv7lYx1LJhgB/bGyAl6mZheh485oSp344OGTzBMtf8vZB+wclywIhcfNEP9Die2H3QuOrv3ds3SxQnICExaVvWFl6RjFBaLsTNUVCpIz6EdVLFvIyNd4fvNKZXcjmAjJZkOiNyznfIdrDdvt6NhoWGphMhRvmK0UtL1kaLcaa1maSo9I2UlCAIE0zyLKa1lNisWBS8PX3fRBQ5BK/vXG+tIDHbcRvWzk10ee33oEgJ444XIKHOnNgxNbxHKCpZkR+zgwomyN/rOzmoDvdMIIEIzCCAwugAwIBAgIBGTANBgkqhkiG9w0BAQUFADBiMQswCQYDVQQGEwJVUzETMBEGA1UEChMKQXBwbGUgSW5jLjEmMCQGA1UECxMdQXBwbGUgQ2VydGlmaWNhdGlvbiBBdXRob3JpdHkxFjAUBgNVBAMTDUFwcGxlIFJvb3QgQ0EwHhcNMDgwMjE0MTg1NjM1WhcNMTYwMjE0MTg1NjM1WjCBljELMAkGA1UEBhMCVVMxEzARBgNVBAoMCkFwcGxlIEluYy4xLDAqBgNVBAsMI0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zMUQwQgYDVQQDDDtBcHBsZSBXb3JsZHdpZGUgRGV2ZWxvcGVyIFJlbGF0aW9ucyBDZXJ0aWZpY2F0aW9uIEF1dGhvcml0eTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAMo4VKbLVqrIJDlI6Yzu7F+4fyaRvDRTes58Y4Bhd2RepQcjtjn+UC0VVlhwLX7EbsFKhT4v8N6EGqFXya97GP9q+hUSSRUIGayq2yoy7ZZjaFIVPYyK7L9rGJXgA6wBfZcFZ84OhZU3au0Jtq5nzVFkn8Zc0bxXbmc1gHY2pIeBbjiP2CsVTnsl2Fq/ToPBjdKT1RpxtWCcnTNOVfkSWAyGuBYNweV3RY1QSLorLeSUheHoxJ3GaKWwo/xnfnC6AllLd0KRObn1zeFM78A7SIym5SFd/Wpqu6cWNWDS5q3zRinJ6MOL6XnAamFnFbLw/eVovGJfbs+Z3e8bY/6SZasCAwEAAaOBrjCBqzAOBgNVHQ8BAf8EBAMCAYYwDwYDVR0TAQH/BAUwAwEB/zAdBgNVHQ4EFgQUiCcXCam2GGCL7Ou69kdZxVJUo7cwHwYDVR0jBBgwFoAUK9BpR5R2Cf70a40uQKb3R01/CF4wNgYDVR0fBC8wLTAroCmgJ4YlaHR0cDovL3d3dy5hcHBsZS5jb20vYXBwbGVjYS9yb290LmNybDAQBgoqhkiG92NkBgIBBAIFADANBgkqhkiG9w0BAQUFAAOCAQEA2jIAlsVUlNM7gjdmfS5o1cPGuMsmjEiQzxMkakaOY9Tw0BMG3djEwTcV8jMTOSYtzi5VQOMLA6/6EsLnDSG41YDPrCgvzi2zTq+GGQTG6VDdTClHECP8bLsbmGtIieFbnd5G2zWFNe8+0OJYSzj07XVaH1xwHVY5EuXhDRHkiSUGvdW0FY5e0FmXkOlLgeLfGK9EdB4ZoDpHzJEdOusjWv6lLZf3e7vWh0ZChetSPSayY6i0scqP9Mzis8hH4L+aWYP62phTKoL1fGUuldkzXfXtZcwxN8VaBOhr4eeIA0p1npsoy0pAiGVDdd3LOiUjxZ5X+C7O0qmSXnMuLyV1FTCCBLswggOjoAMCAQICAQIwDQYJKoZIhvcNAQEFBQAwYjELMAkGA1UEBhMCVVMxEzARBgNVBAoTCkFwcGxlIEluYy4xJjAkBgNVBAsTHUFwcGxlIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MRYwFAYDVQQDEw1BcHBsZSBSb290IENBMB4XDTA2MDQyNTIxNDAzNloXDTM1MDIwOTIxNDAzNlowYjELMAkGA1UEBhMCVVMxEzARBgNVBAoTCkFwcGxlIEluYy4xJjAkBgNVBAsTHUFwcGxlIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MRYwFAYDVQQDEw1BcHBsZSBSb290IENBMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA5JGpCR+R2x5HUOsF7V55hC3rNqJXTFXsixmJ3vlLbPUHqyIwAugYPvhQCdN/QaiY+dHKZpwkaxHQo7vkGyrDH5WeegykR4tb1BY3M8vED03OFGnRyRly9V0O1X9fm/IlA7pVj01dDfFkNSMVSxVZHbOU9/acns9QusFYUGePCLQg98usLCBvcLY/ATCMt0PPD5098ytJKBrI/s61uQ7ZXhzWyz21Oq30Dw4AkguxIRYudNU8DdtiFqujcZJHU1XBry9Bs/j743DN5qNMRX4fTGtQlkGJxHRiCxCDQYczioGxMFjsWgQyjGizjx3eZXP/Z15lvEnYdp8zFGWhd5TJLQIDAQABo4IBejCCAXYwDgYDVR0PAQH/BAQDAgEGMA8GA1UdEwEB/wQFMAMBAf8wHQYDVR0OBBYEFCvQaUeUdgn+9GuNLkCm90dNfwheMB8GA1UdIwQYMBaAFCvQaUeUdgn+9GuNLkCm90dNfwheMIIBEQYDVR0gBIIBCDCCAQQwggEABgkqhkiG92NkBQEwgfIwKgYIKwYBBQUHAgEWHmh0dHBzOi8vd3d3LmFwcGxlLmNvbS9hcHBsZWNhLzCBwwYIKwYBBQUHAgIwgbYagbNSZWxpYW5jZSBvbiB0aGlzIGNlcnRpZmljYXRlIGJ5IGFueSBwYXJ0eSBhc3N1bWVzIGFjY2VwdGFuY2Ugb2YgdGhlIHRoZW4gYXBwbGljYWJsZSBzdGFuZGFyZCB0ZXJtcyBhbmQgY29uZGl0aW9ucyBvZiB1c2UsIGNlcnRpZmljYXRlIHBvbGljeSBhbmQgY2VydGlmaWNhdGlvbiBwcmFjdGljZSBzdGF0ZW1lbnRzLjANBgkqhkiG9w0BAQUFAAOCAQEAXDaZTC14t+2Mm9zzd5vydtJ3ME/BH4WDhRuZPUc38qmbQI4s1LGQEti+9HOb7tJkD8t5TzTYoj75eP9ryAfsfTmDi1Mg0zjEsb+aTwpr/yv8WacFCXwXQFYRHnTTt4sjO0ej1W8k4uvRt3DfD0XhJ8rxbXjt57UXF6jcfiI1yiXV2Q/Wa9SiJCMR96Gsj3OBYMYbWwkvkrL4REjwYDieFfU9JmcgijNq9w2Cz97roy/5U2pbZMBjM3f3OgcsVuvaDyEO2rpzGU+12TZ/wYdV2aeZuTJC+9jVcZ5+oVK3G72TQiQSKscPHbZNnF5jyEuAF1CqitXa5PzQCQc3sHV1ITGCAcswggHHAgEBMIGjMIGWMQswCQYDVQQGEwJVUzETMBEGA1UECgwKQXBwbGUgSW5jLjEsMCoGA1UECwwjQXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMxRDBCBgNVBAMMO0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zIENlcnRpZmljYXRpb24gQXV0aG9yaXR5AggYWUMhcnSc/DAJBgUrDgMCGgUAMA0GCSqGSIb3DQEBAQUABIIBAKPWWia7JnGXWCkK6p7NSk+fuhl7AjOgOF7tjJDi88J3jXVFfZPVw/yeB3uQmV3a8zKffz7UIs7jFgqNrjAQUxOT7T6XDp20wEWvCSQY+l57cyhP1T+F1kxnbQrCPllyeBl8LHaEEdg3hjOrDzu66z6gM7TDAnLEIq76P9qM/sWUTfcrRziELICkbqOYnN9u8zsXEA5//G+wCFcGdXddQb1FZ8EZbMOr15MOkAd0Fbw/oiUZL5Ktk2HDr3tqkzMLabi5cvBOKz6nD7b6kSuA8MCjYYLz67k6dwgVo0GN8HjShlumRG+nAQnXoShWTgW4fV2PciiUe3cvaDoe5igEU1Q=";

	/// <summary>
	/// Runs the full parse on the embedded constant and discards the result, so it only shows
	/// whether parsing throws. Unlike LoadReceiptFile, it neither catches exceptions nor checks the
	/// bundle identifier.
	/// </summary>
	public static void DecodeTest()
	{
		byte[] rawreceiptdata = Convert.FromBase64String(encodedReceipt);
		ParseReceipt(rawreceiptdata, 0, (uint)rawreceiptdata.Length);
	}
#endregion

#region PKCS
	/// <summary>
	/// Expects a SEQUENCE holding a content-type OID and a context-specific [0] constructed
	/// wrapper. That wrapper must hold exactly one element, which becomes content.
	/// </summary>
	class PKCS7ContentInfo
	{
		public byte[] oid;
		public BerNode content;

		public PKCS7ContentInfo()
		{
		}

		public void Parse(BerNode node)
		{
			// sun.security.pkcs.ContentInfo.class
			if (!node.IsConstruct() || !node.IsUniType(BerUniTag.SEQUENCE))
				throw new Exception();

			BerNode[] nodes = node.ReadConstruct();

			// sun.security.util.ObjectIdentifier
			if (!nodes[0].IsUniType(BerUniTag.OID) || !nodes[1].IsType((uint)2, (uint)1, (uint)0))
				throw new Exception();

			// The OID is kept as raw bytes rather than a dotted string, and this class does not
			// check which content type it names.
			this.oid = nodes[0].ReadRaw();

			BerNode[] contentnodes = nodes[1].ReadConstruct();

			if (contentnodes.Length != 1)
				throw new Exception();

			this.content = contentnodes[0];
		}
	}


	class PKCS7SignedData
	{
		public PKCS7ContentInfo contentInfo;

		public PKCS7SignedData()
		{
		}

		public void Parse(BerNode node)
		{
			if (!node.IsConstruct() || !node.IsUniType(BerUniTag.SEQUENCE))
				throw new Exception();

			BerNode[] nodes = node.ReadConstruct();

			// PKCS7SignedData ::= SEQUENCE

			//  Skip version, digestAlgorithmIds, [certificates], [crls], signerInfos

			contentInfo = new PKCS7ContentInfo();
			// Takes the third child of the SignedData sequence, after version and digest
			// algorithms, as the encapsulated ContentInfo. Certificates and signer data are not
			// read, and fewer than three children throws an IndexOutOfRangeException.
			contentInfo.Parse(nodes[2]);
		}
	}
#endregion

#region AppReceipt

	/// <summary>
	/// One receipt field: a SEQUENCE of INTEGER type, INTEGER version and OCTET STRING value. The
	/// value stays an unparsed node until ReadInt or ReadString unwraps the inner DER element.
	/// </summary>
	class AppReceiptAttribute
	{
		public long type;
		public long version;
		public BerNode value;

		public AppReceiptAttribute()
		{
		}

		public void Parse(BerNode node)
		{
			if (!node.IsConstruct() || !node.IsUniType(BerUniTag.SEQUENCE))
				throw new Exception();

			BerNode[] nodes = node.ReadConstruct();

			// Children after the third are ignored; fewer than three throws an
			// IndexOutOfRangeException.
			if (!nodes[0].IsUniType(BerUniTag.INTEGER) || !nodes[1].IsUniType(BerUniTag.INTEGER) || !nodes[2].IsUniType(BerUniTag.OCTET_STRING))
				throw new Exception();

			this.type = nodes[0].ReadInt();
			this.version = nodes[1].ReadInt();

			this.value = nodes[2];
		}

		public long ReadInt()
		{
			BerNode node = new BerNode();
			node.Parse(this.value);

			if (!node.IsUniType(BerUniTag.INTEGER))
				throw new Exception();

			return node.ReadInt();
		}

		/// <summary>
		/// Accepts only UTF8String or IA5String inside the value. Other inner types throw, even
		/// those BerNode.ReadString could decode.
		/// </summary>
		public string ReadString()
		{
			BerNode node = new BerNode();
			node.Parse(this.value);

			// 12
			if (!node.IsUniType(BerUniTag.UTF8_STRING) && !node.IsUniType(BerUniTag.IA5_STRING))
				throw new Exception();

			return node.ReadString();
		}
	}

	public class InAppPurchaseReceipt
	{
		public long quantity;
		public string product_id;
		public string transaction_id;
		public string purchase_date;
		public string original_transaction_id;
		public string original_purchase_date;
    public string vendorIdentifier;

		public InAppPurchaseReceipt()
		{
		}

		/// <summary>
		/// payload is a type 17 attribute's OCTET STRING, whose content must be a SET of
		/// attributes. Types 1701 to 1706 fill the matching fields, and unknown types are skipped.
		/// A repeated type overwrites the earlier value. vendorIdentifier is not filled here.
		/// </summary>
		public void Parse(BerNode payload)
		{
			BerNode node = new BerNode();
			node.Parse(payload);

			if (!node.IsUniType(BerUniTag.SET))
				throw new Exception();

			var children = node.ReadConstruct();
			foreach (var child in children)
			{
				var attr = new AppReceiptAttribute();
				attr.Parse(child);

				if (attr.type == 1701)
					this.quantity = attr.ReadInt();
				else if (attr.type == 1702)
					this.product_id = attr.ReadString();
				else if (attr.type == 1703)
					this.transaction_id = attr.ReadString();
				else if (attr.type == 1704)
					this.purchase_date = attr.ReadString();
				else if (attr.type == 1705)
					this.original_transaction_id = attr.ReadString();
				else if (attr.type == 1706)
					this.original_purchase_date = attr.ReadString();
			}
		}

		/// <summary>
		/// Fields never parsed are added as null values; vendorIdentifier is the only one left out
		/// when null.
		/// </summary>
		Dictionary<string, object> ToJsonObject()
		{
			var dict = new Dictionary<string, object>();
			dict.Add("quantity", this.quantity);
			dict.Add("product_id", this.product_id);
			dict.Add("transaction_id", this.transaction_id);
			dict.Add("purchase_date", this.purchase_date);
			dict.Add("original_transaction_id", this.original_transaction_id);
			dict.Add("original_purchase_date", this.original_purchase_date);

			if (this.vendorIdentifier != null)
				dict.Add("vendorIdentifier", this.vendorIdentifier);

			return dict;
		}

		/// <summary>
		/// MiniJSON writes quantity as a JSON number and unset string fields as null.
		/// </summary>
		public string ToJson() { return Json.Serialize(ToJsonObject()); }
	}

	public class AppReceipt
	{
		public string bundle_id;
		public string application_version;
		public string original_application_version;
		public byte[] opaque;
		public byte[] hash;
		public InAppPurchaseReceipt[] in_app;
		/// <summary>
		/// The complete array passed to ParseReceipt, not only the receipt payload.
		/// </summary>
		public byte[] raw;

		public AppReceipt()
		{
		}

		/// <summary>
		/// Each type 17 attribute adds one InAppPurchaseReceipt, in file order. Types 2, 3 and 19
		/// are read as strings, and types 4 and 5 keep the OCTET STRING bytes without unwrapping.
		/// Fields whose type never appears stay null, while in_app becomes an empty array.
		/// </summary>
		public void Parse(BerNode payload)
		{
			// https://developer.apple.com/library/mac/releasenotes/General/ValidateAppStoreReceipt/Chapters/ReceiptFields.html

			BerNode node = new BerNode();
			node.Parse(payload);

			if (!node.IsUniType(BerUniTag.SET))
				throw new Exception();

			var children = node.ReadConstruct();

			List<InAppPurchaseReceipt> list = new List<InAppPurchaseReceipt>();

			foreach (var child in children)
			{
				var attr = new AppReceiptAttribute();
				attr.Parse(child);

				if (attr.type == 17)
				{
					// ref: https://developer.apple.com/library/ios/releasenotes/General/ValidateAppStoreReceipt/Chapters/ReceiptFields.html#//apple_ref/doc/uid/TP40010573-CH106-SW21
					InAppPurchaseReceipt inApp = new InAppPurchaseReceipt();
					inApp.Parse(attr.value);
					list.Add(inApp);
				}
				else if (attr.type == 2)
					this.bundle_id = attr.ReadString();
				else if (attr.type == 3)
					this.application_version = attr.ReadString();
				else if (attr.type == 19)
					this.original_application_version = attr.ReadString();
				else if (attr.type == 4)
					this.opaque = attr.value.ReadRaw();
				else if (attr.type == 5)
					this.hash = attr.value.ReadRaw();
			}

			this.in_app = list.ToArray();
		}
	}
#endregion

#region Parser

	private static AppReceipt ParseReceipt(byte[] data, uint cursor, uint maxlength)
	{
		// --- PKCS7 analysis ---
		BerNode br = new BerNode();
		// The returned size is ignored, so bytes after the outer element go unchecked.
		br.Parse(data, cursor, maxlength);

		var p7 = new PKCS7ContentInfo();
		p7.Parse(br);

		var signedData = new PKCS7SignedData();
		// The ContentInfo content is expected to be the SignedData SEQUENCE; each stage throws on
		// a layout mismatch.
		signedData.Parse(p7.content);

		// 4
		if (!signedData.contentInfo.content.IsUniType(BerUniTag.OCTET_STRING))
			throw new Exception();

		AppReceipt receipt = new AppReceipt();
		receipt.Parse(signedData.contentInfo.content);
		// raw holds the whole array even when cursor and maxlength cover only part of it.
		receipt.raw = data;

		return receipt;
	}

#endregion

}
