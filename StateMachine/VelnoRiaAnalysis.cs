/*
 * Holds the base state for a real-time chip analysis that runs on an asynchronous command thread.
 * The chip run and shot count are set from outside. The per-shot steps are virtual no-ops here.
 * `BuildAllItems` turns the chip definition into block, sample and assay descriptors that give
 * image coordinates for each chamber. A list of pending shot indices, locked on every internal
 * access, is shared between the shot-processing code and the readers that ask `IsProcessed`.
 * Failures record `lastError` and raise events through the inherited event queue.
 */
using System;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using Logger;

namespace StateMachine
{

    public class VelnoRiaAnalysis : AsynchronousEnvironment
    {
        /// <summary>
        /// These three lists stay null until `BuildAllItems` runs. The public getters hand out
        /// these same list instances.
        /// </summary>
        protected List<BlockItem> blocks;
        protected List<SampleItem> samples;
        protected List<AssayItem> assays;
        /// <summary>
        /// The real-time environment's `CreateAnalyzer` refuses to start while this is true.
        /// </summary>
        private bool isResuming = false;
        protected bool isAnalysisCompleted = false;
        protected bool analysisHadErrors = false;
        /// <summary>
        /// Set just before each logged failure, so a listener can read the reason after an error
        /// event.
        /// </summary>
        protected string lastError;
        protected ChipRun chipRun;
        protected int numberOfShots;
        /// <summary>
        /// A second run that starts with an empty image list and receives whole shots as they
        /// complete. `GetBlockItems` reads its probe types, so it must be assigned before
        /// `BuildAllItems` runs.
        /// </summary>
        protected ChipRun chipRunInternal;
        protected string chipRunPath;

        public List<BlockItem> Blocks
        {
            get { return blocks; }
        }

        public List<SampleItem> Samples
        {
            get { return samples; }
        }

        public List<AssayItem> Assays
        {
            get { return assays; }
        }

        public event EventHandler ProcessListChanged;

        #region Constructors

        public VelnoRiaAnalysis()
            : base()
        {
        }

        #endregion

        #region public and protected fields
        /// <summary>
        /// Holds shot indices not yet processed. The list is also the lock object for every
        /// internal read and write of itself.
        /// </summary>
        protected List<int> toProcess = new List<int>();
        #endregion

        #region public members

        public bool IsResuming
        {
            get { return this.isResuming; }
            set { this.isResuming = value; }
        }

        public List<int> ProcessList
        {
            // Returns the live list, not a copy, so its contents change as shots are processed.
            get { return this.toProcess; }
        }

        public bool IsAnalysisCompleted
        {
            get { return this.isAnalysisCompleted; }
            set { this.isAnalysisCompleted = value; }
        }

        public bool IsProcessed(int shotIndex)
        {
            bool result;
            // A shot counts as processed when its index is absent. Any index never added reads as
            // processed, and so does every index once the list has been cleared.
            lock (toProcess)
                result = !toProcess.Contains(shotIndex);
            return result;
        }

        public bool AnalysisHadErrors
        {
            get { return analysisHadErrors; }
            set { analysisHadErrors = value; }
        }

        public string LastError
        {
            get { return lastError; }
        }

        public ChipRun ChipRun
        {
            get { return this.chipRun; }
            set { this.chipRun = value; }
        }

        public int NumberOfShots
        {
            get { return this.numberOfShots; }
            set { this.numberOfShots = value; }
        }

        public string ChipRunPath
        {
            get { return this.chipRunPath; }
            set { this.chipRunPath = value; }
        }

        #endregion

        #region protected members

        public virtual void DestroyAnalyzer()
        {
            // The internal run is dropped and the pending list emptied before the `Stopped` event
            // is queued, so listeners see the cleared state.
            chipRunInternal = null;
            lock (toProcess)
                toProcess.Clear();
            GC.Collect();
            AppendEvent(Events[VelnoRiaAnalysisEventNames.Stopped]);
        }

        public virtual void CreateAnalyzer()
        {
            
        }

        /// <summary>
        /// The fields are assigned one at a time. If a later builder throws, the earlier lists
        /// already hold their new values and the exception reaches the caller.
        /// </summary>
        protected void BuildAllItems()
        {
            this.blocks = GetBlockItems();
            this.samples = GetSampleItems();
            this.assays = GetAssayItems();
        }

        /// <summary>
        /// The shot-loading, processing and saving steps do nothing here. A derived analyzer
        /// supplies them and raises the matching events.
        /// </summary>
        public virtual void LoadNextShot()
        {
        }

        public virtual void ProcessShots()
        {
            
        }

        public virtual void Save()
        {
            
        }

        #endregion

        #region Priority
        
        public virtual void SetNormalPriority()
        {
            // Changes the priority of the command thread inherited from the base environment,
            // which is the thread that runs the queued analysis steps.
            this.commandThread.Priority = ThreadPriority.Normal;
        }

        public virtual void SetLowPriority()
        {
            this.commandThread.Priority = ThreadPriority.BelowNormal;
        }

        #endregion

        #region Events

        public override void OnUnhandledException(Exception ex)
        {
            // Logs the message and stack trace, queues the `Error` event, and only then passes the
            // exception on to the base handler.
            lastError = "Unhandled exception in analysis environment";
            Log.AppendError(lastError, 
                Log.FormatContent("Exception", ex.Message),
                Log.FormatContent("StackTrace", ex.StackTrace));
            this.AppendEvent(VelnoRiaAnalysisEventNames.Error);
            base.OnUnhandledException(ex);
        }

        public void OnProcessListChanged()
        {
            // The null check skips raising when no handler is subscribed. `ProcessShots` calls
            // this after pending shots are removed.
            if (this.ProcessListChanged != null)
            {
                this.ProcessListChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Item builders

        // Helpers
        public List<BlockItem> GetBlockItems()
        {
            // Builds one item per block of the chip definition, in block order, so each item's
            // `Index` equals its position in the list.
            int blockCount = chipRun.chipDefinition.CamberInformation.BlockInfoArray.Length;
            List<BlockItem> items = new List<BlockItem>();
            for (int bi = 0; bi < blockCount; ++bi)
            {
                BlockItem item = new BlockItem();
                item.Index = bi;

                // Assign sample and reagent indices
                try
                {
                    // Only the first entry of each mapping is used. An empty or missing mapping is
                    // logged and rethrown, which stops the whole build.
                    item.SampleIndex =
                        chipRun.chipDefinition.CamberInformation.BlockInfoArray[bi].SampeToChamberMapping[0];
                    item.ReagentIndex =
                        chipRun.chipDefinition.CamberInformation.BlockInfoArray[bi].ReagentToChamberMapping[0];
                }
                catch
                {
                    lastError = "Unable to extract inlet index from block index";
                    Log.AppendError(lastError);
                    throw;
                }

                // Default name
                item.Name = item.SampleIndex.ToString();

                // Get sample name
                Sample sample = chipRun.GetSampleByInlet(item.SampleIndex);
                // A missing sample or one with a blank name leaves `SampleName` null, while `Name`
                // keeps the index text.
                if (sample == null || string.IsNullOrEmpty(sample.Name))
                {
                    item.SampleName = null;
                }
                else
                {
                    item.SampleName = sample.Name;
                }

                // Prevent collision when block sizes are less than number of samples:
                // if the number of blocks is greater than the number of samples, make unique names per block
                if ((blockCount > chipRun.chipDefinition.sampleContainer.iNumberOfWells))
                {
                    // Counts the blocks up to and including this one that share its sample index.
                    // For example, with block mappings 1,1,2,2 over 2 sample wells, block 1 sees
                    // two matches and is named "1-2".
                    int sampleIndexCount = 0;
                    for (int i = 0; i <= item.Index; i++)
                    {
                        if (item.SampleIndex == chipRun.chipDefinition.CamberInformation.BlockInfoArray[i].SampeToChamberMapping[0])
                        {
                            sampleIndexCount++;
                        }
                    }
                    item.Name = item.SampleIndex.ToString() + "-" + sampleIndexCount.ToString();
                    if (item.SampleName != null)
                        item.SampleName = item.SampleName + "-" + sampleIndexCount.ToString();
                }

                // Get assay names if one single reagent mix
                ReagentMix mix = chipRun.GetReagentMixByInlet(item.ReagentIndex);
                // With a reagent mix, `AssayNames` gets one slot per probe type of the internal
                // run, holding the mix's reagent with that probe's name, or null. Without a mix it
                // stays unset.
                if (mix != null)
                {
                    item.AssayNames = new string[chipRunInternal.probeTypeArray.Length];
                    for (int p = 0; p < item.AssayNames.Length; ++p)
                    {
                        Reagent reagent = mix.GetReagent(chipRunInternal.probeTypeArray[p].Name);
                        if (reagent != null)
                            item.AssayNames[p] = reagent.Name;
                        else
                            item.AssayNames[p] = null;
                    }
                }

                // Get chamber block bbox
                if (!chipRun.GetImageCoordinateBoundingBoxFromBlockIndex(bi, ref item.XStart, ref item.YStart, ref item.XStop, ref item.YStop))
                {
                    // The bounding box fills the item's coordinate fields through ref. If it
                    // cannot be found, the build stops with an `ArgumentException`.
                    lastError = "Unable to extract block bounding box";
                    Log.AppendError(lastError);
                    throw new System.ArgumentException(lastError);
                }

                items.Add(item);
            }
            return items;
        }

        public List<SampleItem> GetSampleItems()
        {
            // Builds one item per sample well. Each item holds an image location for every reagent
            // well, so the total equals the chamber grid of sample wells times reagent wells.
            int sampleCount = chipRun.chipDefinition.sampleContainer.iNumberOfWells;
            int reagentCount = chipRun.chipDefinition.reagentContainer.iNumberOfWells;

            List<SampleItem> items = new List<SampleItem>();
            {
                int it;
                int jt;
                for (int i = 0; i < sampleCount; ++i)
                {
                    SampleItem item = new SampleItem();
                    item.Index = i;

                    // Get sample name
                    Sample sample = chipRun.GetSampleByInlet(i + 1);
                    // Inlets are passed as index plus one. The fallback name is that same
                    // one-based number.
                    if (sample == null || string.IsNullOrEmpty(sample.Name))
                        item.Name = (i + 1).ToString();
                    else
                        item.Name = sample.Name;

                    // Get sample image locations
                    item.ImageLocations = new Point[reagentCount];
                    // Entry j is the image coordinate of the chamber where sample inlet i+1 meets
                    // reagent inlet j+1. Any unmapped pair aborts the build.
                    for (int j = 0; j < reagentCount; ++j)
                    {
                        if (!chipRun.ChamberInletIndexToImageIndex(i + 1, j + 1, out it, out jt))
                        {
                            lastError = "Unable to get chamber location from sample and reagent indexes";
                            Log.AppendError(lastError);
                            throw new System.ArgumentException(lastError);
                        }
                        item.ImageLocations[j] = new Point(it, jt);
                    }

                    items.Add(item);
                }
            }
            return items;
        }

        public List<AssayItem> GetAssayItems()
        {

            // Mirrors `GetSampleItems` with the roles swapped: one item per reagent well, with a
            // location for every sample well.
            int sampleCount = chipRun.chipDefinition.sampleContainer.iNumberOfWells;
            int reagentCount = chipRun.chipDefinition.reagentContainer.iNumberOfWells;
            List<AssayItem> items = new List<AssayItem>();
            {
                int i2;
                int j;
                for (int i = 0; i < reagentCount; ++i)
                {
                    AssayItem item = new AssayItem();
                    item.Index = i;

                    // Get assay name
                    ReagentMix reagent = chipRun.GetReagentMixByInlet(i + 1);
                    if (reagent == null || string.IsNullOrEmpty(reagent.Name))
                        item.Name = (i + 1).ToString();
                    else
                        item.Name = reagent.Name;

                    // Get assay image locations
                    item.ImageLocations = new Point[sampleCount];
                    for (int j2 = 0; j2 < sampleCount; ++j2)
                    {
                        // The sample inlet is the first argument and the reagent the second,
                        // matching the call in `GetSampleItems`, so both builders address the same
                        // chamber for a given pair.
                        if (!chipRun.ChamberInletIndexToImageIndex(j2 + 1, i + 1, out i2, out j))
                        {
                            lastError = "Unable to get chamber location from sample and reagent indexes";
                            Log.AppendError(lastError);
                            throw new System.ArgumentException(lastError);
                        }
                        item.ImageLocations[j2] = new Point(i2, j);
                    }

                    items.Add(item);
                }
            }
            return items;
        }

        #region Getters
        /// <summary>
        /// These base getters return null. The real-time environment returns one entry per
        /// processed shot.
        /// </summary>
        public virtual List<BlockData> GetBlockData(BlockItem block, int dyeIndex)
        {
            
            return null;
        }

        public virtual List<SampleData> GetSampleData(SampleItem item, int dyeIndex)
        {
            return null;
        }

        public virtual List<AssayData> GetAssayData(AssayItem item, int dyeIndex)
        {
            return null;
        }
        #endregion

        #endregion
    }
}
