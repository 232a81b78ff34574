// Host stand-in: the host's math types (4x4 transformation matrices, vectors).
using System;

namespace ABB.Robotics.Math
{

    public struct Vector3
    {
        public double x, y, z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public override string ToString() => $"[{x}, {y}, {z}]";
    }

    /// <summary>A 4x4 homogeneous transformation matrix, row-major: rotation in the upper 3x3, translation in the last column.</summary>
    public struct Matrix4
    {
        private double[] _m;

        private double[] M => _m ?? (_m = IdentityArray());

        public static Matrix4 Identity => new Matrix4 { _m = IdentityArray() };

        public double this[int row, int column]
        {
            get { return M[row * 4 + column]; }
            set
            {
                // Copies share nothing: a write goes to a fresh array.
                var m = (double[])M.Clone();
                m[row * 4 + column] = value;
                _m = m;
            }
        }

        public Vector3 Translation
        {
            get { return new Vector3(this[0, 3], this[1, 3], this[2, 3]); }
            set { this[0, 3] = value.x; this[1, 3] = value.y; this[2, 3] = value.z; }
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            var r = new Matrix4 { _m = new double[16] };
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++)
                        s += a[i, k] * b[k, j];
                    r[i, j] = s;
                }
            return r;
        }

        /// <summary>The inverse matrix (Gauss-Jordan elimination); throws for a singular matrix.</summary>
        public Matrix4 Inverse()
        {
            double[,] a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                    a[i, j] = this[i, j];
                a[i, i + 4] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 4; r++)
                    if (System.Math.Abs(a[r, c]) > System.Math.Abs(a[pivot, c]))
                        pivot = r;
                if (System.Math.Abs(a[pivot, c]) < 1e-12)
                    throw new InvalidOperationException("The matrix cannot be inverted.");
                for (int j = 0; j < 8; j++)
                {
                    double t = a[c, j]; a[c, j] = a[pivot, j]; a[pivot, j] = t;
                }
                double d = a[c, c];
                for (int j = 0; j < 8; j++)
                    a[c, j] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c)
                        continue;
                    double f = a[r, c];
                    for (int j = 0; j < 8; j++)
                        a[r, j] -= f * a[c, j];
                }
            }
            var result = new Matrix4 { _m = new double[16] };
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    result[i, j] = a[i, j + 4];
            return result;
        }

        public bool AlmostEquals(Matrix4 other)
        {
            return AlmostEquals(other, 1e-9);
        }

        public bool AlmostEquals(Matrix4 other, double tolerance)
        {
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (System.Math.Abs(this[i, j] - other[i, j]) > tolerance)
                        return false;
            return true;
        }

        private static double[] IdentityArray()
        {
            return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        }
    }
}
