using System;
using System.Collections;
using Pelmemex.VelnoRia.ErrorHandle;

namespace Pelmemex.VelnoRia.DataModel.AnalysisDataType
{
    /// <summary>
    /// Base of the analysis data containers. Dim lists the dimensions, innermost first: a 2-D
    /// container reads Dim[0] x Dim[1]; a container of 2-D containers reads its inner size from
    /// Dim[0], Dim[1] and its outer size from the entries after them. The analysis framework hands
    /// every container the same list (x wells, y wells, shots, colours, x blocks, y blocks): there
    /// a one-dimensional outer index is the colour, Dim[3]. Init allocates m_data (zero-filled;
    /// inner containers are left null for the caller to create).
    /// </summary>
    [Serializable]
    public abstract class ZenrevioData_base
    {
        public ArrayList Dim;
        public string MeasureName;

        protected ZenrevioData_base(ArrayList dims)
        {
            Dim = dims;
        }

        public void InitDim(ArrayList dims)
        {
            Dim = dims;
        }

        public abstract eAnalysisERROR Init();

        protected int D(int i)
        {
            return (int)Dim[i];
        }

        protected int OuterLength(int innerRank)
        {
            return Dim.Count > 3 ? D(3) : D(innerRank);
        }
    }

    [Serializable]
    public abstract class C1D<T> : ZenrevioData_base
    {
        public T[] m_data;
        protected C1D(ArrayList dims) : base(dims) { }
        public override eAnalysisERROR Init() { m_data = new T[D(0)]; return eAnalysisERROR.Success; }
    }

    [Serializable]
    public abstract class C2D<T> : ZenrevioData_base
    {
        public T[,] m_data;
        protected C2D(ArrayList dims) : base(dims) { }
        public override eAnalysisERROR Init() { m_data = new T[D(0), D(1)]; return eAnalysisERROR.Success; }
    }

    /// <summary>One-dimensional array of one-dimensional containers (inner size Dim[0]).</summary>
    [Serializable]
    public abstract class C1D1D<TInner> : ZenrevioData_base where TInner : ZenrevioData_base
    {
        public TInner[] m_data;
        protected C1D1D(ArrayList dims) : base(dims) { }
        public override eAnalysisERROR Init() { m_data = new TInner[OuterLength(1)]; return eAnalysisERROR.Success; }
    }

    /// <summary>One-dimensional array of 2-D containers (inner size Dim[0] x Dim[1]).</summary>
    [Serializable]
    public abstract class C1D2D<TInner> : ZenrevioData_base where TInner : ZenrevioData_base
    {
        public TInner[] m_data;
        protected C1D2D(ArrayList dims) : base(dims) { }
        public override eAnalysisERROR Init() { m_data = new TInner[OuterLength(2)]; return eAnalysisERROR.Success; }
    }

    /// <summary>Dim[2] x Dim[3] array of 2-D containers (inner size Dim[0] x Dim[1]).</summary>
    [Serializable]
    public abstract class C2D2D<TInner> : ZenrevioData_base where TInner : ZenrevioData_base
    {
        public TInner[,] m_data;
        protected C2D2D(ArrayList dims) : base(dims) { }
        public override eAnalysisERROR Init() { m_data = new TInner[D(2), D(3)]; return eAnalysisERROR.Success; }
    }

    [Serializable] public class C1DDouble : C1D<double> { public C1DDouble(ArrayList dims) : base(dims) { } }
    [Serializable] public class C1DInt : C1D<int> { public C1DInt(ArrayList dims) : base(dims) { } }
    [Serializable] public class C1DString : C1D<string> { public C1DString(ArrayList dims) : base(dims) { } }
    [Serializable] public class C1DByte : C1D<byte> { public C1DByte(ArrayList dims) : base(dims) { } }
    [Serializable] public class C1DBool : C1D<bool> { public C1DBool(ArrayList dims) : base(dims) { } }

    [Serializable] public class C2DDouble : C2D<double> { public C2DDouble(ArrayList dims) : base(dims) { } }
    [Serializable] public class C2DInt : C2D<int> { public C2DInt(ArrayList dims) : base(dims) { } }
    [Serializable] public class C2DString : C2D<string> { public C2DString(ArrayList dims) : base(dims) { } }
    [Serializable] public class C2DBool : C2D<bool> { public C2DBool(ArrayList dims) : base(dims) { } }
    [Serializable] public class C2DByte : C2D<byte> { public C2DByte(ArrayList dims) : base(dims) { } }
    [Serializable] public class C2DUshort : C2D<ushort> { public C2DUshort(ArrayList dims) : base(dims) { } }
    [Serializable] public class C2DTwoDyeBoxData : C2D<CTwoDyeBoxData> { public C2DTwoDyeBoxData(ArrayList dims) : base(dims) { } }

    [Serializable]
    public class C2DBoxData : C2D<CBoxData>
    {
        public C2DBoxData(ArrayList dims) : base(dims) { }

        /// <summary>Makes this a copy of src: its dimensions and a copy of every box.</summary>
        public void CopyToThis(C2DBoxData src)
        {
            Dim = new ArrayList(src.Dim);
            m_data = new CBoxData[src.m_data.GetLength(0), src.m_data.GetLength(1)];
            for (int i = 0; i < m_data.GetLength(0); i++)
                for (int j = 0; j < m_data.GetLength(1); j++)
                    m_data[i, j] = src.m_data[i, j] == null ? null : new CBoxData(src.m_data[i, j]);
        }
    }

    [Serializable] public class C1D1DInt : C1D1D<C1DInt> { public C1D1DInt(ArrayList dims) : base(dims) { } }
    [Serializable] public class C1D1DDouble : C1D1D<C1DDouble> { public C1D1DDouble(ArrayList dims) : base(dims) { } }

    [Serializable] public class C1D2DDouble : C1D2D<C2DDouble> { public C1D2DDouble(ArrayList dims) : base(dims) { } }
    [Serializable] public class C1D2DInt : C1D2D<C2DInt> { public C1D2DInt(ArrayList dims) : base(dims) { } }
    [Serializable] public class C1D2DByte : C1D2D<C2DByte> { public C1D2DByte(ArrayList dims) : base(dims) { } }
    [Serializable] public class C1D2DBool : C1D2D<C2DBool> { public C1D2DBool(ArrayList dims) : base(dims) { } }
    [Serializable] public class C1D2DString : C1D2D<C2DString> { public C1D2DString(ArrayList dims) : base(dims) { } }

    [Serializable] public class C2D2DDouble : C2D2D<C2DDouble> { public C2D2DDouble(ArrayList dims) : base(dims) { } }
    [Serializable] public class C2D2DUshort : C2D2D<C2DUshort> { public C2D2DUshort(ArrayList dims) : base(dims) { } }
    [Serializable] public class C2D2DBoxData : C2D2D<C2DBoxData> { public C2D2DBoxData(ArrayList dims) : base(dims) { } }
    [Serializable] public class C2D2DTwoDyeBoxData : C2D2D<C2DTwoDyeBoxData> { public C2D2DTwoDyeBoxData(ArrayList dims) : base(dims) { } }

    /// <summary>Calibration coefficients, one row per assay (Dim[0] rows, each set by the caller).</summary>
    [Serializable]
    public class C2DCalibrationModel : ZenrevioData_base
    {
        public double[][] m_data;
        public C2DCalibrationModel(ArrayList dims) : base(dims) { }
        public override eAnalysisERROR Init() { m_data = new double[D(0)][]; return eAnalysisERROR.Success; }
    }

    /// <summary>Fitted mixture models, Dim[0] of them.</summary>
    [Serializable]
    public class C1DMixtureModel : ZenrevioData_base
    {
        public MixtureModelProxy[] m_data;
        public C1DMixtureModel(ArrayList dims) : base(dims) { }
        public override eAnalysisERROR Init() { m_data = new MixtureModelProxy[D(0)]; return eAnalysisERROR.Success; }
    }

    /// <summary>Genotyping clusters of each assay (SNP), Dim[0] of them.</summary>
    [Serializable]
    public class C2DClusterModel : ZenrevioData_base
    {
        /// <summary>Allele call of a cluster, with the values of the quadrant calls.</summary>
        public enum AlleleIdentification
        {
            AlleleX = 0,
            AlleleXY = 1,
            AlleleY = 2,
            NTC_NONE = 3,
        }

        public ClustersInSingleSNP[] m_data;
        public C2DClusterModel(ArrayList dims) : base(dims) { }
        public override eAnalysisERROR Init() { m_data = new ClustersInSingleSNP[D(0)]; return eAnalysisERROR.Success; }
    }
}
