/*
 * Holds the state shared by the worker objects, set up by field initializers when a Tern is
 * constructed. Tables whose entries must carry their own arrays or objects (lines, sections,
 * cells, frames, drag objects) are filled through Fill, while the other tables keep default
 * elements. The Total counters mostly start at 1 against table lengths of 5 to 100. MsgString
 * comes from NewMsgString, so every message index below 250 reads a string and never null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// The state of the control that the worker objects read and write as e.X: the document tables
	/// (allocated here with room for a start, grown by their own functions), the window, paint and
	/// mouse state, and the reader's state. An empty document has one line, font, paragraph format
	/// and section.
	/// </summary>
	public partial class Tern
	{
		// Values the code reads through the control. The paragraph mark is 21: the reader tests a line
		// that "only contains a CR" and a lone header paragraph by that code.
		internal readonly char ParaChar = '\x15', CellChar = '\x0b';
		internal readonly int PICT_OBJECT = 8, PICT_CONTAINER = 12;
		internal readonly int FIELD_MERGEFIELD = 20, FIELD_UPDATEDFIELDS = 21;
		internal readonly int ERR_RTF_TOO_MANY_NESTED_GROUP = 130;
		internal string BreakChars = "";
		/// <summary>
		/// TerSplitLine reports a line-limit failure with entry 88 of this table, and PrintError
		/// shows it as "Error 86: Too many lines".
		/// </summary>
		internal string[] MsgString = NewMsgString();

		// Document tables
		internal tc.ClsLinePtr[] text = Fill(100, i => new tc.ClsLinePtr { txt = new char[0] });
		/// <summary>
		/// TotalLines 1 matches the 100-slot line table, whose entries all start with an empty txt.
		/// CurLine &lt; TotalLines is how WordWrap and UpdateToolBar tell whether the cursor is in
		/// the document.
		/// </summary>
		internal int TotalLines = 1, CurLine, CurCol, CurRow, BeginLine, WrapSect;
		/// <summary>
		/// Both tables are indexed by the same character format id. WrapUnit takes line heights
		/// from PrtFont, and WrapCharWidth reads caps and hidden styles from TerFont. MaxFonts
		/// keeps their length of 20.
		/// </summary>
		internal tc.StrFont[] TerFont = new tc.StrFont[20], PrtFont = new tc.StrFont[20];
		internal int TotalFonts = 1, MaxFonts = 20, CurFmtId, InputFontId = -1, FootnoteRestFont, OverhangFont = -1;
		/// <summary>
		/// Indexed by a line's pfmt. WrapUnit subtracts LeftIndent and RightIndent of this entry
		/// from the wrap width.
		/// </summary>
		internal tc.StrPfmt[] PfmtId = new tc.StrPfmt[20];
		internal int TotalPfmts = 1, CurPfmt;
		internal tc.StrTab[] TerTab = new tc.StrTab[10];
		internal tc.StrBlt[] TerBlt = new tc.StrBlt[10];
		internal int TotalTabs = 1, TotalBlts = 1;
		internal Dictionary<int, string> PictAlt = new Dictionary<int, string>(), PictLink = new Dictionary<int, string>();
		/// <summary>
		/// UpdateToolBar lists the names of entries 0 .. TotalSID-1 whose InUse is set.
		/// </summary>
		internal tc.StrStyleId[] StyleId = new tc.StrStyleId[20];
		internal int TotalSID = 1, CurSID = -1;
		internal tc.StrList[] list = new tc.StrList[10];
		internal tc.StrListOr[] ListOr = new tc.StrListOr[10];
		internal int TotalLists = 1, TotalListOr = 1;
		/// <summary>
		/// Only slot 0 is InUse. Every slot starts as portrait Letter paper of 8.5 by 11 with
		/// margins of 1 and header and footer margins of 0.5, plus four border widths and spaces.
		/// </summary>
		internal tc.StrSect[] TerSect = Fill(5, i => new tc.StrSect { InUse = i == 0, IsPortrait = true, PprKind = PaperKind.Letter,
			PprWidth = 8.5f, PprHeight = 11f, LeftMargin = 1, RightMargin = 1, TopMargin = 1, BotMargin = 1, HdrMargin = 0.5f, FtrMargin = 0.5f,
			LineStep = 1, columns = 1, BorderWidth = new int[4], BorderSpace = new int[4] });
		internal tc.StrSect1[] TerSect1 = Fill(5, i => new tc.StrSect1 { PgWidth = 8.5f, PgHeight = 11f });
		/// <summary>
		/// MaxSects equals the length of TerSect and TerSect1.
		/// </summary>
		internal int TotalSects = 1, MaxSects = 5;
		internal bool IsPortrait = true;
		internal PaperKind PprKind = PaperKind.Letter;
		internal tc.StrPageInfo[] PageInfo = new tc.StrPageInfo[10];
		internal int TotalPages = 1, CurPage, FirstFramePage, FirstPage2Frame;
		internal tc.StrParaFrame[] ParaFrame = new tc.StrParaFrame[10];
		internal int TotalParaFrames = 1;
		internal tc.StrTableRow[] TableRow = new tc.StrTableRow[20];
		internal tc.StrTableAux[] TableAux = new tc.StrTableAux[20];
		internal int TotalTableRows = 1;
		internal tc.StrCell[] cell = Fill(20, i => new tc.StrCell { BorderWidth = new int[4], BorderColor = new Color[4] });
		internal tc.StrCellAux[] CellAux = new tc.StrCellAux[20];
		internal int TotalCells = 1, FirstFreeCellId;
		/// <summary>
		/// GetReviewerSlot grows this table by 10 once TotalReviewers reaches its length.
		/// TerEnableTracking matches names case-insensitively over slots 0 .. TotalReviewers-1, and
		/// its chosen slot goes into TrackRev.
		/// </summary>
		internal tc.StrReviewer[] reviewer = new tc.StrReviewer[10];
		internal int TotalReviewers = 1, TrackRev;
		/// <summary>
		/// Stays null until TerEnableTracking stamps it with the current time.
		/// </summary>
		internal tc.ClsDateTime TrackTime;
		internal bool TrackChanges;
		internal tc.StrCharTag[] CharTag = new tc.StrCharTag[20];

		// Document properties
		internal string DocName = "", UserDir = "", LinkPictDir = "", FootnoteRest = "", TempString = "";
		/// <summary>
		/// With 1440 twips per inch, 720 twips is a half-inch tab.
		/// </summary>
		internal int DefTabWidth = 720, DefLang = 1033, DocTextFlow, ViewKind, FileFormat, FootnoteNumFmt, EndnoteNumFmt;
		internal bool EndnoteAtSect, NoTabIndent, UseHtmlAutoSpacing, ProtectForm, HtmlMode, ViewPageHdrFtr, mbcs;
		internal uint TerFlags, TerFlags2, TerFlags3, TerFlags4, TerFlags5, TerFlags6, TerFlags7, TerOpFlags, TerOpFlags2;
		internal tc.StrTerArg TerArg = new tc.StrTerArg();

		// Reader state
		internal int RtfInput, RtfParaFID, WmParaFID, RtfCurRowId, RtfCurCellId, RtfInitCellId, RtfLastCellX, RtfInitLevel;
		/// <summary>
		/// SaveUndo gives each record the current UndoRef and then increments it, so records made
		/// in sequence get numbers such as 5, 6, 7.
		/// </summary>
		internal int RtfInHdrFtr, RtfNegIndent, MaxRtfColors = 100, CurObject = -1, ClipTblLevel, UndoRef;
		internal int ImgDenX = 96, ImgDenY = 96, OrigScrResY = 96, RepageBeginLine, WrapAddLines;
		/// <summary>
		/// While InUndo is set, SaveUndo records nothing. BatchMode keeps PrintError from showing a
		/// message box, but the error is still traced and false is returned.
		/// </summary>
		internal bool InRtfRead, InUndo, RtfInEquation, RtfUsesCharFlow, ClipEmbTable, BatchMode, ReformatTable;
		/// <summary>
		/// UpdateToolBar rebuilds ToolBarStyles only while this is set and clears it afterwards, so
		/// the list is filled once per request.
		/// </summary>
		internal bool ToolBarFillStyles, WmWashed;
		internal char CurUndoType;
		internal tc.StrRtfParaFrameInfo RtfParaFrameInfo, PrevRtfParaFrameInfo;
		internal ImageAttributes WmImageAttr;
		internal char[] RtfClipData;
		internal string ClipInfo;

		// Window and screen
		internal IntPtr hTerWnd;
		internal Graphics TerGr, BufGr;
		internal Control TerTlb, PvTlb;
		internal tc.RECT TerWinRect, RulerRect, VRulerRect;
		internal int TerWinOrgX, TerWinOrgY, TerWinWidth, TerWinHeight, WinHeight, WinYOffset;
		/// <summary>
		/// ScrToTwipsX computes MulDiv(x, 1440, ScrResX). At 96, 48 pixels gives 48 * 1440 / 96 =
		/// 720 twips, and TwipsToScrX reverses it.
		/// </summary>
		internal int ScrResX = 96, ScrResY = 96, UnitResX = 96, UnitResY = 96, LeftBorderWidth, TopBorderHeight;
		internal int MessageId, EvalTimerCount;
		internal bool UseWin = true, InPrinting, InPrintPreview, InDialogBox, InDrawEval, BorderShowing, ShowVRuler;
		internal bool CaretEngaged, PaintEnabled = true, FrameRefreshEnabled = true, ScrollBM, HasOverlayingFrames;
		/// <summary>
		/// RulerFont and hRulerFont start as this one static Font object, which is shared by every
		/// instance.
		/// </summary>
		static readonly Font DefRulerFont = new Font("Arial", 7f);
		internal Font TerCurFont = new Font("Arial", 10f), RulerFont = DefRulerFont, hRulerFont = DefRulerFont;
		internal Font RulerFontBold = new Font("Arial", 7f, FontStyle.Bold);
		internal int RulerFontHeight = 11, RulerLineX = -1, RulerSection, VRulerPage;
		internal bool RulerPending, RepaintRuler, VRulerPending;
		internal tc.TEXTMETRIC TerTextMet = new tc.TEXTMETRIC { tmHeight = 16, tmAveCharWidth = 7 };
		internal Color TextDefBkColor = Color.White, TextBorderColor = Color.White, PageBorderColor = Color.White, PageBkColor = Color.White;
		internal Color StatusColor = Color.Black, StatusBkColor = SystemColors.Control;
		internal Color CurForeColor = Color.Black, CurBackColor = Color.White, FrameBkColor = Color.White;
		internal Color ParaBackColor = Color.White, ParaBoxColor;
		internal Brush ToolbarBrush;
		internal Pen PagePen = Pens.Gray;
		internal bool ShowParaMark, ShowPageBreak, PageBreakShowing;

		// Painting
		internal tc.StrFrame[] frame = Fill(10, i => new tc.StrFrame { BorderWidth = new int[4] });
		internal int CurFrame, FrameCellId, FrameRowId, FrameHeight, FrameShading, TsFrameY, ScrFrameAngle;
		/// <summary>
		/// One slot for each of MaxLinesPerWin's 100 lines.
		/// </summary>
		internal int[] RowX = new int[100], RowY = new int[100], RowHeight = new int[100];
		internal int MaxLinesPerWin = 100, PaintFlag, PaintFrameFlags, PaintBegLine, PaintEndLine, CurLineY;
		internal int NextX, NextTab, NextSpace, SectLine = -1, BkPictId, TabFlags, TabAlign, TextBorder;
		internal int SpaceBef, SpaceAft, ParaSpcBef, ParaSpcAft, ScrYOffset, ExtraSpaceScrX, DispTextHt;
		internal int BoxLeft, BoxRight, ParaBoxSpace = 20, ParaShading;
		internal bool ScrRtl, transparent, EnableTransparent, FullCellHilight, ExpandLineFmt, HasOptionalHyph;
		internal bool ShadeBegin, ShadeEnd, bullet, CharBoxLeft, CharBoxRight;
		internal char[] LineText;
		internal ushort[] LineCfmt, TempCfmt;
		internal ushort[] pLineCharWidth;
		internal tc.StrLineSeg[] pScrSeg;
		internal int TotalScrSeg, CurScrSeg;
		/// <summary>
		/// MaxHlSegs and MaxPendPicts keep the lengths of their tables, which are 10 each.
		/// </summary>
		internal tc.StrHlSeg[] HlSeg = new tc.StrHlSeg[10];
		internal int TotalHlSegs, MaxHlSegs = 10;
		internal tc.StrPendPict[] PendPict = new tc.StrPendPict[10];
		internal int TotalPendPicts, MaxPendPicts = 10;
		/// <summary>
		/// Each drag object starts with two hot rectangles and four points.
		/// </summary>
		internal tc.StrDragObj[] DragObj = Fill(10, i => new tc.StrDragObj { HotRect = new tc.RECT[2], ObjPoint = new Point[4] });

		// Selection, mouse and timers
		internal int HilightType, HilightBegRow, HilightBegCol, HilightEndRow, HilightEndCol, DblClickEndRow, DblClickEndCol;
		internal bool StretchHilight, DblClickHilight, HilightAtCurPos, HilightWithColCursor, HilightTimerOn, TblSelCursShowing;
		internal bool PictureClicked, PictureHilighted, FrameClicked, EditingParaStyle, VerySmallMovement;
		internal int MouseX, MouseY, MouseLine, MouseCol, WrapFlag;
		internal char MouseOverShoot = ' ';
		internal bool MouseOnTextLine, MouseStopTimerOn, MouseStopMsgOn, MouseStopDone;
		internal int MouseStopX, MouseStopY, MouseStopLine = -1, MouseStopCol;
		internal Cursor WheelCur, WheelFullCur = Cursors.NoMove2D, WheelUpCur = Cursors.PanNorth, WheelDownCur = Cursors.PanSouth;
		internal int WheelX, WheelY;
		internal bool WheelShowing, WheelTimerUpOn, WheelTimerDownOn;
		internal Dictionary<int, Timer> TerTimers = new Dictionary<int, Timer>();	// SetTimer's timers by id

		/// <summary>Makes a table of n entries, each made by make(index).</summary>
		static T[] Fill<T>(int n, Func<int, T> make)
		{
			// The entries are made in index order 0 .. n-1, and each one gets its own object from
			// make. If n is 0, the array is empty.
			var a = new T[n];
			for (int i = 0; i < n; i++) a[i] = make(i);
			return a;
		}

		/// <summary>The texts the code shows by number: break-line labels, link tip and errors.</summary>
		static string[] NewMsgString()
		{
			// Every slot is first set to "", so an index without text yields an empty string. An
			// index of 250 or more is outside the table.
			var s = new string[250];
			for (int i = 0; i < s.Length; i++) s[i] = "";
			s[88] = "Too many lines";
			s[146] = "Section Break";
			s[147] = "Page Break";
			s[148] = "Column Break";
			s[149] = "Footer";
			s[150] = "Header";
			// The same label serves six indexes.
			s[156] = s[157] = s[230] = s[231] = s[232] = s[233] = "Header/Footer";
			s[151] = "End of Row";
			s[195] = "Invalid RTF control word";
			s[221] = "Ctrl+Click to follow the link";
			return s;
		}
	}
}
