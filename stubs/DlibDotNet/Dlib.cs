// Stand-in for DlibDotNet: the static calls, each handed on to Debian's dlib through the shim, but
// for Length, which is computed here.
namespace DlibDotNet
{
    public static unsafe class Dlib
    {
        public static FrontalFaceDetector GetFrontalFaceDetector() => new FrontalFaceDetector();

        /// <summary>
        /// Euclidean length.
        /// </summary>
        public static float Length(Matrix<float> matrix)
        {
            double sum = 0;
            foreach (var value in matrix.Data)
                sum += value * value;
            return (float)Math.Sqrt(sum);
        }

        public static void ChineseWhispers(IList<SamplePair> pairs, int iterations, out uint clusters, out uint[] labels)
        {
            var indexes = pairs.SelectMany(x => new[] { x.Index1, x.Index2 }).ToArray();
            labels = new uint[indexes.Length == 0 ? 0 : indexes.Max() + 1];
            Native.Check(Native.dn_chinese_whispers(indexes, pairs.Count, (uint)iterations, labels, out clusters));
        }

        /// <summary>
        /// Scales the image in place.
        /// </summary>
        public static void ResizeImage(Matrix<RgbPixel> image, double scale)
        {
            void* result;
            long rows, columns;
            fixed (RgbPixel* px = image.Data)
                Native.Check(Native.dn_resize_image(px, image.Rows, image.Columns, scale, out result, out rows, out columns));
            image.Set(Native.Take<RgbPixel>(result, rows * columns), rows, columns);
        }

        public static ChipDetails GetFaceChipDetails(FullObjectDetection detection, uint size, double padding)
        {
            var result = new ChipDetails();
            // No argument is checked here, so a null detection fails with NullReferenceException;
            // DlibDotNet throws ArgumentNullException.
            Native.Check(Native.dn_face_chip_details(detection.Rect.ToArray(), detection.Parts, detection.Parts.Length / 2, size, padding, result.Values));
            return result;
        }

        public static Matrix<T> ExtractImageChip<T>(Matrix<T> image, ChipDetails chipDetails) where T : unmanaged
        {
            void* result;
            long rows, columns;
            fixed (T* px = image.Data)
                Native.Check(Native.dn_extract_image_chip(px, image.Rows, image.Columns, chipDetails.Values, out result, out rows, out columns));
            return new Matrix<T>(Native.Take<T>(result, rows * columns), rows, columns);
        }

        public static Matrix<T> LoadImageAsMatrix<T>(string path) where T : unmanaged
        {
            var image = LoadImage<T>(path);
            return new Matrix<T>(image.Data, image.Rows, image.Columns);
        }

        public static Array2D<T> LoadImage<T>(string path) where T : unmanaged
        {
            void* result;
            long rows, columns;
            // For a missing file this stub throws InvalidOperationException carrying dlib's
            // message, whereas DlibDotNet throws FileNotFoundException before loading.
            Native.Check(Native.dn_load_image(path, out result, out rows, out columns));
            var image = new Array2D<T>();
            image.Set(Native.Take<T>(result, rows * columns), rows, columns);
            return image;
        }

        public static void SaveJpeg<T>(Array2D<T> image, string path, int quality) where T : unmanaged
        {
            fixed (T* px = image.Data)
                Native.Check(Native.dn_save_jpeg(px, image.Rows, image.Columns, path, quality));
        }

        public static void SavePng<T>(Array2D<T> image, string path) where T : unmanaged
        {
            fixed (T* px = image.Data)
                Native.Check(Native.dn_save_png(px, image.Rows, image.Columns, path));
        }

        public static void RotateImage<T>(Array2D<T> input, Array2D<T> output, double angle, InterpolationTypes interpolation) where T : unmanaged
        {
            void* result;
            long rows, columns;
            fixed (T* px = input.Data)
                Native.Check(Native.dn_rotate_image(px, input.Rows, input.Columns, angle, out result, out rows, out columns));
            output.Set(Native.Take<T>(result, rows * columns), rows, columns);
        }
    }
}
