/*
 * Splits an RTF character stream into tokens (group braces, control words with their numeric
 * parameters, and runs of text) and reads embedded objects, shapes and pictures from it.
 * GetRtfChar serves characters first from a pushback stack, then from a file read in 1000-byte
 * blocks or from an in-memory buffer. PushRtfChar puts characters back on that stack, which lets
 * GetRtfWord end a token early and have the remainder read again on the next call. GetRtfWord also
 * keeps the group stack in rtf.group: it enters a child level on '{', and on '}' it flushes
 * pending text and unwinds. The object and shape readers all loop on GetRtfWord until GroupLevel
 * falls below the level at which they were entered.
 */
using CalvoTia;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;


namespace CalvoTia.TE
{
    partial class CRtfr : COp
    {

        /****************************************************************/
        /* function    : GetRtfWord                                     */
        /* description : get next word from RTF file                    */
        /*                                                              */
        /* return      : TRUE(1) or FALSE(0)                            */
        /****************************************************************/
        internal bool GetRtfWord(tc.ClsRtf rtf)
        {
            char LastCh = (char)0, CurCh = (char)0, HexCh;
            int i, j, k;
            bool fHex, fNumChar;
            bool fFoundDigit = false;
            int WordLen;
            // In Mac mode a backslash is ordinary text: it neither ends a raw word nor starts a
            // control word.
            bool fMAC = (rtf.flags & tc.RTFFLAG_MAC) != 0 ? true : false;
            // Initial capacity of the raw character buffer; it grows by 300 whenever fewer than
            // ten free slots remain.
            int MaxWordLen = 1001;
            char[] CurWord = new char[MaxWordLen + 1];

            // Reset on each call; only a "\*" in the returned token sets it again, so callers see
            // the ignore mark for the current token alone.
            rtf.IgnoreText = false;

            // Repeats until a usable token is found; a discarded "\r"/"\n" control word or a token
            // that decodes to no text starts another pass.
            for (; ; )
            {
                if (rtf.eof)
                {
                    return false;
                }
                // Token flags are cleared on every pass so a token that is skipped leaves none of
                // its flags behind for the caller.
                rtf.GroupEnd = rtf.GroupBegin = rtf.SubEntry = false;
                rtf.IsControlWord = false;

                rtf.CurWord = "";	/* initialize */
                rtf.WordLen = 0;
                rtf.WordHasHex = false;
                WordLen = 0;
                // Scanning phase: collects raw characters into CurWord until a delimiter is met;
                // decoding into the returned form happens afterwards.
                while (GetRtfChar(rtf) == true)
                {
                    /* re-allocate CurWord if necessary */
                    if ((WordLen + 10) > MaxWordLen)
                    {
                        // Growing before each store keeps ten spare slots, so the zero terminator
                        // written after the loop always fits.
                        CurWord = ReAlloc(CurWord, MaxWordLen + 300 + 1);
                        MaxWordLen += 300;
                    }

                    // LastCh is kept so the Mac line-feed test below can tell a bare LF from a CR
                    // LF pair.
                    LastCh = CurCh;
                    CurCh = rtf.CurChar;
                    // '{', '}' or a backslash ends a token that already holds characters, unless
                    // the previous raw character is a backslash (as in "\{"). The delimiter is
                    // pushed back so the next call starts with it.
                    if (WordLen > 0 && (CurWord[WordLen - 1] != '\\' || fMAC))
                    {
                        if (CurCh == '{' || CurCh == '}' ||
                           (CurCh == '\\' && !fMAC))
                        {
                            // Pushing back rather than dropping keeps the delimiter in the stream,
                            // so a following '{' still opens its group.
                            PushRtfChar(rtf);
                            break;
                        }
                    }

                    /* store char and increment length */
                    CurWord[WordLen] = CurCh; WordLen++;
                    // A brace on its own is a complete token. In equation mode a leading ')' is
                    // taken back out of the buffer by lowering WordLen.
                    if (WordLen == 1)
                    {
                        if (CurCh == '{' || CurCh == '}')
                            break;
                        if (CurCh == ')' && e.RtfInEquation)
                            WordLen--;
                    }
                    else
                    {
                        /* double backslash */
                        if ((WordLen == 2) &&
                            (CurWord[WordLen - 2] == '\\') &&
                            (CurWord[WordLen - 1] == '\\') && !fMAC)
                            break;
                        // A space ends the token and stays part of it unless KEEP_SPACE is set; in
                        // equation mode '(' also ends it.
                        if ((CurCh == ' ' && ((rtf.flags1 & tc.RTFFLAG1_KEEP_SPACE)) == 0) || e.RtfInEquation && CurCh == '(')
                            break;
                        if (CurCh == ')' && e.RtfInEquation)
                            WordLen--;
                        else
                        {
                            // On Mac input a line feed not preceded by a carriage return ends the
                            // token.
                            if (rtf.mac && WordLen > 1 && CurCh == '\n' && LastCh != '\r')
                                break;
                            // A hex escape is exactly four raw characters; for "\'e9x" scanning
                            // stops after the 9 so "x" starts the next token.
                            if (WordLen == 4 &&
                                CurWord[WordLen - 4] == '\\' && CurWord[WordLen - 3] == '\'' &&
                                IsHexChar(CurWord[WordLen - 2]) && IsHexChar(CurWord[WordLen - 1]))
                                break;
                        }
                    }
                    // Hard cap of 1000 raw characters per token; whatever follows is read by the
                    // next call.
                    if (WordLen == 1000)
                        break;
                }


                // A token cut short by end of input is dropped and the call reports failure.
                if (rtf.eof)
                    return false;

                CurWord[WordLen] = (char)0;

                // Braces open a group only when the current group has IgnoreCount of zero;
                // otherwise they fall through to decoding and are stored as text.
                if (WordLen == 1 && CurWord[0] == '{' && rtf.group[rtf.GroupLevel].IgnoreCount == 0)
                {
                    // Text collected under the parent's formatting is sent before the child
                    // group's state takes effect.
                    if (!SendRtfText(rtf))
                        return false;
                    // The depth is checked before incrementing, so group[GroupLevel] after the
                    // increment stays within MAX_RTF_GROUP.
                    if (rtf.GroupLevel >= tc.MAX_RTF_GROUP) return PrintError(e.ERR_RTF_TOO_MANY_NESTED_GROUP, "GetRtfWord");

                    rtf.GroupBegin = true;
                    rtf.GroupLevel++;
                    if (rtf.GroupLevel > 0)
                    {
                        // The child level starts from whatever Copy returns for the parent, so
                        // formatting is inherited on entry.
                        rtf.group[rtf.GroupLevel] = rtf.group[rtf.GroupLevel - 1].Copy();
                    }

                    // ControlCount is per group; it starts at zero here and is incremented for
                    // each control word parsed at this level.
                    rtf.group[rtf.GroupLevel].ControlCount = 0;
                    // Flag value 64 is cleared so the child does not inherit it from the parent's
                    // copied flags.
                    tc.ResetUintFlag(ref rtf.group[rtf.GroupLevel].gflags, 64);

                    // Any group opened inside a style group is marked as stylesheet content and
                    // prepared by InitGroupForStyle.
                    if ((rtf.group[rtf.GroupLevel].gflags & tc.RTF_STYLE) != 0)
                    {
                        rtf.group[rtf.GroupLevel].gflags |= tc.RTF_STYLESHEET;
                        InitGroupForStyle(rtf);
                    }
                    return true;
                }

                if (WordLen == 1 && CurWord[0] == '}' && rtf.group[rtf.GroupLevel].IgnoreCount == 0)
                {
                    // some document has no '\n' after last group; add \n
                    i = rtf.GroupLevel;
                    // When the outermost body group closes (its parent is not body, or it has no
                    // parent) and header/footer import is off, a paragraph character is appended
                    // so the final paragraph is terminated.
                    if (((rtf.group[i].gflags & tc.RTF_BODY) != 0) &&
                        ((i == 0) || ((rtf.group[i - 1].gflags & tc.RTF_BODY) == 0)) &&
                        (rtf.flags1 & tc.RTFFLAG1_IMPORT_HF) == 0)
                    {
                        rtf.OutBuf += (new string(e.ParaChar, 1));
                        rtf.OutBufLen++;
                    }

                    // Pending text is sent while the closing group's formatting is still current.
                    if (!SendRtfText(rtf))
                        return false;

                    // to fix EF-260
                    if (((rtf.group[i].gflags & tc.RTF_IN_INLINESHAPE) != 0) &&
                        (rtf.pict >= 0))
                    {
                        // A picture is realized and sized for printing only when the outermost
                        // inline-shape group closes, and not when that group belongs to a merge
                        // field.
                        if ((i == 0) || ((rtf.group[i - 1].gflags & tc.RTF_IN_INLINESHAPE) == 0)) // 09/10/03
                        {
                            if (rtf.group[i].FieldId != e.FIELD_MERGEFIELD)
                            {
                                RealizeControl(rtf.pict, null);
                                XlateSizeForPrt(rtf.pict);
                            }
                        }
                    }

                    // Leaving the outermost updated-fields group sends a "}" under a temporarily
                    // hidden style; the group's original style is restored afterwards.
                    int ParentFieldId = rtf.group[rtf.GroupLevel - 1].FieldId;
                    if ((rtf.group[rtf.GroupLevel].FieldId == e.FIELD_UPDATEDFIELDS) &&
                        (ParentFieldId != e.FIELD_UPDATEDFIELDS))
                    {
                        int save_style = rtf.group[rtf.GroupLevel].style;
                        rtf.group[rtf.GroupLevel].style |= tc.RTF_STYLE_HIDDEN;

                        rtf.OutBuf = "}";
                        rtf.OutBufLen = rtf.OutBuf.Length;
                        if (!SendRtfText(rtf))
                            return false;
                        rtf.group[rtf.GroupLevel].style = save_style;
                    }

                    /* 01/12/01
                        when I open a RTF file that has no par mark at the end of header/footer, 
                        the last line of header/footer is added to first line of 
                        body.  EF-105 also needs this to fix.
                    */
                    int ParentHdrFtr = rtf.group[rtf.GroupLevel - 1].flags & PAGE_HDR_FTR;
                    // When an exact-size header/footer group closes and its parent is not
                    // header/footer, the header/footer is ended. Unless the page-break flag is
                    // set, " " plus a paragraph character is sent first. Paragraph defaults are
                    // then reset, HdrFtrChar is sent, and RtfInHdrFtr is cleared.
                    if (((e.RtfInHdrFtr & PAGE_HDR_FTR) != 0) &&
                        ParentHdrFtr == 0 &&
                        ((rtf.group[rtf.GroupLevel].gflags2 & tc.RTF_EXACT_SIZE) != 0))
                    {
                        if ((rtf.flags & tc.RTFFLAG_PAGEBREAK) == 0)
                        {
                            rtf.OutBuf = " " + new string(e.ParaChar, 1);
                            rtf.OutBufLen = 2;
                            if (!SendRtfText(rtf))
                                return false;
                        }
                        SetRtfParaDefault(rtf, rtf.group);
                        rtf.OutBuf = new string(rtf.HdrFtrChar, 1);
                        rtf.OutBufLen = 1;
                        if (!SendRtfText(rtf))
                            return false;
                        e.RtfInHdrFtr = 0;
                    }

                    // Inside a table, a nesting level that differs from the parent's level is
                    // passed to SetRtfTblLevel before the group is dropped.
                    if (rtf.GroupLevel > 0 &&
                        (rtf.flags1 & tc.RTFFLAG1_TABLE_BEGIN) != 0 &&
                        rtf.group[rtf.GroupLevel].level != rtf.group[rtf.GroupLevel - 1].level)
                    {
                        j = rtf.GroupLevel;
                        SetRtfTblLevel(rtf, j - 1, rtf.group[j - 1].level, rtf.group[j].level);
                    }
                    rtf.GroupEnd = true;
                    // The stylesheet is rebuilt once, when the outermost stylesheet group closes;
                    // nested stylesheet groups skip this.
                    if (((rtf.group[rtf.GroupLevel].gflags & tc.RTF_STYLESHEET) != 0) &&
                        rtf.GroupLevel > 0 &&
                        ((rtf.group[rtf.GroupLevel - 1].gflags & tc.RTF_STYLESHEET) == 0))
                    {
                        UpdateRtfStylesheet(rtf);
                    }
                    // ExitRtfGroup receives the level being closed, before GroupLevel is lowered.
                    ExitRtfGroup(rtf, rtf.GroupLevel);
                    rtf.GroupLevel--;
                    // Equation mode ends as soon as the level returned to is not equation-styled.
                    if ((rtf.group[rtf.GroupLevel].style & tc.RTF_STYLE_EQUATION) == 0)
                        e.RtfInEquation = false;

                    // GroupLevel+1 still addresses the group just closed. If that group inserted
                    // the footnote character, the saved FootnoteRest text is sent and the parent's
                    // footnote style is cleared.
                    if (((rtf.group[rtf.GroupLevel].style & tc.RTF_STYLE_FOOTNOTE) != 0) &&
                        ((rtf.group[rtf.GroupLevel + 1].style & tc.RTF_STYLE_FOOTNOTE_CHAR_INSERTED) != 0)
                        && e.FootnoteRest.Length > 0)
                    {
                        rtf.OutBuf += e.FootnoteRest;
                        rtf.OutBufLen = rtf.OutBuf.Length;
                        if (!SendRtfText(rtf))
                            return false;
                        e.FootnoteRest = "";
                        tc.ResetUintFlag(ref rtf.group[rtf.GroupLevel].style, tc.RTF_STYLE_FOOTNOTE);
                    }
                    // A negative level means more '}' than '{' were read, and reading stops.
                    if (rtf.GroupLevel < 0)
                        return false;
                    // At level zero the document is treated as finished. The one exception is when
                    // HOLD_OTHER_CHAR is set and the new-document flag is clear; then reading goes
                    // on.
                    if (rtf.GroupLevel == 0 && ((e.TerFlags3 & tc.TFLAG3_FORMAT_HOLD_OTHER_CHAR) == 0 ||
                        (e.TerOpFlags2 & tc.X2_FLAG_NEW_DOC) != 0))
                        return false;

                    return true;
                }

                // Decoding phase: raw characters are turned into the returned token. fHex is set
                // by a backslash and makes the next character select an escape or a control word
                // name.
                fHex = false;
                i = 0;
                // Sized from CurWord plus slack, since a hex line feed is written out as the four
                // characters "line".
                char[] szRtfWord = new char[CurWord.Length + 10];
                for (j = 0; j < WordLen; j++)
                {
                    LastCh = CurCh;
                    CurCh = CurWord[j];
                    if (fHex == true)
                    {
                        fHex = false;
                        switch (CurCh)
                        {
                            // Escaped braces and backslashes are stored as literal characters.
                            case '\\':
                            case '{':
                            case '}':
                                szRtfWord[i] = CurCh; i++;
                                break;

                            // These escapes are each replaced by one internal code character.
                            case '~':
                                szRtfWord[i] = (char)14; i++;
                                break;

                            // "\*" stores nothing and only sets IgnoreText for the caller.
                            case '*':
                                rtf.IgnoreText = true;
                                break;

                            case ':':
                                rtf.SubEntry = true;
                                break;

                            // Both hex digits must lie inside the token. For "\'e9", 'E' gives 14,
                            // shifted to 224, plus 9 gives 233. The digits are not validated here.
                            case '\'':
                                if (j + 2 < WordLen)
                                {
                                    HexCh = Char.ToUpper(CurWord[j + 1]);
                                    if (HexCh >= 'A')
                                        k = 10 + ((int)HexCh - ((int)'A'));
                                    else
                                        k = (int)HexCh - ((int)'0');
                                    k <<= 4;
                                    szRtfWord[i] = (char)k;
                                    HexCh = Char.ToUpper(CurWord[j + 2]);
                                    if (HexCh >= 'A')
                                        k = 10 + ((int)HexCh - ((int)'A'));
                                    else
                                        k = (int)HexCh - ((int)'0');
                                    szRtfWord[i] = (char)((ushort)szRtfWord[i] + (ushort)k);
                                    j += 2;
                                    // Character 147 or 148 is replaced by chDblQuote only when
                                    // CharType is not 3 and CharSet is 2 or below.
                                    if (rtf.group[rtf.GroupLevel].CharType != 3 &&
                                        !(rtf.group[rtf.GroupLevel].CharSet > 2))
                                    {
                                        /* Convert double quote mark */
                                        if (szRtfWord[i] == (char)147)
                                            szRtfWord[i] = tc.chDblQuote;
                                        else
                                            if (szRtfWord[i] == (char)148)
                                            szRtfWord[i] = tc.chDblQuote;
                                    }

                                    /* convert \'0a to line when in word document */
                                    if (szRtfWord[i] == tc.chLF &&
                                        (rtf.group[rtf.GroupLevel].gflags & (tc.RTF_TABBED_TEXT | tc.RTF_COLUMN_TEXT)) == 0)
                                    {
                                        // Outside tabbed or column text, a decoded line feed
                                        // becomes the control word "line". The continue skips the
                                        // WordHasHex flag for it.
                                        szRtfWord[i++] = 'l';
                                        szRtfWord[i++] = 'i';
                                        szRtfWord[i++] = 'n';
                                        szRtfWord[i++] = 'e';
                                        rtf.IsControlWord = true;
                                        fFoundDigit = false;
                                        continue;
                                    }
                                    else if (szRtfWord[i] > 28 ||
                                        szRtfWord[i] == tc.chCR ||
                                        szRtfWord[i] == tc.chLF ||
                                        szRtfWord[i] == '\t' ||
                                        szRtfWord[i] == 12 ||
                                        szRtfWord[i] == 28 ||
                                        (rtf.group[rtf.GroupLevel].gflags & (tc.RTF_TABBED_TEXT | tc.RTF_COLUMN_TEXT)) != 0)
                                        i++;

                                    // Reached whether the decoded byte was kept or dropped. i
                                    // advances only for values above 28, CR, LF, tab, 12, 28, or
                                    // for any byte in tabbed/column text. A dropped byte is
                                    // overwritten by the next write.
                                    rtf.WordHasHex = true;
                                }
                                break;
                            // "\|" produces no output.
                            case '|': break;            /* <formula> */

                            case '-':
                                szRtfWord[i] = (char)6; i++;
                                break;

                            case '_':
                                szRtfWord[i] = (char)23; i++;
                                break;

                            default:
                                // A second backslash-introduced name inside one token shows
                                // message 195 and sets eof, so all later reads stop.
                                if (rtf.IsControlWord)
                                {
                                    ShowMessage(new string(CurWord, 0, i), e.MsgString[195],
                                        MessageBoxButtons.OK);
                                    rtf.eof = true;
                                    return false;
                                }
                                rtf.IsControlWord = true;
                                fFoundDigit = false;
                                // A backslash followed by CR or LF is turned into the control word
                                // "par".
                                if (CurCh == tc.chCR || CurCh == '\n')
                                {   //change cr and lf to p and a and r
                                    szRtfWord[i] = 'p'; i++;
                                    szRtfWord[i] = 'a'; i++;
                                    szRtfWord[i] = 'r'; i++;
                                }
                                else
                                {
                                    szRtfWord[i] = CurCh; i++;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Outside Mac mode a backslash produces no output; it only arms fHex for
                        // the following character.
                        if (CurCh == '\\' && !fMAC) //RTF
                            fHex = true;
                        else
                        {
                            /* convert \_ */
                            if (rtf.IsControlWord)
                            {
                                // Carriage returns inside a control word are dropped.
                                if (CurCh == tc.chCR)
                                    continue;
                                if (CurCh == tc.chLF)
                                {
                                    // Unless IgnoreCrLfInControlWord is set, a line feed ends the
                                    // control word. Everything after it is pushed back in reverse
                                    // order, so the LIFO stack hands it back in original order,
                                    // and the line feed itself is consumed.
                                    if (rtf.IgnoreCrLfInControlWord == false)
                                    { // 07/05/02 Process lf (which follows cr)
                                        for (k = WordLen - 1; k > j; k--)
                                        {
                                            rtf.CurChar = CurWord[k];
                                            PushRtfChar(rtf);
                                        }
                                        break;
                                    }
                                    else
                                        continue;
                                }
                                // A hyphen ends the name unless a digit or a space follows. For
                                // example "\fNonBreakingHyphen-1" keeps "-1" as its parameter. A
                                // hyphen at the end of the token, or one followed by a letter, is
                                // consumed and the characters after it are pushed back.
                                if (CurCh == '-' && (j + 1 == WordLen ||
                                    (CurWord[j + 1] < '0' || CurWord[j + 1] > '9') &&
                                    CurWord[j + 1] != ' '))
                                {
                                    /* fNonBreakingHyphen = 1, fSoftPageBreak = 1 etc */
                                    for (k = WordLen - 1; k > j; k--)
                                    {
                                        rtf.CurChar = CurWord[k];
                                        PushRtfChar(rtf);
                                    }
                                    break;
                                }

                                /* allow ".-" as desc or asc doc property */
                                if (CurCh != '.' && CurCh != '-' &&
                                    (CurCh < '0' || CurCh > '9'))
                                    fNumChar = false;
                                else
                                    fNumChar = true;

                                /* if it is not digit or letter or space, then bracket it with \ */
                                if (fNumChar == false &&
                                    char.IsLetter(CurCh) == false && CurCh != ' ')
                                {
                                    // Any character other than a letter, digit, '.', '-' or space
                                    // ends the control word. That character is pushed back with
                                    // the rest (k reaches j), so it is read again as text.
                                    for (k = WordLen - 1; k >= j; k--)
                                    {
                                        rtf.CurChar = CurWord[k];
                                        PushRtfChar(rtf);
                                    }
                                    break;
                                }

                                /* if the last is digit and CurCh is not digit */
                                if (fFoundDigit && (!fNumChar))
                                {
                                    // A non-numeric character after digits ends the control word.
                                    // For "\fs24 " the space is pushed back and at once read again
                                    // and discarded, so it does not appear as text. For "\fs24abc"
                                    // the letters "abc" come back as the next token.
                                    for (k = WordLen - 1; k >= j; k--)
                                    {
                                        rtf.CurChar = CurWord[k];
                                        PushRtfChar(rtf);
                                    }
                                    if (CurCh == ' ')
                                        GetRtfChar(rtf);
                                    break;
                                }
                                if (fNumChar == true)
                                    fFoundDigit = true;
                            }
                            // Control characters below space, apart from tab and 12, are stored as
                            // '_'.
                            if (CurCh != tc.chCR && CurCh != tc.chLF)
                            {
                                szRtfWord[i] = CurCh;
                                if (CurCh < ' ' && CurCh != '\t' && CurCh != 12)
                                    szRtfWord[i] = '_';
                                i++;
                            }
                            else
                                if (rtf.mac &&
                                i > 0 && CurCh == tc.chLF && LastCh != tc.chCR)
                            {
                                // In Mac text a lone line feed after at least one character
                                // becomes a paragraph character.
                                szRtfWord[i] = e.ParaChar;
                                i++;
                            }
                        }
                    }
                } /* end of for j */
                // From here on WordLen is the decoded length, which can differ from the raw
                // length.
                rtf.WordLen = WordLen = i;
                rtf.CurWord = new string(szRtfWord, 0, WordLen);
                // The control words "\r" and "\n" are discarded and the outer loop reads another
                // token.
                if (rtf.IsControlWord && rtf.WordLen == 1 &&
                    (rtf.CurWord[0] == 'r' || rtf.CurWord[0] == 'n'))
                {       /* \r and \n */
                    rtf.IsControlWord = false;
                    rtf.CurWord = "";
                    rtf.WordLen = 0;
                }
                else
                    if (rtf.IsControlWord)
                    break;
                else
                    if (rtf.WordLen > 0)
                    return true;
            }

            // Parameter split. The name ends at the first '.', '-' or digit: "fs24" gives CurWord
            // "fs", param "24", IntParam 24 and DoubleParam 24.0.
            rtf.CurWord = rtf.CurWord.Trim();
            WordLen = rtf.CurWord.Length;
            for (k = 0; k < WordLen; k++)
            {
                CurCh = rtf.CurWord[k];
                if (CurCh == '.' || CurCh == '-' || (CurCh >= '0' && CurCh <= '9'))
                    break;
            }
            if (k == 0) k = 1; /* 02/23/03 ex. {\niceshape -3517\par }  -3517 is not control! */

            // A control word that trims to nothing is returned as a single space with no
            // parameter.
            if (WordLen == 0)
            {
                /* RTF error: should be attached to the preceding chunk */
                rtf.param = "";
                rtf.CurWord = " ";
                rtf.WordLen = 1;
            }
            else
            {
                rtf.param = rtf.CurWord.Substring(k);
                rtf.CurWord = rtf.CurWord.Substring(0, k);
                rtf.WordLen = k;
            }
            if (rtf.param.Length > 0)
            {
                // A lone "-" yields 0, while a missing parameter yields 1, so a bare switch such
                // as "\b" reads as on.
                if (rtf.param.Length == 1 && rtf.param[0] == '-')
                {
                    rtf.IntParam = 0;
                    rtf.DoubleParam = 0.0;
                }
                else
                {
                    rtf.IntParam = ToInt(rtf.param);
                    rtf.DoubleParam = ToDouble(rtf.param);
                }
            }
            else
            {
                rtf.IntParam = 1;
                rtf.DoubleParam = 1.0;
            }

            // Counts control words at the current level; the count restarts when a child group
            // opens.
            rtf.group[rtf.GroupLevel].ControlCount++;

            return true;
        }


        /********************************************************/
        /* function: GetRtfChar                                 */
        /* description: read next chararacter from RTF stream   */
        /********************************************************/
        internal bool GetRtfChar(tc.ClsRtf rtf)
        {
            // Pushed-back characters are served first, last pushed first out. FilePos is
            // incremented here to undo the decrement made by PushRtfChar.
            if (rtf.StackLen > 0)
            {
                rtf.StackLen--;
                rtf.CurChar = rtf.stack[rtf.StackLen];
                rtf.FilePos++;
                return true;
            }
            // eof is cleared on each real read, so it reflects only the most recent attempt.
            rtf.eof = false;
            // File input is buffered in rtf.text, and the file is read again only after every
            // buffered character has been used.
            if (rtf.iFile != null)
            {
                if (rtf.TextIndex < rtf.TextLen)
                {
                    rtf.CurChar = rtf.text[rtf.TextIndex];
                    rtf.TextIndex++;
                    rtf.FilePos++;
                    return true;
                }

                // Each byte becomes one char by direct widening, with no code-page decoding.
                byte[] data = new byte[1000];
                rtf.TextLen = rtf.iFile.Read(data, 0, 1000);
                for (int i = 0; i < rtf.TextLen; i++)
                    rtf.text[i] = (char)data[i];

                // A read of zero bytes marks end of input.
                if (rtf.TextLen == 0)
                {
                    rtf.eof = true;
                    return false;
                }

                rtf.TextIndex = 0;
                rtf.CurChar = rtf.text[rtf.TextIndex];
                rtf.TextIndex++;
                rtf.FilePos++;
                return true;
            }

            // For memory input a negative BufLen skips the bounds test, so reading continues until
            // the buffer itself ends.
            if (rtf.BufLen >= 0 && rtf.BufIndex >= rtf.BufLen)
            {
                rtf.eof = true;
                return false;
            }

            rtf.CurChar = rtf.buf[rtf.BufIndex];
            rtf.BufIndex++;
            rtf.FilePos++;
            return true;
        }


        /********************************************************/
        /* function: GetRtfHexChar                              */
        /* description: convert 2 hex string to a character     */
        /********************************************************/

        internal bool GetRtfHexChar(tc.ClsRtf rtf)
        {
            // Line feeds, carriage returns and spaces are skipped before each hex digit, so data
            // split across lines still pairs correctly.
            while (true)
            {
                if (!GetRtfChar(rtf))
                    return false;
                if (rtf.CurChar != '\n' && rtf.CurChar != '\r' && rtf.CurChar != ' ')
                    break;
            }

            // On a non-hex character the method returns false with CurChar still holding that
            // character. ReadRtfObjBytes depends on this to detect '{' and '}'.
            if (rtf.CurChar >= '0' && rtf.CurChar <= '9')
                rtf.CurChar -= '0';
            else
                if (rtf.CurChar >= 'A' && rtf.CurChar <= 'F')
                rtf.CurChar = (char)(rtf.CurChar - 'A' + 10);
            else
                    if (rtf.CurChar >= 'a' && rtf.CurChar <= 'f')
                rtf.CurChar = (char)(rtf.CurChar - 'a' + 10);
            else
                return false;

            // The first digit becomes the high nibble: "4" then "1" gives 0x40 plus 1, which is
            // 0x41.
            byte ch = (byte)rtf.CurChar;
            ch <<= 4;
            while (true)
            {
                if (!GetRtfChar(rtf))
                    return false;
                if (rtf.CurChar != '\n' && rtf.CurChar != '\r' && rtf.CurChar != ' ')
                    break;
            }

            if (rtf.CurChar >= '0' && rtf.CurChar <= '9')
                rtf.CurChar -= '0';
            else
                if (rtf.CurChar >= 'A' && rtf.CurChar <= 'F')
                rtf.CurChar = (char)(rtf.CurChar - 'A' + 10);
            else
                    if (rtf.CurChar >= 'a' && rtf.CurChar <= 'f')
                rtf.CurChar = (char)(rtf.CurChar - 'a' + 10);
            else
                return false;

            ch += (byte)rtf.CurChar;
            rtf.CurChar = (char)ch;

            return true;
        }

        /****************************************************************/
        /* function: PushRtfChar                                        */
        /* description: push back current character                     */
        /*                                                              */
        /* return value:  TRUE or FALSE                                 */
        /****************************************************************/
        internal bool PushRtfChar(tc.ClsRtf rtf)
        {
            // The stack is bounded by MAX_RTF_STACK; when it is full, the error is reported and
            // the character is not stored.
            if (rtf.StackLen >= tc.MAX_RTF_STACK)
                return PrintError(102, "PushRtfChar");

            rtf.stack[rtf.StackLen] = rtf.CurChar;
            rtf.StackLen++;
            // FilePos moves back so position tracking stays in step with the character to be read
            // next.
            rtf.FilePos--;
            return true;
        }

        /// <summary>
        /// Replaces each "\'hh" escape in a string with the character it encodes and keeps other
        /// backslash pairs. "a\'41b" becomes "aAb". The output is written over the same array,
        /// which is safe because j never passes i.
        /// </summary>
        internal string XlateRtfHex(string InText)
        {
            int i, j, k, len;
            char ch, CurCh;
            char LastCh = (char)0;
            char BackSlash = '\\';
            char[] OutText = InText.ToCharArray();
            len = InText.Length;
            j = 0;
            for (i = 0; i < len; i++)
            {
                CurCh = OutText[i];
                // A backslash is held back until the next character shows whether it starts a hex
                // escape.
                if (LastCh == BackSlash)
                {
                    if (CurCh == '\'' && (i + 2 < len))
                    {
                        ch = Char.ToUpper(OutText[i + 1]);
                        if (ch >= 'A') k = 10 + ((int)ch - ((int)'A'));
                        else k = (int)ch - ((int)'0');
                        k <<= 4;
                        OutText[j] = (char)k;
                        ch = Char.ToUpper(OutText[i + 2]);
                        if (ch >= 'A') k = 10 + ((int)ch - ((int)'A'));
                        else k = (int)ch - ((int)'0');
                        OutText[j] = (char)((ushort)OutText[j] + (ushort)k);

                        i += 2; j++;
                    }
                    else
                    {
                        OutText[j] = BackSlash;
                        j++;
                        // A backslash followed by another backslash emits a single backslash.
                        if (CurCh != BackSlash)
                        {
                            OutText[j] = CurCh;
                            j++;
                        }
                    }
                }
                else
                    if (CurCh != BackSlash)
                {
                    OutText[j] = CurCh;
                    j++;
                }
                LastCh = CurCh;
            }
            // A backslash at the very end of the input is still written out.
            if (LastCh == BackSlash)
            {
                OutText[j] = BackSlash;
                j++;
            }
            return new string(OutText, 0, j);
        }

        /// <summary>
        /// Reads one object group until GroupLevel drops below the entry level. It returns 1 when
        /// input ends and 2 when object data or text output fails. Otherwise it returns the first
        /// nonzero error from SkipRtfGroup or ProcessRtfControl, or the value of an inserted result
        /// picture.
        /// </summary>
        internal int ReadRtfObject(tc.ClsRtf rtf)
        {
            int i = 0, err, ObjectType = 0;
            bool fDataYet = false;
            bool fPictYet = false, fResult = false;
            byte[] data = null;
            int ObjectAspect = 0;
            bool ObjectUpdate = false;
            int size = 0, insPict = 0;


            i = rtf.GroupLevel;
            // CurObject starts at -1; the test after the loop reads whatever value it holds at
            // that point.
            e.CurObject = -1;

            for (; ; )
            {
                if (GetRtfWord(rtf) == false)
                    return 1;

                // Nested group boundaries are passed over, and only the group end below the entry
                // level stops the loop.
                if (rtf.GroupBegin)
                    continue;

                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel < i)
                        break;
                    continue;
                }
                // Once a "\pict" has been seen outside a result, every remaining token up to the
                // group end is skipped.
                if (fPictYet) continue;
                if (rtf.IsControlWord)
                {
                    if (strcmpi(rtf.CurWord, "objemb") == 0)
                        ObjectType = tc.RTF_OLD_OBJEMB;	// "{\object {\objemb ..." docx
                    else if (strcmpi(rtf.CurWord, "objocx") == 0)
                        ObjectType = tc.RTF_OLD_OBJOCX;
                    else if (strcmpi(rtf.CurWord, "objautlink") == 0)
                        ObjectType = tc.RTF_OLD_OBJAUTLINK;
                    else if (strcmpi(rtf.CurWord, "objupdate") == 0)
                        ObjectUpdate = true;
                    else if (strcmpi(rtf.CurWord, "sscontent") == 0)
                        ObjectAspect = tc.RTF_SSCONTENT;
                    else if (strcmpi(rtf.CurWord, "ssicon") == 0)
                        ObjectAspect = tc.RTF_SSICON;
                    else if (strcmpi(rtf.CurWord, "result") == 0)
                        fResult = true;
                    else
                        if (strcmpi(rtf.CurWord, "objclass") == 0 ||
                        strcmpi(rtf.CurWord, "objname") == 0)
                    {	// SHEET for Excel
                        // Class and name groups are skipped whole.
                        if ((err = SkipRtfGroup(rtf)) != 0)
                            return err;
                    }
                    else
                        if (strcmpi(rtf.CurWord, "pict") == 0)
                    {
                        // A picture inside the result is read at once; a nonzero return is kept
                        // and returned after the object is made.
                        if (fResult)
                        {
                            err = ReadRtfPicture(rtf, 0, 0);
                            if (tc.True(err))
                                insPict = err;
                        }
                        else
                            fPictYet = true;
                    }
                    else
                            if (strcmpi(rtf.CurWord, "objdata") == 0)
                    {
                        // Only the first non-empty data block is kept. Empty data leaves fDataYet
                        // clear, so a later "\objdata" can still be read.
                        if (fDataYet)
                            continue;
                        data = ReadRtfObjBytes(rtf, out size);
                        if (data == null)
                            return 2;
                        if (size > 0)
                            fDataYet = true;
                    }
                    else
                        if (fResult)
                    {
                        // Other control words inside the result are processed as normal document
                        // controls.
                        err = ProcessRtfControl(rtf);
                        if (err != 0)
                            return err;
                    }
                }
                else
                    if (fResult)
                {
                    // Result text is collected in OutBuf and sent before the buffer would pass 80
                    // characters.
                    if (rtf.OutBufLen + rtf.WordLen > 80)
                        if (!SendRtfText(rtf))
                            return 2;
                    rtf.OutBuf += rtf.CurWord;
                    rtf.OutBufLen += rtf.WordLen;
                }
            }

            // An object is built when no object is current, or when one is current and the type is
            // embedded, auto-link or OCX. Any other case returns 0 without building.
            if ((e.CurObject > 0 && (ObjectType == tc.RTF_OLD_OBJEMB || ObjectType == tc.RTF_OLD_OBJAUTLINK ||
                ObjectType == tc.RTF_OLD_OBJOCX)) ||
                e.CurObject <= 0)
            {
                MakeRtfObject(rtf, data, ObjectType, size, ObjectAspect, ObjectUpdate);
                return insPict;
            }
            return 0;
        }

        /// <summary>
        /// Packs the object fields into a StrRtfObject and hands them to ImportRtfData as a
        /// PICT_OBJECT with an empty picture record. It always returns true.
        /// </summary>
        internal bool MakeRtfObject(tc.ClsRtf rtf, byte[] data, int ObjectType, int ObjectSize, int ObjectAspect, bool ObjectUpdate)
        {
            tc.StrRtfObject so = new tc.StrRtfObject();
            int i = rtf.GroupLevel;
            tc.StrRtfGroup[] group = rtf.group;
            tc.StrRtfPict RtfPict = new tc.StrRtfPict();

            so.ObjectType = ObjectType;
            so.ObjectSize = ObjectSize;
            so.ObjectAspect = ObjectAspect;
            so.ObjectUpdate = ObjectUpdate;
            so.pict = e.CurObject;
            so.data = data;

            // A current picture inside a UPICT group in a paragraph frame is narrowed to the
            // frame's inner width (width minus both margins). Its height is scaled by the same
            // ratio.
            if (e.CurObject > 0 &&
                tc.True(group[i].gflags & tc.RTF_IN_UPICT) && e.RtfParaFID > 0 &&
                e.TerFont[e.CurObject].PictWidth >
                (e.ParaFrame[e.RtfParaFID].width - 2 * e.ParaFrame[e.RtfParaFID].margin))
            {
                int pict = e.CurObject;
                int width = e.ParaFrame[e.RtfParaFID].width - 2 * e.ParaFrame[e.RtfParaFID].margin;
                int newLogHeight;
                e.TerFont[pict].OrigPictHeight = e.TerFont[pict].PictHeight =
                   newLogHeight = MulDiv(e.TerFont[pict].PictHeight, width, e.TerFont[pict].PictWidth);
                e.TerFont[pict].OrigPictWidth = e.TerFont[pict].PictWidth =
                   width;
                // The twips sizes are converted to screen units for SetPictSize and then sized
                // again for printing.
                SetPictSize(pict,
                   TwipsToScrY(e.TerFont[pict].PictHeight),
                   TwipsToScrX(e.TerFont[pict].PictWidth), true);
                XlateSizeForPrt(pict);
            }

            ImportRtfData(e.PICT_OBJECT, ref rtf.group[rtf.GroupLevel],
                null, RtfPict, so);
            return true;
        }
        /// <summary>
        /// Reads hex digit pairs into bytes until '}'. The brace is pushed back so the caller's
        /// GetRtfWord still sees the group end. The array grows in 16384-byte steps and may be
        /// longer than size.
        /// </summary>
        internal byte[] ReadRtfObjBytes(tc.ClsRtf rtf, out int size)
        {// in hex
            byte[] data;
            int i, bufsize;
            int bufstep = 16384;
            i = size = 0;
            bufsize = bufstep;
            data = new byte[bufsize];

            for (; ; )
            {
                if (!GetRtfHexChar(rtf))
                    if (rtf.CurChar == '}')
                    {
                        // The closing brace goes back on the stack and is not consumed here.
                        PushRtfChar(rtf);
                        break;
                    }
                    else
                        if (rtf.CurChar == '{')
                    {
                        // A nested group inside the data is pushed back, opened by GetRtfWord and
                        // skipped whole, and then hex reading resumes.
                        PushRtfChar(rtf);
                        if (GetRtfWord(rtf) == false) return null;
                        if (0 != SkipRtfGroup(rtf))
                            return null;
                        continue;   // added to support docx
                                    // \object\objemb\objw420\objh360{\objdata 01050000020000000.....
                                    // { \objclass Excel.Sheet.8}{\objname Document 33} 
                                    // {\*\objdata 010500000201000000070000004578
                    }
                    else return null;
                // The buffer is grown before the write, so index i is always inside it.
                if (i >= bufsize)
                {
                    bufsize += bufstep;
                    data = ReAlloc(data, bufsize);
                }
                data[i] = (byte)rtf.CurChar; i++;
            }
            size = i;
            return data;
        }

        /// <summary>
        /// Scans the current group for the control word named by prop and reads the picture that
        /// follows it. A nonzero picture result is returned at once; end of input returns 1.
        /// </summary>
        internal int ReadRtfShapeProp(tc.ClsRtf rtf, string prop)
        {
            int i = 0, err;

            i = rtf.GroupLevel;
            for (; ; )
            {
                if (GetRtfWord(rtf) == false)
                    return 1;

                if (rtf.GroupBegin)
                    continue;

                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel < i)
                        break;
                    continue;
                }

                if (rtf.IsControlWord)
                {
                    if (strcmpi(rtf.CurWord, prop) == 0)
                    {
                        err = ReadRtfPicture(rtf, 0, 0);
                        if (tc.True(err)) return err;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads shape text until the group is left. Controls go through ProcessRtfControl and text
        /// goes to OutBuf. If the output did not end with a paragraph, a paragraph character is
        /// added.
        /// </summary>
        internal int ReadRtfShapeText(tc.ClsRtf rtf)
        {
            int i = 0, err;
            bool foundPar = false;
            tc.StrRtfObject so = default(tc.StrRtfObject);

            i = rtf.GroupLevel;
            // The group is marked as shape content before any of its text is processed.
            rtf.group[i].gflags |= tc.RTF_IN_SHAPE;

            // Defaults are applied one level up and then at the entry level, so both start from
            // plain paragraph and font settings.
            if (rtf.GroupLevel > 0) rtf.GroupLevel--;
            SetRtfParaDefault(rtf, rtf.group);
            SetRtfFontDefault(rtf, rtf.group);
            rtf.GroupLevel = i;
            SetRtfParaDefault(rtf, rtf.group);
            SetRtfFontDefault(rtf, rtf.group);

            for (; ; )
            {
                if (GetRtfWord(rtf) == false)
                    return 1;

                // Group-begin tokens and inner group ends carry WordLen 0 and fall through both
                // branches below.
                if (rtf.GroupEnd && rtf.GroupLevel < i)
                {
                    break;
                }

                if (rtf.IsControlWord)
                {
                    if (strcmpi(rtf.CurWord, "par") == 0) foundPar = true;
                    err = ProcessRtfControl(rtf);
                    if (err != 0)
                        return err;
                }
                else
                    if (rtf.WordLen > 0)
                {
                    // Later text overrides an earlier "\par", so foundPar reflects whichever came
                    // last.
                    foundPar = (rtf.CurWord[rtf.WordLen - 1] == e.ParaChar);
                    CopyToOutBuf(rtf);
                }
            }
            if (rtf.OutBufLen > 0) SendRtfText(rtf);
            if (!foundPar)
            {	// 06/29/03
                rtf.OutBuf += new string(e.ParaChar, 1);
                rtf.OutBufLen++;
                SendRtfText(rtf);
            }
            // textbox in header/footer
            if (rtf.InsLine + 1 < e.CurLine && (rtf.flags & tc.RTFFLAG_INSERT_RESETINS) != 0)
            {
                int save_rtfgrouplevel = rtf.GroupLevel;
                int save_insertgroup = rtf.InstGroup;
                tc.StrRtfPict pict = new tc.StrRtfPict();

                // Clearing the flag first means the container is emitted only once.
                tc.ResetUintFlag(ref rtf.flags, tc.RTFFLAG_INSERT_RESETINS);
                pict.type = e.PICT_CONTAINER;

                rtf.group[save_insertgroup].gflags2 |= tc.RTF_GFLAG2_TEXT_BOX_BEGIN;
                rtf.TextBoxParaFID = e.RtfParaFID;
                e.RtfParaFID = rtf.TextBoxParentFID;
                rtf.GroupLevel = save_insertgroup;
                ImportRtfData(6,
                   ref rtf.group[rtf.GroupLevel], null, pict, so);
                // GroupLevel is restored after the import so reading continues at the shape's own
                // level.
                rtf.GroupLevel = save_rtfgrouplevel;
                rtf.TextBoxParaFID = 0;
            }
            return 0;
        }

        /// <summary>
        /// Scans the current group and reads every "\pict" it holds. It stops at the first nonzero
        /// picture result, and returns 1 if input ends.
        /// </summary>
        internal int ExtractRtfPict(tc.ClsRtf rtf)
        {
            int i = 0, err;

            i = rtf.GroupLevel;

            for (; ; )
            {
                if (GetRtfWord(rtf) == false)
                    return 1;

                if (rtf.GroupBegin)
                    continue;

                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel < i)
                        break;
                    continue;
                }

                if (rtf.IsControlWord)
                {
                    if (strcmpi(rtf.CurWord, "pict") == 0)
                    {
                        err = ReadRtfPicture(rtf, 0, 0);
                        if (tc.True(err)) return err;
                    }
                }
            }
            return 0;
        }

        // For shape text
        internal int ReadRtfShapeParam(tc.ClsRtf rtf, out string str)
        {
            int i, WordLen;
            int level = 0;
            bool foundCtrl = true;
            str = "";

            i = 0;

            level = rtf.GroupLevel;

            for (; ; )
            {
                if (GetRtfWord(rtf) == false)
                    return 1;

                if (rtf.GroupBegin) continue;

                // Inner group ends add nothing to str; only the end below the entry level stops
                // the loop.
                if (rtf.GroupEnd)
                {
                    if (rtf.GroupLevel < level)
                        break;
                }
                else
                     if (foundCtrl)
                {
                    WordLen = rtf.CurWord.Length;
                    str += rtf.CurWord;
                    i += WordLen;
                }
            }
            return 0;
        }

    }
}
