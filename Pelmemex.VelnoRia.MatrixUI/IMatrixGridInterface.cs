using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.MatrixUI
{
	/// <summary>
	/// Receives the messages a MatrixGridCtrl sends to the views registered with AddListener.
	/// </summary>
	public interface IMatrixGridCtrlListener
	{
		void PostMessage(MatrixGridCtrl.GridMessage msg, object obj);
	}

	/// <summary>
	/// What MatrixGridUI drives in either of its views: the single grid (MatrixGridLayout) or the
	/// multi-panel grid (MatrixMultiGrid). Both already hold every member.
	/// </summary>
	public interface IMatrixGridInterface
	{
		void AddEventHubContextItems(DataTree menuItems);
		void AppendToApplicationContextMenu(ContextMenuStrip strip);
		void AutoFit();
		bool AutoFitHeaders { get; set; }
		Brush BackgroundBrush { get; set; }
		Size BaseCellSize { get; set; }
		Size BaseCellTextSize { get; set; }
		void CenterViewOnCell(MatrixCellUI cellui);
		void ClearApplicationContextMenu();
		void ClearColorCodes();
		void ClearSelection();
		Hashtable ColumnNames { get; set; }
		void DecrementZoom();
		void DisableDoubleBufferDrawing();
		bool DrawGridLines { get; set; }
		Size DrawMatrixSize { get; }
		void EnableDoubleBufferDrawing();
		void EnsureCellVisible(MatrixCellUI cellui);
		void FitToHeight();
		void FitToWidth();
		Bitmap GetBitmap(bool bHideSelection);
		Bitmap GetBitmapFromScreen();
		MatrixCellUI GetCell(int col, int row);
		MatrixCellUI GetCellUI(MatrixCell cell);
		MatrixCellUI GetCellUnderMouse();
		ColorLookup GetColorLookup(int key);
		ArrayList GetValueArray();
		Color GridLineColor { get; set; }
		void IncrementZoom();
		void InitMatrixArray(int columns, int rows);
		void InvalidateAllCells();
		bool IsColorLookupDiscrete();
		void LayoutHeaders();
		Size MatrixSize { get; set; }
		int MaxZoom { get; set; }
		List<int> OrderedCols { get; set; }
		List<int> OrderedRows { get; set; }
		void RefreshGrid();
		void ResetColorTable();
		Hashtable RowNames { get; set; }
		bool SaveColorTableGenerator(string strFileName);
		Color SelectBorderColor { get; set; }
		Color SelectBorderColor2 { get; set; }
		bool SelectCell(MatrixCell cell);
		void SelectCells(ArrayList cells);
		int SelectCellsByTag(object Tag, MatrixCell.TagNumber tagnumber);
		ArrayList Selection { get; }
		void SetCell(int col, int row, MatrixCell cell);
		void SetCellTextFitString(string str);
		void SetColorLookup(int key, ColorLookup value);
		void SetColorTableFromGenerator(ColorLookupTableGenerator table);
		void SetHeaderMinSize(string str);
		void SetZoomScale(int zoom);
		bool ShowCellText { get; set; }
		bool ShowColumnHeaders { get; set; }
		bool ShowHeaderLabels { get; set; }
		bool ShowPanelColumnHeaders { get; set; }
		bool ShowRowHeaders { get; set; }
		bool ShowTitles { get; set; }
		ColorLookupTableGenerator TableGenerator { get; }
		void UpdateCellColor(MatrixCellUI cellUI);
		bool UseOrderedCols { get; set; }
		bool UseOrderedRows { get; set; }
		float ValidDataRangeMax { get; set; }
		float ValidDataRangeMin { get; set; }
		int Zoom { get; set; }
	}

	public enum CellShape { Rectangle, Square, Circle, Diamond }

	/// <summary>
	/// One colour-table entry: a discrete value or a value range, with its colour, label and shape.
	/// MatrixGridCtrl.GetColorLookup(float) decides which entry a value takes.
	/// </summary>
	public class ColorLookup
	{
		public enum Comparator { Greater, GreaterEqual, Less, LesserEqual }

		public Color color = Color.White;
		public string label = "";
		public float minimum;
		public float maximum;
		public bool discrete;
		public int discreteValue;
		public Comparator minCompare = Comparator.GreaterEqual;
		public Comparator maxCompare = Comparator.Less;
		public CellShape shape = CellShape.Square;
	}

	/// <summary>
	/// One panel of MatrixMultiGrid: a MatrixGridLayout that shows or hides its headers, sizes its
	/// title and renders itself whole.
	/// </summary>
	public class GridLayout : MatrixGridLayout
	{
		public void ShowColHeader(bool show) { HideColHeader(!show); }

		public void ShowRowHeader(bool show) { HideRowHeader(!show); }

		public int GridTitleSize
		{
			get { return splitContainer3.SplitterDistance; }
			set { if (value > 0) splitContainer3.SplitterDistance = value; }
		}

		public Bitmap GetFullBitmap() { return GetBitmap(true); }

		public void FitToWidth(int width) { MatrixCtrl.FitToWidth(width); LayoutHeaders(); }

		public void FitToHeight(int height) { MatrixCtrl.FitToHeight(height); LayoutHeaders(); }
	}

	/// <summary>
	/// Fits a font size to a box: the largest size from max down to min (half-point steps) at which
	/// the text fits. Returns false, with size set to min, when none fits.
	/// </summary>
	public static class FontFitter
	{
		public static bool FitFont(Graphics gc, string face, RectangleF rc, string text, float max, float min, ref float size, bool wrap = false)
		{
			for (float s = max; s >= min; s -= 0.5f)
			{
				using (Font f = new Font(face, s))
				{
					SizeF sz = wrap ? gc.MeasureString(text, f, (int)rc.Width) : gc.MeasureString(text, f);
					if (sz.Width <= rc.Width && sz.Height <= rc.Height) { size = s; return true; }
				}
			}
			size = min;
			return false;
		}

		public static bool FitFont(Graphics gc, string face, Size box, string text, float max, float min, ref float size, bool wrap = false)
		{
			return FitFont(gc, face, new RectangleF(PointF.Empty, box), text, max, min, ref size, wrap);
		}

		public static bool FitFont(Graphics gc, string face, Rectangle rc, string text, float max, float min, ref float size, bool wrap = false)
		{
			return FitFont(gc, face, (RectangleF)rc, text, max, min, ref size, wrap);
		}
	}
}
