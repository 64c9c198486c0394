/*
 * Checks clustering and scoring code on small synthetic sets whose grouping is known, plus the
 * TIFF reading and writing of BMImage. The algorithms covered are Bayesian hierarchical
 * clustering, the CNV ddCt fit with Gaussian and Student components, curve bottom-up clustering,
 * k-means on polar angles and the Ct curve quality metric. All random data comes from one shared
 * Random with seed 1, through Noise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CNVddCtClusteringAlgorithms;
using DotNetMatrix;
using Pelmemex.VelnoRia.AnalysisEngine.HierarchicalClusteringAlgorithm;
using Pelmemex.VelnoRia.Common.ImagingProcessing;
using Pelmemex.VelnoRia.DataModel.Images;
using Xunit;

namespace VelnoRia.Tests
{
    public class AnalysisTypesTests
    {
        private static readonly Random rnd = new Random(1);

        /// <summary>
        /// Returns a uniform value in [-s/2, s/2), so Noise(0.2) moves a value by less than 0.1.
        /// </summary>
        private static double Noise(double s) { return (rnd.NextDouble() - 0.5) * s; }

        [Fact]
        public void BayesianHierarchicalClusteringFindsTheTwoGroups()
        {
            // Eight points as the columns of a 2 x 8 matrix: points 0 to 3 lie near (0, 0) and 4
            // to 7 near (5, 5), each coordinate moved by less than 0.1.
            var X = new GeneralMatrix(2, 8);
            for (int i = 0; i < 8; i++)
            {
                X[0, i] = (i < 4 ? 0.0 : 5.0) + Noise(0.2);
                X[1, i] = (i < 4 ? 0.0 : 5.0) + Noise(0.2);
            }
            var clustering = new BayesianHierarchicalClustering(1.0, 2.0, 0.01,
                new List<GeneralMatrix> { new GeneralMatrix(2, 1) }, GeneralMatrix.Identity(2, 2).Multiply(0.01));
            clustering.Initialize(X, X);
            // Merge builds the tree, and its cluster top nodes must split the leaves into the two
            // groups.
            var root = (BayesianTreeNode)((IHierarchicalClustering)clustering).Merge(null);

            var groups = root.FindClusterTopTreeNodes().Select(n =>
            {
                var leaves = new List<TreeNode>();
                n.GetLeaves(leaves);
                // Leaf IDs are column numbers. Sorting within each group and across groups makes
                // the comparison independent of tree order.
                return string.Join(",", leaves.Select(l => int.Parse(l.ID)).OrderBy(i => i));
            }).OrderBy(s => s).ToList();
            Assert.Equal(new[] { "0,1,2,3", "4,5,6,7" }, groups);
        }

        [Theory]
        [InlineData(StatisticalDistributionType.Gaussian)]
        [InlineData(StatisticalDistributionType.Student)]
        public void CNVddCtFitCallsTwoKnownCopyNumbers(StatisticalDistributionType type)
        {
            // 12 ratios near 1 and 12 near 2, each within 0.15 of its centre.
            double[] data = Enumerable.Range(0, 24).Select(i => (i < 12 ? 1.0 : 2.0) + Noise(0.3)).ToArray();
            var algorithm = new CNVddCtClusteringAlgorithm(data, type);
            algorithm.Run();

            for (int i = 0; i < data.Length; i++)
            {
                int component = algorithm.MixtureModel.DataPoints[i].ClusterIndex;
                // ComponentIndexToClusterIDMap turns a fitted component into a copy number. It
                // must give 1 for the first 12 points and 2 for the rest.
                Assert.Equal(i < 12 ? 1 : 2, algorithm.ComponentIndexToClusterIDMap[component]);
            }
        }

        [Theory]
        [InlineData(StatisticalDistributionType.Gaussian)]
        [InlineData(StatisticalDistributionType.Student)]
        public void CNVddCtFitCallsCopyNumbersZeroAndOne(StatisticalDistributionType type)
        {
            // ratios about 0 and 1 only, and one about -2, which counts as copy number 0
            double[] data = Enumerable.Range(0, 24).Select(i => (i < 12 ? 0.0 : 1.0) + Noise(0.3)).Concat(new[] { -2.0 }).ToArray();
            var algorithm = new CNVddCtClusteringAlgorithm(data, type);
            algorithm.Run();

            for (int i = 0; i < data.Length; i++)
            {
                int component = algorithm.MixtureModel.DataPoints[i].ClusterIndex;
                // Index 24 is the -2 point, expected at copy number 0 together with the first 12.
                Assert.Equal(i >= 12 && i < 24 ? 1 : 0, algorithm.ComponentIndexToClusterIDMap[component]);
            }
        }

        [Fact]
        public void BottomUpClusteringMergesByTheCurrentDistances()
        {
            // once curves 1 and 2 have merged, curve 3 is nearer to them than curve 0 is
            double[][] curves = { new[] { 5.0, 0, 0, 0 }, new[] { 0, 0, 0, 10.0 }, new[] { 0, 0, 0, 12.0 }, new[] { 0, 0, 0, 22.5 }, new[] { 40.0, 0, 0, 0 } };
            int[] labels = new int[5];
            double[] confidences = new double[5];
            int numClusters;
            // Expected clusters are {0}, {1, 2, 3} and {4}. By Euclidean distance, curve 0 is 11.2
            // from curve 1 and curve 3 is 12.5 from it. But the mean of curves 1 and 2, (0, 0, 0,
            // 11), lies 12.1 from curve 0 and 11.5 from curve 3.
            Assert.True(Clustering.CurveBottomUpClustering(curves, ref labels, ref confidences, out numClusters, 0.9));

            Assert.Equal(3, numClusters);
            Assert.Equal(labels[1], labels[3]);
            Assert.NotEqual(labels[0], labels[1]);
        }

        [Fact]
        public void KMeansFindsTheThreeGenotypeCentres()
        {
            double[] angles = { 10.0, 45.0, 80.0 };
            var points = new double[48][];
            for (int i = 0; i < points.Length; i++)
            {
                // Points lie near the unit circle at 10, 45 and 80 degrees in turn, with the angle
                // jittered by under 2 degrees and the radius by under 0.05.
                double a = (angles[i % 3] + Noise(4.0)) * Math.PI / 180.0, r = 1.0 + Noise(0.1);
                points[i] = new[] { r * Math.Cos(a), r * Math.Sin(a) };
            }
            // After conversion, the first coordinate of each point and centre is compared with
            // angles in degrees by the asserts below.
            var cluster = new ClusterInfo { dataPoints = Clustering.ConvertToPolarCoordinates(points), numSpecifiedClusters = 3 };
            var kmeans = new kMeansClusteringAlgo { Cluster = cluster };
            kmeans.SetClusterCenters(null);
            kmeans.RunSeveralTimes(6);

            // The sorted centre angles must each lie within 2 degrees of 10, 45 and 80.
            double[] found = cluster.clusterCenters.Select(c => c[0]).OrderBy(a => a).ToArray();
            for (int k = 0; k < 3; k++)
            {
                Assert.InRange(found[k], angles[k] - 2.0, angles[k] + 2.0);
            }
            for (int i = 0; i < points.Length; i++)
            {
                // Each point's centre must be nearest the angle the point was drawn at.
                Assert.Equal(angles[i % 3], angles.OrderBy(a => Math.Abs(a - cluster.clusterCenters[cluster.pointLabels[i]][0])).First());
            }
        }

        [Fact]
        public void CtQualityScoresCleanCurveAboveNoisyCurve()
        {
            // A sigmoid over 40 cycles rising around cycle 22, with values from near 0 to near 1.
            double[] clean = Enumerable.Range(0, 40).Select(c => 1.0 / (1.0 + Math.Exp(-(c - 22) / 1.5))).ToArray();
            // (c * 7919) % 13 - 6 runs from -6 to 6, so each value moves by up to 0.18, the same
            // on every run.
            double[] noisy = clean.Select((v, c) => v + ((c * 7919) % 13 - 6) * 0.03).ToArray();
            var metric = new CtCurveQualityMetric();

            double cleanScore = metric.GetQualityMetric(clean);
            double noisyScore = metric.GetQualityMetric(noisy);

            Assert.True(cleanScore > 0.9, "clean " + cleanScore);
            Assert.True(noisyScore < cleanScore - 0.2, "noisy " + noisyScore);
        }
    
        [Fact]
        public void BMImageLoadsA16BitTiff()
        {
            // A 3 x 2 little-endian TIFF, 16 bits per sample, one sample, one uncompressed strip.
            ushort[] values = { 0, 1000, 65535, 42, 4095, 300 };
            // The TIFF header: II for little-endian, then 42, then the offset of the first
            // directory, byte 8.
            var bytes = new List<byte> { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 };
            // Each row is a tag, a type and a value. The strip offset 8 + 2 + 8 * 12 + 4 = 110
            // skips the header, the entry count, the eight 12-byte entries and the next-directory
            // link. The strip length is 6 values x 2 bytes = 12.
            int[,] tags = { { 256, 3, 3 }, { 257, 3, 2 }, { 258, 3, 16 }, { 259, 3, 1 }, { 262, 3, 1 }, { 273, 4, 8 + 2 + 8 * 12 + 4 }, { 277, 3, 1 }, { 279, 4, 12 } };
            bytes.AddRange(BitConverter.GetBytes((ushort)8));
            for (int i = 0; i < 8; i++)
            {
                bytes.AddRange(BitConverter.GetBytes((ushort)tags[i, 0]));
                bytes.AddRange(BitConverter.GetBytes((ushort)tags[i, 1]));
                bytes.AddRange(BitConverter.GetBytes(1));
                bytes.AddRange(BitConverter.GetBytes(tags[i, 2]));
            }
            // A next-directory offset of zero ends the directory list, so the pixel data starts
            // right after, at byte 110.
            bytes.AddRange(BitConverter.GetBytes(0));
            foreach (ushort v in values) bytes.AddRange(BitConverter.GetBytes(v));
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(path, bytes.ToArray());

            var image = new BMImage();
            Assert.True(image.LoadFromFile(path));
            Assert.Equal(new System.Drawing.Size(3, 2), image.size);
            Assert.Equal(values, (ushort[])image.PixelData);
            // A missing file returns false instead of throwing.
            Assert.False(image.LoadFromFile(path + ".missing"));

            // The image viewer's save: a crop written as TIFF reads back the same.
            image.CropImage(1, 0, 2, 2);
            Assert.True(image.SaveAs(path + ".tif"));
            var saved = new BMImage();
            Assert.True(saved.LoadFromFile(path + ".tif"));
            Assert.Equal(new System.Drawing.Size(2, 2), saved.size);
            Assert.Equal(new ushort[] { 1000, 65535, 4095, 300 }, (ushort[])saved.PixelData);
            System.IO.File.Delete(path + ".tif");

            // Any other image goes through System.Drawing.
            using (var bitmap = new System.Drawing.Bitmap(2, 1))
            {
                bitmap.SetPixel(0, 0, System.Drawing.Color.FromArgb(30, 60, 90));
                bitmap.SetPixel(1, 0, System.Drawing.Color.White);
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Tiff);
            }
            Assert.True(image.LoadFromFile(path));
            // The colour pixels come back as single values no higher than 255, not scaled up to 16
            // bits.
            Assert.Equal(new ushort[] { 60, 255 }, (ushort[])image.PixelData);
            System.IO.File.Delete(path);
        }
    }
}
