/*
 * Solves the square assignment problem: each row of a cost matrix is paired with one column so
 * that the total cost is as small as possible. Run starts with labels x and y taken from the row
 * minima and the column reductions, and greedily matches rows along tight edges, where a cost
 * equals x + y. Each following pass grows one augmenting path from a free row by breadth-first
 * search over tight edges; when the search stalls, the labels shift by the smallest slack to
 * create a new tight edge. Passes repeat until every row is matched, and matchX then gives the
 * column for each row.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;

namespace CNVddCtClusteringAlgorithms
{
    public class HungarianAlgorithm
    {
        /// <summary>
        /// Replaces the matrix for a later Run. Run reallocates all working arrays, so an instance
        /// can be reused.
        /// </summary>
        public double[,] Cost { set { costMatrix = value; } }
        public int[] Map
        {
            get { return matchX; }
        }

        private int n; // Dimension of the matrix
        private double[,] costMatrix;
        private double[] x, y;
        /// <summary>
        /// s and t mark the rows and columns in the current search tree; they are cleared at the
        /// start of each pass.
        /// </summary>
        private bool[] s, t;
        /// <summary>
        /// matchX[row] holds the matched column and matchY[column] the matched row; -1 means free.
        /// </summary>
        int[] matchX, matchY;
        private int maximumMatch;
        /// <summary>
        /// slack[y] is the smallest reduced cost from any tree row to column y, and slackX[y] is
        /// that row.
        /// </summary>
        private double[] slack;
        private int[] slackX;
        /// <summary>
        /// previous[row] is the tree parent row, with -2 marking the root.
        /// </summary>
        private int[] previous;

        public HungarianAlgorithm(double[,] costMatrix)
        {
            this.costMatrix = costMatrix;
        }
        /// <summary>
        /// Example: rows {1, 3} and {2, 5} give x = {1, 2} and y = {0, 2}. The greedy step matches
        /// row 0 to column 0 and leaves row 1 free. A pass from row 1 goes through column 0 to row
        /// 0, then to free column 1, so the result is row 0 → column 1 and row 1 → column 0, total
        /// 5 rather than 6.
        /// </summary>
        public int[] Run()
        {
            // Throws for a non-square matrix.
            n = costMatrix.GetLength(0);
            if (costMatrix.GetLength(1) != n)
            {
                throw new Exception("Error: Numbers of srouces and targets don't match!");
            }
            Initialize();
            Queue<int> queue = new Queue<int>();
            // Each pass adds exactly one match, so at most n passes follow the greedy matching.
            while (this.maximumMatch != n)
            {
                queue.Clear();
                for (int i = 0; i < n; i++)
                {
                    s[i] = t[i] = false;
                }
                int root = 0, X = 0, Y = 0;
                FindRoot(queue, ref root, ref X);
                InitializeSlacks(root);
                while (true)
                {
                    while (queue.Count != 0)
                    {
                        X = queue.Dequeue();
                        double labelX = x[X];
                        for (Y = 0; Y < n; Y++)
                        {
                            double sum = labelX + y[Y];
                            // A tight edge to a free column ends the search, with X and Y naming
                            // the end of the path. A tight edge to a matched column puts that
                            // column into T and that column's row into the tree.
                            if (ApproximatelyEqual(costMatrix[X, Y], sum) && !t[Y])
                            {
                                if (matchY[Y] == -1)
                                {
                                    break;
                                }
                                t[Y] = true;
                                queue.Enqueue(matchY[Y]);
                                AddToTree(matchY[Y], X);
                            }
                        }
                        if (Y < n) { break; }
                    }
                    // Y ≥ n means the queue emptied without reaching a free column.
                    if (Y >= n)
                    {
                        UpdateXYLabelings();
                        for (Y = 0; Y < n; Y++)
                        {
                            // After the label update, columns with zero slack are newly tight. A
                            // comparison with 0 needs an exact zero, which the subtraction
                            // produces for the column that held the minimum slack.
                            if (!t[Y] && ApproximatelyEqual(slack[Y], 0))
                            {
                                if (matchY[Y] == -1)
                                {
                                    X = slackX[Y];
                                    break;
                                }
                                t[Y] = true;
                                // Rows already in the tree are not queued again.
                                if (!s[matchY[Y]])
                                {
                                    queue.Enqueue(matchY[Y]);
                                    AddToTree(matchY[Y], slackX[Y]);
                                }
                            }
                        }
                        // None of the newly tight columns was free, so the search resumes from the
                        // queue.
                        if (Y >= n)
                        {
                            continue;
                        }
                    }
                    break;
                }
                this.maximumMatch++;
                InverseEdgesAlongAugmentionPath(X, Y);
            }
            return this.matchX;
        }
        private void Initialize()
        {
            x = new double[n];
            y = new double[n];
            s = new bool[n];
            t = new bool[n];
            matchX = new int[n];
            matchY = new int[n];
            slack = new double[n];
            slackX = new int[n];
            previous = new int[n];
            InitializeXY();
            InitialMatching();
        }
        /// <summary>
        /// x[i] is the row minimum, and y[j] is the smallest cost[i, j] − x[i] over all rows, so x
        /// + y never exceeds any cost.
        /// </summary>
        private void InitializeXY()
        {
            for (int i = 0; i < n; i++)
            {
                double minJ = this.costMatrix[i, 0];
                for (int j = 0; j < n; j++)
                {
                    if (this.costMatrix[i, j] < minJ)
                    {
                        minJ = this.costMatrix[i, j];
                    }
                    // Stops scanning a row once an exact zero is found; for nonnegative costs
                    // nothing smaller can follow.
                    if (ApproximatelyEqual(minJ, 0))
                    {
                        break;
                    }
                }
                x[i] = minJ;
            }
            for (int j = 0; j < n; j++)
            {
                double minI = this.costMatrix[0, j] - x[0];
                for (int i = 0; i < n; i++)
                {
                    double candidateMinI = this.costMatrix[i, j] - x[i];
                    if (candidateMinI < minI)
                    {
                        minI = candidateMinI;
                    }
                    if (ApproximatelyEqual(minI, 0))
                    {
                        break;
                    }
                }
                y[j] = minI;
            }
        }
        /// <summary>
        /// Rows, in order, each take the first free column they reach through a tight edge.
        /// </summary>
        private void InitialMatching()
        {
            for (int i = 0; i < n; i++)
            {
                this.matchX[i] = this.matchY[i] = -1;
            }
            this.maximumMatch = 0;
            for (int x = 0; x < n; x++)
            {
                for (int y = 0; y < n; y++)
                {
                    double sum = this.x[x] + this.y[y];
                    if (ApproximatelyEqual(this.costMatrix[x, y], sum) && this.matchY[y] == -1)
                    {
                        this.matchX[x] = y;
                        this.matchY[y] = x;
                        this.maximumMatch++;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Picks the lowest-index unmatched row as the root. Its previous entry of -2 tells the
        /// path reversal where to stop.
        /// </summary>
        private void FindRoot(Queue<int> queue, ref int root, ref int X)
        {
            X = 0;
            while (X < n)
            {
                if (this.matchX[X] == -1)
                {
                    queue.Enqueue(X);
                    root = X;
                    this.previous[X] = -2;
                    this.s[X] = true;
                    break;
                }
                X++;
            }
        }
        private void InitializeSlacks(int root)
        {
            for (int y = 0; y < n; y++)
            {
                this.slack[y] = this.costMatrix[root, y] - this.x[root] - this.y[y];
                this.slackX[y] = root;
            }
        }
        /// <summary>
        /// Adds the smallest slack among columns outside T to the tree rows and subtracts it from
        /// the tree columns. Tree edges therefore stay tight, the other slacks drop by that amount,
        /// and at least one outside column reaches zero slack.
        /// </summary>
        private void UpdateXYLabelings()
        {
            double minSlack = double.PositiveInfinity;
            for (int y = 0; y < n; y++)
            {
                if (!this.t[y] && minSlack > this.slack[y])
                {
                    minSlack = this.slack[y];
                }
            }
            for (int i = 0; i < n; i++)
            {
                if (this.s[i])
                {
                    this.x[i] += minSlack;
                }
                if (this.t[i])
                {
                    this.y[i] -= minSlack;
                }
                else
                {
                    this.slack[i] -= minSlack;
                }
            }
        }
        /// <summary>
        /// Puts row X into the tree under previousX, then lowers any column's slack that X can
        /// reach more cheaply and records X as that column's slack row.
        /// </summary>
        private void AddToTree(int X, int previousX)
        {
            this.s[X] = true;
            this.previous[X] = previousX;
            double labelX = this.x[X];
            for (int y = 0; y < n; y++)
            {
                if (this.costMatrix[X, y] - labelX - this.y[y] < this.slack[y])
                {
                    this.slack[y] = this.costMatrix[X, y] - labelX - this.y[y];
                    this.slackX[y] = X;
                }
            }
        }
        /// <summary>
        /// Walks from the path's last row back to the root, matching each row to the column found
        /// beyond it and passing its old column back to its parent. For example, root r0 → c1 (held
        /// by r1) → free c2 ends with r1–c2 and r0–c1.
        /// </summary>
        private void InverseEdgesAlongAugmentionPath(int X, int Y)
        {
            int tempX;
            int x = X, y = Y;
            while (x != -2)
            {
                tempX = this.matchX[x];
                this.matchY[y] = x;
                this.matchX[x] = y;
                x = this.previous[x];
                y = tempX;
            }
        }
        /// <summary>
        /// Uses the same relative tolerance of 1e-12, so a comparison with 0 is true only for an
        /// exact zero.
        /// </summary>
        bool ApproximatelyEqual(double a, double b)
        {
            if (a == b) { return true; }
            double diff = 0.0;
            if (Math.Abs(b) > Math.Abs(a))
            {
                diff = Math.Abs((a - b) / b);
            }
            else
            {
                diff = Math.Abs((a - b) / a);
            }
            double epsilon = 0.000000000001;
            if (diff < epsilon) { return true; }
            return false;
        }
    }
}
