using System;

namespace CalvoTia.TE
{
	/// <summary>
	/// The document's lines: allocation, moving lines and characters, per-character formats and tags,
	/// line information and text positions.
	/// </summary>
	internal partial class COp
	{
		/// <summary>Most lines a document may hold.</summary>
		const int MaxTextLines = 4000000;

		/// <summary>Makes line a fresh empty line in font 0, growing the line array when needed.</summary>
		internal bool InitLine(int line)
		{
			CheckLineLimit(line + 1);
			e.text[line] = new ClsLinePtr();
			e.text[line].txt = new char[0];
			return true;
		}

		/// <summary>
		/// Returns false when the document cannot hold count lines; otherwise makes the line array hold
		/// at least count lines.
		/// </summary>
		internal bool CheckLineLimit(int count)
		{
			if (count > MaxTextLines) return false;
			if (e.text.Length < count) Array.Resize(ref e.text, count + count / 2 + 100);
			return true;
		}

		/// <summary>
		/// Inserts count fresh lines before line ('B'), or deletes count lines from line on ('D').
		/// </summary>
		internal bool MoveLineArrays(int line, int count, char dir)
		{
			int i;
			if (dir == 'D')
			{
				if (line + count > e.TotalLines) count = e.TotalLines - line;
				if (count <= 0) return false;
				Array.Copy(e.text, line + count, e.text, line, e.TotalLines - line - count);
				e.TotalLines -= count;
				for (i = e.TotalLines; i < e.TotalLines + count; i++) InitLine(i);	// the freed slots hold empty lines
				return true;
			}
			if (!CheckLineLimit(e.TotalLines + count)) return false;
			Array.Copy(e.text, line, e.text, line + count, e.TotalLines - line);
			e.TotalLines += count;
			for (i = line; i < line + count; i++) InitLine(i);
			return true;
		}

		/// <summary>
		/// Resizes the text of line to NewLen characters, keeping the first OldLen. Added characters
		/// are 0 and take the format of the last kept character.
		/// </summary>
		internal bool LineAlloc(int line, int OldLen, int NewLen)
		{
			ClsLinePtr l = e.text[line];
			int keep = Math.Min(Math.Min(OldLen, NewLen), l.txt == null ? 0 : l.txt.Length);
			char[] t = new char[NewLen];
			if (keep > 0) Array.Copy(l.txt, t, keep);
			l.txt = t;
			if (l.fmt != null)
			{
				ushort[] f = new ushort[NewLen];
				Array.Copy(l.fmt, f, Math.Min(keep, l.fmt.Length));
				for (int i = keep; i < NewLen; i++) f[i] = keep > 0 ? f[keep - 1] : l.UniFmt;
				l.fmt = f;
			}
			if (l.ctid != null)
			{
				ushort[] c = new ushort[NewLen];
				Array.Copy(l.ctid, c, Math.Min(keep, l.ctid.Length));
				l.ctid = c;
			}
			l.len = NewLen;
			return true;
		}

		/// <summary>
		/// Deletes count characters at col ('D'), or inserts count blanks before col ('B') in the format
		/// of the character there.
		/// </summary>
		internal bool MoveLineData(int line, int col, int count, char dir)
		{
			ClsLinePtr l = e.text[line];
			int len = l.len, i;
			if (dir == 'D')
			{
				if (col + count > len) count = len - col;
				if (count <= 0) return false;
				Array.Copy(l.txt, col + count, l.txt, col, len - col - count);
				if (l.fmt != null) Array.Copy(l.fmt, col + count, l.fmt, col, len - col - count);
				if (l.ctid != null) Array.Copy(l.ctid, col + count, l.ctid, col, len - col - count);
				return LineAlloc(line, len - count, len - count);
			}
			if (col > len) col = len;
			ushort f = (ushort)GetCurCfmt(line, col);
			LineAlloc(line, len, len + count);
			Array.Copy(l.txt, col, l.txt, col + count, len - col);
			if (l.fmt != null) Array.Copy(l.fmt, col, l.fmt, col + count, len - col);
			ushort[] ct = l.ctid;
			if (ct != null) Array.Copy(ct, col, ct, col + count, len - col);
			for (i = col; i < col + count; i++)
			{
				l.txt[i] = ' ';
				if (l.fmt != null) l.fmt[i] = f;
				if (ct != null) ct[i] = 0;
			}
			return true;
		}

		/// <summary>Copies count characters from src to dest.</summary>
		internal void FarMove(char[] src, char[] dest, int count)
		{
			Array.Copy(src, dest, count);
		}

		/// <summary>
		/// Returns the line's per-character format ids for editing; a line held in one format (UniFmt)
		/// gets an array filled with it. CloseCfmt stores the edit back.
		/// </summary>
		internal ushort[] OpenCfmt(int line)
		{
			ClsLinePtr l = e.text[line];
			if (l.fmt == null || l.fmt.Length < l.len)
			{
				ushort[] f = new ushort[l.len];
				for (int i = 0; i < l.len; i++) f[i] = l.fmt != null && i < l.fmt.Length ? l.fmt[i] : l.UniFmt;
				l.fmt = f;
			}
			return l.fmt;
		}

		/// <summary>Stores the line's edited formats back: a line in one format keeps it in UniFmt only.</summary>
		internal bool CloseCfmt(int line)
		{
			ClsLinePtr l = e.text[line];
			if (l.fmt == null) return true;
			int i;
			for (i = 1; i < l.len; i++) if (l.fmt[i] != l.fmt[0]) return true;
			if (l.len > 0) l.UniFmt = l.fmt[0];
			l.fmt = null;
			return true;
		}

		/// <summary>Returns the line's per-character tag ids (CharTag slots, 0 = none) for editing.</summary>
		internal ushort[] OpenCtid(int line)
		{
			ClsLinePtr l = e.text[line];
			if (l.ctid == null || l.ctid.Length < l.len) Array.Resize(ref l.ctid, l.len);
			return l.ctid;
		}

		/// <summary>Stores the line's tag ids back; a line without tags drops its array.</summary>
		internal bool CloseCtid(int line)
		{
			ClsLinePtr l = e.text[line];
			if (l.ctid != null && Array.TrueForAll(l.ctid, t => t == 0)) l.ctid = null;
			return true;
		}

		/// <summary>Gives the line a tab and width record if it has none.</summary>
		internal bool AllocTabw(int line)
		{
			if (e.text[line].tabw == null) e.text[line].tabw = new ClsTabw();
			return true;
		}

		/// <summary>Drops the line's tab and width record.</summary>
		internal bool FreeTabw(int line)
		{
			e.text[line].tabw = null;
			return true;
		}

		/// <summary>True for the characters that open or close a header or footer block.</summary>
		internal bool IsHdrFtrChar(int ch)
		{
			return ch == HEADER_CHAR || ch == FOOTER_CHAR || ch == FIRST_HEADER_CHAR || ch == FIRST_FOOTER_CHAR ||
				ch == FIRST_HEADER_LEFT_CHAR || ch == FIRST_HEADER_RIGHT_CHAR || ch == FIRST_FOOTER_LEFT_CHAR || ch == FIRST_FOOTER_RIGHT_CHAR;
		}

		/// <summary>
		/// True for characters that end a line: paragraph, cell, row, page, section and column breaks
		/// and header/footer markers.
		/// </summary>
		internal bool IsBreakChar(int ch)
		{
			return ch == e.ParaChar || ch == e.CellChar || ch == ROW_CHAR || ch == PAGE_CHAR || ch == SECT_CHAR ||
				ch == COLUMN_CHAR || IsHdrFtrChar(ch);
		}

		/// <summary>Marks a line ending in a header (LFLAG_HDRS) or footer marker as a header/footer boundary.</summary>
		internal bool SetHdrFtrLineFlags(int line, int ch)
		{
			if (!IsHdrFtrChar(ch)) return false;
			bool hdr = ch == HEADER_CHAR || ch == FIRST_HEADER_CHAR || ch == FIRST_HEADER_LEFT_CHAR || ch == FIRST_HEADER_RIGHT_CHAR;
			e.text[line].flags |= hdr ? LFLAG_HDRS : LFLAG_HDRS_FTRS & ~LFLAG_HDRS;
			return true;
		}

		/// <summary>
		/// True when the line has any asked kind: 16 ends a cell, 32 ends a table row, 1024 holds a
		/// picture or object, 16384 holds a page number field.
		/// </summary>
		internal bool LineInfo(int line, int type)
		{
			ClsLinePtr l = e.text[line];
			if (l.len == 0) return false;
			char last = l.txt[l.len - 1];
			if (True(type & 16) && last == e.CellChar) return true;
			if (True(type & 32) && last == ROW_CHAR) return true;
			if (False(type & (1024 | 16384))) return false;
			for (int i = 0; i < l.len; i++)
			{
				int f = l.fmt != null ? l.fmt[i] : l.UniFmt;
				if (True(type & 1024) && True(e.TerFont[f].style & 128)) return true;   // picture font
				if (True(type & 16384) && (e.TerFont[f].FieldId == RFC.FLD_PAGE || e.TerFont[f].FieldId == RFC.FLD_NUMPAGES)) return true;
				if (l.fmt == null) break;
			}
			return false;
		}

		/// <summary>True when every character of the line is hidden text.</summary>
		internal bool IsHiddenLine(int line)
		{
			ClsLinePtr l = e.text[line];
			for (int i = 0; i < l.len; i++)
				if (False(e.TerFont[l.fmt != null ? l.fmt[i] : l.UniFmt].style & STYLE_HIDDEN)) return false;
			return l.len > 0;
		}

		/// <summary>
		/// Gives the line's characters the paragraph style StyId: each font is replaced by the same font
		/// with that ParaStyId, made when missing.
		/// </summary>
		internal bool ChangeLineTextStyle(int line, int StyId)
		{
			ushort[] f = OpenCfmt(line);
			for (int i = 0; i < f.Length; i++)
			{
				int old = f[i], n;
				if (e.TerFont[old].ParaStyId == StyId || True(e.TerFont[old].style & 128)) continue;
				for (n = 0; n < e.TotalFonts; n++)
					if (e.TerFont[n].InUse && e.TerFont[n].ParaStyId == StyId && e.TerFont[n].TempStyle == 0 &&
						e.TerFont[n].TwipsSize == e.TerFont[old].TwipsSize && e.TerFont[n].style == e.TerFont[old].style &&
						e.TerFont[n].TextColor == e.TerFont[old].TextColor && e.TerFont[n].TextBkColor == e.TerFont[old].TextBkColor &&
						e.TerFont[n].CharStyId == e.TerFont[old].CharStyId && e.TerFont[n].FieldId == e.TerFont[old].FieldId &&
						e.TerFont[n].CharSet == e.TerFont[old].CharSet && e.TerFont[n].offset == e.TerFont[old].offset &&
						strcmpi(e.TerFont[n].TypeFace, e.TerFont[old].TypeFace) == 0) break;
				if (n == e.TotalFonts)
				{
					if ((n = FindOpenSlot()) < 0) continue;
					e.TerFont[n] = e.TerFont[old];
					e.TerFont[n].ParaStyId = StyId;
					e.TerFont[n].CharWidth = null;
					if (!CreateOneFont(e.TerGr, n, true)) continue;
				}
				for (int j = i; j < f.Length; j++) if (f[j] == old) f[j] = (ushort)n;
			}
			return CloseCfmt(line);
		}

		/// <summary>Format id of the character at line, col (the last one when col is past the end).</summary>
		internal int GetCurCfmt(int line, int col)
		{
			ClsLinePtr l = e.text[line];
			if (l.fmt == null || l.len == 0) return l.UniFmt;
			if (col >= l.len) col = l.len - 1;
			return l.fmt[col < 0 ? 0 : col];
		}

		/// <summary>Format id of the character before line, col, taken from the previous line at column 0.</summary>
		internal int GetPrevCfmt(int line, int col)
		{
			if (col > 0) return GetCurCfmt(line, col - 1);
			if (line > 0) return GetCurCfmt(line - 1, e.text[line - 1].len - 1);
			return GetCurCfmt(line, col);
		}

		/// <summary>The character at line, col, or 0 past the line's end.</summary>
		internal char GetCurChar(int line, int col)
		{
			return col >= 0 && col < e.text[line].len ? e.text[line].txt[col] : '\0';
		}

		/// <summary>Moves line, col to the next character; false at the end of the document.</summary>
		internal bool NextTextPos(ref int line, ref int col)
		{
			if (col + 1 < e.text[line].len) { col++; return true; }
			int l = line + 1;
			while (l < e.TotalLines && e.text[l].len == 0) l++;
			if (l >= e.TotalLines) return false;
			line = l;
			col = 0;
			return true;
		}

		/// <summary>Character offset of line, col from the start of the document.</summary>
		internal int RowColToAbs(int line, int col)
		{
			int abs = col;
			for (int i = 0; i < line && i < e.TotalLines; i++) abs += e.text[i].len;
			return abs;
		}

		/// <summary>Line and column of the character offset abs, kept inside the last line.</summary>
		internal bool AbsToRowCol(int abs, out int line, out int col)
		{
			if (abs < 0) abs = 0;
			for (line = 0; line < e.TotalLines - 1 && abs >= e.text[line].len; line++) abs -= e.text[line].len;
			col = Math.Min(abs, e.text[line].len);
			return true;
		}

		/// <summary>Returns a free CharTag slot (slot 0 means no tag), growing the table when full.</summary>
		internal int GetTagSlot()
		{
			int i;
			for (i = 1; i < e.CharTag.Length; i++) if (!e.CharTag[i].InUse) break;
			if (i >= ushort.MaxValue) return -1;
			if (i == e.CharTag.Length) Array.Resize(ref e.CharTag, i * 2);
			e.CharTag[i] = new StrCharTag();
			return i;
		}

		/// <summary>
		/// Adds a tag of the type, name and aux values to the character at line, col, after any tags
		/// it already has. Returns the tag slot, or -1.
		/// </summary>
		internal int SetTag(int line, int col, int type, string name, string aux, int AuxInt)
		{
			int i = GetTagSlot(), j;
			if (i < 0 || col >= e.text[line].len) return -1;
			e.CharTag[i].InUse = true;
			e.CharTag[i].type = type;
			e.CharTag[i].name = name;
			e.CharTag[i].AuxText = aux;
			e.CharTag[i].AuxInt = AuxInt;
			ushort[] ct = OpenCtid(line);
			if (ct[col] == 0) ct[col] = (ushort)i;
			else
			{
				for (j = ct[col]; e.CharTag[j].next > 0; j = e.CharTag[j].next) ;
				e.CharTag[j].next = i;
			}
			CloseCtid(line);
			return i;
		}

		/// <summary>
		/// Moves the tags of the character at line, col (about to be deleted) to the character before
		/// it, or after it at column 0.
		/// </summary>
		internal bool TransferTags(int line, int col)
		{
			ushort[] ct = e.text[line].ctid;
			if (ct == null || col >= ct.Length || ct[col] == 0) return false;
			int tag = ct[col], to = col > 0 ? col - 1 : col + 1, j;
			ct[col] = 0;
			if (to >= e.text[line].len)
			{
				for (j = tag; j > 0; j = e.CharTag[j].next) e.CharTag[j].InUse = false;   // no character left to carry them
				return CloseCtid(line);
			}
			if (ct[to] == 0) ct[to] = (ushort)tag;
			else
			{
				for (j = ct[to]; e.CharTag[j].next > 0; j = e.CharTag[j].next) ;
				e.CharTag[j].next = tag;
			}
			return true;
		}
	}
}
