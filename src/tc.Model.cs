using System.Drawing;
using System.Drawing.Printing;

namespace CalvoTia.TE
{
	/// <summary>
	/// The document tables of the control whose element types the code never names: table cells,
	/// frames, sections, styles, reviewers, pages, drag objects and the control's arguments.
	/// </summary>
	internal partial class tc
	{
		/// <summary>A table cell (e.cell); cell 0 is never used.</summary>
		internal partial struct StrCell
		{
			internal bool InUse;
			internal uint flags;
			internal int border, row, level, x, width, FixWidth, margin, shading, TextAngle, ColSpan, RowSpan;
			internal int NextCell, PrevCell, ParentCell, FirstLine, LastLine;
			internal int LeftPad, RightPad, TopPad, BotPad;
			internal int[] BorderWidth;     // left, top, right, bottom
			internal Color[] BorderColor;
			internal Color BackColor;
		}

		/// <summary>Extra flags kept beside each cell (e.CellAux).</summary>
		internal partial struct StrCellAux
		{
			internal uint flags;
		}

		/// <summary>A screen frame (e.frame): the text area, a cell or a paragraph frame as painted.</summary>
		internal partial struct StrFrame
		{
			internal bool empty;
			internal int flags, flags1, border, level, sect, CellId, RowId, ParaFrameId;
			internal int x, y, width, height, ScrX, ScrY, ScrWidth, ScrHeight, SpaceLeft, LeftBorderWdth;
			internal int RowOffset, ScrFirstLine, ScrLastLine, PageFirstLine, PageLastLine;
			internal int[] BorderWidth;
		}

		/// <summary>A section (e.TerSect, ClsRtf.sect); distances in inches.</summary>
		internal partial struct StrSect
		{
			internal bool InUse, IsPortrait;
			internal uint flags;
			internal float LeftMargin, RightMargin, TopMargin, BotMargin, HdrMargin, FtrMargin, ColumnSpace;
			internal float PprWidth, PprHeight;
			internal PaperKind PprKind;
			internal int FirstLine, LineStep, LineSpace, columns, PageNumFmt, FirstPageNo, FirstPageBin, bin, flow;
			internal int border, BorderType, BorderOpts;
			internal Color BorderColor;
			internal int[] BorderWidth, BorderSpace;  // left, right, top, bottom

			internal StrSect Copy()
			{
				var s = this;
				if (BorderWidth != null) s.BorderWidth = (int[])BorderWidth.Clone();
				if (BorderSpace != null) s.BorderSpace = (int[])BorderSpace.Clone();
				return s;
			}
		}

		/// <summary>First and last line of a header or footer.</summary>
		internal partial struct StrHdrFtrLines
		{
			internal int FirstLine, LastLine;
		}

		/// <summary>Computed data of a section (e.TerSect1): page size in inches, header/footer lines.</summary>
		internal partial struct StrSect1
		{
			internal float PgWidth, PgHeight;
			internal StrHdrFtrLines hdr, ftr, fhdr, fftr, rhdr, rftr, lhdr, lftr;
		}

		/// <summary>A style sheet entry (e.StyleId).</summary>
		internal partial struct StrStyleId
		{
			internal bool InUse;
			internal string name, TypeFace;
			internal int type, flags, RtfIndex, next, FontFamily, TwipsSize, style, expand, CharScaleX, offset;
			internal int LeftIndentTwips, RightIndentTwips, FirstIndentTwips, ParaFlags, pflags, shading;
			internal int SpaceBefore, SpaceAfter, SpaceBetween, LineSpacing, OutlineLevel, BltId, TabId, RtfLs;
			internal Color TextColor, TextBkColor, UlineColor, ParaBkColor, ParaBorderColor;
		}

		/// <summary>A reviewer of tracked changes (e.reviewer); reviewer 0 is none.</summary>
		internal partial struct StrReviewer
		{
			internal string name;
			internal int RtfId, InsStyle, DelStyle;
			internal Color InsColor, DelColor;
		}

		/// <summary>A character tag (e.CharTag): bookmark or tagged text.</summary>
		internal partial struct StrCharTag
		{
			internal bool InUse;
			internal int type, next, AuxInt;
			internal string name, AuxText;
		}

		/// <summary>A page (e.PageInfo).</summary>
		internal partial struct StrPageInfo
		{
			internal int FirstLine, LastLine, TopSect, flags;
		}

		/// <summary>A hilighted rectangle recorded while painting (e.HlSeg).</summary>
		internal partial struct StrHlSeg
		{
			internal int x, y, width, height;
		}

		/// <summary>A picture whose painting waits for the text (e.PendPict).</summary>
		internal partial struct StrPendPict
		{
			internal int x, y, width, height, pict, count, LineNo;
		}

		/// <summary>A draggable object on the ruler or a picture (e.DragObj).</summary>
		internal partial struct StrDragObj
		{
			internal bool InUse;
			internal int type, id1, HotRectCount, ObjPointCount;
			internal RECT[] HotRect;
			internal Point[] ObjPoint;
		}

		/// <summary>Metrics of the current font (e.TerTextMet).</summary>
		internal partial struct TEXTMETRIC
		{
			internal int tmHeight, tmExternalLeading, tmAveCharWidth;
		}

		/// <summary>The arguments of the control (e.TerArg): by default word wrap and the ruler are on.</summary>
		internal partial class StrTerArg
		{
			internal bool WordWrap = true, PageMode, PrintView, FittedView, ReadOnly, ruler = true;
			internal string FontTypeFace = "Arial";
			internal int PointSize = 10, modified;
		}
	}
}
