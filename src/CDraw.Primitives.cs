/*
 * Draws the editor's small visual elements: line numbers in the margin, left border and tracking
 * lines, dotted and wiggly underlines, and shadowed lines and boxes. It also steps picture
 * animations, shows the evaluation message and sets a few colors. Most routines read shared state
 * on `e`, such as InPrinting, ScrRtl, ScrFrameAngle, CurFrame and the current screen segment. When
 * right-to-left layout or frame rotation is active, they mirror x values through RtlX and rotate
 * points through FrameRotateX/Y. The Our* wrappers check OpDCIsOpen and draw either through a
 * native device context or through the GDI+ Graphics. DrawShadowLine hands off to DrawShadowLine32
 * when a native DC is open, and that method draws through OurMoveToEx and OurLineTo, which apply
 * the same mirroring and rotation.
 */
using System;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CalvoTia.TE;

namespace CalvoTia.TE
{
    partial class CDraw : COp
    {
        //
        // Draw line number
        //
        internal bool DrawSectLineNbr(Graphics gr, int row, int x, int y, int BaseHeight)
        {
            string temp;
            // Font slot 0 is used both to measure the number's width and to align its baseline,
            // after SetFont selects it into the Graphics.
            int nFont = 0;
            int i, line, sect, LineStep;
            int width = 0;
            int count;
            int OldBkMode = 0;

        
            dm("DrawSectLineNbr");

            sect = e.frame[e.CurFrame].sect;
            // row is zero-based within the section's displayed lines, so the number shown is
            // one-based: with SectLine 10 and row 4, line becomes 15.
            line = e.SectLine + row + 1;
            LineStep = e.TerSect[sect].LineStep;        // Print every nth line
            if ((line % LineStep) > 0)
                return true;

            temp = line.ToString();
            bool Rtl;
            int options;
            // ETO_RTLREADING is passed as the ExtTextOut option when the default language is right-to-left,
            // otherwise no option is used.
            if (Rtl = IsDefLangRtl())
                options = ETO_RTLREADING;
            else
                options = 0;

            //
            //	Figure out how many pixels to the left the line numbers should
            //	be displayed
            //
            SetFont(gr, (ushort)nFont, 'T');
            // Widths are summed character by character. The second argument is false while
            // printing, so printer widths are used on paper and screen widths otherwise.
            count = temp.Length;
            for (i = 0; i < count; i++)
                width += LwrCharWidth(nFont, (e.InPrinting == false), temp[i]);

           
            if (e.InPrinting)
            {
                // The number is placed so that it ends 360 twips (a quarter inch) left of x,
                // converted to printer or screen units to match the target.
                x -= TwipsToUnitX(360);
            }
            else
                x -= TwipsToScrX(360);
            x -= width;

            //
            //	Display the line number
            //
            if (e.InPrinting)
                y = y + BaseHeight - e.PrtFont[nFont].BaseHeight + e.PrtFont[nFont].BaseHeightAdj;
            else
                y = y + BaseHeight - e.TerFont[nFont].BaseHeight + e.TerFont[nFont].BaseHeightAdj;
            y += e.ScrYOffset;

            // While printing, the background mode is made transparent so the number paints no
            // background box. The old mode is restored after the text is drawn.
            if (e.InPrinting)
                OldBkMode = SetBkMode(gr, TRANSPARENT);

            // In right-to-left screen layout, the width is measured with the current font and the
            // start x is mirrored, so the number lands on the mirrored side.
            if (e.ScrRtl && True(e.pScrSeg))
            {
                SIZE size1;

                GetTextExtentPoint(gr, e.TerCurFont, temp, temp.Length, out size1);
                x = RtlX(x, size1.cx, e.CurFrame, new tc.StrLineSeg());
            }

            ExtTextOut(gr, x, y, options, temp.ToCharArray(), count, null);

            if (e.InPrinting)
                SetBkMode(gr, OldBkMode);

            return true;
        }


        /// <summary>
        /// Returns the zero-based count of numbered lines on the frame's page, up to and including
        /// the frame's first line, or -1 when the frame gets no line numbers.
        /// </summary>
        internal int GetSectDisplayLine(int FrameNo)
        {
            int le, li, p;

            if (e.frame[FrameNo].empty)
                return (-1);

            if (True(e.frame[FrameNo].flags & 4096))
                return (-1);        // Don't show line numbers for headers and footers

            if (e.frame[FrameNo].ParaFrameId > 0)
                return (-1);

            if (e.frame[FrameNo].CellId > 0)
                return (-1);

            li = e.frame[FrameNo].PageFirstLine;

            // The frame's first line is checked as well, so a frame that starts in header/footer
            // text is rejected before any counting.
            if (True(e.PfmtId[e.text[li].pfmt].flags & PAGE_HDR_FTR))                    // Only show line numbers in regular text...not headers and footers
                return (-1);

            int FrameSect = e.frame[FrameNo].sect;

            // A frame whose section lacks the 512 bit in its flags gets no line numbers.
            if (False(e.TerSect[FrameSect].flags & 512))
                return (-1);

            int DispLine, page;

            page = e.text[li].page;                        // Which page are we on
            p = e.PageInfo[page].FirstLine;
            // sect1 is the section of the page's first line. Each line's section is checked only
            // when it differs from the frame's section.
            int sect1 = GetSection(p);
            int sect2;
            le = p;
            DispLine = -1;
            while (le <= e.PageInfo[page].LastLine)             // Go through all visible lines on this page
            {
                if (e.text[le].page != page)                    // Skip lines of another page
                {
                    le++;
                    continue;
                }


                if (e.text[le].cid > 0 || e.text[le].fid > 0) // Don't show line numbers inside cells or frames
                {
                    le++;
                    continue;
                }

                if (True(e.PfmtId[e.text[le].pfmt].flags & PAGE_HDR_FTR))        // Don't show line numbers in headers and footers
                {
                    le++;
                    continue;
                }

                // The break sits after the skip tests, so the frame's own first line is still
                // counted when it qualifies.
                if (le > li)    // Stop past the first line of the frame
                    break;

                if (sect1 != FrameSect)
                {
                    sect2 = GetSection(le);
                    if (False(e.TerSect[sect2].flags & 512))  // Restart if we hit a section that has the no display line number attribute
                    {
                        // Setting the count back to -1 makes numbering start again at 0 with the
                        // first counted line after this section.
                        DispLine = -1;
                        le++;
                        continue;
                    }
                }

                DispLine++; // Count all visible lines

                le++;
            }

            return (DispLine);
        }

        /// <summary>
        /// Draws a vertical line, height pixels tall, just left of the text at x. It does nothing
        /// when TerFlags7 has the 1024 bit set.
        /// </summary>
        internal bool DrawTrackingLine(Graphics gr, int x, int y, int height)
        {
            int DistFromText;

            dm("DrawTrackingLine");

            if (True(e.TerFlags7 & 1024))
                return true;

            // The line sits 45 twips left of the text. On screen with borders hidden the gap is 0,
            // so the line sits at x itself.
            DistFromText = 45;
            if (!e.InPrinting && !e.BorderShowing)
                DistFromText = 0;

            if (e.InPrinting)
                x -= TwipsToUnitX(DistFromText);
            else
                x -= TwipsToScrX(DistFromText);

            //
            //  Draw a vertical line to the left of the text
            //
            DrawShadowLine(gr, x, y, x, y + height, Pens.Black, null);

            return true;
        }



        //
        //	Draw the left border
        //
        internal bool DrawLeftLine(Graphics gr, int x, int y, int height)
        {
            // Same placement rule as DrawTrackingLine: a 45-twip gap, dropped to 0 on screen when
            // borders are hidden, but with no flag check before drawing.
            int DistFromText;

            dm("DrawLeftLine");

            //  Offset from the text
            DistFromText = 45;
            if (!e.InPrinting && !e.BorderShowing)
                DistFromText = 0;
            if (e.InPrinting)
                x -= TwipsToUnitX(DistFromText);
            else
                x -= TwipsToScrX(DistFromText);

            DrawShadowLine(gr, x, y, x, y + height, Pens.Black, null);
            return true;
        }

        internal bool DrawAnimPict(int TimerId)
        {
            // Each animated picture font has its own timer whose id is TIMER_ANIM plus the font
            // index, so subtracting gives the font to advance.
            int nFont = TimerId - TIMER_ANIM;

            if (e.InDialogBox)
                return true;

            if (e.InPrinting)	// Can't run animation while printing
                return true;

            // The timer is killed before the font is validated. A tick with an unknown id
            // therefore still stops its timer before returning false.
            KillTimer(e.hTerWnd, TimerId);

            if (nFont < 0 || nFont >= e.TotalFonts)
                return false;

            if (!e.TerFont[nFont].InUse || False(e.TerFont[nFont].style & 128))
                return false;

            if (False(e.TerFont[nFont].anim))
                return false;

            // The stored timer id is cleared to match the killed timer. SetAnimTimer below sets a
            // new one when the animation continues.
            e.TerFont[nFont].anim.TimerId = 0;

            // Without the 64 bit in the font's flags, the animation stops here: the timer is not
            // re-armed, and success is returned.
            if (False(e.TerFont[nFont].flags & 64))
                return true;

            // NextAnim names the frame to show next. That frame must be an in-use font with the
            // 128 style bit, as the base font must be.
            int nAnimFont = e.TerFont[nFont].anim.NextAnim;

            if (!e.TerFont[nAnimFont].InUse || False(e.TerFont[nAnimFont].style & 128))
                return false;

            // Drawing happens between TerSetClipRgn and TerResetClipRgn, so the frame is clipped
            // the way a normal repaint would be.
            TerSetClipRgn();

            // Copy the size of the base picture
            e.TerFont[nAnimFont].CharWidth[24] = e.TerFont[nFont].CharWidth[24];
            // The next frame takes the base picture's stored width slot and height, so it fills
            // the same space as the picture it replaces.
            e.TerFont[nAnimFont].height = e.TerFont[nFont].height;
            // When FrameType is nonzero, the frame's twip size is converted to screen pixels
            // (height first, then width) just for this draw. The size is then reset after PictOut.
            if (e.TerFont[nFont].FrameType != 0)
                SetPictSize(nAnimFont, TwipsToScrY(e.TerFont[nAnimFont].PictHeight), TwipsToScrX(e.TerFont[nAnimFont].PictWidth), false);

            // The frame is drawn at the base picture's last recorded position, offset by the
            // window origin.
            PictOut(e.TerGr, e.TerFont[nFont].PictX + e.TerWinOrgX, e.TerFont[nFont].PictY + e.TerWinOrgY, -1, -1, nAnimFont, 1, -1, true);

            if (e.TerFont[nFont].FrameType != 0)
                SetPictSize(nAnimFont, 0, 0, true);	// A picture font...disable sizing

            TerResetClipRgn();
            // Recording the shown frame and re-arming the timer means each tick moves one step
            // along the NextAnim chain.
            e.TerFont[nFont].anim.CurAnim = nAnimFont;

            SetAnimTimer(nFont);

            return true;
        }


        internal bool DrawEval()
        {
            string szText, szTitle = "";
            IntPtr wnd;
            bool HtmlMode = false;

            // When evaluation mode is off, nothing is shown and true is returned.
            if (!tc.eval)
                return true;

            // InDrawEval is set before the message is shown and cleared afterwards, so a call made
            // while the message is up returns at once.
            if (e.InDrawEval || e.InDesignMode())      // If we're in design mode we're probably in the process of displaying an error message...and we don't want to try and display this error message
                return true;

            // The counter goes up only for calls that get past both guards.
            e.EvalTimerCount++;

            e.InDrawEval = true;

            wnd = e.hTerWnd;
            HtmlMode = e.HtmlMode;

            szText = "";
            // The opening sentence is added only when not expired. The rest of the text is the
            // same in both cases.
            if (!tc.expired)
                szText += "License key not set! TE Edit Control (v15) is now running in the demo mode.\n\n";

            szText += "Please visit our web site: www.editor-vendor.example to purchase the product.\n";
            szText += "\n";
            szText += "If you have already purchased a license for this product, please set the license \n";
            szText += "using the TerSetLicenseKey method.  Your license key is available in a \n";
            szText += "distribution file called key.txt.";
            szText += "\n";
            szText += "\n";
            szText += "\n";
            szText += "Thank you.";
            // The title shows days remaining while in a running evaluation, an expired banner once
            // expired, and a generic title when no days have been used.
            if (tc.EvalDaysUsed > 0)
            {
                if (tc.expired)
                    szTitle = "***** EVALUATION EXPIRED *******";
                else
                    szTitle = ("EVALUATION DAY(S) REMAINING: " + tc.EvalDaysRemaining.ToString());
            }
            else
                szTitle = "Evaluation Message";




            // The message box is not shown in server mode or when TerFlags6 has the 512 bit. The
            // counter and return value still apply.
            if (!tc.InServer && False(e.TerFlags6 & 512))
                ShowMessage(szText, szTitle, MessageBoxButtons.OK);

            e.InDrawEval = false;

            // False is returned once the evaluation has expired, so callers can tell a blocked
            // state from a normal pass.
            return !tc.expired;
        }



        //
        //  Used to draw an underline that just represents a tab position
        //
        internal bool DrawDottedLine(Graphics gr, int x1, int y1, int x2, int y2, Color color)
        {
            int x, y;
            int space = 3;
            int TwipsToNextSpace = 40;	//	X number of twips to next space
            bool Horizontal = true;
            Pen pen = Pens.Black;


            if (y1 != y2)
                Horizontal = false;

            if (e.InPrinting)
            {
                // The native DC is released first so that the Graphics can draw the dashes
                // directly.
                ReleaseOpDC(gr, true);

                if (Horizontal)
                {
                    //
                    //	Draw a horizontal dashed line
                    //
                    space = e.UnitResX / TwipsToNextSpace;
                    if (space < 2)
                        space = 2;

                    for (x = x1; x <= x2; x += space)
                    {
                        gr.DrawLine(pen, x, y1, x + (space / 2), y1);
                    }
                }
                else
                {
                    //
                    //	Draw a vertical dashed line
                    //
                    space = e.UnitResY / TwipsToNextSpace;
                    if (space < 2)
                        space = 2;

                    for (y = y1; y <= y2; y += space)
                    {
                        gr.DrawLine(pen, x1, y, x1, y + (space / 2));
                    }
                }
            }
            else
            {
                if (Horizontal)
                {
                    //
                    //	Draw a horizontal dashed line
                    //
                    if (e.ScrRtl)
                    {
                        // Mirroring can reverse the two endpoints, so they are swapped back into
                        // ascending order before stepping.
                        x1 = RtlX(x1, 0, e.CurFrame, new tc.StrLineSeg());
                        x2 = RtlX(x2, 0, e.CurFrame, new tc.StrLineSeg());
                    }

                    if (x1 > x2)
                        SwapInts(ref x1, ref x2);
                    // On screen, one pixel in the given color is set every 3 pixels.
                    for (x = x1; x <= x2; x += space)
                        SetPixel(gr, x, y1, color);
                }
                else
                {
                    //
                    //	Draw a vertical dashed line
                    //
                    if (y1 > y2)
                        SwapInts(ref y1, ref y2);
                    for (y = y1; y <= y2; y += space)
                        SetPixel(gr, x1, y, color);
                }
            }

            return true;
        }

        /// <summary>
        /// Draws a one-pixel zigzag, the kind used for squiggly underlines, between two points.
        /// </summary>
        internal bool DrawWigglyLine(Graphics gr, int x1, int y1, int x2, int y2, Color color)
        {
            int x, y;
            int offset = 0;
            int count;
            bool Horizontal = true;

            // Mirroring and rotation are applied to the endpoints first. The horizontal/vertical
            // choice is then made on the transformed points.
            if (e.ScrFrameAngle != 0 || e.ScrRtl)
            {
                int xt, yt;

                if (e.ScrRtl)
                {
                    x1 = RtlX(x1, 0, e.CurFrame, (!True(e.pScrSeg) ? new tc.StrLineSeg() : e.pScrSeg[e.CurScrSeg]));
                    x2 = RtlX(x2, 0, e.CurFrame, (!True(e.pScrSeg) ? new tc.StrLineSeg() : e.pScrSeg[e.CurScrSeg]));
                }

                if (e.ScrFrameAngle != 0)
                {
                    xt = FrameRotateX(x1, y1, e.CurFrame);
                    yt = FrameRotateY(x1, y1, e.CurFrame);
                    x1 = xt;
                    y1 = yt;

                    xt = FrameRotateX(x2, y2, e.CurFrame);
                    yt = FrameRotateY(x2, y2, e.CurFrame);
                    x2 = xt;
                    y2 = yt;
                }
            }

            count = 0;

            if (y1 != y2)
                Horizontal = false;

            if (Horizontal)
            {
                //
                //	Draw a horizontal wiggly line
                //
                if (x1 > x2)
                    SwapInts(ref x1, ref x2);
                offset = 0;
                for (x = x1; x <= x2; x++)
                {
                    SetPixel(gr, x, y1 + offset, color);
                    // offset lags one pixel behind count. The pixel offsets run 0, 0, 1, 0, -1, 0,
                    // 1, 0, -1 and so on, giving a wave one pixel above and below the line.
                    offset = (count % 4);
                    count++;
                    if (offset == 2)
                        offset = 0;
                    else if (offset == 3)
                        offset = -1;
                }
            }
            else
            {
                //
                //	Draw a vertical wiggly line
                //
                if (y1 > y2)
                    SwapInts(ref y1, ref y2);
                offset = 0;
                for (y = y1; y <= y2; y++)
                {
                    SetPixel(gr, x1 + offset, y, color);
                    offset = count % 4;
                    count++;
                    if (offset == 2)
                        offset = 0;
                    else if (offset == 3)
                        offset = -1;
                }
            }

            return true;
        }

        //
        //  Used to draw an underline that just represents a tab position
        //
        internal bool DrawLightDottedLine(Graphics gr, int x1, int y1, int x2, int y2)
        {
            // Sets every 4th pixel in black. It expects x1 <= x2 (or y1 <= y2); otherwise nothing
            // is drawn. The horizontal choice uses y1 == y2.
            int x, y;

            if (y1 == y2)
            {
                for (x = x1; x <= x2; x += 4)
                    SetPixel(gr, x, y1, Color.Black);
            }
            else
            {
                for (y = y1; y <= y2; y += 4)
                    SetPixel(gr, x1, y, Color.Black);
            }
            return true;
        }

        //
        //  Used to draw an underline that just represents a tab position
        //
        internal bool DrawDarkDottedLine(Graphics gr, int x1, int y1, int x2, int y2)
        {
            // Same as DrawLightDottedLine but sets every 2nd pixel, so the dots look denser. The
            // endpoints must also be in ascending order.
            int x, y;

            if (y1 == y2)
            {
                for (x = x1; x <= x2; x += 2)
                    SetPixel(gr, x, y1, Color.Black);
            }
            else
            {
                for (y = y1; y <= y2; y += 2)
                    SetPixel(gr, x1, y, Color.Black);
            }

            return true;
        }

        internal bool DrawShadowBox(Graphics gr, int x1, int y1, int x2, int y2, Pen hSolidPen, Pen hShadowPen)
        {
            // The top and left edges use the solid pen and the bottom and right edges use the
            // shadow pen. Each edge is a single line because null is passed as its shadow.
            DrawShadowLine(gr, x1, y1, x2, y1, hSolidPen, null);
            DrawShadowLine(gr, x1, y2, x2, y2, hShadowPen, null);
            DrawShadowLine(gr, x1, y1, x1, y2, hSolidPen, null);
            DrawShadowLine(gr, x2, y1, x2, y2, hShadowPen, null);

            return true;
        }



        internal bool DrawShadowLine(Graphics gr, int x1, int y1, int x2, int y2, Pen SolidPen, Pen ShadowPen)
        {
            // When a native DC is open, drawing goes through GDI so it mixes correctly with other
            // output on that DC.
            if (OpDCIsOpen(gr))
                return DrawShadowLine32(gr, x1, y1, x2, y2, SolidPen, ShadowPen);

            OurDrawLine(gr, SolidPen, x1, y1, x2, y2);
            if (True(ShadowPen))
            {
                // With the same pen, the copy moves one pixel only across the line: a vertical
                // line moves right and a horizontal line moves down. With different pens, both
                // ends shift by one on each axis, so (0,5)-(10,5) becomes (1,6)-(11,6).
                if (SolidPen == ShadowPen)
                {
                    if (x1 == x2)
                        x1 = x2 = x1 + 1;
                    if (y1 == y2)
                        y1 = y2 = y1 + 1;
                }
                else
                {
                    x1++;
                    x2++;
                    y1++;
                    y2++;
                }
                OurDrawLine(gr, ShadowPen, x1, y1, x2, y2);
            }
            return true;
        }

        internal void OurDrawLine(Graphics gr, Pen pen, int x1, int y1, int x2, int y2)
        {
            // Coordinates pass through untouched when the Graphics already handles rotation (or
            // there is none) and layout is not right-to-left.
            if ((tc.OSCanRotate || e.ScrFrameAngle == 0) && !e.ScrRtl)
            {
                //
                //  In .Net we just draw the line normally...it automatically
                //  handles rotation since we use a world transform
                //
                gr.DrawLine(pen, x1, y1, x2, y2);
            }
            else
            {
                int x1a, x2a, y1a, y2a;

                if (e.ScrRtl)
                {
                    x1 = RtlX(x1, 0, e.CurFrame, !True(e.pScrSeg) ? new tc.StrLineSeg() : e.pScrSeg[e.CurScrSeg]);
                    x2 = RtlX(x2, 0, e.CurFrame, !True(e.pScrSeg) ? new tc.StrLineSeg() : e.pScrSeg[e.CurScrSeg]);
                }

                // Right-to-left mirroring is always applied in this branch. Points are rotated by
                // hand only when the OS cannot rotate.
                if (tc.OSCanRotate)
                {
                    x1a = x1;
                    y1a = y1;
                    x2a = x2;
                    y2a = y2;
                }
                else
                {
                    x1a = FrameRotateX(x1, y1, e.CurFrame);
                    y1a = FrameRotateY(x1, y1, e.CurFrame);
                    x2a = FrameRotateX(x2, y2, e.CurFrame);
                    y2a = FrameRotateY(x2, y2, e.CurFrame);
                }

                gr.DrawLine(pen, x1a, y1a, x2a, y2a);
            }
        }

        /// <summary>
        /// Draws through the native DC. It creates GDI pens from the managed pens and always
        /// offsets the shadow copy diagonally by one pixel.
        /// </summary>
        internal bool DrawShadowLine32(Graphics gr, int x1, int y1, int x2, int y2, Pen SolidPen, Pen ShadowPen)
        {
            IntPtr hPen;
            IntPtr hPen2 = new IntPtr(0);
            IntPtr OldPen;
            IntPtr hDC;

            hDC = GetOpDC(gr);

            hPen = CreatePen(SolidPen);
            OldPen = SelectObject(hDC, hPen);
            // OurMoveToEx and OurLineTo apply the same mirroring and rotation rules as
            // OurDrawLine.
            OurMoveToEx(hDC, x1, y1, new IntPtr(0));
            OurLineTo(hDC, x2, y2);

            if (True(ShadowPen))
            {
                hPen2 = CreatePen(ShadowPen);
                SelectObject(hDC, hPen2);

                x1++;
                x2++;
                y1++;
                y2++;
                OurMoveToEx(hDC, x1, y1, new IntPtr(0));
                OurLineTo(hDC, x2, y2);
            }

            // The original pen is selected back before the created pens are deleted, because a GDI
            // object should not be deleted while it is selected into a DC.
            SelectObject(hDC, OldPen);
            DeleteObject(hPen);
            if (True(hPen2))
                DeleteObject(hPen2);

            // The DC is released here only when TerOpFlags2 has the 16384 bit; otherwise it stays
            // open for later calls.
            if (True(e.TerOpFlags2 & 16384))
                ReleaseOpDC(gr);

            return true;
        }

        internal void OurFillPolygon(Graphics gr, Brush brush, Color BrushColor, Point[] pt)
        {
            // Both a brush and its color are passed because either path may run: GDI takes the
            // color and GDI+ takes the brush.
            if (OpDCIsOpen(gr))
                Polygon(gr, BrushColor, pt);
            else
                gr.FillPolygon(brush, pt);
        }

        internal void OurSaveDC(Graphics gr, out int id)
        {
            // While printing, no DC state is saved and id stays 0. OurRestoreDC also skips the
            // restore then, so each pair must run under the same InPrinting state.
            id = 0;
            if (!e.InPrinting)
                id = SaveDC(gr);
        }

        internal void OurRestoreDC(Graphics gr, int RestoreId)
        {
            if (!e.InPrinting)
                RestoreDC(gr, RestoreId);
        }

        internal void OurDrawRectangle(Graphics gr, Pen pen, int x, int y, int width, int height)
        {
            if (OpDCIsOpen(gr))
            {
                Rectangle(gr, pen, x, y, width, height);
            }
            else
            {
                gr.DrawRectangle(pen, x, y, width, height);
            }
        }

        internal void OurFillRectangle(Graphics gr, Color BrushColor, RECT rect)
        {
            if (OpDCIsOpen(gr))
                FillRect(gr, BrushColor, ref rect);
            else
            {
                // The brush is temporary and is disposed right after filling.
                Brush brush = new SolidBrush(BrushColor);
                gr.FillRectangle(brush, FromRect(rect));
                brush.Dispose();
            }
        }

        internal void OurEllipse(Graphics gr, bool fill, Color BrushColor, Pen pen, RECT rect)
        {
            if (OpDCIsOpen(gr))
                Ellipse(gr, fill, BrushColor, pen, rect);
            else
            {
                // The ellipse is filled first and then outlined, so the outline stays on top. A
                // null pen gives fill only.
                if (fill)
                {
                    Brush brush = new SolidBrush(BrushColor);
                    gr.FillEllipse(brush, ToRectangle(rect));
                    brush.Dispose();
                }
                if (pen != null)
                    gr.DrawEllipse(pen, ToRectangle(rect));
            }
        }

        internal void OurPolygon(Graphics gr, bool fill, Color BrushColor, Pen pen, Point[] pt)
        {
            if (OpDCIsOpen(gr))
                Polygon(gr, fill, BrushColor, pen, pt);
            else
            {
                // Same order as OurEllipse: fill, then outline when a pen is given.
                if (fill)
                {
                    Brush brush = new SolidBrush(BrushColor);
                    gr.FillPolygon(brush, pt);
                    brush.Dispose();
                }
                if (pen != null)
                    gr.DrawPolygon(pen, pt);
            }
        }

        internal bool OurMoveToEx(IntPtr hDC, int x, int y, IntPtr pPt)
        {
            int x2, y2;

            // Follows the same transform rule as OurDrawLine, but moves the current position of a
            // native DC.
            if ((tc.OSCanRotate || e.ScrFrameAngle == 0) && !e.ScrRtl)
            {
                //
                //  In .Net we just draw the line normally...it automatically
                //  handles rotation since we use a world transform
                //
                return MoveToEx(hDC, x, y, pPt);
            }

            if (e.ScrRtl)
                x = RtlX(x, 0, e.CurFrame, !True(e.pScrSeg) ? new tc.StrLineSeg() : e.pScrSeg[e.CurScrSeg]);

            if (tc.OSCanRotate)
            {
                x2 = x;
                y2 = y;
            }
            else
            {
                x2 = FrameRotateX(x, y, e.CurFrame);
                y2 = FrameRotateY(x, y, e.CurFrame);
            }

            return MoveToEx(hDC, x2, y2, pPt);
        }

        internal bool OurLineTo(IntPtr hDC, int x, int y)
        {
            int x2, y2;
            // Pairs with OurMoveToEx. Both must be under the same RTL and rotation state so that
            // the start and end points are transformed alike.
            if ((tc.OSCanRotate || e.ScrFrameAngle == 0) && !e.ScrRtl)
            {
                //
                //  In .Net we just draw the line normally...it automatically
                //  handles rotation since we use a world transform
                //
                return LineTo(hDC, x, y);
            }

            if (e.ScrRtl)
                x = RtlX(x, 0, e.CurFrame, !True(e.pScrSeg) ? new tc.StrLineSeg() : e.pScrSeg[e.CurScrSeg]);

            if (tc.OSCanRotate)
            {
                x2 = x;
                y2 = y;
            }
            else
            {
                x2 = FrameRotateX(x, y, e.CurFrame);
                y2 = FrameRotateY(x, y, e.CurFrame);
            }

            return LineTo(hDC, x2, y2);
        }

        internal void OurDrawImage(Graphics gr, Image image, int DestX, int DestY, int DestWidth, int DestHeight)
        {
            RECT rect;
            int x, y;

            // Mirroring is applied only when segment data exists and CurScrSeg is in range. The
            // mirrored edges may come out reversed, so they are reordered and the width
            // recomputed. For example, if 10 maps to 290 and 60 maps to 240, the image starts at
            // 240 with width 50.
            if (True(e.ScrRtl) && (e.pScrSeg != null) && e.CurScrSeg < e.TotalScrSeg)
            {
                int x1 = RtlX(DestX, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
                int x2 = RtlX(DestX + DestWidth, 0, e.CurFrame, e.pScrSeg[e.CurScrSeg]);
                if (x2 < x1)
                    SwapInts(ref x1, ref x2);
                DestX = x1;
                DestWidth = x2 - x1;
            }


            if (e.ScrFrameAngle == 0)
            {
                gr.DrawImage(image, new Rectangle(DestX, DestY, DestWidth, DestHeight));
            }
            else
            {
                rect.left = DestX;
                rect.right = DestX + DestWidth;
                rect.top = DestY;
                rect.bottom = DestY + DestHeight;

                // With rotation, the rectangle's corners are rotated and the image is drawn at the
                // smaller x and y, keeping its original width and height.
                FrameRotateRect(ref rect, e.CurFrame);

                x = (rect.left < rect.right ? rect.left : rect.right);
                y = (rect.top < rect.bottom ? rect.top : rect.bottom);

                gr.DrawImage(image, new Rectangle(x, y, DestWidth, DestHeight));
            }
        }

        public bool TerEnableRefresh(bool enable)
        {
            // The control handle is created on demand before state is changed. This method only
            // sets the paint flag.
            if (!e.IsHandleCreated)
                e.TerCreateControl();

            e.PaintEnabled = enable;
            return true;
        }

        public bool TerSetDefBkColor(Color BackColor, bool repaint)
        {
            if (!e.IsHandleCreated)
                e.TerCreateControl();

            // Setting the current color again returns at once, without a repaint even if one was
            // asked for.
            if (BackColor == e.TextDefBkColor)
                return true;

            // The border color is set along with the default text background.
            e.TextDefBkColor = e.TextBorderColor = BackColor;

            if (repaint)
                TerRepaint(true);

            return true;
        }

        public bool TerSetBorderColor(Color BkColor)
        {
            // Unlike the other setters, this does not create the control handle. It sets the text
            // and page border colors and invalidates.
            e.TextBorderColor = e.PageBorderColor = BkColor;
            e.Invalidate();
            return true;
        }

        public bool TerSetStatusColor(Color TextColor, Color BkColor)
        {
            if (!e.IsHandleCreated)
                e.TerCreateControl();

            e.StatusColor = TextColor;
            e.StatusBkColor = BkColor;

            // The old toolbar brush is disposed before a new one is made from the status
            // background color. Both toolbars are then invalidated and the ruler marked for
            // redraw.
            if (e.ToolbarBrush != null)
                e.ToolbarBrush.Dispose();

            e.ToolbarBrush = new SolidBrush(e.StatusBkColor);
            if (e.TerTlb != null)
                e.TerTlb.Invalidate();
            if (e.PvTlb != null)
                e.PvTlb.Invalidate();

            e.RulerPending = true;
            e.Invalidate();

            return true;
        }

        public Graphics TerGetBufferGr()
        {
            if (!e.IsHandleCreated)
                e.TerCreateControl();

            // The handle is created first, so the buffer graphics is returned only after control
            // creation has run.
            return e.BufGr;
        }

        public bool TerSetCtlColor(Color BkColor, bool repaint)
        {
            if (!e.IsHandleCreated)
                e.TerCreateControl();

            // Unlike TerSetDefBkColor, there is no same-color shortcut. Without a repaint request,
            // the control is invalidated instead.
            e.TextDefBkColor = e.TextBorderColor = BkColor;
            if (repaint)
                e.TerRepaint(true);
            else
                e.Invalidate();

            return true;
        }

    }
}
