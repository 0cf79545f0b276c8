/*
 * Tests copying from the control. Each test loads RTF into a fresh control, selects a range and
 * reads what OurDataObject serves for it as text or RTF. Round-trip tests read that RTF into a
 * second control and compare the two position by position: line text, character formats, paragraph
 * formats, tab stops and table cells. Table selections also check the clip info that SetClipInfo
 * records.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalvoTia.TE.Tests
{
	/// <summary>Copying: the data object serves the selection as RTF that reads back the same, and as text.</summary>
	public class ClipboardTests
	{
		/// <summary>
		/// Font 0 and font 1 are declared, and color 1 is red for \cf1; Load appends the body and
		/// the closing brace.
		/// </summary>
		const string Head = @"{\rtf1\ansi{\fonttbl{\f0\froman Times New Roman;}{\f1\fswiss Arial;}}{\colortbl;\red255\green0\blue0;}";
		const string Png = "89504e470d0a1a0a0000000d4948445200000002000000020802000000fdd49a730000001049444154789c63f8cfc000440c100a001fee03fd8b5f14d40000000049454e44ae426082";

		static Tern Load(string body)
		{
			var t = TestTern.Create();
			t.InsertRtfBuf(Head + body + "}", 0, 0, false);
			return t;
		}

		/// <summary>The selection's RTF from the data object, read into a second control.</summary>
		static Tern Paste(Tern t)
		{
			var p = TestTern.Create();
			Assert.True(p.InsertRtfBuf((string)new OurDataObject(t).GetData(DataFormats.Rtf), 0, 0, false));
			return p;
		}

		/// <summary>
		/// Only the first len characters of a line's buffer count as its text.
		/// </summary>
		static string Text(Tern t, int l) { return new string(t.text[l].txt, 0, t.text[l].len); }

		[Fact]
		public void DataObjectServesSelectionAsRtfAndText()
		{
			var t = Load(@"\pard\f0\fs24 Plain {\b bold} word\par");
			// In "Plain bold word", column 6 is the 'b' and column 15 is the end, so the selection
			// is the 9 characters of "bold word".
			t.SelectTerText(0, 6, 0, 15, false);
			var d = new OurDataObject(t);
			Assert.Equal("bold word", d.GetData(DataFormats.Text));
			var rtf = (string)d.GetData(DataFormats.Rtf);
			Assert.StartsWith(@"{\rtf1", rtf);
			Assert.Contains(@"\b bold}", rtf);
		}

		[Fact]
		public void CharacterAndParagraphFormatsReadBackTheSame()
		{
			var t = Load(@"\pard\qc\li720\ri360\fi-360\sb120\sa240\sl360\slmult1\tx1440\tqr\tldot\tx5760\f0\fs24 Plain {\f1\fs36\b\i bold} "
				+ @"{\ul u}{\strike s}{\super 2}{\sub 3}{\cf1 red}\tab x\u233?\{\par\pard\qj\sl-300 Second\line line {\pict\pngblip\picwgoal300\pichgoal400 " + Png + @"}\par");
			t.SelectTerText(0, 0, t.TotalLines - 1, 0, false);
			var p = Paste(t);
			Assert.Equal(t.TotalLines, p.TotalLines);
			for (int l = 0; l < t.TotalLines; l++)
			{
				Assert.Equal(Text(t, l), Text(p, l));
				for (int c = 0; c < t.text[l].len; c++)
				{
					// Each control's font id is looked up in its own TerFont table, and the
					// resolved attributes are compared rather than the ids.
					tc.StrFont a = t.TerFont[t.rtfr.GetCurCfmt(l, c)], b = p.TerFont[p.rtfr.GetCurCfmt(l, c)];
					Assert.Equal((a.TypeFace, a.TwipsSize, a.style, a.TextColor.ToArgb(), a.PictWidth, a.PictHeight), (b.TypeFace, b.TwipsSize, b.style, b.TextColor.ToArgb(), b.PictWidth, b.PictHeight));
					Assert.Equal(a.PictData, b.PictData);
				}
				tc.StrPfmt x = t.PfmtId[t.text[l].pfmt], y = p.PfmtId[p.text[l].pfmt];
				Assert.Equal((x.flags, x.LeftIndentTwips, x.RightIndentTwips, x.FirstIndentTwips, x.SpaceBefore, x.SpaceAfter, x.SpaceBetween, x.LineSpacing),
					(y.flags, y.LeftIndentTwips, y.RightIndentTwips, y.FirstIndentTwips, y.SpaceBefore, y.SpaceAfter, y.SpaceBetween, y.LineSpacing));
				Assert.Equal(Tabs(t, x.TabId), Tabs(p, y.TabId));
			}
		}

		static string Tabs(Tern t, int id)
		{
			tc.StrTab s = t.TerTab[id];
			// Turns each stop into pos/type/flags and joins them with commas, so two tab tables
			// compare as one string.
			return string.Join(",", Enumerable.Range(0, s.count).Select(k => s.pos[k] + "/" + s.type[k] + "/" + s.flags[k]));
		}

		[Fact]
		public void SelectionAcrossCellsCopiesWholeRowsWithNestedTables()
		{
			var t = Load(@"\pard Before\par\trowd\trgaph108\trleft200\cellx2000\cellx5000\pard\intbl A1\cell B1\cell\row"
				+ @"\trowd\trgaph108\trleft200\cellx2000\cellx5000\pard\intbl A2\cell\pard\intbl\itap2 N1\nestcell N2\nestcell"
				+ @"{\*\nesttableprops\trowd\trgaph108\cellx1000\cellx2500\nestrow}{\nonesttables\par}\pard\intbl\itap1 B2\cell\row\pard After\par");
			// The selection starts inside the first row's cell, yet the expected text holds every
			// cell of both rows, with tabs between cells and CRLF after each row.
			t.SelectTerText(1, 1, 5, 1, false);	// from A1 into N1
			Assert.Equal("A1\tB1\r\nA2\tN1\tN2\r\nB2\r\n", t.TerGetTextSel());
			Assert.True(t.ctl.SetClipInfo());
			Assert.Equal("1,0", new OurDataObject(t).GetData("SSClipInfo"));
			var p = Paste(t);
			// The pasted control has no "Before" line, so its line l matches line l+1 of the
			// source.
			for (int l = 0; l < 9; l++) Assert.Equal(Cell(t, l + 1), Cell(p, l));
			t.SelectTerText(0, 0, 2, 1, false);	// text before the table with it
			t.ctl.SetClipInfo();
			Assert.Equal("1,1", t.ClipInfo);
		}

		/// <summary>A line's text, table level, cell width and row indent.</summary>
		static string Cell(Tern t, int l)
		{
			tc.StrCell c = t.cell[t.text[l].cid];
			// A cid of 0 is a line outside any table, so only its text is compared.
			return Text(t, l) + "|" + (t.text[l].cid > 0 ? c.level + "|" + c.width + "|" + t.TableRow[c.row].indent : "");
		}

		[Fact]
		public void EmptySelectionGivesNothingAndBackwardSelectionIsOrdered()
		{
			var t = Load(@"\pard one two\par");
			var d = new OurDataObject(t);
			// With nothing selected, RTF is null and text is an empty string.
			Assert.Null(d.GetData(DataFormats.Rtf));
			Assert.Equal("", d.GetData(DataFormats.Text));
			t.SelectTerText(0, 4, 0, 4, false);
			Assert.Null(d.GetData(DataFormats.Rtf));
			Assert.False(t.ctl.SetClipInfo());
			// Column 7 back to column 4 still yields "two", in forward order.
			t.SelectTerText(0, 7, 0, 4, false);
			Assert.Equal("two", d.GetData(DataFormats.Text));
		}
	}
}
