/*
 * Parses one RTF shape-group destination and stores its position, frame flags, line and fill
 * settings into the group entry that was current on entry, group[n]. The loop pulls words with
 * GetRtfWord until the closing brace drops below the starting level. Shape control words set
 * fields directly, while an sn/sv pair is two steps: sn records a property name in CurCmd and the
 * next sv reads the value and applies it by that name. Child coordinates (relLeft…relBottom) are
 * mapped into the parent's space through shpGRP and its GroupLeft/GroupWidth/GroupTop/GroupHeight
 * extents. Any other control word goes to ProcessRtfControl.
 */
using System;
using System.Drawing;

namespace CalvoTia.TE
{
    internal partial class CRtfr : COp
    {

        /*
        ##########################################################################################
        ##
        ##					CRtfr::ReadRtfShpGrp
        ##
        ##########################################################################################
        */

        internal int ReadRtfShpGrp(tc.ClsRtf rtf)
        {
            // n stays fixed at the entry level, so all writes target the same entry; l is only
            // refreshed per word.
            int l, n, p;
            int grp_lev;
            int wdth, FillPattern;
            tc.StrRtfGroup[] group;
            // Name of the pending shape property, set by sn and consumed by the following sv.
            String CurCmd = "";
            String str;
            bool fLine = true;
            int iLine, GrpCoordSize, curX, curY;
            // Last relLeft/relTop values, kept so the matching relRight/relBottom can compute an
            // extent and position.
            int relLeft = 0, relTop = 0;

            // grp_lev is the brace depth at entry; the loop ends only when a group end falls below
            // it.
            grp_lev = rtf.GroupLevel;
            l = n = rtf.GroupLevel;
            group = rtf.group;
            // Defaults before any property arrives: no line width, black line, white fill, and bit
            // 2097152 added to the frame flags.
            group[l].shape.LineWdth = 0;
            group[l].shape.LineColor = System.Drawing.Color.Black;
            group[l].shape.BackColor = System.Drawing.Color.White;
            group[l].shape.FrmFlags |= 2097152;
            // wdth and FillPattern start at 20 and 1; FillPattern is what a later fillColor stores
            // unless fFilled 0 has set it to 0.
            wdth = 20;
            FillPattern = 1;

            tc.StrShpGrp shpGRP;
            // Parent frame and group coordinate extents used to scale the rel* values of child
            // shapes.
            shpGRP = group[l].ShpGrp;
            while (true)
            {
                // Running out of words before the group closes returns 1.
                if (!GetRtfWord(rtf)) return 1;
                l = rtf.GroupLevel;

                if (rtf.GroupBegin)
                {
                }
                else if (rtf.GroupEnd)
                {
                    // Only the closing brace of the group open at entry ends parsing; inner group
                    // ends just continue.
                    if (rtf.GroupLevel < grp_lev) break;
                }
                else if (rtf.IsControlWord)
                {
                    // shpright and shpbottom are stored as width and height by subtracting left
                    // and top, so shpleft/shptop must come first; e.g. shpleft 100 then shpright
                    // 600 gives width 500.
                    if (strcmpi(rtf.CurWord, "shpleft") == 0) group[n].ShpGrp.left = rtf.IntParam;
                    else if (strcmpi(rtf.CurWord, "shpright") == 0) group[n].ShpGrp.width = rtf.IntParam - group[n].ShpGrp.left;
                    else if (strcmpi(rtf.CurWord, "shptop") == 0) group[n].ShpGrp.top = rtf.IntParam;
                    else if (strcmpi(rtf.CurWord, "shpbottom") == 0) group[n].ShpGrp.height = rtf.IntParam - group[n].ShpGrp.top;
                    else if (strcmpi(rtf.CurWord, "shpbxpage") == 0) group[n].shape.FrmFlags |= 1;
                    else if (strcmpi(rtf.CurWord, "shpbxcolumn") == 0) group[n].shape.FrmFlags |= 1073741824;
                    else if (strcmpi(rtf.CurWord, "shpbypage") == 0) group[n].shape.FrmFlags |= 32;
                    else if (strcmpi(rtf.CurWord, "shpbymargin") == 0) group[n].shape.FrmFlags |= 64;
                    else if (strcmpi(rtf.CurWord, "shpbxignore") == 0)
                    {
                        // shpbxignore clears bit 1 before adding 1074266112.
                        tc.ResetUintFlag(
                            ref group[n].shape.FrmFlags,
                            1);
                        group[n].shape.FrmFlags |=
                            1074266112;
                    }
                    else if (strcmpi(rtf.CurWord, "shpbyignore") == 0)
                    {
                        // shpbyignore clears the bits of 268435552 before adding 1048576.
                        tc.ResetUintFlag(
                            ref group[n].shape.FrmFlags,
                            268435552);
                        group[n].shape.FrmFlags |=
                            1048576;
                    }
                    else if (strcmpi(rtf.CurWord, "shpwr") == 0) group[n].shape.WrapType = rtf.IntParam;
                    else if (strcmpi(rtf.CurWord, "shpwrk") == 0) group[n].shape.WrapSide = rtf.IntParam;
                    else if (strcmpi(rtf.CurWord, "shpz") == 0) group[n].shape.ZOrder = rtf.IntParam;
                    else if (strcmpi(rtf.CurWord, "ssshpalignleft") == 0) group[n].shape.align = 1024;
                    else if (strcmpi(rtf.CurWord, "ssshpalignright") == 0) group[n].shape.align = 2;
                    else if (strcmpi(rtf.CurWord, "sp") == 0) CurCmd = "";
                    else if (strcmpi(rtf.CurWord, "sn") == 0) ReadRtfShapeParam(rtf, out CurCmd);
                    else
                    {
                        System.Drawing.Color color;
                        int vertRel, horzRel;

                        // sv carries the value for the property named by the last sn; values for
                        // names not listed below are not applied and their text is passed over by
                        // the loop.
                        if (strcmpi(rtf.CurWord, "sv") == 0)
                        {
                            if (strcmpi(CurCmd, "groupLeft") == 0)
                            {
                                // Each value is read with ReadRtfShapeParam; a positive result is
                                // returned at once, leaving the shape partly filled.
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                group[n].ShpGrp.GroupLeft = ToInt(str);
                            }
                            else if (strcmpi(CurCmd, "groupRight") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                // GroupWidth and GroupHeight are right minus left and bottom minus
                                // top, so groupLeft and groupTop must arrive first.
                                group[n].ShpGrp.GroupWidth = ToInt(str) - group[n].ShpGrp.GroupLeft;
                            }
                            else if (strcmpi(CurCmd, "groupTop") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                group[n].ShpGrp.GroupTop = ToInt(str);
                            }
                            else if (strcmpi(CurCmd, "groupBottom") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                group[n].ShpGrp.GroupHeight = ToInt(str) - group[n].ShpGrp.GroupTop;
                            }
                            else if (strcmpi(CurCmd, "relLeft") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                // relLeft is kept raw for relRight, while left is set
                                // provisionally to the parent left plus the raw offset.
                                curX = relLeft = ToInt(str);
                                curX = shpGRP.left + curX;
                                group[n].ShpGrp.left = curX;
                            }
                            else if (strcmpi(CurCmd, "relRight") == 0)
                            {
                                // Maps the child's horizontal span from group units into the
                                // parent frame: left = parent.left + (relLeft - GroupLeft) * width
                                // / GroupWidth and width = (relRight - relLeft) * width /
                                // GroupWidth. If MulDiv yields a*b/c, with parent left 1000, width
                                // 2000, GroupLeft 0, GroupWidth 4000, relLeft 1000 and relRight
                                // 3000, the child gets left 1500 and width 1000.
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                curX = ToInt(str);
                                iLine = curX - relLeft;
                                // A GroupWidth of 0 reaches MulDiv as the divisor, so
                                // groupLeft/groupRight should precede the children.
                                GrpCoordSize = shpGRP.GroupWidth;
                                wdth = shpGRP.width;
                                group[n].ShpGrp.left = shpGRP.left +
                                    MulDiv(relLeft - shpGRP.GroupLeft, wdth, GrpCoordSize);
                                group[n].ShpGrp.width = MulDiv(iLine, wdth, GrpCoordSize);
                            }
                            else if (strcmpi(CurCmd, "relTop") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                curY = relTop = ToInt(str);
                                curY = shpGRP.top + curY;
                                group[n].ShpGrp.top = curY;
                            }
                            else if (strcmpi(CurCmd, "relBottom") == 0)
                            {
                                // Same mapping as relRight on the vertical axis, using GroupTop,
                                // GroupHeight and the parent's top and height.
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                curY = ToInt(str);
                                iLine = curY - relTop;
                                GrpCoordSize = shpGRP.GroupHeight;
                                wdth = shpGRP.height;
                                group[n].ShpGrp.top = shpGRP.top +
                                    MulDiv(relTop - shpGRP.GroupTop, wdth, GrpCoordSize);
                                group[n].ShpGrp.height = MulDiv(iLine, wdth, GrpCoordSize);
                            }
                            else if (strcmpi(CurCmd, "lineWidth") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                wdth = ToInt(str);
                                // The value is converted by EmuToTwips before storing, and bit
                                // 1024 is added so the line is marked as present.
                                wdth = EmuToTwips(wdth);
                                group[n].shape.LineWdth = wdth;
                                group[n].shape.FrmFlags |= 1024;
                            }
                            else if (strcmpi(CurCmd, "fLine") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                // A true fLine also sets bit 1024; a false one leaves any bit
                                // already set by lineWidth in place.
                                fLine = True(ToInt(str));
                                if (fLine) group[n].shape.FrmFlags |= 1024;
                            }
                            else if (strcmpi(CurCmd, "lineDashing") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                iLine = ToInt(str);
                                // Only dashing style 6 is recognised, adding bit 2048; other
                                // styles leave the flags unchanged.
                                if (iLine == 6) group[n].shape.FrmFlags |= 2048;
                            }
                            else if (strcmpi(CurCmd, "fillColor") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                color = ToColor(ToInt(str));
                                group[n].shape.BackColor = color;
                                // The fill pattern comes from the local FillPattern, so an fFilled
                                // 0 read earlier makes the colour carry pattern 0.
                                group[n].shape.FillPattern = FillPattern;
                            }
                            else if (strcmpi(CurCmd, "fFilled") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                iLine = ToInt(str);
                                // fFilled 0 clears both the stored pattern and the local one so
                                // later fillColor values keep it at 0; nonzero values change
                                // nothing.
                                if (iLine == 0) FillPattern = group[n].shape.FillPattern = 0;
                            }
                            else if (strcmpi(CurCmd, "lineColor") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                color = ToColor(ToInt(str));
                                group[n].shape.LineColor = color;
                            }
                            else if (strcmpi(CurCmd, "fBehindDocument") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                int behind;
                                behind = ToInt(str);
                                // Bit 134217728 is cleared first and set again only for a true
                                // value, so the last fBehindDocument wins.
                                tc.ResetUintFlag(
                                    ref group[n].shape.FrmFlags,
                                    134217728);
                                if (True(behind))
                                    group[n].shape.FrmFlags |= 134217728;
                            }
                            else if (strcmpi(CurCmd, "posrelv") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                vertRel = ToInt(str);
                                // Clears the vertical-relation bits (the same mask shpbyignore
                                // clears), then sets 64, 32 or 268435456 for values 0, 1 and 3;
                                // any other value leaves them all cleared.
                                tc.ResetUintFlag(
                                    ref group[n].shape.FrmFlags,
                                    268435552);
                                if (vertRel == 0) group[n].shape.FrmFlags |= 64;
                                else if (vertRel == 1) group[n].shape.FrmFlags |= 32;
                                else if (vertRel == 3) group[n].shape.FrmFlags |= 268435456;
                            }
                            else if (strcmpi(CurCmd, "posrelh") == 0)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out str)) > 0) return p;
                                horzRel = ToInt(str);
                                // Clears the horizontal-relation bits, then sets 1, 1073741824 or
                                // 536870912 for values 1, 2 and 3; value 0 leaves them all
                                // cleared.
                                tc.ResetUintFlag(
                                    ref group[n].shape.FrmFlags,
                                    1610612737);
                                if (horzRel == 1) group[n].shape.FrmFlags |= 1;
                                if (horzRel == 2) group[n].shape.FrmFlags |= 1073741824;
                                else if (horzRel == 3) group[n].shape.FrmFlags |= 536870912;
                            }
                        }
                        else
                        {
                            // Control words with no shape meaning go to the general handler; a
                            // nonzero result stops parsing and is returned.
                            if ((p = ProcessRtfControl(rtf)) != 0) return p;
                        }
                    }
                }
                else
                {
                }
            }

            // Reached only after the group open at entry has closed.
            return 0;
        }
    }
}
