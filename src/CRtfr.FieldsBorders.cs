/*
 * Reads the parts of an RTF stream that carry fields, form fields, bookmarks, tags, linked
 * pictures and the color table, and turns border codes into flag bits. Each reader records the
 * current group level and pulls words with GetRtfWord until a group end drops the level below that
 * mark. A reader returns 1 when the stream runs out and 0 otherwise. Results go into the shared
 * rtf state (group array, FieldCode, OutBuf, TagId) or into the editor tables reached through e,
 * and SendRtfText flushes buffered text. ReadRtfField dispatches on the field instruction keyword
 * and may call ReadRtfLinkedPicture, which resolves its file name through ResolveLinkFileName.
 */
using System;
using System.IO;
using System.Drawing;

namespace CalvoTia.TE
	{
	using static tc;

	internal partial class CRtfr:COp
		{
		// <editor-fold defaultstate="collapsed" desc="RTF parsing">

		//-------------------------------------------------------------------
		internal int ReadRtfFormField(ClsRtf rtf)
			{
			// Reads a form-field description group into a picture record and its form settings.
			// For a text form it then marks the enclosing field; for other forms it inserts the
			// picture. pict.FormId stays -1 unless an fftype word is seen, and in that case
			// nothing is produced.
			int i, j, k, level = 0;
			StrRtfPict pict;
			ClsForm form;
			bool NameIsOn = false;
			bool IsFFResFound = false;
			StrRtfGroup[] cGroup;
			StrRtfObject obj = default(StrRtfObject);

			int NameLevel = 0;

			cGroup = rtf.group;

			// make sure it is at least set to something
			if(rtf.group[rtf.GroupLevel].TypeFace.Length == 0)
				GetRtfDefaultFont(rtf);

			level = rtf.GroupLevel;
			pict = new StrRtfPict();
			pict.type = 6;

			pict.FormId = -1;
			// Until ffhps or ssfldw arrives, width and height are a tenth of the first font's
			// twips size, so 240 gives 24.
			pict.width = e.TerFont[0].TwipsSize / 10;
			pict.height = e.TerFont[0].TwipsSize / 10;
			form = new ClsForm();

			form.FontId = -1;
			form.TextBkColor = e.StatusBkColor;
			form.name = "";

			while(true)
				{
				if(!GetRtfWord(rtf))
					return 1;

				// The name collects plain text only while the reader stays at or inside the group
				// where ffname appeared. Leaving that group ends collection.
				if(NameIsOn && rtf.GroupLevel < NameLevel)
					NameIsOn = false;

				// if it is a group found
				if(rtf.GroupBegin)
					{
					}
				else if(rtf.GroupEnd)
					{
					// Only a group end that falls below the starting level closes the form field;
					// inner groups closing are ignored.
					if(rtf.GroupLevel < level)
						{
						break;
						}
					}
				else if(rtf.IsControlWord)
					{
					// fftype 0, 1 and 2 map to FormId 2, 3 and 4. Any other value leaves FormId
					// unchanged.
					if(strcmpi(rtf.CurWord, "fftype") == 0)
						{
						if(rtf.IntParam == 0)
							{
							pict.FormId = 2;
							}
						else if(rtf.IntParam == 1)
							{
							pict.FormId = 3;
							form.CtlClass = "CheckBox";
							}
						else if(rtf.IntParam == 2)
							{
							pict.FormId = 4;
							form.CtlClass = "ComboBox";
							}
						}
					else if(strcmpi(rtf.CurWord, "ssfldw") == 0)
						{
						pict.width = rtf.IntParam;
						form.flags |= 2;
						}
					else if(strcmpi(rtf.CurWord, "ffhps") == 0)
						{
						// The value is scaled by ten and used for both sides, so 20 gives a 200 by
						// 200 box, which is also kept as the original size. An ffhps after ssfldw
						// replaces that width.
						pict.height = pict.width = rtf.IntParam * 10;
						pict.OrigWidth = pict.width;
						pict.OrigHeight = pict.height;
						}
					else if(strcmpi(rtf.CurWord, "ffmaxlen") == 0)
						{
						form.MaxLen = rtf.IntParam;
						}
					else if(strcmpi(rtf.CurWord, "ssffborder") == 0)
						{
						continue;
						}
					else if(strcmpi(rtf.CurWord, "ffres") == 0)
						{
						// ffres takes precedence over ffdefres in either order, because after
						// ffres any later ffdefres is ignored. For a check box (FormId 3), a value
						// above 1 is reset to 0.
						form.InitNum = rtf.IntParam;
						if(pict.FormId == 3 && form.InitNum > 1)
							form.InitNum = 0;
						IsFFResFound = true;
						}
					else if(strcmpi(rtf.CurWord, "ffdefres") == 0 && !IsFFResFound)
						{
						form.InitNum = rtf.IntParam;
						if(pict.FormId == 3 && form.InitNum > 1)
							form.InitNum = 0;
						}
					else if(strcmpi(rtf.CurWord, "ffname") == 0)
						{
						NameIsOn = true;
						NameLevel = rtf.GroupLevel;
						}
					}
				else
					{
					if(NameIsOn)
						form.name += rtf.CurWord;
					}
				}

			// Without a recognised fftype the group is consumed and nothing is produced, but the
			// call still succeeds.
			if(pict.FormId < 0)
				return 0;
			pict.form = form;

			if(pict.FormId == 2)
				{
				// The field's group index comes from the current group's FieldGroup, which
				// ReadRtfField sets to the field's level. The code joins max length and name with
				// a bar, so 10 and "Name1" give "10|Name1".
				i = cGroup[rtf.GroupLevel].FieldGroup;
				cGroup[i].FieldId = 2;
				rtf.FieldCode = form.MaxLen.ToString() + "|" + form.name;

				//Find a unique region
				j = 70000;
				// The new region id is one above the highest AuxId of 70000 or more among fonts
				// with field id 2. For example, ids 70000 and 70003 give 70004, and no such font
				// gives 70000.
				for(k = 0; k < e.TotalFonts; k++)
					if(e.TerFont[k].FieldId == 2 && e.TerFont[k].AuxId >= j)
						j = e.TerFont[k].AuxId + 1;
				cGroup[i].AuxId = j;
				}
			else
				ImportRtfData(6, ref rtf.group[rtf.GroupLevel], null, pict, obj);

			return 0;
			}

		//---------------------------------------------
		internal int ReadRtfBookmark(ClsRtf rtf)
			{
			int level;
			int i;
			string s;

			// Collects the plain text of a bookmark group as its name and adds it to the tag chain
			// as a type 1 tag. Control words and inner group boundaries are skipped.
			level = rtf.GroupLevel;

			s = "";
			while(true)
				{
				if(!GetRtfWord(rtf))
					return 1;

				if(rtf.GroupBegin)
					{
					continue;
					}
				if(rtf.GroupEnd)
					{
					if(rtf.GroupLevel < level)
						{
						break;
						}
					continue;
					}
				if(rtf.IsControlWord)
					{
					continue;
					}

				// A word that would bring the name to 1000 characters or more is dropped, but a
				// shorter word after it can still be added.
				if(s.Length + rtf.CurWord.Length < 1000)
					s += rtf.CurWord;
				}

			s = s.Trim();
			// A name starting with "_Toc" produces no tag.
			if(s.IndexOf("_Toc") == 0)
				return 0;

			if(s.Length > 0)
				{
				//Add a tag
				i = GetTagSlot();
				// With no free slot the bookmark is dropped, but parsing still succeeds.
				if(i == -1)
					return 0;

				e.CharTag[i].InUse = true;
				e.CharTag[i].type = 1;
				e.CharTag[i].name = s;

				// The new slot is linked at the end of the chain that starts at TagId. For
				// example, TagId 5 with CharTag[5].next = 7 and new slot 9 sets CharTag[7].next =
				// 9. A next of 0 ends the chain.
				if(True(rtf.TagId))
					{
					int j = rtf.TagId;
					while(e.CharTag[j].next > 0)
						j = e.CharTag[j].next;
					e.CharTag[j].next = i;
					}
				else
					rtf.TagId = i;
				}

			return 0;
			}

		//---------------------------------------------
		internal int ReadRtfTag(ClsRtf rtf)
			{
			int level;
			int i;
			string s = "";
			string tag_text = "";
			int tag_int = 0;

			// Works like ReadRtfBookmark but makes a type 0 tag. An sstagint control word supplies
			// AuxInt, and the plain text after it becomes AuxText instead of part of the name.
			level = rtf.GroupLevel;
			s = "";
			bool done = true;
			bool tag_found = false;
			while(true)
				{
				if(!GetRtfWord(rtf))
					return 1;

				if(rtf.GroupBegin)
					{
					continue;
					}
				if(rtf.GroupEnd)
					{
					if(rtf.GroupLevel < level)
						{
						break;
						}
					continue;
					}
				if(rtf.IsControlWord)
					{
					// This compare is case-sensitive, unlike the strcmpi calls elsewhere. Clearing
					// done stops the name, and setting tag_found starts tag_text.
					if(rtf.CurWord == "sstagint")
						{
						tag_int = rtf.IntParam;
						done = false;
						tag_found = true;
						}
					continue;
					}

				if(done && s.Length + rtf.CurWord.Length < 1000)
					s += rtf.CurWord;
				if(tag_found)
					tag_text += rtf.CurWord;
				}

			// Only the name is trimmed, and tag_text keeps its spacing. With an empty name the tag
			// is dropped, even if tag_int and tag_text were read.
			s = s.Trim();

			if(s.Length > 0)
				{
				//Add a tag
				i = GetTagSlot();
				if(i == -1)
					return 0;

				e.CharTag[i].InUse = true;
				e.CharTag[i].type = 0;
				e.CharTag[i].AuxInt = tag_int;
				e.CharTag[i].AuxText = tag_text;
				e.CharTag[i].name = s;

				if(True(rtf.TagId))
					{
					int j = rtf.TagId;
					while(e.CharTag[j].next > 0)
						j = e.CharTag[j].next;
					e.CharTag[j].next = i;
					}
				else
					rtf.TagId = i;
				}

			return 0;
			}

		/*-------------------------------------------------------------------
			FUNCTION:	ReadRtfField
			PURPOSE:	TAG to read fields
			PARAMETERS:
				rtf		- RTF structure
			RETURNS:    01 for failure, 0 for success
			NOTES:		This reads a field, and inserts the data

		   	*/
		//-------------------------------------------------------------------
		internal int ReadRtfField(ClsRtf rtf)
			{
			int level, i = 0;
			int lvl, m;
			string s;
			string font_size = "";
			string font_name = "";
			char quote = (char)34;
			char sym_val = '\0';
			bool in_include = false;
			bool is_form_field = false;
			bool sym_found = false;
			bool is_form_text = false;
			bool in_font_name = false;
			bool in_font_size = false;
			bool is_merge = false;
			bool field_display = false;

			bool inst_found = false;
			int saved_style = 0;
			Color sym_color_fore = Color.Black;
			Color sym_color_back = Color.White;

			// Reads one field group. Its fldinst part decides what is emitted, and at fldrslt the
			// result is skipped or left to the caller. is_form_field means the instruction
			// produced its own output, so the result is skipped. field_display means the
			// instruction text is being kept as the field code.
			level = rtf.GroupLevel;
			// Bit 8192 is read before it is set, so orig_FieldGroup is true only when this group
			// already had it on entry. Several branches below behave differently then.
			bool orig_FieldGroup = True(rtf.group[level].gflags & 8192);
			rtf.group[level].gflags |= 8192;

			// set this so you know you are in a field
			rtf.group[level].FieldGroup = level;
			// At the start of a field whose group lacked the bit, an existing field code is
			// cleared unless InitFieldId is 2.
			if(True(rtf.FieldCode) && !orig_FieldGroup && rtf.InitFieldId != 2)
				rtf.FieldCode = null;

			while(true)
				{
				if(!GetRtfWord(rtf))
					return 1;

				if(rtf.GroupBegin)
					{
					continue;
					}
				if(rtf.GroupEnd)
					{
					if(rtf.GroupLevel < level)
						{
						break;
						}
					continue;
					}
				if(strcmpi(rtf.CurWord, "fldinst") == 0 && rtf.IsControlWord)
					{
					//If this is a reader or designer, we already know the info. Skip it.
					if(rtf.InitFieldId > 0)
						{
						SkipRtfGroup(rtf);
						inst_found = true;
						continue;
						}

					// i holds the level of the instruction group, and the inner loop ends when the
					// level falls below it.
					i = rtf.GroupLevel;

					// next group is the field codes
					while(true)
						{
						// Testing the current word before reading lets a branch that already
						// consumed the closing brace end the loop without reading past it.
						if(rtf.GroupEnd)
							{
							if(rtf.GroupLevel < i)
								{
								break;
								}
							}
						if(!GetRtfWord(rtf))
							return 1;

						if(rtf.GroupBegin)
							{
							continue;
							}
						if(rtf.GroupEnd)
							{
							if(rtf.GroupLevel < i)
								{
								break;
								}
							continue;
							}
						// Once in_include is set, the remaining words of the instruction are read
						// and discarded.
						if(in_include)
							{
							continue;
							}

						s = rtf.CurWord;
						if(rtf.IsControlWord)
							{
							if(field_display && s == "u")
								{
								char ch = (char)rtf.IntParam;
								rtf.FieldCode += new string(ch,1);
								//Add on these bytes
								rtf.group[rtf.GroupLevel].IgnoreCount = rtf.group[rtf.GroupLevel].UcIgnoreCount;
								continue;
								}
							// Other control words are applied as usual, and a nonzero result
							// aborts. The formfield word marks the field as producing its own
							// output.
							int ret = ProcessRtfControl(rtf);
							if(ret != 0)
								return ret;

							if(strcmpi(s, "formfield") == 0)
								is_form_field = true;

							continue;
							}

						s = s.Trim();
						if(s.Length == 0)
							continue;

						// When the group already had bit 8192 on entry, any keyword except
						// INCLUDEPICTURE makes the rest of the instruction skipped.
						if(orig_FieldGroup && strcmpi(s, "INCLUDEPICTURE") != 0)
							{
							in_include = true;
							continue;
							}

						if(field_display)
							{
							if(rtf.group[rtf.GroupLevel].IgnoreCount > 0)
								rtf.group[rtf.GroupLevel].IgnoreCount--;
							else
								rtf.FieldCode += s;
							continue;
							}

						inst_found = true;

						if(strcmpi(s, "SYMBOL") == 0 && !in_font_name)
							{
							// The word after SYMBOL is the character code. Font and size words
							// such as \f and \s follow it and are collected in the sym_found
							// branch.
							if(!GetRtfWord(rtf))
								return 1;
							s = rtf.CurWord.Trim();
							if(rtf.IsControlWord)
								continue;

							// Code 183 with a CharSet below 128 writes character 0x95 straight to
							// the output buffer and switches no font.
							if(s == "183" && rtf.group[rtf.GroupLevel].CharSet < 128)
								{
								rtf.OutBuf += new string('\x95', 1);
								rtf.OutBufLen++;
								is_form_field = true;
								continue;
								}

							sym_found = true;
							in_font_name = in_font_size = false;
							font_name = font_size = "";

							int tot, j;
							tot = s.Length;
							// Only an all-digit code is converted, so "61" gives character 61.
							for(j = 0; j < tot; j++)
								if(s[j] < '0' || s[j] > '9')
									break;
							if(j != tot)
								continue;

							lvl = rtf.GroupLevel;
							// Pending text is flushed before the font changes so that it keeps its
							// old font.
							if(rtf.OutBufLen > 0)
								if(!SendRtfText(rtf))
									return 1;

							e.TempString = s;
							sym_val = (char)ToInt(e.TempString);
							rtf.group[lvl].TypeFace = "Symbol";
							rtf.group[lvl].FontFamily = "";
							rtf.group[lvl].CharType = 0;
							// Style and both colors are saved here and put back just before the
							// symbol is sent.
							saved_style = rtf.group[lvl].style;
							sym_color_fore = rtf.group[lvl].TextColor;
							sym_color_back = rtf.group[lvl].TextBkColor;

							is_form_field = true;
							}
						else if(sym_found)
							{
							// "f" starts collecting the font name, "s" starts the size, and a lone
							// backslash ends both. The keyword itself is not collected because its
							// flag is set after the append.
							if(s == "\\")
								in_font_name = in_font_size = false;

							if(in_font_name)
								font_name += rtf.CurWord;
							if(in_font_size)
								font_size += rtf.CurWord;

							if(strcmpi(s, "f") == 0)
								in_font_name = true;
							if(strcmpi(s, "s") == 0)
								in_font_size = true;
							}
						else if(strcmpi(s, "s") == 0 && sym_found)
							{
							in_font_name = false;
							in_font_size = true;
							}
						else if(strcmpi(s, "PAGE") == 0)
							{
							lvl = rtf.GroupLevel;
							// Pending text is flushed first so it gets no field id. A
							// one-character placeholder "1" is then sent with the page field id.
							if(rtf.OutBufLen > 0)
								if(!SendRtfText(rtf))
									return 1;

							rtf.OutBuf = "1";
							rtf.OutBufLen = 1;
							rtf.group[lvl].FieldId = ID_PAGE_FIELD;
							if(!SendRtfText(rtf))
								return 1;
							is_form_field = true;
							}
						else if(strcmpi(s, "NUMPAGES") == 0 || strcmpi(s, "SSUSER1") == 0 || strcmpi(s, "SECTIONPAGES") == 0)
							{
							lvl = rtf.GroupLevel;
							if(rtf.OutBufLen > 0)
								if(!SendRtfText(rtf))
									return 1;

							rtf.OutBuf = "1"; // fill out space
							rtf.OutBufLen = 1;
							// NUMPAGES maps to id 5, SSUSER1 to 18, and SECTIONPAGES to 17.
							if(strcmpi(s, "NUMPAGES") == 0)
								rtf.group[lvl].FieldId = 5;
							else if(strcmpi(s, "SSUSER1") == 0)
								rtf.group[lvl].FieldId = 18;
							else
								rtf.group[lvl].FieldId = 17;
							if(!SendRtfText(rtf))
								return 1;
							is_form_field = true;
							}
						else if(strcmpi(s, "TIME") == 0 ||
								strcmpi(s, "DATE") == 0 ||
								strcmpi(s, "PRINTDATE") == 0)
							{
							string ds;
							string cs;

							//First, time to find the date
							ds = "";
							lvl = rtf.GroupLevel;
							int field, j;
							field = strcmpi(s, "PRINTDATE") == 0 ? 10 : 8;
							// Plain words up to the end of the current group form the date switch
							// text.
							while(GetRtfWord(rtf))
								{
								if(rtf.GroupBegin)
									{
									continue;
									}
								if(rtf.GroupEnd)
									{
									if(rtf.GroupLevel < lvl)
										{
										break;
										}
									continue;
									}

								if(!rtf.IsControlWord)
									ds += rtf.CurWord;
								}

							ds = ds.Trim();
							j = ds.Length;
							// The format is the first quoted part of the switch text. For \@
							// "dd/MM/yyyy", k points after the first quote and the scan stops at
							// the second quote, giving dd/MM/yyyy. With no closing quote the
							// format runs to the end, and with no quote at all it is empty.
							for(m = 0; m < j; m++)
								if(ds[m] == '"')
									break;
							if(m < j)
								{
								int k;

								k = m + 1;
								m = k;
								for(; m < j; m++)
									if(ds[m] == '"')
										break;
								cs = ds.Substring(k, m-k);
								}
							else
								cs = "";

							rtf.FieldCode = cs;

							// PRINTDATE stamps id 10 on every level from the field's up to the
							// current one and sends no text.
							if(field == 10)
								{
								//Do it all at once, not having to worry about %f
								for(j = level; j <= rtf.GroupLevel; j++)
									rtf.group[j].FieldId = field;
								}
							else
								{
								// TIME and DATE are formatted now. The text is sent with
								// GroupLevel raised by one, so id 8 is set on that next slot and
								// not the current one, and the level is lowered again afterwards.
								GetDateString(cs, out ds, -1);

								if(rtf.OutBufLen > 0)
									if(!SendRtfText(rtf))
										return 1;

								rtf.OutBuf = ds;
								rtf.OutBufLen = rtf.OutBuf.Length;

								rtf.GroupLevel++;
								rtf.group[rtf.GroupLevel].FieldId = field;

								if(!SendRtfText(rtf))
									return 1;

								rtf.GroupLevel--;
								is_form_field = true;
								}
							// If the date read already passed the end of the instruction group,
							// the instruction is finished.
							if(rtf.GroupLevel < i)
								break;
							}
						// if it is a table of contents
						else if((strcmpi(s, "TOC") == 0 && !e.HtmlMode) ||
								strcmpi(s, "LISTNUM") == 0 ||
								strcmpi(s, "AUTONUMLGL") == 0 ||
								strcmpi(s, "PAGEREF") == 0 ||
								strcmpi(s, "REF") == 0 ||
								strcmpi(s, "HYPERLINK") == 0)
							{
							// For these keywords the rest of the group text becomes the field code
							// and display mode starts. Each level gets the id (TOC 9, LISTNUM 11,
							// AUTONUMLGL 12, HYPERLINK 14, PAGEREF 16, REF 19) plus the style
							// found at the keyword.
							bool is_toc = strcmpi(s, "TOC") == 0;
							bool is_listnum = strcmpi(s, "LISTNUM") == 0;
							bool is_autonumlgl = strcmpi(s, "AUTONUMLGL") == 0;
							bool is_hyperlink = strcmpi(s, "HYPERLINK") == 0;
							bool is_pageref = strcmpi(s, "PAGEREF") == 0;
							bool is_ref = strcmpi(s, "REF") == 0;

							int sty = rtf.group[rtf.GroupLevel].style;
							ReadRtfGroupText(rtf, out s);
							rtf.FieldCode = s;
							field_display = true;

							for(m = level; m <= rtf.GroupLevel; m++)
								{
								if(is_toc)
									rtf.group[m].FieldId = 9;
								if(is_listnum)
									rtf.group[m].FieldId = 11;
								if(is_autonumlgl)
									rtf.group[m].FieldId = 12;
								if(is_hyperlink)
									rtf.group[m].FieldId = 14;
								if(is_pageref)
									rtf.group[m].FieldId = 16;
								if(is_ref)
									rtf.group[m].FieldId = 19;
								rtf.group[m].style |= sty;
								}

							if(rtf.GroupLevel < i)
								break;
							}
						else if(strcmpi(s, "EQ") == 0)
							{
							// In equation mode, the outer loop ends after this instruction, and an
							// X( word ends the instruction at once.
							e.RtfInEquation = true;
							is_form_field = true;
							}
						else if(strcmpi(s, "INCLUDEPICTURE") == 0)
							{
							// The remaining text is reduced to the quoted part and
							// slash-processed. When it had no quote, it is cut at the first space.
							ReadRtfGroupText(rtf, out s);

							//If the file contains quotes, it is not quoted!
							bool HasQuotes = s.IndexOf('\"') >= 0;
							//Parse out just the file name (all tokens enclosed in quotes)
							string s3 = ExtractQuotedText(s);
							//Format the file name
							StripSlashes(s3, out s);
							//Then eliminate all excess tokens
							int r = s.IndexOf(" ");
							if(!HasQuotes && r >= 0)
								s = s.Substring(0,r);

							//Now read in the file
							if(ReadRtfLinkedPicture(rtf, s) > 0)
								is_form_field = true;
							}
						else if(strcmpi(s, "SET") == 0 && !is_merge)
							{
							// SET and ASK skip the rest and count as output, so their result is
							// skipped. include and shape only skip the rest. None of these four
							// apply once MERGEFIELD has been seen.
							in_include = true;
							is_form_field = true;
							}
						else if(strcmpi(s, "ASK") == 0 && !is_merge)
							{
							in_include = true;
							is_form_field = true;
							}
						else if(strcmpi(s, "include") == 0 && !is_merge)
							{
							in_include = true;
							}
						else if(strcmpi(s, "shape") == 0 && !is_merge)
							{
							in_include = true;
							}
						else
							{
							if(e.RtfInEquation && strcmpi(s, "X(") == 0)
								{
								lvl = rtf.GroupLevel;
								if(rtf.OutBufLen > 0)
									if(!SendRtfText(rtf))
										return 1;

								// The pending text is flushed and bit 8192 is added to the style
								// before the instruction loop ends.
								rtf.group[lvl].style |= 8192;
								break;
								}

							//Determine if the field is something
							//that we can support.  If not, then don't
							//enable the other field results
							if(strcmpi(s, "FORMTEXT") == 0)
								{
								// FORMTEXT only counts at fldrslt when is_form_field was also set,
								// for example by a formfield word.
								is_form_text = true;
								continue; // don't set IsFormField
								}
							if(strcmpi(s, "FORMCHECKBOX") == 0 ||
								strcmpi(s, "FORMDROPDOWN") == 0)
								continue; // don't set IsFormField

							//This can't be supported.  Only pick up the result
							if(strcmpi(s, "MERGEFIELD") == 0)
								{
								// MERGEFIELD emits nothing and turns off the SET, ASK, include and
								// shape handling for later words.
								is_merge = true;
								continue;
								}

							if(strcmpi(s, "MERGEFIELD") != 0 &&
									!is_form_field && !e.HtmlMode)
								{
								string svOutBuf = "";
								// Any other keyword, outside HTML mode and before any output,
								// sends a literal "{". Pending text and a nonzero ignore count are
								// set aside first so the brace is sent alone and not skipped, and
								// both are restored afterwards.
								int svIgnoreCount = rtf.group[rtf.GroupLevel].IgnoreCount;
								if(svIgnoreCount > 0)
									{
									svOutBuf = rtf.OutBuf;
									rtf.OutBuf = "";
									rtf.OutBufLen = 0;
									rtf.group[rtf.GroupLevel].IgnoreCount = 0;
									}

								if(rtf.OutBufLen > 0)
									if(!SendRtfText(rtf))
										return 1;

								for(m = i; m <= rtf.GroupLevel; m++)
									rtf.group[m].FieldId = ID_TEXT_FIELD;

								int svStyle;
								svStyle = rtf.group[rtf.GroupLevel].style;
								// Style bit 512 applies only to the brace and is removed after it
								// is sent.
								rtf.group[rtf.GroupLevel].style |= 512;
								rtf.OutBuf = "{";
								rtf.OutBufLen = rtf.OutBuf.Length;

								if(!SendRtfText(rtf))
									return 1;
								rtf.group[rtf.GroupLevel].style = svStyle;

								//skip everything from here on!
								for(m = level; m <= rtf.GroupLevel; m++)
									rtf.group[m].gflags |= RTF3_SHOW_FIELD_RESULT;

								if(svIgnoreCount > 0)
									{
									rtf.OutBuf = svOutBuf;
									rtf.OutBufLen = svOutBuf.Length;
									rtf.group[rtf.GroupLevel].IgnoreCount = svIgnoreCount;
									}

								// This returns without reading the rest of the field. Every level
								// from the field's keeps RTF3_SHOW_FIELD_RESULT and the
								// instruction levels keep ID_TEXT_FIELD while the caller reads on.
								CopyToOutBuf(rtf);
								return 0;
								}
							}
						}

					// After the instruction, a SYMBOL field applies the collected font and size,
					// restores the saved style and colors, and sends its one character.
					if(sym_found)
						{
						lvl = rtf.GroupLevel;
						font_name = font_name.Trim();
						font_size = font_size.Trim();
						if(font_name.Length > 0)
							{
							StrRtfGroup group = GetRtfGroup(rtf);
							// A name wrapped in quotes loses both quotes, so "Wingdings" in quotes
							// becomes Wingdings. A single remaining trailing quote is then
							// removed.
							if(font_name.Length > 1 && font_name[0] == quote)
								{
								font_name = font_name.Substring(1, font_name.Length-2);
								font_name = font_name.Trim();
								}
							string s2 = font_name;
							int tot2 = s2.Length;
							if(tot2 > 0 && s2[tot2-1] == quote)
								font_name = s2.Substring(0, tot2-1);

							int j;
							// A match on name keeps the name, and a match on name2 swaps in name.
							// The font's CharSet is copied only when an entry matched before the
							// end of the table.
							for(j = 0; j < group.MaxRtfFonts; j++)
								{
								if(group.font[j].InUse)
									{
									if(strcmpi(group.font[j].name, font_name) == 0)
										{
										break;
										}
									if(strcmpi(group.font[j].name2, font_name) == 0)
										{
										font_name = group.font[j].name;
										break;
										}
									}
								}
							rtf.group[lvl].TypeFace = font_name;
							if(j < group.MaxRtfFonts)
								rtf.group[lvl].CharSet = group.font[j].CharSet;
							// Wingdings and Monotype Sorts force CharSet 2, and CharSet 2 resets
							// CharType to 0.
							if(strcmpi(font_name, "wingdings") == 0)
								rtf.group[lvl].CharSet = 2;
							if(strcmpi(font_name, "Monotype Sorts") == 0)
								rtf.group[lvl].CharSet = 2;
							if(rtf.group[lvl].CharSet == 2)
								rtf.group[lvl].CharType = 0;
							}

						if(font_size.Length > 0)
							{
							// The size is doubled into PointSize2, so 12 gives 24. A value of 0 or
							// less is ignored.
							int size = ToInt(font_size);
							if(size > 0)
								rtf.group[lvl].PointSize2 = size * 2;
							}

						rtf.group[lvl].style = saved_style;
						rtf.group[lvl].TextColor = sym_color_fore;
						rtf.group[lvl].TextBkColor = sym_color_back;

						rtf.OutBuf = new string(sym_val,1);
						rtf.OutBufLen = 1;
						if(!SendRtfText(rtf))
							return 1;
						}
					if(e.RtfInEquation)
						break;
					}
				else if(strcmpi(rtf.CurWord, "fldrslt") == 0 && rtf.IsControlWord)
					{
					// A form text result keeps FORMTEXT handling only if the field produced
					// output. It then gets flag 32768 and is left for the caller.
					if(!is_form_field)
						is_form_text = false;
					if(is_form_text)
						{
						i = rtf.GroupLevel;
						// if it is a user form, then be sure not to create a nested field
						rtf.group[i].gflags |= 32768;
						break;
						}

					// An outer field skips its result when the instruction produced output or no
					// instruction was found. Otherwise the loop ends and the caller reads the
					// result as ordinary text.
					if((is_form_field || !inst_found) && !orig_FieldGroup)
						SkipRtfGroup(rtf);
					else
						break;
					}
				}

			return 0;
			}

		/*-------------------------------------------------------------------
			FUNCTION:	ReadRtfLinkedPicture
			PURPOSE:	Read the linked pictures
			PARAMETERS:
				rtf		- RTF structure
			RETURNS:    -1 for failure, picture font id for success
			NOTES:		This reads the linked picture, and inserts the data

		   	*/
		//-------------------------------------------------------------------
		internal int ReadRtfLinkedPicture(ClsRtf rtf, string PictFile)
			{
			// Resolves the file name, checks it, inserts the picture, copies the group's style and
			// field data onto the picture's font entry, and applies any requested size. Returns -1
			// when the file is refused or the insert fails, and otherwise the picture's font
			// index.
			StrRtfGroup[] cGroup = rtf.group;
			StrRtfObject obj = default(StrRtfObject);

			int level = rtf.GroupLevel;

			int i;

			PictFile = ResolveLinkFileName(PictFile);

			// Only a file inside the folder of linked pictures is read: no address, share or path out of it.
			string dir = Path.GetFullPath(ResolveLinkFileName(".")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if(PictFile.IndexOf(':') > 1
				|| !Path.GetFullPath(PictFile).StartsWith(dir, StringComparison.Ordinal)
				|| !File.Exists(PictFile))
				return -1;

			i = e.TerInsertPictureFile(PictFile, false, 0, false);

			if(i <= 0)
				return -1;

			// Group style bits are added to those already on the new picture's font entry.
			ref StrFont font = ref e.TerFont[i];
			font.style |= cGroup[level].style;

			// The field id and field code are copied only when the group carries a field id.
			if(True(cGroup[level].FieldId))
				{
				e.TerFont[i].FieldId = cGroup[level].FieldId;
				if(True(rtf.FieldCode))
					{
					e.TerFont[i].FieldCode = rtf.FieldCode;
					}
				}

			StrRtfPict pict = new StrRtfPict();
			pict.PictId = i;

			ImportRtfData(6, ref rtf.group[rtf.GroupLevel], null, pict, obj);

			// The size is set when either dimension is given, converting twips to screen units.
			if(cGroup[level].LinkPictWidth > 0 || cGroup[level].LinkPictHeight > 0)
				e.TerSetPictSize(i, TwipsToScrX(cGroup[level].LinkPictWidth), TwipsToScrY(cGroup[level].LinkPictHeight));

			return i;
			}

		//--<<no ref-out>>
		internal string ResolveLinkFileName(string PictFile)
			{
			// Names with a drive colon, a leading backslash, a ".\" or "..\" start, or a file:,
			// http: or https: prefix are returned unchanged. Other names are prefixed by
			// LinkPictDir, then UserDir, then the folder of an absolute or dot-relative DocName.
			bool IsAbsolute =
				(PictFile.Length > 1 && PictFile[1] == ':') ||
				(PictFile.Length > 0 && PictFile[0] == '\\') ||
				(PictFile.IndexOf("..\\") == 0) ||
				(PictFile.IndexOf(".\\") == 0) ||
				(PictFile.IndexOf("file:") == 0) ||
				(PictFile.IndexOf("http:") == 0) ||
				(PictFile.IndexOf("https:") == 0);

			if(!IsAbsolute)
				{
				//Build a relative path
				if(e.LinkPictDir.Length > 0)
					{
					//Base the location off this one
					PictFile = e.LinkPictDir + "\\" + PictFile;
					}
				else
					{
					string s3 = "";
					if(e.UserDir.Length > 0)
						{
						s3 = e.UserDir;
						}
					else if(
						(e.DocName.Length > 0 && (e.DocName[0] == '\\'))	//We have an absolute path
						||
						(
						(e.DocName.Length > 1 && (e.DocName[1] == ':'))
						||
						(e.DocName.IndexOf("..\\") == 0)
						||
						(e.DocName.IndexOf(".\\") == 0))
						)
						{
						// The scan finds the last backslash of DocName, so C:\docs\a.rtf gives
						// C:\docs. With no backslash after the first character, i reaches 0 and no
						// prefix is used.
						int len = e.DocName.Length;
						s3 = e.DocName;
						int i = len-1;
						for(; i>0; i--)
							if(s3[i] == '\\')
								break;
						s3 = s3.Substring(0,i);
						}

					if(s3.Length > 0)
						{
						// A backslash is added only when the folder does not already end with one.
						if(s3[s3.Length-1] != '\\')
							s3 += "\\";
						s3 += PictFile;
						PictFile = s3;
						}
					}
				}

			return PictFile;
			}

		/*-------------------------------------------------------------------
			FUNCTION:	ReadRtfColorTable
			PURPOSE:	Read the Color table
			PARAMETERS:
				rtf		- RTF structure
			RETURNS:    01 for failure, 0 for success

		   	*/
		//-------------------------------------------------------------------
		internal int ReadRtfColorTable(ClsRtf rtf)
			{
			int level = 0;
			int TotIndexCount = 0;
			StrRtfColor[]  cColor;
			StrRtfGroup[]  cGroup = rtf.group;

			// The color array belongs to the group slot returned by GetRtfGroup, and entries are
			// filled in order as each ; is read.
			GetRtfGroup(rtf, out int RtfGroupSlot);
			cColor = cGroup[RtfGroupSlot].color;

			int i;
			// setup the defaults - always at least one default
			for(i=0; i<e.MaxRtfColors; i++)
				{
				cColor[i].color = e.TerFont[0].TextColor;
				if(cColor[i].color == Color.Black)
					cColor[i].color = CLR_AUTO;
				}

			level = rtf.GroupLevel;

			// This flag is on while the table is read and is switched off after the normal end of
			// the group.
			rtf.IgnoreCrLfInControlWord = true;
			int R1, G1, B1;
			while(true)
				{
				if(!GetRtfWord(rtf))
					return 1;

				if(rtf.GroupBegin)
					{
					continue;
					}
				if(rtf.GroupEnd)
					{
					if(rtf.GroupLevel < level)
						{
						break;
						}
					continue;
					}
				if(rtf.IsControlWord)
					{
					// Each color word rebuilds the current entry from its stored channels with one
					// channel replaced, so \red255\green128\blue0 gives (255,128,0). The byte cast
					// keeps only the low 8 bits, so 300 becomes 44.
					R1 = cColor[TotIndexCount].color.R;
					G1 = cColor[TotIndexCount].color.G;
					B1 = cColor[TotIndexCount].color.B;

					if(strcmpi(rtf.CurWord, "red") == 0)
						R1 = (byte) rtf.IntParam;
					else if(strcmpi(rtf.CurWord, "green") == 0)
						G1 = (byte) rtf.IntParam;
					else if(strcmpi(rtf.CurWord, "blue") == 0)
						B1 = (byte) rtf.IntParam;

				cColor[TotIndexCount].color = ToColor((byte) R1, (byte) G1, (byte) B1);
					continue;
					}

				if(strcmpi(rtf.CurWord, ";") == 0)
					{
					// A semicolon ends an entry. When the index reaches the capacity, the array
					// grows by 50 and is stored in both the group and the local variable, so later
					// writes go to the new array.
					TotIndexCount++;
					if(TotIndexCount >= e.MaxRtfColors)
						{
						int color_new = 50;
						cGroup[RtfGroupSlot].color =
							cColor = ReAlloc(cColor, e.MaxRtfColors + color_new);
						e.MaxRtfColors += color_new;
						}
					}
				else
					{
					//Skip this data.  It is a color name, which we don't support
					}
				}

			// The color count equals the number of semicolons read.
			cGroup[RtfGroupSlot].TotalRtfColors = TotIndexCount;

			rtf.IgnoreCrLfInControlWord = false;
			return 0;
			}

		/*-------------------------------------------------------------------
			FUNCTION:	SetRtfParaBorders
			PURPOSE:	sets the border for the paragraph
			PARAMETERS:
				group		- RTF group
				BorderType	- border type
			RETURNS:    true

		   	*/
		//-------------------------------------------------------------------
		internal bool SetRtfParaBorders(ref StrRtfGroup group, int BorderType)
			{
			//If selected, add on paragraph border explicitly
			if(BorderType == 12)
				group.flags |= PARA_BOX;
			// Border types 12, 2, 3, 0, 1 and 18 each add one bit to group.flags, and bits already
			// set stay. Any other type changes nothing, and the result is true in every case.
			if(BorderType == 2)
				group.flags |= 64;
			if(BorderType == 3)
				group.flags |= 128;
			if(BorderType == 0)
				group.flags |= 16;
			if(BorderType == 1)
				group.flags |= 32;
			if(BorderType == 18)
				group.flags |= 65536;

			return true;
			}

		/*-------------------------------------------------------------------
			FUNCTION:	SetRtfSectBorders
			PURPOSE:	sets the border for the section
			PARAMETERS:
				group		- RTF group
				BorderType	- border type
			RETURNS:    true

		   	*/
		//-------------------------------------------------------------------
		internal bool SetRtfSectBorders(ref StrRtfGroup group, int BorderType)
			{
			// Types 16, 17, 14 and 15 set section bits 4, 8, 1 and 2 and use side slots 2, 3, 0
			// and 1. Width and spacing are copied from the group arrays at BorderType into the
			// section arrays at that slot, so type 14 copies group.BorderWidth[14] into
			// BorderWidth[0]. Other types leave the section unchanged.
			int b = -1;
			ClsRtf rtf = group.rtf;
			//If selected, add on section border explicitly
			if(BorderType == 16)
				{
				rtf.sect.border |= 4;
				b = 2;
				}

			if(BorderType == 17)
				{
				rtf.sect.border |= 8;
				b = 3;
				}

			if(BorderType == 14)
				{
				rtf.sect.border |= 1;
				b = 0;
				}

			if(BorderType == 15)
				{
				rtf.sect.border |= 2;
				b = 1;
				}

			if(b >= 0)
				{
				rtf.sect.BorderWidth[b] = group.BorderWidth[BorderType];
				rtf.sect.BorderSpace[b] = group.BorderSpace[BorderType];
				}

			return true;
			}
		}// </editor-fold>
	}
