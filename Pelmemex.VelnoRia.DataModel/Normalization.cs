/*
 * Fits a polynomial surface through per-chamber intensity ratios and manages the gain calibration
 * records those ratios come from. SystemCalibrationDB holds GainAtColor records, which are
 * per-chamber gain and offset grids for one dye on one chip. GetSurfModel pairs a reporter record
 * with a passive-reference record, divides their gains into a mean-1 ratio grid, averages their
 * chamber locations, and builds a SurfaceModel. The SurfaceModel constructor runs a least-squares
 * fit of 9 (Poly2D) or 16 (Poly2D_3) shape coefficients, which Calc later evaluates at any pixel
 * position. ExportRatios writes raw and fitted grids to CSV, and UniformityNormalization looks up
 * a stored model by dye pair. ChipCalibrationDB is a plainer record list with a summary export,
 * and CalibrationBase has helpers for scan shift and saturation-filtered gain/offset fits.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel.SystemCalibrations;

using DotNetMatrix;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;

namespace Pelmemex.VelnoRia.DataModel
{
	#region *** DataModel: UniformityNormalization ***
    /// <summary>
    /// Summary description for DataModel: SurfaceModel.
    /// </summary>
    [ Serializable ]
    public class SurfaceModel
    {
        /// <summary>
        /// Selects both the number of coefficients (9 or 16) and which surface class evaluates
        /// them; every switch on it throws for any other value.
        /// </summary>
        private SurfaceType SurfType;
        /// <summary>
        /// The fitted coefficients. Together with SurfType and the image size, these are the state
        /// that survives serialization, and they are all Calc needs.
        /// </summary>
        private double[] Params;

		private double imageWidth;
		private double imageHeight;
		/// <summary>
		/// The ratio and coordinate inputs are only needed while the constructor fits the surface,
		/// so they are excluded from serialization and are null after deserializing.
		/// </summary>
		[ NonSerialized ] private double[,] ratio;				// For a Particular Dye
		[ NonSerialized ] private double[,,] chamberCoordinates;

		/// <summary>
		/// The fit runs inside every constructor, so a SurfaceModel is usable as soon as it exists;
		/// these two-argument forms default to CalculationType.Normalization.
		/// </summary>
		public SurfaceModel(int imageWidth, int imageHeight, ref double[,] ratio, ref int[,,] chamberCoordinates, SurfaceType surf_type = SurfaceType.Poly2D)
        {
			Init(imageWidth, imageHeight, ref ratio, ref chamberCoordinates, CalculationType.Normalization, surf_type);
        }
		public SurfaceModel(int imageWidth, int imageHeight, ref double[,] ratio, ref int[,,] chamberCoordinates, CalculationType calculationType, SurfaceType surf_type = SurfaceType.Poly2D)
		{
			Init(imageWidth, imageHeight, ref ratio, ref chamberCoordinates, calculationType, surf_type);
		}
		//overload
		public SurfaceModel(int imageWidth, int imageHeight, ref double[,] ratio, ref double[,,] chamberCoordinates, SurfaceType surf_type = SurfaceType.Poly2D)
		{
			Init(imageWidth, imageHeight, ref ratio, ref chamberCoordinates, CalculationType.Normalization, surf_type);
		}
		//overload
		public SurfaceModel(int imageWidth, int imageHeight, ref double[,] ratio, ref double[,,] chamberCoordinates, CalculationType calculationType, SurfaceType surf_type = SurfaceType.Poly2D)
		{
			Init(imageWidth, imageHeight, ref ratio, ref chamberCoordinates, calculationType, surf_type);
		}
		/// <summary>
		/// Copies integer chamber coordinates into a double array of the same shape, then continues
		/// with the double overload, so both input types go through one fitting path.
		/// </summary>
		private void Init(int imageWidth, int imageHeight, ref double[,] ratio, ref int[,,] chamberCoordinates, CalculationType calculationType, SurfaceType surf_type = SurfaceType.Poly2D)
		{
			// convert from int to double
			int dX = chamberCoordinates.GetLength(0);
			int dY = chamberCoordinates.GetLength(1);
			int dUnit = chamberCoordinates.GetLength(2);

			double[,,] chamberCoordinatesDouble = new double[dX, dY, dUnit];
			for (int x = 0; x < dX; x++)
			{
				for (int y = 0; y < dY; y++)
				{
					for (int u = 0; u < dUnit; u++)
					{
						chamberCoordinatesDouble[x, y, u] = chamberCoordinates[x, y, u];
					}
				}
			}
			Init(imageWidth, imageHeight, ref ratio, ref chamberCoordinatesDouble, calculationType, surf_type);
		}
		/// <summary>
		/// References to the caller's arrays are stored, not copies, and Run reads them at once;
		/// changing them later does not affect Params.
		/// </summary>
		private void Init(int imageWidth, int imageHeight, ref double[,] ratio, ref double[,,] chamberCoordinates, CalculationType calculationType, SurfaceType surf_type = SurfaceType.Poly2D)
		{
			this.SurfType = surf_type;
			this.imageWidth = imageWidth;
            this.imageHeight = imageHeight;
            this.ratio = ratio;
            this.chamberCoordinates = chamberCoordinates;
			Run(calculationType);
		}

		/// <summary>
		/// Evaluates the fitted surface at a pixel position, passing the stored image size so the
		/// point is scaled the same way as during fitting. Throws for an undefined SurfType, and
		/// needs Params from Run.
		/// </summary>
		public double Calc(double x, double y)
		{
			if (SurfType == SurfaceType.Poly2D)
			{
				BiquadraticSurface surface = new BiquadraticSurface(Params);
				return surface.CalculateValueFromImagePixelCoordinates(x, y, imageWidth, imageHeight);
			}
			else if (SurfType == SurfaceType.Poly2D_3)
			{
				BicubicSurface surface = new BicubicSurface(Params);
				return surface.CalculateValueFromImagePixelCoordinates(x, y, imageWidth, imageHeight);
			}
			else
				throw new Exception("Surface Type is undefined");

		}

        private void Run(CalculationType calculationType)
        {
			try
			{
				// b is an N×1 vector of the non-NaN ratios and A is an N×shapeN matrix of
				// shape-function values; A.Solve(b) returns the shapeN×1 coefficients. For a
				// non-square A, DotNetMatrix solves by least squares, which needs at least shapeN
				// valid chambers (for example, 96 chambers give a 96×16 system for Poly2D_3).
				GeneralMatrix matrix_shapes_each_chamber = FormDataVector();
				GeneralMatrix U_a = FormShapeMatrix().Solve(matrix_shapes_each_chamber);

				// Any other CalculationType leaves Params unset after the fit.
				if (calculationType == CalculationType.SpecifyNodalValue)
					SetNodalValues(U_a);
				else if (calculationType == CalculationType.Normalization)
					NormalizeNodalValues(U_a);
			}
			catch (Exception ex) { throw ex; }
		}

		// Form matrix[DataNumber, 1], which contains the valid ratio values
		private GeneralMatrix FormDataVector()
        {
            // Row order here must match FormShapeMatrix: both walk x outer, y inner and skip the
            // same NaN cells, so row i of the vector and row i of the matrix describe the same
            // chamber.
            GeneralMatrix matrix_shapes_each_chamber = new GeneralMatrix(GetNumberOfValidData(), 1);
            int i_data = 0;
			for (int x = 0; x < ratio.GetLength(0); x++)
            {
				for (int y = 0; y < ratio.GetLength(1); y++)
                {
					if (!double.IsNaN(ratio[x, y]))
					{
						matrix_shapes_each_chamber.Array[i_data][0] = ratio[x, y];
						i_data++;
					}
                }
            }
            return matrix_shapes_each_chamber;
        }

        // Get the number of valid (non-NaN) ratio values
        private int GetNumberOfValidData()
        {
            int count = 0;
			for (int x = 0; x < ratio.GetLength(0); x++)
            {
				for (int y = 0; y < ratio.GetLength(1); y++)
                {
					if (!double.IsNaN(ratio[x, y]))
						count++;
                }
            }
            return count;
        }

		//get all poly shape functions
        private GeneralMatrix FormShapeMatrix()
        {
            // Loop bounds come from ratio, so chamberCoordinates must be at least as large in its
            // first two dimensions and have two entries in its third.
            int xN = ratio.GetLength(0);
			int yN = ratio.GetLength(1);

            // Actual valid data number
            int dataN = GetNumberOfValidData();
            int shapeN = 0;
			if (SurfType == SurfaceType.Poly2D)
            {
                shapeN = 9;
            }
			else if (SurfType == SurfaceType.Poly2D_3)
			{
				shapeN = 16;
			}
			else
				throw new Exception("Surface Type is undefined");

            GeneralMatrix matrix_shapes_each_chamber = new GeneralMatrix(dataN, shapeN);

            int i_data = 0;
			for (int x = 0; x < xN; x++)
            {
				for (int y = 0; y < yN; y++)
                {
					if (!double.IsNaN(ratio[x, y]))
					{
						//Transfer Pixel coordinates x, y to the quadrilateral shape (function f) coordinates
						//This index of chambercoordinate is 0 for x and 1 for the y
						double dXpixcoord = (float)chamberCoordinates[x, y, 0];
						double dYpixcoord = (float)chamberCoordinates[x, y, 1];

						// Maps pixel range [0, imageWidth] onto [-1, 1], the domain of the shape
						// functions; for example, width 1000 and x = 250 gives 250/1000*2-1 =
						// -0.5.
						float xIV = (float)(dXpixcoord / imageWidth * 2.0 - 1.0);
						float yIV = (float)(dYpixcoord / imageHeight * 2.0 - 1.0);

						PointF p = new PointF(xIV, yIV);

						if (SurfType == SurfaceType.Poly2D)
						{
							Q9Shapes q = new Q9Shapes(p);
							// Post-increment fills the current row and then moves to the next
							// valid chamber.
							q.SetShapeMatrix(matrix_shapes_each_chamber, i_data++);
						}
						else if (SurfType == SurfaceType.Poly2D_3)
						{
							Q16Shapes q = new Q16Shapes(p);
							q.SetShapeMatrix(matrix_shapes_each_chamber, i_data++);
						}
					}
                }
            }

            return matrix_shapes_each_chamber;
        }

        /// <summary>
        /// Takes the first 9 or 16 solved coefficients, lets the surface class normalize them, and
        /// keeps that surface's coefficient array as Params.
        /// </summary>
        private void NormalizeNodalValues(GeneralMatrix U_a)
        {
            int num_of_values = 0;
			if (SurfType == SurfaceType.Poly2D)
			{
				num_of_values = 9;
			}
			else if (SurfType == SurfaceType.Poly2D_3)
			{
				num_of_values = 16;
			}
			else
				throw new Exception("Surface Type is undefined");

			double[] n_a = new double[num_of_values];
            for (int n = 0; n < num_of_values; n++)
            {
                n_a[n] = U_a.Array[n][0];
            }
			if (SurfType == SurfaceType.Poly2D)
			{
				BiquadraticSurface surface = new BiquadraticSurface(n_a);
				surface.Normalize();
				Params = surface.u;
			}
			else if (SurfType == SurfaceType.Poly2D_3)
			{
				BicubicSurface surface = new BicubicSurface(n_a);
				surface.Normalize();
				Params = surface.u;
			}
	   }

        /// <summary>
        /// Stores the solved coefficients unchanged, so Calc reproduces the fitted ratios directly
        /// instead of a normalized version.
        /// </summary>
        private void SetNodalValues(GeneralMatrix U_a)
        {
            int num_of_values = 0;
			if (SurfType == SurfaceType.Poly2D)
			{
				num_of_values = 9;
			}
			else if (SurfType == SurfaceType.Poly2D_3)
			{
				num_of_values = 16;
			}
			else
				throw new Exception("Surface Type is undefined");

			Params = new double[num_of_values];
            for (int n = 0; n < num_of_values; n++)
            {
                Params[n] = U_a.Array[n][0];
            }
        }
    }
	#endregion

    #region *** DataModel: Normalization ***
    [ Serializable ]
	public class Normalization
	{
		/// <summary>
		/// The dye pair a stored SurfaceModel belongs to; UniformityNormalization.GetSurfModel
		/// matches on both.
		/// </summary>
		public Dye Dye1, Dye2;			// The dyes apply to the SurfaceModel
		public SurfaceModel SurfaceModel;

		public void SetFilterWaveLengths(double dExcitationFilterWaveLength1, double dEmissionFilterWaveLength1, double dExcitationFilterWaveLength2, double dEmissionFilterWaveLength2)
		{
			Dye1 = new Dye();
			Dye1.dExcitationFilterWaveLength = dExcitationFilterWaveLength1;
			Dye1.dEmissionFilterWaveLength = dEmissionFilterWaveLength1;

			Dye2 = new Dye();
			Dye2.dExcitationFilterWaveLength = dExcitationFilterWaveLength2;
			Dye2.dEmissionFilterWaveLength = dEmissionFilterWaveLength2;
		}
	}
    #endregion

    #region *** UniformityNormalization: DataModel ***
    [ Serializable ]
    public class UniformityNormalization
    {
        public string SystemID;
        public DateTime SetupTime;
        /// <summary>
        /// Expected to hold Normalization objects; the foreach in GetSurfModel casts each element
        /// and throws on any other type.
        /// </summary>
        public ArrayList Normalizations;

		/// <summary>
		/// Returns the model of the first Normalization, in list order, whose Dye1 and Dye2 match
		/// the requested dyes, or null when none match.
		/// </summary>
		public SurfaceModel GetSurfModel(Dye dye1, Dye dye2)
		{
			SurfaceModel sm = null;
			foreach (Normalization norm in Normalizations)
			{
				if (IsSameDye(norm.Dye1, dye1) && IsSameDye(norm.Dye2, dye2))
				{
					sm = norm.SurfaceModel;
					return sm;
				}
			}
			return sm;
		}

		/// <summary>
		/// Two dyes match when both the excitation and the emission wavelengths differ by strictly
		/// less than 1.0; 520.4 against 521.2 matches (0.8), but 520 against 521 does not (1.0).
		/// </summary>
		private bool IsSameDye(Dye dye1, Dye dye2)
		{
			double diff_ex_wl = Math.Abs(dye1.dExcitationFilterWaveLength - dye2.dExcitationFilterWaveLength);
			double diff_em_wl = Math.Abs(dye1.dEmissionFilterWaveLength - dye2.dEmissionFilterWaveLength);
			return (diff_ex_wl < 1.0 && diff_em_wl < 1.0);
		}
	}
	#endregion
}

namespace Pelmemex.VelnoRia.DataModel.SystemCalibrations
{
	#region *** DataModel: ChipCalibrationDB ***
	[ Serializable ]
	public class ChipCalibrationDB
	{
		public List<GainAtColor> lCals = new List<GainAtColor>();

		public int Count
		{
			get { return lCals.Count; }
		}

		/// <summary>
		/// A record's identity is its AcqTime plus Barcode; a null argument returns true.
		/// </summary>
		public bool Exists(GainAtColor gac)
		{
			if (gac == null)
				return true;

			foreach (GainAtColor inRecord in lCals)
			{
				if (inRecord.AcqTime == gac.AcqTime && inRecord.Barcode == gac.Barcode)
					return true;
			}
			return false;
		}

		public void Add(GainAtColor gac)
		{
			lCals.Add(gac);
		}

		/// <summary>
		/// Removing inside a foreach would invalidate the enumerator, so each pass finds the last
		/// match, removes it after the loop, and repeats until a pass finds none.
		/// </summary>
		public void Delete(string barcode, string gac_name)
		{
			while (true)
			{
				GainAtColor gac = null;
				foreach (GainAtColor inRecord in lCals)
				{
					if (inRecord.Barcode == barcode && inRecord.Name == gac_name)
						gac = inRecord;
				}
				if (gac == null)
					break;
				lCals.Remove(gac);
				gac = null;
			}
		}

		/// <summary>
		/// Writes a header row from GetDataTitles, then one row per record from GetDataStrings, in
		/// the same column order. Each field is followed by the delimiter, so every row ends with a
		/// trailing delimiter.
		/// </summary>
		public void Export(string FileName)
		{
			FileStream stream = new FileStream(FileName, FileMode.Create);
			StreamWriter writer = new StreamWriter(stream);
			string[] titles;
			titles = GainAtColor.GetDataTitles();
			string data = "";
			foreach (string title in titles)
			{
				data = data + title + Utilities.CSVDelimitor();
			}
			writer.WriteLine(data);
			foreach (GainAtColor gac in lCals)
			{
				string[] gacdata;
				gacdata = gac.GetDataStrings();
				data = "";
				foreach (string d in gacdata)
				{
					data = data + d + Utilities.CSVDelimitor();
				}
				writer.WriteLine(data);
			}

			writer.Close();
			stream.Close();
		}
	}
	#endregion

    #region *** DataModel: SystemCalibrationDB ***
	[ Serializable ]
	public class SystemCalibrationDB
	{
		public string SystemID;
		/// <summary>
		/// Its width and height are passed to SurfaceModel as the image size that maps chamber
		/// locations onto [-1, 1].
		/// </summary>
		private Rectangle ActiveArea;
		public List<GainAtColor> lCals;

		public SystemCalibrationDB(string sysID, Rectangle aa)
		{
			SystemID = sysID;
			ActiveArea = aa;
			lCals = new List<GainAtColor>();
		}

		public int Count
		{
			get { return lCals.Count; }
		}

		/// <summary>
		/// Returns distinct barcodes in first-seen order, or null (not an empty list) when there
		/// are no records.
		/// </summary>
		public List<string> GetChipBarcodes()
		{
			if ((lCals == null) || (lCals.Count < 1))
				return null;
			List<string> l_barcodes = new List<string>();
			foreach (GainAtColor gac in lCals)
			{
				bool found = false;
				foreach (string barcode in l_barcodes)
				{
					if (barcode == gac.Barcode)
						found = true;
				}
				if (!found)
					l_barcodes.Add(gac.Barcode);
			}
			return l_barcodes;
		}

		/// <summary>
		/// A null or empty barcode, or "ALL" in any case, selects every record; the names returned
		/// are distinct.
		/// </summary>
		public List<string> GetGACNames(string chipbarcode)
		{
			if ((lCals == null) || (lCals.Count < 1))
				return null;
			List<string> gac_names = new List<string>();
			foreach (GainAtColor gac in lCals)
			{
				if (string.IsNullOrEmpty(chipbarcode) || (chipbarcode == gac.Barcode) || (chipbarcode.ToUpper() == "ALL"))
				{
					if (!gac_names.Contains(gac.Name))
						gac_names.Add(gac.Name);
				}
			}
			return gac_names;
		}

		/// <summary>
		/// Checks only the first incoming record whose SystemID equals this database's SystemID.
		/// The result is true when no stored record shares that record's AcqTime and Barcode, and
		/// false for null or empty input or when no record matches the system.
		/// </summary>
		public bool IsMyCalAndNotExisted(List<GainAtColor> l_gac)
		{
			if ((l_gac == null) || (l_gac.Count < 1))
				return false;
			foreach (GainAtColor in_gac in l_gac)
			{
				if (in_gac.SystemID == SystemID)
				{
					foreach (GainAtColor c_gac in lCals)
					{
						if (in_gac.AcqTime == c_gac.AcqTime && in_gac.Barcode == c_gac.Barcode)
							return false;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True if any incoming record shares AcqTime and Barcode with any stored record; a null
		/// list returns true.
		/// </summary>
		public bool Exists(List<GainAtColor> l_gac)
		{
			if (l_gac == null)
				return true;

			foreach (GainAtColor inRecord in lCals)
			{
				foreach (GainAtColor gac in l_gac)
				{
					if (inRecord.AcqTime == gac.AcqTime && inRecord.Barcode == gac.Barcode)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Appends without any duplicate check; a null list is ignored.
		/// </summary>
		public void Add(List <GainAtColor> lgac)
		{
			if (lgac != null)
			{
				foreach (GainAtColor gac in lgac)
				{
					lCals.Add(gac);
				}
			}
		}

		/// <summary>
		/// Same repeat-until-none removal as ChipCalibrationDB.Delete, here removing every record
		/// of the given chip.
		/// </summary>
		public void Delete(string chipBarcode)
		{
			while (true)
			{
				GainAtColor gac = null;
				foreach (GainAtColor inRecord in lCals)
				{
					if (inRecord.Barcode == chipBarcode)
						gac = inRecord;
				}

				if (gac == null)
					break;
				lCals.Remove(gac);
				gac = null;
			}
		}

		/// <summary>
		/// Returns null when no reporter and passive-reference pair exists for the chip. Otherwise
		/// it fits a bicubic (Poly2D_3) normalization surface to the mean-1 ratio grid at the
		/// averaged chamber locations.
		/// </summary>
		public SurfaceModel GetSurfModel(string chipBarcode, Dye reporter_dye, Dye passiveref_dye)
		{
			double[,] ratios = null;
			double[,,] locs = null;

			if (!GetRatioAndLocs(chipBarcode, reporter_dye, passiveref_dye, out ratios, out locs))
				return null;
			return new SurfaceModel(ActiveArea.Width, ActiveArea.Height, ref ratios, ref locs, CalculationType.Normalization, SurfaceType.Poly2D_3);
		}

		public bool ExportRatios(string chipBarcode, string PassiveRef, string Reporter, string FileName)
		{
			bool b_exist = false;
			List<GainAtColor> l_gacs = null;
			GainAtColor p_gac = null;
			List<string> l_csv_lines = new List<string>();
			// In "ALL" mode, each chip contributes one fitted grid for every record named exactly
			// Reporter, and raw ratios are not exported.
			if (chipBarcode.ToUpper() == "ALL")
			{
				List<string> l_barcodes = GetChipBarcodes() ?? new List<string>();
				double[,,] locs = null;
				ArrayList l_ratios = new ArrayList();
				List<string> l_barcodes_added = new List<string>();

				for(int i=0; i < l_barcodes.Count; i++)
				{
					string curBarcode = l_barcodes[i];
					if (GetGacForRatios(curBarcode, PassiveRef, out p_gac, out l_gacs))
					{
						foreach (GainAtColor gac in l_gacs)
						{
							if (Reporter == gac.Name)
							{
								SurfaceModel sm = GetSurfModel(curBarcode, gac.DyeUsed, p_gac.DyeUsed);
								if (locs == null)
									locs = GetLocs(gac, p_gac);
								double[,] fitted_ratio = GetFittedRatio(sm, locs);
								l_ratios.Add(fitted_ratio);
								l_barcodes_added.Add(curBarcode);
								csvRatio(curBarcode, "Fitted Ratios", gac, p_gac, fitted_ratio, l_csv_lines);
							}
						}
					}
				}
				
				// Cross-chip statistics need at least two grids; with one grid, only its fitted
				// block is written.
				if (l_ratios.Count > 1)
				{
					int cnt = l_ratios.Count;
					double[] error_max = new double[cnt];
					double[] error_std = new double[cnt];

					double[,] ave = GetRatioStatistics(l_ratios, error_max, error_std);
					string str = "";

					// Each Insert goes to index 0, so these rows end up in reverse order of
					// writing: Chip Barcode, Max Error, Std Error, a blank line, then the per-chip
					// blocks, with the average block appended last.
					l_csv_lines.Insert(0, string.Copy(str));
					str = "Std Error";
					for (int i = 0; i < cnt; i++)
					{
						str = str + Utilities.CSVDelimitor() + error_std[i].ToString("0.000");
					}
					l_csv_lines.Insert(0, string.Copy(str));

					str = "Max Error";
					for (int i = 0; i < cnt; i++)
					{
						str = str + Utilities.CSVDelimitor() + error_max[i].ToString("0.000");
					}
					l_csv_lines.Insert(0, string.Copy(str));

					str = "Chip Barcode";
					for (int i = 0; i < cnt; i++)
					{
						str = str + Utilities.CSVDelimitor() + l_barcodes_added[i];
					}
					l_csv_lines.Insert(0, string.Copy(str));

					csvRatio("All Chips", "Average Fitted Ratios", null, null, ave, l_csv_lines);
				}
			}
			else if (GetGacForRatios(chipBarcode, PassiveRef, out p_gac, out l_gacs))
			{
				foreach (GainAtColor gac in l_gacs)
				{
					// For a single chip, Reporter "ALL" exports every non-reference record; each
					// one gets its raw ratio block followed by its fitted block.
					if (Reporter.ToUpper() == "ALL" || Reporter == gac.Name)
					{
						SurfaceModel sm = GetSurfModel(chipBarcode, gac.DyeUsed, p_gac.DyeUsed);
						double[,] ratio = GetRatios(gac, p_gac);
						double[,] fitted_ratio = GetFittedRatio(sm, GetLocs(gac, p_gac));
						csvRatio(chipBarcode, "Ratios", gac, p_gac, ratio, l_csv_lines);
						csvRatio(chipBarcode, "Fitted Ratios", gac, p_gac, fitted_ratio, l_csv_lines);
					}
				}
			}
			
			// Every csvRatio block adds at least a title and a blank line, so the file is created
			// only when some block was produced.
			if (l_csv_lines.Count > 1)
			{
				FileStream stream = new FileStream(FileName, FileMode.Create);
				StreamWriter writer = new StreamWriter(stream);
				foreach (string line in l_csv_lines)
				{
					writer.WriteLine(line);
				}
				writer.Close();
				stream.Close();
			}
			return b_exist;
		}

		/// <summary>
		/// Averages the grids cell by cell, using the first grid's size. For each grid it fills
		/// error_max with the largest absolute deviation from the average and error_std with the
		/// root-mean-square deviation over all cells. For example, cells 1.02 and 0.98 average
		/// 1.00, and each deviates by 0.02. Both arrays must be sized to l_ratios.Count.
		/// </summary>
		private double[,] GetRatioStatistics(ArrayList l_ratios, double[] error_max, double[] error_std)
		{
			double[,] ave = null;
			int xn = 0;
			int yn = 0;

			// get average
			for (int i=0; i < l_ratios.Count; i++)
			{
				double[,] ratio = (double[,])l_ratios[i];
				if (ave == null)
				{
					xn = ratio.GetLength(0);
					yn = ratio.GetLength(1);
					ave = new double[xn, yn];
					for (int x = 0; x < xn; x++)
					{
						for (int y=0; y < yn; y++)
						{
							ave[x, y] = 0.0;
						 }
					}
				}
				for (int x = 0; x < xn; x++)
				{
					for (int y = 0; y < yn; y++)
					{
						ave[x, y] += ratio[x, y];
					}
				 }
			}
			// divide
			for (int x = 0; x < xn; x++)
			{
				for (int y = 0; y < yn; y++)
				{
					ave[x, y] /= l_ratios.Count;
				}
			}

			// calc error
			for (int i = 0; i < l_ratios.Count; i++)
			{
				double[,] ratio = (double[,])l_ratios[i];
				error_max[i] = 0.0;
				error_std[i] = 0.0;
				for (int x = 0; x < xn; x++)
				{
					for (int y = 0; y < yn; y++)
					{
						error_max[i] = Math.Max(error_max[i], Math.Abs(ratio[x, y] - ave[x, y]));
						error_std[i] += (ratio[x, y] - ave[x, y]) * (ratio[x, y] - ave[x, y]);
					}
				}
				error_std[i] = Math.Sqrt(error_std[i] / (xn * yn));
			}
			return ave;
		}

		/// <summary>
		/// Writes a title line (with the reporter and reference names when both are given), then
		/// one line per y index with x across the columns, three decimals each, and a trailing
		/// blank separator.
		/// </summary>
		private void csvRatio(string bc, string ratio_name, GainAtColor r_gac, GainAtColor p_gac, double[,] ratios, List<string> l_csv)
		{
			string line = "";
			if (p_gac != null && r_gac != null)
			{
				line = bc + Utilities.CSVDelimitor() + ratio_name + Utilities.CSVDelimitor() + r_gac.Name + Utilities.CSVDelimitor() + p_gac.Name;
			}
			else
			{
				line = bc + Utilities.CSVDelimitor() + ratio_name;
			}
			l_csv.Add(string.Copy(line));
			for (int y = 0; y < ratios.GetLength(1); y++)
			{
				line = "";
				for (int x = 0; x < ratios.GetLength(0); x++)
				{
					line = line + ratios[x, y].ToString("0.000") + Utilities.CSVDelimitor();
				}
				l_csv.Add(string.Copy(line));
			}
			line = "";
			l_csv.Add(string.Copy(line));
		}

		private bool GetRatioAndLocs(string chipbarcode, Dye reporter_dye, Dye passiveref_dye, out double[,] ratios, out double[,,] locs)
		{
			GainAtColor reporter;
			GainAtColor passiveref;
			ratios = null;
			locs = null;
			if (!GetMatchGAC(chipbarcode, reporter_dye, passiveref_dye, out reporter, out passiveref))
				return false;
			// The ratio grid and the location grid are both built from the same matched pair, so
			// their cells line up for SurfaceModel.
			ratios = GetRatios(reporter, passiveref);
			locs = GetLocs(reporter, passiveref);
			return true;
		}

		/// <summary>
		/// Each cell is reporter gain divided by reference gain, then divided by the grid mean so
		/// the result averages 1. For example, reporter gains [2,4] over reference [1,1] give
		/// [2,4], mean 3, so [0.667,1.333]. Sized by the reporter record.
		/// </summary>
		private double[,] GetRatios(GainAtColor r_gac, GainAtColor p_gac)
		{
			double[,] ratios = new double[r_gac.xn, r_gac.yn];
			double ave = 0.0;
			for (int x = 0; x < r_gac.xn; x++)
			{
				for (int y = 0; y < r_gac.yn; y++)
				{
					ratios[x, y] = r_gac.gains[x, y] / p_gac.gains[x, y];
					ave += ratios[x, y];
				}
			}
			ave /= (r_gac.xn * r_gac.yn);
			for (int x = 0; x < r_gac.xn; x++)
			{
				for (int y = 0; y < r_gac.yn; y++)
				{
					ratios[x, y] /= ave;
				}
			}
			return ratios;
		}

		/// <summary>
		/// Each chamber location is the midpoint of the two records' positions. x_loc and y_loc are
		/// not allocated by the GainAtColor constructor, so they must be set before this runs.
		/// </summary>
		private double[,,] GetLocs(GainAtColor r_gac, GainAtColor p_gac)
		{
			double[,,] locs = new double[r_gac.xn, r_gac.yn, 2];
			for (int x = 0; x < r_gac.xn; x++)
			{
				for (int y = 0; y < r_gac.yn; y++)
				{
					locs[x, y, 0] = (p_gac.x_loc[x, y] + r_gac.x_loc[x, y]) / 2.0;
					locs[x, y, 1] = (p_gac.y_loc[x, y] + r_gac.y_loc[x, y]) / 2.0;
				}
			}
			return locs;
		}

		/// <summary>
		/// Evaluates the surface at each location and rescales to mean 1, so the fitted grid is on
		/// the same scale as GetRatios and the two can be compared cell by cell.
		/// </summary>
		private double[,] GetFittedRatio(SurfaceModel sm, double[,,] locs)
		{
			int xn = locs.GetLength(0);
			int yn = locs.GetLength(1);
			double[,] ratio = new double[xn, yn];
			double ave = 0;
			for (int x = 0; x < xn; x++)
			{
				for (int y = 0; y < yn; y++)
				{
					ratio[x, y] = sm.Calc(locs[x, y, 0], locs[x, y, 1]);
					ave += ratio[x, y];
				}
			}
			ave /= (xn * yn);
			for (int x = 0; x < xn; x++)
			{
				for (int y = 0; y < yn; y++)
				{
					ratio[x, y] /= ave;
				}
			}
			return ratio;
		}

		/// <summary>
		/// The reference is the first record of the chip whose Name equals PassiveRef; every other
		/// record of that chip is a candidate reporter. Returns false when either the reference or
		/// all candidates are missing.
		/// </summary>
		private bool GetGacForRatios(string chipBarcode, string PassiveRef, out GainAtColor p_gac, out List<GainAtColor> l_gacs)
		{
			l_gacs = null;
			p_gac = null;
			foreach (GainAtColor gac in lCals)
			{
				if (gac.Barcode == chipBarcode && gac.Name == PassiveRef)
				{
					p_gac = gac;
					break;
				}
			}
			if (p_gac == null)
				return false;
			l_gacs = new List<GainAtColor>();
			foreach (GainAtColor gac in lCals)
			{
				if (gac.Barcode == chipBarcode && gac.Name != PassiveRef)
				{
					l_gacs.Add(gac);
				}
			}
			if (l_gacs.Count < 1)
				return false;
			return true;
		}

		/// <summary>
		/// Wavelengths are compared as rounded integers. The first record (for the chip, or any
		/// chip when the barcode is empty) matching dye1 is paired with the first record anywhere
		/// in the list that matches dye2 and has the same SystemID and Barcode.
		/// </summary>
		private bool GetMatchGAC(string chipbarcode, Dye dye1, Dye dye2, out GainAtColor gac1, out GainAtColor gac2)
		{
			gac1 = gac2 = null;
			foreach (GainAtColor gacnew in lCals)
			{
				if (string.IsNullOrEmpty(chipbarcode) || gacnew.Barcode == chipbarcode)
				{
					if (gacnew.EmWaveLength == gacnew.GetDyeEmWaveLength(dye1) && 
						gacnew.ExWaveLength == gacnew.GetDyeExWaveLength(dye1))
					{
						for (int i = 0; i < lCals.Count; i++)
						{
							GainAtColor gacold = lCals[i];
							if (gacold.EmWaveLength == gacold.GetDyeEmWaveLength(dye2) &&
								gacold.ExWaveLength == gacold.GetDyeExWaveLength(dye2) &&
								gacnew.SystemID == gacold.SystemID &&
								gacnew.Barcode == gacold.Barcode)
							{
								gac1 = gacnew;
								gac2 = gacold;
								return true;
							}
						}
					}
				}
			}
			return false;
		}
	}
	#endregion

	#region *** DataModel: GAC ***
	[ Serializable ]
	public class GainAtColor
	{
		/// <summary>
		/// Another record whose MaxScanShift is folded into the "Scan Shift" column by
		/// GetDataStrings when it is set.
		/// </summary>
		public GainAtColor ScanSysCal;
		private Dye dye;					// This dye was used for making gainframe
		public string Barcode;				// chip bar code
		public string SystemID;				// Optical module identification
		public DateTime AcqTime;				// Create time
		public int xn, yn;					// image resolution
		public double[,] gains;			// two dimentional double
		public double[,] offsets;			// two dimentional double
		public double[,] x_loc;			// chamber location
		public double[,] y_loc;			// chamber location
		public int MaxScanShift;

		public Dye DyeUsed
		{
			get { return (dye); }
		}

		/// <summary>
		/// Names beginning with ROX, in any case, collapse to "ROX", so variants of that dye share
		/// one label; a missing dye gives an empty string.
		/// </summary>
		public string DyeName
		{
			get
			{
				if (dye == null)
					return "";
				else if (dye.Name.ToUpper().StartsWith("ROX"))
					return "ROX";
				else
					return dye.Name;
			}
		}


		public int ExWaveLength
		{
			get
			{
				return GetDyeExWaveLength(dye);
			}
		}

		public int EmWaveLength
		{
			get
			{
				// Adding 0.5 before the int cast rounds positive wavelengths to the nearest
				// integer, e.g. 519.6 becomes 520 and 519.4 becomes 519.
				if (dye != null)
					return (int)(dye.dEmissionFilterWaveLength + 0.5);
				else
					return 0;
			}
		}

		public int GetDyeEmWaveLength(Dye d)
		{
			if (dye != null)
				return (int)(d.dEmissionFilterWaveLength + 0.5);
			else
				return 0;
		}

		public int GetDyeExWaveLength(Dye d)
		{
			if (dye != null)
				return (int)(d.dExcitationFilterWaveLength + 0.5);
			else
				return 0;
		}

		/// <summary>
		/// Allocates only gains and offsets at num_x by num_y; the location grids stay null here.
		/// </summary>
		public GainAtColor(int num_x, int num_y, Dye d)
		{
			dye = d;
			xn = num_x;
			yn = num_y;
			gains = new double[num_x, num_y];
			offsets = new double[num_x, num_y];
		}

		/// <summary>
		/// Divides every gain by the grid mean so the gains average 1.
		/// </summary>
		public void NormalizeGains()
		{
			double ave = 0.0;
			for (int x = 0; x < xn; x++)
			{
				for (int y = 0; y < yn; y++)
				{
					ave += gains[x, y];
				}
			}
			ave = ave / (xn * yn);
			for (int x = 0; x < xn; x++)
			{
				for (int y = 0; y < yn; y++)
				{
					gains[x, y] = gains[x, y] / ave;
				}
			}
		}

		/// <summary>
		/// Combines the dye label with the rounded wavelengths, e.g. "X(485-520)". GetGacForRatios
		/// and ExportRatios match records by this string.
		/// </summary>
		public string Name
		{
			get
			{
				return DyeName + "(" + ExWaveLength.ToString() + "-" + EmWaveLength.ToString() + ")";
			}
		}

		public static string[] GetDataTitles()
		{
			return new string[] { "Barcode", "Color", "Gain Mean", "Gain STD", "Offset Mean", "Offset STD", "Scan Shift", "Acq Time" };
		} 

		/// <summary>
		/// Slots follow the GetDataTitles order. The ".000" and ".0" formats drop the leading zero,
		/// so 0.5 is written as ".500".
		/// </summary>
		public string[] GetDataStrings()
		{
			string[] s = { Barcode, Name, null, null, null, null, null, null };
			double ave=0.0;
			double std=0.0;

			GetGainMeanAndSTD(ref ave, ref std);
			s[2] = ave.ToString(".000");
			s[3] = std.ToString(".000");
			GetOffsetMeanAndSTD(ref ave, ref std);
			s[4] = ave.ToString(".0");
			s[5] = std.ToString(".0");
			int max_scan_shift = MaxScanShift;
			if (ScanSysCal != null)
				max_scan_shift = Math.Max(max_scan_shift, ScanSysCal.MaxScanShift);
			s[6] = max_scan_shift.ToString("");
			s[7] = AcqTime.ToString();
			return s;
		}

		/// <summary>
		/// Mean and population standard deviation (dividing by the cell count) of the gain grid; an
		/// empty grid gives NaN.
		/// </summary>
		public bool GetGainMeanAndSTD(ref double ave, ref double std)
		{
			ave = 0.0;
			std = 0.0;
			for (int x = 0; x < xn; x++)
			{
				for (int y = 0; y < yn; y++)
				{
					ave = ave + gains[x, y];
				}
			}
			ave = ave / (xn * yn);
			for (int x = 0; x < xn; x++)
			{
				for (int y = 0; y < yn; y++)
				{
					std = std + (gains[x, y] - ave) * (gains[x, y] - ave);
				}
			}
			std = Math.Sqrt(std / (xn * yn));
			return true;
		}

		public bool GetOffsetMeanAndSTD(ref double ave, ref double std)
		{
			ave = 0.0;
			std = 0.0;
			for (int x = 0; x < xn; x++)
			{
				for (int y = 0; y < yn; y++)
				{
					ave = ave + offsets[x, y];
				}
			}
			ave = ave / (xn * yn);
			for (int x = 0; x < xn; x++)
			{
				for (int y = 0; y < yn; y++)
				{
					std = std + (offsets[x, y] - ave) * (offsets[x, y] - ave);
				}
			}
			std = Math.Sqrt(std / (xn * yn));
			return true;
		}



    }

	#endregion

	#region *** DataModel: CalibrationBase ***
	class CalibrationBase
	{
		/// <summary>
		/// Samples at or above this value are left out of the gain/offset fit.
		/// </summary>
		private const int IntThre = 25000;			// The fluorescence saturation limit

		/// <summary>
		/// Records the well positions of one cycle and colour as the starting point for later
		/// GetMaxScanShift calls.
		/// </summary>
		protected void InitPrevLoc(ref Point[, ] prev_loc, C2D2DBoxData cData, int color_indx, int cyc_idx, int xn, int yn)
		{
			prev_loc = new Point[xn, yn];
			for (int y = 0; y < yn; y++)
			{
				for (int x = 0; x < xn; x++)
				{
					prev_loc[x, y].X = cData.m_data[cyc_idx, color_indx].m_data[x, y].wellx;
					prev_loc[x, y].Y = cData.m_data[cyc_idx, color_indx].m_data[x, y].welly;
				}
			}
		}

		/// <summary>
		/// Shift per well is max(|dx|, |dy|) against the stored position, folded into the running
		/// maximum passed in. Moving from (10,20) to (12,19) gives 2. prev_loc is then overwritten,
		/// so successive calls compare consecutive cycles.
		/// </summary>
		protected int GetMaxScanShift(ref Point[,] prev_loc, C2D2DBoxData cData, int color_indx, int MaxScanShift, int cyc_idx, int xn, int yn)
		{
			for (int y = 0; y < yn; y++)
			{
				for (int x = 0; x < xn; x++)
				{
					int dx = Math.Abs(prev_loc[x, y].X - cData.m_data[cyc_idx, color_indx].m_data[x, y].wellx);
					int dy = Math.Abs(prev_loc[x, y].Y - cData.m_data[cyc_idx, color_indx].m_data[x, y].welly);
					MaxScanShift = Math.Max(MaxScanShift, Math.Max(dx, dy));
					prev_loc[x, y].X = cData.m_data[cyc_idx, color_indx].m_data[x, y].wellx;
					prev_loc[x, y].Y = cData.m_data[cyc_idx, color_indx].m_data[x, y].welly;
				}
			}
			return MaxScanShift;
		}

		/// <summary>
		/// GetLinearDim applies the same below-IntThre test, so the filtered arrays are filled
		/// exactly. The solver is called with order 1, and index 0 is taken as the offset and index
		/// 1 as the gain. For example, y values [100, 200, 30000] leave two points to fit.
		/// </summary>
		protected bool SolveGainAndOffset(double []x_vals, double []y_vals, ref double gain, ref double offset)
		{
			int dim = GetLinearDim(y_vals);
			double[] x_vals_linear = new double[dim];
			double[] y_vals_linear = new double[dim];
			int linear_indx=0;
			for(int i = 0; i < x_vals.GetLength(0); i++)
			{
				if (y_vals[i] < IntThre)
				{
					x_vals_linear[linear_indx] = x_vals[i];
					y_vals_linear[linear_indx] = y_vals[i];
					linear_indx++;
				}
			}
			double [] gain_offset = LeastSquareSolver.Solve(x_vals_linear, y_vals_linear, 1);
			gain = gain_offset[1];
			offset = gain_offset[0];
			return true;
		}

		private int GetLinearDim(double[] yvals)
		{
			int dim = 0;
			for (int i = 0; i < yvals.GetLength(0); i++)
			{
				if (yvals[i] < IntThre)
				{
					dim++;
				}
			}
			return dim;
		}
	}
	#endregion
}
