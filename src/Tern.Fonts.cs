using System.Drawing;

namespace CalvoTia.TE
{
	/// <summary>
	/// The control's default formats and its character style and default font functions.
	/// </summary>
	public partial class Tern
	{
		/// <summary>
		/// Fills the default entries of the format tables: font 0 (TerArg's face and size), the plain
		/// paragraph format, tab and bullet entries 0, and the built-in styles 0 "Normal" (paragraph) and
		/// 1 "Default Paragraph Font" (character).
		/// </summary>
		internal void InitFonts()
		{
			rtfr.InitTerObject(0);
			TerFont[0].InUse = true;
			TerFont[0].TypeFace = TerArg.FontTypeFace;
			TerFont[0].TwipsSize = TerArg.PointSize * 20;
			TerFont[0].CharStyId = 1;
			rtfr.CreateOneFont(TerGr, 0, true);
			PfmtId[0].BkColor = tc.CLR_WHITE;
			PfmtId[0].BorderColor = tc.CLR_AUTO;
			TerTab[0] = new tc.StrTab { pos = new int[tc.MAXTAB], type = new int[tc.MAXTAB], flags = new int[tc.MAXTAB] };
			TerBlt[0] = new tc.StrBlt().init();
			StyleId[0] = rtfr.NewStyleId();
			StyleId[0].InUse = true;
			StyleId[0].name = "Normal";
			StyleId[0].type = tc.STYLE_PARA;
			StyleId[1] = rtfr.NewStyleId();
			StyleId[1].InUse = true;
			StyleId[1].name = "Default Paragraph Font";
			StyleId[1].type = tc.STYLE_CHAR;
			StyleId[1].flags = 1;
			TotalSID = 2;
		}

		/// <summary>Sets (on) or clears style bits of the format the next typed text gets (InputFontId, set by the
		/// reader before it calls this for a footnote mark; repaint is never asked for).</summary>
		internal bool SetTerCharStyle(int style, bool on, bool repaint)
		{
			InputFontId = rtfr.GetStyledFont(InputFontId, style, on);
			return true;
		}

		/// <summary>Makes a face, point size, style and colour the default font (format 0) of the control (the reader asks for no repaint).</summary>
		internal bool SetTerDefaultFont(string TypeFace, int PointSize, int style, Color TextColor, bool repaint)
		{
			TerArg.FontTypeFace = TypeFace;
			TerArg.PointSize = PointSize;
			TerFont[0].TypeFace = TypeFace;
			TerFont[0].TwipsSize = PointSize * 20;
			TerFont[0].style = style;
			TerFont[0].TextColor = TextColor;
			rtfr.CreateOneFont(TerGr, 0, true);
			return true;
		}
	}
}
