using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace CalvoTia.TE
{
	/// <summary>
	/// The control's engine entry points: handle creation, file loading, field search, change tracking,
	/// and the undo, error and document-info state they keep.
	/// </summary>
	public partial class Tern
	{
		/// <summary>One undo record: its kind ('I' insert, 'D' before a change, 'S' after it), the group
		/// ref it shares with the records of the same operation, its character range and, except for
		/// an insert, the text and formats the range held.</summary>
		internal class UndoRec
		{
			internal char type;
			internal int UndoRef, BegPos, EndPos;
			internal char[] text;
			internal ushort[] fmt;
		}

		internal List<UndoRec> UndoTbl = new List<UndoRec>();
		internal string DmTrace;
		/// <summary>The \info group of the last RTF read: title, author ... and the dates.</summary>
		internal Dictionary<string, string> DocInfo = new Dictionary<string, string>();
		/// <summary>What a toolbar shows: the style names and the font at the cursor.</summary>
		internal List<string> ToolBarStyles = new List<string>();
		internal int ToolBarFont;

		/// <summary>Creates the window handle the editing code needs.</summary>
		internal bool TerCreateControl()
		{
			if (!IsHandleCreated) CreateHandle();
			return IsHandleCreated;
		}

		/// <summary>Reads a file into memory, one char per byte as the RTF reader expects; null when the
		/// file does not exist, or (with error 28) cannot be read.</summary>
		internal char[] TerFileToMem(string FileName, out int DataLen)
		{
			DataLen = 0;
			if (!File.Exists(FileName)) return null;
			byte[] bytes;
			try
			{
				bytes = File.ReadAllBytes(FileName);
			}
			catch (Exception ex)
			{
				rtfr.PrintError(28, FileName + ": " + ex.Message);
				return null;
			}
			char[] buf = new char[bytes.Length];
			for (int i = 0; i < bytes.Length; i++) buf[i] = (char)bytes[i];
			DataLen = buf.Length;
			return buf;
		}

		/// <summary>
		/// From line/col (included) searches backward for a character whose font has the field id; on
		/// success line/col hold it. The reader, the one caller, gives no field code, searches backward
		/// and leaves the cursor.
		/// </summary>
		internal bool TerLocateFieldChar(int FieldId, string FieldCode, bool forward, ref int line, ref int col, bool MoveCursor)
		{
			int l = line, c = col;
			while (l >= 0 && l < TotalLines)
			{
				if (c >= 0 && c < text[l].len)
				{
					int fmt = rtfr.GetCurCfmt(l, c);
					if (TerFont[fmt].FieldId == FieldId)
					{
						line = l;
						col = c;
						return true;
					}
				}
				if (--c < 0 && --l >= 0) c = text[l].len - 1;
			}
			return false;
		}

		/// <summary>
		/// Turns change tracking on: the named reviewer (added when new) becomes the one
		/// new text is credited to; with SetStyles its insert and delete styles are set too.
		/// </summary>
		internal bool TerEnableTracking(bool enable, string reviewer, bool SetStyles, int InsStyle, System.Drawing.Color InsColor, int DelStyle, System.Drawing.Color DelColor)
		{
			TrackChanges = enable;	// callers only turn it on
			int i;
			for (i = 0; i < TotalReviewers; i++)
				if (string.Compare(this.reviewer[i].name, reviewer, true) == 0) break;
			if (i == TotalReviewers)
			{
				i = trk.GetReviewerSlot();
				this.reviewer[i].name = reviewer;
			}
			if (SetStyles)
			{
				this.reviewer[i].InsStyle = InsStyle;
				this.reviewer[i].InsColor = InsColor;
				this.reviewer[i].DelStyle = DelStyle;
				this.reviewer[i].DelColor = DelColor;
			}
			TrackRev = i;
			TrackTime = new tc.ClsDateTime();
			TrackTime.dt = DateTime.Now;
			return true;
		}

		/// <summary>True while a designer hosts the control.</summary>
		internal bool InDesignMode()
		{
			return DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime;
		}
	}
}
