/*
 * Tests for loading the shipped system XML file into SystemConfigManager and SystemCamera:
 * defective pixel and area notation, the last-good copy written when the SystemID matches, refusal
 * of broken files, a retry after a failed read, calibration codes kept through XML serialization,
 * and the auto-focus and auto-exposure layer run on synthetic 16×16 images. Each test that
 * rewrites the shared XML file saves its text first and writes it back in a finally block, so
 * later tests read the shipped contents.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Pelmemex.VelnoRia.Common;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.DataModel.Images;
using Pelmemex.VelnoRia.Systems;
using Pelmemex.VelnoRia.Systems.SystemDataTypes;
using Xunit;

namespace VelnoRia.Tests
{
    public class SystemsTests
    {
        /// <summary>
        /// Side length of every synthetic image, giving 256 pixels.
        /// </summary>
        const int N = 16;

        /// <summary>
        /// Fills pixels row by row: index i becomes column i % N and row i / N, so i = 35 gives x =
        /// 3, y = 2. Each value is cast to ushort for 16 bits per colour plane.
        /// </summary>
        static BMImage Image(Func<int, int, int> pixel)
        {
            BMImage image = new BMImage();
            image.size = new Size(N, N);
            image.BitsPerColorPlane = 16;
            ushort[] pixels = new ushort[N * N];
            for (int i = 0; i < N * N; i++)
                pixels[i] = (ushort)pixel(i % N, i / N);
            image.PixelData = pixels;
            return image;
        }

        [Fact]
        public void ShippedSystemXmlLoadsAndLastGoodOneIsWritten()
        {
            // ReadSystemParameters returns 1 on success and -1 on failure throughout these tests.
            SystemConfigManager config = SystemConfigManager.GetSingleton();
            Assert.Equal(1, config.ReadSystemParameters());
            Assert.True(SystemConfigManager.SystemSimulation.bSystemSimulationOn);
            SystemCamera camera = SystemCamera.GetSingleton();
            Assert.Equal("Apogee", camera.ManufactureName);
            Assert.Equal(new Rectangle(0, 0, 1024, 1024), camera.ActiveArea);
            Assert.Equal(new[] { "CCDTemperature", "HeatSinkTemperature", "24V", "Vacuum" }, config.MonitorInputs.Select(m => m.Name));
            Assert.Equal(MonitorInputType.Current, config.MonitorInputs[2].Type);
            BarcodeReaderSerialPortConfig port = new BarcodeReaderSerialPortConfig();
            Assert.True(config.GetBarcodeSerialPortSetting(ref port));
            Assert.Equal("COM3", port.SerialPortName);
            Assert.Equal(StopBits.One, port.StopBits);
            // "(5,3)" is column 5, row 3; "[10:12,*]" rows 10 to 12 over every column.
            DefectivePixelInfo pixel = (DefectivePixelInfo)camera.DefectiveAreas[0];
            Assert.Equal(new[] { 5, 3 }, new[] { pixel.X, pixel.Y });
            DefectiveRectangleInfo area = (DefectiveRectangleInfo)camera.DefectiveAreas[1];
            // "[10:12,*]" on a sensor 1024 columns wide spans X from 0 to EndX 1023.
            Assert.Equal(new[] { 0, 10, 1023, 12 }, new[] { area.X, area.Y, area.EndX, area.EndY });

            // The copy is made when the header's SystemID names this machine.
            string file = XML_FILE_PATH.strSystemXmlFile, shipped = File.ReadAllText(file);
            // With the copy deleted first, its absence after a mismatching SystemID shows that no
            // copy was written.
            File.Delete(XML_FILE_PATH.strSystemXmlFile_LastGoodOne);
            Assert.False(config.IsSystemIDMatch());
            Assert.False(File.Exists(XML_FILE_PATH.strSystemXmlFile_LastGoodOne));
            try
            {
                // Putting this machine's name where the shipped file has "VELNORIA-SIM" makes the
                // SystemID match for a new manager.
                File.WriteAllText(file, shipped.Replace("VELNORIA-SIM", Environment.MachineName));
                SystemConfigManager onThisMachine = new SystemConfigManager();
                Assert.Equal(1, onThisMachine.ReadSystemParameters());
                Assert.True(onThisMachine.IsSystemIDMatch());
                // The last-good copy must match the file just read, character for character.
                Assert.Equal(File.ReadAllText(file), File.ReadAllText(XML_FILE_PATH.strSystemXmlFile_LastGoodOne));
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void DefectiveRowsAndColumnsSpanANonSquareSensor()
        {
            // The camera reads the shared configuration, which reads its file once; the test reads it again.
            string file = XML_FILE_PATH.strSystemXmlFile, shipped = File.ReadAllText(file);
            SystemConfigManager config = SystemConfigManager.GetSingleton();
            Assert.Equal(1, config.ReadSystemParameters());
            // Clearing this private flag makes the next ReadSystemParameters parse the file again
            // instead of keeping the values already read.
            var processed = typeof(SystemConfigManager).GetField("bSystemConfigProcessed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            try
            {
                // 1024 columns by 512 rows: rows 10 to 12 over every column, column 3 over every row
                File.WriteAllText(file, shipped.Replace("Size_Y=\"1024\"", "Size_Y=\"512\"").Replace("[10:12,*]", "[10:12,*];(3,start:end)"));
                processed.SetValue(config, false);
                Assert.Equal(1, config.ReadSystemParameters());
                SystemCamera camera = new SystemCamera();
                Assert.True(camera.RetrieveSystemCameraInfo());
                DefectiveRectangleInfo rows = (DefectiveRectangleInfo)camera.DefectiveAreas[1], column = (DefectiveRectangleInfo)camera.DefectiveAreas[2];
                Assert.Equal(new[] { 0, 10, 1023, 12 }, new[] { rows.X, rows.Y, rows.EndX, rows.EndY });
                // "(3,start:end)" becomes column 3 from row 0 to row 511, the last row of a
                // 512-row sensor.
                Assert.Equal(new[] { 3, 0, 3, 511 }, new[] { column.X, column.Y, column.EndX, column.EndY });
            }
            finally
            {
                File.WriteAllText(file, shipped);
                // Clearing the flag and reading again reloads the shipped values into the shared
                // configuration for other tests.
                processed.SetValue(config, false);
                config.ReadSystemParameters();
            }
        }

        [Fact]
        public void BrokenSystemXmlIsRefused()
        {
            string file = XML_FILE_PATH.strSystemXmlFile, shipped = File.ReadAllText(file);
            try
            {
                // Half the file is not well-formed XML; the second rewrite keeps the XML valid but
                // makes a Scale value non-numeric. Each must be rejected.
                File.WriteAllText(file, shipped.Substring(0, shipped.Length / 2));
                Assert.Equal(-1, new SystemConfigManager().ReadSystemParameters());
                File.WriteAllText(file, shipped.Replace("Name=\"24V\" Scale=\"3\"", "Name=\"24V\" Scale=\"three\""));
                Assert.Equal(-1, new SystemConfigManager().ReadSystemParameters());
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
            // An encoded copy goes to Cipher, which does not decode it.
            string xmx = Path.Combine(Path.GetTempPath(), "SystemsTests.xmx");
            File.WriteAllText(xmx, "encoded");
            Assert.False(new CXMLParser().ParseXMLFile(xmx, XML_FILE_PATH.strSystemXmlRoot));
        }

        [Fact]
        public void MonitorInputsAreReadOnceWhenAFailedReadIsRetried()
        {
            // Reads the shared configuration first and requires success before the chip
            // definitions folder is moved aside.
            Assert.Equal(1, SystemConfigManager.GetSingleton().ReadSystemParameters());
            string chips = XML_FILE_PATH.ChipDefinitionsPath;
            SystemConfigManager config = new SystemConfigManager();
            Directory.Move(chips, chips + ".aside");
            try
            {
                // With the chip definitions folder moved away, the read fails.
                Assert.Equal(-1, config.ReadSystemParameters());
            }
            finally
            {
                Directory.Move(chips + ".aside", chips);
            }
            Assert.Equal(1, config.ReadSystemParameters());
            // After the retry there must be 4 monitor inputs, not 8, so entries from the failed
            // attempt are not kept alongside the new ones.
            Assert.Equal(4, config.MonitorInputs.Count);
        }

        [Fact]
        public void CalibrationCodesSurviveTheXmlFileAndTellChangedFactors()
        {
            // The configuration is written with XmlSerializer and read back through Load; both
            // codes must match the original's. Changing one heater's B from 0.25 to 0.26 must
            // change them.
            var cal = Systems.SystemConfigManager.HardwareCalibrationConfiguration.CreateDefaultConfiguration();
            // 35.50m carries a trailing zero in its decimal scale, and the codes must still match
            // after the round trip.
            cal.ChipTemps = new[] { 10.0m, 35.50m, 60m, 95m };
            cal.HeaterCalibrations.Add(new Systems.SystemConfigManager.HeaterCalibration { Index = 1, B = 0.25m, C = -0.1m });
            string path = Path.Combine(Path.GetTempPath(), "SystemsTests-TCCal.xml");
            using (FileStream stream = File.Create(path))
                new System.Xml.Serialization.XmlSerializer(cal.GetType()).Serialize(stream, cal);
            var loaded = Systems.SystemConfigManager.HardwareCalibrationConfiguration.Load(path);
            Assert.Equal(new[] { cal.GetCode1(), cal.GetCode2() }, new[] { loaded.GetCode1(), loaded.GetCode2() });
            loaded.HeaterCalibrations[0].B = 0.26m;
            Assert.NotEqual(new[] { cal.GetCode1(), cal.GetCode2() }, new[] { loaded.GetCode1(), loaded.GetCode2() });
        }

        /// <summary>
        /// Four images: flat (no detail), a gentle ramp from 1500 to 2400, bars two columns wide
        /// alternating between 1000 and 3000, and those bars blurred by averaging neighbours (1000,
        /// 2000, 3000, 2000, …). The sharp bars, at index 2, must win.
        /// </summary>
        [Fact]
        public void FocusLayerPicksTheSharpestImage()
        {
            AutoExposureManagedLayer layer = new AutoExposureManagedLayer(N, N, 16, 0);
            Func<int, int, int> bars = (x, y) => (x / 2) % 2 == 0 ? 1000 : 3000;
            Assert.True(layer.InsertBMImageData(Image((x, y) => 2000)));
            Assert.True(layer.InsertBMImageData(Image((x, y) => 1500 + x * 60)));
            Assert.True(layer.InsertBMImageData(Image(bars)));
            Assert.True(layer.InsertBMImageData(Image((x, y) => (bars(x, y) + bars(x + 1, y)) / 2)));
            Assert.Equal(AutoFocuserManagedLayer.EAutoFocuserResults.eNoError, layer.RunBMImageStackAlgorithm());
            Assert.Equal(2, layer.GetBestFocusIndex());
        }

        /// <summary>
        /// The 8-bit image is refused and not counted, so the flat image is index 0 and the ramp,
        /// which has more detail, is index 1.
        /// </summary>
        [Fact]
        public void FocusLayerLeavesOutAnImageItRefuses()
        {
            AutoExposureManagedLayer layer = new AutoExposureManagedLayer(N, N, 16, 0);
            BMImage eightBit = Image((x, y) => (x / 2) % 2 == 0 ? 10 : 250);
            eightBit.BitsPerColorPlane = 8;
            Assert.False(layer.InsertBMImageData(eightBit));
            Assert.True(layer.InsertBMImageData(Image((x, y) => 2000)));
            Assert.True(layer.InsertBMImageData(Image((x, y) => 1500 + x * 60)));
            Assert.Equal(AutoFocuserManagedLayer.EAutoFocuserResults.eNoError, layer.RunBMImageStackAlgorithm());
            Assert.Equal(1, layer.GetBestFocusIndex());
        }

        /// <summary>
        /// At 1.0 s exposure, a level of 500 lies below the 1500 and 2500 passed in and stays
        /// pending. A level of 1800 lies between them and succeeds. The expected 4.0 equals 1.0 ×
        /// 2000 / 500, and it must exceed the time recommended for the brighter image.
        /// </summary>
        [Fact]
        public void ExposureLayerRecommendsLongerTimeForDarkerImage()
        {
            AutoExposureManagedLayer layer = new AutoExposureManagedLayer(N, N, 16, 0);
            layer.SetValidExposureTimeRange(0.05, 10);
            layer.BeginAutoExposureTesting();
            double forDark = 0, forBright = 0;
            Assert.Equal(AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Pending,
                layer.GetRecommendedExposureTime(Image((x, y) => 500), 1.0, false, 1500, 2000, 2500, false, ref forDark));
            Assert.Equal(AutoExposureManagedLayer.EAutoExposureStatusResults.eET_Success,
                layer.GetRecommendedExposureTime(Image((x, y) => 1800), 1.0, false, 1500, 2000, 2500, false, ref forBright));
            Assert.True(forDark > forBright);
            Assert.Equal(4.0, forDark, 6);
        }
    }
}
