/*
 * Tests how app receipts are parsed and refused. The non-public static parser is reached by
 * reflection and given two receipts: an embedded Base64 receipt and a DER receipt built inline
 * from nested tags. BER nodes are parsed and formatted from hex vectors, and malformed lengths
 * must throw. The hand-built receipt is then written as a receipt file to show that loading
 * refuses it and that a launch grants nothing from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using MiniJSON;
using UnityEngine;
using Xunit;

public class ReceiptTests : GameTest
{
	static IAP.AppReceipt Parse(byte[] raw)
	{
		// The whole buffer is passed, with start offset 0 and the array's length as the end bound.
		return (IAP.AppReceipt)typeof(IAP).GetMethod("ParseReceipt", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { raw, 0u, (uint)raw.Length });
	}

	[Fact]
	public void EmbeddedReceiptYieldsItsFields()
	{
		IAP.DecodeTest();
		// encodedReceipt is a literal constant, so its text comes from GetRawConstantValue and is
		// Base64-decoded before parsing.
		IAP.AppReceipt r = Parse(Convert.FromBase64String((string)typeof(IAP).GetField("encodedReceipt", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue()));

		Assert.Equal("com.spungegames.cartoonsurvivor", r.bundle_id);
		Assert.Equal("1.0", r.application_version);
		Assert.Equal("1.0", r.original_application_version);
		Assert.Equal("23-04-20-57", BitConverter.ToString(r.opaque, 0, 4));
		Assert.Equal(20, r.hash.Length);
		// The single in-app entry goes through its JSON form, so integers come back as long (hence
		// 1L) and dates as UTC ISO 8601 strings.
		var p = (Dictionary<string, object>)Json.Deserialize(Assert.Single(r.in_app).ToJson());
		Assert.Equal(1L, p["quantity"]);
		Assert.Equal("Season_2", p["product_id"]);
		Assert.Equal("1000000152294285", p["transaction_id"]);
		Assert.Equal("1000000152294285", p["original_transaction_id"]);
		Assert.Equal("2015-04-20T07:01:48Z", p["purchase_date"]);
		Assert.Equal("2015-04-20T07:01:44Z", p["original_purchase_date"]);
	}

	/// <summary>
	/// Each vector is one BER element, and used is the count of bytes Parse consumes. In
	/// 04820002ABCD, 0x82 is the long length form with two length bytes, 0002, so 4 header bytes
	/// plus 2 content bytes give 6. In 9F81000105, the low bits 11111 mark a multi-byte tag number,
	/// 0x81 0x00 gives 1*128+0 = 128 in class 2, and that shows as [2:0:128].
	/// </summary>
	[Theory]
	[InlineData("020105", 3, "[INTEGER] (1 bytes) 5")]
	[InlineData("04820002ABCD", 6, "[OCTET_STRING] (2 bytes)")]
	[InlineData("9F81000105", 5, "[2:0:128] (1 bytes)")]
	[InlineData("0C026869", 4, "[UTF8_STRING] (2 bytes) \"hi\"")]
	[InlineData("06092A864886F70D010702", 11, "[OID] (9 bytes) 1.2.840.113549.1.7.2")]
	[InlineData("3003020107", 5, "[SEQUENCE] (3 bytes)\n\t[INTEGER] (1 bytes) 7")]
	public void BerNodeReadsLengthsTagsAndValues(string hex, int used, string shown)
	{
		byte[] data = Convert.FromHexString(hex);
		var node = new IAP.BerNode();
		Assert.Equal((uint)used, node.Parse(data, 0, (uint)data.Length));
		// Format ends each node with a newline and indents children by one tab per level, as the
		// SEQUENCE case shows.
		Assert.Equal(shown + "\n", node.Format(0));
	}

	[Theory]
	[InlineData("0480")]			// indefinite length
	[InlineData("0405AABB")]		// longer than the data
	[InlineData("3003020207AA")]	// child longer than its parent
	public void BadLengthsThrow(string hex)
	{
		byte[] data = Convert.FromHexString(hex);
		var node = new IAP.BerNode();
		// The throw may come from Parse or from Format of its result; Assert.Throws requires
		// exactly Exception, not a subclass.
		Assert.Throws<Exception>(() => node.Format((int)node.Parse(data, 0, (uint)data.Length)));
	}

	// DER of one tag around its parts (short lengths only).
	static byte[] Der(int tag, params byte[][] parts)
	{
		// The length byte starts as a placeholder and is patched once the parts are in; it is a
		// single short-form byte, so the content must stay under 128 bytes.
		var b = new List<byte> { (byte)tag, 0 };
		foreach (byte[] p in parts)
			b.AddRange(p);
		b[1] = (byte)(b.Count - 2);
		return b.ToArray();
	}

	static byte[] Attr(int type, byte[] value)
	{
		// One attribute is SEQUENCE { INTEGER type, INTEGER 1, OCTET STRING value }. A type over
		// 255 takes two big-endian bytes: 1702 becomes 6 and 166, since 6*256+166 = 1702.
		return Der(0x30, Der(2, type > 255 ? new[] { (byte)(type >> 8), (byte)type } : new[] { (byte)type }), Der(2, new byte[] { 1 }), Der(4, value));
	}

	[Fact]
	public void ReceiptFileIsRefusedOffTheAppStore()
	{
		// Nested DER: an outer SEQUENCE with the OID from the BER test, then a version and an
		// empty SET. After those comes a content OID whose OCTET STRING wraps the SET of
		// attributes. Per the asserts below, 2 carries the bundle id, and 17 holds an in-app SET
		// whose attribute 1702 is the product id.
		byte[] receipt = Der(0x30, Convert.FromHexString("06092A864886F70D010702"), Der(0xA0, Der(0x30, Der(2, new byte[] { 1 }), Der(0x31),
			Der(0x30, Convert.FromHexString("06092A864886F70D010701"), Der(0xA0, Der(4, Der(0x31,
				Attr(2, Der(12, Encoding.UTF8.GetBytes(Application.identifier))),
				Attr(17, Der(0x31, Attr(1702, Der(12, Encoding.UTF8.GetBytes("brakes.removeads"))))))))))));
		IAP.AppReceipt parsed = Parse(receipt);
		Assert.Equal(Application.identifier, parsed.bundle_id);
		Assert.Equal("brakes.removeads", Assert.Single(parsed.in_app).product_id);

		// A missing file yields null rather than an exception.
		Assert.Null(IAP.LoadReceiptFile(Path.Combine(saveFolder, "none")));
		string path = Path.Combine(saveFolder, "StoreKit", "receipt");
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, receipt);
		// Even bytes that parse into a valid receipt are refused when loaded from this file, so
		// the launch below must log no receipt and grant no purchase.
		Assert.Null(IAP.LoadReceiptFile(path));

		Launch();
		Assert.True(LogHas("StoreManager: no app receipt"));
		Assert.False(LogHas("brakes.removeads Purchased"));
	}

	[Fact]
	public void PaymentIsRefused()
	{
		Launch();
		// The request returns false and logs the refusal.
		Assert.False(StoreManager.RequestProductPayment("brakes.removeads"));
		Assert.True(LogHas("StoreManager: payment for brakes.removeads refused"));
	}
}
