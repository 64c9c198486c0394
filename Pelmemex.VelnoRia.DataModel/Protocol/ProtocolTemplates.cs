using System;
using System.Collections;
using System.Xml.Serialization;

namespace Pelmemex.VelnoRia.DataModel.Protocol.Templates
{
    /// <summary>
    /// Where a slice of an unrolled protocol comes from in the protocol as the user wrote it:
    /// segment index, repeat of that segment and slice index, all zero based.
    /// </summary>
    [Serializable]
    public struct ProtocolLocation
    {
        public int OriginalProtocolSegmentIndex;
        public int OriginalProtocolRepeat;
        public int OriginalProtocolSliceIndex;
    }

    /// <summary>
    /// One step of a thermal protocol: hold Temperature (degrees C) for Duration seconds, optionally
    /// capturing images at the end. A slice with TempIncrementEndSlice set steps its temperature
    /// from Temperature to that value over the repeats of its segment (a melting curve).
    /// </summary>
    [Serializable]
    public class ProtocolSliceTemplate
    {
        public string Name = "";
        public double Temperature;
        public int Duration;
        public int RampRate;
        public bool WaitToReachTemp = true;
        public bool CaptureImage;
        public double? TempIncrementEndSlice;
        [XmlIgnore]
        public int PCRCycleIndex = -1;
        [XmlIgnore]
        public ProtocolLocation ProtocolLocation;

        public ProtocolSliceTemplate Clone()
        {
            return (ProtocolSliceTemplate)MemberwiseClone();
        }
    }

    /// <summary>A group of slices run Repeat times; PCRCycle marks the amplification cycles.</summary>
    [Serializable]
    public class ProtocolSegmentTemplate
    {
        public string Name = "";
        public bool PCRCycle;
        public int Repeat = 1;
        [XmlArrayItem(typeof(ProtocolSliceTemplate))]
        public ArrayList Slices = new ArrayList();
    }

    /// <summary>
    /// A thermal protocol: segments of slices. Time estimates count the holds, temperature ramps
    /// (2.5 degrees C/s up, 1.5 down, as the instrument estimates them) and, for an expert time
    /// model, the image capture times.
    /// </summary>
    [Serializable]
    public class ProtocolModelTemplate
    {
        public const double HeatingRate = 2.5;
        public const double CoolingRate = 1.5;
        public const string ThermalMixName = "thermal mix";

        [XmlArrayItem(typeof(ProtocolSegmentTemplate))]
        public ArrayList Segments = new ArrayList();

        /// <summary>Capture times in seconds (first capture, later ones) counted by the estimates; 0 unless set by GetExpertTimeModel.</summary>
        public double CaptureTimeFirst;
        public double CaptureTimeRemaining;

        public ProtocolModelTemplate()
        {
        }

        /// <summary>Copies the model; the segment list is new, the segments are shared.</summary>
        public ProtocolModelTemplate(ProtocolModelTemplate model)
        {
            Segments = new ArrayList(model.Segments);
            CaptureTimeFirst = model.CaptureTimeFirst;
            CaptureTimeRemaining = model.CaptureTimeRemaining;
        }

        /// <summary>
        /// True when the amplification is one PCR segment of identical cycles, so the time of one
        /// cycle predicts the others (see GetEstimatedProtocolRemainingTime).
        /// </summary>
        [XmlIgnore]
        public bool ConstrainedModel
        {
            get
            {
                int pcrSegments = 0;
                foreach (ProtocolSegmentTemplate segment in Segments)
                {
                    if (segment.PCRCycle)
                    {
                        pcrSegments++;
                        foreach (ProtocolSliceTemplate slice in segment.Slices)
                        {
                            if (slice.TempIncrementEndSlice != null)
                            {
                                return false;
                            }
                        }
                    }
                }
                return pcrSegments == 1;
            }
        }

        /// <summary>The model with the given capture times (seconds) counted in its estimates.</summary>
        public ProtocolModelTemplate GetExpertTimeModel(double captureTimeFirst, double captureTimeRemaining)
        {
            ProtocolModelTemplate model = new ProtocolModelTemplate(this);
            model.CaptureTimeFirst = captureTimeFirst;
            model.CaptureTimeRemaining = captureTimeRemaining;
            return model;
        }

        /// <summary>Estimated run time in seconds of the whole protocol.</summary>
        public double GetEstimatedProtocolTime()
        {
            double? previous = null;
            int captures = 0;
            return EstimateSegments(0, ref previous, ref captures);
        }

        /// <summary>
        /// For a constrained model: the time left in seconds once PCR cycle currentPCRCycle (zero
        /// based) starts, the cycles left taking cycleDuration each, plus the estimate of the
        /// segments after the PCR segment. 0 for other models.
        /// </summary>
        public double GetEstimatedProtocolRemainingTime(int currentPCRCycle, TimeSpan cycleDuration)
        {
            if (!ConstrainedModel)
            {
                return 0;
            }
            int pcrIndex = 0;
            while (!((ProtocolSegmentTemplate)Segments[pcrIndex]).PCRCycle)
            {
                pcrIndex++;
            }
            ProtocolSegmentTemplate pcr = (ProtocolSegmentTemplate)Segments[pcrIndex];
            int cyclesLeft = Math.Max(0, pcr.Repeat - currentPCRCycle);
            double? previous = ((ProtocolSliceTemplate)pcr.Slices[pcr.Slices.Count - 1]).Temperature;
            int captures = 1;
            return cyclesLeft * cycleDuration.TotalSeconds + EstimateSegments(pcrIndex + 1, ref previous, ref captures);
        }

        private double EstimateSegments(int firstSegment, ref double? previousTemperature, ref int captures)
        {
            double total = 0;
            for (int i = firstSegment; i < Segments.Count; i++)
            {
                ProtocolSegmentTemplate segment = (ProtocolSegmentTemplate)Segments[i];
                for (int r = 0; r < segment.Repeat; r++)
                {
                    foreach (ProtocolSliceTemplate slice in segment.Slices)
                    {
                        double temperature = SliceTemperature(slice, r, segment.Repeat);
                        if (previousTemperature.HasValue)
                        {
                            double diff = temperature - previousTemperature.Value;
                            total += diff >= 0 ? diff / HeatingRate : -diff / CoolingRate;
                        }
                        previousTemperature = temperature;
                        total += slice.Duration;
                        if (slice.CaptureImage)
                        {
                            total += captures == 0 ? CaptureTimeFirst : CaptureTimeRemaining;
                            captures++;
                        }
                    }
                }
            }
            return total;
        }

        /// <summary>Temperature of a slice at a repeat of its segment (stepped for a temperature increment).</summary>
        public static double SliceTemperature(ProtocolSliceTemplate slice, int repeat, int repeats)
        {
            if (slice.TempIncrementEndSlice == null || repeats < 2)
            {
                return slice.Temperature;
            }
            return slice.Temperature + repeat * (slice.TempIncrementEndSlice.Value - slice.Temperature) / (repeats - 1);
        }

        /// <summary>Number of image sets the run captures: capturing slices times their repeats.</summary>
        public int GetNumberOfImageSets()
        {
            int count = 0;
            foreach (ProtocolSegmentTemplate segment in Segments)
            {
                foreach (ProtocolSliceTemplate slice in segment.Slices)
                {
                    if (slice.CaptureImage)
                    {
                        count += segment.Repeat;
                    }
                }
            }
            return count;
        }

        public bool ContainsMultipleImageCaptures()
        {
            return GetNumberOfImageSets() > 1;
        }

        /// <summary>True when images are captured along a temperature increment (a melting curve).</summary>
        public bool IsMeltingProtocol()
        {
            foreach (ProtocolSegmentTemplate segment in Segments)
            {
                foreach (ProtocolSliceTemplate slice in segment.Slices)
                {
                    if (slice.CaptureImage && slice.TempIncrementEndSlice != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>True when images are captured during PCR cycles (real-time qPCR).</summary>
        public bool IsForRealTimeQPCR()
        {
            foreach (ProtocolSegmentTemplate segment in Segments)
            {
                if (segment.PCRCycle)
                {
                    foreach (ProtocolSliceTemplate slice in segment.Slices)
                    {
                        if (slice.CaptureImage)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>True when a PCR segment runs before the first image capture.</summary>
        public bool ContainAmplificationBeforeCapture()
        {
            foreach (ProtocolSegmentTemplate segment in Segments)
            {
                if (segment.PCRCycle)
                {
                    return true;
                }
                foreach (ProtocolSliceTemplate slice in segment.Slices)
                {
                    if (slice.CaptureImage)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>Temperature of the last slice of the last thermal mix segment; 0 without one.</summary>
        public double GetLastThermalMixTemperature()
        {
            double temperature = 0;
            foreach (ProtocolSegmentTemplate segment in Segments)
            {
                if (string.Compare(segment.Name, ThermalMixName, true) == 0 && segment.Slices.Count > 0)
                {
                    temperature = ((ProtocolSliceTemplate)segment.Slices[segment.Slices.Count - 1]).Temperature;
                }
            }
            return temperature;
        }

        /// <summary>Lowest temperature at which images are captured; 0 when none are.</summary>
        public double GetMinCaptureImageTemperature()
        {
            double min = double.MaxValue;
            foreach (ProtocolSegmentTemplate segment in Segments)
            {
                foreach (ProtocolSliceTemplate slice in segment.Slices)
                {
                    if (slice.CaptureImage)
                    {
                        min = Math.Min(min, Math.Min(slice.Temperature, slice.TempIncrementEndSlice ?? slice.Temperature));
                    }
                }
            }
            return min == double.MaxValue ? 0 : min;
        }
    }

    /// <summary>
    /// Turns a protocol into the model the instrument runs: every repeat unrolled into its own
    /// slices, each knowing its original location and PCR cycle.
    /// </summary>
    public static class ProtocolModelTranslator
    {
        /// <summary>
        /// The unrolled model: one segment per original segment with Repeat 1, holding the slices of
        /// every repeat; stepped temperatures are resolved. PCR cycles are numbered from 0 across
        /// all PCR segments. Returns null for a model without slices.
        /// </summary>
        public static ProtocolModelTemplate UnrollModel(ProtocolModelTemplate model)
        {
            if (model == null)
            {
                return null;
            }
            ProtocolModelTemplate unrolled = new ProtocolModelTemplate(model);
            unrolled.Segments.Clear();
            int pcrCycle = 0;
            int sliceCount = 0;
            for (int s = 0; s < model.Segments.Count; s++)
            {
                ProtocolSegmentTemplate segment = (ProtocolSegmentTemplate)model.Segments[s];
                ProtocolSegmentTemplate target = new ProtocolSegmentTemplate();
                target.Name = segment.Name;
                target.PCRCycle = segment.PCRCycle;
                for (int r = 0; r < segment.Repeat; r++)
                {
                    for (int i = 0; i < segment.Slices.Count; i++)
                    {
                        ProtocolSliceTemplate slice = ((ProtocolSliceTemplate)segment.Slices[i]).Clone();
                        slice.Temperature = ProtocolModelTemplate.SliceTemperature(slice, r, segment.Repeat);
                        slice.TempIncrementEndSlice = null;
                        slice.ProtocolLocation = new ProtocolLocation { OriginalProtocolSegmentIndex = s, OriginalProtocolRepeat = r, OriginalProtocolSliceIndex = i };
                        slice.PCRCycleIndex = segment.PCRCycle ? pcrCycle : -1;
                        target.Slices.Add(slice);
                        sliceCount++;
                    }
                    if (segment.PCRCycle)
                    {
                        pcrCycle++;
                    }
                }
                unrolled.Segments.Add(target);
            }
            return sliceCount == 0 ? null : unrolled;
        }

        /// <summary>
        /// The unrolled model the thermocycler runs. The repo holds no chip/block temperature
        /// compensation table, so temperatures are those of the protocol.
        /// </summary>
        public static ProtocolModelTemplate CompensateModel(ProtocolModelTemplate model)
        {
            return UnrollModel(model);
        }
    }
}
