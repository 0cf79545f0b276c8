/*
 * Each fact loads a short RTF body into a new control, repaints it and reads pixels back from its
 * off-screen bitmap BufBM. The helpers Painted, Ink, Count, Pixels and InkBox turn that bitmap
 * into counts or bounds. The facts compare those against the control's row arrays (RowX, RowY,
 * RowHeight), its frame data and its font metrics. No control is shared between facts, and the
 * assembly setting in TestTern runs them one after another.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace CalvoTia.TE.Tests
{
	public class PaintTests
	{
		/// <summary>A control showing the RTF body, painted once.</summary>
		static Tern Painted(string body)
		{
			// The body is wrapped in a font table with Times New Roman as f0 and Calibri as f1,
			// and \fs24 sets 12 pt as the starting size.
			var t = TestTern.Create();
			Assert.True(t.InsertRtfBuf(@"{\rtf1{\fonttbl{\f0 Times New Roman;}{\f1 Calibri;}}\f0\fs24 " + body + "}", 0, 0, false));
			// The repaint must come before any pixel is read, so that BufBM holds a full paint of
			// the new text.
			Assert.True(t.TerRepaint(true));
			return t;
		}

		/// <summary>Dark (text) pixels of the buffer in the rectangle.</summary>
		static int Ink(Tern t, int x, int y, int w, int h)
		{
			// A pixel counts as dark when its three channels sum below 384. For example, grey
			// 127,127,127 sums to 381 and counts, while white sums to 765 and does not.
			return Pixels(t, new Rectangle(x, y, w, h)).Count(p => (p >> 16 & 255) + (p >> 8 & 255) + (p & 255) < 384);
		}

		/// <summary>Pixels of the buffer in the rectangle that have the colour.</summary>
		static int Count(Tern t, Rectangle r, Color c)
		{
			// The colour is masked to RGB because Pixels drops the alpha byte; without the mask an
			// opaque colour would never match.
			return Pixels(t, r).Count(p => p == (c.ToArgb() & 0xffffff));
		}

		static int[] Pixels(Tern t, Rectangle r)
		{
			// The rectangle is flattened row by row, so index i maps to x = r.X + i % width and y
			// = r.Y + i / width. For example, width 10 and i 23 give (r.X + 3, r.Y + 2).
			var p = new int[r.Width * r.Height];
			for (int i = 0; i < p.Length; i++) p[i] = t.BufBM.GetPixel(r.X + i % r.Width, r.Y + i / r.Width).ToArgb() & 0xffffff;
			return p;
		}

		/// <summary>The bounds of the dark pixels of the bitmap in the rectangle.</summary>
		static Rectangle InkBox(Bitmap bm, Rectangle r)
		{
			// InkBox uses the same 384 threshold as Ink, but reads any bitmap, so it also works on
			// a reference drawing made outside the control.
			var dark = Enumerable.Range(0, r.Width * r.Height).Select(i => new Point(r.X + i % r.Width, r.Y + i / r.Width))
				.Where(p => { Color c = bm.GetPixel(p.X, p.Y); return c.R + c.G + c.B < 384; }).ToList();
			// The right and bottom edges get +1 so that the rectangle's size counts whole pixels.
			// If the area has no dark pixel, Min throws.
			return Rectangle.FromLTRB(dark.Min(p => p.X), dark.Min(p => p.Y), dark.Max(p => p.X) + 1, dark.Max(p => p.Y) + 1);
		}

		static Rectangle Ruler(Tern t) { return new Rectangle(0, 0, t.TerWinWidth, t.TerWinOrgY); }

		/// <summary>
		/// Twips are measured from frame 0's left space. At 96 dpi, 720 twips give 48 pixels.
		/// </summary>
		static int X(Tern t, int twips) { return t.frame[0].SpaceLeft + t.draw.TwipsToScrX(twips); }

		[Fact]
		public void PaintShowsTheFirstLineBelowTheRulerAndTheEvaluationNoticeOnce()
		{
			var t = Painted(@"Hello world\par");
			// The text window starts exactly where the ruler rectangle ends.
			Assert.True(t.TerWinOrgY > 0 && t.TerWinOrgY == t.RulerRect.bottom);	// the ruler strip is above the text
			// More than half of the ruler strip must show the status background colour.
			Assert.True(Count(t, Ruler(t), t.StatusBkColor) > t.TerWinWidth * t.TerWinOrgY / 2);
			int w = t.draw.GetLineWidth2(0, true, false, true);
			Assert.Equal(t.TerWinOrgY, t.RowY[0]);
			Assert.True(Ink(t, t.RowX[0], t.RowY[0], w, t.RowHeight[0]) > 20);
			// Starting 2 pixels past the measured line width, there is no ink on the first row.
			Assert.Equal(0, Ink(t, t.RowX[0] + w + 2, t.RowY[0], 100, t.RowHeight[0]));
			// Everything from the third row's top down to the bottom of the text window must stay
			// blank.
			Assert.Equal(0, Ink(t, 0, t.RowY[2], t.TerWinWidth, t.TerWinOrgY + t.TerWinHeight - t.RowY[2]));
			t.TerRepaint(true);
			// A second repaint leaves the count at 1, so the notice is counted once and not once
			// per paint.
			Assert.Equal(1, t.EvalTimerCount);
		}

		[Fact]
		public void SelectTerTextInvertsTheSelectionAndDeselectTerTextRemovesIt()
		{
			var t = Painted(@"Hello world\par");
			var row = new Rectangle(0, t.RowY[0], t.TerWinWidth, t.RowHeight[0]);
			int[] plain = Pixels(t, row);
			Assert.True(t.SelectTerText(0, 0, 0, 5, true));
			Assert.Equal(1, t.TotalHlSegs);
			// The single highlight segment gives the rectangle that SelectTerText inverted.
			var hl = new Rectangle(t.HlSeg[0].x, t.HlSeg[0].y, t.HlSeg[0].width, t.HlSeg[0].height);
			Assert.Equal(t.draw.ColToUnits(5, 0, 0) - t.RowX[0], hl.Width);	// "Hello"
			int[] sel = Pixels(t, row);
			for (int i = 0; i < sel.Length; i++)
				Assert.Equal(hl.Contains(i % row.Width, row.Y + i / row.Width) ? plain[i] ^ 0xffffff : plain[i], sel[i]);
			Assert.True(t.DeselectTerText(true));
			// Deselecting must restore the row to exactly its unselected pixels.
			Assert.Equal(plain, Pixels(t, row));
		}

		[Fact]
		public void ColourSettersChangeWhatIsPainted()
		{
			var t = Painted(@"Hello\par");
			// The sample point is mid-width and 5 pixels above the window bottom, well below the
			// "Hello" row, so it shows only background.
			int x = t.TerWinWidth / 2, y = t.TerWinOrgY + t.TerWinHeight - 5;
			t.TerSetDefBkColor(Color.Yellow, true);
			Assert.Equal(Color.Yellow.ToArgb(), t.BufBM.GetPixel(x, y).ToArgb());
			// The control colour, set after the default background, is what shows at the sample
			// point.
			t.TerSetCtlColor(Color.Cyan, true);
			Assert.Equal(Color.Cyan.ToArgb(), t.BufBM.GetPixel(x, y).ToArgb());
			t.TerSetStatusColor(Color.Black, Color.Red);
			// TerSetStatusColor takes no repaint flag, so the ruler changes only after this
			// explicit repaint.
			t.TerRepaint(true);
			Assert.True(Count(t, Ruler(t), Color.Red) > t.TerWinWidth * t.TerWinOrgY / 2);
			// The border colour is for the page-mode border frames: the text area keeps its colour.
			t.TerSetBorderColor(Color.Blue);
			t.TerRepaint(true);
			Assert.Equal(Color.Cyan.ToArgb(), t.BufBM.GetPixel(x, y).ToArgb());
			// With refresh off nothing is painted until it is on again.
			t.TerEnableRefresh(false);
			t.TerSetDefBkColor(Color.Lime, true);
			// With refresh off, the setter's repaint leaves the buffer showing the old cyan.
			Assert.Equal(Color.Cyan.ToArgb(), t.BufBM.GetPixel(x, y).ToArgb());
			t.TerEnableRefresh(true);
			t.TerRepaint(true);
			Assert.Equal(Color.Lime.ToArgb(), t.BufBM.GetPixel(x, y).ToArgb());
		}

		[Fact]
		public void TerGetBufferGrIsTheGraphicsPaintTerPaintsThrough()
		{
			var t = TestTern.Create();
			// The first call paints and creates the buffer graphics. The next line checks that it
			// is the same object as BufGr.
			Graphics gr = t.TerGetBufferGr();	// the first call paints
			Assert.NotNull(gr);
			Assert.Same(t.BufGr, gr);
			t.TerRepaint(true);
			Assert.Same(gr, t.TerGetBufferGr());
			gr.FillRectangle(Brushes.Black, 100, 100, 5, 5);
			// Flush is needed so that the rectangle reaches BufBM before GetPixel reads it: 5 by 5
			// gives 25 black pixels.
			gr.Flush();
			Assert.Equal(25, Ink(t, 100, 100, 5, 5));
		}

		[Fact]
		public void LineHeightsComeFromTheFonts()
		{
			// The three paragraphs are at 12 pt, at 24 pt, and back at 12 pt with 240 twips of
			// space before.
			var t = Painted(@"small\par\fs48 big\par\fs24\sb240 spaced\par");
			Assert.Equal(t.TerFont[t.text[0].UniFmt].height, t.RowHeight[0]);
			Assert.Equal(t.TerFont[t.text[1].UniFmt].height, t.RowHeight[1]);
			Assert.True(t.RowHeight[1] > 3 * t.RowHeight[0] / 2);
			Assert.Equal(t.RowY[0] + t.RowHeight[0], t.RowY[1]);
			// The third paragraph's space before is added above its row, so the next row starts
			// that much lower.
			Assert.Equal(t.RowY[2] + t.draw.TwipsToScrY(240) + t.RowHeight[2], t.RowY[3]);	// space before the paragraph
		}

		[Theory]
		[InlineData(@"\qc Page header\par")]
		[InlineData(@"\f1\fs22 gjpqy going\par")]
		public void TextPaintsAsWideAndAsTallAsItIsDrawnUncut(string body)
		{
			var t = Painted(body);
			Rectangle painted = InkBox(t.BufBM, new Rectangle(t.TerWinOrgX, t.RowY[0], t.TerWinWidth, t.RowHeight[0]));
			tc.StrFont f = t.TerFont[t.text[0].UniFmt];
			using (var bm = new Bitmap(300, 100))
			using (var gr = Graphics.FromImage(bm))
			{
				gr.Clear(Color.White);
				int x = 10;	// each character at the control's own width, as it paints them (no kerning)
				// Each character is drawn at the advance that CharWidth gives, starting at (10,
				// 10). The ink box's size then matches the painted row only if neither descenders
				// nor the centred line are cut off.
				foreach (char c in TestTern.Line(t, 0))
				{
					gr.DrawString(c.ToString(), f.hFont, Brushes.Black, x, 10, StringFormat.GenericTypographic);
					x += f.CharWidth[c];
				}
				Assert.Equal(InkBox(bm, new Rectangle(0, 0, 300, 100)).Size, painted.Size);
			}
		}

		[Fact]
		public void AlignmentAndIndentsPlaceTheLine()
		{
			var t = Painted(@"\qc Centered\par\qr Right\par\ql\li720\fi-360 Hanging\par\pard\li720 Indented\par");
			int wrap = t.draw.TerWrapWidth(0, -1), sl = t.frame[0].SpaceLeft;
			// A centred line starts halfway through the free space. For example, wrap 500 and
			// width 100 give SpaceLeft + 200.
			Assert.Equal(sl + (wrap - t.draw.GetLineWidth2(0, true, false, true)) / 2, t.RowX[0]);
			Assert.Equal(sl + wrap - t.draw.GetLineWidth2(1, true, false, true), t.RowX[1]);
			// The hanging line starts at the left indent plus the first-line indent: 720 - 360 =
			// 360 twips.
			Assert.Equal(X(t, 360), t.RowX[2]);
			Assert.Equal(X(t, 720), t.RowX[3]);
		}

		[Fact]
		public void TabsReachTheirStopsAndWrappedLinesFitTheWrapWidth()
		{
			string words = string.Concat(Enumerable.Repeat("wrapping words ", 30));
			var t = Painted(@"\tx2880\tqr\tx5760 a\tab b\tab c\par\pard\tqr\tx9360 Title\tab Page\par\pard\li720\fi-360 " + words + @"\par");
			// The third ColToUnits argument picks the point within the character, so 0 here gives
			// where b starts and 2 below gives where c ends.
			Assert.Equal(X(t, 2880), t.draw.ColToUnits(2, 0, 0));	// b at its left stop
			Assert.Equal(X(t, 5760), t.draw.ColToUnits(4, 0, 2));	// c ends at its right stop
			Assert.Equal("Title\tPage", TestTern.Line(t, 1));	// a right stop at the margin keeps the text on the line
			// Column 9 is the final "e" of "Title\tPage"; its right edge lands on the 9360 twip
			// stop.
			Assert.Equal(X(t, 9360), t.draw.ColToUnits(9, 1, 2));
			int wrap = t.draw.TerWrapWidth(2, -1);
			Assert.True(t.TotalLines > 5);
			// The last line is skipped; each earlier line of the wrapped paragraph must end within
			// the wrap width.
			for (int i = 2; i < t.TotalLines - 1; i++) Assert.True(t.RowX[i] + t.draw.GetLineWidth2(i, true, false, true) <= t.frame[0].SpaceLeft + wrap);
		}

		[Fact]
		public void SectionLineNumbersShowInAWiderLeftGap()
		{
			var t = Painted(@"one\par two\par");
			Assert.Equal(0, Ink(t, 0, t.RowY[0], t.RowX[0], t.RowY[2] - t.RowY[0]));
			// The existing comment names the flag's meaning; after the repaint the left gap widens
			// to 720 twips.
			t.TerSect[0].flags |= 512;	// the section asks for line numbers (\linemod)
			t.TerRepaint(true);
			Assert.Equal(t.draw.TwipsToScrX(720), t.RowX[0]);
			Assert.True(Ink(t, 0, t.RowY[0], t.RowX[0], t.RowHeight[0]) > 5 && Ink(t, 0, t.RowY[1], t.RowX[1], t.RowHeight[1]) > 5);
		}

		[Fact]
		public void FrameZeroShowsTheLinesFromBeginLineAndScrollTextMovesIt()
		{
			var t = Painted(string.Concat(Enumerable.Range(0, 60).Select(i => "line " + i + @"\par ")));
			int last = t.frame[0].ScrLastLine;
			// The shown range at BeginLine 0 must cover more than 3 and fewer than 40 of the 60
			// lines.
			Assert.True(last > 3 && last < 40);
			t.BeginLine = 10;
			t.TerRepaint(true);
			Assert.Equal(10, t.frame[0].ScrFirstLine);
			// The lines are all alike, so the shown range just moves down by 10.
			Assert.Equal(10 + last, t.frame[0].ScrLastLine);
			t.CurLine = 50;
			t.draw.ScrollText();
			Assert.True(t.BeginLine > 10 && t.BeginLine <= 50 && 50 <= t.frame[0].ScrLastLine);
			// The row after the cursor line starts at or above the window bottom, so the cursor
			// line is fully shown.
			Assert.True(t.RowY[50 - t.BeginLine + 1] <= t.TerWinOrgY + t.TerWinHeight);	// the cursor line fits the window
			t.CurLine = 3;
			t.draw.ScrollText();
			// A cursor above BeginLine scrolls back until it is the top line.
			Assert.Equal(3, t.BeginLine);
		}

		[Fact]
		public void WinHeightCountsTheRowsShownWhenTheTextEndsAboveTheBottom()
		{
			var t = Painted(string.Concat(Enumerable.Range(0, 60).Select(i => "line " + i + @"\par ")));
			Assert.True(t.WinHeight > 3);
			t.BeginLine = t.TotalLines - 2;
			t.TerRepaint(true);	// two rows, then the rest of the window is cleared
			// WinHeight counts only the two rows that still have text, not the cleared space below
			// them.
			Assert.Equal(2, t.WinHeight);
		}
	}
}
