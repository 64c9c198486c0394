/*
 * Builds, for every assay of a chip run, an AssayChambersIterator that lists the image positions
 * of that assay's chambers, and offers the assays in either image order or assay inlet order. The
 * constructor does all the work. It reads the camera rotation, creates an AssayLocator, takes the
 * assay and sample counts from the chip definition and sets the base class chamber dimensions. It
 * then generates each assay's chamber points and finally sorts the assay iterators by inlet index.
 * Locations depend on whether assays run along image columns or rows, and they may wrap into
 * another block when the counts exceed the chamber grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Pelmemex.VelnoRia.DataModel
{
    public class ChipAssaysIterator : ChipIteratorBase
    {
        /// <summary>
        /// Both lists hold the same AssayChambersIterator objects in different orders, so an
        /// iterator fetched through either view is the same instance.
        /// </summary>
        private List<AssayChambersIterator> assayChambersIterators;
        private List<AssayChambersIterator> assayChambersIteratorsByInletOrder;
        /// <summary>
        /// Stays null when the run or its camera is missing, because Initialize then returns before
        /// creating it.
        /// </summary>
        public AssayLocator assayLocator;

        public int NumberOfAssays { get; set; }
        public int NumberOfSamplesPerAssay { get; set; }

        /// <summary>
        /// Ordering on this object only picks the list of assays; each returned
        /// AssayChambersIterator keeps its own Ordering for its chamber points. Indices outside 0
        /// to Count - 1 throw a plain Exception.
        /// </summary>
        public AssayChambersIterator this[int i]
        {
            get
            {
                List<AssayChambersIterator> iterators = null;
                if (Ordering == ChipIteratorOrdering.ChamberOrder)
                {
                    iterators = assayChambersIterators;
                }
                else
                {
                    iterators = assayChambersIteratorsByInletOrder;
                }

                if ((i < 0) || (i > iterators.Count - 1))
                {
                    throw new System.Exception("Index out of bound in ChipAssaysIterator indexer.");
                }

                return iterators[i];
            }
        }

        public AssayLocator AssayLocator
        {
            get { return assayLocator; }
        }

        /// <summary>
        /// The lists are built here once. Setting NumberOfAssays or NumberOfSamplesPerAssay
        /// afterwards does not rebuild them.
        /// </summary>
        public ChipAssaysIterator(ChipRun chipRun)
        {
            this.chipRun = chipRun;
            Initialize();
        }

        /// <summary>
        /// This is a deferred iterator block, so Ordering is read when enumeration starts, not when
        /// GetEnumerator is called.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            List<AssayChambersIterator> iterators = GetIterators();
            foreach (AssayChambersIterator chamberIterator in iterators)
            {
                yield return chamberIterator;
            }
        }

        private List<AssayChambersIterator> GetIterators()
        {
            List<AssayChambersIterator> iterators = null;
            if (Ordering == ChipIteratorOrdering.ChamberOrder)
            {
                iterators = assayChambersIterators;
            }
            else
            {
                iterators = assayChambersIteratorsByInletOrder;
            }
            return iterators;
        }

        // This method is used to initialize all the private data members and to build
        // data sets so that by GetEnumerator() method returned enumerator can return
        // an enumerator.
        private void Initialize()
        {
            // A missing run or camera gives empty lists and zero counts instead of an error.
            if ((chipRun == null) || (chipRun.CCDCamera == null))
            {
                assayChambersIterators = new List<AssayChambersIterator>();
                assayChambersIteratorsByInletOrder = new List<AssayChambersIterator>();
                return;
            }

            int cameraRotation = GetCameraRotation();
            assayLocator = new AssayLocator(chipRun.chipDefinition, cameraRotation);
            // Counts and chamberDimensions must be set before the hierarchy is built, because
            // SetAssayInletIndex and GenerateChamberLocation compare indices against them.
            SetDimensions();
            SetupChamberLocationsHierarchy();
        }

        private void SetDimensions()
        {
            NumberOfAssays = chipRun.chipDefinition.reagentContainer.iNumberOfWells;
            NumberOfSamplesPerAssay = chipRun.chipDefinition.sampleContainer.iNumberOfWells;
            
            SetChamberDimensions();
        }

        private void SetupChamberLocationsHierarchy()
        {
            assayChambersIterators = new List<AssayChambersIterator>();

            // Assays are visited in image order, so position i in assayChambersIterators is the
            // assay at image position i.
            for (int assayImageIndex = 0; assayImageIndex < NumberOfAssays; assayImageIndex++)
            {
                AssayChambersIterator assayChambersIterator = new AssayChambersIterator();

                // -1 means no lower-block assay was found. SetAssayInletIndex overwrites it only
                // on a match.
                int lowerBlockAssayImageIndex = -1;
                SetAssayInletIndex(assayChambersIterator, assayImageIndex, ref lowerBlockAssayImageIndex);

                // Generate SamplChamberLocations
                SetSampleChamberLocationsPerAssay(assayChambersIterator, assayImageIndex, lowerBlockAssayImageIndex);
                assayChambersIterators.Add(assayChambersIterator);
            }

            // Runs last because it searches the finished image-order list.
            SetupAssayChambersIteratorByInletOrder();

        }
    
        /// <summary>
        /// Records the assay's inlet index. When assays run along image rows and there are fewer
        /// assays than chamber rows, it also searches image indices NumberOfAssays to 2 *
        /// NumberOfAssays - 1 for one with the same inlet, and returns the first match through the
        /// ref parameter.
        /// </summary>
        private void SetAssayInletIndex(AssayChambersIterator assayChambersIterator, int assayImageIndex, ref int lowerBlockAssayImageIndex)
        {
            int inletIndex = assayLocator.ImageToInlet(assayImageIndex);

            assayChambersIterator.AssayInletIndex = inletIndex;

            // For 4 x 16, if assays as image columns, then lower block won't exisit.    
            // For 4 x 16, if assays as image rows assays with index 0 and 4 should have the same Inlet assay index.
            // So that IsConvertedMoreSampleChipRun() will return false.
            // and we limit this to image rows only. It works better for 20/48 doc files. This only works for 96.24, but we don't care since we don't feed chip in this way any more.
            if (!IsAssaysAsImageColumns() && NumberOfAssays < chamberDimensions.Y)
            {
                // Find the index of the assay (by its image location) under which this current one is located.
                for (int assayIndex = NumberOfAssays; assayIndex < 2 * NumberOfAssays; assayIndex++)
                {
                    int inletIndexOfAssaysInLowerBlock = assayLocator.ImageToInlet(assayIndex);

                    if (inletIndex == inletIndexOfAssaysInLowerBlock)
                    {
                        lowerBlockAssayImageIndex = assayIndex;
                        break;
                    }
                }
            }
        }

        // Note: We need to differeniate more sample chip run with converted HDR chip run.
        //       For more sample chip run we shouldn't do modular operation on image rows 
        //       and image columns.
        //       For converted HDR chip run, when there is a assay rotation of 90 or 270 degree
        //       we need to do modular operation on image rows if number of assays exceeds
        //       the chamber dimension Y.
        private void SetSampleChamberLocationsPerAssay(AssayChambersIterator assayChambersIterator, int assayImageIndex, int lowerBlockAssayImageIndex)
        {
            // tempInletOrders[k] is the sample inlet index of the sample at image position k, so
            // it stays parallel to ChamberLocations.
            List<int> tempInletOrders = new List<int>();
            assayChambersIterator.ChamberLocations = new List<Point>();
            // Adding 0.5 before the cast rounds a non-negative rotation to the nearest degree, so
            // 89.6 becomes 90. This matches GetCameraRotation.
            int cameraRotation = (int)(chipRun.CCDCamera.ImageRotationRelatedToChipDefinition + 0.5);
            SampleLocator sampleLocator = new SampleLocator(chipRun.chipDefinition, cameraRotation);
        
            for (int sampleImageIndex = 0; sampleImageIndex < NumberOfSamplesPerAssay; sampleImageIndex++)
            {
                Point location = GenerateChamberLocation(assayImageIndex, sampleImageIndex, lowerBlockAssayImageIndex);
                assayChambersIterator.ChamberLocations.Add(location);

                int sampleInletOrder = sampleLocator.ImageToInlet(sampleImageIndex);
                tempInletOrders.Add(sampleInletOrder);
            }
            
            assayChambersIterator.ChamberLocationsByInletOrder = new List<Point>();
            // Reorders the points by inlet. With inlet orders [2, 0, 1], inlet 0 takes image
            // position 1, inlet 1 takes position 2, and inlet 2 takes position 0. Every inlet
            // index from 0 to NumberOfSamplesPerAssay - 1 has to appear in the list.
            for (int inletOrder = 0; inletOrder < NumberOfSamplesPerAssay; inletOrder++)
            {
                Point location = GetChamberLocationsBySampleInletIndex(assayChambersIterator, tempInletOrders, inletOrder);
                assayChambersIterator.ChamberLocationsByInletOrder.Add(location);
            }
        }

        /// <summary>
        /// Column mode puts the assay on x and the sample on y, and row mode swaps them. y_gap is
        /// the per-block chamber count along y, taken from the X count when the camera is rotated
        /// 90 or 270 degrees, which matches the swap in SetChamberDimensions.
        /// </summary>
        private Point GenerateChamberLocation(int assayImageIndex, int sampleImageIndex, int lowerBlockAssayImageIndex)
        {
            int x = -1, y = -1;
            ChipDefinition.ChamberInfo camberInfo = chipRun.chipDefinition.CamberInformation;
            bool isMore = chipRun.IsConvertedMoreSampleChipRun();
            int y_gap = camberInfo.NumOfChambersPerBlock.Y;
            if (IsCameraRotated90or270Degrees())
            {
                y_gap = camberInfo.NumOfChambersPerBlock.X;
            }

            if (IsAssaysAsImageColumns())
            {
                x = assayImageIndex;
                y = sampleImageIndex;

                // Sometimes assay count is larger than chamber Y .
                // For example like 4 x 4, 7 x 7 etc.
                // assay indices are larger than 3.
                // only applies to 48/24
                if (!isMore && NumberOfAssays > chamberDimensions.X && assayImageIndex > chamberDimensions.X - 1)
                {
                    // Example: with chamberDimensions.X = 4 and y_gap = 8, assay 5 and sample 2
                    // give x = 1 and y = 10, which places the assay in the next block down.
                    x = assayImageIndex % chamberDimensions.X;
                 
                    y = y + y_gap;
                }
            }
            else
            {
                x = sampleImageIndex;
                y = assayImageIndex;

                // For converted chip run that has multipe samples per assay, we need to expand the number of assays at y direction
                if (!isMore && NumberOfSamplesPerAssay > chamberDimensions.X && sampleImageIndex > chamberDimensions.X - 1)
                {
                    // Wrapped samples move to the row of the lower-block assay found by
                    // SetAssayInletIndex. When no match was found, y takes the -1 passed in.
                    x = sampleImageIndex % chamberDimensions.X;

                    y = lowerBlockAssayImageIndex;
                }
            }

            return new Point(x, y);
        }

        /// <summary>
        /// Searches linearly for the first position whose inlet order equals sampleInletIndex. With
        /// no match, index ends at the list count and the ChamberLocations lookup throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private Point GetChamberLocationsBySampleInletIndex(AssayChambersIterator assayChambersIterator, List<int> sampleInletOrders, int sampleInletIndex)
        {
            int index = 0;
            foreach (int inletOrder in sampleInletOrders)
            {
                if (sampleInletIndex == inletOrder)
                {
                    break;
                }
                index++;
            }

            return assayChambersIterator.ChamberLocations[index];
        }

        /// <summary>
        /// For each inlet index from 0 to NumberOfAssays - 1, takes the first assay iterator that
        /// carries it. A missing index throws, and a duplicated index leaves the later iterator out
        /// of the inlet-order list.
        /// </summary>
        private void SetupAssayChambersIteratorByInletOrder()
        {
            assayChambersIteratorsByInletOrder = new List<AssayChambersIterator>();
            for (int assayInletIndex = 0; assayInletIndex < NumberOfAssays; assayInletIndex++)
            {
                AssayChambersIterator assayChambersIterator = null;
                foreach (AssayChambersIterator iterator in assayChambersIterators)
                {
                    if (iterator.AssayInletIndex == assayInletIndex)
                    {
                        assayChambersIterator = iterator;
                        break;
                    }
                }
                if (assayChambersIterator == null)
                {
                    throw new System.Exception("Can't find matched assay inlet index in ChipAssaysIterator.SetupChamberLocationsHierarchy() method.");
                }

                assayChambersIteratorsByInletOrder.Add(assayChambersIterator);
            }
        }
    }
}
