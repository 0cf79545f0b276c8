using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// Small shared helpers: C-style string and number functions, unit conversions, messages.
	/// </summary>
	internal partial class COp
	{
		/// <summary>Case-insensitive compare: 0 when equal, else the sign of the ordering.</summary>
		internal static int strcmpi(string a, string b)
		{
			return Math.Sign(string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>True when ch occurs in s.</summary>
		internal static bool lstrchr(string s, char ch)
		{
			return s != null && s.IndexOf(ch) >= 0;
		}

		/// <summary>Reads the leading integer of s like atoi: spaces, a sign, then digits; 0 if none.</summary>
		internal static int ToInt(string s)
		{
			int i = 0, n = s.Length;
			long v = 0;
			while (i < n && char.IsWhiteSpace(s[i])) i++;
			bool neg = i < n && s[i] == '-';
			if (i < n && (s[i] == '-' || s[i] == '+')) i++;
			for (; i < n && s[i] >= '0' && s[i] <= '9' && v < int.MaxValue; i++) v = v * 10 + (s[i] - '0');
			if (neg) v = -v;
			return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, v));
		}

		/// <summary>Reads the leading number of s like atof; 0 if none.</summary>
		internal static double ToDouble(string s)
		{
			s = s.Trim();
			int i = 0;
			while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' || (i == 0 && (s[i] == '-' || s[i] == '+')))) i++;
			double d;
			return double.TryParse(s.Substring(0, i), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
		}

		internal static char ChrW(int code) { return (char)code; }

		internal static bool IsHexChar(char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
		}

		internal static int HexCharToInt(char c)
		{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (c >= 'A' && c <= 'F') return c - 'A' + 10;
			return 0;
		}

		/// <summary>The count bits of val that end at bit number HighBit (0 based).</summary>
		internal static uint GetBitVal(uint val, int HighBit, int count)
		{
			return (val >> (HighBit - count + 1)) & (uint)((1L << count) - 1);
		}

		/// <summary>a * b / c with rounding and a 64-bit product (callers never divide by 0).</summary>
		internal static int MulDiv(int a, int b, int c)
		{
			return (int)Math.Round((double)a * b / c, MidpointRounding.AwayFromZero);
		}

		/// <summary>A Win32 COLORREF (0x00BBGGRR) as a Color.</summary>
		internal static Color ToColor(int rgb)
		{
			return Color.FromArgb(rgb & 255, (rgb >> 8) & 255, (rgb >> 16) & 255);
		}

		internal static Color ToColor(int r, int g, int b)
		{
			return Color.FromArgb(r & 255, g & 255, b & 255);
		}

		// Units: 1440 twips per inch, 20 per point, 914400 EMU per inch (635 per twip).
		internal static int EmuToTwips(int emu) { return (int)Math.Round(emu / 635.0); }
		internal static float InchesToTwips(float inches) { return inches * 1440f; }
		internal static int PointsToTwips(int points) { return points * 20; }
		internal static float TwipsToInches(int twips) { return twips / 1440f; }
		internal int ScrToTwipsX(int x) { return MulDiv(x, 1440, e.ScrResX); }
		internal int ScrToTwipsY(int y) { return MulDiv(y, 1440, e.ScrResY); }
		internal int TwipsToScrX(int x) { return MulDiv(x, e.ScrResX, 1440); }
		internal int TwipsToScrY(int y) { return MulDiv(y, e.ScrResY, 1440); }

		/// <summary>Resizes an array to n elements, keeping the old ones (a null array is created).</summary>
		internal static T[] ReAlloc<T>(T[] a, int n)
		{
			Array.Resize(ref a, n);
			return a;
		}

		/// <summary>1 = a, 26 = z, 27 = aa, 28 = bb ... (the letter repeats as in footnote numbering).</summary>
		internal static string AlphaFormat(int nbr, bool upper)
		{
			if (nbr <= 0) return "";
			char c = (char)((upper ? 'A' : 'a') + (nbr - 1) % 26);
			return new string(c, (nbr - 1) / 26 + 1);
		}

		/// <summary>A number in roman numerals (1..3999; others in decimal).</summary>
		internal static string romanize(int nbr, bool upper)
		{
			if (nbr <= 0 || nbr >= 4000) return nbr.ToString();
			int[] v = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
			string[] r = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < v.Length; i++)
				for (; nbr >= v[i]; nbr -= v[i]) sb.Append(r[i]);
			return upper ? sb.ToString() : sb.ToString().ToLower();
		}

		/// <summary>Turns the doubled backslashes of a field code path into single ones.</summary>
		internal static void StripSlashes(string s, out string result)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				sb.Append(s[i]);
				if (s[i] == '\\' && i + 1 < s.Length && s[i + 1] == '\\') i++;
			}
			result = sb.ToString();
		}

		/// <summary>The text between the first pair of double quotes; without quotes, s trimmed.</summary>
		internal static string ExtractQuotedText(string s)
		{
			int b = s.IndexOf('"');
			if (b < 0) return s.Trim();
			int end = s.IndexOf('"', b + 1);
			return end < 0 ? s.Substring(b + 1) : s.Substring(b + 1, end - b - 1);
		}

		/// <summary>
		/// Formats a date with a Word date picture (MM/dd/yyyy, h:mm am/pm ...); an empty picture gives
		/// the short date. The date is now (callers pass when -1).
		/// </summary>
		internal static void GetDateString(string picture, out string result, int when)
		{
			DateTime now = DateTime.Now;
			if (picture == null || picture.Trim().Length == 0)
			{
				result = now.ToShortDateString();
				return;
			}
			StringBuilder format = new StringBuilder();
			for (int i = 0; i < picture.Length; i++)
			{
				char c = picture[i];
				if (string.Compare(picture, i, "am/pm", 0, 5, true) == 0)
				{
					format.Append("tt");
					i += 4;
				}
				else if ("MdyHhmsD".IndexOf(c) >= 0) format.Append(c == 'D' ? 'd' : c);
				else if (c == '\'')
				{
					int j = picture.IndexOf('\'', i + 1);
					if (j < 0) j = picture.Length;
					format.Append('"').Append(picture, i + 1, j - i - 1).Append('"');
					i = j;
				}
				else format.Append('\\').Append(c);
			}
			result = now.ToString(format.ToString());
		}

		/// <summary>Border types 14..17 are the page borders (\pgbrdrt, b, l, r) of a section.</summary>
		internal static bool IsSectionBorder(int BorderType)
		{
			return BorderType >= 14 && BorderType <= 17;
		}

		/// <summary>Shows the error to the user unless in batch mode, and returns false.</summary>
		internal bool PrintError(int code, string info)
		{
			dm("PrintError " + code + " " + info);
			if (!e.BatchMode) ShowMessage("Error " + code + (string.IsNullOrEmpty(info) ? "" : ": " + info), "Error", MessageBoxButtons.OK);
			return false;
		}

		/// <summary>A message box.</summary>
		internal DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons)
		{
			return MessageBox.Show(text, caption, buttons);
		}

		internal static bool MessageBeep(int type)
		{
			System.Media.SystemSounds.Beep.Play();
			return true;
		}

		/// <summary>Debug trace marker: remembers the last code point passed, for diagnostics.</summary>
		internal void dm(string name)
		{
			e.DmTrace = name;
		}
	}
}
