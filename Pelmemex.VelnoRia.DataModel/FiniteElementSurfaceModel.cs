/*
 * Fits a smooth surface of nine-node bi-quadratic elements to a two-dimensional grid of chamber
 * intensities, then flags chambers whose measured value falls far below that surface. Run has to
 * go in order. It builds the node map, gathers the accepted intensities into a column vector, and
 * fills one shape-matrix row per accepted point. It then solves for the nodal values, predicts
 * every grid point from them, and collects outliers from the residuals. The intensity array passed
 * to the constructor is kept by reference, so InvalidateChamberIntensities writes its flags into
 * the caller's array.
 */
using DotNetMatrix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Pelmemex.VelnoRia.DataModel
{
    public class FiniteElementSurfaceModel
    {
        /// <summary>
        /// Number of element rows, along y; CalculateElementIndexAndNaturalCoordinates divides the
        /// y range by it.
        /// </summary>
        private int n;
        /// <summary>
        /// Number of element columns, along x; an element's flat index is row * m + column.
        /// </summary>
        private int m;
        /// <summary>
        /// Nodes per element, passed straight to NodeMap, which accepts only 4 or 9.
        /// </summary>
        private int nen;
        private int numberOfNodes;
        private int numberOfElements;
        public int EMPTY_CHAMBER_UPPER_BOUND = 10000; // increase for reverse cycle effects on raw intensity

        // intensity, x, y, chamberFlags 
        private (int intensity, double x, double y, bool invalid)[,] roxIntensity;
        /// <summary>
        /// Count of all grid points, valid or not; it sizes the per-point arrays, which are indexed
        /// row-major as i * inputDataColumns + j.
        /// </summary>
        private int numberOfDataPoints;
        private int numberOfValidDataPoints;
        private int[] dataPointsToValidDataPointsMap;
        /// <summary>
        /// Column vector of accepted intensities, in the same row-major order in which
        /// SetInterpolationPerInputData assigns shape-matrix rows.
        /// </summary>
        private GeneralMatrix X_i;
        /// <summary>
        /// One row per accepted point and one column per global node; each row holds the
        /// interpolation weights that map nodal values to that point.
        /// </summary>
        private GeneralMatrix S_ia;
        private int inputDataRows;
        private int inputDataColumns;
        private NodeMap nodeMap;
        /// <summary>
        /// Element index and natural coordinates for every grid point, including rejected ones, so
        /// CalculatePredicted can evaluate the surface everywhere.
        /// </summary>
        private (int e, double zai, double eta)[] nodalElementAndNaturalCoordinates;
        public (double predicted, double x, double y, bool invalid)[,] predictedROXIntensity;
        /// <summary>
        /// Fitted value at each global node, one row per node and one column, set by Run.
        /// </summary>
        public GeneralMatrix X_a;
        /// <summary>
        /// Grid positions (row, column) whose residual fell below the outlier limit on the last
        /// call to InvalidateChambers.
        /// </summary>
        public List<(int, int)> InvalidChamberIndices;

        /// <summary>
        /// The numeric values match the local node numbers used by FE_BiquadraticQ9.N: corners 0 to
        /// 3, edge midpoints 4 to 7, centre 8.
        /// </summary>
        private enum BoundaryType
        {
            LowerLeft = 0,
            LowerRight = 1,
            UpperRight = 2,
            UpperLeft = 3,
            Bottom = 4,
            Right = 5,
            Top = 6,
            Left = 7,
            Interior = 8
        }

        /// <summary>
        /// Only stores sizes and data; no fitting happens until Run is called.
        /// </summary>
        public FiniteElementSurfaceModel(int n, int m, int nen, bool constrainConstantSlope, (int, double, double, bool)[,] roxIntensity)
        {
            this.n = n;
            this.m = m;
            this.nen = nen;
            numberOfElements = this.n * this.m;
            this.roxIntensity = roxIntensity;
            inputDataRows = this.roxIntensity.GetLength(0);
            inputDataColumns = this.roxIntensity.GetLength(1);
            numberOfDataPoints = inputDataRows * inputDataColumns;
        }

        public void Run()
        {
            // Must come first, because FormLHS_ShapeMatrix sizes the matrix columns from the node
            // count the map reports.
            GenerateNodeMap();
            FormRHS_LoadVector();
            FormLHS_ShapeMatrix();
            // Solves S_ia · X_a = X_i for the nodal values. With more accepted points than nodes
            // the system is overdetermined, and the result is a least-squares fit to the measured
            // intensities.
            X_a = S_ia.Solve(X_i);
            CalculatePredicted();
            InvalidateChambers();
        }

        /// <summary>
        /// NodeMap throws for any nen other than 4 or 9. With nen = 9 the node count is (2n + 1)(2m
        /// + 1); for example n = 2, m = 3 gives 5 * 7 = 35 columns.
        /// </summary>
        private void GenerateNodeMap()
        {
            try
            {
                nodeMap = new NodeMap(n, m, nen);
            }
            catch (Exception e)
            {
                throw e;
            }

            numberOfNodes = nodeMap.NumberOfNodes;
        }

        /// <summary>
        /// Walks the grid row-major and keeps only points that pass IsGoodData, so each X_i row
        /// lines up with the S_ia row built in the same order.
        /// </summary>
        private void FormRHS_LoadVector()
        {
            // Each entry pairs an accepted intensity with its flat grid index, counted over all
            // points including rejected ones.
            var filteredList = new List<(double, int)>();
            int index = 0;
            for (int i = 0; i < inputDataRows; i++)
            {
                for (int j = 0; j < inputDataColumns; j++)
                {
                    (var intensity, var x, var y, var invalid) = roxIntensity[i, j];
                    bool accept = IsGoodData(invalid, intensity);
                    if (accept)
                    {
                        filteredList.Add((intensity, index));
                    }

                    index++;
                }
            }

            // A grid point left at -1 here was rejected and has no row in X_i.
            dataPointsToValidDataPointsMap = new int[numberOfDataPoints];
            for (int i = 0; i < numberOfDataPoints; i++)
            {
                dataPointsToValidDataPointsMap[i] = -1;
            }

            numberOfValidDataPoints = filteredList.Count;
            // These locals shadow the element counts n and m; here they are just the X_i
            // dimensions.
            int m = numberOfValidDataPoints;
            int n = 1;
            X_i = new GeneralMatrix(m, n);
            int count = 0;
            foreach ((var intensity, var dataPointIndex) in filteredList)
            {
                X_i.Array[count][0] = intensity;
                dataPointsToValidDataPointsMap[dataPointIndex] = count;
                count++;
            }
        }

        /// <summary>
        /// Tests if the intensity is above the boundary for empty wells.
        /// </summary>
        /// <param name="invalid"></param>
        /// <param name="intensity"></param>
        /// <returns>[true] Above boundary. [false] Below boundary.</returns>
        private bool IsGoodData(bool invalid, int intensity)
        {
            // Both conditions must hold, so a flagged point is dropped even if it is bright, and
            // an intensity exactly equal to the bound counts as empty.
            return invalid == false && intensity > EMPTY_CHAMBER_UPPER_BOUND;
        }

        /// <summary>
        /// Must run after FormRHS_LoadVector, because the row count comes from
        /// numberOfValidDataPoints.
        /// </summary>
        private void FormLHS_ShapeMatrix()
        {
            int m = numberOfValidDataPoints;
            int n = numberOfNodes;
            S_ia = new GeneralMatrix(m, n);

            // Set interpolation matrix per input data (ROX intensity)
            SetInterpolationPerInputData();
        }

        /// <summary>
        /// The acceptance test below repeats IsGoodData, so the row counter here advances exactly
        /// as the X_i rows were filled. The returned count is not used by FormLHS_ShapeMatrix.
        /// </summary>
        private int SetInterpolationPerInputData()
        {
            (var xMin, var xMax, var yMin, var yMax) = CalculateInputDataXYRanges();

            // Coordinates are computed and stored for every point before filtering, because
            // predictions are later made for all points.
            nodalElementAndNaturalCoordinates = new (int, double, double)[numberOfDataPoints];
            int validDataPointsCount = 0;
            for (int i = 0; i < inputDataRows; i++)
            {
                int oneDIndex = i * inputDataColumns;
                for (int j = 0; j < inputDataColumns; j++)
                {
                    (var intensity, var x, var y, var invalid) = roxIntensity[i, j];
                    int nodalDataIndex = oneDIndex + j;
                    (var elementIndex, var zai, var eta) = nodalElementAndNaturalCoordinates[nodalDataIndex] = CalculateElementIndexAndNaturalCoordinates(x, y, (xMin, xMax, yMin, yMax));
                    if (invalid == false && intensity > EMPTY_CHAMBER_UPPER_BOUND)
                    {
                        // Find index of element
                        int elementRowIndex = elementIndex / m;
                        // Matches the flat numbering row * m + column produced by
                        // CalculateElementIndexAndNaturalCoordinates.
                        int elementColumnIndex = elementIndex % m;

                        // Find element's boundary types
                        var boundaryType = GetBoundaryTypeForDataOnElementBoundary(zai, eta);
                        // The current valid-point count is the S_ia row index, so each accepted
                        // point writes to exactly one row.
                        SetShapeMatrixByBoundaryType(elementRowIndex, elementColumnIndex, boundaryType, validDataPointsCount, elementIndex, zai, eta);

                        validDataPointsCount++;
                    }
                }
            }

            return validDataPointsCount;
        }

        /// <summary>
        /// The bounds come from all points, rejected ones included, so the element grid always
        /// spans the full measured x and y extent.
        /// </summary>
        private (double, double, double, double) CalculateInputDataXYRanges()
        {
            double xMin = double.MaxValue;
            double xMax = double.MinValue;
            double yMin = double.MaxValue;
            double yMax = double.MinValue;
            for (int i = 0; i < inputDataRows; i++)
            {
                for (int j = 0; j < inputDataColumns; j++)
                {
                    (var intensity, var x, var y, var invalid) = roxIntensity[i, j];

                    // Determine range of input data
                    if (x < xMin)
                    {
                        xMin = x;
                    }

                    if (x > xMax)
                    {
                        xMax = x;
                    }

                    if (y < yMin)
                    {
                        yMin = y;
                    }

                    if (y > yMax)
                    {
                        yMax = y;
                    }
                }
            }

            return (xMin, xMax, yMin, yMax);
        }

        /// <summary>
        /// Splits the x and y extents into m by n equal cells and maps the point into its cell's
        /// natural coordinates from -1 to +1. For example, with xMin = 0, xMax = 10 and m = 5, dx =
        /// 2, and x = 3 lands in column 1 with zai = 0.
        /// </summary>
        private (int elementIndex, double zai, double eta) CalculateElementIndexAndNaturalCoordinates(double x, double y, (double xMin, double xMax, double yMin, double yMax) xyRange)
        {
            // Calculate element and node num
            double dx = (xyRange.xMax - xyRange.xMin) / m; // m number of elements in x-direction 
            // x is shifted so the left edge of the grid is 0.
            x = x - xyRange.xMin;
            int xElementIndex = (int)(x / dx);
            // A point exactly on xMax would get index m, one past the last column. Clamping keeps
            // it in the last element with zai = +1; for example, x = 10 in the case above gives xr
            // = 2 and zai = 1.
            if (xElementIndex == m)
            {
                xElementIndex--;
            }

            var xo = xElementIndex * dx;
            var xr = x - xo;

            // calculate zai within [-1, +1] range
            double midpointInX = dx / 2;
            double zai = (xr - midpointInX) / midpointInX;

            double dy = (xyRange.yMax - xyRange.yMin) / n; // n number of elements in y-direction 
            // y is measured downward from yMax, so element row 0 holds the largest y values and
            // eta = -1 is an element's edge nearest yMax.
            y = xyRange.yMax - y;
            int yElementIndex = (int)(y / dy);
            if (yElementIndex == n)
            {
                yElementIndex--;
            }

            double yo = yElementIndex * dy;
            var yr = y - yo;

            // calculate eta within [-1, +1] range
            double midpointInY = dy / 2;
            double eta = (yr - midpointInY) / midpointInY;

            // Row-major flat element index, the same numbering NodeMap uses for LocalToGlobal
            // rows.
            return (yElementIndex * m + xElementIndex, zai, eta);
        }

        /// <summary>
        /// A coordinate within 0.005 of ±1 counts as lying on that edge. Corners are tested first,
        /// so a point near both edges is treated as a corner rather than an edge.
        /// </summary>
        private BoundaryType GetBoundaryTypeForDataOnElementBoundary(double zai, double eta)
        {
            // Get boundary type (2D)
            if (Math.Abs(zai - -1) < 0.005 && Math.Abs(eta - -1) < 0.005)
            {
                // Lower left (Q9 node #1)
                return BoundaryType.LowerLeft;
            }
            if (Math.Abs(zai - 1) < 0.005 && Math.Abs(eta - -1) < 0.005)
            {
                // Lower right (Q9 node #2)
                return BoundaryType.LowerRight;
            }
            if (Math.Abs(zai - 1) < 0.005 && Math.Abs(eta - 1) < 0.005)
            {
                // Upper right (Q9 node #3)
                return BoundaryType.UpperRight;
            }
            if (Math.Abs(zai - -1) < 0.005 && Math.Abs(eta - 1) < 0.005)
            {
                // Upper left (Q9 node #4)
                return BoundaryType.UpperLeft;
            }
            if (Math.Abs(eta - -1) < 0.005)
            {
                // Bottom border - along x-axis
                return BoundaryType.Bottom;
            }
            if (Math.Abs(zai - 1) < 0.005)
            {
                // Right border - along y-axis
                return BoundaryType.Right;
            }
            if (Math.Abs(eta - 1) < 0.005)
            {
                // Top border - along x-axis
                return BoundaryType.Top;
            }
            if (Math.Abs(zai - -1) < 0.005)
            {
                // Left border - along y-axis
                return BoundaryType.Left;
            }

            // Not on element boundary
            return BoundaryType.Interior;
        }

        /// <summary>
        /// Points inside an element get one evaluation in their own element. Points on an edge or
        /// corner are spread over every element that shares it.
        /// </summary>
        private void SetShapeMatrixByBoundaryType(int elementRowIndex, int elementColumnIndex, BoundaryType boundaryType, int validDataPointsCount, int e, double zai, double eta)
        {
            // Elements other than those at boundaries
            if (boundaryType == BoundaryType.Interior)
            {
                SetShapeMatrix(validDataPointsCount, e, zai, eta);
                return;
            }

            /// [Case 1] Bottom border - along x-axis
            if (boundaryType == BoundaryType.Bottom)
            {
                SetShapeMatrixBottomType(elementRowIndex, elementColumnIndex, validDataPointsCount, e, zai, eta);
                return;
            }

            /// [Case 2] right border - along y-axis
            if (boundaryType == BoundaryType.Right)
            {
                SetShapeMatrixRightType(elementRowIndex, elementColumnIndex, validDataPointsCount, e, zai, eta);
                return;
            }

            /// [Case 3] Top border - along x-axis
            if (boundaryType == BoundaryType.Top)
            {
                SetShapeMatrixTopType(elementRowIndex, elementColumnIndex, validDataPointsCount, e, zai, eta);
                return;
            }

            /// [Case 4] Left border - along y-axis
            if (boundaryType == BoundaryType.Left)
            {
                SetShapeMatrixLeftType(elementRowIndex, elementColumnIndex, validDataPointsCount, e, zai, eta);
                return;
            }

            /// [Case 5] Lower left (Q9 node #1)
            if (boundaryType == BoundaryType.LowerLeft)
            {
                SetShapeMatrixLowerLeftType(elementRowIndex, elementColumnIndex, validDataPointsCount, e, zai, eta);
                return;
            }

            /// [Case 6] Lower right (Q9 node #2)
            if (boundaryType == BoundaryType.LowerRight)
            {
                SetShapeMatrixLowerRightType(elementRowIndex, elementColumnIndex, validDataPointsCount, e, zai, eta);
                return;
            }

            /// [Case 7] Upper right (Q9 node #3)
            if (boundaryType == BoundaryType.UpperRight)
            {
                SetShapeMatrixUpperRightType(elementRowIndex, elementColumnIndex, validDataPointsCount, e, zai, eta);
                return;
            }

            /// [Case 8] Upper left (Q9 node #4)
            if (boundaryType == BoundaryType.UpperLeft)
            {
                SetShapeMatrixUpperLeftType(elementRowIndex, elementColumnIndex, validDataPointsCount, e, zai, eta);
                return;
            }
        }

        /// <summary>
        /// Snaps eta to -1 in this element and to +1 in element e - m, which shares that edge. Each
        /// gets half the weight. Because the shared edge nodes are the same global columns, the two
        /// halves add up to one full evaluation, and a grid-edge element with no such neighbour
        /// takes the full weight alone.
        /// </summary>
        private void SetShapeMatrixBottomType(int elementRowIndex, int elementColumnIndex, int validDataPointsCount, int e, double zai, double eta)
        {
            bool hasUpperElement = elementRowIndex > 0; // has element above
            double factor = 1;
            if (hasUpperElement)
            {
                factor = 0.5;
            }
            SetShapeMatrix(validDataPointsCount, e, zai, -1, factor);
            if (hasUpperElement)
            {
                SetShapeMatrix(validDataPointsCount, e - m, zai, +1, factor);
            }
        }

        /// <summary>
        /// Snaps zai to +1 here and to -1 in the next column's element e + 1. That neighbour exists
        /// only while the column is below m - 1, and then each element gets half the weight.
        /// </summary>
        private void SetShapeMatrixRightType(int elementRowIndex, int elementColumnIndex, int validDataPointsCount, int e, double zai, double eta)
        {
            bool hasLeftElement = elementColumnIndex < m - 1;
            double factor = 1;
            if (hasLeftElement)
            {
                factor = 0.5;
            }
            SetShapeMatrix(validDataPointsCount, e, +1, eta, factor);
            if (hasLeftElement)
            {
                SetShapeMatrix(validDataPointsCount, e + 1, -1, eta, factor);
            }
        }

        /// <summary>
        /// Mirror of the bottom case: eta is snapped to +1 here and to -1 in element e + m, the
        /// next row, which exists only while the row is below n - 1.
        /// </summary>
        private void SetShapeMatrixTopType(int elementRowIndex, int elementColumnIndex, int validDataPointsCount, int e, double zai, double eta)
        {
            bool hasLowerElement = elementRowIndex < n - 1;
            double factor = 1;
            if (hasLowerElement)
            {
                factor = 0.5;
            }
            SetShapeMatrix(validDataPointsCount, e, zai, +1, factor);
            if (hasLowerElement)
            {
                SetShapeMatrix(validDataPointsCount, e + m, zai, -1, factor);
            }
        }

        /// <summary>
        /// Snaps zai to -1 here and to +1 in the previous column's element e - 1, which exists only
        /// when the column is above 0.
        /// </summary>
        private void SetShapeMatrixLeftType(int elementRowIndex, int elementColumnIndex, int validDataPointsCount, int e, double zai, double eta)
        {
            bool hasRightElement = elementColumnIndex > 0;
            double factor = 1;
            if (hasRightElement)
            {
                factor = 0.5;
            }
            SetShapeMatrix(validDataPointsCount, e, -1, eta, factor);
            if (hasRightElement)
            {
                SetShapeMatrix(validDataPointsCount, e - 1, +1, eta, factor);
            }
        }

        /// <summary>
        /// The point is snapped onto the node itself, where that node's shape function is 1 and all
        /// the others are 0. Each element sharing the node gets an equal share. An interior corner
        /// has four elements at 0.25 each, a grid-edge corner has two at 0.5, and the grid's own
        /// corner has one at 1, so the row always carries a total weight of 1 on that single global
        /// node.
        /// </summary>
        private void SetShapeMatrixLowerLeftType(int elementRowIndex, int elementColumnIndex, int validDataPointsCount, int e, double zai, double eta)
        {
            double factor = 1;
            // Row 0 has no element at e - m and column 0 has none at e - 1, so those neighbours
            // are counted only when the index is above 0.
            if (elementRowIndex > 0 && elementColumnIndex > 0)
            {
                factor = 0.25;
            }
            else if (elementRowIndex > 0 || elementColumnIndex > 0)
            {
                factor = 0.5;
            }

            // 1
            SetShapeMatrix(validDataPointsCount, e, -1, -1, factor);

            // 2
            if (elementRowIndex > 0)
            {
                SetShapeMatrix(validDataPointsCount, e - m, -1, +1, factor);
            }

            // 3
            if (elementColumnIndex > 0)
            {
                SetShapeMatrix(validDataPointsCount, e - 1, +1, -1, factor);
            }

            // 4
            if (elementRowIndex > 0 && elementColumnIndex > 0)
            {
                SetShapeMatrix(validDataPointsCount, e - 1 - m, +1, +1, factor);
            }
        }

        /// <summary>
        /// Same scheme as the lower-left case, but the neighbours are e - m above and e + 1 in the
        /// next column, limited by row &gt; 0 and column &lt; m - 1.
        /// </summary>
        private void SetShapeMatrixLowerRightType(int elementRowIndex, int elementColumnIndex, int validDataPointsCount, int e, double zai, double eta)
        {
            double factor = 1;
            if (elementRowIndex > 0 && elementColumnIndex < m - 1)
            {
                factor = 0.25;
            }
            else if (elementRowIndex > 0 || elementColumnIndex < m - 1)
            {
                factor = 0.5;
            }

            // Lower right
            // 1
            SetShapeMatrix(validDataPointsCount, e, +1, -1, factor);

            // 2
            if (elementRowIndex > 0)
            {
                SetShapeMatrix(validDataPointsCount, e - m, +1, +1, factor);
            }

            // 3
            if (elementColumnIndex < m - 1)
            {
                SetShapeMatrix(validDataPointsCount, e + 1, -1, -1, factor);
            }

            // 4
            if (elementRowIndex > 0 && elementColumnIndex < m - 1)
            {
                SetShapeMatrix(validDataPointsCount, e + 1 - m, -1, +1, factor);
            }
        }


        /// <summary>
        /// Neighbours are e + m and e + 1, limited by row &lt; n - 1 and column &lt; m - 1. The
        /// diagonal element e + 1 + m gets the node as its opposite corner (-1, -1).
        /// </summary>
        private void SetShapeMatrixUpperRightType(int elementRowIndex, int elementColumnIndex, int validDataPointsCount, int e, double zai, double eta)
        {
            double factor = 1;
            if (elementRowIndex < n - 1 && elementColumnIndex < m - 1)
            {
                factor = 0.25;
            }
            else if (elementRowIndex < n - 1 || elementColumnIndex < m - 1)
            {
                factor = 0.5;
            }

            // 1
            SetShapeMatrix(validDataPointsCount, e, +1, +1, factor);

            // 2
            if (elementRowIndex < n - 1)
            {
                SetShapeMatrix(validDataPointsCount, e + m, +1, -1, factor);
            }

            // 3
            if (elementColumnIndex < m - 1)
            {
                SetShapeMatrix(validDataPointsCount, e + 1, -1, +1, factor);
            }

            // 4
            if (elementRowIndex < n - 1 && elementColumnIndex < m - 1)
            {
                SetShapeMatrix(validDataPointsCount, e + 1 + m, -1, -1, factor);
            }
        }

        /// <summary>
        /// Neighbours are e + m and e - 1, limited by row &lt; n - 1 and column &gt; 0. The
        /// diagonal element e - 1 + m meets the node at its (+1, -1) corner.
        /// </summary>
        private void SetShapeMatrixUpperLeftType(int elementRowIndex, int elementColumnIndex, int validDataPointsCount, int e, double zai, double eta)
        {
            double factor = 1;
            if (elementRowIndex < n - 1 && elementColumnIndex > 0)
            {
                factor = 0.25;
            }
            else if (elementRowIndex < n - 1 || elementColumnIndex > 0)
            {
                factor = 0.5;
            }

            // 1
            SetShapeMatrix(validDataPointsCount, e, -1, +1, factor);

            // 2
            if (elementRowIndex < n - 1)
            {
                SetShapeMatrix(validDataPointsCount, e + m, -1, -1, factor);
            }

            // 3
            if (elementColumnIndex > 0)
            {
                SetShapeMatrix(validDataPointsCount, e - 1, +1, +1, factor);
            }

            // 4
            if (elementRowIndex < n - 1 && elementColumnIndex > 0)
            {
                SetShapeMatrix(validDataPointsCount, e - 1 + m, +1, -1, factor);
            }
        }

        /// <summary>
        /// Adds factor times each of the nine shape values at (zai, eta) into the given S_ia row at
        /// this element's global node columns. Because it adds rather than overwrites, several
        /// calls for one shared point accumulate into the same row.
        /// </summary>
        private void SetShapeMatrix(int validDataPointsCount, int e, double zai, double eta, double factor = 1)
        {
            FE_BiquadraticQ9 fe_q9 = new FE_BiquadraticQ9((zai, eta));
            fe_q9.SetShapeMatrix(S_ia, rowIndex: validDataPointsCount, elementIndex: e, nodeMap, factor: factor);
        }

        /// <summary>
        /// Must follow the solve, because it reads X_a; it fills a prediction for every grid point,
        /// rejected or not.
        /// </summary>
        private void CalculatePredicted()
        {
            predictedROXIntensity = new (double predicted, double x, double y, bool invalid)[inputDataRows, inputDataColumns];
            for (int i = 0; i < inputDataRows; i++)
            {
                int oneDIndex = i * inputDataColumns;
                for (int j = 0; j < inputDataColumns; j++)
                {
                    int nodalDataIndex = oneDIndex + j;
                    (var e, var zai, var eta) = nodalElementAndNaturalCoordinates[nodalDataIndex];
                    var fe_q9 = new FE_BiquadraticQ9((zai, eta));
                    // Only the point's own element is used, even for points on shared edges. There
                    // the adjacent bi-quadratic elements share nodes, so the surface takes the
                    // same value from either side.
                    var predictedR = fe_q9.Interpolate(X_a, e, nodeMap);

                    (var intensity, var x, var y, var invalid) = roxIntensity[i, j];
                    predictedROXIntensity[i, j] = (predictedR, x, y, invalid);
                }
            }
        }

        /// <summary>
        /// Must follow CalculatePredicted. Residuals and their statistics use every grid point,
        /// empty and flagged ones included, while the flagging loop below skips points already
        /// marked invalid.
        /// </summary>
        private void InvalidateChambers()
        {
            // Calc residuals between measured y_i and predicted (y_hat)_i
            double[,] residualsArray = new double[inputDataRows, inputDataColumns];
            residualsArray.Initialize();
            double count = 0;
            double residualsSum = 0;
            double residualsSquaredSum = 0;
            for (int i = 0; i < inputDataRows; i++)
            {
                for (int j = 0; j < inputDataColumns; j++)
                {
                    var yHat = predictedROXIntensity[i, j].predicted;
                    (var y, var x, var yy, var invalid) = roxIntensity[i, j];
                    // A measurement below the fitted surface gives a negative residual.
                    var r = y - yHat; // Residual = y_i - yHat

                    residualsArray[i, j] = r;
                    residualsSum += r;
                    // Squares are summed so the population standard deviation can be taken as
                    // sqrt(mean of squares minus squared mean), with no second pass.
                    residualsSquaredSum += Math.Pow(r, 2);
                    count++;
                }
            }

            // Calc mean
            var mean = residualsSum / count;

            // Calc standard deviation: sigma = sqrt ( (1/N) ∗ SUM(i = 1→N) ( xi - µ )²  )
            var sigma = Math.Sqrt((residualsSquaredSum / count) - Math.Pow(mean, 2));

            // Set limit
            var limit = mean - (5 * sigma);

            // Exclude using limit
            InvalidChamberIndices = new List<(int, int)>();
            // Only residuals below mean - 5σ are flagged, so only chambers reading far below the
            // surface are caught. For example, mean 0 and σ = 100 give a limit of -500, so a
            // chamber measuring 9000 where 9600 was predicted (r = -600) is listed.
            for (int i = 0; i < inputDataRows; i++)
            {
                for (int j = 0; j < inputDataColumns; j++)
                {
                    if (roxIntensity[i, j].invalid)
                    {
                        continue;
                    }

                    var p = residualsArray[i, j];
                    if (p < limit)
                    {
                        if (InvalidChamberIndices.Contains((i, j)) == false)
                        {
                            InvalidChamberIndices.Add((i, j));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs Run to have been called, since it recomputes the outlier list from the current
        /// predictions. It does not refit the surface; a later Run would treat the newly flagged
        /// chambers as rejected.
        /// </summary>
        public void InvalidateChamberIntensities()
        {
            // Set invalid flags for chambers found by InvalidateChambers()
            InvalidateChambers();
            foreach ((var i, var j) in InvalidChamberIndices)
            {
                // Writing through the array element changes the caller's array in place, because
                // roxIntensity is the same array object passed to the constructor.
                roxIntensity[i, j].invalid = true;
            }
        }

        /// <summary>
        /// Needs Run first, since it reads predictedROXIntensity. The file is overwritten, not
        /// appended to.
        /// </summary>
        public void ExportForExcelSurfacePlot(string filepath)
        {
            // Export predited surface for excel surface plot
            var enableAppending = false;
            // Writes three grid blocks of comma-separated values, each row ending with a trailing
            // comma, with a blank line after each block and a final line giving the residual
            // standard deviation.
            using (var outputFile = new StreamWriter(filepath, enableAppending))
            {
                // Write original data
                outputFile.WriteLine("Raw ROX Intensity");
                for (int i = 0; i < inputDataRows; i++)
                {
                    for (int j = 0; j < inputDataColumns; j++)
                    {
                        (var intensity, var x, var y, var invalid) = roxIntensity[i, j];
                        // Intensity is an int, so "F4" appends four zero decimals, for example
                        // 12000.0000.
                        outputFile.Write(intensity.ToString("F4") + ",");
                    }
                    outputFile.WriteLine();
                }
                outputFile.WriteLine();

                // Write predicted surface
                outputFile.WriteLine("Predicted ROX Intensity");
                for (int i = 0; i < inputDataRows; i++)
                {
                    for (int j = 0; j < inputDataColumns; j++)
                    {
                        var yHat = predictedROXIntensity[i, j].predicted;
                        outputFile.Write(yHat.ToString("F4") + ",");
                    }
                    outputFile.WriteLine();
                }
                outputFile.WriteLine();

                // Export residuals
                outputFile.WriteLine("Residuals");
                double count = 0;
                double residualsSum = 0;
                double residualsSquaredSum = 0;
                for (int i = 0; i < inputDataRows; i++)
                {
                    for (int j = 0; j < inputDataColumns; j++)
                    {
                        var yHat = predictedROXIntensity[i, j].predicted;
                        (var y, var x, var yy, var invalid) = roxIntensity[i, j];
                        // Residuals here include every grid point, so the σ written below matches
                        // the one InvalidateChambers uses for its limit.
                        var r = y - yHat; // Residual = y_i - yHat
                        residualsSum += r;
                        residualsSquaredSum += Math.Pow(r, 2);
                        count++;
                        outputFile.Write(r.ToString("F4") + ",");
                    }
                    outputFile.WriteLine();
                }
                outputFile.WriteLine();

                // Calc mean
                var mean = residualsSum / count;

                // Calc standard deviation: sigma = sqrt ( (1/N) ∗ SUM(i = 1→N) ( xi - µ )²  )
                var sigma = Math.Sqrt((residualsSquaredSum / count) - Math.Pow(mean, 2));

                outputFile.WriteLine("Residuals Standard Deviation: σ = " + sigma.ToString("F4"));
                outputFile.WriteLine();
            }
        }
    }
}
