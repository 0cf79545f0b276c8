using System.Drawing;
using System.Drawing.Printing;

namespace CalvoTia.TE
{
	/// <summary>
	/// Constants, types and static state of the control. Flags that share one field are distinct
	/// bits that stay clear of the literal bits the code tests on that field; where a literal bit
	/// already carries the meaning of a name, the name takes that bit (noted per family).
	/// </summary>
	internal partial class tc
	{
		// Licence state: no licence key exists, so the control always runs as an evaluation.
		internal const bool eval = true;
		internal static readonly bool expired = false, InServer = false, OSCanRotate = true;
		internal static readonly int EvalDaysUsed = 0, EvalDaysRemaining = 0;

		// Colors: CLR_AUTO is the "automatic" color, an unnamed black that differs from Color.Black
		// under == and still paints black where it is drawn as is.
		internal static readonly Color CLR_AUTO = Color.FromArgb(0, 0, 0), CLR_BLACK = Color.Black, CLR_WHITE = Color.White;
		internal const char chCR = '\r', chLF = '\n', chDblQuote = '"';

		// Characters stored in the text. The literals the code tests give 12 page, 18 row, 20 section,
		// 22 column, 15 soft return (\lbr sets its CharId), 16/17 header/footer, 23 non-breaking hyphen
		// (\_); the drawing code labels the first-page header/footer lines 25/26, the left ones 7/8 and the
		// right ones 2/3; 5, 6, 11 (CellChar), 14 and 24 are in use as well.
		internal const char TAB_CHAR = '\t', PAGE_CHAR = '\x0c', SOFT_RETURN_CHAR = '\x0f', ROW_CHAR = '\x12', SECT_CHAR = '\x14', COLUMN_CHAR = '\x16', UMINUS_CHAR = '\x17';
		internal const char HEADER_CHAR = '\x10', FOOTER_CHAR = '\x11', FIRST_HEADER_CHAR = '\x19', FIRST_FOOTER_CHAR = '\x1a';
		internal const char FIRST_HEADER_LEFT_CHAR = '\x07', FIRST_FOOTER_LEFT_CHAR = '\x08', FIRST_HEADER_RIGHT_CHAR = '\x02', FIRST_FOOTER_RIGHT_CHAR = '\x03';
		internal const char BULLET_CHAR = '\u2022', ZWNJ_CHAR = '\u200c';	// \bullet and \zwnj are real Unicode characters

		// Reader results (ProcessRtfControl returns the WSTAT codes; RtfRead reports 1 and 2 as errors
		// 39 and 124 and stops quietly on 3). KEYWD_MEM is the reading failure, as WSTAT_MEM_LOW.
		internal const int WSTAT_OK = 0, WSTAT_MEM_LOW = 1, WSTAT_TBL_FULL = 2, WSTAT_WRITE_ERR = 3;
		internal const int KEYWD_OK = 0, KEYWD_MEM = 1, KEYWD_SYNTAX = 4;
		internal const int ERR_INSUFFICIENT_MEMORY_TABLE = 131, ERR_LIMIT_CELLS = 132;
		internal const int ET_MEM_CHAR = 4, ET_MEM_FORMFIELD = 7;
		internal const char ET_OBJ_FLD = SECT_CHAR;
		internal const int MAX_RTF_GROUP = 49, MAX_RTF_STACK = 1100, MAXTAB = 64, RTFMAXFONT = 500;	// fonts 0..499 sit in their own slot
		internal const int TWIPS_PER_INCH = 1440, DEF_OFFSET = 6, PAT_SOLID = 1, BRD_OPTION_DEFAULT = 8, CS_OPTION_DEFAULT = 1;
		internal const int CHARSET_SHIFTJIS = 128, CHARSET_CHINESEBIG5 = 136;
		internal const int STYLE_CHAR = 1, STYLE_PARA = 2;	// style sheet entry types
		internal const int CHAR_TYPE_LOCH = 1, CHAR_TYPE_HICH = 2, CHAR_TYPE_DBCH = 3, CHAR_FLOW_LTR = 1, CHAR_FLOW_RTL = 2, TFLOW_LTR = 1, TFLOW_RTL = 2;
		internal const int CHAR_FORMAT_FONT = 1, CHAR_FORMAT_SIZE = 2, CHAR_FORMAT_COLOR = 4, CHAR_FORMAT_BACKGROUND = 8;
		internal const int FNUM_NONE = 0, FNUM_UPPER = 1, FNUM_LOWER = 2, FNUM_ROMAN_UPPER = 3, FNUM_ROMAN_LOWER = 4;
		internal const int TAB_LEFT = 0, TAB_RIGHT = 1, TAB_CENTERED = 2, TAB_DECIMAL = 3, TAB_TYPE_RIGHT = TAB_RIGHT, TAB_TYPE_CENTERED = TAB_CENTERED, TAB_TYPE_DEC = TAB_DECIMAL;
		// Field ids in use as literals: 1 page, 2 text form, 5 numpages, 6 field result, 7..19 others.
		internal const int ID_EMPTY = 0, ID_PAGE_FIELD = 1, ID_FIELD = 3, ID_TC_FIELD = 4, ID_TEXT_FIELD = 6;
		internal const int RTF_OLD_OBJEMB = 1, RTF_OLD_OBJAUTLINK = 2, RTF_OLD_OBJOCX = 5, RTF_SSCONTENT = 1, RTF_SSICON = 2;
		internal const int NO_HILIGHT = 0, TD_RULER_LEFT = 1, TD_RULER_LEFT_FIRST = 2, TD_RULER_RIGHT = 3, TD_RULER_TAB = 4;
		internal const int TIMER_HILIGHT = 1, TIMER_WHEEL_UP = 2, TIMER_WHEEL_DOWN = 3, TIMER_MOUSE_STOP = 4, TIMER_ANIM = 100;	// TIMER_ANIM + font number

		// Win32 numbers.
		internal const int WM_KEYDOWN = 0x100, WM_CHAR = 0x102, WM_HSCROLL = 0x114, VK_SHIFT = 0x10, PM_NOYIELD = 2, ETO_RTLREADING = 0x80;
		internal const int TRANSPARENT = 1, TERTRANSPARENT = 1, TEROPAQUE = 2;

		// Paper sizes for \psz (the codes are the PaperKind values), in inches.
		internal static readonly int[] DefPaperSize = { 1, 3, 5, 7, 8, 9, 11, 13, 20 };
		internal static readonly PaperKind[] DefPaperKind = { PaperKind.Letter, PaperKind.Tabloid, PaperKind.Legal, PaperKind.Executive, PaperKind.A3, PaperKind.A4, PaperKind.A5, PaperKind.B5, PaperKind.Number10Envelope };
		internal static readonly float[] DefPaperWidth = { 8.5f, 11f, 8.5f, 7.25f, 11.69f, 8.27f, 5.83f, 7.17f, 4.125f };
		internal static readonly float[] DefPaperHeight = { 11f, 17f, 14f, 10.5f, 16.54f, 11.69f, 8.27f, 10.12f, 9.5f };
		internal static readonly int DefPaperCount = DefPaperSize.Length;

		// Character style (int). Bits: 1/256 single/double underline, 2 bold, 4 italic, 16|32 sub/super,
		// 64 hidden, 128 picture, 2048 footnote text, 4096 pending footnote rest, 8192 box, 32768 endnote,
		// 65536|131072 caps, 524288 double strike. The RTF_STYLE_* names are the same bits.
		internal const int STYLE_ULINE = 1, STYLE_BOLD = 2, STYLE_ITAL = 4, STYLE_STRIKE = 8, STYLE_SUB = 16, STYLE_SUPER = 32, STYLE_HIDDEN = 64, STYLE_DBL_ULINE = 256;
		internal const int STYLE_PROTECTED = 1024, STYLE_FOOTNOTE = 2048, STYLE_RTF_REST = 4096, STYLE_LINK = 16384, STYLE_RTF_ENDNOTE = 32768, STYLE_CAPS = 65536;
		internal const int STYLE_SMALLCAPS = 131072, STYLE_LEFT_LINE = 262144, STYLE_DBL_STRIKE = 524288, RTF_STYLE_EQUATION = 0x100000, STYLE_NOTE_DEFINED = 0x400000;
		internal const int STYLE_NOTE_TEXT = STYLE_FOOTNOTE, RTF_STYLE_HIDDEN = STYLE_HIDDEN, RTF_STYLE_FOOTNOTE = STYLE_RTF_REST, RTF_STYLE_FOOTNOTE_CHAR_INSERTED = STYLE_FOOTNOTE;
		internal const int FNOTEALL = STYLE_FOOTNOTE | STYLE_RTF_REST | STYLE_RTF_ENDNOTE | STYLE_NOTE_DEFINED, FNOTENONE = ~FNOTEALL;

		// RTF group flags (gflags, uint). Bits: 1, 4096, 8192, 32768, 65536, 8388608, 2^27, 2^28.
		internal const uint STYLE_RTF_XE = 2, RTF_STYLE = STYLE_RTF_XE, STYLE_RTF_DP = 4, STYLE_RTF_DO = STYLE_RTF_DP, STYLE_RTF_DP_FREE = STYLE_RTF_DP;	// \do sets the three together
		internal const uint STYLE_RTF_CS = 8, RTF_STYLESHEET = 16, STYLE_RTF_BACKGROUND = 32, STYLE_RTF_FRM_H = 64, STYLE_RTF_FRM_V = 128, STYLE_RTF_SHPGRP = 256;
		internal const uint STYLE_RTF_DP_GROUP = 512, STYLE_RTF_SEQ = 1024, STYLE_RTF_DP_DIMENSION = 2048, RTF_IN_SHAPE = 16384, STYLE_RTF_DP_TEXT = RTF_IN_SHAPE, RTF_IN_UPICT = RTF_IN_SHAPE;
		internal const uint RTF3_SHOW_FIELD_RESULT = 131072, STYLE_RTF_RESULT = RTF3_SHOW_FIELD_RESULT, STYLE_RTF_DP_VALUE = 262144, STYLE_RTF_NEST = 524288;
		internal const uint STYLE_RTF_DP_NO_FILL = 0x100000, STYLE_RTF_LOOP = 0x200000, RTF_BODY = 0x400000;
		// \leveltext and \levelnumbers set 2^27 and 2^28: their \'hh bytes (length, level placeholders) are kept as text.
		internal const uint RTF_TABBED_TEXT = 0x8000000, RTF_COLUMN_TEXT = 0x10000000;
		internal const uint STYLE_RTF_SHAPE = 0x2000000, RTF_IN_INLINESHAPE = 0x20000000;
		// Second group flags (gflags2, uint). Bits: 1, 16, 64.
		internal const uint RTF3_HDR_FTR = 4, RTF_EXACT_SIZE = RTF3_HDR_FTR, RTF3_NEST = 8, STYLE_RTF_TS = 32, RTF_GFLAG2_TEXT_BOX_BEGIN = 128;

		// Paragraph flags (int). Bits: 8 bullet, 16..128 border sides, 65536 border between.
		internal const int PARA_ALIGN_CENTER = 1, PARA_ALIGN_RIGHT = 2, PARA_JUSTIFY = 4, PARA_BOX = 240, PARA_DBL_BORDER = 256, PARA_BOLD_BORDER = 512;
		internal const int PARA_KEEP = 1024, PARA_ALIGN_LEFT = 2048, RTFLAG_HEADER = 4096, RTFLAG_FOOTER = 8192, PAGE_HDR_FTR = RTFLAG_HEADER | RTFLAG_FOOTER;
		internal const int PARA_KEEP_NEXT = 16384, PARA_SPACE_100 = 32768, RTF_DEF_SPACE_BEFORE = 0x20000, RTF_DEF_SPACE_AFTER = 0x40000;
		internal const int RTFLAG_LIST_TABLE = 0x80000, RTFLAG_LIST_OVERRIDE_TABLE = 0x100000;
		// Paragraph pflags (int). Bits: 1 in frame, 2 in cell; 32 is widow/orphan control.
		internal const int PARA_PAGE_BREAK_BEFORE = 4, PARA_AUTO_WIDTH = 8, PARA_ORPHANS = 32, PFLAG_STYLES = PARA_PAGE_BREAK_BEFORE | PARA_AUTO_WIDTH | PARA_ORPHANS;
		internal const int PFLAG_RTL_CONTEXT = 32;	// line flags2: right-to-left line

		// Frame flags: group FrmFlags, shape FrmFlags and ParaFrame flags share one space (int).
		// Bits: 1 page x, 2 framed, 4/8 right/center, 32/64 page/margin y, 128 text box, 256 line,
		// 512 rect, 1024 border, 2048 dotted, 8192 wrap none, 8388608 fill picture, and 16, 131072..2^30.
		internal const int FHPOS_PAGE = 1, FRMFLAG_PARENT_HREL = FHPOS_PAGE, FWRAP_AROUND = 2, FHPOS_RIGHT = 4, FHPOS_CENTER = 8, FVPOS_PAGE = 32, FVPOS_MARGIN = 64;
		internal const int FFLAGS_TEXT_BOX = 128, FFLAGS_LINE = 256, FFLAGS_RECT = 512, FRMFLAG_NO_FILL = 1024, FRMFLAG_ALLOW_NO_BORDER = 2048, FWRAP_NONE = 8192;
		internal const int FFLAGS_HEIGHT_CONST = 4096, FVPOS_CENTER = 32768, PARA_FRAME_OBJECT = 65536, FRMFLAG_USE_PICT = 0x400000, SHAPE_EX_PICT = 0x800000;
		internal const int FRMFLAG_MOVEABLE = 0x4000000, FRMFLAG_KEEP_RATIO = unchecked((int)0x80000000);
		internal const int FFLAGS2_BELOW = 16;	// FrmFlags2; \shp posv 3 (bottom) sets 16 too
		// Screen frame flags (int): side bits 32 right, 64 left, 128 bottom, 256 top; MAX_FONTS thick.
		internal const int MAX_FONTS = 512, FRAME_BORDER = 32 | 64 | 128 | 256 | MAX_FONTS;

		// Reader flags (ClsRtf.flags, uint). Bits: 4 in table, 8/16 no row/cell slot, 64, 128,
		// 1024/2048 header/footer read, 4096, 8192, 16384 picture wanted, 32768.
		internal const uint RTFLAG_CELL_MERGE_RIGHT = 1, RTFLAG_NO_ROW_CELL = 2, RTFLAG_TABLE = 4, RTFLAG_OBJECT = 32, RTFLAG_PICT = 16384;
		internal const uint RTFFLAG_INSERT_RESETINS = 256, RTFFLAG_MAC = 512, RTFFLAG_PAGEBREAK = 0x10000;
		// ClsRtf.flags1 (uint). Bits: 4, 8|16 first header/footer read, 32, 64, 128 \sssubtable, 16384,
		// 32768 header or footer read.
		internal const uint RTFLAG1_HDR_RIGHT = 1, RTFLAG1_FIRST_HDR_LEFT = 2, RTFLAG1_FIRST_HDR = 8, RTFLAG1_FIRST_FTR = 16, RTFLAG1_SSNEST = 128;
		internal const uint RTFLAG1_FTR_RIGHT = 1024, RTFLAG1_FIRST_FTR_LEFT = 2048, RTFLAG1_CELL_MERGE_DOWN = 4096, RTFLAG1_IGNORE_HDR_FTR = 8192;
		internal const uint RTFLAG1_HDR = 32768, RTFLAG1_FTR = RTFLAG1_HDR, RTFLAG1_MIRROR_MARGINS = 0x10000;
		internal const uint RTFFLAG1_IMPORT_HF = 0x20000, RTFFLAG1_KEEP_SPACE = 0x40000, RTFFLAG1_TABLE_BEGIN = 0x80000;
		// ClsRtf.flags2 (uint). Bits: 1, 8, 16, 32, 64, 128.
		internal const uint RTF2_MARGIN = 2, RTF2_PAPER_SIZE = 4, RTF2_NOTE = 256, RTF2_FOOTNOTE = 512, RTF2_FTN_NBR = 1024;

		// Line flags (uint). Text lines use literals 1, 2, 4, 128, 2048, 16384, 65536 and up; a header
		// or footer marker line carries LFLAG_HDRS or the footer bit. LFLAG_FHDR_FFTR is RTFLAG1_FIRST_*.
		internal const uint LFLAG_HDRS = 0x100, LFLAG_HDRS_FTRS = 0x300, LFLAG_HDR_FTR = LFLAG_HDRS_FTRS, LFLAG_FHDR_FFTR = 0x18;
		// Table row flags (uint). Bits: 16384 row loaded before the read, 32768, 2097152 fixed width
		// (\trftsWidth3); LFLAG_HDR_FTR is the autofit bit pair there.
		internal const uint LFLAG_CELL_ALIGN_CENTER = 32, LFLAG_CELL_ALIGN_RIGHT = 64, LFLAG_RTF_ROW = 16384, LFLAG_HEADER_ROW = 0x80000;
		internal const uint LFLAG_PERCENT_W = 0x200000, LFLAG_NO_OVERLAP = 0x400000;
		internal const uint CELL_CENTER = 4096, CELL_BOTTOM = 8192, CELL_SS_ALIGN_BOTTOM = 16384, CELL_PATTERN_CLR = 65536;	// copied to the cell (mask 94208)
		internal const uint CLAUX_RTF_CELL = 8, ROWAUX_BORDER_ATTR = 2;

		// Section flags (uint). Bits: 4, 512 line numbering (\linemod).
		internal const uint SECT_NEW_PAGE = 1, SECT_PAGE_START = 2, SECT_DIFF_FIRST_HDR_FTR = 8, SECT_DIFF_EVEN_ODD_PG = 16, SECT_TOP_MARGIN = 32, SECT_BOT_MARGIN = 64;
		internal const uint SECT_CENTER_PAGE = 128, SECT_BOT_ALIGN = 256, SECT_STEP = 512, SECT_COL_LINE = 1024, SECT_FIX_LINES = 2048, SECT_HDR_BORDER = 4096, SECT_FTR_BORDER = 8192;

		// Option words of the control (uint), clear of the literal bits tested on each.
		internal const uint TFLAG_X_DUPPIXELPERPIXEL = 2, TFLAG3_APPEND_SECT = 1, TFLAG3_FORMAT_HOLD_OTHER_CHAR = 2, TFLAG4_UPDATE_PAGE_COLUMNS = 1;
		internal const uint TFLAG7_MLV2_HLINE = 1, X2_FLAG_NEW_DOC = 1;

		/// <summary>RTF cell border slots of StrRtfGroup.BorderWidth/BorderColor.</summary>
		internal static class RTFCELL { internal const int TOP = 4, BOTTOM = 5, LEFT = 6, RIGHT = 7; }
		/// <summary>Table cell flags (cell.flags). Bits: 4, 16, 1024, 131072 and the CELL_* bits.</summary>
		internal static class CFLAG { internal const uint INVALID = 1, HTML = 2, FIXCELLWIDTH = 8, CFWCHANGED = 32, PAGEBREAKBEFORE = 64, CELLKEEP = 128; }
		/// <summary>Cell border sides (cell.border), in BorderWidth order: left, top, right, bottom.</summary>
		internal static class CBD { internal const int LFT = 1, TOP = 2, RGT = 4, BOT = 8; }
		/// <summary>Reader state of a table row (TableAux.flags); bit 1 is a literal.</summary>
		internal static class TBLAUX { internal const uint VIRTUAL = 4, REFRESHCONTPTR = 16, FINALIZED = 32; }
		/// <summary>Table row flags: RESTOREWIDTHS is the row loaded before the read (LFLAG_RTF_ROW).</summary>
		internal static class RFLAGS { internal const uint RESTOREWIDTHS = LFLAG_RTF_ROW, ROWKEEP = 0x800000, WRITETAG = 0x2000000; }
		/// <summary>ClsRtf.flags1 bits of the table reader.</summary>
		internal static class RTF1 { internal const uint PRESROWKEEP = 0x100000, BODYTEXT = 0x200000, PASTEDTABLE = 0x400000, PCELLKEEP = 0x800000; }
		/// <summary>ClsRtf.flags bits of the table reader: 8 and 16 are the row and cell slot failures.</summary>
		internal static class RTF { internal const uint SKIPPINGTBL = 8, TRUNCTABLE = 16, INITPCELL = 0x20000, PTEXT = 0x40000; }
		/// <summary>gflags2 bits: DEFFSET (2) is cleared for each new font table.</summary>
		internal static class RTFGRP2 { internal const uint DEFFSET = 2, DFRMTXT = 256; }
		/// <summary>gflags bits of the table and text reader. SHPTEXT: the group's text is read by its own reader and
		/// stays in OutBuf (a style sheet entry's name, taken by UpdateRtfStylesheet).</summary>
		internal static class RTFGRP { internal const uint PLAINTEXT = STYLE_RTF_NEST, SHPTEXT = RTF_STYLESHEET, FORMITEM = 0x80000000; }
		/// <summary>Cell width rules (\clftsWidth).</summary>
		internal static class CLW_RULE { internal const int AUTO = 1, EXACT = 3; }
		/// <summary>Line flags of wrapped segments.</summary>
		internal static class TFLAG { internal const uint FIRSTSEG = 0x100000, CONTSEG = 0x4000000; }
		/// <summary>Field ids.</summary>
		internal static class RFC { internal const int FLD_PAGE = ID_PAGE_FIELD, FLD_NUMPAGES = 5; }
		/// <summary>Text flow.</summary>
		internal static class TEFLOW { internal const int RTL = TFLOW_RTL; }
		/// <summary>Frame flags: a table read inside a positioned frame.</summary>
		internal static class GFRM2 { internal const int INTABLE = FWRAP_AROUND; }
		/// <summary>Font style bits.</summary>
		internal static class FS { internal const int FORMITEM = 0x200000; }
		/// <summary>Kinds of RTF input (e.RtfInput).</summary>
		internal static class RTF_INPUT { internal const int WORDPADWRITE2 = 2, WORD0 = 5; }
		/// <summary>TerFlags7 bits.</summary>
		internal static class TFLAG7 { internal const uint DEFAULTRTL = 2; }
	}
}
