using System;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// Mouse and keys: the left button selects (down puts the cursor at the character, moving extends
	/// the hilight, up ends it), the middle button shows the wheel mark that scrolls while the mouse is
	/// above or below it, the resting mouse shows a tip, the arrows, Home and End move the cursor
	/// (extending the hilight with Shift).
	/// </summary>
	public partial class Tern
	{
		internal Keys? KeyMods;	// the modifiers of the key being handled, for GetKeyState

		protected override void OnMouseDown(MouseEventArgs me)
		{
			base.OnMouseDown(me);
			Focus();
			int lParam = COp.PointParam(me.Location);
			if (WheelShowing) draw.ResetWheel();	// the click only ends the wheel
			else if (me.Button == MouseButtons.Middle) draw.ActivateWheel(lParam);
			else if (me.Button == MouseButtons.Left)
			{
				draw.TerMousePos(lParam, false);
				CurLine = MouseLine;
				CurCol = MouseCol;
				StretchHilight = false;	// a new press clears the hilight and starts one at the cursor
				draw.TerSetHilight(MouseButtons.Left, lParam, false);
			}
		}

		protected override void OnMouseMove(MouseEventArgs me)
		{
			base.OnMouseMove(me);
			int lParam = COp.PointParam(me.Location);
			if (WheelShowing) draw.SetWheelTimer(lParam, false);
			else if (me.Button == MouseButtons.Left && StretchHilight) draw.TerSetHilight(MouseButtons.Left, lParam, false);
			else if (me.Button == MouseButtons.None) draw.SetMouseStopTimer(lParam);
		}

		/// <summary>Ends the hilight the left button stretched; a mere click leaves only the cursor.</summary>
		protected override void OnMouseUp(MouseEventArgs me)
		{
			base.OnMouseUp(me);
			if (me.Button != MouseButtons.Left || !StretchHilight) return;
			draw.KillHilightTimer();
			StretchHilight = false;
			Capture = false;
			if (VerySmallMovement || HilightBegRow == HilightEndRow && HilightBegCol == HilightEndCol) draw.DeselectTerText(true);
			draw.AdjustHilight();
		}

		protected override bool IsInputKey(Keys keyData)
		{
			Keys k = keyData & Keys.KeyCode;
			return k == Keys.Left || k == Keys.Right || k == Keys.Up || k == Keys.Down || base.IsInputKey(keyData);
		}

		/// <summary>
		/// The arrows, Home and End move the cursor over the lines as stored: a column from 0 to the
		/// line's last character (its paragraph mark, or on a wrapped line the character before the
		/// next line's start). With Shift the hilight stretches to the cursor, without it goes.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs ke)
		{
			base.OnKeyDown(ke);
			if (WheelShowing) draw.ResetWheel();
			Keys k = ke.KeyCode;
			if (k != Keys.Left && k != Keys.Right && k != Keys.Up && k != Keys.Down && k != Keys.Home && k != Keys.End) return;
			KeyMods = ke.Modifiers;
			draw.TerSetCharHilight();
			switch (k)
			{
				case Keys.Left:
					if (CurCol > 0) CurCol--;
					else if (CurLine > 0) CurCol = LastCol(--CurLine);
					break;
				case Keys.Right:
					if (CurCol < LastCol(CurLine)) CurCol++;
					else if (CurLine < TotalLines - 1) { CurLine++; CurCol = 0; }
					break;
				case Keys.Up:
				case Keys.Down:
					CurLine = Math.Max(0, Math.Min(TotalLines - 1, CurLine + (k == Keys.Up ? -1 : 1)));
					CurCol = Math.Min(CurCol, LastCol(CurLine));
					break;
				case Keys.Home: CurCol = 0; break;
				case Keys.End: CurCol = LastCol(CurLine); break;
			}
			if (ke.Shift) draw.SyncHilight();
			KeyMods = null;
			draw.ScrollText();
			draw.OurSetCaretPos();
			ke.Handled = true;
		}

		int LastCol(int line)
		{
			return Math.Max(text[line].len - 1, 0);
		}
	}
}
