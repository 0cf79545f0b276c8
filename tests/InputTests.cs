using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CalvoTia.TE.Tests
{
	public class InputTests
	{
		const string Doc = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0\fs20 Hello world one\par Second {\field{\*\fldinst HYPERLINK ""http://x.org""}{\fldrslt link}} end\par ";

		/// <summary>A loaded, painted control: the lines of Doc, then n more short lines.</summary>
		static Tern Load(int n = 0, string more = "")
		{
			var t = TestTern.Create();
			t.InsertRtfBuf(Doc + string.Concat(Enumerable.Repeat(@"more line\par ", n)) + more + "}", 0, 0, true);
			return t;
		}

		/// <summary>Calls one of the control's own event handlers, as Windows Forms does.</summary>
		static void Raise(Tern t, string handler, EventArgs a)
		{
			typeof(Tern).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(t, new object[] { a });
		}

		/// <summary>A mouse event with the given button over the middle of character col of line.</summary>
		static MouseEventArgs At(Tern t, MouseButtons b, int line, int col)
		{
			return new MouseEventArgs(b, 1, t.draw.ColToUnits(col, line, 1), t.RowY[line - t.BeginLine] + 2, 0);
		}

		[Fact]
		public void DraggingSelectsFromThePressedCharacter()
		{
			var t = Load();
			Raise(t, "OnMouseDown", At(t, MouseButtons.Left, 0, 2));
			Assert.Equal((0, 2), (t.CurLine, t.CurCol));
			Raise(t, "OnMouseMove", At(t, MouseButtons.Left, 0, 5));
			Raise(t, "OnMouseMove", At(t, MouseButtons.Left, 1, 3));
			Raise(t, "OnMouseUp", At(t, MouseButtons.Left, 1, 3));
			Assert.Equal((2, 0, 2, 1, 4), (t.HilightType, t.HilightBegRow, t.HilightBegCol, t.HilightEndRow, t.HilightEndCol));
			// A click without moving keeps only the cursor.
			Raise(t, "OnMouseDown", At(t, MouseButtons.Left, 0, 7));
			Raise(t, "OnMouseUp", At(t, MouseButtons.Left, 0, 7));
			Assert.Equal((0, 0, 7), (t.HilightType, t.CurLine, t.CurCol));
		}

		[Fact]
		public void ShiftArrowsStretchTheHilightByOneCharacter()
		{
			var t = Load();
			Raise(t, "OnMouseDown", At(t, MouseButtons.Left, 0, 0));
			Raise(t, "OnMouseUp", At(t, MouseButtons.Left, 0, 0));
			Raise(t, "OnKeyDown", new KeyEventArgs(Keys.Right | Keys.Shift));
			Assert.Equal((2, 0, 0, 0, 1), (t.HilightType, t.HilightBegRow, t.HilightBegCol, t.HilightEndRow, t.HilightEndCol));
			Raise(t, "OnKeyDown", new KeyEventArgs(Keys.Down | Keys.Shift));
			Raise(t, "OnKeyDown", new KeyEventArgs(Keys.End | Keys.Shift));
			Assert.Equal((0, 0, 1, 15), (t.HilightBegRow, t.HilightBegCol, t.HilightEndRow, t.HilightEndCol));
			// Without Shift the hilight goes and the cursor moves over the line ends.
			Raise(t, "OnKeyDown", new KeyEventArgs(Keys.Right));
			Assert.Equal((0, 2, 0), (t.HilightType, t.CurLine, t.CurCol));
			Raise(t, "OnKeyDown", new KeyEventArgs(Keys.Left));
			Raise(t, "OnKeyDown", new KeyEventArgs(Keys.Up));
			Assert.Equal((0, 15), (t.CurLine, t.CurCol));
			Raise(t, "OnKeyDown", new KeyEventArgs(Keys.Home));
			Raise(t, "OnKeyDown", new KeyEventArgs(Keys.Left));
			Assert.Equal((0, 0), (t.CurLine, t.CurCol));
		}

		[Fact]
		public void MiddleButtonWheelScrollsWhileTheMouseIsBelowIt()
		{
			var t = Load(40);
			Raise(t, "OnMouseDown", new MouseEventArgs(MouseButtons.Middle, 1, 100, 100, 0));
			Raise(t, "OnMouseUp", new MouseEventArgs(MouseButtons.Middle, 1, 100, 100, 0));
			Assert.True(t.WheelShowing);
			Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), t.BufBM.GetPixel(100, 100).ToArgb());	// the mark's centre
			Raise(t, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 100, 140, 0));
			Assert.True(t.TerTimers.ContainsKey(tc.TIMER_WHEEL_DOWN));
			t.OnTerTimer(tc.TIMER_WHEEL_DOWN);
			t.OnTerTimer(tc.TIMER_WHEEL_DOWN);
			Assert.Equal(2, t.BeginLine);
			t.OnTerTimer(tc.TIMER_WHEEL_UP);
			Assert.Equal(1, t.BeginLine);
			Raise(t, "OnKeyDown", new KeyEventArgs(Keys.A));
			Assert.False(t.WheelShowing);
			Assert.Empty(t.TerTimers);
		}

		[Fact]
		public void RestingOnALinkShowsItsTip()
		{
			var t = Load();
			Raise(t, "OnMouseMove", At(t, MouseButtons.None, 1, 8));
			Assert.True(t.TerTimers.ContainsKey(tc.TIMER_MOUSE_STOP));
			t.TerGr = t.BufGr;	// the tip is drawn on the window: here on the buffer, to be read
			var plain = new Bitmap(t.BufBM);
			t.OnTerTimer(tc.TIMER_MOUSE_STOP);
			Assert.False(t.TerTimers.ContainsKey(tc.TIMER_MOUSE_STOP));
			var tip = new Bitmap(plain);
			using (var g = Graphics.FromImage(tip)) t.draw.DrawMouseStopMsg(g, "Ctrl+Click to follow the link");
			Assert.True(Same(tip, t.BufBM));
			// Resting on plain text takes the tip away and shows none.
			Raise(t, "OnMouseMove", At(t, MouseButtons.None, 0, 2));
			t.OnTerTimer(tc.TIMER_MOUSE_STOP);
			Assert.True(Same(plain, t.BufBM));
		}

		[Fact]
		public void TrackedInsertShowsItsReviewerAsTip()
		{
			var t = TestTern.Create();
			t.TerEnableTracking(true, "Alice", false, 0, Color.Empty, 0, Color.Empty);
			t.InsertRtfBuf(@"{\rtf1 added\par}", 0, 0, true);	// inserted while tracking: Alice's insert
			Raise(t, "OnMouseMove", At(t, MouseButtons.None, 0, 2));
			t.TerGr = t.BufGr;	// the tip is drawn on the window: here on the buffer, to be read
			var tip = new Bitmap(t.BufBM);
			using (var g = Graphics.FromImage(tip)) t.draw.DrawMouseStopMsg(g, "Inserted by Alice\n" + t.TrackTime.dt.ToString("g"));
			t.OnTerTimer(tc.TIMER_MOUSE_STOP);
			Assert.True(Same(tip, t.BufBM));
		}

		[Fact]
		public void AnimatedPictureShowsItsFramesInTurn()
		{
			// The picture, then a \ssanimseq group of the frames that follow it.
			var t = Load(0, Pict(Color.Red) + @"{\ssanimseq\ssanimdelay300" + Pict(Color.Blue) + Pict(Color.Lime) + @"}\par " + string.Concat(Enumerable.Repeat(@"more line\par ", 60)));
			int red = t.text[2].fmt[0];
			Assert.Equal(2, t.text[2].len);	// the picture and the paragraph end: the frames are not in the text
			Assert.Equal(300, t.TerTimers[tc.TIMER_ANIM + red].Interval);
			int x = t.TerFont[red].PictX + t.TerWinOrgX + 5, y = t.TerFont[red].PictY + t.TerWinOrgY + 5;
			t.TerGr = t.BufGr;	// the frames are drawn on the window: here on the buffer, to be read
			var cur = new List<int>();
			foreach (var c in new[] { Color.Blue, Color.Lime, Color.Red, Color.Blue })
			{
				t.OnTerTimer(tc.TIMER_ANIM + red);
				Assert.Equal(c.ToArgb(), t.BufBM.GetPixel(x, y).ToArgb());
				cur.Add(t.TerFont[red].anim.CurAnim);
			}
			Assert.Equal((red, cur[0]), (cur[2], cur[3]));
			Assert.NotEqual(cur[0], cur[1]);
			Assert.True(t.TerTimers.ContainsKey(tc.TIMER_ANIM + red));
			// Scrolled out of the window the picture stops; its next tick draws no frame.
			t.BeginLine = 10;
			t.TerRepaint(true);
			t.OnTerTimer(tc.TIMER_ANIM + red);
			var win = new Rectangle(t.TerWinOrgX, t.TerWinOrgY, t.TerWinWidth, t.TerWinHeight);
			var frames = new[] { Color.Red.ToArgb(), Color.Blue.ToArgb(), Color.Lime.ToArgb() };
			Assert.DoesNotContain(Enumerable.Range(0, win.Width * win.Height), i => frames.Contains(t.BufBM.GetPixel(win.X + i % win.Width, win.Y + i / win.Width).ToArgb()));
			Assert.False(t.TerTimers.ContainsKey(tc.TIMER_ANIM + red));
			// Scrolled back in, its drawing starts the animation again.
			t.BeginLine = 0;
			t.TerRepaint(true);
			Assert.True(t.TerTimers.ContainsKey(tc.TIMER_ANIM + red));
			t.OnTerTimer(tc.TIMER_ANIM + red);
			Assert.Equal(Color.Lime.ToArgb(), t.BufBM.GetPixel(x, y).ToArgb());
		}

		/// <summary>An RTF picture: a 16 x 16 bitmap of one colour.</summary>
		static string Pict(Color c)
		{
			using (var bm = new Bitmap(16, 16, PixelFormat.Format24bppRgb))
			using (var ms = new MemoryStream())
			{
				using (var g = Graphics.FromImage(bm)) g.Clear(c);
				bm.Save(ms, ImageFormat.Bmp);
				return @"{\pict\dibitmap0\picw16\pich16\picwgoal480\pichgoal480 " + BitConverter.ToString(ms.ToArray()).Replace("-", "") + "}";
			}
		}

		static bool Same(Bitmap a, Bitmap b)
		{
			for (int y = 0; y < a.Height; y++)
				for (int x = 0; x < a.Width; x++)
					if (a.GetPixel(x, y) != b.GetPixel(x, y)) return false;
			return true;
		}
	}
}
