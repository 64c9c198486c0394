/*
 * Collects a stack of BMImage frames with a fixed size and bit depth for autofocus, growing the
 * array as needed, and holds results (Sobel score, best focus index, per-pass diagnostic arrays)
 * that getters read. The in-memory and on-disk constructors store their input and call
 * RunWithImageInMemory or RunWithImageOnDisk at once. The stack constructor only sizes the stack.
 * After it, ClearBMImageData and InsertBMImageData reset and append frames. Disposal follows the
 * standard pattern: public Dispose runs Dispose(true) and suppresses the finalizer, and the
 * finalizer runs Dispose(false); both paths null the grid finder output pointer.
 */
using static Pelmemex.VelnoRia.DataModel.ChipDefinition;
using Pelmemex.VelnoRia.DataModel.Images;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace Pelmemex.VelnoRia.Common.ImagingProcessing
{
    public partial class AutoFocuserManagedLayer:IDisposable
    {

		// Define AutoFocuser enumeration in C# here

		public enum EAlgorithmType
		{
			eTwoPassWithGridFinder = 0,
			eOnePassNoGridFinder = 1,
			// The names StateMachine.AutoFocusControl and AutoExposureControl use.
			TwoPassWithGridFinder = eTwoPassWithGridFinder,
			eET2Pass_Grid = eTwoPassWithGridFinder
		};
		public enum EAutoFocuserResults
		{
			eNoError = 0,
			eCouldNotUseGridFinder = 1,
			ePointerIsNULL = 2,
			eAlgorithmFailure = 3,
			// The names StateMachine.AutoFocusControl uses.
			FailCouldNotFindGrid = eCouldNotUseGridFinder,
			FailPointerNull = ePointerIsNULL,
			Fail = eAlgorithmFailure,
		};
        /// <summary>
        /// Set to -1.0 by the image and file constructors; the stack constructor leaves it at 0.0.
        /// </summary>
        protected double SobelScore;
        protected int BestFocusIndex;
        protected string FileName;
        protected int Width;
        protected int Height;
        protected int Depth;
        protected double MicronsPerPixelX;
        protected double MicronsPerPixelY;
        protected int StackDepth;
        protected bool UseGridFinder;
        /// <summary>
        /// Stored exactly as given; the file constructor sets it to a null pointer.
        /// </summary>
        unsafe protected byte* ImageData;
        
        protected int DynamicImageStackHeight;
        /// <summary>
        /// The current capacity of BMImageStack, kept equal to its length.
        /// </summary>
        protected int MaxDynamicImageStackHeight;
        protected BMImage[] BMImageStack;
        protected double[] FirstPassResults;
        protected double[] SecondPassResults;
        protected ChamberInfo ChamberInfo;
        unsafe protected VelnoRiaGridFinderBlockOutputs* ArrayOfGridFinderBlockOutputs;
        protected System.ValueType RoiRect;
        protected EAlgorithmType AlgoType;

		unsafe ~AutoFocuserManagedLayer()
		{
			// Takes the release path with disposing false when Dispose was never called.
			Dispose(false);
		}

        unsafe private void FinalizeGridFinderOutputs()
        {
			if (ArrayOfGridFinderBlockOutputs != null)
			{
				ArrayOfGridFinderBlockOutputs = null;
			}
		}

        unsafe public
            AutoFocuserManagedLayer(int width, int height, int depth, byte* imagedata, [MarshalAs(UnmanagedType.U1)] bool usegridfinder)
		{
			SobelScore = -1.0;
			Width = width;
			Height = height;
			Depth = depth;
			UseGridFinder = usegridfinder;
			ImageData = imagedata;
			RoiRect = null;
			RunWithImageInMemory();
		}

		unsafe public
            AutoFocuserManagedLayer(string filename, [MarshalAs(UnmanagedType.U1)] bool usegridfinder)
		{
			SobelScore = -1.0;
			FileName = filename;
			UseGridFinder = usegridfinder;
			ImageData = (byte*)0;
			RoiRect = null;
			RunWithImageOnDisk();
		}

		unsafe public
            AutoFocuserManagedLayer(int width, int height, int depth, int stackdepth)
		{
			Width = width;
			Height = height;
			Depth = depth;
			MicronsPerPixelX = 0.0;
			MicronsPerPixelY = 0.0;
			
			DynamicImageStackHeight = 0;    // Begins at zero because it's the Index of the next empty slot.
			MaxDynamicImageStackHeight = stackdepth;
            FirstPassResults = null;
            SecondPassResults = null;
            ChamberInfo = null;
            
            RoiRect = null;
            
            AlgoType = AutoFocuserManagedLayer.EAlgorithmType.eTwoPassWithGridFinder;
            ArrayOfGridFinderBlockOutputs = null;
			// The starting capacity comes from stackdepth; InsertBMImageData grows it in steps of
			// 100.
			BMImageStack = new BMImage[MaxDynamicImageStackHeight];
		}

        unsafe private void ReleaseGridFinderOutputs()
        {
			if (ArrayOfGridFinderBlockOutputs != null)
			{
				ArrayOfGridFinderBlockOutputs = null;
			}
		}

		public void SetChamberInfo(ChamberInfo chInf)
		{
			ChamberInfo = chInf;
		}   // SetChamberInfo

		public void SetRoiRect(ValueType rect)
        {
            RoiRect = rect;
        }// SetRoiRect

		public void SetAlgorithmType(AutoFocuserManagedLayer.EAlgorithmType aType)    // "One" or "Two" specify which algo is to be used
		{
			AlgoType = aType;
		}//SetAlgorithmType
		/// <summary>
		/// Only the count resets; earlier references stay in BMImageStack until later inserts
		/// overwrite them.
		/// </summary>
		public void ClearBMImageData()
        {
            DynamicImageStackHeight = 0;   // Begins at zero because it's the Index of the next empty slot.
        }  // ClearBMImageData()

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public
					bool InsertBMImageData(BMImage bmImg)
		{
			int i;
			int j;

			if (bmImg == null)
				return (false);


			// Growth happens while one free slot remains and before the image is validated, so a
			// rejected image can still grow the stack: capacity 4 holding 3 becomes 104.
			if (DynamicImageStackHeight+1 >= MaxDynamicImageStackHeight)
			{
				int newmax = MaxDynamicImageStackHeight + 100;
				MaxDynamicImageStackHeight = newmax;
				// Existing references pass through a temporary array into a fresh array of the new
				// size; the slots past the count are null.
				BMImage[] new_BMImageStack = new BMImage[newmax];
				// copy what exists into new_BMImageStack
				for (j = 0; j < DynamicImageStackHeight; j++)
				{
					new_BMImageStack[j] = BMImageStack[j];
				}
				BMImageStack = new BMImage[MaxDynamicImageStackHeight];
				for (i = 0; i < DynamicImageStackHeight; i++)
				{
					BMImageStack[i] = new_BMImageStack[i];
				}

			}

			// Size and bit depth must match the values given to the constructor. A mismatch
			// returns false and leaves the image out of the stack.
			if (bmImg.size.Width != Width ||
                 bmImg.size.Height != Height ||
                        bmImg.BitsPerColorPlane != Depth)
			{
				return (false);
			}

			// test for consistent move size
			if (MicronsPerPixelX != 0.0 && MicronsPerPixelY != 0.0)
			{
				// test for changes
				// eventually adapt zoom parameter here too
				if ((bmImg.PixelResolution.X != MicronsPerPixelX) ||
						 (bmImg.PixelResolution.Y != MicronsPerPixelY))
					return (false);
			}
			else
			{
				// The first accepted image fixes the resolution. If either stored axis is still
				// 0.0, the next image sets both axes again instead of being compared.
				MicronsPerPixelX = bmImg.PixelResolution.X;
				MicronsPerPixelY = bmImg.PixelResolution.Y;
			}
			// Only an image that passed the checks above is stored and counted.
			BMImageStack[DynamicImageStackHeight] = bmImg;
			DynamicImageStackHeight = DynamicImageStackHeight + 1;
			return (true);

		}  //InsertBMImageData()

		public
		double GetSobelScore()
        {
            return (SobelScore);
        }// GetSobelScore()

		public
		int GetBestFocusIndex()
        {
            return (BestFocusIndex);
        }// GetBestFocusIndex()

		public
		void CollectDiagnostics()
        {
			int maxcnt = MaxDynamicImageStackHeight;
			// The arrays are sized to the capacity at the time of the call, not to the image
			// count, and later growth of the stack does not resize them.
			FirstPassResults = new double[maxcnt];
			SecondPassResults = new double[maxcnt];
		}  //CollectDiagnostics

		public
		double[] GetFirstPassResults()
        {
			return (FirstPassResults);
		}   // GetFirstPassResults

		public
		double[] GetSecondPassResults()
		{
			return (SecondPassResults);
		}   // GetSecondPassResults

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches only null the grid finder pointer; nothing here frees the memory it
			// pointed to.
			if (disposing)
			{
				ReleaseGridFinderOutputs();
			}
			else
			{
				FinalizeGridFinderOutputs();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Dispose(true) has already run, so the finalizer's Dispose(false) call is not needed.
			System.GC.SuppressFinalize(this);
		}

	}
}
