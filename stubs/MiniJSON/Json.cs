/*
 * Deserialize parses the text with JsonDocument and walks the elements recursively into MiniJSON's
 * shapes; Serialize recursively writes dictionaries, lists and scalars into one StringBuilder,
 * letting System.Text.Json quote and escape the strings and keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

// Replacement for MiniJSON (a small public JSON helper) handing on to System.Text.Json, with MiniJSON's
// shapes: objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long, other
// numbers as double, then string, bool and null.
namespace MiniJSON
{
	public static class Json
	{
		// null when the text is not valid JSON, as MiniJSON.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return Convert(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var d = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
					return d;
				case JsonValueKind.Array:
					var l = new List<object>();
					foreach (JsonElement i in e.EnumerateArray()) l.Add(Convert(i));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long n;
					return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			var sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static readonly JsonSerializerOptions relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static string Str(string s) { return JsonSerializer.Serialize(s, relaxed); }

		static void Write(StringBuilder sb, object v)
		{
			if (v == null) sb.Append("null");
			else if (v is string || v is char) sb.Append(Str(v.ToString()));
			else if (v is bool) sb.Append((bool)v ? "true" : "false");
			else if (v is IDictionary)
			{
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in (IDictionary)v)
				{
					if (!first) sb.Append(',');
					first = false;
					sb.Append(Str(e.Key.ToString())).Append(':');
					Write(sb, e.Value);
				}
				sb.Append('}');
			}
			else if (v is IList)
			{
				sb.Append('[');
				bool first = true;
				foreach (object i in (IList)v)
				{
					if (!first) sb.Append(',');
					first = false;
					Write(sb, i);
				}
				sb.Append(']');
			}
			else if (v is float) sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
			else if (v is double || v is decimal) sb.Append(System.Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture));
			else if (v is IConvertible && v.GetType().IsPrimitive) sb.Append(System.Convert.ToString(v, CultureInfo.InvariantCulture));
			else sb.Append(Str(v.ToString()));
		}
	}
}
