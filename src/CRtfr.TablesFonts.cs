/*
 * Builds table rows and cells while an RTF stream is read, and flushes buffered text, resolves the
 * default font and parses the font table for the same reader. BeginRtfTable sets the group's table
 * level and calls SetRtfRowDefault, which either reuses the current row or links a fresh row slot.
 * CreateRtfCell then fills a new or reused cell for each cell definition, taking the pending cell
 * properties from the current group and resetting them afterwards. The row and cell arrays on e,
 * with e.RtfCurRowId, e.RtfCurCellId and e.RtfLastCellX, form the shared cursor these methods move
 * along. ReadRtfFontTable fills the group's font array, growing it as needed, and ends by
 * resolving the default font that SendRtfText also relies on.
 */
using System;
using System.Drawing;
namespace CalvoTia.TE
{
	internal partial class CRtfr : COp
	{
		/// <summary>
		/// Prepares the current table row for a new run of cell definitions and resets the
		/// per-group cell properties so each following cell starts from defaults. Returns false
		/// only when no slot for a new row can be had.
		/// </summary>
		internal bool SetRtfRowDefault(tc.ClsRtf rtf, tc.StrRtfGroup[] group, int CurGroup)
		{
			// While a table is being skipped or truncated there is nothing to prepare, and
			// returning true lets the reader carry on.
			if (tc.True(rtf.flags & (tc.RTF.SKIPPINGTBL | tc.RTF.TRUNCTABLE))) return true;
			int j, l, n, p, s, cell;
			bool PastingColumn;
			int InitLevel, CurLevel;
			// If a non-column paste began inside a cell at the same nesting level as the current
			// cell, the row and cell cursor is cleared, so the code below takes a fresh row slot
			// instead of continuing the current row.
			if (rtf.InitialCell > 0 && rtf.PastingColumn == false)
			{
				InitLevel = e.cell[rtf.InitialCell].level;
				// A cursor of 0 means there is no current cell, which counts as level 0.
				CurLevel = (e.RtfCurCellId > 0 ? (short)e.cell[e.RtfCurCellId].level : 0);
				if (InitLevel == CurLevel)
				{
					e.RtfCurRowId = e.RtfCurCellId = 0;
					group[CurGroup].InTable = false;
				}
			}
			// A row left open is deleted and its id cleared, so CreateRtfCell cannot resume it
			// later.
			if (rtf.OpenRowId > 0) DeleteRtfRow(rtf, rtf.OpenRowId);
			rtf.OpenRowId = 0;
			// An already finalized row is not rebuilt. The last-cell cursor is set to the cell
			// before the first valid cell, so CreateRtfCell, seeing REFRESHCONTPTR, reuses the
			// existing cells in order. For example, with cells 5 (invalid) then 8, the cursor
			// becomes 5 and cell 8 is reused next.
			if (tc.True(e.TableAux[e.RtfCurRowId].flags & tc.TBLAUX.FINALIZED))
			{
				cell = e.TableRow[e.RtfCurRowId].FirstCell;
				while (cell > 0 && tc.True(e.cell[cell].flags & tc.CFLAG.INVALID)) cell = e.cell[cell].NextCell;
				if (cell <= 0 || e.cell[cell].PrevCell <= 0) e.RtfLastCellX = 0;
				else e.RtfLastCellX = e.cell[cell].PrevCell;
				// Group cell properties go back to their defaults, as at the end of this method; a
				// padding of -1 means no value was given.
				for (s = 0; s < 19; s++) group[CurGroup].BorderWidth[s] = 0;
				for (s = 0; s < 19; s++) group[CurGroup].BorderColor[s] = tc.CLR_AUTO;
				group[CurGroup].CellShading = 0;
				group[CurGroup].CellPatBC = tc.CLR_WHITE;
				group[CurGroup].CellPatFC = Color.Black;
				group[CurGroup].CellColSpan = 1;
				group[CurGroup].TextAngle = 0;
				group[CurGroup].CellBorderType = tc.BRD_OPTION_DEFAULT;
				group[CurGroup].ClLeftPad = group[CurGroup].ClRightPad = group[CurGroup].ClTopPad = group[CurGroup].ClBotPad = -1;
				e.TableAux[e.RtfCurRowId].flags |= tc.TBLAUX.REFRESHCONTPTR;
				return true;
			}
			l = e.RtfCurRowId;
			if (l > 0)
			{
				// A virtual row keeps its cells and is only marked for reuse; any other row has
				// each valid cell removed.
				if (tc.True(e.TableAux[l].flags & tc.TBLAUX.VIRTUAL))
				{
					e.TableAux[l].flags |= tc.TBLAUX.REFRESHCONTPTR;
				}
				else
				{
					cell = e.TableRow[l].FirstCell;
					while (cell > 0)
					{
						if (tc.False(e.cell[cell].flags & tc.CFLAG.INVALID))
							RemoveCell(cell);
						cell = e.cell[cell].NextCell;
					}
				}
				// Once no cells remain, the row record is rebuilt from scratch, but its previous
				// and next links are restored so the chain of rows stays intact.
				if (e.TableRow[l].FirstCell <= 0)
				{
					n = (int)e.TableRow[l].PrevRow;
					p = (int)e.TableRow[l].NextRow;
					e.TableRow[l] = new tc.StrTableRow();
					e.TableRow[l].init();
					e.TableAux[l] = new tc.StrTableAux();
					e.TableRow[l].InUse = true;
					e.TableRow[l].PrevRow = (short)n;
					e.TableRow[l].NextRow = (short)p;
					e.TableRow[l].flags = tc.ResetUintFlag(ref e.TableRow[l].flags, tc.RFLAGS.RESTOREWIDTHS);
					e.TableRow[l].CellMargin = 0;
					e.TableRow[l].LeftPad = e.TableRow[l].RightPad = e.TableRow[l].TopPad = e.TableRow[l].BotPad = -1;
				}
				e.TableRow[l].MinHeight = 0;
			}
			else if ((l = GetTableRowSlot()) > 0)
			{
				// The new slot becomes the current row; -1 marks no previous row, no next row and
				// no cells yet.
				e.TableRow[l].InUse = true;
				n = e.RtfCurRowId;
				e.RtfCurRowId = l;
				if (n > 0)
				{
					e.TableRow[n].NextRow = (short)l;
					e.TableRow[l].PrevRow = (short)n;
				}
				else e.TableRow[l].PrevRow = (short)-1;
				e.TableRow[l].FirstCell = (short)-1;
				e.TableRow[l].NextRow = (short)-1;
				e.TableRow[l].CellMargin = 0;
				e.TableRow[l].LeftPad = e.TableRow[l].RightPad = e.TableRow[l].TopPad = e.TableRow[l].BotPad = -1;
				// A RowBand of -2 is set on both the row and the group.
				e.TableAux[l].RowBand = -2;
				group[CurGroup].RowBand = -2;
				// A pending row-keep request moves onto this row and is cleared, so only this row
				// receives it.
				if (tc.True(rtf.flags1 & tc.RTF1.PRESROWKEEP))
				{
					e.TableRow[l].flags |= tc.RFLAGS.ROWKEEP;
					tc.ResetUintFlag(ref rtf.flags1, tc.RTF1.PRESROWKEEP);
				}
			}
			else return false;	// no row slot: out of memory
			if (tc.True(e.TerFlags7 & tc.TFLAG7.DEFAULTRTL))
				e.TableRow[l].flow = (byte)tc.TEFLOW.RTL;
			// Column pasting applies only when a start column is given and the row carries
			// RESTOREWIDTHS.
			PastingColumn = (rtf.PastingColumn && rtf.InitTblCol >= 0 && tc.True(e.TableRow[l].flags & tc.RFLAGS.RESTOREWIDTHS));
			// A virtual row keeps its current cell id.
			if (tc.False(e.TableAux[l].flags & tc.TBLAUX.VIRTUAL)) e.RtfCurCellId = 0;
			e.RtfLastCellX = 0;
			// Walks from the first cell, subtracting column spans, to the cell where the pasted
			// column starts. With InitTblCol 3 and spans of 1, j goes 3 to 2 to 1, and the cursor
			// stops on the third cell.
			if (PastingColumn)
			{
				//If a row with RESTOREWIDTHS flag, then we know table must have been pasting as column
				j = rtf.InitTblCol;
				if (j > 0)
				{
					e.RtfLastCellX = (int)e.TableRow[l].FirstCell;
					while (j > 1 && e.cell[e.RtfLastCellX].NextCell > 0)
					{
						j -= e.cell[e.RtfLastCellX].ColSpan;
						e.RtfLastCellX = (int)e.cell[e.RtfLastCellX].NextCell;
					}
				}
			}
			// Every new cell definition starts from these group defaults.
			for (s = 0; s < 19; s++) group[CurGroup].BorderWidth[s] = 0;
			for (s = 0; s < 19; s++) group[CurGroup].BorderColor[s] = tc.CLR_AUTO;
			group[CurGroup].CellShading = 0;
			group[CurGroup].CellPatBC = tc.CLR_WHITE;
			group[CurGroup].CellPatFC = Color.Black;
			group[CurGroup].CellColSpan = 1;
			group[CurGroup].TextAngle = 0;
			group[CurGroup].CellBorderType = tc.BRD_OPTION_DEFAULT;
			group[CurGroup].ClLeftPad = group[CurGroup].ClRightPad = group[CurGroup].ClTopPad = group[CurGroup].ClBotPad = -1;
			// FINALIZED sends the next call for this same row down the early branch above.
			e.TableAux[e.RtfCurRowId].flags |= tc.TBLAUX.FINALIZED;
			// BeginRtfTable reads TableRead to tell whether a column paste began with a table.
			rtf.TableRead = true;
			return true;
		}
		/// <summary>
		/// Starts a table row at the current group. On false, ResultCode holds TABLE_ERR or
		/// OUTOFMEM; it stays 0 when a column paste is refused.
		/// </summary>
		internal bool BeginRtfTable(tc.ClsRtf rtf, tc.StrRtfGroup[] group, int CurGroup, out int ResultCode)
		{
			ResultCode = 0;
			// A table opened inside a frame group is recorded on the reader.
			if (tc.True(group[CurGroup].FrmFlags & (uint)tc.GFRM2.INTABLE)) rtf.TableInFrame = true;
			// For these inputs, when outside a cell and before body text, a paragraph character is
			// sent first if the previous line holds non-cell text that is not a segment. This puts
			// the table on its own line.
			if (e.RtfInput >= tc.RTF_INPUT.WORDPADWRITE2 && e.RtfInput != tc.RTF_INPUT.WORD0 && tc.False(rtf.flags1 & tc.RTF1.BODYTEXT)
				&& e.RtfCurCellId == 0 && e.CurLine > 0 && e.text[e.CurLine - 1].len > 0 && e.text[e.CurLine - 1].cid == 0 &&
				tc.False(e.text[e.CurLine - 1].flags & (tc.TFLAG.FIRSTSEG | tc.TFLAG.CONTSEG)))
			{
				rtf.OutBuf += new string(e.ParaChar, 1);
				rtf.OutBufLen++;
				if (!SendRtfText(rtf)) { ResultCode = rtf.RtfResult.TABLE_ERR; return false; }
			}
			// SuspendReading stops further reading; ResultCode stays 0, so the caller sees only
			// false.
			if (rtf.PastingColumn && rtf.SomeTextRead && tc.False(rtf.TableRead))
			{
				//pasting column needs be rtf stream text not starting with table, we truncate here 
				//and inform application
				rtf.SuspendReading = true;
				MessageBeep(0);
				return false;
			}
			// The level is the initial level plus 1 for an embedded table, or the initial level
			// itself otherwise; for example, RtfInitLevel 0 without EmbedTable gives 0.
			// SetRtfTblLevel runs only when the level changes.
			if (tc.False(group[CurGroup].gflags & tc.RTFGRP.PLAINTEXT) && tc.False(rtf.flags1 & tc.RTF1.PASTEDTABLE))
			{
				group[CurGroup].level = e.RtfInitLevel + 1;
				if (rtf.EmbedTable == false)
					group[CurGroup].level--;
				if (rtf.CurTblLevel != group[CurGroup].level)
					SetRtfTblLevel(rtf, CurGroup, group[CurGroup].level, rtf.CurTblLevel);
			}
			// Plain-text groups skip the step above, but a DFRMTXT group still syncs its level
			// here.
			if (tc.True(group[CurGroup].gflags2 & tc.RTFGRP2.DFRMTXT) && tc.False(rtf.flags1 & tc.RTF1.PASTEDTABLE))
			{
				if (rtf.CurTblLevel != group[CurGroup].level)
					SetRtfTblLevel(rtf, CurGroup, group[CurGroup].level, rtf.CurTblLevel);
			}
			// SetRtfRowDefault fails only when no row slot is left, which is reported as OUTOFMEM.
			if (SetRtfRowDefault(rtf, group, CurGroup) == false)
			{
				ResultCode = rtf.RtfResult.OUTOFMEM;
				return false;
			}
			rtf.SkipSpaces = true;
			return true;
		}
		//create a cell
		internal bool CreateRtfCell(tc.ClsRtf rtf, tc.StrRtfGroup[] group, int CurGroup)
		{
			int j, n;
			int CellWidth = 0;
			int WidthRule = 0;
			int s, x, RightX, margin, parent, ParentRow;
			bool NewCell = false;
			// Width and width rule are taken and cleared before the truncation check, so they
			// never carry over to the next cell.
			CellWidth = group[CurGroup].clwWidth;
			WidthRule = group[CurGroup].clftsWidth;
			group[CurGroup].clwWidth = 0;
			group[CurGroup].clftsWidth = 0;
			if (tc.True(rtf.flags & (tc.RTF.SKIPPINGTBL | tc.RTF.TRUNCTABLE))) return true; //truncated table

			int ResultCode;
			// With no current row, the open row saved on rtf is resumed, or else a new table row
			// is begun.
			if (e.RtfCurRowId == 0)
			{
				if (rtf.OpenRowId > 0)
				{
					e.RtfCurRowId = rtf.OpenRowId;
					e.RtfCurCellId = rtf.OpenCellId;
					e.RtfLastCellX = rtf.OpenLastCellX;
				}
				else if (BeginRtfTable(rtf, group, CurGroup, out ResultCode) == false)
					return PrintError(tc.ERR_INSUFFICIENT_MEMORY_TABLE, null);
			}
			// s = -1 asks for a new cell. Under REFRESHCONTPTR the cell after the cursor is
			// reused, but an invalid one is replaced by a new cell.
			s = -1;
			if (tc.True(e.TableAux[e.RtfCurRowId].flags & tc.TBLAUX.REFRESHCONTPTR))
			{
				if (e.RtfLastCellX == 0) s = e.TableRow[e.RtfCurRowId].FirstCell;
				else
				{
					s = e.cell[e.RtfLastCellX].NextCell;
					if (s > 0 && tc.True(e.cell[s].flags & tc.CFLAG.INVALID)) s = -1;
				}
			}
			if (s <= 0)
			{
				if ((s = GetCellSlot(false)) <= 0)
				{
					PrintError(tc.ERR_LIMIT_CELLS, null);
					rtf.flags |= tc.RTF.TRUNCTABLE;
					return true;
				}
				NewCell = true;
				e.cell[s].InUse = true;
				e.cell[s].row = e.RtfCurRowId;
				e.cell[s].LastLine = e.cell[s].FirstLine = -1;
				// A new cell sits one level below CurTblLevel; its parent is the current cell of
				// the enclosing level, and that parent's row is marked WRITETAG.
				e.cell[s].level = (short)(rtf.CurTblLevel - 1);
				e.cell[s].ParentCell = (parent = rtf.TblLevel[rtf.CurTblLevel - 1].CurCellId);
				if (e.HtmlMode) e.cell[s].flags |= tc.CFLAG.HTML;
				if (parent > 0)
				{
					ParentRow = e.cell[parent].row;
					e.TableRow[ParentRow].flags |= tc.RFLAGS.WRITETAG;
				}
				e.cell[s].NextCell = e.cell[s].PrevCell = -1;
			}

			// The margin is the largest of the row margin and group border entries 6 and 7. For
			// example, 100, 60 and 150 give 150.
			margin = e.TableRow[e.RtfCurRowId].CellMargin;
			margin = Math.Max(margin, group[CurGroup].BorderWidth[6]);
			margin = Math.Max(margin, group[CurGroup].BorderWidth[7]);
			e.cell[s].margin = (short)margin;
			// When any padding is given explicitly, -2 takes the row's value, and a value still
			// negative falls back to the margin for left and right, or to 0 for top and bottom. So
			// ClLeftPad -2 with a row LeftPad of -1 ends up as the margin.
			if (group[CurGroup].ClLeftPad != -1 || group[CurGroup].ClRightPad != -1 || group[CurGroup].ClTopPad != -1 || group[CurGroup].ClBotPad != -1)
			{
				if (group[CurGroup].ClLeftPad == -2)
					group[CurGroup].ClLeftPad = (int)e.TableRow[e.RtfCurRowId].LeftPad;
				if (group[CurGroup].ClRightPad == -2)
					group[CurGroup].ClRightPad = (int)e.TableRow[e.RtfCurRowId].RightPad;
				if (group[CurGroup].ClTopPad == -2)
					group[CurGroup].ClTopPad = e.TableRow[e.RtfCurRowId].TopPad;
				if (group[CurGroup].ClBotPad == -2)
					group[CurGroup].ClBotPad = e.TableRow[e.RtfCurRowId].BotPad;

				e.cell[s].LeftPad = (group[CurGroup].ClLeftPad >= 0 ? group[CurGroup].ClLeftPad : margin);
				e.cell[s].RightPad = (group[CurGroup].ClRightPad >= 0 ? group[CurGroup].ClRightPad : margin);
				e.cell[s].TopPad = (int)(group[CurGroup].ClTopPad >= 0 ? (short)group[CurGroup].ClTopPad : 0);
				e.cell[s].BotPad = (int)(group[CurGroup].ClBotPad >= 0 ? (short)group[CurGroup].ClBotPad : 0);
			}
			else
			{
				// Without explicit padding, the cell copies the row's four paddings.
				e.cell[s].LeftPad = (int)e.TableRow[e.RtfCurRowId].LeftPad;
				e.cell[s].RightPad = (int)e.TableRow[e.RtfCurRowId].RightPad;
				e.cell[s].TopPad = (int)e.TableRow[e.RtfCurRowId].TopPad;
				e.cell[s].BotPad = (int)e.TableRow[e.RtfCurRowId].BotPad;
			}
			// A side's border bit is set only when its width is nonzero, and only those sides copy
			// a width; all four colors are copied regardless.
			e.cell[s].border = (byte)0;
			if (tc.True(group[CurGroup].BorderWidth[tc.RTFCELL.LEFT])) e.cell[s].border |= (byte)tc.CBD.LFT;
			if (tc.True(group[CurGroup].BorderWidth[tc.RTFCELL.TOP])) e.cell[s].border |= (byte)tc.CBD.TOP;
			if (tc.True(group[CurGroup].BorderWidth[tc.RTFCELL.RIGHT])) e.cell[s].border |= (byte)tc.CBD.RGT;
			if (tc.True(group[CurGroup].BorderWidth[tc.RTFCELL.BOTTOM])) e.cell[s].border |= (byte)tc.CBD.BOT;
			if (tc.True(e.cell[s].border & (byte)tc.CBD.LFT))
				e.cell[s].BorderWidth[0] = (byte)group[CurGroup].BorderWidth[tc.RTFCELL.LEFT];
			if (tc.True(e.cell[s].border & (byte)tc.CBD.TOP))
				e.cell[s].BorderWidth[1] = (byte)group[CurGroup].BorderWidth[tc.RTFCELL.TOP];
			if (tc.True(e.cell[s].border & (byte)tc.CBD.RGT))
				e.cell[s].BorderWidth[2] = (byte)group[CurGroup].BorderWidth[tc.RTFCELL.RIGHT];
			if (tc.True(e.cell[s].border & (byte)tc.CBD.BOT))
				e.cell[s].BorderWidth[3] = (byte)group[CurGroup].BorderWidth[tc.RTFCELL.BOTTOM];
			e.cell[s].BorderColor[0] = group[CurGroup].BorderColor[tc.RTFCELL.LEFT];
			e.cell[s].BorderColor[1] = group[CurGroup].BorderColor[tc.RTFCELL.TOP];
			e.cell[s].BorderColor[2] = group[CurGroup].BorderColor[tc.RTFCELL.RIGHT];
			e.cell[s].BorderColor[3] = group[CurGroup].BorderColor[tc.RTFCELL.BOTTOM];
			for (j = 0; j < 4; j++)  //reset cell border vars for next cell
			{
				group[CurGroup].BorderWidth[4 + j] = 0;
				group[CurGroup].BorderColor[4 + j] = tc.CLR_AUTO;
			}
			// With shading and a non-black pattern color, the two colors are blended into
			// BackColor and shading is zeroed, so the cell keeps the mixed color in place of a
			// percentage.
			e.cell[s].shading = (int)group[CurGroup].CellShading;
			e.cell[s].BackColor = group[CurGroup].CellPatBC;
			if (group[CurGroup].CellShading > 0 && group[CurGroup].CellPatFC != Color.Black)
			{
				e.cell[s].BackColor = GetShadedColor(group[CurGroup].CellPatFC, group[CurGroup].CellPatBC, group[CurGroup].CellShading);
				e.cell[s].shading = 0;
			}
			// A non-positive span leaves the cell's ColSpan unchanged.
			if (group[CurGroup].CellColSpan > 0) e.cell[s].ColSpan = (ushort)group[CurGroup].CellColSpan;
			e.cell[s].TextAngle = (short)group[CurGroup].TextAngle;
			group[CurGroup].CellShading = 0;
			group[CurGroup].CellPatBC = tc.CLR_WHITE;
			group[CurGroup].CellPatFC = Color.Black;
			group[CurGroup].CellColSpan = 1;
			group[CurGroup].TextAngle = 0;
			group[CurGroup].CellBorderType = tc.BRD_OPTION_DEFAULT;
			group[CurGroup].CellMargin = 0;
			group[CurGroup].ClLeftPad = group[CurGroup].ClRightPad = group[CurGroup].ClTopPad = group[CurGroup].ClBotPad = -1;
			// n is a fixed mask of flag bits: the cell's bits are cleared, replaced by the group's
			// bits, and then cleared in the group.
			n = 94208;
			e.cell[s].flags = tc.ResetUintFlag(ref e.cell[s].flags, (uint)n);
			e.cell[s].flags |= (uint)(group[CurGroup].CellFlags & n);
			group[CurGroup].CellFlags = tc.ResetUintFlag(ref group[CurGroup].CellFlags, (uint)n);
			// The first cell created or reused for the row becomes the current cell.
			if (e.RtfCurCellId == 0) e.RtfCurCellId = s;
			// Only new cells are linked in after the cursor; reused cells are already in the
			// chain.
			if (NewCell)
				InsertCell(s, e.RtfLastCellX, e.RtfCurRowId, 'A');
			// x is the previous cell's right edge, or the row indent for the first cell. For
			// example, x 100 and width 1440 give 1540.
			if (e.RtfLastCellX > 0) x = e.cell[e.RtfLastCellX].x + e.cell[e.RtfLastCellX].width;
			else x = e.TableRow[e.RtfCurRowId].indent;
			e.cell[s].x = x;
			RightX = rtf.IntParam;
			
			// With RESTOREWIDTHS the width runs from the previous right edge. Otherwise it is the
			// right edge minus x plus AddedIndent; for example, 2880 - 1540 + 0 = 1340.
			if (tc.True(e.TableRow[e.RtfCurRowId].flags & tc.RFLAGS.RESTOREWIDTHS)) e.cell[s].width = RightX - rtf.PrevCellX;
			else e.cell[s].width = RightX - x + e.TableRow[e.RtfCurRowId].AddedIndent;
			// An exact width replaces the computed one and shifts RightX by the difference: 1340
			// becomes 1000 and RightX becomes 2540. If the width is no more than twice the margin,
			// the margin becomes (width - 40) / 2, floored at 0; for example, width 100 with
			// margin 60 gives 30.
			if (CellWidth > 0 && WidthRule == tc.CLW_RULE.EXACT)
			{
				RightX += (CellWidth - e.cell[s].width);
				e.cell[s].width = CellWidth;
				if (CellWidth <= e.cell[s].margin * 2)
					//make sure we don't stretch the bottom when margins are too large vs cell width
				{
					e.cell[s].margin = (short)((CellWidth - 40) / 2);
					if (e.cell[s].margin < 0) e.cell[s].margin = 0;
				}
			}
			else if (WidthRule == tc.CLW_RULE.AUTO)  //auto width
			{
				e.cell[s].flags |= (tc.CFLAG.FIXCELLWIDTH | tc.CFLAG.CFWCHANGED);
				e.ReformatTable = true;
			}
			if (WidthRule == tc.CLW_RULE.AUTO)
				e.cell[s].FixWidth = 0;
			else e.cell[s].FixWidth = e.cell[s].width;
			// The saved right edge and the cursor move on to this cell for the next definition.
			rtf.PrevCellX = RightX;
			e.RtfLastCellX = s;
			// One-shot page-break and keep requests move onto this cell and are cleared on rtf.
			// Otherwise the cell's own bits are cleared, so a reused cell keeps no stale flags.
			if (tc.True(rtf.flags & tc.RTF.INITPCELL))
			{
				e.cell[s].flags |= tc.CFLAG.PAGEBREAKBEFORE;
				rtf.flags = tc.ResetUintFlag(ref rtf.flags, tc.RTF.INITPCELL);
			}
			else tc.ResetUintFlag(ref e.cell[s].flags, tc.CFLAG.PAGEBREAKBEFORE);
			if (tc.True(rtf.flags1 & tc.RTF1.PCELLKEEP))
			{
				e.cell[s].flags |= tc.CFLAG.CELLKEEP;
				rtf.flags1 = tc.ResetUintFlag(ref rtf.flags1, tc.RTF1.PCELLKEEP);
			}
			else tc.ResetUintFlag(ref e.cell[s].flags, tc.CFLAG.CELLKEEP);
			return true;
		}

		/// <summary>
		/// Flushes rtf.OutBuf into the document with the current group's formatting. It returns
		/// ImportRtfData's result, or true when nothing was sent.
		/// </summary>
		internal bool SendRtfText(tc.ClsRtf rtf)
		{
			bool rc;
			tc.StrRtfGroup grp = rtf.group[rtf.GroupLevel];
			tc.StrRtfPict pict = new tc.StrRtfPict();
			tc.StrRtfObject obj = new tc.StrRtfObject();
			if (rtf.OutBufLen == 0) return true;
			// Text at group level 0 is discarded.
			if (rtf.GroupLevel == 0)  //too many }
			{
				rtf.OutBufLen = 0;
				rtf.OutBuf = "";
				return true;
			}
			// Text inside page-number or page-count fields is discarded.
			if (rtf.InitFieldId > 0 && (rtf.group[rtf.GroupLevel].FieldId == (int)tc.RFC.FLD_PAGE ||
				rtf.group[rtf.GroupLevel].FieldId == (int)tc.RFC.FLD_NUMPAGES))
			{
				rtf.OutBufLen = 0;
				rtf.OutBuf = "";
				return true;
			}
			if (tc.True(rtf.group[rtf.GroupLevel].gflags & tc.RTFGRP.SHPTEXT)) return true; //text either processed or ignored
			// Text in a form item goes to the form's initial text, found through rtf.pict used as
			// a font index, and not into the document.
			if (tc.True(grp.gflags & tc.RTFGRP.FORMITEM) && rtf.pict >= 0 && rtf.pict < e.TotalFonts && e.TerFont[rtf.pict].InUse &&
				tc.True(e.TerFont[rtf.pict].style & (uint)tc.FS.FORMITEM))
			{
				tc.ClsForm ff = e.TerFont[rtf.pict].form;
				ff.InitText += rtf.OutBuf;
				rtf.OutBufLen = 0;
				rtf.OutBuf = "";
				return true;
			}
			// A group with no typeface first resolves the default font.
			if (rtf.group[rtf.GroupLevel].TypeFace == null || rtf.group[rtf.GroupLevel].TypeFace.Length == 0)
				GetRtfDefaultFont(rtf);

			// A lone ET_OBJ_FLD character is imported as a form field; any other content is
			// imported as characters.
			if (rtf.OutBufLen == 1 && rtf.OutBuf[0] == tc.ET_OBJ_FLD) rc = ImportRtfData(tc.ET_MEM_FORMFIELD, ref rtf.group[rtf.GroupLevel], rtf, pict, obj);
			else rc = ImportRtfData(tc.ET_MEM_CHAR, ref rtf.group[rtf.GroupLevel], rtf.OutBuf, pict, obj);
			if (rtf.OutBufLen > 0) rtf.PrevChar = rtf.OutBuf[rtf.OutBufLen - 1];

			// When an Asian character is incomplete, only the last character stays in the buffer
			// and the flag is cleared; otherwise the buffer is emptied.
			if (rtf.HasIncompleteAsianChar && rtf.OutBufLen > 0)
			{
				rtf.OutBuf = rtf.OutBuf.Substring(rtf.OutBufLen - 1);

				rtf.OutBufLen = rtf.OutBuf.Length;
				rtf.HasIncompleteAsianChar = false;
			}
			else
			{

				rtf.OutBuf = "";
				rtf.OutBufLen = 0;
			}
			rtf.OutBufHasUnicode = false;
			// BODYTEXT is what BeginRtfTable checks before sending a paragraph character.
			rtf.flags |= tc.RTF.PTEXT;
			rtf.flags1 |= tc.RTF1.BODYTEXT;
			return rc;
		}
		/// <summary>
		/// Resolves the default font index once per group chain, then copies its name, family and
		/// charset into the current group.
		/// </summary>
		internal bool GetRtfDefaultFont(tc.ClsRtf rtf)
		{
			tc.StrRtfGroup grp = GetRtfGroup(rtf);
			int j, fi, df;
			if (tc.False(grp.gflags2 & tc.RTFGRP2.DEFFSET))
			{
				// \f0 \f12 \f55
				df = rtf.group[rtf.GroupLevel].DefFont;
				if (df >= 0 && df < 500) fi = df;
				else
				{
					fi = 500;
					while (fi < grp.MaxRtfFonts)
					{
						if (grp.font[fi].InUse && grp.font[fi].FontId == df) break;
						else fi++;
					}
				}
				if (fi >= grp.MaxRtfFonts) fi = 0;	// an id not in the table takes the first slot
				// The index and DEFFSET go into every group from RtfGroup up to the current one,
				// so nested groups skip the search.
				for (j = rtf.group[rtf.GroupLevel].RtfGroup; j <= rtf.GroupLevel; j++)
				{
					rtf.group[j].DefFont = fi;
					rtf.group[j].gflags2 |= tc.RTFGRP2.DEFFSET;
				}
			}
			fi = rtf.group[rtf.GroupLevel].DefFont;
			rtf.group[rtf.GroupLevel].TypeFace = grp.font[fi].name;
			rtf.group[rtf.GroupLevel].FontFamily = grp.font[fi].family;
			rtf.group[rtf.GroupLevel].CharSet = grp.font[fi].CharSet;
			return true;
		}

		/// <summary>
		/// Reads words until a group closes below the entry level. It returns KEYWD_MEM if a read
		/// fails.
		/// </summary>
		internal int SkipRtfGroup(tc.ClsRtf rtf)
		{
			int i, nl;
			nl = rtf.GroupLevel;
			while (true)
			{
				if (!GetRtfWord(rtf)) return tc.KEYWD_MEM;
				else
				{
					if (rtf.IsControlWord && rtf.CurWord == "bin")
					{
						// Reads the \bin payload character by character, so it is not parsed as
						// RTF. With nbytes 4 it reads four characters; with 0 it still reads one.
						int nbytes = (int)rtf.DoubleParam;
						rtf.WordLen = 0;
						for (i = 0; ; i++)
						{
							if (!GetRtfChar(rtf)) break;
							if (i >= nbytes - 1) break;
						}
					}
					else if (rtf.GroupEnd && rtf.GroupLevel < nl) break;
				}
			}
			return tc.KEYWD_OK;
		}
		/// <summary>
		/// Parses the font table group, filling a slot for each \fN entry until the group closes.
		/// For inputs below WORDPADWRITE2 it then aligns the editor's default font.
		/// </summary>
		internal int ReadRtfFontTable(tc.ClsRtf rtf)
		{
			tc.StrRtfFont[] font = null;
			tc.StrRtfGroup[] group = rtf.group;
			int j, i, s, NewMaxFonts, fid, gi, sid, lev;
			int StartLevel = 0;
			StartLevel = rtf.GroupLevel;
			GetRtfGroup(rtf, out gi);
			font = group[gi].font;
			while (true)
			{
				if (!GetRtfWord(rtf)) return tc.KEYWD_MEM;
				if (rtf.GroupBegin)
				{
				}
				else if (rtf.GroupEnd)
				{
					if (rtf.GroupLevel < StartLevel) break;
				}
				else
				{
					// Loose text at the table's own level is ignored; other control words go to
					// ProcessRtfControl, and text at deeper levels is a syntax error.
					if (rtf.GroupLevel == StartLevel && !rtf.IsControlWord) continue;
					if (strcmpi(rtf.CurWord, "f") == 0)
					{
						// Ids 0 to 499 are used as slots. Other ids take slot 500 when fewer than
						// 500 slots exist, or else the first unused slot from 500, or the end of
						// the array if none is free.
						fid = rtf.IntParam;
						if (fid >= 0 && fid < 500) sid = fid;
						else
						{
							if (group[gi].MaxRtfFonts < 500) sid = 500;
							else
							{
								sid = 500;
								while (sid < group[gi].MaxRtfFonts)
								{
									if (tc.False(font[sid].InUse)) break;
									else sid++;
								}
							}
						}
						if (sid < 0 || sid >= 5000) return tc.KEYWD_SYNTAX;
						// The array grows to sid + 50, capped at 4999 but never below sid + 1. For
						// example, sid 500 with 200 slots grows to 550.
						if (sid >= group[gi].MaxRtfFonts)
						{
							NewMaxFonts = sid + 50;
							if (NewMaxFonts >= 5000) NewMaxFonts = 5000 - 1;
							if (NewMaxFonts < sid + 1) NewMaxFonts = sid + 1;
							group[gi].font = ReAlloc(group[gi].font, NewMaxFonts);
							for (j = group[gi].MaxRtfFonts; j < NewMaxFonts; j++)
							{
								tc.StrRtfFont NewFont;
								NewFont = new tc.StrRtfFont();
								group[gi].font[j] = NewFont.init();
							}
							group[gi].MaxRtfFonts = NewMaxFonts;
							font = group[gi].font;
						}
						// Each entry starts with the default charset and an empty name and family,
						// even when the slot was used before.
						font[sid].InUse = true;
						font[sid].FontId = fid;
						font[sid].CharSet = tc.CS_OPTION_DEFAULT;
						font[sid].family = "";
						font[sid].name = "";
						bool HaveWord = false;
						// The word after \fN is either \fcharset or a family word, which loses a
						// leading f and is cut to 29 characters, so \froman gives "roman". Plain
						// text sets HaveWord, so the name loop reuses it.
						if (!GetRtfWord(rtf)) return tc.KEYWD_MEM;
						if (rtf.IsControlWord)
						{
							if (strcmpi(rtf.CurWord, "fcharset") == 0) //fcharset0
								font[sid].CharSet = i = rtf.IntParam;
							else
							{
								bool bflam = true;
								if (rtf.WordLen <= 1) return tc.KEYWD_SYNTAX;
								if (rtf.CurWord[0] != 'f' && rtf.CurWord[0] != 'F') bflam = false;
								if (rtf.CurWord.Length > 29) rtf.CurWord = rtf.CurWord.Substring(0, 29);
								font[sid].family = rtf.CurWord;
								if (bflam) font[sid].family = font[sid].family.Substring(1);
								else if (font[sid].family.Length == 0) font[sid].family = rtf.CurWord;
								font[sid].family = font[sid].family.Trim();
							}
						}
						else HaveWord = true;
						// The name is read until the entry's group closes below lev.
						lev = rtf.GroupLevel;
						bool ReadingName = true;
						while (true)
						{
							// HaveWord makes the first pass use the word already read.
							if (!HaveWord && !GetRtfWord(rtf)) return tc.KEYWD_MEM;
							HaveWord = false;
							if (rtf.GroupEnd && rtf.GroupLevel < lev)
							{
								font[sid].name = font[sid].name.Trim();
								break;
							}
							if (rtf.WordLen == 0) continue;
							if (rtf.IsControlWord)
							{
								// For names that GetCharSet reports as Unicode, or one of four
								// common names, a \falt group is skipped. Otherwise the name moves
								// to name2 and the alternate is read as the name.
								if (strcmpi(rtf.CurWord, "falt") == 0)
								{
									bool isUnicode = false;
									string n = font[sid].name.ToLower();
									GetCharSet(e.TerGr, font[sid].name, ref isUnicode);
									if (isUnicode == true || n == "arial" || n == "courier" || n == "courier new" ||
										n == "times new roman")
									{
										if (rtf.GroupLevel > lev) SkipRtfGroup(rtf);
									}
									else { font[sid].name2 = font[sid].name; font[sid].name = ""; ReadingName = true; }
								}
								else if (strcmpi(rtf.CurWord, "fcharset") == 0)
									font[sid].CharSet = i = rtf.IntParam;
								else if (rtf.GroupLevel > lev) SkipRtfGroup(rtf);
							}
							else
							{
								// Text is appended while the name is being read, and a trailing
								// ';' ends the name.
								if (ReadingName) font[sid].name += rtf.CurWord;
								int dl = rtf.CurWord.Length;
								if (dl > 0 && rtf.CurWord[dl - 1] == ';')
								{
									// A word with hex content only drops its last character.
									if (rtf.WordHasHex)
									{
										s = font[sid].name.Length;
										font[sid].name = font[sid].name.Substring(0, s - 1);
									}
									else
									{
										s = font[sid].name.Length;
										// The ';' is removed and the name trimmed. A non-Unicode
										// name also loses a last word found in the charset list,
										// so "Arial CE" becomes "Arial".
										if (ReadingName && s > 0)
										{
											bool isUnicode = false;
											font[sid].name = font[sid].name.Substring(0, s - 1);
											font[sid].name = font[sid].name.Trim();
											GetCharSet(e.TerGr, font[sid].name, ref isUnicode);
											if (isUnicode == false)
											{
												string ChSets = "Western,Greek,Cyr,CE,(Hebrew),(Arabic),(Baltic)";
												for (j = font[sid].name.Length - 1; j >= 0; j--)
													if (font[sid].name[j] == ' ') break;
												if (j > 0)
												{
													string tst = font[sid].name.Substring(j + 1);
													if (ChSets.IndexOf(tst) >= 0)
													{
														font[sid].name = font[sid].name.Substring(0, j);
														font[sid].name = font[sid].name.Trim();
													}
												}
											}
											string upper = font[sid].name.ToUpper();
											if (upper.IndexOf("WINGDINGS") == 0) font[sid].CharSet = 2;
											// An empty name copies slot 0's name, family and
											// charset.
											if (font[sid].name.Length == 0)  //WordPad fonttable 
											{
												font[sid].name = font[0].name;
												font[sid].family = font[0].family;
												font[sid].CharSet = font[0].CharSet;
											}
										}
										// At the entry level the ';' ends the entry; deeper down
										// it only stops name reading.
										if (rtf.GroupLevel == lev) break;
										ReadingName = false;
									}
								}
							}
						}
					}
					else
					{
						if (!rtf.IsControlWord) return tc.KEYWD_SYNTAX;
						int rc = ProcessRtfControl(rtf);
						if (rc != tc.KEYWD_OK) return rc;
					}
				}
			}
			GetRtfDefaultFont(rtf);
			// The group's face, size and style are compared with editor font 0, where PointSize2
			// 24 matches a TwipsSize of 240. The size is passed halved, so 24 becomes 12.
			if (e.RtfInput < (long)tc.RTF_INPUT.WORDPADWRITE2)
			{
				if (group[rtf.GroupLevel].TypeFace != e.TerFont[0].TypeFace ||
					group[rtf.GroupLevel].PointSize2 != e.TerFont[0].TwipsSize / 10 ||
					group[rtf.GroupLevel].style != e.TerFont[0].style)
					e.SetTerDefaultFont(group[rtf.GroupLevel].TypeFace,
						group[rtf.GroupLevel].PointSize2 / 2,
						group[rtf.GroupLevel].style, e.TerFont[0].TextColor, false);
			}
			return tc.KEYWD_OK;
		}

}
}
