/*
 * Loads RTF through InsertRtfBuf strings and through TerInsertRtfFile on data/sample.rtf, then
 * checks what the control holds. The checks cover text lines, fonts reached through
 * rtfr.GetCurCfmt, paragraph entries in PfmtId, styles, lists, tables, sections, fields, pictures
 * and shapes. Lines are looked up by their text with Find, so the facts depend on the sample's
 * wording, not on where its lines fall. A missing line fails with that text in the message. Every
 * fact builds a new control, or several, so nothing carries over.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

namespace CalvoTia.TE.Tests
{
	/// <summary>Loading RTF into the control (issue 3): the two jobs, then what the document holds.</summary>
	public class RtfReaderTests
	{
		static string Sample([CallerFilePath] string src = "")
		{
			// CallerFilePath supplies this source file's path at compile time, so the sample is
			// found beside it whatever the working directory is.
			return Path.Combine(Path.GetDirectoryName(src), "data", "sample.rtf");
		}

		static Tern LoadSample()
		{
			var t = TestTern.Create();
			Assert.True(t.TerInsertRtfFile(Sample(), 0, 0, false));
			return t;
		}

		static string[] Lines(Tern t)
		{
			// The lines come back through TestTern.Line, without paragraph, cell or row end
			// characters.
			return Enumerable.Range(0, t.TotalLines).Select(i => TestTern.Line(t, i)).ToArray();
		}

		static int Find(Tern t, string text)
		{
			// When the same text appears on several lines, the first one is returned.
			int i = Array.IndexOf(Lines(t), text);
			Assert.True(i >= 0, "no line " + text);
			return i;
		}

		static tc.StrFont Font(Tern t, int line, int col)
		{
			// GetCurCfmt gives the font entry id in force at that line and column.
			return t.TerFont[t.rtfr.GetCurCfmt(line, col)];
		}

		static tc.StrPfmt Para(Tern t, string text)
		{
			return t.PfmtId[t.text[Find(t, text)].pfmt];
		}

		[Fact]
		public void InsertRtfBufInsertsText()
		{
			var t = TestTern.Create();
			Assert.True(t.InsertRtfBuf(@"{\rtf1 {\b Bold} text\par}", 0, 0, false));
			Assert.Equal("Bold text", TestTern.Line(t, 0));
			// Column 0 is inside the bold group; column 5 is the "t" of "text", after the group
			// closes.
			Assert.Equal(tc.STYLE_BOLD, Font(t, 0, 0).style & tc.STYLE_BOLD);
			Assert.Equal(0, Font(t, 0, 5).style & tc.STYLE_BOLD);
		}

		[Fact]
		public void TerInsertRtfFileLoadsSample()
		{
			var t = LoadSample();
			var lines = Lines(t);
			Assert.Equal("Heading", lines[Find(t, "Page header") + 3]);	// the header block, then the body
			Assert.DoesNotContain(lines, l => l.Contains("Normal;"));	// style names stay in the style sheet
			// Trailing empty lines are skipped, so the last line with text must be the second
			// section's.
			Assert.Equal("Second section", lines.Last(s => s.Length > 0));
		}

		[Fact]
		public void CharacterFormats()
		{
			var t = LoadSample();
			int l = Find(t, "Plain bold italic underline strike big red courier x2 H2O");
			string s = TestTern.Line(t, l);
			// Each word is located by its first occurrence. So "2 H" finds the superscript 2 after
			// x, and "H2" + 1 finds the subscript 2 of H2O.
			Func<string, tc.StrFont> at = w => Font(t, l, s.IndexOf(w));
			Assert.Equal("Times New Roman", at("Plain").TypeFace);
			// TwipsSize is in twentieths of a point, so 240 is 12 pt and the 360 below is 18 pt.
			Assert.Equal(240, at("Plain").TwipsSize);
			Assert.Equal(0, at("Plain").style);
			Assert.Equal(tc.STYLE_BOLD, at("bold").style);
			Assert.Equal(tc.STYLE_ITAL, at("italic").style);
			Assert.Equal(tc.STYLE_ULINE, at("underline").style);
			Assert.Equal(tc.STYLE_STRIKE, at("strike").style);
			Assert.Equal(360, at("big").TwipsSize);
			Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), at("red").TextColor.ToArgb());
			Assert.Equal("Courier New", at("courier").TypeFace);
			Assert.Equal(tc.STYLE_SUPER, at("2 H").style);
			Assert.Equal(tc.STYLE_SUB, Font(t, l, s.IndexOf("H2") + 1).style);
			Assert.True(at("big").height > at("Plain").height);	// screen metrics of the created fonts
		}

		[Fact]
		public void ParagraphFormats()
		{
			var t = LoadSample();
			// Comparing the whole flags value means no other paragraph bit may be set.
			Assert.Equal(tc.PARA_ALIGN_CENTER, Para(t, "Centered").flags);
			Assert.Equal(tc.PARA_ALIGN_RIGHT, Para(t, "Right").flags);
			var p = Para(t, "Indented paragraph.");
			Assert.Equal(tc.PARA_JUSTIFY, p.flags);
			Assert.Equal(new[] { 720, 360, -360, 120, 240 }, new[] { p.LeftIndentTwips, p.RightIndentTwips, p.FirstIndentTwips, p.SpaceBefore, p.SpaceAfter });
			// At 96 dpi, 1440 twips are 96 pixels, so 720 twips give 48, 360 give 24 and -360 give
			// -24.
			Assert.Equal(new[] { 48, 24, -24 }, new[] { p.LeftIndent, p.RightIndent, p.FirstIndent });	// pixels at 96 dpi
			// The tab stops come through the paragraph's TabId into TerTab.
			var tab = t.TerTab[Para(t, "a\tb\tc").TabId];
			Assert.Equal(2, tab.count);
			Assert.Equal(new[] { 2880, 5760 }, new[] { tab.pos[0], tab.pos[1] });
			Assert.Equal(new[] { tc.TAB_LEFT, tc.TAB_RIGHT }, new[] { tab.type[0], tab.type[1] });
			Assert.Equal(16 | 32, Para(t, "Bordered").flags);	// top and bottom border
		}

		[Fact]
		public void StylesAndLists()
		{
			var t = LoadSample();
			// Only the first TotalSID entries are real styles, and none may have an empty name.
			var names = t.StyleId.Take(t.TotalSID).Select(s => s.name).ToArray();
			Assert.Contains("heading 1", names);
			Assert.DoesNotContain("", names);
			var h = t.StyleId[Para(t, "Heading").StyId];
			Assert.Equal("heading 1", h.name);
			// The heading style carries 240 and 60 twips of spacing and a 320 twip size, which is
			// 16 pt.
			Assert.Equal(new[] { tc.STYLE_PARA, 240, 60, 320 }, new[] { h.type, h.SpaceBefore, h.SpaceAfter, h.TwipsSize });
			// A character font in a styled paragraph records that paragraph's style id.
			Assert.Equal(Para(t, "Heading").StyId, Font(t, Find(t, "Heading"), 0).ParaStyId);
			var strong = t.StyleId[Array.IndexOf(names, "Strong")];
			Assert.Equal(tc.STYLE_CHAR, strong.type);
			Assert.Equal(tc.STYLE_BOLD, strong.style);

			var item = Para(t, "Item one");
			Assert.Equal(item.BltId, Para(t, "Item two").BltId);
			Assert.Equal(720, item.LeftIndentTwips);
			// The list is reached through a chain: the paragraph's BltId, then the bullet entry's
			// ls, then ListOr, then ListIdx into list.
			var lo = t.ListOr[t.TerBlt[item.BltId].ls];
			var level = t.list[lo.ListIdx].level[0];
			Assert.Equal(100, t.list[lo.ListIdx].id);
			Assert.Equal(23, level.NumType);	// bullet
			Assert.Equal("\x01\u2022;", new string(level.text).TrimEnd('\0'));	// \'01 length byte kept
		}

		[Fact]
		public void TableRowsCellsAndNestedTable()
		{
			var t = LoadSample();
			// The cid of a line's text is the cell that holds it.
			int a1 = t.text[Find(t, "A1")].cid, b1 = t.text[Find(t, "B1")].cid, a2 = t.text[Find(t, "A2")].cid;
			int b2 = t.text[Find(t, "B2")].cid, n1 = t.text[Find(t, "N1")].cid, n2 = t.text[Find(t, "N2")].cid;
			var c = t.cell;
			// Cell x and width are in twips from \cellx3000: A1 spans 0 to 3000 and B1 starts at
			// 3000.
			Assert.Equal(new[] { 0, 3000, 0, 3000 }, new[] { c[a1].x, c[b1].x, c[a1].level, c[a1].width });
			Assert.Equal(b1, c[a1].NextCell);
			Assert.Equal(c[a1].row, c[b1].row);
			var r1 = t.TableRow[c[a1].row];
			// A row lists its first and last cells and links forward to the next row, which in
			// turn links back through PrevRow.
			Assert.Equal(new[] { a1, b1, c[a2].row }, new[] { r1.FirstCell, r1.LastCell, r1.NextRow });
			Assert.Equal(c[a1].row, t.TableRow[c[a2].row].PrevRow);
			// The nested cells are at level 1 and belong to B2. Their row is separate from A2's,
			// and A2's row still runs from A2 to B2.
			Assert.Equal(new[] { 1, 1, b2, b2 }, new[] { c[n1].level, c[n2].level, c[n1].ParentCell, c[n2].ParentCell });
			Assert.Equal(n2, c[n1].NextCell);
			Assert.NotEqual(c[a2].row, c[n1].row);
			Assert.Equal(new[] { a2, b2 }, new[] { t.TableRow[c[a2].row].FirstCell, t.TableRow[c[a2].row].LastCell });
			Assert.Equal(tc.ROW_CHAR, t.text[Find(t, "N2") + 1].txt[0]);	// the nested row ends before B2's text
		}

		[Fact]
		public void TableInsertedInANestedCellGoesBeforeTheCellsFirstLine()
		{
			var t = TestTern.Create();
			Assert.True(t.InsertRtfBuf(@"{\rtf1\trowd\cellx3000\pard\intbl\itap1 A\cell\pard\intbl\itap2 N1a\par N1b\nestcell"
				+ @"{\*\nesttableprops\trowd\cellx3000\nestrow}{\nonesttables\par}\pard\intbl\itap1 B\cell\row}", 0, 0, false));
			// The table X is inserted at column 0 of N1b's line.
			Assert.True(t.InsertRtfBuf(@"{\rtf1\trowd\cellx1000\pard\intbl X\cell\row}", Find(t, "N1b"), 0, false));
			// X's line and its row line come just before N1a, the nested cell's first line, rather
			// than before N1b.
			Assert.Equal(Find(t, "X") + 2, Find(t, "N1a"));
		}

		[Fact]
		public void SectionsAndHeader()
		{
			var t = LoadSample();
			Assert.Equal(2, t.TotalSects);
			Assert.Equal(Find(t, "Second section"), t.TerSect[1].FirstLine);
			int h = Find(t, "Page header");
			// The header block opens on the line before its text and closes on a HEADER_CHAR line
			// after it.
			Assert.Equal(h - 1, t.TerSect1[0].hdr.FirstLine);
			Assert.True(t.TerSect1[0].hdr.LastLine > h);
			Assert.Equal(tc.HEADER_CHAR, t.text[t.TerSect1[0].hdr.LastLine].txt[0]);
			Assert.Equal(tc.RTFLAG_HEADER | tc.PARA_ALIGN_CENTER, Para(t, "Page header").flags);

			t = TestTern.Create();	// a section's paper: A4 landscape
			Assert.True(t.InsertRtfBuf(@"{\rtf1\paperw16838\paperh11906\landscape A\par\sect B\par}", 0, 0, false));
			Assert.False(t.TerSect[0].IsPortrait);
			// Page sizes are in inches, with twips divided by 1440: 16838 / 1440 gives 11.69 and
			// 11906 / 1440 gives 8.27.
			Assert.Equal(11.69, t.TerSect1[0].PgWidth, 2);
			Assert.Equal(8.27, t.TerSect1[0].PgHeight, 2);
			Assert.Equal(Find(t, "B"), t.TerSect[1].FirstLine);
		}

		[Fact]
		public void FieldBookmarkFootnoteAndCharacters()
		{
			var t = LoadSample();
			int l = Find(t, "Link: example");
			// Column 6 is just past "Link: ", inside the link text; column 0 has no field.
			Assert.Equal(14, Font(t, l, 6).FieldId);	// hyperlink
			Assert.Contains("http://example.com/", Font(t, l, 6).FieldCode);
			Assert.Equal(0, Font(t, l, 0).FieldId);

			l = Find(t, "Bookmarked");
			// The first character tag of the line carries the bookmark's name.
			var tag = t.CharTag[t.text[l].ctid[0]];
			Assert.Equal("mark", tag.name);
			Assert.Equal(1, tag.type);

			l = Find(t, "Note11 Footnote text.");
			Assert.Equal(0, Font(t, l, 0).style & tc.STYLE_FOOTNOTE);
			// In "Note11", column 4 is the first 1, the reference mark; column 8 is inside
			// "Footnote".
			Assert.Equal(tc.STYLE_SUPER, Font(t, l, 4).style & tc.STYLE_SUPER);	// the reference mark
			Assert.Equal(tc.STYLE_FOOTNOTE, Font(t, l, 8).style & tc.STYLE_FOOTNOTE);	// the note's text
			Assert.Equal(65536u, t.text[l].flags & 65536);

			Find(t, "Unicode \u00e9 and hex caf\u00e9");
		}

		[Fact]
		public void PictureAndFormFields()
		{
			var t = LoadSample();
			int l = Find(t, "\x18");
			var p = Font(t, l, 0);
			Assert.Equal(128, p.style & 128);
			// The picture character's font entry holds both the picture's size and its screen
			// height and width.
			Assert.Equal(new[] { 300, 300, 20, 20 }, new[] { p.PictWidth, p.PictHeight, p.height, p.CharWidth[0x18] });
			Assert.Equal(new[] { 2, 2 }, new[] { p.image.Width, p.image.Height });	// the PNG data decoded

			l = Find(t, "Name: John");
			// Column 6 is in the field's result, just after "Name: ".
			Assert.Equal(2, Font(t, l, 6).FieldId);	// text form field over its result
			Assert.Equal("0|Name", Font(t, l, 6).FieldCode);

			t = TestTern.Create();
			Assert.True(t.InsertRtfBuf(@"{\rtf1 Agree {\field{\*\fldinst {FORMCHECKBOX {\*\formfield{\fftype1\ffres1{\*\ffname Ok}}}}}{\fldrslt }}\par}", 0, 0, false));
			var box = Font(t, 0, 6);
			Assert.Equal(3, box.FieldId);
			Assert.Equal("Ok", box.form.name);
			// \ffres1 leaves the box checked, and the check box control is added to the Tern
			// itself.
			Assert.True(((CheckBox)box.ctl).Checked);
			Assert.Same(t, box.ctl.Parent);
		}

		[Fact]
		public void LinkedPictureIsReadOnlyFromItsFolder()
		{
			string png = Path.Combine(Environment.CurrentDirectory, "linked.png"), outside = Path.Combine(Path.GetTempPath(), "linked.png");
			using (var bm = new System.Drawing.Bitmap(2, 2)) { bm.Save(png); bm.Save(outside); }
			foreach (var name in new[] { "linked.png", outside })
			{
				var t = TestTern.Create();
				Assert.True(t.InsertRtfBuf(@"{\rtf1 A {\field{\*\fldinst INCLUDEPICTURE """ + name + @"""}{\fldrslt }} B\par}", 0, 0, false));
				// The bare file name is read from the working directory and gives the picture
				// character. The path outside that folder leaves only the two spaces.
				Assert.Equal(name == outside ? "A  B" : "A \x18 B", TestTern.Line(t, 0));
			}
		}

		[Fact]
		public void LineShapesFromAVertexListAndWithTheLineOff()
		{
			var t = TestTern.Create();
			Assert.True(t.InsertRtfBuf(@"{\rtf1 {\shp{\*\shpinst\shpleft100\shptop200\shpright2100\shpbottom1200{\sp{\sn pVerticies}{\sv 8;2;(10,20);(110,70)}}}}\par}", 0, 0, false));
			// The expected x matches shpleft 100 plus the first vertex's 10, and the width and
			// height match the vertex spans 110 - 10 and 70 - 20.
			Assert.Equal(new[] { 110, 100, 50 }, new[] { t.ParaFrame[1].x, t.ParaFrame[1].width, t.ParaFrame[1].height });

			t = TestTern.Create();
			Assert.True(t.InsertRtfBuf(@"{\rtf1 {\shp{\*\shpinst\shpleft100\shptop200\shpright2100\shpbottom1200{\sp{\sn shapeType}{\sv 20}}{\sp{\sn fLine}{\sv 0}}}}\par}", 0, 0, false));
			Assert.Equal(262144, t.ParaFrame[1].flags & 262144);	// the line marked hidden
		}

		[Fact]
		public void DefaultFontNotInTheFontTableTakesTheFirstOne()
		{
			// Neither \deff value names a font in the table, yet the text still gets f0's Arial.
			foreach (var deff in new[] { 300, 600 })
			{
				var t = TestTern.Create();
				Assert.True(t.InsertRtfBuf(@"{\rtf1\deff" + deff + @"{\fonttbl{\f0 Arial;}} text\par}", 0, 0, false));
				Assert.Equal("Arial", Font(t, 0, 1).TypeFace);
			}
		}

		[Fact]
		public void AppendAtEndAndNotRtf()
		{
			var t = TestTern.Create();
			Assert.True(t.InsertRtfBuf(@"{\rtf1 First\par}", 0, 0, false));
			// Line -2 appends after the existing text.
			Assert.True(t.InsertRtfBuf(@"{\rtf1 Second\par}", -2, 0, false));
			var before = Lines(t);
			Assert.Equal(new[] { "First", "Second" }, before.Where(s => s.Length > 0));

			// A string that is not RTF, and a group without \rtf1, both return false and leave the
			// lines unchanged.
			Assert.False(t.InsertRtfBuf("Second", 0, 3, false));
			Assert.False(t.InsertRtfBuf(@"{\b x}", -2, 0, false));
			Assert.Equal(before, Lines(t));
		}
	}
}
