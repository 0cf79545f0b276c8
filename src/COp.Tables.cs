using System;

namespace CalvoTia.TE
{
	/// <summary>
	/// Table rows and cells: slots in e.TableRow[] and e.cell[], the row's chain of cells
	/// (FirstCell/LastCell, PrevCell/NextCell) and nesting levels.
	/// </summary>
	internal partial class COp
	{
		/// <summary>Returns a fresh row slot (above 0) marked in use, growing the row tables when full.</summary>
		internal int GetTableRowSlot()
		{
			int i;
			for (i = 1; i < e.TotalTableRows; i++) if (!e.TableRow[i].InUse) break;
			if (i >= e.TotalTableRows) e.TotalTableRows = i + 1;
			if (i >= e.TableRow.Length)
			{
				Array.Resize(ref e.TableRow, i * 2 + 10);
				Array.Resize(ref e.TableAux, e.TableRow.Length);
			}
			e.TableRow[i] = new StrTableRow();
			e.TableRow[i].init();
			e.TableAux[i] = new StrTableAux();
			e.TableRow[i].InUse = true;
			e.TableRow[i].FirstCell = e.TableRow[i].LastCell = e.TableRow[i].PrevRow = e.TableRow[i].NextRow = -1;
			return i;
		}

		/// <summary>
		/// Returns a fresh cell slot (above 0) marked in use, with no links: free slots are reused from
		/// FirstFreeCellId on (the reader never asks to append).
		/// </summary>
		internal int GetCellSlot(bool append)
		{
			int i = Math.Max(1, e.FirstFreeCellId);
			for (; i < e.TotalCells; i++) if (!e.cell[i].InUse) break;
			if (i >= e.TotalCells) e.TotalCells = i + 1;
			if (i >= e.cell.Length)
			{
				Array.Resize(ref e.cell, i * 2 + 20);
				Array.Resize(ref e.CellAux, e.cell.Length);
			}
			e.cell[i] = NewCell();
			e.CellAux[i] = new StrCellAux();
			e.cell[i].InUse = true;
			e.FirstFreeCellId = i + 1;
			return i;
		}

		/// <summary>A cell record with its border arrays, spans of 1 and no links.</summary>
		StrCell NewCell()
		{
			StrCell c = new StrCell();
			c.BorderWidth = new int[4];
			c.BorderColor = new System.Drawing.Color[4];
			c.ColSpan = c.RowSpan = 1;
			c.PrevCell = c.NextCell = c.ParentCell = -1;
			return c;
		}

		/// <summary>Copies everything of cell from into cell to, links included; the arrays are copied, not shared.</summary>
		internal bool CopyCell(int from, int to)
		{
			e.cell[to] = e.cell[from];
			e.cell[to].BorderWidth = (int[])e.cell[from].BorderWidth.Clone();
			e.cell[to].BorderColor = (System.Drawing.Color[])e.cell[from].BorderColor.Clone();
			e.CellAux[to] = e.CellAux[from];
			return true;
		}

		/// <summary>
		/// Links cell into row after the cell at (where is always 'A'); at 0 or below puts it first in
		/// the row.
		/// </summary>
		internal bool InsertCell(int cell, int at, int row, char where)
		{
			int next = at > 0 ? e.cell[at].NextCell : e.TableRow[row].FirstCell;
			e.cell[cell].row = row;
			e.cell[cell].PrevCell = at > 0 ? at : -1;
			e.cell[cell].NextCell = next > 0 ? next : -1;
			if (at > 0) e.cell[at].NextCell = cell;
			else e.TableRow[row].FirstCell = cell;
			if (next > 0) e.cell[next].PrevCell = cell;
			else e.TableRow[row].LastCell = cell;
			return true;
		}

		/// <summary>
		/// Unlinks cell from its row and neighbours and frees its slot. The record keeps its own
		/// PrevCell/NextCell so a walk through the row can go on from it.
		/// </summary>
		internal bool RemoveCell(int cell)
		{
			int prev = e.cell[cell].PrevCell, next = e.cell[cell].NextCell, row = e.cell[cell].row;
			if (prev > 0) e.cell[prev].NextCell = next;
			else if (e.TableRow[row].FirstCell == cell) e.TableRow[row].FirstCell = next;
			if (next > 0) e.cell[next].PrevCell = prev;
			else if (e.TableRow[row].LastCell == cell) e.TableRow[row].LastCell = prev;
			e.cell[cell].InUse = false;
			if (cell < e.FirstFreeCellId) e.FirstFreeCellId = cell;
			return true;
		}

		/// <summary>Removes cell from its row and clears its record.</summary>
		internal bool DelCell(int cell)
		{
			RemoveCell(cell);
			e.cell[cell] = NewCell();
			e.CellAux[cell] = new StrCellAux();
			return true;
		}

		/// <summary>
		/// The cell at table level of a line (x 0 or above) or of cell -x: the cell itself or the
		/// enclosing cell at that level, 0 when there is none.
		/// </summary>
		internal int LevelCell(int level, int x)
		{
			int c = x < 0 ? -x : e.text[x].cid;
			while (c > 0 && e.cell[c].level > level) c = e.cell[c].ParentCell;
			return c > 0 && e.cell[c].level == level ? c : 0;
		}

		/// <summary>
		/// Column of cell in its row from 0: the number of cells before it, or with spans the columns
		/// they cover.
		/// </summary>
		internal int GetCellColumn(int cell, bool spans)
		{
			int col = 0;
			for (int c = e.cell[cell].PrevCell; c > 0; c = e.cell[c].PrevCell) col += spans ? e.cell[c].ColSpan : 1;
			return col;
		}

		/// <summary>
		/// Rebuilds each row's cell chain from its cells in use (symmetric links, first and last cell,
		/// row ids, x positions from the row indent) and drops lines' ids of cells no longer in use.
		/// </summary>
		internal bool RepairTable()
		{
			int r, c, prev, x;
			for (r = 1; r < e.TotalTableRows; r++)
			{
				if (!e.TableRow[r].InUse) continue;
				c = e.TableRow[r].FirstCell;
				while (c > 0 && !e.cell[c].InUse) c = e.cell[c].NextCell;
				e.TableRow[r].FirstCell = c > 0 ? c : -1;
				prev = -1;
				x = e.TableRow[r].indent;
				for (; c > 0; c = e.cell[c].NextCell)
				{
					if (!e.cell[c].InUse) continue;
					e.cell[c].row = r;
					e.cell[c].PrevCell = prev;
					if (prev > 0) e.cell[prev].NextCell = c;
					e.cell[c].x = x;
					x += e.cell[c].width;
					prev = c;
				}
				if (prev > 0) e.cell[prev].NextCell = -1;
				e.TableRow[r].LastCell = prev;
				if (prev <= 0) e.TableRow[r].InUse = false;
			}
			for (r = 0; r < e.TotalLines; r++)
				if (e.text[r].cid > 0 && !e.cell[e.text[r].cid].InUse) e.text[r].cid = 0;
			return true;
		}
	}
}
