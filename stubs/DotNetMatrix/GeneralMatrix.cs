// Stand-in for the DotNetMatrix library (a JAMA-style matrix library that no registry serves).
// Only the members the program calls, written from its callers; the numerical work is done by
// MathNet.Numerics. The matrix keeps a live double[][] store that callers read and write via Array.
using System;
using MathNet.Numerics.LinearAlgebra;

namespace DotNetMatrix
{
    [Serializable]
    public class GeneralMatrix : ICloneable
    {
        private double[][] A;

        public GeneralMatrix(int m, int n) : this(m, n, 0.0) { }

        public GeneralMatrix(int m, int n, double s)
        {
            A = new double[m][];
            for (int i = 0; i < m; i++)
            {
                A[i] = new double[n];
                if (s != 0.0)
                    for (int j = 0; j < n; j++) A[i][j] = s;
            }
        }

        public GeneralMatrix(double[][] A)
        {
            for (int i = 1; i < A.Length; i++)
                if (A[i].Length != A[0].Length)
                    throw new ArgumentException("All rows must have the same length.");
            this.A = A;
        }

        /// <summary>
        /// m and n are ignored here and the dimensions come from A itself, whereas DotNetMatrix
        /// takes them as the matrix's size without checking A.
        /// </summary>
        public GeneralMatrix(double[][] A, int m, int n)
        {
            this.A = A;
        }

        public static GeneralMatrix Create(double[][] A)
        {
            double[][] copy = new double[A.Length][];
            for (int i = 0; i < A.Length; i++) copy[i] = (double[])A[i].Clone();
            return new GeneralMatrix(copy);
        }

        public static GeneralMatrix Identity(int m, int n)
        {
            GeneralMatrix X = new GeneralMatrix(m, n);
            for (int i = 0; i < Math.Min(m, n); i++) X.A[i][i] = 1.0;
            return X;
        }

        public double[][] Array { get { return A; } }

        public int RowDimension { get { return A.Length; } }

        public int ColumnDimension { get { return A.Length == 0 ? 0 : A[0].Length; } }

        public double this[int i, int j]
        {
            get { return A[i][j]; }
            set { A[i][j] = value; }
        }

        public double GetElement(int i, int j) { return A[i][j]; }

        public void SetElement(int i, int j, double s) { A[i][j] = s; }

        /// <summary>
        /// Out-of-range indices throw IndexOutOfRangeException here, where DotNetMatrix rethrows
        /// them as ArgumentException.
        /// </summary>
        public GeneralMatrix GetMatrix(int i0, int i1, int j0, int j1)
        {
            GeneralMatrix X = new GeneralMatrix(i1 - i0 + 1, j1 - j0 + 1);
            for (int i = i0; i <= i1; i++)
                for (int j = j0; j <= j1; j++)
                    X.A[i - i0][j - j0] = A[i][j];
            return X;
        }

        public void SetMatrix(int i0, int i1, int j0, int j1, GeneralMatrix X)
        {
            for (int i = i0; i <= i1; i++)
                for (int j = j0; j <= j1; j++)
                    A[i][j] = X.A[i - i0][j - j0];
        }

        public GeneralMatrix Copy() { return Create(A); }

        public object Clone() { return Copy(); }

        internal Matrix<double> ToMathNet() { return Matrix<double>.Build.DenseOfRowArrays(A); }

        internal static GeneralMatrix FromMathNet(Matrix<double> m) { return new GeneralMatrix(m.ToRowArrays()); }

        public GeneralMatrix Transpose() { return FromMathNet(ToMathNet().Transpose()); }

        public GeneralMatrix Add(GeneralMatrix B) { return FromMathNet(ToMathNet() + B.ToMathNet()); }

        public GeneralMatrix AddEquals(GeneralMatrix B)
        {
            CheckDimensions(B);
            for (int i = 0; i < A.Length; i++)
                for (int j = 0; j < A[i].Length; j++) A[i][j] += B.A[i][j];
            return this;
        }

        public GeneralMatrix Subtract(GeneralMatrix B) { return FromMathNet(ToMathNet() - B.ToMathNet()); }

        public GeneralMatrix Multiply(double s) { return FromMathNet(ToMathNet() * s); }

        public GeneralMatrix Multiply(GeneralMatrix B)
        {
            if (B.RowDimension != ColumnDimension)
                throw new ArgumentException("Matrix inner dimensions must agree.");
            return FromMathNet(ToMathNet() * B.ToMathNet());
        }

        public GeneralMatrix MultiplyEquals(double s)
        {
            for (int i = 0; i < A.Length; i++)
                for (int j = 0; j < A[i].Length; j++) A[i][j] *= s;
            return this;
        }

        /// <summary>
        /// MathNet throws for a non-square matrix, whereas DotNetMatrix sums the diagonal over
        /// min(rows, columns).
        /// </summary>
        public double Trace() { return ToMathNet().Trace(); }

        public double Determinant() { return ToMathNet().Determinant(); }

        /// <summary>Solution of A*X = B: LU for a square matrix, least squares (QR) when rows &gt; columns.</summary>
        public GeneralMatrix Solve(GeneralMatrix B)
        {
            Matrix<double> m = ToMathNet();
            if (m.RowCount == m.ColumnCount)
            {
                var lu = m.LU();
                if (lu.Determinant == 0.0)
                    throw new ArgumentException("Matrix is singular.");
                return FromMathNet(lu.Solve(B.ToMathNet()));
            }
            if (m.RowCount < m.ColumnCount)
                throw new ArgumentException("Matrix has more columns than rows.");
            var qr = m.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin);
            if (!qr.IsFullRank)
                throw new ArgumentException("Matrix is rank deficient.");
            return FromMathNet(qr.Solve(B.ToMathNet()));
        }

        /// <summary>Inverse, or the least-squares pseudo-inverse when rows &gt; columns.</summary>
        public GeneralMatrix Inverse() { return Solve(Identity(RowDimension, RowDimension)); }

        public EigenvalueDecomposition Eigen() { return new EigenvalueDecomposition(this); }

        public static GeneralMatrix operator *(GeneralMatrix m1, GeneralMatrix m2) { return m1.Multiply(m2); }

        public static GeneralMatrix operator *(GeneralMatrix m, double s) { return m.Multiply(s); }

        public static GeneralMatrix operator *(double s, GeneralMatrix m) { return m.Multiply(s); }

        public static GeneralMatrix operator +(GeneralMatrix m1, GeneralMatrix m2) { return m1.Add(m2); }

        public static GeneralMatrix operator -(GeneralMatrix m1, GeneralMatrix m2) { return m1.Subtract(m2); }

        private void CheckDimensions(GeneralMatrix B)
        {
            if (B.RowDimension != RowDimension || B.ColumnDimension != ColumnDimension)
                throw new ArgumentException("Matrix dimensions must agree.");
        }
    }

    /// <summary>Eigenvalues (block diagonal D) and eigenvectors (columns of V) of a square matrix.</summary>
    [Serializable]
    public class EigenvalueDecomposition
    {
        private readonly GeneralMatrix d, v;

        public EigenvalueDecomposition(GeneralMatrix Arg)
        {
            var evd = Arg.ToMathNet().Evd();
            d = GeneralMatrix.FromMathNet(evd.D);
            v = GeneralMatrix.FromMathNet(evd.EigenVectors);
        }

        public GeneralMatrix D { get { return d.Copy(); } }

        public GeneralMatrix GetV() { return v.Copy(); }
    }

    /// <summary>Thin singular value decomposition A = U*S*V'.</summary>
    [Serializable]
    public class SingularValueDecomposition
    {
        private readonly GeneralMatrix u, s, v;

        public SingularValueDecomposition(GeneralMatrix Arg)
        {
            var svd = Arg.ToMathNet().Svd(true);
            int n = Math.Min(Arg.RowDimension, Arg.ColumnDimension);
            u = GeneralMatrix.FromMathNet(svd.U.SubMatrix(0, Arg.RowDimension, 0, n));
            v = GeneralMatrix.FromMathNet(svd.VT.Transpose().SubMatrix(0, Arg.ColumnDimension, 0, n));
            s = new GeneralMatrix(n, n);
            for (int i = 0; i < n; i++) s.Array[i][i] = svd.S[i];
        }

        public GeneralMatrix S { get { return s.Copy(); } }

        public GeneralMatrix GetU() { return u.Copy(); }

        public GeneralMatrix GetV() { return v.Copy(); }
    }
}
