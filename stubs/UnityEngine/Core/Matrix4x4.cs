// Stand-in for UnityEngine: Matrix4x4, a transform matrix with real math (TRS and product).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        private float[] m;

        public float this[int row, int column]
        {
            // A default matrix reads as identity here, unlike Unity's, which is all zeros. Copies
            // that hold an array share it, so an element set through one copy shows in the others.
            get => m == null ? (row == column ? 1f : 0f) : m[row * 4 + column];
            set
            {
                if (m == null) m = Identity();
                m[row * 4 + column] = value;
            }
        }

        private static float[] Identity() => new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public static Matrix4x4 identity => new Matrix4x4 { m = Identity() };

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            var r = new Matrix4x4 { m = Identity() };
            Vector3 x = q * new Vector3(s.x, 0f, 0f), y = q * new Vector3(0f, s.y, 0f), z = q * new Vector3(0f, 0f, s.z);
            for (int row = 0; row < 3; row++)
            {
                r[row, 0] = x[row];
                r[row, 1] = y[row];
                r[row, 2] = z[row];
                r[row, 3] = pos[row];
            }
            return r;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4 { m = new float[16] };
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    float sum = 0f;
                    for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                    r[i, j] = sum;
                }
            }
            return r;
        }
    }
}
