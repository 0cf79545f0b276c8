using System;

namespace CalvoTia.TE
{
	/// <summary>
	/// Sections and pages: a section ends at a line ending in SECT_CHAR (that line's tabw.section
	/// names its e.TerSect slot while reading), pages are filled with the lines' heights (twips) up to
	/// the section's page height less its margins.
	/// </summary>
	internal partial class COp
	{
		/// <summary>True when the line ends a section.</summary>
		bool IsSectLine(int line)
		{
			return e.text[line].len > 0 && e.text[line].txt[e.text[line].len - 1] == SECT_CHAR;
		}

		/// <summary>The section of a line: the number of section breaks before it.</summary>
		internal int GetSection(int line)
		{
			int s = 0;
			for (int i = 0; i < line && i < e.TotalLines; i++) if (IsSectLine(i)) s++;
			return Math.Min(s, e.TotalSects - 1);
		}

		/// <summary>Grows the section tables by half (count is always -1); new slots copy section 0, unused.</summary>
		internal bool ExpandSectArray(int count)
		{
			count = e.MaxSects + e.MaxSects / 2 + 1;
			Array.Resize(ref e.TerSect, count);
			Array.Resize(ref e.TerSect1, count);
			for (int i = e.MaxSects; i < count; i++)
			{
				e.TerSect[i] = e.TerSect[0].Copy();
				e.TerSect[i].InUse = false;
				e.TerSect1[i] = e.TerSect1[0];
			}
			e.MaxSects = count;
			return true;
		}

		/// <summary>
		/// Puts the sections in document order after a read: section k is the one the k-th section
		/// break names (its tabw.section, then set to k), the last one the section in use that no break
		/// names. Unneeded slots are freed.
		/// </summary>
		internal bool RecreateSections()
		{
			int n = e.TotalSects, k = 0, s;
			StrSect[] old = e.TerSect, sect = new StrSect[e.MaxSects];
			bool[] named = new bool[n];
			for (int i = 0; i < e.TotalLines; i++)
			{
				if (!IsSectLine(i)) continue;
				if (k + 1 >= e.MaxSects) { ExpandSectArray(-1); Array.Resize(ref sect, e.MaxSects); }
				AllocTabw(i);
				s = e.text[i].tabw.section;
				if (s < 0 || s >= n || named[s]) s = Math.Min(k, n - 1);
				named[s] = true;
				sect[k] = old[s].Copy();
				e.text[i].tabw.type |= 2;
				e.text[i].tabw.section = k++;
			}
			for (s = 0; s < n - 1 && (named[s] || !old[s].InUse); s++) ;
			sect[k] = old[s].Copy();
			for (s = 0; s < e.MaxSects; s++)
			{
				if (s > k) sect[s] = e.TerSect[s].Copy();
				sect[s].InUse = s <= k;
			}
			e.TerSect = sect;
			e.TotalSects = k + 1;
			return true;
		}

		/// <summary>
		/// Sets each section's page size (TerSect1 PgWidth/PgHeight, turned for landscape), first line
		/// and header/footer line ranges (a block runs from its marker line to the closing one).
		/// </summary>
		internal bool SetSectPageSize()
		{
			int s, open = 0, start = 0;
			for (s = 0; s < e.TotalSects; s++)
			{
				bool p = e.TerSect[s].IsPortrait;
				e.TerSect1[s] = new StrSect1 { PgWidth = p ? e.TerSect[s].PprWidth : e.TerSect[s].PprHeight, PgHeight = p ? e.TerSect[s].PprHeight : e.TerSect[s].PprWidth };
				e.TerSect1[s].hdr.FirstLine = e.TerSect1[s].hdr.LastLine = e.TerSect1[s].ftr.FirstLine = e.TerSect1[s].ftr.LastLine = -1;
				e.TerSect1[s].fhdr.FirstLine = e.TerSect1[s].fhdr.LastLine = e.TerSect1[s].fftr.FirstLine = e.TerSect1[s].fftr.LastLine = -1;
				e.TerSect1[s].rhdr.FirstLine = e.TerSect1[s].rhdr.LastLine = e.TerSect1[s].rftr.FirstLine = e.TerSect1[s].rftr.LastLine = -1;
				e.TerSect1[s].lhdr.FirstLine = e.TerSect1[s].lhdr.LastLine = e.TerSect1[s].lftr.FirstLine = e.TerSect1[s].lftr.LastLine = -1;
			}
			e.TerSect[0].FirstLine = 0;
			s = 0;
			for (int i = 0; i < e.TotalLines; i++)
			{
				int len = e.text[i].len, ch = len > 0 ? e.text[i].txt[len - 1] : 0;
				if (IsHdrFtrChar(ch))
				{
					if (open == 0) { open = ch; start = i; }
					else if (ch == open)
					{
						StrHdrFtrLines r = new StrHdrFtrLines { FirstLine = start, LastLine = i };
						if (ch == HEADER_CHAR) e.TerSect1[s].hdr = r;
						else if (ch == FOOTER_CHAR) e.TerSect1[s].ftr = r;
						else if (ch == FIRST_HEADER_CHAR) e.TerSect1[s].fhdr = r;
						else if (ch == FIRST_FOOTER_CHAR) e.TerSect1[s].fftr = r;
						else if (ch == FIRST_HEADER_RIGHT_CHAR) e.TerSect1[s].rhdr = r;
						else if (ch == FIRST_FOOTER_RIGHT_CHAR) e.TerSect1[s].rftr = r;
						else if (ch == FIRST_HEADER_LEFT_CHAR) e.TerSect1[s].lhdr = r;
						else e.TerSect1[s].lftr = r;
						open = 0;
					}
				}
				if (ch == SECT_CHAR && s < e.TotalSects - 1) e.TerSect[++s].FirstLine = i + 1;
			}
			return true;
		}

		/// <summary>
		/// Assigns pages (text[].page, PageInfo FirstLine/LastLine/TopSect, TotalPages): lines fill a page
		/// up to the section's page height less its margins; page breaks, and section breaks before a
		/// section starting a new page, end the page; header/footer lines take no room. FromTop starts at
		/// line 0, otherwise at the page of the line before RepageBeginLine. wrap word-wraps the lines
		/// first; the sections' page data is set again. MaxPages above 0 stops after that many pages and leaves RepageBeginLine at the next line.
		/// </summary>
		internal bool Repaginate(bool FromTop, bool repaint, int MaxPages, bool wrap)
		{
			int line = 0, page = 0, y = 0, done = 0, sect, avail;
			bool brk = false;
			int kept = Math.Min(e.RepageBeginLine, e.TotalLines) - 1;	// the last line left as it was
			if (!FromTop && kept >= 0)
			{
				page = Math.Max(0, Math.Min(e.text[kept].page, e.TotalPages - 1));
				line = Math.Max(0, Math.Min(e.PageInfo[page].FirstLine, kept));
			}
			if (wrap && e.TerArg.WordWrap) WordWrap(line, e.TotalLines - line);
			SetSectPageSize();
			sect = GetSection(line);
			avail = PageTextHeight(sect);
			StartPage(page, line, sect);
			for (; line < e.TotalLines; line++)
			{
				ClsLinePtr l = e.text[line];
				int h = True(e.PfmtId[l.pfmt].flags & PAGE_HDR_FTR) ? 0 : l.height;
				if (brk || y > 0 && y + h > avail)
				{
					e.PageInfo[page].LastLine = line - 1;
					if (MaxPages > 0 && ++done >= MaxPages) break;
					StartPage(++page, line, sect);
					avail = PageTextHeight(sect);
					y = 0;
				}
				l.page = page;
				y += h;
				int ch = l.len > 0 ? l.txt[l.len - 1] : 0;
				brk = ch == PAGE_CHAR;
				if (ch == SECT_CHAR && sect < e.TotalSects - 1) brk = True(e.TerSect[++sect].flags & SECT_NEW_PAGE);
			}
			if (line < e.TotalLines)
			{
				e.RepageBeginLine = line;
				e.TotalPages = Math.Max(e.TotalPages, page + 1);
			}
			else
			{
				e.PageInfo[page].LastLine = e.TotalLines - 1;
				e.TotalPages = page + 1;
				e.RepageBeginLine = e.TotalLines;
			}
			if (e.CurPage >= e.TotalPages) e.CurPage = e.TotalPages - 1;
			if (repaint) PaintTer();
			return true;
		}

		/// <summary>Opens page page at line in section sect, growing PageInfo when needed.</summary>
		void StartPage(int page, int line, int sect)
		{
			if (page >= e.PageInfo.Length) Array.Resize(ref e.PageInfo, page * 2 + 10);
			e.PageInfo[page] = new StrPageInfo { FirstLine = line, LastLine = line, TopSect = sect };
		}

		/// <summary>Height of the section's text area in twips: page height less top and bottom margins.</summary>
		int PageTextHeight(int sect)
		{
			return (int)InchesToTwips(e.TerSect1[sect].PgHeight - e.TerSect[sect].TopMargin - e.TerSect[sect].BotMargin);
		}

		/// <summary>
		/// In page mode, paginates again from the page of RepageBeginLine to the end of the document
		/// (the reader, the one caller, always asks for full).
		/// </summary>
		internal bool RequestPagination(bool full)
		{
			if (!e.TerArg.PageMode) return false;
			return Repaginate(false, false, 0, false);
		}

		/// <summary>Shows or hides the header and footer text in page mode, paginating and painting again.</summary>
		internal bool ToggleViewHdrFtr()
		{
			e.ViewPageHdrFtr = !e.ViewPageHdrFtr;
			return Repaginate(true, true, 0, true);
		}
	}
}
