// Stand-in for the ArabicSupport text plugin (ArabicSupport.ArabicFixer). It does no glyph shaping: Fix reverses each line's characters for right-to-left display; ReverseStringIfRTL reverses a string that holds right-to-left (Hebrew/Arabic) characters.
using System;

namespace ArabicSupport
{
	public static class ArabicFixer
	{
		public static string Fix(string str)
		{
			if (string.IsNullOrEmpty(str)) return str;
			string[] lines = str.Split('\n');
			for (int i = 0; i < lines.Length; i++) lines[i] = Reverse(lines[i]);
			return string.Join("\n", lines);
		}

		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers) { return Fix(str); }

		public static string ReverseStringIfRTL(string str)
		{
			if (string.IsNullOrEmpty(str)) return str;
			foreach (char c in str)
				if ((c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
					return Reverse(str);
			return str;
		}

		static string Reverse(string s)
		{
			char[] c = s.ToCharArray();
			Array.Reverse(c);
			return new string(c);
		}
	}
}
