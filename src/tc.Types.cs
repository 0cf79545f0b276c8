using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	internal partial class tc
	{
		/// <summary>Rectangle by its edges, as the Win32 RECT.</summary>
		internal struct RECT { internal int left, top, right, bottom; }
		/// <summary>Extent, as the Win32 SIZE.</summary>
		internal struct SIZE { internal int cx, cy; }
		/// <summary>A queued input message, as PeekMessage returns it.</summary>
		internal struct MSG { internal int message; internal IntPtr lParam; }
		/// <summary>Header of a device-independent bitmap, in its 40-byte memory layout.</summary>
		internal struct BITMAPINFOHEADER { internal int biSize, biWidth, biHeight; internal short biPlanes, biBitCount; internal int biCompression, biSizeImage, biXPelsPerMeter, biYPelsPerMeter, biClrUsed, biClrImportant; }
		/// <summary>The 14-byte header that starts a bitmap file.</summary>
		internal struct BITMAPFILEHEADER
		{
			internal ushort bfType, bfReserved1, bfReserved2; internal uint bfSize, bfOffBits;

			/// <summary>The header as it is stored in a file (little-endian).</summary>
			internal byte[] GetBytes()
			{
				var b = new byte[14];
				BitConverter.GetBytes(bfType).CopyTo(b, 0); BitConverter.GetBytes(bfSize).CopyTo(b, 2);
				BitConverter.GetBytes(bfReserved1).CopyTo(b, 6); BitConverter.GetBytes(bfReserved2).CopyTo(b, 8);
				BitConverter.GetBytes(bfOffBits).CopyTo(b, 10);
				return b;
			}
		}

		/// <summary>State of one RTF read: input, current word and parameter, text waiting to be sent, group stack and table levels.</summary>
		internal class ClsRtf
		{
			internal Stream iFile; internal char[] buf, text, stack; internal int BufIndex, BufLen, TextIndex, TextLen, StackLen, FilePos;
			internal string CurWord, param, OutBuf, FieldCode; internal char CurChar, PrevChar, HdrFtrChar; internal double DoubleParam;
			internal int WordLen, IntParam, OutBufLen, GroupLevel, SectGroup, ShpGroup, InstGroup, CurTblLevel, CurTabType, CurTabFlags, lang, pict, PrevField, TagId;
			internal int InitSect, InitStyle, InitAuxId, InitFieldId, InitTblCol, InitialCell, InitialParaFID, FirstLine, InsLine, InsertAftCell, InsertBefCell;
			internal int OpenRowId, OpenCellId, OpenLastCellX, PrevCellX, PaperWidth, PaperHeight, DocFlow, SectFlow, CellFlow, FootnoteNo, EndnoteNo;
			internal int PictFID, PictFrameLine, PictFrameCol, TextBoxParaFID, TextBoxParentFID, FirstAnimPict;
			internal bool eof, mac, IsControlWord, GroupBegin, GroupEnd, SubEntry, WordHasHex, IgnoreText, IgnoreCrLfInControlWord, SkipSpaces, OutBufHasUnicode, HasIncompleteAsianChar;
			internal bool EmptyDoc, EmbedTable, PastingColumn, TableInFrame, TableRead, SomeTextRead, SuspendReading, ListRead, SetWidowOrphan, EnableTracking, ApplyPaperSize;
			internal uint flags, flags1, flags2;
			internal StrRtfGroup[] group; internal StrRtfTblLevel[] TblLevel; internal int[] XlateLs; internal StrSect sect; internal StrRtfResult RtfResult;

			/// <summary>Allocates the file read buffer, the push-back stack, the table level states and the \ls translation table.</summary>
			internal void InitArray()
			{
				text = new char[1000]; stack = new char[MAX_RTF_STACK]; TblLevel = new StrRtfTblLevel[100]; XlateLs = new int[2000];
			}
		}
		/// <summary>Result codes of the reader, read through the instance (rtf.RtfResult.X).</summary>
		internal struct StrRtfResult { internal int OUTOFMEM => KEYWD_MEM; internal int TABLE_ERR => 3; }
		/// <summary>Row and cell state of one table nesting level while reading RTF.</summary>
		internal struct StrRtfTblLevel { internal int CurRowId, CurCellId, LastCellX, OpenRowId, OpenCellId, OpenLastCellX, InitTblCol; internal bool PastingColumn; }

		/// <summary>Formatting state of one RTF group; a new group starts as a copy of its parent.</summary>
		internal struct StrRtfGroup
		{
			internal ClsRtf rtf; internal int RtfGroup, level, ControlCount, IgnoreCount, UcIgnoreCount, DefFont, MaxRtfFonts, MaxRtfSID, TotalRtfColors;
			internal StrRtfFont[] font; internal StrRtfColor[] color; internal int[] RtfSID, BorderWidth, BorderSpace, DpGroupX, DpGroupY; internal Color[] BorderColor;
			internal string TypeFace, TypeFaceDB, TypeFaceHi, FontFamily, FontFamilyDB, FontFamilyHi;
			internal int PointSize2, style, StyleMask, StyleOff, CharMask, CharSet, CharSetDB, CharSetHi, PrevCharSet, CharType, CharFlow, CharId, CharStyId, CharScaleX, CharBkPat;
			internal int ParaStyId, NextStyId, AuxId, FieldId, PictId, InsRev, DelRev, lang, expand, offset, TextAngle, OutlineLevel, AnimLoops, AnimDelay, LinkPictWidth, LinkPictHeight;
			internal Color TextColor, TextBkColor, UlineColor, CharPatFC, CharPatBC, ParaBkColor, ParaBorderColor, CellPatFC, CellPatBC;
			internal ClsDateTime InsTime, DelTime; internal bool caps, rtlch, revised, deleted, InTable; internal char EndnoteMarker;
			internal int flags, pflags, flow, LeftIndent, RightIndent, FirstIndent, LeftIndentFlow, RightIndentFlow, SpaceBefore, SpaceAfter, SpaceBetween, LineSpacing, ParShading;
			internal int BorderType, BorderMargin, CellBorderType, CellShading, CellColSpan, CellMargin, clwWidth, clftsWidth, ClLeftPad, ClRightPad, ClTopPad, ClBotPad, RowBand;
			internal int RtfLs, ListLvl, FrmFlags, FrmFlags2, HPageGroup, ParaFID, TextBoxMargin, DpGroupCount, FieldGroup;
			internal uint gflags, gflags2, CellFlags;
			internal StrBlt blt; internal StrTab tab; internal StrRtfParaFrameInfo ParaFrameInfo; internal StrShpGrp ShpGrp; internal StrRtfShape shape;

			/// <summary>Allocates the border, drawing-group and tab arrays.</summary>
			internal void init()
			{
				BorderWidth = new int[19]; BorderSpace = new int[19]; BorderColor = new Color[19]; DpGroupX = new int[10]; DpGroupY = new int[10];
				tab = new StrTab().Copy();
			}

			/// <summary>A copy with its own border, drawing-group and tab arrays; font, color and style tables stay shared.</summary>
			internal StrRtfGroup Copy()
			{
				var g = this;
				g.BorderWidth = (int[])BorderWidth.Clone(); g.BorderSpace = (int[])BorderSpace.Clone(); g.BorderColor = (Color[])BorderColor.Clone();
				g.DpGroupX = (int[])DpGroupX.Clone(); g.DpGroupY = (int[])DpGroupY.Clone(); g.tab = tab.Copy();
				return g;
			}
		}
		/// <summary>Shape (\shp) properties of an RTF group.</summary>
		internal struct StrRtfShape { internal int type, x, y, width, height, align, ZOrder, WrapType, WrapSide, DistFromText, FrmFlags, FrmFlags2, LineWdth, FillPattern, FillPict; internal Color LineColor, BackColor; }
		/// <summary>Frame position and size read for a paragraph (\pos.., \abs..).</summary>
		internal struct StrRtfParaFrameInfo { internal int x, y, width, height, ZOrder, DistFromText; }
		/// <summary>Placement of a shape group and the coordinate space of its children.</summary>
		internal struct StrShpGrp { internal int left, top, width, height, GroupLeft, GroupTop, GroupWidth, GroupHeight; }
		/// <summary>Entry of an RTF font table.</summary>
		internal struct StrRtfFont
		{
			internal bool InUse; internal int FontId, CharSet; internal string name, name2, family;

			/// <summary>An unused entry with empty names.</summary>
			internal StrRtfFont init() { return new StrRtfFont { name = "", name2 = "", family = "" }; }
		}
		/// <summary>Entry of an RTF color table.</summary>
		internal struct StrRtfColor { internal Color color; }
		/// <summary>Picture read from RTF (\pict, \objdata result, linked or form picture).</summary>
		internal class StrRtfPict
		{
			internal int type, PictType, MetaType, PictId, FormId, width, height, OrigWidth, OrigHeight, ScaleX, ScaleY, CropLeft, CropRight, CropTop, CropBot;
			internal int align, BitsPerPixel, planes, WidthBytes, DataSize; internal byte[] data; internal Guid ImageType; internal Image image; internal IntPtr hMeta, pMem; internal ClsForm form;
		}
		/// <summary>Embedded object read from RTF (\object).</summary>
		internal class StrRtfObject { internal int pict, ObjectType, ObjectSize, ObjectAspect; internal bool ObjectUpdate; internal byte[] data; }

		/// <summary>Bullet or numbering of a paragraph.</summary>
		internal struct StrBlt
		{
			internal bool IsBullet; internal int NumberType, level, lvl, ls, start, flags, font; internal char BulletChar, AftChar; internal string BefText;

			/// <summary>A plain bullet entry starting at 1.</summary>
			internal StrBlt init() { return new StrBlt { start = 1, BefText = "" }; }
		}
		/// <summary>A list (\list): its levels.</summary>
		internal struct StrList { internal bool InUse; internal int id, TmplId, FontId, LevelCount, flags; internal string name; internal StrListLevel[] level; }
		/// <summary>A list override (\listoverride): the list it refers to and overriding levels.</summary>
		internal struct StrListOr { internal bool InUse; internal int ListIdx, RtfLs, LevelCount; internal StrListLevel[] level; }
		/// <summary>One level of a list: numbering, start, text and font.</summary>
		internal struct StrListLevel
		{
			internal int NumType, start, flags, CharAft, MinIndent, FontId, FontStylesOff, StyleMask, CharMask; internal char[] text;

			/// <summary>Level starting at 1 with an empty 50-character text.</summary>
			internal StrListLevel init() { return new StrListLevel { start = 1, text = new char[50] }; }

			/// <summary>A copy with its own text.</summary>
			internal StrListLevel Copy() { var l = this; l.text = (char[])text?.Clone(); return l; }
		}
		/// <summary>Tab stops: position, type and flags of each.</summary>
		internal struct StrTab
		{
			internal int count; internal int[] pos, type, flags;

			/// <summary>A copy with its own arrays, of MAXTAB stops when this set has none allocated (e.TerTab entries).</summary>
			internal StrTab Copy() { var t = this; t.pos = Dup(pos); t.type = Dup(type); t.flags = Dup(flags); return t; }

			static int[] Dup(int[] a) { return a == null ? new int[MAXTAB] : (int[])a.Clone(); }
		}
		/// <summary>Paragraph format (indents in twips and screen units, spacing, border, tab and bullet ids).</summary>
		internal struct StrPfmt
		{
			internal int LeftIndent, RightIndent, FirstIndent, LeftIndentTwips, RightIndentTwips, FirstIndentTwips, SpaceBefore, SpaceAfter, SpaceBetween, LineSpacing;
			internal int TabId, BltId, StyId, shading, BorderSpace, flags, pflags, flow; internal Color BkColor, BorderColor;

			/// <summary>A copy of the format.</summary>
			internal StrPfmt Copy() { return this; }
		}
		/// <summary>One line of text: characters, formats, paragraph id and layout.</summary>
		internal class ClsLinePtr
		{
			internal char[] txt; internal ushort[] fmt, ctid; internal ushort UniFmt; internal int len, pfmt, cid, fid, flags2, height, page, x, y; internal uint flags; internal ClsTabw tabw;
		}
		/// <summary>Tab, frame and table data of a line.</summary>
		internal class ClsTabw { internal int type, count, section, FrameCharPos, FrameScrWidth, CharFlagsLen; internal byte[] CharFlags; internal int[] width; }
		/// <summary>Table row: cells, indent, padding, borders.</summary>
		internal struct StrTableRow
		{
			internal bool InUse; internal int id, FirstCell, LastCell, PrevRow, NextRow, indent, AddedIndent, MinHeight, PrefWidth, CellMargin, CellSpacing, border, flow;
			internal int LeftPad, RightPad, TopPad, BotPad; internal uint flags; internal int[] BorderWidth;

			/// <summary>Resets the row in place to an empty one with a fresh border array.</summary>
			internal void init() { this = new StrTableRow { BorderWidth = new int[4] }; }

			/// <summary>A copy with its own border array.</summary>
			internal StrTableRow Copy() { var r = this; r.BorderWidth = (int[])BorderWidth?.Clone(); return r; }
		}
		/// <summary>Reader-side state of a table row.</summary>
		internal struct StrTableAux { internal uint flags; internal int RowBand; }
		/// <summary>Line segment of a screen line (direction run).</summary>
		internal struct StrLineSeg { internal int col, count; internal bool rtl; internal char MirrorChar; }
		/// <summary>Paragraph frame (positioned text box, picture frame or drawing object).</summary>
		internal struct StrParaFrame
		{
			internal bool InUse; internal int x, y, width, height, MinHeight, OrgX, OrgY, GroupX, GroupY, ParaY, margin, DistFromText, ZOrder, ShapeType, pict, TextLine, TextAngle;
			internal int flags, flags2, LineType, LineWdth, FillPattern, FillPict, ParaFrameId, AdjVal1, AdjVal2; internal Color LineColor, BackColor;
		}
		/// <summary>Font, picture or control: one character format id.</summary>
		internal struct StrFont
		{
			internal bool InUse, rtlch; internal int style, flags, TempStyle, TwipsSize, height, BaseHeight, BaseHeightAdj, CharId, CharStyId, ParaStyId, CharSet, lang, expand, offset, ScaleX, TextAngle, flow;
			internal int AuxId, FieldId, InsRev, DelRev; internal string TypeFace, FieldCode; internal byte FontFamily; internal Color TextColor, TextBkColor, UlineColor, WlineColor; internal ClsDateTime InsTime, DelTime;
			internal int PictType, MetaType, ObjectType, PictAlign, FrameType, ParaFID, PictWidth, PictHeight, OrigPictWidth, OrigPictHeight, PictX, PictY, bmWidth, bmHeight, CropLeft, CropRight, CropTop, CropBot;
			internal ushort[] CharWidth; internal byte[] PictData; internal Guid ImageType; internal Image image; internal IntPtr hMeta, pMem; internal ClsForm form; internal Control ctl; internal ClsAnim anim; internal Font hFont;
		}
		/// <summary>
		/// Animation of a picture: the frame shown (0: the picture itself), the next one, its timer, the first frame
		/// after the picture and the ms each frame shows. A frame's own ClsAnim holds only NextAnim: the frame after it.
		/// </summary>
		internal class ClsAnim { internal int CurAnim, NextAnim, TimerId, FirstAnim, delay; }
		/// <summary>Form field (text box, check box or combo box) of a picture font.</summary>
		internal class ClsForm { internal string name, CtlClass, InitText; internal int FontId, MaxLen, InitNum, flags; internal Color TextBkColor; }
		/// <summary>Date and time of a revision; equal when the times are.</summary>
		internal class ClsDateTime
		{
			internal DateTime dt;

			internal ClsDateTime Copy() { return new ClsDateTime { dt = dt }; }
			public override bool Equals(object o) { return o is ClsDateTime d && d.dt == dt; }
			public override int GetHashCode() { return dt.GetHashCode(); }
		}
	}
}
