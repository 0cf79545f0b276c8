/*
 * Reader-side helpers that turn parsed RTF group state into editor structures: paragraph frames,
 * paragraph format ids, paper kinds, character and paragraph defaults, and table rows and cells.
 * Each routine works on a tc.StrRtfGroup (usually the one at rtf.GroupLevel) and on shared editor
 * state in e, such as RtfParaFID, RtfParaFrameInfo, ParaFrame, text, TableRow and cell.
 * SetRtfParaFID decides the active frame id, and SetRtfParaId then stores that id in the line's
 * fid and format flags, so frame resolution has to run first for a line to pick up its frame.
 * CopyRtfRow relies on MergeRtfColCells to fold merged columns while it walks a row's cells.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using Microsoft.Win32;

namespace CalvoTia.TE
{
	internal partial class CRtfr : COp
	{
		/// <summary>
		/// Resolves the frame for this line in three stages: wrap and shape flags, then default
		/// width and x in twips, then claiming and filling a ParaFrame slot when a new frame block
		/// starts. Ends by mirroring e.RtfParaFID into group.ParaFID. Always returns true.
		/// </summary>
		internal bool SetRtfParaFID(int line, ref tc.StrRtfGroup group)
		{
			tc.ClsRtf rtf;
			tc.StrRtfParaFrameInfo info;
			int k, gl;
			int x = 0;
			bool PageAlign = false;

			rtf = group.rtf;
			// Bit 128 is cleared on entry and set again only when a new frame slot is filled, so
			// afterwards it tells whether this call created a frame.
			tc.ResetUintFlag(ref rtf.flags2, 128);
			// A group that already has gflags bit 1 skips all frame logic and simply takes the
			// current e.RtfParaFID.
			if (True(group.gflags2 & 1))
			{
			}
			else
			{
				if (True(group.gflags & 256) || True(group.gflags & 8388608))
				{
					// WrapType 1 sets frame flag 8192, and types 3 and 5 set 16384. Any other type
					// clears both, since 24576 = 8192 + 16384.
					if (group.shape.WrapType == 1) group.FrmFlags |= 8192;
					else if (group.shape.WrapType == 3) group.FrmFlags |= 16384;
					else if (group.shape.WrapType == 5) group.FrmFlags |= 16384; // tight
					else tc.ResetUintFlag(ref group.FrmFlags, 24576);

					// Only wrap types 3 and 5 reach the else branch.
					if (group.shape.WrapType != 3 && group.shape.WrapType != 5)
					{
					} // do not display since it would disturb text flow
					else
					{
						// Setting gflags bit 1 here also makes the width and alignment block below
						// skip this group.
						if(False(group.FrmFlags&PARA_FRAME_OBJECT)) 
						{ 
							group.gflags |= 1;
							group.FrmFlags |= 128;
							group.FrmFlags |= 131072;
							if ((group.shape.WrapType == 3 || group.shape.WrapType == 5)	// shapes with Z-order 0 go behind text
								&& group.shape.ZOrder == 0) 
							{
								// Writing -1 to both the shape and ParaFrameInfo keeps them equal,
								// so the later copy of shape.ZOrder carries the same value.
								group.shape.ZOrder = group.ParaFrameInfo.ZOrder = -1;
							}
						}
					}
					// Every group reaching this branch is marked as framed (bit 2), whatever its
					// wrap type.
					group.FrmFlags |= 2;
					if (True(group.gflags & 8388608))
					{
						// copy <shape> parameters
						group.ParaFrameInfo = new tc.StrRtfParaFrameInfo();
						group.ParaFrameInfo.x = group.shape.x;
						gl = group.HPageGroup;
						rtf.group[gl].ParaFrameInfo.x = group.shape.x;
						group.ParaFrameInfo.y = group.shape.y;
						group.ParaFrameInfo.width = group.shape.width;
						group.ParaFrameInfo.height = group.shape.height;
						group.ParaFrameInfo.ZOrder = group.shape.ZOrder;
						group.ParaFrameInfo.DistFromText = group.shape.DistFromText;
					}
				}
				else if (True(group.FrmFlags & PARA_FRAME_OBJECT))
					group.FrmFlags |= 16384;

				// rtf.flags bit 4096 records that a frame was requested while no frame id was
				// active.
				if (True(group.FrmFlags & 2) && e.RtfParaFID == 0)
					rtf.flags |= 4096;

				info = group.ParaFrameInfo;

				if (True(group.FrmFlags & 2) && False(group.gflags & 1))
				{
					// Usable width is the across-page paper size (height when landscape) minus
					// both margins. For example, 8.5 in with 1 in margins leaves 6.5 in before
					// conversion to twips.
					float pw = (rtf.sect.IsPortrait ? rtf.sect.PprWidth : rtf.sect.PprHeight);
					float PageWidth = pw - rtf.sect.LeftMargin - rtf.sect.RightMargin;
					PageWidth = InchesToTwips(PageWidth);
					// Page-aligned frames take x from the horizontal page group and make it
					// relative to the left margin. The raw page x is kept in x for OrgX.
					if (True(group.FrmFlags & 1) ||
						True(group.shape.FrmFlags & 1))
					{
						if (True(group.shape.FrmFlags & 1))
							group.FrmFlags |= 1;
						k = rtf.GroupLevel;
						gl = rtf.group[k].HPageGroup;
						x = rtf.group[gl].ParaFrameInfo.x;	// page x for \posx
						PageAlign = true;
						info.x = rtf.group[gl].ParaFrameInfo.x - (int)InchesToTwips(rtf.sect.LeftMargin);
					}
					// Without an explicit width, and without flag 256, right or center alignment
					// (flags 4 or 8, mask 12) gets the full text width. Otherwise the width runs
					// from info.x to the paper's right edge, with a floor of 360 twips. Flag 16
					// marks the width as defaulted.
					if (info.width == 0 && False(group.FrmFlags & 256))
					{
						// use column width
						if (True(group.FrmFlags & 12))
							info.width = (int)PageWidth;
						else info.width = (int)PageWidth + (int)InchesToTwips(rtf.sect.RightMargin) - info.x;
						if (info.width < 360) info.width = 360;	// 0x168=0.25in
						group.FrmFlags |= 16;
					}
					// Right alignment puts x at PageWidth - width, and flag 8 halves that to
					// center the frame. For example, with PageWidth 9360 and width 3000, x is
					// 6360, or 3180 when centered.
					if (True(group.FrmFlags & 12))
					{
						info.x = (int)PageWidth - info.width;
						if (!(info.width > 0))
							info.x = (int)PageWidth;
						if (True(group.FrmFlags & 8))
							info.x /= 2;
					}
				}
				// if HPageGroup or the <shape> used a different x, then this block is for incoming image
				if ((IsSameRtfParaFrame(info, e.RtfParaFrameInfo) == false || True(rtf.flags & 64))
					&& (rtf.InitialParaFID == 0 || line == rtf.FirstLine))
				{
					// This branch runs only at the start of a block (InitialParaFID 0, or the
					// block's first line), when the geometry differs or rtf.flags bit 64 forces
					// it. Zeroing the id lets the slot-filling block below claim a new frame.
					e.RtfParaFID = 0;	// do not use picture from previous block
					rtf.InitialParaFID = 0;
					e.PrevRtfParaFrameInfo = e.RtfParaFrameInfo;
					e.RtfParaFrameInfo = info;	// useful if image is ignored until \ql, \qc, \qr
					// Clearing bit 64 makes a forced restart happen only once.
					rtf.flags = tc.ResetUintFlag(ref rtf.flags, 64);
				}
				// A group not marked as framed (bit 2) never keeps a frame id.
				if (False(group.FrmFlags & 2))
					e.RtfParaFID = 0;		// do not use para frame

				// set ParaFrame from RtfParaFrameInfo
				// this applies IF para frame data is available in RtfParaFrameInfo
				if (False(e.RtfParaFID) && True(group.FrmFlags & 2))
				{
					// Only a positive slot from GetParaFrameSlot is filled. gl is reused here as
					// scratch.
					if ((e.RtfParaFID = gl = GetParaFrameSlot()) > 0)
					{
						e.ParaFrame[e.RtfParaFID].InUse = true;
						e.ParaFrame[e.RtfParaFID].x = e.RtfParaFrameInfo.x;
						// OrgX holds the page-absolute x for page-aligned frames, and otherwise
						// the same margin-relative x.
						e.ParaFrame[e.RtfParaFID].OrgX = PageAlign ? x : e.RtfParaFrameInfo.x;
						e.ParaFrame[e.RtfParaFID].GroupX = e.RtfParaFrameInfo.x;
						e.ParaFrame[e.RtfParaFID].ParaY = e.RtfParaFrameInfo.y;
						e.ParaFrame[e.RtfParaFID].GroupY = e.RtfParaFrameInfo.y;
						e.ParaFrame[e.RtfParaFID].OrgY = e.RtfParaFrameInfo.y;
						e.ParaFrame[e.RtfParaFID].width = e.RtfParaFrameInfo.width;
						e.ParaFrame[e.RtfParaFID].height = e.RtfParaFrameInfo.height;
						// The minimum height starts equal to the requested height.
						e.ParaFrame[e.RtfParaFID].MinHeight = e.RtfParaFrameInfo.height;
						e.ParaFrame[e.RtfParaFID].ZOrder = e.RtfParaFrameInfo.ZOrder;
						e.ParaFrame[e.RtfParaFID].DistFromText = e.RtfParaFrameInfo.DistFromText;
						e.ParaFrame[e.RtfParaFID].BackColor = Color.White;
						e.ParaFrame[e.RtfParaFID].flags = group.FrmFlags;
						e.ParaFrame[e.RtfParaFID].flags2 = group.FrmFlags2;
						e.ParaFrame[e.RtfParaFID].TextLine = line;
						e.ParaFrame[e.RtfParaFID].LineColor = Color.Black;
						e.ParaFrame[e.RtfParaFID].TextAngle = group.TextAngle;
						// The mask 8388609 is 8388608 | 1. Such groups get TextBoxMargin (with -1
						// read as 0) only when frame flag 128 is set, and 0 otherwise. All other
						// groups use BorderMargin.
						if (True(group.gflags & 8388609))
						{
							if (True(e.ParaFrame[e.RtfParaFID].flags & 128))
							{
								e.ParaFrame[e.RtfParaFID].margin = (group.TextBoxMargin == -1 ? 0 : group.TextBoxMargin);
							}
							else e.ParaFrame[e.RtfParaFID].margin = 0;
						}
						else
						{
							e.ParaFrame[e.RtfParaFID].margin = group.BorderMargin;
						}

						// Shape flags are OR-ed in, and the shape's line and fill settings replace
						// the white background and black line set just above.
						if (True(group.gflags & 8388608))
						{
							// override defaults with <shape> parameters
							e.ParaFrame[e.RtfParaFID].flags |= group.shape.FrmFlags;
							e.ParaFrame[e.RtfParaFID].flags2 |= group.shape.FrmFlags2;
							e.ParaFrame[e.RtfParaFID].LineWdth = group.shape.LineWdth;
							e.ParaFrame[e.RtfParaFID].LineColor = group.shape.LineColor;
							e.ParaFrame[e.RtfParaFID].BackColor = group.shape.BackColor;
							e.ParaFrame[e.RtfParaFID].FillPattern = group.shape.FillPattern;
						}
						rtf.flags2 |= 128;
					}
				}
			}
			// This runs even when frame logic was skipped, so the group always mirrors the current
			// frame id.
			group.ParaFID = e.RtfParaFID;
			if (e.RtfCurCellId > 0)
			{
				bool PrevCell = false;
				// The previous line counts as a plain cell line when it has a cell id and no frame
				// id.
				if (e.CurLine > 0 && e.text[e.CurLine - 1].cid > 0 && e.text[e.CurLine - 1].fid == 0)
					PrevCell = true;
				if (PrevCell && e.ParaFrame[e.RtfParaFID].pict == 0)	// this improves shape.rtf
					group.ParaFID = e.RtfParaFID = 0;	// do not use frame since it disturbs placement
			}
			return true;
		}

		/// <summary>
		/// Builds the paragraph format for a line from the group's indents, spacing, colors, tabs,
		/// list and frame state. It stores the id returned by NewParaId2 in e.text[line].pfmt and
		/// always returns true.
		/// </summary>
		internal bool SetRtfParaId(int line, ref tc.StrRtfGroup group)
		{
			int TabId, BltId, BorderSpace, pflags;
			tc.ClsRtf rtf = group.rtf;
			tc.StrPfmt pfmt;

			TabId = NewTabId(0, group.tab);
			// A list override replaces group.blt with a fresh bullet of NumberType 5. The RTF list
			// number is mapped through rtf.XlateLs, and a hidden list is made on first use so
			// later paragraphs with the same number share it.
			if (group.RtfLs > 0)
			{
				group.flags |= 8;
				group.blt = new tc.StrBlt().init();
				group.blt.NumberType = 5;
				if (rtf.XlateLs[group.RtfLs] == 0)
					rtf.XlateLs[group.RtfLs] = MakeRtfHiddenList(rtf);
			}
			// A bullet id is made when the mapped list is positive or flag 8 is set. Otherwise
			// BltId is 0 and flag 8 is cleared.
			group.blt.ls = rtf.XlateLs[group.RtfLs];
			if (group.blt.ls > 0 || True(group.flags & 8))
			{
				group.blt.lvl = group.ListLvl;
				BltId = NewBltId(0, group.blt);
			}
			else
			{
				BltId = 0;
				tc.ResetUintFlag(ref group.flags, 8);
			}

			e.text[line].tabw = null;
			e.text[line].fid = e.RtfParaFID;
			// TableInFrame is cleared for any paragraph outside a frame.
			if (e.RtfParaFID == 0) rtf.TableInFrame = false;

			pflags = group.pflags;
			// pflags bit 1 marks a framed paragraph, and bit 2 marks a paragraph in a table cell.
			if (True(e.RtfParaFID)) pflags |= 1;
			if (True(e.text[line].cid)) pflags |= 2;
			// A zero BorderMargin gives a border space of 20 twips.
			BorderSpace = (group.BorderMargin == 0 ? 20 : group.BorderMargin);

			pfmt = new tc.StrPfmt();
			pfmt.LeftIndentTwips = group.LeftIndent;
			pfmt.RightIndentTwips = group.RightIndent;
			// Flow mode 2 replaces the normal indents with the flow-specific ones.
			if (group.flow == 2)
			{
				pfmt.LeftIndentTwips = group.LeftIndentFlow;
				pfmt.RightIndentTwips = group.RightIndentFlow;
			}
			pfmt.FirstIndentTwips = group.FirstIndent;
			pfmt.TabId = TabId;
			pfmt.BltId = BltId;
			pfmt.StyId = group.ParaStyId;
			pfmt.shading = group.ParShading;
			pfmt.pflags = pflags;
			pfmt.SpaceBefore = group.SpaceBefore;
			pfmt.SpaceAfter = group.SpaceAfter;
			pfmt.SpaceBetween = group.SpaceBetween;
			pfmt.LineSpacing = group.LineSpacing;
			pfmt.BkColor = group.ParaBkColor;
			pfmt.BorderColor = group.ParaBorderColor;
			pfmt.BorderSpace = BorderSpace;
			pfmt.flow = group.flow;
			pfmt.flags = group.flags;
			e.text[line].pfmt = NewParaId2(0, pfmt);

			return true;
		}

		/// <summary>
		/// Compares the six geometry fields one by one. Any difference counts as a new frame in
		/// SetRtfParaFID.
		/// </summary>
		private bool IsSameRtfParaFrame(tc.StrRtfParaFrameInfo frame1, tc.StrRtfParaFrameInfo frame2)
		{
			if (frame1.x != frame2.x) return false;
			if (frame1.y != frame2.y) return false;
			if (frame1.width != frame2.width) return false;
			if (frame1.height != frame2.height) return false;
			if (frame1.ZOrder != frame2.ZOrder) return false;
			if (frame1.DistFromText != frame2.DistFromText) return false;

			return true;
		}

		/// <summary>
		/// Converts the section paper size from inches to twips and writes the matched kind into
		/// rtf.sect.PprKind.
		/// </summary>
		internal bool SetRtfSectPaperSize(tc.ClsRtf rtf)
		{
			// use adjusted sizes
			return SetRtfPaperSize(rtf, (int)InchesToTwips(rtf.sect.PprWidth), (int)InchesToTwips(rtf.sect.PprHeight), out rtf.sect.PprKind);
		}

		/// <summary>
		/// The document paper size is already in twips. The matched kind goes to e.PprKind.
		/// </summary>
		internal bool SetRtfDocPaperSize(tc.ClsRtf rtf)
		{
			bool ret = SetRtfPaperSize(rtf, rtf.PaperWidth, rtf.PaperHeight, out PaperKind PprKind);
			e.PprKind = PprKind;
			return ret;
		}

		/// <summary>
		/// Matches a size against Letter, Legal, A4, Tabloid and No. 10 envelope in either
		/// orientation, allowing less than 10 twips of difference. For example, 12245 x 15835
		/// matches Letter. Other positive sizes stay Custom and set rtf.ApplyPaperSize, while zero
		/// or negative sizes stay Custom without it. Always returns true.
		/// </summary>
		internal bool SetRtfPaperSize(tc.ClsRtf rtf, int width, int height, out PaperKind PprKind)
		{
			// width and height are in twips
			// US Letter (612pt = 12240twips, 792 = 15840)

			PprKind = PaperKind.Custom;
			if (Math.Abs(width - 12240) < 10 && Math.Abs(height - 15840) < 10) PprKind = PaperKind.Letter;
			else if (Math.Abs(width - 15840) < 10 && Math.Abs(height - 12240) < 10) PprKind = PaperKind.Letter;
			else if (Math.Abs(width - 12240) < 10 && Math.Abs(height - 20160) < 10) PprKind = PaperKind.Legal;
			else if (Math.Abs(width - 20160) < 10 && Math.Abs(height - 12240) < 10) PprKind = PaperKind.Legal;
			else if (Math.Abs(width - 11909) < 10 && Math.Abs(height - 16834) < 10) PprKind = PaperKind.A4;
			else if (Math.Abs(width - 16834) < 10 && Math.Abs(height - 11909) < 10) PprKind = PaperKind.A4;
			else if (Math.Abs(width - 24480) < 10 && Math.Abs(height - 15840) < 10) PprKind = PaperKind.Tabloid;
			else if (Math.Abs(width - 15840) < 10 && Math.Abs(height - 24480) < 10) PprKind = PaperKind.Tabloid;
			else if (Math.Abs(width - 5940) < 10 && Math.Abs(height - 13680) < 10) PprKind = PaperKind.Number10Envelope;
			else if (Math.Abs(width - 13680) < 10 && Math.Abs(height - 5940) < 10) PprKind = PaperKind.Number10Envelope;
			else if (width > 0 && height > 0)
			{
				PprKind = PaperKind.Custom;
				rtf.ApplyPaperSize = true;
			}

			return true;
		}

		// defaults for null font
		internal bool SetRtfFontDefault(tc.ClsRtf rtf, tc.StrRtfGroup[] group)
		{
			// Resets the character attributes of the group at the current nesting level.
			int k = rtf.GroupLevel;

			group[k].TypeFace = "";
			group[k].PointSize2 = 0;

			// The default color comes from font 0. Black becomes CLR_AUTO when RtfInput is below
			// 2.
			group[k].TextColor = e.TerFont[0].TextColor;
			if (e.RtfInput < 2 && group[k].TextColor == Color.Black)
				group[k].TextColor = tc.CLR_AUTO;
			group[k].TextBkColor = tc.CLR_WHITE;
			group[k].UlineColor = tc.CLR_AUTO;	// default is previous color
			// save paragraph footnote append for \pard in \pntext. Footnote is restored in \par
			group[k].style &= FNOTEALL;
			group[k].StyleOff = 0;
			group[k].CharStyId = 1;		// normal
			group[k].CharSet = 1;		// Ansi, RTF default is \ansi
			group[k].CharType = 0;
			group[k].TypeFaceDB = "";
			group[k].FontFamilyDB = "";
			group[k].CharSetDB = 0;
			group[k].TypeFaceHi = "";
			group[k].FontFamilyHi = "";
			group[k].CharSetHi = 0;
			group[k].AuxId = 0;

			group[k].lang = rtf.lang;	// same as input document

			group[k].offset = 0;	// superscript, subscript
			group[k].expand = 0;
			group[k].CharScaleX = 0;	// horizontal scaling percent
			group[k].rtlch = false;
			group[k].CharFlow = 0;
			// This clears an editor-wide flag, not only the group's own value.
			e.RtfUsesCharFlow = false;
			group[k].caps = false;
			tc.ResetUintFlag(ref group[k].gflags, 4096);
			group[k].CharBkPat = 0;
			// Pattern colors track the text colors, so IsRtfPlainFont still treats the group as
			// plain.
			group[k].CharPatFC = group[k].TextColor;
			group[k].CharPatBC = group[k].TextBkColor;
			// Revision marks survive only when RtfInput is at least 2 and change tracking is on.
			if (e.RtfInput < 2 || e.TrackChanges == false)
			{ // from saved input, remove changebar			
				group[k].revised = false;
				group[k].deleted = false;
			}
			group[k].StyleMask = int.MaxValue;
			group[k].CharMask = int.MaxValue;

			return true;
		}

		// para format id reuse fails when font present
		internal bool IsRtfPlainFont(tc.ClsRtf rtf, ref tc.StrRtfGroup group)
		{
			// Returns true only when the group still matches the defaults set by SetRtfFontDefault
			// on these fields. Any typeface, size, color, style, charset or language change
			// returns false.
			if (group.TypeFace.Length > 0) return false;
			if (group.PointSize2 != 0) return false;
			if (group.TextColor != e.TerFont[0].TextColor && group.TextColor != tc.CLR_AUTO) return false;
			if (group.TextBkColor != tc.CLR_WHITE) return false;
			if (group.UlineColor != tc.CLR_AUTO) return false;
			if (True(group.style & FNOTENONE)) return false;
			if (group.CharStyId != 1) return false;
			if (group.CharSet != 1) return false;
			if (group.AuxId != 0) return false;
			if (group.lang != rtf.lang) return false;
			if (group.offset != 0) return false;
			if (group.CharBkPat != 0) return false;
			if (group.CharPatFC != group.TextColor) return false;
			if (group.CharPatBC != group.TextBkColor) return false;
			return true;
		}

		// defaults for \pard
		internal bool SetRtfParaDefault(tc.ClsRtf rtf, tc.StrRtfGroup[] group)
		{
			// Resets the paragraph attributes of the group at the current nesting level.
			int k = rtf.GroupLevel;
			int i, mask;
			bool FootNote = True(group[k].style & FNOTEALL);

			// retain table properties until \intbl, but not footnote
			if (rtf.InitialCell == 0 && !FootNote &&	// InitialCell=0 means that this is a continuation block, eg encap3.rtf
				False(group[k].gflags & STYLE_RTF_NEST)) // resistance.rtf
			{
				// Table membership is dropped only when InitialCell is 0, the group is not a
				// footnote, and it is not a nested style.
				group[k].InTable = false;
			}

			// Cell flow is reset only once the paragraph is outside a table.
			if (!group[k].InTable) rtf.CellFlow = 0;
			group[k].LeftIndent = 0;
			group[k].RightIndent = 0;
			group[k].LeftIndentFlow = 0;
			group[k].RightIndentFlow = 0;
			group[k].FirstIndent = 0;
			// Flags start from e.RtfInHdrFtr, so header and footer marking survives the reset.
			group[k].flags = e.RtfInHdrFtr;
			group[k].ParaBorderColor = tc.CLR_AUTO;
			group[k].flow = 0;
			group[k].tab.count = 0;
			group[k].BorderMargin = 0;
			group[k].ParShading = 0;
			group[k].CellShading = 0;
			group[k].CellPatBC = tc.CLR_WHITE;
			group[k].CellPatFC = Color.Black;
			group[k].CellBorderType = tc.BRD_OPTION_DEFAULT;
			group[k].CellColSpan = 1;
			group[k].SpaceBefore = 0;	// spcb, spca, spbc, spl twips
			group[k].SpaceAfter = 0;
			group[k].SpaceBetween = 0;
			group[k].LineSpacing = 0;
			group[k].ParaBkColor = tc.CLR_WHITE;
			group[k].RtfLs = 0;		// RTF_LISTOVERRIDE
			group[k].ListLvl = 0;	// RTF_LISTOVERRIDE
			// Footnote paragraphs keep their style and outline level.
			if (!FootNote) group[k].ParaStyId = 0;	// 0=Normal
			if (False(rtf.flags1 & RTFLAG1_SSNEST) && !FootNote)
				group[k].level = e.RtfInitLevel;	// outline level (0-9)
			// these bits indicate that style values are to used unless \pard also appears
			// \pard cancels style value and uses no value here or in TWIPS

			mask = PFLAG_STYLES;
			// Clears the PFLAG_STYLES bits. The True() result is discarded.
			True(group[k].pflags &= ~mask);
			if (rtf.SetWidowOrphan)
				group[k].pflags |= PARA_ORPHANS;
			// these reset position frame data
			if (rtf.InitialParaFID == 0 && False(group[k].gflags & 33554436) && !FootNote)
			{
				// The frame state is kept when the previous line is a cell line for which LineInfo
				// reports no bit 32.
				bool PrevCell = e.CurLine > 0 && e.text[e.CurLine - 1].cid > 0 && !LineInfo(e.CurLine - 1, 32);
				if (!PrevCell)      // table-box4.rtf
				{
					group[k].ParaFrameInfo = new tc.StrRtfParaFrameInfo();
					group[k].FrmFlags = 0;
					group[k].TextBoxMargin = 0;
					group[k].ParaFID = 0;
					group[k].TextAngle = 0;
					tc.ResetUintFlag(ref group[k].gflags, STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
				}
			}

			// All 19 border width and color entries are reset.
			for (i = 0; i < 19; i++) 
			{ 
				group[k].BorderWidth[i] = 0; 
				group[k].BorderColor[i] = tc.CLR_AUTO;	
			}
			return true;
		}

		/// <summary>
		/// Fits a row flagged 2097152 to its nonzero PrefWidth after summing cell widths along the
		/// NextCell chain. Growth goes to the last cell. A shortfall comes from the last cell when
		/// it is wider than the shortfall, and otherwise every cell is scaled by MulDiv with
		/// PrefWidth over the total. For example, cells 2000 and 3000 with PrefWidth 6000 make the
		/// last cell 4000, and with PrefWidth 2500 they make it 500. Always returns true.
		/// </summary>
		internal bool SetRowPrefWidth(tc.ClsRtf rtf, int row)
		{
			int c;
			int first = 0;
			int w = 0;
			int last = 0;

			if (True(e.TableRow[row].flags & 2097152) && e.TableRow[row].PrefWidth != 0)
			{
				first = last = c = e.TableRow[row].FirstCell;
				while (c > 0)
				{
					w += e.cell[c].width;
					last = c;
					c = e.cell[c].NextCell;
				}
				if (w <= 0) return true;
				int d = e.TableRow[row].PrefWidth - w;
				if (d == 0) return true;

				if (d > 0)
				{
					e.cell[last].width += d;
				}
				else
				{
					if (e.cell[last].width > -d) e.cell[last].width += d;
					else
					{ // reduce all cells
						c = first;
						while (c > 0)
						{
							e.cell[c].width = MulDiv(e.cell[c].width, e.TableRow[row].PrefWidth, w);
							c = e.cell[c].NextCell;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Starts the next table row as a copy of the current row, reusing its NextRow slot when
		/// positive and allocating one otherwise. It copies the row's cells, folds flag-4 cells
		/// into their predecessors, and leaves RtfCurCellId on the first new cell and RtfLastCellX
		/// on the last.
		/// </summary>
		internal bool CopyRtfRow(tc.ClsRtf rtf, tc.StrRtfGroup[] group, int CurGroup)
		{
			if (True(rtf.flags & (tc.RTF.SKIPPINGTBL | tc.RTF.TRUNCTABLE)))
				return true;	// not any rows here
			int x, c, r, ac;
			bool PastingColumn;

			if (!(e.RtfCurRowId > 0))
				return SetRtfRowDefault(rtf, group, CurGroup);// text before first cell-\row, e.g. Word-2000 form fields

			r = e.TableRow[e.RtfCurRowId].NextRow;
			// When a column paste has no following row, reading is suspended instead of creating
			// rows.
			if(rtf.PastingColumn && r<=0 && rtf.InitTblCol>=0) {
				rtf.SuspendReading = true;	// avoid out-of-memory during copy paste
				return true;
			}
			if (r <= 0 && (r = GetTableRowSlot()) < 0)
			{
				PrintError(112, "CopyRtfRow");
				rtf.flags |= tc.RTF.SKIPPINGTBL;
				return true;
			}
			ac = e.RtfCurRowId;
			e.RtfCurRowId = r;
			PastingColumn = rtf.PastingColumn && rtf.InitTblCol >= 0 &&
				True(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW);

			if (!PastingColumn)
			{ // normal
				// In the normal case the new row is linked after the current one and ends the
				// chain with -1. Flags 49152 are cleared, and the aux entry is marked virtual and
				// finalized.
				e.TableRow[r] = e.TableRow[ac].Copy();	// copy all ints from previous row to this new row
				e.TableAux[r] = e.TableAux[ac];
				e.TableRow[ac].NextRow = r;
				e.TableRow[r].PrevRow = ac;
				e.TableRow[r].NextRow = -1;
				e.TableRow[r].flags = tc.ResetUintFlag(ref e.TableRow[r].flags, 49152);
				tc.ResetUintFlag(ref e.TableAux[r].flags, tc.TBLAUX.REFRESHCONTPTR);
				e.TableAux[r].flags |= tc.TBLAUX.VIRTUAL | tc.TBLAUX.FINALIZED;
			}	// otherwise append columns to existing row in TableRow[]

			// some RTF does not set \cellx at row beginning, e.g. lvl5020.rtf
			x = e.TableRow[ac].FirstCell;	// same as group[CurGroup].rtfrow
			// Leading cells flagged 1024 are skipped. If all of them are flagged, the walk falls
			// back to the first cell.
			while (x > 0 && True(e.cell[x].flags & 1024))
				x = e.cell[x].NextCell;
			if (!(x > 0))
				x = e.TableRow[ac].FirstCell;

			int last;
			if(PastingColumn)
			{
				// For a column paste, InitTblCol 0 inserts new cells at the front. Otherwise the
				// walk moves ColSpan-aware to the InitTblCol-th existing cell.
				if (rtf.InitTblCol == 0) last = -1;	// no cells -> insert, not append
				else
				{ // find last cell
					int i = rtf.InitTblCol;
					last = e.TableRow[r].FirstCell;
					while (i > 1 && e.cell[last].NextCell > 0)
					{ i -= e.cell[last].ColSpan; last = e.cell[last].NextCell; }
				}
			}
			else { last = e.TableRow[r].LastCell = e.TableRow[r].FirstCell = -1; }
			e.RtfLastCellX = e.RtfCurCellId = 0;
			while (x > 0 && False(e.cell[x].flags & 1024))
			{
				// A failed cell allocation truncates the table, and parsing continues.
				if ((c = GetCellSlot(false)) <= 0)
				{
					PrintError(101, "CopyRtfRow");
					rtf.flags |= tc.RTF.TRUNCTABLE;
					return true;
				}

				CopyCell(x, c);
				e.cell[c].row = r;
				// Spans restart at 1 on the copy, since merged columns are folded again through
				// MergeRtfColCells.
				e.cell[c].ColSpan = e.cell[c].RowSpan = 1;
				tc.ResetUintFlag(ref e.CellAux[c].flags, CLAUX_RTF_CELL);
				if (e.cell[c].level > 0) tc.ResetUintFlag(ref e.cell[c].flags, 4);
				InsertCell(c, last, r, 'A');
				last = c;

				if (e.RtfCurCellId == 0)
					e.RtfCurCellId = c;
				e.RtfLastCellX = c;	// \cellxN
				// A flag-4 source cell is merged into its preceding source cell, and the walk
				// continues from the cell after it.
				if (True(e.cell[x].flags & 4)) x = MergeRtfColCells(rtf, x);
				else x = e.cell[x].NextCell;
			}

			// A column paste records which cell later cells go after. Otherwise InitTblCol -1 ends
			// column-paste mode.
			if (rtf.PastingColumn && rtf.InitTblCol >= 0 &&
				True(e.TableRow[ac].flags & LFLAG_RTF_ROW))
			{
				if (e.RtfCurCellId > 0 && e.cell[e.RtfCurCellId].PrevCell > 0)
					rtf.InsertAftCell = e.cell[e.RtfCurCellId].PrevCell;
				else
					rtf.InsertAftCell = e.TableRow[ac].LastCell;

			}
			else rtf.InitTblCol = -1;
			rtf.PrevCellX = 0;

			return true;
		}

		/// <summary>
		/// Removes CurCell from its row by folding it into the previous cell. The previous cell
		/// gains CurCell's width, one more ColSpan, and its right-side border (bit 8, index 3).
		/// Each text line of the previous cell loses its trailing cell character after its tags are
		/// moved, and CurCell's lines are reassigned to that cell, so the merged text forms one
		/// cell. After DelCell it returns the next cell, so callers can continue their walk.
		/// </summary>
		internal int MergeRtfColCells(tc.ClsRtf rtf, int CurCell)
		{
			int i;
			int prev = e.cell[CurCell].PrevCell;
			int next = e.cell[CurCell].NextCell;
			int r = e.cell[CurCell].row;

			if (prev > 0)
			{
				e.cell[prev].NextCell = next;
				e.cell[prev].width += e.cell[CurCell].width;
				e.cell[prev].ColSpan++;
				tc.ResetUintFlag(ref e.cell[prev].border, 8);
				e.cell[prev].border |= (e.cell[CurCell].border & 8);
				e.cell[prev].BorderWidth[3] = e.cell[CurCell].BorderWidth[3];
				e.cell[prev].BorderColor[3] = e.cell[CurCell].BorderColor[3];
			}
			if(next > 0) e.cell[next].PrevCell = prev;
			// The row's LastCell moves back when the removed cell was last.
			if (e.TableRow[r].LastCell == CurCell) e.TableRow[r].LastCell = prev;

			for (i = 0; i < e.TotalLines; i++)
			{
				if (e.text[i].cid == prev)
				{
					int len = e.text[i].len;
					if (len > 0 && e.text[i].txt[len - 1] == e.CellChar)	// move ending cell char of cell
					{
						TransferTags(i, len - 1);
						LineAlloc(i, len, len - 1);
					}
				}
				if(e.text[i].cid == CurCell) e.text[i].cid = prev;
			}
			DelCell(CurCell);
			return next;
		}
	}
}
