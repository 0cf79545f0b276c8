using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// Pictures, objects and form fields held in font slots: their screen and printer sizes, their
	/// controls, metafile handles and release.
	/// </summary>
	internal partial class COp
	{
		/// <summary>The Win32-named metafile helpers of the picture reader, over System.Drawing.</summary>
		internal static partial class Win32
		{
			/// <summary>A handle to a Metafile made from the bytes; IntPtr.Zero when they are no metafile.</summary>
			internal static IntPtr SetMetaFileBitsEx(int size, byte[] data)
			{
				try { return GCHandle.ToIntPtr(GCHandle.Alloc(new Metafile(new MemoryStream(data, 0, size)))); }
				catch (Exception) { return IntPtr.Zero; }
			}

			/// <summary>Releases a handle made by SetMetaFileBitsEx and its metafile.</summary>
			internal static bool DeleteMetaFile(IntPtr hMeta)
			{
				GCHandle h = GCHandle.FromIntPtr(hMeta);
				((Metafile)h.Target).Dispose();
				h.Free();
				return true;
			}
		}

		/// <summary>
		/// Sets the screen size (pixels) of a picture: its height and the width of its character (0x18). For a
		/// picture in the text line (InLine) it also sets where it stands on the baseline: its bottom, or its
		/// middle when PictAlign is 1, raised by the picture's offset.
		/// </summary>
		internal bool SetPictSize(int pict, int height, int width, bool InLine)
		{
			ref StrFont f = ref e.TerFont[pict];
			f.height = height;
			f.CharWidth[0x18] = (ushort)width;
			if (InLine)
			{
				f.BaseHeight = f.PictAlign == 1 ? height / 2 : height;
				f.BaseHeightAdj = -TwipsToScrY(f.offset);
			}
			return true;
		}

		/// <summary>Gives the printer entry of a picture its screen size in printer units (twips).</summary>
		internal bool XlateSizeForPrt(int pict)
		{
			StrFont f = e.TerFont[pict];
			ref StrFont p = ref e.PrtFont[pict];
			p.height = ScrToTwipsY(f.height);
			p.BaseHeight = ScrToTwipsY(f.BaseHeight);
			p.BaseHeightAdj = ScrToTwipsY(f.BaseHeightAdj);
			if (p.CharWidth == null) p.CharWidth = new ushort[256];
			p.CharWidth[0x18] = (ushort)ScrToTwipsX(f.CharWidth[0x18]);
			return true;
		}

		/// <summary>Releases a picture, object or form field slot: its control, image, memory and metafile.</summary>
		internal bool DeleteTerObject(int pict)
		{
			StrFont f = e.TerFont[pict];
			if (f.ctl != null)
			{
				e.Controls.Remove(f.ctl);
				f.ctl.Dispose();
			}
			if (f.image != null) f.image.Dispose();
			if (f.pMem != IntPtr.Zero) Marshal.FreeCoTaskMem(f.pMem);
			if (f.hMeta != IntPtr.Zero) Win32.DeleteMetaFile(f.hMeta);
			InitTerObject(pict);
			return true;
		}

		/// <summary>
		/// Makes the rectangle of a line drawing object from its two end points; flags2 bit 4 marks a line
		/// running right to left, bit 8 one running bottom to top.
		/// </summary>
		internal bool LinePointsToRect(int fid, int x1, int y1, int x2, int y2)
		{
			ref StrParaFrame f = ref e.ParaFrame[fid];
			f.x = Math.Min(x1, x2);
			f.ParaY = Math.Min(y1, y2);
			f.width = Math.Abs(x2 - x1);
			f.height = f.MinHeight = Math.Abs(y2 - y1);
			f.flags2 = (f.flags2 & ~12) | (x2 < x1 ? 4 : 0) | (y2 < y1 ? 8 : 0);
			return true;
		}

		/// <summary>
		/// Creates the control of a form field or control picture (its CtlClass: TextBox, CheckBox, ComboBox
		/// or another Windows Forms control; a text box by default) as a hidden child of the control, with
		/// the field's initial value, name and font; the picture takes the control's size. The drawing code
		/// shows and places it. The reader's callers pass no ctl.
		/// </summary>
		internal bool RealizeControl(int pict, Control ctl)
		{
			ClsForm form = e.TerFont[pict].form;
			Type t = typeof(Control).Assembly.GetType("System.Windows.Forms." + (form.CtlClass ?? ""));
			ctl = t != null && typeof(Control).IsAssignableFrom(t) && !t.IsAbstract ? (Control)Activator.CreateInstance(t) : new TextBox();
			ctl.Font = e.TerFont[form.FontId > 0 ? form.FontId : 0].hFont;
			ctl.Name = form.name ?? "";
			if (form.TextBkColor.A == 255) ctl.BackColor = form.TextBkColor;
			if (ctl is CheckBox cb)
			{
				cb.Checked = form.InitNum != 0;
				cb.CheckedChanged += (s, a) => form.InitNum = cb.Checked ? 1 : 0;
			}
			else
			{
				if (ctl is TextBox tb && form.MaxLen > 0) tb.MaxLength = form.MaxLen;
				ctl.Text = form.InitText ?? "";
				ctl.TextChanged += (s, a) => form.InitText = ctl.Text;
			}
			int width = TwipsToScrX(e.TerFont[pict].PictWidth), height = TwipsToScrY(e.TerFont[pict].PictHeight);
			if (ctl is CheckBox) width = height = Math.Max(height, ctl.Font.Height);	// a square as tall as the text
			else
			{
				Size pref = ctl.GetPreferredSize(Size.Empty);
				if ((form.flags & 2) == 0) width = Math.Max(width, Math.Max(pref.Width, ctl.Font.Height * 3));	// no width given (\ssfldw)
				height = Math.Max(height, pref.Height);
			}
			ctl.Size = new Size(width, height);
			ctl.Visible = false;
			e.Controls.Add(ctl);
			e.TerFont[pict].ctl = ctl;
			e.TerFont[pict].PictWidth = ScrToTwipsX(width);
			e.TerFont[pict].PictHeight = ScrToTwipsY(height);
			return SetPictSize(pict, height, width, true);
		}
	}
}
