/*
 * Maps points from the reference square, where zai and eta each run from -1 to 1, onto a curved
 * quadrilateral defined by nine nodes, using quadratic Lagrange shape functions. Setting Zai
 * caches the coordinate and its squares, and every shape function and derivative getter reads
 * those cached fields. Each public method therefore sets Zai first and then combines the getters
 * with the nodes in x. GetInteriorPoint and SetShapeFunctions use the function values,
 * JacobianMatrix and its inverse use the derivatives, and the four edge methods sample the
 * boundary. Because the cached coordinate is instance state, each call overwrites what the
 * previous call left.
 */
using System;
using System.Drawing;
using DotNetMatrix;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
    /// <summary>
    /// Node order in x: x[1] to x[4] are the corners at (zai, eta) = (-1,-1), (1,-1), (1,1),
    /// (-1,1); x[5] to x[8] are the midsides at (0,-1), (1,0), (0,1), (-1,0); x[0] is the centre
    /// (0,0) and pairs with N9. Each Nk is 1 at its own node and 0 at the other eight.
    /// </summary>
    public class LagrangeQ9 : ILagrange
    {
        #region Member Variables for zai and eta

        /// <summary>
        /// The current reference coordinate, changed only through the Zai setter, which also
        /// refreshes zai_2 and eta_2 so that the getters below need not square the coordinates
        /// again.
        /// </summary>
        float zai;
        float eta;
        float zai_2;
        float eta_2;

        #endregion

        #region public properties

        /// <summary>
        /// Indexes 0 through 8 are read, so an array shorter than nine points throws
        /// IndexOutOfRangeException.
        /// </summary>
        public PointF[] x { get; set; }
        public PointF Zai
        {
            get { return new PointF(zai, eta); }
            set
            {
                zai = value.X;
                eta = value.Y;
                zai_2 = zai * zai;
                eta_2 = eta * eta;
            }
        }

        #endregion


        #region Constructors

        public LagrangeQ9(PointF[] x)
        {
            // Keeps the caller's array reference, so later changes to its points affect every
            // following computation.
            this.x = x;
        }
        #endregion

        #region Interior Point (zai, eta) methods

        public PointF GetInteriorPoint(PointF Zai)
        {
            this.Zai = Zai;

            // Example square with corners (0,0), (2,0), (2,2), (0,2), midsides (1,0), (2,1),
            // (1,2), (0,1) and centre (1,1): at Zai (0,0) N9 is 1 and the rest are 0, so the
            // result is (1,1).
            float x_value = N1 * x[1].X + N2 * x[2].X + N3 * x[3].X + N4 * x[4].X + N5 * x[5].X + N6 * x[6].X+ N7 * x[7].X + N8 * x[8].X+ N9 * x[0].X;
            float y_value = N1 * x[1].Y + N2 * x[2].Y + N3 * x[3].Y + N4 * x[4].Y + N5 * x[5].Y + N6 * x[6].Y + N7 * x[7].Y + N8 * x[8].Y + N9 * x[0].Y;
            return new PointF(x_value, y_value);
        }

        public void SetShapeFunctions(GeneralMatrix shapeMatrix, int rowIndex, PointF Zai)
        {
            this.Zai = Zai;
            // Column k holds N(k+1), so column 8 carries the function of the centre node x[0]. The
            // matrix needs a row at rowIndex with at least nine columns.
            shapeMatrix.Array[rowIndex][0] = N1;
            shapeMatrix.Array[rowIndex][1] = N2;
            shapeMatrix.Array[rowIndex][2] = N3;
            shapeMatrix.Array[rowIndex][3] = N4;
            shapeMatrix.Array[rowIndex][4] = N5;
            shapeMatrix.Array[rowIndex][5] = N6;
            shapeMatrix.Array[rowIndex][6] = N7;
            shapeMatrix.Array[rowIndex][7] = N8;
            shapeMatrix.Array[rowIndex][8] = N9;
        }

        public float[,] JacobianMatrix(PointF Zai)
        {
            this.Zai = Zai;

            // Row 0 holds dx/dzai and dx/deta; row 1 holds dy/dzai and dy/deta. For the example
            // square at (0,0), only N6_zai = 0.5 and N8_zai = -0.5 survive in the zai sums, so
            // dx/dzai = 0.5*2 - 0.5*0 = 1, and the whole result is the identity.
            float[,] m = new float[2, 2];

            float N11 = N1_zai * x[1].X + N2_zai * x[2].X + N3_zai * x[3].X + N4_zai * x[4].X + N5_zai * x[5].X + N6_zai * x[6].X + N7_zai * x[7].X + N8_zai * x[8].X + N9_zai * x[0].X;
            
            float N12 = N1_eta * x[1].X + N2_eta * x[2].X + N3_eta * x[3].X + N4_eta * x[4].X + N5_eta * x[5].X + N6_eta * x[6].X + N7_eta * x[7].X + N8_eta * x[8].X + N9_eta * x[0].X;
            float N21 = N1_zai * x[1].Y + N2_zai * x[2].Y + N3_zai * x[3].Y + N4_zai * x[4].Y + N5_zai * x[5].Y + N6_zai * x[6].Y + N7_zai * x[7].Y + N8_zai * x[8].Y + N9_zai * x[0].Y;
            float N22 = N1_eta * x[1].Y + N2_eta * x[2].Y + N3_eta * x[3].Y + N4_eta * x[4].Y + N5_eta * x[5].Y + N6_eta * x[6].Y + N7_eta * x[7].Y + N8_eta * x[8].Y + N9_eta * x[0].Y;
            m[0, 0] = N11;
            m[0, 1] = N12;
            m[1, 0] = N21;
            m[1, 1] = N22;

            return m;
        }

        public float[,] InverseOfJacobianMatrix(PointF Zai)
        {
            this.Zai = Zai;

            return GetInverseMatrix(JacobianMatrix(Zai));
        }

        private float[,] GetInverseMatrix(float[,] m)
        {
            // Uses the closed-form 2x2 inverse: swap the diagonal, negate the off-diagonal and
            // divide by the determinant. A zero determinant, as when the nodes fall on one line,
            // yields infinities or NaN, because float division does not throw.
            float detA = m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0];
            float[,] IA = new float[,] { { m[1, 1] / detA, -m[0, 1] / detA },
                                  { -m[1, 0] / detA, m[0, 0] / detA } };
            return IA;
        }
        #endregion

        #region Edge curve points, fixing eta or zai to -1/1 and moving the other coordinate

        public PointF[] GetTopCurvePoints(int numberOfPoints)
        {

            // A count of 0 returns an empty array, 1 makes dz infinite and the single point NaN,
            // and a negative count throws. With 5, dz is 0.5 and zai steps through -1, -0.5, 0,
            // 0.5 and 1.
            PointF[] points = new PointF[numberOfPoints];
            float dz = 2.0f / (numberOfPoints - 1);
            for (int i = 0; i < numberOfPoints; i++)
            {
                Zai = new PointF(-1.0f + dz * i, -1.0f);
                // On eta = -1 every shape function except N1, N2 and N5 is zero, so these three
                // terms equal the full interpolation along this edge.
                float x_value = N1 * x[1].X + N2 * x[2].X + N5 * x[5].X;
                float y_value = N1 * x[1].Y + N2 * x[2].Y + N5 * x[5].Y;
                points[i] = new PointF(x_value, y_value);
            }
            return points;
        }

        public PointF[] GetRightCurvePoints(int numberOfPoints)
        {
            PointF[] points = new PointF[numberOfPoints];
            float dz = 2.0f / (numberOfPoints - 1);
            for (int i = 0; i < numberOfPoints; i++)
            {
                // Moves eta from -1 to 1 along zai = 1, starting where the top edge ends. Only N2,
                // N3 and N6 are nonzero on this edge.
                Zai = new PointF(1.0f, -1.0f + dz * i);
                float x_value = N2 * x[2].X + N3 * x[3].X + N6 * x[6].X;
                float y_value = N2 * x[2].Y + N3 * x[3].Y + N6 * x[6].Y;
                points[i] = new PointF(x_value, y_value);
            }
            return points;
        }

        public PointF[] GetBottomCurvePoints(int numberOfPoints)
        {
            PointF[] points = new PointF[numberOfPoints];
            float dz = 2.0f / (numberOfPoints - 1);
            for (int i = 0; i < numberOfPoints; i++)
            {
                // Moves zai from 1 back to -1 along eta = 1. Taken top, right, bottom, left, the
                // four edges trace the boundary as one loop, and each starts on the corner where
                // the last one ended.
                Zai = new PointF(1.0f - dz * i, 1.0f);
                float x_value = N3 * x[3].X + N4 * x[4].X +N7 * x[7].X;
                float y_value = N3 * x[3].Y + N4 * x[4].Y + N7 * x[7].Y;
                points[i] = new PointF(x_value, y_value);
            }
            return points;
        }

        public PointF[] GetLeftCurvePoints(int numberOfPoints)
        {
            PointF[] points = new PointF[numberOfPoints];
            float dz = 2.0f / (numberOfPoints - 1);
            for (int i = 0; i < numberOfPoints; i++)
            {
                // Moves eta from 1 back to -1 along zai = -1, ending at corner x[1], where the top
                // edge starts. Only N4, N1 and N8 are nonzero here.
                Zai = new PointF(-1.0f, 1.0f - dz * i);
                float x_value = N4 * x[4].X + N1 * x[1].X + N8 * x[8].X;
                float y_value = N4 * x[4].Y + N1 * x[1].Y + N8 * x[8].Y;
                points[i] = new PointF(x_value, y_value);
            }
            return points;
        }

        #endregion

        #region Shape functions
        /// <summary>
        /// Each function is a product of one-dimensional quadratics. (t*t - t)/2 is 1 at t = -1,
        /// (t*t + t)/2 is 1 at t = 1, and 1 - t*t is 1 at t = 0; each is zero at the other two
        /// points. N1 multiplies the first kind in zai and in eta, which is why it divides by 4.
        /// </summary>
        float N1
        {
            get
            {
                return (zai_2 - zai) * (eta_2 - eta) / 4.0f;
            }
        }

        float N2
        {
            get
            {
                return (zai_2 + zai) * (eta_2 - eta) / 4.0f;
            }
        }

        float N3
        {
            get
            {
                return (zai_2 + zai) * (eta_2 + eta) / 4.0f;
            }
        }

        float N4
        {
            get
            {
                return (zai_2 - zai) * (eta_2 + eta) / 4.0f;
            }
        }

        /// <summary>
        /// A midside function uses 1 - t*t in one direction, so it divides by 2 only. N9 multiplies
        /// two such factors and needs no divisor.
        /// </summary>
        float N5
        {
            get
            {
                return (1.0f - zai_2) * (eta_2 - eta) / 2.0f;
            }
        }

        float N6
        {
            get
            {
                return (zai_2 + zai) * (1.0f - eta_2) / 2.0f;
            }
        }

        float N7
        {
            get
            {
                return (1.0f - zai_2) * (eta_2 + eta) / 2.0f;
            }
        }

        float N8
        {
            get
            {
                return (zai_2 - zai) * (1.0f - eta_2) / 2.0f;
            }
        }

        float N9
        {
            get
            {
                return (1.0f - zai_2) * (1.0f - eta_2);
            }
        }

        #endregion

        #region First derivatives of the shape functions

        /// <summary>
        /// These come from the product rule on the same factors; for example, the derivative of t*t
        /// - t is 2t - 1. They read the same cached fields, so Zai must be set before use, as
        /// JacobianMatrix does.
        /// </summary>
        float N1_zai
        {
            get
            {
                return (2.0f * zai - 1.0f) * (eta_2 - eta) / 4f;
            }
        }

        float N1_eta
        {
            get
            {
                return (zai_2 - zai) * (2.0f * eta - 1.0f) / 4f;
            }
        }

        float N2_zai
        {
            get
            {
                return (2.0f * zai + 1.0f) * (eta_2 - eta) / 4f;
            }
        }

        float N2_eta
        {
            get
            {
                return (zai_2 + zai) * (2.0f * eta - 1.0f) / 4f;
            }
        }

        float N3_zai
        {
            get
            {
                return (2.0f * zai + 1.0f) * (eta_2 + eta) / 4f;
            }
        }

        float N3_eta
        {
            get
            {
                return (zai_2 + zai) * (2.0f * eta + 1.0f) / 4f;
            }
        }

        float N4_zai
        {
            get
            {
                return (2.0f * zai - 1.0f) * (eta_2 + eta) / 4f;
            }
        }

        float N4_eta
        {
            get
            {
                return (zai_2 - zai) * (2.0f * eta + 1.0f) / 4f;
            }
        }

        float N5_zai
        {
            get
            {
                // -2*zai is the derivative of 1 - zai*zai, and the /2 is N5's own divisor, which
                // leaves -zai*(eta*eta - eta).
                return -2.0f * zai * (eta_2 - eta) / 2f;
            }
        }

        float N5_eta
        {
            get
            {
                return (1.0f - zai_2) * (2.0f * eta - 1.0f) / 2f;
            }
        }

        float N6_zai
        {
            get
            {
                return (2.0f * zai + 1.0f) * (1.0f - eta_2) / 2f;
            }
        }

        float N6_eta
        {
            get
            {
                return (zai_2 + zai) * -2.0f * eta / 2f;
            }
        }

        float N7_zai
        {
            get
            {
                return -2.0f * zai * (eta_2 + eta) / 2f;
            }
        }

        float N7_eta
        {
            get
            {
                return (1.0f - zai_2) * (2.0f * eta + 1.0f) / 2f;
            }
        }

        float N8_zai
        {
            get
            {
                return (2.0f * zai - 1.0f) * (1.0f - eta_2) / 2f;
            }
        }

        float N8_eta
        {
            get
            {
                return (zai_2 - zai) * -2.0f * eta / 2f;
            }
        }

        float N9_zai
        {
            get
            {
                // N9 has no divisor, so its derivatives keep the full -2*t factor. At (0.5, 0),
                // N9_zai is -2*0.5*1 = -1.
                return -2.0f * zai * (1.0f - eta_2);
            }
        }

        float N9_eta
        {
            get
            {
                return (1.0f - zai_2) * -2.0f * eta;
            }
        }
        #endregion
    }
}
