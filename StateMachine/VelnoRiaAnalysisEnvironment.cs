/*
 * Carries out the real-time analysis steps on top of the base state. `CreateAnalyzer` copies the
 * live run's settings into an internal run, marks every shot pending and sets up an analysis
 * framework for the application type. `LoadNextShot` then moves at most one complete shot of
 * images into the internal run. `ProcessShots` runs the framework's command list and removes the
 * moved shots from the pending list. The data getters read chamber values from the framework's
 * "RippingResults" object, but only for shots no longer pending, and `Save` serializes the
 * framework's definition.
 */
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.AnalysisEngine.Framework;

namespace StateMachine
{
    /// <summary>
    /// Real-time analyzer built on CZenrevioAlgFW: copies completed shots from the live chip run into
    /// an internal run, one whole shot at a time, and serves chamber readings only for shots no
    /// longer pending.
    /// </summary>
    public class VelnoRiaAnalysisEnvironment : VelnoRiaAnalysis
    {
        /// <summary>
        /// Created in `CreateAnalyzer` and cleared in `DestroyAnalyzer`. The processing, data and
        /// save methods dereference it, so they work only between those two calls.
        /// </summary>
        protected CZenrevioAlgFW analyzer;
        /// <summary>
        /// When true, `CreateAnalyzer` reports `Error` without building anything.
        /// </summary>
        private static bool doNotRunAnalyzer = false; // Used for debug purpose
        #region VelnoRiaAnalysis overrides

        public override void DestroyAnalyzer()
        {
            // The analyzer is released before the base clears the internal run and the pending
            // list and queues `Stopped`.
            analyzer = null;
            base.DestroyAnalyzer();
        }

        public override void CreateAnalyzer()
        {
            System.GC.Collect();
            // No analyzer is built when resuming, when the protocol lacks multiple image captures
            // or when block tracking is on. Each of these cases is reported as `Error`, and
            // nothing else is set up.
            if (doNotRunAnalyzer || IsResuming || !chipRun.ModelProtocol.ContainsMultipleImageCaptures() || chipRun.chipDefinition.ChipBlockTracking)
            {
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Error]);
                return;
            }
            try
            {
                // Only settings are shared with the live run. The image list is new and empty, so
                // images reach the internal run only through `LoadNextShot`.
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
                chipRunInternal.iNumOfImageData = numberOfShots * (1 + chipRun.probeTypeArray.Length); // eg 36 = 4 shots * (1 passive + 8 probes)

                // Marks every shot from 0 to `numberOfShots` minus 1 as pending, so
                // `NumberOfShots` must be set before this call.
                lock (toProcess)
                {
                    toProcess.Clear();
                    for (int i = 0; i < numberOfShots; ++i)
                        toProcess.Add(i);
                }

                // The framework reads its configuration from `DataCollectionAnalysis.xml` in the
                // analysis config directory and works on the internal run, not the live one.
                analyzer = new CZenrevioAlgFW(System.IO.Path.Combine(Pelmemex.VelnoRia.Common.DATA_FILE_PATH.AnalysisConfigDirectory, "DataCollectionAnalysis.xml"), chipRunInternal, chipRunPath);
                analyzer.DoNotUsePresentation = true;

                // Gene expression, advanced genotyping and any value not listed here leave the
                // framework without an init call.
                switch (chipRun.ApplicationType)
                {
                    case VelnoRiaApplications.DigitalIndexedSort:
                        analyzer.InitDIDFrameWork();
                        break;
                    case VelnoRiaApplications.GenotypingAssay:
                        analyzer.InitFrameWork();
                        break;
                    case VelnoRiaApplications.ASA:
                        analyzer.InitImmunoMatrixFrameWork();
                        break;
                    case VelnoRiaApplications.Invader:
                        analyzer.InitFrameWork();
                        break;
                    case VelnoRiaApplications.SNPAssay:
                        analyzer.InitSNPFrameWork();
                        break;
                    case VelnoRiaApplications.GeneExpressionAssay:
                    case VelnoRiaApplications.AdvancedGenotypingAssay:
                        // Do nothing. Not handled at all and not supposed.
                        break;
                }

                try
                {
                    // Runs only after `chipRunInternal` is assigned, because block items read its
                    // probe types. A failure here reports `Error` and skips `Ready`.
                    BuildAllItems();
                }
                catch (System.Exception ex)
                {
                    lastError = "Unable to create analyzer items";
                    Logger.Log.AppendError(lastError, Logger.Log.FormatContent("Exception", ex.Message), Logger.Log.FormatContent("StackTrace", ex.StackTrace));
                    AppendEvent(Events[VelnoRiaAnalysisEventNames.Error]);
                    return;
                }
                // `Ready` is queued only after the framework and all item lists are in place.
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Ready]);
            }
            catch (System.Exception ex)
            {
                // Any other failure during setup lands here and is reported as `Error`, with no
                // `Ready`.
                lastError = "Unable to create real-time data analyzer";
                Logger.Log.AppendError(lastError, Logger.Log.FormatContent("Exception", ex.Message), Logger.Log.FormatContent("StackTrace", ex.StackTrace));
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Error]);
            }
        }

        public override void LoadNextShot()
        {
            // Clear out the 'previous' ShotIndextToProcess for Real-Time Analysis.
            Algorithm.chamberFinder.ShotIndexesToProcess.Clear();

            // Search for new shots
            int picturesToFind = 1 + chipRunInternal.probeTypeArray.Length;
            int count = 0;
            object[] tab;
            // Copies the live image list under its lock, so the scan works on a fixed snapshot
            // while images keep arriving.
            lock (chipRun.ImageDataArrayList)
                tab = chipRun.ImageDataArrayList.ToArray();

            for (int index = 0; index < tab.Length; ++index)
            {
                BMImage img = (BMImage)tab[index];
                if (!chipRunInternal.ImageDataArrayList.Contains(img))
                {
                    // Images are grouped into shots of `picturesToFind` consecutive entries. With
                    // 9 pictures per shot, image 20 belongs to shot 2, which spans images 18 to
                    // 26.
                    int shotIndex = index / picturesToFind;
                    if (!Algorithm.chamberFinder.ShotIndexesToProcess.Contains(shotIndex))
                    {
                        // A shot is complete only when the snapshot holds all of its images. With
                        // 9 per shot, shot 2 needs a snapshot of at least 27 images.
                        count = 0;
                        for (int i = 0; i < tab.Length; ++i)
                            if (i / picturesToFind == shotIndex)
                                ++count;
                        if (count == picturesToFind)
                        {
                            // Add proper shot to cache
                            for (int i = 0; i < tab.Length; ++i)
                                if (i / picturesToFind == shotIndex)
                                    chipRunInternal.ImageDataArrayList.Add(chipRun.ImageDataArrayList[i]);
                            // Signal the new shot to real-time analyst
                            Algorithm.chamberFinder.ShotIndexesToProcess.Add(shotIndex);
                            // The framework's image list is refreshed after the new images are
                            // added, so the next processing pass can see them.
                            analyzer.RefreshChipRunWrapperImageList();

                            // Exaustive search is over
                            AppendEvent(Events[VelnoRiaAnalysisEventNames.MoreShots]);
                            // At most one shot is moved per call. Each `MoreShots` event leads to
                            // another search for the next complete shot.
                            return;
                        }
                    }
                }
            }
            // If we are there, we've processed all shots with that order
            int toProcessNumber;
            // When no complete new shot is found, an empty pending list means `Finish`. Otherwise
            // more images are still expected and `NoMoreShots` is raised.
            lock (toProcess)
                toProcessNumber = toProcess.Count;
            if (toProcessNumber == 0)
            {
                // And we've processed last one
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Finish]);
            }
            else
            {
                AppendEvent(Events[VelnoRiaAnalysisEventNames.NoMoreShots]);
            }
        }

        public override void ProcessShots()
        {
            // Processing requires an analyzer and a chip with fewer than 50000 chambers. Otherwise
            // it reports `Error` without running anything.
            if (!doRealTimeAnalysis())
            {
                lastError = "No Real-Time Analysis Required";
                Logger.Log.AppendError(lastError);
                this.AppendEvent(Events[VelnoRiaAnalysisEventNames.Error]);
                return;
            }
            try
            {
                // Any result other than `E_NONE` reports `Error` and leaves the pending list
                // unchanged, so those shots still read as unprocessed.
                Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR error = analyzer.m_appDefinition.ExcuteCommandList();
                if (error != Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.E_NONE)
                {
                    if (error == Pelmemex.VelnoRia.ErrorHandle.eAnalysisERROR.CORNER_FINDER_UNSUCCESSFUL)
                    {
                        lastError = "Unable to find the chip corners";
                    }
                    else
                    {
                        lastError = "Error while processing shots (" + error.ToString() + ")";
                    }
                    Logger.Log.AppendError(lastError, Logger.Log.FormatContent("Error code", error));
                    AppendEvent(Events[VelnoRiaAnalysisEventNames.Error]);
                    return;
                }
                // Only shots handed over by the last `LoadNextShot` are removed, and only after
                // the command list succeeds.
                lock (toProcess)
                {
                    foreach (int shotProcessed in Algorithm.chamberFinder.ShotIndexesToProcess)
                    {
                        toProcess.Remove(shotProcessed);
                        Logger.Log.Append("Shot # " + shotProcessed.ToString() + " was successfully processed");
                    }
                }
                // The list-changed event fires after the lock is released and before `Processed`,
                // so handlers that call `IsProcessed` see the updated state.
                OnProcessListChanged();
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Processed]);
            }
            catch (System.Exception ex)
            {
                lastError = "Unable to process shots";
                Logger.Log.AppendError(lastError, Logger.Log.FormatContent("Exception", ex.Message), Logger.Log.FormatContent("StackTrace", ex.StackTrace));
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Error]);
            }
        }

        public override System.Collections.Generic.List<BlockData> GetBlockData(BlockItem block, int dyeIndex)
        {
            System.Collections.Generic.List<BlockData> list = new System.Collections.Generic.List<BlockData>();

            // Results are indexed by shot and dye. Pending shots are skipped, so the `Index`
            // field, not the position in the list, identifies the shot.
            C2D2DBoxData processedData = (C2D2DBoxData)analyzer.m_appDefinition.m_dataObjectList[analyzer.m_appDefinition.GetDataIndexFromName("RippingResults")];

            for (int shotIndex = 0; shotIndex < numberOfShots; ++shotIndex)
            {
                if (IsProcessed(shotIndex))
                {
                    BlockData data = new BlockData();
                    data.Index = shotIndex;
                    // The bounds are inclusive. `XStart` 2 and `XStop` 5 give a width of 4.
                    data.Data = new CBoxData[block.XStop - block.XStart + 1, block.YStop - block.YStart + 1];
                    C2DBoxData shot = processedData.m_data[shotIndex, dyeIndex];
                    // Get the chambers from block
                    for (int x = block.XStart; x <= block.XStop; ++x)
                    {
                        for (int y = block.YStart; y <= block.YStop; ++y)
                        {
                            // Chambers are copied with the block's origin shifted to zero.
                            data.Data[x - block.XStart, y - block.YStart] = shot.m_data[x, y];
                        }
                    }
                    list.Add(data);
                }
            }

            return list;
        }

        public override System.Collections.Generic.List<SampleData> GetSampleData(SampleItem item, int dyeIndex)
        {
            System.Collections.Generic.List<SampleData> list = new System.Collections.Generic.List<SampleData>();

            C2D2DBoxData processedData = (C2D2DBoxData)analyzer.m_appDefinition.m_dataObjectList[analyzer.m_appDefinition.GetDataIndexFromName("RippingResults")];

            for (int shotIndex = 0; shotIndex < numberOfShots; ++shotIndex)
            {
                if (IsProcessed(shotIndex))
                {
                    // Gives one chamber value per reagent well for this sample, in the same order
                    // as `ImageLocations`.
                    C2DBoxData shot = processedData.m_data[shotIndex, dyeIndex];
                    SampleData data = new SampleData();
                    data.Index = shotIndex;
                    data.Data = new CBoxData[item.ImageLocations.Length];
                    for (int i = 0; i < data.Data.Length; ++i)
                    {
                        data.Data[i] = shot.m_data[item.ImageLocations[i].X, item.ImageLocations[i].Y];
                    }
                    list.Add(data);
                }
            }
            return list;
        }

        public override System.Collections.Generic.List<AssayData> GetAssayData(AssayItem item, int dyeIndex)
        {
            System.Collections.Generic.List<AssayData> list = new System.Collections.Generic.List<AssayData>();

            C2D2DBoxData processedData = (C2D2DBoxData)analyzer.m_appDefinition.m_dataObjectList[analyzer.m_appDefinition.GetDataIndexFromName("RippingResults")];

            for (int shotIndex = 0; shotIndex < numberOfShots; ++shotIndex)
            {
                if (IsProcessed(shotIndex))
                {
                    // Gives one chamber value per sample well for this assay, in the same order as
                    // `ImageLocations`.
                    C2DBoxData shot = processedData.m_data[shotIndex, dyeIndex];
                    AssayData data = new AssayData();
                    data.Index = shotIndex;
                    data.Data = new CBoxData[item.ImageLocations.Length];
                    for (int i = 0; i < data.Data.Length; ++i)
                    {
                        data.Data[i] = shot.m_data[item.ImageLocations[i].X, item.ImageLocations[i].Y];
                    }
                    list.Add(data);
                }
            }
            return list;
        }

        public override void Save()
        {
            try
            {
                // Writes the whole framework definition to the framework's own results file name.
                // Failure queues `SaveError` instead of `Saved`.
                Pelmemex.VelnoRia.DataModel.AnalysisDataType.ZenrevioDataSrialization.Write<CZenrevioAppDefinition>(analyzer.m_strDAResultsOutputFilename, analyzer.m_appDefinition, false);
                Logger.Log.Append("Analysis results was successfully saved");
                AppendEvent(Events[VelnoRiaAnalysisEventNames.Saved]);
            }
            catch (System.Exception ex)
            {
                lastError = "Unable to save analyzed results";
                Logger.Log.AppendError(lastError, Logger.Log.FormatContent("Exception", ex.Message), Logger.Log.FormatContent("StackTrace", ex.StackTrace));
                AppendEvent(Events[VelnoRiaAnalysisEventNames.SaveError]);
                return;
            }
        }

        #endregion
        #region Helpers methods
        private bool doRealTimeAnalysis()
        {
	        bool doAnalysis = false;
	        if (analyzer != null && analyzer.m_chipRun != null)
	        {
		        // Returns false while either the analyzer or its run is missing. Otherwise the
		        // chip's total chamber count decides.
		        doAnalysis = (analyzer.m_chipRun.chipDefinition.CamberInformation.TotalNumberOfChambers < 50000);
	        }
	        return doAnalysis;
        }
        #endregion
    }
}
