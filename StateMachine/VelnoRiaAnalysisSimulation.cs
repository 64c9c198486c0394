/*
 * Simulates the analysis state machine without an analysis framework. CreateAnalyzer gives an
 * internal chip run an empty image list, marks every shot pending and builds the block, sample and
 * assay items. LoadNextShot copies images from the live run and queues at most one complete shot
 * in shotToProcess, then raises MoreShots, Finish or NoMoreShots. ProcessShots drains that queue,
 * removing each shot from the pending list after a delay. The getters return synthetic readings
 * only for shots IsProcessed reports done, so the data grows as processing advances. SimulateError
 * injects one processing error, or a save error.
 */
using System.Collections.Generic;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using System.Threading;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.Images;


namespace StateMachine
{
    public class VelnoRiaAnalysisSimulation : VelnoRiaAnalysis
    {
        #region Debugging methods

        /// <summary>
        /// Read by ProcessShots, which resets it after raising one Error, and by Save, which never
        /// resets it, so every Save raises SaveError while it stays set.
        /// </summary>
        public bool SimulateError = false;

        #endregion

        #region VelnoRiaAnalysis overrides

        public override void CreateAnalyzer()
        {
            // Resume is not supported; Error is raised and nothing is built.
            if (IsResuming)
            {
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Error]);
                return;
            }

            // The internal run takes the live run's definition, containers and metadata, but gets
            // its own image list below that only LoadNextShot fills.
            chipRunInternal = new ChipRun();
            chipRunInternal.chipDefinition = chipRun.chipDefinition;
            chipRunInternal.DataPath = chipRun.DataPath;
            chipRunInternal.ModelProtocol = chipRun.ModelProtocol;
            chipRunInternal.probeTypeArray = chipRun.probeTypeArray;
            chipRunInternal.PassiveReferenceDye = chipRun.PassiveReferenceDye;
            chipRunInternal.sampleContainer = chipRun.sampleContainer;
            chipRunInternal.reagentContainer = chipRun.reagentContainer;
            chipRunInternal.ApplicationType = chipRun.ApplicationType;
            chipRunInternal.ApplicationData = chipRun.ApplicationData;
            chipRunInternal.Barcode = chipRun.Barcode;
            chipRunInternal.Filename = chipRun.Filename;
            chipRunInternal.CCDCamera = chipRun.CCDCamera;

            chipRunInternal.ImageDataArrayList = new System.Collections.ArrayList();
            // eg 36 = 4 shots * (1 passive + 8 probes)
            chipRunInternal.iNumOfImageData = numberOfShots * (1 + chipRun.probeTypeArray.Length); 

            // Every shot index starts pending, e.g. 4 shots give 0, 1, 2 and 3; getters return
            // nothing for a shot until ProcessShots removes it.
            lock (toProcess)
            {
                toProcess.Clear();
                for (int i = 0; i < numberOfShots; ++i)
                    toProcess.Add(i);
            }
            // Clearing the queue keeps shots queued before a re-create from being processed again.
            shotToProcess.Clear();

            try
            {
                BuildAllItems();
            }
            catch (System.Exception ex)
            {
                // Ready is still raised after a build failure, so item lists may be null when the
                // caller gets Ready.
                lastError += "\n(exception: " + ex.Message + ")\nStackTrace:" + ex.StackTrace;
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Error]);
            }
            AppendEvent(Events[VelnoRiaAnalysisEventNames.Ready]);
        }

        public override void LoadNextShot()
        {
            int picturesToFind = 1 + chipRunInternal.probeTypeArray.Length;
            int count = 0;
            object[] tab;
            // The scan walks a copy taken under the list's lock, while the later count and copy
            // loops read the live list, so images appended meanwhile are counted too.
            lock (chipRun.ImageDataArrayList)
                tab = chipRun.ImageDataArrayList.ToArray();

            // Take last new shots and check if we have new shot
            for (int index = 0; index < tab.Length; ++index)
            {
                BMImage img = (BMImage)tab[index];
                // Each new image is added once; a completed shot adds only those of its images
                // not already in the list.
                if (!chipRunInternal.ImageDataArrayList.Contains(img))
                {
                    chipRunInternal.ImageDataArrayList.Add(img);
                    // Images are taken as stored shot by shot, e.g. with 9 per shot index 20
                    // belongs to shot 2.
                    int shotIndex = index / picturesToFind;
                    // shotToProcess stands in for the framework's ShotIndexesToProcess; it is
                    // cleared only by ProcessShots.
                    if (!shotToProcess.Contains(shotIndex))
                    {
                        count = 0;
                        // Counts the live list's slots for this shot; with 9 per shot, shot 2 is
                        // complete only once Count reaches 27, covering slots 18 to 26.
                        for (int i = 0; i < chipRun.ImageDataArrayList.Count; ++i)
                            if (i / picturesToFind == shotIndex)
                                ++count;
                        if (count == picturesToFind)
                        {
                            // Add proper shot to cache
                            for (int i = 0; i < chipRun.ImageDataArrayList.Count; ++i)
                                if (i / picturesToFind == shotIndex && !chipRunInternal.ImageDataArrayList.Contains(chipRun.ImageDataArrayList[i]))
                                    chipRunInternal.ImageDataArrayList.Add(chipRun.ImageDataArrayList[i]);
                            // Signal the new shot to real-time analyst
                            shotToProcess.Add(shotIndex);
                            // Exaustive search is over
                            AppendEvent(Events[VelnoRiaAnalysisEventNames.MoreShots]);
                            return;
                        }
                    }
                }
            }
            // Finish needs every shot processed; otherwise NoMoreShots tells the caller to wait
            // for more images.
            if (toProcess.Count == 0)
            {
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Finish]);
            }
            else
            {
                AppendEvent(Events[VelnoRiaAnalysisEventNames.NoMoreShots]);
            }
        }

        public override void ProcessShots()
        {
            // Each queued shot is removed and announced through OnProcessListChanged one at a
            // time, so listeners see progress per shot.
            foreach (int shotIndex in shotToProcess)
            {
                // When SimulateError is set, the first pending shot raises one Error and the flag
                // is reset, so the next attempt succeeds.
                if (SimulateError)
                {
                    AppendEvent(Events[VelnoRiaAnalysisEventNames.Error]);
                    SimulateError = false; // Prevent following errors;
                    return;
                }
                // Delay per shot to mimic analysis time.
                Thread.Sleep(800);
                lock (toProcess)
                    toProcess.Remove(shotIndex);
                this.OnProcessListChanged();
            }
            // Reached only when no simulated error returned early; after an error the shots stay
            // queued and are retried on the next call.
            shotToProcess.Clear();
            AppendEvent(Events[VelnoRiaAnalysisEventNames.Processed]);
        }

        public override void Save()
        {
            // Waits a second to mimic writing results, then reports the outcome chosen by
            // SimulateError.
            Thread.Sleep(1000);
            if (SimulateError)
            {
                AppendEvent(Events[VelnoRiaAnalysisEventNames.SaveError]);
            }
            else
            {
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Saved]);
            }
        }

        public override List<BlockData> GetBlockData(BlockItem block, int dyeIndex)
        {
            List<BlockData> list = new List<BlockData>();
            // Indexes run from 0 to numberOfShots - 1, so each list entry's Index matches its shot
            // and unprocessed shots leave gaps.
            for (int shotIndex = 0; shotIndex < numberOfShots; ++shotIndex)
            {
                if (IsProcessed(shotIndex))
                {
                    BlockData data = new BlockData();
                    data.Index = shotIndex;
                    // Bounds are inclusive, e.g. XStart 10 and XStop 19 give 10 columns, and
                    // Data[0,0] holds the chamber at (XStart, YStart).
                    data.Data = new CBoxData[block.XStop - block.XStart + 1, block.YStop - block.YStart + 1];
                    for (int x = block.XStart; x <= block.XStop; ++x)
                    {
                        for (int y = block.YStart; y <= block.YStop; ++y)
                        {
                            CBoxData boxData = new CBoxData();
                            // Readings rise about 1000 per shot plus up to 199 of noise, e.g. shot
                            // 2 gives 3000 to 3199, so curves are clearly visible.
                            boxData.ave = (ushort) (1000 + shotIndex * 1000 + (ushort) (randomizer.NextDouble() * 200));
                            boxData.bwellfound = true;
                            data.Data[x - block.XStart, y - block.YStart] = boxData;
                        }
                    }
                    list.Add(data);
                }
            }
            return list;
        }

        public override List<SampleData> GetSampleData(SampleItem item, int dyeIndex)
        {
            List<SampleData> list = new List<SampleData>();
            for (int shotIndex = 0; shotIndex < numberOfShots; ++shotIndex)
            {
                if (IsProcessed(shotIndex))
                {
                    SampleData data = new SampleData();
                    data.Index = shotIndex;
                    // One synthetic reading per image location, in the order of
                    // item.ImageLocations, though the locations themselves are never read.
                    data.Data = new CBoxData[item.ImageLocations.Length];
                    for (int i = 0; i < data.Data.Length; ++i)
                    {
                        CBoxData boxData = new CBoxData();
                        // The sum is cast to ushort; it fits up to shot 64 (at most 65199), but
                        // from shot 65 (66000 and up) it wraps modulo 65536.
                        boxData.ave = (ushort)(1000 + shotIndex * 1000 + (ushort)(randomizer.NextDouble() * 200));
                        boxData.bwellfound = true;
                        data.Data[i] = boxData;
                    }
                    list.Add(data);
                }
            }
            return list;
        }

        public override List<AssayData> GetAssayData(AssayItem item, int dyeIndex)
        {
            List<AssayData> list = new List<AssayData>();
            for (int shotIndex = 0; shotIndex < numberOfShots; ++shotIndex)
            {
                if (IsProcessed(shotIndex))
                {
                    AssayData data = new AssayData();
                    data.Index = shotIndex;
                    // Sized by the assay's image locations, one per sample inlet as built by
                    // GetAssayItems.
                    data.Data = new CBoxData[item.ImageLocations.Length];
                    for (int i = 0; i < data.Data.Length; ++i)
                    {
                        CBoxData boxData = new CBoxData();
                        boxData.ave = (ushort)(1000 + shotIndex * 1000 + (ushort)(randomizer.NextDouble() * 200));
                        boxData.bwellfound = true;
                        data.Data[i] = boxData;
                    }
                    list.Add(data);
                }
            }

            return list;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Shot indexes queued by LoadNextShot and drained by ProcessShots; it also stops
        /// LoadNextShot from queueing the same shot twice.
        /// </summary>
        private List<int> shotToProcess = new List<int>();
        /// <summary>
        /// One generator shared by the three getters, so repeated calls give different noise for
        /// the same chamber and shot.
        /// </summary>
        private System.Random randomizer = new System.Random();

        #endregion

    }
}
