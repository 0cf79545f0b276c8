/*
 * Tracks and paints the editor's text selection, which lives in the shared e.Hilight* fields:
 * HilightType (0 none, 2 for a left-button, keyboard or API selection, 1 for a right-button one),
 * a begin and end row/column, and StretchHilight, which says whether the end still follows the
 * mouse or caret. SelectTerText and DeselectTerText set or clear it directly, TerSetHilight grows
 * it during mouse drags with a 40 ms autoscroll timer, and TerSetCharHilight and SyncHilight do
 * the same for shift-key caret moves. It also handles the mouse-wheel marker and its up/down
 * scroll timers, a 500 ms hover timer whose action draws a message box near the mouse, and the
 * border lines of a page frame.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE {
internal partial class CDraw : COp {

  // perform DG_SelectText
  public bool SelectTerText(
    int FirstLine,
    int FirstCol,
    int LastLine,
    int LastCol,
    bool repaint)
  {
    if (!e.IsHandleCreated)
      e.TerCreateControl();
    // A negative column means the line argument holds an absolute text position, which AbsToRowCol
    // splits into row and column; for example SelectTerText(120, -1, 130, -1, true) selects
    // between absolute positions 120 and 130.
    if(FirstCol < 0) {
      int Abs = FirstLine;
      AbsToRowCol(Abs, out FirstLine, out FirstCol);
    }
    if(LastCol < 0) {
      int Abs = LastLine;
      AbsToRowCol(Abs, out LastLine, out LastCol);
      if(FirstLine != LastLine || FirstCol != LastCol) {
        if(e.TerArg.WordWrap && LastCol == 0 && LastLine > 0) {
          if (LineEndsInBreak(LastLine - 1)) {
            LastLine--;
            LastCol = e.text[LastLine].len;
          }
        }
      }
    }
    // StretchHilight is false, so a later mouse move does not drag this end; TerSetHilight drops
    // such a selection when a button is pressed.
    e.HilightType = 2;
    e.HilightBegRow = FirstLine;
    e.HilightBegCol = FirstCol;
    e.HilightEndRow = LastLine;
    e.HilightEndCol = LastCol;
    e.StretchHilight = false;
    if(repaint) {
      // A selection exactly one position long on a format with style bit 0x80 and no ctl sets
      // PictureClicked; unless TerFlags bit 0x1000000 is set, drag objects are then shown instead
      // of a full repaint.
      int FormatNo = GetCurCfmt(e.HilightBegRow,e.HilightBegCol);
      e.PictureClicked = false;
      if(True(e.TerFont[FormatNo].style & 0x80)
      && e.TerFont[FormatNo].ctl==null)
      {
        int abs1 = RowColToAbs(e.HilightBegRow,e.HilightBegCol);
        int abs2 = RowColToAbs(e.HilightEndRow,e.HilightEndCol);
        e.PictureClicked = abs2 == abs1+1;
      }
      if(e.PictureClicked && False(e.TerFlags & 0x1000000))
      {
        e.PictureHilighted = false;
        ShowPictureDragObjects(FormatNo);
      }
      else PaintTer();
    }
    return true;
  }

  // perform DG_DeselectText
  public bool DeselectTerText(
    bool repaint)
  {
    if (!e.IsHandleCreated)
      e.TerCreateControl();
    // Only the type is reset; the row and column fields keep their old values, and every reader
    // checks HilightType first.
    e.HilightType = 0;
    if(repaint) PaintTer();
    return true;
  }

  // Starts or extends the hilight from the mouse position.
  internal unsafe bool TerSetHilight(
    MouseButtons button,
    int lParam,
    bool scrolling)
  {
    // Called for mouse moves with a button held, or with scrolling true while autoscrolling. It
    // anchors a new selection at the position stored before TerMousePos runs, moves the end to the
    // mouse, repaints only the changed lines when it can, and leaves the caret at the selection
    // end.
    int dx,dy;
    int EndCellId = 0;
    int YBeg,YEnd,SavedHilightType;
    MSG msg;
    bool HilightBegUpdated = false;
    bool HilightEndUpdated, SavedStretchHilight, SavedFrameRefreshEnabled;
    bool MouseMoved = false;
    bool StartHilight = e.HilightType == 0;
    bool ForwardHilight;
    bool ButtonDown;
    int MouseLin;
    int MouseCol;
    int MouseX;
    int HilightCol;
    bool IsTablePos;

    // With this TerFlags3 bit set, mouse drags leave the selection and timers untouched.
    if(True(e.TerFlags3 & 0x40000000))
      return true;
    // These locals keep the previous mouse position; after TerMousePos below, e.MouseLine,
    // e.MouseCol and e.MouseX are read as the new one.
    MouseLin = e.MouseLine;
    MouseCol = e.MouseCol;
    MouseX = e.MouseX;
    IsTablePos = True(e.TerOpFlags & 0x80000);
    KillHilightTimer();
    if(scrolling) {
      HilightBegUpdated = true;
    }
    else {
      // lParam carries signed 16-bit x and y; with tmAveCharWidth 8, a shift of more than 2 pixels
      // counts as movement, and vertically more than an eighth of the line height.
      dx = Math.Abs(((short) LOWORD(lParam)) - e.MouseX);
      dy = Math.Abs(((short) HIWORD(lParam)) - e.MouseY);
      if(dx > e.TerTextMet.tmAveCharWidth/4
      || dy > (e.TerTextMet.tmHeight + e.TerTextMet.tmExternalLeading)/8)
        MouseMoved = true;
      if(e.VerySmallMovement && MouseMoved)
        e.VerySmallMovement = false;

      TerMousePos(lParam,true);
      // With the table column-select cursor shown, the mouse inside the window and a type 2
      // selection starting in the same table, the whole drag is handed to HilightTableCol.
      if(e.TblSelCursShowing
      && e.MouseOverShoot==' '
      && e.HilightType == 2
      && InSameTable(e.text[e.HilightBegRow].cid,e.text[e.MouseLine].cid)) {
        return(HilightTableCol(e.MouseLine,false,true));
      }
    }
    if(MouseMoved) e.FrameClicked = false;
    ButtonDown = button == MouseButtons.Left
      || button == MouseButtons.Middle
      || button == MouseButtons.Right;
    if(ButtonDown || scrolling) {
      // The mouse is outside the text area, so the text scrolls with painting held off and the
      // mouse position snaps to the new caret; the column is kept on lines with PFLAG_RTL_CONTEXT.
      // HilightBegUpdated then forces a full repaint and arms the autoscroll timer below.
      if(e.MouseOverShoot != ' ') {
        e.PaintEnabled = false;
        ScrollText();
        e.PaintEnabled = true;
        e.MouseLine = e.CurLine;
        if(False(e.text[e.CurLine].flags2 & PFLAG_RTL_CONTEXT))
          e.MouseCol = e.CurCol;
        HilightBegUpdated = true;
      }
    }
    // Pressing a button over a fixed selection drops it, so the code below starts a new one.
    if(e.HilightType != 0
    && !e.StretchHilight
    && ButtonDown) {
      e.HilightType = 0;
      e.WrapFlag = 0;
      PaintTer();
    }
    // Left starts type 2, right type 1; any other button leaves HilightType 0, so no selection
    // begins. The end row of -1 can never equal the mouse line, which forces the end update below
    // on the first move.
    if(e.HilightType == 0) {
      switch (button) {
        case MouseButtons.Left:
          e.HilightType = 2;
          break;
        case MouseButtons.Right:
          e.HilightType = 1;
          break;
      }
      if(e.HilightType != 0) {
        e.HilightBegRow = MouseLin;
        e.HilightBegCol = MouseCol;
        e.HilightEndRow = e.HilightEndCol = -1;
        e.StretchHilight = true;
        e.HilightWithColCursor = false;
        e.Capture = true;
      }
      //  don't want to lose an insertion point after just a click
      e.VerySmallMovement = true;
    }
    // When the end lies forward of the anchor, the column moves one right so the character under
    // the mouse is included: anchor (3,4), mouse at (3,7) gives end column 8. Under word wrap it
    // stays below the line length.
    HilightCol = e.MouseCol;
    if(!HilightBegUpdated
    && e.MouseLine < e.TotalLines - 1
    && e.MouseCol < e.text[e.MouseLine].len) {
      if(e.HilightEndRow > e.HilightBegRow
      || e.HilightEndRow == e.HilightBegRow
      && (e.HilightEndCol > e.HilightBegCol
      || e.HilightEndCol == e.HilightBegCol
      && e.MouseX > MouseX
      && False(e.text[e.MouseLine].flags2 & PFLAG_RTL_CONTEXT)))
      {
        HilightCol++;
        if(e.TerArg.WordWrap && HilightCol >= e.text[e.MouseLine].len)
          HilightCol--;
      }
    }
    // if the end of the hilight should be one past the last
    //  column on the line ...
    if(!HilightBegUpdated
    && HilightCol == e.text[e.MouseLine].len - 1
    && True(e.TerOpFlags & 0x80000)
    && !(StartHilight && IsTablePos))
      ++HilightCol;
    // After a double click, while the mouse stays on DblClickEndRow, an end falling from
    // HilightBegCol up to DblClickEndCol is pushed to DblClickEndCol so the double-clicked range
    // stays whole; leaving that row clears the flag for good.
    if(e.DblClickHilight && e.MouseLine != e.DblClickEndRow)
      e.DblClickHilight = false;
    if(e.DblClickHilight
    && HilightCol >= e.HilightBegCol
    && HilightCol < e.DblClickEndCol)
      HilightCol = e.DblClickEndCol;
    // Nothing below runs unless the selection is stretching and its end would change; EndCellId
    // keeps the old end row's cid for the paint choice below.
    if(e.StretchHilight
    && !(e.HilightEndRow == e.MouseLine
    && e.HilightEndCol == HilightCol)) {
      HilightEndUpdated = true;
      if(e.HilightEndRow >= 0
      && e.HilightEndRow < e.TotalLines)
        EndCellId = e.text[e.HilightEndRow].cid;
      // With TerOpFlags bit 0x80000 (the bit read into IsTablePos), a forward selection dragged
      // above its start row, or a backward one dragged below it, keeps its end row and only moves
      // the end column to the line end or 0, unless the start row has a cid above 0 and the end
      // row's cid differs from it.
      if(True(e.TerOpFlags & 0x80000)) {
        if(e.HilightEndRow >= 0
        && e.HilightEndRow < e.TotalLines
        && e.HilightBegRow >= 0
        && e.HilightBegRow < e.TotalLines) {
          ForwardHilight = e.HilightEndRow > e.HilightBegRow
            || (e.HilightEndRow == e.HilightBegRow
            && e.HilightEndCol >= e.HilightBegCol);
          if(ForwardHilight
          && e.MouseLine < e.HilightBegRow
          && e.text[e.HilightBegRow].cid > 0)
            ForwardHilight = false;
          if(ForwardHilight && e.MouseLine < e.HilightBegRow) {
            // the hilight is not in a cell
            e.HilightEndCol = e.text[e.HilightEndRow].len - 1;
            if(e.HilightEndCol < 0) e.HilightEndCol = 0;
            HilightEndUpdated = false;
          }
          if(!ForwardHilight && e.MouseLine > e.HilightBegRow) {
            e.HilightEndCol = 0;
            HilightEndUpdated = false;
          }
          if(!HilightEndUpdated
          && e.text[e.HilightBegRow].cid > 0
          && e.text[e.HilightEndRow].cid != e.text[e.HilightBegRow].cid)
            HilightEndUpdated = true;
        }
      }
      if(HilightEndUpdated) {
        e.HilightEndRow = e.MouseLine;
        e.HilightEndCol = HilightCol;
      }
      // Both ends are clamped into the text: an overshooting begin goes to column 0 of the last
      // line, an overshooting end to that line's length.
      if(e.HilightBegRow >= e.TotalLines) {
        e.HilightBegRow = e.TotalLines - 1;
        e.HilightBegCol = 0;
      }
      if(e.HilightEndRow >= e.TotalLines) {
        e.HilightEndRow = e.TotalLines - 1;
        e.HilightEndCol = e.text[e.HilightEndRow].len;
      }
      if(HilightBegUpdated) {
        e.CurLine = e.MouseLine;
        e.CurCol = HilightCol;
        e.CurRow = e.CurLine - e.BeginLine;
        PaintTer();
      }
      else {
        // YBeg..YEnd spans the old caret line and the new mouse line, which are the only lines
        // whose highlighting can change.
        YBeg = e.CurLine;
        YEnd = e.MouseLine;
        if(e.CurLine > e.MouseLine) {
          YBeg = e.MouseLine;
          YEnd = e.CurLine;
        }
        // StretchHilight and FrameRefreshEnabled are off during this paint, and these three fields
        // are restored right after it.
        SavedStretchHilight = e.StretchHilight;
        e.StretchHilight = false;
        SavedFrameRefreshEnabled = e.FrameRefreshEnabled;
        e.FrameRefreshEnabled = false;
        SavedHilightType = e.HilightType;
        if(e.TerArg.PageMode) {
          e.CurLine = e.MouseLine;
          if(e.CurCol >= e.text[e.MouseLine].len
          && e.text[e.MouseLine].len > 0) {
            e.CurCol = e.text[e.MouseLine].len - 1;
          }
          // Page mode paints one extra line on each side with PaintFlag 3, or 4 when TerFlags2 bit
          // 32 is set, and 2 when the change stays on one line. Any check in the chain below
          // overrides it with 4, and outside page mode it is always 4.
          e.PaintBegLine = YBeg - 1;
          e.PaintEndLine = YEnd + 1;
          e.PaintFlag = 3;
          if(True(e.TerFlags2 & 32))
            e.PaintFlag = 4;
          if(YBeg == YEnd)
            e.PaintFlag = 2;
          if(e.text[e.HilightBegRow].cid != e.text[e.HilightEndRow].cid)
            e.PaintFlag = 4;
          else if(e.text[e.HilightEndRow].cid != EndCellId)
            e.PaintFlag = 4;
          else if(True(e.text[e.HilightBegRow].flags & 16384))
            e.PaintFlag = 4;
          else if(e.HasOverlayingFrames)
            e.PaintFlag = 4;
          else if(LineInfo(e.HilightBegRow, 1024))
            e.PaintFlag = 4;
          else if(LineTextAngle(e.HilightBegRow) > 0)
            e.PaintFlag = 4;
          e.WrapFlag = 0;
          PaintTer();
        }
        else {
          e.CurLine = e.MouseLine;
          e.CurRow = e.CurLine - e.BeginLine;
          e.PaintFlag = 4;
          e.WrapFlag = 0;
          PaintTer();
        }
        e.HilightType = SavedHilightType;
        e.StretchHilight = SavedStretchHilight;
        e.FrameRefreshEnabled = SavedFrameRefreshEnabled;
        e.CurLine = e.MouseLine;
        e.CurCol = HilightCol;
        // On the last line the caret is kept before the line's final position, unless it is at
        // column 0.
        if(e.CurLine + 1 == e.TotalLines && e.CurCol >= e.text[e.CurLine].len && e.CurCol>0)
          --e.CurCol;
        e.CurRow = e.CurLine - e.BeginLine;
        OurSetCaretPos();
      }
    }
    // After an autoscroll step, and with no mouse message (0x200 to 0x20A) waiting in the queue, a
    // 40 ms TIMER_HILIGHT timer is started unless one is already on.
    if(HilightBegUpdated) {
      if(!PeekMessage(out msg,(IntPtr)0,0x200,0x20A,2)) {
        if(!e.HilightTimerOn)
          e.HilightTimerOn = True(SetTimer(e.hTerWnd, TIMER_HILIGHT, 40));
      }
    }
    return(1!=0);
  }

  internal bool AdjustHilight() {
     int pfmt;
    if(e.HilightType == 2 && !e.PictureClicked) {
      if(AdjustBlockForTable(true)) PaintTer();
      if(e.HilightBegRow >= e.TotalLines) return true;
      pfmt = e.text[e.HilightBegRow].pfmt;
      if(True(e.PfmtId[pfmt].flags & PAGE_HDR_FTR)
      && !AllSelected()) {
        int i;
        for(i=e.HilightBegRow + 1; i<e.TotalLines; i++) {
          if(i > e.HilightEndRow) break;
          if(True(e.text[i].flags & LFLAG_HDRS_FTRS)) break;
        }
        if(i-1 < e.HilightEndRow) {
          e.HilightEndRow = i-1;
          e.HilightEndCol = e.text[e.HilightEndRow].len;
          PaintTer();
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Caret-key handling: with Shift held, a type 2 selection is anchored at the caret if none
  /// exists and set to stretch; without Shift a type 2 selection is dropped and repainted, while a
  /// type 1 one is left alone. The TerFlags5 bit 16 skips all of this after the timer and
  /// PictureClicked handling.
  /// </summary>
  internal bool TerSetCharHilight() {
    bool ShiftDown;
    KillHilightTimer();
    if(e.PictureClicked)
      e.HilightType = 0;
    if(True(e.TerFlags5 & 16))
      return true;
    ShiftDown = True(GetKeyState(VK_SHIFT) & 0x8000);
    if(ShiftDown) {
      if(e.HilightType != 2) {
        e.HilightType = 2;
        e.HilightEndRow = e.HilightBegRow = e.CurLine;
        e.HilightEndCol = e.HilightBegCol = e.CurCol;
      }
      e.StretchHilight = true;
    }
    else if(e.HilightType == 2) {
      e.HilightType = 0;
      PaintTer();
    }
    e.InputFontId = -1;
    e.PictureClicked = e.FrameClicked = false;
    e.HilightWithColCursor = false;
    return(1!=0);
  }

  /// <summary>
  /// HilightTimerOn makes repeated calls harmless: the timer is killed only once.
  /// </summary>
  internal bool KillHilightTimer() {
    if(e.HilightTimerOn) {
      KillTimer(e.hTerWnd,TIMER_HILIGHT);
      e.HilightTimerOn = false;
    }
    return(1!=0);
  }

  /// <summary>
  /// Moves the selection end to the caret. For a forward selection under word wrap, unless
  /// HilightAtCurPos is set, an end at column 0 after a line ending in a break moves to that line's
  /// end, and one more row back when LineInfo reports 32 on it.
  /// </summary>
  internal bool SyncHilight() {
    e.HilightEndRow = e.CurLine;
    e.HilightEndCol = e.CurCol;
    if(e.HilightEndRow > e.HilightBegRow
    || e.HilightEndRow == e.HilightBegRow
    && e.HilightEndCol > e.HilightBegCol) {
      if(e.TerArg.WordWrap && !e.HilightAtCurPos) {
        if(e.HilightEndCol == 0 && e.HilightEndRow > 0) {
          if(LineEndsInBreak(e.HilightEndRow - 1)) {
            --e.HilightEndRow;
            e.HilightEndCol = e.text[e.HilightEndRow].len;
            if(LineInfo(e.HilightEndRow,32)
            && e.HilightEndRow > 0) {
              --e.HilightEndRow;
              e.HilightEndCol = e.text[e.HilightEndRow].len;
            }
          }
        }
      }
    }
    return(1!=0);
  }

  /// <summary>
  /// Enters wheel mode: the wheel centre is stored as signed client coordinates from lParam and the
  /// full cursor is set, then the editor is repainted.
  /// </summary>
  internal bool ActivateWheel(int lParam) {
    if(e.CaretEngaged) DisengageCaret();
    if(e.PictureClicked) {
      e.HilightType = 0;
      e.PictureClicked = false;
    }
    e.WheelShowing = true;
    e.WheelX = (short) LOWORD(lParam);
    e.WheelY = (short) HIWORD(lParam);
    e.WheelCur = e.WheelFullCur;
    TerSetCursorShape(lParam,false);
    PaintTer();
    return(1!=0);
  }

  internal bool DrawWheel(Graphics gr) {
    int l,t;
    int ird = 14;
    System.Drawing.Color color,bkgnd;
    Pen pen;
    Point[] points = new Point[3];
    // The wheel centre is turned into drawing coordinates by removing the window rectangle's
    // offset and adding the window origin.
    l = e.WheelX - e.TerWinRect.left + e.TerWinOrgX;
    t = e.WheelY - e.TerWinRect.top + e.TerWinOrgY;
    // The marker is grey, or white if the page colour is that same grey, so it stays visible.
    color = ToColor (0x007F7F7F);
    if (color == PageColor() ) color = Color.White;
    bkgnd = PageColor();
    pen = new Pen(color);
    using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(bkgnd)) gr.FillEllipse(b,l - ird, t - ird, 2 * ird, 2 * ird);
    gr.DrawEllipse(pen,l - ird, t - ird, 2 * ird, 2 * ird);
    pen.Dispose();
    using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(color)) gr.FillEllipse(b,l-2, t-2, 5, 5);

    // With ird 14, the up arrow has its apex at (l, t-12) and base from (l-8, t-4) to (l+8, t-4);
    // the down arrow below is one pixel smaller, apex at (l, t+11) and base from (l-7, t+4) to
    // (l+7, t+4).
    points[0].X = l;
    points[0].Y = t - (ird - 2);
    points[1].X = l - (ird - 6);
    points[1].Y = t - 4;
    points[2].X = l + (ird - 6);
    points[2].Y = t - 4;
    using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(color)) gr.FillPolygon(b,points);

    points[0].X = l;
    points[0].Y = t + (ird - 3);
    points[1].X = l - (ird - 7);
    points[1].Y = t + 4;
    points[2].X = l + (ird - 7);
    points[2].Y = t + 4;
    using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(color)) gr.FillPolygon(b,points);

    return(1!=0);
  }

  /// <summary>
  /// Both scroll timers are always killed first; with reset true nothing is restarted.
  /// </summary>
  internal bool SetWheelTimer(int lParam, bool reset) {
    int y;
    int slWheelScrollTime = 100;
    if(e.WheelTimerUpOn) {
      KillTimer(e.hTerWnd,TIMER_WHEEL_UP);
      e.WheelTimerUpOn = false;
    }
    if(e.WheelTimerDownOn) {
      KillTimer(e.hTerWnd,TIMER_WHEEL_DOWN);
      e.WheelTimerDownOn = false;
    }
    if(reset) return(true);
    e.WheelCur = e.WheelFullCur;
    y = (short) HIWORD(lParam);
    // Within 14 pixels of the wheel centre nothing scrolls. Further away, the interval is 100 ms
    // divided by whole 14-pixel steps: 42 pixels above gives 100/3 = 33 ms.
    if(y <= e.WheelY-14) {
      e.WheelCur = e.WheelUpCur;
      int TimeOut = slWheelScrollTime / ((e.WheelY - y) / 14);
      e.WheelTimerUpOn = True(SetTimer(e.hTerWnd, TIMER_WHEEL_UP, TimeOut));
    }
    if(y >= e.WheelY+14) {
      e.WheelCur = e.WheelDownCur;
      int TimeOut = slWheelScrollTime / ((y - e.WheelY) / 14);
      e.WheelTimerDownOn = True(SetTimer(e.hTerWnd, TIMER_WHEEL_DOWN, TimeOut));
    }
    return(1!=0);
  }

  /// <summary>
  /// Does nothing unless the wheel is showing; otherwise timers stop, the wheel cursor is cleared
  /// and the marker is painted away.
  /// </summary>
  internal bool ResetWheel() {
    if(!e.WheelShowing) return true;
    SetWheelTimer(0,true);
    e.WheelShowing = false;
    if(True(e.WheelCur)) {
      e.WheelCur = null;
      TerSetCursorShape(0,false);
    }
    PaintTer();
    return(1!=0);
  }

  /// <summary>
  /// Arms the 500 ms hover timer for the mouse position in lParam. A move that stays on the same
  /// line and column as the pending or already finished hover is ignored, so the timer is not
  /// restarted for it.
  /// </summary>
  internal bool SetMouseStopTimer(int lParam) {
    e.MouseX = (Int16)LOWORD(lParam);
    int x = e.MouseX;
    e.MouseY = (Int16)HIWORD(lParam);
    int y = e.MouseY;
    if(e.MouseStopTimerOn && x == e.MouseStopX && y == e.MouseStopY)
      return true;
    e.MouseStopX = x;
    e.MouseStopY = y;
    TerMousePos(lParam,true);
    if(e.MouseStopTimerOn
    && e.MouseLine == e.MouseStopLine
    && e.MouseCol == e.MouseStopCol)
      return true;
    if(e.MouseStopDone
    && e.MouseLine == e.MouseStopLine
    && e.MouseCol == e.MouseStopCol)
      return true;
    e.MouseStopLine = e.MouseLine;
    // A line of -1 tells MouseStopAction to show nothing: the mouse is off a text line or a
    // TerOpFlags bit in 0x8080000 is set.
    if(!e.MouseOnTextLine || True(e.TerOpFlags & 0x8080000))
      e.MouseStopLine = -1;
    e.MouseStopCol = e.MouseCol;
    // A running timer is not restarted; its target line and column are simply updated.
    if (e.MouseStopTimerOn)
      return(true);
    SetTimer(e.hTerWnd, TIMER_MOUSE_STOP, 500);
    e.MouseStopTimerOn = true;
    e.MouseStopDone = false;
    return(true);
  }

  /// <summary>
  /// Runs once per hover: the timer is killed, any shown message is painted away, then a tracked
  /// comment or, failing that, a text link message is drawn. MouseStopDone blocks re-arming until
  /// the mouse reaches another character.
  /// </summary>
  internal bool MouseStopAction() {
    string text="";
    KillTimer(e.hTerWnd,TIMER_MOUSE_STOP);
    e.MouseStopTimerOn = false;
    if(e.MouseStopMsgOn) PaintTer();
    if(e.MouseStopLine >= 0) {
      if(TrackingComment(e.MouseStopLine,e.MouseStopCol,out text)) {
        DrawMouseStopMsg(e.TerGr,text);
      }
      else if(InvokeTextLink(false,e.MouseStopLine,e.MouseStopCol)) {
        DrawMouseStopMsg(e.TerGr,e.MsgString[221]);
      }
    }
    e.MouseStopDone = true;
    return(true);
  }

  internal bool DrawMouseStopMsg(Graphics gr, string text) {
    RECT r = new RECT();
    int w,h;
    Pen whitePen = Pens.White;
    Pen blackPen = Pens.Black;
    bool DeletePen = false;
    bool AltPosition=false;
    SolidBrush brush;
    int HzBorderWidth = 5;
    SIZE size;
    int nLen,i;
    int Lines=0;
    string[] p = new string[10];
    if(e.InPrintPreview) return true;
    nLen = text.Length;
    int LineStart = 0;
    // Text splits at each '\n' into at most 10 lines; empty text gives one empty line.
    for(i=0; i<=nLen; i++) {
      if(i==nLen || text[i]=='\n') {
        p[Lines] = text.Substring(LineStart,i-LineStart);
        ++Lines;
        LineStart = i+1;
        if(Lines >= 10) break;
      }
    }
    // Height is half a line more than the lines: two lines at font height 16 give 40. If the box
    // cannot fit, nothing is drawn, but MouseStopMsgOn is still set so the next action repaints.
    h = e.RulerFontHeight * Lines + e.RulerFontHeight/2;
    if(h >= e.TerWinHeight) {
      e.MouseStopMsgOn = true;
      return(true);
    }
    w = 0;
    for (i=0; i<Lines; i++) {
      GetTextExtentPoint(gr,e.RulerFontBold,p[i],p[i].Length,out size);
      if(size.cx > w) w = size.cx;
    }
    w += HzBorderWidth*2;
    if(w >= e.TerWinWidth) {
      e.MouseStopMsgOn = true;
      return(true);
    }
    // The box is placed 10 pixels above the mouse and centred on it; if it has to be clamped
    // vertically it is also moved sideways by w/2 + 10 toward the window's middle so it does not
    // cover the pointer.
    r.top = e.TerWinOrgY + (e.MouseStopY - e.TerWinRect.top - h - 10);
    if(r.top <= e.TerWinOrgY) {
      r.top = e.TerWinOrgY + 1;
      AltPosition = true;
    }
    r.bottom = r.top + h;
    if(r.bottom >= e.TerWinOrgY + e.TerWinHeight) {
      r.bottom = e.TerWinOrgY + e.TerWinHeight - 1;
      r.top = r.bottom - h;
      AltPosition = true;
    }
    r.left = e.TerWinOrgX + (e.MouseStopX - e.TerWinRect.left - w/2);
    if(AltPosition) {
      if(e.MouseStopX - e.TerWinRect.left < e.TerWinWidth/2)
        r.left += (w/2 + 2 * HzBorderWidth);
      else r.left -= (w/2 + 2 * HzBorderWidth);
    }
    if(r.left < e.TerWinOrgX) r.left = e.TerWinOrgX;
    r.right = r.left + w;
    if(r.right >= e.TerWinOrgX + e.TerWinWidth) {
      r.right = e.TerWinOrgX + e.TerWinWidth - 1;
      r.left = r.right - w;
    }
    // On a white page the light edge of the shadow box is drawn grey, and only that created pen is
    // disposed.
    if(PageColor() == Color.White) {
      whitePen = new Pen(ToColor(175,175,175));
      DeletePen = true;
    }
    brush = new SolidBrush(ToColor(255,255,225));
    gr.FillRectangle(brush,ToRectangle(r));
    brush.Dispose();
    DrawShadowBox(gr,r.left,r.top,r.right,r.bottom,whitePen,blackPen);
    PointF pointf = new PointF();
    int yy = r.top + e.RulerFontHeight/4;
    for(i=0; i<Lines; i++) {
      // Even-numbered lines use the bold ruler font, odd ones the regular font, so the first line
      // reads as a heading.
      Font font = True(i%2)? e.RulerFont : e.RulerFontBold;
      pointf.X = r.left + HzBorderWidth;
      pointf.Y = yy;
      gr.DrawString(p[i],font,Brushes.Black,pointf);
      yy += e.RulerFontHeight;
    }
    if(DeletePen) whitePen.Dispose();
    e.MouseStopMsgOn = true;
    return(true);
  }

  /// <summary>
  /// Draws the page frame's border sides from its FRAME_BORDER bits: 128 bottom, 256 top, 32 right,
  /// 64 left. Top and bottom are inset by the left border width in screen units, and when the
  /// MAX_FONTS bit is set only the top and left sides also get the 3-pixel pen.
  /// </summary>
  internal bool DrawPageBorder(Graphics gr, int FrameNo) {
    Pen blackPen = Pens.Black;
    Pen thickPen = null;
    int flags = e.frame[FrameNo].flags & FRAME_BORDER;
    int left,top,width,height,sidebar;
    if(True(flags & MAX_FONTS))
      thickPen = new Pen(Color.Black,3);
    left = e.frame[FrameNo].x;
    top = e.frame[FrameNo].y;
    width = e.frame[FrameNo].width;
    height = e.frame[FrameNo].height;
    sidebar = UnitToScrX(e.frame[FrameNo].LeftBorderWdth);
    if(True(flags & 128)) {
      DrawShadowLine(gr,left+sidebar,top+height-1,
        left+width-sidebar,top+height-1,blackPen,null);
    }
    if(True(flags & 256)) {
      DrawShadowLine(gr,left+sidebar,top,left+width-sidebar,top,
        blackPen,thickPen);
    }
    if(True(flags & 32)) {
      DrawShadowLine(gr,left+width-1,top,left+width-1,top+height,
        blackPen,null);
    }
    if(True(flags & 64)) {
      DrawShadowLine(gr,left,top,left,top+height,blackPen,thickPen);
    }
    if(True(thickPen)) thickPen.Dispose();
    return(true);
  }

} // end of class CDraw
} // namespace CalvoTia
