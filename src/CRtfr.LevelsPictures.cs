/*
 * Post-processes imported RTF and turns parsed groups into editor objects. It shifts content right
 * when indents, top-level table rows or frames reach left of zero, switches the nested-table
 * context while reading, parses paragraph-numbering groups, tests whether a section's header and
 * footer ranges hold text, applies a style to the current group, and fills picture slots and their
 * frames. All of it reads and writes the shared editor state in e and the reader state in rtf.
 * SetRtfTblLevel brackets each level change with SaveRtfLevelInfo and GetRtfLevelInfo, and the
 * frame and animation builders read picture values that BuildRtfPicture stores.
 */
using static CalvoTia.TE.tc;
namespace CalvoTia.TE {
	internal partial class CRtfr : COp {
		#region Fix negative indents
		/// <summary>
		/// Finds the most negative left edge among paragraph formats, top-level rows and frames,
		/// and shifts those right by that amount while taking it off every section's left margin.
		/// Returns true on every path; a shift, when made, is recorded in e.RtfNegIndent.
		/// </summary>
		internal bool FixNegativeIndents(ClsRtf rtf) {
			var i = 0;
			var p = 0;
			int n;
			float f;
			var CanShift = true;
			// With this editor flag set nothing is touched, not even the AddedIndent folding
			// below.
			if ((e.TerFlags4 & 268435456) != 0) {
				return true;
			}
			// The body runs once; every branch ends in break, so each break is an early exit to
			// the shared return.
			for ( ; ; ) {
				if (CanShift && (rtf.flags2 & 64) != 0) {
					CanShift = false;
				}
				// Reader flag 64, or any format with both pflags bits 1 and 2, disables shifting.
				if (CanShift) {
					for (i = 0; i < e.TotalPfmts; ++i) {
						if ((e.PfmtId[i].pflags & 1) != 0 && (e.PfmtId[i].pflags & 2) != 0) {
							CanShift = false;
							break;
						}
					}
				}
				int j;
				// p is still 0 here, so each in-use top-level row only folds AddedIndent back out:
				// indent 500 with AddedIndent 200 becomes 300.
				if (!CanShift) {
					for (i = 0; i < e.TotalTableRows; ++i) {
						j = e.TableRow[i].FirstCell;
						if (e.TableRow[i].InUse && e.cell[j].InUse && e.cell[j].level == 0) {
							e.TableRow[i].indent += p - e.TableRow[i].AddedIndent;
							e.TableRow[i].AddedIndent = 0;
						}
					}
					break;
				}
				// In page mode outside fitted view, nothing is done when no in-use row has
				// AddedIndent below 108, which includes a document with no rows.
				if (e.TerArg.PageMode && !e.TerArg.FittedView) {
					for (i = 0; ; ++i) {
						if (i == e.TotalTableRows) {
							break;
						}
						if (!e.TableRow[i].InUse) {
						}
						else {
							if (e.TableRow[i].AddedIndent < 108) {
								break;
							}
						}
					}
					if (i == e.TotalTableRows) {
						break;
					}
				}
				// Raises each in-use cell's margin toward its vertical border widths: half a width
				// where a neighbour cell exists, the full width at an outer edge. Example:
				// neighbours on both sides, own left border 30 and no other borders gives n = 15.
				for (i = 0; i < e.TotalCells; ++i) {
					if (!e.cell[i].InUse) {
						continue;
					}
					n = 0;
					if (e.cell[i].PrevCell > 0) {
						if ((e.cell[i].border & 4) != 0 && e.cell[i].margin < e.cell[i].BorderWidth[2]) {
							n = e.cell[i].BorderWidth[2] / 2;
						}
						j = e.cell[i].PrevCell;
						if ((e.cell[j].border & 8) != 0 && n < e.cell[j].BorderWidth[3] / 2) {
							n = e.cell[j].BorderWidth[3] / 2;
						}
					}
					else if ((e.cell[i].border & 4) != 0) {
						n = e.cell[i].BorderWidth[2];
					}
					if (e.cell[i].NextCell > 0) {
						if ((e.cell[i].border & 8) != 0 && e.cell[i].margin < e.cell[i].BorderWidth[3]) {
							n = e.cell[i].BorderWidth[3] / 2;
						}
						j = e.cell[i].NextCell;
						if ((e.cell[j].border & 4) != 0 && n < e.cell[j].BorderWidth[2] / 2) {
							n = e.cell[j].BorderWidth[2] / 2;
						}
					}
					else if ((e.cell[i].border & 8) != 0) {
						n = e.cell[i].BorderWidth[3];
					}
					if (e.cell[i].margin < n) {
						e.cell[i].margin = n;
					}
				}
				// p starts at 0 and takes the lowest left edge: left indent plus any negative
				// first-line indent, so left 0 with first -360 gives -360. Formats with pflags bit
				// 1 or 2 are left out here and in the shift.
				for (i = 0; i < e.TotalPfmts; ++i) {
					if ((e.PfmtId[i].pflags & 3) != 0) {
						continue;
					}
					n = e.PfmtId[i].LeftIndentTwips;
					if (e.PfmtId[i].FirstIndentTwips < 0) {
						n += e.PfmtId[i].FirstIndentTwips;
					}
					if (n < p) {
						p = n;
					}
				}
				// A top-level row with AddedIndent counts as starting at -AddedIndent.
				for (i = 0; i < e.TotalTableRows; ++i) {
					if (!e.TableRow[i].InUse) {
						continue;
					}
					if (e.TableRow[i].AddedIndent != 0) {
						j = e.TableRow[i].FirstCell;
						if (e.cell[j].level <= 0) {
							n = -e.TableRow[i].AddedIndent;
							if (n < p) {
								p = n;
							}
						}
					}
				}
				// Frames count unless reader flag 1 is set; frames with flag 4 or 8 are skipped.
				if ((rtf.flags2 & 1) == 0) {
					for (i = 0; i < e.TotalParaFrames; ++i) {
						if ((e.ParaFrame[i].flags & 12) != 0) {
							continue;
						}
						if (e.ParaFrame[i].x < p) {
							p = e.ParaFrame[i].x;
						}
					}
				}
				// Nothing reaches left of zero, so no shift and no AddedIndent folding happen.
				if (p >= 0) {
					break;
				}
				// p becomes the shift, capped by the smallest section margin less a quarter inch:
				// margins of 1.0 and 1.5 inches allow at most 1080 twips; a margin under 0.25 inch
				// allows none.
				p = -p;
				f = e.TerSect[0].LeftMargin;
				for (i = 1; i < e.TotalSects; ++i) {
					if (e.TerSect[i].LeftMargin < f) {
						f = e.TerSect[i].LeftMargin;
					}
				}
				f -= 0.25f;
				if (f < 0) {
					f = 0;
				}
				if (p > (int)(f * 1440)) {
					p = (int)(f * 1440);
				}
				for (i = 0; i < e.TotalPfmts; ++i) {
					if ((e.PfmtId[i].pflags & 3) != 0) {
						continue;
					}
					e.PfmtId[i].LeftIndentTwips += p;
					e.PfmtId[i].LeftIndent = TwipsToScrX(e.PfmtId[i].LeftIndentTwips);
				}
				// Each margin loses exactly what the indents gained, clamped at 0.
				for (i = 0; i < e.TotalSects; ++i) {
					e.TerSect[i].LeftMargin -= TwipsToInches(p);
					if (e.TerSect[i].LeftMargin < 0) {
						e.TerSect[i].LeftMargin = 0;
					}
				}
				// Frames with flag 8 move by half the shift; others without flag 1 move fully and
				// also reset OrgX.
				for (i = 0; i < e.TotalParaFrames; ++i) {
					if ((e.ParaFrame[i].flags & 8) != 0) {
						e.ParaFrame[i].x += p / 2;
					}
					else if ((e.ParaFrame[i].flags & 1) == 0) {
						e.ParaFrame[i].x += p;
					}
					if ((e.ParaFrame[i].flags & 1) == 0) {
						e.ParaFrame[i].OrgX = e.ParaFrame[i].x;
					}
				}
				// Rows take the shift minus their AddedIndent: indent 0, AddedIndent 200, shift
				// 360 gives 160.
				for (i = 0; i < e.TotalTableRows; ++i) {
					j = e.TableRow[i].FirstCell;
					if (e.TableRow[i].InUse && e.cell[j].InUse && e.cell[j].level == 0) {
						e.TableRow[i].indent += p - e.TableRow[i].AddedIndent;
						e.TableRow[i].AddedIndent = 0;
					}
				}
				// When RtfInput is below 2, tab stops of plain text lines (cid and fid 0) move
				// too: the line gets a new paragraph id whose format points at a shifted copy of
				// its tab table.
				if (e.RtfInput < 2) {
					for (var line = 0; line < e.TotalLines; ++line) {
						if (e.text[line].cid == 0 && e.text[line].fid == 0) {
							var pfmt = e.text[line].pfmt;
							var TabId = e.PfmtId[pfmt].TabId;
							if (TabId == 0) {
								continue;
							}
							var tab = e.TerTab[TabId].Copy();
							for (i = 0; i < tab.count; ++i) {
								tab.pos[i] += p;
							}
							TabId = NewTabId(TabId, tab);
							var para = e.PfmtId[e.text[line].pfmt].Copy();
							para.TabId = TabId;
							e.text[line].pfmt = NewParaId2(e.text[line].pfmt, para);
						}
					}
				}
				e.RtfNegIndent = p;
				break;
			}
			return true;
		}
		#endregion
		#region Set table level

		/// <summary>
		/// Moves the reader from nesting level PrevLevel to NewLevel. Going out marks the open and
		/// current rows VIRTUAL and restores the outer level's saved context. Going in steps one
		/// level at a time, opening a fresh row and first cell per level, so 1 to 3 runs for levels
		/// 2 and 3. Returns false only when a row default or cell cannot be created.
		/// </summary>
		internal bool SetRtfTblLevel(ClsRtf rtf, int CurGroup, int NewLevel, int PrevLevel) {
			StrRtfGroup[] group = rtf.group;
			if (NewLevel == PrevLevel) {
				return true;
			}
			int j;
			if (NewLevel < PrevLevel) {
				if (rtf.OpenRowId > 0) {
					e.TableAux[rtf.OpenRowId].flags |= TBLAUX.VIRTUAL;
				}
				if (e.RtfCurRowId > 0) {
					e.TableAux[e.RtfCurRowId].flags |= TBLAUX.VIRTUAL;
				}
				SaveRtfLevelInfo(rtf, PrevLevel);
				GetRtfLevelInfo(rtf, NewLevel);
				group[CurGroup].level = rtf.CurTblLevel = NewLevel;
				return true;
			}
			// PrevLevel is raised to the initial level, plus one for an embedded table, before its
			// saved context is restored.
			SaveRtfLevelInfo(rtf, rtf.CurTblLevel);
			var MinLevel = e.RtfInitLevel;
			if (rtf.EmbedTable) {
				++MinLevel;
			}
			if (PrevLevel < MinLevel) {
				PrevLevel = MinLevel;
			}
			GetRtfLevelInfo(rtf, PrevLevel);
			for (var l = PrevLevel + 1; l <= NewLevel; ++l) {
				// Resume a row left open in this group when no row is current.
				if (group[CurGroup].InTable && e.RtfCurRowId <= 0 && rtf.OpenRowId > 0) {
					e.RtfCurRowId = rtf.OpenRowId;
					e.RtfCurCellId = rtf.OpenCellId;
					e.RtfLastCellX = rtf.OpenLastCellX;
				}
				// With no current row, or one whose aux flags lack bits 1 and 32, a row and cell
				// are made at level l-1 to hold the nested table.
				if (e.RtfCurRowId <= 0 || (e.TableAux[e.RtfCurRowId].flags & 33) == 0) {
					rtf.CurTblLevel = l - 1;
					SetRtfRowDefault(rtf, group, CurGroup);
					CreateRtfCell(rtf, group, CurGroup);
				}
				// A parent cell carrying CLAUX_RTF_CELL sends the nested table into the next cell,
				// created when missing.
				if (e.RtfCurCellId > 0 && (e.CellAux[e.RtfCurCellId].flags & CLAUX_RTF_CELL) != 0) {
					if (e.cell[e.RtfCurCellId].NextCell <= 0 && !CreateRtfCell(rtf, rtf.group, rtf.GroupLevel)) {
						return false;
					}
					e.RtfCurCellId = e.cell[e.RtfCurCellId].NextCell;
				}
				// The parent context is saved under l-1 before the chained assignments zero every
				// row, cell and last-X tracker for the new level.
				SaveRtfLevelInfo(rtf, l - 1);
				group[CurGroup].level = rtf.CurTblLevel = l;
				e.RtfLastCellX = j = 0;
				rtf.OpenLastCellX = j = j;
				rtf.OpenCellId = j = j;
				rtf.OpenRowId = j;
				e.RtfCurCellId = j;
				e.RtfCurRowId = j;
				rtf.InitTblCol = -1;
				rtf.PastingColumn = false;
				if (!SetRtfRowDefault(rtf, group, CurGroup)) {
					return false;
				}
				// Group flag gflags2 64 suppresses the first cell.
				if ((group[CurGroup].gflags2 & 64) == 0 && !CreateRtfCell(rtf, group, CurGroup)) {
					return false;
				}
				rtf.group[CurGroup].InTable = true;
			}
			return true;
		}

		/// <summary>
		/// Stores the eight row and cell trackers under rtf.TblLevel[level]; level must be a valid
		/// index. Always returns true.
		/// </summary>
		internal bool SaveRtfLevelInfo(ClsRtf rtf, int level) {
			rtf.TblLevel[level].CurRowId = e.RtfCurRowId;
			rtf.TblLevel[level].CurCellId = e.RtfCurCellId;
			rtf.TblLevel[level].LastCellX = e.RtfLastCellX;
			rtf.TblLevel[level].OpenRowId = rtf.OpenRowId;
			rtf.TblLevel[level].OpenCellId = rtf.OpenCellId;
			rtf.TblLevel[level].OpenLastCellX = rtf.OpenLastCellX;
			rtf.TblLevel[level].InitTblCol = rtf.InitTblCol;
			rtf.TblLevel[level].PastingColumn = rtf.PastingColumn;
			return true;
		}

		/// <summary>
		/// Exact reverse of SaveRtfLevelInfo, also making level the current table level.
		/// </summary>
		internal bool GetRtfLevelInfo(ClsRtf rtf, int level) {
			e.RtfCurRowId = rtf.TblLevel[level].CurRowId;
			e.RtfCurCellId = rtf.TblLevel[level].CurCellId;
			e.RtfLastCellX = rtf.TblLevel[level].LastCellX;
			rtf.OpenRowId = rtf.TblLevel[level].OpenRowId;
			rtf.OpenCellId = rtf.TblLevel[level].OpenCellId;
			rtf.OpenLastCellX = rtf.TblLevel[level].OpenLastCellX;
			rtf.InitTblCol = rtf.TblLevel[level].InitTblCol;
			rtf.PastingColumn = rtf.TblLevel[level].PastingColumn;
			rtf.CurTblLevel = level;
			return true;
		}
		#endregion
		#region Bullets and Numbers

		/// <summary>
		/// Reads a numbering group until the group open on entry closes. Bullet and number settings
		/// go to the parent slot group[i-1]; font, size, bold and italic go to whichever group is
		/// current when the word arrives. Returns 0 at the close, or 1 as soon as GetRtfWord fails,
		/// skipping the write-back.
		/// </summary>
		internal int ReadRtfBullet(ClsRtf rtf) {
			var i = 0;
			int j, k, l;
			StrRtfGroup group;
			StrRtfGroup[] _group;
			var InBefText = false;
			var InAftText = false;
			i = rtf.GroupLevel;
			group = rtf.group[i - 1];
			_group = rtf.group;
			group.blt = default(StrBlt).init();
			// NumberType stays 5 unless pndec (0), pnucltr (1), pnlcltr (2), pnucrm (3) or pnlcrm
			// (4) arrives before the group becomes a bullet.
			group.blt.NumberType = 5;
			for ( ; ; ) {
				if (!GetRtfWord(rtf)) {
					return 1;
				}
				if (rtf.GroupBegin) {
					continue;
				}
				// Only a close dropping GroupLevel below the entry level ends the read.
				if (rtf.GroupEnd) {
					if (rtf.GroupLevel < i) {
						break;
					}
					continue;
				}
				if (rtf.IsControlWord) {
					// Any control word ends text collection, so pntxtb and pntxta cover only the
					// plain text right after them.
					group.flags |= 8;
					InBefText = InAftText = false;
					// pnlvl 11 also marks a bullet and is tested first, so 11 is never stored as a
					// level.
					if (strcmpi(rtf.CurWord, "pnlvlblt") == 0 || (strcmpi(rtf.CurWord, "pnlvl") == 0 && rtf.IntParam == 11)) {
						group.blt.IsBullet = true;
					}
					else if (strcmpi(rtf.CurWord, "pnlvl") == 0) {
						group.blt.level = rtf.IntParam;
					}
					else if (strcmpi(rtf.CurWord, "pnlvlcont") == 0) {
						group.blt.flags |= 1;
					}
					else if (strcmpi(rtf.CurWord, "pnstart") == 0) {
						group.blt.start = rtf.IntParam;
					}
					else if (strcmpi(rtf.CurWord, "pnindent") == 0) {
					}
					else if (strcmpi(rtf.CurWord, "pnf") == 0) {
						// 0..499 index the font table directly; other values search in-use slots
						// from 500 by FontId, and a miss leaves k at MaxRtfFonts so the word is
						// ignored.
						var group2 = GetRtfGroup(rtf);
						j = rtf.IntParam;
						if (j >= 0 && j < 500) {
							k = j;
						}
						else {
							for (k = 500; k < group2.MaxRtfFonts; ++k) {
								if (group2.font[k].InUse && group2.font[k].FontId == j) {
									break;
								}
							}
						}
						if (k >= 0 && k < group2.MaxRtfFonts) {
							// Bullet font is matched case-insensitively: Symbol 1, Wingdings 2,
							// else 0; it is set only if the bullet marker came first.
							if (group.blt.IsBullet) {
								if (strcmpi(group2.font[k].name, "symbol") == 0) {
									group.blt.font = 1;
								}
								else if (strcmpi(group2.font[k].name, "wingdings") == 0) {
									group.blt.font = 2;
								}
								else {
									group.blt.font = 0;
								}
							}
							l = rtf.GroupLevel;
							_group[l].TypeFace = group2.font[k].name;
							_group[l].FontFamily = group2.font[k].family;
							_group[l].CharSet = group2.font[k].CharSet;
						}
					}
					else if (strcmpi(rtf.CurWord, "pnfs") == 0) {
						l = rtf.GroupLevel;
						_group[l].PointSize2 = rtf.IntParam;
					}
					else if (strcmpi(rtf.CurWord, "pnb") == 0) {
						l = rtf.GroupLevel;
						if (rtf.IntParam != 0) {
							_group[l].style |= 2;
						}
						else {
							_group[l].style &= ~2;
						}
					}
					else if (strcmpi(rtf.CurWord, "pni") == 0) {
						l = rtf.GroupLevel;
						if (rtf.IntParam != 0) {
							_group[l].style |= 4;
						}
						else {
							_group[l].style &= ~4;
						}
					}
					else if (strcmpi(rtf.CurWord, "pndec") == 0 && !group.blt.IsBullet) {
						group.blt.NumberType = 0;
					}
					else if (strcmpi(rtf.CurWord, "pnucltr") == 0 && !group.blt.IsBullet) {
						group.blt.NumberType = 1;
					}
					else if (strcmpi(rtf.CurWord, "pnlcltr") == 0 && !group.blt.IsBullet) {
						group.blt.NumberType = 2;
					}
					else if (strcmpi(rtf.CurWord, "pnucrm") == 0 && !group.blt.IsBullet) {
						group.blt.NumberType = 3;
					}
					else if (strcmpi(rtf.CurWord, "pnlcrm") == 0 && !group.blt.IsBullet) {
						group.blt.NumberType = 4;
					}
					else if (strcmpi(rtf.CurWord, "pntxtb") == 0) {
						InBefText = true;
					}
					else if (strcmpi(rtf.CurWord, "pntxta") == 0) {
						InAftText = true;
					}
				}
				else {
					// A bullet keeps the first character of before-text; a number keeps up to 13
					// characters, and after-text's first character as its suffix.
					if (InBefText) {
						if (group.blt.IsBullet) {
							group.blt.BulletChar = rtf.CurWord[0];
						}
						else {
							group.blt.BefText = rtf.CurWord;
							if (group.blt.BefText.Length > 13) {
								group.blt.BefText = group.blt.BefText.Substring(0, 13);
							}
						}
					}
					else {
						if (InAftText) {
							if (!group.blt.IsBullet) {
								group.blt.AftChar = rtf.CurWord[0];
							}
						}
					}
				}
			}
			rtf.group[i - 1] = group;
			return 0;
		}
		#endregion
		#region HdrFtr
		internal bool RtfHdrFtrExists(int sect) {
			var i = e.TerSect1[sect].hdr.FirstLine;
			var j = e.TerSect1[sect].hdr.LastLine;
			if (i >= 0 && i < e.TotalLines && j >= 0 && j < e.TotalLines && i >= e.TerSect[sect].FirstLine) {
				if (j > i + 2) {
					return true;
				}
				if (j == i + 2 && e.text[i + 1].len > 1) {
					return true;
				}
			}
			i = e.TerSect1[sect].ftr.FirstLine;
			j = e.TerSect1[sect].ftr.LastLine;
			if (i >= 0 && i < e.TotalLines && j >= 0 && j < e.TotalLines && i >= e.TerSect[sect].FirstLine) {
				if (j > i + 2) {
					return true;
				}
				if (j == i + 2 && e.text[i + 1].len > 1) {
					return true;
				}
			}
			i = e.TerSect1[sect].fhdr.FirstLine;
			j = e.TerSect1[sect].fhdr.LastLine;
			if (i >= 0 && i < e.TotalLines && j >= 0 && j < e.TotalLines && i >= e.TerSect[sect].FirstLine) {
				if (j > i + 2) {
					return true;
				}
				if (j == i + 2 && e.text[i + 1].len > 1) {
					return true;
				}
			}
			i = e.TerSect1[sect].fftr.FirstLine;
			j = e.TerSect1[sect].fftr.LastLine;
			if (i >= 0 && i < e.TotalLines && j >= 0 && j < e.TotalLines && i >= e.TerSect[sect].FirstLine) {
				if (j > i + 2) {
					return true;
				}
				if (j == i + 2 && e.text[i + 1].len > 1) {
					return true;
				}
			}
			i = e.TerSect1[sect].rhdr.FirstLine;
			j = e.TerSect1[sect].rhdr.LastLine;
			if (i >= 0 && i < e.TotalLines && j >= 0 && j < e.TotalLines && i >= e.TerSect[sect].FirstLine) {
				if (j > i + 2) {
					return true;
				}
				if (j == i + 2 && e.text[i + 1].len > 1) {
					return true;
				}
			}
			i = e.TerSect1[sect].rftr.FirstLine;
			j = e.TerSect1[sect].rftr.LastLine;
			if (i >= 0 && i < e.TotalLines && j >= 0 && j < e.TotalLines && i >= e.TerSect[sect].FirstLine) {
				if (j > i + 2) {
					return true;
				}
				if (j == i + 2 && e.text[i + 1].len > 1) {
					return true;
				}
			}
			i = e.TerSect1[sect].lhdr.FirstLine;
			j = e.TerSect1[sect].lhdr.LastLine;
			if (i >= 0 && i < e.TotalLines && j >= 0 && j < e.TotalLines && i >= e.TerSect[sect].FirstLine) {
				if (j > i + 2) {
					return true;
				}
				if (j == i + 2 && e.text[i + 1].len > 1) {
					return true;
				}
			}
			i = e.TerSect1[sect].lftr.FirstLine;
			j = e.TerSect1[sect].lftr.LastLine;
			if (i >= 0 && i < e.TotalLines && j >= 0 && j < e.TotalLines && i >= e.TerSect[sect].FirstLine) {
				if (j > i + 2) {
					return true;
				}
				if (j == i + 2 && e.text[i + 1].len > 1) {
					return true;
				}
			}
			return false;
		}
		#endregion
		#region Init attr from RTF style

		/// <summary>
		/// Maps RTF style number id through RtfSID to an editor style and records it as paragraph
		/// style (type 2) or character style (other types); with initialize set it also copies the
		/// style's attributes. Footnote groups, ids outside RtfSID, negative mappings and ids at or
		/// past TotalSID leave the group unchanged. Every path returns true.
		/// </summary>
		internal bool InitGroupFromStyle(ClsRtf rtf, int id, int type, bool initialize) {
			int i;
			var group = GetRtfGroup(rtf);
			var pGroup = rtf.group[rtf.GroupLevel];
			if ((pGroup.style & FNOTEALL) != 0) {
				return true;
			}
			if (id >= group.RtfSID.Length) {
				return true;
			}
			id = group.RtfSID[id];
			if (id < 0) {
				return true;
			}
			if (id >= e.TotalSID) {
				return true;
			}
			if (type == 2) {
				pGroup.ParaStyId = id;
			}
			else {
				pGroup.CharStyId = id;
			}
			if (!initialize) {
				rtf.group[rtf.GroupLevel] = pGroup;
				return true;
			}
			// An empty typeface or non-positive size keeps the group's own value; size 240 gives
			// PointSize2 24.
			if (e.StyleId[id].TypeFace.Length > 0) {
				pGroup.TypeFace = e.StyleId[id].TypeFace;
			}
			if (e.StyleId[id].TwipsSize > 0) {
				pGroup.PointSize2 = e.StyleId[id].TwipsSize / 10;
			}
			// Style bits are replaced, but the group's FNOTEALL bits are kept.
			pGroup.style = e.StyleId[id].style | (pGroup.style & FNOTEALL);
			pGroup.TextColor = e.StyleId[id].TextColor;
			pGroup.TextBkColor = e.StyleId[id].TextBkColor;
			pGroup.UlineColor = e.StyleId[id].UlineColor;
			pGroup.expand = e.StyleId[id].expand;
			pGroup.CharScaleX = e.StyleId[id].CharScaleX;
			pGroup.offset = e.StyleId[id].offset;
			if (type == 2) {
				pGroup.LeftIndent = e.StyleId[id].LeftIndentTwips;
				pGroup.RightIndent = e.StyleId[id].RightIndentTwips;
				pGroup.FirstIndent = e.StyleId[id].FirstIndentTwips;
				// Paragraph flags and pflags are OR'ed in, so bits already on the group survive;
				// other paragraph values are overwritten.
				pGroup.flags |= e.StyleId[id].ParaFlags;
				pGroup.pflags |= e.StyleId[id].pflags;
				pGroup.ParShading = e.StyleId[id].shading;
				pGroup.SpaceBefore = e.StyleId[id].SpaceBefore;
				pGroup.SpaceAfter = e.StyleId[id].SpaceAfter;
				pGroup.SpaceBetween = e.StyleId[id].SpaceBetween;
				pGroup.LineSpacing = e.StyleId[id].LineSpacing;
				pGroup.ParaBkColor = e.StyleId[id].ParaBkColor;
				pGroup.ParaBorderColor = e.StyleId[id].ParaBorderColor;
				pGroup.OutlineLevel = e.StyleId[id].OutlineLevel;
				i = e.StyleId[id].TabId;
				pGroup.tab = e.TerTab[i].Copy();
			}
			rtf.group[rtf.GroupLevel] = pGroup;
			return true;
		}
		#endregion
		#region Init picture

		/// <summary>
		/// Adds pict as a frame of the animation starting at rtf.FirstAnimPict. If that slot is
		/// unused or lacks picture bit 128, nothing is built and true is returned; otherwise false
		/// on a failed build, else LinkAnimFrame's result.
		/// </summary>
		internal bool BuildRtfAnimSeq(ref StrRtfGroup group, StrRtfPict pic, int pict) {
			var rtf = group.rtf;
			var i = rtf.FirstAnimPict;
			if ((!e.TerFont[i].InUse) || ((e.TerFont[i].style & 128) == 0)) {
				return true;
			}
			if (!BuildRtfPicture(ref group, pic, pict)) {
				return false;
			}
			return LinkAnimFrame(i, pict, group.AnimDelay);
		}

		/// <summary>
		/// Puts picture pict in a paragraph frame from group.shape. Shape type 202 reuses
		/// rtf.TextBoxParaFID; other types take a new slot with text distance 180 and margin 0,
		/// returning false when none is free. The frame is the picture size plus twice the margin,
		/// and is recorded in rtf.PictFID.
		/// </summary>
		internal bool BuildRtfPictFrame(ref StrRtfGroup group, int pict) {
			int i, j;
			var rtf = group.rtf;
			if (group.shape.type == 202) {
				i = rtf.TextBoxParaFID;
			}
			else {
				if ((i = GetParaFrameSlot()) < 0) {
					return false;
				}
				e.ParaFrame[i] = default(StrParaFrame);
				e.ParaFrame[i].InUse = true;
				e.ParaFrame[i].DistFromText = 180;
				e.ParaFrame[i].margin = 0;
			}
			e.TerFont[pict].ParaFID = i;
			// Align 1024 gives frame type 1, align 2 gives 2, else 3; FrmFlags bits 1, 32 or 64
			// force 3.
			if (group.shape.align == 1024) {
				e.TerFont[pict].FrameType = 1;
			}
			else if (group.shape.align == 2) {
				e.TerFont[pict].FrameType = 2;
			}
			else {
				e.TerFont[pict].FrameType = 3;
			}
			if ((group.shape.FrmFlags & 97) != 0) {
				e.TerFont[pict].FrameType = 3;
			}
			i = e.TerFont[pict].ParaFID;
			e.ParaFrame[i].pict = pict;
			// Type 11 takes its size from the shape, drops the margin and later becomes
			// e.RtfParaFID.
			if (e.TerFont[pict].PictType == 11) {
				e.TerFont[pict].PictWidth = group.shape.width;
				e.TerFont[pict].PictHeight = group.shape.height;
				e.ParaFrame[i].margin = 0;
				e.ParaFrame[i].ShapeType = group.shape.type;
			}
			if (e.TerFont[pict].FrameType != 0) {
				e.ParaFrame[i].ShapeType = group.shape.type;
			}
			e.ParaFrame[i].width = e.TerFont[pict].PictWidth + e.ParaFrame[i].margin * 2;
			e.ParaFrame[i].height = e.TerFont[pict].PictHeight + e.ParaFrame[i].margin * 2;
			e.ParaFrame[i].MinHeight = e.ParaFrame[i].height;
			j = group.shape.FrmFlags;
			// Wrap type 1 adds flag 8192; wrap types 3 and 5 add 16512.
			if (group.shape.WrapType == 1) {
				j |= 8192;
			}
			else if (group.shape.WrapType == 3 || group.shape.WrapType == 5) {
				j |= 16512;
			}
			// Current, original and group positions all start at the shape's; with frame flag 1, x
			// then loses the section margin in twips, e.g. 1800 for 1.25 inches.
			e.ParaFrame[i].ParaY = group.shape.y;
			e.ParaFrame[i].OrgY = group.shape.y;
			e.ParaFrame[i].GroupY = group.shape.y;
			e.ParaFrame[i].x = group.shape.x;
			e.ParaFrame[i].OrgX = group.shape.x;
			e.ParaFrame[i].GroupX = group.shape.x;
			if ((j & 1) != 0) {
				e.ParaFrame[i].x -= (int)InchesToTwips(rtf.sect.LeftMargin);
			}
			e.ParaFrame[i].ZOrder = group.shape.ZOrder;
			e.ParaFrame[i].BackColor = group.shape.BackColor;
			e.ParaFrame[i].flags = j;
			e.ParaFrame[i].flags2 = group.shape.FrmFlags2;
			SetPictSize(pict, TwipsToScrY(e.TerFont[pict].PictHeight), TwipsToScrX(e.TerFont[pict].PictWidth), true);
			XlateSizeForPrt(pict);
			rtf.flags |= 4096;
			if (e.TerFont[pict].PictType == 11) {
				e.RtfParaFID = i;
			}
			rtf.flags2 |= 8;
			rtf.PictFID = i;
			return true;
		}

		/// <summary>
		/// Fills slot pict from the parsed picture and group, tagging it with style bit 128. Size
		/// is scaled by ScaleX and ScaleY percent (0 leaves it) and reduced by the scaled crops.
		/// Types 2 and 6 are realized as controls, except type 6 with FormId 2, whose slot is left
		/// in rtf.pict; other pictures get bitmap, screen and printer sizes. Every path returns
		/// true.
		/// </summary>
		internal bool BuildRtfPicture(ref StrRtfGroup group, StrRtfPict pic, int pict) {
			int type;
			var rtf = group.rtf;
			e.TerFont[pict].InUse = true;
			e.TerFont[pict].PictType = pic.type;
			e.TerFont[pict].MetaType = pic.MetaType;
			e.TerFont[pict].ImageType = pic.ImageType;
			e.TerFont[pict].ObjectType = 0;
			e.TerFont[pict].style = 128 | group.style;
			e.TerFont[pict].AuxId = group.AuxId;
			e.TerFont[pict].PictAlign = pic.align;
			e.TerFont[pict].PictData = pic.data;
			e.TerFont[pict].offset = group.offset;
			// Stored crops and original size are the values before the scaling below.
			e.TerFont[pict].CropLeft = pic.CropLeft;
			e.TerFont[pict].CropRight = pic.CropRight;
			e.TerFont[pict].CropTop = pic.CropTop;
			e.TerFont[pict].CropBot = pic.CropBot;
			e.TerFont[pict].OrigPictWidth = pic.width;
			e.TerFont[pict].OrigPictHeight = pic.height;
			e.TerFont[pict].image = pic.image;
			e.TerFont[pict].hMeta = pic.hMeta;
			e.TerFont[pict].pMem = pic.pMem;
			e.TerFont[pict].rtlch = group.rtlch;
			// Alignment 0 with group style bit 32 becomes 1.
			if (e.TerFont[pict].PictAlign == 0 && (group.style & 32) != 0) {
				e.TerFont[pict].PictAlign = 1;
			}
			if (group.FieldId != 0) {
				e.TerFont[pict].FieldId = group.FieldId;
				if (rtf.FieldCode != null) {
					e.TerFont[pict].FieldCode = rtf.FieldCode;
				}
			}
			type = e.TerFont[pict].PictType;
			// Height 2000, ScaleY 50, CropTop 200, CropBot 100 gives 1000 with crops 100 and 50,
			// then 850.
			if (pic.ScaleY != 0) {
				pic.height = MulDiv(pic.height, pic.ScaleY, 100);
				pic.CropTop = MulDiv(pic.CropTop, pic.ScaleY, 100);
				pic.CropBot = MulDiv(pic.CropBot, pic.ScaleY, 100);
			}
			if (pic.ScaleX != 0) {
				pic.width = MulDiv(pic.width, pic.ScaleX, 100);
				pic.CropLeft = MulDiv(pic.CropLeft, pic.ScaleX, 100);
				pic.CropRight = MulDiv(pic.CropRight, pic.ScaleX, 100);
			}
			if (pic.CropTop != 0) {
				pic.height = pic.height - pic.CropTop;
			}
			if (pic.CropBot != 0) {
				pic.height = pic.height - pic.CropBot;
			}
			if (pic.CropLeft != 0) {
				pic.width = pic.width - pic.CropLeft;
			}
			if (pic.CropRight != 0) {
				pic.width = pic.width - pic.CropRight;
			}
			e.TerFont[pict].PictHeight = pic.height;
			e.TerFont[pict].PictWidth = pic.width;
			if (type == 2) {
				e.TerFont[pict].form = pic.form;
				RealizeControl(pict, null);
				XlateSizeForPrt(pict);
				return true;
			}
			if (type == 6) {
				e.TerFont[pict].form = pic.form;
				// FormId replaces any FieldId taken from the group.
				e.TerFont[pict].FieldId = pic.FormId;
				if (e.TerFont[pict].FieldId == 2) {
					rtf.pict = pict;
				}
				else {
					RealizeControl(pict, null);
					XlateSizeForPrt(pict);
				}
				return true;
			}
			e.TerFont[pict].bmWidth = pic.OrigWidth;
			e.TerFont[pict].bmHeight = pic.OrigHeight;
			SetPictSize(pict, TwipsToScrY(e.TerFont[pict].PictHeight), TwipsToScrX(e.TerFont[pict].PictWidth), true);
			XlateSizeForPrt(pict);
			return true;
		}
		#endregion
	}
}
