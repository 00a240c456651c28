// Stand-in for DlibDotNet: images and matrices, held in managed memory and handed to Debian's dlib
// through the shim for each call.
using System.Runtime.InteropServices;

namespace DlibDotNet
{
    /// <summary>
    /// The memory layout of dlib's rgb_pixel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RgbPixel
    {
        public byte Red;
        public byte Green;
        public byte Blue;
    }

    public class MatrixTemplateSizeParameter
    {
        public MatrixTemplateSizeParameter(int rows, int columns)
        {
            Rows = rows;
            Columns = columns;
        }

        public int Rows { get; }
        public int Columns { get; }
    }

    /// <summary>
    /// Row-major pixels or values.
    /// </summary>
    public class Array2D<T> : IDisposable where T : unmanaged
    {
        internal T[] Data = Array.Empty<T>();

        public int Rows { get; internal set; }
        public int Columns { get; internal set; }

        internal void Set(T[] data, long rows, long columns)
        {
            Data = data;
            Rows = (int)rows;
            Columns = (int)columns;
        }

        public void Dispose()
        {
        }
    }

    public class Matrix<T> : Array2D<T> where T : unmanaged
    {
        internal Matrix(T[] data, long rows, long columns)
        {
            Set(data, rows, columns);
        }

        /// <summary>
        /// Zero rows takes the rows from the array's length.
        /// </summary>
        public Matrix(MatrixTemplateSizeParameter size, T[] array)
            : this((T[])array.Clone(), size.Rows == 0 ? array.Length / size.Columns : size.Rows, size.Columns)
        {
        }

        public Matrix(Array2D<T> array)
            : this((T[])array.Data.Clone(), array.Rows, array.Columns)
        {
        }

        public T[] ToArray() => (T[])Data.Clone();

        /// <summary>
        /// Element-wise difference of two float matrices of one size.
        /// </summary>
        public static Matrix<T> operator -(Matrix<T> left, Matrix<T> right)
        {
            var a = (float[])(object)left.Data;
            var b = (float[])(object)right.Data;
            var result = new float[a.Length];
            for (var i = 0; i < a.Length; i++)
                result[i] = a[i] - b[i];
            return new Matrix<T>((T[])(object)result, left.Rows, left.Columns);
        }
    }
}
