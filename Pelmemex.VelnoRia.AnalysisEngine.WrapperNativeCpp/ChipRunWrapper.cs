using System;
using System.Collections;
using System.Runtime.InteropServices;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp
{
    [Serializable]
    unsafe public partial class ChipRunWrapper : IDisposable
    {
        
        //Constructor 
        public ChipRunWrapper()
        {
            // Starts with no native objects and zero counts. Every pointer is null, so
            // ICoreDispose and the null checks in SetImageDimension and InitDAPrerequisite can
            // tell that nothing has been allocated yet. m_iIntCompForWellFinding is the one field
            // that starts non-zero, at 1.
            m_bProcessedAlready = false;
            m_iNumShoots = 0;
            m_iNumColors = 0;
            m_iNumXWells = 0; 
            m_iNumYWells = 0;
            m_iNumXBlocks = 0; 
            m_iNumYBlocks = 0; 
            m_iShape = 0;
            m_iIntCompForWellFinding = 1;
            m_iIntCalc = 0;
            m_iNumXDetectableWells = 0; 
            m_pXWellPositions = null; 
            m_iNumYDetectableWells = 0; 
            m_pYWellPositions = null; 
            m_pPre = null;
            m_pImage = null;
            m_bAllProcessed = false;
            m_bHasChipConrners = false; 
            m_bCornersWereManuallyFound = false;
            m_isVelnoriaX = false;
        }

        //Destructor 
        ~ChipRunWrapper()
        {
            // Runs only when Dispose was not called, because Dispose suppresses finalization. It
            // frees the same native objects, because Dispose(bool) does not branch on its flag.
            Dispose(false);
        }

        //Dispose All objects.
        void ICoreDispose()
        {
            // Each pointer is released through its native release call and then set to null, so a
            // second call finds null and does nothing. The image is released before the
            // prerequisite.
            if (m_pImage != null) { ReleaseCBasicImage(m_pImage); m_pImage = null; }
            if (m_pPre != null) { ReleaseCDAPrerequisite(m_pPre); m_pPre = null; }
        }
        /// <summary>
        /// Both Dispose() and the finalizer end up here. The flag is ignored, so both paths perform
        /// the same native release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ICoreDispose();
        }

        public void Dispose()
        {
            Dispose(true);
            // Once the native objects are released, the finalizer is no longer needed, so it is
            // suppressed and will not run the release again on the finalizer thread.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads a log file through a native reader and copies its names into managed lists. The
        /// file name goes into a 1024-byte unmanaged buffer, and the reader is constructed in
        /// unmanaged memory. On success, the reader's counts and its fixed 255-byte string slots
        /// are read directly from its memory by byte offset. Returns false when the native load
        /// returns 0 or the counts fall outside the accepted range; in both cases the stored counts
        /// and lists keep their previous values, because they are only assigned after the checks
        /// pass.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool LoadFileNamesFromLogFile(string pFileName)
        {
            sbyte* sFileName = (sbyte*)Marshal.AllocHGlobal(1024);
            // The path is written into the 1024-byte unmanaged buffer, which is freed on each of
            // the three return paths below.
            StrToLPSTR(pFileName, sFileName, 1024);
            CTextLogFileReader* pTextLogFileReader = (CTextLogFileReader*)Marshal.AllocHGlobal(sizeof(CTextLogFileReader));
            // The constructor's return value replaces the pointer, and all later reads go through
            // that returned pointer.
            pTextLogFileReader = CTextLogFileReader_Construct(pTextLogFileReader);
            if (CTextLogFileReader_LoadFileNameFromLogFile(pTextLogFileReader, sFileName) == 0)
            {
                Marshal.FreeHGlobal((IntPtr)sFileName);
                return false;
            }
            // The counts are read from the reader's fields first, because every slot offset used
            // below is scaled by them.
            int iNumShoots = pTextLogFileReader->m_iNumShoots;
            int iNumColors = pTextLogFileReader->m_iNumColors;
            // 25500 / 255 is 100, so at most 100 shoots are accepted. The same 25500-byte span
            // also separates the reference slots from the first target slots, and the first target
            // slots from the second, further down.
            int iMaxShoots = 25500 / 255;
            // iMaxColors is the number of 255-byte slots that fit between byte 76520 and the end
            // of the reader structure, where the dye names are read from. Bounding iNumColors by
            // it keeps the dye-name loop inside the reader's allocation.
            int iMaxColors = (sizeof(CTextLogFileReader) - 76520) / 255;
            // A shoot count of 0 is accepted and leaves the reference and target lists empty. The
            // colour count must be at least 1, because one fewer target list than colours is
            // created below.
            if (iNumShoots < 0 || iNumShoots > iMaxShoots || iNumColors < 1 || iNumColors > iMaxColors)
            {
                Marshal.FreeHGlobal((IntPtr)sFileName);
                return false;
            }
            m_iNumShoots = iNumShoots;
            m_iNumColors = iNumColors;

            int i, j;
            // Colour 0 has no target list. With 3 colours m_strTargets holds two lists, indices 0
            // and 1; with 1 colour it is an empty array.
            m_strTargets = new ArrayList[m_iNumColors - 1];
            for (i = 0; i < m_iNumColors - 1; i++)
                m_strTargets[i] = new ArrayList();
            m_strReferences = new ArrayList();
            m_strDyeNames = new ArrayList();
            // From here the reader is treated as raw bytes, with every slot advancing 255 bytes
            // per shoot. Dye names start at byte 76520 and references at byte 20. First targets
            // start at byte 25520 and second targets at byte 51020. For shoot 2, the reference is
            // read at 20 + 2*255 = 530 and the first target at 25520 + 510 = 26030.
            sbyte* s = (sbyte*)pTextLogFileReader;
            sbyte* szBuff = s + 76520;
            for (i = 0; i < m_iNumColors; i++)
            {
                m_strDyeNames.Add(ReadFixedString(szBuff, 255));
                szBuff = szBuff + 255;
            }
            szBuff = s + 25520;
            for (j = 0; j < m_iNumShoots; j++)
            {
                m_strReferences.Add(ReadFixedString(szBuff - 25500, 255));
                // Only colour counts 2 and 3 fill target lists; any other count leaves them empty
                // while references are still collected.
                switch(m_iNumColors)
                {
                    case 2:
                        // With two colours, both target slots go into the single list. Each is
                        // added only when a 4-byte integer is not -1: the one at the start of the
                        // reader for the first slot, and the one at byte 8 for the second. These
                        // tests read the same bytes for every shoot, so each slot is either kept
                        // for all shoots or skipped for all.
                        if(*(int*)s != -1)
                            m_strTargets[0].Add(ReadFixedString(szBuff, 255));
                        if(*(int*)(s + 8) != -1)
                            m_strTargets[0].Add(ReadFixedString(szBuff + 25500, 255));
                        break;
                    case 3:
                        // With three colours, the first slot feeds list 0 and the second slot
                        // feeds list 1, with no -1 test.
                        m_strTargets[0].Add(ReadFixedString(szBuff, 255));
                        m_strTargets[1].Add(ReadFixedString(szBuff + 25500, 255));
                        break;
                }
                szBuff = szBuff + 255;
            }
            Marshal.FreeHGlobal((IntPtr)sFileName);
            return true;
        }

        /// <summary>
        /// Reads a C string that may fill its slot without a terminator. Scanning stops at the
        /// first zero byte or after size bytes, whichever comes first. A fully used 255-byte slot
        /// therefore yields 255 characters and never reads into the next slot.
        /// </summary>
        private static string ReadFixedString(sbyte* p, int size)
        {
            int len = 0;
            while (len < size && p[len] != 0)
                len++;
            return new string(p, 0, len);
        }

        /// <summary>
        /// Turns a boxed parameter list into a native well-finding parameter block, then copies
        /// selected values into the shared native prerequisite, creating it if needed. Entries 0 to
        /// 3 are flags, where any non-zero value becomes 1; entries 4 to 10 and 13 to 16 are
        /// integers; entries 11 and 12 are not read. The last three entries are read as the column,
        /// row and subarray increments whatever the list's length, and the list must reach at least
        /// index 16. Each integer entry must be a boxed int, since unboxing to int fails on any
        /// other boxed type. Returns true whenever it completes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool InitDAPrerequisite(System.Collections.ArrayList pars)
        {
            // The parameter block lives in unmanaged memory and is filled field by field; only
            // some of its fields are copied on to the prerequisite.
            CFindWellPars* pInitialWell = (CFindWellPars*)Marshal.AllocHGlobal(sizeof(CFindWellPars));
            *pInitialWell = new CFindWellPars(); 

            int bWithReference = (int)pars[0] == 0?0:1;
            int bWellWithZeroDigitalValueFiltered = (int)pars[1] == 0?0:1;
            int bWellWithBlankDigitalValueFiltered = (int)pars[2] == 0?0:1;
            int bSearchWholeChip = (int)pars[3] == 0?0:1; 
            int iNHor = (int)pars[4];
            int iNVer = (int)pars[5];
            int iRowStart = (int)pars[6];
            int iColStart = (int)pars[7];
            int iWellArea = (int)pars[8];
            int iHorWellGap = (int)pars[9];
            int iVerWellGap = (int)pars[10];
            int iChipWidth = (int)pars[13];
            int iChipHeight = (int)pars[14];
            int iUsedNx = (int)pars[15];
            int iUsedNy = (int)pars[16];
            // These three come from the end of the list rather than from fixed indices, so they
            // stay in place whatever marker lists come before them.
            int iColumnIncrement = (int)pars[pars.Count - 3];
            int iRowIncrement = (int)pars[pars.Count - 2];
            int iSubarrayIncrement = (int)pars[pars.Count - 1];

            pInitialWell->m_bWithReference = bWithReference;
            pInitialWell->m_bWellWithZeroDigitalValueFiltered = bWellWithZeroDigitalValueFiltered;
            pInitialWell->m_bWellWithBlankDigitalValueFiltered = bWellWithBlankDigitalValueFiltered;
            pInitialWell->m_bSearchWholeChip = bSearchWholeChip;
            pInitialWell->m_iNHor = iNHor;
            pInitialWell->m_iNVer = iNVer;
            pInitialWell->m_iRowStart = iRowStart;
            pInitialWell->m_iColStart = iColStart;
            pInitialWell->m_iWellArea = iWellArea;
            pInitialWell->m_iHorWellGap = iHorWellGap;
            pInitialWell->m_iVerWellGap = iVerWellGap;
            pInitialWell->m_iActualColStart = 0;
            pInitialWell->m_iActualRowStart = 0;
            // The two actual-value fields are loaded from the column-start and well-area entries
            // rather than from entries of their own. They are then copied into the prerequisite's
            // table-finding parameters below.
            pInitialWell->m_iActualWellArea = iColStart;
            pInitialWell->m_iActualHorWellGap = iWellArea;
            pInitialWell->m_iChipWidth = iChipWidth;
            pInitialWell->m_iChipHeight = iChipHeight;
            pInitialWell->m_iChipY0 = 0;
            pInitialWell->m_iChipX0 = 0;
            pInitialWell->m_iUsedNx = iUsedNx;
            pInitialWell->m_iUsedNy = iUsedNy;
            pInitialWell->m_iColumnIncrement = iColumnIncrement;
            pInitialWell->m_iRowIncrement = iRowIncrement;
            pInitialWell->m_iSubarrayIncrement = iSubarrayIncrement;
            // These well counts become the X and Y loop bounds for the curve-processing methods of
            // this class.
            m_iNumXWells = pInitialWell->m_iNHor;
            m_iNumYWells= pInitialWell->m_iNVer; 
            
            // Optional trailing data holds well-position lists, each introduced by a marker value
            // (0xFFFFFFFD for x, 0xFFFFFFFE for y) followed by a count and then numLength
            // positions, numLength being that list's count.
            if (pars.Count > 18)
            {
                // The scan runs only when the list has more than 18 entries, and covers indices 17
                // through Count-2. A marker must be a boxed uint: a boxed int fails the uint
                // unbox, the catch turns it into 0, and it is treated as an ordinary value. For
                // example, a boxed 0xFFFFFFFDu at index 17, a boxed 3 at 18 and positions at 19,
                // 20 and 21 give three X positions. The loop does not skip past a list it has
                // read, so that list's count and positions are scanned for markers too.
                int numLength;
                uint xID = 0xFFFFFFFDu;
                uint yID = 0xFFFFFFFEu;
                for (int i = 17; i < pars.Count - 1; i++)
                {
                    uint pIndicator;
                    try
                    {
                       pIndicator = (uint)pars[i];
                    }
                    catch (Exception)
                    {
                        pIndicator = 0;
                    }

                    if (pIndicator == xID)
                    {
                        m_iNumXDetectableWells = (int)pars[i + 1];
                        numLength = m_iNumXDetectableWells;
                        // The buffer is sized from the count entry, and the positions are unboxed
                        // as int from the entries directly after it. A count of 0 gives a
                        // zero-byte allocation and no copies, and the prerequisite then falls back
                        // to the nominal well count.
                        m_pXWellPositions = (int*)Marshal.AllocHGlobal(numLength * sizeof(int));
                        for (int j = 0; j < numLength; j++)
                        {
                            int iParam = (int)pars[i + 2 + j];
                            m_pXWellPositions[j] = iParam;
                        }
                    }
                    else if (pIndicator == yID)
                    {
                        m_iNumYDetectableWells = (int)pars[i + 1];
                        numLength = m_iNumYDetectableWells;
                        m_pYWellPositions = (int*)Marshal.AllocHGlobal(numLength * sizeof(int));
                        for (int j = 0; j < numLength; j++)
                        {
                            int iParam = (int)pars[i + 2 + j];
                            m_pYWellPositions[j] = iParam;
                        }
                    }
                }
            }

            // The prerequisite is shared with SetImageDimension: whichever runs first constructs
            // it and the other reuses it. Calling this method again updates the same native object
            // rather than creating a new one.
            if (m_pPre == null)
            {
                CDAPrerequisite* pPre = (CDAPrerequisite*)Marshal.AllocHGlobal(sizeof(CDAPrerequisite));
                pPre = CDAPrerequisite_Construct(pPre);
                m_pPre = pPre;
            }
            // A positive detectable-well count from the marker lists takes precedence; otherwise
            // the nominal count is used, so with no markers and iNHor of 24 the X count is 24. The
            // detectable counts are not reset at the start of this method, so counts read by an
            // earlier call still apply when a later call has no markers.
            m_pPre->m_iNumOfDetectableWellsX = m_iNumXDetectableWells > 0 ? m_iNumXDetectableWells : pInitialWell->m_iNHor;
            m_pPre->m_iNumOfDetectableWellsY = m_iNumYDetectableWells > 0 ? m_iNumYDetectableWells : pInitialWell->m_iNVer;

            m_pPre->m_TableFindingPars.m_iActualWellArea = pInitialWell->m_iActualWellArea;
            m_pPre->m_TableFindingPars.m_iActualHorWellGap = pInitialWell->m_iActualHorWellGap;
            m_pPre->m_TableFindingPars.m_iHorWellGap =  pInitialWell->m_iHorWellGap;
            m_pPre->m_TableFindingPars.m_iVerWellGap =  pInitialWell->m_iVerWellGap;
            // Column start and well area are passed to the native reset routine together with two
            // zeros. The search origin is then taken from entries 15 and 16.
            ResetWellDimensionParameters(m_pPre, pInitialWell->m_iColStart, 0, pInitialWell->m_iWellArea, 0);
            m_pPre->m_TableFindingPars.m_iSearchX0 = pInitialWell->m_iUsedNx;
            m_pPre->m_TableFindingPars.m_iSearchY0 = pInitialWell->m_iUsedNy;
            // The value written to m_iShootNum comes from entry 13 and is clamped to at least 1,
            // so 0 or a negative value becomes 1.
            int iTemp = pInitialWell->m_iChipWidth>1?pInitialWell->m_iChipWidth:1;       
            m_pPre->m_iShootNum = iTemp;
            m_pPre->m_iColumnIncrement = pInitialWell->m_iColumnIncrement; 
            m_pPre->m_iRowIncrement = pInitialWell->m_iRowIncrement; 
            m_pPre->m_iSubarrayIncrement = pInitialWell->m_iSubarrayIncrement;
            return true;
        }

        /// <summary>
        /// Takes eight integers as four corner points, X then Y for each. It adds them as a box to
        /// the prerequisite and then generates points from it. It works on the prerequisite created
        /// by InitDAPrerequisite or SetImageDimension, so one of those must run first. pCorners
        /// must hold at least eight values, or the array access throws before any native call.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool InputChipCorners(int[] pCorners)
        {
            // The 32-byte unmanaged buffer holds the four points and is freed right after the two
            // native calls.
            CPoint* pCornerPoint = (CPoint*)Marshal.AllocHGlobal(32);
            int i;
            for (i = 0; i < 4; i++)
                pCornerPoint[i] = new CPoint();
            for ( i = 0; i < 8; i++)
            {
                // Even indices are X and odd indices are Y, and i>>1 picks the point. For example,
                // {10,20,30,40,50,60,70,80} gives (10,20), (30,40), (50,60) and (70,80).
                if((i&1) ==0)
                    pCornerPoint[i>>1].m_iX = pCorners[i];
                else
                    pCornerPoint[i>>1].m_iY = pCorners[i];
            }
            AddBoxToPre2(m_pPre,pCornerPoint);
            GeneratePts(m_pPre,0);
            Marshal.FreeHGlobal((IntPtr)pCornerPoint);
            return true;
        }

        /// <summary>
        /// Same packing as InputChipCorners, but with one four-point box per block. pCorners needs
        /// 8 integers per block, for m_iNumXBlocks times m_iNumYBlocks blocks, laid out block after
        /// block. The block counts are public fields that start at 0, so they must be assigned
        /// before this call; with either at 0, no corners are read. With 2 by 3 blocks, the loop
        /// reads 48 integers into 24 points.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool InputChipCornersBlockBased(int[] pCorners)
        {
            int i;
            CPoint* pCornerPoint;
            pCornerPoint = (CPoint*)Marshal.AllocHGlobal(sizeof(CPoint) * m_iNumYBlocks * m_iNumXBlocks*4);
            for (i = 0; i < m_iNumYBlocks * m_iNumXBlocks * 4; i++)
                pCornerPoint[i] = new CPoint();
            for (i = 0; i < m_iNumYBlocks * m_iNumXBlocks * 8; i++)
            {
               if ((i & 1) == 0)
                    pCornerPoint[i>>1].m_iX = pCorners[i];
                else
                    pCornerPoint[i>>1].m_iY = pCorners[i];
            }
            AddBlockBoxesToPre(m_pPre,pCornerPoint);
            GenerateBlockPts(m_pPre);
            Marshal.FreeHGlobal((IntPtr)pCornerPoint);
            return true;
        }

        /// <summary>
        /// Reads from the native image held in m_pImage, which starts null, so an image must be in
        /// place before this is called.
        /// </summary>
        public ushort GetWellAverage(ushort x, ushort y)
        {
            return GetWellAvg(m_pImage, x, y);
        }

        /// <summary>
        /// Stores the image size in the shared prerequisite, constructing it first if
        /// InitDAPrerequisite has not already done so.
        /// </summary>
        public void SetImageDimension(int iX, int iY)
        {
            if(m_pPre ==null)
            {
                CDAPrerequisite* pPre = (CDAPrerequisite*)Marshal.AllocHGlobal(sizeof(CDAPrerequisite));
                pPre = CDAPrerequisite_Construct(pPre);
                m_pPre = pPre;
            }
            m_pPre->m_iImageWidth = iX;
            m_pPre->m_iImageHeight = iY; 
        }

        /// <summary>
        /// Replaces each well's value in pCt with the result of the native threshold routine, for
        /// every colour except colour 0. For each well, that colour's value at each shoot is
        /// gathered from pCurve into pF. The incoming pCt value is passed as the routine's first
        /// argument, so pCt is both input and output. pR is scratch space for the routine. For
        /// example, with 3 colours, 2 by 2 wells and 40 shoots, colours 1 and 2 are processed, four
        /// wells each, and each call sees a 40-value curve.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Ct(C2D2DDouble pCurve, C1D2DDouble pCt)
        {
            
            int m_i, m_j, m_k, i;
            int iX= m_iNumXWells;
            int iY= m_iNumYWells;
            int iM= m_iNumShoots;
            // Both buffers are sized for one curve and reused for every well, so memory use does
            // not grow with the well count.
            double* pF = (double*) Marshal.AllocHGlobal(iM * sizeof(double));
            int* pR =  (int*) Marshal.AllocHGlobal(iM * sizeof(int));
            for (i = 1; i < m_iNumColors; i++)
            {
                for ( m_i = 0; m_i < iX; m_i++)
                {
                    for ( m_j = 0; m_j < iY; m_j++)
                    {
                        for(m_k = 0; m_k < iM; m_k++)
                        {
                            pF[m_k] = pCurve.m_data[m_k,i].m_data[m_i,m_j];
                        }
                        double fTemp = (pCt.m_data[i].m_data[m_i,m_j]);
                        pCt.m_data[i].m_data[m_i,m_j] = CalculateThresholdCt(fTemp, iM, pF, pR);
                    }
                }
            }
            Marshal.FreeHGlobal((IntPtr)pF);
            Marshal.FreeHGlobal((IntPtr)pR);
            return true;
        }

       /// <summary>
       /// Runs the same native routine for one colour with a single supplied threshold. Here x0
       /// selects the colour slot, j runs from y0 to y1 as the first well index, and i runs from x1
       /// to iColor as the second; all bounds are inclusive. For example, x0 = 1, y0 = 0, y1 = 1,
       /// x1 = 2 and iColor = 3 process wells (0,2), (0,3), (1,2) and (1,3) of colour 1. Each
       /// well's curve across m_iNumShoots shoots is gathered into pF.
       /// </summary>
       [return: MarshalAs(UnmanagedType.U1)]
        public bool CtPanel(double dThreshold, int x0,int y0,int x1, int y1, int iColor, C2D2DDouble pCurve, C1D2DDouble pCt)
        {
            int m_i,  j; 
            int iM = m_iNumShoots;
            double* pF = (double*) Marshal.AllocHGlobal(iM * sizeof(double));
            int* pR = (int*) Marshal.AllocHGlobal(iM * sizeof(int));
            for(j=y0; j<=y1; j++)
            {
                for(int i=x1; i<=iColor; i++)
                {
                    for(m_i=0; m_i<iM; m_i++)
                        pF[m_i]=pCurve.m_data[m_i,x0].m_data[j,i];
                    pCt.m_data[x0].m_data[j,i]= CalculateThresholdCt(dThreshold,iM,pF,pR);
                }
            }
            Marshal.FreeHGlobal((IntPtr)pF);
            Marshal.FreeHGlobal((IntPtr)pR);
            return true;
        }

        /// <summary>
        /// Asks native code to release the block of the current image, if there is one. m_pImage is
        /// not cleared here, so Dispose still releases the image object afterwards.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ReleaseCppImageBlock()
        {
            CSingleImage* pImage = m_pImage;
            if (pImage != null)
                CSingleImage_ReleaseCppImageBlock(pImage);
            return true;
        }
        //BigD related functions

        [return: MarshalAs(UnmanagedType.U1)]
        public bool BaselineRemovalAndThresholds(int iB, int iE, C2D2DDouble ratio, 
            C1D2DInt CornerPt, C1D2DDouble quality,
            C2D2DDouble ctcurves, C1D2DDouble ctThreshols)
        {
            // For every colour from 1 up and every well, the first iE values of the well's curve
            // are copied from ratio. They are passed, with iB and the well's corner point and
            // quality, to the native routine. The routine's return value becomes the well's
            // threshold, and the corrected curve it writes into aCurveCorrected is copied into
            // ctcurves at the same indices. ratio and ctcurves need at least iE entries in their
            // first dimension.
            double* aCurve = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            double* aCurveCorrected = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            int m, n,  j, c, k;
            // Colour 0 is skipped, as in the other per-colour loops here.
            for (c = 1; c < m_iNumColors; c++)
            {
                for (m = 0; m < m_iNumXWells; m++)
                {
                    for (n = 0; n < m_iNumYWells; n++)
                    {
                        for (j = 0; j < iE; j++)
                        {
                            aCurve[j] = ratio.m_data[j,c].m_data[m,n];
                        }
                        ctThreshols.m_data[c].m_data[m,n] = ThresholdAfterBaselineRemoval(iB, iE, CornerPt.m_data[c].m_data[m,n], quality.m_data[c].m_data[m,n], aCurve, aCurveCorrected);
                        
                        for (k = 0; k < iE; k++)
                        {
                            ctcurves.m_data[k,c].m_data[m,n] = aCurveCorrected[k];
                        }
                    }
                }
            }
            Marshal.FreeHGlobal((IntPtr)aCurve);
            Marshal.FreeHGlobal((IntPtr)aCurveCorrected);

            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool BaselineConstantRemovalAndThresholds(int iB, int iE, C2D2DDouble ratio,
            C1D2DInt CornerPt, C1D2DDouble quality, 
            C2D2DDouble ctcurves, C1D2DDouble ctThreshols)
        {
            // Same per-colour, per-well loop as BaselineRemovalAndThresholds, calling the
            // constant-baseline routine instead. Thresholds and corrected curves land in the same
            // places.
            double* aCurve = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            double* aCurveCorrected = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            int m, n, j, c, k;
            for (c = 1; c < m_iNumColors; c++)
            {
                for (m = 0; m < m_iNumXWells; m++)
                {
                    for (n = 0; n < m_iNumYWells; n++)
                    {
                        for (j = 0; j < iE; j++)
                        {
                            aCurve[j] = ratio.m_data[j, c].m_data[m, n];
                        }
                        ctThreshols.m_data[c].m_data[m, n] = ThresholdOfRemovalConstantBaselineAndSecondThresholding(
                            iB, iE, CornerPt.m_data[c].m_data[m, n], quality.m_data[c].m_data[m, n], aCurve, aCurveCorrected);
                        for (k = 0; k < iE; k++)
                        {
                            ctcurves.m_data[k, c].m_data[m, n] = aCurveCorrected[k];
                        }
                    }
                }
            }
            Marshal.FreeHGlobal((IntPtr)aCurve);
            Marshal.FreeHGlobal((IntPtr)aCurveCorrected);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool DerivativeConstantRemovalAndThresholds(int iB, int iE, [MarshalAs(UnmanagedType.U1)] bool bClippingAtMax, C2D2DDouble ratio,
            C1D2DInt CornerPt, C1D2DDouble quality,
            C2D2DDouble ctcurves, C1D2DDouble ctThreshols)
        {
            // Same loop again with the derivative-processing routine, which also receives
            // bClippingAtMax unchanged for every well.
            double* aCurve = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            double* aCurveCorrected = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            int m, n, j, c, k;
            for (c = 1; c < m_iNumColors; c++)
            {
                for (m = 0; m < m_iNumXWells; m++)
                {
                    for (n = 0; n < m_iNumYWells; n++)
                    {
                        for (j = 0; j < iE; j++)
                        {
                            aCurve[j] = ratio.m_data[j, c].m_data[m, n];
                        }
                        ctThreshols.m_data[c].m_data[m, n] = ThresholdOfRemovalConstantBaselineForDerivativeProcessing(
                            iB, iE, bClippingAtMax, CornerPt.m_data[c].m_data[m, n], quality.m_data[c].m_data[m, n], aCurve, aCurveCorrected);
                        for (k = 0; k < iE; k++)
                        {
                            ctcurves.m_data[k, c].m_data[m, n] = aCurveCorrected[k];
                        }
                    }
                }
            }
            Marshal.FreeHGlobal((IntPtr)aCurve);
            Marshal.FreeHGlobal((IntPtr)aCurveCorrected);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool BaselineLinearRemovalAndThresholds(int iB, int iE, int iMinLength, int iMaxLength, C2D2DDouble ratio,
            C1D2DInt CornerPt, C1D2DDouble quality,
            C2D2DDouble ctcurves, C1D2DDouble ctThreshols)
        {
            // Two passes per colour. The first sums a native value computed from each well's
            // curve, with 4 as the third argument, and divides by the well count. The second
            // computes each well's threshold using that average and zeroes any threshold below
            // three times it. dFRef is reset per colour, so each colour has its own average.
            double* aCurve = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            double* aCurveCorrected = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            int m, n, j, c, k;
            double dFRef = 0, dAve = 0;
            for (c = 1; c < m_iNumColors; c++)
            {
                dFRef = 0;
                for (m = 0; m < m_iNumXWells; m++)
                {
                    for (n = 0; n < m_iNumYWells; n++)
                    {
                        for (j = 0; j < iE; j++)
                        {
                            aCurve[j] = ratio.m_data[j, c].m_data[m, n];
                        }
                        dFRef += ThresholdOfBaselineLinearRemoval(iB, iE, 4, aCurve);
                    }
                }
                // For example, 96 wells summing to 1.92 give dAve 0.02, and any threshold below
                // 0.06 is set to 0 in the second pass.
                dAve = dFRef / (m_iNumYWells * m_iNumXWells);
                for (m = 0; m < m_iNumXWells; m++)
                {
                    for (n = 0; n < m_iNumYWells; n++)
                    {
                        for (j = 0; j < iE; j++)
                        {
                            aCurve[j] = ratio.m_data[j, c].m_data[m, n];
                        }
                        ctThreshols.m_data[c].m_data[m, n] = ThresholdOfBaselineLinearRemoval(iB, iE, iMinLength, iMaxLength, dAve,
                            CornerPt.m_data[c].m_data[m, n], quality.m_data[c].m_data[m, n], aCurve, aCurveCorrected);
                        if(ctThreshols.m_data[c].m_data[m, n] < dAve * 3)
                        {
                            ctThreshols.m_data[c].m_data[m, n] = 0;
                        }
                        for (k = 0; k < iE; k++)
                        {
                            ctcurves.m_data[k,c].m_data[m,n] = aCurveCorrected[k];
                        }
                    }
                }
            }
            Marshal.FreeHGlobal((IntPtr)aCurve);
            Marshal.FreeHGlobal((IntPtr)aCurveCorrected);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool BaselineSampleBasedLinearRemovalAndThresholds(int iB, int iE, int iMinLength, int iMaxLength, C2D2DDouble ratio,
            C1D2DInt CornerPt, C1D2DDouble quality,double qualityThreshold,
            C2D2DDouble ctcurves, C1D2DDouble ctThreshols, [MarshalAs(UnmanagedType.U1)] bool bIndvCorr, int* chamberLocationsSampleBySampleArray, int d0, int d1, int d2)
        {
            // Sets per-chamber thresholds grouped by sample. chamberLocationsSampleBySampleArray
            // holds d0 samples of d1 chambers, each taking d2 integers whose first two are its
            // well indices. Sample j therefore starts j*d1*d2 integers in, and d2 must be at least
            // 2. For each colour from 1 up, the method derives a global average, then a filtered
            // mean and spread per sample, then each listed chamber's threshold and corrected
            // curve. Wells not listed in any sample are left unchanged, and with d0 at 0 nothing
            // is written.
            double* aCurve = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            double* aCurveCorrected = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            // Hold one mean and one spread per sample; the first stage fills them and the second
            // stage reads them.
            double* dAverage = (double*)Marshal.AllocHGlobal(d0 * sizeof(double));
            double* dStdDev = (double*)Marshal.AllocHGlobal(d0 * sizeof(double));
            int m, n, j, c, k, l;
            double dAveFerGlobal;
            int iNum;
            // sigma sets the band, mean plus or minus 1.5 spreads, used after the first filtering
            // pass. overriden_threshold is the 10% qualified fraction below which the fallback
            // pass ignores quality.
            const double sigma = 1.5;
            const double overriden_threshold = 0.1;
            for (c = 1; c < m_iNumColors; c++)
            {
                // The global average covers only wells whose quality exceeds qualityThreshold,
                // taken over the full well grid rather than just the listed chambers.
                dAveFerGlobal = 0;
                iNum = 0;
                for (m = 0; m < m_iNumXWells; m++)
                {
                    for (n = 0; n < m_iNumYWells; n++)
                    {
                        if (quality.m_data[c].m_data[m, n] > qualityThreshold)
                        {
                            for (j = 0; j < iE; j++)
                            {
                                aCurve[j] = ratio.m_data[j, c].m_data[m, n];
                            }
                            dAveFerGlobal += ThresholdOfBaselineLinearRemoval(iB, iE, 4, aCurve);
                            iNum++;
                        }
                    }
                }
                // If no well qualifies, avgFERGlobal stays at 0.01 instead of dividing by zero.
                double avgFERGlobal = 0.01;
                if (iNum > 0) avgFERGlobal = dAveFerGlobal / iNum;
                if (d0 > 0)
                {
                    int* chamberLocationsSampleBySample = chamberLocationsSampleBySampleArray;
                    int interval_stride = d1 * d2;
                    // Stage one: for each sample, three passes over its chambers compute a mean
                    // and a population spread of the native per-chamber value.
                    for (j = 0; j < d0; ++j, chamberLocationsSampleBySample += interval_stride)
                    {
                        double tmpStd = 0; 
                        double tmpAve = 0;
                        // Pass 0 accepts every value below 100; passes 1 and 2 accept only values
                        // within sigma spreads of the previous pass's mean. For values 0.2, 0.3
                        // and 0.4, pass 0 gives mean 0.3 and spread about 0.082. Pass 1 then keeps
                        // values from about 0.178 to 0.422, which is all three.
                        for (int w = 0; w < 3; w++)
                        {
                            double dAveDest = 0;
                            double dStdDest = 0;
                            int validPointsCounter = 0;
                            int qualifiedChambers = 0;
                            int* cls = chamberLocationsSampleBySample;
                            for (int u = 0; u < d1; u++, cls += d2)
                            {
                                n = cls[0];
                                l = cls[1];
                                for (k = 0; k < iE; k++)
                                {
                                    aCurve[k] = ratio.m_data[k,c].m_data[n,l];
                                }
                                
                                double x;
                                if(quality.m_data[c].m_data[n,l] > qualityThreshold)
                                {
                                    x = ThresholdOfBaselineLinearRemoval(iB, iE, iMinLength, iMaxLength, avgFERGlobal, aCurve, true);
                                    qualifiedChambers++;
                                }
                                else
                                {
                                    // Chambers at or below qualityThreshold get 99999, which the x
                                    // < 100 tests below reject.
                                    x = 99999;
                                }
                                
                                if (w == 0)
                                {
                                    if (x < 100)
                                    {
                                        dAveDest += x;
                                        dStdDest += x * x;
                                        validPointsCounter++;
                                    }
                                }
                                else
                                {
                                    if (x < 100)
                                    {
                                        double tmp0 = sigma*tmpStd;
                                        if (x >= (tmpAve - tmp0) && x <= (tmp0 + tmpAve))
                                        {
                                            dAveDest += x;
                                            dStdDest += x * x;
                                            validPointsCounter++;
                                        }
                                    }
                                }
                            }

                            // Fallback: if nothing was accepted and fewer than 10% of the sample's
                            // chambers qualified, every chamber is evaluated again regardless of
                            // quality, with m_iNumShoots-1 as the maximum length. The same
                            // acceptance rules apply. With 20 chambers of which one qualified,
                            // 0.05 is below 0.1 and the fallback runs; with two qualified, 0.1 is
                            // not below 0.1, so it does not. The d1 > 0 test keeps the fraction
                            // from dividing by zero.
                            if (validPointsCounter < 1 && d1 > 0 && (double)qualifiedChambers/(double)d1 < overriden_threshold)
                            {
                                cls = chamberLocationsSampleBySample;
                                for (int u = 0; u < d1; u++, cls += d2)
                                {
                                    n = cls[0];
                                    l = cls[1];
                                    for (k = 0; k < iE; k++)
                                    {
                                        aCurve[k] = ratio.m_data[k,c].m_data[n,l];
                                    }
                                    
                                    double x;
                                    x = ThresholdOfBaselineLinearRemoval(iB, iE, iMinLength, m_iNumShoots-1, avgFERGlobal, aCurve, true);
                                    if (w == 0)
                                    {
                                        if (x < 100)
                                        {
                                            dAveDest += x;
                                            dStdDest += x*x;
                                            validPointsCounter++;
                                        }
                                    }
                                    else
                                    {
                                        if (x < 100)
                                        {
                                            double tmp0 = sigma*tmpStd;
                                            if (x >= (tmpAve - tmp0) && x <= (tmp0 + tmpAve))
                                            {
                                                dAveDest += x;
                                                dStdDest += x * x; 
                                                validPointsCounter++;
                                            }
                                        }
                                    }
                                }
                            } 
                            
                            // The spread is the population standard deviation from the running
                            // sums, sqrt((sum of squares - sum*sum/count)/count). With no accepted
                            // values, mean and spread become 0, so the next pass's band accepts
                            // only values equal to 0.
                            if(validPointsCounter > 0)
                            {
                                double numValidTest = validPointsCounter;
                                tmpAve = dAveDest / numValidTest;
                                tmpStd = Math.Sqrt((dStdDest - dAveDest * dAveDest / numValidTest) / numValidTest);
                            }
                            else
                            {
                                tmpAve = 0;
                                tmpStd = 0;
                            }
                        }
                        
                        // Each sample keeps the statistics of its last pass.
                        dAverage[j] = tmpAve;
                        dStdDev[j] = tmpStd;
                    }
                    
                    // Stage two walks the samples again with the same stride and sets each listed
                    // chamber's threshold from its sample's statistics.
                    int* cCLS = chamberLocationsSampleBySampleArray;
                    for (j = 0; j < d0; ++j, cCLS += interval_stride)
                    {
                        if (d1 > 0)
                        {
                            // maxLengthUpTo30 is two thirds of iE, integer-divided, capped at 30:
                            // iE of 40 gives 26 and iE of 60 gives 30.
                            int twoThirdsOfCycles = (iE * 2 / 3);
                            // dAveDest is reused here as the cut-off: a final threshold below
                            // twice the global average is zeroed.
                            double  dAveDest = avgFERGlobal * 2; 
                            int* cls = cCLS;
                            int maxLengthUpTo30;
                            maxLengthUpTo30 = 30 > twoThirdsOfCycles ? twoThirdsOfCycles : 30;
                            for (int u = 0; u < d1; u++, cls += d2)
                            {
                                n = cls[0];
                                l = cls[1];
                                for (k = 0; k < iE; k++)
                                {
                                    aCurve[k] = ratio.m_data[k,c].m_data[n,l];
                                }
                                
                                // dAve starts as the sample mean and dStd as half the sample
                                // spread; the chamber's own value may then adjust dAve.
                                double dAve = dAverage[j]; 
                                double dStd = dStdDev[j] * 0.5; 
                                double x;
                                // The chamber value is tried up to three times: with the global
                                // average, then with three times it, then also with 7 as the
                                // minimum length. The first result below 100 is used. If all three
                                // are 100 or more, dAve stays the sample mean.
                                x = ThresholdOfBaselineLinearRemoval(iB, iE, iMinLength, maxLengthUpTo30, avgFERGlobal, aCurve, false);
                                if (x < 100) {
                                    // With bIndvCorr, the chamber's own value replaces the mean.
                                    // Otherwise dAve changes only when x is more than dStd below
                                    // it. A gap over 2*dStd sets dAve to x + dStd; a gap between
                                    // dStd and 2*dStd sets it to dStd + dAve - x + x, which is
                                    // dAve + dStd up to rounding. For example, with mean 0.5 and
                                    // dStd 0.1, x of 0.35 gives 0.6 and x of 0.2 gives 0.3.
                                    if (bIndvCorr)
                                        dAve = x;
                                    else {
                                        double tmpDif = dAve - x;
                                        if (tmpDif > dStd) {
                                            if (tmpDif > 2 * dStd) {
                                                dAve = x + dStd;
                                            }
                                            else {
                                                dAve = dStd + dAve - x + x;
                                            }
                                        }

                                    }
                                }
                                else {
                                    double  newGlobalAverage =  avgFERGlobal * 3;
                                    // The second attempt triples the global average passed to the
                                    // native routine, and its result is handled by the same rules.
                                    x = ThresholdOfBaselineLinearRemoval(iB, iE, iMinLength, maxLengthUpTo30, newGlobalAverage, aCurve, false);
                                    if (x < 100)
                                    {
                                        if (bIndvCorr)
                                            dAve = x;
                                        else {
                                            double tmpDif = dAve - x;
                                            if (tmpDif > dStd) {
                                                if (tmpDif > 2 * dStd) {
                                                    dAve = x + dStd;
                                                }
                                                else {
                                                    dAve = dStd + dAve - x + x;
                                                }
                                            }

                                        
                                        }
                                    }
                                    else
                                    {
                                        // The last attempt keeps the tripled average and passes 7
                                        // as the minimum length.
                                        x = ThresholdOfBaselineLinearRemoval(iB, iE, 7, maxLengthUpTo30, newGlobalAverage, aCurve, false);
                                        if (x < 100){
                                            if (bIndvCorr)
                                                dAve = x;
                                            else {
                                                double tmpDif = dAve - x;
                                                if (tmpDif > dStd) {
                                                    if (tmpDif > 2 * dStd) {
                                                        dAve = x + dStd;
                                                    }
                                                    else {
                                                        dAve = dStd + dAve - x + x;
                                                    }
                                                }


                                            }
                                        }
                                        
                                    }
                                  
                                }
                                // The final threshold uses the adjusted dAve with 3 as the third
                                // argument. The corrected curve is stored for the chamber even
                                // when its threshold is zeroed.
                                ctThreshols.m_data[c].m_data[n,l] = ThresholdAfterBaselineRemoval(iB, iE, 3, dAve, CornerPt.m_data[c].m_data[n,l], aCurve, aCurveCorrected);
                                if (ctThreshols.m_data[c].m_data[n,l] < dAveDest)
                                {
                                    ctThreshols.m_data[c].m_data[n,l] = 0;
                                }
                                for (k = 0; k < iE; k++)
                                {
                                    ctcurves.m_data[k,c].m_data[n,l] = aCurveCorrected[k];
                                }
                            }
                        }
                    }
                }
            }
            Marshal.FreeHGlobal((IntPtr)dAverage);
            Marshal.FreeHGlobal((IntPtr)dStdDev);
            Marshal.FreeHGlobal((IntPtr)aCurve);
            Marshal.FreeHGlobal((IntPtr)aCurveCorrected);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool DIDBlockBaselineLinearRemovalAndThresholds(int iX0, int iY0, int iX1, int iY1, int iChipXNum, int iChipYNum, int iB, int iE, int iMinLength, int iMaxLength, C2D2DDouble ratio,
            C1D2DInt CornerPt, C1D2DDouble quality, double qualityThreshold,
            C2D2DDouble ctcurves, C1D2DDouble ctThreshols)
        {
            // Sets thresholds for the block of wells from (iX0, iY0) to (iX1, iY1), corners
            // inclusive, for each colour from 1 up. It first averages a native value, computed
            // with 12 as its third argument, over the block into dAveSub. It then averages the
            // same value over the grid from (0, 0) to (iChipXNum-1, iChipYNum-1) into dStdSub.
            // Next it filters the block's per-well values over three passes to a mean dAve.
            // Finally it sets each block well's threshold from dAve, zeroing those below three
            // times dStdSub.
            double* aCurve = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            double* aCurveCorrected = (double*)Marshal.AllocHGlobal(iE * sizeof(double));
            int m, n, j, c, k;
            double dAve, dStdError, dAveSub, dStdSub;
            int iNum;

            iNum = (iX1 - iX0 + 1) * (iY1 - iY0 + 1);
            // iNum is the block's well count; for a block from (2,3) to (5,4) it is 4*2 = 8. When
            // it is 0 or less, for example with iX1 = iX0 - 1, the method frees its buffers and
            // returns false without writing anything.
            if (iNum < 1)
            {
                Marshal.FreeHGlobal((IntPtr)aCurve);
                Marshal.FreeHGlobal((IntPtr)aCurveCorrected);
                return false;
            }
            for (c = 1; c < m_iNumColors; c++)
            {
                double dFer = 0;
                for (m = iX0; m <= iX1; m++)
                {
                    for (n = iY0; n <= iY1; n++)
                    {
                        for (j = 0; j < iE; j++)
                        {
                            aCurve[j] = ratio.m_data[j, c].m_data[m, n];
                        }
                        dFer += ThresholdOfBaselineLinearRemoval(iB, iE, 12, aCurve);
                    }
                }
                dAve = dFer / iNum;
                dAveSub = dAve;

                double dFerSub = 0;
                int iNumberOfWell = iChipXNum * iChipYNum;
                for (m = 0; m < iChipXNum; m++)
                {
                    for (n = 0; n < iChipYNum; n++)
                    {
                        for (j = 0; j < iE; j++)
                        {
                            aCurve[j] = ratio.m_data[j, c].m_data[m, n];
                        }
                        dFerSub += ThresholdOfBaselineLinearRemoval(iB, iE, 12, aCurve);
                    }
                }
                // dStdSub is the mean of the same native value over the whole chip grid, not a
                // spread; three times it is the cut-off used at the end.
                dStdSub = dFerSub / iNumberOfWell;

                dAve = 0;
                dStdError = 0;
                // Three filtering passes over the block, each using the per-well value computed
                // with three times dAveSub as the average argument and iE as the maximum length.
                // Pass 0 accepts values below 100; later passes accept values within two spreads
                // of the current mean. The mean and spread are recomputed from the running sums
                // after every row n, not once per pass. Later rows of a pass are therefore
                // compared against statistics that already include the earlier rows of that pass.
                for (k = 0; k < 3; k++)
                {
                    double x,sum = 0,sum2 = 0;
                    int cc = 0;
                    for (n = iY0; n <= iY1; n++)
                    {
                        for (m = iX0; m <= iX1; m++)
                        {
                            double thr = dAveSub * 3;
                            for (j = 0; j < iE; j++)
                            {
                                aCurve[j] = ratio.m_data[j, c].m_data[m, n];
                            }
                            x = ThresholdOfBaselineLinearRemoval(iB, iE, iMinLength, iE, thr, aCurve, true);
                            if (k == 0)
                            {
                                if (x < 100)
                                {
                                    sum += x; ;
                                    sum2 += x * x;
                                    cc++;
                                }
                            }
                            else
                            {
                                if (x < 100)
                                {
                                    double thr2 = dStdError * 2;
                                    if (x >= dAve - thr2 && x <= thr2 + dAve)
                                    {
                                        sum += x;
                                        sum2 += x * x;
                                        cc++;
                                    }
                                }
                            }
                        }
                        if (cc > 0)
                        {
                            double d1 = cc;
                            dAve = sum / d1;
                            dStdError = Math.Sqrt((sum2 - sum * sum / d1) / d1);
                        }
                        else { dAve = 0; dStdError = 0; }
                    }
                }


                for (n = iY0; n <= iY1; n++)
                {
                    for (m = iX0; m <= iX1; m++)
                    {
                        // dAveNew, three times the chip-wide mean, is the cut-off: thresholds
                        // below it are set to 0, while the corrected curve is still stored.
                        double dAveNew = dStdSub * 3;

                        for (j = 0; j < iE; j++)
                        {
                            aCurve[j] = ratio.m_data[j, c].m_data[m, n];
                        }
                        ctThreshols.m_data[c].m_data[m, n] = ThresholdAfterBaselineRemoval(iB, iE, 3, dAve, CornerPt.m_data[c].m_data[m, n], aCurve, aCurveCorrected);
                        if (ctThreshols.m_data[c].m_data[m, n] < dAveNew) {
                            ctThreshols.m_data[c].m_data[m, n] = 0;
                        }
                        for (k = 0; k < iE; k++)
                        {
                            ctcurves.m_data[k, c].m_data[m, n] = aCurveCorrected[k];
                        }
                    }
                }
            }
            Marshal.FreeHGlobal((IntPtr)aCurve);
            Marshal.FreeHGlobal((IntPtr)aCurveCorrected);
            return true;
        }

        /// <summary>
        /// Fits a second-degree polynomial to the samples against their indices 0 to nLength-1 and
        /// returns -px[1] / (2*px[2]). This is the turning point of the parabola when px[1] and
        /// px[2] are its linear and quadratic coefficients. The result is in index units; for px[1]
        /// = 6 and px[2] = -1 it is 3. When px[2] is exactly 0, the method returns -1. pPeakData
        /// must hold at least nLength values.
        /// </summary>
        public double CalculateTmUseSecondDegreePolynomialFit(System.Double[] pPeakData, int nLength)
        {
            int i;
            double* pX = (double*)Marshal.AllocHGlobal(nLength * sizeof(double));
            double* pY = (double*)Marshal.AllocHGlobal(nLength * sizeof(double));
            double* px = (double*)Marshal.AllocHGlobal(3 * sizeof(double));
            for (i = 0; i < nLength; i++)
            {
                pX[i] = i;
                pY[i] = pPeakData[i];
            }
            // px has room for three coefficients, matching the degree 2 passed as the last
            // argument.
            Fitting(nLength, pX, pY, px, 2);
            double tm = -1;
            double m =  px[2];
            if (m != 0) tm = (px[1] / (-2 * m));
            Marshal.FreeHGlobal((IntPtr)pX);
            Marshal.FreeHGlobal((IntPtr)pY);
            Marshal.FreeHGlobal((IntPtr)px);
            return tm;
        }

        /*
         * five logistic model, applied to PCR curve baseline fittting
         * 		numParameters: number of parameters, it should be 5
         * 		start        : vector of start value of estimated parameters, we feed in the model specific values here 
         * 		numDataPoints: number of data points
         * 		xdata        : data of x value
         * 		ydata        : data of y value
         */
        [return: MarshalAs(UnmanagedType.U1)]
        public bool FiveParametersRegression(int numParameters, double[] start, int numDataPoints, double[] xdata, double[] ydata)
        {
            // The start values are copied into unmanaged memory, refined in place by the native
            // fit, and copied back into start, so start is both the initial guess and the result.
            // start must hold numParameters values, and xdata and ydata numDataPoints values each.
            // This method returns true whatever the fit produced.
            int i;
            double* p = (double*)Marshal.AllocHGlobal(numParameters * sizeof(double));
            double* x = (double*)Marshal.AllocHGlobal(numDataPoints * sizeof(double));
            double* y = (double*)Marshal.AllocHGlobal(numDataPoints * sizeof(double));

            for (i = 0; i < numParameters; i++)
            {
                p[i] = start[i];
            }
            for (i = 0; i < numDataPoints; i++)
            {
                x[i] = xdata[i];
                y[i] = ydata[i];
            }
            Mrqfit(numParameters, p, numDataPoints, x, y);
            //copy back regression coefficiens after fitting
            for (i = 0; i < numParameters; i++)
            {
                start[i] = p[i];
            }
            Marshal.FreeHGlobal((IntPtr)p);
            Marshal.FreeHGlobal((IntPtr)x);
            Marshal.FreeHGlobal((IntPtr)y);
            return true;
        }
        
        /*
         * Caculate coefficents of local polynomial regression of signal/well at specific cycle(m)
         * nl, nr specifies the farest distance to both sides
         * n specifies the order of a local regression model to be fit. The default value is 1. n=2 or 3 are also used.
         * m specifies the order of the derivative estimate. The default value m=0 gives the fitted function value.
         */
        [return: MarshalAs(UnmanagedType.U1)]
        public bool LocalPolynomialRegressionCoefficients(double[] coeff, int nl, int nr, int n, int m)
        {
            // nSize is the window width nl + nr + 1, for example 5 for nl = nr = 2. The unmanaged
            // buffer is zeroed before the native call, and coeff must hold at least nSize values
            // to receive the copy.
            int nSize = nr + nl + 1;
            double* coeffTemp = (double*)Marshal.AllocHGlobal(nSize * sizeof(double));
            int i;
            for (i = 0; i < nSize; i++)
            {
                coeffTemp[i] = 0;
            }
            LocalPolyn(coeffTemp, nl, nr, n, m);
            for (i = 0; i < nSize; i++)
            {
                coeff[i] = coeffTemp[i];
            }
            Marshal.FreeHGlobal((IntPtr)coeffTemp);
            return true;
        }

       /// <summary>
       /// Passes the quality flag straight to the native threshold-finding setting; none of this
       /// object's fields change.
       /// </summary>
       public void SetThresholdFindingR([MarshalAs(UnmanagedType.U1)] bool high_quality)
       {
           CT_SetThresholdFindingR(high_quality);
       }

        /// <summary>
        /// Turns the flag on; it starts false in the constructor.
        /// </summary>
        public void SetIsVelnoriaX()
        {
            m_isVelnoriaX = true;
        }

        //DLL communication time
        
        [return: MarshalAs(UnmanagedType.U1)]
        private bool BoxDataFromImage(CSingleImage* pImage, C2DBoxData pOuput)
        {
            // Two-argument form that passes false as the third argument of the three-argument
            // overload.
            return BoxDataFromImage(pImage, pOuput, false);
        }
        
        //Set callback function from native C++ to this dll
        private GCHandle SetProgressReportCallback()
        {
            // Wraps OnReportProgress in a delegate, keeps it alive with a GCHandle, and stores its
            // native function pointer in the image's progress slot. The returned handle must be
            // kept and freed only after native code stops calling the pointer; once freed, the
            // delegate can be collected and the pointer becomes invalid. m_pImage must not be
            // null.
            System.Delegate tempDelegate = new UnmanagedReportProgressDelegate(OnReportProgress);
            GCHandle myGCHandle = GCHandle.Alloc(tempDelegate);
            //set the unmanaged c++ delegation
            IntPtr tempDelegateToUnmanaged = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(tempDelegate);
            m_pImage->m_pReportProgress = (System.Int32*)tempDelegateToUnmanaged.ToPointer();
            return myGCHandle;
        }
        
        private void FreeProgressReportCallback(GCHandle myGCHandle)
        {
            // Freeing lets the delegate be collected; the function pointer stored in the image is
            // left in place.
            myGCHandle.Free();
        }
        
        private GCHandle SetCancellationPendingCallback()
        {
            // Same pattern for the cancellation query. OnCancellationPending is exposed through
            // the image's cancellation slot, and the returned handle keeps the delegate reachable
            // until FreeCancellationPendingCallback.
            System.Delegate tempDelegate = new CancellationPendingDelegate(OnCancellationPending);
            GCHandle myGCHandle = System.Runtime.InteropServices.GCHandle.Alloc(tempDelegate);
            IntPtr tempDelegateToUnmanaged = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(tempDelegate);
            m_pImage->m_pCancellationPending = (int*)tempDelegateToUnmanaged.ToPointer();
            return myGCHandle;
        }
        
        private void FreeCancellationPendingCallback(GCHandle myGCHandle)
        {
            myGCHandle.Free();
        }


        //Unmanaged call back interface  
        //Unmanaged pf
        public delegate void UnmanagedReportProgressDelegate(int n, sbyte* s);
        /// <summary>
        /// Called from native code with a progress number and a null-terminated ANSI message, which
        /// is converted to a managed string before the event is raised. The event is copied to a
        /// local first, so an unsubscribe between the null check and the call cannot make it null.
        /// </summary>
        public unsafe void OnReportProgress(int n, sbyte* s)
        {
            string pMessage = Marshal.PtrToStringAnsi((System.IntPtr)(s));
            ReportProgressDelegate handler = this.ReportProgressEvent;
            if (handler != null) handler(n, pMessage);
        }

        //Create some events and handler
        public event ReportProgressDelegate ReportProgressEvent;
        
        //define C# delegation
        public delegate void ReportProgressDelegate(int n, string s);
        
        /// <summary>
        /// The U1 return marshalling makes the bool cross to native code as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe delegate bool CancellationPendingDelegate();
        
        public event CancellationPendingDelegate CancellationPendingEvent;

        /// <summary>
        /// Returns false, meaning no cancellation, when nobody has subscribed. With several
        /// subscribers, the multicast call returns the last subscriber's result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool OnCancellationPending()
        {
            CancellationPendingDelegate handler = this.CancellationPendingEvent;
            return handler != null ? handler() : false;
        }

        /// <summary>
        /// Filled by LoadFileNamesFromLogFile: one dye name per colour, one reference per shoot,
        /// and one target list for each colour after colour 0.
        /// </summary>
        public ArrayList m_strDyeNames;
        public ArrayList m_strReferences;
        public ArrayList[] m_strTargets;

        /// <summary>
        /// Owned by this object: created on first use by InitDAPrerequisite or SetImageDimension
        /// and released in ICoreDispose.
        /// </summary>
        unsafe private CDAPrerequisite* m_pPre;
        bool m_bProcessedAlready;
        /// <summary>
        /// Native image used by GetWellAverage, ReleaseCppImageBlock and the callback setters;
        /// released in ICoreDispose.
        /// </summary>
        unsafe private CSingleImage* m_pImage;
        public bool m_bHasChipConrners;
        public bool m_bCornersWereManuallyFound;
        public bool m_bAllProcessed;
        public int m_iNumShoots;
        public int m_iNumColors;
        public int m_iNumXWells;
        public int m_iNumYWells;
        public int m_iShape;
        public int m_iIntCompForWellFinding;
        public int m_iIntCalc;
        /// <summary>
        /// Set from the marker lists in InitDAPrerequisite; a positive count overrides the nominal
        /// well count in the prerequisite.
        /// </summary>
        public int m_iNumXDetectableWells;
        /// <summary>
        /// Unmanaged array of m_iNumXDetectableWells positions allocated with AllocHGlobal; the Y
        /// pair below works the same way.
        /// </summary>
        unsafe public int* m_pXWellPositions;
        public int m_iNumYDetectableWells;
        unsafe public int* m_pYWellPositions;
        /// <summary>
        /// Block grid size used by InputChipCornersBlockBased; both counts start at 0.
        /// </summary>
        public int m_iNumXBlocks;
        public int m_iNumYBlocks;
        //LogFileName
        public string m_strLogFileName;
        public string m_strDataFolder;
        public string m_strBMLFolder;
        private System.ValueType ImageData;
        public bool m_isVelnoriaX;
    }
}
