using System;
using System.Collections.Generic;
using System.Drawing;

namespace CalvoTia.TE
{
	/// <summary>
	/// What the drawing and selection code asks of the document: line heights, spacing, indents, wrap
	/// widths and character widths in screen pixels, selection and table queries, dynamic fields,
	/// drag objects and unit conversions; and the paint entry points, which hand on to the control.
	/// </summary>
	internal partial class COp
	{
		/// <summary>Measures characters beyond a font's width table, bullets, and fonts while the control has no graphics.</summary>
		static Graphics WidthGraphics { get { return MeasureGr ?? (MeasureGr = Graphics.FromImage(new Bitmap(1, 1))); } }

		/// <summary>Paints the control now: the document into the buffer, the buffer to the window.</summary>
		internal bool PaintTer()
		{
			return e.PaintTer();
		}

		/// <summary>Repaints the control: now when full, else at its next paint message.</summary>
		internal bool TerRepaint(bool full)
		{
			return e.TerRepaint(full);
		}

		/// <summary>
		/// Moves BeginLine so that the caret line is in the window: up to it when it is above, else down
		/// until it ends inside the window; then repaints.
		/// </summary>
		internal bool ScrollText()
		{
			int line, h = 0;
			if (e.CurLine < e.BeginLine) e.BeginLine = e.CurLine;
			else
			{
				for (line = e.CurLine; line >= e.BeginLine; line--)
				{
					h += ScrLineHeight(line, true);
					if (h > e.TerWinHeight) break;
				}
				if (line >= e.BeginLine) e.BeginLine = Math.Min(line + 1, e.CurLine);
			}
			e.CurRow = e.CurLine - e.BeginLine;
			return PaintTer();
		}

		/// <summary>Grows the screen row arrays (RowX, RowY, RowHeight) past count rows.</summary>
		internal bool ExpandRowArrays(int count)
		{
			int n = count + 50;
			e.RowX = ReAlloc(e.RowX, n);
			e.RowY = ReAlloc(e.RowY, n);
			e.RowHeight = ReAlloc(e.RowHeight, n);
			e.MaxLinesPerWin = n;
			return true;
		}

		/// <summary>
		/// True when a hilight is on and covers the line as far as its kind allows: a table column
		/// selection covers only the lines of cells in the selected columns. Callers check the rows.
		/// </summary>
		internal bool LineSelected(int line)
		{
			if (e.HilightType == NO_HILIGHT) return false;
			if (!e.HilightWithColCursor) return true;
			int c = e.text[line].cid, col;
			if (c <= 0) return false;
			col = GetCellColumn(c, false);
			return col >= e.HilightBegTblCol && col <= e.HilightEndTblCol;
		}

		/// <summary>True when the character hilight runs from the document's start to its last character.</summary>
		internal bool AllSelected()
		{
			if (e.HilightType != 2) return false;
			int r1 = e.HilightBegRow, c1 = e.HilightBegCol, r2 = e.HilightEndRow, c2 = e.HilightEndCol, last = e.TotalLines - 1;
			if (r1 > r2 || (r1 == r2 && c1 > c2)) { SwapInts(ref r1, ref r2); SwapInts(ref c1, ref c2); }
			return r1 == 0 && c1 == 0 && r2 == last && c2 >= e.text[last].len - 1;
		}

		/// <summary>True when the line ends a paragraph or a cell or holds a break (page, section, row ...).</summary>
		internal bool LineEndsInBreak(int line)
		{
			ClsLinePtr t = e.text[line];
			if (True(t.flags & 3)) return true;
			return t.len > 0 && IsBreakChar(t.txt[t.len - 1]);
		}

		/// <summary>The table level of the line's cell (0 for a top table), -1 outside tables.</summary>
		internal int TableLevel(int line)
		{
			int c = e.text[line].cid;
			return c > 0 ? e.cell[c].level : -1;
		}

		/// <summary>The lowest table level of the lines FirstLine..LastLine (-1 when one is outside tables).</summary>
		internal int MinTableLevel(int FirstLine, int LastLine)
		{
			int min = int.MaxValue;
			for (int i = Math.Max(FirstLine, 0); i <= LastLine && i < e.TotalLines; i++) min = Math.Min(min, TableLevel(i));
			return min == int.MaxValue ? -1 : min;
		}

		/// <summary>True when the hilight selects table cells: a column selection, or ends in two cells of one table.</summary>
		internal bool TableHilighted()
		{
			if (e.HilightType != 2) return false;
			if (e.HilightWithColCursor) return true;
			if (e.HilightBegRow < 0 || e.HilightEndRow < 0 || e.HilightBegRow >= e.TotalLines || e.HilightEndRow >= e.TotalLines) return false;
			int c1 = e.text[e.HilightBegRow].cid, c2 = e.text[e.HilightEndRow].cid;
			return c1 > 0 && c2 > 0 && c1 != c2 && InSameTable(c1, c2);
		}

		/// <summary>The outermost cell that holds the cell.</summary>
		int RootCell(int c)
		{
			while (e.cell[c].ParentCell > 0) c = e.cell[c].ParentCell;
			return c;
		}

		/// <summary>
		/// True when the two cells belong to one table: the deeper cell is taken up to the level of the
		/// other, and their rows must be linked by the rows' next/previous chain.
		/// </summary>
		internal bool InSameTable(int cell1, int cell2)
		{
			if (cell1 <= 0 || cell2 <= 0) return false;
			while (e.cell[cell1].level > e.cell[cell2].level && e.cell[cell1].ParentCell > 0) cell1 = e.cell[cell1].ParentCell;
			while (e.cell[cell2].level > e.cell[cell1].level && e.cell[cell2].ParentCell > 0) cell2 = e.cell[cell2].ParentCell;
			if (e.cell[cell1].ParentCell != e.cell[cell2].ParentCell) return false;
			int r1 = e.cell[cell1].row, r2 = e.cell[cell2].row, r;
			for (r = r1; r > 0; r = e.TableRow[r].NextRow) if (r == r2) return true;
			for (r = r1; r > 0; r = e.TableRow[r].PrevRow) if (r == r2) return true;
			return false;
		}

		/// <summary>The table row (of the outermost table) that holds the line, 0 outside tables.</summary>
		int LineRow(int line)
		{
			int c = e.text[line].cid;
			return c > 0 ? e.cell[RootCell(c)].row : 0;
		}

		/// <summary>
		/// A hilight from one cell to a place outside it is widened to whole table rows: an end inside a
		/// table moves to the start (or the end, with its row-end line) of its row. With SetHilight the
		/// result also becomes the control's hilight. Returns true when the block changed.
		/// </summary>
		internal bool AdjustBlockForTable(ref int BegRow, ref int BegCol, ref int EndRow, ref int EndCol, bool SetHilight)
		{
			if (BegRow < 0 || EndRow < 0 || BegRow >= e.TotalLines || EndRow >= e.TotalLines || e.HilightWithColCursor) return false;
			bool fwd = BegRow < EndRow || (BegRow == EndRow && BegCol <= EndCol), changed = false;
			int r1 = fwd ? BegRow : EndRow, c1 = fwd ? BegCol : EndCol, r2 = fwd ? EndRow : BegRow, c2 = fwd ? EndCol : BegCol, row;
			if (e.text[r1].cid == e.text[r2].cid) return false;
			if ((row = LineRow(r1)) > 0)
			{
				int s = r1;
				while (s > 0 && LineRow(s - 1) == row) s--;
				if (s != r1 || c1 != 0) { r1 = s; c1 = 0; changed = true; }
			}
			if ((row = LineRow(r2)) > 0)
			{
				int t = r2;
				while (t + 1 < e.TotalLines && LineRow(t + 1) == row) t++;
				if (t + 1 < e.TotalLines && e.text[t + 1].cid == 0 && LineInfo(t + 1, 32)) t++;	// the row-end line
				if (t != r2 || c2 != e.text[t].len) { r2 = t; c2 = e.text[t].len; changed = true; }
			}
			if (fwd) { BegRow = r1; BegCol = c1; EndRow = r2; EndCol = c2; }
			else { BegRow = r2; BegCol = c2; EndRow = r1; EndCol = c1; }
			if (SetHilight)
			{
				e.HilightBegRow = BegRow; e.HilightBegCol = BegCol;
				e.HilightEndRow = EndRow; e.HilightEndCol = EndCol;
			}
			return changed;
		}

		/// <summary>Widens the control's hilight to whole table rows (see above); true when it changed.</summary>
		internal bool AdjustBlockForTable(bool SetHilight)
		{
			int r1 = e.HilightBegRow, c1 = e.HilightBegCol, r2 = e.HilightEndRow, c2 = e.HilightEndCol;
			return AdjustBlockForTable(ref r1, ref c1, ref r2, ref c2, SetHilight);
		}

		/// <summary>
		/// Selects table columns: from the column of the hilight's start cell to the column of the line's
		/// cell, over the rows from the start to the line; then repaints.
		/// </summary>
		internal bool HilightTableCol(int line, bool WholeCol, bool repaint)
		{
			int c1 = e.text[e.HilightBegRow].cid, c2 = e.text[line].cid;
			if (!InSameTable(c1, c2)) return false;
			int a = GetCellColumn(c1, false), b = GetCellColumn(c2, false);
			e.HilightBegTblCol = Math.Min(a, b);
			e.HilightEndTblCol = Math.Max(a, b);
			e.HilightType = 2;
			e.HilightWithColCursor = true;
			e.HilightEndRow = line;
			e.HilightEndCol = e.text[line].len;
			PaintTer();
			return true;
		}

		/// <summary>The screen frame that shows the line (cells and frames before the text area), -1 if none.</summary>
		internal int GetFrame(int line)
		{
			for (int f = e.TotalFrames - 1; f >= 0; f--)
				if (!e.frame[f].empty && line >= e.frame[f].PageFirstLine && line <= e.frame[f].PageLastLine
					&& (e.frame[f].CellId == 0 || e.frame[f].CellId == e.text[line].cid)) return f;
			return -1;
		}

		/// <summary>Text angle of the line's cell or paragraph frame; a negative line asks for frame -line.</summary>
		internal int LineTextAngle(int line)
		{
			int c, f;
			if (line < 0)
			{
				c = e.frame[-line].CellId;
				f = e.frame[-line].ParaFrameId;
			}
			else
			{
				c = e.text[line].cid;
				f = e.text[line].fid;
			}
			if (c > 0) return e.cell[c].TextAngle;
			return f > 0 ? e.ParaFrame[f].TextAngle : 0;
		}

		/// <summary>
		/// Height of the line's text in pixels: the largest ascent (BaseHeight, raised by superscripts)
		/// plus the largest descent (ExtHeight) of its visible characters; an empty or hidden line takes
		/// its font's.
		/// </summary>
		internal int GetLineHeight(int line, out int BaseHeight, out int ExtHeight)
		{
			ClsLinePtr t = e.text[line];
			int f, i;
			BaseHeight = ExtHeight = 0;
			bool any = false;
			for (i = 0; i < t.len; i++)
			{
				f = t.fmt == null ? t.UniFmt : t.fmt[i];
				if (HiddenText(f)) continue;
				BaseHeight = Math.Max(BaseHeight, e.TerFont[f].BaseHeight - e.TerFont[f].BaseHeightAdj);
				ExtHeight = Math.Max(ExtHeight, e.TerFont[f].height - e.TerFont[f].BaseHeight + e.TerFont[f].BaseHeightAdj);
				any = true;
				if (t.fmt == null) break;
			}
			if (!any)
			{
				f = t.len > 0 && t.fmt != null ? t.fmt[0] : t.UniFmt;
				BaseHeight = e.TerFont[f].BaseHeight;
				ExtHeight = e.TerFont[f].height - BaseHeight;
			}
			return BaseHeight + ExtHeight;
		}

		/// <summary>True when the line starts a paragraph (the line before it ends one or holds a break).</summary>
		bool ParaFirstLine(int line)
		{
			return line == 0 || True(e.text[line - 1].flags & 3);
		}

		/// <summary>
		/// The spacing of a line of the given text height: the paragraph's space before (first line) and
		/// after (last line), and the line spacing (at least or exactly SpaceBetween twips, or LineSpacing
		/// percent more, or double), which is added above the text. In pixels.
		/// </summary>
		internal bool GetLineSpacing2(int line, int height, out int SpaceBef, out int SpaceAft, out int ParaSpaceBef, out int ParaSpaceAft, bool screen)
		{
			StrPfmt pf = e.PfmtId[e.text[line].pfmt];
			int extra = 0;
			ParaSpaceBef = ParaFirstLine(line) ? TwipsToScrY(pf.SpaceBefore) : 0;
			ParaSpaceAft = True(e.text[line].flags & 3) ? TwipsToScrY(pf.SpaceAfter) : 0;
			if (pf.SpaceBetween > 0) extra = Math.Max(0, TwipsToScrY(pf.SpaceBetween) - height);
			else if (pf.SpaceBetween < 0) extra = TwipsToScrY(-pf.SpaceBetween) - height;
			else if (True(pf.flags & PARA_SPACE_100)) extra = height;
			else if (pf.LineSpacing != 0) extra = height * pf.LineSpacing / 100;
			SpaceBef = ParaSpaceBef + extra;
			SpaceAft = ParaSpaceAft;
			return true;
		}

		/// <summary>The screen height a line takes: text, spacing and, WithObjSpace, the object space before it.</summary>
		internal int ScrLineHeight(int line, bool WithObjSpace)
		{
			int b, d, sb, sa, pb, pa, h = GetLineHeight(line, out b, out d);
			GetLineSpacing2(line, h, out sb, out sa, out pb, out pa, true);
			return h + sb + sa + (WithObjSpace ? GetObjSpcBef(line, true) : 0);
		}

		/// <summary>
		/// Space the object holding the line asks above its first line: the top padding of a table cell,
		/// or the margin of a paragraph frame, in pixels.
		/// </summary>
		internal int GetObjSpcBef(int line, bool screen)
		{
			int c = e.text[line].cid, f = e.text[line].fid;
			bool first = line == 0 || (c > 0 ? e.text[line - 1].cid != c : e.text[line - 1].fid != f);
			if (!first) return 0;
			if (c > 0) return TwipsToScrY(e.cell[c].TopPad);
			return f > 0 ? TwipsToScrY(e.ParaFrame[f].margin) : 0;
		}

		/// <summary>
		/// The first-line indent of the line's paragraph. With a bullet or number the text moves right by
		/// space (to the left indent for a hanging indent, else by 360 twips; at least the bullet's width
		/// and 60 twips), where the bullet is drawn; draw tells whether the bullet shows (a continued
		/// level keeps only the indent). In pixels.
		/// </summary>
		internal int GetFirstIndent(int line, out int space, out bool draw, bool screen)
		{
			StrPfmt pf = e.PfmtId[e.text[line].pfmt];
			int indent = pf.FirstIndent;
			space = 0;
			draw = false;
			if (pf.BltId > 0)
			{
				draw = False(e.TerBlt[pf.BltId].flags & 1);
				space = indent < 0 ? -indent : TwipsToScrX(360);
				if (draw) space = Math.Max(space, DrawBullet(WidthGraphics, line, e.text[line].pfmt, 0, 0, 0, false) + TwipsToScrX(60));
				indent += space;
			}
			return indent;
		}

		/// <summary>
		/// The width in pixels the line wraps in: its cell's width less the cell padding, its paragraph
		/// frame's width less the margins, else the section's page width less the margins. CellId is -1:
		/// the line's own cell is taken.
		/// </summary>
		internal int TerWrapWidth(int line, int CellId)
		{
			int w, f = e.text[line].fid;
			CellId = e.text[line].cid;
			if (CellId > 0)
			{
				int pad = e.cell[CellId].LeftPad + e.cell[CellId].RightPad;
				w = TwipsToScrX(e.cell[CellId].width - (pad > 0 ? pad : 2 * e.cell[CellId].margin));
			}
			else if (f > 0 && e.ParaFrame[f].width > 0) w = TwipsToScrX(e.ParaFrame[f].width - 2 * e.ParaFrame[f].margin);
			else
			{
				int s = GetSection(line);
				w = (int)((e.TerSect1[s].PgWidth - e.TerSect[s].LeftMargin - e.TerSect[s].RightMargin) * e.ScrResX);
			}
			return Math.Max(w, 1);
		}

		/// <summary>
		/// Width in pixels of the line's text without the ending paragraph, cell and break characters
		/// and the trailing spaces.
		/// </summary>
		internal int GetLineWidth2(int line, bool screen, bool TrailSpaces, bool SkipEnd)
		{
			ClsLinePtr t = e.text[line];
			int n = t.len, w = 0, i;
			while (n > 0 && (IsBreakChar(t.txt[n - 1]) || t.txt[n - 1] == SOFT_RETURN_CHAR)) n--;
			while (n > 0 && t.txt[n - 1] == ' ') n--;
			ushort[] cw = GetLineCharWidth(line);
			for (i = 0; i < n; i++) w += cw[i];
			return w;
		}

		/// <summary>
		/// The width in pixels of each character of the line (one more entry at the end): hidden text
		/// takes none, shown paragraph marks the mark's width, boxed characters their box space, and a tab
		/// reaches its tab stop; right, center and decimal stops place the text after the tab.
		/// </summary>
		internal ushort[] GetLineCharWidth(int line)
		{
			ClsLinePtr t = e.text[line];
			int len = t.len, i, j, f, w, sp, type, x;
			bool d;
			ushort[] cw = new ushort[len + 1];
			StrPfmt pf = e.PfmtId[t.pfmt];
			for (i = 0; i < len; i++)
			{
				char ch = t.txt[i];
				f = t.fmt == null ? t.UniFmt : t.fmt[i];
				if (HiddenText(f) || ch == '\t') continue;
				if (e.ShowParaMark && (ch == e.ParaChar || ch == e.CellChar || ch == SOFT_RETURN_CHAR)) ch = '¶';
				if (True(e.TerFont[f].style & 196608)) ch = char.ToUpper(ch);
				w = LwrCharWidth(f, true, ch);
				if (t.tabw != null && i < t.tabw.CharFlagsLen)
				{
					if (True(t.tabw.CharFlags[i] & 1)) w += e.ExtraSpaceScrX;
					if (True(t.tabw.CharFlags[i] & 2)) w += e.ExtraSpaceScrX;
				}
				cw[i] = (ushort)Math.Max(w, 0);
			}
			x = pf.LeftIndent + (True(t.flags & 4) ? GetFirstIndent(line, out sp, out d, true) : 0);
			for (i = 0; i < len; x += cw[i], i++)
			{
				if (t.txt[i] != '\t' || HiddenText(t.fmt == null ? t.UniFmt : t.fmt[i])) continue;
				int stop = NextTabStop(pf, x, out type), seg = 0;
				for (j = i + 1; j < len && t.txt[j] != '\t' && !IsBreakChar(t.txt[j]); j++)
				{
					if (type == TAB_DECIMAL && (t.txt[j] == '.' || t.txt[j] == ',')) break;
					seg += cw[j];
				}
				if (type == TAB_RIGHT || type == TAB_DECIMAL) w = stop - x - seg;
				else if (type == TAB_CENTERED) w = stop - x - seg / 2;
				else w = stop - x;
				cw[i] = (ushort)Math.Max(w, 0);
			}
			return cw;
		}

		/// <summary>
		/// The first tab stop right of x (pixels from the text area's left edge) and its type: the
		/// paragraph's stops, the left indent of a hanging indent, then the default stops.
		/// </summary>
		int NextTabStop(StrPfmt pf, int x, out int type)
		{
			StrTab tab = e.TerTab[pf.TabId];
			int stop = int.MaxValue, p, k, def = Math.Max(TwipsToScrX(e.DefTabWidth), 1);
			type = TAB_LEFT;
			for (k = 0; k < tab.count; k++)
				if ((p = TwipsToScrX(tab.pos[k])) > x) { stop = p; type = tab.type[k]; break; }
			if (pf.FirstIndent < 0 && x < pf.LeftIndent && pf.LeftIndent < stop) { stop = pf.LeftIndent; type = TAB_LEFT; }
			if (stop == int.MaxValue) stop = (x / def + 1) * def;
			return stop;
		}

		/// <summary>Widths of count characters for drawing: the given widths, else measured in font fmt.</summary>
		internal int[] GetTextCharWidth(int fmt, char[] text, int count, ushort[] pWidth)
		{
			int[] w = new int[Math.Max(count, 1)];
			for (int i = 0; i < count; i++) w[i] = pWidth != null ? pWidth[i] : LwrCharWidth(fmt, true, text[i]);
			return w;
		}

		/// <summary>
		/// Width of one character in format fmt, in pixels (screen) or twips (printer): a picture's width,
		/// else the font's width table, else the character measured in the font.
		/// </summary>
		internal int LwrCharWidth(int fmt, bool screen, char ch)
		{
			StrFont f = screen ? e.TerFont[fmt] : e.PrtFont[fmt];
			if (True(f.style & 128)) return f.CharWidth[24];
			if (ch < f.CharWidth.Length) return f.CharWidth[ch];
			using (StringFormat sf = new StringFormat(StringFormat.GenericTypographic))
			{
				float w = WidthGraphics.MeasureString(ch.ToString(), f.hFont, PointF.Empty, sf).Width / WidthGraphics.DpiX;	// inches
				return (int)Math.Round(w * (screen ? e.ScrResX : 1440));
			}
		}

		/// <summary>
		/// Splits a line into direction runs for right-to-left display: Hebrew and Arabic letters (or text
		/// in a right-to-left font) run right to left, letters and digits left to right, and other
		/// characters go with the run before them. A lone bracket gets its mirror image.
		/// </summary>
		internal StrLineSeg[] GetLineSeg(int line, ushort[] CharWidth, out int count, int x)
		{
			ClsLinePtr t = e.text[line];
			List<StrLineSeg> segs = new List<StrLineSeg>();
			bool rtl = True(t.flags2 & PFLAG_RTL_CONTEXT);
			for (int i = 0; i < t.len; i++)
			{
				char ch = t.txt[i];
				int f = t.fmt == null ? t.UniFmt : t.fmt[i];
				if ((ch >= 0x590 && ch <= 0x8ff) || (ch >= 0xfb1d && ch <= 0xfdff) || (ch >= 0xfe70 && ch <= 0xfeff)) rtl = true;
				else if (char.IsLetterOrDigit(ch)) rtl = e.TerFont[f].rtlch && !char.IsDigit(ch);
				if (segs.Count > 0 && segs[segs.Count - 1].rtl == rtl)
				{
					StrLineSeg s = segs[segs.Count - 1];
					s.count++;
					s.MirrorChar = '\0';
					segs[segs.Count - 1] = s;
				}
				else segs.Add(new StrLineSeg { col = i, count = 1, rtl = rtl, MirrorChar = MirrorOf(ch) });
			}
			if (segs.Count == 0) segs.Add(new StrLineSeg { rtl = rtl });
			count = segs.Count;
			return segs.ToArray();
		}

		static char MirrorOf(char ch)
		{
			int i = "()[]{}<>".IndexOf(ch);
			return i < 0 ? '\0' : ")(][}{><"[i];
		}

		/// <summary>The run (of TotalSeg runs) that holds column col of the line.</summary>
		internal int GetCharSeg(int line, int col, int TotalSeg, StrLineSeg[] seg)
		{
			for (int i = 0; i < TotalSeg; i++) if (col < seg[i].col + seg[i].count) return i;
			return Math.Max(TotalSeg - 1, 0);
		}

		/// <summary>
		/// Screen x of column col of a painted line: its left edge (pos 0) or right edge (2).
		/// Columns past the end give the end of the line.
		/// </summary>
		internal int ColToUnits(int col, int line, int pos)
		{
			ushort[] cw = GetLineCharWidth(line);
			int len = e.text[line].len, i, x, row = line - e.frame[e.CurFrame].ScrFirstLine + e.frame[e.CurFrame].RowOffset;
			col = Math.Max(0, Math.Min(col, len));
			x = e.frame[e.CurFrame].ScrX;
			if (row >= 0 && row < e.MaxLinesPerWin) x += e.RowX[row];
			else x += e.frame[e.CurFrame].SpaceLeft + e.PfmtId[e.text[line].pfmt].LeftIndent;
			for (i = 0; i < col; i++) x += cw[i];
			if (col < len && pos == 2) x += cw[col];
			return x;
		}

		/// <summary>Keeps a line whose characters all have one format in UniFmt only; true when it did.</summary>
		internal bool CompressCfmt(int line)
		{
			ClsLinePtr t = e.text[line];
			if (t.fmt == null) return false;
			for (int i = 1; i < t.len; i++) if (t.fmt[i] != t.fmt[0]) return false;
			if (t.len > 0) t.UniFmt = t.fmt[0];
			t.fmt = null;
			return true;
		}

		/// <summary>Gives a line held in one format (UniFmt) a format id per character.</summary>
		internal bool ExpandCfmt(int line)
		{
			ClsLinePtr t = e.text[line];
			if (t.fmt != null) return false;
			t.fmt = new ushort[t.len];
			for (int i = 0; i < t.len; i++) t.fmt[i] = t.UniFmt;
			return true;
		}

		/// <summary>
		/// The text format like CurFont with the given attributes: an equal format when there is one,
		/// else a new one created for the screen and the printer. CurFont when the table is full.
		/// </summary>
		internal int GetNewFont(Graphics gr, int CurFont, string TypeFace, int TwipsSize, int style, Color TextColor, Color TextBkColor,
			Color UlineColor, int FieldId, int AuxId, int CharId, int CharStyId, int ParaStyId, int expand, int offset, int TempStyle,
			string FieldCode, int ScaleX, int CharSet, int flags, int TextAngle)
		{
			StrFont f = e.TerFont[CurFont];
			f.TypeFace = TypeFace; f.TwipsSize = TwipsSize; f.style = style;
			f.TextColor = TextColor; f.TextBkColor = TextBkColor; f.UlineColor = UlineColor;
			f.FieldId = FieldId; f.AuxId = AuxId; f.CharId = CharId; f.CharStyId = CharStyId; f.ParaStyId = ParaStyId;
			f.expand = expand; f.offset = offset; f.TempStyle = TempStyle; f.FieldCode = FieldCode; f.ScaleX = ScaleX;
			f.CharSet = CharSet; f.flags = flags; f.TextAngle = TextAngle;
			for (int i = 0; i < e.TotalFonts; i++)
				if (e.TerFont[i].InUse && False(e.TerFont[i].style & 128) && e.TerFont[i].flags == flags && IsSameFormat(e.TerFont[i], f)) return i;
			int n = FindOpenSlot();
			if (n < 0) return CurFont;
			f.InUse = true;
			f.hFont = null;
			f.CharWidth = new ushort[256];
			e.TerFont[n] = f;
			return CreateOneFont(gr, n, true) ? n : CurFont;
		}

		/// <summary>
		/// Brings the results of the line's dynamic fields up to date: page number (page, else the line's
		/// page; shown from 1), page count, and date/time in its field picture. True when text changed.
		/// </summary>
		internal bool UpdateDynField(int line, int page)
		{
			ClsLinePtr t = e.text[line];
			bool changed = false;
			for (int i = 0, j; i < t.len; i = j)
			{
				int f = t.fmt == null ? t.UniFmt : t.fmt[i];
				for (j = i + 1; j < t.len && (t.fmt == null || t.fmt[j] == f) && !IsBreakChar(t.txt[j]); j++) ;
				if (IsBreakChar(t.txt[i])) continue;
				string s = null;
				int id = e.TerFont[f].FieldId;
				if (id == RFC.FLD_PAGE) s = ((page > 0 ? page : t.page) + 1).ToString();
				else if (id == RFC.FLD_NUMPAGES) s = Math.Max(e.TotalPages, 1).ToString();
				else if (id == 8) GetDateString(e.TerFont[f].FieldCode, out s, -1);	// DATE and TIME fields
				if (string.IsNullOrEmpty(s) || s == new string(t.txt, i, j - i)) continue;
				if (s.Length > j - i) MoveLineData(line, i, s.Length - (j - i), 'B');
				else if (s.Length < j - i) MoveLineData(line, i, j - i - s.Length, 'D');
				for (int k = 0; k < s.Length; k++) t.txt[i + k] = s[k];
				j = i + s.Length;
				changed = true;
			}
			return changed;
		}

		/// <summary>True when the format is hidden text and hidden text is not being shown (with the marks).</summary>
		internal bool HiddenText(int fmt)
		{
			return True(e.TerFont[fmt].style & STYLE_HIDDEN) && !e.ShowParaMark;
		}

		/// <summary>True when the document's default language is written right to left.</summary>
		internal bool IsDefLangRtl()
		{
			return IsRtlLang(e.DefLang);
		}

		/// <summary>The page colour: the document's background when it has one, else the default text background.</summary>
		internal Color PageColor()
		{
			return IsSameColor(e.PageBkColor, CLR_WHITE) ? e.TextDefBkColor : e.PageBkColor;
		}

		/// <summary>Clears the flag bits in TerOpFlags2.</summary>
		internal bool ResetTerOpFlag2(uint flag)
		{
			e.TerOpFlags2 &= ~flag;
			return true;
		}

		/// <summary>The tip for tracked text at line, col: who inserted or deleted it, and when.</summary>
		internal bool TrackingComment(int line, int col, out string text)
		{
			text = "";
			if (line < 0 || line >= e.TotalLines || col < 0 || col >= e.text[line].len) return false;
			int f = GetCurCfmt(line, col), rev = e.TerFont[f].InsRev > 0 ? e.TerFont[f].InsRev : e.TerFont[f].DelRev;
			if (rev <= 0) return false;
			ClsDateTime when = e.TerFont[f].InsRev > 0 ? e.TerFont[f].InsTime : e.TerFont[f].DelTime;
			text = (e.TerFont[f].InsRev > 0 ? "Inserted by " : "Deleted by ") + e.reviewer[rev].name;
			if (when != null) text += "\n" + when.dt.ToString("g");
			return true;
		}

		/// <summary>True when the character at line, col is in a hyperlink.</summary>
		internal bool InvokeTextLink(bool invoke, int line, int col)
		{
			if (line < 0 || line >= e.TotalLines || col < 0 || col >= e.text[line].len) return false;
			int f = GetCurCfmt(line, col);
			return e.TerFont[f].FieldId == 14 || True(e.TerFont[f].style & STYLE_LINK);	// 14: HYPERLINK field
		}

		/// <summary>A free drag object slot, the table growing by 10 when full.</summary>
		internal int GetDragObjectSlot()
		{
			int i, n = e.DragObj.Length;
			for (i = 0; i < n; i++) if (!e.DragObj[i].InUse) return i;
			e.DragObj = ReAlloc(e.DragObj, n + 10);
			for (i = n; i < n + 10; i++)
			{
				e.DragObj[i].HotRect = new RECT[2];
				e.DragObj[i].ObjPoint = new Point[4];
			}
			return n;
		}

		/// <summary>Frees the drag objects whose type lies in FromType..ToType.</summary>
		internal bool DeleteDragObjects(int FromType, int ToType)
		{
			for (int i = 0; i < e.DragObj.Length; i++)
				if (e.DragObj[i].InUse && e.DragObj[i].type >= FromType && e.DragObj[i].type <= ToType) e.DragObj[i].InUse = false;
			return true;
		}

		/// <summary>Shows the clicked picture as selected: painted with its frame and sizing handles.</summary>
		internal bool ShowPictureDragObjects(int pict)
		{
			e.PictureHilighted = true;
			e.DragPict = pict;
			return PaintTer();
		}

		/// <summary>Turns on the automatic spell check of painted lines when a spell checker is attached and on: none is here.</summary>
		internal bool DoAutoSpellCheck()
		{
			return false;
		}

		/// <summary>Marks the line as spell checked.</summary>
		internal bool AutoSpellCheck(int line)
		{
			e.text[line].flags2 |= 1;
			return true;
		}

		// Units: screen pixels (ScrRes), printer units (UnitRes) per inch
		internal int TwipsToUnitX(int x) { return MulDiv(x, e.UnitResX, 1440); }
		internal int UnitToScrX(int x) { return MulDiv(x, e.ScrResX, e.UnitResX); }
		internal int UnitToScrY(int y) { return MulDiv(y, e.ScrResY, e.UnitResY); }
		internal int ScrToUnitX(int x) { return MulDiv(x, e.UnitResX, e.ScrResX); }
		internal static float InchesToMm(float inches) { return inches * 25.4f; }
	}
}
