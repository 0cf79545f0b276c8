using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace CalvoTia.TE
{
	/// <summary>
	/// The block a copy takes (the ordered selection, widened to whole table rows where it crosses
	/// cells), what the copy records of it, and the RTF writer that serves it to the clipboard.
	/// </summary>
	internal partial class CCtl
	{
		static readonly string[] FamilyWord = { "nil", "roman", "swiss", "modern", "script", "decor" };	// TerFont.FontFamily >> 4
		static readonly string[] TabWord = { "", "\\tqr", "\\tqc", "\\tqdec" };	// by tab type
		static readonly Guid[] PictFormat = { ImageFormat.Png.Guid, ImageFormat.Jpeg.Guid, ImageFormat.Emf.Guid, ImageFormat.Wmf.Guid, ImageFormat.Bmp.Guid };
		static readonly string[] PictWord = { "\\pngblip", "\\jpegblip", "\\emfblip", "\\wmetafile8", "\\dibitmap0" };

		/// <summary>
		/// Puts the hilight's begin before its end; a line hilight (type 1) takes its lines whole.
		/// False when there is no hilight.
		/// </summary>
		internal bool NormalizeBlock()
		{
			if (e.HilightType == NO_HILIGHT || e.HilightBegRow < 0 || e.HilightEndRow < 0) return false;
			if (e.HilightBegRow > e.HilightEndRow || (e.HilightBegRow == e.HilightEndRow && e.HilightBegCol > e.HilightEndCol))
			{
				SwapInts(ref e.HilightBegRow, ref e.HilightEndRow);
				SwapInts(ref e.HilightBegCol, ref e.HilightEndCol);
			}
			if (e.HilightType == 1)
			{
				e.HilightBegCol = 0;
				e.HilightEndCol = e.text[e.HilightEndRow].len;
			}
			return true;
		}

		/// <summary>
		/// The block a copy takes, from r1, c1 up to (not including) r2, c2: the ordered hilight, widened
		/// to whole table rows when its ends lie in different cells. BaseLevel is the table level its
		/// text stands at: one below the cell that holds both ends, else 0. False when it is empty.
		/// </summary>
		internal bool GetCopyBlock(out int r1, out int c1, out int r2, out int c2, out int BaseLevel)
		{
			r1 = c1 = r2 = c2 = BaseLevel = 0;
			if (!NormalizeBlock()) return false;
			r1 = e.HilightBegRow;
			c1 = e.HilightBegCol;
			r2 = e.HilightEndRow;
			c2 = Math.Min(e.HilightEndCol, e.text[r2].len);
			AdjustBlockForTable(ref r1, ref c1, ref r2, ref c2, false);
			int cid = e.text[r1].cid;
			if (cid > 0 && cid == e.text[r2].cid) BaseLevel = e.cell[cid].level + 1;
			return r1 < r2 || c1 < c2;
		}

		/// <summary>The table level of the line above the block's base level; below 0 outside the block's tables.</summary>
		internal int RelLevel(int line, int BaseLevel)
		{
			return TableLevel(line) - BaseLevel;
		}

		/// <summary>True when the block from line r1 to r2 takes the line: header and footer lines only when both ends lie in them.</summary>
		internal bool LineCopied(int line, int r1, int r2)
		{
			return HdrFtrLine(line) == (HdrFtrLine(r1) && HdrFtrLine(r2));
		}

		bool HdrFtrLine(int line)
		{
			return True(e.PfmtId[e.text[line].pfmt].flags & PAGE_HDR_FTR);
		}

		/// <summary>
		/// Records in e.ClipInfo the table state a paste of the block works with, as "ClipTblLevel,ClipEmbTable":
		/// one above the level of its outermost table rows (0 without a table), and 1 when text outside
		/// those rows comes with them, so that they can only be embedded. False when nothing is selected.
		/// </summary>
		internal bool SetClipInfo()
		{
			int r1, c1, r2, c2, BaseLevel, l, TblLevel = 0, emb = 0;
			if (!GetCopyBlock(out r1, out c1, out r2, out c2, out BaseLevel)) return false;
			for (l = r1; l <= r2 && (l < r2 || c2 > 0); l++)
				if (!LineCopied(l, r1, r2)) continue;
				else if (RelLevel(l, BaseLevel) >= 0) TblLevel = BaseLevel + 1;
				else emb = 1;
			e.ClipInfo = TblLevel + "," + (TblLevel > 0 ? emb : 0);
			return true;
		}

		/// <summary>
		/// Writes the block as RTF into e.RtfClipData (output 2, the clipboard, is the one kind written;
		/// null when nothing is selected): font and colour tables, then each paragraph with its alignment,
		/// indents, spacing and tabs, its text in groups of one character format, pictures with their
		/// data, and the table rows with their cell edges. warnings stays empty.
		/// </summary>
		internal bool RtfWrite(int output, string file, out string warnings)
		{
			int r1, c1, r2, c2, BaseLevel, l, c, i, f, r, rel, end, row = 0;
			var fonts = new List<string>();
			var colors = new List<int>();
			var body = new StringBuilder();
			bool ParaStart = true;
			warnings = "";
			e.RtfClipData = null;
			if (!GetCopyBlock(out r1, out c1, out r2, out c2, out BaseLevel)) return false;
			for (l = r1; l <= r2; l++)
			{
				if (!LineCopied(l, r1, r2)) continue;
				ClsLinePtr t = e.text[l];
				rel = RelLevel(l, BaseLevel);
				end = l == r2 ? c2 : t.len;
				for (c = l == r1 ? c1 : 0; c < end; c = i)
				{
					char ch = t.txt[c];
					f = GetCurCfmt(l, c);
					i = c + 1;
					if (ch == ROW_CHAR)
					{
						if (rel > 0) body.Append("{\\*\\nesttableprops" + RowDef(e.cell[t.cid].row) + CharProps(e.TerFont[f], fonts, colors) + " \\nestrow}{\\nonesttables\\par}");
						else if (rel == 0) body.Append("{" + CharProps(e.TerFont[f], fonts, colors) + " \\row}");
						if (rel == 0) row = 0;	// the next row writes its definition
						ParaStart = true;
						continue;
					}
					if (rel >= 0 && (r = e.cell[LevelCell(BaseLevel, l)].row) != row) body.Append(RowDef(row = r));
					if (ParaStart) body.Append(ParaProps(e.PfmtId[t.pfmt], rel));
					ParaStart = false;
					if (True(e.TerFont[f].style & 128))
					{
						WritePict(body, e.TerFont[f]);
						continue;
					}
					body.Append("{" + CharProps(e.TerFont[f], fonts, colors) + " ");
					for (i = c; i < end && GetCurCfmt(l, i) == f && t.txt[i] != ROW_CHAR; i++)
					{
						ch = t.txt[i];
						if (ch == e.ParaChar || ch == e.CellChar) ParaStart = true;
						body.Append(ch == e.CellChar ? (rel < 0 ? "\\par " : rel > 0 ? "\\nestcell " : "\\cell ") : Escape(ch));
					}
					body.Append('}');
				}
			}
			var rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl");
			for (i = 0; i < fonts.Count; i++) rtf.Append("{\\f" + i + fonts[i] + "}");
			rtf.Append("}{\\colortbl;");
			foreach (int argb in colors)
			{
				Color col = Color.FromArgb(argb);
				rtf.Append("\\red" + col.R + "\\green" + col.G + "\\blue" + col.B + ";");
			}
			rtf.Append("}").Append(body).Append("}");
			e.RtfClipData = rtf.ToString().ToCharArray();
			return true;
		}

		/// <summary>\trowd with the row's cell gap, its indent and the right edge of each cell.</summary>
		string RowDef(int row)
		{
			StrTableRow tr = e.TableRow[row];
			int x = tr.indent;
			var s = new StringBuilder("\\trowd\\trgaph" + tr.CellMargin + Kw("\\trleft", x));
			for (int c = tr.FirstCell; c > 0; c = e.cell[c].NextCell) s.Append("\\cellx" + (x += e.cell[c].width));
			return s.ToString();
		}

		/// <summary>\pard with the table nesting (rel: level in the block's tables), alignment, indents, spacing and tabs.</summary>
		string ParaProps(StrPfmt p, int rel)
		{
			var s = new StringBuilder("\\pard");
			if (rel >= 0) s.Append("\\intbl");
			if (rel > 0) s.Append("\\itap" + (rel + 1));
			if (True(p.flags & PARA_ALIGN_CENTER)) s.Append("\\qc");
			else if (True(p.flags & PARA_ALIGN_RIGHT)) s.Append("\\qr");
			else if (True(p.flags & PARA_JUSTIFY)) s.Append("\\qj");
			else if (True(p.flags & PARA_ALIGN_LEFT)) s.Append("\\ql");
			s.Append(Kw("\\fi", p.FirstIndentTwips) + Kw("\\li", p.LeftIndentTwips) + Kw("\\ri", p.RightIndentTwips));
			s.Append(Kw("\\sb", p.SpaceBefore) + Kw("\\sa", p.SpaceAfter));
			if (p.SpaceBetween != 0) s.Append("\\sl" + p.SpaceBetween);
			else if (True(p.flags & PARA_SPACE_100)) s.Append("\\sl480\\slmult1");
			else if (p.LineSpacing != 0) s.Append("\\sl" + (240 + MulDiv(p.LineSpacing, 240, 100)) + "\\slmult1");
			StrTab tab = e.TerTab[p.TabId];
			for (int k = 0; p.TabId > 0 && k < tab.count; k++)
			{
				int lead = tab.flags[k];
				s.Append(True(lead & 1) ? "\\tldot" : True(lead & 2) ? "\\tlhyph" : True(lead & 4) ? "\\tlul" : "");
				s.Append(TabWord[tab.type[k]] + "\\tx" + tab.pos[k]);
			}
			return s.ToString();
		}

		/// <summary>The font (entered in the font table), size, style and colour (entered in the colour table) of a format.</summary>
		string CharProps(StrFont f, List<string> fonts, List<int> colors)
		{
			string entry = "\\f" + FamilyWord[f.FontFamily >> 4] + "\\fcharset" + f.CharSet + " " + Escape(f.TypeFace ?? "") + ";";
			int n = fonts.IndexOf(entry), argb = f.TextColor.ToArgb();
			if (n < 0) fonts.Add(entry);
			var s = new StringBuilder("\\f" + (n < 0 ? fonts.Count - 1 : n) + "\\fs" + f.TwipsSize / 10);
			if (True(f.style & STYLE_BOLD)) s.Append("\\b");
			if (True(f.style & STYLE_ITAL)) s.Append("\\i");
			if (True(f.style & STYLE_ULINE)) s.Append("\\ul");
			if (True(f.style & STYLE_STRIKE)) s.Append("\\strike");
			if (True(f.style & STYLE_SUPER)) s.Append("\\super");
			if (True(f.style & STYLE_SUB)) s.Append("\\sub");
			if (argb != Color.Black.ToArgb())	// black and automatic take the reader's default
			{
				if ((n = colors.IndexOf(argb)) < 0) colors.Add(argb);
				s.Append("\\cf" + (n < 0 ? colors.Count : n + 1));
			}
			return s.ToString();
		}

		/// <summary>
		/// Writes a picture as \pict with its goal size and its data in hex: PNG, JPEG, EMF, WMF and BMP data as
		/// read, other images as PNG. An object without a picture is left out.
		/// </summary>
		static void WritePict(StringBuilder s, StrFont f)
		{
			if (f.image == null) return;
			int k = Array.IndexOf(PictFormat, f.ImageType);
			byte[] data = f.PictData;
			if (k < 0 || data == null)
			{
				var ms = new MemoryStream();
				f.image.Save(ms, ImageFormat.Png);
				data = ms.ToArray();
				k = 0;
			}
			s.Append("{\\pict" + PictWord[k] + "\\picw" + f.image.Width + "\\pich" + f.image.Height + "\\picwgoal" + f.PictWidth + "\\pichgoal" + f.PictHeight + " ");
			foreach (byte x in data) s.Append(x.ToString("x2"));
			s.Append('}');
		}

		/// <summary>A character as RTF text: breaks and tabs as control words, other control characters left out, Unicode as \u.</summary>
		string Escape(char ch)
		{
			if (ch == e.ParaChar) return "\\par ";
			switch (ch)
			{
				case '\\': case '{': case '}': return "\\" + ch;
				case TAB_CHAR: return "\\tab ";
				case SOFT_RETURN_CHAR: return "\\line ";
				case PAGE_CHAR: return "\\page ";
				case COLUMN_CHAR: return "\\column ";
			}
			if (ch < ' ') return "";
			return ch > 127 ? "\\u" + (short)ch + "?" : ch.ToString();
		}

		string Escape(string s)
		{
			var sb = new StringBuilder();
			foreach (char ch in s) sb.Append(Escape(ch));
			return sb.ToString();
		}

		/// <summary>The control word with its value, or nothing for 0.</summary>
		static string Kw(string word, int v)
		{
			return v != 0 ? word + v : "";
		}
	}
}
