using System;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>Genotype call of a chamber as the clustering writes it (values as SNPCallDefinition).</summary>
    public enum SNP_Call
    {
        XX = 0,
        XY = 1,
        YY = 2,
        /// <summary>No-template control.</summary>
        P = 3,
        /// <summary>No call.</summary>
        N = 4,
        /// <summary>Invalid (bad chamber or sample).</summary>
        E = 5,
    }

    public enum ClusterLabel
    {
        XX = 0,
        XY = 1,
        YY = 2,
    }

    /// <summary>Genotype clusters in the database's coding.</summary>
    public enum G5ClusterCode
    {
        HomozygAA = 0,
        HetroGeneous = 1,
        HomogozBB = 2,
        NonCharacteristic = 3,
    }

    public static class MixtureIdentification
    {
        public enum MixIdentification
        {
            MIX_ALLELE1_ALLELE1 = 0,
            MIX_ALLELE1_ALLELE2 = 1,
            MIX_ALLELE2_ALLELE2 = 2,
            MIX_NTC = 3,
            MIX_NO_CALL = 4,
        }
    }

    /// <summary>Calls of melting-curve genotyping.</summary>
    public enum MeltingCurveCallDefinition
    {
        LowTm = 0,
        MediumTm = 1,
        HighTm = 2,
        NTC = 3,
        NOCALL = 4,
        INVALID = 5,
        PeakTypeA = 6,
        PeakTypeB = 7,
        PeakTypeC = 8,
        PeakTypeD = 9,
        PeakTypeE = 10,
        PeakTypeF = 11,
        PeakUndetermined = 12,
    }

    /// <summary>Kinds of sample.</summary>
    public enum eDNASampleType
    {
        Unknown,
        NA,
        NTC,
        NRC,
        STANDARD,
        StdRef,
    }

    /// <summary>Kinds of assay (detector).</summary>
    public enum eDetectorType
    {
        Test,
        Control,
        NTC,
        NEC,
    }

    public enum ChannelType
    {
        X_CHANNEL = 0,
        Y_CHANNEL = 1,
    }

    public enum AssayFamily
    {
        FAM,
        ROX,
    }

    /// <summary>Bits of a chamber's manual call.</summary>
    [Flags]
    public enum eChamberCallAttribute : byte
    {
        ManualPass = 1,
        ManualFail = 2,
    }

    public enum SNPGenoRawNormalizationMethod
    {
        NoNormalization,
        SNP3NTCNormalization,
        SNP3NTCVectorRotation,
    }

    public enum QCMethod
    {
        None,
        GlobalNTCNormalization,
    }

    public enum WellType
    {
        Empty,
        FillProper,
    }

    public static class Constants
    {
        /// <summary>Bits of a chamber's manual Ct call: valid (set by the user) and passed.</summary>
        [Flags]
        public enum CtManualCall : byte
        {
            Pass = 1,
            Valid = 2,
            /// <summary>The call was propagated from a replicate rather than set on the chamber.</summary>
            ValidPropagation = 4,
        }

        /// <summary>Application types by the names of the CNV callers.</summary>
        public static class ApplicationTypes
        {
            public const VelnoRiaApplications CNVPerReaction = VelnoRiaApplications.CNV;
        }
    }
}

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>Application types under the names of the copy-number analysis.</summary>
    public static class ApplicationType
    {
        public const VelnoRiaApplications CNV_QuantStudio = VelnoRiaApplications.CNV;
    }
}
