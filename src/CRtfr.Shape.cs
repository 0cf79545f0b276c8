/*
 * Reads one RTF shape group word by word until its closing brace, and records position, wrap,
 * z-order, colours, line and fill settings on the group-state entry where the shape began. Many of
 * these settings are also copied into the current paragraph frame. Shape properties arrive as
 * sn/sv pairs: sn stores the property name in Word, and the following sv is dispatched on that
 * name. Depending on the shape type, the shape becomes a picture object, a paragraph frame or a
 * text box whose text is read by ReadRtfShapeText. Nested pict groups are read as pictures or
 * skipped. After the loop the method restores bit 32768 of rtf.flags, may build an embedded object
 * from objdata bytes, attaches alt text and can restore e.RtfParaFID.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static CalvoTia.TE.tc;

namespace CalvoTia.TE
{
    internal partial class CRtfr : COp
    {
        /// <summary>
        /// group is fixed at the entry level, and every property lands on ar[group], even when it
        /// is read inside a deeper nested group. Wrap type, wrap side, z-order and alignment are
        /// also written to ar[shp_group] (rtf.ShpGroup). Returns 0 on success; otherwise returns 1
        /// when a word cannot be read, 3 when SendRtfText fails, or the nonzero code from
        /// ReadRtfShapeParam, ReadRtfPicture or ReadRtfShapeText.
        /// </summary>
        internal int ReadRtfShape(ClsRtf rtf)
        {
            int lev, group, p;
            int start_lev = 0, ShapeType = 0;
            // Border width in twips. It stays 20 unless a lineWidth value is read, and it is
            // copied into the paragraph frame when a line or box shape is built.
            int border_w = 20;
            StrRtfGroup[] ar;
            int shp_group;
            byte[] bytes = null;
            int NumBytes = 0;
            int ObjType = 0;
            int StandState = 0;
            bool bUpdate = false;
            string Word = "", val, PictName;
            bool ShapeFilled, ShapeLine = false, bInCell, bFilled = false, bLinkedPict = false;
            bool bShapeFlipH = false, bShapeFlipV = false;
            int LinkPict;
            int pid;
            // Building a frame or a picture object changes e.RtfParaFID. This saved value lets the
            // exit code put the enclosing paragraph's frame back.
            int ShapeParentFID = e.RtfParaFID;
            int FillPattern = 1;
            bool bLineVisible = true;
            bool ShapePictSent = false;
            // Brightness 0 and contrast 65536 count as neutral: the watermark branch adjusts the
            // picture only when either one differs from these.
            int ShapeBrightness = 0, ShapeContrast = 65536;
            int xLocal = 0, yLocal = 0;
            int ShapeHPosRel, ShapeVPosRel;
            int BehindDoc = -1;
            bool color_set = false;
            // Bit 32768 of rtf.flags is set and cleared by several branches below; its value on
            // entry is captured here so that it can be restored after the loop.
            bool SaveBackToNormal = True(rtf.flags & 32768);
            bool ForceInline = false;
            bool margin_set = false;
            // Filled from wzDescription and attached to e.CurObject at exit, but only when it is
            // non-empty.
            string PictAltInfo = "";
            StrRtfObject sro = new StrRtfObject();

            // A GroupEnd that drops the level below start_lev is the only normal way out of the
            // loop.
            start_lev = rtf.GroupLevel;
            group = lev = rtf.GroupLevel;

            ar = rtf.group;
            // When gflags bit 65536 of the entry level is clear, RTFLAG_PICT is raised so that a
            // later pict group is read instead of skipped. When the bit is set, fillColor changes
            // the page or text background instead.
            ShapeFilled = True(ar[lev].gflags & 65536);
            bInCell = ar[lev].InTable;

            if(!ShapeFilled) rtf.flags |= RTFLAG_PICT;

            // Clearing flags1 bit 4 and flags2 bit 8 here means the later tests of these bits
            // (posv, lineWidth and the other frame-target choices, and the shape copy at exit) see
            // only what happens while this shape is read.
            ResetUintFlag(ref rtf.flags1, 4);
            ResetUintFlag(ref rtf.flags2, 8);
            shp_group = rtf.ShpGroup;
            // Gives every level from the enclosing shape group up to the current one a zero line
            // width, black line, white back and DistFromText of 180 before any property is read.
            for(int i=shp_group; i <=rtf.GroupLevel; i++)
            {
                // A level that carries bit 536870912 keeps its values.
                if(True(ar[i].gflags & 536870912)) continue;
                ar[i].shape.LineWdth = 0;
                ar[i].shape.LineColor = Color.Black;
                ar[i].shape.BackColor = Color.White;
                ar[i].shape.DistFromText = 180;
            }
            // LinkPict = -1 means no linked picture has been loaded yet. The loop has no condition
            // and ends only at the closing brace of the shape or on an error return.
            for(LinkPict = -1;;)
            {
                if (!GetRtfWord(rtf)) return 1; // error reading
                
                // Opening braces need no handling: nested groups are read by this same loop, and
                // their depth shows only in rtf.GroupLevel.
                if (rtf.GroupBegin)
                    continue;
                if (rtf.GroupEnd)
                {
                    // When the closing brace leaves the shape, the shape's frame flags are merged
                    // into the enclosing level, if that level has gflags bit 33554432, before the
                    // loop stops.
                    if (rtf.GroupLevel < start_lev)
                    {
                        if (True(ar[rtf.GroupLevel].gflags & 33554432))
                            ar[rtf.GroupLevel].FrmFlags |= ar[group].shape.FrmFlags;
                        break;
                    }
                    continue;
                }
                lev = rtf.GroupLevel;
                if (rtf.IsControlWord)
                {
                    // shpright and shpbottom are turned into a width and height by subtracting the
                    // stored left or top, so they depend on shpleft and shptop coming first. For
                    // example, shpleft 1440 and shpright 4320 give a width of 2880.
                    if (strcmpi(rtf.CurWord, "shpleft") == 0)
                    {
                        ar[group].shape.x = rtf.IntParam;
                        // ForceInline becomes true once a frame or picture object has been created
                        // for this shape, so later coordinates also move that frame.
                        if (ForceInline && e.RtfParaFID > 0)
                        {
                            e.ParaFrame[e.RtfParaFID].x = e.ParaFrame[e.RtfParaFID].OrgX = ar[group].shape.x;
                        }
                    }
                    else if (strcmpi(rtf.CurWord, "shpright") == 0)
                    {
                        ar[group].shape.width = rtf.IntParam - ar[group].shape.x;
                        if (ForceInline && e.RtfParaFID > 0) e.ParaFrame[e.RtfParaFID].width = ar[group].shape.width;
                    }
                    else if (strcmpi(rtf.CurWord, "shptop") == 0)
                    {
                        ar[group].shape.y = rtf.IntParam;
                        if (ForceInline && e.RtfParaFID > 0) e.ParaFrame[e.RtfParaFID].ParaY = ar[group].shape.y;
                    }
                    else if (strcmpi(rtf.CurWord, "shpbottom") == 0)
                    {
                        ar[group].shape.height = rtf.IntParam - ar[group].shape.y;
                        if (ForceInline && e.RtfParaFID > 0) e.ParaFrame[e.RtfParaFID].height = ar[group].shape.height;
                    }
                    else if (strcmpi(rtf.CurWord, "shpbxpage") == 0)
                        ar[group].shape.FrmFlags |= 1;

                    else if (strcmpi(rtf.CurWord, "shpbxcolumn") == 0)
                        ar[group].shape.FrmFlags |= 1073741824;

                    else if (strcmpi(rtf.CurWord, "shpbypage") == 0)
                        ar[group].shape.FrmFlags |= 32;

                    else if (strcmpi(rtf.CurWord, "shpbymargin") == 0)
                        ar[group].shape.FrmFlags |= 64;

                    else if (strcmpi(rtf.CurWord, "shpbxignore") == 0)
                    {
                        // 1074266112 is 1073741824 + 524288, so this also sets the bit that
                        // shpbxcolumn sets, after clearing bit 1 from shpbxpage.
                        ResetUintFlag(ref ar[group].shape.FrmFlags, 1);
                        ar[group].shape.FrmFlags |= 1074266112;
                    }
                    else if (strcmpi(rtf.CurWord, "shpbyignore") == 0)
                    {
                        // 268435552 is 268435456 + 64 + 32, the bits set by shpbymargin, shpbypage
                        // and posrelv value 3. They are cleared before 1048576 is set.
                        ResetUintFlag(ref ar[group].shape.FrmFlags, 268435552);
                        ar[group].shape.FrmFlags |= 1048576;
                    }
                    else if (strcmpi(rtf.CurWord, "shpwr") == 0)
                        ar[group].shape.WrapType = ar[shp_group].shape.WrapType = rtf.IntParam;

                    else if (strcmpi(rtf.CurWord, "shpwrk") == 0)
                        ar[group].shape.WrapSide = ar[shp_group].shape.WrapSide = rtf.IntParam;

                    else if (strcmpi(rtf.CurWord, "shpz") == 0)
                        ar[group].shape.ZOrder = ar[shp_group].shape.ZOrder = rtf.IntParam;

                    else if (strcmpi(rtf.CurWord, "ssshpalignleft") == 0)
                        ar[group].shape.align = ar[shp_group].shape.align = 1024;

                    else if (strcmpi(rtf.CurWord, "ssshpalignright") == 0)
                        ar[group].shape.align = ar[shp_group].shape.align = 2;

                    else if (strcmpi(rtf.CurWord, "shpfblwtxt") == 0)
                    {
                        // Uses the same bit 134217728 as fBehindDocument: it is cleared, then set
                        // again only for a nonzero parameter. Whichever of the two words comes
                        // last decides the bit.
                        BehindDoc = rtf.IntParam;
                        ResetUintFlag(ref ar[group].shape.FrmFlags, 134217728);
                        if (True(BehindDoc)) ar[group].shape.FrmFlags |= 134217728;
                    }
                    else if (strcmpi(rtf.CurWord, "sp") == 0)
                    {
                        // Clearing Word means an sv with no sn before it matches none of the
                        // property names below.
                        Word = ""; continue;
                    }
                    else if (strcmpi(rtf.CurWord, "sn") == 0)
                    {
                        // The name goes into Word, and the loop continues so that the following sv
                        // is dispatched on it.
                        ReadRtfShapeParam(rtf, out Word); continue;
                    }
                    else if (strcmpi(rtf.CurWord, "sv") == 0)
                    {
                        // shapeType and pVerticies are acted on only when gflags bit 65536 of the
                        // entry level is clear. For a filled shape they fall through the chain and
                        // no value is read.
                        if ((strcmpi(Word, "shapeType") == 0 || strcmpi(Word, "pVerticies") == 0) && !ShapeFilled)
                        {
                            // Throughout this chain, a positive result from ReadRtfShapeParam
                            // aborts the whole method with that code.
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            ShapeType = 0;
                            if (strcmpi(Word, "pVerticies") == 0)
                            {
                                // A vertex list looks like "count;type;(x,y);(x,y)...". Splitting
                                // on every separator, empty items dropped, leaves the count and
                                // type as the first two items, then the point coordinates.
                                string[] Verticies = val.Split(new char[] { ';', '(', ')', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                if (Verticies.Length >= 2)
                                {
                                    int num_v = ToInt(Verticies[0]);
                                    int VertexType = ToInt(Verticies[1]);
                                    // Vertex type 2 makes the shape a line (type 20), and vertex
                                    // type 4 makes it type 1. Any other vertex type leaves
                                    // ShapeType at 0.
                                    if (VertexType == 2) ShapeType = 20;
                                    else if (VertexType == 4) ShapeType = 1;
                                    // With the example values, a shape whose x was 1000 moves to
                                    // 1100 and y grows by 200, and its size becomes 1440 by 720.
                                    // Only the first two points are used.
                                    if (ShapeType == 20 && num_v == 8 && Verticies.Length >= 6)
                                    {
                                        int x1 = ToInt(Verticies[2]), y1 = ToInt(Verticies[3]);
                                        int x2 = ToInt(Verticies[4]), y2 = ToInt(Verticies[5]);
                                        ar[group].shape.x += x1;
                                        ar[group].shape.y += y1;
                                        ar[group].shape.width = x2 - x1;
                                        ar[group].shape.height = y2 - y1;
                                    }
                                }
                            }
                            else
                            {
                                ShapeType = ToInt(val);
                                // Type 32 is treated as a line and type 120 as type 3. Every other
                                // value is kept as given.
                                if (ShapeType == 32) ShapeType = 20;
                                else if (ShapeType == 120) ShapeType = 3;
                            }
                            ar[group].shape.type = ShapeType;
                            // The bit cleared here for types 75 and 201 is restored at exit from
                            // SaveBackToNormal.
                            if (ShapeType == 75 || ShapeType == 201) ResetUintFlag(ref rtf.flags, 32768);
                     
                            // For these four types, frame bit 256 marks a line and 512 marks the
                            // other three. The bits are merged into the group's FrmFlags, together
                            // with gflags 8388608, HPageGroup and a default line width of 15.
                            if (ShapeType == 20 || ShapeType == 1 || ShapeType == 3 || ShapeType == 13)
                            {
                                // rtf.GroupLevel is temporarily set to the shape's level below,
                                // and slev lets the word loop carry on with its true depth
                                // afterwards.
                                int slev = rtf.GroupLevel; // save group level of the shape
                                ShapeLine = (ShapeType == 20);
                                if (ShapeLine) ar[group].shape.FrmFlags |= 256;
                                else ar[group].shape.FrmFlags |= 512;

                                ar[group].FrmFlags |= ar[group].shape.FrmFlags;
                                ar[group].gflags |= 8388608;
                                ar[group].HPageGroup = group;
                                ar[group].shape.LineWdth = 15;
                                ar[group].shape.FrmFlags |= 1024;
                                // Inside a table cell, for groups with these gflags bits, and for
                                // all four types accepted above, the shape is sent as a picture
                                // object of type 11. The paragraph-frame branch below is reached
                                // only when ShapeType is none of these four.
                                if (True(ar[group].gflags & 536871040) || bInCell || ShapeType == 3 || ShapeType == 13 || ShapeType == 20 || ShapeType == 1)
                                {
                                    StrRtfPict pict = new StrRtfPict();
                                    pict.PictType = pict.type = 11;
                                    ShapePictSent = true;
                                    // gflags2 bit 1 records that a picture object was sent. It is
                                    // cleared again if shptxt later turns the shape into a text
                                    // box.
                                    ar[group].gflags2 |= 1;
                                    // The import works on the shape's own group entry and
                                    // paragraph frame, which is why both e.RtfParaFID and
                                    // rtf.GroupLevel are pointed at it first.
                                    e.RtfParaFID = ar[group].ParaFID;
                                    rtf.GroupLevel = group;
                                    ImportRtfData(6, ref rtf.group[rtf.GroupLevel], null, pict, sro);
                                    rtf.GroupLevel = slev;
                                    // From here on, shpleft, shpright, shptop and shpbottom also
                                    // update e.ParaFrame[e.RtfParaFID].
                                    ForceInline = true;
                                }
                                else
                                {
                                    ar[group].FrmFlags |= 2;
                                    rtf.flags |= 32768;
                                    rtf.flags |= 64;

                                    rtf.OutBuf += new String(e.ParaChar, 1);
                                    ++rtf.OutBufLen;
                                    rtf.GroupLevel = group;
                                    if (!SendRtfText(rtf))
                                        return 3;
                                    rtf.GroupLevel = slev;
                                    ForceInline = true;
                                }
                                // e.RtfParaFID now names the frame that was just made, so colours
                                // and the border width read so far are copied into it.
                                e.ParaFrame[e.RtfParaFID].LineColor = ar[group].shape.LineColor;
                                e.ParaFrame[e.RtfParaFID].BackColor = ar[group].shape.BackColor;
                                e.ParaFrame[e.RtfParaFID].LineWdth = border_w;
                                e.ParaFrame[e.RtfParaFID].flags |= 1024;
                                // Flip settings read before shapeType are applied here; flips read
                                // afterwards are applied in the fFlipH and fFlipV branches.
                                if (ShapeLine) SetRtfLineOrient(rtf, bShapeFlipH, bShapeFlipV);
                                // 49152 is 32768 + 16384, and both bits are cleared once the shape
                                // has been built.
                                ResetUintFlag(ref rtf.flags, 49152);
                            }
                            else if (ShapeType == 202 && False(ar[group].gflags & 128))
                            {
                                bool OkToPatchTextBox = true;
                                // Inside a cell, a text box is refused when e.RtfInput is 2 or
                                // more. Otherwise the code scans back from the current line to the
                                // nearest line with flags bit 1 or 2. It refuses when that line
                                // carries a cid or fid, and allows the box when no such line
                                // exists (ll reaches 0).
                                if (bInCell)
                                {
                                    if (!(e.RtfInput < 2)) OkToPatchTextBox = false;
                                    else
                                    {
                                        long ll;
                                        for (ll = e.CurLine; ll > 0; --ll)
                                            if (True(e.text[ll-1].flags & 3)) break;
                                        if (ll > 0 && (e.text[ll-1].cid != 0 || e.text[ll-1].fid != 0))
                                            OkToPatchTextBox = false;
                                    }
                                }
                                if (OkToPatchTextBox)
                                {
                                    // The shape's FrmFlags are merged first and then replaced by
                                    // 1024 alone. The box gets width 15, a margin of 80, a white
                                    // back and fill pattern 1.
                                    ar[group].FrmFlags |= 130;
                                    ar[group].FrmFlags |= ar[group].shape.FrmFlags;
                                    ar[group].gflags |= 8388608;
                                    ar[group].HPageGroup = group;
                                    ar[group].shape.FrmFlags = 1024;
                                    ar[group].shape.LineWdth = 15;
                                    ar[group].TextBoxMargin = 80;
                                    ar[group].shape.BackColor = CLR_WHITE;
                                    ar[group].shape.FillPattern = 1;
                                    rtf.flags |= 32768;
                                    rtf.flags |= 64;
                                }
                                else
                                    ShapeType = 0;
                            }
                            else if (ShapeType != 75 && ShapeType != 201)
                                ShapeType = 0; // don't display shape objects we don't understand
                            // Resetting visibility here lets a lineWidth that follows the shape
                            // type be read even after an earlier fLine 0.
                            bLineVisible = true;
                        }
                        else if (strcmpi(Word, "relLeft") == 0)
                        {
                            // relLeft and relTop give a child's position inside a shape group.
                            // They are stored in xLocal and yLocal and first offset without
                            // scaling; relRight and relBottom then rescale them.
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            xLocal = ToInt(val);
                            ar[group].shape.x = ar[group].ShpGrp.left + xLocal;
                        }
                        else if (strcmpi(Word, "relRight") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int x2 = ToInt(val);
                            int dx = x2 - xLocal;
                            int GrpCoordWidth = ar[group].ShpGrp.GroupWidth;
                            int GrpWidth = ar[group].ShpGrp.width;
                            // Maps from the group's coordinate space to its real size. Example:
                            // GroupLeft 0, GroupWidth 1000, width 2000, left 500, relLeft 100,
                            // relRight 300 give x = 500 + 100*2000/1000 = 700 and width =
                            // 200*2000/1000 = 400.
                            ar[group].shape.x = ar[group].ShpGrp.left + MulDiv(xLocal - ar[group].ShpGrp.GroupLeft, GrpWidth, GrpCoordWidth);
                            ar[group].shape.width = MulDiv(dx, GrpWidth, GrpCoordWidth);
                        }
                        else if (strcmpi(Word, "relTop") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            yLocal = ToInt(val);
                            ar[group].shape.y = ar[group].ShpGrp.top + yLocal;
                        }
                        else if (strcmpi(Word, "relBottom") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int y2 = ToInt(val);
                            int dy = y2 - yLocal;
                            int GrpCoordHeight = ar[group].ShpGrp.GroupHeight;
                            int GrpHeight = ar[group].ShpGrp.height;
                            // Same scaling as relRight, using GroupTop, GroupHeight, height and
                            // top.
                            ar[group].shape.y = ar[group].ShpGrp.top + MulDiv(yLocal - ar[group].ShpGrp.GroupTop, GrpHeight, GrpCoordHeight);
                            ar[group].shape.height = MulDiv(dy, GrpHeight, GrpCoordHeight);
                        }
                        else if (strcmpi(Word, "posv") == 0)
                        {
                            // The target frame is rtf.PictFID when it is positive and flags2 bit 8
                            // is set, and otherwise the current paragraph frame. A pid of 0 means
                            // only the group entry is changed. The same choice repeats in the
                            // branches below.
                            pid = (rtf.PictFID > 0 && True(rtf.flags2 & 8)) ? rtf.PictFID : e.RtfParaFID;
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int pos = ToInt(val);
                            if (pid > 0)
                            {
                                if (pos == 1)
                                    e.ParaFrame[pid].flags |= 33554432;
                                else if (pos == 3)
                                    e.ParaFrame[pid].flags2 |= 16;
                            }
                            // posv 1 sets bit 33554432, and 3 sets FFLAGS2_BELOW on the group and
                            // flags2 bit 16 on the frame. Other values change nothing.
                            if (pos == 1)
                                ar[group].shape.FrmFlags |= 33554432;
                            else if (pos == 3)
                                ar[group].FrmFlags2 |= FFLAGS2_BELOW;
                        }
                        else if (strcmpi(Word, "posh") == 0)
                        {
                            pid = (rtf.PictFID > 0 && True(rtf.flags2 & 8)) ? rtf.PictFID : e.RtfParaFID;
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int pos = ToInt(val);
                            if (pid > 0)
                            {
                                if (pos == 1)
                                    e.ParaFrame[pid].x = e.ParaFrame[pid].OrgX = 0;
                                else if (pos == 2)
                                    e.ParaFrame[pid].flags |= 8;
                                else if (pos == 3)
                                    e.ParaFrame[pid].flags |= 4;
                            }
                            // posh 1 moves the shape to x 0, 2 sets bit 8 and 3 sets bit 4. Other
                            // values leave the position flags as they were.
                            if (pos == 1)
                                ar[group].shape.x = 0;
                            else if (pos == 2)
                                ar[group].shape.FrmFlags |= 8;
                            else if (pos == 3)
                                ar[group].shape.FrmFlags |= 4;
                        }
                        else if (strcmpi(Word, "posrelv") == 0 && False(ar[group].gflags & 536870912))
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            ShapeVPosRel = ToInt(val);
                            pid = (rtf.PictFID > 0 && True(rtf.flags2 & 8)) ? rtf.PictFID : e.RtfParaFID;
                            if (pid > 0)
                            {
                                // The three vertical-reference bits are cleared first, then one is
                                // set: 0 gives 64, 1 gives 32 and 3 gives 268435456. Value 2
                                // leaves all three clear.
                                ResetUintFlag(ref e.ParaFrame[pid].flags, 268435552);
                                if (ShapeVPosRel == 0) e.ParaFrame[pid].flags |= 64;
                                else if (ShapeVPosRel == 1) e.ParaFrame[pid].flags |= 32;
                                else if (ShapeVPosRel == 3) e.ParaFrame[pid].flags |= 268435456;
                            }
                            ResetUintFlag(ref ar[group].shape.FrmFlags, 268435552);
                            if (ShapeVPosRel == 0) ar[group].shape.FrmFlags |= 64;
                            else if (ShapeVPosRel == 1) ar[group].shape.FrmFlags |= 32;
                            else if (ShapeVPosRel == 3) ar[group].shape.FrmFlags |= 268435456;
                        }
                        else if (strcmpi(Word, "posrelh") == 0 && False(ar[group].gflags & 536870912))
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            ShapeHPosRel = ToInt(val);
                            pid = (rtf.PictFID > 0 && True(rtf.flags2 & 8)) ? rtf.PictFID : e.RtfParaFID;
                            if (pid > 0)
                            {
                                // 1610612737 is 1073741824 + 536870912 + 1, the three bits chosen
                                // below. Value 0 leaves them all clear.
                                ResetUintFlag(ref e.ParaFrame[pid].flags, 1610612737);
                                if (ShapeHPosRel == 1)
                                {
                                    // The frame is shifted left by the section's left margin.
                                    // Example: OrgX 2880 with a one-inch margin gives x 1440.
                                    e.ParaFrame[pid].x = e.ParaFrame[pid].OrgX - (int)InchesToTwips(rtf.sect.LeftMargin);
                                    e.ParaFrame[pid].flags |= 1;
                                }
                                else if (ShapeHPosRel == 2) e.ParaFrame[pid].flags |= 1073741824;
                                else if (ShapeHPosRel == 3) e.ParaFrame[pid].flags |= 536870912;
                            }
                            ResetUintFlag(ref ar[group].shape.FrmFlags, 1610612737);
                            if (ShapeHPosRel == 1) ar[group].shape.FrmFlags |= 1;
                            else if (ShapeHPosRel == 2) ar[group].shape.FrmFlags |= 1073741824;
                            else if (ShapeHPosRel == 3) ar[group].shape.FrmFlags |= 536870912;
                        }
                        else if (strcmpi(Word, "fPseudoInline") == 0 && False(ar[group].gflags & 536870912))
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            // Only value 1 sets bit 128; value 0 does not clear a bit that is
                            // already set.
                            if (ToInt(val) == 1)
                            {
                                pid = (rtf.PictFID > 0 && True(rtf.flags2 & 8)) ? rtf.PictFID : e.RtfParaFID;
                                if (pid > 0)
                                    e.ParaFrame[pid].flags2 |= 128;
                                ar[group].shape.FrmFlags2 |= 128;
                            }
                        }
                        else if (strcmpi(Word, "fLayoutInCell") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int InCell = ToInt(val);
                            pid = (rtf.PictFID > 0 && True(rtf.flags2 & 8)) ? rtf.PictFID : e.RtfParaFID;
                            if (pid > 0)
                            {
                                // Unlike fPseudoInline, the bit is cleared first, so value 0
                                // removes an earlier setting.
                                ResetUintFlag(ref e.ParaFrame[pid].flags, 16777216);
                                if (InCell == 1) e.ParaFrame[pid].flags |= 16777216;
                            }
                            ResetUintFlag(ref ar[group].shape.FrmFlags, 16777216);
                            if (InCell == 1) ar[group].shape.FrmFlags |= 16777216;
                        }
                        else if (strcmpi(Word, "lineWidth") == 0)
                        {
                            pid = (rtf.PictFID > 0 && True(rtf.flags2 & 8)) ? rtf.PictFID : e.RtfParaFID;
                            // After fLine 0, the width value is not read in this branch.
                            if (bLineVisible)
                            {
                                if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                                border_w = ToInt(val);
                                // The width comes in EMU. At 914400 EMU and 1440 twips per inch,
                                // 12700 EMU becomes 20 twips.
                                border_w = EmuToTwips(border_w);
                                // Frame widths are set for line and type 1 shapes, and group
                                // widths for text boxes and type 1, so a type 1 shape gets both.
                                if ((ShapeType == 20 || ShapeType == 1) && pid > 0)
                                {
                                    e.ParaFrame[pid].LineWdth = border_w;
                                    e.ParaFrame[pid].flags |= 1024;
                                }
                                if (ShapeType == 202 || ShapeType == 1)
                                {
                                    ar[group].shape.LineWdth = border_w;
                                    ar[group].shape.FrmFlags |= 1024; // we have a border shape
                                }
                            }
                        }
                        else if (strcmpi(Word, "fLine") == 0)
                        {
                            pid = (rtf.PictFID > 0 && True(rtf.flags2 & 8)) ? rtf.PictFID : e.RtfParaFID;
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            bLineVisible = True(ToInt(val));
                            // For these types, a visible line sets border bit 1024 and a width of
                            // 20 when none was given. A hidden line clears bit 1024 on the group
                            // and the frame.
                            if (ShapeType == 202 || ShapeType == 1 || ShapeType == 75)
                            {
                                if (bLineVisible)
                                {
                                    if (ar[group].shape.LineWdth == 0) ar[group].shape.LineWdth = 20;
                                    ar[group].shape.FrmFlags |= 1024; // we have a border shape
                                    if (pid > 0)
                                    {
                                        e.ParaFrame[pid].flags |= 1024;
                                        if (e.ParaFrame[pid].LineWdth == 0) e.ParaFrame[pid].LineWdth = 20;
                                    }
                                }
                                else
                                {
                                    ResetUintFlag(ref ar[group].shape.FrmFlags, 1024);
                                    if (pid > 0) ResetUintFlag(ref e.ParaFrame[pid].flags, 1024);
                                }
                            }
                            else if (ShapeType == 20)
                            {
                                if (!bLineVisible)
                                {
                                    // Bit 262144 marks the frame's line as hidden.
                                    e.ParaFrame[pid].flags |= 262144;
                                }
                            }
                        }
                        else if (strcmpi(Word, "lineDashing") == 0)
                        {
                            pid = (rtf.PictFID > 0 && True(rtf.flags2 & 8)) ? rtf.PictFID : e.RtfParaFID;
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int dash = ToInt(val);
                            // Only dash style 6 is handled, and it sets bits 3072. Every other
                            // style is ignored.
                            if (dash == 6)
                            {
                                if ((ShapeType == 20 || ShapeType == 1) && pid > 0)
                                    e.ParaFrame[pid].flags |= 3072;
                                if (ShapeType == 202 || ShapeType == 1)
                                    ar[group].shape.FrmFlags |= 3072;
                            }
                        }
                        else if (strcmpi(Word, "fillBlip") == 0)
                        {
                            // Marks every level from the shape down to the current one, so the
                            // next pict is treated as a fill picture. bLinkedPict makes that pict
                            // be read even when a linked picture exists.
                            for (int i = group; i <= rtf.GroupLevel; ++i)
                                ar[i].shape.FrmFlags |= SHAPE_EX_PICT;

                            if (!ShapeFilled) rtf.flags |= RTFLAG_PICT;
                            color_set = false;
                            bLinkedPict = true;
                        }
                        else if (strcmpi(Word, "fillType") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int FillType = ToInt(val);
                            // Fill type 3 also marks the levels, and it sets color_set, which
                            // keeps e.RtfParaFID unrestored at exit.
                            if (FillType == 3)
                            {
                                int i;
                                for (i = group; i <= rtf.GroupLevel; ++i)
                                    ar[i].shape.FrmFlags |= SHAPE_EX_PICT;

                                if (!ShapeFilled) rtf.flags |= RTFLAG_PICT;
                                color_set = true;
                            }
                        }
                        else if (strcmpi(Word, "pibName") == 0)
                        {
                            // Bit 8192 is set only while the picture name is read and is cleared
                            // as soon as the read succeeds.
                            rtf.flags |= 8192;
                            if ((p = ReadRtfShapeParam(rtf, out PictName)) > 0)
                                return p;
                            ResetUintFlag(ref rtf.flags, 8192);
                            StripSlashes(PictName, out val);
                            XlateRtfHex(val);
                            // The first name loads the linked picture, sized to the shape and
                            // recorded on the current level. Later names only change the link name
                            // of that picture. Once a link exists, RTFLAG_PICT is cleared, so an
                            // embedded pict is skipped.
                            if (LinkPict < 0)
                            {
                                ar[rtf.GroupLevel].LinkPictWidth = ar[group].shape.width;
                                ar[rtf.GroupLevel].LinkPictHeight = ar[group].shape.height;
                                LinkPict = ReadRtfLinkedPicture(rtf, val);
                            }
                            else e.TerPictLinkName(LinkPict, false, ref val);
                            if (LinkPict >= 0) ResetUintFlag(ref rtf.flags, RTFLAG_PICT);
                        }
                        else if (strcmpi(Word, "pibFlags") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            // For any flag value other than "10" and "14", the existing linked
                            // picture is passed an empty link name.
                            if (LinkPict >= 0 && val != "10" && val != "14")
                            {
                                string pib_name = "";
                                e.TerPictLinkName(LinkPict, false, ref pib_name);
                            }
                        }
                        else if (strcmpi(Word, "fillColor") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            Color color = ToColor(ToInt(val));
                            // For the filled background shape, and only when e.RtfInput < 2 and
                            // TerFlags3 bit 131072 is clear, the colour becomes the default text
                            // background if TerFlags6 bit 16384 is set, and the page background
                            // otherwise.
                            if (ShapeFilled && e.RtfInput < 2 && False(e.TerFlags3 & 131072))
                            {
                                if (True(e.TerFlags6 & 16384)) 
                                    e.TextDefBkColor = color;
                                else e.PageBkColor = color;
                            }
                            if ((ShapeType == 20 || ShapeType == 1 || ShapeType == 3 || ShapeType == 13) && e.RtfParaFID > 0)
                            {
                                e.ParaFrame[e.RtfParaFID].BackColor = color;
                                // The current FillPattern goes along with the colour, so an
                                // fFilled 0 read earlier gives a colour with pattern 0.
                                e.ParaFrame[e.RtfParaFID].FillPattern = FillPattern;
                            }
                            if (ShapeType == 202 || ShapeType == 1 || ShapeType == 3 || ShapeType == 13)
                            {
                                ar[group].shape.BackColor = color;
                                ar[group].shape.FillPattern = FillPattern;
                            }
                        }
                        else if (strcmpi(Word, "fFilled") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int filled = ToInt(val);
                            // bFilled is set for any value, so the later text box conversion keeps
                            // whatever fill was read instead of forcing white.
                            if (filled == 0)
                            {
                                ar[group].shape.FillPattern = FillPattern = 0;
                            }
                            bFilled = true;
                        }
                        else if (strcmpi(Word, "lineColor") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0)
                                return p;
                            Color color = ToColor(ToInt(val));
                            // As with lineWidth, the frame takes the colour for line and type 1
                            // shapes, and the group takes it for text boxes and type 1.
                            if ((ShapeType == 20 || ShapeType == 1) && e.RtfParaFID > 0)
                            {
                                e.ParaFrame[e.RtfParaFID].LineColor = color;
                            }
                            if (ShapeType == 202 || ShapeType == 1)
                            {
                                ar[group].shape.LineColor = color;
                            }
                        }
                        else if(strcmpi(Word, "adjustValue") == 0)
                        { // store first shape adjustment value in frame
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            if(e.RtfParaFID > 0) e.ParaFrame[e.RtfParaFID].AdjVal1 = ToInt(val);
                        }
                        else if (strcmpi(Word, "adjust2Value") == 0)
                        { // store second shape adjustment value in frame
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            if (e.RtfParaFID > 0) e.ParaFrame[e.RtfParaFID].AdjVal2 = ToInt(val);
                        }
                        else if (strcmpi(Word, "lineEndArrowhead") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            if (ToInt(val) != 0 && ShapeType == 20 && e.RtfParaFID > 0)
                                e.ParaFrame[e.RtfParaFID].flags2 |= 1;  // draw an arrow at the line end
                        }
                        else if (strcmpi(Word, "lineStartArrowhead") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            if (ToInt(val) != 0 && ShapeType == 20 && e.RtfParaFID > 0)
                                e.ParaFrame[e.RtfParaFID].flags2 |= 2;  // draw an arrow at the line start
                        }
                        else if (strcmpi(Word, "txflTextFlow") == 0)
                        {
                            int angle = 0;
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int text_flow = ToInt(val);
                            // Text flow 1 or 3 gives 270 degrees, 2 gives 90, and anything else
                            // gives 0. The angle is set on every level from the shape group down.
                            if(text_flow == 1 || text_flow == 3) angle = 270;
                            else if(text_flow == 2) angle = 90;
                            for (int i=shp_group; i <=rtf.GroupLevel; ++i)
                                ar[i].TextAngle = angle;
                        }
                        else if (strcmpi(Word, "fBehindDocument") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int behind = ToInt(val);
                            ResetUintFlag(ref ar[group].shape.FrmFlags, 134217728);
                            if (True(behind)) ar[group].shape.FrmFlags |= 134217728;
                        }
                        else if(strcmpi(Word, "dxTextLeft") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            int dx = ToInt(val);
                            // The margin is in EMU. Example: 91440 becomes 144 twips. margin_set
                            // stops the text box conversion from replacing it with 80.
                            ar[group].TextBoxMargin = EmuToTwips(dx);
                            margin_set = true;
                        }
                        
                        else if (strcmpi(Word, "fFlipH") == 0 || strcmpi(Word, "fRelFlipH") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            bShapeFlipH = True(ToInt(val));
                            // The orientation is re-set only when the shape is already known to be
                            // a line and the flip is on. A flip of 0 does not re-run it.
                            if (ShapeLine && bShapeFlipH)
                                SetRtfLineOrient(rtf, bShapeFlipH, bShapeFlipV);
                        }
                        else if (strcmpi(Word, "fFlipV") == 0 || strcmpi(Word, "fRelFlipV") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            bShapeFlipV = True(ToInt(val));
                            if (ShapeLine && bShapeFlipV)
                                SetRtfLineOrient(rtf, bShapeFlipH, bShapeFlipV);
                        }
                        else if (strcmpi(Word, "wzName") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            if (strcmpi(val, "WordPictureWatermark3") == 0)
                            {
                                // The watermark is handled only when a picture frame is the target
                                // (flags2 bit 8 with a positive PictFID).
                                if (True(rtf.flags2 & 8) && rtf.PictFID > 0)
                                {
                                    if (e.RtfInput < 2)
                                    {
                                        e.WmParaFID = rtf.PictFID;
                                        e.ParaFrame[rtf.PictFID].flags |= 4194304;
                                        // pid is reused here as the picture's font index, which is
                                        // taken from the frame.
                                        pid = e.ParaFrame[e.WmParaFID].pict;
                                        // Brightness and contrast are local values, so they take
                                        // effect only when they are read before wzName. Otherwise
                                        // any earlier image attributes are disposed of and
                                        // cleared.
                                        if (ShapeBrightness != 0 || ShapeContrast != 65536)
                                        {
                                            ApplyPictureBrightnessContrast(pid, ShapeBrightness, ShapeContrast);
                                            e.WmWashed = true;
                                        }
                                        else
                                        {
                                            if (e.WmImageAttr != null) e.WmImageAttr.Dispose();
                                            e.WmImageAttr = null;
                                        }
                                        // The picture size is converted from twips to screen
                                        // units, then translated for the printer.
                                        SetPictSize(pid, TwipsToScrY(e.TerFont[pid].PictHeight),
                                            TwipsToScrX(e.TerFont[pid].PictWidth), true);
                                        XlateSizeForPrt(pid);
                                    }
                                    // This call runs whenever the watermark frame is found,
                                    // whether or not e.RtfInput < 2.
                                    MoveLineData(rtf.PictFrameLine, rtf.PictFrameCol, 1, 'D');
                                }
                            }
                        }
                        else if (strcmpi(Word, "pictureBrightness") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            ShapeBrightness = ToInt(val);
                        }
                        else if (strcmpi(Word, "pictureContrast") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out val)) > 0) return p;
                            ShapeContrast = ToInt(val);
                        }
                        else if (strcmpi(Word, "wzDescription") == 0)
                        {
                            if ((p = ReadRtfShapeParam(rtf, out PictAltInfo)) > 0) return p;
                        }
                    }
                    else if (strcmpi(rtf.CurWord, "pict") == 0)
                    {
                        // After fillBlip, LinkPict is set to -1 for this group so that the blip
                        // picture is read. The saved value is put back afterwards.
                        int SaveLinkPict = LinkPict;
                        if (bLinkedPict) LinkPict = -1;
                        // The picture is skipped when a linked picture already exists or when
                        // RTFLAG_PICT is clear.
                        if (LinkPict >= 0 || False(rtf.flags & RTFLAG_PICT))
                        {
                            SkipRtfGroup(rtf);
                        }
                        else
                        {
                            if (True(p = ReadRtfPicture(rtf, ar[group].shape.width, ar[group].shape.height)))
                                return p;
                            // A fill picture's FillPict is copied up to every level from the shape
                            // to just above the current level. Line and type 1 frames also get
                            // frame bit 8388608 and the picture.
                            if (True(ar[rtf.GroupLevel].shape.FrmFlags & SHAPE_EX_PICT) && ar[rtf.GroupLevel].shape.FillPict > 0)
                            {
                                for (int iLevel = group; iLevel < rtf.GroupLevel; ++iLevel)
                                    ar[iLevel].shape.FillPict = ar[rtf.GroupLevel].shape.FillPict;
                                if ((ShapeType == 20 || ShapeType == 1) && e.RtfParaFID > 0)
                                {
                                    e.ParaFrame[e.RtfParaFID].flags |= 8388608;
                                    e.ParaFrame[e.RtfParaFID].FillPict = ar[group].shape.FillPict;
                                }
                            }
                            else if (False(rtf.flags & RTFLAG_PICT) && True(rtf.flags & 32768) && !ShapeFilled)
                            {
                                rtf.OutBuf += new String(e.ParaChar, 1);
                                ++rtf.OutBufLen;
                                SendRtfText(rtf);
                            }
                            if (bLinkedPict) LinkPict = SaveLinkPict;
                            // bLinkedPict is cleared after any picture that is read, so only the
                            // first pict after fillBlip gets the -1 treatment.
                            bLinkedPict = false;
                        }
                    }
                    else if (strcmpi(rtf.CurWord, "objemb") == 0)
                        ObjType = 1;
                    else if (strcmpi(rtf.CurWord, "objocx") == 0)
                        ObjType = 5;
                    else if (strcmpi(rtf.CurWord, "objautlink") == 0)
                        ObjType = 2;
                    else if (strcmpi(rtf.CurWord, "objupdate") == 0)
                        bUpdate = true;
                    else if (strcmpi(rtf.CurWord, "sscontent") == 0)
                        StandState = 1;
                    else if (strcmpi(rtf.CurWord, "ssicon") == 0)
                        StandState = 2;
                    else if (strcmpi(rtf.CurWord, "objdata") == 0)
                    {
                        bytes = ReadRtfObjBytes(rtf, out NumBytes);
                    }
                    else if (strcmpi(rtf.CurWord, "shp") == 0)
                    {
                        // Nested shapes and shape groups are skipped whole and are not read as
                        // part of this shape.
                        SkipRtfGroup(rtf);
                    }
                    else if (strcmpi(rtf.CurWord, "shpgrp") == 0)
                    {
                        SkipRtfGroup(rtf);
                    }
                    else if (strcmpi(rtf.CurWord, "shptxt") == 0)
                    {
                        // For a line with a frame, shape text is not read as a text box; only
                        // RTFLAG_PICT is raised.
                        if (e.RtfParaFID > 0 && ShapeType == 20)
                        {
                            rtf.flags |= RTFLAG_PICT;
                        }
                        else
                        {
                            if (ShapeType == 1)
                            {
                                // With no current line there is nothing to remove, so a type 1
                                // shape is not turned into a text box.
                                if (e.CurLine > 0)
                                {
                                    int kk;
                                    // When a picture object was sent, the code scans back for a
                                    // one-character line whose first format entry is an object
                                    // with style bit 128 in this frame. It deletes that character
                                    // and object, releases the frame and sets e.RtfParaFID to 0.
                                    // At most one match is removed.
                                    if (ShapePictSent)
                                    {
                                        for (kk = e.CurLine - 1; kk >= 0; kk--)
                                        {
                                            if (e.text[kk].len == 1)
                                            {
                                                ushort[] fmt = OpenCfmt(kk);
                                                int obj = fmt[0];
                                                CloseCfmt(kk);
                                                if (True(e.TerFont[obj].style & 128) && e.TerFont[obj].ParaFID == e.RtfParaFID)
                                                {
                                                    MoveLineData(kk, 0, 1, 'D');
                                                    DeleteTerObject(obj);
                                                    e.ParaFrame[e.RtfParaFID].InUse = false;
                                                    e.RtfParaFID = 0;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the code finds the nearest line carrying this
                                        // frame's fid, deletes its character and clears both the
                                        // line's fid and e.RtfParaFID.
                                        for (kk = e.CurLine - 1; kk >= 0; kk--)
                                            if (e.text[kk].fid == e.RtfParaFID) break;

                                        if (kk >= 0 && e.text[kk].fid > 0)
                                        {
                                            MoveLineData(kk, 0, 1, 'D');
                                            e.ParaFrame[e.RtfParaFID].InUse = false;
                                            ClsLinePtr clp = e.text[kk];
                                            clp.fid = e.RtfParaFID = 0;
                                        }
                                    }
                                    // The group is rebuilt with the same settings as a patched
                                    // text box, but margin and fill are kept when dxTextLeft or
                                    // fFilled were read.
                                    ar[group].shape.type = ShapeType = 202; // change the shape type to a text box
                                    ResetUintFlag(ref ar[group].FrmFlags, 512);
                                    ResetUintFlag(ref ar[group].shape.FrmFlags, 512);
                                    ResetUintFlag(ref ar[group].gflags2, 1);
                                    ar[group].FrmFlags |= 130;
                                    ar[group].FrmFlags |= ar[group].shape.FrmFlags;
                                    ar[group].gflags |= 8388608;
                                    ar[group].HPageGroup = group;
                                    if (!margin_set) ar[group].TextBoxMargin = 80;
                                    if (!bFilled)
                                    {
                                        ar[group].shape.BackColor = CLR_WHITE;
                                        ar[group].shape.FillPattern = 1;
                                    }
                                    // Levels opened inside the shape get the same settings, so
                                    // text read at those levels sees text-box state.
                                    for (int i = group+1; i <= rtf.GroupLevel; ++i) // propagate shp settings down
                                    {
                                        ar[i].shape = ar[group].shape;
                                        ar[i].FrmFlags = ar[group].FrmFlags;
                                        ar[i].gflags = ar[group].gflags;
                                        ar[i].gflags2 = ar[group].gflags2;
                                        ar[i].HPageGroup = ar[group].HPageGroup;
                                        ar[i].TextBoxMargin = ar[group].TextBoxMargin;
                                        ar[i].shape.BackColor = ar[group].shape.BackColor;
                                        ar[i].shape.FillPattern = ar[group].shape.FillPattern;
                                    }
                                    rtf.flags |= 32768;
                                    rtf.flags |= 64;
                                    rtf.flags |= RTFLAG_PICT;
                                }
                            }
                            if (ShapeType == 202)
                            {
                                // A text box whose width and height are both under 40 twips is
                                // skipped. Otherwise its text is read with the shape's group and
                                // frame as parent.
                                if (ar[group].shape.width < 40 && ar[group].shape.height < 40)
                                    SkipRtfGroup(rtf);
                                else
                                {
                                    rtf.InstGroup = group;
                                    rtf.TextBoxParentFID = ar[group].ParaFID;
                                    if (0 != (p = ReadRtfShapeText(rtf))) 
                                        return p;
                                }
                                // Cleared after the text, so a later pict group in this shape is
                                // skipped unless something raises the flag again.
                                ResetUintFlag(ref rtf.flags, RTFLAG_PICT);
                            }
                        }
                    }
                }
            }
            // An object is built only when objdata supplied bytes, the count is positive, an
            // object kind was given and LinkPict is above 0.
            if (bytes != null && LinkPict > 0 && NumBytes > 0 && ObjType != 0)
                MakeRtfObject(rtf, bytes, ObjType, NumBytes, StandState, bUpdate);
            if (SaveBackToNormal) rtf.flags |= 32768; else ResetUintFlag(ref rtf.flags, 32768);
            // When both bits are still set, the whole shape record is copied to the enclosing
            // shape-group level.
            if (True(rtf.flags & RTFLAG_PICT) && True(rtf.flags1 & 4))
            {
                ar[shp_group].shape = ar[group].shape;
            }
            if (e.CurObject >= 0 && PictAltInfo.Length > 0) e.TerPictAltInfo(e.CurObject, false, ref PictAltInfo);
            // e.RtfParaFID goes back to the frame it had on entry, unless fillType 3 set color_set
            // or flags2 bit 128 is set.
            if (!color_set && False(rtf.flags2 & 128)) e.RtfParaFID = ShapeParentFID;
            return (0);
        }
    }
}
