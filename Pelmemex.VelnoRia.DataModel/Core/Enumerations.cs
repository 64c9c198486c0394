using System;

namespace Pelmemex.VelnoRia.DataModel
{
    /// <summary>
    /// Applications a chip run can be made for. A chip definition lists the ones it supports as a
    /// bit mask (ChipDefinition.ApplicationTypes), so every application has its own bit. The
    /// callers spell several applications in more than one way; those spellings are aliases.
    /// GeneEx has a bit of its own and no alias: the server lists every value but that one.
    /// </summary>
    [Flags]
    public enum VelnoRiaApplications : uint
    {
        GeneExpression = 0x1,
        GeneExpressionAssay = GeneExpression,
        Genotyping = 0x2,
        GE = Genotyping,
        GenoTyping = Genotyping,
        SNP = Genotyping,
        GenotypingSNP = Genotyping,
        Basic_SNP = Genotyping,
        SNPAssay = 0x4,
        GenotypingAssay = 0x8,
        DigitalPCR = 0x10,
        Digital_PCR = DigitalPCR,
        eApplicationDigitalPCRChip400x276x4Format = DigitalPCR,
        CNV = 0x20,
        CNVddCt = CNV,
        MeltingCurve = 0x40,
        TmAnalysis = MeltingCurve,
        HRM = MeltingCurve,
        GenotypingQPCR = 0x80,
        ASA = 0x100,
        AdvancedGenotypingAssay = 0x200,
        Invader = 0x400,
        DigitalIndexedSort = 0x800,
        DYNAMIC_INTEGRATED_FLUIDICS = 0x1000,
        STAGE_3 = DYNAMIC_INTEGRATED_FLUIDICS,
        VelnoriaHDAutomation = 0x2000,
        PCR_ROX = 0x4000,
        GeneEx = 0x8000,
    }

    /// <summary>
    /// Genotype calls; the three spellings the callers use (AlleleNN, XX_CALL.., eMeasurementN)
    /// name the same values. MAX is the count, used to size per-call arrays.
    /// </summary>
    public enum SNPCallDefinition
    {
        Allele11 = 0,
        XX_CALL = Allele11,
        eMeasurement0 = Allele11,
        Allele12 = 1,
        XY_CALL = Allele12,
        eMeasurement1 = Allele12,
        Allele22 = 2,
        YY_CALL = Allele22,
        eMeasurement2 = Allele22,
        NTC = 3,
        eNoTemplateControl = NTC,
        NoCall = 4,
        NC = NoCall,
        eMeasurementUnknown = NoCall,
        Invalid = 5,
        eLowQuality = Invalid,
        MAX = 6,
    }

    /// <summary>Axis of the genotyping scatter plot an allele is drawn on.</summary>
    public enum AlleleAxis
    {
        X = 0,
        Y = 1,
    }

    /// <summary>
    /// Order in which the chip iterators give chambers: chamber (row by row) order, or the order
    /// of the fluidic inlets. Other spellings are aliases.
    /// </summary>
    public enum ChipIteratorOrdering
    {
        ChamberOrder = 0,
        NotSpecified = ChamberOrder,
        Forward = ChamberOrder,
        RowsMajor = ChamberOrder,
        ByRows = ChamberOrder,
        ByAssayChambersIndex = ChamberOrder,
        InletOrder = 1,
        ColMajor = InletOrder,
        ColumnsByRows = InletOrder,
    }

    /// <summary>How a chip run ended.</summary>
    public enum ChipRunTerminationReason
    {
        Success,
        Error,
        Abort,
    }

    /// <summary>Polynomial order of a fitted uniformity surface: biquadratic (9 terms) or bicubic (16 terms).</summary>
    public enum SurfaceType
    {
        Poly2D,
        Poly2D_3,
    }

    /// <summary>What the surface nodal values are fitted from.</summary>
    public enum CalculationType
    {
        Normalization,
        SpecifyNodalValue,
    }
}

namespace Pelmemex.VelnoRia.DataModel.SystemCalibrations
{
    /// <summary>Scan order of a calibration chip; the names are those written in its CSV file.</summary>
    public enum ScanOrder
    {
        RowByRow_BR2TL,
        Col2Col_ZIG,
    }
}
