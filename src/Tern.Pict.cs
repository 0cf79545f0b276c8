using System;
using System.Drawing;
using System.IO;
using System.Net;

namespace CalvoTia.TE
{
	/// <summary>
	/// The control's picture functions: loading a picture file, its size, alternate text and link name.
	/// </summary>
	public partial class Tern
	{
		bool IsPict(int pict)
		{
			return pict > 0 && pict < TotalFonts && TerFont[pict].InUse && (TerFont[pict].style & 128) != 0;
		}

		/// <summary>
		/// Loads a picture from a file or a http:, https: or file: address into a new picture id, linked to
		/// that name. Returns the id, -1 on failure. The reader, the one caller, places the picture itself
		/// (insert and repaint are never asked for).
		/// </summary>
		internal int TerInsertPictureFile(string FileName, bool insert, int align, bool repaint)
		{
			byte[] data;
			Image img;
			try
			{
				bool url = FileName.StartsWith("http:") || FileName.StartsWith("https:") || FileName.StartsWith("file:");
				data = url ? new WebClient().DownloadData(FileName) : File.ReadAllBytes(FileName);
				img = Image.FromStream(new MemoryStream(data));
			}
			catch (Exception)
			{
				return -1;	// not readable, or not a picture
			}
			int pict = rtfr.FindOpenSlot();
			if (pict < 0) return -1;
			ref tc.StrFont f = ref TerFont[pict];
			f.InUse = true;
			f.style = 128;
			f.image = img;
			f.ImageType = img.RawFormat.Guid;
			f.PictData = data;
			f.PictAlign = align;
			f.bmWidth = img.Width;
			f.bmHeight = img.Height;
			f.OrigPictWidth = f.PictWidth = COp.MulDiv(img.Width, 1440, OrigScrResY);
			f.OrigPictHeight = f.PictHeight = COp.MulDiv(img.Height, 1440, OrigScrResY);
			PictLink[pict] = FileName;
			rtfr.SetPictSize(pict, rtfr.TwipsToScrY(f.PictHeight), rtfr.TwipsToScrX(f.PictWidth), true);
			rtfr.XlateSizeForPrt(pict);
			return pict;
		}

		/// <summary>
		/// Sets the size of a picture in screen pixels; a size of 0 follows the other one at the picture's
		/// aspect ratio. A framed picture's frame takes the new size.
		/// </summary>
		internal bool TerSetPictSize(int pict, int width, int height)
		{
			if (!IsPict(pict)) return false;
			ref tc.StrFont f = ref TerFont[pict];
			int w = f.CharWidth[0x18], h = f.height;
			if (width <= 0 && h > 0) width = COp.MulDiv(height, w, h);
			if (height <= 0 && w > 0) height = COp.MulDiv(width, h, w);
			f.PictWidth = rtfr.ScrToTwipsX(width);
			f.PictHeight = rtfr.ScrToTwipsY(height);
			rtfr.SetPictSize(pict, height, width, f.FrameType == 0);
			rtfr.XlateSizeForPrt(pict);
			if (f.ParaFID > 0)
			{
				ref tc.StrParaFrame fr = ref ParaFrame[f.ParaFID];
				fr.width = f.PictWidth + 2 * fr.margin;
				fr.height = fr.MinHeight = f.PictHeight + 2 * fr.margin;
			}
			return true;
		}

		/// <summary>Sets the alternate text of a picture (the reader never asks to get it).</summary>
		internal bool TerPictAltInfo(int pict, bool get, ref string AltText)
		{
			if (!IsPict(pict)) return false;
			PictAlt[pict] = AltText;
			return true;
		}

		/// <summary>Sets the file name a picture is linked to ("" for none; the reader never asks to get it).</summary>
		internal bool TerPictLinkName(int pict, bool get, ref string name)
		{
			if (!IsPict(pict)) return false;
			PictLink[pict] = name;
			return true;
		}
	}
}
