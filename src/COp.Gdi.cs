using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// The "device context" state that the Win32-named wrappers keep for each Graphics: text and
	/// background colour, background mode, selected font and pen, current point, saved states, the
	/// rotation in force and, while open, its handle.
	/// </summary>
	internal sealed class GdiDC
	{
		internal Graphics gr;
		internal Color TextColor = Color.Black, BkColor = Color.White;
		internal int BkMode = 2;		// 1 transparent, 2 opaque
		internal Font font;
		internal Pen pen = Pens.Black;
		internal IntPtr hPen, handle;
		internal Point pos;
		internal GraphicsState RotateState;
		internal List<GdiDC> saved = new List<GdiDC>();
		internal GraphicsState state;	// Graphics state of a saved copy

		/// <summary>A copy of the attributes (not the saved list) for SaveDC.</summary>
		internal GdiDC Copy()
		{
			return new GdiDC { gr = gr, TextColor = TextColor, BkColor = BkColor, BkMode = BkMode, font = font, pen = pen, hPen = hPen, pos = pos, state = gr.Save() };
		}
	}

	/// <summary>
	/// Win32-named drawing, timer and input helpers written over System.Drawing and Windows Forms.
	/// </summary>
	internal partial class COp
	{
		static readonly ConditionalWeakTable<Graphics, GdiDC> GdiDCs = new ConditionalWeakTable<Graphics, GdiDC>();
		static readonly Dictionary<IntPtr, object> GdiObjects = new Dictionary<IntPtr, object>();	// open DCs and created pens
		static int GdiNextHandle;
		static Keys GdiLastMods;		// modifier state last reported by GetKeyState
		static readonly StringFormat TypoFormat = MakeTypoFormat();

		static StringFormat MakeTypoFormat()
		{
			StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
			sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			return sf;
		}

		/// <summary>The DC state of a Graphics, made on first use.</summary>
		internal static GdiDC DC(Graphics gr)
		{
			return GdiDCs.GetValue(gr, g => new GdiDC { gr = g });
		}

		static IntPtr NewGdiHandle(object o)
		{
			IntPtr h = (IntPtr)(++GdiNextHandle);
			GdiObjects[h] = o;
			return h;
		}

		/// <summary>
		/// Draws count characters at x,y (top of the character cell). pDX gives each character's advance;
		/// without it the string is drawn as a whole. Options: 2 fills rect with the background colour,
		/// 4 clips to rect, ETO_RTLREADING draws right to left. In opaque background mode the text cells
		/// get the background colour too.
		/// </summary>
		internal int ExtTextOut(Graphics gr, int x, int y, int options, RECT rect, char[] txt, int count, int[] pDX)
		{
			GdiDC dc = DC(gr);
			// A rotated rectangle may come with its edges swapped.
			Rectangle rc = System.Drawing.Rectangle.FromLTRB(Math.Min(rect.left, rect.right), Math.Min(rect.top, rect.bottom),
				Math.Max(rect.left, rect.right), Math.Max(rect.top, rect.bottom));
			GraphicsState st = null;
			if ((options & 4) != 0)
			{
				st = gr.Save();
				gr.IntersectClip(rc);
			}
			if ((options & 2) != 0 && rc.Width > 0 && rc.Height > 0)
				using (SolidBrush b = new SolidBrush(dc.BkColor)) gr.FillRectangle(b, rc);
			if (txt != null && count > 0) DrawChars(gr, dc, x, y, txt, count, pDX, (options & ETO_RTLREADING) != 0, (options & 2) == 0 && dc.BkMode == TEROPAQUE);
			if (st != null) gr.Restore(st);
			return 1;
		}

		/// <summary>ExtTextOut without a rectangle.</summary>
		internal int ExtTextOut(Graphics gr, int x, int y, int options, char[] txt, int count, int[] pDX)
		{
			GdiDC dc = DC(gr);
			if (txt != null && count > 0) DrawChars(gr, dc, x, y, txt, count, pDX, (options & ETO_RTLREADING) != 0, dc.BkMode == TEROPAQUE);
			return 1;
		}

		void DrawChars(Graphics gr, GdiDC dc, int x, int y, char[] txt, int count, int[] pDX, bool rtl, bool fill)
		{
			Font font = dc.font ?? e.TerCurFont;
			if (count > txt.Length) count = txt.Length;
			string s = new string(txt, 0, count);
			float width = 0, height = font.GetHeight(gr);
			if (pDX == null) width = gr.MeasureString(s, font, PointF.Empty, TypoFormat).Width;
			else for (int i = 0; i < count; i++) width += pDX[i];
			if (fill) using (SolidBrush b = new SolidBrush(dc.BkColor)) gr.FillRectangle(b, x, y, width, height);
			x--;	// Mono's DrawString sets the glyphs about a pixel right of the point given: from x - 1 their ink stays in their widths
			float top = y - 0.5f;	// and half a pixel below it, which the glyphs' baseline rounds to a whole pixel down
			using (SolidBrush brush = new SolidBrush(dc.TextColor))
			{
				if (pDX == null)
				{
					if (!rtl) gr.DrawString(s, font, brush, x, top, TypoFormat);
					else using (StringFormat sf = (StringFormat)TypoFormat.Clone())
						{
							sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
							gr.DrawString(s, font, brush, new RectangleF(x, top, width + 1, 0), sf);	// height 0: no limit
						}
					return;
				}
				// Each character at its own advance; right to left the first character is rightmost.
				float cx = rtl ? x + width : x;
				for (int i = 0; i < count; i++)
				{
					if (rtl) cx -= pDX[i];
					if (s[i] != ' ') gr.DrawString(s[i].ToString(), font, brush, cx, top, TypoFormat);
					if (!rtl) cx += pDX[i];
				}
			}
		}

		/// <summary>The extent of the first count characters of str in font.</summary>
		internal bool GetTextExtentPoint(Graphics gr, Font font, string str, int count, out SIZE size)
		{
			if (count < str.Length) str = str.Substring(0, count);
			SizeF sz = gr.MeasureString(str, font, PointF.Empty, TypoFormat);
			size = new SIZE { cx = (int)Math.Ceiling(sz.Width), cy = (int)Math.Ceiling(font.GetHeight(gr)) };
			return true;
		}

		/// <summary>Sets the background mode (1 transparent, 2 opaque); returns the previous one.</summary>
		internal int SetBkMode(Graphics gr, int mode)
		{
			GdiDC dc = DC(gr);
			int old = dc.BkMode;
			dc.BkMode = mode;
			return old;
		}

		internal int GetBkMode(Graphics gr) { return DC(gr).BkMode; }

		/// <summary>Sets the background colour; returns the previous one.</summary>
		internal Color SetBkColor(Graphics gr, Color color)
		{
			GdiDC dc = DC(gr);
			Color old = dc.BkColor;
			dc.BkColor = color;
			return old;
		}

		/// <summary>Sets the text colour; returns the previous one.</summary>
		internal Color SetTextColor(Graphics gr, Color color)
		{
			GdiDC dc = DC(gr);
			Color old = dc.TextColor;
			dc.TextColor = color;
			return old;
		}

		internal Color GetTextColor(Graphics gr) { return DC(gr).TextColor; }

		/// <summary>Paints one pixel; returns its colour.</summary>
		internal Color SetPixel(Graphics gr, int x, int y, Color color)
		{
			using (SolidBrush b = new SolidBrush(color)) gr.FillRectangle(b, x, y, 1, 1);
			return color;
		}

		/// <summary>Selects the font text is drawn with; returns the previous one.</summary>
		internal Font OurSetFont(Graphics gr, Font font)
		{
			GdiDC dc = DC(gr);
			Font old = dc.font;
			dc.font = font;
			return old;
		}

		internal bool SetRect(out RECT rect, int left, int top, int right, int bottom)
		{
			rect = new RECT { left = left, top = top, right = right, bottom = bottom };
			return true;
		}

		/// <summary>
		/// Copies a DestWidth x DestHeight block of SrcBM at SrcX,SrcY to DestX,DestY; rop NOTSRCCOPY
		/// (0x330008) copies it inverted, any other raster operation copies it as it is.
		/// </summary>
		internal bool BitBlt(Graphics gr, int DestX, int DestY, int DestWidth, int DestHeight, Graphics SrcGr, Bitmap SrcBM, int SrcX, int SrcY, int rop)
		{
			Rectangle dest = new Rectangle(DestX, DestY, DestWidth, DestHeight);
			if (rop != 0x330008)
			{
				gr.DrawImage(SrcBM, dest, SrcX, SrcY, DestWidth, DestHeight, GraphicsUnit.Pixel);
				return true;
			}
			using (ImageAttributes ia = new ImageAttributes())
			{
				ia.SetColorMatrix(new ColorMatrix(new float[][] { new float[] { -1, 0, 0, 0, 0 }, new float[] { 0, -1, 0, 0, 0 },
					new float[] { 0, 0, -1, 0, 0 }, new float[] { 0, 0, 0, 1, 0 }, new float[] { 1, 1, 1, 0, 1 } }));
				gr.DrawImage(SrcBM, dest, SrcX, SrcY, DestWidth, DestHeight, GraphicsUnit.Pixel, ia);
			}
			return true;
		}

		/// <summary>A handle to a copy of pen, for SelectObject.</summary>
		internal IntPtr CreatePen(Pen pen) { return NewGdiHandle(pen.Clone()); }

		/// <summary>Selects a pen into an open DC (handle 0 is the stock black pen); returns the previous one.</summary>
		internal IntPtr SelectObject(IntPtr hDC, IntPtr hObj)
		{
			GdiDC dc = (GdiDC)GdiObjects[hDC];
			IntPtr old = dc.hPen;
			dc.hPen = hObj;
			dc.pen = hObj == IntPtr.Zero ? Pens.Black : (Pen)GdiObjects[hObj];
			return old;
		}

		internal bool DeleteObject(IntPtr hObj)
		{
			object o;
			if (!GdiObjects.TryGetValue(hObj, out o) || !(o is Pen)) return false;
			GdiObjects.Remove(hObj);
			((Pen)o).Dispose();
			return true;
		}

		/// <summary>Moves the current point of an open DC.</summary>
		internal bool MoveToEx(IntPtr hDC, int x, int y, IntPtr pPt)
		{
			((GdiDC)GdiObjects[hDC]).pos = new Point(x, y);
			return true;
		}

		/// <summary>Draws from the current point to x,y with the selected pen; x,y becomes the current point.</summary>
		internal bool LineTo(IntPtr hDC, int x, int y)
		{
			GdiDC dc = (GdiDC)GdiObjects[hDC];
			dc.gr.DrawLine(dc.pen, dc.pos.X, dc.pos.Y, x, y);
			dc.pos = new Point(x, y);
			return true;
		}

		/// <summary>Fills a polygon in BrushColor and outlines it with the DC's pen.</summary>
		internal bool Polygon(Graphics gr, Color BrushColor, Point[] pt)
		{
			return Polygon(gr, true, BrushColor, DC(gr).pen, pt);
		}

		internal bool Polygon(Graphics gr, bool fill, Color BrushColor, Pen pen, Point[] pt)
		{
			if (fill) using (SolidBrush b = new SolidBrush(BrushColor)) gr.FillPolygon(b, pt);
			if (pen != null) gr.DrawPolygon(pen, pt);
			return true;
		}

		internal bool Ellipse(Graphics gr, bool fill, Color BrushColor, Pen pen, RECT rect)
		{
			if (fill) using (SolidBrush b = new SolidBrush(BrushColor)) gr.FillEllipse(b, ToRectangle(rect));
			if (pen != null) gr.DrawEllipse(pen, ToRectangle(rect));
			return true;
		}

		internal bool FillRect(Graphics gr, Color BrushColor, ref RECT rect)
		{
			using (SolidBrush b = new SolidBrush(BrushColor)) gr.FillRectangle(b, ToRectangle(rect));
			return true;
		}

		/// <summary>Outlines a rectangle (the Win32 Rectangle call).</summary>
		internal bool Rectangle(Graphics gr, Pen pen, int x, int y, int width, int height)
		{
			gr.DrawRectangle(pen, x, y, width, height);
			return true;
		}

		/// <summary>Saves the DC state and the Graphics state; returns the save level.</summary>
		internal int SaveDC(Graphics gr)
		{
			GdiDC dc = DC(gr);
			dc.saved.Add(dc.Copy());
			return dc.saved.Count;
		}

		/// <summary>Goes back to save level id.</summary>
		internal bool RestoreDC(Graphics gr, int id)
		{
			GdiDC dc = DC(gr);
			if (id < 1 || id > dc.saved.Count) return false;
			GdiDC s = dc.saved[id - 1];
			dc.saved.RemoveRange(id - 1, dc.saved.Count - id + 1);
			dc.TextColor = s.TextColor; dc.BkColor = s.BkColor; dc.BkMode = s.BkMode; dc.font = s.font; dc.pen = s.pen; dc.hPen = s.hPen; dc.pos = s.pos;
			gr.Restore(s.state);
			return true;
		}

		/// <summary>Opens (or returns the open) DC handle of gr, through which the Win32-style line calls draw.</summary>
		internal IntPtr GetOpDC(Graphics gr)
		{
			GdiDC dc = DC(gr);
			if (dc.handle == IntPtr.Zero) dc.handle = NewGdiHandle(dc);
			return dc.handle;
		}

		internal bool OpDCIsOpen(Graphics gr)
		{
			GdiDC dc;
			return GdiDCs.TryGetValue(gr, out dc) && dc.handle != IntPtr.Zero;
		}

		/// <summary>Closes the DC handle of gr; with all, every open DC handle.</summary>
		internal void ReleaseOpDC(Graphics gr, bool all = false)
		{
			List<GdiDC> open = new List<GdiDC>();
			foreach (object o in GdiObjects.Values) if (o is GdiDC && (all || ((GdiDC)o).gr == gr)) open.Add((GdiDC)o);
			foreach (GdiDC dc in open)
			{
				GdiObjects.Remove(dc.handle);
				dc.handle = IntPtr.Zero;
			}
		}

		/// <summary>Limits drawing on the window graphics to the text area.</summary>
		internal bool TerSetClipRgn()
		{
			e.TerGr.SetClip(new Rectangle(e.TerWinOrgX, e.TerWinOrgY, e.TerWinWidth, e.TerWinHeight));
			return true;
		}

		internal bool TerResetClipRgn()
		{
			e.TerGr.ResetClip();
			return true;
		}

		/// <summary>
		/// Tells whether input in the message range min..max waits: mouse messages when the pointer has
		/// moved from the last handled position (MouseX, MouseY), key messages when the modifier keys
		/// changed since GetKeyState last read them. The message is described in msg; flag 1 (remove)
		/// takes the modifier change as handled.
		/// </summary>
		internal bool PeekMessage(out MSG msg, IntPtr hWnd, int min, int max, int flags)
		{
			msg = new MSG();
			Point p = e.PointToClient(Control.MousePosition);
			if (min <= 0x20D && max >= 0x200 && (p.X != e.MouseX || p.Y != e.MouseY))
			{
				msg.message = 0x200;
				msg.lParam = (IntPtr)PointParam(p);
				return true;
			}
			if (min <= 0x109 && max >= 0x100 && Control.ModifierKeys != GdiLastMods)
			{
				msg.message = WM_KEYDOWN;
				if ((flags & 1) != 0) GdiLastMods = Control.ModifierKeys;
				return true;
			}
			return false;
		}

		/// <summary>The state of a key or mouse button: bit 0x8000 set while it is down.</summary>
		internal int GetKeyState(int vk)
		{
			Keys mods = GdiLastMods = e.KeyMods ?? Control.ModifierKeys;	// during a key: the modifiers of that key
			MouseButtons buttons = Control.MouseButtons;
			bool down = false;
			switch (vk)
			{
				case VK_SHIFT: down = (mods & Keys.Shift) != 0; break;
				case 0x11: down = (mods & Keys.Control) != 0; break;
				case 0x12: down = (mods & Keys.Alt) != 0; break;
				case 0x01: down = (buttons & MouseButtons.Left) != 0; break;
				case 0x02: down = (buttons & MouseButtons.Right) != 0; break;
				case 0x04: down = (buttons & MouseButtons.Middle) != 0; break;
			}
			return down ? 0x8000 : 0;
		}

		internal static int LOWORD(int val) { return val & 0xFFFF; }
		internal static int HIWORD(int val) { return (val >> 16) & 0xFFFF; }

		/// <summary>The Win32 mouse lParam of a client point: x in the low word, y in the high word.</summary>
		internal static int PointParam(Point p) { return (p.Y << 16) | (p.X & 0xFFFF); }

		internal static Rectangle ToRectangle(RECT r) { return System.Drawing.Rectangle.FromLTRB(r.left, r.top, r.right, r.bottom); }
		internal static Rectangle FromRect(RECT r) { return ToRectangle(r); }

		/// <summary>val rounded to the nearest multiple of unit.</summary>
		internal static int RoundInt(int val, int unit)
		{
			return (val + (val >= 0 ? unit / 2 : -unit / 2)) / unit * unit;
		}

		internal static void SwapInts(ref int a, ref int b)
		{
			int t = a;
			a = b;
			b = t;
		}

		/// <summary>A copy of the array from index start on.</summary>
		internal static T[] CopyArray<T>(T[] a, int start)
		{
			T[] r = new T[Math.Max(0, a.Length - start)];
			Array.Copy(a, start, r, 0, r.Length);
			return r;
		}

		/// <summary>Starts (or restarts) the control's timer id; every elapse ms it reaches Tern.OnTerTimer(id).</summary>
		internal int SetTimer(IntPtr hWnd, int id, int elapse)
		{
			Timer t;
			if (!e.TerTimers.TryGetValue(id, out t))
			{
				e.TerTimers[id] = t = new Timer();
				t.Tick += (s, a) => e.OnTerTimer(id);
			}
			t.Interval = Math.Max(1, elapse);
			t.Start();
			return id;
		}

		internal bool KillTimer(IntPtr hWnd, int id)
		{
			Timer t;
			if (!e.TerTimers.TryGetValue(id, out t)) return false;
			e.TerTimers.Remove(id);
			t.Stop();
			t.Dispose();
			return true;
		}
	}
}
