/*
 * Paints a range of screen rows of the current frame onto a Graphics surface and then draws that
 * frame's border. PaintRows first fixes the frame's screen bounds and the ordered highlight block,
 * and may clear the whole frame. For each row it then works out the row's top, height and left
 * offset in the RowY, RowHeight and RowX arrays, builds a display copy of the line text and
 * formats, paints the left margin and bullet, and calls DisplayText before clearing the rest of
 * the row. Much of the per-row state lives in fields of e that the called painting helpers read,
 * so those fields are set before each call and reset to defaults at the end. HilightType may be
 * changed for this paint and is restored from a saved copy on the way out.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CalvoTia.TE
{
internal partial class CDraw : COp
{
internal CDraw(Tern tern) : base(tern) { }
/// <summary>
/// FirstRow and LastRow are row offsets from the frame's ScrFirstLine, and a negative FirstRow is
/// raised to 0. Each painted row n also writes the top of row n+1, so the next row can start there.
/// The loop stops early after the page's last line, or when the window runs out of room.
/// </summary>
internal void PaintRows(Graphics gr, int FirstRow, int LastRow)
  {
  int left,n,i,j,x,y,temp,width,pfmt,fmt,space,space2,first,LastLine,SpaceBef,SpaceAft,ParaSpaceBef,ParaSpaceAft;
  int HilightBegRow2=0,HilightEndRow2=0,HilightBegCol2=0,HilightEndCol2=0,tmp1,tmp2,q;
  int bottom,TextX,BaseHeight,FontHeight,SegCount;
  char []c;
  RECT r=new RECT();
  int cell,MinLevel,MinCell=(-1),MaxCell=(-1),SaveType,shading,CellFirstLine;
  bool ClearFlag=false;
  Color cr,bkcolor;
  char PaintStatus,LastChar;
  bool PartialLine=false,SaveParaComplete=false,OneCellHilight=false,TableHilight=false;
  bool NeedNewFont,NonHorz;
  bool draw;
  string str;
  int cellfmtptr;
  bool FrameBorder=false,ClearSpace=false,RightAlign=false;
  
  dm("PaintRows");
  // Kept so that the highlight changes below last only for this paint and are undone at the end.
  SaveType=e.HilightType;
  // A type 2 highlight that spans exactly one character, for example row 5 columns 4 to 5, is
  // dropped when a picture was clicked.
  if (e.HilightType==2 && e.PictureClicked && e.HilightBegRow==e.HilightEndRow && e.HilightBegCol==(e.HilightEndCol - 1)) e.HilightType=0;
  // The same one-character case is also dropped when that character's font style has bit 128 set.
  if (e.HilightType==2 && e.HilightBegRow==e.HilightEndRow && e.HilightBegCol==(e.HilightEndCol - 1))
        {
        fmt=GetCurCfmt(e.HilightBegRow,e.HilightBegCol);
        if (True(e.TerFont[fmt].style & 128)) e.HilightType=0;
        }
  if (FirstRow<0) FirstRow=0;
  // left and x are the frame's horizontal screen limits. y and TsFrameY start at the frame's
  // screen top.
  left=e.frame[e.CurFrame].ScrX;
  e.TsFrameY=i=e.frame[e.CurFrame].ScrY;
  y=i;
  x=left+e.frame[e.CurFrame].ScrWidth;
  // For example, ScrY 100 and ScrHeight 500 give bottom 600, which the next step lowers if the
  // frame ends sooner.
  bottom=y+e.frame[e.CurFrame].ScrHeight;

  // Do not draw beyond the frame bottom
  if (bottom > e.frame[e.CurFrame].y+e.frame[e.CurFrame].height) bottom=e.frame[e.CurFrame].y+e.frame[e.CurFrame].height;
  
  // Compute the last line of the page
  LastLine=e.frame[e.CurFrame].PageLastLine;
  if (LastLine<e.TotalLines && LineInfo(LastLine,32) && LastLine>e.frame[e.CurFrame].PageFirstLine) LastLine--;

  // Frame cell, row and height are copied into shared fields for the helpers, and are zeroed again
  // after the border is drawn.
  e.FrameCellId=e.frame[e.CurFrame].CellId;
  e.FrameRowId=e.frame[e.CurFrame].RowId;
  e.FrameHeight=e.frame[e.CurFrame].height;
  e.ScrFrameAngle=0;
  TextX=left;
  // Transparency is turned on by frame flag 16, by a background picture, or by bit 32 of
  // TerFlags2.
  e.EnableTransparent=True(e.frame[e.CurFrame].flags & 16);
  if (True(e.BkPictId)) e.EnableTransparent=true;
  if (True(e.TerFlags2 & 32)) e.EnableTransparent=true;
  e.FullCellHilight=false;
  // With PaintFlag 2 the row positions are left as they are. Otherwise the first row's top is
  // seeded at the frame's screen top, less WinYOffset outside page mode.
  if (e.PaintFlag!=2)
        {
        e.RowY[e.frame[e.CurFrame].RowOffset]=y;
        if (!e.TerArg.PageMode) e.RowY[e.frame[e.CurFrame].RowOffset]-=e.WinYOffset;
        }
  
  // An empty frame area only gets its border
  if (e.frame[e.CurFrame].ScrWidth==0 || e.frame[e.CurFrame].ScrHeight==0)
        {
        // A zero-width or zero-height frame skips all row painting, unless its only line is a
        // header or footer paragraph.
        ClearSpace=true;
        if (e.frame[e.CurFrame].PageFirstLine==LastLine && LastLine>=0 && LastLine<e.TotalLines && True(e.PfmtId[e.text[LastLine].pfmt].flags & PAGE_HDR_FTR))
              ClearSpace=false;
        if (ClearSpace) goto FrameBorderPaint;
        }
   if (e.HilightType != 0)
      {
      // Working copies are used so that AdjustBlockForTable and the ordering below leave the
      // stored highlight fields unchanged.
      HilightBegRow2=e.HilightBegRow;
      HilightEndRow2=e.HilightEndRow;
      HilightBegCol2=e.HilightBegCol;
      HilightEndCol2=e.HilightEndCol;
      
      // Adjust the hilight block for table cells
      AdjustBlockForTable(ref HilightBegRow2,ref HilightBegCol2,ref HilightEndRow2,ref HilightEndCol2,false);
     
      // Order the hilight begin and end positions
      if (e.HilightType==2)
        {
        // Type 2 is ordered as whole row and column pairs. For example, begin (12,5) and end
        // (10,3) become begin (10,3) and end (12,5).
        if (HilightBegRow2>HilightEndRow2)
          { temp=HilightEndRow2; HilightEndRow2=HilightBegRow2; HilightBegRow2=temp;
            j=HilightEndCol2; HilightEndCol2=HilightBegCol2; HilightBegCol2=j;
          }
        if (HilightBegRow2==HilightEndRow2 && HilightBegCol2>HilightEndCol2)
          {j=HilightEndCol2; HilightEndCol2=HilightBegCol2; HilightBegCol2=j;}
         }
      else
        {  
        // Other types order rows and columns on their own. Begin (12,5) and end (10,3) then give
        // rows 10 to 12 and columns 3 to 5.
        if (HilightBegRow2>HilightEndRow2)
          {temp=HilightEndRow2; HilightEndRow2=HilightBegRow2; HilightBegRow2=temp;}  
        if (HilightBegCol2>HilightEndCol2)
          {j=HilightEndCol2; HilightEndCol2=HilightBegCol2; HilightBegCol2=j;}  
        }
      
      // Minimum table level of the hilighted lines
      MinLevel=MinTableLevel(HilightBegRow2,HilightEndRow2);
     
      // Determine cell in case this is a pure table selection
      MinCell=MaxCell=LevelCell(MinLevel,HilightBegRow2);
      // MinCell and MaxCell are the cells at the lowest table level for the first and last
      // highlighted rows. OneCellHilight is set only when both are the same positive cell.
      MaxCell=LevelCell(MinLevel,HilightEndRow2);
      
      // Check if table cells are hilighted
      TableHilight=TableHilighted();
      if (MinCell==MaxCell && MinCell>0) OneCellHilight=true;
      }

    // Check if it is a truly empty text area
    if (e.frame[e.CurFrame].empty) ClearFlag=true;
    
    // Clear the area when the cell text is rotated
    if (e.PaintFlag>=4 && e.frame[e.CurFrame].CellId > 0 && LineTextAngle(-e.CurFrame)!=0) ClearFlag=true;

    // ClearFlag erases the frame area with the frame background before any text is drawn.
    if (ClearFlag)
        {
        // The frame background is saved because it may be swapped for the page border color during
        // the clear and is restored afterwards.
        cr=e.FrameBkColor;
        FrameBorder=false;
        
        // Check if the page border color is needed
        cellfmtptr=e.frame[e.CurFrame].CellId;
        CellFirstLine=e.cell[cellfmtptr].FirstLine;
        // The page border color is used only when the frame has FRAME_BORDER and either there is
        // no background picture or bit 16 of TerFlags2 is clear.
        if (True(e.frame[e.CurFrame].flags & FRAME_BORDER) && (False(e.BkPictId) || False(e.TerFlags2 & 16))) FrameBorder=true;
        
        // Check if a full table cell must be hilighted
        if (cellfmtptr>0 && True(e.frame[e.CurFrame].flags1 & 1) && e.HilightType!=0 && !OneCellHilight && CellFirstLine>=HilightBegRow2 && CellFirstLine<=HilightEndRow2 && LineSelected(CellFirstLine))
             e.FullCellHilight=true;
        
        // For a rotated cell the whole frame rectangle is cleared. Otherwise the clear runs from
        // the first row's top down to bottom.
        if (FrameBorder) e.FrameBkColor=e.PageBorderColor; 
        else SetColor(gr,'T',0);

        // Check if the text inside the cell is rotated
        if (cellfmtptr>0 && e.cell[cellfmtptr].TextAngle>0)
          ClearEOL(gr,e.frame[e.CurFrame].x,e.frame[e.CurFrame].y, e.frame[e.CurFrame].x + e.frame[e.CurFrame].width,e.frame[e.CurFrame].height,!e.EnableTransparent);
        else  
          ClearEOL(gr,left,e.RowY[e.frame[e.CurFrame].RowOffset],x,bottom-e.RowY[e.frame[e.CurFrame].RowOffset], !e.EnableTransparent);
          
        if (FrameBorder) e.FrameBkColor=cr; 
        e.FullCellHilight=false;
        // An empty frame has nothing more to paint after the clear, so only its border is drawn.
        if (e.frame[e.CurFrame].empty) goto FrameBorderPaint;
     }  
   
   // Check if the frame text should be rotated
   if (e.frame[e.CurFrame].ParaFrameId > 0) e.ScrFrameAngle=e.ParaFrame[e.frame[e.CurFrame].ParaFrameId].TextAngle;
   else if (e.frame[e.CurFrame].CellId > 0) e.ScrFrameAngle=e.cell[e.frame[e.CurFrame].CellId].TextAngle;
   // For rotated text the device context is rotated when the OS allows it. x and bottom are
   // exchanged, so the horizontal limit and the vertical limit trade places for the rows below;
   // both are undone after the loop.
   if (e.ScrFrameAngle > 0)
        {
        if (tc.OSCanRotate) FrameRotateDC(gr,e.CurFrame);
        SwapInts(ref x,ref bottom);
        }
        
 // i is the absolute line index for screen row n.
 for(n=FirstRow; n<=LastRow; n++)
   {
   i=e.frame[e.CurFrame].ScrFirstLine + n;

   // Check if this is a phantom cell
   if (e.TerArg.PageMode && i<e.TotalLines && TableLevel(i)!=e.frame[e.CurFrame].level)
        {
        // In page mode a line at another table level takes up no space: its row height is 0 and
        // the next row starts at the same top.
        if ((e.frame[e.CurFrame].RowOffset+n+1)>=e.MaxLinesPerWin) ExpandRowArrays(e.frame[e.CurFrame].RowOffset+n+1);
        e.RowY[e.frame[e.CurFrame].RowOffset+n+1]=e.RowY[e.frame[e.CurFrame].RowOffset+n];
        e.RowHeight[e.frame[e.CurFrame].RowOffset+n]=0;
        goto NEXTROW;
        }

   
   // Per-row shared state is reset here because the previous row may have set borders, shading,
   // spacing or the bullet.
   e.TextBorder=0;
   e.ParaBoxColor=tc.CLR_AUTO;
   e.BoxRight=e.BoxLeft=0;
   e.ParaShading=shading=0;
   e.SpaceBef=e.SpaceAft=e.ScrYOffset=e.ParaSpcBef=e.ParaSpcAft=0;
   e.ShadeEnd=e.ShadeBegin=e.bullet=e.CharBoxRight=e.CharBoxLeft=false;
   e.ExpandLineFmt=false;
   // The RTL flag is read only for a line index inside the text. Together with rotation it makes
   // the row non-horizontal for the end-of-line clearing below.
   e.ScrRtl = (i>=0 && i<e.TotalLines && True(e.text[i].flags2 & PFLAG_RTL_CONTEXT));
   e.CurScrSeg=0;
   e.TotalScrSeg=0;
   NonHorz = (e.ScrRtl || e.ScrFrameAngle>0);
   
   // Current paragraph format
   if (i<e.TotalLines) e.CurPfmt=e.text[i].pfmt;
   else e.CurPfmt=0;
   
   e.TabFlags=0;
   
   // LastChar stays '\0' unless a trailing character is held back from the text further down.
   LastChar='\0';
   space=0;
   e.ParaBackColor=bkcolor=tc.CLR_WHITE;
   
   // Spacing between border and text
   e.ParaBoxSpace=20;
    
   // Handle empty lines at the end
   if (i>LastLine || i>=e.TotalLines)
         { 
         // Clear the last line
         if (!e.TerArg.PageMode) e.WinHeight=n;
         // Past the last line, the rest of the frame below this row is cleared and the loop stops.
         // One extra pixel is cleared when bottom is exactly the window's bottom edge. Outside
         // page mode WinHeight records n as the number of rows shown.
         if (e.RowY[e.frame[e.CurFrame].RowOffset+n]<bottom && e.ScrFrameAngle==0)
               {
               width=0;
               if (bottom==(e.TerWinOrgY+e.TerWinHeight)) width=1;
               ClearEOL(gr,left,e.RowY[e.frame[e.CurFrame].RowOffset+n],x,bottom-e.RowY[e.frame[e.CurFrame].RowOffset+n]+width,!e.EnableTransparent);
               }
               
         break;
         }
   
   if (i<e.TotalLines) pfmt=e.text[i].pfmt;
   else pfmt=0;

   // Dynamic fields are updated only outside print view, for lines where LineInfo(i,16384) holds.
   if (!e.TerArg.PrintView && LineInfo(i,16384)) UpdateDynField(i,0);
   if (i<e.TotalLines) CompressCfmt(i);

   // The row arrays must reach index RowOffset+n+1, because the next row's top is written below.
   if ((e.frame[e.CurFrame].RowOffset+n+1)>=e.MaxLinesPerWin) ExpandRowArrays(e.frame[e.CurFrame].RowOffset+n+1);
   
   // GetLineHeight also returns first and BaseHeight. first is later passed to the bullet, line
   // number and DisplayText calls.
   e.RowHeight[e.frame[e.CurFrame].RowOffset + n]=GetLineHeight(i,out first,out BaseHeight);
   
   // Hidden line has no height
   if (e.TerArg.PageMode && e.text[i].height==0) 
         e.RowHeight[e.frame[e.CurFrame].RowOffset + n]=0;
       
   e.DispTextHt=e.RowHeight[e.frame[e.CurFrame].RowOffset + n];
   
   // Calculate the text position
   if (e.TerArg.WordWrap)
        {
        // RowX is measured from left: SpaceLeft plus the left indent, plus the first indent when
        // flag bit 4 is set. TextX is the same start in absolute terms and moves left for a
        // negative first indent.
        e.RowX[e.frame[e.CurFrame].RowOffset + n]=TextX=e.frame[e.CurFrame].SpaceLeft + e.PfmtId[pfmt].LeftIndent;
        if (True(e.text[i].flags & 4))
          {
          e.RowX[e.frame[e.CurFrame].RowOffset + n]+=GetFirstIndent(i,out space,out draw,true);
          e.bullet=draw;
          }
        if (e.PfmtId[pfmt].FirstIndent<0) TextX+=e.PfmtId[pfmt].FirstIndent; // Outdent
        TextX+=left;
       
        // Get paragraph box info
        width=e.PfmtId[pfmt].flags;
        if (True(width & PARA_BOX)) SetParaBorder(i);
              
        // Paragraph box boundaries, use wrap width so that tables are handled
        e.BoxLeft=left+e.frame[e.CurFrame].SpaceLeft+e.PfmtId[pfmt].LeftIndent-TwipsToScrX(50);
        if (e.PfmtId[pfmt].FirstIndent<0) e.BoxLeft+=e.PfmtId[pfmt].FirstIndent;
        // The paragraph box reaches 50 twips past the text on each side. The right side uses the
        // wrap width less the right indent, so table lines are measured correctly.
        e.BoxRight=left+e.frame[e.CurFrame].SpaceLeft+TerWrapWidth(i,-1)-e.PfmtId[pfmt].RightIndent+TwipsToScrX(50);
          
        // Check if this is the beginning or end of a shade block
        if (True(e.text[i].flags2 & 8192)) e.ShadeBegin=true;
        if (True(e.text[i].flags2 & 16384)) e.ShadeEnd=true;
          
        // The paragraph's own border spacing replaces the default of 20 set for every row.
        e.ParaBoxSpace=e.PfmtId[pfmt].BorderSpace;
        e.ParaBoxColor=e.PfmtId[pfmt].BorderColor;
          
        if (!e.TerArg.PageMode && True(e.text[i].tabw) && True(e.text[i].tabw.type & 16)) e.TextBorder|=2; // Indicates a table has started
          
        // Paragraph shading and background color
        shading=e.PfmtId[pfmt].shading;
        bkcolor=e.PfmtId[pfmt].BkColor;
        // SaveParaComplete marks a shaded or non-white paragraph. It changes how the left margin,
        // the DisplayText call and the end-of-line clear are painted.
        if (shading>0 || bkcolor!=tc.CLR_WHITE) SaveParaComplete=true; else SaveParaComplete=false;
          
        // Check if right justification
        RightAlign=false;
        // An RTL line with flags2 bit 256 is right-aligned, unless the paragraph sets explicit
        // left or right alignment or TerFlags6 bit 1073741824 is set.
        if (e.ScrRtl && True(e.text[i].flags2 & 256))
           {  
           RightAlign=true;
           if (True(width & (PARA_ALIGN_LEFT | PARA_ALIGN_RIGHT))) RightAlign=false;
           if (True(e.TerFlags6 & 1073741824)) RightAlign=false;
           }
        else if (True(width & PARA_ALIGN_RIGHT))   
           RightAlign=true;
          
        if (True(width & PARA_ALIGN_CENTER) || RightAlign)
           {
           // Check if the line can be aligned
           draw = (!LineInfo(i,1024) && False(e.text[i].flags & 536870912));
           tmp1=0;
           if (False(draw) && True(e.text[i].tabw) && e.text[i].tabw.FrameCharPos==0)
                 {
                 draw=true;
                 tmp1=e.text[i].tabw.FrameScrWidth;
                 }
              
           if (True(draw))
              {
              // space2 is the free width. For example, wrap width 600, offset 100 from SpaceLeft,
              // right indent 0 and line width 300 give 200. Centering adds 100 to RowX and right
              // alignment adds 200, while zero or negative space leaves RowX as it is.
              space2=TerWrapWidth(i,-1)-(e.RowX[e.frame[e.CurFrame].RowOffset + n]-e.frame[e.CurFrame].SpaceLeft)-e.PfmtId[pfmt].RightIndent
                           -GetLineWidth2(i,true,false,true)-tmp1;
              if (space2>0)
                  {
                  // Centering takes precedence when a line is both centered and right-aligned.
                  if (True(e.PfmtId[pfmt].flags & PARA_ALIGN_CENTER))
                        e.RowX[e.frame[e.CurFrame].RowOffset + n]=e.RowX[e.frame[e.CurFrame].RowOffset + n] + space2/2;
                    
                  else // Right align by just adding the spaces
                        e.RowX[e.frame[e.CurFrame].RowOffset + n]=e.RowX[e.frame[e.CurFrame].RowOffset + n] + space2;
                  }
              }
           }
          
        if (e.TerArg.PageMode && True(e.text[i].flags & 536870912) && True(e.text[i].tabw) && e.text[i].tabw.count>0)
              {
              // In page mode, lines with flag bit 536870912 shift right by their first tab width,
              // converted from twips to screen units.
              e.RowX[e.frame[e.CurFrame].RowOffset + n]+=TwipsToScrX(e.text[i].tabw.width[0]);
              }
        }
    else 
        e.RowX[e.frame[e.CurFrame].RowOffset + n]=0;

   // Check if space should be added before text - this is different with respect to page boundaries
   SpaceBef=GetObjSpcBef(i,true);
   // Space before an object is cleared with no text border and then added to the row's top.
   // TextBorder is held in SpaceAft meanwhile, before GetLineSpacing2 sets SpaceAft for real.
   if (SpaceBef>0)
        {
        // Clear the space above the text
        SpaceAft=e.TextBorder;
        e.TextBorder=0;
        SetColor(gr,'T',0);
        ClearEOL(gr,left,e.RowY[e.frame[e.CurFrame].RowOffset + n],x,SpaceBef,!e.EnableTransparent);

        if (e.PaintFlag!=2) e.RowY[e.frame[e.CurFrame].RowOffset + n]+=SpaceBef;
       
        e.TextBorder=SpaceAft;
        }
        
    GetLineSpacing2(i,e.RowHeight[e.frame[e.CurFrame].RowOffset + n],out SpaceBef,out SpaceAft,out ParaSpaceBef,out ParaSpaceAft,true);
    
    // The spacing is kept in shared fields because the painting helpers offset and size the line
    // by it.
    e.SpaceBef=SpaceBef; // Use later
    e.SpaceAft=SpaceAft;
    e.ParaSpcBef=ParaSpaceBef;
    e.ParaSpcAft=ParaSpaceAft;
    
    // Next row top = top + height + space before + space after. For example, 100 + 20 + 4 + 6
    // gives 130.
    e.RowY[e.frame[e.CurFrame].RowOffset + n+1]=e.RowY[e.frame[e.CurFrame].RowOffset + n]+e.RowHeight[e.frame[e.CurFrame].RowOffset + n]+
           e.SpaceBef+e.SpaceAft;
    
    // In page mode, use the screen line height
    if (e.TerArg.PageMode)
        {
        // Page mode takes the row pitch from ScrLineHeight instead. ScrYOffset is the leftover,
        // clamped at -1, and RowHeight is recomputed so that height plus spacing fills the row
        // exactly. For example, top 100, pitch 32, height 20 and spacing 4+6 give ScrYOffset 2 and
        // RowHeight 22.
        e.RowY[e.frame[e.CurFrame].RowOffset + n+1]=e.RowY[e.frame[e.CurFrame].RowOffset + n]+ScrLineHeight(i,false);
        e.ScrYOffset=e.RowY[e.frame[e.CurFrame].RowOffset + n+1]-e.RowHeight[e.frame[e.CurFrame].RowOffset + n]-e.SpaceBef-e.SpaceAft
                 -e.RowY[e.frame[e.CurFrame].RowOffset + n];
        if (e.ScrYOffset < -1) e.ScrYOffset=-1;
    
        e.RowHeight[e.frame[e.CurFrame].RowOffset + n]=e.RowY[e.frame[e.CurFrame].RowOffset + n+1]-e.RowY[e.frame[e.CurFrame].RowOffset + n]-e.SpaceBef
                 -e.SpaceAft;
        }

    // Stop the row printing if there is no space
    if (e.RowY[e.frame[e.CurFrame].RowOffset + n+1]>(e.TerWinOrgY+e.TerWinHeight) && n!=0 && e.ScrFrameAngle==0)
      {
      // Allow one partial line when a quarter inch or more remains
      if (bottom-e.RowY[e.frame[e.CurFrame].RowOffset + n]>e.ScrResY/4 && !PartialLine) PartialLine=true;
      else
        {
        // A row ending below the window, other than the first row of an unrotated frame, may be
        // painted once as a partial row if more than a quarter of ScrResY remains. On the next
        // overflow, or when less room remains, the rest is cleared with no border or spacing and
        // painting stops.
        if (!e.TerArg.PageMode) e.WinHeight=n+1;
        if (e.RowY[e.frame[e.CurFrame].RowOffset + n]<bottom)
              {
              e.TextBorder=0;
              e.SpaceAft=e.SpaceBef=0;
              ClearEOL(gr, left, e.RowY[e.frame[e.CurFrame].RowOffset + n], x, bottom-e.RowY[e.frame[e.CurFrame].RowOffset + n], !e.EnableTransparent);
              }
       
        break;
        }
      }

      // With TerFlags2 bit 32, which also forces transparency, the whole row band is cleared first
      // unless PaintFlag is 4.
      if (True(e.TerFlags2 & 32) && e.PaintFlag!=4)
            ClearEOL(gr, left, e.RowY[e.frame[e.CurFrame].RowOffset + n], x, e.RowY[e.frame[e.CurFrame].RowOffset +n+1]-e.RowY[e.frame[e.CurFrame].RowOffset +n], true);

    // Display the text in the line
    y=e.RowY[e.frame[e.CurFrame].RowOffset + n];
    // PaintFlag 2 and 3 leave ScrLastLine as it is. CurLineY is kept relative to the window
    // origin.
    if (e.PaintFlag!=2 && e.PaintFlag!=3) e.frame[e.CurFrame].ScrLastLine=i;
    if (e.CurLine==i) e.CurLineY=y-e.TerWinOrgY;
    
    // Check if a partial last line is needed for a wrap page
    if (e.TerArg.WordWrap && e.TerArg.PrintView && !e.TerArg.PageMode)
          {
          // This looks for a page whose FirstLine-1 is this line and whose flag bit 1 is clear. q
          // equal to TotalPages means there is none. When one is found, TextBorder becomes 2
          // unless tabw type has bits 2 or 4.
          for (q=0; q<e.TotalPages; q++) if (e.PageInfo[q].FirstLine-1==i && False(e.PageInfo[q].flags & 1)) break;
          if (q<e.TotalPages)
               { 
               if (False(e.text[i].tabw) || False(e.text[i].tabw.type & 6))
                  e.TextBorder=2;
               }
          }
    
    if (True(e.text[i].tabw) && True(e.text[i].tabw.type & 16384))
          {
          // Frames from FirstPage2Frame onward pass one more than FirstFramePage as the page
          // value.
          UpdateDynField(i,e.CurFrame>=e.FirstPage2Frame ? e.FirstFramePage+1 : e.FirstFramePage);
          }
    

    // Spell check the line if not yet checked
    if (DoAutoSpellCheck() && False(e.text[i].flags2 & 1)) AutoSpellCheck(i);
    // c and j are the characters to paint and their count, and both are adjusted below.
    c=e.text[i].txt;
    j=e.text[i].len;
    if (e.TerArg.WordWrap && j>0 && e.ShowParaMark && True(e.text[i].flags & 2048))
        {
          // With paragraph marks shown, a trailing character on a flag-2048 line is kept out of
          // the text and held in LastChar for the end-of-row step.
          j--;
          LastChar=c[j];
        }

    // Remove spaces before newline and paragraph mark except in a few special cases
    while (j>0 && !e.ShowParaMark && !e.ScrRtl)
      {
      // When marks are hidden and the line is not RTL, trailing spaces are removed along with a
      // trailing ParaChar, CellChar or char 15. TerFlags7 bit 16384 limits this to spaces. For
      // example, "ab  " followed by ParaChar leaves j at 2.
      if (c[j-1]!=' ')
         {
         if (True(e.TerFlags7 & 16384)) break;
         
         if (c[j-1]!=e.ParaChar && c[j-1]!=e.CellChar && c[j-1]!=15) break;
         }
      j--;
      }

    // Expand the formatting if the line has tabs
    if (!e.TerArg.WordWrap && e.text[i].fmt==null)
      {
      // cellfmtptr is only a loop index here. A non-wrapped line with no format array has its
      // format expanded when any tab lies within the first j characters.
      for (cellfmtptr=0; cellfmtptr<j; cellfmtptr++) if (c[cellfmtptr]=='\t') break;
      if (cellfmtptr!=j) ExpandCfmt(i);
      }

    // Use the line formatting
    if (e.text[i].fmt!=null) e.TempCfmt=e.text[i].fmt;

    // Lines with any of the flag bits in 536873089 get an expanded format when marks are hidden.
    if (e.TerArg.WordWrap && j>0 && !e.ShowParaMark && True(e.text[i].flags & 536873089))
        {
          e.ExpandLineFmt=true;
        }
    
    // If the double byte option, text fromat must be modified and char set overwritten.
    // Otherwise cannot control special format types
    draw=(True(e.TerFlags2 & 12582912) || e.mbcs);
    
    // Fix (Modify the font type) if showing para marks
    if (draw && e.TerArg.WordWrap && j>0 && e.ShowParaMark && True(e.text[i].flags & 2177))
        {
        if (e.text[i].fmt!=null)
          {
          // The stored format is copied into a new array of j+1 entries, so a changed
          // paragraph-mark font goes into the copy.
          e.LineCfmt=new ushort[j+1];
          for (cellfmtptr=0; cellfmtptr<j; cellfmtptr++) e.LineCfmt[cellfmtptr]=e.text[i].fmt[cellfmtptr];
          e.TempCfmt=e.LineCfmt;
          }
        e.ExpandLineFmt=true;
        }
        
    // RTL lines always use the expanded format and text copy.
    if (e.ScrRtl) e.ExpandLineFmt=true;
        
    if (!e.ExpandLineFmt && j>0 && e.ShowParaMark && (c[j-1]==e.ParaChar || c[j-1]==e.CellChar || c[j-1]==15))
        {
        if (e.text[i].fmt==null)
              fmt=e.text[i].UniFmt;
        else
              fmt=e.text[i].fmt[j-1];
        // A shown trailing mark whose font CharSet is above 2 forces expansion. Its format comes
        // from UniFmt when the line has no per-character format.
        if (e.TerFont[fmt].CharSet > 2)
            e.ExpandLineFmt=true;    
        }
    
    // If there is no fmt and ExpandLineFmt, fill LineCfmt here
    if (e.ExpandLineFmt && e.text[i].fmt==null)
      {
      // A line with one uniform format gets that format repeated for each of its j characters.
      e.LineCfmt=new ushort[j+1];
      for (cellfmtptr=0; cellfmtptr<j; cellfmtptr++) e.LineCfmt[cellfmtptr]=e.text[i].UniFmt;
      e.TempCfmt=e.LineCfmt;
      }
      
    // Copy text if necessary
    if (e.ExpandLineFmt || e.text[i].fmt!=null)
        {
        e.LineText=new char [j+1];
        for (cellfmtptr=0; cellfmtptr<j; cellfmtptr++) 
            {
            if (c[cellfmtptr]==23) e.LineText[cellfmtptr]='-';
            else if (c[cellfmtptr]==14) e.LineText[cellfmtptr]=' ';
            else if (c[cellfmtptr]==6) 
                {
                // Only convert to display symbol if paragraph flag
                if (e.ShowParaMark) e.LineText[cellfmtptr]='¬';
                
                // Show a hyphen at the line end
                else if (cellfmtptr==j-1) e.LineText[cellfmtptr]='-'; 
                else e.LineText[cellfmtptr]=c[cellfmtptr];
                
                e.HasOptionalHyph=true;
                }
            else if (c[cellfmtptr]==28)
                {
                if (e.ShowParaMark) e.LineText[cellfmtptr]='\u0095';
                else e.LineText[cellfmtptr]=c[cellfmtptr];
                }
            else e.LineText[cellfmtptr]=c[cellfmtptr];
            }
        // From here on painting uses the display copy, not the stored text.
        c=e.LineText;
        
        // Use a regular font for the paragraph mark
        if (draw && e.ShowParaMark && j>0 && (c[j-1]==e.ParaChar || c[j-1]==e.CellChar || c[j-1]==15))
            {
            // A shown trailing mark gets its own font at the same point size: Arial, or Symbol
            // under the TerFlags2 bits checked. For char 15 in Symbol the size drops 3 points when
            // above 3; for example, 240 twips is 12 points, then 9, so 180 twips.
            fmt=e.TempCfmt[j-1];
            str="Arial";
            FontHeight=e.TerFont[fmt].TwipsSize/20;
            NeedNewFont=false;
            if (draw)
              {
              if (c[j-1]==e.ParaChar && True(e.TerFlags2 & 4194304))
                  {
                  str="Symbol";
                  } 
              if (c[j-1]==15 && True(e.TerFlags2 & 8388608))
                  {
                  str="Symbol";
                  if (FontHeight>3) FontHeight-=3;
                  }
              NeedNewFont=true;
              }
            else if (e.TerFont[fmt].CharSet > 2)
              NeedNewFont=true;
            if (NeedNewFont)
                   e.TempCfmt[j-1]=(ushort)GetNewFont(gr,fmt,str,FontHeight*20,0,e.TerFont[fmt].TextColor,e.TerFont[fmt].TextBkColor,
                                     e.TerFont[fmt].UlineColor,0,0,0,1,0,0,0,0,null,0,1,0,e.TerFont[fmt].TextAngle);
            }
        }
    
    // Calculate the char widths in advance
    e.pLineCharWidth=GetLineCharWidth(i);
    
    // Calculate line segments for RTL lines
    e.pScrSeg=null;
    SegCount=0;
    // RTL lines are split into segments from the character widths and the row's left offset.
    if (e.ScrRtl) e.pScrSeg=GetLineSeg(i,e.pLineCharWidth,out SegCount,e.RowX[e.frame[e.CurFrame].RowOffset + n]);
    e.TotalScrSeg=SegCount;
    
    // Check if the line must be hilighted, tmp1=startpos,tmp2=endpos
    tmp1=tmp2=(-1);

    e.FullCellHilight=false;
    // tmp1 and tmp2 are the highlighted column range, and -1 means none. Type 1 covers the line.
    // Type 2 with begin (10,3) and end (12,5) gives 3..j on row 10, 0..j on row 11 and 0..5 on row
    // 12.
    if (e.HilightType!=0 && i>=HilightBegRow2 && i<=HilightEndRow2 && LineSelected(i))
      {
      if (e.HilightType==1)
        {
        tmp1=0;
        tmp2=9999;
        }
      else if (e.HilightType==2)
        {
        if (i>HilightBegRow2 && i<HilightEndRow2)
          {
          tmp1=0;
          tmp2=j;
          }
        else if (i==HilightBegRow2 && i==HilightEndRow2)
          {
          tmp1=HilightBegCol2;
          tmp2=HilightEndCol2;
          }
        else if (i==HilightBegRow2)
          {
          tmp1=HilightBegCol2;
          tmp2=j;
          }
        else
          {
          tmp1=0;
          tmp2=HilightEndCol2;
          }
        
        // Hilight table cell
        if (e.text[i].cid>0 && TableHilight) e.FullCellHilight=true;
        
        if (i<=HilightEndRow2 && e.text[i].cid>0 && !OneCellHilight)
             {
             e.FullCellHilight=true;
             }
        
        }
      // An end below the start is raised to the start, which leaves an empty range.
      if (tmp2<tmp1) tmp2=tmp1;
      }

    // NextX starts at the text start and is compared with x after the text is drawn.
    e.NextX=left+e.RowX[e.frame[e.CurFrame].RowOffset + n];

    // Paint the area left of the text
    if (e.RowX[e.frame[e.CurFrame].RowOffset + n]>0)
      {
      r.left=left;
      r.top=e.RowY[e.frame[e.CurFrame].RowOffset + n];
      if (SaveParaComplete) r.right=TextX-TwipsToScrX(50+e.ParaBoxSpace);
      else r.right=e.NextX;
      r.bottom=e.RowY[e.frame[e.CurFrame].RowOffset + n+1];
      
      // Set the hilight or text background color
      if (e.HilightType==1 && tmp1>=0) PaintStatus='H';
      else PaintStatus='T';
      SetColor(gr,PaintStatus,0);
      e.CurFmtId=0;
      
      WriteSpaceRect(gr,r);

      // Paint the paragraph shading
      if (SaveParaComplete && e.NextX>r.right)
        {
        r.left=r.right;
        r.right=e.NextX;
        e.ParaShading=shading;
        e.ParaBackColor=bkcolor;
        SetColor(gr,PaintStatus,0);
        
        WriteSpaceRect(gr,r);
        }
    
      }


    // Draw the bullet
    e.TerOpFlags2 |=256;
    // TerOpFlags2 bit 256 is set only while the bullet is drawn. The bullet is placed space units
    // left of the text start.
    if (e.bullet) DrawBullet(gr,i,pfmt,e.NextX-space,y+e.SpaceBef,first,true);
    ResetTerOpFlag2(256);

    // Display the text
    e.NextTab=0;
    e.NextSpace=0;
    e.ParaShading=shading;
    e.ParaBackColor=bkcolor;

    // Display section line numbers
    if (e.SectLine >=0) 
    DrawSectLineNbr(gr,i-e.frame[e.CurFrame].PageFirstLine,left+e.frame[e.CurFrame].SpaceLeft,y+e.SpaceBef,first);


    // The last flag passed is true only when no trailing character was held back and the paragraph
    // has no background.
    DisplayText(gr,0,y,e.RowHeight[e.frame[e.CurFrame].RowOffset + n],first,c,j,i,(LastChar==0 && !SaveParaComplete),'T');
    
    // Indicate changes if needed
    if (True(e.text[i].flags2 & 192))
        DrawTrackingLine(gr,left+e.frame[e.CurFrame].SpaceLeft,y+e.SpaceBef,e.RowHeight[e.frame[e.CurFrame].RowOffset + n]);
    
    // Draw the left line if needed
    if (True(e.text[i].flags2 & 2048))
        DrawLeftLine(gr,left+e.frame[e.CurFrame].SpaceLeft,y+e.SpaceBef,e.RowHeight[e.frame[e.CurFrame].RowOffset + n]);
    
    // Save the hilighted part of the line
      if ((tmp1>=0 && tmp2>0) && !e.FullCellHilight) 
            SaveHlLine(gr,i,tmp1,tmp2,y,e.RowHeight[e.frame[e.CurFrame].RowOffset + n]+e.SpaceBef+e.SpaceAft);
 
  // Clear the rest of the line
  if ((e.NextX<x || NonHorz) && SaveParaComplete)
              {  
              // For a shaded paragraph, the row is cleared with shading up to the box's right edge
              // plus the box spacing, and then in plain white out to x. Non-horizontal rows take
              // this step even when NextX has reached x.
              tmp1=TwipsToScrX(e.ParaBoxSpace);
              
              if (e.NextX<e.BoxRight+tmp1)
                  {
                  SetColor(gr,'T',0);
                  ClearEOL(gr,e.NextX,y,e.BoxRight+tmp1,e.RowHeight[e.frame[e.CurFrame].RowOffset + n]+e.SpaceBef+e.SpaceAft,false);
                  e.NextX=e.BoxRight+tmp1;
                  }
              e.ParaShading=0;
              e.ParaBackColor=tc.CLR_WHITE;
              SetColor(gr,'T',0);
              ClearEOL(gr,e.NextX,y,x,e.RowHeight[e.frame[e.CurFrame].RowOffset + n]+e.SpaceBef+e.SpaceAft,false);
              }
  else if ((e.NextX<x || NonHorz) && LastChar>0)
     {
     // pos is the vertical middle of the row band including spacing. It is used for the break line
     // drawn when the held-back character is 20.
     int pos=y+(e.RowHeight[e.frame[e.CurFrame].RowOffset + n]+e.SpaceBef+e.SpaceAft)/2;
     ClearEOL(gr,e.NextX,y,x,e.RowHeight[e.frame[e.CurFrame].RowOffset + n]+e.SpaceBef+e.SpaceAft,false);

     if (LastChar==20)
       WriteBreakLine(gr,e.MsgString[146],e.NextX,pos,e.TerArg.PageMode ? x-e.NextX : e.TerWinWidth-e.NextX,null);
   
     // The row is treated as filled out to the frame's right limit.
     e.NextX=x;
     }

     
    // Phantom rows jump here, keeping the zero height set for them.
    NEXTROW:
    continue;
    
    } // Row loop

  // Rotation is undone only when it was applied, and the angle is cleared so the border is drawn
  // unrotated.
  if (e.ScrFrameAngle > 0 && tc.OSCanRotate)
      FrameNoRotateDC(gr);       
      
  e.ScrFrameAngle=0;
  
 // Draw the frame border
 FrameBorderPaint:
e.ScrRtl=false;

 // Border sides use bits 1, 2, 4 and 8, which are drawn as top, bottom, left and right with
 // BorderWidth[0..3]. Frame flag 8 suppresses the border. From here n is the frame's bottom
 // coordinate.
 n=e.frame[e.CurFrame].border;
 if (True(n & 15) && False(e.frame[e.CurFrame].flags & 8))
    {
    tmp1=0;
    left=e.frame[e.CurFrame].ScrX;
    y=e.frame[e.CurFrame].y;
    x=e.frame[e.CurFrame].ScrX+e.frame[e.CurFrame].width;
    n=e.frame[e.CurFrame].y+e.frame[e.CurFrame].height;
    if (e.frame[e.CurFrame].CellId>0)
          {
          cell=e.frame[e.CurFrame].CellId;
          tmp1=e.cell[cell].row;
          }
    // HTML cell border when there is no cell spacing
    if (e.HtmlMode && e.frame[e.CurFrame].CellId>0 && e.TableRow[tmp1].CellSpacing==0 && False(e.TerFlags3 & 8) && True(e.cell[e.frame[e.CurFrame].CellId].flags & 131072))
                  DrawHtmlCellBorder(gr,e.frame[e.CurFrame].CellId,left,y,x,n,e.frame[e.CurFrame].BorderWidth,true);
    else
      {
        // For cells with flag 131072 the left and right ends are swapped. Other cells draw their
        // bottom and right edges one pixel inside the frame.
        draw=(e.frame[e.CurFrame].CellId>0 && True(e.frame[e.CurFrame].flags & 131072));
        if (draw) SwapInts(ref left,ref x);
        DrawFrameBorder(gr,left,y,x,y,e.frame[e.CurFrame].BorderWidth[0],1);

        cell=(e.frame[e.CurFrame].CellId>0) ? n-1 : n;
        DrawFrameBorder(gr,left,cell,x,cell,e.frame[e.CurFrame].BorderWidth[1],2);

        DrawFrameBorder(gr,left,y,left,n,e.frame[e.CurFrame].BorderWidth[2],4);

        tmp1=(draw || e.frame[e.CurFrame].CellId==0) ? x : x-1;
        DrawFrameBorder(gr,tmp1,y,tmp1,n,e.frame[e.CurFrame].BorderWidth[3],8);
      }
    }  

 // Draw line between col here
 if (True(e.frame[e.CurFrame].flags & 4194304))
   DrawLineBetCol(gr,e.CurFrame,0,0);
   
 // All shared painting state is returned to the defaults used at the start of each row.
 // HilightType is restored, the per-line arrays are dropped, and SectLine is set to -1.
 e.TextBorder=0;
 e.ParaBoxColor=tc.CLR_AUTO;
 e.BoxLeft=e.BoxRight=e.FrameCellId=e.FrameRowId=e.FrameHeight=e.FrameShading=0;
 e.ParaShading=0;
 e.SpaceBef=e.SpaceAft=e.TsFrameY=e.ScrYOffset=0;
 e.ShadeEnd=e.ShadeBegin=e.transparent=e.EnableTransparent=e.FullCellHilight=
                      e.bullet=e.CharBoxRight=e.CharBoxLeft=false;
 e.HilightType=SaveType;
 e.CurPfmt=0;
 e.TabFlags=0;
 e.FrameBkColor=e.ParaBackColor=tc.CLR_WHITE;
 e.ParaBoxSpace=20;
 e.PaintFrameFlags=0;
 e.ExpandLineFmt=false;
 e.ScrRtl=false;
 e.pLineCharWidth=null;
 e.pScrSeg=null;
 e.TotalScrSeg=e.CurScrSeg=0;
 e.LineText=null;
 e.LineCfmt=null;

 e.SectLine=-1;
  
}

} // Class CDraw
} // Name space
