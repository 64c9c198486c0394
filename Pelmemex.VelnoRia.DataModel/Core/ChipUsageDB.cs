using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Pelmemex.VelnoRia.Common;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// Usage tracking of block-tracked chips: for each barcode, which blocks were run and when.
    /// The tracking file (plain XML) is the one named in the registry value
    /// FlexArrayUsageTrackingFileName; the static members read and update that file.
    /// </summary>
    [Serializable]
    public class ChipUsageDB
    {
        /// <summary>Usage of one chip.</summary>
        [Serializable]
        public class ChipUsage
        {
            public string Barcode = "";
            public string[] BlockNames = new string[0];
            public bool[] UsedBlocks = new bool[0];
            public DateTime[] AcquisitionTimes = new DateTime[0];
            public int ExpirationDays;
        }

        public List<ChipUsage> Chips = new List<ChipUsage>();

        public static ChipUsageDB Open(string fileName)
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    return (ChipUsageDB)new XmlSerializer(typeof(ChipUsageDB)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool SaveAs(string fileName)
        {
            try
            {
                using (FileStream stream = File.Create(fileName))
                {
                    new XmlSerializer(typeof(ChipUsageDB)).Serialize(stream, this);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private ChipUsage Find(string barcode)
        {
            return Chips.Find(c => c.Barcode == barcode);
        }

        /// <summary>
        /// One row per chip: barcode, blocks still available, blocks used, first use, last use and
        /// expiration date. With partialOnly, chips without an available block are left out.
        /// </summary>
        public IEnumerable<string[]> GetDisplayList(bool partialOnly)
        {
            List<string[]> rows = new List<string[]>();
            foreach (ChipUsage chip in Chips)
            {
                List<string> available = new List<string>(), used = new List<string>();
                DateTime first = DateTime.MaxValue, last = DateTime.MinValue;
                for (int i = 0; i < chip.BlockNames.Length; i++)
                {
                    if (i < chip.UsedBlocks.Length && chip.UsedBlocks[i])
                    {
                        used.Add(chip.BlockNames[i]);
                        if (chip.AcquisitionTimes[i] < first) first = chip.AcquisitionTimes[i];
                        if (chip.AcquisitionTimes[i] > last) last = chip.AcquisitionTimes[i];
                    }
                    else
                    {
                        available.Add(chip.BlockNames[i]);
                    }
                }
                if (partialOnly && available.Count == 0)
                {
                    continue;
                }
                bool any = used.Count > 0;
                rows.Add(new string[] { chip.Barcode, string.Join(",", available.ToArray()), string.Join(",", used.ToArray()),
                    any ? first.ToString() : "", any ? last.ToString() : "",
                    any ? first.AddDays(chip.ExpirationDays).ToShortDateString() : "" });
            }
            return rows;
        }

        private static string TrackingFileName()
        {
            string fileName;
            if (RegistryAccess.GetValue(RegistryAccess.FlexArrayUsageTrackingFileName, out fileName) && !string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            return null;
        }

        private static ChipUsage FindInTrackingFile(string barcode)
        {
            string fileName = TrackingFileName();
            ChipUsageDB db = fileName == null ? null : Open(fileName);
            return db == null ? null : db.Find(barcode);
        }

        /// <summary>Per block, whether an earlier run used it; null for a chip never tracked.</summary>
        public static bool[] GetChipUsage(string barcode)
        {
            ChipUsage chip = FindInTrackingFile(barcode);
            return chip == null ? null : chip.UsedBlocks;
        }

        /// <summary>Per block, when it was run; null for a chip never tracked.</summary>
        public static DateTime[] GetChipAcqTime(string barcode)
        {
            ChipUsage chip = FindInTrackingFile(barcode);
            return chip == null ? null : chip.AcquisitionTimes;
        }

        /// <summary>
        /// Whole days left before the chip expires, counted from its first run; negative once
        /// expired. A chip never run has all expirationDays left.
        /// </summary>
        public static int GetChipRemainingUseDays(string barcode, int expirationDays)
        {
            ChipUsage chip = FindInTrackingFile(barcode);
            DateTime first = DateTime.MaxValue;
            for (int i = 0; chip != null && i < chip.UsedBlocks.Length; i++)
            {
                if (chip.UsedBlocks[i] && chip.AcquisitionTimes[i] < first)
                {
                    first = chip.AcquisitionTimes[i];
                }
            }
            if (first == DateTime.MaxValue)
            {
                return expirationDays;
            }
            return expirationDays - (int)Math.Floor((DateTime.Now - first).TotalDays);
        }

        /// <summary>
        /// Marks the run's active blocks as used at startTime in the tracking file (created when the
        /// registry names a file that does not exist yet). Returns false without a tracking file.
        /// </summary>
        public static bool UpdateChipUsage(string barcode, bool[] activeBlocks, string[] blockNames, DateTime startTime, int expirationDays)
        {
            string fileName = TrackingFileName();
            if (fileName == null || activeBlocks == null)
            {
                return false;
            }
            ChipUsageDB db = (File.Exists(fileName) ? Open(fileName) : null) ?? new ChipUsageDB();
            ChipUsage chip = db.Find(barcode);
            if (chip == null)
            {
                chip = new ChipUsage();
                chip.Barcode = barcode;
                chip.BlockNames = blockNames;
                chip.UsedBlocks = new bool[blockNames.Length];
                chip.AcquisitionTimes = new DateTime[blockNames.Length];
                db.Chips.Add(chip);
            }
            chip.ExpirationDays = expirationDays;
            for (int i = 0; i < activeBlocks.Length && i < chip.UsedBlocks.Length; i++)
            {
                if (activeBlocks[i])
                {
                    chip.UsedBlocks[i] = true;
                    chip.AcquisitionTimes[i] = startTime;
                }
            }
            return db.SaveAs(fileName);
        }
    }
}
