/*
 * Converts text runs and pictures read from an RTF stream into editor lines and finds or creates
 * the font entries they use. ImportRtfTextLine gets an insertion line, converts 8-bit text to
 * Unicode through RtfTextToUnicode based on the group's character set, and copies the text into
 * the line. It then picks a font with GetRtfFontId and sets line flags, paragraph formats, cell
 * ids, cell parents and frame ids, mostly according to the run's last character. ImportRtfPicture
 * inserts a one-character picture line instead. ReadRtfReviewers maps reviewer subgroups to
 * reviewer slots, and ApplyRtfTagId puts a pending tag id on the first character of a line. Both
 * import methods share the editor state in e and the parser state in rtf, advance e.CurLine and
 * set rtf.SomeTextRead.
 */
using System;
using System.Drawing;

namespace CalvoTia
{
	namespace TE
	{
		/// <summary>
		/// Rtf file importer.
        /// </summary>
		internal partial class CRtfr: COp
		{

		/// <include file='DOCMAIN.XML' path='doc/member[@name="CRtfr.ImportRtfTextLine"]/*' />  
		internal bool 	ImportRtfTextLine (ref tc.StrRtfGroup group, string text)
		{
		int 		l;
		int 		n;
		int 		FieldId;
		char[] 		s;
		char 		x;
		tc.ClsRtf 	rtf;
		int 		z;
		int 		ar;
		bool 		IsTableNewGroup = false;
	
		rtf = group.rtf;
		//
		// Get insertion line
		//               
		if (-1 == (ar = GetRtfInsertionLine (rtf)))
			return false;
		//
		// Set new rtf document tags
		//
		SetRtfParaFID (ar, ref group);
		// When style bit 2048 is set, SetRtfFootnote is given the line just before the insertion
		// line, not the new one.
		if (True (group.style & 2048))
			SetRtfFootnote (ref group, ar -1);
		// This uppercases the parser's output buffer, not the text argument; group.caps further
		// down uppercases the text itself.
		if (True (group.gflags & 4096) && (rtf.OutBufLen > 0))
			rtf.OutBuf = rtf.OutBuf.ToUpper ();
		l = text.Length;

		// Code page conversion is skipped when flags2 bit 32 is set or the buffer already holds
		// Unicode.
		if (False (rtf.flags2 & 32) && !rtf.OutBufHasUnicode)
		{
		string		s1;
		int		CharSet;
		string		s2, s3;

			CharSet = group.CharType;
			n = 0;
			// The set used for the choice below is CharSetDB for CharType 3 with a DB typeface,
			// CharSetHi for CharType 2 with a Hi typeface, and CharSet otherwise.
			if (CharSet == 3 && group.TypeFaceDB != null && group.TypeFaceDB.Length > 0)
				n = group.CharSetDB;
			else if (CharSet == 2 && group.TypeFaceHi != null && group.TypeFaceHi.Length > 0)
				n = group.CharSetHi;
			else 
				n = group.CharSet;
			if (group.CharType == 3)
			{
				// Bit 16 of gflags2 ends up set only when conversion shortens the text, for
				// example 4 bytes giving 2 characters; GetRtfFontId reads this bit when choosing
				// the character type.
				tc.ResetUintFlag (ref group.gflags2, 16); 
				if (RtfTextToUnicode (rtf, text, out s1, ref group))
				{
					if (s1.Length < text.Length) group.gflags2 |= 16;
					text = s1;
				}
			}
			else if (n >= 2 && l > 0)
			{
				// A trailing character below a space is cut off before conversion and appended
				// again afterwards. For "abc" plus 0x0d, "abc" is converted and 0x0d is re-added.
				// A run holding only that character gives l 0 and stays unchanged.
				x = text[l-1];
				if (x < ' ') l --;  // Last char is para or table char
				if (l > 0)
				{
					if (x < ' ') text = text.Substring(0,l);
					if (RtfTextToUnicode (rtf, text, out s1, ref group))
						text = s1;
					if (x < ' ') text += new string (x,1);
				}		
			}
			else
			{
				// Finds the first character that is 256 or above or lies in 0x80..0xa1; if there
				// is none, n equals l and the text is kept as it is.
				for (n = 0; n < l; n ++)
				{
					if (text[n] >= 256)
						break;
					if (text[n] >= 0x80 && text[n] <=0xa1)
						break;
				}
				if (n < l)
				{
					s1 = text.Substring(0,n);
					// From that point, characters below 0x80 or in 0xa2..0xff are copied unchanged
					// and each other character is converted alone. A character above 255 makes
					// RtfTextToUnicode return false, so it is kept as is.
					for (; n < l; n ++)
					{
						if (text[n] < 0x80)
							s1 += new string (text[n],1);
						else if (text[n] > 0xa1 && text[n] < 256)
							s1 += new string (text[n],1);
						else
						{
							s2 = new string (text[n],1);
							if (RtfTextToUnicode(rtf, s2, out s3, ref group))
								s2 = s3;
							s1 += s2;
						}			
					}
					text = s1;
				}
			}
		}

		// Leading characters are dropped while IgnoreCount is positive, and any rest carries over
		// to later runs. With a count of 3, "abcde" becomes "de" and the count becomes 0; "ab"
		// becomes "" and the count becomes 1.
		if (group.IgnoreCount > 0)
		{
			l = text.Length;
			n = l > group.IgnoreCount ? group.IgnoreCount : l;
			if (n == l) text ="";
			else text = text.Substring(n);
			group.IgnoreCount -= n;
		}
		if (group.caps)
			text = text.ToUpper();

		l = text.Length;
		// A lone 0x0f run with CharId 0 is emptied when the previous line also ends in 0x0f and
		// that character's font has a positive CharId.
		if (l == 1 && text[0] == '\x0f' && group.CharId == 0 && ar > 0 && e.text[ar-1].len > 0)
		{
		int		PrevLen;
		char[]		line;
		ushort[]	f;
		int		fid;

			PrevLen = e.text[ar-1].len;
			line = e.text[ar-1].txt;
			if (line[PrevLen-1] == '\x0f')
			{
				f = OpenCfmt(ar-1);
				fid = e.TerFont[f[PrevLen-1]].CharId;
				if (fid > 0)
				{
					text = "";
					l = text.Length;
				}
			}
		}

		// Both format fields are cleared before LineAlloc so the new line starts with no
		// per-character formatting.
		e.text[ar].fmt = null;
		e.text[ar].UniFmt = 0;

		LineAlloc(ar, 0, l); 
		s = e.text[ar].txt;
		if (l > 0) FarMove (text.ToCharArray(), s, l);
		n = GetRtfFontId (rtf, group);
		// FieldId is taken from the text font before any picture font replaces n, so the field flags set
		// below follow the text font.
		FieldId = e.TerFont[n].FieldId;
		// A picture font replaces the text font only when the slot is in use and its style has bit
		// 128.
		if (group.PictId > 0 && 
			e.TerFont[group.PictId].InUse && 
			True (e.TerFont[group.PictId].style & 128)
			)
		{
			// use pic font id
			n = group.PictId;
		}
		// The whole line uses the single font id in UniFmt, with no per-character format array;
		// its height comes from that font's printer metrics.
		e.text[ar].fmt = null;
		e.text[ar].UniFmt = (ushort)n;
		e.text[ar].y = 0;
		e.text[ar].x = 0;
		e.text[ar].height = e.PrtFont[n].height;
		e.text[ar].cid = e.RtfCurCellId;
		SetRtfParaId (ar, ref group);

		if (text.Length == 1)
		{
			// A lone 0x14 gets a table-wrap record of type 2 in the current wrap section and later
			// receives a "Section" tag.
			if (text[0] == '\x14' && AllocTabw (ar))
			{
				e.text[ar].tabw.type = 2;
				e.text[ar].tabw.section = e.WrapSect;
				e.text[ar].tabw.count = 0;
				IsTableNewGroup = true;
			}
			// A lone 0x14 takes the previous line's paragraph format, and both 0x14 and 0x0c lines
			// get frame id 0.
			if (text[0] == (char) 0x14 && ar > 0) e.text[ar].pfmt = e.text[ar-1].pfmt;
			if (text[0] == (char) 0x14 || text[0] == (char) 0x0c) e.text[ar].fid = 0;
			// A lone 0x12 whose frame id differs from the previous line's takes that id, which
			// also becomes RtfParaFID; a positive id restores the previous frame info.
			if (text[0] == (char) 0x12 && ar > 0 && e.text[ar].fid != e.text[ar-1].fid)
			{
				e.text[ar].fid	= e.RtfParaFID = e.text[ar-1].fid;
				if (e.RtfParaFID > 0)
					e.RtfParaFrameInfo = e.PrevRtfParaFrameInfo;
			}
			// When the line two back is also a lone 0x11 or 0x10 and the line in between is a lone
			// 0x15, that middle line goes through MoveLineData and its first character is then set
			// to a space.
			if (text[0] == (char)0x11 || text[0] == (char)0x10)
			{
				if (ar-2 >= 0 && e.text[ar-2].len == 1 && e.text[ar-1].len == 1)
				{
					x = e.text[ar-2].txt[0];
					if (x == (char)0x11 || x == (char)0x10)
					{
						s = e.text[ar-1].txt;
						x = s[0];
						if (x == (char)0x15)
						{
							MoveLineData (ar-1, 0, 1, 'B');
							s = e.text[ar-1].txt;
							s[0] = ' ';
						}
					}
				}
			}
			SetHdrFtrLineFlags(ar, text[0]);
		}
		l = text.Length;
		// Bit 32 of flags1 is cleared for every run and set again only when the run ends in
		// ParaChar.
		tc.ResetUintFlag (ref rtf.flags1, 32);
		if (l > 0)
		{
			x = text[l-1];
			if (x == e.ParaChar) rtf.flags1 |= 32;
			// A run ending in 0x12 gets table-wrap type bit 32 and one ending in CellChar gets bit
			// 16. The record is allocated when missing and changed only if allocation succeeded.
			if (x == '\x12' || x == e.CellChar)
			{
				if (e.text[ar].tabw == null) AllocTabw (ar);
				if (True (e.text[ar].tabw))
				{
				    if (x == '\x12') e.text[ar].tabw.type |= 32;
	 			    else if (x == e.CellChar) 	e.text[ar].tabw.type |= 16;
				}
			}
			SetHdrFtrLineFlags (ar, x);
			// Flag bit 1 marks a line that ends a paragraph or cell; the backward scans below stop
			// at or search for it.
			if (x == e.ParaChar || x == e.CellChar) e.text[ar].flags |= 1;
			// Field ids 9, 11, 12 and 13 from the text font, taken before any picture font, each
			// set their own line flag bit.
			if (FieldId == 9) e.text[ar].flags |= 16777216;
			if (FieldId == 11) e.text[ar].flags |= 134217728;
			if (FieldId == 12) e.text[ar].flags |= 1073741824;
			if (FieldId == 13) e.text[ar].flags2 |= 4;
			rtf.PrevField = FieldId;
			// Flag bit 2 marks lines ending in 0x0c, 0x14, 0x16, 0x12 or a header or footer
			// character; 0x14 also sets bit 2048.
			if (x == (char) 0x0c || x == (char) 0x14 || x == (char) 0x16 || x == (char) 0x12 || IsHdrFtrChar(x))
				e.text[ar].flags |= 2;
			if (x == (char) 0x14) e.text[ar].flags |= 2048;
			// Font style bit 32768 sets flags2 bit 2 and a global TerOpFlags bit; otherwise style
			// bit 2048 sets line flag 65536.
			if (True(e.TerFont[n].style & 32768))
			{
				e.text[ar].flags2 |= 2;
				e.TerOpFlags |= 1073741824;
			}
			else if (True(e.TerFont[n].style & 2048))
				e.text[ar].flags |= 65536;
			// A paragraph end in a style-2048 font takes the format of the nearest earlier line
			// with flag bit 1.
			if (True(e.TerFont[n].style & 2048) && True(e.text[ar].flags & 1) && ar > 0)
			{
				z = ar - 1;
				while (!(z < 0))
				{
					if (True (e.text[z].flags & 1))
					{
						e.text[ar].pfmt = e.text[z].pfmt;
						break;
					}
					else z--;
				}
			}
			if (True(e.text[ar].flags & 1))
			{
				z = ar - 1;
				while (z >= 0 && False(e.text[z].flags & 3))
				{
					e.text[z].pfmt = e.text[ar].pfmt;
					z--;
				}
			}
			// When the cell has a previous cell, earlier lines with no cell, back to the last line
			// of type-16 cell end, are put into this cell. Their paragraph format also gets pflags
			// bit 2.
			if (ar > 0 && x == e.CellChar && e.text[ar].cid > 0 && e.cell[e.text[ar].cid].PrevCell > 0)
			{
			int	current_cell = e.text[ar].cid;

				z = ar -1;
				while (!(z < 0))
				{
				int	cellId;
				int	zpfmt;
				
					if (True (e.text[z].tabw) && True (e.text[z].tabw.type & 16))
						break;
					if ((cellId = e.text[z].cid) == 0)
					{
						e.text[z].cid = current_cell;
						zpfmt = e.text[z].pfmt;
						if (False (e.PfmtId[zpfmt].pflags & 2))
							e.text[z].pfmt = SetParaParam(zpfmt, 9, e.PfmtId[zpfmt].pflags | 2);
					}
					z--;
				}
			}
			//
			// Set correct cell parents
			//
			if (ar > 0 && x == e.CellChar && e.text[ar].cid > 0)
			{
				// Walks back through lines that have a cell and stops at a different cell whose
				// level is the same or lower. Cells exactly one level deeper get this cell as
				// parent; deeper cells are skipped. With level 0 here, a level-1 cell is
				// re-parented and a level-2 cell is passed over.
				int current_cell = e.text[ar].cid;
				int	x_level = e.cell[current_cell].level;
				z = ar -1;
				while (z >= 0)
				{
				int	i, ilevel;

					if ((i = e.text[z].cid) <= 0) break;
					ilevel = e.cell[i].level;
					if (i != current_cell)
					{
						if (ilevel <= x_level) break;
						if (ilevel == x_level + 1 && x_level >= 0)
							e.cell[i].ParentCell = current_cell;
					}
					z--;
				}
			}

			if (ar > 0 && x == (char) 0x12)
			{
			int		AdjacentFid = 0;

				// A row end takes the previous line's paragraph format.
				e.text[ar].pfmt = e.text[ar-1].pfmt;
				//
				// Use the frame id of the nearest line of the same table
				//
				if (e.TotalParaFrames > 1)
				{
				int		current_cell = e.text[ar].cid;
				int		row = e.cell[current_cell].row;

					// Searches backward from the row end through this row and rows linked by
					// PrevRow for the first positive frame id. The search stops at a line outside
					// any cell or at a row that is not the previous one.
					for (z = ar; z >= 0; z--)
					{
					int		cellId;

						if (False (cellId = e.text[z].cid)) break;
						if (e.cell[cellId].row != row)
						{
							if (e.TableRow[row].PrevRow != e.cell[cellId].row) break;
							row = e.cell[cellId].row;
						}
						if ((AdjacentFid = e.text[z].fid) > 0) break;
					}
					if (AdjacentFid > 0)
					{
						// The same backward walk then gives every line in that range the frame id
						// that was found.
						row = e.cell[e.text[ar].cid].row;
						for (z = ar; z >= 0; z--)
						{
						int		cellId;

							if (False (cellId = e.text[z].cid)) break;
							if (e.cell[cellId].row != row)
							{
								if (e.TableRow[row].PrevRow != e.cell[cellId].row) break;
								row = e.cell[cellId].row;
							}
							e.text[z].fid = AdjacentFid;
						}
					}
				}
			}
			if (ar > 0 && e.text[ar-1].fid > 0 && e.text[ar-1].fid != e.text[ar].fid &&
				e.text[ar-1].len > 0)
			{
				// When the previous line is framed with a different frame id and does not end a
				// paragraph, a one-character ParaChar line with flag 1 and no cell is set up at
				// ar. Then ar and CurLine each advance by one.
				l = e.text[ar-1].len;
				s = e.text[ar-1].txt;
				x = s[l-1];
				if (x != e.ParaChar)
				{
					//
					// The previous framed line does not end a paragraph,
					// insert a para char
					//
					MoveLineArrays (ar, 1, 'B');
					e.text[ar].cid = 0;
					e.text[ar].flags = 1;
					LineAlloc(ar, 0, 1);
					s = e.text[ar].txt;
					s[0] = e.ParaChar;
					ar ++;
					e.CurLine ++;
				}
			}
		}
		// A pending tag id goes on the line's first character.
		if (True (rtf.TagId)) ApplyRtfTagId (rtf, ar);
		
		if (IsTableNewGroup)
		{
		int		mySectId = e.WrapSect;
		// For wrap section 3 the tag text is "Section3".
		string		AddHyp = "Section" + mySectId.ToString();

			SetTag (ar, 0, 4, AddHyp, null, e.WrapSect);
		}
	
		rtf.SomeTextRead = true;
		// CurLine moves past the line just written.
		e.CurLine ++;
		return true;		
		}

		/// <include file='DOCMAIN.XML' path='doc/member[@name="CRtfr.GetRtfFontId"]/*' />  
		internal int GetRtfFontId(tc.ClsRtf rtf, tc.StrRtfGroup group)
		{
		int curft;
		int	n;
		int FontId = 0;
		string		FontTypeFace;
		int 		fnstyle;
		Color		BkColor;
		int		CharSet;
		bool		UseHiFont = false;
		bool		UseDBFont = false;
		int		PointSize;
		int		FieldId;
		int		CharType;

		// The footnote reset font is used once: the group keeps its FNOTEALL style bits and takes
		// the rest of its style, colors, size and face from that font, then FootnoteRestFont is
		// cleared.
		if (True (group.style & 4096) && False (group.style & 2048) &&
			e.FootnoteRestFont > 0 && e.FootnoteRestFont < e.TotalFonts)
		{
			group.style    = (group.style & FNOTEALL) | (e.TerFont[e.FootnoteRestFont].style & FNOTENONE); 
			group.TextColor   = e.TerFont[e.FootnoteRestFont].TextColor ;  
			group.TextBkColor = e.TerFont[e.FootnoteRestFont].TextBkColor;  
			group.UlineColor  = e.TerFont[e.FootnoteRestFont].UlineColor ; 
			group.PointSize2  = e.TerFont[e.FootnoteRestFont].TwipsSize / 10;           
			group.TypeFace    = e.TerFont[e.FootnoteRestFont].TypeFace;
			e.FootnoteRestFont = 0;
		}
		FontTypeFace = group.TypeFace;
		if (FontTypeFace.Length == 0) FontTypeFace = e.TerArg.FontTypeFace;
		// Sizes are compared as PointSize2 times 10, so 20 gives 200, and 0 falls back to 240.
		PointSize = group.PointSize2 * 10;
		if (PointSize == 0) PointSize = 24 * 10;
		CharSet = group.CharSet;
		CharType = group.CharType;
		// A type-3 group that was not shortened by conversion is treated as single-byte when the
		// first buffered character is below 256.
		if (CharType == 3 && False (group.gflags2 & 16) && rtf.OutBufLen > 0)
		{
			if (rtf.OutBuf[0] < 256)
				CharType = 1;
		}
		if (rtf.OutBufHasUnicode && rtf.OutBufLen > 0)
		{
		bool		AsianUc = false;

			// For Unicode text the first character picks the font. With type 3, 0x4e2d lies in
			// 0x2e00..0x9faf and selects the DB font, while characters at or below 0x2e00 select
			// the Hi font. Other types use the Hi font.
			if (CharType == 3)
			{
			char		c;
		
				c = rtf.OutBuf[0];
				if (c > 0x2e00)
				{
				ushort	uc;
					uc = (ushort)c;
					AsianUc = (uc >= 0x2e00 && uc <= 0x9faf) ||
								(uc >= 0xf900 && uc < 0xfaff) ||
								(uc >= 0xfe30 && uc < 0xfe4f) ||
								(uc >= 0xff00 && uc < 0xffef);
					if (!AsianUc)
						AsianUc = uc >= 0x4e00 && uc <= 0xa7ff;
				}
				if (AsianUc)
					UseDBFont = true;
				else
					UseHiFont = true;
			}
			else 
				UseHiFont = true;
		}
		else if (CharType == 2)
		{
			UseHiFont = true;
		}
		// With no Hi typeface the Hi font is not used. Type 3 with a DB typeface and no Unicode
		// always uses the DB font.
		if (UseHiFont && (group.TypeFaceHi == null || group.TypeFaceHi.Length == 0)) UseHiFont = false;
		if (CharType == 3 && group.TypeFaceDB != null && group.TypeFaceDB.Length > 0 && 
				!rtf.OutBufHasUnicode)
		{
			UseDBFont = true;
			UseHiFont = false;
		}
		if (UseHiFont)
		{
			FontTypeFace = group.TypeFaceHi;
			CharSet = group.CharSetHi;
		}
		else if (UseDBFont)
		{
			FontTypeFace = group.TypeFaceDB;
			CharSet = group.CharSetDB;
		}
		//
		// rtl languages (Hebrew or Arabic) must have
		// different fonts than non rtls
		//
		if (group.rtlch)
		{
			// Right-to-left text keeps charset 177 or 178: otherwise the previous charset is used
			// if it is one of them, or else 177.
			if (CharSet != 178 && CharSet != 177)
			{
				CharSet = group.PrevCharSet;
				if (CharSet != 178 && CharSet != 177)
					CharSet = 177;
			}
		}
		group.PrevCharSet = CharSet;
		fnstyle 	= group.style;

		// An initial field id of 2 also overrides the style and AuxId, and any positive initial
		// field id overrides the group's field id.
		if (rtf.InitFieldId == 2)
		{
			fnstyle 		= rtf.InitStyle;
			group.AuxId 		= rtf.InitAuxId;
		}
		if (rtf.InitFieldId > 0) FieldId = rtf.InitFieldId; else FieldId = group.FieldId;
		// A character pattern with a non-white color supplies the background instead of
		// TextBkColor.
		if (group.CharBkPat != 0 && !IsSameColor(group.CharPatBC, tc.CLR_WHITE))
				BkColor = group.CharPatBC;
		else 	BkColor = group.TextBkColor;
		// Revision data is cleared when the group is not revised or deleted, so the search below
		// cannot match on stale values.
		if (!group.revised)
		{
			group.InsRev = 0;
			group.InsTime   = null;
		}
		if (!group.deleted)
		{
			group.DelRev = 0;
			group.DelTime   = null;
		}
		
		// Linear search for an in-use entry matching every attribute. Entries with a TempStyle
		// never match, charset 1 matches any charset, and field codes are compared only when
		// FieldId is positive.
		for (curft = 0; curft < e.TotalFonts; curft ++)
		{
			if (False (e.TerFont[curft].InUse)) continue; 
			if (e.TerFont[curft].TwipsSize != PointSize) continue;
			if (e.TerFont[curft].style != fnstyle) continue;
			if (e.TerFont[curft].TextColor != group.TextColor) continue;
			if (e.TerFont[curft].TextBkColor != BkColor) continue;
			if (e.TerFont[curft].UlineColor != group.UlineColor) continue;
			if (e.TerFont[curft].CharStyId != group.CharStyId) continue;
			if (e.TerFont[curft].ParaStyId != group.ParaStyId) continue;
			if (e.TerFont[curft].expand != group.expand) continue;
			if (e.TerFont[curft].ScaleX != group.CharScaleX) continue;  
			if (e.TerFont[curft].rtlch != group.rtlch) continue;  
			if (e.TerFont[curft].flow != group.CharFlow) continue;  
			if (e.TerFont[curft].lang != group.lang) continue;  
			if (e.TerFont[curft].FieldId != FieldId) continue;
			if (e.TerFont[curft].AuxId != group.AuxId) continue;
			if (e.TerFont[curft].CharId != group.CharId) continue;
			if (e.TerFont[curft].offset != group.offset) continue;  
			if (e.TerFont[curft].TextAngle != group.TextAngle) continue;
			if (e.TerFont[curft].TempStyle != 0) continue; 
			if (FieldId > 0 && !IsSameFieldCode (e.TerFont[curft].FieldCode, rtf.FieldCode)) continue;
			if (e.TerFont[curft].CharSet != CharSet && CharSet != 1) continue;  
			if (strcmpi (e.TerFont[curft].TypeFace, FontTypeFace) != 0) continue;
			if (e.TerFont[curft].InsRev != group.InsRev) continue;
			if (!Object.Equals (e.TerFont[curft].InsTime, group.InsTime)) continue;
			if (e.TerFont[curft].DelRev != group.DelRev) continue;
			if (!Object.Equals (e.TerFont[curft].DelTime, group.DelTime)) continue;
			break;
		}	
		FontId = curft;
		//
		// Font not yet found, create a new one
		//
		if (FontId == e.TotalFonts)
		{
			//
			// Look for open slot
			//
			for (curft = 0; curft < e.TotalFonts; curft ++)
				if (False (e.TerFont[curft].InUse))
					break;
			// With no match, the first unused slot is reused. When there is none the table grows
			// by a third plus one when full, so 30 becomes 41, and the entry is appended.
			FontId = curft;
			if (FontId == e.TotalFonts)
			{
			int	NewMaxFonts;
		
				if (e.TotalFonts >= e.MaxFonts)
				{
					NewMaxFonts = e.MaxFonts + e.MaxFonts / 3 + 1;
					if (NewMaxFonts <= e.TotalFonts) NewMaxFonts = e.TotalFonts + 1;
					ExpandFontTable (NewMaxFonts);
				}
				FontId = e.TotalFonts;
				e.TotalFonts ++;
			}
			// Slot 0 is never initialized here. FontId 0 is also returned when CreateOneFont
			// fails.
			if (FontId != 0)
			{
			
				InitTerObject (FontId);
				e.TerFont[FontId].InUse		= true;
				e.TerFont[FontId].TypeFace		= FontTypeFace;
				e.TerFont[FontId].TwipsSize		= PointSize;
				e.TerFont[FontId].TextColor		= group.TextColor;
				e.TerFont[FontId].TextBkColor	= BkColor;
				e.TerFont[FontId].UlineColor	= group.UlineColor;
				e.TerFont[FontId].style		= fnstyle;
				e.TerFont[FontId].FieldId		= FieldId;
				e.TerFont[FontId].AuxId		= group.AuxId;
				e.TerFont[FontId].CharId		= group.CharId;
				e.TerFont[FontId].lang		= group.lang;
				e.TerFont[FontId].offset		= group.offset;  
				e.TerFont[FontId].TextAngle		= group.TextAngle;
				e.TerFont[FontId].CharStyId		= group.CharStyId;
				e.TerFont[FontId].ParaStyId		= group.ParaStyId;
				e.TerFont[FontId].expand		= group.expand;
				e.TerFont[FontId].ScaleX		= group.CharScaleX;
				e.TerFont[FontId].rtlch		= group.rtlch;
				e.TerFont[FontId].flow		= group.CharFlow;
				e.TerFont[FontId].CharSet		= (byte)CharSet;
				if (True (FieldId) && True (rtf.FieldCode))
				{
					e.TerFont[FontId].FieldCode = rtf.FieldCode;
				}
				else e.TerFont[FontId].FieldCode = null;
				string	family = group.FontFamily;
				if (UseHiFont && group.FontFamilyHi != null && group.FontFamilyHi.Length > 0) family = group.FontFamilyHi;
				// Family names compared with strcmpi map to codes 0x10 to 0x50, and any other name
				// maps to 0.
				if (strcmpi (family, "Roman") == 0) 
					n = (byte) 0x10;	// RTF_ROMAN; 
				else if (strcmpi (family, "swiss") == 0) 
					n = (byte) 0x20;	// RTF_SWISS; 
				else if (strcmpi (family, "modern") == 0) 
					n = (byte) 0x30;	// RTF_MODERN; 
				else if (strcmpi (family, "script") == 0) 
					n = (byte) 0x40;	// RTF_SCRIPT; 
				else if (strcmpi (family, "decor") == 0) 
					n = (byte) 0x50;	// RTF_DECORATIVE; 
				else 
					n = 0;
				e.TerFont[FontId].FontFamily = (byte) n;	
				e.TerFont[FontId].InsRev   = group.InsRev;
				e.TerFont[FontId].InsTime  = group.InsTime == null ? null : group.InsTime.Copy();
				e.TerFont[FontId].DelRev   = group.DelRev;
				e.TerFont[FontId].DelTime  = group.DelTime == null ? null : group.DelTime.Copy();
				if (!CreateOneFont (e.TerGr, FontId, true))
					FontId  = 0;
			}
		}
		return FontId;		
		}
		/// <include file='DOCMAIN.XML' path='doc/member[@name="CRtfr.ImportRtfPicture"]/*' />  
		internal bool ImportRtfPicture(ref tc.StrRtfGroup group, tc.StrRtfPict pic)
		{
		int 		l;
		char[] 	s;
		ushort[] 	f;
		tc.ClsRtf 	rtf;

		rtf = group.rtf;
		// An existing picture id is reused; otherwise a free slot is taken, and false is returned
		// when there is none.
		if (pic.PictId > 0) e.CurObject = l = pic.PictId;
		else
		{
		        if ((l = FindOpenSlot()) == -1) return false;
            		e.CurObject = l;

			//
			// Animated picture sequence
			//
			if (True (group.gflags & 1024))
			{
				// An animated sequence is built and its result returned, without inserting a line.
				return BuildRtfAnimSeq (ref group, pic, l);
			}		
		}		
		//
		// Get insertion line
		//               
		int		ar;
		if (-1 == (ar = GetRtfInsertionLine (rtf)))
			return false;
		//
		// Set new rtf document tags
		//
		SetRtfParaFID (ar, ref group);
		// The line is one 0x18 character whose format entry is the picture slot, so its height
		// comes from that slot's printer metrics.
		LineAlloc(ar, 0, 1); 
		s = e.text[ar].txt;
		s[0] = (char) 0x18;			//RTF_PICTCHAR;
        	f = OpenCfmt(ar);
        	f[0] = (ushort) l;
        	CloseCfmt(ar);
		e.text[ar].y = 0;
		e.text[ar].x = 0;
		e.text[ar].cid = e.RtfCurCellId;
		SetRtfParaId (ar, ref group);
		// The picture is built only for a newly taken slot.
		if (!(pic.PictId > 0)) 
			BuildRtfPicture(ref group, pic, l);
		rtf.FirstAnimPict = l;	// a \ssanimseq group that follows animates this picture
		e.text[ar].height = e.PrtFont[l].height;
		bool		putpictframe = false;
		// A frame is built when gflags bit 256 is clear and the shape type is 75 or 201, or when
		// the picture type is 11; its line and column are recorded.
		if (False (group.gflags & 256) && 
			(group.shape.type == 75 ||
			 group.shape.type == 201))
		{
			putpictframe = true;
		}
		if (e.TerFont[l].PictType == 11)
		{
			putpictframe = true;
		}
		if (putpictframe)
		{
			BuildRtfPictFrame (ref group, l);
			rtf.PictFrameLine = ar;
			rtf.PictFrameCol = 0;
		}
		if (True (rtf.TagId)) ApplyRtfTagId (rtf, ar);
		rtf.SomeTextRead = true;
		tc.ResetUintFlag (ref rtf.flags1, 32);
		e.CurLine ++;
		return true;		
		}
		
		/// <include file='DOCMAIN.XML' path='doc/member[@name="CRtfr.ReadRtfReviewers"]/*' />  
		internal bool ReadRtfReviewers ( tc.ClsRtf rtf)
		{
		int	l, s, fnl, ReadIdx;
		int 	GroupLevel;
		int 	OuterGroupLevel;
		string 	CurrentReviewer = "";

		// Reading stops when a group closes below the level where reading started.
		OuterGroupLevel = GroupLevel = rtf.GroupLevel;
		ReadIdx = 0;
		// Every existing reviewer first gets its own index as its RTF id.
		for (; ReadIdx < e.TotalReviewers; ReadIdx ++) e.reviewer[ReadIdx].RtfId = ReadIdx;
		// s counts subgroups from -1, so the first subgroup has id 0.
		s = -1;
		while (true)
		{
			// False from GetRtfWord ends reading with false.
			if (!GetRtfWord (rtf)) return false;
			if (rtf.GroupBegin) 
			{
				GroupLevel = rtf.GroupLevel;
				s ++;
				CurrentReviewer = "";
				continue;
			}
			if (rtf.GroupEnd) 
			{
				if (rtf.GroupLevel < OuterGroupLevel) break;
				if (rtf.GroupLevel < GroupLevel) 
				{
					if (s < 0) continue;
					// At a subgroup's end a trailing ';' is dropped, "unknown" in any case becomes
					// "", and the name is matched case-insensitively or given a new slot. Example:
					// a third subgroup "Rev1;" yields "Rev1" with RTF id 2.
					fnl = CurrentReviewer.Length;
					if (fnl > 0 && CurrentReviewer[fnl-1] == ';') CurrentReviewer = CurrentReviewer.Substring(0,fnl-1);
					if (string.Compare (CurrentReviewer, "unknown", true) == 0) CurrentReviewer = "";
					for (l = 0; l < e.TotalReviewers; l ++)
						if (string.Compare (e.reviewer[l].name, CurrentReviewer, true) == 0)
							break;
					if (l == e.TotalReviewers)
					{
						l = trk.GetReviewerSlot();
						e.reviewer[l].name = CurrentReviewer;
					}
					e.reviewer[l].RtfId = s;
					continue;
				}
			}
			// Only plain text words build the name; control words are skipped.
			if (!rtf.IsControlWord) CurrentReviewer = CurrentReviewer + rtf.CurWord;
		}	
		return true;		
		}

		/// <include file='DOCMAIN.XML' path='doc/member[@name="CRtfr.RtfTextToUnicode"]/*' />  
		internal bool RtfTextToUnicode (tc.ClsRtf rtf, string text, 
							out string UniText, ref tc.StrRtfGroup pGroup)
		{
		int	l, s;
		int CodePage = 0;

		byte[]	b;
		ushort	c;
		bool	res;
		int	chCheck = 0;
		int 	tempCharSet;

		rtf.HasIncompleteAsianChar = false;
		// The DB charset applies only to type 3 groups that have a DB typeface.
		if (pGroup.TypeFaceDB != null && pGroup.TypeFaceDB.Length > 0 && pGroup.CharType == 3)
			tempCharSet = pGroup.CharSetDB;
		else
			tempCharSet = pGroup.CharSet;
		
		UniText = "";
		// Charset 2 returns the text unchanged but with false.
		if (tempCharSet == 2)
		{
			UniText = text;
			return false;
		}

		IsMbcsCharSet(tempCharSet, out CodePage);
		// IsMbcsCharSet supplies the code page, and charset 77 always uses code page 10000.
		if (tempCharSet == 77) CodePage = 10000;

		l = text.Length;
		b = new byte[l];
		// Any character above 255 returns false with an empty UniText, and callers then keep the
		// original text.
		for (s = 0; s < l; s++)
		{
			c = text[s];
			if (c > 255) return false;
			b[s] = (byte) c;
		}
		// The last input character is kept to tell a real '?' from one produced by conversion.
		if (l > 0) chCheck = text[l -1];
		res = True (MultiByteToWideChar (CodePage, b, out UniText));
		//
		// Double byte charsets: drop an incomplete last character
		//
		if ((tempCharSet == 134 || tempCharSet == 136 || tempCharSet == 128 || tempCharSet == 129) &&
			UniText.Length > 0)
		{
			l = UniText.Length;
			int	ChExamine = UniText[l-1];
			if (ChExamine == 0) 
			{
				UniText = UniText.Substring (0, l-1);
				rtf.HasIncompleteAsianChar = true;
			}
			else if (UniText[l-1] == '?' && ChExamine != chCheck)
			{
				UniText = UniText.Substring (0, l-1);
				rtf.HasIncompleteAsianChar = true;
			}
		}
		return res;
		}
		/// <include file='DOCMAIN.XML' path='doc/member[@name="CRtfr.ApplyRtfTagId"]/*' />  
		internal bool ApplyRtfTagId (tc.ClsRtf rtf, int InsLine)
		{
		// On an empty line the tag id stays pending for a later line; otherwise it goes on the
		// first character and is cleared so it applies once.
		if (e.text[InsLine].len == 0) return true;
		ushort[] ctid;
		ctid = OpenCtid (InsLine);
		ctid[0] = (ushort) rtf.TagId;
		CloseCtid (InsLine);
		rtf.TagId = 0;
		return true;
		}

		}

	}
}
