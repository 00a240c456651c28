// Stand-in for DlibDotNet: the calls into native/dlibshim.cpp, which hands them on to Debian's dlib.
using System.Runtime.InteropServices;

namespace DlibDotNet
{
    internal static unsafe class Native
    {
        private const string Library = "dlibshim";

        [DllImport(Library)] public static extern void dn_free(void* p);
        [DllImport(Library)] public static extern IntPtr dn_load_image(string path, out void* px, out long rows, out long cols);
        [DllImport(Library)] public static extern IntPtr dn_save_jpeg(void* px, long rows, long cols, string path, int quality);
        [DllImport(Library)] public static extern IntPtr dn_save_png(void* px, long rows, long cols, string path);
        [DllImport(Library)] public static extern IntPtr dn_resize_image(void* px, long rows, long cols, double scale, out void* outPx, out long outRows, out long outCols);
        [DllImport(Library)] public static extern IntPtr dn_rotate_image(void* px, long rows, long cols, double angle, out void* outPx, out long outRows, out long outCols);
        [DllImport(Library)] public static extern IntPtr dn_detector_new();
        [DllImport(Library)] public static extern void dn_detector_free(IntPtr detector);
        [DllImport(Library)] public static extern IntPtr dn_detect_faces(IntPtr detector, void* px, long rows, long cols, out long* rects, out int count);
        [DllImport(Library)] public static extern IntPtr dn_shape_predictor_load(string path, out IntPtr predictor);
        [DllImport(Library)] public static extern void dn_shape_predictor_free(IntPtr predictor);
        [DllImport(Library)] public static extern IntPtr dn_shape_predictor_detect(IntPtr predictor, void* px, long rows, long cols, long[] rect, out long* parts, out int count);
        [DllImport(Library)] public static extern IntPtr dn_face_chip_details(long[] rect, long[] parts, int count, uint size, double padding, double[] chip);
        [DllImport(Library)] public static extern IntPtr dn_extract_image_chip(void* px, long rows, long cols, double[] chip, out void* outPx, out long outRows, out long outCols);
        [DllImport(Library)] public static extern IntPtr dn_chinese_whispers(uint[] pairs, long count, uint iterations, uint[] labels, out uint clusters);

        /// <summary>
        /// Throws with the message of the exception that dlib threw, if any.
        /// </summary>
        public static void Check(IntPtr error)
        {
            if (error != IntPtr.Zero)
                throw new InvalidOperationException(Marshal.PtrToStringUTF8(error));
        }

        /// <summary>
        /// Copies a buffer that the shim allocated and frees it.
        /// </summary>
        public static T[] Take<T>(void* buffer, long length) where T : unmanaged
        {
            var result = new ReadOnlySpan<T>(buffer, checked((int)length)).ToArray();
            dn_free(buffer);
            return result;
        }
    }
}
