/*
 * Tracks which MatrixCellUI cells are selected, keeping each cell's Selected flag in step with
 * list membership and marking changed cells Invalidated for redraw. LayoutRect gives the bounding
 * box of the members' layout rectangles.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Pelmemex.VelnoRia.MatrixUI
{
	public class MatrixCellUISelection
	{
		private ArrayList arCells = new ArrayList();

		public MatrixCellUISelection()
		{
		}
		public MatrixCellUISelection(MatrixCellUI cell)
		{
			cell.Selected = true;
			cell.Invalidated = true;
			arCells.Add(cell);
		}
		public ArrayList Cells
		{
			get
			{
				return arCells;
			}
		}
		public void AddCell(MatrixCellUI cell)
		{
			cell.Selected = true;
			cell.Invalidated = true;
			arCells.Add(cell);
		}
		/// <summary>
		/// Returns false and leaves the cell's flags untouched when it is not a member.
		/// </summary>
		public bool RemoveCell(MatrixCellUI cell)
		{
			if (arCells.Contains(cell))
			{
				cell.Selected = false;
				cell.Invalidated = true;
				arCells.Remove(cell);
				return true;
			}
			return false;
		}
		private void InvalidateSelection()
		{
			for (int i = 0; i < arCells.Count; i++)
			{
				MatrixCellUI item = (MatrixCellUI)arCells[i];
				if (item != null)
					item.Invalidated = true;
			}
		}
		/// <summary>
		/// Unflags each member before emptying the list, so no cell stays marked selected without
		/// being listed.
		/// </summary>
		private void ClearSelection()
		{
			for (int i = 0; i < arCells.Count; i++)
			{
				MatrixCellUI item = (MatrixCellUI)arCells[i];
				if (item != null)
				{
					item.Invalidated = true;
					item.Selected = false;
				}
			}
			arCells.Clear();
		}
		/// <summary>
		/// LayoutRect of cells in this selection.
		/// </summary>
		public Rectangle LayoutRect
		{
			// Seeds the bounds from the first cell and widens them per later cell; layout rects
			// (0,0,10,10) and (20,5,10,10) give (0,0,30,15). An empty selection yields an empty
			// rectangle at the origin.
			get
			{
				int top = 0, bottom = 0, left = 0, right = 0;

				for (int i = 0; i < arCells.Count; i++)
				{
					MatrixCellUI item = (MatrixCellUI)arCells[i];
					if (item != null)
					{
						if (i == 0)
						{
							top = item.LayoutRect.Top;
							left = item.LayoutRect.Left;
							right = item.LayoutRect.Right;
							bottom = item.LayoutRect.Bottom;
						}
						else
						{
							if (item.LayoutRect.Top < top)
								top = item.LayoutRect.Top;
							if (item.LayoutRect.Left < left)
								left = item.LayoutRect.Left;
							if (item.LayoutRect.Right > right)
								right = item.LayoutRect.Right;
							if (item.LayoutRect.Bottom > bottom)
								bottom = item.LayoutRect.Bottom;
						}
					}
				}
				return new Rectangle(left, top, right - left, bottom - top);
			}
		}
	}
}
