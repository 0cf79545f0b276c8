/*
 * Draws the vertical and horizontal rulers into off-screen bitmaps and copies them onto e.TerGr.
 * It also provides low-level output helpers that record highlight rectangles, copy bitmaps and
 * write text, mirroring positions for right-to-left screen segments and rotating them for angled
 * frames. DrawVRuler shades the page, margin and off-page bands, then calls DrawVRulerMarkers for
 * the numbers and ticks. OldDrawRuler draws the horizontal scale, tab stops and indent triangles,
 * and registers drag objects for them. SaveHlLine splits a highlighted column range across RTL
 * segments, setting e.CurScrSeg before each AddHlSeg call. AddHlSeg, OurBitBlt and OurExtTextOut
 * all read e.ScrRtl, e.pScrSeg, e.CurScrSeg, e.CurFrame and e.ScrFrameAngle, so these must be set
 * before they are called.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using static CalvoTia.TE.tc;


namespace CalvoTia.TE
{
	partial class CDraw: COp 
		{ 
		/// <summary>
		/// Renders the vertical ruler into a bitmap sized to VRulerRect, positioned in the window's
		/// logical coordinates, then copies it to e.TerGr. It clears e.VRulerPending and stores the
		/// page it was drawn for in e.VRulerPage.
		/// </summary>
		internal void DrawVRuler( bool CanPostpone )
			{
			if( !e.ShowVRuler )
				return; 

			int sect, PageTop, ResY = e.ScrResY, RulerHeight = e.VRulerRect.bottom - e.VRulerRect.top, TextTop, TextHeight, PageHeight, ar;
			RECT r, t = new RECT(); 
			Pen SolidPen, ShadowPen; 
			Brush brush, RulerBrush;
			int Tic; 

			if( RulerHeight <= 0 )
				return; //not very useful args!

			TerResetClipRgn();

			t.left = 0;
			t.right = t.left + (e.VRulerRect.right - e.VRulerRect.left);
			// Gives the ruler's top in logical Y: the window origin minus the distance from the
			// ruler's top to the text window's top. Example: TerWinOrgY 500, TerWinRect.top 40,
			// VRulerRect.top 30 gives t.top = 490.
			t.top = e.TerWinOrgY - ( e.TerWinRect.top - e.VRulerRect.top );
			t.bottom = t.top + RulerHeight;
			ar = t.left;//store original t.left in ar
			// The bitmap is one pixel larger than t in each direction and is created compatible
			// with e.TerGr.
			Bitmap bitmap = new Bitmap(t.right - t.left + 1, t.bottom - t.top + 1, e.TerGr);
			Graphics MemGr = Graphics.FromImage(bitmap);

			MemGr.ResetTransform();
			// After this translation, page positions in logical coordinates can be drawn directly,
			// because bitmap pixel (0,0) corresponds to (t.left, t.top).
			MemGr.TranslateTransform(-t.left, -t.top);

			SetTextColor(MemGr, Color.Black);
			SetBkMode(MemGr, TERTRANSPARENT);
			SolidPen = Pens.Black; 
			ShadowPen = Pens.White; 
			// A stock brush is used for white. Any other colour gets a new brush, which is
			// disposed below only in that case.
			brush = IsSameColor(e.TextDefBkColor, CLR_WHITE) ? Brushes.White : new SolidBrush(e.TextDefBkColor);

			MemGr.FillRectangle(brush, 
				new Rectangle(t.left, t.top, t.right + 2 - t.left, t.bottom + 1 - t.top)); 

			if (!IsSameColor(e.TextDefBkColor, CLR_WHITE))
				brush.Dispose();

			// Only wrapped page mode outside fitted view takes page positions from frames.
			// Otherwise the whole window height is treated as one page with no margin bands.
			if( e.TerArg.WordWrap && e.TerArg.PageMode && !e.TerArg.FittedView )
				{
				// The first frame page starts at logical Y 0. Later pages start at the y of the
				// frame reached through FirstPage2Frame.
				if( e.CurPage == e.FirstFramePage )
					PageTop = 0; 
				else
					PageTop = e.frame[e.FirstPage2Frame].y; 

				if( e.BorderShowing )
					PageTop += UnitToScrY( e.TopBorderHeight ); 

				sect = e.PageInfo[e.CurPage].TopSect; 
				// Page height in screen pixels (ResY is vertical pixels per unit).
				PageHeight = (int)( e.TerSect1[sect].PgHeight * ResY ); 

				// With header/footer or border view, the whole page is shown, and TextTop and TextHeight mark the
				// text area inside the margins. Otherwise PageHeight itself shrinks to the text height.
				if( e.ViewPageHdrFtr || e.BorderShowing )
					{ 
					// Example: ResY 96, TopMargin 1, BotMargin 1, PageTop 0 and a PgHeight of 11
					// give PageHeight 1056, TextTop 96 and TextHeight 864.
					TextTop = PageTop + (int)( e.TerSect[sect].TopMargin * ResY ); 
					TextHeight = PageHeight - (int)( ResY * ( e.TerSect[sect].TopMargin + e.TerSect[sect].BotMargin ) ); 
					} 
				else
					{ 
					PageHeight -= (int)( ResY * ( e.TerSect[sect].TopMargin + e.TerSect[sect].BotMargin ) ); 
					TextTop = PageTop; 
					TextHeight = PageHeight;
					} 
				} 
			else
				{ 
				TextTop = PageTop = e.TerWinOrgY;
				TextHeight = PageHeight = e.TerWinHeight; 
				} 
			// Tic is half the ruler font height. It is the width of the shaded strips at both
			// edges and the horizontal offset for the labels.
			Tic = e.RulerFontHeight / 2;

			RulerBrush = e.ToolbarBrush != null ? e.ToolbarBrush : Brushes.LightGray;

			// Shades the part of the ruler above the page start, clipped to the ruler bottom in
			// case the page starts below the visible area.
			if (PageTop > t.top)
			{
				r = t;

				if (PageTop < r.bottom)
					r.bottom = PageTop;

				MemGr.FillRectangle(RulerBrush, new Rectangle(r.left, r.top, 
															r.right - r.left + 2, 
															r.bottom - r.top + 1));
			}

			// Shades the area below the page end at PageTop + PageHeight.
			if (PageTop + PageHeight < t.bottom)
			{  //shade bottom rectangle
				r = t;

				if (PageTop + PageHeight > r.top)
					r.top = PageTop + PageHeight;

				MemGr.FillRectangle(RulerBrush, new Rectangle(r.left, r.top, 
															r.right - r.left + 2, 
															r.bottom - r.top + 1));
			}

			// The gray margin bands exist only when TextTop > PageTop, that is, when margins are shown inside
			// the page.
			if (TextTop > PageTop)   
			{  //shade top part between PageTop and TextTop
				r = t;
				r.top = PageTop;
				r.bottom = TextTop;
				MemGr.FillRectangle(Brushes.Gray, new Rectangle(r.left, r.top,
													r.right - r.left + 2, r.bottom - r.top + 1));
			}

			if (TextTop > PageTop)   
			{  //shade bottom part between TextTop+TextHeight and PageTop+PageHeight
				r = t;
				r.top = TextTop + TextHeight;
				r.bottom = PageTop + PageHeight;
				MemGr.FillRectangle(Brushes.Gray, new Rectangle(r.left, r.top,
													r.right - r.left + 2, r.bottom - r.top + 1));
			}

			// Paints Tic-wide strips on the left and right edges over the page span. This leaves a
			// central column on the background colour for the labels and ticks.
			r = t;
			r.top = PageTop;
			r.bottom = r.top + PageHeight;
			r.right = Tic; 
			MemGr.FillRectangle(RulerBrush, new Rectangle(r.left, r.top, r.right - r.left + 2, r.bottom - r.top + 1));

			r.right = t.right;
			r.left = r.right - Tic - 1; 
			MemGr.FillRectangle(RulerBrush, new Rectangle(r.left, r.top, r.right - r.left + 2, r.bottom - r.top + 1));
			// The first call counts down from TextTop to the page bottom in the normal font. The
			// second passes EndY = PageTop, which is above TextTop, so it counts upward through
			// the top margin in bold. When TextTop equals PageTop, the second call draws nothing:
			// its only label position is BegY, which is skipped, and its tick loops never start.
			DrawVRulerMarkers(MemGr, t.left + Tic, TextTop, PageTop + PageHeight, e.RulerFont, SolidPen, ShadowPen);
			DrawVRulerMarkers(MemGr, t.left + Tic, TextTop, PageTop, e.RulerFontBold, SolidPen, ShadowPen);

			SetBkMode(MemGr, TEROPAQUE);

			int wv = t.right - t.left + 1;
			int hv = t.bottom - t.top + 1;

			// Copies the whole bitmap to the ruler's logical position, which uses the same origin
			// arithmetic as t.top.
			e.TerGr.DrawImage(bitmap, new Rectangle(e.TerWinOrgX - (e.TerWinRect.left - e.VRulerRect.left), 
													e.TerWinOrgY - (e.TerWinRect.top - e.VRulerRect.top),
													wv, hv),
									     new Rectangle(0, 0, wv, hv),
											GraphicsUnit.Pixel);

			MemGr.Dispose();
			bitmap.Dispose(); 
			TerResetClipRgn();

			e.VRulerPending = false; 
			e.VRulerPage = e.CurPage;
			} 
		/// <summary>
		/// Draws numbered whole-unit labels, then half-unit and eighth-unit ticks, starting at BegY
		/// and running toward EndY. If EndY is above BegY, the loops still step forward, and each
		/// position is mirrored about BegY.
		/// </summary>
		internal void DrawVRulerMarkers( Graphics MemGr, int BegX, int BegY, int EndY, 
			Font font, Pen SolidPen, Pen ShadowPen )
			{
			int ResY = e.ScrResY, l;
			float n, p;
			int x, y;
			string label;
			bool r2l = false; 

			float am = 0, vScale = -1, hScale = 1, ah=0;
			Matrix matrix = MemGr.Transform;
			int Dif;
			StringFormat stringFormat = new StringFormat();

			// EndY is reflected below BegY so the loops can count up, and each y is mirrored back
			// as BegY - (y - BegY). Example: BegY 100, EndY 40 gives Dif 60 and EndY 160, so a
			// step at y 130 is drawn at x 70.
			if( EndY < BegY ) 
				{
				Dif = BegY - EndY;
				r2l = true; 
				EndY = BegY + Dif;
				}

			n = BegY;

			// p is the distance in pixels between labels. When TFLAG_X_DUPPIXELPERPIXEL is set, it
			// is scaled by 10 / InchesToMm(1).
			p = ResY;     
			if( True(e.TerFlags & TFLAG_X_DUPPIXELPERPIXEL) ) 
				p = p * 10 / InchesToMm( 1 ); 

			l = 0;

			stringFormat.Alignment = StringAlignment.Center;

			while( n <= EndY )
				{
				// Converts the accumulated float position to an integer pixel through RoundInt on
				// tenths of a pixel.
				y = RoundInt( (int)( n * 10 ), 10 ) / 10;
				label = l.ToString();

				if( r2l ) 
					{ 
					Dif = y - BegY;
					x = BegY - Dif; 
					} 
				else
					x = y; 

				// The label 0 at BegY is never drawn. Only later labels (1, 2, ...) appear.
				if( n > BegY )
				{
					GraphicsState save = MemGr.Save();
					float OffsetX = matrix.OffsetX + BegX;
					float OffsetY = matrix.OffsetY + x;
					// The matrix maps (x, y) to (y + OffsetX, -x + OffsetY), which turns the text
					// 90 degrees so it reads upward, centred on the label position. Adding the
					// current offsets keeps the logical translation set by the caller.
					using (Matrix turn = new Matrix(am, vScale, hScale, ah, OffsetX, OffsetY)) MemGr.Transform = turn;
					MemGr.DrawString(label, font, Brushes.Black, new Point(0, 0), stringFormat);
					MemGr.Restore(save);
				}

				n += p;
				l++;
				}
			stringFormat.Dispose();
			matrix.Dispose();

			p = ResY / 2f; 
			if( True(e.TerFlags & TFLAG_X_DUPPIXELPERPIXEL) ) 
				p = p * 10 / InchesToMm( 1 ); 

			n = BegY + p; 
			l = 0;

			while( n < EndY )
				{ 
				l ++;

				// Only odd half-steps are drawn. Even ones fall on whole-unit label positions.
				if( l % 2 != 0 ) 
					{ 
					y = RoundInt( (int)( n * 10 ), 10 ) / 10;

					if( r2l ) 
						{ 
						Dif = y - BegY;
						x = BegY - Dif; 
						} 
					else
						x = y; 

					// Half-unit ticks run from BegX+5 to BegX+9. The eighth-unit ticks below are
					// shorter, from BegX+6 to BegX+7.
					DrawShadowLine( MemGr, BegX+5, x, BegX+9, x, SolidPen, ShadowPen );
					}

				n += p;
				}

			p = ResY / 8f;     
			if( True(e.TerFlags & TFLAG_X_DUPPIXELPERPIXEL) ) 
				p = p * 10 * 2 / InchesToMm( 1 ); 

			n = BegY + p; 
			l = 0;

			while( n < EndY )
				{ 
				l ++;

				// Every fourth eighth-step is skipped, because it coincides with a half-unit or
				// whole-unit position.
				if( l % 4 != 0 ) 
					{ 
					y = RoundInt( (int)( n * 10 ), 10 ) / 10;

					if( r2l ) 
						{ 
						Dif = y - BegY;
						x = BegY - Dif; 
						} 
					else
						x = y; 

					DrawShadowLine( MemGr, BegX+6, x, BegX+7, x, SolidPen, ShadowPen );
					}

				n += p;
				} 
			} 
		/// <summary>
		/// Draws the horizontal ruler for the current line's frame: the scale from x1 to x3, tab
		/// stops, default tab marks and the left, first-line and right indent triangles. Draggable
		/// items are registered in e.DragObj. When drawing is postponed, it only sets
		/// e.RulerPending.
		/// </summary>
		internal void OldDrawRuler( bool CanPostpone )
			{
			if( !e.TerArg.ruler )
				return; 

			int x = 0, FrameNo, n, p, s, x1, x3, x4, y, z, ar, UnitNo, t, ClipWidth, ClipBegX, ClipBegY, Slot = 0;

			float inc, pos;

			String buf;

			RECT rr = new RECT(); 
			Pen Pen1, Pen2; 
			Brush brush;
			MSG msg;
			StrTab tab; 
			Point[] lp = new Point[3]; 

			// Drag objects are created only when bit 0x8000 of TerFlags7 is clear.
			bool drag_available = False(e.TerFlags7 & 0x8000);

			// Postpones drawing when there is no engaged caret, no forced repaint, no highlight
			// and the current message is not a horizontal scroll.
			if( !e.CaretEngaged && !e.RepaintRuler && e.MessageId != WM_HSCROLL 
					&& e.HilightType == NO_HILIGHT )
				{ 
				e.RulerPending = true; 
				return; 
				} 

			// Also postpones when the line's x is unchanged and a WM_CHAR or WM_KEYDOWN message is
			// queued. RulerPending stays set, so the ruler is still marked as owed.
			if( CanPostpone && e.RulerLineX == e.text[e.CurLine].x ) 
				if( PeekMessage( out msg, e.hTerWnd, WM_CHAR, WM_CHAR, PM_NOYIELD ) || 
						PeekMessage( out msg, e.hTerWnd, WM_KEYDOWN, WM_KEYDOWN, PM_NOYIELD ) ) 
					{ 
					e.RulerPending = true; 
					return; 
					} 

			// RulerLineX, stored below, is what the postponement check above compares on the next
			// call.
			e.RulerPending = e.RepaintRuler = false;

			e.RulerSection = GetSection( e.CurLine );
			e.RulerLineX = e.text[e.CurLine].x;

			// While text is highlighted, the ruler shows the paragraph format of the highlight's
			// first row.
			if( e.HilightType != NO_HILIGHT ) 
				e.CurPfmt = e.text[e.HilightBegRow].pfmt; 
			else
				e.CurPfmt = e.text[e.CurLine].pfmt; 

			// Removes the previous ruler drag objects in the type range TD_RULER_LEFT to
			// TD_RULER_TAB before new ones are added.
			DeleteDragObjects( TD_RULER_LEFT, TD_RULER_TAB ); 

			ar = e.ScrResX; 

			n = GetSection( e.CurLine ); 
			// x3 is the scale's right limit. With borders shown, it is the page width plus twice
			// the border width; otherwise it is the text width between margins. It is never less
			// than the window's right edge.
			if( e.BorderShowing )
				x3 = (int)( ar * e.TerSect1[n].PgWidth ) + 2 * UnitToScrX( e.LeftBorderWidth ); 
			else
				x3 = (int)( ar * ( e.TerSect1[n].PgWidth - e.TerSect[n].LeftMargin - e.TerSect[n].RightMargin ) );
			if( x3 < e.TerWinOrgX + e.TerWinWidth )
				x3 = e.TerWinOrgX + e.TerWinWidth; 

			FrameNo = GetFrame( e.CurLine );
			if( FrameNo < 0 )
				FrameNo = 0; 

			e.CurFrame = FrameNo;
			x1 = e.frame[FrameNo].x + e.frame[FrameNo].SpaceLeft;

			TerResetClipRgn();

			// rr spans the ruler horizontally in logical X, and vertically from 0. ClipBegY is the
			// ruler's top in logical Y and is added to every drag hot rectangle.
			rr.left = e.TerWinOrgX + ( e.RulerRect.left - e.TerWinRect.left );
			rr.right = e.TerWinOrgX + e.TerWinWidth + ( e.RulerRect.right - e.TerWinRect.right );
			ClipWidth = rr.right - rr.left;

			rr.top = 0;
			rr.bottom = e.RulerRect.bottom - e.RulerRect.top;

			ClipBegX = rr.left; 
			ClipBegY = e.TerWinOrgY + e.RulerRect.top - e.TerWinRect.top;

			Bitmap bitmap = new Bitmap(rr.right - rr.left + 1, rr.bottom - rr.top + 1, e.TerGr);
			Graphics MemGr = Graphics.FromImage(bitmap);

			MemGr.ResetTransform();
			MemGr.TranslateTransform(-rr.left, 0);

			SetTextColor( MemGr, Color.Black );
			SetBkMode( MemGr, TERTRANSPARENT );

			Pen1 = Pens.Black; 
			Pen2 = Pens.White; 
			
			OurSetFont( MemGr, e.hRulerFont );

			brush = new SolidBrush(e.StatusBkColor);

			MemGr.FillRectangle(brush, new Rectangle(rr.left, 0, rr.right + 2 - rr.left, rr.bottom + 1 - rr.top));

			brush.Dispose();

			DrawShadowLine(MemGr, rr.left, rr.top, rr.right, rr.top, Pen1, Pen2); 

			// y is the ruler's baseline, one font height below the top. Labels sit above it, and
			// tab and indent marks hang below it.
			y = rr.top + e.RulerFontHeight;
			DrawShadowLine( MemGr, rr.left, y, rr.right, y, Pen1, Pen2 );

			e.ScrRtl = True(e.text[e.CurLine].flags2 & PFLAG_RTL_CONTEXT); 
			e.pScrSeg = null; 

			pos = x1; 
			inc = ar;
			if( True(e.TerFlags & TFLAG_X_DUPPIXELPERPIXEL) ) 
				inc = inc * 10 / InchesToMm( 1 );

			z = rr.top;
			UnitNo = 0;

			// Whole-unit ticks run the full height from the baseline up to the top. The label at
			// x1 (unit 0) is skipped, and in RTL the label position is mirrored through RtlX.
			while( pos <= x3 )
				{
				n = RoundInt( (int)( pos * 10 ), 10 ) / 10;

				DrawShadowLine( MemGr, n, y, n, z, Pen1, Pen2 );
				buf = UnitNo.ToString();

				t = n + 2; 
				if( e.ScrRtl ) 
					t = RtlX( t - 5, 0, FrameNo, default(StrLineSeg) ); 
	
				if (pos > x1)
					MemGr.DrawString(buf, e.RulerFont, Brushes.Black, new Point(t, z));

				pos += inc; 
				UnitNo ++;
				}

			inc = ar / 2f; 
			if( True(e.TerFlags & TFLAG_X_DUPPIXELPERPIXEL) ) 
				inc = inc * 10 / InchesToMm( 1 ); 

			pos = x1 + inc;
			z = y - e.RulerFontHeight / 2;

			while( pos < x3 )
				{
				n = RoundInt( (int)( pos * 10 ), 10 ) / 10;

				DrawShadowLine( MemGr, n, y, n, z, Pen1, Pen2 );

				pos += inc; 
				}

			inc = ar / 8f; 
			if( True(e.TerFlags & TFLAG_X_DUPPIXELPERPIXEL) ) 
				inc = inc * 10 * 2 / InchesToMm( 1 ); 

			pos = x1 + inc;
			z = y - e.RulerFontHeight/3;

			while( pos < x3 )
				{
				n = RoundInt( (int)( pos * 10 ), 10 ) / 10;

				DrawShadowLine( MemGr, n, y, n, z, Pen1, Pen2 );

				pos += inc;
				}

			// The tab table comes from the style being edited, otherwise from the current
			// paragraph format.
			if( e.EditingParaStyle )
				t = e.StyleId[e.CurSID].TabId; 
			else
				t = e.PfmtId[e.CurPfmt].TabId;

			tab = e.TerTab[t]; 

			for( p=0; p < tab.count; p++ ) 
				{ 
				s = tab.pos[p]; 
				s = TwipsToScrX( s ); 
				s += x1; 

				// The stem length depends on the tab type. Centered tabs get the longest stem, and
				// decimal tabs one pixel less than left and right tabs.
				if( tab.type[p] == TAB_CENTERED ) 
					z = y + e.RulerFontHeight * 3 / 4; 
				else if( tab.type[p] == TAB_DECIMAL ) 
					z = y + e.RulerFontHeight * 2 / 3 -1; 
				else
					z = y + e.RulerFontHeight * 2 / 3; 

				DrawShadowLine(MemGr, s, y, s, z, Pen1, null);

				// Slot is assigned inside the condition. No drag object is added while a style is
				// current unless it is being edited.
				if( drag_available && (e.CurSID < 0 || e.EditingParaStyle ) 
						&& ( Slot = GetDragObjectSlot() ) >= 0 ) 
					{
					x4 = e.ScrRtl ? RtlX( s, 0, FrameNo, default(StrLineSeg) ) : s;
					e.DragObj[Slot].InUse = true; 
					e.DragObj[Slot].type = TD_RULER_TAB; 
					e.DragObj[Slot].id1 = p; 
					e.DragObj[Slot].HotRectCount = 1; 
					// The hot rectangle extends 60 twips on each side of the tab and one font
					// height plus a pixel below the baseline.
					e.DragObj[Slot].HotRect[0].left = x4 - TwipsToScrX(60); 
					e.DragObj[Slot].HotRect[0].top = ClipBegY + y; 
					e.DragObj[Slot].HotRect[0].right = x4 + TwipsToScrX(60);
					e.DragObj[Slot].HotRect[0].bottom = ClipBegY + y + e.RulerFontHeight + 1;
					e.DragObj[Slot].ObjPointCount = 2;
					e.DragObj[Slot].ObjPoint[0].X = x4;
					e.DragObj[Slot].ObjPoint[0].Y = ClipBegY + y; 
					e.DragObj[Slot].ObjPoint[1].X = x4;
					e.DragObj[Slot].ObjPoint[1].Y = ClipBegY + y + e.RulerFontHeight;
					}

				// These two lines form a small peak with its apex on the baseline. The foot added
				// below shows the type: rightward for left tabs, leftward for right tabs, a dot
				// for decimal tabs and none for centered tabs.
				z = y + e.RulerFontHeight / 4; 

				DrawShadowLine(MemGr, s, y, s - e.RulerFontHeight / 4, z, Pen1, null);
				DrawShadowLine( MemGr, s, y, s + e.RulerFontHeight/4, z, Pen1, null );

				z = y + e.RulerFontHeight * 2 / 3; 

				if( tab.type[p] == TAB_LEFT ) 
					DrawShadowLine(MemGr, s, z, s + e.RulerFontHeight / 3, z, Pen1, null);
				else if( tab.type[p] == TAB_RIGHT ) 
					DrawShadowLine(MemGr, s, z, s - e.RulerFontHeight / 3, z, Pen1, null);
				else if( tab.type[p] == TAB_DECIMAL ) 
					DrawShadowLine(MemGr, s, z, s, z + 2, Pen1, null);
				} 

			if( tab.count == 0 ) 
				s = 0; 
			else
				s = tab.pos[tab.count-1]; 

			// Finds the first default stop after the last explicit tab. Example: DefTabWidth 720
			// and a last tab at 1000 give (1060/720 + 1) * 720 = 1440. With no tabs, the first
			// stop is 720.
			s = ( ( s + 60 ) / e.DefTabWidth + 1 ) * e.DefTabWidth;

			while( true )
				{ 
				x = TwipsToScrX( s );
				x += x1; 

				if( x >= x3 )
					break;

				// In the flagged mode, a default stop is a lower half-height mark. Otherwise it is
				// a half-height stem with a crossbar at its lower end.
				if( True(e.TerFlags & TFLAG_X_DUPPIXELPERPIXEL) ) 
					{ 
					z = y + e.RulerFontHeight; 
					DrawShadowLine(MemGr, x, y + e.RulerFontHeight / 2, x, z, Pen1, Pen2); 
					} 
				else
					{ 
					z = y + e.RulerFontHeight/2; 
					DrawShadowLine( MemGr, x, y, x, z, Pen1, null ); 
					DrawShadowLine( MemGr, x-e.RulerFontHeight/4, z, x+e.RulerFontHeight/4, z, Pen1, null );
					} 

				s += e.DefTabWidth;

				// Ends the loop if s overflows to a negative value.
				if( s < 0 )
					break; 
				} 

			/////Left indent: 
			if( e.EditingParaStyle )
				lp[0].X = TwipsToScrX( e.StyleId[e.CurSID].LeftIndentTwips );
			else
				lp[0].X = e.PfmtId[e.CurPfmt].LeftIndent;

			// The left-indent triangle has a vertical edge at the indent position, from the
			// baseline down one font height, with its apex half a font height to the right.
			lp[0].X += x1; 
			lp[0].Y = y;
			lp[1].X = lp[0].X; 
			lp[1].Y = y + e.RulerFontHeight; 
			lp[2].X = lp[0].X + e.RulerFontHeight / 2;
			lp[2].Y = y + e.RulerFontHeight / 2;
			
			if( e.ScrRtl )
				{ 
				for( p=0; p<3; p++ ) 
					lp[p].X = RtlX( lp[p].X, 0, FrameNo, default(StrLineSeg) ); 
				} 

			MemGr.FillPolygon(Brushes.Black, lp);

			if( drag_available && ( e.CurSID < 0 || e.EditingParaStyle ) 
					&& ( Slot = GetDragObjectSlot() ) >= 0 ) 
				{
				e.DragObj[Slot].InUse = true; 
				e.DragObj[Slot].type = TD_RULER_LEFT; 
				e.DragObj[Slot].id1 = e.CurPfmt; 
				e.DragObj[Slot].HotRectCount = 1; 
				e.DragObj[Slot].HotRect[0].left = lp[0].X; 
				e.DragObj[Slot].HotRect[0].top = ClipBegY + lp[0].Y; 
				e.DragObj[Slot].HotRect[0].right = lp[2].X; 
				// RTL mirroring reverses the corner order, so the edges are swapped to keep left
				// below right.
				if( e.ScrRtl )
					SwapInts( ref e.DragObj[Slot].HotRect[0].left, ref e.DragObj[Slot].HotRect[0].right ); 
				e.DragObj[Slot].HotRect[0].bottom = ClipBegY + lp[1].Y; 
				e.DragObj[Slot].ObjPointCount = 3;
				for( p=0; p < 3; p++ )
					e.DragObj[Slot].ObjPoint[p] = lp[p];
				}

			/////First line indent:
			if( e.EditingParaStyle )
				lp[0].X = TwipsToScrX( e.StyleId[e.CurSID].LeftIndentTwips + e.StyleId[e.CurSID].FirstIndentTwips );
			else
				lp[0].X = e.PfmtId[e.CurPfmt].LeftIndent + e.PfmtId[e.CurPfmt].FirstIndent;

			lp[0].X += x1;
			// The first-line indent triangle sits above the baseline, spanning one font height
			// upward.
			lp[0].Y = y - e.RulerFontHeight; 
			lp[1].X = lp[0].X;
			lp[1].Y = y; 
			lp[2].X = lp[0].X + e.RulerFontHeight / 2;
			lp[2].Y = y - e.RulerFontHeight/2;

			if( e.ScrRtl )
				{ 
				for( p=0; p<3; p++ ) 
					lp[p].X = RtlX( lp[p].X, 0, FrameNo, default(StrLineSeg) ); 
				} 

			MemGr.FillPolygon(Brushes.Black, lp);

			if( drag_available && ( e.CurSID < 0 || e.EditingParaStyle ) 
					&& ( Slot = GetDragObjectSlot() ) >= 0 ) 
				{
				e.DragObj[Slot].InUse = true; 
				e.DragObj[Slot].type = TD_RULER_LEFT_FIRST; 
				e.DragObj[Slot].id1 = e.CurPfmt; 
				e.DragObj[Slot].HotRectCount = 1; 
				e.DragObj[Slot].HotRect[0].left = lp[0].X; 
				e.DragObj[Slot].HotRect[0].top = ClipBegY + lp[0].Y; 
				e.DragObj[Slot].HotRect[0].right = lp[2].X; 
				if( e.ScrRtl )
					SwapInts( ref e.DragObj[Slot].HotRect[0].left, ref e.DragObj[Slot].HotRect[0].right ); 
				e.DragObj[Slot].HotRect[0].bottom = ClipBegY + lp[1].Y; 
				e.DragObj[Slot].ObjPointCount = 3;
				for( p=0; p < 3; p++ )
					e.DragObj[Slot].ObjPoint[p] = lp[p];
				}

			/////Right indent:
			if( e.EditingParaStyle )
				lp[0].X = TerWrapWidth( e.CurLine, -1 ) - TwipsToScrX( e.StyleId[e.CurSID].RightIndentTwips );
			else
				lp[0].X = TerWrapWidth( e.CurLine, -1 ) - e.PfmtId[e.CurPfmt].RightIndent;

			lp[0].X += x1; 
			lp[0].Y = y; 
			lp[1].X = lp[0].X;
			lp[1].Y = y + e.RulerFontHeight; 
			lp[2].X = lp[0].X - e.RulerFontHeight / 2;
			lp[2].Y = y + e.RulerFontHeight / 2;
 		
			if( e.ScrRtl )
				{
				for( p=0; p<3; p++) 
					lp[p].X = RtlX( lp[p].X, 0, FrameNo, default(StrLineSeg) ); 
				} 

			MemGr.FillPolygon(Brushes.Black, lp);

			if( drag_available && ( e.CurSID < 0 || e.EditingParaStyle ) 
					&& ( Slot = GetDragObjectSlot() ) >= 0 ) 
				{
				e.DragObj[Slot].InUse = true; 
				e.DragObj[Slot].type = TD_RULER_RIGHT; 
				e.DragObj[Slot].id1 = e.CurPfmt; 
				e.DragObj[Slot].HotRectCount = 1; 
				e.DragObj[Slot].HotRect[0].left = lp[2].X; 
				e.DragObj[Slot].HotRect[0].top = ClipBegY + lp[0].Y; 
				e.DragObj[Slot].HotRect[0].right = lp[0].X; 
				if( e.ScrRtl )
					SwapInts( ref e.DragObj[Slot].HotRect[0].left, ref e.DragObj[Slot].HotRect[0].right ); 
				e.DragObj[Slot].HotRect[0].bottom = ClipBegY + lp[1].Y; 
				e.DragObj[Slot].ObjPointCount = 3;
				for( p=0; p < 3; p++ )
					e.DragObj[Slot].ObjPoint[p] = lp[p];
				}

			SetBkMode( MemGr, TEROPAQUE );

			// Copies only the ruler's rows, without the extra bitmap row and column, to the
			// ruler's logical position.
			e.TerGr.DrawImage(bitmap, new Rectangle(ClipBegX, 
													e.TerWinOrgY + rr.top - (e.TerWinRect.top - e.RulerRect.top), 
													ClipWidth, 
													rr.bottom - rr.top),
													new Rectangle(0, rr.top, ClipWidth, rr.bottom - rr.top),
													GraphicsUnit.Pixel);
			MemGr.Dispose();
			bitmap.Dispose();

			TerResetClipRgn();
			// Resets the RTL mode set above so later text drawing is not mirrored.
			e.ScrRtl = false; 
			} 
		/// <summary>
		/// Records highlight rectangles for columns HiBegCol up to HiEndCol (exclusive) of LineNo.
		/// In an RTL line with screen segments, it records one rectangle for each segment that
		/// overlaps the range. Always returns true.
		/// </summary>
		internal bool SaveHlLine(Graphics gr, int LineNo, int HiBegCol, int HiEndCol, int y, int height)
			{ 
			int j, k, BegCol, EndCol, BegX, EndX, save_curscrseg;

			save_curscrseg = e.CurScrSeg; 

			if( e.ScrRtl && True(e.pScrSeg) ) 
				k = e.TotalScrSeg; 
			else 
				k = 1;

			for( j=0; j<k; j ++ ) 
				{ 
				if( e.ScrRtl && True(e.pScrSeg) && k > 1 ) 
					{ 
					// Skips segments that lie wholly outside the range. Example: segment col 5,
					// count 10, range 8..20 gives BegCol 8 and EndCol 14.
					if( !( HiBegCol < e.pScrSeg[j].col + e.pScrSeg[j].count ) ) 
						continue; 
					if( !( HiEndCol > e.pScrSeg[j].col ) ) 
						continue; 

					if( HiBegCol > e.pScrSeg[j].col ) 
						BegCol = HiBegCol; 
					else 
						BegCol = e.pScrSeg[j].col; 
					if( HiEndCol < e.pScrSeg[j].col + e.pScrSeg[j].count ) 
						EndCol = HiEndCol; 
					else 
						EndCol = e.pScrSeg[j].col + e.pScrSeg[j].count;
					// EndCol is the last highlighted column, inclusive. HiEndCol is exclusive.
					EndCol --; 
					} 
				else 
					{ 
					BegCol = HiBegCol; 
					EndCol = HiEndCol - 1; 
					} 

				BegX = ColToUnits( BegCol, LineNo, 0 ); 
				EndX = ColToUnits( EndCol, LineNo, 2 ); 

				// Sets the current segment so AddHlSeg mirrors through it. The saved value is
				// restored after the loop.
				if( e.ScrRtl && True(e.pScrSeg) ) 
					e.CurScrSeg = j; 

				AddHlSeg( gr, BegX, y, EndX - BegX, height );
				} 

			e.CurScrSeg = save_curscrseg; 
			return( true );
			} 
		/// <summary>
		/// Appends one entry to e.HlSeg, growing its capacity by 10 when full. The position is
		/// mirrored for the current RTL segment. In a rotated frame the rectangle is rotated and
		/// stored with width and height exchanged.
		/// </summary>
		internal bool AddHlSeg( Graphics gr, int DestX, int DestY, int DestWidth, int DestHeight )
			{ 
			RECT t;
			int x, y, x1, x2;
			// i is the count before the increment, so it indexes the new entry.
			int i = e.TotalHlSegs;
			e.TotalHlSegs ++; 

			if( e.TotalHlSegs > e.MaxHlSegs ) 
				{ 
				e.MaxHlSegs += 10; 
				e.HlSeg = ReAlloc( e.HlSeg, e.MaxHlSegs ); 
				} 

			if( e.ScrRtl && True(e.pScrSeg) && e.CurScrSeg < e.TotalScrSeg ) 
				{ 
				x1 = RtlX( DestX, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg] ); 
				x2 = RtlX( DestX + DestWidth, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg] ); 
				if( x2 < x1 ) 
					SwapInts( ref x1, ref x2 ); 
				DestX = x1; 
				DestWidth = x2 - x1; 
				} 

			if( e.ScrFrameAngle == 0 ) 
				{ 
				e.HlSeg[i].x = DestX; 
				e.HlSeg[i].y = DestY; 
				e.HlSeg[i].width = DestWidth; 
				e.HlSeg[i].height = DestHeight; 

				return( true ); 
				} 

			SetRect( out t, DestX, DestY, DestX + DestWidth, DestY + DestHeight ); 
			FrameRotateRect( ref t, e.CurFrame ); 

			// After rotation the corners may be in reverse order, so the smaller coordinates are
			// used as the origin.
			x = t.left < t.right ? t.left : t.right; 
			y = t.top < t.bottom ? t.top : t.bottom;
			
			e.HlSeg[i].x = x; 
			e.HlSeg[i].y = y; 
			e.HlSeg[i].width = DestHeight; 
			e.HlSeg[i].height = DestWidth; 
			
			return( true );
			} 
		/// <summary>
		/// Copies a bitmap region to gr, mirroring the destination for the current RTL segment. In
		/// a rotated frame it rotates the rectangle and exchanges width and height. It returns true
		/// without drawing when neither a window nor printing is active.
		/// </summary>
		internal bool OurBitBlt( Graphics gr, int DestX, int DestY, int DestWidth, int DestHeight, 
					Graphics SrcGr, Bitmap SrcBM, int SrcX, int SrcY, int rop)
			{
			RECT t;
			int x, y;

			if( !e.UseWin && !e.InPrinting ) 
				return true; 

			if( e.ScrRtl && True(e.pScrSeg) && e.CurScrSeg < e.TotalScrSeg ) 
				{ 
				int x1 = RtlX( DestX, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg] ); 
				int x2 = RtlX( DestX + DestWidth, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg] ); 
				if( x2 < x1 ) 
					SwapInts( ref x1, ref x2 ); 
				DestX = x1; 
				DestWidth = x2 - x1; 
				} 

			if( e.ScrFrameAngle == 0 ) 
				{ 
				return( BitBlt( gr, DestX, DestY, DestWidth, DestHeight, 
					                     SrcGr, SrcBM, SrcX, SrcY, rop ) ); 
				} 

			SetRect( out t, DestX, DestY, DestX + DestWidth, DestY + DestHeight ); 
			FrameRotateRect( ref t, e.CurFrame ); 

			x = t.left < t.right ? t.left : t.right; 
			y = t.top < t.bottom ? t.top : t.bottom; 

			return( BitBlt( gr, x, y, DestHeight, DestWidth, SrcGr, SrcBM, SrcX, SrcY, rop ) ); 
			}
		/// <summary>
		/// Writes text with ExtTextOut. In an RTL segment it mirrors x and the clip rectangle and
		/// adds ETO_RTLREADING for right-to-left segments. Without OS rotation in an angled frame,
		/// it rotates the start point and rectangle instead. It returns 1 without output when
		/// neither a window nor printing is active.
		/// </summary>
		internal int OurExtTextOut( Graphics gr, int x, int y, int options, RECT rect, char[] txt, 
			int count, int[] pDX )
			{
			int n, p, t2, inc;
			RECT mycr;

			bool ScrRtl = e.ScrRtl && True(e.pScrSeg) && e.CurScrSeg < e.TotalScrSeg; 
			
			char[] mirror_char = new char[2]; 
			bool rtl; 
			int[] PSegA; 
			SIZE z; 
			
			if( !e.UseWin && !e.InPrinting )
				return 1; 

			mycr = rect; 

			mirror_char[0]=(char)0;

			if( ScrRtl) 
				{ 
				// The x position is mirrored using the clip rectangle's width as the text width.
				x = RtlX( x, mycr.right - mycr.left, 
					e.CurFrame, e.pScrSeg[e.CurScrSeg] ); 

				RtlRect( ref mycr, 
					e.CurFrame, e.pScrSeg[e.CurScrSeg] ); 

				mirror_char[0] = e.pScrSeg[e.CurScrSeg].MirrorChar;
				} 

			// Takes the direct path when the platform can rotate text or the frame is not angled.
			// Otherwise coordinates are rotated by hand further down.
			if( OSCanRotate || e.ScrFrameAngle == 0 ) 
				{ 
				if( ScrRtl ) 
					{ 
					rtl = e.pScrSeg[e.CurScrSeg].rtl;
					// In a non-RTL segment of an RTL line, a single character is replaced by the
					// segment's MirrorChar when one is set. count stays 1.
					if( count == 1 && mirror_char[0]!=0 && !rtl ) 
						{ 
						mirror_char[1] = (char)0;
						txt = mirror_char;
						} 
					} 
				else 
					rtl = false; 

				// For a right-to-left segment, the text is written with ETO_RTLREADING and with
				// null character widths.
				if( rtl )
					{ 
					p = 0; 
					PSegA = new int[count+1]; 

					if( count > 0 ) 
						{ 
						for( n = 0; n < count; n ++ ) 
							{ 
							PSegA[n] = pDX[count - n - 1]; 
							p += PSegA[n];
							} 

						t2 = 2;
						GetTextExtentPoint( gr, e.TerFont[e.CurFmtId].hFont, new string(txt), count, out z );

						if( e.InPrinting )
							t2 = ScrToUnitX(t2); 

						if( z.cx > p + t2 )
							inc = - ( ( z.cx - p ) / count + 1 ); 
						else if( z.cx < p - t2 )
							inc = ( p - z.cx ) / count;
						else
							inc = 0;

						return( ExtTextOut( gr,
										 x, y, options | ETO_RTLREADING, mycr, txt, count, (int[])null ) ); 
						} 
					else 
						return( ExtTextOut( gr, 
										 x, y, options | ETO_RTLREADING, mycr, txt, count, 
										 (int[])null ) ); 
					} 
				else 
					{ 
					if (ScrRtl && e.pScrSeg[e.CurScrSeg].rtl) 
						options |= ETO_RTLREADING; 
					return( ExtTextOut( gr,
									 x, y, options, mycr, txt, count, pDX ) ); 
					} 
				} 

			// Rotates the start point and clip rectangle into the frame's angle before writing.
			n = FrameRotateX( x, y, e.CurFrame ); 
			p = FrameRotateY( x, y, e.CurFrame ); 
			FrameRotateRect( ref mycr, e.CurFrame ); 

			if (ScrRtl && e.pScrSeg[e.CurScrSeg].rtl) 
				options |= ETO_RTLREADING; 
			return ExtTextOut( gr, n, p, options, mycr, txt, count, pDX); 
			}

		} 

	} 
