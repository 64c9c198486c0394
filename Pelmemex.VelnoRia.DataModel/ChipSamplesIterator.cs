/*
 * Builds, for every sample of a chip run, a SampleChambersIterator that lists the image positions
 * of that sample's chambers across all assays, and offers the samples in image order or sample
 * inlet order. The constructor reads the counts from the chip definition and sets the base chamber
 * dimensions. It then generates each sample's points in assay image order along with their assay
 * inlet indices, and reorders those points by assay inlet. Finally it sorts the sample iterators
 * by sample inlet index. A missing run or camera leaves both lists empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Pelmemex.VelnoRia.DataModel
{
    public class ChipSamplesIterator : ChipIteratorBase
    {
        /// <summary>
        /// Both lists share the same SampleChambersIterator instances in different orders.
        /// </summary>
        private List<SampleChambersIterator> sampleChambersIterators;
        private List<SampleChambersIterator> sampleChambersIteratorsByInletOrder;
      
        public int NumberOfSamples { get; set; }
        public int NumberOfAssaysPerSample { get; set; }
        /// <summary>
        /// Read from the same sample well count as NumberOfSamples. GenerateChamberLocation uses it
        /// for the row-mode wrap test.
        /// </summary>
        public int NumberOfSamplesPerAssay { get; set; }

        /// <summary>
        /// Chooses between the two lists by Ordering. Indices outside 0 to Count - 1 throw a plain
        /// Exception, and each returned iterator keeps its own Ordering.
        /// </summary>
        public SampleChambersIterator this[int i]
        {
            get
            {
                List<SampleChambersIterator> iterators = null;
                if (Ordering == ChipIteratorOrdering.ChamberOrder)
                {
                    iterators = sampleChambersIterators;
                }
                else
                {
                    iterators = sampleChambersIteratorsByInletOrder;
                }

                if ((i < 0) || (i > iterators.Count - 1))
                {
                    throw new System.Exception("Index out of bound in ChipAssaysIterator indexer.");
                }

                return iterators[i];
            }
        }

        /// <summary>
        /// The lists are built here once; later changes to the count properties do not rebuild
        /// them.
        /// </summary>
        public ChipSamplesIterator(ChipRun chipRun)
        {
            this.chipRun = chipRun;
            Initialize();
        }

        /// <summary>
        /// This is a deferred iterator block, so Ordering is read when enumeration starts.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            List<SampleChambersIterator> iterators = GetIterators();
            foreach (SampleChambersIterator chamberIterator in iterators)
            {
                yield return chamberIterator;
            }
        }

        private List<SampleChambersIterator> GetIterators()
        {
            List<SampleChambersIterator> iterators = null;
            if (Ordering == ChipIteratorOrdering.ChamberOrder)
            {
                iterators = sampleChambersIterators;
            }
            else
            {
                iterators = sampleChambersIteratorsByInletOrder;
            }
            return iterators;
        }

        // This method is used to initialize all the private data members and to build
        // data sets so that by GetEnumerator() method returned enumerator can return
        // an enumerator.
        private void Initialize()
        {
            if ((chipRun == null) || (chipRun.CCDCamera == null))
            {
                sampleChambersIterators = new List<SampleChambersIterator>();
                sampleChambersIteratorsByInletOrder = new List<SampleChambersIterator>();
                return;
            }

            // Dimensions come first because the hierarchy build compares indices against the
            // counts and chamberDimensions.
            SetDimensions();
            SetupChamberLocationsHierarchy();
        }

        private void SetDimensions()
        {
            NumberOfSamples = chipRun.chipDefinition.sampleContainer.iNumberOfWells;
            NumberOfAssaysPerSample = chipRun.chipDefinition.reagentContainer.iNumberOfWells;
            NumberOfSamplesPerAssay = chipRun.chipDefinition.sampleContainer.iNumberOfWells;

            SetChamberDimensions();
        }

        private void SetupChamberLocationsHierarchy()
        {
            sampleChambersIterators = new List<SampleChambersIterator>();

            // Samples are visited in image order, so position i in sampleChambersIterators is the
            // sample at image position i.
            for (int sampleImageIndex = 0; sampleImageIndex < NumberOfSamples; sampleImageIndex++)
            {
                SampleChambersIterator sampleChambersIterator = new SampleChambersIterator();

                SetSampleInletIndex(sampleChambersIterator, sampleImageIndex);

                // Generate SamplChamberLocations
                SetAssayChamberLocationsPerSample(sampleChambersIterator, sampleImageIndex);
                sampleChambersIterators.Add(sampleChambersIterator);
            }

            SetupSampleChambersIteratorByInletOrder();
        }

        private void SetSampleInletIndex(SampleChambersIterator sampleChambersIterator, int sampleImageIndex)
        {
            // A new SampleLocator is created for every sample, each from the same chip definition
            // and rounded rotation.
            int cameraRotation = GetCameraRotation();
            SampleLocator sampleLocator = new SampleLocator(chipRun.chipDefinition, cameraRotation);
            
            int inletIndex = sampleLocator.ImageToInlet(sampleImageIndex);
            sampleChambersIterator.SampleInletIndex = inletIndex;
        }

        private void SetAssayChamberLocationsPerSample(SampleChambersIterator sampleChambersIterator, int sampleImageIndex)
        {
            // tempAssayInletOrders[k] is the inlet index of the assay at image position k, so it
            // stays parallel to ChamberLocations.
            List<int> tempAssayInletOrders = new List<int>();
            sampleChambersIterator.ChamberLocations = new List<Point>();
            int cameraRotation = GetCameraRotation();
            AssayLocator assayLocator = new AssayLocator(chipRun.chipDefinition, cameraRotation);

            for (int assayImageIndex = 0; assayImageIndex < NumberOfAssaysPerSample; assayImageIndex++)
            {
                Point location = GenerateChamberLocation(assayImageIndex, sampleImageIndex);
                sampleChambersIterator.ChamberLocations.Add(location);

                int assayInletOrder = assayLocator.ImageToInlet(assayImageIndex);
                tempAssayInletOrders.Add(assayInletOrder);
            }

            sampleChambersIterator.ChamberLocationsByInletOrder = new List<Point>();
            // Inlet slot k takes the point whose assay inlet index is k. For example, inlet orders
            // [1, 2, 0] put image positions 2, 0 and 1 into slots 0, 1 and 2.
            for (int inletOrder = 0; inletOrder < NumberOfAssaysPerSample; inletOrder++)
            {
                Point location = GetChamberLocationsByAssayInletIndex(sampleChambersIterator, tempAssayInletOrders, inletOrder);
                sampleChambersIterator.ChamberLocationsByInletOrder.Add(location);
            }
        }

        /// <summary>
        /// Uses the same layout as the assay iterator: assays on x in column mode and samples on x
        /// in row mode. y_gap is the per-block count along the image's y axis after rotation.
        /// </summary>
        private Point GenerateChamberLocation(int assayImageIndex, int sampleImageIndex)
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
                if (!isMore && NumberOfAssaysPerSample > chamberDimensions.X && assayImageIndex > chamberDimensions.X - 1)
                {
                    // Example: with chamberDimensions.X = 4 and y_gap = 8, assay 6 of sample 1
                    // gives x = 2 and y = 9.
                    x = assayImageIndex % chamberDimensions.X;
                    // Note in order to revert this chamber location calculation, we need to use normal remainder as 
                    // division, not modulus operation. We can just use subtraction.
                    y = y + y_gap;
                }
            }
            else
            {
                x = sampleImageIndex;
                y = assayImageIndex;

                // In row mode, samples past the grid width wrap the same way but move down by
                // y_gap. For example, sample 5 of assay 3 with width 4 and y_gap 8 gives (1, 11).
                if (!isMore && NumberOfSamplesPerAssay > chamberDimensions.X && sampleImageIndex > chamberDimensions.X - 1)
                {
                    x = sampleImageIndex % chamberDimensions.X;
                    y = y + y_gap;
                }
            }

            return new Point(x, y);
        }

        /// <summary>
        /// The first match wins. If assayInletIndex is absent, the loop ends at the list count and
        /// the lookup throws ArgumentOutOfRangeException.
        /// </summary>
        private Point GetChamberLocationsByAssayInletIndex(SampleChambersIterator sampleChambersIterator, List<int> assayInletOrders, int assayInletIndex)
        {
            int index = 0;
            foreach (int inletOrder in assayInletOrders)
            {
                if (assayInletIndex == inletOrder)
                {
                    break;
                }
                index++;
            }

            return sampleChambersIterator.ChamberLocations[index];
        }
   
        /// <summary>
        /// Every sample inlet index from 0 to NumberOfSamples - 1 must be present, or this throws.
        /// A duplicated index keeps only its first iterator.
        /// </summary>
        private void SetupSampleChambersIteratorByInletOrder()
        {
            sampleChambersIteratorsByInletOrder = new List<SampleChambersIterator>();
            for (int sampleInletIndex = 0; sampleInletIndex < NumberOfSamples; sampleInletIndex++)
            {
                SampleChambersIterator sampleChambersIterator = null;
                foreach (SampleChambersIterator iterator in sampleChambersIterators)
                {
                    if (iterator.SampleInletIndex == sampleInletIndex)
                    {
                        sampleChambersIterator = iterator;
                        break;
                    }
                }
                if (sampleChambersIterator == null)
                {
                    throw new System.Exception("Can't find matched sample inlet index in ChipAssaysIterator.SetupChamberLocationsHierarchy() method.");
                }

                sampleChambersIteratorsByInletOrder.Add(sampleChambersIterator);
            }
        }
    }
}
