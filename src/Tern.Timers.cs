using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// What each tick of the control's timers (SetTimer/KillTimer keep them by id in TerTimers) does; and the caret.
	/// </summary>
	public partial class Tern
	{
		internal Control TerCaret;	// the caret: a thin child control OurSetCaretPos places

		/// <summary>
		/// A tick of timer id: the hilight keeps stretching (and scrolling) while the mouse is held
		/// outside the text, the wheel scrolls a line up or down, the resting mouse shows its tip, an
		/// animated picture (TIMER_ANIM + its font id) shows its next frame.
		/// </summary>
		internal void OnTerTimer(int id)
		{
			if (IsDisposed)
			{
				draw.KillTimer(hTerWnd, id);
				return;
			}
			if (id == tc.TIMER_HILIGHT)
			{
				int lParam = COp.PointParam(PointToClient(MousePosition));
				bool held = StretchHilight && MouseButtons != MouseButtons.None;
				if (held) draw.TerMousePos(lParam, true);
				if (held && MouseOverShoot != ' ') draw.TerSetHilight(MouseButtons, lParam, true);
				else draw.KillHilightTimer();
			}
			else if (id == tc.TIMER_WHEEL_UP || id == tc.TIMER_WHEEL_DOWN)
			{
				// ScrollText brings the cursor line into the window: the line above it, or the first
				// one not wholly shown below (WinHeight counts a partly shown row), scrolls in.
				int row = 0;
				while (row < WinHeight && RowY[row + 1] <= TerWinOrgY + TerWinHeight) row++;
				int line = id == tc.TIMER_WHEEL_UP ? BeginLine - 1 : BeginLine + row;
				if (line < 0 || line >= TotalLines) return;
				CurLine = line;
				CurCol = System.Math.Min(CurCol, LastCol(line));
				draw.ScrollText();
			}
			else if (id == tc.TIMER_MOUSE_STOP) draw.MouseStopAction();
			else if (id >= tc.TIMER_ANIM) draw.DrawAnimPict(id);
		}
	}
}
