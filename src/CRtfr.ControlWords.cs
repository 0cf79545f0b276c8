/*
 * Applies one RTF control word (rtf.CurWord with its parameter rtf.IntParam) to the reader. The
 * state it changes is the group formatting stack rtf.group, the pending section rtf.sect, the
 * output buffer OutBuf/OutBufLen, and document state on e such as TerSect, TableRow, CellAux and
 * ParaFrame. A switch covers document, section, header/footer, Unicode, style, shape, character
 * and paragraph words. Unmatched words fall to an if/else chain for frames, drawing objects, tabs,
 * tables, fields, notes and special characters. Buffered text is flushed through SendRtfText
 * before a formatting change, so earlier characters keep their formatting. Destination groups go
 * to the ReadRtf* helpers or to SkipRtfGroup.
 */
namespace CalvoTia.TE
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.IO;

    internal partial class CRtfr : COp
    {
        /// <summary>
        /// Returns WSTAT_OK once the word has been applied. Otherwise it returns at once with the
        /// first failing status: WSTAT_WRITE_ERR from a flush, WSTAT_MEM_LOW or WSTAT_TBL_FULL from
        /// a table reader, or the status BeginRtfTable reports. The caller must have set
        /// rtf.CurWord, rtf.IntParam, rtf.param and rtf.GroupLevel for the current token. Most
        /// branches write to group[rtf.GroupLevel], so the effect ends when that group closes,
        /// unless the branch writes to rtf.sect, rtf.flags* or e.
        /// </summary>
        internal int ProcessRtfControl(tc.ClsRtf rtf)
        {
            int             k, x, n;
            int             level;
            bool            found;
            tc.StrRtfGroup  g;
            tc.StrRtfColor[] color;
            // group refers to the same array as rtf.group, so every write through group[level]
            // changes the parser's stack in place.
            tc.StrRtfGroup[] group = rtf.group;
            // The word is compared in lower case, so the switch and the string tests below match
            // whatever case the source used.
            string          word = rtf.CurWord.ToLower();

            level = rtf.GroupLevel;                 // don't ignore text yet
            group[level].IgnoreCount = 0;

            if (RtfCmp(word, "par") != 0
            && RtfCmp(word, "line") != 0
            && RtfCmp(word, "lbr") != 0
            && RtfCmp(word, "cell") != 0
            && RtfCmp(word, "nestcell") != 0
            && RtfCmp(word, "tab") != 0
            && RtfCmp(word, "tx") != 0
            && RtfCmp(word, "u") != 0)
            {
                // If the flush fails, the method stops before the word changes any formatting.
                if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
            }

            // found is set only by the switch's default branch. It therefore means "not handled by
            // the switch", and it sends the word on to the if/else chain after the switch.
            found = false;
            switch (word)
            {
                case "rtf":
                    // InitRtfGroup receives rtf.GroupLevel, which still equals level here.
                    InitRtfGroup(rtf, rtf.GroupLevel);
                    break;

                case "info":
                    // The document information group is read only when e.RtfInput is below 2. At 2
                    // or more the whole group is skipped, so its text never reaches the output.
                    if (e.RtfInput < 2) ReadRtfInfo(rtf);
                    else SkipRtfGroup(rtf);
                    break;

                case "revtbl":
                    // The reviewer table follows the same rule as \info. Only when it is read can
                    // \revauth and \revauthdel later find reviewers in e.reviewer.
                    if (e.RtfInput < 2) ReadRtfReviewers(rtf);
                    else SkipRtfGroup(rtf);
                    break;

                case "revised":
                    // True(rtf.IntParam) turns the parameter into a flag, so \revised0 clears the
                    // mark. The mark lives on the group, so it ends when the group closes.
                    group[level].revised = True(rtf.IntParam);
                    break;

                case "deleted":
                    group[level].deleted = True(rtf.IntParam);
                    break;

                case "revauth":
                case "revauthdel":
                    // The parameter is a reviewer's RTF id, not an index. The loop looks for the
                    // e.reviewer entry whose RtfId matches it and keeps that entry's position x.
                    k = rtf.IntParam;
                    for (x = 0; x < e.TotalReviewers; x++)
                        if (e.reviewer[x].RtfId == k) break;
                    // If no reviewer has the id, x ends at e.TotalReviewers and InsRev/DelRev keep
                    // their previous values. For example, \revauth7 read before any reviewer with
                    // id 7 changes nothing.
                    if (x < e.TotalReviewers)
                    {
                        if (RtfCmp(word, "revauth") == 0) group[level].InsRev = x;
                        else group[level].DelRev = x;
                    }
                    break;

                case "revdttm":
                case "revdttmdel":
                    int wMinute;
                    int wHour;
                    int wDay;
                    int wMonth;
                    int wYear;
                    tc.ClsDateTime rtfDateTime;

                    // The parameter holds a packed date and time. Casting it to uint lets the bit
                    // fields be read even when the top bit makes IntParam negative.
                    uint rtfTime = (uint)rtf.IntParam;

                    // Read as (highest bit, width), the pairs give adjacent fields: the minute is
                    // 6 bits ending at bit 5, the hour 5 bits ending at bit 10, the day 5 bits
                    // ending at 15, the month 4 bits ending at 19, and the year 9 bits ending at
                    // 28.
                    wMinute = (int)GetBitVal(rtfTime, 5, 6);
                    wHour = (int)GetBitVal(rtfTime, 10, 5);
                    wDay = (int)GetBitVal(rtfTime, 15, 5);
                    wMonth = (int)GetBitVal(rtfTime, 19, 4);
                    // The year field counts years from 1900, so 1900 is added to get the calendar
                    // year.
                    wYear = (int)GetBitVal(rtfTime, 28, 9) + 1900;

                    rtfDateTime = new tc.ClsDateTime();
                    // Seconds are always 0. The DateTime constructor throws
                    // ArgumentOutOfRangeException when a field is out of range, for example a
                    // month or day of 0, so the parameter must hold a valid packed date.
                    rtfDateTime.dt = new DateTime(wYear, wMonth, wDay, wHour, wMinute, 0);

                    // \revdttm sets the insertion time on the group; \revdttmdel sets the deletion
                    // time.
                    if (RtfCmp(word, "revdttm") == 0) group[level].InsTime = rtfDateTime;
                    else group[level].DelTime = rtfDateTime;
                    break;

                case "revisions":
                    // Change tracking is switched on only when e.RtfInput is below 2. At 2 or more
                    // the word has no effect.
                    if (e.RtfInput < 2) rtf.EnableTracking = true;
                    break;
                
                case "deflang":
                    // rtf.lang and the group language always follow \deflang. The document default
                    // e.DefLang changes only when e.RtfInput is below 2.
                    rtf.lang = rtf.IntParam;
                    if (e.RtfInput < 2) e.DefLang = rtf.lang;
                    group[level].lang = rtf.lang;
                    break;

                case "lang":
                    // A parameter of 1024 leaves the group language unchanged.
                    if (rtf.IntParam != 1024)
                    {
                        group[level].lang = rtf.IntParam;
                        // The character flow is derived again from the new language only when the
                        // group already has a flow (CharFlow not 0). For example, after \ltrch a
                        // \lang with an RTL language makes the group RTL. With no flow set, only
                        // the language changes.
                        if (group[level].CharFlow != 0)
                        {
                            if (IsRtlLang(group[level].lang))
                            {
                                group[level].rtlch = true;
                                group[level].CharFlow = CHAR_FLOW_RTL;
                            }
                            else
                            {
                                group[level].rtlch = false;
                                group[level].CharFlow = CHAR_FLOW_LTR;
                            }
                        }
                    }
                    break;

                case "mac":
                    // Only the rtf.mac flag changes here.
                    rtf.mac = true;
                    break;

                case "viewkind":
                    if (e.RtfInput < 2) e.ViewKind = rtf.IntParam;
                    break;

                case "background":
                    // When e.RtfInput is below 2, the \background group stays open and carries
                    // STYLE_RTF_BACKGROUND, so its content is parsed with that mark. Otherwise the
                    // whole group is skipped.
                    if (e.RtfInput < 2) group[level].gflags |= STYLE_RTF_BACKGROUND;
                    else SkipRtfGroup(rtf);
                    break;

                case "formprot":
                    if (e.RtfInput < 2)
                    {
                        // Form protection also makes the editor read-only. Both changes happen
                        // only when e.RtfInput is below 2.
                        e.ProtectForm = true;
                        e.TerArg.ReadOnly = true;
                    }
                    break;

                case "deftab":
                    // A zero or negative tab width is ignored and the previous e.DefTabWidth is
                    // kept.
                    if (e.RtfInput < 2 && rtf.IntParam > 0) e.DefTabWidth = rtf.IntParam;
                    break;

                case "margl":
                    if (e.RtfInput < 2)
                    {
                        // A negative left margin is replaced by TWIPS_PER_INCH / 2 twips, half an
                        // inch, before conversion.
                        if (rtf.IntParam < 0) rtf.IntParam = TWIPS_PER_INCH / 2;
                        // The margin is stored in inches both in the pending section and in
                        // document section 0. RTF2_MARGIN records that a left margin was given.
                        rtf.sect.LeftMargin = e.TerSect[0].LeftMargin = TwipsToInches(rtf.IntParam);
                        rtf.flags2 |= RTF2_MARGIN;
                    }
                    break;

                case "margr":
                    if (e.RtfInput < 2)
                    {
                        if (rtf.IntParam < 0) rtf.IntParam = TWIPS_PER_INCH / 2;
                        // The right margin follows the same rules as \margl, except that
                        // RTF2_MARGIN is not set.
                        rtf.sect.RightMargin = e.TerSect[0].RightMargin = TwipsToInches(rtf.IntParam);
                    }
                    break;

                case "margt":
                    if (e.RtfInput < 2)
                    {
                        // A negative top margin sets SECT_TOP_MARGIN on document section 0 and on
                        // the pending section, and its absolute value becomes the margin. A
                        // non-negative value clears the flag. So \margt-1440 and \margt1440 store
                        // the same margin and differ only in the flag.
                        if (rtf.IntParam < 0)
                        {
                            e.TerSect[0].flags |= SECT_TOP_MARGIN;
                            rtf.sect.flags |= SECT_TOP_MARGIN;
                            rtf.IntParam = -rtf.IntParam;
                        }
                        else
                        {
                            e.TerSect[0].flags = tc.ResetUintFlag(ref e.TerSect[0].flags, SECT_TOP_MARGIN);
                            rtf.sect.flags = tc.ResetUintFlag(ref rtf.sect.flags, SECT_TOP_MARGIN);
                        }
                        rtf.sect.TopMargin = e.TerSect[0].TopMargin = TwipsToInches(rtf.IntParam);
                    }
                    break;

                case "margb":
                    // \margb mirrors \margt for the bottom margin, using SECT_BOT_MARGIN.
                    if (e.RtfInput < 2)
                    {
                        if (rtf.IntParam < 0)
                        {
                            e.TerSect[0].flags |= SECT_BOT_MARGIN;
                            rtf.sect.flags |= SECT_BOT_MARGIN;
                            rtf.IntParam = -rtf.IntParam;
                        }
                        else
                        {
                            e.TerSect[0].flags = tc.ResetUintFlag(ref e.TerSect[0].flags, SECT_BOT_MARGIN);
                            rtf.sect.flags = tc.ResetUintFlag(ref rtf.sect.flags, SECT_BOT_MARGIN);
                        }
                        rtf.sect.BotMargin = e.TerSect[0].BotMargin = TwipsToInches(rtf.IntParam);
                    }
                    break;

                case "paperw":
                case "paperh":
                    // Only the dimension the word names changes; the other keeps its last value.
                    // SetRtfDocPaperSize runs on the new twip values before the section's inch
                    // values are updated.
                    if (RtfCmp(word, "paperw") == 0) rtf.PaperWidth = rtf.IntParam;
                    if (RtfCmp(word, "paperh") == 0) rtf.PaperHeight = rtf.IntParam;
                    SetRtfDocPaperSize(rtf);
                    // The same parameter is converted to inches for the pending section, and then
                    // SetRtfSectPaperSize runs. RTF2_PAPER_SIZE records that an explicit size was
                    // read.
                    if (RtfCmp(word, "paperw") == 0) rtf.sect.PprWidth = TwipsToInches(rtf.IntParam);
                    if (RtfCmp(word, "paperh") == 0) rtf.sect.PprHeight = TwipsToInches(rtf.IntParam);
                    SetRtfSectPaperSize(rtf);
                    rtf.flags2 |= RTF2_PAPER_SIZE;
                    break;

                case "psz":
                    // The parameter is looked up in tc.DefPaperSize. An unknown code leaves the
                    // paper state unchanged.
                    x = rtf.IntParam;
                    for (k = 0; k < tc.DefPaperCount; k++)
                        if (tc.DefPaperSize[k] == x) break;
                    if (k < tc.DefPaperCount)
                    {
                        // The table widths and heights are in inches. They are multiplied by
                        // TWIPS_PER_INCH for the twip fields, and the cast to int drops any
                        // fraction of a twip.
                        rtf.PaperWidth = (int)(tc.DefPaperWidth[k] * TWIPS_PER_INCH);
                        rtf.PaperHeight = (int)(tc.DefPaperHeight[k] * TWIPS_PER_INCH);
                        e.PprKind = tc.DefPaperKind[k];
                        rtf.sect.PprWidth = tc.DefPaperWidth[k];
                        rtf.sect.PprHeight = tc.DefPaperHeight[k];
                        rtf.sect.PprKind = tc.DefPaperKind[k];
                        // The section takes the table's inch values and kind unchanged.
                        // RTF2_PAPER_SIZE is cleared because a named paper replaced any explicit
                        // size.
                        rtf.flags2 = tc.ResetUintFlag(ref rtf.flags2, RTF2_PAPER_SIZE);
                    }
                    break;

                case "landscape":
                    // Both the document and the pending section become landscape. A later \sectd
                    // sets e.IsPortrait back to true when a document paper size is known.
                    e.IsPortrait = rtf.sect.IsPortrait = false;
                    break;

                case "htmautsp":
                    // Any nonzero parameter turns on HTML auto spacing. \sbauto and \saauto below
                    // act only while it is on. The setting changes only when e.RtfInput is below
                    // 2.
                    if (e.RtfInput < 2) e.UseHtmlAutoSpacing = ((rtf.IntParam == 0) ? false : true);
                    break;

                case "ftnnar":
                    // Each footnote numbering word picks one FNUM_ format for the whole document,
                    // only when e.RtfInput is below 2. The last one read wins, and \chftn formats
                    // numbers with it.
                    if (e.RtfInput < 2) e.FootnoteNumFmt = FNUM_NONE;
                    break;

                case "ftnnalc":
                    if (e.RtfInput < 2) e.FootnoteNumFmt = FNUM_LOWER;
                    break;

                case "ftnnauc":
                    if (e.RtfInput < 2) e.FootnoteNumFmt = FNUM_UPPER;
                    break;

                case "ftnnrlc":
                    if (e.RtfInput < 2) e.FootnoteNumFmt = FNUM_ROMAN_LOWER;
                    break;

                case "ftnnruc":
                    if (e.RtfInput < 2) e.FootnoteNumFmt = FNUM_ROMAN_UPPER;
                    break;

                case "aftnnar":
                    // The endnote numbering words work like the footnote ones but set
                    // e.EndnoteNumFmt, which \chftn and \ftnalt use for endnote numbers.
                    if (e.RtfInput < 2) e.EndnoteNumFmt = FNUM_NONE;
                    break;

                case "aftnnalc":
                    if (e.RtfInput < 2) e.EndnoteNumFmt = FNUM_LOWER;
                    break;

                case "aftnnauc":
                    if (e.RtfInput < 2) e.EndnoteNumFmt = FNUM_UPPER;
                    break;

                case "aftnnrlc":
                    if (e.RtfInput < 2) e.EndnoteNumFmt = FNUM_ROMAN_LOWER;
                    break;

                case "aftnnruc":
                    if (e.RtfInput < 2) e.EndnoteNumFmt = FNUM_ROMAN_UPPER;
                    break;

                case "aenddoc":
                    // Endnotes stop being placed per section; this happens only when e.RtfInput is
                    // below 2.
                    if (e.RtfInput < 2) e.EndnoteAtSect = false;
                    break;

                case "notabind":
                    if (e.RtfInput < 2) e.NoTabIndent = true;
                    break;

                case "rtldoc":
                    // rtf.DocFlow always follows the word. The document's e.DocTextFlow changes
                    // only when e.RtfInput is below 2. \ltrdoc works the same way.
                    if (e.RtfInput < 2) e.DocTextFlow = TFLOW_RTL;
                    rtf.DocFlow = TFLOW_RTL;
                    break;

                case "ltrdoc":
                    if (e.RtfInput < 2) e.DocTextFlow = TFLOW_LTR;
                    rtf.DocFlow = TFLOW_LTR;
                    break;
                                
                case "sectd":
                    // Section defaults are ignored inside a table or inside a header/footer.
                    // Otherwise the pending section restarts from the result of Copy() on
                    // e.TerSect[rtf.InitSect].
                    if (False(group[level].InTable) && False(e.RtfInHdrFtr))
                    {
                        rtf.sect = e.TerSect[rtf.InitSect].Copy();
                        // BorderType returns to slot 0. Slots 14 to 17 are the page border slots
                        // that \pgbrdrt, \pgbrdrb, \pgbrdrl and \pgbrdrr select; they lose width
                        // and spacing and go back to the auto colour.
                        group[level].BorderType = 0;
                        for (x = 14; x <= 17; x++)
                        {
                            group[level].BorderWidth[x] = group[level].BorderSpace[x] = 0;
                            group[level].BorderColor[x] = tc.CLR_AUTO;
                        }
                        // When a document paper size in twips is known, with both sides positive,
                        // the section takes it in portrait, and SetRtfSectPaperSize runs.
                        if (rtf.PaperWidth > 0 && rtf.PaperHeight > 0)
                        {
                            e.IsPortrait = true;
                            rtf.sect.PprWidth = TwipsToInches(rtf.PaperWidth);
                            rtf.sect.PprHeight = TwipsToInches(rtf.PaperHeight);
                            rtf.sect.IsPortrait = e.IsPortrait;
                            SetRtfSectPaperSize(rtf);
                        }
                        else if (!rtf.sect.IsPortrait)
                        {
                            // Without a document paper size, a landscape section has its width and
                            // height swapped, so 8.5 × 11 becomes 11 × 8.5.
                            float f = rtf.sect.PprWidth;
                            rtf.sect.PprWidth = rtf.sect.PprHeight;
                            rtf.sect.PprHeight = f;
                        }
                        // The section flow is reset, so only an \rtlsect or \ltrsect after this
                        // \sectd sets it again.
                        rtf.SectFlow = 0;
                    }
                    break;

                case "linemod":
                    // Line numbering is switched on for the section, with the parameter as the
                    // step.
                    rtf.sect.flags |= SECT_STEP;
                    rtf.sect.LineStep = rtf.IntParam;
                    break;

                case "marglsxn":
                    // The \*sxn margin words change only the pending section. They do not depend
                    // on e.RtfInput and do not touch document section 0. A negative left or right
                    // margin becomes half an inch.
                    if (rtf.IntParam < 0) rtf.IntParam = TWIPS_PER_INCH / 2;
                    rtf.sect.LeftMargin = TwipsToInches(rtf.IntParam);
                    rtf.flags2 |= RTF2_MARGIN;
                    break;

                case "margrsxn":
                    if (rtf.IntParam < 0) rtf.IntParam = TWIPS_PER_INCH / 2;
                    rtf.sect.RightMargin = TwipsToInches(rtf.IntParam);
                    break;

                case "margtsxn":
                    // A negative top margin sets SECT_TOP_MARGIN and its absolute value is stored;
                    // a non-negative one clears the flag. This matches \margt, but for this
                    // section only.
                    if (rtf.IntParam < 0)
                    {
                        rtf.IntParam = -rtf.IntParam;
                        rtf.sect.flags |= SECT_TOP_MARGIN;
                    }
                    else rtf.sect.flags = tc.ResetUintFlag(ref rtf.sect.flags, SECT_TOP_MARGIN);
                    rtf.sect.TopMargin = TwipsToInches(rtf.IntParam);
                    break;

                case "margbsxn":
                    // The bottom margin uses the same negative-means-flag rule with
                    // SECT_BOT_MARGIN.
                    if (rtf.IntParam < 0)
                    {
                        rtf.IntParam = -rtf.IntParam;
                        rtf.sect.flags |= SECT_BOT_MARGIN;
                    }
                    else rtf.sect.flags = tc.ResetUintFlag(ref rtf.sect.flags, SECT_BOT_MARGIN);
                    rtf.sect.BotMargin = TwipsToInches(rtf.IntParam);
                    break;

                case "pgbrdrt":
                    // The page border words only choose a slot: 14 top, 15 bottom, 16 left, 17
                    // right. The \brdrs, \brdrw, \brdrcf and \brsp words that follow write into
                    // that slot, and they also update the section when IsSectionBorder accepts it.
                    group[level].BorderType = 14;
                    break;

                case "pgbrdrb":
                    group[level].BorderType = 15;
                    break;

                case "pgbrdrl":
                    group[level].BorderType = 16;
                    break;

                case "pgbrdrr":
                    group[level].BorderType = 17;
                    break;

                case "pgbrdrhead":
                    // These two words extend the page border around the header and the footer by
                    // setting SECT_HDR_BORDER and SECT_FTR_BORDER on the section.
                    rtf.sect.flags |= SECT_HDR_BORDER;
                    break;

                case "pgbrdrfoot":
                    rtf.sect.flags |= SECT_FTR_BORDER;
                    break;

                case "pgbrdropt":
                    // The page border options are stored unchanged from the parameter.
                    rtf.sect.BorderOpts = rtf.IntParam;
                    break;

                case "headery":
                    // A negative header distance becomes half an inch. \footery applies the same
                    // rule to FtrMargin.
                    if (rtf.IntParam < 0) rtf.IntParam = TWIPS_PER_INCH / 2;
                    rtf.sect.HdrMargin = TwipsToInches(rtf.IntParam);
                    break;

                case "footery":
                    if (rtf.IntParam < 0) rtf.IntParam = TWIPS_PER_INCH / 2;
                    rtf.sect.FtrMargin = TwipsToInches(rtf.IntParam);
                    break;

                case "sbknone":
                    // \sbknone and \sbkpage switch the same SECT_NEW_PAGE flag off and on.
                    rtf.sect.flags = tc.ResetUintFlag(ref rtf.sect.flags, SECT_NEW_PAGE);
                    break;

                case "sbkpage":
                    rtf.sect.flags |= SECT_NEW_PAGE;
                    break;

                case "pgnstarts":
                    // The cast to short keeps only the low 16 bits, so a parameter above 32767
                    // wraps to a negative page number.
                    rtf.sect.FirstPageNo = (short)rtf.IntParam;
                    break;

                case "pgnrestart":
                    rtf.sect.flags |= SECT_PAGE_START;
                    break;

                case "titlepg":
                    // A different first-page header/footer is turned on only when e.RtfInput is
                    // below 2 or TFLAG3_APPEND_SECT is set in e.TerFlags3. \headerf and \footerf
                    // are read only while this flag is on.
                    if (e.RtfInput < 2 || True(e.TerFlags3 & TFLAG3_APPEND_SECT))
                        rtf.sect.flags |= SECT_DIFF_FIRST_HDR_FTR;
                    break;

                case "facingp":
                    if (e.RtfInput < 2 || True(e.TerFlags3 & TFLAG3_APPEND_SECT))
                        rtf.sect.flags |= SECT_DIFF_EVEN_ODD_PG;
                    // RTFLAG1_MIRROR_MARGINS is set whatever the input mode. It is the flag that
                    // lets \headerl and \footerl through, and \sect clears it again.
                    rtf.flags1 |= RTFLAG1_MIRROR_MARGINS;
                    break;

                case "pgncont":
                    // Continuous numbering cancels \pgnstarts and \pgnrestart by zeroing the start
                    // number and clearing SECT_PAGE_START.
                    rtf.sect.FirstPageNo = 0;
                    rtf.sect.flags = tc.ResetUintFlag(ref rtf.sect.flags, SECT_PAGE_START);
                    break;

                case "vertalb":
                    // Inside a frame group (STYLE_RTF_FRM_V, set by the frame words after the
                    // switch) these words are ignored. Otherwise both alignment flags are cleared
                    // before one is set, so at most one of them is on.
                    if (False(group[level].gflags & STYLE_RTF_FRM_V))
                    {
                        rtf.sect.flags = tc.ResetUintFlag(ref rtf.sect.flags, SECT_CENTER_PAGE | SECT_BOT_ALIGN);
                        rtf.sect.flags |= SECT_BOT_ALIGN;
                    }
                    break;

                case "vertalc":
                    if (False(group[level].gflags & STYLE_RTF_FRM_V))
                    {
                        rtf.sect.flags = tc.ResetUintFlag(ref rtf.sect.flags, SECT_CENTER_PAGE | SECT_BOT_ALIGN);
                        rtf.sect.flags |= SECT_CENTER_PAGE;
                    }
                    break;

                case "pgndec":
                    // Each page number word sets one format on the section. Decimal uses
                    // FNUM_NONE, the same code as decimal footnote numbering.
                    rtf.sect.PageNumFmt = FNUM_NONE;
                    break;

                case "pgnucrm":
                    rtf.sect.PageNumFmt = FNUM_ROMAN_UPPER;
                    break;

                case "pgnlcrm":
                    rtf.sect.PageNumFmt = FNUM_ROMAN_LOWER;
                    break;

                case "pgnucltr":
                    rtf.sect.PageNumFmt = FNUM_UPPER;
                    break;

                case "pgnlcltr":
                    rtf.sect.PageNumFmt = FNUM_LOWER;
                    break;
                
                case "cols":
                    // The column count is stored unchanged. \linebetcol and \colsx add the
                    // separator line and the spacing in inches.
                    rtf.sect.columns = rtf.IntParam;
                    break;
                    
                case "linebetcol":
                    rtf.sect.flags |= SECT_COL_LINE;
                    break;

                case "colsx":
                    rtf.sect.ColumnSpace = TwipsToInches(rtf.IntParam);
                    break;

                case "pgwsxn":
                case "pghsxn":
                    // The section gets its own paper size in inches, and SetRtfSectPaperSize runs.
                    // RTF2_PAPER_SIZE is set as it is for \paperw and \paperh.
                    if (RtfCmp(word, "pgwsxn") == 0) rtf.sect.PprWidth = TwipsToInches(rtf.IntParam);
                    if (RtfCmp(word, "pghsxn") == 0) rtf.sect.PprHeight = TwipsToInches(rtf.IntParam);
                    SetRtfSectPaperSize(rtf);
                    rtf.flags2 |= RTF2_PAPER_SIZE;
                    break;

                case "lndscpsxn":
                    // Unlike \landscape, this changes only the pending section's orientation.
                    rtf.sect.IsPortrait = false;
                    break;

                case "binfsxn":
                    // The paper bin for the first page and for the other pages are stored
                    // unchanged.
                    rtf.sect.FirstPageBin = rtf.IntParam;
                    break;

                case "binsxn":
                    rtf.sect.bin = rtf.IntParam;
                    break;

                case "rtlsect":
                    // Section flow goes both on the section and on rtf.SectFlow. \sectd resets
                    // rtf.SectFlow to 0.
                    rtf.sect.flow = TFLOW_RTL;
                    rtf.SectFlow = TFLOW_RTL;
                    break;

                case "ltrsect":
                    rtf.sect.flow = TFLOW_LTR;
                    rtf.SectFlow = TFLOW_LTR;
                    break;

                case "sectlinegrid":
                    // The line grid pitch is stored unchanged. \sectspecifyl adds SECT_FIX_LINES
                    // to the same section.
                    rtf.sect.LineSpace = rtf.IntParam;
                    break;

                case "sectspecifyl":
                    rtf.sect.flags |= SECT_FIX_LINES;
                    break;

                case "sect":
                    // A section break is ignored inside a table and inside a header/footer.
                    if (False(group[level].InTable) && False(e.RtfInHdrFtr))
                    {
                        // Text already buffered is sent first so it belongs to the closing
                        // section. SECT_CHAR is then sent alone as the break marker.
                        if (rtf.OutBufLen > 0)
                            if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                        rtf.OutBuf = new string(ChrW(SECT_CHAR), 1);
                        rtf.OutBufLen = 1;
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                        // Paragraph formatting returns to its defaults. Clearing 3072 removes bits
                        // 1024 and 2048 of rtf.flags, which \header and \footer test, so the next
                        // section can read its own header and footer.
                        SetRtfParaDefault(rtf, group);
                        rtf.flags = tc.ResetUintFlag(ref rtf.flags, 3072);
                        // The first-page, left-page and mirror flags are cleared too. The next
                        // section then needs its own \titlepg or \facingp before \headerf,
                        // \footerf, \headerl or \footerl are read.
                        rtf.flags1 = tc.ResetUintFlag(ref rtf.flags1, RTFLAG1_FIRST_HDR | RTFLAG1_FIRST_FTR | RTFLAG1_MIRROR_MARGINS);
                        rtf.flags1 = tc.ResetUintFlag(ref rtf.flags1, LFLAG_FHDR_FFTR);
                        rtf.flags1 = tc.ResetUintFlag(ref rtf.flags1, LFLAG_HDR_FTR);
                    }
                    break;

                case "header":
                    // A \header is skipped when bit 1024 of rtf.flags shows one was already taken
                    // in this section, or when headers and footers are being ignored.
                    if (True(rtf.flags & 1024) || True(rtf.flags1 & RTFLAG1_IGNORE_HDR_FTR))
                    {
                        SkipRtfGroup(rtf);
                        break;
                    }
                    // Pending text is flushed so it stays in the body. level is then read again
                    // from rtf.GroupLevel, and the header marks go on that group.
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    level = rtf.GroupLevel;
                    group[level].flags |= RTFLAG_HEADER;
                    // HEADER_CHAR is kept in rtf.HdrFtrChar and sent alone as the start marker.
                    // e.RtfInHdrFtr then makes \sect, \sectd and \page behave as inside a header.
                    rtf.HdrFtrChar = ChrW(HEADER_CHAR);
                    rtf.OutBuf = new string(ChrW(HEADER_CHAR), 1);
                    rtf.OutBufLen = 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    e.RtfInHdrFtr = RTFLAG_HEADER;
                    rtf.flags = tc.ResetUintFlag(ref rtf.flags, RTFLAG_TABLE);
                    // RTFLAG_TABLE is cleared. The value 1152 includes bit 1024, so a second
                    // \header in the same section is skipped.
                    rtf.flags |= 1152;
                    rtf.flags1 |= RTFLAG1_HDR;
                    group[level].gflags2 |= RTF3_HDR_FTR;
                    break;

                case "headerr":
                    // Only the first \headerr is read, because RTFLAG1_HDR_RIGHT is set below and
                    // \sect does not clear it.
                    if (True(rtf.flags1 & RTFLAG1_HDR_RIGHT) || True(rtf.flags1 & RTFLAG1_IGNORE_HDR_FTR))
                    {
                        k = SkipRtfGroup(rtf);
                        break;
                    }
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    level = rtf.GroupLevel;
                    group[level].flags |= RTFLAG_HEADER;
                    rtf.HdrFtrChar = ChrW(FIRST_HEADER_RIGHT_CHAR);
                    rtf.OutBuf = new string(ChrW(FIRST_HEADER_RIGHT_CHAR), 1);
                    rtf.OutBufLen = 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    e.RtfInHdrFtr = RTFLAG_HEADER;
                    rtf.flags = tc.ResetUintFlag(ref rtf.flags, RTFLAG_TABLE);
                    // Only 128 is added to rtf.flags here, without bit 1024, so a plain \header in
                    // the same section is still accepted.
                    rtf.flags |= 128;
                    rtf.flags1 |= RTFLAG1_HDR | RTFLAG1_HDR_RIGHT;
                    group[level].gflags2 |= RTF3_HDR_FTR;
                    break;

                case "headerl":
                    // A left-page header is read once per section (RTFLAG1_FIRST_HDR_LEFT, cleared
                    // by \sect).
                    if (True(rtf.flags1 & RTFLAG1_FIRST_HDR_LEFT) || True(rtf.flags1 & RTFLAG1_IGNORE_HDR_FTR))
                    {
                        k = SkipRtfGroup(rtf);
                        break;
                    }
                    // A left-page header is also skipped unless \facingp has set
                    // RTFLAG1_MIRROR_MARGINS.
                    if (False(rtf.flags1 & RTFLAG1_MIRROR_MARGINS))
                    {
                        k = SkipRtfGroup(rtf);
                        break;
                    }
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    level = rtf.GroupLevel;
                    group[level].flags |= RTFLAG_HEADER;
                    rtf.HdrFtrChar = ChrW(FIRST_HEADER_LEFT_CHAR);
                    rtf.OutBuf = new string(ChrW(FIRST_HEADER_LEFT_CHAR), 1);
                    rtf.OutBufLen = 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    e.RtfInHdrFtr = RTFLAG_HEADER;
                    rtf.flags = tc.ResetUintFlag(ref rtf.flags, RTFLAG_TABLE);
                    rtf.flags |= 128;
                    rtf.flags1 |= RTFLAG1_HDR | RTFLAG1_FIRST_HDR_LEFT;
                    group[level].gflags2 |= RTF3_HDR_FTR;
                    break;

                case "headerf":
                    // A first-page header needs SECT_DIFF_FIRST_HDR_FTR from \titlepg. It is
                    // skipped once RTFLAG1_FIRST_HDR shows one was taken since the last \sect.
                    if (True(rtf.flags1 & RTFLAG1_FIRST_HDR)
                        || True(rtf.flags1 & RTFLAG1_IGNORE_HDR_FTR)
                        || False(rtf.sect.flags & SECT_DIFF_FIRST_HDR_FTR))
                    {
                        SkipRtfGroup(rtf);
                        break;
                    }
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    level = rtf.GroupLevel;
                    group[level].flags |= RTFLAG_HEADER;
                    rtf.HdrFtrChar = ChrW(FIRST_HEADER_CHAR);
                    rtf.OutBuf = new string(ChrW(FIRST_HEADER_CHAR), 1);
                    rtf.OutBufLen = 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    e.RtfInHdrFtr = RTFLAG_HEADER;
                    rtf.flags = tc.ResetUintFlag(ref rtf.flags, RTFLAG_TABLE);
                    rtf.flags |= 128;
                    rtf.flags1 |= RTFLAG1_HDR | RTFLAG1_FIRST_HDR;
                    group[level].gflags2 |= RTF3_HDR_FTR;
                    break;

                case "footer":
                    // A \footer is skipped once bit 2048 of rtf.flags is set. 2176 below includes
                    // bit 2048, so only the first footer in a section is read.
                    if (True(rtf.flags & 2048) || True(rtf.flags1 & RTFLAG1_IGNORE_HDR_FTR))
                    {
                        SkipRtfGroup(rtf);
                        break;
                    }
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    level = rtf.GroupLevel;
                    group[level].flags |= RTFLAG_FOOTER;
                    rtf.HdrFtrChar = ChrW(FOOTER_CHAR);
                    rtf.OutBuf = new string(ChrW(FOOTER_CHAR), 1);
                    rtf.OutBufLen = 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    // The footer uses the same marker sequence as \header, with FOOTER_CHAR and
                    // RTFLAG_FOOTER.
                    e.RtfInHdrFtr = RTFLAG_FOOTER;
                    rtf.flags = tc.ResetUintFlag(ref rtf.flags, RTFLAG_TABLE);
                    rtf.flags |= 2176;
                    rtf.flags1 |= RTFLAG1_FTR;
                    group[level].gflags2 |= RTF3_HDR_FTR;
                    break;

                case "footerr":
                    // Only the first \footerr is read, because RTFLAG1_FTR_RIGHT is set below and
                    // \sect does not clear it. Only 128 is added to rtf.flags, so \footer is not
                    // blocked.
                    if (True(rtf.flags1 & RTFLAG1_FTR_RIGHT) || True(rtf.flags1 & RTFLAG1_IGNORE_HDR_FTR))
                    {
                        SkipRtfGroup(rtf);
                        break;
                    }
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    level = rtf.GroupLevel;
                    group[level].flags |= RTFLAG_FOOTER;
                    rtf.HdrFtrChar = ChrW(FIRST_FOOTER_RIGHT_CHAR);
                    rtf.OutBuf = new string(ChrW(FIRST_FOOTER_RIGHT_CHAR), 1);
                    rtf.OutBufLen = 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    e.RtfInHdrFtr = RTFLAG_FOOTER;
                    rtf.flags = tc.ResetUintFlag(ref rtf.flags, RTFLAG_TABLE);
                    rtf.flags |= 128;
                    rtf.flags1 |= RTFLAG1_FTR | RTFLAG1_FTR_RIGHT;
                    group[level].gflags2 |= RTF3_HDR_FTR;
                    break;

                case "footerl":
                    if (True(rtf.flags1 & RTFLAG1_FIRST_FTR_LEFT) || True(rtf.flags1 & RTFLAG1_IGNORE_HDR_FTR))
                    {
                        SkipRtfGroup(rtf);
                        break;
                    }
                    // Like \headerl, a left-page footer is read once per section and only after
                    // \facingp.
                    if (word == "footerl" && False(rtf.flags1 & RTFLAG1_MIRROR_MARGINS))
                    {
                        k = SkipRtfGroup(rtf);
                        break;
                    }
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    level = rtf.GroupLevel;
                    group[level].flags |= RTFLAG_FOOTER;
                    rtf.HdrFtrChar = ChrW(FIRST_FOOTER_LEFT_CHAR);
                    rtf.OutBuf = new string(ChrW(FIRST_FOOTER_LEFT_CHAR), 1);
                    rtf.OutBufLen = 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    e.RtfInHdrFtr = RTFLAG_FOOTER;
                    rtf.flags = tc.ResetUintFlag(ref rtf.flags, RTFLAG_TABLE);
                    rtf.flags |= 128;
                    rtf.flags1 |= RTFLAG1_FTR | RTFLAG1_FIRST_FTR_LEFT;
                    group[level].gflags2 |= RTF3_HDR_FTR;
                    break;

                case "footerf":
                    // A first-page footer needs \titlepg, and RTFLAG1_FIRST_FTR limits it to one
                    // per section.
                    if (True(rtf.flags1 & RTFLAG1_FIRST_FTR)
                        || True(rtf.flags1 & RTFLAG1_IGNORE_HDR_FTR)
                        || False(rtf.sect.flags & SECT_DIFF_FIRST_HDR_FTR))
                    {
                        SkipRtfGroup(rtf);
                        break;
                    }
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    level = rtf.GroupLevel;
                    group[level].flags |= RTFLAG_FOOTER;
                    rtf.HdrFtrChar = ChrW(FIRST_FOOTER_CHAR);
                    rtf.OutBuf = new string(ChrW(FIRST_FOOTER_CHAR), 1);
                    rtf.OutBufLen = 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    e.RtfInHdrFtr = RTFLAG_FOOTER;
                    rtf.flags = tc.ResetUintFlag(ref rtf.flags, RTFLAG_TABLE);
                    rtf.flags |= 128;
                    rtf.flags1 |= RTFLAG1_FTR | RTFLAG1_FIRST_FTR;
                    group[level].gflags2 |= RTF3_HDR_FTR;
                    break;
                    
                #region Unicode Tags

                case "uc":
                    group[level].UcIgnoreCount = rtf.IntParam;
                    break;

                case "u":
                    char unicode = (char)rtf.IntParam;
                    if (!rtf.OutBufHasUnicode) SendRtfText(rtf);
                    // An en space (U+2002) becomes a plain space, and a non-breaking hyphen
                    // (U+2011) becomes UMINUS_CHAR.
                    if (unicode == 0x2002) unicode = ' ';
                    if (unicode == 0x2011) unicode = ChrW(UMINUS_CHAR);
                    rtf.OutBuf += new string(unicode, 1);
                    rtf.OutBufLen += 1;
                    rtf.OutBufHasUnicode = true;
                    group[level].IgnoreCount = group[level].UcIgnoreCount;
                    break;

                #endregion

                #region File/Color/StyleSheet Area

                case "fonttbl":
                    // Only WSTAT_MEM_LOW and WSTAT_TBL_FULL from the table reader are passed on.
                    // Any other status lets parsing go on.
                    n = ReadRtfFontTable(rtf);
                    if (n == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                    if (n == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
                    break;

                case "colortbl":
                    n = ReadRtfColorTable(rtf);
                    if (n == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                    if (n == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
                    break;

                case "deff":
                    x = rtf.IntParam;
                    // A negative default font number becomes 0.
                    if (x < 0) x = 0;
                    group[level].DefFont = x;
                    break;

                case "stylesheet":
                    // STYLE_RTF_XE marks the style sheet group. Inside it, \s, \cs, \ts and \snext
                    // record style ids instead of applying styles.
                    group[level].gflags |= STYLE_RTF_XE;
                    break;

                case "s":
                    // A negative style number becomes 0. In the style sheet the id labels the
                    // style being defined. In body text, InitGroupFromStyle sets up the group from
                    // paragraph style n.
                    if (rtf.IntParam < 0) rtf.IntParam = 0;
                    if (True(group[level].gflags & STYLE_RTF_XE)) // ignore style sheet control word
                        group[level].ParaStyId = rtf.IntParam;
                    else InitGroupFromStyle(rtf, rtf.IntParam, STYLE_PARA, false);
                    break;

                case "cs":
                    // In the style sheet, \cs records the character style id and sets
                    // STYLE_RTF_CS. In text, the group is set up from that character style.
                    if (True(group[level].gflags & STYLE_RTF_XE)) // ignore style sheet control word
                    {
                        group[level].CharStyId = rtf.IntParam;
                        group[level].gflags |= STYLE_RTF_CS;
                    }
                    else InitGroupFromStyle(rtf, rtf.IntParam, STYLE_CHAR, false);
                    break;

                case "ts":
                    // In the style sheet, a table style definition is marked with STYLE_RTF_TS and
                    // then skipped whole. Outside the style sheet, \ts does nothing here.
                    if (True(group[level].gflags & STYLE_RTF_XE))
                    {
                        group[level].gflags2 |= STYLE_RTF_TS;
                        SkipRtfGroup(rtf);
                    }
                    break;

                case "snext":
                    // The next style id is recorded only while defining a style.
                    if (True(group[level].gflags & STYLE_RTF_XE)) // ignore style sheet control word
                    {
                        group[level].NextStyId = rtf.IntParam;
                    }
                    break;

                #endregion

                #region Embedded Object Area

                case "object":
                    // Only WSTAT_MEM_LOW and WSTAT_TBL_FULL from the object reader stop
                    // processing.
                    k = ReadRtfObject(rtf);
                    if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                    if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
                    break;

                case "shp":
                    // rtf.ShpGroup records the level where the shape or shape group began. The
                    // group flag decides which reader \shpinst calls.
                    rtf.ShpGroup = level;
                    group[level].gflags |= STYLE_RTF_SHAPE;
                    break;

                case "shpgrp":
                    rtf.ShpGroup = level;
                    group[level].gflags |= STYLE_RTF_SHPGRP;
                    break;

                case "shpinst":
                    // A shape's instance data goes to ReadRtfShape and a group's to ReadRtfShpGrp.
                    // Without either flag, \shpinst does nothing.
                    if (True(group[level].gflags & STYLE_RTF_SHAPE)) ReadRtfShape(rtf);
                    else if (True(group[level].gflags & STYLE_RTF_SHPGRP)) ReadRtfShpGrp(rtf);
                    break;

                case "shprslt":
                    // In a frame group that is not a shape, the shape result is kept, and its
                    // picture is extracted when RTFLAG_PICT is set.
                    if (True(group[level].gflags & STYLE_RTF_FRM_V)
                        && False(group[level].gflags & STYLE_RTF_SHAPE))
                    {
                        if (True(rtf.flags & RTFLAG_PICT)) ExtractRtfPict(rtf);
                    }
                    else if (True(group[level].gflags & STYLE_RTF_SHPGRP)) SkipRtfGroup(rtf);
                    else if (False(rtf.flags & RTFLAG_PICT)) SkipRtfGroup(rtf);
                    else
                    {
                        // An open table row outside a table is closed by zeroing the row, cell and
                        // last-cell-x counters. If a row is still open after that, the result is
                        // skipped; otherwise the group is marked STYLE_RTF_RESULT and read.
                        if (False(group[level].InTable) && e.RtfCurRowId > 0)
                            {e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;}
                        if (e.RtfCurRowId > 0) SkipRtfGroup(rtf);
                        else group[level].gflags |= STYLE_RTF_RESULT;
                    }
                    break;

                case "shppict":
                    if (True(group[level].gflags & STYLE_RTF_SHAPE))
                    {
                        // this gives precedence to the \pict picture if the
                        // shape is a \shape{\pict} and the picture is supported format
                    }
                    else rtf.flags |= RTFLAG_PICT;
                    break;

                case "nonshppict":
                    // A \nonshppict group is skipped only while RTFLAG_PICT is clear.
                    if (False(rtf.flags & RTFLAG_PICT))
                        SkipRtfGroup(rtf);
                    break;

                case "sn":
                    // ReadRtfShapeParam returns the property name. For fillBlip, SHAPE_EX_PICT is
                    // set on this group and, when there is one, on the enclosing group, so a
                    // following \sv can treat its picture as the fill.
                    ReadRtfShapeParam(rtf, out string pname);
                    if (strcmpi(pname, "fillBlip") == 0)
                    {
                        if (level > 0) group[level - 1].shape.FrmFlags |= SHAPE_EX_PICT;
                        group[level].shape.FrmFlags |= SHAPE_EX_PICT;
                    }
                    break;

                case "sv":
                    // The value is read as a picture only while RTFLAG_PICT is set; otherwise the
                    // value group is skipped.
                    if (True(rtf.flags & RTFLAG_PICT))
                    {
                        ReadRtfShapeProp(rtf, "pict");
                        // When the value gave a fill picture (SHAPE_EX_PICT with FillPict above 0)
                        // and a paragraph frame is current, the frame switches to picture fill.
                        // Its shape type becomes 0, FRMFLAG_NO_FILL is cleared, FRMFLAG_USE_PICT
                        // is set, and the picture id is copied.
                        if (True(group[level].shape.FrmFlags & SHAPE_EX_PICT)
                            && group[level].shape.FillPict > 0)
                        {
                            if (e.RtfParaFID > 0)
                            {
                                e.ParaFrame[e.RtfParaFID].ShapeType = 0;
                                e.ParaFrame[e.RtfParaFID].flags =
                                    tc.ResetUintFlag(ref e.ParaFrame[e.RtfParaFID].flags, FRMFLAG_NO_FILL);
                                e.ParaFrame[e.RtfParaFID].flags |= FRMFLAG_USE_PICT;
                                e.ParaFrame[e.RtfParaFID].FillPict = group[level].shape.FillPict;
                            }
                        }
                    }
                    else SkipRtfGroup(rtf);
                    break;

                #endregion

                #region Animation Area

                case "ssanimseq":
                    // Animation settings are kept on the group. Both the loop count and the delay
                    // also set STYLE_RTF_LOOP.
                    group[level].gflags |= STYLE_RTF_SEQ;
                    break;

                case "ssanimloops":
                    group[level].AnimLoops = rtf.IntParam;
                    group[level].gflags |= STYLE_RTF_LOOP;
                    break;

                case "ssanimdelay":
                    group[level].AnimDelay = rtf.IntParam;
                    group[level].gflags |= STYLE_RTF_LOOP;
                    break;

                #endregion

                #region Picture Area

                case "pict":
                case "sscontrol":
                    // \pict and \sscontrol both go through ReadRtfPicture with zero for the extra
                    // arguments. Only its memory and table-full statuses stop processing.
                    k = ReadRtfPicture(rtf, 0, 0);
                    if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                    if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
                    break;

                case "sslinkpictw":
                    // The link picture width and height are stored unchanged from their
                    // parameters.
                    group[level].LinkPictWidth = rtf.IntParam;
                    break;

                case "sslinkpicth":
                    group[level].LinkPictHeight = rtf.IntParam;
                    break;

                case "subpictid":
                    // Buffered text is sent first. Then a single '-' is sent while PictId holds
                    // the parameter, and PictId is reset so only that one character carries the
                    // id.
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    level = rtf.GroupLevel;
                    group[level].PictId = rtf.IntParam;
                    rtf.OutBuf = new string('-', 1);
                    rtf.OutBufLen = 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    group[level].PictId = 0;
                    break;

                #endregion


                #region Field Area

                case "tc":
                    // The group becomes a \tc field with no field code yet. Unless
                    // TFLAG7_MLV2_HLINE is set in e.TerFlags7, its hidden style is removed.
                    group[level].FieldId = ID_TC_FIELD;
                    rtf.FieldCode = null;
                    if (False(e.TerFlags7 & TFLAG7_MLV2_HLINE))
                        group[level].style = tc.ResetUintFlag(ref group[level].style, STYLE_HIDDEN);
                    break;

                case "tcl":
                    // \tcl counts only inside a \tc field, and the code becomes "\tcl" plus the
                    // number, so \tcl2 gives "\tcl2".
                    if (group[level].FieldId == ID_TC_FIELD)
                    {
                        rtf.FieldCode = "\\tcl" + Convert.ToString(rtf.IntParam);
                        if (False(e.TerFlags7 & TFLAG7_MLV2_HLINE))
                        {
                            // The walk goes down the stack through every enclosing group that is
                            // still part of the \tc field and clears STYLE_HIDDEN on each one. It
                            // stops at the first group with another FieldId.
                            for (k = level; k >= 0 && group[k].FieldId == ID_TC_FIELD; k--)
                                group[k].style = tc.ResetUintFlag(ref group[k].style, STYLE_HIDDEN);
                        }
                    }
                    break;

                case "xe":
                    // When the previous field was an ID_FIELD, a space is appended and sent before
                    // this group becomes one, so the two fields are separated by a character.
                    if (rtf.PrevField == ID_FIELD)
                    {
                        rtf.OutBuf += ' ';
                        rtf.OutBufLen += 1;
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    }
                    group[level].FieldId = ID_FIELD;
                    break;

                #endregion

                #region Character-Formatting Area

                case "plain":
                    // \plain resets character formatting through SetRtfFontDefault.
                    SetRtfFontDefault(rtf, group);
                    break;

                case "loch":
                    // CharType decides which font slot a later \f or \af fills: the low slot, the
                    // high slot, or the double-byte slot.
                    group[level].CharType = CHAR_TYPE_LOCH;
                    break;

                case "hich":
                    group[level].CharType = CHAR_TYPE_HICH;
                    break;

                case "dbch":
                    group[level].CharType = CHAR_TYPE_DBCH;
                    break;

                case "rtlch":
                    // \rtlch and \ltrch set both rtlch and CharFlow, and record on e that the
                    // document uses character flow. A later \lang then derives the flow again from
                    // the language.
                    group[level].rtlch = true;
                    group[level].CharFlow = CHAR_FLOW_RTL;
                    e.RtfUsesCharFlow = true;
                    break;

                case "ltrch":
                    group[level].rtlch = false;
                    group[level].CharFlow = CHAR_FLOW_LTR;
                    e.RtfUsesCharFlow = true;
                    break;

                case "f":
                case "af":
                    x = rtf.IntParam;
                    // g is the group holding the font table.
                    g = GetRtfGroup(rtf);
                    level = rtf.GroupLevel;
                    // Font numbers below RTFMAXFONT index g.font directly. Larger or negative
                    // numbers are searched from RTFMAXFONT upward for an in-use entry with that
                    // FontId. When nothing matches, n ends at g.MaxRtfFonts and nothing changes.
                    if (x >= 0 && x < RTFMAXFONT)
                        n = x;
                    else
                    {
                        for (n = RTFMAXFONT; n < g.MaxRtfFonts; n++)
                            if (g.font[n].InUse && g.font[n].FontId == x) break;
                    }
                    if (n < g.MaxRtfFonts)
                    {
                        // Under \dbch, only the double-byte face, family and character set change.
                        // Under \hich, only the high ones change.
                        if (group[level].CharType == CHAR_TYPE_DBCH)
                        {
                            group[level].TypeFaceDB = g.font[n].name;
                            group[level].FontFamilyDB = g.font[n].family;
                            group[level].CharSetDB = (byte)g.font[n].CharSet;
                        }
                        else if (group[level].CharType == CHAR_TYPE_LOCH)
                        {
                            group[level].TypeFace = g.font[n].name;
                            group[level].FontFamily = g.font[n].family;
                            group[level].CharSet = (byte)g.font[n].CharSet;
                            // Under \loch, a character set of 134, CHARSET_CHINESEBIG5 or
                            // CHARSET_SHIFTJIS is reset to 0. For example, \loch\f3 with font 3 in
                            // SHIFTJIS keeps the face but uses set 0.
                            switch (group[level].CharSet)
                            {
                                case 134:
                                case CHARSET_CHINESEBIG5:
                                case CHARSET_SHIFTJIS:
                                    group[level].CharSet = 0;
                                    break;
                            }
                        }
                        else if (group[level].CharType == CHAR_TYPE_HICH)
                        {
                            group[level].TypeFaceHi = g.font[n].name;
                            group[level].FontFamilyHi = g.font[n].family;
                            group[level].CharSetHi = (byte)g.font[n].CharSet;
                        }
                        else
                        {
                            // With no CharType chosen, \f sets all three font slots to the same
                            // face, and \af sets none of them.
                            if (RtfCmp(word, "f") == 0)
                            {
                                group[level].TypeFace = g.font[n].name;
                                group[level].FontFamily = g.font[n].family;
                                group[level].CharSet = (byte)g.font[n].CharSet;
                                group[level].TypeFaceHi = g.font[n].name;
                                group[level].FontFamilyHi = g.font[n].family;
                                group[level].CharSetHi = (byte)g.font[n].CharSet;
                                group[level].TypeFaceDB = g.font[n].name;
                                group[level].FontFamilyDB = g.font[n].family;
                                group[level].CharSetDB = (byte)g.font[n].CharSet;
                            }
                        }
                        group[level].CharMask |= CHAR_FORMAT_FONT;
                    }
                    break;

                case "fs":
                    level = rtf.GroupLevel;
                    // RTF gives font size in half-points, and the value is stored unchanged, so
                    // \fs24 means 12 points.
                    group[level].PointSize2 = rtf.IntParam;
                    group[level].CharMask |= CHAR_FORMAT_SIZE;
                    break;

                case "sscharaux":
                    level = rtf.GroupLevel;
                    // The auxiliary id is ignored in HTML mode and in groups whose FieldId is 2.
                    if (!e.HtmlMode && group[level].FieldId != 2)
                        group[level].AuxId = rtf.IntParam;
                    break;

                case "cf":
                    g = GetRtfGroup(rtf);
                    color = g.color;
                    level = rtf.GroupLevel;
                    // An empty parameter means colour 0. Indices outside 0 to e.MaxRtfColors - 1
                    // leave the colour unchanged.
                    if (rtf.param.Length == 0) rtf.IntParam = 0;
                    if (rtf.IntParam >= 0 && rtf.IntParam < e.MaxRtfColors)
                    {
                        group[level].TextColor = color[rtf.IntParam].color;
                        // Inside list tables, the auto colour becomes explicit black.
                        if (True(group[level].flags & (RTFLAG_LIST_TABLE | RTFLAG_LIST_OVERRIDE_TABLE)) && IsSameColor(group[level].TextColor, tc.CLR_AUTO))
                            group[level].TextColor = tc.CLR_BLACK;
                        group[level].CharMask |= CHAR_FORMAT_COLOR;
                    }
                    break;

                case "ulc":
                    g = GetRtfGroup(rtf);
                    color = g.color;
                    level = rtf.GroupLevel;
                    // The underline colour uses the same index rules as \cf, without list-table
                    // handling or a mask bit.
                    if (rtf.param.Length == 0) rtf.IntParam = 0;
                    if (rtf.IntParam >= 0 && rtf.IntParam < e.MaxRtfColors)
                    {
                        group[level].UlineColor = color[rtf.IntParam].color;
                    }
                    break;

                case "chbghoriz":
                case "chbgvert":
                case "chbgfdiag":
                case "chbgbdiag":
                case "chbgcross":
                case "chbgdcross":
                case "chbgdkhoriz":
                case "chbgdkvert":
                case "chbgdkfdiag":
                case "chbgdkbdiag":
                case "chbgdkcross":
                case "chbgdkdcross":
                    // All twelve pattern words map to a solid character background. The pattern
                    // colours come from \chcfpat and \chcbpat.
                    group[level].CharBkPat = PAT_SOLID;
                    break;

                case "chcfpat":
                case "chcbpat":
                    g = GetRtfGroup(rtf);
                    color = g.color;
                    level = rtf.GroupLevel;
                    if (rtf.param.Length == 0) rtf.IntParam = 0;
                    // These two words are bounded by the group's own colour count
                    // g.TotalRtfColors. \chcfpat sets the foreground and \chcbpat the background.
                    if (rtf.IntParam >= 0 && rtf.IntParam < g.TotalRtfColors)
                    {
                        if (RtfCmp(word, "chcfpat") == 0)
                            group[level].CharPatFC = color[rtf.IntParam].color;
                        else
                            group[level].CharPatBC = color[rtf.IntParam].color;
                    }
                    break;

                case "cb":
                case "highlight":
                    g = GetRtfGroup(rtf);
                    color = g.color;
                    level = rtf.GroupLevel;
                    if (rtf.param.Length == 0) rtf.IntParam = 0;
                    // Colour 0, or an empty parameter, gives the document's default text
                    // background. Indices 1 to TotalRtfColors - 1 take the table colour.
                    // CHAR_FORMAT_BACKGROUND is set in every case.
                    if (rtf.IntParam == 0)
                        group[level].TextBkColor = e.TextDefBkColor;
                    else if (rtf.IntParam >= 0 && rtf.IntParam < g.TotalRtfColors)
                        group[level].TextBkColor = color[rtf.IntParam].color;
                    group[level].CharMask |= CHAR_FORMAT_BACKGROUND;
                    break;

                case "b":
                    level = rtf.GroupLevel;
                    // A nonzero parameter turns bold on and 0 turns it off. Turning it off also
                    // records STYLE_BOLD in StyleOff, and StyleMask records that bold was given at
                    // all. An explicit \b0 can thus be told apart from a group that never
                    // mentioned bold.
                    if (True(True(rtf.IntParam)))
                        group[level].style |= STYLE_BOLD;
                    else
                    {
                        group[level].style &= ~STYLE_BOLD;
                        group[level].StyleOff |= STYLE_BOLD;
                    }
                    group[level].StyleMask |= STYLE_BOLD;
                    break;

                case "sshlink":
                    level = rtf.GroupLevel;
                    // The link style switches on and off without StyleOff or StyleMask entries.
                    if (True(True(rtf.IntParam)))
                        group[level].style |= STYLE_LINK;
                    else
                        group[level].style &= ~STYLE_LINK;
                    break;

                case "i":
                    level = rtf.GroupLevel;
                    if (True(rtf.IntParam))
                        group[level].style |= STYLE_ITAL;
                    else
                    {
                        group[level].style &= ~STYLE_ITAL;
                        group[level].StyleOff |= STYLE_ITAL;
                    }
                    group[level].StyleMask |= STYLE_ITAL;
                    break;

                case "v":
                    level = rtf.GroupLevel;
                    // Inside a \tc field, turning hidden on marks this group and every enclosing
                    // \tc group, as \tcl's walk does. Everywhere else, only this group changes, in
                    // either direction.
                    if (True(rtf.IntParam) && group[level].FieldId == ID_TC_FIELD)
                    {
                        for (k = level; k >= 0 && group[k].FieldId == ID_TC_FIELD; k--)
                            group[k].style |= STYLE_HIDDEN;
                    }
                    else
                    {
                        if (True(rtf.IntParam)) group[level].style |= STYLE_HIDDEN;
                        else group[level].style &= ~STYLE_HIDDEN;
                    }
                    group[level].StyleMask |= STYLE_HIDDEN;
                    break;

                case "dn":
                    level = rtf.GroupLevel;
                    // A literal "0" parameter removes the offset. A zero IntParam from a missing
                    // parameter uses DEF_OFFSET. The value is in half-points, so with 20 twips to
                    // a point, \dn6 gives -(120 / 2) = -60 twips.
                    if (rtf.param == "0") group[level].offset = 0;
                    else
                    {
                        if (rtf.IntParam == 0) rtf.IntParam = DEF_OFFSET;
                        group[level].offset = -PointsToTwips(rtf.IntParam) / 2;
                    }
                    break;

                case "sub":
                    level = rtf.GroupLevel;
                    // \sub and \super only add their bit, while \nosupersub clears both and marks
                    // both as given.
                    group[level].style |= STYLE_SUB;
                    group[level].StyleMask |= STYLE_SUB;
                    break;

                case "nosupersub":
                    group[level].style = tc.ResetUintFlag(ref group[level].style, STYLE_SUPER | STYLE_SUB);
                    group[level].StyleMask |= STYLE_SUPER | STYLE_SUB;
                    break;

                case "strike":
                    level = rtf.GroupLevel;
                    if (True(rtf.IntParam))
                        group[level].style |= STYLE_STRIKE;
                    else
                    {
                        group[level].style &= ~STYLE_STRIKE;
                        group[level].StyleOff |= STYLE_STRIKE;
                    }
                    group[level].StyleMask |= STYLE_STRIKE;
                    break;

                case "striked":
                    level = rtf.GroupLevel;
                    if (True(rtf.IntParam))
                        group[level].style |= STYLE_DBL_STRIKE;
                    else
                    {
                        group[level].style &= ~STYLE_DBL_STRIKE;
                        group[level].StyleOff |= STYLE_DBL_STRIKE;
                    }
                    group[level].StyleMask |= STYLE_DBL_STRIKE;
                    break;

                case "protect":
                    level = rtf.GroupLevel;
                    if (True(rtf.IntParam))
                        group[level].style |= STYLE_PROTECTED;
                    else
                    {
                        group[level].style &= ~STYLE_PROTECTED;
                        group[level].StyleOff |= STYLE_PROTECTED;
                    }
                    group[level].StyleMask |= STYLE_PROTECTED;
                    break;

                case "ul":
                case "uld":
                case "ulw":
                    level = rtf.GroupLevel;
                    if (True(rtf.IntParam))
                        group[level].style |= STYLE_ULINE;
                    else
                    {
                        group[level].style &= ~STYLE_ULINE;
                        group[level].StyleOff |= STYLE_ULINE;
                    }
                    group[level].StyleMask |= STYLE_ULINE;
                    break;

                case "uldb":
                    level = rtf.GroupLevel;
                    if (True(rtf.IntParam))
                        group[level].style |= STYLE_DBL_ULINE;
                    else
                    {
                        group[level].style &= ~STYLE_DBL_ULINE;
                        group[level].StyleOff |= STYLE_DBL_ULINE;
                    }
                    group[level].StyleMask |= STYLE_DBL_ULINE;
                    break;

                case "ulnone":
                    level = rtf.GroupLevel;
                    group[level].style &= ~(STYLE_ULINE | STYLE_DBL_ULINE);
                    group[level].StyleOff |= (STYLE_ULINE | STYLE_DBL_ULINE);
                    group[level].StyleMask |= (STYLE_ULINE | STYLE_DBL_ULINE);
                    break;

                case "expnd":
                    // The parameter is in quarter points. Multiplying by 20 and dividing by 4
                    // gives twips, so \expnd4 becomes 20 and \expnd-2 becomes -10.
                    group[level].expand = rtf.IntParam * 20 / 4;
                    break;

                case "expndtw":
                    // \expndtw is already in twips, so it is stored unchanged.
                    group[level].expand = rtf.IntParam;
                    break;

                case "charscalex":
                    // Scaling is kept as the difference from 100 percent, so \charscalex150 stores
                    // 50 and \charscalex100 stores 0.
                    group[level].CharScaleX = rtf.IntParam - 100;
                    break;

                case "up":
                    level = rtf.GroupLevel;
                    if (rtf.param == "0") group[level].offset = 0;
                    else
                    {
                        if (rtf.IntParam == 0) rtf.IntParam = DEF_OFFSET;
                        group[level].offset = PointsToTwips(rtf.IntParam) / 2;
                    }
                    break;

                case "super":
                    level = rtf.GroupLevel;
                    group[level].style |= STYLE_SUPER;
                    group[level].StyleMask |= STYLE_SUPER;
                    break;

                case "scaps":
                case "caps":
                    level = rtf.GroupLevel;
                    // n picks STYLE_SMALLCAPS for \scaps and STYLE_CAPS for \caps, and the usual
                    // on/off/mask pattern applies.
                    n = (RtfCmp(word, "scaps") == 0 ? STYLE_SMALLCAPS : STYLE_CAPS);
                    if (True(rtf.IntParam))
                        group[level].style |= n;
                    else
                    {
                        group[level].style &= ~n;
                        group[level].StyleOff |= n;
                    }
                    group[level].StyleMask |= n;
                    break;

                case "ssleftline":
                    level = rtf.GroupLevel;
                    if (True(rtf.IntParam))
                        group[level].style |= STYLE_LEFT_LINE;
                    else
                    {
                        group[level].style &= ~STYLE_LEFT_LINE;
                        group[level].StyleOff |= STYLE_LEFT_LINE;
                    }
                    group[level].StyleMask |= STYLE_LEFT_LINE;
                    break;

                case "tab":
                    // A tab skips the early flush, so TAB_CHAR joins the text around it in the
                    // buffer.
                    rtf.OutBuf += ChrW(TAB_CHAR);
                    rtf.OutBufLen += 1;
                    break;

                case "chpgn":
                    // Buffered text is sent first. Then a placeholder "1" is sent while FieldId is
                    // ID_PAGE_FIELD, and FieldId returns to ID_EMPTY so only that character
                    // carries the page field.
                    if (rtf.OutBufLen > 0)
                        if (!SendRtfText(rtf)) return WSTAT_MEM_LOW;
                    rtf.OutBuf = "1";
                    rtf.OutBufLen = 1;
                    rtf.group[level].FieldId = ID_PAGE_FIELD;
                    if (!SendRtfText(rtf)) return WSTAT_MEM_LOW;
                    rtf.group[level].FieldId = ID_EMPTY;
                    break;

                case "page":
                    // A page break is emitted only outside headers/footers and outside shapes. It
                    // is sent at once.
                    if (False(e.RtfInHdrFtr) && False(group[level].gflags & STYLE_RTF_SHAPE))
                    {
                        rtf.OutBuf += ChrW(PAGE_CHAR);
                        rtf.OutBufLen += 1;
                        if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    }
                    break;

                case "column":
                    // A column break is appended only outside tables, and it is not flushed here.
                    if (False(group[level].InTable))
                    {
                        rtf.OutBuf += ChrW(COLUMN_CHAR);
                        rtf.OutBufLen += 1;
                    }
                    break;

                case "zwnj":
                    // The zero-width non-joiner is appended and sent at once.
                    rtf.OutBuf += ChrW(ZWNJ_CHAR);
                    rtf.OutBufLen += 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    break;

                #endregion

                #region General Paragraph-Formatting Area

                case "par":
                case "line":
                case "lbr":
                    // \par appends e.ParaChar, while \line and \lbr append SOFT_RETURN_CHAR. These
                    // words skip the early flush, so the text before them goes out with the break
                    // character in one SendRtfText call.
                    if (RtfCmp(word, "par") == 0)
                        rtf.OutBuf += ChrW(e.ParaChar);
                    else
                    {
                        rtf.OutBuf += ChrW(SOFT_RETURN_CHAR);
                        // \lbr's parameter is held in CharId only while the break is sent, and it
                        // is cleared after the send.
                        if (RtfCmp(word, "lbr") == 0) group[level].CharId = rtf.IntParam;
                    }
                    rtf.OutBufLen += 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    group[level].CharId = 0;
                    break;

                case "pard":
                    // \pard returns paragraph formatting to defaults through SetRtfParaDefault.
                    SetRtfParaDefault(rtf, group);
                    break;

                case "ql":
                    level = rtf.GroupLevel;
                    // Each alignment word clears the other three alignment flags before setting
                    // its own, so exactly one remains. \qk is treated like \qj.
                    group[level].flags &= ~(PARA_ALIGN_RIGHT | PARA_ALIGN_CENTER | PARA_JUSTIFY);
                    group[level].flags |= PARA_ALIGN_LEFT;
                    break;

                case "qr":
                    level = rtf.GroupLevel;
                    group[level].flags &= ~(PARA_ALIGN_LEFT | PARA_ALIGN_CENTER | PARA_JUSTIFY);
                    group[level].flags |= PARA_ALIGN_RIGHT;
                    break;

                case "qc":
                    level = rtf.GroupLevel;
                    group[level].flags &= ~(PARA_ALIGN_LEFT | PARA_ALIGN_RIGHT | PARA_JUSTIFY);
                    group[level].flags |= PARA_ALIGN_CENTER;
                    break;

                case "rtlpar":
                    // \rtlpar sets RTL flow and also forces right alignment. \ltrpar changes only
                    // the flow.
                    group[level].flow = TFLOW_RTL;
                    group[level].flags &= ~(PARA_ALIGN_LEFT | PARA_ALIGN_CENTER | PARA_JUSTIFY);
                    group[level].flags |= PARA_ALIGN_RIGHT;
                    break;

                case "ltrpar":
                    group[level].flow = TFLOW_LTR;
                    break;

                case "qj":
                case "qk":
                    level = rtf.GroupLevel;
                    group[level].flags &= ~(PARA_ALIGN_LEFT | PARA_ALIGN_CENTER | PARA_ALIGN_RIGHT);
                    group[level].flags |= PARA_JUSTIFY;
                    break;

                case "fi":	// first indent
                    level = rtf.GroupLevel;
                    // Indents are stored in twips, unchanged.
                    group[level].FirstIndent = rtf.IntParam;
                    break;

                case "li":	// left indent
                    level = rtf.GroupLevel;
                    // \li sets both the plain and the flow left indent. A later \lin changes only
                    // the flow value; \ri and \rin pair the same way.
                    group[level].LeftIndentFlow = group[level].LeftIndent = rtf.IntParam;
                    break;

                case "ri":	// right indent
                    level = rtf.GroupLevel;
                    group[level].RightIndentFlow = group[level].RightIndent = rtf.IntParam;
                    // A right indent above 32000 is treated as 0 for both values.
                    if (group[level].RightIndent > 32000)
                    {
                        group[level].RightIndentFlow = group[level].RightIndent = 0;
                    }
                    break;

                case "lin":	// left indent in flow
                    level = rtf.GroupLevel;
                    group[level].LeftIndentFlow = rtf.IntParam;
                    break;

                case "rin":	// right indent in flow
                    level = rtf.GroupLevel;
                    group[level].RightIndentFlow = rtf.IntParam;
                    break;

                case "sb":
                    level = rtf.GroupLevel;
                    group[level].SpaceBefore = rtf.IntParam;
                    break;

                case "sbauto":
                    level = rtf.GroupLevel;
                    // Auto spacing applies only when \htmautsp turned it on and the parameter is
                    // 1. The space becomes 0 and RTF_DEF_SPACE_BEFORE marks it as default; \saauto
                    // does the same for space after.
                    if (e.UseHtmlAutoSpacing && rtf.IntParam == 1)
                    {
                        group[level].SpaceBefore = 0;
                        group[level].flags |= RTF_DEF_SPACE_BEFORE;
                    }
                    break;

                case "sa":
                    level = rtf.GroupLevel;
                    group[level].SpaceAfter = rtf.IntParam;
                    break;

                case "saauto":
                    level = rtf.GroupLevel;
                    if (e.UseHtmlAutoSpacing && rtf.IntParam == 1)
                    {
                        group[level].SpaceAfter = 0;
                        group[level].flags |= RTF_DEF_SPACE_AFTER;
                    }
                    break;

                case "sl":	// SpaceBetween
                    // \sl clears PARA_SPACE_100 and stores the value, and \sl1 is treated as 0.
                    // \slmult after it may turn the value into a percentage.
                    group[level].flags = tc.ResetUintFlag(ref group[level].flags, PARA_SPACE_100);
                    group[level].SpaceBetween = rtf.IntParam;
                    if (group[level].SpaceBetween == 1) group[level].SpaceBetween = 0;
                    break;

                case "slmult":
                    level = rtf.GroupLevel;
                    // With \slmult1, a SpaceBetween of FRAME_BORDER means single spacing:
                    // PARA_SPACE_100 is set with LineSpacing 0. A positive value becomes the
                    // percentage above single spacing, so \sl360\slmult1 gives (360 - 240) × 100 /
                    // 240 = 50.
                    if (rtf.IntParam == 1)
                    {
                        if (group[level].SpaceBetween == FRAME_BORDER)
                        {
                            group[level].flags |= PARA_SPACE_100;
                            group[level].LineSpacing = 0;
                        }
                        else if (group[level].SpaceBetween > 0)
                        {
                            group[level].LineSpacing = MulDiv(group[level].SpaceBetween - 240, 100, 240);
                            tc.ResetUintFlag(ref group[level].flags, PARA_SPACE_100);
                        }
                        group[level].SpaceBetween = 0;
                    }
                    break;

                case "keep":
                    level = rtf.GroupLevel;
                    // \keep and \keepn add PARA_KEEP and PARA_KEEP_NEXT to the group.
                    group[level].flags |= PARA_KEEP;
                    break;

                case "keepn":
                    level = rtf.GroupLevel;
                    group[level].flags |= PARA_KEEP_NEXT;
                    break;

                case "widowctrl":
                    // \widowctrl also sets rtf.SetWidowOrphan. \widctlpar only sets the group
                    // flag, and \nowidctlpar clears it.
                    rtf.SetWidowOrphan = true;
                    group[level].pflags |= PARA_ORPHANS;
                    break;

                case "widctlpar":
                    group[level].pflags |= PARA_ORPHANS;
                    break;

                case "ssparnw":
                    // \ssparnw adds PARA_AUTO_WIDTH and \pagebb adds PARA_PAGE_BREAK_BEFORE to the
                    // group's pflags.
                    group[level].pflags |= PARA_AUTO_WIDTH;
                    break;

                case "nowidctlpar":
                    group[level].pflags = tc.ResetUintFlag(ref group[level].pflags, PARA_ORPHANS);
                    break;

                case "pagebb":
                    group[level].pflags |= PARA_PAGE_BREAK_BEFORE;
                    break;

                case "outlinelevel":
                    // The outline level is stored unchanged.
                    group[level].OutlineLevel = rtf.IntParam;
                    break;

                case "pn":
                    k = ReadRtfBullet(rtf);
                    if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                    if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
                    break;

                case "listtable":
                    // The group is flagged RTFLAG_LIST_TABLE before the list reader runs. \cf and
                    // \chbrdr in this method test that flag.
                    group[level].flags |= RTFLAG_LIST_TABLE;
                    k = ReadRtfList(rtf);
                    if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                    if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
                    break;

                case "listoverridetable":
                    group[level].flags |= RTFLAG_LIST_OVERRIDE_TABLE;
                    k = ReadRtfListOr(rtf);
                    if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                    if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
                    // After the override table is read, rtf.ListRead is set and FixStyleList runs.
                    rtf.ListRead = true;
                    FixStyleList(rtf);
                    break;

                case "ls":
                    // \ls and \ilvl record the list override and level on the group.
                    group[level].RtfLs = rtf.IntParam;
                    break;

                case "ilvl":
                    group[level].ListLvl = rtf.IntParam;
                    break;

                case "listtext":
                    // \listtext groups are always skipped.
                    SkipRtfGroup(rtf);
                    break;

                case "chbrdr":
                    // A nonzero parameter outside list tables selects slot 13 and sets style bit
                    // 8192. Otherwise that bit is cleared and recorded in StyleOff.
                    if (True(rtf.IntParam) && False(group[level].flags & (RTFLAG_LIST_TABLE | RTFLAG_LIST_OVERRIDE_TABLE)))
                    {
                        group[level].BorderType = 13;
                        group[level].style |= 8192;
                    }
                    else
                    {
                        group[level].style &= ~8192;
                        group[level].StyleOff |= 8192;
                    }
                    break;

                case "box":
                    // Border slots used in this method: 0 to 3 paragraph top, bottom, left and
                    // right; 4 to 7 cell; 8 to 11 row; 12 box; 13 character; 14 to 17 page; 18
                    // between paragraphs.
                    group[level].BorderType = 12;
                    break;

                case "brdrt":
                    group[level].BorderType = 0;
                    break;

                case "brdrb":
                    group[level].BorderType = 1;
                    break;

                case "brdrl":
                    group[level].BorderType = 2;
                    break;

                case "brdrr":
                    group[level].BorderType = 3;
                    break;

                case "brdrbtw":
                    group[level].BorderType = 18;
                    break;

                case "brdrs":
                    // A single line applies to the selected slot. For a section slot, the
                    // section's BorderType becomes 0. Cell slots 4 to 7 get a width of 20, which
                    // \brdrw can replace.
                    x = group[level].BorderType;
                    group[level].CellBorderType = 0;
                    SetRtfParaBorders(ref group[level], x);
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        rtf.sect.BorderType = 0;
                    }
                    else if (x == 4)
                        group[level].BorderWidth[4] = 20;
                    else if (x == 5)
                        group[level].BorderWidth[5] = 20;
                    else if (x == 6)
                        group[level].BorderWidth[6] = 20;
                    else if (x == 7)
                        group[level].BorderWidth[7] = 20;
                    break;

                case "brdrnone":
                    // Each style word below records a CellBorderType and zeroes the slot's width.
                    // For section slots, SetRtfSectBorders runs and rtf.sect.BorderType gets the
                    // code written in that case.
                    x = group[level].BorderType;
                    group[level].CellBorderType = 8;
                    group[level].BorderWidth[x] = 0;
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        rtf.sect.BorderType = 8;
                    }
                    break;

                case "brdrsh":
                    x = group[level].BorderType;
                    group[level].CellBorderType = 3;
                    group[level].BorderWidth[x] = 0;
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        rtf.sect.BorderType = 3;
                    }
                    break;

                case "brdrtnthsg":
                case "brdrtnthmg":
                case "brdrtnthlg":
                    x = group[level].BorderType;
                    group[level].CellBorderType = 4;
                    group[level].BorderWidth[x] = 0;
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        rtf.sect.BorderType = 6;
                    }
                    break;

                case "brdrtnthtnsg":
                case "brdrtnthtnmg":
                case "brdrtnthtnlg":
                    x = group[level].BorderType;
                    group[level].CellBorderType = 7;
                    group[level].BorderWidth[x] = 0;
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        rtf.sect.BorderType = 7;
                    }
                    break;

                case "brdrthtnsg":
                case "brdrthtnmg":
                case "brdrthtnlg":
                    x = group[level].BorderType;
                    group[level].CellBorderType = 4;
                    group[level].BorderWidth[x] = 0;
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        rtf.sect.BorderType = 4;
                    }
                    break;

                case "brdrthtnthg":
                case "brdrthtnthmg":
                case "brdrthtnthlg":
                    x = group[level].BorderType;
                    group[level].CellBorderType = 5;
                    group[level].BorderWidth[x] = 0;
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        rtf.sect.BorderType = 5;
                    }
                    break;

                case "brdrth":
                    x = group[level].BorderType;
                    // A thick border sets PARA_BOLD_BORDER and width 50, and it leaves the section
                    // BorderType unchanged.
                    group[level].CellBorderType = 9;
                    SetRtfParaBorders(ref group[level], x);
                    group[level].flags |= PARA_BOLD_BORDER;
                    group[level].BorderWidth[x] = 50;
                    if (IsSectionBorder(x))
                        SetRtfSectBorders(ref group[level], x);
                    break;

                case "brdrw":
                    x = group[level].BorderType;
                    SetRtfParaBorders(ref group[level], x);
                    // Widths above 20 also set PARA_BOLD_BORDER.
                    if (rtf.IntParam > 20) group[level].flags |= PARA_BOLD_BORDER;
                    // Outside a row (e.RtfCurRowId 0), the width is taken as given, 0 included.
                    // Inside a row, 0 is stored only after \brdrnone (CellBorderType 8), so
                    // \brdrs\brdrw0 in a cell keeps the 20 set by \brdrs.
                    if (e.RtfCurRowId == 0) group[level].BorderWidth[x] = rtf.IntParam;
                    else
                    {
                        if (rtf.IntParam > 0) group[level].BorderWidth[x] = rtf.IntParam;
                        else if (group[level].CellBorderType == 8) group[level].BorderWidth[x] = 0;
                    }
                    if (IsSectionBorder(x))
                        SetRtfSectBorders(ref group[level], x);
                    break;

                case "brdrdb":
                    x = group[level].BorderType;
                    // Double and triple borders set PARA_DBL_BORDER and width 50. They differ in
                    // CellBorderType and section BorderType: 1 for double, 2 for triple.
                    group[level].CellBorderType = 1;	// dbl
                    SetRtfParaBorders(ref group[level], x);
                    group[level].flags |= PARA_DBL_BORDER;
                    group[level].BorderWidth[x] = 50;
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        rtf.sect.BorderType = 1;
                    }
                    break;

                case "brdrtriple":
                    x = group[level].BorderType;
                    group[level].CellBorderType = 2;	// trpl
                    SetRtfParaBorders(ref group[level], x);
                    group[level].flags |= PARA_DBL_BORDER;
                    group[level].BorderWidth[x] = 50;
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        rtf.sect.BorderType = 2;
                    }
                    break;

                case "brdrcf":
                    g = GetRtfGroup(rtf);
                    color = g.color;
                    // An empty parameter is colour 0, and an index outside 0 to e.MaxRtfColors - 1
                    // leaves the colours alone. The colour goes to the slot, to ParaBorderColor
                    // when PARA_BOX is set, and to the section border for section slots.
                    if (rtf.param.Length == 0) rtf.IntParam = 0;
                    x = group[level].BorderType;
                    if (rtf.IntParam >= 0 && rtf.IntParam < e.MaxRtfColors)
                        group[level].BorderColor[x] = color[rtf.IntParam].color;
                    SetRtfParaBorders(ref group[level], x);
                    if (True(group[level].flags & PARA_BOX) && rtf.IntParam >= 0 && rtf.IntParam < e.MaxRtfColors)
                        group[level].ParaBorderColor = color[rtf.IntParam].color;
                    if (rtf.param.Length == 0) rtf.IntParam = 0;
                    if (rtf.IntParam >= 0 && rtf.IntParam < e.MaxRtfColors)
                        group[level].BorderColor[x] = color[rtf.IntParam].color;
                    if (IsSectionBorder(x))
                    {
                        SetRtfSectBorders(ref group[level], x);
                        if (rtf.IntParam >= 0 && rtf.IntParam < e.MaxRtfColors)
                            rtf.sect.BorderColor = color[rtf.IntParam].color;
                    }
                    break;

                case "brsp":
                    level = rtf.GroupLevel;
                    x = group[level].BorderType;
                    SetRtfParaBorders(ref group[level], x);
                    // Border spacing goes into the slot and into BorderMargin.
                    group[level].BorderSpace[x] = rtf.IntParam;
                    group[level].BorderMargin = rtf.IntParam;
                    if (IsSectionBorder(x))
                        SetRtfSectBorders(ref group[level], x);
                    break;

                case "shading":
                    level = rtf.GroupLevel;
                    // The paragraph shading value is stored unchanged.
                    group[level].ParShading = rtf.IntParam;
                    break;

                case "cbpat":
                    g = GetRtfGroup(rtf);
                    color = g.color;
                    // \cbpat sets the paragraph background from the colour table. \cfpat also sets
                    // ParaBkColor and zeroes ParShading.
                    if (rtf.IntParam >= 0 && rtf.IntParam < e.MaxRtfColors)
                        group[level].ParaBkColor = color[rtf.IntParam].color;
                    break;

                case "cfpat":
                    g = GetRtfGroup(rtf);
                    color = g.color;
                    if (rtf.IntParam >= 0 && rtf.IntParam < e.MaxRtfColors)
                        group[level].ParaBkColor = color[rtf.IntParam].color;
                    group[level].ParShading = 0;
                    break;

                #endregion

                default:
                    // Reached only for words the switch does not name. Handling continues in the
                    // if/else chain after the switch.
                    found = true;
                    break;
            }
            // Every word handled by the switch ends here with WSTAT_OK.
            if (!found) return WSTAT_OK;

            #region Frame Control Area

            if (word == "phpg")
            {
                // Each frame positioning word first closes an open row when the group is not in a
                // table and rtf.TableInFrame is false, by zeroing the row, cell and last-cell-x
                // counters. It then sets FWRAP_AROUND and marks the group STYLE_RTF_FRM_H and
                // STYLE_RTF_FRM_V, which \vertalb, \vertalc and \shprslt test.
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                level = rtf.GroupLevel;
                group[level].FrmFlags |= (FHPOS_PAGE | FWRAP_AROUND);
                // HPageGroup records the level where page-relative horizontal placement began.
                group[level].HPageGroup = level;
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "pvpg")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].FrmFlags |= (FVPOS_PAGE | FWRAP_AROUND);
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "pvmrg")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].FrmFlags |= (FVPOS_MARGIN | FWRAP_AROUND);
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "posxr")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].FrmFlags |= (FHPOS_RIGHT | FWRAP_AROUND);
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "posxc")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].FrmFlags |= (FHPOS_CENTER | FWRAP_AROUND);
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "posyc")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].FrmFlags |= (FVPOS_CENTER | FWRAP_AROUND);
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "posyb")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].FrmFlags |= FWRAP_AROUND;
                group[level].FrmFlags2 |= FFLAGS2_BELOW;
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "posx" || word == "posnegx")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                // The horizontal position is stored raw in twips, and \posnegx allows negative
                // values. \posxi sets it to 0.
                group[level].ParaFrameInfo.x = rtf.IntParam;
                group[level].FrmFlags |= FWRAP_AROUND;
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "posxi")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].ParaFrameInfo.x = 0;
                group[level].FrmFlags |= FWRAP_AROUND;
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "posy" || word == "posnegy")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].ParaFrameInfo.y = rtf.IntParam;
                group[level].FrmFlags |= FWRAP_AROUND;
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "posyt")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].ParaFrameInfo.y = 0;
                group[level].FrmFlags |= FWRAP_AROUND;
                // A top-aligned frame becomes relative to the margin unless a \pvpg has already
                // made it page-relative.
                if (False(group[level].FrmFlags & FVPOS_PAGE))
                    group[level].FrmFlags |= FVPOS_MARGIN;
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "absw")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                group[level].ParaFrameInfo.width = rtf.IntParam;
                group[level].FrmFlags |= FWRAP_AROUND;
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "absh")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                // The height is stored as an absolute value, and a negative parameter also sets
                // FFLAGS_HEIGHT_CONST. \absh-720 therefore gives height 720 that does not grow.
                group[level].ParaFrameInfo.height = System.Math.Abs(rtf.IntParam);
                if (rtf.IntParam < 0)
                    group[level].FrmFlags |= FFLAGS_HEIGHT_CONST;
                group[level].FrmFlags |= FWRAP_AROUND;
                group[level].gflags |= (STYLE_RTF_FRM_H | STYLE_RTF_FRM_V);
            }

            else if (word == "dfrmtxtx")
            {
                if (False(group[level].InTable) && e.RtfCurRowId > 0 && rtf.TableInFrame == false)
                    e.RtfLastCellX = e.RtfCurCellId = e.RtfCurRowId = 0;
                // The distance from text is stored as an absolute value, and this word does not
                // mark the group as a frame.
                group[level].ParaFrameInfo.DistFromText = System.Math.Abs(rtf.IntParam);
            }

            else if (word == "nowrap")
            {
                group[level].FrmFlags |= FWRAP_NONE;
            }

            else if (word == "frmtxtblr" || word == "frmtxtbrl" || word == "frmtxtbrlv")
            {
                // Text direction in frames, and in drawing objects below, maps to a rotation of
                // 270 or 90 degrees.
                group[level].TextAngle = 270;
            }

            else if (word == "frmtxbtlr")
            {
                group[level].TextAngle = 90;
            }

            #endregion

            #region Draw Paragraph Area

            else if (word == "dptxbtlr")
            {
                group[level].TextAngle = 90;
            }

            else if (word == "dptxtbrl")
            {
                group[level].TextAngle = 270;
            }

            else if (word == "do")
            {
                // \do starts a drawing object and clears the current frame id. Most \dp words
                // below act only after a frame id becomes current (e.RtfParaFID > 0).
                group[level].gflags |= (STYLE_RTF_DP | STYLE_RTF_DP_FREE | STYLE_RTF_DO);
                rtf.flags |= RTFLAG_OBJECT;
                e.RtfParaFID = 0;
                group[level].TextAngle = 0;
            }

            else if (word == "dobxpage")
            {
                group[level].FrmFlags |= FHPOS_PAGE;
                group[level].HPageGroup = level;
            }

            else if (word == "dobypage")
            {
                group[level].FrmFlags |= FVPOS_PAGE;
            }

            else if (word == "dobymargin")
            {
                group[level].FrmFlags |= FVPOS_MARGIN;
            }

            else if (word == "dodhgt")
            {
                group[level].ParaFrameInfo.ZOrder = rtf.IntParam;
                // A z-order of 0 is stored as -1.
                if (group[level].ParaFrameInfo.ZOrder == 0)
                    group[level].ParaFrameInfo.ZOrder = -1;
            }

            else if (word == "dptxbxmar")
            {
                group[level].TextBoxMargin = rtf.IntParam;
            }

            else if (word == "dptxbx")
            {
                group[level].FrmFlags |= FFLAGS_TEXT_BOX;
                group[level].FrmFlags |= FWRAP_AROUND;
            }

            else if (word == "dpgroup")
            {
                group[level].gflags |= STYLE_RTF_DP_GROUP;
                // The drawing group depth is capped at 10. n = DpGroupCount - 1 indexes DpGroupX
                // and DpGroupY below.
                if (group[level].DpGroupCount < 10)
                    group[level].DpGroupCount += 1;
            }

            else if (word == "dpendgroup")
            {
                e.RtfParaFID = 0;
                // \dpendgroup clears the frame id, lowers the depth without going below 0, and
                // clears STYLE_RTF_DP_GROUP.
                if (group[level].DpGroupCount > 0)
                    group[level].DpGroupCount -= 1;
                group[level].gflags = tc.ResetUintFlag(ref group[level].gflags, STYLE_RTF_DP_GROUP);
            }

            else if (word == "dpline")
            {
                e.RtfParaFID = 0;
                group[level].gflags = tc.ResetUintFlag(ref group[level].gflags, STYLE_RTF_DP_GROUP);
                group[level].FrmFlags |= FFLAGS_LINE | FWRAP_AROUND;
                // A line object emits and sends e.ParaChar.
                rtf.OutBuf += ChrW(e.ParaChar);
                rtf.OutBufLen += 1;
                e.RtfParaFID = 0;
                if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                // The frame at e.RtfParaFID after the send gets x and ParaY of -1. That lets
                // \dpptx and \dppty tell their first point from their second. Width and height
                // start at 1.
                e.ParaFrame[e.RtfParaFID].ParaY = -1;
                e.ParaFrame[e.RtfParaFID].x = -1;
                e.ParaFrame[e.RtfParaFID].height = 1;
                e.ParaFrame[e.RtfParaFID].width = 1;
                e.ParaFrame[e.RtfParaFID].LineType = 0;
            }

            else if (word == "dprect")
            {
                e.RtfParaFID = 0;
                group[level].gflags = tc.ResetUintFlag(ref group[level].gflags, STYLE_RTF_DP_GROUP);
                group[level].FrmFlags |= FFLAGS_RECT | FWRAP_AROUND;
                // A rectangle only emits and sends e.ParaChar; its size comes from \dpx, \dpy,
                // \dpxsize and \dpysize.
                rtf.OutBuf += ChrW(e.ParaChar);
                rtf.OutBufLen += 1;
                if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
            }

            else if (word == "dptxbxtext")
            {
                e.RtfParaFID = 0;
                group[level].gflags |= STYLE_RTF_DP_TEXT;
                group[level].gflags = tc.ResetUintFlag(ref group[level].gflags, STYLE_RTF_DP_GROUP);
            }

            else if (word == "dpptx" && e.RtfParaFID > 0)
            {
                // The group's accumulated offset is added only when a drawing group exists and its
                // flag has already been cleared by \dpline, \dprect, \dptxbxtext or \dpendgroup.
                n = group[level].DpGroupCount - 1;
                if (n >= 0 && False(group[level].gflags & STYLE_RTF_DP_GROUP))
                    rtf.IntParam = rtf.IntParam + group[level].DpGroupX[n];
                // The first point sets x, and the second gives width = second - first: \dpptx100
                // then \dpptx400 gives x 100 and width 300. When \dppty has also given a height
                // (STYLE_RTF_DP_VALUE), LinePointsToRect receives both points.
                if (e.ParaFrame[e.RtfParaFID].x < 0)
                    e.ParaFrame[e.RtfParaFID].x = rtf.IntParam;
                else
                {
                    e.ParaFrame[e.RtfParaFID].width = rtf.IntParam - e.ParaFrame[e.RtfParaFID].x;
                    group[level].gflags |= STYLE_RTF_DP_DIMENSION;
                    if (True(group[level].gflags & STYLE_RTF_DP_VALUE))
                    {
                        LinePointsToRect(e.RtfParaFID, e.ParaFrame[e.RtfParaFID].x, e.ParaFrame[e.RtfParaFID].ParaY,
                            e.ParaFrame[e.RtfParaFID].x + e.ParaFrame[e.RtfParaFID].width,
                            e.ParaFrame[e.RtfParaFID].ParaY + e.ParaFrame[e.RtfParaFID].height);
                    }
                }
            }

            else if (word == "dppty" && e.RtfParaFID > 0)
            {
                n = group[level].DpGroupCount - 1;
                if (n >= 0 && False(group[level].gflags & STYLE_RTF_DP_GROUP))
                    rtf.IntParam = rtf.IntParam + group[level].DpGroupY[n];
                // \dppty mirrors \dpptx: the first call sets ParaY, and the second sets height and
                // MinHeight. Once the width is known, LinePointsToRect runs.
                if (e.ParaFrame[e.RtfParaFID].ParaY < 0)
                    e.ParaFrame[e.RtfParaFID].ParaY = rtf.IntParam;
                else
                {
                    e.ParaFrame[e.RtfParaFID].height = e.ParaFrame[e.RtfParaFID].MinHeight =
                        rtf.IntParam - e.ParaFrame[e.RtfParaFID].ParaY;
                    group[level].gflags |= STYLE_RTF_DP_VALUE;
                    if (True(group[level].gflags & STYLE_RTF_DP_DIMENSION))
                    {
                        LinePointsToRect(e.RtfParaFID, e.ParaFrame[e.RtfParaFID].x, e.ParaFrame[e.RtfParaFID].ParaY,
                            e.ParaFrame[e.RtfParaFID].x + e.ParaFrame[e.RtfParaFID].width,
                            e.ParaFrame[e.RtfParaFID].ParaY + e.ParaFrame[e.RtfParaFID].height);
                    }
                }
            }

            else if (word == "dpx")
            {
                n = group[level].DpGroupCount - 1;
                // Inside an open \dpgroup, the offset is stored, then the parent's offset is
                // added, so DpGroupX holds absolute values. Nested groups at 100 and 50 give 100
                // and 150.
                if (True(group[level].gflags & STYLE_RTF_DP_GROUP))
                {
                    if (n >= 0)
                        group[level].DpGroupX[n] = rtf.IntParam;
                    if (n - 1 >= 0)
                        group[level].DpGroupX[n] = group[level].DpGroupX[n] + group[level].DpGroupX[n - 1];
                }
                else if (e.RtfParaFID > 0)
                {
                    // Outside a group, a movable frame starts from 0, and inside groups it starts
                    // from the innermost offset. The parameter is then added. For
                    // FRMFLAG_PARENT_HREL frames, the section left margin in twips is subtracted
                    // once and the flag cleared.
                    if (True(e.ParaFrame[e.RtfParaFID].flags & FRMFLAG_MOVEABLE))
                        e.ParaFrame[e.RtfParaFID].x = 0;
                    if (n >= 0)
                        e.ParaFrame[e.RtfParaFID].x = group[level].DpGroupX[n];
                    e.ParaFrame[e.RtfParaFID].x += rtf.IntParam;
                    if (True(e.ParaFrame[e.RtfParaFID].flags & FRMFLAG_PARENT_HREL))
                    {
                        e.ParaFrame[e.RtfParaFID].x -= (int)InchesToTwips(rtf.sect.LeftMargin);
                        e.ParaFrame[e.RtfParaFID].flags = tc.ResetUintFlag(ref e.ParaFrame[e.RtfParaFID].flags, FRMFLAG_PARENT_HREL);
                    }
                }
            }

            else if (word == "dpy")
            {
                // \dpy mirrors \dpx for vertical offsets, without the margin adjustment.
                n = group[level].DpGroupCount - 1;
                if (True(group[level].gflags & STYLE_RTF_DP_GROUP))
                {
                    if (n >= 0)
                        group[level].DpGroupY[n] = rtf.IntParam;
                    if (n - 1 >= 0)
                        group[level].DpGroupY[n] = group[level].DpGroupY[n] + group[level].DpGroupY[n - 1];
                }
                else if (e.RtfParaFID > 0)
                {
                    if (True(e.ParaFrame[e.RtfParaFID].flags & FRMFLAG_MOVEABLE))
                        e.ParaFrame[e.RtfParaFID].ParaY = 0;
                    if (n >= 0)
                        e.ParaFrame[e.RtfParaFID].ParaY = group[level].DpGroupY[n];
                    e.ParaFrame[e.RtfParaFID].ParaY += rtf.IntParam;
                }
            }

            else if (word == "dpxsize" && e.RtfParaFID > 0)
            {
                level = rtf.GroupLevel;
                // An explicit width cancels FRMFLAG_KEEP_RATIO. \dpysize sets both height and
                // MinHeight.
                e.ParaFrame[e.RtfParaFID].width = rtf.IntParam;
                e.ParaFrame[e.RtfParaFID].flags = tc.ResetUintFlag(ref e.ParaFrame[e.RtfParaFID].flags, FRMFLAG_KEEP_RATIO);
            }

            else if (word == "dpysize" && e.RtfParaFID > 0)
            {
                level = rtf.GroupLevel;
                e.ParaFrame[e.RtfParaFID].height = e.ParaFrame[e.RtfParaFID].MinHeight = rtf.IntParam;
            }

            else if (word == "dplinehollow" && e.RtfParaFID > 0)
            {
                // A hollow line marks the group with STYLE_RTF_DP_NO_FILL. A positive \dplinew
                // then does not set the frame's FRMFLAG_NO_FILL.
                group[level].gflags |= STYLE_RTF_DP_NO_FILL;
            }

            else if (word == "dplinesolid" && e.RtfParaFID > 0)
            {
                e.ParaFrame[e.RtfParaFID].flags |= FRMFLAG_NO_FILL;
            }

            else if (word == "dplinedot" && e.RtfParaFID > 0)
            {
                // A dotted line sets FRMFLAG_NO_FILL and FRMFLAG_ALLOW_NO_BORDER on the frame.
                e.ParaFrame[e.RtfParaFID].flags |= (FRMFLAG_NO_FILL | FRMFLAG_ALLOW_NO_BORDER);
            }

            else if (word == "dplinew" && e.RtfParaFID > 0)
            {
                e.ParaFrame[e.RtfParaFID].LineWdth = rtf.IntParam;
                if (rtf.IntParam > 0 && False(group[level].gflags & STYLE_RTF_DP_NO_FILL))
                    e.ParaFrame[e.RtfParaFID].flags |= FRMFLAG_NO_FILL;
            }

            else if (word == "dplinecor" && e.RtfParaFID > 0)
            {
                // Each component word replaces one channel and keeps the other two, so \dplinecor,
                // \dplinecog and \dplinecob build the line colour in three steps. The \dpfillbgc*
                // words do the same for BackColor.
                Color tmp = e.ParaFrame[e.RtfParaFID].LineColor;
                e.ParaFrame[e.RtfParaFID].LineColor = ToColor(rtf.IntParam, tmp.G, tmp.B);
            }

            else if (word == "dplinecog" && e.RtfParaFID > 0)
            {
                Color tmp = e.ParaFrame[e.RtfParaFID].LineColor;
                e.ParaFrame[e.RtfParaFID].LineColor = ToColor(tmp.R, rtf.IntParam, tmp.B);
            }

            else if (word == "dplinecob" && e.RtfParaFID > 0)
            {
                Color tmp = e.ParaFrame[e.RtfParaFID].LineColor;
                e.ParaFrame[e.RtfParaFID].LineColor = ToColor(tmp.R, tmp.G, rtf.IntParam);
            }

            else if (word == "dpfillbgcr" && e.RtfParaFID > 0)
            {
                Color tmp = e.ParaFrame[e.RtfParaFID].BackColor;
                e.ParaFrame[e.RtfParaFID].BackColor = ToColor(rtf.IntParam, tmp.G, tmp.B);
            }

            else if (word == "dpfillbgcg" && e.RtfParaFID > 0)
            {
                Color tmp = e.ParaFrame[e.RtfParaFID].BackColor;
                e.ParaFrame[e.RtfParaFID].BackColor = ToColor(tmp.R, rtf.IntParam, tmp.B);
            }

            else if (word == "dpfillbgcb" && e.RtfParaFID > 0)
            {
                Color tmp = e.ParaFrame[e.RtfParaFID].BackColor;
                e.ParaFrame[e.RtfParaFID].BackColor = ToColor(tmp.R, tmp.G, rtf.IntParam);
            }

            else if (word == "dpfillbggray" && e.RtfParaFID > 0)
            {
                // Gray level p maps to 255 - p × 255 / 200. So 0 gives 255, 100 gives 255 - 127 =
                // 128, and 200 gives 0.
                x = 255 - rtf.IntParam * 255 / 200;
                e.ParaFrame[e.RtfParaFID].BackColor = ToColor(x, x, x);
            }

            else if (word == "dpfillpat" && e.RtfParaFID > 0)
            {
                // The fill pattern is stored unchanged.
                e.ParaFrame[e.RtfParaFID].FillPattern = rtf.IntParam;
            }

            #endregion

            #region Tab Area

            else if (word == "tqr")
            {
                // The tab type and leader words only set a pending type or flag: \tldot 1, \tlhyph
                // 2, \tlul 4. The next \tx takes them and resets both to 0, the default type.
                rtf.CurTabType = TAB_TYPE_RIGHT;
            }

            else if (word == "tqdec")
            {
                rtf.CurTabType = TAB_TYPE_DEC;
            }

            else if (word == "tqc")
            {
                rtf.CurTabType = TAB_TYPE_CENTERED;
            }

            else if (word == "tldot")
            {
                rtf.CurTabFlags = 1;
            }

            else if (word == "tlhyph")
            {
                rtf.CurTabFlags = 2;
            }

            else if (word == "tlul")
            {
                rtf.CurTabFlags = 4;
            }

            else if (word == "tx")
            {
                level = rtf.GroupLevel;
                n = group[level].tab.count;
                // Once MAXTAB stops are stored, new stops are dropped.
                if (n < MAXTAB)
                {
                    // A stop at the same position with the same type is not added again; leader
                    // flags are not compared.
                    for (k = 0; k < n; k++)
                        if (group[level].tab.pos[k] == rtf.IntParam && group[level].tab.type[k] == rtf.CurTabType) break;
                    if (k == n)		// if no dups
                    {
                        group[level].tab.pos[n] = rtf.IntParam;
                        group[level].tab.type[n] = rtf.CurTabType;
                        group[level].tab.flags[n] = rtf.CurTabFlags;
                        group[level].tab.count += 1;
                    }
                }
                // The pending type and flags are cleared even when the stop was dropped.
                rtf.CurTabType = 0;
                rtf.CurTabFlags = 0;
            }

            #endregion

            #region Table Area

            else if (word == "sssubtable")
            {
                x = group[level].level;
                // RTFLAG1_SSNEST makes later \intbl words keep the level SetRtfTblLevel set here.
                rtf.flags1 |= RTFLAG1_SSNEST;
                SetRtfTblLevel(rtf, level, x + 1, x);
            }

            else if (word == "itap")
            {
                n = rtf.IntParam;
                // found is reused as a temporary. Inside note groups, \itap is ignored.
                found = True(group[level].style & (STYLE_NOTE_DEFINED | STYLE_NOTE_TEXT));
                if (!found)
                {
                    // The depth is e.RtfInitLevel plus the parameter, with a negative parameter
                    // counted as 0. It is one less when no table is being embedded and the current
                    // cell is not the initial one. For example, an init level of 0 with \itap2
                    // gives 2, or 1.
                    if (n < 0) n = 0;
                    group[level].level = e.RtfInitLevel + n;
                    if (!rtf.EmbedTable && e.RtfCurCellId != e.RtfInitCellId)
                        group[level].level--;
                }
            }

            else if (word == "nonesttables")
            {
                // \nonesttables groups are always skipped.
                SkipRtfGroup(rtf);
            }

            else if (word == "nesttableprops")
            {
                group[level].gflags |= STYLE_RTF_NEST;
                // STYLE_RTF_NEST is set in every case. The level goes up by one only when it is 1
                // or less, or when RTF3_NEST already marks this group.
                if (group[level].level <= 1 || True(group[level].gflags2 & RTF3_NEST))
                {
                    group[level].level += 1;
                    group[level].gflags2 |= RTF3_NEST;
                }
            }

            else if (word == "trowd")
            {
                // On failure, BeginRtfTable's status in k is returned.
                if (!BeginRtfTable(rtf, group, level, out k)) return k;
            }

            else if ((word == "row" || word == "nestrow") && False(rtf.flags & RTFLAG_NO_ROW_CELL))
            {
                // \row and \nestrow are ignored after \sstblend has set RTFLAG_NO_ROW_CELL.
                group[level].InTable = true;
                // Unless a column is being pasted into a row already flagged LFLAG_RTF_ROW, the
                // row's preferred width is set and ROW_CHAR is sent.
                if (!rtf.PastingColumn || False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    SetRowPrefWidth(rtf, e.RtfCurRowId);
                    rtf.OutBuf += ChrW(ROW_CHAR);
                    rtf.OutBufLen += 1;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                }

                k = e.RtfCurRowId;
                // The row border mask is rebuilt from slots 8 to 11: bit 1 top, 2 bottom, 4 left,
                // 8 right. The widths go to BorderWidth[0] to [3]. Only \trbrdrb gives border 2
                // and copies slot 9.
                e.TableRow[k].border = 0;
                if (True(group[level].BorderWidth[8])) e.TableRow[k].border |= 1;
                if (True(group[level].BorderWidth[9])) { e.TableRow[k].border |= 2; }
                if (True(group[level].BorderWidth[10])) { e.TableRow[k].border |= 4; }
                if (True(group[level].BorderWidth[11])) { e.TableRow[k].border |= 8; }
                if (True(e.TableRow[k].border & 0x01)) e.TableRow[k].BorderWidth[0] = group[level].BorderWidth[8];
                if (True(e.TableRow[k].border & 0x02)) e.TableRow[k].BorderWidth[1] = group[level].BorderWidth[9];
                if (True(e.TableRow[k].border & 0x04)) e.TableRow[k].BorderWidth[2] = group[level].BorderWidth[10];
                if (True(e.TableRow[k].border & 0x08)) e.TableRow[k].BorderWidth[3] = group[level].BorderWidth[11];
                // If CopyRtfRow fails, the method returns WSTAT_TBL_FULL.
                if (!CopyRtfRow(rtf, group, level)) return WSTAT_TBL_FULL;
                e.TableAux[e.RtfCurRowId].flags = tc.ResetUintFlag(ref e.TableAux[e.RtfCurRowId].flags, ROWAUX_BORDER_ATTR);
                rtf.SkipSpaces = false;
            }

            else if (word == "intbl")
            {
                // A nonzero parameter puts the group in a table. Unless \sssubtable set
                // RTFLAG1_SSNEST, the level becomes e.RtfInitLevel + 1, or e.RtfInitLevel when not
                // embedding. \intbl0 leaves the table.
                if (True(rtf.IntParam))
                {
                    group[level].InTable = true;
                    rtf.SkipSpaces = false;

                    if (False(rtf.flags1 & RTFLAG1_SSNEST))
                    {
                        group[level].level = e.RtfInitLevel + 1;
                        if (!rtf.EmbedTable)
                            group[level].level--;
                    }
                    if (!rtf.EmbedTable) rtf.InitialCell = 0;
                }
                else group[level].InTable = false;
            }

            else if (word == "sstrid")
            {
                // The row id is applied only to a row not flagged LFLAG_RTF_ROW. If another such
                // row already has the id, 0 is stored instead.
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    k = rtf.IntParam;
                    for (n = 1; n < e.TotalTableRows; n++)
                        if (True(e.TableRow[n].flags & LFLAG_RTF_ROW) && e.TableRow[n].id == k)
                        {
                            k = 0;
                            break;
                        }
                    e.TableRow[e.RtfCurRowId].id = k;
                }
            }

            else if (word == "trhdr")
            {
                // The row words below change the current row only while e.RtfCurRowId is above 0
                // and the row is not flagged LFLAG_RTF_ROW.
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                    e.TableRow[e.RtfCurRowId].flags |= LFLAG_HEADER_ROW;
            }

            else if (word == "trkeep")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                    e.TableRow[e.RtfCurRowId].flags |= LFLAG_NO_OVERLAP;
            }

            else if (word == "trautofit")
            {
                // A nonzero \trautofit sets LFLAG_HDR_FTR, the same flag \trftswidth1 sets.
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW) && rtf.IntParam != 0)
                    e.TableRow[e.RtfCurRowId].flags |= LFLAG_HDR_FTR;
            }

            else if (word == "trwwidth")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    e.TableRow[e.RtfCurRowId].PrefWidth = rtf.IntParam;
                }
            }

            else if (word == "trftswidth")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    // Both width flags are cleared first. Then 1 sets LFLAG_HDR_FTR and 3 sets
                    // LFLAG_PERCENT_W; other values leave both clear.
                    e.TableRow[e.RtfCurRowId].flags = tc.ResetUintFlag(ref e.TableRow[e.RtfCurRowId].flags, LFLAG_HDR_FTR | LFLAG_PERCENT_W);
                    if (rtf.IntParam == 1) e.TableRow[e.RtfCurRowId].flags |= LFLAG_HDR_FTR;
                    else if (rtf.IntParam == 3) e.TableRow[e.RtfCurRowId].flags |= LFLAG_PERCENT_W;
                }
            }

            else if (word == "trgaph")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                    e.TableRow[e.RtfCurRowId].CellMargin = rtf.IntParam;
            }

            else if (word == "trpaddl")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    // A padding value is taken only when the pad is not -2 and the row's band
                    // matches the group's \irowband. A \trpaddf* word with 0 stores -2 and blocks
                    // later values for that side.
                    if (e.TableRow[e.RtfCurRowId].LeftPad != -2 && e.TableAux[e.RtfCurRowId].RowBand == group[level].RowBand)
                        e.TableRow[e.RtfCurRowId].LeftPad = rtf.IntParam;
                }
            }

            else if (word == "trpaddfl")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    if (rtf.IntParam == 0) e.TableRow[e.RtfCurRowId].LeftPad = -2;
                }
            }

            else if (word == "trpaddr")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    if (e.TableRow[e.RtfCurRowId].RightPad != -2 && e.TableAux[e.RtfCurRowId].RowBand == group[level].RowBand)
                        e.TableRow[e.RtfCurRowId].RightPad = rtf.IntParam;
                }
            }

            else if (word == "trpaddfr")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    if (rtf.IntParam == 0) e.TableRow[e.RtfCurRowId].RightPad = -2;
                }
            }

            else if (word == "trpaddt")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    if (e.TableRow[e.RtfCurRowId].TopPad != -2 && e.TableAux[e.RtfCurRowId].RowBand == group[level].RowBand)
                        e.TableRow[e.RtfCurRowId].TopPad = rtf.IntParam;
                }
            }

            else if (word == "trpaddft")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    if (rtf.IntParam == 0) e.TableRow[e.RtfCurRowId].TopPad = -2;
                }
            }

            else if (word == "trpaddb")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    if (e.TableRow[e.RtfCurRowId].BotPad != -2 && e.TableAux[e.RtfCurRowId].RowBand == group[level].RowBand)
                        e.TableRow[e.RtfCurRowId].BotPad = rtf.IntParam;
                }
            }

            else if (word == "trpaddfb")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    if (rtf.IntParam == 0) e.TableRow[e.RtfCurRowId].BotPad = -2;
                }
            }

            else if (word == "irowband")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    // The group always takes the band. The row takes it only while its band is
                    // still -2.
                    group[level].RowBand = rtf.IntParam;
                    if (e.TableAux[e.RtfCurRowId].RowBand == -2)
                        e.TableAux[e.RtfCurRowId].RowBand = rtf.IntParam;
                }
            }

            else if (word == "trqr")
            {
                // \trqr and \trqc add right or centre cell alignment to the row.
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                    e.TableRow[e.RtfCurRowId].flags |= LFLAG_CELL_ALIGN_RIGHT;
            }

            else if (word == "trqc")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                    e.TableRow[e.RtfCurRowId].flags |= LFLAG_CELL_ALIGN_CENTER;
            }

            else if (word == "trleft")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                {
                    x = rtf.IntParam;
                    // Unless TFLAG4_UPDATE_PAGE_COLUMNS is set, a negative left edge becomes
                    // AddedIndent with indent 0, and AddedIndent is zeroed when e.RtfInput is 2 or
                    // more. So \trleft-108 gives AddedIndent 108.
                    if (x < 0 && False(e.TerFlags4 & TFLAG4_UPDATE_PAGE_COLUMNS))
                    {
                        e.TableRow[e.RtfCurRowId].AddedIndent = -x;
                        x = 0;
                        if (!(e.RtfInput < 2)) e.TableRow[e.RtfCurRowId].AddedIndent = 0;
                    }
                    e.TableRow[e.RtfCurRowId].indent = x;
                }
                // PrevCellX takes the raw parameter even when no row is current.
                rtf.PrevCellX = rtf.IntParam;
            }

            else if (word == "trrh")
            {
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                    e.TableRow[e.RtfCurRowId].MinHeight = rtf.IntParam;
            }

            else if (word == "trbrdrt")
            {
                // Row border words select slots 8 to 11 with a default width of one screen pixel
                // in twips, which a following \brdrw replaces.
                group[level].BorderType = 8;
                group[level].BorderWidth[8] = ScrToTwipsY(1);
            }

            else if (word == "trbrdrb")
            {
                group[level].BorderType = 9;
                group[level].BorderWidth[9] = ScrToTwipsY(1);
            }

            else if (word == "trbrdrl")
            {
                group[level].BorderType = 10;
                group[level].BorderWidth[10] = ScrToTwipsX(1);
            }

            else if (word == "trbrdrr")
            {
                group[level].BorderType = 11;
                group[level].BorderWidth[11] = ScrToTwipsX(1);
            }

            else if (word == "rtlrow")
            {
                // Row direction is kept on the reader for cells and on the current row.
                rtf.CellFlow = TFLOW_RTL;
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                    e.TableRow[e.RtfCurRowId].flow = TFLOW_RTL;
            }

            else if (word == "ltrrow")
            {
                rtf.CellFlow = TFLOW_LTR;
                if (e.RtfCurRowId > 0 && False(e.TableRow[e.RtfCurRowId].flags & LFLAG_RTF_ROW))
                    e.TableRow[e.RtfCurRowId].flow = TFLOW_LTR;
            }

            else if (word == "ssdelcell" || word == "sswholetablerows")
            {
                // These words end column pasting and clear the insert-before and insert-after cell
                // counts. \ssdelcell also stops table embedding.
                rtf.InitTblCol = -1;
                rtf.PastingColumn = false;
                if (word == "ssdelcell") rtf.EmbedTable = false;
                rtf.InsertBefCell = rtf.InsertAftCell = 0;
            }

            else if (word == "sstblend") // end of table
            {
                // After this, \row, \nestrow, \cell and \nestcell no longer match their branches
                // and reach the final else.
                if (True(rtf.flags & RTFLAG_TABLE)) rtf.flags |= RTFLAG_NO_ROW_CELL;
            }

            else if (word == "clpadt")
            {
                // Each \clpadf* word with parameter 0 stores -2 in the same field its \clpad*
                // partner writes. After that, the partner's value is no longer taken.
                if (group[level].ClLeftPad != -2)
                    group[level].ClLeftPad = rtf.IntParam;
            }

            else if (word == "clpadft")
            {
                if (rtf.IntParam == 0) group[level].ClLeftPad = -2;
            }

            else if (word == "clpadl")
            {
                if (group[level].ClTopPad != -2)
                    group[level].ClTopPad = rtf.IntParam;
            }

            else if (word == "clpadfl")
            {
                if (rtf.IntParam == 0) group[level].ClTopPad = -2;
            }

            else if (word == "clpadr")
            {
                if (group[level].ClRightPad != -2)
                    group[level].ClRightPad = rtf.IntParam;
            }

            else if (word == "clpadfr")
            {
                if (rtf.IntParam == 0) group[level].ClRightPad = -2;
            }

            else if (word == "clpadb")
            {
                if (group[level].ClBotPad != -2)
                    group[level].ClBotPad = rtf.IntParam;
            }

            else if (word == "clpadfb")
            {
                if (rtf.IntParam == 0) group[level].ClBotPad = -2;
            }

            else if (word == "clwwidth")
            {
                // The cell's preferred width and its unit type are stored unchanged.
                group[level].clwWidth = rtf.IntParam;
            }

            else if (word == "clftswidth")
            {
                group[level].clftsWidth = rtf.IntParam;
            }

            else if (word == "cellx")
            {
                // If CreateRtfCell fails, the method returns WSTAT_TBL_FULL.
                if (!CreateRtfCell(rtf, group, level)) return WSTAT_TBL_FULL;
            }

            else if (word == "clmrg")
            {
                // Merge flags are kept on the reader; \clmrg goes in rtf.flags and \clvmrg in
                // rtf.flags1.
                rtf.flags |= RTFLAG_CELL_MERGE_RIGHT;
            }

            else if (word == "clvmrg")
            {
                rtf.flags1 |= RTFLAG1_CELL_MERGE_DOWN;
            }

            else if ((word == "cell" || word == "nestcell") && False(rtf.flags & RTFLAG_NO_ROW_CELL))
            {
                // When the current cell was already closed (CLAUX_RTF_CELL), SetRtfTableInfo first
                // runs on the group.
                if (e.RtfCurCellId > 0 && True(e.CellAux[e.RtfCurCellId].flags & CLAUX_RTF_CELL))
                    SetRtfTableInfo(ref group[level]);
                k = e.RtfCurCellId;
                // For text in a table with no current row but an open one, the open row, cell and
                // last cell x are restored.
                if (group[level].InTable && e.RtfCurRowId <= 0 && rtf.OpenRowId > 0)
                {
                    e.RtfCurRowId = rtf.OpenRowId;
                    e.RtfCurCellId = k = rtf.OpenCellId;
                    e.RtfLastCellX = rtf.OpenLastCellX;
                }
                    
                // e.CellChar is sent, and the current cell is flagged CLAUX_RTF_CELL.
                rtf.OutBuf += ChrW(e.CellChar);
                rtf.OutBufLen += 1;
                if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                if (e.RtfCurCellId > 0)
                    e.CellAux[e.RtfCurCellId].flags |= CLAUX_RTF_CELL;
            }

            else if (word == "clvertalt")
            {
                // \clvertalt clears both alignment flags. \clvertalc and \clvertalb only add their
                // own flag.
                group[level].CellFlags = tc.ResetUintFlag(ref group[level].CellFlags, CELL_CENTER | CELL_BOTTOM);
            }

            else if (word == "clvertalc")
            {
                group[level].CellFlags |= CELL_CENTER;
            }

            else if (word == "clvertalb")
            {
                group[level].CellFlags |= CELL_BOTTOM;
            }

            else if (word == "ssclvertalbs")
            {
                group[level].CellFlags |= CELL_SS_ALIGN_BOTTOM;
            }

            else if (word == "clbrdrt")
            {
                // Cell border words select slots 4 to 7 and zero the width until \brdrs or \brdrw
                // sets it.
                group[level].BorderType = 4;
                group[level].BorderWidth[4] = 0;
            }

            else if (word == "clbrdrb")
            {
                group[level].BorderType = 5;
                group[level].BorderWidth[5] = 0;
            }

            else if (word == "clbrdrl")
            {
                group[level].BorderType = 6;
                group[level].BorderWidth[6] = 0;
            }

            else if (word == "clbrdrr")
            {
                group[level].BorderType = 7;
                group[level].BorderWidth[7] = 0;
            }

            else if (word == "clshdng")
            {
                // Cell shading is divided by 100 in integer steps, so \clshdng2500 gives 25.
                group[level].CellShading = rtf.IntParam / 100;
            }

            else if (word == "clcfpat" || word == "clcbpat")
            {
                // An index outside 0 to e.MaxRtfColors - 1 is ignored. An auto background becomes
                // white, and CELL_PATTERN_CLR marks the cell.
                if (rtf.IntParam >= 0 && rtf.IntParam < e.MaxRtfColors)
                {
                    g = GetRtfGroup(rtf);
                    color = g.color;
                    if (RtfCmp(word, "clcfpat") == 0)
                        group[level].CellPatFC = color[rtf.IntParam].color;
                    else
                    {
                        group[level].CellPatBC = color[rtf.IntParam].color;
                        if (IsSameColor(group[level].CellPatBC, tc.CLR_AUTO))
                            group[level].CellPatBC = tc.CLR_WHITE;
                    }
                    group[level].CellFlags |= CELL_PATTERN_CLR;
                }
            }
            
            else if (word == "sscolspan")
            {
                // The column span is stored unchanged.
                group[level].CellColSpan = rtf.IntParam;
            }

            else if (word == "cltxbtlr" || word == "cltxbtrl")
            {
                // Cell text direction maps to 90 or 270 degrees.
                group[level].TextAngle = 90;
            }

            else if (word == "cltxtblr" || word == "cltxtbrl")
            {
                group[level].TextAngle = 270;
            }

            #endregion

            #region General Non-Table Field Area

            else if (word == "bkmkstart")
            {
                // Bookmark, tag, field and form field groups go to their readers. Only memory and
                // table-full statuses stop processing.
                k = ReadRtfBookmark(rtf);
                if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
            }

            else if (word == "sstag")
            {
                k = ReadRtfTag(rtf);
                if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
            }

            else if (word == "field")
            {
                k = ReadRtfField(rtf);
                if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
            }

            else if (word == "fldrslt")
            {
                // The field result is kept as ID_TEXT_FIELD text only when RTF3_SHOW_FIELD_RESULT
                // is set on the group; otherwise it is skipped.
                if (True(group[level].gflags & RTF3_SHOW_FIELD_RESULT))
                    group[level].FieldId = ID_TEXT_FIELD;
                else SkipRtfGroup(rtf);
            }

            else if (word == "formfield")
            {
                k = ReadRtfFormField(rtf);
                if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
            }

            else if (word == "footnote")
            {
                // The note group gets STYLE_FOOTNOTE without STYLE_RTF_REST, and RTF2_NOTE is set.
                group[level].style |= STYLE_FOOTNOTE;
                group[level].style = tc.ResetUintFlag(ref group[level].style, STYLE_RTF_REST);
                rtf.flags2 |= RTF2_NOTE;
            }

            else if (word == "ftnalt")
            {
                group[level].style |= STYLE_RTF_ENDNOTE;
                rtf.flags2 |= RTF2_NOTE;
                // When the note just numbered by \chftn was counted as a footnote (RTF2_FOOTNOTE),
                // it becomes an endnote. FootnoteNo goes down and EndnoteNo up, so footnote 3
                // becomes the next endnote number.
                if (True(rtf.flags2 & RTF2_FOOTNOTE)) // change current note to endnote
                {
                    rtf.FootnoteNo--;
                    rtf.EndnoteNo++;
                    FmtRtfFootnoteNbr(rtf, out string NoteNbr, rtf.EndnoteNo, e.EndnoteNumFmt);
                    // The first character of the new number becomes the group's marker, and the
                    // rest goes to e.FootnoteRest. A one-character line at rtf.InsLine gets the
                    // new first character.
                    group[level].EndnoteMarker = NoteNbr[0];
                    if (NoteNbr.Length > 1) e.FootnoteRest = NoteNbr.Substring(1); else e.FootnoteRest = "";
                    if (rtf.InsLine >= 0 && rtf.InsLine < e.TotalLines && e.text[rtf.InsLine].len == 1)
                        e.text[rtf.InsLine].txt[0] = NoteNbr[0];
                    rtf.flags2 = tc.ResetUintFlag(ref rtf.flags2, RTF2_FOOTNOTE);
                }
            }

            else if (word == "chftn") // marks position of the footnote number
            {
                // For a body reference, the next footnote number is sent with RTF2_FTN_NBR set
                // only during the send. If FootnoteRest is non-empty afterwards, the group gets
                // STYLE_RTF_REST. RTF2_FOOTNOTE records the reference for \ftnalt.
                if (False(group[level].style & STYLE_FOOTNOTE))
                {
                    rtf.FootnoteNo++;
                    FmtRtfFootnoteNbr(rtf, out string NoteNbr, rtf.FootnoteNo, e.FootnoteNumFmt);
                    rtf.OutBuf += NoteNbr;
                    rtf.OutBufLen = rtf.OutBuf.Length;
                    e.FootnoteRest = "";
                    rtf.flags2 |= RTF2_FTN_NBR;
                    if (!SendRtfText(rtf)) return WSTAT_WRITE_ERR;
                    rtf.flags2 = tc.ResetUintFlag(ref rtf.flags2, RTF2_FTN_NBR);
                    if (e.FootnoteRest.Length > 0)
                        group[level].style |= STYLE_RTF_REST;
                    rtf.flags2 |= RTF2_FOOTNOTE;
                }
                else
                {
                    // Inside note text, the current number is appended but not sent. It is an
                    // endnote number when STYLE_RTF_ENDNOTE is set, and the counters do not
                    // change.
                    string NoteNbr;
                    if (True(group[level].style & STYLE_RTF_ENDNOTE))
                        FmtRtfFootnoteNbr(rtf, out NoteNbr, rtf.EndnoteNo, e.EndnoteNumFmt);
                    else FmtRtfFootnoteNbr(rtf, out NoteNbr, rtf.FootnoteNo, e.FootnoteNumFmt);
                    rtf.OutBuf += NoteNbr;
                    rtf.OutBufLen = rtf.OutBuf.Length;
                }
            }

            #endregion

            #region Character Area

            else if (word == "bullet")
            {
                // These character words append a symbol without sending it. Em and en dashes
                // become U+2014 and U+2013, and all four quote words become straight ASCII quotes.
                rtf.OutBuf += ChrW(BULLET_CHAR);
                rtf.OutBufLen += 1;
            }

            else if (word == "emdash")
            {
                rtf.OutBuf += '\u2014';
                rtf.OutBufLen += 1;
            }

            else if (word == "endash")
            {
                rtf.OutBuf += '\u2013';
                rtf.OutBufLen += 1;
            }

            else if (word == "lquote")
            {
                rtf.OutBuf += '\'';
                rtf.OutBufLen += 1;
            }

            else if (word == "rquote")
            {
                rtf.OutBuf += '\'';
                rtf.OutBufLen += 1;
            }

            else if (word == "ldblquote")
            {
                rtf.OutBuf += '"';
                rtf.OutBufLen += 1;
            }

            else if (word == "rdblquote")
            {
                rtf.OutBuf += '"';
                rtf.OutBufLen += 1;
            }

            #endregion

            else // control word not processed above
            {
                // For an unhandled word that is the first in its group while rtf.IgnoreText is
                // set, the group is skipped, except for the listed words. For those, the group
                // stays open.
                if (group[rtf.GroupLevel].ControlCount == 1 && rtf.IgnoreText)
                {
                    if (RtfCmp(word, "caps") != 0
                    && RtfCmp(word, "deleted") != 0
                    && RtfCmp(word, "expnd") != 0
                    && RtfCmp(word, "expndtw") != 0
                    && RtfCmp(word, "kerning") != 0
                    && RtfCmp(word, "outl") != 0
                    && RtfCmp(word, "revised") != 0
                    && RtfCmp(word, "revauth") != 0
                    && RtfCmp(word, "revdttm") != 0
                    && RtfCmp(word, "scaps") != 0
                    && RtfCmp(word, "shad") != 0
                    && RtfCmp(word, "cchs") != 0
                    && RtfCmp(word, "lang") != 0
                    && RtfCmp(word, "widctlpar") != 0
                    && RtfCmp(word, "background") != 0)
                    {
                        k = SkipRtfGroup(rtf);
                        if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                        if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
                    }
                }
                else if (group[rtf.GroupLevel].ControlCount == 1
                && (RtfCmp(word, "pntext") == 0 || RtfCmp(word, "pntextb") == 0))
                {
                    k = SkipRtfGroup(rtf);
                    if (k == WSTAT_MEM_LOW) return WSTAT_MEM_LOW;
                    if (k == WSTAT_TBL_FULL) return WSTAT_TBL_FULL;
                }
            }
            // Every word that reaches the end of the chain returns WSTAT_OK.
            return WSTAT_OK;
        }
    }
}
