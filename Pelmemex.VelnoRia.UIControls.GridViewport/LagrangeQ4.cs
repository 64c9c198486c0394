/*
 * Interpolates points inside a four-cornered shape bilinearly from corner points x[1] to x[4],
 * with natural coordinates zai and eta each running from -1 to 1; x[0] is not read. Each public
 * method first stores its natural coordinate in the shared zai and eta fields and then reads the
 * shape-function properties, so one instance must not be used by two callers at once.
 */
using System.Drawing;

namespace Pelmemex.VelnoRia.UIControls.GridViewport
{
    public class LagrangeQ4 : ILagrange
    {
        //x[1]|3
        //x[2]|2
        //x[3]|4
        //x[4]|1
        public PointF[] x { get; set; }

        /// <summary>
        /// Shared state written through Zai and read by every shape-function property.
        /// </summary>
        private float zai;
        private float eta;
        public PointF Zai
        {
            get { return new PointF(zai, eta); }
            set
            {
                zai = value.X;
                eta = value.Y;
            }
        }

        /// <summary>
        /// The array is held by reference, so later changes to the caller's handle array show up in
        /// the next interpolation.
        /// </summary>
        public LagrangeQ4(PointF[] x)
        {
            this.x = x;
        }

        /// <summary>
        /// Weighted sum of the four corners: at (0, 0) every weight is 1/4 and the result is their
        /// average, while at (-1, -1) only N1 is 1, giving x[1].
        /// </summary>
        public PointF GetInteriorPoint(PointF Zai)
        {
            this.Zai = Zai;
            float x = N1 * this.x[1].X + N2 * this.x[2].X + N3 * this.x[3].X + N4 * this.x[4].X;
            float y = N1 * this.x[1].Y + N2 * this.x[2].Y + N3 * this.x[3].Y + N4 * this.x[4].Y;
            return new PointF(x, y);
        }

        public void SetShapeFunctions(DotNetMatrix.GeneralMatrix shapeMatrix, int rowIndex, PointF Zai)
        {
            // not implemented
        }
        /// <summary>
        /// Column 0 holds derivatives with respect to zai and column 1 with respect to eta; row 0
        /// is for x and row 1 for y.
        /// </summary>
        public float[,] JacobianMatrix(PointF Zai)
        {
            this.Zai = Zai;

            float[,] m = new float[2, 2];

            // Calculate r(${\zeta i}^k) Jacobian matrix
            float dx_dzai = N1_zai * x[1].X + N2_zai * x[2].X + N3_zai * x[3].X + N4_zai * x[4].X;
            float dx_deta = N1_eta * x[1].X + N2_eta * x[2].X + N3_eta * x[3].X + N4_eta * x[4].X;

            float dy_dzai = N1_zai * x[1].Y + N2_zai * x[2].Y + N3_zai * x[3].Y + N4_zai * x[4].Y;
            float dy_deta = N1_eta * x[1].Y + N2_eta * x[2].Y + N3_eta * x[3].Y + N4_eta * x[4].Y;

            m[0, 0] = dx_dzai;
            m[0, 1] = dx_deta;

            m[1, 0] = dy_dzai;
            m[1, 1] = dy_deta;

            return m;
        }

        public float[,] InverseOfJacobianMatrix(PointF Zai)
        {
            this.Zai = Zai;
            return GetInverseMatrix(JacobianMatrix(Zai));
        }

        /// <summary>
        /// Inverts by the 2×2 adjugate over the determinant; a zero determinant, as for a collapsed
        /// shape, yields infinite or NaN entries rather than an exception, since float division
        /// does not throw.
        /// </summary>
        private float[,] GetInverseMatrix(float[,] m)
        {
            float den = m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0];

            return new float[,] { { m[1, 1] / den, -m[0, 1] / den }, { -m[1, 0] / den, m[0, 0] / den } };
        }

        /// <summary>
        /// Edges are straight in this mapping, so each edge method returns two end points; on the
        /// top edge eta = -1 makes N3 and N4 zero, so only x[1] and x[2] are summed. Taking top,
        /// right, bottom and left in turn walks x[1] to x[2] to x[3] to x[4] and back to x[1].
        /// </summary>
        public PointF[] GetTopCurvePoints(int numberOfPoints)
        {
            PointF[] points = new PointF[2];
            for (int i = 0; i < 2; i++)
            {
                Zai = new PointF(-1 + 2 * i, -1);
                float x = N1 * this.x[1].X + N2 * this.x[2].X;
                float y = N1 * this.x[1].Y + N2 * this.x[2].Y;
                points[i] = new PointF(x, y);
            }
            return points;
        }

        public PointF[] GetRightCurvePoints(int numberOfPoints)
        {
            PointF[] points = new PointF[2];
            for (int i = 0; i < 2; i++)
            {
                Zai = new PointF(1, -1 + 2 * i);
                float x = N2 * this.x[2].X + N3 * this.x[3].X;
                float y = N2 * this.x[2].Y + N3 * this.x[3].Y;
                points[i] = new PointF(x, y);
            }
            return points;
        }

        public PointF[] GetBottomCurvePoints(int numberOfPoints)
        {
            PointF[] points = new PointF[2];
            for (int i = 0; i < 2; i++)
            {
                Zai = new PointF(1 - 2 * i, 1);
                float x = N3 * this.x[3].X + N4 * this.x[4].X;
                float y = N3 * this.x[3].Y + N4 * this.x[4].Y;
                points[i] = new PointF(x, y);
            }
            return points;
        }

        public PointF[] GetLeftCurvePoints(int numberOfPoints)
        {
            PointF[] points = new PointF[2];
            for (int i = 0; i < 2; i++)
            {
                Zai = new PointF(-1, 1 - 2 * i);
                float x = N4 * this.x[4].X + N1 * this.x[1].X;
                float y = N4 * this.x[4].Y + N1 * this.x[1].Y;
                points[i] = new PointF(x, y);
            }
            return points;
        }

        /// <summary>
        /// Each Ni is 1 at its own corner and 0 at the other three, and the four always add up to
        /// 1.
        /// </summary>
        private float N1 { get { return (1 - zai) * (1 - eta) / 4f; } }
        private float N2 { get { return (1 + zai) * (1 - eta) / 4f; } }
        private float N3 { get { return (1 + zai) * (1 + eta) / 4f; } }
        private float N4 { get { return (1 - zai) * (1 + eta) / 4f; } }
        /// <summary>
        /// Partial derivatives of the Ni with respect to zai and eta, read by JacobianMatrix.
        /// </summary>
        private float N1_zai { get { return -(1 - eta) / 4f; } }
        private float N1_eta { get { return -(1 - zai) / 4f; } }
        private float N2_zai { get { return (1 - eta) / 4f; } }
        private float N2_eta { get { return -(1 + zai) / 4f; } }
        private float N3_zai { get { return (1 + eta) / 4f; } }
        private float N3_eta { get { return (1 + zai) / 4f; } }
        private float N4_zai { get { return -(1 + eta) / 4f; } }
        private float N4_eta { get { return (1 - zai) / 4f; } }

    }
}
