using System;
using System.IO;
using Pelmemex.Common.Seldenor.Tools.Xml;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.DataModel;
using Pelmemex.VelnoRia.DataModel.AcquisitionDataType;
using Pelmemex.VelnoRia.DataModel.Protocol.Templates;
using Xunit;

namespace VelnoRia.Tests
{
    public class DataModelTests
    {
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
            XML_FILE_PATH.InitAppDirectories();
            Assert.True(new VelnoRiaChip().RetrieveChipDefinitions());
            ChipDefinition found = null;
            for (int i = 0; i < VelnoRiaChip.NumOfChips; i++)
            {
                VelnoRiaChip.CurrentSelectedChipIndex = i;
                if (VelnoRiaChip.CurrestSelectedChip.IsMyManufactureID("1130107033"))
                    found = VelnoRiaChip.CurrestSelectedChip;
            }
            Assert.NotNull(found);
            Assert.Same(found, VelnoRiaChip.GetChipDef(found.Type));
            Assert.True(found.CamberInformation.TotalNumberOfChambers > 0);

            Assert.True(AppDataCollection.GetSingleton().RetrievePreDefinedAppData(true));
            Assert.Contains(ChemistryData.DyeArray, d => d.bCanBeUsedAsPassiveReference);
            Assert.All(ChemistryData.ProbeTypeArray, p => Assert.Contains(p.ReporterDye, ChemistryData.DyeArray));
        }

        [Fact]
        public void ChipRunInformationRoundTrip()
        {
            Dye rox = new Dye { Name = "ROX" };
            ProbeType fam = new ProbeType { Name = "FAM-MGB" }, vic = new ProbeType { Name = "VIC-MGB" };
            ChipRunInformation info = new ChipRunInformation
            {
                Name = "Run 1", Application = VelnoRiaApplications.GE, Protocol = Protocol(), ReferenceDye = rox,
                ReferenceDyeExposure = 1.12m, Path = "/tmp/run", Recover = true, ActiveBlocks = new[] { false, true },
                StartLocation = new ProtocolLocation { OriginalProtocolSegmentIndex = 1, OriginalProtocolRepeat = 7 },
                GenotypeSetup = new GenoTypeLabelingSetup { Allele1ProbeType = "FAM-MGB" },
            };
            info.Probes.Add(vic);
            info.ProbesExposure[vic] = 2.5m;
            string file = Path.GetTempFileName();
            try
            {
                info.Save(file);
                ChipRunInformation back = ChipRunInformation.Load(file, new[] { rox }, new[] { fam, vic });
                Assert.Equal("Run 1", back.Name);
                Assert.Equal(VelnoRiaApplications.Genotyping, back.Application);
                Assert.Same(rox, back.ReferenceDye);
                Assert.Equal(new[] { vic }, back.Probes);
                Assert.Equal(2.5m, back.ProbesExposure[vic]);
                Assert.Equal(7, back.StartLocation.Value.OriginalProtocolRepeat);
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
            Assert.Equal(40, model.GetNumberOfImageSets());
            // 38 cycles of 100 s left, then the ramp 60 -> 45 (10 s at 1.5 degrees/s) and the 30 s hold.
            Assert.Equal(38 * 100 + 10 + 30, model.GetEstimatedProtocolRemainingTime(2, TimeSpan.FromSeconds(100)), 6);
            ProtocolModelTemplate run = ProtocolModelTranslator.CompensateModel(model);
            ProtocolSliceTemplate last = (ProtocolSliceTemplate)((ProtocolSegmentTemplate)run.Segments[1]).Slices[79];
            Assert.Equal(39, last.PCRCycleIndex);
            Assert.Equal(39, last.ProtocolLocation.OriginalProtocolRepeat);
        }

        [Fact]
        public void ChipUsageIsRecordedAndRemainingDaysCounted()
        {
            string file = Path.Combine(Path.GetTempPath(), "usage-" + Guid.NewGuid().ToString("N") + ".xml");
            string previous;
            RegistryAccess.GetValue(RegistryAccess.FlexArrayUsageTrackingFileName, out previous);
            try
            {
                Assert.True(new ChipUsageDB().SaveAs(file));
                RegistryAccess.SetValue(RegistryAccess.FlexArrayUsageTrackingFileName, file);
                string[] names = { "A1", "A2", "A3" };
                ChipUsageDB.UpdateChipUsage("1130107033", new[] { true, false, false }, names, DateTime.Now.AddDays(-10), 30);
                ChipUsageDB.UpdateChipUsage("1130107033", new[] { false, true, false }, names, DateTime.Now, 30);
                Assert.Equal(new[] { true, true, false }, ChipUsageDB.GetChipUsage("1130107033"));
                Assert.Equal(20, ChipUsageDB.GetChipRemainingUseDays("1130107033", 30));
                Assert.Equal(30, ChipUsageDB.GetChipRemainingUseDays("9990000000", 30));
                string[] row = Assert.Single(ChipUsageDB.Open(file).GetDisplayList(true));
                Assert.Equal(new[] { "1130107033", "A3", "A1,A2" }, new[] { row[0], row[1], row[2] });
            }
            finally
            {
                RegistryAccess.SetValue(RegistryAccess.FlexArrayUsageTrackingFileName, previous ?? "");
                File.Delete(file);
            }
        }

        [Fact]
        public void XmlLibraryWritesAndReadsADocument()
        {
            GXDFile xml = new GXDFile();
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
                Assert.Equal(525, read.GetAttributeValueAsInt("EmissionFilterWaveLength"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
