// Stand-in for the MiniJSON helper (package not available here): a small JSON reader and writer.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
	public static class Json
	{
		// Objects become Dictionary<string, object>, arrays List<object>, whole numbers long, other
		// numbers double. Text that is not JSON gives null.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			int i = 0;
			try { object v = Value(json, ref i); Skip(json, ref i); return i == json.Length ? v : null; }
			catch (System.Exception) { return null; }
		}

		static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

		static object Value(string s, ref int i)
		{
			Skip(s, ref i);
			char c = s[i];
			if (c == '{')
			{
				var d = new Dictionary<string, object>();
				i++; Skip(s, ref i);
				if (s[i] == '}') { i++; return d; }
				while (true)
				{
					Skip(s, ref i);
					string key = Str(s, ref i);
					Skip(s, ref i);
					if (s[i++] != ':') throw new System.FormatException();
					d[key] = Value(s, ref i);
					Skip(s, ref i);
					if (s[i] == ',') { i++; continue; }
					if (s[i++] != '}') throw new System.FormatException();
					return d;
				}
			}
			if (c == '[')
			{
				var l = new List<object>();
				i++; Skip(s, ref i);
				if (s[i] == ']') { i++; return l; }
				while (true)
				{
					l.Add(Value(s, ref i));
					Skip(s, ref i);
					if (s[i] == ',') { i++; continue; }
					if (s[i++] != ']') throw new System.FormatException();
					return l;
				}
			}
			if (c == '"') return Str(s, ref i);
			if (Word(s, ref i, "true")) return true;
			if (Word(s, ref i, "false")) return false;
			if (Word(s, ref i, "null")) return null;
			int start = i;
			while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
			string n = s.Substring(start, i - start);
			if (n.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(n, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long lv)) return lv;
			return double.Parse(n, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static bool Word(string s, ref int i, string w)
		{
			if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
			i += w.Length;
			return true;
		}

		static string Str(string s, ref int i)
		{
			if (s[i++] != '"') throw new System.FormatException();
			var b = new StringBuilder();
			while (s[i] != '"')
			{
				char c = s[i++];
				if (c != '\\') { b.Append(c); continue; }
				c = s[i++];
				switch (c)
				{
					case 'b': b.Append('\b'); break;
					case 'f': b.Append('\f'); break;
					case 'n': b.Append('\n'); break;
					case 'r': b.Append('\r'); break;
					case 't': b.Append('\t'); break;
					case 'u': b.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
					default: b.Append(c); break;
				}
			}
			i++;
			return b.ToString();
		}

		public static string Serialize(object obj)
		{
			var b = new StringBuilder();
			Write(b, obj);
			return b.ToString();
		}

		static void Write(StringBuilder b, object o)
		{
			switch (o)
			{
				case null: b.Append("null"); break;
				case string s: Quote(b, s); break;
				case bool v: b.Append(v ? "true" : "false"); break;
				case IDictionary d:
					b.Append('{');
					bool first = true;
					foreach (DictionaryEntry e in d)
					{
						if (!first) b.Append(',');
						first = false;
						Quote(b, e.Key.ToString());
						b.Append(':');
						Write(b, e.Value);
					}
					b.Append('}');
					break;
				case IList l:
					b.Append('[');
					for (int k = 0; k < l.Count; k++) { if (k > 0) b.Append(','); Write(b, l[k]); }
					b.Append(']');
					break;
				default:
					if (o is char || !(o.GetType().IsPrimitive || o is decimal)) Quote(b, o.ToString());
					else b.Append(System.Convert.ToString(o, CultureInfo.InvariantCulture));
					break;
			}
		}

		static void Quote(StringBuilder b, string s)
		{
			b.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': b.Append("\\\""); break;
					case '\\': b.Append("\\\\"); break;
					case '\n': b.Append("\\n"); break;
					case '\r': b.Append("\\r"); break;
					case '\t': b.Append("\\t"); break;
					default:
						if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
						else b.Append(c);
						break;
				}
			}
			b.Append('"');
		}
	}
}
