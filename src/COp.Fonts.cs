using System;
using System.Drawing;
using System.Reflection;
using System.Text;

namespace CalvoTia.TE
{
	/// <summary>
	/// The format tables: character formats (fonts), paragraph formats, tabs, bullets, styles, lists and
	/// paragraph frames; each entry is found by its attributes or added, and fonts are created with the
	/// screen and printer metrics the layout and drawing read.
	/// </summary>
	internal partial class COp
	{
		static Graphics MeasureGr;	// measures fonts while the control has no graphics of its own

		/// <summary>Grows the font tables (screen and printer) to hold count entries.</summary>
		internal bool ExpandFontTable(int count)
		{
			e.TerFont = ReAlloc(e.TerFont, count);
			e.PrtFont = ReAlloc(e.PrtFont, count);
			e.MaxFonts = count;
			return true;
		}

		/// <summary>Resets a font table entry to an unused plain format.</summary>
		internal void InitTerObject(int id)
		{
			e.PictAlt.Remove(id);
			e.PictLink.Remove(id);
			e.TerFont[id] = NewFont();
			e.PrtFont[id] = NewFont();
		}

		StrFont NewFont()
		{
			StrFont f = new StrFont();
			f.TypeFace = "";
			f.TextColor = CLR_BLACK;
			f.TextBkColor = CLR_WHITE;
			f.UlineColor = CLR_AUTO;
			f.WlineColor = CLR_AUTO;
			f.CharWidth = new ushort[256];
			return f;
		}

		/// <summary>
		/// Creates the System.Drawing font of a format and its screen metrics (pixels): height, BaseHeight
		/// (ascent) and the widths of characters 32..255. With prt the printer entry gets the same metrics in
		/// twips. A super- or subscript is drawn at 2/3 size and raised or lowered through its BaseHeight.
		/// </summary>
		internal bool CreateOneFont(Graphics gr, int FontId, bool prt)
		{
			if (gr == null) gr = WidthGraphics;
			ref StrFont f = ref e.TerFont[FontId];
			FontStyle fs = FontStyle.Regular;
			if ((f.style & STYLE_BOLD) != 0) fs |= FontStyle.Bold;
			if ((f.style & STYLE_ITAL) != 0) fs |= FontStyle.Italic;
			if ((f.style & STYLE_STRIKE) != 0) fs |= FontStyle.Strikeout;
			bool small = (f.style & (STYLE_SUPER | STYLE_SUB)) != 0;
			float twips = f.TwipsSize > 0 ? f.TwipsSize : 200, size = small ? twips * 2 / 3 : twips;
			Font font;
			try { font = new Font(f.TypeFace.Length > 0 ? f.TypeFace : e.TerArg.FontTypeFace, size / 20, fs, GraphicsUnit.Point, (byte)f.CharSet); }
			catch (ArgumentException) { font = new Font(FontFamily.GenericSansSerif, size / 20, fs, GraphicsUnit.Point); }
			FontFamily fam = font.FontFamily;
			float em = fam.GetEmHeight(font.Style);
			float ascent = size * fam.GetCellAscent(font.Style) / em, descent = size * fam.GetCellDescent(font.Style) / em, height = ascent + descent;
			float raise = f.offset;	// twips, positive raises the text
			if ((f.style & STYLE_SUPER) != 0) raise += twips * fam.GetCellAscent(font.Style) / em / 3;
			if ((f.style & STYLE_SUB) != 0) raise -= twips / 5;
			f.hFont = font;
			f.BaseHeight = (int)Math.Ceiling((ascent + raise) * e.ScrResY / 1440);	// ascent and descent each rounded up, as Windows reports them
			f.height = f.BaseHeight + (int)Math.Ceiling((descent - Math.Min(raise, 0)) * e.ScrResY / 1440);
			f.BaseHeightAdj = 0;
			if (f.CharWidth == null) f.CharWidth = new ushort[256];
			ushort[] pw = null;
			if (prt)
			{
				ref StrFont p = ref e.PrtFont[FontId];
				p.hFont = font;
				p.BaseHeight = (int)Math.Round(ascent + raise);
				p.height = (int)Math.Round(height + Math.Max(raise, 0));
				p.BaseHeightAdj = 0;
				pw = p.CharWidth = new ushort[256];
			}
			using (StringFormat sf = new StringFormat(StringFormat.GenericTypographic))
			{
				sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				for (int c = 32; c < 256; c++)
				{
					float w = gr.MeasureString(((char)c).ToString(), font, PointF.Empty, sf).Width / gr.DpiX;	// inches
					f.CharWidth[c] = (ushort)Math.Round(w * e.ScrResX);
					if (pw != null) pw[c] = (ushort)Math.Round(w * 1440);
				}
			}
			return true;
		}

		/// <summary>A free font slot for a picture or object (never slot 0), initialised; -1 when the table is full.</summary>
		internal int FindOpenSlot()
		{
			int i;
			for (i = 1; i < e.TotalFonts; i++) if (!e.TerFont[i].InUse) break;
			if (i == e.TotalFonts)
			{
				if (i >= ushort.MaxValue) return -1;
				if (i >= e.MaxFonts) ExpandFontTable(e.MaxFonts + e.MaxFonts / 3 + 1);
				e.TotalFonts++;
			}
			InitTerObject(i);
			return i;
		}

		/// <summary>True when two values are equal member by member, arrays element by element.</summary>
		internal static bool SameValue(object a, object b)
		{
			if (a is Array x && b is Array y)
			{
				if (x.Length != y.Length) return false;
				for (int i = 0; i < x.Length; i++) if (!SameValue(x.GetValue(i), y.GetValue(i))) return false;
				return true;
			}
			if (a == null || b == null || !(a is ValueType) || a.GetType().IsPrimitive || a is Enum) return Equals(a, b);
			foreach (FieldInfo fi in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (!SameValue(fi.GetValue(a), fi.GetValue(b))) return false;
			return true;
		}

		/// <summary>
		/// The paragraph format id of pfmt: CurId when that entry already equals it, else an equal entry, else
		/// a new one.
		/// </summary>
		internal int NewParaId2(int CurId, StrPfmt pfmt)
		{
			pfmt.LeftIndent = TwipsToScrX(pfmt.LeftIndentTwips);	// the screen indents the drawing code reads
			pfmt.RightIndent = TwipsToScrX(pfmt.RightIndentTwips);
			pfmt.FirstIndent = TwipsToScrX(pfmt.FirstIndentTwips);
			if (CurId < e.TotalPfmts && SameValue(e.PfmtId[CurId], pfmt)) return CurId;
			for (int i = 0; i < e.TotalPfmts; i++) if (SameValue(e.PfmtId[i], pfmt)) return i;
			if (e.TotalPfmts >= e.PfmtId.Length) e.PfmtId = ReAlloc(e.PfmtId, e.TotalPfmts * 2);
			e.PfmtId[e.TotalPfmts] = pfmt.Copy();
			return e.TotalPfmts++;
		}

		/// <summary>The format id of paragraph format CurId with its pflags set to val (type 9, the one the reader sets).</summary>
		internal int SetParaParam(int CurId, int type, int val)
		{
			StrPfmt p = e.PfmtId[CurId].Copy();
			p.pflags = val;
			return NewParaId2(CurId, p);
		}

		static bool SameTab(StrTab a, StrTab b)
		{
			if (a.count != b.count) return false;
			for (int i = 0; i < a.count; i++)
				if (a.pos[i] != b.pos[i] || a.type[i] != b.type[i] || a.flags[i] != b.flags[i]) return false;
			return true;
		}

		/// <summary>The tab table id of tab (id 0 = no tab stops): CurId when equal, else an equal entry, else a new one.</summary>
		internal int NewTabId(int CurId, StrTab tab)
		{
			if (tab.count == 0) return 0;
			if (CurId < e.TotalTabs && SameTab(e.TerTab[CurId], tab)) return CurId;
			for (int i = 1; i < e.TotalTabs; i++) if (SameTab(e.TerTab[i], tab)) return i;
			if (e.TotalTabs >= e.TerTab.Length) e.TerTab = ReAlloc(e.TerTab, e.TotalTabs * 2);
			e.TerTab[e.TotalTabs] = tab.Copy();
			return e.TotalTabs++;
		}

		/// <summary>The bullet table id of blt: CurId when equal, else an equal entry, else a new one.</summary>
		internal int NewBltId(int CurId, StrBlt blt)
		{
			if (CurId < e.TotalBlts && SameValue(e.TerBlt[CurId], blt)) return CurId;
			for (int i = 0; i < e.TotalBlts; i++) if (SameValue(e.TerBlt[i], blt)) return i;
			if (e.TotalBlts >= e.TerBlt.Length) e.TerBlt = ReAlloc(e.TerBlt, e.TotalBlts * 2);
			e.TerBlt[e.TotalBlts] = blt;
			return e.TotalBlts++;
		}

		/// <summary>A free style slot (the table grows when full); the caller fills it with NewStyleId.</summary>
		internal int GetStyleIdSlot()
		{
			int i;
			for (i = 0; i < e.TotalSID; i++) if (!e.StyleId[i].InUse) return i;
			if (i >= e.StyleId.Length) e.StyleId = ReAlloc(e.StyleId, i * 2);
			return e.TotalSID++;
		}

		/// <summary>A new, unused style entry with the default colours and no formatting.</summary>
		internal StrStyleId NewStyleId()
		{
			StrStyleId s = new StrStyleId();
			s.name = s.TypeFace = "";
			s.TextColor = CLR_AUTO;
			s.TextBkColor = s.ParaBkColor = CLR_WHITE;
			s.UlineColor = s.ParaBorderColor = CLR_AUTO;
			s.OutlineLevel = -1;
			return s;
		}

		/// <summary>A free list slot (slot 0 stays the "no list" entry), cleared.</summary>
		internal int GetListSlot()
		{
			int i = FreeSlot(ref e.list, ref e.TotalLists, l => l.InUse);
			e.list[i] = new StrList();
			return i;
		}

		/// <summary>The first slot above 0 not in use, else a new one at the end (growing a).</summary>
		static int FreeSlot<T>(ref T[] a, ref int total, Predicate<T> InUse)
		{
			int i;
			for (i = 1; i < total && InUse(a[i]); i++) ;
			if (i == total)
			{
				if (i >= a.Length) a = ReAlloc(a, i * 2);
				total++;
			}
			return i;
		}

		internal void FreeList(int i)
		{
			e.list[i] = new StrList();
		}

		/// <summary>A free list override slot (slot 0 stays the "no list" entry), cleared.</summary>
		internal int GetListOrSlot()
		{
			int i = FreeSlot(ref e.ListOr, ref e.TotalListOr, l => l.InUse);
			e.ListOr[i] = new StrListOr();
			return i;
		}

		internal void FreeListOr(int i)
		{
			e.ListOr[i] = new StrListOr();
		}

		/// <summary>True when two list overrides name the same list with the same level overrides.</summary>
		internal bool IsSameListOr(StrListOr a, StrListOr b)
		{
			if (a.ListIdx != b.ListIdx || a.LevelCount != b.LevelCount) return false;
			for (int i = 0; i < a.LevelCount; i++) if (!SameValue(a.level[i], b.level[i])) return false;
			return true;
		}

		/// <summary>A free paragraph frame slot above 0 (0 means "no frame"), cleared.</summary>
		internal int GetParaFrameSlot()
		{
			int i = FreeSlot(ref e.ParaFrame, ref e.TotalParaFrames, f => f.InUse);
			e.ParaFrame[i] = default(StrParaFrame);
			return i;
		}

		/// <summary>Sets isUnicode for fonts, known by their name, that cover Unicode beyond one code page (CJK fonts).</summary>
		internal void GetCharSet(Graphics gr, string name, ref bool isUnicode)
		{
			string n = name.ToLower();
			isUnicode = n.Contains("unicode") || n.Contains("mincho") || n.Contains("ms gothic") || n.Contains("meiryo") || n.Contains("batang")
				|| n.Contains("gulim") || n.Contains("dotum") || n.Contains("malgun") || n.Contains("simsun") || n.Contains("simhei")
				|| n.Contains("yahei") || n.Contains("mingliu") || n.Contains("jhenghei");
		}

		/// <summary>The code page of a character set (the reader sets 10000 for the Mac set 77 itself).</summary>
		internal static void IsMbcsCharSet(int CharSet, out int CodePage)
		{
			switch (CharSet)
			{
				case 128: CodePage = 932; break;
				case 129: CodePage = 949; break;
				case 130: CodePage = 1361; break;
				case 134: CodePage = 936; break;
				case 136: CodePage = 950; break;
				case 161: CodePage = 1253; break;
				case 162: CodePage = 1254; break;
				case 163: CodePage = 1258; break;
				case 177: CodePage = 1255; break;
				case 178: CodePage = 1256; break;
				case 186: CodePage = 1257; break;
				case 204: CodePage = 1251; break;
				case 222: CodePage = 874; break;
				case 238: CodePage = 1250; break;
				case 255: CodePage = 437; break;
				default: CodePage = 1252; break;
			}
		}

		/// <summary>Decodes bytes of a code page (0 = ANSI, 1252) into text; returns the character count.</summary>
		internal static int MultiByteToWideChar(int CodePage, byte[] bytes, out string text)
		{
			Encoding enc;
			try { enc = Encoding.GetEncoding(CodePage == 0 ? 1252 : CodePage); }
			catch (Exception) { enc = Encoding.GetEncoding(28591); }	// code page missing here: Latin-1
			text = enc.GetString(bytes);
			return text.Length;
		}

		/// <summary>True for the right-to-left languages: Arabic, Hebrew, Farsi, Urdu, Syriac, Yiddish, Pashto, Divehi.</summary>
		internal static bool IsRtlLang(int lang)
		{
			switch (lang & 0x3ff)
			{
				case 0x01: case 0x0d: case 0x20: case 0x29: case 0x3d: case 0x5a: case 0x63: case 0x65: return true;
			}
			return false;
		}

		/// <summary>True when two colours have the same ARGB value, whatever their names; CLR_AUTO equals only itself.</summary>
		internal static bool IsSameColor(Color a, Color b)
		{
			return a.ToArgb() == b.ToArgb() && (a == CLR_AUTO) == (b == CLR_AUTO);
		}

		/// <summary>True when two field codes are the same (no code and an empty code are the same).</summary>
		internal static bool IsSameFieldCode(string a, string b)
		{
			return string.Equals(a ?? "", b ?? "", StringComparison.Ordinal);
		}

		/// <summary>The pattern colour fc laid over bc at shading (in hundredths of a percent, 0..10000).</summary>
		internal static Color GetShadedColor(Color fc, Color bc, int shading)
		{
			shading = Math.Max(0, Math.Min(10000, shading));
			return Color.FromArgb(bc.R + (fc.R - bc.R) * shading / 10000, bc.G + (fc.G - bc.G) * shading / 10000,
				bc.B + (fc.B - bc.B) * shading / 10000);
		}

		/// <summary>True when two character formats have the same attributes (not their metrics).</summary>
		internal static bool IsSameFormat(StrFont a, StrFont b)
		{
			return a.TwipsSize == b.TwipsSize && a.style == b.style && a.TextColor == b.TextColor && a.TextBkColor == b.TextBkColor
				&& a.UlineColor == b.UlineColor && a.CharStyId == b.CharStyId && a.ParaStyId == b.ParaStyId && a.expand == b.expand
				&& a.ScaleX == b.ScaleX && a.rtlch == b.rtlch && a.flow == b.flow && a.lang == b.lang && a.FieldId == b.FieldId
				&& a.AuxId == b.AuxId && a.CharId == b.CharId && a.offset == b.offset && a.TextAngle == b.TextAngle
				&& a.TempStyle == b.TempStyle && IsSameFieldCode(a.FieldCode, b.FieldCode) && a.CharSet == b.CharSet
				&& strcmpi(a.TypeFace, b.TypeFace) == 0 && a.InsRev == b.InsRev && Equals(a.InsTime, b.InsTime)
				&& a.DelRev == b.DelRev && Equals(a.DelTime, b.DelTime);
		}

		/// <summary>The id of a text format like fid but with the style bits set (on) or cleared; created when new.</summary>
		internal int GetStyledFont(int fid, int style, bool on)
		{
			StrFont f = e.TerFont[fid];
			return GetNewFont(e.TerGr, fid, f.TypeFace, f.TwipsSize, on ? f.style | style : f.style & ~style, f.TextColor, f.TextBkColor, f.UlineColor,
				f.FieldId, f.AuxId, f.CharId, f.CharStyId, f.ParaStyId, f.expand, f.offset, f.TempStyle, f.FieldCode, f.ScaleX, f.CharSet, f.flags, f.TextAngle);
		}
	}
}
