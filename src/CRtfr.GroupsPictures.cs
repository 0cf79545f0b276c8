/*
 * Supports reading RTF into the editor: it manages the per-group font, color and style tables,
 * picks the line where imported text goes, keeps table row and cell state in step with groups, and
 * decodes embedded pictures. The work is split between the parse state in rtf and the document
 * state in e (lines, cells, styles, frames, fonts). A group's tables are set up by InitRtfGroup
 * and found through GetRtfGroup. ExitRtfGroup uses them to remap style links and then releases
 * them, so it must run before they are dropped. ReadRtfPicture turns picture data into an Image
 * and then passes it to BuildRtfPicture or ImportRtfData.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace CalvoTia.TE
{
    internal partial class CRtfr : COp
    {
        // Apply brightness to a picture.
        internal bool ApplyPictureBrightnessContrast
            (int pict,
             int bright,
             int contrast)
        {
	    float b;

	    // e.WmImageAttr holds only the latest setting, so the previous attributes are disposed
	    // before being replaced.
	    if (e.WmImageAttr != null)
		e.WmImageAttr.Dispose();
	    e.WmImageAttr = new ImageAttributes();
	    // The brightness is scaled so that 32768 gives 1.0; for example, 16384 gives 0.5, which is
	    // added to each of red, green and blue.
	    b = (float)bright / 32768f;
	    ColorMatrix MyColorMatrix = new ColorMatrix();
	    // A new ColorMatrix starts as the identity, and row 4 holds the amounts added to each
	    // channel, so only the three color channels are shifted and alpha is left as is.
	    MyColorMatrix[4, 0] = MyColorMatrix[4, 1] = MyColorMatrix[4, 2] = b;
            e.WmImageAttr.SetColorMatrix(MyColorMatrix);
	    return true;
        }

        /// <summary>
        /// Returns the index of a new blank line to receive imported text, or -1 when the line
        /// limit would be exceeded. The line starts at e.CurLine and is then moved back for header
        /// or footer groups, for groups with the 32768 or 16384 flags, or to a cell boundary when a
        /// cell target is set.
        /// </summary>
        internal int GetRtfInsertionLine
            (tc.ClsRtf rtf)
        {
	    int i;
	    tc.StrRtfGroup gp = rtf.group[rtf.GroupLevel];

	    if (!CheckLineLimit(e.TotalLines + 1))
	    {
		PrintError(86, e.MsgString[88]);
		return -1;
	    }
	    int line = e.CurLine;
	    if (True(gp.flags & PAGE_HDR_FTR))
	    {
		if (line > 0)
		{
		    int pfmt = e.text[line - 1].pfmt;
		    if (False(e.PfmtId[pfmt].flags & PAGE_HDR_FTR) &&
			False(e.text[line - 1].flags & 2048))
		    {
			for (i = line - 1; i >= 0; i--)
			{
			    if (True(e.PfmtId[e.text[i].pfmt].flags & PAGE_HDR_FTR) ||
				True(e.text[i].flags & 2048))
				break;
			}
			line = i + 1;
		    }
		}
	    }
	    int level;
	    if (True(rtf.flags & 32768) || True(gp.gflags & 16384))
	    {
		while (line > 0)
		{
		    if (True(e.text[line - 1].flags & 3) || e.text[line - 1].fid > 0)
			break;
		    line--;
		}
	    }
	    else
	    {
		// The first line whose cell at the target's nesting level is InsertBefCell becomes the
		// insertion line. If no line matches, the line is left unchanged.
		if (rtf.InsertBefCell > 0)
		{
		    level = e.cell[rtf.InsertBefCell].level;
		    for (i = 0; i < e.TotalLines; i++)
		    {
			if (LevelCell(level, -e.text[i].cid) == rtf.InsertBefCell)
			    break;
		    }
		    if (i < e.TotalLines)
			line = i;
		    e.CurLine = line;
		}
		else
		{
		    if (rtf.InsertAftCell > 0)
		    {
			level = e.cell[rtf.InsertAftCell].level;
			// This finds the first line of InsertAftCell, and the loop below then skips to the
			// first line outside that cell, so the text lands right after the cell. If the cell
			// reaches the last line, the line is left unchanged.
			for (i = 0; i < e.TotalLines; i++)
			{
			    if (LevelCell(level, -e.text[i].cid) == rtf.InsertAftCell)
				break;
			}
			if (i < e.TotalLines)
			{
			    for (; i < e.TotalLines; i++)
			    {
				if (LevelCell(level, -e.text[i].cid) != rtf.InsertAftCell)
				    break;
			    }
			    if (i < e.TotalLines)
				line = i;
			}
			e.CurLine = line;
		    }
		}
	    }
	    // Cell targets apply to one insertion only, so they are cleared here.
	    rtf.InsertAftCell = rtf.InsertBefCell = 0;
	    // The line arrays are shifted to make room when the input mode requires it or the line
	    // differs from CurLine; otherwise one blank line is appended at the end and becomes
	    // current.
	    if ((e.RtfInput >= 2 && e.RtfInput != 5) || line != e.CurLine)
		MoveLineArrays(line, 1, 'B');
	    else
	    {
		e.TotalLines++;
		e.CurLine = line = e.TotalLines - 1;
		InitLine(line);
	    }

	    rtf.InsLine = line;
            return line;
        }

        /// <summary>
        /// Gives the group at index RtfGroup its own fresh tables: 200 initialized font slots,
        /// e.MaxRtfColors black colors, and 200 RTF-style slots set to -1 (unmapped). It also marks
        /// every document style as having no RTF index.
        /// </summary>
        internal bool InitRtfGroup
            (tc.ClsRtf rtf,
             int RtfGroup)
        {
	    tc.StrRtfGroup[] gp = rtf.group;
	    gp[RtfGroup].RtfGroup = RtfGroup;
	    gp[RtfGroup].DefFont = 0;
	    tc.ResetUintFlag(ref gp[RtfGroup].gflags2, 2);
	    gp[RtfGroup].MaxRtfFonts = 200;
	    gp[RtfGroup].font = new tc.StrRtfFont[gp[RtfGroup].MaxRtfFonts];
	    for (int i = 0; i < gp[RtfGroup].MaxRtfFonts; i++)
		gp[RtfGroup].font[i] = (new tc.StrRtfFont()).init();
	    gp[RtfGroup].color = new tc.StrRtfColor[e.MaxRtfColors];
	    for (int i = 0; i < e.MaxRtfColors; i++)
		gp[RtfGroup].color[i].color = Color.Black;
	    gp[RtfGroup].MaxRtfSID = 200;
	    gp[RtfGroup].RtfSID = new int[gp[RtfGroup].MaxRtfSID];
	    for (int i = 0; i < gp[RtfGroup].MaxRtfSID; i++)
		gp[RtfGroup].RtfSID[i] = -1;
	    for (int i = 0; i < e.TotalSID; i++)
		e.StyleId[i].RtfIndex = -1;
            return true;
        }

        internal bool ExitRtfGroup
            (tc.ClsRtf rtf,
             int CurGroup)
        {
	    tc.StrRtfGroup[] gp = rtf.group;
	    // A group whose RtfGroup points elsewhere uses another group's tables, so there is nothing
	    // here to remap or release.
	    if (gp[CurGroup].RtfGroup != CurGroup)
		return (true);
	    // Converts each mapped style's next link from an RTF style number to a document style id
	    // through RtfSID. For example, next=3 with RtfSID[3]=7 gives next=7, and an out-of-range
	    // number gives 0.
	    for (int sid = 0; sid < e.TotalSID; sid++)
	    {
		if (e.StyleId[sid].RtfIndex == -1)
		    continue;
		if (e.StyleId[sid].next == 0)
		    continue;
		int idx = e.StyleId[sid].next;
		if (idx < 0 || idx >= gp[CurGroup].MaxRtfSID)
		    e.StyleId[sid].next = 0;
		else
		    e.StyleId[sid].next = gp[CurGroup].RtfSID[idx];
	    }
	    // The tables are dropped only after the remap above, because the remap reads RtfSID.
	    gp[CurGroup].font = null;
	    gp[CurGroup].color = null;
	    gp[CurGroup].RtfSID = null;
            return true;
        }
        
        internal tc.StrRtfGroup GetRtfGroup
            (tc.ClsRtf rtf)
        {
	    return GetRtfGroup(rtf, out int _);
        }

        /// <summary>
        /// Each group level stores the index of the group that owns its tables. At level 5 with
        /// RtfGroup 2, for example, this returns group[2] and sets RtfGroup to 2.
        /// </summary>
        internal tc.StrRtfGroup GetRtfGroup
            (tc.ClsRtf rtf,
             out int RtfGroup)
        {
	    int level = rtf.GroupLevel;
	    RtfGroup = rtf.group[level].RtfGroup;
	    return rtf.group[RtfGroup];
        }
        
        /// <summary>
        /// Brings the table state in e into line with the group that is about to output text. It
        /// does this by fixing the table level, saving or restoring the open row and cell across
        /// non-table groups, and creating a cell when table text has none.
        /// </summary>
        internal bool SetRtfTableInfo
            (ref tc.StrRtfGroup CurGroup)
        {
	    tc.ClsRtf rtf = CurGroup.rtf;
	    if (rtf.CurTblLevel != CurGroup.level &&
		False(rtf.flags1 & RTFLAG1_SSNEST))
		SetRtfTblLevel
		    (rtf,
		     rtf.GroupLevel,
		     CurGroup.level,
		     rtf.CurTblLevel);
	    // On re-entering table text, the row and cell that were saved when a non-table group was
	    // entered are restored.
	    if (CurGroup.InTable &&
		e.RtfCurRowId <= 0 &&
		rtf.OpenRowId > 0)
	    {
		e.RtfCurRowId = rtf.OpenRowId;
		e.RtfCurCellId = rtf.OpenCellId;
		e.RtfLastCellX = rtf.OpenLastCellX;
	    }
	    // Text outside a table must not attach to a cell, so the current row and cell are saved in
	    // rtf.Open* and then zeroed.
	    if (!CurGroup.InTable)
	    {
		if (e.RtfCurRowId > 0)
		{
		    rtf.OpenRowId = e.RtfCurRowId;
		    rtf.OpenCellId = e.RtfCurCellId;
		    rtf.OpenLastCellX = e.RtfLastCellX;
		}
		e.RtfCurRowId = 0;
		e.RtfCurCellId = 0;
		e.RtfLastCellX = 0;
	    }
	    int TxChar;
	    // TxChar is the first pending output character, or 0 when nothing is buffered; a value of
	    // 18 stops cell advance and cell creation below.
	    if (!True(rtf.OutBuf) || rtf.OutBuf.Length <= 0)
		TxChar = 0;
	    else
		TxChar = (int)rtf.OutBuf[0];
	    // A current cell with aux flag 8 set is moved past, and the following cell is created
	    // first if none exists.
	    if (CurGroup.InTable &&
		e.RtfCurCellId > 0 &&
		True(e.CellAux[e.RtfCurCellId].flags & 8) &&
		TxChar != 18)
	    {
		if (e.cell[e.RtfCurCellId].NextCell <= 0)
		    if (!CreateRtfCell(rtf, rtf.group, rtf.GroupLevel))
			return false;
		e.RtfCurCellId = e.cell[e.RtfCurCellId].NextCell;
	    }
	    // Top-level table text with no cell gets a default row when none is open and then a new
	    // cell.
	    if (rtf.CurTblLevel == 1 &&
		CurGroup.InTable && e.RtfCurCellId == 0 && TxChar != 18)
	    {
		if (e.RtfCurRowId == 0)
		    SetRtfRowDefault
			(rtf,
			 rtf.group, rtf.GroupLevel);
		if (!CreateRtfCell(rtf, rtf.group, rtf.GroupLevel))
		    return false;
	    }
	    if (e.RtfCurRowId > 0)
	    {
		// On the current row, aux bit 4 is cleared and bit 16 is set.
		tc.ResetUintFlag
		    (ref e.TableAux[e.RtfCurRowId].flags,
		     4);
		e.TableAux[e.RtfCurRowId].flags |= 16;
	    }
	    if (False(rtf.TableRead))
		rtf.InsertBefCell = 0;
	    // An insert-before target at a shallower nesting level than the current cell is dropped.
	    if (rtf.InsertBefCell > 0 &&
		e.RtfCurCellId > 0 &&
		e.cell[rtf.InsertBefCell].level < e.cell[e.RtfCurCellId].level)
		rtf.InsertBefCell = 0;
            return true;
        }

        /// <summary>
        /// Reads one picture group: control words set the type, size, crop and scale, and shape
        /// properties supply alt text. The data is read as hex pairs or, after the bin keyword, as
        /// raw bytes. Returns 1 when input runs out, a positive code from ReadRtfShapeParam, and 0
        /// otherwise, including when the picture is dropped without import.
        /// </summary>
        internal int ReadRtfPicture
            (tc.ClsRtf rtf,
             int DefWidth,   // in 20ths of a point
             int DefHeight)  // in 20ths of a point
        {
	    int i, j, n, cnt, pict_lev, scale, BmSize = 0,
		d, k;
	    int hex_flag = 0;
	    bool pict_done = false, ignore_image = false;
	    tc.StrRtfPict pict;
	    string alt_str = "", alt_kw = "";
	    char[] hex = new char[4];
	    char hex_char, ch;
	    tc.StrRtfObject obj = new tc.StrRtfObject();
	    byte[] hdr_bytes;

	    pict_lev = rtf.GroupLevel;
	    cnt = 0;
	    pict = new tc.StrRtfPict();
	    pict.type = -1;
	    while (true)
	    {
		if (false == GetRtfWord(rtf))
		    return 1;
		if (rtf.GroupBegin)
		    continue;
		if (rtf.GroupEnd)
		{
		    // The loop ends only when the group that opened the picture closes, so nested groups
		    // are read through.
		    if (rtf.GroupLevel < pict_lev)
			break;
		    else
			continue;
		}
                // Once a picture is built, the rest of the group is read and discarded.
                if (pict_done || ignore_image)
                    continue;
		if (rtf.IsControlWord)
		{
		    if (0 == strcmpi(rtf.CurWord, "wmetafile"))
		    {
			pict.MetaType = rtf.IntParam;
			pict.type = 1;
		    }
		    else if (0 == strcmpi(rtf.CurWord, "emfblip"))
			pict.type = 9;
		    else if (0 == strcmpi(rtf.CurWord, "dibitmap"))
			pict.type = 0;
		    else if (0 == strcmpi(rtf.CurWord, "wbitmap"))
			pict.type = 4;
		    else if (0 == strcmpi(rtf.CurWord, "jpegblip"))
			pict.type = 5;
		    else if (0 == strcmpi(rtf.CurWord, "pngblip"))
		    {
			if (True(e.TerFlags3 & 268435456))
			    pict.type = 10;
			else
			    rtf.flags1 |= 4;
		    }
		    else if (0 == strcmpi(rtf.CurWord, "ssctl"))
			pict.type = 2;
		    else if (0 == strcmpi(rtf.CurWord, "picw"))
			pict.OrigWidth = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "pich"))
			pict.OrigHeight = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "picwgoal"))
			pict.width = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "piccropl"))
			pict.CropLeft = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "piccropr"))
			pict.CropRight = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "pichgoal"))
			pict.height = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "piccropt"))
			pict.CropTop = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "piccropb"))
			pict.CropBot = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "picscalex"))
			pict.ScaleX = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "picscaley"))
			pict.ScaleY = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "wbmbitspixel"))
			pict.BitsPerPixel = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "wbmplanes"))
			pict.planes = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "wbmwidthbytes"))
			pict.WidthBytes = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "sspicalign"))
			pict.align = rtf.IntParam;
		    else if (0 == strcmpi(rtf.CurWord, "sn"))
			ReadRtfShapeParam(rtf, out alt_kw);
		    else if (0 == strcmpi(rtf.CurWord, "sv"))
		    {
			if (0 == strcmpi(alt_kw, "wzDescription"))
			{
			    if ((k = ReadRtfShapeParam(rtf, out alt_str)) > 0)
				return k;
			}
			else
			    SkipRtfGroup(rtf);
		    }
		    else
		    {
			if (0 == strcmpi(rtf.CurWord, "bin"))
                        {
			    // The bin parameter gives the byte count of the raw data, which is kept in BmSize
			    // to stop the read loop below.
			    BmSize = (int)rtf.DoubleParam;
                            hex_flag = 1;
                            rtf.WordLen = 0;
			}
                        else if (0==strcmpi(rtf.CurWord,"picprop"))
                        {
                            continue;
                        }
                        else if (0==strcmpi(rtf.CurWord,"sp"))
                        {
                            continue;
                        }
                        else if (rtf.IgnoreText)
			    SkipRtfGroup(rtf);
		    }
		    if (hex_flag == 0)   // binary data follows the bin keyword
			continue;
		}
		// Puts the current word back into the input so that the data read starts with its first
		// character.
		for (i = rtf.WordLen - 1; i >= 0; i--)
		{
		    rtf.CurChar = rtf.CurWord[i];
		    PushRtfChar(rtf);
		}
		// To peek at the first two data bytes, 2 raw characters or 4 hex digits are read, decoded,
		// and then pushed back so the data read below sees them again.
		cnt = hex_flag == 1 ? 2 : 4;
		for (i = 0; i < cnt; i++)
		{
		    if (false == GetRtfChar(rtf))
			return 1;
		    hex[i] = rtf.CurChar;
		}
		if (hex_flag == 1)
		{
		    hex_char = hex[0];
		    ch = hex[1];
		}
		else
		{
		    hex_char = (char)(HexCharToInt(hex[0]) * 16 + HexCharToInt(hex[1]));
		    ch = (char)(HexCharToInt(hex[2]) * 16 + HexCharToInt(hex[3]));
		}
		for (i = cnt - 1; i >= 0; i--)
		{
		    rtf.CurChar = hex[i];
		    PushRtfChar(rtf);
		}
		// Data that begins with a 14-byte bitmap file header is treated as a DIB: the header is
		// skipped and BmSize is reduced by 14 so the binary count still ends at the right byte.
		if (hex_char == 'B' && ch == 'M')
		{
		    pict.type = 0;
		    cnt = 14;
		    for (i = 0; i < cnt; i++)
		    {
			if (hex_flag == 1)
			{
			    if (false == GetRtfChar(rtf))
				break;
			}
			else
			    if (false == GetRtfHexChar(rtf))
				break;
		    }
		    if (hex_flag == 1 && BmSize > 0)
			BmSize -= cnt;
		}

		d = 0;
		int INCRMT_SZ = 8192;
		n = 0;
		pict.data = null;
		// The buffer grows in steps of 8192 bytes. For example, the 8193rd byte resizes it to
		// 16384, and it is trimmed to n at the end.
		while (true)
		{
		    if (hex_flag == 1) // binary format
		    {
			if (false == GetRtfChar(rtf))
			    break;
		    }
		    else
			if (false == GetRtfHexChar(rtf))
			    break;
		    if (n >= d)
		    {
                        if (pict.data != null)
                            pict.data = ReAlloc(pict.data, d + INCRMT_SZ);
                        else
                            pict.data = new byte[INCRMT_SZ];
			d += INCRMT_SZ;
		    }
                    pict.data[n] = (byte)rtf.CurChar;
		    n++;
		    if (BmSize > 0 && n >= BmSize)
                        break;
		}
                pict.DataSize = n;
                pict.data=ReAlloc(pict.data, n);
                if (ignore_image)
                    continue;
		// Hex reading stops on a non-hex character, which is pushed back so the parser sees it
		// next.
		if (hex_flag == 0)
		    PushRtfChar(rtf);
		// Without a goal size, the default size is divided by the scale percent. For example,
		// DefWidth 1440 with picscalex 50 gives 2880, and a scale of 0 counts as 100.
		if (pict.width == 0 && DefWidth != 0)
		{
		    scale = pict.ScaleX == 0 ? 100 : pict.ScaleX;
		    if (scale > 0)
			pict.width = MulDiv(DefWidth, 100, scale);
		}
		if (pict.height == 0 && DefHeight != 0)
		{
		    scale = pict.ScaleY == 0 ? 100 : pict.ScaleY;
		    if (scale > 0)
			pict.height = MulDiv(DefHeight, 100, scale);
		}

		// create an image
		if (pict.type == 2)	 // OLE control
		{
		    // For a control picture, the data holds a NUL-terminated class name, and "Edit" is
		    // mapped to "TextBox".
		    pict.form = new tc.ClsForm();
		    pict.form.CtlClass = "";
		    for (i = 0; i < n; i++)
		    {
			ch = (char)pict.data[i];
			if (ch == 0)
			    break;
			pict.form.CtlClass += new string(ch, 1);
		    }
		    if (0 == strcmpi(pict.form.CtlClass, "Edit"))
			pict.form.CtlClass = "TextBox";
		    pict_done = true;
		    continue;
		}
                else if(pict.type==4)
                {
                    PixelFormat pxFormat = PixelFormat.Undefined;
                    // Only single-plane 1 bit-per-pixel bitmaps are accepted. The row stride must
                    // cover the width, and the data must cover every row. For example, width 10
                    // needs at least 2 bytes per row, and 2 bytes times 4 rows needs 8 bytes.
                    if (pict.planes != 1)
                        return 0;
                    if(pict.BitsPerPixel==1)
                        pxFormat=PixelFormat.Format1bppIndexed;
                    else
                        return 0;
                    if (pict.OrigWidth <= 0 || pict.OrigHeight <= 0 || pict.WidthBytes <= 0)
                        return 0;
                    if (pict.WidthBytes < ((long)pict.OrigWidth + 7) / 8)
                        return 0;
                    if ((long)pict.WidthBytes * pict.OrigHeight > n)
                        return 0;
                    try
                    {
                            IntPtr bitmapPtr = Marshal.AllocCoTaskMem(n);
                            Marshal.Copy(pict.data, 0, bitmapPtr, n);
                            Bitmap bmpimg = new Bitmap(pict.OrigWidth,pict.OrigHeight,pict.WidthBytes,
                                pxFormat, bitmapPtr);
                            pict.image = bmpimg;
                            // The Bitmap reads its pixels from this unmanaged block, so the
                            // pointer is kept in pict.pMem instead of being freed here.
                            pict.pMem = bitmapPtr;
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                }
		// these images need to read the headers
		else
		{
		    MemoryStream memStream = null;
		    if (pict.type == 0) // DIB bitmap
		    {
			// need to create a bitmap file header from the
			// the data bits that we have - this is a DIB bitmap
			COp.BITMAPINFOHEADER dib = new COp.BITMAPINFOHEADER();
                        IntPtr bitmapPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(dib));
			try
			{
                            // Only the info header is copied out to find biSize, biBitCount and
                            // biClrUsed; the temporary block is freed in every case.
                            Marshal.Copy(pict.data, 0, bitmapPtr, Marshal.SizeOf(dib));
                            dib = (COp.BITMAPINFOHEADER)Marshal.PtrToStructure(
                                bitmapPtr, typeof(COp.BITMAPINFOHEADER));
			}
			catch (Exception)
			{
			    return 0;
			}
			finally
			{
                            Marshal.FreeCoTaskMem(bitmapPtr);
			}
			// The offset to the pixel bits is the header size plus 4 bytes per palette entry. For
			// example, biSize 40 with 8 bits and no biClrUsed gives 40+1024=1064, and bfOffBits
			// becomes 1078.
			k = 4;
			j = dib.biSize;
			if (dib.biClrUsed > 0 && 
			    dib.biBitCount < 24)
			    d = j + dib.biClrUsed * k;
			else
			{
			    if (dib.biBitCount == 1)
				d = j + 2 * k;
			    else
			    if (dib.biBitCount == 4)
				d = j + 16 * k;
			    else
			    if (dib.biBitCount == 8)
				d = j + 256 * k;
			    else
				d = j;
			}
	
			int file_hdr_sz = 14;
			COp.BITMAPFILEHEADER info = new COp.BITMAPFILEHEADER();
			info.bfType = 19778;  // 'BM'
			info.bfSize = (uint)(pict.data.Length + file_hdr_sz);
			info.bfReserved1 = 0;
			info.bfReserved2 = 0;
			info.bfOffBits = (uint)(d + file_hdr_sz);

			hdr_bytes = info.GetBytes();
			d = pict.data.Length;
			// The 14-byte file header is placed in front of the DIB so Image.FromStream can decode
			// it as a bitmap file.
			byte[] bmp_bytes = new byte[file_hdr_sz + d];
			for (i = 0; i < file_hdr_sz; i++)
			    bmp_bytes[i] = hdr_bytes[i];
			for (i = 0; i < d; i++)
			    bmp_bytes[file_hdr_sz + i] = pict.data[i];
			memStream = new MemoryStream(bmp_bytes);
		    }
		    else
		    {
			memStream = new MemoryStream(pict.data);
		    }

		    try
		    {
			if (pict.type == 1 || pict.type == 9)
			    // metafile or emfblip type
			    pict.image = new Metafile(memStream);
			else
			    pict.image = Image.FromStream(memStream);
		    }
		    catch (Exception)
		    {
			return 0;
		    }
		}

                e.ImgDenX = e.ScrResX;
                e.ImgDenY = e.ScrResY;
                Image originalImage = pict.image;
                pict.ImageType = originalImage.RawFormat.Guid;
                if (pict.type == 1)  // wmetafile - Windows Metafile 16 bit
                    pict.ImageType = ImageFormat.Wmf.Guid;
                if (pict.type == 9) // MetaFile (32-bit) image - emfblip
                    pict.ImageType = ImageFormat.Emf.Guid;

		if (pict.ImageType == ImageFormat.Wmf.Guid
		    || pict.ImageType == ImageFormat.Emf.Guid)
		{
		    if(pict.type==1)
		    {
			// For a 16-bit metafile, a handle is built from the raw bits, and any missing goal
			// size is scaled by 1440/2540; for example, 2540 becomes 1440.
			pict.hMeta = COp.Win32.SetMetaFileBitsEx(pict.data.Length, pict.data);
			if (pict.width == 0)
			    pict.width = MulDiv(pict.OrigWidth, 1440, 2540);
			if (pict.height == 0)
			    pict.height = MulDiv(pict.OrigHeight, 1440, 2540);
		    }
		    if (pict.hMeta == (IntPtr)0)
		    {
                        pict.OrigWidth = (int)(originalImage.Width * 1440f / 2540f);
                        pict.OrigHeight = (int)(originalImage.Height * 1440f / 2540f);
		    }
                }
		else
		{
                    // Raster sizes are converted from pixels using 1440 per e.OrigScrResY for both
                    // axes. For example, 192 pixels at 96 gives 2880.
                    pict.OrigHeight = MulDiv(originalImage.Height, 1440, e.OrigScrResY);
                    pict.OrigWidth = MulDiv(originalImage.Width, 1440, e.OrigScrResY);
		}
                // After decoding, the picture is passed on as type 0 whatever its source format.
                pict.type = 0;

		if (pict.width == 0)
		{
		    pict.width = pict.OrigWidth;
		    if (e.ImgDenX != e.ScrResX)
			pict.width = MulDiv(pict.width, e.ScrResX, e.ImgDenX);
		}
		if (pict.height == 0)
		{
		    pict.height = pict.OrigHeight;
		    if (e.ImgDenY != e.ScrResY)
			pict.height = MulDiv(pict.height, e.ScrResY, e.ImgDenY);
		}
		// If either size is still zero, the enclosing shape's size is used when group flag
		// 33554432 is set; otherwise the picture is dropped.
		if (pict.width == 0 || pict.height == 0)
		{
		    tc.StrRtfGroup gp = rtf.group[pict_lev];
		    if (True(gp.gflags & 33554432))
		    {
			pict.width = gp.shape.width;
			pict.height = gp.shape.height;
		    }
		    if (pict.width == 0 || pict.height == 0)
			return 0;
		}
		pict_done = true;
	    }
	    if (false == pict_done)
		return 0;
	    // A picture used as a shape fill goes into a free font slot that the shape references.
	    // Inside a frame it is sized to that frame; otherwise it is imported as a regular picture
	    // object.
	    if (True(rtf.group[rtf.GroupLevel].shape.FrmFlags & SHAPE_EX_PICT))
            {
                if ((n = FindOpenSlot()) == -1)
                    return 0;
                if (false == BuildRtfPicture
                     (ref rtf.group[rtf.GroupLevel],
                      pict,
                      n))
                    return 0;
                rtf.group[rtf.GroupLevel].shape.FillPict = n;
                // set the desired dimensions of the picture if it is in a text box with set dimensions
                if (e.RtfParaFID > 0)
                {
                    e.TerFont[n].PictWidth = e.ParaFrame[e.RtfParaFID].width;
                    e.TerFont[n].PictHeight = e.ParaFrame[e.RtfParaFID].height;
                    SetPictSize(n, e.TerFont[n].PictHeight, e.TerFont[n].PictWidth, false);
                }
            }
	    else
		ImportRtfData
		    (6,
		     ref rtf.group[rtf.GroupLevel],
		     null,
		     pict, obj);
	    // Alt text from the wzDescription shape property is attached to the object that was just
	    // created.
	    if (e.CurObject >= 0 && alt_str.Length > 0)
		e.TerPictAltInfo(e.CurObject, false, ref alt_str);
	    rtf.flags = tc.ResetUintFlag(ref rtf.flags, RTFLAG_PICT);
	    return 0;
        }

        // Put a 16 bit integer into a byte array.
        // Return the new index position.
        internal int StuffRtfWord
            (byte[] mem,
             int idx,
             ushort val)
        {
            // Writes the value low byte first. For example, 0x1234 becomes 0x34 then 0x12, and the
            // index returned is idx+2.
            mem[idx++] = (byte)(val & 0xff);
            val >>= 8;
            mem[idx++] = (byte)(val & 0xff);
            val >>= 8;
            return idx;
        }

        internal int StuffRtfInt
            (byte[] mem,
             int idx,
             int val)
        {
            // Writes four bytes low byte first and returns idx+4. For example, 0x01020304 becomes
            // 04 03 02 01.
            mem[idx++] = (byte)(val & 0xff);
            val >>= 8;
            mem[idx++] = (byte)(val & 0xff);
            val >>= 8;
            mem[idx++] = (byte)(val & 0xff);
            val >>= 8;
            mem[idx++] = (byte)(val & 0xff);
            val >>= 8;
            return idx;
        }

        internal bool InitGroupForStyle
            (tc.ClsRtf rtf)
        {
	    // Resets the current group's character and paragraph formatting before a style definition
	    // is read, so the style records only its own settings on top of these values.
	    int gidx = rtf.GroupLevel;
	    tc.StrRtfGroup[] gp = rtf.group;
	    gp[gidx].ParaStyId = 0;
	    gp[gidx].CharStyId = 1;
	    gp[gidx].TypeFace = "";
	    gp[gidx].PointSize2 = 0;
	    gp[gidx].style = 0;
	    gp[gidx].TextColor = e.TerFont[0].TextColor;
	    gp[gidx].TextBkColor = tc.CLR_WHITE;
	    gp[gidx].UlineColor = tc.CLR_AUTO;
	    gp[gidx].LeftIndent =
		gp[gidx].RightIndent =
		gp[gidx].FirstIndent =
		gp[gidx].flags =
		gp[gidx].ParShading =
		gp[gidx].SpaceBefore =
		gp[gidx].SpaceAfter =
		gp[gidx].SpaceBetween =
		gp[gidx].LineSpacing = 0;
	    gp[gidx].ParaBkColor = tc.CLR_WHITE;
	    gp[gidx].ParaBorderColor = tc.CLR_AUTO;
	    gp[gidx].tab.count = 0;
            return true;
        }

        // Insert an RTF file at a specified location.
        // Return "true" if the RTF text was inserted.
        public bool TerInsertRtfFile
            (string FileName,
             int line,
             int col,
             bool repaint)
        {
	    char[] buf;
	    int data_len;

	    // The control is created first if it has no handle yet, before the file is read and
	    // inserted.
	    if (false == e.IsHandleCreated)
		e.TerCreateControl();
	    // When the file cannot be read into memory, nothing is inserted and false is returned.
	    if (null == (buf = e.TerFileToMem(FileName, out data_len)))
		return false;
	    return e.InsertRtfBuf
		(new string(buf),
		 line,
		 col,
		 repaint);
        }

        internal bool SetRtfLineOrient
            (tc.ClsRtf rtf,
             bool FlipH,
             bool FlipV)
        {
	    // Sizes of magnitude 1 or less, for example -1, are set to 0, and MinHeight then follows
	    // the height.
	    if (Math.Abs(e.ParaFrame[e.RtfParaFID].width) <= 1)
		e.ParaFrame[e.RtfParaFID].width = 0;
	    if (Math.Abs(e.ParaFrame[e.RtfParaFID].height) <= 1)
		e.ParaFrame[e.RtfParaFID].height = 0;
	    e.ParaFrame[e.RtfParaFID].MinHeight = e.ParaFrame[e.RtfParaFID].height;
	    // Horizontal flip is stored in flags2 bit 4 and vertical flip in bit 8, and each is set or
	    // cleared to match the arguments.
	    if (FlipH)
		e.ParaFrame[e.RtfParaFID].flags2 |= 4;
	    else
		tc.ResetUintFlag(ref e.ParaFrame[e.RtfParaFID].flags2, 4);
	    if (FlipV)
		e.ParaFrame[e.RtfParaFID].flags2 |= 8;
	    else
		tc.ResetUintFlag(ref e.ParaFrame[e.RtfParaFID].flags2, 8);
            return true;
        }
    }
}
