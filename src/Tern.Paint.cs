using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// Painting of the control: the window layout (ruler strip, text area, frame 0 from BeginLine
	/// down), the document drawn by CDraw.PaintRows into a buffer bitmap with the selection inverted
	/// and the rulers on top, the buffer shown in the window; and the drawing API handed on from CDraw.
	/// </summary>
	public partial class Tern
	{
		internal Bitmap BufBM;	// the buffer BufGr draws into
		bool EvalDone, EvalStopped;
		internal int TotalFrames = 1, DragPict, HilightBegTblCol, HilightEndTblCol;

		protected override void OnPaint(PaintEventArgs pe)
		{
			if (PaintEnabled) PaintBuffer();
			if (BufBM != null) pe.Graphics.DrawImageUnscaled(BufBM, 0, 0);
		}

		/// <summary>The buffer covers the whole window, so no background is painted under it.</summary>
		protected override void OnPaintBackground(PaintEventArgs pe)
		{
			if (BufBM == null) base.OnPaintBackground(pe);
		}

		protected override void OnResize(EventArgs ea)
		{
			base.OnResize(ea);
			if (!IsHandleCreated) return;
			SetWinGr();
			if (Visible) PaintTer();
		}

		protected override void OnHandleCreated(EventArgs ea)
		{
			base.OnHandleCreated(ea);
			SetWinGr();
		}

		/// <summary>Outside painting the code draws on the window itself (TerGr), sized as it is now.</summary>
		void SetWinGr()
		{
			if (TerGr != null) TerGr.Dispose();
			TerGr = CreateGraphics();
		}

		/// <summary>Paints the document into the buffer and shows the buffer in the window.</summary>
		internal bool PaintTer()
		{
			if (!PaintEnabled || !PaintBuffer()) return false;
			if (IsHandleCreated && Visible)
				using (Graphics gr = CreateGraphics()) gr.DrawImageUnscaled(BufBM, 0, 0);
			return true;
		}

		/// <summary>Repaints the control: now when full, else at its next paint message.</summary>
		public bool TerRepaint(bool full)
		{
			if (full) return PaintTer();
			Invalidate();
			return true;
		}

		/// <summary>
		/// Paints the whole window into the buffer: the evaluation notice first (once; painting stops
		/// when it says so), the layout, the text rows from BeginLine, the selection, the rulers.
		/// </summary>
		internal bool PaintBuffer()
		{
			if (EvalStopped) return false;
			if (!EvalDone)
			{
				EvalDone = true;
				if (!draw.DrawEval()) { EvalStopped = true; return false; }
			}
			int w = Math.Max(ClientSize.Width, 1), h = Math.Max(ClientSize.Height, 1);
			if (BufBM == null || BufBM.Width != w || BufBM.Height != h)
			{
				if (BufGr != null) BufGr.Dispose();
				if (BufBM != null) BufBM.Dispose();
				BufBM = new Bitmap(w, h, PixelFormat.Format32bppArgb);
				BufGr = Graphics.FromImage(BufBM);
			}
			Graphics WinGr = TerGr;
			TerGr = BufGr;	// while painting, all drawing goes to the buffer
			SetTerWindow(BufGr, w, h);
			using (Brush b = new SolidBrush(draw.PageColor())) BufGr.FillRectangle(b, TerWinOrgX, TerWinOrgY, TerWinWidth, TerWinHeight);
			TotalHlSegs = 0;
			SectLine = draw.GetSectDisplayLine(0);
			CurFrame = 0;
			for (int i = 0; i < TotalFonts; i++) if (tc.True(TerFont[i].style & 128)) TerFont[i].flags &= ~64;	// shown: drawn by this paint
			draw.PaintRows(BufGr, 0, TotalLines - BeginLine);
			PaintFlag = 0;
			InvertHlSegs();
			if (PictureHilighted && PictureClicked) DrawPictHandles();
			RepaintRuler = true;
			draw.OldDrawRuler(false);
			draw.DrawVRuler(false);
			if (WheelShowing) draw.DrawWheel(BufGr);
			CurFrame = 0;
			TerGr = WinGr;
			return true;
		}

		/// <summary>
		/// The window layout: the ruler strip on top (when on), the vertical ruler at the left (when
		/// shown), the text area in the rest with its origin at its own corner; frame 0 covers the text
		/// area and shows the lines from BeginLine on, with a left gap wide enough for line numbers
		/// when a section asks for them (the pages they count are then assigned again).
		/// </summary>
		void SetTerWindow(Graphics gr, int w, int h)
		{
			int i, vw = ShowVRuler ? 2 * RulerFontHeight : 0;
			bool LineNbr = false;
			ScrResX = (int)Math.Round(gr.DpiX);
			ScrResY = (int)Math.Round(gr.DpiY);
			RulerFontHeight = RulerFont.Height;
			if (hRulerFont == null) hRulerFont = RulerFont;
			RulerRect = new tc.RECT { left = 0, top = 0, right = w, bottom = TerArg.ruler ? 2 * RulerFontHeight + 3 : 0 };
			VRulerRect = new tc.RECT { left = 0, top = RulerRect.bottom, right = vw, bottom = h };
			TerWinRect = new tc.RECT { left = vw, top = RulerRect.bottom, right = w, bottom = h };
			TerWinOrgX = TerWinRect.left;
			TerWinOrgY = TerWinRect.top;
			TerWinWidth = Math.Max(TerWinRect.right - TerWinRect.left, 0);
			TerWinHeight = Math.Max(TerWinRect.bottom - TerWinRect.top, 0);
			for (i = 0; i < TotalSects; i++) if (TerSect[i].InUse && tc.True(TerSect[i].flags & tc.SECT_STEP)) LineNbr = true;
			if (LineNbr) draw.Repaginate(true, false, 0, false);	// line numbers count the lines of their page
			if (BeginLine >= TotalLines) BeginLine = Math.Max(TotalLines - 1, 0);
			ref tc.StrFrame f = ref frame[0];
			f.x = f.ScrX = TerWinOrgX;
			f.y = f.ScrY = TerWinOrgY;
			f.width = f.ScrWidth = TerWinWidth;
			f.height = f.ScrHeight = TerWinHeight;
			f.ScrFirstLine = f.PageFirstLine = BeginLine;
			f.PageLastLine = TotalLines - 1;
			f.RowOffset = 0;
			f.SpaceLeft = draw.TwipsToScrX(LineNbr ? 720 : 144);
			f.sect = draw.GetSection(BeginLine);
			f.empty = TotalLines == 0;
			f.CellId = f.RowId = f.ParaFrameId = f.flags = f.flags1 = f.border = f.level = 0;
			if (f.BorderWidth == null) f.BorderWidth = new int[4];
			TotalFrames = 1;
		}

		/// <summary>Inverts the hilighted rectangles PaintRows recorded, inside the text area.</summary>
		void InvertHlSegs()
		{
			if (TotalHlSegs == 0) return;
			Rectangle win = new Rectangle(TerWinOrgX, TerWinOrgY, TerWinWidth, TerWinHeight);
			BufGr.Flush();
			BitmapData bd = BufBM.LockBits(new Rectangle(0, 0, BufBM.Width, BufBM.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			for (int i = 0; i < TotalHlSegs; i++)
			{
				Rectangle r = Rectangle.Intersect(win, new Rectangle(HlSeg[i].x, HlSeg[i].y, HlSeg[i].width, HlSeg[i].height));
				if (r.Width <= 0 || r.Height <= 0) continue;
				int[] px = new int[r.Width];
				for (int y = r.Top; y < r.Bottom; y++)
				{
					IntPtr row = bd.Scan0 + y * bd.Stride + r.Left * 4;
					Marshal.Copy(row, px, 0, r.Width);
					for (int x = 0; x < r.Width; x++) px[x] ^= 0xffffff;
					Marshal.Copy(px, 0, row, r.Width);
				}
			}
			BufBM.UnlockBits(bd);
		}

		/// <summary>Draws the frame and the eight sizing handles of the selected picture.</summary>
		void DrawPictHandles()
		{
			int x = TerFont[DragPict].PictX + TerWinOrgX, y = TerFont[DragPict].PictY + TerWinOrgY;
			int w = TerFont[DragPict].CharWidth[24], h = TerFont[DragPict].height, s = 3;
			BufGr.DrawRectangle(Pens.Black, x, y, w - 1, h - 1);
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					if (i != 1 || j != 1) BufGr.FillRectangle(Brushes.Black, x + i * (w - 1) / 2 - s, y + j * (h - 1) / 2 - s, 2 * s, 2 * s);
		}

		// The drawing API, handed on from CDraw

		/// <summary>Selects the text from FirstLine, FirstCol to LastLine, LastCol (a negative column makes the line an absolute position).</summary>
		public bool SelectTerText(int FirstLine, int FirstCol, int LastLine, int LastCol, bool repaint)
		{
			return draw.SelectTerText(FirstLine, FirstCol, LastLine, LastCol, repaint);
		}

		/// <summary>Removes the selection.</summary>
		public bool DeselectTerText(bool repaint)
		{
			return draw.DeselectTerText(repaint);
		}

		/// <summary>Turns painting on or off.</summary>
		public bool TerEnableRefresh(bool enable)
		{
			return draw.TerEnableRefresh(enable);
		}

		/// <summary>Sets the default text background colour.</summary>
		public bool TerSetDefBkColor(Color BackColor, bool repaint)
		{
			return draw.TerSetDefBkColor(BackColor, repaint);
		}

		/// <summary>Sets the colour of the area around the text and the page border.</summary>
		public bool TerSetBorderColor(Color BkColor)
		{
			return draw.TerSetBorderColor(BkColor);
		}

		/// <summary>Sets the text and background colours of the ruler and toolbars.</summary>
		public bool TerSetStatusColor(Color TextColor, Color BkColor)
		{
			return draw.TerSetStatusColor(TextColor, BkColor);
		}

		/// <summary>Sets the control's background colour (the default text background).</summary>
		public bool TerSetCtlColor(Color BkColor, bool repaint)
		{
			return draw.TerSetCtlColor(BkColor, repaint);
		}

		/// <summary>The buffer Graphics the control paints through (painted first when it has not painted yet).</summary>
		public Graphics TerGetBufferGr()
		{
			Graphics gr = draw.TerGetBufferGr();
			if (gr == null && PaintEnabled && PaintBuffer()) gr = BufGr;
			return gr;
		}
	}
}
