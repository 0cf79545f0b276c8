/*
 * Reads RTF stylesheet entries, list tables and list override tables into the editor's shared e
 * tables, and formats footnote numbers. UpdateRtfStylesheet runs once a style entry's name has
 * been gathered in OutBuf. It matches that name against e.StyleId by type and case-insensitive
 * name, or takes a new slot, then copies the current group's formatting into it and records the
 * RTF-to-editor id mapping in the RtfSID table of the group returned by GetRtfGroup. ReadRtfList
 * fills e.list and ReadRtfListOr fills e.ListOr, storing each override's slot in rtf.XlateLs under
 * its ls number. FixStyleList then uses XlateLs to give bullet ids to styles whose RtfLs was
 * stored before the list tables were read. MakeRtfHiddenList, SetRtfFootnote and FmtRtfFootnoteNbr
 * work directly on e's lists, text lines and fonts.
 */
using System;

namespace CalvoTia {
    namespace TE {
        internal partial class CRtfr : COp {
            //===================================================
            //
            //  CRtfr::UpdateRtfStylesheet
            //
            //===================================================
            internal bool UpdateRtfStylesheet(tc.ClsRtf rtf) {
                // Returns false only when the RtfSID table cannot be grown or no style slot is
                // free; every other path, including skipped entries, returns true. type starts at
                // 2 and becomes 1 when the current group has the STYLE_RTF_CS flag. The same value
                // chooses which group id, ParaStyId for 2 or CharStyId for 1, is mapped.
                int sid, p, type = 2, i;
                int rtf_sid_id;
                tc.StrRtfGroup pGroup; // group variable
                string str;

                // GrpPlain is the group at index p returned by GetRtfGroup, and it holds the
                // RtfSID remapping table. Groups flagged STYLE_RTF_TS are not entered at all.
                tc.StrRtfGroup GrpPlain = GetRtfGroup(rtf, out p);
                if (True(rtf.group[rtf.GroupLevel].gflags2 & STYLE_RTF_TS))
                    return true;

                //remove whitespace and a trailing semicolon from name
                str = rtf.OutBuf.Trim();
                // Example: OutBuf " Heading 1;" trims to "Heading 1;", so i is 10; the semicolon
                // lowers it to 9 and str becomes "Heading 1". An empty buffer leaves str empty.
                i = str.Length;
                if (i > 0 && str[i - 1] == ';') i--;
                str = str.Substring(0, i);

                //Tie up loose ends with output text
                rtf.OutBufLen = 0;
                // Both the length and the string are reset together, so later readers of OutBuf
                // see an empty buffer.
                rtf.OutBuf = "";

                pGroup = rtf.group[rtf.GroupLevel];
                if (True(pGroup.gflags & STYLE_RTF_CS)) type = 1;
                if (type == 2)
                    rtf_sid_id = pGroup.ParaStyId;
                else
                    rtf_sid_id = pGroup.CharStyId;

                // A negative id leaves nothing to index in RtfSID, so the entry is skipped and
                // still counts as success.
                if (rtf_sid_id < 0)
                    return true;

                //Create storage id remapping table
                if (rtf_sid_id >= GrpPlain.MaxRtfSID) {
                    // The table grows to exactly rtf_sid_id + 1 entries. Example: MaxRtfSID 3 and
                    // id 7 give 8 entries; slots 3 to 7 are set to -1 (unmapped) and MaxRtfSID
                    // becomes 8. GrpPlain is then stored back at rtf.group[p].
                    GrpPlain.RtfSID = ReAlloc(GrpPlain.RtfSID, rtf_sid_id + 1);
                    // A null result is treated as an allocation failure: error 108 is reported and
                    // the update fails.
                    if (GrpPlain.RtfSID == null) {
                        PrintError(108, "UpdateRtfStyleSheet");
                        return false;
                    }
                    for (i = GrpPlain.MaxRtfSID; i <= rtf_sid_id; i++)
                        GrpPlain.RtfSID[i] = -1;
                    GrpPlain.MaxRtfSID = rtf_sid_id + 1;
                    rtf.group[p] = GrpPlain;
                }

                //Find ID in ter StyleId table
                for (sid = 0; sid < e.TotalSID; sid++)
                    if (e.StyleId[sid].InUse && e.StyleId[sid].type == type &&
                        strcmpi(str, e.StyleId[sid].name) == 0) {
                        break;
                    }
                // The search above stops at the first in-use entry of the same type whose name
                // matches ignoring case, so sid < TotalSID means a match. On a match the mapping
                // is recorded first. Entries 0 and 1 are then refilled from the RTF definition
                // only when RtfInput is below 2; every other match keeps its existing definition.
                if (sid < e.TotalSID) {
                    /* found in ter StyleId table */
                    GrpPlain.RtfSID[rtf_sid_id] = sid;
                    //special case for regular font, it may be unknown in rtf
                    //but we don't allow style change
                    if (sid > 1 || e.RtfInput >= 2)
                        return true;
                } else {
                    //did not find in ter StyleId table so create a new slot
                    if ((sid = GetStyleIdSlot()) < 0)
                        return false;
                    // A fresh slot is reset with NewStyleId before the fields below are filled, so
                    // any field not set below keeps NewStyleId's value.
                    e.StyleId[sid] = NewStyleId();
                }

                //fill in StyleId slot
                e.StyleId[sid].InUse = true;
                // All values come from pGroup, the group at the current level, not from GrpPlain.
                // TwipsSize is PointSize2 times 10, so 24 gives 240; the listlevel readers below
                // divide StyleId[0].TwipsSize by 10 to get PointSize2 back.
                e.StyleId[sid].type = type;
                e.StyleId[sid].RtfIndex = rtf_sid_id;
                // Assigned here as well because the new-slot path has not yet recorded the
                // mapping.
                GrpPlain.RtfSID[rtf_sid_id] = sid;
                e.StyleId[sid].name = str;
                e.StyleId[sid].next = pGroup.NextStyId; //not used in ter
                e.StyleId[sid].TypeFace = pGroup.TypeFace;
                e.StyleId[sid].FontFamily = 0;
                e.StyleId[sid].TwipsSize = pGroup.PointSize2 * 10;
                e.StyleId[sid].style = pGroup.style;
                e.StyleId[sid].TextColor = pGroup.TextColor;
                e.StyleId[sid].TextBkColor = pGroup.TextBkColor;
                e.StyleId[sid].UlineColor = pGroup.UlineColor;
                e.StyleId[sid].expand = pGroup.expand;
                e.StyleId[sid].CharScaleX = pGroup.CharScaleX;
                e.StyleId[sid].offset = pGroup.offset;
                e.StyleId[sid].LeftIndentTwips = pGroup.LeftIndent;
                e.StyleId[sid].RightIndentTwips = pGroup.RightIndent;
                e.StyleId[sid].FirstIndentTwips = pGroup.FirstIndent;
                e.StyleId[sid].ParaFlags = pGroup.flags;
                // Only the pflags bits in PFLAG_STYLES are kept on the style.
                e.StyleId[sid].pflags = pGroup.pflags & PFLAG_STYLES;
                e.StyleId[sid].shading = pGroup.ParShading;
                e.StyleId[sid].SpaceBefore = pGroup.SpaceBefore;
                e.StyleId[sid].SpaceAfter = pGroup.SpaceAfter;
                e.StyleId[sid].SpaceBetween = pGroup.SpaceBetween;
                e.StyleId[sid].LineSpacing = pGroup.LineSpacing;
                e.StyleId[sid].ParaBkColor = pGroup.ParaBkColor;
                e.StyleId[sid].ParaBorderColor = pGroup.ParaBorderColor;
                e.StyleId[sid].OutlineLevel = pGroup.OutlineLevel;
                // Type 1 styles also get flags bit 0x01; type 2 styles keep the flags the slot
                // already had.
                if (type == 1)
                    e.StyleId[sid].flags = 0x01;
                // A positive RtfLs marks the group with paragraph flag 0x08. It also resets blt
                // with NumberType 5 before ls and lvl are filled in below.
                if (pGroup.RtfLs > 0) {
                    pGroup.flags = pGroup.flags | 0x08;
                    tc.StrBlt blt = new tc.StrBlt();
                    pGroup.blt = blt.init();
                    pGroup.blt.NumberType = 5;
                }

                // XlateLs is read only after the list tables are in (ListRead) and only for an ls
                // inside the array. Otherwise ls is 0.
                if (rtf.ListRead && IsXlateLsIndex(rtf, pGroup.RtfLs))
                    pGroup.blt.ls = rtf.XlateLs[pGroup.RtfLs];
                else pGroup.blt.ls = 0;
                pGroup.blt.lvl = pGroup.ListLvl;
                // A bullet id is made only when flag 0x08 is set, either by the RtfLs step above
                // or because the group's flags already had it.
                if (True(pGroup.flags & 8))
                    e.StyleId[sid].BltId = NewBltId(0, pGroup.blt);
                // If the list tables are not read yet, the raw RtfLs is kept so that FixStyleList
                // can resolve it later. The value -1 tells FixStyleList to skip this style.
                if (rtf.ListRead)
                    e.StyleId[sid].RtfLs = -1;
                else e.StyleId[sid].RtfLs = pGroup.RtfLs;
                // The group's tab stops are registered through NewTabId, and the returned id is
                // kept on the style.
                e.StyleId[sid].TabId = NewTabId(0, pGroup.tab);

                // The changes made to pGroup's flags and blt are stored back into the group array
                // at the current level.
                rtf.group[rtf.GroupLevel] = pGroup;

                return true;
            }

            //===================================================
            //
            //  CRtfr::FixStyleList
            //
            //===================================================
            internal bool FixStyleList(tc.ClsRtf rtf) {
                // Resolves each in-use style with RtfLs above 0 whose XlateLs entry is in range
                // and nonzero. It sets ls on a copy of the style's current bullet entry and makes
                // a new bullet id from it. It then sets paragraph flag 0x08 and sets RtfLs to -1
                // so the style is not resolved again. Always returns true.
                tc.StrBlt b = new tc.StrBlt();
                int sid, p, idx;

                b = b.init();

                for (sid = 0; sid < e.TotalSID; sid++) {
                    if (!e.StyleId[sid].InUse || e.StyleId[sid].RtfLs <= 0)
                        continue;

                    idx = e.StyleId[sid].BltId;
                    // b is the style's current bullet entry, so only ls differs in the new bullet
                    // id.
                    b = e.TerBlt[idx];
                    p = e.StyleId[sid].RtfLs;
                    if (!IsXlateLsIndex(rtf, p)) continue;
                    b.ls = rtf.XlateLs[p];
                    // An XlateLs value of 0 counts as unresolved: the style is left untouched and
                    // keeps its RtfLs.
                    if (b.ls == 0) continue;

                    e.StyleId[sid].BltId = NewBltId(0, b);
                    e.StyleId[sid].ParaFlags |= 0x08;
                    e.StyleId[sid].RtfLs = -1;
                }
                return true;
            }

            //===================================================
            //
            //  CRtfr::ReadRtfList
            //
            //===================================================
            internal int ReadRtfList(tc.ClsRtf rtf) {
                // Reads words until the group level drops below the level at entry, building one
                // e.list entry for each list group. Returns 1 when GetRtfWord fails, 2 when no
                // list slot is free, any nonzero ProcessRtfControl result, and 0 at the end of the
                // table. IN_LIST, IN_LISTLEVEL and READ_TEXT record which groups are open, and the
                // sn_ variables hold the level where each one opened; a group end below that level
                // closes it.
                int i;
                int list_idx = -1,
                    start_group = rtf.GroupLevel,
                    current_lvl = 0,
                    LevelNumChars = 0;
                bool READ_TEXT = false;         //for leveltext
                bool IN_LISTLEVEL = false;      //for listlevel
                bool IN_LIST = false;           //for list
                int sn_lvl = 0;                 //leveltext group level
                int sn_ls_lvl = 0;              //list group level
                int sn_ln_lvl = 0;              //listlevel group level
                int MaxLst = 0;
                int result;
                tc.StrList e_list = new tc.StrList();
                string name = "";
                tc.StrListLevel curr_level;
                int len;

                tc.StrListLevel pls = new tc.StrListLevel();
                // curr_level is the working copy of one level. It is written into e_list.level
                // only when its listlevel group closes.
                curr_level = pls.init();

                start_group = rtf.GroupLevel;
                while (true) {
                    if (!GetRtfWord(rtf))
                        return 1;
                    if (rtf.GroupBegin) {
                        continue;
                    } else if (rtf.GroupEnd) {
                        // A group end below sn_lvl stops the collection of level text.
                        if (rtf.GroupLevel < sn_lvl) READ_TEXT = false;
                        if (IN_LIST && rtf.GroupLevel < sn_ls_lvl)
                        { // end of the list group
                            // The list is stored only if a listid gave it a slot; a list group
                            // without a listid is dropped. list_idx is reset, so the next list
                            // needs its own listid.
                            if (list_idx >= 0)
                                e.list[list_idx] = e_list;
                            IN_LIST = false;
                            list_idx = -1;
                        }
                        if (IN_LISTLEVEL && rtf.GroupLevel < sn_ln_lvl)
                        { // end of the listlevel group
                            IN_LISTLEVEL = false;
                            // The font values of the closed listlevel are read from
                            // rtf.group[GroupLevel + 1], the level of the group that just ended. A
                            // plain font gives FontId 0.
                            if (IsRtfPlainFont(rtf, ref rtf.group[rtf.GroupLevel + 1]))
                                curr_level.FontId = 0;
                            else
                                curr_level.FontId = GetRtfFontId(rtf, rtf.group[rtf.GroupLevel + 1]);
                            curr_level.FontStylesOff = rtf.group[rtf.GroupLevel + 1].StyleOff;
                            curr_level.StyleMask = rtf.group[rtf.GroupLevel + 1].StyleMask;
                            curr_level.CharMask = rtf.group[rtf.GroupLevel + 1].CharMask;
                            e_list.level[current_lvl] = curr_level;
                        }
                        if (rtf.GroupLevel < start_group) //back to level 1 - list over
                            break;
                        continue;
                    }
                    if (rtf.IsControlWord) {
                        if (strcmpi(rtf.CurWord, "list") == 0) {
                            // Every list starts with 9 default levels, and listsimple can reduce
                            // this to 1. current_lvl is set to -1 so that the first listlevel
                            // makes it 0.
                            e_list = new tc.StrList();
                            IN_LIST = true;
                            sn_ls_lvl = rtf.GroupLevel;
                            e_list.InUse = true;
                            e_list.LevelCount = MaxLst = 9;
                            e_list.level = new tc.StrListLevel[MaxLst];
                            for (i = 0; i < MaxLst; i++) {
                                tc.StrListLevel ls = new tc.StrListLevel();
                                e_list.level[i] = ls.init();
                            }
                            current_lvl = -1;
                        } else if (strcmpi(rtf.CurWord, "listtemplateid") == 0) {
                            e_list.TmplId = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "listrestarthdn") == 0) {
                            // Any nonzero parameter sets list flag bit 1.
                            if (True(rtf.IntParam))
                                e_list.flags = e_list.flags | 1;
                        } else if (strcmpi(rtf.CurWord, "listsimple") == 0 || strcmpi(rtf.CurWord, "listhybrid") == 0)
                        {
                            // listhybrid, and listsimple with parameter text "0", keep 9 levels;
                            // any other listsimple gives 1. The level array is rebuilt with
                            // default levels only when the count changes, and a rebuild discards
                            // any levels already filled.
                            if (strcmpi(rtf.CurWord, "listhybrid") == 0)
                                MaxLst = 9;
                            else if (rtf.param == "0")
                                MaxLst = 9;
                            else
                                MaxLst = 1;
                            if (e_list.LevelCount != MaxLst)
                            {
                                e_list.level = new tc.StrListLevel[MaxLst];
                                for (i = 0; i < MaxLst; i++) {
                                    tc.StrListLevel ls = new tc.StrListLevel();
                                    e_list.level[i] = ls.init();
                                }
                            }
                            e_list.LevelCount = MaxLst;
                        } else if (strcmpi(rtf.CurWord, "listname") == 0) {
                            // The name is the group's plain text, trimmed by ReadRtfGroupText,
                            // with one trailing semicolon removed; "Bullets;" becomes "Bullets".
                            ReadRtfGroupText(rtf, out name);
                            len = name.Length;
                            if (len > 0 && name[len - 1] == ';')
                                name = name.Substring(0, len - 1);
                            e_list.name = name;
                        } else if (strcmpi(rtf.CurWord, "listid") == 0) {
                            // The search skips slot 0. An in-use list with the same id is freed
                            // and its slot reused, so a repeated list id replaces the old list.
                            // Otherwise a new slot is taken, and if none is free the method
                            // returns 2.
                            e_list.id = rtf.IntParam;
                            for (i = 1; i < e.TotalLists; i++)
                                if (e.list[i].InUse && e.list[i].id == rtf.IntParam)
                                    break;
                            if (i < e.TotalLists) { // found a match - remove
                                list_idx = i;
                                FreeList(list_idx);
                            }
                            else {// if not found, put new list wherever
                                if ((list_idx = GetListSlot()) < 0)
                                    return 2;
                            }
                        } else if (strcmpi(rtf.CurWord, "listlevel") == 0) {
                            // Each listlevel moves to the next level index. Levels at or past
                            // MaxLst are ignored, and so are their level keywords below, since
                            // each one checks the range.
                            current_lvl++;
                            if (current_lvl >= 0 && current_lvl < MaxLst) {
                                curr_level = e_list.level[current_lvl];
                                // start defaults to 1 until a levelstartat word changes it.
                                curr_level.start = 1;
                                READ_TEXT = false;
                                IN_LISTLEVEL = true;
                                sn_ln_lvl = rtf.GroupLevel;
                                // The level's font state is restarted from defaults. The size
                                // comes from style 0 (TwipsSize / 10, so 240 gives 24), and the
                                // style and char masks start empty.
                                SetRtfFontDefault(rtf, rtf.group); //restart font state
                                if (e.TotalSID > 0 && e.StyleId[0].TwipsSize != 0)
                                    rtf.group[rtf.GroupLevel].PointSize2 = e.StyleId[0].TwipsSize / 10;
                                rtf.group[rtf.GroupLevel].StyleMask = 0;
                                rtf.group[rtf.GroupLevel].CharMask = 0;
                            }
                        } else if (strcmpi(rtf.CurWord, "levelstartat") == 0) {
                            if (current_lvl >= 0 && current_lvl < MaxLst)
                                curr_level.start = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "levelnfc") == 0) {
                            if (current_lvl >= 0 && current_lvl < MaxLst)
                                curr_level.NumType = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "leveljc") == 0) {
                            if (current_lvl >= 0 && current_lvl < MaxLst) {
                                // Bits 0xC0 are cleared first. Parameter 1 then sets 64, 2 sets
                                // 128, and any other value leaves both bits clear.
                                tc.ResetUintFlag(ref curr_level.flags, 0xC0);
                                if (rtf.IntParam == 1)
                                    curr_level.flags = curr_level.flags | 64;
                                else if (rtf.IntParam == 2)
                                    curr_level.flags = curr_level.flags | 128;
                            }
                        } else if (strcmpi(rtf.CurWord, "levelfollow") == 0) {
                            if (current_lvl >= 0 && current_lvl < MaxLst)
                                curr_level.CharAft = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "levelindent") == 0) {
                            if (current_lvl >= 0 && current_lvl < MaxLst)
                                curr_level.MinIndent = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "levelold") == 0) {
                            // levelold and levellegal set their bits only when the parameter is
                            // above 0. levelnorestart sets 0x20 whatever its parameter.
                            if (current_lvl >= 0 && current_lvl < MaxLst && rtf.IntParam > 0)
                                curr_level.flags = curr_level.flags | 0x02;
                        } else if (strcmpi(rtf.CurWord, "levellegal") == 0) {
                            if (current_lvl >= 0 && current_lvl < MaxLst && rtf.IntParam > 0)
                                curr_level.flags = curr_level.flags | 0x08;
                        } else if (strcmpi(rtf.CurWord, "levelnorestart") == 0) {
                            if (current_lvl >= 0 && current_lvl < MaxLst)
                                curr_level.flags = curr_level.flags | 0x20;
                        } else if (strcmpi(rtf.CurWord, "leveltext") == 0) {
                            // The group gets gflags bit 0x8000000 even when the level is out of
                            // range. Text collection starts only for a valid level, and it
                            // restarts at character 0.
                            rtf.group[rtf.GroupLevel].gflags = rtf.group[rtf.GroupLevel].gflags | 0x8000000;
                            if (current_lvl >= 0 && current_lvl < MaxLst) {
                                READ_TEXT = true;
                                sn_lvl = rtf.GroupLevel;
                                LevelNumChars = 0;
                            }
                        } else if (strcmpi(rtf.CurWord, "levelnumbers") == 0) {
                            // levelnumbers only marks the group with gflags bit 0x10000000; its
                            // content is not stored by this reader.
                            rtf.group[rtf.GroupLevel].gflags = rtf.group[rtf.GroupLevel].gflags | 0x10000000;
                        } else if ((result = ProcessRtfControl(rtf)) != 0) {
                            // Every other control word goes to ProcessRtfControl, and a nonzero
                            // result ends the read with that result.
                            return result;
                        }
                        continue;
                    }
                    // Text words count only while READ_TEXT is set. Pending OutBuf text comes
                    // first, then the word itself after skipping IgnoreCount leading characters.
                    // At most 49 characters are stored and index 49 is kept for '\0': 52
                    // characters read leave 49 stored, LevelNumChars clamped to 49, and text[49] =
                    // '\0'.
                    if (READ_TEXT) {
                        if (rtf.OutBufLen > 0) {
                            for (i = 0; i < rtf.OutBufLen; i++, LevelNumChars++) {
                                if (LevelNumChars < 49)
                                    curr_level.text[LevelNumChars] = rtf.OutBuf[i];
                            }
                        }
                        for (i = rtf.group[rtf.GroupLevel].IgnoreCount; i < rtf.WordLen; i++, LevelNumChars++) {
                            if (LevelNumChars < 49)
                                curr_level.text[LevelNumChars] = rtf.CurWord[i];
                        }
                        // OutBuf and IgnoreCount are cleared so the same characters are not copied
                        // again with the next word.
                        rtf.OutBuf = "";
                        rtf.OutBufLen = 0;
                        rtf.group[rtf.GroupLevel].IgnoreCount = 0;
                        if (LevelNumChars >= 49)
                            LevelNumChars = 49;
                        curr_level.text[LevelNumChars] = '\0';
                    }
                }
                // Reached only through the break at the end of the table.
                return 0;
            }

            //===================================================
            //
            //  CRtfr::ReadRtfListOr
            //
            //===================================================
            internal int ReadRtfListOr(tc.ClsRtf rtf) {
                // Reads the list override table up to the end of the group open on entry, building
                // one e.ListOr entry for each listoverride group. It also records that entry's
                // slot in rtf.XlateLs under its ls number. Returns 1 when GetRtfWord fails, 2 when
                // no override slot is free, any nonzero ProcessRtfControl result, and 0 at the
                // end.
                int i;
                int list_lvl = 0,
                    start_group = 0,
                    MaxLst_io = 0,
                    LevelNumChars = 0;
                bool READ_TEXT = false,         //for leveltext
                     IN_LISTLEVEL = false,      //for listlevel
                     LevelNum = false,          //for lfolevel
                     IN_OVERRIDE = false;       //for listoverride
                int sn_lvl = 0,                 //leveltext group level
                    sn_ll_lvl = 0,              //listlevel group level
                    sn_ln_lvl = 0,              //lfolevel group level
                    sn_io_lvl = 0;              //listoverride group level
                bool SetNum = false;

                tc.StrListOr e_list_or = new tc.StrListOr();
                int j, FontId, result;
                tc.StrListLevel curr_level;

                tc.StrListLevel pls = new tc.StrListLevel();
                curr_level = pls.init();
                READ_TEXT = false;

                start_group = rtf.GroupLevel;
                // RtfLs of every existing override is cleared. In the comparison below, entries
                // from earlier reads therefore count as reusable, while overrides stored by this
                // read keep a positive ls and are skipped.
                for (i = 0; i < e.TotalListOr; i++)
                    e.ListOr[i].RtfLs = 0;
                while (true) {
                    if (!GetRtfWord(rtf))
                        return 1;
                    if (rtf.GroupBegin) {
                        continue;
                    } else if (rtf.GroupEnd) {

                        if (rtf.GroupLevel < sn_lvl)
                            READ_TEXT = false;
                        // When an lfolevel group closes, the working level is written into the
                        // override's level array.
                        if (LevelNum && rtf.GroupLevel < sn_ln_lvl)
                        { // end of the lfolevel group
                            LevelNum = false;
                            if (list_lvl >= 0)
                                e_list_or.level[list_lvl] = curr_level;
                        }
                        if (IN_LISTLEVEL && rtf.GroupLevel < sn_ll_lvl)
                        { // end of the listlevel group
                            IN_LISTLEVEL = false;
                            // The font is replaced only when GetRtfFontId gives an id above 0.
                            // Otherwise a level copied from the list keeps its font.
                            FontId = GetRtfFontId(rtf, rtf.group[rtf.GroupLevel + 1]);
                            if (FontId > 0)
                                curr_level.FontId = FontId;
                            curr_level.FontStylesOff = rtf.group[rtf.GroupLevel + 1].StyleOff;
                            curr_level.StyleMask = rtf.group[rtf.GroupLevel + 1].StyleMask;
                            curr_level.CharMask = rtf.group[rtf.GroupLevel + 1].CharMask;
                        }

                        if (IN_OVERRIDE && rtf.GroupLevel < sn_io_lvl)
                        { // end of the listoverride group
                            IN_OVERRIDE = false;
                            // With RtfInput 2 or more, the first earlier in-use override (RtfLs 0)
                            // that IsSameListOr matches is freed and its slot j reused. Otherwise
                            // j equals TotalListOr and a new slot is taken; if none is free the
                            // method returns 2.
                            if (e.RtfInput >= 2) { // compare to the existing overrides
                                for (j = 0; j < e.TotalListOr; j++)
                                {
                                    if (!e.ListOr[j].InUse)
                                        continue;
                                    if (e.ListOr[j].RtfLs > 0)
                                        continue;
                                    if (IsSameListOr(e.ListOr[j], e_list_or)) {
                                        FreeListOr(j);
                                        break;
                                    }
                                }
                            } else j = e.TotalListOr;

                            if (j == e.TotalListOr)
                            {
                                if ((j = GetListOrSlot()) < 0)
                                    return 2;
                            }
                            // The override is stored. If its ls number fits in XlateLs, that ls
                            // now maps to slot j, which UpdateRtfStylesheet and FixStyleList read.
                            e.ListOr[j] = e_list_or;
                            if (IsXlateLsIndex(rtf, e_list_or.RtfLs))
                                rtf.XlateLs[e_list_or.RtfLs] = j; // this is for styles
                        }
                        if (rtf.GroupLevel < start_group) //back to level 1 - list over
                            break;
                        continue;
                    }
                    if (rtf.IsControlWord) {

                        if (strcmpi(rtf.CurWord, "listoverride") == 0) {
                            // Each override starts with no levels. listoverridecount sizes the
                            // level array, and lfolevel groups beyond that size are ignored.
                            e_list_or = new tc.StrListOr();
                            e_list_or.InUse = true;
                            e_list_or.LevelCount = MaxLst_io = 0;
                            list_lvl = -1;
                            IN_LISTLEVEL = false;
                            IN_OVERRIDE = true;
                            sn_io_lvl = rtf.GroupLevel;
                        } else if (strcmpi(rtf.CurWord, "listoverridecount") == 0) {
                            // A negative count becomes 0 and leaves level null. The array is
                            // rebuilt with default levels only when the count differs from the
                            // current one.
                            MaxLst_io = rtf.IntParam;
                            if (MaxLst_io < 0)
                                MaxLst_io = 0;
                            if (e_list_or.LevelCount != MaxLst_io)
                            {
                                e_list_or.level = null;
                                if (MaxLst_io > 0) {
                                    e_list_or.level = new tc.StrListLevel[MaxLst_io];
                                    for (i = 0; i < MaxLst_io; i++) {
                                        tc.StrListLevel curlvl = new tc.StrListLevel();
                                        e_list_or.level[i] = curlvl.init();
                                    }
                                }
                            }
                            e_list_or.LevelCount = MaxLst_io;
                        } else if (strcmpi(rtf.CurWord, "listid") == 0) {
                            // The search skips slot 0. When no list has this id, index TotalLists
                            // - 1 is used.
                            for (j = 1; j < e.TotalLists; j++)
                                if (e.list[j].InUse && e.list[j].id == rtf.IntParam)
                                    break;
                            if (j == e.TotalLists)
                                j = e.TotalLists - 1; //protect for listover before listable
                            e_list_or.ListIdx = j;
                        } else if (strcmpi(rtf.CurWord, "ls") == 0) {
                            e_list_or.RtfLs = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "lfolevel") == 0) {
                            // The working level starts as a Copy of the referenced list's level at
                            // the same index, so an override changes only what its own words set.
                            // If that list has fewer levels, the override's default level is used
                            // instead. SetNum is reset for each lfolevel.
                            ++list_lvl;
                            if (list_lvl >= 0 && list_lvl < MaxLst_io) {
                                LevelNum = true;
                                sn_ln_lvl = rtf.GroupLevel;
                                curr_level = e_list_or.level[list_lvl];
                                READ_TEXT = false;
                                tc.StrList list = e.list[e_list_or.ListIdx];
                                if (list_lvl < list.LevelCount)
                                {
                                    curr_level = list.level[list_lvl].Copy();
                                }
                                SetRtfFontDefault(rtf, rtf.group);

                                SetNum = false; // levelstartat only after listoverridestartat
                            }
                        } else if (strcmpi(rtf.CurWord, "listlevel") == 0) {
                            if (list_lvl >= 0 && list_lvl < MaxLst_io) {
                                IN_LISTLEVEL = true;
                                sn_ll_lvl = rtf.GroupLevel;
                                if (e.TotalSID > 0 && e.StyleId[0].TwipsSize != 0)
                                    rtf.group[rtf.GroupLevel].PointSize2 = e.StyleId[0].TwipsSize / 10;
                                rtf.group[rtf.GroupLevel].StyleMask = 0;
                                rtf.group[rtf.GroupLevel].CharMask = 0;
                                // do not reset curr_level style
                            }
                        } else if (strcmpi(rtf.CurWord, "listoverridestartat") == 0) {
                            // listoverridestartat sets SetNum, and sets flag 0x01 on a valid
                            // level. levelstartat changes start only after it, so an override
                            // without it keeps the list's start value.
                            SetNum = true;
                            if (list_lvl >= 0 && list_lvl < MaxLst_io)
                                curr_level.flags = curr_level.flags | 0x01;
                        } else if (strcmpi(rtf.CurWord, "levelnorestart") == 0) {
                            if (list_lvl >= 0 && list_lvl < MaxLst_io)
                                curr_level.flags = curr_level.flags | 0x20;
                        } else if (strcmpi(rtf.CurWord, "listoverrideformat") == 0) {
                            // listoverrideformat sets level flag 0x10.
                            if (list_lvl >= 0 && list_lvl < MaxLst_io)
                                curr_level.flags = curr_level.flags | 0x10;
                        } else if (strcmpi(rtf.CurWord, "levelstartat") == 0) {
                            if (list_lvl >= 0 && list_lvl < MaxLst_io && SetNum)
                                curr_level.start = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "levelnfc") == 0) {
                            if (list_lvl >= 0 && list_lvl < MaxLst_io)
                                curr_level.NumType = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "leveljc") == 0) {
                            if (list_lvl >= 0 && list_lvl < MaxLst_io) {
                                tc.ResetUintFlag(ref curr_level.flags, 0xC0);
                                if (rtf.IntParam == 1)
                                    curr_level.flags = curr_level.flags | 64;
                                else if (rtf.IntParam == 2)
                                    curr_level.flags = curr_level.flags | 128;
                            }
                        } else if (strcmpi(rtf.CurWord, "levelfollow") == 0) {
                            if (list_lvl >= 0 && list_lvl < MaxLst_io)
                                curr_level.CharAft = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "levelindent") == 0) {
                            if (list_lvl >= 0 && list_lvl < MaxLst_io)
                                curr_level.MinIndent = rtf.IntParam;
                        } else if (strcmpi(rtf.CurWord, "levellegal") == 0) {
                            if (list_lvl >= 0 && list_lvl < MaxLst_io && rtf.IntParam > 0)
                                curr_level.flags = curr_level.flags | 0x08;
                        } else if (strcmpi(rtf.CurWord, "leveltext") == 0) {
                            rtf.group[rtf.GroupLevel].gflags = rtf.group[rtf.GroupLevel].gflags | 0x8000000;
                            if (list_lvl >= 0 && list_lvl < MaxLst_io) {
                                READ_TEXT = true;
                                sn_lvl = rtf.GroupLevel;
                                LevelNumChars = 0;
                            }
                        } else if (strcmpi(rtf.CurWord, "levelnumbers") == 0) {
                            rtf.group[rtf.GroupLevel].gflags = rtf.group[rtf.GroupLevel].gflags | 0x10000000;
                        } else if ((result = ProcessRtfControl(rtf)) != 0)
                        {
                            return result;
                        }
                        continue;
                    }
                    // Level text is collected as in ReadRtfList: pending OutBuf text, then the
                    // word after IgnoreCount characters, capped at 49 characters plus the
                    // terminating '\0'.
                    if (READ_TEXT) {
                        /* write levelnumber-text word to listtext */
                        if (rtf.OutBufLen > 0) {
                            for (i = 0; i < rtf.OutBufLen; i++, LevelNumChars++) {
                                if (LevelNumChars < 49)
                                    curr_level.text[LevelNumChars] = rtf.OutBuf[i];
                            }
                        }
                        for (i = rtf.group[rtf.GroupLevel].IgnoreCount; i < rtf.WordLen; i++, LevelNumChars++) {
                            if (LevelNumChars < 49)
                                curr_level.text[LevelNumChars] = rtf.CurWord[i];
                        }
                        rtf.OutBuf = "";
                        rtf.OutBufLen = 0;
                        rtf.group[rtf.GroupLevel].IgnoreCount = 0;
                        if (LevelNumChars >= 49)
                            LevelNumChars = 49;
                        curr_level.text[LevelNumChars] = '\0';
                    }
                }
                return 0;
            }

            /// <summary>
            /// True only when XlateLs exists and ls is a valid index into it, so callers can index
            /// XlateLs without a bounds error.
            /// </summary>
            private static bool IsXlateLsIndex(tc.ClsRtf rtf, int ls) {
                return rtf.XlateLs != null && ls >= 0 && ls < rtf.XlateLs.Length;
            }

            //===================================================
            //
            //  CRtfr::MakeRtfHiddenList
            //
            //===================================================
            internal int MakeRtfHiddenList(tc.ClsRtf rtf) {
                // Creates a 9-level list and an override pointing at it, and returns the override
                // slot; returns 0 when either slot cannot be taken. The list id and template id
                // are one above the largest found among the first TotalLists entries. Example: a
                // highest id of 12 and template 40 give id 13 and template 41; when no value is
                // above 0, both become 1.
                int i, new_i, new_io;
                int lvls = 9;
                int id = 0, tmplt = 0;

                for (i = 0; i < e.TotalLists; i++) {
                    if (e.list[i].id > id) id = e.list[i].id;
                    if (e.list[i].TmplId > tmplt) tmplt = e.list[i].TmplId;
                }
                ++id; ++tmplt;

                if ((new_i = GetListSlot()) < 0)
                    return 0;
                e.list[new_i].InUse = true;
                e.list[new_i].id = id;
                e.list[new_i].TmplId = tmplt;
                e.list[new_i].FontId = 0;
                e.list[new_i].LevelCount = lvls;
                e.list[new_i].flags = 0;
                // The name is "hidden " followed by the slot index, for example "hidden 3".
                e.list[new_i].name = "hidden " + new_i.ToString();
                e.list[new_i].level = new tc.StrListLevel[lvls];
                tc.StrListLevel[] pl = e.list[new_i].level;
                // Each level gets NumType 255, start 1, CharAft 0 and an empty 50-character text
                // buffer.
                for (i = 0; i < lvls; i++) {
                    pl[i].NumType = 255;
                    pl[i].start = 1;
                    pl[i].CharAft = 0;
                    pl[i].text = new char[50];
                    pl[i].text[0] = '\0';
                }

                if ((new_io = GetListOrSlot()) < 0)
                    return 0;
                e.ListOr[new_io].InUse = true;
                e.ListOr[new_io].ListIdx = new_i;
                // The override is given LevelCount 0 and links to the new list through ListIdx.
                e.ListOr[new_io].LevelCount = 0;
                return new_io;
            }

            //===================================================
            //
            //  CRtfr::ReadRtfGroupText
            //
            //===================================================
            internal bool ReadRtfGroupText(tc.ClsRtf rtf, out string str) {
                // Concatenates the text words of the group open on entry, including text in nested
                // groups, and skips control words and group markers. It stops when the level drops
                // below the starting level or GetRtfWord fails. The result is trimmed, and true is
                // always returned.
                int level = rtf.GroupLevel;
                str = "";
                while (GetRtfWord(rtf)) {
                    if (rtf.GroupBegin) {
                        continue;
                    } else if (rtf.GroupEnd) {
                        if (rtf.GroupLevel < level) //end of the group
                            break;
                        continue;
                    } else if (rtf.IsControlWord) {
                        continue;
                    } else
                        str = str + rtf.CurWord;
                }
                str = str.Trim();
                return true;
            }

            //===================================================
            //
            //  CRtfr::SetRtfFootnote
            //
            //===================================================
            internal bool SetRtfFootnote(ref tc.StrRtfGroup pGroup, int line) {
                // An empty line returns true unchanged. Otherwise the font id of the line's last
                // character decides the outcome. If that font has none of the FNOTEALL bits,
                // SetTerCharStyle(1024, ...) runs with InputFontId set to that font. Whatever font
                // id InputFontId then holds is written to every character of the line and saved as
                // FootnoteRestFont, and InputFontId returns to -1.
                int j, p;
                ushort[] lpc;

                if (e.text[line].len == 0)
                    return true;

                p = e.text[line].len;
                // Because of the empty-line check above, lpc[p - 1] always has an element to read.
                lpc = OpenCfmt(line);

                // apply the footnote style to the font of the last char
                // and use that font for the whole line
                j = lpc[p - 1];
                if (False(e.TerFont[j].style & FNOTEALL)) {
                    e.InputFontId = j;
                    e.HilightType = 0;
                    e.SetTerCharStyle(1024, true, false);
                    for (j = 0; j < p; j++)
                        lpc[j] = (ushort)e.InputFontId;
                    e.FootnoteRestFont = e.InputFontId;
                    e.InputFontId = -1;

                    // replace a single character by the endnote marker
                    if (True((int)pGroup.EndnoteMarker) && p == 1) {
                        var l_obj = e.text[line].txt;
                        l_obj[0] = pGroup.EndnoteMarker;
                    }
                }

                CloseCfmt(line);
                // The marker is cleared whether or not it was used, so it does not carry over to a
                // later line.
                pGroup.EndnoteMarker = '\0';
                return true;
            }

            //===================================================
            //
            //  CRtfr::FmtRtfFootnoteNbr
            //
            //===================================================
            internal bool FmtRtfFootnoteNbr(tc.ClsRtf rtf, out string str, int nbr, int NumFmt) {
                // NumFmt 1 and 2 go through AlphaFormat, and 3 and 4 through romanize, passing
                // true for the odd code and false for the even one. Any other value gives plain
                // decimal, so nbr 12 gives "12". Always returns true.
                str = "";
                if (NumFmt == 1)
                    str = AlphaFormat(nbr, true);
                else if (NumFmt == 2)
                    str = AlphaFormat(nbr, false);
                else if (NumFmt == 3)
                    str = romanize(nbr, true);
                else if (NumFmt == 4)
                    str = romanize(nbr, false);
                else
                    str = nbr.ToString();
                return true;
            }
        }
    }
}
