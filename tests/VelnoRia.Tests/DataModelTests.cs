/*
 * Exercises the data model: shipped chip and chemistry definitions, run-information and run-file
 * round trips, protocol time estimates, chip usage tracking, the XML library, the quencher and dye
 * editing, system calibration files, surface fits and the mapping of chamber inlets to image
 * positions. Protocol builds a three-segment protocol, a hold, a 40-cycle PCR segment whose anneal
 * captures an image, and a cool, which two tests share. Files go to temporary paths deleted in
 * finally. The editing tests point ApplicationFolderPath at temporary copies of the shipped files
 * and restore it afterwards; the culture test also restores the current culture and the static
 * chemistry arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Pelmemex.Common.Seldenor.Tools.Xml;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AcquisitionDataType;
using Pelmemex.VelnoRia.DataModel.AnalysisDataType;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.DataModel.SystemCalibrations;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;
using Pelmemex.VelnoRia.UIControls.DyeQuencherProbeEditor;
using Xunit;

namespace VelnoRia.Tests
{
    public class DataModelTests
    {
        /// <summary>
        /// Hold 95 °C for 600 s, then 40 repeats of 95 °C for 15 s and 60 °C for 60 s with an image
        /// at the anneal, then 45 °C for 30 s.
        /// </summary>
        private static ProtocolModelTemplate Protocol()
        {
            ProtocolModelTemplate model = new ProtocolModelTemplate();
            ProtocolSegmentTemplate hold = new ProtocolSegmentTemplate { Name = "Hot start" };
            hold.Slices.Add(new ProtocolSliceTemplate { Name = "Hold", Temperature = 95, Duration = 600 });
            ProtocolSegmentTemplate pcr = new ProtocolSegmentTemplate { Name = "PCR", PCRCycle = true, Repeat = 40 };
            pcr.Slices.Add(new ProtocolSliceTemplate { Name = "Denature", Temperature = 95, Duration = 15 });
            pcr.Slices.Add(new ProtocolSliceTemplate { Name = "Anneal", Temperature = 60, Duration = 60, CaptureImage = true });
            ProtocolSegmentTemplate cool = new ProtocolSegmentTemplate { Name = "Cool" };
            cool.Slices.Add(new ProtocolSliceTemplate { Name = "Cool", Temperature = 45, Duration = 30 });
            model.Segments.Add(hold);
            model.Segments.Add(pcr);
            model.Segments.Add(cool);
            return model;
        }

        [Fact]
        public void ShippedChipDefinitionsAndChemistryLoad()
        {
            // The paths are resolved first so the shipped definitions are read from the
            // application's folders.
            XML_FILE_PATH.InitAppDirectories();
            Assert.True(new VelnoRiaChip().RetrieveChipDefinitions());
            ChipDefinition found = null;
            // Each chip is selected in turn and the one with the given manufacture ID is kept; the
            // selection is left at the last chip.
            for (int i = 0; i < VelnoRiaChip.NumOfChips; i++)
            {
                VelnoRiaChip.CurrentSelectedChipIndex = i;
                if (VelnoRiaChip.CurrestSelectedChip.IsMyManufactureID("1130107033"))
                    found = VelnoRiaChip.CurrestSelectedChip;
            }
            Assert.NotNull(found);
            // Looking the chip up by its type must return the very same definition object.
            Assert.Same(found, VelnoRiaChip.GetChipDef(found.Type));
            Assert.True(found.CamberInformation.TotalNumberOfChambers > 0);

            Assert.True(AppDataCollection.GetSingleton().RetrievePreDefinedAppData(true));
            Assert.Contains(ChemistryData.DyeArray, d => d.bCanBeUsedAsPassiveReference);
            // Each probe's reporter dye must be one of the loaded dyes.
            Assert.All(ChemistryData.ProbeTypeArray, p => Assert.Contains(p.ReporterDye, ChemistryData.DyeArray));
        }

        [Fact]
        public void ChipRunInformationRoundTrip()
        {
            Dye rox = new Dye { Name = "ROX" };
            ProbeType fam = new ProbeType { Name = "FAM-MGB" }, vic = new ProbeType { Name = "VIC-MGB" };
            // Only the second block is active, and the run starts at segment 1, repeat 7.
            ChipRunInformation info = new ChipRunInformation
            {
                Name = "Run 1", Application = VelnoRiaApplications.GE, Protocol = Protocol(), ReferenceDye = rox,
                ReferenceDyeExposure = 1.12m, Path = "/tmp/run", Recover = true, ActiveBlocks = new[] { false, true },
                StartLocation = new ProtocolLocation { OriginalProtocolSegmentIndex = 1, OriginalProtocolRepeat = 7 },
                GenotypeSetup = new GenoTypeLabelingSetup { Allele1ProbeType = "FAM-MGB" },
            };
            info.Probes.Add(vic);
            // Exposures are keyed by the probe object, so the lookup after loading only works if
            // Load resolves names to the instances passed in.
            info.ProbesExposure[vic] = 2.5m;
            string file = Path.GetTempFileName();
            try
            {
                info.Save(file);
                // Load resolves names against the dyes and probes passed in: the reference dye is
                // the same rox object, and only vic comes back although fam is also offered.
                ChipRunInformation back = ChipRunInformation.Load(file, new[] { rox }, new[] { fam, vic });
                Assert.Equal("Run 1", back.Name);
                // The run was saved as GE with a genotype setup, and Genotyping is what Load is
                // expected to return.
                Assert.Equal(VelnoRiaApplications.Genotyping, back.Application);
                Assert.Same(rox, back.ReferenceDye);
                Assert.Equal(new[] { vic }, back.Probes);
                Assert.Equal(2.5m, back.ProbesExposure[vic]);
                Assert.Equal(7, back.StartLocation.Value.OriginalProtocolRepeat);
                // ActiveBlocks { false, true } gives 1, the index of the first active block.
                Assert.Equal(1, back.FirstActiveBlocks);
                Assert.Equal(3, back.Protocol.Segments.Count);
                Assert.Equal(info.Protocol.GetEstimatedProtocolTime(), back.Protocol.GetEstimatedProtocolTime());
                Assert.Equal("FAM-MGB", back.GenotypeSetup.Allele1ProbeType);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ProtocolTemplateEstimatesItsRemainingTime()
        {
            ProtocolModelTemplate model = Protocol();
            Assert.True(model.ConstrainedModel);
            Assert.True(model.IsForRealTimeQPCR());
            // 40 image sets, one per PCR repeat, from the single capturing slice.
            Assert.Equal(40, model.GetNumberOfImageSets());
            // 38 cycles of 100 s left, then the ramp 60 -> 45 (10 s at 1.5 degrees/s) and the 30 s hold.
            Assert.Equal(38 * 100 + 10 + 30, model.GetEstimatedProtocolRemainingTime(2, TimeSpan.FromSeconds(100)), 6);
            // The compensated model expands the PCR segment into 40 × 2 = 80 slices, so slice 79
            // is the anneal of the last cycle, whose zero-based cycle and original repeat are both
            // 39.
            ProtocolModelTemplate run = ProtocolModelTranslator.CompensateModel(model);
            ProtocolSliceTemplate last = (ProtocolSliceTemplate)((ProtocolSegmentTemplate)run.Segments[1]).Slices[79];
            Assert.Equal(39, last.PCRCycleIndex);
            Assert.Equal(39, last.ProtocolLocation.OriginalProtocolRepeat);
        }

        [Fact]
        public void ChipUsageIsRecordedAndRemainingDaysCounted()
        {
            // The tracking file is pointed to through the registry setting, which RegistryKept
            // holds for the duration of the test.
            string file = Path.Combine(Path.GetTempPath(), "usage-" + Guid.NewGuid().ToString("N") + ".xml");
            using var kept = RegistryKept.ProgramSettings();
            try
            {
                Assert.True(new ChipUsageDB().SaveAs(file));
                RegistryAccess.SetValue(RegistryAccess.FlexArrayUsageTrackingFileName, file);
                string[] names = { "A1", "A2", "A3" };
                // The first use, 10 days ago, marks A1; the second, now, marks A2. The combined
                // usage is true, true, false, and 30 - 10 = 20 days remain, counted from the first
                // use.
                ChipUsageDB.UpdateChipUsage("1130107033", new[] { true, false, false }, names, DateTime.Now.AddDays(-10), 30);
                ChipUsageDB.UpdateChipUsage("1130107033", new[] { false, true, false }, names, DateTime.Now, 30);
                Assert.Equal(new[] { true, true, false }, ChipUsageDB.GetChipUsage("1130107033"));
                Assert.Equal(20, ChipUsageDB.GetChipRemainingUseDays("1130107033", 30));
                // A barcode with no recorded use keeps the full 30 days.
                Assert.Equal(30, ChipUsageDB.GetChipRemainingUseDays("9990000000", 30));
                string[] row = Assert.Single(ChipUsageDB.Open(file).GetDisplayList(true));
                // The single display row holds the barcode, the unused inlet A3 and the used
                // inlets A1,A2.
                Assert.Equal(new[] { "1130107033", "A3", "A1,A2" }, new[] { row[0], row[1], row[2] });
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void XmlLibraryWritesAndReadsADocument()
        {
            GXDFile xml = new GXDFile();
            // Passing true creates each missing element on the way down; the read below passes
            // false.
            GXDElement dye = xml.GetElement("AppData_XML", true).GetElement("Dyes", true).GetElement("Dye1", true);
            dye.SetAttribute("Name", "FAM", true);
            dye.SetAttribute("EmissionFilterWaveLength", "525", true);
            string file = Path.GetTempFileName();
            try
            {
                xml.WriteFile(file);
                GXDFile back = new GXDFile();
                back.ReadFile(file);
                GXDElement read = back.GetElement("AppData_XML", false).GetElement("Dyes", false).GetElement("Dye1", false);
                Assert.Equal("FAM", read.GetAttributeValueAsString("Name"));
                // The attribute is written as a string and read back as an integer.
                Assert.Equal(525, read.GetAttributeValueAsInt("EmissionFilterWaveLength"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void QuencherEditorAddsAQuencherThatIsSavedAndReadBack()
        {
            // The editor works on copies of the shipped chemistry file and system file (its filters).
            string appData = XML_FILE_PATH.strAppDataXmlfile, system = XML_FILE_PATH.strSystemXmlFile, oldFolder = DATA_FILE_PATH.ApplicationFolderPath;
            DATA_FILE_PATH.ApplicationFolderPath = Path.Combine(Path.GetTempPath(), "quencher" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(XML_FILE_PATH.AppDataPath);
            Directory.CreateDirectory(XML_FILE_PATH.ConfigPrefixPath);
            File.Copy(appData, XML_FILE_PATH.strAppDataXmlfile);
            File.Copy(system, XML_FILE_PATH.strSystemXmlFile);
            try
            {
                using (Form form = new Form())
                {
                    QuencherEditor editor = new QuencherEditor { Dock = DockStyle.Fill };
                    form.Controls.Add(editor);
                    form.Show();
                    // Saving rewrites dyes and probes too, so the host loads all four.
                    editor.AppData.LoadFilterDefinitions();
                    editor.AppData.LoadDyeDefinitions();
                    editor.AppData.LoadQuencherDefinitions();
                    editor.AppData.LoadProbeDefinitions();
                    editor.RefreshData();
                    ((Button)editor.Controls.Find("buttonAddDye", true)[0]).PerformClick();
                    editor.Controls.Find("textBoxDyeName", true)[0].Text = "BHQ-1";
                    // After the name is typed, the private textBoxDyeName_Validated handler is
                    // invoked directly with a null sender, and only then is Modified checked.
                    typeof(QuencherEditor).GetMethod("textBoxDyeName_Validated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { null, EventArgs.Empty });
                    Assert.True(editor.Modified);
                    Assert.True(editor.AppData.SaveXMLFile());
                }
                AppDataXML back = new AppDataXML();
                back.LoadQuencherDefinitions();
                back.LoadProbeDefinitions();
                // The new quencher is appended after the shipped MGB-NFQ with an emission
                // wavelength of 400, and the two probes are kept.
                Assert.Equal(new[] { "MGB-NFQ", "BHQ-1" }, back.Quenchers.Select(q => q.Name));
                Assert.Equal(400, back.Quenchers[1].EmissionWaveLength);
                Assert.Equal(2, back.Probes.Length);
            }
            finally
            {
                Directory.Delete(DATA_FILE_PATH.ApplicationFolderPath, true);
                DATA_FILE_PATH.ApplicationFolderPath = oldFolder;
            }
        }

        [Fact]
        public void DyeSettingsSavedUnderACommaCultureAreReadBackByTheEditorAndTheProgram()
        {
            // The editor saves a copy of the shipped chemistry file where the decimal separator is a comma.
            string appData = XML_FILE_PATH.strAppDataXmlfile, oldFolder = DATA_FILE_PATH.ApplicationFolderPath;
            DATA_FILE_PATH.ApplicationFolderPath = Path.Combine(Path.GetTempPath(), "dyes" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(XML_FILE_PATH.AppDataPath);
            File.Copy(appData, XML_FILE_PATH.strAppDataXmlfile);
            // The culture and the static dye and probe arrays are kept, since the program's reader
            // below replaces those arrays.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            Dye[] dyes = ChemistryData.DyeArray;
            ProbeType[] probes = ChemistryData.ProbeTypeArray;
            try
            {
                // Under de-DE the decimal separator is a comma, so each value below has a
                // fractional part of .5 that a wrong separator would lose or misread.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                AppDataXML data = new AppDataXML();
                data.LoadDyeDefinitions();
                data.LoadQuencherDefinitions();
                data.LoadProbeDefinitions();
                data.Dyes[1].ExposureRatio60To20 = 1.5;
                data.Dyes[1].EmissionFilterWaveLength = 525.5;
                data.Quenchers[0].EmissionWaveLength = 580.5;
                data.Probes[0].Exposure.dDefaultExposureTime = 2.5;
                data.AutoExposure.dDefaultExposureTime = 0.5;
                Assert.True(data.SaveXMLFile());

                AppDataXML back = new AppDataXML();   // the editor, still where the comma is the separator
                back.LoadDyeDefinitions();
                back.LoadQuencherDefinitions();
                back.LoadProbeDefinitions();
                Assert.Equal(1.5, back.Dyes[1].ExposureRatio60To20);
                Assert.Equal(525.5, back.Dyes[1].EmissionFilterWaveLength);
                Assert.Equal(580.5, back.Quenchers[0].EmissionWaveLength);
                Assert.Equal(2.5, back.Probes[0].Exposure.dDefaultExposureTime);
                Assert.Equal(0.5, back.AutoExposure.dDefaultExposureTime);

                Assert.True(AppDataCollection.GetSingleton().RetrievePreDefinedAppData(true));   // the program's reader
                Assert.Equal(1.5, ChemistryData.DyeArray[1].d60To20ExposureRatio);
                Assert.Equal(525.5, ChemistryData.DyeArray[1].dEmissionFilterWaveLength);
                // The auto-exposure default saved above, 0.5, is read back as the dye's
                // passive-reference default exposure.
                Assert.Equal(0.5, ChemistryData.DyeArray[1].dPassiveReferenceDefaultExposureTime);
                Assert.Equal(2.5, ChemistryData.ProbeTypeArray[0].dDefaultExposureTime);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                ChemistryData.DyeArray = dyes;
                ChemistryData.ProbeTypeArray = probes;
                Directory.Delete(DATA_FILE_PATH.ApplicationFolderPath, true);
                DATA_FILE_PATH.ApplicationFolderPath = oldFolder;
            }
        }

        [Fact]
        public void ChipRunSavedAndOpenedKeepsItsImagesAndApplicationData()
        {
            Dye rox = new Dye { Name = "ROX" };
            ChipRun run = new ChipRun { Name = "Run 1", Barcode = "1130107033", ApplicationType = VelnoRiaApplications.GE, PassiveReferenceDye = rox };
            run.ApplicationData = new GenoTypeLabelingSetup { Allele1ProbeType = "FAM-MGB" };
            run.sampleContainer.Samples.Add(new Sample { Name = "S1" });
            for (int i = 0; i < 3; i++)
                run.ImageDataArrayList.Add(new BMImage { DyeUsed = rox, DataIndex = i, DoseMeterReading = 100 + i });
            run.CalculateNormalizedDoseMeterValues();
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(ChipRun.SaveAs(run, file));
                run.CloseFile();
                ChipRun back = ChipRun.Open(file, true);
                back.CloseFile();
                Assert.Equal(3, back.iNumOfImageData);
                Assert.Equal(102, ((BMImage)back.ImageDataArrayList[2]).DoseMeterReading);
                // The mean dose is (100 + 101 + 102) / 3 = 101, so image 2 normalizes to 102 /
                // 101.
                Assert.Equal(102 / 101.0, back.FindBMImageFromDyeAndIndex("ROX", 2).NormalizedDoseMeterReading, 9);
                Assert.Equal("ROX", ((BMImage)back.ImageDataArrayList[2]).DyeUsed.Name);
                Assert.Equal("FAM-MGB", ((GenoTypeLabelingSetup)back.ApplicationData).Allele1ProbeType);
                // Inlets are numbered from 1, so inlet 1 is the first sample.
                Assert.Equal("S1", back.GetSampleByInlet(1).Name);
                // Opening with false gives a template: the image count is kept but no images are
                // loaded.
                ChipRun template = ChipRun.Open(file, false);
                template.CloseFile();
                Assert.Empty(template.ImageDataArrayList);
                Assert.Equal(3, template.iNumOfImageData);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SystemCalibrationsOfARunAreReadButAFileOfAnotherTypeIsNot()
        {
            string run = Path.Combine(Path.GetTempPath(), "velnoria-run-" + Guid.NewGuid().ToString("N"));
            // The calibration file is placed under the run folder's Data subfolder, named after
            // the system ID, where GetMySystemDB looks for it.
            string file = Path.Combine(run, "Data", "SYS1.scfdb");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            try
            {
                SystemCalibrationDB db = new SystemCalibrationDB("SYS1", new Rectangle(0, 0, 10, 10));
                db.Add(new List<GainAtColor> { new GainAtColor(2, 2, new Dye { Name = "ROX" }) { Barcode = "1130107033" } });
                Assert.True(OpticalUniformityCorrection.SaveCals(file, db));
                SystemCalibrationDB back = OpticalUniformityCorrection.GetMySystemDB(run, "SYS1");
                Assert.Equal("1130107033", back.lCals[0].Barcode);
                Assert.Equal("ROX", back.lCals[0].DyeName);

                // The same file name holding a plain Hashtable saves, but OpenCals returns null
                // for it.
                Assert.True(OpticalUniformityCorrection.SaveCals(file, new Hashtable { { "SystemID", "SYS1" } }));
                Assert.Null(OpticalUniformityCorrection.OpenCals(file));
            }
            finally
            {
                Directory.Delete(run, true);
            }
        }

        [Fact]
        public void SurfaceFitsReproduceAKnownSurface()
        {
            int w = 1000, h = 800, n = 7;
            double[,] ratio = new double[n, n];
            int[,,] coords = new int[n, n, 2];
            // A quadratic in x and y with a cross term, which a second-order polynomial surface
            // can match exactly.
            Func<double, double, double> f = (x, y) => 1 + 0.2 * x / w - 0.3 * (y / h) * (y / h) + 0.1 * x * y / (w * h);
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    // The nodes run from x = 100 to 880 in steps of 130 and from y = 50 to 710 in
                    // steps of 110.
                    coords[i, j, 0] = 100 + i * 130;
                    coords[i, j, 1] = 50 + j * 110;
                    ratio[i, j] = f(coords[i, j, 0], coords[i, j, 1]);
                }
            // The centre node is NaN; both fits must still reproduce f at interior points to six
            // decimals.
            ratio[3, 3] = double.NaN;
            foreach (SurfaceType type in new[] { SurfaceType.Poly2D, SurfaceType.Poly2D_3 })
            {
                SurfaceModel model = new SurfaceModel(w, h, ref ratio, ref coords, CalculationType.SpecifyNodalValue, type);
                Assert.Equal(f(333, 444), model.Calc(333, 444), 6);
                Assert.Equal(f(500, 400), model.Calc(500, 400), 6);
            }
        }

        [Fact]
        public void BicubicSurfaceOfEqualControlValuesIsFlat()
        {
            // All 16 control values are 2, so the surface is 2 at any pixel.
            double[] u = Enumerable.Repeat(2.0, 16).ToArray();
            Assert.Equal(2.0, new BicubicSurface(u).CalculateValueFromImagePixelCoordinates(500, 400, 1000, 800), 5);
        }

        [Fact]
        public void NodeMapOfMoreColumnsThanRowsNumbersEveryNode()
        {
            foreach (int nen in new[] { 4, 9 })
            {
                NodeMap map = new NodeMap(1, 2, nen);
                // Every global node number from 0 to NumberOfNodes - 1 must appear; Distinct
                // counts shared nodes once.
                Assert.Equal(Enumerable.Range(0, map.NumberOfNodes), map.LocalToGlobal.Cast<int>().Distinct().OrderBy(i => i));
            }
        }

        [Fact]
        public void SystemCalibrationFitsGainAndOffsetPerChamber()
        {
            Dye rox = new Dye { Name = "ROX", dExcitationFilterWaveLength = 580, dEmissionFilterWaveLength = 645 };
            Dye fam = new Dye { Name = "FAM", dExcitationFilterWaveLength = 485, dEmissionFilterWaveLength = 525 };
            ChipDefinition chip = new ChipDefinition();
            chip.sampleContainer.iNumberOfWells = 2;
            chip.reagentContainer.iNumberOfWells = 3;
            chip.CamberInformation.ChamberSize = new ChipDefinition.Dimension { dX = 100, dY = 100 };
            ChipRun run = new ChipRun { Barcode = "1130107033", chipDefinition = chip, PassiveReferenceDye = rox, probeTypeArray = new[] { new ProbeType { Name = "FAM-MGB", ReporterDye = fam } } };
            run.CCDCamera = new CameraBase();
            run.CCDCamera.PixelResolution.X = run.CCDCamera.PixelResolution.Y = 10;
            int scans = 4, colors = 2, xn = 3, yn = 2;   // reagents along x (MatrixColumn)
            C2D2DBoxData data = new C2D2DBoxData(new ArrayList { xn, yn, scans, colors });
            data.Init();
            for (int s = 0; s < scans; s++)
                for (int c = 0; c < colors; c++)
                {
                    // The largest reading is (1 + 2 + 2) * (1000 + 300 + 7) + 50 = 6585, which
                    // fits in the ushort average.
                    double dose = 1000 + 100 * s + 7 * c;
                    run.ImageDataArrayList.Add(new BMImage { DyeUsed = c == 0 ? rox : fam, DoseMeterReading = dose });
                    data.m_data[s, c] = new C2DBoxData(new ArrayList { xn, yn });
                    data.m_data[s, c].Init();
                    for (int x = 0; x < xn; x++)
                        for (int y = 0; y < yn; y++)
                            data.m_data[s, c].m_data[x, y] = new CBoxData { ave = (ushort)((1 + x + 2 * y) * dose + 50 * c), wellx = (ushort)(10 * x), welly = (ushort)(10 * y) };
                }
            List<GainAtColor> chipCals = new List<GainAtColor>();
            foreach (Dye d in new[] { rox, fam })
            {
                GainAtColor g = new GainAtColor(xn, yn, d) { Barcode = run.Barcode };
                // Chip calibrations of 1 at every chamber, so the fitted gains come only from the
                // box data.
                for (int x = 0; x < xn; x++) for (int y = 0; y < yn; y++) g.gains[x, y] = 1;
                chipCals.Add(g);
            }
            List<GainAtColor> cals = new OpticalUniformityCorrection().GetSystemCalibration(run, data, chipCals);
            Assert.Equal(2, cals.Count);
            // gains 1 + x + 2y normalised to their mean 3, offsets 50 for FAM, locations in the chamber centre
            Assert.Equal(5.0 / 3, cals[1].gains[2, 1], 6);
            Assert.Equal(50, cals[1].offsets[1, 0], 6);
            // Column 2's well x is 20, and the expected location is 5 beyond it.
            Assert.Equal(20 + 5, cals[0].x_loc[2, 1], 6);
        }

        [Fact]
        public void InletsMapToImagePositionsWithTheCameraRotation()
        {
            ChipDefinition chip = new ChipDefinition();
            chip.sampleContainer.iNumberOfWells = 4;
            chip.reagentContainer.iNumberOfWells = 3;
            chip.CamberInformation.NumOfChambersPerBlock = new Point(3, 4);   // reagents along x (MatrixColumn)
            ChipRun run = new ChipRun { chipDefinition = chip, CCDCamera = new CameraBase() };
            int column, row;
            // Inlet (1, 1) is the first chamber, image position (0, 0).
            Assert.True(run.ChamberInletIndexToImageIndex(1, 1, out column, out row));
            Assert.Equal(new Point(0, 0), new Point(column, row));
            run = new ChipRun { chipDefinition = chip, CCDCamera = new CameraBase { ImageRotationRelatedToChipDefinition = 180 } };
            // Read as column 1, row 0 before rotation, 180 degrees on a 3 by 4 block maps it to (3
            // - 1 - 1, 4 - 1 - 0) = (1, 3).
            Assert.True(run.ChamberInletIndexToImageIndex(1, 2, out column, out row));
            Assert.Equal(new Point(1, 3), new Point(column, row));
            // An inlet of 5 is beyond the four sample wells, so the mapping fails.
            Assert.False(run.ChamberInletIndexToImageIndex(5, 1, out column, out row));
        }
    }
}
