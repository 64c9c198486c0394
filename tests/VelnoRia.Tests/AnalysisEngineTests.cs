/*
 * xUnit tests of the chip analysis: one drives the real-time analysis over synthetic images
 * written to disk, and the rest each run a single named algorithm on hand-filled data. Run builds
 * a ChipRun on the 48.48 chip definition and ChipImage writes a 16-bit image with a known grid of
 * bright squares; the real-time test feeds both to the analysis environment, calls create, load,
 * process and save in that order, and checks the events, the chamber boxes and the relative dye
 * signals. The algorithm tests first assign the static Algorithm.chamberFinder with the chamber
 * grid, shot and colour counts their data uses, build containers through Data, then call
 * Algorithm.ExcuteAlgorithm by name and read the filled output containers.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Pelmemex.VelnoRia.AnalysisEngine.Framework;
using Pelmemex.VelnoRia.AnalysisEngine.WrapperNativeCpp;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AcquisitionDataType;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.ErrorHandle;
using Xunit;

namespace VelnoRia.Tests
{
    public class AnalysisEngineTests
    {
        /// <summary>
        /// Dyes carry only a name here; ROX serves as the passive reference in every run and FAM
        /// and VIC as reporters.
        /// </summary>
        private static readonly Dye Rox = new Dye { Name = "ROX" }, Fam = new Dye { Name = "FAM" }, Vic = new Dye { Name = "VIC" };

        /// <summary>A run on the shipped 48.48 chip, camera at 30 um per pixel, with the given probes.</summary>
        private static ChipRun Run(VelnoRiaApplications application, params Dye[] reporters)
        {
            // Directories are initialised before the chip definitions are loaded, and the load
            // must succeed before GetChipDef looks up "48.48".
            XML_FILE_PATH.InitAppDirectories();
            Assert.True(new VelnoRiaChip().RetrieveChipDefinitions());
            ChipRun run = new ChipRun { chipDefinition = VelnoRiaChip.GetChipDef("48.48"), ApplicationType = application, PassiveReferenceDye = Rox };
            // Each reporter becomes one probe type named after its dye, so FAM yields "FAM-probe".
            run.probeTypeArray = Array.ConvertAll(reporters, d => new ProbeType { Name = d.Name + "-probe", ReporterDye = d });
            run.CCDCamera = new CameraBase();
            // The camera gets the same 30 per pixel resolution that ChipImage gives its images.
            run.CCDCamera.PixelResolution.X = run.CCDCamera.PixelResolution.Y = 30;
            return run;
        }

        /// <summary>A 16-bit image of the chip: background 200, chamber (i, j) a 5 x 5 square at 20 + 10 i, 20 + 10 j of intensity(i, j).</summary>
        private static BMImage ChipImage(string folder, string name, Dye dye, int index, Func<int, int, int> intensity)
        {
            // A 500 x 500 image holds the whole 48 x 48 grid: the last square, chamber (47, 47),
            // starts at 20 + 470 = 490 and ends at 494.
            BMImage image = new BMImage { FileName = name, DyeUsed = dye, DataIndex = index, size = new Size(500, 500) };
            image.PixelResolution.X = image.PixelResolution.Y = 30;
            ushort[] pixels = new ushort[500 * 500];
            for (int k = 0; k < pixels.Length; k++) pixels[k] = 200;
            for (int i = 0; i < 48; i++)
                for (int j = 0; j < 48; j++)
                    for (int y = 0; y < 5; y++)
                        for (int x = 0; x < 5; x++)
                            pixels[(20 + 10 * j + y) * 500 + 20 + 10 * i + x] = (ushort)intensity(i, j);
            image.PixelData = pixels;
            Assert.True(image.SaveAs(Path.Combine(folder, name)));
            // Once saved, the image object keeps its metadata but no pixels; its pixels exist only
            // in the file under folder.
            image.PixelData = null;
            return image;
        }

        [Fact]
        public void RealTimeAnalysisFindsTheChambersOfAShotAndMeasuresEachDye()
        {
            // A fresh GUID-named folder keeps each run's images and outputs apart; the images go
            // in its Data subfolder.
            string folder = Path.Combine(Path.GetTempPath(), "rt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Data"));
            try
            {
                // a run of two image sets (reference and FAM per shot); the first shot's images have arrived
                ChipRun run = Run(VelnoRiaApplications.GenotypingAssay, Fam);
                // One PCR segment with one image-capturing slice, repeated twice, gives the run
                // its two shots, matching NumberOfShots below.
                run.ModelProtocol = new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolModelTemplate();
                var pcr = new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolSegmentTemplate { PCRCycle = true, Repeat = 2 };
                pcr.Slices.Add(new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolSliceTemplate { Temperature = 60, CaptureImage = true });
                run.ModelProtocol.Segments.Add(pcr);
                // The reference is flat at 3000, so every chamber stands out from the 200
                // background in the image used to find chambers.
                run.ImageDataArrayList.Add(ChipImage(Path.Combine(folder, "Data"), "rox.tif", Rox, 0, (i, j) => 3000));
                // FAM rises with the chamber's column and row, so each chamber's signal tells
                // where it was measured.
                run.ImageDataArrayList.Add(ChipImage(Path.Combine(folder, "Data"), "fam.tif", Fam, 1, (i, j) => 1000 + 10 * i + 20 * j));

                // Only the first shot's two images are in the run, so the second shot cannot be
                // processed.
                StateMachine.VelnoRiaAnalysisEnvironment analysis = new StateMachine.VelnoRiaAnalysisEnvironment { ChipRun = run, NumberOfShots = 2, ChipRunPath = Path.Combine(folder, "run.bml") };
                System.Collections.Generic.List<string> events = new System.Collections.Generic.List<string>();
                // Every public field of VelnoRiaAnalysisEventNames is read as a static string and
                // registered, so whichever event fires has a trigger to match.
                foreach (System.Reflection.FieldInfo name in typeof(StateMachine.VelnoRiaAnalysisEventNames).GetFields())
                    analysis.AddEvent(new StateMachine.TriggerEvent((string)name.GetValue(null)));
                // The handler records event names in firing order for the equality check after
                // Save.
                analysis.EventTriggered += (sender, e) => events.Add(e.TriggerEvent.Name);
                analysis.CreateAnalyzer();
                analysis.LoadNextShot();
                analysis.ProcessShots();
                analysis.Save();
                // Any missing, extra or reordered event fails this check, so the order of the four
                // calls above matters.
                Assert.Equal(new[] { "ANALYSIS_CREATED", "ANALYSIS_MORE_SHOTS", "ANALYSIS_PROCESSED", "ANALYSIS_SAVED" }, events);
                Assert.True(analysis.IsProcessed(0));
                // Shot 1 had no images, so it stays unprocessed while shot 0 is done.
                Assert.False(analysis.IsProcessed(1));

                // every chamber of an assay is found where the image has it (its box around the
                // 5 x 5 square), and its signal over the background follows the dye there
                foreach (StateMachine.AssayItem assay in new[] { analysis.Assays[0], analysis.Assays[30] })
                {
                    // Assert.Single requires exactly one FAM data set (dye index 1) for the assay;
                    // the reference data is taken from index 0.
                    CBoxData[] fam = Assert.Single(analysis.GetAssayData(assay, 1)).Data, rox = analysis.GetAssayData(assay, 0)[0].Data;
                    for (int k = 0; k < fam.Length; k++)
                    {
                        // ImageLocations gives the chamber's column and row in the same (i, j)
                        // terms ChipImage used to draw it.
                        int i = assay.ImageLocations[k].X, j = assay.ImageLocations[k].Y;
                        Assert.True(rox[k].bwellfound);
                        // The found box may start up to 4 pixels before the square: for i = 3 the
                        // square starts at 50, so wellx must lie in 46..50.
                        Assert.InRange(20 + 10 * i - rox[k].wellx, 0, 4);
                        Assert.InRange(20 + 10 * j - rox[k].welly, 0, 4);
                        // Over the 200 background the FAM signal is 1000 + 10i + 20j - 200 = 800 +
                        // 10i + 20j; against a first chamber at (0, 0), chamber (2, 1) expects 840
                        // / 800 = 1.05, within 0.02.
                        double expected = (800.0 + 10 * i + 20 * j) / (800 + 10 * assay.ImageLocations[0].X + 20 * assay.ImageLocations[0].Y);
                        Assert.InRange((fam[k].ave - fam[k].aveBg) / (double)(fam[0].ave - fam[0].aveBg), expected - 0.02, expected + 0.02);
                    }
                }
                // Save writes the processed results beside ChipRunPath, in folder.
                Assert.True(File.Exists(Path.Combine(folder, "ChipRun.Processed.bin")));
            }
            finally
            {
                // The recursive delete removes the images and saved results even when an assertion
                // above has failed.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Init is called on every container before use; returning the same object lets a
        /// constructor be wrapped inline.
        /// </summary>
        private static T Data<T>(T data) where T : ZenrevioData_base
        {
            data.Init();
            return data;
        }

        [Fact]
        public void PipelineNamingAnUnknownAlgorithmIsRefused()
        {
            string file = Path.Combine(Path.GetTempPath(), "pipeline-" + Guid.NewGuid().ToString("N") + ".xml");
            // The pipeline declares one data item R and one algorithm producing it under a name no
            // algorithm has.
            File.WriteAllText(file, "<VelnoRia><DataList><Data Name=\"R\" Type=\"2D2DBoxData\" /></DataList><ChoiceList />" +
                "<AlgorithmList><Algorithm Name=\"NoSuchRipping\"><Output Name=\"R\" /></Algorithm></AlgorithmList></VelnoRia>");
            try
            {
                CZenrevioAppDefinition definition = new CZenrevioAppDefinition { m_alDims = new ArrayList { 1, 1, 1, 1, 1, 1 } };
                // Initialize must stop on the unknown algorithm with eALGORITHM_NOT_FOUND rather
                // than succeed or throw.
                Assert.Equal(eAnalysisERROR.eALGORITHM_NOT_FOUND, definition.Initialize((CXMLElement)new CXMLParser(file).RootNodes[0]));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CtIsTheCycleWhereTheAmplificationCurveCrossesItsThreshold()
        {
            ChipRun run = Run(VelnoRiaApplications.DigitalPCR, Fam);
            ChipRunWrapper wrapper = new ChipRunWrapper { m_iNumShoots = 40, m_iNumColors = 2, m_iNumXWells = 2, m_iNumYWells = 1 };
            // Wrapper and chamber finder must agree on the grid: 2 x 1 chambers, 40 shots, 2
            // colours.
            Algorithm.chamberFinder = new ChamberFinder { m_chipRun = run, m_chiprunWrapper = wrapper, m_iNumShoots = 40, m_iNumColors = 2, m_iNumXWells = 2, m_iNumYWells = 1 };
            // The dimension list gives the inner grid (2 x 1 chambers) first, then the outer grid
            // of 40 shots by 2 colours that m_data is indexed by.
            C2D2DDouble curves = Data(new C2D2DDouble(new ArrayList { 2, 1, 40, 2 }));
            for (int s = 0; s < 40; s++)
                for (int c = 0; c < 2; c++)
                {
                    curves.m_data[s, c] = Data(new C2DDouble(new ArrayList { 2, 1 }));
                    // cycle s + 1 of sigmoids rising 1000 around cycles 25 and 30
                    for (int x = 0; x < 2; x++)
                        curves.m_data[s, c].m_data[x, 0] = 1000 / (1 + Math.Exp(-(s + 1 - 25 - 5 * x) / 2.0));
                }
            // one threshold per chamber column of a digital-PCR chip
            C2DDouble thresholds = Data(new C2DDouble(new ArrayList { 2, 2 }));
            // Both chamber columns use 500, half of the 1000 plateau, so each curve crosses
            // exactly at its midpoint.
            thresholds.m_data[1, 0] = thresholds.m_data[1, 1] = 500;
            C1D2DDouble cts = Data(new C1D2DDouble(new ArrayList { 2, 1, 40, 2 }));
            ArrayList output = new ArrayList { cts };
            // The third input is an empty C1D2DDouble; the algorithm takes no parameter list here.
            Assert.Equal(eAnalysisERROR.Success, Algorithm.ExcuteAlgorithm("CtCalculation", new ArrayList { curves, thresholds, Data(new C1D2DDouble(new ArrayList { 2, 1, 40, 2 })) }, ref output, null));
            // cts.m_data[1] is the FAM colour; chamber 0 must cross at cycle 25 to two decimal
            // places.
            Assert.Equal(25.0, cts.m_data[1].m_data[0, 0], 2);
            Assert.Equal(30.0, cts.m_data[1].m_data[1, 0], 2);
        }

        [Fact]
        public void PrerequisitesTakeBothWellPositionLists()
        {
            // 17 settings, x positions (marker, 2 wells), y positions (marker, 3 wells), shape, intensity compression and method
            ArrayList pars = new ArrayList { 0, 0, 0, 0, 4, 4, 9, 5, 5, 0, 0, 0, 0, 3, 0, 1, 1, 0xFFFFFFFDu, 2, 0, 2, 0xFFFFFFFEu, 3, 0, 1, 3, 0, 1, 0 };
            ChipRunWrapper wrapper = new ChipRunWrapper();
            Assert.True(wrapper.InitDAPrerequisite(pars));
            Assert.Equal(new[] { 2, 3 }, new[] { wrapper.m_iNumXDetectableWells, wrapper.m_iNumYDetectableWells });
        }

        [Fact]
        public void TmIsTheTemperatureOfTheMeltingPeak()
        {
            // images every 0.5 degrees from 60 to 95 degrees
            ChipRun run = Run(VelnoRiaApplications.MeltingCurve, Fam);
            run.ModelProtocol = new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolModelTemplate();
            var melt = new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolSegmentTemplate { Name = "Melt", Repeat = 71 };
            melt.Slices.Add(new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolSliceTemplate { Temperature = 60, TempIncrementEndSlice = 95, CaptureImage = true });
            run.ModelProtocol.Segments.Add(melt);
            // The framework holds the run and an application definition with an empty algorithm
            // list; the chamber finder reaches it through m_fw.
            CZenrevioAlgFW fw = new CZenrevioAlgFW("", run, "") { m_appDefinition = new CZenrevioAppDefinition { m_algList = new CZenrevioAlgorithm[0] } };
            Algorithm.chamberFinder = new ChamberFinder { m_chipRun = run, m_fw = fw, m_chiprunWrapper = new ChipRunWrapper(), m_iNumShoots = 71, m_iNumColors = 2, m_iNumXWells = 2, m_iNumYWells = 1 };
            // -dF/dT of the two chambers' melting curves peak at 78.3 and 84.6 degrees
            C2D2DDouble derivative = Data(new C2D2DDouble(new ArrayList { 2, 1, 71, 2 }));
            for (int k = 0; k < 71; k++)
                for (int c = 0; c < 2; c++)
                {
                    derivative.m_data[k, c] = Data(new C2DDouble(new ArrayList { 2, 1 }));
                    for (int x = 0; x < 2; x++)
                        derivative.m_data[k, c].m_data[x, 0] = 1000 * Math.Exp(-Math.Pow(60 + 0.5 * k - (x == 0 ? 78.3 : 84.6), 2) / 4.5);
                }
            C1D2DDouble tms = Data(new C1D2DDouble(new ArrayList { 2, 1, 71, 2 }));
            // CalculateTm fills four outputs; only the first, the Tm values, is checked.
            ArrayList output = new ArrayList { tms, Data(new C1D2DDouble(new ArrayList { 2, 1, 71, 2 })), Data(new C1D2DInt(new ArrayList { 2, 1, 71, 2 })), Data(new C1D2DDouble(new ArrayList { 2, 1, 71, 2 })) };
            Assert.Equal(eAnalysisERROR.Success, Algorithm.ExcuteAlgorithm("CalculateTm", new ArrayList { derivative }, ref output, null));
            Assert.Equal(78.3, tms.m_data[1].m_data[0, 0], 1);
            Assert.Equal(84.6, tms.m_data[1].m_data[1, 0], 1);
        }

        [Fact]
        public void TmOfAChipWithMoreChambersInYThanInX()
        {
            ChipRun run = Run(VelnoRiaApplications.MeltingCurve, Fam);
            run.ModelProtocol = new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolModelTemplate();
            var melt = new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolSegmentTemplate { Name = "Melt", Repeat = 71 };
            melt.Slices.Add(new Pelmemex.VelnoRia.DataModel.Protocol.Templates.ProtocolSliceTemplate { Temperature = 60, TempIncrementEndSlice = 95, CaptureImage = true });
            run.ModelProtocol.Segments.Add(melt);
            CZenrevioAlgFW fw = new CZenrevioAlgFW("", run, "") { m_appDefinition = new CZenrevioAppDefinition { m_algList = new CZenrevioAlgorithm[0] } };
            // One column of two chambers swaps the grid of the test above, so an x/y mix-up shows
            // in which entry gets which Tm.
            Algorithm.chamberFinder = new ChamberFinder { m_chipRun = run, m_fw = fw, m_chiprunWrapper = new ChipRunWrapper(), m_iNumShoots = 71, m_iNumColors = 2, m_iNumXWells = 1, m_iNumYWells = 2 };
            // one column of two chambers whose -dF/dT peak at 78.3 and 84.6 degrees
            C2D2DDouble derivative = Data(new C2D2DDouble(new ArrayList { 1, 2, 71, 2 }));
            for (int k = 0; k < 71; k++)
                for (int c = 0; c < 2; c++)
                {
                    derivative.m_data[k, c] = Data(new C2DDouble(new ArrayList { 1, 2 }));
                    for (int y = 0; y < 2; y++)
                        derivative.m_data[k, c].m_data[0, y] = 1000 * Math.Exp(-Math.Pow(60 + 0.5 * k - (y == 0 ? 78.3 : 84.6), 2) / 4.5);
                }
            C1D2DDouble tms = Data(new C1D2DDouble(new ArrayList { 1, 2, 71, 2 }));
            ArrayList output = new ArrayList { tms, Data(new C1D2DDouble(new ArrayList { 1, 2, 71, 2 })), Data(new C1D2DInt(new ArrayList { 1, 2, 71, 2 })), Data(new C1D2DDouble(new ArrayList { 1, 2, 71, 2 })) };
            Assert.Equal(eAnalysisERROR.Success, Algorithm.ExcuteAlgorithm("CalculateTm", new ArrayList { derivative }, ref output, null));
            Assert.Equal(78.3, tms.m_data[1].m_data[0, 0], 1);
            // The second chamber is read at [0, 1], the second row of the single column.
            Assert.Equal(84.6, tms.m_data[1].m_data[0, 1], 1);
        }

        [Fact]
        public void BackgroundCorrectionGivesAnEmptyChamberZero()
        {
            // one shot; chamber 0 is empty (its background is above its mean), chamber 1 is 1000 over its background
            ChipRun run = Run(VelnoRiaApplications.GenotypingAssay, Fam);
            // One shot, two colours, two chambers side by side.
            Algorithm.chamberFinder = new ChamberFinder { m_chipRun = run, m_chiprunWrapper = new ChipRunWrapper(), m_iNumShoots = 1, m_iNumColors = 2, m_iNumXWells = 2, m_iNumYWells = 1 };
            C2D2DBoxData boxes = Data(new C2D2DBoxData(new ArrayList { 2, 1, 1, 2 }));
            for (int c = 0; c < 2; c++)
            {
                boxes.m_data[0, c] = Data(new C2DBoxData(new ArrayList { 2, 1 }));
                // 190 - 200 = -10: below its background, chamber 0 must come out as 0 in the
                // unsigned output.
                boxes.m_data[0, c].m_data[0, 0] = new CBoxData { ave = 190, aveBg = 200 };
                boxes.m_data[0, c].m_data[1, 0] = new CBoxData { ave = 1200, aveBg = 200 };
            }
            C2D2DUshort corrected = Data(new C2D2DUshort(new ArrayList { 2, 1, 1, 2 }));
            ArrayList output = new ArrayList { corrected };
            // The parameter list holds a single 0.
            Assert.Equal(eAnalysisERROR.Success, Algorithm.ExcuteAlgorithm("AutoCrossTalkAndBackgroundCorrection", new ArrayList { boxes }, ref output, new ArrayList { 0 }));
            Assert.Equal(0, corrected.m_data[0, 1].m_data[0, 0]);
            // 1200 - 200 = 1000 for the filled chamber.
            Assert.Equal(1000, corrected.m_data[0, 1].m_data[1, 0]);
        }

        [Fact]
        public void MeltingCurveCallsAreLabelledByTheRunsAnalysis()
        {
            // a melting-curve run whose analysis settings were never edited: calls carry their own names
            ChipRun run = Run(VelnoRiaApplications.MeltingCurve, Fam);
            // The GD analysis type is set with no other settings changed.
            run.ApplicationData = new MeltingCurveAppData { AnalysisType = MeltingCurveAnalysisType.GD };
            Algorithm.chamberFinder = new ChamberFinder { m_chipRun = run, m_chiprunWrapper = new ChipRunWrapper(), m_iNumShoots = 1, m_iNumColors = 2, m_iNumXWells = 2, m_iNumYWells = 1 };
            C1D2DInt calls = Data(new C1D2DInt(new ArrayList { 2, 1, 1, 2 }));
            calls.m_data[1] = Data(new C2DInt(new ArrayList { 2, 1 }));
            calls.m_data[1].m_data[0, 0] = (int)MeltingCurveCallDefinition.HighTm;
            calls.m_data[1].m_data[1, 0] = (int)MeltingCurveCallDefinition.NTC;
            C1D2DString labels = Data(new C1D2DString(new ArrayList { 2, 1, 1, 2 }));
            ArrayList output = new ArrayList { labels };
            // This algorithm reports ANALYSIS_OK, not Success, when it completes.
            Assert.Equal(eAnalysisERROR.ANALYSIS_OK, Algorithm.ExcuteAlgorithm("MeltingCurveEnumToSymbolCall", new ArrayList { calls }, ref output, null));
            // Each label is the name of the enum member that the call holds.
            Assert.Equal("HighTm", labels.m_data[1].m_data[0, 0]);
            Assert.Equal("NTC", labels.m_data[1].m_data[1, 0]);
        }

        [Fact]
        public void PoissonCorrectedCountOfADigitalPanel()
        {
            // 300 positive chambers of 765 hold about 765 ln(765 / 465) = 381 copies
            PoissonStatistics poisson = new PoissonStatistics(765);
            Assert.InRange(poisson.CalculatePoissonCorrectedCount(300), 376, 386);
            // With no positive chambers ln(765 / 765) = 0, so the count is 0.
            Assert.Equal(0, poisson.CalculatePoissonCorrectedCount(0));
        }

        [Fact]
        public void GenotypingCallsThreeClusters()
        {
            ChipRun run = Run(VelnoRiaApplications.Genotyping, Fam, Vic);
            Algorithm.chamberFinder = new ChamberFinder { m_chipRun = run, m_chiprunWrapper = new ChipRunWrapper(), m_iNumShoots = 1, m_iNumColors = 3, m_iNumXWells = 48, m_iNumYWells = 48 };
            // samples 1-15 carry allele X (FAM), 16-30 both, 31-45 allele Y (VIC); 46-48 are no-template controls
            Func<int, int> genotype = sample => (sample - 1) / 15;
            double[] fam = { 1.0, 0.7, 0.1, 0.05 }, vic = { 0.1, 0.7, 1.0, 0.05 };
            C1D2DDouble ratios = Data(new C1D2DDouble(new ArrayList { 48, 48, 1, 3 }));
            for (int c = 0; c < 3; c++) ratios.m_data[c] = Data(new C2DDouble(new ArrayList { 48, 48 }));
            C2DString sampleTypes = Data(new C2DString(new ArrayList { 48, 48 }));
            // A fixed seed keeps the 0.03 noise the same on every run.
            Random random = new Random(7);
            for (int sample = 1; sample <= 48; sample++)
                for (int assay = 1; assay <= 48; assay++)
                {
                    int x, y;
                    // Sample and assay are 1-based inlet numbers; the call gives the chamber's
                    // image x and y.
                    Assert.True(run.ChamberInletIndexToImageIndex(sample, assay, out x, out y));
                    ratios.m_data[1].m_data[x, y] = fam[genotype(sample)] + 0.03 * random.NextDouble();
                    ratios.m_data[2].m_data[x, y] = vic[genotype(sample)] + 0.03 * random.NextDouble();
                    sampleTypes.m_data[x, y] = genotype(sample) == 3 ? "NTC" : "Unknown";
                }
            C2DClusterModel clusters = Data(new C2DClusterModel(new ArrayList { 48 }));
            ArrayList output = new ArrayList { clusters };
            // The second input is an empty C2DInt; the single parameter is 1.
            Assert.Equal(eAnalysisERROR.Success, Algorithm.ExcuteAlgorithm("kMeansClustering", new ArrayList { ratios, Data(new C2DInt(new ArrayList { 48, 48 })), sampleTypes }, ref output, new ArrayList { 1 }));

            // every assay: three clusters; the chambers of a genotype share one label, the NTCs 3
            ChipAssaysIterator assays = run.ChipAssaysIterator;
            assays.Ordering = ChipIteratorOrdering.InletOrder;
            // Assays 0, 11, 22, 33 and 44 are checked.
            for (int assay = 0; assay < 48; assay += 11)
            {
                Assert.Equal(3, clusters.m_data[assay].m_numAutoClusters);
                int[] labels = clusters.m_data[assay].m_pointLabels, labelOf = { -1, -1, -1, -1 };
                int point = 0;
                // point counts chambers in inlet order, which is the order the labels are read
                // from m_pointLabels.
                foreach (Point chamber in assays[assay])
                {
                    int sample, reagent;
                    // The returned sample is 0-based, so the +1 below gives the 1-based number
                    // genotype was written for.
                    run.ChamberImageIndexToInletIndex(chamber.X, chamber.Y, null, out sample, out reagent);
                    int g = genotype(sample + 1);
                    // The first chamber of each genotype fixes that genotype's label; every later
                    // chamber of it must carry the same one.
                    if (labelOf[g] == -1) labelOf[g] = labels[point];
                    Assert.Equal(labelOf[g], labels[point++]);
                }
                Assert.Equal(3, labelOf[3]);
                // Four distinct labels mean the three genotypes fell in separate clusters and none
                // of them took the NTC label 3.
                Assert.Equal(4, new System.Collections.Generic.HashSet<int>(labelOf).Count);
            }
        }

        [Fact]
        public void AutoSNPCallBelowTheMinimumConfidenceIsNoCall()
        {
            ChipRun run = Run(VelnoRiaApplications.Genotyping, Fam, Vic);
            Algorithm.chamberFinder = new ChamberFinder { m_chipRun = run, m_chiprunWrapper = new ChipRunWrapper(), m_iNumShoots = 1, m_iNumColors = 3, m_iNumXWells = 48, m_iNumYWells = 48 };
            // every chamber clustered XX; the first chamber of each assay with confidence 20, the others 90
            C2DClusterModel clusters = Data(new C2DClusterModel(new ArrayList { 48 }));
            for (int assay = 0; assay < 48; assay++)
            {
                // Zeroed m_pointLabels put every chamber in label 0, the XX cluster.
                clusters.m_data[assay] = new ClustersInSingleSNP { m_pointLabels = new int[48], m_autoCallConfidence = new double[48] };
                for (int point = 0; point < 48; point++)
                    clusters.m_data[assay].m_autoCallConfidence[point] = point == 0 ? 20 : 90;
            }
            C2DInt calls = Data(new C2DInt(new ArrayList { 48, 48 }));
            C2DDouble confidences = Data(new C2DDouble(new ArrayList { 48, 48 }));
            ArrayList output = new ArrayList { calls, confidences };
            // The ratio input is left empty; the single parameter 50.0 is the minimum confidence.
            Assert.Equal(eAnalysisERROR.Success, Algorithm.ExcuteAlgorithm("AutoSNPCalling", new ArrayList { Data(new C1D2DDouble(new ArrayList { 48, 48, 1, 3 })), clusters }, ref output, new ArrayList { 50.0 }));

            // with a minimum confidence of 50 the first chamber of an assay is a No Call, the second keeps XX
            ChipAssaysIterator assays = run.ChipAssaysIterator;
            assays.Ordering = ChipIteratorOrdering.InletOrder;
            foreach (int assay in new[] { 0, 47 })
            {
                System.Collections.Generic.List<Point> chambers = new System.Collections.Generic.List<Point>();
                foreach (Point chamber in assays[assay]) chambers.Add(chamber);
                // Confidence 20 is below 50, so the first chamber is called N with its confidence
                // set to 0.
                Assert.Equal((int)SNP_Call.N, calls.m_data[chambers[0].X, chambers[0].Y]);
                Assert.Equal(0, confidences.m_data[chambers[0].X, chambers[0].Y]);
                // Confidence 90 passes, so the second chamber keeps XX and 90.
                Assert.Equal((int)SNP_Call.XX, calls.m_data[chambers[1].X, chambers[1].Y]);
                Assert.Equal(90, confidences.m_data[chambers[1].X, chambers[1].Y]);
            }
        }

        [Fact]
        public void ChamberThatMovesBetweenShotsScoresLowOnLocationConsistency()
        {
            // No ChipRun is set; this algorithm is given only the box data.
            Algorithm.chamberFinder = new ChamberFinder { m_chiprunWrapper = new ChipRunWrapper(), m_iNumShoots = 4, m_iNumColors = 2, m_iNumXWells = 2, m_iNumYWells = 1 };
            // chamber 0 is found at x = 100 in every shot, chamber 1 jumps between x = 100 and 104
            C2D2DBoxData boxes = Data(new C2D2DBoxData(new ArrayList { 2, 1, 4, 2 }));
            for (int shot = 0; shot < 4; shot++)
                for (int c = 0; c < 2; c++)
                {
                    boxes.m_data[shot, c] = Data(new C2DBoxData(new ArrayList { 2, 1 }));
                    for (int x = 0; x < 2; x++)
                        boxes.m_data[shot, c].m_data[x, 0] = new CBoxData { bwellfound = true, wellx = (ushort)(x == 1 && shot % 2 == 1 ? 104 : 100), welly = 50 };
                }
            C1D2DDouble quality = Data(new C1D2DDouble(new ArrayList { 2, 1, 1, 2 }));
            ArrayList output = new ArrayList { quality };
            // deviations from the fitted line below 1 pixel score 1, above 2 pixels score 0
            Assert.Equal(eAnalysisERROR.Success, Algorithm.ExcuteAlgorithm("Quality_ChamberLocationConsistency", new ArrayList { boxes }, ref output, new ArrayList { 1.0, 2.0, 0, -1 }));
            // quality.m_data[1] is the FAM colour; the steady chamber scores 1 and the jumping one
            // 0.
            Assert.Equal(1.0, quality.m_data[1].m_data[0, 0]);
            Assert.Equal(0.0, quality.m_data[1].m_data[1, 0]);
        }
    }
}
