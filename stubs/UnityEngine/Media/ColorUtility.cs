// Stand-in for UnityEngine's ColorUtility (engine not available here): parses HTML hex colors (#RGB, #RGBA, #RRGGBB, #RRGGBBAA).
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = default;
			if (htmlString == null || !htmlString.StartsWith("#")) return false;
			string h = htmlString.Substring(1);
			if (h.Length == 3 || h.Length == 4) h = string.Concat(System.Array.ConvertAll(h.ToCharArray(), c => new string(c, 2)));
			if (h.Length == 6) h += "FF";
			if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
			color = new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
			return true;
		}
	}
}
