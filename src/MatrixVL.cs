/*
 * Provides a dense float matrix whose size is fixed at construction and read back from the array's
 * dimensions. transpose, inverse and both products each return a newly allocated matrix or vector
 * and leave their operands unchanged.
 */
using System;

namespace HairPhysics
{
    /// <summary>
    /// A float matrix of any size, for the least-squares projection onto the example poses.
    /// </summary>
    [Serializable]
    public class MatrixVL
    {
        private readonly float[,] values;

        public MatrixVL(int rows, int cols)
        {
            this.values = new float[rows, cols];
        }

        private int rows
        {
            get { return this.values.GetLength(0); }
        }

        private int cols
        {
            get { return this.values.GetLength(1); }
        }

        /// <summary>
        /// Indices are not checked beyond the array itself, so an out-of-range index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float this[int i, int j]
        {
            get { return this.values[i, j]; }
            set { this.values[i, j] = value; }
        }

        public MatrixVL transpose
        {
            get
            {
                MatrixVL result = new MatrixVL(this.cols, this.rows);
                for (int i = 0; i < this.rows; i++)
                {
                    for (int j = 0; j < this.cols; j++)
                    {
                        result[j, i] = this[i, j];
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Inverse of a square matrix by Gauss-Jordan elimination with partial pivoting.
        /// </summary>
        public MatrixVL inverse
        {
            get
            {
                int n = this.rows;
                double[,] a = new double[n, 2 * n];
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        a[i, j] = this[i, j];
                    }
                    a[i, n + i] = 1;
                }

                for (int col = 0; col < n; col++)
                {
                    // Partial pivoting chooses the row at or below the diagonal with the largest
                    // entry in this column, which limits rounding growth.
                    int pivot = col;
                    for (int i = col + 1; i < n; i++)
                    {
                        if (Math.Abs(a[i, col]) > Math.Abs(a[pivot, col]))
                        {
                            pivot = i;
                        }
                    }
                    // The whole row is swapped, including the right half, so that the row
                    // operations are recorded in the right half.
                    for (int j = 0; j < 2 * n; j++)
                    {
                        double swap = a[col, j];
                        a[col, j] = a[pivot, j];
                        a[pivot, j] = swap;
                    }

                    // Dividing by the pivot makes the diagonal entry 1.
                    double scale = a[col, col];
                    for (int j = 0; j < 2 * n; j++)
                    {
                        a[col, j] /= scale;
                    }
                    // Removes this column from every other row, both above and below, which is the
                    // Gauss-Jordan step that needs no back substitution. Example: [[0,1],[2,0]]
                    // swaps its rows, scales, eliminates, and returns [[0,0.5],[1,0]].
                    for (int i = 0; i < n; i++)
                    {
                        double factor = a[i, col];
                        if (i == col || factor == 0)
                        {
                            continue;
                        }
                        for (int j = 0; j < 2 * n; j++)
                        {
                            a[i, j] -= factor * a[col, j];
                        }
                    }
                }

                MatrixVL result = new MatrixVL(n, n);
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        // Only the right half is copied back, narrowed to float.
                        result[i, j] = (float)a[i, n + j];
                    }
                }
                return result;
            }
        }

        public static MatrixVL operator *(MatrixVL a, MatrixVL b)
        {
            // The result has a.rows rows and b.cols columns, and each entry sums over a.cols
            // terms, so b must have at least a.cols rows.
            MatrixVL result = new MatrixVL(a.rows, b.cols);
            for (int i = 0; i < a.rows; i++)
            {
                for (int j = 0; j < b.cols; j++)
                {
                    float sum = 0;
                    for (int k = 0; k < a.cols; k++)
                    {
                        sum += a[i, k] * b[k, j];
                    }
                    result[i, j] = sum;
                }
            }
            return result;
        }

        public static VectorVL operator *(MatrixVL a, VectorVL v)
        {
            // Reads v[0] through v[a.cols − 1] and returns a vector of length a.rows.
            VectorVL result = new VectorVL(a.rows);
            for (int i = 0; i < a.rows; i++)
            {
                float sum = 0;
                for (int k = 0; k < a.cols; k++)
                {
                    sum += a[i, k] * v[k];
                }
                result[i] = sum;
            }
            return result;
        }
    }
}
