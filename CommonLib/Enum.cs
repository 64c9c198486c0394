namespace CommonLib
{
    /// <summary>Values of the analysis parameters that are choices.</summary>
    public static class Enum
    {
        /// <summary>How genotyping data are normalised to the no-template controls: per assay or by the chip's global NTC.</summary>
        public enum NTC_NORMALIZATION_PARAM_VALUES
        {
            PER_ASSAY_NTC = 0,
            GLOBAL_NTC = 1,
        }
    }
}
