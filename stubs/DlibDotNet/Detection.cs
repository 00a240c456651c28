// Stand-in for DlibDotNet: face detection and landmarks through Debian's dlib (its frontal face
// detector and shape_predictor), face chips and clustering values.
namespace DlibDotNet
{
    public class Rectangle
    {
        /// <summary>
        /// Internal here, so only the detector builds rectangles; DlibDotNet's Rectangle has a
        /// public constructor taking left, top, right and bottom.
        /// </summary>
        internal Rectangle(long left, long top, long right, long bottom)
        {
            Left = (int)left;
            Top = (int)top;
            Right = (int)right;
            Bottom = (int)bottom;
        }

        public int Left { get; }
        public int Top { get; }
        /// <summary>
        /// Right and Bottom are hidden in this stub, whereas DlibDotNet exposes both as public
        /// properties.
        /// </summary>
        internal int Right { get; }
        internal int Bottom { get; }
        public uint Width => (uint)(Right - Left + 1);
        public uint Height => (uint)(Bottom - Top + 1);

        internal long[] ToArray() => new long[] { Left, Top, Right, Bottom };
    }

    public class FullObjectDetection : IDisposable
    {
        internal FullObjectDetection(Rectangle rect, long[] parts)
        {
            Rect = rect;
            Parts = parts;
        }

        public Rectangle Rect { get; }

        /// <summary>
        /// x and y of each landmark.
        /// </summary>
        internal long[] Parts { get; }

        public void Dispose()
        {
        }
    }

    public class ChipDetails : IDisposable
    {
        /// <summary>
        /// left, top, right, bottom, angle, rows, columns.
        /// </summary>
        internal readonly double[] Values = new double[7];

        /// <summary>
        /// Frees nothing, since the seven values live in a managed array; DlibDotNet's ChipDetails
        /// holds a native object that Dispose releases.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SamplePair : IDisposable
    {
        public SamplePair(uint index1, uint index2)
        {
            Index1 = index1;
            Index2 = index2;
        }

        internal uint Index1 { get; }
        internal uint Index2 { get; }

        public void Dispose()
        {
        }
    }

    public enum InterpolationTypes
    {
        Quadratic
    }

    public unsafe class FrontalFaceDetector : IDisposable
    {
        private IntPtr detector = Native.dn_detector_new();

        public Rectangle[] Operator(Matrix<RgbPixel> image)
        {
            long* rects;
            int count;
            fixed (RgbPixel* px = image.Data)
                Native.Check(Native.dn_detect_faces(detector, px, image.Rows, image.Columns, out rects, out count));
            var values = Native.Take<long>(rects, count * 4L);
            var result = new Rectangle[count];
            for (var i = 0; i < count; i++)
                result[i] = new Rectangle(values[4 * i], values[4 * i + 1], values[4 * i + 2], values[4 * i + 3]);
            return result;
        }

        public void Dispose()
        {
            Native.dn_detector_free(detector);
            detector = IntPtr.Zero;
        }
    }

    public unsafe class ShapePredictor : IDisposable
    {
        private IntPtr predictor;

        public static ShapePredictor Deserialize(string path)
        {
            var result = new ShapePredictor();
            Native.Check(Native.dn_shape_predictor_load(path, out result.predictor));
            return result;
        }

        public FullObjectDetection Detect(Matrix<RgbPixel> image, Rectangle rect)
        {
            long* parts;
            int count;
            fixed (RgbPixel* px = image.Data)
                Native.Check(Native.dn_shape_predictor_detect(predictor, px, image.Rows, image.Columns, rect.ToArray(), out parts, out count));
            return new FullObjectDetection(rect, Native.Take<long>(parts, count * 2L));
        }

        public void Dispose()
        {
            Native.dn_shape_predictor_free(predictor);
            predictor = IntPtr.Zero;
        }
    }
}
