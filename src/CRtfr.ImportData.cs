/*
 * ImportRtfData is a callback selected by an integer action during RTF reading. Action 1 prepares
 * editor state before parsing, action 2 finishes the import, action 7 installs a parsed section
 * and imports the pending text, actions 4 and 6 pass text and pictures on, and action 8 stores an
 * object type. Action 1 records in the rtf object and current group where the import lands: table
 * cell, nesting level, paragraph frame, section and field. Action 2 reads those back, together
 * with the e.InRtfRead flag that action 1 sets. DeleteRtfRow supports action 2 by discarding
 * virtual table rows.
 */
using System.Drawing;

namespace CalvoTia.TE
{
	internal partial class CRtfr : COp
	{
/// <summary>
/// Returns true for actions 1, 2 and 8 and for unlisted actions; actions 4, 6 and 7 return their
/// import call's result.
/// </summary>
internal bool ImportRtfData(int action, ref tc.StrRtfGroup CurGroup, object data, tc.StrRtfPict pic, tc.StrRtfObject obj)
{
char ch;
tc.ClsRtf rtf;
int i, PrevFormat, x, y;
bool repaginate=false;
bool FullRepage;
float SaveWidth;

	// Every action except 1 and 2 first syncs table info from the group.
	if(action!=1 && action!=2)
		SetRtfTableInfo(ref CurGroup);
	switch(action)
		{
		case 1:
			e.InRtfRead=true;
			e.RtfUsesCharFlow=false;
			rtf=CurGroup.rtf;
			rtf.FirstLine=e.CurLine;
			CurGroup.TypeFace=e.TerArg.FontTypeFace;
            CurGroup.FontFamily = "nil";
            CurGroup.PointSize2 = 2*e.TerArg.PointSize;
			CurGroup.TextColor=e.TerFont[0].TextColor;
			CurGroup.TextBkColor=tc.CLR_WHITE;
			CurGroup.UlineColor = tc.CLR_AUTO;
			e.RtfLastCellX=e.RtfCurRowId=e.RtfCurCellId=e.RtfInitCellId=0;
			rtf.OpenLastCellX=rtf.OpenRowId=rtf.OpenCellId=0;
			e.RtfInitLevel=0;
			rtf.EmbedTable=true;

			// RtfInput 0 or 1 replaces the whole document, so every existing line is freed;
			// otherwise the RTF is inserted at CurLine and inherits that line's header/footer,
			// cell, frame and section context.
			if(e.RtfInput==0 || e.RtfInput==1)
				{
				for(y=0; y<e.TotalLines; ++y)
					init.FreeLine(y);
				e.TotalLines=0;
				e.FileFormat=2;
				if(CurGroup.TextColor==Color.Black) CurGroup.TextColor=tc.CLR_AUTO;
				e.RtfInHdrFtr=0;
				rtf.InitSect=0;
				}
			else
				{
				e.RtfInHdrFtr=e.PfmtId[e.text[e.CurLine].pfmt].flags & PAGE_HDR_FTR;
				rtf.flags1|=64;
				CurGroup.flags=CurGroup.flags | e.RtfInHdrFtr;

				e.RtfCurCellId=e.RtfInitCellId=e.text[e.CurLine].cid;
				// Undo type 'T' clears only the current cell id and keeps the initial one;
				// TerOpFlags2 bit 262144 during undo clears both, so no table context is
				// inherited.
				if(e.InUndo && e.CurUndoType=='T') e.RtfCurCellId=0;
				else if(e.InUndo && True(e.TerOpFlags2 & 262144)) e.RtfCurCellId=e.RtfInitCellId=0;
				if(e.RtfCurCellId>0)
					{
					e.RtfCurRowId=e.cell[e.RtfCurCellId].row;
					CurGroup.InTable=true;
					rtf.flags|=RTFLAG_TABLE;
					rtf.InitTblCol=GetCellColumn(e.RtfCurCellId, true);

                    // When the clipboard holds no embedded table and its level fits the target
                    // cell, EmbedTable is cleared.
                    if (!e.ClipEmbTable && (e.ClipTblLevel <= 0 || (e.cell[e.RtfCurCellId].level == e.ClipTblLevel - 1)))
                        {
                        rtf.EmbedTable=false;
                        if(e.cell[e.RtfCurCellId].PrevCell>0 || False(e.TerFlags & 536870912)) rtf.PastingColumn=true;
						}
					if(e.ClipTblLevel<0) e.ClipTblLevel=1;
					if(!LineInfo(e.CurLine, 32)) rtf.InsertBefCell=e.RtfCurCellId;
					// A cell at level 0 gives RtfInitLevel 1, and TblLevel[0].CurCellId receives
					// that cell's ParentCell.
					e.RtfInitLevel=e.cell[e.RtfCurCellId].level+1;

					CurGroup.level=rtf.CurTblLevel=e.RtfInitLevel;
					SaveRtfLevelInfo(rtf, rtf.CurTblLevel);
					if(rtf.CurTblLevel>0)
						rtf.TblLevel[rtf.CurTblLevel-1].CurCellId=e.cell[e.RtfCurCellId].ParentCell;
					}

				e.RtfParaFID=e.text[e.CurLine].fid;
				if(e.RtfParaFID>0)
					{
                    e.RtfParaFrameInfo.x = e.ParaFrame[e.RtfParaFID].x;
                    e.RtfParaFrameInfo.y=e.ParaFrame[e.RtfParaFID].ParaY;
					e.RtfParaFrameInfo.width=e.ParaFrame[e.RtfParaFID].width;
					e.RtfParaFrameInfo.height=e.ParaFrame[e.RtfParaFID].MinHeight;
					e.RtfParaFrameInfo.DistFromText=e.ParaFrame[e.RtfParaFID].DistFromText;
					e.RtfParaFrameInfo.ZOrder=e.ParaFrame[e.RtfParaFID].ZOrder;
					CurGroup.ParaFrameInfo=e.RtfParaFrameInfo;
					CurGroup.FrmFlags=CurGroup.FrmFlags | 2;
					rtf.flags1 |= 16384;
					}
				rtf.InitSect=GetSection(e.CurLine);
				if(True(e.TerFlags3 & 32768)) tc.ResetUintFlag(ref e.TerSect[rtf.InitSect].flags, 4);
				e.IsPortrait=e.TerSect[rtf.InitSect].IsPortrait;
				if(True(e.TerFlags3 & 32768)) e.IsPortrait=true;
				// Because && binds tighter than ||, these flags are set either for a non-empty
				// document without TerFlags3 bit 32768, or whenever the section has a
				// header/footer.
				if(!rtf.EmptyDoc && False(e.TerFlags3 & 32768) || RtfHdrFtrExists(rtf.InitSect))
					{
					rtf.flags |= 3200;
					rtf.flags1 |= 24;
					}
				x=GetCurCfmt(e.CurLine, e.CurCol);
				ch=GetCurChar(e.CurLine, e.CurCol);
				// FieldId 6 is inherited only when the current character is not '{'; FieldId 7 is
				// always inherited.
				if(e.TerFont[x].FieldId==6 && ch!='{' || e.TerFont[x].FieldId==7) rtf.InitFieldId=e.TerFont[x].FieldId;
				// A FieldId 2 field is inherited only in a protected form or when the preceding
				// character has the same FieldId, so a cursor at the field's start does not join
				// it.
				if(rtf.InitFieldId==0 && e.TerFont[x].FieldId==2)
					{
					repaginate=false;
					if(e.ProtectForm) repaginate=true;
					else if(e.CurLine>0 || e.CurCol>0)
						{
						PrevFormat=GetPrevCfmt(e.CurLine, e.CurCol);
						if(e.TerFont[PrevFormat].FieldId==2) repaginate=true;
						}
					if(repaginate)
						{
						rtf.InitFieldId=2;
						if(e.TerFont[x].FieldCode!=null)
							{
                            rtf.FieldCode = e.TerFont[x].FieldCode;
							rtf.InitStyle=e.TerFont[x].style;
							rtf.InitAuxId = e.TerFont[x].AuxId;
							}
						}
					}
				CurGroup.ParaStyId=e.PfmtId[e.text[e.CurLine].pfmt].StyId;
				if(e.TrackChanges)
					{
					CurGroup.revised=true;
					CurGroup.InsRev=e.TrackRev;
					CurGroup.InsTime=e.TrackTime;
					}
				if(e.InUndo && e.TotalLines==1 && e.text[0].len==1 && e.text[0].txt[0]==21 && e.text[0].pfmt==0)
					rtf.flags2 |= 16; // This flags that the line is empty (only contains a CR)
				}
			e.RepageBeginLine=e.CurLine;
			break;

		case 2:
			dm("RTF_END");
			rtf=(tc.ClsRtf )data;

			// Rows whose TableAux is flagged VIRTUAL are dropped once reading is done.
			for(y=0; y<e.TotalTableRows; ++y)
				{
				if(e.TableRow[y].InUse && True(e.TableAux[y].flags & TBLAUX.VIRTUAL))
					DeleteRtfRow(rtf, y);
				}

			if(True(rtf.flags2 & 16)	// This flags that the line is empty (only contains a CR)
				&& e.CurLine+1==e.TotalLines			// If we are on the last line...
				&& e.CurLine > 0						// And it is not the only line...
				&& e.text[e.CurLine-1].len > 0)			// And the previous one is not empty...
				{
				// Deleting the line can leave CurLine past the end; the cursor then moves to the
				// last column of the new last line.
				MoveLineArrays(e.CurLine, 1, 'D');
				if(!(e.CurLine<e.TotalLines)) 
					{
					e.CurLine=e.TotalLines-1;
					e.CurCol=e.text[e.CurLine].len-1;
					}
				}

			// In full-document mode, a trailing character 20 is removed from the last line and
			// flag 2048 is cleared.
			if((e.RtfInput==0 || e.RtfInput==1) && e.TotalLines>0)
				{
				y=e.TotalLines-1;
				if(e.text[y].len>0)
					{
					x=e.text[y].len-1;
					if(e.text[y].txt[x]==20) 
						{
						MoveLineData(y, x, 1, 'D');
						tc.ResetUintFlag(ref e.text[y].flags, 2048);
						}
					}
				}

			// An empty import still leaves one initialized line.
			if(e.TotalLines==0)
				{
				e.TotalLines=1;
				InitLine(0);
				}

            if (!e.TerArg.WordWrap && e.RtfInput < 2) MergeRtfLinePieces(0, e.TotalLines - 1);

            if (True(e.TerFlags4 & 4) && e.RtfInput<2) HideHiddenParaMarkers();

			// With RTF2_PAPER_SIZE on a landscape section, width and height are swapped; for
			// example, 8.5 by 11 becomes 11 by 8.5.
			if(e.RtfInput<2 || True(e.TerFlags3 & 32768))
				{
				e.TerSect[rtf.InitSect]=rtf.sect.Copy();
				if(True(rtf.flags2 & RTF2_PAPER_SIZE) && !e.TerSect[rtf.InitSect].IsPortrait)
					{
					SaveWidth=e.TerSect[rtf.InitSect].PprWidth;
					e.TerSect[rtf.InitSect].PprWidth=e.TerSect[rtf.InitSect].PprHeight;
					e.TerSect[rtf.InitSect].PprHeight=SaveWidth;
					}
				}

			FixNegativeIndents(rtf);
			if(e.TotalSects>1) RecreateSections();
			SetSectPageSize();
			if(e.TerArg.PrintView) RepairTable();
			if(e.RtfInput==0 || e.RtfInput==1)
				{
				e.IsPortrait=e.TerSect[0].IsPortrait;
				e.CurLine=e.CurRow=e.CurCol=0;
				e.RepageBeginLine=0;
				if(e.TotalParaFrames==1) e.WrapAddLines=50;

				if(e.TerArg.PageMode)
					{
					// i is the partial repagination argument (2 above 500 frames, otherwise 30)
					// and is used only when FullRepage stays false.
					i=e.TotalParaFrames > 500 ? 2 : 30;
					// For example, 6000 lines with no frames, form fields or bullets gives a
					// partial repaginate with 30; a FieldId 9 font, any bulleted pfmt, or
					// TerFlags5 bit 16384 forces a full one.
					FullRepage=(e.BatchMode || e.TotalLines<5000) ? true : false;
					if(e.TotalParaFrames>500) FullRepage=false;
					if(!FullRepage) // we need special handling for form fields
						for(y=0; y<e.TotalFonts; ++y) if(e.TerFont[y].InUse && e.TerFont[y].FieldId==9)
							FullRepage=true;

					if(!FullRepage)	// we need special handling for bullets
						for(y=0; y<e.TotalPfmts; ++y) if(e.TerBlt[e.PfmtId[y].BltId].ls>0)
							FullRepage=true;

					if(True(e.TerFlags5 & 16384)) FullRepage=true;

					if(FullRepage)
						Repaginate(false, false, 0, true);
					else
						Repaginate(false, false, i, true);
					}
				else if(e.TerArg.WordWrap)
					{
					WordWrap(0, e.TotalLines);
					}

				// Any in-use frame from index 1 without flag 16384 sets repaginate, which triggers
				// TerRepaginate below.
				if(e.TerArg.PageMode)
					for(i=1; i<e.TotalParaFrames; ++i)
						if(e.ParaFrame[i].InUse && False(e.ParaFrame[i].flags & 16384))
							{
							repaginate=true;
							break;
							}

				}
			else
				{
				// Insert mode clamps CurLine into 0..TotalLines-1 and resets the column.
				if(!(e.CurLine<e.TotalLines)) e.CurLine=e.TotalLines-1;
				if(e.CurLine<0) e.CurLine=0;
				e.CurCol=0;
				}

			// Painting is suspended while header/footer view toggles and is restored afterwards;
			// this is skipped during undo.
			if((True(rtf.flags & 4096) || True(rtf.flags1 & RTFLAG1_HDR)) && (!e.ViewPageHdrFtr && e.TerArg.PageMode && False(e.TerFlags2 & 262144)) && !e.InUndo)
				{
				bool pe=e.PaintEnabled;
				e.PaintEnabled=false;
				ToggleViewHdrFtr();
				e.PaintEnabled=pe;
				}

			if(e.RtfInput==0 || e.RtfInput==1)
				{
				if(repaginate)
					{
					e.TerRepaginate(true);
					}
				if(e.ViewPageHdrFtr && e.TerArg.PageMode)
					{
					repaginate=false;
					// The loop scans only leading header/footer lines. CurLine goes to the first
					// line with pfmt flag 4096 that lacks LFLAG_HDRS, or later to such a line
					// whose previous line has flag 131072; repaginate here only marks the first
					// find.
					for(y=0; y<e.TotalLines; ++y)
						{
						if(True(e.PfmtId[e.text[y].pfmt].flags & 4096) && False(e.text[y].flags & LFLAG_HDRS))
							{
							if(!repaginate) e.CurLine=y;
							repaginate=true;
							if(y>0 && True(e.text[y-1].flags & 131072))
								{
								e.CurLine=y;
								break;
								}
							}
						if(False(e.PfmtId[e.text[y].pfmt].flags & PAGE_HDR_FTR))
							break;
						}
					}

				e.TerArg.modified=0;
				}

            if(e.RtfInput<2 && rtf.EnableTracking)
				e.TerEnableTracking(true, "", true, 0, tc.CLR_AUTO, 0, tc.CLR_AUTO);

            e.ToolBarFillStyles = true;

			UpdateToolBar(true);

			RequestPagination(true);

			// Clears the flag set by action 1.
			e.InRtfRead=false;
			dm("RTF_END - exit");
			break;

		case 7: 
			rtf=(tc.ClsRtf )data;

			// The first unused section slot is reused. If none is free, the array grows once, and
			// PrintError(128) is returned if it is still full.
			for(i=0; i<e.TotalSects; ++i) if(!e.TerSect[i].InUse) break;
			if(i==e.TotalSects)
				{
				if(!(e.TotalSects<e.MaxSects)) 
					{
					ExpandSectArray(-1); 
					if(!(e.TotalSects<e.MaxSects)) return PrintError(128, null);
					}
				++e.TotalSects;
				}
			e.TerSect[i]=rtf.sect.Copy();
			if(True(rtf.flags2 & RTF2_PAPER_SIZE) && !e.TerSect[i].IsPortrait)
				{
				SaveWidth=e.TerSect[i].PprWidth;
				e.TerSect[i].PprWidth=e.TerSect[i].PprHeight;
				e.TerSect[i].PprHeight=SaveWidth;
				}
			e.WrapSect=i;
			// WrapSect points at the new section while the group at the current GroupLevel imports
			// rtf.OutBuf.
			return ImportRtfTextLine(ref rtf.group[rtf.GroupLevel], rtf.OutBuf);

		case 4: 
			return ImportRtfTextLine(ref CurGroup, (string )data);

		case 6: 
			return ImportRtfPicture(ref CurGroup, pic);

        case 8:
            e.TerFont[obj.pict].ObjectType = obj.ObjectType;
            break;
        }
	return true;
	}
	//**************************************************************************
	internal bool DeleteRtfRow(tc.ClsRtf rtf, int row)
		{
		int PrevRow, CurCell;

		// Only a PrevRow above 0 has its NextRow cut to -1. The NextCell chain from FirstCell is
		// marked unused until an id of 0 or less is reached. The result is always true.
		PrevRow=e.TableRow[row].PrevRow;
		CurCell=e.TableRow[row].FirstCell;
		if(PrevRow>0) e.TableRow[PrevRow].NextRow=-1;
		e.TableRow[row].InUse=false;
		while(CurCell>0)
			{
			e.cell[CurCell].InUse=false;
			CurCell=e.cell[CurCell].NextCell;
			}

		return true;
		}

    }
}
