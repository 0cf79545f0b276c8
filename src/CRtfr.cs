using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalvoTia.TE {
  /// <summary>
  /// Reads RTF from a file or string into the control, saves undo for inserts, and fixes up lines
  /// afterwards.
  /// </summary>
  internal partial class CRtfr : COp {  // contains funcs for RTF input/output 11-25-05
    internal CRtfr(Tern Tern) : base(Tern) { e = Tern; }

   /// <summary>
   /// Returns 0 only for an exact ordinal match and 1 for any other pair, so it gives no ordering.
   /// </summary>
   internal int RtfCmp(string x, string y )  {  // 11-4-06
      if (x.Equals(y)) return 0;
      return 1;
    }

    /// <summary>
    /// Returns false when splitting the line at the insert point fails; otherwise returns the
    /// RtfRead result.
    /// </summary>
    public bool InsertRtfBuf(string  buf, int BufLen, int line, int col, bool repaint) {  // API
//
// line  -1 = current cursor pos, -2= end of doc
// col   -1 = line is an absolute position and col should be ignored
// repaint = true to repaint after insert operation
//
      bool SavePaint, ok, UseCurPos = false, UndoStarted;
      int p, FirstLine, CurFormat, ToLine=0, ToCol=0, UndoBegRow, UndoBegCol, UndoEndCell=0,
          GrpUndoRef, EndPos;
      int ReadMode = 2;
      bool InCell=false;
      int UndoBegPos;


      if (!e.IsHandleCreated) e.TerCreateControl();


      if (line < 0) {
        if (line == -2) {   // insert at end of doc
          e.CurLine = line = e.TotalLines - 1;
          e.CurCol  = col  = e.text[e.CurLine].len - 1;
          if (e.CurCol < 0) e.CurCol = col = 0;
          ReadMode = 5;    // append cells if placed at end of doc
        }
        else {
          line = e.CurLine;   // use current cursor position if caller sent back -1 for line
          col  = e.CurCol;
        }
      }
      else {
        if (col < 0)          AbsToRowCol(line, out line, out col);

        // With word wrap on, the column stays before the last char of the last line.
        if (! (line < e.TotalLines)) {  // insert pos out of range - use end of text
          line = e.TotalLines-1;
          col  = e.text[line].len;
          if (e.TerArg.WordWrap) --col;
          if (col < 0) col = 0;
        }

        if (line < 0) line = 0;   // force to a valid pos
        if (col > e.text[line].len) col = e.text[line].len;
        if (col < 0) col = 0;
      }

      if (True(e.TerOpFlags2 & 64)          &&
          e.ClipTblLevel > 0                                   ) {  // do not insert inside field moved table row   10-23-01

        CurFormat = GetCurCfmt(line, col);
        if (e.TerFont[CurFormat].FieldId == 7) {  // looking for left edge of field
          // The position moves only when both field char searches succeed.
          if (e.TerLocateFieldChar(7, null, false, ref line, ref col, false)) {
            if (e.TerLocateFieldChar(6, null, false, ref line, ref col, false)) {
              NextTextPos(ref line, ref col);    // move past begfield char
            }
          }
        }
      }

      e.CurLine = line;
      e.CurCol  = col;

      if (ReadMode == 2 && True(e.text[e.CurLine].cid)) InCell = true;   // inserting inside a table cell

      GrpUndoRef = e.UndoRef;

      UndoStarted = false;


      // When appending, undo starts at the document's last char.
      if (ReadMode == 5)                               // append cells
        UndoBegPos = RowColToAbs(e.TotalLines-1, e.text[e.TotalLines-1].len-1);
      else {
        UndoStarted = CheckForRowUndo(
            ReadMode, out UndoBegPos, out UndoEndCell, buf );
        if (! UndoStarted)
          UndoBegPos = RowColToAbs(e.CurLine, e.CurCol);
      }

      ok = false;

      // The line is split at the cursor so the read starts at column 0. The split skips undo
      // because undo for the whole insert is saved after the read. If the split fails, nothing is
      // read.
      if (e.CurCol > 0) {                              // beginning of paragraph required for RTF
        SavePaint = e.PaintEnabled;
        e.PaintEnabled = false;
        ok = TerSplitLine(0, e.TabAlign, /* skip undo */ true);
        e.PaintEnabled = SavePaint;

        UseCurPos = true;

        if (! ok)  return false;
      }

      // Clears cid on the lines from the nearest line above with flag 4 (or from the first line)
      // down to the line before the cursor.
      if (e.InUndo && True(e.TerOpFlags2 & 262144)) {  // extra cells were marked for insert - move back before it if possible
        for (p = e.CurLine-1;! (p < 0); p--)
          if (True(e.text[p].flags & 4)) break;

        for (p = Math.Max(p, 0); p < e.CurLine; p++) e.text[p].cid = 0;    // remove cell ids from paragraphs scanned above
      }

      // Clip table state is reset for a new insert unless a field-moved table row is pending or
      // undo is running.
      if (False(e.TerOpFlags2 & 64) && ! e.InUndo) {
        e.ClipEmbTable = True(e.TerFlags3 & 8192);
        e.ClipTblLevel = 0;
      }

      FirstLine = e.CurLine;

      ok = RtfRead(ReadMode, null, buf, BufLen);

      // After a split the text before the cursor is on the previous line, so the wrap or merge
      // starts one line earlier to include it.
      if (FirstLine > 0 && UseCurPos) --FirstLine;

      if (e.TerArg.WordWrap)
        WordWrap(FirstLine, e.CurLine-FirstLine+1);

      if (!e.TerArg.WordWrap && e.CurLine > FirstLine) {
        MergeRtfLinePieces(FirstLine, e.CurLine);
      }

      AbsToRowCol(UndoBegPos,    out UndoBegRow, out UndoBegCol);

      EndPos = RowColToAbs(e.CurLine, e.CurCol);
      // When a read into a cell ended at column 0 of a different cell, the end is pulled back one
      // position. This also needs the previous line's cell to be nonzero and to pass LineInfo(...,
      // 48).
      if (InCell && e.CurCol == 0 && e.CurLine > 0 &&
          e.text[e.CurLine].cid != e.text[e.CurLine-1].cid &&
          e.text[e.CurLine-1].cid > 0 && LineInfo(e.CurLine-1, 48)) EndPos--;

      // ToLine/ToCol address the last inserted char, one before EndPos.
      AbsToRowCol(EndPos - 1,  out ToLine, out ToCol);

      if (ok) {
        // Undo is saved only when the read succeeded. A row undo is grouped with the 'D' record
        // saved in CheckForRowUndo.
        if (UndoStarted)
          this.SaveUndoRows(UndoBegRow, UndoBegCol, UndoEndCell, GrpUndoRef);
        else
          SaveUndo(UndoBegRow, UndoBegCol, ToLine, ToCol, 'I');
      }

      if (repaint) PaintTer();

      return ok;
    }

    internal bool CheckForRowUndo(
//
//  check for insertion of rtf table cells into an existing table row.
//  Save undo for the affected rows, return the position where they begin
//  and the cell id that follows them
//
        int RtfReadMode, out int UndoBegPos, out int UndoEndCell, string buf ) {

      int cid, i, SaveTblLevel;
      int RowId, NextRow, FirstCell, LastCell, line, TableLevel, FirstLine;
      bool transition;
      int LastLine;

      bool IsAppend = false;

      UndoBegPos = UndoEndCell = 0;

      // Row undo applies only outside undo, for mode 2, when the cursor line is in a cell and buf
      // holds a \cell word.
      if (e.InUndo ||
          RtfReadMode != 2) return false;                // only for insert in mid paragraph

      cid         = e.text[e.CurLine].cid;
      if (cid == 0) return false;

      if (buf == null || buf.Length == 0) return false;   // 11-5-06

      IsAppend = buf.IndexOf("\\cell") >= 0;

      if (! IsAppend) return false;


      cid         = LevelCell(0, -cid);    // level zero cell that highlighted row belongs to
      RowId       = e.cell[cid].row;

      // Walks back from the cursor's row while the row has a cell with flag 16. It stops at the
      // first row, at a row with flag 32768, or at a row with no such cell.
      for (; ! (RowId < 0); RowId = e.TableRow[RowId].PrevRow) {
        if (e.TableRow[RowId].PrevRow <= 0 || 
            True(e.TableRow[RowId].flags & 32768) ) break;  // 9-10-06

        FirstCell = e.TableRow[RowId].FirstCell;

        for (; FirstCell > 0; FirstCell = e.cell[FirstCell].NextCell)
          if (True(e.cell[FirstCell].flags & 16)) break;

        if (! (FirstCell > 0)) break;
      }

      transition = false;

      FirstCell = e.TableRow[RowId].FirstCell;
      TableLevel = e.cell[FirstCell].level;

      // Scans up from the cursor line. Deeper nested lines are skipped and a shallower level stops
      // the scan. Otherwise it stops on the first line above the block of FirstCell's lines, and
      // ++line then points at the block's first line.
      for (line=e.CurLine; ! (line < 0); line--) {
        i = e.text[line].cid;
        if (e.cell[i].level > TableLevel) continue;        // assumed nested table

        if (e.cell[i].level < TableLevel) break;

        if (i == FirstCell) transition = true;

        if (transition && i != FirstCell) break;
      }

      ++line;

      FirstLine = line;
      UndoBegPos = RowColToAbs(line, 0);


      // Walks forward while the row has a cell spanning more than one row. It stops at the last
      // row or before a row with flag 32768.
      for (; ! (RowId < 0); RowId = e.TableRow[RowId].NextRow) {
        NextRow = e.TableRow[RowId].NextRow;

        if (NextRow <= 0 ||
        True(e.TableRow[NextRow].flags & 32768)) break;  // 9-10-06

        FirstCell = e.TableRow[RowId].FirstCell;

        for (; FirstCell > 0; FirstCell = e.cell[FirstCell].NextCell)
          if (e.cell[FirstCell].RowSpan > 1) break;

        if (! (FirstCell > 0)) break;
      }


      transition = false;

      LastCell = e.TableRow[RowId].LastCell;
      TableLevel = e.cell[LastCell].level;
      line     = e.CurLine;

      // Scans down to the first line past LastCell's lines at this level. That line's cid is
      // returned as UndoEndCell.
      for (; line < e.TotalLines; line++) {
        i = e.text[line].cid;
        if (e.cell[i].level > TableLevel) continue;        // assumed nested table

        if (e.cell[i].level < TableLevel) break;

        if (i == LastCell) transition = true;

        if (transition && i != LastCell) break;
      }

      LastLine = line;

      UndoEndCell = e.text[LastLine].cid;

      // ClipTblLevel and ClipEmbTable are put back after SaveUndo, so the call leaves the values
      // set for the paste unchanged.
      SaveTblLevel = e.ClipTblLevel;
      bool SaveEmbTable = e.ClipEmbTable;

      SaveUndo(FirstLine, 0, LastLine-1, e.text[LastLine-1].len-1, 'D');

      e.ClipTblLevel = SaveTblLevel;
      e.ClipEmbTable = SaveEmbTable;


      return true;
    }

    internal bool SaveUndoRows(int UndoBegRow, int UndoBegCol,
//
// RTF table row was changed - save undo before AND AFTER read
//
                               int UndoEndCell, int GrpUndoRef) {

      int j;
      int line;

      line = UndoBegRow;
      // Finds the first line of the cell that followed the row block before the read. The undo
      // block ends on the line before it, without that line's last char.
      for (; line < e.TotalLines; line++)  // find EOL of undo block
        if (e.text[line].cid == UndoEndCell) break;

      j = line-1;
      // Uses the undo ref taken before CheckForRowUndo, so this 'S' record shares a ref with the
      // 'D' record.
      e.UndoRef = GrpUndoRef;

      SaveUndo(UndoBegRow, UndoBegCol, j, e.text[j].len-1, 'S');
      return true;
    }



    /// <summary>
    /// input 0 reads InFile; any other value reads StrBuf up to BufLen. Returns true only when the
    /// rtf header was accepted.
    /// </summary>
    internal bool RtfRead(int input, string InFile, string StrBuf, int BufLen) {

      System.IO.FileStream iFile = null;
      tc.ClsRtf rtf = null;
      tc.StrRtfGroup[] group = null;
      tc.StrRtfPict pict = new tc.StrRtfPict();
      tc.StrRtfObject obj = new tc.StrRtfObject();
      bool restoreCursor=false;       // 5-4-06

      Cursor savcur = null;

      int  ec, k;
      bool HeaderOk;

      HeaderOk = false;

      dm("RtfRead");

      e.RtfInput = input;
      e.FootnoteRest = "";
      e.FootnoteRestFont = 0;

      if (input == 0) {                                             // file
        InFile = InFile.Trim();

        if (InFile.Length == 0) return false;

        if (! System.IO.File.Exists(InFile))
          iFile = null;
        try {
          iFile = new System.IO.FileStream(InFile,
                            System.IO.FileMode.Open,
                            System.IO.FileAccess.Read);
        } catch (IOException) {
          return PrintError(28, "RtfRead");
        }
      }

      for (k=0; k < e.TotalTableRows; k++) {                /// 9-10-06
        if (e.TableRow[k].InUse) {                          // mark rows currently loaded in doc
          e.TableRow[k].flags |= 16384;                     // RTF will reset row id when impacted
        }
        tc.ResetUintFlag(ref e.TableAux[k].flags, 55);       // need to adjust backgrounds if these rows deleted
      }

      for (k=0; k < e.TotalCells; k++) {
        if (e.cell[k].InUse) {
          e.cell[k].flags |= 1024;                          // used by check undo func to see assoc of cell to row
          tc.ResetUintFlag(ref e.CellAux[k].flags, tc.CLAUX_RTF_CELL);
        }
      }

      for (k=0; k < e.TotalReviewers; k++) e.reviewer[k].RtfId = k;  // set ids to use in parsing 4-27-06


      rtf = new tc.ClsRtf();

      rtf.InitArray();

      int section = GetSection(e.CurLine);

      // Page size is converted to twips at 1440 per inch, so 8.5 inches gives 12240.
      rtf.PaperWidth  = (int)InchesToTwips(e.TerSect1[section].PgWidth);
      rtf.PaperHeight = (int)InchesToTwips(e.TerSect1[section].PgHeight);
      rtf.InitTblCol  = -1;
      rtf.CurTabType  = 0;                                // 7-22-01
      rtf.lang        = e.DefLang;

      if (e.TotalLines == 1 && e.text[0].len <= 1)
        rtf.EmptyDoc = true;

      if (input == 0)
        rtf.iFile = iFile;
      else {
        rtf.buf = StrBuf.ToCharArray();
        rtf.BufLen = BufLen;
        rtf.iFile = null;
      }

      group = rtf.group = new tc.StrRtfGroup[50];       // 5-4-06

      for (int i=0; i < 50; i++) {
        group[i] = new tc.StrRtfGroup();
        group[i].init();
      }

      group[0].rtf        = rtf;
      group[0].CharStyId  = 1;
      group[0].CharSet    = 1;
      group[0].CellPatBC  = tc.CLR_WHITE;
      group[0].CellBorderType = 8;
      group[0].ParaBkColor= tc.CLR_WHITE;
      group[0].CharPatBC  = tc.CLR_WHITE;
      group[0].shape.WrapType  = 1;
      group[0].shape.WrapSide  = 0;
      group[0].shape.type      = -1;
      group[0].UcIgnoreCount   = 1;
      group[0].TextBoxMargin   = -1;
      group[0].OutlineLevel    = -1;
      group[0].RowBand         = -2;
      group[0].ParaBorderColor = tc.CLR_AUTO;
      group[0].TypeFace        = e.TerArg.FontTypeFace;
      group[0].FontFamily      = "nil";
      // RTF font sizes are in half-points, so a 12 point default becomes 24.
      group[0].PointSize2      = 2 * e.TerArg.PointSize;
      group[0].TextColor       = e.TerFont[0].TextColor;
      group[0].TextBkColor     = tc.CLR_WHITE;
      group[0].UlineColor      = tc.CLR_AUTO;

      for (int i=0; i < 19; i++) group[0].BorderColor[i] = tc.CLR_AUTO;

      group[0].blt = e.TerBlt[0];

      e.RtfParaFID = e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;

      e.RtfInEquation = false;
      e.RtfParaFrameInfo = new tc.StrRtfParaFrameInfo();
      e.FirstFreeCellId = 0;

      bool SavePaint = e.PaintEnabled;   // 6-7-06
      e.PaintEnabled = false;

      HeaderOk = false;

      // Nothing is parsed unless the stream opens with a group followed by the rtf control word,
      // in any case. Otherwise HeaderOk stays false and only cleanup runs.
      if (GetRtfWord(rtf) &&
          True(rtf.GroupBegin)      ) {                   // look for RTF tag

        if (GetRtfWord(rtf) && rtf.IsControlWord) {       // control word expected

          rtf.CurWord = rtf.CurWord.ToUpper();                   // 5-3-06  allow rtf/RTF etc
          if (strcmpi("RTF", rtf.CurWord) == 0) {

            InitRtfGroup(rtf, rtf.GroupLevel);                  // init for new section

            if (False(e.TerFlags & 512)) {        // dont' even set in case user frozen window
              savcur = e.Cursor;
              e.Cursor = Cursors.WaitCursor;
              restoreCursor = true;
            }

            if (ImportRtfData(1, ref group[rtf.GroupLevel], null, pict, obj)) {

              rtf.sect = e.TerSect[rtf.InitSect].Copy();

              if (True(e.TerFlags3 & 32768)) rtf.sect.IsPortrait = true;

              // Levels below the current one take its flags, frame flags, level and frame info.
              for (int i=0; i < rtf.GroupLevel; i++) {             // rtfr and tern use same groups
                group[i].flags      = group[rtf.GroupLevel].flags;
                group[i].FrmFlags   = group[rtf.GroupLevel].FrmFlags;  // 5-31-06
                group[i].level      = group[rtf.GroupLevel].level;
                group[i].ParaFrameInfo = group[rtf.GroupLevel].ParaFrameInfo;  // 6-6-06  group stack is from the RTF version
              }

              rtf.InitialCell   = e.RtfCurCellId;
              rtf.InitialParaFID= e.RtfParaFID;
              rtf.SectGroup     = rtf.GroupLevel;

              HeaderOk = true;

              while (GetRtfWord(rtf)) {

                if (rtf.IsControlWord) {

                  ec = ProcessRtfControl(rtf);

                  // Codes 1 and 2 stop the parse with errors 39 and 124 plus the current word's
                  // details. Code 3 stops without an error. HeaderOk stays true, so the read still
                  // returns true.
                  if (ec == 1) {
                    string msg = string.Format("pos: {0}, control: {1}, beg group: {2}, end group: {3}, word: {4}, word len: {5}, param: {6}",
                                                 rtf.FilePos, rtf.IsControlWord, rtf.GroupBegin, rtf.GroupEnd, rtf.CurWord, rtf.WordLen, rtf.IntParam);

                    PrintError(39, msg);
                    break;
                  }
                  else if (ec == 2) {
                    string msg2 = string.Format("pos: {0}, control: {1}, beg group: {2}, end group: {3}, word: {4}, word len: {5}, param: {6}",
                                                  rtf.FilePos, rtf.IsControlWord, rtf.GroupBegin, rtf.GroupEnd, rtf.CurWord, rtf.WordLen, rtf.IntParam);

                    PrintError(124, msg2);
                    break;
                  }
                  else if (ec == 3) break;

                  if (rtf.SuspendReading) break;
                }
                else {
                  // A failed send ends the parse.
                  if (rtf.WordLen > 0 && ! CopyToOutBuf(rtf)) break;
                }
              }
            }
          }
        }
      } // RTF TAG

      // Flushes text still in the out buffer before the closing pass.
      SendRtfText(rtf);

      if (rtf.OpenRowId > 0) DeleteRtfRow(rtf, rtf.OpenRowId);

      // The closing ImportRtfData pass runs only when the header was accepted. Otherwise InRtfRead
      // is cleared directly.
      if (HeaderOk) ImportRtfData(2, ref group[0], rtf, pict, obj);
      else    e.InRtfRead = false;

      if (restoreCursor) e.Cursor = savcur;

      if (null != iFile)  iFile.Close();
      	
      if (e.RtfInput   == 0 &&
          True(e.TerFlags5 & 2) &&
          e.Parent != null       )
        e.Parent.Text = InFile;

      e.PaintEnabled = SavePaint;

      return HeaderOk;
    }

    internal bool CopyToOutBuf(tc.ClsRtf rtf) {  // 11-6-06
//
// just copy word to end of buf - send when buf gets filled
//

      int k;
      tc.StrRtfGroup[] group = rtf.group;

      // While SkipSpaces is set, a word made only of spaces is dropped.
      if (rtf.SkipSpaces) {
        for (k=0; k < rtf.WordLen; k++) if (rtf.CurWord[k] != ' ') break;
        if (k == rtf.WordLen) return true;
      }

      if (group[rtf.GroupLevel].IgnoreCount > 0) {     // remove control word chars controlled by /uc
        int i = group[rtf.GroupLevel].IgnoreCount > rtf.WordLen ? rtf.WordLen : group[rtf.GroupLevel].IgnoreCount;
        rtf.CurWord = rtf.CurWord.Substring(i);        // do not include first char
        rtf.WordLen = rtf.CurWord.Length;
        group[rtf.GroupLevel].IgnoreCount -= i;
      }

      if (rtf.WordLen  > 0) {          // send buf when 80 char read
        // The buffer is sent first when this word would push it past 80 chars or it holds Unicode.
        // Example: 75 buffered plus a 10-char word sends the 75 first. A word longer than 80 is
        // still appended whole.
        if (rtf.OutBufLen + rtf.WordLen > 80 || rtf.OutBufHasUnicode)       // 5-12-07
          if (! SendRtfText(rtf)) return false;  // 3-14-07

        rtf.OutBuf += rtf.CurWord;
        rtf.OutBufLen += rtf.WordLen;
      }

      return true;
    }

    internal bool MergeRtfLinePieces(int FirstLine, int LastLine) {  // 11-11-06
//
// merge line pieces after insert/paste complete
//
      int i, j, LineLen, n;
      int FirstPiece = 0, k;
      char[] ldata = new char[1];
      char[] LineTxt;
      char ch;
      ushort[] lcfmt = new ushort[1];
      ushort[] LineCfmt;
      bool DoWW;
      int CurPos;


      CurPos = 0;
      i = 0;

      // CurPos becomes the cursor's offset from the document start, less one for every ParaChar
      // ending a line from FirstLine on. The walk at the end turns it back into a line and column
      // once lines are merged.
      for (;! (i > e.CurLine); i++) {
        if (i < e.CurLine) k = e.text[i].len;
        else k = e.CurCol;

        CurPos += k;

        if (k > 0 && i >= FirstLine) {
          if (e.text[i].txt[k-1] == e.ParaChar) --CurPos;
        }
      }

      k = 0;
      i = FirstLine;

      for (; ! (i > LastLine); i++) {
        if (k == 0)   FirstPiece = i;             // first merged piece

        LineLen = e.text[i].len;
        if (LineLen > 0) ch = e.text[i].txt[LineLen-1];  
        else             ch = '\0';

        DoWW = false;
        if (ch == e.ParaChar || lstrchr(e.BreakChars, ch)) DoWW=true; 

        if (DoWW) LineAlloc(i, LineLen, LineLen-1);

        LineLen = e.text[i].len; 

        // A first piece already at 1000 chars stays on its own and k stays 0.
        if (k == 0 && LineLen >= 1000) {
          // line already full - nothing to join
        } else {
          j = -1;
          // When adding this line would bring the group to 1000 chars or more, the group ends at
          // the previous line and i steps back, so after the loop increment this line starts a new
          // group. Example: k=600 and LineLen=500 gives 1100, so the 600 buffered chars are
          // flushed and this line is read again.
          if (k > 0 && k+LineLen >= 1000) j=i= i-1;
          
          if (j == -1) {  
            LineTxt = e.text[i].txt;
            LineCfmt = OpenCfmt(i);
            ldata = ReAlloc(ldata, k + LineLen);
            lcfmt = ReAlloc(lcfmt, k + LineLen);

            for (int t=0; t < LineLen; t++) {
              ldata[k+t] = LineTxt[t];
              lcfmt[k+t] = LineCfmt[t];
            }
            CloseCfmt(i);
            k += LineLen;
            if (DoWW || i == LastLine) j=i;
          }

          if (j != -1) {
            if (j < FirstPiece) j = FirstPiece;
            // A group of one line is left in place. Otherwise the joined text goes into the
            // group's first line and the other n lines are deleted. LastLine and i move back by n,
            // so the scan goes on at the next unmerged line.
            if (j > FirstPiece) {
              LineAlloc(FirstPiece, e.text[FirstPiece].len, k);

              LineTxt = e.text[FirstPiece].txt;
              LineCfmt = OpenCfmt(FirstPiece);
              for (int t=0; t < k; t++) {
                LineTxt[t] = ldata[t];
                LineCfmt[t] = lcfmt[t];
              }
              CloseCfmt(FirstPiece);

              n = j - FirstPiece;
              MoveLineArrays(FirstPiece + 1, n, 'D');
              LastLine -= n;
              i        -= n;
            }

            k = 0;
          }
        }
      }

      i = FirstLine;
      for (;! (i > LastLine); i++) {
        e.text[i].pfmt = 0;           // all pieces of line share same paratag info

        e.TotalPfmts = 1;

        if (True(e.text[i].tabw)) FreeTabw(i);
      }

      e.CurLine = e.CurCol = 0;

      while (! (CurPos < 0)) {
        if (!(CurPos < e.text[e.CurLine].len)) CurPos -= e.text[e.CurLine].len;
        else {
          e.CurCol = CurPos;
          break;
        }
        if (!(e.CurLine < e.TotalLines - 1)) {
          e.CurCol = e.text[e.TotalLines - 1].len;
          break;
        }
       e.CurLine++;
      }

      if (e.CurCol < 0) e.CurCol = 0;

      return true;
    }


    internal bool HideHiddenParaMarkers() {
//
// 7-25-07
// look for unhidden EOL markers following hidden text,
//  replace the EOL marker and give the following lines the same paragraph attributes
//
      int CurFormat, CurAttrs, CurLine, CurLen;
      bool TransitoryHtag = true;
      bool OkToHide;


      CurLine = 0;

      for (;CurLine < e.TotalLines-1; CurLine++) {
        CurLen = e.text[CurLine].len;
        if (CurLen == 0) continue;

        // TransitoryHtag stays true while every nonempty line since the last paragraph or break
        // end is hidden. A marker is replaced only once it has gone false.
        if (TransitoryHtag && ! IsHiddenLine(CurLine))
          TransitoryHtag = false;

        char[] txt = e.text[CurLine].txt;

        if (! txt[CurLen-1].Equals(e.ParaChar)) {           // not a paragraph marker
          if (IsBreakChar(txt[CurLen-1])) TransitoryHtag = true;  // embedded EOL char
        }
        else {                      // EOL marker
          CurFormat = GetCurCfmt(CurLine, CurLen-1);
          // Only a marker with style bit 64 is replaced, and only when the next line has the same
          // cell and fid.
          if (! TransitoryHtag &&
              True(e.TerFont[CurFormat].style & tc.STYLE_HIDDEN) &&
              e.text[CurLine].cid == e.text[CurLine+1].cid &&
              e.text[CurLine].fid == e.text[CurLine+1].fid   ) {   // don't match cell markers etc

            OkToHide = true;

            if (e.text[CurLine+1].len > 0) {
              char[] nxtxt = e.text[CurLine+1].txt;

              if (IsHdrFtrChar(nxtxt[0]))            OkToHide = false;     // hdr/ftr line
              if (nxtxt[e.text[CurLine+1].len-1] == 20) OkToHide = false;  // do not include if beg and end together on line 7-25-07
            }

            if (OkToHide) {
              // The marker becomes char 5, tagged HPARA with the next line's pfmt. The lines after
              // it then take this line's pfmt and style, up to the next line ending in a break
              // char.
              e.text[CurLine].txt[CurLen-1] = '\u0005';
              SetTag(CurLine, CurLen-1, 5, "HPARA", null, e.text[CurLine+1].pfmt);
              CurAttrs = e.text[CurLine].pfmt;

              tc.ResetUintFlag(ref e.text[CurLine].flags, 1);
              tc.ResetUintFlag(ref e.text[CurLine+1].flags, 4);

              // The outer loop's increment then moves past the line where the inner loop stopped.
              CurLine++;

              for (; CurLine < e.TotalLines; CurLine++) {   // set CurLine to attrs til EOL
                CurLen    = e.text[CurLine].len;
                if (! (CurLen > 0)) continue;             // empty line

                e.text[CurLine].pfmt = CurAttrs;
                ChangeLineTextStyle(CurLine, e.PfmtId[CurAttrs].StyId);

                char ch = e.text[CurLine].txt[CurLen-1];

                if (IsBreakChar(ch)) break;
              }
            }
          }
          TransitoryHtag = true;
        }
      }

      return true;
    }


  }
}
