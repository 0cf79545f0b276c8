using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// Drawing routines of the paint code: colours and fonts of a text run, background and space runs,
	/// tabs with their leaders, break lines, paragraph and frame borders, bullets and list numbers,
	/// pictures and form-field controls, rotated and right-to-left frames; and the mouse position,
	/// caret, cursor shape and animation timer.
	/// </summary>
	internal partial class COp
	{
		/// <summary>
		/// Sets the text and background colour of the DC (and CurForeColor, CurBackColor) for format fmt
		/// in area 'T' (text) or 'H' (hilight). The background is the hilight colour, else the character's
		/// background, the paragraph's shading or colour, the frame's (cell's) shading or colour, else the
		/// page colour, on which text over a background picture is drawn transparently.
		/// </summary>
		internal bool SetColor(Graphics gr, char area, int fmt)
		{
			Color fg = e.TerFont[fmt].TextColor, bg, tb = e.TerFont[fmt].TextBkColor;
			bool plain = false;
			if (area == 'H' || e.FullCellHilight)
			{
				fg = SystemColors.HighlightText;
				bg = SystemColors.Highlight;
			}
			else
			{
				if (!IsSameColor(tb, CLR_WHITE)) bg = tb;
				else if (e.ParaShading > 0) bg = GetShadedColor(Color.Black, IsSameColor(e.ParaBackColor, CLR_WHITE) ? PageColor() : e.ParaBackColor, e.ParaShading);
				else if (!IsSameColor(e.ParaBackColor, CLR_WHITE)) bg = e.ParaBackColor;
				else if (e.FrameShading > 0) bg = GetShadedColor(Color.Black, IsSameColor(e.FrameBkColor, CLR_WHITE) ? PageColor() : e.FrameBkColor, e.FrameShading);
				else if (!IsSameColor(e.FrameBkColor, CLR_WHITE)) bg = e.FrameBkColor;
				else
				{
					bg = PageColor();
					plain = true;
				}
				// Tracked text shows in its reviewer's colour.
				int rev = e.TerFont[fmt].InsRev > 0 ? e.TerFont[fmt].InsRev : e.TerFont[fmt].DelRev;
				if (rev > 0 && rev < e.TotalReviewers)
				{
					Color rc = e.TerFont[fmt].InsRev > 0 ? e.reviewer[rev].InsColor : e.reviewer[rev].DelColor;
					if (!rc.IsEmpty && !IsSameColor(rc, CLR_AUTO)) fg = rc;
				}
			}
			if (IsSameColor(fg, CLR_AUTO)) fg = bg.GetBrightness() < 0.5f ? Color.White : Color.Black;
			e.transparent = plain && e.EnableTransparent;
			e.CurForeColor = fg;
			e.CurBackColor = bg;
			SetTextColor(gr, fg);
			SetBkColor(gr, bg);
			SetBkMode(gr, e.transparent ? TERTRANSPARENT : TEROPAQUE);
			return true;
		}

		/// <summary>Selects format fmt for drawing (font, made when missing, and colours for the area); it becomes CurFmtId.</summary>
		internal bool SetFont(Graphics gr, int fmt, char area)
		{
			e.CurFmtId = fmt;
			if (e.TerFont[fmt].hFont == null && False(e.TerFont[fmt].style & 128)) CreateOneFont(gr, fmt, false);
			OurSetFont(gr, e.TerFont[fmt].hFont);
			if (e.TerFont[fmt].hFont != null) e.TerCurFont = e.TerFont[fmt].hFont;
			return SetColor(gr, area, fmt);
		}

		/// <summary>
		/// Clears x..x2 by height from y in the background colour (unless erase is false over a
		/// transparent frame), with the part of the paragraph box that falls in it.
		/// </summary>
		internal bool ClearEOL(Graphics gr, int x, int y, int x2, int height, bool erase)
		{
			RECT r;
			SetRect(out r, x, y, x2, y + height);
			if (erase || !e.EnableTransparent) e.draw.OurExtTextOut(gr, x, y, 2, r, null, 0, null);
			if (True(e.TextBorder & PARA_BOX)) DrawParaBorder(gr, r, true);
			return true;
		}

		/// <summary>Paints a rectangle of the row in the background colour (not when drawing transparently), with its part of the paragraph box.</summary>
		internal bool WriteSpaceRect(Graphics gr, RECT r)
		{
			if (!e.transparent) e.draw.OurExtTextOut(gr, r.left, r.top, 2, r, null, 0, null);
			if (True(e.TextBorder & PARA_BOX)) DrawParaBorder(gr, r, true);
			return true;
		}

		/// <summary>
		/// Draws a tab of the given width at NextX in the row top..top+height (text top y, baseline at
		/// top+BaseY) with the leader of the tab stop it reaches (dots, hyphens or a line); NextX moves past it.
		/// </summary>
		internal bool WriteTab(Graphics gr, int line, int y, int top, int height, int BaseY, int width)
		{
			RECT r;
			SetRect(out r, e.NextX, top, e.NextX + width, top + height);
			WriteSpaceRect(gr, r);
			StrTab tab = e.TerTab[e.PfmtId[e.text[line].pfmt].TabId];
			int x0 = e.frame[e.CurFrame].ScrX + e.frame[e.CurFrame].SpaceLeft, baseline = top + BaseY, x;
			// Tab stops run left to right: the first one at or past the end of this tab is the one it reaches.
			e.TabFlags = 0;
			for (; e.NextTab < tab.count; e.NextTab++)
				if (x0 + TwipsToScrX(tab.pos[e.NextTab]) >= r.right - 1)
				{
					e.TabFlags = tab.flags[e.NextTab++];
					break;
				}
			if (True(e.TabFlags & 7) && width > 6)
				using (Pen pen = new Pen(e.CurForeColor, Math.Max(1, e.TerFont[e.CurFmtId].TwipsSize / 240)))
				{
					if (True(e.TabFlags & 1)) for (x = r.left + 2; x < r.right - 3; x += 4) e.draw.OurDrawLine(gr, pen, x, baseline - 1, x + 1, baseline - 1);
					else if (True(e.TabFlags & 2)) for (x = r.left + 2; x < r.right - 5; x += 6) e.draw.OurDrawLine(gr, pen, x, (y + 2 * baseline) / 3, x + 3, (y + 2 * baseline) / 3);
					else e.draw.OurDrawLine(gr, pen, r.left, baseline + 1, r.right - 1, baseline + 1);
				}
			e.NextX += width;
			return true;
		}

		/// <summary>Draws a shown space (paragraph marks on): its background and a middle dot; NextX moves past it.</summary>
		internal bool WriteSpace(Graphics gr, int line, int y, int top, int height, int BaseY, int width)
		{
			RECT r;
			SetRect(out r, e.NextX, top, e.NextX + width, top + height);
			WriteSpaceRect(gr, r);
			int cx = e.NextX + width / 2, cy = (y + 2 * (top + BaseY)) / 3;
			using (Pen pen = new Pen(e.CurForeColor, 2)) e.draw.OurDrawLine(gr, pen, cx - 1, cy, cx + 1, cy);
			e.NextX += width;
			return true;
		}

		/// <summary>Leaves the room of the frame (object) that stands in the line: its background; NextX moves past it.</summary>
		internal bool WriteFrameSpace(Graphics gr, int line, int top, int height)
		{
			int w = e.text[line].tabw.FrameScrWidth;
			RECT r;
			SetRect(out r, e.NextX, top, e.NextX + w, top + height);
			WriteSpaceRect(gr, r);
			e.NextX += w;
			return true;
		}

		/// <summary>
		/// Draws a break marker: a line at y from x over width (the pen, else a grey dotted one) with its
		/// label centred on it.
		/// </summary>
		internal bool WriteBreakLine(Graphics gr, string text, int x, int y, int width, Pen pen)
		{
			using (Pen p = pen != null ? (Pen)pen.Clone() : new Pen(Color.Gray) { DashStyle = DashStyle.Dot })
			{
				SIZE sz;
				GetTextExtentPoint(gr, e.RulerFont, text, text.Length, out sz);
				int tx = x + (width - sz.cx) / 2;
				if (text.Length == 0 || sz.cx + 8 > width)
				{
					e.draw.OurDrawLine(gr, p, x, y, x + width, y);
					return true;
				}
				e.draw.OurDrawLine(gr, p, x, y, tx - 4, y);
				e.draw.OurDrawLine(gr, p, tx + sz.cx + 4, y, x + width, y);
				if (e.ScrRtl) tx = RtlX(tx, sz.cx, e.CurFrame, default(StrLineSeg));
				using (SolidBrush b = new SolidBrush(p.Color)) gr.DrawString(text, e.RulerFont, b, tx, y - sz.cy / 2, TypoFormat);
			}
			return true;
		}

		/// <summary>
		/// Sets the paragraph box sides the line draws (TextBorder): left and right always, the top on the
		/// first line of the box and the bottom on its last; paragraphs with the same box share one,
		/// unless they have a line between them.
		/// </summary>
		internal bool SetParaBorder(int line)
		{
			int flags = e.PfmtId[e.text[line].pfmt].flags, box = flags & 0x100F0;
			e.TextBorder |= flags & 0xC0;
			if (ParaFirstLine(line) && (line == 0 || True(box & 0x10000) || (e.PfmtId[e.text[line - 1].pfmt].flags & 0x100F0) != box))
				e.TextBorder |= flags & 0x10;
			if (True(e.text[line].flags & 3) && (line + 1 >= e.TotalLines || (e.PfmtId[e.text[line + 1].pfmt].flags & 0x100F0) != box))
				e.TextBorder |= flags & 0x20;
			return true;
		}

		/// <summary>
		/// Draws the paragraph box sides of TextBorder (top 16, bottom 32, left 64, right 128) between
		/// BoxLeft and BoxRight in the box colour, past the paragraph's own spacing; with clip only the
		/// parts inside rect.
		/// </summary>
		internal bool DrawParaBorder(Graphics gr, RECT rect, bool clip)
		{
			int l = e.BoxLeft, r = e.BoxRight, x1 = clip ? Math.Max(rect.left, l) : l, x2 = clip ? Math.Min(rect.right, r) : r;
			int top = rect.top + e.ParaSpcBef, bot = rect.bottom - 1 - e.ParaSpcAft;
			using (Pen pen = new Pen(IsSameColor(e.ParaBoxColor, CLR_AUTO) || e.ParaBoxColor.IsEmpty ? Color.Black : e.ParaBoxColor))
			{
				if (True(e.TextBorder & 16) && x1 <= x2) e.draw.OurDrawLine(gr, pen, x1, top, x2, top);
				if (True(e.TextBorder & 32) && x1 <= x2) e.draw.OurDrawLine(gr, pen, x1, bot, x2, bot);
				if (True(e.TextBorder & 64) && (!clip || (l >= rect.left && l < rect.right))) e.draw.OurDrawLine(gr, pen, l, top, l, bot);
				if (True(e.TextBorder & 128) && (!clip || (r >= rect.left && r < rect.right))) e.draw.OurDrawLine(gr, pen, r, top, r, bot);
			}
			return true;
		}

		/// <summary>
		/// Draws the bullet or number of the line's paragraph at x (row top y, baseline at y+BaseHeight) in
		/// the font of its first character; returns its width. Without draw it only measures.
		/// </summary>
		internal int DrawBullet(Graphics gr, int line, int pfmt, int x, int y, int BaseHeight, bool draw)
		{
			int fmt = GetCurCfmt(line, 0), i;
			if (True(e.TerFont[fmt].style & 128)) fmt = 0;
			string s = BulletText(line, e.TerBlt[e.PfmtId[pfmt].BltId]);
			SetFont(gr, fmt, 'T');
			Font font = e.TerFont[fmt].hFont;
			SIZE sz;
			int[] dx = new int[Math.Max(s.Length, 1)];
			for (i = 0; i < s.Length; i++)
			{
				GetTextExtentPoint(gr, font, s[i].ToString(), 1, out sz);
				dx[i] = sz.cx;
			}
			GetTextExtentPoint(gr, font, s, s.Length, out sz);
			if (draw && s.Length > 0)
			{
				RECT r;
				SetRect(out r, x, y, x + sz.cx, y + sz.cy);
				int mode = SetBkMode(gr, TERTRANSPARENT);	// the margin is painted already
				e.draw.OurExtTextOut(gr, x, y + BaseHeight - e.TerFont[fmt].BaseHeight, 0, r, s.ToCharArray(), s.Length, dx);
				SetBkMode(gr, mode);
			}
			return sz.cx;
		}

		/// <summary>
		/// The text of a bullet: a list level's text with its level numbers filled in, a bullet character,
		/// or the number in its style between the text before it and the character after it.
		/// </summary>
		string BulletText(int line, StrBlt blt)
		{
			if (blt.ls > 0 && blt.ls < e.TotalListOr && e.ListOr[blt.ls].ListIdx > 0 && e.list[e.ListOr[blt.ls].ListIdx].level != null)
			{
				StrListLevel[] lv = e.list[e.ListOr[blt.ls].ListIdx].level;
				if (blt.lvl < lv.Length && lv[blt.lvl].text != null && lv[blt.lvl].text[0] > 0)
				{
					// The level text: a length then the characters, level numbers standing as codes 0..8;
					// kept without its length it ends at a 0 or its closing ';'.
					char[] t = lv[blt.lvl].text;
					int i = 0, end = Array.IndexOf(t, '\0'), k;
					bool num = false;
					if (end < 0) end = t.Length;
					if (t[0] < 32) end = Math.Min(t.Length, 1 + t[i++]);
					else if (t[end - 1] == ';') end--;
					string s = "";
					for (; i < end; i++)
					{
						if ((k = t[i]) < 9 && k < lv.Length)
						{
							s += NumberText(lv[k].NumType, k == blt.lvl ? ListNumber(line, blt.ls, k, lv[k].start) : AncestorNumber(line, blt.ls, k, lv[k].start));
							num = true;
						}
						else if (k >= 32) s += lv[blt.lvl].NumType == 23 ? BulletGlyph(t[i], 0) : t[i].ToString();
					}
					if (lv[blt.lvl].NumType == 23) return s.Length > 0 ? s.Substring(0, 1) : "\u2022";
					if (num) return s;
					// Text read without its level numbers: one separator after each level's number ("%1.%2."), else the number before it.
					string r = "";
					if (s.Length == blt.lvl + 1)
						for (k = 0; k <= blt.lvl; k++) r += NumberText(lv[k].NumType, k == blt.lvl ? ListNumber(line, blt.ls, k, lv[k].start) : AncestorNumber(line, blt.ls, k, lv[k].start)) + s[k];
					return r.Length > 0 ? r : NumberText(lv[blt.lvl].NumType, ListNumber(line, blt.ls, blt.lvl, lv[blt.lvl].start)) + s;
				}
				int n = ListNumber(line, blt.ls, blt.lvl, blt.lvl < lv.Length ? lv[blt.lvl].start : 1);
				return blt.lvl < lv.Length && lv[blt.lvl].NumType == 23 ? "\u2022" : NumberText(blt.lvl < lv.Length ? lv[blt.lvl].NumType : 0, n) + ".";
			}
			if (blt.IsBullet || (blt.NumberType == 5 && blt.ls == 0)) return BulletGlyph(blt.BulletChar == 0 ? '\u2022' : blt.BulletChar, blt.font);
			int m = Math.Max(blt.start, 1) - 1;
			int id = e.PfmtId[e.text[line].pfmt].BltId;
			for (int i = line; i >= 0; i--)
			{
				if (!ParaFirstLine(i)) continue;
				if (e.PfmtId[e.text[i].pfmt].BltId != id) break;
				m++;
			}
			int[] pn = { 0, 3, 4, 1, 2 };	// pndec, pnucltr, pnlcltr, pnucrm, pnlcrm as level number styles
			return (blt.BefText ?? "") + NumberText(pn[Math.Min(Math.Max(blt.NumberType, 0), 4)], m) + (blt.AftChar != 0 ? blt.AftChar.ToString() : "");
		}

		/// <summary>
		/// The number of the line's paragraph at level lvl of list ls: start plus the paragraphs of the
		/// level before it, counting back to a paragraph of a higher level of the list.
		/// </summary>
		int ListNumber(int line, int ls, int lvl, int start)
		{
			int n = Math.Max(start, 1) - 1;
			for (int i = line; i >= 0; i--)
			{
				if (!ParaFirstLine(i)) continue;
				StrBlt b = e.TerBlt[e.PfmtId[e.text[i].pfmt].BltId];
				if (e.PfmtId[e.text[i].pfmt].BltId == 0 || b.ls != ls) continue;
				if (b.lvl < lvl) break;
				if (b.lvl == lvl) n++;
			}
			return n;
		}

		/// <summary>The number of the nearest paragraph above the line at level lvl of list ls (start when none).</summary>
		int AncestorNumber(int line, int ls, int lvl, int start)
		{
			for (int i = line - 1; i >= 0; i--)
			{
				StrBlt b = e.TerBlt[e.PfmtId[e.text[i].pfmt].BltId];
				if (ParaFirstLine(i) && e.PfmtId[e.text[i].pfmt].BltId > 0 && b.ls == ls && b.lvl <= lvl)
					return b.lvl == lvl ? ListNumber(i, ls, lvl, start) : Math.Max(start, 1);
			}
			return Math.Max(start, 1);
		}

		/// <summary>A number in a list number style: 1/2 upper/lower roman, 3/4 upper/lower letter, 22 two digits, 23 bullet, 255 none, else decimal.</summary>
		static string NumberText(int type, int n)
		{
			switch (type)
			{
				case 1: return romanize(n, true);
				case 2: return romanize(n, false);
				case 3: return AlphaFormat(n, true);
				case 4: return AlphaFormat(n, false);
				case 22: return n.ToString("00");
				case 23: return "\u2022";
				case 255: return "";
				default: return n.ToString();
			}
		}

		/// <summary>A bullet character as Unicode: Symbol (font 1) and Wingdings (font 2) codes, and their private-use forms, become the look-alike.</summary>
		static string BulletGlyph(char c, int font)
		{
			if (c >= 0xF000 && c <= 0xF0FF) c = (char)(c - 0xF000);
			else if (font == 0) return c.ToString();
			switch ((int)c)
			{
				case 0xB7: return "\u2022";
				case 0xA7: return "\u25AA";
				case 0xD8: return "\u27A2";
				case 0x6C: return "\u25CF";
				case 0x6E: return "\u25A0";
				case 0x71: return "\u2751";
				case 0x76: return "\u2756";
				case 0xFC: return "\u2714";
				case 0x6F: return "o";
				default: return c < 0x20 ? "\u2022" : c.ToString();
			}
		}

		/// <summary>
		/// Draws the side of the current frame's border (1 top, 2 bottom, 4 left, 8 right) when the frame
		/// has it: a band width twips wide inside the frame, in the cell's or paragraph frame's colour.
		/// </summary>
		internal bool DrawFrameBorder(Graphics gr, int x1, int y1, int x2, int y2, int width, int side)
		{
			StrFrame f = e.frame[e.CurFrame];
			if (False(f.border & side)) return true;
			Color c = Color.Black;
			if (f.CellId > 0) c = e.cell[f.CellId].BorderColor[side == 1 ? 1 : side == 2 ? 3 : side == 4 ? 0 : 2];
			else if (f.ParaFrameId > 0) c = e.ParaFrame[f.ParaFrameId].LineColor;
			if (c.IsEmpty || IsSameColor(c, CLR_AUTO)) c = Color.Black;
			FillBorderSide(gr, c, x1, y1, x2, y2, Math.Max(1, TwipsToScrX(width)), side);
			return true;
		}

		/// <summary>Fills a border band w pixels wide along the line x1,y1 - x2,y2 on the inner side of the given side.</summary>
		static void FillBorderSide(Graphics gr, Color c, int x1, int y1, int x2, int y2, int w, int side)
		{
			int l = Math.Min(x1, x2), r = Math.Max(x1, x2), t = Math.Min(y1, y2), b = Math.Max(y1, y2);
			Rectangle rc = side == 1 ? new Rectangle(l, t, r - l + 1, w) : side == 2 ? new Rectangle(l, b - w + 1, r - l + 1, w)
				: side == 4 ? new Rectangle(l, t, w, b - t + 1) : new Rectangle(r - w + 1, t, w, b - t + 1);
			using (SolidBrush br = new SolidBrush(c)) gr.FillRectangle(br, rc);
		}

		/// <summary>
		/// Draws an HTML table cell's border (sides of the current frame's border, widths in twips in the
		/// frame order top, bottom, left, right) sunken: dark top and left, light bottom and right.
		/// </summary>
		internal bool DrawHtmlCellBorder(Graphics gr, int CellId, int left, int top, int right, int bottom, int[] BorderWidth, bool inset)
		{
			Color dark = Color.Gray, light = Color.LightGray;
			int[] side = { 1, 2, 4, 8 };
			for (int i = 0; i < 4; i++)
			{
				if (False(e.frame[e.CurFrame].border & side[i])) continue;
				int w = Math.Max(1, TwipsToScrX(BorderWidth[i]));
				if (i == 0) FillBorderSide(gr, dark, left, top, right, top, w, 1);
				else if (i == 1) FillBorderSide(gr, light, left, bottom - 1, right, bottom - 1, w, 2);
				else if (i == 2) FillBorderSide(gr, dark, left, top, left, bottom, w, 4);
				else FillBorderSide(gr, light, right - 1, top, right - 1, bottom, w, 8);
			}
			return true;
		}

		/// <summary>
		/// Draws the line between a column frame and the column before it (the frame before it in the
		/// same section and at the same top), in the middle of the gap.
		/// </summary>
		internal bool DrawLineBetCol(Graphics gr, int FrameNo, int XOffset, int YOffset)
		{
			StrFrame f = e.frame[FrameNo];
			if (FrameNo == 0) return true;
			StrFrame p = e.frame[FrameNo - 1];
			if (p.sect != f.sect || p.y != f.y || p.x + p.width > f.x) return true;
			int x = (p.x + p.width + f.x) / 2;
			gr.DrawLine(Pens.Black, x, f.y, x, f.y + f.height);
			return true;
		}

		/// <summary>
		/// Draws count copies of picture pict side by side at x,y (size -1 takes the picture's own), cropped
		/// as the document asks. A form field or control picture instead places and shows its control there
		/// (on the screen); a picture without an image gets a grey frame.
		/// </summary>
		internal bool PictOut(Graphics gr, int x, int y, int width, int height, int pict, int count, int LineNo, bool screen)
		{
			StrFont f = e.TerFont[pict];
			if (width < 0) width = f.CharWidth[24];
			if (height < 0) height = f.height;
			if (f.ctl != null)
			{
				if (!e.InPrinting)
				{
					f.ctl.SetBounds(x - e.TerWinOrgX + e.TerWinRect.left, y - e.TerWinOrgY + e.TerWinRect.top, width, height);
					f.ctl.Visible = true;
				}
				else
					using (Bitmap bm = new Bitmap(Math.Max(width, 1), Math.Max(height, 1)))
					{
						f.ctl.DrawToBitmap(bm, new Rectangle(0, 0, bm.Width, bm.Height));
						e.draw.OurDrawImage(gr, bm, x, y, width, height);
					}
				return true;
			}
			for (int i = 0; i < Math.Max(count, 1); i++, x += width)
			{
				if (f.image == null) gr.DrawRectangle(Pens.Gray, x, y, width - 1, height - 1);
				else if ((f.CropLeft | f.CropRight | f.CropTop | f.CropBot) != 0 && f.OrigPictWidth > 0 && f.OrigPictHeight > 0 && !e.ScrRtl && e.ScrFrameAngle == 0)
				{
					int iw = f.image.Width, ih = f.image.Height;
					Rectangle src = System.Drawing.Rectangle.FromLTRB(f.CropLeft * iw / f.OrigPictWidth, f.CropTop * ih / f.OrigPictHeight,
						iw - f.CropRight * iw / f.OrigPictWidth, ih - f.CropBot * ih / f.OrigPictHeight);
					gr.DrawImage(f.image, new Rectangle(x, y, width, height), src, GraphicsUnit.Pixel);
				}
				else e.draw.OurDrawImage(gr, f.image, x, y, width, height);
			}
			return true;
		}

		/// <summary>The transform that turns the text of frame FrameNo by ScrFrameAngle: 90 reads bottom to top, else top to bottom.</summary>
		Matrix FrameMatrix(int FrameNo)
		{
			StrFrame f = e.frame[FrameNo];
			float ox = f.ScrX, oy = f.ScrY;
			return e.ScrFrameAngle == 90 ? new Matrix(0, -1, 1, 0, ox - oy, ox + oy + f.height) : new Matrix(0, 1, -1, 0, ox + oy + f.width, oy - ox);
		}

		/// <summary>Turns the Graphics so text laid out from the frame's origin runs along its height; FrameNoRotateDC undoes it.</summary>
		internal bool FrameRotateDC(Graphics gr, int FrameNo)
		{
			DC(gr).RotateState = gr.Save();
			using (Matrix m = FrameMatrix(FrameNo)) gr.MultiplyTransform(m, MatrixOrder.Prepend);
			return true;
		}

		internal bool FrameNoRotateDC(Graphics gr)
		{
			GdiDC dc = DC(gr);
			if (dc.RotateState != null) gr.Restore(dc.RotateState);
			dc.RotateState = null;
			return true;
		}

		Point FrameRotatePoint(int x, int y, int FrameNo)
		{
			Point[] p = { new Point(x, y) };
			using (Matrix m = FrameMatrix(FrameNo)) m.TransformPoints(p);
			return p[0];
		}

		/// <summary>x of the point x,y of a rotated frame's text, on the screen.</summary>
		internal int FrameRotateX(int x, int y, int FrameNo) { return FrameRotatePoint(x, y, FrameNo).X; }

		internal int FrameRotateY(int x, int y, int FrameNo) { return FrameRotatePoint(x, y, FrameNo).Y; }

		/// <summary>Rotates both corners of a rectangle of a rotated frame's text (the edges may come out swapped).</summary>
		internal bool FrameRotateRect(ref RECT r, int FrameNo)
		{
			Point a = FrameRotatePoint(r.left, r.top, FrameNo), b = FrameRotatePoint(r.right, r.bottom, FrameNo);
			SetRect(out r, a.X, a.Y, b.X, b.Y);
			return true;
		}

		/// <summary>Mirrors x (of something width wide) inside frame FrameNo, for right-to-left display.</summary>
		internal int RtlX(int x, int width, int FrameNo, StrLineSeg seg)
		{
			return 2 * e.frame[FrameNo].x + e.frame[FrameNo].width - x - width;
		}

		internal bool RtlRect(ref RECT r, int FrameNo, StrLineSeg seg)
		{
			int l = RtlX(r.right, 0, FrameNo, seg);
			r.right = RtlX(r.left, 0, FrameNo, seg);
			r.left = l;
			return true;
		}

		/// <summary>True when a text segment drawn at x,y in rect has room and shows in the text window.</summary>
		internal bool TextSegmentExists(int x, int y, RECT rect)
		{
			return rect.right > rect.left && rect.bottom > rect.top && x < e.TerWinOrgX + e.TerWinWidth && rect.right > e.TerWinOrgX
				&& rect.top < e.TerWinOrgY + e.TerWinHeight && rect.bottom > e.TerWinOrgY;
		}

		/// <summary>
		/// Shows the caret at CurLine, CurCol when that line is on the screen (hides it otherwise) and
		/// engages it.
		/// </summary>
		internal bool OurSetCaretPos()
		{
			int row = e.CurLine - e.frame[0].ScrFirstLine + e.frame[0].RowOffset;
			if (e.TerCaret == null)
			{
				e.TerCaret = new Control { BackColor = Color.Black, Enabled = false, TabStop = false, Visible = false };
				e.Controls.Add(e.TerCaret);
			}
			if (e.CurLine < e.TotalLines && row >= 0 && row < e.WinHeight && row + 1 < e.MaxLinesPerWin)
			{
				int save = e.CurFrame;
				e.CurFrame = 0;
				int x = ColToUnits(e.CurCol, e.CurLine, 0), y = e.RowY[row];
				e.CurFrame = save;
				if (True(e.text[e.CurLine].flags2 & PFLAG_RTL_CONTEXT)) x = RtlX(x, 0, 0, default(StrLineSeg));
				e.TerCaret.SetBounds(x - e.TerWinOrgX + e.TerWinRect.left, y - e.TerWinOrgY + e.TerWinRect.top, 1, Math.Max(1, e.RowY[row + 1] - y));
				e.TerCaret.Visible = true;
			}
			else e.TerCaret.Visible = false;
			e.CaretEngaged = true;
			return true;
		}

		/// <summary>Hides the caret.</summary>
		internal bool DisengageCaret()
		{
			if (e.TerCaret != null) e.TerCaret.Visible = false;
			e.CaretEngaged = false;
			return true;
		}

		/// <summary>
		/// Sets the mouse cursor for where the mouse is: the wheel's cursor while it shows, an I-beam over
		/// the text, else the arrow.
		/// </summary>
		internal bool TerSetCursorShape(int lParam, bool UsePos)
		{
			Point p = e.PointToClient(Control.MousePosition);
			Cursor c = e.WheelShowing && e.WheelCur != null ? e.WheelCur : ToRectangle(e.TerWinRect).Contains(p) ? Cursors.IBeam : Cursors.Default;
			if (e.Cursor != c) e.Cursor = c;
			return true;
		}

		/// <summary>
		/// Finds the text under the mouse (lParam: client x, y): MouseX, MouseY, MouseLine, MouseCol (the
		/// character under it; past the line's end its last one, with TerOpFlags 0x80000) and
		/// MouseOnTextLine. With SetOverShoot a point above, below (or, without word wrap, beside) the
		/// text window sets MouseOverShoot ('T', 'B', 'L', 'R') and takes the line beyond that edge;
		/// while a button is held, the cursor then moves there, for ScrollText to bring it in.
		/// </summary>
		internal bool TerMousePos(int lParam, bool SetOverShoot)
		{
			int x = (short)LOWORD(lParam), y = (short)HIWORD(lParam), col = 0, row = 0, line, save = e.CurFrame;
			e.MouseX = x;
			e.MouseY = y;
			int lx = x - e.TerWinRect.left + e.TerWinOrgX, ly = y - e.TerWinRect.top + e.TerWinOrgY;
			int rows = Math.Max(1, Math.Min(Math.Min(e.WinHeight, e.TotalLines - e.BeginLine), e.MaxLinesPerWin - 1));
			char over = ' ';
			if (SetOverShoot)
			{
				if (ly < e.TerWinOrgY) over = 'T';
				else if (ly >= e.TerWinOrgY + e.TerWinHeight) over = 'B';
				else if (!e.TerArg.WordWrap && lx < e.TerWinOrgX) over = 'L';
				else if (!e.TerArg.WordWrap && lx >= e.TerWinOrgX + e.TerWinWidth) over = 'R';
			}
			while (row < rows - 1 && ly >= e.RowY[row + 1]) row++;
			line = e.BeginLine + row;
			if (over == 'T') line = e.BeginLine - 1;
			else if (over == 'B') line = e.BeginLine + rows;
			line = Math.Max(0, Math.Min(line, e.TotalLines - 1));
			e.MouseOverShoot = over;
			e.MouseOnTextLine = over == ' ' && ly >= e.RowY[0] && ly < e.RowY[rows];
			// The character whose extent holds the point.
			e.CurFrame = 0;
			ushort[] cw = GetLineCharWidth(line);
			int len = e.text[line].len, pos = ColToUnits(0, line, 0);
			e.CurFrame = save;
			if (True(e.text[line].flags2 & PFLAG_RTL_CONTEXT)) lx = RtlX(lx, 0, 0, default(StrLineSeg));
			while (col < len && lx >= pos + cw[col]) pos += cw[col++];
			e.TerOpFlags &= ~0x80000u;
			if (col >= len)
			{
				col = Math.Max(len - 1, 0);
				e.TerOpFlags |= 0x80000u;
			}
			e.MouseLine = line;
			e.MouseCol = col;
			if (over != ' ' && Control.MouseButtons != MouseButtons.None)
			{
				e.CurLine = line;
				e.CurCol = col;
			}
			return true;
		}

		/// <summary>
		/// Starts the animation timer of picture pict (TIMER_ANIM + pict) unless it runs, the next frame being the one
		/// after the frame shown: the frames in the order read, then the picture itself again.
		/// </summary>
		internal bool SetAnimTimer(int pict)
		{
			ClsAnim a = e.TerFont[pict].anim;
			if (a.TimerId != 0 || e.InPrinting) return true;
			a.NextAnim = a.CurAnim == 0 || a.CurAnim == pict ? a.FirstAnim : e.TerFont[a.CurAnim].anim.NextAnim;
			a.TimerId = TIMER_ANIM + pict;
			SetTimer(e.hTerWnd, a.TimerId, a.delay > 0 ? a.delay : AnimFrameDelay);
			return true;
		}

		const int AnimFrameDelay = 100;	// ms a frame shows when the document (\ssanimdelay) gives none

		/// <summary>Appends frame pict (read in a \ssanimseq group after picture first) to the animation of first, each frame showing delay ms.</summary>
		internal bool LinkAnimFrame(int first, int pict, int delay)
		{
			ClsAnim a = e.TerFont[first].anim ?? (e.TerFont[first].anim = new ClsAnim { FirstAnim = pict, delay = delay });
			if (a.NextAnim != 0) e.TerFont[a.NextAnim].anim.NextAnim = pict;
			a.NextAnim = pict;	// till the first draw: the last frame read
			e.TerFont[pict].anim = new ClsAnim { NextAnim = first };
			return true;
		}
	}
}
