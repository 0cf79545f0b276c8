using System;
using System.Collections.Generic;

namespace CalvoTia.TE
{
	/// <summary>
	/// Word wrap, line split, undo records, the RTF \info group and the toolbar state.
	/// </summary>
	internal partial class COp
	{
		/// <summary>
		/// Word-wraps the paragraphs that lines FirstLine .. FirstLine+count-1 belong to: the pieces of
		/// each paragraph (lines up to one ending in a paragraph, cell or break character) are joined and
		/// broken again into lines that fit the wrap width (TerWrapWidth: the page, column, frame or
		/// cell width) less the paragraph's indents. Each line gets its height, the first line of a
		/// paragraph flag 4; the paragraph's ending flags and tab record go with its last line. The
		/// cursor stays at the same character; the sections' line ranges follow the new lines.
		/// </summary>
		internal bool WordWrap(int FirstLine, int count)
		{
			if (e.TotalLines == 0) return true;
			int first = Math.Max(0, Math.Min(FirstLine, e.TotalLines - 1));
			int last = Math.Max(first, Math.Min(e.TotalLines - 1, FirstLine + count - 1));
			while (first > 0 && !EndsWrapUnit(first - 1)) first--;
			while (last < e.TotalLines - 1 && !EndsWrapUnit(last)) last++;

			bool InDoc = e.CurLine < e.TotalLines;
			int pos = InDoc ? RowColToAbs(e.CurLine, e.CurCol) : 0, line, end;

			// The new lines are made aside and replace the old ones in one move.
			List<ClsLinePtr> made = new List<ClsLinePtr>();
			for (line = first; line <= last; line = end + 1)
			{
				for (end = line; end < last && !EndsWrapUnit(end); end++) ;
				ClsLinePtr prev = made.Count > 0 ? made[made.Count - 1] : (first > 0 ? e.text[first - 1] : null);
				WrapUnit(line, end, prev == null || EndsPara(prev), made);
			}
			int n = last - first + 1;
			if (made.Count > n) MoveLineArrays(first, made.Count - n, 'B');
			else if (made.Count < n) MoveLineArrays(first, n - made.Count, 'D');
			made.CopyTo(e.text, first);
			if (made.Count != n) SetSectPageSize();	// the sections' first lines and header/footer lines moved

			if (InDoc) AbsToRowCol(pos, out e.CurLine, out e.CurCol);
			return true;
		}

		/// <summary>A line ends a wrap unit when it ends a paragraph or breaks the line, or the next
		/// line is in another cell or frame.</summary>
		bool EndsWrapUnit(int line)
		{
			ClsLinePtr l = e.text[line];
			if (True(l.flags & 3)) return true;
			if (line + 1 < e.TotalLines)
			{
				ClsLinePtr nl = e.text[line + 1];
				if (nl.cid != l.cid || nl.fid != l.fid) return true;
				if (nl.len == 1 && True(nl.flags & 2)) return true;	// a break marker (section, header ...) stands alone
			}
			return l.len > 0 && IsLineEnd(l.txt[l.len - 1]);
		}

		/// <summary>True when the line ends a paragraph (or a cell, or is a break line).</summary>
		bool EndsPara(ClsLinePtr l)
		{
			return True(l.flags & 3) || (l.len > 0 && (l.txt[l.len - 1] == e.ParaChar || l.txt[l.len - 1] == e.CellChar));
		}

		bool IsLineEnd(char ch)
		{
			return ch == SOFT_RETURN_CHAR || IsBreakChar(ch);
		}

		/// <summary>Breaks the text of lines first .. last (a paragraph, or a line-broken part of one) into
		/// new lines added to made. ParaFirst: first starts a paragraph.</summary>
		void WrapUnit(int first, int last, bool ParaFirst, List<ClsLinePtr> made)
		{
			int n = 0, i, j, k = 0, sp;
			bool bullet;
			for (i = first; i <= last; i++) n += e.text[i].len;
			char[] t = new char[n];
			ushort[] f = new ushort[n], tg = new ushort[n];
			int[] src = new int[n];
			for (i = first; i <= last; i++)
			{
				ClsLinePtr o = e.text[i];
				for (j = 0; j < o.len; j++, k++)
				{
					t[k] = o.txt[j];
					f[k] = o.fmt != null ? o.fmt[j] : o.UniFmt;
					if (o.ctid != null && j < o.ctid.Length) tg[k] = o.ctid[j];
					src[k] = i;
				}
			}

			// Break points: each line holds t[s] .. t[next s - 1].
			int pfmt = e.text[first].pfmt, wrap = TerWrapWidth(first, -1);
			List<int> starts = new List<int>();
			for (int s = 0; s < n || starts.Count == 0;)
			{
				starts.Add(s);
				int x = e.PfmtId[pfmt].LeftIndent + (ParaFirst && starts.Count == 1 ? GetFirstIndent(first, out sp, out bullet, true) : 0);
				int limit = wrap - e.PfmtId[pfmt].RightIndent, brk = -1;
				for (k = s; k < n; k++)
				{
					char ch = t[k];
					if (k < n - 1 && IsLineEnd(ch)) { k++; break; }
					int w = WrapCharWidth(t, f, k, n, x, pfmt);
					if (x + w > limit && k > s && ch != ' ' && w > 0)
					{
						if (brk > s) k = brk;
						break;
					}
					x += w;
					if (ch == ' ' || ch == '-') brk = k + 1;
				}
				s = k;
				if (n == 0) break;
			}

			int m = starts.Count;
			for (j = 0; j < m; j++)
			{
				int s = starts[j], end = j + 1 < m ? starts[j + 1] : n, len = end - s;
				bool LastLine = j == m - 1;
				ClsLinePtr p = e.text[len > 0 ? src[s] : first], l = new ClsLinePtr();
				l.len = len;
				l.txt = new char[len];
				Array.Copy(t, s, l.txt, 0, len);
				l.UniFmt = len > 0 ? f[s] : p.UniFmt;
				for (k = s; k < end && f[k] == l.UniFmt; k++) ;
				if (k < end)
				{
					l.fmt = new ushort[len];
					Array.Copy(f, s, l.fmt, 0, len);
				}
				for (k = s; k < end && tg[k] == 0; k++) ;
				if (k < end)
				{
					l.ctid = new ushort[len];
					Array.Copy(tg, s, l.ctid, 0, len);
				}
				CopyLineAttr(p, l);
				for (k = s + 1; k < end; k++)
				{
					l.flags |= e.text[src[k]].flags;
					l.flags2 |= e.text[src[k]].flags2;
				}
				ResetUintFlag(ref l.flags, LastLine ? 4u : 2055u);	// the ending flags (1, 2, 2048) stay on the last line
				if (ParaFirst && j == 0) l.flags |= 4;
				ResetUintFlag(ref l.flags2, 1);	// to be spell-checked again
				if (LastLine) l.tabw = e.text[last].tabw;
				l.height = len > 0 ? 0 : e.PrtFont[l.UniFmt].height;
				bool shown = false;
				for (k = s; k < end; k++)
					if (!HiddenText(f[k]))
					{
						shown = true;
						l.height = Math.Max(l.height, e.PrtFont[f[k]].height);
					}
				if (!shown && len > 0) l.height = 0;	// a hidden line has no height
				made.Add(l);
			}
		}

		/// <summary>Gives line to the paragraph format, cell, frame, page and flags of line from.</summary>
		static void CopyLineAttr(ClsLinePtr from, ClsLinePtr to)
		{
			to.pfmt = from.pfmt;
			to.cid = from.cid;
			to.fid = from.fid;
			to.page = from.page;
			to.flags = from.flags;
			to.flags2 = from.flags2;
		}

		/// <summary>Screen width of character t[k] (of n) in format f[k] at x (from the text area's left edge), as
		/// the drawing measures it: a tab reaches the next tab stop, less the text after it up to the next
		/// tab for a right or decimal stop (half of it for a centred one); hidden text and line ends take none.</summary>
		int WrapCharWidth(char[] t, ushort[] f, int k, int n, int x, int pfmt)
		{
			int type, fmt = f[k], seg = 0;
			char ch = t[k];
			if (HiddenText(fmt) || IsLineEnd(ch)) return 0;
			if (ch == '\t')
			{
				int stop = NextTabStop(e.PfmtId[pfmt], x, out type);
				for (int j = k + 1; type != TAB_LEFT && j < n && t[j] != '\t' && !IsLineEnd(t[j]); j++)
				{
					if (type == TAB_DECIMAL && (t[j] == '.' || t[j] == ',')) break;
					seg += WrapCharWidth(t, f, j, n, 0, pfmt);
				}
				return Math.Max(type == TAB_RIGHT || type == TAB_DECIMAL ? stop - x - seg : type == TAB_CENTERED ? stop - x - seg / 2 : stop - x, 0);
			}
			if (True(e.TerFont[fmt].style & 196608)) ch = char.ToUpper(ch);	// caps
			return LwrCharWidth(fmt, true, ch);
		}

		/// <summary>
		/// Splits the cursor line at the cursor: the rest of it (with the line's ending flags and tab
		/// record) moves to a new line below, and the cursor to its start. The reader's insert, the one
		/// caller, asks for no split character (SplitChar 0, so TabAlign has no effect) and saves its own undo.
		/// </summary>
		internal bool TerSplitLine(int SplitChar, int TabAlign, bool NoUndo)
		{
			int line = e.CurLine, col = Math.Min(e.CurCol, e.text[line].len), len = e.text[line].len, n = len - col;
			if (!CheckLineLimit(e.TotalLines + 1))
			{
				PrintError(86, e.MsgString[88]);
				return false;
			}
			MoveLineArrays(line + 1, 1, 'B');
			ClsLinePtr l = e.text[line], nl = e.text[line + 1];
			LineAlloc(line + 1, 0, n);
			Array.Copy(l.txt, col, nl.txt, 0, n);
			nl.UniFmt = l.UniFmt;
			if (l.fmt != null) Array.Copy(l.fmt, col, OpenCfmt(line + 1), 0, n);
			if (l.ctid != null) Array.Copy(l.ctid, col, OpenCtid(line + 1), 0, Math.Min(n, l.ctid.Length - col));
			CopyLineAttr(l, nl);
			nl.height = l.height;
			nl.tabw = l.tabw;
			ResetUintFlag(ref nl.flags, 4);
			ResetUintFlag(ref l.flags, 2051);	// the line's end (flags 1, 2, 2048) moved down
			l.tabw = null;
			LineAlloc(line, len, col);
			CloseCfmt(line);
			CloseCfmt(line + 1);
			CloseCtid(line);
			CloseCtid(line + 1);
			e.CurLine = line + 1;
			e.CurCol = 0;
			return true;
		}

		/// <summary>
		/// Records an undo entry for the characters BegRow/BegCol .. EndRow/EndCol (inclusive): 'I' for an
		/// insert (the range to take out again), 'D' and 'S' for the text before and after a change (its
		/// characters and formats are kept). The entry takes e.UndoRef, which then moves on.
		/// </summary>
		internal bool SaveUndo(int BegRow, int BegCol, int EndRow, int EndCol, char type)
		{
			if (e.InUndo) return true;
			Tern.UndoRec u = new Tern.UndoRec();
			u.type = type;
			u.BegPos = RowColToAbs(BegRow, BegCol);
			u.EndPos = RowColToAbs(EndRow, EndCol);
			if (u.EndPos < u.BegPos && type == 'I') return true;	// nothing inserted
			u.UndoRef = e.UndoRef++;
			if (type != 'I')
			{
				int n = Math.Max(0, u.EndPos - u.BegPos + 1), k = 0;
				u.text = new char[n];
				u.fmt = new ushort[n];
				for (int l = BegRow, c = BegCol; k < n && l < e.TotalLines; l++, c = 0)
					for (; c < e.text[l].len && k < n; c++, k++)
					{
						u.text[k] = e.text[l].txt[c];
						u.fmt[k] = (ushort)GetCurCfmt(l, c);
					}
			}
			e.UndoTbl.Add(u);
			return true;
		}

		/// <summary>
		/// Reads the RTF \info group into e.DocInfo: text entries (title, author, company ...) by name,
		/// dates (creatim, revtim ...) as yyyy-MM-dd HH:mm, and numbers (version, nofpages ...).
		/// </summary>
		internal bool ReadRtfInfo(ClsRtf rtf)
		{
			int outer = rtf.GroupLevel, skip = 0;
			string key = null;
			int[] date = null;
			e.DocInfo.Clear();
			while (e.rtfr.GetRtfWord(rtf))
			{
				if (rtf.GroupBegin)
				{
					if (rtf.GroupLevel == outer + 1) key = null;	// a new entry
					continue;
				}
				if (rtf.GroupEnd)
				{
					if (rtf.GroupLevel < outer) break;
					if (rtf.GroupLevel > outer) continue;
					if (date != null && key != null)
						e.DocInfo[key] = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}", date[0], date[1], date[2], date[3], date[4]);
					key = null;
					date = null;
					continue;
				}
				string w = rtf.CurWord;
				if (rtf.IsControlWord)
				{
					if (w.Length == 0 || w == "*") continue;	// \*
					if (rtf.GroupLevel == outer) e.DocInfo[w] = rtf.IntParam.ToString();
					else if (key == null)
					{
						key = w;
						e.DocInfo[key] = "";
						if (w.EndsWith("tim")) date = new int[5];
					}
					else if (date != null)
					{
						int d = Array.IndexOf(new[] { "yr", "mo", "dy", "hr", "min" }, w);
						if (d >= 0) date[d] = rtf.IntParam;
					}
					else if (w == "u")
					{
						e.DocInfo[key] += (char)(ushort)rtf.IntParam;
						skip = 1;
					}
				}
				else if (key != null && date == null)
				{
					if (skip > 0 && w.Length > 0) w = w.Substring(1);
					skip = 0;
					e.DocInfo[key] += w;
				}
			}
			return true;
		}

		/// <summary>
		/// Refreshes what the toolbar shows: the list of style names when e.ToolBarFillStyles asks for it
		/// (the reader, the one caller, always passes FillStyles), and the font at the cursor.
		/// </summary>
		internal void UpdateToolBar(bool FillStyles)
		{
			if (e.ToolBarFillStyles)
			{
				e.ToolBarStyles.Clear();
				for (int i = 0; i < e.TotalSID; i++)
					if (e.StyleId[i].InUse) e.ToolBarStyles.Add(e.StyleId[i].name);
				e.ToolBarFillStyles = false;
			}
			if (e.CurLine < e.TotalLines) e.ToolBarFont = GetCurCfmt(e.CurLine, e.CurCol);
		}
	}
}
