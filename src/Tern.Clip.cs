using System.Text;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// Copying: Ctrl+C puts a data object on the clipboard that serves the selection as RTF and text
	/// when asked; the selected text.
	/// </summary>
	public partial class Tern
	{
		/// <summary>Ctrl+C with a selection records the block's table state and puts the selection on the clipboard.</summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == (Keys.Control | Keys.C) && ctl.SetClipInfo())
			{
				Clipboard.SetDataObject(new OurDataObject(this));
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// The selected text (the block a copy takes): paragraph and line breaks as CR LF, table cells
		/// ended by a tab and rows by CR LF, page breaks as form feeds; other control characters and
		/// pictures left out. "" when nothing is selected.
		/// </summary>
		public string TerGetTextSel()
		{
			int r1, c1, r2, c2, BaseLevel;
			var s = new StringBuilder();
			if (!ctl.GetCopyBlock(out r1, out c1, out r2, out c2, out BaseLevel)) return "";
			for (int l = r1; l <= r2; l++)
			{
				if (!ctl.LineCopied(l, r1, r2)) continue;
				bool InTable = ctl.RelLevel(l, BaseLevel) >= 0;
				for (int c = l == r1 ? c1 : 0; c < (l == r2 ? c2 : text[l].len); c++)
				{
					char ch = text[l].txt[c];
					if (ch == ParaChar || ch == tc.SOFT_RETURN_CHAR || (ch == CellChar && !InTable)) s.Append("\r\n");
					else if (ch == CellChar) s.Append('\t');
					else if (ch == tc.ROW_CHAR && InTable)
					{
						if (s.Length > 0 && s[s.Length - 1] == '\t') s.Length--;
						s.Append("\r\n");
					}
					else if (ch >= ' ' || ch == '\t' || ch == tc.PAGE_CHAR) s.Append(ch);
				}
			}
			return s.ToString();
		}
	}
}
