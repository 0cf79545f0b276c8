/*
 * Draws one screen row of a line's text. DisplayText splits a run of characters into segments
 * wherever the format id changes or a special character, frame position or RTL segment boundary
 * occurs. It passes each segment to TerTextOut, or to TerPictOut when the format's style has bit
 * 128 set. All of these share state on e: e.NextX is the running x position that each segment
 * advances, and e.OverhangFont, e.CharBoxLeft/Right and e.ShowPageBreak carry flags from one
 * segment to the next. With ToEOL the row is then filled out to the right clip edge, and
 * AddPendPict queues a picture's screen position into the growable e.PendPict array.
 */
using System;
using Microsoft.Win32;
using System.IO.IsolatedStorage;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
namespace CalvoTia.TE
{
	internal partial class CDraw : CalvoTia.TE.COp
	{
		/// <summary>
		/// Draws count characters of ptr, which start at column col of line, beginning at e.NextX
		/// and leaving e.NextX just past the last one. Every path returns true, including the early
		/// exit when drawing has already passed the right clip edge.
		/// </summary>
		internal bool DisplayText(System.Drawing.Graphics gr, int col, int RowY,
			int height, int BaseHeight, char[] ptr, int count, int line, bool ToEOL, char area)
		{
			RECT WRect = new RECT();
			int i, maxx;
			int j, startch, x;
			int FramePos, BaseHeightAdj;
			ushort[] TempBuf;
			ushort OldFmt = 0;
			ushort NewFmt;
			int NewStyle;
			bool LastOpFmt;
			// When TerOpFlags bit 1024 is set, the fast single-format path is skipped and every
			// tabw frame and char-box check below is turned off.
			bool NonUniFmt = (e.TerOpFlags & 1024) != 0;
			// Cleared here so the first segment's overhang test in TerTextOut does not pick up a
			// font left over from an earlier call.
			e.OverhangFont = -1;
			// maxx is the right clip edge. Rotated frames use ScrX plus the frame height, RTL uses
			// the frame's x plus width, and otherwise it is the frame's screen right edge, capped
			// at the window's right edge.
			if (e.ScrFrameAngle > 0)
				maxx = e.frame[e.CurFrame].ScrX + e.frame[e.CurFrame].height;
			else if (e.ScrRtl)
				maxx = e.frame[e.CurFrame].x + e.frame[e.CurFrame].width;
			else
			{
				maxx = e.frame[e.CurFrame].ScrX + e.frame[e.CurFrame].ScrWidth;
				if (maxx > e.TerWinOrgX + e.TerWinWidth) maxx = e.TerWinOrgX + e.TerWinWidth;
			}
			bool rotated = (e.ScrFrameAngle > 0);
			bool rtlseg;
			int mincol;
			// In RTL, mincol is the column just past the current screen segment, so a segment
			// break is forced when it is reached. Otherwise 9999 keeps that break from firing for
			// columns below it.
			if (e.ScrRtl && e.pScrSeg != null)
			{
				e.CurScrSeg = GetCharSeg(line, col, e.TotalScrSeg, e.pScrSeg);
				mincol = e.pScrSeg[e.CurScrSeg].col + e.pScrSeg[e.CurScrSeg].count;
				rtlseg = e.pScrSeg[e.CurScrSeg].rtl;
			}
			else
			{
				e.CurScrSeg = 0;
				rtlseg = false;
				mincol = 9999;
			}
			// The clip rectangle spans the whole row, including space before and after, while RowY
			// moves down by SpaceBef so the glyphs sit below the space-before band.
			WRect.top = RowY;
			WRect.bottom = WRect.top + height + e.SpaceBef + e.SpaceAft;
			int RectHeight = WRect.bottom - WRect.top;
			RowY += e.SpaceBef;
			int l = e.text[line].len;
			if (count > 0)
			{
				// Past the right clip edge and not rotated: nothing is drawn and e.NextX is left
				// as it is.
				if (e.NextX > maxx && !rotated) return true;
				// Fast path for a line with one uniform format and no per-character format array:
				// the whole run is drawn in a single call.
				if (!NonUniFmt && e.text[line].fmt == null && !e.ExpandLineFmt)
				{
					NewFmt = e.text[line].UniFmt;
					NewStyle = e.TerFont[NewFmt].style;
					SetFont(gr, NewFmt, area);
					BaseHeightAdj = e.TerFont[NewFmt].BaseHeightAdj;
					if (e.NextX < maxx || rotated)
					{
						WRect.left = x = e.NextX;
						// Widths are summed from the column widths; for example, widths 7, 7 and 5
						// move NextX right by 19.
						for (j = 0; j < count; j++) e.NextX += e.pLineCharWidth[col + j];
						// On the last run of the line, italic text whose font lacks flag bit 1
						// gets one 'W' width of extra room. Fonts with flag bit 1 are widened in
						// TerTextOut instead.
						if (ToEOL && ((NewStyle & STYLE_ITAL) != 0) && ((e.TerFont[NewFmt].flags & 1) == 0)) e.NextX += LwrCharWidth(NewFmt, true, 'W');
						WRect.right = (e.NextX <= maxx) ? e.NextX : maxx;
						if ((NewStyle & 128) != 0)
							TerPictOut(gr, x, RowY, WRect, NewFmt, count, line);
						else
							TerTextOut(gr, x, RowY + BaseHeightAdj, WRect, ptr, count, CopyArray(e.pLineCharWidth,col), BaseHeight);
					}
					OldFmt = NewFmt;
				}
				else
				{
					// OldFmt is the preceding column's format, so FirstOpFmt tells whether the
					// character before this run used a font with flag bit 1.
					if (col > 0) OldFmt = e.TempCfmt[col - 1];
					// TempBuf and TempWidth are indexed from col, so index 0 lines up with ptr[0],
					// as the loop's shared indexes require.
					TempBuf = CopyArray(e.TempCfmt,col);
					var TempWidth = CopyArray(e.pLineCharWidth,col);
					NewFmt = TempBuf[0];
					NewStyle = e.TerFont[NewFmt].style;
					LastOpFmt = (e.TerFont[NewFmt].flags & 1) != 0;
					var FirstOpFmt = (e.TerFont[OldFmt].flags & 1) != 0;
					startch = 0;
					if (!NonUniFmt && e.text[line].tabw != null && (e.text[line].tabw.type & 1024) != 0 &&
						e.text[line].tabw.FrameCharPos == col && col == 0)
						WriteFrameSpace(gr, line, WRect.top, RectHeight);
					// The current segment is ptr[startch..i). i starts at 1 because a segment
					// always holds at least the first character.
					i = 1;
					// A space that follows a flag-1 font and is not itself in one is not drawn.
					// Its width is only added to NextX, and the first segment starts at character
					// 1.
					if (FirstOpFmt && !LastOpFmt && i < count && ptr[0] == ' ')
					{
						e.NextX += LwrCharWidth(NewFmt, true, ' ');
						i++;
						startch++;
						NewFmt = TempBuf[startch];
						NewStyle = e.TerFont[NewFmt].style;
					}
					// The loop runs up to and including i == count so that the last segment is
					// flushed by the break test.
					while (i <= count)
					{
						if (!NonUniFmt && e.text[line].tabw != null && (e.text[line].tabw.type & 1024) != 0)
							FramePos = e.text[line].tabw.FrameCharPos;
						else
							FramePos = -1;
						bool DoneFrame = !NonUniFmt && e.text[line].tabw != null && e.text[line].tabw.CharFlagsLen > 0;
						// ch is 0 at i == count, so the tests below never index ptr past the run.
						// The ptr[i] == 4 term is protected by the short-circuit on i == count.
						char ch = i < count ? ptr[i] : (char)0;
						// A segment ends at: the end of the run, a format change, a tab, chars 6,
						// 28 or 4, a visible space, char 20 outside page mode, the frame character
						// position, either side of a space inside an RTL segment, a character
						// after a box-right flag, or the end of the RTL screen segment.
						if ((i == count) || TempBuf[i] != NewFmt || ch == '\t' || ch == 6 || ch == 28 || ptr[i] == 4 || 
							(ch == ' ' && e.ShowParaMark && (e.TerFlags5 & 32768) == 0) ||
							(!e.TerArg.PageMode && ch == 20) || (FramePos == col + i) || (e.ScrRtl && rtlseg && (ptr[i - 1] == ' ' || ch == ' ')) ||
							(DoneFrame && col + i - 1 > 0 && ((e.text[line].tabw.CharFlags[col + i - 1] & 2) != 0)) ||
							(col + i >= mincol))
						{
							SetFont(gr, NewFmt, area);
							var y = RowY + BaseHeight - e.TerFont[NewFmt].BaseHeight + e.TerFont[NewFmt].BaseHeightAdj;
							// A leading special character is handled apart from the text and
							// consumed with startch++. Tabs and visible spaces get their own
							// drawing, 6 and 28 are dropped when paragraph marks are hidden, and 4
							// is always dropped.
							if (ptr[startch] == '\t' && !HiddenText(TempBuf[startch]))
							{
								WriteTab(gr, line, y, WRect.top, RectHeight, BaseHeight + e.SpaceBef, TempWidth[startch]);
								startch++;
							}
							else if (e.ShowParaMark && ptr[startch] == ' ' && !HiddenText(TempBuf[startch]) && (e.TerFlags5 & 32768) == 0)
							{
								WriteSpace(gr, line, y, WRect.top, RectHeight, BaseHeight + e.SpaceBef, TempWidth[startch]);
								startch++;
							}
							else if ((ptr[startch] == 6 || ptr[startch] == 28) && !e.ShowParaMark)
							{
								startch++;
							}
							else if (ptr[startch] == 4)
							{
								startch++;
							}
							// Set only when the segment starts with char 12 on the cursor line.
							// TerTextOut reads it to decide whether to label a page break in page
							// mode.
							e.ShowPageBreak = startch < count && ptr[startch] == 12 && e.CurLine == line;
							// i > startch skips the drawing when the leading special character was
							// the segment's only character.
							if ((e.NextX < maxx || rotated) && i > startch)  
							{
								WRect.left = x = e.NextX;
								for (j = 0; j < i - startch; j++) e.NextX += TempWidth[startch + j];
								// CharFlags bit 1 on the first character opens a character box, so
								// x is shifted right by ExtraSpaceScrX. Bit 2 on the last
								// character closes it. Both flags are cleared after the call, so
								// they apply to this segment only.
								if (!NonUniFmt && e.text[line].tabw != null && col + startch < e.text[line].tabw.CharFlagsLen 
									&& (e.text[line].tabw.CharFlags[col + startch] & 1) != 0)
								{
									x += e.ExtraSpaceScrX;
									e.CharBoxLeft = true;
								}
								if (!NonUniFmt && e.text[line].tabw != null && col + i - 1 < e.text[line].tabw.CharFlagsLen
									&& (e.text[line].tabw.CharFlags[col + i - 1] & 2) != 0)
								{
									e.CharBoxRight = true;
								}
								// The italic widening applies only to the final segment of a run
								// that reaches the end of the line.
								if (ToEOL && i == count && ((NewStyle & STYLE_ITAL) != 0) && !LastOpFmt) e.NextX += LwrCharWidth(NewFmt, true, 'W');
								WRect.right = (e.NextX <= maxx || rotated) ? e.NextX : maxx; 
								y = RowY + BaseHeight - e.TerFont[NewFmt].BaseHeight + e.TerFont[NewFmt].BaseHeightAdj;
								if ((NewStyle & 128) != 0)
									TerPictOut(gr, x, y + e.ScrYOffset, WRect, NewFmt, i - startch, line);
								else
									TerTextOut(gr, x, y, WRect, CopyArray(ptr,startch), i - startch, CopyArray(TempWidth,startch), BaseHeight);
								e.CharBoxLeft = e.CharBoxRight = false;
								// Mirrors the leading-space case: after a flag-1 font segment, a
								// following space in a font without flag bit 1 is skipped over by
								// width only.
								if (LastOpFmt)
								{
									if (i < count && ptr[i] == ' ' && (e.TerFont[TempBuf[i]].flags & 1) == 0)
									{
										e.NextX += LwrCharWidth(TempBuf[i], true, ' ');
										i++;
									}
								}
							}
							// A frame space is drawn right after a segment that ends exactly at
							// the frame character position.
							if (FramePos == col + i) 
								WriteFrameSpace(gr, line, WRect.top, RectHeight);
							if (i == count)
							{
								break;
							}
							// The next segment starts at the character that caused the break, and
							// its format and overhang flags are loaded from it.
							startch = i;
							OldFmt = NewFmt;
							if (startch < count) NewFmt = TempBuf[i];
							NewStyle = e.TerFont[NewFmt].style;
							LastOpFmt = (e.TerFont[NewFmt].flags & 1) != 0;
							FirstOpFmt = (e.TerFont[OldFmt].flags & 1) != 0;
							// Once the RTL segment's end is reached, the next screen segment
							// becomes current and its end column and direction are reloaded.
							if (e.ScrRtl && e.pScrSeg != null && i + col >= mincol)
							{
								e.CurScrSeg++;
								mincol = e.pScrSeg[e.CurScrSeg].col + e.pScrSeg[e.CurScrSeg].count;
								rtlseg = e.pScrSeg[e.CurScrSeg].rtl;
							}
						}
						i++;
					}
				}
			}
			int SaveEndX = e.NextX;
			bool rtlsav;
			// Fills the unused rest of the row, from NextX to maxx, for the last run of an
			// unrotated line.
			if (ToEOL && e.NextX <= maxx && e.ScrFrameAngle == 0)
			{
				// For an RTL line with flags2 bit 256, the current screen segment is marked rtl
				// only while the fill is drawn, and its old value is restored afterwards.
				rtlseg = e.ScrRtl && e.pScrSeg != null && e.CurScrSeg < e.TotalScrSeg
					&& line >= 0 && (e.text[line].flags2 & 256) != 0;
				// Space is left for the last segment's overhang so the fill starts after it.
				if (e.OverhangFont >= 0)
					e.NextX += LwrCharWidth(e.OverhangFont, true, 'W');
				SetFont(gr, 0, area);
				WRect.left = e.NextX;
				WRect.right = maxx;
				// When the fill reaches the window's right edge, its right side is pushed one unit
				// further.
				if (WRect.right == e.TerWinOrgX + e.TerWinWidth) WRect.right++;
				rtlsav = false;
				if (rtlseg)
				{
					rtlsav = e.pScrSeg[e.CurScrSeg].rtl;
					e.pScrSeg[e.CurScrSeg].rtl = true;
				}
				// The blank area is painted only if the fill is non-empty and the background
				// differs from the page colour, or there is a text border, a background picture,
				// or the row is inside a frame.
				if (WRect.right > WRect.left && (e.CurBackColor != PageColor() || e.TextBorder != 0 || e.BkPictId > 0 || e.CurFrame > 0)) 
					WriteSpaceRect(gr, WRect);
				if (rtlseg) e.pScrSeg[e.CurScrSeg].rtl = rtlsav;
				e.NextX = maxx;
			}
			return true;
		}

		/// <summary>
		/// Draws count characters in the current format e.CurFmtId (chosen by SetFont) at x, y,
		/// clipped to rect, using the column widths in pWidth. Depending on the character and
		/// format, it draws a labelled break marker, overhang handling, substitute paragraph-mark
		/// glyphs, space-before/after bands, hidden-text dots, underline variants and character
		/// boxes. It always returns true.
		/// </summary>
		internal bool TerTextOut(System.Drawing.Graphics gr, int x, int y, RECT rect, char[] ptr, int count, ushort[] pWidth, int BaseHeight)
		{
			int j, z;
			int opt = 0;
			int flags2 = 4;
			Pen pen;
			RECT TRect, NRect, RRect;
			bool BreakMarker = false;
			Color SaveForeColor;
			Color SaveBackColor;
			int BkMode;
			// LCount keeps the original count, because count can shrink when trailing paragraph
			// characters are dropped. trailing records how many were dropped.
			int LCount = count;
			int trailing = 0;
			// RRect keeps the caller's rectangle before any break-marker or overhang changes.
			// Underlines and borders are measured from it.
			RRect = rect;
			if (count == 0) ptr = new char[0];
			if (e.transparent == false) opt = 2;
			// Under TerFlags2 bit 32, flags2 drops to 0 for transparent, rotated or RTL drawing.
			if ((e.TerFlags2 & 32) != 0 && (e.transparent || e.ScrFrameAngle > 0 || e.ScrRtl)) flags2 = 0;
			var WigglyLine = ((e.TerFlags4 & 256) != 0 || (e.TerOpFlags & 268435456) != 0) && (e.TerFont[e.CurFmtId].flags & 1024) != 0;
			// A lone break, header or footer character becomes a marker running to 10 short of the
			// frame's right edge in page mode, or one window width wide otherwise. e.NextX also
			// moves there.
			if (count == 1)
			{
				char ch = ptr[0];
				if (ch == 12 || ch == 20 || ch == 22 || ch == 18 || IsHdrFtrChar(ch))
				{
					if (e.TerArg.PageMode)
						rect.right = e.NextX = e.frame[e.CurFrame].x + e.frame[e.CurFrame].width - 10;
					else
						rect.right = e.NextX = rect.left + e.TerWinWidth;
					BreakMarker = true;
				}
			}
			// Segments that lie wholly left of the window are skipped, except in rotated or RTL
			// frames.
			if (rect.right < e.TerWinOrgX && e.ScrFrameAngle == 0 && !e.ScrRtl) return true;
			var style = e.TerFont[e.CurFmtId].style;
			var TempStyle = e.TerFont[e.CurFmtId].TempStyle;
			// Fonts with flag bit 1 reach past their cell, so the clip is widened by one 'W'
			// width.
			if ((e.TerFont[e.CurFmtId].flags & 1) != 0 && !e.ScrRtl)
			{
				rect.right = rect.right + LwrCharWidth(e.CurFmtId, true, 'W');
			}
			if (!HiddenText(e.CurFmtId) || count == 0)
			{
				var PrevOverhangFont = e.OverhangFont;
				// OverhangFont records this font so that the next segment and DisplayText's end
				// fill can leave room for it.
				if ((e.TerFont[e.CurFmtId].flags & 1) != 0 && count > 0)
					e.OverhangFont = e.CurFmtId;
				else
					e.OverhangFont = -1;
				TextSegmentExists(x, y, rect);
				if ((e.TerOpFlags & 32) != 0 && e.BkPictId != 0) opt = 0;
				if ((e.TerFont[e.CurFmtId].flags & 1) != 0 && !e.ScrRtl)
				{
					// After an overhanging segment, the left edge moves past that overhang, but
					// never beyond the right edge. With no previous overhang, one space-wide strip
					// at the left is cleared with option 2.
					if (PrevOverhangFont >= 0)
					{
						rect.left = rect.left + LwrCharWidth(PrevOverhangFont, true, 'W');
						if (rect.left > rect.right) rect.left = rect.right;
					}
					else
					{
						z = rect.right;
						rect.right = rect.left + LwrCharWidth(e.CurFmtId, true, ' ');
						OurExtTextOut(gr, x, y, 2, rect, null, 0, null);
						rect.right = z;
					}
				}
			}
			// The marker area is cleared, then a labelled line is drawn across its middle. The
			// label is chosen from e.MsgString by the character code.
			if (BreakMarker)
			{
				OurExtTextOut(gr, x, y, opt, rect, null, 0, null);
				y = rect.top + (rect.bottom - rect.top) / 2;
				var dist = rect.right - rect.left;
				// Page, column and section breaks are labelled only when the document is editable
				// or TerFlags bit 33554432 is set. In page mode they also need paragraph marks
				// shown, or, for a page break, ShowPageBreak or TerFlags5 bit 262144.
				if ((e.TerArg.ReadOnly == false) || ((e.TerFlags & 33554432) != 0))
				{
					if ((e.TerArg.PageMode == false) || (e.ShowParaMark == true) || 
						((e.ShowPageBreak || ((e.TerFlags5 & 262144) != 0)) && (ptr[0] == 12)))
					{
						if (ptr[0] == 12)
						{
							WriteBreakLine(gr, e.MsgString[147], rect.left, y, dist, Pens.Black);
							e.PageBreakShowing = true;
						}
						if (ptr[0] == 22) 
							WriteBreakLine(gr, e.MsgString[148], rect.left, y, dist-TwipsToScrX(360), Pens.Black);
						if (ptr[0] == 20) WriteBreakLine(gr, e.MsgString[146], rect.left, y, dist, Pens.Black);
					}
				}
				if (ptr[0] == 17) WriteBreakLine(gr, e.MsgString[149], rect.left, y, dist, null);
				if (ptr[0] == 16) WriteBreakLine(gr, e.MsgString[150], rect.left, y, dist, null);
				if (ptr[0] == 7) WriteBreakLine(gr, e.MsgString[230], rect.left, y, dist, null);
				if (ptr[0] == 8) WriteBreakLine(gr, e.MsgString[231], rect.left, y, dist, null);
				if (ptr[0] == 2) WriteBreakLine(gr, e.MsgString[232], rect.left, y, dist, null);
				if (ptr[0] == 3) WriteBreakLine(gr, e.MsgString[233], rect.left, y, dist, null);
				if (ptr[0] == 25) WriteBreakLine(gr, e.MsgString[156], rect.left, y, dist, null);
				if (ptr[0] == 26) WriteBreakLine(gr, e.MsgString[157], rect.left, y, dist, null);
				if (ptr[0] == 18 && e.TerArg.PageMode == false) WriteBreakLine(gr, e.MsgString[151], rect.left, y, dist-TwipsToScrX(360), Pens.Black);
				if ((e.TextBorder & PARA_BOX) != 0) DrawParaBorder(gr, rect, true);
			}
			else
			{    /*** Draw the chars here ***/
				if (count == 0 || !HiddenText(e.CurFmtId)) {
				char hch = '\0';
				char[] Temp = CopyArray(ptr,0);
				if (e.TerArg.WordWrap && e.ShowParaMark == false)
				{
					// With word wrap on and paragraph marks hidden, trailing paragraph, cell, 15
					// and 20 characters are not drawn. For example, "ab" plus a paragraph char:
					// count 3 becomes 2 and trailing becomes 1.
					while (count > 0 && (Temp[count - 1] == e.ParaChar || Temp[count - 1] == e.CellChar || Temp[count - 1] == 15 || Temp[count - 1] == 20))
					{
						count--;
						trailing++;
					}
				}
				// Style bits in 196608 draw lower-case letters as upper case, changing only the
				// working copy.
				if ((e.TerFont[e.CurFmtId].style & 196608) != 0)
				{
					for (j = 0; j < count; j++)
						if (Char.IsLower(Temp[j])) Temp[j] = char.ToUpper(Temp[j]);
				}
				// At character-box edges, the first and last widths shrink by ExtraSpaceScrX so
				// the glyphs fit inside the box lines.
				int[] tempwidth = this.GetTextCharWidth(e.CurFmtId, Temp, count, pWidth);
				if (e.CharBoxLeft)
					tempwidth[0] -= e.ExtraSpaceScrX;
				if (e.CharBoxRight && count > 0)
					tempwidth[count - 1] -= e.ExtraSpaceScrX;


				// Visible paragraph, cell and char-15 marks are drawn as substitute glyphs. hch
				// keeps the real character so it can be put back after drawing.
				if (e.ShowParaMark && count > 0 && (Temp[count - 1] == e.ParaChar || Temp[count - 1] == e.CellChar || Temp[count - 1] == 15))
				{
					hch = Temp[count - 1];
					if (Temp[count - 1] == e.ParaChar)
						Temp[count - 1] = ((e.TerFlags2 & 4194304) != 0) ? '¿' : '¶';
					if (Temp[count - 1] == 15)
						Temp[count - 1] = ((e.TerFlags2 & 8388608) != 0) ? '¯' : '«';
					if (Temp[count - 1] == e.CellChar)
						Temp[count - 1] = '¤';
				}
				// With space before or after, the text is drawn in the inner band. When there is
				// no background picture, the bands from ParaSpcBef to SpaceBef and from SpaceAft
				// to ParaSpcAft are repainted with colour 'T' in background mode 2, and the
				// colours and background mode are then restored.
				if (e.SpaceBef > 0 || e.SpaceAft > 0)
				{
					NRect = rect;
					if (e.CharBoxLeft)
						NRect.left = NRect.left + e.ExtraSpaceScrX;
					if (e.CharBoxRight)
						NRect.right = NRect.right - e.ExtraSpaceScrX;
					TRect = NRect;
					TRect.top = TRect.top + e.SpaceBef;
					TRect.bottom = TRect.bottom - e.SpaceAft;
					OurExtTextOut(gr, x, y + e.ScrYOffset, opt | flags2, TRect, Temp, count, tempwidth);
					if (e.BkPictId == 0 )
					{
						BkMode = GetBkMode(gr);
						SaveForeColor = e.CurForeColor;
						SaveBackColor = e.CurBackColor;
						TRect = NRect;
						TRect.top = TRect.top + e.ParaSpcBef;
						TRect.bottom = NRect.top + e.SpaceBef;
						SetColor(gr, 'T', 0);
						SetBkMode(gr, 2);
						OurExtTextOut(gr, x, y + e.ScrYOffset, opt | flags2, TRect, null, 0, null);
						TRect = NRect;
						TRect.top = NRect.bottom - e.SpaceAft;
						TRect.bottom = NRect.bottom - e.ParaSpcAft;
						SetColor(gr, 'T', 0);
						SetBkMode(gr, 2);
						OurExtTextOut(gr, x, y + e.ScrYOffset, opt | flags2, TRect, null, 0, null);
						if (SaveForeColor != e.CurForeColor)
						{
							SetTextColor(gr, SaveForeColor);
							e.CurForeColor = SaveForeColor;
						}
						if (SaveBackColor != e.CurBackColor)
						{
							SetBkColor(gr, SaveBackColor);
							e.CurBackColor = SaveBackColor;
						}
						SetBkMode(gr, BkMode);
					}
				}
				else
				{    /* if (e.SpaceBef > 0 || e.SpaceAft > 0) */
					TRect = rect;
					if (e.CharBoxLeft)
						TRect.left = TRect.left + e.ExtraSpaceScrX;
					if (e.CharBoxRight)
						TRect.right = TRect.right - e.ExtraSpaceScrX;
					OurExtTextOut(gr, x, y + e.ScrYOffset, opt | flags2, TRect, Temp, count, tempwidth);
				}
				if (hch != 0) Temp[count - 1] = hch;
				if ((e.TextBorder & 1) != 0) 
					DrawShadowLine(gr, rect.left, y + 1 + e.SpaceBef, rect.right, y + 1 + e.SpaceBef, e.PagePen, null);
				if ((e.TextBorder & 2) != 0)
					DrawShadowLine(gr, rect.left, rect.bottom - 1 - e.SpaceAft, rect.right, rect.bottom - 1 - e.SpaceAft, e.PagePen, null);
				if (count > 0 && ((style & STYLE_HIDDEN) != 0 || (((style & 2048) != 0) && (e.TerOpFlags & 1024) == 0 )))
				{
					pen = new Pen(GetTextColor(gr));
					if (pen != null)
					{
						if (BaseHeight == 0)
							z = y + e.TerFont[e.CurFmtId].BaseHeight + e.ScrYOffset;
						else
							z = BaseHeight + RRect.top + e.SpaceBef + e.ScrYOffset;
						pen.DashStyle = DashStyle.Dot;
						DrawShadowLine(gr, RRect.left, z + 2, RRect.right, z + 2, pen, null);
						pen.Dispose();
					}
				}
				// Revision marks add the reviewer's insert or delete styles to the style used for
				// lines.
				if (e.TerFont[e.CurFmtId].InsRev != 0) style = (style | e.reviewer[e.TerFont[e.CurFmtId].InsRev].InsStyle);
				if (e.TerFont[e.CurFmtId].DelRev != 0) style = (style | e.reviewer[e.TerFont[e.CurFmtId].DelRev].DelStyle);
				// && binds tighter than ||, so the superscript/subscript exclusion applies only to
				// the style-bit test, not to TempStyle bit 1 or the wiggly line.
				if ((style & 524545) != 0
					&& (style & (STYLE_SUPER | STYLE_SUB)) == 0 || ((TempStyle & 1) != 0) || WigglyLine)
				{
					if (count > 0)
					{
						DashStyle dash = DashStyle.Solid;
						int thick = 0;
						// The first pass draws the underline (bits 257) or the wiggly line. The
						// second draws bit 524288 lines with thickness TwipsSize/240; for example,
						// 480 twips gives 2.
						for (int i = 0; i < 2; i++)
						{
							int DLineStyle;
							Color color;
							if (i == 0)
							{
								DLineStyle = (style & 257);
								dash = ((TempStyle & 1) != 0 && ((DLineStyle & 257) != 0)) ? DashStyle.Dot : DashStyle.Solid;
								color = GetTextColor(gr);
								if (e.TerFont[e.CurFmtId].UlineColor != tc.CLR_AUTO) color = e.TerFont[e.CurFmtId].UlineColor;
								if (WigglyLine)
								{
									Color WigglyColor = IsSameColor(e.TerFont[e.CurFmtId].WlineColor, tc.CLR_AUTO) ? Color.Red : e.TerFont[e.CurFmtId].WlineColor;
									if (!IsSameColor(e.CurBackColor, WigglyColor))
										color = WigglyColor;
								}
								if (DLineStyle == 0 && !WigglyLine) continue;
							}
							else
							{
								DLineStyle = (style & 524288);
								if (DLineStyle == 0) continue;
								dash = DashStyle.Solid;
								color = GetTextColor(gr);
								thick = e.TerFont[e.CurFmtId].TwipsSize / 240;
							}
							pen = new Pen(color, thick);
							if (pen != null)
							{
								int SumWidth = 0;
								pen.DashStyle = dash;
								// The line length is the sum of the original widths over LCount
								// minus trailing characters, or the whole rect width for an empty
								// run.
								if (LCount == 0) SumWidth = RRect.right - RRect.left;
								else
								{
									for (j = 0; j < (LCount - trailing); j++)
										SumWidth += (pWidth != null) ? pWidth[j] : LwrCharWidth(e.CurFmtId, true, Temp[j]);
								}
								if (BaseHeight == 0)
									z = y + e.TerFont[e.CurFmtId].BaseHeight + e.ScrYOffset;
								else
									z = BaseHeight + RRect.top + e.SpaceBef + e.ScrYOffset;
								if (WigglyLine)
									DrawWigglyLine(gr, RRect.left, z + 1, RRect.left + SumWidth, z + 1, color);
								else if ((DLineStyle & 256) != 0)
								{
									DrawShadowLine(gr, RRect.left, z, RRect.left + SumWidth, z, pen, null);
									DrawShadowLine(gr, RRect.left, z + 2, RRect.left + SumWidth, z + 2, pen, null);
								}
								else if ((DLineStyle & 524288) != 0)
								{
									int gap = e.TerFont[e.CurFmtId].BaseHeight / 2 * 2 / 3;
									if (gap < 1) gap = 1;
									z -= gap;
									gap = 2 + e.TerFont[e.CurFmtId].TwipsSize / 240;
									DrawShadowLine(gr, RRect.left, z, RRect.left + SumWidth, z, pen, null);
									DrawShadowLine(gr, RRect.left, z + gap, RRect.left + SumWidth, z + gap, pen, null);
								}
								else 
									DrawShadowLine(gr, RRect.left, z + 1, RRect.left + SumWidth, z + 1, pen, null);
								pen.Dispose();
							}
						}
					}
				}
				if ((e.TextBorder & PARA_BOX) != 0) DrawParaBorder(gr, RRect, true);
				// Style bit 8192 draws top and bottom box lines, with the bottom capped at
				// rect.bottom - 2. Side lines appear only where CharBoxLeft or CharBoxRight is
				// set, so neighbouring segments join into one box.
				if ((e.TerFont[e.CurFmtId].style & 8192) != 0 && (count > 0))
				{
					pen = new Pen(GetTextColor(gr));
					if (pen != null)
					{
						TRect.left = RRect.left;
						int SumWidth = 0;
						TRect.top = rect.top + 1;
						TRect.bottom = rect.top + e.DispTextHt - 2;
						if (LCount == 0) SumWidth = RRect.right - RRect.left;
						else {
							for (j = 0; j < count; j++)
								SumWidth += (pWidth != null) ? pWidth[j] : LwrCharWidth(e.CurFmtId, true, Temp[j]);
						}
						TRect.right = TRect.left + SumWidth;
						if (e.CharBoxLeft)
							TRect.left++;
						if (e.CharBoxRight)
							TRect.right--;

						if (TRect.bottom > rect.bottom - 2)
							TRect.bottom = rect.bottom - 2;
						DrawShadowLine(gr, TRect.left, TRect.top, TRect.right, TRect.top, pen, null);
						DrawShadowLine(gr, TRect.left, TRect.bottom, TRect.right, TRect.bottom, pen, null);
						if (e.CharBoxLeft)
							DrawShadowLine(gr, TRect.left, TRect.top, TRect.left, TRect.bottom, pen, null);
						if (e.CharBoxRight)
							DrawShadowLine(gr, TRect.right, TRect.top, TRect.right, TRect.bottom, pen, null);
						pen.Dispose();
					}
				}
			  }
			}
			return true;
		}

		/// <summary>
		/// Draws picture format pict at CurX, CurY. An inline picture records its window-relative
		/// position in PictX/PictY. Depending on the picture type and mode, areas around it are
		/// cleared, drawing is deferred by setting flag 16, or the image is drawn through PictOut,
		/// using the current animation frame when there is one. Flag 64 is always set once drawing
		/// is reached.
		/// </summary>
		internal bool TerPictOut(System.Drawing.Graphics gr, int CurX, int CurY, RECT rect,
		int pict, int count, int LineNo)
		{
			bool show = true;
			bool UseOffscreen = false;
			if (HiddenText(pict)) return true;
			// A picture counts as inline when its format has no frame type, when TerOpFlags bit
			// 512 is set, or when its paragraph frame has flags2 bit 128.
			bool InLinePict = (e.TerFont[pict].FrameType == 0 || (e.TerOpFlags & 512) != 0);
			if (!InLinePict && e.TerFont[pict].ParaFID > 0)
			{
				int pfrm = e.TerFont[pict].ParaFID;
				if ((e.ParaFrame[pfrm].flags2 & 128) != 0)
					InLinePict = true;
			}
			if (InLinePict)
			{
				e.TerFont[pict].PictX = CurX;
				// In RTL the x position is mirrored through RtlX, using the picture width stored
				// in CharWidth[24].
				if (e.ScrRtl) e.TerFont[pict].PictX = RtlX(e.TerFont[pict].PictX, e.TerFont[pict].CharWidth[24], e.CurFrame, e.pScrSeg[e.CurScrSeg]);
				e.TerFont[pict].PictX -= e.TerWinOrgX;
				e.TerFont[pict].PictY = CurY - e.TerWinOrgY;
			}
			if (rect.right < e.TerWinOrgX && e.ScrRtl == false) return true;
			bool FieldMode = e.TerArg.PageMode && e.TerFont[pict].FrameType != 0 && ((e.TerOpFlags & 512) == 0) && !e.ShowParaMark;
			TextSegmentExists(CurX, CurY, rect);
			// Without a background picture, pictures that are not shown clear only the strips
			// above and below the image. Field mode, EMF and WMF images clear the whole rect
			// instead.
			if (e.BkPictId == 0)
			{
				if (((e.TerFont[pict].PictType == 0)
				|| (e.TerFont[pict].PictType == 2)
				|| (e.TerFont[pict].PictType == 6)) && (FieldMode == false))
					show = false;
				if (e.TerFont[pict].ObjectType == 5 && ((e.TerFont[pict].flags & 2) == 0) && (e.ScrollBM == false))
					show = false;
				if (show == false)
				{
					RECT TRect = rect;
					if (CurY > rect.top)
					{
						TRect.bottom = CurY;
						OurExtTextOut(gr, CurX, CurY, 6, TRect, null, 0, null);
					}
					if (CurY + e.TerFont[pict].height < rect.bottom)
					{
						TRect = rect;
						TRect.top = CurY + e.TerFont[pict].height;
						OurExtTextOut(gr, CurX, CurY, 6, TRect, null, 0, null);
					}
				}
				else if (FieldMode || e.TerFont[pict].ImageType == ImageFormat.Emf.Guid || e.TerFont[pict].ImageType == ImageFormat.Wmf.Guid)
				{
					OurExtTextOut(gr, CurX, CurY, 6, rect, null, 0, null);
				}
			}
			if (FieldMode) return true;
			// Type 5 objects without flag 2 are only marked with flag 16, not drawn, when drawing
			// goes to a Graphics other than e.TerGr while a buffer exists and no scroll is in
			// progress.
			if ((e.BufGr != null) && (gr != e.TerGr) && (e.ScrollBM == false) && (FieldMode == false))
			{
				if ((e.TerFont[pict].ObjectType == 5) && ((e.TerFont[pict].flags & 2) == 0))
					UseOffscreen = true;
			}
			if (UseOffscreen)
				e.TerFont[pict].flags |= 16;
			else
			{
				int cpict = pict;
				// A non-zero CurAnim that names a picture format in use is drawn in place of the
				// base picture, and it first takes the base picture's width and height.
				if ((e.TerFont[pict].anim != null) && ((e.TerFont[pict].anim.CurAnim) != 0))
				{
					cpict = e.TerFont[pict].anim.CurAnim;
					if (e.TerFont[cpict].InUse && ((e.TerFont[cpict].style & 128) != 0))
					{
						e.TerFont[cpict].CharWidth[24] = e.TerFont[pict].CharWidth[24];
						e.TerFont[cpict].height = e.TerFont[pict].height;
					}
					else
						cpict = pict;
				}
				var width = (int)e.TerFont[cpict].CharWidth[24];
				var height = e.TerFont[cpict].height;
				// In rotated frames, the picture's rectangle is rotated and drawing starts from
				// its smallest x and y corner.
				if (e.ScrFrameAngle != 0)
				{
					RECT nrect;
					nrect = new RECT();
					SetRect(out nrect, CurX, CurY, CurX + width, CurY + height);
					FrameRotateRect(ref nrect, e.CurFrame);
					CurX = (nrect.left < nrect.right) ? nrect.left : nrect.right;
					CurY = (nrect.top < nrect.bottom) ? nrect.top : nrect.bottom;
				}
				PictOut(gr, CurX, CurY, width, height, cpict, count, LineNo, true);
			}
			e.TerFont[pict].flags |= 64;
			if ((e.TextBorder & PARA_BOX) != 0) DrawParaBorder(gr, rect, true);
			if (e.TerFont[pict].anim != null) SetAnimTimer(pict);
			return true;
		}


		/// <summary>
		/// Appends a picture position to e.PendPict, growing the array by 10 when it is full; for
		/// example, 10 used of 10 becomes room for 20. The position is rotated in the same way as
		/// in TerPictOut.
		/// </summary>
		internal bool AddPendPict(int CurX, int CurY, int pict, int count, int LineNo)
		{
			if (e.TotalPendPicts >= e.MaxPendPicts)
			{
				e.MaxPendPicts += 10;
				e.PendPict = ReAlloc(e.PendPict, e.MaxPendPicts);
			}
			var n = e.TotalPendPicts;
			int width = (int)e.TerFont[pict].CharWidth[24];
			int height = e.TerFont[pict].height;
			if (e.ScrFrameAngle != 0)
			{
				RECT nrect = new RECT();
				SetRect(out nrect, CurX, CurY, CurX + width, CurY + height);
				FrameRotateRect(ref nrect, e.CurFrame);
				CurX = (nrect.left < nrect.right) ? nrect.left : nrect.right;
				CurY = (nrect.top < nrect.bottom) ? nrect.top : nrect.bottom;
			}
			e.PendPict[n].x = CurX;
			e.PendPict[n].y = CurY;
			e.PendPict[n].width = width;
			e.PendPict[n].height = height;
			e.PendPict[n].pict = pict;
			e.PendPict[n].count = count;
			e.PendPict[n].LineNo = LineNo;
			e.TotalPendPicts++;
			return true;
		}
	}
}
